/*
 * Holds constant text only: ten log messages that tell why a sheet change was refused or allowed,
 * and the two undo-list labels of Excel's cell-insert actions.
 */
namespace BELLERO.Client.Changes.Excel
{
    /// <summary>
    /// Log texts of the sheet-change checks (BackgroundSync.ValidateRangeChange), and the two
    /// Excel undo-list texts of the actions that shift cells.
    /// </summary>
    internal static class ChangesStrings
    {
        /// <summary>
        /// Being const, these values are copied into each assembly that uses them at compile time,
        /// so changing one means rebuilding those assemblies too.
        /// </summary>
        public const string CELL_SHIFT_ACTION = "Insert Cells";
        public const string CELL_SHIFT_ACTION_ALT = "Insert Copied Cells";

        /// <summary>
        /// The texts from here on are log messages only; each says whether the change was refused
        /// or allowed and, where it can, why.
        /// </summary>
        public const string CELLS_INSERT_FIRST_LOG = "Insert refused: the area overlaps a shared object";
        public const string CELL_LOCKED_LOG = "Change refused: locked cells of a form";
        public const string FULL_SHEET_MODIFY_LOG = "Change refused: read-only shared sheet";
        public const string INSERT_CELLS_ALLOWED_LOG = "Insert of whole rows or columns allowed";
        public const string INSERT_DELETE_FORM_LOG = "Insert or delete refused: read-only object";
        public const string INSERT_DELETE_ROW_COLUMN_LOG = "Insert or delete of rows or columns refused";
        public const string ROW_COLUMN_INSERT_LOG = "Insert of rows or columns refused: the object would be split";
        public const string UNDO_ERROR_LOG = "Undo of the refused change failed";
        public const string UNKNOWN_OBJECT_LOG = "Unknown object type in the change check";
        public const string VERSIONING_WRITE_ERROR_LOG = "Change refused: the object is in versioning";
    }
}
