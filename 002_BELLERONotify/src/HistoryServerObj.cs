using System;

namespace BELLERO.Notify
{
    /// <summary>
    /// A history server host and its state code.
    /// </summary>
    public class HistoryServerObj
    {
        /// <summary>
        /// Orchestrator path that answers the history server address as a JSON string.
        /// </summary>
        public static string URI = "/server/history";

        public String hostname;
        public int state;
    }
}
