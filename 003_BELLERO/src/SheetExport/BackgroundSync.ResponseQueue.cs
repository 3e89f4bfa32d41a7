/*
 * Drains the JSON response lines that PipeBridge has queued and acts on each one by its type. A
 * connection failure shows a modal warning. A deleted view or deleted user removes matching
 * objects, or all of them, from the internal object list. SBC sets the status flags, and a
 * refragment rebinds partial views through UpdateViewObject. UPDATE pulls newer data into eligible
 * sheets, sets icon states and queues follow-up actions. These paths share the Addin flags
 * (ctpNeedsRefresh, login_status, sbc_status), Core.memoryDelta and the Core action queue.
 * HandleDeletedView builds a user message for a deleted view and removes that object under the
 * list lock.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using BELLERO.Client;
using Newtonsoft.Json;
using BELLERO.Client.Common;

namespace SheetExport
{
    internal partial class BackgroundSync
    {
        /// <summary>
        /// The loop runs until DequeueLine returns null. An exception from any line is logged once
        /// by the outer catch and ends this call, so later lines are not handled in it.
        /// </summary>
        static void ProcessResponseQueue(){
            try {
                for (string line = PipeBridge.DequeueLine(); line != null;  line = PipeBridge.DequeueLine()){
                    // Each line is deserialized twice: first only to read its type, then again
                    // into the class that each case needs. A type with no case here is dequeued
                    // and ignored.
                    BELLEROResponseType BELLEROResponse = JsonConvert.DeserializeObject<ClientResponse>(line).type;
                    switch (BELLEROResponse) {
                        case BELLEROResponseType.CON_FAILED: {
                            CustomMessageBox customMessageBox = new CustomMessageBox(JsonConvert.DeserializeObject<ClientMessage>(line).message, BELLERO.Client.Common.Strings.MSGBOX_TITLE, MessageBoxButtons.OK, SystemIcons.Warning.ToBitmap(), false, null, null);
                            // ShowDialog is modal, so no further queued line is handled until the
                            // user closes the box.
                            DialogResult dialogResult = customMessageBox.ShowDialog();
                            customMessageBox.Dispose();
                        }
                            break;
                        case BELLEROResponseType.DELETED_VIEW: {
                            ClientDeleteMetadataResponse deleteResponse = JsonConvert.DeserializeObject<ClientDeleteMetadataResponse>(line);
                            Logger.Info(StringResources.GetResourceString(53302) + deleteResponse.message.viewId);
                            // Matches are gathered first and deleted in a second pass, which keeps
                            // deletion out of the foreach over ssslist.
                            List<BELLEROObj> ctpToDelete = new List<BELLEROObj>();
                            List<BELLEROObj> ssslist = BELLEROObj.GetObjListInternal();
                            foreach (BELLEROObj obj in ssslist) {
                                String id = null;
                                String view_server = null;
                                // Backup co-edit objects are identified by their sharing id and
                                // sharing server. Every other object uses its own id and
                                // view_server.
                                if (obj.type == ObjType.VIEW_COEDIT_BCK) {
                                    id = obj.coedit.sharing_id;
                                    // The server string is normalized by two replacements and then
                                    // compared exactly with the message's viewServer. Both id and
                                    // server must match, and every matching object is removed, not
                                    // just the first.
                                    view_server = obj.coedit.sharing_viewserver.Replace(StringResources.GetResourceString(29301), StringResources.GetResourceString(29304)).Replace(StringResources.GetResourceString(29307), "");
                                } else {
                                    id = obj.id;
                                    view_server = obj.view_server.Replace(StringResources.GetResourceString(29301), StringResources.GetResourceString(29304)).Replace(StringResources.GetResourceString(29307), "");
                                }
                                if (id == deleteResponse.message.viewId && view_server == deleteResponse.message.viewServer) {
                                    Logger.Info(StringResources.GetResourceString(53363) + deleteResponse.message.viewId);
                                    ctpToDelete.Add(obj);
                                }
                            }
                            foreach (BELLEROObj obj in ctpToDelete) {
                                bool success = BELLEROObj.DeleteBELLEROObjListInternal(obj);
                            }
                            Addin.ctpNeedsRefresh = true;
                        }
                            break;
                        // When the user is deleted, every object in the list is removed, the user
                        // is marked logged out, the pane is flagged for refresh, and the
                        // configuration is reset only after the objects are gone.
                        case BELLEROResponseType.DELET_USR: {
                            Logger.Info(StringResources.GetResourceString(53432) + JsonConvert.DeserializeObject<ClientDeletedUserResponse>(line).message.userId);
                            Addin.login_status = false;
                            List<BELLEROObj> ssslist = BELLEROObj.GetObjListInternal();
                            Logger.Info(StringResources.GetResourceString(53523));
                            // The list is walked from the last index down. If deletion shrinks
                            // this same list, the indices not yet visited stay valid.
                            for (int i = ssslist.Count - 1; i >= 0; i--) {
                                bool success = BELLEROObj.DeleteBELLEROObjListInternal(ssslist[i]);
                            }
                            Addin.login_status = false;
                            Addin.ctpNeedsRefresh = true;
                            Configurator.ResetConfig();
                        }
                            break;
                        case BELLEROResponseType.SBC: {
                            ClientSbcResponse sbcResponse = JsonConvert.DeserializeObject<ClientSbcResponse>(line);
                            // The one status value sets both flags, so a false SBC status also
                            // marks the user as logged out.
                            Addin.sbc_status = sbcResponse.message.status;
                            Addin.login_status = sbcResponse.message.status;
                        }
                            break;
                        case BELLEROResponseType.PARTIALREFRAGMENT: {
                            ClientUpdateResponse updateMessage = JsonConvert.DeserializeObject<ClientUpdateResponse>(line);
                            // Only VIEW_PARTIAL objects whose server and id both match the message
                            // are rebound. UpdateViewObject changes their type to VIEW, so they
                            // will not match here again.
                            foreach (BELLEROObj obssref in BELLEROObj.GetObjListInternal()) {
                                if (obssref.type == ObjType.VIEW_PARTIAL) {
                                    if (obssref.view_server == updateMessage.message.viewServer)
                                        if (obssref.id == updateMessage.message.viewId)
                                            UpdateViewObject(obssref, updateMessage);
                                }
                            }
                        }
                            break;
                        case BELLEROResponseType.UPDATE:{
                            ClientUpdateResponse updateMessage = JsonConvert.DeserializeObject<ClientUpdateResponse>(line);
                            // Each object passes through up to four stages in order: pull newer
                            // data, mark an up-to-date automatic object, set the icon of a manual
                            // object, and flag versioning objects. A pulled object skips the later
                            // stages through continue.
                            List<BELLEROObj> ssslist = BELLEROObj.GetObjListInternal();
                            foreach (BELLEROObj obss in ssslist) {
                                ViewPermissionType realPerm = obss.getRealPermission();
                                // A pull needs all of these: the object is automatic or the
                                // message forces refresh; it is not versioning; it has write
                                // permission, or read permission in read-only mode, or it is not a
                                // plain VIEW; server and id match; and the message seqNum is
                                // strictly greater. For example, message 7 against stored 5 pulls,
                                // while 5 against 5 falls through to the next stage.
                                if (obss.isAutomatic || updateMessage.forceRefresh) {
                                    if (!obss.isVersioning) {
                                        if ((realPerm == ViewPermissionType.WRITE) || (realPerm == ViewPermissionType.READ && obss.readOnlyMode) || obss.type != ObjType.VIEW) {
                                            if (obss.view_server == updateMessage.message.viewServer) {
                                                if (obss.id == updateMessage.message.viewId) {
                                                    if (updateMessage.message.seqNum > obss.sequenceNumber) {
                                                        // The data is fetched before Excel is locked, and
                                                        // pullResponse is used by both the table sync and
                                                        // PullSheetData below.
                                                        PullResponse pullResponse = API.pull(obss, false, false, false);


                                                        Dictionary<string, Table> wholeBlobs = null;

                                                        // Excel interactivity is switched off before any
                                                        // sheet is written. Each refusal is logged and
                                                        // retried after one second, with no limit on
                                                        // retries.
                                                        while (true) {
                                                            try {
                                                                Core.application.Interactive = false;
                                                                break;
                                                            } catch
                                                            {
                                                                Logger.Debug(StringResources.GetResourceString(53602));
                                                                System.Threading.Thread.Sleep(1000);
                                                            }
                                                        }

                                                        int response;
                                                        try {

                                                            // For a full-sheet view, the sheet is unprotected on
                                                            // the dispatcher and its tables are gathered into
                                                            // wholeBlobs. The tables are then synced against the
                                                            // pulled file whose name ends in the resource
                                                            // suffix.
                                                            if (obss.partialType == PartialType.FULL_SHEET) {
                                                                UnprotectSheetOnDispatcher(obss);

                                                                wholeBlobs = new Dictionary<string, Table>();
                                                                CollectFullSheetTables(obss, wholeBlobs);

                                                                string fileName = null;
                                                                // The last 13 characters of each name are compared,
                                                                // so a name shorter than 13 throws
                                                                // ArgumentOutOfRangeException into the catch below.
                                                                // If several names match, the last one wins. If none
                                                                // matches, SyncTables is skipped.
                                                                foreach (string s in pullResponse.optionalFileName) {
                                                                    if (s.Substring(s.Length - 13).Equals(StringResources.GetResourceString(29194))) {
                                                                        fileName = s;
                                                                    }
                                                                }

                                                                if (fileName != null) {
                                                                    SyncTables(obss, wholeBlobs, fileName);
                                                                }
                                                            }

                                                            // wholeBlobs stays null for views that are not
                                                            // full-sheet. The result code decides below whether
                                                            // the stored sequence number advances.
                                                            response = PullSheetData(obss, pullResponse, false, wholeBlobs, true, true);

                                                            if (obss.partialType == PartialType.FULL_SHEET) {
                                                                // After the data is written, the parked tables are
                                                                // put back and the sheet is protected again, in that
                                                                // order.
                                                                RestoreTables(obss, wholeBlobs, pullResponse, true);
                                                                ProtectSheetOnDispatcher(obss);
                                                            }
                                                        } catch (Exception e) {
                                                            // RestoreTables empties the map, so entries left mean tables still on holding sheets.
                                                            if (wholeBlobs != null && wholeBlobs.Count > 0) {
                                                                RestoreTables(obss, wholeBlobs, pullResponse, true);
                                                            }
                                                            // The failure icon is set and the exception is
                                                            // rethrown. It reaches the outer catch of
                                                            // ProcessResponseQueue and ends the drain.
                                                            SetIconState(obss, StringResources.GetResourceString(31305), false);
                                                            throw e;
                                                        } finally {
                                                            // Interactivity is restored with the same unlimited
                                                            // one-second retries. Because this is a finally
                                                            // block, it runs whether the pull succeeded or
                                                            // threw.
                                                            while (true) {
                                                                try {
                                                                    Core.application.Interactive = true;
                                                                    break;
                                                                } catch {
                                                                    Logger.Debug(StringResources.GetResourceString(53657));
                                                                    System.Threading.Thread.Sleep(1000);
                                                                }
                                                            }
                                                        }

                                                        // Only a result of 0 advances sequenceNumber. It
                                                        // takes the pull's own seqNum, not the message's,
                                                        // and then PULL and MERGE actions are queued in that
                                                        // order.
                                                        if (response== 0) {
                                                            obss.sequenceNumber = pullResponse.seqNum;
                                                            Core.AddAction(new Core.ActionBELLERO(BELLERO.Client.Common.BELLEROGetType.PULL, obss));
                                                            Core.AddAction(new Core.ActionBELLERO(BELLERO.Client.Common.BELLEROGetType.MERGE, obss));
                                                            // Every other object that has READ permission and is
                                                            // not VIEW_COEDIT gets a fresh empty delta list
                                                            // under its localId, replacing any existing one,
                                                            // with deltaCount set to 1. Objects that share the
                                                            // pulled object's id are skipped.
                                                            foreach (BELLEROObj view_refreshDeltaList in ssslist) {
                                                                if (obss.id == view_refreshDeltaList.id)
                                                                    continue;
                                                                if (view_refreshDeltaList.type == ObjType.VIEW_COEDIT)
                                                                    continue;
                                                                if (view_refreshDeltaList.getPermission() != ViewPermissionType.READ)
                                                                    continue;
                                                                // The lock on the dictionary keeps the
                                                                // remove-then-add pair together against other code
                                                                // that locks the same object.
                                                                lock (Core.memoryDelta) {
                                                                    if (Core.memoryDelta.ContainsKey(view_refreshDeltaList.localId)) {
                                                                        bool success = Core.memoryDelta.Remove(view_refreshDeltaList.localId);
                                                                    }
                                                                    Core.memoryDelta.Add(view_refreshDeltaList.localId, new List<FileBlob>());
                                                                    view_refreshDeltaList.deltaCount = 1;
                                                                }
                                                            }
                                                        }
                                                        else {
                                                            // A nonzero result leaves sequenceNumber unchanged
                                                            // and shows the same icon state as an exception
                                                            // during the pull.
                                                            SetIconState(obss, StringResources.GetResourceString(31305), false);
                                                        }
                                                        // After a pull attempt, whether it succeeded or
                                                        // failed, the icon and versioning stages below are
                                                        // skipped for this object.
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                
                                if (obss.isAutomatic || updateMessage.forceRefresh) {
                                    if (!obss.isVersioning) {
                                        // An automatic or forced, non-versioning object whose
                                        // stored seqNum equals the message's is already current.
                                        // Only an automatic one gets the up-to-date icon, and both
                                        // skip the stages below.
                                        if (obss.view_server == updateMessage.message.viewServer && obss.id == updateMessage.message.viewId && updateMessage.message.seqNum == obss.sequenceNumber) {
                                            if (obss.isAutomatic) {
                                                SetIconState(obss, StringResources.GetResourceString(49729), false);
                                            }
                                            continue;
                                        }
                                    }
                                }

                                
                                // For a manual object, or a manual backup co-edit matched by its
                                // sharing id and server, the message seqNum is compared with the
                                // stored one. Greater, smaller and equal each select their own
                                // icon state. For example, stored 5 with message 6 takes the first
                                // branch. Automatic objects get no icon here.
                                if ((!obss.isAutomatic && obss.view_server == updateMessage.message.viewServer && obss.id == updateMessage.message.viewId && updateMessage.message.seqNum > obss.sequenceNumber) 
                                      || (obss.type == ObjType.VIEW_COEDIT_BCK && !obss.isAutomatic && obss.coedit.sharing_viewserver == updateMessage.message.viewServer && obss.coedit.sharing_id== updateMessage.message.viewId && updateMessage.message.seqNum > obss.sequenceNumber)
                                   ) {
                                    SetIconState(obss, StringResources.GetResourceString(52900), false);
                                } else if ((!obss.isAutomatic && obss.view_server == updateMessage.message.viewServer && obss.id == updateMessage.message.viewId && updateMessage.message.seqNum < obss.sequenceNumber) 
                                             || (obss.type == ObjType.VIEW_COEDIT_BCK && !obss.isAutomatic && obss.coedit.sharing_viewserver == updateMessage.message.viewServer && obss.coedit.sharing_id == updateMessage.message.viewId && updateMessage.message.seqNum < obss.sequenceNumber)
                                    ) {
                                    SetIconState(obss, StringResources.GetResourceString(31305), false);
                                } else if ((!obss.isAutomatic && obss.view_server == updateMessage.message.viewServer && obss.id == updateMessage.message.viewId && updateMessage.message.seqNum == obss.sequenceNumber) 
                                             || (obss.type == ObjType.VIEW_COEDIT_BCK && !obss.isAutomatic && obss.coedit.sharing_viewserver == updateMessage.message.viewServer && obss.coedit.sharing_id == updateMessage.message.viewId && updateMessage.message.seqNum == obss.sequenceNumber)
                                   ) {
                                    SetIconState(obss, StringResources.GetResourceString(49729), false);
                                }
                                
                                // Versioning objects are never pulled above. When an automatic one
                                // matches, directly or through its co-edit sharing id and server,
                                // only the pane is flagged for refresh.
                                if (obss.isVersioning && obss.isAutomatic && obss.view_server == updateMessage.message.viewServer && obss.id == updateMessage.message.viewId) {
                                    Addin.ctpNeedsRefresh = true;
                                }
                                else if (obss.type == ObjType.VIEW_COEDIT_BCK && obss.isVersioning && obss.isAutomatic && obss.coedit.sharing_viewserver == updateMessage.message.viewServer && obss.coedit.sharing_id == updateMessage.message.viewId) {
                                    Addin.ctpNeedsRefresh = true;
                                }
                            }

                            // The background thread is woken once after all objects are processed,
                            // so it can run the actions queued above.
                            Core.TriggerBackgroundThreadActions();
                        }
                            break;
                    }
                }
            } catch (Exception e) {
                Logger.Error(StringResources.GetResourceString(18645), e);
            }
        }

        /// <summary>
        /// Without a message, the view's current id and server are sent to API.RequestViewObj. With
        /// a message, the new view object is built locally from its formId and formServer. Either
        /// result is then copied onto the view, which is saved and resubscribed.
        /// </summary>
        public static void UpdateViewObject(BELLEROObj view, ClientUpdateResponse updateMessage = null) {
            try {
                ViewObj vo = null;
                if (updateMessage == null) {
                    vo = API.RequestViewObj(new ViewObj(view.id, null, null, 0, view.view_server, BELLERO.Client.Common.Strings.GETVIEWS_LEAVECONTROL_ONMYVIEW_SUBSCMSG, BELLERO.Client.Common.Strings.GETVIEWS_LEAVECONTROL_ONMYVIEW_SUBSTITLE, false, BELLERO.Client.Common.ClientType.RPC, view.state, view.category));

                }
                else {
                    vo = new ViewObj(updateMessage.message.formId, null, null, 0, updateMessage.message.formServer, BELLERO.Client.Common.Strings.SSSOBJREFRAGMENT_FORMMSG, BELLERO.Client.Common.Strings.SSSOBJREFRAGMENT_FORMTILE, false, BELLERO.Client.Common.ClientType.RPC, view.state, view.category);
                }

                // A null result from RequestViewObj leaves the view unchanged and skips the save,
                // the subscription and the tree refresh.
                if (vo != null) {
                    view.view_server = vo.view_server;
                    view.id = vo.id;
                    // The type is forced to VIEW, so a former VIEW_PARTIAL is no longer matched by
                    // the refragment case.
                    view.type = ObjType.VIEW;


                    if (updateMessage != null) {
                        // The timestamp is read as milliseconds since the Unix epoch and rounded
                        // to whole seconds. For example, 90600 ms becomes 90.6, which rounds to 91
                        // seconds, and the result is converted to local time. The second
                        // ToLocalTime leaves an already local value unchanged.
                        long utcMilliseconds = Convert.ToInt64(updateMessage.message.timestamp);
                        DateTime utcEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        utcEpoch = utcEpoch.AddSeconds(Math.Round((Convert.ToDouble(utcMilliseconds) / 1000.0))).ToLocalTime();

                        view.lastRefresh = utcEpoch.ToLocalTime();
                    }

                    view.Save(true, true);

                    // The subscribe request is serialized from the id, server and type just
                    // written to the view, so it targets the rebound view.
                    String SubscribeRequest = JsonConvert.SerializeObject(new ClientSubscribeRequest(BELLEROGetType.SUBSCRIBE, view.id, view.view_server, view.type));
                    Core.AddAction(new Core.ActionBELLERO(BELLERO.Client.Common.BELLEROGetType.SUBSCRIBE, SubscribeRequest));
                    Core.TriggerBackgroundThreadActions();

                    // On the is2007 path, the sync tree is repopulated. This runs directly when
                    // already on the dispatcher thread and otherwise is dispatched to it, because
                    // WinForms controls must be touched on their own thread.
                    if (Core.is2007) {
                        if (Addin.myUserControl != null) {
                            if (Thread.CurrentThread == Core.dispatcher.Thread) {
                                Addin.myUserControl.populateSyncTreeView(true);
                            } else {
                                Core.Dispatch(populateSyncTreeViewHandler, true);
                            }
                        }


                    }
                }
            } catch (Exception e) {
                // The error is logged and rethrown. From the refragment case it reaches the outer
                // catch of ProcessResponseQueue and ends the drain.
                Logger.Error(StringResources.GetResourceString(53728) + e.Message, e);
                throw e;
            }
        }
        /// <summary>
        /// This builds a message for the user, deletes the object, and throws LanlerioException
        /// only on the dispatcher thread when throwEx is set. Anywhere else the message is dropped,
        /// and other exceptions are logged and swallowed.
        /// </summary>
        public static void HandleDeletedView(BELLEROObj view, bool throwEx) {
            Logger.Info(StringResources.GetResourceString(53779) + throwEx);
            try {
                string errMessage = null;
                // The workbook is taken from the worksheet's Parent only to put its name into the
                // message.
                NetOffice.ExcelApi.Workbook wb = (NetOffice.ExcelApi.Workbook) view.ws.Parent;
                // The shorter message is chosen only for a view that is not full-sheet and whose
                // remoteRows is not -1. Every other view gets the full-sheet text.
                if (view.remoteRows != -1) {
                    if (view.partialType != PartialType.FULL_SHEET) {
                        errMessage = BELLERO.Client.Common.Strings.HANDLEDELETED_VIEW;
                    }
                }

                if (errMessage == null) {
                    errMessage = BELLERO.Client.Common.Strings.HANDLEDELETED_VIEW_FULL;
                }

                // Three placeholders are replaced with the view description, the workbook name and
                // the sheet name. Any placeholder missing from the chosen text is left as it is.
                errMessage = errMessage.Replace(StringResources.GetResourceString(53812), view.description);
                errMessage = errMessage.Replace(StringResources.GetResourceString(21591), wb.Name);
                errMessage = errMessage.Replace(StringResources.GetResourceString(53839), view.ws.Name);

                if (view.partialType != PartialType.FULL_SHEET) {
                    if (view.remoteRows != -1) {
                        if (view.remoteCols != -1) {
                            // The range starts at firstRow and firstCol and spans remoteRows by
                            // remoteCols cells. For example, firstRow 3, firstCol 2, 4 rows and 5
                            // columns give rows 3 to 6 and columns B to F, written as an absolute
                            // A1 address such as $B$3:$F$6.
                            NetOffice.ExcelApi.Range troublemakerRange = view.ws.get_Range(view.ws.Cells[view.firstRow, view.firstCol], view.ws.Cells[view.firstRow + view.remoteRows - 1, view.firstCol + view.remoteCols - 1]);
                            string troublemakerCellIndex = troublemakerRange.get_Address(true, true, NetOffice.ExcelApi.Enums.XlReferenceStyle.xlA1);

                            errMessage = errMessage.Replace(StringResources.GetResourceString(53858), troublemakerCellIndex);

                            // The range is released only after its address has been read into the
                            // message.
                            if (troublemakerRange != null) { troublemakerRange.Dispose(); }
                        }
                    }
                }

                // Deletion here is done under BELLEROObjListLocker.
                lock (BELLEROObj.BELLEROObjListLocker) {
                    bool success = BELLEROObj.DeleteBELLEROObjListInternal(view);
                }



                if (Core.is2007) {
                    if (Addin.myUserControl != null) {
                        // The tree is cleared on the is2007 path regardless of which thread is
                        // running.
                        Addin.myUserControl.cleanSyncTreeView();
                    }
                }

                // The exception is thrown after the object has already been deleted, so a caller
                // that catches it finds the view gone.
                if (Thread.CurrentThread == Core.dispatcher.Thread) {
                    if (throwEx) { 
                        Logger.Error(StringResources.GetResourceString(53877));
                        throw new LanlerioException(errMessage);
                    }
                }
            } catch (Exception ex) {
                // Only LanlerioException is rethrown, so the caller can show its message.
                if (ex is LanlerioException) {
                    Logger.Error(StringResources.GetResourceString(53930), ex);
                    throw ex;
                }
                // Any other exception after deletion has begun can leave the object deleted while
                // the message is lost.
                Logger.Error(StringResources.GetResourceString(53981), ex);
            }
            // This closing log line is reached only when no exception was rethrown.
            Logger.Info(StringResources.GetResourceString(54024));
        }
    }
}
