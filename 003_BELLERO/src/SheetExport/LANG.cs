/*
 * Holds fixed English texts that the sheet loader logs or shows, and in NAMES a range-name marker
 * and three table-style name prefixes. All members are constants with no behavior.
 */
namespace SheetExport
{
    /// <summary>
    /// Log and message texts of the sheet loader (BackgroundSync.LoadSheet).
    /// </summary>
    internal static class LANG
    {
        public const string CLOSING_DISK_WORKBOOK = "Closing the downloaded workbook";
        public const string DELETING_TEMP_WORKBOOK_NAMES = "Could not delete a name of the downloaded workbook";
        /// <summary>
        /// Ends with ": ", so the sheet name is appended directly after it.
        /// </summary>
        public const string DESCRIPTION_USED_WHILE_OPENING_SS = "Sheet name taken from the description: ";
        /// <summary>
        /// The three dialog texts log the user's answer to the name-conflict prompt: cancel, keep
        /// the local names, or replace them.
        /// </summary>
        public const string DIALOG_CANCEL_RESULT = "Conflicting names: the user cancelled";
        public const string DIALOG_NO_RESULT = "Conflicting names: the user kept the local names";
        public const string DIALOG_OK_RESULT = "Conflicting names: the user replaced the local names";
        public const string EXCEL_CANT_RESET_FORMATS = "Excel could not reset the formats";
        public const string EXCEL_UNABLE_TO_CHANGE_TABLE_FILTER = "Excel could not change the table filter";
        public const string EXCEPTION_CLOSING_AND_DISPOSING_DISK_WORKBOOK = "Error closing the downloaded workbook";
        public const string EXCEPTION_ENABLING_EXCEL_SAVE_MESSAGES = "Error enabling the Excel save messages again";
        public const string EXCEPTION_NOT_POSSIBLE_TO_MANAGE_AUXILIARY_WSS_FOR_CHART_WS = "The chart data sheets could not be handled";
        public const string EXCEPTION_TRYING_TO_INITIALIZE_HELP_WS = "Error preparing the helper sheet";
        public const string EXCEPTION_TRYING_TO_OBTAIN_THE_CHART_DATASHEET_BY_NAME = "Error finding the chart data sheet by name";
        public const string EXCEPTION_WORKING_IN_NON_TABLE = "Error loading a range that is not a table";
        public const string EXCEPTION_WORKING_IN_REMOTE_TABLE = "Error loading a shared table";
        public const string FINISHED_GETTING_NAMES_GLOBAL = "Finished reading the workbook names";
        public const string GETTING_NAMES_GLOBAL = "Reading the workbook names";
        public const string LANLERIOEXCEPTION_CHART_NOT_FOUND = "The shared chart was not found in the downloaded workbook";
        public const string LANLERIO_EXCEPTION_AT_THE_OPENNIG_OF_A_BELLERO_WORKBOOK = "Error opening the downloaded workbook";
        public const string LANLERIO_INVALID_OBJ_TYPE = "Invalid object type";
        public const string MAN_CLONING_DISK_FILE = "Copying the downloaded workbook into the sheet";
        /// <summary>
        /// Logged when closing starts; CLOSING_DISK_WORKBOOK is a separate text.
        /// </summary>
        public const string MAN_START_CLOSING = "Closing the downloaded workbook: start";
        public const string NAMES_EXCEPTION = "Loading cancelled because of conflicting names";
        /// <summary>
        /// Ends with ": " so the conflicting names follow it.
        /// </summary>
        public const string NAMES_SUCH_AS = "Conflicting names: ";
        public const string UNABLE_TO_ASSIGN_SS_NAME = "The sheet name could not be set";
        public const string WORKING_IN_REMOTE_TABLE = "Loading a shared table";
    }

    /// <summary>
    /// Name marker of a shared interval's range, and the built-in table style name prefixes.
    /// </summary>
    internal static class NAMES
    {
        public const string BELLERO_RANGE = "BELLERO_RANGE";
        /// <summary>
        /// These are prefixes of full style names, for example "TableStyleLight9". None is a prefix
        /// of another, so a name starts with at most one of them.
        /// </summary>
        public const string TABLE_STYLE_LIGHT = "TableStyleLight";
        public const string TABLE_STYLE_DARK = "TableStyleDark";
        public const string TABLE_STYLE_MEDIUM = "TableStyleMedium";
    }
}
