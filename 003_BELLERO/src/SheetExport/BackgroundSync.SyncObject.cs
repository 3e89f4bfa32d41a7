/*
 * Pushes locally edited shared ranges, charts and pictures from Excel worksheets to the server,
 * and checks a target area before data is placed in it. SyncWorksheet and SyncWorksheetChecked
 * walk a sheet's objects under BELLEROObjListLocker and hand each editable one to PushObject;
 * SyncObject does the same for a single object after ValidateRangeExport. PushObject sends either
 * a full snapshot built by BuildPutData or the deltas queued for the object in Core.memoryDelta,
 * and for non-picture objects it first calls DetectChanges when the push is neither forced nor
 * automatic. An HTTP 450 reply during a sync goes to HandleDeletedView instead of failing the
 * call. ValidateTargetRange stops a placement by throwing one of several Lanlerio exceptions,
 * including LanlerioAbortException after the user declines a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using NetOffice.ExcelApi;
using NetOffice.OfficeApi.Enums;
using BELLERO.Client;
using BELLERO.Client.Common;
using static BELLERO.Client.Common.CommonUtil;
using System.Drawing;
using System.Net;
using Newtonsoft.Json.Linq;
using NetOffice.OfficeApi;
using FarPoint.Win.Spread;
using System.Data;
using Microsoft.Win32;

namespace SheetExport
{
    internal partial class BackgroundSync
    {
        public static void SyncWorksheet(Worksheet ws)
        {
            BELLERO.Client.Logger.Info(StringResources.GetResourceString(51179));

            if (BELLERO.Client.Addin.is_highlighted)
            {
                RibbonCommands.ClearHighlights();
            }

            int count = 0;

            // The object list stays locked for the whole loop, so every push runs while other
            // users of BELLEROObjListLocker wait.
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                foreach (BELLEROObj o in BELLEROObj.GetWsObjListInternal(ws))
                {
                    if (o.getPermission() != ViewPermissionType.EDIT)
                    {
                        continue;
                    }

                    if (o.errorChart) continue;

                    count++;
                    try
                    {
                        // force is true, so PushObject skips DetectChanges and sends even
                        // unchanged objects. allowVersioning is false, so an object with
                        // isVersioning set makes PushObject throw; that error is not a 450, so it
                        // is logged and rethrown below.
                        PushObject(o, true, false);
                    }
                    catch (Exception e)
                    {
                        // Status 450 is treated as the view being gone on the server: the object
                        // goes to HandleDeletedView and the loop moves on. Any other error ends
                        // the whole sync after logging.
                        if (e is WebException &&
                        ((WebException)e).Status == WebExceptionStatus.ProtocolError &&
                        ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)450)
                        {
                            HandleDeletedView(o, true);
                            continue;
                        }
                        BELLERO.Client.Logger.Error(StringResources.GetResourceString(51385), e);
                        throw e;
                    }
                }

                // count includes objects whose push ended in a 450 reply.
                BELLERO.Client.Logger.Info(StringResources.GetResourceString(51283)
                + count + StringResources.GetResourceString(51350));
            }
        }
        /// <summary>
        /// Works like SyncWorksheet but filters more objects, checks each range before pushing it
        /// and warns about duplicated ids. Returns -1 when a range check fails, otherwise 0.
        /// </summary>
        public static int SyncWorksheetChecked(Worksheet ws)
        {
            BELLERO.Client.Logger.Info(StringResources.GetResourceString(51179));
            if (BELLERO.Client.Addin.is_highlighted)
            {
                RibbonCommands.ClearHighlights();
            }

            int count = 0;

            lock (BELLEROObj.BELLEROObjListLocker)
            {
                List<BELLEROObj> objList = BELLEROObj.GetWsObjListInternal(ws);

                // Updatelist records each id the first time it is seen. VersioningList collects
                // each id that appears again, and VersioningObjDescription grows into the warning
                // text that lists those objects.
                Dictionary<string, string> Updatelist = new Dictionary<string, string>();
                Dictionary<string, string> VersioningList = new Dictionary<string, string>();
                String VersioningObjDescription = Strings.SKIP_UPDATE_MESSAGE;

                // The first pass only looks for duplicate ids. It uses the same filters as the
                // push pass, so skipped objects never count as duplicates.
                foreach (BELLEROObj versionObj in objList)
                {
                    if (versionObj.getPermission() != ViewPermissionType.EDIT)
                    {
                        continue;
                    }
                    if (versionObj.type == ObjType.PICTURE)
                    {
                        continue;
                    }
                    if (versionObj.isVersioning)
                    {
                        continue;
                    }
                    if (versionObj.type == ObjType.CHART && !versionObj.locked)
                    {
                        continue;
                    }
                    if (versionObj.errorChart) continue;

                    if (!Updatelist.ContainsKey(versionObj.id))
                    {
                        Updatelist.Add(versionObj.id, versionObj.id);
                    }
                    else
                    {
                        if (!VersioningList.ContainsKey(versionObj.id))
                        {
                            VersioningList.Add(versionObj.id, versionObj.id);

                            // The separator is placed before each entry from the second one on.
                            // With duplicated ids X and Y, the text is the skip message, the
                            // description for X, the separator, then the description for Y.
                            if (VersioningList.Count > 1)
                            {
                                VersioningObjDescription += StringResources.GetResourceString(10368);
                            }
                            // The description comes from the object that repeated the id.
                            VersioningObjDescription += versionObj.description;
                        }
                    }
                }

                // The second pass pushes. Every object whose id is in VersioningList is skipped,
                // including the first one that carried that id, so no duplicated id is pushed at
                // all.
                foreach (BELLEROObj o in objList)
                {
                    if (o.getPermission() != ViewPermissionType.EDIT)
                    {
                        continue;
                    }
                    if (o.type == ObjType.PICTURE)
                    {
                        continue;
                    }
                    if (o.isVersioning)
                    {
                        continue;
                    }
                    if (o.type == ObjType.CHART && !o.locked)
                    {
                        continue;
                    }
                    if (VersioningList.ContainsKey(o.id))
                    {
                        continue;
                    }
                    if (o.errorChart) continue;

                    // count is both the number of objects tried and the index passed to
                    // ValidateRangeExport.
                    count++;
                    try
                    {
                        Range r = o.GetRange();
                        // When the check fails, the offending range is selected for the user and
                        // -1 is returned at once. Objects pushed earlier in this loop stay pushed,
                        // and the lock is released on return.
                        if (ValidateRangeExport(o, r, true, count) == -1)
                        {
                            object selected = r.Select();

                            return -1;
                        }
                        PushObject(o, true, false);
                        // Locked charts also go through ResolveCoeditConflict after their push.
                        if (o.type == ObjType.CHART)
                        {
                            if (o.locked)
                            {
                                bool resolved = RibbonCommands.ResolveCoeditConflict(o, false);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Same 450 handling as in SyncWorksheet.
                        if (e is WebException &&
                        ((WebException)e).Status == WebExceptionStatus.ProtocolError &&
                        ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)450)
                        {
                            HandleDeletedView(o, true);
                            continue;
                        }
                        BELLERO.Client.Logger.Error(StringResources.GetResourceString(51458), e);
                        throw e;
                    }
                }

                BELLERO.Client.Logger.Info(StringResources.GetResourceString(51283)
                + count + StringResources.GetResourceString(51350));

                // The warning is shown only after all pushes, while the lock is still held. OK is
                // its only button, so it just informs the user.
                if (VersioningList.Count > 0)
                {
                    CustomMessageBox VersioningMsgBox = new CustomMessageBox(
                                 VersioningObjDescription,
                    Strings.SPREADSHEETSPACE,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Drawing.SystemIcons.Warning.ToBitmap(), false, null);
                    DialogResult dialogResult = VersioningMsgBox.ShowDialog();

                    VersioningMsgBox.Dispose();
                }
            }

            return 0;
        }
        /// <summary>
        /// Hashes the current content of the object's range and compares it with obj.hash. Returns
        /// true when they differ, except for the first hash of a form. With apply set, the new hash
        /// is stored, the queued deltas are cleared and needUpdate becomes FULL. View-only objects
        /// and objects with a chart are never reported as changed.
        /// </summary>
        public static bool DetectChanges(BELLEROObj obj, bool apply = true)
        {
            if (obj.getPermission() == ViewPermissionType.VIEW)
            {
                return false;
            }
            bool changed = false;
            if (obj.chartObject != null ||
            obj.wsChart != null)
            {
                return false;
            }

            object[,] value2;

            Range range = obj.GetRange();

            // A whole-sheet range is cut down to A1 through the used range, so hashing does not
            // read every row and column of the sheet.
            if (RibbonCommands.IsWholeSheetRange(range))
            {
                range = obj.ws.get_Range(obj.ws.Cells[1, 1], obj.ws.UsedRange);
            }

            // Value2 for a single cell is a scalar, not an array. A 1-based 1x1 array is built so
            // that both paths give SerializeGrid the same grid shape.
            if (range.Rows.Count == 1 && range.Columns.Count == 1)
            {
                value2 = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
                if (obj.type == ObjType.CELL && obj.exportFormula)
                {
                    string formula = range.Formula.ToString();
                    // The offsets are minus the first column and row, less one. For an object at
                    // C5 the formula is shifted by -2 columns and -4 rows.
                    value2[1, 1] = FormulaReferenceShifter.ShiftFormula(formula, (obj.firstCol - 1) * (-1), (obj.firstRow - 1) * (-1), obj.ws.Name, range.Address);
                }
                else
                {
                    // Excel error values are converted with getXLCVErr before hashing.
                    if (BELLERO.Client.Core.IsXLCVErr(range.Value2))
                    {
                        value2[1, 1] = BELLERO.Client.Core.getXLCVErr(range.Value2);
                    }
                    else
                    {
                        value2[1, 1] = range.Value2;
                    }
                }
            }
            else
            {
                // Formulas, not values, are hashed for formula-exporting cells and for the chart
                // and picture types. They are shifted by the same offsets as in the one-cell case.
                if ((obj.type == ObjType.CELL && obj.exportFormula) ||
                (obj.type == ObjType.CHART || obj.type == ObjType.PICTURE))
                {
                    value2 = FormulaReferenceShifter.ShiftFormulaArray((object[,])range.Formula, (obj.firstCol - 1) * (-1), (obj.firstRow - 1) * (-1), range.Address, obj.ws.Name);
                }
                else
                {
                    value2 = (object[,])range.Value2;
                    // Excel returns Value2 arrays 1-based, so the loops run from 1 to GetLength.
                    for (int i = 1; i <= value2.GetLength(0); i++)
                    {
                        for (int j = 1; j <= value2.GetLength(1); j++)
                        {
                            if (BELLERO.Client.Core.IsXLCVErr(value2[i, j]))
                            {
                                value2[i, j] = BELLERO.Client.Core.getXLCVErr(value2[i, j]);
                            }
                        }
                    }
                }
            }

            string hash = CommonUtil.getMd5Hash(SerializeGrid(value2));
            if (obj.hash != hash)
            {
                // An empty stored hash on a form means no baseline exists yet. The hash is adopted
                // without reporting a change, so the first read of a form does not count as an
                // edit.
                if (string.IsNullOrEmpty(obj.hash) && obj.is_form)
                {
                    BELLERO.Client.Logger.Info(String.Concat(StringResources.GetResourceString(14705), obj.localId));

                    if (apply)
                    {
                        obj.deltaCount = 1;
                        obj.hash = hash;

                        List<FileBlob> memoryDeltaValue = null;
                        // memoryDelta is locked while the object's list is looked up and
                        // needUpdate is set. The list is cleared after the lock is released, and a
                        // missing entry is only logged.
                        lock (BELLERO.Client.Core.memoryDelta)
                        {
                            if (!BELLERO.Client.Core.memoryDelta.TryGetValue(obj.localId, out memoryDeltaValue))
                            {
                                BELLERO.Client.Logger.Error(String.Concat(
                                    StringResources.GetResourceString(19431), obj.localId));
                            }

                            obj.needUpdate = NeedUpdate.FULL;
                        }
                        if (memoryDeltaValue != null)
                        {
                            memoryDeltaValue.Clear();
                        }
                    }
                }
                else
                {
                    // Same bookkeeping as in the form case, but here the change is reported.
                    changed = true;

                    if (apply)
                    {
                        obj.deltaCount = 1;
                        obj.hash = hash;

                        List<FileBlob> memoryDeltaValue = null;
                        lock (BELLERO.Client.Core.memoryDelta)
                        {
                            if (!BELLERO.Client.Core.memoryDelta.TryGetValue(obj.localId, out memoryDeltaValue))
                            {
                                BELLERO.Client.Logger.Error(StringResources.GetResourceString(19431) + obj.localId);
                            }
                            obj.needUpdate = NeedUpdate.FULL;
                        }
                        if (memoryDeltaValue != null)
                        {
                            memoryDeltaValue.Clear();
                        }
                    }
                }
            }
            // With apply false, only the comparison runs and nothing on the object changes.
            return changed;
        }
        /// <summary>
        /// Sends one object through API.pushUpdate, either as a full snapshot or as its queued
        /// deltas. force skips change detection and attaches a formula workbook. allowVersioning
        /// must be true for objects with isVersioning set.
        /// </summary>
        private static void PushObject(BELLEROObj obj, bool force, bool allowVersioning = false)
        {
            try
            {
                if (obj.isVersioning)
                {
                    if (!allowVersioning)
                    {
                        throw new LanlerioException(Strings.VERSIONING_WRITE_ERROR);
                    }
                }
                // Pictures and automatic objects skip DetectChanges. Otherwise an unforced push
                // stops when no change is found. DetectChanges runs with apply, so a detected
                // change empties the delta queue and the full-snapshot branch below is taken.
                if (obj.type != ObjType.PICTURE)
                {
                    if (!obj.isAutomatic && !force)
                    {
                        if (!DetectChanges(obj))
                        {
                            return;
                        }
                    }
                }

                List<FileBlob> memoryDeltaValue = null;
                lock (BELLERO.Client.Core.memoryDelta)
                {
                    if (!BELLERO.Client.Core.memoryDelta.TryGetValue(obj.localId, out memoryDeltaValue))
                    {
                        BELLERO.Client.Logger.Error(StringResources.GetResourceString(19431) + obj.localId);
                    }
                }

                PushResponse pushResponse = null;

                bool requestFormulas = PushTracker.NeedsFormulas(obj);
                string sFormulasData = null;
                // A full snapshot is sent when formulas are needed or no deltas are queued. A null
                // list, left by a missing memoryDelta entry, also lands here.
                if (requestFormulas || memoryDeltaValue == null || memoryDeltaValue.Count == 0)
                {
                    // sFormulasData stays null unless formulas are requested or the push is
                    // forced.
                    if (requestFormulas || force)
                    {
                        sFormulasData = Convert.ToBase64String(ExportWorkbookBytes(obj));
                    }
                    ResponsePutData putResponse = BuildPutData(obj, true);
                    byte[] buffer = putResponse.buffer;
                    FileBlob fileInfoFile = null;
                    if (buffer != null)
                    {
                        string fileBlob = Convert.ToBase64String(buffer);
                        fileInfoFile = new FileBlob(null, 0, fileBlob, FileType.BUF);
                    }
                    List<FileBlob> fileInfoFiles = new List<FileBlob>();
                    fileInfoFiles.Add(fileInfoFile);

                    pushResponse = BELLERO.Client.API.pushUpdate(obj, fileInfoFiles, sFormulasData, putResponse, allowVersioning);
                    // PushTracker.MarkPushed is called only on the full-snapshot path.
                    PushTracker.MarkPushed(obj);
                }
                else
                {
                    if (memoryDeltaValue.Count > 0)
                    {
                        ResponsePutData putResponse = null;
                        if (requestFormulas || force)
                        {
                            sFormulasData = Convert.ToBase64String(ExportWorkbookBytes(obj));
                        }

                        List<FileBlob> fileInfoFiles = new List<FileBlob>();
                        // Queued deltas move from the shared list into the request in list order,
                        // leaving the list empty. No put data is sent with them.
                        while (memoryDeltaValue.Count > 0)
                        {
                            fileInfoFiles.Add(memoryDeltaValue[0]);
                            memoryDeltaValue.RemoveAt(0);
                        }
                        pushResponse = BELLERO.Client.API.pushUpdate(obj, fileInfoFiles, sFormulasData, putResponse, allowVersioning);
                    }
                }

                // Only a non-null response marks the object as current: needUpdate becomes NONE,
                // the encryption flag follows the server's reply, and an UPDATE_CELLS action is
                // queued before the background thread is woken.
                if (pushResponse != null)
                {
                    obj.needUpdate = NeedUpdate.NONE;
                    obj.encrypted = pushResponse.isEncrypt;
                    BELLERO.Client.Core.AddAction(new BELLERO.Client.Core.ActionBELLERO(BELLEROGetType.UPDATE_CELLS, obj));
                    BELLERO.Client.Core.TriggerBackgroundThreadActions();
                }
            }
            catch (LanlerioException e)
            {
                // An unauthorized update is logged and swallowed, so the caller sees a normal
                // return. Every other LanlerioException, including the versioning error above,
                // is rethrown.
                if (e.Message == Strings.UNAUTHORIZED_UPDATE_ERROR)
                {
                    BELLERO.Client.Logger.Error(StringResources.GetResourceString(51513) + e.Message, e);
                }
                else
                {
                    BELLERO.Client.Logger.Error(StringResources.GetResourceString(51532)
                    ,
                    e);
                    throw e;
                }
            }
            catch (System.Exception e)
            {
                // Any other exception is logged and rethrown.
                BELLERO.Client.Logger.Error(StringResources.GetResourceString(51575)
                , e); throw e;
            }
        }
        /// <summary>
        /// Checks and pushes a single object. Returns -1 for an error chart or a failed range
        /// check, which also selects the range. Returns 0 after a push, and also after a 450 reply
        /// has been passed to HandleDeletedView.
        /// </summary>
        public static int SyncObject(BELLEROObj obj, bool force, bool allowVersioning = false)
        {
            BELLERO.Client.Logger.Info(StringResources.GetResourceString(51620)
            + obj.id);

            if (obj.errorChart) return -1;

            if (BELLERO.Client.Addin.is_highlighted)
            {
                RibbonCommands.ClearHighlights();
            }
            try
            {
                Range range = obj.GetRange();
                // 0 is passed where SyncWorksheetChecked passes its running count.
                int rangeIntersect = ValidateRangeExport(obj, range, true, 0);
                if (rangeIntersect == -1)
                {
                    object selected = range.Select();
                    return -1;
                }
                PushObject(obj, force, allowVersioning);
            }
            catch (System.Exception e)
            {
                // A 450 reply does not end this method early. It falls through to the success log
                // and the return of 0.
                if (e is WebException &&
                    ((WebException)e).Status == WebExceptionStatus.ProtocolError &&
                    ((HttpWebResponse)((WebException)e).Response).StatusCode == (HttpStatusCode)450)
                {
                    HandleDeletedView(obj, true);
                }
                else
                {
                    BELLERO.Client.Logger.Error(StringResources.GetResourceString(51657)
                    , e); throw e;
                }
            }
            BELLERO.Client.Logger.Info(StringResources.GetResourceString(51712)
            );
            return 0;
        }
        /// <summary>
        /// Checks whether the target area, remoteRows by remoteCols starting at firstRow and
        /// firstCol, can take data. It throws when the area runs past the sheet, lies in a filter
        /// or table, or meets an object the user may not change. It asks for confirmation when the
        /// area overlaps an editable object or when existing cells hold data.
        /// </summary>
        public static void ValidateTargetRange(BELLEROObj obj)
        {
            BELLERO.Client.Logger.Info(StringResources.GetResourceString(51771));
            Range range = null;

            // Full-sheet objects return before any check.
            if (obj.partialType == PartialType.FULL_SHEET)
            {
                return;
            }

            // 1048576 rows and 16384 columns are Excel's worksheet limits. For example, firstRow
            // 1048570 with 10 remote rows ends at row 1048579 and is rejected.
            if (obj.firstRow + obj.remoteRows - 1 > 1048576 ||
            obj.firstCol + obj.remoteCols - 1 > 16384)
            {
                BELLERO.Client.Logger.Info(StringResources.GetResourceString(51806)
                );
                throw new LanlerioInvalidRangeException();
            }

            // No range is built for chart objects, so range stays null and every overlap test
            // below is skipped.
            if (obj.partialType != PartialType.CHART)
            {
                range = obj.ws.get_Range(obj.ws.Cells[obj.firstRow, obj.firstCol],
                obj.ws.Cells[obj.firstRow + obj.remoteRows - 1,
                obj.firstCol + obj.remoteCols - 1]);

                if (RibbonCommands.IsInFilteredOrTable(range))
                {
                    BELLERO.Client.Logger.Info(StringResources.GetResourceString(51893));
                    if (range != null)
                        range.Dispose();
                    throw new LanlerioFilterRangeException();
                }
            }

            lock (BELLEROObj.BELLEROObjListLocker)
            {
                List<BELLEROObj> objList = BELLEROObj.GetWsObjListInternal(obj.ws);
                bool fullSheetObj = false;
                foreach (BELLEROObj other in objList)
                {
                    // Objects the user cannot edit, and unlocked charts, are hard barriers. Any
                    // full-sheet one, or any one overlapping the new area, throws
                    // LanlerioModifyImportException when it is view-only and
                    // LanlerioModifyCoeditException otherwise.
                    if (other.getPermission() != ViewPermissionType.EDIT ||
                    (other.type == ObjType.CHART && !other.locked))
                    {
                        if (other.partialType == PartialType.FULL_SHEET)
                        {
                            BELLERO.Client.Logger.Info(StringResources.GetResourceString(51978));
                            if (other.getPermission() == ViewPermissionType.VIEW)
                            {
                                throw new LanlerioModifyImportException();
                            }
                            throw new LanlerioModifyCoeditException();
                        }
                        if (obj.partialType != PartialType.CHART)
                        {
                            Range range1 = obj.ws.get_Range(obj.ws.Cells[other.firstRow,
                            other.firstCol],
                            obj.ws.Cells[other.firstRow + other.remoteRows - 1,
                            other.firstCol + other.remoteCols - 1]);
                            // Intersect yields null when the two ranges do not meet. The temporary
                            // range is disposed before the result is checked.
                            Range NewObjToExistingObjRange = obj.ws.Application.Intersect(range1, range);
                            if (range1 != null)
                                range1.Dispose();

                            if (NewObjToExistingObjRange != null)
                            {
                                NewObjToExistingObjRange.Dispose();
                                BELLERO.Client.Logger.Info(StringResources.GetResourceString(52077));
                                if (other.getPermission() == ViewPermissionType.VIEW)
                                {
                                    throw new LanlerioModifyImportException();
                                }
                                throw new LanlerioModifyCoeditException();
                            }
                        }
                    }
                    else
                    {

                        // Editable objects only set a flag. A remoteRows of -1 marks an object
                        // treated as covering the whole sheet, and any overlap with the new area
                        // sets it too. Once the flag is set, later editable objects are not
                        // checked.
                        if (fullSheetObj == false)
                        {
                            if (other.remoteRows == -1)
                            {
                                BELLERO.Client.Logger.Info(StringResources.GetResourceString(52170));
                                fullSheetObj = true;

                            }
                            else
                            {
                                if (obj.partialType != PartialType.CHART)
                                {
                                    Range otherRange = obj.ws.get_Range(obj.ws.Cells[other.firstRow,
                                    other.firstCol],
                                    obj.ws.Cells[other.firstRow + other.remoteRows - 1,
                                    other.firstCol + other.remoteCols - 1]);
                                    Range overlap = obj.ws.Application.Intersect(otherRange, range);
                                    if (otherRange != null)
                                        otherRange.Dispose();

                                    if (overlap != null)
                                    {
                                        overlap.Dispose();
                                        BELLERO.Client.Logger.Info(StringResources.GetResourceString(52269));
                                        fullSheetObj = true;

                                    }
                                }
                            }
                        }
                    }
                }

                // The confirmation is asked at most once, while the lock is still held. Any answer
                // other than Yes throws LanlerioAbortException. The answer is read from the box's
                // dialog field.
                if (fullSheetObj)
                {
                    BELLERO.Client.Logger.Info(StringResources.GetResourceString(52362));
                    CustomMessageBox exposeBox = new CustomMessageBox(Strings.EXPOSE_CONFIRM,
                    Strings.MSGBOX_TITLE,
                    MessageBoxButtons.YesNo, SystemIcons.Question.ToBitmap(), false, null);

                    DialogResult exposeResult = exposeBox.ShowDialog();

                    if (exposeBox.dialog != DialogResult.Yes)
                    {
                        exposeBox.Dispose();
                        BELLERO.Client.Logger.Error(StringResources.GetResourceString(52411));
                        throw new LanlerioAbortException();
                    }
                    exposeBox.Dispose();
                }
            }

            bool isEmpty;
            // Emptiness is decided from obj.rows and obj.cols. A single cell is tested directly, 0
            // by 0 counts as empty, and larger areas are scanned until the first non-null value.
            if (obj.cols == 1 && obj.rows == 1)
            {
                isEmpty = range.Value2 == null;
            }
            else if (obj.cols == 0 && obj.rows == 0)
            {
                isEmpty = true;
            }
            else
            {
                object[,] values = (object[,])range.Value2;
                isEmpty = true;

                int lastRow = values.GetUpperBound(0);
                int lastCol = values.GetUpperBound(1);
                // The isEmpty condition ends the row loop once the inner break has found a value.
                for (int row = values.GetLowerBound(0); row <= lastRow && isEmpty; row++)
                {
                    for (int col = values.GetLowerBound(1); col <= lastCol; col++)
                    {
                        if (values[row, col] != null)
                        {
                            isEmpty = false;
                            break;
                        }
                    }
                }
            }

            if (range != null) range.Dispose();

            // Existing data makes the user confirm the overwrite. Any answer other than Yes aborts
            // with LanlerioAbortException.
            if (!isEmpty)
            {
                BELLERO.Client.Logger.Info(StringResources.GetResourceString(52362));

                CustomMessageBox overwriteBox = new CustomMessageBox(Strings.OVERWRITE_CONFIRM,
                Strings.MSGBOX_TITLE,
                MessageBoxButtons.YesNo, SystemIcons.Question.ToBitmap(), false, null);
                DialogResult overwriteResult = overwriteBox.ShowDialog();
                if (overwriteBox.dialog != DialogResult.Yes)
                {
                    overwriteBox.Dispose();
                    BELLERO.Client.Logger.Error(StringResources.GetResourceString(52468));
                    throw new LanlerioAbortException();
                }
                overwriteBox.Dispose();
            }
        }
    }
}
