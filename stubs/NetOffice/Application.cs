// Stand-in for NetOffice's Excel Application and for Excel itself: the open workbooks, the active
// sheet and selection, the clipboard, undo, windows and the application events, raised when this
// in-memory Excel's state changes (see README, stubs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NetOffice.ExcelApi.Enums;
using NetOffice.OfficeApi;

namespace NetOffice.ExcelApi
{
    public delegate void Application_NewWorkbookEventHandler(Workbook Wb);
    public delegate void Application_SheetActivateEventHandler(COMObject Sh);
    public delegate void Application_SheetBeforeDeleteEventHandler(COMObject Sh);
    public delegate void Application_SheetBeforeRightClickEventHandler(COMObject Sh, Range Target, ref bool Cancel);
    public delegate void Application_SheetChangeEventHandler(COMObject Sh, Range Target);
    public delegate void Application_SheetSelectionChangeEventHandler(COMObject Sh, Range Target);
    public delegate void Application_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void Application_WorkbookAfterSaveEventHandler(Workbook Wb, bool Success);
    public delegate void Application_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void Application_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);
    public delegate void Application_WorkbookOpenEventHandler(Workbook Wb);

    /// <summary>The state of one running Excel, shared by every Application wrapper of it.</summary>
    internal class ExcelState
    {
        public Application primary;
        public readonly List<Workbook> workbooks = new List<Workbook>();
        public Workbook active;
        public int bookCounter;
        public bool displayAlerts = true, enableEvents = true, screenUpdating = true, interactive = true,
            enableAnimations = true, enableLivePreview = true, enableSound = true;
        public XlMousePointer cursor = XlMousePointer.xlDefault;
        public XlCutCopyMode CutCopyMode;
        public Range ClipRange;
        public Chart ClipChart;
        public readonly COMAddIns comAddIns = new COMAddIns();
        public CommandBars commandBars;
        public readonly List<Window> windows = new List<Window>();
        public bool sideBySide;

        // undo: entries made by user actions (UserAction); programmatic changes clear the list
        class UndoEntry { public string Description; public Worksheet Sheet; public Dictionary<long, Cell> Cells; }
        readonly List<UndoEntry> undo = new List<UndoEntry>();
        string userAction;
        bool undoing;
        public bool RecordingUndo { get { return userAction != null && !undoing; } }
        public IList<string> UndoList { get { return undo.Select(u => u.Description).Reverse().ToList(); } }

        public Application_NewWorkbookEventHandler newWorkbook;
        public Application_SheetActivateEventHandler sheetActivate;
        public Application_SheetBeforeDeleteEventHandler sheetBeforeDelete;
        public Application_SheetBeforeRightClickEventHandler sheetBeforeRightClick;
        public Application_SheetChangeEventHandler sheetChange;
        public Application_SheetSelectionChangeEventHandler sheetSelectionChange;
        public Application_WorkbookActivateEventHandler workbookActivate;
        public Application_WorkbookAfterSaveEventHandler workbookAfterSave;
        public Application_WorkbookBeforeCloseEventHandler workbookBeforeClose;
        public Application_WorkbookBeforeSaveEventHandler workbookBeforeSave;
        public Application_WorkbookOpenEventHandler workbookOpen;

        public ExcelState() { commandBars = new CommandBars(this); }

        bool On { get { return enableEvents; } }

        public void RaiseNewWorkbook(Workbook wb) { if (On) newWorkbook?.Invoke(wb); }
        public void RaiseWorkbookOpen(Workbook wb) { if (On) workbookOpen?.Invoke(wb); }
        public void RaiseWorkbookBeforeClose(Workbook wb, ref bool cancel) { if (On) workbookBeforeClose?.Invoke(wb, ref cancel); }
        public void RaiseWorkbookBeforeSave(Workbook wb, bool ui, ref bool cancel) { if (On) workbookBeforeSave?.Invoke(wb, ui, ref cancel); }
        public void RaiseWorkbookAfterSave(Workbook wb, bool ok) { if (On) workbookAfterSave?.Invoke(wb, ok); }
        public void RaiseSheetBeforeDelete(COMObject sh) { if (On) sheetBeforeDelete?.Invoke(sh); }
        public void RaiseSheetChange(Worksheet sh, Range target) { if (On && sheetChange != null) Handler(() => sheetChange(sh, target)); }

        public void AddWorkbook(Workbook wb)
        {
            workbooks.Add(wb);
            wb.window = new Window(wb);
            windows.Add(wb.window);
        }

        public void RemoveWorkbook(Workbook wb)
        {
            workbooks.Remove(wb);
            windows.Remove(wb.window);
            if (ClipRange != null && ClipRange.sheet.workbook == wb) ClearClipboard();
            undo.RemoveAll(u => u.Sheet.workbook == wb);
            if (active == wb)
            {
                active = null;
                if (workbooks.Count > 0) ActivateWorkbook(workbooks[workbooks.Count - 1]);
            }
        }

        public void ActivateWorkbook(Workbook wb)
        {
            if (active == wb) return;
            active = wb;
            if (On) workbookActivate?.Invoke(wb);
        }

        public void ActivateSheet(COMObject sheet)
        {
            Workbook wb = sheet is _Worksheet ? ((_Worksheet)sheet).workbook : ((Chart)sheet).workbook;
            ActivateWorkbook(wb);
            if (wb.activeSheet == sheet) return;
            wb.activeSheet = sheet;
            if (On) sheetActivate?.Invoke(sheet);
            commandBars.RaiseOnUpdate();
        }

        public void Select(Worksheet ws, Range r)
        {
            ws.selection = new Range(ws, r.areas);
            if (On && sheetSelectionChange != null) Handler(() => sheetSelectionChange(ws, ws.selection));
            commandBars.RaiseOnUpdate();
        }

        public void RightClick(Worksheet ws, Range target, ref bool cancel)
        {
            if (On) sheetBeforeRightClick?.Invoke(ws, target, ref cancel);
        }

        public void SetClipboard(Range r, XlCutCopyMode mode) { ClipRange = r; ClipChart = null; CutCopyMode = mode; }
        public void SetClipboard(Chart c) { ClipChart = c; ClipRange = null; CutCopyMode = 0; }
        public void ClearClipboard() { ClipRange = null; CutCopyMode = 0; }

        public void PasteChart(Worksheet ws)
        {
            Chart src = ClipChart;
            Range at = ws.selection ?? new Range(ws, new Area(1, 1, 1, 1));
            double w = src.owner != null ? src.owner.Width : 360, h = src.owner != null ? src.owner.Height : 216;
            var obj = new ChartObject(ws, "Chart " + (ws.chartObjects.Count + 1), (at.Column - 1) * ChartObject.ColumnWidth, (at.Row - 1) * ChartObject.RowHeight, w, h);
            obj.chart = new Chart(ws.workbook, src.name) { owner = obj };
            obj.chart.CopyFrom(src);
            ws.chartObjects.Add(obj);
            ws.Touch();
        }

        /// <summary>Called after every content change: inside a user action the sheet's prior cells
        /// become an undo entry (one per sheet and action); a programmatic change, including one made
        /// by an event handler, empties the undo list, as in Excel.</summary>
        public void ContentChanged(Worksheet ws, Dictionary<long, Cell> before)
        {
            if (undoing) return;
            if (userAction == null) { undo.Clear(); return; }
            if (before != null && !actionSheets.Contains(ws))
            {
                actionSheets.Add(ws);
                undo.Add(new UndoEntry { Description = userAction, Sheet = ws, Cells = before });
            }
        }
        HashSet<Worksheet> actionSheets = new HashSet<Worksheet>();

        public void RunUserAction(string description, Action edit)
        {
            string outer = userAction; var outerSheets = actionSheets;
            userAction = description; actionSheets = new HashSet<Worksheet>();
            try { edit(); }
            finally { userAction = outer; actionSheets = outerSheets; }
        }

        // Event handlers run as program code, not as part of the user's action.
        void Handler(Action raise)
        {
            string outer = userAction;
            userAction = null;
            try { raise(); }
            finally { userAction = outer; }
        }

        public void Undo()
        {
            if (undo.Count == 0) throw new COMException("Undo method of Application class failed");
            var u = undo[undo.Count - 1];
            undo.RemoveAt(undo.Count - 1);
            undoing = true;
            try
            {
                u.Sheet.cells = u.Cells;
                u.Sheet.Recalculate();
                u.Sheet.Touch();
                RaiseSheetChange(u.Sheet, u.Sheet.UsedRange);
            }
            finally { undoing = false; }
        }
    }

    /// <summary>Application members reached through a cast to the dispatch interface.</summary>
    public class _Application : COMObject
    {
        internal ExcelState state;

        public bool DisplayAlerts { get { return state.displayAlerts; } set { state.displayAlerts = value; } }
        public Workbooks Workbooks { get { return new Workbooks((Application)this); } }
        public object Selection
        {
            get
            {
                if (state.active == null) return null;
                var sh = state.active.activeSheet;
                if (sh is Chart) return ((Chart)sh).ChartArea;
                var ws = (Worksheet)sh;
                return ws.selection ?? (ws.selection = new Range(ws, new Area(1, 1, 1, 1)));
            }
        }

        /// <summary>The cells common to all arguments (missing ones are skipped); null when none.</summary>
        public Range Intersect(Range Arg1, Range Arg2, params object[] more)
        {
            var all = new List<Range> { Arg1, Arg2 };
            all.AddRange(more.OfType<Range>());
            if (all.Any(r => r.sheet != Arg1.sheet)) throw new COMException("Method 'Intersect' of object '_Application' failed");
            List<Area> acc = Arg1.areas;
            foreach (var r in all.Skip(1))
                acc = acc.SelectMany(a => r.areas.Select(b => a.Intersect(b))).Where(x => x.HasValue).Select(x => x.Value).ToList();
            return acc.Count == 0 ? null : new Range(Arg1.sheet, acc);
        }

        public Range Union(Range Arg1, Range Arg2, params object[] more)
        {
            var all = new List<Range> { Arg1, Arg2 };
            all.AddRange(more.OfType<Range>());
            if (all.Any(r => r.sheet != Arg1.sheet)) throw new COMException("Method 'Union' of object '_Application' failed");
            return new Range(Arg1.sheet, all.SelectMany(r => r.areas));
        }
    }

    public class Application : _Application
    {
        /// <summary>Starts a new, empty Excel.</summary>
        public Application()
        {
            state = new ExcelState();
            state.primary = this;
        }

        /// <summary>Wraps the Application object a host handed over (in OnConnection, or read from an
        /// Excel window); both share one Excel.</summary>
        public Application(COMObject parentObject, object comProxy)
        {
            var other = comProxy as _Application;
            if (other == null) throw new ArgumentException("not an Excel Application object", "comProxy");
            state = other.state;
        }

        /// <summary>
        /// Fixed at 16.0, unlike Excel, which reports the version actually running.
        /// </summary>
        public string Version { get { return "16.0"; } }
        public string Name { get { return "Microsoft Excel"; } }
        public bool EnableEvents { get { return state.enableEvents; } set { state.enableEvents = value; } }
        public bool ScreenUpdating { get { return state.screenUpdating; } set { state.screenUpdating = value; } }
        public bool Interactive { get { return state.interactive; } set { state.interactive = value; } }
        public bool EnableAnimations { get { return state.enableAnimations; } set { state.enableAnimations = value; } }
        public bool EnableLivePreview { get { return state.enableLivePreview; } set { state.enableLivePreview = value; } }
        public bool EnableSound { get { return state.enableSound; } set { state.enableSound = value; } }
        public XlMousePointer Cursor { get { return state.cursor; } set { state.cursor = value; } }
        public XlCutCopyMode CutCopyMode { get { return state.CutCopyMode; } set { if (value == 0) state.ClearClipboard(); } }

        public Workbook ActiveWorkbook { get { return state.active; } }
        public object ActiveSheet { get { return state.active == null ? null : state.active.activeSheet; } }
        public Chart ActiveChart { get { return ActiveSheet as Chart; } }
        public Window ActiveWindow { get { return state.active == null ? null : state.active.window; } }
        public Windows Windows { get { return new Windows(state.windows, state); } }
        public COMAddIns COMAddIns { get { return state.comAddIns; } }
        public CommandBars CommandBars { get { return state.commandBars; } }

        /// <summary>A reference evaluates to its Range; other formulas to their value (errors as Int32).</summary>
        public object Evaluate(object Name)
        {
            string text = Convert.ToString(Name);
            var ws = ActiveSheet as Worksheet ?? (state.active == null ? null : state.active.sheets.OfType<Worksheet>().FirstOrDefault());
            if (ws == null) return Worksheet.ErrName;
            Range r = Formulas.ResolveRange(text, ws);
            return r ?? Formulas.Evaluate(text, ws);
        }

        /// <summary>Undoes the last user action (see UserAction).</summary>
        public void Undo() { state.Undo(); }

        /// <summary>Closes every workbook without saving.</summary>
        public void Quit()
        {
            // Unlike Excel, this never asks to save changed workbooks when DisplayAlerts is true,
            // and it does not end the program; it only closes the books.
            foreach (var wb in state.workbooks.ToList()) wb.Close(false);
        }

        /// <summary>Host hook: runs an edit as a user action of the Excel window, so it can be undone
        /// and is named (description) in the undo list.</summary>
        public void UserAction(string description, Action edit) { state.RunUserAction(description, edit); }

        /// <summary>Host hook: a right click on target; returns whether a handler cancelled Excel's own menu.</summary>
        public bool RightClick(Range target)
        {
            bool cancel = false;
            state.RightClick(target.sheet, target, ref cancel);
            return cancel;
        }

        public event Application_NewWorkbookEventHandler NewWorkbookEvent { add { state.newWorkbook += value; } remove { state.newWorkbook -= value; } }
        public event Application_SheetActivateEventHandler SheetActivateEvent { add { state.sheetActivate += value; } remove { state.sheetActivate -= value; } }
        public event Application_SheetBeforeDeleteEventHandler SheetBeforeDeleteEvent { add { state.sheetBeforeDelete += value; } remove { state.sheetBeforeDelete -= value; } }
        public event Application_SheetBeforeRightClickEventHandler SheetBeforeRightClickEvent { add { state.sheetBeforeRightClick += value; } remove { state.sheetBeforeRightClick -= value; } }
        public event Application_SheetChangeEventHandler SheetChangeEvent { add { state.sheetChange += value; } remove { state.sheetChange -= value; } }
        public event Application_SheetSelectionChangeEventHandler SheetSelectionChangeEvent { add { state.sheetSelectionChange += value; } remove { state.sheetSelectionChange -= value; } }
        public event Application_WorkbookActivateEventHandler WorkbookActivateEvent { add { state.workbookActivate += value; } remove { state.workbookActivate -= value; } }
        public event Application_WorkbookAfterSaveEventHandler WorkbookAfterSaveEvent { add { state.workbookAfterSave += value; } remove { state.workbookAfterSave -= value; } }
        public event Application_WorkbookBeforeCloseEventHandler WorkbookBeforeCloseEvent { add { state.workbookBeforeClose += value; } remove { state.workbookBeforeClose -= value; } }
        public event Application_WorkbookBeforeSaveEventHandler WorkbookBeforeSaveEvent { add { state.workbookBeforeSave += value; } remove { state.workbookBeforeSave -= value; } }
        public event Application_WorkbookOpenEventHandler WorkbookOpenEvent { add { state.workbookOpen += value; } remove { state.workbookOpen -= value; } }
    }

    public class Window
    {
        readonly Workbook wb;
        internal Window(Workbook w) { wb = w; WindowState = XlWindowState.xlNormal; }
        /// <summary>
        /// Read-only here and always the workbook's name. In Excel the caption can be set, and it
        /// differs when a workbook has more than one window.
        /// </summary>
        public string Caption { get { return wb.Name; } }
        public XlWindowState WindowState { get; set; }
        public Range RangeSelection
        {
            get
            {
                var ws = wb.activeSheet as Worksheet;
                return ws == null ? null : ws.selection ?? (ws.selection = new Range(ws, new Area(1, 1, 1, 1)));
            }
        }
        public void Activate() { wb.Activate(); }
    }

    public class Windows
    {
        readonly List<Window> items; readonly ExcelState state;
        /// <summary>
        /// A snapshot: windows opened or closed later are not seen through this object, whereas
        /// Excel's Windows collection is live.
        /// </summary>
        internal Windows(IEnumerable<Window> w, ExcelState s = null) { items = w.ToList(); state = s; }
        public int Count { get { return items.Count; } }
        /// <summary>
        /// A caption that is not open makes First throw InvalidOperationException, and a bad number
        /// throws ArgumentOutOfRangeException, where Excel raises a COMException.
        /// </summary>
        public Window this[object Index] { get { return Index is string ? items.First(w => w.Caption == (string)Index) : items[Convert.ToInt32(Index) - 1]; } }

        /// <summary>Tiles the windows (all arrangements put every window back to the normal state).</summary>
        public object Arrange(object ArrangeStyle = null, object ActiveWorkbook = null, object SyncHorizontal = null, object SyncVertical = null)
        {
            // The style and sync arguments are ignored and no window is moved; Excel tiles,
            // cascades or stacks the windows as ArrangeStyle says.
            foreach (var w in items) w.WindowState = XlWindowState.xlNormal;
            return true;
        }

        /// <summary>Puts the active window side by side with the named one; false when it is not open.</summary>
        public bool CompareSideBySideWith(object WindowName)
        {
            string n = Convert.ToString(WindowName);
            if (!items.Any(w => w.Caption == n || System.IO.Path.GetFileName(n) == w.Caption)) return false;
            state.sideBySide = true;
            return true;
        }

        public bool BreakSideBySide()
        {
            bool was = state.sideBySide;
            state.sideBySide = false;
            return was;
        }

        public object ResetPositionsSideBySide() { return Arrange(); }
    }
}
