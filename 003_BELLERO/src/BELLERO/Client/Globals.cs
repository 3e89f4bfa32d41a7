namespace BELLERO.Client
{
    /// <summary>
    /// The command bars the add-in adds entries to, and the prefix of those entries' tags.
    /// Core.ResetCommandBars deletes from these bars every control whose tag starts with
    /// tagPrefix, so every tag the add-in sets (Addin.RIBBON_BELLERO_TOOL, ...) starts with it.
    /// </summary>
    public static class Globals
    {
        public const string identifierPrefix_standardMenubar = Core.RIBBON_BELLERO_TOOL;
        public const string identifierPrefix_standardToolbar = Core.CMD_MENU_BAR;
        public const string tagPrefix = "SpreadSheetSpace.";
    }
}
