using System.Collections.Generic;

/// <summary>
/// Friend.
/// Serialized version of SocialPlayer
/// Represents a player and all relevant information required for UI display.
///  Player informationn can be obtained from social networks or from game server.
/// Hence this structure is mainly _readonly and should not be used in calculations!
/// Tyoically used for small player 'cards' i.e. snippets of player info
/// to display in a list.
/// </summary>
public class Friend : SocialPlayer {
	public enum SYNC_STATUS{
		SYNCED,UNSYNCED,DELETED,BOT
	}
    public Friend.SYNC_STATUS  status ;

    public Friend(SocialPlayer player, Friend.SYNC_STATUS status):base(player)
	{
        this.status = status;
    }
	
	/// <summary>
	/// Friends built from a plain player start UNSYNCED until reconciled.
	/// </summary>
	public Friend(SocialPlayer player):this(player, Friend.SYNC_STATUS.UNSYNCED)
	{
    }

    public Friend(Dictionary<string, object> dictionary) : this(new EvbeDor.DictionaryExtended(dictionary)) { }
    public Friend(EvbeDor.DictionaryExtended info):base(info)
	{
		// The status is stored as its enum integer, matching ToDict; reordering SYNC_STATUS
		// members would remap saved records.
		this.status = (Friend.SYNC_STATUS)info.Get <int>("status");
	}

    public override Dictionary<string, object> ToDict()
    {
		Dictionary<string,object> base_dict = base.ToDict ();
		base_dict.Add ("status", (int)this.status);
		return base_dict;
    }

	/// <summary>
	/// Only the locally kept fields are carried over, so server-side data on this record is
	/// preserved while user choices survive a refresh.
	/// </summary>
	public void CopyLocalData(Friend f)
	{
		this.lastUsedTime = f.lastUsedTime;
		this.isFavourite = f.isFavourite;
	}
}
