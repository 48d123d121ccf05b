using UnityEngine;
using UnityExtensions;

/// <summary>
/// Put on the target of a tutorial arrow: the taps, presses and drags that reach the target are raised to the
/// tutorial through these events, with the target (or the drag's delta) as the first parameter.
/// </summary>
public class ProjectCollisionBox : MonoBehaviour
{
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
