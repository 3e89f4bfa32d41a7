/*
 * Reads worksheet cell data and turns it into separator-delimited text for sending, and parses,
 * re-serializes and compares such text grids. BuildPutData gets values and formulas through
 * ReadRangeData, either directly on the dispatcher thread or by handing putDataHandler to
 * Core.Dispatch from any other thread. It then flattens the grid into a UTF-8 buffer and stores an
 * MD5 hash of the SerializeGrid text on the object. The text format puts 0x1f between fields, 0x1e
 * between rows and 0x1d between areas. ParseGrid and SerializeGrid convert between that format and
 * 1-based object arrays, and DiffGrids builds on both. IsPartiallyCovered and ParseBlockAddresses
 * work with CellArea rectangles whose 1-based row and column are relative to a range's top-left
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using OfficeApi = NetOffice.OfficeApi;
using ExcelApi = NetOffice.ExcelApi;
using BELLERO.Client;
namespace SheetExport {
    internal partial class BackgroundSync {

        /// <summary>
        /// Returns true when the two ranges are on different sheets or do not overlap. Returns
        /// false when the list is empty. Otherwise it unions the incremental areas, each placed
        /// relative to rangeRight's top-left cell, and returns true only if that union covers every
        /// cell of rangeLeft. Example: rangeRight starts at row 5, column 3, and CellArea(2,1,3,2)
        /// maps to rows 5+2-1=6 through 5+2+3-2=8 and columns 3 through 3+1+2-2=4.
        /// </summary>
        public static bool IsPartiallyCovered(ExcelApi.Range rangeLeft, ExcelApi.Range rangeRight, List<CellArea> incrementalRanges) {
            if (rangeLeft.Worksheet != rangeRight.Worksheet) {
                return true;
            }

            // Intersect gives null when the ranges share no cell, so a null here means no overlap.
            ExcelApi.Range intersectRange = rangeRight.Worksheet.Application.Intersect(rangeLeft, rangeRight);

            if (intersectRange == null) {
                return true;
            }

            // The intersection is only used as an overlap test, so its COM wrapper is released at
            // once.
            if (intersectRange != null) {
                intersectRange.Dispose();
            }

            if (incrementalRanges.Count == 0) {
                return false;
            }

            ExcelApi.Range unionRange = null;

            foreach (CellArea range in incrementalRanges) {
                if (unionRange == null) {
                    // The first area starts the union, because Union needs two non-null ranges.
                    unionRange = rangeLeft.Worksheet.Range(
                        rangeLeft.Worksheet.Cells[rangeRight.Row + range.Row - 1, rangeRight.Column + range.Column - 1],
                        rangeLeft.Worksheet.Cells[rangeRight.Row + range.Row + range.RowCount - 2, rangeRight.Column + range.Column + range.ColumnCount - 2]);
                }
                else {
                    // Later areas are merged through Core.application rather than the worksheet's
                    // own Application object.
                    unionRange = Core.application.Union(unionRange, rangeLeft.Worksheet.Range(
                        rangeLeft.Worksheet.Cells[rangeRight.Row + range.Row - 1, rangeRight.Column + range.Column - 1],
                        rangeLeft.Worksheet.Cells[rangeRight.Row + range.Row + range.RowCount - 2, rangeRight.Column + range.Column + range.ColumnCount - 2]));
                }
            }
            
            // The result can only hold cells of rangeLeft, so an equal cell count below means
            // rangeLeft is fully covered.
            ExcelApi.Range commonRange = rangeRight.Worksheet.Application.Intersect(unionRange, rangeLeft);
            bool ret;
            if (commonRange == null) {
                ret = false;
            }else if (commonRange.Count == rangeLeft.Count) {
                ret = true;
            }
            else {
                ret = false;
            }
            
            if (commonRange != null) {
                commonRange.Dispose();
            }
            if (unionRange != null) {
                unionRange.Dispose();
            }

            return ret;
        }


        /// <summary>
        /// Parses a comma-separated list of A1-style blocks, each either "B3" or "B3:D4", into
        /// CellAreas. A single cell gets a size of 1x1. A pair gets a size of end minus start plus
        /// one, e.g. "B3:D4" covers 4-3+1=2 rows. Null input yields an empty list. An empty part
        /// fails the regex and throws.
        /// </summary>
        public static List<CellArea> ParseBlockAddresses(string incrementalRangesString) {
            List<CellArea> ret = new List<CellArea>();

            if (incrementalRangesString == null) {
                return new List<CellArea>();
            }

            // The pattern is not anchored, so it takes the first uppercase-letters-then-digits
            // match inside each part. Lowercase letters and row 0 never match.
            Regex columnNameRegex = new Regex(@"([A-Z]+)([1-9]\d*)");

            foreach (string rangeString in incrementalRangesString.Split(',')) {
                string[] startEnd = rangeString.Split(':');
                // Split always returns at least one element, so this rejects only parts with two
                // or more colons.
                if (startEnd.Length != 2 && startEnd.Length != 1) {
                    Logger.Error("[*10005]: Incremental ranges must be in form <ColName><rowNum>:<colName><rowNum> or <colName><rowNum>");
                    throw new Exception("[*10005]: Incremental ranges must be in form <ColName><rowNum>:<colName><rowNum> or <colName><rowNum>");
                }
                Match matchA1 = columnNameRegex.Match(startEnd[0]);
                if (!matchA1.Success) {
                    Logger.Error("[*10006]: Wrong incremental range format on ");
                    throw new Exception("[*10006]: Wrong incremental range format on ");
                }

                // Group 2 is the row digits and group 1 is the column letters. The letters become
                // a number through FormulaReferenceShifter.
                int incrementalRow = Convert.ToInt32(matchA1.Groups[2].Value);
                int incrementalColumn = (int)FormulaReferenceShifter.ConvertAlphaColumnIndexToNumber(matchA1.Groups[1].Value);
                int incrementalRows, incrementalCols;

                if (startEnd.Length == 1) {
                    incrementalRows = incrementalCols = 1;
                }
                else {
                    Match matchA2 = columnNameRegex.Match(startEnd[1]);
                    if (!matchA2.Success) {
                        Logger.Error("[*10007]: Wrong incremental range format on ");
                        throw new Exception("[*10007]: Wrong incremental range format on ");
                    }

                    // The counts are derived from the end cell, so "C2:C5" yields 5-2+1=4 rows and
                    // 1 column.
                    incrementalRows = Convert.ToInt32(matchA2.Groups[2].Value) - incrementalRow + 1;
                    incrementalCols = (int)FormulaReferenceShifter.ConvertAlphaColumnIndexToNumber(matchA2.Groups[1].Value) - incrementalColumn + 1;
                }

                ret.Add(new CellArea(incrementalRow, incrementalColumn, incrementalRows, incrementalCols));

            }
            return ret;
        }


        /// <summary>
        /// Produces the payload for one object. Missing values return the response without a
        /// buffer. Unknown object types throw. Otherwise the whole grid is encoded as one area, the
        /// in-memory values are dropped and obj.hash is updated.
        /// </summary>
        public static ResponsePutData BuildPutData(BELLEROObj obj, bool genHash) {

            string value;

            StringBuilder sb = new StringBuilder();
            ResponsePutData rpd = null;
            object[,] cObj = null;
            // Excel must be read on the dispatcher thread. Other threads marshal the read through
            // Core.Dispatch and cast the returned object.
            if (Thread.CurrentThread == Core.dispatcher.Thread) {
                rpd = ReadRangeData(obj);
                cObj = rpd.values;
            }
            else {
                rpd = (BELLERO.Client.ResponsePutData)Core.Dispatch(putDataHandler, obj);
                cObj = rpd.values;
            }
            
            // A null grid is an error only on the dispatcher thread and only for non-chart
            // objects. In every other case the empty response is returned, and obj.hash keeps its
            // old value.
            if (cObj == null) {
                if (Thread.CurrentThread == Core.dispatcher.Thread) {
                    if (obj.partialType != PartialType.CHART) {
                        if (obj.type != BELLERO.Client.Common.ObjType.NEW_CHART && obj.type != BELLERO.Client.Common.ObjType.FULL_CHART) {
                            Logger.Error("[*1007]: Returned object is empty");
                            throw new BELLERO.Client.Common.RejectedCallException("Returned object is empty");
                        }
                    }
                }
                return rpd;
            }

            List<CellArea> incrementalRanges;
            switch (obj.type) {
                case BELLERO.Client.Common.ObjType.CELL_RANGE:
                case BELLERO.Client.Common.ObjType.FULL_CHART:
                case BELLERO.Client.Common.ObjType.IMAGE:
                case BELLERO.Client.Common.ObjType.FULL_TABLE:
                case BELLERO.Client.Common.ObjType.EXTRA_TABLE:

                    incrementalRanges = new List<CellArea>();
                    // Each supported type sends the entire grid as a single area starting at
                    // relative cell 1,1, so the 0x1d separator is never written.
                    incrementalRanges.Add(new CellArea(1, 1, cObj.GetLength(0), cObj.GetLength(1)));
                    break;

                default:
                    Logger.Error("[*1008]: Unknown BELLEROObj type on generateResponsePutData: ");
                    throw new Exception("[*1008]: Unknown BELLEROObj type on generateResponsePutData: ");
            }

            //Generate sendable buffer (C->S)
            for (int i = 0; i < incrementalRanges.Count; i++) {

                CellArea range = incrementalRanges[i];

                // The indexes run 0-based and get +1 when the 1-based array is read. For Row 1 and
                // RowCount 3, irows goes 0..2 and reads array rows 1..3.
                for (int irows = range.Row - 1; irows <= range.Row + range.RowCount - 2; irows++) {

                    for (int icolumns = range.Column - 1; icolumns <= range.Column + range.ColumnCount - 2; icolumns++) {

                        // An empty cell becomes an empty field, so a row of N cells still has N-1
                        // field separators.
                        if (cObj[irows + 1, icolumns + 1] == null) {
                            value = "";
                        }
                        else if (cObj[irows + 1, icolumns + 1] is double) {
                            // Doubles use the invariant culture, so the decimal point is always
                            // '.' whatever the user's locale. SerializeGrid does the same, which
                            // keeps the hash consistent with the buffer.
                            double d = (double)cObj[irows + 1, icolumns + 1];
                            value = d.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                        }
                        else {
                            value = cObj[irows + 1, icolumns + 1].ToString();
                        }

                        sb.Append(value);

                        // The separator goes only between columns, never after the last one. The
                        // row separator below follows the same rule.
                        if (icolumns != range.Column + range.ColumnCount - 2)
                            sb.Append('\x1f');
                    }

                    if (irows != range.Row + range.RowCount - 2)
                        sb.Append('\x1e');
                }
                if (i != incrementalRanges.Count - 1)
                    sb.Append('\x1d');
            }
            // The text is sent as UTF-8 bytes.
            byte[] buf = Encoding.UTF8.GetBytes(sb.ToString());
            rpd.buffer = buf;

            // Only the response's reference to the grid is cleared. The local cObj still feeds the
            // hash below.
            rpd.values = null;

            // For a single whole-grid area, SerializeGrid produces the same text as the buffer, so
            // the hash describes exactly what was sent.
            string hash = BELLERO.Client.Common.CommonUtil.getMd5Hash(SerializeGrid(cObj));
            obj.hash = hash;
            return rpd;
        }

        /// <summary>
        /// Splits on 0x1e into records and each record on 0x1f into fields, filling a 1-based array
        /// of strings. The width comes from the first record, so a later record with fewer fields
        /// leaves its remaining cells null. An empty string yields a 1x1 array holding "". A
        /// trailing 0x1e adds no extra empty row.
        /// </summary>
        public static object[,] ParseGrid(String str) {
            System.GC.Collect();
            object[,] ret = null;
            List<String> records = new List<String>();

            char[] record_separator = { '\x1e' };
            int start = 0;

            // IndexOfAny walks through the separators. When none is left, the rest of the string
            // becomes the last record.
            while (start < str.Length) {
                int end = str.IndexOfAny(record_separator, start);
                if (end < 0) {
                    end = str.Length;
                }
                records.Add(str.Substring(start, end - start));
                start = end + 1;
            }

            // The loop adds nothing for an empty string, so one empty record is added to keep the
            // result at least 1x1.
            if (str.Length == 0) {
                records.Add("");
            }

            int rows = 1;

            foreach (String record in records) {
                String[] fields = record.Split('\x1f');

                if (ret == null)
                    ret = (object[,])Array.CreateInstance(typeof(System.Object), new int[2] { records.Count, fields.GetLength(0) }, new int[2] { 1, 1 });

                for (int j = 1; j <= fields.GetLength(0); j++)
                    ret[rows, j] = fields[j - 1];

                rows++;
            }

            return ret;
        }



        /// <summary>
        /// Writes a 1-based two-dimensional array in the same 0x1f/0x1e format. Null cells become
        /// empty fields. Example: a 2x2 grid {1.5, null; "a", "b"} becomes 1.5, 0x1f, 0x1e, a,
        /// 0x1f, b.
        /// </summary>
        public static String SerializeGrid(Object[,] arr) {
            System.GC.Collect();
            StringBuilder buffer = new StringBuilder();

            for (int rows = 1; rows <= arr.GetLength(0); rows++) {

                for (int columns = 1; columns <= arr.GetLength(1); columns++) {

                    if (arr[rows, columns] != null) {
                        if (arr[rows, columns] is double)
                            buffer.Append(((double)arr[rows, columns]).ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                        else
                            buffer.Append(arr[rows, columns].ToString());
                    }

                    if (columns != arr.GetLength(1))
                        buffer.Append('\x1f');
                }

                if (rows != arr.GetLength(0))
                    buffer.Append('\x1e');
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Returns a grid with the changed grid's shape. Cells whose text matches the original
        /// become "NO_CHANGE", and every other cell holds the original value. Cells outside the
        /// original grid hold null, which serializes as an empty field. Both inputs are parsed, so
        /// the comparison is plain string equality.
        /// </summary>
        public static string DiffGrids(string changedBufferString, string originalBufferString) {

            object[,] changedBuffer = ParseGrid(changedBufferString);
            object[,] originalBuffer = ParseGrid(originalBufferString);
            object[,] diffBuffer = (object[,])Array.CreateInstance(typeof(object), new int[2] { changedBuffer.GetLength(0), changedBuffer.GetLength(1) }, new int[2] { 1, 1 });

            for (int i = 1; i <= changedBuffer.GetLength(0); i++) {
                for (int j = 1; j <= changedBuffer.GetLength(1); j++) {
                    // The original grid may be smaller than the changed one, so out-of-range cells
                    // are treated as null instead of being indexed.
                    object originalValue = (i <= originalBuffer.GetLength(0) && j <= originalBuffer.GetLength(1)) ? originalBuffer[i, j] : null;
                    if (object.Equals(changedBuffer[i, j], originalValue)) {
                        diffBuffer[i, j] = "NO_CHANGE";
                    }
                    else {
                        diffBuffer[i, j] = originalValue;
                    }
                }
            }
            return SerializeGrid(diffBuffer);
        }




        /// <summary>
        /// Builds the object's range from firstRow, firstCol, rows and cols. It shifts cellRef by
        /// minus the range's top-left offset and returns true only when the shifted text is exactly
        /// "A1". Example: a range starting at C5 shifts the reference by -2 columns and -4 rows.
        /// </summary>
        public static bool IsFormulaUnchanged(string cellRef, BELLEROObj obj) {
            ExcelApi.Range objRange = obj.ws.get_Range(obj.ws.Cells[obj.firstRow, obj.firstCol], obj.ws.Cells[obj.firstRow + obj.rows - 1, obj.firstCol + obj.cols - 1]);
            string prevSelection = FormulaReferenceShifter.ShiftFormula(cellRef, -(objRange.Column - 1), -(objRange.Row - 1), obj.ws.Name, objRange.get_Address(true, true, ExcelApi.Enums.XlReferenceStyle.xlA1));

            if (objRange != null) {
                objRange.Dispose();
            }

            if (prevSelection.CompareTo("A1") == 0) {
                return true;
            }
            else {
                return false;
            }
        }



        /// <summary>
        /// Resolves which range to read from the object's partial type and table flag, then reads
        /// formulas and values. Any exception yields a response with all three parts null. The
        /// table lookup can rewrite obj.rows and obj.cols.
        /// </summary>
        private static ResponsePutData ReadRangeData(BELLEROObj obj) {
            ResponsePutData ret = null;
            object[,] formulaObj = null;
            object[,] responseObj = null;
            List<BELLERO.Client.Table> tables = null;

            
                
            try {

                ExcelApi.Range tableRange = null;
                // Charts carry no cell data, so an empty response is returned without touching the
                // sheet.
                if (obj.partialType == PartialType.CHART) {
                    ret = new ResponsePutData(null, null, null);
                    return ret;
                }else if (obj.partialType == PartialType.FULL_SHEET) {

                    ExcelApi.Range interiorRange = null;

                    int maxRow = 0;
                    int maxCol = 0;

                    if (obj.is_table) {

                        foreach (NetOffice.ExcelApi.ListObject tbl in obj.ws.ListObjects) {
                            // Intersecting a table with A1 tests whether the table contains A1.
                            // The first table that does is used.
                            if ((NetOffice.ExcelApi.Range)obj.ws.Application.Intersect(tbl.Range, obj.ws.Cells[1, 1]) != null) {
                                interiorRange = tbl.Range;
                                break;
                            }
                        }

                        if (interiorRange != null) {
                            // The bottom-right cell is the start plus the size minus one. A table
                            // starting at row 3 with 10 rows ends at row 12.
                            maxRow = interiorRange.Row + interiorRange.Rows.Count - 1;
                            maxCol = interiorRange.Column + interiorRange.Columns.Count - 1;
                        }

                    } else {
                        // The used range may not start at A1. Only its bottom-right corner is
                        // kept, because the range read later always starts at A1.
                        interiorRange = obj.ws.UsedRange;
                        maxRow = interiorRange.Row + interiorRange.Rows.Count - 1;
                        maxCol = interiorRange.Column + interiorRange.Columns.Count - 1;

                        // Every list object on the sheet is recorded with its position, display
                        // flags and style name. Each one also widens maxRow and maxCol so the
                        // export covers tables outside the used range.
                        tables = new List<BELLERO.Client.Table>();
                        foreach (NetOffice.ExcelApi.ListObject tbl in obj.ws.ListObjects) {
                            bool filterState = false;
                            if (obj.is_table && !Addin.IsOffice2007 && !Addin.IsOffice2010) {
                                filterState = tbl.ShowAutoFilterDropDown;
                            }

                            BELLERO.Client.Table t = new BELLERO.Client.Table(
                                tbl.Name,
                                tbl.Range.Row,
                                tbl.Range.Column,
                                tbl.Range.Rows.Count,
                                tbl.Range.Columns.Count,
                                tbl.ShowHeaders,
                                tbl.ShowAutoFilter,
                                filterState,
                                tbl.ShowTableStyleColumnStripes,
                                tbl.ShowTableStyleFirstColumn,
                                tbl.ShowTableStyleLastColumn,
                                tbl.ShowTableStyleRowStripes,
                                tbl.ShowTotals,
                                ((NetOffice.ExcelApi.TableStyle)tbl.TableStyle).Name
                            );


                            tables.Add(t);
                            if (maxRow < tbl.Range.Row + tbl.Range.Rows.Count - 1) {
                                maxRow = tbl.Range.Row + tbl.Range.Rows.Count - 1;
                            }
                            if (maxCol < tbl.Range.Column + tbl.Range.Columns.Count - 1) {
                                maxCol = tbl.Range.Column + tbl.Range.Columns.Count - 1;
                            }
                        }
                    }

                    // When the sheet is read in table mode and no table contains A1, tableRange
                    // stays null. The response then has null values, which BuildPutData rejects on
                    // the dispatcher thread.
                    if(interiorRange != null){
                        tableRange = obj.ws.get_Range(obj.ws.Cells[1, 1], obj.ws.Cells[maxRow, maxCol]);
                    }
                    
                }else{
                    if (!obj.is_table) {
                        tableRange = obj.ws.get_Range(obj.ws.Cells[obj.firstRow, obj.firstCol], obj.ws.Cells[obj.firstRow + obj.rows - 1, obj.firstCol + obj.cols - 1]);
                    } else {
                        ExcelApi.Range interiorRange = null;
                        foreach (NetOffice.ExcelApi.ListObject tbl in obj.ws.ListObjects) {
                            // The table containing the object's first cell is used.
                            if ((NetOffice.ExcelApi.Range)obj.ws.Application.Intersect(tbl.Range, obj.ws.Cells[obj.firstRow, obj.firstCol]) != null) {
                                interiorRange = tbl.Range;
                                // When the stored size already equals the table's size, nothing
                                // changes. Otherwise obj.cols and obj.rows are overwritten with
                                // the table's current size, and that change stays on the object.
                                if (obj.cols == tbl.Range.Columns.Count) {
                                    if (obj.rows == tbl.Range.Rows.Count)
                                        break;
                                }
                                obj.cols = tbl.Range.Columns.Count;
                                obj.rows = tbl.Range.Rows.Count;
                                break;
                            }
                        }

                        if (interiorRange != null) {
                            // The range is rebuilt from the table's own start and size instead of
                            // the object's stored first cell.
                            tableRange = obj.ws.get_Range(obj.ws.Cells[interiorRange.Row, interiorRange.Column], obj.ws.Cells[interiorRange.Row + interiorRange.Rows.Count - 1, interiorRange.Column + interiorRange.Columns.Count - 1]);
                            if (interiorRange != null) {
                                interiorRange.Dispose();
                            }
                        }
                        else {
                            // When no table contains the first cell, the object's stored
                            // coordinates are used as for a plain range.
                            tableRange = obj.ws.get_Range(obj.ws.Cells[obj.firstRow, obj.firstCol], obj.ws.Cells[obj.firstRow + obj.rows - 1, obj.firstCol + obj.cols - 1]);
                        }
                    }

                }
                
                bool singleCell = false;
                if(tableRange != null){
                    // A single cell returns a scalar from Formula and Value2 instead of an array,
                    // so this path wraps the result into 1x1 arrays with lower bound 1.
                    if (tableRange.Rows.Count == 1) {
                        if (tableRange.Columns.Count == 1) {
                            singleCell = true;
                            responseObj = (object[,])Array.CreateInstance(typeof(System.Object), new int[2] { 1, 1 }, new int[2] { 1, 1 });
                            formulaObj = (object[,])Array.CreateInstance(typeof(System.Object), new int[2] { 1, 1 }, new int[2] { 1, 1 });

                            string formula = tableRange.Formula.ToString();
                            // References are shifted by minus the first column and row offsets, so
                            // formulas become relative to the object. With firstCol 3 and firstRow
                            // 5, the shift is -2 columns and -4 rows.
                            formulaObj[1, 1] = FormulaReferenceShifter.ShiftFormula(
                                formula,
                                (obj.firstCol - 1) * -1,
                                (obj.firstRow - 1) * -1,
                                obj.ws.Name, tableRange.Address);

                            // Tables, and cell ranges with exportFormula set, send formulas. Other
                            // types send computed values.
                            if (obj.type == BELLERO.Client.Common.ObjType.FULL_TABLE || obj.type == BELLERO.Client.Common.ObjType.EXTRA_TABLE ||
                                (obj.type == BELLERO.Client.Common.ObjType.CELL_RANGE && obj.exportFormula)) {
                                responseObj = formulaObj;
                            }
                            else {
                                responseObj[1, 1] = tableRange.Value2;
                                // Excel error values are replaced with whatever Core.getXLCVErr
                                // returns for them.
                                if (Core.IsXLCVErr(tableRange.Value2)) {
                                    responseObj[1, 1] = Core.getXLCVErr(tableRange.Value2);
                                }
                            }
                        }
                    }
                }
                
                
                if (tableRange != null && !singleCell) {
                    // Formula returns a 1-based array for multi-cell ranges, and every cell is
                    // shifted with the same offsets as the single-cell case.
                    formulaObj = FormulaReferenceShifter.ShiftFormulaArray((object[,])tableRange.Formula, (obj.firstCol - 1) * -1, (obj.firstRow - 1) * -1, tableRange.Address, obj.ws.Name);

                    if (obj.type == BELLERO.Client.Common.ObjType.FULL_TABLE || obj.type == BELLERO.Client.Common.ObjType.EXTRA_TABLE ||
                        (obj.type == BELLERO.Client.Common.ObjType.CELL_RANGE && obj.exportFormula)) {
                        responseObj = formulaObj;
                    }
                    else {
                        // Value2 returns raw values, without converting to Currency or Date types.
                        // Each cell is then scanned for error values.
                        responseObj = (object[,])tableRange.Value2;
                        for (int i = 1; i <= responseObj.GetLength(0); i++) {
                            for (int j = 1; j <= responseObj.GetLength(1); j++) {
                                if (Core.IsXLCVErr(responseObj[i, j])) {
                                    responseObj[i, j] = Core.getXLCVErr(responseObj[i, j]);
                                }
                            }
                        }
                    }
                }
                    

                if(tableRange != null){
                    tableRange.Dispose();
                }

            }
            catch (Exception ex) {
                if (Thread.CurrentThread == Core.dispatcher.Thread) {
                    Logger.Warn("[*1008]: Addin crashed, please attach the output log, ActiveWB file and all copied spreadsheet to a jira ticket", ex);
                }
                ret = new ResponsePutData(null, null, null);
                return ret;
            }

            // Table metadata is collected only in the full-sheet, non-table path, and it is sent
            // as JSON beside the values and formulas.
            if (tables != null) {
                ret = new ResponsePutData(responseObj, formulaObj, Newtonsoft.Json.JsonConvert.SerializeObject(tables));
            } else {
                ret = new ResponsePutData(responseObj, formulaObj, null);
            }
            return ret;
            
        }
    }
}
