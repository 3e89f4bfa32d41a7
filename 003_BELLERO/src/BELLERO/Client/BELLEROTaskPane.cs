/*
 * Hosts the Excel task pane that shows a colored, timestamped history list and a three-level tree
 * of workbooks, synced objects and server versions, whose icons reflect sync state.
 * populateSyncTreeView rebuilds the tree under BELLEROObj.BELLEROObjListLocker from the object
 * list, API.GetHistory and API.pullList. cleanSyncTreeView then prunes nodes and fixes workbook
 * icons, and updateRibbonHistory copies the combined state to Addin.update_available. Expanding,
 * selecting or collapsing nodes loads a version into the sheet through updateDataAndStyle, and
 * compareVersion loads two versions side by side and colors the cells that differ. Most methods
 * act on the shared static belleroTaskPane rather than on this.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using BELLERO.Client.Common;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using System.IO;
using Newtonsoft.Json;
using System.Security.Cryptography;
using C = BELLERO.Client.Common.Configurator;
using log4net.Repository.Hierarchy;
using System.IO.Pipes;
using System.Linq;
using System.Security;
using SheetExport;

namespace BELLERO.Client
{
    [ComVisible(true)]
    [ProgId("BELLERO.Client.BELLEROTaskPane")]
    [Guid("C00A965C-F403-43B0-989F-800BBC607DF4")]
    public partial class BELLEROTaskPane : UserControl
    {
        
        /// <summary>
        /// Shared instance that nearly every method writes to through belleroTaskPane instead of
        /// this. The constructor stores the first instance created, and populateSyncTreeView
        /// reassigns it to whichever instance ran the rebuild, so after a pane is recreated the new
        /// control takes over once its tree has been populated. Code that touches controls before
        /// that point changes the older instance.
        /// </summary>
        public static BELLEROTaskPane belleroTaskPane = null;
        /// <summary>
        /// Static flag shared by all instances. syncTreeView_MouseDown sets it on every mouse
        /// press, true when the press belongs to a double click (Clicks &gt; 1) and false
        /// otherwise. syncTreeView_BeforeExpand reads it to cancel the expansion a double click
        /// would cause on an object node.
        /// </summary>
        private static Boolean isdoubleclick = false;
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        public Label belleroHistorySyncLabel;
        public Label belleroHistoryLogsLabel;
        public ListView belleroHistoryListView;
        private ColumnHeader columnHeader1;
        private TreeView syncTreeView;
        private Button button1;

        /// <summary>
        /// Visual styles are enabled before InitializeComponent so that the controls created there
        /// are drawn with them.
        /// </summary>
        public BELLEROTaskPane()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            InitializeComponent();

            //Set up user control in an internal static class
            //so it can be accessed from the code throughout
            //the application
            Addin.myUserControl = this;
            
            //Populate the image icons for the tree view
            ImageList imgList = new ImageList();
            // Each icon is stored under its Resources key. Tree nodes choose icons by assigning
            // those same keys to ImageKey and SelectedImageKey, and all status logic compares keys
            // (tick, update, error, clock_red, clock, export_excel) rather than indices, so every
            // key the class assigns must be added here.
            imgList.Images.Add(Resources.tick, ImageResources.tick);                         //Syncronized View
            imgList.Images.Add(Resources.update, ImageResources.update);                     //Change REMOTE or Update Avaible
            imgList.Images.Add(Resources.export_excel, ImageResources.export_excel);         //Received Forms
            imgList.Images.Add(Resources.error, ImageResources.error);                       //Sync Error
            imgList.Images.Add(Resources.clock_red, ImageResources.clock_red);               //Syncronizing
            imgList.Images.Add(Resources.clock, ImageResources.clock);                       //Versioning
            syncTreeView.ImageList = imgList;

            // Only the first instance becomes the shared belleroTaskPane here, while
            // Addin.myUserControl always points to the newest one.
            if (belleroTaskPane == null){
                belleroTaskPane = this;
            }

            // Writes to the shared belleroTaskPane labels. If an earlier instance exists, that
            // instance is updated, not this one.
            updateHistoryTaskpaneLanguage(false);
        }

        private void BELLEROTaskPane_Load(object sender, EventArgs e){
        }

        /// <summary>
        /// Rewrites both section labels of the shared pane with the current Strings values, so
        /// calling it after a language change relabels the pane. With update true it also rebuilds
        /// the tree, so node tooltips built from Strings are regenerated. Any exception is logged
        /// and rethrown to the caller.
        /// </summary>
        public void updateHistoryTaskpaneLanguage(Boolean update){
            try{
                belleroTaskPane.belleroHistoryLogsLabel.Text = Strings.HISTORY_TASKPANE_LOGS_LABEL;
                belleroTaskPane.belleroHistorySyncLabel.Text = Strings.HISTORY_TASKPANE_STATUS_LABEL;

                if (update){
                    belleroTaskPane.populateSyncTreeView(false);
                }
            }
            catch (Exception ex){
                Logger.Error("Exception on updateHistoryTaskpaneLanguage() >> " + ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Maps a history enum to its localized text from Strings. sharing falls through to the
        /// coedit text, and empty yields an empty string. Any value without a case returns null,
        /// which string concatenation in addLog turns into nothing.
        /// </summary>
        private String getProperStringFromEnum(historyLogStrings log){
            String stringProper = null;
            switch (log){
                case historyLogStrings.view: stringProper = Strings.HISTORY_TASKPANE_VIEW; break;
                case historyLogStrings.snapshot: stringProper = Strings.HISTORY_TASKPANE_SNAPSHOT; break;
                case historyLogStrings.form: stringProper = Strings.HISTORY_TASKPANE_FORM; break;
                case historyLogStrings.sharing: //Do not break
                case historyLogStrings.coedit: stringProper = Strings.HISTORY_TASKPANE_COEDIT; break;
                case historyLogStrings.exposed: stringProper = Strings.HISTORY_TASKPANE_EXPOSED; break;
                case historyLogStrings.joined: stringProper = Strings.HISTORY_TASKPANE_JOINED; break;
                case historyLogStrings.received: stringProper = Strings.HISTORY_TASKPANE_RECEIVED; break;
                case historyLogStrings.prepared: stringProper = Strings.HISTORY_TASKPANE_PREPARED; break;
                case historyLogStrings.sent: stringProper = Strings.HISTORY_TASKPANE_SENT; break;
                case historyLogStrings.filled_out: stringProper = Strings.HISTORY_TASKPANE_FILLED_OUT; break;
                case historyLogStrings.refreshed: stringProper = Strings.HISTORY_TASKPANE_REFRESHED; break;
                case historyLogStrings.updated: stringProper = Strings.HISTORY_TASKPANE_UPDATED; break;
                case historyLogStrings.auto_enabled_on: stringProper = Strings.HISTORY_TASKPANE_AUTO_ENABLED_ON; break;
                case historyLogStrings.auto_disabled_on: stringProper = Strings.HISTORY_TASKPANE_AUTO_DISABLED_ON; break;
                case historyLogStrings.unlinked: stringProper = Strings.HISTORY_TASKPANE_UNLINKED; break;
                case historyLogStrings.error_sending: stringProper = Strings.HISTORY_TASKPANE_ERROR_SENDING; break;
                case historyLogStrings.error_receiving: stringProper = Strings.HISTORY_TASKPANE_ERROR_RECEIVING; break;
                case historyLogStrings.error_updating: stringProper = Strings.HISTORY_TASKPANE_ERROR_UPDATING; break;
                case historyLogStrings.error_refreshing: stringProper = Strings.HISTORY_TASKPANE_ERROR_REFRESHING; break;
                case historyLogStrings.error_receiving_generic: stringProper = Strings.HISTORY_TASKPANE_ERROR_RECEIVING_GENERIC; break;
                case historyLogStrings.empty: stringProper = ""; break;
            }

            return stringProper;
        }

        /// <summary>
        /// Each entry has the form "time#pre "name"#post"; with an empty name the quoted part and
        /// its leading space are left out. belleroObjectName must not be null, because Equals is called
        /// on it.
        /// </summary>
        public void addLog(String belleroObjectName, historyLogStrings pre, historyLogStrings post, Color color, BELLEROObj obj = null){
            try {
                DateTime dateTime = DateTime.Now;
                String dtaTimeFormat = "yyyy-MM-dd HH:mm:ss";
                // HH is the 24-hour hour, so a time of 9:05:03 PM renders as 21:05:03 after the
                // date part, in the machine's local time.
                String partialDateString = dateTime.ToString(dtaTimeFormat);
                String logString = null;
                // Example: name "Q1", pre view, post exposed gives time#<view text> "Q1"#<exposed
                // text>. With name "" the same call gives time#<view text>#<exposed text>. The '#'
                // separators are kept even when a piece maps to an empty string.
                if (belleroObjectName.Equals(""))
                    logString = partialDateString + "#" + getProperStringFromEnum(pre) + "#" + getProperStringFromEnum(post);
                else
                    logString = partialDateString + "#" + getProperStringFromEnum(pre) + " \"" + belleroObjectName + "\"" + "#" + getProperStringFromEnum(post);

                // With no object, the add-in's cached active workbook and sheet are filled from
                // Excel's current ones only while the cached sheet is null. A non-null cached
                // sheet is left as it is, even if Excel has since moved to another sheet.
                if (obj == null){
                    if (Addin.ActiveWorksheet == null) {
                        if (Addin.ActiveWorkbook == null)
                            Addin.ActiveWorkbook = Core.application.ActiveWorkbook;
                        Addin.ActiveWorksheet = (Worksheet)Core.application.ActiveSheet;
                    }
                }

                // The entry is shown when no object is given, or when Excel's active sheet is the
                // object's worksheet or its chart sheet. Otherwise the string is built and
                // discarded, so logs for objects on other sheets do not reach the list. When
                // obj.ws is null, only the chart sheet comparison can match.
                if (obj == null || ((obj.ws != null) && Core.application.ActiveSheet == obj.ws) || Core.application.ActiveSheet == obj.wsChart){
                    // Inserting at index 0 keeps the newest entry on top, which is why the color
                    // is then set on Items[0]. The single column is resized to its widest content
                    // after each insert.
                    ListViewItem logEntry = belleroTaskPane.belleroHistoryListView.Items.Insert(0, logString);
                    belleroTaskPane.belleroHistoryListView.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                    belleroTaskPane.belleroHistoryListView.Items[0].ForeColor = color;
                }
            }
            catch (Exception ex) {
                Logger.Error("Exception on addLog() >> " + ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the worksheet custom property with the given name through CustomPropertyHelper.
        /// Any exception from the helper is swallowed, so callers get no signal whether a property
        /// existed or was removed.
        /// </summary>
        public void removeLog(Worksheet ws){
            try{
                CustomPropertyHelper.DeleteCustomProperty(ws, "\n");
            }
            catch {
            }
        }

        /// <summary>
        /// Picks a color for a log string by matching it against the localized Strings values. The
        /// string is first cut to the text up to and including its first space, plus the text from
        /// its last space on, so words between them do not take part; e.g. "a b c d" becomes "a
        /// d", and a string without spaces is tested whole. The groups are tried in the order blue,
        /// green, gray, red; the first group that matches wins, and orange is returned when none
        /// does.
        /// </summary>
        private System.Drawing.Color getTextColor(String logstring){
            try {
                String logstringNormalized = null;
                if (logstring.Contains(" ")) {
                    int positionFirstSpace = logstring.IndexOf(" ");
                    int positionLastSpace = logstring.LastIndexOf(" ");
                    logstringNormalized = logstring.Substring(0, positionFirstSpace + 1) + logstring.Substring(positionLastSpace);
                }
                else {
                    logstringNormalized = logstring;
                }

                //Blue - Pull
                if ((logstringNormalized.Contains(Strings.HISTORY_TASKPANE_VIEW) && logstringNormalized.Contains(Strings.HISTORY_TASKPANE_JOINED)) ||
                    (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_SNAPSHOT) && logstringNormalized.Contains(Strings.HISTORY_TASKPANE_RECEIVED)) ||
                    (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_FORM) && logstringNormalized.Contains(Strings.HISTORY_TASKPANE_PREPARED)))
                    return Color.Blue;
                else
                //Green - Push
                    if ((logstringNormalized.Contains(Strings.HISTORY_TASKPANE_VIEW) && logstringNormalized.Contains(Strings.HISTORY_TASKPANE_EXPOSED)) ||
                        (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_SNAPSHOT) && logstringNormalized.Contains(Strings.HISTORY_TASKPANE_SENT)) ||
                        (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_FORM) && logstringNormalized.Contains(Strings.HISTORY_TASKPANE_FILLED_OUT)))
                    return Color.Green;
                else
                //Gray - Refresh
                    if ((logstringNormalized.Contains(Strings.HISTORY_TASKPANE_VIEW) && logstringNormalized.Contains(Strings.HISTORY_TASKPANE_REFRESHED)) ||
                        (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_VIEW) && logstringNormalized.Contains(Strings.HISTORY_TASKPANE_UPDATED)) ||
                        (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_FORM) && logstringNormalized.Contains(Strings.HISTORY_TASKPANE_REFRESHED)) ||
                        (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_FORM) && logstringNormalized.Contains(Strings.HISTORY_TASKPANE_UPDATED)) ||
                        (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_AUTO_ENABLED_ON)) ||
                        (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_AUTO_DISABLED_ON)) ||
                        (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_UNLINKED)))
                        return Color.Gray;
                    else
                    //Red - Error
                        if ((logstringNormalized.Contains(Strings.HISTORY_TASKPANE_ERROR_SENDING)) ||
                            (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_ERROR_RECEIVING)) ||
                            (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_ERROR_UPDATING)) ||
                            (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_ERROR_REFRESHING)) ||
                            (logstringNormalized.Contains(Strings.HISTORY_TASKPANE_ERROR_RECEIVING_GENERIC)))
                        return Color.Red;
                        else
                        //Default - Orange
                            return Color.Orange;
            }
            catch (Exception ex) {
                Logger.Error("Exception on getTextColor() >> " + ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Clears the history list only when the custom task pane exists and is visible. No entries
        /// are reloaded afterwards, so the list stays empty until addLog adds new ones.
        /// </summary>
        public void loadWorksheetHistory(){
	        try {
                if ((Addin.ctp != null) && (Addin.ctp.Visible))
                {
                    belleroTaskPane.belleroHistoryListView.Items.Clear();
                }
            }
            catch (Exception ex) {
                Logger.Error("Exception on loadWorksheetHistory() >> " + ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Clears the shared pane's history list unconditionally, unlike loadWorksheetHistory,
        /// which checks the pane's visibility first. Exceptions are logged and rethrown.
        /// </summary>
        public void ClearLogs(){
            try {
                belleroTaskPane.belleroHistoryListView.Items.Clear();
            }
            catch (Exception ex) {
                Logger.Error("Exception on ClearLogs() >> " + ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Shows two versions of one object side by side. The first selected version is loaded into
        /// the live sheet of the active workbook unless it is already the one shown. The second is
        /// loaded into a new temporary workbook, and each cell in the union of both ranges is
        /// colored on the temporary sheet by how it differs. The cursor stays busy and animations
        /// stay off for the whole run; the finally block restores both on every exit, including the
        /// early return.
        /// </summary>
        public void compareVersion(VersionInfo selectedVersionInfo1, VersionInfo selectedVersionInfo2, BELLEROObj currentBELLEROObject, ClientPullListResponse currentView){
            Workbook tempWb = null;
            Boolean applicationCursorSetleft = false;

            try {
                Workbook wb = Core.application.ActiveWorkbook;
                Core.application.Cursor = XlMousePointer.xlWait;

                Core.DisableAllExcelAnimations();

                // The sequence shown in the sheet is the object's own sequence number. When a
                // version is loaded for browsing, versionInfo holds that version's sequence
                // instead.
                long currentSeq = currentBELLEROObject.sequenceNumber;
                if (currentBELLEROObject.versionInfo != null)
                    currentSeq = currentBELLEROObject.versionInfo.sequenceNumber;

                // Example: the sheet shows sequence 7 and the first version has sequence 5, so
                // compareToCurrentView first loads 5 into the original sheet. If that returns a
                // negative value, the comparison stops before any workbook is created. When the
                // sequences match, the sheet is used as it is.
                if (selectedVersionInfo1.sequenceNumber != currentSeq) {
                    if (compareToCurrentView(currentBELLEROObject, selectedVersionInfo1.sequenceNumber) < 0)
                        return;
                }
            
                ProgressBarHandler.DisplayProgressBar(Strings.PROGRESSBAR_WAIT, Strings.PROGRESSBAR_WAIT_DIFF);
                // Set right after the progress bar is displayed, so the finally block closes the
                // bar only when it was opened; the early return above happens before this point.
                applicationCursorSetleft = true;

                // Without a template path for the second version, no temporary workbook is created
                // and nothing is compared. The method then ends without a message, with only the
                // finally block running.
                if (selectedVersionInfo2.templatePath != null) {
                    String urlParsed = selectedVersionInfo2.templatePath;
                    int index = urlParsed.IndexOf("api");
                    String templatePath = Path.GetTempPath() + urlParsed.Substring(index);

                    // Workbooks.Add makes the new workbook active. oldWs is therefore taken from
                    // the saved wb reference, not from ActiveWorkbook, and tempWb is read
                    // afterwards to get the new book. Reading oldWs from ActiveWorkbook at this
                    // point would compare the temporary sheet with itself.
                    Core.application.Workbooks.Add();
                    Worksheet oldWs = (Worksheet)wb.ActiveSheet;
                    tempWb = Core.application.ActiveWorkbook;

                    // datastructure in order to replace on applyDataAndStyle method
                    BELLEROObj obj = new BELLEROObj(currentBELLEROObject.id, currentBELLEROObject.view_server, currentBELLEROObject.description);
                    obj.ws = (Worksheet)tempWb.ActiveSheet;
                    obj.partialType = currentBELLEROObject.partialType;
                    obj.namesList = currentBELLEROObject.namesList;
                    obj.tableStyle = currentBELLEROObject.tableStyle;
                    obj.is_table = currentBELLEROObject.is_table;
                    obj.firstRemoteRow = currentBELLEROObject.firstRemoteRow;
                    obj.remoteRows = currentBELLEROObject.remoteRows;
                    obj.firstRemoteCol = currentBELLEROObject.firstRemoteCol;
                    obj.remoteCols = currentBELLEROObject.remoteCols;
                    obj.firstRow = currentBELLEROObject.firstRow;
                    obj.firstCol = currentBELLEROObject.firstCol;
                    obj.cols = currentBELLEROObject.cols;
                    obj.rows = currentBELLEROObject.rows;
                    obj.tablesName = currentBELLEROObject.tablesName;

                    String urlCSV = selectedVersionInfo2.csvPath;
                    List<String> optionalFiles = new List<String>();
                    if(selectedVersionInfo2.templatePath != null)
                        optionalFiles.Add(selectedVersionInfo2.templatePath);
                    if(selectedVersionInfo2.tableMetadataPath != null)
                    optionalFiles.Add(selectedVersionInfo2.tableMetadataPath);
                    // The request reuses the current view's id, server and sequence number but
                    // points at the second version's CSV file and optional files, so the load
                    // brings in that version's data and template.
                    PullResponse view = new PullResponse(currentView.id, currentView.viewServer, urlCSV, optionalFiles, currentView.seqNum);

                    // The copy obj is passed, so the load targets the temporary sheet. The call
                    // uses propagation false, firstImport true and lockAnimation false.
                    Addin.myUserControl.updateDataAndStyle(obj, view, optionalFiles, false, true, false); // updating the XLS

                    //Constants TO PERMIT ITERATE THROUGHT BOTH FORMATS
                    Range r1 = null;
                    Range r2 = null;

                    // Full-sheet objects compare the used ranges of both sheets, and interval
                    // objects compare their stored ranges. For any other partial type r1 stays
                    // null, so reading its Column throws. Control then goes to the catch block,
                    // which closes the temporary workbook and shows the diff error.
                    if (currentBELLEROObject.partialType == PartialType.FULL_SHEET) {
                        r1 = currentBELLEROObject.ws.UsedRange;
                        r2 = obj.ws.UsedRange;
                    }
                    else if (currentBELLEROObject.partialType == PartialType.INTERVAL){
                        r1 = currentBELLEROObject.GetRange();
                        r2 = obj.GetRange();
                    }

                    // Corners of both ranges as 1-based column x and row y. Example: r1 = B2:D5
                    // gives x1=2, y1=2, x2=4, y2=5, and r2 = B2:F3 gives dx2=6, dy2=3. The loops
                    // then visit rows 2 to 5 and columns 2 to 6, the bounding box of both ranges.
                    int x1 = r1.Column;
                    int y1 = r1.Row;
                    int x2 = x1 + r1.Columns.Count - 1;
                    int y2 = y1 + r1.Rows.Count - 1;

                    int dx1 = r2.Column;
                    int dy1 = r2.Row;
                    int dx2 = dx1 + r2.Columns.Count - 1;
                    int dy2 = dy1 + r2.Rows.Count - 1;

                    // The same row and column index is read on both sheets, so each cell is
                    // compared with the cell at the same address, not at the same offset inside
                    // each range. Every visited cell of the temporary sheet is first reset to no
                    // fill and black text, so colors from the template do not mix with the diff
                    // colors.
                    for (int i = Math.Min(y1,dy1); i <= Math.Max(y2,dy2); ++i)
                      for (int j = Math.Min(x1,dx1); j <= Math.Max(x2,dx2); ++j){
                        //Reset pattern (is gray by default)
                        obj.ws.Cells[i, j].Interior.ColorIndex = 0;
                        //Reset font color 
                        obj.ws.Cells[i, j].Font.Color = Color.Black;

                        // Null values count as empty strings, and values are compared through
                        // ToString. A null cell therefore equals an empty string, and a number
                        // equals text with the same printed form.
                        object oldItem = oldWs.Cells[i, j].Value;
                        object newItem = obj.ws.Cells[i, j].Value;

                        if (oldItem == null)
                            oldItem = "";
                        if (newItem == null)
                            newItem = "";

                        if (!newItem.ToString().Equals(oldItem.ToString())){
                            Color cellColor;
                            Color fontColor;

                            // A cell that is empty in the new version is marked red. One that is
                            // empty only in the old version gets a green fill with white text, and
                            // one with different non-empty values gets yellow.
                            if (newItem.ToString().Equals("")) {
                                cellColor = Color.Red;
                                fontColor = Color.Black;
                            }
                            else if (oldItem.ToString().Equals("")) {
                                cellColor = Color.Green;
                                fontColor = Color.White;
                            }
                            else {
                                cellColor = Color.Yellow;
                                fontColor = Color.Black;
                            }

                            //Set color on new updates
                            obj.ws.Cells[i, j].Interior.Color = cellColor;
                            //Set color on new updates
                            obj.ws.Cells[i, j].Font.Color = fontColor;
                        }
                      }

                    // Any existing side-by-side session is ended first. Every other workbook
                    // window is minimized and the original one maximized, and its 1-based position
                    // in Workbooks is recorded by matching FullName.
                    Boolean tj = Core.application.Windows.BreakSideBySide();
                    int originalWorkbookPosition = 1;
                    int windowIndex = 1;
                    foreach (Workbook wbLocal in Core.application.Workbooks){
                        if (!wbLocal.FullName.Equals(wb.FullName)){
                            wbLocal.Windows[1].WindowState = XlWindowState.xlMinimized;
                        }
                        else{
                            wbLocal.Windows[1].WindowState = XlWindowState.xlMaximized;
                            originalWorkbookPosition = windowIndex;
                        }
                        windowIndex++;
                    }
                    Workbook wbtest = Core.application.Workbooks[originalWorkbookPosition];
                    oldWs.Activate();
                    // oldWs is activated before the side-by-side call and again after it. The
                    // windows are arranged, their positions are reset, and they are arranged a
                    // second time.
                    Boolean tr = Core.application.Windows.CompareSideBySideWith(tempWb.FullName);
                    object tu = Core.application.Windows.Arrange(3);
                    oldWs.Activate();
                    Core.application.Windows.ResetPositionsSideBySide();
                    object yt = Core.application.Windows.Arrange(3);

                    // trick to force reload the pane containing the excel comparison
                    if (Core.is2007){
                        if ((Addin.myUserControl != null) && (Addin.ctp != null))
                            if (Addin.ctp.Visible)
                                Addin.ctp.Visible = false;
                    }
                }
            }
            catch (Exception) {
                // On any failure the temporary workbook, if it was created, is closed without
                // saving and without a prompt: Saved is set and DisplayAlerts is turned off just
                // for the close, then restored to its previous value. The user sees a modal diff
                // error; the exception is neither logged nor rethrown.
                if (tempWb != null){
                    Boolean previousExcelAlert = Core.application.DisplayAlerts;
                    Core.application.DisplayAlerts = false;
                    tempWb.Saved = true;
                    tempWb.Close(false, false);
                    Core.application.DisplayAlerts = previousExcelAlert;
                }

                CustomMessageBox belleroErrorReportForm = new CustomMessageBox(Strings.DIFF_ERROR, Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                belleroErrorReportForm.ShowDialog();
                belleroErrorReportForm.Dispose();
            }
            finally{
                // Runs on every exit path. The progress bar is closed only if it was opened, while
                // the cursor and animations are restored each time because they were changed
                // before the first possible return.
                if (applicationCursorSetleft) ProgressBarHandler.CloseProgressBar();
                Core.application.Cursor = XlMousePointer.xlDefault;
                Core.EnableAllExcelAnimations();
            }
            
        }

        /// <summary>
        /// Rebuilds the whole sync tree while holding BELLEROObj.BELLEROObjListLocker. It records
        /// expanded and marked nodes by position, asks the server for each object's last event,
        /// clears the tree, and re-adds workbook, object and version nodes with status icons before
        /// restoring the marks. After the lock is released it prunes stale nodes, expands the
        /// active workbook and re-expands the saved object nodes.
        /// </summary>
        public void populateSyncTreeView(Boolean expandActiveWorkbook) {
            try {
                Logger.Info("Repopulating tree view...");
                // Each entry stores positions, not names: workbook index, object index, version
                // index (or -1 for an expanded object without a marked version), and whether the
                // object node was expanded. They are re-applied by index after the rebuild, which
                // relies on the rebuilt tree listing workbooks and objects in the same order.
                var selectedNodes = new List<SelectedVersioning>();
                lock (BELLEROObj.BELLEROObjListLocker) {
                    RibbonCommands.RefreshHighlights();

                    //Save the selected nodes on versioning tree view to restore after repopulating the tree.
                    for (Int32 i = 0; i < belleroTaskPane.syncTreeView.Nodes.Count; i++) {
                        TreeNode nodeWorkbook = belleroTaskPane.syncTreeView.Nodes[i];
                        for (Int32 j = 0; j < nodeWorkbook.Nodes.Count; j++) {
                            TreeNode nodeViewSheet = nodeWorkbook.Nodes[j];
                            Boolean isExpanded = false;
                            try {
                                isExpanded = nodeViewSheet.IsExpanded;
                            }
                            catch (Exception e) {
                                Logger.Error("Exception on IsExpanded >> ", e);
                            }
                            if (isExpanded) {
                                var svx = new SelectedVersioning(i, j, -1, isExpanded);
                                selectedNodes.Add(svx);
                            }
                            for (Int32 k = 0; k < nodeViewSheet.Nodes.Count; k++) {
                                // The break means only the first clock_red version of an object is
                                // recorded. If that marked version is the last child, every object
                                // with that localId leaves versioning mode, and automatic ones get
                                // a sheet refresh through BackgroundSync.RefreshSheet.
                                if (nodeViewSheet.Nodes[k].ImageKey == Resources.clock_red) {
                                    if (k != (nodeViewSheet.Nodes.Count - 1)) {
                                        var sel = new SelectedVersioning(i, j, k, isExpanded);
                                        selectedNodes.Add(sel);
                                        break; //Not the latest version = add only once
                                    }
                                    else { //Restore normal color, in case server stopped while downloading a version
                                        foreach (BELLEROObj ssssi in BELLEROObj.GetObjListInternal()) {
                                            if (ssssi.localId == nodeViewSheet.Name) {
                                                ssssi.isVersioning = false;
                                                if (ssssi.isAutomatic) {
                                                    BackgroundSync.RefreshSheet(ssssi, false, false, true);
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    var listOfBELLEROObjects = BELLEROObj.GetObjListInternal();

                    // With no objects, the tree is emptied and the ribbon flag is reset to
                    // Update.Nothing, invalidating the ribbon only when the flag changes. The
                    // return leaves the whole method, so the pruning, re-expansion and
                    // reassignment of belleroTaskPane below do not run.
                    if (listOfBELLEROObjects.Count == 0) {
                        belleroTaskPane.syncTreeView.Nodes.Clear();
                        if (Addin.update_available != (int)Update.Nothing) 
                        {
                            Addin.update_available = (int)Update.Nothing;
                            Addin.InvalidateRibbon();
                        }
                        return; 
                    }

                    var list = new LinkedList<History>();

                    // One history request per object, except sync folders. A coedit object with
                    // coedit data is requested by its sharing id and server instead of its own.
                    // Each request carries C.config.id, 0 and the object's sequence number.
                    foreach (var viewx in listOfBELLEROObjects) {
                        if (viewx.type != ObjType.SYNC_FOLDER) {
                            if (viewx.type == ObjType.COEDIT) {
                                if (viewx.coedit != null) {
                                    list.AddLast(new History(viewx.coedit.sharing_id, viewx.coedit.sharing_viewserver, C.config.id, 0, viewx.sequenceNumber));
                                    continue;
                                }
                            }
                            if (viewx.type != ObjType.SYNC_VIEW_MANAGE)
                                list.AddLast(new History(viewx.id, viewx.view_server, C.config.id, 0, viewx.sequenceNumber));
                            else {
                                var nodeTmp = list.AddLast(new History(viewx.id, viewx.view_server, C.config.id, 0, viewx.sequenceNumber));
                            }
                        }
                    }

                    var listLogs = new LinkedList<History>();
                    // The history call is skipped when there is nothing to request, and a failing
                    // call is only logged. In both cases listLogs stays empty, so every object
                    // added below gets the error icon from the presence check.
                    if (list.Count > 0) {
                        try {
                            listLogs = API.GetHistory(list);
                        }
                        catch (Exception lg){
                            Logger.Error("Exception on serverLog on populateSyncTreeView >> " + lg.Message, lg);
                        }
                    }

                    // The old nodes are removed only after the server round trip. The positions
                    // captured earlier are what restore marks and expansion afterwards.
                    belleroTaskPane.syncTreeView.Nodes.Clear();

                    foreach (var viewx in listOfBELLEROObjects) {
                        if (viewx.type != ObjType.SYNC_FOLDER) {
                            // Objects the user may only execute are skipped unless their state is
                            // CLOSED or FINISHED.
                            if (viewx.getPermission() == ViewPermissionType.EXECUTE && viewx.state != ViewState.CLOSED && viewx.state != ViewState.FINISHED) {
                                continue;
                            }

                            // Workbook nodes are keyed and labeled by the workbook Name, so
                            // objects from books with the same Name share one node. wx is released
                            // at the end of each iteration.
                            Workbook wx = (Workbook)viewx.ws.Parent;
                            String parentName = wx.Name;
                            Boolean workbookNodePresenceChecker = false;
                            if (!belleroTaskPane.syncTreeView.Nodes.ContainsKey(parentName)) {
                                TreeNode key = belleroTaskPane.syncTreeView.Nodes.Add(parentName, parentName);
                            }

                            TreeNode parent = belleroTaskPane.syncTreeView.Nodes[belleroTaskPane.syncTreeView.Nodes.IndexOfKey(parentName)];
                            TreeNode child = null;
                            String rangeAddress = null;
                            // The range text for tooltips is the FULL_SHEET string when rows and
                            // cols are both -1 or the type is FULL_SHEET. It is the CHART string
                            // when both are 0 or the type is CHART, and otherwise the A1 address
                            // without dollar signs, such as B2:D5. If GetRange returns null,
                            // rangeAddress stays null and adds nothing to the tooltip.
                            if (
                                (viewx.rows == -1 && viewx.cols == -1) ||                 //FULL Sheet Represtations
                                (viewx.partialType == PartialType.FULL_SHEET))
                                rangeAddress = Strings.FULL_SHEET;
                            else if (
                                (viewx.rows == 0 && viewx.cols == 0) ||                   //Chart Represtations
                                (viewx.partialType == PartialType.CHART))
                                rangeAddress = Strings.CHART;
                            else {
                                Range r = viewx.GetRange();
                                if (r != null) {
                                    rangeAddress = r.Address(false, false, XlReferenceStyle.xlA1);
                                    r.Dispose();
                                }
                            }

                            // Version children are built only when the object node is new; a
                            // second object with the same localId in the same workbook reuses the
                            // node and adds no versions. Each version node uses
                            // timestamp.ToString() as key and text. The version matching the
                            // object's loaded versionInfo gets clock_red, and so does the workbook
                            // node unless it already shows error.
                            if (!parent.Nodes.ContainsKey(viewx.localId)) {
                                child = parent.Nodes.Add(viewx.localId, viewx.description);

                                ClientPullListResponse currentView = API.pullList(viewx, false);
                                if (currentView != null && currentView.versionsInfo != null) {
                                    //Repopulate all the versioning tree
                                    foreach (VersionInfo viewVersion in currentView.versionsInfo) {
                                        String timestampString = viewVersion.timestamp.ToString();

                                        TreeNode childNodeVersion = child.Nodes.Add(timestampString, timestampString);

                                        if (viewx.versionInfo != null && viewVersion.sequenceNumber == viewx.versionInfo.sequenceNumber) { //Latest log
                                            childNodeVersion.ImageKey = Resources.clock_red;
                                            childNodeVersion.SelectedImageKey = Resources.clock_red;
                                            if (childNodeVersion.Parent.Parent.ImageKey != Resources.error) {
                                                childNodeVersion.Parent.Parent.ImageKey = Resources.clock_red;
                                                childNodeVersion.Parent.Parent.SelectedImageKey = Resources.clock_red;
                                            }
                                        }
                                        else {
                                            childNodeVersion.ImageKey = Resources.clock;
                                            childNodeVersion.SelectedImageKey = Resources.clock;
                                        }
                                    }
                                }
                            }
                            else {
                                child = parent.Nodes[parent.Nodes.IndexOfKey(viewx.localId)];
                            }

                            // The first log entry that matches the object decides the icon and
                            // tooltip; the break stops the search there. A match is by id and
                            // server, or, for a coedit object, by sharing id and server.
                            foreach (var log in listLogs) {
                                if (log.view_id == viewx.id && log.viewServer == viewx.view_server ||
                                    (viewx.type == ObjType.COEDIT && viewx.coedit != null && log.view_id == viewx.coedit.sharing_id && log.viewServer == viewx.coedit.sharing_viewserver)) {
                                    workbookNodePresenceChecker = true;

                                    //Set date on node
                                    DateTime dt = new DateTime();
                                    // eventTime is taken as milliseconds since the Unix epoch in
                                    // UTC. It is rounded to whole seconds and shown in local time:
                                    // 90400 gives 90.4, which rounds to 90 seconds after the
                                    // epoch. A value of 0 or less leaves lastUpdate unchanged and
                                    // uses the not-compiled tooltip.
                                    if (log.eventTime > 0){
                                        dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
                                        dt = dt.AddSeconds(Math.Round(Convert.ToDouble(log.eventTime) / 1000)).ToLocalTime();
                                        //Set date on object
                                        viewx.lastUpdate = dt;
                                        //Set tooltip with update by time and module
                                        String format = "yyyy-MM-dd HH:mm:ss";
                                        String partialDateString = dt.ToString(format);
                                        // The tooltip holds the last-update text and time, then on
                                        // a new line the sheet name and the range text, for
                                        // example Module "Sheet1" at range B2:D5.
                                        child.ToolTipText = Strings.HISTORY_TASKPANE_LAST_UPDATE + ": " + partialDateString + "\nModule \"" + viewx.ws.Name + "\"" + " at range " + rangeAddress + ".";
                                    }
                                    else
                                        child.ToolTipText = Strings.HISTORY_TASKPANE_FORM_NOT_COMPILED_YET + "!\nModule \"" + viewx.ws.Name + "\"" + " at range " + rangeAddress + ".";

                                    //Check view/form specific configurents
                                    if (viewx.type == ObjType.SYNC_VIEW_MANAGE) { //Managed View will not autosync
                                        child.ImageKey = Resources.export_excel;
                                        child.SelectedImageKey = Resources.export_excel;
                                    }
                                    else if (viewx.isAutomatic) { //The SyncObject must have both Object Type SYNC_VIEW and isAutomatic
                                                                  //If it is not syncing or checking for changes
                                        if (!Addin.sbc_status && !Addin.notify_status) {
                                            child.ImageKey = Resources.error;
                                            child.SelectedImageKey = Resources.error;
                                        }
                                        else {
                                            // Both sides are compared in local time. dt is
                                            // meaningful only when eventTime is positive, which
                                            // the test checks first, since otherwise dt is the
                                            // default DateTime.
                                            if (log.eventTime > 0 && dt > viewx.lastRefresh.ToLocalTime()) { //If there are changes that are not shown locally                                                                                                 
                                                child.ImageKey = Resources.update;
                                                child.SelectedImageKey = Resources.update;
                                            }
                                            else {
                                                if (log.eventTime > 0)
                                                { //OK
                                                    child.ImageKey = Resources.tick;
                                                    child.SelectedImageKey = Resources.tick;
                                                }
                                                else {
                                                    child.ImageKey = Resources.error;
                                                    child.SelectedImageKey = Resources.error;
                                                }
                                            }
                                        }
                                    }
                                    else {
                                        //Syncronizing
                                        if (viewx.isVersioning) {
                                            child.ImageKey = Resources.clock_red;
                                            child.SelectedImageKey = Resources.clock_red;
                                        }
                                        else {
                                            if (log.eventTime > 0 && dt > viewx.lastRefresh.ToLocalTime()) { //If there are changes that are not shown locally                                                                                                 
                                                child.ImageKey = Resources.update;
                                                child.SelectedImageKey = Resources.update;
                                            }
                                            else {
                                                if (log.eventTime > 0 && dt <= viewx.lastRefresh.ToLocalTime()) { //OK
                                                    child.ImageKey = Resources.tick;
                                                    child.SelectedImageKey = Resources.tick;
                                                }
                                                else {
                                                    child.ImageKey = Resources.error;
                                                    child.SelectedImageKey = Resources.error;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                            }

                            // No matching log, which includes a failed or skipped history call,
                            // gives the error icon and the last-update error tooltip.
                            if (!workbookNodePresenceChecker) {
                                child.ImageKey = Resources.error;
                                child.SelectedImageKey = Resources.error;
                                child.ToolTipText = Strings.HISTORY_TASKPANE_LAST_UPDATE_ERROR + "!\nModule \"" + viewx.ws.Name + "\"" + " at range " + rangeAddress + ".";
                            }

                            if (wx != null)
                                wx.Dispose();
                        }
                    }

                    //Restore the previous selected nodes on versioning tree view
                    foreach (SelectedVersioning metadata in selectedNodes) {
                        int workbook = metadata.workbook;
                        int levelChild = metadata.levelChild;
                        int selected = metadata.selected;

                        // Only entries with a version index re-mark icons: the workbook node
                        // (unless it shows error), the object node and the version node at the
                        // saved positions. Entries with -1 are handled after the lock, by
                        // expansion.
                        if (selected > -1) {
                            if (belleroTaskPane.syncTreeView.Nodes[workbook].ImageKey != Resources.error) {
                                belleroTaskPane.syncTreeView.Nodes[workbook].ImageKey = Resources.clock_red;
                                belleroTaskPane.syncTreeView.Nodes[workbook].SelectedImageKey = Resources.clock_red;
                            }
                            belleroTaskPane.syncTreeView.Nodes[workbook].Nodes[levelChild].ImageKey = Resources.clock_red;
                            belleroTaskPane.syncTreeView.Nodes[workbook].Nodes[levelChild].SelectedImageKey = Resources.clock_red;
                            belleroTaskPane.syncTreeView.Nodes[workbook].Nodes[levelChild].Nodes[selected].ImageKey = Resources.clock_red;
                            belleroTaskPane.syncTreeView.Nodes[workbook].Nodes[levelChild].Nodes[selected].SelectedImageKey = Resources.clock_red;
                        }
                    }
                }

                // Runs after the lock is released. cleanSyncTreeView takes BELLEROObjListLocker
                // itself.
                belleroTaskPane.cleanSyncTreeView();
                // expandWorkbookNode collapses every workbook node first, which is why the saved
                // object nodes are re-expanded after it rather than before. The active workbook is
                // released once it has been used.
                Workbook activeWb = Core.application.ActiveWorkbook;

                expandWorkbookNode(activeWb);

                if (activeWb != null) activeWb.Dispose();

                //Restore the previous isExpanded nodes on versioning tree view
                foreach (SelectedVersioning metadata in selectedNodes) {
                    int workbook = metadata.workbook;
                    int levelChild = metadata.levelChild;
                    Boolean isExpanded = false;
                    try { isExpanded = metadata.isExpanded; }
                    catch (Exception e) { Logger.Error("Exception on IsExpanded >> ", e); }

                    if (isExpanded)
                        belleroTaskPane.syncTreeView.Nodes[workbook].Nodes[levelChild].Expand();
                }

                // Makes the instance that ran the rebuild the shared pane. When this is called
                // through Addin.myUserControl after a pane is recreated, the new control takes
                // over the shared role here.
                belleroTaskPane = this;

                Logger.Info("Tree view repopulated!");
            }
            catch (Exception ex){
                Logger.Error("Exception on populateSyncTreeView() >> ", ex);
                // The original exception is logged here and replaced by a LanlerioException
                // carrying a localized message. Callers do not see the original type.
                throw new LanlerioException(Strings.ERROR_TASKPANE_REFRESH);
            }

        }

        /// <summary>
        /// With a workbook, removes that workbook's node and everything under it. Without one,
        /// removes the object's highlight and its node, then drops the workbook node when it has no
        /// descendants left or otherwise recomputes the workbook icon from its children. The ribbon
        /// flag is refreshed in both cases unless something throws first.
        /// </summary>
        public void removeNode(Workbook wb, BELLEROObj obj){
            try {
                if (wb != null) { //Remove the current workbook from the synctree
                    var indexWorkbookNode = belleroTaskPane.syncTreeView.Nodes.IndexOfKey(wb.Name);
                    if (indexWorkbookNode >= 0){
                        TreeNode parent = null;
                        parent = belleroTaskPane.syncTreeView.Nodes[indexWorkbookNode];
                        if (parent != null)
                            belleroTaskPane.syncTreeView.Nodes.Remove(parent);
                    }
                }
                else if (obj != null){ //Remove the current object from the current workbook
                    RibbonCommands.RemoveHighlight(obj.localId);

                    //Update nodes on syncTreeView
                    var indexWorkbookNode = belleroTaskPane.syncTreeView.Nodes.IndexOfKey(((Workbook)obj.ws.Parent).Name);
                    TreeNode parent = indexWorkbookNode >= 0 ? belleroTaskPane.syncTreeView.Nodes[indexWorkbookNode] : null;
                    if(parent != null){
                        // The string indexer returns null for a missing key, so an object without
                        // a node changes nothing in the tree.
                        TreeNode child = parent.Nodes[obj.localId];
                        if (child != null) {
                                parent.Nodes.RemoveByKey(child.Name);
                                if (parent.GetNodeCount(true) == 0)
                                    belleroTaskPane.syncTreeView.Nodes.Remove(parent);
                                else {
                                    // Workbook icon from its children: tick by default, error if
                                    // any child has error, otherwise update if any child has
                                    // update, and a later child cannot replace error. Unlike
                                    // cleanSyncTreeView, clock_red children are ignored here.
                                    // Example: children tick, update and error give error; tick
                                    // and update give update.
                                    parent.ImageKey = Resources.tick;
                                    parent.SelectedImageKey = Resources.tick;
                                    foreach (TreeNode node in parent.Nodes) {
                                        if (node.ImageKey == Resources.error) {
                                            parent.ImageKey = Resources.error;
                                            parent.SelectedImageKey = Resources.error;
                                        }
                                        else if (node.ImageKey == Resources.update) {
                                            if (parent.ImageKey != Resources.error) {
                                                parent.ImageKey = Resources.update;
                                                parent.SelectedImageKey = Resources.update;
                                            }
                                        }
                                    }
                                }
                        }
                    }
                }

                belleroTaskPane.updateRibbonHistory();
            }
            catch (Exception ex){
                Logger.Error("Exception on removeNode() >> " + ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sets the icon of one object node, creating the workbook and object nodes if they are
        /// missing, then recomputes the workbook icon and the ribbon flag. Any failure is logged
        /// and answered with a full populateSyncTreeView, so an exception leaves this method only
        /// if the rebuild itself throws.
        /// </summary>
        public void UpdateIcon(BELLEROObj obj, String icon, Boolean expand) {
            try {
                Workbook wb = null;
                if (obj.ws != null) {
                    wb = (Workbook)obj.ws.Parent;
                }
                else if (obj.wsChart != null) { 
                    wb = (Workbook)obj.wsChart.Parent;
                }

                // The workbook name is read before the proxy is disposed. If the object has
                // neither a worksheet nor a chart sheet, wb is null, this line throws, and the
                // catch falls back to a full rebuild.
                string WorkbookName = wb.Name;

                if (wb != null) wb.Dispose();


                if (!belleroTaskPane.syncTreeView.Nodes.ContainsKey(WorkbookName))
                {
                    TreeNode key = belleroTaskPane.syncTreeView.Nodes.Add(WorkbookName, WorkbookName);
                }

                TreeNode parent = belleroTaskPane.syncTreeView.Nodes[belleroTaskPane.syncTreeView.Nodes.IndexOfKey(WorkbookName)];
                if (!parent.Nodes.ContainsKey(obj.localId))
                {
                    TreeNode childNode = parent.Nodes.Add(obj.localId, obj.description);
                }
                TreeNode child = parent.Nodes[parent.Nodes.IndexOfKey(obj.localId)];

                child.ImageKey = icon;
                child.SelectedImageKey = icon;
                // The export_excel icon also sets a not-compiled tooltip with the range text.
                // Objects that are not full sheets take the address from GetRange in A1 form
                // without dollar signs.
                if (icon.Equals(Resources.export_excel)) {
                    String rangeAddress = null;
                    if (
                        (obj.rows == -1 && obj.cols == -1) || //FULL Sheet Represtations
                        (obj.partialType == PartialType.FULL_SHEET))
                        rangeAddress = Strings.FULL_SHEET;
                    else {
                        Range r = obj.GetRange();
                        rangeAddress = r.Address(false, false, XlReferenceStyle.xlA1);
                        r.Dispose();
                    }

                    child.ToolTipText = Strings.HISTORY_TASKPANE_FORM_NOT_COMPILED_YET + "!\nModule \"" + obj.ws.Name + "\"" + " at range " + rangeAddress + ".";
                }

                // Managed views keep export_excel whatever icon was passed in, and their workbook
                // icon is left unchanged. For other objects the workbook icon is recomputed with
                // the same error-over-update rule as in removeNode.
                if (obj.type == ObjType.SYNC_VIEW_MANAGE) { //Managed View Can Not be autoSync
                    child.ImageKey = Resources.export_excel;
                    child.SelectedImageKey = Resources.export_excel;
                }
                else {
                    parent.ImageKey = Resources.tick;
                    parent.SelectedImageKey = Resources.tick;
                    foreach (TreeNode node in parent.Nodes) {
                        if (node.ImageKey == Resources.error) {
                            parent.ImageKey = Resources.error;
                            parent.SelectedImageKey = Resources.error;
                        }
                        else if (node.ImageKey == Resources.update) {
                            if (parent.ImageKey != Resources.error) {
                                parent.ImageKey = Resources.update;
                                parent.SelectedImageKey = Resources.update;
                            }
                        }
                    }
                }

                // Invalidate followed by Refresh repaints the tree at once instead of waiting for
                // the next paint message.
                belleroTaskPane.syncTreeView.Invalidate();
                belleroTaskPane.syncTreeView.Refresh();

                // With expand set, the object's workbook is expanded and all others collapsed. A
                // new workbook reference is taken because the first one was disposed above.
                if (expand){
                    Workbook activeWb = null;
                    if (obj.ws != null) {
                        activeWb = (Workbook)obj.ws.Parent;
                    } else if (obj.wsChart != null) {
                        activeWb = (Workbook)obj.wsChart.Parent;
                    }

                    expandWorkbookNode(activeWb);

                    if (activeWb != null) activeWb.Dispose();
                }

                belleroTaskPane.updateRibbonHistory();
            }
            catch (Exception ex){
                Logger.Error("Exception on UpdateIcon()! Will repopulate the WorkbookTreeView...", ex);

                populateSyncTreeView(expand);
            }
        }

        /// <summary>
        /// Collapses every workbook node, then expands the one whose key equals the book's Name. A
        /// workbook without a node leaves the tree fully collapsed, and a null workbook throws on
        /// wb.Name; that exception is logged and rethrown.
        /// </summary>
        public void expandWorkbookNode(Workbook wb){
            try {
                foreach (TreeNode treenode in belleroTaskPane.syncTreeView.Nodes) {
                    treenode.Collapse();
                }
                if (belleroTaskPane.syncTreeView.Nodes.ContainsKey(wb.Name)) {
                    belleroTaskPane.syncTreeView.Nodes[belleroTaskPane.syncTreeView.Nodes.IndexOfKey(wb.Name)].Expand();
                }
            }
            catch (Exception ex) {
                Logger.Error("Exception on expandWorkbookNode() >> ", ex);
                throw ex;
            }
        }

        public void updateRibbonHistory(){
            try {
                // 0 means nothing pending, 1 an update and 2 an error, the values of
                // Update. For example, workbook icons update and tick give 1, and update and
                // error give 2. The ribbon is invalidated only when the value changes.
                int status = 0;
                // Only workbook-level nodes are read, since their icons are recomputed from their
                // children elsewhere. The scan stops at the first error because 2 is the highest
                // value.
                foreach (TreeNode childNode in belleroTaskPane.syncTreeView.Nodes) {
                    if (childNode.ImageKey == Resources.error) {
                        status = 2;
                        break;
                    }
                    else if (childNode.ImageKey == Resources.update)
                        if (status == 0)
                            status = 1;
                }

                // The ribbon is invalidated only when the value changes, not on every call.
                if (Addin.update_available != status) {
                    Addin.update_available = status;
                    Addin.InvalidateRibbon();
                }
            }
            catch (Exception ex){
                Logger.Error("Exception on updateRibbonHistory() >> ", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads a pulled version into the object's sheet in a fixed order. For full sheets it
        /// first unprotects the sheet and collects the existing tables. It then applies the
        /// template while collecting colors and the style flag, syncs table metadata when present,
        /// and writes the data. Full sheets get their tables restored, and finally the collected
        /// colors are applied on the dispatcher thread and the sheet is protected again.
        /// oldUnlockedRanges stays null for other partial types.
        /// </summary>
        public void updateDataAndStyle(BELLEROObj obj, PullResponse view, List<String> optionalFileName, Boolean propagation = true, Boolean firstImport = false, Boolean lockAnimation = true){
            Dictionary<string, Table> oldUnlockedRanges = null;
            var textColors = new List<NamedReference>();
            var cellColors = new List<NamedReference>();

            var isStyleEnabled = true;

            if (obj.partialType == PartialType.FULL_SHEET) {
                BackgroundSync.UnprotectSheetOnDispatcher(obj);
                oldUnlockedRanges = new Dictionary<string, Table>();
                BackgroundSync.CollectFullSheetTables(obj, oldUnlockedRanges);
            }

            //BEGIN TO READ CSV FILE
            String templatePath = null;
            String tableMetadataPath = null;

            // Files are classified by substring: a path containing "api" is the template, and one
            // containing "metadata" is the table metadata file. A path can match both, and when
            // several match, the last one wins.
            foreach (String innerText in optionalFileName){
                if (innerText.Contains("api")){
                    templatePath = innerText;
                }
                if (innerText.Contains("metadata")){
                    tableMetadataPath = innerText;
                }
            }

            // textColors, cellColors and isStyleEnabled are filled here through ref, and this
            // method uses them only at the end, after the data and tables are written.
            BackgroundSync.ProcessSheetUpdate(obj, templatePath, oldUnlockedRanges, ref textColors, ref cellColors, ref isStyleEnabled, true, firstImport, true); // updating the XLS

            //Needs to process a HTML file to load nonexported metadata
            if (tableMetadataPath != null){
                BackgroundSync.SyncTables(obj, oldUnlockedRanges, tableMetadataPath);
            }

            BackgroundSync.PullSheetData(obj, view, false, oldUnlockedRanges, propagation, lockAnimation); // updating the XLS

            if (obj.partialType == PartialType.FULL_SHEET) {
                BackgroundSync.RestoreTables(obj, oldUnlockedRanges, view, propagation);
            }

            BackgroundSync.ApplyOnDispatcherThread(obj, textColors, cellColors, isStyleEnabled, lockAnimation);
            BackgroundSync.ProtectSheetOnDispatcher(obj);
        }

        /// <summary>
        /// Prunes the tree against the object list under BELLEROObj.BELLEROObjListLocker in three
        /// passes. The first drops workbook nodes whose name matches no object's workbook. The
        /// second drops object nodes whose localId has no object in that same workbook, then any
        /// workbooks left empty. The third recomputes workbook icons, and the method ends by
        /// updating the ribbon flag. Nodes are gathered first and removed after each scan, so no
        /// collection changes while it is enumerated.
        /// </summary>
        public void cleanSyncTreeView() {
            List<BELLEROObj> list = null;
            try{
                lock (BELLEROObj.BELLEROObjListLocker) {
                    list = BELLEROObj.GetObjListInternal();
                    //Search Workbook w/o Object
                    List<TreeNode> workbooksToRemove = new List<TreeNode>();
                    foreach (TreeNode workbook in belleroTaskPane.syncTreeView.Nodes) {
                        Boolean valueInactive = false;
                        foreach (BELLEROObj viewx in list) {
                            Workbook wx = (Workbook)viewx.ws.Parent;
                            //Workbook active are still considered
                            if (workbook.Name.Equals(wx.Name)){
                                valueInactive = true;
                                if (wx != null) wx.Dispose();
                                break;
                            } else {
                                if (wx != null) wx.Dispose();
                            }
                        }

                        if (!valueInactive)
                            workbooksToRemove.Add(workbook);
                    }

                    foreach (TreeNode workbookToRemove in workbooksToRemove){
                        belleroTaskPane.syncTreeView.Nodes.Remove(workbookToRemove);
                    }

                    //Search View w/o Object
                    List<TreeNode> workbooksToRemove2 = new List<TreeNode>();
                    foreach (TreeNode workbook in belleroTaskPane.syncTreeView.Nodes) {
                        List<TreeNode> viewsToRemove = new List<TreeNode>();
                        foreach (TreeNode treeView in workbook.Nodes) {
                            Boolean valueInactive = false;
                            foreach (BELLEROObj viewx in list) {
                                Workbook wx = (Workbook)viewx.ws.Parent;
                                if (viewx.localId.Equals(treeView.Name)){
                                    if (workbook.Name.Equals(wx.Name)) {
                                        valueInactive = true;
                                        if (wx != null) wx.Dispose();
                                        break;
                                    }
                                }
                                if (wx != null) wx.Dispose();
                            }
                            if (!valueInactive)
                                viewsToRemove.Add(treeView);
                        }

                        foreach (TreeNode viewToRemove in viewsToRemove){
                            workbook.Nodes.Remove(viewToRemove);
                        }

                        if (workbook.Nodes.Count == 0) {
                            workbooksToRemove2.Add(workbook);
                        }
                    }

                    foreach (TreeNode workbookToRemove in workbooksToRemove2){
                        belleroTaskPane.syncTreeView.Nodes.Remove(workbookToRemove);
                    }

                    //Fix icons
                    foreach (TreeNode workbook in belleroTaskPane.syncTreeView.Nodes){
                        workbook.ImageKey = Resources.tick;
                        workbook.SelectedImageKey = Resources.tick;
                        foreach (TreeNode treeView in workbook.Nodes) {
                            if (treeView.ImageKey == Resources.error) {
                                workbook.ImageKey = Resources.error;
                                workbook.SelectedImageKey = Resources.error;
                            }
                            else if (treeView.ImageKey == Resources.clock_red) {
                                if (workbook.ImageKey != Resources.error) {
                                    workbook.ImageKey = Resources.clock_red;
                                    workbook.SelectedImageKey = Resources.clock_red;
                                }
                            }
                            else if (treeView.ImageKey == Resources.update) {
                                if (workbook.ImageKey != Resources.error && workbook.ImageKey != Resources.clock_red) {
                                    workbook.ImageKey = Resources.update;
                                    workbook.SelectedImageKey = Resources.update;
                                }
                            }
                        }
                    }

                    //Update main menu update flag 
                    belleroTaskPane.updateRibbonHistory();
                }
                return;
            }
            catch (Exception ex) {
                Logger.Error("Exception on cleanSyncTreeView() >> " + ex.Message, ex);
                throw ex;
            }
        }

        private void syncTreeView_Paint(object sender, PaintEventArgs e){
        }

        private void tableLayoutPanel1_Paint(object sender, PaintEventArgs e){
        }

        private void syncTreeView_Click(object sender, EventArgs e){
        }

        /// <summary>
        /// Loads a version into the object's sheet and updates the version icons. It returns -1
        /// before loading anything when the range export check fails, the object node cannot be
        /// found, or the version or its node is missing, and returns 0 otherwise. A node carrying
        /// the latest-version marker leaves versioning mode and rebuilds the tree; any other node
        /// enters versioning mode and stores the version in versionInfo.
        /// </summary>
        private int compareToCurrentView(BELLEROObj belleroObject, long sequenceNumber, TreeNode viewNode = null) {
            if (BackgroundSync.ValidateRangeExport(belleroObject, belleroObject.GetRange(), belleroObject.getPermission() == ViewPermissionType.WRITE, 0) == -1)
                return -1;

            // Without a node from the caller, the object node is looked up in the shared tree by
            // workbook name and localId.
            if (viewNode == null) {
                String workbookName = ((Workbook)belleroObject.ws.Parent).Name;
                viewNode = belleroTaskPane.syncTreeView.Nodes[workbookName].Nodes[belleroObject.localId];
            }
            if (viewNode == null)
                return -1;

            ClientPullListResponse result = API.pullList(belleroObject, false);
            VersionInfo selectedVersion = null;
            TreeNode versionNode = null;
            // Example: with the server at sequence 12, a request for -1 or 12 takes the last
            // version and the last child node. A request for 9 searches the version list for
            // sequence 9 and the node keyed by its timestamp string.
            if (sequenceNumber == -1 || sequenceNumber == result.seqNum) {
                selectedVersion = result.versionsInfo.ElementAt(result.versionsInfo.Count - 1);
                versionNode = viewNode.Nodes[viewNode.Nodes.Count - 1];
            }
            else {
                selectedVersion = result.versionsInfo.Find(versionInfo => versionInfo.sequenceNumber == sequenceNumber);
                if (selectedVersion != null)
                    versionNode = viewNode.Nodes[selectedVersion.timestamp.ToString()];
            }
            if (selectedVersion == null || versionNode == null)
                return -1;

            // Every version node of this object is reset to clock before the chosen one is
            // re-marked, so at most one of its versions shows clock_red.
            foreach (TreeNode node in viewNode.Nodes) {
                node.ImageKey = Resources.clock;
                node.SelectedImageKey = Resources.clock;
            }

            // The branch depends on the node Name containing the localized latest-version marker.
            // Of the methods here, only syncTreeView_BeforeExpand and
            // syncTreeView_updateTimestamps add that marker to node names.
            if (!versionNode.Name.Contains(Strings.VERSIONING_LATEST_VERSION)) {
                belleroObject.isVersioning = true;
                if (viewNode.Parent.ImageKey != Resources.error) {
                    viewNode.Parent.ImageKey = Resources.clock_red;
                    viewNode.Parent.SelectedImageKey = Resources.clock_red;
                }
                viewNode.ImageKey = Resources.clock_red;
                viewNode.SelectedImageKey = Resources.clock_red;
                versionNode.ImageKey = Resources.clock_red;
                versionNode.SelectedImageKey = Resources.clock_red;
                belleroObject.versionInfo = selectedVersion;

                String urlCSV = selectedVersion.csvPath;
                List<String> optionalFiles = new List<String>();
                if (selectedVersion.templatePath != null)
                    optionalFiles.Add(selectedVersion.templatePath);
                if (selectedVersion.tableMetadataPath != null)
                    optionalFiles.Add(selectedVersion.tableMetadataPath);
                PullResponse view = new PullResponse(result.id, result.viewServer, urlCSV, optionalFiles, result.seqNum);

                updateDataAndStyle(belleroObject, view, optionalFiles, false, false, true);
            }
            else {
                String urlCSV = selectedVersion.csvPath;
                List<String> optionalFiles = new List<String>();
                if (selectedVersion.templatePath != null)
                    optionalFiles.Add(selectedVersion.templatePath);
                if (selectedVersion.tableMetadataPath != null)
                    optionalFiles.Add(selectedVersion.tableMetadataPath);
                PullResponse view = new PullResponse(result.id, result.viewServer, urlCSV, optionalFiles, result.seqNum);

                updateDataAndStyle(belleroObject, view, optionalFiles, false, false, true);
                // After returning to the latest version, the flags are cleared and the tree is
                // rebuilt, so all icons are recomputed from the server's history.
                belleroObject.isVersioning = false;
                belleroObject.versionInfo = null;
                // The callers in this class already hold BELLEROObjListLocker here. C# lock is
                // re-entrant on the same thread, so the lock taken again inside
                // populateSyncTreeView does not block.
                Addin.myUserControl.populateSyncTreeView(true);
            }

            return 0;
        }

        /// <summary>
        /// Double-clicking an object node selects its range in Excel; if the object is browsing an
        /// older version, it is first switched back to the latest one. The progress bar is closed
        /// in finally on every path, and errors are only logged.
        /// </summary>
        private void syncTreeView_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e) {
            Boolean progressBarShown = false;
            try {
                if (e.Node != null) {
                    if (e.Node.Level == 1) {
                        progressBarShown = true;
                        ProgressBarHandler.DisplayProgressBar(Strings.PROGRESSBAR_WAIT, Strings.PROGRESSBAR_HISTORY);
                        lock (BELLEROObj.BELLEROObjListLocker) {
                            foreach (BELLEROObj viewx in BELLEROObj.GetObjListInternal()) {
                                if (viewx.localId == e.Node.Name) {
                                    if (viewx.isVersioning) {
                                        compareToCurrentView(viewx, -1, e.Node);
                                    }
                                    // ActivateObjectRange runs after any switch back to the latest
                                    // version, so the range it selects already holds that
                                    // version's data.
                                    RibbonCommands.ActivateObjectRange(viewx);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error("Exception on syncTreeView_NodeMouseDoubleClick() >> ", ex);
            }
            finally {
                if (progressBarShown)
                    ProgressBarHandler.CloseProgressBar();
            }
        }

        /// <summary>
        /// Collapsing an object node that is not browsing a version reloads its sheet: automatic
        /// objects get the last version, and others get the version at currentSeqNumIndex. The
        /// whole object list is scanned, so every object sharing that localId is reloaded. Errors
        /// are logged, and the collapse goes ahead.
        /// </summary>
        private void syncTreeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e) {
            try {
                if (e.Node != null) {
                    if (e.Node.Level == 1) {
                        lock (BELLEROObj.BELLEROObjListLocker) {
                            List<BELLEROObj> list = BELLEROObj.GetObjListInternal();
                            foreach (BELLEROObj viewx in list) {
                                if (viewx.localId == e.Node.Name) {
                                    if (!viewx.isVersioning) {
                                        ClientPullListResponse result = API.pullList(viewx, false);

                                        if (viewx.isAutomatic) { //Auto - Go to Latest
                                            VersionInfo vi = result.versionsInfo.ElementAt(result.versionsInfo.Count - 1);
                                            String urlCSV = vi.csvPath;
                                            List<String> optionalFiles = new List<String>();
                                            if (vi.templatePath != null)
                                                optionalFiles.Add(vi.templatePath);
                                            if (vi.tableMetadataPath != null)
                                                optionalFiles.Add(vi.tableMetadataPath);
                                            PullResponse view = new PullResponse(result.id, result.viewServer, urlCSV, optionalFiles, result.seqNum);

                                            updateDataAndStyle(viewx, view, optionalFiles, false, false, true);
                                        }
                                        else { //Sync - Go to currentSeqNum
                                            VersionInfo vi = result.versionsInfo.ElementAt((int)result.currentSeqNumIndex);
                                            String urlCSV = vi.csvPath;
                                            List<String> optionalFiles = new List<String>();
                                            if (vi.templatePath != null)
                                                optionalFiles.Add(vi.templatePath);
                                            if (vi.tableMetadataPath != null)
                                                optionalFiles.Add(vi.tableMetadataPath);
                                            PullResponse view = new PullResponse(result.id, result.viewServer, urlCSV, optionalFiles, result.seqNum);

                                            updateDataAndStyle(viewx, view, optionalFiles, false, false, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error("Exception on syncTreeView_BeforeCollapse() >> ", ex);
            }
        }

        /// <summary>
        /// Rebuilds, in place, the version children of the expanded node for one object, keeping
        /// the marked version by position and selecting it. AfterSelect is detached while this runs
        /// and re-attached in finally, so assigning SelectedNode does not load a version. Collapsed
        /// nodes are left as they are.
        /// </summary>
        public void syncTreeView_updateTimestamps(BELLEROObj bellero_object) {
            try {
                belleroTaskPane.syncTreeView.AfterSelect -= new System.Windows.Forms.TreeViewEventHandler(belleroTaskPane.syncTreeView_AfterSelect);

                lock (BELLEROObj.BELLEROObjListLocker) {
                    for (int i = 0; i < belleroTaskPane.syncTreeView.Nodes.Count; i++) {
                        TreeNode nodeWorkbook = belleroTaskPane.syncTreeView.Nodes[i];
                        for (int j = 0; j < nodeWorkbook.Nodes.Count; j++) {
                            TreeNode nodeViewSheet = nodeWorkbook.Nodes[j];

                            if (nodeViewSheet.Name == bellero_object.localId) {

                                Boolean isExpanded = false;
                                try {
                                    isExpanded = nodeViewSheet.IsExpanded;
                                }
                                catch (Exception e) {
                                    Logger.Error("Exception on IsExpanded >> ", e);
                                }

                                if (isExpanded) {
                                    ClientPullListResponse result = API.pullList(bellero_object, false);

                                    int last = -1;
                                    //Ghost - Store lastest version - rebuilt tree can lost track os selected version
                                    int lastest = nodeViewSheet.Nodes.Count;
                                    for (int hp = 0; hp < lastest; hp++) {
                                        if (nodeViewSheet.Nodes[0].SelectedImageKey == Resources.clock_red)
                                            last = hp;
                                        nodeViewSheet.Nodes.RemoveAt(0);
                                    }

                                    int indexVersion = 0;
                                    lastest = result.versionsInfo.Count;
                                    foreach (VersionInfo viewVersion in result.versionsInfo) {
                                        long versionSeqNumber = viewVersion.sequenceNumber;
                                        // For objects that are not automatic, versions newer than
                                        // the object's sequence number are not listed. Because the
                                        // loop stops at the first such version, the list is
                                        // treated as ascending by sequence.
                                        if (bellero_object.sequenceNumber < versionSeqNumber && !bellero_object.isAutomatic) //Hide future udpates - not visible for current sheet
                                            break;
                                        String timestampString = viewVersion.timestamp.ToString();

                                        TreeNode childNodeVersion = null;
                                        // The latest marker goes on the last version for automatic
                                        // objects and on the version at currentSeqNumIndex for
                                        // others. The marker becomes part of the node key, which
                                        // compareToCurrentView and syncTreeView_AfterSelect check
                                        // with Contains.
                                        if ((indexVersion == lastest - 1 && bellero_object.isAutomatic) ||
                                                (!bellero_object.isAutomatic && indexVersion == result.currentSeqNumIndex)) {
                                             childNodeVersion = nodeViewSheet.Nodes.Add(timestampString + " (" + Strings.VERSIONING_LATEST_VERSION + ")", timestampString + " (" + Strings.VERSIONING_LATEST_VERSION + ")");
                                        }
                                        else {
                                             childNodeVersion = nodeViewSheet.Nodes.Add(timestampString, timestampString);
                                        }

                                        //Ghost - Set lastest version as updating - rebuilt tree can lost track os selected version
                                        if (indexVersion == last) { //Latest log
                                            if (nodeViewSheet.Parent.ImageKey != Resources.error) {
                                                nodeViewSheet.Parent.ImageKey = Resources.clock_red;
                                                nodeViewSheet.Parent.SelectedImageKey = Resources.clock_red;
                                            }
                                            nodeViewSheet.ImageKey = Resources.clock_red;
                                            nodeViewSheet.SelectedImageKey = Resources.clock_red;
                                            childNodeVersion.ImageKey = Resources.clock_red;
                                            childNodeVersion.SelectedImageKey = Resources.clock_red;
                                            belleroTaskPane.syncTreeView.SelectedNode = childNodeVersion;
                                        }
                                        else {
                                            childNodeVersion.ImageKey = Resources.clock;
                                            childNodeVersion.SelectedImageKey = Resources.clock;
                                        }


                                        if (viewVersion.sender != null)
                                            if (viewVersion.sender != "")
                                                childNodeVersion.ToolTipText = viewVersion.sender;

                                        // Versions that are not decrypted are grayed out, and
                                        // their tooltip gets the not-available text appended on a
                                        // new line after any sender. syncTreeView_BeforeSelect
                                        // refuses to select gray nodes.
                                        if (!(viewVersion.decryptedVersion)) {
                                            childNodeVersion.ForeColor = SystemColors.GrayText;
                                            if (childNodeVersion.ToolTipText != "")
                                                 childNodeVersion.ToolTipText = childNodeVersion.ToolTipText + "\n";
                                            childNodeVersion.ToolTipText = childNodeVersion.ToolTipText + Strings.HISTORY_TASKPANE_VERSION_NOT_AVAILABLE;
                                        }

                                        indexVersion++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error("Exception on syncTreeView_updateTimestamps() >> ", ex);
            }
            finally {
                belleroTaskPane.syncTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(belleroTaskPane.syncTreeView_AfterSelect);
            }
        }

        /// <summary>
        /// Expanding an object node rebuilds its version children from a fresh server list, using
        /// the same rules as syncTreeView_updateTimestamps but without selecting a node.
        /// </summary>
        private void syncTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
            try {
                // A double click on an object node would also toggle its expansion.
                // syncTreeView_MouseDown has already set isdoubleclick by then, so that expansion
                // is cancelled and syncTreeView_NodeMouseDoubleClick handles the double click.
                if (isdoubleclick){
                    if (e.Action == TreeViewAction.Expand){
                        if (e.Node.Level == 1) {
                            e.Cancel = true;
                            return;
                        }
                    }
                }

                 if (e.Node != null) {
                     if (e.Node.Level == 1) {
                         lock (BELLEROObj.BELLEROObjListLocker) {
                             List<BELLEROObj> list = BELLEROObj.GetObjListInternal();
                             foreach (BELLEROObj viewx in list) {
                                 if (viewx.localId == e.Node.Name){
                                     if (viewx.partialType == PartialType.CHART && viewx.getPermission() == ViewPermissionType.WRITE) {
                                         e.Cancel = true;
                                         return;//CHART Versioning not supported, yet
                                     }
                                     ClientPullListResponse result = API.pullList(viewx, false);

                                     int last = -1;
                                     //Ghost - Store lastest version - rebuilt tree can lost track os selected version
                                     int lastest = e.Node.Nodes.Count;
                                     for (int hp = 0; hp < lastest; hp++) {
                                         if (e.Node.Nodes[0].SelectedImageKey == Resources.clock_red)
                                             last = hp;
                                         e.Node.Nodes.RemoveAt(0);
                                     }

                                     int indexVersion = 0;
                                     lastest = result.versionsInfo.Count;
                                     foreach (VersionInfo viewVersion in result.versionsInfo){
                                         long versionSeqNumber = viewVersion.sequenceNumber;
                                         if (viewx.sequenceNumber < versionSeqNumber && !viewx.isAutomatic) //Hide future udpates - not visible for current sheet
                                             break;
                                         String timestampString = viewVersion.timestamp.ToString();

                                        TreeNode childNodeVersion = null;
                                        if ((indexVersion == lastest - 1 && viewx.isAutomatic) ||
                                                (!viewx.isAutomatic && indexVersion == result.currentSeqNumIndex)) {
                                            childNodeVersion = e.Node.Nodes.Add(timestampString + " (" + Strings.VERSIONING_LATEST_VERSION + ")", timestampString + " (" + Strings.VERSIONING_LATEST_VERSION + ")");
                                        }
                                        else {
                                            childNodeVersion = e.Node.Nodes.Add(timestampString, timestampString);
                                        }

                                         //Color tree element
                                         //Ghost - Set lastest version as updating - rebuilt tree can lost track os selected version
                                         if (indexVersion == last){ //Latest log
                                             if (e.Node.Parent.ImageKey != Resources.error) {
                                                 e.Node.Parent.ImageKey = Resources.clock_red;
                                                 e.Node.Parent.SelectedImageKey = Resources.clock_red;
                                             }
                                             e.Node.ImageKey = Resources.clock_red;
                                             e.Node.SelectedImageKey = Resources.clock_red;
                                             childNodeVersion.ImageKey = Resources.clock_red;
                                             childNodeVersion.SelectedImageKey = Resources.clock_red;
                                         }
                                         else{
                                                childNodeVersion.ImageKey = Resources.clock;
                                                childNodeVersion.SelectedImageKey = Resources.clock;
                                         }

                                         if (viewVersion.sender != null)
                                             if (viewVersion.sender != "")
                                                 childNodeVersion.ToolTipText = viewVersion.sender;

                                         if (!(viewVersion.decryptedVersion)){
                                             childNodeVersion.ForeColor = SystemColors.GrayText;
                                             if (childNodeVersion.ToolTipText != "")
                                                 childNodeVersion.ToolTipText = childNodeVersion.ToolTipText + "\n";
                                             childNodeVersion.ToolTipText = childNodeVersion.ToolTipText + Strings.HISTORY_TASKPANE_VERSION_NOT_AVAILABLE;
                                         }

                                         indexVersion++;
                                     }
                                 }
                             }
                         }
                     }
                 }
            }
            catch (Exception ex){
                Logger.Error("Exception on syncTreeView_BeforeExpand() >> ", ex);
            }
        }

        /// <summary>
        /// Gray text marks a version that is not decrypted, so such nodes cannot be selected and
        /// AfterSelect does not try to load them.
        /// </summary>
        private void syncTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e){
            if (e.Node.ForeColor == SystemColors.GrayText) {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Selecting a version node loads it through compareToCurrentView. A node with the latest
        /// marker returns the object to its latest version; any other node is matched to a server
        /// version whose timestamp string its name contains. If no version matches, the return
        /// still runs the finally block that closes the progress bar.
        /// </summary>
        private void syncTreeView_AfterSelect(object sender, TreeViewEventArgs e) {
            Boolean progressBarShown = false;
            try {
                if (e.Node != null){
                    if (e.Node.Level == 2){
                        progressBarShown = true;
                        ProgressBarHandler.DisplayProgressBar(Strings.PROGRESSBAR_WAIT, Strings.PROGRESSBAR_HISTORY);
                        lock (BELLEROObj.BELLEROObjListLocker){
                            //Load Server Object
                            var listOfBELLEROObjects = BELLEROObj.GetObjListInternal();
                            foreach (var belleroObject in listOfBELLEROObjects){
                                if (belleroObject.localId == e.Node.Parent.Name){
                                    if (e.Node.Name.Contains(Strings.VERSIONING_LATEST_VERSION)){ // Latest version must autosync
                                        int response = compareToCurrentView(belleroObject, -1, e.Node.Parent);
                                    }
                                    else {
                                        Predicate<VersionInfo> predicate = versionInfo => e.Node.Name.Contains(versionInfo.timestamp.ToString());
                                        VersionInfo selectedVersionInfo = API.pullList(belleroObject, false).versionsInfo.Find(predicate);
                                        if (selectedVersionInfo == null) return;
                                        compareToCurrentView(belleroObject, selectedVersionInfo.sequenceNumber, e.Node.Parent);
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error("Exception on syncTreeView_AfterSelect() >> ", ex);
            }
            finally {
                if (progressBarShown)
                    ProgressBarHandler.CloseProgressBar();
            }
        }

        /// <summary>
        /// Replaces the custom task pane. The old one is deleted and disposed while its visibility
        /// is remembered, with Addin.Visible2013 as the fallback if that fails. The new pane is
        /// docked right at a fixed width of 300 and shown only if the old one was visible. If
        /// creating it constructs a new BELLEROTaskPane, that constructor points
        /// Addin.myUserControl at the new control, and the closing populateSyncTreeView makes it
        /// the shared pane too.
        /// </summary>
        public void reCreateBELLEROTaskpane() {
            var activeState = false;
            try {
                try{
                    if (Addin.ctp != null){
                        activeState = Addin.ctp.Visible;
                        Addin.ctp.Delete();
                        Addin.ctp.Dispose();
                        Addin.ctp = null;
                    }
                }
	            catch{
                    activeState = Addin.Visible2013;
                }

                Addin.ctp = Addin._ctpFactory.CreateCTP(BELLEROTaskPane.ProgId_TaskPane, Strings.SPREADSHEETSPACE);

                if (activeState){
                    Addin.ctp.DockPosition = NetOffice.OfficeApi.Enums.MsoCTPDockPosition.msoCTPDockPositionRight;
                    Addin.ctp.DockPositionRestrict = NetOffice.OfficeApi.Enums.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                    Addin.ctp.Width = 300;
                    Addin.ctp.Visible = activeState;
                }

                Addin.myUserControl.populateSyncTreeView(true);
            }
            catch (Exception ex) {
                Logger.Error("Exception on reCreateBELLEROTaskpane() >> " + ex.Message, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true only when the workbook node exists, an object node whose key equals the
        /// second argument exists under it, and both icon keys of that node equal the expected one.
        /// The argument is compared with node keys, which are localId values here. Any lookup
        /// failure, such as an empty Find result, returns false. Unlike the other methods, it reads
        /// this instance's tree.
        /// </summary>
        public Boolean checkTreeViewNodeStatus(Workbook wb, String description, String ExceptedImage) {
            try {
                if (wb != null) {
                    var nodes = syncTreeView.Nodes.Find(wb.Name, false)[0].Nodes.Find(description, false);
                    if (nodes[0].ImageKey == ExceptedImage && nodes[0].SelectedImageKey == ExceptedImage)
                        return true;
                }
            }
            catch {
                return false;

            }
            return false;
        }

        private void syncTreeView_MouseDown(object sender, MouseEventArgs e) {
            // e.Clicks counts the presses in one click sequence, so the flag is true on the second
            // press of a double click and false on any single press.
            if (e.Clicks > 1) {
                isdoubleclick = true;
                return;
            }
            isdoubleclick = false;
        }

        /// <summary>
        /// Sends a REFRESH_VIEWS request over PipeBridge with a JSON array of views, one per
        /// distinct id plus view_server string. Each view carries its metadata and, for coedit
        /// objects, the sharing id and server. The tree is rebuilt right after sending; with no
        /// objects, nothing is sent. Errors are only logged.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) {
            try {
                Dictionary<string, View> views = new Dictionary<string, View>();
                List<BELLEROObj> list = BELLEROObj.GetObjListInternal();
                if (list.Count > 0) {
                    foreach (BELLEROObj belleroObject in list) {
                        if (!views.ContainsKey(belleroObject.id + belleroObject.view_server)) {
                            Metadata metadata;
                            if (belleroObject.coedit == null)
                                metadata = new Metadata(belleroObject.is_table, belleroObject.has_headers, belleroObject.rows, belleroObject.cols, belleroObject.type, belleroObject.is_form, belleroObject.unlockedRow, belleroObject.unlockedColumn, belleroObject.unlockedRows, belleroObject.unlockedCols, null, null, belleroObject.exportFormula);
                            else
                                metadata = new Metadata(belleroObject.is_table, belleroObject.has_headers, belleroObject.rows, belleroObject.cols, belleroObject.type, belleroObject.is_form, belleroObject.unlockedRow, belleroObject.unlockedColumn, belleroObject.unlockedRows, belleroObject.unlockedCols, belleroObject.coedit.sharing_id, belleroObject.coedit.sharing_viewserver, belleroObject.exportFormula);
                            View view = new View(belleroObject.id, belleroObject.view_server, metadata);
                            views.Add(belleroObject.id + belleroObject.view_server, view);
                        }
                    }

                    // Only the dictionary values are serialized, as a list, so each distinct id
                    // plus server key appears once in the request.
                    String json = JsonConvert.SerializeObject(views.Values.ToList());
                    PipeBridge.SendRequest(BELLEROGetType.REFRESH_VIEWS, json);
                    Addin.myUserControl.populateSyncTreeView(true);
                }
            }
            catch (Exception ex) {
                Logger.Error("Exception on button1_Click() >> ", ex);
            }
        }

        /// <summary>
        /// Right-clicking an object node offers a comparison of its versions. Right-clicking a
        /// version node offers comparison with the latest version (unless it is the last), with the
        /// first (unless it is the first), and with a chosen version. Each menu stores the clicked
        /// node so contextMenu_ItemClicked can find it.
        /// </summary>
        private void syncTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                if (e.Node.Level == 1) {
                    CustomizedContextMenuStrip viewMenu = new CustomizedContextMenuStrip(e.Node);
                    viewMenu.Items.Add(Strings.DIFF_COMPARE).Name = "compareVersions";
                    viewMenu.Show(syncTreeView, e.X, e.Y);
                    viewMenu.ItemClicked += new ToolStripItemClickedEventHandler(contextMenu_ItemClicked);
                    return;
                }
            }
            if (e.Button == MouseButtons.Right) {
                if (e.Node.Level == 2) {
                    CustomizedContextMenuStrip versionMenu = new CustomizedContextMenuStrip(e.Node);
                    if (e.Node.Parent.Nodes.Count - 1 != e.Node.Index)
                        versionMenu.Items.Add(Strings.DIFF_COMPARE_LATEST).Name = "compareLatest";
                    if (e.Node.Index != 0)
                        versionMenu.Items.Add(Strings.DIFF_COMPARE_FIRST).Name = "compareFirst";
                    versionMenu.Items.Add(Strings.DIFF_COMPARE_TO).Name = "compareTo";
                    versionMenu.Show(syncTreeView, e.X, e.Y);
                    versionMenu.ItemClicked += new ToolStripItemClickedEventHandler(contextMenu_ItemClicked);
                }
            }
        }

        private void contextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            CustomizedContextMenuStrip menu = (CustomizedContextMenuStrip)sender;
            TreeNode clickedNode = menu.getTreeNode();
            String itemName = e.ClickedItem.Name.ToString();

            if (itemName != "compareVersions" && itemName != "compareLatest" && itemName != "compareFirst" && itemName != "compareTo")
                return;

            //The view menu belongs to the object node, the version menus to a version node
            String objectNodeName = itemName == "compareVersions" ? clickedNode.Name : clickedNode.Parent.Name;
            BELLEROObj selectedObject = null;
            // The loop has no break, so the last object with a matching localId is the one kept.
            lock (BELLEROObj.BELLEROObjListLocker) {
                foreach (BELLEROObj belleroObject in BELLEROObj.GetObjListInternal()) {
                    if (belleroObject.localId.Equals(objectNodeName))
                        selectedObject = belleroObject;
                }
            }

            if (selectedObject == null)
                return;

            // Charts are refused for every compare option before any server call is made.
            if (selectedObject.partialType == PartialType.CHART) {
                CustomMessageBox chartErrorBox = new CustomMessageBox(Strings.DIFF_CHART_ERROR, Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                chartErrorBox.ShowDialog();
                chartErrorBox.Dispose();
                return;
            }

            if (itemName == "compareVersions") {
                CompareViewVersionsForm compareForm = new CompareViewVersionsForm(selectedObject, null);
                compareForm.Show();
            }
            else if (itemName == "compareLatest") {
                ClientPullListResponse result = API.pullList(selectedObject, false);
                // compareLatest matches a version whose timestamp string equals the node name
                // exactly, while compareFirst and compareTo accept a name that contains it.
                // compareVersion then loads the selected version into the live sheet and the
                // latest or first one into the temporary workbook.
                VersionInfo selectedVersion = result.versionsInfo.Find(versionInfo => versionInfo.timestamp.ToString().Equals(clickedNode.Name));
                VersionInfo latestVersion = result.versionsInfo[result.versionsInfo.Count - 1];
                if (selectedVersion == null || latestVersion == null)
                    return;
                Addin.myUserControl.compareVersion(selectedVersion, latestVersion, selectedObject, result);
            }
            else if (itemName == "compareFirst") {
                ClientPullListResponse result = API.pullList(selectedObject, false);
                VersionInfo selectedVersion = result.versionsInfo.Find(versionInfo => clickedNode.Name.Contains(versionInfo.timestamp.ToString()));
                VersionInfo firstVersion = result.versionsInfo[0];
                if (selectedVersion == null || firstVersion == null)
                    return;
                Addin.myUserControl.compareVersion(selectedVersion, firstVersion, selectedObject, result);
            }
            else {
                VersionInfo selectedVersion = API.pullList(selectedObject, false).versionsInfo.Find(versionInfo => clickedNode.Name.Contains(versionInfo.timestamp.ToString()));
                CompareViewVersionsForm compareForm = new CompareViewVersionsForm(selectedObject, selectedVersion);
                compareForm.Show();
            }
        }

        /// <summary>
        /// Context menu that remembers the tree node it was opened for, so the ItemClicked handler
        /// can read it. The parameterless and container constructors leave the node null until
        /// setTreeNode is called.
        /// </summary>
        public class CustomizedContextMenuStrip : ContextMenuStrip{
            private TreeNode treeNode;
            public CustomizedContextMenuStrip() {
            }

            public CustomizedContextMenuStrip(TreeNode treeNode){
                this.treeNode = treeNode;
            }

            public CustomizedContextMenuStrip(System.ComponentModel.IContainer container) : base(container){
            }

            public TreeNode getTreeNode(){
                return this.treeNode;
            }

            public void setTreeNode(TreeNode treeNode){
                this.treeNode = treeNode;
            }
        }

        /// <summary>
        /// Finds the workbook node by name and its object node by localId, marks the object node
        /// and the version at the given index with clock_red, and selects that version. Selecting
        /// raises AfterSelect, which loads that version into the sheet. The workbook icon is not
        /// changed, and the loops stop at the first match.
        /// </summary>
        public void updateSelectedNodeSyncTreeView(String selectedBookName, String selectedViewLocalId, Int32 selectedViewVersionIndex) {
            TreeView treeView = belleroTaskPane.syncTreeView;
            Boolean bookFound = false;
            for (Int32 i = 0; i < treeView.Nodes.Count && !bookFound; i++) {
                TreeNode nodeWorkbook = treeView.Nodes[i];
                if (nodeWorkbook.Name.Equals(selectedBookName)) {
                    bookFound = true;
                    Boolean viewFound = false;
                    for (Int32 j = 0; j < nodeWorkbook.Nodes.Count && !viewFound; j++) {
                        TreeNode nodeViewSheet = nodeWorkbook.Nodes[j];
                        if (nodeViewSheet.Name.Equals(selectedViewLocalId)) {
                            viewFound = true;
                            TreeNode selectedVersion = nodeViewSheet.Nodes[selectedViewVersionIndex];
                            nodeViewSheet.ImageKey = Resources.clock_red;
                            nodeViewSheet.SelectedImageKey = Resources.clock_red;
                            selectedVersion.ImageKey = Resources.clock_red;
                            selectedVersion.SelectedImageKey = Resources.clock_red;
                            treeView.SelectedNode = selectedVersion;
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) { components.Dispose(); }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays the pane out in a two-column table: the log label spans row 0 and the list view row
        /// 1, the status label sits in row 2 with button1 beside it, and the sync tree spans row 3.
        /// Sizes and positions come from the resource file. The tree's expand, collapse, select,
        /// click, double-click and mouse-down handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BELLEROTaskPane));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.belleroHistoryLogsLabel = new System.Windows.Forms.Label();
            this.belleroHistorySyncLabel = new System.Windows.Forms.Label();
            this.belleroHistoryListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.syncTreeView = new System.Windows.Forms.TreeView();
            this.button1 = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.belleroHistoryLogsLabel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.belleroHistorySyncLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.belleroHistoryListView, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.syncTreeView, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.button1, 1, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Paint += new System.Windows.Forms.PaintEventHandler(this.tableLayoutPanel1_Paint);
            // 
            // belleroHistoryLogsLabel
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.belleroHistoryLogsLabel, 2);
            resources.ApplyResources(this.belleroHistoryLogsLabel, "belleroHistoryLogsLabel");
            this.belleroHistoryLogsLabel.Name = "belleroHistoryLogsLabel";
            // 
            // belleroHistorySyncLabel
            // 
            resources.ApplyResources(this.belleroHistorySyncLabel, "belleroHistorySyncLabel");
            this.belleroHistorySyncLabel.Name = "belleroHistorySyncLabel";
            // 
            // belleroHistoryListView
            // 
            this.belleroHistoryListView.CausesValidation = false;
            this.belleroHistoryListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.tableLayoutPanel1.SetColumnSpan(this.belleroHistoryListView, 2);
            resources.ApplyResources(this.belleroHistoryListView, "belleroHistoryListView");
            this.belleroHistoryListView.FullRowSelect = true;
            this.belleroHistoryListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.belleroHistoryListView.MultiSelect = false;
            this.belleroHistoryListView.Name = "belleroHistoryListView";
            this.belleroHistoryListView.ShowGroups = false;
            this.belleroHistoryListView.ShowItemToolTips = true;
            this.belleroHistoryListView.UseCompatibleStateImageBehavior = false;
            this.belleroHistoryListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Tag = "columnHeader1";
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // syncTreeView
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.syncTreeView, 2);
            resources.ApplyResources(this.syncTreeView, "syncTreeView");
            this.syncTreeView.Name = "syncTreeView";
            this.syncTreeView.ShowNodeToolTips = true;
            this.syncTreeView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.syncTreeView_BeforeCollapse);
            this.syncTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.syncTreeView_BeforeExpand);
            this.syncTreeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.syncTreeView_BeforeSelect);
            this.syncTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.syncTreeView_AfterSelect);
            this.syncTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.syncTreeView_NodeMouseClick);
            this.syncTreeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.syncTreeView_NodeMouseDoubleClick);
            this.syncTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.syncTreeView_MouseDown);
            // 
            // button1
            // 
            this.button1.Image = ImageResources.update;
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // BELLEROTaskPane
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "BELLEROTaskPane";
            this.Load += new System.EventHandler(this.BELLEROTaskPane_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
