using BELLERO.Client.Common;
using SheetExport;
namespace BELLERO.Client
{
	public class EditObjectForm : System.Windows.Forms.Form
	{
		public ObjType type;
		private System.ComponentModel.IContainer components = null;

		public EditObjectForm()
		{
			InitializeComponent();
			this.ssssp_product_column_creationDate.Text = Strings.UPDATE_BUTTON;
			this.ssssp_product_column_updat.Text = Strings.DELETE_BUTTON;
			this.ssssp_product_column_select.Text = Strings.SELECT_BUTTON;
			this.exposeDataGrid_sssp_product_column_update.Text = Strings.DELETE_BUTTON;
			this.exposeDataGrid_sssp_product_column_select.Text = Strings.SELECT_BUTTON;
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm.Text = Strings.SELECT_BUTTON;
			this.exposeDataGrid_sssp_product_column_btn_unlink.Text = Strings.UNLINK_BUTTON;
			this.exposeDataGrid_sssp_product_column_btn_update.Text = Strings.UPDATE_BUTTON;
			this.importDataGrid_sssimport_column_btn_select.Text = Strings.SELECT_BUTTON;
			this.importDataGrid_sssimport_column_btn_unlink.Text = Strings.UNLINK_BUTTON;
			this.importDataGrid_sssimport_column_btn_update.Text = Strings.REFRESH_BUTTON;
			this.importDataGrid_sssimport_column_btn_force.Text = Strings.FORCE_BUTTON;
			this.EditTab.SelectedTab = this.EditTab.TabPages["tpage_import"];
		}

		private void init(object sender, System.EventArgs e)
		{
			this.EditTab.TabPages.RemoveByKey("tpage_expose");
		}

		private void importDataGrid_CellContentClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			try
			{
				int column = e.ColumnIndex;
				int row = e.RowIndex;
				if (0 <= row && row < this.importDataGrid.RowCount)
				{
					RibbonCommands.HandleGridCellChange(this, row, column, this.importDataGrid);
				}
			}
			catch (System.Exception ex)
			{
				Logger.Error(StringResources.GetResourceString(73331), ex);
			}
		}

		private void exposeDataGrid_CellContentClick(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			try
			{
				int column = e.ColumnIndex;
				int row = e.RowIndex;
				if (0 <= row && row < this.exposeDataGrid.RowCount)
				{
					RibbonCommands.HandleGridCellChange(this, row, column, this.exposeDataGrid);
				}
			}
			catch (System.Exception ex)
			{
				Logger.Error(StringResources.GetResourceString(73416), ex);
			}
		}

		private void importDataGrid_DataError(object sender, System.Windows.Forms.DataGridViewDataErrorEventArgs e)
		{
		}

		public System.Windows.Forms.DataGridViewTextBoxColumn getCreationDate()
		{
			return this.importDataGrid_sssimport_column_creationDate;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditObjectForm));
			System.Windows.Forms.DataGridViewCellStyle usedFormDataGrid_ssssform_column_usedForms_cbIsIndirectPart_default_default_contextMenu_actions_menu_default_cellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle exposeDataGrid_sssp_product_column_uf_belleroForm_default_cb_link_default_menu_elements_belleroForm_cellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm_cellStyle = new System.Windows.Forms.DataGridViewCellStyle();
			this.cancelB = new System.Windows.Forms.Button();
			this.ssssp_product_column_creationDate = new System.Windows.Forms.DataGridViewButtonColumn();
			this.ssssp_product_column_updat = new System.Windows.Forms.DataGridViewButtonColumn();
			this.ssssp_product_column_select = new System.Windows.Forms.DataGridViewButtonColumn();
			this.iuf_creationDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ssss_inputFields_column_id = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ssss_inputFields_column_name = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ssss_inputFields_column_datatype = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.iuf_textColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ssss_inputFields_column_input = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.iuf_textColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ssssf_asAttribute_column_select = new System.Windows.Forms.DataGridViewButtonColumn();
			this.exposeDataGrid_sssp_product_column_update = new System.Windows.Forms.DataGridViewButtonColumn();
			this.exposeDataGrid_sssp_product_column_select = new System.Windows.Forms.DataGridViewButtonColumn();
			this.uf_creationDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.exposeDataGrid_sssp_product_column_id = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.exposeDataGrid_sssp_product_column_num = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.uf_textColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.uf_textColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.uf_textColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.uf_textColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ssssf_asAttribute_column_update = new System.Windows.Forms.DataGridViewButtonColumn();
			this.ssss_inputFields_column_select = new System.Windows.Forms.DataGridViewButtonColumn();
			this.ssss_inputFields_column_update = new System.Windows.Forms.DataGridViewButtonColumn();
			this.if_creationDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.if_textColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.if_textColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.if_textColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.if_textColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.if_textColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.usedFormDataGrid_ssssform_column_usedForms_cbIsIndirectPart = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.if_textColumn6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.usedFormDataGrid = new System.Windows.Forms.DataGridView();
			this.ssssform_column_usedForms_btn_unlinkForm = new System.Windows.Forms.DataGridViewButtonColumn();
			this.ssssform_column_usedForms_btn_editNaming = new System.Windows.Forms.DataGridViewButtonColumn();
			this.ssssform_column_usedForms_btn_updateForm = new System.Windows.Forms.DataGridViewButtonColumn();
			this.f_creationDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ssssform_column_usedForms_decl_valuesmustbelisted = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ssssform_column_usedForms_tb_naming = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.f_textColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.f_textColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.f_textColumn5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ssssform_column_usedForms_cb_attributePart = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.ssssform_column_usedForms_tb_id = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.tpage_import = new System.Windows.Forms.TabPage();
			this.importDataGrid = new System.Windows.Forms.DataGridView();
			this.importDataGrid_sssimport_column_name = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.importDataGrid_sssimport_column_discription = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.importDataGrid_sssimport_column_creationDate = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.importDataGrid_sssimport_column_allauto = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.importDataGrid_sssimport_column_destroyOnUpdate = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.importDataGrid_sssimport_column_btn_unlink = new System.Windows.Forms.DataGridViewButtonColumn();
			this.importDataGrid_sssimport_column_btn_force = new System.Windows.Forms.DataGridViewButtonColumn();
			this.importDataGrid_sssimport_column_updateBehaviour = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.importDataGrid_sssimport_column_implementation = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.importDataGrid_sssimport_column_from = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.importDataGrid_sssimport_column_display = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.importDataGrid_sssimport_column_destroy = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.importDataGrid_sssimport_column_btn_select = new System.Windows.Forms.DataGridViewButtonColumn();
			this.importDataGrid_sssimport_column_btn_update = new System.Windows.Forms.DataGridViewButtonColumn();
			this.EditTab = new System.Windows.Forms.TabControl();
			this.tpage_expose = new System.Windows.Forms.TabPage();
			this.exposeDataGrid = new System.Windows.Forms.DataGridView();
			this.exposeDataGrid_sssp_product_column_destroyOnUpdate = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.exposeDataGrid_sssp_product_column_cb_allauto = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.exposeDataGrid_sssp_product_column_name = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.exposeDataGrid_sssp_product_column_updateBehaviour = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.exposeDataGrid_sssp_product_column_implementation = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.exposeDataGrid_sssp_product_column_destroyOnUpdateBool = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_decl_test = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_belleroForm_naming = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm = new System.Windows.Forms.DataGridViewButtonColumn();
			this.exposeDataGrid_sssp_product_column_btn_unlink = new System.Windows.Forms.DataGridViewButtonColumn();
			this.exposeDataGrid_sssp_product_column_btn_update = new System.Windows.Forms.DataGridViewButtonColumn();
			((System.ComponentModel.ISupportInitialize)(this.usedFormDataGrid)).BeginInit();
			this.tpage_import.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.importDataGrid)).BeginInit();
			this.EditTab.SuspendLayout();
			this.tpage_expose.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.exposeDataGrid)).BeginInit();
			this.SuspendLayout();
			// 
			// cancelB
			// 
			resources.ApplyResources(this.cancelB, "cancelB");
			this.cancelB.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelB.Name = "cancelB";
			this.cancelB.UseVisualStyleBackColor = true;
			// 
			// ssssp_product_column_creationDate
			// 
			this.ssssp_product_column_creationDate.FillWeight = 50F;
			resources.ApplyResources(this.ssssp_product_column_creationDate, "ssssp_product_column_creationDate");
			this.ssssp_product_column_creationDate.Name = "ssssp_product_column_creationDate";
			this.ssssp_product_column_creationDate.ReadOnly = true;
			this.ssssp_product_column_creationDate.Text = "@Update";
			this.ssssp_product_column_creationDate.UseColumnTextForButtonValue = true;
			// 
			// ssssp_product_column_updat
			// 
			resources.ApplyResources(this.ssssp_product_column_updat, "ssssp_product_column_updat");
			this.ssssp_product_column_updat.Name = "ssssp_product_column_updat";
			this.ssssp_product_column_updat.ReadOnly = true;
			this.ssssp_product_column_updat.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.ssssp_product_column_updat.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			this.ssssp_product_column_updat.Text = "@Delete";
			this.ssssp_product_column_updat.UseColumnTextForButtonValue = true;
			// 
			// ssssp_product_column_select
			// 
			resources.ApplyResources(this.ssssp_product_column_select, "ssssp_product_column_select");
			this.ssssp_product_column_select.Name = "ssssp_product_column_select";
			this.ssssp_product_column_select.ReadOnly = true;
			this.ssssp_product_column_select.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.ssssp_product_column_select.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			this.ssssp_product_column_select.Text = "@Select";
			this.ssssp_product_column_select.UseColumnTextForButtonValue = true;
			// 
			// iuf_creationDate
			// 
			this.iuf_creationDate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.iuf_creationDate, "ssssf_asAttribute_column_creationDate");
			this.iuf_creationDate.Name = "ssssf_asAttribute_column_creationDate";
			this.iuf_creationDate.ReadOnly = true;
			// 
			// ssss_inputFields_column_id
			// 
			this.ssss_inputFields_column_id.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.ssss_inputFields_column_id, "ssss_inputFields_column_id");
			this.ssss_inputFields_column_id.Name = "ssss_inputFields_column_id";
			this.ssss_inputFields_column_id.ReadOnly = true;
			// 
			// ssss_inputFields_column_name
			// 
			this.ssss_inputFields_column_name.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.ssss_inputFields_column_name, "ssss_inputFields_column_name");
			this.ssss_inputFields_column_name.Name = "ssss_inputFields_column_name";
			this.ssss_inputFields_column_name.ReadOnly = true;
			// 
			// ssss_inputFields_column_datatype
			// 
			this.ssss_inputFields_column_datatype.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.ssss_inputFields_column_datatype, "ssss_inputFields_column_datatype");
			this.ssss_inputFields_column_datatype.Name = "ssss_inputFields_column_datatype";
			this.ssss_inputFields_column_datatype.ReadOnly = true;
			// 
			// iuf_textColumn4
			// 
			this.iuf_textColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.iuf_textColumn4, StringResources.GetResourceString(73702));
			this.iuf_textColumn4.Name = StringResources.GetResourceString(73702);
			this.iuf_textColumn4.ReadOnly = true;
			// 
			// ssss_inputFields_column_input
			// 
			this.ssss_inputFields_column_input.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.ssss_inputFields_column_input, "ssss_inputFields_column_input");
			this.ssss_inputFields_column_input.Name = "ssss_inputFields_column_input";
			this.ssss_inputFields_column_input.ReadOnly = true;
			// 
			// iuf_textColumn6
			// 
			resources.ApplyResources(this.iuf_textColumn6, StringResources.GetResourceString(73754));
			this.iuf_textColumn6.Name = StringResources.GetResourceString(73754);
			this.iuf_textColumn6.ReadOnly = true;
			// 
			// ssssf_asAttribute_column_select
			// 
			this.ssssf_asAttribute_column_select.Name = "ssssf_asAttribute_column_select";
			// 
			// exposeDataGrid_sssp_product_column_update
			// 
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_update, "exposeDataGrid_sssp_product_column_update");
			this.exposeDataGrid_sssp_product_column_update.Name = "exposeDataGrid_sssp_product_column_update";
			this.exposeDataGrid_sssp_product_column_update.ReadOnly = true;
			this.exposeDataGrid_sssp_product_column_update.Text = "@Delete";
			this.exposeDataGrid_sssp_product_column_update.UseColumnTextForButtonValue = true;
			// 
			// exposeDataGrid_sssp_product_column_select
			// 
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_select, "exposeDataGrid_sssp_product_column_select");
			this.exposeDataGrid_sssp_product_column_select.Name = "exposeDataGrid_sssp_product_column_select";
			this.exposeDataGrid_sssp_product_column_select.ReadOnly = true;
			this.exposeDataGrid_sssp_product_column_select.Text = "@Select";
			this.exposeDataGrid_sssp_product_column_select.UseColumnTextForButtonValue = true;
			// 
			// uf_creationDate
			// 
			this.uf_creationDate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.uf_creationDate, "exposeDataGrid_sssp_product_column_creationDate");
			this.uf_creationDate.Name = "exposeDataGrid_sssp_product_column_creationDate";
			this.uf_creationDate.ReadOnly = true;
			// 
			// exposeDataGrid_sssp_product_column_id
			// 
			this.exposeDataGrid_sssp_product_column_id.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_id, "exposeDataGrid_sssp_product_column_id");
			this.exposeDataGrid_sssp_product_column_id.Name = "exposeDataGrid_sssp_product_column_id";
			this.exposeDataGrid_sssp_product_column_id.ReadOnly = true;
			// 
			// exposeDataGrid_sssp_product_column_num
			// 
			this.exposeDataGrid_sssp_product_column_num.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_num, "exposeDataGrid_sssp_product_column_num");
			this.exposeDataGrid_sssp_product_column_num.Name = "exposeDataGrid_sssp_product_column_num";
			this.exposeDataGrid_sssp_product_column_num.ReadOnly = true;
			// 
			// uf_textColumn3
			// 
			this.uf_textColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.uf_textColumn3, StringResources.GetResourceString(73903));
			this.uf_textColumn3.Name = StringResources.GetResourceString(73903);
			this.uf_textColumn3.ReadOnly = true;
			// 
			// uf_textColumn4
			// 
			this.uf_textColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.uf_textColumn4, StringResources.GetResourceString(73928));
			this.uf_textColumn4.Name = StringResources.GetResourceString(73928);
			this.uf_textColumn4.ReadOnly = true;
			// 
			// uf_textColumn5
			// 
			this.uf_textColumn5.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.uf_textColumn5, StringResources.GetResourceString(73947));
			this.uf_textColumn5.Name = StringResources.GetResourceString(73947);
			this.uf_textColumn5.ReadOnly = true;
			// 
			// uf_textColumn6
			// 
			resources.ApplyResources(this.uf_textColumn6, StringResources.GetResourceString(73976));
			this.uf_textColumn6.Name = StringResources.GetResourceString(73976);
			this.uf_textColumn6.ReadOnly = true;
			// 
			// ssssf_asAttribute_column_update
			// 
			this.ssssf_asAttribute_column_update.Name = "ssssf_asAttribute_column_update";
			// 
			// ssss_inputFields_column_select
			// 
			resources.ApplyResources(this.ssss_inputFields_column_select, "ssss_inputFields_column_select");
			this.ssss_inputFields_column_select.Name = "ssss_inputFields_column_select";
			// 
			// ssss_inputFields_column_update
			// 
			resources.ApplyResources(this.ssss_inputFields_column_update, "ssss_inputFields_column_update");
			this.ssss_inputFields_column_update.Name = "ssss_inputFields_column_update";
			// 
			// if_creationDate
			// 
			resources.ApplyResources(this.if_creationDate, "ssss_inputFields_column_creationDate");
			this.if_creationDate.Name = "ssss_inputFields_column_creationDate";
			// 
			// if_textColumn1
			// 
			resources.ApplyResources(this.if_textColumn1, StringResources.GetResourceString(74077));
			this.if_textColumn1.Name = StringResources.GetResourceString(74077);
			// 
			// if_textColumn2
			// 
			resources.ApplyResources(this.if_textColumn2, StringResources.GetResourceString(74102));
			this.if_textColumn2.Name = StringResources.GetResourceString(74102);
			// 
			// if_textColumn3
			// 
			resources.ApplyResources(this.if_textColumn3, StringResources.GetResourceString(74125));
			this.if_textColumn3.Name = StringResources.GetResourceString(74125);
			// 
			// if_textColumn4
			// 
			resources.ApplyResources(this.if_textColumn4, StringResources.GetResourceString(74150));
			this.if_textColumn4.Name = StringResources.GetResourceString(74150);
			// 
			// if_textColumn5
			// 
			resources.ApplyResources(this.if_textColumn5, StringResources.GetResourceString(74169));
			this.if_textColumn5.Name = StringResources.GetResourceString(74169);
			// 
			// usedFormDataGrid_ssssform_column_usedForms_cbIsIndirectPart
			// 
			this.usedFormDataGrid_ssssform_column_usedForms_cbIsIndirectPart.Name = "usedFormDataGrid_ssssform_column_usedForms_cbIsIndirectPart";
			// 
			// if_textColumn6
			// 
			this.if_textColumn6.Name = StringResources.GetResourceString(74213);
			// 
			// usedFormDataGrid
			// 
			resources.ApplyResources(this.usedFormDataGrid, "usedFormDataGrid");
			this.usedFormDataGrid.Name = "usedFormDataGrid";
			// 
			// ssssform_column_usedForms_btn_unlinkForm
			// 
			this.ssssform_column_usedForms_btn_unlinkForm.Name = "ssssform_column_usedForms_btn_unlinkForm";
			// 
			// ssssform_column_usedForms_btn_editNaming
			// 
			resources.ApplyResources(this.ssssform_column_usedForms_btn_editNaming, "ssssform_column_usedForms_btn_editNaming");
			this.ssssform_column_usedForms_btn_editNaming.Name = "ssssform_column_usedForms_btn_editNaming";
			// 
			// ssssform_column_usedForms_btn_updateForm
			// 
			resources.ApplyResources(this.ssssform_column_usedForms_btn_updateForm, "ssssform_column_usedForms_btn_updateForm");
			this.ssssform_column_usedForms_btn_updateForm.Name = "ssssform_column_usedForms_btn_updateForm";
			// 
			// f_creationDate
			// 
			resources.ApplyResources(this.f_creationDate, "ssssform_column_usedForms_creationDate");
			this.f_creationDate.Name = "ssssform_column_usedForms_creationDate";
			// 
			// ssssform_column_usedForms_decl_valuesmustbelisted
			// 
			resources.ApplyResources(this.ssssform_column_usedForms_decl_valuesmustbelisted, "ssssform_column_usedForms_decl_valuesmustbelisted");
			this.ssssform_column_usedForms_decl_valuesmustbelisted.Name = "ssssform_column_usedForms_decl_valuesmustbelisted";
			// 
			// ssssform_column_usedForms_tb_naming
			// 
			resources.ApplyResources(this.ssssform_column_usedForms_tb_naming, "ssssform_column_usedForms_tb_naming");
			this.ssssform_column_usedForms_tb_naming.Name = "ssssform_column_usedForms_tb_naming";
			// 
			// f_textColumn3
			// 
			resources.ApplyResources(this.f_textColumn3, StringResources.GetResourceString(74381));
			this.f_textColumn3.Name = StringResources.GetResourceString(74381);
			// 
			// f_textColumn4
			// 
			resources.ApplyResources(this.f_textColumn4, StringResources.GetResourceString(74404));
			this.f_textColumn4.Name = StringResources.GetResourceString(74404);
			// 
			// f_textColumn5
			// 
			resources.ApplyResources(this.f_textColumn5, StringResources.GetResourceString(74421));
			this.f_textColumn5.Name = StringResources.GetResourceString(74421);
			// 
			// ssssform_column_usedForms_cb_attributePart
			// 
			this.ssssform_column_usedForms_cb_attributePart.Name = "ssssform_column_usedForms_cb_attributePart";
			// 
			// ssssform_column_usedForms_tb_id
			// 
			this.ssssform_column_usedForms_tb_id.Name = "ssssform_column_usedForms_tb_id";
			// 
			// tpage_import
			// 
			this.tpage_import.Controls.Add(this.importDataGrid);
			resources.ApplyResources(this.tpage_import, "tpage_import");
			this.tpage_import.Name = "tpage_import";
			this.tpage_import.UseVisualStyleBackColor = true;
			// 
			// importDataGrid
			// 
			this.importDataGrid.AllowUserToAddRows = false;
			this.importDataGrid.AllowUserToDeleteRows = false;
			this.importDataGrid.AllowUserToResizeRows = false;
			this.importDataGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
			this.importDataGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.importDataGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.importDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.importDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.importDataGrid_sssimport_column_name,
			this.importDataGrid_sssimport_column_discription,
			this.importDataGrid_sssimport_column_creationDate,
			this.importDataGrid_sssimport_column_allauto,
			this.importDataGrid_sssimport_column_destroyOnUpdate,
			this.importDataGrid_sssimport_column_btn_unlink,
			this.importDataGrid_sssimport_column_btn_force,
			this.importDataGrid_sssimport_column_updateBehaviour,
			this.importDataGrid_sssimport_column_implementation,
			this.importDataGrid_sssimport_column_from,
			this.importDataGrid_sssimport_column_display,
			this.importDataGrid_sssimport_column_destroy,
			this.importDataGrid_sssimport_column_btn_select,
			this.importDataGrid_sssimport_column_btn_update});
			resources.ApplyResources(this.importDataGrid, "importDataGrid");
			this.importDataGrid.MultiSelect = false;
			this.importDataGrid.Name = "importDataGrid";
			this.importDataGrid.RowHeadersVisible = false;
			this.importDataGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.importDataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.importDataGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.importDataGrid_CellContentClick);
			this.importDataGrid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.importDataGrid_DataError);
			// 
			// importDataGrid_sssimport_column_name
			// 
			this.importDataGrid_sssimport_column_name.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.importDataGrid_sssimport_column_name, "importDataGrid_sssimport_column_name");
			this.importDataGrid_sssimport_column_name.Name = "importDataGrid_sssimport_column_name";
			this.importDataGrid_sssimport_column_name.ReadOnly = true;
			// 
			// importDataGrid_sssimport_column_discription
			// 
			this.importDataGrid_sssimport_column_discription.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.importDataGrid_sssimport_column_discription.FillWeight = 85F;
			resources.ApplyResources(this.importDataGrid_sssimport_column_discription, "importDataGrid_sssimport_column_discription");
			this.importDataGrid_sssimport_column_discription.Name = "importDataGrid_sssimport_column_discription";
			this.importDataGrid_sssimport_column_discription.ReadOnly = true;
			this.importDataGrid_sssimport_column_discription.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			// 
			// importDataGrid_sssimport_column_creationDate
			// 
			this.importDataGrid_sssimport_column_creationDate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.importDataGrid_sssimport_column_creationDate, "importDataGrid_sssimport_column_creationDate");
			this.importDataGrid_sssimport_column_creationDate.Name = "importDataGrid_sssimport_column_creationDate";
			this.importDataGrid_sssimport_column_creationDate.ReadOnly = true;
			// 
			// importDataGrid_sssimport_column_allauto
			// 
			this.importDataGrid_sssimport_column_allauto.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			resources.ApplyResources(this.importDataGrid_sssimport_column_allauto, "importDataGrid_sssimport_column_allauto");
			this.importDataGrid_sssimport_column_allauto.Name = "importDataGrid_sssimport_column_allauto";
			this.importDataGrid_sssimport_column_allauto.ReadOnly = true;
			this.importDataGrid_sssimport_column_allauto.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.importDataGrid_sssimport_column_allauto.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// importDataGrid_sssimport_column_destroyOnUpdate
			// 
			this.importDataGrid_sssimport_column_destroyOnUpdate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
			resources.ApplyResources(this.importDataGrid_sssimport_column_destroyOnUpdate, "importDataGrid_sssimport_column_destroyOnUpdate");
			this.importDataGrid_sssimport_column_destroyOnUpdate.Name = "importDataGrid_sssimport_column_destroyOnUpdate";
			this.importDataGrid_sssimport_column_destroyOnUpdate.ReadOnly = true;
			this.importDataGrid_sssimport_column_destroyOnUpdate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// importDataGrid_sssimport_column_btn_unlink
			// 
			this.importDataGrid_sssimport_column_btn_unlink.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.importDataGrid_sssimport_column_btn_unlink.FillWeight = 50F;
			resources.ApplyResources(this.importDataGrid_sssimport_column_btn_unlink, "importDataGrid_sssimport_column_btn_unlink");
			this.importDataGrid_sssimport_column_btn_unlink.Name = "importDataGrid_sssimport_column_btn_unlink";
			this.importDataGrid_sssimport_column_btn_unlink.Text = "@Unlink";
			this.importDataGrid_sssimport_column_btn_unlink.UseColumnTextForButtonValue = true;
			// 
			// importDataGrid_sssimport_column_btn_force
			// 
			this.importDataGrid_sssimport_column_btn_force.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.importDataGrid_sssimport_column_btn_force.FillWeight = 50F;
			resources.ApplyResources(this.importDataGrid_sssimport_column_btn_force, "importDataGrid_sssimport_column_btn_force");
			this.importDataGrid_sssimport_column_btn_force.Name = "importDataGrid_sssimport_column_btn_force";
			this.importDataGrid_sssimport_column_btn_force.Text = StringResources.GetResourceString(74581);
			this.importDataGrid_sssimport_column_btn_force.UseColumnTextForButtonValue = true;
			// 
			// importDataGrid_sssimport_column_updateBehaviour
			// 
			this.importDataGrid_sssimport_column_updateBehaviour.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.importDataGrid_sssimport_column_updateBehaviour, "importDataGrid_sssimport_column_updateBehaviour");
			this.importDataGrid_sssimport_column_updateBehaviour.Name = "importDataGrid_sssimport_column_updateBehaviour";
			this.importDataGrid_sssimport_column_updateBehaviour.ReadOnly = true;
			// 
			// importDataGrid_sssimport_column_implementation
			// 
			this.importDataGrid_sssimport_column_implementation.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
			resources.ApplyResources(this.importDataGrid_sssimport_column_implementation, "importDataGrid_sssimport_column_implementation");
			this.importDataGrid_sssimport_column_implementation.Name = "importDataGrid_sssimport_column_implementation";
			this.importDataGrid_sssimport_column_implementation.ReadOnly = true;
			// 
			// importDataGrid_sssimport_column_from
			// 
			this.importDataGrid_sssimport_column_from.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.importDataGrid_sssimport_column_from, "importDataGrid_sssimport_column_from");
			this.importDataGrid_sssimport_column_from.Name = "importDataGrid_sssimport_column_from";
			this.importDataGrid_sssimport_column_from.ReadOnly = true;
			// 
			// importDataGrid_sssimport_column_display
			// 
			this.importDataGrid_sssimport_column_display.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			usedFormDataGrid_ssssform_column_usedForms_cbIsIndirectPart_default_default_contextMenu_actions_menu_default_cellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.importDataGrid_sssimport_column_display.DefaultCellStyle = usedFormDataGrid_ssssform_column_usedForms_cbIsIndirectPart_default_default_contextMenu_actions_menu_default_cellStyle;
			this.importDataGrid_sssimport_column_display.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
			this.importDataGrid_sssimport_column_display.DropDownWidth = 2;
			resources.ApplyResources(this.importDataGrid_sssimport_column_display, "importDataGrid_sssimport_column_display");
			this.importDataGrid_sssimport_column_display.Items.AddRange(new object[] {
			StringResources.GetResourceString(57776)});
			this.importDataGrid_sssimport_column_display.Name = "importDataGrid_sssimport_column_display";
			this.importDataGrid_sssimport_column_display.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// importDataGrid_sssimport_column_destroy
			// 
			this.importDataGrid_sssimport_column_destroy.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCellsExceptHeader;
			this.importDataGrid_sssimport_column_destroy.FillWeight = 60F;
			resources.ApplyResources(this.importDataGrid_sssimport_column_destroy, "importDataGrid_sssimport_column_destroy");
			this.importDataGrid_sssimport_column_destroy.Name = "importDataGrid_sssimport_column_destroy";
			this.importDataGrid_sssimport_column_destroy.ReadOnly = true;
			// 
			// importDataGrid_sssimport_column_btn_select
			// 
			this.importDataGrid_sssimport_column_btn_select.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.importDataGrid_sssimport_column_btn_select.FillWeight = 50F;
			resources.ApplyResources(this.importDataGrid_sssimport_column_btn_select, "importDataGrid_sssimport_column_btn_select");
			this.importDataGrid_sssimport_column_btn_select.Name = "importDataGrid_sssimport_column_btn_select";
			this.importDataGrid_sssimport_column_btn_select.Text = "@Select";
			this.importDataGrid_sssimport_column_btn_select.UseColumnTextForButtonValue = true;
			// 
			// importDataGrid_sssimport_column_btn_update
			// 
			this.importDataGrid_sssimport_column_btn_update.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.importDataGrid_sssimport_column_btn_update.FillWeight = 50F;
			resources.ApplyResources(this.importDataGrid_sssimport_column_btn_update, "importDataGrid_sssimport_column_btn_update");
			this.importDataGrid_sssimport_column_btn_update.Name = "importDataGrid_sssimport_column_btn_update";
			this.importDataGrid_sssimport_column_btn_update.Text = StringResources.GetResourceString(74665);
			this.importDataGrid_sssimport_column_btn_update.UseColumnTextForButtonValue = true;
			// 
			// EditTab
			// 
			resources.ApplyResources(this.EditTab, StringResources.GetResourceString(74680));
			this.EditTab.Controls.Add(this.tpage_import);
			this.EditTab.Controls.Add(this.tpage_expose);
			this.EditTab.Name = StringResources.GetResourceString(74680);
			this.EditTab.SelectedIndex = 0;
			this.EditTab.Tag = "";
			// 
			// tpage_expose
			// 
			this.tpage_expose.Controls.Add(this.exposeDataGrid);
			resources.ApplyResources(this.tpage_expose, "tpage_expose");
			this.tpage_expose.Name = "tpage_expose";
			this.tpage_expose.UseVisualStyleBackColor = true;
			// 
			// exposeDataGrid
			// 
			this.exposeDataGrid.AllowUserToAddRows = false;
			this.exposeDataGrid.AllowUserToDeleteRows = false;
			this.exposeDataGrid.AllowUserToResizeColumns = false;
			this.exposeDataGrid.AllowUserToResizeRows = false;
			this.exposeDataGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
			this.exposeDataGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.exposeDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.exposeDataGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.exposeDataGrid_sssp_product_column_destroyOnUpdate,
			this.exposeDataGrid_sssp_product_column_cb_allauto,
			this.exposeDataGrid_sssp_product_column_name,
			this.exposeDataGrid_sssp_product_column_updateBehaviour,
			this.exposeDataGrid_sssp_product_column_implementation,
			this.exposeDataGrid_sssp_product_column_destroyOnUpdateBool,
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_decl_test,
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_belleroForm_naming,
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm,
			this.exposeDataGrid_sssp_product_column_btn_unlink,
			this.exposeDataGrid_sssp_product_column_btn_update});
			resources.ApplyResources(this.exposeDataGrid, "exposeDataGrid");
			this.exposeDataGrid.MultiSelect = false;
			this.exposeDataGrid.Name = "exposeDataGrid";
			this.exposeDataGrid.ReadOnly = true;
			this.exposeDataGrid.RowHeadersVisible = false;
			this.exposeDataGrid.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.exposeDataGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.exposeDataGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.exposeDataGrid_CellContentClick);
			// 
			// exposeDataGrid_sssp_product_column_destroyOnUpdate
			// 
			this.exposeDataGrid_sssp_product_column_destroyOnUpdate.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_destroyOnUpdate, "exposeDataGrid_sssp_product_column_destroyOnUpdate");
			this.exposeDataGrid_sssp_product_column_destroyOnUpdate.Name = "exposeDataGrid_sssp_product_column_destroyOnUpdate";
			this.exposeDataGrid_sssp_product_column_destroyOnUpdate.ReadOnly = true;
			// 
			// exposeDataGrid_sssp_product_column_cb_allauto
			// 
			this.exposeDataGrid_sssp_product_column_cb_allauto.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_cb_allauto, "exposeDataGrid_sssp_product_column_cb_allauto");
			this.exposeDataGrid_sssp_product_column_cb_allauto.Name = "exposeDataGrid_sssp_product_column_cb_allauto";
			this.exposeDataGrid_sssp_product_column_cb_allauto.ReadOnly = true;
			this.exposeDataGrid_sssp_product_column_cb_allauto.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.exposeDataGrid_sssp_product_column_cb_allauto.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
			// 
			// exposeDataGrid_sssp_product_column_name
			// 
			this.exposeDataGrid_sssp_product_column_name.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_name, "exposeDataGrid_sssp_product_column_name");
			this.exposeDataGrid_sssp_product_column_name.Name = "exposeDataGrid_sssp_product_column_name";
			this.exposeDataGrid_sssp_product_column_name.ReadOnly = true;
			this.exposeDataGrid_sssp_product_column_name.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			// 
			// exposeDataGrid_sssp_product_column_updateBehaviour
			// 
			this.exposeDataGrid_sssp_product_column_updateBehaviour.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_updateBehaviour, "exposeDataGrid_sssp_product_column_updateBehaviour");
			this.exposeDataGrid_sssp_product_column_updateBehaviour.Name = "exposeDataGrid_sssp_product_column_updateBehaviour";
			this.exposeDataGrid_sssp_product_column_updateBehaviour.ReadOnly = true;
			// 
			// exposeDataGrid_sssp_product_column_implementation
			// 
			this.exposeDataGrid_sssp_product_column_implementation.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			exposeDataGrid_sssp_product_column_uf_belleroForm_default_cb_link_default_menu_elements_belleroForm_cellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.exposeDataGrid_sssp_product_column_implementation.DefaultCellStyle = exposeDataGrid_sssp_product_column_uf_belleroForm_default_cb_link_default_menu_elements_belleroForm_cellStyle;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_implementation, "exposeDataGrid_sssp_product_column_implementation");
			this.exposeDataGrid_sssp_product_column_implementation.Name = "exposeDataGrid_sssp_product_column_implementation";
			this.exposeDataGrid_sssp_product_column_implementation.ReadOnly = true;
			// 
			// exposeDataGrid_sssp_product_column_destroyOnUpdateBool
			// 
			this.exposeDataGrid_sssp_product_column_destroyOnUpdateBool.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_destroyOnUpdateBool, "exposeDataGrid_sssp_product_column_destroyOnUpdateBool");
			this.exposeDataGrid_sssp_product_column_destroyOnUpdateBool.Name = "exposeDataGrid_sssp_product_column_destroyOnUpdateBool";
			this.exposeDataGrid_sssp_product_column_destroyOnUpdateBool.ReadOnly = true;
			// 
			// exposeDataGrid_sssp_product_column_uf_usedForms_default_decl_test
			// 
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_decl_test.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_uf_usedForms_default_decl_test, "exposeDataGrid_sssp_product_column_uf_usedForms_default_decl_test");
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_decl_test.Name = "exposeDataGrid_sssp_product_column_uf_usedForms_default_decl_test";
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_decl_test.ReadOnly = true;
			// 
			// exposeDataGrid_sssp_product_column_uf_usedForms_default_belleroForm_naming
			// 
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_belleroForm_naming.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_uf_usedForms_default_belleroForm_naming, "exposeDataGrid_sssp_product_column_uf_usedForms_default_belleroForm_naming");
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_belleroForm_naming.Name = "exposeDataGrid_sssp_product_column_uf_usedForms_default_belleroForm_naming";
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_belleroForm_naming.ReadOnly = true;
			// 
			// exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm
			// 
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm_cellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm_cellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm.DefaultCellStyle = exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm_cellStyle;
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm.FillWeight = 50F;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm, "exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm");
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm.Name = "exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm";
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm.ReadOnly = true;
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm.Text = "@Select";
			this.exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm.UseColumnTextForButtonValue = true;
			// 
			// exposeDataGrid_sssp_product_column_btn_unlink
			// 
			this.exposeDataGrid_sssp_product_column_btn_unlink.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.exposeDataGrid_sssp_product_column_btn_unlink.FillWeight = 50F;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_btn_unlink, "exposeDataGrid_sssp_product_column_btn_unlink");
			this.exposeDataGrid_sssp_product_column_btn_unlink.Name = "exposeDataGrid_sssp_product_column_btn_unlink";
			this.exposeDataGrid_sssp_product_column_btn_unlink.ReadOnly = true;
			this.exposeDataGrid_sssp_product_column_btn_unlink.Text = "@Unlink";
			this.exposeDataGrid_sssp_product_column_btn_unlink.UseColumnTextForButtonValue = true;
			// 
			// exposeDataGrid_sssp_product_column_btn_update
			// 
			this.exposeDataGrid_sssp_product_column_btn_update.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.exposeDataGrid_sssp_product_column_btn_update.FillWeight = 50F;
			resources.ApplyResources(this.exposeDataGrid_sssp_product_column_btn_update, "exposeDataGrid_sssp_product_column_btn_update");
			this.exposeDataGrid_sssp_product_column_btn_update.Name = "exposeDataGrid_sssp_product_column_btn_update";
			this.exposeDataGrid_sssp_product_column_btn_update.ReadOnly = true;
			this.exposeDataGrid_sssp_product_column_btn_update.Text = "@Update";
			this.exposeDataGrid_sssp_product_column_btn_update.UseColumnTextForButtonValue = true;
			// 
			// EditObjectForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.CancelButton = this.cancelB;
			this.Controls.Add(this.EditTab);
			this.Controls.Add(this.cancelB);
			this.MinimizeBox = false;
			this.Name = "EditObjectForm";
			this.ShowIcon = false;
			this.Load += new System.EventHandler(this.init);
			((System.ComponentModel.ISupportInitialize)(this.usedFormDataGrid)).EndInit();
			this.tpage_import.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.importDataGrid)).EndInit();
			this.EditTab.ResumeLayout(false);
			this.tpage_expose.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.exposeDataGrid)).EndInit();
			this.ResumeLayout(false);

		}
		private System.Windows.Forms.Button cancelB;
		private System.Windows.Forms.DataGridViewTextBoxColumn iuf_textColumn6;
		private System.Windows.Forms.DataGridViewTextBoxColumn ssss_inputFields_column_input;
		private System.Windows.Forms.DataGridViewTextBoxColumn iuf_textColumn4;
		private System.Windows.Forms.DataGridViewTextBoxColumn ssss_inputFields_column_datatype;
		private System.Windows.Forms.DataGridViewTextBoxColumn ssss_inputFields_column_name;
		private System.Windows.Forms.DataGridViewTextBoxColumn ssss_inputFields_column_id;
		public System.Windows.Forms.DataGridViewTextBoxColumn iuf_creationDate;
		private System.Windows.Forms.DataGridViewButtonColumn ssssp_product_column_select;
		private System.Windows.Forms.DataGridViewButtonColumn ssssp_product_column_updat;
		private System.Windows.Forms.DataGridViewButtonColumn ssssp_product_column_creationDate;
		private System.Windows.Forms.DataGridViewTextBoxColumn uf_textColumn6;
		private System.Windows.Forms.DataGridViewTextBoxColumn uf_textColumn5;
		private System.Windows.Forms.DataGridViewTextBoxColumn uf_textColumn4;
		private System.Windows.Forms.DataGridViewTextBoxColumn uf_textColumn3;
		private System.Windows.Forms.DataGridViewTextBoxColumn exposeDataGrid_sssp_product_column_num;
		private System.Windows.Forms.DataGridViewTextBoxColumn exposeDataGrid_sssp_product_column_id;
		public System.Windows.Forms.DataGridViewTextBoxColumn uf_creationDate;
		private System.Windows.Forms.DataGridViewButtonColumn exposeDataGrid_sssp_product_column_select;
		private System.Windows.Forms.DataGridViewButtonColumn exposeDataGrid_sssp_product_column_update;
		private System.Windows.Forms.DataGridViewButtonColumn ssssf_asAttribute_column_select;
		private System.Windows.Forms.DataGridViewTextBoxColumn if_textColumn6;
		private System.Windows.Forms.DataGridViewCheckBoxColumn usedFormDataGrid_ssssform_column_usedForms_cbIsIndirectPart;
		private System.Windows.Forms.DataGridViewTextBoxColumn if_textColumn5;
		private System.Windows.Forms.DataGridViewTextBoxColumn if_textColumn4;
		private System.Windows.Forms.DataGridViewTextBoxColumn if_textColumn3;
		private System.Windows.Forms.DataGridViewTextBoxColumn if_textColumn2;
		private System.Windows.Forms.DataGridViewTextBoxColumn if_textColumn1;
		public System.Windows.Forms.DataGridViewTextBoxColumn if_creationDate;
		private System.Windows.Forms.DataGridViewButtonColumn ssss_inputFields_column_update;
		private System.Windows.Forms.DataGridViewButtonColumn ssss_inputFields_column_select;
		private System.Windows.Forms.DataGridViewButtonColumn ssssf_asAttribute_column_update;
		public System.Windows.Forms.DataGridView usedFormDataGrid;
		private System.Windows.Forms.DataGridViewTextBoxColumn ssssform_column_usedForms_tb_id;
		private System.Windows.Forms.DataGridViewCheckBoxColumn ssssform_column_usedForms_cb_attributePart;
		private System.Windows.Forms.DataGridViewTextBoxColumn f_textColumn5;
		private System.Windows.Forms.DataGridViewTextBoxColumn f_textColumn4;
		private System.Windows.Forms.DataGridViewTextBoxColumn f_textColumn3;
		private System.Windows.Forms.DataGridViewTextBoxColumn ssssform_column_usedForms_tb_naming;
		private System.Windows.Forms.DataGridViewTextBoxColumn ssssform_column_usedForms_decl_valuesmustbelisted;
		public System.Windows.Forms.DataGridViewTextBoxColumn f_creationDate;
		private System.Windows.Forms.DataGridViewButtonColumn ssssform_column_usedForms_btn_updateForm;
		private System.Windows.Forms.DataGridViewButtonColumn ssssform_column_usedForms_btn_editNaming;
		private System.Windows.Forms.DataGridViewButtonColumn ssssform_column_usedForms_btn_unlinkForm;
		private System.Windows.Forms.TabPage tpage_import;
		public System.Windows.Forms.DataGridView importDataGrid;
		public System.Windows.Forms.TabControl EditTab;
		private System.Windows.Forms.TabPage tpage_expose;
		public System.Windows.Forms.DataGridView exposeDataGrid;
		private System.Windows.Forms.DataGridViewTextBoxColumn exposeDataGrid_sssp_product_column_destroyOnUpdate;
		private System.Windows.Forms.DataGridViewCheckBoxColumn exposeDataGrid_sssp_product_column_cb_allauto;
		private System.Windows.Forms.DataGridViewTextBoxColumn exposeDataGrid_sssp_product_column_name;
		private System.Windows.Forms.DataGridViewTextBoxColumn exposeDataGrid_sssp_product_column_updateBehaviour;
		private System.Windows.Forms.DataGridViewTextBoxColumn exposeDataGrid_sssp_product_column_implementation;
		private System.Windows.Forms.DataGridViewTextBoxColumn exposeDataGrid_sssp_product_column_destroyOnUpdateBool;
		private System.Windows.Forms.DataGridViewTextBoxColumn exposeDataGrid_sssp_product_column_uf_usedForms_default_decl_test;
		private System.Windows.Forms.DataGridViewTextBoxColumn exposeDataGrid_sssp_product_column_uf_usedForms_default_belleroForm_naming;
		private System.Windows.Forms.DataGridViewButtonColumn exposeDataGrid_sssp_product_column_uf_usedForms_default_btn_unlinkForm;
		private System.Windows.Forms.DataGridViewButtonColumn exposeDataGrid_sssp_product_column_btn_unlink;
		private System.Windows.Forms.DataGridViewButtonColumn exposeDataGrid_sssp_product_column_btn_update;
		private System.Windows.Forms.DataGridViewTextBoxColumn importDataGrid_sssimport_column_name;
		private System.Windows.Forms.DataGridViewTextBoxColumn importDataGrid_sssimport_column_discription;
		private System.Windows.Forms.DataGridViewTextBoxColumn importDataGrid_sssimport_column_creationDate;
		private System.Windows.Forms.DataGridViewCheckBoxColumn importDataGrid_sssimport_column_allauto;
		private System.Windows.Forms.DataGridViewCheckBoxColumn importDataGrid_sssimport_column_destroyOnUpdate;
		private System.Windows.Forms.DataGridViewButtonColumn importDataGrid_sssimport_column_btn_unlink;
		private System.Windows.Forms.DataGridViewButtonColumn importDataGrid_sssimport_column_btn_force;
		private System.Windows.Forms.DataGridViewTextBoxColumn importDataGrid_sssimport_column_updateBehaviour;
		private System.Windows.Forms.DataGridViewTextBoxColumn importDataGrid_sssimport_column_implementation;
		private System.Windows.Forms.DataGridViewTextBoxColumn importDataGrid_sssimport_column_from;
		private System.Windows.Forms.DataGridViewComboBoxColumn importDataGrid_sssimport_column_display;
		private System.Windows.Forms.DataGridViewTextBoxColumn importDataGrid_sssimport_column_destroy;
		private System.Windows.Forms.DataGridViewButtonColumn importDataGrid_sssimport_column_btn_select;
		private System.Windows.Forms.DataGridViewButtonColumn importDataGrid_sssimport_column_btn_update;
		#endregion
	}
}
