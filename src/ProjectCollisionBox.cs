using UnityEngine;
using UnityExtensions;

/// <summary>
/// Put on the target of a tutorial arrow: the taps, presses and drags that reach the target are raised to the
/// tutorial through these events, with the target (or the drag's delta) as the first parameter.
/// </summary>
public class ProjectCollisionBox : MonoBehaviour
{
    /// <summary>The tap is the tutorial's alone: the target's own button does nothing.</summary>
    public bool blocksTarget;

    public static GalnovoAction OnClicked;
    public static GalnovoAction OnDragged;
    public static GalnovoAction OnPressed;
    public static GalnovoAction OnRelease;

    void OnClick()
    {
        OnClicked.InvokeEvent(gameObject);
    }

    void OnPress(bool isPressed)
    {
        (isPressed ? OnPressed : OnRelease).InvokeEvent(gameObject);
    }

    void OnDrag(Vector2 delta)
    {
        OnDragged.InvokeEvent(delta);
    }
}
