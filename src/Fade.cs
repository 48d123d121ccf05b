using System.Collections;
using UnityEngine;
using UnityExtensions;

/// <summary>The screen's fade, with its loading text and progress bar.</summary>
public class Fade : MonoBehaviour
{
    private UIWidget m_curtain;
    private UILabel m_loadingText;
    private UILabel m_progress;

    void Awake()
    {
        m_curtain = gameObject.AddChild("Curtain").AddComponent<UISprite>();
        m_curtain.color = new Color(0, 0, 0, 0);
        m_loadingText = gameObject.AddLabel("LoadingText", string.Empty);
        m_progress = gameObject.AddLabel("Progress", string.Empty);
        m_progress.gameObject.SetActive(false);
        SceneService.OnPostSceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneService.OnPostSceneLoaded -= OnSceneLoaded;
    }

    /// <summary>A scene has loaded: it fades in.</summary>
    private void OnSceneLoaded(object[] param)
    {
        StartCoroutine(FadeOutCoroutine(true));
    }

    /// <summary>
    /// Darkens the screen under the curtain (or, with fadeIn, clears it, and the loading text with it) over the
    /// duration, half a second unless given.
    /// </summary>
    public IEnumerator FadeOutCoroutine(bool fadeIn = false, float duration = -1f)
    {
        yield return m_curtain.fadeFlow(fadeIn ? 1f : 0f, fadeIn ? 0f : 1f, duration < 0f ? 0.5f : duration);
        if (fadeIn)
        {
            m_loadingText.text = string.Empty;
            SetProgressBarActive(false);
        }
    }

    public void SetLoadingText(string text, int completedCount = 0, int totalCount = 0)
    {
        m_loadingText.text = string.Format(text, completedCount, totalCount);
    }

    public void SetProgress(float progress)
    {
        m_progress.text = Mathf.RoundToInt(progress * 100) + "%";
    }

    public void SetProgressBarActive(bool active)
    {
        m_progress.gameObject.SetActive(active);
    }
}
