/*
 * Drives a live Excel instance through NetOffice to check login handling and the publishing of
 * objects from workbooks. Each scenario closes all open workbooks, opens a fresh one, and saves
 * the four credential fields of the shared Configurator.config. It then puts test values in their
 * place and sends a LOGIN request through PipeBridge. Before returning, it puts the saved
 * credentials back and logs in again with them, so later code that reads Configurator.config sees
 * the original identity. The two object scenarios also write an embedded workbook to a temp file,
 * publish a range from it through BackgroundSync.PublishView, and check that GetWsObjListInternal
 * then lists an object on the sheet.
 */
using BELLERO.Client.Common;
using System;
using NetOffice.ExcelApi;

using System.IO;
using System.Reflection;

namespace SheetExport
{
    partial class ExcelSyncScenarios
    {
        /// <summary>
        /// Compares two ranges by size and then by the text of each cell's Value2. It returns false
        /// at the first difference and true only when every cell matches. Cells are compared
        /// through ToString, so a cell holding the number 3.0 matches one holding the text "3",
        /// because the double 3.0 prints as "3".
        /// </summary>
        private bool RangesEqual(Range first, Range second)
        {
            // Both dimensions must match on their own, so a 2x3 range and a 3x2 range give false
            // even though each holds six cells.
            if (first.Rows.Count != second.Rows.Count || first.Columns.Count != second.Columns.Count)
            {
                return false;
            }
            else
            {
                // For a single cell, Value2 is a scalar rather than an array, so it cannot go
                // through the object[,] cast used below and is compared directly.
                if (first.Rows.Count == 1 && first.Columns.Count == 1)
                {
                    object firstValue = first.Value2;
                    object secondValue = second.Value2;
                    // Two nulls, meaning two empty cells, count as equal. Two non-null values are
                    // equal only when their strings match, and a null against a non-null falls
                    // through to the else branch and returns false.
                    if ((firstValue == null && secondValue == null) || (firstValue != null && secondValue != null && firstValue.ToString() == secondValue.ToString()))
                    { }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // For a multi-cell range, Value2 is a two-dimensional array that starts at
                    // index 1 in both dimensions. That is why both loops below run from 1 up to
                    // and including the count.
                    object[,] firstValues = (object[,])first.Value2;
                    object[,] secondValues = (object[,])second.Value2;

                    int rowCount = first.Rows.Count;
                    int columnCount = first.Columns.Count;
                    
                    int column = 0;
                    int row = 0;

                    for (row = 1; row <= rowCount; row++)
                    {
                        for (column = 1; column <= columnCount; column++)
                        {
                            // An empty cell matches only another empty cell. Once both values are
                            // known to be non-null, the last branch can safely call ToString on
                            // each.
                            if (firstValues[row, column] == null && secondValues[row, column] == null)
                            { }
                            else if ((firstValues[row, column] == null && secondValues[row, column] != null) ||
                                     firstValues[row, column] != null && secondValues[row, column] == null)
                            {
                                return false;
                            }
                            else if (firstValues[row, column].ToString() != secondValues[row, column].ToString())
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            // Reached only when the sizes agree and no cell pair differed.
            return true;
        }
        /// <summary>
        /// Logs in with test credentials and marks the result Unsat when the response reports an
        /// error. In every other case it returns a result with no failure set. The original
        /// credentials are restored, and the login repeated, before the result is built.
        /// </summary>
        [TestCategory("unit")]
        public TestCaseResult RunLoginCheck()
        {
            // Removes the add-in's event handlers for the bulk close and adds them back right
            // after it, so that the close runs with the handlers detached.
            BELLERO.Client.Core.RemoveAllEvents();
            BELLERO.Client.Core.application.Workbooks.Close();
            BELLERO.Client.Core.AddAllEvents();

            // Starts the scenario with a new, active workbook so it does not depend on whatever
            // was open before.
            NetOffice.ExcelApi.Workbook workbook = BELLERO.Client.Core.application.Workbooks.Add(1);
            workbook.Activate();

            // These four values are written back after the test login. Skipping that would leave
            // the shared config holding the test identity.
            string savedPassword = BELLERO.Client.Common.Configurator.config.password;
            string savedUserName = BELLERO.Client.Common.Configurator.config.user_name;
            string savedEmail = BELLERO.Client.Common.Configurator.config.email;
            string savedId = BELLERO.Client.Common.Configurator.config.id;

            // The id of "-1" and the test names are what UserObj and the login payload read in the
            // steps after this.
            BELLERO.Client.Common.Configurator.config.password = "test";
            BELLERO.Client.Common.Configurator.config.user_name = "testuser@sample.example";
            BELLERO.Client.Common.Configurator.config.email = "testuser@sample.example";
            BELLERO.Client.Common.Configurator.config.id = "-1";

            // The password sent is DecryptString applied to config.password. The raw "test" value
            // therefore goes through the same decryption as a stored password. The other
            // positional arguments are fixed and are the same in every login this code builds.
            string loginJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("login",
                 "",
                 (decimal)(80.0),
                 true,
                 false,
                 false,
                 "",
                 false,
                 BELLERO.Client.Common.Configurator.config.user_name,
                 BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password),
                 "",
                 (decimal)(0.0), "", "", new BELLERO.Client.Common.Culture((string)null), false));
            // SendRequest returns a string. An error shows up as a reply that starts with
            // "Exception.", not as a thrown exception, so the check below is a prefix test.
            string JResult = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN, loginJson);
            bool loginFailed = false;
            if (JResult.StartsWith("Exception."))
            {
                // loginFailed is set only after DeserializeException returns normally for the
                // error text.
                BELLERO.Client.Common.Error.DeserializeException(JResult);
                loginFailed = true;
            }

            // Closes the scenario workbook without saving it, again with the handlers detached.
            BELLERO.Client.Core.RemoveAllEvents();
            workbook.Close(false, false);
            BELLERO.Client.Core.AddAllEvents();

            // The real credentials must be back in place before the next request, so that the
            // second login runs under the original identity.
            BELLERO.Client.Common.Configurator.config.password = savedPassword;
            BELLERO.Client.Common.Configurator.config.user_name = savedUserName;
            BELLERO.Client.Common.Configurator.config.email = savedEmail;
            BELLERO.Client.Common.Configurator.config.id = savedId;

            // Same payload as the first login, built from the restored values.
            loginJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("login",
                 "",
                 (decimal)(80.0),
                 true,
                 false,
                 false,
                 "",
                 false,
                 BELLERO.Client.Common.Configurator.config.user_name,
                 BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password),
                 "",
                 (decimal)(0.0), "", "", new BELLERO.Client.Common.Culture((string)null), false));
            JResult = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN, loginJson);
            // The response to the restoring login is checked the same way, but it has no effect on
            // the test result.
            if (JResult.StartsWith("Exception."))
            {
                BELLERO.Client.Common.Error.DeserializeException(JResult);
            }

            // The result is tied to this method through reflection on the current method.
            TestCaseResult testResult = new TestCaseResult(MethodBase.GetCurrentMethod());
            // Unsat only when the test login returned an "Exception." reply. No failure fields are
            // set otherwise.
            if (loginFailed)
            {
                testResult.failureType = "Unsat";
                testResult.failureMessage = "Saving data while not logged in is not handled.";
                return testResult;
            }

            return testResult;
        }
        /// <summary>
        /// Follows the same steps as RunLoginCheck with a different test user name. The difference
        /// is that loginFailed becomes true only when DeserializeException throws. An "Exception."
        /// reply that deserializes without throwing leaves the result with no failure set.
        /// </summary>
        [TestCategory("unit")]
        public TestCaseResult RunLoginCheckWithErrorCatch()
        {
            BELLERO.Client.Core.RemoveAllEvents();
            BELLERO.Client.Core.application.Workbooks.Close();
            BELLERO.Client.Core.AddAllEvents();

            NetOffice.ExcelApi.Workbook workbook = BELLERO.Client.Core.application.Workbooks.Add(1);
            workbook.Activate();

            string savedPassword = BELLERO.Client.Common.Configurator.config.password;
            string savedUserName = BELLERO.Client.Common.Configurator.config.user_name;
            string savedEmail = BELLERO.Client.Common.Configurator.config.email;
            string savedId = BELLERO.Client.Common.Configurator.config.id;

            BELLERO.Client.Common.Configurator.config.password = "test";
            BELLERO.Client.Common.Configurator.config.user_name = "test@sample.example";
            BELLERO.Client.Common.Configurator.config.email = "test@sample.example";
            BELLERO.Client.Common.Configurator.config.id = "-1";

            string loginJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("login",
                 "",
                 (decimal)(80.0),
                 true,
                 false,
                 false,
                 "",
                 false,
                 BELLERO.Client.Common.Configurator.config.user_name,
                 BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password),
                 "",
                 (decimal)(0.0), "", "", new BELLERO.Client.Common.Culture((string)null), false));
            string JResult = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN, loginJson);
            bool loginFailed = false;
            // An exception thrown by DeserializeException is caught here and turned into the
            // failed flag instead of escaping the method.
            if (JResult.StartsWith("Exception."))
            {
                try
                {
                    BELLERO.Client.Common.Error.DeserializeException(JResult);
                }
                catch (Exception)
                {
                    loginFailed = true;
                }
            }

            BELLERO.Client.Core.RemoveAllEvents();
            workbook.Close(false, false);
            BELLERO.Client.Core.AddAllEvents();

            // Restored before the second login, exactly as in RunLoginCheck.
            BELLERO.Client.Common.Configurator.config.password = savedPassword;
            BELLERO.Client.Common.Configurator.config.user_name = savedUserName;
            BELLERO.Client.Common.Configurator.config.email = savedEmail;
            BELLERO.Client.Common.Configurator.config.id = savedId;

            loginJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("login",
                 "",
                 (decimal)(80.0),
                 true,
                 false,
                 false,
                 "",
                 false,
                 BELLERO.Client.Common.Configurator.config.user_name,
                 BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password),
                 "",
                 (decimal)(0.0), "", "", new BELLERO.Client.Common.Culture((string)null), false));
            JResult = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN, loginJson);
            if (JResult.StartsWith("Exception."))
            {
                BELLERO.Client.Common.Error.DeserializeException(JResult);
            }

            TestCaseResult testResult = new TestCaseResult(MethodBase.GetCurrentMethod());
            if (loginFailed)
            {
                testResult.failureType = "Unsat";
                // The failure message comes from the string resources, looked up by a numeric key.
                testResult.failureMessage = StringResources.GetResourceString(65612);
                return testResult;
            }

            return testResult;
        }
        /// <summary>
        /// Logs in with test credentials and opens the embedded Export01 workbook from a temp file.
        /// It publishes the sheet's used range as a COLUMN object and checks that the worksheet
        /// then lists at least one object. An exception anywhere in that work gives Unsat, and an
        /// empty list gives ASSERTION.
        /// </summary>
        [TestCategory("unit")]
        public TestCaseResult CreateObjectFromExportedWorkbook()
        {
            BELLERO.Client.Core.RemoveAllEvents();
            BELLERO.Client.Core.application.Workbooks.Close();
            BELLERO.Client.Core.AddAllEvents();

            BELLERO.Client.Core.application.Workbooks.Add(1).Activate();
            string savedPassword = BELLERO.Client.Common.Configurator.config.password;
            string savedUserName = BELLERO.Client.Common.Configurator.config.user_name;
            string savedEmail = BELLERO.Client.Common.Configurator.config.email;
            string savedId = BELLERO.Client.Common.Configurator.config.id;

            BELLERO.Client.Common.Configurator.config.password = "test";
            BELLERO.Client.Common.Configurator.config.user_name = "testuser@sample.example";
            BELLERO.Client.Common.Configurator.config.email = "testuser@sample.example";
            BELLERO.Client.Common.Configurator.config.id = "-1";

            string loginJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("login",
                 "",
                 (decimal)(80.0),
                 true,
                 false,
                 false,
                 "",
                 false,
                 BELLERO.Client.Common.Configurator.config.user_name,
                 BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password),
                 "",
                 (decimal)(0.0), "", "", new BELLERO.Client.Common.Culture((string)null), false));
            // The test login's response is checked, but the scenario carries on whatever it was.
            string JResult = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN, loginJson);
            if (JResult.StartsWith("Exception."))
            {
                BELLERO.Client.Common.Error.DeserializeException(JResult);
            }

            TestCaseResult testResult = new TestCaseResult(MethodBase.GetCurrentMethod());
            // tempFile and exportedWorkbook start out empty so that the catch block can tell what
            // to clean up. An empty path means no temp file was created, and null means no
            // workbook was opened.
            string tempFile = "";
            NetOffice.ExcelApi.Workbook exportedWorkbook = null;
            bool spacesMissing = false;
            // The current DisplayAlerts value is captured inside the try and written back on both
            // exit paths. If reading it throws, the restore writes this default of true.
            bool displayAlerts = true;
            try
            {
                displayAlerts = BELLERO.Client.Core.application.DisplayAlerts;
                // GetTempFileName creates an empty file. The embedded workbook bytes overwrite it
                // so that Excel can open the workbook by path.
                tempFile = Path.GetTempFileName();
                File.WriteAllBytes(tempFile, EmbeddedResources.Export01);
                // The third argument to Open is ReadOnly, so false opens the workbook as editable.
                exportedWorkbook = BELLERO.Client.Core.application.Workbooks.Open(tempFile, Missing.Value, false);
                if (exportedWorkbook == null)
                {
                    // Returns straight away with an ASSERTION result when Open yields null.
                    testResult.failureType = "ASSERTION";
                    testResult.failureMessage = "Template file not found.";
                    return testResult;
                }
                NetOffice.ExcelApi.Worksheet worksheet = exportedWorkbook.Worksheets[1] as NetOffice.ExcelApi.Worksheet;
                // UsedRange covers the cells in use on the first sheet and is passed as both range
                // arguments to PublishView.
                NetOffice.ExcelApi.Range usedRange = worksheet.UsedRange;

                BELLERO.Client.UserObj uoEditor = new BELLERO.Client.UserObj(BELLERO.Client.Common.Configurator.config.id, BELLERO.Client.Common.Configurator.config.email, BELLERO.Client.Common.Configurator.config.user_name);
                // Adding the current time to the name keeps the record name different from one run
                // to the next.
                string recordName = "LLoginDefaultTest-1 " + DateTime.Now.ToString();

                BELLERO.Client.BELLEROObj publishedObj;
                // The published object comes back through the out parameter, but the check below
                // looks at the worksheet's object list instead.
                BackgroundSync.PublishView(BELLERO.Client.Common.ObjType.COLUMN, uoEditor, BELLERO.Client.Common.Configurator.config.user_name, recordName, usedRange, usedRange, false, false, out publishedObj, null, null, BELLERO.Client.Common.ViewState.NORMAL, null);

                // The first listed object, or null if the list is empty, decides spacesMissing. An
                // empty list leads to the ASSERTION result after cleanup.
                System.Collections.Generic.List<BELLERO.Client.BELLEROObj> objList = BELLERO.Client.BELLEROObj.GetWsObjListInternal(worksheet);
                BELLERO.Client.BELLEROObj firstObj = null;
                if (objList.Count > 0) firstObj = objList[0];

                spacesMissing = firstObj == null;
            }
            catch (Exception)
            {
                // Any exception in the try, including one from PublishView, ends up here. Because
                // this branch returns, it repeats the whole cleanup: close the workbook, delete
                // the temp file, restore the credentials, log in again and restore DisplayAlerts.
                BELLERO.Client.Core.RemoveAllEvents();
                if (exportedWorkbook != null) exportedWorkbook.Close(false, false);
                BELLERO.Client.Core.AddAllEvents();
                if (tempFile != "")
                {
                    File.Delete(tempFile);
                }

                // Every exception from the publishing steps is reported as this single Unsat
                // result.
                testResult.failureType = "Unsat";
                testResult.failureMessage = "Saving data while not logged in is not handled.";

                // The credentials are restored and the login repeated here too, so an exception
                // never leaves the test identity active.
                BELLERO.Client.Common.Configurator.config.password = savedPassword;
                BELLERO.Client.Common.Configurator.config.user_name = savedUserName;
                BELLERO.Client.Common.Configurator.config.email = savedEmail;
                BELLERO.Client.Common.Configurator.config.id = savedId;

                loginJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("login",
                     "",
                     (decimal)(80.0),
                     true,
                     false,
                     false,
                     "",
                     false,
                     BELLERO.Client.Common.Configurator.config.user_name,
                     BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password),
                     "",
                     (decimal)(0.0), "", "", new BELLERO.Client.Common.Culture((string)null), false));
                JResult = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN, loginJson);
                if (JResult.StartsWith("Exception."))
                {
                    BELLERO.Client.Common.Error.DeserializeException(JResult);
                }
                // Puts back the DisplayAlerts value captured at the start of the try.
                BELLERO.Client.Core.application.DisplayAlerts = displayAlerts;
                return testResult;
            }
            // Normal path: the workbook is closed without saving, the temp file is deleted, and
            // the credentials and login are restored before the assertion is evaluated.
            BELLERO.Client.Core.RemoveAllEvents();
            exportedWorkbook.Close(false, false);
            BELLERO.Client.Core.AddAllEvents();
            if (tempFile != "")
            {
                File.Delete(tempFile);
            }

            BELLERO.Client.Common.Configurator.config.password = savedPassword;
            BELLERO.Client.Common.Configurator.config.user_name = savedUserName;
            BELLERO.Client.Common.Configurator.config.email = savedEmail;
            BELLERO.Client.Common.Configurator.config.id = savedId;

            loginJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("login",
                 "",
                 (decimal)(80.0),
                 true,
                 false,
                 false,
                 "",
                 false,
                 BELLERO.Client.Common.Configurator.config.user_name,
                 BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password),
                 "",
                 (decimal)(0.0), "", "", new BELLERO.Client.Common.Culture((string)null), false));
            JResult = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN, loginJson);
            if (JResult.StartsWith("Exception."))
            {
                BELLERO.Client.Common.Error.DeserializeException(JResult);
            }
            BELLERO.Client.Core.application.DisplayAlerts = displayAlerts;
            // The assertion is applied only after all cleanup, so a failing check still leaves
            // Excel and the config as they were.
            if (spacesMissing)
            {
                testResult.failureType = "ASSERTION";
                testResult.failureMessage = "Spaces not found";
                return testResult;
            }
            return testResult;
        }
        /// <summary>
        /// Works like CreateObjectFromExportedWorkbook, but opens the embedded Taskpane01 workbook
        /// and publishes a fixed block of cells as a RANGE object. The published object is received
        /// in rangeBELLERO, which is declared outside the try.
        /// </summary>
        [TestCategory("unit")]
        public TestCaseResult CreateObjectFromTaskpaneWorkbook()
        {
            BELLERO.Client.Core.RemoveAllEvents();
            BELLERO.Client.Core.application.Workbooks.Close();
            BELLERO.Client.Core.AddAllEvents();

            BELLERO.Client.Core.application.Workbooks.Add(1).Activate();
            string savedPassword = BELLERO.Client.Common.Configurator.config.password;
            string savedUserName = BELLERO.Client.Common.Configurator.config.user_name;
            string savedEmail = BELLERO.Client.Common.Configurator.config.email;
            string savedId = BELLERO.Client.Common.Configurator.config.id;

            BELLERO.Client.Common.Configurator.config.password = "test";
            BELLERO.Client.Common.Configurator.config.user_name = "testuser@sample.example";
            BELLERO.Client.Common.Configurator.config.email = "testuser@sample.example";
            BELLERO.Client.Common.Configurator.config.id = "-1";

            string loginJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("login",
                 "",
                 (decimal)(80.0),
                 true,
                 false,
                 false,
                 "",
                 false,
                 BELLERO.Client.Common.Configurator.config.user_name,
                 BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password),
                 "",
                 (decimal)(0.0), "", "", new BELLERO.Client.Common.Culture((string)null), false));
            string JResult = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN, loginJson);
            if (JResult.StartsWith("Exception."))
            {
                BELLERO.Client.Common.Error.DeserializeException(JResult);
            }

            TestCaseResult testResult = new TestCaseResult(MethodBase.GetCurrentMethod());
            // An empty path and a null workbook mark that nothing has been created yet, which the
            // catch block relies on.
            string tempFile = "";
            NetOffice.ExcelApi.Workbook taskpaneWorkbook = null;
            bool rangeMissing = false;
            bool displayAlerts = true;
            BELLERO.Client.BELLEROObj rangeBELLERO;

            try
            {
                displayAlerts = BELLERO.Client.Core.application.DisplayAlerts;
                tempFile = Path.GetTempFileName();
                // Overwrites the empty temp file with the embedded workbook bytes before Excel
                // opens it.
                File.WriteAllBytes(tempFile, EmbeddedResources.Taskpane01);
                taskpaneWorkbook = BELLERO.Client.Core.application.Workbooks.Open(tempFile, Missing.Value, false);
                if (taskpaneWorkbook == null)
                {
                    testResult.failureType = "ASSERTION";
                    testResult.failureMessage = "Template file not found.";
                    return testResult;
                }
                NetOffice.ExcelApi.Worksheet worksheet = taskpaneWorkbook.Worksheets[1] as NetOffice.ExcelApi.Worksheet;
                // Cells[3,8] to Cells[8,10] covers rows 3 to 8 and columns 8 to 10, which is
                // H3:J8. That is 6 rows by 3 columns, 18 cells in all.
                NetOffice.ExcelApi.Range sourceRange = worksheet.Range(worksheet.Cells[3, 8], worksheet.Cells[8, 10]);

                BELLERO.Client.UserObj uoEditor = new BELLERO.Client.UserObj(BELLERO.Client.Common.Configurator.config.id, BELLERO.Client.Common.Configurator.config.email, BELLERO.Client.Common.Configurator.config.user_name);
                // The timestamp keeps the record name different from one run to the next.
                string recordName = "Row Order " + DateTime.Now.ToString();

                // Publishes the block as a RANGE object, passing the same range for both range
                // arguments.
                BackgroundSync.PublishView(BELLERO.Client.Common.ObjType.RANGE, uoEditor, BELLERO.Client.Common.Configurator.config.user_name, recordName, sourceRange, sourceRange, false, false, out rangeBELLERO, null, null, BELLERO.Client.Common.ViewState.NORMAL, null);

                System.Collections.Generic.List<BELLERO.Client.BELLEROObj> objList = BELLERO.Client.BELLEROObj.GetWsObjListInternal(worksheet);
                BELLERO.Client.BELLEROObj firstObj = null;
                if (objList.Count > 0) firstObj = objList[0];

                // rangeMissing is true when the worksheet's object list is empty after publishing.
                rangeMissing = firstObj == null;
            }
            catch (Exception)
            {
                // Catch path: the same full cleanup as the normal path, because this branch
                // returns on its own.
                BELLERO.Client.Core.RemoveAllEvents();
                if (taskpaneWorkbook != null) taskpaneWorkbook.Close(false, false);
                BELLERO.Client.Core.AddAllEvents();
                if (tempFile != "")
                {
                    File.Delete(tempFile);
                }

                // Any exception in the publishing steps gives this single Unsat result.
                testResult.failureType = "Unsat";
                testResult.failureMessage = "Saving data while not logged in is not handled.";

                // The original identity is restored and logged in again before the early return.
                BELLERO.Client.Common.Configurator.config.password = savedPassword;
                BELLERO.Client.Common.Configurator.config.user_name = savedUserName;
                BELLERO.Client.Common.Configurator.config.email = savedEmail;
                BELLERO.Client.Common.Configurator.config.id = savedId;

                loginJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("login",
                     "",
                     (decimal)(80.0),
                     true,
                     false,
                     false,
                     "",
                     false,
                     BELLERO.Client.Common.Configurator.config.user_name,
                     BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password),
                     "",
                     (decimal)(0.0), "", "", new BELLERO.Client.Common.Culture((string)null), false));
                JResult = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN, loginJson);
                if (JResult.StartsWith("Exception."))
                {
                    BELLERO.Client.Common.Error.DeserializeException(JResult);
                }
                // Puts back the DisplayAlerts value captured at the start of the try.
                BELLERO.Client.Core.application.DisplayAlerts = displayAlerts;
                return testResult;
            }

            // Normal path: the workbook is closed without saving and the temp file is deleted.
            BELLERO.Client.Core.RemoveAllEvents();
            taskpaneWorkbook.Close(false, false);
            BELLERO.Client.Core.AddAllEvents();
            if (tempFile != "")
            {
                File.Delete(tempFile);
            }

            // The credentials and the login are restored before the assertion is checked.
            BELLERO.Client.Common.Configurator.config.password = savedPassword;
            BELLERO.Client.Common.Configurator.config.user_name = savedUserName;
            BELLERO.Client.Common.Configurator.config.email = savedEmail;
            BELLERO.Client.Common.Configurator.config.id = savedId;

            loginJson = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("login",
                 "",
                 (decimal)(80.0),
                 true,
                 false,
                 false,
                 "",
                 false,
                 BELLERO.Client.Common.Configurator.config.user_name,
                 BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password),
                 "",
                 (decimal)(0.0), "", "", new BELLERO.Client.Common.Culture((string)null), false));
            JResult = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.LOGIN, loginJson);
            if (JResult.StartsWith("Exception."))
            {
                BELLERO.Client.Common.Error.DeserializeException(JResult);
            }
            // Puts back the DisplayAlerts value captured at the start of the try.
            BELLERO.Client.Core.application.DisplayAlerts = displayAlerts;
            // ASSERTION when no object was listed on the worksheet. Otherwise the result carries
            // no failure.
            if (rangeMissing)
            {
                testResult.failureType = "ASSERTION";
                testResult.failureMessage = "Range not found";
                return testResult;
            }
            return testResult;
        }
    }
}
