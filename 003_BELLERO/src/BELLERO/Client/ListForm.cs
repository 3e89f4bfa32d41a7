/*
 * A modal list of shared objects: the grid shows one object per row, the spreadsheet control
 * previews the highlighted one, and the chosen object or objects are imported into the active
 * Excel worksheet. Row entry and the arrow keys set do_RT_Update, and the next click or key
 * handler uses it to reload the preview through RibbonCommands.populateCellPreview and to set the
 * automatic checkbox. Ticking the selectedColumn checkbox fills list_obj. ButtonManualImport_Click
 * combines list_obj, the highlighted row and the selected_* fields set by
 * preview_SelectionChanged, fills in placement fields, logs remotely and hands each object to
 * BackgroundSync. Search, paging and header sorting change offset or the sort state, then reload
 * through RibbonCommands.PopulateListForm.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BELLERO.Client.Common;
using Newtonsoft.Json;
using static BELLERO.Client.Common.CommonUtil;
using FarPoint.Win.Spread;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using SheetExport;
using Resources = BELLERO.Client.Common.Strings;

namespace BELLERO.Client {
  /// <summary>
  /// Summary description for ListForm.
  /// </summary>
  public partial class ListForm : Form {
    /// <summary>
    /// Set when the highlighted row changes (RowEnter, Up/Down keys). The click and key handlers
    /// read it and clear it, so the preview reloads once per row change rather than on every click
    /// in the same row.
    /// </summary>
    private bool do_RT_Update = false;
    /// <summary>
    /// Objects ticked in selectedColumn. grid_CellClick allows more than one only when they are
    /// whole-sheet WORKBOOK items (rows and cols both -1). After an import it holds exactly the
    /// objects that were synchronized.
    /// </summary>
    public List<BELLEROObj> list_obj;
    /// <summary>
    /// Filter passed to the constructor; NONE when the parameterless constructor is used.
    /// </summary>
    public ObjFilter obj_type;
    /// <summary>
    /// Paging window: offset is the index of the first listed item and fetch is the page size.
    /// Previous and next move offset by fetch, e.g. offset 20 with fetch 10 becomes 10 or 30.
    /// </summary>
    public int offset;
    public int fetch;
    /// <summary>
    /// Column and direction the list is sorted by. They start as shared_by, descending, and only
    /// the isAutomatic and shared_by headers change them.
    /// </summary>
    public DataGridViewColumn sortedColumn;
    public SortOrder sortOrder;

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="ListForm"/> class.
    /// </summary>
    public ListForm() {
      this.obj_type = ObjFilter.NONE;
      // Must run before the lines below, because the buttons, label and grid columns they touch
      // are created here.
      InitializeComponent();
      list_obj = new List<BELLEROObj>();
      offset = 0;
      fetch = 10;
      // Both paging buttons stay disabled, and the label shows the no-items text, until a load
      // fills the grid.
      pagePreviousButton.Enabled = false;
      pageNextButton.Enabled = false;
      pageLabel.Text = Resources.NO_ITEMS;
      // Looks the column up by its Name, and shows the descending glyph on its header to match the
      // initial sortOrder.
      sortedColumn = grid.Columns["shared_by"];
      sortOrder = SortOrder.Descending;
      sortedColumn.HeaderCell.SortGlyphDirection = sortOrder == SortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
    }

    /// <summary>
    /// Same setup as the parameterless constructor, except that obj_type keeps the given filter.
    /// </summary>
    public ListForm(ObjFilter filter) {
      this.obj_type = filter;
      InitializeComponent();
      list_obj = new List<BELLEROObj>();
      offset = 0;
      fetch = 10;
      pagePreviousButton.Enabled = false;
      pageNextButton.Enabled = false;
      pageLabel.Text = Resources.NO_ITEMS;
      sortedColumn = grid.Columns["shared_by"];
      sortOrder = SortOrder.Descending;
      sortedColumn.HeaderCell.SortGlyphDirection = sortOrder == SortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
    }

    #endregion

    #region GridEvents

    /// <summary>
    /// Handles ticking rows for a multi-import and, after a row change, reloads the preview.
    /// Toggling a tick always keeps the cell value and list_obj in step: a rejected toggle shows
    /// MULTIPLE_IMPORT_ERROR and changes neither.
    /// </summary>
    private void grid_CellClick(Object sender, DataGridViewCellEventArgs e) {
      bool progressBar = false;
      try {
        DataGridView dgv = this.grid;
        int columnIndex = e.ColumnIndex;
        int rowIndex = e.RowIndex;
        // Checks if the selected line exists
        if (rowIndex < 0 || rowIndex >= dgv.Rows.Count) {
          return;
        }
        if (columnIndex >= 0 && columnIndex < dgv.Columns.Count) {
          String columnName = dgv.Columns[columnIndex].Name;
          if (columnName == "selectedColumn") {
            // The ID cell holds the BELLEROObj itself, and that same instance is later passed to
            // Remove.
            BELLEROObj obj = (BELLEROObj)dgv["ID", rowIndex].Value;
            if (list_obj.Count == 0) {
              // The cast assumes the cell holds a bool. A null value throws, and the catch below
              // logs it.
              if (!((bool)dgv[columnName, rowIndex].Value)) {
                dgv[columnName, rowIndex].Value = !(bool)dgv[columnName, rowIndex].Value;
                list_obj.Add(obj);
              }
              else {
                dgv[columnName, rowIndex].Value = !(bool)dgv[columnName, rowIndex].Value;
                list_obj.Remove(obj);
              }
            }
            else if (list_obj.Count == 1) {
              if (!((bool)dgv[columnName, rowIndex].Value)) {
                BELLEROObj primer = list_obj[0];
                // A second tick needs the already-ticked item to cover a whole sheet (rows and
                // cols both -1), and needs the new row to be a whole-sheet WORKBOOK. For example,
                // a ticked WORKBOOK with rows 5 and cols 3 blocks any second tick.
                if ((primer.type == ObjType.WORKBOOK && primer.type == ObjType.ENTIRE_WORKBOOK) || primer.rows != -1 || primer.cols != -1) {
                  CustomMessageBox msgBox = new CustomMessageBox(Resources.MULTIPLE_IMPORT_ERROR, Resources.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                  DialogResult result = msgBox.ShowDialog();
                  msgBox.Dispose();
                }
                else if (obj.type != ObjType.WORKBOOK || obj.rows != -1 || obj.cols != -1) {
                  CustomMessageBox msgBox = new CustomMessageBox(Resources.MULTIPLE_IMPORT_ERROR, Resources.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                  DialogResult result = msgBox.ShowDialog();
                  msgBox.Dispose();
                }
                else {
                  dgv[columnName, rowIndex].Value = !(bool)dgv[columnName, rowIndex].Value;
                  list_obj.Add(obj);
                }
              }
              else {
                dgv[columnName, rowIndex].Value = !(bool)dgv[columnName, rowIndex].Value;
                // Unticking the only ticked item leaves list_obj empty again.
                bool result = list_obj.Remove(obj);
              }
            }
            else {
              // With two or more ticked, a row can be ticked or unticked only if it is a
              // whole-sheet WORKBOOK; any other row gets the error instead.
              if (obj.type == ObjType.WORKBOOK && obj.rows == -1 && obj.cols == -1) {
                if (!((bool)dgv[columnName, rowIndex].Value)) {
                  dgv[columnName, rowIndex].Value = !(bool)dgv[columnName, rowIndex].Value;
                  list_obj.Add(obj);
                }
                else {
                  dgv[columnName, rowIndex].Value = !(bool)dgv[columnName, rowIndex].Value;
                  bool result = list_obj.Remove(obj);
                }
              }
              else {
                CustomMessageBox msgBox = new CustomMessageBox(Resources.MULTIPLE_IMPORT_ERROR, Resources.ERROR_MSG_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
                DialogResult result = msgBox.ShowDialog();
                msgBox.Dispose();
              }
            }
          }
        }
        // The preview reload runs only after a row change. TopMost is dropped so the progress
        // window is not hidden behind this form.
        if (do_RT_Update) {
          this.TopMost = false;
          progressBar = true;
          ProgressBarHandler.DisplayProgressBar(Resources.PROGRESSBAR_WAIT, Resources.PROGRESSBAR_SHOW_LIST);
          if (((BELLEROObj)dgv["ID", rowIndex].Value).type == ObjType.REAL_TIME) {
            // The handler is detached while Checked is set, so AutomaticCheckBox_CheckedChanged
            // and its dialogs do not run for this change. Removing a new delegate works because
            // delegates compare equal by target and method.
            this.AutomaticCheckBox.CheckedChanged -= new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
            this.AutomaticCheckBox.Checked = true;
            this.AutomaticCheckBox.CheckedChanged += new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
          }
          else {
            this.AutomaticCheckBox.CheckedChanged -= new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
            this.AutomaticCheckBox.Checked = false;
            this.AutomaticCheckBox.CheckedChanged += new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
          }
          dgv.Refresh();
          // The click path passes the event args and no object; the key path does the reverse. The
          // last argument is true only when the user is not authenticated and unauthenticated use
          // is enabled.
          RibbonCommands.populateCellPreview(this, e, null, (!Configurator.isAuthenticated() && Configurator.config.enableUnauthentication));
          if (this.AutomaticCheckBox.Checked) {
            CustomMessageBox msgBox = new CustomMessageBox(Resources.WARNING_ONLY_DATA_RT, Resources.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap(), false);
            DialogResult result = msgBox.ShowDialog();
            msgBox.Dispose();
          }
          // Cleared so later clicks in the same row skip the reload until the row changes again.
          do_RT_Update = false;
        }
      }
      catch (Exception ex) {
        Logger.Error("Could not manage CellClick event in ListForm - ", ex);
      }
      finally {
        // The flag records whether the progress window was opened, so finally closes it only then,
        // including after an exception.
        if (progressBar) {
          ProgressBarHandler.CloseProgressBar();
        }
      }
    }

    private void CancelButton_Click(Object sender, EventArgs e) {
      try {
        this.Close();
      }
      catch (Exception ex) {
        Logger.Error("Could not close ListForm - ", ex);
      }
    }

    /// <summary>
    /// Only marks that the row changed; the next cell click or arrow key does the reload.
    /// </summary>
    private void grid_RowEnter(Object sender, DataGridViewCellEventArgs e) {
      try {
        do_RT_Update = true;
      }
      catch (Exception ex) {
        Logger.Error("Could not manage RowEnter event - ", ex);

      }
    }

    private void preview_SelectionChangedEvent(Object sender, FarPoint.Win.Spread.SelectionChangedEventArgs e) {
    }

    private void preview_SelectionChanging(Object sender, FarPoint.Win.Spread.SelectionChangingEventArgs e) {
    }

    /// <summary>
    /// Turns the preview's zero-based CellRange into one-based start cells and counts. A count of
    /// -1 marks whole columns or whole rows selected, and trows and tcols must already hold the
    /// preview's size. For example, Row 2, Column 0, RowCount 3, ColumnCount 4 gives start row 3,
    /// start column 1, size 3 x 4. Whole column C (RowCount -1, Column 2) gives start row 1, start
    /// column 3, size trows x 1.
    /// </summary>
    private void preview_SelectionChanged(FarPoint.Win.Spread.Model.CellRange range) {
      selected = true;
      if (range.RowCount == -1 && range.ColumnCount == -1) {
        selected_first_row = 1;
        selected_first_col = 1;
        selected_rows = trows;
        selected_cols = tcols;
      }
      else if (range.RowCount == -1) {
        selected_first_row = 1;
        selected_first_col = range.Column + 1;
        selected_rows = trows;
        selected_cols = 1;
      }
      else if (range.ColumnCount == -1) {
        selected_first_row = range.Row + 1;
        selected_first_col = 1;
        selected_rows = 1;
        selected_cols = tcols;
      }
      else {
        selected_first_row = range.Row + 1;
        selected_first_col = range.Column + 1;
        selected_rows = range.RowCount;
        selected_cols = range.ColumnCount;
      }
      // Shows the size as the resource prefix followed by rows, " x ", cols, e.g. "3 x 4".
      preview_label.Text = Resources.SELECTION_SIZE + selected_rows + " x " + selected_cols;
    }

    /// <summary>
    /// Imports either the highlighted row's object or the ticked objects into the active worksheet.
    /// Excel's state is checked first, then each object's placement is set by type, then each
    /// object is synchronized. Whatever happens, finally closes the form and restores Excel's
    /// cursor and input.
    /// </summary>
    private void ButtonManualImport_Click(Object sender, EventArgs e) {
      bool progressBar = false;
      try {
        try {
          Logger.Debug("Manual import button clicked");
          // Checks if Excel is running
          try {
            // Setting Interactive blocks user input in Excel for the whole import, and throws when
            // the application object cannot be reached. The finally block sets it back to true.
            Core.application.Interactive = false;
          }
          catch {
            Logger.Debug("Object error");
            CustomMessageBox msgBox = new CustomMessageBox(Resources.INVALID_RANGE_ERROR, Resources.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap(), false);
            DialogResult result = msgBox.ShowDialog();
            msgBox.Dispose();
            // This return still runs finally, which closes the form.
            return;
          }
          // Checks if the selected line exists
          int rowIndex = this.grid.SelectedCells[0].RowIndex;
          if (rowIndex == -1) {
            return;
          }
          BELLEROObj obj = (BELLEROObj)this.grid.Rows[rowIndex].Cells["ID"].Value;
          Workbook appWorkbook = Core.application.ActiveWorkbook;
          // The checkbox state is read here, and it sets obj.isAutomatic below.
          bool is_automatic = this.AutomaticCheckBox.Checked;
          if (appWorkbook == null) {
            Logger.Error("Excel workbook received as null from NetOffice");
            // This exception and the two typed exceptions below go to the inner catch, which
            // closes the progress window and passes them to Error.HandleException.
            throw new LanlerioNullWbException();
          }
          object activeSheetobj = appWorkbook.ActiveSheet;
          if (!(activeSheetobj is Worksheet)) {
            Logger.Error("Could not cast Excel active sheet object into Worksheet");
            throw new LanlerioSheetCastException();
          }
          Worksheet worksheet = (Worksheet)activeSheetobj;
          object selectionObj = worksheet.Application.Selection;
          // A selection that is not a Range passes this check only when obj.rows is -1, i.e. for a
          // whole-sheet object that needs no anchor cell.
          if (!(selectionObj is Range) && obj.rows != -1) {
            Logger.Error("Selected Excel range object is invalid");
            throw new LanlerioInvalidRangeException();
          }
          Range selectionRange = null;
          this.TopMost = false;
          progressBar = true;
          ProgressBarHandler.DisplayProgressBar(Resources.PROGRESSBAR_WAIT, Resources.PROGRESSBAR_IMPORT);
          obj.isAutomatic = is_automatic;
          obj.ws = worksheet;
          switch (obj.type) {
            case ObjType.WORKBOOK:
              // Zero or one checked item takes the single-import path. The permission question is
              // asked about the highlighted row. The checked item, if any, takes the answer too
              // and replaces obj only afterwards.
              if (list_obj.Count <= 1) {
                // The question is asked only when the real permission is CAN_IMPORT and the object
                // is not the rows 0, cols 0 chart shape. Yes clears readOnlyMode and No sets it.
                // Cancel ends the import, and finally still closes the form. Any other result
                // leaves readOnlyMode unchanged. The choice is read from msgBox.dialog.
                if (obj.getRealPermission() == ViewPermissionType.CAN_IMPORT && (obj.rows != 0 || obj.cols != 0)) {
                  CustomMessageBox msgBox;
                  if (obj.exportFormula) {
                    msgBox = new CustomMessageBox(Resources.IMPORT_SENDER_QUESTION, Resources.MSGBOX_TITLE, MessageBoxButtons.YesNoCancel, SystemIcons.Question.ToBitmap(), false);
                  }
                  else {
                    msgBox = new CustomMessageBox(Resources.IMPORT_SENDER_QUESTION_FORMULA, Resources.MSGBOX_TITLE, MessageBoxButtons.YesNoCancel, SystemIcons.Question.ToBitmap(), false);
                  }
                  DialogResult result = msgBox.ShowDialog();
                  if (msgBox.dialog == DialogResult.Yes) {
                    obj.readOnlyMode = false;
                    if (list_obj.Count == 1) {
                      list_obj[0].readOnlyMode = false;
                    }
                  }
                  else if (msgBox.dialog == DialogResult.No) {
                    obj.readOnlyMode = true;
                    if (list_obj.Count == 1) {
                      list_obj[0].readOnlyMode = true;
                    }
                  }
                  else if (msgBox.dialog == DialogResult.Cancel) {
                    msgBox.Dispose();
                    return;
                  }
                  msgBox.Dispose();
                }
                if (list_obj.Count == 1) {
                  obj = list_obj[0];
                  obj.ws = worksheet;
                }
                // Placement by shape. With rows and cols both -1, the whole sheet goes to cell
                // (1,1) and the remote size is -1. With both positive, an interval goes to the
                // top-left cell of the current Excel selection: e.g. a selection starting at C4
                // gives firstRow 4 and firstCol 3, the remote start comes from the preview
                // selection, and the remote size comes from rows and cols. With both 0, a chart is
                // anchored at the selection. Any other combination throws INTERNAL.
                if (obj.rows == -1 && obj.cols == -1) {
                  obj.partialType = PartialType.FULL_SHEET;
                  obj.remoteCols = -1;
                  obj.remoteRows = -1;
                  obj.firstRow = 1;
                  obj.firstCol = 1;
                }
                else if (obj.rows > 0 && obj.cols > 0) {
                  obj.partialType = PartialType.INTERVAL;
                  selectionRange = (Range)worksheet.Application.Selection;
                  obj.firstRow = selectionRange.Row;
                  obj.firstCol = selectionRange.Column;
                  obj.firstRemoteRow = selected_first_row;
                  obj.firstRemoteCol = selected_first_col;
                  obj.remoteRows = obj.rows;
                  obj.remoteCols = obj.cols;
                  obj.ws = worksheet;
                }
                else if (obj.rows == 0 && obj.cols == 0) {
                  obj.partialType = PartialType.CHART;
                  selectionRange = (Range)worksheet.Application.Selection;
                  obj.firstRow = selectionRange.Row;
                  obj.firstCol = selectionRange.Column;
                  obj.ws = worksheet;
                }
                else {
                  Logger.Error("Object values are invalid");
                  throw new Exception("INTERNAL");
                }
                // After the swap above, obj may be the ticked item of another type. WORKBOOK items
                // are always logged, ENTIRE_WORKBOOK items only when authenticated, and other
                // types not at all.
                if (obj.type == ObjType.WORKBOOK) {
                  if (obj.isAutomatic) {
                    API.RemoteLoggerAPI(ServerCodeLog.IMPORT_RT, obj.id, Resources.LOG_CURRENT_SHEET);
                  }
                  else {
                    API.RemoteLoggerAPI(ServerCodeLog.IMPORT, obj.id, Resources.LOG_CURRENT_SHEET);
                  }
                }
                else if (obj.type == ObjType.ENTIRE_WORKBOOK) {
                  if (Configurator.isAuthenticated()) {
                    if (obj.isAutomatic) {
                      API.RemoteLoggerAPI(ServerCodeLog.IMPORT_RT, obj.id, Resources.LOG_CURRENT_SHEET_ONLY);
                    }
                    else {
                      API.RemoteLoggerAPI(ServerCodeLog.IMPORT, obj.id, Resources.LOG_CURRENT_SHEET_ONLY);
                    }
                  }
                }
                // The list is reset to this one object, so the sync loop below handles only it.
                this.list_obj.Clear();
                this.list_obj.Add(obj);
              }
              else {
                // Two or more ticked items: each gets whole-sheet placement and the checkbox's
                // automatic flag, and no read-only question is asked. The highlighted row is
                // imported only if it is one of the ticked items.
                foreach (BELLEROObj tmpobj in list_obj) {
                  tmpobj.partialType = PartialType.FULL_SHEET;
                  tmpobj.remoteCols = -1;
                  tmpobj.remoteRows = -1;
                  tmpobj.firstRow = 1;
                  tmpobj.firstCol = 1;
                  tmpobj.isAutomatic = is_automatic;
                  tmpobj.ws = worksheet;
                  if (tmpobj.type == ObjType.WORKBOOK) {
                    if (tmpobj.isAutomatic) {
                      API.RemoteLoggerAPI(ServerCodeLog.IMPORT_RT, tmpobj.id, Resources.LOG_CURRENT_SHEET);
                    }
                    else {
                      API.RemoteLoggerAPI(ServerCodeLog.IMPORT, tmpobj.id, Resources.LOG_CURRENT_SHEET);
                    }
                  }
                  else if (tmpobj.type == ObjType.ENTIRE_WORKBOOK && Configurator.isAuthenticated()) {
                    if (tmpobj.isAutomatic) {
                      API.RemoteLoggerAPI(ServerCodeLog.IMPORT_RT, tmpobj.id, Resources.LOG_CURRENT_SHEET_ONLY);
                    }
                    else {
                      API.RemoteLoggerAPI(ServerCodeLog.IMPORT, tmpobj.id, Resources.LOG_CURRENT_SHEET_ONLY);
                    }
                  }
                }
              }
              break;
            // REAL_TIME is forced automatic and ENTIRE_WORKBOOK_REAL_TIME is forced not automatic,
            // whatever the checkbox says. The chart shape is not accepted here and throws
            // INTERNAL. No remote log is written for these types.
            case ObjType.REAL_TIME:
            case ObjType.ENTIRE_WORKBOOK_REAL_TIME:
              if (list_obj.Count == 1) {
                obj = list_obj[0];
                obj.ws = worksheet;
              }
              if (obj.type == ObjType.REAL_TIME) {
                obj.isAutomatic = true;
              }
              else if (obj.type == ObjType.ENTIRE_WORKBOOK_REAL_TIME) {
                obj.isAutomatic = false;
              }
              if (obj.rows == -1 && obj.cols == -1) {
                obj.partialType = PartialType.FULL_SHEET;
                obj.remoteCols = -1;
                obj.remoteRows = -1;
                obj.firstRow = 1;
                obj.firstCol = 1;
              }
              else if (obj.rows > 0 && obj.cols > 0) {
                obj.partialType = PartialType.INTERVAL;
                selectionRange = (Range)worksheet.Application.Selection;
                obj.firstRow = selectionRange.Row;
                obj.firstCol = selectionRange.Column;
                obj.firstRemoteRow = selected_first_row;
                obj.firstRemoteCol = selected_first_col;
                obj.remoteRows = obj.rows;
                obj.remoteCols = obj.cols;
                obj.ws = worksheet;
              }
              else {
                Logger.Error("Object values are invalid");
                throw new Exception("INTERNAL");
              }
              this.list_obj.Clear();
              this.list_obj.Add(obj);
              break;
            case ObjType.BOOK:
              if (list_obj.Count == 1) {
                obj = list_obj[0];
                obj.ws = worksheet;
              }
              // The type is set to BOOK, which also applies to a ticked item swapped in above.
              // Only the whole-sheet and interval shapes set placement; for any other rows and
              // cols the placement fields stay as they were, and nothing is thrown.
              obj.type = ObjType.BOOK;
              if (obj.rows == -1 && obj.cols == -1) {
                obj.partialType = PartialType.FULL_SHEET;
                obj.remoteCols = -1;
                obj.remoteRows = -1;
                obj.firstRow = 1;
                obj.firstCol = 1;
              }
              else if (obj.rows > 0 && obj.cols > 0) {
                obj.partialType = PartialType.INTERVAL;
                selectionRange = (Range)worksheet.Application.Selection;
                obj.firstRow = selectionRange.Row;
                obj.firstCol = selectionRange.Column;
                obj.firstRemoteRow = selected_first_row;
                obj.firstRemoteCol = selected_first_col;
                obj.remoteRows = obj.rows;
                obj.remoteCols = obj.cols;
                obj.ws = worksheet;
              }
              // The manual-import log code depends on isAutomatic, which came from the checkbox or
              // from the ticked item.
              if (obj.isAutomatic) {
                API.RemoteLoggerAPI(ServerCodeLog.MANUAL_IMPORT_RT, obj.id, Resources.LOG_MANUAL_IMPORT);
              }
              else {
                API.RemoteLoggerAPI(ServerCodeLog.MANUAL_IMPORT, obj.id, Resources.LOG_MANUAL_IMPORT);
              }
              this.list_obj.Clear();
              this.list_obj.Add(obj);
              break;
            case ObjType.SHEET:
              if (list_obj.Count == 1) {
                obj = list_obj[0];
                obj.ws = worksheet;
              }
              // Same three placement shapes as WORKBOOK. The log always uses the non-automatic
              // IMPORT code.
              obj.type = ObjType.SHEET;
              if (obj.rows == -1 && obj.cols == -1) {
                obj.partialType = PartialType.FULL_SHEET;
                obj.remoteCols = -1;
                obj.remoteRows = -1;
                obj.firstRow = 1;
                obj.firstCol = 1;
              }
              else if (obj.rows > 0 && obj.cols > 0) {
                obj.partialType = PartialType.INTERVAL;
                selectionRange = (Range)worksheet.Application.Selection;
                obj.firstRow = selectionRange.Row;
                obj.firstCol = selectionRange.Column;
                obj.firstRemoteRow = selected_first_row;
                obj.firstRemoteCol = selected_first_col;
                obj.remoteRows = obj.rows;
                obj.remoteCols = obj.cols;
                obj.ws = worksheet;
              }
              else if (obj.rows == 0 && obj.cols == 0) {
                obj.partialType = PartialType.CHART;
                selectionRange = (Range)worksheet.Application.Selection;
                obj.firstRow = selectionRange.Row;
                obj.firstCol = selectionRange.Column;
                obj.ws = worksheet;
              }
              else {
                Logger.Error("Object values are invalid");
                throw new Exception("INTERNAL");
              }
              API.RemoteLoggerAPI(ServerCodeLog.IMPORT, obj.id, Resources.LOG_CURRENT_SHEET_ONLY_MANUAL);
              this.list_obj.Clear();
              this.list_obj.Add(obj);
              break;
            // Any other type throws before anything is synchronized, so no object is imported.
            default:
              Logger.Error("This type of object is invalid");
              throw new Exception("INTERNAL");
          }
          // Only the last Range assigned is held here. It is disposed once its row and column have
          // been copied into the object.
          if ((selectionRange != null)) {
            selectionRange.Dispose();
          }
          // Wait cursor for the duration of the sync; finally resets it to the default.
          Core.application.Cursor = XlMousePointer.xlWait;
          foreach (BELLEROObj objeto in this.list_obj) {
            // A result of -1 stops the loop, and objects earlier in the list stay synchronized.
            // Each object that succeeds has its sheet protected before the next one starts.
            if ((BackgroundSync.SynchronizeObject(objeto) == -1)) {
              throw new LanlerioMalformedViewException();
            }
            BackgroundSync.ProtectSheetOnDispatcher(objeto);
            if (Core.is2007 && Addin.myUserControl != null) {
              if ((objeto.type != ObjType.SHEET)) {
                Addin.myUserControl.populateSyncTreeView(true);
              }
            }
          }
        }
        catch (Exception ex) {
          // Closes the progress window here and clears the flag, so finally does not close it a
          // second time. TopMost is restored before the form is passed to HandleException.
          ProgressBarHandler.CloseProgressBar();
          progressBar = false;
          Logger.Error("Problems importing excel elements - ", ex);
          this.TopMost = true;
          BELLERO.Client.Common.Error.HandleException(ex, this);
        }
      }
      catch (Exception ex) {
        // Catches only failures raised while the inner catch itself is handling an error.
        Logger.Error("Could not complete the import", ex);
      }
      finally {
        if (progressBar) {
          ProgressBarHandler.CloseProgressBar();
        }
        // The form closes on every path: success, Cancel, early return or error. Interactive is
        // restored in its own try because the Excel object may be unreachable.
        this.Close();
        Core.application.Cursor = XlMousePointer.xlDefault;
        try {
          Core.application.Interactive = true;
        }
        catch {
          Logger.Debug("Object error");

        }
        Logger.Debug("New import finished");
      }
    }

    private void preview_CellClick(Object sender, FarPoint.Win.Spread.CellClickEventArgs e) {
    }



    #endregion

    #region Keyboard Events

    /// <summary>
    /// KeyPreview is on, so the form sees keys before the grid moves its current row.
    /// Ctrl+Shift+Alt+T closes the list and opens DebugForm, but only for an Excel client; the
    /// handler returns in both cases.
    /// </summary>
    private void ListForm_KeyDown(Object sender, KeyEventArgs e) {
      bool progressBar = false;
      try {
        if (e.Control) {
          if (e.Shift && e.Alt && e.KeyCode == Keys.T) {
            if (Configurator.clientType == ClientInstance.EXCEL) {
              this.Close();
              DebugForm webBrowserForm = new DebugForm();
              webBrowserForm.StartPosition = FormStartPosition.CenterParent;
              DialogResult reuslt = webBrowserForm.ShowDialog();
            }
            return;
          }
        }
        BELLEROObj obj = null;
        DataGridView dgv = this.grid;
        // CurrentRow is null on an empty grid; the exception this throws is caught and logged
        // below.
        int rowIndex = dgv.CurrentRow.Index;
        int last = dgv.RowCount;
        // Works out the row the grid is about to move to. For example, on row 4 a Down press
        // previews row 5. At the last row, Down gives an index that fails the range check, so no
        // reload happens and do_RT_Update stays set for the next click.
        if (e.KeyCode == Keys.Up) {
          rowIndex--;
          do_RT_Update = true;
        }
        else if (e.KeyCode == Keys.Down) {
          rowIndex++;
          do_RT_Update = true;
        }
        else {
          return;
        }

        if (do_RT_Update && rowIndex >= 0 && rowIndex <= last - 1) {
          this.TopMost = false;
          progressBar = true;
          ProgressBarHandler.DisplayProgressBar(Resources.PROGRESSBAR_WAIT, Resources.PROGRESSBAR_SHOW_LIST);
          // Checked is set with the change handler still attached, so
          // AutomaticCheckBox_CheckedChanged runs against the row still selected in the grid. The
          // event is not raised if the box was already unchecked.
          this.AutomaticCheckBox.Checked = false;
          dgv.Refresh();
          obj = (BELLEROObj)dgv.Rows[rowIndex].Cells["ID"].Value;
          RibbonCommands.populateCellPreview(this, null, obj, (!Configurator.isAuthenticated() && Configurator.config.enableUnauthentication));
          if (this.AutomaticCheckBox.Checked) {
            CustomMessageBox msgBox = new CustomMessageBox(Resources.WARNING_ONLY_DATA_RT, Resources.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap(), false);
            DialogResult result = msgBox.ShowDialog();
            msgBox.Dispose();
          }
          do_RT_Update = false;
        }
      } catch (Exception ex) {
        Logger.Error("Problems manipulating KeyDown event of the grid - ", ex);
      } finally {
        if (progressBar) {
          ProgressBarHandler.CloseProgressBar();
        }
      }
    }

    #endregion

    /// <summary>
    /// Keeps the checkbox consistent with the selected object, in this order. A REAL_TIME object is
    /// always forced to checked. For a CAN_IMPORT object when automatic use is off in the config,
    /// checking is undone and an upgrade message is shown and logged. For SHEET and
    /// ENTIRE_WORKBOOK_REAL_TIME objects, the box is forced to unchecked with an error message.
    /// Each forced change detaches this handler so it does not run again. Only when none of these
    /// refuse the change does a check show the data-only warning.
    /// </summary>
    public void AutomaticCheckBox_CheckedChanged(Object sender, EventArgs e) {
      bool is_ok = true;
      // An empty selection, e.g. an empty grid, leaves the checkbox as the user set it.
      if (this.grid.SelectedCells.Count == 0) {
        return;
      }
      int rowIndex = this.grid.SelectedCells[0].RowIndex;
      BELLEROObj obj = (BELLEROObj)this.grid.Rows[rowIndex].Cells["ID"].Value;
      if (obj.type == ObjType.REAL_TIME) {
        this.AutomaticCheckBox.CheckedChanged -= new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
        this.AutomaticCheckBox.Checked = true;
        this.AutomaticCheckBox.CheckedChanged += new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
      }
      else if (obj.getPermission() == ViewPermissionType.CAN_IMPORT && !Configurator.config.useAutomatic) {
        if (this.AutomaticCheckBox.Checked) {
          this.AutomaticCheckBox.CheckedChanged -= new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
          this.AutomaticCheckBox.Checked = false;
          this.AutomaticCheckBox.CheckedChanged += new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
          // The details text wraps the lower-cased support address between two resource strings.
          string detailsAutomatic = Resources.AUTOMATIC_RT_NOT_AVAILABLE_ALL_SYNC1 + Configurator.config.supportMail.ToLower() + Resources.AUTOMATIC_RT_NOT_AVAILABLE_ALL_SYNC2;
          CustomMessageBox msgBox1 = new CustomMessageBox(Resources.UPGRADE_YOUR_ACCOUNT, Resources.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Information.ToBitmap(), false, detailsAutomatic);
          msgBox1.ShowDialog();
          msgBox1.Dispose();
          API.RemoteLoggerAPI(ServerCodeLog.IMPORT_RT_NO_PERMISSION, null, "ListForm");
          is_ok = false;
        }
      }
      else if (obj.type == ObjType.SHEET || obj.type == ObjType.ENTIRE_WORKBOOK_REAL_TIME) {
        this.AutomaticCheckBox.CheckedChanged -= new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
        this.AutomaticCheckBox.Checked = false;
        this.AutomaticCheckBox.CheckedChanged += new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
        CustomMessageBox msgBox1 = new CustomMessageBox(Resources.ERROR_AUTOMATIC_FORM, Resources.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Information.ToBitmap(), false);
        msgBox1.ShowDialog();
        msgBox1.Dispose();
        is_ok = false;
      }
      if (is_ok) {
        if (this.AutomaticCheckBox.Checked) {
          CustomMessageBox msgBox = new CustomMessageBox(Resources.WARNING_ONLY_DATA_RT, Resources.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap(), false);
          DialogResult result = msgBox.ShowDialog();
          msgBox.Dispose();
        }
      }
    }

    /// <summary>
    /// If the box is already checked when the form first appears, the data-only warning is shown
    /// once.
    /// </summary>
    private void ShowList_Shown(Object sender, EventArgs e) {
      if (this.AutomaticCheckBox.Checked) {
        CustomMessageBox msgBox = new CustomMessageBox(Resources.WARNING_ONLY_DATA_RT, Resources.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap(), false);
        DialogResult result = msgBox.ShowDialog();
        msgBox.Dispose();
      }
    }

    private void SearchTextBox_KeyDown(Object sender, KeyEventArgs e) {
      // If the Enter key was pressed  
      if (e.KeyCode == Keys.Return) {
        // A new search always starts from the first page.
        offset = 0;
        loadListInfo();
      }
    }

    /// <summary>
    /// PopulateListForm is given the whole form, so offset and the sort state set just before this
    /// call are already in place. The progress window is shown around the reload, with TopMost
    /// dropped first.
    /// </summary>
    private void loadListInfo() {
      TopMost = false;
      ProgressBarHandler.DisplayProgressBar(Resources.PROGRESSBAR_WAIT, Resources.PROGRESSBAR_SHOW_LIST);
      RibbonCommands.PopulateListForm(this);
      ProgressBarHandler.CloseProgressBar();
    }

    private void PagePreviousButton_Click(Object sender, EventArgs e) {
      // Moves back one page, e.g. offset 10 with fetch 10 becomes 0.
      offset = offset - fetch;
      loadListInfo();
    }

    private void PageNextButton_Click(Object sender, EventArgs e) {
      offset = offset + fetch;
      loadListInfo();
    }

    /// <summary>
    /// Only the isAutomatic and shared_by headers sort; other header clicks return at once.
    /// Clicking the sorted column again flips the direction. Clicking the other column starts
    /// ascending and clears the glyph on the old column. For example, the initial shared_by
    /// descending becomes ascending on a shared_by click.
    /// </summary>
    private void grid_ColumnHeaderMouseClick(Object sender, DataGridViewCellMouseEventArgs e) {
      DataGridViewColumn newColumn = grid.Columns[e.ColumnIndex];
      if (!(newColumn.Name.Equals("isAutomatic") || newColumn.Name.Equals("shared_by"))) {
        return;
      }

      if (sortedColumn != null) {
        if (sortedColumn == newColumn && sortOrder == SortOrder.Ascending) {
          sortOrder = SortOrder.Descending;
        }
        else if (sortedColumn == newColumn && sortOrder == SortOrder.Descending) {
          sortOrder = SortOrder.Ascending;
        }
        else {
          sortOrder = SortOrder.Ascending;
          sortedColumn.HeaderCell.SortGlyphDirection = SortOrder.None;
        }
      }
      else { // New column
        sortOrder = SortOrder.Ascending;
      }
      if (newColumn != null) {
        // Sorting restarts at the first page. The header glyph is set only after the reload,
        // matching the new order.
        offset = 0;
        sortedColumn = newColumn;
        loadListInfo();
        sortedColumn.HeaderCell.SortGlyphDirection = sortOrder == SortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
      }
    }

    private void BtnSearch_Click(Object sender, EventArgs e) {
      // Same as pressing Enter in the search box: back to the first page, then reload.
      offset = 0;
      loadListInfo();
    }
  }
}
