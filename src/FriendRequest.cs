/*
 * Holds a pending friend request as a SocialPlayer plus an expiry, and converts it from and to a
 * dictionary keyed by "player" and "expiry", so ToDict output can be read back by the dictionary
 * constructor.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// Friend request.
/// Represents a pending friend request sent by the player
/// </summary>
public class FriendRequest {

    public SocialPlayer player ;
    public long expiry;

    public FriendRequest() { }

    public FriendRequest(SocialPlayer player, long expiry)
	{
        this.player = player;
        this.expiry = expiry;
    }
    public FriendRequest(Dictionary<string, object> dictionary) : this(new EvbeDor.DictionaryExtended(dictionary)) { }
    public FriendRequest(EvbeDor.DictionaryExtended info)
    {
        player = new SocialPlayer(info.Get<Dictionary<string, object>>("player"));
        // Reading the value as an object and converting it accepts any numeric type the
        // deserialized data carries, such as int or double.
        expiry = Convert.ToInt64(info.Get<System.Object>("expiry"));
    }

    /// <summary>
    /// friend_info and expire_time are aliases over the same two fields.
    /// </summary>
    public SocialPlayer friend_info{
		get{ return this.player;}
		set{this.player = value;}
	}
    public long expire_time {
        get { return this.expiry; }
        set { this.expiry = value; }
    }

    public virtual Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        // Requires player to be set; the parameterless constructor leaves it null.
        dictionary["player"] = this.player.ToDict();
        dictionary["expiry"] = this.expiry;
        return dictionary;
    }
}
