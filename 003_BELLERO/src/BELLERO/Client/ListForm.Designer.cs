namespace BELLERO.Client {
  using System;
  using System.Windows.Forms;
  using System.ComponentModel;
  using Drawing = System.Drawing;

  public partial class ListForm : Form {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private IContainer components = null;

    public DataGridView grid;
    public Button cancel_button;
    public Button manualButton;
    public SplitContainer splitContainer1;
    public Label rangeLabel;
    public bool isPublic;
    public string publicId;
    public bool selected;
    public int selected_first_row;
    public int selected_first_col;
    public int selected_rows;
    public int selected_cols;
    public int trows;
    public int tcols;

    public FarPoint.Win.Spread.FpSpread preview;
    public FarPoint.Win.Spread.SheetView preview_Sheet1;
    public Label preview_label;
    public CheckBox AutomaticCheckBox;
    private Button btnSearch;
    public TextBox searchTextBox;
    private DataGridViewTextBoxColumn ID;
    private DataGridViewCheckBoxColumn selectedColumn;
    public Button pageNextButton;
    public Label pageLabel;
    public Button pagePreviousButton;
    private DataGridViewTextBoxColumn creationDate;
    private DataGridViewTextBoxColumn modificationDate;
    private DataGridViewTextBoxColumn type;
    private DataGridViewTextBoxColumn rows;
    private DataGridViewTextBoxColumn cols;
    private DataGridViewTextBoxColumn isAutomatic;
    private DataGridViewTextBoxColumn isShared_by_me;
    private DataGridViewTextBoxColumn details;
    private DataGridViewTextBoxColumn shared_by;
    private DataGridViewTextBoxColumn is_public;
    private DataGridViewTextBoxColumn update_rt;
    private DataGridViewTextBoxColumn isFormObj;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }


    #region Código generado por el Diseñador de Windows Forms
    private void InitializeComponent() {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ListForm));
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.grid = new System.Windows.Forms.DataGridView();
      this.ID = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.selectedColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
      this.isAutomatic = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.isFormObj = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.isShared_by_me = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.details = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.shared_by = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.is_public = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cols = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.creationDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.modificationDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.rows = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.type = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.update_rt = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.preview = new FarPoint.Win.Spread.FpSpread();
      this.preview_Sheet1 = new FarPoint.Win.Spread.SheetView();
      this.cancel_button = new System.Windows.Forms.Button();
      this.manualButton = new System.Windows.Forms.Button();
      this.rangeLabel = new System.Windows.Forms.Label();
      this.preview_label = new System.Windows.Forms.Label();
      this.AutomaticCheckBox = new System.Windows.Forms.CheckBox();
      this.searchTextBox = new System.Windows.Forms.TextBox();
      this.btnSearch = new System.Windows.Forms.Button();
      this.pageNextButton = new System.Windows.Forms.Button();
      this.pageLabel = new System.Windows.Forms.Label();
      this.pagePreviousButton = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.preview)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.preview_Sheet1)).BeginInit();
      this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
      this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
      this.splitContainer1.Panel1.Controls.Add(this.grid);
            // 
            // splitContainer1.Panel2
            // 
      this.splitContainer1.Panel2.Controls.Add(this.preview);
            // 
            // grid
            // 
      this.grid.AllowUserToAddRows = false;
      this.grid.AllowUserToDeleteRows = false;
      this.grid.AllowUserToResizeRows = false;
      this.grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
      this.grid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
      this.grid.BackgroundColor = System.Drawing.SystemColors.Window;
      this.grid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ID,
            this.selectedColumn,
            this.isAutomatic,
            this.isFormObj,
            this.isShared_by_me,
            this.details,
            this.shared_by,
            this.is_public,
            this.cols,
            this.creationDate,
            this.modificationDate,
            this.rows,
            this.type,
            this.update_rt});
            resources.ApplyResources(this.grid, "grid");
      this.grid.MultiSelect = false;
      this.grid.Name = "grid";
      this.grid.ReadOnly = true;
      this.grid.RowHeadersVisible = false;
      this.grid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
      this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.grid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_CellClick);
      this.grid.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(grid_ColumnHeaderMouseClick);
      this.grid.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.grid_RowEnter);
            // 
            // ID
            // 
            resources.ApplyResources(this.ID, "ID");
      this.ID.Name = "ID";
      this.ID.ReadOnly = true;
      this.ID.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // selectedColumn
            // 
      this.selectedColumn.FillWeight = 30F;
            resources.ApplyResources(this.selectedColumn, "selectedColumn");
      this.selectedColumn.Name = "selectedColumn";
      this.selectedColumn.ReadOnly = true;
            // 
            // isAutomatic
            // 
      this.isAutomatic.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.isAutomatic.DefaultCellStyle = dataGridViewCellStyle1;
      this.isAutomatic.FillWeight = 300F;
            resources.ApplyResources(this.isAutomatic, "isAutomatic");
      this.isAutomatic.Name = "isAutomatic";
      this.isAutomatic.ReadOnly = true;
      this.isAutomatic.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // isFormObj
            // 
            resources.ApplyResources(this.isFormObj, "isFormObj");
      this.isFormObj.Name = "isFormObj";
      this.isFormObj.ReadOnly = true;
      this.isFormObj.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // isShared_by_me
            // 
      this.isShared_by_me.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            resources.ApplyResources(this.isShared_by_me, "isShared_by_me");
      this.isShared_by_me.Name = "isShared_by_me";
      this.isShared_by_me.ReadOnly = true;
      this.isShared_by_me.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      this.isShared_by_me.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // details
            // 
            resources.ApplyResources(this.details, "details");
      this.details.Name = "details";
      this.details.ReadOnly = true;
      this.details.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // shared_by
            // 
      this.shared_by.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.shared_by.DefaultCellStyle = dataGridViewCellStyle2;
      this.shared_by.FillWeight = 75F;
            resources.ApplyResources(this.shared_by, "shared_by");
      this.shared_by.Name = "shared_by";
      this.shared_by.ReadOnly = true;
      this.shared_by.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // is_public
            // 
      this.is_public.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            resources.ApplyResources(this.is_public, "is_public");
      this.is_public.Name = "is_public";
      this.is_public.ReadOnly = true;
      this.is_public.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // cols
            // 
      this.cols.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            resources.ApplyResources(this.cols, "cols");
      this.cols.Name = "cols";
      this.cols.ReadOnly = true;
      this.cols.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // creationDate
            // 
      this.creationDate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.creationDate.FillWeight = 60F;
            resources.ApplyResources(this.creationDate, "creationDate");
      this.creationDate.Name = "creationDate";
      this.creationDate.ReadOnly = true;
      this.creationDate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // modificationDate
            // 
      this.modificationDate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.modificationDate.FillWeight = 60F;
            resources.ApplyResources(this.modificationDate, "modificationDate");
      this.modificationDate.Name = "modificationDate";
      this.modificationDate.ReadOnly = true;
      this.modificationDate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // rows
            // 
      this.rows.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.rows.FillWeight = 60F;
            resources.ApplyResources(this.rows, "rows");
      this.rows.Name = "rows";
      this.rows.ReadOnly = true;
      this.rows.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // type
            // 
      this.type.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.type.FillWeight = 60F;
            resources.ApplyResources(this.type, "type");
      this.type.Name = "type";
      this.type.ReadOnly = true;
      this.type.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // update_rt
            // 
            resources.ApplyResources(this.update_rt, "update_rt");
      this.update_rt.Name = "update_rt";
      this.update_rt.ReadOnly = true;
            // 
            // preview
            // 
            resources.ApplyResources(this.preview, "preview");
      this.preview.AutoClipboard = false;
      this.preview.Name = "preview";
      this.preview.Sheets.AddRange(new FarPoint.Win.Spread.SheetView[] {
            this.preview_Sheet1});
      this.preview.SelectionChanged += new FarPoint.Win.Spread.SelectionChangedEventHandler(this.preview_SelectionChangedEvent);
      this.preview.SelectionChanging += new FarPoint.Win.Spread.SelectionChangingEventHandler(this.preview_SelectionChanging);
      this.preview.CellClick += new FarPoint.Win.Spread.CellClickEventHandler(preview_CellClick);
            // 
            // preview_Sheet1
            // 
      this.preview_Sheet1.Reset();
      this.preview_Sheet1.SheetName = "Sheet1";
            // Formulas and custom names must be loaded with R1C1 reference style
      this.preview_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.R1C1;
      this.preview_Sheet1.OperationMode = FarPoint.Win.Spread.OperationMode.ReadOnly;
            // Tell the sheet to use the saved reference style
      this.preview_Sheet1.ReferenceStyle = FarPoint.Win.Spread.Model.ReferenceStyle.A1;
            // 
            // cancel_button
            // 
            resources.ApplyResources(this.cancel_button, "cancel_button");
      this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancel_button.Name = "cancel_button";
      this.cancel_button.UseVisualStyleBackColor = true;
      this.cancel_button.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // manualButton
            // 
            resources.ApplyResources(this.manualButton, "manualButton");
      this.manualButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.manualButton.Name = "manualButton";
      this.manualButton.UseVisualStyleBackColor = true;
      this.manualButton.Click += new System.EventHandler(this.ButtonManualImport_Click);
            // 
            // rangeLabel
            // 
            resources.ApplyResources(this.rangeLabel, "rangeLabel");
      this.rangeLabel.Name = "rangeLabel";
            // 
            // preview_label
            // 
            resources.ApplyResources(this.preview_label, "preview_label");
      this.preview_label.Name = "preview_label";
            // 
            // AutomaticCheckBox
            // 
            resources.ApplyResources(this.AutomaticCheckBox, "AutomaticCheckBox");
      this.AutomaticCheckBox.Name = "AutomaticCheckBox";
      this.AutomaticCheckBox.UseVisualStyleBackColor = true;
      this.AutomaticCheckBox.CheckedChanged += new System.EventHandler(this.AutomaticCheckBox_CheckedChanged);
            // 
            // searchTextBox
            // 
            resources.ApplyResources(this.searchTextBox, "searchTextBox");
      this.searchTextBox.Name = "searchTextBox";
      this.searchTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SearchTextBox_KeyDown);
            // 
            // btnSearch
            // 
            resources.ApplyResources(this.btnSearch, "btnSearch");
      this.btnSearch.Name = "btnSearch";
      this.btnSearch.UseVisualStyleBackColor = true;
      this.btnSearch.Click += new System.EventHandler(this.BtnSearch_Click);
            // 
            // pageNextButton
            // 
            resources.ApplyResources(this.pageNextButton, "pageNextButton");
      this.pageNextButton.Name = "pageNextButton";
      this.pageNextButton.UseVisualStyleBackColor = true;
      this.pageNextButton.Click += new System.EventHandler(this.PageNextButton_Click);
            // 
            // pageLabel
            // 
      this.pageLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.pageLabel, "pageLabel");
      this.pageLabel.Name = "pageLabel";
            // 
            // pagePreviousButton
            // 
            resources.ApplyResources(this.pagePreviousButton, "pagePreviousButton");
      this.pagePreviousButton.Name = "pagePreviousButton";
      this.pagePreviousButton.UseVisualStyleBackColor = true;
      this.pagePreviousButton.Click += new System.EventHandler(this.PagePreviousButton_Click);
            // 
            // ListForm
            // 
            resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
      this.CancelButton = this.cancel_button;
      this.Controls.Add(this.pagePreviousButton);
      this.Controls.Add(this.pageLabel);
      this.Controls.Add(this.pageNextButton);
      this.Controls.Add(this.btnSearch);
      this.Controls.Add(this.searchTextBox);
      this.Controls.Add(this.AutomaticCheckBox);
      this.Controls.Add(this.preview_label);
      this.Controls.Add(this.rangeLabel);
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.manualButton);
      this.Controls.Add(this.cancel_button);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.KeyPreview = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ListForm";
      this.Shown += new System.EventHandler(this.ShowList_Shown);
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(ListForm_KeyDown);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
      this.splitContainer1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.preview)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.preview_Sheet1)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
