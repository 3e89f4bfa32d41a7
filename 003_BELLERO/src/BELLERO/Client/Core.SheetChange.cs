/*
 * Handles Excel's sheet-change event for tracked shared objects. It first collects, under
 * BELLEROObj.BELLEROObjListLocker, the objects on the changed sheet that the current user has a
 * permission entry for, and every automatic object with AUTOREAD permission. With events
 * suspended, it validates the edit against locked objects and against the last action shown in a
 * command bar dropdown, then runs paste handling. After that, each auto-reload object either goes
 * to BackgroundSync.DetectChanges or records the change in memoryDelta, as base64 DELTA blobs or
 * as a single FULL snapshot, and its MD5 hash and deltaCount are updated. Events are re-registered
 * and the COM wrappers disposed in finally blocks on every exit.
 */
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Tools;
using NetOffice.ExcelApi.Enums;
using BELLERO.Client;
using System;
using System.Collections.Generic;
using System.Text;
using System.Timers;
using BELLERO.Client.Common;
using System.Windows.Forms;
using Newtonsoft.Json;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using log4net;
using SheetExport;

namespace BELLERO.Client
{
    public static partial class Core
    {

        
        public static void UI_SheetChange(object sheet, Range target)
        {
            // While Common.Error.eventMask is set, the change is ignored completely: no
            // validation, no paste handling and no delta recording.
            if (Common.Error.eventMask)
                return;

            // Only worksheet changes are processed. Other sheet kinds reaching this handler return
            // at once.
            if (!(sheet is NetOffice.ExcelApi.Worksheet))
                return;

            List<BELLEROObj> belleroObjListInternalCopy = null;
            List<BELLEROObj> permissionObjList = null;
            List<BELLEROObj> needUpdateList = null;
            bool isUpdated = false;
            bool autoReloadUpdated = false;

            // Stock metadata stored on the changed worksheet. A non-empty result keeps the
            // validation and delta path active even when no tracked object matches the user.
            List<StockMetadata> stockObjects = CustomPropertyHelper.LoadStockMetadata(sheet as NetOffice.ExcelApi.Worksheet);


            // The object list and both scans below are read under BELLEROObjListLocker. The same
            // locker is taken again later before the auto-reload objects are modified.
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                belleroObjListInternalCopy = BELLEROObj.GetObjListInternal();
                // A null or empty object list, combined with no stock metadata, means there is
                // nothing to track. Only paste handling runs, still inside the lock and with
                // events suspended.
                if (belleroObjListInternalCopy == null || belleroObjListInternalCopy.Count == 0)
                {
                    if (stockObjects == null || stockObjects.Count == 0)
                    {
                        try
                        {
                            // Events are removed before HandlePasteAction and restored in the
                            // finally block. The return leaves the lock, and finally still runs.
                            // If paste handling throws, the exception is swallowed and execution
                            // continues into the scan below with the empty list.
                            RemoveAllEvents();
                            HandlePasteAction(sheet, target);
                            return;
                        }
                        catch(Exception) {
                        }
                        finally
                        {
                            AddAllEvents();
                        }
                    }
                }

                // Both lists are created fresh for each change. They are filled only from objects
                // seen under the lock, so later steps work on this snapshot.
                permissionObjList = new List<BELLEROObj>();
                needUpdateList = new List<BELLEROObj>();
                // The null-coalescing fallback lets the loop run, with no iterations, when the
                // list was null and the early-return path above threw.
                foreach (BELLEROObj belleroObj in belleroObjListInternalCopy ?? new List<BELLEROObj>())
                {
                    // Objects of type SHEET are skipped for permission collection. Only objects
                    // whose ws is the changed sheet are considered.
                    if (belleroObj.ws == sheet && belleroObj.type != Common.ObjType.SHEET)
                    {
                        foreach (UserPermissionObj userPermissionObj in belleroObj.usersPermissionObj)
                        {
                            // A permission matches when the user's mail equals the configured user
                            // name ignoring case through ToLower, or when ldap_username matches it
                            // exactly. The break adds each object at most once, even if several
                            // entries match.
                            if (userPermissionObj.user.mail.ToLower() == Configurator.config.user_name.ToLower() ||
                                    userPermissionObj.user.ldap_username == Configurator.config.user_name)
                            {
                                permissionObjList.Add(belleroObj);
                                isUpdated = true;
                                break;
                            }
                        }

                    }
                    // This check is not limited to the changed sheet. Every automatic object with
                    // AUTOREAD permission is queued for reload, wherever it lives.
                    if (belleroObj.isAutomatic)
                    {
                        if (belleroObj.getPermission() == ViewPermissionType.AUTOREAD)
                        {
                            needUpdateList.Add(belleroObj);
                            autoReloadUpdated = true;
                        }
                    }
                }
            }


            // The validation and delta path runs if the user holds permission on an object here,
            // an auto-reload object exists, the sheet has stock metadata, or BackgroundSync is
            // busy. Otherwise only the plain paste handling at the end runs.
            if (isUpdated || autoReloadUpdated || (stockObjects != null && stockObjects.Count > 0) || BackgroundSync.IsBusy)
            {
                CommandBars commandBars = null;
                CommandBarComboBox optPermissions = null;
                // worked starts true, so when the validation block is skipped, for example on an
                // auto-reload-only change, paste handling and delta recording still proceed.
                bool worked = true;
                try
                {
                    // Events stay removed for the whole block, so the Select and range reads below
                    // happen with the handlers detached. The finally block re-adds them.
                    RemoveAllEvents();
                    commandBars = application.CommandBars;
                    // The first list entry of this dropdown control is later used as a key into
                    // BackgroundSync.ExcelActions to classify the user's last action.
                    optPermissions = commandBars.FindControl(MsoControlType.msoControlSplitDropdown, 128, Type.Missing, false) as CommandBarComboBox;
                    // autoReloadUpdated is left out of this condition. When it is the only reason
                    // for entering, no permission validation is done.
                    if (isUpdated || (stockObjects != null && stockObjects.Count > 0) || BackgroundSync.IsBusy)
                    {
                        Logger.Info("Processing new changes");
                        // get_List(1) is read only when the control has children. With an empty
                        // dropdown, validation is skipped and worked stays true.
                        if (optPermissions.accChildCount > 0)
                        {
                            // The locked-object check runs first. Only when it passes does the
                            // action-specific check below decide the final value of worked.
                            worked = BackgroundSync.ValidateLockedObjects(sheet, target, permissionObjList);

                            if (worked) {

                                string textsel = optPermissions.get_List(1);
                                // Because && binds tighter than ||, this branch is taken for a
                                // PASTE while the icon state is Full, or for any DRAG_AND_DROP. A
                                // PASTE in Selective state goes to CheckEditPermissions. Every
                                // other case goes to ValidateRangeChange, including text missing
                                // from ExcelActions.
                                if (BackgroundSync.ExcelActions.ContainsKey(textsel) &&
                                    (BackgroundSync.ExcelActions[textsel] == ExcelAction.PASTE && BackgroundSync.CurrentIconState == BackgroundSync.IconState.Full ||
                                    BackgroundSync.ExcelActions[textsel] == ExcelAction.DRAG_AND_DROP))
                                {
                                    worked = BackgroundSync.ValidateCutPaste(sheet, target, permissionObjList);
                                    // After a successful cut-paste validation on Excel 2007, the
                                    // sync tree view is repopulated if the user control exists.
                                    if (is2007 && worked)
                                    {
                                        if (Addin.myUserControl != null) 
                                            Addin.myUserControl.populateSyncTreeView(true);
                                    }
                                }
                                else if (BackgroundSync.ExcelActions.ContainsKey(textsel) &&
                                    BackgroundSync.ExcelActions[textsel] == ExcelAction.PASTE && BackgroundSync.CurrentIconState == BackgroundSync.IconState.Selective)
                                {
                                    worked = BackgroundSync.CheckEditPermissions(sheet, target, permissionObjList);
                                }
                                else
                                {
                                    worked = BackgroundSync.ValidateRangeChange(sheet, target, textsel, permissionObjList);
                                }
                            }

                        }
                    }

                    // A failed validation skips paste handling. Because the auto-reload block also
                    // requires worked, no deltas are recorded either.
                    if (worked)
                    {
                        HandlePasteAction(sheet, target);
                    }

                    if (worked && autoReloadUpdated)
                    {
                        Logger.Info("Processing new autoReloaded changes");
                        // The object list lock is taken again because this block mutates the
                        // queued objects' needUpdate, hash, deltaCount and base counts.
                        lock (BELLEROObj.BELLEROObjListLocker)
                        {
                            // The current selection is saved here and reselected at the end of the
                            // block, after all the range reads and writes.
                            Range oSelection = (Range)application.Selection;

                            // The target's areas are copied into a list once, so every queued
                            // object is compared against the same set of areas.
                            List<Range> targetAreas = new List<Range>();
                            foreach (Range targetArea in target.Areas)
                            {
                                targetAreas.Add(targetArea);
                            }

                            // RangeSelection is read only to test whether the selection is exactly
                            // $A$1 in the CLEAR/DELETE check below.
                            Range selection = application.ActiveWindow.RangeSelection;
                            

                            // When the dropdown has no entries, textsel stays empty and is looked
                            // up in ExcelActions like any other key.
                            string textsel = "";
                            if (optPermissions.accChildCount > 0) {
                                textsel = optPermissions.get_List(1);                                
                            }

                            foreach (BELLEROObj belleroObj in needUpdateList)
                            {
                                if (BackgroundSync.ExcelActions.ContainsKey(textsel))
                                {
                                    // A CLEAR or DELETE while the selection is $A$1, on a
                                    // FULL_SHEET object of the changed sheet, sets
                                    // hasPendingUpdate. This skips the delta path below and forces
                                    // the full-snapshot path.
                                    if (BackgroundSync.ExcelActions[textsel] == ExcelAction.CLEAR || BackgroundSync.ExcelActions[textsel] == ExcelAction.DELETE)
                                    {
                                        if (selection.Address.Equals("$A$1"))
                                        {
                                            if (belleroObj.ws == target.Worksheet)
                                            {
                                                if (belleroObj.partialType == PartialType.FULL_SHEET)
                                                {
                                                    belleroObj.hasPendingUpdate = true;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Objects other than STOCKS are handed to
                                // BackgroundSync.DetectChanges and then skipped with continue.
                                // Every object reaching the code below this block is a STOCKS
                                // object.
                                if (belleroObj.type != ObjType.STOCKS)
                                {
                                    if (BackgroundSync.DetectChanges(belleroObj, true))
                                    {
                                        if (belleroObj.isAutomatic)
                                        {
                                            TriggerBackgroundThread();
                                        }
                                    }
                                    continue;
                                }

                                // Table rows added or removed inside the table
                                if (belleroObj.is_table && belleroObj.needUpdate != NeedUpdate.FULL && belleroObj.deltaCount < 10)
                                {
                                    // rows is the stored row count of the table. It is compared
                                    // with the live range's row count to detect inserted rows.
                                    int tableRowCount = belleroObj.rows;
                                    Range tableRange = belleroObj.GetRange();
                                    bool tableUpdated = false;

                                    // Only areas on the table's worksheet that intersect the table
                                    // range are considered. Other areas are skipped without
                                    // changing tableUpdated.
                                    foreach (Range targetArea in targetAreas)
                                    {
                                        if (tableRange.Worksheet != targetArea.Worksheet)
                                        {
                                            continue;
                                        }

                                        if ((sheet as NetOffice.ExcelApi.Worksheet).Application.Intersect(tableRange, targetArea) == null)
                                        {
                                            continue;
                                        }

                                        // The table has grown by exactly the target's row count,
                                        // so the change is recorded as a row delta. Example:
                                        // stored rows 5, live rows 7, target 2 rows gives 7 - 5 =
                                        // 2. Any other difference marks FULL and stops checking
                                        // areas.
                                        if (tableRange.Rows.Count - tableRowCount == target.Rows.Count)
                                        {
                                            // changedRows covers the target's rows across the
                                            // table's full width. For target row 8 with 2 rows,
                                            // and a table starting in column 3 with 4 columns, it
                                            // spans rows 8 to 9 and columns 3 to 6.
                                            Range changedRows = belleroObj.ws.get_Range(
                                                belleroObj.ws.Cells[target.Row, tableRange.Column],
                                                belleroObj.ws.Cells[target.Row + target.Rows.Count - 1, tableRange.Column + tableRange.Columns.Count - 1]);

                                            object[,] val;
                                            if (changedRows.Rows.Count == 1 && changedRows.Columns.Count == 1)
                                            {
                                                // A single cell returns a scalar rather than an
                                                // array. A 1x1 array with lower bounds of 1 is built
                                                // so the value matches the 1-based arrays Excel
                                                // returns for multi-cell ranges.
                                                val = (object[,])Array.CreateInstance(typeof(Object), new int[] { 1, 1 }, new int[] { 1, 1 });
                                                // Stocks, streams, and shared ranges that export
                                                // formulas or are AUTOREAD are captured as formulas.
                                                // All other types are captured as Value2, with Excel
                                                // error values converted by getXLCVErr.
                                                if (belleroObj.type == ObjType.STOCKS ||
                                                    belleroObj.type == ObjType.STREAM ||
                                                    (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.exportFormula) ||
                                                     (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.getPermission() == ViewPermissionType.AUTOREAD))
                                                {
                                                    Object element = changedRows.Formula;
                                                    string formula = element.ToString();
                                                    // The shift offsets are -(firstCol - 1) and
                                                    // -(firstRow - 1). For an object whose first cell is
                                                    // C5 (firstCol 3, firstRow 5) they are -2 and -4.
                                                    // The sheet name and address are passed along.
                                                    val[1, 1] = FormulaReferenceShifter.ShiftFormula(formula, (belleroObj.firstCol - 1) * -1, (belleroObj.firstRow - 1) * -1, (belleroObj.ws as NetOffice.ExcelApi.Worksheet).Name, changedRows.Address);
                                                }
                                                else if (IsXLCVErr(tableRange.Value2))
                                                {
                                                    val[1, 1] = getXLCVErr(changedRows.Value2);
                                                }
                                                else
                                                {
                                                    val[1, 1] = changedRows.Value2;
                                                    if (IsXLCVErr(val[1, 1]))
                                                    {
                                                        val[1, 1] = getXLCVErr(val[1, 1]);
                                                    }
                                                }
                                            }
                                            else if (belleroObj.type == ObjType.STOCKS ||
                                                belleroObj.type == ObjType.STREAM ||
                                                (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.exportFormula) ||
                                                (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.getPermission() == ViewPermissionType.AUTOREAD))
                                            {
                                                val = FormulaReferenceShifter.ShiftFormulaArray((object[,])changedRows.Formula, (belleroObj.firstCol - 1) * -1, (belleroObj.firstRow - 1) * -1, changedRows.Address, (belleroObj.ws as NetOffice.ExcelApi.Worksheet).Name);
                                            }
                                            else
                                            {
                                                val = ((object[,])changedRows.Value2);
                                                for (int f = 1; f <= val.GetLength(0); f++)
                                                {
                                                    for (int j = 1; j <= val.GetLength(1); j++)
                                                    {
                                                        if (IsXLCVErr(val[f, j]))
                                                        {
                                                            val[f, j] = getXLCVErr(val[f, j]);
                                                        }
                                                    }
                                                }
                                            }

                                            // The captured grid is serialized once. The same
                                            // string goes into the delta payload below.
                                            string hashed = BackgroundSync.SerializeGrid(val);

                                            // The table delta payload has three fields separated
                                            // by U+001C: 0, the old row count, and the serialized
                                            // grid. With 5 stored rows it reads "0", FS, "5", FS,
                                            // grid, and is then UTF-8 encoded and base64 encoded.
                                            StringBuilder value = new StringBuilder();
                                            value.Append(0);
                                            value.Append('\u001C');
                                            value.Append(tableRowCount);
                                            value.Append('\u001C');
                                            value.Append(hashed);
                                            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(value.ToString()));
                                            List<Common.FileBlob> provisionalDelta = null;

                                            FileBlob modifications = new FileBlob(null, 0L, encoded, FileType.DELTA);

                                            // memoryDelta is keyed by the object's localId. The
                                            // blob is appended and needUpdate set to DELTA while
                                            // the dictionary is locked.
                                            lock (memoryDelta)
                                            {
                                                if (!memoryDelta.TryGetValue(belleroObj.localId, out provisionalDelta))
                                                {
                                                    Logger.Error("No blob for: " + belleroObj.localId);
                                                }

                                                provisionalDelta.Add(modifications);
                                                belleroObj.needUpdate = NeedUpdate.DELTA;
                                            }

                                            // Each recorded delta raises deltaCount. At 10, the
                                            // table delta path above is no longer entered.
                                            belleroObj.deltaCount++;
                                            tableUpdated = true;
                                        }
                                        else
                                        {
                                            // Row growth that does not match the target means the
                                            // change cannot be expressed as an inserted-row delta.
                                            // needUpdate becomes FULL and tableUpdated false, so
                                            // the full-snapshot block further down handles this
                                            // table.
                                            tableUpdated = false;
                                            belleroObj.needUpdate = NeedUpdate.FULL;
                                            break;
                                        }
                                    }

                                    // After a delta, the hash is recomputed over the whole table,
                                    // so the full-snapshot comparison later starts from the
                                    // current contents. The continue then skips both range blocks.
                                    if (tableUpdated)
                                    {
                                        object[,] tableValue;
                                        if (tableRange.Rows.Count == 1 && tableRange.Columns.Count == 1)
                                        {
                                            tableValue = (object[,])Array.CreateInstance(typeof(Object), new int[] { 1, 1 }, new int[] { 1, 1 });
                                            if (belleroObj.type == ObjType.STOCKS ||
                                                    belleroObj.type == ObjType.STREAM ||
                                                    (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.exportFormula) ||
                                                     (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.getPermission() == ViewPermissionType.AUTOREAD))
                                            {
                                                Object element = tableRange.Formula;
                                                string formula = element.ToString();
                                                tableValue[1, 1] = FormulaReferenceShifter.ShiftFormula(formula, (belleroObj.firstCol - 1) * -1, (belleroObj.firstRow - 1) * -1, (belleroObj.ws as NetOffice.ExcelApi.Worksheet).Name, tableRange.Address);
                                            }
                                            else if (IsXLCVErr(tableRange.Value2))
                                            {
                                                tableValue[1, 1] = getXLCVErr(tableRange.Value2);
                                            }
                                            else
                                            {
                                                tableValue[1, 1] = tableRange.Value2;
                                            }
                                        }
                                        else if (belleroObj.type == ObjType.STOCKS ||
                                                    belleroObj.type == ObjType.STREAM ||
                                                    (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.exportFormula) ||
                                                     (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.getPermission() == ViewPermissionType.AUTOREAD))
                                        {
                                            tableValue = FormulaReferenceShifter.ShiftFormulaArray((object[,])tableRange.Formula, (belleroObj.firstCol - 1) * -1, (belleroObj.firstRow - 1) * -1, tableRange.Address, (belleroObj.ws as NetOffice.ExcelApi.Worksheet).Name);
                                        }
                                        else
                                        {
                                            tableValue = ((object[,])tableRange.Value2);
                                            for (int f = 1; f <= tableValue.GetLength(0); f++)
                                            {
                                                for (int j = 1; j <= tableValue.GetLength(1); j++)
                                                {
                                                    if (IsXLCVErr(tableValue[f, j]))
                                                    {
                                                        tableValue[f, j] = getXLCVErr(tableValue[f, j]);
                                                    }
                                                }
                                            }
                                        }

                                        // The hash is the MD5 of the same SerializeGrid format
                                        // used for FULL blobs, so the two can be compared
                                        // directly.
                                        belleroObj.hash = CommonUtil.getMd5Hash(BackgroundSync.SerializeGrid(tableValue));

                                        if (belleroObj.isAutomatic)
                                        {
                                            TriggerBackgroundThread();
                                        }
                                        continue;
                                    }
                                }

                                // The object's range is held until the end of this iteration and
                                // disposed there. It may be replaced by an A1-to-UsedRange range
                                // for whole-sheet objects.
                                Range oRangeObj = belleroObj.GetRange();

                                // PREVIOUS STATE
                                if (!belleroObj.hasPendingUpdate)
                                {
                                    // The delta path is used for non-table objects that are not
                                    // marked FULL and have no pending update. The STOCKS clause
                                    // lets stocks objects record deltas even after deltaCount
                                    // reaches 10.
                                    if (!belleroObj.is_table) {
                                        if (belleroObj.needUpdate != NeedUpdate.FULL)
                                        {
                                            if (belleroObj.deltaCount < 10
                                                || belleroObj.type == ObjType.STOCKS)
                                            {
                                                foreach (Range targetArea in targetAreas)
                                                {
                                                    if (oRangeObj.Worksheet != targetArea.Worksheet)
                                                    {
                                                        continue;
                                                    }

                                                    // Each area of the change that intersects the
                                                    // object's range produces its own delta blob, its
                                                    // own hash recompute and its own background trigger.
                                                    Range isRange = ((sheet as NetOffice.ExcelApi.Worksheet).Application.Intersect(oRangeObj, targetArea));
                                                    if (isRange != null)
                                                    {
                                                        object[,] val;
                                                        string hashed = "";
                                                        if (isRange.Rows.Count == 1 && isRange.Columns.Count == 1)
                                                        {
                                                            val = (object[,])Array.CreateInstance(typeof(Object), new int[] { 1, 1 }, new int[] { 1, 1 });
                                                            if (belleroObj.type == ObjType.STOCKS ||
                                                                belleroObj.type == ObjType.STREAM ||
                                                                (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.exportFormula) ||
                                                                 (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.getPermission() == ViewPermissionType.AUTOREAD))
                                                            {

                                                                Object element = isRange.Formula;
                                                                string formula = element.ToString();
                                                                val[1, 1] = FormulaReferenceShifter.ShiftFormula(formula, (belleroObj.firstCol - 1) * -1, (belleroObj.firstRow - 1) * -1, (belleroObj.ws as NetOffice.ExcelApi.Worksheet).Name, oRangeObj.Address);
                                                            }
                                                            else if (IsXLCVErr(isRange.Value2))
                                                            {
                                                                val[1, 1] = getXLCVErr(isRange.Value2);
                                                            }
                                                            else
                                                            {
                                                                val[1, 1] = isRange.Value2;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (belleroObj.type == ObjType.STOCKS ||
                                                                belleroObj.type == ObjType.STREAM ||
                                                                (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.exportFormula) ||
                                                                (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.getPermission() == ViewPermissionType.AUTOREAD))
                                                            {

                                                                // Since NetOffice returns an array of an array which is the formula value, we have to step inside
                                                                val = FormulaReferenceShifter.ShiftFormulaArray((object[,])isRange.Formula, (belleroObj.firstCol - 1) * -1, (belleroObj.firstRow - 1) * -1, oRangeObj.Address, (belleroObj.ws as NetOffice.ExcelApi.Worksheet).Name);

                                                            }
                                                            else
                                                            {
                                                                val = ((object[,])isRange.Value2);
                                                                for (int f = 1; f <= val.GetLength(0); f++)
                                                                {
                                                                    for (int j = 1; j <= val.GetLength(1); j++)
                                                                    {
                                                                        if (IsXLCVErr(val[f, j]))
                                                                        {
                                                                            val[f, j] = getXLCVErr(val[f, j]);
                                                                        }
                                                                    }
                                                                }

                                                            }
                                                        }

                                                        hashed = BackgroundSync.SerializeGrid(val);

                                                        // The first field holds the column offset of the
                                                        // intersection from firstCol, and the second holds
                                                        // the row offset from firstRow. Example: an object
                                                        // starting at B3 edited at D7 gives 4 - 2 = 2 and 7
                                                        // - 3 = 4, and the payload "2", FS, "4", FS, grid.
                                                        int modRowOffset = isRange.Column - belleroObj.firstCol;
                                                        int modColOffset = isRange.Row - belleroObj.firstRow;
                                                        StringBuilder value = new StringBuilder();
                                                        value.Append(modRowOffset);
                                                        value.Append('\u001C');
                                                        value.Append(modColOffset);
                                                        value.Append('\u001C');
                                                        value.Append(hashed);
                                                        string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(value.ToString()));
                                                        List<Common.FileBlob> provisionalDelta = null;

                                                        // Only the lookup and the needUpdate change happen
                                                        // under the memoryDelta lock. The blob itself is
                                                        // appended after the lock is released.
                                                        lock (memoryDelta)
                                                        {
                                                            if (!memoryDelta.TryGetValue(belleroObj.localId, out provisionalDelta))
                                                            {
                                                                Logger.Error("No blob for: " + belleroObj.localId);
                                                            }

                                                            belleroObj.needUpdate = NeedUpdate.DELTA;
                                                        }

                                                        FileBlob modifications = new FileBlob(null, 0L, encoded, FileType.DELTA);
                                                        provisionalDelta.Add(modifications);

                                                        // The counter rises once per intersecting area, so a
                                                        // single edit spanning several areas can add several
                                                        // deltas.
                                                        belleroObj.deltaCount++;

                                                        // A whole-sheet object is narrowed to A1 through the
                                                        // used range before hashing, and baseRowCount and
                                                        // baseColumnCount are updated to that size.
                                                        if (RibbonCommands.IsWholeSheetRange(oRangeObj))
                                                        {
                                                            oRangeObj = belleroObj.ws.get_Range(belleroObj.ws.Cells[1, 1], belleroObj.ws.UsedRange);
                                                            belleroObj.baseRowCount = oRangeObj.Rows.Count;
                                                            belleroObj.baseColumnCount = oRangeObj.Columns.Count;
                                                        }

                                                        // For hash check
                                                        object[,] fullValue;
                                                        // The full contents of the object are captured in
                                                        // the same formula or value form as the delta. The
                                                        // stored hash then reflects the state after this
                                                        // edit.
                                                        if (oRangeObj.Rows.Count == 1 && oRangeObj.Columns.Count == 1)
                                                        {
                                                            fullValue = (object[,])Array.CreateInstance(typeof(Object), new int[] { 1, 1 }, new int[] { 1, 1 });
                                                            if (belleroObj.type == ObjType.STOCKS ||
                                                                    belleroObj.type == ObjType.STREAM ||
                                                                    (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.exportFormula) ||
                                                                     (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.getPermission() == ViewPermissionType.AUTOREAD))
                                                            {

                                                                Object element = oRangeObj.Formula;
                                                                string formula = element.ToString();
                                                                fullValue[1, 1] = FormulaReferenceShifter.ShiftFormula(formula, (belleroObj.firstCol - 1) * -1, (belleroObj.firstRow - 1) * -1, (belleroObj.ws as NetOffice.ExcelApi.Worksheet).Name, oRangeObj.Address);
                                                            }
                                                            else if (IsXLCVErr(oRangeObj.Value2))
                                                            {
                                                                fullValue[1, 1] = getXLCVErr(oRangeObj.Value2);
                                                            }
                                                            else
                                                            {
                                                                fullValue[1, 1] = oRangeObj.Value2;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (belleroObj.type == ObjType.STOCKS ||
                                                                        belleroObj.type == ObjType.STREAM ||
                                                                        (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.exportFormula) ||
                                                                         (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.getPermission() == ViewPermissionType.AUTOREAD))
                                                            {

                                                                // Since NetOffice returns an array of an array which is the formula value, we have to step inside
                                                                fullValue = FormulaReferenceShifter.ShiftFormulaArray((object[,])oRangeObj.Formula, (belleroObj.firstCol - 1) * -1, (belleroObj.firstRow - 1) * -1, oRangeObj.Address, (belleroObj.ws as NetOffice.ExcelApi.Worksheet).Name);
                                                            }
                                                            else
                                                            {
                                                                fullValue = ((object[,])oRangeObj.Value2);
                                                                for (int f = 1; f <= fullValue.GetLength(0); f++)
                                                                {
                                                                    for (int j = 1; j <= fullValue.GetLength(1); j++)
                                                                    {
                                                                        if (IsXLCVErr(fullValue[f, j]))
                                                                        {
                                                                            fullValue[f, j] = getXLCVErr(fullValue[f, j]);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        string stdVal = BackgroundSync.SerializeGrid(fullValue);
                                                        string hashVal = CommonUtil.getMd5Hash(stdVal);
                                                        belleroObj.hash = hashVal;

                                                        // Automatic objects wake the background thread after
                                                        // each recorded delta.
                                                        if (belleroObj.isAutomatic)
                                                        {
                                                            TriggerBackgroundThread();
                                                        }
                                                    }

                                                    // The intersection range is disposed after each
                                                    // area, whether or not a delta was recorded.
                                                    if (isRange != null)
                                                    {
                                                        isRange.Dispose();
                                                    }
                                                }
                                            }

                                        }

                                    }

                                }



                                // OLD STATE
                                if (((belleroObj.type != ObjType.STOCKS || belleroObj.is_table) &&
                                    (belleroObj.needUpdate == NeedUpdate.FULL ||
                                    belleroObj.deltaCount >= 10)) ||
                                    belleroObj.hasPendingUpdate)
                                {
                                    // Since every object here is STOCKS, this block runs for
                                    // tables marked FULL or with at least 10 deltas, and for any
                                    // object flagged hasPendingUpdate. Whole-sheet objects are
                                    // first narrowed to A1 through the used range.
                                    if (RibbonCommands.IsWholeSheetRange(oRangeObj))
                                    {
                                        oRangeObj = belleroObj.ws.get_Range(belleroObj.ws.Cells[1, 1], belleroObj.ws.UsedRange);
                                    }

                                    object[,] value;
                                    // The whole object is captured using the same single-cell and
                                    // formula-or-value rules as the delta path. The result becomes
                                    // a FULL snapshot if its hash differs.
                                    if (oRangeObj.Rows.Count == 1 && oRangeObj.Columns.Count == 1)
                                    {
                                        value = (object[,])Array.CreateInstance(typeof(Object), new int[] { 1, 1 }, new int[] { 1, 1 });
                                        if (belleroObj.type == ObjType.STOCKS ||
                                            belleroObj.type == ObjType.STREAM ||
                                            (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.exportFormula) ||
                                             (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.getPermission() == ViewPermissionType.AUTOREAD))
                                        {

                                            Object element = oRangeObj.Formula;
                                            string formula = element.ToString();
                                            value[1, 1] = FormulaReferenceShifter.ShiftFormula(formula, (belleroObj.firstCol - 1) * -1, (belleroObj.firstRow - 1) * -1, (belleroObj.ws as NetOffice.ExcelApi.Worksheet).Name, oRangeObj.Address);
                                        }
                                        else if (IsXLCVErr(oRangeObj.Value2))
                                        {
                                            value[1, 1] = getXLCVErr(oRangeObj.Value2);
                                        }
                                        else
                                        {
                                            value[1, 1] = oRangeObj.Value2;
                                        }

                                    }
                                    else
                                    {
                                        if (belleroObj.type == ObjType.STOCKS ||
                                                belleroObj.type == ObjType.STREAM ||
                                                (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.exportFormula) ||
                                                 (belleroObj.type == ObjType.SHARED_RANGE && belleroObj.getPermission() == ViewPermissionType.AUTOREAD))
                                        {

                                            // Since NetOffice returns an array of an array which is the formula value, we have to step inside
                                            value = FormulaReferenceShifter.ShiftFormulaArray((object[,])oRangeObj.Formula, (belleroObj.firstCol - 1) * -1, (belleroObj.firstRow - 1) * -1, oRangeObj.Address, (belleroObj.ws as NetOffice.ExcelApi.Worksheet).Name);
                                        }
                                        else
                                        {
                                            value = ((object[,])oRangeObj.Value2);
                                            for (int f = 1; f <= value.GetLength(0); f++)
                                            {
                                                for (int j = 1; j <= value.GetLength(1); j++)
                                                {
                                                    if (IsXLCVErr(value[f, j]))
                                                    {
                                                        value[f, j] = getXLCVErr(value[f, j]);
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The base dimensions are taken from the captured grid. For
                                    // example, a 12x4 grid sets baseRowCount 12 and
                                    // baseColumnCount 4.
                                    belleroObj.baseRowCount = value.GetLength(0);
                                    belleroObj.baseColumnCount = value.GetLength(1);

                                    string stdVal = BackgroundSync.SerializeGrid(value);

                                    // The MD5 of the serialized snapshot is compared with the
                                    // stored hash. If they are equal, nothing is queued and only
                                    // hasPendingUpdate is cleared below.
                                    string hashValNew2 = CommonUtil.getMd5Hash(stdVal);

                                    // Comparing the md5 hash against the old one
                                    if (belleroObj.hash != hashValNew2)
                                    {
                                        // deltaCount restarts at 1 after a full snapshot. Later
                                        // edits can therefore use the delta path again until the
                                        // count reaches 10.
                                        belleroObj.deltaCount = 1;
                                        belleroObj.hash = hashValNew2;


                                        List<Common.FileBlob> fileBlobList = null;

                                        lock (memoryDelta)
                                        {
                                            if (!memoryDelta.TryGetValue(belleroObj.localId, out fileBlobList))
                                            {
                                                Logger.Error("No blob for: " + belleroObj.localId);
                                            }


                                            // Since deltaCount was just set to 1, both branches
                                            // leave needUpdate as DELTA. The next change is
                                            // recorded as a delta on top of this snapshot.
                                            if (belleroObj.type != ObjType.STOCKS)
                                            {
                                                if (belleroObj.deltaCount < 10)
                                                {
                                                    belleroObj.needUpdate = NeedUpdate.DELTA;
                                                }
                                                else
                                                {
                                                    belleroObj.needUpdate = NeedUpdate.FULL;
                                                }
                                            }
                                            else
                                            {
                                                belleroObj.needUpdate = NeedUpdate.DELTA;
                                            }

                                        }
                                        // All pending blobs for the object are discarded and
                                        // replaced by one FULL blob. The snapshot supersedes any
                                        // earlier deltas still queued.
                                        fileBlobList.Clear();

                                        // Unlike a delta, the FULL blob holds only the base64 of
                                        // the serialized grid, with no offset fields.
                                        string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(stdVal));
                                        FileBlob fileDelta = new FileBlob(null, 0L, encoded, FileType.FULL);

                                        fileBlobList.Add(fileDelta);

                                        if (belleroObj.isAutomatic)
                                        {
                                            TriggerBackgroundThread();
                                        }
                                    }

                                    // The pending flag is cleared whether or not the hash changed,
                                    // so a forced full check happens only once per flag.
                                    belleroObj.hasPendingUpdate = false;
                                }

                                // The object's range, or its A1-to-UsedRange replacement, is
                                // disposed at the end of each iteration that reaches this point.
                                if (oRangeObj != null)
                                {
                                    oRangeObj.Dispose();
                                }
                            }

                            // The selection saved before the loop is reselected and its wrapper
                            // disposed. The return value of Select is not used.
                            if (oSelection != null)
                            {
                                object oResult = oSelection.Select();
                                oSelection.Dispose();
                            }
                        }
                    }
 
                } catch (Exception ee)
                {
                    // Any error in validation, paste handling or delta recording is logged. The
                    // target range is disposed and the handler returns, and the finally block
                    // still runs.
                    Logger.Error("Processing Error: ", ee);
                    if (target != null)
                    {
                        target.Dispose();
                    }
                    return;
                }
                finally
                {
                    // This pairs with RemoveAllEvents at the start of the try, so events are
                    // re-registered on every exit, including exceptions. The command bar wrappers
                    // are released only after that.
                    AddAllEvents();
                    if (commandBars != null) { commandBars.Dispose(); };
                    if (optPermissions != null) { optPermissions.Dispose(); };
                }




                return;
            }
            // Fallback when nothing tracked applies: paste handling runs with events suspended,
            // and any exception is swallowed. The finally block restores events after the return.
            try
            {
                RemoveAllEvents();
                HandlePasteAction(sheet, target);
                return;
            }
            catch(Exception) {
                return;
            }
            finally
            {
                AddAllEvents();
            }

        }
    }
}
