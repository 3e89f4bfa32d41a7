/*
 * Keeps an Excel sheet's data and its defined names in step with the server copy of a BELLERO
 * object. RefreshSheet calls BELLERO.Client.API.pull, with metadata only for workbook objects or
 * locked sheets. It writes the result through PullSheetData, moves full-sheet tables out and back,
 * and passes the name lists built from the metadata to ApplyOnDispatcherThread. SyncDefinedNames
 * deletes and re-adds sheet-level and workbook-level names and rebuilds obj.namesList as a
 * colon-separated record of what it added. It also prunes deleted names from the other objects of
 * the same workbook. RefreshWorkbook walks a workbook's writable objects and calls PushObject on
 * each; the sheet is unprotected before any write and protected again in a finally block.
 */
using NetOffice;
using NetOffice.ExcelApi;
using System;
using System.Collections.Generic;
using System.Linq;
using static BELLERO.Client.Core;

namespace SheetExport
{
    internal partial class BackgroundSync
    {
        /// <summary>
        /// Deletes the names from obj.namesList that ExceptKnownNames returns, adds the names in
        /// toCreate, and rebuilds obj.namesList from the adds that succeed. When refreshNamesList
        /// is set, it also strips names in toDelete from sibling objects' lists. Any exception is
        /// logged and swallowed, so callers cannot tell that the sync stopped partway.
        /// </summary>
        public static void SyncDefinedNames(BELLERO.Client.BELLEROObj obj, List<NamedReference> toCreate, List<NamedReference> toDelete, bool refreshNamesList, bool fastOperation = true)
        {
            // Defaults to true, so if reading DisplayAlerts fails, the finally block still sets
            // alerts back on.
            bool initialDisplayAlert = true;

            // These start null so the finally block disposes only the COM wrappers that were
            // actually obtained and not already released.
            NetOffice.ExcelApi.Names nameObj = null;
            NetOffice.ExcelApi.Names wbNamesObj = null;
            _Workbook wbObj = null;

            BELLERO.Client.Logger.Debug("[Core_Pull] simplePull  Start " + 1);
            try
            {
                // Paired with EnableAllExcelAnimations in the finally block, which runs under the
                // same flag.
                if (fastOperation)
                    BELLERO.Client.Core.DisableAllExcelAnimations();

                initialDisplayAlert = BELLERO.Client.Core.application.DisplayAlerts;
                // Alerts are off while names are deleted and added, so Excel raises no prompts
                // during the batch.
                BELLERO.Client.Core.application.DisplayAlerts = false;

                nameObj = obj.ws.Names;

                // The sheet's Names collection holds sheet-scoped names, and the parent workbook's
                // Names holds the global ones; both are needed.
                wbObj = (_Workbook)obj.ws.Parent;

                wbNamesObj = wbObj.Names;


                // These are the names ExceptKnownNames returns from the old namesList and
                // toCreate; every one of them is deleted below.
                List<string> allNames =
                    NamedReference.ExceptKnownNames(
                        obj.namesList
                        , toCreate
                    );


                // REMOVE LOCAL
                Dictionary<string, string> localListToBeDeleted
                        = allNames
                        .Where(x => x.Contains("!"))
                        .ToDictionary(x => x.Substring(x.LastIndexOf('!') + 1), x => x);
                // Local names are keyed by the text after the last '!', e.g. "Sheet1!Total"
                // becomes "Total". Two entries with the same short name make ToDictionary throw,
                // and the outer catch then skips every later step.
                if (localListToBeDeleted.Count > 0)
                {
                    foreach (Name item in nameObj)
                    {
                        // NameLocal may be "Sheet1!Total" or just "Total"; in both cases the last
                        // segment is compared with the keys.
                        string[] splittedName = item.NameLocal.Split('!');

                        if (localListToBeDeleted.ContainsKey(splittedName[splittedName.Length - 1]))//a!b => b, a => a
                        {
                            try
                            {
                                // A failed delete is ignored, so the loop goes on with the
                                // remaining names.
                                item.Delete();
                            }
                            catch { }
                        }
                    }
                }




                // REMOVE GLOBAL
                Dictionary<string, string> globalListToBeDeleted
                        = allNames
                        .Where(x => !x.Contains("!"))
                        .ToDictionary(x => x, x => x);
                // Global names have no '!' and are matched whole against the workbook name's
                // NameLocal.
                if (globalListToBeDeleted.Count > 0)
                {
                    foreach (Name item in wbNamesObj)
                    {
                        if (globalListToBeDeleted.ContainsKey(item.NameLocal))
                        {
                            try
                            {
                                item.Delete();
                            }
                            catch { }
                        }
                    }
                }


                // The list is cleared and rebuilt only from names added below, so a name whose Add
                // throws drops out of namesList.
                obj.namesList = "";


                if (toCreate.Count > 0)
                {
                    ReplaceLocalTableNames(obj, toCreate);

                    // ADD GLOBAL
                    Dictionary<string, NamedReference> globalModifiedName
                        = toCreate.Where(x => !x.Address.Contains("!"))
                        .ToDictionary(x => x.Address, x => x);

                    // Global entries are keyed by their full Address, so a duplicate address in
                    // toCreate throws and aborts the sync.
                    foreach (KeyValuePair<string, NamedReference> item in globalModifiedName)
                    {
                        NamedReference modifiedNameInstance = item.Value;

                        try
                        {
                            // When refreshNamesList is false, a name that also appears in toDelete
                            // is neither added nor recorded.
                            if (refreshNamesList || (!NamedReference.ContainsName(toDelete, modifiedNameInstance.Address)))
                            {
                                NetOffice.ExcelApi.Name oParametro = wbNamesObj.Add(modifiedNameInstance.Address, modifiedNameInstance.RefersToLocal);

                                // A colon is added before every entry except the first, e.g. ""
                                // becomes "Rate", then "Rate:Sheet1!Total".
                                if (!obj.namesList.Equals(""))
                                    obj.namesList += ":";
                                obj.namesList += modifiedNameInstance.Address;
                            }

                        }
                        catch (Exception ex)
                        {
                            BELLERO.Client.Logger.Error("[Core_Pull] error on creating local name " + modifiedNameInstance.Name + " " + modifiedNameInstance.Address + " with refersTo " + modifiedNameInstance.RefersTo + " " + modifiedNameInstance.RefersToLocal, ex);
                            BELLERO.Client.Logger.Error("[Core_Pull] " + ex.InnerException);
                        }
                    }
                    ((COMObject)wbNamesObj).Dispose();
                    // The wrapper is disposed as soon as the global adds finish, and nulling it
                    // stops the finally block from disposing it a second time.
                    wbNamesObj = null;

                    // ADD LOCAL
                    Dictionary<string, NamedReference> localModifiedName = toCreate.Where(x => x.Address.Contains("!"))
                        .ToDictionary(x => x.Address.Substring(x.Address.LastIndexOf('!') + 1), x => x);
                    // Local entries are keyed by the short name, and that short name is what goes
                    // into the sheet's own Names collection. namesList, however, still records the
                    // full Address.
                    foreach (KeyValuePair<string, NamedReference> item in localModifiedName)
                    {
                        NamedReference modifiedNameInstance = item.Value;
                        try
                        {
                            if (refreshNamesList || (!NamedReference.ContainsName(toDelete, modifiedNameInstance.Address)))
                            {
                                nameObj.Add(item.Key, modifiedNameInstance.RefersToLocal);

                                if (!obj.namesList.Equals(""))
                                    obj.namesList += ":";
                                obj.namesList += modifiedNameInstance.Address;
                            }
                        }
                        catch (Exception ex)
                        {
                            BELLERO.Client.Logger.Error("[Core_Pull] error on creating local name " + modifiedNameInstance.Name + " " + modifiedNameInstance.Address + " with refersTo " + modifiedNameInstance.RefersTo + " " + modifiedNameInstance.RefersToLocal, ex);
                            BELLERO.Client.Logger.Error("[Core_Pull] " + ex.InnerException);
                        }
                    }
                    ((COMObject)nameObj).Dispose();
                    // Nulled for the same reason as wbNamesObj above: to avoid a second Dispose in
                    // the finally block.
                    nameObj = null;
                }

                BELLERO.Client.Logger.Debug("[Core_Pull] linked names: " + obj.namesList);


                // Sibling lists are pruned only when a refresh of the names list was requested and
                // something was deleted.
                if (refreshNamesList)
                {
                    if (toDelete.Count > 0)
                    {
                        // The shared object list is locked while other objects' namesList values
                        // are rewritten.
                        lock (BELLERO.Client.BELLEROObj.BELLEROObjListLocker)
                        {
                            foreach (BELLERO.Client.BELLEROObj obj2 in BELLERO.Client.BELLEROObj.GetWbObjListInternal((Workbook)obj.ws.Parent))
                            {
                                // obj itself is skipped because its list was rebuilt above.
                                if (obj2.localId != obj.localId)
                                {
                                    if ((obj2.namesList != null) && (!obj2.namesList.Equals("")))
                                    {
                                        string[] namesListSplitted = obj2.namesList.Split(':');

                                        foreach (NamedReference toDeleteName in toDelete)
                                        {
                                            // A global name is removed from every sibling that
                                            // lists it.
                                            if (!toDeleteName.Address.Contains("!"))
                                            {
                                                //GLOBAL
                                                if (Array.IndexOf(namesListSplitted, toDeleteName.Address) >= 0)
                                                    namesListSplitted = namesListSplitted.Where(val => !val.Equals(toDeleteName.Address)).ToArray();
                                            }
                                            else
                                            {
                                                //check on same sheetname
                                                if (((_Worksheet)obj2.ws).Name.Equals(((_Worksheet)obj.ws).Name))
                                                {
                                                    // A sheet-scoped name is removed only from siblings
                                                    // on a sheet with the same name, and the comparison
                                                    // uses the part after the last '!', e.g.
                                                    // "Sheet1!Total" removes entries equal to "Total".
                                                    string lName = toDeleteName.Address.Substring(toDeleteName.Address.LastIndexOf('!') + 1);
                                                    namesListSplitted = namesListSplitted.Where(val => !val.Equals(lName)).ToArray();
                                                }
                                            }
                                        }
                                        // If every entry is removed, Join yields "", which the
                                        // non-empty check above then treats as no names.
                                        obj2.namesList = string.Join(":", namesListSplitted);
                                    }
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // The error is not rethrown; the finally block still restores alerts and
                // animations.
                BELLERO.Client.Logger.Error("[Core_Pull] Error in simplePull", ex);
            }
            finally
            {
                BELLERO.Client.Logger.Debug("[Core_Pull] simplePull  Stop " + 1);
                try
                {
                    // Disposes only the wrappers still held; those released earlier were nulled.
                    // Errors during disposal are ignored.
                    if (nameObj != null)
                        ((COMObject)nameObj).Dispose();
                    if (wbNamesObj != null)
                        ((COMObject)wbNamesObj).Dispose();
                    if (wbObj != null)
                        ((COMObject)wbObj).Dispose();
                }
                catch { }

                BELLERO.Client.Core.application.DisplayAlerts = initialDisplayAlert;

                if (fastOperation)
                    BELLERO.Client.Core.EnableAllExcelAnimations();
            }
        }



        /// <summary>
        /// Returns -1 when the object is a chart in error or its range fails validation; otherwise
        /// it returns 0 or throws. Protection and highlighting are restored in the finally block
        /// even on the early returns.
        /// </summary>
        public static int RefreshSheet(
             BELLERO.Client.BELLEROObj obj,
             bool force,
             bool isLock = false,
             bool setFocus = true
         )
        {
            BELLERO.Client.Logger.Info("[simplePull] obj.id: " + obj.id);
            try
            {
                // Remembers whether highlighting was on, because it is cleared below and must be
                // put back in the finally block.
                bool activeAfterpull = BELLERO.Client.Addin.is_highlighted;
                BELLERO.Client.PullResponse pull = null;
                Dictionary<string, BELLERO.Client.Table> linkedTables = null;
                try
                {
                    if (BELLERO.Client.Addin.is_highlighted)
                        RibbonCommands.ClearHighlights();

                    // This early return still runs the finally block, which protects the sheet and
                    // restores the highlight.
                    if (obj.errorChart)
                        return -1;

                    // The sheet is unprotected so the pull can write to it;
                    // ProtectSheetOnDispatcher in the finally block reverses this.
                    UnprotectSheetOnDispatcher(obj);

                    if (obj.isVersioning)
                        return 0;

                    Range resizedRange = obj.GetRange();

                    // On a failed validation the range is selected, so the user lands on it, and
                    // -1 is returned without pulling.
                    if (ValidateRangeExport(obj, resizedRange, false, 0) == -1)
                    {
                        object oSelected = resizedRange.Select();
                        return -1;
                    }

                    List<NamedReference> fullSheetHiddenNameListToBeCreated = new List<NamedReference>();
                    List<NamedReference> fullSheetHiddenNameListToBeDeleted = new List<NamedReference>();
                    // These defaults (empty lists, refresh on) are what ApplyOnDispatcherThread
                    // receives when no metadata is processed.
                    bool fullSheet_refreshNamesList = true;


                    // linkedTables stays null for other partial types, which also keeps the
                    // restore in the catch block from running.
                    if (obj.partialType == BELLERO.Client.PartialType.FULL_SHEET)
                    {
                        linkedTables = new Dictionary<string, BELLERO.Client.Table>();
                        CollectFullSheetTables(obj, linkedTables);
                    }

                    if (obj.type == BELLERO.Client.Common.ObjType.WORKBOOK || isLock)
                    {
                        //ONLY WORKBOOK and LOCKED SHEET, Metadata has to be pulled

                        pull = BELLERO.Client.API.pull(obj, true, force, false);

                        string metadata_path = null;
                        string hidenSheetsListZlib_path = null;
                        // A download counts as metadata when it ends with "metadata.xml" or
                        // "metadata.xml.gz", and as the hidden-sheet list when it ends with
                        // "hsl.zlib.gz". If several files match, the last one wins.
                        foreach (string downloadedFile in pull.optionalFileName)
                        {
                            if (downloadedFile.Substring(downloadedFile.Length - 12).Equals("metadata.xml") || downloadedFile.EndsWith("metadata.xml.gz"))
                            {
                                metadata_path = downloadedFile;
                            }
                            if (downloadedFile.EndsWith("hsl.zlib.gz"))
                            {
                                hidenSheetsListZlib_path = downloadedFile;
                            }
                        }

                        // ProcessSheetUpdate fills the two name lists and the refresh flag by ref;
                        // they are used later by ApplyOnDispatcherThread.
                        ProcessSheetUpdate(
                            obj,
                            metadata_path,
                            linkedTables,
                            ref fullSheetHiddenNameListToBeCreated,
                            ref fullSheetHiddenNameListToBeDeleted,
                            ref fullSheet_refreshNamesList,
                            true,
                            false,
                            true
                        );

                        // Tables are synced only when the hidden-sheet list file was part of the
                        // download.
                        if (hidenSheetsListZlib_path != null)
                        {
                            SyncTables(obj, linkedTables, hidenSheetsListZlib_path);
                        }
                    }
                    else
                    {
                        // Plain sheets are pulled without metadata, so the name lists keep their
                        // empty defaults.
                        pull = BELLERO.Client.API.pull(obj, false, force, false);
                    }

                    // res controls only the icon and the sequence number below, not the value this
                    // method returns.
                    int res = PullSheetData(obj, pull, false, linkedTables, setFocus, true);
                    if (obj.partialType == BELLERO.Client.PartialType.FULL_SHEET)
                    {
                        // RestoreTables empties linkedTables, which is how the catch block knows
                        // whether anything is still left to restore.
                        RestoreTables(obj, linkedTables, pull, setFocus);
                    }


                    ApplyOnDispatcherThread(obj, fullSheetHiddenNameListToBeCreated, fullSheetHiddenNameListToBeDeleted, fullSheet_refreshNamesList, true);


                    if ((BELLERO.Client.Core.is2007) && (BELLERO.Client.Addin.myUserControl != null) && (res == 0))
                        SetIconState(obj, StringResources.GetResourceString(49729), false);


                    // The sequence number moves forward only when the data was written
                    // successfully.
                    if (res == 0)
                        obj.sequenceNumber = pull.seqNum;


                    // Queues a follow-up action for this object and wakes the background action
                    // runner.
                    BELLERO.Client.Core.AddAction(new BELLERO.Client.Core.ActionBELLERO(BELLERO.Client.Common.BELLEROGetType.UNKNOWN_PULL, obj));
                    BELLERO.Client.Core.TriggerBackgroundThreadActions();
                }
                catch (Exception ex)
                {
                    // RestoreTables empties the map, so entries left mean tables still on holding sheets.
                    if (linkedTables != null && linkedTables.Count > 0 && pull != null)
                    {
                        RestoreTables(obj, linkedTables, pull, setFocus);
                    }
                    // On 2007 the error icon is set for every failure except HTTP status 462.
                    if (BELLERO.Client.Core.is2007 && BELLERO.Client.Addin.myUserControl != null)
                    {
                        // This cast assumes a ProtocolError WebException carries an
                        // HttpWebResponse.
                        if (!((ex is System.Net.WebException) && (((System.Net.WebException)ex).Status == System.Net.WebExceptionStatus.ProtocolError && ((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).StatusCode == (System.Net.HttpStatusCode)462)))
                            SetIconState(obj, StringResources.GetResourceString(31305), false);
                    }

                    // Statuses 450, 459 and 460, and LanlerioMissingViewException below, all count
                    // as the view being gone: HandleDeletedView runs and nothing is rethrown.
                    if ((ex is System.Net.WebException) && (((System.Net.WebException)ex).Status == System.Net.WebExceptionStatus.ProtocolError && ((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).StatusCode == (System.Net.HttpStatusCode)450))
                    {
                        HandleDeletedView(obj, true);
                    }
                    else if ((ex is System.Net.WebException) && (((System.Net.WebException)ex).Status == System.Net.WebExceptionStatus.ProtocolError && ((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).StatusCode == (System.Net.HttpStatusCode)459))
                    {
                        HandleDeletedView(obj, true);
                    }
                    else if ((ex is System.Net.WebException) && (((System.Net.WebException)ex).Status == System.Net.WebExceptionStatus.ProtocolError && ((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).StatusCode == (System.Net.HttpStatusCode)460))
                    {
                        HandleDeletedView(obj, true);
                    }
                    else if (!((ex is System.Net.WebException) && (((System.Net.WebException)ex).Status == System.Net.WebExceptionStatus.ProtocolError && ((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).StatusCode == (System.Net.HttpStatusCode)462)))
                    {

                        if (ex is BELLERO.Client.Common.LanlerioMissingViewException)
                        {
                            HandleDeletedView(obj, true);
                        }
                        else
                        {
                            BELLERO.Client.Logger.Error("[simplePull]", ex);
                            // The outer catch logs this again and rethrows it to the caller.
                            throw ex;
                        }
                    }
                }
                finally
                {
                    // Highlighting is re-applied to the chart sheet when there is one, and to the
                    // worksheet otherwise.
                    if (activeAfterpull)
                    {
                        object rangeToSelect = null;

                        if (obj.wsChart != null)
                        {
                            rangeToSelect = obj.wsChart;
                        }
                        else if (obj.ws != null)
                        {
                            rangeToSelect = obj.ws;
                        }

                        if (rangeToSelect != null)
                            RibbonCommands.HighlightSheet(rangeToSelect);
                    }

                    // Runs on every path, including early returns and rethrown errors.
                    ProtectSheetOnDispatcher(obj);
                }



                BELLERO.Client.Logger.Info("[simplePull] end 1");
            }
            catch (Exception e)
            {
                BELLERO.Client.Logger.Error("[simplePull] error", e);
                // Rethrown errors reach the caller only after the finally block has re-protected
                // the sheet.
                throw e;
            }
            // Returns 0 whenever the early checks pass, including after a 462, a deleted-view
            // handling, or a non-zero res.
            return 0;
        }




        /// <summary>
        /// Calls PushObject for each object in the workbook that has read-write permission and no
        /// chart error, and logs how many it attempted.
        /// </summary>
        public static void RefreshWorkbook(Workbook wb)
        {
            BELLERO.Client.Logger.Info("pullWorkbook ");
            if (BELLERO.Client.Addin.is_highlighted)
            {
                RibbonCommands.ClearHighlights();
            }

            int rescount = 0;
            foreach (BELLERO.Client.BELLEROObj obj in BELLERO.Client.BELLEROObj.GetWbObjListInternal(wb))
            {
                // Read-only objects and charts in error are skipped and not counted.
                if (obj.getPermission() == BELLERO.Client.Common.ViewPermissionType.RW)
                {
                    if (!obj.errorChart)
                    {
                        // The count goes up before the push, so objects that then fail are counted
                        // as well.
                        rescount++;

                        try
                        {
                            PushObject(obj, true, false);
                        }
                        catch (Exception ex)
                        {
                            // A 450 response is treated as a deleted view and the loop goes on.
                            // Any other error is logged and rethrown, which stops processing of
                            // the remaining objects.
                            if ((ex is System.Net.WebException) && ((System.Net.WebException)ex).Status == System.Net.WebExceptionStatus.ProtocolError && ((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).StatusCode == (System.Net.HttpStatusCode)450)
                            {
                                HandleDeletedView(obj, true);
                            }
                            else
                            {
                                BELLERO.Client.Logger.Error("[pullFile] error", ex);
                                throw ex;
                            }
                        }
                    }
                }
            }
            // This is logged only when every object is processed without a rethrown error.
            BELLERO.Client.Logger.Info("pullWorkbook " + rescount + " updated file from N/A total objects");
        }
    }
}
