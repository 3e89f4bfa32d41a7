using System;
using System.Linq;
using System.Xml.Linq;
using BELLERO.Client;
using BELLERO.Client.Common;
using NetOffice.OfficeApi;
using Xunit;
using Excel = NetOffice.ExcelApi;

namespace BELLERO.Tests
{
    /// <summary>
    /// Ribbon jobs on the objects of a sheet, in the Excel stand-in host: a select-menu item
    /// selects its object's range, and the highlight toggle colours the shared cells and gives
    /// them their own fill back.
    /// </summary>
    [Collection("BELLERO config")]
    public class AddinCommandTests : IClassFixture<ExcelHostFixture>
    {
        private readonly ExcelHostFixture host;

        public AddinCommandTests(ExcelHostFixture fixture)
        {
            host = fixture;
            ExcelHostFixture.SignIn();
        }

        private static IRibbonControl C(string id, string tag = null) { return new IRibbonControl(id, tag); }

        /// <summary>A new sheet with a view of B2:C4 received by the signed-in user.</summary>
        private Excel.Worksheet SheetWithSharedRange(out BELLEROObj obj)
        {
            BELLEROObj created = null;
            Excel.Worksheet ws = host.Run(() =>
            {
                Excel.Worksheet sheet = (Excel.Worksheet)host.App.Workbooks.Add().ActiveSheet;
                created = ExcelHostFixture.NewObject(sheet, ObjType.Standalone, "sales figures");
                created.Save(true, false);
                lock (BELLEROObj.BELLEROObjListLocker)
                {
                    BELLEROObj.AddBELLEROObjListInternal(created);
                }
                Addin.Select2007(BELLEROObj.GetObjListInternal());
                return sheet;
            });
            obj = created;
            return ws;
        }

        [Fact]
        public void Select_menu_item_selects_the_range_of_its_object()
        {
            BELLEROObj obj;
            Excel.Worksheet ws = SheetWithSharedRange(out obj);
            XElement item = XElement.Parse(host.Run(() => host.Addin.GetContentSelect(C(Constants.RIBBON_SELECT2))))
                .Elements().Single(e => e.Name.LocalName == "button" && e.Attribute("tag").Value == obj.GetLocalKey());
            Assert.Equal("OnSelectAction", item.Attribute("onAction").Value);

            host.Run(() => ((Excel.Range)ws.Cells[6, 5]).Select());
            host.Run(() => host.Addin.OnSelectAction(C(item.Attribute("id").Value, item.Attribute("tag").Value)));
            Assert.Equal("B2:C4", host.Run(() => ((Excel.Range)host.App.Selection).Address(false, false)));

            // An object whose chart was lost opens the repair form instead, which takes the name
            // of the chart the user then activates.
            obj.errorChart = true;
            host.Run(() => host.Addin.OnSelectAction(C(item.Attribute("id").Value, item.Attribute("tag").Value)));
            RepairChartForm repair = SheetExport.RibbonCommands.ActiveRepairForm;
            Assert.True(repair != null && repair.Visible && !repair.ok.Enabled);
            // The first activation of a chart sheet adds the add-in's hidden sheet, the second
            // stays on the chart.
            var chart = host.Run(() => (Excel.Chart)((Excel.Workbook)ws.Parent).Charts.Add());
            host.Run(() => chart.Activate());
            Assert.Equal(chart.Name, repair.chartNameTextBox.Text);
            Assert.True(repair.ok.Enabled);
            host.Run(() => repair.Close());
        }

        [Fact]
        public void Highlight_colours_shared_cells_and_turning_it_off_restores_their_fill()
        {
            BELLEROObj obj;
            Excel.Worksheet ws = SheetWithSharedRange(out obj);
            host.Run(() => ((Excel.Range)ws.Cells[2, 2]).Interior.Color = 255);
            IRibbonControl toggle = C(Constants.RIBBON_MS_HIGHLIGHTED);

            host.Run(() => host.Addin.OnActionToggle(toggle, true));
            Assert.True(host.Addin.getTogglePressed(toggle));
            Assert.Equal(0x99FFFF, Convert.ToInt32(host.Run(() => ((Excel.Range)ws.Cells[2, 2]).Interior.Color)));
            Assert.Equal(0x99FFFF, Convert.ToInt32(host.Run(() => ((Excel.Range)ws.Cells[4, 3]).Interior.Color)));
            Assert.Null(host.Run(() => ((Excel.Range)ws.Cells[6, 5]).Interior.Color));

            host.Run(() => host.Addin.OnActionToggle(toggle, false));
            Assert.False(host.Addin.getTogglePressed(toggle));
            Assert.Equal(255, Convert.ToInt32(host.Run(() => ((Excel.Range)ws.Cells[2, 2]).Interior.Color)));
            Assert.Null(host.Run(() => ((Excel.Range)ws.Cells[4, 3]).Interior.Color));
        }

        [Fact]
        public void Sharing_a_selected_range_table_or_chart_sheet_reaches_the_pipe()
        {
            Excel.Worksheet ws = host.Run(() => (Excel.Worksheet)host.App.Workbooks.Add().ActiveSheet);
            var selections = new Action[]
            {
                () => { ws.Cells[2, 2].Value = "north"; ws.Cells[3, 3].Value = 12.5; ws.get_Range("B2:C4").Select(); },
                () => { ws.ListObjects.Add(Excel.Enums.XlListObjectSourceType.xlSrcRange, ws.get_Range("E2:F3")); ws.get_Range("E2:F3").Select(); },
                // The first activation of a chart sheet adds the add-in's hidden sheet, the
                // second stays on the chart.
                () => { var chart = (Excel.Chart)((Excel.Workbook)ws.Parent).Charts.Add(); chart.Activate(); },
            };
            foreach (Action select in selections)
            {
                host.Run(select);
                // The object's data is built (BuildPutData), the workbook copy exported and both
                // pushed; the tray program's pipe can't be met here, so its error is what the
                // user sees.
                host.Run(() => host.Addin.OnAction(C(Constants.RIBBON_VIEWS_CREATE)), ExcelHostFixture.Drive<ConfigureOutObjectForm>(f =>
                {
                    f.recipient.Text = "ann@example.com";
                    f.description.Text = "sales";
                    ExcelHostFixture.Field<System.Windows.Forms.Button>(f, "okButton").PerformClick();
                }));
                Assert.True(host.Shown.Any(d => d.Contains(Strings.ERROR_NOTIFY_STATUS)), "ribbon: " + string.Join(" | ", host.Shown));
            }
        }
    }
}
