using UnityEngine;

/// <summary>
/// Builds the screens' objects in code, as the scenes and prefabs would hold them: a button is a named child with a
/// collider and a label, which a click reaches as NGUI's camera sends it.
/// </summary>
public static class UIBuilder
{
    public static GameObject AddChild(this GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>A new child of that name, in place of the one already there.</summary>
    public static GameObject ReplaceChild(this GameObject parent, string name)
    {
        Transform old = parent.transform.Find(name);
        if (old != null)
        {
            Object.DestroyImmediate(old.gameObject);
        }
        return parent.AddChild(name);
    }

    public static UILabel AddLabel(this GameObject parent, string name, string text)
    {
        UILabel label = parent.AddChild(name).AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    public static GameObject AddButton(this GameObject parent, string name, string text, UIEventListener.VoidDelegate onClick)
    {
        GameObject button = parent.AddChild(name);
        button.AddComponent<BoxCollider>();
        button.AddComponent<UISprite>().spriteName = name;
        button.AddComponent<UIButton>();
        UIEventListener.Get(button).onClick = go =>
        {
            ProjectCollisionBox tutorialBox = go.GetComponent<ProjectCollisionBox>();
            if (onClick != null && (tutorialBox == null || !tutorialBox.blocksTarget))
            {
                onClick(go);
            }
        };
        button.AddLabel("Label", text);
        return button;
    }
}
