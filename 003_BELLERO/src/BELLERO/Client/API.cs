using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BELLERO.Client.Common;
using Newtonsoft.Json;
using SheetExport;

namespace BELLERO.Client
{
    /// <summary>
    /// Server facade of the add-in. The add-in makes no HTTP calls itself: every member sends one
    /// request over PipeBridge to the tray program, which calls the server and answers with one
    /// line. An answer that is an Error.ErrorMessage is turned into the matching exception.
    /// Files that travel with a push are written to the temporary folder and passed by path;
    /// the tray program reads and removes them.
    /// </summary>
    public static class API
    {
        /// <summary>
        /// File names of the two parts of a view, as the view server names them in a pull.
        /// </summary>
        public const string TEMPLATE_FILE = "Template";
        public const string DATA_FILE = "Data";
        public const string DETAILS_FILE = "Details";

        private static readonly string ERROR_PREFIX = "{\"" + nameof(Error.ErrorMessage.BELLERO_ERROR) + "\"";

        /// <summary>
        /// Sends one request and returns the answer text. A refused or failed request (an
        /// ErrorMessage, or the empty line PipeBridge returns after a pipe failure) throws.
        /// </summary>
        private static string Send(BELLEROGetType type, string body)
        {
            string response = PipeBridge.SendRequest(type, body);
            if (response == null || response.Length == 0)
            {
                throw new LanlerioException(Strings.SENDING_REQUEST_ERROR);
            }
            if (response.StartsWith(ERROR_PREFIX))
            {
                Error.DeserializeException(response);
            }
            return response;
        }

        private static T Send<T>(BELLEROGetType type, object request)
        {
            return JsonConvert.DeserializeObject<T>(Send(type, JsonConvert.SerializeObject(request)));
        }

        #region Features

        public static void GetGlobalFeatures()
        {
            Config.SetGlobalFeature(JsonConvert.DeserializeObject<List<Feature>>(Send(BELLEROGetType.GLOBAL_FEATURES, "")));
        }

        public static void GetUserFeatures()
        {
            Config.SetUserFeature(JsonConvert.DeserializeObject<List<Feature>>(Send(BELLEROGetType.USER_FEATURES, "")));
        }

        #endregion

        #region Views

        /// <summary>
        /// Reads a view from the server by its id alone, as given in a share link.
        /// </summary>
        public static ViewObj GetViewObj(string id)
        {
            return RequestViewObj(new ViewObj(id, null, null, 0, null, null, null, false, ClientType.CLIENT_EXCEL, ViewState.ACTIVE, ViewCategory.File));
        }

        public static ViewObj RequestViewObj(ViewObj view)
        {
            return Send<ViewObj>(BELLEROGetType.GET_VIEW, view);
        }

        /// <summary>
        /// One page of the objects shared with the user, each turned into a BELLEROObj with a
        /// new local id.
        /// </summary>
        public static ObjectListResponse GetObjectList(BrowseRequest request)
        {
            BrowseResponse response = Send<BrowseResponse>(BELLEROGetType.VIEW_LIST, request);
            ObjectListResponse list = new ObjectListResponse(response.totalViews);
            if (response.views != null)
            {
                foreach (ViewObj v in response.views)
                {
                    list.belleroObjList.Add(new BELLEROObj(v));
                }
            }
            return list;
        }

        /// <summary>
        /// Last server event of each view in the list, as the task pane compares it with the
        /// object's last refresh.
        /// </summary>
        public static LinkedList<History> GetHistory(LinkedList<History> views)
        {
            return new LinkedList<History>(Send<List<History>>(BELLEROGetType.OBJECTLIST_UPDATE, views));
        }

        public static void publishView(AvailableView view)
        {
            Send(BELLEROGetType.PUBLISH_VIEW, JsonConvert.SerializeObject(view));
        }

        #endregion

        #region Pull and push

        /// <summary>
        /// Downloads the object's files. storeData asks for the template too, not only the data;
        /// traceChanges asks only for what changed since the object's sequence number, otherwise
        /// the whole view is sent; withDetails adds the details file of an original or co-edit.
        /// </summary>
        public static PullResponse pull(BELLEROObj obj, bool storeData, bool traceChanges, bool withDetails = false)
        {
            List<string> files = new List<string>();
            if (storeData)
            {
                files.Add(TEMPLATE_FILE);
            }
            files.Add(DATA_FILE);
            if (withDetails)
            {
                files.Add(DETAILS_FILE);
            }
            PullRequest request = new PullRequest(obj.id, obj.view_server, files, traceChanges ? obj.sequenceNumber : 0, obj.type);
            return Send<PullResponse>(BELLEROGetType.PULL, request);
        }

        /// <summary>
        /// Versions of the object kept by the tray program. withTemplate asks for the template
        /// of each version as well as its data. null when the tray program cannot answer, as the
        /// task pane expects.
        /// </summary>
        public static ClientPullListResponse pullList(BELLEROObj obj, bool withTemplate)
        {
            List<string> files = new List<string>();
            if (withTemplate)
            {
                files.Add(TEMPLATE_FILE);
            }
            files.Add(DATA_FILE);
            PullRequest request = new PullRequest(obj.id, obj.view_server, files, obj.sequenceNumber, obj.type);
            string response = PipeBridge.SendRequest(BELLEROGetType.PULL_LIST, JsonConvert.SerializeObject(request));
            if (response == null || response.Length == 0 || response.StartsWith(ERROR_PREFIX))
            {
                Logger.Error("pullList " + obj.id + ": " + response);
                return null;
            }
            return ClientPullListResponse.Deserialize(response);
        }

        /// <summary>
        /// Creates the view on the server: the workbook copy is the template and the cell grid
        /// the data (a chart has none). The object's id and server are not changed here; callers
        /// take them from the answer.
        /// </summary>
        public static PushResponse push(BELLEROObj obj, byte[] content, ResponsePutData putData)
        {
            List<FileDescpript> optional = new List<FileDescpript>();
            optional.Add(WriteFile(TEMPLATE_FILE, Convert.ToBase64String(content), 0, FileType.OPTIONAL));
            List<FileDescpript> files = new List<FileDescpript>();
            if (putData.buffer != null)
            {
                files.Add(WriteFile(DATA_FILE, Convert.ToBase64String(putData.buffer), 0, FileType.FULL));
            }

            PushRequest request = new PushRequest(obj.id, obj.view_server, optional, files, Configurator.config.id,
                GetPermissions(obj), obj.description, true, JsonConvert.SerializeObject(GetMetadata(obj)), ClientType.EXCEL, obj.state);
            request.encrypted = obj.encrypted;
            return Send<PushResponse>(BELLEROGetType.PUSH, request);
        }

        /// <summary>
        /// Sends a new version of an existing view: the given blobs (full data or deltas) and,
        /// when formulas is set, the workbook copy as template. allowVersioning keeps the
        /// object's sequence number, so the server stores the push as a new version even when
        /// someone else pushed in between; otherwise the next number is asked for.
        /// </summary>
        public static PushResponse pushUpdate(BELLEROObj obj, List<FileBlob> blobs, string formulas, ResponsePutData putData, bool allowVersioning)
        {
            long seqNum = allowVersioning ? obj.sequenceNumber : obj.sequenceNumber + 1;
            List<FileDescpript> optional = null;
            if (formulas != null)
            {
                optional = new List<FileDescpript>();
                optional.Add(WriteFile(TEMPLATE_FILE, formulas, seqNum, FileType.OPTIONAL));
            }
            List<FileDescpript> files = new List<FileDescpript>();
            foreach (FileBlob blob in blobs)
            {
                if (blob != null)
                {
                    files.Add(WriteFile(blob.filename ?? DATA_FILE, blob.data, seqNum, blob.type));
                }
            }

            PushRequest request = new PushRequest(obj.id, obj.view_server, optional, files, Configurator.config.id,
                GetPermissions(obj), obj.description, true, JsonConvert.SerializeObject(GetMetadata(obj)), ClientType.EXCEL, obj.state);
            request.encrypted = obj.encrypted;
            if (obj.coedit != null)
            {
                request.viewSharing = GetViewSharing(obj);
            }
            return Send<PushResponse>(BELLEROGetType.UPDATE, request);
        }

        private static FileDescpript WriteFile(string name, string content, long seqNum, FileType type)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "." + name);
            File.WriteAllText(path, content ?? "");
            return new FileDescpript(path, name, seqNum, type);
        }

        private static List<UserPermissionWs> GetPermissions(BELLEROObj obj)
        {
            List<UserPermissionWs> permissions = new List<UserPermissionWs>();
            if (obj.usersPermissionObj != null)
            {
                foreach (UserPermissionObj p in obj.usersPermissionObj)
                {
                    permissions.Add(p.userPermission);
                }
            }
            return permissions;
        }

        private static Metadata GetMetadata(BELLEROObj obj)
        {
            return new Metadata(obj.is_table, obj.has_headers, obj.rows, obj.cols, obj.type, obj.is_form, obj.unlockedRow, obj.unlockedColumn, obj.unlockedRows, obj.unlockedCols,
                obj.coedit == null ? null : obj.coedit.sharing_id, obj.coedit == null ? null : obj.coedit.sharing_viewserver, obj.exportFormula);
        }

        #endregion

        #region Events

        /// <summary>
        /// Event calls tell the server what happened to a view, so the other users are notified.
        /// Each answers with the server time of the event.
        /// </summary>
        public static string eventCreation(BELLEROObj obj, ViewSharing sharing)
        {
            if (sharing != null)
            {
                return Send(BELLEROGetType.EVENT_CREATION, JsonConvert.SerializeObject(sharing));
            }
            return Send(BELLEROGetType.EVENT_CREATION, ViewBody(obj));
        }

        public static string eventImport(BELLEROObj obj)
        {
            return Send(BELLEROGetType.EVENT_IMPORT, ViewBody(obj));
        }

        public static string eventUpdate(BELLEROObj obj)
        {
            return Send(BELLEROGetType.EVENT_UPDATE, ViewBody(obj));
        }

        public static string eventRefresh(BELLEROObj obj)
        {
            return Send(BELLEROGetType.EVENT_REFRESH, ViewBody(obj));
        }

        public static string eventUnlink(BELLEROObj obj)
        {
            return Send(BELLEROGetType.EVENT_UNLINK, ViewBody(obj));
        }

        /// <summary>
        /// A filled-out form was sent back as a new view: the form view (formId, formServer)
        /// and the new view are sent as a pair.
        /// </summary>
        public static string eventForm(BELLEROObj obj, string formId, string formServer)
        {
            return Send(BELLEROGetType.EVENT_FORM, JsonConvert.SerializeObject(new ViewSharing(formId, formServer, Configurator.config.id, obj.id, obj.view_server)));
        }

        private static string ViewBody(BELLEROObj obj)
        {
            return JsonConvert.SerializeObject(new View(obj.id, obj.view_server, GetMetadata(obj)));
        }

        #endregion

        #region Co-edit

        public static ViewSharing GetViewSharing(BELLEROObj obj)
        {
            return new ViewSharing(obj.coedit.sharing_id, obj.coedit.sharing_viewserver, Configurator.config.id, obj.id, obj.view_server);
        }

        public static Sharing GetSharing(BELLEROObj obj)
        {
            return Send<Sharing>(BELLEROGetType.GET_COEDIT, GetViewSharing(obj));
        }

        /// <summary>
        /// Asks for the editing lock of a sharing. Returns true when this user holds it
        /// afterwards; otherwise message tells who holds it. obj, when given, is marked locked.
        /// </summary>
        public static bool lockSharing(ViewSharing sharing, BELLEROObj obj, out string message)
        {
            Sharing result = Send<Sharing>(BELLEROGetType.LOCK_COEDIT, sharing);
            bool locked = result != null && result.locker_id == sharing.user_id;
            message = locked ? null : Strings.ERROR_LOCK_COEDIT;
            if (obj != null)
            {
                obj.locked = locked;
            }
            return locked;
        }

        public static void unlockSharing(ViewSharing sharing)
        {
            Send(BELLEROGetType.UNLOCK_COEDIT, JsonConvert.SerializeObject(sharing));
        }

        /// <summary>
        /// Reads the views of the object's sharing and keeps the list in obj.coedit, so every
        /// participant's view is known when the lock is taken.
        /// </summary>
        public static void RefreshCoeditViews(BELLEROObj obj)
        {
            SharingObj sharing = Send<SharingObj>(BELLEROGetType.GET_COEDIT_OBJ, GetViewSharing(obj));
            List<LockSharingView> views = new List<LockSharingView>();
            if (sharing.sharingViewsObj != null)
            {
                foreach (ViewSharingObj v in sharing.sharingViewsObj)
                {
                    views.Add(new LockSharingView(v.viewSharing.view_id, v.viewSharing.view_server, v.user.id, v.user.mail));
                }
            }
            obj.coedit = new LockSharing(sharing.sharing_id, sharing.sharing_view_server, views);
        }

        #endregion

        #region Browser and logging

        private static string WebSite()
        {
            return (Configurator.config.httpProtocol ? Constants.HTTPS : Constants.HTTP) + Configurator.defaultServerAddress;
        }

        /// <summary>
        /// Opens the web console in the browser, on its address book page when addressBook is
        /// set.
        /// </summary>
        public static void AutoLogin(bool addressBook)
        {
            Process.Start(WebSite() + (addressBook ? "/#!/addressbook" : "/#!/"));
        }

        /// <summary>
        /// Opens a published view in the browser, at the detail page that share links use.
        /// </summary>
        public static void AutoLoginTSpace(string view_server, string id)
        {
            Process.Start(WebSite() + "/#!/detailsView/" + id);
        }

        /// <summary>
        /// Usage record of an import. The tray program offers no remote log, so the record goes
        /// to the add-in log with its code, view and place.
        /// </summary>
        public static void RemoteLoggerAPI(CommonUtil.ServerCodeLog code, string viewId, string text)
        {
            Logger.Info("[" + (int)code + " " + code + "] view " + viewId + ": " + text);
        }

        #endregion
    }

    /// <summary>
    /// One page of objects from GetObjectList and the total the server counts.
    /// </summary>
    public class ObjectListResponse
    {
        public int totalViews;
        public List<BELLEROObj> belleroObjList = new List<BELLEROObj>();

        public ObjectListResponse(int totalViews)
        {
            this.totalViews = totalViews;
        }
    }
}
