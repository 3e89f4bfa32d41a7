// Stand-in for NetOffice's Excel Workbook(s), Sheets and Names, and for Excel's workbook files: a
// workbook is saved and opened in an XML format of this stand-in's own (see README, stubs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using NetOffice.ExcelApi.Enums;

namespace NetOffice.ExcelApi
{
    public class _Workbook : COMObject
    {
        internal Application app;
        internal string name, path = "";
        internal readonly List<COMObject> sheets = new List<COMObject>();
        internal readonly List<NameItem> names = new List<NameItem>();
        internal readonly Dictionary<string, object> docProps = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal bool saved = true;
        internal COMObject activeSheet;
        internal Window window;

        Workbook Self { get { return (Workbook)this; } }

        public string Name { get { return name; } }
        public string Path { get { return path; } }
        public string FullName { get { return path == "" ? name : System.IO.Path.Combine(path, name); } }
        public bool Saved { get { return saved; } set { saved = value; } }
        public Application Application { get { return app; } }
        public object Parent { get { return app; } }
        /// <summary>
        /// HasVBProject is always false in this stub, whereas Excel reports true when the workbook
        /// contains a VBA project.
        /// </summary>
        public bool HasVBProject { get { return false; } }
        public bool ProtectStructure { get; internal set; }
        public bool CheckCompatibility { get; set; }

        public Sheets Worksheets { get { return new Sheets(Self, 1); } }
        public Sheets Sheets { get { return new Sheets(Self, 0); } }
        public Sheets Charts { get { return new Sheets(Self, 2); } }
        public Names Names { get { return new Names(Self, null); } }
        public object ActiveSheet { get { return activeSheet; } }
        public object CustomDocumentProperties { get { return new OfficeApi.DocumentProperties(docProps, () => saved = false); } }
        public Windows Windows { get { return new Windows(new[] { window }); } }

        public void Activate() { app.state.ActivateWorkbook(Self); }

        /// <summary>Closes the workbook after WorkbookBeforeClose (which may cancel); saves first when
        /// SaveChanges is true, under Filename when given.</summary>
        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            bool cancel = false;
            app.state.RaiseWorkbookBeforeClose(Self, ref cancel);
            if (cancel) return;
            // When SaveChanges is omitted, the stub closes the workbook without saving and
            // discards unsaved changes without asking; Excel prompts the user in that case if the
            // workbook has changes. RouteWorkbook is ignored.
            if (SaveChanges is bool && (bool)SaveChanges)
            {
                if (Filename is string) SaveAs(Filename); else Save();
            }
            app.state.RemoveWorkbook(Self);
        }

        public void Save()
        {
            if (path == "") { SaveAs(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), name + ".xlsx")); return; }
            SaveTo(FullName, true);
        }

        public void SaveAs(object Filename, object FileFormat = null, params object[] more)
        {
            string full = System.IO.Path.GetFullPath(Convert.ToString(Filename));
            if (SaveTo(full, true))
            {
                path = System.IO.Path.GetDirectoryName(full);
                name = System.IO.Path.GetFileName(full);
            }
        }

        public void SaveCopyAs(object Filename) { WorkbookFile.Write(Self, System.IO.Path.GetFullPath(Convert.ToString(Filename))); }

        bool SaveTo(string file, bool events)
        {
            bool cancel = false;
            app.state.RaiseWorkbookBeforeSave(Self, false, ref cancel);
            if (cancel) return false;
            bool ok = true;
            try { WorkbookFile.Write(Self, file); saved = true; }
            catch (IOException) { ok = false; }
            app.state.RaiseWorkbookAfterSave(Self, ok);
            if (!ok) throw new COMException("Cannot save " + file);
            return true;
        }

        // ---- helpers used by sheets ----

        internal Worksheet NewWorksheet(string n)
        {
            var ws = new Worksheet { workbook = Self };
            ws.name = UniqueSheetName(n);
            return ws;
        }

        internal string UniqueSheetName(string wanted)
        {
            Func<string, bool> taken = n => sheets.Any(s => string.Equals(_Worksheet.SheetName(s), n, StringComparison.OrdinalIgnoreCase));
            if (!taken(wanted)) return wanted;
            string stem = wanted.TrimEnd("0123456789".ToCharArray());
            if (stem != wanted && (stem == "Sheet" || stem == "Chart"))
            {
                for (int i = 1; ; i++) if (!taken(stem + i)) return stem + i;
            }
            for (int i = 2; ; i++) if (!taken(wanted + " (" + i + ")")) return wanted + " (" + i + ")";
        }

        internal string UniqueTableName(string wanted)
        {
            var all = new HashSet<string>(app.state.workbooks.SelectMany(w => w.sheets.OfType<Worksheet>()).SelectMany(s => s.listObjects.Items).Select(t => t.Name), StringComparer.OrdinalIgnoreCase);
            if (!all.Contains(wanted)) return wanted;
            string stem = wanted.TrimEnd("0123456789".ToCharArray());
            for (int i = 1; ; i++) if (!all.Contains(stem + i)) return stem + i;
        }

        internal void RemoveSheet(COMObject s)
        {
            int i = sheets.IndexOf(s);
            sheets.Remove(s);
            names.RemoveAll(n => n.scope == s);
            saved = false;
            if (activeSheet == s) app.state.ActivateSheet(sheets[Math.Max(0, i - 1)]);
            else Recalc();
        }

        internal void Recalc() { var ws = sheets.OfType<Worksheet>().FirstOrDefault(); if (ws != null) ws.Recalculate(); }

        internal Name FindName(string text, Worksheet ws)
        {
            return names.FirstOrDefault(n => n.scope == ws && string.Equals(n.shortName, text, StringComparison.OrdinalIgnoreCase))
                ?? names.FirstOrDefault(n => n.scope == null && string.Equals(n.shortName, text, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Moves the areas of names that refer to cells of ws, as cells are inserted/deleted.</summary>
        internal void ShiftNames(Worksheet ws, Func<Area, Area?> shift)
        {
            foreach (var n in names)
                if (n.refersTo != null) n.refersTo = Formulas.Adjust(n.refersTo, null, ws.name, shift);
        }

        internal void RenameSheetInFormulas(string oldName, string newName)
        {
            if (oldName == null) return;
            string o1 = Addr.SheetPrefix(oldName), n1 = Addr.SheetPrefix(newName);
            foreach (var n in names) if (n.refersTo != null) n.refersTo = n.refersTo.Replace(o1, n1);
            foreach (Worksheet ws in sheets.OfType<Worksheet>())
                foreach (var c in ws.cells.Values) if (c.Formula != null) c.Formula = c.Formula.Replace(o1, n1);
        }
    }

    public class Workbook : _Workbook { }

    public class Sheets : IEnumerable
    {
        readonly Workbook wb;
        readonly int kind; // 0 all sheets, 1 worksheets, 2 chart sheets
        internal Sheets(Workbook w, int k) { wb = w; kind = k; }

        List<COMObject> Items { get { return wb.sheets.Where(s => kind == 0 || (kind == 1) == (s is Worksheet)).ToList(); } }

        public int Count { get { return Items.Count; } }

        public object this[object Index]
        {
            get
            {
                var items = Items;
                if (Index is string)
                {
                    var s = items.FirstOrDefault(x => string.Equals(_Worksheet.SheetName(x), (string)Index, StringComparison.OrdinalIgnoreCase));
                    if (s == null) throw new COMException("Subscript out of range");
                    return s;
                }
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > items.Count) throw new COMException("Subscript out of range");
                return items[i - 1];
            }
        }

        /// <summary>Adds Count new sheets (worksheets, or chart sheets for the Charts collection)
        /// before Before / after After (default: before the active sheet); the last one becomes
        /// active and is returned.</summary>
        public object Add(object Before = null, object After = null, object Count = null, object Type = null)
        {
            var before = Before as COMObject; var after = After as COMObject;
            int at = before != null ? wb.sheets.IndexOf(before) : after != null ? wb.sheets.IndexOf(after) + 1
                : Math.Max(0, wb.sheets.IndexOf(wb.activeSheet));
            int n = Count == null || Count == System.Type.Missing || Count == System.Reflection.Missing.Value ? 1 : Convert.ToInt32(Count);
            COMObject added = null;
            for (int i = 0; i < n; i++)
            {
                // The Type argument is ignored and the collection's kind alone decides what is
                // added. Excel's Sheets.Add uses Type, for example xlChart, to choose the kind of
                // sheet.
                added = kind == 2 ? (COMObject)new Chart(wb, wb.UniqueSheetName("Chart1")) : wb.NewWorksheet("Sheet1");
                wb.sheets.Insert(at++, added);
            }
            wb.saved = false;
            wb.app.state.ActivateSheet(added);
            return added;
        }

        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Workbooks : COMObject, IEnumerable
    {
        readonly Application app;
        internal Workbooks(Application a) { app = a; }
        List<Workbook> Items { get { return app.state.workbooks; } }

        public int Count { get { return Items.Count; } }

        public Workbook this[object Index]
        {
            get
            {
                if (Index is string)
                    return Items.FirstOrDefault(w => string.Equals(w.Name, (string)Index, StringComparison.OrdinalIgnoreCase) || string.Equals(w.FullName, (string)Index, StringComparison.OrdinalIgnoreCase))
                        ?? throw new COMException("Subscript out of range");
                // An index outside 1..Count raises ArgumentOutOfRangeException from the list. The
                // string branch here and Excel report a "Subscript out of range" error instead.
                return Items[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>A new workbook with one worksheet ("BookN"), or a copy of a template file when
        /// Template is a path; raises NewWorkbook and activates it.</summary>
        public Workbook Add(object Template = null)
        {
            Workbook wb;
            // A Template that is not an existing file path, such as an XlWBATemplate constant, is
            // ignored and gives a single worksheet. Excel honours such constants, for example
            // making a chart sheet, and otherwise uses SheetsInNewWorkbook for the sheet count.
            if (Template is string && File.Exists((string)Template)) { wb = WorkbookFile.Read(app, (string)Template); wb.path = ""; }
            else
            {
                wb = new Workbook { app = app };
                wb.sheets.Add(wb.NewWorksheet("Sheet1"));
                wb.activeSheet = wb.sheets[0];
            }
            // A workbook made from a template is also named "BookN" here. Excel names it after the
            // template file with a number appended.
            wb.name = "Book" + (++app.state.bookCounter);
            wb.saved = true;
            app.state.AddWorkbook(wb);
            app.state.RaiseNewWorkbook(wb);
            wb.Activate();
            return wb;
        }

        /// <summary>Opens a workbook file written by this stand-in; an open workbook of the same full
        /// name is returned as it is. Raises WorkbookOpen and activates it.</summary>
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, params object[] more)
        {
            // UpdateLinks, ReadOnly and the other arguments are ignored, so the opened workbook is
            // always writable. In Excel, ReadOnly set to true opens the workbook read-only.
            string full = System.IO.Path.GetFullPath(Filename);
            var open = Items.FirstOrDefault(w => string.Equals(w.FullName, full, StringComparison.OrdinalIgnoreCase));
            if (open != null) { open.Activate(); return open; }
            Workbook wb = WorkbookFile.Read(app, full);
            wb.path = System.IO.Path.GetDirectoryName(full);
            wb.name = System.IO.Path.GetFileName(full);
            wb.saved = true;
            app.state.AddWorkbook(wb);
            app.state.RaiseWorkbookOpen(wb);
            wb.Activate();
            return wb;
        }

        public void Close()
        {
            // Every workbook is closed without saving, and changes are discarded silently. Excel's
            // Workbooks.Close asks about workbooks with unsaved changes.
            foreach (var wb in Items.ToList()) wb.Close(false);
        }

        public IEnumerator GetEnumerator() { return Items.ToList().GetEnumerator(); }
    }

    /// <summary>A defined name. An interface because it has a member called Name.</summary>
    public interface Name : IDisposable
    {
        string Name { get; }
        string NameLocal { get; }
        object RefersTo { get; set; }
        object RefersToLocal { get; }
        Range RefersToRange { get; }
        bool Visible { get; set; }
        void Delete();
    }

    internal class NameItem : COMObject, Name
    {
        internal Workbook wb;
        internal Worksheet scope;
        internal string shortName, refersTo;

        public string Name { get { return scope == null ? shortName : Addr.SheetPrefix(scope.Name) + shortName; } }
        public string NameLocal { get { return Name; } }
        public object RefersTo { get { return refersTo; } set { refersTo = Names.Formula(value); wb.saved = false; wb.Recalc(); } }
        public object RefersToLocal { get { return refersTo; } }
        public bool Visible { get; set; } = true;

        public Range RefersToRange
        {
            get
            {
                Range r = Formulas.ResolveRange(refersTo, scope ?? wb.sheets.OfType<Worksheet>().First());
                if (r == null) throw new COMException("RefersToRange: the name does not refer to a range");
                return r;
            }
        }

        public void Delete() { wb.names.Remove(this); wb.saved = false; wb.Recalc(); }
    }

    public class Names : COMObject, IEnumerable
    {
        readonly Workbook wb; readonly Worksheet scope;
        internal Names(Workbook w, Worksheet s) { wb = w; scope = s; }

        IEnumerable<NameItem> Items { get { return wb.names.Where(n => scope == null || n.scope == scope).ToList(); } }

        public int Count { get { return Items.Count(); } }

        internal static string Formula(object refersTo)
        {
            var r = refersTo as Range;
            if (r != null) return "=" + Addr.SheetPrefix(r.sheet.Name) + r.Address;
            string s = Convert.ToString(refersTo, CultureInfo.InvariantCulture);
            return s.StartsWith("=") ? s : "=" + s;
        }

        /// <summary>Defines (or redefines) a name in this collection's scope. "Sheet!name" scopes it to
        /// that sheet.</summary>
        public Name Add(object Name = null, object RefersTo = null, object Visible = null, params object[] more)
        {
            string n = Convert.ToString(Name);
            Worksheet sc = scope;
            string sheetName;
            string shortName = Addr.SplitSheet(n, out sheetName);
            if (sheetName != null) sc = (Worksheet)wb.Worksheets[sheetName];
            if (shortName.Length == 0 || char.IsDigit(shortName[0]) || shortName.Any(ch => !(char.IsLetterOrDigit(ch) || ch == '_' || ch == '.' || ch == '\\')) || Addr.ParseArea(shortName).HasValue)
                throw new COMException("The name that you entered is not valid.");
            wb.names.RemoveAll(x => x.scope == sc && string.Equals(x.shortName, shortName, StringComparison.OrdinalIgnoreCase));
            var item = new NameItem { wb = wb, scope = sc, shortName = shortName, refersTo = Formula(RefersTo) };
            if (Visible is bool) item.Visible = (bool)Visible;
            wb.names.Add(item);
            wb.saved = false;
            wb.Recalc();
            return item;
        }

        public IEnumerator GetEnumerator() { return Items.Cast<Name>().GetEnumerator(); }
    }

    /// <summary>The stand-in's workbook file: one XML document with sheets, cells, tables, names and
    /// properties.</summary>
    internal static class WorkbookFile
    {
        static string Val(object v, out string type)
        {
            type = v is double ? "n" : v is bool ? "b" : v is int ? "e" : "s";
            return Addr.Text(v);
        }

        static object Parse(string text, string type)
        {
            switch (type)
            {
                case "n": return double.Parse(text, CultureInfo.InvariantCulture);
                case "b": return text == "TRUE";
                case "e": return int.Parse(text, CultureInfo.InvariantCulture);
                case "null": return null;
                default: return text;
            }
        }

        static XElement Value(string tag, object v)
        {
            string t; string s = Val(v, out t);
            return v == null ? null : new XElement(tag, new XAttribute("t", t), s);
        }

        static object Value(XElement e) { return e == null ? null : Parse(e.Value, (string)e.Attribute("t")); }

        static XAttribute Attr(string n, object v) { return v == null ? null : new XAttribute(n, v); }

        static string AreaText(Area a) { return Addr.Format(a, false, false, false); }

        public static void Write(Workbook wb, string file)
        {
            XElement doc;
            lock (Worksheet.Sync) doc = Document(wb);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            doc.Save(file);
        }

        static XElement Document(Workbook wb)
        {
            return new XElement("workbook",
                wb.docProps.Select(p => Value("docprop", p.Value)?.AddName(p.Key)),
                wb.names.Select(n => new XElement("name", Attr("name", n.shortName), Attr("scope", n.scope?.Name), Attr("refersTo", n.refersTo), Attr("hidden", n.Visible ? null : "1"))),
                wb.sheets.Select(s => s is Worksheet ? SheetXml((Worksheet)s) : ChartXml((Chart)s, "chartsheet")));
        }

        static XElement SheetXml(Worksheet ws)
        {
            return new XElement("sheet", new XAttribute("name", ws.name), new XAttribute("visible", ws.visible.ToString()),
                Attr("protected", ws.protectedContents ? "1" : null),
                ws.cells.OrderBy(k => k.Key).Select(k => new XElement("c",
                    new XAttribute("r", (int)(k.Key >> 16)), new XAttribute("col", (int)(k.Key & 0xFFFF)),
                    Attr("f", k.Value.Formula), Attr("nf", k.Value.NumberFormat == "General" ? null : k.Value.NumberFormat),
                    Attr("fc", k.Value.FontColor), Attr("ic", k.Value.InteriorColor), Attr("ici", k.Value.InteriorColorIndex),
                    Attr("unlocked", k.Value.Locked ? null : "1"), Attr("link", k.Value.Hyperlink), Attr("validation", k.Value.Validation),
                    Value("v", k.Value.Value))),
                ws.merges.Select(m => new XElement("merge", AreaText(m))),
                ws.hiddenRows.OrderBy(r => r).Select(r => new XElement("hidden", r)),
                ws.customProperties.Items.Select(p => Value("prop", p.Value ?? "")?.AddName(p.Name)),
                ws.listObjects.Items.Select(t => new XElement("table", new XAttribute("name", t.Name), new XAttribute("ref", AreaText(t.area)),
                    new XAttribute("headers", t.ShowHeaders), new XAttribute("totals", t.ShowTotals), Attr("style", t.TableStyle?.ToString()),
                    t.sortKeys.Select(k => new XElement("sort", new XAttribute("col", k.Key), new XAttribute("asc", k.Value))))),
                ws.pivotTables.Select(p => new XElement("pivot", new XAttribute("name", p.Name), new XAttribute("ref", AreaText(p.area)))),
                ws.chartObjects.Select(c => new XElement("chartobject", new XAttribute("name", c.Name),
                    new XAttribute("left", c.Left), new XAttribute("top", c.Top), new XAttribute("width", c.Width), new XAttribute("height", c.Height),
                    ChartXml(c.Chart, "chart"))));
        }

        static XElement ChartXml(Chart c, string tag)
        {
            return new XElement(tag, new XAttribute("name", c.name), Attr("title", c.HasTitle ? c.ChartTitle.Text : null),
                c.axes.Select(a => new XElement("axis", Attr("title", a.HasTitle ? a.AxisTitle.Text : null))),
                c.series.Select(s => new XElement("series", Attr("name", s.Name), Attr("formula", s.Formula))));
        }

        static XElement AddName(this XElement e, string name) { e.Add(new XAttribute("name", name)); return e; }

        public static Workbook Read(Application app, string file)
        {
            XElement doc;
            try { doc = XElement.Load(file); }
            catch (Exception e) when (e is System.Xml.XmlException || e is IOException || e is UnauthorizedAccessException)
            { throw new COMException("Excel cannot open the file '" + System.IO.Path.GetFileName(file) + "': " + e.Message); }
            if (doc.Name != "workbook") throw new COMException("The file format or extension of '" + System.IO.Path.GetFileName(file) + "' is not valid.");
            var wb = new Workbook { app = app };
            foreach (var e in doc.Elements())
            {
                if (e.Name == "docprop") wb.docProps[(string)e.Attribute("name")] = Value(e);
                else if (e.Name == "chartsheet") wb.sheets.Add(ReadChart(e, wb, null));
                else if (e.Name == "sheet")
                {
                    var ws = new Worksheet { workbook = wb, name = (string)e.Attribute("name") };
                    ws.visible = (XlSheetVisibility)Enum.Parse(typeof(XlSheetVisibility), (string)e.Attribute("visible"));
                    ws.protectedContents = (string)e.Attribute("protected") == "1";
                    wb.sheets.Add(ws);
                    foreach (var c in e.Elements("c"))
                        ws.Put((int)c.Attribute("r"), (int)c.Attribute("col"), new Cell
                        {
                            Formula = (string)c.Attribute("f"), NumberFormat = (string)c.Attribute("nf") ?? "General",
                            FontColor = Num(c.Attribute("fc")), InteriorColor = Num(c.Attribute("ic")), InteriorColorIndex = Num(c.Attribute("ici")),
                            Locked = (string)c.Attribute("unlocked") != "1", Hyperlink = (string)c.Attribute("link"), Validation = (string)c.Attribute("validation"),
                            Value = Value(c.Element("v"))
                        });
                    foreach (var m in e.Elements("merge")) ws.merges.Add(Addr.ParseArea(m.Value).Value);
                    foreach (var h in e.Elements("hidden")) ws.hiddenRows.Add((int)h);
                    foreach (var p in e.Elements("prop")) ws.customProperties.Add((string)p.Attribute("name"), Value(p));
                    foreach (var t in e.Elements("table"))
                    {
                        var lo = new ListObject(ws, Addr.ParseArea((string)t.Attribute("ref")).Value, (string)t.Attribute("name"));
                        lo.showHeaders = (bool)t.Attribute("headers");
                        lo.showTotals = (bool)t.Attribute("totals");
                        lo.TableStyle = (string)t.Attribute("style");
                        foreach (var k in t.Elements("sort")) lo.sortKeys.Add(new KeyValuePair<int, bool>((int)k.Attribute("col"), (bool)k.Attribute("asc")));
                        ws.listObjects.Items.Add(lo);
                    }
                    foreach (var p in e.Elements("pivot"))
                        ws.pivotTables.Add(new PivotTable { sheet = ws, Name = (string)p.Attribute("name"), area = Addr.ParseArea((string)p.Attribute("ref")).Value });
                    foreach (var co in e.Elements("chartobject"))
                    {
                        var obj = new ChartObject(ws, (string)co.Attribute("name"), (double)co.Attribute("left"), (double)co.Attribute("top"), (double)co.Attribute("width"), (double)co.Attribute("height"));
                        obj.chart = ReadChart(co.Element("chart"), wb, obj);
                        ws.chartObjects.Add(obj);
                    }
                }
            }
            foreach (var n in doc.Elements("name"))
            {
                string scope = (string)n.Attribute("scope");
                wb.names.Add(new NameItem
                {
                    wb = wb, shortName = (string)n.Attribute("name"), refersTo = (string)n.Attribute("refersTo"),
                    scope = scope == null ? null : wb.sheets.OfType<Worksheet>().First(s => s.name == scope), Visible = (string)n.Attribute("hidden") != "1"
                });
            }
            if (wb.sheets.Count == 0) throw new COMException("The workbook file has no sheets.");
            wb.activeSheet = wb.sheets.First(s => !(s is Worksheet) || ((Worksheet)s).visible == XlSheetVisibility.xlSheetVisible);
            wb.Recalc();
            return wb;
        }

        static object Num(XAttribute a)
        {
            if (a == null) return null;
            double d;
            return double.TryParse(a.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (object)d : a.Value;
        }

        static Chart ReadChart(XElement e, Workbook wb, ChartObject owner)
        {
            var c = new Chart(wb, (string)e.Attribute("name")) { owner = owner };
            string title = (string)e.Attribute("title");
            if (title != null) c.ChartTitle.Text = title;
            foreach (var a in e.Elements("axis"))
            {
                var axis = new Axis();
                if (a.Attribute("title") != null) axis.AxisTitle.Text = (string)a.Attribute("title");
                c.axes.Add(axis);
            }
            foreach (var s in e.Elements("series")) c.series.Add(new Series(c) { Name = (string)s.Attribute("name"), Formula = (string)s.Attribute("formula") });
            return c;
        }
    }
}
