namespace BELLERO.Client
{
    public partial class BELLEROTaskPane
    {
        /// <summary>
        /// ProgId under which CTPFactoryAvailable creates the task pane: the ProgId of this class.
        /// </summary>
        public static string ProgId_TaskPane = "BELLERO.Client.BELLEROTaskPane";

        /// <summary>
        /// Keys of the tree view's images. Nodes carry these keys as ImageKey, and the icons are
        /// added under them in the constructor.
        /// </summary>
        internal static class Resources
        {
            public const string tick = "tick";
            public const string update = "update";
            public const string export_excel = "export_excel";
            public const string error = "error";
            public const string clock_red = "clock_red";
            public const string clock = "clock";
        }

        /// <summary>
        /// State of the shared objects shown on the ribbon status button, kept in
        /// Addin.update_available: all synced, an update available, or an error.
        /// </summary>
        internal enum Update
        {
            Nothing = 0,
            Available = 1,
            Error = 2
        }
    }
}
