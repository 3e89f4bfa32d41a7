/*
 * Checks a change the user has just made on a worksheet against the list of tracked objects. When
 * the change breaks a rule, it shows a modal error, asks Excel to undo the last action and returns
 * false, so it has to run after Excel has applied the change. A first pass under the shared list
 * lock rejects changes that touch ranges under versioning, locked cells of writable forms, or
 * ranges of objects lacking READ_WRITE permission, and blocks row or column actions that would
 * split such a range. A second pass runs only for insert, delete and row/column actions and works
 * on each selection area. It vets the shift through CanShiftColumns, CanShiftRows and
 * WarnIfStockExchangeRange, then moves each object's firstRow or firstCol, or marks full-sheet
 * objects as having a pending update.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NetOffice.ExcelApi;
using BELLERO.Client;
using BELLERO.Client.Common;
using BELLERO.Client.Changes.Excel;
using System.Windows.Forms;
using Application = NetOffice.ExcelApi.Application;
using Excel = NetOffice.ExcelApi;
using BELLERO.Client.Common;
namespace SheetExport
{
    internal partial class BackgroundSync
    {

        /// <summary>
        /// The worksheet argument is cast to Worksheet at each use, so it must be an Excel
        /// Worksheet. The range argument is the range Excel reports as changed. The action string
        /// is looked up in ExcelActions, and a string with no entry skips every action-specific
        /// branch.
        /// </summary>
        public static Boolean ValidateRangeChange(object worksheet, Range range, string action, List<BELLEROObj> belleroObjList)
        {

            // Checks the changed range itself, with both trailing arguments set to zero, and keeps
            // the result in valid. Later calls to WarnIfStockExchangeRange for shifted regions
            // happen only while valid is still false.
            bool valid = WarnIfStockExchangeRange((worksheet as Worksheet), range, 0, 0);
            // Holds the shared lock only for this first pass. The second phase takes the same lock
            // again for each area, because it reads and also writes the objects' positions.
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                foreach (BELLEROObj belleroObj in belleroObjList)
                {
                    // A versioning object blocks any change that overlaps its range, whatever its
                    // type or permission. This check runs before the type switch, so it applies to
                    // charts and pivot tables as well.
                    if (belleroObj.isVersioning)
                    {
                        Range belleroRange = belleroObj.GetRange();
                        // Intersect returns null when the two ranges share no cell, so a null
                        // result means this object is untouched by the change.
                        if (((worksheet as Worksheet).Application.Intersect(belleroRange, range)) != null)
                        {
                            Logger.Info(ChangesStrings.VERSIONING_WRITE_ERROR_LOG);
                            var myBox = new CustomMessageBox(Strings.VERSIONING_WRITE_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                            // The dialog is modal, so the code waits for the user to close it
                            // before undoing.
                            DialogResult result = myBox.ShowDialog(); myBox.Dispose();
                            // The undo is attempted but its failure is only logged. The method
                            // still returns false, so the caller treats the change as rejected
                            // even when it could not be rolled back.
                            try
                            {
                                ((worksheet as Worksheet).Application as Excel.Application).Undo();
                            }
                            catch (Exception ec)
                            {
                                Logger.Error(ChangesStrings.UNDO_ERROR_LOG, ec);
                            }
                            return false;
                        }
                    }

                    // Only WORKSHEET and WORKBOOK objects get permission and position checks here.
                    // AGGREGATE_TABLE, CHART and PIVOT_TABLE pass without checks, and any other
                    // type is logged as unknown but not rejected.
                    switch (belleroObj.type)
                    {
                        case ObjType.WORKSHEET:
                        case ObjType.WORKBOOK:
                            // A writable form accepts edits only in its unlocked cells. The check
                            // compares how many changed cells fall inside the form with how many
                            // also fall inside its unlocked range.
                            if (belleroObj.is_form)
                            {
                                if (belleroObj.getPermission() == ViewPermissionType.READ_WRITE)
                                {
                                    Range belleroRange = belleroObj.GetRange();
                                    Range intersectRange = ((worksheet as Worksheet).Application as Excel.Application).Intersect(belleroRange, range);
                                    if (intersectRange != null)
                                    {
                                        Range belleroUnlockRange = belleroObj.GetUnlockedRange();
                                        Range intersectUnlockRange = ((worksheet as Worksheet).Application as Excel.Application).Intersect(belleroUnlockRange, range);
                                        // For example, if an edit covers 4 cells of the form and
                                        // only 3 of them are unlocked, the counts are 3 and 4, so
                                        // the edit is rejected. A null unlocked intersection means
                                        // every touched cell is locked.
                                        if (intersectUnlockRange == null || intersectUnlockRange.Count != intersectRange.Count)
                                        {
                                            Logger.Info(ChangesStrings.CELL_LOCKED_LOG);
                                            var myBox = new CustomMessageBox(Strings.MODIFY_LOCKED_FORM_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                                            DialogResult result = myBox.ShowDialog(); myBox.Dispose();
                                            try
                                            {
                                                ((worksheet as Worksheet).Application as Excel.Application).Undo();
                                            }
                                            catch (Exception ec)
                                            {
                                                Logger.Error(ChangesStrings.UNDO_ERROR_LOG, ec);
                                            }
                                            return false;
                                        }
                                    }
                                }
                            }
                            // Objects without READ_WRITE permission are protected. A full-sheet
                            // object rejects any change on the sheet at all, while a partial one
                            // rejects only overlapping changes and splitting row or column
                            // actions.
                            if (belleroObj.getPermission() != ViewPermissionType.READ_WRITE)
                            {
                                if (belleroObj.partialType != PartialType.FULL_SHEET)
                                {
                                    Range belleroRange = belleroObj.GetRange();
                                    Range intersectRange = ((worksheet as Worksheet).Application as Excel.Application).Intersect(belleroRange, range);
                                    if (intersectRange != null)
                                    {
                                        Workbook workbook = ((Excel.Worksheet)range.Worksheet).Parent as Workbook;
                                        // Because && binds tighter than ||, this passes in two
                                        // cases. The first is an INSERT_CELLS action on whole rows
                                        // (16384 columns) starting at or above the object's top
                                        // row. The second is a change spanning whole columns
                                        // (1048576 rows) starting at or left of the object's first
                                        // column. In both cases the object is pushed aside rather
                                        // than overwritten.
                                        if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.INSERT_CELLS) && (belleroRange.Row >= range.Row && range.Columns.Count == 16384 || belleroRange.Column >= range.Column && range.Rows.Count == 1048576))
                                        {
                                            Logger.Info(ChangesStrings.INSERT_CELLS_ALLOWED_LOG);
                                        }
                                        else
                                        {
                                            Logger.Info(ChangesStrings.ROW_COLUMN_INSERT_LOG);
                                            var myBox = new CustomMessageBox(Strings.MODIFY_IMPORTED_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                                            DialogResult result = myBox.ShowDialog(); myBox.Dispose();
                                            try
                                            {
                                                ((worksheet as Worksheet).Application as Excel.Application).Undo();
                                            }
                                            catch (Exception ec)
                                            {
                                                Logger.Error(ChangesStrings.UNDO_ERROR_LOG, ec);
                                            }
                                            return false;
                                        }
                                    }
                                    // The row and column checks below run even when the changed
                                    // range does not overlap the object, because inserting or
                                    // deleting can still split it from outside.
                                    Range ContainerRange = null;
                                    if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.DELETE_ROW || ExcelActions[action] == ExcelAction.ADD_TABLE_ROW || ExcelActions[action] == ExcelAction.INSERT_ROWS))
                                    {
                                        // When the changed range sits inside an Excel table, the
                                        // table's full range is used as the reference. Reading
                                        // ListObject outside a table throws, and the catch falls
                                        // back to the changed range itself.
                                        Range oldRange = null;
                                        try
                                        {
                                            oldRange = range.ListObject.Range;
                                        }
                                        catch
                                        {
                                            oldRange = range;
                                        }
                                        // Covers every cell below the reference range, in the same
                                        // columns, down to the last sheet row. These are the cells
                                        // that move when rows are added to or removed from that
                                        // range.
                                        ContainerRange = (worksheet as Worksheet).Range((worksheet as Worksheet).Cells[oldRange.Row + oldRange.Rows.Count, oldRange.Column], (worksheet as Worksheet).Cells[1048576, oldRange.Column + oldRange.Columns.Count - 1]);
                                        Range actualRange = (worksheet as Worksheet).Application.Intersect(belleroRange, ContainerRange);
                                        if (actualRange != null)
                                        {
                                            // If only part of the object lies in the moving
                                            // region, the action would split it. For example, with
                                            // the reference range A10:C10 the region is
                                            // A11:C1048576. An object at B5:B15 has 11 cells and
                                            // only 5 of them lie in the region, so the action is
                                            // rejected. An object at B12:B15 lies wholly in the
                                            // region and is allowed.
                                            if (actualRange.Count != belleroRange.Count)
                                            {
                                                Logger.Info(ChangesStrings.ROW_COLUMN_INSERT_LOG);
                                                var myBox = new CustomMessageBox(Strings.MODIFY_IMPORTED_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                                                DialogResult result = myBox.ShowDialog(); myBox.Dispose();
                                                try
                                                {
                                                    ((worksheet as Worksheet).Application as Excel.Application).Undo();
                                                }
                                                catch (Exception ec)
                                                {
                                                    Logger.Error(ChangesStrings.UNDO_ERROR_LOG, ec);
                                                }
                                                return false;
                                            }
                                        }
                                        // The COM range wrappers are disposed explicitly once they
                                        // are no longer needed, here and throughout the method.
                                        if (actualRange != null)
                                            actualRange.Dispose();
                                    }
                                    // This mirrors the row check for columns, using the cells to
                                    // the right of the reference range across its rows.
                                    if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.DELETE_COLUMN || ExcelActions[action] == ExcelAction.ADD_TABLE_COLUMN || ExcelActions[action] == ExcelAction.INSERT_COLUMNS))
                                    {
                                        Range oldRange = null;
                                        try
                                        {
                                            oldRange = range.ListObject.Range;
                                        }
                                        catch
                                        {
                                            oldRange = range;
                                        }
                                        // Runs from the column just after the reference range to
                                        // column 16384, limited to the reference range's first and
                                        // last rows.
                                        ContainerRange = (worksheet as Worksheet).Range((worksheet as Worksheet).Cells[oldRange.Row, oldRange.Column + oldRange.Columns.Count], (worksheet as Worksheet).Cells[oldRange.Row + oldRange.Rows.Count - 1, 16384]);
                                        Range actualRange = (worksheet as Worksheet).Application.Intersect(belleroRange, ContainerRange);
                                        if (actualRange != null)
                                        {
                                            if (actualRange.Count != belleroRange.Count)
                                            {
                                                Logger.Info(ChangesStrings.ROW_COLUMN_INSERT_LOG);
                                                var myBox = new CustomMessageBox(Strings.MODIFY_IMPORTED_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                                                myBox.ShowDialog(); myBox.Dispose();
                                                try
                                                {
                                                    ((worksheet as Worksheet).Application as Excel.Application).Undo();
                                                }
                                                catch (Exception ec)
                                                {
                                                    Logger.Error(ChangesStrings.UNDO_ERROR_LOG, ec);
                                                }
                                                return false;
                                            }
                                        }
                                        if (actualRange != null)
                                            actualRange.Dispose();
                                    }
                                    if (belleroRange != null)
                                        belleroRange.Dispose();
                                    if (intersectRange != null)
                                        intersectRange.Dispose();
                                }
                                else
                                {
                                    Logger.Info(ChangesStrings.FULL_SHEET_MODIFY_LOG);
                                    var myBox = new CustomMessageBox(Strings.MODIFY_IMPORTED_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                                    DialogResult result = myBox.ShowDialog(); myBox.Dispose();
                                    try
                                    {
                                        ((worksheet as Worksheet).Application as Excel.Application).Undo();
                                    }
                                    catch (Exception ec)
                                    {
                                        Logger.Error(ChangesStrings.UNDO_ERROR_LOG, ec);
                                    }
                                    return false;
                                }
                            }
                            break;
                        case ObjType.AGGREGATE_TABLE:
                            break;
                        case ObjType.CHART:
                            break;
                        case ObjType.PIVOT_TABLE:
                            break;
                        default:
                            Logger.Error(ChangesStrings.UNKNOWN_OBJECT_LOG);
                            break;
                    }
                }
            }
            // The second phase applies only to actions that shift cells. For any other action, or
            // an action string with no entry in ExcelActions, the method returns true after the
            // first pass.
            if ((ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.INSERT_CELLS || ExcelActions[action] == ExcelAction.DELETE || ExcelActions[action] == ExcelAction.DELETE_ROW || ExcelActions[action] == ExcelAction.ADD_TABLE_ROW || ExcelActions[action] == ExcelAction.INSERT_ROWS || ExcelActions[action] == ExcelAction.DELETE_COLUMN || ExcelActions[action] == ExcelAction.ADD_TABLE_COLUMN || ExcelActions[action] == ExcelAction.INSERT_COLUMNS)))
            {
                // Each area of a multi-area selection is checked, and its shifts applied, on its
                // own, using that area's own row and column counts.
                foreach (Range area in range.Areas)
                {
                    // These counts are both the size of the area and the amount by which shifted
                    // objects move.
                    int deltaRow = area.Rows.Count;
                    int deltaColumn = area.Columns.Count;
                    Workbook workbook = ((Excel.Worksheet)range.Worksheet).Parent as Workbook;
                    // This branch handles whole-row or whole-column areas and all row or column
                    // actions. The else branch handles a plain block of cells inserted or deleted
                    // with a shift.
                    if (deltaRow == 1048576 || deltaColumn == 16384 || ((ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.DELETE_ROW || ExcelActions[action] == ExcelAction.ADD_TABLE_ROW || ExcelActions[action] == ExcelAction.INSERT_ROWS || ExcelActions[action] == ExcelAction.DELETE_COLUMN || ExcelActions[action] == ExcelAction.ADD_TABLE_COLUMN || ExcelActions[action] == ExcelAction.INSERT_COLUMNS))))
                    {
                        // An area spanning all 1048576 rows is a set of whole columns, so cells to
                        // its right shift sideways by its column count.
                        if (deltaRow == 1048576)
                        {
                            // The shift is signed, positive for insertion and negative otherwise.
                            // For example, deleting 3 whole columns gives -3.
                            int multiple = 0;
                            if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.INSERT_CELLS))
                            {
                                multiple = deltaColumn;
                            }
                            else
                            {
                                multiple = -deltaColumn;
                            }
                            // Covers everything from the area's top-left cell to the last cell of
                            // the sheet, which is the region the column shift can move.
                            Range rangeRow = (worksheet as Worksheet).Range((worksheet as Worksheet).Cells[area.Row, area.Column], (worksheet as Worksheet).Cells[1048576, 16384]);
                            if (!valid)
                                valid = WarnIfStockExchangeRange((worksheet as Worksheet), rangeRow, 0, multiple);
                            if (rangeRow != null) rangeRow.Dispose();
                            // CanShiftColumns receives the sheet limits of 1048576 rows and 16384
                            // columns and the unsigned column count. A false result rejects and
                            // undoes the action.
                            if (!CanShiftColumns((worksheet as Worksheet), area, 1048576, 16384, deltaColumn, action, belleroObjList))
                            {
                                Logger.Info(ChangesStrings.INSERT_DELETE_ROW_COLUMN_LOG);
                                var myBox = new CustomMessageBox(Strings.INSERT_DELETE_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                                DialogResult result = myBox.ShowDialog(); myBox.Dispose();
                                try
                                {
                                    ((worksheet as Worksheet).Application as Excel.Application).Undo();
                                }
                                catch (Exception ec)
                                {
                                    Logger.Error(ChangesStrings.UNDO_ERROR_LOG, ec);
                                }
                                return false;
                            }
                        }
                        else if (deltaColumn == 16384)
                        {
                            int multiple = 0;
                            if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.INSERT_CELLS))
                            {
                                multiple = deltaRow;
                            }
                            else
                            {
                                multiple = -deltaRow;
                            }
                            Range rangeColumn = (worksheet as Worksheet).Range((worksheet as Worksheet).Cells[area.Row, area.Column], (worksheet as Worksheet).Cells[1048576, 16384]);
                            if (!valid)
                                valid = WarnIfStockExchangeRange((worksheet as Worksheet), rangeColumn, multiple, 0);
                            if (rangeColumn != null) rangeColumn.Dispose();
                            if (!CanShiftRows((worksheet as Worksheet), area, 1048576, 16384, deltaRow, action, belleroObjList))
                            {
                                Logger.Info(ChangesStrings.INSERT_DELETE_ROW_COLUMN_LOG);
                                var myBox = new CustomMessageBox(Strings.INSERT_DELETE_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                                DialogResult result = myBox.ShowDialog(); myBox.Dispose();
                                try
                                {
                                    ((worksheet as Worksheet).Application as Excel.Application).Undo();
                                }
                                catch (Exception ec)
                                {
                                    Logger.Error(ChangesStrings.UNDO_ERROR_LOG, ec);
                                }
                                return false;
                            }
                        }
                        // Objects touching this region, from the area's top-left cell to the
                        // sheet's last cell, may have moved and need their stored position
                        // updated.
                        Range rangeBottom = (worksheet as Worksheet).Range((worksheet as Worksheet).Cells[area.Row, area.Column], (worksheet as Worksheet).Cells[1048576, 16384]);
                        lock (BELLEROObj.BELLEROObjListLocker)
                        {
                            foreach (BELLEROObj belleroObj in belleroObjList)
                            {
                                // A full-sheet object is flagged for a pending update instead of
                                // having its coordinates adjusted.
                                if (belleroObj.partialType == PartialType.FULL_SHEET)
                                {
                                    belleroObj.hasPendingUpdate = true;
                                }
                                else
                                {
                                    Range belleroRange = belleroObj.GetRange();
                                    Range intersectRange = ((worksheet as Worksheet).Application as Excel.Application).Intersect(belleroRange, rangeBottom);
                                    if (intersectRange != null)
                                    {
                                        Range intersectArea = ((worksheet as Worksheet).Application as Excel.Application).Intersect(belleroRange, range);
                                        // An object that overlaps the changed area itself is only
                                        // logged and not moved, unless the action string is one of
                                        // the two cell-shift action strings and the object's
                                        // top-left cell is also the top-left cell of its overlap
                                        // with the moving region.
                                        if (intersectArea != null && ((action != ChangesStrings.CELL_SHIFT_ACTION && action != ChangesStrings.CELL_SHIFT_ACTION_ALT) || belleroRange.Row != intersectRange.Row || belleroRange.Column != intersectRange.Column))
                                        {
                                            Logger.Info(ChangesStrings.CELLS_INSERT_FIRST_LOG);
                                        }
                                        else
                                        {
                                            // An INSERT_CELLS action pushes the object right or
                                            // down. Any other action in this group moves it back
                                            // by the same count. For example, inserting 2 whole
                                            // columns before an object whose firstCol is 5 sets
                                            // firstCol to 7.
                                            if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.INSERT_CELLS))
                                            {
                                                if (deltaRow == 1048576)
                                                {
                                                    belleroObj.firstCol += deltaColumn;
                                                }
                                                else if (deltaColumn == 16384)
                                                {
                                                    belleroObj.firstRow += deltaRow;
                                                }
                                            }
                                            else
                                            {
                                                if (deltaRow == 1048576)
                                                {
                                                    belleroObj.firstCol -= deltaColumn;
                                                }
                                                else if (deltaColumn == 16384)
                                                {
                                                    belleroObj.firstRow -= deltaRow;
                                                }
                                            }
                                        }
                                        if (intersectArea != null)
                                            intersectArea.Dispose();
                                    }
                                    // For row actions, objects lying below the reference range in
                                    // its columns move by the area's row count. A delete moves
                                    // them up, and adding or inserting moves them down.
                                    if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.DELETE_ROW || ExcelActions[action] == ExcelAction.ADD_TABLE_ROW || ExcelActions[action] == ExcelAction.INSERT_ROWS))
                                    {
                                        Range oldRange = null;
                                        try
                                        {
                                            oldRange = area.ListObject.Range;
                                        }
                                        catch
                                        {
                                            oldRange = area;
                                        }
                                        // The region is built the same way as in the first pass,
                                        // but here it comes from the current area rather than the
                                        // whole changed range.
                                        Range ContainerRange = (worksheet as Worksheet).Range((worksheet as Worksheet).Cells[oldRange.Row + oldRange.Rows.Count, oldRange.Column], (worksheet as Worksheet).Cells[1048576, oldRange.Column + oldRange.Columns.Count - 1]);
                                        Range actualRange = (worksheet as Worksheet).Application.Intersect(belleroRange, ContainerRange);
                                        if (actualRange != null)
                                        {
                                            // For example, deleting 2 rows from a table whose
                                            // range is A1:C10 gives the region A11:C1048576. An
                                            // object at B20 lies in it, so its firstRow drops from
                                            // 20 to 18.
                                            if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.DELETE_ROW))
                                            {
                                                belleroObj.firstRow -= deltaRow;
                                            }
                                            else if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.ADD_TABLE_ROW || ExcelActions[action] == ExcelAction.INSERT_ROWS))
                                            {
                                                belleroObj.firstRow += deltaRow;
                                            }
                                        }
                                        if (actualRange != null)
                                            actualRange.Dispose();
                                    }
                                    // This is the column counterpart. Objects to the right of the
                                    // reference range, in its rows, move left on delete and right
                                    // on add or insert.
                                    if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.DELETE_COLUMN || ExcelActions[action] == ExcelAction.ADD_TABLE_COLUMN || ExcelActions[action] == ExcelAction.INSERT_COLUMNS))
                                    {
                                        Range oldRange = null;
                                        try
                                        {
                                            oldRange = area.ListObject.Range;
                                        }
                                        catch
                                        {
                                            oldRange = area;
                                        }
                                        Range ContainerRange = (worksheet as Worksheet).Range((worksheet as Worksheet).Cells[oldRange.Row, oldRange.Column + oldRange.Columns.Count], (worksheet as Worksheet).Cells[oldRange.Row + oldRange.Rows.Count - 1, 16384]);
                                        Range actualRange = (worksheet as Worksheet).Application.Intersect(belleroRange, ContainerRange);
                                        if (actualRange != null)
                                        {
                                            if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.DELETE_COLUMN))
                                            {
                                                belleroObj.firstCol -= deltaColumn;
                                            }
                                            else if (ExcelActions.ContainsKey(action) && (ExcelActions[action] == ExcelAction.ADD_TABLE_COLUMN || ExcelActions[action] == ExcelAction.INSERT_COLUMNS))
                                            {
                                                belleroObj.firstCol += deltaColumn;
                                            }
                                        }
                                        if (actualRange != null)
                                            actualRange.Dispose();
                                    }
                                    if (belleroRange != null)
                                        belleroRange.Dispose();
                                    if (intersectRange != null)
                                        intersectRange.Dispose();
                                }
                            }
                        }
                        if (rangeBottom != null)
                            rangeBottom.Dispose();
                    }
                    else
                    {
                        // For a plain block, rangeTop spans the block's columns from its top row
                        // to the last row, and rangeLeft spans its rows from its first column to
                        // column 16384. These two regions hold the cells a vertical or a
                        // horizontal shift would move. For example, the block C5:D6 gives
                        // C5:D1048576 and C5 through column 16384 in rows 5 to 6.
                        Range rangeTop = (worksheet as Worksheet).Range((worksheet as Worksheet).Cells[area.Row, area.Column], (worksheet as Worksheet).Cells[1048576, area.Column + deltaColumn - 1]);
                        if (!valid)
                        {
                            valid = WarnIfStockExchangeRange((worksheet as Worksheet), rangeTop, 0, 0);
                        }
                        Range rangeLeft = (worksheet as Worksheet).Range((worksheet as Worksheet).Cells[area.Row, area.Column], (worksheet as Worksheet).Cells[area.Row + deltaRow - 1, 16384]);
                        if (!valid)
                        {
                            valid = WarnIfStockExchangeRange((worksheet as Worksheet), rangeLeft, 0, 0);
                        }
                        lock (BELLEROObj.BELLEROObjListLocker)
                        {
                            foreach (BELLEROObj belleroObj in belleroObjList)
                            {
                                // As in the whole-row branch, full-sheet objects are only flagged
                                // for a pending update.
                                if (belleroObj.partialType == PartialType.FULL_SHEET)
                                {
                                    belleroObj.hasPendingUpdate = true;
                                }
                                else
                                {
                                    Range belleroRange = belleroObj.GetRange();
                                    Range intersectRangeTop = (worksheet as Worksheet).Application.Intersect(belleroRange, rangeTop);
                                    Range intersectRangeLeft = (worksheet as Worksheet).Application.Intersect(belleroRange, rangeLeft);
                                    if (intersectRangeTop != null || intersectRangeLeft != null)
                                    {
                                        // Only READ_ONLY objects in either shift region block the
                                        // action. Objects with any other permission are left
                                        // unchanged, and their positions are not adjusted in this
                                        // branch.
                                        if (belleroObj.getPermission() == ViewPermissionType.READ_ONLY)
                                        {
                                            Logger.Info(ChangesStrings.INSERT_DELETE_FORM_LOG);
                                            var myBox = new CustomMessageBox(Strings.INSERT_DELETE_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                                            DialogResult result = myBox.ShowDialog(); myBox.Dispose();
                                            try
                                            {
                                                ((worksheet as Worksheet).Application as Excel.Application).Undo();
                                            }
                                            catch (Exception ec)
                                            {
                                                Logger.Error(ChangesStrings.UNDO_ERROR_LOG, ec);
                                            }
                                            return false;
                                        }
                                    }
                                    if (belleroRange != null)
                                        belleroRange.Dispose();
                                    if (intersectRangeTop != null)
                                        intersectRangeTop.Dispose();
                                    if (intersectRangeLeft != null)
                                        intersectRangeLeft.Dispose();
                                }
                            }
                        }
                        if (rangeTop != null)
                            rangeTop.Dispose();
                        if (rangeLeft != null)
                            rangeLeft.Dispose();

                    }
                }
            }
            // Reaching this point means no rule rejected the change. Any position updates and
            // pending-update flags from the second phase have already been written to the objects.
            return true;
        }
    }
}
