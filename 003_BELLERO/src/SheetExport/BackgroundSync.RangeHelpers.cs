/*
 * Reads a range's row and column counts, using -1 for both when the whole sheet is selected.
 * Builds an absolute R1C1 address, either shifted relative to a reference range or prefixed with
 * the worksheet name. Ends a process found by both name and id.
 */
namespace SheetExport {
    using NetOffice.ExcelApi;
    using NetOffice.ExcelApi.Enums;
    using BELLERO.Client;
    using System;
    using System.Diagnostics;
    internal partial class BackgroundSync {
        public  static void GetDimensions(Range range, ref int rowCount, ref int columnCount) {
            if (RibbonCommands.IsWholeSheetRange(range)) {
                rowCount = (columnCount = -1);
            }
            else {
                rowCount = range.Rows.Count;
                columnCount = range.Columns.Count;
            }
        }
        public  static string GetRangeAddress(Range range, Range referenceRange, bool withSheetName) {
            string c;
            if (!withSheetName) {
                // The offset moves the range so the reference's top-left cell becomes R1C1: with
                // the reference at row 3, column 2, a range at R5C4 gives R3C3.
                c = ((Range_)((Range_)range).@Offset(-referenceRange.@Row + 1, -referenceRange.@Column + 1)).@Address(true, true, XlReferenceStyle.@xlR1C1);
            }
            else {
                c = ((_Worksheet)(Worksheet)range.@Parent).@Name + StringResources.GetResourceString(18551) + ((Range_)range).@Address(true, true, XlReferenceStyle.@xlR1C1);
            }
            Logger.@Info(StringResources.GetResourceString(44528) + c);
            return c;
        }
        static  void KillProcess(int processId, string processName) {
            foreach (Process f in Process.@GetProcessesByName(processName)) {
                // Only a process with this name and this id is killed; if none matches, nothing
                // happens.
                if (f.@Id == processId) {
                    f.@Kill();
                }
            }
        }
    }
}
