/*
 * Writes a grid read from a CSV file back into an Excel worksheet object through NetOffice, then
 * stores a hash of what the sheet now holds. ExportSheet picks one of three layouts: a plain range
 * (the whole sheet from A1, or a block at firstRow/firstCol), a whole-sheet table, or a table at
 * an interval. For tables it saves the filters, writes the cells, trims or resizes the table, then
 * puts sort, filters and style back. Every successful path reads the written formulas back, hashes
 * them into obj.hash, can call SyncSheetObjects, and refreshes all pivot tables in the workbook,
 * while the outer finally restores animations and Error.eventMask.
 */
namespace SheetExport
{
    using BELLERO.Client;
    using BELLERO.Client.Common;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    internal partial class BackgroundSync
    {
        /// <summary>
        /// Returns 0 for a chart partial, on success, or when an exception escapes the inner
        /// handler and reaches the outer catch. Returns -3 when pullResponse has no file name and
        /// -1 when the inner body throws. rowDeleted skips clearing of the previous area and, for
        /// tables without headers, moves the write up one row, but finding the matching table
        /// resets it to false. isForInterval decides whether SyncSheetObjects runs after writing.
        /// disableExcelAnimations brackets the work with Core.DisableAllExcelAnimations and
        /// Core.EnableAllExcelAnimations.
        /// </summary>
        private static int ExportSheet(BELLEROObj obj, PullResponse pullResponse, bool rowAdded, bool rowDeleted, Dictionary<string, Table> circualReferenceTableFormula, bool isForInterval = true, bool disableExcelAnimations = true)
        {
            // The outer try exists for its finally. It resets Error.eventMask and re-enables
            // animations on every exit, including the early returns made inside the inner block.
            try
            {
                // target is declared out here so the inner finally can dispose whichever range it
                // last pointed to, whatever branch assigned it.
                NetOffice.ExcelApi.Range target = null;
                // selection holds the application's selection from before the export, so the inner
                // finally can call back into it once the cells have been rewritten.
                object selection = null;
                // cells is the sheet-wide Cells collection and serves as the 1-based cell[row,
                // column] indexer for every corner range built below. The inner finally disposes
                // it.
                NetOffice.ExcelApi.Range cells = null;
                try
                {
                    // Chart partials are not written here. Because this return passes through the
                    // outer finally, EnableAllExcelAnimations still runs when
                    // disableExcelAnimations is true, even though the disable call below was never
                    // reached.
                    if (obj.partialType == PartialType.CHART)
                    {
                        return 0;
                    }
                    cells = (obj.ws as NetOffice.ExcelApi._Worksheet).Cells;
                    if (disableExcelAnimations)
                    {
                        // The disable step runs only after the chart check. The matching enable
                        // step is in the outer finally, so it runs even when an exception is
                        // thrown.
                        Core.DisableAllExcelAnimations();
                    }
                    try
                    {
                        // Reading the selection can throw, for example when Excel is in a state
                        // that refuses the call. The failure is only logged at debug level,
                        // selection stays null, and the restore calls in the finally are then
                        // skipped.
                        selection = ((NetOffice.ExcelApi._Application)Core.application).Selection;
                    }
                    catch (Exception exception)
                    {
                        Logger.Debug(StringResources.GetResourceString(48244), exception);
                    }
                    Logger.Info(StringResources.GetResourceString(48313) + obj.id + StringResources.GetResourceString(10487) + obj.type);
                    // An empty or missing file name means there is nothing to read. The method
                    // returns -3, and both finally blocks still run on the way out.
                    if ((pullResponse.fileName == null) || (pullResponse.fileName == ""))
                    {
                        Logger.Error(StringResources.GetResourceString(48362));
                        return -3;
                    }
                    // The used range's row and column counts are read first. The child Rows and
                    // Columns wrappers are then released before the used range they came from, so
                    // each COM wrapper is disposed after any wrapper derived from it.
                    NetOffice.ExcelApi.Range usedRange = (obj.ws as NetOffice.ExcelApi._Worksheet).UsedRange;
                    NetOffice.ExcelApi.Range usedRows = usedRange.Rows;
                    NetOffice.ExcelApi.Range columns = usedRange.Columns;
                    int usedRowCount = usedRange.Rows.Count;
                    int usedColumnCount = usedRange.Columns.Count;
                    if (columns != null)
                    {
                        columns.Dispose();
                    }
                    if (usedRows != null)
                    {
                        usedRows.Dispose();
                    }
                    if (usedRange != null)
                    {
                        usedRange.Dispose();
                    }
                    // The plain-range path. The object is written as bare cells with no table
                    // handling, either across the whole sheet or at the object's own top-left
                    // cell.
                    if (!obj.is_table)
                    {
                        if (pullResponse.fileName != null)
                        {
                            if (pullResponse.fileName != "")
                            {
                                // CsvReader.Read returns the pulled grid as object[,].
                                // GetLength(0) is its row count and GetLength(1) its column count,
                                // and these two sizes define every target range below.
                                object[,] values = CsvReader.Read(pullResponse.fileName);
                                // The grid and the circular-reference table map go to
                                // ClearTableCells before any range is computed or written.
                                ClearTableCells(values, circualReferenceTableFormula);
                                // A full-sheet export anchors the grid at A1. Any other partial
                                // type takes the else branch and anchors at firstRow/firstCol.
                                if (obj.partialType == PartialType.FULL_SHEET)
                                {
                                    NetOffice.ExcelApi.ListObjects objects = (obj.ws as NetOffice.ExcelApi._Worksheet).ListObjects;
                                    // Before a full-sheet overwrite, every table's filter is
                                    // cleared with ShowAllData and the sheet-level AutoFilterMode
                                    // is switched off. This makes rows hidden by a filter visible
                                    // again while the grid is written.
                                    if ((obj.ws as NetOffice.ExcelApi._Worksheet).AutoFilterMode || (objects.Count > 0))
                                    {
                                        if (objects.Count > 0)
                                        {
                                            // List objects are indexed from Count down to 1. Each
                                            // wrapper is disposed inside the loop, so no COM
                                            // reference to a table outlives its own iteration.
                                            for (int i = objects.Count; i > 0; i--)
                                            {
                                                NetOffice.ExcelApi.ListObject listObject = objects[(object)i];
                                                NetOffice.ExcelApi.AutoFilter filter = listObject.AutoFilter;
                                                if (filter != null)
                                                {
                                                    filter.ShowAllData();
                                                    filter.Dispose();
                                                }
                                                if (listObject != null)
                                                {
                                                    listObject.Dispose();
                                                }
                                            }
                                        }
                                        if ((obj.ws as NetOffice.ExcelApi._Worksheet).AutoFilterMode)
                                        {
                                            (obj.ws as NetOffice.ExcelApi._Worksheet).AutoFilterMode = false;
                                        }
                                    }
                                    if (objects != null)
                                    {
                                        objects.Dispose();
                                    }
                                    // The target spans A1 to the cell at the grid's size. For
                                    // example, a 10×4 grid gives A1:D10. range (A1) is kept alive
                                    // because the clearing step below reuses it as a corner.
                                    NetOffice.ExcelApi.Range range = cells[(object)1, (object)1];
                                    NetOffice.ExcelApi.Range from = cells[(object)values.GetLength(0), (object)values.GetLength(1)];
                                    target = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)range, (object)from);
                                    if (from != null)
                                    {
                                        from.Dispose();
                                    }
                                    // The area written last time, A1 to (baseRowCount,
                                    // baseColumnCount), is cleared before the new grid goes in.
                                    // This stops leftovers from a larger earlier export from
                                    // staying on the sheet. For example, a previous 20×5 export
                                    // followed by a 10×4 one clears A1:E20, so rows 11–20 and
                                    // column E do not keep stale values. The step is skipped when
                                    // rowDeleted is set or when no earlier size has been recorded
                                    // (either count is zero).
                                    if (!rowDeleted && (obj.baseRowCount != 0) && (obj.baseColumnCount != 0))
                                    {
                                        from = cells[(object)obj.baseRowCount, (object)obj.baseColumnCount];
                                        NetOffice.ExcelApi.Range previousArea = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)range, (object)from);
                                        previousArea.ClearContents();
                                        if (from != null)
                                        {
                                            from.Dispose();
                                        }
                                        if (previousArea != null)
                                        {
                                            previousArea.Dispose();
                                        }
                                    }
                                    if (range != null)
                                    {
                                        range.Dispose();
                                    }
                                    // Writing through Formula stores formulas as formulas and
                                    // plain text as values. The grid is then read back so the hash
                                    // covers what Excel actually holds, not the raw CSV text.
                                    target.Formula = values;
                                    object[,] written = (object[,])target.Formula;
                                    obj.hash = CommonUtil.getMd5Hash(SerializeGrid(written));
                                    // SyncSheetObjects runs only when the caller asks for it
                                    // through isForInterval. Callers that pass false must sync on
                                    // their own.
                                    if (isForInterval)
                                    {
                                        SyncSheetObjects();
                                    }
                                }
                                else
                                {
                                    // The block is placed with its top-left at (firstRow,
                                    // firstCol). For example, firstRow 5 and firstCol 3 with a 4×2
                                    // grid gives rows 5–8 and columns 3–4, which is C5:D8.
                                    NetOffice.ExcelApi.Range first = cells[(object)obj.firstRow, (object)obj.firstCol];
                                    NetOffice.ExcelApi.Range last = cells[(object)((obj.firstRow + values.GetLength(0)) - 1), (object)((obj.firstCol + values.GetLength(1)) - 1)];
                                    target = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)first, (object)last);
                                    if (first != null)
                                    {
                                        first.Dispose();
                                    }
                                    if (last != null)
                                    {
                                        last.Dispose();
                                    }
                                    // Unless rowDeleted is set, the object's current range from
                                    // obj.GetRange is emptied first. This removes cells the new
                                    // grid may no longer cover.
                                    if (!rowDeleted)
                                    {
                                        NetOffice.ExcelApi.Range objectRange = obj.GetRange();
                                        NetOffice.ExcelApi.Range objectCells = objectRange.Cells;
                                        if (objectCells != null)
                                        {
                                            objectCells.ClearContents();
                                            objectCells.Dispose();
                                        }
                                        if (objectRange != null)
                                        {
                                            objectRange.Dispose();
                                        }
                                    }
                                    // The offsets passed are the distance of the block's top-left
                                    // from A1. For C5 that is 2 columns and 4 rows. The target
                                    // address and sheet name are passed along with them. The
                                    // result is written, then read back for hashing, as in the
                                    // full-sheet branch.
                                    object[,] shifted = FormulaReferenceShifter.ShiftFormulaArray(values, obj.firstCol - 1, obj.firstRow - 1, target.Address, (obj.ws as NetOffice.ExcelApi._Worksheet).Name);
                                    target.Formula = shifted;
                                    shifted = (object[,])target.Formula;
                                    string str = CommonUtil.getMd5Hash(SerializeGrid(shifted));
                                    obj.hash = str;
                                    if (isForInterval)
                                    {
                                        SyncSheetObjects();
                                    }
                                }
                                // The grid size is stored as the new base. The next full-sheet
                                // export clears this many rows and columns from A1 before writing.
                                obj.baseRowCount = values.GetLength(0);
                                obj.baseColumnCount = values.GetLength(1);
                            }
                        }
                    }
                    else if (obj.is_table && (obj.partialType == PartialType.FULL_SHEET))
                    {
                        // list collects each filter's field, criteria and operator before the
                        // table is rewritten, so the filters can be re-applied afterwards.
                        List<CustomFilter> list = new List<CustomFilter>();
                        NetOffice.ExcelApi.ListObject hidingTable = null;
                        // Each table on the sheet is checked. The one whose address contains the
                        // text from resource 42016 becomes hidingTable. While no match has been
                        // found, each non-matching table and its range are disposed in the loop.
                        NetOffice.ExcelApi.ListObjects tables = (obj.ws as NetOffice.ExcelApi._Worksheet).ListObjects;
                        if (tables.Count > 0)
                        {
                            NetOffice.ExcelApi.Range tableRange = null;
                            using (IEnumerator<NetOffice.ExcelApi.ListObject> enumerator = tables.GetEnumerator())
                            {
                                while (enumerator.MoveNext())
                                {
                                    NetOffice.ExcelApi.ListObject current = enumerator.Current;
                                    tableRange = current.Range;
                                    if (tableRange.Address.Contains(StringResources.GetResourceString(42016)))
                                    {
                                        hidingTable = current;
                                        // Once the matching table exists, rowDeleted is cleared.
                                        // In the headerless write below, this places the grid
                                        // starting at row 2.
                                        rowDeleted = false;
                                        // On Excel 2007 (Core.is2007), a hidden header row on the
                                        // matched table is switched back on before the write.
                                        if (Core.is2007 && !current.ShowHeaders)
                                        {
                                            current.ShowHeaders = true;
                                        }
                                    }
                                    if (hidingTable == null)
                                    {
                                        if (tableRange != null)
                                        {
                                            tableRange.Dispose();
                                        }
                                        if (current != null)
                                        {
                                            current.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                        // The filters of the matched table are saved only on Excel 2007. Each
                        // Filter index i becomes the field number, so filter 3 is re-applied to
                        // column 3 later.
                        if ((obj.partialType == PartialType.FULL_SHEET) && ((hidingTable != null) && Core.is2007))
                        {
                            if (hidingTable.AutoFilter != null)
                            {
                                NetOffice.ExcelApi.AutoFilter filter = hidingTable.AutoFilter;
                                NetOffice.ExcelApi.Filters filters = filter.Filters;
                                for (int i = 1; i <= filters.Count; i++)
                                {
                                    CustomFilter item = new CustomFilter();
                                    NetOffice.ExcelApi.Filter currentFilter = null;
                                    try
                                    {
                                        item.Field = i;
                                        currentFilter = filters[i];
                                        item.Criteria1 = currentFilter.Criteria1;
                                        item.Operator = currentFilter.Operator;
                                        // Criteria2 is read in its own try because the read can
                                        // throw. When it does, the saved filter keeps a null
                                        // Criteria2 and is later re-applied with Criteria1 only.
                                        try
                                        {
                                            item.Criteria2 = currentFilter.Criteria2;
                                        }
                                        catch
                                        {
                                            item.Criteria2 = null;
                                        }
                                        list.Add(item);
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        if (currentFilter != null)
                                        {
                                            currentFilter.Dispose();
                                        }
                                    }
                                }
                                if (filters != null)
                                {
                                    filters.Dispose();
                                }
                                if (filter != null)
                                {
                                    // ShowAllData runs only after every filter has been recorded,
                                    // so all rows are visible while the grid is written.
                                    filter.ShowAllData();
                                    filter.Dispose();
                                }
                            }
                        }
                        int rowCount = 0;
                        int columnCount = 0;
                        // The CSV is read again here, and its size becomes rowCount and
                        // columnCount for this branch.
                        object[,] values = CsvReader.Read(pullResponse.fileName);
                        rowCount = values.GetLength(0);
                        columnCount = values.GetLength(1);
                        // Every other table that overlaps A1 to (rowCount, columnCount) is
                        // deleted. For example, with a 10×4 grid, a table at C8:F12 overlaps
                        // A1:D10 and is removed, while one at H1:J5 is kept. The table matched
                        // above is skipped by the same address test.
                        using (IEnumerator<NetOffice.ExcelApi.ListObject> enumerator2 = tables.GetEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                NetOffice.ExcelApi.ListObject current = enumerator2.Current;
                                NetOffice.ExcelApi.Range currentRange = current.Range;
                                if (!currentRange.Address.Contains(StringResources.GetResourceString(42016)))
                                {
                                    NetOffice.ExcelApi.Application application = (obj.ws as NetOffice.ExcelApi._Worksheet).Application;
                                    NetOffice.ExcelApi.Range upperLeft = cells[(object)1, (object)1];
                                    NetOffice.ExcelApi.Range lowerRight = cells[(object)rowCount, (object)columnCount];
                                    NetOffice.ExcelApi.Range pulledArea = (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)upperLeft, (object)lowerRight);
                                    // Intersect gives null when the two ranges do not meet, and
                                    // that null is the test for whether the table is deleted.
                                    NetOffice.ExcelApi.Range intersection = ((NetOffice.ExcelApi._Application)application).Intersect(currentRange, pulledArea);
                                    if (intersection != null)
                                    {
                                        current.Delete();
                                    }
                                    if (intersection != null)
                                    {
                                        intersection.Dispose();
                                    }
                                    if (pulledArea != null)
                                    {
                                        pulledArea.Dispose();
                                    }
                                    if (lowerRight != null)
                                    {
                                        lowerRight.Dispose();
                                    }
                                    if (upperLeft != null)
                                    {
                                        upperLeft.Dispose();
                                    }
                                    if (application != null)
                                    {
                                        application.Dispose();
                                    }
                                }
                                if (currentRange != null)
                                {
                                    currentRange.Dispose();
                                }
                                if (current != null)
                                {
                                    current.Dispose();
                                }
                            }
                        }
                        // With headers, the first CSV row goes to row 1 and the rest to rows 2
                        // through rowCount, written as two separate blocks. All of A1 to
                        // (rowCount, columnCount) is then read back for the hash.
                        if (obj.has_headers)
                        {
                            NetOffice.ExcelApi.Range upperLeft = cells[(object)1, (object)1];
                            NetOffice.ExcelApi.Range lowerRight = cells[(object)1, (object)columnCount];
                            target = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)upperLeft, (object)lowerRight);
                            if (lowerRight != null)
                            {
                                lowerRight.Dispose();
                            }
                            if (upperLeft != null)
                            {
                                upperLeft.Dispose();
                            }
                            object[,] destinationArray = new object[1, columnCount];
                            // Array.Copy treats both arrays as flat row-major sequences. Source
                            // index 1 is the grid's first element, in line with the 1-based
                            // values[1, 1] used later in this method. With columnCount 3, elements
                            // 1–3 (the first CSV row) fill the 1×3 header array.
                            Array.Copy(values, 1, destinationArray, 0, columnCount);
                            target.Formula = destinationArray;
                            if (target != null)
                            {
                                target.Dispose();
                            }
                            upperLeft = cells[(object)2, (object)1];
                            lowerRight = cells[(object)rowCount, (object)columnCount];
                            target = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)upperLeft, (object)lowerRight);
                            if (lowerRight != null)
                            {
                                lowerRight.Dispose();
                            }
                            if (upperLeft != null)
                            {
                                upperLeft.Dispose();
                            }
                            // The body array holds every row except the header. For example, with
                            // rowCount 4 and columnCount 3, copying starts at flat index 4, just
                            // past the three header elements, and moves (4−1)×3 = 9 elements into
                            // a 3×3 array.
                            object[,] bodyArray = new object[rowCount - 1, columnCount];
                            Array.Copy(values, columnCount + 1, bodyArray, 0, (rowCount - 1) * columnCount);
                            target.Formula = bodyArray;
                            upperLeft = cells[(object)1, (object)1];
                            lowerRight = cells[(object)rowCount, (object)columnCount];
                            target = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)upperLeft, (object)lowerRight);
                            if (lowerRight != null)
                            {
                                lowerRight.Dispose();
                            }
                            if (upperLeft != null)
                            {
                                upperLeft.Dispose();
                            }
                            values = (object[,])target.Formula;
                            string s = CommonUtil.getMd5Hash(SerializeGrid(values));
                            obj.hash = s;
                            if (isForInterval)
                            {
                                SyncSheetObjects();
                            }
                            // obj.rows and obj.cols keep the pulled size. The interval branch uses
                            // them to rebuild a table when none is found at the object's corner.
                            obj.rows = rowCount;
                            obj.cols = columnCount;
                        }
                        else
                        {
                            // Without headers, the grid starts at row 2, leaving row 1 for the
                            // table's header. When rowDeleted is still true, it starts at row 1
                            // instead. For example, rowCount 10 and columnCount 4 give A2:D11, or
                            // A1:D10 with rowDeleted.
                            NetOffice.ExcelApi.Range upperLeft = cells[(object)(1 + (rowDeleted ? 0 : 1)), (object)1];
                            NetOffice.ExcelApi.Range lowerRight = cells[(object)(rowCount + (rowDeleted ? 0 : 1)), (object)columnCount];
                            target = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)upperLeft, (object)lowerRight);
                            if (lowerRight != null)
                            {
                                lowerRight.Dispose();
                            }
                            if (upperLeft != null)
                            {
                                upperLeft.Dispose();
                            }
                            target.Formula = values;
                            values = (object[,])target.Formula;
                            string str3 = CommonUtil.getMd5Hash(SerializeGrid(values));
                            obj.hash = str3;
                            if (isForInterval)
                            {
                                SyncSheetObjects();
                            }
                            obj.rows = rowCount;
                            obj.cols = columnCount;
                        }
                        // When the matched table is larger than the pulled grid, its extra columns
                        // and rows are removed so its size follows the data.
                        if ((obj.partialType == PartialType.FULL_SHEET) && (hidingTable != null))
                        {
                            NetOffice.ExcelApi.Range tableRange = hidingTable.Range;
                            NetOffice.ExcelApi.Range tableRows = tableRange.Rows;
                            NetOffice.ExcelApi.Range tableColumns = tableRange.Columns;
                            if (tableColumns.Count > columnCount)
                            {
                                // Surplus columns are removed from the right-hand end inward. For
                                // example, a 6-column table with a 4-column grid loses column 6
                                // and then column 5. Before each ListColumn is deleted, one column
                                // of cells just to its right, spanning the column's rows, is
                                // inserted with a shift to the right.
                                for (int i = tableColumns.Count; i > columnCount; i--)
                                {
                                    NetOffice.ExcelApi.ListColumns listColumns = hidingTable.ListColumns;
                                    NetOffice.ExcelApi.ListColumn column = listColumns[(object)i];
                                    NetOffice.ExcelApi.Range columnRange = column.Range;
                                    if (column != null)
                                    {
                                        NetOffice.ExcelApi.Range upperLeft = cells[(object)columnRange.Row, (object)(columnRange.Column + 1)];
                                        NetOffice.ExcelApi.Range lowerRight = cells[(object)columnRange.Rows.Count, (object)(columnRange.Column + 1)];
                                        NetOffice.ExcelApi.Range shiftArea = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)upperLeft, (object)lowerRight);
                                        shiftArea.Insert((object)NetOffice.ExcelApi.Enums.XlInsertShiftDirection.xlShiftToRight);
                                        column.Delete();
                                        if (column != null)
                                        {
                                            column.Dispose();
                                        }
                                        if (shiftArea != null)
                                        {
                                            shiftArea.Dispose();
                                        }
                                        if (upperLeft != null)
                                        {
                                            upperLeft.Dispose();
                                        }
                                        if (lowerRight != null)
                                        {
                                            lowerRight.Dispose();
                                        }
                                    }
                                    if (listColumns != null)
                                    {
                                        listColumns.Dispose();
                                    }
                                }
                            }
                            // Surplus rows are handled only on Excel 2007. The header row is left
                            // out of the comparison when the object has no headers.
                            if (((tableRows.Count - (obj.has_headers ? 0 : 1)) > rowCount) && Core.is2007)
                            {
                                // Example with headers: a table of 12 rows and rowCount 10 gives
                                // surplus rows 11–12. The block inserted below the table then runs
                                // from row 13 to 12 + (12 − 10) = 14, which is 2 rows. Without
                                // headers, 12 table rows give surplus row 12 only and an insert of
                                // row 13 only. So the inserted block always has as many rows as
                                // the surplus that is deleted afterwards.
                                NetOffice.ExcelApi.Range surplusFirst = cells[(object)((rowCount + (obj.has_headers ? 0 : 1)) + 1), (object)1];
                                NetOffice.ExcelApi.Range surplusLast = cells[(object)tableRows.Count, (object)tableColumns.Count];
                                NetOffice.ExcelApi.Range surplus = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)surplusFirst, (object)surplusLast);
                                if (surplus != null)
                                {
                                    NetOffice.ExcelApi.Range insertFirst = cells[(object)(tableRows.Count + 1), (object)1];
                                    NetOffice.ExcelApi.Range insertLast = cells[(object)(tableRows.Count + ((tableRows.Count - rowCount) - (obj.has_headers ? 0 : 1))), (object)tableColumns.Count];
                                    NetOffice.ExcelApi.Range insertArea = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)insertFirst, (object)insertLast);
                                    insertArea.Insert((object)NetOffice.ExcelApi.Enums.XlInsertShiftDirection.xlShiftDown);
                                    surplus.Delete();
                                    if (surplus != null)
                                    {
                                        surplus.Dispose();
                                    }
                                    if (insertArea != null)
                                    {
                                        insertArea.Dispose();
                                    }
                                    if (insertFirst != null)
                                    {
                                        insertFirst.Dispose();
                                    }
                                    if (insertLast != null)
                                    {
                                        insertLast.Dispose();
                                    }
                                }
                                if (surplusLast != null)
                                {
                                    surplusLast.Dispose();
                                }
                                if (surplusFirst != null)
                                {
                                    surplusFirst.Dispose();
                                }
                            }
                            // An existing sort is re-applied to the rewritten data, on Excel 2007
                            // only. A failure to apply it is logged and does not stop the export.
                            NetOffice.ExcelApi.Sort sorting = hidingTable.Sort;
                            NetOffice.ExcelApi.SortFields sorts = sorting.SortFields;
                            if (Core.is2007 && (sorts.Count > 0))
                            {
                                try
                                {
                                    sorting.Apply();
                                }
                                catch (Exception exception)
                                {
                                    Logger.Error(StringResources.GetResourceString(48419), exception);
                                }
                            }
                            if (sorts != null)
                            {
                                sorts.Dispose();
                            }
                            if (sorting != null)
                            {
                                sorting.Dispose();
                            }
                            // Saved filters are re-applied one by one, and then ApplyFilter
                            // refreshes them. A filter with an operator of 0 is re-applied from
                            // Criteria1 alone. A filter with neither criterion is skipped.
                            if (Core.is2007 && (list.Count > 0))
                            {
                                NetOffice.ExcelApi.AutoFilter tableFilter = hidingTable.AutoFilter;
                                NetOffice.ExcelApi.Range filterRange = tableFilter.Range;
                                using (List<CustomFilter>.Enumerator enumerator3 = list.GetEnumerator())
                                {
                                    while (enumerator3.MoveNext())
                                    {
                                        CustomFilter customFilter = enumerator3.Current;
                                        if (customFilter.Criteria2 != null)
                                        {
                                            if (customFilter.Operator != 0)
                                            {
                                                filterRange.AutoFilter(customFilter.Field, customFilter.Criteria1, customFilter.Operator, customFilter.Criteria2);
                                            }
                                            else
                                            {
                                                filterRange.AutoFilter(customFilter.Field, customFilter.Criteria1);
                                            }
                                        }
                                        else if (customFilter.Criteria1 != null)
                                        {
                                            if (customFilter.Operator != 0)
                                            {
                                                filterRange.AutoFilter(customFilter.Field, customFilter.Criteria1, customFilter.Operator);
                                            }
                                            else
                                            {
                                                filterRange.AutoFilter(customFilter.Field, customFilter.Criteria1);
                                            }
                                        }
                                    }
                                }
                                tableFilter.ApplyFilter();
                                if (filterRange != null)
                                {
                                    filterRange.Dispose();
                                }
                                if (tableFilter != null)
                                {
                                    tableFilter.Dispose();
                                }
                            }
                            if (tableColumns != null)
                            {
                                tableColumns.Dispose();
                            }
                            if (tableRows != null)
                            {
                                tableRows.Dispose();
                            }
                            if (tableRange != null)
                            {
                                tableRange.Dispose();
                            }
                        }
                        // hidingTable and the tables collection are released after all table
                        // edits. Both are used right up to the final filter step.
                        if (hidingTable != null)
                        {
                            hidingTable.Dispose();
                        }
                        if (tables != null)
                        {
                            tables.Dispose();
                        }
                    }
                    else if (obj.is_table && (obj.partialType == PartialType.INTERVAL))
                    {
                        // The interval-table path. The table sits at the object's own range and is
                        // found, or created, there rather than at A1.
                        object[,] values = null;
                        if ((pullResponse.fileName != null) && (pullResponse.fileName != ""))
                        {
                            values = CsvReader.Read(pullResponse.fileName);
                        }
                        List<CustomFilter> list = new List<CustomFilter>();
                        NetOffice.ExcelApi.ListObject table = null;
                        NetOffice.ExcelApi.Range tableRange = null;
                        // objectRange is the object's current range. Its first cell identifies the
                        // table that belongs to the object, and its extent decides which other
                        // tables are deleted.
                        NetOffice.ExcelApi.Range objectRange = obj.GetRange();
                        NetOffice.ExcelApi.ListObjects tables = (obj.ws as NetOffice.ExcelApi._Worksheet).ListObjects;
                        if (tables.Count > 0)
                        {
                            using (IEnumerator<NetOffice.ExcelApi.ListObject> enumerator5 = tables.GetEnumerator())
                            {
                                while (enumerator5.MoveNext())
                                {
                                    NetOffice.ExcelApi.ListObject current = enumerator5.Current;
                                    // firstCell is the part of the address before the colon. For
                                    // example, "$C$5:$F$9" gives "$C$5". A table matches when its
                                    // address equals that cell, or contains it followed by the
                                    // text from resource 29301.
                                    string firstCell = objectRange.Address.Split(new char[] { ':' })[0];
                                    tableRange = current.Range;
                                    if (tableRange.Address.Contains(firstCell + StringResources.GetResourceString(29301)) || tableRange.Address.Equals(firstCell))
                                    {
                                        table = current;
                                        rowDeleted = false;
                                    }
                                    else
                                    {
                                        // A non-matching table that overlaps the object's range is
                                        // deleted. For example, for an object at C5:F9, a table at
                                        // E8:H12 is removed, while one at J1:K4 is kept.
                                        NetOffice.ExcelApi.Application application = (obj.ws as NetOffice.ExcelApi._Worksheet).Application;
                                        NetOffice.ExcelApi.Range intersection = ((NetOffice.ExcelApi._Application)application).Intersect(tableRange, objectRange);
                                        if (intersection != null)
                                        {
                                            current.Delete();
                                        }
                                        if (intersection != null)
                                        {
                                            intersection.Dispose();
                                        }
                                        if (application != null)
                                        {
                                            application.Dispose();
                                        }
                                        if (tableRange != null)
                                        {
                                            tableRange.Dispose();
                                        }
                                        if (current != null)
                                        {
                                            current.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                        NetOffice.ExcelApi.Range range = null;
                        NetOffice.ExcelApi.Range lastCell = null;
                        // When no table starts at the object's corner, one is created over
                        // firstRow to firstRow+rows−1 and firstCol to firstCol+cols−1, using the
                        // size stored by an earlier export rather than the new grid's size. With
                        // headers, the first row is taken as the header (xlYes).
                        if (table == null)
                        {
                            if (obj.has_headers)
                            {
                                range = cells[(object)obj.firstRow, (object)obj.firstCol];
                                lastCell = cells[(object)((obj.firstRow + obj.rows) - 1), (object)((obj.firstCol + obj.cols) - 1)];
                                NetOffice.ExcelApi.Range source = (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)range, (object)lastCell);
                                NetOffice.ExcelApi.ListObject created = tables.Add((object)NetOffice.ExcelApi.Enums.XlListObjectSourceType.xlSrcRange, (object)source, (object)null, (object)NetOffice.ExcelApi.Enums.XlYesNoGuess.xlYes);
                                if (obj.tableStyle != null)
                                {
                                    if (obj.tableStyle != "")
                                    {
                                        // An invalid or unknown style name throws when assigned.
                                        // The error is ignored, and the table keeps the style
                                        // Excel gave it.
                                        try
                                        {
                                            created.TableStyle = obj.tableStyle;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                if (created != null)
                                {
                                    created.Dispose();
                                }
                                if (source != null)
                                {
                                    source.Dispose();
                                }
                                if (lastCell != null)
                                {
                                    lastCell.Dispose();
                                }
                                if (range != null)
                                {
                                    range.Dispose();
                                }
                            }
                            else
                            {
                                range = cells[(object)obj.firstRow, (object)obj.firstCol];
                                lastCell = cells[(object)((obj.firstRow + obj.rows) - 1), (object)((obj.firstCol + obj.cols) - 1)];
                                NetOffice.ExcelApi.Range source = (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)range, (object)lastCell);
                                // Without headers, the table is created with xlNo. On Excel 2007
                                // its header row is hidden, and the cells of row firstRow across
                                // the object's columns are then deleted with the up direction.
                                NetOffice.ExcelApi.ListObject created = tables.Add((object)NetOffice.ExcelApi.Enums.XlListObjectSourceType.xlSrcRange, (object)source, (object)null, (object)NetOffice.ExcelApi.Enums.XlYesNoGuess.xlNo);
                                if (Core.is2007)
                                {
                                    created.ShowHeaders = false;
                                }
                                if (obj.tableStyle != null)
                                {
                                    if (obj.tableStyle != "")
                                    {
                                        try
                                        {
                                            created.TableStyle = obj.tableStyle;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                if (created != null)
                                {
                                    created.Dispose();
                                }
                                if (source != null)
                                {
                                    source.Dispose();
                                }
                                if (lastCell != null)
                                {
                                    lastCell.Dispose();
                                }
                                if (range != null)
                                {
                                    range.Dispose();
                                }
                                range = cells[(object)obj.firstRow, (object)obj.firstCol];
                                lastCell = cells[(object)obj.firstRow, (object)((obj.firstCol + obj.cols) - 1)];
                                NetOffice.ExcelApi.Range headerRow = (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)range, (object)lastCell);
                                headerRow.Delete((object)NetOffice.ExcelApi.Enums.XlDirection.xlUp);
                                if (headerRow != null)
                                {
                                    headerRow.Dispose();
                                }
                                if (lastCell != null)
                                {
                                    lastCell.Dispose();
                                }
                                if (range != null)
                                {
                                    range.Dispose();
                                }
                            }
                            // After creation, the tables are scanned again by index to get a live
                            // reference to the new table. The first match is kept and the loop
                            // breaks. Headers are re-shown on Excel 2007 when the object has them.
                            for (int index = 1; index <= tables.Count; index++)
                            {
                                NetOffice.ExcelApi.ListObject candidate = tables[(object)index];
                                string firstCell = objectRange.Address.Split(new char[] { ':' })[0];
                                tableRange = candidate.Range;
                                if (tableRange.Address.Contains(firstCell + StringResources.GetResourceString(29301)) || tableRange.Address.Equals(firstCell))
                                {
                                    table = candidate;
                                    rowDeleted = false;
                                    if (Core.is2007 && !candidate.ShowHeaders && obj.has_headers)
                                    {
                                        candidate.ShowHeaders = true;
                                    }
                                    if (tableRange != null)
                                    {
                                        tableRange.Dispose();
                                    }
                                    break;
                                }
                                if (table == null)
                                {
                                    if (tableRange != null)
                                    {
                                        tableRange.Dispose();
                                    }
                                    if (candidate != null)
                                    {
                                        candidate.Dispose();
                                    }
                                }
                            }
                        }
                        NetOffice.ExcelApi.AutoFilter filter = null;
                        NetOffice.ExcelApi.Filters o = null;
                        // The same filter capture as in the full-sheet branch, on Excel 2007 only.
                        // Here filter and o stay open, because the re-apply step further down
                        // reuses filter.
                        if ((table != null) && Core.is2007)
                        {
                            filter = table.AutoFilter;
                            if (filter != null)
                            {
                                o = filter.Filters;
                                for (int i = 1; i <= o.Count; i++)
                                {
                                    CustomFilter item = new CustomFilter();
                                    NetOffice.ExcelApi.Filter currentFilter = null;
                                    try
                                    {
                                        item.Field = i;
                                        currentFilter = o[i];
                                        item.Criteria1 = currentFilter.Criteria1;
                                        item.Operator = currentFilter.Operator;
                                        try
                                        {
                                            item.Criteria2 = currentFilter.Criteria2;
                                        }
                                        catch
                                        {
                                            item.Criteria2 = null;
                                        }
                                        list.Add(item);
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        if (currentFilter != null)
                                        {
                                            currentFilter.Dispose();
                                        }
                                    }
                                }
                                filter.ShowAllData();
                            }
                        }
                        // The table's size before the resize is kept so that cells it no longer
                        // covers can be cleared. The new area has the pulled grid's size, anchored
                        // at (firstRow, firstCol).
                        int oldRowCount = table.Range.Rows.Count;
                        int oldColumnCount = table.Range.Columns.Count;
                        range = cells[(object)obj.firstRow, (object)obj.firstCol];
                        lastCell = cells[(object)((obj.firstRow + values.GetLength(0)) - 1), (object)((obj.firstCol + values.GetLength(1)) - 1)];
                        NetOffice.ExcelApi.Range newArea = (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)range, (object)lastCell);
                        table.Resize(newArea);
                        int newRowCount = table.Range.Rows.Count;
                        int newColumnCount = table.Range.Columns.Count;
                        // When the table shrinks, the cells it gave up are cleared, including
                        // formats. For example, a table at C5 going from 10 rows to 7 clears rows
                        // 12–14 across columns C–F (old width 4). Going from 4 columns to 3 clears
                        // column F from row 5 to row 14.
                        if (oldRowCount > newRowCount)
                        {
                            (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)(obj.ws as NetOffice.ExcelApi._Worksheet).Cells[(object)(table.Range.Row + newRowCount), (object)table.Range.Column], (object)(obj.ws as NetOffice.ExcelApi._Worksheet).Cells[(object)((table.Range.Row + oldRowCount) - 1), (object)((table.Range.Column + oldColumnCount) - 1)]).Clear();
                        }
                        if (oldColumnCount > newColumnCount)
                        {
                            (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)(obj.ws as NetOffice.ExcelApi._Worksheet).Cells[(object)table.Range.Row, (object)(table.Range.Column + newColumnCount)], (object)(obj.ws as NetOffice.ExcelApi._Worksheet).Cells[(object)((table.Range.Row + oldRowCount) - 1), (object)((table.Range.Column + oldColumnCount) - 1)]).Clear();
                        }
                        // A table of a single row is written one cell at a time. The table's name
                        // is read first, so it can be put back when the table has only that one
                        // cell.
                        if (table.Range.Rows.Count == 1)
                        {
                            range = cells[(object)obj.firstRow, (object)obj.firstCol];
                            string powName = range.ListObject.Name;
                            // The 1×1 array is created with lower bounds of 1, matching the
                            // 1-based grid, so values[1, 1] is the grid's first cell.
                            object[,] firstValue = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, 1 }, new int[] { 1, 1 });
                            firstValue[1, 1] = (string)values[1, 1];
                            // Formula text is passed through FormulaReferenceShifter when the
                            // object is an image or chart, or a range that exports formulas or
                            // whose permission is FORMULAS. The same test guards every write
                            // below. Other objects are written as they are.
                            if ((obj.type == ObjType.IMAGE) || ((obj.type == ObjType.CHART) || (((obj.type == ObjType.RANGE) && obj.exportFormula) || ((obj.type == ObjType.RANGE) && (obj.getPermission() == ViewPermissionType.FORMULAS)))))
                            {
                                firstValue[1, 1] = FormulaReferenceShifter.ShiftFormula((string)firstValue[1, 1], obj.firstCol - 1, obj.firstRow - 1, (obj.ws as NetOffice.ExcelApi._Worksheet).Name, range.Address);
                            }
                            range.Formula = firstValue;
                            if (range != null)
                            {
                                range.Dispose();
                            }
                            if (table.Range.Columns.Count > 1)
                            {
                                range = cells[(object)obj.firstRow, (object)(obj.firstCol + 1)];
                                lastCell = cells[(object)obj.firstRow, (object)((obj.firstCol + values.GetLength(1)) - 1)];
                                target = (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)range, (object)lastCell);
                                // The rest of the row is copied from flat index 2 into a 1-based
                                // array one element shorter. For example, a 1×4 grid sends
                                // elements 2–4 to the three cells to the right of firstCol.
                                object[,] remaining = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, values.GetLength(1) - 1 }, new int[] { 1, 1 });
                                Array.Copy(values, 2, remaining, 1, values.GetLength(1) - 1);
                                if (lastCell != null)
                                {
                                    lastCell.Dispose();
                                }
                                if (range != null)
                                {
                                    range.Dispose();
                                }
                                if ((obj.type == ObjType.IMAGE) || ((obj.type == ObjType.CHART) || (((obj.type == ObjType.RANGE) && obj.exportFormula) || ((obj.type == ObjType.RANGE) && (obj.getPermission() == ViewPermissionType.FORMULAS)))))
                                {
                                    remaining = FormulaReferenceShifter.ShiftFormulaArray(remaining, obj.firstCol - 1, obj.firstRow - 1, target.Address, (obj.ws as NetOffice.ExcelApi._Worksheet).Name);
                                }
                                target.Formula = remaining;
                            }
                            else
                            {
                                // With a single cell, the table is reached through that cell and
                                // given back the name read before the write.
                                cells[(object)obj.firstRow, (object)obj.firstCol].ListObject.Name = powName;
                            }
                        }
                        else
                        {
                            // A multi-row table is written as a header row, a body and, when
                            // totals are shown, a totals row, each as its own block. The header
                            // block is row firstRow, filled from flat elements 1 to columns.
                            range = cells[(object)obj.firstRow, (object)obj.firstCol];
                            lastCell = cells[(object)obj.firstRow, (object)((obj.firstCol + values.GetLength(1)) - 1)];
                            target = (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)range, (object)lastCell);
                            if (lastCell != null)
                            {
                                lastCell.Dispose();
                            }
                            if (range != null)
                            {
                                range.Dispose();
                            }
                            object[,] headerValues = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, values.GetLength(1) }, new int[] { 1, 1 });
                            Array.Copy(values, 1, headerValues, 1, values.GetLength(1));
                            if ((obj.type == ObjType.IMAGE) || ((obj.type == ObjType.CHART) || (((obj.type == ObjType.RANGE) && obj.exportFormula) || ((obj.type == ObjType.RANGE) && (obj.getPermission() == ViewPermissionType.FORMULAS)))))
                            {
                                headerValues = FormulaReferenceShifter.ShiftFormulaArray(headerValues, obj.firstCol - 1, obj.firstRow - 1, target.Address, (obj.ws as NetOffice.ExcelApi._Worksheet).Name);
                            }
                            target.Formula = headerValues;
                            if (target != null)
                            {
                                target.Dispose();
                            }
                            if ((table != null) && table.ShowTotals)
                            {
                                range = cells[(object)(obj.firstRow + 1), (object)obj.firstCol];
                                // With totals, the body covers rows firstRow+1 through
                                // firstRow+rows−2. For example, a 6×3 grid gives a 4-row body,
                                // copied from flat index 4 with 18 − 6 = 12 elements, or 4×3.
                                lastCell = cells[(object)((obj.firstRow + values.GetLength(0)) - 2), (object)((obj.firstCol + values.GetLength(1)) - 1)];
                                target = (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)range, (object)lastCell);
                                if (lastCell != null)
                                {
                                    lastCell.Dispose();
                                }
                                if (range != null)
                                {
                                    range.Dispose();
                                }
                                object[,] bodyValues = (object[,])Array.CreateInstance(typeof(object), new int[] { values.GetLength(0) - 2, values.GetLength(1) }, new int[] { 1, 1 });
                                Array.Copy(values, values.GetLength(1) + 1, bodyValues, 1, (values.GetLength(0) * values.GetLength(1)) - (2 * values.GetLength(1)));
                                if ((obj.type == ObjType.IMAGE) || ((obj.type == ObjType.CHART) || (((obj.type == ObjType.RANGE) && obj.exportFormula) || ((obj.type == ObjType.RANGE) && (obj.getPermission() == ViewPermissionType.FORMULAS)))))
                                {
                                    bodyValues = FormulaReferenceShifter.ShiftFormulaArray(bodyValues, obj.firstCol - 1, obj.firstRow - 1, target.Address, (obj.ws as NetOffice.ExcelApi._Worksheet).Name);
                                }
                                target.Formula = bodyValues;
                                if (target != null)
                                {
                                    target.Dispose();
                                }
                                range = cells[(object)((obj.firstRow + values.GetLength(0)) - 1), (object)obj.firstCol];
                                lastCell = cells[(object)((obj.firstRow + values.GetLength(0)) - 1), (object)((obj.firstCol + values.GetLength(1)) - 1)];
                                target = (obj.ws as NetOffice.ExcelApi._Worksheet).Range((object)range, (object)lastCell);
                                if (lastCell != null)
                                {
                                    lastCell.Dispose();
                                }
                                if (range != null)
                                {
                                    range.Dispose();
                                }
                                object[,] totalValues = (object[,])Array.CreateInstance(typeof(object), new int[] { 1, values.GetLength(1) }, new int[] { 1, 1 });
                                // The totals row is the grid's last row. For a 6×3 grid, copying
                                // starts at flat index 18 − 3 + 1 = 16 and takes 3 elements,
                                // written to row firstRow+5.
                                Array.Copy(values, ((values.GetLength(0) * values.GetLength(1)) - values.GetLength(1)) + 1, totalValues, 1, values.GetLength(1));
                                if ((obj.type == ObjType.IMAGE) || ((obj.type == ObjType.CHART) || (((obj.type == ObjType.RANGE) && obj.exportFormula) || ((obj.type == ObjType.RANGE) && (obj.getPermission() == ViewPermissionType.FORMULAS)))))
                                {
                                    totalValues = FormulaReferenceShifter.ShiftFormulaArray(totalValues, obj.firstCol - 1, obj.firstRow - 1, target.Address, (obj.ws as NetOffice.ExcelApi._Worksheet).Name);
                                }
                                target.Formula = totalValues;
                                if (target != null)
                                {
                                    target.Dispose();
                                }
                            }
                            else
                            {
                                range = cells[(object)(obj.firstRow + 1), (object)obj.firstCol];
                                lastCell = cells[(object)((obj.firstRow + values.GetLength(0)) - 1), (object)((obj.firstCol + values.GetLength(1)) - 1)];
                                target = (obj.ws as NetOffice.ExcelApi._Worksheet).get_Range((object)range, (object)lastCell);
                                if (lastCell != null)
                                {
                                    lastCell.Dispose();
                                }
                                if (range != null)
                                {
                                    range.Dispose();
                                }
                                // Without totals, the body is every row after the header. For
                                // example, a 5×3 grid copies from flat index 4 with 15 − 3 = 12
                                // elements into rows firstRow+1 to firstRow+4.
                                object[,] bodyValues = (object[,])Array.CreateInstance(typeof(object), new int[] { values.GetLength(0) - 1, values.GetLength(1) }, new int[] { 1, 1 });
                                Array.Copy(values, values.GetLength(1) + 1, bodyValues, 1, (values.GetLength(0) * values.GetLength(1)) - values.GetLength(1));
                                if ((obj.type == ObjType.IMAGE) || ((obj.type == ObjType.CHART) || (((obj.type == ObjType.RANGE) && obj.exportFormula) || ((obj.type == ObjType.RANGE) && (obj.getPermission() == ViewPermissionType.FORMULAS)))))
                                {
                                    bodyValues = FormulaReferenceShifter.ShiftFormulaArray(bodyValues, obj.firstCol - 1, obj.firstRow - 1, target.Address, (obj.ws as NetOffice.ExcelApi._Worksheet).Name);
                                }
                                target.Formula = bodyValues;
                            }
                        }
                        // The hash is taken over obj.GetRange() after all writes, so it reflects
                        // the object's range as Excel now reports it.
                        target = obj.GetRange();
                        values = (object[,])target.Formula;
                        string str9 = CommonUtil.getMd5Hash(SerializeGrid(values));
                        obj.hash = str9;
                        if (isForInterval)
                        {
                            SyncSheetObjects();
                        }
                        // Sort, filters and table style are restored only when a table exists and
                        // Excel is 2007. Sort failures are logged, and style failures are ignored.
                        if ((table != null) && Core.is2007)
                        {
                            NetOffice.ExcelApi.Sort sorting = table.Sort;
                            NetOffice.ExcelApi.SortFields sorts = sorting.SortFields;
                            if (sorts.Count > 0)
                            {
                                try
                                {
                                    sorting.Apply();
                                }
                                catch (Exception exception)
                                {
                                    Logger.Error(StringResources.GetResourceString(48419), exception);
                                }
                            }
                            if (sorts != null)
                            {
                                sorts.Dispose();
                            }
                            if (sorting != null)
                            {
                                sorting.Dispose();
                            }
                            // Here every saved filter is re-applied, including one with no
                            // Criteria1. Filters with operator 0 use Criteria1 alone, and then
                            // ApplyFilter refreshes the table.
                            if (list.Count > 0)
                            {
                                NetOffice.ExcelApi.Range filterRange = filter.Range;
                                using (List<CustomFilter>.Enumerator enumerator6 = list.GetEnumerator())
                                {
                                    while (enumerator6.MoveNext())
                                    {
                                        CustomFilter customFilter = enumerator6.Current;
                                        if (customFilter.Criteria2 != null)
                                        {
                                            if (customFilter.Operator != 0)
                                            {
                                                filterRange.AutoFilter(customFilter.Field, customFilter.Criteria1, customFilter.Operator, customFilter.Criteria2);
                                            }
                                            else
                                            {
                                                filterRange.AutoFilter(customFilter.Field, customFilter.Criteria1);
                                            }
                                        }
                                        else if (customFilter.Operator != 0)
                                        {
                                            filterRange.AutoFilter(customFilter.Field, customFilter.Criteria1, customFilter.Operator);
                                        }
                                        else
                                        {
                                            filterRange.AutoFilter(customFilter.Field, customFilter.Criteria1);
                                        }
                                    }
                                }
                                filter.ApplyFilter();
                                if (filterRange != null)
                                {
                                    filterRange.Dispose();
                                }
                            }
                            if (obj.tableStyle != null)
                            {
                                if (obj.tableStyle != "")
                                {
                                    try
                                    {
                                        table.TableStyle = obj.tableStyle;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        // Wrappers are released in the order filters, filter, table range, object
                        // range, table, collection, after every use of them has finished.
                        if (o != null)
                        {
                            o.Dispose();
                        }
                        if (filter != null)
                        {
                            filter.Dispose();
                        }
                        if (tableRange != null)
                        {
                            tableRange.Dispose();
                        }
                        if (objectRange != null)
                        {
                            objectRange.Dispose();
                        }
                        if (table != null)
                        {
                            table.Dispose();
                        }
                        if (tables != null)
                        {
                            tables.Dispose();
                        }
                    }
                    NetOffice.ExcelApi.Workbook workbook = (obj.ws as NetOffice.ExcelApi._Worksheet).Parent as NetOffice.ExcelApi.Workbook;
                    // Every pivot table on every sheet of the workbook is refreshed, so any pivot
                    // built on the rewritten cells shows the new values.
                    foreach (object sheet in ((NetOffice.ExcelApi._Workbook)workbook).Worksheets)
                    {
                        NetOffice.ExcelApi.PivotTables ptables = (NetOffice.ExcelApi.PivotTables)((NetOffice.ExcelApi._Worksheet)(NetOffice.ExcelApi.Worksheet)sheet).PivotTables();
                        using (IEnumerator<NetOffice.ExcelApi.PivotTable> enumerator7 = ptables.GetEnumerator())
                        {
                            while (enumerator7.MoveNext())
                            {
                                enumerator7.Current.RefreshTable();
                            }
                        }
                    }
                    // The tree view is told that obj has been exported so its timestamps can be
                    // updated. It runs after the write and pivot refresh have succeeded.
                    BELLERO.Client.Addin.myUserControl.syncTreeView_updateTimestamps(obj);
                    Logger.Info(StringResources.GetResourceString(48466));
                    return 0;
                }
                catch (Exception exception2)
                {
                    // Both the exception and its inner exception are logged, and -1 tells the
                    // caller the export failed.
                    Logger.Error(StringResources.GetResourceString(48505), exception2);
                    Logger.Error(StringResources.GetResourceString(42121), exception2.InnerException);
                    return -1;
                }
                finally
                {
                    // This finally runs on success, on failure and on the -3 return. It releases
                    // cells, calls back into the saved selection, and disposes the last range held
                    // in target.
                    if (cells != null)
                    {
                        cells.Dispose();
                    }
                    if (selection != null)
                    {
                        try
                        {
                            // Two methods whose names come from resources 48610 and 48623 are
                            // called on the saved selection by late binding, in that order. Each
                            // call's failure is swallowed, so a selection that no longer exists
                            // cannot fail the export.
                            selection.GetType().InvokeMember(StringResources.GetResourceString(48610), BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, selection, null);
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            selection.GetType().InvokeMember(StringResources.GetResourceString(48623), BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, selection, null);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (target != null)
                    {
                        target.Dispose();
                    }
                }
            }
            catch (Exception exception)
            {
                // Only exceptions that escape the inner handler, such as those thrown from its
                // finally, reach here. They are logged, and control falls through to return 0.
                Logger.Error(StringResources.GetResourceString(48638), exception);
            }
            finally
            {
                // Error.eventMask is set to false on every exit path.
                Error.eventMask = false;
                if (disableExcelAnimations)
                {
                    // Animations are turned back on only when this call was asked to turn them
                    // off, so callers that manage animations themselves pass false.
                    Core.EnableAllExcelAnimations();
                }
            }
            return 0;
        }
    }
}
