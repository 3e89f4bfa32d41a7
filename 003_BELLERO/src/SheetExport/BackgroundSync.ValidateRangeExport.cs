/*
 * Decides whether a worksheet selection may be processed, returning 0 to go ahead or -1 after a
 * message box tells the user what blocks it. The checks run in a fixed order and the first failure
 * ends the method: a chart-sheet shortcut, a macro prompt (only when opMode is 0), workbook
 * structure protection and sheet content protection. Only when isExport is set does it go on to
 * check pivot tables, list tables, charts and shapes that overlap rng, and then external
 * precedents. Most failing checks also write an "[unsupported_objects]" line to the logger before
 * showing their dialog.
 */
using NetOffice.ExcelApi;
using BELLERO.Client;
using BELLERO.Client.Common;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SheetExport
{
    partial class BackgroundSync
    {
        /// <summary>
        /// rng is the range tested for overlap with sheet objects, isExport turns on the object and
        /// precedent checks, and any opMode other than the default 0 skips the macro prompt.
        /// </summary>
        public static int ValidateRangeExport(BELLEROObj selObj, NetOffice.ExcelApi.Range rng, bool isExport, int opMode = 0)
        {

            // A chart-only selection has no worksheet, and everything below reads ws, so it
            // returns 0 here before any of that code runs.
            if (selObj.ws==null && selObj.wsChart!=null)
            {
                return 0;
            }

            if(opMode==0)
            {

                // ws.Parent is cast to the owning Workbook; HasVBProject is true when the workbook
                // carries a VBA project, and the user may still choose to continue.
                if (((NetOffice.ExcelApi.Workbook)selObj.ws.Parent).HasVBProject)
                {
                    Logger.Info("[unsupported_objects]User has the WB contains macro Error!");

                    CustomMessageBox nmb = new CustomMessageBox(BELLERO.Client.Common.Strings.WARNING_WB_CONTAINS_MACRO, BELLERO.Client.Common.Strings.MSGBOX_TITLE, MessageBoxButtons.YesNo, SystemIcons.Question.ToBitmap());

                    DialogResult result = nmb.ShowDialog();
                    // The choice is read from nmb.dialog rather than from the ShowDialog return
                    // value; any answer other than Yes cancels with -1, and the box is disposed on
                    // both paths.
                    if (nmb.dialog != DialogResult.Yes)
                    {
                        nmb.Dispose();
                        Logger.Info("[unsupported_objects]End of the WB contains macro Error");
                        return -1;
                    }

                    nmb.Dispose();
                }

            }

            // Structure protection blocks every call whatever isExport or partialType is, and the
            // dialog only offers OK, so this path always ends in -1.
            if (((NetOffice.ExcelApi.Workbook)selObj.ws.Parent).ProtectStructure)
            {
                Logger.Info("[unsupported_objects]User has some protection Error!");
                CustomMessageBox msgBox = new CustomMessageBox(BELLERO.Client.Common.Strings.WARNING_CONTAINS_PROTECTION, BELLERO.Client.Common.Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Question.ToBitmap());
                {
                    DialogResult result = msgBox.ShowDialog();
                    msgBox.Dispose();
                    return -1;
                }
            }

            if (selObj.ws.ProtectContents)
            {
                // A sheet with protected contents still passes when not exporting and the
                // selection is FULL_SHEET; for example isExport false with partialType FULL_SHEET
                // goes on, while isExport true or any other partialType returns -1.
                if (isExport || selObj.partialType != PartialType.FULL_SHEET)
                {
                    Logger.Info("[unsupported_objects]User has some protection Error!");
                    CustomMessageBox msgBox = new CustomMessageBox(BELLERO.Client.Common.Strings.WARNING_CONTAINS_PROTECTION, BELLERO.Client.Common.Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Question.ToBitmap());
                    {
                        DialogResult result = msgBox.ShowDialog();
                        msgBox.Dispose();
                        return -1;
                    }
                    
                }
            }

            if (isExport)
            {

            
                // rows and cols both at -1 is the case the log text treats as the entire sheet;
                // there any pivot table on the sheet blocks the export, and the table, chart and
                // shape overlap checks in the else branch do not run.
                if (selObj.rows == -1 && selObj.cols == -1)
                {
                    if (((NetOffice.ExcelApi.PivotTables)selObj.ws.PivotTables()).Count > 0)
                    {
                        Logger.Info("[unsupported_objects]User has entire sheet selected with pivot Error!");
                        CustomMessageBox msgBox = new CustomMessageBox(BELLERO.Client.Common.Strings.WARNING_PIVOT_TABLE, BELLERO.Client.Common.Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap());
                        {
                            DialogResult result = msgBox.ShowDialog();
                            msgBox.Dispose();
                            return -1;
                        }
                    }
                }
                else
                {
                    // Counts the list tables whose range meets rng; Intersect gives null when they
                    // share no cell. One overlapping table is allowed, and the second one found
                    // rejects the export.
                    int tblCount = 0;
                    foreach (NetOffice.ExcelApi.ListObject tbl in selObj.ws.ListObjects)
                    {

                        if (selObj.ws.Application.Intersect(tbl.Range, rng) != null)
                        {
                            tblCount++;

                            if (tblCount > 1)
                            {
                                Logger.Info("[unsupported_objects]User has multiple table Error!");
                                CustomMessageBox msgBox = new CustomMessageBox(BELLERO.Client.Common.Strings.WARNING_MULTIPLE_TABLES, BELLERO.Client.Common.Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap());
                                {
                                    DialogResult result = msgBox.ShowDialog();
                                    msgBox.Dispose();
                                    return -1;
                                }
                            }
                        }

                    }

                    // The pivot and chart overlap checks run only when selObj has no chartObject.
                    // Pivot overlap uses TableRange2, which also covers the pivot's page fields.
                    if (selObj.chartObject == null)
                    {
                        var pivotTables = (NetOffice.ExcelApi.PivotTables)selObj.ws.PivotTables();
                        // Excel COM collections are indexed from 1, so the loop runs from 1 up to
                        // Count inclusive.
                        for (int i = 1; i <= pivotTables.Count; i++)
                        {

                            if (selObj.ws.Application.Intersect(pivotTables[i].TableRange2, rng) != null)
                            {
                                Logger.Info("[unsupported_objects]User has some pivot table Error!");
                                CustomMessageBox msgBox = new CustomMessageBox(BELLERO.Client.Common.Strings.WARNING_PIVOT_TABLE, BELLERO.Client.Common.Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap());
                                {
                                    DialogResult result = msgBox.ShowDialog();
                                    msgBox.Dispose();
                                    return -1;
                                }
                            }
                        }
                    }
                    if (selObj.chartObject == null)
                    {
                        NetOffice.ExcelApi.ChartObjects chartObjects = (NetOffice.ExcelApi.ChartObjects)selObj.ws.ChartObjects();
                        for (int i = 1; i <= chartObjects.Count; i++)
                        {

                            NetOffice.ExcelApi.ChartObject chartObj = (NetOffice.ExcelApi.ChartObject)chartObjects[i];
                            // A chart's footprint is taken as the block of cells from its top-left
                            // to its bottom-right cell, so any cell it partly covers counts as an
                            // overlap.
                            if (selObj.ws.Application.Intersect(
                                selObj.ws.Range(chartObj.TopLeftCell, chartObj.BottomRightCell), rng) != null)
                            {
                                Logger.Info("[unsupported_objects]User has chart within selected range Error!");
                                CustomMessageBox msgBox = new CustomMessageBox(BELLERO.Client.Common.Strings.WARNING_RANGE_CONTAINS_CHART, BELLERO.Client.Common.Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap());
                                {
                                    DialogResult result = msgBox.ShowDialog();
                                    msgBox.Dispose();
                                    return -1;
                                }
                            }
                        }
                    }


                    var shapes = selObj.ws.Shapes;
                    for (int i = 1; i <= shapes.Count; i++)
                    {
                        NetOffice.ExcelApi.Shape shp = shapes[i];
                        // Charts, form controls and comments are passed over here, so only other
                        // shape types that overlap rng block the export. Charts get their own
                        // check above, which runs only when chartObject is null.
                        if (shp.Type == NetOffice.OfficeApi.Enums.MsoShapeType.msoChart ||
                            shp.Type == NetOffice.OfficeApi.Enums.MsoShapeType.msoFormControl ||
                            shp.Type == NetOffice.OfficeApi.Enums.MsoShapeType.msoComment)
                        {
                            continue;
                        }
                        else if (selObj.ws.Application.Intersect(selObj.ws.Range(shp.TopLeftCell, shp.BottomRightCell), rng) != null)
                        {
                            Logger.Info("[unsupported_objects]User has shape within selected range Error!");
                            CustomMessageBox msgBox = new CustomMessageBox(BELLERO.Client.Common.Strings.WARNING_SHAPE, BELLERO.Client.Common.Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap());
                            {
                                DialogResult result = msgBox.ShowDialog();
                                msgBox.Dispose();
                                return -1;
                            }
                        }
                    }
                }

                // External precedents are checked only for FULL_SHEET or INTERVAL selections that
                // are a Graphic or a Table, or that export formulas; a non-null result from
                // FindPrecedentAddress is added to the error text and returns -1.
                if (selObj.partialType == PartialType.FULL_SHEET || selObj.partialType == PartialType.INTERVAL)
                {
                    if (selObj.type == ObjType.Graphic || selObj.type == ObjType.Table || selObj.exportFormula==true)
                    {
                        string error = FindPrecedentAddress(selObj.GetRange(), selObj.ws);
                        if (error != null)
                        {
                            CustomMessageBox msgBox = new CustomMessageBox(BELLERO.Client.Common.Strings.EXTERNAL_REFERENCES_ERROR + error, BELLERO.Client.Common.Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Error.ToBitmap());
                            msgBox.ShowDialog();
                            msgBox.Dispose();
                            return -1;
                        }
                    }

                }


            }

            // Reached when no check failed, including non-export calls, which never go through the
            // object and precedent checks.
            return 0;
        }
    }
}
