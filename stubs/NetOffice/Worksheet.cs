// Stand-in for NetOffice's Excel Worksheet and Excel's sheet: cells, tables (ListObjects), sheet
// names, custom properties, autofilter and pivot tables, in memory (see README, stubs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using NetOffice.ExcelApi.Enums;

namespace NetOffice.ExcelApi
{
    /// <summary>The sheet itself. Worksheet derives from it only to add the indexed form
    /// <c>ws.Range[cell1, cell2]</c>; the method form <c>ws.Range(cell1, cell2)</c> lives here.</summary>
    public class _Worksheet : COMObject
    {
        // Cell errors as callers read them from Value2 (boxed Int32).
        internal const int ErrDiv0 = -2146826281, ErrNA = -2146826246, ErrName = -2146826259, ErrRef = -2146826265, ErrValue = -2146826273;

        internal Workbook workbook;
        internal string name;
        internal Dictionary<long, Cell> cells = new Dictionary<long, Cell>();
        internal HashSet<int> hiddenRows = new HashSet<int>();
        internal List<Area> merges = new List<Area>();
        internal Dictionary<long, List<Range>> arrows = new Dictionary<long, List<Range>>();
        internal ListObjects listObjects;
        internal CustomProperties customProperties = new CustomProperties();
        internal List<ChartObject> chartObjects = new List<ChartObject>();
        internal List<PivotTable> pivotTables = new List<PivotTable>();
        internal AutoFilter sheetFilter;
        internal XlSheetVisibility visible = XlSheetVisibility.xlSheetVisible;
        internal bool protectedContents;
        internal string password;
        internal Range selection;

        internal _Worksheet() { listObjects = new ListObjects((Worksheet)this); }
        Worksheet Self { get { return (Worksheet)this; } }

        internal static long Key(int r, int c) { return ((long)r << 16) | (uint)c; }
        // The add-in reaches Excel from more than one thread; cell data is used under this lock.
        internal static readonly object Sync = new object();

        internal Cell Get(int r, int c) { Cell x; lock (Sync) cells.TryGetValue(Key(r, c), out x); return x; }
        internal Cell Ensure(int r, int c) { lock (Sync) { Cell x = Get(r, c); if (x == null) cells[Key(r, c)] = x = new Cell(); return x; } }
        internal void Put(int r, int c, Cell x) { lock (Sync) { if (x == null) cells.Remove(Key(r, c)); else cells[Key(r, c)] = x; } }
        internal void Touch() { workbook.saved = false; }

        internal object ValueOf(int r, int c) { Cell x = Get(r, c); return x == null ? null : x.Value; }

        /// <summary>Stores what a caller writes to Value2/Formula: "=..." is a formula, numeric text
        /// becomes a number (unless the cell is formatted as text), other values stay as given.</summary>
        internal void SetCell(int r, int c, object v)
        {
            lock (Sync) SetCellLocked(r, c, v);
        }

        void SetCellLocked(int r, int c, object v)
        {
            Cell x = Get(r, c);
            if (v is DateTime) v = ((DateTime)v).ToOADate();
            else if (v is int || v is long || v is float || v is decimal || v is short) v = Convert.ToDouble(v, CultureInfo.InvariantCulture);
            string s = v as string;
            if (s == "") v = s = null;
            if (v == null && (x == null || x.NumberFormat == "General" && x.FontColor == null && x.InteriorColor == null && x.InteriorColorIndex == null && x.Locked && x.Hyperlink == null && x.Validation == null))
            { cells.Remove(Key(r, c)); return; }
            if (x == null) x = Ensure(r, c);
            x.Formula = null;
            double d;
            if (s != null && s.Length > 1 && s[0] == '=' && x.NumberFormat != "@") { x.Formula = s; x.Value = null; }
            else if (s != null && x.NumberFormat != "@" && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) x.Value = d;
            else x.Value = v;
        }

        /// <summary>Evaluates every formula cell of the workbook again.</summary>
        internal void Recalculate()
        {
            lock (Sync)
            foreach (Worksheet ws in workbook.sheets.OfType<Worksheet>())
                foreach (var kv in ws.cells.Where(k => k.Value.Formula != null).ToList())
                {
                    object v = Formulas.Evaluate(kv.Value.Formula, ws);
                    var rg = v as Range;
                    kv.Value.Value = rg == null ? v : rg.sheet.ValueOf(rg.Row, rg.Column);
                }
        }

        internal Dictionary<long, Cell> Snapshot(IEnumerable<Area> areas)
        {
            lock (Sync) return Application.state.RecordingUndo ? cells.ToDictionary(k => k.Key, k => k.Value.Clone()) : null;
        }

        /// <summary>After a content change: recalculation, unsaved state, undo record and SheetChange.</summary>
        internal void Changed(Range target, Dictionary<long, Cell> before)
        {
            Recalculate();
            Touch();
            Application.state.ContentChanged(Self, before);
            Application.state.RaiseSheetChange(Self, target);
        }

        internal Area? MergeOf(int r, int c)
        {
            foreach (var m in merges) if (m.Contains(r, c)) return m;
            return null;
        }

        /// <summary>Inserts (or deletes) the rectangle a, moving the cells beside it down/up (vertical)
        /// or right/left, and moving tables, merges and names with them.</summary>
        internal void ShiftCells(Area a, bool vertical, bool insert)
        {
            var before = Snapshot(new[] { a });
            lock (Sync) ShiftLocked(a, vertical, insert);
            Recalculate();
            Touch();
            Application.state.ContentChanged(Self, before);
            Application.state.RaiseSheetChange(Self, new Range(Self, a));
        }

        void ShiftLocked(Area a, bool vertical, bool insert)
        {
            int n = vertical ? a.Rows : a.Cols;
            var moved = new Dictionary<long, Cell>();
            foreach (var kv in cells)
            {
                int r = (int)(kv.Key >> 16), c = (int)(kv.Key & 0xFFFF);
                int nr = r, nc = c;
                bool inBand = vertical ? c >= a.C1 && c <= a.C2 : r >= a.R1 && r <= a.R2;
                if (inBand)
                {
                    if (vertical) nr = Move(r, a.R1, a.R2, n, insert);
                    else nc = Move(c, a.C1, a.C2, n, insert);
                }
                if (nr < 1 || nc < 1 || nr > Addr.MaxRow || nc > Addr.MaxCol) continue;
                moved[Key(nr, nc)] = kv.Value;
            }
            cells = moved;
            Func<Area, Area?> shift = x => ShiftArea(x, a, vertical, insert, n);
            foreach (var t in listObjects.Items.ToList())
            {
                var na = shift(t.area);
                if (na == null) listObjects.Items.Remove(t); else t.area = na.Value;
            }
            merges = merges.Select(shift).Where(x => x.HasValue).Select(x => x.Value).ToList();
            workbook.ShiftNames(Self, shift);
            foreach (Worksheet ws in workbook.sheets.OfType<Worksheet>())
                foreach (var c in ws.cells.Values)
                    if (c.Formula != null) c.Formula = Formulas.Adjust(c.Formula, ws.name, name, shift);
        }

        static int Move(int p, int lo, int hi, int n, bool insert)
        {
            if (insert) return p >= lo ? p + n : p;
            if (p > hi) return p - n;
            return p >= lo ? 0 : p;
        }

        static Area? ShiftArea(Area x, Area a, bool vertical, bool insert, int n)
        {
            bool overlaps = vertical ? x.C1 <= a.C2 && x.C2 >= a.C1 : x.R1 <= a.R2 && x.R2 >= a.R1;
            if (!overlaps) return x;
            int lo = vertical ? x.R1 : x.C1, hi = vertical ? x.R2 : x.C2, alo = vertical ? a.R1 : a.C1, ahi = vertical ? a.R2 : a.C2;
            if (insert)
            {
                if (alo <= lo) { lo += n; hi += n; } else if (alo <= hi) hi += n;
            }
            else
            {
                int cutLo = Math.Max(lo, alo), cutHi = Math.Min(hi, ahi), cut = Math.Max(0, cutHi - cutLo + 1);
                if (cut == hi - lo + 1) return null;
                if (lo > ahi) { lo -= n; hi -= n; }
                else if (lo >= alo) { lo = alo; hi -= n; }
                else hi -= cut;
            }
            return vertical ? new Area(lo, x.C1, hi, x.C2) : new Area(x.R1, lo, x.R2, hi);
        }

        internal AutoFilter SheetFilter(Area a)
        {
            if (sheetFilter == null || !sheetFilter.AreaOf().Equals(a)) sheetFilter = new AutoFilter(Self, () => a);
            return sheetFilter;
        }

        // ---- members callers use ----

        public Application Application { get { return workbook.app; } }
        public object Parent { get { return workbook; } }

        public string Name
        {
            get { return name; }
            set
            {
                // Only a clash with another sheet's name, ignoring case, is rejected here; Excel
                // also refuses a blank name, one longer than 31 characters, or one with any of : \
                // / ? * [ ].
                if (workbook.sheets.Any(s => s != this && string.Equals(SheetName(s), value, StringComparison.OrdinalIgnoreCase)))
                    throw new COMException("That name is already taken.");
                string old = name;
                name = value;
                workbook.RenameSheetInFormulas(old, value);
                Touch();
            }
        }

        internal static string SheetName(COMObject s) { return s is _Worksheet ? ((_Worksheet)s).name : ((Chart)s).Name; }

        public int Index { get { return workbook.sheets.IndexOf(this) + 1; } }

        public XlSheetVisibility Visible
        {
            get { return visible; }
            set
            {
                if (value != XlSheetVisibility.xlSheetVisible && workbook.sheets.Count(s => s is _Worksheet && ((_Worksheet)s).visible == XlSheetVisibility.xlSheetVisible && s != this) == 0)
                    throw new COMException("A workbook must contain at least one visible worksheet.");
                visible = value; Touch();
            }
        }

        public Range Cells { get { return new Range(Self, new Area(1, 1, Addr.MaxRow, Addr.MaxCol)); } }
        public Range Rows { get { return new Range(Self, new Area(1, 1, Addr.MaxRow, Addr.MaxCol), 1); } }
        public Range Columns { get { return new Range(Self, new Area(1, 1, Addr.MaxRow, Addr.MaxCol), 2); } }

        public Range UsedRange
        {
            get
            {
                if (cells.Count == 0) return new Range(Self, new Area(1, 1, 1, 1));
                int r1 = int.MaxValue, c1 = int.MaxValue, r2 = 0, c2 = 0;
                lock (Sync)
                foreach (long k in cells.Keys)
                {
                    int r = (int)(k >> 16), c = (int)(k & 0xFFFF);
                    r1 = Math.Min(r1, r); c1 = Math.Min(c1, c); r2 = Math.Max(r2, r); c2 = Math.Max(c2, c);
                }
                return new Range(Self, new Area(r1, c1, r2, c2));
            }
        }

        /// <summary>A range from an address/name, or the rectangle spanning two cells or ranges.</summary>
        public Range Range(object Cell1, object Cell2 = null)
        {
            Range a = ToRange(Cell1);
            if (Cell2 == null || Cell2 == Type.Missing) return a;
            Range b = ToRange(Cell2);
            Area x = a.First, y = b.First;
            return new Range(Self, new Area(Math.Min(x.R1, y.R1), Math.Min(x.C1, y.C1), Math.Max(x.R2, y.R2), Math.Max(x.C2, y.C2)));
        }

        public Range get_Range(object Cell1, object Cell2 = null) { return Range(Cell1, Cell2); }

        Range ToRange(object o)
        {
            var r = o as Range;
            if (r != null) return r;
            Range res = Formulas.ResolveRange(Convert.ToString(o), Self);
            if (res == null) throw new COMException("Method 'Range' of object '_Worksheet' failed");
            return res;
        }

        public ListObjects ListObjects { get { return listObjects; } }
        public CustomProperties CustomProperties { get { return customProperties; } }
        public Names Names { get { return new Names(workbook, Self); } }
        public Shapes Shapes { get { return new Shapes(chartObjects.Select(c => new Shape(c))); } }

        public object ChartObjects(object Index = null)
        {
            var all = new ChartObjects(chartObjects);
            return Index == null ? (object)all : all[Index];
        }

        public object PivotTables(object Index = null)
        {
            var all = new PivotTables(pivotTables);
            // A name as Index fails in this stub, because Convert.ToInt32 cannot parse it; Excel's
            // PivotTables also accepts a pivot table's name.
            return Index == null ? (object)all : all[Convert.ToInt32(Index)];
        }

        /// <summary>The sheet's autofilter (outside tables), null when none is on.</summary>
        public AutoFilter AutoFilter { get { return sheetFilter; } }

        public bool AutoFilterMode
        {
            get { return sheetFilter != null; }
            set { if (!value && sheetFilter != null) { sheetFilter.ShowAllData(); sheetFilter = null; } }
        }

        public bool ProtectContents { get { return protectedContents; } }

        public void Protect(object Password = null, params object[] options)
        {
            // Every option after Password is ignored, so this stub always protects contents only;
            // Excel's Protect applies its DrawingObjects, Contents, Scenarios and Allow…
            // arguments.
            protectedContents = true; password = Password as string;
        }

        public void Unprotect(object Password = null)
        {
            if (password != null && password != (Password as string)) throw new COMException("The password you supplied is not correct.");
            protectedContents = false; password = null;
        }

        public void Activate() { workbook.Activate(); workbook.app.state.ActivateSheet(this); }
        public object Select(object Replace = null) { Activate(); return true; }

        public void Delete()
        {
            // Only the total sheet count is checked, so this stub lets the last visible sheet be
            // deleted while hidden sheets remain; Excel refuses to delete the last visible sheet.
            if (workbook.sheets.Count == 1) throw new COMException("A workbook must contain at least one visible sheet.");
            workbook.app.state.RaiseSheetBeforeDelete(this);
            workbook.RemoveSheet(this);
        }

        public void Copy(object Before = null, object After = null)
        {
            var target = (_Worksheet)(Before as COMObject ?? After as COMObject);
            Workbook wb = target != null ? target.workbook : workbook.app.Workbooks.Add();
            var copy = new Worksheet();
            copy.workbook = wb;
            copy.name = wb.UniqueSheetName(name);
            copy.cells = cells.ToDictionary(k => k.Key, k => k.Value.Clone());
            copy.merges = merges.ToList();
            foreach (CustomProperty p in customProperties) copy.customProperties.Add(p.Name, p.Value);
            int at = target == null ? wb.sheets.Count : wb.sheets.IndexOf(target) + (Before != null ? 0 : 1);
            if (target == null) wb.sheets.Clear();
            wb.sheets.Insert(Math.Min(at, wb.sheets.Count), copy);
            foreach (var t in listObjects.Items) copy.listObjects.Items.Add(new ListObject(copy, t.area, wb.UniqueTableName(t.Name)) { showHeaders = t.showHeaders, showTotals = t.showTotals, TableStyle = t.TableStyle });
            wb.saved = false;
            copy.Activate();
        }

        public void Move(object Before = null, object After = null)
        {
            var target = (_Worksheet)(Before as COMObject ?? After as COMObject);
            // With neither Before nor After, this stub does nothing, where Excel moves the sheet
            // into a new workbook. A target in another workbook throws here, while Excel moves the
            // sheet there.
            if (target == null || target == this) return;
            if (target.workbook != workbook) throw new COMException("Move to another workbook is not supported");
            workbook.sheets.Remove(this);
            workbook.sheets.Insert(workbook.sheets.IndexOf(target) + (Before != null ? 0 : 1), this);
            Touch();
        }

        /// <summary>Pastes the clipboard at the selection (a range) or onto the sheet (a chart).</summary>
        public void Paste(object Destination = null, object Link = null)
        {
            var st = workbook.app.state;
            if (st.ClipChart != null) { st.PasteChart(Self); return; }
            Range dest = Destination as Range ?? selection ?? new Range(Self, new Area(1, 1, 1, 1));
            // Link is ignored in this stub; in Excel, Link set to true pastes a link to the source
            // instead of its contents.
            dest.PasteSpecial();
        }

        public void ClearArrows() { arrows.Clear(); }
    }

    public class Worksheet : _Worksheet
    {
        /// <summary>Indexed form <c>ws.Range[cell1, cell2]</c>; the method form is inherited.</summary>
        public new RangeAccessor Range { get { return new RangeAccessor(this); } }
    }

    public class RangeAccessor
    {
        readonly Worksheet ws;
        internal RangeAccessor(Worksheet w) { ws = w; }
        public Range this[object Cell1, object Cell2 = null] { get { return ((_Worksheet)ws).Range(Cell1, Cell2); } }
    }

    // ---------------- tables ----------------

    public class ListObjects : COMObject, IEnumerable<ListObject>
    {
        internal readonly List<ListObject> Items = new List<ListObject>();
        readonly Worksheet sheet;
        internal ListObjects(Worksheet ws) { sheet = ws; }

        public int Count { get { return Items.Count; } }

        public ListObject this[object Index]
        {
            get
            {
                if (Index is string) return Items.FirstOrDefault(t => string.Equals(t.Name, (string)Index, StringComparison.OrdinalIgnoreCase)) ?? throw new COMException("No table named " + Index);
                return Items[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>Makes a table of the source range. Without headers (xlNo) a header row
        /// "Column1".. is inserted above the data, which moves down one row.</summary>
        public ListObject Add(object SourceType = null, object Source = null, object LinkSource = null, object XlListObjectHasHeaders = null, object Destination = null)
        {
            var src = Source as Range ?? sheet.Application.Selection as Range;
            Area a = src.First;
            if (Items.Any(t => t.area.Intersect(a).HasValue)) throw new COMException("A table cannot overlap another table.");
            // Only xlNo counts as no headers here, so xlGuess behaves like xlYes; Excel inspects
            // the first row when given xlGuess. SourceType, LinkSource and Destination are
            // ignored, so only a range source is handled.
            bool noHeaders = XlListObjectHasHeaders is XlYesNoGuess && (XlYesNoGuess)XlListObjectHasHeaders == XlYesNoGuess.xlNo;
            if (noHeaders)
            {
                sheet.ShiftCells(new Area(a.R1, a.C1, a.R1, a.C2), true, true);
                for (int c = a.C1; c <= a.C2; c++) sheet.SetCell(a.R1, c, "Column" + (c - a.C1 + 1));
                a = new Area(a.R1, a.C1, a.R2 + 1, a.C2);
            }
            else
            {
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                for (int c = a.C1; c <= a.C2; c++)
                {
                    string h = Addr.Text(sheet.ValueOf(a.R1, c));
                    if (h == "" || seen.Contains(h)) { h = "Column" + (c - a.C1 + 1); sheet.SetCell(a.R1, c, h); }
                    seen.Add(h);
                }
            }
            var t = new ListObject(sheet, a, sheet.workbook.UniqueTableName("Table1"));
            Items.Add(t);
            sheet.Touch();
            return t;
        }

        public IEnumerator<ListObject> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ListObject : COMObject
    {
        internal Worksheet sheet;
        internal Area area;
        string name;
        AutoFilter autoFilter;
        internal readonly List<KeyValuePair<int, bool>> sortKeys = new List<KeyValuePair<int, bool>>();
        internal ListObject(Worksheet ws, Area a, string n) { sheet = ws; area = a; name = n; ShowAutoFilter = true; ShowAutoFilterDropDown = true; ShowTableStyleRowStripes = true; TableStyle = new TableStyle("TableStyleMedium2"); }

        public string Name
        {
            get { return name; }
            set
            {
                if (sheet.workbook.sheets.OfType<Worksheet>().SelectMany(s => s.listObjects.Items).Any(t => t != this && string.Equals(t.name, value, StringComparison.OrdinalIgnoreCase)))
                    throw new COMException("A table with this name already exists.");
                name = value; sheet.Touch();
            }
        }

        public Range Range { get { return new Range(sheet, area); } }
        public ListColumns ListColumns { get { return new ListColumns(this); } }
        public AutoFilter AutoFilter { get { return autoFilter ?? (autoFilter = new AutoFilter(sheet, () => area)); } }
        public Sort Sort { get { return new Sort(this); } }

        /// <summary>
        /// The setter is internal in this stub, so callers cannot turn a table's filter buttons on
        /// or off; in Excel, ShowAutoFilter is read/write.
        /// </summary>
        public bool ShowAutoFilter { get; internal set; }
        public bool ShowAutoFilterDropDown { get; set; }
        public bool ShowTableStyleColumnStripes { get; set; }
        public bool ShowTableStyleFirstColumn { get; set; }
        public bool ShowTableStyleLastColumn { get; set; }
        public bool ShowTableStyleRowStripes { get; set; }

        internal bool showHeaders = true;
        string[] headerNames;

        /// <summary>Hiding the header row takes it out of the table (its cells are emptied); showing it
        /// puts the names back in the row above, inserting a row there when that row is not empty.</summary>
        public bool ShowHeaders
        {
            get { return showHeaders; }
            set
            {
                if (value == showHeaders) return;
                if (!value)
                {
                    headerNames = Enumerable.Range(area.C1, area.Cols).Select(c => Addr.Text(sheet.ValueOf(area.R1, c))).ToArray();
                    for (int c = area.C1; c <= area.C2; c++) sheet.Put(area.R1, c, null);
                    area = new Area(area.R1 + 1, area.C1, area.R2, area.C2);
                }
                else
                {
                    bool free = area.R1 > 1 && Enumerable.Range(area.C1, area.Cols).All(c => sheet.Get(area.R1 - 1, c) == null);
                    if (!free) sheet.ShiftCells(new Area(area.R1, area.C1, area.R1, area.C2), true, true);
                    area = new Area(area.R1 - 1, area.C1, area.R2, area.C2);
                    for (int c = area.C1; c <= area.C2; c++)
                    {
                        int i = c - area.C1;
                        sheet.SetCell(area.R1, c, headerNames != null && i < headerNames.Length && headerNames[i] != "" ? headerNames[i] : "Column" + (i + 1));
                    }
                }
                showHeaders = value;
                ShowAutoFilter = value;
                sheet.Touch();
            }
        }

        internal bool showTotals;
        /// <summary>Adds the totals row below the data (inserting a row when the one below is not
        /// empty) or removes it.</summary>
        public bool ShowTotals
        {
            get { return showTotals; }
            set
            {
                if (value == showTotals) return;
                showTotals = value;
                if (value)
                {
                    bool free = area.R2 < Addr.MaxRow && Enumerable.Range(area.C1, area.Cols).All(c => sheet.Get(area.R2 + 1, c) == null);
                    if (!free) sheet.ShiftCells(new Area(area.R2 + 1, area.C1, area.R2 + 1, area.C2), true, true);
                    area = new Area(area.R1, area.C1, area.R2 + 1, area.C2);
                }
                else
                {
                    for (int c = area.C1; c <= area.C2; c++) sheet.Put(area.R2, c, null);
                    area = new Area(area.R1, area.C1, area.R2 - 1, area.C2);
                }
                sheet.Touch();
            }
        }

        object tableStyle;
        public object TableStyle
        {
            get { return tableStyle; }
            set { tableStyle = value is string ? new TableStyle((string)value) : value; }
        }

        public void Resize(Range Range)
        {
            Area a = Range.First;
            if (a.R1 != area.R1 || a.C1 != area.C1) throw new COMException("The table must keep its top-left cell.");
            area = a;
            sheet.Touch();
        }

        public void Delete()
        {
            var before = sheet.Snapshot(new[] { area });
            foreach (var p in Range.CellPositions().ToList()) sheet.Put(p.Key, p.Value, null);
            sheet.listObjects.Items.Remove(this);
            sheet.Changed(Range, before);
        }

        public void Unlist() { sheet.listObjects.Items.Remove(this); sheet.Touch(); }
    }

    public class TableStyle
    {
        internal TableStyle(string n) { Name = n; }
        public string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    public class ListColumns : COMObject
    {
        readonly ListObject table;
        internal ListColumns(ListObject t) { table = t; }
        public int Count { get { return table.area.Cols; } }
        public ListColumn this[object Index]
        {
            get
            {
                int i;
                if (Index is string)
                {
                    i = 0;
                    for (int c = table.area.C1; c <= table.area.C2; c++)
                        if (string.Equals(Addr.Text(table.sheet.ValueOf(table.area.R1, c)), (string)Index, StringComparison.OrdinalIgnoreCase)) i = c - table.area.C1 + 1;
                    if (i == 0) throw new COMException("No column named " + Index);
                }
                else i = Convert.ToInt32(Index);
                return new ListColumn(table, i);
            }
        }
    }

    public class ListColumn : COMObject
    {
        readonly ListObject table; readonly int index;
        internal ListColumn(ListObject t, int i) { table = t; index = i; }
        int Col { get { return table.area.C1 + index - 1; } }
        public Range Range { get { return new Range(table.sheet, new Area(table.area.R1, Col, table.area.R2, Col)); } }

        /// <summary>Removes the column from the table, moving the table's cells to its right left.</summary>
        public void Delete()
        {
            if (table.area.Cols == 1) throw new COMException("A table must keep one column.");
            Area a = table.area;
            var before = table.sheet.Snapshot(new[] { a });
            for (int r = a.R1; r <= a.R2; r++)
            {
                for (int c = Col; c < a.C2; c++) table.sheet.Put(r, c, table.sheet.Get(r, c + 1));
                table.sheet.Put(r, a.C2, null);
            }
            table.area = new Area(a.R1, a.C1, a.R2, a.C2 - 1);
            table.sheet.Changed(new Range(table.sheet, a), before);
        }
    }

    /// <summary>Autofilter over a rectangle whose first row holds the headers; rows failing a
    /// column's criteria are hidden.</summary>
    public class AutoFilter : COMObject
    {
        readonly Worksheet sheet;
        readonly Func<Area> area;
        internal readonly SortedDictionary<int, Filter> filters = new SortedDictionary<int, Filter>();
        internal AutoFilter(Worksheet ws, Func<Area> a) { sheet = ws; area = a; }
        internal Area AreaOf() { return area(); }

        public Range Range { get { return new Range(sheet, area()); } }
        public Filters Filters { get { Area a = area(); return new Filters(Enumerable.Range(1, a.Cols).Select(i => filters.ContainsKey(i) ? filters[i] : new Filter())); } }

        internal void Set(int field, object c1, XlAutoFilterOperator op, object c2)
        {
            if (c1 == null) filters.Remove(field);
            else filters[field] = new Filter { Criteria1 = c1, Criteria2 = c2, Operator = op, On = true };
            ApplyFilter();
        }

        public void ShowAllData()
        {
            filters.Clear();
            ApplyFilter();
        }

        public void ApplyFilter()
        {
            Area a = area();
            for (int r = a.R1 + 1; r <= a.R2; r++)
            {
                bool show = filters.All(f => f.Value.Matches(sheet.ValueOf(r, a.C1 + f.Key - 1)));
                if (show) sheet.hiddenRows.Remove(r); else sheet.hiddenRows.Add(r);
            }
        }
    }

    public class Filters : COMObject
    {
        readonly List<Filter> items;
        internal Filters(IEnumerable<Filter> f) { items = f.ToList(); }
        public int Count { get { return items.Count; } }
        public Filter this[int Index] { get { return items[Index - 1]; } }
    }

    public class Filter : COMObject
    {
        public bool On { get; internal set; }
        public object Criteria1 { get; internal set; }
        public object Criteria2 { get; internal set; }
        public XlAutoFilterOperator Operator { get; internal set; }

        internal bool Matches(object v)
        {
            if (Operator == XlAutoFilterOperator.xlFilterValues && Criteria1 is Array)
                return ((Array)Criteria1).Cast<object>().Any(c => Test(Convert.ToString(c), v));
            bool a = Test(Convert.ToString(Criteria1), v);
            if (Criteria2 == null) return a;
            bool b = Test(Convert.ToString(Criteria2), v);
            return Operator == XlAutoFilterOperator.xlOr ? a || b : a && b;
        }

        // "=x", "<>x", ">x", "<x", ">=x", "<=x", or a plain value; * and ? are wildcards.
        static bool Test(string crit, object v)
        {
            string op = "=";
            foreach (string o in new[] { "<>", ">=", "<=", "=", ">", "<" })
                if (crit.StartsWith(o)) { op = o; crit = crit.Substring(o.Length); break; }
            string text = Addr.Text(v);
            double x, y;
            bool num = double.TryParse(crit, NumberStyles.Float, CultureInfo.InvariantCulture, out y) && v is double;
            x = v is double ? (double)v : 0;
            int cmp = num ? x.CompareTo(y) : string.Compare(text, crit, StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "<>": return num ? cmp != 0 : !Like(text, crit);
                case ">": return cmp > 0;
                case "<": return cmp < 0;
                case ">=": return cmp >= 0;
                case "<=": return cmp <= 0;
                default: return num ? cmp == 0 : Like(text, crit);
            }
        }

        static bool Like(string text, string pattern)
        {
            string rx = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(text, rx, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }
    }

    /// <summary>Sort state of a table. The sort keys (SortFields) are kept with the table; Apply sorts
    /// its data rows by them.</summary>
    public class Sort : COMObject
    {
        readonly ListObject table;
        internal Sort(ListObject t) { table = t; }
        public SortFields SortFields { get { return new SortFields(table); } }

        public void Apply()
        {
            var keys = table.sortKeys;
            if (keys.Count == 0) throw new COMException("The sort reference is not valid.");
            Area a = table.area;
            int first = a.R1 + (table.ShowHeaders ? 1 : 0), last = a.R2 - (table.ShowTotals ? 1 : 0);
            var rows = new List<Cell[]>();
            for (int r = first; r <= last; r++)
                rows.Add(Enumerable.Range(a.C1, a.Cols).Select(c => table.sheet.Get(r, c)).ToArray());
            IOrderedEnumerable<Cell[]> sorted = null;
            foreach (var k in keys)
            {
                int i = k.Key - a.C1; bool asc = k.Value;
                Func<Cell[], object> sel = row => row[i] == null ? null : row[i].Value;
                var cmp = Comparer<object>.Create(CompareValues);
                sorted = sorted == null ? (asc ? rows.OrderBy(sel, cmp) : rows.OrderByDescending(sel, cmp)) : (asc ? sorted.ThenBy(sel, cmp) : sorted.ThenByDescending(sel, cmp));
            }
            var list = sorted.ToList();
            for (int r = 0; r < list.Count; r++)
                for (int c = 0; c < a.Cols; c++) table.sheet.Put(first + r, a.C1 + c, list[r][c]);
            table.sheet.Recalculate();
            table.sheet.Touch();
        }

        static int CompareValues(object x, object y)
        {
            if (x == null || y == null) return x == null ? (y == null ? 0 : 1) : -1;
            if (x is double && y is double) return ((double)x).CompareTo((double)y);
            if (x is double) return -1;
            if (y is double) return 1;
            return string.Compare(Addr.Text(x), Addr.Text(y), StringComparison.OrdinalIgnoreCase);
        }
    }

    public class SortFields : COMObject
    {
        readonly ListObject table;
        internal SortFields(ListObject t) { table = t; }
        public int Count { get { return table.sortKeys.Count; } }
        public void Clear() { table.sortKeys.Clear(); }
        /// <summary>Adds a sort key: the key range's column, ascending or descending.</summary>
        public void Add(Range Key, bool Ascending = true) { table.sortKeys.Add(new KeyValuePair<int, bool>(Key.Column, Ascending)); }
    }

    public class CustomProperties : COMObject, IEnumerable
    {
        internal readonly List<CustomProperty> Items = new List<CustomProperty>();
        public int Count { get { return Items.Count; } }
        public CustomProperty this[object Index] { get { return Items[Convert.ToInt32(Index) - 1]; } }
        public CustomProperty Add(string Name, object Value)
        {
            var p = new CustomProperty(this, Name, Value);
            Items.Add(p);
            return p;
        }
        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }
    }

    public class CustomProperty : COMObject
    {
        readonly CustomProperties owner;
        internal CustomProperty(CustomProperties o, string n, object v) { owner = o; Name = n; Value = v; }
        public string Name { get; set; }
        public object Value { get; set; }
        public void Delete() { owner.Items.Remove(this); }
    }

    public class PivotTables : IEnumerable<PivotTable>
    {
        readonly List<PivotTable> items;
        internal PivotTables(List<PivotTable> p) { items = p; }
        public int Count { get { return items.Count; } }
        public PivotTable this[int Index] { get { return items[Index - 1]; } }
        public IEnumerator<PivotTable> GetEnumerator() { return items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A pivot table kept from a workbook file: its name and the cells it covers.</summary>
    public class PivotTable : COMObject
    {
        internal Worksheet sheet; internal Area area;
        public string Name { get; internal set; }
        public Range TableRange2 { get { return new Range(sheet, area); } }
        /// <summary>
        /// This stub only recalculates the workbook's formulas and leaves the pivot table's cells
        /// unchanged; Excel rebuilds the pivot table from its source data.
        /// </summary>
        public object RefreshTable() { sheet.Recalculate(); return true; }
    }
}
