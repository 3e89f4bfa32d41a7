/*
 * Connects the add-in to Excel through the COM add-in interfaces and answers the ribbon callbacks
 * Office makes for the markup GetCustomUI returns. OnConnection wraps the host Application in
 * XlsObj and sets the version flags. OnStartupComplete then starts Core with the Switch2007,
 * Select2007 and InvalidateRibbon callbacks, settles the proxy and activation questions, registers
 * the open workbooks and fetches features. The label, tip, visibility, enabled and image getters
 * read shared static state such as switch_status, the connection flags, update_available and
 * metas, and each Invalidate makes Office query them again. Button callbacks pass control ids to
 * RibbonCommands.HandleMenuAction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Resources;

using NetOffice.ExcelApi;
using Excel = NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;

using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools.Utils;

using BELLERO.Client.Common;
using SheetExport;

using NetOffice;
using Extensibility;
using System.Diagnostics;
using NetOffice.OfficeApi;
using System.Windows.Threading;
using log4net;

namespace BELLERO.Client
{
    /// <summary>
    /// The Guid here is the value RegisterFunction reads back through type.GUID to build the CLSID
    /// registry key, and the ProgId is the name under which the class is created. The three
    /// interfaces supply three things: the connect and disconnect lifecycle (IDTExtensibility2),
    /// the ribbon markup through GetCustomUI, and the hand-off of the custom task pane factory
    /// through CTPFactoryAvailable.
    /// </summary>
    [ProgId("SpreadSheetSpaceClient.Addin"), Guid("92ECB2AA-CA1C-4EA6-B204-2D61C30BADAA"), ComVisible(true)]
    public class Addin : IDTExtensibility2, NetOffice.OfficeApi.IRibbonExtensibility, NetOffice.OfficeApi.ICustomTaskPaneConsumer
    {
        /// <summary>
        /// NetOffice wrapper around the host Application, created in OnConnection. Startup,
        /// GetEnabled, GetContentSelect and CTPFactoryAvailable reach Excel only through this
        /// field, so each of them depends on OnConnection having run first.
        /// </summary>
        static Excel.Application XlsObj;

        public static BELLEROTaskPane myUserControl;
        /// <summary>
        /// Static so every part of the add-in reaches the same pane objects. ctp and _ctpFactory
        /// are filled in by CTPFactoryAvailable, and getHistoryPressed reads ctp, reporting not
        /// pressed while it is still null.
        /// </summary>
        public static NetOffice.OfficeApi._CustomTaskPane ctp;
        public static NetOffice.OfficeApi.ICTPFactory _ctpFactory;
        /// <summary>
        /// ActiveWorksheet is set in OnStartupComplete from the active sheet. When a chart sheet is
        /// active, GetEnabled and GetContentSelect read ActiveWorkbook to find its worksheet named
        /// "data". If ActiveWorkbook is null at that point, the lookup throws, and the caller's
        /// catch makes the control disabled or the menu empty.
        /// </summary>
        public static Worksheet ActiveWorksheet;
        public static Workbook ActiveWorkbook;
        /// <summary>
        /// Set only by RibbonLoad. Select2007, InvalidateRibbon and Switch2007 all return at once
        /// while it is null, so a call made before Office loads the ribbon changes neither metas
        /// nor switch_status.
        /// </summary>
        static NetOffice.OfficeApi.IRibbonUI myRibbonUI2007;
        /// <summary>
        /// Snapshot list built by Select2007 and read by GetContentSelect. It stays null until the
        /// first Select2007 call after the ribbon has loaded. Until then GetContentSelect returns
        /// only the menu header for the select, template and unlink menus.
        /// </summary>
        static List<SelectMetadata> metas = null;

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }
        /// <summary>
        /// Captured when the Addin instance is constructed, so it belongs to the thread that
        /// creates the add-in. OnStartupComplete hands it to Core.Init, and the Dispatcher property
        /// exposes the same object.
        /// </summary>
        Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Display data copied from one BELLEROObj when Select2007 runs. GetContentSelect builds
        /// the RIBBON_SELECT2, RIBBON_UPDATE_TEMPLATE and RIBBON_UNLINK menus from these copies.
        /// Those menus therefore show names, ranges and descriptions as they were at the last
        /// Select2007 call, not the live state of the objects.
        /// </summary>
        public class SelectMetadata
        {
            /// <summary>
            /// Every field is computed once here. Later renames of the workbook, sheet or chart
            /// only show up after Select2007 builds a new snapshot.
            /// </summary>
            public SelectMetadata(BELLEROObj obj)
            {
                // A null wsChart means the object lives on a worksheet. Otherwise it lives on a
                // chart sheet, and the workbook and name come from wsChart. In both branches the
                // NetOffice wrapper of the parent workbook is disposed once its name has been
                // read, which releases that COM reference.
                if (obj.wsChart == null)
                {
                    Workbook w = (Workbook)obj.ws.Parent;
                    parentName = w.Name;
                    if (w != null)
                    {
                        w.Dispose();
                    }
                    name = obj.ws.Name;
                    isFullSheetChart = false;
                }
                else
                {
                    // Only the chart-sheet branch is guarded. If reading the parent or the name
                    // throws, parentName becomes Constants.NA_ERROR and name is empty.
                    // isFullSheetChart stays true, so GetContentSelect still formats the entry in
                    // the chart-sheet shape.
                    try
                    {
                        Workbook w = (Workbook)obj.wsChart.Parent;
                        parentName = w.Name;
                        if (w != null)
                        {
                            w.Dispose();
                        }
                        name = obj.wsChart.Name;
                        isFullSheetChart = true;
                    }
                    catch
                    {
                        parentName = Constants.NA_ERROR;
                        name = "";
                        isFullSheetChart = true;
                    }
                }

                // Both identifiers are kept because the menus differ: localKey goes into the
                // RIBBON_SELECT2 items, while the template and unlink items carry localId.
                localKey = obj.GetLocalKey();
                localId = obj.localId;
                description = obj.description;
                // An object flagged is_form is stored as ObjType.Form, whatever its own type is.
                // This places it in the advanced views section of the RIBBON_SELECT2 menu rather
                // than in the section for its stored type.
                if (obj.is_form)
                {
                    type = ObjType.Form;
                }
                else
                {
                    type = obj.type;
                }
                // For chart objects, range holds a chart name rather than a cell address. It
                // starts as Constants.NA and is replaced by the embedded chart object's name. It
                // is then replaced again by the chart sheet's name when wsChart is set, so the
                // sheet name wins when both exist. A failed read stores Constants.NA_ERROR and
                // sets errorChart on the object itself, which other code can then see.
                if (obj.partialType == PartialType.CHART)
                {
                    this.isFullSheet = false;
                    this.range = Constants.NA;
                    if (obj.chartObject != null)
                    {
                        try
                        {
                            range = obj.chartObject.Name;
                        }
                        catch
                        {
                            range = Constants.NA_ERROR;
                            obj.errorChart = true;
                        }
                    }

                    if (obj.wsChart != null)
                    {
                        try
                        {
                            range = obj.wsChart.Name;
                        }
                        catch
                        {
                            range = Constants.NA_ERROR;
                            obj.errorChart = true;
                        }
                    }
                }
                else if (obj.partialType != PartialType.FULL_SHEET)
                {
                    // Any other partial type is a cell range. Address(false, false) gives a
                    // relative A1 address without dollar signs, for example B2:D10 rather than
                    // $B$2:$D$10. If GetRange returns null, range is left null and isFullSheet
                    // stays false. The Range wrapper is disposed once its address is read.
                    this.isFullSheet = false;
                    Excel.Range r = obj.GetRange();
                    if (r != null)
                    {
                        range = r.Address(false, false);
                        if (r != null)
                        {
                            r.Dispose();
                        }
                    }
                }
                else
                {
                    // A full-sheet object has no range. GetContentSelect checks isFullSheet before
                    // anything else and then leaves out both the sheet name and the range.
                    this.isFullSheet = true;
                    this.range = "";
                }
            }

            /// <summary>
            /// Public fields read by GetContentSelect. parentName is the workbook name, and name is
            /// the sheet or chart sheet name. range is a cell address, a chart name or an NA
            /// marker. type decides which menu section lists the entry.
            /// </summary>
            public String parentName;
            public String name;
            public String description;
            public String localKey;
            public String localId;
            public ObjType type;
            public String range;
            public bool isFullSheet;
            public bool isFullSheetChart;
        }

        /// <summary>
        /// Cleared and set in OnConnection from the host version, so at most one of them is true.
        /// When none is true, OnStartupComplete skips Core.Init and OnDisconnection skips
        /// Core.Shutdown.
        /// </summary>
        public static bool v2007 = false;
        public static bool v2010 = false;
        public static bool v2013 = false;
        public static bool v2016 = false;
        /// <summary>
        /// The on/off state shown by the RIBBON_G_SWITCH toggle; only Switch2007 changes it. While
        /// it is false, GetEnabled disables every control except the switch. getVisible also hides
        /// RIBBON_G_STATUS, and GetImage2 returns no status image.
        /// </summary>
        private static bool switch_status = true;
        /// <summary>
        /// Drives both the pressed state and the label of the RIBBON_MS_HIGHLIGHTED toggle.
        /// </summary>
        public static bool is_highlighted = false;
        /// <summary>
        /// The status screentip and the status image count as connected only when sbc_status,
        /// notify_status and login_status are all true. The supertip looks at notify_status first
        /// and only then at the other two. login_status is also checked by GetEnabled for the
        /// report and edit buttons.
        /// </summary>
        public static bool sbc_status = true;
        public static bool notify_status = false;
        public static bool login_status = false;
        /// <summary>
        /// Read by GetLabel and GetImage2. 0 gives the synced label and the enabled image, and 1
        /// gives the update label and the upgrade image. Any other value, such as 2 or -1, gives
        /// the error label and the error image.
        /// </summary>
        public static int update_available = 0;
        public static bool Visible2013 = false;
		public static bool ctpNeedsRefresh = false;

        public static bool IsOffice2007 { get { return v2007; } }
        public static bool IsOffice2010 { get { return v2010; } }

        /// <summary>
        /// Tags of the entries the right-click menu adds to the cell command bars (RIBBON_*) and
        /// to the table command bars (DRILL_*). They all start with Globals.tagPrefix, so
        /// Core.ResetCommandBars finds and removes them.
        /// </summary>
        public const string RIBBON_BELLERO_TOOL = Globals.tagPrefix + "Tool";
        public const string DRILL_BELLERO_TOOL = Globals.tagPrefix + "DrillTool";
        public const string RIBBON_BELLERO_POPMENU = Globals.tagPrefix + "PopMenu";
        public const string DRILL_BELLERO_POPMENU = Globals.tagPrefix + "DrillPopMenu";
        public const string POPUP_BUTTON_SELECT = Globals.tagPrefix + "Select";
        public const string POPUP_BUTTON_IMPORT = Globals.tagPrefix + "Import";
        public const string POPUP_BUTTON_EXPORT = Globals.tagPrefix + "Export";
        public const string POPUP_BUTTON_SWITCH = Globals.tagPrefix + "Switch";
        public const string POPUP_BUTTON_COEDIT = Globals.tagPrefix + "Coedit";
        public const string DRILL_BUTTON_SELECT = Globals.tagPrefix + "DrillSelect";
        public const string DRILL_BUTTON_IMPORT = Globals.tagPrefix + "DrillImport";
        public const string DRILL_BUTTON_EXPORT = Globals.tagPrefix + "DrillExport";
        public const string DRILL_BUTTON_SWITCH = Globals.tagPrefix + "DrillSwitch";
        public const string DRILL_BUTTON_COEDIT = Globals.tagPrefix + "DrillCoedit";
        public const string DRILL_BUTTON_STOCK_STOP = Globals.tagPrefix + "DrillStockStop";
        public const string RIBBON_BUTTON_UPLOAD = Globals.tagPrefix + "Upload";
        public const string RIBBON_BUTTON_PREFERENCES = Globals.tagPrefix + "Preferences";

        /// <summary>
        /// Path under the current user's hive where RegisterFunction writes the Excel add-in values
        /// and UnregisterFunction deletes them. MY_ADDIN_KEY names the subkey below it.
        /// </summary>
        private static readonly string REGISTRY_CLIENTS_KEY = Constants.HKEY + @"Software\Microsoft\Office\Excel\Addins\";
        /// <summary>
        /// The subkey name, the friendly name and the description all reuse the same string.
        /// </summary>
        private static readonly string MY_ADDIN_KEY = BELLERO.Client.Common.Strings.SPREADSHEETSPACE;
        private static readonly string FRIENDLY_NAME = BELLERO.Client.Common.Strings.SPREADSHEETSPACE;
        private static readonly string FEATURE_DESC = BELLERO.Client.Common.Strings.SPREADSHEETSPACE;

        #region IDTExtensibility2 Members

        /// <summary>
        /// Office calls this first when it loads the add-in. Logger.Init runs before anything else
        /// so every later step, including a failure, can be logged. The try turns any exception
        /// into a logged error instead of a failed load.
        /// </summary>
        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref System.Array custom)
        {
            try
            {
                Logger.Init();
                Logger.Info(Strings.PLUGIN_LOADING);
                // The wrapper is created with no parent, so it is the root from which all later
                // Excel objects in this class are reached.
                XlsObj = new Excel.Application(null, Application);

                v2016 = v2013 = v2010 = v2007 = false;
                // Version is a string such as "16.0". Parsing with the invariant culture keeps the
                // dot as the decimal separator. Under a locale whose decimal separator is a comma,
                // "16.0" would otherwise be read as a different number.
                Double version = Double.Parse(XlsObj.Version, System.Globalization.CultureInfo.InvariantCulture);
                // For example, "16.0" sets v2016, "15.0" sets v2013, "14.0" sets v2010 and "12.0"
                // sets v2007. A version such as "13.0" or "11.0" sets no flag. Core is then
                // neither started nor shut down, although the ribbon callbacks still answer.
                if (version >= 16)
                {
                    v2016 = true;
                }
                if (version == 15)
                {
                    v2013 = true;
                }
                if (version == 14)
                {
                    v2010 = true;
                }
                else if (version == 12)
                {
                    v2007 = true;
                }
                // Office calls OnStartupComplete by itself only when the add-in loads together
                // with the host at startup. When the add-in is connected later, for example from
                // the add-ins dialog, the method is called here so the initialization still runs.
                if (ConnectMode != ext_ConnectMode.ext_cm_Startup)
                {
                    Logger.Info(Strings.PLUGIN_LOADING_ABOUT_DELAY);
                    OnStartupComplete(ref custom);
                }

                Logger.Info(Strings.PLUGIN_LOADING_ABOUT);
                // The helper process starts only if no process with that name is running already,
                // so connecting the add-in again does not start a second copy. Its executable
                // location is read from a configuration file under the roaming application data
                // folder. When that file is missing, nothing is started and loading goes on.
                if (Process.GetProcessesByName("SpreadSheetSpaceAbout").Length == 0)
                {
                    String path = Environment.ExpandEnvironmentVariables(@"%APPDATA%\SpreadSheetSpace\SpreadSheetSpaceAbout\about_location.conf");
                    if (File.Exists(path))
                    {
                        String location = File.ReadAllText(path);
                        Process.Start(Environment.ExpandEnvironmentVariables(@"""" + location + @" ""--wait-parent"" %PID% ""%APPDATA%\SpreadSheetSpace\SpreadSheetSpaceAbout\about.html"""));
                    }
                }
                Logger.Info(Strings.PLUGIN_LOADED_ABOUT);
            }
            catch (Exception ex)
            {
                // Logged and swallowed, so Excel keeps running. Steps after the failing one are
                // skipped. If the failure happens before the version flags are set, they stay
                // false and later startup leaves Core alone.
                Logger.Error(Strings.PLUGIN_ERROR_LOAD, ex);
            }
        }

        /// <summary>
        /// For a removal that is not a host shutdown, OnBeginShutdown is called here so the closing
        /// message is logged in that path too. Core.Shutdown runs only when a version flag is set,
        /// the same condition under which OnStartupComplete called Core.Init. Its exceptions are
        /// ignored so that unloading finishes.
        /// </summary>
        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref System.Array custom)
        {
            if (RemoveMode != ext_DisconnectMode.ext_dm_HostShutdown)
            {
                OnBeginShutdown(ref custom);
            }
            try
            {
                if (v2007 || v2010 || v2013 || v2016)
                {
                    Core.Shutdown();
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Reached either from Office or from OnConnection. The steps run in a fixed order: Core
        /// starts, the first-run proxy question is asked, activation is settled, and only then are
        /// workbooks registered and features fetched. Any exception ends the method at that point
        /// and is logged.
        /// </summary>
        public void OnStartupComplete(ref System.Array custom)
        {
            try
            {
                Logger.Init();

                Logger.Info(Strings.PLUGIN_AFTER_STARTUP);
                // Visual styles are enabled before the first dialog appears, such as the proxy
                // question or the activation form.
                System.Windows.Forms.Application.EnableVisualStyles();

                if (v2007 || v2010 || v2013 || v2016)
                {
                    // Core receives the host application, the dispatcher and three callbacks:
                    // Switch2007 for the on/off state, Select2007 for the current object list, and
                    // InvalidateRibbon to refresh the controls.
                    Core.Init(XlsObj, dispatcher, Switch2007, true, Select2007, InvalidateRibbon);
                    Logger.Info(Strings.PLUGIN_STARTED_VERSION);
                }
 
                if (Configurator.config.firstRun)
                {
                    // The system proxy settings are asked which proxy they would use for the
                    // server URL. That URL is built from the protocol flag, the default server
                    // address and the web server port. When no proxy applies, GetProxy returns the
                    // destination itself.
                    Uri proxyURI = System.Net.WebRequest.GetSystemWebProxy().GetProxy(new Uri((Configurator.config.httpProtocol ? Constants.HTTPS : Constants.HTTP) + Configurator.defaultServerAddress + Constants.WEB_SERVER_PORT));

                    // Uri.Equals accepts a string and parses it before comparing. A direct
                    // connection therefore compares equal to the server URL, and the question is
                    // skipped.
                    if (!proxyURI.Equals((Configurator.config.httpProtocol ? Constants.HTTPS : Constants.HTTP) + Configurator.defaultServerAddress + Constants.WEB_SERVER_PORT))
                    {
                        // The question is asked only when no proxy is stored, or when the stored
                        // one is not part of the detected proxy URI. A stored proxy that already
                        // matches is left as it is.
                        if (Configurator.config.proxy == null || Configurator.config.proxy == "" || !proxyURI.ToString().Contains(Configurator.config.proxy))
                        {
                            CustomMessageBox a = new CustomMessageBox(Strings.PROXY_DETECTION, Strings.MSGBOX_TITLE, MessageBoxButtons.YesNo, SystemIcons.Question.ToBitmap());
                            DialogResult dialogResult1 = a.ShowDialog();
                            a.Dispose();
                            // Only a Yes answer changes the configuration. Any other answer leaves
                            // useProxy, proxy and port as they were.
                            if (a.dialog == DialogResult.Yes)
                            {
                                Configurator.config.useProxy = true;
                                String proxyURIString = proxyURI.GetComponents(UriComponents.Scheme |
                                    UriComponents.UserInfo | UriComponents.Host | UriComponents.Path |
                                    UriComponents.Query | UriComponents.Fragment,
                                    UriFormat.UriEscaped);
                                while (proxyURIString[proxyURIString.Length - 1] == '/')
                                {
                                    proxyURIString = proxyURIString.Substring(0, proxyURIString.Length - 1);
                                }
                                Configurator.config.proxy = proxyURIString;
                                Configurator.config.port = proxyURI.Port;
                                // Saved at once, so the answer is kept even if a later startup
                                // step throws.
                                Configurator.Save(Configurator.config);
                            }
                        }
                    }
                }

                // Activation is settled before the workbooks are registered or features are
                // fetched. The BELLERO client type shows the activation form. The other three listed
                // client types clear the flag directly. The finally block saves the configuration
                // whether the form closes normally or throws. An exception from the form is
                // swallowed, so startup continues.
                if (Configurator.config.activation)
                {
                    try
                    {
                        if (Configurator.clientType == Common.CommonUtil.ClientInstance.BELLERO)
                        {
                            ActivationForm f = new ActivationForm();
                            f.ShowDialog();
                        }
                        else if (Configurator.clientType == Common.CommonUtil.ClientInstance.SSSA ||
                            Configurator.clientType == Common.CommonUtil.ClientInstance.GarnoNex ||
                            Configurator.clientType == Common.CommonUtil.ClientInstance.SSSAG)
                        {
                            Configurator.config.activation = false;
                        }
                    }
                    catch
                    { }
                    finally
                    {
                        Configurator.Save(Configurator.config);
                    }
                }
                // Everything below waits for activation to be cleared. If the activation form
                // closes with activation still set, no workbooks are registered, no features are
                // fetched and the startup check and pipe are not started. GetEnabled also keeps
                // every control disabled.
                if (!Configurator.config.activation)
                {
                    ActiveWorksheet = (Worksheet)XlsObj.ActiveSheet;
                    // Every workbook that is already open gets registered, so objects in files
                    // opened before the add-in loaded are tracked too. Each addition holds
                    // BELLEROObjListLocker, the same lock the ribbon callbacks take while reading the
                    // list.
                    foreach (Excel.Workbook w in XlsObj.Workbooks)
                    {
                        lock (BELLEROObj.BELLEROObjListLocker)
                        {
                            BELLEROObj.AddBELLEROObjListInternal(w);
                        }
                    }

                    // Global features are fetched whether or not the user is signed in. User
                    // features are fetched only for an authenticated user, and a failure there is
                    // logged without stopping startup.
                    API.GetGlobalFeatures();

                    try
                    {
                        if (Configurator.isAuthenticated())
                        {
                            API.GetUserFeatures();
                        }
                    }
                    catch
                    {
                        Logger.Error(Strings.USER_FEATURES_ERROR);
                    }
                    if (Configurator.config.firstRun)
                    {
                        // On the first run, fullRibbonEnabled is set to the opposite of
                        // simplifiedRibbon. GetGroupVisible hides the actions group while
                        // fullRibbonEnabled is false, and getVisible hides the console.
                        if (Configurator.config.simplifiedRibbon)
                        {
                            Configurator.config.fullRibbonEnabled = false;
                        }
                        else
                        {
                            Configurator.config.fullRibbonEnabled = true;
                        }

                        // The finally block saves the cleared firstRun flag and then deletes the
                        // file at loginFromInstaller_path, so that file is used on one run only.
                        try
                        {
                            Configurator.config.firstRun = false;
                        }
                        catch { }
                        finally
                        {
                            Configurator.Save(Configurator.config);
                            if (File.Exists(Common.Common.loginFromInstaller_path))
                            {
                                File.Delete(Common.Common.loginFromInstaller_path);
                            }
                        }
                    }

                    // The startup check is scheduled and a PipeBridge is constructed only after
                    // every open workbook has been registered. No reference to the PipeBridge is
                    // kept in this class.
                    ExcelSyncScenarios.ScheduleStartupCheck();
                    new PipeBridge();
                }
                Logger.Info(Strings.PLUGIN_ACTIVATED);
            }
            catch (Exception ex)
            {
                // When the message equals Strings.ERROR_STR1, login_status is cleared and the
                // selected objects are refreshed with null. The status getters then report a
                // disconnected state the next time they are called. Other errors are only logged.
                if (ex.Message == Strings.ERROR_STR1)
                {
                    Addin.login_status = false;
                    RibbonCommands.RefreshSelectedObjects(null);
                }
                Logger.Error(Strings.PLUGIN_ERROR_ACTIVATION, ex);
            }
        }
        #endregion

        /// <summary>
        /// Required by IDTExtensibility2. A change to the set of loaded add-ins needs no action
        /// here.
        /// </summary>
        public void OnAddInsUpdate(ref Array custom) { }

        /// <summary>
        /// Only logs. OnDisconnection also calls it for removals other than host shutdown.
        /// </summary>
        public void OnBeginShutdown(ref Array custom)
        {
            Logger.Info(Strings.PLUGIN_CLOSING);
        }

        /// <summary>
        /// Called through Core with the current objects. It reuses one metas list: the list is
        /// cleared and gets one SelectMetadata for each object except FormRow entries. The ribbon
        /// is then invalidated so Office asks GetContentSelect for fresh menus. If a SelectMetadata
        /// constructor throws, metas is left partly filled and the error is logged.
        /// </summary>
        public static void Select2007(List<BELLEROObj> list)
        {
            try
            {
                if (myRibbonUI2007 == null)
                {
                    return;
                }
                if (metas == null)
                {
                    metas = new List<SelectMetadata>();
                }
                metas.Clear();
                foreach (BELLEROObj obj in list)
                {
                    // FormRow objects are dropped here, which is why they never appear in the
                    // select, template or unlink menus.
                    if (obj.type != ObjType.FormRow)
                    {
                        metas.Add(new SelectMetadata(obj));
                    }
                }

                myRibbonUI2007.Invalidate();
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_SELECT2007, ex);
            }
        }

        /// <summary>
        /// Lets Core force every ribbon control to be queried again. Before the ribbon has loaded
        /// there is nothing to refresh. Failures are logged at info level only.
        /// </summary>
        public static void InvalidateRibbon()
        {
            try
            {
                if (myRibbonUI2007 == null)
                {
                    return;
                }
                myRibbonUI2007.Invalidate();
            }
            catch (Exception ex)
            {
                Logger.Info("InvalidateRibbon()", ex);
            }
        }

        /// <summary>
        /// Stores the new on/off state and invalidates the ribbon. On the next query, the toggle
        /// label, its pressed state, the status visibility and GetEnabled all follow the new value.
        /// The state is stored only after the ribbon object is known.
        /// </summary>
        public static void Switch2007(bool is_on)
        {
            try
            {

                if (myRibbonUI2007 == null)
                {
                    return;
                }

                switch_status = is_on;

                myRibbonUI2007.Invalidate();

            }
            catch (Exception ex)
            {
                Logger.Error("Switch2007()", ex);
            }
        }

        #region IRibbonExtensibility Members

        /// <summary>
        /// RibbonID is not checked, so the same markup is returned for every ribbon the host asks
        /// about. If the embedded resource cannot be read, the user sees an error box and an empty
        /// string is returned, which loads no ribbon customization.
        /// </summary>
        public string GetCustomUI(string RibbonID)
        {
            try
            {
                return ReadRessourceFile("Ribbon.xml");
            }
            catch (Exception e)
            {
                string message = String.Format(Strings.RIBBON_ERROR_XML_LOAD, e.Message, System.Environment.NewLine);
                DialogResult q = System.Windows.Forms.MessageBox.Show(Strings.RIBBON_ERROR_XML + message, MY_ADDIN_KEY, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return "";
            }
        }

        #endregion

        /// <summary>
        /// Office passes the IRibbonUI here when the custom UI loads. Every later Invalidate call
        /// goes through the object kept in myRibbonUI2007.
        /// </summary>
        public void RibbonLoad(NetOffice.OfficeApi.IRibbonUI ribbon)
        {
            myRibbonUI2007 = ribbon;
        }

        #region Actions

        /// <summary>
        /// Maps a control id to its description text. An id not listed, or a failure while reading
        /// it, gives an empty string. Some ids share a text, such as RIBBON_VIEWS_GROUP and
        /// RIBBON_VIEWS_CREATE, or RIBBON_CO_EDIT_GROUP and RIBBON_COEDIT_CREATE.
        /// </summary>
        public String GetDescription(NetOffice.OfficeApi.IRibbonControl Control)
        {
            String description;
            try
            {
                description = "";
                String ctrlID = Control.Id;
                switch (ctrlID)
                {
                    case Constants.RIBBON_SNAPSHOTS_GROUP:
                        description = MenuStrings.RIBBON_SNAPSHOTS_SEND_DESCRIPTION;
                        break;
                    case Constants.RIBBON_SNAPSHOT_IMPORT:
                        description = MenuStrings.RIBBON_SNAPSHOTS_RECEIVE_DESCRIPTION;
                        break;
                    case Constants.RIBBON_VIEWS_GROUP:
                    case Constants.RIBBON_VIEWS_CREATE:
                        description = MenuStrings.RIBBON_VIEWS_EXPOSE_DESCRIPTION;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_EXPOSE:
                        description = MenuStrings.RIBBON_VIEWS_CONNECT_DESCRIPTION;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT:
                        description = MenuStrings.RIBBON_VIEWS_SYNC_DESCRIPTION;
                        break;
                    case Constants.RIBBON_SHARINGS_GROUP:
                        description = MenuStrings.RIBBON_SHARINGS_CREATE_DESCRIPTION;
                        break;
                    case Constants.RIBBON_CO_EDIT_GROUP:
                    case Constants.RIBBON_COEDIT_CREATE:
                        description = MenuStrings.RIBBON_COEDIT_CREATE_DESCRIPTION;
                        break;
                    case Constants.RIBBON_SHARING_SPREADSHEET_IMPORT:
                        description = MenuStrings.RIBBON_SHARINGS_JOIN_DESCRIPTION;
                        break;
                    case Constants.RIBBON_COEDIT_SPREADSHEET_IMPORT:
                        description = MenuStrings.RIBBON_COEDIT_JOIN_DESCRIPTION;
                        break;
                    case Constants.RIBBON_FORMS_GROUP:
                        description = MenuStrings.RIBBON_FORMS_PREPARE_DESCRIPTION;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_EXPOSE:
                        description = MenuStrings.RIBBON_FORMS_FILLOUT_DESCRIPTION;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT:
                        description = MenuStrings.RIBBON_FORMS_REPORT_DESCRIPTION;
                        break;
                    case Constants.RIBBON_MS_PUBLISH:
                        description = MenuStrings.RIBBON_PUBLISH_VIEW_DESCRIPTION;
                        break;
                    case Constants.RIBBON_MS_HIGHLIGHTED:
                        description = MenuStrings.RIBBON_HIGHLIGHT_DESCRIPTION;
                        break;
                    case Constants.RIBBON_HELP_TUTORIALS:
                        description = MenuStrings.RIBBON_TUTORIAL_DESCRIPTION;
                        break;
                    case Constants.RIBBON_HELP_WEB_DOCUMENTATION:
                        description = MenuStrings.RIBBON_WEB_DOCUMENTATION_DESCRIPTION;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_DESCRIPTION_ERROR, ex);
                description = "";
            }
            return description;
        }

        /// <summary>
        /// The same id-to-text mapping for screentips. Only the RIBBON_G_STATUS entry depends on
        /// state, and only its two texts go through NewlineEscape. RIBBON_MS_SETTINGS and the
        /// sign-in button share the preferences screentip.
        /// </summary>
        public String GetScreentip(NetOffice.OfficeApi.IRibbonControl Control)
        {
            String screentip;
            try
            {
                screentip = "";
                String ctrlID = Control.Id;
                switch (ctrlID)
                {
                    case Constants.RIBBON_MENU_SNAPSHOTS_IMPORT_EXPOSE:
                        screentip = MenuStrings.RIBBON_MENU_SNAPSHOTS_SCREENTIP;
                        break;
                    case Constants.RIBBON_SNAPSHOTS_GROUP:
                        screentip = MenuStrings.RIBBON_SNAPSHOTS_SEND_SCREENTIP;
                        break;
                    case Constants.RIBBON_SNAPSHOT_IMPORT:
                        screentip = MenuStrings.RIBBON_SNAPSHOTS_RECEIVE_SCREENTIP;
                        break;
                    case Constants.RIBBON_MENU_VIEWS_IMPORT_EXPOSE:
                        screentip = MenuStrings.RIBBON_MENU_VIEWS_SCREENTIP;
                        break;
                    case Constants.RIBBON_VIEWS_GROUP:
                    case Constants.RIBBON_VIEWS_CREATE:
                        screentip = MenuStrings.RIBBON_VIEWS_EXPOSE_SCREENTIP;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_EXPOSE:
                        screentip = MenuStrings.RIBBON_VIEWS_CONNECT_SCREENTIP;
                        break;
                    case Constants.RIBBON_MS_IMPORT:
                        screentip = MenuStrings.RIBBON_IMPORT_SCREENTIP;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT:
                        screentip = MenuStrings.RIBBON_VIEWS_SYNC_SCREENTIP;
                        break;
                    case Constants.RIBBON_MENU_SHARINGS_COEDIT:
                        screentip = MenuStrings.RIBBON_MENU_SHARINGS_SCREENTIP;
                        break;
                    case Constants.RIBBON_MENU_COEDIT:
                        screentip = MenuStrings.RIBBON_MENU_COEDIT_SCREENTIP;
                        break;
                    case Constants.RIBBON_SHARINGS_GROUP:
                        screentip = MenuStrings.RIBBON_SHARINGS_CREATE_SCREENTIP;
                        break;
                    case Constants.RIBBON_CO_EDIT_GROUP:
                    case Constants.RIBBON_COEDIT_CREATE:
                        screentip = MenuStrings.RIBBON_COEDIT_CREATE_SCREENTIP;
                        break;
                    case Constants.RIBBON_SHARING_SPREADSHEET_IMPORT:
                        screentip = MenuStrings.RIBBON_SHARINGS_JOIN_SCREENTIP;
                        break;
                    case Constants.RIBBON_COEDIT_SPREADSHEET_IMPORT:
                        screentip = MenuStrings.RIBBON_COEDIT_JOIN_SCREENTIP;
                        break;
                    case Constants.RIBBON_MENU_FORMS:
                        screentip = MenuStrings.RIBBON_MENU_FORMS_SCREENTIP;
                        break;
                    case Constants.RIBBON_FORMS_GROUP:
                        screentip = MenuStrings.RIBBON_FORMS_PREPARE_SCREENTIP;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_EXPOSE:
                        screentip = MenuStrings.RIBBON_FORMS_FILLOUT_SCREENTIP;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT:
                        screentip = MenuStrings.RIBBON_FORMS_REPORT_SCREENTIP;
                        break;
                    case Constants.RIBBON_MENU_EXPOSE:
                        screentip = MenuStrings.RIBBON_EXPOSE_SCREENTIP;
                        break;
                    case Constants.RIBBON_MENU_OUTBOUND_FORMS_FILL_OUT:
                        screentip = MenuStrings.RIBBON_FILL_OUT_SCREENTIP;
                        break;
                    case Constants.RIBBON_OUTBOUND_SNAPSHOT_SPREADSHEET_SERVER:
                        screentip = MenuStrings.RIBBON_SEND_SCREENTIP;
                        break;
                    case Constants.RIBBON_SNAPSHOT_IMPORT_MENU:
                        screentip = MenuStrings.RIBBON_RECEIVE_SCREENTIP;
                        break;
                    case Constants.RIBBON_MENU_COMPOSE:
                        screentip = MenuStrings.RIBBON_COMPOSITION_SCREENTIP;
                        break;
                    case Constants.RIBBON_MS_VIEW_HISTORY:
                        screentip = MenuStrings.RIBBON_HISTORY_SCREENTIP;
                        break;
                    case Constants.RIBBON_MS_SETTINGS:
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN:
                        screentip = MenuStrings.RIBBON_PREFERENCES_SCREENTIP;
                        break;
                    case Constants.RIBBON_EDIT2:
                        screentip = MenuStrings.RIBBON_EDIT2_SCREENTIP;
                        break;
                    case Constants.RIBBON_EDIT3:
                        screentip = MenuStrings.RIBBON_EDIT3_SCREENTIP;
                        break;
                    case Constants.RIBBON_OUTBOUND_PF:
                        screentip = MenuStrings.RIBBON_EDIT_PF_SCREENTIP;
                        break;
                    case Constants.RIBBON_OUTBOUND_FF:
                        screentip = MenuStrings.RIBBON_EDIT_FF_SCREENTIP;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_REFRESH:
                        screentip = MenuStrings.RIBBON_REFRESH_IMPORT_SCREENTIP;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_UPDATE:
                        screentip = MenuStrings.RIBBON_UPDATE_EXPOSE_SCREENTIP;
                        break;
                    case Constants.RIBBON_SELECT:
                        screentip = MenuStrings.RIBBON_SELECT_SCREENTIP;
                        break;
                    case Constants.RIBBON_SELECT3:
                        screentip = MenuStrings.RIBBON_SELECT3_SCREENTIP;
                        break;
                    case Constants.RIBBON_MS_ABOUT:
                        screentip = MenuStrings.RIBBON_ABOUT_SCREENTIP;
                        break;
                    case Constants.RIBBON_G_SWITCH:
                        screentip = MenuStrings.RIBBON_TOGGLE_SCREENTIP;
                        break;
                    // Connected needs all three flags. For example, sbc_status and login_status
                    // true with notify_status false gives the disconnected screentip.
                    case Constants.RIBBON_G_STATUS:
                        if (sbc_status && notify_status && login_status)
                        {
                            screentip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_STATUS_CONNECTED_SCREENTIP);
                        }
                        else
                        {
                            screentip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_STATUS_DISCONNECTED_SCREENTIP);
                        }
                        break;
                    case Constants.RIBBON_MS_PLUGIN_CONSOLE:
                        screentip = MenuStrings.RIBBON_CONSOLE_SCREENTIP;
                        break;
                    case Constants.RIBBON_HELP_MENU:
                        screentip = MenuStrings.RIBBON_HELP_MENU_SCREENTIP;
                        break;
                    case Constants.RIBBON_HELP_TUTORIALS:
                        screentip = MenuStrings.RIBBON_TUTORIAL_SCREENTIP;
                        break;
                    case Constants.RIBBON_HELP_WEB_DOCUMENTATION:
                        screentip = MenuStrings.RIBBON_WEB_DOCUMENTATION_SCREENTIP;
                        break;
                    case Constants.RIBBON_UPDATE_TEMPLATE:
                        screentip = MenuStrings.RIBBON_UPDATE_TEMPLATE_SCREENTIP;
                        break;
                    case Constants.RIBBON_MS_PUBLISH:
                        screentip = MenuStrings.RIBBON_PUBLISH_VIEW_SCREENTIP;
                        break;
                    case Constants.RIBBON_MS_HIGHLIGHTED:
                        screentip = MenuStrings.RIBBON_HIGHLIGHT_SCREENTIP;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_SCREENTIP_ERROR, ex);
                screentip = "";
            }
            return screentip;
        }

        /// <summary>
        /// Supertips differ from screentips in two ways. Every text goes through NewlineEscape.
        /// Also, RIBBON_CO_EDIT_GROUP takes the co-edit menu supertip, while RIBBON_COEDIT_CREATE
        /// has a text of its own.
        /// </summary>
        public String GetSupertip(NetOffice.OfficeApi.IRibbonControl Control)
        {
            String supertip;
            try
            {
                supertip = "";
                String ctrlID = Control.Id;
                switch (ctrlID)
                {
                    case Constants.RIBBON_MENU_SNAPSHOTS_IMPORT_EXPOSE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_MENU_SNAPSHOTS_SUPERTIP);
                        break;
                    case Constants.RIBBON_SNAPSHOTS_GROUP:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_SNAPSHOTS_SEND_SUPERTIP);
                        break;
                    case Constants.RIBBON_SNAPSHOT_IMPORT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_SNAPSHOTS_RECEIVE_SUPERTIP);
                        break;
                    case Constants.RIBBON_MENU_VIEWS_IMPORT_EXPOSE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_MENU_VIEWS_SUPERTIP);
                        break;
                    case Constants.RIBBON_VIEWS_GROUP:
                    case Constants.RIBBON_VIEWS_CREATE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_VIEWS_EXPOSE_SUPERTIP);
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_EXPOSE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_VIEWS_CONNECT_SUPERTIP);
                        break;
                    case Constants.RIBBON_MS_IMPORT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_IMPORT_SUPERTIP);
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_VIEWS_SYNC_SUPERTIP);
                        break;
                    case Constants.RIBBON_MENU_SHARINGS_COEDIT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_MENU_SHARINGS_SUPERTIP);
                        break;
                    case Constants.RIBBON_MENU_COEDIT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_MENU_COEDIT_SUPERTIP);
                        break;
                    case Constants.RIBBON_SHARINGS_GROUP:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_SHARINGS_CREATE_SUPERTIP);
                        break;
                    case Constants.RIBBON_CO_EDIT_GROUP:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_MENU_COEDIT_SUPERTIP);
                        break;
                    case Constants.RIBBON_COEDIT_CREATE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_COEDIT_CREATE_SUPERTIP);
                        break;
                    case Constants.RIBBON_SHARING_SPREADSHEET_IMPORT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_SHARINGS_JOIN_SUPERTIP);
                        break;
                    case Constants.RIBBON_COEDIT_SPREADSHEET_IMPORT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_COEDIT_JOIN_SUPERTIP);
                        break;
                    case Constants.RIBBON_MENU_FORMS:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_MENU_FORMS_SUPERTIP);
                        break;
                    case Constants.RIBBON_FORMS_GROUP:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_FORMS_PREPARE_SUPERTIP);
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_EXPOSE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_FORMS_FILLOUT_SUPERTIP);
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_FORMS_REPORT_SUPERTIP);
                        break;
                    case Constants.RIBBON_MENU_EXPOSE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_EXPOSE_SUPERTIP);
                        break;
                    case Constants.RIBBON_MENU_OUTBOUND_FORMS_FILL_OUT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_FILL_OUT_SUPERTIP);
                        break;
                    case Constants.RIBBON_OUTBOUND_SNAPSHOT_SPREADSHEET_SERVER:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_SEND_SUPERTIP);
                        break;
                    case Constants.RIBBON_SNAPSHOT_IMPORT_MENU:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_RECEIVE_SUPERTIP);
                        break;
                    case Constants.RIBBON_MENU_COMPOSE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_COMPOSITION_SUPERTIP);
                        break;
                    case Constants.RIBBON_MS_VIEW_HISTORY:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_HISTORY_SUPERTIP);
                        break;
                    case Constants.RIBBON_MS_SETTINGS:
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_PREFERENCES_SUPERTIP);
                        break;
                    case Constants.RIBBON_EDIT2:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_EDIT2_SUPERTIP);
                        break;
                    case Constants.RIBBON_EDIT3:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_EDIT3_SUPERTIP);
                        break;
                    case Constants.RIBBON_OUTBOUND_PF:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_EDIT_PF_SUPERTIP);
                        break;
                    case Constants.RIBBON_OUTBOUND_FF:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_EDIT_FF_SUPERTIP);
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_REFRESH:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_REFRESH_IMPORT_SUPERTIP);
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_UPDATE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_UPDATE_EXPOSE_SUPERTIP);
                        break;
                    case Constants.RIBBON_SELECT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_SELECT2_SUPERTIP);
                        break;
                    case Constants.RIBBON_SELECT3:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_SELECT3_SUPERTIP);
                        break;
                    case Constants.RIBBON_MS_ABOUT:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_ABOUT_SUPERTIP);
                        break;
                    case Constants.RIBBON_G_SWITCH:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_TOGGLE_SUPERTIP);
                        break;
                    // notify_status is checked first: false gives the disconnected text whatever
                    // the other flags hold. With notify_status true, a false sbc_status or
                    // login_status gives the unauthorized text. With all three true the supertip
                    // stays empty.
                    case Constants.RIBBON_G_STATUS:
                        if (!notify_status)
                        {
                            supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_STATUS_DISCONNECTED_SUPERTIP);
                        }
                        else if (!sbc_status || !login_status)
                        {
                            supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_STATUS_UNAUTHORIZED_SCREENTIP);
                        }
                        break;
                    case Constants.RIBBON_MS_PLUGIN_CONSOLE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_CONSOLE_SUPERTIP);
                        break;
                    case Constants.RIBBON_HELP_MENU:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_HELP_MENU_SUPERTIP);
                        break;
                    case Constants.RIBBON_HELP_TUTORIALS:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_TUTORIAL_SUPERTIP);
                        break;
                    case Constants.RIBBON_HELP_WEB_DOCUMENTATION:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_WEB_DOCUMENTATION_SUPERTIP);
                        break;
                    case Constants.RIBBON_UPDATE_TEMPLATE:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_UPDATE_TEMPLATE_SUPERTIP);
                        break;
                    case Constants.RIBBON_MS_PUBLISH:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_PUBLISH_VIEW_SUPERTIP);
                        break;
                    case Constants.RIBBON_MS_HIGHLIGHTED:
                        supertip = CommonUtil.NewlineEscape(MenuStrings.RIBBON_HIGHLIGHT_SUPERTIP);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_SUPERTIP_ERROR, ex);
                supertip = "";
            }
            return supertip;
        }

        /// <summary>
        /// Labels for static and dynamic controls, with an empty string for unknown ids and on
        /// failure. Several ids share one label, such as the five edit buttons and the three select
        /// menus.
        /// </summary>
        public String GetLabel(NetOffice.OfficeApi.IRibbonControl Control)
        {
            String label;
            try
            {
                label = "";
                String ctrlID = Control.Id;
                switch (ctrlID)
                {
                    case Constants.RIBBON_SYNC_ALL:
                        label = MenuStrings.RIBBON_SYNC_ALL;
                        break;
                    case Constants.RIBBON_RECEIVE_ALL:
                        label = MenuStrings.RIBBON_RECEIVE_ALL;
                        break;
                    case Constants.RIBBON_SEND_ALL:
                        label = MenuStrings.RIBBON_SEND_ALL;
                        break;
                    case Constants.RIBBON_UNLINK:
                        label = MenuStrings.RIBBON_UNLINK;
                        break;
                    case Constants.RIBBON_SEPARATOR_RECEIVE:
                        label = MenuStrings.RIBBON_SEPARATOR_RECEIVE;
                        break;
                    case Constants.RIBBON_SEPARATOR_SEND:
                        label = MenuStrings.RIBBON_SEPARATOR_SEND;
                        break;
                    case Constants.RIBBON_SEPARATOR_TAKE:
                        label = MenuStrings.RIBBON_SEPARATOR_TAKE;
                        break;
                    case Constants.RIBBON_SEPARATOR_SELECT_VIEWS:
                        label = MenuStrings.RIBBON_SEPARATOR_SELECT_VIEWS;
                        break;
                    case Constants.RIBBON_SEPARATOR_SELECT_SHARINGS:
                    case Constants.RIBBON_SEPARATOR_SELECT_COEDIT:
                        label = MenuStrings.RIBBON_SEPARATOR_SELECT_SHARINGS;
                        break;
                    case Constants.RIBBON_SEPARATOR_SELECT_FORMS:
                        label = MenuStrings.RIBBON_SEPARATOR_SELECT_FORMS;
                        break;
                    case Constants.RIBBON_GROUP_ACTIONS:
                        label = MenuStrings.RIBBON_GROUP_ACTIONS_LABEL;
                        break;
                    case Constants.RIBBON_MENU_SNAPSHOTS_IMPORT_EXPOSE:
                        label = MenuStrings.RIBBON_MENU_SNAPSHOTS_LABEL;
                        break;
                    case Constants.RIBBON_SNAPSHOTS_GROUP:
                        label = MenuStrings.RIBBON_SNAPSHOTS_SEND_LABEL;
                        break;
                    case Constants.RIBBON_SNAPSHOT_IMPORT:
                        label = MenuStrings.RIBBON_SNAPSHOTS_RECEIVE_LABEL;
                        break;
                    case Constants.RIBBON_MENU_VIEWS_IMPORT_EXPOSE:
                        label = MenuStrings.RIBBON_MENU_VIEWS_LABEL;
                        break;
                    case Constants.RIBBON_VIEWS_GROUP:
                    case Constants.RIBBON_VIEWS_CREATE:
                        label = MenuStrings.RIBBON_VIEWS_EXPOSE_LABEL;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_EXPOSE:
                        label = MenuStrings.RIBBON_VIEWS_CONNECT_LABEL;
                        break;
                    case Constants.RIBBON_MS_IMPORT:
                        label = MenuStrings.RIBBON_IMPORT_LABEL;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_ADVANCED_SEPARATOR:
                        label = MenuStrings.RIBBON_VIEWS_ADVANCED_SEPARATOR_TITLE;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT:
                        label = MenuStrings.RIBBON_VIEWS_SYNC_LABEL;
                        break;
                    case Constants.RIBBON_MENU_SHARINGS_COEDIT:
                        label = MenuStrings.RIBBON_MENU_SHARINGS_LABEL;
                        break;
                    case Constants.RIBBON_MENU_COEDIT:
                    case Constants.RIBBON_CO_EDIT_GROUP:
                        label = MenuStrings.RIBBON_MENU_COEDIT_LABEL;
                        break;
                    case Constants.RIBBON_COEDIT_ADVANCED_SEPARATOR:
                        label = MenuStrings.RIBBON_COEDIT_ADVANCED_TITLE;
                        break;
                    case Constants.RIBBON_SHARINGS_ADVANCED_SEPARATOR:
                        label = MenuStrings.RIBBON_SHARING_ADVANCED_TITLE;
                        break;
                    case Constants.RIBBON_SHARINGS_GROUP:
                        label = MenuStrings.RIBBON_SHARINGS_CREATE_LABEL;
                        break;
                    case Constants.RIBBON_COEDIT_CREATE:
                        label = MenuStrings.RIBBON_COEDIT_CREATE_LABEL;
                        break;
                    case Constants.RIBBON_SHARING_SPREADSHEET_IMPORT:
                        label = MenuStrings.RIBBON_SHARINGS_JOIN_LABEL;
                        break;
                    case Constants.RIBBON_COEDIT_SPREADSHEET_IMPORT:
                        label = MenuStrings.RIBBON_COEDIT_JOIN_LABEL;
                        break;
                    case Constants.RIBBON_MENU_FORMS:
                        label = MenuStrings.RIBBON_MENU_FORMS_LABEL;
                        break;
                    case Constants.RIBBON_FORMS_GROUP:
                        label = MenuStrings.RIBBON_FORMS_PREPARE_LABEL;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_EXPOSE:
                        label = MenuStrings.RIBBON_FORMS_FILLOUT_LABEL;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT:
                        label = MenuStrings.RIBBON_FORMS_REPORT_LABEL;
                        break;
                    case Constants.RIBBON_EDIT_GROUP:
                        label = MenuStrings.RIBBON_GROUP_EDIT_LABEL;
                        break;
                    // Only version 15 takes the 2013 tab label. Version 16 and later use the
                    // default label, because v2013 is false for them.
                    case Constants.RIBBON_CT_SPREADSHEET_SPACE:
                        if (v2013)
                        {
                            label = MenuStrings.SPREADSHEETSPACE_2013;
                        }
                        else
                        {
                            label = MenuStrings.SPREADSHEETSPACE;
                        }
                        break;
                    case Constants.RIBBON_ACTIONS:
                        label = MenuStrings.RIBBON_CONNECT_LABEL;
                        break;
                    case Constants.RIBBON_MENU_OUTBOUND:
                        label = MenuStrings.RIBBON_OUTBOUND_LABEL;
                        break;
                    case Constants.RIBBON_MENU_OUTBOUND_PF:
                        label = MenuStrings.RIBBON_PREPARE_FORM_LABEL2;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_COMPOSITION:
                        label = MenuStrings.RIBBON_COMPOSITION_LABEL;
                        break;
                    case Constants.RIBBON_MENU_SETTINGS:
                        label = MenuStrings.RIBBON_SETTINGS_LABEL;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_EXPOSE_FILLOUT:
                        label = MenuStrings.RIBBON_FILL_OUT_LABEL2;
                        break;
                    case Constants.RIBBON_SNAPSHOT_GROUP:
                        label = MenuStrings.RIBBON_SNAPSHOT_LABEL;
                        break;
                    case Constants.RIBBON_MENU_STATUS:
                        label = MenuStrings.RIBBON_STATUS_LABEL;
                        break;
                    case Constants.RIBBON_MS_SERVICES:
                        label = MenuStrings.RIBBON_SERVICES_LABEL;
                        break;
                    case Constants.RIBBON_MENU_EXPOSE:
                        label = MenuStrings.RIBBON_MANUAL_EXPOSE_LABEL;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_REPORT:
                        label = MenuStrings.RIBBON_CONNECT_LABEL;
                        break;
                    case Constants.RIBBON_MENU_OUTBOUND_FORMS_FILL_OUT:
                        label = MenuStrings.RIBBON_FILL_OUT_LABEL;
                        break;
                    case Constants.RIBBON_OUTBOUND_SNAPSHOT_SPREADSHEET_SERVER:
                        label = MenuStrings.RIBBON_SEND_LABEL;
                        break;
                    case Constants.RIBBON_SNAPSHOT_IMPORT_MENU:
                        label = MenuStrings.RIBBON_RECEIVE_LABEL;
                        break;
                    case Constants.RIBBON_MENU_COMPOSE:
                        label = MenuStrings.RIBBON_COMPOSITION_LABEL;
                        break;
                    case Constants.RIBBON_MS_VIEW_HISTORY:
                        label = MenuStrings.RIBBON_HISTORY_LABEL;
                        break;
                    case Constants.RIBBON_MS_SETTINGS:
                        label = MenuStrings.RIBBON_PREFERENCES_LABEL;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN:
                        label = MenuStrings.RIBBON_SIGN_IN_LABEL;
                        break;
                    case Constants.RIBBON_EDIT2:
                    case Constants.RIBBON_EDIT3:
                    case Constants.RIBBON_OUTBOUND_PF:
                    case Constants.RIBBON_OUTBOUND_FF:
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_EDIT:
                        label = MenuStrings.RIBBON_EDIT_LABEL;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_EXPOSE_SYNCHRONIZE:
                        label = MenuStrings.RIBBON_SYNCHRONIZE_WORKSHEET_LABEL;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_REFRESH:
                        label = MenuStrings.RIBBON_REFRESH_IMPORT_LABEL;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_UPDATE:
                        label = MenuStrings.RIBBON_UPDATE_EXPOSE_LABEL;
                        break;
                    case Constants.RIBBON_SELECT:
                    case Constants.RIBBON_SELECT3:
                    case Constants.RIBBON_SELECT2:
                        label = MenuStrings.RIBBON_SELECT_LABEL;
                        break;
                    case Constants.RIBBON_MS_ABOUT:
                        label = MenuStrings.RIBBON_ABOUT_LABEL;
                        break;
                    // The label follows update_available. For example, 0 gives the synced label, 1
                    // the update label, and 2 the error label.
                    case Constants.RIBBON_G_STATUS:
                        if (update_available == 0)
                        {
                            label = MenuStrings.RIBBON_HISTORY_LABEL_SYNCED;
                        }
                        else if (update_available == 1)
                        {
                            label = MenuStrings.RIBBON_HISTORY_LABEL_UPDATE;
                        }
                        else
                        {
                            label = MenuStrings.RIBBON_HISTORY_LABEL_ERROR;
                        }
                        break;
                    case Constants.RIBBON_MS_PLUGIN_CONSOLE:
                        label = MenuStrings.WEB_CONSOLE;
                        break;
                    case Constants.RIBBON_HELP_MENU:
                        label = MenuStrings.RIBBON_HELP_MENU;
                        break;
                    case Constants.RIBBON_HELP_TUTORIALS:
                        label = MenuStrings.RIBBON_TUTORIAL;
                        break;
                    case Constants.RIBBON_HELP_WEB_DOCUMENTATION:
                        label = MenuStrings.RIBBON_WEB_DOCUMENTATION;
                        break;
                    // This is the one label taken from Strings rather than MenuStrings.
                    case Constants.RIBBON_HELP_ACTIONS:
                        label = Strings.RIBBON_HELP_LABEL;
                        break;
                    case Constants.RIBBON_UPDATE_TEMPLATE:
                        label = MenuStrings.RIBBON_MANUAL_TEMPLATE_UPDATE;
                        break;
                    case Constants.RIBBON_MS_PROMO:
                        label = MenuStrings.RIBBON_TIPS_LABEL;
                        break;
                    case Constants.RIBBON_MS_STOCK:
                        label = MenuStrings.RIBBON_STOCK_LABEL;
                        break;
                    case Constants.RIBBON_TSPACE:
                    case Constants.RIBBON_MS_TSPACE:
                        label = MenuStrings.RIBBON_TSPACE_LABEL;
                        break;
                    case Constants.RIBBON_MS_PUBLISH:
                        label = MenuStrings.RIBBON_PUBLISH_VIEW_LABEL;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_LABEL_ERROR, ex);
                label = "";
            }
            return label;
        }

        /// <summary>
        /// Every group is hidden unless the client type is one of the four listed. For an
        /// unauthenticated user, the settings and services groups show, and the edit group shows
        /// only when enableUnauthentication is set. For an authenticated user every group shows,
        /// with two exceptions: the services group is hidden under syncAddin, and the actions group
        /// is hidden while fullRibbonEnabled is false. A failure returns true, so an error never
        /// hides groups.
        /// </summary>
        public bool GetGroupVisible(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                CommonUtil.ClientInstance c = Configurator.clientType;
                if (c == CommonUtil.ClientInstance.BELLERO || c == CommonUtil.ClientInstance.SSSA || c == CommonUtil.ClientInstance.GarnoNex || c == CommonUtil.ClientInstance.SSSAG)
                {
                    if (!Configurator.isAuthenticated())
                    {
                        if (Configurator.config.enableUnauthentication)
                        {
                            if (control.Id.Equals(Constants.RIBBON_MENU_SETTINGS)
                                || control.Id.Equals(Constants.RIBBON_MS_SERVICES) || control.Id.Equals(Constants.RIBBON_EDIT_GROUP))
                            {
                                return true;
                            }
                            return false;

                        }
                        else if (control.Id.Equals(Constants.RIBBON_MENU_SETTINGS) || control.Id.Equals(Constants.RIBBON_MS_SERVICES))
                        {
                            return true;
                        }
                        return false;
                    }
                    else if (control.Id.Equals(Constants.RIBBON_MS_SERVICES))
                    {
                        if (Configurator.config.syncAddin)
                        {
                            return false;
                        }
                    }
                    // Both clauses need RIBBON_GROUP_ACTIONS and a false fullRibbonEnabled. The
                    // actions group therefore shows exactly when fullRibbonEnabled is true,
                    // whatever simplifiedRibbon holds.
                    if ((control.Id.Equals(Constants.RIBBON_GROUP_ACTIONS) && (Configurator.config.simplifiedRibbon && !Configurator.config.fullRibbonEnabled))
                          || (control.Id.Equals(Constants.RIBBON_GROUP_ACTIONS) && !Configurator.config.fullRibbonEnabled))
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_GROUP_VISIBLE_ERROR, ex);
                return true;
            }

        }

        /// <summary>
        /// Starts from false, so any id not named in the switch is hidden, while a failure returns
        /// true. Most cases first hide the control under syncAddin and then apply a feature flag or
        /// the sign-in state.
        /// </summary>
        public bool getVisible(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                bool visible = false;
                String id = control.Id;

                switch (id)
                {
                    case Constants.RIBBON_FILE_SPACE_EDIT_GROUP:
                        visible = true;
                        break;
                    // The status control is visible only while the add-in is switched on.
                    case Constants.RIBBON_G_STATUS:
                        visible = switch_status;
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT:
                        visible = Configurator.config.useSync;
                        break;
                    // With syncAddin off, the views menu follows useSync and RIBBON_VIEWS_GROUP
                    // follows its opposite, so exactly one of the two is shown.
                    case Constants.RIBBON_MENU_VIEWS_IMPORT_EXPOSE:
                        if (Configurator.config.syncAddin)
                        {
                            visible = false;
                            break;
                        }
                        visible = Configurator.config.useSync;
                        break;
                    // These six controls are hidden under syncAddin. They are also hidden for an
                    // unauthenticated user when enableUnauthentication is set. In every other case
                    // they are shown, including for an unauthenticated user without
                    // enableUnauthentication.
                    case Constants.RIBBON_VIEWS_SPREADSHEET_ADVANCED_SEPARATOR:
                    case Constants.RIBBON_SNAPSHOTS_GROUP:
                    case Constants.RIBBON_MS_VIEW_HISTORY:
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_EDIT:
                    case Constants.RIBBON_HELP_MENU:
                    case Constants.RIBBON_VIEWS_SPREADSHEET_EXPOSE_SYNCHRONIZE:
                        if (Configurator.config.syncAddin)
                        {
                            visible = false;
                            break;
                        }
                        else if (!Configurator.isAuthenticated())
                        {
                            if (Configurator.config.enableUnauthentication)
                            {
                                visible = false;
                                break;
                            }
                        }
                        visible = true;
                        break;
                    // The console needs syncAddin off and fullRibbonEnabled on. An unauthenticated
                    // user also needs enableUnauthentication, which is the opposite of the rule
                    // for the six controls above.
                    case Constants.RIBBON_MS_PLUGIN_CONSOLE:
                        if (Configurator.config.syncAddin
                            || (Configurator.config.simplifiedRibbon && !Configurator.config.fullRibbonEnabled)
                            || !Configurator.config.fullRibbonEnabled)
                        {
                            visible = false;
                            break;
                        }
                        else if (!Configurator.isAuthenticated())
                        {
                            if (!Configurator.config.enableUnauthentication)
                            {
                                visible = false;
                                break;
                            }
                        }
                        visible = true;
                        break;
                    case Constants.RIBBON_MS_HIGHLIGHTED:
                        if (Configurator.config.syncAddin)
                        {
                            visible = false;
                        }
                        return true;
                    // The unlink menu shows under syncAddin, or for an unauthenticated user when
                    // enableUnauthentication is set.
                    case Constants.RIBBON_UNLINK:
                        visible = Configurator.config.syncAddin || (!Configurator.isAuthenticated()
                            && Configurator.config.enableUnauthentication);
                        break;
                    case Constants.RIBBON_VIEWS_GROUP:
                        if (Configurator.config.syncAddin)
                        {
                            visible = false;
                            break;
                        }
                        visible = !Configurator.config.useSync;
                        break;
                    // The co-edit group shows when sharing is disabled, and the co-edit menu shows
                    // when it is enabled. With syncAddin off, exactly one of them appears.
                    case Constants.RIBBON_CO_EDIT_GROUP:
                        if (Configurator.config.syncAddin)
                        {
                            visible = false;
                            break;
                        }
                        visible = !Configurator.config.sharingEnabled;
                        break;
                    case Constants.RIBBON_MENU_COEDIT:
                        visible = Configurator.config.sharingEnabled;
                        break;
                    case Constants.RIBBON_FORMS_GROUP:
                        // The forms group and the forms menu both follow formEnabled, so they
                        // appear and disappear together.
                        visible = Configurator.config.formEnabled;
                        break;
                    case Constants.RIBBON_MENU_FORMS:
                        visible = Configurator.config.formEnabled;
                        break;
                    case Constants.RIBBON_AUTO_HIGHLIGHTS:
                        visible = Configurator.config.autoHighlightsEnabled;
                        break;
                    case Constants.RIBBON_MS_STOCK:
                        if (Configurator.config.syncAddin)
                        {
                            visible = false;
                            break;
                        }
                        visible = Configurator.config.useStock;
                        break;
                    // The promo group is always hidden.
                    case Constants.RIBBON_PROMO_GROUP:
                        visible = false;
                        break;
                    // Publish and RIBBON_MS_TSPACE need tspaceLink set and syncAddin off. An
                    // unauthenticated user also needs enableUnauthentication.
                    case Constants.RIBBON_MS_PUBLISH:
                    case Constants.RIBBON_MS_TSPACE:
                        if (Configurator.config.syncAddin || !Configurator.config.tspaceLink)
                        {
                            visible = false;
                            break;
                        }
                        else if (!Configurator.isAuthenticated())
                        {
                            if (!Configurator.config.enableUnauthentication)
                            {
                                visible = false;
                                break;
                            }
                        }
                        visible = true;
                        break;
                    // A break leaves visible false, so these three show only for an authenticated
                    // user. The sign-in button below shows only for an unauthenticated one, so the
                    // two sets never appear together.
                    case Constants.RIBBON_G_SWITCH:
                    case Constants.RIBBON_MS_ABOUT:
                    case Constants.RIBBON_MS_SETTINGS:
                        if (!Configurator.isAuthenticated())
                        {
                            break;
                        }
                        visible = true;
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN:
                        if (!Configurator.isAuthenticated())
                        {
                            visible = true;
                        }
                        break;
                }
                return visible;

            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_VISIBILITY_ERROR, ex);
                return true;
            }
        }

        /// <summary>
        /// The checks run in a fixed order, and the first one that decides wins. Pending activation
        /// disables everything, and a switched-off add-in disables all but the switch. An
        /// unauthenticated user gets a fixed whitelist, and the remaining ids are decided by
        /// scanning the object list. A failure returns true.
        /// </summary>
        public bool GetEnabled(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                // While activation is pending, even the switch is disabled.
                if (Configurator.config.activation)
                {
                    return false;
                }
                // When switched off, only the switch stays usable, so the user can turn the add-in
                // back on.
                if (switch_status == false && (control.Id != Constants.RIBBON_G_SWITCH))
                {
                    return false;
                }

                // Not authenticated (unauth features are active)
                if (!Configurator.isAuthenticated())
                {
                    if (Configurator.config.enableUnauthentication)
                    {
                        // RIBBON_SELECT2, RIBBON_UNLINK and RIBBON_MS_HIGHLIGHTED are exempt from
                        // the whitelist and fall through to the object scans below. For example,
                        // with enableUnauthentication set an unauthenticated user gets
                        // RIBBON_MS_TSPACE enabled. The same user without that setting gets false
                        // for that id from the next block.
                        if (control.Id != Constants.RIBBON_SELECT2 &&
                            control.Id != Constants.RIBBON_UNLINK &&
                            control.Id != Constants.RIBBON_MS_HIGHLIGHTED)
                        {
                            if (control.Id == Constants.RIBBON_HELP_WEB_DOCUMENTATION ||
                                        control.Id == Constants.RIBBON_HELP_TUTORIALS ||
                                        control.Id == Constants.RIBBON_G_SWITCH ||
                                        control.Id == Constants.RIBBON_MS_SETTINGS ||
                                        control.Id == Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN ||
                                        control.Id == Constants.RIBBON_MS_ABOUT ||
                                        control.Id == Constants.RIBBON_MS_TSPACE)
                            {
                                return true;
                            }
                            return false;
                        }
                    }
                }
                // Not authenticated (unauth features are inactive)
                if (!Configurator.isAuthenticated())
                {
                    if (!Configurator.config.enableUnauthentication)
                    {
                        // The whitelist for this case is shorter. Tutorials, the switch and
                        // RIBBON_MS_TSPACE are left out, so only documentation, settings, sign-in
                        // and about stay enabled.
                        if (control.Id != Constants.RIBBON_SELECT2 &&
                            control.Id != Constants.RIBBON_UNLINK &&
                            control.Id != Constants.RIBBON_MS_HIGHLIGHTED)
                        {
                            if (control.Id == Constants.RIBBON_HELP_WEB_DOCUMENTATION ||
                                    control.Id == Constants.RIBBON_MS_SETTINGS ||
                                    control.Id == Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN ||
                                    control.Id == Constants.RIBBON_MS_ABOUT)
                            {
                                return true;
                            }
                            return false;
                        }
                    }
                }

                // Authenticated
                if (control.Id == Constants.RIBBON_COEDIT_JOIN ||
                    control.Id == Constants.RIBBON_MS_HISTORY_TEMPLATE_STATUS ||
                    control.Id == Constants.RIBBON_WEB_CONSOLE)
                {
                    // Joining a co-edit, the history template status and the web console are
                    // enabled whenever the checks above have passed, without looking at any
                    // objects.
                    return true;
                }
                else if (control.Id == Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_UPDATE)
                {
                    // Refresh-style buttons look only at objects on the active sheet. For this
                    // button, one object with RECEIVER permission is enough.
                    Worksheet ws = XlsObj.ActiveSheet as Worksheet;
                    // Each scan holds BELLEROObjListLocker so the list cannot change while it is
                    // walked. Returning from inside the lock still releases it.
                    lock (BELLEROObj.BELLEROObjListLocker)
                    {
                        foreach (BELLEROObj bi in BELLEROObj.GetWsObjListInternal(ws))
                        {
                            if (bi.getPermission() == ViewPermissionType.RECEIVER)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
                else if (control.Id == Constants.RIBBON_SELECT3)
                {
                    // Unlike the sheet-bound buttons, RIBBON_SELECT3 scans the objects of every
                    // workbook for a RECEIVER.
                    lock (BELLEROObj.BELLEROObjListLocker)
                    {
                        foreach (BELLEROObj be in BELLEROObj.GetObjListInternal())
                        {
                            if (be.getPermission() == ViewPermissionType.RECEIVER)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
                else if (control.Id == Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_REFRESH)
                {
                    // Enabled when the active sheet holds an object with SENDER or RECEIVER
                    // permission.
                    Worksheet ws = XlsObj.ActiveSheet as Worksheet;
                    lock (BELLEROObj.BELLEROObjListLocker)
                    {
                        foreach (BELLEROObj bj in BELLEROObj.GetWsObjListInternal(ws))
                        {
                            if (bj.getPermission() == ViewPermissionType.SENDER ||
                                bj.getPermission() == ViewPermissionType.RECEIVER)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
                else if (control.Id == Constants.RIBBON_VIEWS_SPREADSHEET_EXPOSE_SYNCHRONIZE || control.Id == Constants.RIBBON_MS_HIGHLIGHTED)
                {
                    // On a chart sheet, the objects are taken from the worksheet named "data" in
                    // ActiveWorkbook. When that sheet cannot be found, the control is disabled.
                    // Otherwise any object that is not a FormRow enables it.
                    Worksheet ws = null;
                    if (XlsObj.ActiveSheet is Worksheet)
                    {
                        ws = XlsObj.ActiveSheet as Worksheet;
                    }
                    else if (XlsObj.ActiveSheet is Chart)
                    {
                        Chart ch = XlsObj.ActiveSheet as Chart;
                        try
                        {
                            ws = (Worksheet)ActiveWorkbook.Worksheets["data"];
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    lock (BELLEROObj.BELLEROObjListLocker)
                    {
                        foreach (BELLEROObj bi in BELLEROObj.GetWsObjListInternal(ws))
                        {
                            if (bi.type != ObjType.FormRow)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
                else if (control.Id == Constants.RIBBON_SELECT2 || control.Id == Constants.RIBBON_UNLINK)
                {
                    // Enabled when any workbook holds at least one object that is not a FormRow.
                    // Select2007 uses the same filter for the menus these controls open.
                    lock (BELLEROObj.BELLEROObjListLocker)
                    {
                        foreach (BELLEROObj bi in BELLEROObj.GetObjListInternal())
                        {
                            if (bi.type != ObjType.FormRow)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
                else if (control.Id == Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_REPORT || control.Id == Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_EDIT)
                {
                    // Report and edit need both login_status and notify_status. When both are
                    // true, the method falls through to the final true.
                    if (!login_status || !notify_status)
                    {
                        return false;
                    }
                }
                else if (control.Id == Constants.RIBBON_UPDATE_TEMPLATE)
                {
                    // Update template needs a Standalone object on the active sheet, the same type
                    // the template menu lists.
                    Worksheet ws = XlsObj.ActiveSheet as Worksheet;
                    lock (BELLEROObj.BELLEROObjListLocker)
                    {
                        foreach (BELLEROObj u in BELLEROObj.GetWsObjListInternal(ws))
                        {
                            if (u.type == ObjType.Standalone)
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
                // Ids not named above are enabled once the earlier checks have passed.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_ENABLED_ERROR, ex);
                return true;
            }
        }

        /// <summary>
        /// The label names the action a press will perform. While the add-in is switched on, the
        /// switch shows the off label. While highlighting is on, the highlight toggle shows the
        /// hide label.
        /// </summary>
        public string GetToggleLabel(NetOffice.OfficeApi.IRibbonControl control)
        {
            String label;
            try
            {
                switch (control.Id)
                {
                    case Constants.RIBBON_G_SWITCH:
                        if (switch_status)
                        {
                            label = MenuStrings.RIBBON_SWITCH_OFF_LABEL;
                        }
                        else
                        {
                            label = MenuStrings.RIBBON_SWITCH_ON_LABEL;
                        }
                        break;
                    case Constants.RIBBON_MS_HIGHLIGHTED:
                        if (is_highlighted)
                        {
                            label = MenuStrings.RIBBON_HIDE_HIGHLIGHT;
                        }
                        else
                        {
                            label = MenuStrings.RIBBON_HIGHLIGHT;
                        }
                        break;
                    default:
                        label = "";
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_TOGGLE_LABEL_ERROR, ex);
                label = "";
            }
            return label;
        }

        /// <summary>
        /// Pressed state comes straight from the static flags. Any other id reports not pressed.
        /// </summary>
        public Boolean getTogglePressed(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                switch (control.Id)
                {
                    case Constants.RIBBON_G_SWITCH:
                        return switch_status;
                    case Constants.RIBBON_MS_HIGHLIGHTED:
                        return is_highlighted;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_TOGGLE_PRESSED_ERROR, ex);
                return false;
            }
        }

        /// <summary>
        /// The pressed state mirrors the visibility of the task pane. It is false while the pane
        /// has not been created.
        /// </summary>
        public Boolean getHistoryPressed(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                if (ctp != null)
                {
                    return ctp.Visible;
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_HISTORY_PRESSED_ERROR, ex);
                return false;
            }

        }

        /// <summary>
        /// Every static button goes through one handler keyed by its id. A failure is logged and
        /// the click has no further effect.
        /// </summary>
        public void OnAction(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                RibbonCommands.HandleMenuAction(control.Id);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_ONACTION_ERROR, ex);
            }
        }

        /// <summary>
        /// The pressed argument is ignored. The handler receives only the id and decides from its
        /// own state.
        /// </summary>
        public void OnActionToggle(NetOffice.OfficeApi.IRibbonControl control, bool pressed)
        {
            try
            {
                RibbonCommands.HandleMenuAction(control.Id);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_ONACTIONTOGGLE_ERROR, ex);
            }
        }

        /// <summary>
        /// Dynamic menu items pass their Tag, which tells the handler which item was chosen,
        /// together with the fixed id of the action. Here the action is RIBBON_SELECT.
        /// </summary>
        public void OnSelectAction(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                RibbonCommands.HandleMenuAction(Constants.RIBBON_SELECT, control.Tag);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_ONSELECTACTION_ERROR, ex);
            }
        }

        /// <summary>
        /// Items of the template menu go to the RIBBON_UPDATE_TEMPLATE action with their Tag.
        /// </summary>
        public void OnUpdateTemplateAction(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                RibbonCommands.HandleMenuAction(Constants.RIBBON_UPDATE_TEMPLATE, control.Tag);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_ONUPDATETEMPLATEACTION_ERROR, ex);
            }
        }

        /// <summary>
        /// Receive items are handled under RIBBON_SNAPSHOT_IMPORT_MENU, and send items below under
        /// RIBBON_OUTBOUND_SNAPSHOT_SPREADSHEET_SERVER.
        /// </summary>
        public void OnReceiveAction(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                RibbonCommands.HandleMenuAction(Constants.RIBBON_SNAPSHOT_IMPORT_MENU, control.Tag);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_ONRECEIVEACTION_ERROR, ex);
            }
        }

        public void OnSendAction(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                RibbonCommands.HandleMenuAction(Constants.RIBBON_OUTBOUND_SNAPSHOT_SPREADSHEET_SERVER, control.Tag);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_ONSENDACTION_ERROR, ex);
            }
        }

        /// <summary>
        /// Taking permission is routed to RIBBON_SHARING_SPREADSHEET_IMPORT_MANUAL, so the action
        /// id differs from the menu the item comes from.
        /// </summary>
        public void OnTakePermissionAction(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                RibbonCommands.HandleMenuAction(Constants.RIBBON_SHARING_SPREADSHEET_IMPORT_MANUAL, control.Tag);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_ONTAKEPERMISSIONACTION_ERROR, ex);
            }
        }

        /// <summary>
        /// Unlinking is routed to RIBBON_VIEWS_SPREADSHEET_IMPORT_MANUAL, not to the RIBBON_UNLINK
        /// id of its menu.
        /// </summary>
        public void OnUnlinkAction(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                RibbonCommands.HandleMenuAction(Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_MANUAL, control.Tag);
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_ONTAKEUNLINKACTION_ERROR, ex);
            }
        }

        /// <summary>
        /// Builds the XML of a dynamic menu for the control that asks. The result always starts
        /// with SELECT_MENU_HEADER. With metas still null, or for an id not handled below, that
        /// header is all that is returned. The select, template and unlink menus use the metas
        /// snapshot, while the synchronize menu reads the live objects of the active sheet. Any
        /// exception gives an empty string.
        /// </summary>
        public string GetContentSelect(NetOffice.OfficeApi.IRibbonControl control)
        {
            StringBuilder sb;
            string content;
            try
            {
                sb = new StringBuilder(Constants.SELECT_MENU_HEADER);
                if (metas != null)
                {
                    // Three sections in a fixed order: recipients, then standalone and FormMySent
                    // views, then forms. The index keeps counting across sections, so two
                    // recipients and one view give items 1, 2 and 3. Each section closes its items
                    // with its own end constant.
                    if (control.Id.Equals(Constants.RIBBON_SELECT2))
                    {
                        int index = 0;

                        sb.Append(Constants.SELECT_MENU_SNAPSHOTS);
                        foreach (SelectMetadata s in metas)
                        {
                            if (s.type == ObjType.Recipient)
                            {
                                index++;
                                string desc = "";

                                // The description has three shapes. A full sheet shows the
                                // workbook and the description. A chart sheet adds the sheet name,
                                // and a range adds the sheet name and the range. Only this first
                                // section checks isFullSheetChart.
                                if (s.isFullSheet)
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.description;
                                }
                                else if (s.isFullSheetChart)
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                        Constants.SELECT_MENU_SEPARATOR + s.name +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.description;
                                }
                                else
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                        Constants.SELECT_MENU_SEPARATOR + s.name +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.range +
                                           Constants.SELECT_MENU_SEPARATOR + s.description;
                                }
                                 
                                sb.Append(Constants.SELECT_MENU_BODY_START +
                                   index.ToString() + Constants.SELECT_MENU_BODY_POINT_DESC + desc +
                                   Constants.SELECT_MENU_BODY_POINT_LOCAL_KEY + s.localKey +
                                   Constants.SELECT_MENU_BODY_POINT_END);
                            }
                        }

                        sb.Append(Constants.SELECT_MENU_VIEWS);
                        foreach (SelectMetadata s in metas)
                        {
                            if (s.type == ObjType.Standalone || s.type == ObjType.FormMySent)
                            {
                                index++;
                                string desc = "";

                                // This section and the forms section do not check
                                // isFullSheetChart, so a chart-sheet entry takes the range shape
                                // here.
                                if (s.isFullSheet)
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.description;
                                }
                                else
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                        Constants.SELECT_MENU_SEPARATOR + s.name +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.range +
                                           Constants.SELECT_MENU_SEPARATOR + s.description;
                                }

                                sb.Append(Constants.SELECT_MENU_BODY_START + 
                                   index.ToString() + Constants.SELECT_MENU_BODY_POINT_DESC + desc +
                                   Constants.SELECT_MENU_BODY_POINT_LOCAL_KEY + s.localKey + 
                                   Constants.SELECT_MENU_BODY_POINT_END_VIEWS);
                            }
                        }

                        sb.Append(Constants.SELECT_MENU_VIEWS_ADVANCED);
                        foreach (SelectMetadata s in metas)
                        {
                            if (s.type == ObjType.Form)
                            {
                                index++;
                                string desc = "";

                                if (s.isFullSheet)
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.description;
                                }
                                else
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                        Constants.SELECT_MENU_SEPARATOR + s.name +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.range +
                                           Constants.SELECT_MENU_SEPARATOR + s.description;
                                }

                                sb.Append(Constants.SELECT_MENU_BODY_START +
                                   index.ToString() + Constants.SELECT_MENU_BODY_POINT_DESC + desc +
                                   Constants.SELECT_MENU_BODY_POINT_LOCAL_KEY + s.localKey +
                                   Constants.SELECT_MENU_BODY_POINT_END_FORMS);
                            }
                        }
                        sb.Append(Constants.SELECT_MENU_FOOTER);
                    }

                    // The template menu lists Standalone entries by localId. The index grows for
                    // every entry before the type test, so each number is the entry's position in
                    // metas. For example, with metas holding a Recipient and then a Standalone,
                    // the one listed item is numbered 2.
                    if (control.Id.Equals(Constants.RIBBON_UPDATE_TEMPLATE))
                    {
                        int index = 0;

                        sb.Append(Constants.SELECT_MENU_TEMPLATES);
                        foreach (SelectMetadata s in metas)
                        {
                            index++;
                            if (s.type == ObjType.Standalone)
                            {
                                string desc = "";

                                if (s.isFullSheet)
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.description;
                                }
                                else
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                        Constants.SELECT_MENU_SEPARATOR + s.name +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.range +
                                           Constants.SELECT_MENU_SEPARATOR + s.description;
                                }

                                sb.Append(Constants.SELECT_MENU_TEMPLATE_BODY_START +
                                   index.ToString() + Constants.SELECT_MENU_BODY_POINT_DESC + desc +
                                   Constants.SELECT_MENU_BODY_POINT_LOCAL_KEY + s.localId +
                                   Constants.SELECT_MENU_TEMPLATE_BODY_POINT_END);
                            }
                        }
                        sb.Append(Constants.SELECT_MENU_FOOTER);
                    }

                    // The synchronize menu lists live objects of the active sheet in three
                    // sections: ready to send, up to date, and updates. On a chart sheet the
                    // objects come from the worksheet named "data", and only those whose chartName
                    // equals the active chart's name are kept. If that sheet is missing, an empty
                    // string is returned.
                    if (control.Id.Equals(Constants.RIBBON_VIEWS_SPREADSHEET_EXPOSE_SYNCHRONIZE))
                    {
                        Worksheet ws = null;
                        string chartName = "";
                        if (XlsObj.ActiveSheet is Worksheet)
                        {
                            ws = XlsObj.ActiveSheet as Worksheet;
                        }
                        else if (XlsObj.ActiveSheet is Chart)
                        {
                            Chart ch = XlsObj.ActiveSheet as Chart;
                            try
                            {
                                ws = (Worksheet)ActiveWorkbook.Worksheets["data"];
                                chartName = ch.Name;
                            }
                            catch
                            {
                                return "";
                            }
                        }
                        List<BELLEROObj> list = BELLEROObj.GetWsObjListInternal(ws);
                        int readyCount = 0;
                        int updateCount = 0;

                        // first pass: count the objects ready to send and the up-to-date ones
                        foreach (BELLEROObj bk in list)
                        {
                            if (XlsObj.ActiveSheet is Chart)
                            {
                                if (bk.chartName != chartName)
                                {
                                    continue;
                                }
                            }
                            // Ready to send means SENDER permission, a FormMySent object, or a
                            // RECEIVER Recipient with a pending update, meaning its lastRefresh is
                            // earlier than its lastUpdate. For example, an object refreshed at
                            // 10:00 and updated at 10:05 counts as ready.
                            if (bk.getPermission() == ViewPermissionType.SENDER || bk.type == ObjType.FormMySent ||
                                (bk.type == ObjType.Recipient &&
                                     bk.getPermission() == ViewPermissionType.RECEIVER &&
                                     bk.lastRefresh.ToLocalTime() < bk.lastUpdate.ToLocalTime()))
                            {
                                readyCount++;
                            }
                            else if (bk.getPermission() == ViewPermissionType.RECEIVER)
                            {
                                // RECEIVER objects not already counted as ready are counted as up
                                // to date. A Recipient with a pending update and an unlocked
                                // FormMySent are skipped.
                                if (bk.type == ObjType.Recipient)
                                {
                                    if (bk.lastRefresh.ToLocalTime() < bk.lastUpdate.ToLocalTime())
                                    {
                                        continue;
                                    }
                                }
                                if (bk.type == ObjType.FormMySent)
                                {
                                    if (!bk.locked)
                                    {
                                        continue;
                                    }
                                }
                                updateCount++;
                            }
                        }

                        //second pass: show/hide headings
                        if (readyCount > 0 && updateCount > 0)
                        {
                            // The combined sync header appears only when both the ready and the
                            // up-to-date sections will have items.
                            sb.Append(Constants.SELECT_MENU_SYNC_HEADER);
                        }

                        // index numbers the items within a section and also marks the first item.
                        // The section heading is written before that first item, followed by its
                        // plural suffix when the section has more than one item.
                        int index = 0;
                        // outbound
                        foreach (BELLEROObj bl in list)
                        {
                            string name = "";
                            string chartName2 = "";
                            if (XlsObj.ActiveSheet is Chart)
                            {
                                if (bl.chartName != chartName)
                                {
                                    continue;
                                }
                            } 
                            if (bl.getPermission() == ViewPermissionType.SENDER || bl.type == ObjType.FormMySent ||
                                (bl.type == ObjType.Recipient &&
                                     bl.getPermission() == ViewPermissionType.RECEIVER &&
                                     bl.lastRefresh.ToLocalTime() < bl.lastUpdate.ToLocalTime()))
                            {
                                if (index == 0)
                                {
                                    sb.Append(Constants.SELECT_MENU_READY_TO_SEND);
                                    if (readyCount > 1)
                                    {
                                        sb.Append(Constants.SELECT_MENU_READY_TO_SEND_PLURAL);
                                    }
                                }
                                index++;

                                // The item name reflects where the object sits. For charts it is
                                // the embedded chart's name, replaced by chartName when a chart
                                // sheet is set, or NA_ERROR with errorChart set if reading fails.
                                // For ranges it is the relative address, and full sheets get
                                // nothing. A non-empty part is followed by SELECT_MENU_SEPARATOR.
                                if (bl.partialType == PartialType.CHART)
                                {
                                    chartName2 = Constants.NA;
                                    if (bl.chartObject != null)
                                    {
                                        try
                                        {
                                            chartName2 = bl.chartObject.Name;
                                        }
                                        catch
                                        {
                                            chartName2 = Constants.NA_ERROR;
                                            bl.errorChart = true;
                                        }
                                    }

                                    if (bl.wsChart != null)
                                    {
                                        try
                                        {
                                            chartName2 = bl.chartName;
                                        }
                                        catch
                                        {
                                            chartName2 = Constants.NA_ERROR;
                                            bl.errorChart = true;
                                        }
                                    }
                                }
                                else if (bl.partialType != PartialType.FULL_SHEET)
                                {
                                    Excel.Range r = bl.GetRange();
                                    if (r != null)
                                    {
                                        chartName2 = r.Address(false, false);
                                        if (r != null)
                                        {
                                            r.Dispose();
                                        }
                                    }
                                }
                                if (chartName2 != "")
                                {
                                    name = chartName2 + Constants.SELECT_MENU_SEPARATOR;
                                }

                                // The description is cut to its first 50 characters. An
                                // 80-character description shows only characters 1 to 50, while a
                                // 12-character one shows in full.
                                name += bl.description.Substring(0, bl.description.Length > 50 ? 50 : bl.description.Length);

                                // Items of the synchronize menu carry localId, not localKey.
                                sb.Append(Constants.SELECT_MENU_READY_BODY_START + index.ToString() +
                                    Constants.SELECT_MENU_BODY_POINT_DESC + name +
                                    Constants.SELECT_MENU_BODY_POINT_LOCAL_KEY + bl.localId +
                                    Constants.SELECT_MENU_READY_BODY_POINT_END);
                            }
                        }

                        // inbound
                        index = 0;
                        foreach (BELLEROObj bm in list)
                        {
                            string name = "";
                            string chartName2 = "";

                            if (XlsObj.ActiveSheet is Chart)
                            {
                                if (bm.chartName != chartName)
                                {
                                    continue;
                                }
                            }

                            // The inbound section uses the same test as updateCount, so its plural
                            // suffix matches the number of items written.
                            if (bm.getPermission() == ViewPermissionType.RECEIVER)
                            {
                                if (!(bm.type == ObjType.Recipient && (bm.lastRefresh.ToLocalTime() < bm.lastUpdate.ToLocalTime())) &&
                                    !(bm.type == ObjType.FormMySent && !bm.locked))
                                {
                                    if (index == 0)
                                    {
                                        sb.Append(Constants.SELECT_MENU_UP_TO_DATE);
                                        if (updateCount > 1)
                                        {
                                            sb.Append(Constants.SELECT_MENU_UP_TO_DATE_PLURAL);
                                        }
                                    }
                                    index++;

                                    if (bm.partialType == PartialType.CHART)
                                    {
                                        chartName2 = Constants.NA;
                                        if (bm.chartObject != null)
                                        {
                                            try
                                            {
                                                chartName2 = bm.chartObject.Name;
                                            }
                                            catch
                                            {
                                                chartName2 = Constants.NA_ERROR;
                                                bm.errorChart = true;
                                            }
                                        }

                                        if (bm.wsChart != null)
                                        {
                                            try
                                            {
                                                chartName2 = bm.chartName;
                                            }
                                            catch
                                            {
                                                chartName2 = Constants.NA_ERROR;
                                                bm.errorChart = true;
                                            }
                                        }
                                    }
                                    else if (bm.partialType != PartialType.FULL_SHEET)
                                    {
                                        Excel.Range r = bm.GetRange();
                                        if (r != null)
                                        {
                                            chartName2 = r.Address(false, false);
                                            if (r != null)
                                            {
                                                r.Dispose();
                                            }
                                        }
                                    }

                                    if (chartName2 != "")
                                    {
                                        name = chartName2 + Constants.SELECT_MENU_SEPARATOR; 
                                    }

                                    name += bm.description.Substring(0, bm.description.Length > 50 ? 50 : bm.description.Length);

                                    sb.Append(Constants.SELECT_MENU_UP_TO_DATE_BODY_START + index.ToString() +
                                      Constants.SELECT_MENU_BODY_POINT_DESC + name +
                                      Constants.SELECT_MENU_BODY_POINT_LOCAL_KEY + bm.localId +
                                      Constants.SELECT_MENU_UP_TO_DATE_BODY_POINT_END);
                                }
                            }
                        }

                        // updates
                        index = 0;
                        foreach (BELLEROObj bn in list)
                        {
                            string name = "";
                            string chartName2 = "";

                            if (XlsObj.ActiveSheet is Chart)
                            {
                                if (bn.chartName != chartName)
                                {
                                    continue;
                                }
                            } 

                            // A RECEIVER Recipient with a pending update is listed here and also
                            // in the ready section above, with separate numbering in each.
                            if (bn.type == ObjType.Recipient)
                            {
                                if (bn.getPermission() == ViewPermissionType.RECEIVER &&
                                    (bn.lastRefresh.ToLocalTime() < bn.lastUpdate.ToLocalTime()))
                                {
                                    if (index == 0)
                                    {
                                        sb.Append(Constants.SELECT_MENU_UPDATES);
                                    }
                                    index++;

                                    if (bn.partialType == PartialType.CHART)
                                    {
                                        chartName2 = Constants.NA;
                                        if (bn.chartObject != null)
                                        {
                                            try
                                            {
                                                chartName2 = bn.chartObject.Name;
                                            }
                                            catch
                                            {
                                                chartName2 = Constants.NA_ERROR;
                                                bn.errorChart = true;
                                            }
                                        }

                                        if (bn.wsChart != null)
                                        {
                                            try
                                            {
                                                chartName2 = bn.chartName;
                                            }
                                            catch
                                            {
                                                chartName2 = Constants.NA_ERROR;
                                                bn.errorChart = true;
                                            }
                                        }
                                    }
                                    else if (bn.partialType != PartialType.FULL_SHEET)
                                    {
                                        Excel.Range r = bn.GetRange();
                                        if (r != null)
                                        {
                                            chartName2 = r.Address(false, false);
                                            if (r != null)
                                            {
                                                r.Dispose();
                                            }
                                        }
                                    }

                                    if (chartName2 != "")
                                    {
                                        name = chartName2 + Constants.SELECT_MENU_SEPARATOR; 
                                    }

                                    name += bn.description.Substring(0, bn.description.Length > 50 ? 50 : bn.description.Length);

                                    sb.Append(Constants.SELECT_MENU_UPDATES_BODY_START + index.ToString() +
                                      Constants.SELECT_MENU_BODY_POINT_DESC + name +
                                      Constants.SELECT_MENU_BODY_POINT_LOCAL_KEY + bn.localId +
                                      Constants.SELECT_MENU_UPDATES_BODY_POINT_END);
                                }
                            }
                        }
                        // The footer closes the synchronize menu even when all three sections are
                        // empty.
                        sb.Append(Constants.SELECT_MENU_FOOTER);
                    }

                    // The unlink menu lists every entry except FormRow and Sender entries, by
                    // localId. As in the template menu, its numbers are positions in metas.
                    if (control.Id.Equals(Constants.RIBBON_UNLINK))
                    {
                        int index = 0;

                        sb.Append(Constants.SELECT_MENU_FORMS);
                        foreach (SelectMetadata s in metas)
                        {
                            index++;
                            if (s.type != ObjType.FormRow && s.type != ObjType.Sender)
                            {
                                string desc = "";

                                if (s.isFullSheet)
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.description;
                                }
                                else
                                {
                                    desc = Constants.SELECT_MENU_PREFIX + s.parentName +
                                        Constants.SELECT_MENU_SEPARATOR + s.name +
                                           Constants.SELECT_MENU_DESC_SEPARATOR + s.range +
                                           Constants.SELECT_MENU_SEPARATOR + s.description;
                                }

                                sb.Append(Constants.SELECT_MENU_FORMS_BODY_START +
                                   index.ToString() + Constants.SELECT_MENU_BODY_POINT_DESC + desc +
                                   Constants.SELECT_MENU_BODY_POINT_LOCAL_KEY + s.localId +
                                   Constants.SELECT_MENU_FORMS_BODY_POINT_END);
                            }
                        }
                        sb.Append(Constants.SELECT_MENU_FOOTER);
                    }
                }

                content = sb.ToString();
            }
            catch (Exception ex)
            {
                // On any failure the menu content is empty.
                Logger.Error(Strings.RIBBON_GETCONTENT_ERROR, ex);
                content = "";
            }

            return content;
        }

        /// <summary>
        /// Only the two status controls get a picture, and only while the add-in is switched on.
        /// When connected, the image depends on update_available: 0 gives the enabled image, 1 the
        /// upgrade image, and any other value the error image. When disconnected, the disabled
        /// image is used. Null means no picture.
        /// </summary>
        public stdole.IPictureDisp GetImage2(NetOffice.OfficeApi.IRibbonControl control)
        {
            try
            {
                switch (control.Id)
                {
                    case Constants.RIBBON_G_STATUS:
                    case Constants.RIBBON_MENU_STATUS:
                        if (switch_status)
                        {
                            if (sbc_status && notify_status && login_status)
                            {
                                if (update_available == 0)
                                {
                                    return GetImage(Constants.IMAGE_NAME_ENABLED);
                                }
                                else if (update_available == 1)
                                {
                                    return GetImage(Constants.IMAGE_NAME_UPGRADE);
                                }
                                else
                                {
                                    return GetImage(Constants.IMAGE_NAME_ERROR);
                                }
                            }
                            else
                            {
                                return GetImage(Constants.IMAGE_NAME_DISABLED);
                            }
                        }
                        else
                        {
                            return null;
                        }
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_GETIMAGE_ERROR, ex);
                return null;
            }
        }

        /// <summary>
        /// Looks the bitmap up by name in ImageResources and converts it into an OLE picture for
        /// the ribbon. Exceptions are logged and give null.
        /// </summary>
        public stdole.IPictureDisp GetImage(string imageName)
        {
            try
            {
                string name = imageName;
                return PictureConverter.PictureFromImage((Bitmap)ImageResources.ResourceManager.GetObject(name));
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.RIBBON_GETIMAGE_ERROR, ex);
                return null;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Reads an embedded resource as text. The manifest name is the fixed prefix in the literal
        /// plus the file name. If the assembly has no resource under that name,
        /// GetManifestResourceStream returns null, an IOException is thrown, and GetCustomUI turns
        /// it into an error box.
        /// </summary>
        protected internal static string ReadRessourceFile(String fileName)
        {
            Assembly a = typeof(Addin).Assembly;
            Stream s = a.GetManifestResourceStream("SpreadSheetSpaceClient." + fileName);

            if (s == null)
            {
                Logger.Error(BaseUI.COULD_NOT_READ_REOURCE);
                throw new IOException(BaseUI.COULD_NOT_READ_REOURCE + a.GetName().Name);
            }
            StreamReader r = new StreamReader(s);
            if (r == null)
            {
                Logger.Error(BaseUI.COULD_NOT_READ_STREAM);
                throw new IOException(BaseUI.COULD_NOT_READ_STREAM);
            }
            // The whole stream is read before both the stream and the reader are closed.
            string result = r.ReadToEnd();
            s.Close();
            r.Close();
            return result;
        }

        #endregion

        #region Registration
        /// <summary>
        /// Runs during COM registration of the assembly. The default value of the CLSID key is
        /// filled with the type's full name only when it is empty. The method then creates the
        /// per-user Excel add-in key and writes three values under it. Any failure shows a message
        /// box instead of failing the registration.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type type)
        {
            try
            {
                RegistryKey key = Registry.ClassesRoot.CreateSubKey("CLSID\\{" + type.GUID.ToString().ToUpper() + "}");
                // GetValue("") reads the key's default value. A null result means no default value
                // is set yet.
                string clientsinner = (key.GetValue("") as string);
                if (clientsinner == null)
                {
                    key.SetValue("", type.FullName);
                }
                key.Close();
                // CreateSubKey makes sure the key exists. It is then opened again with write
                // access for the values written below.
                RegistryKey rk1 = Registry.CurrentUser.CreateSubKey(REGISTRY_CLIENTS_KEY + MY_ADDIN_KEY);
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(REGISTRY_CLIENTS_KEY + MY_ADDIN_KEY, true);

                // add general keys
                rk.SetValue("CommandLineSafe", Convert.ToInt32(0x03));
                rk.SetValue("FriendlyName", FRIENDLY_NAME);
                rk.SetValue("Description", FEATURE_DESC);
                rk.Close();
            }
            catch (Exception e)
            {
                string message = String.Format(Strings.RIBBON_ERROR_XML_LOAD, e.Message, System.Environment.NewLine);
                DialogResult q = System.Windows.Forms.MessageBox.Show(Strings.PLUGIN_ERROR_REG_MSG + message, "Register" + MY_ADDIN_KEY, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Deletes only the per-user Excel add-in key, and the false argument means a missing key
        /// is not an error. The CLSID key written by RegisterFunction is left in place.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterFunction(Type type)
        {
            try
            {
                Registry.CurrentUser.DeleteSubKey(REGISTRY_CLIENTS_KEY + MY_ADDIN_KEY, false);
            }
            catch (Exception e)
            {
                string message = String.Format(Strings.RIBBON_ERROR_XML_LOAD, e.Message, System.Environment.NewLine);
                DialogResult q = System.Windows.Forms.MessageBox.Show(Strings.PLUGIN_ERROR_REG_MSG + message, "Unegister" + MY_ADDIN_KEY, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        /// <summary>
        /// Office hands over its task pane factory here. The pane is created from
        /// BELLEROTaskPane.ProgId_TaskPane, docked on the right with docking locked, 300 wide, and
        /// hidden until shown. Failures are swallowed, which leaves ctp null so getHistoryPressed
        /// reports false.
        /// </summary>
        public void CTPFactoryAvailable(object CTPFactoryInst)
        {
            try
            {
                _ctpFactory = new NetOffice.OfficeApi.ICTPFactory(XlsObj, CTPFactoryInst);
                ctp = _ctpFactory.CreateCTP(BELLEROTaskPane.ProgId_TaskPane, Strings.SPREADSHEETSPACE, Type.Missing);
                ctp.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
                ctp.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                ctp.Width = 300;
                ctp.Visible = false;
            }
            catch { }

        }

        /// <summary>
        /// Derives from AxHost only to reach its protected static picture conversions. The private
        /// constructor keeps instances from being created.
        /// </summary>
        internal class PictureConverter : AxHost
        {
            private PictureConverter() : base(string.Empty)
            {
            }

            /// <summary>
            /// Converts a System.Drawing image into the OLE picture type that the ribbon image
            /// callbacks return.
            /// </summary>
            public static stdole.IPictureDisp PictureFromImage(Image image)
            {
                // Mono has no OLE pictures (AxHost throws NotImplementedException); there the
                // control goes without its picture.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    return null;
                }
                return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
            }

            /// <summary>
            /// An icon is converted to a bitmap first and then takes the same path as any other
            /// image.
            /// </summary>
            public static stdole.IPictureDisp PictureFromIcon(Icon icon)
            {
                return PictureFromImage(icon.ToBitmap());
            }

            /// <summary>
            /// The reverse conversion, from an OLE picture back to a System.Drawing image.
            /// </summary>
            public static Image ImageFromPicture(stdole.IPictureDisp picture)
            {
                return AxHost.GetPictureFromIPicture(picture);
            }
        }
    }
}
