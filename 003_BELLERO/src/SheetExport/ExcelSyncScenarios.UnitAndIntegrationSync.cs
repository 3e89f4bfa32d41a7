/*
 * Two test scenarios run a live spreadsheet host through a publish-then-download round trip
 * against the sync service, and each reports its outcome as a TestCaseResult. Each one closes
 * every workbook with the add-in's events detached, swaps the shared Configurator.config account
 * fields for a fixed test account, and logs in over PipeBridge. It then writes an embedded
 * workbook to a temp file, opens it, and publishes the first sheet's used range. Next it downloads
 * the first listed object into cells below the source and compares the two blocks; the integration
 * scenario also edits, pushes and refreshes while checking tree-view node status. On both the
 * normal and the exception path, each scenario closes the workbook, deletes the temp file,
 * restores the saved account, logs in again and resets DisplayAlerts.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using System.IO;

using System.Reflection;

using NetOffice.ExcelApi;

using Newtonsoft.Json;

using BELLERO.Client;
using BELLERO.Client.Common;

namespace SheetExport
{


    internal partial class ExcelSyncScenarios
    {




        /// <summary>
        /// Publishes the sheet as a UNIT object, then downloads it back. Failure fields are set
        /// only when a step fails or throws.
        /// </summary>
        [TestCategory("unit")]
        public TestCaseResult RunUnitSyncCheck()
        {
            // Events are detached while every workbook is closed, so the add-in's handlers do not
            // react to those closes. A fresh workbook is then added and activated.
            Core.RemoveAllEvents();
            ((_Application)Core.application).Workbooks.Close();
            Core.AddAllEvents();
            ((_Workbook)((_Application)Core.application).Workbooks.Add(1)).Activate();

            //LOGIN

            String pass_bkp = Configurator.config.password;
            // The current account fields are saved so they can be written back after the scenario,
            // whichever path it ends on.
            String usern_bkp = Configurator.config.user_name;
            String mail_bkp = Configurator.config.email;
            String id_bkp = Configurator.config.id;


            // The login below passes the password field through CommonUtil.DecryptString, so it is
            // read in that stored form and not as plain text.
            Configurator.config.password = "PASSWORD_PLACEHOLDER";
            Configurator.config.user_name = "sampleuser";
            Configurator.config.email = "sampleuser";
            Configurator.config.id = "USER_ID_PLACEHOLDER";



            // Only the user name and the decrypted password come from config; every other
            // ClientLogin argument is a fixed literal.
            string json = JsonConvert.SerializeObject(new ClientLogin(
                "Ethernet", "", new decimal(80.0), true, false, false, "", false,
                Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password),
                "", decimal.Zero, "", "", new Culture((string)null), false));

            // Only a reply starting with "EXCEPTION:" is acted on, by handing it to
            // Error.DeserializeException; any other reply content is not inspected.
            string resp = PipeBridge.SendRequest(BELLEROGetType.LOGIN, json);

            if (resp.StartsWith("EXCEPTION:"))
            {
                Error.DeserializeException(resp);
            }


            // The result is built from the running method's reflection info, so it carries this
            // scenario's identity.
            TestCaseResult test = new TestCaseResult(MethodInfo.GetCurrentMethod());

            // An empty path means no temp file exists yet; both cleanup paths check this before
            // deleting.
            String tmp_file = "";
            // Staying null until Open succeeds tells the catch block whether there is a workbook
            // to close.
            Workbook current_wb = null;
            Boolean error = false;

            // Defaults to true, so a failure before the real value is read leaves alerts switched
            // on when it is restored.
            bool disp_alerts = true;




          
            try
            {


                disp_alerts = ((_Application)Core.application).DisplayAlerts;


                // GetTempFileName creates an empty file, which the embedded workbook bytes then
                // overwrite so it can be opened.
                tmp_file = Path.GetTempFileName();
                File.WriteAllBytes(tmp_file, EmbeddedResources.Export01);


                // The third argument (ReadOnly) is false, so the workbook opens writable; the
                // download below writes into it.
                current_wb = (Workbook)((_Application)Core.application).Workbooks.Open(tmp_file, System.Reflection.Missing.Value, false);

                if (current_wb == null)
                {
                    test.failureType = "configuration";
                    test.failureMessage = "Impossible to open a new file: the application cannot open a file";
                    return test;
                }

                Worksheet ws = current_wb.Worksheets[1] as Worksheet;


                // The used range is both the published source and the reference for every later
                // comparison.
                Range usedRange = ws.UsedRange;



                UserObj user_obj = new UserObj(Configurator.config.id,
                Configurator.config.email,
                Configurator.config.user_name);

                BELLEROObj new_obj;

                // The same range is passed as both range arguments, and the timestamp suffix gives
                // each run a distinct view name. The return code is not checked; success is judged
                // by the sheet's object list.
                int response = BackgroundSync.PublishView(
                    ObjType.UNIT,
                    user_obj,
                    Configurator.config.user_name,
                    "Remote-" + DateTime.Now.ToString(),
                    usedRange,
                    usedRange,
                    false,//isWNew,
                    false,//isAutomatic,
                    out new_obj, null, null, default(ViewState), null);





                // If publishing registered no object on the worksheet, the scenario counts as
                // failed and skips the download.
                error = BELLEROObj.GetWsObjListInternal(ws).Count == 0;

                if (!error)
                {
                    // A fixed 10-second pause comes before the object list is queried, so this
                    // step relies on the service finishing within that time.
                    System.Threading.Thread.Sleep(10 * 1000);
                    // The target is two blank rows below the used range, in its first column.
                    // Example: a source of A1:C5 gives row 1 + 5 + 2 = 8, so the target is A8.
                    Range rng = ((_Worksheet)ws).Cells[
                            usedRange.Row + usedRange.Rows.Count + 2,
                            usedRange.Column];
                    Object ret = rng.Select(); //select to exclude merged cells

                    // Takes element 0 of the first browse page (offset 0, up to 10 items). An
                    // empty list throws, and the catch reports that as an exception.
                    BELLEROObj local_sobj = API.GetObjectList(
                        new BrowseRequest("", 0, 10, null)).belleroObjList[0];

                    // The object is placed at the target cell and covers the whole remote area
                    // from row 1, column 1, sized to the source. A 5×3 source therefore maps to A8
                    // onward.
                    local_sobj.firstRow = rng.Row;
                    local_sobj.firstCol = rng.Column;
                    local_sobj.firstRemoteRow = 1;
                    local_sobj.firstRemoteCol = 1;
                    local_sobj.remoteRows = usedRange.Rows.Count;
                    local_sobj.remoteCols = usedRange.Columns.Count;
                    local_sobj.isAutomatic = false;
                    local_sobj.ws = ws;
                    local_sobj.partialType = PartialType.INTERVAL;

                    int response2 = BackgroundSync.SynchronizeObject(local_sobj);

                    // Spans the same size as the source from the target cell. For A1:C5 this is
                    // A8:C12, from row 8 + 5 − 1 and column 1 + 3 − 1.
                    Range dlRng = ((_Worksheet)ws).get_Range(
                        ((_Worksheet)ws).Cells[rng.Row, rng.Column],
                         ((_Worksheet)ws).Cells[rng.Row + usedRange.Rows.Count - 1, rng.Column + usedRange.Columns.Count - 1]

                    );


                    // The object must keep its UNIT type, and then its own range must match the
                    // source through RangesEqual.
                    error = local_sobj.type != ObjType.UNIT;

                    if (!error)
                    {
                        error = !RangesEqual(usedRange, local_sobj.GetRange());
                    }

                }





            }
            catch (Exception)
            {


                // Exception path: the workbook is closed without saving while events are detached,
                // then the temp file is removed.
                if (current_wb != null)
                {
                    Core.RemoveAllEvents();
                    ((_Workbook)current_wb).Close(false, false, Missing.Value);
                    Core.AddAllEvents();
                }



                if (tmp_file != "")
                {
                    File.Delete(tmp_file);
                }

                test.failureType = "exception";
                test.failureMessage = "Exception raised";


                // Credentials are restored before the re-login, so the add-in logs back in with
                // the saved account.
                Configurator.config.password = pass_bkp;
                Configurator.config.user_name = usern_bkp;
                Configurator.config.email = mail_bkp;
                Configurator.config.id = id_bkp;




                json = JsonConvert.SerializeObject(new ClientLogin(
                "Ethernet", "", new decimal(80.0), true, false, false, "", false,
                Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password),
                "", decimal.Zero, "", "", new Culture((string)null), false));

                resp = PipeBridge.SendRequest(BELLEROGetType.LOGIN, json);

                if (resp.StartsWith("EXCEPTION:"))
                {
                    Error.DeserializeException(resp);
                }
                ((_Application)Core.application).DisplayAlerts = disp_alerts;
                return test;

            }
            // Normal-path cleanup follows the same order as the catch block. Close(false, ...)
            // discards the downloaded cells.
            Core.RemoveAllEvents();
            ((_Workbook)current_wb).Close(false, false, Missing.Value);
            Core.AddAllEvents();


            if (tmp_file != "")
            {
                File.Delete(tmp_file);
            }




            Configurator.config.password = pass_bkp;
            Configurator.config.user_name = usern_bkp;
            Configurator.config.email = mail_bkp;
            Configurator.config.id = id_bkp;


            json = JsonConvert.SerializeObject(new ClientLogin(
            "Ethernet", "", new decimal(80.0), true, false, false, "", false,
            Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password),
            "", decimal.Zero, "", "", new Culture((string)null), false));

            resp = PipeBridge.SendRequest(BELLEROGetType.LOGIN, json);

            if (resp.StartsWith("EXCEPTION:"))
            {
                Error.DeserializeException(resp);
            }

            ((_Application)Core.application).DisplayAlerts = disp_alerts;



            // The result is marked as a verification failure only when a check set error;
            // otherwise it is returned untouched.
            if (error)
            {
                test.failureType = "Failure";
                test.failureMessage = "Post-UnitTest verification failed";

                return test;
            }

            return test;

        }

        /// <summary>
        /// Publishes as INTEGRATION and downloads a copy. It then checks status transitions: both
        /// nodes CHECKED IN; after a source edit and push, the copy is CHECKED OUT, NOT LATEST;
        /// after a refresh, both are CHECKED IN again. Each step runs only if every earlier check
        /// passed.
        /// </summary>
        [TestCategory("integration")]
        public TestCaseResult RunIntegrationSyncCheck()
        {
            Core.RemoveAllEvents();
            ((_Application)Core.application).Workbooks.Close();
            Core.AddAllEvents();
            ((_Workbook)((_Application)Core.application).Workbooks.Add(1)).Activate();

            //LOGIN

            String pass_bkp = Configurator.config.password;
            String usern_bkp = Configurator.config.user_name;
            String mail_bkp = Configurator.config.email;
            String id_bkp = Configurator.config.id;


            Configurator.config.password = "PASSWORD_PLACEHOLDER";
            Configurator.config.user_name = "sampleuser";
            Configurator.config.email = "sampleuser";
            Configurator.config.id = "USER_ID_PLACEHOLDER";



            string json = JsonConvert.SerializeObject(new ClientLogin(
                "Ethernet", "", new decimal(80.0), true, false, false, "", false,
                Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password),
                "", decimal.Zero, "", "", new Culture((string)null), false));

            string resp = PipeBridge.SendRequest(BELLEROGetType.LOGIN, json);

            if (resp.StartsWith("EXCEPTION:"))
            {
                Error.DeserializeException(resp);
            }


            TestCaseResult test = new TestCaseResult(MethodInfo.GetCurrentMethod());

            String tmp_file = "";
            Workbook current_wb = null;
            Boolean error = false;

            bool disp_alerts = true;

          
            try
            {

                disp_alerts = ((_Application)Core.application).DisplayAlerts;

                tmp_file = Path.GetTempFileName();
                File.WriteAllBytes(tmp_file, EmbeddedResources.Export01);


                current_wb = (Workbook)((_Application)Core.application).Workbooks.Open(tmp_file, System.Reflection.Missing.Value, false);

                if (current_wb == null)
                {
                    test.failureType = "configuration";
                    test.failureMessage = "Impossible to open a new file: the application cannot open a file";
                    return test;
                }

                Worksheet ws = current_wb.Worksheets[1] as Worksheet;


                Range usedRange = ws.UsedRange;



                UserObj user_obj = new UserObj(Configurator.config.id,
                Configurator.config.email,
                Configurator.config.user_name);

                BELLEROObj new_obj;

                // The return code is discarded; success is judged from the worksheet's object list
                // after the pause.
                BackgroundSync.PublishView(
                    ObjType.INTEGRATION,
                    user_obj,
                    Configurator.config.user_name,
                    "Integration-" + DateTime.Now.ToString(),
                    usedRange,
                    usedRange,
                    false,//isWNew,
                    false,//isAutomatic,
                    out new_obj, null, null, default(ViewState), null);



                System.Threading.Thread.Sleep(10 * 1000);

                // The first object registered on the sheet is taken as the published integration;
                // if there is none, intg stays null and every later step is skipped.
                List<BELLEROObj> list = BELLEROObj.GetWsObjListInternal(ws);

                BELLEROObj intg = null;

                if (list.Count > 0)
                {
                    intg = list[0];
                }

                BELLEROObj local_sobj = null;
                Range dlRng = null;

                error = intg == null;

                if (!error)
                {
                    // The tree view is rebuilt before node status is read by local id, so the
                    // check sees current state.
                    Addin.myUserControl.populateSyncTreeView(false);

                    error = !Addin.myUserControl.checkTreeViewNodeStatus(current_wb, intg.localId, "CHECKED IN");
                }

                if (!error)
                {
                    //start interactive part
                    Range rng = ((_Worksheet)ws).Cells[
                        usedRange.Row + usedRange.Rows.Count + 2,
                        usedRange.Column];
                    Object ret = rng.Select(); //select to exclude merged cells

                    // As in the unit scenario, the first browse result becomes the downloaded
                    // copy, and an empty list throws into the catch.
                    local_sobj = API.GetObjectList(
                        new BrowseRequest("", 0, 10, null)).belleroObjList[0];

                    local_sobj.firstRow = rng.Row;
                    local_sobj.firstCol = rng.Column;
                    local_sobj.firstRemoteRow = 1;
                    local_sobj.firstRemoteCol = 1;
                    local_sobj.remoteRows = usedRange.Rows.Count;
                    local_sobj.remoteCols = usedRange.Columns.Count;
                    local_sobj.isAutomatic = false;
                    local_sobj.ws = ws;
                    local_sobj.partialType = PartialType.INTERVAL;

                    BackgroundSync.SynchronizeObject(local_sobj);

                    dlRng = ((_Worksheet)ws).get_Range(
                        ((_Worksheet)ws).Cells[rng.Row, rng.Column],
                         ((_Worksheet)ws).Cells[rng.Row + usedRange.Rows.Count - 1, rng.Column + usedRange.Columns.Count - 1]

                    );



                    // The downloaded object must report the INTEGRATION type.
                    error = local_sobj.type != ObjType.INTEGRATION;
                }

                if (!error)
                {
                    // Here the source is compared with the computed download block dlRng, not with
                    // the object's own range.
                    error = !RangesEqual(usedRange, dlRng);
                }

                if (!error)
                {
                    // After a pause and a rebuild of the tree, both the source object and the copy
                    // must read CHECKED IN.
                    Thread.Sleep(10000);

                    Addin.myUserControl.populateSyncTreeView(false);

                    error = !Addin.myUserControl.checkTreeViewNodeStatus(current_wb, intg.localId, "CHECKED IN");
                }

                if (!error)
                {
                    error = !Addin.myUserControl.checkTreeViewNodeStatus(current_wb, local_sobj.localId, "CHECKED IN");
                }

                if (!error)
                {
                    // Only the source's top-left cell is changed. The blocks should now differ, so
                    // equal ranges count as a failure.
                    usedRange[1, 1].Value2 = "A1-BIS"; //local change

                    error = RangesEqual(usedRange, dlRng);
                }

                if (!error)
                {
                    // Pushes the edited source object, followed by API.eventUpdate for it. The
                    // tree is then re-read after a pause, and the source must still be CHECKED IN.
                    int responseC = BackgroundSync.SyncObject(intg, false, false);
                    API.eventUpdate(intg);




                    Thread.Sleep(10000);

                    Addin.myUserControl.populateSyncTreeView(false);

                    error = !Addin.myUserControl.checkTreeViewNodeStatus(current_wb, intg.localId, "CHECKED IN");
                }

                if (!error)
                {
                    // The downloaded copy should now be marked stale relative to the pushed
                    // source.
                    error = !Addin.myUserControl.checkTreeViewNodeStatus(current_wb, local_sobj.localId, "CHECKED OUT, NOT LATEST");
                }

                if (!error)
                {
                    // Refreshes the copy, followed by API.eventRefresh. The blocks must match
                    // again, which shows the edited value came down.
                    int responseD = BackgroundSync.RefreshSheet(local_sobj, true, false, true);
                    API.eventRefresh(local_sobj);

                    error = !RangesEqual(usedRange, dlRng);
                }

                if (!error)
                {
                    // Final check: after a pause, both nodes must be back to CHECKED IN.
                    Thread.Sleep(10000);

                    Addin.myUserControl.populateSyncTreeView(false);

                    error = !Addin.myUserControl.checkTreeViewNodeStatus(current_wb, intg.localId, "CHECKED IN");
                }

                if (!error)
                {
                    error = !Addin.myUserControl.checkTreeViewNodeStatus(current_wb, local_sobj.localId, "CHECKED IN");
                }








            }
            catch (Exception)
            {


                // The exception path mirrors the unit scenario: close without saving, delete the
                // temp file, mark the exception, restore the account and log in again.
                if (current_wb != null)
                {
                    Core.RemoveAllEvents();
                    ((_Workbook)current_wb).Close(false, false, Missing.Value);
                    Core.AddAllEvents();
                }



                if (tmp_file != "")
                {
                    File.Delete(tmp_file);
                }

                test.failureType = "exception";
                test.failureMessage = "Exception raised";


                Configurator.config.password = pass_bkp;
                Configurator.config.user_name = usern_bkp;
                Configurator.config.email = mail_bkp;
                Configurator.config.id = id_bkp;


                json = JsonConvert.SerializeObject(new ClientLogin(
                "Ethernet", "", new decimal(80.0), true, false, false, "", false,
                Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password),
                "", decimal.Zero, "", "", new Culture((string)null), false));

                resp = PipeBridge.SendRequest(BELLEROGetType.LOGIN, json);

                if (resp.StartsWith("EXCEPTION:"))
                {
                    Error.DeserializeException(resp);
                }

                ((_Application)Core.application).DisplayAlerts = disp_alerts;
                return test;
            }
            // Normal-path cleanup runs before the error flag is examined, so the host and the
            // account are restored in either outcome.
            Core.RemoveAllEvents();
            ((_Workbook)current_wb).Close(false, false, Missing.Value);
            Core.AddAllEvents();


            if (tmp_file != "")
            {
                File.Delete(tmp_file);
            }




            Configurator.config.password = pass_bkp;
            Configurator.config.user_name = usern_bkp;
            Configurator.config.email = mail_bkp;
            Configurator.config.id = id_bkp;


            json = JsonConvert.SerializeObject(new ClientLogin(
            "Ethernet", "", new decimal(80.0), true, false, false, "", false,
            Configurator.config.user_name, CommonUtil.DecryptString(Configurator.config.password),
            "", decimal.Zero, "", "", new Culture((string)null), false));

            resp = PipeBridge.SendRequest(BELLEROGetType.LOGIN, json);

            if (resp.StartsWith("EXCEPTION:"))
            {
                Error.DeserializeException(resp);
            }

            ((_Application)Core.application).DisplayAlerts = disp_alerts;


            if (error)
            {
                test.failureType = "Failure";
                test.failureMessage = "Post-UnitTest verification failed";

                return test;
            }

            return test;

        }




    }
}
