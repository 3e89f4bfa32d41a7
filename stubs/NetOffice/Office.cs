// Stand-in for NetOffice's Office types and Office's part in Excel: command bars (context menus)
// with their controls and Click events, the COM add-ins list, the ribbon and custom task pane
// interfaces, and document properties, in memory (see README, stubs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NetOffice.ExcelApi;
using NetOffice.OfficeApi.Enums;

namespace NetOffice.OfficeApi
{
    public delegate void CommandBarButton_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);
    public delegate void CommandBars_OnUpdateEventHandler();

    public class CommandBars : COMObject, IEnumerable
    {
        internal const int UndoControlId = 128;
        readonly ExcelState state;
        readonly List<CommandBar> bars = new List<CommandBar>();
        CommandBarComboBox undoList;
        internal CommandBars(ExcelState s) { state = s; }

        /// <summary>The bar of that name; a bar not used before starts empty.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                // The list holds only bars already asked for by name, so index 1 is the first name
                // requested. It is not Office's built-in bar order.
                if (!(Index is string)) return bars[Convert.ToInt32(Index) - 1];
                var bar = bars.FirstOrDefault(b => b.Name == (string)Index);
                // An unknown name creates and keeps a new empty bar in this stub. Office raises an
                // error for a command bar name it does not have.
                if (bar == null) bars.Add(bar = new CommandBar((string)Index));
                return bar;
            }
        }

        public int Count { get { return bars.Count; } }

        /// <summary>Id 128 is the Undo drop-down, whose list is the undo list (newest first); other
        /// ids/tags are looked up among the controls of all bars.</summary>
        public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null)
        {
            if (Id is int && (int)Id == UndoControlId) return undoList ?? (undoList = new CommandBarComboBox(() => state.UndoList));
            // Type, Visible and Recursive are ignored, and the controls inside popups are always
            // searched. Office looks inside pop-up controls only when Recursive is true.
            return bars.SelectMany(b => b.controls.All()).FirstOrDefault(c => (Tag == null || Tag == System.Type.Missing || c.Tag == Tag as string) && (Id == null || !(Id is int) || c.Id == (int)Id));
        }

        public event CommandBars_OnUpdateEventHandler OnUpdateEvent;
        internal void RaiseOnUpdate() { OnUpdateEvent?.Invoke(); }

        public IEnumerator GetEnumerator() { return bars.ToList().GetEnumerator(); }
    }

    public class CommandBar : COMObject
    {
        internal readonly CommandBarControls controls;
        internal CommandBar(string n) { Name = n; controls = new CommandBarControls(null); }
        public string Name { get; private set; }
        public bool Visible { get; set; }
        public CommandBarControls Controls { get { return controls; } }
        /// <summary>Back to the bar's own state: every control added to it is removed.</summary>
        public void Reset() { controls.items.Clear(); }
    }

    public class CommandBarControls : IEnumerable
    {
        internal readonly List<CommandBarControl> items = new List<CommandBarControl>();
        readonly CommandBarControl owner;
        internal CommandBarControls(CommandBarControl o) { owner = o; }

        public int Count { get { return items.Count; } }
        public CommandBarControl this[object Index] { get { return items[Convert.ToInt32(Index) - 1]; } }

        public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
        {
            var t = Type is MsoControlType ? (MsoControlType)Type : MsoControlType.msoControlButton;
            CommandBarControl c = t == MsoControlType.msoControlPopup ? new CommandBarPopup() : (CommandBarControl)new CommandBarButton();
            c.parent = this;
            c.Id = Id is int ? (int)Id : 1;
            int at = Before is int ? Math.Min(Math.Max((int)Before - 1, 0), items.Count) : items.Count;
            items.Insert(at, c);
            return c;
        }

        internal IEnumerable<CommandBarControl> All()
        {
            foreach (var c in items)
            {
                yield return c;
                var p = c as CommandBarPopup;
                if (p != null) foreach (var d in p.Controls.All()) yield return d;
            }
        }

        public IEnumerator GetEnumerator() { return items.ToList().GetEnumerator(); }
    }

    public class CommandBarControl : COMObject
    {
        internal CommandBarControls parent;
        public int Id { get; internal set; }
        public string Caption { get; set; }
        public string Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool BeginGroup { get; set; }
        public int Index { get { return parent == null ? 0 : parent.items.IndexOf(this) + 1; } }
        public void Delete(object Temporary = null) { if (parent != null) parent.items.Remove(this); }
    }

    public class CommandBarButton : CommandBarControl
    {
        public stdole.Picture Picture { get; set; }
        public event CommandBarButton_ClickEventHandler ClickEvent;

        /// <summary>Clicks the button: raises ClickEvent when it is enabled.</summary>
        public void Execute()
        {
            if (!Enabled) return;
            bool cancel = false;
            ClickEvent?.Invoke(this, ref cancel);
        }
    }

    public class CommandBarPopup : CommandBarControl
    {
        readonly CommandBarControls controls;
        public CommandBarPopup() { controls = new CommandBarControls(this); }
        public CommandBarControls Controls { get { return controls; } }
    }

    /// <summary>A drop-down whose entries come from its owner (for the Undo control: the undo list).</summary>
    public class CommandBarComboBox : CommandBarControl
    {
        readonly Func<IList<string>> entries;
        internal CommandBarComboBox(Func<IList<string>> e) { entries = e; }
        public int accChildCount { get { return entries().Count; } }
        public string get_List(int Index) { return entries()[Index - 1]; }
    }

    public class COMAddIns : COMObject
    {
        readonly List<COMAddIn> items = new List<COMAddIn>();
        public int Count { get { return items.Count; } }
        public COMAddIn this[object Index]
        {
            get
            {
                if (Index is string) return items.FirstOrDefault(a => a.ProgId == (string)Index) ?? throw new COMException("No add-in " + Index);
                return items[Convert.ToInt32(Index) - 1];
            }
        }

        /// <summary>Host hook: lists an add-in; connect is called with true/false when Connect changes.</summary>
        public COMAddIn Register(string progId, string description, object addin, Action<bool> connect)
        {
            var a = new COMAddIn(progId, description, addin, connect);
            items.Add(a);
            return a;
        }
    }

    public class COMAddIn : COMObject
    {
        readonly Action<bool> connect;
        bool connected;
        internal COMAddIn(string progId, string description, object o, Action<bool> c) { ProgId = progId; Description = description; Object = o; connect = c; }
        public string ProgId { get; private set; }
        public string Description { get; private set; }
        public object Object { get; private set; }

        /// <summary>Loads (true) or unloads (false) the add-in when the state changes.</summary>
        public bool Connect
        {
            get { return connected; }
            set
            {
                if (value == connected) return;
                connected = value;
                connect?.Invoke(value);
            }
        }
    }

    public class DocumentProperties : COMObject
    {
        readonly Dictionary<string, object> props; readonly Action changed;
        internal DocumentProperties(Dictionary<string, object> p, Action c) { props = p; changed = c; }
        public int Count { get { return props.Count; } }

        public DocumentProperty this[object Index]
        {
            get
            {
                string key = Index is string ? (string)Index : props.Keys.ElementAt(Convert.ToInt32(Index) - 1);
                if (!props.ContainsKey(key)) throw new ArgumentException("No document property " + key);
                return new DocumentProperty(props, key, changed);
            }
        }

        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            props[Name] = Value;
            changed();
            return new DocumentProperty(props, Name, changed);
        }
    }

    public class DocumentProperty : COMObject
    {
        readonly Dictionary<string, object> props; readonly string key; readonly Action changed;
        internal DocumentProperty(Dictionary<string, object> p, string k, Action c) { props = p; key = k; changed = c; }
        public string Name { get { return key; } }
        public object Value { get { return props[key]; } set { props[key] = value; changed(); } }
        public int Delete() { props.Remove(key); changed(); return 0; }
    }

    // ---- ribbon ----

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>The ribbon control a callback is called for.</summary>
    public class IRibbonControl : COMObject
    {
        public IRibbonControl(string id, string tag = null) { Id = id; Tag = tag; }
        public string Id { get; private set; }
        public string Tag { get; private set; }
    }

    /// <summary>The loaded ribbon; Invalidate asks the host to query every callback again.</summary>
    public class IRibbonUI : COMObject
    {
        public event Action<string> Invalidated;
        public void Invalidate() { Invalidated?.Invoke(null); }
    }

    // ---- custom task panes ----

    public interface ICustomTaskPaneConsumer
    {
        void CTPFactoryAvailable(object CTPFactoryInst);
    }

    /// <summary>Creates task panes; the host passes one to CTPFactoryAvailable and sees the panes
    /// made through any factory wrapping it (Panes).</summary>
    public class ICTPFactory : COMObject
    {
        readonly ICTPFactory root;
        readonly List<_CustomTaskPane> panes = new List<_CustomTaskPane>();

        public ICTPFactory(COMObject parentObject, object comProxy)
        {
            root = (comProxy as ICTPFactory)?.root ?? this;
        }

        public IList<_CustomTaskPane> Panes { get { return root.panes; } }

        /// <summary>The pane's content is a new instance of the control class whose ProgId attribute
        /// (or full name) is ctlProgId, searched in the loaded assemblies.</summary>
        public _CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow = null)
        {
            // Only assemblies already loaded into the AppDomain are searched, by full type name or
            // ProgId attribute. Office creates the control from its COM registration instead, and
            // CTPParentWindow is ignored here.
            Type t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .FirstOrDefault(x => x.FullName == CTPAxID || x.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == CTPAxID));
            if (t == null) throw new COMException("No control registered as " + CTPAxID);
            var pane = new _CustomTaskPane(root, CTPTitle, Activator.CreateInstance(t));
            root.panes.Add(pane);
            return pane;
        }
    }

    public class _CustomTaskPane : COMObject
    {
        readonly ICTPFactory factory;
        internal _CustomTaskPane(ICTPFactory f, string title, object content) { factory = f; Title = title; ContentControl = content; Width = 200; }
        public string Title { get; private set; }
        public object ContentControl { get; private set; }
        public bool Visible { get; set; }
        public int Width { get; set; }
        public MsoCTPDockPosition DockPosition { get; set; }
        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        public void Delete()
        {
            Visible = false;
            factory.Panes.Remove(this);
        }
    }
}
