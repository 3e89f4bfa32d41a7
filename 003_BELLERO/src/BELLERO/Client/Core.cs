/*
 * Holds the add-in's shared Excel state, size limits and feature flags, and runs its life cycle.
 * Init stores the Excel application, dispatcher and delegates, initializes configuration and
 * logging, creates the wait handles and starts a background thread on BackgroundThreadLoop.
 * Shutdown undoes this in reverse order and joins that thread before disposing the application, so
 * Init must have run first. The selection handler maps Excel's cut/copy mode to the sync icon
 * state. The paste handler turns a pasted view link into a synchronized object. ListDependents
 * walks Excel's dependency arrows recursively to collect the cells that depend on a range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using BELLERO.Client.Common;
using Excel = NetOffice.ExcelApi;
using Newtonsoft.Json;
using NetOffice.OfficeApi;
using System.Drawing;
using NetOffice.OfficeApi.Enums;
using System.Collections;
using SheetExport;

namespace BELLERO.Client
{
    public static partial class Core
    {
        #region events part

        /// <summary>
        /// Created unsignaled in Init; being a ManualResetEvent, once set it stays set, so every
        /// later wait on it returns at once.
        /// </summary>
        private static ManualResetEvent backgroundQuitEvent;

        /// <summary>
        /// Created signaled in Init, so the first wait passes without a Set; each successful wait
        /// then resets it automatically.
        /// </summary>
        private static AutoResetEvent actionQueueSignal;

        /// <summary>
        /// Also created signaled in Init; like the queue signal, it releases one waiter per Set.
        /// </summary>
        private static AutoResetEvent backgroundActionsEvent;

        #endregion
        private const int TimeoutMilliseconds = 10000;
        private const int PollIntervalMilliseconds = 200;
        private const int CacheLifetimeSeconds = 3600;

        public static Excel.Application application;

        public static Dispatcher dispatcher;
        public static Core.SwitchDelegateType switchDelegate;

        public static Core.SelectDelegateType selectDelegate;

        public static bool is2007;

        /// <summary>
        /// Grid size of Excel 2007 and later: 1048576 rows (2^20) by 16384 columns (2^14).
        /// </summary>
        public const int rows2007 = 1048576;
        public const int cols2007 = 16384;

        public const int descriptionLimit = 25;

        private static CommandBarPopup menuPopup = null;
        private static CommandBarPopup toolbarPopup = null;

        private static Excel.Range lastSelectedRange;

        #region custom menu

        /// <summary>
        /// Queue Dispatcher Worker thread. 
        /// </summary>
        private static Thread workerThread = null;

        /// <summary>
        /// Queue containing all requests to be made on background thread.
        /// </summary>
        public static LinkedList<ActionBELLERO> actionQueue = new LinkedList<ActionBELLERO>();

        /// <summary>
        /// This object is used to lock background thread queue.
        /// </summary>
        public static object ActionQueueLocker = new object();

        /// <summary>
        /// Path for inactive file
        /// </summary>
        public static string inactivefile_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "spreadsheetspace\\bellero_inactive.ssa");

        /// <summary>
        /// State var used by background worker for dispatching 
        /// </summary>
        static bool dispatchDisabled = false;

        #endregion
        
        public static bool welcomeFormShown = false;
        public static bool subscribeTutorialView = false;

        /// <summary>
        /// Maps a string key to a list of FileBlob entries; it starts empty and is never cleared
        /// here.
        /// </summary>
        public static Dictionary<String, List<FileBlob>> memoryDelta = new Dictionary<string, List<FileBlob>>();
        /// <summary>
        /// Max Suscribeable rows and cols range
        /// </summary>
        public static int rowsLimits = rows2007;
        /// <summary>
        /// Subscription limits default to the full 2007 grid.
        /// </summary>
        public static int colsLimits = cols2007;

        /// <summary>
        /// Max preview rows and cols range
        /// </summary>
        public static int rowsPreviewLimits = 500;
        public static int colsPreviewLimits = 100;


        /// <summary>
        /// Max Publish rows and cols range
        /// </summary>
        public static int rowsLimitsFull = 2500;
        public static int colsLimitsFull = 100;

        private static List<CommandBarButton> menuButtons = new List<CommandBarButton>();
        
        /// <summary>
        /// Both maps are keyed by an integer id and start empty.
        /// </summary>
        private static Dictionary<int, BELLEROObj> objectsById = new Dictionary<int, BELLEROObj>();
        private static Dictionary<int, StockMetadata> stockMetadataById = new Dictionary<int, StockMetadata>();//stock user’s objects


        static CommandBars commandBarCollection = null;

        public static BELLEROObj selectedChartObj = null;

        public static Chart activeChart = null;

        static Boolean eventsAttached = false;
        static Boolean chartEventsAttached = false;

        static Boolean animationStateSaved = true;
        static Boolean enableDragDrop = true;
        static Boolean enableHyperlinks = true;

        static Boolean enableRefresh = true;

        static Boolean enableAutoSave = true;


        static Boolean enableTooltips = true;

        static Boolean enableSelectionTracking = true;


        #region Cell value error

        /// <summary>
        /// Returns true if the object is a cvErr Excel cell error enumeration value.
        /// </summary>

        public static bool IsXLCVErr(object obj)
        {
            // Only the boxed type is tested here; the overload below also compares the code
            // itself.
            return (obj is int);
        }


        /// <summary>
        /// Returns true if the object is a cvErr Excel cell error enumeration value
        /// given by the whichErrCVErr argument.
        /// </summary>
        public static bool IsXLCVErr(object obj, CVErrEnum whichError)
        {
            // Both the type and the value must match, so an int holding a different error code
            // returns false.
            return (obj is int && (int)obj == (int)whichError);
        }
        /// <summary>
        /// Converts an integer  to a valid Excel CVErr* error constant string.
        /// </summary>
        public static string getXLCVErr(object obj)
        {
            // The cast throws InvalidCastException if obj is not a boxed int. Any code outside the
            // seven listed constants maps to ErrUnknown.
            CVErrEnum err;
            switch ((int)obj)
            {
                case (int)CVErrEnum.ErrDiv0:
                    err = CVErrEnum.ErrDiv0;
                    break;
                case (int)CVErrEnum.ErrNA:
                    err = CVErrEnum.ErrNA;
                    break;
                case (int)CVErrEnum.ErrName:
                    err = CVErrEnum.ErrName;
                    break;
                case (int)CVErrEnum.ErrNull:
                    err = CVErrEnum.ErrNull;
                    break;
                case (int)CVErrEnum.ErrNum:
                    err = CVErrEnum.ErrNum;
                    break;
                case (int)CVErrEnum.ErrRef:
                    err = CVErrEnum.ErrRef;
                    break;
                case (int)CVErrEnum.ErrValue:
                    err = CVErrEnum.ErrValue;
                    break;
                default:
                    err = CVErrEnum.ErrUnknown;
                    break;
            }

            // Returns the enum member name, so a value equal to CVErrEnum.ErrNA yields "ErrNA".
            return err.ToString();
        }

        #endregion
        #region general Core methods
        /// <summary>
        /// Keeps the Excel references, initializes configuration and logger
        /// and starts the background queue worker.
        /// </summary>
        /// <param name="p_application"> Excel Application Object.</param>
        /// <param name="p_dispatcher"> Dispatcher from Excel so we can make Excel updates from threads and/or events
        ///                             via Delegates.
        /// </param>
        /// <param name="p_switchDelegate"> Delegate for switching update between background thread and main Excel Thread</param>
        public static void Init(Excel.Application p_application, Dispatcher p_dispatcher,
                                Core.SwitchDelegateType p_switchDelegate, bool p_is2007, Core.SelectDelegateType p_selectDelegate,
                                BELLERO.Client.Common.Configurator.MenuInvalidateDelegateType p_menuInvalidateDelegate)
        {
            // Cleared first so dispatching is enabled again if Init runs after an earlier
            // Shutdown.
            Core.dispatchDisabled = false;

            //keep references
            application = p_application;
            dispatcher = p_dispatcher;
            switchDelegate = p_switchDelegate;

            //check version
            is2007 = p_is2007;
            // The select delegate is stored only for 2007; otherwise it keeps its previous value,
            // which is null on a first run.
            if (is2007)
            {
                selectDelegate = p_selectDelegate;
            }
            BELLERO.Client.Common.Configurator.menuInvalidateDelegate = p_menuInvalidateDelegate;
            
            //init config
            BELLERO.Client.Common.Configurator.Init();

            //init logger
            Logger.Init();
            Logger.Info("Logger Initialized");

            // Configuration is signaled ready only after Configurator.Init and the active-state
            // restore, so anything waiting on configSignal sees a loaded configuration.
            RibbonCommands.RestoreActiveState();
            Boolean b1 = BELLERO.Client.Common.Configurator.configSignal.Set();

            Logger.Info("Creating queue");

            // The wait handles must exist before the worker starts, because the worker loop runs
            // as soon as Start returns.
            backgroundQuitEvent = new ManualResetEvent(false);
            actionQueueSignal = new AutoResetEvent(true);
            backgroundActionsEvent = new AutoResetEvent(true);
            //Start background queue worker
            workerThread = new Thread(BackgroundThreadLoop);
            workerThread.IsBackground = true; //so when Excel is closed the thread ends
            // A new Thread has no name, and Name can be assigned only once, so the guard avoids an
            // InvalidOperationException.
            if (workerThread.Name == null)
            {
                workerThread.Name = "Queue thread";
            }
            workerThread.Start();

            Logger.Info("Queue created");

            // Runs after the worker has started, so any work it queues already has a consumer.
            RibbonCommands.RefreshSelectedObjects(null);

            BackgroundSync.RegisterActions();

        }

        /// <summary>
        /// Shutdown Core. Release com objects.
        /// </summary>
        public static void Shutdown()
        {
            // Assumes Init has run: workerThread and application are used without null checks.
            Logger.Info("Shutting down...");
            DateTime start = DateTime.Now;
            // Dispatching is turned off before events are removed and the worker is stopped.
            dispatchDisabled = true;

            RemoveAllEvents();
            ResetCommandBars();

            Logger.Info("Closing workbooks copies");
            PipeBridge.Shutdown();
            Logger.Info("Quitting background thread");
            QuitBackgroundThread();

            Logger.Info("Joining background thread");
            // Blocks until the worker loop returns. The application is disposed only afterwards,
            // so that thread has finished before the Excel wrappers are released.
            workerThread.Join();

            Logger.Info("Shutting down excel");
            //Releae COM objects
            application.Dispose();
            DateTime end = DateTime.Now;
            Logger.Info("Shutdown complete.");
            // TimeSpan.Seconds and Milliseconds are components, not totals, so a 65.3 s shutdown
            // is logged as "5s 300ms".
            Logger.Info("Shutdown takes: " + (end - start).Seconds + "s " + (end - start).Milliseconds + "ms");
        }

        #endregion

        #region events methods

        /// <summary>
        /// Updates the cut/copy icon state when the selection changes on a sheet
        /// that holds shared or stock objects.
        /// </summary>
        private static void HandleCutCopyChange(object Sh, Excel.Range Range)
        {
            // Both lists are kept outside the try so the lock block and the later checks can use
            // them.
            List<BELLEROObj> l = null;
            List<StockMetadata> sl = null;
            try
            {
                // When the global event mask is set, the selection change is ignored entirely.
                if (Error.eventMask) return;

                // The "as" cast gives null for a sheet that is not a Worksheet, such as a chart
                // sheet.
                sl = CustomPropertyHelper.LoadStockMetadata(Sh as Excel.Worksheet);

                // The shared object list is read under its lock. The method returns only when both
                // the shared list and the sheet's stock list are null or empty.
                lock (BELLEROObj.BELLEROObjListLocker)
                {
                    l = BELLEROObj.GetObjListInternal();
                    if (l == null || l.Count == 0)
                    {
                        if (sl == null || sl.Count == 0)
                        {
                            return; // no objects -> nothing to do... return
                        }
                    }
                }

                // Copy mode maps to the Selective icon, cut mode to Full, and any other mode
                // (including none) to Default.
                if (application.CutCopyMode == XlCutCopyMode.xlCopy)
                {
                    BackgroundSync.CurrentIconState = BackgroundSync.IconState.Selective;
                }
                else if (application.CutCopyMode == XlCutCopyMode.xlCut)
                {
                    BackgroundSync.CurrentIconState = BackgroundSync.IconState.Full;
                }
                else
                {
                    BackgroundSync.CurrentIconState = BackgroundSync.IconState.Default;
                }

                if (Range != null)
                {
                    // Releases the COM wrapper for the selected range before the ribbon refresh.
                    Range.Dispose();
                }

                RibbonCommands.RefreshSelectedObjects(null);
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so a selection change never raises into
                // Excel.
                Logger.Error("Error SelectChart", e);
            }
        }

        #region Event Delegates
        /// <summary>
        /// Depth-first walk over dependency arrows. It returns every dependent reached, so a cell
        /// reachable by two paths appears once per path. The wss list records sheets whose arrows
        /// have already been drawn and is shared across recursive calls.
        /// </summary>
        public static List<Excel.Range> ListDependents(Excel.Range sourceRange, bool close, List<Worksheet> wss)
        {
            if (wss == null)
            {
                wss = new List<Worksheet>();
            }
            // Dependents are drawn for a sheet's whole used range once; later visits to the same
            // sheet reuse the arrows already shown.
            if (!wss.Contains(sourceRange.Worksheet))
            {
                Logger.Debug("Showing dependants...");
                
                sourceRange.Worksheet.UsedRange.ShowDependents(false);
                
                Logger.Debug("OK, got dependants");
                wss.Add(sourceRange.Worksheet);
            }
            string currentCellAddress = "";
            
            // For a merged cell the whole merge area's address is used, in the form
            // "Sheet1:$B$2:$C$3", so it can match what navigation reports when it lands back on
            // the source.
            if ((bool)sourceRange.MergeCells)
                currentCellAddress = sourceRange.Worksheet.Name 
                                   +":" +sourceRange.MergeArea.Address;
            else
                currentCellAddress = sourceRange.Worksheet.Name
                                   + ":" + sourceRange.Address;

            // lineNumber is the arrow number and i the link number passed to NavigateArrow; both
            // start at 1.
            int lineNumber = 1;
            List<Excel.Range> returnableDependants = new List<Excel.Range>();
            while (true)
            {
                string toRangeAddress = null;
                int i = 1;
                // Walks the links of one arrow until navigation returns to the source address or
                // throws.
                while (true)
                {
                    try
                    {
                        Logger.Debug("Getting direct dependants of cell: " + sourceRange.Address + " index " + i + " with level " + lineNumber);
                        var toDependant = (Excel.Range)sourceRange.NavigateArrow(false, lineNumber, i++);
                        toRangeAddress = toDependant.Worksheet.Name + ":" + toDependant.Address;
                        // Landing back on the source's own address marks the end of this arrow's
                        // links.
                        if (currentCellAddress == toRangeAddress)
                            break; //last in line
                        
                        returnableDependants.Add(toDependant);
                        // Recursion passes close=false, so only the outermost call clears the
                        // arrows.
                        returnableDependants.AddRange(ListDependents(toDependant, false, wss));
                    }
                    catch (Exception e)
                    {//last direct dependent 
                        Logger.Error("Exception with dependants navigator, ", e);
                        break;
                    }


                }
                // The walk ends only when the last address seen equals the source. When the inner
                // loop ended on an exception, it moves on to the next arrow number instead.
                if (currentCellAddress == toRangeAddress)//last direct in line -> end
                    break;
                lineNumber++;//end of line
            }

            // Arrows are cleared on every sheet visited, including those reached through
            // recursion.
            if (close)
            {
                foreach (var ws in wss)
                {
                    ws.ClearArrows();
                }
            }
            return returnableDependants;
        }

        #endregion

        #endregion

        #region utils

        /// <summary>
        /// Runs after a sheet change. It acts only when the last undo entry is a paste or
        /// drag-and-drop and the target holds a recognized view link as text or as a hyperlink. It
        /// then fetches the view, asks for confirmation, subscribes the user if needed, and places
        /// a synchronized object at the target.
        /// </summary>
        private static void HandlePasteAction(object Sh, Excel.Range Target)
        {

            CommandBars _Bar = null;
            NetOffice.OfficeApi.CommandBarComboBox cb = null;
            try
            {
                // recover the undo list to find the last Excel action
                _Bar = application.CommandBars;
                // Looks up a split-dropdown control by the id passed; its first list entry (lists
                // are 1-based) is the most recent undo action.
                cb = _Bar.FindControl(
                            MsoControlType.msoControlSplitDropdown,
                            128, Type.Missing,
                            false) as CommandBarComboBox;

                // The entry must be known in BackgroundSync.ExcelActions and map to PASTE or
                // DRAG_AND_DROP; otherwise the method returns without changes.
                string lastBELLEROAction = cb.get_List(1);
                if (lastBELLEROAction == null)
                {
                    return;
                }
                else if (!BackgroundSync.ExcelActions.ContainsKey(lastBELLEROAction))
                {
                    return;
                }
                else if (
                        (BackgroundSync.ExcelActions[lastBELLEROAction] != ExcelAction.PASTE) &&
                        (BackgroundSync.ExcelActions[lastBELLEROAction] != ExcelAction.DRAG_AND_DROP)
                       )
                {
                    return;
                }

                Logger.Debug("Ready to import from file.");

                if (Target.Value2 is string || Target.Hyperlinks.Count > 0)
                {

                    String cLink = String.Concat("http://", BELLERO.Client.Common.Configurator.defaultServerAddress.Replace("http://",""),"/c/");
                    String cLink1 = String.Concat("http://", BELLERO.Client.Common.Configurator.defaultServerAddress.Replace("http://", ""), "/webViews/");
                    String cLink2 = String.Concat("http://", BELLERO.Client.Common.Configurator.defaultServerAddress.Replace("http://", ""), "/#!/detailsView/");
                    
                    // A non-string cell value becomes an empty string, so only the hyperlink can
                    // match.
                    String currentFile = Target.Value2 is string ? (string)Target.Value2 : "";

                    String currentLink = null;
                    // Errors while reading the hyperlink are ignored, and currentLink stays null.
                    try
                    {
                        if (Target.Hyperlinks.Count > 0)
                        {
                            currentLink = Target.Hyperlinks[1].Address;
                        }
                    }
                    catch
                    { }

                    // Each pattern anchors the prefix and captures optional spaces followed by an
                    // alphanumeric id at the end. The cell text is tried against webViews, then
                    // detailsView, then /c/, and the hyperlink address only if none of these
                    // matched. For example, the webViews prefix followed by "AB12" captures
                    // "AB12".
                    Match match = Regex.Match(currentFile, "^" + cLink1 + "(\\ *" + "[A-Za-z0-9]+$)");
                    if (!match.Success)
                    {
                        match = Regex.Match(currentFile, "^" + cLink2 + "(\\ *" + "[A-Za-z0-9]+$)");
                    }
                    if (!match.Success)
                    {
                        match = Regex.Match(currentFile, "^" + cLink + "(\\ *" + "[A-Za-z0-9]+$)");
                    }
                    if (!match.Success && currentLink != null)
                    {
                        match = Regex.Match(currentLink, "^" + cLink1 + "(\\ *" + "[A-Za-z0-9]+$)");
                        if (!match.Success)
                        {
                            match = Regex.Match(currentLink, "^" + cLink2 + "(\\ *" + "[A-Za-z0-9]+$)");
                        }
                        if (!match.Success)
                        {
                            match = Regex.Match(currentLink, "^" + cLink + "(\\ *" + "[A-Za-z0-9]+$)");
                        }
                    }


                    if (match.Success)
                    {

                        if (Configurator.isAuthenticated())
                        {
                            Logger.Debug("User is authenticated, cool!");
                            // The last group is the capture group holding the view id, including
                            // any leading spaces.
                            ViewObj content = API.GetViewObj(match.Groups[match.Groups.Count - 1].Value);
                            if (content == null) return;

                            
                            // The view description replaces "{0}" in the confirmation text.
                            CustomMessageBox msgbox = new CustomMessageBox(Client.Common.Strings.TSPACE_IMPORT_CONFIRM.Replace("{0}",content.description),
                               Client.Common.Strings.MSGBOX_TITLE,
                               MessageBoxButtons.YesNo, SystemIcons.Question.ToBitmap());
                            DialogResult dialogResult = msgbox.ShowDialog();
                            // The choice is read from the box's dialog field rather than the
                            // ShowDialog result. The box is disposed on both paths.
                            if (msgbox.dialog != DialogResult.Yes)
                            {
                                msgbox.Dispose();
                                Logger.Debug("Import cancelled by user");
                                return;
                            }
                            msgbox.Dispose();

                            // The pasted link is cleared before the object is placed in the same
                            // cell.
                            Target.Clear();

                            Logger.Debug(content.ToString());
                          
                            #region auto suscribe to view
                            String subscriptionJson = null;
                            String rsp = "";
                            Boolean allowSubscribe = true;

                            // The current user counts as already permitted if a permission's mail
                            // matches the configured user name ignoring case, or its ldap_username
                            // matches exactly.
                            foreach (var userPermission in content.usersPermissionObj)
                            {
                                if (userPermission.user.mail.ToLower() == Configurator.config.user_name.ToLower() ||
                                    userPermission.user.ldap_username == Configurator.config.user_name)
                                {//if current user is not subscribed on view then auto subscribe        
                                    allowSubscribe = false;
                                    break;
                                }
                            }

                            if (allowSubscribe)
                            {
                                subscriptionJson = JsonConvert.SerializeObject(new ViewSubscription(content.id, content.view_server));
                                rsp = PipeBridge.SendRequest(BELLEROGetType.SUBSCRIPTION, subscriptionJson);

                                // A reply starting with the resource string used to mark errors is
                                // treated as a failed subscription. The error is logged and shown,
                                // and nothing is imported.
                                if (rsp.StartsWith(StringResources.GetResourceString(11327)))
                                {
                                    Logger.Error(Error.GetMessageException(rsp).ToString());
                                    CustomMessageBox customMsgBox = new CustomMessageBox(Client.Common.Strings.TSPACE_SUBSCRIBE_ERROR,
                                                Client.Common.Strings.GENERIC_ERROR, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap());
                                    DialogResult res = customMsgBox.ShowDialog();
                                    customMsgBox.Dispose();
                                    return;
                                }

                                // After a successful subscription, a VIEWER_PERM entry for the
                                // current user is added to the local view, so the object built
                                // from it lists the user.
                                UserPermissionObj talkToMeOnSaturday = new UserPermissionObj(new UserBase(
                                    Configurator.config.id,//id
                                    null,null,
                                    Configurator.config.user_name,null
                                    ), new UserPermissionWs(Configurator.config.user_name, ViewPermissionType.VIEWER_PERM));

                                content.usersPermissionObj.Add(talkToMeOnSaturday);
                            }
                            #endregion


                           
                            //create object
                            BELLEROObj belleroObj = new BELLEROObj(content);

                            var cell = Target;

                            // Shape is chosen from the view size. -1 by -1 means a full sheet
                            // anchored at row 1, column 1. 0 by 0 means a chart anchored at the
                            // target cell. Any other size is an interval placed at the target and
                            // read from remote cell 1,1.
                            if (belleroObj.cols == -1 && belleroObj.rows == -1)
                            {
                                belleroObj.partialType = PartialType.FULL_SHEET;
                                belleroObj.firstRow = 1;
                                belleroObj.firstCol = 1;
                            }

                            else if (belleroObj.rows == 0 && belleroObj.cols == 0)
                            {
                                belleroObj.partialType = PartialType.CHART;
                                belleroObj.firstRow = cell.Row;
                                belleroObj.firstCol = cell.Column;
                                belleroObj.ws = (Excel.Worksheet)Sh;
                            }

                            else
                            {
                                belleroObj.partialType = PartialType.INTERVAL;
                                belleroObj.firstRow = cell.Row;
                                belleroObj.firstCol = cell.Column;
                                belleroObj.firstRemoteRow = 1;
                                belleroObj.firstRemoteCol = 1;
                            }

                            // The remote size copies the local size; for a full sheet this is -1
                            // by -1.
                            belleroObj.remoteCols = belleroObj.cols;
                            belleroObj.remoteRows = belleroObj.rows;
                            belleroObj.isAutomatic = false;
                            // Every shape is bound to the pasted sheet, which repeats the
                            // assignment for charts; the cast throws if Sh is not a Worksheet, and
                            // the catch below logs it.
                            belleroObj.ws = (Excel.Worksheet)Sh;

                            // The object is handed to BackgroundSync for synchronization; the
                            // returned value is not used here.
                            int b = BackgroundSync.SynchronizeObject(belleroObj);

                            if (Configurator.isAuthenticated())
                            {
                                Addin.myUserControl.populateSyncTreeView(true);
                            }
                        }
                        else
                        {
                            // An unauthenticated user gets an error box asking to log in, and
                            // nothing is imported.
                            CustomMessageBox msg = new CustomMessageBox(Client.Common.Strings.USER_LOG_TSPACE,
                                Client.Common.Strings.GENERIC_ERROR, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap());
                            DialogResult r = msg.ShowDialog();
                            msg.Dispose();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure, including a missing undo control or failed casts, is logged and the
                // paste is left as Excel made it.
                Logger.Error("Error importing paste-link.", e);
                return;
            }
            finally
            {
                // The command bar and combo box wrappers are disposed on every path, including the
                // early returns.
                if (_Bar != null) _Bar.Dispose();
                if (cb != null) cb.Dispose();
            }
        }
        #endregion
    }
}
