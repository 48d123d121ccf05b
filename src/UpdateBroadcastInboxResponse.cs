/*
 * Response carrying a broadcast_inbox list of InboxObject entries, null until assigned.
 */
using System.Collections.Generic;

public sealed class UpdateBroadcastInboxResponse
{
    // 全体メッセージ
    public List<InboxObject> broadcast_inbox = null;
}
