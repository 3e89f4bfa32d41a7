/*
 * Runs an end-to-end check that a workbook range published from an embedded template can be
 * synchronized into a second area of the same sheet, and that later edits reach that copy through
 * the sync, refresh and push calls. The method swaps the configured account for resource-supplied
 * test credentials and logs in over the pipe bridge. It then opens the template, publishes its
 * used range and binds the first browsed object to a block below it. A chain of comparisons
 * follows, each run only if the previous one met its expectation. Both the catch path and the
 * normal path close the workbook, delete the temp file, restore the original account and log in
 * again.
 */
using Newtonsoft.Json;
using OfficeApi = NetOffice.OfficeApi;
using ExcelApi = NetOffice.ExcelApi;
using BELLERO.Client;
using BELLERO.Client.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace SheetExport
{
    partial class ExcelSyncScenarios
    {
        //If you change the data in the .xlsx file, make sure to
        //also change the corresponding area in this function
        [TestCategory("functions")]
        public TestCaseResult RunTemplateCheck()
        {
            // Event handlers are detached while all workbooks close, so the close does not fire
            // add-in events, and are reattached before the new blank workbook is added.
            Core.RemoveAllEvents();
            ((ExcelApi._Application)Core.application).Workbooks.Close();
            Core.AddAllEvents();
            ((ExcelApi._Workbook)((ExcelApi._Application)Core.application).Workbooks.Add(1)).Activate();
            // The current account fields are saved here because the method overwrites them and
            // must write them back and log in again on both exit paths.
            String tempPassword = Configurator.config.password;
            String tempAccount = Configurator.config.user_name;
            String tempAccountEmail = Configurator.config.email;
            String tempAccountId = Configurator.config.id;
            Configurator.config.password = StringResources.GetResourceString(60429);
            Configurator.config.user_name = StringResources.GetResourceString(60494);
            Configurator.config.email = StringResources.GetResourceString(60494);
            Configurator.config.id = StringResources.GetResourceString(64111);
            // The login request is serialized to JSON and sent through the pipe bridge; the stored
            // password is decrypted first.
            String clientLoginRawResult = JsonConvert.SerializeObject(new ClientLogin(
                StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, Configurator.config.user_name, 
                CommonUtil.DecryptString(Configurator.config.password), "", decimal.Zero, "", "", new Culture(null), false));
            String rawResult = PipeBridge.SendRequest(BELLEROGetType.CLIENT_LOGIN, clientLoginRawResult);
            // A response starting with that resource prefix is treated as an error payload and
            // handed to the exception deserializer.
            if (rawResult.StartsWith(StringResources.GetResourceString(11327)))
            {
                Error.DeserializeException(rawResult);
            }
            TestCaseResult ret = new TestCaseResult(MethodBase.GetCurrentMethod());
            String tempPath = "";
            ExcelApi.Workbook w = null;
            bool retVal = false;
            bool displayAlerts = true;
            // `retVal` set to true marks a failed expectation; each nested check below runs only
            // while it is still false.
            try
            {
                displayAlerts = ((ExcelApi._Application)Core.application).DisplayAlerts;
                // The embedded template bytes are written to a temp file so Excel can open them
                // from disk.
                tempPath = Path.GetTempFileName();
                File.WriteAllBytes(tempPath, EmbeddedResources.Export01);
                w = ((ExcelApi._Application)Core.application).Workbooks.Open(tempPath, Missing.Value, false);
                if (w == null)
                {
                    ret.failureType = StringResources.GetResourceString(64573);
                    ret.failureMessage = StringResources.GetResourceString(64608);
                    return ret;
                }
                // Worksheet 1 is used, and its used range `range0` is the source data for every
                // comparison.
                ExcelApi.Worksheet ewss = ((ExcelApi._Workbook)w).Worksheets[1] as ExcelApi.Worksheet;
                ExcelApi.Range range0 = ((ExcelApi._Worksheet)ewss).UsedRange;
                BELLEROObj newObj;
                // Publishes `range0` as an ad hoc view under the test account, named with a
                // resource prefix plus the current time.
                BackgroundSync.PublishView(ObjType.ADHOC, new UserObj(Configurator.config.id, Configurator.config.email, Configurator.config.user_name),
                    Configurator.config.user_name, StringResources.GetResourceString(64669) + DateTime.Now, range0, range0, false, false, out newObj,
                    null, null, default(ViewState), null);
                // The first object found on the worksheet is taken as the published source object
                // `wsso1`.
                List<BELLEROObj> wssoblIfAny = BELLEROObj.GetWsObjListInternal(ewss);
                BELLEROObj wsso1 = wssoblIfAny[0];
                // The target block starts two blank rows below the used range, in the same column.
                // For example, if `range0` is A1:C5 (5 rows), then row 1 + 5 + 2 = 8 gives A8.
                ExcelApi.Range range1 = ((ExcelApi._Worksheet)ewss).Cells[range0.Row + range0.Rows.Count + 2, range0.Column];
                object res = range1.Select();
                // Binds the first object in a browse of up to 10 results, placing its remote rows
                // and columns from 1 at `range1` with the same size as `range0`.
                BELLEROObj targetSso = API.GetObjectList(new BrowseRequest("", 0, 10, null)).belleroObjList[0];
                targetSso.firstRow = range1.Row;
                targetSso.firstCol = range1.Column;
                targetSso.firstRemoteRow = 1;
                targetSso.firstRemoteCol = 1;
                targetSso.remoteRows = range0.Rows.Count;
                targetSso.remoteCols = range0.Columns.Count;
                targetSso.isAutomatic = false;
                targetSso.ws = ewss;
                targetSso.partialType = PartialType.INTERVAL;
                BackgroundSync.SynchronizeObject(targetSso);
                // `range2` is the block at `range1` with `range0`'s dimensions; for A1:C5 and A8,
                // it is A8:C12.
                ExcelApi.Range range2 = ((ExcelApi._Worksheet)ewss).get_Range(((ExcelApi._Worksheet)ewss).Cells[range1.Row, range1.Column], ((ExcelApi._Worksheet)ewss).Cells[range1.Row + range0.Rows.Count - 1, range1.Column + range0.Columns.Count - 1]);
                // After the first sync, the copy must equal the source.
                retVal = !RangesEqual(range0, range2);
                if (!retVal)
                {
                    // After the first source cell is edited, the copy is expected to differ until
                    // a sync reaches it.
                    range0[1, 1].Value2 = StringResources.GetResourceString(64688);
                    retVal = RangesEqual(range0, range2);
                    if (!retVal)
                    {
                        // Syncing the source object alone must still leave the target unchanged,
                        // so equality here is a failure.
                        int qq = BackgroundSync.SyncObject(wsso1, false, false);
                        retVal = RangesEqual(range0, range2);
                        if (!retVal)
                        {
                            // After a 10-second wait, refreshing the target must make the two
                            // blocks equal again.
                            Thread.Sleep(10000);
                            BackgroundSync.RefreshSheet(targetSso, true, false, true);
                            retVal = !RangesEqual(range0, range2);
                            if (!retVal)
                            {
                                // A second edit is pushed from the source, and after a wait the
                                // target is pushed; the blocks must end up equal.
                                range0[1, 1].Value2 = StringResources.GetResourceString(64707);
                                RibbonCommands.PushObjectUpdate(wsso1, false, false);
                                Thread.Sleep(10000);
                                int tt = RibbonCommands.PushObject(targetSso, false);
                                retVal = !RangesEqual(range0, range2);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                // The catch path repeats the normal cleanup and also sets a failure result before
                // returning.
                Core.RemoveAllEvents();
                if (w != null)
                {
                    ((ExcelApi._Workbook)w).Close(false, false, Missing.Value);
                }
                Core.AddAllEvents();
                if (tempPath != "")
                {
                    File.Delete(tempPath);
                }
                ret.failureType = StringResources.GetResourceString(60349);
                ret.failureMessage = StringResources.GetResourceString(64722);
                // The original credentials are restored and used for a fresh login, so later tests
                // run under the real account.
                Configurator.config.password = tempPassword;
                Configurator.config.user_name = tempAccount;
                Configurator.config.email = tempAccountEmail;
                Configurator.config.id = tempAccountId;
                clientLoginRawResult = JsonConvert.SerializeObject(new ClientLogin(
                    StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, Configurator.config.user_name,
                    CommonUtil.DecryptString(Configurator.config.password), "", decimal.Zero, "", "", new Culture(null), false));
                rawResult = PipeBridge.SendRequest(BELLEROGetType.CLIENT_LOGIN, clientLoginRawResult);
                if (rawResult.StartsWith(StringResources.GetResourceString(11327)))
                {
                    Error.DeserializeException(rawResult);
                }
                ((ExcelApi._Application)Core.application).DisplayAlerts = displayAlerts;
                return ret;
            }
            // The workbook is closed without saving, and events are detached while it closes.
            Core.RemoveAllEvents();
            ((ExcelApi._Workbook)w).Close(false, false, Missing.Value);
            Core.AddAllEvents();
            if (tempPath != "")
            {
                File.Delete(tempPath);
            }
            // The saved account fields are written back and a new login request is sent with them.
            Configurator.config.password = tempPassword;
            Configurator.config.user_name = tempAccount;
            Configurator.config.email = tempAccountEmail;
            Configurator.config.id = tempAccountId;
            clientLoginRawResult = JsonConvert.SerializeObject(new ClientLogin(
                StringResources.GetResourceString(64184), "", 80, true, false, false, "", false, Configurator.config.user_name,
                CommonUtil.DecryptString(Configurator.config.password), "", decimal.Zero, "", "", new Culture(null), false));
            rawResult = PipeBridge.SendRequest(BELLEROGetType.CLIENT_LOGIN, clientLoginRawResult);
            if (rawResult.StartsWith(StringResources.GetResourceString(11327)))
            {
                Error.DeserializeException(rawResult);
            }
            ((ExcelApi._Application)Core.application).DisplayAlerts = displayAlerts;

            // A failed expectation from the check chain is reported with the same failure type and
            // message that the catch path uses.
            if (retVal)
            {
                ret.failureType = StringResources.GetResourceString(60349);
                ret.failureMessage = StringResources.GetResourceString(64722);
                return ret;
            }

            // When no check failed, the result is returned without failure fields set.
            return ret;
        }
    }
}
