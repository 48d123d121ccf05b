/*
 * Carries one friend's id, name, picture link and score, and converts it to and from a
 * string-keyed dictionary and .NET serialization data. Both read paths and both write paths use
 * the same four keys. So ToDict output fed back to the dictionary constructor, or GetObjectData
 * output read by the protected constructor, rebuilds the same values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using EvbeDor;

// The player's Facebook friends information.
public class FacebookFriend : ISerializable
{
    public readonly string FbID;
    public readonly string FbName;
    public string pictureURL;
    public int score;
    
    public FacebookFriend(string fb_id, string name)
    {
        FbID = fb_id;
        FbName = name;
    }
    
    /// <summary>
    /// Wraps a plain dictionary in DictionaryExtended so both input forms share one reading
    /// constructor.
    /// </summary>
    public FacebookFriend(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) {}
    
    public FacebookFriend(DictionaryExtended info)
    {
        FbID = info.Get<string>("FbID");
        FbName = info.Get<string>("FbName");
        pictureURL = info.Get<string>("pictureURL");
        
        score = info.Get<int>("score");
    }
    
    /// <summary>
    /// Called by the serializer through ISerializable; a key read here must also be written in
    /// GetObjectData and ToDict.
    /// </summary>
    protected FacebookFriend(SerializationInfo info, StreamingContext context) : this(new SerializationInfoExtended(info), context) {}
    
    protected FacebookFriend(SerializationInfoExtended info, StreamingContext context)
    {
        FbID = info.Get<string>("FbID");
        FbName = info.Get<string>("FbName");
        pictureURL = info.Get<string>("pictureURL");
        score = info.Get<int>("score");
    }
    
    public virtual Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> friendDict = new Dictionary<string, object>();
        
        friendDict.Add("FbID", FbID);
        friendDict.Add("FbName", FbName);
        friendDict.Add("pictureURL", pictureURL);
        friendDict.Add("score", score);
        
        return friendDict;
    }
    
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("FbID", FbID);
        info.AddValue("FbName", FbName);
        info.AddValue("pictureURL", pictureURL);
        info.AddValue("score", score);
    }
}
