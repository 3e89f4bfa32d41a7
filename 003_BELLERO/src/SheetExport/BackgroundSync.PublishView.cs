using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using BELLERO.Client;
using BELLERO.Client.Common;
using NetOffice.ExcelApi;
using Newtonsoft.Json;
namespace SheetExport
{
    internal partial class BackgroundSync
    {
        /// <summary>
        /// Shares a range, a whole sheet (rows and cols -1) or a chart: builds the object, checks
        /// it, pushes its data and workbook, registers it on the sheet and queues its creation
        /// event and subscription. Returns 0, -1 when a check refuses or an error occurs, -2 when
        /// the user aborts. Other LanlerioExceptions are rethrown for the caller to show.
        /// </summary>
        public static int PublishView(ObjType type, UserObj user, string recipients, string description, Range range, Range cellsRange, bool isWNew, bool isAutomatic, out BELLEROObj obj, ChartObject chartObj, Chart chartSheet, ViewState state, string comment)
        {
            obj = null;
            try
            {
                BELLEROObj created;
                if (chartObj != null || chartSheet != null)
                {
                    // A chart sheet's objects are bound to the hidden sheet that
                    // Core.UI_SheetActivateEventHandler keeps for it.
                    Worksheet chartWs = chartObj != null ? (Worksheet)chartObj.Parent
                        : (Worksheet)((Workbook)chartSheet.Parent).Worksheets[StringResources.GetResourceString(4080)];
                    created = new BELLEROObj(chartWs, description, user, recipients, type, isAutomatic, null, chartObj, chartSheet);
                }
                else
                {
                    if (cellsRange == null)
                    {
                        throw new LanlerioException(Strings.PARTIAL_RANGE_ERROR);
                    }
                    Worksheet ws = cellsRange.Worksheet;
                    if (RibbonCommands.IsWholeSheetRange(cellsRange))
                    {
                        created = new BELLEROObj(ws, description, user, recipients, -1, -1, type, isAutomatic, 1, 1, null, false, null, false);
                        created.partialType = PartialType.FULL_SHEET;
                    }
                    else
                    {
                        created = new BELLEROObj(ws, description, user, recipients, cellsRange.Rows.Count, cellsRange.Columns.Count, type, isAutomatic, cellsRange.Row, cellsRange.Column, null, false, null, false);
                        created.partialType = PartialType.INTERVAL;
                        created.is_table = cellsRange.ListObject != null;
                    }
                }
                created.state = state;
                created.comment = comment;
                created.readOnlyMode = false;

                if (ValidateRangeExport(created, range, true, 0) == -1)
                {
                    return -1;
                }
                // The conflict check compares cell ranges; a chart has none.
                if (created.partialType != PartialType.CHART)
                {
                    CheckImportConflicts(created);
                }

                ResponsePutData putData = BuildPutData(created, true);
                byte[] content = ExportWorkbookBytes(created);
                PushResponse response = API.push(created, content, putData);
                created.id = response.viewId;
                created.view_server = response.viewServer;
                created.encrypted = response.isEncrypt;
                // As after a republish: one below the next free number the server reports.
                created.sequenceNumber = response.nextSeqNumAvailable - 1;
                PushTracker.MarkPushed(created);

                lock (BELLEROObj.BELLEROObjListLocker)
                {
                    BELLEROObj.AddBELLEROObjListInternal(created);
                    BELLEROObj.SaveBELLEROObjListInternal(created);
                }
                lock (Core.memoryDelta)
                {
                    created.needUpdate = NeedUpdate.NONE;
                    Core.memoryDelta.Add(created.localId, new List<FileBlob>());
                }
                Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.CREATE, created));
                Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.SUBSCRIBE, JsonConvert.SerializeObject(new ClientSubscribeRequest(BELLEROGetType.SUBSCRIBE, created.id, created.view_server, created.type))));
                if (state == ViewState.PUBLISHED)
                {
                    Core.AddAction(new Core.ActionBELLERO(BELLEROGetType.PUBLISH, created));
                }
                Core.TriggerBackgroundThreadActions();
                if (Addin.myUserControl != null)
                {
                    Addin.myUserControl.populateSyncTreeView(true);
                }
                obj = created;
                return 0;
            }
            catch (LanlerioAbortException e)
            {
                Logger.Info("[PublishView] aborted: " + e.Message);
                return -2;
            }
            catch (LanlerioException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error("[PublishView]", e);
                return -1;
            }
        }

        /// <summary>
        /// Applies a downloaded table-metadata side file (the JSON table list a full-sheet push
        /// sends, plain or gzip-compressed) to the tables held in tables, on the Excel thread.
        /// </summary>
        public static void SyncTables(BELLEROObj obj, Dictionary<string, Table> tables, string filePath)
        {
            string tableMetadata;
            using (Stream file = File.OpenRead(filePath))
            {
                byte[] head = new byte[2];
                int read = file.Read(head, 0, 2);
                file.Position = 0;
                // 0x1F 0x8B starts a gzip stream whatever the file is called.
                Stream input = (read == 2 && head[0] == 0x1f && head[1] == 0x8b) ? (Stream)new GZipStream(file, CompressionMode.Decompress) : file;
                using (StreamReader reader = new StreamReader(input, Encoding.UTF8))
                {
                    tableMetadata = reader.ReadToEnd();
                }
            }
            if (Thread.CurrentThread == Core.dispatcher.Thread)
            {
                SyncTablesCore(obj, tables, tableMetadata);
            }
            else
            {
                Core.Dispatch(clipboardWatcherHandler, obj, tables, tableMetadata);
            }
        }

        /// <summary>
        /// For each listed table that is held (keyed by its original name), sets the place where
        /// ApplyPullResponse puts it back and the held table's header, totals and style options.
        /// Errors are logged; the tables keep what they had.
        /// </summary>
        private static void SyncTablesCore(BELLEROObj obj, Dictionary<string, Table> tables, string tableMetadata)
        {
            if (tables == null || string.IsNullOrEmpty(tableMetadata))
            {
                return;
            }
            try
            {
                List<Table> listed = JsonConvert.DeserializeObject<List<Table>>(tableMetadata);
                if (listed == null)
                {
                    return;
                }
                foreach (Table meta in listed)
                {
                    Table held;
                    if (meta.originalName == null || !tables.TryGetValue(meta.originalName, out held))
                    {
                        continue;
                    }
                    held.row = meta.row;
                    held.col = meta.col;
                    held.rows = meta.rows;
                    held.cols = meta.cols;
                    if (held.Sheet == null || held.Sheet.ListObjects.Count == 0)
                    {
                        continue;
                    }
                    ListObject listObject = held.Sheet.ListObjects[1];
                    listObject.ShowHeaders = meta.ShowHeaders;
                    listObject.ShowTotals = meta.ShowTotals;
                    listObject.ShowTableStyleColumnStripes = meta.ShowTableStyleColumnStripes;
                    listObject.ShowTableStyleFirstColumn = meta.ShowTableStyleFirstColumn;
                    listObject.ShowTableStyleLastColumn = meta.ShowTableStyleLastColumn;
                    listObject.ShowTableStyleRowStripes = meta.ShowTableStyleRowStripes;
                    if (meta.ShowHeaders && listObject.ShowAutoFilter && !Addin.IsOffice2007 && !Addin.IsOffice2010)
                    {
                        listObject.ShowAutoFilterDropDown = meta.ShowAutoFilterDropDown;
                    }
                    if (meta.TableStyle != null && (meta.TableStyle.Contains(NAMES.TABLE_STYLE_LIGHT) || meta.TableStyle.Contains(NAMES.TABLE_STYLE_DARK) || meta.TableStyle.Contains(NAMES.TABLE_STYLE_MEDIUM)))
                    {
                        listObject.TableStyle = meta.TableStyle;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("[SyncTables]", e);
            }
        }

        /// <summary>
        /// Brings a live stock range up to date: writes its quotes from its start time to today's
        /// close (19:00) at its anchor cell and stores the new end time in its sheet property.
        /// Returns whether the quotes were written.
        /// </summary>
        public static bool SaveStockChart(StockMetadata md)
        {
            DateTime close = DateTime.Today.AddHours(19);
            long end_time = (long)close.Subtract(new DateTime(1970, 1, 1)).TotalSeconds * 1000;
            Range anchor = md.ws.Cells[md.first_row, md.first_column];
            bool written = WriteStockQuotes(md.ticker, md.start_time, end_time, anchor, md.ws, true, true);
            if (written)
            {
                md.last_time = end_time;
                CustomPropertyHelper.SetCustomProperty(md.ws, SpreadSheetStockForm.STOCK_OJB_TAG + md.localId, JsonConvert.SerializeObject(md));
            }
            return written;
        }

        /// <summary>
        /// Asks the tray program for the ticker's quotes between the two times (ms since 1970) and
        /// writes them from the selection's top-left cell: a header row when writeHeader is set,
        /// then one row per quote (time, open, close, min, max, quantity). A live range is the one
        /// SaveStockChart later rewrites from the same anchor.
        /// </summary>
        public static bool WriteStockQuotes(Ticker ticker, long startMs, long endMs, Range selection, Worksheet ws, bool writeHeader, bool live)
        {
            string reply = PipeBridge.SendRequest(BELLEROGetType.GET_CUSTOM_STOCK, JsonConvert.SerializeObject(new CustomTicker(ticker.isin, startMs, endMs)));
            if (string.IsNullOrEmpty(reply))
            {
                Logger.Error("[WriteStockQuotes] no reply for " + ticker.isin);
                return false;
            }
            if (reply.StartsWith(Error.ERROR_RESPONSE))
            {
                Error.DeserializeException(reply);
            }
            List<TickerMatrix> quotes = JsonConvert.DeserializeObject<List<TickerMatrix>>(reply, CustomPropertyHelper.JsonSettings);
            if (quotes == null)
            {
                return false;
            }
            int headerRows = writeHeader ? 1 : 0;
            object[,] grid = (object[,])Array.CreateInstance(typeof(object), new[] { quotes.Count + headerRows, 6 }, new[] { 1, 1 });
            if (writeHeader)
            {
                grid[1, 1] = ticker.name;
                grid[1, 2] = "Open";
                grid[1, 3] = "Close";
                grid[1, 4] = "Min";
                grid[1, 5] = "Max";
                grid[1, 6] = "Quantity";
            }
            DateTime epoch = new DateTime(1970, 1, 1);
            for (int i = 0; i < quotes.Count; i++)
            {
                TickerMatrix q = quotes[i];
                int row = i + 1 + headerRows;
                grid[row, 1] = epoch.AddMilliseconds(q.timestamp).ToOADate();
                grid[row, 2] = q.open;
                grid[row, 3] = q.close;
                grid[row, 4] = q.min;
                grid[row, 5] = q.max;
                grid[row, 6] = q.totQuantity;
            }
            int firstRow = selection.Row;
            int firstCol = selection.Column;
            if (grid.GetLength(0) == 0)
            {
                return true;
            }
            Range target = ws.get_Range(ws.Cells[firstRow, firstCol], ws.Cells[firstRow + grid.GetLength(0) - 1, firstCol + 5]);
            target.Value2 = grid;
            ws.get_Range(ws.Cells[firstRow + headerRows, firstCol], ws.Cells[firstRow + grid.GetLength(0) - 1, firstCol]).NumberFormat = "yyyy-mm-dd hh:mm";
            return true;
        }

        /// <summary>
        /// Opens the tutorial workbook (the Template01 sample) from a temporary copy.
        /// </summary>
        public static void OpenTemplateWorkbook()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xlsx");
            File.WriteAllBytes(path, EmbeddedResources.Template01);
            Core.application.Workbooks.Open(path);
        }
    }
}
