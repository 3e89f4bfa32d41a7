using NetOffice.ExcelApi;
using SheetExport;

namespace BELLERO.Client
{
    /// <summary>
    /// Live stock tables. A table stays live while its metadata property is on the sheet.
    /// </summary>
    public static class Stocks
    {
        /// <summary>
        /// Stops the live updates of the stock table with the given code on the named sheet of
        /// the active workbook. The quotes already written stay in the cells.
        /// </summary>
        public static void RemoveTracker(string sheetName, string code)
        {
            Worksheet ws = (Worksheet)Core.application.ActiveWorkbook.Worksheets[sheetName];
            foreach (StockMetadata md in CustomPropertyHelper.LoadStockMetadata(ws))
            {
                if (md.code == code)
                {
                    md.ws = ws;
                    BackgroundSync.ClearStockSheet(md);
                }
            }
        }
    }
}
