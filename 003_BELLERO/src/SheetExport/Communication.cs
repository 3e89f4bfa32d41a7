/*
 * Talks to a server process over two named pipes whose server and pipe names come from string
 * resources. A background thread started by the static constructor keeps an inbound notification
 * pipe open, pushes each received line onto a locked FIFO queue and signals Core, which drains it
 * through DequeueLine. SendRequest opens a fresh in/out pipe for every call, wraps the caller's
 * JSON in a request object chosen by request type, writes one line and reads one line back. Both
 * paths update the shared Addin.notify_status and Addin.login_status flags and ask the UI to
 * refresh ribbons. Shutdown stops the notification thread.
 */
using Newtonsoft.Json;
using NetOffice.ExcelApi;
using System;
using System.IO;
using System.IO.Pipes;
using System.Collections.Generic;
using System.Threading;
using BELLERO.Client;
using BELLERO.Client.Common;

namespace SheetExport
{
    internal class PipeBridge
    {
        #region Private Members

        /// <summary>
        /// Shared by the notification thread, which creates and disposes it on each connection
        /// attempt, and Shutdown, which checks its connection state.
        /// </summary>
        private static NamedPipeClientStream notify_pipe = null;
        // One per thread, so a request's cleanup closes only its own pipe.
        [ThreadStatic]
        private static NamedPipeClientStream main_pipe = null;
        private static Thread notify_thread = null;
        /// <summary>
        /// FIFO of raw notification lines, filled by NotifyThread and emptied by DequeueLine; every
        /// access goes through queueLock.
        /// </summary>
        private static LinkedList<string> notify_queue = new LinkedList<string>();
        static public Object queueLock = new Object();
        /// <summary>
        /// Set only by Shutdown; NotifyThread checks it after Connect returns, after each read and
        /// at the top of its reconnect loop.
        /// </summary>
        private static bool notify_client_exit = false;

        /// <summary>
        /// Serializes SendRequest calls.
        /// </summary>
        static public Object requestLock = new Object();
        #endregion
        #region Constructors

        // static constructor
        static PipeBridge()
        {
            // Begin async receive
            notify_thread = new Thread(NotifyThread);
            // A background thread does not keep the process alive if Shutdown is never called.
            notify_thread.IsBackground = true;
            notify_thread.Name = StringResources.GetResourceString(57233);
            notify_thread.Start();
            Logger.Info(StringResources.GetResourceString(57268));
        }

        #endregion
        #region Notification Pipe Delegate Stuff

        private delegate void WorkbookClosingHandler(Workbook closingWb);
        /// <summary>
        /// Invoked through Core.Dispatch with a null workbook whenever the connection or login
        /// state changes, so the ribbon can redraw from the Addin flags.
        /// </summary>
        static WorkbookClosingHandler UpdateStatusDelegate = new WorkbookClosingHandler(RibbonCommands.RefreshSelectedObjects);

        /// <summary>
        /// Runs for the add-in's lifetime: each pass of the outer loop makes a new pipe, connects,
        /// reads lines until disconnect or exit, then cleans up and starts over. Any exception is
        /// logged and leads to another attempt, so the notification link reconnects after a server
        /// restart.
        /// </summary>
        private static void NotifyThread()
        {
            StreamReader sr = null;
            while (notify_client_exit == false)
            {
                try
                {
                    // Create notification pipe
                    notify_pipe = new
                        NamedPipeClientStream(StringResources.GetResourceString(18402),
                                              StringResources.GetResourceString(56776),
                                              PipeDirection.In);

                    Logger.Info(StringResources.GetResourceString(56803));
                    // Blocks until the server side accepts; Shutdown depends on this call
                    // returning so the thread can see the exit flag.
                    notify_pipe.Connect();
                    if (!notify_client_exit)
                    {
                        // The refresh is dispatched only on the change from disconnected to
                        // connected, not on every reconnect attempt while already marked
                        // connected.
                        if (!Addin.notify_status)
                        {
                            Addin.notify_status = true;
                            Core.Dispatch(UpdateStatusDelegate, null);
                        }
                    }

                    sr = new StreamReader(notify_pipe);

                    // One line per notification; after each line the exit flag is checked again
                    // before the line is queued.
                    while (notify_pipe.IsConnected && !notify_client_exit)
                    {
                        string message = sr.ReadLine();
                        if (notify_client_exit)
                        {
                            break;
                        }
                        lock (queueLock)
                        {
                            LinkedListNode<string> newQueueElmtNode = notify_queue.AddLast(message);
                        }
                        // The line is queued first and Core is signalled afterwards, so the
                        // consumer finds at least this entry when it calls DequeueLine.
                        Core.TriggerBackgroundThread();
                    }
                    Logger.Info(StringResources.GetResourceString(56870));
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message, e);
                }
                finally
                {
                    // Runs on normal disconnect and on failure alike, so SendRequest refuses
                    // requests until the next successful Connect.
                    Addin.notify_status = false;
                    if (!notify_client_exit)
                    {
                        Core.Dispatch(UpdateStatusDelegate, null);
                    }

                    if (sr != null)
                    {
                        sr.Close();
                        sr.Dispose();
                    }
                    if (notify_pipe != null)
                    {
                        notify_pipe.Close();
                        notify_pipe.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Removes and returns the oldest queued notification, or null when the queue is empty, so
        /// a caller can loop until null to drain it.
        /// </summary>
        public static string DequeueLine()
        {
            lock (queueLock)
            {
                if (notify_queue.Count == 0)
                {
                    return null;
                }
                string nextMessage = notify_queue.First.Value;
                notify_queue.RemoveFirst();
                return nextMessage;
            }
        }

        #endregion
        #region Main Pipe Methods
        // Send request to listening server and recieve response
        internal static string SendRequest(BELLEROGetType requestType, string inputJsonRequest)
        {
            // Returned unchanged if an exception is thrown before a response is read, so callers
            // get an empty string rather than an exception.
            string responseString = "";
            StreamReader sr = null;
            StreamWriter sw = null;
            try
            {
                lock(requestLock)
                {
                    // With no live notification link the call ends here with a serialized
                    // ErrorMessage and no pipe is opened.
                    if (!Addin.notify_status)
                    {
                        return JsonConvert.SerializeObject(
                            new Error.ErrorMessage(Strings.ERROR_NOTIFY_STATUS));
                    }
                    // A new pipe per request: the finally block below closes it, so no connection
                    // is reused between calls.
                    main_pipe = new NamedPipeClientStream(StringResources.GetResourceString(18402),
                                                          StringResources.GetResourceString(56987),
                                                          PipeDirection.InOut);
                    main_pipe.Connect();

                    sw = new StreamWriter(main_pipe);
                    // Without AutoFlush the request could sit in the writer's buffer while
                    // ReadLine below waits for a reply.
                    sw.AutoFlush = true;

                    string jsonRequest = null;
                    // Picks the envelope type the server expects for each request type; groups of
                    // types share one wrapper that carries the type plus the caller's string.
                    switch (requestType)
                    {
                        case BELLEROGetType.GetAllStaticWorkbook:
                        case BELLEROGetType.GetAllStaticWorksheet:
                        case BELLEROGetType.GetAllStaticNamedRange:
                        case BELLEROGetType.GetAllStaticOption:
                        case BELLEROGetType.GetAllStaticEnumItem:
                        case BELLEROGetType.GetAllDynamicOption:
                        case BELLEROGetType.ClientFunctionResponse:
                        case BELLEROGetType.GetAllReactiveType:
                        case BELLEROGetType.GetAllReactiveObject:
                        case BELLEROGetType.GetAllReactiveShow:
                        case BELLEROGetType.GetAllReactiveHideRow:
                        case BELLEROGetType.GetAllReactiveHideColumn:
                        case BELLEROGetType.GetAllReactiveLockRow:
                        case BELLEROGetType.GetAllReactiveLockColumn:
                        case BELLEROGetType.GetAllReactiveMethod:
                        case BELLEROGetType.GetAllReactiveValidation:
                        case BELLEROGetType.Execution:
                           jsonRequest = JsonConvert.SerializeObject(
                               new GenericRequest(requestType, inputJsonRequest));
                            break;
                        case BELLEROGetType.GetObjectLists:
                            jsonRequest = JsonConvert.SerializeObject(
                                new ClientObjectListUpdateRequest(
                                    requestType, inputJsonRequest));
                            break;
                        // For these types the input must be valid PullRequest JSON, since it is
                        // deserialized here; a parse failure is caught and logged below.
                        case BELLEROGetType.PullChangesFromWx:
                        case BELLEROGetType.GetAllServerState:
                           jsonRequest = JsonConvert.SerializeObject(
                                new ClientPullRequest(requestType,
                                                      JsonConvert.DeserializeObject<PullRequest>(
                                                          inputJsonRequest)));
                            break;
                        case BELLEROGetType.GetFromPrimary:
                        case BELLEROGetType.GetFromLocation:
                        case BELLEROGetType.GetFromPosition:
                            jsonRequest = JsonConvert.SerializeObject(
                                new ClientPushRequest(requestType,
                                                      JsonConvert.DeserializeObject<PushRequest>(
                                                          inputJsonRequest)));
                            break;                        
                        case BELLEROGetType.FormRequest:
                        case BELLEROGetType.FormRequestEditor:
                        case BELLEROGetType.GetAssessments:
                            jsonRequest = JsonConvert.SerializeObject(
                                new ClientGetFormRequest(requestType,
                                    inputJsonRequest));
                            break;
                        case BELLEROGetType.Close:
                        case BELLEROGetType.IsAuthenticated:
                        case BELLEROGetType.GetFunctions:
                        case BELLEROGetType.Recalculate:
                        case BELLEROGetType.GetEnumSuggestions:
                        case BELLEROGetType.RecoveryFromWxRestart:
                            jsonRequest = JsonConvert.SerializeObject(
                                new ClientRequest(requestType));
                            break;
                        case BELLEROGetType.Authenticate:
                            jsonRequest = JsonConvert.SerializeObject(
                                new ClientLoginRequest(requestType, inputJsonRequest));
                            break;
                        case BELLEROGetType.GetGridViews:
                            jsonRequest = JsonConvert.SerializeObject(
                                new ClientRecalculateRequest(requestType, inputJsonRequest));
                            break;
                        case BELLEROGetType.SelectStockView:
                        case BELLEROGetType.CreateStockView:
                            jsonRequest = JsonConvert.SerializeObject(
                                new ClientGetStockViewRequest(requestType, inputJsonRequest));
                            break;
                        case BELLEROGetType.MarketSubscribe:
                        case BELLEROGetType.MarketUnsubscribe:
                            jsonRequest = JsonConvert.SerializeObject(
                                new ClientMarketSubscribeRequest(requestType, inputJsonRequest));
                            break;
                        // Already-serialized messages are forwarded as they are, without an
                        // envelope.
                        case BELLEROGetType.OutOfSequence:
                            jsonRequest = inputJsonRequest;
                            break;
                        case BELLEROGetType.SubmitChange:
                            jsonRequest = inputJsonRequest;
                            break;
                        case BELLEROGetType.UpdateCollection:
                            break;
                        case BELLEROGetType.UpdateObjectMap:
                            break;
                    }

                    // Request and response are each a single newline-terminated line, so the JSON
                    // must not contain line breaks.
                    sw.WriteLine(jsonRequest);

                    sr = new StreamReader(main_pipe);
                    responseString = sr.ReadLine();

                    // Login succeeds for any reply other than the exact serialized unauthorized
                    // error; the ribbon refresh is dispatched either way.
                    if (requestType == BELLEROGetType.Authenticate)
                    {
                        if (!responseString.Equals(
                            JsonConvert.SerializeObject(new Error.ErrorMessage(Strings.UNAUTH_COMM_ERROR))))
                        {
                            Addin.login_status = true;
                        }
                        // update main worksheet ribbons
                        Core.Dispatch(UpdateStatusDelegate, null);
                    }
                }
            }

            catch (Exception e)
            {
                // Errors are logged and swallowed; the caller sees whatever responseString held at
                // that point.
                Logger.Error(e.Message, e);
            }
            finally
            {
                // Writer, reader and pipe are released even on early return or exception, freeing
                // the pipe for the next request.
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                }
                if (sr != null)
                {
                    sr.Close();
                    sr.Dispose();
                }
                if (main_pipe != null)
                {
                    main_pipe.Close();
                    main_pipe.Dispose();
                }
            }
            return responseString;
        }

        /// <summary>
        /// Sets the exit flag, wakes the notification thread from whichever call it is blocked in,
        /// then waits for it to finish. Failures are logged, not thrown.
        /// </summary>
        public static void Shutdown()
        {
            try
            {
                if (notify_thread != null)
                {
                    Logger.Info(StringResources.GetResourceString(57014));
                    // Set before waking the thread so that, once its blocking call returns, it
                    // leaves its loops instead of reconnecting.
                    notify_client_exit = true;
                    if (notify_pipe != null)
                    {
                        if (notify_pipe.IsConnected)
                        {
                            // A Close request goes over the main pipe when the link is up; a reply
                            // starting with resource string 11327 is passed to
                            // Error.DeserializeException.
                            string jsonRequest =
                                SendRequest(BELLEROGetType.Close, "");
                            if (jsonRequest.StartsWith(StringResources.GetResourceString(11327)))
                            {
                                Error.DeserializeException(jsonRequest);
                            }

                        }
                        else  // Gets around wait for connect master thread block
                        {
                            // Creating a server end with the notification pipe name gives the
                            // blocked client Connect something to connect to, so it returns and
                            // the thread can exit.
                            NamedPipeServerStream npss =
                                new NamedPipeServerStream(StringResources.GetResourceString(56776),
                                                          PipeDirection.InOut);
                            try
                            {
                                npss.WaitForConnection();
                            }
                            catch
                            { }

                            npss.Close();
                            npss.Dispose();
                            npss = null;
                        }
                    }
                    // Waits until NotifyThread has finished its finally block and disposed its
                    // pipe and reader.
                    notify_thread.Join();
                    Logger.Info(StringResources.GetResourceString(57089));
                }
            }
            catch (Exception e)
            {
                Logger.Error(StringResources.GetResourceString(57158), e);
            }
        }

        #endregion
    }
    #region Support Classes
    /// <summary>
    /// Mutable row and column pair with getters and setters; values are stored as given, with no
    /// range checks.
    /// </summary>
    internal class CellAddress
    {
        private int row;
        private int column;

        public CellAddress(int newRow, int newColumn)
        {
            this.row = newRow;
            this.column = newColumn;
        }
        public int GetRow()
        {
            return this.row;
        }
        public int GetColumn()
        {
            return this.column;
        }
        public void SetRow(int newRow)
        {
            this.row = newRow;
        }
        public void SetColumn(int newColumn)
        {
            this.column = newColumn;
        }
    }
    #endregion
}
