/*
 * Runs three end-to-end sync scenarios against a live Excel instance and the BELLERO client. Each
 * scenario resets Excel, swaps fixed credentials into the shared static Configurator.config and
 * logs in over PipeBridge. It then writes an embedded workbook to a temp file, opens it, publishes
 * a range with BackgroundSync.PublishView and takes the first object from API.GetObjectList. That
 * object is pointed at an empty spot on the same sheet, pulled in with SynchronizeObject and
 * compared with the source through RangesEqual. Ten-second sleeps separate publishing, pushing and
 * refreshing, and the cleanup blocks close the book with events detached, delete the temp file,
 * and put the saved credentials and DisplayAlerts back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SheetExport {
    internal partial class ExcelSyncScenarios {
        /// <summary>
        /// Publishes the first sheet's whole used range as a view, receives a copy to its right and
        /// then checks an edit cycle. The copy must differ after a local edit and after the source
        /// is pushed, and must match again once the copy is refreshed. The same holds when the edit
        /// goes through the ribbon push commands. At every step the sheet must hold exactly two
        /// tables.
        /// </summary>
        [TestCategory("functions")]
        public TestCaseResult RunUsedRangeScenario() {
            // Handlers are detached while all workbooks close, so the add-in does not react to the
            // close, and are attached again before a new workbook is added and activated as the
            // starting state.
            BELLERO.Client.Core.RemoveAllEvents();
            BELLERO.Client.Core.application.Workbooks.Close();
            BELLERO.Client.Core.AddAllEvents();
            BELLERO.Client.Core.application.Workbooks.Add(1).Activate();

            // login data saving
            string pass = BELLERO.Client.Common.Configurator.config.password;
            // These four values are written back to the shared static configuration on the cleanup
            // paths, because the login below overwrites the same fields for every later caller.
            string user = BELLERO.Client.Common.Configurator.config.user_name;
            string mail = BELLERO.Client.Common.Configurator.config.email;
            string usid = BELLERO.Client.Common.Configurator.config.id;

            // login
            BELLERO.Client.Common.Configurator.config.password = "password";
            // The fixed account values replace the configured ones so that the login and the
            // UserObj built later both use the same identity.
            BELLERO.Client.Common.Configurator.config.user_name = "admin";
            BELLERO.Client.Common.Configurator.config.email = "admin";
            BELLERO.Client.Common.Configurator.config.id = "1";
            // The login payload is the JSON form of ClientLogin, built from positional arguments.
            // Only the user name and the password, passed through CommonUtil.DecryptString, come
            // from the configuration just set.
            string jsonLogin = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("ssskey", "", 80, true, false, false, "", false, BELLERO.Client.Common.Configurator.config.user_name, BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password), "", 0, "", "", new BELLERO.Client.Common.Culture(null), false));
            string res = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.login, jsonLogin);
            // A reply that starts with the resource-table marker string goes to
            // Error.DeserializeException. Its return value is not kept, so the scenario carries on
            // unless that call throws.
            if (res.StartsWith(StringResources.GetResourceString(11327))) {
                BELLERO.Client.Common.Error.DeserializeException(res);
            }

            // test function object= j, failure handle, restore login
            TestCaseResult j = new TestCaseResult(System.Reflection.MethodBase.GetCurrentMethod());
            // path and book are declared before the try so the catch can tell how far setup got:
            // an empty path means no temp file exists yet, and a null book means nothing is open.
            string path = "";
            NetOffice.ExcelApi.Workbook book = null;
            bool failed = false;
            bool alerts = true;
            try {
                // DisplayAlerts is captured first so both exit paths can restore it. If reading it
                // throws, the catch restores the initial value true.
                alerts = BELLERO.Client.Core.application.DisplayAlerts;
                // GetTempFileName creates an empty file, and WriteAllBytes then overwrites it with
                // the embedded workbook bytes, so Excel opens a real file on disk.
                path = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllBytes(path, EmbeddedResources.ExposeTable);

                // open received book (this book will be used for further comparing)
                book = BELLERO.Client.Core.application.Workbooks.Open(path, System.Reflection.Missing.Value, false);
                // A null book ends the scenario at once with resource_not_found and an empty
                // message.
                if (book == null) {
                    j.failureType = "resource_not_found";
                    j.failureMessage = "";
                    return j;
                }

                // The first worksheet is both the source and the destination. UsedRange covers
                // everything from the first to the last non-empty cell, so the published view has
                // the size of the embedded table.
                NetOffice.ExcelApi.Worksheet sheetRead = book.Worksheets[1] as NetOffice.ExcelApi.Worksheet;
                NetOffice.ExcelApi.Range rangeRead = sheetRead.UsedRange;

                // publish the used range
                BELLERO.Client.UserObj uo = new BELLERO.Client.UserObj(BELLERO.Client.Common.Configurator.config.id, BELLERO.Client.Common.Configurator.config.email, BELLERO.Client.Common.Configurator.config.user_name);
                BELLERO.Client.BELLEROObj curBELLERO;
                // Publishes the used range as a view under the configured user. The name appends
                // the current time to a resource string so that each run's name differs.
                BackgroundSync.PublishView(BELLERO.Client.Common.ObjType.view, uo,
                    BELLERO.Client.Common.Configurator.config.user_name, StringResources.GetResourceString(65051) + System.DateTime.Now.ToString(),
                    rangeRead, rangeRead, false, false, out curBELLERO, null, null, default(BELLERO.Client.Common.ViewState), null);
                // The first object registered on the sheet is kept as the handle for pushing later
                // edits of the source.
                BELLERO.Client.BELLEROObj published = BELLERO.Client.BELLEROObj.GetWsObjListInternal(sheetRead)[0];
                // The pause gives the server time to register the published object before the
                // browse request below lists it.
                System.Threading.Thread.Sleep(10000);

                // receive the object to the right of the source table
                NetOffice.ExcelApi.Range rangeActiveSelect = sheetRead.Cells[rangeRead.Row, rangeRead.Column + rangeRead.Columns.Count + 4];
                object emp1 = rangeActiveSelect.Select();
                // The test relies on the first entry of the browse result being the view just
                // published. An empty list makes the [0] index throw, and the catch then reports
                // framework_error.
                BELLERO.Client.BELLEROObj belleroAdvanced = BELLERO.Client.API.GetObjectList(new BELLERO.Client.Common.BrowseRequest("", 0, 10, null)).belleroObjList[0];

                // Maps the whole remote object, from remote cell 1,1 with the source's row and
                // column counts, onto the selected cell of the same sheet, as a manual INTERVAL
                // object.
                belleroAdvanced.firstRow = rangeActiveSelect.Row;
                belleroAdvanced.firstCol = rangeActiveSelect.Column;
                belleroAdvanced.firstRemoteRow = 1;
                belleroAdvanced.firstRemoteCol = 1;
                belleroAdvanced.remoteRows = rangeRead.Rows.Count;
                belleroAdvanced.remoteCols = rangeRead.Columns.Count;
                belleroAdvanced.isAutomatic = false;
                belleroAdvanced.ws = sheetRead;
                belleroAdvanced.partialType = BELLERO.Client.PartialType.INTERVAL;

                // Writes the remote data into the sheet at firstRow and firstCol, which creates
                // the second table that the checks below count.
                BackgroundSync.SynchronizeObject(belleroAdvanced);

                // both tables must exist and hold the same data
                failed = sheetRead.ListObjects.Count != 2;
                if (!failed) {
                    failed = !RangesEqual(sheetRead.ListObjects[1].Range, sheetRead.ListObjects[2].Range);
                }

                // a local edit must not reach the copy before it is synchronized
                if (!failed) {
                    // [2, 2] is relative to the used range: for B2:D10 it is cell C3. The value
                    // comes from the resource table.
                    rangeRead[2, 2].Value2 = StringResources.GetResourceString(64688);
                    // Here equality is the failure, because nothing has pushed the edit yet and
                    // the copy must still hold the old value.
                    failed = RangesEqual(sheetRead.ListObjects[1].Range, sheetRead.ListObjects[2].Range);
                }
                if (!failed) {
                    failed = sheetRead.ListObjects.Count != 2;
                }
                if (!failed) {
                    // Pushing the source to the server must still leave the copy unchanged, since
                    // the copy is only refreshed in the next step.
                    BackgroundSync.SyncObject(published, false, false);
                    failed = RangesEqual(sheetRead.ListObjects[1].Range, sheetRead.ListObjects[2].Range);
                }
                if (!failed) {
                    failed = sheetRead.ListObjects.Count != 2;
                }

                // obtaining changes by the client
                if (!failed) {
                    // After the wait, RefreshSheet pulls the server state into the received
                    // object, so the two tables must now match.
                    System.Threading.Thread.Sleep(10000);
                    BackgroundSync.RefreshSheet(belleroAdvanced, true, false, true);
                    failed = !RangesEqual(sheetRead.ListObjects[1].Range, sheetRead.ListObjects[2].Range);
                }
                if (!failed) {
                    failed = sheetRead.ListObjects.Count != 2;
                }

                // second edit pushed through the ribbon commands
                if (!failed) {
                    // The second edit takes the ribbon route. The source is pushed with
                    // PushObjectUpdate and, after a pause, PushObject is called on the received
                    // object, and the tables must match again.
                    rangeRead[2, 2].Value2 = StringResources.GetResourceString(64707);
                    RibbonCommands.PushObjectUpdate(published, false, false);
                    System.Threading.Thread.Sleep(10000);
                    RibbonCommands.PushObject(belleroAdvanced, false);
                    failed = !RangesEqual(sheetRead.ListObjects[1].Range, sheetRead.ListObjects[2].Range);
                }
                if (!failed) {
                    failed = sheetRead.ListObjects.Count != 2;
                }
            } catch (Exception e) {
                // Cleanup after an exception. The book is closed without saving while events are
                // detached, the temp file is deleted if it was created, and then the credentials
                // and alert setting are restored.
                BELLERO.Client.Core.RemoveAllEvents();
                if (book != null) {
                    book.Close(false, false, System.Reflection.Missing.Value);
                }
                BELLERO.Client.Core.AddAllEvents();
                if (path != "") {
                    System.IO.File.Delete(path);
                }
                // Any exception, from Excel, the pipe or a missing list entry, is reported as
                // framework_error with this scenario's reference text.
                j.failureType = "framework_error";
                j.failureMessage = "https://tests.example/Test01-6/Test.md";
                BELLERO.Client.Common.Configurator.config.password = pass;
                BELLERO.Client.Common.Configurator.config.user_name = user;
                BELLERO.Client.Common.Configurator.config.email = mail;
                BELLERO.Client.Common.Configurator.config.id = usid;
                BELLERO.Client.Core.application.DisplayAlerts = alerts;
                return j;
            }
            // Normal exit. book is not null here, because a null book returned earlier, so it is
            // closed without a check.
            BELLERO.Client.Core.RemoveAllEvents();
            book.Close(false, false, System.Reflection.Missing.Value);
            BELLERO.Client.Core.AddAllEvents();
            if (path != "") {
                System.IO.File.Delete(path);
            }
            BELLERO.Client.Common.Configurator.config.password = pass;
            BELLERO.Client.Common.Configurator.config.user_name = user;
            BELLERO.Client.Common.Configurator.config.email = mail;
            BELLERO.Client.Common.Configurator.config.id = usid;
            BELLERO.Client.Core.application.DisplayAlerts = alerts;
            // A failed check on the normal path is also reported as framework_error, not as
            // data_diff.
            if (failed) {
                j.failureType = "framework_error";
                j.failureMessage = "https://tests.example/Test01-6/Test.md";
            }
            return j;
        }
        /// <summary>
        /// Publishes the first sheet's used range as a remote object, receives it two rows below
        /// the source on the same sheet and compares the received block cell by cell with the
        /// source.
        /// </summary>
        [TestCategory("functions")]
        public TestCaseResult RunBelowRangeScenario() {
            // Same reset as in the other scenarios: the handlers are detached while everything
            // closes, then a fresh workbook is activated.
            BELLERO.Client.Core.RemoveAllEvents();
            BELLERO.Client.Core.application.Workbooks.Close();
            BELLERO.Client.Core.AddAllEvents();
            BELLERO.Client.Core.application.Workbooks.Add(1).Activate();

            // login data saving
            string pass = BELLERO.Client.Common.Configurator.config.password;
            // The saved credentials are restored on each path after the workbook opens.
            string user = BELLERO.Client.Common.Configurator.config.user_name;
            string mail = BELLERO.Client.Common.Configurator.config.email;
            string usid = BELLERO.Client.Common.Configurator.config.id;

            // login
            BELLERO.Client.Common.Configurator.config.password = "password";
            BELLERO.Client.Common.Configurator.config.user_name = "admin";
            BELLERO.Client.Common.Configurator.config.email = "admin";
            BELLERO.Client.Common.Configurator.config.id = "1";
            // Logs in with the fixed account, exactly as in the used-range scenario.
            string jsonLogin = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("ssskey", "", 80, true, false, false, "", false, BELLERO.Client.Common.Configurator.config.user_name, BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password), "", 0, "", "", new BELLERO.Client.Common.Culture(null), false));
            string res = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.login, jsonLogin);
            if (res.StartsWith(StringResources.GetResourceString(11327))) {
                BELLERO.Client.Common.Error.DeserializeException(res);
            }

            // test function object= j, failure handle, restore login
            TestCaseResult j = new TestCaseResult(System.Reflection.MethodBase.GetCurrentMethod());
            // An empty path tells the catch that no temp file needs deleting.
            string path = "";
            NetOffice.ExcelApi.Workbook book = null;
            bool alerts = true;
            try {
                // The alert setting is captured before any workbook work so it can be put back on
                // exit.
                alerts = BELLERO.Client.Core.application.DisplayAlerts;
                path = System.IO.Path.GetTempFileName();
                // The embedded workbook for this scenario is written over the empty temp file
                // before Excel opens it.
                System.IO.File.WriteAllBytes(path, EmbeddedResources.Send01);

                // open received book (this book will be used for further comparing)
                book = BELLERO.Client.Core.application.Workbooks.Open(path, System.Reflection.Missing.Value, false);
                // If Excel returns no book, the scenario stops with resource_not_found.
                if (book == null) {
                    j.failureType = "resource_not_found";
                    j.failureMessage = "";
                    return j;
                }

                NetOffice.ExcelApi.Worksheet sheetRead = book.Worksheets[1] as NetOffice.ExcelApi.Worksheet;
                NetOffice.ExcelApi.Range rangeRead = sheetRead.UsedRange;

                // send object
                BELLERO.Client.UserObj uo = new BELLERO.Client.UserObj(BELLERO.Client.Common.Configurator.config.id, BELLERO.Client.Common.Configurator.config.email, BELLERO.Client.Common.Configurator.config.user_name);
                BELLERO.Client.BELLEROObj curBELLERO;
                // Unlike the other scenarios, this one publishes with ObjType.remote. The name is
                // "Test" plus the current time.
                BackgroundSync.PublishView(BELLERO.Client.Common.ObjType.remote, uo,
                    BELLERO.Client.Common.Configurator.config.user_name, "Test" + System.DateTime.Now.ToString(),
                    rangeRead, rangeRead, false, false, out curBELLERO, null, null, default(BELLERO.Client.Common.ViewState), null);
                // The pause lets the publish reach the server before the object list is requested.
                System.Threading.Thread.Sleep(10000);

                // sheetWrite is the same first worksheet as sheetRead, so the copy lands on the
                // source sheet.
                NetOffice.ExcelApi.Worksheet sheetWrite = book.Worksheets[1] as NetOffice.ExcelApi.Worksheet;
                // The target is two rows below the last source row, in the source's first column.
                // Example: a used range of A1:C5 gives row 1+5+2 = 8, so the copy starts at A8 and
                // rows 6 and 7 stay empty.
                NetOffice.ExcelApi.Range rangeActiveSelect = sheetWrite.Cells[rangeRead.Row + rangeRead.Rows.Count + 2, rangeRead.Column];
                object emp1 = rangeActiveSelect.Select();

                BELLERO.Client.Common.BrowseRequest br = new BELLERO.Client.Common.BrowseRequest("", 0, 10, null);
                // The first listed object is assumed to be the one just published. An empty list
                // throws, and the catch turns that into framework_error.
                BELLERO.Client.BELLEROObj belleroAdvanced = BELLERO.Client.API.GetObjectList(br).belleroObjList[0];

                // The received object covers the full remote size, starting at remote cell 1,1,
                // and is placed at the selected cell as a manual INTERVAL object.
                belleroAdvanced.firstRow = rangeActiveSelect.Row;
                belleroAdvanced.firstCol = rangeActiveSelect.Column;
                belleroAdvanced.firstRemoteRow = 1;
                belleroAdvanced.firstRemoteCol = 1;
                belleroAdvanced.remoteRows = rangeRead.Rows.Count;
                belleroAdvanced.remoteCols = rangeRead.Columns.Count;
                belleroAdvanced.isAutomatic = false;
                belleroAdvanced.ws = sheetWrite;
                belleroAdvanced.partialType = BELLERO.Client.PartialType.INTERVAL;

                // Writes the remote data at firstRow and firstCol on sheetWrite.
                BackgroundSync.SynchronizeObject(belleroAdvanced);
                // The receive range has the same size as the source, anchored at the target. For
                // A1:C5 received at A8 it is A8 to C12, each end being start + count - 1.
                NetOffice.ExcelApi.Range rangeReceive = sheetWrite.get_Range(sheetWrite.Cells[rangeActiveSelect.Row, rangeActiveSelect.Column],
                    sheetWrite.Cells[rangeActiveSelect.Row + rangeRead.Rows.Count - 1, rangeActiveSelect.Column + rangeRead.Columns.Count - 1]);

                // A mismatch releases everything and returns data_diff.
                if (!RangesEqual(rangeRead, rangeReceive)) {
                    BELLERO.Client.Core.RemoveAllEvents();
                    book.Close(false, false, System.Reflection.Missing.Value);
                    BELLERO.Client.Core.AddAllEvents();
                    if (path != "") {
                        System.IO.File.Delete(path);
                    }
                    BELLERO.Client.Common.Configurator.config.password = pass;
                    BELLERO.Client.Common.Configurator.config.user_name = user;
                    BELLERO.Client.Common.Configurator.config.email = mail;
                    BELLERO.Client.Common.Configurator.config.id = usid;
                    BELLERO.Client.Core.application.DisplayAlerts = alerts;
                    j.failureType = "data_diff";
                    j.failureMessage = "https://tests.example/Test01-7/Test.md";
                    return j;
                }
                // Success path: the same cleanup, returning j with no failure set.
                BELLERO.Client.Core.RemoveAllEvents();
                book.Close(false, false, System.Reflection.Missing.Value);
                BELLERO.Client.Core.AddAllEvents();
                if (path != "") {
                    System.IO.File.Delete(path);
                }
                BELLERO.Client.Common.Configurator.config.password = pass;
                BELLERO.Client.Common.Configurator.config.user_name = user;
                BELLERO.Client.Common.Configurator.config.email = mail;
                BELLERO.Client.Common.Configurator.config.id = usid;
                BELLERO.Client.Core.application.DisplayAlerts = alerts;
                return j;
            } catch (Exception e) {
                // Exceptions get the same cleanup and are reported as framework_error.
                BELLERO.Client.Core.RemoveAllEvents();
                if (book != null) {
                    book.Close(false, false, System.Reflection.Missing.Value);
                }
                BELLERO.Client.Core.AddAllEvents();
                if (path != "") {
                    System.IO.File.Delete(path);
                }
                j.failureType = "framework_error";
                j.failureMessage = "https://tests.example/Test01-7/Test.md";
                BELLERO.Client.Common.Configurator.config.password = pass;
                BELLERO.Client.Common.Configurator.config.user_name = user;
                BELLERO.Client.Common.Configurator.config.email = mail;
                BELLERO.Client.Common.Configurator.config.id = usid;
                BELLERO.Client.Core.application.DisplayAlerts = alerts;
                return j;
            }
        }
        /// <summary>
        /// Checks a one-column and a one-row range. Each is published as a view and received next
        /// to its source. The source's first cell is edited and pushed, and the copy is refreshed
        /// and compared again. The second round pushes and refreshes both objects together.
        /// </summary>
        [TestCategory("functions")]
        public TestCaseResult RunRowColumnScenario() {
            // Handlers are detached around closing all workbooks, and a fresh workbook is
            // activated.
            BELLERO.Client.Core.RemoveAllEvents();
            BELLERO.Client.Core.application.Workbooks.Close();
            BELLERO.Client.Core.AddAllEvents();
            BELLERO.Client.Core.application.Workbooks.Add(1).Activate();

            // login data saving
            string pass = BELLERO.Client.Common.Configurator.config.password;
            // The saved credential values are restored on each exit after the workbook opens.
            string user = BELLERO.Client.Common.Configurator.config.user_name;
            string mail = BELLERO.Client.Common.Configurator.config.email;
            string usid = BELLERO.Client.Common.Configurator.config.id;

            // login
            BELLERO.Client.Common.Configurator.config.password = "password";
            BELLERO.Client.Common.Configurator.config.user_name = "admin";
            BELLERO.Client.Common.Configurator.config.email = "admin";
            BELLERO.Client.Common.Configurator.config.id = "1";
            // Same fixed-account login as the other scenarios.
            string jsonLogin = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("ssskey", "", 80, true, false, false, "", false, BELLERO.Client.Common.Configurator.config.user_name, BELLERO.Client.Common.CommonUtil.DecryptString(BELLERO.Client.Common.Configurator.config.password), "", 0, "", "", new BELLERO.Client.Common.Culture(null), false));
            string res = PipeBridge.SendRequest(BELLERO.Client.Common.BELLEROGetType.login, jsonLogin);
            if (res.StartsWith(StringResources.GetResourceString(11327))) {
                BELLERO.Client.Common.Error.DeserializeException(res);
            }

            // test function object= j, failure handle, restore login
            TestCaseResult j = new TestCaseResult(System.Reflection.MethodBase.GetCurrentMethod());
            // path stays empty until the temp file exists, which the cleanup uses to decide
            // whether to delete it.
            string path = "";
            NetOffice.ExcelApi.Workbook book = null;
            bool alerts = true;
            try {
                // Captured so that both the early returns and the catch can restore the alert
                // setting.
                alerts = BELLERO.Client.Core.application.DisplayAlerts;
                path = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllBytes(path, EmbeddedResources.RowColumn);

                // open received book (this book will be used for further comparing)
                book = BELLERO.Client.Core.application.Workbooks.Open(path, System.Reflection.Missing.Value, false);
                // A missing book gives resource_not_found.
                if (book == null) {
                    j.failureType = "resource_not_found";
                    j.failureMessage = "";
                    return j;
                }

                // open websheet to get data
                NetOffice.ExcelApi.Worksheet sheetRead = book.Worksheets[1] as NetOffice.ExcelApi.Worksheet;
                // The source is a fixed column, B3 to B12: ten rows by one column, not the used
                // range.
                NetOffice.ExcelApi.Range rangeRead = sheetRead.get_Range(sheetRead.Cells[3, 2], sheetRead.Cells[12, 2]);

				// creating an object
				BELLERO.Client.UserObj uo = new BELLERO.Client.UserObj(BELLERO.Client.Common.Configurator.config.id, BELLERO.Client.Common.Configurator.config.email, BELLERO.Client.Common.Configurator.config.user_name);
                BELLERO.Client.BELLEROObj chObj;
				BackgroundSync.PublishView(BELLERO.Client.Common.ObjType.view, uo, BELLERO.Client.Common.Configurator.config.user_name, "Test" + System.DateTime.Now.ToString(),
				rangeRead, rangeRead, false, false, out chObj, null, null, default(BELLERO.Client.Common.ViewState), null);
				// With only one object on the sheet so far, index 0 is this column view. It is the
				// handle used later to push edits.
				BELLERO.Client.BELLEROObj published = BELLERO.Client.BELLEROObj.GetWsObjListInternal(sheetRead)[0];

				// The pause lets the publish register on the server before browsing.
				System.Threading.Thread.Sleep(10000);

				NetOffice.ExcelApi.Range chQb;
				// The column copy goes to D3, leaving column C empty between source and copy. The
				// received object is sized 10 by 1 from rangeRead.
				chQb = sheetRead.Cells[3, 4];
				object emp1 = chQb.Select();
                BELLERO.Client.Common.BrowseRequest br = new BELLERO.Client.Common.BrowseRequest("", 0, 10, null);
                // Relies on the first browse entry being the column view just published.
                BELLERO.Client.BELLEROObj belleroAdvanced = BELLERO.Client.API.GetObjectList(br).belleroObjList[0];
                belleroAdvanced.firstRow = chQb.Row;
				belleroAdvanced.firstCol = chQb.Column;
				belleroAdvanced.firstRemoteRow = 1;
				belleroAdvanced.firstRemoteCol = 1;
				belleroAdvanced.remoteRows = rangeRead.Rows.Count;
				belleroAdvanced.remoteCols = rangeRead.Columns.Count;
				belleroAdvanced.isAutomatic = false;
				belleroAdvanced.partialType = BELLERO.Client.PartialType.INTERVAL;
				belleroAdvanced.ws = sheetRead;

				// Writes the remote column at D3 and below.
				BackgroundSync.SynchronizeObject(belleroAdvanced);

                // D3 to D12 matches the source's ten rows. The Range object is re-read at each
                // comparison, so later refreshes show up in it.
                NetOffice.ExcelApi.Range rangeReceive = sheetRead.get_Range(sheetRead.Cells[3, 4], sheetRead.Cells[12, 4]);

                // The first comparison checks the initial transfer.
                if (!RangesEqual(rangeRead, rangeReceive)) {
                    BELLERO.Client.Core.RemoveAllEvents();
                    book.Close(false, false, System.Reflection.Missing.Value);
                    BELLERO.Client.Core.AddAllEvents();
                    if (path != "") {
                        System.IO.File.Delete(path);
                    }
                    BELLERO.Client.Common.Configurator.config.password = pass;
                    BELLERO.Client.Common.Configurator.config.user_name = user;
                    BELLERO.Client.Common.Configurator.config.email = mail;
                    BELLERO.Client.Common.Configurator.config.id = usid;
                    BELLERO.Client.Core.application.DisplayAlerts = alerts;
                    j.failureType = "data_diff";
                    j.failureMessage = "https://tests.example/Test01-8/Test.md";
                    return j;
                }

                // editing from the server cell and checking received changes
                rangeRead[1, 1].Value2 = "NewText";
                // results write and update
                int ret1 = BackgroundSync.SyncObject(published, false, false);
                // After the source's first cell is pushed with SyncObject, eventUpdate is raised
                // for the published object.
                BELLERO.Client.API.eventUpdate(published);

               // The wait gives the push time to reach the server before the client refreshes.
               System.Threading.Thread.Sleep(10000);
               // obtaining changes by the client
               int ret2 = BackgroundSync.RefreshSheet(belleroAdvanced, true, false, true);
                // RefreshSheet pulls the edited value into D3 to D12, and eventUpdate is then
                // raised for the received object.
                BELLERO.Client.API.eventUpdate(belleroAdvanced);

               // After the refresh, the copy must show the edit; a mismatch returns data_diff.
               if (!RangesEqual(rangeRead, rangeReceive)) {
                   BELLERO.Client.Core.RemoveAllEvents();
                   book.Close(false, false, System.Reflection.Missing.Value);
                   BELLERO.Client.Core.AddAllEvents();
                   if (path != "") {
                       System.IO.File.Delete(path);
                   }
                   BELLERO.Client.Common.Configurator.config.password = pass;
                   BELLERO.Client.Common.Configurator.config.user_name = user;
                   BELLERO.Client.Common.Configurator.config.email = mail;
                   BELLERO.Client.Common.Configurator.config.id = usid;
                   BELLERO.Client.Core.application.DisplayAlerts = alerts;
                   j.failureType = "data_diff";
                   j.failureMessage = "https://tests.example/Test01-8/Test.md";
                   return j;
               }

               NetOffice.ExcelApi.Range chQ;
               // The second source is a row, F3 to O3: columns 6 to 15, so one row by ten columns.
               chQ = sheetRead.get_Range(sheetRead.Cells[3, 6], sheetRead.Cells[3, 15]);
               BackgroundSync.PublishView(BELLERO.Client.Common.ObjType.view, uo, BELLERO.Client.Common.Configurator.config.user_name, "Test" + System.DateTime.Now.ToString(),
               chQ, chQ, false, false, out chObj, null, null, default(BELLERO.Client.Common.ViewState), null);
               // The sheet now lists both views.
               List<BELLERO.Client.BELLEROObj> objList3 = BELLERO.Client.BELLEROObj.GetWsObjListInternal(sheetRead);
               BELLERO.Client.BELLEROObj chZ = null;
               // The new row view is picked as the one whose id differs from the column view. With
               // more than two objects, the last such entry wins, and if none differs chZ stays
               // null.
               foreach (BELLERO.Client.BELLEROObj sObj in objList3) {
                   BELLERO.Client.BELLEROObj tp = sObj;
                   if (tp.id != published.id) {
                       chZ = tp;
                   }
               }
               // Another pause, so the row view is on the server before browsing.
               System.Threading.Thread.Sleep(10000);

               NetOffice.ExcelApi.Range chQJ3;
               chQJ3 = sheetRead.Cells[5, 6];
               object empJ3 = chQb.Select();
               // The same browse request is reused. The first entry is expected to be the row view
               // published most recently.
               BELLERO.Client.BELLEROObj belleroAdvancedJ3 = BELLERO.Client.API.GetObjectList(br).belleroObjList[0];
               // The row copy is anchored at F5, two rows below the source row in the same
               // columns, and sized 1 by 10 from chQ.
               belleroAdvancedJ3.firstRow = chQJ3.Row;
               belleroAdvancedJ3.firstCol = chQJ3.Column;
               belleroAdvancedJ3.firstRemoteRow = 1;
               belleroAdvancedJ3.firstRemoteCol = 1;
               belleroAdvancedJ3.remoteRows = chQ.Rows.Count;
               belleroAdvancedJ3.remoteCols = chQ.Columns.Count;
               belleroAdvancedJ3.isAutomatic = false;
               belleroAdvancedJ3.partialType = BELLERO.Client.PartialType.INTERVAL;
               belleroAdvancedJ3.ws = sheetRead;
               // Writes the remote row into F5 to O5.
               BackgroundSync.SynchronizeObject(belleroAdvancedJ3);

               // F5 to O5 has the same ten columns as F3 to O3, so RangesEqual compares like for
               // like.
               NetOffice.ExcelApi.Range rangeReceiveJ3 = sheetRead.get_Range(sheetRead.Cells[5, 6], sheetRead.Cells[5, 15]);
               // check data correspondence

               if (!RangesEqual(chQ, rangeReceiveJ3)) {
                   // A mismatch in the initial row transfer releases everything and returns
                   // data_diff.
                   BELLERO.Client.Core.RemoveAllEvents();
                   book.Close(false, false, System.Reflection.Missing.Value);
                   BELLERO.Client.Core.AddAllEvents();
                   if (path != "") {
                       System.IO.File.Delete(path);
                   }
                   BELLERO.Client.Common.Configurator.config.password = pass;
                   BELLERO.Client.Common.Configurator.config.user_name = user;
                   BELLERO.Client.Common.Configurator.config.email = mail;
                   BELLERO.Client.Common.Configurator.config.id = usid;
                   BELLERO.Client.Core.application.DisplayAlerts = alerts;
                   j.failureType = "data_diff";
                   j.failureMessage = "https://tests.example/Test01-8/Test.md";
                   return j;
               }

               // editing from the server cell and checking received changes
               chQ[1, 1].Value2 = "NewText";
               // write & update
               int retX = BackgroundSync.SyncObject(published, false, false);
               // Both views are pushed, so the column copy's refresh below also runs against
               // current server data.
               int retZ = BackgroundSync.SyncObject(chZ, false, false);
               // Update events are raised for both published objects before the wait.
               BELLERO.Client.API.eventUpdate(published);
               BELLERO.Client.API.eventUpdate(chZ);
               // The wait lets both pushes reach the server before the refreshes.
               System.Threading.Thread.Sleep(10000);
               // obtaining changes by the client
               BackgroundSync.RefreshSheet(belleroAdvanced, true, false, true);
               // Both received objects are refreshed and their update events raised, but only the
               // row copy is compared below.
               BackgroundSync.RefreshSheet(belleroAdvancedJ3, true, false, true);
               BELLERO.Client.API.eventUpdate(belleroAdvanced);
               BELLERO.Client.API.eventUpdate(belleroAdvancedJ3);

               // check data correspondence
               if (!RangesEqual(chQ, rangeReceiveJ3)) {
                    // A mismatch after the refresh returns data_diff.
                    BELLERO.Client.Core.RemoveAllEvents();
                    book.Close(false, false, System.Reflection.Missing.Value);
                    BELLERO.Client.Core.AddAllEvents();
                    if (path != "") {
                        System.IO.File.Delete(path);
                    }
                    BELLERO.Client.Common.Configurator.config.password = pass;
                    BELLERO.Client.Common.Configurator.config.user_name = user;
                    BELLERO.Client.Common.Configurator.config.email = mail;
                    BELLERO.Client.Common.Configurator.config.id = usid;
                    BELLERO.Client.Core.application.DisplayAlerts = alerts;
                    j.failureType = "data_diff";
                    j.failureMessage = "https://tests.example/Test01-8/Test.md";
                    return j;
                }
                // Success path: the book is closed with events detached, the file is deleted and
                // the settings are restored.
                BELLERO.Client.Core.RemoveAllEvents();
                book.Close(false, false, System.Reflection.Missing.Value);
                BELLERO.Client.Core.AddAllEvents();
                if (path != "") {
                    System.IO.File.Delete(path);
                }
                BELLERO.Client.Common.Configurator.config.password = pass;
                BELLERO.Client.Common.Configurator.config.user_name = user;
                BELLERO.Client.Common.Configurator.config.email = mail;
                BELLERO.Client.Common.Configurator.config.id = usid;
                BELLERO.Client.Core.application.DisplayAlerts = alerts;
                return j;
            } catch (Exception e) {
                // Exceptions, including a failed list index or a null chZ, end here as
                // framework_error after the same cleanup.
                BELLERO.Client.Core.RemoveAllEvents();
                if (book != null) {
                    book.Close(false, false, System.Reflection.Missing.Value);
                }
                BELLERO.Client.Core.AddAllEvents();
                if (path != "") {
                    System.IO.File.Delete(path);
                }
                j.failureType = "framework_error";
                j.failureMessage = "https://tests.example/Test01-8/Test.md";
                BELLERO.Client.Common.Configurator.config.password = pass;
                BELLERO.Client.Common.Configurator.config.user_name = user;
                BELLERO.Client.Common.Configurator.config.email = mail;
                BELLERO.Client.Common.Configurator.config.id = usid;
                BELLERO.Client.Core.application.DisplayAlerts = alerts;
                return j;
            }
        }
    }
}
