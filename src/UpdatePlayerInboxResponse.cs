/*
 * Response carrying a player_inbox list of InboxObject entries, null until assigned.
 */
using System.Collections.Generic;

public sealed class UpdatePlayerInboxResponse
{
    // 個別メッセージ
    public List<InboxObject> player_inbox = null;
}
