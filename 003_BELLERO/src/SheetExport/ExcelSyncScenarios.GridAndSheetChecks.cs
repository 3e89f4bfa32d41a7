/*
 * Scenario tests that each build a TestCaseResult from the running method and return it, filling
 * failureType and failureMessage when a check fails and leaving them untouched otherwise. Two
 * tests are pure computations: one runs fixed 2x2 formula grids through FormulaReferenceShifter
 * and matches each result cell against stored resource strings, and the other round-trips a random
 * 30x40 grid through BackgroundSync serialization and diffing. The remaining tests drive the live
 * spreadsheet and the sync API. They swap fields of the shared Configurator.config for fixed test
 * values and write the saved values back before returning normally. The workbook test also
 * detaches Core's event handlers around each workbook close and re-registers the client over
 * PipeBridge with the restored credentials.
 */
using System;
using Microsoft.Win32;
using NetOffice;
using NetOffice.ExcelApi;
using NetOffice.ExcelApi.Enums;
using System.Reflection;
using Newtonsoft.Json;
using BELLERO.Client;
using BELLERO.Client.Common;
namespace SheetExport
{
    internal partial class ExcelSyncScenarios
    {
        /// <summary>
        /// Runs six stages, each filling a 2x2 grid, shifting it and comparing all four cells to
        /// expected resource strings. Each stage runs only when the previous one matched, so the
        /// first mismatch returns the shared failure message and later stages are skipped. When
        /// every stage matches, res comes back with no failure fields set.
        /// </summary>
        [TestCategory("functions")]
        public TestCaseResult TestArrayFunctionResults()
        {
            TestCaseResult res = new TestCaseResult(System.Reflection.MethodInfo.GetCurrentMethod());
            // The grid is built with lower bounds of 1 so that indexes [1,1] to [2,2] match the
            // 1-based arrays Excel's Range.Value2 uses; a plain new object[2,2] would make these
            // indexes throw.
            object[,] values = (object[,])Array.CreateInstance(typeof(object), new int[] { 2, 2 }, new int[] { 1, 1 });
            values[1, 1] = StringResources.GetResourceString(61560);
            values[1, 2] = StringResources.GetResourceString(61595);
            values[2, 1] = StringResources.GetResourceString(61636);
            values[2, 2] = StringResources.GetResourceString(61713);
            // The shifter takes two integer offsets and two string arguments. Across the stages
            // the offsets cover (1,1), (10,-3), (-3,7), (-1,-1), (-5,5) and (3,5), so both
            // positive and negative shifts are exercised.
            values = FormulaReferenceShifter.ShiftFormulaArray(values, 1, 1, StringResources.GetResourceString(61766), "");
            // Equals is called on the returned cells, so a null cell coming back from the shifter
            // throws here rather than counting as a mismatch.
            if (values[1, 1].Equals(StringResources.GetResourceString(61793)) && values[1, 2].Equals(StringResources.GetResourceString(61834)) && values[2, 1].Equals(StringResources.GetResourceString(61879)) && values[2, 2].Equals(StringResources.GetResourceString(61956)))
            {
                values[1, 1] = StringResources.GetResourceString(62072);
                values[1, 2] = StringResources.GetResourceString(62127);
                values[2, 1] = StringResources.GetResourceString(62180);
                values[2, 2] = StringResources.GetResourceString(62235);
                values = FormulaReferenceShifter.ShiftFormulaArray(values, 10, -3, StringResources.GetResourceString(61766), "");
                if (values[1, 1].Equals(StringResources.GetResourceString(62276)) && values[1, 2].Equals(StringResources.GetResourceString(62331)) && values[2, 1].Equals(StringResources.GetResourceString(62380)) && values[2, 2].Equals(StringResources.GetResourceString(62433)))
                {
                    values[1, 1] = StringResources.GetResourceString(62525);
                    values[1, 2] = StringResources.GetResourceString(62568);
                    values[2, 1] = StringResources.GetResourceString(62615);
                    values[2, 2] = StringResources.GetResourceString(62670);
                    values = FormulaReferenceShifter.ShiftFormulaArray(values, -3, 7, StringResources.GetResourceString(62769), "");
                    if (values[1, 1].Equals(StringResources.GetResourceString(49228)) && values[1, 2].Equals(StringResources.GetResourceString(62786)) && values[2, 1].Equals(StringResources.GetResourceString(62831)) && values[2, 2].Equals(StringResources.GetResourceString(62888)))
                    {
                        values[1, 1] = StringResources.GetResourceString(62995);
                        values[1, 2] = StringResources.GetResourceString(63054);
                        values[2, 1] = StringResources.GetResourceString(63131);
                        values[2, 2] = StringResources.GetResourceString(63150);
                        values = FormulaReferenceShifter.ShiftFormulaArray(values, -1, -1, StringResources.GetResourceString(63195), "");
                        // The lower row of this stage is expected to equal resource 49228, the
                        // same expected value used for whole cells in stages three and six.
                        if (values[1, 1].Equals(StringResources.GetResourceString(63216)) && values[1, 2].Equals(StringResources.GetResourceString(63263)) && values[2, 1].Equals(StringResources.GetResourceString(49228)) && values[2, 2].Equals(StringResources.GetResourceString(49228)))
                        {
                            values[1, 1] = StringResources.GetResourceString(63336);
                            values[1, 2] = StringResources.GetResourceString(63359);
                            values[2, 1] = StringResources.GetResourceString(63388);
                            values[2, 2] = StringResources.GetResourceString(63435);
                            // The third argument is null here, which tests the shifter's handling
                            // of a missing value for that parameter, where the other stages pass a
                            // resource string.
                            values = FormulaReferenceShifter.ShiftFormulaArray(values, -5, 5, null, "");
                            if (values[1, 1].Equals(StringResources.GetResourceString(63492)) && values[1, 2].Equals(StringResources.GetResourceString(63515)) && values[2, 1].Equals(StringResources.GetResourceString(63544)) && values[2, 2].Equals(StringResources.GetResourceString(63593)))
                            {
                                values[1, 1] = StringResources.GetResourceString(63654);
                                values[1, 2] = StringResources.GetResourceString(63677);
                                values[2, 1] = StringResources.GetResourceString(63720);
                                values[2, 2] = StringResources.GetResourceString(63775);
                                // This is the only stage that passes a non-empty fourth argument.
                                // Three of its four cells are expected to come out as resource
                                // 49228.
                                values = FormulaReferenceShifter.ShiftFormulaArray(values, 3, 5, StringResources.GetResourceString(63798), StringResources.GetResourceString(63811));
                                if (values[1, 1].Equals(StringResources.GetResourceString(49228)) && values[1, 2].Equals(StringResources.GetResourceString(49228)) && values[2, 1].Equals(StringResources.GetResourceString(49228)) && values[2, 2].Equals(StringResources.GetResourceString(63826)))
                                {
                                }
                                else
                                {
                                    res.failureType = "Functionality error";
                                    res.failureMessage = "Simple_CreateArray test failed";
                                    return res;
                                }
                            }
                            else
                            {
                                res.failureType = "Functionality error";
                                res.failureMessage = "Simple_CreateArray test failed";
                                return res;
                            }
                        }
                        else
                        {
                            res.failureType = "Functionality error";
                            res.failureMessage = "Simple_CreateArray test failed";
                            return res;
                        }
                    }
                    else
                    {
                        res.failureType = "Functionality error";
                        res.failureMessage = "Simple_CreateArray test failed";
                        return res;
                    }
                }
                else
                {
                    res.failureType = "Functionality error";
                    res.failureMessage = "Simple_CreateArray test failed";
                    return res;
                }
            }
            else
            {
                res.failureType = "Functionality error";
                res.failureMessage = "Simple_CreateArray test failed";
                return res;
            }
            return res;
        }

        /// <summary>
        /// Fills a 30x40 grid of random 50-character strings and checks that two serialize/parse
        /// round trips give back an equal grid. It then changes one cell of the parsed copy, diffs
        /// the serialized original against the serialized copy, and checks the parsed diff cell by
        /// cell.
        /// </summary>
        [TestCategory("functions")]
        public TestCaseResult TestGridTransposeRoundTrip()
        {
            TestCaseResult res = new TestCaseResult(System.Reflection.MethodInfo.GetCurrentMethod());
            int arraySize1 = 30;
            int arraySize2 = 40;
            string[,] matrix1 = (string[,])Array.CreateInstance(typeof(string), new int[] { arraySize1, arraySize2 }, new int[] { 1, 1 });
            object[,] matrix2;
            int i, j;
            for (i = 1; i <= arraySize1; i++)
            {
                for (j = 1; j <= arraySize2; j++)
                {
                    matrix1[i, j] = RandomString(50);
                }
            }
            // Array covariance lets the string[,] pass as object[,]. Storing a non-string element
            // through obj1 would throw ArrayTypeMismatchException, but only matrix2 is written to
            // later.
            object[,] obj1 = matrix1;
            // Two nested round trips also check that output produced by ParseGrid can be
            // serialized again without loss, not only that a fresh grid survives one round trip.
            matrix2 = BackgroundSync.ParseGrid(BackgroundSync.SerializeGrid(BackgroundSync.ParseGrid(BackgroundSync.SerializeGrid(obj1))));
            obj1 = matrix1;
            if (!AreArraysEqual(obj1, matrix2))
            {
                res.failureType = "Functionality error";
                res.failureMessage = "Simple_CreateArrayArray test failed - arrays equal test failure.";
                return res;
            }
            // With integer division the changed cell is [15,20]. The loop below picks out the same
            // indexes with the same expressions.
            matrix2[arraySize1 / 2, arraySize2 / 2] = "SSSarrayModifiedBELLERO";
            obj1 = matrix1;
            // DiffGrids takes the serialized original first and the changed grid second. Parsing
            // its output must give a full 30x40 grid, because the loop indexes every cell from 1.
            object[,] newMatrix = BackgroundSync.ParseGrid(BackgroundSync.DiffGrids(BackgroundSync.SerializeGrid(obj1), BackgroundSync.SerializeGrid(matrix2)));
            for (int m = 1; m <= arraySize1; m++)
            {
                for (int n = 1; n <= arraySize2; n++)
                {
                    // Only the changed cell should carry the new text. Every other cell is
                    // expected to hold the fixed string compared on the else branch.
                    if (m == arraySize1 / 2 && n == arraySize2 / 2)
                    {
                        if (!newMatrix[m, n].Equals("SSSarrayModifiedBELLERO"))
                        {
                            res.failureType = "Functionality error";
                            res.failureMessage = "Check values failed.";
                            return res;
                        }
                    }
                    else if (!newMatrix[m, n].Equals("562949953406500"))
                    {
                        res.failureType = "Functionality error";
                        res.failureMessage = "Check values failed.";
                        return res;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Creates a sheet object with a fresh GUID id, fires the creation event and then the
        /// import event twice on the same object. It passes whenever none of these calls throws,
        /// because no result is checked.
        /// </summary>
        public TestCaseResult CreateObjectAndImport()
        {
            // The configured credentials are saved before fixed test values replace them. The
            // restore at the end runs only when the API calls return normally.
            string pass_cand = Configurator.config.password;
            string name_cand = Configurator.config.user_name;
            Configurator.config.password = "BELLERO";
            Configurator.config.user_name = "BELLERO";
            TestCaseResult res = new TestCaseResult(System.Reflection.MethodInfo.GetCurrentMethod());
            UserObj user = new UserObj(Configurator.config.id, Configurator.config.email, Configurator.config.user_name);
            BELLEROObj belleroObj = new BELLEROObj(null, StringResources.GetResourceString(61260), user, Configurator.config.user_name, 33, 44, ObjType.SHEET, true, 20, 30, Configurator.viewServerAddress, false, null, false);
            // A new GUID per run keeps each created object's id distinct from objects left on the
            // server by earlier runs.
            belleroObj.id = Guid.NewGuid().ToString();
            API.eventCreation(belleroObj, null);
            API.eventImport(belleroObj);
            API.eventImport(belleroObj);
            Configurator.config.password = pass_cand;
            Configurator.config.user_name = name_cand;
            return res;
        }

        /// <summary>
        /// Same create-and-import sequence as above with a single import, followed by a one-second
        /// pause before the configuration is restored.
        /// </summary>
        public TestCaseResult CreateObjectWithDelay()
        {
            string pass_cand = Configurator.config.password;
            string name_cand = Configurator.config.user_name;
            Configurator.config.password = "BELLERO";
            Configurator.config.user_name = "BELLERO";
            TestCaseResult res = new TestCaseResult(System.Reflection.MethodInfo.GetCurrentMethod());
            UserObj user = new UserObj(Configurator.config.id, Configurator.config.email, Configurator.config.user_name);
            BELLEROObj belleroObj = new BELLEROObj(null, StringResources.GetResourceString(61260), user, Configurator.config.user_name, 33, 44, ObjType.SHEET, true, 20, 30, Configurator.viewServerAddress, false, null, false);
            Guid idBefore = Guid.NewGuid();
            belleroObj.id = idBefore.ToString();
            string idAfter;
            idAfter = belleroObj.id;
            API.eventCreation(belleroObj, null);
            API.eventImport(belleroObj);
            System.Threading.Thread.Sleep(1000);
            string temp = RandomUnicodeString(5000000);
            Configurator.config.password = pass_cand;
            Configurator.config.user_name = name_cand;
            return res;
        }

        /// <summary>
        /// Publishes a sheet from an embedded workbook, subscribes a copy of it on a new sheet,
        /// then checks in four steps that the copy matches, stops matching after a local edit,
        /// still differs after the source is synced, and matches again after a refresh. At each
        /// step resultTest becomes true exactly when the observed state differs from the expected
        /// one, and the first true value skips the remaining steps and reports the failure.
        /// </summary>
        [TestCategory("functions")]
        public TestCaseResult TestWorkbookSheetSync()
        {
            // Handlers are removed before Workbooks.Close so they don't react to workbooks
            // closing. They are attached again before the new workbook is added and activated.
            Core.RemoveAllEvents();
            Core.application.Workbooks.Close();
            Core.AddAllEvents();
            ((Workbook)Core.application.Workbooks.Add(1)).Activate();
            string pass_cand = Configurator.config.password;
            string name_cand = Configurator.config.user_name;
            string mail_cand = Configurator.config.email;
            string id_cand = Configurator.config.id;
            Configurator.config.password = "BELLERO";
            Configurator.config.user_name = "BELLERO";
            Configurator.config.email = "BELLERO";
            Configurator.config.id = "SSSgui_client_console";
            // Registration happens before the try block, so an exception from here leaves the test
            // identity in Configurator.config without the cleanup below.
            string clientLoginJSON = JsonConvert.SerializeObject(new ClientLogin(StringResources.GetResourceString(64184), "", 80m, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
            string reqResult = PipeBridge.SendRequest(BELLEROGetType.REGISTER, clientLoginJSON);
            // A reply starting with this resource string is treated as a serialized error and
            // handed to Error.DeserializeException.
            if (reqResult.StartsWith(StringResources.GetResourceString(11327)))
            {
                Error.DeserializeException(reqResult);
            }
            TestCaseResult res = new TestCaseResult(System.Reflection.MethodInfo.GetCurrentMethod());
            string filePath = "";
            Workbook sourceWorkbook = null;
            bool resultTest = false;
            bool alertsBefore = true;
            try
            {
                alertsBefore = Core.application.DisplayAlerts;
                filePath = System.IO.Path.GetTempFileName();
                // The embedded workbook bytes are written to a temp file because Workbooks.Open
                // needs a path. That file is deleted on both the success path and the catch path.
                System.IO.File.WriteAllBytes(filePath, EmbeddedResources.Sheet01);
                sourceWorkbook = Core.application.Workbooks.Open(filePath, Missing.Value, false);
                if (sourceWorkbook == null)
                {
                    res.failureType = "problem on system level";
                    res.failureMessage = "sourceWorkbook == null";
                    return res;
                }
                Worksheet sourceWorksheet = sourceWorkbook.Worksheets[1] as Worksheet;
                Range sourceRange = sourceWorksheet.UsedRange;
                UserObj user = new UserObj(Configurator.config.id, Configurator.config.email, Configurator.config.user_name);
                BELLEROObj belleroObj;
                // The sheet id ends with the current time so each run publishes under a new id.
                // The whole used range is passed for both range arguments.
                int result = BackgroundSync.PublishView(ObjType.SHEET, user, Configurator.config.user_name, "testWorksheetSheetID" + DateTime.Now.ToString(), sourceRange, sourceRange, false, false, out belleroObj, null, null, ViewState.VIEW, null);
                // Takes the first object attached to the source sheet, which requires PublishView
                // to have attached at least one object; otherwise indexing [0] throws and the
                // catch reports a system-level failure.
                BELLEROObj belleroObjView = BELLEROObj.GetWsObjListInternal(sourceWorksheet)[0];
                Range sourceRange2 = sourceWorksheet.Cells[1, 1];
                sourceRange2.Select();
                // Takes the first object from a browse of up to 10 entries and treats it as the
                // one just published. Its fields are then overwritten to make it a full-sheet,
                // non-automatic copy that starts at A1 both locally and remotely.
                BELLEROObj belleroObjCopy = API.GetObjectList(new BrowseRequest("", 0, 10, null)).belleroObjList[0];
                belleroObjCopy.firstRow = sourceRange2.Row;
                belleroObjCopy.firstCol = sourceRange2.Column;
                belleroObjCopy.firstRemoteRow = 1;
                belleroObjCopy.firstRemoteCol = 1;
                // remoteRows and remoteCols of -1 go together with PartialType.FULL_SHEET rather
                // than a fixed remote size.
                belleroObjCopy.remoteRows = -1;
                belleroObjCopy.remoteCols = -1;
                belleroObjCopy.isAutomatic = false;
                belleroObjCopy.partialType = PartialType.FULL_SHEET;
                // Setting ws to a new sheet means the ranges compared below are the source sheet's
                // UsedRange and the copy sheet's UsedRange.
                belleroObjCopy.ws = sourceWorkbook.Worksheets.Add() as Worksheet;
                // This ten-second wait comes before the first sync of the copy, and another comes
                // before the refresh below, giving the server time to finish processing the
                // earlier step.
                System.Threading.Thread.Sleep(10000);
                int result5 = BackgroundSync.SynchronizeObject(belleroObjCopy);
                Range sourceRangeAfterdDataRecieve = sourceWorksheet.UsedRange;
                Range rangeBefore = belleroObjCopy.ws.UsedRange;
                resultTest = !RangesEqual(sourceRangeAfterdDataRecieve, rangeBefore);
                if (!resultTest)
                {
                    // Editing the source's top-left cell locally must leave the copy different
                    // until the source is synced and the copy refreshed.
                    sourceRangeAfterdDataRecieve[1, 1].Value2 = "SSSchange";
                    sourceRangeAfterdDataRecieve = sourceWorksheet.UsedRange;
                    rangeBefore = belleroObjCopy.ws.UsedRange;
                    resultTest = RangesEqual(sourceRangeAfterdDataRecieve, rangeBefore);
                    if (!resultTest)
                    {
                        // Syncing the source object alone is expected to leave the copy sheet
                        // unchanged, so equality here counts as a failure.
                        int result3 = BackgroundSync.SyncObject(belleroObjView, false, false);
                        sourceRangeAfterdDataRecieve = sourceWorksheet.UsedRange;
                        rangeBefore = belleroObjCopy.ws.UsedRange;
                        resultTest = RangesEqual(sourceRangeAfterdDataRecieve, rangeBefore);
                        if (!resultTest)
                        {
                            System.Threading.Thread.Sleep(10000);
                            // After the refresh the copy must match the source again, so the check
                            // flips back to failing on inequality.
                            int result4 = BackgroundSync.RefreshSheet(belleroObjCopy, true, false, true);
                            sourceRangeAfterdDataRecieve = sourceWorksheet.UsedRange;
                            rangeBefore = belleroObjCopy.ws.UsedRange;
                            resultTest = !RangesEqual(sourceRangeAfterdDataRecieve, rangeBefore);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Cleanup mirrors the success path: close without saving while events are
                // detached, delete the temp file, restore all four config fields, re-register with
                // the restored credentials and put DisplayAlerts back.
                Core.RemoveAllEvents();
                if (sourceWorkbook != null)
                {
                    sourceWorkbook.Close(false, false, Missing.Value);
                }
                Core.AddAllEvents();
                if (filePath != "")
                {
                    System.IO.File.Delete(filePath);
                }
                res.failureType = "problem on system level";
                res.failureMessage = "in catch";
                Configurator.config.password = pass_cand;
                Configurator.config.user_name = name_cand;
                Configurator.config.email = mail_cand;
                Configurator.config.id = id_cand;
                clientLoginJSON = JsonConvert.SerializeObject(new ClientLogin(StringResources.GetResourceString(64184), "", 80m, true, false, false, "", false, name_cand, CommonUtil.DecryptString(pass_cand), "", 0, "", "", new Culture(null), false));
                reqResult = PipeBridge.SendRequest(BELLEROGetType.REGISTER, clientLoginJSON);
                if (reqResult.StartsWith(StringResources.GetResourceString(11327)))
                {
                    Error.DeserializeException(reqResult);
                }
                Core.application.DisplayAlerts = alertsBefore;
                return res;
            }
            Core.RemoveAllEvents();
            // No null check is needed here, because a null workbook returns early inside the try.
            sourceWorkbook.Close(false, false, Missing.Value);
            Core.AddAllEvents();
            if (filePath != "")
            {
                System.IO.File.Delete(filePath);
            }
            Configurator.config.password = pass_cand;
            Configurator.config.user_name = name_cand;
            Configurator.config.email = mail_cand;
            Configurator.config.id = id_cand;
            clientLoginJSON = JsonConvert.SerializeObject(new ClientLogin(StringResources.GetResourceString(64184), "", 80m, true, false, false, "", false, name_cand, CommonUtil.DecryptString(pass_cand), "", 0, "", "", new Culture(null), false));
            reqResult = PipeBridge.SendRequest(BELLEROGetType.REGISTER, clientLoginJSON);
            if (reqResult.StartsWith(StringResources.GetResourceString(11327)))
            {
                Error.DeserializeException(reqResult);
            }
            Core.application.DisplayAlerts = alertsBefore;
            // resultTest still holds the outcome of the last step that ran, so it is true when any
            // step saw the wrong state.
            if (resultTest)
            {
                res.failureType = "functionality problem";
                res.failureMessage = "in error test";
                return res;
            }
            return res;
        }
    }
}
