/*
 * Dialog that lets the user pick a ticker and a date range, then writes that ticker's quotes into
 * the active Excel worksheet at the current selection. The constructor fills the combo box from a
 * ticker list fetched through PipeBridge. The button handler turns the dates into milliseconds
 * since 1970 and calls BackgroundSync.WriteStockQuotes. When the range is live and the write
 * succeeds, it also stores a StockMetadata record on the sheet. The form disposes itself after
 * every click.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BELLERO.Client.Common;
using SheetExport;

namespace BELLERO.Client
{
    public partial class SpreadSheetStockForm : Form
    {
        /// <summary>
        /// Prefix of the worksheet custom property name; each live table is stored under this
        /// prefix followed by a new GUID.
        /// </summary>
        public const string STOCK_OJB_TAG = "bellero.stock.";

        public SpreadSheetStockForm()
        {
            InitializeComponent();

            // Requests the ticker list with an empty payload; the reply is parsed below as JSON
            // for a list of Ticker.
            String ticker_list = PipeBridge.SendRequest(
                BELLEROGetType.LIST_OF_TICKERS,
                "");

            // A reply that starts with resource string 11327 is handed to
            // Error.DeserializeException before any JSON parsing.
            if (ticker_list.StartsWith(StringResources.GetResourceString(11327)))
            {
                Error.DeserializeException(ticker_list);
            }

            List<Ticker> deserial_ticker = JsonConvert.DeserializeObject<List<Ticker>>(
                ticker_list,
                CustomPropertyHelper.JsonSettings);
            // Sorted by name for display; SelectedItem later yields the whole Ticker object, while
            // the value member is alfacode.
            this.comboBox1.DataSource = deserial_ticker.OrderBy(x => x.name).ToList();
            this.comboBox1.DisplayMember = "name";
            this.comboBox1.ValueMember = "alfacode";

            // Setting this raises CheckedChanged, so endstdtChanged runs and the end picker starts
            // out enabled.
            endstdtManual.Checked = true;
        }

        /// <summary>
        /// Shared handler for both radio buttons: the end picker can only be edited in manual mode,
        /// because live mode does not read its value.
        /// </summary>
        private void endstdtChanged(object sender, EventArgs e)
        {
            if (endstdtManual.Checked)
            {
                endDatePicker.Enabled = true;
            }
            else
            {
                endDatePicker.Enabled = false;
            }
        }

        private void buttonSeek_Click(object sender, EventArgs e)
        {
            try
            {
                Core.application.Cursor = NetOffice.ExcelApi.Enums.XlMousePointer.xlWait;

                // from dropdown menu
                Ticker ticker = (Ticker)this.comboBox1.SelectedItem;
                if (ticker == null)
                {
                    throw new LanlerioException(Strings.UNKNOWN_TICKER_ERROR);
                }

                NetOffice.ExcelApi.Workbook workbook = Core.application.ActiveWorkbook;

                if (workbook == null)
                {
                    Logger.Error("Defined workbook object == null");
                    throw new LanlerioNullWbException();
                }

                if (!(workbook.ActiveSheet is NetOffice.ExcelApi.Worksheet))
                {
                    Logger.Error("Defined active sheet object == null");
                    throw new LanlerioSheetCastException();
                }

                NetOffice.ExcelApi.Worksheet activeWorksheet = (NetOffice.ExcelApi.Worksheet)workbook.ActiveSheet;

                DateTime startPart = beginDatePicker.Value;
                // Drops the time of day so the range starts at midnight. Example: 2 Jan 1970 at
                // 15:30 becomes 86,400 seconds after the epoch, so start_time is 86,400,000.
                startPart = new System.DateTime(startPart.Year, startPart.Month, startPart.Day, 0, 0, 0);
                // The cast truncates to whole seconds before multiplying by 1000, and the picker's
                // local value is used with no time zone conversion.
                long start_time = (long)startPart.Subtract(new DateTime(1970, 1, 1)).TotalSeconds * 1000;
                long end_time = 0;

                if (!endstdtLive.Checked)
                {
                    // A manual end keeps the picker's full value, including its time of day.
                    end_time = (long)(endDatePicker.Value.Subtract(new DateTime(1970, 1, 1)).TotalSeconds) * 1000;
                }
                else
                {
                    // Live mode ends at 19:00 today, whatever date the end picker shows.
                    DateTime endPart = DateTime.Today;
                    endPart = new System.DateTime(endPart.Year, endPart.Month, endPart.Day, 19, 0, 0);
                    end_time = (long)(endPart.Subtract(new DateTime(1970, 1, 1)).TotalSeconds) * 1000;
                }

                NetOffice.ExcelApi.Range selection = (NetOffice.ExcelApi.Range)Core.application.Selection;

                // Passes the live choice as the last argument; the returned flag gates the
                // metadata step below.
                bool success = BackgroundSync.WriteStockQuotes(ticker, start_time, end_time, selection, activeWorksheet, true, endstdtLive.Checked);

                if (endstdtLive.Checked && success)
                {
                    // A new GUID keys each table, so repeated live requests on the same sheet get
                    // distinct property names.
                    String local_ID = Guid.NewGuid().ToString();
                    String jsonData = JsonConvert.SerializeObject(new StockMetadata(local_ID, ticker, start_time, end_time, selection.Row, selection.Column, activeWorksheet));
                    CustomPropertyHelper.SetCustomProperty(activeWorksheet, STOCK_OJB_TAG + local_ID, jsonData);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Error on clicking ticker form submitting button", ex);

                // Only LanlerioException is shown to the user; any other exception is only logged.
                if (ex is LanlerioException)
                {
                    this.TopMost = true;
                    Error.HandleException(ex, this);
                }
            }
            finally
            {
                // Runs on success and failure alike: the Excel cursor is restored and the form is
                // disposed, so it cannot be reused after one click.
                Core.application.Cursor = NetOffice.ExcelApi.Enums.XlMousePointer.xlDefault;
                this.Dispose();
            }
        }
    }
}
