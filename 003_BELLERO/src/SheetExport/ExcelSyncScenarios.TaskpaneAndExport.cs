/*
 * Two unit-test scenarios that drive the running Excel instance through NetOffice: each closes
 * every workbook, swaps the stored credentials for a test account and logs in over the pipe
 * bridge, then opens an embedded workbook from a temp file. Each publishes a range as a shared
 * object, fetches the server's object list, synchronizes that object into another location and
 * compares the cells. Fixed Thread.Sleep pauses separate the steps. Assertion failures jump with
 * goto to the EndOfFunction label, while exceptions go to a catch block. Both paths close the
 * workbooks without saving, delete the temp file, restore the saved credentials, log in again and
 * put DisplayAlerts back.
 */
using System;
using System.Collections.Generic;
using BELLERO.Client;
using Common = BELLERO.Client.Common;
using Error = BELLERO.Client.Common.Error;

namespace SheetExport
{
    internal partial class ExcelSyncScenarios
    {
        /// <summary>
        /// Publishes H3:J8 of the Taskpane01 sheet as a snapshot and checks its task-pane node.
        /// Syncs the server copy into a second workbook at CV100, compares the cells and checks the
        /// new node.
        /// </summary>
        [TestCategory("unit")]
        public TestCaseResult RunTaskpaneTest()
        {
            // Event handlers are detached while all open workbooks close and reattached before a
            // blank workbook is added, so the add-in's handlers do not run on the close itself.
            Core.RemoveAllEvents();
            Core.application.Workbooks.Close();
            Core.AddAllEvents();
            Core.application.Workbooks.Add(1).Activate();

            // The current credentials are kept in locals so that both the catch block and
            // EndOfFunction can write them back and log in with them again.
            String password = Common.Configurator.config.password;
            String userName = Common.Configurator.config.user_name;
            String email = Common.Configurator.config.email;
            String id = Common.Configurator.config.id;

            // The password field holds the encrypted form, so the login payload below decrypts it
            // again before serializing.
            Common.Configurator.config.password = Common.CommonUtil.EncryptString("pass");
            Common.Configurator.config.user_name = "unit_uworksheet";
            Common.Configurator.config.email = "unit_uworksheet";
            Common.Configurator.config.id = "unit_uworksheet";
            // The ClientLogin is serialized to JSON and sent as a Login request; any reply
            // beginning with ERROR_RESPONSE is handed to DeserializeException.
            String jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new Common.ClientLogin("k@g.com", "",
                80m, true, false, false, "", false, Common.Configurator.config.user_name,
                Common.CommonUtil.DecryptString(Common.Configurator.config.password), "", 0.0m, "", "", new Common.Culture(null), false));
            String serverResponse = PipeBridge.SendRequest(Common.BELLEROGetType.Login, jsonString);
            if (serverResponse.StartsWith(Common.Error.ERROR_RESPONSE))
                Common.Error.DeserializeException(serverResponse);
            // The result carries no failure unless failureType and failureMessage are set on one
            // of the exit paths below.
            TestCaseResult testStatus = new TestCaseResult(System.Reflection.MethodBase.GetCurrentMethod());

            // The empty string marks "no temp file yet", which both cleanup paths check before
            // deleting.
            String tempFile = "";
            int objId;

            NetOffice.ExcelApi.Worksheet ws2 = null;
            Boolean fail = false;
            NetOffice.ExcelApi.Workbook wb = null;
            NetOffice.ExcelApi.Workbook wb2 = null;
            Boolean displayAlerts = true;
            BELLEROObjList belleroObjList = null;
            string failMessage = "";
            try
            {
                // DisplayAlerts is captured before anything else in the try block, so that cleanup
                // restores the value Excel had at the start.
                displayAlerts = Core.application.DisplayAlerts;
                // The embedded workbook bytes go into a fresh temp file, which is opened with
                // ReadOnly set to false.
                tempFile = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllBytes(tempFile, EmbeddedResources.Taskpane01);
                wb = Core.application.Workbooks.Open(tempFile, System.Reflection.Missing.Value, false);
                // If the open yields null, the method returns FAILED_TEST at once, before any
                // cleanup step.
                if (wb == null)
                {
                    testStatus.failureType = Error.FAILED_TEST;
                    testStatus.failureMessage = "WB failed to open";
                    return testStatus;
                }
                NetOffice.ExcelApi.Worksheet ws = (NetOffice.ExcelApi.Worksheet)wb.Worksheets[1];

                // Cells[3, 8] to Cells[8, 10] is H3:J8, which is 6 rows by 3 columns; the same
                // range is both arguments to PublishView and the reference for the later
                // comparison.
                NetOffice.ExcelApi.Range range = ws.Range(ws.Cells[3, 8], ws.Cells[8, 10]);
                UserObj userObj = new UserObj(Common.Configurator.config.id, Common.Configurator.config.email, Common.Configurator.config.user_name);
                BELLEROObj belleroObj;
                // The name gets the current date and time appended, so repeated runs publish under
                // distinct names.
                objId = BackgroundSync.PublishView(Common.ObjType.Snapshot, userObj, "unit_uworksheet", "IntList " + DateTime.Now.ToString(), range,
                    range, false, false, out belleroObj, null, null, default(Common.ViewState), null);
                System.Threading.Thread.Sleep(10000);
                Logger.Debug("UWORKSHEET TEST 1 A");
                // Only the first object attached to the sheet is used; an empty list leaves obj
                // null and sends control to EndOfFunction with "obj is null".
                List<BELLEROObj> oList = BELLEROObj.GetWsObjListInternal(ws);
                Logger.Debug("UWORKSHEET TEST 1 B");
                BELLEROObj obj = null;
                if (oList.Count > 0)
                {
                    Logger.Debug("UWORKSHEET TEST 1 C");
                    obj = oList[0];
                }
                failMessage = "";
                if (obj == null)
                {
                    Logger.Debug("UWORKSHEET TEST 1 D");
                    fail = true;
                    failMessage = "obj is null";
                    goto EndOfFunction;
                }
                // After the tree view is rebuilt, the node for obj.localId in wb must report
                // "Sync". A false result sets fail, but that is only acted on at the check before
                // the range comparison.
                Addin.myUserControl.populateSyncTreeView(false);
                fail = !Addin.myUserControl.checkTreeViewNodeStatus(wb, obj.localId, "Sync");
                Logger.Debug("UWORKSHEET TEST 1 E");
                System.Threading.Thread.Sleep(10000);
                // A second blank workbook receives the synced copy, so the source sheet in wb is
                // not overwritten.
                wb2 = Core.application.Workbooks.Add(1);
                wb2.Activate();
                ws2 = (NetOffice.ExcelApi.Worksheet)wb2.Worksheets[1];
                ws2.Activate();
                Logger.Debug("UWORKSHEET TEST 1 F");
                // The test account is written again and a second Login sent before reading the
                // server's object list.
                Common.Configurator.config.password = Common.CommonUtil.EncryptString("pass");
                Common.Configurator.config.user_name = "unit_uworksheet";
                Common.Configurator.config.email = "unit_uworksheet";
                Common.Configurator.config.id = "unit_uworksheet";
                jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new Common.ClientLogin("k@g.com", "",
                    80m, true, false, false, "", false, Common.Configurator.config.user_name,
                    Common.CommonUtil.DecryptString(Common.Configurator.config.password), "", 0.0m, "", "", new Common.Culture(null), false));
                serverResponse = PipeBridge.SendRequest(Common.BELLEROGetType.Login, jsonString);
                if (serverResponse.StartsWith(Common.Error.ERROR_RESPONSE))
                {
                    Common.Error.DeserializeException(serverResponse);
                    Logger.Debug("UWORKSHEET TEST 1 G");
                }
                System.Threading.Thread.Sleep(30000);
                Logger.Debug("UWORKSHEET TEST 1 H");
                // Row 100, column 100 is cell CV100, the top-left anchor for the synced copy.
                NetOffice.ExcelApi.Range range2 = ws2.Cells[100, 100];
                Logger.Debug("UWORKSHEET TEST 1 I");
                range2.Select();
                Logger.Debug("UWORKSHEET TEST 1 J");
                // The object list comes from the server through API.GetObjectList, not from the
                // worksheet.
                List<BELLEROObj> belleroObjList2 = API.GetObjectList(new Common.BrowseRequest("", 0, 10, null)).belleroObjList;
                Logger.Debug("UWORKSHEET TEST 1 J2");
                BELLEROObj obj2 = null;
                // A match needs the same server id but a different localId than the published
                // object. If several entries match, the last one wins; if none do, obj2 stays
                // null.
                foreach (BELLEROObj objInfo in belleroObjList2)
                {
                    if (objInfo.id == obj.id)
                    {
                        if (objInfo.localId != obj.localId)
                        {
                            Logger.Debug("UWORKSHEET TEST 1 J3");
                            obj2 = objInfo;
                        }
                    }
                }
                // The object is placed at the anchor cell and reads the remote data from row 1,
                // column 1 over its full rows by cols size. With isAutomatic off and INTERVAL
                // partial type, it is written to ws2.
                obj2.firstRow = range2.Row;
                obj2.firstCol = range2.Column;
                Logger.Debug("UWORKSHEET TEST 1 K");
                obj2.firstRemoteRow = 1;
                obj2.firstRemoteCol = 1;
                obj2.remoteRows = obj2.rows;
                obj2.remoteCols = obj2.cols;
                Logger.Debug("UWORKSHEET TEST 1 L");
                obj2.isAutomatic = false;
                obj2.ws = ws2;
                obj2.partialType = PartialType.INTERVAL;
                System.Threading.Thread.Sleep(3000);
                Logger.Debug("UWORKSHEET TEST 1 M");
                // The int returned by SynchronizeObject is not checked; success is judged only by
                // the cell comparison and tree view check that follow.
                int result = BackgroundSync.SynchronizeObject(obj2);
                Logger.Debug("UWORKSHEET TEST 1 N");
                Logger.Debug("UWORKSHEET TEST 1 O");
                System.Threading.Thread.Sleep(20000);
                Logger.Debug("UWORKSHEET TEST 1 P");
                // The target spans obj2.rows by obj2.cols from the anchor; for the 6 by 3 source
                // that is CV100:CX105.
                NetOffice.ExcelApi.Range syncedRange = ws2.get_Range(ws2.Cells[range2.Row, range2.Column],
                    ws2.Cells[range2.Row + obj2.rows - 1, range2.Column + obj2.cols - 1]);
                Logger.Debug("UWORKSHEET TEST 1 Q");
                System.Threading.Thread.Sleep(10000);
                // A non-RANGE object flagged as a form fails the test, and failMessage ends up
                // holding the actual type and is_form value.
                if (obj2.type != Common.ObjType.RANGE)
                {
                    if (obj2.is_form == true)
                    {
                        Logger.Debug("UWORKSHEET TEST 1 R");
                        fail = true;
                        failMessage = "form failed";
                        failMessage = " Actual object type: " + obj2.type + " is_form: " + obj2.is_form.ToString();
                    }
                }
                // Failures from the tree view check or the form check skip the cell comparison.
                if (fail) { goto EndOfFunction;  }
                // RangesEqual compares the published source cells in wb with the synced cells in
                // wb2.
                if (!RangesEqual(range, syncedRange))
                {
                    Logger.Debug("UWORKSHEET TEST 1 S");
                    fail = true;
                    failMessage = "range compare failed";
                }
                if (fail) { goto EndOfFunction; }
                // The last tree view check, for the copy's localId in wb2 with status "A", alone
                // decides fail on the success path.
                Addin.myUserControl.populateSyncTreeView(false);
                fail = !Addin.myUserControl.checkTreeViewNodeStatus(wb2, obj2.localId, "A");
            }
            catch (Exception ex)
            {
                // Any exception in the try block is logged, both workbooks close without saving
                // with events detached, and the result is marked FAILED_TEST_EXCEPTION before
                // credentials, login and DisplayAlerts are restored.
                Logger.Debug("UWORKSHEET TEST F");
                Logger.Debug("UWORKSHEET TEST G " + ex);
                Core.RemoveAllEvents();
                if (wb != null)
                    wb.Close(false, false);
                if (wb2 != null)
                    wb2.Close(false, false);
                Core.AddAllEvents();
                if (tempFile != "")
                    System.IO.File.Delete(tempFile);
                testStatus.failureType = Error.FAILED_TEST_EXCEPTION;
                testStatus.failureMessage = "Exception thrown in test";
                Common.Configurator.config.password = password;
                Common.Configurator.config.user_name = userName;
                Common.Configurator.config.email = email;
                Common.Configurator.config.id = id;
                jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new Common.ClientLogin("k@g.com", "",
                    80m, true, false, false, "", false, Common.Configurator.config.user_name,
                    Common.CommonUtil.DecryptString(Common.Configurator.config.password), "", 0.0m, "", "", new Common.Culture(null), false));
                serverResponse = PipeBridge.SendRequest(Common.BELLEROGetType.Login, jsonString);
                if (serverResponse.StartsWith(Common.Error.ERROR_RESPONSE))
                    Common.Error.DeserializeException(serverResponse);

                Core.application.DisplayAlerts = displayAlerts;
                return testStatus;
            }
        EndOfFunction:
            if (belleroObjList != null) belleroObjList.Dispose();
            Core.RemoveAllEvents();
            wb.Close(false, false);
            if (wb2 != null)
                wb2.Close(false, false);
            Core.AddAllEvents();
            if  (tempFile != "")
                System.IO.File.Delete(tempFile);
            // The original credentials are restored and a Login request is sent with them, so
            // later tests run under the account that was active before.
            Common.Configurator.config.password = password;
            Common.Configurator.config.user_name = userName;
            Common.Configurator.config.email = email;
            Common.Configurator.config.id = id;
            jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new Common.ClientLogin("k@g.com", "",
                80m, true, false, false, "", false, Common.Configurator.config.user_name,
                Common.CommonUtil.DecryptString(Common.Configurator.config.password), "", 0.0m, "", "", new Common.Culture(null), false));
            serverResponse = PipeBridge.SendRequest(Common.BELLEROGetType.Login, jsonString);
            if (serverResponse.StartsWith(Common.Error.ERROR_RESPONSE))
                Common.Error.DeserializeException(serverResponse);

            Core.application.DisplayAlerts = displayAlerts;
            // A set fail flag becomes FAILED_TEST_ASSERT, with the collected reason after a "TEST
            // FAILED:" prefix.
            if (fail)
            {
                testStatus.failureType = Error.FAILED_TEST_ASSERT;
                testStatus.failureMessage = "TEST FAILED:" + failMessage;
                return testStatus;
            }
            return testStatus;
        }

        /// <summary>
        /// Publishes the used range of the Export01 sheet as an Export object, then syncs the first
        /// server object back into the same sheet below it and compares cells. Uses one workbook,
        /// not two.
        /// </summary>
        [TestCategory("unit")]
        public TestCaseResult RunExportTest()
        {
            Core.RemoveAllEvents();
            Core.application.Workbooks.Close();
            Core.AddAllEvents();
            // A single blank workbook is left active after all others close, matching the setup of
            // the task-pane test.
            Core.application.Workbooks.Add(1).Activate();

            String password = Common.Configurator.config.password;
            String userName = Common.Configurator.config.user_name;
            String email = Common.Configurator.config.email;
            String id = Common.Configurator.config.id;

            Common.Configurator.config.password = Common.CommonUtil.EncryptString("pass");
            Common.Configurator.config.user_name = "unit_uworksheet";
            Common.Configurator.config.email = "unit_uworksheet";
            Common.Configurator.config.id = "unit_uworksheet";
            String jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new Common.ClientLogin("k@g.com", "",
                80m, true, false, false, "", false, Common.Configurator.config.user_name,
                Common.CommonUtil.DecryptString(Common.Configurator.config.password), "", 0.0m, "", "", new Common.Culture(null), false));
            String serverResponse = PipeBridge.SendRequest(Common.BELLEROGetType.Login, jsonString);
            if (serverResponse.StartsWith(Common.Error.ERROR_RESPONSE))
                Common.Error.DeserializeException(serverResponse);
            TestCaseResult testStatus = new TestCaseResult(System.Reflection.MethodBase.GetCurrentMethod());

            String tempFile = "";

            Boolean fail = false;
            NetOffice.ExcelApi.Workbook wb = null;
            Boolean displayAlerts = true;
            try
            {
                displayAlerts = Core.application.DisplayAlerts;
                tempFile = System.IO.Path.GetTempFileName();
                // Export01 is written to a temp file and opened the same way as in the task-pane
                // test.
                System.IO.File.WriteAllBytes(tempFile, EmbeddedResources.Export01);
                wb = Core.application.Workbooks.Open(tempFile, System.Reflection.Missing.Value, false);
                if (wb == null) 
                {
                    testStatus.failureType = Error.FAILED_TEST;
                    testStatus.failureMessage = "WB failed to open";
                    return testStatus;
                }
                NetOffice.ExcelApi.Worksheet ws = (NetOffice.ExcelApi.Worksheet)wb.Worksheets[1];

                // UsedRange makes the compared area depend on the embedded workbook's content, not
                // on fixed cell addresses.
                NetOffice.ExcelApi.Range range = ws.UsedRange;
                UserObj userObj = new UserObj(Common.Configurator.config.id, Common.Configurator.config.email, Common.Configurator.config.user_name);
                BELLEROObj belleroObj;
                // Unlike the snapshot test, the object is published as ObjType.Export, and the
                // account's user_name is passed as the third argument.
                BackgroundSync.PublishView(Common.ObjType.Export, userObj, Common.Configurator.config.user_name, "IntList " + DateTime.Now.ToString(), range,
                    range, false, false, out belleroObj, null, null, default(Common.ViewState), null);
                List<BELLEROObj> oList = BELLEROObj.GetWsObjListInternal(ws);
                BELLEROObj obj = null;
                if (oList.Count > 0)
                {
                    obj = oList[0];
                }

                // No object on the sheet after publishing counts as an assertion failure.
                fail = (obj == null);

                if (fail) goto EndOfFunction;
                System.Threading.Thread.Sleep(10000);
                // The anchor sits two rows past the end of the used range. For a used range A1:C5,
                // the row is 1 + 5 + 2 = 8, leaving rows 6 and 7 empty and anchoring at A8.
                NetOffice.ExcelApi.Range range2 = ws.Cells[range.Row + range.Rows.Count + 2, range.Column];
                range2.Select();

                //  Now get the obj that will sync to that range.
                BELLEROObj obj2 = API.GetObjectList(new Common.BrowseRequest("", 0,
                    10, null)).belleroObjList[0];
                // Here the first entry of the server list is taken without matching ids, and an
                // empty list throws into the catch block.
                obj2.firstRow = range2.Row;
                obj2.firstCol = range2.Column;
                obj2.firstRemoteRow = 1;
                obj2.firstRemoteCol = 1;
                // The remote window is sized from the source range, not from the object's own rows
                // and cols.
                obj2.remoteRows = range.Rows.Count;
                obj2.remoteCols = range.Columns.Count;
                obj2.isAutomatic = false;
                // The copy is written into the same sheet as the source, which is why the anchor
                // lies below the used range.
                obj2.ws = ws;
                obj2.partialType = PartialType.INTERVAL;
                BackgroundSync.SynchronizeObject(obj2);
                NetOffice.ExcelApi.Range syncedRange = ws.get_Range(ws.Cells[range2.Row, range2.Column],
                    ws.Cells[range2.Row + range.Rows.Count - 1, range2.Column + range.Columns.Count - 1]);
                // The object returned by the server must keep the Export type for the test to
                // reach the comparison.
                fail = (obj2.type != Common.ObjType.Export);
                if (fail) goto EndOfFunction;
                // The comparison uses the range obj2 reports through GetRange, checked against the
                // original used range.
                fail = !RangesEqual(range, obj2.GetRange());
            }
            catch (Exception)
            {
                // The exception is not logged here; the workbook closes without saving, and the
                // result is marked FAILED_TEST_EXCEPTION before the usual restoration.
                Core.RemoveAllEvents();
                if (wb != null)
                    wb.Close(false, false);
                Core.AddAllEvents();
                if (tempFile != "")
                    System.IO.File.Delete(tempFile);
                testStatus.failureType = Error.FAILED_TEST_EXCEPTION;
                testStatus.failureMessage = "Exception thrown in test";
                Common.Configurator.config.password = password;
                Common.Configurator.config.user_name = userName;
                Common.Configurator.config.email = email;
                Common.Configurator.config.id = id;
                jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new Common.ClientLogin("k@g.com", "",
                    80m, true, false, false, "", false, Common.Configurator.config.user_name,
                    Common.CommonUtil.DecryptString(Common.Configurator.config.password), "", 0.0m, "", "", new Common.Culture(null), false));
                serverResponse = PipeBridge.SendRequest(Common.BELLEROGetType.Login, jsonString);
                if (serverResponse.StartsWith(Common.Error.ERROR_RESPONSE))
                    Common.Error.DeserializeException(serverResponse);

                Core.application.DisplayAlerts = displayAlerts;
                return testStatus;
            }
        EndOfFunction:
            Core.RemoveAllEvents();
            // The single workbook closes without saving while events are detached, then the temp
            // file is removed.
            wb.Close(false, false);
            Core.AddAllEvents();
            if (tempFile != "")
                System.IO.File.Delete(tempFile);
            // Credentials are put back and a Login request is sent with them, as in the task-pane
            // test.
            Common.Configurator.config.password = password;
            Common.Configurator.config.user_name = userName;
            Common.Configurator.config.email = email;
            Common.Configurator.config.id = id;
            jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new Common.ClientLogin("k@g.com", "",
                80m, true, false, false, "", false, Common.Configurator.config.user_name,
                Common.CommonUtil.DecryptString(Common.Configurator.config.password), "", 0.0m, "", "", new Common.Culture(null), false));
            serverResponse = PipeBridge.SendRequest(Common.BELLEROGetType.Login, jsonString);
            if (serverResponse.StartsWith(Common.Error.ERROR_RESPONSE))
                Common.Error.DeserializeException(serverResponse);

            Core.application.DisplayAlerts = displayAlerts;
            // Any assertion failure here gets the same fixed message, whichever check set the
            // flag.
            if (fail)
            {
                testStatus.failureType = Error.FAILED_TEST_ASSERT;
                testStatus.failureMessage = "Failed to Sync Range";
                return testStatus;
            }
            return testStatus;
        }
    }
}
