using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The friends screen: the friends, in the order of the sorter picked, each with delete; the requests with accept and
/// reject; the strangers to add, up to the friend limit; signed in with Facebook, the player's score and the Facebook
/// friends with theirs. Opening it, and each change, goes through the server.
/// </summary>
public class UIFriendsHandler : MonoBehaviour
{
    private static readonly IComparer<SocialPlayer>[] s_sorters =
    {
        new SortSocialPlayerByLastLogin(), new SortSocialPlayerByElementAtk(), new SortSocialPlayerByElement(), new SortSocialPlayerByRarity(),
        new SortSocialPlayerByHP(), new SortSocialPlayerByAtk(), new SortSocialPlayerByRecovery(),
    };

    private int m_sorter;
    private int m_score;
    private GameObject m_list;

    public static UIFriendsHandler Open(GameObject scene)
    {
        UIFriendsHandler friends = scene.ReplaceChild("Friends").AddComponent<UIFriendsHandler>();
        friends.Sync();
        return friends;
    }

    /// <summary>Sends the changes to the server and shows its lists, and the player's score on Facebook; the lists go meanwhile.</summary>
    private void Sync()
    {
        this.StartTask(SyncFlow());
    }

    private IEnumerator SyncFlow()
    {
        DestroyImmediate(m_list);
        FacebookHelper.GetDataFromAPI("/me/scores", result =>
        {
            List<object> scores = ((Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize(result.Text))["data"] as List<object>;
            m_score = scores.Count > 0 ? Convert.ToInt32(((Dictionary<string, object>)scores[0])["score"]) : 0;
        });
        yield return Task.Create(Service.Get<GameServerService>().FriendsFlow()).UntilDone;
        Refresh();
    }

    private void Refresh()
    {
        DestroyImmediate(m_list);
        m_list = gameObject.AddChild("FriendList");
        GamePlayer player = GameUtility.GetGamePlayer();
        SocialData social = player.GetSocialData();
        m_list.AddLabel("FriendCount", "Friends " + player.GetTotalFriend() + "/" + (uint)player.GetCurrentFriendLimit());
        m_list.AddButton("SortButton", Service.Get<SqlText>().LoadSqlText("FRIEND_" + s_sorters[m_sorter].GetType().Name, gameObject), go =>
        {
            m_sorter = (m_sorter + 1) % s_sorters.Length;
            Refresh();
        });
        List<SocialPlayer> friends = player.getFriends();
        friends.Sort(s_sorters[m_sorter]);
        foreach (SocialPlayer friend in friends)
        {
            Row(friend, "DeleteFriend_", "Delete", () => social.DeleteFriend(friend.playerKey));
        }
        foreach (SocialPlayer request in player.getFriendRequests())
        {
            Row(request, "AcceptRequest_", "Accept", () => social.AcceptFriendRequest(request.playerKey));
            m_list.AddButton("RejectRequest_" + request.playerKey, "Reject", go =>
            {
                social.RejectFriendRequest(request.playerKey);
                Service.Get<GameServerService>().RejectFriendRequest(request.playerKey);
                Refresh();
            });
        }
        foreach (SocialPlayer stranger in player.getStrangers())
        {
            Row(stranger, "AddStranger_", "Add", () => social.AddStrangerAsFriend(stranger));
        }
        if (FB.IsLoggedIn)
        {
            m_list.AddLabel("FacebookScore", "Your score " + m_score);
            foreach (FacebookFriend friend in FacebookHelper.fbFriends.Values)
            {
                m_list.AddButton("FeedFriend_" + friend.FbID, friend.FbName + " score " + friend.score, go => FacebookHelper.FeedFriend(friend.FbID, null));
            }
        }
        m_list.AddButton("CloseFriendsButton", "Close", go => Destroy(gameObject));
    }

    /// <summary>A player with a button whose change goes to the server; a change refused is the friend limit's.</summary>
    private void Row(SocialPlayer other, string prefix, string action, Func<bool> change)
    {
        m_list.AddLabel("Player_" + other.playerKey, string.Format("{0} Lv{1} {2} Lv{3}", other.name, other.level, other.leader.GetName(), other.leader.GetCurrentLevel()));
        m_list.AddButton(prefix + other.playerKey, action, go =>
        {
            if (change())
            {
                Sync();
            }
            else
            {
                Service.Get<PopupService>().ShowGeneralInfoPopup("FRIEND_LIMIT_TITLE", "FRIEND_LIMIT_TEXT", string.Empty, true, null, false);
            }
        });
    }
}
