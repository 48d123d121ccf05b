public static class PlayerStatus
{
    /// <summary>
    /// Valid session id for this login session.
    /// </summary>
    public static string SessionId { get; set; }
    /// <summary>
    /// Kept apart from SessionId, so a stored id can remain while this flag marks it invalid.
    /// </summary>
    public static bool SessionInvalid { get; set; }
}
