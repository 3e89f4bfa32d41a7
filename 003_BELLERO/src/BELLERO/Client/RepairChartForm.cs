/*
 * Rebinds a chart object flagged with errorChart to the currently active Excel chart, or deletes
 * it, from a small dialog. OK takes the selected object out of the shared object list and points
 * its name, chart holder and data worksheet at the active chart. It handles a chart embedded in a
 * worksheet differently from a chart sheet, and moves the data sheet over when the chart lives in
 * another workbook. It then re-adds the object under the list lock, gives an editable object an
 * empty delta list and refreshes the ribbon and selection. Every exit, including closing the
 * window, goes through RemoveEventAndClose, which clears Core's active chart and selected object
 * and removes chart events.
 */
using NetOffice.ExcelApi.Enums;
using SheetExport;
using BELLERO.Client.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace BELLERO.Client
{
	public class RepairChartForm : Form
	{
		private IContainer components = null;
		private Button uploadButton;
		private Button cancel;
		public TextBox chartNameTextBox;
		public Button ok;
		private Label label1;
		private Label label2;

		public RepairChartForm()
		{
			InitializeComponent();
			// OK starts disabled, and nothing in this class enables it.
			this.ok.Enabled = false;
		}

		private void ok_Click(object sender, EventArgs e)
		{
			BELLEROObj belleroObj = Core.selectedChartObj;
			belleroObj.errorChart = false;

			// Reads the same Core.selectedChartObj as belleroObj, so both names refer to one
			// instance.
			BELLEROObj repairObj = Core.selectedChartObj;
			var chart = Core.activeChart;
			if (chart != null)
			{
				if (repairObj != null)
				{
					// The object leaves the shared list before its fields change and is re-added
					// further down inside the list lock.
					var removed = BELLEROObj.DeleteBELLEROObjListInternal(repairObj);

					repairObj.chartName = chart.Name;

					// A ChartObject parent means the chart is embedded in a worksheet, while a
					// chart sheet has the workbook as its parent, which is the else-if branch.
					if (chart.Parent as NetOffice.ExcelApi.ChartObject != null)
					{
						NetOffice.ExcelApi.ChartObject chartObject = (NetOffice.ExcelApi.ChartObject)chart.Parent;
						NetOffice.ExcelApi.Worksheet ws = (NetOffice.ExcelApi.Worksheet)chartObject.Parent;
						NetOffice.ExcelApi.Workbook workbook = (NetOffice.ExcelApi.Workbook)ws.Parent;
						NetOffice.ExcelApi.Workbook linkWorkbook = (NetOffice.ExcelApi.Workbook)repairObj.ws.Parent;

						// Workbooks are compared by name, and a difference means the data sheet
						// must be moved into the active chart's workbook.
						bool prenent = linkWorkbook.Name != workbook.Name;
						if (prenent)
						{
							// 정상 Chart의 BackupsheetSheet를 Blip에 있는 BackupSheet로 LinkedObject.chartDataSheetName으로 변경
							NetOffice.ExcelApi.Worksheet wsArg2 = (NetOffice.ExcelApi.Worksheet)linkWorkbook.Worksheets[repairObj.chartDataSheetName];
							wsArg2.Visible = XlSheetVisibility.xlSheetHidden;

							int indexNotHidden = 1;
							NetOffice.ExcelApi.Worksheet notHiddenWs = null;
							// Finds the first worksheet, counting from 1, that is not very hidden.
							for (indexNotHidden = 1; indexNotHidden <= workbook.Worksheets.Count; indexNotHidden++)
							{
								notHiddenWs = (NetOffice.ExcelApi.Worksheet)workbook.Worksheets[indexNotHidden];
								if (notHiddenWs.Visible != XlSheetVisibility.xlSheetVeryHidden)
								{
									break;
								}
							}
							bool nextExsit = notHiddenWs == null;
							// Move places the sheet before notHiddenWs, so it takes position
							// indexNotHidden; if sheet 1 is very hidden and sheet 2 is not, it
							// becomes sheet 2, which is re-read below.
							wsArg2.Move(notHiddenWs);

							wsArg2 = (NetOffice.ExcelApi.Worksheet)workbook.Worksheets[indexNotHidden];
							wsArg2.Visible = XlSheetVisibility.xlSheetVeryHidden;
							repairObj.chartDataSheetName = wsArg2.Name;
						}

						repairObj.wsChart = null;
						repairObj.chartObject = chartObject;
						repairObj.ws = ws;
					}
					else if (chart.Parent as NetOffice.ExcelApi.Workbook != null)
					{
						repairObj.chartObject = null;
						repairObj.wsChart = chart;

						NetOffice.ExcelApi.Workbook wb = (NetOffice.ExcelApi.Workbook)chart.Parent;
						try
						{
							// The indexer throws when no sheet has this name, and the catch then
							// creates a very hidden sheet with it.
							repairObj.ws = (NetOffice.ExcelApi.Worksheet)wb.Worksheets["BELLERO_Chart_Data"];
						}
						catch
						{
							repairObj.ws = (NetOffice.ExcelApi.Worksheet)wb.Worksheets.Add();
							repairObj.ws.Visible = XlSheetVisibility.xlSheetVeryHidden;
							repairObj.ws.Name = "BELLERO_Chart_Data";
						}
					}

					repairObj.errorChart = false;
					lock (BELLEROObj.BELLEROObjListLocker)
					{
						BELLEROObj.AddBELLEROObjListInternal(repairObj);
					}

					if (repairObj.getPermission() == ViewPermissionType.Editable)
					{
						lock (Core.memoryDelta)
						{
							// An editable object gets an empty FileBlob list keyed by its localId,
							// under a lock on memoryDelta itself.
							Core.memoryDelta.Add(repairObj.localId, new List<FileBlob>());
						}
					}

					RibbonCommands.ActiveRepairForm.chartNameTextBox.Text = repairObj.chartName;
					RibbonCommands.ActivateObjectRange(belleroObj);

					Addin.InvalidateRibbon();

					RibbonCommands.RefreshSelectedObjects(null);
					this.RemoveEventAndClose();
					
				}
			}
		}

		private void uploadButton_Click(object sender, EventArgs e)
		{
			RibbonCommands.DeleteObject(Core.selectedChartObj);
			this.RemoveEventAndClose();
		}

		private void cancel_Click(object sender, EventArgs e)
		{
			this.RemoveEventAndClose();
		}

		private void RemoveEventAndClose()
		{
			Core.activeChart = null;
			Core.selectedChartObj = null;
			Core.RemoveChartEvents();
			this.Dispose();
		}

		private void RepairChartForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing the window also resets Core's chart state and removes chart events.
			this.RemoveEventAndClose();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RepairChartForm));
			this.ok = new Button();
			this.uploadButton = new Button();
			this.cancel = new Button();
			this.chartNameTextBox = new TextBox();
			this.label1 = new Label();
			this.label2 = new Label();
			this.SuspendLayout();
			// 
			// ok
			// 
			resources.ApplyResources(this.ok, "ok");
			this.ok.Name = "ok";
			this.ok.UseVisualStyleBackColor = true;
			this.ok.Click += new EventHandler(this.ok_Click);
			// 
			// uploadButton
			// 
			resources.ApplyResources(this.uploadButton, "uploadButton");
			this.uploadButton.Name = "uploadButton";
			this.uploadButton.UseVisualStyleBackColor = true;
			this.uploadButton.Click += new EventHandler(this.uploadButton_Click);
			// 
			// cancel
			// 
			resources.ApplyResources(this.cancel, "cancel");
			this.cancel.Name = "cancel";
			this.cancel.UseVisualStyleBackColor = true;
			this.cancel.Click += new EventHandler(this.cancel_Click);
			// 
			// chartNameTextBox
			// 
			resources.ApplyResources(this.chartNameTextBox, "chartNameTextBox");
			this.chartNameTextBox.Name = "chartNameTextBox";
			this.chartNameTextBox.ReadOnly = true;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// RepairChartForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.chartNameTextBox);
			this.Controls.Add(this.cancel);
			this.Controls.Add(this.uploadButton);
			this.Controls.Add(this.ok);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "RepairChartForm";
			this.TopMost = true;
			this.FormClosing += new FormClosingEventHandler(this.RepairChartForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
