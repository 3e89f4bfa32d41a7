using System;
using NetOffice.ExcelApi;

namespace BELLERO.Client
{
    /// <summary>
    /// A cell by row, column and worksheet name, kept in LocalCache to remember where the
    /// context menu's Select last took the user. INVALID stands for no cell.
    /// </summary>
    public class CellDesignator
    {
        public static readonly CellDesignator INVALID = new CellDesignator(0, 0, null);

        public int row;
        public int col;
        public string ws;

        public CellDesignator(int row, int col, string wsName)
        {
            this.row = row;
            this.col = col;
            this.ws = wsName;
        }

        public Range ToRange(Worksheet sheet)
        {
            return (Range)sheet.Cells[row, col];
        }

        public override bool Equals(object obj)
        {
            CellDesignator other = obj as CellDesignator;
            return other != null && other.row == row && other.col == col && other.ws == ws;
        }

        public override int GetHashCode()
        {
            return (row * 16384 + col) ^ (ws == null ? 0 : ws.GetHashCode());
        }
    }
}
