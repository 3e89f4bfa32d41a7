// Stand-in for NetOffice's Excel Range and Excel's cell model: an in-memory rectangle set on a
// Worksheet, written from the project's callers (see README, stubs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using NetOffice.ExcelApi.Enums;

namespace NetOffice.ExcelApi
{
    /// <summary>One rectangle of cells, 1-based and inclusive.</summary>
    internal struct Area
    {
        public int R1, C1, R2, C2;
        public Area(int r1, int c1, int r2, int c2) { R1 = Math.Min(r1, r2); C1 = Math.Min(c1, c2); R2 = Math.Max(r1, r2); C2 = Math.Max(c1, c2); }
        public int Rows { get { return R2 - R1 + 1; } }
        public int Cols { get { return C2 - C1 + 1; } }
        public bool Contains(int r, int c) { return r >= R1 && r <= R2 && c >= C1 && c <= C2; }
        public Area? Intersect(Area o)
        {
            int r1 = Math.Max(R1, o.R1), c1 = Math.Max(C1, o.C1), r2 = Math.Min(R2, o.R2), c2 = Math.Min(C2, o.C2);
            if (r1 > r2 || c1 > c2) return null;
            return new Area(r1, c1, r2, c2);
        }
    }

    /// <summary>One cell's content and format.</summary>
    internal class Cell
    {
        public object Value;
        public string Formula;
        public string NumberFormat = "General";
        public object FontColor, InteriorColor, InteriorColorIndex;
        public bool Locked = true;
        public string Hyperlink, Validation;
        public Cell Clone() { return (Cell)MemberwiseClone(); }
    }

    /// <summary>A1/R1C1 address text and parsing.</summary>
    internal static class Addr
    {
        public const int MaxRow = 1048576, MaxCol = 16384;

        public static string Col(int c)
        {
            var sb = new StringBuilder();
            for (; c > 0; c = (c - 1) / 26) sb.Insert(0, (char)('A' + (c - 1) % 26));
            return sb.ToString();
        }

        public static string Format(Area a, bool rowAbs, bool colAbs, bool r1c1)
        {
            bool wholeCols = a.R1 == 1 && a.R2 == MaxRow, wholeRows = a.C1 == 1 && a.C2 == MaxCol;
            string rp = rowAbs ? "$" : "", cp = colAbs ? "$" : "";
            if (r1c1)
            {
                // RelativeTo is ignored, so relative R1C1 offsets are counted from row 1 and
                // column 1. For example, B3 becomes R[2]C[1]. Excel counts them from the
                // RelativeTo cell.
                Func<int, bool, string, string> part = (n, abs, l) => abs ? l + n : l + "[" + (n - 1) + "]";
                if (wholeCols && !wholeRows) return a.C1 == a.C2 ? part(a.C1, colAbs, "C") : part(a.C1, colAbs, "C") + ":" + part(a.C2, colAbs, "C");
                if (wholeRows && !wholeCols) return a.R1 == a.R2 ? part(a.R1, rowAbs, "R") : part(a.R1, rowAbs, "R") + ":" + part(a.R2, rowAbs, "R");
                string s1 = part(a.R1, rowAbs, "R") + part(a.C1, colAbs, "C");
                return a.R1 == a.R2 && a.C1 == a.C2 ? s1 : s1 + ":" + part(a.R2, rowAbs, "R") + part(a.C2, colAbs, "C");
            }
            if (wholeCols && !wholeRows) return cp + Col(a.C1) + ":" + cp + Col(a.C2);
            if (wholeRows && !wholeCols) return rp + a.R1 + ":" + rp + a.R2;
            string t1 = cp + Col(a.C1) + rp + a.R1;
            return a.R1 == a.R2 && a.C1 == a.C2 ? t1 : t1 + ":" + cp + Col(a.C2) + rp + a.R2;
        }

        public static string SheetPrefix(string name)
        {
            bool plain = name.All(ch => char.IsLetterOrDigit(ch) || ch == '_') && !char.IsDigit(name[0]);
            return (plain ? name : "'" + name.Replace("'", "''") + "'") + "!";
        }

        /// <summary>Splits "Sheet!ref" into sheet name (or null) and the reference.</summary>
        public static string SplitSheet(string text, out string sheet)
        {
            sheet = null;
            int bang = text.LastIndexOf('!');
            if (bang < 0) return text;
            sheet = text.Substring(0, bang).Trim();
            if (sheet.StartsWith("'") && sheet.EndsWith("'") && sheet.Length >= 2) sheet = sheet.Substring(1, sheet.Length - 2).Replace("''", "'");
            return text.Substring(bang + 1);
        }

        /// <summary>Parses one A1 reference (cell, rectangle, whole rows or columns); null if it is none.</summary>
        public static Area? ParseArea(string s)
        {
            s = s.Trim();
            string[] parts = s.Split(':');
            if (parts.Length > 2) return null;
            int r1, c1, r2, c2;
            if (!ParseCell(parts[0], out r1, out c1)) return null;
            if (parts.Length == 1)
            {
                if (r1 == 0 || c1 == 0) return null;
                return new Area(r1, c1, r1, c1);
            }
            if (!ParseCell(parts[1], out r2, out c2)) return null;
            if ((r1 == 0) != (r2 == 0) || (c1 == 0) != (c2 == 0)) return null;
            if (r1 == 0) { r1 = 1; r2 = MaxRow; }
            if (c1 == 0) { c1 = 1; c2 = MaxCol; }
            return new Area(r1, c1, r2, c2);
        }

        // Reads "$A$1", "A", "1"; a missing part is 0.
        static bool ParseCell(string s, out int row, out int col)
        {
            row = 0; col = 0; int i = 0; s = s.Trim().ToUpperInvariant();
            if (i < s.Length && s[i] == '$') i++;
            int start = i;
            while (i < s.Length && s[i] >= 'A' && s[i] <= 'Z') col = col * 26 + (s[i++] - 'A' + 1);
            if (i - start > 3 || col > MaxCol) return false;
            if (i < s.Length && s[i] == '$') i++;
            int rs = i;
            while (i < s.Length && char.IsDigit(s[i])) row = row * 10 + (s[i++] - '0');
            if (i != s.Length || (col == 0 && row == 0) || row > MaxRow) return false;
            if (rs == i) row = 0;
            return true;
        }

        public static string Text(object v)
        {
            if (v == null) return "";
            // "R" gives the round-trip digits, so 0.1+0.2 joined with & reads
            // "0.30000000000000004" in this stub. Excel converts with at most 15 significant
            // digits and gives "0.3".
            if (v is double) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? "TRUE" : "FALSE";
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Base of Range that carries the method forms of Address and Offset (callers reach them
    /// as <c>r.Address(...)</c> and through casts to Range_); Range adds the property forms.</summary>
    public class Range_ : COMObject
    {
        internal readonly Worksheet sheet;
        internal readonly List<Area> areas;
        internal readonly int kind; // 0 cells, 1 rows, 2 columns

        internal Range_(Worksheet ws, IEnumerable<Area> a, int kind)
        {
            sheet = ws; areas = a.ToList(); this.kind = kind;
        }

        internal Area First { get { return areas[0]; } }

        public string Address(object RowAbsolute = null, object ColumnAbsolute = null, object ReferenceStyle = null, object External = null, object RelativeTo = null)
        {
            bool ra = RowAbsolute is bool ? (bool)RowAbsolute : true, ca = ColumnAbsolute is bool ? (bool)ColumnAbsolute : true;
            bool r1c1 = ReferenceStyle is XlReferenceStyle && (XlReferenceStyle)ReferenceStyle == XlReferenceStyle.xlR1C1;
            string text = string.Join(",", areas.Select(a => Addr.Format(a, ra, ca, r1c1)));
            if (External is bool && (bool)External)
                text = "[" + sheet.workbook.Name + "]" + Addr.SheetPrefix(sheet.Name) + text;
            return text;
        }

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, object ReferenceStyle = null, object External = null, object RelativeTo = null)
        {
            return Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);
        }

        public Range Offset(object RowOffset = null, object ColumnOffset = null)
        {
            int dr = RowOffset == null ? 0 : Convert.ToInt32(RowOffset), dc = ColumnOffset == null ? 0 : Convert.ToInt32(ColumnOffset);
            var moved = areas.Select(a => new Area(a.R1 + dr, a.C1 + dc, a.R2 + dr, a.C2 + dc)).ToList();
            if (moved.Any(a => a.R1 < 1 || a.C1 < 1 || a.R2 > Addr.MaxRow || a.C2 > Addr.MaxCol))
                throw new COMException("Offset leaves the sheet");
            return new Range(sheet, moved);
        }
    }

    public class Range : Range_
    {
        internal Range(Worksheet ws, Area a, int kind = 0) : base(ws, new[] { a }, kind) { }
        internal Range(Worksheet ws, IEnumerable<Area> a, int kind = 0) : base(ws, a, kind) { }

        Application App { get { return sheet.Application; } }

        public new string Address { get { return base.Address(); } }
        public string AddressLocal { get { return base.Address(); } }
        public Application Application { get { return App; } }
        public Worksheet Worksheet { get { return sheet; } }
        public object Parent { get { return sheet; } }

        public Areas Areas { get { return new Areas(areas.Select(a => new Range(sheet, a))); } }
        public int Row { get { return First.R1; } }
        public int Column { get { return First.C1; } }
        public Range Rows { get { return new Range(sheet, areas, 1); } }
        public Range Columns { get { return new Range(sheet, areas, 2); } }
        public Range Cells { get { return new Range(sheet, areas, 0); } }

        public int Count
        {
            get
            {
                long n = 0;
                foreach (var a in areas) n += kind == 1 ? a.Rows : kind == 2 ? a.Cols : (long)a.Rows * a.Cols;
                // A whole sheet has 17179869184 cells, so the count is capped at int.MaxValue
                // here. Excel raises an overflow error from Count in that case.
                return (int)Math.Min(n, int.MaxValue);
            }
        }

        /// <summary>Cell at 1-based (row, column) relative to the top-left of the first area;
        /// a single index on a Rows/Columns range picks a whole row/column.</summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                Area a = First;
                int i = Convert.ToInt32(RowIndex);
                if (ColumnIndex == null)
                {
                    if (kind == 1) return new Range(sheet, new Area(a.R1 + i - 1, a.C1, a.R1 + i - 1, a.C2));
                    if (kind == 2) return new Range(sheet, new Area(a.R1, a.C1 + i - 1, a.R2, a.C1 + i - 1));
                    int cols = a.Cols;
                    return new Range(sheet, new Area(a.R1 + (i - 1) / cols, a.C1 + (i - 1) % cols, a.R1 + (i - 1) / cols, a.C1 + (i - 1) % cols));
                }
                int r = a.R1 + i - 1, c = a.C1 + ColumnNumber(ColumnIndex) - 1;
                return new Range(sheet, new Area(r, c, r, c));
            }
        }

        // A column index is a number or column letters ("B").
        static int ColumnNumber(object index)
        {
            var s = index as string;
            int n;
            if (s == null || int.TryParse(s, out n)) return Convert.ToInt32(index);
            var a = Addr.ParseArea(s.ToUpperInvariant() + ":" + s.ToUpperInvariant());
            if (!a.HasValue) throw new COMException("Bad column " + s);
            return a.Value.C1;
        }

        internal IEnumerable<KeyValuePair<int, int>> CellPositions()
        {
            foreach (var a in areas)
                for (int r = a.R1; r <= a.R2; r++)
                    for (int c = a.C1; c <= a.C2; c++)
                        yield return new KeyValuePair<int, int>(r, c);
        }

        // ---- contents ----

        public object Value2
        {
            get { return Read(c => sheet.ValueOf(c.Key, c.Value)); }
            set { Write(value, false); }
        }

        public object Value
        {
            // Value is the same as Value2 in this stub. In Excel, Value returns Date and Currency
            // values for cells with date or currency formats, while Value2 returns the plain
            // double.
            get { return Value2; }
            set { Write(value, false); }
        }

        public object Formula
        {
            get { return Read(c => { Cell x = sheet.Get(c.Key, c.Value); return x == null ? "" : x.Formula ?? Addr.Text(x.Value); }); }
            set { Write(value, true); }
        }

        public object NumberFormat
        {
            // Only the top-left cell is read. Excel returns null when the cells of the range have
            // different number formats.
            get { Cell x = sheet.Get(Row, Column); return x == null ? "General" : x.NumberFormat; }
            set { foreach (var p in CellPositions()) sheet.Ensure(p.Key, p.Value).NumberFormat = Convert.ToString(value); sheet.Touch(); }
        }

        /// <summary>
        /// The raw value is turned into text without the number format or column width. Excel's
        /// Text shows the formatted display, which can be #### in a narrow column.
        /// </summary>
        public string Text { get { return Addr.Text(sheet.ValueOf(Row, Column)); } }

        object Read(Func<KeyValuePair<int, int>, object> get)
        {
            Area a = First;
            if (a.Rows == 1 && a.Cols == 1) return get(new KeyValuePair<int, int>(a.R1, a.C1));
            var arr = (object[,])Array.CreateInstance(typeof(object), new[] { a.Rows, a.Cols }, new[] { 1, 1 });
            for (int r = a.R1; r <= a.R2; r++)
                for (int c = a.C1; c <= a.C2; c++)
                    arr[r - a.R1 + 1, c - a.C1 + 1] = get(new KeyValuePair<int, int>(r, c));
            return arr;
        }

        void Write(object value, bool asFormula)
        {
            var before = sheet.Snapshot(areas);
            var arr = value as Array;
            foreach (var a in areas)
                for (int r = a.R1; r <= a.R2; r++)
                    for (int c = a.C1; c <= a.C2; c++)
                    {
                        object v = value;
                        if (arr != null && arr.Rank == 2)
                        {
                            int i = r - a.R1, j = c - a.C1;
                            int rows = arr.GetLength(0), cols = arr.GetLength(1);
                            if (rows == 1) i = 0;
                            if (cols == 1) j = 0;
                            v = i < rows && j < cols ? arr.GetValue(arr.GetLowerBound(0) + i, arr.GetLowerBound(1) + j) : Worksheet.ErrNA;
                        }
                        else if (arr != null && arr.Rank == 1)
                        {
                            int j = c - a.C1;
                            v = j < arr.Length ? arr.GetValue(arr.GetLowerBound(0) + j) : Worksheet.ErrNA;
                        }
                        sheet.SetCell(r, c, v);
                    }
            sheet.Changed(this, before);
        }

        public object Clear() { return ClearWith(x => null); }
        public object ClearContents() { return ClearWith(x => { var n = x.Clone(); n.Value = null; n.Formula = null; return n; }); }
        public object ClearFormats()
        {
            foreach (var p in CellPositions())
            {
                Cell x = sheet.Get(p.Key, p.Value);
                if (x == null) continue;
                var n = new Cell { Value = x.Value, Formula = x.Formula, Hyperlink = x.Hyperlink, Validation = x.Validation };
                sheet.Put(p.Key, p.Value, n);
            }
            sheet.Touch();
            return true;
        }

        object ClearWith(Func<Cell, Cell> f)
        {
            var before = sheet.Snapshot(areas);
            foreach (var p in CellPositions().ToList())
            {
                Cell x = sheet.Get(p.Key, p.Value);
                if (x != null) sheet.Put(p.Key, p.Value, f(x));
            }
            sheet.Changed(this, before);
            return true;
        }

        // ---- formats read back by callers ----
        public Font Font { get { return new Font(this); } }
        public Interior Interior { get { return new Interior(this); } }
        public object Locked
        {
            // Only the top-left cell is read. Excel returns null when the range mixes locked and
            // unlocked cells.
            get { Cell x = sheet.Get(Row, Column); return x == null || x.Locked; }
            set { foreach (var p in CellPositions()) sheet.Ensure(p.Key, p.Value).Locked = Convert.ToBoolean(value); }
        }
        public Hyperlinks Hyperlinks { get { return new Hyperlinks(CellPositions().Select(p => sheet.Get(p.Key, p.Value)).Where(x => x != null && x.Hyperlink != null).Select(x => x.Hyperlink)); } }
        public Validation Validation { get { return new Validation(this); } }

        public object MergeCells { get { return sheet.MergeOf(Row, Column) != null; } }
        public Range MergeArea { get { var m = sheet.MergeOf(Row, Column); return m == null ? new Range(sheet, new Area(Row, Column, Row, Column)) : new Range(sheet, m.Value); } }

        public ListObject ListObject { get { return sheet.listObjects.Items.FirstOrDefault(t => t.area.Contains(Row, Column)); } }

        // ---- structure ----

        public object Copy(object Destination = null)
        {
            if (Destination == null) { App.state.SetClipboard(this, XlCutCopyMode.xlCopy); return true; }
            ((Range)Destination).PasteFrom(this, XlPasteType.xlPasteAll, false);
            return true;
        }

        public object Cut(object Destination = null)
        {
            if (Destination == null) { App.state.SetClipboard(this, XlCutCopyMode.xlCut); return true; }
            ((Range)Destination).PasteFrom(this, XlPasteType.xlPasteAll, true);
            return true;
        }

        public object PasteSpecial(object Paste = null, object Operation = null, object SkipBlanks = null, object Transpose = null)
        {
            var clip = App.state.ClipRange;
            if (clip == null) throw new COMException("PasteSpecial method of Range class failed");
            // Operation, SkipBlanks and Transpose are ignored in this stub. Excel applies them
            // during the paste.
            PasteFrom(clip, Paste is XlPasteType ? (XlPasteType)Paste : XlPasteType.xlPasteAll, App.state.CutCopyMode == XlCutCopyMode.xlCut);
            return true;
        }

        /// <summary>Copies (or moves) the source's first area to this range's top-left cell; relative
        /// references in formulas shift with the move.</summary>
        internal void PasteFrom(Range src, XlPasteType how, bool move)
        {
            Area s = src.First;
            int dr = Row - s.R1, dc = Column - s.C1;
            // The destination is always the source's size at this range's top-left cell. Excel
            // tiles the copied block when the selected destination is an exact multiple of it, for
            // example a 1x1 copy pasted into A1:A5 fills all five cells.
            var dest = new Area(s.R1 + dr, s.C1 + dc, s.R2 + dr, s.C2 + dc);
            var before = sheet.Snapshot(new[] { dest });
            Dictionary<long, Cell> srcBefore = move ? src.sheet.Snapshot(new[] { s }) : null;
            lock (Worksheet.Sync) PasteLocked(src, s, how, move, dr, dc);
            if (move && (src.sheet != sheet || !dest.Intersect(s).HasValue)) src.sheet.Changed(new Range(src.sheet, s), srcBefore);
            sheet.Changed(new Range(sheet, dest), before);
        }

        void PasteLocked(Range src, Area s, XlPasteType how, bool move, int dr, int dc)
        {
            var copied = new Dictionary<long, Cell>();
            for (int r = s.R1; r <= s.R2; r++)
                for (int c = s.C1; c <= s.C2; c++)
                {
                    Cell x = src.sheet.Get(r, c);
                    copied[Worksheet.Key(r, c)] = x == null ? null : x.Clone();
                }
            if (move)
            {
                foreach (var p in src.CellPositions().ToList()) src.sheet.Put(p.Key, p.Value, null);
                App.state.ClearClipboard();
                // A table wholly inside the cut cells moves with them.
                foreach (var t in src.sheet.listObjects.Items.Where(t => s.Contains(t.area.R1, t.area.C1) && s.Contains(t.area.R2, t.area.C2)).ToList())
                {
                    src.sheet.listObjects.Items.Remove(t);
                    t.sheet = sheet;
                    t.area = new Area(t.area.R1 + dr, t.area.C1 + dc, t.area.R2 + dr, t.area.C2 + dc);
                    sheet.listObjects.Items.Add(t);
                }
            }
            for (int r = s.R1; r <= s.R2; r++)
                for (int c = s.C1; c <= s.C2; c++)
                {
                    Cell x = copied[Worksheet.Key(r, c)];
                    if (x != null && x.Formula != null)
                    {
                        if (!move) x.Formula = Formulas.Shift(x.Formula, dr, dc);
                        if (how == XlPasteType.xlPasteValuesAndNumberFormats) x.Formula = null;
                    }
                    if (x != null && how == XlPasteType.xlPasteValuesAndNumberFormats)
                    {
                        Cell old = sheet.Get(r + dr, c + dc) ?? new Cell();
                        old = old.Clone(); old.Value = x.Value; old.Formula = null; old.NumberFormat = x.NumberFormat;
                        x = old;
                    }
                    sheet.Put(r + dr, c + dc, x);
                }
        }

        public object Insert(object Shift = null, object CopyOrigin = null)
        {
            Area a = First;
            bool down = Shift is XlInsertShiftDirection ? (XlInsertShiftDirection)Shift == XlInsertShiftDirection.xlShiftDown
                : !(a.R1 == 1 && a.R2 == Addr.MaxRow) && (a.C1 == 1 && a.C2 == Addr.MaxCol || a.Cols >= a.Rows);
            sheet.ShiftCells(a, down, true);
            return true;
        }

        public object Delete(object Shift = null)
        {
            Area a = First;
            bool up = Shift is XlDeleteShiftDirection ? (XlDeleteShiftDirection)Shift == XlDeleteShiftDirection.xlShiftUp
                : Shift is XlDirection ? (XlDirection)Shift == XlDirection.xlUp
                : !(a.R1 == 1 && a.R2 == Addr.MaxRow) && (a.C1 == 1 && a.C2 == Addr.MaxCol || a.Cols >= a.Rows);
            sheet.ShiftCells(a, up, false);
            return true;
        }

        public object Select()
        {
            sheet.Activate();
            App.state.Select(sheet, this);
            return true;
        }

        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            var visible = new List<Area>();
            // Only hidden rows are removed, and the Value argument is unused. Excel's
            // xlCellTypeVisible also drops cells in hidden columns.
            foreach (var a in areas)
                for (int r = a.R1; r <= a.R2; r++)
                    if (!sheet.hiddenRows.Contains(r)) visible.Add(new Area(r, a.C1, r, a.C2));
            if (visible.Count == 0) throw new COMException("No cells were found.");
            return new Range(sheet, Merge(visible));
        }

        // Joins vertically adjacent rows of equal width back into rectangles.
        static List<Area> Merge(List<Area> rows)
        {
            var res = new List<Area>();
            foreach (var a in rows)
            {
                if (res.Count > 0)
                {
                    var l = res[res.Count - 1];
                    if (l.C1 == a.C1 && l.C2 == a.C2 && l.R2 + 1 == a.R1) { res[res.Count - 1] = new Area(l.R1, l.C1, a.R2, l.C2); continue; }
                }
                res.Add(a);
            }
            return res;
        }

        // ---- autofilter on a plain range: field is 1-based within the range's columns ----
        public object AutoFilter(object Field = null, object Criteria1 = null, object Operator = null, object Criteria2 = null, object VisibleDropDown = null)
        {
            ListObject t = ListObject;
            AutoFilter af = t != null ? t.AutoFilter : sheet.SheetFilter(First);
            // With no Field, this stub shows all rows and keeps the filter. Excel's AutoFilter
            // with all arguments omitted turns the AutoFilter arrows off. VisibleDropDown is
            // ignored here.
            if (Field == null) { af.ShowAllData(); return true; }
            af.Set(Convert.ToInt32(Field), Criteria1, Operator is XlAutoFilterOperator ? (XlAutoFilterOperator)Operator : 0, Criteria2);
            return true;
        }

        // ---- formula auditing ----
        public Range Precedents
        {
            get
            {
                // Only references written directly in these cells' formulas are collected, with a
                // case-sensitive sheet name match. Excel's Precedents also includes indirect
                // precedents on the sheet.
                var found = new List<Area>();
                foreach (var p in CellPositions())
                {
                    Cell x = sheet.Get(p.Key, p.Value);
                    if (x != null && x.Formula != null)
                        foreach (var rf in Formulas.References(x.Formula))
                            if (rf.Key == null || rf.Key == sheet.Name) found.Add(rf.Value);
                }
                if (found.Count == 0) throw new COMException("No cells were found.");
                return new Range(sheet, found);
            }
        }

        public Range Dependents
        {
            get
            {
                // Only direct dependents are used. Excel's Dependents also includes cells that
                // depend on this range indirectly.
                var found = DirectDependents().Select(d => d.First).ToList();
                if (found.Count == 0) throw new COMException("No cells were found.");
                return new Range(sheet, found);
            }
        }

        /// <summary>Formula cells (on any sheet of the workbook) that refer to this range, in sheet then
        /// row order.</summary>
        internal List<Range> DirectDependents()
        {
            var res = new List<Range>();
            lock (Worksheet.Sync)
            foreach (Worksheet ws in sheet.workbook.sheets.OfType<Worksheet>())
                foreach (var kv in ws.cells.OrderBy(k => k.Key).ToList())
                {
                    if (kv.Value.Formula == null) continue;
                    int r = (int)(kv.Key >> 16), c = (int)(kv.Key & 0xFFFF);
                    foreach (var rf in Formulas.References(kv.Value.Formula))
                        if ((rf.Key ?? ws.Name) == sheet.Name && areas.Any(a => a.Intersect(rf.Value).HasValue))
                        { res.Add(new Range(ws, new Area(r, c, r, c))); break; }
                }
            return res;
        }

        public object ShowDependents(object Remove = null)
        {
            if (Remove is bool && (bool)Remove) sheet.arrows.Clear();
            else foreach (var p in CellPositions())
                {
                    var from = new Range(sheet, new Area(p.Key, p.Value, p.Key, p.Value));
                    var deps = from.DirectDependents();
                    if (deps.Count > 0) sheet.arrows[Worksheet.Key(p.Key, p.Value)] = deps;
                }
            return true;
        }

        /// <summary>Follows a dependent arrow drawn by ShowDependents. Arrow n is the n-th arrow level
        /// out of this cell (1 = direct dependents); link k is its k-th target. Past the last link it
        /// lands back on this cell.</summary>
        public object NavigateArrow(object TowardPrecedent = null, object ArrowNumber = null, object LinkNumber = null)
        {
            List<Range> deps;
            // TowardPrecedent is ignored, so only dependent arrows are followed. Excel follows
            // precedent arrows when it is true.
            int arrow = Convert.ToInt32(ArrowNumber ?? 1), link = Convert.ToInt32(LinkNumber ?? 1);
            if (!sheet.arrows.TryGetValue(Worksheet.Key(Row, Column), out deps))
                throw new COMException("NavigateArrow method of Range class failed");
            if (arrow != 1 || link < 1 || link > deps.Count) { Select(); return this; }
            var target = deps[link - 1];
            target.Select();
            return target;
        }
    }

    public class Areas : IEnumerable
    {
        readonly List<Range> items;
        internal Areas(IEnumerable<Range> r) { items = r.ToList(); }
        public int Count { get { return items.Count; } }
        public Range this[int index] { get { return items[index - 1]; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Font
    {
        readonly Range range;
        internal Font(Range r) { range = r; }
        public object Color
        {
            // An unformatted cell gives null in this stub, where Excel returns 0 for the automatic
            // font colour. Only the top-left cell is read, where Excel returns null for mixed
            // colours.
            get { Cell x = range.sheet.Get(range.Row, range.Column); return x == null ? null : x.FontColor; }
            set { foreach (var p in range.CellPositions()) range.sheet.Ensure(p.Key, p.Value).FontColor = value; range.sheet.Touch(); }
        }
    }

    public class Interior
    {
        readonly Range range;
        internal Interior(Range r) { range = r; }
        public object Color
        {
            // An unformatted cell gives null in this stub, where Excel reports 16777215 for no
            // fill.
            get { Cell x = range.sheet.Get(range.Row, range.Column); return x == null ? null : x.InteriorColor; }
            set { foreach (var p in range.CellPositions()) range.sheet.Ensure(p.Key, p.Value).InteriorColor = value; range.sheet.Touch(); }
        }
        public object ColorIndex
        {
            // An unformatted cell gives null here, where Excel reports xlColorIndexNone (-4142).
            get { Cell x = range.sheet.Get(range.Row, range.Column); return x == null ? null : x.InteriorColorIndex; }
            set { foreach (var p in range.CellPositions()) range.sheet.Ensure(p.Key, p.Value).InteriorColorIndex = value; range.sheet.Touch(); }
        }
    }

    public class Hyperlink
    {
        internal Hyperlink(string a) { Address = a; }
        public string Address { get; set; }
    }

    public class Hyperlinks
    {
        readonly List<Hyperlink> items;
        internal Hyperlinks(IEnumerable<string> a) { items = a.Select(x => new Hyperlink(x)).ToList(); }
        public int Count { get { return items.Count; } }
        public Hyperlink this[int index] { get { return items[index - 1]; } }
    }

    public class Validation
    {
        readonly Range range;
        internal Validation(Range r) { range = r; }
        public void Delete() { foreach (var p in range.CellPositions()) { Cell x = range.sheet.Get(p.Key, p.Value); if (x != null) x.Validation = null; } }
    }
}
