using System;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

/// <summary>
/// Facebook Helper class, that communicates with Facebook SDK plugin
/// </summary>
public static class FacebookHelper
{
    #region Public API

	/// <summary>
	/// Gets the basic FB data.
	/// </summary>
	public static void GetBasicFBData(Facebook.FacebookDelegate callback)
    {
		// When not logged in the request is skipped and the callback is never called, so callers
		// must not wait on it; the same holds for every API call below.
		if (FB.IsLoggedIn) {
			FB.API ("/me?fields=id,name,picture.width(320).height(320).type(square)", Facebook.HttpMethod.GET, callback);
		}
	}

    /// <summary>
    /// Gets the FB friends data.
    /// </summary>
	public static void GetFBFriendsData(Facebook.FacebookDelegate callback)
    {
		if (FB.IsLoggedIn) {
			FB.API ("/me/friends?fields=id,name,picture.width(320).height(320).type(square),scores&limit=100", Facebook.HttpMethod.GET, callback);
		}
	}

    /// <summary>
    /// Posts the score to FB.
    /// </summary>
    /// <param name="score">Score.</param>
    /// <param name="callback">Callback.</param>
	public static void PostScoreToFB(int score, Facebook.FacebookDelegate callback)
    {
		if (FB.IsLoggedIn) {
			string url = "/me/scores";
			Facebook.HttpMethod method = Facebook.HttpMethod.POST;
			Facebook.FacebookDelegate postCompleteCallback = callback;
			Dictionary<string, string> dict =  new Dictionary<string, string>();
			// The Graph API takes the score as a string form parameter.
			dict.Add ("score", score.ToString ());
			FB.API (url, method, postCompleteCallback, dict);
		}
	}

	public static void GetDataFromAPI (string url, Facebook.FacebookDelegate callback)
	{
		if (FB.IsLoggedIn) {
			FB.API (url, Facebook.HttpMethod.GET, callback);
		}
	}

    /// <summary>
    /// Feeds the friend.
    /// </summary>
    /// <param name="friend_fbid">Friend_fbid.</param>
    /// <param name="callback">Callback.</param>
    public static void FeedFriend(string friend_fbid,  Facebook.FacebookDelegate callback)
    {
		if (FB.IsLoggedIn) {
			FB.Feed(friend_fbid, 
			        "https://store.example/app/id000000000",
			         "App Store Link",
			         "Link Caption",
			         "Link Description",
			         "http://cdn.example/icon175x175.png",
			         string.Empty,
			         string.Empty,
			         string.Empty,
			         string.Empty,
			         null,
			         callback);
		} 
	}
    #endregion

    private static Facebook.FacebookDelegate loginCallback;

    public static Dictionary<string, FacebookFriend > fbFriends = new Dictionary<string, FacebookFriend>();

	public static void clearFriendsData()
	{
        FacebookHelper.fbFriends.Clear();
	}

    /// <summary>
    /// True if <see cref="CallFBInit(Facebook.InitDelegate)"/> has been called, False otherwise,
    /// </summary>
    public static bool isInitCalled { get; private set; }

    /// <summary>
    /// Calls the FB init.
    /// </summary>
    /// <param name="onInitComplete">Called after the initialization is complete.  Can be null</param>
    public static void CallFBInit(Facebook.InitDelegate onInitComplete = null)
    {
        // We can't initialize Facebook more than once
        if(isInitCalled)
        {
            D.Warn("Facebook plugin was already initialzed.");
            return;
        }

        if(onInitComplete == null)
        {
            // FB.Init is always given a non-null delegate, so an omitted callback becomes a no-op.
            onInitComplete = delegate { };
        }

        FB.Init(onInitComplete);
        // The flag is set only after FB.Init returns; if Init throws, a later call may try again.
        isInitCalled = true;
    }
    
    /// <summary>
    /// Calls the FB login.
    /// </summary>
    /// <param name="onLoginFinished">Called after the authentication process is complete, even if it fails.  Can be null</param>
	public static void CallFBLogin(Facebook.FacebookDelegate onLoginFinished = null)
    {
        // We can't login to Facebook until the Init process has been called.
        if(! isInitCalled)
        {
            if(null != onLoginFinished)
            {
                // The callback receives a synthetic failed result instead of the login being
                // attempted.
                onLoginFinished(new FBResult(string.Empty, "Facebook plugin has not yet initialized"));
            }
            return;
        }

        D.Log("CallFBLogin() called");
        // Cache the passed in callback so that we can call it when we're done
        loginCallback = onLoginFinished;

        PopupService popupService = Service.Get<PopupService>();
        if(null != popupService)
        {
            popupService.ShowPolling();
        }

        try
        {
            FB.Login("public_profile,email,user_friends,publish_actions", LoginCallback);
        }
        catch(Exception e)
        {
            D.Error(e);

            if(null != popupService)
            {
                popupService.HidePolling();
            }

            // Clearing the cached callback keeps a late LoginCallback from invoking it a second
            // time.
            if(null != loginCallback)
            {
                loginCallback(new FBResult(string.Empty, e.ToString()));
                loginCallback = null;
            }
        }
    }

    /// <summary>
    /// Callback after the attempt to log in has completed
    /// </summary>
    /// <param name="result">The result.</param>
	private static void LoginCallback(FBResult result)
    {
        D.Log("LoginCallback() called");


        PopupService popupServ = Service.Get<PopupService>();
		
		// An error shows a popup but still falls through, so the polling popup is hidden and the
		// cached callback receives the error result.
		if(!String.IsNullOrEmpty(result.Error)){
			// error
			SqlText textLoader = Service.Get<SqlText>();
			
			if(null != popupServ && null != textLoader )
			{
				string title = textLoader.LoadSqlText(LocalizationConstant.POPUP_CONNECTION_ERROR_TEXT, popupServ.gameObject);
				string description = textLoader.LoadSqlText(LocalizationConstant.POPUP_CONNECTION_ERROR_DESCRIPTION_TEXT, popupServ.gameObject);
				string okText = textLoader.LoadSqlText(LocalizationConstant.OK_TEXT, popupServ.gameObject);
				
				popupServ.ShowErrorPopup(title, description, GameErrorType.OtherErrors, okText, null, true);
			}
		} else {
			if(!FB.IsLoggedIn){
				// A login with no error but no session means the player dismissed the dialog; an
				// error is attached so callers see it as failed.
				result = new FBResult(result.Text,"Login cancelled by Player");
			} else {
                D.Log("Going to fetch user Basic data");
                // Both requests run only after a successful login and complete asynchronously,
                // after loginCallback below has already fired.
                GetBasicFBData(BasicFacebookData);
				GetFBFriendsData(GetFacebookFriendsData);
			}
		}
		
		if(null!=(popupServ))
		{
	        // Hide polling popup
	        popupServ.HidePolling();
		}
		
        // Callback has been cached so that we can inform the rest of the app about the login's outcome.
        if(null != loginCallback)
        {
            loginCallback(result);
            loginCallback = null;
        }


        // Debug printing
        D.Log ("LoginCallback response: " + result.Text);
        if(! string.IsNullOrEmpty(result.Error))
        {
            D.Warn("LoginCallback error: " + result.Error);
        }
    }

	public static bool IsFacebookAccountBound()
	{
        // A player counts as bound only when a game player exists and its social_id is non-empty.
        return GameUtility.GetGamePlayer() != null && !String.IsNullOrEmpty(GameUtility.GetGamePlayer().social_id);
    }
	
	public static void CallFBLogout()
	{
        // Local prefs and cached friends are cleared before the SDK logout, so they are gone even
        // if FB.Logout throws.
        ClearSocialDetails();
        clearFriendsData ();

        FB.Logout();
    }

    #region Social ID
    
    /// <summary>
    /// Saves FB ID to prefs
    /// </summary>
    public static void SaveSocialDetails()
    {
		AnalyticsManager.trackFacebookLogin(FB.UserId);
        // PlayerPrefs.Save writes to disk immediately, so the id survives an app crash.
        PlayerPrefs.SetString("FB_ID", FB.UserId);
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Clears fb details from prefs
    /// </summary>
    public static void ClearSocialDetails()
    {
        PlayerPrefs.DeleteKey("FB_ID");
        PlayerPrefs.Save();
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Basics the facebook data.
    /// </summary>
    /// <param name="result">Result.</param>
	static void BasicFacebookData(FBResult result){
        D.Log("BasicFacebookData() called. result: " + result);

        // The response body is assumed to be a JSON object with string "name" and "id"; a failed
        // request carries an error instead, and maps nothing.
        if (!string.IsNullOrEmpty(result.Error)) {
            return;
        }
        var dict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string,object>;
        D.Log("going to call GameLoader.Instance.MapSocial() ");
        GameLoader.Instance.MapSocial(((string)dict["name"]), ((string)dict["id"]), TYPE_SOCIAL.FACEBOOK);
    }
	static void GetFacebookFriendsData(FBResult result){
		D.Log ("GetFacebookFriendsData() called. result: " + result);

		// A failed request carries an error instead of the data, and leaves the friends as they are.
		if (!string.IsNullOrEmpty(result.Error)) {
			return;
		}
        var dict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string,object>;
		
		// Only the first page of friends is read, as the request asks for at most 100 and paging
		// links are ignored.
		List<object> friend_list = dict["data"] as List<object>;
		
	    foreach(Dictionary<string,object> user in friend_list){
			
			if(user.ContainsKey ("id")){
				string f_fb_id = user["id"].ToString ();
				string name = user["name"].ToString ();
				
				FacebookFriend friend_fb = new FacebookFriend(f_fb_id, name);
				// Every friend entry is assumed to carry picture.data; a missing picture throws
				// and stops processing of the remaining friends.
				Dictionary<string,object> picture_dict = user["picture"] as Dictionary<string,object>;
				Dictionary<string,object> picture_data = picture_dict["data"] as Dictionary<string,object>;
				
				// Silhouette pictures are skipped, so such a friend keeps whatever default
				// pictureURL FacebookFriend gives.
				if(! Convert.ToBoolean(picture_data["is_silhouette"])){
					friend_fb.pictureURL = picture_data["url"].ToString();
				}
				
				Dictionary<string,object> scores_dict= ((user.ContainsKey("scores")) ? user["scores"] as Dictionary<string,object>  : null);
				
				if(scores_dict != null){
					List<object> scores_by_app_list = scores_dict["data"] as List<object>;
					// A friend's scores cover every app; only the entry whose application id
					// matches this app's FB.AppId is kept, and the first match wins.
					foreach(Dictionary<string,object> score_dict in scores_by_app_list){
						Dictionary<string,object> application_info= score_dict["application"] as Dictionary<string,object>;
						string app_id = application_info["id"].ToString();
						if(app_id.Equals(FB.AppId)){
							friend_fb.score = Convert.ToInt32(score_dict["score"]);
							break;
						}
					}
				}
				// Entries are replaced rather than added, so reloading friends refreshes existing
				// records instead of throwing on a duplicate key.
				if(fbFriends.ContainsKey(f_fb_id)){
					fbFriends.Remove(f_fb_id);
				}
				fbFriends.Add(f_fb_id, friend_fb);
			}
		}
	}
    #endregion
}
