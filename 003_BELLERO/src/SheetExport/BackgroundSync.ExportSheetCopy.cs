/*
 * Builds a standalone .xlsx file at targetPath that holds one part of the workbook at sourcePath:
 * a whole sheet, a block of cells, or one chart, as chosen by target. The source is opened through
 * the shared Core.application and a fresh workbook is added. The chosen part is copied, cut or
 * pasted into the new workbook's first sheet, and charts get a very hidden helper sheet filled by
 * CopySeriesRanges. Workbook names that fall inside the exported part are collected, rebuilt in
 * the new workbook, and joined into target.namesList with "_SEP_" between them. The finally block
 * closes both workbooks without saving them and releases the COM wrappers, so the source file on
 * disk is not changed by the cuts and edits made here.
 */
namespace SheetExport
{
    using NetOffice.ExcelApi;
    using NetOffice.ExcelApi.Enums;
    using BELLERO.Client;
    using BELLERO.Client.Common;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    internal partial class BackgroundSync
    {
        /// <summary>
        /// Any failure is logged and rethrown to the caller. On success, the only lasting effects
        /// outside Excel are the file written at targetPath and the new value of target.namesList.
        /// </summary>
        private static void ExportSheetCopy(string sourcePath, string targetPath, BELLERO.Client.BELLEROObj target)
        {
            Logger.Info("Export workbook part to file for upload");
            // These wrappers are declared outside the try so the finally block can close and
            // dispose whichever of them were created before a failure.
            NetOffice.ExcelApi.Workbook workbook = null;
            NetOffice.ExcelApi.Workbook workbook2 = null;
            NetOffice.ExcelApi.Worksheet worksheet = null;
            NetOffice.ExcelApi.Worksheet worksheet2 = null;
            NetOffice.ExcelApi.Range range = null;
            NetOffice.ExcelApi.ChartObject chartObject = null;
            NetOffice.ExcelApi.Chart chart = null;
            NetOffice.ExcelApi.Workbooks workbooks = null;
            NetOffice.ExcelApi.Names names = null;
            NetOffice.ExcelApi.Names names2 = null;
            try
            {
                workbooks = Core.application.Workbooks;
                workbook = workbooks.Open(sourcePath, Missing.Value, false);
                Worksheet worksheet3 = target.ws;
                if (target.partialType != PartialType.CHART)
                {
                    // The sheet is looked up by the name of target.ws in the workbook just opened
                    // from sourcePath, so a sheet with that name must exist there; if it does not,
                    // the indexer fails and the outer catch logs and rethrows. Chart exports skip
                    // this lookup and keep worksheet null.
                    worksheet = (Worksheet)workbook.Worksheets[worksheet3.Name];
                }
                workbook2 = workbooks.Add(1);
                workbook.Activate();
                // Sheet 1 of the new workbook is the paste target for every part type; the
                // FULL_SHEET branch replaces it with the copied sheet.
                worksheet2 = (Worksheet)workbook2.Sheets[1];
                if (target.partialType == PartialType.CHART)
                {
                    try
                    {
                        // Any failure while reaching the chart, including the explicit throw
                        // inside this try, comes out as LanlerioDeleteChartException.
                        if (target.chartObject != (NetOffice.ExcelApi.ChartObject)null)
                        {
                            // The chart is only captured here; it is copied into the new workbook
                            // further down, after the name handling.
                            chartObject = target.chartObject;
                        }
                        else if (target.wsChart != (NetOffice.ExcelApi.Chart)null)
                        {
                            chart = target.wsChart;
                        }
                        else
                        {
                            throw new LanlerioDeleteChartException();
                        }
                    }
                    catch
                    {
                        throw new LanlerioDeleteChartException();
                    }
                }
                else if (target.partialType == PartialType.FULL_SHEET)
                {
                    // The sheet is copied after the last sheet of the new workbook, and then the
                    // blank first sheet is deleted, so the copy becomes index 1 and worksheet2
                    // points at it.
                    worksheet.Copy(Type.Missing, workbook2.Sheets[workbook2.Sheets.Count]);
                    (workbook2.Worksheets[1] as Worksheet).Delete();
                    worksheet2 = (Worksheet)workbook2.Worksheets[1];
                    // The hidden helper sheet is created only when the copied sheet holds embedded
                    // charts, and one sheet serves all of them.
                    if (((ChartObjects)worksheet2.ChartObjects()).Count > 0)
                    {
                        Worksheet worksheet4 = null;
                        worksheet4 = (Worksheet)workbook2.Worksheets.Add(null, workbook2.Worksheets[workbook2.Worksheets.Count]);
                        worksheet2.Activate();
                        // The helper sheet is made very hidden, so the Excel UI cannot unhide it,
                        // and it is given a name that contains "_REF". The name loops below skip
                        // names containing "_REF", and the FULL_SHEET name loop uses the same
                        // filter.
                        worksheet4.Visible = XlSheetVisibility.xlSheetVeryHidden;
                        string text1 = "_REFex_REF_";
                        SetSafeSheetName(worksheet4, text1);
                        int num1 = 1;
                        int pos = 0;
                        // num1 and pos are passed by ref and are not reset between charts, so each
                        // CopySeriesRanges call continues from where the previous chart left the
                        // counters on the shared helper sheet.
                        foreach (NetOffice.ExcelApi.ChartObject chartObject2 in (ChartObjects)worksheet2.ChartObjects())
                        {
                            if (chartObject2.Chart.HasTitle)
                            {
                                // Writing each title's current text back onto itself stores that
                                // text in the copy as a literal value. The same is done for axis
                                // titles below.
                                chartObject2.Chart.ChartTitle.Text = chartObject2.Chart.ChartTitle.Text;
                            }
                            foreach (NetOffice.ExcelApi.Axis axis in (Axes)chartObject2.Chart.Axes())
                            {
                                if (axis.HasTitle)
                                {
                                    axis.AxisTitle.Text = axis.AxisTitle.Text;
                                }
                            }
                            CopySeriesRanges(chartObject2, worksheet2, worksheet4, ref num1, ref pos);
                        }
                    }
                    if (target.type == ObjType.RANGE)
                    {
                        // For RANGE objects, the whole used range is copied and pasted onto itself
                        // as values and number formats. This replaces formulas with their results
                        // and keeps the display formats.
                        NetOffice.ExcelApi.Range range2 = worksheet2.UsedRange;
                        object obj2 = range2.Copy();
                        worksheet2.Cells[range2.Row, range2.Column].PasteSpecial(XlPasteType.xlPasteValuesAndNumberFormats);
                    }
                    // After the copy, BELLERO objects and stock metadata are stripped from the
                    // exported sheet. The metadata list is cleared once each entry has been
                    // handled.
                    BELLEROObj.RemoveAll(worksheet2);
                    List<StockMetadata> list = CustomPropertyHelper.LoadStockMetadata(worksheet2);
                    foreach (StockMetadata metadata in list)
                    {
                        ClearStockSheet(metadata);
                    }
                    list.Clear();
                    range = null;
                }
                else if (target.type == ObjType.RANGE)
                {
                    // The block starts at firstRow/firstCol and spans remoteRows by remoteCols,
                    // limited to visible cells. For example, firstRow 3, firstCol 2, remoteRows 4
                    // and remoteCols 5 give B3:F6, minus any hidden rows or columns.
                    range = worksheet.get_Range(worksheet.Cells[target.firstRow, target.firstCol], worksheet.Cells[(target.firstRow + target.remoteRows) - 1, (target.firstCol + target.remoteCols) - 1]).SpecialCells(XlCellType.xlCellTypeVisible, Type.Missing);
                }
                else if (target.partialType == PartialType.INTERVAL)
                {
                    // INTERVAL uses rows/cols rather than remoteRows/remoteCols for the size. For
                    // example, firstRow 3, firstCol 2, rows 4 and cols 5 give B3:F6, hidden cells
                    // included.
                    range = worksheet.get_Range(worksheet.Cells[target.firstRow, target.firstCol], worksheet.Cells[(target.firstRow + target.rows) - 1, (target.firstCol + target.cols) - 1]);
                }
                Logger.Debug("Decl local names");
                // list2 holds the source names that will be recreated in the new workbook.
                // namesList builds the "_SEP_"-joined text stored on target; for example, names A
                // and B give "A_SEP_B".
                List<NamedReference> list2 = new List<NamedReference>();
                string namesList = "";
                if (target.partialType != PartialType.CHART)
                {
                    if (target.partialType == PartialType.FULL_SHEET)
                    {
                        names2 = workbook2.Names;
                        if (names2 != (NetOffice.ExcelApi.Names)null)
                        {
                            foreach (NetOffice.ExcelApi.Name name in names2)
                            {
                                if (name != (NetOffice.ExcelApi.Name)null)
                                {
                                    // Names containing "_REF" are left in place and are never
                                    // listed. This keeps the helper-sheet names apart from user
                                    // names in every loop of this method.
                                    if ((name.Name != null) && !name.Name.Contains("_REF"))
                                    {
                                        try
                                        {
                                            // Temporary names are deleted from the copy whether
                                            // the marker appears in the name or in its formula, in
                                            // either local or invariant form.
                                            if ((name.Name.Contains("CustomTempName") || name.NameLocal.Contains("CustomTempName")) || ((name.RefersTo.ToString().Contains("CustomTempName") || name.RefersToLocal.ToString().Contains("CustomTempName"))))
                                            {
                                                name.Delete();
                                                continue;
                                            }
                                            // Each remaining name is evaluated. Names that resolve
                                            // to a #NAME? error are deleted from the copy. Any
                                            // other result is listed, including other error values
                                            // such as #REF!.
                                            object obj3 = Core.application.Evaluate(name.RefersTo);
                                            if (Core.IsXLCVErr(obj3, Core.CVErrEnum.ErrName))
                                            {
                                                name.Delete();
                                            }
                                            else
                                            {
                                                if (!namesList.Equals(""))
                                                {
                                                    namesList = namesList + "_SEP_";
                                                }
                                                namesList = namesList + name.Name;
                                            }
                                            try
                                            {
                                                // When the evaluated result is a Range, its COM
                                                // wrapper is released. Both paths continue to the
                                                // next name, so the Debug log below is reached only
                                                // when the earlier checks or Evaluate throw.
                                                if ((obj3 != null) && (obj3 is NetOffice.ExcelApi.Range))
                                                {
                                                    ((NetOffice.ExcelApi.Range)obj3).Dispose();
                                                }
                                                continue;
                                            }
                                            catch
                                            {
                                                continue;
                                            }
                                        }
                                        catch
                                        {
                                            Logger.Debug("Not used name: " + name.Name);
                                        }
                                    }
                                }
                            }
                            names2.Dispose();
                            names2 = null;
                        }
                    }
                    else
                    {
                        names2 = workbook.Names;
                        if (names2 != (NetOffice.ExcelApi.Names)null)
                        {
                            // The Application wrapper comes from target.ws so that Intersect can
                            // be called. It is disposed once after the loop, together with
                            // worksheet5.
                            Application application = ((NetOffice.ExcelApi.Worksheet)target.ws).Application;
                            Worksheet worksheet5 = range.Worksheet;
                            foreach (NetOffice.ExcelApi.Name name in names2)
                            {
                                if (name != (NetOffice.ExcelApi.Name)null)
                                {
                                    if ((name.Name != null) && !name.Name.Contains("_REF"))
                                    {
                                        Range selection = null;
                                        try
                                        {
                                            // A name that does not refer to a plain range, such as
                                            // a constant or a formula, makes RefersToRange throw.
                                            // Such names are skipped without being collected.
                                            selection = name.RefersToRange;
                                        }
                                        catch
                                        {
                                            Logger.Debug("Out of selection modified area or error: " + name.Name + " not backup");
                                            continue;
                                        }
                                        Worksheet parent = selection.Worksheet;
                                        // Only names on the same sheet as the exported block can
                                        // be inside it, so names on other sheets are skipped
                                        // before the intersection is computed.
                                        if ((selection != (NetOffice.ExcelApi.Range)null) && parent.Name.Equals(worksheet5.Name))
                                        {
                                            Range range5 = application.Intersect(selection, range);
                                            // A name is kept only if its intersection with the
                                            // block has as many rows and columns as the name
                                            // itself, which means the name lies wholly inside the
                                            // block. With the block B2:D10, C3:C5 is kept because
                                            // the intersection is 3x1 for both. C9:C12 is dropped
                                            // because the intersection C9:C10 has 2 rows against
                                            // 4. Intersect returns null when there is no overlap.
                                            if ((range5 != (NetOffice.ExcelApi.Range)null) && (range5.Rows.Count == selection.Rows.Count))
                                            {
                                                if (range5.Columns.Count == selection.Columns.Count)
                                                {
                                                    NamedReference item = new NamedReference(name.Name, name.NameLocal, name.RefersTo.ToString(), name.RefersToLocal.ToString());
                                                    // The offsets 1 - Row and 1 - Column are the shift
                                                    // that moves the block's top-left cell to A1, which
                                                    // is where the block is pasted later. A block
                                                    // starting at C5 gives -4 and -2. The bool result is
                                                    // not used, so the item is added either way.
                                                    bool flag2 = item.TryCaptureReference(target.ws, 1 - range.Row, 1 - range.Column);
                                                    list2.Add(item);
                                                    if (!namesList.Equals(""))
                                                    {
                                                        namesList = namesList + "_SEP_";
                                                    }
                                                    namesList = namesList + name.Name;
                                                }
                                            }
                                            if (range5 != (NetOffice.ExcelApi.Range)null)
                                            {
                                                range5.Dispose();
                                            }
                                        }
                                        if (selection != (NetOffice.ExcelApi.Range)null)
                                        {
                                            selection.Dispose();
                                        }
                                        if (parent != (NetOffice.ExcelApi.Worksheet)null)
                                        {
                                            parent.Dispose();
                                        }
                                    }
                                }
                            }
                            if (worksheet5 != (NetOffice.ExcelApi.Worksheet)null)
                            {
                                worksheet5.Dispose();
                            }
                            if (application != (NetOffice.ExcelApi.Application)null)
                            {
                                application.Dispose();
                            }
                            names2.Dispose();
                            names2 = null;
                        }
                    }
                }
                // For charts, and for FULL_SHEET exports where every name was filtered out,
                // target.namesList is set to the empty string.
                target.namesList = namesList;
                Logger.Debug("ws.namesList: " + target.namesList);
                if (range != (NetOffice.ExcelApi.Range)null)
                {
                    if (target.type == ObjType.RANGE)
                    {
                        // The block is first copied in full to A1 of the new workbook to bring
                        // over formats and layout. If A1 then lies in a table, the table is turned
                        // back into a plain range. The second copy pastes values and number
                        // formats over the same cells, so formulas become their results.
                        object obj5 = range.Copy(((NetOffice.ExcelApi.Worksheet)workbook2.Worksheets[1]).Cells[1, 1]);
                        if (((NetOffice.ExcelApi.Worksheet)workbook2.Worksheets[1]).Cells[1, 1].ListObject != (NetOffice.ExcelApi.ListObject)null)
                        {
                            ((NetOffice.ExcelApi.Worksheet)workbook2.Worksheets[1]).Cells[1, 1].ListObject.Unlist();
                        }
                        object obj6 = range.Copy();
                        object obj7 = ((NetOffice.ExcelApi.Worksheet)workbook2.Worksheets[1]).Cells[1, 1].PasteSpecial(XlPasteType.xlPasteValuesAndNumberFormats);
                    }
                    else
                    {
                        bool flag3 = false;
                        // The dropdown setting is read before the cut, and only when not running
                        // Office 2007 or 2010. The same version check guards the write after the
                        // paste.
                        if (target.is_table && !(Addin.IsOffice2007 || Addin.IsOffice2010))
                        {
                            flag3 = range.ListObject.ShowAutoFilterDropDown;
                        }
                        // For INTERVAL exports the block is cut, not copied, so a table moves with
                        // its cells. The source workbook is closed in the finally block with Saved
                        // set to true, so the move is not written back to sourcePath.
                        range.Cut(((NetOffice.ExcelApi.Worksheet)workbook2.Worksheets[1]).Cells[1, 1]);
                        if (target.is_table)
                        {
                            // The pasted table is assumed to be the first ListObject on the new
                            // sheet.
                            ListObject listObject = ((NetOffice.ExcelApi.Worksheet)workbook2.Worksheets[1]).ListObjects[1];
                            if (listObject.ShowHeaders && listObject.ShowAutoFilter && !(Addin.IsOffice2007 || Addin.IsOffice2010))
                            {
                                try
                                {
                                    listObject.ShowAutoFilterDropDown = flag3;
                                }
                                catch
                                {
                                    Logger.Error("e ShowAutoFilterDropDown");
                                }
                            }
                        }
                    }
                }
                if (target.partialType == PartialType.CHART)
                {
                    try
                    {
                        // This branch is taken on the same chartObject/wsChart test as the earlier
                        // capture, so the variable it uses was set there. Any failure here is
                        // again reported as LanlerioDeleteChartException.
                        if (target.chartObject != (NetOffice.ExcelApi.ChartObject)null)
                        {
                            object obj8 = chartObject.Copy();
                        }
                        else if (target.wsChart != (NetOffice.ExcelApi.Chart)null)
                        {
                            chart.ChartArea.Copy();
                        }
                        else
                        {
                            throw new LanlerioDeleteChartException();
                        }
                    }
                    catch
                    {
                        throw new LanlerioDeleteChartException();
                    }
                    ((NetOffice.ExcelApi.Worksheet)workbook2.Worksheets[1]).Paste();
                    foreach (NetOffice.ExcelApi.ChartObject chartObject3 in (ChartObjects)((NetOffice.ExcelApi.Worksheet)workbook2.Worksheets[1]).ChartObjects())
                    {
                        if (chartObject3.Chart.HasTitle)
                        {
                            chartObject3.Chart.ChartTitle.Text = chartObject3.Chart.ChartTitle.Text;
                        }
                        foreach (NetOffice.ExcelApi.Axis axis2 in (Axes)chartObject3.Chart.Axes())
                        {
                            if (axis2.HasTitle)
                            {
                                axis2.AxisTitle.Text = axis2.AxisTitle.Text;
                            }
                        }
                        Worksheet worksheet7 = null;
                        // Each pasted chart gets its own very hidden helper sheet, placed after
                        // worksheet2. The counters start at 1 and 0 for every chart, unlike the
                        // FULL_SHEET path. Series data is read from target.ws, not from a sheet in
                        // the opened copy.
                        worksheet7 = (Worksheet)workbook2.Worksheets.Add(null, worksheet2);
                        worksheet2.Activate();
                        worksheet7.Visible = XlSheetVisibility.xlSheetVeryHidden;
                        string text4 = "_REFex_REF_";
                        SetSafeSheetName(worksheet7, text4);
                        int num3 = 1;
                        int num4 = 0;
                        CopySeriesRanges(chartObject3, target.ws, worksheet7, ref num3, ref num4);
                        if (worksheet7 != (NetOffice.ExcelApi.Worksheet)null)
                        {
                            worksheet7.Dispose();
                        }
                    }
                }
                if (target.partialType != PartialType.FULL_SHEET)
                {
                    Logger.Debug("Del other names");
                    // Here the name loop deletes every non-"_REF" name in the new workbook,
                    // including names brought along by the paste or copy. The only user names left
                    // are those rebuilt from list2 just below.
                    names2 = workbook2.Names;
                    if (names2 != (NetOffice.ExcelApi.Names)null)
                    {
                        foreach (NetOffice.ExcelApi.Name name in names2)
                        {
                            if (name != (NetOffice.ExcelApi.Name)null)
                            {
                                if ((name.Name != null) && !name.Name.Contains("_REF"))
                                {
                                    try
                                    {
                                        name.Delete();
                                        continue;
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    Logger.Debug("Create local names");
                    names = worksheet2.Names;
                    if (list2.Count > 0)
                    {
                        foreach (NamedReference item in list2)
                        {
                            try
                            {
                                // When the Address text contains '!', the part after the last '!'
                                // becomes the name of a sheet-level name on worksheet2. Otherwise
                                // a workbook-level name is added through names2. Either way,
                                // RefersToLocal supplies the formula. A failure only skips that
                                // one name and is logged.
                                if (item.Address.Contains("!"))
                                {
                                    NetOffice.ExcelApi.Name name2 = names.Add(item.Address.Substring(item.Address.LastIndexOf('!') + 1), item.RefersToLocal);
                                    continue;
                                }
                                NetOffice.ExcelApi.Name name3 = names2.Add(item.Address, item.RefersToLocal);
                            }
                            catch (Exception exception)
                            {
                                Logger.Error("Name: " + item.Name + " refTo: " + item.Address + " newRefTo: " + item.RefersTo + " refTo: " + item.RefersToLocal, exception);
                                Logger.Error("Inner exception: " + exception.InnerException);
                            }
                        }
                    }
                    if (names2 != (NetOffice.ExcelApi.Names)null)
                    {
                        names2.Dispose();
                        names2 = null;
                    }
                    if (names != (NetOffice.ExcelApi.Names)null)
                    {
                        names.Dispose();
                        names = null;
                    }
                    Logger.Debug("Clear modifying flags from names");
                }
                // The table is rebuilt only for FULL_SHEET table exports whose type is not CELL,
                // COLUMN or ROW, and only when the exported sheet has a table.
                if (target.is_table)
                {
                    if (target.partialType == PartialType.FULL_SHEET)
                    {
                        if (target.type != ObjType.CELL)
                        {
                            if (target.type != ObjType.COLUMN)
                            {
                                if (target.type != ObjType.ROW)
                                {
                                    if (worksheet2.ListObjects.Count > 0)
                                    {
                                        Range range6 = worksheet2.ListObjects[1].Range;
                                        // Writing Value2 back onto the used range replaces every
                                        // formula on the sheet with its value. The first table's
                                        // range is saved beforehand so the table can be resized to
                                        // it, or added again with the has_headers setting if it no
                                        // longer exists.
                                        worksheet2.UsedRange.Value2 = worksheet2.UsedRange.Value2;
                                        if (worksheet2.ListObjects.Count > 0)
                                        {
                                            worksheet2.ListObjects[1].Resize(range6);
                                        }
                                        else if (target.has_headers)
                                        {
                                            worksheet2.ListObjects.Add(XlListObjectSourceType.xlSrcRange, range6, null, XlYesNoGuess.xlYes);
                                        }
                                        else
                                        {
                                            worksheet2.ListObjects.Add(XlListObjectSourceType.xlSrcRange, range6, null, XlYesNoGuess.xlNo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (Core.is2007)
                {
                    // Under Excel 2007 the compatibility check is turned off before saving.
                    workbook2.CheckCompatibility = false;
                }
                Core.RemoveAllEvents();
                // The file is saved in the macro-free Open XML workbook format at targetPath.
                // Events are removed through Core.RemoveAllEvents just before this call.
                workbook2.SaveAs(targetPath, XlFileFormat.xlOpenXMLWorkbook);
            }
            catch (Exception exception2)
            {
                Logger.Error("Generating File Error", exception2);
                // Up to two levels of inner exceptions are logged before the original exception is
                // rethrown.
                if (exception2.InnerException != null)
                {
                    Logger.Error("BELLERO.Client.BELLEROObject.subsubablab1X.ab cde8bbe1db4948e5cd910a34752100eb6 InnerException", exception2.InnerException);
                    if (exception2.InnerException.InnerException != null)
                    {
                        Logger.Error(exception2.InnerException.InnerException.ToString());
                    }
                }
                throw exception2;
            }
            finally
            {
                try
                {
                    Logger.Debug("Setting other properties");
                    // The clipboard watch is started again after an export, whether it succeeded
                    // or failed, before the workbooks are closed.
                    InitializeClipboardWatch();
                    if (workbook != (NetOffice.ExcelApi.Workbook)null)
                    {
                        // Marking each workbook as saved lets Close run without a save prompt.
                        // Edits made to the source during the export, such as the cut, are
                        // discarded, and the new workbook is only kept if SaveAs already wrote it.
                        workbook.Saved = true;
                        workbook.Close();
                    }
                    if (workbook2 != (NetOffice.ExcelApi.Workbook)null)
                    {
                        workbook2.Saved = true;
                        workbook2.Close();
                    }
                    Logger.Debug("Cleaning");
                    // Wrappers are disposed only after both workbooks are closed.
                    workbooks.Dispose();
                    if (range != (NetOffice.ExcelApi.Range)null)
                    {
                        range.Dispose();
                    }
                    if (worksheet != (NetOffice.ExcelApi.Worksheet)null)
                    {
                        worksheet.Dispose();
                    }
                    if (worksheet2 != (NetOffice.ExcelApi.Worksheet)null)
                    {
                        worksheet2.Dispose();
                    }
                    if (workbook != (NetOffice.ExcelApi.Workbook)null)
                    {
                        workbook.Dispose();
                    }
                    if (workbook2 != (NetOffice.ExcelApi.Workbook)null)
                    {
                        workbook2.Dispose();
                    }
                    // names2 and names are normally released and nulled inside the try. These
                    // checks handle the case where an exception left them set.
                    if (names2 != (NetOffice.ExcelApi.Names)null)
                    {
                        names2.Dispose();
                    }
                    if (names != (NetOffice.ExcelApi.Names)null)
                    {
                        names.Dispose();
                    }
                }
                catch (Exception exception3)
                {
                    Logger.Error("Generating File Error", exception3);
                    // An exception thrown during cleanup leaves the method in place of any
                    // exception already propagating from the try block.
                    throw exception3;
                }
            }
        }
    }
}
