using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using BELLERO.Client;
using BELLERO.Client.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IOFile = System.IO.File;

namespace SheetExport
{
    internal partial class BackgroundSync
    {
        private static void LoadSheet(BELLEROObj bellero, string belleroFileName, bool copyContents, bool addObject, Dictionary<string, Table> tablesStyle, ref List<NamedReference> namesToCheck, ref List<NamedReference> namesToAdd, ref bool todoACopy)
        {
            // Used only as the options argument of the name-conflict dialog below, so the value is
            // cast rather than taken from a named MessageBoxOptions member.
            const MessageBoxOptions TopMost = (MessageBoxOptions)0x40000;

            // These COM wrappers are declared outside the try so the outer finally can close and
            // dispose whichever of them were created, whatever branch was taken or failed.
            Workbook tempWb = null;
            NetOffice.ExcelApi.Range localRange = null;
            NetOffice.ExcelApi.Range remoteRange = null;
            Names wsNames = null;
            Names wbName = null;
            ChartObject tempWsChart = null;

            try
            {
                // A null or nonexistent path means there is nothing to load; only a full-sheet
                // object being added gets a blank worksheet, and every other case leaves the
                // workbook untouched.
                if (belleroFileName == null || !IOFile.Exists(belleroFileName))
                {
                    if (bellero.partialType == PartialType.FULL_SHEET)
                    {
                        // Worksheets.Add with the first worksheet as the Before argument inserts
                        // one new sheet ahead of it, so the new sheet becomes Worksheets[1] and
                        // bellero.ws is pointed at it.
                        if (addObject)
                        {
                            ((Workbook)bellero.ws.Parent).Worksheets.Add(((Workbook)bellero.ws.Parent).Worksheets[1], null, 1);
                            bellero.ws = (Worksheet)((Workbook)bellero.ws.Parent).Worksheets[1];
                            // Each character Excel does not allow in a sheet name is swapped for
                            // one allowed character, so the text keeps the length of
                            // bellero.description; SetSafeSheetName does the actual naming.
                            string wsName = bellero.description.Replace('/', '-').Replace('\\', '-').Replace(':', '_').Replace('?', ' ').Replace('*', ' ').Replace('[', '(').Replace(']', ')');
                            SetSafeSheetName(bellero.ws, wsName);
                        }
                    }
                    // The return still runs the outer finally, so with tempWb null the close is
                    // skipped but HideChartDataSheet, the clipboard watch and the DisplayAlerts
                    // reset all run.
                    return;
                }

                // Alerts stay off while sheets are opened, deleted, moved and pasted so Excel
                // shows no prompts; the last step of the outer finally turns them back on.
                Core.application.DisplayAlerts = false;

                Logger.Info(LANG.MAN_CLONING_DISK_FILE);
                // Add-in event handlers are removed while the file opens, and the inner finally
                // re-adds them even when Open throws.
                Core.RemoveAllEvents();

                try
                {
                    // The second argument of Workbooks.Open is UpdateLinks, so external links in
                    // the file are not refreshed on opening.
                    tempWb = Core.application.Workbooks.Open(belleroFileName, false);
                }
                catch (Exception ex)
                {
                    Logger.Error(LANG.LANLERIO_EXCEPTION_AT_THE_OPENNIG_OF_A_BELLERO_WORKBOOK, ex);
                    // The error is logged here and rethrown; the outer catch logs it a second time
                    // before the outer finally closes whatever was opened.
                    throw ex;
                }
                finally
                {
                    Core.AddAllEvents();
                }

                // Only the first sheet of the file is ever read; any other sheets in it are
                // ignored.
                Worksheet tempWs = (Worksheet)tempWb.Sheets[1];
                // UsedRange need not start at A1, so its Row and Column are added in when the last
                // used cell is computed below.
                NetOffice.ExcelApi.Range remoteUsedRange = tempWs.UsedRange;
                if (bellero.getPermission() == ViewPermissionType.SaveAsNewWorkbook)
                {
                    // When the permission is SaveAsNewWorkbook, every validation rule on the
                    // temporary sheet is deleted before any cells are copied out of it.
                    tempWs.Cells.Validation.Delete();      //Delete all BELLERO validations
                }
                // Last used row and column of the file's sheet; for a used range starting at C3
                // with 10 rows and 3 columns they are 12 and 5. They become baseRowOffset and
                // baseColumnOffset at the end of each loading path.
                int lastTempWsRow = remoteUsedRange.Row + remoteUsedRange.Rows.Count - 1;
                int lastTempWsCol = remoteUsedRange.Column + remoteUsedRange.Columns.Count - 1;

                // Without copyContents no names are collected, no dialog is shown and no cells are
                // copied; only ranges are set up and the sheet, table or chart handling below
                // still runs.
                if (copyContents)
                {
                    try
                    {
                        // Activating and selecting the sheet may fail; the empty catch lets
                        // loading go on without it.
                        tempWs.Activate();
                        tempWs.Cells.Select();
                    }
                    catch (Exception)
                    {
                    }

                    Logger.Debug(LANG.GETTING_NAMES_GLOBAL);
                    //Delete the conflictive names (the "Yes" option is setted before)
                    wbName = tempWb.Names;
                    // Names whose text contains NAMES.BELLERO_RANGE are left in place in the
                    // temporary workbook.
                    if (wbName != null)
                    {
                        // Every workbook name except those containing NAMES.BELLERO_RANGE is recorded
                        // and then deleted from the temporary workbook before anything is copied
                        // out of it.
                        foreach (Name n in wbName)
                        {
                            // Null entries and entries with a null Name are skipped without being
                            // recorded or deleted.
                            if (n != null)
                            {
                                if (n.Name != null)
                                {
                                    if (!n.Name.Contains(NAMES.BELLERO_RANGE)) //Not delete the interval's range
                                    {
                                        try
                                        {
                                            // The name, its local form and both RefersTo forms are
                                            // captured before Delete. Recording and deleting share
                                            // one try, so a name whose details cannot be read is
                                            // logged and left in the file, and the loop goes on
                                            // with the next name.
                                            NamedReference pairname = new NamedReference(n.Name, n.NameLocal, n.RefersTo.ToString(), n.RefersToLocal.ToString());
                                            namesToCheck.Add(pairname);
                                            n.Delete();
                                        }
                                        catch (Exception ex)
                                        {
                                            Logger.Error(LANG.DELETING_TEMP_WORKBOOK_NAMES, ex);
                                        }
                                    }
                                }
                            }
                        }
                        // Disposed and set to null so the outer finally does not dispose the same
                        // wrapper again; wbName is reused for the current workbook's names next.
                        wbName.Dispose();
                        wbName = null;
                    }

                    // bellero.namesList is split on ':'; when it is null nameList stays null and
                    // the addObject checks below treat every match as a conflict.
                    string[] separator = new string[] { ":" };
                    string[] nameList = null;
                    if (bellero.namesList != null)
                        nameList = bellero.namesList.Split(separator, StringSplitOptions.None);

                    //Name checking
                    List<NamedReference> namesPairList = namesToCheck.Where(x => !x.Address.Contains("!")).ToList();
                    // The current workbook is the parent of the target sheet; only entries whose
                    // Address has no '!' are compared with its names, the rest are checked against
                    // worksheet names further on.
                    Workbook currentWb = (Workbook)bellero.ws.Parent;

                    wbName = currentWb.Names;
                    if (wbName != null)
                    {
                        // The whole workbook scan is skipped when no workbook-level entries were
                        // recorded.
                        if (namesPairList.Count > 0)
                        {
                            foreach (Name n in wbName)
                            {
                                foreach (NamedReference pairname in namesPairList)
                                {
                                    // A current name matches an entry when its NameLocal equals
                                    // the entry's Address. When overwriting and the Address is
                                    // listed in nameList, the match is dropped without being
                                    // added; either way the inner break stops at the first
                                    // matching entry.
                                    if (n.NameLocal.Equals(pairname.Address))
                                    {
                                        //When overwriteExisting is false, those names loaded by the user are deleted by not adding them to the names to add list
                                        if ((!addObject) && (nameList != null) && (Array.IndexOf(nameList, pairname.Address) >= 0))
                                            break;
                                        // A new NamedReference is built from the matched entry, so
                                        // namesToAdd holds its own objects, separate from those in
                                        // namesToCheck.
                                        namesToAdd.Add(new NamedReference(pairname));
                                        break;
                                    }
                                }
                            }
                        }
                        wbName.Dispose();
                        wbName = null;
                    }
                    // Only the wrapper is disposed here; later steps get the workbook again
                    // through bellero.ws.Parent.
                    if (currentWb != null)
                    {
                        currentWb.Dispose();
                    }

                    //Name worksheet checking
                    if (bellero.partialType != PartialType.FULL_SHEET)
                    {
                        // Worksheet-level names are compared only for interval and chart objects;
                        // a full sheet skips this check.
                        List<NamedReference> wsNamesPairList = namesToCheck.Where(x => x.Address.Contains("!")).ToList();

                        wsNames = bellero.ws.Names;
                        if (wsNames != null)
                        {
                            if (wsNamesPairList.Count > 0)
                            {
                                foreach (Name n in wsNames)
                                {
                                    // Only the text after the last '!' is compared on both sides,
                                    // so a current name "Sheet1!Total" matches a recorded
                                    // "Data!Total", whatever the sheet part.
                                    string[] wbNameSplit = n.NameLocal.Split('!');
                                    foreach (NamedReference pairname in wsNamesPairList)
                                    {
                                        string presumData = null;
                                        // LastIndexOf returns -1 when there is no '!', which makes
                                        // the Substring start at 0; every entry here contains one
                                        // because of the filter above.
                                        presumData = pairname.Address.Substring(pairname.Address.LastIndexOf('!') + 1);
                                        // When overwriting, a match is dropped if any nameList
                                        // entry ends with the bare name, so the test is looser
                                        // than the exact IndexOf used for workbook-level names.
                                        if (wbNameSplit[wbNameSplit.Length - 1].Equals(presumData))
                                        {
                                            //When overwriteExisting is false, those names loaded by the user are deleted by not adding them to the names to add list
                                            if ((!addObject) && (nameList != null) && (nameList.FirstOrDefault(a => a.EndsWith(presumData)) != null))
                                                break;
                                            namesToAdd.Add(new NamedReference(pairname));
                                            break;
                                        }
                                    }
                                }
                            }
                            wsNames.Dispose();
                            wsNames = null;
                        }
                    }

                    Logger.Debug(LANG.FINISHED_GETTING_NAMES_GLOBAL);

                    // Count includes entries the caller placed in namesToAdd before this call, so
                    // the dialog can appear even when this file added none.
                    if (namesToAdd.Count > 0)
                    {
                        // The conflicting names are joined into one text that goes both to the log
                        // and into the dialog message.
                        string confictingNames = NamedReference.JoinReferences(namesToAdd);
                        Logger.Debug(LANG.NAMES_SUCH_AS + confictingNames);

                        // Button3 of YesNoCancel is Cancel, so pressing Enter aborts the load.
                        switch (MessageBox.Show(string.Format(Strings.CONFLICTING_NAMES, confictingNames), Strings.SPREADSHEETSPACE, MessageBoxButtons.YesNoCancel,
                            MessageBoxIcon.Question, MessageBoxDefaultButton.Button3, TopMost))
                        {
                            case DialogResult.Yes:
                                //Yes option is the only one that will change in the current workbook 
                                Logger.Debug(LANG.DIALOG_OK_RESULT);
                                todoACopy = true;
                                break;
                            case DialogResult.No:
                                Logger.Debug(LANG.DIALOG_NO_RESULT);
                                todoACopy = false;
                                break;
                            case DialogResult.Cancel:
                            default:
                                Logger.Debug(LANG.DIALOG_CANCEL_RESULT);
                                Logger.Error(LANG.NAMES_EXCEPTION);
                                // Cancel, closing the dialog or any other result throws; the outer
                                // catch logs and rethrows it, and the outer finally still closes
                                // the temporary workbook.
                                throw new LanlerioAbortException();
                        }
                    }
                }

                // For a full sheet, localRange is set only when contents are copied over an
                // existing sheet; otherwise it stays null, which later selects the branch that
                // moves the whole file sheet into the current workbook.
                if (bellero.partialType == PartialType.FULL_SHEET)
                {
                    if ((copyContents) && (!addObject))
                    {
                        // The range runs from A1 to the last used cell, not from the used range's
                        // own start; a used range C3:E12 gives A1:E12.
                        localRange = tempWs.Range[tempWs.Cells[1, 1], tempWs.Cells[remoteUsedRange.Row + remoteUsedRange.Rows.Count - 1, remoteUsedRange.Column + remoteUsedRange.Columns.Count - 1]];
                    }
                    else
                    {
                        localRange = null;
                    }
                    // remoteRange is the destination here: the top-left cell of the target sheet.
                    remoteRange = (NetOffice.ExcelApi.Range)bellero.ws.Cells[1, 1];
                }
                else if (bellero.partialType == PartialType.INTERVAL)
                {
                    // When Core.is2007 is false no table style is kept, so the table-specific
                    // paste below is skipped for every interval.
                    if (!Core.is2007)
                    {
                        bellero.tableStyle = null;
                    }
                    else if (bellero.is_table)
                    {
                        try
                        {
                            // The style is read from the first table on the file's sheet and kept
                            // only when its name contains one of the three NAMES table-style
                            // markers; no table, or any other error, also leaves tableStyle null.
                            bellero.tableStyle = ((TableStyle)tempWs.ListObjects[1].TableStyle).Name;
                            if ((!bellero.tableStyle.Contains(NAMES.TABLE_STYLE_LIGHT)) && (!bellero.tableStyle.Contains(NAMES.TABLE_STYLE_DARK)) && (!bellero.tableStyle.Contains(NAMES.TABLE_STYLE_MEDIUM)))
                            {
                                bellero.tableStyle = null;
                            }
                        }
                        catch
                        {
                            bellero.tableStyle = null;
                        }
                    }
                    // Both ranges are remoteRows by remoteCols. They start at firstRemoteRow and
                    // firstRemoteCol in the file, and at firstRow and firstCol in bellero.ws. For
                    // example, row 2 with 5 rows covers rows 2 to 6.
                    localRange = tempWs.Range[tempWs.Cells[bellero.firstRemoteRow, bellero.firstRemoteCol], tempWs.Cells[bellero.firstRemoteRow + bellero.remoteRows - 1, bellero.firstRemoteCol + bellero.remoteCols - 1]];
                    // The destination has the same size as localRange, anchored at firstRow and
                    // firstCol of the target sheet.
                    remoteRange = bellero.ws.Range[bellero.ws.Cells[bellero.firstRow, bellero.firstCol], bellero.ws.Cells[bellero.firstRow + bellero.remoteRows - 1, bellero.firstCol + bellero.remoteCols - 1]];

                    // Every recorded name is offered the target sheet together with the zero-based
                    // shift of the interval's first cell; for firstRow 5 and firstCol 3 the
                    // offsets are 4 and 2.
                    foreach (NamedReference pn in namesToCheck)
                    {
                        pn.TryCaptureReference(bellero.ws, bellero.firstRow - 1, bellero.firstCol - 1);
                    }
                }
                else if (bellero.partialType == PartialType.CHART)
                {
                    // For a chart, the first ChartObject of the file's sheet is taken and both
                    // ranges stay null.
                    tempWsChart = (ChartObject)tempWs.ChartObjects(1);
                }
                else
                {
                    // Any other partialType is logged and ends the load with an exception that the
                    // outer catch logs again.
                    Logger.Error(LANG.LANLERIO_EXCEPTION_AT_THE_OPENNIG_OF_A_BELLERO_WORKBOOK);
                    throw new Exception(LANG.LANLERIO_INVALID_OBJ_TYPE);
                }

                // tempWsChart is set only in the chart branch, so this block runs for charts alone
                // and the cell branches below are skipped.
                if (tempWsChart != null)
                {
                    // The count is taken before pasting; a paste adds one chart object, so with 2
                    // charts already on the sheet the new one is ChartObjects(3).
                    int numberCharts = ((ChartObjects)bellero.ws.ChartObjects()).Count;

                    if (addObject)
                    {
                        // Cut followed by Paste moves the chart from the temporary sheet onto the
                        // target sheet, and its Excel name is stored in chartName.
                        tempWsChart.Cut();
                        bellero.ws.Paste();
                        bellero.chartObject = (ChartObject)bellero.ws.ChartObjects(numberCharts + 1);
                        bellero.chartName = bellero.chartObject.Name;
                    }
                    else
                    {
                        //We have to overwrite the object
                        if (bellero.chartObject != null)
                        {
                            try
                            {
                                //Get position of the current chart object
                                double top = bellero.chartObject.Top;
                                // Top, left, height and width of the old chart are read before it
                                // is deleted and set again once the new chart is in place, so the
                                // replacement sits in the same spot at the same size.
                                double left = bellero.chartObject.Left;
                                double height = bellero.chartObject.Height;
                                double width = bellero.chartObject.Width;

                                //Delete the chart relations (the dependencies of the old object)
                                List<BELLEROObj> lsBELLERO = BELLEROObj.GetWsObjListInternal(bellero.ws);
                                // Every object on the sheet whose chart has the same name as the
                                // one being replaced is collected, so all of them can be pointed
                                // at the new chart after the old one is deleted.
                                List<BELLEROObj> chartsDependent = new List<BELLEROObj>();
                                foreach (BELLEROObj BELLERO_Object in lsBELLERO)
                                {
                                    if (BELLERO_Object.partialType == PartialType.CHART)
                                    {
                                        if (BELLERO_Object.chartObject.Name == bellero.chartObject.Name)
                                        {
                                            chartsDependent.Add(BELLERO_Object);
                                        }
                                    }
                                }

                                //Delete old object and paste the new one
                                object resultDelete = bellero.chartObject.Delete();
                                // The old chart is deleted before the paste, so the count is back
                                // to numberCharts and the pasted chart is read at that index; with
                                // 3 charts, deleting one and pasting one leaves the new chart at
                                // 3.
                                object resultCut = tempWsChart.Cut();
                                bellero.ws.Paste();
                                ChartObject new_chart = (ChartObject)bellero.ws.ChartObjects(numberCharts);

                                //Recover the pointers from BELLERO_Objects to the object chart
                                foreach (BELLEROObj BELLERO_Object in chartsDependent)
                                {
                                    // Each collected object now points at the pasted chart instead
                                    // of the deleted one.
                                    BELLERO_Object.chartObject = new_chart;
                                }

                                bellero.chartName = bellero.chartObject.Name;
                                bellero.chartObject.Top = top;
                                bellero.chartObject.Left = left;
                                bellero.chartObject.Height = height;
                                bellero.chartObject.Width = width;
                            }
                            catch
                            {
                                // Any failure while replacing becomes
                                // LanlerioDeleteChartException, and the original exception is
                                // not passed on.
                                throw new LanlerioDeleteChartException();
                            }
                        }
                        else if (bellero.wsChart != null)
                        {
                            try
                            {
                                //Delete old object and paste the new one
                                string oldName = bellero.wsChart.Name;
                                // Charts.Add with the old chart sheet as its After argument adds
                                // one new chart sheet just after it. The old sheet is deleted
                                // before the new one is renamed, so the old name is free again,
                                // and the pasted chart takes it.
                                tempWsChart.Name = oldName;
                                Chart newChart = (Chart)Addin.ActiveWorkbook.Charts.Add(null, bellero.wsChart, 1);
                                bellero.wsChart.Delete();
                                tempWsChart.Cut();
                                newChart.Paste();
                                newChart.Name = oldName;

                                bellero.wsChart = newChart;
                                bellero.chartName = oldName;
                            }
                            catch
                            {
                                throw new LanlerioDeleteChartException();
                            }
                        }
                        else
                        {
                            // Overwriting a chart needs either an embedded chart object or a chart
                            // sheet; with neither, loading stops with an exception.
                            Logger.Error(LANG.LANLERIOEXCEPTION_CHART_NOT_FOUND);
                            throw new LanlerioException(LANG.LANLERIOEXCEPTION_CHART_NOT_FOUND);
                        }
                    }
                    try
                    {
                        Worksheet wschartDataSheet = null;
                        Workbook chartWorkBook = null;
                        // The workbook that holds the chart is taken from whichever of the two
                        // chart references is set; with neither it stays null.
                        if (bellero.chartObject != null)
                        {
                            chartWorkBook = (Workbook)bellero.ws.Parent;
                        }
                        else if (bellero.wsChart != null)
                        {
                            chartWorkBook = (Workbook)bellero.wsChart.Parent;
                        }

                        #region Auxiliary wss for Chart WorkSheet
                        // A data sheet recorded by an earlier load is made visible and then
                        // deleted; a failure, such as no sheet with that name, is only logged.
                        if (bellero.chartDataSheetName != null)
                        {
                            if (chartWorkBook != null)
                            {
                                try
                                {
                                    wschartDataSheet = (Worksheet)chartWorkBook.Worksheets[bellero.chartDataSheetName];
                                    wschartDataSheet.Visible = XlSheetVisibility.xlSheetVisible;
                                    wschartDataSheet.Delete();
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error(LANG.EXCEPTION_TRYING_TO_OBTAIN_THE_CHART_DATASHEET_BY_NAME, ex);
                                }
                            }
                        }
                        #endregion
                        // A new sheet is added after tempWs in the temporary workbook before the
                        // help sheet is looked up there with FindWorksheetByPrefix.
                        tempWb.Worksheets.Add(Missing.Value, tempWs);

                        // The sheet returned is hidden and moved into the chart's workbook, where
                        // it becomes the chart's data sheet.
                        Worksheet lastSS = FindWorksheetByPrefix(tempWb);
                        lastSS.Visible = XlSheetVisibility.xlSheetHidden;

                        int j = 1;
                        if (bellero.chartObject != null)
                        {
                            // Move puts the data sheet before bellero.ws, so reading bellero.ws.Index
                            // afterwards and subtracting 1 gives the data sheet. For example,
                            // bellero.ws at 4 becomes 5 and j is 4.
                            lastSS.Move(bellero.ws);
                            j = bellero.ws.Index - 1;
                        }
                        else if (bellero.wsChart != null)
                        {
                            // The loop stops at the first worksheet or chart sheet that is not
                            // very hidden, and the data sheet is moved in front of it, taking
                            // index j; with sheet 1 very hidden and sheet 2 visible, j is 2.
                            object afterWs = null;
                            for (j = 1; j <= chartWorkBook.Sheets.Count; j++)
                            {
                                afterWs = chartWorkBook.Sheets[j];
                                if (afterWs is Worksheet)
                                {
                                    if (((Worksheet)afterWs).Visible != XlSheetVisibility.xlSheetVeryHidden)
                                    {
                                        break;
                                    }
                                }
                                else if (afterWs is Chart)
                                {
                                    if (((Chart)afterWs).Visible != XlSheetVisibility.xlSheetVeryHidden)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    // A sheet of another kind clears afterWs so it is not used as
                                    // the Move target.
                                    afterWs = null;
                                }
                            }
                            lastSS.Move(afterWs);
                        }

                        Worksheet wschartNewDataSheet = (Worksheet)chartWorkBook.Sheets[j];

                        // The new data sheet's name is stored so the next load can find it, delete
                        // it and put in a fresh one.
                        bellero.chartDataSheetName = wschartNewDataSheet.Name;

                        // Only the NetOffice wrappers are released here; the workbook and sheets
                        // stay open.
                        if (chartWorkBook != null)
                        {
                            chartWorkBook.Dispose();
                        }
                        if (wschartNewDataSheet != null)
                        {
                            wschartNewDataSheet.Dispose();
                        }
                        if (lastSS != null)
                        {
                            lastSS.Dispose();
                        }
                        if (wschartDataSheet != null)
                        {
                            wschartDataSheet.Dispose();
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures while handling the data sheet are logged only; the chart has
                        // already been placed and loading goes on.
                        Logger.Error(LANG.EXCEPTION_NOT_POSSIBLE_TO_MANAGE_AUXILIARY_WSS_FOR_CHART_WS, e);
                    }
                }
                else if (localRange == null)
                {
                    //working with names
                    Core.RemoveAllEvents();

                    // The sheet's name in the file is saved before it is moved and renamed,
                    // because the name lists are updated from this old name at the end of the
                    // branch.
                    string wsName = tempWs.Name;
                    Workbook currentWb = null;
                    try
                    {
                        // A new sheet is added after tempWs before tempWs is moved out, so it
                        // stays behind in the temporary workbook; FindWorksheetByPrefix searches
                        // that workbook later for the chart data sheet.
                        tempWb.Worksheets.Add(Missing.Value, tempWs);
                        RestoreTables(bellero, tempWs, tablesStyle);

                        currentWb = (Workbook)bellero.ws.Parent;

                        int lastSheet = 1;
                        Worksheet lastWsSheet = null;
                        // The scan stops at the first sheet of the current workbook that is not
                        // very hidden, and its index is kept in lastSheet.
                        for (lastSheet = 1; lastSheet <= currentWb.Sheets.Count; lastSheet++)
                        {
                            lastWsSheet = (Worksheet)currentWb.Sheets[lastSheet];
                            if (lastWsSheet.Visible != XlSheetVisibility.xlSheetVeryHidden)
                            {
                                break;
                            }
                        }

                        // Move places tempWs before the first sheet that is not very hidden, so
                        // afterwards it sits at index lastSheet. bellero.ws is re-read from that
                        // index.
                        tempWs.Move(lastWsSheet);

                        // The offsets record the file's last used row and column; a used range
                        // C3:E12 gives baseRowOffset 12 and baseColumnOffset 5.
                        bellero.baseColumnOffset = lastTempWsCol;
                        bellero.baseRowOffset = lastTempWsRow;
                        bellero.ws = (Worksheet)currentWb.Worksheets[lastSheet];

                        // Worksheets[1] need not be bellero.ws.
                        Addin.ActiveWorksheet = (Worksheet)((Workbook)bellero.ws.Parent).Worksheets[1];
                        // The add-in's active workbook is set to the target's workbook, together
                        // with its first worksheet set just above.
                        Addin.ActiveWorkbook = (Workbook)bellero.ws.Parent;

                        // The data sheet is moved before Sheets[lastSheet], which is now bellero.ws.
                        // It takes index lastSheet and pushes bellero.ws one place further.
                        if (((ChartObjects)bellero.ws.ChartObjects()).Count > 0)
                        {
                            try
                            {
                                Worksheet chartDataSheet = null;

                                #region Auxiliary wss for Chart WorkSheet
                                // A data sheet from an earlier load is made visible and deleted
                                // before the help sheet takes its place; a failure is only logged.
                                if (bellero.chartDataSheetName != null)
                                {
                                    try
                                    {
                                        chartDataSheet = (Worksheet)currentWb.Worksheets[bellero.chartDataSheetName];
                                        chartDataSheet.Visible = XlSheetVisibility.xlSheetVisible;
                                        chartDataSheet.Delete();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(LANG.EXCEPTION_TRYING_TO_OBTAIN_THE_CHART_DATASHEET_BY_NAME, ex);
                                    }
                                }
                                #endregion

                                // The help sheet is hidden and moved in front of bellero.ws, so it
                                // becomes Sheets[lastSheet] and its name is stored as the chart's
                                // data sheet name.
                                Worksheet helpWs = FindWorksheetByPrefix(tempWb);
                                helpWs.Visible = XlSheetVisibility.xlSheetHidden;
                                helpWs.Move((Worksheet)currentWb.Sheets[lastSheet]);

                                Worksheet newDataSheet = (Worksheet)currentWb.Sheets[lastSheet];
                                bellero.chartDataSheetName = newDataSheet.Name;

                                if (newDataSheet != null)
                                {
                                    newDataSheet.Dispose();
                                }
                                if (helpWs != null)
                                {
                                    helpWs.Dispose();
                                }
                                if (chartDataSheet != null)
                                {
                                    chartDataSheet.Dispose();
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LANG.EXCEPTION_NOT_POSSIBLE_TO_MANAGE_AUXILIARY_WSS_FOR_CHART_WS, ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and rethrown after the finally below re-adds the
                        // events.
                        Logger.Error(LANG.LANLERIO_EXCEPTION_AT_THE_OPENNIG_OF_A_BELLERO_WORKBOOK, ex);
                        throw ex;
                    }
                    finally
                    {
                        Core.AddAllEvents();
                    }

                    BELLEROObj.RemoveAll(bellero.ws); //Remove all BELLEROObjs from this worksheet
                    int i = 0;
                    // Here ':' becomes a space, while the missing-file path above turns it into
                    // '_'; every other character is replaced the same way.
                    string forbiddenWsCharsDescription = bellero.description.Replace('/', '-').Replace('\\', '-').Replace('?', ' ').Replace('*', ' ').Replace(':', ' ').Replace('[', '(').Replace(']', ')');
                    do
                    {
                        string wsDescription;
                        // The first try uses the cleaned description cut to 31 characters, the
                        // longest sheet name Excel accepts.
                        if (i == 0)
                        {
                            // The Replace calls swap one character for one, so
                            // bellero.description.Length equals the length of the cleaned text and
                            // Substring stays in range.
                            wsDescription = forbiddenWsCharsDescription.Substring(0, Math.Min(bellero.description.Length, 31));
                        }
                        else
                        {
                            // Later tries leave room for " (i)"; for i 7 the text is cut to 27
                            // characters plus " (7)", and for i 12 to 26 plus " (12)", 31 in both
                            // cases.
                            wsDescription = forbiddenWsCharsDescription.Substring(0, Math.Min(bellero.description.Length, 31 - (i.ToString().Length + 3))) +
                                " (" + i + ")";
                        }
                        try
                        {
                            // The name is set only when it differs, so a sheet that already has
                            // this name ends the loop at once; a rename that throws, for instance
                            // because the name is taken, is logged and the next suffix is tried.
                            if (bellero.ws.Name != wsDescription)
                                bellero.ws.Name = wsDescription;
                            break;
                        }
                        catch (Exception e)
                        {
                            Logger.Debug(LANG.DESCRIPTION_USED_WHILE_OPENING_SS + wsDescription, e);
                        }
                        i++;
                    } while (i != 100);
                    // i reaches 100 only when all 100 tries, 0 to 99, threw; the sheet then keeps
                    // the name it had and only an error is logged.
                    if (i == 100)
                    {
                        Logger.Error(LANG.UNABLE_TO_ASSIGN_SS_NAME);
                    }
                    //Rename the name in the current Workbook
                    NamedReference.RenameSheet(namesToCheck, wsName, bellero.ws.Name);
                    // Both lists are given the sheet's name in the file and the name it now has in
                    // the current workbook.
                    NamedReference.RenameSheet(namesToAdd, wsName, bellero.ws.Name);
                }
                else
                {
                    //working in a table
                    if (bellero.partialType == PartialType.INTERVAL && bellero.is_table)
                    {
                        //No view permission -> don't paste
                        if (bellero.tableStyle != null)
                        {
                            // Reached only for an interval table whose table style was kept; with
                            // a null style the table is instead copied as a header row plus data
                            // rows by the general path below.
                            Logger.Info(LANG.WORKING_IN_REMOTE_TABLE);

                            Core.RemoveAllEvents();
                            try
                            {
                                if (copyContents)
                                {
                                    if (bellero.is_table)
                                    {
                                        // The row count of the file's table is kept for placing
                                        // the total row when overwriting.
                                        ListObject table = tempWs.ListObjects[1];
                                        int rows = table.Range.Rows.Count;

                                        //Choice the non-empty part when the ListObject (remote table) has different size than the local table
                                        localRange = localRange.ListObject.Range;
                                        // When adding, the file's whole table is cut to the
                                        // target's first cell, and remoteRange is recomputed
                                        // afterwards.
                                        if (addObject)
                                        {
                                            NetOffice.ExcelApi.Range firstRemoteRangeCell = bellero.ws.Cells[bellero.firstRow, bellero.firstCol];

                                            // The drop-down setting is read while the table is
                                            // still on the temporary sheet and is applied to the
                                            // moved table further down; under Office 2007 or 2010
                                            // it stays false and is never applied.
                                            bool showAutoFilterDropDown = false;
                                            if (!(Addin.IsOffice2007 || Addin.IsOffice2010))
                                            {
                                                showAutoFilterDropDown = table.ShowAutoFilterDropDown;
                                            }

                                            // Cut with a destination moves the whole table to the
                                            // target sheet in one step.
                                            object resultCut = localRange.Cut(firstRemoteRangeCell);
                                            remoteRange = bellero.ws.Range[bellero.ws.Cells[bellero.firstRow, bellero.firstCol], bellero.ws.Cells[bellero.firstRow + bellero.remoteRows - 1, bellero.firstCol + bellero.remoteCols - 1]];

                                            // The first cell is read again after the cut, and its
                                            // ListObject is the table that was just moved in.
                                            firstRemoteRangeCell = bellero.ws.Cells[bellero.firstRow, bellero.firstCol];
                                            ListObject localTable = firstRemoteRangeCell.ListObject;

                                            if (localTable.ShowHeaders)
                                            {
                                                if ((localTable.ShowAutoFilter) && !(Addin.IsOffice2007 || Addin.IsOffice2010))
                                                {
                                                    try
                                                    {
                                                        localTable.ShowAutoFilterDropDown = showAutoFilterDropDown;
                                                    }
                                                    catch
                                                    {
                                                        Logger.Error(LANG.EXCEL_UNABLE_TO_CHANGE_TABLE_FILTER);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // When overwriting, the existing table keeps its place
                                            // and takes its header, filter, stripe and totals
                                            // settings from the file's table before its size is
                                            // changed.
                                            ListObject localTable = bellero.GetRange().ListObject;
                                            localTable.ShowHeaders = table.ShowHeaders;

                                            if (table.ShowHeaders)
                                            {
                                                if ((table.ShowAutoFilter) && !(Addin.IsOffice2007 || Addin.IsOffice2010))
                                                {
                                                    try
                                                    {
                                                        localTable.ShowAutoFilterDropDown = table.ShowAutoFilterDropDown;
                                                    }
                                                    catch
                                                    {
                                                        Logger.Error(LANG.EXCEL_UNABLE_TO_CHANGE_TABLE_FILTER);
                                                    }
                                                }
                                            }
                                            localTable.ShowTableStyleColumnStripes = table.ShowTableStyleColumnStripes;
                                            localTable.ShowTableStyleFirstColumn = table.ShowTableStyleFirstColumn;
                                            localTable.ShowTableStyleLastColumn = table.ShowTableStyleLastColumn;
                                            localTable.ShowTableStyleRowStripes = table.ShowTableStyleRowStripes;
                                            localTable.ShowTotals = table.ShowTotals;

                                            int localTableRows = localTable.Range.Rows.Count;
                                            int localTableCols = localTable.Range.Columns.Count;

                                            // The offset is 1 only when the incoming range has
                                            // fewer rows than the current table and totals are
                                            // shown; for an incoming 9 rows the table is resized
                                            // to 8 rows from its first row.
                                            int totalsOffset = (localRange.Rows.Count < localTable.Range.Rows.Count && localTable.ShowTotals) ? 1 : 0;
                                            localTable.Resize(bellero.ws.Range[bellero.ws.Cells[localTable.Range.Row, localTable.Range.Column], bellero.ws.Cells[localTable.Range.Row + localRange.Rows.Count - totalsOffset - 1, localTable.Range.Column + localRange.Columns.Count - 1]]);

                                            int rowsAfterResize = localTable.Range.Rows.Count;
                                            int columnsAfterResize = localTable.Range.Columns.Count;
                                            // Rows and columns that fell outside the table after
                                            // shrinking are cleared; a table going from 12 to 8
                                            // rows clears its old rows 9 to 12 across its old
                                            // width.
                                            if (localTableRows > rowsAfterResize)
                                            {
                                                bellero.ws.Range[bellero.ws.Cells[localTable.Range.Row + rowsAfterResize, localTable.Range.Column], bellero.ws.Cells[localTable.Range.Row + localTableRows - 1, localTable.Range.Column + localTableCols - 1]].Clear();
                                            }
                                            if (localTableCols > columnsAfterResize)
                                            {
                                                bellero.ws.Range[bellero.ws.Cells[localTable.Range.Row, localTable.Range.Column + columnsAfterResize], bellero.ws.Cells[localTable.Range.Row + localTableRows - 1, localTable.Range.Column + localTableCols - 1]].Clear();
                                            }

                                            //When the remote table has only one row we have to clear first the sheet
                                            if (table.Range.Rows.Count == 1)
                                            {
                                                // The first cell is copied on its own and the table
                                                // name is read beforehand, so it can be set again
                                                // afterwards.
                                                NetOffice.ExcelApi.Range firstTempCell = tempWs.Cells[localRange.Row, localRange.Column];
                                                NetOffice.ExcelApi.Range firstTableCell = bellero.ws.Cells[localTable.Range.Row, localTable.Range.Column];
                                                string tableName = firstTableCell.ListObject.Name;
                                                object resultCopy = firstTempCell.Copy(firstTableCell);

                                                //The first cell was overwriten. The range argument that we're using is no more valid.
                                                //We are forced to make another copy
                                                if (table.Range.Columns.Count > 1)
                                                {
                                                    // The rest of the single row is copied starting one
                                                    // column to the right of the first cell.
                                                    resultCopy = tempWs.Range[tempWs.Cells[localRange.Row, localRange.Column + 1], tempWs.Cells[localRange.Row, localRange.Column + localRange.Columns.Count - 1]].Copy(bellero.ws.Cells[firstTableCell.Row, firstTableCell.Column + 1]);
                                                }
                                                else
                                                {
                                                    // In the one-cell case the table gets back the name
                                                    // read before the copy.
                                                    firstTableCell.ListObject.Name = tableName;
                                                }
                                            }
                                            else
                                            {
                                                // The header row is always copied first, onto the
                                                // table's first row.
                                                object resultCopy = tempWs.Range[tempWs.Cells[localRange.Row, localRange.Column], tempWs.Cells[localRange.Row, localRange.Column + localRange.Columns.Count - 1]].Copy(bellero.ws.Cells[localTable.Range.Row, localTable.Range.Column]);

                                                if (!localTable.ShowTotals)
                                                {
                                                    // Without totals every row after the header is
                                                    // copied, starting one row below the table's first
                                                    // row.
                                                    object resultCopyData = tempWs.Range[tempWs.Cells[localRange.Row + 1, localRange.Column], tempWs.Cells[localRange.Row + localRange.Rows.Count - 1, localRange.Column + localRange.Columns.Count - 1]].Copy(bellero.ws.Cells[localTable.Range.Row + 1, localTable.Range.Column]);
                                                }
                                                else
                                                {
                                                    // With totals the data excludes the last row, which
                                                    // is copied separately onto the row at position rows
                                                    // of the table; for a 10-row table in the file that
                                                    // is the table's tenth row.
                                                    object resultCopyData = tempWs.Range[tempWs.Cells[localRange.Row + 1, localRange.Column], tempWs.Cells[localRange.Row + localRange.Rows.Count - 2, localRange.Column + localRange.Columns.Count - 1]].Copy(bellero.ws.Cells[localTable.Range.Row + 1, localTable.Range.Column]);
                                                    object resultCopyTotalRow = tempWs.Range[tempWs.Cells[localRange.Row + localRange.Rows.Count - 1, localRange.Column], tempWs.Cells[localRange.Row + localRange.Rows.Count - 1, localRange.Column + localRange.Columns.Count - 1]].Copy(bellero.ws.Cells[localTable.Range.Row + rows - 1, localTable.Range.Column]);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //Paste in an interval (non-table)
                                        object resultCopy = localRange.Copy(remoteRange);
                                        // For ObjType.Cell the copied contents are cleared again,
                                        // so only the formats from the copy stay on the target.
                                        if (bellero.type == ObjType.Cell)
                                        {
                                            object result = remoteRange.ClearContents();
                                        }
                                    }
                                }
                                // The name lists are given the temporary sheet's name and the
                                // target sheet's name, and the offsets are updated as in the other
                                // paths.
                                NamedReference.RenameSheet(namesToCheck, tempWs.Name, bellero.ws.Name);
                                NamedReference.RenameSheet(namesToAdd, tempWs.Name, bellero.ws.Name);
                                bellero.baseColumnOffset = lastTempWsCol;
                                bellero.baseRowOffset = lastTempWsRow;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(LANG.EXCEPTION_WORKING_IN_REMOTE_TABLE, ex);
                                throw ex;
                            }
                            finally
                            {
                                Core.AddAllEvents();
                            }
                            // Returning skips the general path below; the outer finally still
                            // closes the temporary workbook.
                            return;
                        }
                    }

                    // General path: full sheets copied over an existing sheet, intervals, and
                    // tables whose style was not kept.
                    Logger.Info(LANG.WORKING_IN_REMOTE_TABLE);
                    Core.RemoveAllEvents();

                    try
                    {
                        if (copyContents)
                        {
                            if (bellero.is_table && bellero.partialType == PartialType.INTERVAL) //Table partial sheet case
                            {
                                NetOffice.ExcelApi.Range headerRange;
                                NetOffice.ExcelApi.Range dataRange;

                                // The first row of the range is the header and the rest is data; a
                                // range covering rows 3 to 10 gives header row 3 and data rows 4
                                // to 10, pasted at the destination's first row and the row below
                                // it.
                                headerRange = localRange.Worksheet.Range[localRange.Worksheet.Cells[localRange.Row, localRange.Column], localRange.Worksheet.Cells[localRange.Row, localRange.Column + localRange.Columns.Count - 1]];
                                dataRange = localRange.Worksheet.Range[localRange.Worksheet.Cells[localRange.Row + 1, localRange.Column], localRange.Worksheet.Cells[localRange.Row + localRange.Rows.Count - 1, localRange.Column + localRange.Columns.Count - 1]];
                                NetOffice.ExcelApi.Range remoteRangeCell = remoteRange;
                                NetOffice.ExcelApi.Range remoteTableData = bellero.ws.Cells[remoteRange.Row + 1, remoteRange.Column];
                                object resultCopyHeader = headerRange.Copy(remoteRangeCell);
                                object resultCopyData = dataRange.Copy(remoteTableData);
                            }
                            else if (bellero.partialType == PartialType.FULL_SHEET)
                            {
                                // Formats are reset from A1 to the used extent recorded by the
                                // previous load, only when both offsets are positive; a false
                                // result is logged and loading goes on.
                                if (bellero.baseRowOffset > 0 && bellero.baseColumnOffset > 0)
                                {
                                    if (!(bool)bellero.ws.Range[bellero.ws.Cells[1, 1], bellero.ws.Cells[bellero.baseRowOffset, bellero.baseColumnOffset]].ClearFormats())
                                        Logger.Error(LANG.EXCEL_CANT_RESET_FORMATS);
                                }
                                // RestoreTables is called on the file's sheet before its cells are
                                // copied.
                                RestoreTables(bellero, tempWs, tablesStyle);

                                // Rows.Count and Columns.Count cover every row and column of the
                                // sheet, so the copy spans the entire sheet, not just its used
                                // range.
                                int tempSheetRows = tempWs.Rows.Count;
                                int tempSheetCols = tempWs.Columns.Count;

                                if (((ChartObjects)tempWs.ChartObjects()).Count > 0)
                                {
                                    Worksheet tempWsHelp = null;
                                    try
                                    {
                                        tempWsHelp = FindWorksheetByPrefix(tempWb);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error(LANG.EXCEPTION_TRYING_TO_INITIALIZE_HELP_WS, ex);
                                    }

                                    // When no help sheet is found the file's cells are cut rather
                                    // than copied; otherwise they are copied.
                                    if (tempWsHelp == null)
                                    {
                                        object resultCut = tempWs.Range[tempWs.Cells[1, 1], tempWs.Cells[tempSheetRows, tempSheetCols]].Cut(remoteRange);
                                    }
                                    else
                                    {
                                        object resultCopy = tempWs.Range[tempWs.Cells[1, 1], tempWs.Cells[tempSheetRows, tempSheetCols]].Copy(remoteRange);
                                    }

                                    try
                                    {
                                        Worksheet chartDataSheet = null;
                                        Workbook chartWorkBook = (Workbook)bellero.ws.Parent;

                                        #region Auxiliary wss for Chart WorkSheet
                                        // A data sheet recorded by an earlier load is looked up by
                                        // name; when it cannot be found the error is logged and
                                        // chartDataSheet stays null.
                                        if (bellero.chartDataSheetName != null)
                                        {
                                            try
                                            {
                                                chartDataSheet = (Worksheet)chartWorkBook.Worksheets[bellero.chartDataSheetName];
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger.Error(LANG.EXCEPTION_TRYING_TO_OBTAIN_THE_CHART_DATASHEET_BY_NAME, ex);
                                            }
                                        }
                                        // Without an existing data sheet, the help sheet is hidden
                                        // and moved in front of the first sheet that is not very
                                        // hidden, and its name is stored as the new data sheet
                                        // name.
                                        if (chartDataSheet == null)
                                        {
                                            if (tempWsHelp != null)
                                            {
                                                int j = 1;
                                                Worksheet afterWs = null;
                                                for (j = 1; j <= chartWorkBook.Sheets.Count; j++)
                                                {
                                                    afterWs = (Worksheet)chartWorkBook.Sheets[j];
                                                    if (afterWs.Visible != XlSheetVisibility.xlSheetVeryHidden)
                                                    {
                                                        break;
                                                    }
                                                    // Each wrapper skipped by the scan is released; the
                                                    // one the loop stops on is released after the loop.
                                                    if (afterWs != null)
                                                    {
                                                        afterWs.Dispose();
                                                    }
                                                }
                                                if (afterWs != null)
                                                {
                                                    afterWs.Dispose();
                                                }

                                                tempWsHelp.Visible = XlSheetVisibility.xlSheetHidden;
                                                tempWsHelp.Move((Worksheet)chartWorkBook.Sheets[j]);

                                                Worksheet wschartNewDataSheet = (Worksheet)chartWorkBook.Sheets[j];
                                                bellero.chartDataSheetName = wschartNewDataSheet.Name;
                                                if (wschartNewDataSheet != null)
                                                {
                                                    wschartNewDataSheet.Dispose();
                                                }
                                            }
                                        }
                                        // An existing data sheet is kept: its used cells are
                                        // cleared and the help sheet's cells, from A1 to its used
                                        // range, are copied onto its A1.
                                        if (chartDataSheet != null)
                                        {
                                            chartDataSheet.UsedRange.Clear();

                                            if (tempWsHelp != null)
                                            {
                                                NetOffice.ExcelApi.Range helpRange = tempWsHelp.Range[tempWsHelp.Cells[1, 1], tempWsHelp.UsedRange];
                                                NetOffice.ExcelApi.Range chartDataSheetUsedRange = chartDataSheet.Cells[1, 1];
                                                object resultCopyHelp = helpRange.Copy(chartDataSheetUsedRange);

                                                if (helpRange != null)
                                                {
                                                    helpRange.Dispose();
                                                }
                                                if (chartDataSheetUsedRange != null)
                                                {
                                                    chartDataSheetUsedRange.Dispose();
                                                }
                                            }
                                        }
                                        #endregion
                                        if (chartDataSheet != null)
                                        {
                                            chartDataSheet.Dispose();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // As in the chart branch, data sheet failures are logged
                                        // only and the copy already made stays.
                                        Logger.Error(LANG.EXCEPTION_NOT_POSSIBLE_TO_MANAGE_AUXILIARY_WSS_FOR_CHART_WS, ex);
                                    }

                                    if (tempWsHelp != null)
                                    {
                                        tempWsHelp.Dispose();
                                    }
                                }
                                else //Normal case
                                {
                                    // Without charts the whole sheet is copied in one step.
                                    object resultCopy = tempWs.Range[tempWs.Cells[1, 1], tempWs.Cells[tempSheetRows, tempSheetCols]].Copy(remoteRange);
                                }
                            }
                            else
                            {
                                // Plain intervals copy the file range onto the destination range
                                // of the same size.
                                object resultCopy = localRange.Copy(remoteRange);
                            }

                            // For ObjType.Cell the copied contents are cleared again; errors here
                            // are ignored.
                            if (bellero.type == ObjType.Cell)
                            {
                                try
                                {
                                    remoteRange.ClearContents();
                                }
                                catch
                                {
                                }
                            }
                        }

                        //Rename the name in the current Workbook
                        NamedReference.RenameSheet(namesToCheck, tempWs.Name, bellero.ws.Name);
                        NamedReference.RenameSheet(namesToAdd, tempWs.Name, bellero.ws.Name);
                        // The offsets are set only after every copy step has succeeded.
                        bellero.baseColumnOffset = lastTempWsCol;
                        bellero.baseRowOffset = lastTempWsRow;
                    }
                    catch (Exception ex)
                    {
                        // Logged and rethrown after the finally below re-adds the events.
                        Logger.Error(LANG.EXCEPTION_WORKING_IN_NON_TABLE, ex);
                        throw ex;
                    }
                    finally
                    {
                        Core.AddAllEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LANG.LANLERIO_EXCEPTION_AT_THE_OPENNIG_OF_A_BELLERO_WORKBOOK, ex);
                throw ex;
            }
            finally
            {
                // Alerts are turned off again and events removed so closing the temporary workbook
                // shows no prompt and triggers no add-in handlers.
                Core.application.DisplayAlerts = false;
                Core.RemoveAllEvents();
                try
                {
                    Logger.Debug(LANG.MAN_START_CLOSING);
                    // The clipboard watch is set up before the temporary workbook is closed.
                    InitializeClipboardWatch();
                    if (tempWb != null)
                    {
                        // Close(false) discards changes, so the file on disk is not saved, even
                        // though names were deleted and a sheet added in it.
                        tempWb.Close(false);
                    }
                    // The chart data sheet is hidden on every path, including the early return for
                    // a missing file.
                    HideChartDataSheet(bellero);

                    Logger.Debug(LANG.CLOSING_DISK_WORKBOOK);
                    // Wrappers that earlier steps already disposed and set to null are skipped
                    // here.
                    if (localRange != null)
                    {
                        localRange.Dispose();
                    }
                    if (remoteRange != null)
                    {
                        remoteRange.Dispose();
                    }
                    if (wsNames != null)
                    {
                        wsNames.Dispose();
                    }
                    if (wbName != null)
                    {
                        wbName.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(LANG.EXCEPTION_CLOSING_AND_DISPOSING_DISK_WORKBOOK, ex);
                    // An error thrown here replaces any exception already leaving the method, once
                    // the finally below has re-added the events.
                    throw ex;
                }
                finally
                {
                    // Events are re-added whether or not closing and disposing succeeded.
                    Core.AddAllEvents();
                }
                try
                {
                    // Turning alerts back on has its own try, so a failure here is only logged and
                    // does not hide an earlier exception.
                    Core.application.DisplayAlerts = true;
                }
                catch (Exception ex)
                {
                    Logger.Error(LANG.EXCEPTION_ENABLING_EXCEL_SAVE_MESSAGES, ex);
                }
            }
        }
    }
}
