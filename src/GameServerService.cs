using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using JsonFx.Json;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The game's calls to its servers. Login signs in to the account server, whose answer gives the session's token
/// (the key of the payloads) and salt (of the checksums), then to the game server; the other calls are requests to
/// the game server with the common fields of GB_DEFAULT.
/// </summary>
public class GameServerService : Service
{
    private readonly GB_DEFAULT m_default = new GB_DEFAULT();

    /// <summary>Logged in, while the server has not refused the session.</summary>
    public bool IsLoggedIn
    {
        get { return Login != null && !PlayerStatus.SessionInvalid; }
    }

    public LoginResponse Login { get; private set; }

    private HttpTask Send(string path, Dictionary<string, object> fields, ServerType serverType, bool config)
    {
        Dictionary<string, object> data = m_default.toDictionary(config);
        foreach (KeyValuePair<string, object> field in fields)
        {
            data[field.Key] = field.Value;
        }
        HttpTask task = new HttpTask(EvbeDorConstants.ServerUrl + path, JsonWriter.Serialize(data), 0, serverType, null, true, true);
        task.StartRequest();
        return task;
    }

    public IEnumerator LoginFlow()
    {
        HttpTask account = Send("account/login/?", new Dictionary<string, object>(), ServerType.GalnovoLive, false);
        yield return account.UntilDone;
        if (!account.Response.IsSuccess())
        {
            yield break;
        }
        GalnovoLiveResponse live = JsonReader.Deserialize<GalnovoLiveResponse>(account.Response.ResponseData);
        HttpTask.e_token = live.token;
        HttpTask.security_salt = live.info;
        GameUtility.GetGamePlayer().galnovoLiveUserID = live.game_user_id;

        Dictionary<string, object> fields = new Dictionary<string, object>
        {
            { "game_user_id", live.game_user_id },
            { "data_version", GameStatus.DataSheetVersion },
        };
        HttpTask game = Send("base/player/login/?", fields, ServerType.EvbeDor, true);
        yield return game.UntilDone;
        if (!game.Response.IsSuccess())
        {
            yield break;
        }
        Login = JsonReader.Deserialize<LoginResponse>(game.Response.GetDecodedResponse());
        m_default.player_key = Login.player_key;
        m_default.server_identifier = Login.server_identifier;
        PlayerPrefs.SetString(EvbeDorConstants.PlayerKeyPref, Login.player_key);
        PlayerPrefs.Save();
        PlayerStatus.SessionId = Login.session_token;
        PlayerStatus.SessionInvalid = false;
        GamePlayer player = GameUtility.GetGamePlayer();
        player.account_type = (int)Login.account_type;
        player.social_id = Login.social_id ?? string.Empty;
        player.social_type = Login.social_type;
        D.Log("[GameServerService] logged in as " + Login.player_key);
        ApplyConfig(game.Response.GetConfigData());
        AnalyticsManager.trackLogin();
        AnalyticsManager.trackPlayerLevel();
        this.StartTask(FriendsFlow());
    }

    /// <summary>
    /// Sends the friends added and deleted here, then takes the server's friends, requests and strangers, and for an
    /// HD player their leaders' bundles: at login and when the friends screen opens.
    /// </summary>
    public IEnumerator FriendsFlow()
    {
        List<string> added, deleted;
        GameUtility.GetGamePlayer().GetSocialData().GetUpdatedFriendIDs(out added, out deleted);
        Dictionary<string, object> changes = new Dictionary<string, object> { { "added", added ?? new List<string>() }, { "deleted", deleted ?? new List<string>() } };
        HttpTask friends = Send("base/social/friends/?", changes, ServerType.EvbeDor, false);
        yield return friends.UntilDone;
        HttpTask strangers = Send("base/social/strangers/?", new Dictionary<string, object>(), ServerType.EvbeDor, false);
        yield return strangers.UntilDone;
        if (friends.Response.IsSuccess() && strangers.Response.IsSuccess())
        {
            string answer = friends.Response.GetDecodedResponse();
            GameUtility.GetGamePlayer().UpdateSocialFromServer(JsonReader.Deserialize<UpdateFriendsResponse>(answer),
                JsonReader.Deserialize<FriendRequestsResponse>(answer), JsonReader.Deserialize<GetStrangersResponse>(strangers.Response.GetDecodedResponse()));
            AnalyticsManager.trackTotalFriend();
            if (EvbeDorUtilities.DeviceTypeKey == "hd")
            {
                yield return this.StartTask(Get<ResourceService>().DownloadMissingResources(GameUtility.GetOtherObjectsToDownload())).UntilDone;
            }
        }
    }

    /// <summary>Tells the server that the player turned down a friend request.</summary>
    public HttpTask RejectFriendRequest(string playerKey)
    {
        return Send("base/social/reject/?", new Dictionary<string, object> { { "friend_key", playerKey } }, ServerType.EvbeDor, false);
    }

    /// <summary>Takes the server's configuration: the DLC address, the data version, a newer localization file.</summary>
    private void ApplyConfig(ConfigData config)
    {
        if (config == null)
        {
            return;
        }
        Get<ResourceService>().BaseUrl = config.dlc_base_url;
        GameStatus.DataSheetVersion = config._id;
        GameStatus.SaveVersionInfo();
        if (!string.IsNullOrEmpty(config.localization_file_name))
        {
            Task.Create(new MTFDownloader().CheckAndDownloadLocalization(config.dlc_base_url, config.localization_file_name));
        }
    }

    /// <summary>Claims the gems that the tutorial gives.</summary>
    public HttpTask ClaimGem()
    {
        return Send("base/gacha/claim_gem/?", new Dictionary<string, object>(), ServerType.EvbeDor, false);
    }

    /// <summary>Gives the player the gems of a day's login reward.</summary>
    public HttpTask ClaimDailyLoginGems(int gems)
    {
        return Send("base/player/daily_login/?", new Dictionary<string, object> { { "gems", gems } }, ServerType.EvbeDor, false);
    }

    /// <summary>Spends a gem of the player's for gold.</summary>
    public HttpTask ConvertGem()
    {
        return Send("base/player/convert_gem/?", new Dictionary<string, object>(), ServerType.EvbeDor, false);
    }

    /// <summary>A summon of a gacha; the player's first of each gacha is free.</summary>
    public HttpTask Summon(int gachaId, bool free)
    {
        Dictionary<string, object> fields = new Dictionary<string, object> { { "gacha_id", gachaId }, { "free", free ? 1 : 0 } };
        return Send("base/gacha/summon/?", fields, ServerType.EvbeDor, false);
    }

    /// <summary>The arena: the opponents the player is matched with.</summary>
    public HttpTask GetPVPMain()
    {
        return Send("base/pvp/main/?", new Dictionary<string, object>(), ServerType.EvbeDor, false);
    }

    /// <summary>Sends an arena battle's outcome; the answer is the points it gave.</summary>
    public HttpTask EndPVPBattle(Dictionary<string, object> parameters, EVENT_ID eventId)
    {
        Dictionary<string, object> fields = new Dictionary<string, object>(parameters) { { "event_id", (int)eventId } };
        return Send("base/pvp/end_battle/?", fields, ServerType.EvbeDor, false);
    }

    /// <summary>Links the player's account to a social network account.</summary>
    public HttpTask MapSocial(MapSocialRequest request)
    {
        Dictionary<string, object> fields = new Dictionary<string, object>
        {
            { "name", request.name },
            { "social_id", request.social_id },
            { "social_type", (int)request.social_type },
        };
        return Send("base/social/map/?", fields, ServerType.EvbeDor, false);
    }
}

/// <summary>The friend requests that the server's friend list comes with.</summary>
public class FriendRequestsResponse
{
    public List<FriendRequest> friend_request;
}
