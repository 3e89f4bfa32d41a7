/*
 * Bridges a spreadsheet add-in and this process over two named pipes, each served by its own
 * background thread that starts when the class is first used. The receive thread accepts one
 * connection per request on PipeClient. It reads one JSON line, dispatches on its type to API,
 * FileUtil, Util or HistoryKeeper, writes one reply line and disconnects. Other code pushes
 * notifications through AddNotificationMessage into messageQueue, and the send thread, waiting on
 * MessageQueueLocker, writes them one per line to the client connected on PipeNotify. A Logout
 * request sets ClientDisconnect and wakes the send thread so it drops that client; Shutdown sets
 * interrupt and unblocks both threads before joining them.
 */
using System;
using System.IO;

namespace BELLERO.Notify
{

    using BELLERO.Client.Common;
    using static BELLERO.Client.Common.Error;
    using log4net;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO.Pipes;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;

    public class IPCommunication
    {
        private static ILog log = Logger.getLogger();
        /// <summary>
        /// Server end of the push channel: output only and one instance, so a single client at a
        /// time receives notifications.
        /// </summary>
        private static NamedPipeServerStream pipeNotify2Client = null;
        /// <summary>
        /// Server end of the request channel; InOut because each request is read and its reply
        /// written on the same connection, one caller at a time.
        /// </summary>
        private static NamedPipeServerStream pipeClient2Notify = null;

        private static Thread sendNotify = null;
        private static Thread receiveNotify = null;

        /// <summary>
        /// Pending notifications in arrival order. They outlive client connections, so messages
        /// queued while no client is connected are delivered after the next one connects. Touch it
        /// only while holding MessageQueueLocker, and pulse that lock after adding so the send
        /// thread wakes.
        /// </summary>
        public static LinkedList<string> messageQueue = new LinkedList<string>();

        /// <summary>
        /// Guards messageQueue and is the monitor the send thread waits on; AddNotificationMessage,
        /// the Logout request and Shutdown pulse it.
        /// </summary>
        public static Object MessageQueueLocker = new object();

        private const string pipeNotify = "PipeNotify";
        private const string pipeClient = "PipeClient";

        /// <summary>
        /// Set only by Shutdown; both threads check it around their blocking calls and, once it is
        /// true, close their pipes for good.
        /// </summary>
        private static bool interrupt = false;
        /// <summary>
        /// Starts true and becomes false when a client connects to PipeNotify. A Logout request
        /// sets it true, which makes the send thread disconnect that client and wait for a new one.
        /// </summary>
        public static bool ClientDisconnect = true;

        /// <summary>
        /// Runs once, on first access to any static member, so the first AddNotificationMessage or
        /// Shutdown call creates both pipes and starts both threads. Field initializers run before
        /// this body, so log is ready here.
        /// </summary>
        static IPCommunication()
        {
            pipeNotify2Client = new NamedPipeServerStream(pipeNotify, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, CreatePipeSecurity());
            pipeClient2Notify = new NamedPipeServerStream(pipeClient, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, CreatePipeSecurity());
            // The receive thread starts first; the two threads share only messageQueue,
            // MessageQueueLocker, ClientDisconnect and interrupt.
            receiveNotify = new Thread(ReceivNotifyMain);
            // A new thread's Name is null, so this always applies; the name is what the log
            // layout's %thread field prints.
            if (receiveNotify.Name == null) { receiveNotify.Name = "BELLERO.Notify.ReceiveNotify"; }

            receiveNotify.Start();
            log.Info("Started BELLERO.Notify.ReceiveNotify");

            sendNotify = new Thread(SendNotifyMain);
            if (sendNotify.Name == null) { sendNotify.Name = "BELLERO.Notify.SendNotify"; }
            sendNotify.Start();
            log.Info("Started BELLERO.Notify.SendNotify");
        }

        private static PipeSecurity CreatePipeSecurity()
        {
            // Mono has no WindowsIdentity outside Windows; there the pipe keeps the default access
            // of its platform.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return null;
            }
            // The access list holds a single allow entry: full control for the account this
            // process runs as.
            PipeSecurity security = new PipeSecurity();
            security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
            return security;
        }

        /// <summary>
        /// Serves one notification client at a time on PipeNotify. It writes queued messages until
        /// the client fails, logs out, or Shutdown sets interrupt, then returns to waiting for the
        /// next client.
        /// </summary>
        private static void SendNotifyMain()
        {
            StreamWriter writer = null;

            while (!interrupt)
            {

                try
                {
                    log.Info("Waiting for SpreadSheet client connection...");
                    // Blocks until a client connects; Shutdown releases it with a throwaway
                    // connection, after which the inner loop sees interrupt and exits.
                    pipeNotify2Client.WaitForConnection();
                    ClientDisconnect = false;
                    log.Info("Connected to client!");
                    // Disposing this writer would also close the pipe stream, which the outer loop
                    // reuses for later clients; AutoFlush sends each line as soon as it is
                    // written.
                    writer = new StreamWriter(pipeNotify2Client);
                    writer.AutoFlush = true;

                    while (!interrupt)
                    {

                        lock (MessageQueueLocker)
                        {
                            // Waiting only on an empty queue means messages that piled up before a
                            // client connected are sent back to back. Because Shutdown sets
                            // interrupt before it pulses, a thread that missed the pulse still
                            // skips the wait here.
                            if (messageQueue.Count == 0 && !interrupt)
                            {
                                // Wait releases the lock so producers can enqueue, and returns
                                // holding it again after a pulse from AddNotificationMessage,
                                // Logout or Shutdown.
                                Monitor.Wait(MessageQueueLocker);

                                if (interrupt)
                                {
                                    break;
                                }
                            }

                            // Checked again because a Logout or Shutdown pulse can wake the thread
                            // with the queue still empty. One message is taken per pass, and the
                            // loop comes straight back while more remain. The write happens under
                            // the lock, so AddNotificationMessage callers wait until it finishes.
                            if (messageQueue.Count > 0)
                            {
                                string message = messageQueue.First.Value;
                                messageQueue.RemoveFirst();
                                writer.WriteLine(message);
                            }

                            // Checked after the write, so a message taken just before a Logout is
                            // still delivered. Disconnect plus break sends control back to
                            // WaitForConnection for the next client; undelivered messages stay
                            // queued.
                            if (ClientDisconnect)
                            {
                                if (pipeNotify2Client != null)
                                {
                                    pipeNotify2Client.Disconnect();
                                }
                                break;
                            }

                        }
                    }

                }
                catch (IOException ex)
                {
                    // A write to a client that has gone away lands here; Disconnect returns the
                    // server stream to a state where the outer loop's WaitForConnection can accept
                    // a new client.
                    log.Error("SpreadSheet disconnected, press the SpreadSheet button to reconnect", ex);
                    if (pipeNotify2Client != null)
                    {
                        pipeNotify2Client.Disconnect();
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and the outer loop tries again.
                    log.Error("Unknown execption", ex);
                }
            }

            if (pipeNotify2Client != null)
            {
                if (pipeNotify2Client.IsConnected)
                {
                    pipeNotify2Client.Disconnect();
                }

                pipeNotify2Client.Close();
                pipeNotify2Client.Dispose();

            }
        }

        /// <summary>
        /// Each connection to PipeClient carries exactly one request line and gets one reply line,
        /// after which the server disconnects and waits for the next caller. Requests are handled
        /// one at a time on this thread, so a slow call holds up every later caller.
        /// </summary>
        private static void ReceivNotifyMain()
        {


            while (!interrupt)
            {

                try
                {
                    pipeClient2Notify.WaitForConnection();
                    // Shutdown's throwaway connection ends up here; leaving before reading avoids
                    // blocking on a line that will never arrive.
                    if (interrupt)
                    {
                        break;
                    }

                    // Disposing the reader would close the pipe stream reused for later
                    // connections. If the caller disconnects without sending a line, ReadLine
                    // returns null and deserializing it throws, which the catch below handles.
                    var readLine = new StreamReader(pipeClient2Notify);
                    var line = readLine.ReadLine();

                    // The line is parsed twice: first into ClientRequest only to read type, then
                    // inside the chosen case into the shape that carries that request's payload.
                    ClientRequest request = JsonConvert.DeserializeObject<ClientRequest>(line);


                    // Stays empty for a type with no case below, so such a caller receives an
                    // empty line.
                    string result = "";



                    switch (request.type)
                    {
                        case BELLEROGetType.Pull:
                            ClientPullRequest pull = JsonConvert.DeserializeObject<ClientPullRequest>(line);
                            // Some cases serialize a returned object to JSON here; others return a
                            // string that is sent as is.
                            result = JsonConvert.SerializeObject(FileUtil.Pull(pull.pullRequest, 0L));
                            break;

                        case BELLEROGetType.PullList:
                            ClientPullRequest pulls = JsonConvert.DeserializeObject<ClientPullRequest>(line);
                            result = JsonConvert.SerializeObject(FileUtil.PullList(pulls.pullRequest));
                            break;

                        case BELLEROGetType.Push:

                            ClientPushRequest push = JsonConvert.DeserializeObject<ClientPushRequest>(line);
                            result = JsonConvert.SerializeObject(API.push(push.pushRequest));
                            break;

                        case BELLEROGetType.PushEBOR:
                            ClientPushRequest ebor = JsonConvert.DeserializeObject<ClientPushRequest>(line);
                            result = API.pushUpdate(ebor.pushRequest);
                            break;

                        case BELLEROGetType.GetObjectListPaging:

                            GenericRequest req = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.GetObjectListPaging(req.body);
                            break;

                        case BELLEROGetType.GetPublishedListPaging:

                            GenericRequest reqp = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.GetPublishedListPaging(reqp.body);
                            break;

                        case BELLEROGetType.GetBELLEROObjectUpdates:

                            ClientObjectListUpdateRequest reqs = JsonConvert.DeserializeObject<ClientObjectListUpdateRequest>(line);
                            result = API.GetBELLEROObjectUpdates(reqs.body);
                            break;

                        case BELLEROGetType.EventCreate:

                            GenericRequest reqO = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.eventCreation(reqO.body);
                            break;

                        case BELLEROGetType.EventImport:

                            GenericRequest reqI = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.eventImport(reqI.body);
                            break;

                        case BELLEROGetType.EventRefresh:

                            GenericRequest reqf = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.eventRefresh(reqf.body);
                            break;

                        case BELLEROGetType.EventUpdate:

                            GenericRequest reqU = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.eventUpdate(reqU.body);
                            break;

                        case BELLEROGetType.EventForm:

                            GenericRequest reqF = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.eventForm(reqF.body);
                            break;

                        case BELLEROGetType.Unlink:

                            GenericRequest reqUn = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.eventUnlink(reqUn.body);
                            break;

                        case BELLEROGetType.SharingObject:

                            GenericRequest reqSob = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.getSharingObj(reqSob.body);
                            break;

                        case BELLEROGetType.Sharing:

                            GenericRequest reqS = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.getSharing(reqS.body);
                            break;

                        case BELLEROGetType.LockSharing:

                            GenericRequest reqL = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.lockSharing(reqL.body);
                            break;

                        case BELLEROGetType.UnlockSharing:

                            GenericRequest reqU2 = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.unlockSharing(reqU2.body);
                            break;

                        case BELLEROGetType.UserFeature:
                            // These requests carry no payload, so the line is not parsed beyond
                            // its type.
                            result = API.getUserFeatures(false);
                            break;

                        case BELLEROGetType.Feature:
                            result = API.getGlobalFeatures(false);

                            break;

                        case BELLEROGetType.AddressBook:
                            result = API.getAddressBook();
                            break;

                        case BELLEROGetType.GroupTag:
                            result = API.getContactGroups();
                            break;

                        case BELLEROGetType.LogIn:

                            // The request body is itself a JSON string, so it is deserialized a
                            // second time to get the ClientLogin. Configurator.config is replaced
                            // by a fresh Load before ConfigureClient runs.
                            ClientLogin clientLogin = JsonConvert.DeserializeObject<ClientLogin>(JsonConvert.DeserializeObject<ClientLoginRequest>(line).body);

                            BELLERO.Client.Common.Configurator.config = BELLERO.Client.Common.Configurator.Load();

                            result = API.ConfigureClient(clientLogin);

                            break;

                        case BELLEROGetType.Recalculate:
                            log.Info("BELLEROGetType.Recalculate");
                            ClientRecalculateRequest reqR = JsonConvert.DeserializeObject<ClientRecalculateRequest>(line);
                            // Unlike the other cases, this one calls the server directly: it POSTs
                            // the request body to port 3003 of the configured default server
                            // address.
                            RestClient rest = new RestClient("http://" +
                               BELLERO.Client.Common.Configurator.defaultServerAddress +
                               ":3003/recalculate", HttpVerb.POST, reqR.body);
                            result = rest.MakeRequest();
                            log.Info(result);
                            break;

                        case BELLEROGetType.Logout:
                            // Sets the flag first, then pulses so the send thread wakes even with
                            // an empty queue, sees ClientDisconnect and drops the notification
                            // client. The reply on this request pipe is the text LogOut.
                            ClientDisconnect = true;

                            lock (MessageQueueLocker)
                            {
                                Monitor.Pulse(MessageQueueLocker);
                            }
                            result = "LogOut";
                            break;

                        case BELLEROGetType.GetForm:

                            ClientGetFormRequest getForm = JsonConvert.DeserializeObject<ClientGetFormRequest>(line);
                            result = API.GetForm(getForm.body);
                            break;

                        case BELLEROGetType.Subscribe:

                            ClientSubscribeRequest subscribe = JsonConvert.DeserializeObject<ClientSubscribeRequest>(line);
                            result = API.Subscribe(subscribe);
                            break;

                        case BELLEROGetType.Unsubscribe:

                            ClientUnsubscribeRequest unsubscribe = JsonConvert.DeserializeObject<ClientUnsubscribeRequest>(line);
                            result = API.Unsubscribe(unsubscribe);
                            break;

                        case BELLEROGetType.Tickers:

                            result = API.getTickers();
                            break;

                        case BELLEROGetType.GetStockView:

                            ClientGetStockViewRequest getStockView = JsonConvert.DeserializeObject<ClientGetStockViewRequest>(line);
                            result = API.GetStockView(getStockView.body);
                            break;

                        case BELLEROGetType.GetCustomStockView:

                            ClientGetStockViewRequest getCustomStockView = JsonConvert.DeserializeObject<ClientGetStockViewRequest>(line);
                            result = API.GetCustomStockView(getCustomStockView.body);
                            break;

                        case BELLEROGetType.MarketSubscribe:

                            ClientMarketSubscribeRequest marketSubscribe = JsonConvert.DeserializeObject<ClientMarketSubscribeRequest>(line);
                            result = API.MarketSubscribe(marketSubscribe.body);
                            break;

                        case BELLEROGetType.MarketUnsubscribe:

                            ClientMarketSubscribeRequest marketUnsubscribe = JsonConvert.DeserializeObject<ClientMarketSubscribeRequest>(line);
                            result = API.MarketUnsubscribe(marketUnsubscribe.body);
                            break;

                        case BELLEROGetType.CreateView:

                            ClientPushRequest temp1 = JsonConvert.DeserializeObject<ClientPushRequest>(line);
                            // CreateMarketView receives the push request serialized back to a JSON
                            // string rather than the object.
                            result = API.CreateMarketView(JsonConvert.SerializeObject(temp1.pushRequest));
                            break;

                        case BELLEROGetType.Publish:

                            GenericRequest publish = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.publishView(publish.body);
                            break;

                        case BELLEROGetType.GetViewForm:

                            ClientGetFormRequest getView = JsonConvert.DeserializeObject<ClientGetFormRequest>(line);
                            result = API.GetView(getView.body);
                            break;

                        case BELLEROGetType.GetMarketView:

                            ClientGetFormRequest getMarketView = JsonConvert.DeserializeObject<ClientGetFormRequest>(line);
                            result = API.GetMarketView(getMarketView.body);

                            break;

                        case BELLEROGetType.UpdateKey:

                            GenericRequest keyChangeRequest = JsonConvert.DeserializeObject<GenericRequest>(line);
                            bool reason1 = Util.UpdateKey(keyChangeRequest.body);
                            // bool.ToString yields True or False, so the caller gets one of those
                            // two words.
                            result = reason1.ToString();
                            break;
                        case BELLEROGetType.CheckRecipients:

                            GenericRequest reqRecipients = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.checkRecipients(reqRecipients.body);
                            break;

                        case BELLEROGetType.RetrieveFile:

                            GenericRequest retrieveRequest = JsonConvert.DeserializeObject<GenericRequest>(line);
                            // The body is a JSON array of View objects, deserialized before it is
                            // handed to HistoryKeeper.
                            result = HistoryKeeper.DownloadMissingVersion(JsonConvert.DeserializeObject<List<View>>(retrieveRequest.body));
                            break;

                        case BELLEROGetType.GetFormDetail:

                            GenericRequest detailReq = JsonConvert.DeserializeObject<GenericRequest>(line);
                            result = API.GetPublishedViewDetail(detailReq.body);
                            break;
                    }



                    // The reply shares the request's connection; AutoFlush writes the line out
                    // before Disconnect ends it.
                    StreamWriter writer = new StreamWriter(pipeClient2Notify);
                    writer.AutoFlush = true;
                    writer.WriteLine(result);
                    pipeClient2Notify.Disconnect();
                }
                catch (Exception ex)
                {
                    log.Error("Unknown execption", ex);

                    // Reports the failure to the add-in as a serialized ErrorMessage, then resets
                    // the pipe for the next request. If writing fails here, it is logged and the
                    // pipe is still reset.
                    if (pipeClient2Notify != null)
                    {
                        try
                        {
                            ErrorMessage error = new ErrorMessage(ex.Message);
                            StreamWriter writer = new StreamWriter(pipeClient2Notify);
                            writer.AutoFlush = true;
                            writer.WriteLine(JsonConvert.SerializeObject(error));
                        }
                        catch (Exception writeEx)
                        {
                            log.Error("Could not send error reply", writeEx);
                        }
                        pipeClient2Notify.Disconnect();
                    }
                }
            }

            // Reached only after interrupt is set; the static constructor never runs again, so
            // once closed this pipe is not recreated in this process.
            if (pipeClient2Notify != null)
            {
                if (pipeClient2Notify.IsConnected)
                {
                    pipeClient2Notify.Disconnect();
                }

                pipeClient2Notify.Close();
                pipeClient2Notify.Dispose();

            }
        }


        /// <summary>
        /// Serializes a notification into the JSON wrapper for its type and queues it for the send
        /// thread. message must be the type its case casts to (Message, SbcMessage or string), or
        /// the cast throws before anything is queued. A type with no case leaves response null,
        /// which is still queued and reaches the client as an empty line. The first call also
        /// starts both pipe threads.
        /// </summary>
        public static void AddNotificationMessage(BELLEROResponseType type, object message)
        {

            string response = null;
            switch (type)
            {


                case BELLEROResponseType.CreateEventResponse:
                    response = JsonConvert.SerializeObject(new ClientUpdateResponse(type, (Message)message, false));
                    break;

                case BELLEROResponseType.UpdateEventResponse:
                    response = JsonConvert.SerializeObject(new ClientUpdateResponse(type, (Message)message, false));
                    break;

                case BELLEROResponseType.SbcResponse:
                    response = JsonConvert.SerializeObject(new ClientSbcResponse(type, (SbcMessage)message));
                    break;

                case BELLEROResponseType.DeleteMetadataResponse:
                    response = JsonConvert.SerializeObject(new ClientDeleteMetadataResponse(type, (Message)message));
                    break;

                case BELLEROResponseType.YouAreDeletedResponse:
                    response = JsonConvert.SerializeObject(new ClientDeletedUserResponse(type, (Message)message));
                    break;

                case BELLEROResponseType.PushArtifactResponse:
                    response = JsonConvert.SerializeObject(new ClientMessage(type, (string)message));
                    break;

            }


            lock (MessageQueueLocker)
            {
                LinkedListNode<string> test = messageQueue.AddLast(response);
                // Pulse wakes the send thread if it is parked in Monitor.Wait; if it is busy, it
                // finds the message on its next pass, because it waits only when the queue is
                // empty.
                Monitor.Pulse(MessageQueueLocker);
            }

        }

        /// <summary>
        /// Stops the send thread, then the receive thread, blocking until each has left its loop
        /// and closed its pipe. interrupt is set first, so each thread, once unblocked, exits
        /// instead of serving again.
        /// </summary>
        public static void Shutdown()
        {
            log.Info("Calling IPCommunication.Shutdown");

            interrupt = true;

            if (sendNotify != null)
            {
                log.Info(" Joining SendNotify Thread...");

                // Wakes the send thread if it is waiting for a message; if it is not, it still
                // sees interrupt before its next Wait.
                lock (MessageQueueLocker)
                {
                    Monitor.Pulse(MessageQueueLocker);
                }

                if (pipeNotify2Client != null)
                {
                    // A short-lived client connection releases WaitForConnection if the send
                    // thread is parked there. The 100 ms timeout and swallowed error cover the
                    // case where it was not waiting.
                    // "." is the local machine on Windows, and the only server name Mono accepts elsewhere.
                    NamedPipeClientStream npipeClientSend = new NamedPipeClientStream(".", pipeNotify, PipeDirection.In);
                    try { npipeClientSend.Connect(100); }
                    catch { };
                    npipeClientSend.Close();
                    npipeClientSend.Dispose();
                }
                sendNotify.Join();
                log.Info("SendNotify thread finished");
            }

            if (receiveNotify != null)
            {
                log.Info(" Joining ReceiveNotify Thread...");
                if (pipeClient2Notify != null)
                {
                    // The same throwaway connection for the request pipe; the receive thread
                    // checks interrupt right after WaitForConnection returns, so it never waits
                    // for a line from this client.
                    NamedPipeClientStream npipeClientReceive = new NamedPipeClientStream(".", pipeClient, PipeDirection.InOut);
                    try { npipeClientReceive.Connect(100); }
                    catch { };
                    npipeClientReceive.Close();
                    npipeClientReceive.Dispose();
                }
                receiveNotify.Join();
                log.Info("ReceiveNotify thread finished");
            }


            log.Info("IPCommunication.Shutdown (complete)");
        }
    }

}
