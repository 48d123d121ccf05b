namespace EvbeDor
{
    /// <summary>A response's status: the server's status_no, or the HTTP code of a failed request.</summary>
    public enum StatusCode
    {
        UNKNOWN = 0,
        SUCCESS = 200,
        Forbidden = 403
    }
}
