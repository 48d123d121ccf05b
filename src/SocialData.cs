/*
 * Keeps the local player's social state (a friend table whose entries carry a sync status, pending
 * friend requests, a stranger pool and a fixed set of bots) and turns it into battle ally lists.
 * The DictionaryExtended constructor and ToDict carry the first three tables and the friend count
 * through a dictionary, while createBots rebuilds the bots on every construction. Friend edits are
 * made locally and marked UNSYNCED or DELETED. UpdateFriendsFromServer merges the server list in,
 * and GetUpdatedFriendIDs reports what still differs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using System;

/// <summary>
/// friend_info is the server's friend list that UpdateFriendsFromServer merges into the local
/// table.
/// </summary>
public sealed class UpdateFriendsResponse {
	public List<SocialPlayer> friend_info;
}

public sealed class GetStrangersResponse {
	public List<SocialPlayer> stranger;
}

internal class SortSocialPlayerByLastLogin : IComparer<SocialPlayer> {
	/// <summary>
	/// Orders by lastLoginTime descending, so the most recent login sorts first; equal times
	/// compare as 0.
	/// </summary>
	public int Compare(SocialPlayer lhs, SocialPlayer rhs) {
		if (lhs.lastLoginTime < rhs.lastLoginTime) {
			return 1;
		} else if (lhs.lastLoginTime > rhs.lastLoginTime) {
			return -1;
		} else {
			return 0;
		}
	}
}

// 属性有利順
internal class SortSocialPlayerByElementAtk : IComparer<SocialPlayer> {
	public int Compare(SocialPlayer lhs, SocialPlayer rhs) {
		// When either side has no leader the pair compares as equal; the other comparers below do
		// the same.
		if (lhs.leader == null || rhs.leader == null) {
			return 0;
		}
		Unit lhsUnit = lhs.leader;
		Unit rhsUnit = rhs.leader;
	
		// Atkの降順に修正
		int ret = GameUtility.CompareUnitElement(lhsUnit.getMetaUnit().UnitElement, rhsUnit.getMetaUnit().UnitElement);
		// Element order from GameUtility.CompareUnitElement decides first; total attack only
		// breaks ties, highest first.
		if (ret != 0) {
			return ret;
		}
		
		if (lhsUnit.GetTotalAttack() > rhsUnit.GetTotalAttack()) {
			return -1;
		} else if (lhsUnit.GetTotalAttack() < rhsUnit.GetTotalAttack()) {
			return 1;
		} else {
			return 0;
		}
	}
}

internal class SortSocialPlayerByElement : IComparer<SocialPlayer> {
	/// <summary>
	/// Keys in order: element, rarity tier descending, unit ID ascending, current level ascending.
	/// Example: two leaders of the same element and tier with IDs 5 and 9 put 5 first.
	/// </summary>
	public int Compare(SocialPlayer lhs, SocialPlayer rhs) {
		if (lhs.leader == null || rhs.leader == null) {
			return 0;
		}
		MUnit lhsUnit = lhs.leader.getMetaUnit();
		MUnit rhsUnit = rhs.leader.getMetaUnit();
		
		int ret = GameUtility.CompareUnitElement(lhsUnit.UnitElement, rhsUnit.UnitElement);
		if (ret != 0) {
			return ret;
		}
		
		if (lhsUnit.RarityTier > rhsUnit.RarityTier) {
			return -1;
		} else if (lhsUnit.RarityTier < rhsUnit.RarityTier) {
			return 1;
		}
		
		if (lhsUnit.ID > rhsUnit.ID) {
			return 1;
		} else if (lhsUnit.ID < rhsUnit.ID) {
			return -1;
		}
		
		if (lhs.leader.GetCurrentLevel() > rhs.leader.GetCurrentLevel()) {
			return 1;
		} else if (lhs.leader.GetCurrentLevel() < rhs.leader.GetCurrentLevel()) {
			return -1;
		} else {
			return 0;
		}
	}
}

// レアリティ有利順
internal class SortSocialPlayerByRarity : IComparer<SocialPlayer> {
	/// <summary>
	/// Rarity tier descending comes first, then element, then unit ID and level both descending,
	/// the reverse of SortSocialPlayerByElement for those last two keys.
	/// </summary>
	public int Compare(SocialPlayer lhs, SocialPlayer rhs) {
		if (lhs.leader == null || rhs.leader == null) {
			return 0;
		}
		MUnit lhsUnit = lhs.leader.getMetaUnit();
		MUnit rhsUnit = rhs.leader.getMetaUnit();
	
		if (lhsUnit.RarityTier > rhsUnit.RarityTier) {
			return -1;
		} else if (lhsUnit.RarityTier < rhsUnit.RarityTier) {
			return 1;
		}

		int ret = GameUtility.CompareUnitElement(lhsUnit.UnitElement, rhsUnit.UnitElement);
		if (ret != 0) {
			return ret;
		}

		if (lhsUnit.ID > rhsUnit.ID) {
			return -1;
		} else if (lhsUnit.ID < rhsUnit.ID) {
			return 1;
		}
		
		if (lhs.leader.GetCurrentLevel() > rhs.leader.GetCurrentLevel()) {
			return -1;
		} else if (lhs.leader.GetCurrentLevel() < rhs.leader.GetCurrentLevel()) {
			return 1;
		} else {
			return 0;
		}
	}
}

internal class SortSocialPlayerByHP : IComparer<SocialPlayer> {
	/// <summary>
	/// Total HP descending; SortSocialPlayerByAtk and SortSocialPlayerByRecovery follow the same
	/// pattern with total attack and total recovery.
	/// </summary>
	public int Compare(SocialPlayer lhs, SocialPlayer rhs) {
		if (lhs.leader == null || rhs.leader == null) {
			return 0;
		}
	
		if (lhs.leader.GetTotalHP() < rhs.leader.GetTotalHP()) {
			return 1;
		} else if (lhs.leader.GetTotalHP() > rhs.leader.GetTotalHP()) {
			return -1;
		} else {
			return 0;
		}
	}
}

internal class SortSocialPlayerByAtk : IComparer<SocialPlayer> {
	public int Compare(SocialPlayer lhs, SocialPlayer rhs) {
		if (lhs.leader == null || rhs.leader == null) {
			return 0;
		}
	
		if (lhs.leader.GetTotalAttack() < rhs.leader.GetTotalAttack()) {
			return 1;
		} else if (lhs.leader.GetTotalAttack() > rhs.leader.GetTotalAttack()) {
			return -1;
		} else {
			return 0;
		}
	}
}

internal class SortSocialPlayerByRecovery : IComparer<SocialPlayer> {
	public int Compare(SocialPlayer lhs, SocialPlayer rhs) {
		if (lhs.leader == null || rhs.leader == null) {
			return 0;
		}
	
		if (lhs.leader.GetTotalRecovery() < rhs.leader.GetTotalRecovery()) {
			return 1;
		} else if (lhs.leader.GetTotalRecovery() > rhs.leader.GetTotalRecovery()) {
			return -1;
		} else {
			return 0;
		}
	}
}

public class SocialData {
	/// <summary>
	/// AddFriend, AcceptFriendRequest, AddStrangerAsFriend and AddBotAsFriend raise it,
	/// DeleteFriend lowers it, and UpdateFriendsFromServer resets it and rebuilds it; every add
	/// path checks it against the player's current friend limit.
	/// </summary>
	public SecureUInt currentFriends { get; private set; } 
	/// <summary>
	/// Keyed by playerKey. DELETED entries stay here so GetUpdatedFriendIDs can report them, while
	/// DeleteFriend removes bots outright.
	/// </summary>
	Dictionary<string, Friend> friends;
	Dictionary<string, FriendRequest> friendRequests;
	Dictionary<string, SocialPlayer> strangers;
	/// <summary>
	/// Not written by ToDict; createBots fills it in both constructors.
	/// </summary>
	Dictionary<string, SocialPlayer> bots;
	
	public SocialData() {
		currentFriends = 0;
		friends = new Dictionary<string, Friend>();
		friendRequests = new Dictionary<string, FriendRequest>();
		strangers = new Dictionary<string, SocialPlayer>();
		createBots();
	}
	
	public SocialData(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) {
	}
	
	public SocialData(DictionaryExtended info) {
		// Convert.ToUInt32 accepts whatever numeric type the parsed data holds, e.g. a long 12
		// becomes 12u.
		currentFriends = Convert.ToUInt32(info.Get<object>("currentFriends"));
		var dict = info.Get<Dictionary<string, object>>("friends");
		// Each section is rebuilt only when present in the input, and entries keep their stored
		// keys.
		if (dict != null) {
			friends = new Dictionary<string, Friend>();
			foreach (var pair in dict) {
				friends.Add(pair.Key, new Friend(pair.Value as Dictionary<string, object>));
			}
		}

		dict = info.Get<Dictionary<string, object>>("friendRequests");
		if (dict != null) {
			friendRequests = new Dictionary<string, FriendRequest>();
			foreach (var pair in dict) {
				friendRequests.Add(pair.Key, new FriendRequest(pair.Value as Dictionary<string, object>));
			}
		}
		
		dict = info.Get<Dictionary<string, object>>("strangers");
		if (dict != null) {
			strangers = new Dictionary<string, SocialPlayer>();
			foreach (var pair in dict) {
				strangers.Add(pair.Key, new SocialPlayer(pair.Value as Dictionary<string, object>));
			}
		}
		createBots();
	}

	/// <summary>
	/// Writes the same keys the DictionaryExtended constructor reads, with currentFriends as a
	/// plain uint, so the result can be fed back in; bots are not included and get recreated.
	/// </summary>
	public Dictionary<string, object> ToDict() {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict.Add("currentFriends", (uint)currentFriends);

		var friendsDict = new Dictionary<string, object>();
		foreach (var pair in friends) {
			friendsDict.Add(pair.Key, pair.Value.ToDict());
		}
		dict.Add("friends", friendsDict);

		friendsDict = new Dictionary<string, object>();
		foreach (var pair in friendRequests) {
			friendsDict.Add(pair.Key, pair.Value.ToDict());
		}
		dict.Add("friendRequests", friendsDict);

		friendsDict = new Dictionary<string, object>();
		foreach (var pair in strangers) {
			friendsDict.Add(pair.Key, pair.Value.ToDict());
		}
		dict.Add("strangers", friendsDict);
		
		return dict;
	}
	
	/// <summary>
	/// TryGetValue leaves friend null on a miss, so an unknown key and a DELETED entry both give
	/// false.
	/// </summary>
	public bool IsFriend(string playerKey) {
		Friend friend;
		friends.TryGetValue(playerKey, out friend);
		if (friend != null && friend.status != Friend.SYNC_STATUS.DELETED) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns a new list of non-DELETED friends, so callers may change it without touching the
	/// table.
	/// </summary>
	public List<SocialPlayer> getFriends() {
		List<SocialPlayer> temp = new List<SocialPlayer>();
		foreach (var pair in friends) {
			if (pair.Value.status != Friend.SYNC_STATUS.DELETED) {
				temp.Add(pair.Value);
			}
		}
		return temp;
	}
	
	public List<SocialPlayer> getStrangers() {
		List<SocialPlayer> ret = new List<SocialPlayer>();
		foreach (var pair in strangers) {
			ret.Add(pair.Value);
		}
		return ret;
	}
	
	public void UpdateFriendsFromServer(UpdateFriendsResponse response) {
		// With an empty local table there is nothing to merge, so each server entry goes in as
		// SYNCED, subject to AddFriend's friend limit.
		if (friends.Count == 0) {
			foreach (var player in response.friend_info) {
				Friend friend = new Friend(player);
				AddFriend(friend, Friend.SYNC_STATUS.SYNCED);
			}
			return;
		}

		// 2つのリストを照らし合わせ、合うのを2つのリストから消す
		Dictionary<string, Friend> tmp = new Dictionary<string, Friend>(friends);
		// tmp keeps the old entries for lookup while friends and the count are rebuilt from
		// scratch through AddFriend.
		friends.Clear();
		currentFriends = 0;
		
		foreach (var player in response.friend_info) {
			// チェック
			Friend oldFriend;
			tmp.TryGetValue(player.playerKey, out oldFriend);
			// A server friend unknown locally is added as DELETED, so GetUpdatedFriendIDs lists it
			// for removal.
			if (oldFriend == null) {
				Friend friend = new Friend(player);
				AddFriend(friend, Friend.SYNC_STATUS.DELETED);	// とりあえずDELETEDにしておく
				continue;
			}
			// あった
			switch(oldFriend.status) {
				// Entries still wanted locally take the server's data, keep local fields via
				// CopyLocalData, and become SYNCED.
				case Friend.SYNC_STATUS.SYNCED:
				case Friend.SYNC_STATUS.UNSYNCED:
					Friend newFriend = new Friend(player);
					newFriend.CopyLocalData(oldFriend);	// ローカルのデータを移行する
					AddFriend(newFriend, Friend.SYNC_STATUS.SYNCED);
					break;
				case Friend.SYNC_STATUS.DELETED:
					Friend unsyncableFriend = new Friend(player);
					AddFriend(unsyncableFriend, Friend.SYNC_STATUS.DELETED);	// 消そうとしているのなら消しましょう
					break;
			}
			// Matched keys leave tmp, so the loop below sees only local entries the server did not
			// return.
			tmp.Remove(player.playerKey);
		}
		// 最新リストに無い物は未契約
		foreach (var pair in tmp) {
			Friend friend = pair.Value;
			// Those entries go back in as UNSYNCED so they are reported as additions, and DELETED
			// ones are dropped. Example: local {A SYNCED, B UNSYNCED, C DELETED} and server {A, D}
			// give A SYNCED, D DELETED and B UNSYNCED, and C is gone.
			switch (friend.status) {
				case Friend.SYNC_STATUS.SYNCED:
				case Friend.SYNC_STATUS.UNSYNCED:
					// 未契約にする
					AddFriend (friend, Friend.SYNC_STATUS.UNSYNCED);
					break;
				case Friend.SYNC_STATUS.DELETED:
					// 削除するのなら削除しましょう
					break;
			}
		}
	}
	
	/// <summary>
	/// Each list stays null until an entry of its status is seen. Bot entries create the list
	/// without being added, so an empty non-null list is possible.
	/// </summary>
	public void GetUpdatedFriendIDs(out List<string> added, out List<string> deleted) {
		added = null;
		deleted = null;
		
		if (friends != null) { 
			foreach (var pair in friends) {
				switch (pair.Value.status) {
					case Friend.SYNC_STATUS.UNSYNCED:
						if (added == null) {
							added = new List<string>();
						}
						if (!pair.Value.isBot) {
							added.Add(pair.Value.playerKey);
						}
						break;
					case Friend.SYNC_STATUS.DELETED:
						if (deleted == null) {
							deleted = new List<string>();
						}
						if (!pair.Value.isBot) {
							deleted.Add(pair.Value.playerKey);
						}
						break;
				}
			}
		}
	}

	// データを追加する
	public bool AddFriend(SocialPlayer player, Friend.SYNC_STATUS status) {
		// The default leader card is set before routing, so strangers, bots and new friends all
		// get one.
		if (player.leaderCard == null) {
			player.leaderCard = getDefaultUnit();
		}
	
		// Strangers and bots go through their own add paths, which do not receive the status
		// argument.
		if (strangers.ContainsKey(player.playerKey)) {
			return AddStrangerAsFriend(player);
		}
		
		if (bots.ContainsKey(player.playerKey)) {
			return AddBotAsFriend(player);
		}
	
		// Below the friend limit a new key is added, or a DELETED entry is replaced and counted
		// again. An existing non-DELETED key returns false.
		if (player != null && currentFriends < GameUtility.GetGamePlayer().GetCurrentFriendLimit()) {
			Friend newFriend = new Friend(player, status);
			if (!friends.ContainsKey(newFriend.playerKey)) {
				friends.Add(newFriend.playerKey, newFriend);
				currentFriends++;
				return true;
			} else if (friends[newFriend.playerKey].status == Friend.SYNC_STATUS.DELETED) {
				friends[newFriend.playerKey] = newFriend;
				currentFriends++;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Bots are removed from the table. Other friends are only marked DELETED and kept for
	/// GetUpdatedFriendIDs, so a second call for the same player returns false and leaves the count
	/// alone.
	/// </summary>
	public bool DeleteFriend(string playerKey) {
		if (playerKey == null) {
			return false;
		}
		Friend friend;
		friends.TryGetValue(playerKey, out friend);
		
		if (friend != null) {
			if (friend.isBot) {
				currentFriends--;
				friends.Remove(playerKey);
				
				return true;
			} else if (friend.status != Friend.SYNC_STATUS.DELETED) {
				friend.status = Friend.SYNC_STATUS.DELETED;
				currentFriends--;
				
				return true;
			}
		}
		return false;
	}
	
	
	/// <summary>
	/// Skips requests whose expiry is not later than the current timestamp and requests from
	/// existing friends. Neither is removed from the table.
	/// </summary>
	public List<SocialPlayer> getFriendRequests() {
		List<SocialPlayer> ret = new List<SocialPlayer>();
		foreach (var pair in friendRequests) {
			if (pair.Value.expiry > EvbeDorUtilities.CurrentTimeStamp() && !IsFriend(pair.Value.player.playerKey)) {
				ret.Add(pair.Value.player);
			}
		}
		return ret;
	}

	public bool AcceptFriendRequest(string playerKey) {
		FriendRequest request;
		friendRequests.TryGetValue(playerKey, out request);
		if (request != null) {
			return AcceptFriendRequest(request);
		}
		return false;
	}
	
	public bool AcceptFriendRequest(FriendRequest request) {
		if (request == null || request.player == null || currentFriends >= GameUtility.GetGamePlayer().GetCurrentFriendLimit()) {
			return false;
		}
		Friend newFriend = new Friend(request.player);
		// The request is removed before the duplicate check, so accepting one from an existing
		// friend consumes it and returns false. Analytics records only a real addition, and at the
		// limit nothing is removed.
		friendRequests.Remove(request.player.playerKey);
		if (!friends.ContainsKey(newFriend.playerKey)) {
			AnalyticsManager.trackFriendRequestAccepted(newFriend.playerKey);
			friends.Add(newFriend.playerKey, newFriend);
			currentFriends++;
		} else {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Requests from current friends are ignored, and a later request from the same player replaces
	/// the earlier one.
	/// </summary>
	public void AddFriendRequest(FriendRequest request) {
		if (request == null || request.player == null) {
			return;
		}
		
		if (IsFriend(request.player.playerKey)) {
			return;
		}
	
		if (request.player.leaderCard == null) {
			request.player.leaderCard = getDefaultUnit();
		}
		friendRequests[request.player.playerKey] = request;
	}
	
	public bool RejectFriendRequest(string playerKey) {
		FriendRequest request;
		friendRequests.TryGetValue(playerKey, out request);
		if (request != null) {
			return RejectFriendRequest(request);
		}
		return false;
	}
	
	public bool RejectFriendRequest(FriendRequest request) {
		if (request == null || request.player == null) {
			return false;
		}
		// Returns whether a request under that player's key was present.
		return friendRequests.Remove(request.player.playerKey);
	}
	
	public void RejectAllFriendRequests() {
		friendRequests.Clear();
	}
	
	public void clearStrangers() {
		strangers.Clear();
	}
	
	/// <summary>
	/// Like AddFriend, a DELETED entry may be replaced and counted again.
	/// </summary>
	public bool AddStrangerAsFriend(SocialPlayer stranger) {
		if (stranger == null || currentFriends >= GameUtility.GetGamePlayer().GetCurrentFriendLimit()) {
			return false;
		}
		Friend newFriend = new Friend(stranger);
		// The stranger leaves the pool before the duplicate check, so it is removed even when
		// false is returned.
		strangers.Remove(stranger.playerKey);
		if (!friends.ContainsKey(newFriend.playerKey)) {
			friends.Add(newFriend.playerKey, newFriend);
			currentFriends++;
			return true;
		} else if (friends[newFriend.playerKey].status == Friend.SYNC_STATUS.DELETED) {
			friends[newFriend.playerKey] = newFriend;
			currentFriends++;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Strangers without a leader card are not stored, and an existing key is overwritten.
	/// </summary>
	public void AddStranger(SocialPlayer stranger) {
		if (stranger == null) {
			return;
		}
		if (stranger.leaderCard == null) {
			return;
		}
		strangers[stranger.playerKey] = stranger;
	}
	
	/// <summary>
	/// Unlike AddStrangerAsFriend there is no DELETED case, because DeleteFriend removes bots
	/// instead of marking them.
	/// </summary>
	public bool AddBotAsFriend(SocialPlayer bot) {
		if (bot == null || currentFriends >= GameUtility.GetGamePlayer().GetCurrentFriendLimit()) {
			return false;
		}
	
		Friend newFriend = new Friend(bot);
		if (!friends.ContainsKey(newFriend.playerKey)) {
			friends.Add(newFriend.playerKey, newFriend);
			currentFriends++;
		} else {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Searches friends, then strangers, then bots, comparing playerKey values. A friend entry
	/// matches whatever its status.
	/// </summary>
	public SocialPlayer GetAlly(string player_id)
	{
		foreach (var pair in friends)
		{
			if(pair.Value.playerKey==player_id)
			{
				return pair.Value;
			}
		}
		foreach (var pair in strangers)
		{
			if(pair.Value.playerKey==player_id)
			{
				return pair.Value;
			}
		}
		foreach (var pair in bots)
		{
			if(pair.Value.playerKey==player_id)
			{
				return pair.Value;
			}
		}
		return null;
	}
	
	// battle friend用に友達とか他人とかからランダムに取る
	public List<SocialPlayer> getAllies() {
		// Takes up to 20 friends, usable ones first, then up to 3 outsiders from strangers and
		// then bots. usedMap keeps any player from appearing twice.
		HashSet<string> usedMap = new HashSet<string>();
		List<SocialPlayer> ret = new List<SocialPlayer>();
		List<SocialPlayer> unusableFriends = new List<SocialPlayer>();
		uint count = 0;
		
		// 実際に存在する友達
		foreach (var pair in friends) {
			if (!usedMap.Contains(pair.Value.playerKey) && pair.Value.status != Friend.SYNC_STATUS.DELETED) {
				if (pair.Value.CanUseForBattle()) {
					ret.Add(pair.Value);
					usedMap.Add(pair.Value.playerKey);
					count++;
				} else {
					unusableFriends.Add(pair.Value);
				}
			}
			if (count >= 20u) {
				break;
			}
		}
		
		// Friends failing CanUseForBattle only fill the slots left of the 20.
		if (count < 20u && unusableFriends.Count > 0) {
			foreach (var player in unusableFriends) {
				ret.Add(player);
				usedMap.Add(player.playerKey);
				count++;
				if (count >= 20u) {
					break;
				}
			}
		}

		// 存在する他のプレイヤー
		count = 0;
		// count restarts for the outsider cap. At most strangers.Count squared random values are
		// read (e.g. 9 for 3 strangers), so the loop ends even when fewer than 3 new keys turn up.
		int needCount = strangers.Count * strangers.Count;
		foreach (var player in GameUtility.RandomValues(strangers).Take( needCount ) ) {
			if (!usedMap.Contains(player.playerKey)) {
				ret.Add(player);
				usedMap.Add(player.playerKey);
				count++;
			}
			if (count >= 3u) {
				break;
			}
		}

		
		// 存在しない他のプレイヤー:Bot
		needCount = bots.Count * bots.Count;
		// Bots share the stranger counter, so strangers and bots together make at most 3. Bots
		// already in the friend table are skipped.
		foreach (var player in GameUtility.RandomValues(bots).Take( needCount ) ) {
			if (count >= 3u) {
				break;
			}
			if (!usedMap.Contains(player.playerKey) && !friends.ContainsKey(player.playerKey)) {
				ret.Add(player);
				usedMap.Add(player.playerKey);
				count++;
			}
		}

		return ret;
	}
	
	// ボス戦用
	public List<SocialPlayer> getAllies(ELEMENT_TYPE type, bool isTutorial) {
		// Same selection for boss battles, but each pick needs a leader card whose element equals
		// type. There is no fallback for unusable friends.
		HashSet<string> usedMap = new HashSet<string>();
		List<SocialPlayer> ret = new List<SocialPlayer>();
		uint count = 0;
		
		// In the tutorial, friends and strangers are skipped and count stays 0, so up to 3
		// matching bots are returned.
		if (!isTutorial) {
			// 実際に存在する友達
			foreach (var pair in friends) {
				if (!usedMap.Contains(pair.Value.playerKey) && pair.Value.status != Friend.SYNC_STATUS.DELETED && pair.Value.leaderCard != null && 
					pair.Value.leaderCard.getMetaUnit().UnitElement == (int)type) {
					ret.Add(pair.Value);
					usedMap.Add(pair.Value.playerKey);
					count++;
				}
				if (count >= 20u) {
					break;
				}
			}

			count = 0;
			// 存在する他のプレイヤー
			int needCount = strangers.Count * strangers.Count;
			foreach (var player in GameUtility.RandomValues(strangers).Take( needCount )) {
				if (!usedMap.Contains(player.playerKey) && player.leaderCard != null && 
					player.leaderCard.getMetaUnit().UnitElement == (int)type) {
					ret.Add(player);
					usedMap.Add(player.playerKey);
					count++;
				}
				if (count >= 3u) {
					break;
				}
			}
		}

		// 存在しない他のプレイヤー:Bot
		int needBotCount = bots.Count * bots.Count;
		foreach (var player in GameUtility.RandomValues(bots).Take( needBotCount )) {
			if (count >= 3u) {
				break;
			}
			if (!usedMap.Contains(player.playerKey) && !friends.ContainsKey(player.playerKey) && 
				player.leaderCard != null && player.leaderCard.getMetaUnit().UnitElement == (int)type) {
				ret.Add(player);
				usedMap.Add(player.playerKey);
				count++;
			}
		}

		return ret;
	}

	//ランダムな最終ログイン時間　1~24時間前の範囲で設定
	long getRandomLoginTime(){
		// UnityEngine.Random.Range with ints excludes the maximum, so this subtracts 3600 to 86399
		// from the current timestamp.
		return EvbeDorUtilities.CurrentTimeStamp() - UnityEngine.Random.Range(1 * 3600,1 * 3600 * 24);
	}
	
	void createBots() {
		// Builds the bot table only when it is missing or empty; both constructors call this.
		if (bots == null || bots.Count == 0) {
			bots = new Dictionary<string, SocialPlayer>(){
				{ "mockally", new SocialPlayer("mockally", "MOCKALLY", 1, createUnit(GameConstant.INIT_CHARACTER_UNIT_ID_LIST[0]), getRandomLoginTime(), null, 0L) },
			};
           foreach(var data in bots)
            {
				// isBot makes DeleteFriend remove the entry outright and keeps it out of
				// GetUpdatedFriendIDs.
				data.Value.isBot = true;
            }
		}
	}
	
	Unit createUnit(uint unitId)
	{
		// Only the unit ID and the lock flag are set, and other Unit fields keep their defaults.
		Unit unit = new Unit();
		unit.unit_id = unitId;
		unit.is_locked = true;
		return unit;
	}
	
	Unit getDefaultUnit() {
		return createUnit(GameConstant.INIT_CHARACTER_UNIT_ID_LIST[0]);
	}
}
