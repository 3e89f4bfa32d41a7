// Stand-in for the FarPoint Spread grid control (not served by any registry here): a WinForms
// control that shows the cells of its first sheet, lets the user select a rectangle with the mouse
// and raises CellClick / SelectionChanging / SelectionChanged. Written from the project's callers
// (ListForm); see README, stubs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread.Model;

namespace FarPoint.Win.Spread.Model
{
    public enum ReferenceStyle { A1, R1C1 }

    /// <summary>A 0-based cell rectangle; a count of -1 means the whole axis.</summary>
    public class CellRange
    {
        public CellRange(int row, int column, int rowCount, int columnCount) { Row = row; Column = column; RowCount = rowCount; ColumnCount = columnCount; }
        public int Row { get; private set; }
        public int Column { get; private set; }
        public int RowCount { get; private set; }
        public int ColumnCount { get; private set; }
    }
}

namespace FarPoint.Win.Spread
{
    /// <summary>
    /// This stub has only two operation modes, and the sheet's mode is never read. FarPoint Spread
    /// also has row and selection modes, and its ReadOnly mode blocks editing.
    /// </summary>
    public enum OperationMode { Normal, ReadOnly }

    public class CellClickEventArgs : EventArgs
    {
        public CellClickEventArgs(int row, int column) { Row = row; Column = column; }
        public int Row { get; private set; }
        public int Column { get; private set; }
    }

    public class SelectionChangingEventArgs : EventArgs
    {
        public SelectionChangingEventArgs(CellRange r) { Range = r; }
        public CellRange Range { get; private set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(CellRange r) { Range = r; }
        public CellRange Range { get; private set; }
    }

    public delegate void CellClickEventHandler(object sender, CellClickEventArgs e);
    public delegate void SelectionChangingEventHandler(object sender, SelectionChangingEventArgs e);
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>One sheet of the grid: a row/column count and cell values (0-based).</summary>
    public class SheetView : ISupportInitialize
    {
        readonly Dictionary<long, object> values = new Dictionary<long, object>();
        internal FpSpread owner;

        public SheetView() { Reset(); }

        public string SheetName { get; set; }
        /// <summary>
        /// The value is stored but changes nothing. This control never lets the user edit a cell,
        /// in any mode.
        /// </summary>
        public OperationMode OperationMode { get; set; }
        public ReferenceStyle ReferenceStyle { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }

        public void Reset()
        {
            values.Clear(); RowCount = 500; ColumnCount = 26;
            OperationMode = OperationMode.Normal; ReferenceStyle = ReferenceStyle.A1;
            owner?.Invalidate();
        }

        public object GetValue(int row, int column) { object v; values.TryGetValue(((long)row << 32) | (uint)column, out v); return v; }
        public void SetValue(int row, int column, object value) { values[((long)row << 32) | (uint)column] = value; owner?.Invalidate(); }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class SheetViewCollection : List<SheetView>
    {
        readonly FpSpread owner;
        internal SheetViewCollection(FpSpread o) { owner = o; }
        public new void AddRange(IEnumerable<SheetView> sheets) { foreach (var s in sheets) { s.owner = owner; Add(s); } owner.Invalidate(); }
    }

    public class FpSpread : Control, ISupportInitialize
    {
        const int HeaderW = 40, CellW = 64, CellH = 20;
        readonly SheetViewCollection sheets;
        int anchorRow = -1, anchorCol = -1;
        CellRange selection;

        public FpSpread() { sheets = new SheetViewCollection(this); DoubleBuffered = true; BackColor = Color.White; }

        public SheetViewCollection Sheets { get { return sheets; } }
        /// <summary>
        /// The shown sheet is always the first one in Sheets, and this property is private.
        /// FarPoint Spread exposes a public ActiveSheet that follows ActiveSheetIndex.
        /// </summary>
        SheetView ActiveSheet { get { return sheets.FirstOrDefault(); } }
        /// <summary>
        /// The flag is stored but no copy or paste keys are handled. FarPoint Spread performs
        /// clipboard operations itself when AutoClipboard is true.
        /// </summary>
        public bool AutoClipboard { get; set; }

        public event CellClickEventHandler CellClick;
        public event SelectionChangingEventHandler SelectionChanging;
        public event SelectionChangedEventHandler SelectionChanged;

        public void BeginInit() { }
        public void EndInit() { }

        // Header row/column hits give -1; a header click selects the whole column/row.
        void HitTest(Point p, out int row, out int col)
        {
            row = p.Y < CellH ? -1 : (p.Y - CellH) / CellH;
            col = p.X < HeaderW ? -1 : (p.X - HeaderW) / CellW;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var sheet = ActiveSheet;
            if (sheet == null) return;
            int r, c; HitTest(e.Location, out r, out c);
            if (r >= sheet.RowCount || c >= sheet.ColumnCount) return;
            if (r >= 0 && c >= 0) CellClick?.Invoke(this, new CellClickEventArgs(r, c));
            anchorRow = r; anchorCol = c;
            Select(new CellRange(Math.Max(r, 0), Math.Max(c, 0), r < 0 ? -1 : 1, c < 0 ? -1 : 1));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button != MouseButtons.Left || anchorRow < 0 || anchorCol < 0) return;
            int r, c; HitTest(e.Location, out r, out c);
            r = Math.Max(0, Math.Min(r, ActiveSheet.RowCount - 1)); c = Math.Max(0, Math.Min(c, ActiveSheet.ColumnCount - 1));
            var next = new CellRange(Math.Min(r, anchorRow), Math.Min(c, anchorCol), Math.Abs(r - anchorRow) + 1, Math.Abs(c - anchorCol) + 1);
            if (selection == null || next.Row != selection.Row || next.Column != selection.Column || next.RowCount != selection.RowCount || next.ColumnCount != selection.ColumnCount)
                Select(next);
        }

        void Select(CellRange r)
        {
            SelectionChanging?.Invoke(this, new SelectionChangingEventArgs(r));
            selection = r;
            Invalidate();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(r));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var sheet = ActiveSheet;
            if (sheet == null) return;
            var g = e.Graphics;
            // Only the rows and columns that fit the control's size are drawn, and there are no
            // scroll bars. The real grid scrolls to reach the rest of the sheet.
            int rows = Math.Min(sheet.RowCount, Height / CellH + 1), cols = Math.Min(sheet.ColumnCount, Width / CellW + 1);
            using (var grid = new Pen(Color.LightGray))
            using (var head = new SolidBrush(Color.Gainsboro))
            using (var sel = new SolidBrush(Color.FromArgb(200, 220, 255)))
            {
                g.FillRectangle(head, 0, 0, Width, CellH);
                g.FillRectangle(head, 0, 0, HeaderW, Height);
                for (int c = 0; c < cols; c++)
                    g.DrawString(sheet.ReferenceStyle == ReferenceStyle.R1C1 ? (c + 1).ToString() : ColName(c), Font, Brushes.Black, HeaderW + c * CellW + 2, 3);
                for (int r = 0; r < rows; r++)
                {
                    g.DrawString((r + 1).ToString(), Font, Brushes.Black, 2, CellH + r * CellH + 3);
                    for (int c = 0; c < cols; c++)
                    {
                        var rect = new System.Drawing.Rectangle(HeaderW + c * CellW, CellH + r * CellH, CellW, CellH);
                        if (Selected(r, c)) g.FillRectangle(sel, rect);
                        g.DrawRectangle(grid, rect);
                        object v = sheet.GetValue(r, c);
                        if (v != null) g.DrawString(Convert.ToString(v), Font, Brushes.Black, new RectangleF(rect.X + 2, rect.Y + 3, rect.Width - 4, rect.Height - 4));
                    }
                }
            }
        }

        bool Selected(int r, int c)
        {
            var s = selection;
            if (s == null) return false;
            bool inRows = s.RowCount == -1 || r >= s.Row && r < s.Row + s.RowCount;
            bool inCols = s.ColumnCount == -1 || c >= s.Column && c < s.Column + s.ColumnCount;
            return inRows && inCols;
        }

        static string ColName(int c)
        {
            string s = "";
            for (c++; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s;
            return s;
        }
    }
}
