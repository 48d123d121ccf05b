using System.Collections;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The start scene: the terms to agree to, the login against the server, the Facebook or guest choice and the
/// player's name. Its sequence state drives it and is called back as the player goes on.
/// </summary>
public class StartScene : MonoBehaviour
{
    private GameObject m_panel;

    private StartSceneSeqState Sequence
    {
        get { return Service.Get<TutorialService>().getCurrTutoCP.getCurSeq as StartSceneSeqState; }
    }

    private void ShowPanel(string name, string textKey)
    {
        if (m_panel != null)
        {
            Destroy(m_panel);
        }
        m_panel = gameObject.AddChild(name);
        m_panel.AddLabel("Text", Service.Get<SqlText>().LoadSqlText(textKey, m_panel));
    }

    public void InitTermsAndConditionUI()
    {
        ShowPanel("TermsPanel", "TERMS_AND_CONDITIONS_TEXT");
        m_panel.AddButton("AgreeButton", "Agree", go => this.StartTask(LoginFlow()));
    }

    private IEnumerator LoginFlow()
    {
        ShowPanel("LoginPanel", "LOGIN_TEXT");
        GameServerService server = Service.Get<GameServerService>();
        if (!server.IsLoggedIn)
        {
            yield return this.StartTask(server.LoginFlow()).UntilDone;
        }
        m_panel.AddButton("FacebookButton", "Facebook", go => Sequence.openFacebookLoginUI());
        m_panel.AddButton("GuestButton", "Play as guest", go => Sequence.openSetNameUI());
    }

    /// <summary>Signs in with Facebook; the name comes next.</summary>
    public void DoFacebookLogin()
    {
        if (FacebookHelper.isInitCalled)
        {
            FacebookHelper.CallFBLogin(login => Sequence.openSetNameUI());
        }
        else
        {
            FacebookHelper.CallFBInit(DoFacebookLogin);
        }
    }

    public void InitPlayerNameUI()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        ShowPanel("NamePanel", "SET_NAME_TEXT");
        UILabel name = m_panel.AddLabel("Name", string.IsNullOrEmpty(player.name) ? "Hero" : player.name);
        m_panel.AddButton("ConfirmNameButton", "OK", go =>
        {
            player.name = name.text;
            player.IsDirty = true;
            Sequence.ShowPlayButton();
        });
    }

    /// <summary>Leaves the start scene's screens for the tutorial, under the fade while the assets are checked.</summary>
    public void JumpToTutorialScene()
    {
        ShowPanel("JumpPanel", "LOADING_TEXT");
        this.StartTask(Service.Get<PopupService>().FadePopup.FadeOutCoroutine());
    }
}
