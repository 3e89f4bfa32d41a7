/*
 * Checks edits against tracked objects, turns cell changes into JSON, and sets Excel sheet
 * protection for read-only sheets. CheckEditPermissions walks the given objects while holding the
 * shared list lock. At the first locked-form or read-only conflict with the edited range, it shows
 * an error, undoes the edit through Excel and returns false. SerializeRangeChange packs the
 * configured user name and the before and after values of a range into indented JSON and sends it
 * through PipeBridge as an EDITING request. Each protect or unprotect call runs directly when
 * already on the dispatcher thread and otherwise goes through Core.Dispatch, and the All variants
 * apply it to every object in the internal list.
 */
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using BELLERO.Client;
using BELLERO.Client.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Contexts;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace SheetExport
{
    internal partial class BackgroundSync
    {
        /// <summary>
        /// Takes a single object, the same signature as ProtectSheet and UnprotectSheet, so it can
        /// be handed to the dispatcher.
        /// </summary>
        private delegate void ProtectSheetHandler(BELLEROObj obj);
        private delegate void ErrorHandler(BELLEROObj obj);
        /// <summary>
        /// Objects are checked in list order while BELLEROObjListLocker is held, so the modal
        /// dialogs below also run under that lock. The first object that forbids the edit stops the
        /// walk.
        /// </summary>
        public static bool CheckEditPermissions(object sheet, NetOffice.ExcelApi.Range target, List<BELLEROObj> objects)
        {
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                foreach (BELLEROObj obj in objects)
                {
                    // A form is checked only when locked, and an edit touching it passes only if
                    // every touched form cell lies in the form's unlocked range.
                    if (obj.is_form)
                    {
                        
                        if (obj.getPermission() == ViewPermissionType.LOCKED)
                        {
                            
                            var objRange = obj.GetRange();
                            // Excel's Intersect returns null when the ranges share no cell, which
                            // is how an edit outside the form is let through.
                            var intersection = ((Worksheet)(sheet as Worksheet)).Application.Intersect((NetOffice.ExcelApi.Range)objRange, (NetOffice.ExcelApi.Range)target);
                            if (intersection != null)
                            {
                                //modification is inside form
                                var unlockedRange = obj.GetUnlockedRange();
                                var unlockedIntersection = ((Worksheet)(sheet as Worksheet)).Application.Intersect((NetOffice.ExcelApi.Range)unlockedRange, (NetOffice.ExcelApi.Range)target);
                                // Comparing cell counts catches partial overlap: if the edit
                                // covers 4 form cells and only 3 are unlocked, 3 != 4 and the edit
                                // is rejected, while a null unlocked intersection means none were
                                // unlocked.
                                if (unlockedIntersection == null || unlockedIntersection.Count != intersection.Count)
                                {
                                    //modification is on locked cells
                                    Logger.Info("Trying to modify locked cells of a form, undo the commit and show error to the user");
                                    var messageBox = new CustomMessageBox(Strings.MODIFY_LOCKED_FORM_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, System.Drawing.SystemIcons.Error.ToBitmap());
                                    DialogResult result = messageBox.ShowDialog();
                                    messageBox.Dispose();

                                    // Undo runs only after the dialog closes, and a failed undo is
                                    // only logged, so the edit is still reported as rejected.
                                    try
                                    {
                                        ((Worksheet)(sheet as Worksheet)).Application.Undo();
                                    }
                                    catch (Exception ex) { Logger.Error(Strings.UNDO_ERROR, ex); }
                                    return false;
                                }
                            }
                        }
                    }
                    if (obj.getPermission() == ViewPermissionType.RO)
                    {
                        // For a read-only full-sheet object the edit is rejected without testing
                        // where the target lies.
                        if (obj.partialType == PartialType.FULL_SHEET)
                        {
                           
                            if (obj.getPermission() == ViewPermissionType.RO)
                            {

                                Logger.Info("Trying to modify a readonly imported table, undo the commit and show error to the user");
                                CustomMessageBox messageBox = new CustomMessageBox(Strings.MODIFY_IMPORTED_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, System.Drawing.SystemIcons.Error.ToBitmap());
                                messageBox.ShowDialog();
                                messageBox.Dispose();

                                try
                                {
                                    ((Worksheet)(sheet as Worksheet)).Application.Undo();

                                }
                                catch (Exception ex) { Logger.Error(Strings.UNDO_ERROR, ex); }
                                return false;
                            }
                        }
                        if (obj.partialType != PartialType.FULL_SHEET)
                        {
                            var objRange = obj.GetRange();
                            var intersection = ((Worksheet)(sheet as Worksheet)).Application.Intersect((NetOffice.ExcelApi.Range)objRange, (NetOffice.ExcelApi.Range)target);
                            // The object's range is released once the intersection is taken, since
                            // only the intersection is used below.
                            if (objRange != null)
                            {
                                objRange.Dispose();
                            }
                            
                            //modification is inside imported table. Show error message, undo and skip
                            if (intersection != null)
                            {
                                Logger.Info("Trying to modify a readonly imported table range, undo the commit and show error to the user");
                                CustomMessageBox messageBox = new CustomMessageBox(Strings.MODIFY_IMPORTED_ERROR, Strings.ERROR_MSG_TITLE, MessageBoxButtons.OK, System.Drawing.SystemIcons.Error.ToBitmap());
                                DialogResult result = messageBox.ShowDialog();
                                messageBox.Dispose();

                                try
                                {
                                    ((Worksheet)(sheet as Worksheet)).Application.Undo();
                                    
                                }
                                catch (Exception ex) { Logger.Error(Strings.UNDO_ERROR, ex); }
                                finally
                                {
                                    if (intersection != null)
                                        intersection.Dispose();
                                }
                                return false;
                            }
                            if (intersection != null)
                            {
                                intersection.Dispose();
                            }
                        }
                    }
                }
            }
            // Reached only when no object rejected the edit, which includes an empty list.
            return true;
        }

        /// <summary>
        /// Returns the pipe response for an EDITING request, or an empty string when either range
        /// is null or any step inside the try throws.
        /// </summary>
        public static string SerializeRangeChange(Range rangeAfter, Range rangeBefore)
        {
            // The user name is read outside the try, so an exception here reaches the caller
            // instead of being logged.
            string userName = Configurator.config.user_name;
            try
            {
                if (rangeAfter != null && rangeBefore != null)
                {
                    // A single-cell range yields a scalar rather than an array, so it is wrapped
                    // as a 1-based 1x1 array.
                    var valuesAfter = AsValueArray(rangeAfter.Value2);                    
                    var valuesBefore = AsValueArray(rangeBefore.Value2);
                    // The user name is wrapped in a 1x1 array so all three entries fit the
                    // dictionary's object[,] value type.
                    var userNames = new object[1, 1];
                    userNames[0, 0] = userName;
                    object[,] afterCopy = new object[valuesAfter.GetLength(0), valuesAfter.GetLength(1)];
                    // Copies all elements in row-major order from the 1-based Excel array into a
                    // zero-based array of the same shape, so a 2x3 range fills [0,0] through [1,2]
                    // with 6 values.
                    Array.Copy(valuesAfter, 1, afterCopy, 0, valuesAfter.GetLength(0) * valuesAfter.GetLength(1));
                    var beforeCopy = new object[valuesBefore.GetLength(0), valuesBefore.GetLength(1)];
                    Array.Copy(valuesBefore, 1, beforeCopy, 0, valuesBefore.GetLength(0) * valuesBefore.GetLength(1));
                    // Json.NET writes each two-dimensional array as nested arrays, one inner array
                    // per row.
                    string json = JsonConvert.SerializeObject(new Dictionary<string, object[,]> { { "usernames", userNames }, { "values_after", afterCopy }, { "values_before", beforeCopy } }, Newtonsoft.Json.Formatting.Indented);
                    return PipeBridge.SendRequest(BELLEROGetType.EDITING, json);
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to serialize or send range change", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Value2 of a multi-cell range is already an object[,] and is returned as is. Any other
        /// value, including null from an empty cell, is placed at [1,1] of an array created with
        /// lower bounds of 1, so both cases index the same way.
        /// </summary>
        private static object[,] AsValueArray(object value)
        {
            var values = value as object[,];
            if (values != null)
                return values;
            values = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
            values[1, 1] = value;
            return values;
        }

        public static void SetDocumentProperties(NetOffice.OfficeApi.DocumentProperties properties, Workbook workbook)
        { }


        /// <summary>
        /// Calls ProtectSheet directly on the dispatcher thread and otherwise passes the object to
        /// Core.Dispatch. An exception from either path is logged and rethrown.
        /// </summary>
        public static void ProtectSheetOnDispatcher(BELLEROObj obj)
        {
            try
            {
                if (System.Threading.Thread.CurrentThread == Core.dispatcher.Thread)
                {
                    ProtectSheet(obj);
                }
                else
                {
                    object result = Core.Dispatch(protectSheetHandler, obj);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.UNLOCK_PROTECTED_RANGE_ERROR, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Acts only on read-only full-sheet objects; any other object leaves the sheet unchanged.
        /// </summary>
        public static void ProtectSheet(BELLEROObj obj)
        {
            try
            {
                if (obj.partialType == PartialType.FULL_SHEET)
                {
                    // Unlock all table cells
                    if (obj.getPermission() == ViewPermissionType.RO)
                    {
                        // Table cells are unlocked first, so after Protect the cells inside the
                        // sheet's tables stay editable in Excel while locked cells elsewhere are
                        // blocked.
                        foreach (ListObject table in obj.ws.ListObjects)
                        {
                            table.Range.Locked = false;
                        }

                        // In Excel's Protect parameter order, this protects drawings, contents and
                        // scenarios with UserInterfaceOnly set, so code can still change the
                        // sheet. Users may format rows and columns, sort, filter and use pivot
                        // tables, but may not format cells or insert or delete rows, columns or
                        // hyperlinks.
                        obj.ws.Protect(Strings.PASSWORD, true, true, true, true, false, true, true, false, false, false, false, false, true, true, true);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error(Strings.UNLOCK_PROTECTED_RANGE_ERROR, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Works like ProtectSheetOnDispatcher but for UnprotectSheet; off the dispatcher thread it
        /// passes errorHandler to Core.Dispatch.
        /// </summary>
        public static void UnprotectSheetOnDispatcher(BELLEROObj obj)
        {
            try
            {
                if (System.Threading.Thread.CurrentThread == Core.dispatcher.Thread)
                {
                    UnprotectSheet(obj);

                }
                else
                {
                    object result = Core.Dispatch(errorHandler, obj);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.LOCK_PROTECTED_RANGE_ERROR, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Unprotects only read-only full-sheet objects, and only when the sheet's contents are
        /// currently protected, so an unprotected sheet is left alone.
        /// </summary>
        public static void UnprotectSheet(BELLEROObj obj)
        {
            try
            {
                if (obj.getPermission() == ViewPermissionType.RO)
                {
                    if (obj.partialType == PartialType.FULL_SHEET)
                    {
                        if (obj.ws.ProtectContents)
                        {
                            obj.ws.Unprotect(Strings.PASSWORD);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Error(Strings.LOCK_PROTECTED_RANGE_ERROR, ex);
                throw ex;
            }
        }


        /// <summary>
        /// The try encloses the whole loop, so an exception from one object is logged once, is not
        /// rethrown, and stops the loop before the remaining objects.
        /// </summary>
        public static void UnprotectAllSheets()
        {
            try
            {
                foreach (BELLEROObj item in BELLEROObj.GetObjListInternalSafe())
                {
                    UnprotectSheetOnDispatcher(item);
                }
            }
            catch(Exception ex)
            {
                Logger.Error(StringResources.GetResourceString(56404), ex);
            }
        }

        /// <summary>
        /// As in UnprotectAllSheets, the first object that throws ends the loop and the rest are
        /// skipped.
        /// </summary>
        public static void ProtectAllSheets()
        {
            try
            {
                foreach (BELLEROObj item in BELLEROObj.GetObjListInternalSafe())
                {
                    ProtectSheetOnDispatcher(item);
                }
            }
            catch(Exception ex)
            {
                Logger.Error(StringResources.GetResourceString(56465), ex);
            }
        }

        /// <summary>
        /// A rectangular block of cells given by its top-left row and column and its size in rows
        /// and columns.
        /// </summary>
        public class CellArea {
            public int Row;
            public int Column;
            public int RowCount;
            public int ColumnCount;

            public CellArea(int row, int column, int rowCount, int columnCount)
            {
                this.Row = row;
                this.Column = column;
                this.RowCount = rowCount;
                this.ColumnCount = columnCount;
            }
        }

        public class ClipboardItem {
            public BELLEROObj Sheet;
            public int RowOffset;
            public int ColumnOffset;

            public ClipboardItem(BELLEROObj sheet, int rowOffset = 0, int columnOffset = 0)
            {
                this.Sheet = sheet;
                this.RowOffset = rowOffset;
                this.ColumnOffset = columnOffset;
            }
        }

        private delegate int ClipboardEventHandler(BELLEROObj obj, object[,] values, List<CellArea> areas, string data);
        /// <summary>
        /// Default is 0, and Selective and Full take 1 and 2 implicitly.
        /// </summary>
        public enum IconState
        {
            Default = 0,
            Selective,
            Full,
        }

        /// <summary>
        /// The values run from 0 to 3 in declared order, Success through Cancelled.
        /// </summary>
        public enum MoveState
        {
            Success = 0,
            Partial,
            Failed,
            Cancelled
        }

        /// <summary>
        /// Default values on delegate parameters apply only when a call goes through a variable of
        /// that delegate type.
        /// </summary>
        private delegate void RefreshHandler(BELLEROObj obj, System.Collections.Generic.List<NamedReference> names, System.Collections.Generic.List<NamedReference> conflictNames, bool overrideExistingNames, bool lockAnimation = true);
        private delegate void ExpandWorkbookHandler(bool expandActiveWorkbook);
        private delegate ResponsePutData PutDataDispatch(BELLEROObj obj);
        private delegate void ApplyTablesHandler(BELLEROObj obj, Dictionary<string, Table> tables, string tableMetadata);
        private delegate byte[] ClipboardUpdateHandler(BELLEROObj obj, Workbook wb, string copy_filename, string dest_filename);
        private delegate int ApplyPullViewHandler(BELLEROObj obj, PullResponse newView, bool isSelective, bool configureNewObject, Dictionary<string, Table> tables, bool propagation = true, bool lockAnimation = true);

        private delegate void OverwriteHandler(bool overwrite);
        private delegate void IconHandler(BELLEROObj obj, string icon, bool expand);
        private delegate void ItemChangeHandler(BELLEROObj obj, bool throw_exception);
        private delegate bool ClipboardActionHandler(string Formula, BELLEROObj obj);
        private delegate void ApplyViewHandler(BELLEROObj obj, Dictionary<string, Table> tables, PullResponse newView, bool propagation = true);
        private delegate void ExtractTablesHandler(BELLEROObj obj, Dictionary<string, Table> tables, bool isManual);
        private delegate void GenericCallbackHandler(object param);
        private delegate void TreeRebuildHandler(Workbook closingWb);
        private delegate void ActionHandler();
    }
}
