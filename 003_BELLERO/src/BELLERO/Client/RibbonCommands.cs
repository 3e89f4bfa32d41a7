/*
 * Carries out the add-in's interactive commands. HandleMenuAction turns ribbon ids and
 * dynamic-menu items into private jobs that create, import, push, lock, unlink, select and
 * highlight shared objects. The long jobs run through WithProgress, which shows the progress bar
 * and the wait cursor, runs a BackgroundSync call, and then calls RefreshSelectedObjects so the
 * ribbon menus follow the object list. Reads of the shared object list take
 * BELLEROObj.BELLEROObjListLocker, and most of them copy what they need before leaving the lock.
 * Two pieces of static state live here: isActive, mirrored on disk by the inactive-marker file,
 * and the highlights map of saved cell fills, which HighlightSheet fills and RemoveHighlight
 * empties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using BELLERO.Client;
using BELLERO.Client.Common;
using NetOffice.ExcelApi;
using Newtonsoft.Json;

namespace SheetExport
{
    /// <summary>
    /// What the ribbon, the dynamic menus, the right-click menu and the dialogs ask the add-in to
    /// do. HandleMenuAction maps each ribbon id to its job; every job runs on Excel's thread and
    /// reports failures to the user through Error.HandleException.
    /// </summary>
    internal static class RibbonCommands
    {
        /// <summary>
        /// Fill colour of highlighted shared ranges (light yellow, as Excel's BGR value).
        /// </summary>
        private const int HIGHLIGHT_COLOR = 0x99FFFF;
        /// <summary>
        /// Excel's xlColorIndexNone, the ColorIndex of a cell with no fill. RemoveHighlight writes
        /// it back instead of a colour, so such cells end up unfilled rather than filled white.
        /// </summary>
        private const int XL_COLOR_INDEX_NONE = -4142;

        /// <summary>
        /// Starts true. RestoreActiveState sets the real value from the marker file at start-up,
        /// and after that only SetActive changes it.
        /// </summary>
        private static bool isActive = true;

        /// <summary>
        /// Original fill of every highlighted cell, by object local id, so ClearHighlights can
        /// put it back.
        /// </summary>
        private static readonly Dictionary<string, List<HighlightedCell>> highlights = new Dictionary<string, List<HighlightedCell>>();

        /// <summary>
        /// One cell coloured by HighlightSheet: its sheet, its 1-based row and column, and the fill
        /// it had before the highlight colour was written.
        /// </summary>
        private class HighlightedCell
        {
            public Worksheet ws;
            public int row;
            public int col;
            /// <summary>
            /// Kept as object because Excel returns these properties as variants. RemoveHighlight
            /// compares ColorIndex with XL_COLOR_INDEX_NONE only when it comes back as an int.
            /// </summary>
            public object color;
            public object colorIndex;
        }

        /// <summary>
        /// Whether the add-in is switched on. Background sync and the ribbon run only while it is.
        /// </summary>
        public static bool IsActive
        {
            get { return isActive; }
        }

        /// <summary>
        /// The chart repair dialog while it is open, so chart events can write into it.
        /// </summary>
        public static RepairChartForm ActiveRepairForm { get; private set; }

        #region Switch

        /// <summary>
        /// The off state survives restarts as the file Core.inactivefile_path. Called once from
        /// Core.Init, before the background thread exists: attaches the Excel events when on and
        /// tells the ribbon.
        /// </summary>
        public static void RestoreActiveState()
        {
            // The marker file exists only while the add-in is off, so a missing file means on.
            // SetActive then writes the same state again and attaches or detaches the events to
            // match.
            SetActive(!File.Exists(Core.inactivefile_path));
        }

        /// <summary>
        /// Stores the state before acting on it. Turning on deletes the marker and attaches the
        /// Excel events. Turning off creates the marker and its folder, restores every highlighted
        /// fill and detaches the events. In both cases switchDelegate, when set, is told the new
        /// state.
        /// </summary>
        private static void SetActive(bool active)
        {
            isActive = active;
            if (active)
            {
                if (File.Exists(Core.inactivefile_path))
                {
                    File.Delete(Core.inactivefile_path);
                }
                Core.AddAllEvents();
            }
            else
            {
                // CreateDirectory does nothing when the folder already exists, so the write below
                // does not fail the first time the add-in is switched off.
                Directory.CreateDirectory(Path.GetDirectoryName(Core.inactivefile_path));
                File.WriteAllText(Core.inactivefile_path, "");
                // Restores every saved fill and sets Addin.is_highlighted to false, so switching
                // back on starts with no highlights.
                ClearHighlights();
                Core.RemoveAllEvents();
            }
            // When no delegate is set, only the flag, the marker file and the events change.
            if (Core.switchDelegate != null)
            {
                Core.switchDelegate(active);
            }
        }

        #endregion

        #region Menu actions

        /// <summary>
        /// Each case maps one or more ribbon ids to one job, and an unknown id is only logged. ws
        /// is read once, up front, and is null when a chart sheet is active, so the worksheet jobs
        /// below receive null in that case. Any exception from a job is logged with its id and
        /// shown through Error.HandleException, so none reaches the ribbon callback.
        /// </summary>
        public static void HandleMenuAction(string id)
        {
            try
            {
                Worksheet ws = Core.application.ActiveSheet as Worksheet;
                switch (id)
                {
                    case Constants.RIBBON_G_SWITCH:
                        SetActive(!isActive);
                        // isActive already holds the new state here, because SetActive flipped it
                        // on the line above.
                        if (isActive)
                        {
                            // Work that waited while the add-in was off runs now.
                            Core.TriggerBackgroundThread();
                        }
                        break;
                    case Constants.RIBBON_G_STATUS:
                    case Constants.RIBBON_MENU_STATUS:
                    case Constants.RIBBON_MS_VIEW_HISTORY:
                    case Constants.RIBBON_MS_HISTORY_TEMPLATE_STATUS:
                        ToggleHistoryPane();
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_LOGIN:
                    case Constants.RIBBON_MS_SETTINGS:
                        // The select menus are rebuilt once the dialog closes, in case the object
                        // list changed while it was open.
                        ShowDialog(new ConfigureClientForm());
                        RefreshSelectedObjects(null);
                        break;
                    case Constants.RIBBON_MS_ABOUT:
                        // The version shown is the assembly version of this add-in's own assembly.
                        ShowMessage(Strings.ABOUT + " " + MenuStrings.SPREADSHEETSPACE + Environment.NewLine +
                            Strings.VERSION + " " + typeof(RibbonCommands).Assembly.GetName().Version, SystemIcons.Information);
                        break;
                    case Constants.RIBBON_MS_PUBLISH:
                        ShowDialog(new PublishForm());
                        break;

                    // Creating shared objects from the selection.
                    case Constants.RIBBON_SNAPSHOTS_GROUP:
                    // Each create case passes the object type, the progress text and the
                    // confirmation text. The confirmation is shown only when PublishView returns 0
                    // and an object was created.
                    case Constants.RIBBON_OUTBOUND_SNAPSHOT_SPREADSHEET_SERVER:
                        CreateObject(ObjType.Sender, Strings.PROGRESSBAR_CREATING_SNAPSHOT, Strings.OK_SEND_SNAPSHOT);
                        break;
                    case Constants.RIBBON_VIEWS_GROUP:
                    case Constants.RIBBON_VIEWS_CREATE:
                    case Constants.RIBBON_MENU_EXPOSE:
                        CreateObject(ObjType.Standalone, Strings.PROGRESSBAR_CREATING_VIEW, Strings.OK_MANUAL_EXPOSE);
                        break;
                    case Constants.RIBBON_SHARINGS_GROUP:
                        CreateObject(ObjType.SHARING, Strings.PROGRESSBAR_CREATING_SHARING, Strings.OK_SHARE_SHARING);
                        break;
                    case Constants.RIBBON_CO_EDIT_GROUP:
                    case Constants.RIBBON_COEDIT_CREATE:
                        // Co-edit reuses the sharing progress and confirmation texts; only the
                        // object type differs.
                        CreateObject(ObjType.BELLEROCoedit, Strings.PROGRESSBAR_CREATING_SHARING, Strings.OK_SHARE_SHARING);
                        break;
                    case Constants.RIBBON_FORMS_GROUP:
                    case Constants.RIBBON_MENU_OUTBOUND_PF:
                    case Constants.RIBBON_OUTBOUND_PF:
                        CreateObject(ObjType.Form, Strings.PROGRESSBAR_CREATING_FORM, Strings.OK_PREPARE_FORM);
                        break;

                    // Importing objects shared with the user.
                    case Constants.RIBBON_SNAPSHOT_IMPORT:
                        // Each import case opens the list with a filter. MatchesFilter applies the
                        // filter to the page the server already returned, so a page can hold fewer
                        // rows than fetch.
                        ShowList(ObjFilter.SNAPSHOT);
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_EXPOSE:
                    case Constants.RIBBON_MS_IMPORT:
                    case Constants.RIBBON_ACTIONS:
                        ShowList(ObjFilter.CONNECTION);
                        break;
                    case Constants.RIBBON_SHARING_SPREADSHEET_IMPORT:
                        ShowList(ObjFilter.SHARING);
                        break;
                    case Constants.RIBBON_COEDIT_SPREADSHEET_IMPORT:
                    case Constants.RIBBON_COEDIT_JOIN:
                        ShowList(ObjFilter.COEDIT);
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_EXPOSE:
                    case Constants.RIBBON_FORMS_SPREADSHEET_EXPOSE_FILLOUT:
                    case Constants.RIBBON_MENU_OUTBOUND_FORMS_FILL_OUT:
                        ShowList(ObjFilter.FORM_FILLOUT);
                        break;
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT:
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_REPORT:
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_COMPOSITION:
                    case Constants.RIBBON_MENU_COMPOSE:
                        ShowList(ObjFilter.FORM_REPORT);
                        break;

                    // Managing the shared objects already in the workbooks.
                    case Constants.RIBBON_FORMS_SPREADSHEET_IMPORT_EDIT:
                    case Constants.RIBBON_EDIT2:
                    case Constants.RIBBON_EDIT3:
                    case Constants.RIBBON_OUTBOUND_FF:
                        ShowEditForm();
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT:
                        // Refreshes every object of the active workbook, not only those of ws.
                        WithProgress(Strings.PROGRESSBAR_REFRESH_WORKSHEET, delegate { BackgroundSync.RefreshWorkbook(Core.application.ActiveWorkbook); });
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_REFRESH:
                        WithProgress(Strings.PROGRESSBAR_REFRESH_WORKSHEET, delegate { BackgroundSync.RefreshWorksheetInteractive(ws); });
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_UPDATE:
                    case Constants.RIBBON_SEND_ALL:
                        // The result of SyncWorksheetChecked is not used here, unlike in the
                        // sync-all case below.
                        WithProgress(Strings.PROGRESSBAR_UPDATE_EXPOSURE, delegate { BackgroundSync.SyncWorksheetChecked(ws); });
                        break;
                    case Constants.RIBBON_SYNC_ALL:
                        WithProgress(Strings.PROGRESSBAR_UPDATE_EXPOSURE, delegate
                        {
                            // When the send returns -1 the refresh is skipped, so cells that were
                            // not sent are not replaced by the pulled ones. Any other value, 0
                            // included, goes on to the refresh.
                            if (BackgroundSync.SyncWorksheetChecked(ws) != -1)
                            {
                                BackgroundSync.RefreshWorksheetInteractive(ws);
                            }
                        });
                        break;
                    case Constants.RIBBON_SELECT3:
                    case Constants.RIBBON_RECEIVE_ALL:
                        ReceiveAll();
                        break;
                    case Constants.RIBBON_MS_HIGHLIGHTED:
                        // Addin.is_highlighted holds the toggle state: HighlightSheet sets it and
                        // ClearHighlights clears it, so each press alternates. InvalidateRibbon
                        // lets the button show the new state.
                        if (Addin.is_highlighted)
                        {
                            ClearHighlights();
                        }
                        else
                        {
                            HighlightSheet(Core.application.ActiveSheet);
                        }
                        Addin.InvalidateRibbon();
                        break;

                    // Services and help.
                    case Constants.RIBBON_MS_PLUGIN_CONSOLE:
                    case Constants.RIBBON_WEB_CONSOLE:
                    case Constants.RIBBON_MS_TSPACE:
                    case Constants.RIBBON_TSPACE:
                        API.AutoLogin(false);
                        break;
                    case Constants.RIBBON_MS_STOCK:
                        ShowDialog(new SpreadSheetStockForm());
                        break;
                    case Constants.RIBBON_HELP_TUTORIALS:
                        BackgroundSync.OpenTemplateWorkbook();
                        break;
                    case Constants.RIBBON_HELP_WEB_DOCUMENTATION:
                        // Process.Start opens the configured address with the shell's default
                        // handler for it.
                        Process.Start(Configurator.documentationPluginAddress);
                        break;
                    default:
                        Logger.Error("No action for ribbon control " + id);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Ribbon action " + id, ex);
                Error.HandleException(ex);
            }
        }

        /// <summary>
        /// Items of the dynamic menus: tag is the object's local key for the select menu and its
        /// local id for the others.
        /// </summary>
        public static void HandleMenuAction(string id, string tag)
        {
            try
            {
                BELLEROObj obj = null;
                // The tag is matched against both the local id and the local key, so one loop
                // serves every dynamic menu, and the first object that matches either way is used.
                // Only the found reference leaves the lock; the job runs after the lock is
                // released, so dialogs never hold it.
                lock (BELLEROObj.BELLEROObjListLocker)
                {
                    foreach (BELLEROObj o in BELLEROObj.GetObjListInternal())
                    {
                        if (o.localId == tag || o.GetLocalKey() == tag)
                        {
                            obj = o;
                            break;
                        }
                    }
                }
                // A tag with no matching object is only logged, and the user sees nothing.
                if (obj == null)
                {
                    Logger.Error("No shared object for menu item " + id + " " + tag);
                    return;
                }
                switch (id)
                {
                    case Constants.RIBBON_SELECT:
                        // An object whose chart needs repair opens the repair dialog instead of
                        // being selected.
                        if (obj.errorChart)
                        {
                            ShowRepairForm(obj);
                        }
                        else
                        {
                            ActivateObjectRange(obj);
                        }
                        break;
                    case Constants.RIBBON_UPDATE_TEMPLATE:
                        // The template goes with the data only on a forced push.
                        if (PushObject(obj, true) == 0)
                        {
                            ShowMessage(Strings.OK_TEMPLATE_UPDATE, SystemIcons.Information);
                        }
                        break;
                    case Constants.RIBBON_SNAPSHOT_IMPORT_MENU:
                        ReceiveObject(obj);
                        break;
                    case Constants.RIBBON_OUTBOUND_SNAPSHOT_SPREADSHEET_SERVER:
                        // A failed push returns -1 and has already told the user why, so only a
                        // success shows a message.
                        if (PushObject(obj, false) == 0)
                        {
                            ShowMessage(Strings.OK_UPDATE, SystemIcons.Information);
                        }
                        break;
                    case Constants.RIBBON_SHARING_SPREADSHEET_IMPORT_MANUAL:
                        // manual is true because the user asked for the lock, so a refusal is
                        // shown to them.
                        LockCoedit(obj, true);
                        break;
                    case Constants.RIBBON_VIEWS_SPREADSHEET_IMPORT_MANUAL:
                        CustomMessageBox box = new CustomMessageBox(Strings.DELETE_CONFIRM, Strings.MSGBOX_TITLE, MessageBoxButtons.YesNo, SystemIcons.Question.ToBitmap());
                        box.ShowDialog();
                        box.Dispose();
                        // Only Yes unlinks. No, or closing the box, leaves the object as it is.
                        if (box.dialog == DialogResult.Yes)
                        {
                            DeleteObject(obj);
                        }
                        break;
                    default:
                        Logger.Error("No action for menu item " + id);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Menu action " + id, ex);
                Error.HandleException(ex);
            }
        }

        /// <summary>
        /// Shows the form modally and centred, then disposes it once it closes. Nothing is read
        /// from the form afterwards.
        /// </summary>
        private static void ShowDialog(Form form)
        {
            form.StartPosition = FormStartPosition.CenterScreen;
            form.ShowDialog();
            form.Dispose();
        }

        /// <summary>
        /// A modal message with the add-in's title and a single OK button. The icon is turned into
        /// a bitmap for CustomMessageBox.
        /// </summary>
        private static void ShowMessage(string text, Icon icon)
        {
            CustomMessageBox box = new CustomMessageBox(text, Strings.MSGBOX_TITLE, MessageBoxButtons.OK, icon.ToBitmap());
            box.ShowDialog();
            box.Dispose();
        }

        /// <summary>
        /// Runs a job under the progress bar with Excel's wait cursor, and refreshes the menus and
        /// the task pane afterwards.
        /// </summary>
        private static void WithProgress(string message, Action job)
        {
            ProgressBarHandler.DisplayProgressBar(Strings.PROGRESSBAR_WAIT, message);
            Core.application.Cursor = NetOffice.ExcelApi.Enums.XlMousePointer.xlWait;
            // The bar is opened before the cursor changes and closed after the cursor is reset,
            // inside finally, so a job that throws never leaves either one behind. The exception
            // still reaches the caller.
            try
            {
                job();
            }
            finally
            {
                Core.application.Cursor = NetOffice.ExcelApi.Enums.XlMousePointer.xlDefault;
                ProgressBarHandler.CloseProgressBar();
            }
            // Runs only when the job returns normally, so after an exception the menus are not
            // rebuilt here.
            RefreshSelectedObjects(null);
        }

        /// <summary>
        /// Does nothing until the task pane exists. Showing the pane repopulates the sync tree so
        /// it opens with current data; hiding the pane leaves the tree as it is.
        /// </summary>
        private static void ToggleHistoryPane()
        {
            if (Addin.ctp == null)
            {
                return;
            }
            Addin.ctp.Visible = !Addin.ctp.Visible;
            if (Addin.ctp.Visible && Addin.myUserControl != null)
            {
                Addin.myUserControl.populateSyncTreeView(true);
            }
            Addin.InvalidateRibbon();
        }

        #endregion

        #region Creating and importing objects

        /// <summary>
        /// Shares the selection (a range, an embedded chart or the chart sheet) with the recipients
        /// the user enters, as an object of the given type.
        /// </summary>
        private static void CreateObject(ObjType type, string progressMessage, string okMessage)
        {
            ConfigureOutObjectForm form = new ConfigureOutObjectForm(type);
            form.StartPosition = FormStartPosition.CenterScreen;
            // Cancelling ends here and nothing is sent. The dialog's values are copied out before
            // the form is disposed.
            if (form.ShowDialog() != DialogResult.OK)
            {
                form.Dispose();
                return;
            }
            string recipients = form.recipient.Text;
            string description = form.description.Text;
            bool isAutomatic = form.automatic.Checked;
            form.Dispose();

            Workbook wb = Core.application.ActiveWorkbook;
            Range range = null;
            ChartObject chartObj = null;
            // The shared target is chosen in this order: the active chart sheet, else a selected
            // range, else the embedded chart that is active. At most one of chartSheet, range and
            // chartObj is set. When none is, the user gets the invalid-range error.
            Chart chartSheet = Core.application.ActiveSheet as Chart;
            if (chartSheet == null)
            {
                object selection = Core.application.Selection;
                range = selection as Range;
                if (range == null && Core.application.ActiveChart != null)
                {
                    // An active chart's Parent is a ChartObject only when the chart is embedded in
                    // a worksheet; otherwise chartObj stays null.
                    chartObj = Core.application.ActiveChart.Parent as ChartObject;
                }
            }
            if (range == null && chartObj == null && chartSheet == null)
            {
                ShowMessage(Strings.INVALID_RANGE_ERROR, SystemIcons.Error);
                return;
            }

            // The e-mail is lower-cased; a null e-mail stays null instead of throwing.
            UserObj user = new UserObj(Configurator.config.id, Configurator.config.email == null ? null : Configurator.config.email.ToLower(), Configurator.config.user_name);
            BELLEROObj created = null;
            int ret = 0;
            WithProgress(progressMessage, delegate
            {
                // The same range fills both range arguments of PublishView, and the new object
                // starts PRIVATE. An exception thrown here propagates to HandleMenuAction's catch.
                ret = BackgroundSync.PublishView(type, user, recipients, description, range, range, false, isAutomatic, out created, chartObj, chartSheet, ViewState.PRIVATE, null);
            });
            // The confirmation needs both a 0 result and an object that was actually created.
            if (ret == 0 && created != null)
            {
                ShowMessage(okMessage, SystemIcons.Information);
            }
        }

        private static void ShowList(ObjFilter filter)
        {
            ListForm form = new ListForm(filter);
            form.StartPosition = FormStartPosition.CenterScreen;
            // The first page is loaded before the dialog opens, under the progress bar. The bar is
            // closed on both paths before the modal list appears.
            ProgressBarHandler.DisplayProgressBar(Strings.PROGRESSBAR_WAIT, Strings.PROGRESSBAR_SHOW_LIST);
            try
            {
                PopulateListForm(form);
                ProgressBarHandler.CloseProgressBar();
            }
            catch (Exception ex)
            {
                // The list still opens, empty; its search asks the server again.
                ProgressBarHandler.CloseProgressBar();
                Logger.Error("PopulateListForm", ex);
                Error.HandleException(ex);
            }
            form.ShowDialog();
            form.Dispose();
            // The select menus are rebuilt after the list closes, in case the object list changed
            // meanwhile.
            RefreshSelectedObjects(null);
        }

        /// <summary>
        /// Fills one page of the list: the objects shared with the user that match the form's
        /// filter, search text and sort, from offset on, fetch at a time.
        /// </summary>
        public static void PopulateListForm(ListForm form)
        {
            BrowseSorting sorting = null;
            if (form.sortedColumn != null)
            {
                // A sort is sent only when a column is sorted, and that column's Name is passed as
                // the sort key.
                sorting = new BrowseSorting(form.sortedColumn.Name, form.sortOrder == SortOrder.Ascending ? Sorting.ASC : Sorting.DESC);
            }
            // The server does the search, the sort and the paging; offset and fetch come from the
            // form's page position.
            BrowseRequest request = new BrowseRequest(form.searchTextBox.Text, form.offset, form.fetch, sorting);
            ObjectListResponse response = API.GetObjectList(request);

            // The grid is emptied before the new page is written into it.
            form.grid.Rows.Clear();
            form.list_obj.Clear();
            foreach (BELLEROObj obj in response.belleroObjList)
            {
                // Rows the filter rejects are dropped after paging, so a page can show fewer than
                // fetch rows while the page counts below still use the server's total.
                if (!MatchesFilter(obj, form.obj_type))
                {
                    continue;
                }
                int row = form.grid.Rows.Add();
                DataGridViewRow r = form.grid.Rows[row];
                // The object itself is stored in the ID cell, and populateCellPreview reads it
                // back from there.
                r.Cells["ID"].Value = obj;
                r.Cells["selectedColumn"].Value = false;
                // creation_time is in Unix milliseconds and is shown in local time.
                r.Cells["creationDate"].Value = DateTimeOffset.FromUnixTimeMilliseconds(obj.creation_time).LocalDateTime.ToString();
                // DateTime.MinValue means the object was never updated, and shows as an empty
                // cell.
                r.Cells["modificationDate"].Value = obj.lastUpdate == DateTime.MinValue ? "" : obj.lastUpdate.ToLocalTime().ToString();
                r.Cells["type"].Value = obj.type.ToString();
                r.Cells["rows"].Value = obj.rows;
                r.Cells["cols"].Value = obj.cols;
                r.Cells["isAutomatic"].Value = obj.isAutomatic;
                // The owner is compared with the configured user by id; an object with no owner
                // counts as not shared by this user.
                r.Cells["isShared_by_me"].Value = obj.owner != null && obj.owner.id == Configurator.config.id;
                r.Cells["details"].Value = obj.description;
                r.Cells["shared_by"].Value = obj.owner == null ? "" : obj.owner.mail;
                r.Cells["is_public"].Value = obj.state == ViewState.PUBLISHED;
                r.Cells["update_rt"].Value = obj.isAutomatic;
                r.Cells["isFormObj"].Value = obj.is_form;
            }

            int total = response.totalViews;
            form.pagePreviousButton.Enabled = form.offset > 0;
            // Next stays enabled while the end of this page is below the server's total.
            form.pageNextButton.Enabled = form.offset + form.fetch < total;
            if (total == 0)
            {
                form.pageLabel.Text = Strings.NO_ITEMS;
            }
            else
            {
                // With offset 20, fetch 10 and a total of 25, the label reads 21 - 25 / 25, and
                // Next is off because 20 + 10 is not below 25.
                form.pageLabel.Text = (form.offset + 1) + " - " + Math.Min(form.offset + form.fetch, total) + " / " + total;
            }
        }

        /// <summary>
        /// A form is recognised either by type Form or by its is_form flag. SNAPSHOT leaves out
        /// forms and co-edits, CONNECTION and SHARING leave out only forms, COEDIT keeps only
        /// co-edits, and both form filters keep only forms. Any other filter keeps everything.
        /// </summary>
        private static bool MatchesFilter(BELLEROObj obj, ObjFilter filter)
        {
            switch (filter)
            {
                case ObjFilter.SNAPSHOT:
                    return obj.type != ObjType.Form && obj.type != ObjType.BELLEROCoedit && !obj.is_form;
                case ObjFilter.CONNECTION:
                case ObjFilter.SHARING:
                    return obj.type != ObjType.Form && !obj.is_form;
                case ObjFilter.COEDIT:
                    return obj.type == ObjType.BELLEROCoedit;
                case ObjFilter.FORM_FILLOUT:
                case ObjFilter.FORM_REPORT:
                    return obj.type == ObjType.Form || obj.is_form;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Shows the data of the object in the row the user moved to (e given) or of obj, in the
        /// list's preview grid.
        /// </summary>
        public static void populateCellPreview(ListForm form, DataGridViewCellEventArgs e, BELLEROObj obj, bool unauthMode)
        {
            // A given obj is used as is. Otherwise e must be set, and the ID cell of its row
            // supplies the object.
            if (obj == null)
            {
                obj = (BELLEROObj)form.grid.Rows[e.RowIndex].Cells["ID"].Value;
            }
            form.selected = false;
            // A chart object has no cells to show, so the preview is emptied and a warning
            // replaces the size label.
            if (obj.partialType == PartialType.CHART)
            {
                form.preview_Sheet1.RowCount = 0;
                form.preview_Sheet1.ColumnCount = 0;
                form.preview_label.Text = Strings.WARNING_RANGE_CONTAINS_CHART;
                return;
            }

            // Each call pulls the object again, and only the first area of the data file is read
            // from it.
            PullResponse pull = API.pull(obj, false, false);
            List<string[]> rows = ReadGrid(pull.fileName);
            int cols = 0;
            // The widest row sets the column count, because rows can differ in length.
            foreach (string[] r in rows)
            {
                cols = Math.Max(cols, r.Length);
            }
            // At most Core.rowsPreviewLimits by Core.colsPreviewLimits cells are shown. For
            // example, 500 rows x 30 columns with limits of 100 and 20 show 100 x 20, while trows,
            // tcols and the label keep 500 x 30.
            int shownRows = Math.Min(rows.Count, Core.rowsPreviewLimits);
            int shownCols = Math.Min(cols, Core.colsPreviewLimits);
            form.preview_Sheet1.RowCount = shownRows;
            form.preview_Sheet1.ColumnCount = shownCols;
            for (int i = 0; i < shownRows; i++)
            {
                // A short row stops at its own length, and the rest of that preview row stays
                // empty.
                for (int j = 0; j < shownCols && j < rows[i].Length; j++)
                {
                    form.preview_Sheet1.SetValue(i, j, rows[i][j]);
                }
            }
            // The form keeps the full size, and the selection starts as the whole range from row
            // 1, column 1.
            form.trows = rows.Count;
            form.tcols = cols;
            form.selected_first_row = 1;
            form.selected_first_col = 1;
            form.selected_rows = rows.Count;
            form.selected_cols = cols;
            form.preview_label.Text = Strings.TOTAL_RANGE + rows.Count + " x " + cols;
        }

        /// <summary>
        /// Reads a pulled data file: the cell text of the first area, as BackgroundSync writes it
        /// (0x1F between cells, 0x1E between rows, 0x1D between areas), base64-encoded.
        /// </summary>
        private static List<string[]> ReadGrid(string path)
        {
            List<string[]> rows = new List<string[]>();
            // A missing path or file gives an empty list, which the preview shows as 0 x 0.
            if (path == null || !File.Exists(path))
            {
                return rows;
            }
            string text = File.ReadAllText(path);
            try
            {
                // The content is decoded as base64 first; text that is not valid base64 is used as
                // it was read.
                text = Encoding.UTF8.GetString(Convert.FromBase64String(text));
            }
            catch (FormatException)
            {
                // Already plain text.
            }
            // Only the part before the first 0x1D is read, and any later areas are ignored.
            string area = text.Split('\x1d')[0];
            // Without this check an empty area would split into one row holding a single empty
            // cell, instead of no rows.
            if (area.Length == 0)
            {
                return rows;
            }
            // For example, a, 0x1F, b, 0x1E, c splits into two rows: [a, b] and [c].
            foreach (string row in area.Split('\x1e'))
            {
                rows.Add(row.Split('\x1f'));
            }
            return rows;
        }

        /// <summary>
        /// Pulls the object again and writes it into its cells.
        /// </summary>
        public static void ReceiveObject(BELLEROObj obj)
        {
            // Runs under WithProgress, so the select menus are rebuilt after the refresh. The
            // object's lock flag is passed along as it stands at the time of the call.
            WithProgress(Strings.PROGRESSBAR_UPDATE_IMPORT, delegate { BackgroundSync.RefreshSheet(obj, true, obj.locked); });
        }

        private static void ReceiveAll()
        {
            // The receiver objects are collected under the list lock and refreshed outside it, so
            // the lock is not held during the pulls. A refresh that throws ends the loop, and the
            // error reaches HandleMenuAction's catch.
            List<BELLEROObj> received = new List<BELLEROObj>();
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                foreach (BELLEROObj o in BELLEROObj.GetObjListInternal())
                {
                    if (o.getPermission() == ViewPermissionType.RECEIVER)
                    {
                        received.Add(o);
                    }
                }
            }
            WithProgress(Strings.PROGRESSBAR_UPDATE_IMPORT, delegate
            {
                foreach (BELLEROObj o in received)
                {
                    BackgroundSync.RefreshSheet(o, true, o.locked, false);
                }
            });
        }

        #endregion

        #region Pushing, co-edit and unlink

        /// <summary>
        /// Sends the object's current cells. Returns 0 when sent, -1 when the range could not be
        /// sent (the user has been told why).
        /// </summary>
        public static int PushObject(BELLEROObj obj, bool force)
        {
            // ret starts at -1, so a failure before SyncObject returns also gives -1. Exceptions
            // are logged and shown here instead of being rethrown, so callers see only the return
            // code.
            int ret = -1;
            try
            {
                WithProgress(Strings.PROGRESSBAR_UPDATE_EXPOSURE, delegate { ret = BackgroundSync.SyncObject(obj, force); });
            }
            catch (Exception ex)
            {
                Logger.Error("PushObject " + obj.localId, ex);
                Error.HandleException(ex);
                return -1;
            }
            return ret;
        }

        public static void PushObjectUpdate(BELLEROObj obj, bool force, bool allowVersioning)
        {
            // Unlike PushObject, shows no progress bar and catches nothing: exceptions from
            // SyncObject reach the caller, and its result is discarded.
            BackgroundSync.SyncObject(obj, force, allowVersioning);
            RefreshSelectedObjects(null);
        }

        /// <summary>
        /// Takes the editing lock of a co-edited object for this user. manual marks a lock the
        /// user asked for, which only the user gives back; otherwise the lock was taken because
        /// the user started editing. When someone else holds the lock, a manual request tells the
        /// user and obj.locked stays false.
        /// </summary>
        public static void LockCoedit(BELLEROObj obj, bool manual)
        {
            // An object without coedit data is not co-edited and is left alone.
            if (obj.coedit == null)
            {
                return;
            }
            string message;
            // The sharing is fetched outside the try, so a failure there propagates to the caller
            // instead of being treated as a refusal.
            ViewSharing sharing = API.GetViewSharing(obj);
            bool locked;
            try
            {
                locked = API.lockSharing(sharing, obj, out message);
            }
            catch (Exception ex)
            {
                // Without an answer the lock is not held: the edit that asked for it is refused.
                Logger.Error("LockCoedit " + obj.localId, ex);
                obj.locked = false;
                locked = false;
                message = ex.Message;
            }
            // Only a granted lock is saved, with manualLocked recording whether the user asked for
            // it.
            if (locked)
            {
                obj.manualLocked = manual;
                obj.Save(true);
            }
            else if (manual)
            {
                ShowMessage(message, SystemIcons.Error);
            }
        }

        /// <summary>
        /// Gives back the editing lock of a co-edited object, sending pending changes first.
        /// Interactive asks the user whether to send them; otherwise they are sent. Returns true
        /// when the lock is kept (the user cancelled or the send failed), so a workbook close is
        /// cancelled.
        /// </summary>
        public static bool ResolveCoeditConflict(BELLEROObj obj, bool interactive)
        {
            // There is nothing to give back when this user does not hold the lock or the object is
            // not co-edited, so a close goes ahead.
            if (!obj.locked || obj.coedit == null)
            {
                return false;
            }
            // Without pending changes the lock is given back at once, and no question is asked.
            if (obj.needUpdate != NeedUpdate.NONE)
            {
                bool send = true;
                if (interactive)
                {
                    CustomMessageBox box = new CustomMessageBox(Strings.UNLOCK_COEDIT_AFTER_UPDATE, Strings.MSGBOX_TITLE, MessageBoxButtons.YesNoCancel, SystemIcons.Question.ToBitmap());
                    box.ShowDialog();
                    box.Dispose();
                    if (box.dialog == DialogResult.Cancel)
                    {
                        return true;
                    }
                    // No gives the lock back without sending; only Cancel keeps it.
                    send = box.dialog == DialogResult.Yes;
                }
                // A send that returns anything other than 0 keeps both the lock and the pending
                // changes, and returns true so the close is cancelled.
                if (send && PushObject(obj, false) != 0)
                {
                    return true;
                }
            }
            // The server lock is released before the local flags are cleared and saved, so if
            // unlockSharing throws, the flags stay set.
            API.unlockSharing(API.GetViewSharing(obj));
            obj.locked = false;
            obj.manualLocked = false;
            obj.Save(true);
            return false;
        }

        /// <summary>
        /// Unlinks the object: the cells stay, the link to the server view goes. The server is
        /// told and the subscription dropped by the background thread.
        /// </summary>
        public static void DeleteObject(BELLEROObj obj)
        {
            // The cells' fill is restored first, from the highlight entry kept under this local
            // id.
            RemoveHighlight(obj.localId);
            // Two actions are queued in order, unlink and then unsubscribe. The background thread
            // carries them out after the trigger below.
            Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.UNLINK, obj));
            Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.POST_VIEW_UNSUBSCRIBE,
                JsonConvert.SerializeObject(new ClientUnsubscribeRequest(BELLEROGetType.POST_VIEW_UNSUBSCRIBE, obj.id, obj.view_server))));
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                // The object leaves the local list at once, so the menus rebuilt below no longer
                // show it, even before the server has answered.
                BELLEROObj.DeleteBELLEROObjListInternal(obj);
            }
            Core.TriggerBackgroundThreadActions();
            RefreshSelectedObjects(null);
        }

        #endregion

        #region Selection, repair and menus

        /// <summary>
        /// Shows the object: activates its sheet and selects its range, its chart or its chart
        /// sheet.
        /// </summary>
        public static void ActivateObjectRange(BELLEROObj obj)
        {
            // A chart-sheet object needs only its chart sheet activated. For the others, the
            // workbook and sheet are activated first, because Excel selects a range or a chart
            // only on the active sheet.
            if (obj.wsChart != null)
            {
                obj.wsChart.Activate();
                return;
            }
            ((Workbook)obj.ws.Parent).Activate();
            obj.ws.Activate();
            if (obj.partialType == PartialType.CHART)
            {
                // An embedded chart is selected when its ChartObject is known; otherwise the sheet
                // is only shown.
                if (obj.chartObject != null)
                {
                    obj.chartObject.Select();
                }
                return;
            }
            // When GetRange returns null, the sheet is shown and nothing is selected.
            Range range = obj.GetRange();
            if (range != null)
            {
                range.Select();
            }
        }

        private static void ShowRepairForm(BELLEROObj obj)
        {
            // selectedChartObj is set before the chart events are attached, so the handlers know
            // which object is being repaired. The form is modeless, and ActiveRepairForm goes back
            // to null when it closes, so the events stop writing into it.
            Core.selectedChartObj = obj;
            ActiveRepairForm = new RepairChartForm();
            ActiveRepairForm.FormClosed += delegate { ActiveRepairForm = null; };
            Core.AddChartEvents();
            ActiveRepairForm.Show();
        }

        /// <summary>
        /// Rebuilds what depends on the object list: the ribbon's select menus and, when the
        /// object list of a closing workbook is given, leaves that workbook's objects out.
        /// </summary>
        public static void RefreshSelectedObjects(Workbook closingWb)
        {
            List<BELLEROObj> list = new List<BELLEROObj>();
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                foreach (BELLEROObj obj in BELLEROObj.GetObjListInternal())
                {
                    // Objects of a closing workbook are matched by workbook name and left out.
                    // Objects without a worksheet are always kept.
                    if (closingWb != null && obj.ws != null && ((Workbook)obj.ws.Parent).Name == closingWb.Name)
                    {
                        continue;
                    }
                    list.Add(obj);
                }
            }
            // Without selectDelegate the list built above is not used, and the ribbon is
            // invalidated instead.
            if (Core.selectDelegate != null)
            {
                Core.selectDelegate(list);
            }
            else
            {
                Addin.InvalidateRibbon();
            }
        }

        private static void ShowEditForm()
        {
            // The grid is filled once, before the dialog opens. The menus are rebuilt after it
            // closes, because its buttons can push, refresh or unlink objects.
            EditObjectForm form = new EditObjectForm();
            form.StartPosition = FormStartPosition.CenterScreen;
            FillEditGrid(form.importDataGrid);
            form.ShowDialog();
            form.Dispose();
            RefreshSelectedObjects(null);
        }

        private static void FillEditGrid(DataGridView grid)
        {
            // The grid is filled while holding the list lock. Form rows are left out, and each row
            // keeps its object in Tag, which HandleGridCellChange reads back.
            grid.Rows.Clear();
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                foreach (BELLEROObj obj in BELLEROObj.GetObjListInternal())
                {
                    if (obj.type == ObjType.FormRow)
                    {
                        continue;
                    }
                    int row = grid.Rows.Add();
                    DataGridViewRow r = grid.Rows[row];
                    r.Tag = obj;
                    // The location reads workbook / sheet; an object with no worksheet gets an
                    // empty cell.
                    r.Cells["importDataGrid_sssimport_column_name"].Value = obj.ws == null ? "" : ((Workbook)obj.ws.Parent).Name + " / " + obj.ws.Name;
                    r.Cells["importDataGrid_sssimport_column_discription"].Value = obj.description;
                    r.Cells["importDataGrid_sssimport_column_creationDate"].Value = DateTimeOffset.FromUnixTimeMilliseconds(obj.creation_time).LocalDateTime.ToString();
                    r.Cells["importDataGrid_sssimport_column_allauto"].Value = obj.isAutomatic;
                }
            }
        }

        /// <summary>
        /// A button of the edit dialog's grid was pressed: select, refresh, force, update, unlink
        /// or delete the object of that row.
        /// </summary>
        public static void HandleGridCellChange(EditObjectForm form, int row, int column, DataGridView grid)
        {
            // Rows without an object in Tag are ignored. The action is chosen by the ending of the
            // column name, tested in this order: select, refresh (_btn_update on importDataGrid
            // only), forced push, push, then unlink. Because of that order, a _btn_update column
            // pushes on any grid other than importDataGrid.
            BELLEROObj obj = grid.Rows[row].Tag as BELLEROObj;
            if (obj == null)
            {
                return;
            }
            string name = grid.Columns[column].Name;
            if (name.EndsWith("_btn_select") || name.EndsWith("_column_select"))
            {
                ActivateObjectRange(obj);
            }
            else if (name.EndsWith("_btn_update") && grid == form.importDataGrid)
            {
                ReceiveObject(obj);
            }
            else if (name.EndsWith("_btn_force"))
            {
                PushObject(obj, true);
            }
            else if (name.EndsWith("_btn_update") || name.EndsWith("_column_update"))
            {
                PushObject(obj, false);
            }
            else if (name.EndsWith("_btn_unlink"))
            {
                DeleteObject(obj);
                // Unlinking also removes the row, so the rows after it move up by one index.
                grid.Rows.RemoveAt(row);
            }
        }

        /// <summary>
        /// Checks the publish dialog before anything is sent: a description and the accepted
        /// terms are required.
        /// </summary>
        public static bool ValidatePublishForm(PublishForm form, object sender, EventArgs e)
        {
            // Every check runs, so all errors are marked at once. A description made only of
            // whitespace counts as empty.
            bool valid = true;
            form.errorProvider.Clear();
            if (form.descriptionTextBox.Text.Trim().Length == 0)
            {
                form.errorProvider.SetError(form.descriptionTextBox, Strings.VALIDATION_DESCRIPTION);
                valid = false;
            }
            if (!form.termsConditionsCheckBox.Checked)
            {
                form.errorProvider.SetError(form.termsConditionsCheckBox, Strings.VALIDATION_TERMS_CONDITIONS);
                valid = false;
            }
            return valid;
        }

        #endregion

        #region Ranges

        public static bool IsWholeSheetRange(Range range)
        {
            // Core.rows2007 and Core.cols2007 are taken as the sheet size; a range at least that
            // large in both directions counts as the whole sheet.
            return range.Rows.Count >= Core.rows2007 && range.Columns.Count >= Core.cols2007;
        }

        /// <summary>
        /// True when the range touches a table or an autofiltered area of its sheet.
        /// </summary>
        public static bool IsInFilteredOrTable(Range range)
        {
            Worksheet ws = range.Worksheet;
            // Tables are checked first. Intersect returns null when two ranges do not overlap.
            foreach (ListObject table in ws.ListObjects)
            {
                if (Core.application.Intersect(table.Range, range) != null)
                {
                    return true;
                }
            }
            // The autofilter counts only when AutoFilterMode is on and the AutoFilter object
            // exists. The order of the && tests stops before the range of a missing filter is
            // read.
            return ws.AutoFilterMode && ws.AutoFilter != null && Core.application.Intersect(ws.AutoFilter.Range, range) != null;
        }

        #endregion

        #region Highlights

        /// <summary>
        /// Colours the ranges of the shared objects on the sheet (or on the sheet of the range)
        /// given. The previous fill of each cell is kept, so ClearHighlights restores it.
        /// </summary>
        public static void HighlightSheet(object sheetOrRange)
        {
            // Accepts a Worksheet or a Range; anything else, such as a chart sheet, is ignored.
            Worksheet ws = sheetOrRange as Worksheet;
            if (ws == null && sheetOrRange is Range)
            {
                ws = ((Range)sheetOrRange).Worksheet;
            }
            if (ws == null)
            {
                return;
            }
            List<BELLEROObj> objects;
            lock (BELLEROObj.BELLEROObjListLocker)
            {
                objects = BELLEROObj.GetWsObjListInternal(ws);
            }
            foreach (BELLEROObj obj in objects)
            {
                // Form rows, chart objects and objects already highlighted are skipped. The last
                // test stops a second call from saving the yellow fill as the original one.
                if (obj.type == ObjType.FormRow || obj.partialType == PartialType.CHART || highlights.ContainsKey(obj.localId))
                {
                    continue;
                }
                // A full-sheet object colours the sheet's used range rather than the whole sheet.
                Range range = obj.partialType == PartialType.FULL_SHEET ? ws.UsedRange : obj.GetRange();
                if (range == null)
                {
                    continue;
                }
                List<HighlightedCell> cells = new List<HighlightedCell>();
                // Cells are visited one at a time so each one keeps its own fill; a 10 x 5 range
                // saves 50 entries.
                for (int i = 0; i < range.Rows.Count; i++)
                {
                    for (int j = 0; j < range.Columns.Count; j++)
                    {
                        Range cell = (Range)ws.Cells[range.Row + i, range.Column + j];
                        // Both Color and ColorIndex are saved before the highlight is written,
                        // because RemoveHighlight needs ColorIndex to tell an unfilled cell apart.
                        cells.Add(new HighlightedCell { ws = ws, row = range.Row + i, col = range.Column + j, color = cell.Interior.Color, colorIndex = cell.Interior.ColorIndex });
                        cell.Interior.Color = HIGHLIGHT_COLOR;
                    }
                }
                highlights[obj.localId] = cells;
            }
            // The flag is set even when no object was coloured.
            Addin.is_highlighted = true;
        }

        public static void ClearHighlights()
        {
            // Loops over a copy of the keys, because RemoveHighlight removes entries from the map
            // being read.
            foreach (string localId in new List<string>(highlights.Keys))
            {
                RemoveHighlight(localId);
            }
            Addin.is_highlighted = false;
        }

        public static void RemoveHighlight(string localId)
        {
            List<HighlightedCell> cells;
            // An unknown id returns at once, so callers such as DeleteObject can call this for any
            // object.
            if (!highlights.TryGetValue(localId, out cells))
            {
                return;
            }
            // The entry is removed before the fills are restored, so a failing cell does not leave
            // it in the map to be restored again.
            highlights.Remove(localId);
            foreach (HighlightedCell c in cells)
            {
                try
                {
                    Range cell = (Range)c.ws.Cells[c.row, c.col];
                    // A cell that had no fill gets ColorIndex none back; writing its saved Color
                    // would give it a solid fill.
                    if (c.colorIndex is int && (int)c.colorIndex == XL_COLOR_INDEX_NONE)
                    {
                        cell.Interior.ColorIndex = XL_COLOR_INDEX_NONE;
                    }
                    else
                    {
                        cell.Interior.Color = c.color;
                    }
                }
                catch (Exception ex)
                {
                    // The sheet may have been closed meanwhile.
                    Logger.Error("Highlight of " + localId + " not removed", ex);
                }
            }
        }

        /// <summary>
        /// While highlights are on, shows them for the active sheet as the object list now is.
        /// </summary>
        public static void RefreshHighlights()
        {
            // Rebuilds from scratch: every saved fill is restored, on other sheets too, and only
            // the active sheet is coloured again.
            if (Addin.is_highlighted)
            {
                ClearHighlights();
                HighlightSheet(Core.application.ActiveSheet);
            }
        }

        #endregion
    }
}
