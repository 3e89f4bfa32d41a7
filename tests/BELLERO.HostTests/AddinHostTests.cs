using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Xml.Linq;
using BELLERO.Client;
using BELLERO.Client.Common;
using Extensibility;
using Microsoft.Win32;
using NetOffice.OfficeApi;
using SheetExport;
using Xunit;
using Excel = NetOffice.ExcelApi;

[assembly: TestFramework("BELLERO.Tests.CommonTestFramework", "BELLERO.HostTests")]

namespace BELLERO.Tests
{
    /// <summary>
    /// Excel's part, as stubs/Excel plays it: one UI thread with a window message loop that also
    /// runs the add-in's dispatcher, the stand-in Excel, and the add-in connected on that thread
    /// (OnConnection, GetCustomUI and its onLoad, CTPFactoryAvailable, OnStartupComplete). Run
    /// executes a step on that thread; dialogs the step opens are recorded and dismissed, or
    /// answered by the step's handler. The licence gives no client type here, so the fixture sets
    /// it and a signed-in, activated config in code.
    /// </summary>
    public sealed class ExcelHostFixture
    {
        public Excel.Application App;
        public Addin Addin;
        public IRibbonUI Ribbon;
        public ICTPFactory Panes;
        public List<string> Dialogs;
        public bool SeedRegistered;
        public string StartupStatus, StartupReport;
        public log4net.Appender.MemoryAppender Log;
        public int Invalidations { get { return first.invalidations; } }
        private int invalidations;
        private Control ui;
        private static Func<Form, bool> answer;
        private readonly HashSet<Form> seen = new HashSet<Form>();
        private bool watching;
        // Excel and the add-in are static in the add-in's code, so every test class shares the
        // first fixture's Excel.
        private static ExcelHostFixture first;
        private static readonly object startLock = new object();

        public ExcelHostFixture()
        {
            CommonTestHome.Ensure();
            lock (startLock)
            {
                if (first == null)
                {
                    first = this;
                    Start();
                }
                App = first.App;
                Addin = first.Addin;
                Ribbon = first.Ribbon;
                Panes = first.Panes;
                Dialogs = first.Dialogs;
                Log = first.Log;
                SeedRegistered = first.SeedRegistered;
                StartupStatus = first.StartupStatus;
                StartupReport = first.StartupReport;
                ui = first.ui;
            }
        }

        private void Start()
        {
            Ribbon = new IRibbonUI();
            Panes = new ICTPFactory(null, null);
            Dialogs = new List<string>();
            Log = new log4net.Appender.MemoryAppender();
            SignIn();
            Configurator.config.firstRun = false;
            Configurator.config.fullRibbonEnabled = true;
            Configurator.config.syncAddin = false;

            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                ui = new Control();
                ui.CreateControl();
                var loop = new System.Windows.Forms.Timer { Interval = 50 };
                loop.Tick += delegate { Pump(); Watch(); };
                loop.Start();
                ready.Set();
                System.Windows.Forms.Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();

            Run(() =>
            {
                if (Core.application != null)
                {
                    Core.RemoveAllEvents();
                }
                App = new Excel.Application();
                // A workbook with a shared object saved in it, open before the add-in loads. A
                // received object is loaded without asking the tray program, which the add-in
                // cannot reach here (its pipe names are hidden strings).
                Excel.Worksheet ws = (Excel.Worksheet)App.Workbooks.Add().ActiveSheet;
                BELLEROObj seed = NewObject(ws, ObjType.Standalone, "seeded view", ViewState.LISTEDRECEIVED);
                seed.Save(true, false);

                Addin = new Addin();
                Ribbon.Invalidated += id => invalidations++;
                Array custom = new object[0];
                Addin.OnConnection(App, ext_ConnectMode.ext_cm_Startup, null, ref custom);
                XElement markup = XElement.Parse(Addin.GetCustomUI("Microsoft.Excel.Workbook"));
                typeof(Addin).GetMethod((string)markup.Attribute("onLoad")).Invoke(Addin, new object[] { Ribbon });
                Addin.CTPFactoryAvailable(Panes);
                Addin.OnStartupComplete(ref custom);

                // What the add-in logs (its log file's layout is a hidden string) is kept here too.
                ((log4net.Repository.Hierarchy.Logger)log4net.LogManager.GetRepository().GetLogger(StringResources.GetResourceString(31960))).AddAppender(Log);

                // Loaded without the tray program, the object has no permissions, which other
                // jobs trip over; it is dropped once its registration is noted.
                lock (BELLEROObj.BELLEROObjListLocker)
                {
                    BELLEROObj loaded = BELLEROObj.GetObjListInternal().FirstOrDefault(o => o.localId == seed.localId);
                    SeedRegistered = loaded != null && loaded.description == "seeded view";
                    BELLEROObj.GetObjListInternal().Remove(loaded);
                }
            });

            // The startup self-check runs first, on this fresh Excel, as the status file asks: it
            // runs its scenarios 3 s later on Excel's thread, writes its report, and closes the
            // workbooks.
            string status = Path.Combine(Path.GetTempPath(), StringResources.GetResourceString(68757));
            string report = Path.Combine(Path.GetTempPath(), StringResources.GetResourceString(68790));
            File.Delete(report);
            File.WriteAllText(status, "OPEN");
            try
            {
                Run(() => ExcelSyncScenarios.ScheduleStartupCheck());
                DateTime end = DateTime.Now.AddSeconds(60);
                while (DateTime.Now < end && new[] { "OPEN", "WRITING", "" }.Contains(File.ReadAllText(status)))
                {
                    Thread.Sleep(200);
                }
                StartupStatus = File.ReadAllText(status);
                StartupReport = File.Exists(report) ? File.ReadAllText(report) : null;
            }
            finally
            {
                File.Delete(status);
            }
        }

        /// <summary>The client type and the signed-in, activated user the add-in runs with here;
        /// other test classes change the config.</summary>
        public static void SignIn()
        {
            Configurator.clientType = CommonUtil.ClientInstance.BELLERO;
            Configurator.config.activation = false;
            Configurator.config.id = "user-1";
            Configurator.config.email = "bob@example.com";
            Configurator.config.user_name = "bob@example.com";
        }

        /// <summary>A view of three rows by two columns from row 2, shared with the signed-in user.</summary>
        public static BELLEROObj NewObject(Excel.Worksheet ws, ObjType type, string description, ViewState state = ViewState.ACTIVE,
            ViewPermissionType permission = ViewPermissionType.RECEIVER, int firstCol = 2)
        {
            var permissions = new List<UserPermissionObj> {
                new UserPermissionObj(new UserBase(null, null, null, "bob@example.com", null), new UserPermissionWs("bob@example.com", permission)) };
            var obj = new BELLEROObj(null, "view-" + Guid.NewGuid().ToString("N"), permissions, description, 3, 2, type, false, 2, firstCol, PartialType.INTERVAL,
                1, 1, 3, 2, 0, DateTime.UtcNow, DateTime.UtcNow, false, false, null, 1, NeedUpdate.NONE, 0, false, state, ViewCategory.File,
                0, 0, 0, 0, false, null, null, null, false, null);
            obj.ws = ws;
            return obj;
        }

        /// <summary>Runs a step on Excel's thread; dialogs it opens go to onDialog (which may close
        /// them itself and returns whether it did) and are closed otherwise.</summary>
        public void Run(Action step, Func<Form, bool> onDialog = null)
        {
            Exception error = null;
            lock (Dialogs) Dialogs.Clear();
            answer = onDialog;
            var done = new ManualResetEvent(false);
            ui.BeginInvoke(new Action(() =>
            {
                try { step(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            }));
            bool finished = done.WaitOne(30000);
            answer = null;
            // A progress form the step opened closes on a thread of its own; under Mono that
            // thread and Excel's must not both drive the X display, so the next step waits.
            var progress = (System.ComponentModel.BackgroundWorker)typeof(ProgressBarHandler)
                .GetField("bgwProgress", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            for (int wait = 0; finished && progress != null && progress.IsBusy && wait < 300; wait++)
            {
                Thread.Sleep(50);
            }
            if (!finished || (progress != null && progress.IsBusy))
            {
                throw new TimeoutException("Excel's thread is still in the step, or its progress form open; dialogs: " + string.Join(" | ", Shown));
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public T Run<T>(Func<T> step, Func<Form, bool> onDialog = null)
        {
            T result = default(T);
            Run(() => { result = step(); }, onDialog);
            return result;
        }

        // Excel's message loop runs what the add-in queued on its dispatcher.
        private static void Pump()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        private void Watch()
        {
            if (watching) return;
            watching = true;
            try
            {
                foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Visible || !f.Modal || !seen.Add(f)) continue;
                    lock (Dialogs) Dialogs.Add(f.GetType().Name + ": " + Describe(f));
                    // The progress form runs on a thread of its own and is closed by the add-in.
                    if (f.InvokeRequired) continue;
                    if (answer == null || !answer(f))
                    {
                        f.Close();
                    }
                }
            }
            finally { watching = false; }
        }

        /// <summary>The dialog's caption and texts (a message box's text included).</summary>
        public static string Describe(Control c)
        {
            FieldInfo text = c.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            string own = c.Text + (text == null ? "" : " " + text.GetValue(c));
            return own + " " + string.Join(" ", c.Controls.Cast<Control>().Select(Describe));
        }

        public static T Find<T>(Control c) where T : Control
        {
            if (c is T) return (T)c;
            return c.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(x => x != null);
        }

        public static IEnumerable<T> FindAll<T>(Control c) where T : Control
        {
            return (c is T ? new[] { (T)c } : new T[0]).Concat(c.Controls.Cast<Control>().SelectMany(FindAll<T>));
        }

        /// <summary>A dialog handler that drives a dialog of type T once it is up, then closes it.</summary>
        public static Func<Form, bool> Drive<T>(Action<T> act) where T : Form
        {
            return f =>
            {
                if (!(f is T)) return false;
                f.BeginInvoke(new Action(() =>
                {
                    try { act((T)f); }
                    finally { if (!f.IsDisposed && f.DialogResult == DialogResult.None) f.DialogResult = DialogResult.Cancel; }
                }));
                return true;
            };
        }

        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public string[] Shown { get { lock (Dialogs) return Dialogs.ToArray(); } }
    }

    /// <summary>
    /// The add-in's jobs as Excel starts and drives it, through the stand-in Excel and the
    /// add-in's entry points (ribbon callbacks, Excel events, COM registration).
    /// </summary>
    [Collection("BELLERO config")]
    public class AddinHostTests : IClassFixture<ExcelHostFixture>
    {
        private readonly ExcelHostFixture host;
        private Addin Addin { get { return host.Addin; } }

        public AddinHostTests(ExcelHostFixture fixture)
        {
            host = fixture;
            ExcelHostFixture.SignIn();
        }

        private string Shown { get { return string.Join(" | ", host.Shown); } }

        private static IRibbonControl C(string id, string tag = null) { return new IRibbonControl(id, tag); }

        private Excel.Worksheet NewSheet()
        {
            return host.Run(() => (Excel.Worksheet)host.App.Workbooks.Add().ActiveSheet);
        }

        private static BELLEROObj Registered(string localId)
        {
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                return BELLEROObj.GetObjListInternal().FirstOrDefault(o => o.localId == localId);
            }
        }

        private BELLEROObj Share(Excel.Worksheet ws, ObjType type, string description, ViewState state = ViewState.ACTIVE,
            ViewPermissionType permission = ViewPermissionType.RECEIVER, int firstCol = 2)
        {
            return host.Run(() =>
            {
                BELLEROObj obj = ExcelHostFixture.NewObject(ws, type, description, state, permission, firstCol);
                obj.Save(true, false);
                lock (BELLEROObj.BELLEROObjListLocker)
                {
                    BELLEROObj.AddBELLEROObjListInternal(obj);
                }
                RibbonCommands.RefreshSelectedObjects(null);
                return obj;
            });
        }

        [Fact]
        public void Load_detects_Excel_registers_open_workbooks_and_the_ribbon_follows_switch_and_selection()
        {
            Assert.True(Addin.v2016);
            Assert.Same(host.App.ActiveWorkbook, host.Run(() => Core.application.ActiveWorkbook));
            Assert.True(host.SeedRegistered);

            // Selection feeds the select menu, which lists the shared objects.
            Share(NewSheet(), ObjType.Standalone, "listed view");
            string menu = host.Run(() => Addin.GetContentSelect(C(Constants.RIBBON_SELECT2)));
            Assert.Contains("listed view", menu);

            // The switch: off disables the ribbon but the switch, drops the status icon and asks
            // Excel to query the ribbon again; on brings it back.
            int before = host.Invalidations;
            host.Run(() => Addin.OnActionToggle(C(Constants.RIBBON_G_SWITCH), false));
            Assert.True(host.Invalidations > before);
            Assert.False(Addin.getTogglePressed(C(Constants.RIBBON_G_SWITCH)));
            Assert.False(Addin.GetEnabled(C(Constants.RIBBON_MS_SETTINGS)));
            Assert.True(Addin.GetEnabled(C(Constants.RIBBON_G_SWITCH)));
            Assert.Null(Addin.GetImage2(C(Constants.RIBBON_G_STATUS)));
            host.Run(() => Addin.OnActionToggle(C(Constants.RIBBON_G_SWITCH), true));
            Assert.True(Addin.GetEnabled(C(Constants.RIBBON_MS_SETTINGS)));
        }

        [Fact]
        public void Saved_objects_come_back_on_open_and_closing_unsaved_work_asks_first()
        {
            Excel.Worksheet ws = NewSheet();
            BELLEROObj obj = Share(ws, ObjType.Standalone, "round trip", ViewState.LISTEDRECEIVED);
            string file = Path.Combine(CommonTestHome.Folder, "roundtrip-" + Guid.NewGuid().ToString("N") + ".xlsx");
            Excel.Workbook wb = (Excel.Workbook)ws.Parent;
            host.Run(() => wb.SaveAs(file));
            host.Run(() => wb.Close());
            Assert.Null(Registered(obj.localId));

            wb = host.Run(() => host.App.Workbooks.Open(file));
            BELLEROObj back = Registered(obj.localId);
            Assert.NotNull(back);
            Assert.Equal("round trip", back.description);

            // An unsaved change (a new sheet): Core asks whether to save; Cancel keeps the workbook open.
            host.Run(() => wb.Worksheets.Add());
            host.Run(() => wb.Close(), f => { ((CustomMessageBox)f).dialog = DialogResult.Cancel; return false; });
            Assert.Contains(host.Shown, d => d.StartsWith("CustomMessageBox"));
            Assert.Contains(wb, host.App.Workbooks.Cast<Excel.Workbook>());
            host.Run(() => wb.Close(false), f => { ((CustomMessageBox)f).dialog = DialogResult.No; return false; });
        }

        [Fact]
        public void Edit_protection_refuses_an_edit_of_a_received_range_keeps_one_of_an_editable_range_and_a_pasted_link_starts_the_import()
        {
            Excel.Worksheet ws = NewSheet();
            Share(ws, ObjType.WORKBOOK, "received", ViewState.ACTIVE, ViewPermissionType.RECEIVER, 2);
            Share(ws, ObjType.WORKBOOK, "editable", ViewState.ACTIVE, ViewPermissionType.READ_WRITE, 5);
            host.Run(() => ws.Cells[3, 3].Value = "before");

            host.Run(() => host.App.UserAction("Typing", () => ws.Cells[3, 3].Value = "mine"));
            Assert.True(Shown.Contains(Strings.MODIFY_IMPORTED_ERROR), Shown);
            Assert.Equal("before", host.Run(() => ws.Cells[3, 3].Value));

            host.Run(() => host.App.UserAction("Typing", () => ws.Cells[3, 6].Value = "mine"));
            Assert.Empty(host.Shown);
            Assert.Equal("mine", host.Run(() => ws.Cells[3, 6].Value));

            // A pasted share link asks the tray program for its view; that fails and is logged.
            // The paste is named as the add-in knows Excel's Paste (a hidden string).
            string paste = BackgroundSync.ExcelActions.First(a => a.Value == ExcelAction.PASTE).Key;
            string link = "http://" + Configurator.defaultServerAddress + "/webViews/abc123";
            host.Log.Clear();
            host.Run(() => host.App.UserAction(paste, () => ws.Cells[10, 10].Value = link));
            Assert.Contains(host.Log.GetEvents(), e => e.ExceptionObject != null
                && e.ExceptionObject.Message == Strings.ERROR_NOTIFY_STATUS && e.ExceptionObject.StackTrace.Contains("GetViewObj"));
            Assert.Equal(link, host.Run(() => ws.Cells[10, 10].Value));
        }

        [Fact]
        public void Unlink_from_the_ribbon_menu_removes_the_object_and_keeps_its_cells()
        {
            Excel.Worksheet ws = NewSheet();
            BELLEROObj obj = Share(ws, ObjType.Standalone, "to unlink");
            host.Run(() => ws.Cells[2, 2].Value = "kept");
            Configurator.config.syncAddin = true;
            try
            {
                Assert.True(Addin.getVisible(C(Constants.RIBBON_UNLINK)));
                XElement item = XElement.Parse(host.Run(() => Addin.GetContentSelect(C(Constants.RIBBON_UNLINK))))
                    .Elements().Single(e => (string)e.Attribute("tag") == obj.localId);

                host.Run(() => Addin.OnUnlinkAction(C((string)item.Attribute("id"), obj.localId)),
                    f => { ((CustomMessageBox)f).dialog = DialogResult.Yes; return false; });
            }
            finally
            {
                Configurator.config.syncAddin = false;
            }
            Assert.Null(Registered(obj.localId));
            Assert.Equal(0, host.Run(() => ws.CustomProperties.Count));
            Assert.Equal("kept", host.Run(() => ws.Cells[2, 2].Value));
        }

        [Fact]
        public void Task_pane_opens_and_closes_from_the_ribbon()
        {
            NewSheet();
            Assert.False(Addin.getHistoryPressed(C(Constants.RIBBON_MS_VIEW_HISTORY)));

            host.Run(() => Addin.OnActionToggle(C(Constants.RIBBON_MS_VIEW_HISTORY), true));
            _CustomTaskPane pane = Addin.ctp;
            Assert.Contains(pane, host.Panes.Panes);
            Assert.True(pane.Visible);
            Assert.True(Addin.getHistoryPressed(C(Constants.RIBBON_MS_VIEW_HISTORY)));
            // The pane holds the workbook/object tree and the activity log. Filling the tree asks
            // the tray program for each object's versions, so here it stays empty.
            var content = (Control)pane.ContentControl;
            Assert.NotNull(ExcelHostFixture.Find<TreeView>(content));
            Assert.NotNull(ExcelHostFixture.Find<ListView>(content));

            host.Run(() => Addin.OnActionToggle(C(Constants.RIBBON_MS_VIEW_HISTORY), false));
            Assert.False(pane.Visible);
        }

        [Fact]
        public void Ribbon_entries_open_their_forms_and_server_steps_report_the_pipe_error()
        {
            Excel.Worksheet ws = NewSheet();
            var forms = new Dictionary<string, string>
            {
                { Constants.RIBBON_MS_PUBLISH, "PublishForm" },
                { Constants.RIBBON_MS_SETTINGS, "ConfigureClientForm" },
                { Constants.RIBBON_MS_IMPORT, "ListForm" },
            };
            foreach (var entry in forms)
            {
                host.Run(() => Addin.OnAction(C(entry.Key)));
                Assert.True(host.Shown.Any(d => d.StartsWith(entry.Value)), entry.Value + ": " + Shown);
            }

            // The publish dialog publishes the selection; the push reaches the pipe and its error
            // is shown.
            host.Run(() => { ws.Cells[2, 2].Value = "north"; ws.get_Range("B2:C3").Select(); });
            host.Run(() => Addin.OnAction(C(Constants.RIBBON_MS_PUBLISH)), ExcelHostFixture.Drive<PublishForm>(f =>
            {
                f.descriptionTextBox.Text = "sales";
                f.termsConditionsCheckBox.Checked = true;
                ExcelHostFixture.Field<Button>(f, "okButton").PerformClick();
            }));
            Assert.True(Shown.Contains(Strings.ERROR_NOTIFY_STATUS), "publish: " + Shown);

            // The login dialog sends its values as a ClientLogin over the pipe and shows the error.
            host.Run(() => Addin.OnAction(C(Constants.RIBBON_MS_SETTINGS)), ExcelHostFixture.Drive<ConfigureClientForm>(f =>
            {
                ExcelHostFixture.Field<TextBox>(f, "passwordTextBox").Text = "pw";
                ExcelHostFixture.Field<Button>(f, "okButton").PerformClick();
            }));
            Assert.True(Shown.Contains(Strings.ERROR_NOTIFY_STATUS), "login: " + Shown);

            // The share dialog's address book asks the tray program for the contacts; its reply
            // can't be read, so the error is shown and the dialog stays.
            host.Run(() => Addin.OnAction(C(Constants.RIBBON_SHARINGS_GROUP)), ExcelHostFixture.Drive<ConfigureOutObjectForm>(f =>
                ExcelHostFixture.Field<Button>(f, "addressBookButton").PerformClick()));
            Assert.True(Shown.Contains(Strings.GENERIC_NEW_ERROR) && !Shown.Contains("AddressBookForm"), "address book: " + Shown);

            // While activation is pending, the start shows the activation form and goes no further.
            Configurator.config.activation = true;
            try
            {
                host.Run(() => { Array custom = new object[0]; Addin.OnStartupComplete(ref custom); });
                Assert.True(host.Shown.Any(d => d.StartsWith("ActivationForm")), "activation: " + Shown);
            }
            finally
            {
                Configurator.config.activation = false;
            }

            // The stock form asks the tray program for the tickers and, not knowing the error
            // reply's hidden prefix, fails to read the reply.
            host.Run(() => Addin.OnAction(C(Constants.RIBBON_MS_STOCK)));
            Assert.True(Shown.Contains(Strings.GENERIC_NEW_ERROR) && !Shown.Contains("SpreadSheetStockForm"), Shown);

            // The edit dialog lists the shared objects with their sheet and description.
            Share(ws, ObjType.WORKBOOK, "listed");
            string[] listed = null;
            host.Run(() => Addin.OnAction(C(Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_EDIT)), ExcelHostFixture.Drive<EditObjectForm>(f =>
                listed = f.importDataGrid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value + " " + r.Cells[1].Value).ToArray()));
            Assert.Contains(((Excel.Workbook)ws.Parent).Name + " / " + ws.Name + " listed", listed);
        }

        [Fact]
        public void Startup_check_runs_when_its_status_file_says_so_and_reports_the_missing_workbooks()
        {
            // Run by the fixture at the start. Scenarios run on the add-in's own embedded
            // workbooks, whose names are hidden strings; they end with exceptions, so the run is
            // marked failed.
            Assert.StartsWith("FAILED_TEST", host.StartupStatus);
            Assert.Contains("CreateObjectFromExportedWorkbook", host.StartupReport);
            Assert.Contains("Exception calling test function", host.StartupReport);
        }

        [Fact]
        public void Com_registration_writes_and_removes_the_Excel_add_in_key()
        {
            string key = Constants.HKEY + @"Software\Microsoft\Office\Excel\Addins\" + Strings.SPREADSHEETSPACE;
            try
            {
                Addin.RegisterFunction(typeof(Addin));
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                {
                    Assert.NotNull(k);
                    Assert.Equal(3, k.GetValue("CommandLineSafe"));
                    Assert.Equal(Strings.SPREADSHEETSPACE, k.GetValue("FriendlyName"));
                }
                Addin.UnregisterFunction(typeof(Addin));
                Assert.Null(Registry.CurrentUser.OpenSubKey(key));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\{" + typeof(Addin).GUID.ToString().ToUpper() + "}", false);
            }
        }
    }
}
