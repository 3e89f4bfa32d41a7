/*
 * Moves tables between the synced worksheet and per-table staging sheets in Excel through
 * NetOffice, and fills returned tables with rows read from a pulled CSV file. ApplyPullResponse
 * cuts each staged table back to its recorded cell and overwrites its header, body and totals rows
 * from that table's CSV region. It then reapplies the auto-filter drop-down, sort and custom
 * filters, and can hash the sheet's contents into space.hash. RestoreTables goes the other way: it
 * records where each table sits on the source sheet, mirrors its settings and cells onto the
 * staging sheet, stages unknown tables on new worksheets, and deletes staging sheets whose entries
 * stay flagged toRemove. Both rely on each Table entry's row, col, rows, cols and Sheet fields
 * matching what is on the sheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using BELLERO.Client;

namespace SheetExport
{
    internal partial class BackgroundSync
    {
        /// <summary>
        /// Each entry in tables must have its table as ListObjects[1] on its own staging sheet,
        /// with row and col giving the top-left cell on space.ws it goes back to. On success the
        /// staging sheets are deleted and tables is emptied. Errors are logged rather than thrown,
        /// and the finally block always tries to restore the selection, alerts and animations. With
        /// refreshHash false the sheet hash and SyncSheetObjects are skipped.
        /// </summary>
        public static void ApplyPullResponse(BELLEROObj space, Dictionary<string, Table> tables, PullResponse response, bool refreshHash = true)
        {
            // Defaults for the finally block in case the try fails before the real values are
            // read: alerts are switched back on, and a failed reselect of the saved address is
            // caught and logged at debug level.
            bool displayAlerts = true;
            string selectedAddress = "";
            try
            {
                Core.DisableAllExcelAnimations();
                displayAlerts = Core.application.DisplayAlerts;
                // Alerts are off so that Delete on each staging sheet runs without Excel's
                // confirmation prompt; the earlier setting is put back in finally.
                Core.application.DisplayAlerts = false;
                Range range = null;
                Range range2 = null;
                space.ws.Activate();
                // The current selection's address is kept so that finally can select it again
                // after the whole sheet is selected on the next line.
                selectedAddress = ((Range)Core.application.Selection).Address;
                space.ws.Cells.Select();
                foreach (BELLERO.Client.Table table in tables.Values)
                {
                    // The staged table's whole range, header and totals included, is cut back to
                    // the cell at table.row, table.col on space.ws.
                    NetOffice.ExcelApi.Range range3 = table.Sheet.ListObjects[1].Range;
                    NetOffice.ExcelApi.Range destination = space.ws.Cells[table.row, table.col];
                    bool showAutoFilterDropDown = false;
                    // The drop-down state is read only outside Office 2007 and 2010 as flagged by
                    // Addin, so on those builds it stays false and is never written back.
                    if (!Addin.IsOffice2007 && !Addin.IsOffice2010)
                    {
                        showAutoFilterDropDown = table.Sheet.ListObjects[1].ShowAutoFilterDropDown;
                    }
                    range3.Cut(destination);
                    table.Sheet.Delete();
                    // After the cut the table lives on space.ws, so it is found through the cell
                    // at its recorded corner; the writes, sort and filters below all act on this
                    // object.
                    NetOffice.ExcelApi.ListObject listObject = space.ws.Cells[table.row, table.col].ListObject;
                    // The pull response's CSV file is read again for every table, and the region
                    // belonging to this table comes back as a grid indexed from 1, with one array
                    // row per sheet row.
                    var text = ReadTableRegion(CsvReader.Read(response.fileName), table);
                    // A one-row table has only its header row, so no body or totals block is
                    // written.
                    if (text.GetLength(0) == 1)
                    {
                        range = space.ws.Cells[table.row, table.col];
                        // The table's name is captured before its first cell is overwritten and is
                        // assigned back below when the table is a single cell.
                        var data = range.ListObject.Name;

                        // Formula is given a 2-D array with lower bounds of 1, the shape Excel
                        // uses for range values; every block written in this method is built the
                        // same way.
                        object[,] myd = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
                        myd[1, 1] = (string)text.GetValue(1, 1);
                        range.Formula = myd;
                        if (range != null)
                        {
                            range.Dispose();
                        }
                        // For a one-row table wider than one column, the rest of the row is
                        // written as a separate 1 × (C − 1) block that starts one cell right of
                        // the first.
                        if (text.GetLength(1) > 1)
                        {
                            range = space.ws.Cells[table.row, table.col + 1];
                            NetOffice.ExcelApi.Range range4 = space.ws.Cells[table.row, table.col + text.GetLength(1) - 1];
                            destination = space.ws.get_Range(range, range4);
                            object[,] value = (object[,])Array.CreateInstance(typeof(object), new[] { 1, text.GetLength(1) - 1 }, new[] { 1, 1 });
                            // Array.Copy walks a multi-dimensional array as one row-major run
                            // counted from its lower bound, so source index 2 is text[1, 2]. For
                            // example, with 4 columns it copies text[1, 2..4] into value[1, 1..3].
                            Array.Copy(text, 2, value, 1, text.GetLength(1) - 1);
                            if (range4 != null)
                            {
                                range4.Dispose();
                            }
                            if (range != null)
                            {
                                range.Dispose();
                            }
                            destination.Formula = value;
                        }
                        else
                        {
                            space.ws.Cells[table.row, table.col].ListObject.Name = data;
                        }
                    }
                    else
                    {
                        // The header row is the first text row, copied from index 1. It is written
                        // to row table.row across table.cols columns.
                        object[,] value2 = (object[,])Array.CreateInstance(typeof(object), new[] { 1, text.GetLength(1) }, new[] { 1, 1 });
                        Array.Copy(text, 1, value2, 1, text.GetLength(1));
                        space.ws.get_Range(space.ws.Cells[table.row, table.col], space.ws.Cells[table.row, table.col + table.cols - 1]).Formula = value2;
                        // With a totals row shown, the last text row is treated as the totals row
                        // and is written on its own after the body rows.
                        if (table != null && listObject.ShowTotals)
                        {
                            range = space.ws.Cells[table.row + 1, table.col];
                            // The body spans rows table.row + 1 to table.row + R − 2 for R text
                            // rows; for example, R = 5 covers the three rows between the header
                            // and the totals.
                            NetOffice.ExcelApi.Range range5 = space.ws.Cells[table.row + text.GetLength(0) - 2, table.col + text.GetLength(1) - 1];
                            range2 = space.ws.get_Range(range, range5);
                            if (range5 != null)
                            {
                                range5.Dispose();
                            }
                            if (range != null)
                            {
                                range.Dispose();
                            }
                            object[,] array = (object[,])Array.CreateInstance(typeof(object), new[] { text.GetLength(0) - 2, text.GetLength(1) }, new[] { 1, 1 });
                            // The body copy starts at index C + 1, the first cell of text row 2,
                            // and takes R·C − 2C cells. For example, R = 4 and C = 3 copies
                            // indices 4..9, which are text rows 2 and 3.
                            Array.Copy(text, text.GetLength(1) + 1, array, 1, text.GetLength(0) * text.GetLength(1) - 2 * text.GetLength(1));
                            range2.Formula = array;
                            if (range2 != null)
                            {
                                range2.Dispose();
                            }
                            // The totals row goes to sheet row table.row + R − 1, the last row of
                            // the table.
                            range = space.ws.Cells[table.row + text.GetLength(0) - 1, table.col];
                            range5 = space.ws.Cells[table.row + text.GetLength(0) - 1, table.col + text.GetLength(1) - 1];
                            range2 = space.ws.get_Range(range, range5);
                            if (range5 != null)
                            {
                                range5.Dispose();
                            }
                            if (range != null)
                            {
                                range.Dispose();
                            }
                            object[,] value3 = (object[,])Array.CreateInstance(typeof(object), new[] { 1, text.GetLength(1) }, new[] { 1, 1 });
                            // Start index R·C − C + 1 is the first cell of the last text row; with
                            // R = 4 and C = 3 that is index 10, so text[4, 1..3] is copied.
                            Array.Copy(text, text.GetLength(0) * text.GetLength(1) - text.GetLength(1) + 1, value3, 1, text.GetLength(1));
                            range2.Formula = value3;
                            if (range2 != null)
                            {
                                range2.Dispose();
                            }
                        }
                        else
                        {
                            // Without totals, every text row after the header is body: R − 1 rows
                            // taken from index C + 1 and written into rows table.row + 1 to
                            // table.row + table.rows − 1. For example, R = 3 and C = 4 copies
                            // indices 5..12.
                            object[,] value4 = (object[,])Array.CreateInstance(typeof(object), new[] { text.GetLength(0) - 1, text.GetLength(1) }, new[] { 1, 1 });
                            Array.Copy(text, text.GetLength(1) + 1, value4, 1, text.GetLength(0) * text.GetLength(1) - text.GetLength(1));
                            space.ws.get_Range(space.ws.Cells[table.row + 1, table.col], space.ws.Cells[table.row + table.rows - 1, table.col + table.cols - 1]).Formula = value4;
                        }
                    }
                    // The drop-down state saved before the cut is put back. If that fails it is
                    // logged and the table is still processed.
                    if (listObject.ShowHeaders)
                    {
                        if (listObject.ShowAutoFilter && !Addin.IsOffice2007 && !Addin.IsOffice2010)
                        {
                            try
                            {
                                listObject.ShowAutoFilterDropDown = showAutoFilterDropDown;
                            }
                            catch
                            {
                                Logger.Error(StringResources.GetResourceString(42235));
                            }
                        }
                    }
                    // Sort fields already on the table are reapplied so the new rows follow the
                    // table's sort order. A failed Apply is logged and the loop continues.
                    NetOffice.ExcelApi.Sort sort = listObject.Sort;
                    NetOffice.ExcelApi.SortFields sortFields = sort.SortFields;
                    if (sortFields.Count > 0)
                    {
                        try
                        {
                            sort.Apply();
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(StringResources.GetResourceString(48419), ex);
                        }
                    }
                    // Sort and SortFields are NetOffice COM wrappers and are disposed once used,
                    // as are most Range objects taken in this method.
                    if (sortFields != null)
                    {
                        sortFields.Dispose();
                    }
                    if (sort != null)
                    {
                        sort.Dispose();
                    }
                    // Saved custom filters are reapplied only when the table has filters, shows
                    // its drop-downs, and the Office build is neither 2007 nor 2010.
                    if (table.Filters.Count > 0 && !Addin.IsOffice2007 && !Addin.IsOffice2010)
                    {
                        if (listObject.ShowAutoFilterDropDown)
                        {
                            NetOffice.ExcelApi.AutoFilter autoFilter = listObject.AutoFilter;
                            NetOffice.ExcelApi.Range range5 = autoFilter.Range;
                            // When Criteria2 is set, the operator and both criteria are passed,
                            // unless Operator is the enum default, in which case only Criteria1 is
                            // used. When only Criteria1 is set, the same operator rule applies. A
                            // filter with neither criterion is skipped.
                            foreach (CustomFilter customFilter in table.Filters)
                            {
                                if (customFilter.Criteria2 != null)
                                {
                                    if (customFilter.Operator != default(XlAutoFilterOperator))
                                    {
                                        range5.AutoFilter(customFilter.Field, customFilter.Criteria1, customFilter.Operator, customFilter.Criteria2);
                                    }
                                    else
                                    {
                                        range5.AutoFilter(customFilter.Field, customFilter.Criteria1);
                                    }
                                }
                                else if (customFilter.Criteria1 != null)
                                {
                                    if (customFilter.Operator != default(XlAutoFilterOperator))
                                    {
                                        range5.AutoFilter(customFilter.Field, customFilter.Criteria1, customFilter.Operator);
                                    }
                                    else
                                    {
                                        range5.AutoFilter(customFilter.Field, customFilter.Criteria1);
                                    }
                                }
                            }
                            // ApplyFilter is called once, after every field's criteria have been
                            // set.
                            autoFilter.ApplyFilter();
                            if (range5 != null)
                            {
                                range5.Dispose();
                            }
                            if (autoFilter != null)
                            {
                                autoFilter.Dispose();
                            }
                        }
                    }
                }
                // Every staged table has now been moved back and its staging sheet deleted, so the
                // dictionary is emptied before chart references are renamed.
                tables.Clear();
                RenameChartReferences(space);
                if (refreshHash)
                {
                    // The hashed region starts at A1 and ends at the largest last row and last
                    // column found among UsedRange and every ListObject. For example, UsedRange
                    // B2:D10 plus a table ending at F12 gives A1:F12.
                    Range range3 = space.ws.Cells[1, 1];
                    range2 = space.ws.UsedRange;
                    int num = range2.Row + range2.Rows.Count - 1;
                    int num2 = range2.Column + range2.Columns.Count - 1;
                    foreach (ListObject listObject2 in space.ws.ListObjects)
                    {
                        ListObject listObject3 = listObject2;
                        if (num < listObject3.Range.Row + listObject3.Range.Rows.Count - 1)
                        {
                            num = listObject3.Range.Row + listObject3.Range.Rows.Count - 1;
                        }
                        if (num2 < listObject3.Range.Column + listObject3.Range.Columns.Count - 1)
                        {
                            num2 = listObject3.Range.Column + listObject3.Range.Columns.Count - 1;
                        }
                    }
                    range2 = space.ws.Cells[num, num2];
                    NetOffice.ExcelApi.Range range5 = space.ws.get_Range(range3, range2);
                    string serialized = "";
                    object[,] array2 = null;
                    NetOffice.ExcelApi.Range range6 = range5.Rows;
                    NetOffice.ExcelApi.Range range7 = range5.Columns;
                    // For a one-cell range, Value2 and Formula return a single value rather than
                    // an array, so it is wrapped into a 1×1 grid to match the multi-cell case.
                    if (range6.Count == 1 && range7.Count == 1)
                    {
                        array2 = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
                        // Error cell values are replaced through Core.getXLCVErr before hashing;
                        // exportFormula chooses formulas over computed values.
                        if (Core.IsXLCVErr(range5.Value2))
                        {
                            array2[1, 1] = Core.getXLCVErr(range5.Value2);
                        }
                        else if (space.exportFormula)
                        {
                            array2[1, 1] = range5.Formula;
                        }
                        else
                        {
                            array2[1, 1] = range5.Value2;
                        }
                    }
                    else
                    {
                        if (space.exportFormula)
                        {
                            array2 = (object[,])range5.Formula;
                        }
                        else
                        {
                            array2 = (object[,])range5.Value2;
                        }
                        // Every cell of the grid is checked, so error values anywhere in the
                        // region are converted the same way as in the one-cell case.
                        for (int i = 1; i <= array2.GetLength(0); i++)
                        {
                            for (int j = 1; j <= array2.GetLength(1); j++)
                            {
                                if (Core.IsXLCVErr(array2[i, j]))
                                {
                                    array2[i, j] = Core.getXLCVErr(array2[i, j]);
                                }
                            }
                        }
                    }
                    if (range7 != null)
                    {
                        range7.Dispose();
                    }
                    if (range6 != null)
                    {
                        range6.Dispose();
                    }
                    if (array2 != null)
                    {
                        // The grid is turned into one string, and that string's MD5 hash is stored
                        // on space as the sheet's current hash.
                        serialized = SerializeGrid(array2);
                    }
                    string hash = BELLERO.Client.Common.CommonUtil.getMd5Hash(serialized);
                    space.hash = hash;
                    if (refreshHash)
                    {
                        // SyncSheetObjects runs only after the new hash has been stored.
                        SyncSheetObjects();
                    }
                }
                Logger.Info(StringResources.GetResourceString(50082));
            }
            catch (Exception ex2)
            {
                Logger.Error(StringResources.GetResourceString(50131), ex2);
            }
            finally
            {
                // Reselecting the saved address is tried on its own, so a failure there, logged at
                // debug level, still lets alerts and animations be restored.
                try
                {
                    space.ws.Range(selectedAddress).Select();
                }
                catch (Exception exception)
                {
                    Logger.Debug(StringResources.GetResourceString(50206), exception);
                }
                Core.application.DisplayAlerts = displayAlerts;
                Core.EnableAllExcelAnimations();
            }
        }

        /// <summary>
        /// Copies the current layout of sourceSheet's tables onto the staging sheets held in
        /// tables. Known tables are updated in place, unknown ones are cut to a new worksheet and
        /// added, and entries still flagged toRemove afterwards are deleted. A null tables returns
        /// at once; any exception is logged and thrown again to the caller.
        /// </summary>
        public static void RestoreTables(BELLEROObj space, NetOffice.ExcelApi.Worksheet sourceSheet, Dictionary<string, BELLERO.Client.Table> tables)
        {
            try
            {
                if (tables == null)
                {
                    return;
                }
                else
                {
                    // The ListObjects are copied into a list first, because tables cut to a new
                    // sheet in the else branch leave sourceSheet while the loop is still running.
                    using (IEnumerator<ListObject> enumerator = sourceSheet.ListObjects.ToList<ListObject>().GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            NetOffice.ExcelApi.ListObject listObject = enumerator.Current;
                            // tables is looked up by the name of the table on the source sheet.
                            if (tables.ContainsKey(listObject.Name))
                            {
                                BELLERO.Client.Table table;
                                if (tables.TryGetValue(listObject.Name, out table))
                                {
                                    // The stored position and size are refreshed from the sheet,
                                    // and toRemove is cleared so that the cleanup pass below keeps
                                    // this entry.
                                    table.row = listObject.Range.Row;
                                    table.col = listObject.Range.Column;
                                    table.rows = listObject.Range.Rows.Count;
                                    table.cols = listObject.Range.Columns.Count;
                                    table.toRemove = false;
                                    // The staging table is found by localName on the entry's own
                                    // sheet. It receives the sheet table's header, drop-down,
                                    // stripe, first and last column, and totals settings.
                                    NetOffice.ExcelApi.ListObject listObject2 = table.Sheet.ListObjects[table.localName];
                                    listObject2.ShowHeaders = listObject.ShowHeaders;
                                    if (listObject.ShowHeaders)
                                    {
                                        if (listObject.ShowAutoFilter && !Addin.IsOffice2007 && !Addin.IsOffice2010)
                                        {
                                            try
                                            {
                                                listObject2.ShowAutoFilterDropDown = listObject.ShowAutoFilterDropDown;
                                            }
                                            catch
                                            {
                                                Logger.Error(StringResources.GetResourceString(42235));
                                            }
                                        }
                                    }
                                    listObject2.ShowTableStyleColumnStripes = listObject.ShowTableStyleColumnStripes;
                                    listObject2.ShowTableStyleFirstColumn = listObject.ShowTableStyleFirstColumn;
                                    listObject2.ShowTableStyleLastColumn = listObject.ShowTableStyleLastColumn;
                                    listObject2.ShowTableStyleRowStripes = listObject.ShowTableStyleRowStripes;
                                    listObject2.ShowTotals = listObject.ShowTotals;
                                    // The table style is copied only when its name contains one of
                                    // three resource strings; otherwise the staging table keeps
                                    // its own style.
                                    if (((NetOffice.ExcelApi.TableStyle)listObject.TableStyle).Name.Contains(StringResources.GetResourceString(42314)) || ((NetOffice.ExcelApi.TableStyle)listObject.TableStyle).Name.Contains(StringResources.GetResourceString(42347)) || ((NetOffice.ExcelApi.TableStyle)listObject.TableStyle).Name.Contains(StringResources.GetResourceString(42376)))
                                    {
                                        listObject2.TableStyle = listObject.TableStyle;
                                    }
                                    // The staging table is moved to A1 and resized to rows × cols,
                                    // one row shorter when totals are shown; for example, rows = 6
                                    // and cols = 3 with totals resizes it to A1:C5.
                                    listObject2.Range.Cut(table.Sheet.Cells[1, 1]);
                                    listObject2.Resize(table.Sheet.get_Range(table.Sheet.Cells[1, 1], table.Sheet.Cells[table.rows - ((!listObject2.ShowTotals) ? 0 : 1), table.cols]));
                                    // Cells are copied with Range.Copy, which carries formulas and
                                    // formats. A one-row table copies its first cell and then the
                                    // remaining header cells from column 2. A one-cell table gets
                                    // its name set back after the copy.
                                    if (listObject.Range.Rows.Count == 1)
                                    {
                                        NetOffice.ExcelApi.Range source = sourceSheet.Cells[listObject.Range.Row, listObject.Range.Column];
                                        NetOffice.ExcelApi.Range destination = table.Sheet.Cells[1, 1];
                                        string name = destination.ListObject.Name;
                                        source.Copy(destination);
                                        if (listObject.Range.Columns.Count > 1)
                                        {
                                            NetOffice.ExcelApi.Range source2 = sourceSheet.get_Range(sourceSheet.Cells[listObject.Range.Row, listObject.Range.Column + 1], sourceSheet.Cells[listObject.Range.Row, listObject.Range.Column + listObject.Range.Columns.Count - 1]);
                                            NetOffice.ExcelApi.Range destination2 = table.Sheet.Cells[1, 2];
                                            source2.Copy(destination2);
                                        }
                                        else
                                        {
                                            destination.ListObject.Name = name;
                                        }
                                    }
                                    else
                                    {
                                        // For taller tables, the header row goes to row 1 and the
                                        // body from row 2 down. With totals shown, the body stops
                                        // one row early and the source's last row goes to row
                                        // rows.Count; for example, 6 rows gives body rows 2..5 and
                                        // totals in row 6.
                                        NetOffice.ExcelApi.Range range3 = sourceSheet.get_Range(sourceSheet.Cells[listObject.Range.Row, listObject.Range.Column], sourceSheet.Cells[listObject.Range.Row, listObject.Range.Column + listObject.Range.Columns.Count - 1]);
                                        NetOffice.ExcelApi.Range destination3 = table.Sheet.Cells[1, 1];
                                        range3.Copy(destination3);
                                        if (!listObject2.ShowTotals)
                                        {
                                            NetOffice.ExcelApi.Range range4 = sourceSheet.get_Range(sourceSheet.Cells[listObject.Range.Row + 1, listObject.Range.Column], sourceSheet.Cells[listObject.Range.Row + listObject.Range.Rows.Count - 1, listObject.Range.Column + listObject.Range.Columns.Count - 1]);
                                            NetOffice.ExcelApi.Range destination4 = table.Sheet.Cells[2, 1];
                                            range4.Copy(destination4);
                                        }
                                        else
                                        {
                                            NetOffice.ExcelApi.Range range5 = sourceSheet.get_Range(sourceSheet.Cells[listObject.Range.Row + 1, listObject.Range.Column], sourceSheet.Cells[listObject.Range.Row + listObject.Range.Rows.Count - 2, listObject.Range.Column + listObject.Range.Columns.Count - 1]);
                                            NetOffice.ExcelApi.Range destination5 = table.Sheet.Cells[2, 1];
                                            range5.Copy(destination5);
                                            NetOffice.ExcelApi.Range range6 = sourceSheet.get_Range(sourceSheet.Cells[listObject.Range.Row + listObject.Range.Rows.Count - 1, listObject.Range.Column], sourceSheet.Cells[listObject.Range.Row + listObject.Range.Rows.Count - 1, listObject.Range.Column + listObject.Range.Columns.Count - 1]);
                                            NetOffice.ExcelApi.Range destination6 = table.Sheet.Cells[listObject.Range.Rows.Count, 1];
                                            range6.Copy(destination6);
                                        }
                                    }
                                }
                                else
                                {
                                    Logger.Error(StringResources.GetResourceString(42407) + listObject.Name);
                                }
                            }
                            else
                            {
                                // A table with no entry gets a new worksheet in the workbook of
                                // space.ws. Its name, position and size are read before the cut,
                                // because afterwards the table sits on the new sheet.
                                NetOffice.ExcelApi.Worksheet worksheet = (NetOffice.ExcelApi.Worksheet)((NetOffice.ExcelApi.Workbook)space.ws.Parent).Worksheets.Add();
                                string name2 = listObject.Name;
                                int row = listObject.Range.Row;
                                int column = listObject.Range.Column;
                                int rows = listObject.Range.Rows.Count;
                                int columns = listObject.Range.Columns.Count;
                                bool showAutoFilterDropDown = false;
                                if (!Addin.IsOffice2007 && !Addin.IsOffice2010)
                                {
                                    showAutoFilterDropDown = listObject.ShowAutoFilterDropDown;
                                }
                                // After the cut, the table is the first ListObject on the new
                                // sheet. The name it has there becomes the entry's local name,
                                // paired with its earlier name name2.
                                listObject.Range.Cut(worksheet.Cells[1, 1]);
                                NetOffice.ExcelApi.ListObject listObject4 = worksheet.ListObjects[1];
                                string name3 = listObject4.Name;
                                if (listObject4.ShowHeaders && listObject4.ShowAutoFilter && !Addin.IsOffice2007 && !Addin.IsOffice2010)
                                {
                                    try
                                    {
                                        listObject4.ShowAutoFilterDropDown = showAutoFilterDropDown;
                                    }
                                    catch
                                    {
                                        Logger.Error(StringResources.GetResourceString(42235));
                                    }
                                }
                                // The new entry is keyed by originalName, and any tablesName entry
                                // already using the new local name is replaced.
                                BELLERO.Client.Table table2 = new BELLERO.Client.Table(name3, name2, row, column, rows, columns, worksheet, null, false);
                                tables.Add(table2.originalName, table2);
                                if (space.tablesName.ContainsKey(name3))
                                {
                                    space.tablesName.Remove(name3);
                                }
                                space.tablesName.Add(name3, new TableName(name3, name2));
                            }
                        }
                    }
                    // Cleanup walks a copy of the values so that entries can be removed while
                    // looping. Each entry still flagged toRemove loses its staging sheet, its
                    // tables entry and its tablesName entry, both removed by localName.
                    using (List<BELLERO.Client.Table>.Enumerator enumerator2 = tables.Values.ToList<BELLERO.Client.Table>().GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            BELLERO.Client.Table table3 = enumerator2.Current;
                            if (table3.toRemove)
                            {
                                table3.Sheet.Delete();
                                tables.Remove(table3.localName);
                                space.tablesName.Remove(table3.localName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then thrown again, so callers see the failure.
                Logger.Error(StringResources.GetResourceString(50221), ex);
                throw ex;
            }
        }
    }
}
