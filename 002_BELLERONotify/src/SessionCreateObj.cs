namespace BELLERO.Notify
{
    /// <summary>
    /// Broker path (relative to the broker base, which ends in '/') that opens a session.
    /// </summary>
    public class SsSessionCreateObj
    {
        public static string URI = "sbc/session";
    }

    /// <summary>
    /// Orchestrator path where a broker session is registered and kept alive.
    /// </summary>
    public class SbcSessionCreateObj
    {
        public static string URI = "/sbc/session";
    }
}
