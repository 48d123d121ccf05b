// Stand-in for NGUI (Tasharen's UI plug-in for Unity, 2.x API): not NGUI itself, only the widgets and members that
// the game's scripts use. Nothing is drawn: a widget keeps its state (text, sprite, colour) for host/ to print, and
// sizes are measured with a fixed-width placeholder font (half a unit a character, one unit a line, times the
// label's scale, which NGUI uses as the font size).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Color color { get; set; } = Color.white;
    public int depth { get; set; }
    public Pivot pivot { get; set; } = Pivot.Center;

    /// <summary>Snaps the widget to whole pixels.</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), p.z);
    }

    /// <summary>The widget's size before its transform's scale.</summary>
    public virtual Vector2 relativeSize { get { return new Vector2(1f, 1f); } }
}

public class UIFont : MonoBehaviour
{
    public enum SymbolStyle { None, Uncolored, Colored }

    private static UIFont s_placeholder;

    internal static UIFont Placeholder
    {
        get
        {
            if (s_placeholder == null)
            {
                var go = new GameObject("UIFont");
                DontDestroyOnLoad(go);
                s_placeholder = go.AddComponent<UIFont>();
            }
            return s_placeholder;
        }
    }

    /// <summary>The text without NGUI's colour codes ([RRGGBB] and [-]) when encoding is on.</summary>
    internal static string Strip(string text, bool encoding)
    {
        return encoding ? Regex.Replace(text ?? "", @"\[([0-9A-Fa-f]{6}|-)\]", "") : text ?? "";
    }

    public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
    {
        string[] lines = Strip(text, encoding).Split('\n');
        return new Vector2(lines.Max(l => l.Length) * 0.5f, lines.Length);
    }

    /// <summary>Breaks the text between words so that no line is wider than maxWidth, keeping at most maxLineCount lines (0: any).</summary>
    public string WrapText(string text, float maxWidth, int maxLineCount)
    {
        var lines = new List<string>();
        foreach (string paragraph in (text ?? "").Split('\n'))
        {
            string line = "";
            foreach (string word in paragraph.Split(' '))
            {
                string longer = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && CalculatePrintedSize(longer, true, SymbolStyle.None).x > maxWidth)
                {
                    lines.Add(line);
                    line = word;
                }
                else line = longer;
            }
            lines.Add(line);
        }
        return string.Join("\n", maxLineCount > 0 ? lines.Take(maxLineCount) : lines);
    }
}

public class UILabel : UIWidget
{
    private UIFont m_font;

    public string text { get; set; } = "";
    public UIFont font { get { return m_font ?? UIFont.Placeholder; } set { m_font = value; } }
    public int lineWidth { get; set; }
    public int maxLineCount { get; set; }

    public override Vector2 relativeSize { get { return font.CalculatePrintedSize(text, true, UIFont.SymbolStyle.None); } }
}

public class UISprite : UIWidget
{
    public string spriteName { get; set; } = "";
}

public class UITexture : UIWidget
{
    public Material material { get; set; }
}

public class UIButtonColor : MonoBehaviour
{
    public Color defaultColor { get; set; } = Color.white;
    public Color hover = Color.white;
    public Color disabledColor = Color.gray;
}

/// <summary>A button: enabled with its collider, coloured through the widgets under it.</summary>
public class UIButton : UIButtonColor
{
    public bool isEnabled
    {
        get { return collider == null || collider.enabled; }
        set
        {
            if (collider != null) collider.enabled = value;
            UpdateColor(value, true);
        }
    }

    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        foreach (UIWidget widget in GetComponentsInChildren<UIWidget>()) widget.color = shouldBeEnabled ? defaultColor : disabledColor;
    }
}

public class UIImageButton : MonoBehaviour
{
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;
}

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }

    public Method method = Method.Linear;
    public float duration = 1f;
    private float m_elapsed;

    protected float Factor
    {
        get
        {
            float t = duration <= 0f ? 1f : Mathf.Clamp01(m_elapsed / duration);
            return method == Method.EaseOut ? 1f - (1f - t) * (1f - t) : method == Method.EaseIn ? t * t : t;
        }
    }

    protected abstract void OnUpdate(float factor);

    void Update()
    {
        m_elapsed += Time.deltaTime;
        OnUpdate(Factor);
        if (m_elapsed >= duration) enabled = false;
    }

    internal void Restart(float newDuration)
    {
        duration = newDuration;
        m_elapsed = 0f;
        enabled = true;
    }
}

/// <summary>Moves the colour of the widget on its object to a target over a duration.</summary>
public class TweenColor : UITweener
{
    public Color from;
    public Color to;

    protected override void OnUpdate(float factor)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null)
            widget.color = new Color(Mathf.Lerp(from.r, to.r, factor), Mathf.Lerp(from.g, to.g, factor), Mathf.Lerp(from.b, to.b, factor), Mathf.Lerp(from.a, to.a, factor));
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tween = go.GetComponent<TweenColor>() ?? go.AddComponent<TweenColor>();
        UIWidget widget = go.GetComponent<UIWidget>();
        tween.from = widget != null ? widget.color : Color.white;
        tween.to = color;
        tween.Restart(duration);
        if (duration <= 0f) tween.OnUpdate(1f);
        return tween;
    }
}

public static class NGUIMath
{
    public static Bounds CalculateRelativeWidgetBounds(Transform trans)
    {
        return CalculateRelativeWidgetBounds(trans, trans, false);
    }

    public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child)
    {
        return CalculateRelativeWidgetBounds(root, child, false);
    }

    /// <summary>The box around the widgets under child, in root's space; a widget's size is its scaled relative size.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child, bool considerInactive)
    {
        UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>(considerInactive);
        if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
        Vector3 min = new Vector3(float.MaxValue, float.MaxValue, 0), max = new Vector3(float.MinValue, float.MinValue, 0);
        foreach (UIWidget w in widgets)
        {
            Vector3 center = w.transform.position - root.position;
            Vector3 half = new Vector3(w.relativeSize.x * Mathf.Abs(w.transform.localScale.x), w.relativeSize.y * Mathf.Abs(w.transform.localScale.y), 0) * 0.5f;
            min = new Vector3(Mathf.Min(min.x, center.x - half.x), Mathf.Min(min.y, center.y - half.y), 0);
            max = new Vector3(Mathf.Max(max.x, center.x + half.x), Mathf.Max(max.y, center.y + half.y), 0);
        }
        return new Bounds((min + max) * 0.5f, max - min);
    }
}

/// <summary>Passes the clicks that reach its object to a delegate.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    void OnClick()
    {
        if (onClick != null) onClick(gameObject);
    }

    public static UIEventListener Get(GameObject go)
    {
        return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
    }
}

/// <summary>NGUI's event camera: the clicks, presses and drags reach the UI only while it is enabled.</summary>
public class UICamera : MonoBehaviour
{
    /// <summary>True unless there is an event camera and none of them is enabled.</summary>
    public static bool AcceptsInput
    {
        get
        {
            UICamera[] cameras = FindObjectsOfType<UICamera>();
            return cameras.Length == 0 || cameras.Any(c => c.enabled);
        }
    }
}
