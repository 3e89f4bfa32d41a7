namespace BELLERO.Notify
{
    /// <summary>
    /// HTTP method of a RestClient request; the member name is sent as the method, so each name is
    /// the verb itself.
    /// </summary>
    public enum HttpVerb
    {
        GET,
        POST
    }
}
