// Stand-in for Excel's window around the add-in: the ribbon tab built from the add-in's Ribbon.xml
// through its get*/on* callbacks (queried again on Invalidate), the active sheet of the stand-in
// Excel as an editable grid (edits, paste, selection and right click go through the stand-in, which
// raises SheetChange, SheetSelectionChange and SheetBeforeRightClick), the cell command bar the
// add-in built, sheet tabs, File open/save/close, and the custom task pane (see README, stubs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using NetOffice;
using NetOffice.ExcelApi;
using NetOffice.OfficeApi;
using Excel = NetOffice.ExcelApi;
using Font = System.Drawing.Font;

namespace ExcelHost
{
    public class HostForm : Form
    {
        /// <summary>
        /// Only 40 rows and columns A to P are shown and edited, while Excel's sheet has 1,048,576
        /// rows and 16,384 columns. Cells outside this block are neither drawn nor selectable here.
        /// </summary>
        const int GridRows = 40, GridCols = 16;
        readonly Excel.Application app;
        readonly AddinHost host;
        readonly FlowLayoutPanel ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true, BackColor = Color.WhiteSmoke };
        readonly Label tabTitle = new Label { Dock = DockStyle.Top, Height = 20, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold), BackColor = Color.FromArgb(33, 115, 70), ForeColor = Color.White };
        readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AllowUserToResizeRows = false, RowHeadersWidth = 50 };
        readonly ToolStrip tabs = new ToolStrip { Dock = DockStyle.Bottom, GripStyle = ToolStripGripStyle.Hidden };
        readonly Panel pane = new Panel { Dock = DockStyle.Right, Visible = false, BorderStyle = BorderStyle.FixedSingle };
        readonly Label paneTitle = new Label { Dock = DockStyle.Top, Height = 20 };
        readonly ToolTip tips = new ToolTip();
        readonly Timer timer = new Timer { Interval = 100 };
        readonly List<KeyValuePair<Control, XElement>> bound = new List<KeyValuePair<Control, XElement>>();
        _CustomTaskPane shownPane;
        bool syncing;
        int ticks;

        public HostForm(Excel.Application app, AddinHost host)
        {
            this.app = app;
            this.host = host;
            Text = "Excel";
            StartPosition = FormStartPosition.Manual;
            Bounds = new System.Drawing.Rectangle(0, 0, 1390, 880);

            var file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("New", null, delegate { Do(() => app.Workbooks.Add()); });
            file.DropDownItems.Add("Open...", null, delegate { OpenFile(); });
            file.DropDownItems.Add("Save", null, delegate { Save(false); });
            file.DropDownItems.Add("Save As...", null, delegate { Save(true); });
            file.DropDownItems.Add("Close", null, delegate { if (app.ActiveWorkbook != null) Do(() => app.ActiveWorkbook.Close()); });
            file.DropDownItems.Add("Exit", null, delegate { Close(); });
            var menu = new MenuStrip();
            menu.Items.Add(file);

            for (int c = 1; c <= GridCols; c++)
            {
                grid.Columns.Add(Col(c), Col(c));
                grid.Columns[c - 1].SortMode = DataGridViewColumnSortMode.NotSortable;
                grid.Columns[c - 1].Width = 80;
            }
            grid.Rows.Add(GridRows);
            for (int r = 0; r < GridRows; r++) grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
            grid.CellEndEdit += (s, e) => Edit(e.RowIndex + 1, e.ColumnIndex + 1, Convert.ToString(grid[e.ColumnIndex, e.RowIndex].Value));
            grid.SelectionChanged += delegate { if (!syncing) SelectInSheet(); };
            grid.CellMouseDown += (s, e) => { if (e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.ColumnIndex >= 0) RightClick(e.RowIndex, e.ColumnIndex, e.Location); };
            grid.KeyDown += (s, e) => { if (e.Control && e.KeyCode == Keys.C) Copy(); if (e.Control && e.KeyCode == Keys.V) Paste(); };

            pane.Width = 320;
            pane.Controls.Add(paneTitle);
            Controls.Add(grid);
            Controls.Add(pane);
            Controls.Add(tabs);
            Controls.Add(ribbon);
            Controls.Add(tabTitle);
            Controls.Add(menu);
            MainMenuStrip = menu;

            host.RibbonUI.Invalidated += id =>
            {
                if (!IsHandleCreated) return;
                if (InvokeRequired) BeginInvoke(new Action(() => RefreshRibbon(id))); else RefreshRibbon(id);
            };
            BuildRibbon();
            timer.Tick += delegate { Tick(); };
            timer.Start();
            Load += delegate { ShowSheet(); };
        }

        static string Col(int c) { string s = ""; for (; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s; return s; }

        /// <summary>Runs a user command, then shows what it changed; errors go to a message box as in Excel.</summary>
        void Do(Action a)
        {
            try { a(); }
            catch (Exception e) { MessageBox.Show(this, e.Message, "Excel"); }
            if (IsHandleCreated) BeginInvoke(new Action(ShowSheet)); else ShowSheet();
        }

        // Excel's message loop runs the add-in's dispatched work; the pane follows its Visible flag.
        void Tick()
        {
            AddinHost.PumpDispatcher();
            // Only the first task pane the add-in created is ever shown. Excel can show several
            // custom task panes at once.
            var ctp = host.PaneFactory.Panes.FirstOrDefault();
            bool visible = ctp != null && ctp.Visible;
            if (visible && shownPane != ctp)
            {
                pane.Controls.Clear();
                var content = ctp.ContentControl as Control;
                if (content != null) { content.Dock = DockStyle.Fill; pane.Controls.Add(content); }
                paneTitle.Text = ctp.Title;
                pane.Controls.Add(paneTitle);
                pane.Width = ctp.Width;
                shownPane = ctp;
            }
            pane.Visible = visible;
            // A modal dialog disables only the windows of its own thread on Windows; Mono disables
            // every open form, and a dialog the add-in runs on a thread of its own (its progress
            // form) can end without enabling them again. Excel's window stays enabled unless a
            // dialog of its own thread is up.
            if (!Enabled && !System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f != this && f.Modal && !f.InvokeRequired)) Enabled = true;
            // Cell values and colours are redrawn after each user command and otherwise only on
            // every 20th 100 ms tick, about every two seconds. Excel repaints as soon as a cell
            // changes.
            if (++ticks % 20 == 0 && !grid.IsCurrentCellInEditMode) ShowSheet();
        }

        #region ribbon

        IRibbonControl Ctl(XElement e) { return new IRibbonControl((string)e.Attribute("id"), (string)e.Attribute("tag")); }

        object Get(XElement e, string callback, params object[] more)
        {
            var a = e.Attribute(callback);
            return a == null ? null : host.Call(a.Value, new object[] { Ctl(e) }.Concat(more).ToArray());
        }

        string Label(XElement e, string getter = "getLabel", string attr = "label")
        {
            return Get(e, getter) as string ?? (string)e.Attribute(attr) ?? (string)e.Attribute("id");
        }

        bool Flag(XElement e, string getter, string attr, bool dflt)
        {
            object v = Get(e, getter);
            if (v is bool) return (bool)v;
            return e.Attribute(attr) == null ? dflt : (bool)e.Attribute(attr);
        }

        void BuildRibbon()
        {
            ribbon.Controls.Clear();
            bound.Clear();
            if (host.Ribbon == null) return;
            XNamespace ns = host.Ribbon.Name.Namespace;
            foreach (XElement tab in host.Ribbon.Descendants(ns + "tab"))
            {
                // Every ribbon tab is bound to the one title label, so with several tabs the last
                // one's label is shown. Excel draws a separate tab for each tab element.
                bound.Add(new KeyValuePair<Control, XElement>(tabTitle, tab));
                foreach (XElement group in tab.Elements(ns + "group"))
                {
                    // A group: its controls in a row, its label under them.
                    var box = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BorderStyle = BorderStyle.FixedSingle };
                    var flow = new FlowLayoutPanel { AutoSize = true, WrapContents = false };
                    var name = new Label { AutoSize = true, ForeColor = Color.DimGray };
                    box.Controls.Add(flow);
                    box.Controls.Add(name);
                    bound.Add(new KeyValuePair<Control, XElement>(box, group));
                    bound.Add(new KeyValuePair<Control, XElement>(name, group));
                    foreach (XElement item in group.Elements())
                    {
                        flow.Controls.Add(MakeControl(item));
                    }
                    ribbon.Controls.Add(box);
                }
            }
            RefreshRibbon(null);
        }

        Control MakeControl(XElement e)
        {
            Control c;
            switch (e.Name.LocalName)
            {
                case "separator":
                    return new Label { BorderStyle = BorderStyle.Fixed3D, Width = 2, Height = 48 };
                case "toggleButton":
                    var t = new CheckBox { Appearance = Appearance.Button, TextAlign = ContentAlignment.MiddleCenter };
                    t.Click += delegate { Do(() => Get(e, "onAction", t.Checked)); };
                    c = t;
                    break;
                case "menu":
                case "dynamicMenu":
                    var m = new Button();
                    m.Click += delegate { ShowMenu(e, m); };
                    c = m;
                    break;
                // Any element that is not a separator, toggle button or menu becomes a plain
                // button that calls onAction, for example a splitButton, checkBox, comboBox or
                // gallery. Excel draws each of these as its own kind of control.
                default:
                    var b = new Button();
                    b.Click += delegate { Do(() => Get(e, "onAction")); };
                    c = b;
                    break;
            }
            c.AutoSize = true;
            c.MinimumSize = new Size(0, (string)e.Attribute("size") == "large" ? 40 : 24);
            bound.Add(new KeyValuePair<Control, XElement>(c, e));
            return c;
        }

        /// <summary>Queries the callbacks of every control (id null) or of one control again.</summary>
        void RefreshRibbon(string id)
        {
            foreach (var p in bound.Where(p => id == null || (string)p.Value.Attribute("id") == id))
            {
                Control c = p.Key;
                XElement e = p.Value;
                if (c is FlowLayoutPanel)
                {
                    c.Visible = Flag(e, "getVisible", "visible", true);
                    continue;
                }
                c.Text = Label(e) + (e.Name.LocalName.EndsWith("enu") ? " \u25BE" : "");
                if (c == tabTitle)
                {
                    Text = "Excel - " + (app.ActiveWorkbook == null ? "" : app.ActiveWorkbook.Name);
                    continue;
                }
                c.Visible = Flag(e, "getVisible", "visible", true);
                c.Enabled = Flag(e, "getEnabled", "enabled", true);
                var t = c as CheckBox;
                if (t != null) t.Checked = Flag(e, "getPressed", "pressed", false);
                tips.SetToolTip(c, ((Get(e, "getScreentip") as string) + "\n" + (Get(e, "getSupertip") as string)).Trim());
                // An image is shown only as a marker in the caption text, or as "(no image)" when
                // getImage returns null. Excel draws the returned picture.
                if (e.Attribute("getImage") != null)
                {
                    c.Text += Get(e, "getImage") == null ? " (no image)" : " \u25CF";
                }
            }
        }

        void ShowMenu(XElement e, Control owner)
        {
            IEnumerable<XElement> items = e.Elements();
            if (e.Name.LocalName == "dynamicMenu")
            {
                string xml = Get(e, "getContent") as string;
                items = string.IsNullOrEmpty(xml) ? Enumerable.Empty<XElement>() : XElement.Parse(xml).Elements();
            }
            var strip = new ContextMenuStrip();
            foreach (XElement i in items)
            {
                XElement item = i;
                if (!Flag(item, "getVisible", "visible", true)) continue;
                if (item.Name.LocalName == "menuSeparator")
                {
                    strip.Items.Add(new ToolStripSeparator());
                    string title = Label(item, "getTitle", "title");
                    if (title != (string)item.Attribute("id")) strip.Items.Add(new ToolStripLabel(title) { Font = new Font(SystemFonts.MenuFont, FontStyle.Bold) });
                    continue;
                }
                var mi = new ToolStripMenuItem(Label(item));
                mi.Enabled = Flag(item, "getEnabled", "enabled", true);
                mi.ToolTipText = Get(item, "getDescription") as string;
                mi.Click += delegate { Do(() => Get(item, "onAction")); };
                strip.Items.Add(mi);
            }
            strip.Show(owner, new Point(0, owner.Height));
        }

        #endregion

        #region sheet

        Worksheet Sheet { get { return app.ActiveSheet as Worksheet; } }

        /// <summary>Shows the active sheet's cells, highlights and selection, and the sheet tabs.</summary>
        void ShowSheet()
        {
            RefreshTabs();
            Worksheet ws = Sheet;
            syncing = true;
            try
            {
                grid.Enabled = ws != null;
                object[,] values = ws == null ? null : (object[,])ws.Range("A1", Col(GridCols) + GridRows).Value2;
                for (int r = 1; r <= GridRows; r++)
                    for (int c = 1; c <= GridCols; c++)
                    {
                        DataGridViewCell cell = grid[c - 1, r - 1];
                        object v = values == null ? null : values[r, c];
                        cell.Value = v is double ? ((double)v).ToString(CultureInfo.CurrentCulture) : Convert.ToString(v);
                        object color = ws == null ? null : ws.Cells[r, c].Interior.Color;
                        int rgb = color == null ? 0xFFFFFF : Convert.ToInt32(color);
                        cell.Style.BackColor = Color.FromArgb(rgb & 0xFF, (rgb >> 8) & 0xFF, (rgb >> 16) & 0xFF);
                    }
                Range sel = ws == null ? null : app.ActiveWindow.RangeSelection;
                Range shown = Selected();
                if (sel != null && sel.Row <= GridRows && sel.Column <= GridCols && (shown == null || shown.Address != sel.Address))
                {
                    grid.ClearSelection();
                    grid.CurrentCell = grid[sel.Column - 1, sel.Row - 1];
                    foreach (Range a in sel.Areas)
                        for (int r = a.Row; r < a.Row + a.Rows.Count && r <= GridRows; r++)
                            for (int c = a.Column; c < a.Column + a.Columns.Count && c <= GridCols; c++)
                                grid[c - 1, r - 1].Selected = true;
                }
            }
            finally { syncing = false; }
        }

        void RefreshTabs()
        {
            tabs.Items.Clear();
            Workbook wb = app.ActiveWorkbook;
            if (wb == null) return;
            foreach (object sheet in wb.Sheets)
            {
                object s = sheet;
                string name = s is Worksheet ? ((Worksheet)s).Name : ((Chart)s).Name;
                var b = new ToolStripButton(name) { Checked = s == wb.ActiveSheet };
                b.Click += delegate { Do(() => { if (s is Worksheet) ((Worksheet)s).Activate(); else ((Chart)s).Activate(); }); };
                tabs.Items.Add(b);
            }
        }

        Range Selected()
        {
            var cells = grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            if (cells.Count == 0 || Sheet == null) return null;
            // The selection sent to the sheet is the bounding rectangle of the selected grid
            // cells. For example, selecting A1 and C3 gives A1:C3, while Excel keeps them as two
            // separate areas.
            int r1 = cells.Min(x => x.RowIndex) + 1, r2 = cells.Max(x => x.RowIndex) + 1;
            int c1 = cells.Min(x => x.ColumnIndex) + 1, c2 = cells.Max(x => x.ColumnIndex) + 1;
            return Sheet.Range(Col(c1) + r1, Col(c2) + r2);
        }

        void SelectInSheet()
        {
            Range r = Selected();
            if (r != null) Do(() => r.Select());
        }

        /// <summary>A typed entry: a formula when it starts with '=', a number when it reads as one.</summary>
        void Edit(int row, int col, string text)
        {
            Range cell = Sheet.Cells[row, col];
            double number;
            Do(() => app.UserAction("Typing '" + text + "' in " + Col(col) + row, () =>
            {
                if (text.StartsWith("=")) cell.Formula = text;
                else if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number)) cell.Value = number;
                else cell.Value = text == "" ? null : text;
            }));
        }

        void Copy()
        {
            Range r = Selected();
            if (r != null) Do(() => r.Copy());
        }

        /// <summary>Pastes Excel's own clipboard, or else the system clipboard's text, into the selection.</summary>
        void Paste()
        {
            Range r = Selected();
            if (r == null) return;
            // When Excel's cut/copy mode is off, all of the clipboard text goes into the first
            // cell of the selection. Excel instead splits tab- and newline-separated text across
            // rows and columns.
            string text = Clipboard.ContainsText() ? Clipboard.GetText().TrimEnd('\r', '\n') : null;
            Do(() => app.UserAction("Paste", () =>
            {
                if (app.CutCopyMode != 0) Sheet.Paste(r);
                else if (text != null) r.Cells[1, 1].Value = text;
            }));
        }

        /// <summary>Right click: the add-in's SheetBeforeRightClick runs first; unless it cancels,
        /// the cell bar (the table bar inside a table) is shown with the controls it holds.</summary>
        void RightClick(int row, int col, Point at)
        {
            if (!grid[col, row].Selected)
            {
                grid.ClearSelection();
                grid.CurrentCell = grid[col, row];
            }
            Range target = Selected();
            if (target == null) return;
            target.Select();
            if (app.RightClick(target)) return;
            CommandBar bar = app.CommandBars[target.ListObject != null ? "List Range Popup" : "Cell"];
            var strip = new ContextMenuStrip();
            // Cut is always disabled in this menu, while Excel's Cut works on the selection.
            strip.Items.Add("Cut").Enabled = false;
            strip.Items.Add("Copy", null, delegate { Copy(); });
            strip.Items.Add("Paste", null, delegate { Paste(); });
            AddControls(strip.Items, bar.Controls);
            var rect = grid.GetCellDisplayRectangle(col, row, false);
            strip.Show(grid, new Point(rect.X + at.X, rect.Y + at.Y));
        }

        void AddControls(ToolStripItemCollection items, CommandBarControls controls)
        {
            foreach (CommandBarControl c in controls)
            {
                if (!c.Visible) continue;
                if (c.BeginGroup) items.Add(new ToolStripSeparator());
                var mi = new ToolStripMenuItem(c.Caption ?? "") { Enabled = c.Enabled };
                var popup = c as CommandBarPopup;
                var button = c as CommandBarButton;
                if (popup != null) AddControls(mi.DropDownItems, popup.Controls);
                else if (button != null) mi.Click += delegate { Do(() => button.Execute()); };
                items.Add(mi);
            }
        }

        #endregion

        #region file

        void OpenFile()
        {
            using (var d = new OpenFileDialog { Filter = "Workbooks (*.xlsx)|*.xlsx|All files|*.*" })
            {
                if (d.ShowDialog(this) == DialogResult.OK) Do(() => app.Workbooks.Open(d.FileName));
            }
        }

        void Save(bool asNew)
        {
            Workbook wb = app.ActiveWorkbook;
            if (wb == null) return;
            if (asNew || wb.Path == "")
            {
                using (var d = new SaveFileDialog { Filter = "Workbooks (*.xlsx)|*.xlsx", FileName = wb.Name })
                {
                    if (d.ShowDialog(this) == DialogResult.OK) Do(() => wb.SaveAs(d.FileName));
                }
            }
            else Do(() => wb.Save());
        }

        #endregion
    }
}
