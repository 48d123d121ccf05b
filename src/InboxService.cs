using System.Collections.Generic;
using EvbeDor;

/// <summary>The inbox: the messages to all players and to this player, as the server last gave them.</summary>
public class InboxService : Service
{
    public bool IsFetchingData { get; private set; }

    public List<InboxObject> InboxBroadcastObjectList { get; private set; } = new List<InboxObject>();

    public List<InboxObject> InboxPlayerObjectList { get; private set; } = new List<InboxObject>();

    public List<InboxObject> GetAllInboxObject()
    {
        List<InboxObject> all = new List<InboxObject>(InboxPlayerObjectList);
        all.AddRange(InboxBroadcastObjectList);
        return all;
    }
}
