/*
 * Static helpers of BackgroundSync that move pulled data into Excel worksheets through NetOffice.
 * PullSheetData is the entry point: it runs ExportSheet on the dispatcher thread, either directly
 * or through Core.Dispatch, with a garbage collection before and after. WriteFormulaRange reads a
 * block's current formulas, shifts their references by the object's origin, overwrites only the
 * listed areas with new values and writes the block back while Common.Error.eventMask is set.
 * ProcessSheetUpdate wraps LoadSheet and turns Excel animations off around it when asked. The
 * remaining helpers find, hide and rename worksheets, disposing the wrappers they stop using.
 */
using SheetExport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using BELLERO.Client;
using Common = BELLERO.Client.Common;

namespace SheetExport
{
    partial class BackgroundSync
    {
        /// <summary>
        /// Scans from the last worksheet down to index 1, because Excel collections are 1-based,
        /// and returns the first whose name starts with the resource prefix. The caller then owns
        /// that wrapper. Non-matching wrappers are disposed as the scan moves on, and if no sheet
        /// matches it throws with the workbook name appended.
        /// </summary>
        static Worksheet FindWorksheetByPrefix(Workbook workbook)
        {
            for (int index = workbook.Worksheets.Count;
                index > 0; index--)
            {
                Worksheet worksheet = (Worksheet)workbook.Worksheets[index];
                if (worksheet.Name
                    .StartsWith(StringResources.GetResourceString(44586)))
                {
                    return worksheet;
                }
                if (worksheet != null)
                {
                    worksheet.Dispose();
                }
            }
            throw new Exception(StringResources.GetResourceString(47689) + workbook.Name);
        }

        /// <summary>
        /// Does nothing unless chartDataSheetName is set. Otherwise it finds that sheet in the
        /// workbook that owns belleroObject.ws and makes it very hidden, which the Excel sheet menu
        /// cannot undo. A failure such as no sheet by that name is logged and swallowed. The
        /// finally disposes whichever wrappers were obtained.
        /// </summary>
        static void HideChartDataSheet(BELLEROObj belleroObject)
        {
            Workbook workbook = null;
            Worksheet chartDataSheet = null;
            try
            {
                if (belleroObject.chartDataSheetName != null)
                {
                    workbook = (Workbook)belleroObject.ws.Parent;
                    chartDataSheet = (Worksheet)workbook.Worksheets[belleroObject.chartDataSheetName];
                    chartDataSheet.Visible = XlSheetVisibility.xlSheetVeryHidden;
                }
            }
            catch (Exception e)
            {
                Logger.Error(StringResources.GetResourceString(47774), e);
            }
            finally
            {
                if (chartDataSheet != null)
                {
                    chartDataSheet.Dispose();
                }
                if (workbook != null)
                {
                    workbook.Dispose();
                }
            }
        }

        /// <summary>
        /// Cleans the name of characters Excel rejects and cuts it to Excel's 31-character limit.
        /// If the assignment throws, for example on a duplicate name, it retries with a numbered
        /// suffix. For attempt n the base is cut to 31 minus (digits of n + 3) characters, so
        /// attempt 12 keeps at most 26. After attempts 0 through 99 all fail it logs and leaves the
        /// sheet's name unchanged.
        /// </summary>
        static void SetSafeSheetName(Worksheet worksheet, string sheetName)
        {
            int attempt = 0;
            // For example, "Q1/Q2: [draft]" becomes "Q1-Q2  (draft)": the slash turns to a dash,
            // the colon to a space and the brackets to parentheses.
            sheetName = sheetName.Replace('/', '-').Replace('\\', '-').Replace('?', ' ').Replace('*', ' ').Replace(':', ' ').Replace('[', '(').Replace(']', ')');
            do
            {
                string candidate;
                if (attempt == 0)
                {
                    candidate = sheetName.Substring(0, Math.Min(sheetName.Length, 31));
                }
                else
                {
                    candidate = sheetName.Substring(0, Math.Min(sheetName.Length, 31 - ((attempt.ToString().Length + 3))))
                                + StringResources.GetResourceString(30794) + attempt + StringResources.GetResourceString(19033);
                }

                try
                {
                    worksheet.Name = candidate;
                    return;
                }
                catch (Exception e)
                {
                    Logger.Error(StringResources.GetResourceString(47136) + candidate, e);
                }

                attempt++;
            } while (attempt != 100);
            Logger.Error(StringResources.GetResourceString(47173));
        }

        /// <summary>
        /// A new workbook with an empty Path that reports Saved is marked unsaved, so it counts as
        /// changed once data is loaded. The reference lists and the changed flag pass straight
        /// through to LoadSheet by ref. Animations are re-enabled in the finally, so an exception
        /// from LoadSheet does not leave them off.
        /// </summary>
        public static void ProcessSheetUpdate(BELLEROObj belleroObject, string payload, Dictionary<string, Table> tables, ref List<NamedReference> firstReferences, ref List<NamedReference> secondReferences, ref bool changed, bool firstOption = false, bool secondOption = false, bool disableAnimations = true)
        {
            Workbook workbook = (Workbook)belleroObject.ws.Parent;
            if (workbook.Path == "")
            {
                if (workbook.Saved)
                {
                    workbook.Saved = false;
                }
            }

            try
            {
                if (disableAnimations)
                {
                    Core.DisableAllExcelAnimations();
                }

                LoadSheet(belleroObject, payload, firstOption, secondOption, tables, ref firstReferences, ref secondReferences, ref changed);
            }
            finally
            {
                if (disableAnimations)
                {
                    Core.EnableAllExcelAnimations();
                }
            }
        }

        /// <summary>
        /// Builds a 1-based array with newValues' shape. Inside the area covered by oldValues, a
        /// new cell equal to the marker resource string keeps the old cell and any other cell takes
        /// the new value. Outside that area, a plain cell is copied from newValues. Both inputs are
        /// indexed from 1, and every new cell must be non-null because Equals is called on it. For
        /// example, with a 2x2 old array and a 3x2 new one, row 3 comes only from newValues.
        /// </summary>
        public static object[,] MergeFormulaValues(object[,] oldValues, object[,] newValues)
        {
            object[,] result = (object[,])Array.CreateInstance(typeof(object),
                new int[] { newValues.GetLength(0), newValues.GetLength(1) }, new int[] { 1, 1 });

            int row = 1;
            while (row <= result.GetLength(0))
            {
                for (int col = 1; col <= result.GetLength(1); col++)
                {
                    if (row <= oldValues.GetLength(0) && col <=
                        oldValues.GetLength(1))
                    {
                        if (newValues[row, col].Equals(
                            StringResources.GetResourceString(47833)))
                        {
                            result[row, col] =
                                oldValues[row, col];
                        }
                        else
                        {
                            result[row, col] =
                                newValues[row, col];
                        }
                    }
                    else if (newValues[row, col].Equals(
                        StringResources.GetResourceString(47833)))
                    {
                        Logger.Info(StringResources.GetResourceString(47836));
                        // This blanks the marker in newValues itself, so the matching result cell
                        // stays null.
                        newValues[row, col] = "";
                    }
                    else
                    {
                        result[row, col] =
                            newValues[row, col];
                    }
                }
                row++;
            }
            return result;
        }

        /// <summary>
        /// The export always runs on Core.dispatcher's thread. A caller already on that thread
        /// calls ExportSheet directly. Any other caller goes through Core.Dispatch with
        /// clipboardCallback, passing ExportSheet's remaining arguments as an object array in the
        /// same order as the direct call, with the fixed false second. Any exception is logged and
        /// rethrown to the caller.
        /// </summary>
        public static int PullSheetData(BELLEROObj belleroObject, PullResponse response,
            bool option, Dictionary<string, Table> tables,
            bool secondOption = true, bool disableAnimations = true)
        {
            try
            {
                // just to be safe
                GC.Collect();

                int result = 0;
                if (Thread.CurrentThread == Core
                        .dispatcher.Thread)
                {
                    result =
                        ExportSheet(belleroObject,
                            response,
                            false, option, tables, secondOption, disableAnimations);
                }
                else
                {
                    result =
                        (int)Core.Dispatch(clipboardCallback,
                            belleroObject, new object[] { response,
                            false, option, tables, secondOption, disableAnimations });
                }

                GC.Collect();

                return result;
            }
            catch (Exception e)
            {
                Logger.Error(StringResources.GetResourceString(47931), e);
                throw e;
            }
        }

        /// <summary>
        /// Returns 0 on success or -1 after logging any failure. When remoteRows is -1 the target
        /// is the block from A1 sized to values. For a Region it is remoteRows by remoteCols cells
        /// starting at firstRow, firstCol. Any other object type throws, and that exception is
        /// caught below and also yields -1.
        /// </summary>
        static int WriteFormulaRange(BELLEROObj belleroObject, object[,] values, List<CellArea> areas, string tag)
        {
            Range range = null;
            try
            {
                Logger.Info(StringResources.GetResourceString(47990) +
                            belleroObject.id + StringResources.GetResourceString(10487) + belleroObject.type);
                Common.Error.eventMask = true;

                if (belleroObject.remoteRows == -1)
                {
                    range =
                        belleroObject.ws.get_Range(belleroObject.ws.Cells[1, 1],
                        belleroObject.ws.Cells[values.GetLength(0), values.GetLength(1)]);
                }
                else if (belleroObject.type == Common.ObjType.Region)
                {
                    range =
                        belleroObject.ws.get_Range(belleroObject.ws.Cells[belleroObject.firstRow, belleroObject.firstCol],
                            belleroObject.ws.Cells[belleroObject.firstRow + belleroObject.remoteRows - 1,
                                belleroObject.firstCol + belleroObject.remoteCols - 1]);
                }
                else
                {
                    Logger.Error(StringResources.GetResourceString(48013));
                    throw new Exception(StringResources.GetResourceString(48058));
                }

                object[,] formulas;
                // A single-cell Range returns its Formula as one string, not an array, so a 1x1
                // array is built by hand. Any larger block comes back as a 1-based object array.
                // The shift offsets are firstCol - 1 and firstRow - 1. ShiftFormula takes the
                // sheet name before the address, while ShiftFormulaArray takes the address first.
                if (range.Rows.Count == 1)
                {
                    if (range.Columns.Count == 1)
                    {
                        formulas = (object[,])Array.CreateInstance(typeof(object),
                            new int[] { 1, 1 }, new int[] { 1, 1 });
                        string formula = range.Formula.ToString();
                        formulas[1, 1] = FormulaReferenceShifter.ShiftFormula(
                            formula, belleroObject
                                .firstCol - 1,
                            belleroObject.firstRow - 1, belleroObject.ws.Name,
                            range.Address);
                    }
                    else
                    {
                        formulas = FormulaReferenceShifter.ShiftFormulaArray(
                            (object[,])range.Formula, belleroObject
                                .firstCol - 1,
                            belleroObject.firstRow - 1, range.Address,
                            belleroObject.ws.Name);
                    }
                }
                else
                {
                    formulas = FormulaReferenceShifter.ShiftFormulaArray(
                        (object[,])range.Formula, belleroObject.firstCol - 1,
                        belleroObject.firstRow - 1, range.Address,
                        belleroObject.ws.Name);
                }

                // Area coordinates are 1-based and relative to the block, matching formulas, while
                // values is 0-based, hence the minus one. For example, an area with Row 2 and
                // RowCount 3 fills block rows 2 to 4 from values rows 1 to 3. Cells outside every
                // area keep their shifted formulas.
                foreach (var area in areas)
                {
                    for (int row = area.Row;
                        row <= area.Row +
                        area.RowCount - 1; row++)
                    {
                        for (int col =
                                area.Column;
                            col <=
                            area.Column +
                            area.ColumnCount - 1;
                            col++)
                        {
                            formulas[row, col] =
                                values[row - 1, col - 1];
                        }
                    }
                }

                // Writes the whole block back in a single assignment instead of one call per cell.
                range.Formula = formulas;
                Logger.Error(StringResources.GetResourceString(48081) + formulas.ToString());
                Logger.Info(StringResources.GetResourceString(48112));
            }
            catch (Exception e)
            {
                Logger.Error(StringResources.GetResourceString(48145), e);
                return -1;
            }
            finally
            {
                if (range != null)
                {
                    range.Dispose();
                }

                // The mask is cleared in the finally so that neither a failed write nor a thrown
                // error leaves it set.
                Common.Error.eventMask = false;
            }
            return 0;
        }
    }
}
