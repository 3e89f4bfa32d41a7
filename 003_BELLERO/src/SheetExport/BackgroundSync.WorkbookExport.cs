/*
 * Produces a byte snapshot of the workbook behind a BELLERO object and supports related sheet
 * cleanup. ExportWorkbookBytes picks the workbook from the chart sheet or the worksheet and
 * reserves two temp files. When already on the dispatcher thread it runs SaveCopyAndReadBytes
 * directly; otherwise it hands the work to Core.Dispatch. SaveCopyAndReadBytes saves a copy to one
 * file, passes both paths to ExportSheetCopy, reads the other file's bytes and queues both files
 * for background deletion. CopySeriesRanges rewrites chart series formulas so their first three
 * references point at value-only copies laid out left to right on a target sheet, while
 * ClearStockSheet removes one per-item custom property from a sheet.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;
using System.IO;
using NetOffice.OfficeApi.Enums;
using NetOffice.ExcelApi.Enums;
using NetOffice.ExcelApi;
using OExcel = NetOffice.ExcelApi.Application;
using NetOffice;
using XlBordersIndex = NetOffice.ExcelApi.Enums.XlBordersIndex;

namespace SheetExport
{
    partial class BackgroundSync
    {
        /// <summary>
        /// The source path receives the SaveCopyAs output and the target path is read after
        /// ExportSheetCopy returns, so the result is whatever target holds at that point. Failures
        /// are logged and rethrown, and the finally block runs on every path.
        /// </summary>
        private static byte[] SaveCopyAndReadBytes(BELLERO.Client.BELLEROObj ssso, Workbook workbook, string source, string target)
        {
            byte[] retval = null;

            try
            {
                // Event hooks and Excel animations are switched off before the save. The inner
                // finally turns them back on whether the export succeeds, fails, or the delete
                // queueing itself throws.
                BELLERO.Client.Core.RemoveAllEvents();
                BELLERO.Client.Core.DisableAllExcelAnimations();

                workbook.SaveCopyAs(source);
                ExportSheetCopy(source, target, ssso);

                retval = File.ReadAllBytes(target);
                return retval;
            }
            catch (System.Exception ex)
            {
                BELLERO.Client.Logger.Error(StringResources.GetResourceString(46013), ex);
                throw ex;
            }
            finally
            {
                try
                {
                    BELLERO.Client.Logger.Info(StringResources.GetResourceString(46070) + target + StringResources.GetResourceString(10828) + source);
                    // Both temp files are queued for deletion rather than deleted inline, and
                    // TriggerBackgroundThreadActions starts the queue. This runs on success and on
                    // failure, so neither file is left for the caller to remove.
                    BELLERO.Client.Core.AddAction(new BELLERO.Client.Core.ActionBELLERO(BELLERO.Client.Common.BELLEROGetType.DeleteFile, target));
                    BELLERO.Client.Core.AddAction(new BELLERO.Client.Core.ActionBELLERO(BELLERO.Client.Common.BELLEROGetType.DeleteFile, source));
                    BELLERO.Client.Core.TriggerBackgroundThreadActions();
                }
                catch (System.Exception ex)
                {
                    // A failure while queueing is only logged. It does not replace an exception
                    // that is already leaving the try block.
                    BELLERO.Client.Logger.Info(StringResources.GetResourceString(46171), ex);
                }
                finally
                {
                    BELLERO.Client.Core.AddAllEvents();
                    BELLERO.Client.Core.EnableAllExcelAnimations();
                }
            }
        }

        /// <summary>
        /// targetRow stays fixed, while targetCol is advanced by the width of each pasted block and
        /// handed back through ref. A caller can therefore stack several charts' data side by side
        /// on wsTarget by passing the same counters again.
        /// </summary>
        private static void CopySeriesRanges(ChartObject co, Worksheet wsSource, Worksheet wsTarget, ref int targetRow, ref int targetCol)
        {
            // Each series has its own try, and the empty catch at the end means a series that
            // throws is skipped silently while the loop continues with the next.
            foreach (Series se in (SeriesCollection)co.Chart.SeriesCollection())
            {
                try
                {
                    String strRange = se.Formula;
                    // Series whose formula is null, empty or lacks the expected prefix are left
                    // untouched.
                    if (strRange == null || strRange.Length == 0 || !strRange.StartsWith(StringResources.GetResourceString(45373)))
                    {
                        continue;
                    }

                    // The formula is cut at the first '(' and the last ')'. For example,
                    // "=SERIES(a,b,c,1)" becomes "=SERIES(", "a,b,c,1" and ")". The comma split
                    // then yields four entries; only the first three are rewritten, and the rest
                    // rejoin unchanged.
                    var location = strRange.IndexOf('(');
                    var endlocation = strRange.LastIndexOf(')');
                    String[] ssa = new[] { strRange.Substring(0, location + 1), strRange.Substring(location + 1, endlocation - location - 1), strRange.Substring(endlocation) };
                    String[] seriesArgs = ssa[1].Split(',');

                    // The three blocks below are independent. A failing block logs a warning and
                    // leaves its argument and targetCol as they were, so later arguments are still
                    // copied. A formula with fewer than three arguments makes the missing index
                    // throw into that block's catch.
                    try //seriesArgs[0]
                    {
                        NetOffice.ExcelApi.Range source = null, target = null;
                        bool copied = false;
                        NetOffice.ExcelApi.Workbook wb = (NetOffice.ExcelApi.Workbook)wsSource.Parent;

                        try
                        {
                            // A reference containing the workbook marker is split on '[', ']' and
                            // '!'. For example, "[Book1.xlsx]Sheet1!$A$1:$A$10" gives "",
                            // "Book1.xlsx", "Sheet1", "$A$1:$A$10", and that range is looked up
                            // among all open workbooks. A sheet-qualified reference without it is
                            // resolved in the source sheet's own workbook after trimming single
                            // quotes. An unqualified address is read from wsSource.
                            if (seriesArgs[0].Contains(StringResources.GetResourceString(18551)))
                            {
                                if (seriesArgs[0].Contains(StringResources.GetResourceString(4920)))
                                {
                                    var tmp = seriesArgs[0].Split(new char[] { '[', ']', '!' });
                                    if (tmp[2].EndsWith(StringResources.GetResourceString(45376)))
                                    {
                                        tmp[2] = tmp[2].Substring(0, tmp[2].Length - 1);
                                    }
                                    source = ((Worksheet)BELLERO.Client.Core.application.Workbooks[tmp[1]].Worksheets[tmp[2]]).Range(tmp[3]);
                                }
                                else
                                {
                                    source = ((Worksheet)wb.Worksheets[seriesArgs[0].Split('!')[0].Trim(new char[] { '\'' })]).Range(seriesArgs[0].Split('!')[1]);
                                }
                            }
                            else
                            {
                                source = wsSource.Range(seriesArgs[0]);
                            }

                            // Pasting only values and number formats means the copied block holds
                            // no formulas that still point back to the source cells.
                            var v = source.Copy();

                            // The target block matches the source's size, starting at targetRow
                            // one column right of targetCol. For example, with targetRow 5,
                            // targetCol 2 and a 10×1 source, the block spans rows 5–14 in column
                            // 3. targetCol then becomes 3, so the next paste starts at column 4.
                            target = wsTarget.get_Range(wsTarget.Cells[targetRow, (targetCol + 1)], wsTarget.Cells[(targetRow - 1) + source.Rows.Count, targetCol + source.Columns.Count]);

                            var r = target.PasteSpecial(XlPasteType.xlPasteValuesAndNumberFormats);
                            // The argument is replaced by the target sheet name, the separator
                            // string and the pasted block's address, so the rebuilt formula reads
                            // from the copy.
                            seriesArgs[0] = wsTarget.Name + StringResources.GetResourceString(18551) + target.Address;
                            targetCol += source.Columns.Count;

                            copied = true;
                        }
                        catch (System.Exception ex)
                        {
                            BELLERO.Client.Logger.Warn(StringResources.GetResourceString(45379), ex);
                        }
                        finally
                        {
                            // Both ranges are disposed and nulled so the next block starts with no
                            // leftover references.
                            if (source != null)
                            {
                                source.Dispose();
                            }
                            if (target != null)
                            {
                                target.Dispose();
                            }
                            target = null;
                            source = null;
                        }

                        // Same resolve, copy, paste and rewrite steps for the second argument,
                        // with its own warning on failure.
                        try
                        {
                            if (seriesArgs[1].Contains(StringResources.GetResourceString(18551)))
                            {
                                if (seriesArgs[1].Contains(StringResources.GetResourceString(4920)))
                                {
                                    var tmp = seriesArgs[1].Split(new char[] { '[', ']', '!' });
                                    if (tmp[2].EndsWith(StringResources.GetResourceString(45376)))
                                    {
                                        tmp[2] = tmp[2].Substring(0, tmp[2].Length - 1);
                                    }
                                    source = ((Worksheet)BELLERO.Client.Core.application.Workbooks[tmp[1]].Worksheets[tmp[2]]).Range(tmp[3]);
                                }
                                else
                                {
                                    source = ((Worksheet)wb.Worksheets[seriesArgs[1].Split('!')[0].Trim(new char[] { '\'' })]).Range(seriesArgs[1].Split('!')[1]);
                                }
                            }
                            else
                            {
                                source = wsSource.Range(seriesArgs[1]);
                            }

                            var v = source.Copy();

                            target = wsTarget.get_Range(wsTarget.Cells[targetRow, (targetCol + 1)], wsTarget.Cells[(targetRow - 1) + source.Rows.Count, targetCol + source.Columns.Count]);
                            var r = target.PasteSpecial(XlPasteType.xlPasteValuesAndNumberFormats);

                            seriesArgs[1] = wsTarget.Name + StringResources.GetResourceString(18551) + target.Address;
                            targetCol += source.Columns.Count;
                            copied = true;
                        }
                        catch (System.Exception ex)
                        {
                            BELLERO.Client.Logger.Warn(StringResources.GetResourceString(45509), ex);
                        }
                        finally
                        {
                            if (source != null)
                            {
                                source.Dispose();
                            }
                            if (target != null)
                            {
                                target.Dispose();
                            }
                            target = null;
                            source = null;
                        }

                        // Same steps again for the third argument.
                        try
                        {
                            if (seriesArgs[2].Contains(StringResources.GetResourceString(18551)))
                            {
                                if (seriesArgs[2].Contains(StringResources.GetResourceString(4920)))
                                {
                                    var tmp = seriesArgs[2].Split(new char[] { '[', ']', '!' });
                                    if (tmp[2].EndsWith(StringResources.GetResourceString(45376)))
                                    {
                                        tmp[2] = tmp[2].Substring(0, tmp[2].Length - 1);
                                    }
                                    source = ((Worksheet)BELLERO.Client.Core.application.Workbooks[tmp[1]].Worksheets[tmp[2]]).Range(tmp[3]);
                                }
                                else
                                {
                                    source = ((Worksheet)wb.Worksheets[seriesArgs[2].Split('!')[0].Trim(new char[] { '\'' })]).Range(seriesArgs[2].Split('!')[1]);
                                }
                            }
                            else
                            {
                                source = wsSource.Range(seriesArgs[2]);
                            }

                            var v = source.Copy();

                            target = wsTarget.get_Range(wsTarget.Cells[targetRow, (targetCol + 1)], wsTarget.Cells[(targetRow - 1) + source.Rows.Count, targetCol + source.Columns.Count]);

                            var r = target.PasteSpecial(XlPasteType.xlPasteValuesAndNumberFormats);
                            seriesArgs[2] = wsTarget.Name + StringResources.GetResourceString(18551) + target.Address;
                            targetCol += source.Columns.Count;
                            copied = true;
                        }
                        catch (System.Exception ex)
                        {
                            BELLERO.Client.Logger.Warn(StringResources.GetResourceString(45645), ex);
                        }
                        finally
                        {
                            if (source != null)
                            {
                                source.Dispose();
                            }
                            if (target != null)
                            {
                                target.Dispose();
                            }
                            target = null;
                            source = null;
                        }

                        // The formula is written back only when at least one argument was copied.
                        // The arguments are rejoined with a resource separator and wrapped in the
                        // original prefix and suffix.
                        if (copied)
                        {
                            ssa[1] = string.Join(StringResources.GetResourceString(10487), seriesArgs);
                            se.Formula = string.Join("", ssa);
                        }

                        // wb is the parent of wsSource and is disposed after each series.
                        if (wb != null)
                        {
                            wb.Dispose();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // If a step outside the three blocks fails, such as assigning the rebuilt
                        // formula, the error is logged and the series' name, X values and values
                        // are each assigned their own current values.
                        BELLERO.Client.Logger.Error(StringResources.GetResourceString(45779), ex);
                        se.Name = se.Name;
                        se.XValues = se.XValues;
                        se.Values = se.Values;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns the bytes produced by the dispatcher-side export; when the work is dispatched,
        /// the result is the cast return value of Core.Dispatch.
        /// </summary>
        public static byte[] ExportWorkbookBytes(BELLERO.Client.BELLEROObj ssso)
        {
            BELLERO.Client.Logger.Info(StringResources.GetResourceString(45854));

            // GetTempFileName creates an empty file for each path, so both files exist before the
            // save. copyPath receives the saved copy and tmpPath the ExportSheetCopy output.
            string tmpPath = Path.GetTempFileName();

            string copyPath = Path.GetTempFileName();

            Workbook workbook2 = null;
            // When a chart sheet is set, its workbook is used instead of the worksheet's.
            if (ssso.wsChart == null)
            {
                workbook2 = (Workbook)(ssso.ws.Parent);
            }
            else
            {
                workbook2 = (Workbook)(ssso.wsChart.Parent);
            }
            byte[] retval = null;
            // An empty Path means the workbook has never been stored on disk. If such a workbook
            // reports Saved, the flag is cleared before the copy is made.
            if (workbook2.Path == "")
            {
                if (workbook2.Saved)
                {
                    workbook2.Saved = false;
                }
            }

            BELLERO.Client.Logger.Info(StringResources.GetResourceString(45887) + copyPath);
            // On the dispatcher thread the export runs inline; copyPath is passed as the save
            // location and tmpPath as the file that is read back.
            if (System.Threading.Thread.CurrentThread == BELLERO.Client.Core.dispatcher.Thread)
            {
                retval = SaveCopyAndReadBytes(ssso, workbook2, copyPath, tmpPath);
            }
            else
            {
                // Off the dispatcher thread, ssso, the workbook and both paths (copy first, then
                // temp) go to Core.Dispatch along with clipboardUpdateHandler.
                retval = (byte[])BELLERO.Client.Core.Dispatch(clipboardUpdateHandler, ssso, new object[] { workbook2, copyPath, tmpPath });
            }

            BELLERO.Client.Logger.Info(StringResources.GetResourceString(45984));
            return retval;
        }


        /// <summary>
        /// The property name is a resource prefix followed by md.localId, so each item on the sheet
        /// has its own property to delete. Errors are logged and swallowed, so the caller continues
        /// even if the property is absent or the delete fails.
        /// </summary>
        internal static void ClearStockSheet(BELLERO.Client.StockMetadata md)
        {
            try
            {
                CustomPropertyHelper.DeleteCustomProperty(md.ws, StringResources.GetResourceString(34195) + md.localId);
            }
            catch (System.Exception ex)
            {
                BELLERO.Client.Logger.Error(StringResources.GetResourceString(46278), ex);
            }
        }
    }
}
