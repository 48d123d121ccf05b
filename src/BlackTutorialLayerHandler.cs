/*
 * Builds two labels from texts loaded by SqlText, with the second hidden at start. Callers hide
 * the first label, then fade in the second with a colour tween lasting m_animationDuration
 * seconds, and can hide it afterwards.
 */
using UnityEngine;

/// <summary>The black layer of the character's wake-up, with its two texts shown in turn.</summary>
public class BlackTutorialLayerHandler : MonoBehaviour
{
    public float m_animationDuration = 0.5f;
    private UILabel m_wakeupText;
    private UILabel m_wabbitText;

    void Awake()
    {
        m_wakeupText = gameObject.AddLabel("WakeupText", EvbeDor.Service.Get<SqlText>().LoadSqlText("WAKEUP_TEXT", gameObject));
        m_wabbitText = gameObject.AddLabel("WabbitText", EvbeDor.Service.Get<SqlText>().LoadSqlText("WABBIT_TEXT", gameObject));
        m_wabbitText.gameObject.SetActive(false);
    }

    public void HideWakeupText()
    {
        m_wakeupText.gameObject.SetActive(false);
    }

    public void DoWabbitTextAnimation()
    {
        m_wabbitText.gameObject.SetActive(true);
        // Tweens the label's colour to white, starting from whatever colour the label already has.
        TweenColor.Begin(m_wabbitText.gameObject, m_animationDuration, Color.white);
    }

    public void HideWabbitText()
    {
        m_wabbitText.gameObject.SetActive(false);
    }
}
