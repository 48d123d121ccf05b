using EvbeDor;
using UnityEngine;
using UnityExtensions;

public enum GameErrorType { OtherErrors }

/// <summary>
/// The popups, on a layer that lives across scenes. A popup shows its texts as labels and its buttons as named
/// children; a button closes its popup and calls back. Texts given as localization keys are looked up first.
/// </summary>
public class PopupService : Service
{
    private GameObject m_layer;
    private GameObject m_polling;
    private int m_pollingCount;

    void Awake()
    {
        m_layer = gameObject.AddChild("Popups");
        m_polling = m_layer.AddChild("Polling");
        m_polling.AddLabel("Label", "Connecting...");
        m_polling.SetActive(false);
        HttpTask.OnHttpRequestStarted += OnRequestStarted;
        HttpTask.OnHttpRequestSucceed += OnRequestEnded;
        HttpTask.OnHttpRequestFailed += OnRequestEnded;
        HttpTask.OnForceUpdateRequired += OnForceUpdateRequired;
    }

    void OnDestroy()
    {
        HttpTask.OnHttpRequestStarted -= OnRequestStarted;
        HttpTask.OnHttpRequestSucceed -= OnRequestEnded;
        HttpTask.OnHttpRequestFailed -= OnRequestEnded;
        HttpTask.OnForceUpdateRequired -= OnForceUpdateRequired;
    }

    private void OnRequestStarted(object[] param)
    {
        ShowPolling();
    }

    private void OnRequestEnded(object[] param)
    {
        HidePolling();
    }

    /// <summary>A client below the server's version stops at its request and says it must be updated.</summary>
    private void OnForceUpdateRequired(object[] param)
    {
        HidePolling();
        ShowErrorPopup(Text.Get("ERRORMSG_UPDATETITLE_01"), Text.Get("ERRORMSG_UPDATEBODY_01"), GameErrorType.OtherErrors, Text.Get("BUTTON_OK"), null, false);
    }

    /// <summary>Shows that a request is under way, until as many HidePolling calls as ShowPolling calls.</summary>
    public void ShowPolling()
    {
        m_pollingCount++;
        m_polling.SetActive(true);
    }

    public void HidePolling()
    {
        m_pollingCount = Mathf.Max(0, m_pollingCount - 1);
        m_polling.SetActive(m_pollingCount > 0);
    }

    private string Localize(string text, bool isLocalizationKey)
    {
        return isLocalizationKey ? Get<SqlText>().LoadSqlText(text, m_layer) : text;
    }

    private GameObject NewPopup(string name, string title, string message, bool isLocalizationKey)
    {
        GameObject popup = m_layer.AddChild(name);
        popup.AddLabel("Title", Localize(title, isLocalizationKey));
        popup.AddLabel("Message", Localize(message, isLocalizationKey));
        return popup;
    }

    private void AddPopupButton(GameObject popup, string name, string text, GalnovoAction callback, bool isLocalizationKey)
    {
        popup.AddButton(name, Localize(text, isLocalizationKey), go =>
        {
            Destroy(popup);
            if (callback != null)
            {
                callback.InvokeEvent();
            }
        });
    }

    public void ShowErrorPopup(string title, string message, GameErrorType errorType, string buttonText, GalnovoAction callback, bool isLocalizationKey)
    {
        D.Warn("[PopupService] " + errorType + ": " + title + " - " + message);
        AddPopupButton(NewPopup("ErrorPopup", title, message, isLocalizationKey), "ErrorPopupButton", buttonText, callback, isLocalizationKey);
    }
}
