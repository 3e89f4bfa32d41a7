namespace BELLERO.Notify {
    /// <summary>
    /// Host name and state of a view server; state is kept as a raw int.
    /// </summary>
    public class ViewServerObj {
        /// <summary>
        /// Orchestrator path that names the view server.
        /// </summary>
        public static string URI = "/server/view";

        public string hostname;
        public int state;
    }
}
