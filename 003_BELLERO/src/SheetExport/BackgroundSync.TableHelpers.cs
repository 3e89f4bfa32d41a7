/*
 * Repoints chart formulas on a worksheet at the object's chart data sheet, and can remove every
 * shape except drop-downs. It also blanks or copies out table rectangles in a 1-based
 * two-dimensional cell array and rewrites table names inside defined-name references. Defined
 * names are then synced through SyncDefinedNames on the dispatcher thread. Most steps log failures
 * and carry on, but ClearTableCells logs and then rethrows.
 */
using BELLERO.Client;
using System;
using System.Collections.Generic;
using NetOffice.ExcelApi;
using System.Text.RegularExpressions;
using System.Threading;
using NetOffice.ExcelApi.Enums;

namespace SheetExport
{
    partial class BackgroundSync
    {
        /// <summary>
        /// For each chart on belleroObj.ws, swaps the sheet part of the chart title, each axis
        /// title and the first three series arguments for belleroObj.chartDataSheetName. This
        /// happens only when the formula starts with resource string 45373.
        /// </summary>
        static void RenameChartReferences(BELLEROObj belleroObj)
        {
            try
            {
                foreach (ChartObject chartObject in (ChartObjects)((_Worksheet) belleroObj.ws).ChartObjects())
                {
                    try
                    {
                        // The title has its own try, so a failure here is logged and the axes and
                        // series of the same chart are still processed.
                        if (((_Chart)chartObject.Chart).HasTitle)
                        {

                            string formula = ((_Chart)chartObject.Chart).ChartTitle.Formula;
                            if (formula.StartsWith(StringResources.GetResourceString(45373)))
                            {
                                // Splitting on the single quote makes element 1 the text between
                                // the first and second quote. For example, ='Old'!$A$1 splits into
                                // "=", "Old" and "!$A$1". A formula with no quote gives a single
                                // element, so parts[1] throws, and the catch below logs it.
                                string[] parts = formula.Split(new char[] { '\'' });
                                parts[1] = belleroObj.chartDataSheetName;
                                ((_Chart)chartObject.Chart).ChartTitle.Formula = string.Join(StringResources.GetResourceString(45376), parts);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(StringResources.GetResourceString(50292), ex);
                    }

                    // Each axis has its own try, so one bad axis title does not skip the others.
                    foreach (Axis axis in (Axes)((_Chart)chartObject.Chart).Axes())
                    {
                        try
                        {
                            if (axis.HasTitle)
                            {
                                string formula = axis.AxisTitle.Formula;
                                if (formula.StartsWith(StringResources.GetResourceString(45373)))
                                {
                                    string[] parts = formula.Split(new char[] { '\'' });
                                    parts[1] = belleroObj.chartDataSheetName;
                                    axis.AxisTitle.Formula = string.Join(StringResources.GetResourceString(45376), parts);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(StringResources.GetResourceString(50363), ex);
                        }
                    }


                    // The series formula is treated as a call whose argument list lies between the
                    // first '(' and the last ')'.
                    foreach (Series series in (SeriesCollection)((_Chart)chartObject.Chart).SeriesCollection())
                    {
                        string formula = "";
                        try
                        {
                            formula = series.Formula;
                            if (!formula.StartsWith(StringResources.GetResourceString(45373)))
                            {
                                // This continue runs inside the try and skips series whose formula
                                // lacks the prefix.
                                continue;
                            }


                            // For "X(A,B,C,1)", index1 is 1 and index2 is 9, so parts become "X(",
                            // "A,B,C,1" and ")".
                            int index1 = formula.IndexOf('(');
                            int index2 = formula.LastIndexOf(')');
                            string[] parts = new string[3];
                            parts[0] = formula.Substring(0, index1 + 1);
                            parts[1] = formula.Substring(index1 + 1, index2 - index1 - 1);
                            parts[2] = formula.Substring(index2);

                            // Only the first three comma-separated arguments are examined, and any
                            // later ones are rejoined unchanged.
                            string[] arguments = parts[1].Split(new char[] { ',' });

                            bool changed = false;
                            if (arguments.Length >= 1 && arguments[0] != null)
                            {
                                if (arguments[0].Contains(StringResources.GetResourceString(18551)))
                                {
                                    // Splitting on '!' puts the sheet qualifier before the first
                                    // '!' into segments[0]. For "Old!$A$1" that is "Old". It is
                                    // replaced by the data sheet name wrapped in resource 45376 on
                                    // both sides, then rejoined with resource 18551.
                                    string[] segments = arguments[0].Split(new char[] { '!' });
                                    segments[0] = StringResources.GetResourceString(45376) + belleroObj.chartDataSheetName + StringResources.GetResourceString(45376);
                                    arguments[0] = string.Join(StringResources.GetResourceString(18551), segments);
                                    changed = true;
                                }
                            }
                            if (arguments.Length > 1 && arguments[1] != null)
                            {
                                if (arguments[1].Contains(StringResources.GetResourceString(18551)))
                                {
                                    string[] segments = arguments[1].Split(new char[] { '!' });
                                    segments[0] = StringResources.GetResourceString(45376) + belleroObj.chartDataSheetName + StringResources.GetResourceString(45376);
                                    arguments[1] = string.Join(StringResources.GetResourceString(18551), segments);
                                    changed = true;
                                }
                            }
                            if (arguments.Length > 2 && arguments[2] != null)
                            {
                                if (arguments[2].Contains(StringResources.GetResourceString(18551)))
                                {
                                    string[] segments = arguments[2].Split(new char[] { '!' });
                                    segments[0] = StringResources.GetResourceString(45376) + belleroObj.chartDataSheetName + StringResources.GetResourceString(45376);
                                    arguments[2] = string.Join(StringResources.GetResourceString(18551), segments);
                                    changed = true;
                                }
                            }

                            // The formula is written back only when at least one argument was
                            // rewritten, so untouched series keep their original formula.
                            if (changed)
                            {
                                parts[1] = string.Join(StringResources.GetResourceString(10487), arguments);
                                series.Formula = string.Join("", parts);
                            }

                        }
                        catch (Exception ex)
                        {
                            // formula is declared outside the try so the log shows the text that
                            // failed. It is empty if reading series.Formula itself threw.
                            Logger.Error(StringResources.GetResourceString(50432) + formula, ex);
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                // Enumerating ChartObjects, Axes or SeriesCollection is not inside an inner try,
                // so a failure there ends processing of all remaining charts.
                Logger.Error(StringResources.GetResourceString(50499), ex);
            }


        }

        /// <summary>
        /// Runs only when deleteShapes is true. It removes every shape whose DrawingObject is not a
        /// DropDown.
        /// </summary>
        static void DeleteNonDropDownShapes(BELLEROObj belleroObj, bool deleteShapes)
        {

            try
            {
                //清空工作表中除下拉框以外的所有图形
                if (deleteShapes)
                {
                    Shapes shapes = ((_Worksheet)belleroObj.ws).Shapes;
                    // Shapes is 1-based, and deleting shifts later indices down. Walking from
                    // Count to 1 keeps the remaining indices valid, whereas a forward loop would
                    // skip the shape after each deletion.
                    for (int i = shapes.Count; i > 0; i--)
                    {
                        Shape shape = shapes[i];
                        if (!(shape.DrawingObject is DropDown))
                        {
                            shape.Delete();
                        }
                    }
                    Logger.Info(StringResources.GetResourceString(50564));
                }
            }
            catch (Exception ex)
            {
                // An exception stops deletion of the remaining shapes. It is logged, not rethrown.
                Logger.Error(StringResources.GetResourceString(50615), ex);

            }
        }

        /// <summary>
        /// Writes "" into each table's rectangle in cells, where row and col give the top-left
        /// corner and rows and cols give the size. For example, row 3, col 2, rows 2, cols 2 clears
        /// [3,2], [3,3], [4,2] and [4,3]. A null dictionary clears nothing.
        /// </summary>
        static void ClearTableCells(object[,] cells, Dictionary<string, Table> tables)
        {
            try
            {
                if (null != tables)
                {
                    foreach (Table table in tables.Values)
                    {
                        for (int i = 1; i <= table.rows; i++)
                            for (int j = 1; j <= table.cols; j++)
                            {
                                try
                                {
                                    // A cell outside the array bounds throws. That one cell is
                                    // logged and the loop continues with the next.
                                    cells[table.row + i - 1, table.col + j - 1] = "";
                                }
                                catch
                                {
                                    Logger.Error(StringResources.GetResourceString(50692));
                                }
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other helpers, this one rethrows after logging, so the caller sees
                // the failure.
                Logger.Error(StringResources.GetResourceString(50692), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies one table's rectangle out of cells into a new array with the same 1-based
        /// indexing. Any position that cannot be read is filled with "".
        /// </summary>
        static object[,] ReadTableRegion(object[,] cells, Table table)
        {
            // Lower bounds of {1,1} make region[1,1] the table's top-left cell, matching the
            // offsets used below. A zero row or column count yields an empty array and the loops
            // do not run.
            object[,] region = (object[,])Array.CreateInstance(typeof(object), new int[] { table.rows, table.cols }, new int[] { 1, 1 });

            for (int i = 1; i <= table.rows; i++)
            {
                for (int j = 1; j <= table.cols; j++)
                {
                    try
                    {
                        region[i, j] = cells[table.row + i - 1, table.col + j - 1];
                    }
                    catch
                    {
                        region[i, j] = "";
                    }
                }
            }
            return region;

        }

        /// <summary>
        /// Changes the names in place. For every table whose local name differs from its original
        /// name, matches of the pattern built around originalName in both RefersTo and
        /// RefersToLocal are replaced with localName. A null tablesName leaves the names untouched.
        /// </summary>
        public static void ReplaceLocalTableNames(BELLEROObj belleroObj, List<NamedReference> names)
        {
            if (belleroObj.tablesName != null)
            {
                foreach (TableName tableName in belleroObj.tablesName.Values)
                {
                    // Tables whose two names are equal need no rewriting, so no regex is built for
                    // them.
                    if (!tableName.originalName.Equals(tableName.localName))
                    {
                        Regex pattern = new Regex(StringResources.GetResourceString(50755) + tableName.originalName + StringResources.GetResourceString(50790));

                        foreach (NamedReference reference in names)
                        {
                            reference.RefersTo = pattern.Replace(reference.RefersTo, tableName.localName);
                            reference.RefersToLocal = pattern.Replace(reference.RefersToLocal, tableName.localName);
                        }
                    }
                }

            }


        }

        /// <summary>
        /// On the dispatcher thread, SyncDefinedNames runs directly. From any other thread,
        /// Core.Dispatch is given refreshHandler, belleroObj, and names, structures, extended and
        /// fullSync packed in SyncDefinedNames' parameter order. The dispatch result is not used,
        /// and exceptions from either path are logged without being rethrown.
        /// </summary>
        public static void ApplyOnDispatcherThread(BELLEROObj belleroObj, List<NamedReference> names, List<NamedReference> structures, bool extended, bool fullSync = true)
        {
            try
            {
                //注意：在一张工作表中写入数据，需要是单线程的
                if (Thread.CurrentThread == Core.dispatcher.Thread)
                {
                    SyncDefinedNames(belleroObj, names, structures, extended, fullSync);
                }
                else
                {
                    object result = Core.Dispatch(refreshHandler, belleroObj, new object[] { names, structures, extended, fullSync });
                }
            }
            catch (Exception ex)
            {
                Logger.Error(StringResources.GetResourceString(50833), ex);
            }

        }

    }
}
