/*
 * Watches the grid content of spreadsheet objects with ReadOnly permission and queues that content
 * as blobs in Core.memoryDelta, keyed by each object's localId. SyncSheetObjects rescans every
 * eligible object and compares a hash of its whole grid with the stored hash. On a change it
 * clears the object's queued blobs and sets needUpdate to FULL. SyncChangedRanges takes the ranges
 * that were just edited and, for every read-only object except the one passed as self, does one of
 * three things: it appends row deltas for tables, appends cell deltas for other objects, or
 * rebuilds a single FULL blob once deltas no longer fit. Both methods hold BELLEROObjListLocker
 * for the whole pass, write needUpdate inside memoryDelta's lock, and wake the background thread
 * only for objects flagged isAutomatic.
 */
namespace SheetExport {
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BELLERO.Client;
using BELLERO.Client.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

partial class BackgroundSync {

    /// <summary>
    /// Rescans the whole grid of each object; picture and chart objects are skipped. On a hash
    /// change it resets deltaCount to 1, sets needUpdate to FULL and empties the queued blobs, but
    /// it does not add a FULL blob itself.
    /// </summary>
    private static void SyncSheetObjects()
    {
        try
        {
            // The whole pass runs under BELLEROObjListLocker, the same lock SyncChangedRanges
            // takes, so the two passes never interleave.
            lock (BELLERO.Client.BELLEROObj.BELLEROObjListLocker)
            {
                foreach (BELLEROObj belleRoObj in BELLEROObj.GetObjListInternal())
                {
                    // Only objects whose permission is ReadOnly are synced; any other permission
                    // skips the object.
                    if (belleRoObj.getPermission() != ViewPermissionType.ReadOnly)
                        continue;
                    if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart)
                        continue;

                    Range rg = belleRoObj.GetRange();
                    // A whole-sheet reference is replaced by A1 through the farthest used cell,
                    // extended to cover any ListObject that reaches beyond UsedRange. Example:
                    // UsedRange B3:D10 gives r=10, c=4; a table at F2:H20 raises them to r=20,
                    // c=8, so the grid becomes A1:H20.
                    if (RibbonCommands.IsWholeSheetRange(rg))
                    {
                        Range ws_rg = belleRoObj.ws.Cells;
                        Range r0 = ws_rg[1, 1] as Range;
                        Range usr = belleRoObj.ws.UsedRange;
                        // Last row is first row plus count minus one: a UsedRange starting at row
                        // 3 with 8 rows ends at row 10. The last column is found the same way.
                        int r = usr.Row + usr.Rows.Count - 1;
                        int c = usr.Column + usr.Columns.Count - 1;
                        foreach (ListObject lo in belleRoObj.ws.ListObjects)
                        {
                            if (r < lo.Range.Row + lo.Range.Rows.Count - 1)
                                r = lo.Range.Row + lo.Range.Rows.Count - 1;
                            if (c < lo.Range.Column + lo.Range.Columns.Count - 1)
                                c = lo.Range.Column + lo.Range.Columns.Count - 1;
                        }
                        Range r1 = belleRoObj.ws.Cells[r, c] as Range;
                        // The grid always starts at A1, so any empty leading rows and columns
                        // before UsedRange are part of it.
                        rg = belleRoObj.ws.get_Range(r0, r1);
                        // The helper corner ranges are released once the combined range exists; rg
                        // itself is disposed at the end of the loop body.
                        if (r1 != null)
                            r1.Dispose();
                        if (r0 != null)
                            r0.Dispose();
                        if (ws_rg != null)
                            ws_rg.Dispose();
                    }

                    Range rows = rg.Rows;
                    Range columns = rg.Columns;
                    object[,] value2;
                    // For a single cell, Value2 and Formula return a scalar rather than an array.
                    // A 1×1 array with lower bounds of 1 is built by hand so it has the same
                    // 1-based object[,] shape that multi-cell reads return.
                    if (rows.Count == 1 && columns.Count == 1)
                    {
                        value2 = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
                        // The error check comes first, so an error cell stores its converted error
                        // value even when exportFormula is set.
                        if (BELLERO.Client.Core.IsXLCVErr(rg.Value2))
                        {
                            value2[1, 1] = BELLERO.Client.Core.getXLCVErr(rg.Value2);
                        }
                        else if (belleRoObj.exportFormula == true)
                        {
                            value2[1, 1] = rg.Formula;
                        }
                        else
                            value2[1, 1] = rg.Value2;
                    }
                    else
                    {
                        // The error-conversion loop below runs over whichever array was read,
                        // formulas or values.
                        if (belleRoObj.exportFormula == true)
                        {
                            value2 = (object[,])(rg.Formula);
                        }
                        else
                            value2 = (object[,])(rg.Value2);
                        for (int i = 1; i <= value2.GetLength(0); i++)
                        {
                            for (int j = 1; j <= value2.GetLength(1); j++)
                            {
                                if (BELLERO.Client.Core.IsXLCVErr(value2[i, j]))
                                    value2[i, j] = BELLERO.Client.Core.getXLCVErr(value2[i, j]);
                            }
                        }
                    }

                    // The Rows and Columns helper ranges are only needed for the size test, so
                    // they are released before hashing.
                    if (columns != null)
                        columns.Dispose();
                    if (rows != null)
                        rows.Dispose();
                    // The serialized grid is hashed and compared with the stored hash; an
                    // unchanged grid leaves the object's flags and blobs untouched.
                    string hash = BELLERO.Client.Common.CommonUtil.getMd5Hash(SerializeGrid(value2));
                    if (hash != belleRoObj.hash)
                    {
                        // A change restarts the delta count at 1 and stores the new hash as the
                        // baseline for later comparisons.
                        belleRoObj.deltaCount = 1;
                        belleRoObj.hash = hash;
                        List<FileBlob> item = null;
                        // needUpdate is written inside memoryDelta's lock. If localId has no
                        // entry, the error is logged and item stays null, so the Clear below is
                        // skipped.
                        lock (BELLERO.Client.Core.memoryDelta)
                        {
                            if (!BELLERO.Client.Core.memoryDelta.TryGetValue(belleRoObj.localId, out item))
                                BELLERO.Client.Logger.Error(StringResources.GetResourceString(19431) + belleRoObj.localId);
                            belleRoObj.needUpdate = NeedUpdate.FULL;
                        }
                        if (item != null)
                            item.Clear();
                        // Only objects flagged isAutomatic wake the background thread; other
                        // objects keep their updated flags until something else acts on them.
                        if (belleRoObj.isAutomatic)
                        {
                            BELLERO.Client.Core.TriggerBackgroundThread();
                        }
                    }
                    if (rg != null)
                        rg.Dispose();
                }
            }
        }
        catch (Exception v0)
        {
            // Any exception ends the pass, so the objects after the failing one are not checked
            // this time.
            BELLERO.Client.Logger.Error(StringResources.GetResourceString(48679), v0);
        }
    }

    /// <summary>
    /// delta_rgs are the ranges just edited, and self is excluded from syncing. Each read-only
    /// object then goes through up to three stages: a row-delta stage for tables, a cell-delta
    /// stage for non-table objects, and a full snapshot stage when needUpdate is FULL, deltaCount
    /// has reached 10, or hasPendingUpdate is set.
    /// </summary>
    private static void SyncChangedRanges(List<Range> delta_rgs, BELLEROObj self)
    {
        try
        {
            lock (BELLERO.Client.BELLEROObj.BELLEROObjListLocker)
            {
                foreach (BELLEROObj belleRoObj in BELLEROObj.GetObjListInternal())
                {
                    if (belleRoObj.getPermission() != ViewPermissionType.ReadOnly)
                        continue;
                    // The object matching self on both id and view_server is skipped; matching
                    // only one of them is not enough.
                    if (belleRoObj.id == self.id && belleRoObj.view_server == self.view_server)
                        continue;

                    Range rg;
                    // The table row-delta stage runs only while no full update is pending and
                    // fewer than 10 deltas are queued. row_number is the row count recorded for
                    // the table on the object.
                    if (belleRoObj.is_table && belleRoObj.needUpdate != NeedUpdate.FULL && belleRoObj.deltaCount < 10)
                    {
                        int row_number = belleRoObj.rows;
                        Range currentObj = belleRoObj.GetRange();
                        bool result = false;
                        foreach (var item in delta_rgs)
                        {
                            // Edited ranges on another sheet, or not overlapping the table, are
                            // ignored and leave result unchanged.
                            if (currentObj.Worksheet != item.Worksheet)
                                continue;
                            Range intersect = item.Application.Intersect(currentObj, item);
                            if (intersect == null)
                                continue;
                            // A row delta is sent only when the table's current row count exceeds
                            // the recorded count by exactly the number of edited rows. Example:
                            // recorded rows 20, current 23, edit covering 3 rows. Any other edit
                            // stops the loop and forces a full update instead.
                            if (currentObj.Rows.Count - row_number == item.Rows.Count)
                            {
                                // The block covers the edited rows across the table's full width,
                                // from the table's first column to its last column.
                                Range ra_item = belleRoObj.ws.get_Range(
                                       belleRoObj.ws.Cells[item.Row, currentObj.Column],
                                       belleRoObj.ws.Cells[item.Row + item.Rows.Count - 1, currentObj.Column + currentObj.Columns.Count - 1]);
                                object[,] value2;
                                if (ra_item.Rows.Count == 1 && ra_item.Columns.Count == 1)
                                {
                                    value2 = (object[,])(Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 }));

                                    // This formula test repeats at every read below. Picture,
                                    // Chart, Table with exportFormula and ReadOnly Table send
                                    // shifted formulas; the rest send values. The offsets 1 −
                                    // firstCol and 1 − firstRow measure from the object's first
                                    // cell to A1: with firstCol 3 and firstRow 5 they are −2 and
                                    // −4.
                                    if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart || (belleRoObj.type == ObjType.Table && belleRoObj.exportFormula == true) || (belleRoObj.type == ObjType.Table && belleRoObj.getPermission() == ViewPermissionType.ReadOnly))
                                    {
                                        value2[1, 1] = FormulaReferenceShifter.ShiftFormula(ra_item.Formula.ToString(), 1 - belleRoObj.firstCol, 1 - belleRoObj.firstRow, belleRoObj.ws.Name, ra_item.Address);
                                    }
                                    else if (BELLERO.Client.Core.IsXLCVErr(currentObj.Value2))
                                    {
                                        value2[1, 1] = BELLERO.Client.Core.getXLCVErr(ra_item.Value2);
                                    }
                                    else
                                    {
                                        // The value is read first and converted afterwards if it
                                        // turns out to be an Excel error value.
                                        value2[1, 1] = ra_item.Value2;
                                        if (BELLERO.Client.Core.IsXLCVErr(value2[1, 1]))
                                            value2[1, 1] = BELLERO.Client.Core.getXLCVErr(value2[1, 1]);
                                    }
                                }
                                else
                                {
                                    if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart || (belleRoObj.type == ObjType.Table && belleRoObj.exportFormula == true) || (belleRoObj.type == ObjType.Table && belleRoObj.getPermission() == ViewPermissionType.ReadOnly))
                                    {
                                        // ShiftFormulaArray takes the address before the sheet
                                        // name, the reverse order of ShiftFormula's last two
                                        // arguments.
                                        value2 = FormulaReferenceShifter.ShiftFormulaArray((object[,])(ra_item.Formula), 1 - belleRoObj.firstCol, 1 - belleRoObj.firstRow, ra_item.Address, belleRoObj.ws.Name);
                                    }
                                    else
                                    {
                                        value2 = (object[,])(ra_item.Value2);
                                        for (int i = 1; i <= value2.GetLength(0); i++)
                                        {
                                            for (int j = 1; j <= value2.GetLength(1); j++)
                                            {
                                                if (BELLERO.Client.Core.IsXLCVErr(value2[i, j]))
                                                    value2[i, j] = BELLERO.Client.Core.getXLCVErr(value2[i, j]);
                                            }
                                        }
                                    }
                                }
                                // Despite its name, hash holds the serialized grid itself, not a
                                // digest; it becomes the payload of the delta.
                                var hash = SerializeGrid(value2);
                                var pos = new StringBuilder();
                                // Payload layout: column 0, the ASCII file separator 0x1C, the
                                // recorded row count as the row field, another separator, then the
                                // grid text. The string is encoded as UTF-8 and then Base64. With
                                // rows = 20 the string starts "0", separator, "20", separator.
                                pos.Append(0);
                                pos.Append((char)0x1C);
                                pos.Append(row_number);
                                pos.Append((char)0x1C);
                                pos.Append(hash);
                                var delta = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pos.ToString()));
                                List<FileBlob> blobs = null;
                                // The DELTA_CELL blob is appended and needUpdate set to DELTA
                                // while memoryDelta is locked.
                                FileBlob fileBlob = new FileBlob(null, 0L, delta, FileType.DELTA_CELL);
                                lock (BELLERO.Client.Core.memoryDelta)
                                {
                                    if (!BELLERO.Client.Core.memoryDelta.TryGetValue(belleRoObj.localId, out blobs))
                                        BELLERO.Client.Logger.Error(StringResources.GetResourceString(19431) + belleRoObj.localId);
                                    blobs.Add(fileBlob);
                                    belleRoObj.needUpdate = NeedUpdate.DELTA;
                                }
                                // Each appended block raises deltaCount. Once it reaches 10, later
                                // calls skip both delta stages and go to the full snapshot.
                                belleRoObj.deltaCount += 1;
                                result = true;
                            }
                            else
                            {
                                // A size mismatch drops out of the delta loop and marks the table
                                // FULL, so this call falls through to the full snapshot stage
                                // below. Blocks already appended in this loop stay queued until
                                // that stage clears them.
                                result = false;
                                belleRoObj.needUpdate = NeedUpdate.FULL;
                                break;
                            }
                        }
                        // After the deltas, the hash is recomputed over the whole table, so a
                        // later full comparison sees no change for content already sent. continue
                        // skips the later stages for this object.
                        if (result)
                        {
                            object[,] value2;
                            if (currentObj.Rows.Count == 1 && currentObj.Columns.Count == 1)
                            {
                                value2 = (object[,])(Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 }));
                                if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart || (belleRoObj.type == ObjType.Table && belleRoObj.exportFormula == true) || (belleRoObj.type == ObjType.Table && belleRoObj.getPermission() == ViewPermissionType.ReadOnly))
                                {
                                    value2[1, 1] = FormulaReferenceShifter.ShiftFormula(currentObj.Formula.ToString(), 1 - belleRoObj.firstCol, 1 - belleRoObj.firstRow, belleRoObj.ws.Name, currentObj.Address);
                                }
                                else if (BELLERO.Client.Core.IsXLCVErr(currentObj.Value2))
                                {
                                    value2[1, 1] = BELLERO.Client.Core.getXLCVErr(currentObj.Value2);
                                }
                                else
                                    value2[1, 1] = currentObj.Value2;
                            }
                            else
                            {
                                if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart || (belleRoObj.type == ObjType.Table && belleRoObj.exportFormula == true) || (belleRoObj.type == ObjType.Table && belleRoObj.getPermission() == ViewPermissionType.ReadOnly))
                                {
                                    value2 = FormulaReferenceShifter.ShiftFormulaArray((object[,])(currentObj.Formula), 1 - belleRoObj.firstCol, 1 - belleRoObj.firstRow, currentObj.Address, belleRoObj.ws.Name);
                                }
                                else
                                {
                                    value2 = (object[,])(currentObj.Value2);
                                    for (int i = 1; i <= value2.GetLength(0); i++)
                                    {
                                        for (int j = 1; j <= value2.GetLength(1); j++)
                                        {
                                            if (BELLERO.Client.Core.IsXLCVErr(value2[i, j]))
                                                value2[i, j] = BELLERO.Client.Core.getXLCVErr(value2[i, j]);
                                        }
                                    }
                                }
                            }
                            var fhash = BELLERO.Client.Common.CommonUtil.getMd5Hash(SerializeGrid(value2));
                            belleRoObj.hash = fhash;
                            if (belleRoObj.isAutomatic)
                            {
                                BELLERO.Client.Core.TriggerBackgroundThread();
                            }
                            continue;
                        }
                    }
                    // The cell-delta stage handles non-table objects with no pending update and no
                    // FULL flag, while deltaCount is below 10. Pictures stay in this stage at any
                    // count.
                    rg = belleRoObj.GetRange();
                    if (belleRoObj.hasPendingUpdate == false && !belleRoObj.is_table && belleRoObj.needUpdate != NeedUpdate.FULL && (belleRoObj.deltaCount < 10 || belleRoObj.type == ObjType.Picture))
                    {
                        foreach (var item in delta_rgs)
                        {
                            if (rg.Worksheet != item.Worksheet)
                                continue;
                            // Only the overlap of the object with each edited range is read and
                            // sent.
                            Range intersect = rg.Application.Intersect(rg, item);
                            if (intersect == null)
                                continue;
                            object[,] value2;
                            if (intersect.Rows.Count == 1 && intersect.Columns.Count == 1)
                            {
                                value2 = (object[,])(Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 }));
                                if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart || (belleRoObj.type == ObjType.Table && belleRoObj.exportFormula == true) || (belleRoObj.type == ObjType.Table && belleRoObj.getPermission() == ViewPermissionType.ReadOnly))
                                {
                                    // In the formula branches here, ShiftFormula and
                                    // ShiftFormulaArray get the object's full address
                                    // (rg.Address), not the intersection's address.
                                    value2[1, 1] = FormulaReferenceShifter.ShiftFormula(intersect.Formula.ToString(), 1 - belleRoObj.firstCol, 1 - belleRoObj.firstRow, belleRoObj.ws.Name, rg.Address);
                                }
                                else if (BELLERO.Client.Core.IsXLCVErr(intersect.Value2))
                                {
                                    value2[1, 1] = BELLERO.Client.Core.getXLCVErr(intersect.Value2);
                                }
                                else
                                    value2[1, 1] = intersect.Value2;
                            }
                            else
                            {
                                if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart || (belleRoObj.type == ObjType.Table && belleRoObj.exportFormula == true) || (belleRoObj.type == ObjType.Table && belleRoObj.getPermission() == ViewPermissionType.ReadOnly))
                                {
                                    value2 = FormulaReferenceShifter.ShiftFormulaArray((object[,])(intersect.Formula), 1 - belleRoObj.firstCol, 1 - belleRoObj.firstRow, rg.Address, belleRoObj.ws.Name);
                                }
                                else
                                {
                                    value2 = (object[,])(intersect.Value2);
                                    for (int i = 1; i <= (value2.GetLength(0)); i++)
                                    {
                                        for (int j = 1; j <= (value2.GetLength(1)); j++)
                                        {
                                            if (BELLERO.Client.Core.IsXLCVErr(value2[i, j]))
                                                value2[i, j] = BELLERO.Client.Core.getXLCVErr(value2[i, j]);
                                        }
                                    }
                                }
                            }
                            var hash = SerializeGrid(value2);
                            // Offsets are zero-based from the object's first cell. An intersection
                            // at column 5, row 8 in an object with firstCol 3 and firstRow 5 gives
                            // c=2, r=3.
                            int c = (int)(intersect.Column - belleRoObj.firstCol);
                            int r = (int)(intersect.Row - belleRoObj.firstRow);
                            // Same layout as the table delta: column, separator, row, separator,
                            // then the serialized grid.
                            var pos = new StringBuilder();
                            pos.Append(c);
                            pos.Append((char)0x1C);
                            pos.Append(r);
                            pos.Append((char)0x1C);
                            pos.Append(hash);
                            var delta = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pos.ToString()));
                            List<FileBlob> blobs = null;
                            lock (BELLERO.Client.Core.memoryDelta)
                            {
                                // If the lookup fails, the error is logged and the Add below runs
                                // on whatever blobs holds.
                                if (!BELLERO.Client.Core.memoryDelta.TryGetValue(belleRoObj.localId, out blobs))
                                    BELLERO.Client.Logger.Error(StringResources.GetResourceString(19431) + belleRoObj.localId);
                                belleRoObj.needUpdate = NeedUpdate.DELTA;
                            }
                            FileBlob fileBlob = new FileBlob(null, 0L, delta, FileType.DELTA_CELL);
                            blobs.Add(fileBlob);
                            belleRoObj.deltaCount += 1;

                            // For a whole-sheet object the range is cut to A1 through UsedRange,
                            // and the base row and column counts are recorded from it. ListObjects
                            // are not considered here, unlike in SyncSheetObjects.
                            if (RibbonCommands.IsWholeSheetRange(rg))
                            {
                                rg = belleRoObj.ws.get_Range(belleRoObj.ws.Cells[1, 1], belleRoObj.ws.UsedRange);
                                belleRoObj.baseRowCount = rg.Rows.Count;
                                belleRoObj.baseColumnCount = rg.Columns.Count;
                            }
                            // The whole object is re-read after each delta so its hash always
                            // reflects content already queued as deltas.
                            if (rg.Rows.Count == 1 && rg.Columns.Count == 1)
                            {
                                value2 = (object[,])(Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 }));
                                if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart || (belleRoObj.type == ObjType.Table && belleRoObj.exportFormula == true) || (belleRoObj.type == ObjType.Table && belleRoObj.getPermission() == ViewPermissionType.ReadOnly))
                                {
                                    value2[1, 1] = FormulaReferenceShifter.ShiftFormula(rg.Formula.ToString(), 1 - belleRoObj.firstCol, 1 - belleRoObj.firstRow, belleRoObj.ws.Name, rg.Address);
                                }
                                else if (BELLERO.Client.Core.IsXLCVErr(rg.Value2))
                                {
                                    value2[1, 1] = BELLERO.Client.Core.getXLCVErr(rg.Value2);
                                }
                                else
                                    value2[1, 1] = rg.Value2;
                            }
                            else
                            {
                                if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart || (belleRoObj.type == ObjType.Table && belleRoObj.exportFormula == true) || (belleRoObj.type == ObjType.Table && belleRoObj.getPermission() == ViewPermissionType.ReadOnly))
                                {
                                    value2 = FormulaReferenceShifter.ShiftFormulaArray((object[,])(rg.Formula), 1 - belleRoObj.firstCol, 1 - belleRoObj.firstRow, rg.Address, belleRoObj.ws.Name);
                                }
                                else
                                {
                                    value2 = (object[,])(rg.Value2);
                                    for (int i = 1; i <= value2.GetLength(0); i++)
                                    {
                                        for (int j = 1; j <= value2.GetLength(1); j++)
                                        {
                                            if (BELLERO.Client.Core.IsXLCVErr(value2[i, j]))
                                                value2[i, j] = BELLERO.Client.Core.getXLCVErr(value2[i, j]);
                                        }
                                    }
                                }
                            }
                            // The refreshed hash means the full snapshot stage and
                            // SyncSheetObjects find no change for edits already sent as deltas.
                            var fhash = BELLERO.Client.Common.CommonUtil.getMd5Hash(SerializeGrid(value2));
                            belleRoObj.hash = fhash;
                            if (belleRoObj.isAutomatic)
                            {
                                BELLERO.Client.Core.TriggerBackgroundThread();
                            }
                            if (intersect != null)
                                intersect.Dispose();
                        }
                    }
                    // The full snapshot stage runs when needUpdate is FULL or deltaCount has
                    // reached 10, except for non-table pictures, or whenever hasPendingUpdate is
                    // set. Example: a non-table object at deltaCount 9 that gets one more delta
                    // reaches 10 and is snapshotted in the same call.
                    if (((belleRoObj.type != ObjType.Picture || belleRoObj.is_table) && (belleRoObj.needUpdate == NeedUpdate.FULL || belleRoObj.deltaCount >= 10)) || belleRoObj.hasPendingUpdate)
                    {
                        if (RibbonCommands.IsWholeSheetRange(rg))
                        {
                            // Whole-sheet objects are cut to A1 through UsedRange before the read,
                            // as in the cell-delta stage.
                            rg = belleRoObj.ws.get_Range(belleRoObj.ws.Cells[1, 1], belleRoObj.ws.UsedRange);
                        }
                        object[,] value2;
                        if (rg.Rows.Count == 1 && rg.Columns.Count == 1)
                        {
                            value2 = (object[,])(Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 }));
                            if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart || (belleRoObj.type == ObjType.Table && belleRoObj.exportFormula == true) || (belleRoObj.type == ObjType.Table && belleRoObj.getPermission() == ViewPermissionType.ReadOnly))
                            {
                                value2[1, 1] = FormulaReferenceShifter.ShiftFormula(rg.Formula.ToString(), 1 - belleRoObj.firstCol, 1 - belleRoObj.firstRow, belleRoObj.ws.Name, rg.Address);
                            }
                            else if (BELLERO.Client.Core.IsXLCVErr(rg.Value2))
                            {
                                value2[1, 1] = BELLERO.Client.Core.getXLCVErr(rg.Value2);
                            }
                            else
                                value2[1, 1] = rg.Value2;
                        }
                        else
                        {
                            if (belleRoObj.type == ObjType.Picture || belleRoObj.type == ObjType.Chart || (belleRoObj.type == ObjType.Table && belleRoObj.exportFormula == true) || (belleRoObj.type == ObjType.Table && belleRoObj.getPermission() == ViewPermissionType.ReadOnly))
                            {
                                value2 = FormulaReferenceShifter.ShiftFormulaArray((object[,])(rg.Formula), 1 - belleRoObj.firstCol, 1 - belleRoObj.firstRow, rg.Address, belleRoObj.ws.Name);
                            }
                            else
                            {
                                value2 = (object[,])(rg.Value2);
                                for (int i = 1; i <= value2.GetLength(0); i++)
                                {
                                    for (int j = 1; j <= value2.GetLength(1); j++)
                                    {
                                        if (BELLERO.Client.Core.IsXLCVErr(value2[i, j]))
                                            value2[i, j] = BELLERO.Client.Core.getXLCVErr(value2[i, j]);
                                    }
                                }
                            }
                        }
                        // The base row and column counts are taken from the snapshot's dimensions.
                        belleRoObj.baseRowCount = value2.GetLength(0);
                        belleRoObj.baseColumnCount = value2.GetLength(1);


                        var json = SerializeGrid(value2);
                        string hash = BELLERO.Client.Common.CommonUtil.getMd5Hash(json); // Obj的Hash值
                        // A snapshot is queued only if the grid hash changed. Because deltaCount
                        // is set to 1 just below, the check inside the lock always picks DELTA, so
                        // needUpdate ends as DELTA for every object type here.
                        if (belleRoObj.hash != hash)
                        {
                            belleRoObj.deltaCount = 1;
                            belleRoObj.hash = hash;
                            List<FileBlob> blobs = null;
                            lock (BELLERO.Client.Core.memoryDelta)
                            {
                                if (!BELLERO.Client.Core.memoryDelta.TryGetValue(belleRoObj.localId, out blobs))
                                    BELLERO.Client.Logger.Error(StringResources.GetResourceString(19431) + belleRoObj.localId);
                                if (belleRoObj.type != ObjType.Picture)
                                {
                                    if (belleRoObj.deltaCount < 10)
                                        belleRoObj.needUpdate = NeedUpdate.DELTA;
                                    else
                                        belleRoObj.needUpdate = NeedUpdate.FULL;
                                }
                                else
                                    belleRoObj.needUpdate = NeedUpdate.DELTA;
                            }
                            // All previously queued blobs, including deltas, are replaced by one
                            // FULL blob: the Base64 of the UTF-8 serialized grid, with no position
                            // fields.
                            blobs.Clear();
                            var delta = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
                            FileBlob fileBlob = new FileBlob(null, 0L, delta, FileType.FULL);
                            blobs.Add(fileBlob);
                            if (belleRoObj.isAutomatic)
                            {
                                BELLERO.Client.Core.TriggerBackgroundThread();
                            }
                        }
                        // hasPendingUpdate is cleared whether or not the hash changed, so an
                        // unchanged grid also ends the pending state.
                        belleRoObj.hasPendingUpdate = false;
                    }
                    // Only the range object held in rg at this point is released.
                    if (rg != null)
                        rg.Dispose();
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged; objects after the failing one are not synced in this pass.
            BELLERO.Client.Logger.Error(StringResources.GetResourceString(48679), ex);
        }
    }
}
}
