/*
 * Runs integration scenarios inside a live Excel session and records their outcome. RunAllTests,
 * RunTestsNamed and RunTestsInCategory find public methods marked with TestCategoryAttribute by
 * reflection and pass them to ExecuteTests. ExecuteTests invokes each method, groups every
 * TestCaseResult by category in a ResultReport, and writes that report to reportFilePath.
 * ScheduleStartupCheck starts a full run when the marker file at firstTempPath holds "OPEN"; the
 * timer handler then writes progress and the result back to that file and quits Excel. The shared
 * state is static: Core.application, Configurator.config, refreshTimer and the two file paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using NetOffice.ExcelApi;
using Office = NetOffice.OfficeApi;
using System.Reflection;
using static BELLERO.Client.Addin;
using BELLERO.Client;
using System.Threading;
using System.Diagnostics;

using Excel = NetOffice.ExcelApi;
using BELLERO.Client.Common;

namespace SheetExport
{
    internal partial class ExcelSyncScenarios
    {
        /// <summary>
        /// Scenario with a worksheet and an interval copy of it. It publishes the used range of the
        /// Export01 resource as a WORKSHEET object and places an interval of the same size below
        /// it. It then edits each side in turn and checks that sync and refresh carry the change
        /// across. After every 10-second wait, both tree-view nodes must show "Tracking". A result
        /// whose failureType stays null counts as success.
        /// </summary>
        [TestCategoryAttribute("integration")]
        public TestCaseResult RunWorkbookIntegration()
        {
            // Events are detached around Close, so closing every open workbook does not run the
            // add-in's handlers, and are then re-attached.
            Core.RemoveAllEvents();
            Core.application.Workbooks.Close();
            Core.AddAllEvents();
            // A fresh workbook is made active, so code that reads ActiveWorkbook has one while the
            // scenario runs.
            Workbook seedWorkbook = Core.application.Workbooks.Add(1);
            seedWorkbook.Activate();
            // The configured credentials are saved here and written back on both exit paths, the
            // catch block and the code after the try, before logging in again.
            string origPassword = Configurator.config.password;
            string origUserName = Configurator.config.user_name;
            string origEmail = Configurator.config.email;
            string origId = Configurator.config.id;
            Configurator.config.password = "ENCRYPTED_TEST_PASSWORD";
            Configurator.config.user_name = "Project";
            Configurator.config.email = "Project";
            Configurator.config.id = "1";
            // The login request uses the test user and the decrypted test password. A reply
            // starting with "FAILURE" is handed to Error.DeserializeException.
            string loginStr = JsonConvert.SerializeObject(new ClientLogin("test", "", 80, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
            String response = PipeBridge.SendRequest(BELLEROGetType.Login, loginStr);
            if (response.StartsWith("FAILURE"))
                Error.DeserializeException(response);
            // The result is built from the current method, and failureType is set only on a
            // failure path.
            TestCaseResult testResult = new TestCaseResult(MethodBase.GetCurrentMethod());

            String remoteTempFileName = "";
            Excel.Workbook remoteWb = null;
            bool testSucceed = false;
            // Defaults to true, so the restore step has a value even if an exception occurs before
            // DisplayAlerts is read.
            bool origDisplayAlerts = true;
            try
            {
                origDisplayAlerts = Core.application.DisplayAlerts;
                // GetTempFileName creates an empty file. The embedded workbook bytes overwrite it,
                // and Open loads it with ReadOnly set to false so the scenario can edit cells.
                remoteTempFileName = Path.GetTempFileName();
                File.WriteAllBytes(remoteTempFileName, EmbeddedResources.Export01);
                remoteWb = Core.application.Workbooks.Open(remoteTempFileName, Missing.Value, false);
                
                // This exit returns before the cleanup and credential restore further down.
                if (remoteWb == null)
                {
                    testResult.failureType = "Internal";
                    testResult.failureMessage = "Cannot download test xls to user machine";
                    return testResult;
                }

                // The do/while(false) block lets each check leave with break. testSucceed becomes
                // true only when the last check passes, so any break ends in a "Test Failure"
                // result after cleanup.
                do
                {
                    Worksheet remoteWs = remoteWb.Worksheets[1] as Worksheet;

                    Range remoteUR = remoteWs.UsedRange;
                    UserObj remoteUserObj = new UserObj(Configurator.config.id, Configurator.config.email, Configurator.config.user_name);

                    BELLEROObj emptyWsObj = null;
                    // Publishes the sheet's used range as a WORKSHEET object. The sleep after it
                    // gives background synchronisation 10 seconds to attach the object to the
                    // sheet.
                    int number = BackgroundSync.PublishView(ObjType.WORKSHEET, remoteUserObj, Configurator.config.user_name, "EmtpyWs Create" + DateTime.Now.ToString(), remoteUR, remoteUR, false, false, out emptyWsObj, null, null, default(ViewState), null);
                    System.Threading.Thread.Sleep(10000);
                    // The first object found on the sheet is taken as the one just published. If
                    // there is none, the scenario stops here.
                    List<BELLEROObj> belleroObjs = BELLEROObj.GetWsObjListInternal(remoteWs);
                    BELLEROObj emtpyWsObj = null;
                    if (belleroObjs.Count > 0)
                    {
                        emtpyWsObj = belleroObjs[0];
                    }
                    if (emtpyWsObj == null)
                        break;
                    // The sync tree is rebuilt first so that the status check reads the current
                    // state.
                    myUserControl.populateSyncTreeView(false);
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, emtpyWsObj.localId, "Tracking"))
                        break;

                    // create new interval under the root
                    Range newIntRange = remoteWs.Cells[remoteUR.Row + remoteUR.Rows.Count + 2, remoteUR.Column];
                    // The interval anchor sits in the used range's first column, two blank rows
                    // below it. For example, a used range of A1:D10 gives Row 1 + 10 rows + 2,
                    // which is anchor A13.
                    newIntRange.Select();
                    // The first object returned by the browse request is reused as the interval.
                    // Its remote origin is set to 1,1 and its size to the used range, so it
                    // mirrors the whole published sheet at the anchor.
                    BELLEROObj newIntervalBELLEROObj = API.GetObjectList(new BrowseRequest("", 0, 10, null)).belleroObjList[0];
                    newIntervalBELLEROObj.firstRow = newIntRange.Row;
                    newIntervalBELLEROObj.firstCol = newIntRange.Column;
                    newIntervalBELLEROObj.firstRemoteRow = 1;
                    newIntervalBELLEROObj.firstRemoteCol = 1;
                    newIntervalBELLEROObj.remoteRows = remoteUR.Rows.Count;
                    newIntervalBELLEROObj.remoteCols = remoteUR.Columns.Count;
                    newIntervalBELLEROObj.isAutomatic = false;
                    newIntervalBELLEROObj.ws = remoteWs;
                    newIntervalBELLEROObj.partialType = PartialType.INTERVAL;
                    // SynchronizeObject fills the interval. The next line builds the matching
                    // local range, which is A13:D22 in the A1:D10 example.
                    BackgroundSync.SynchronizeObject(newIntervalBELLEROObj);
                    Range remoteNewInterval = remoteWs.get_Range(remoteWs.Cells[newIntRange.Row, newIntRange.Column], remoteWs.Cells[newIntRange.Row + remoteUR.Rows.Count - 1, newIntRange.Column + remoteUR.Columns.Count - 1]);
                    // The reused object must still report type WORKSHEET after synchronising.
                    if (newIntervalBELLEROObj.type != ObjType.WORKSHEET)
                        break;
                    // verify the content
                    if (!RangesEqual(remoteUR, remoteNewInterval))
                        break;
                    // Both the source object and the new interval must reach "Tracking" before any
                    // edits are made.
                    System.Threading.Thread.Sleep(10000);
                    myUserControl.populateSyncTreeView(false);
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, emtpyWsObj.localId, "Tracking"))
                        break;
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, newIntervalBELLEROObj.localId, "Tracking"))
                        break;

                    // Editing only the source cell must make the two ranges differ, which shows
                    // the interval is a separate copy until sync runs.
                    remoteUR[1, 1].Value2 = "Changed from emtpyWs";
                    if (RangesEqual(remoteUR, remoteNewInterval))
                        break;
                    // Pushes the source edit to the server, then raises the update event for that
                    // object.
                    int publishNumber = BackgroundSync.SyncObject(emtpyWsObj, false, false);
                    API.eventUpdate(emtpyWsObj);

                    System.Threading.Thread.Sleep(10000);
                    myUserControl.populateSyncTreeView(false);
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, emtpyWsObj.localId, "Tracking"))
                        break;
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, newIntervalBELLEROObj.localId, "Tracking"))
                        break;

                    // Refreshing the interval pulls in the pushed edit, so the two ranges must be
                    // equal again.
                    BackgroundSync.RefreshSheet(newIntervalBELLEROObj, true, false, true);
                    API.eventRefresh(newIntervalBELLEROObj);
                    // verify the content
                    if (!RangesEqual(remoteUR, remoteNewInterval))
                        break;
                    System.Threading.Thread.Sleep(10000);
                    myUserControl.populateSyncTreeView(false);
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, emtpyWsObj.localId, "Tracking"))
                        break;
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, newIntervalBELLEROObj.localId, "Tracking"))
                        break;

                    // The reverse direction: edit the interval, push it, then refresh the source
                    // object and expect the ranges to match.
                    remoteNewInterval[1, 1].Value2 = "Changed from newWsInterval";
                    if (RangesEqual(remoteUR, remoteNewInterval))
                        break;
                    publishNumber = BackgroundSync.SyncObject(newIntervalBELLEROObj, false, false);
                    API.eventUpdate(newIntervalBELLEROObj);

                    System.Threading.Thread.Sleep(10000);
                    myUserControl.populateSyncTreeView(false);
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, emtpyWsObj.localId, "Tracking"))
                        break;
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, newIntervalBELLEROObj.localId, "Tracking"))
                        break;

                    // verify publish successfully
                    publishNumber = BackgroundSync.RefreshSheet(emtpyWsObj, true, false, true);
                    // Raises the refresh event for the source object after its sheet has been
                    // refreshed from the server.
                    API.eventRefresh(emtpyWsObj);

                    if (!RangesEqual(remoteUR, remoteNewInterval))
                        break;
                    System.Threading.Thread.Sleep(10000);
                    myUserControl.populateSyncTreeView(false);
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, emtpyWsObj.localId, "Tracking"))
                        break;
                    if (!myUserControl.checkTreeViewNodeStatus(remoteWb, newIntervalBELLEROObj.localId, "Tracking"))
                        break;
                    // Reached only when every check above has passed.
                    testSucceed = true;
                } while (false);
            }
            catch (Exception)
            {
                // Cleanup on an exception: close the workbook without saving while events are
                // detached, delete the temp file, restore credentials and log in again, and
                // restore DisplayAlerts.
                Core.RemoveAllEvents();
                if (remoteWb != null)
                    remoteWb.Close(false, false);
                Core.AddAllEvents();
                // An empty name means the exception came before the temp file was created.
                if (remoteTempFileName != "")
                    if (File.Exists(remoteTempFileName))
                        File.Delete(remoteTempFileName);

                testResult.failureType = "Unexpected exception while testing";
                testResult.failureMessage = "Integration testing exception when expanding bellero object";

                Configurator.config.password = origPassword;
                Configurator.config.user_name = origUserName;
                Configurator.config.email = origEmail;
                Configurator.config.id = origId;
                loginStr = JsonConvert.SerializeObject(new ClientLogin("test", "", 80, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
                response = PipeBridge.SendRequest(BELLEROGetType.Login, loginStr);
                if (response.StartsWith("FAILURE"))
                    Error.DeserializeException(response);

                Core.application.DisplayAlerts = origDisplayAlerts;

                return testResult;
            }

            // Normal-path cleanup. It mirrors the catch block, except the file is deleted without
            // checking that it exists.
            Core.RemoveAllEvents();
            remoteWb.Close(false, false, Missing.Value);
            Core.AddAllEvents();

            if (remoteTempFileName != "")
                File.Delete(remoteTempFileName);

            Configurator.config.password = origPassword;
            Configurator.config.user_name = origUserName;
            Configurator.config.email = origEmail;
            Configurator.config.id = origId;
            loginStr = JsonConvert.SerializeObject(new ClientLogin("test", "", 80, true, false, false, "", false, Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password), "", 0, "", "", new Culture(null), false));
            response = PipeBridge.SendRequest(BELLEROGetType.Login, loginStr);
            if (response.StartsWith("FAILURE"))
                Error.DeserializeException(response);

            Core.application.DisplayAlerts = origDisplayAlerts;

            // A break inside the loop leaves testSucceed false and is reported as a mid-test
            // failure.
            if (!testSucceed)
            {
                testResult.failureType = "Test Failure";
                testResult.failureMessage = "Reach failure in the middle of test";
                return testResult;
            }

            return testResult;
        }

        /*
         This method check whether all of the unit test defined in current class is successful. 
         Since all of them are integration test, we need a complete environment that all component is setup and we can simulate the integration in reality
        */
        public static void ScheduleStartupCheck()
        {
            // Runs only when the marker file holds exactly "OPEN". The 3-second Windows Forms
            // timer ticks on the UI thread, which delays the run until after startup. Errors are
            // logged and not rethrown.
            try
            {
                if (File.Exists(firstTempPath))
                {
                    if (File.ReadAllText(firstTempPath).Equals("OPEN"))
                    {
                        Logger.Info("Got first test command");
                        refreshTimer = new System.Windows.Forms.Timer();
                        refreshTimer.Tick += new EventHandler(OnStartupTimerTick);
                        refreshTimer.Interval = 3000;
                        refreshTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Got first test command", ex);
            }
        }

        private static void OnStartupTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped first so the handler runs only once.
            refreshTimer.Stop();
            try
            {
                Logger.Info("Got second test command");
                ExcelSyncScenarios tester = new ExcelSyncScenarios();
                // "WRITING" marks a run in progress. It is replaced by "SUCCESS" or "FAILED_TEST",
                // so a reader of the file can follow the outcome.
                File.WriteAllText(firstTempPath, "WRITING", Encoding.ASCII);
                if (tester.RunAllTests())
                {
                    File.WriteAllText(firstTempPath, "SUCCESS", Encoding.ASCII);
                }
                else
                {
                    File.WriteAllText(firstTempPath, "FAILED_TEST", Encoding.ASCII);
                }
                // All workbooks are closed without saving, and DisplayAlerts is turned off so that
                // Quit does not prompt.
                foreach (Workbook wb in Core.application.Workbooks)
                {
                    wb.Close(false);
                }
                Core.application.DisplayAlerts = false;
                Core.application.Quit();
            }
            catch (Exception ex)
            {
                // On an exception, the marker becomes "FAILED_TEST" and Excel is left running.
                Logger.Error("Got second test command", ex);
                File.WriteAllText(firstTempPath, "FAILED_TEST", Encoding.ASCII);
            }
        }
        /*
         This method run only one test method specified by the string paramater
        */
        public bool RunTestsNamed(string testName)
        {
            // GetMethods returns public methods only, and the name match is exact and
            // case-sensitive. An empty match returns false, because ExecuteTests would return true
            // for zero tests.
            List<MethodInfo> methods = new List<MethodInfo>();
            foreach (MethodInfo method in typeof(ExcelSyncScenarios).GetMethods())
            {
                if (method.IsDefined(typeof(TestCategoryAttribute), false))
                {
                    if (method.Name.Equals(testName))
                    {
                        methods.Add(method);
                    }
                }
            }
            if (methods.Count == 0)
                return false;
            return ExecuteTests(methods);
        }

        /*
         This method run all the unit test defined in current class 
        */
        public bool RunAllTests()
        {
            // Every public method that carries the attribute is selected, in reflection order.
            List<MethodInfo> methods = new List<MethodInfo>();
            foreach (MethodInfo method in typeof(ExcelSyncScenarios).GetMethods())
            {
                if (method.IsDefined(typeof(TestCategoryAttribute), false))
                {
                    methods.Add(method);
                }
            }
            return ExecuteTests(methods);
        }

        /*
         This method run all the tested categorized by category name
        */
        public bool RunTestsInCategory(string category)
        {
            // Compares against the first attribute's category, case-sensitively. If nothing
            // matches, zero tests run and the method returns true.
            List<MethodInfo> methods = new List<MethodInfo>();
            foreach (MethodInfo method in typeof(ExcelSyncScenarios).GetMethods())
            {
                if (method.IsDefined(typeof(TestCategoryAttribute), false))
                {
                    if (((TestCategoryAttribute[])method.GetCustomAttributes(typeof(TestCategoryAttribute), false))[0].category.Equals(category))
                    {
                        methods.Add(method);
                    }
                }
            }
            return ExecuteTests(methods);
        }

        /*
         This method run the test cases defined in the list of MethodInfo parameter
        */
        public bool ExecuteTests(List<MethodInfo> methods)
        {
            // Counts both failed results and thrown exceptions, and returns true only when the
            // count is zero.
            int failedTestNumber = 0;

            Logger.Info("Running " + methods.Count + " tests...");

            ResultReport publicMethods = new ResultReport();

            foreach (MethodInfo method in methods)
            {
                Logger.Info("Running test " + method.Name);
                TestCaseResult testResult;
                // The category is read before invoking, so the catch block can still report under
                // it.
                String category = ((TestCategoryAttribute[])method.GetCustomAttributes(typeof(TestCategoryAttribute), false))[0].category;
                try
                {
                    // will print failureType and failureMessage if failed
                    testResult = (TestCaseResult)method.Invoke(this, null);
                    // A non-null failureType is the only signal of failure from a result that
                    // returned normally.
                    if (testResult.failureType != null)
                    {
                        Logger.Error("Testing " + method.Name + " ends with failure. Failure type: " + testResult.failureType + ", " + testResult.failureMessage);
                        failedTestNumber++;
                    }
                    else
                    {
                        // there is no error, log a succcessful message
                        Logger.Info("Testing " + method.Name + " ends with success.");
                    }
                }
                catch (Exception e)
                {
                    // Invoke wraps a thrown exception in TargetInvocationException, so the test's
                    // own error is in InnerException. If that is null, reading Message throws, and
                    // the text falls back to "Unknow exception".
                    Logger.Error("Testing " + method.Name + " ends with exception ", e);
                    String exceptionStr;
                    try
                    {
                        exceptionStr = e.InnerException.Message + " . InnerException.StackTrace: " + e.InnerException.StackTrace;
                    }
                    catch (Exception)
                    {
                        exceptionStr = "Unknow exception";
                    }
                    // Replaces the missing result with one that carries the method name and
                    // category.
                    testResult = new TestCaseResult(method.Name, category, "Exception calling test function", exceptionStr);
                    failedTestNumber++;
                }
                // Results are grouped into suites keyed by category.
                publicMethods.AddResult(category, testResult);
            }
            Logger.Error("Test complete, " + failedTestNumber + " some tests happen exception or failure. Total Test " + methods.Count);
            // The report file is overwritten on every run.
            File.WriteAllText(reportFilePath, publicMethods.ToString());
            return failedTestNumber == 0;
        }

        /*
         This method waits the local office application to become initialized. Usually it will throw exception without
          waiting for the local office application ready
        */
        public static void WaitForSheetAccess()
        {
            try
            {
                // Tries up to ten times, with sleepCounter 0 to 9. Each of the first nine failures
                // sleeps 200 ms, so about 1.8 seconds in total. The tenth failure logs and
                // rethrows.
                int sleepCounter = 0;
                bool ready = true;
                while (ready)
                {
                    try
                    {
                        // Reading the first sheet of the active workbook is the readiness probe,
                        // and the value is discarded.
                        Worksheet dummy = (Worksheet)Core.application.ActiveWorkbook.Sheets[1];
                        ready = false;
                    }
                    catch (Exception e)
                    {
                        if (sleepCounter >= 9)
                        {
                            Logger.Error("Max attempt to get local worksheet. Failed");
                            throw e;
                        }
                        else
                        {
                            Logger.Debug("Waiting for office to be initialized");
                            sleepCounter += 1;
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Checking worksheet ready");
                throw ex;
            }
        }

        public static void EnsureActiveSheet()
        {
            // Does nothing when no remote server is configured. Otherwise the sheet access is the
            // check itself, and an exception from it propagates to the caller.
            if (Configurator.config.remote_server == "")
                return;
            Worksheet dummy = (Worksheet)Core.application.ActiveWorkbook.Sheets[1];
        }

        public static void EnsureActiveSheetWithPause()
        {
            // Same check as EnsureActiveSheet, with no wait added.
            if (Configurator.config.remote_server == "")
                return;
            Worksheet dummy = (Worksheet)Core.application.ActiveWorkbook.Sheets[1];
        }
    }

    /// <summary>
    /// Allowed only on methods. Its category is read by ExecuteTests and RunTestsInCategory from
    /// the first instance found.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal class TestCategoryAttribute : Attribute
    {
        public TestCategoryAttribute(string category)
        {
            this.category = category;
        }
        public string category { get; private set; }
    }

    /*
     This class is a placeholer of all the information we want to see for the test
    */
    internal class ResultReport {
        /// <summary>
        /// Maps a category name to the suite that collects its results.
        /// </summary>
        private Dictionary<String, TestSuiteReport> testResultAll;

        public ResultReport()
        {
            testResultAll = new Dictionary<string, TestSuiteReport>();
        }
        public void AddResult(string className, TestCaseResult testResult)
        {
            TestSuiteReport classTestResult;
            // TryGetValue leaves the out value null when the key is missing, and that triggers
            // creation of a new suite.
            bool out1 = testResultAll.TryGetValue(className, out classTestResult);
            if (classTestResult == null)
            {
                classTestResult = new TestSuiteReport(className);
                testResultAll.Add(className, classTestResult);
            }
            classTestResult.AddResult(testResult);
        }

        /// <summary>
        /// Concatenates each suite's text between leading and trailing newlines, in the
        /// dictionary's enumeration order.
        /// </summary>
        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            output.Append("\n");
            foreach (TestSuiteReport testResult in testResultAll.Values)
            {
                output.Append(testResult.ToString());
            }
            output.Append("\n");
            return output.ToString();
        }
    }
}
