/*
 * A static gateway that sends JSON requests to an orchestrator service, view servers and a stock
 * data service through the Net helpers, and returns the server's string or a typed response. Most
 * methods are one call and return the body unchanged; the event methods return instead the
 * timestamp that Net.doPostUTF8 writes into its ref argument. pull, push and pushUpdate build
 * their requests, decide on encryption from the recipients' public keys, and clean up local files
 * afterwards. Subscribe and Unsubscribe keep a use count per "id;view_server" key in
 * Sbc.subscriptionList, and hand notifications to waiting threads through locked queues.
 * ConfigureClient builds a candidate Config and validates it through ValidateCredentials, which
 * swaps the shared Configurator.config and Net.orchestrator, so those two globals change as a side
 * effect of logging in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using log4net;
using Newtonsoft.Json;
using BELLERO.Client.Common;
using static BELLERO.Client.Common.Error;

namespace BELLERO.Notify
{
    class API
    {       
        
        /// <summary>
        /// Single logger shared by every static method; most catch blocks log here and then
        /// rethrow.
        /// </summary>
        static private ILog log = Logger.getLogger();
       
        /// <summary>
        /// Downloads the data of one view from the view server that the view names, starting at
        /// sequenceNumber, and returns the parsed PullResponse. It throws on any transport failure
        /// and on any status code other than 200.
        /// </summary>
        public static PullResponse pull(View view, long sequenceNumber, bool getTemplate = false)
        {
            String serverResponseFile = null;
            try
            {
                
                // The requested data types depend on getTemplate: true sends ["Template","Data"]
                // and false sends only ["Data"].
                List<String> datatype = new List<string>();
                if (getTemplate)
                {
                    datatype.Add("Template");
                }
                datatype.Add("Data");
                                
                string json = JsonConvert.SerializeObject(new PullRequest(view.id, view.view_server, datatype, sequenceNumber, ObjType.Notebook));
                // The client is chosen from the view's own server URI, not the default
                // Net.viewServer that push uses.
                HttpClient httpClient = Net.getViewServerFromUri(view.view_server);
                long new_ts = 0;
                // new_ts is filled by the call but not used afterwards in this method.
                String jsonStringResponse = Net.doPostUTF8(httpClient, "/pull", true, json, ref new_ts);
                // The body is written to a temp file and then read back through a JsonTextReader,
                // so deserialization streams from disk rather than parsing the in-memory string.
                // The finally block deletes the file.
                serverResponseFile = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllText(serverResponseFile, jsonStringResponse);
                // Forces a full collection and waits for finalizers before reading the file. The
                // same pair runs again in finally, so each call pays for two collections.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                PullResponse response = null;
                using (StreamReader sr = new StreamReader(serverResponseFile))
                {
                    using (JsonReader reader = new JsonTextReader(sr))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        // A body that is the JSON literal null yields a null response, and the
                        // status check below then throws a NullReferenceException. The catch logs
                        // and rethrows it.
                        response = serializer.Deserialize<PullResponse>(reader);
                    }
                }

                // Any status other than 200 becomes an exception carrying the code and message.
                // Because the outer catch logs again, such failures appear twice in the log.
                if (response.statusCode != 200)
                {
                    log.Error("API.pull failed, server status code: " + response.statusCode + ", error message: " + response.message);
                    throw new Exception("API.pull failed, server status code: " + response.statusCode + ", error message: " + response.message);
                }

                return response;

            }
            catch (Exception ex)
            {
                log.Error("API.pull", ex);
                throw ex;
            }
            finally
            {
                // Runs on both success and failure. serverResponseFile is still null only when the
                // failure came before the temp file was created. A failed delete is logged and
                // swallowed, so it never replaces the method's result or exception.
                if (serverResponseFile != null && File.Exists(serverResponseFile))
                {
                    try
                    {
                        File.Delete(serverResponseFile);
                    }
                    catch (Exception ex)
                    {
                        log.Error("API.pull failed to delete temp file " + serverResponseFile, ex);
                    }
                }
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

       
        /// <summary>
        /// Pushes a new view to the view server, encrypted for the recipients when all of them have a public key.
        /// </summary>
        public static PushResponse push(PushRequest pushRequest)
        {
            // The encryption decision comes before the push. A non-zero state, or any recipient
            // whose returned key is null or empty, sends the request unencrypted. pushResponse
            // comes back to the caller for every status except 408.
            PushResponse pushResponse = null;
            try
            {
                long new_ts = 0;

                bool encryptEnabled = true;


                Util.PublicKeysResponse publicKeys = null;
                // Any state other than zero skips the key lookup entirely, so publicKeys stays
                // null and encryptEnabled becomes false.
                if (pushRequest.state != 0)
                {
                    encryptEnabled = false;
                }
                else
                {
                    List<string> request = new List<string>();
                    foreach (UserPermissionWs userpermissionws in pushRequest.usersPermission)
                    {
                        // Recipient addresses are lowercased before being sent as a JSON string
                        // array to /publicKeys on the orchestrator.
                        request.Add(userpermissionws.mail.ToLower());
                    }
                    string json1 = JsonConvert.SerializeObject(request);
                    publicKeys = JsonConvert.DeserializeObject<Util.PublicKeysResponse>(Net.doPostUTF8(Net.orchestrator, "/publicKeys", true, json1, ref new_ts));
                    if (publicKeys != null)
                    {
                        // A single missing or empty key among the returned entries is enough to
                        // send the whole push unencrypted. The break stops at the first such
                        // entry.
                        foreach (Util.PublicKey pKey in publicKeys.publicKeys)
                        {
                            if (pKey.key == null || pKey.key.Equals(""))
                            {
                                encryptEnabled = false;
                                break;
                            }
                        }
                    }
                }

                // ServerPushRequest receives the final flag and the key response, so both must be
                // settled before this line.
                string json = JsonConvert.SerializeObject(new ServerPushRequest(pushRequest, encryptEnabled, publicKeys));

                // The push goes to the default Net.viewServer client, whereas pushUpdate posts to
                // the server named in the request.
                pushResponse = JsonConvert.DeserializeObject<PushResponse>(Net.doPostUTF8(Net.viewServer, "/push", true, json, ref new_ts));

                // The local file is removed before the status is checked, so it is removed
                // whatever status the server returns.
                FileUtil.removeFile(pushRequest);

                // The hostname and the encryption flag are stamped onto the response so the caller
                // knows where the view went and whether it was encrypted.
                pushResponse.viewServer = Net.viewServerHostname;
                pushResponse.isEncrypt = encryptEnabled;

                if (pushResponse.statusCode != 200)
                {
                    // Only 408 raises an exception, using the message inside
                    // authorizationResponse. Other non-200 codes are returned to the caller with
                    // statusCode set.
                    if (pushResponse.statusCode == 408)
                    {
                        log.Error("Timeout error");
                        throw new LanlerioException(pushResponse.authorizationResponse.message);
                    }
                }

                return pushResponse;

            }
            catch (Exception ex)
            {
                log.Error("API.push: " + ex);
                throw ex;
            }

        }

        /// <summary>
        /// Push update of view
        /// </summary>
        public static string pushUpdate(PushRequest pushRequest)
        {
            // Sends an update of an existing view and returns the view server's response
            // re-serialized, with recipientsMail and isEncrypt added. The conflict case (403 with
            // a newer sequence number on the server) is handled here rather than being thrown.
            string responseString = null;
            try
            {
                long new_ts = 0;
                // Unlike push, the key request is a serialized View built only from the update's
                // id and server, not a list of recipient addresses.
                string requestjson = JsonConvert.SerializeObject(new View(pushRequest.id, null, null, 0, pushRequest.viewServer, "", ""));
                Util.PublicKeysResponse publicKeys = JsonConvert.DeserializeObject<Util.PublicKeysResponse>(Net.doPostUTF8(Net.orchestrator, "/publicKeys", true, requestjson, ref new_ts));
                bool encryptEnabled = true;
                // Open and Lock states always send unencrypted. Otherwise encryption needs a
                // non-null response with a non-null key list in which every key is present. Here a
                // null response disables encryption, whereas in push a null response leaves it
                // enabled.
                if(pushRequest.state == ViewState.Open || pushRequest.state == ViewState.Lock)
                {
                    encryptEnabled = false;
                }
                else
                {                       
                    if (publicKeys != null && publicKeys.publicKeys != null)
                    {                     
                        foreach (Util.PublicKey pKey in publicKeys.publicKeys)
                        {
                            if (pKey.key == null || pKey.key.Equals(""))
                            {
                                encryptEnabled = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        encryptEnabled = false;
                    }
                }

                ServerPushRequest serverPushRequest = new ServerPushRequest(pushRequest, encryptEnabled, publicKeys);

                string json = JsonConvert.SerializeObject(serverPushRequest);

                // Posts to /update/{id} on the view server named by pushRequest.viewServer,
                // resolved through getViewServerFromUri.
                responseString = Net.doPostUTF8(Net.getViewServerFromUri(pushRequest.viewServer), "/update/" + pushRequest.id, true, json, ref new_ts);

                // As in push, the local file is removed before the response status is examined.
                FileUtil.removeFile(pushRequest);

                //inject public keys
                List<string> recipientsMail = new List<string>();
                // recipientsMail holds the lowercased addresses from the key response. It stays
                // empty when no keys came back, or when the request was sent unencrypted because
                // of an Open or Lock state.
                if (publicKeys != null && publicKeys.publicKeys != null)
                {
                    foreach (Util.PublicKey pKey in publicKeys.publicKeys)
                    {
                        recipientsMail.Add(pKey.userMail.ToLower());
                    }
                }
                
                // The raw body is parsed here only to inspect it and to add fields. A non-200
                // status is never thrown; it reaches the caller inside the returned string.
                PushResponse response = JsonConvert.DeserializeObject<PushResponse>(responseString);
                if (response.statusCode != 200)
                {
                    // The inner try keeps failures in conflict handling from aborting the update.
                    // They are logged and the response is still returned.
                    try
                    {
                        if (response.statusCode == 403)
                        {
                            //Check if its sended by another client
                            if (response.nextSeqNumAvailable > serverPushRequest.fileList[serverPushRequest.fileList.Count - 1].sequenceNumber)
                            {
                                // Only the view id, server and ClientType.Notify carry meaning in
                                // this message; the other text fields are empty and the timestamp
                                // is 0.
                                Message message = new Message(NotificationType.View, "", "", "", "", 0, pushRequest.id, pushRequest.viewServer, ClientType.Notify, "", "", "", "", false);
                                if (!FileUtil.refreshView(new View(message.viewId, null, null, 0, message.viewServer, null, ""), 0, false, ""))
                                {
                                    log.Error("Error refreshing view");
                                }
                                // The queued Update message lets local clients pick up the version
                                // that was refreshed from the server.
                                IPCommunication.AddNotificationMessage(BELLEROResponseType.Update, message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("ERROR UNPACKING OLDER VERSION", ex);
                    }
                }

                response.recipientsMail = recipientsMail;
                response.isEncrypt = encryptEnabled;
                responseString = JsonConvert.SerializeObject(response);

            }
            catch (Exception ex)
            {
                log.Error("API.push: " + ex, ex);
                // The project's exception with the message "Incorrect key" is replaced by one
                // carrying BAD_ENCRYPTION_KEY_ERROR. Every other exception is rethrown unchanged.
                if (ex is LanlerioException)
                {
                    //BAD_ENCRYPTION_KEY_ERROR
                    if (ex.Message.Equals("Incorrect key"))
                    {
                        throw new LanlerioException("BAD_ENCRYPTION_KEY_ERROR");
                    }
                }
                throw ex;
            }

            return responseString;

        }
        

        /**
        * <summary>Gets views filtered by name if not empty.</summary>
        * <param name="Body">JSON Object with filter = name of the view to filter.</param>
        * <returns>List of name views.</returns>
        **/
        internal static string GetPublishedList(string body)
        {
            // The filter text is concatenated directly after "filter=". The call is authenticated
            // only when Configurator.isAuthenticated() reports a logged-in client.
            return Net.doGetUTF8(Net.orchestrator, "/market/objs?filter=" + body, Configurator.isAuthenticated(), null);
        }

        /// <summary>
        /// The paging variant posts the JSON body instead of using a query string, and uses the
        /// same authentication rule as GetPublishedList.
        /// </summary>
        internal static string GetPublishedListPaging(string jsonRequest)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/market/objs", Configurator.isAuthenticated(), jsonRequest, ref new_ts);
        }

        public static string GetObjectList()
        {
            return Net.doGetUTF8(Net.orchestrator, "/objects", true, null);
        }

        public static string GetObjectListPaging(string jsonRequest)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/objects", true, jsonRequest, ref new_ts);
        }

        internal static string GetBELLEROObjectUpdates(string jsonRequest)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/event/notify", true, jsonRequest, ref new_ts);
        }

        /// <summary>
        /// Each event method discards the response body and returns the timestamp that doPostUTF8
        /// wrote into new_ts, as a decimal string. If the call never sets it, the result is "0".
        /// </summary>
        internal static string eventCreation(string json)
        {
            long new_ts = 0;
            string returnObj = Net.doPostUTF8(Net.orchestrator, "/event/creation", true, json, ref new_ts);
            return new_ts.ToString();
        }
        internal static string eventImport(string json)
        {
            long new_ts = 0;
            Net.doPostUTF8(Net.orchestrator, "/event/import", true, json, ref new_ts);
            return new_ts.ToString();
        }
        internal static string eventRefresh(string json)
        {
            long new_ts = 0;
            string returnObj = Net.doPostUTF8(Net.orchestrator, "/event/refresh", true, json, ref new_ts);
            return new_ts.ToString();
        }
        internal static string eventUpdate(string json)
        {
            long new_ts = 0;
            Net.doPostUTF8(Net.orchestrator, "/event/update", true, json, ref new_ts);
            return new_ts.ToString();
        }
        internal static string eventForm(string json)
        {
            long new_ts = 0;
            string returnObj = Net.doPostUTF8(Net.orchestrator, "/event/form", true, json, ref new_ts);
            return new_ts.ToString();
        }
        internal static string eventUnlink(string json)
        {
            long new_ts = 0;
            string returnObj = Net.doPostUTF8(Net.orchestrator, "/event/unlink", true, json, ref new_ts);
            return new_ts.ToString();
        }


        internal static string getSharingObj(string json)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/object/getsharing", true, json, ref new_ts);
        }

        internal static string getSharing(string json)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/object/share", true, json, ref new_ts);
        }

        internal static string lockSharing(string json)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/object/lock", true, json, ref new_ts);
        }


        internal static string unlockSharing(string json)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/object/unlock", true, json, ref new_ts);
        }
        /// <summary>
        /// With throwException false, a failure is not logged and is returned as a serialized
        /// ErrorMessage, so callers must tell success from error by the content of the string.
        /// </summary>
        internal static string getUserFeatures(bool throwException = true)
        {
            try
            {
                return Net.doGetUTF8(Net.orchestrator, "/object/user/features", true, null);
            }
            catch (Exception ex)
            {
                if (throwException)
                {
                    log.Error("GET USER FEATURES FAILED", ex);
                    throw ex;
                }
                else
                {
                    return JsonConvert.SerializeObject(new ErrorMessage(ex.Message));
                }
            }
        }
        
        /// <summary>
        /// Goes to the orchestrator's offline stock endpoint with authentication, unlike
        /// GetCustomStockView, which goes to a separate service without it.
        /// </summary>
        internal static string GetStockView(string jsonRequest)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/offline/stock/view/coordinates", true, jsonRequest, ref new_ts);
        }
        internal static string GetCustomStockView(string jsonRequest)
        {
            long new_ts = 0;

            // Each call builds a new HttpClient aimed at Net.offlineDataStockAPI, with a timeout
            // of 300000 ms (five minutes) and no authentication.
            string responseString = Net.doPostUTF8(new HttpClient(new HttpClientHandler())
            { BaseAddress = new Uri(Net.offlineDataStockAPI), Timeout = TimeSpan.FromMilliseconds(300000) }, "/stockview/coordinates", false, jsonRequest, ref new_ts);

            return responseString;
        }
        internal static string getTickers()
        {
           try
            {
                // Uses the same per-call client and five-minute timeout as GetCustomStockView.
                string responseString = Net.doGetUTF8(new HttpClient(new HttpClientHandler())
                { BaseAddress = new Uri(Net.offlineDataStockAPI), Timeout = TimeSpan.FromMilliseconds(300000) }, "/stock/tickers", false, null);
                return responseString;
            }
            catch (Exception ex)
            {
                log.Error("GET USER FEATURES FAILED", ex);
                throw ex;
            }

        }

        internal static string MarketSubscribe(string jsonRequest)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/market/subscribe", true, jsonRequest, ref new_ts);
        }
        internal static string MarketUnsubscribe(string jsonRequest)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/market/unsubscribe", true, jsonRequest, ref new_ts);
        }

        internal static string CreateMarketView(string jsonRequest)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/market/view/create", true, jsonRequest, ref new_ts);
        }
        internal static string publishView(string body)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/market/publish", true, body, ref new_ts);
        }

       

        /// <summary>
        /// Decrements the use count for the "id;view_server" key, for example "42;srv" for id 42 on
        /// server srv, and removes the key when the count reaches zero. An unknown key returns
        /// "VIEW NOT SUBSCRIBED" and changes nothing.
        /// </summary>
        internal static string Unsubscribe(ClientUnsubscribeRequest clientUnsubscribeRequest)
        {
            int uses;
            if (Sbc.subscriptionList.TryGetValue(clientUnsubscribeRequest.id + ";" + clientUnsubscribeRequest.view_server, out uses))
            {
                Sbc.subscriptionList[clientUnsubscribeRequest.id + ";" + clientUnsubscribeRequest.view_server] = Sbc.subscriptionList[clientUnsubscribeRequest.id + ";" + clientUnsubscribeRequest.view_server] - 1;
                // uses mirrors the stored count after the decrement: a stored 1 becomes 0 and the
                // entry is removed, while a stored 3 becomes 2 and the entry stays.
                uses--;
                if (uses == 0)
                {
                    bool result = Sbc.subscriptionList.Remove(clientUnsubscribeRequest.id + ";" + clientUnsubscribeRequest.view_server);
                }
                return "OK";
            }
            return "VIEW NOT SUBSCRIBED";
        }
        
        /// <summary>
        /// A key that is already present only has its count incremented and returns at once, with
        /// no refresh or notification. Only the first subscription to a view downloads it and
        /// notifies clients.
        /// </summary>
        internal static string Subscribe(ClientSubscribeRequest clientSubscribeRequest)
        {
            int uses;
            if (Sbc.subscriptionList.TryGetValue(clientSubscribeRequest.id + ";" + clientSubscribeRequest.view_server, out uses))
            {
                Sbc.subscriptionList[clientSubscribeRequest.id + ";" + clientSubscribeRequest.view_server] = Sbc.subscriptionList[clientSubscribeRequest.id + ";" + clientSubscribeRequest.view_server] + 1;
                return "OK";
            }


            ExcelType obType;

            // Spreadsheet maps to CHART, and any unlisted object type falls back to NOTEBOOK.
            switch (clientSubscribeRequest.objType)
            {
                case (ObjType.Notebook):
                    obType = ExcelType.NOTEBOOK;
                    break;
                case (ObjType.Dash):
                    obType = ExcelType.DASH;
                    break;
                case (ObjType.Form):
                    obType = ExcelType.FORM;
                    break;
                case (ObjType.Spreadsheet):
                    obType = ExcelType.CHART;
                    break;
                case (ObjType.Market):
                    obType = ExcelType.MARKET;
                    break;
                default:
                    obType = ExcelType.NOTEBOOK;
                    break;
            }

            Metadata metadata = null;

            // Only market metadata carries the view id and server; the other types use the shorter
            // constructor.
            if(obType == ExcelType.MARKET)
            {
                metadata = new Metadata(false, false, 0, 0, obType, false, 0, 0, 0, 0, clientSubscribeRequest.id, clientSubscribeRequest.view_server);
            }
            else
            {
                metadata = new Metadata(false, false, 0, 0, obType, false, 0, 0, 0, 0);
            }
            
            string metadatajson = JsonConvert.SerializeObject(metadata);
            View view = new View(clientSubscribeRequest.id, null, null, 0, clientSubscribeRequest.view_server, "", metadatajson);

            // The view is refreshed from sequence 0 before it is registered. The boolean result is
            // ignored, so a failed refresh still registers the subscription with count 1.
            FileUtil.refreshView(view, 0);
            

            Sbc.subscriptionList.Add(clientSubscribeRequest.id + ";" + clientSubscribeRequest.view_server, 1);

            // The timestamp is the number of milliseconds since the Unix epoch, computed by
            // subtracting 1970-01-01 from UtcNow.
            Message message = new Message(NotificationType.View, null, null, null, null, (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds, clientSubscribeRequest.id, clientSubscribeRequest.view_server, ClientType.Notify);
            // seqNum and filename are read from the same View object that refreshView received.
            message.seqNum = view.seqNum;
            message.fileName = view.filename;
            string response = JsonConvert.SerializeObject(new ClientUpdateResponse(BELLEROResponseType.Update, message, false));
            // The message is appended under MessageQueueLocker, and Pulse wakes a single thread
            // waiting on that lock to send it.
            lock (IPCommunication.MessageQueueLocker)
            {
                IPCommunication.messageQueue.AddLast(response); //sends notification message
                Monitor.Pulse(IPCommunication.MessageQueueLocker); //release a thread witch was waiting for a event on listLock               
            }

            // The view goes to the history queue only when versioning is enabled. PulseAll wakes
            // every thread waiting on that lock, not just one.
            if (Configurator.config.versioningEnabled == true)
            {
                lock (HistoryKeeper.MessageQueueLocker)
                {
                    LinkedListNode<View> currentobject = HistoryKeeper.messageQueue.AddLast(view);
                    Monitor.PulseAll(HistoryKeeper.MessageQueueLocker); //release a thread witch was waiting for a event on listLock
                }
            }

            

            return "OK";
        }

        internal static string getGlobalFeatures(bool throwException = true)
        {
            try
            {
                return Net.doGetUTF8(Net.orchestrator, "/object/global/features", false, null);
            }
            catch (Exception ex)
            {
                log.Error("GET FEATURES FAILED",ex);
                if (throwException)
                {
                    throw ex;
                }
                else
                {
                    return JsonConvert.SerializeObject(new ErrorMessage(ex.Message));
                }
                
            }
        }

        internal static string getAddressBook()
        {
            try
            {
                return Net.doGetUTF8(Net.orchestrator, "/object/address/book", true, null);
            }
            catch (Exception ex)
            {
                log.Error("GET FEATURES FAILED", ex);
                throw ex;
            }
        }

        internal static string getContactGroups()
        {
            try
            {
                return Net.doGetUTF8(Net.orchestrator, "/object/group/list", true, null);
            }
            catch (Exception ex)
            {
                log.Error("GET FEATURES FAILED", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a candidate Config from the login form and validates it against the server. On
        /// success it installs the config, downloads features, saves, generates keys and signals
        /// the waiting components. With testConfig set, it validates and then restores the previous
        /// state. It returns the resulting user id.
        /// </summary>
        internal static string ConfigureClient(ClientLogin clientLogin)
        {
            log.Debug(Strings.VALIDATING_LOGIN_VALUES);

            bool useHttps = false;

            try
            {
                log.Info("URI: " + clientLogin.serverAddress);

                // validates credentials before configure client
                Config test;

                string serverAddressSaved = null;
                
                //Sort IP and port
                if (clientLogin.serverIPAdressTextBox != null && clientLogin.serverIPAdressTextBox != "")
                {
                        
                    // When the IP text box is filled it takes precedence over serverAddress. With
                    // a port of 0 the text is used as typed, with no scheme added.
                    serverAddressSaved = clientLogin.serverIPAdressTextBox;
                    useHttps = clientLogin.useHttps;

                    if (clientLogin.serverPort != 0)
                    {
                        int startPos = 0;
                        int index = 0;

                        for (int i = 0; i < 3; i++) //Find the "third "/"
                        {
                            index = serverAddressSaved.IndexOfAny(new char[] { '/' }, startPos);

                            if (index < 0)
                                break;

                            startPos = index + 1;
                        }

                        if (index < 0)
                        {
                            serverAddressSaved = (useHttps ? "https://" : "http://") + serverAddressSaved
                                + ":" + clientLogin.serverPort.ToString() + "/";

                        }
                        else
                        {
                            serverAddressSaved = (useHttps ? "https://" : "http://") + serverAddressSaved.Substring(0, index) + ":" + clientLogin.serverPort.ToString() + serverAddressSaved.Substring(index, serverAddressSaved.Length - index) + "/";
                        }

                    }

                }
                else
                {
                    useHttps = clientLogin.useHttps;
                    serverAddressSaved = clientLogin.serverAddress;
                }
               
                

                bool useProxy = false;
                string proxy = null;
                decimal port = 0;
                bool useCredentials = false;
                string proxyUserName = null;
                string proxyPassword = null;
                string proxyDomain = null;

                if (clientLogin.useProxy)
                {
                    useProxy = true;
                    proxy = clientLogin.proxy;
                    port = clientLogin.port;
                }
                if (clientLogin.useCredentials)
                {
                    useCredentials = true;
                    proxyUserName = clientLogin.proxyUserName;
                    proxyPassword = clientLogin.proxyPassword;
                }

                // An empty domain is stored as null; any other value, null included, is copied as
                // is.
                if(clientLogin.proxyDomain != "")
                {
                    proxyDomain = clientLogin.proxyDomain;
                }


                // The password goes through CommonUtil.EncryptString before it is stored. All
                // feature and UI settings are copied from the current config, so only the server,
                // identity, proxy, culture and certificate setting differ.
                test = new Config(serverAddressSaved, clientLogin.untrusted_cert, Configurator.config.httpProtocol, Configurator.config.id, clientLogin.userName, clientLogin.userName, CommonUtil.EncryptString(clientLogin.password), useProxy, proxy, port, useCredentials, proxyUserName, proxyPassword, proxyDomain, clientLogin.culture, Configurator.config.notAskAgain, Configurator.config.firstRun, Configurator.config.showOpenData, Configurator.config.activation , Configurator.config.formEnabled, Configurator.config.versioningEnabled, Configurator.config.versionLimits, Configurator.config.autoVersioningEnabled, Configurator.config.sharingEnabled, Configurator.config.autoHighlightsEnabled, Configurator.config.fullRibbonEnabled);
                bool tst = true;

                // These snapshots are needed because a successful ValidateCredentials replaces
                // Configurator.config and Net.orchestrator and also writes the new id and email
                // into the old config object. The test-only branch below uses the snapshots to
                // undo all three changes.
                string lastConfigId = Configurator.config.id;
                Config lastConfig = Configurator.config;
                string lastConfigEmail = lastConfig.email;
                HttpClient lastOrchestrator = Net.orchestrator;

                try
                {
                    tst = ValidateCredentials(test, useHttps);
                }
                catch (Exception ex)
                {
                    tst = false;
                    log.Error("CONFIGURE CLIENT FAILED " + ex.Message, ex);
                    throw ex;
                }

                // A failed validation reaches the else branch with tst false and returns test.id
                // without restoring anything, because ValidateCredentials has already put the
                // previous config back.
                if (tst && !clientLogin.testConfig)
                {
                    Configurator.config = test;

                    log.Info("Downloading global features");

                    // Features are fetched after the new config is installed, so the requests go
                    // through the orchestrator client that validation set. Both calls throw on
                    // failure, which aborts the login through the outer catch.
                    Config.SetGlobalFeature(JsonConvert.DeserializeObject<List<Feature>>(API.getGlobalFeatures()));
                    log.Info("Downloading app features");

                    Config.SetUserFeature(JsonConvert.DeserializeObject<List<Feature>>(API.getUserFeatures()));

                    // The ribbon setting is reset from simplifiedRibbon only when the
                    // authenticated user id differs from the previous one.
                    if (!Configurator.config.id.Equals(lastConfigId))
                    {
                        Configurator.config.fullRibbonEnabled = !Configurator.config.simplifiedRibbon;
                    }

                    Configurator.config.updateHistoryTaskpaneLanguage = true;
                    
                    Configurator.Save(Configurator.config);

                    bool resultKey = Util.GenerateKey();
                    if (!resultKey)
                    {
                        log.Error(Strings.ERROR_TRYING_GENERATE_KEYS);
                    }

                    // The signals are set only after the config is saved and the keys are
                    // generated; their return values are not checked.
                    bool resultConfigSignal = Configurator.configSignal.Set();
                    bool resultdoNotifyStartMessage = Notify._doNotifyStartMessage.Set();

                    Notify.restartUpgrade();

                    
                }
                else
                {
                    if (tst)
                    {
                        Configurator.config = lastConfig;
                        lastConfig.id = lastConfigId;
                        lastConfig.email = lastConfigEmail;
                        Net.orchestrator = lastOrchestrator;
                        if (Notify.sbc != null)
                        {
                            Notify.sbc.Restart();
                        }
                    }
                    return test.id;
                }
            }
            catch (Exception ex)
            {
                log.Error(Strings.ERROR_DURING_CONFIGURATION + ex.Message, ex);
                throw ex;
            }

            return Configurator.config.id;
        }

        //Validate a specific credentials
        public static bool ValidateCredentials(Config test, bool httpProtocol)
        {
            log.Info("VALIDATING CLIENT CONFIG");
            //Store current configuration and test again credentials

            Config previous = Configurator.config;
            // The candidate must be installed before getTempOrchestrator and the authenticate call
            // run, because both happen while it is the current config.
            Configurator.config = test;

            try
            {
                long new_ts = 0;

                HttpClient client = Net.getTempOrchestrator();

                string responseBody = Net.doPostUTF8(client, "/authenticate/" + System.DateTime.Now.ToString(), true, "", ref new_ts, true);

                // A body starting with "ERROR", or one that does not deserialize, counts as
                // rejected credentials and returns false rather than throwing.
                if (responseBody.StartsWith("ERROR"))
                {
                    Configurator.config = previous;
                    log.Info("ERROR ON CLIENT CONFIG");
                    return false;
                }
                else
                {
                    AuthenticationResponse authentication = AuthenticationResponse.Deserialize(responseBody);
                    if (authentication != null)
                    {
                        Configurator.config.id = authentication.userId;
                        // The id and lowercased email are written into both the candidate and the
                        // previous config, so the old object also carries the new identity
                        // afterwards.
                        previous.id = authentication.userId;
                        Configurator.config.email = authentication.email != null? authentication.email.ToLower() : authentication.email;
                        previous.email = authentication.email != null? authentication.email.ToLower() :authentication.email;
                        
                        // The httpProtocol argument, which ConfigureClient passes as its useHttps
                        // value, is stored into the installed config's httpProtocol field.
                        Configurator.config.httpProtocol = httpProtocol;
                        Net.orchestrator = client;

                        // Sbc is restarted so that it picks up the newly installed orchestrator
                        // client and config.
                        if (Notify.sbc != null)
                        {
                            Notify.sbc.Restart();
                        }

                        log.Info("CLIENT CONFIG OK");
                        return true;
                    }
                    else
                    {
                        Configurator.config = previous;
                        log.Info("ERROR ON CLIENT CONFIG");
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                log.Info("CLIENT NOT CONFIGURED", ex);
                Configurator.config = previous;
                // The project's exception with the message "HTTPS" is replaced by one carrying
                // Strings.UNAUTH_COMM_ERROR; anything else is rethrown after the config has been
                // restored.
                if (ex is LanlerioException)
                {
                    if (ex.Message.Equals("HTTPS"))
                    {
                        throw new LanlerioException(Strings.UNAUTH_COMM_ERROR);
                    }
                }
                throw ex;
            }
        }
        
        /// <summary>
        /// Check if the client has any notification messages to pull from the server
        /// </summary>
        public static List<History> checkNotification(string jsonRequest, ref long new_ts)
        {
            // new_ts is passed through by reference, so the caller receives the timestamp that
            // doPostUTF8 reports.
            return JsonConvert.DeserializeObject<List<History> >(Net.doPostUTF8(Net.orchestrator, "/multi/notification", true, jsonRequest, ref new_ts));
        }

        internal static string checkRecipients(string request)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/message/validate", true, request, ref new_ts);
        }

        internal static string GetForm(string jsonRequest)
        {
            long new_ts = 0;
            return Net.doPostUTF8(Net.orchestrator, "/offline/form/metadata", true, jsonRequest, ref new_ts);
        }


        /// <summary>
        /// The id and view server from the JSON are joined with "&amp;" in the URL path, and the
        /// request is authenticated.
        /// </summary>
        internal static string GetView(string jsonRequest)
        {
            ViewObj viewObj = JsonConvert.DeserializeObject<ViewObj>(jsonRequest);
            return Net.doGetUTF8(Net.orchestrator, "/object/" + viewObj.id + "&" + viewObj.view_server , true, null);

        }

        /// <summary>
        /// Same path format as GetView under /market/view/listobjs, but sent without
        /// authentication.
        /// </summary>
        internal static string GetMarketView(string jsonRequest)
        {
            ViewObj viewObj = JsonConvert.DeserializeObject<ViewObj>(jsonRequest);
            return Net.doGetUTF8(Net.orchestrator, "/market/view/listobjs/" + viewObj.id + "&" + viewObj.view_server, false, null);
                       
        }

        /// <summary>
        /// The market id is appended directly to the path, and the request is sent without
        /// authentication.
        /// </summary>
        internal static string GetPublishedViewDetail(string marketId)
        {
            return Net.doGetUTF8(Net.orchestrator, "/object/market/" + marketId, false, null);
        }
    }
}
