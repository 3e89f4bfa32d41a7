/*
 * Keeps a session with a notification broker and delivers its messages. A dedicated thread waits
 * on three events: quit, renew session and get message. Renewing asks the orchestrator for the
 * broker and server hostnames, creates a session on the broker and registers it with the
 * orchestrator. Each get-message poll then passes message text to the new-message delegate and
 * polls again at once. Errors report the connection as down and schedule a renewal after a delay
 * that grows with repeated failures. Restart and Shutdown stop the thread by setting quit,
 * cancelling any poll in flight and joining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using BELLERO.Client.Common;
using static BELLERO.Client.Common.Common;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using static BELLERO.Client.Common.Configurator;
using static BELLERO.Notify.Logger;
using static BELLERO.Notify.Net;
using static BELLERO.Client.Common.Strings;
using System.Runtime.CompilerServices;

namespace BELLERO.Notify
{
    public class Sbc
    {
        static ILog log = getLogger();
        /// <summary>
        /// Static and replaced with an empty dictionary by every constructor, so all instances
        /// share the last one made.
        /// </summary>
        public static Dictionary<string, int> subscriptionList = null;
        public static string old_user_id = null;

        public delegate void SbcNewMessageDelegateType(String msg);

        public delegate void SbcStatusDelegateType(Boolean state);
        /// <summary>
        /// The synchronized accessors lock the instance. The polling thread writes this value in
        /// DoConfigureSession, while keepAlive reads it from the Notify worker thread.
        /// </summary>
        public string session_id
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            private set { _session_id = value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            get { return _session_id; }
        }

        /// <summary>
        /// Changed only through setState.
        /// </summary>
        public Boolean isConnected { get; private set; }
        private SbcStatusDelegateType statusDelegate;
        private SbcNewMessageDelegateType newMessageDelegate;

        private Thread sbcThread;
        private ManualResetEvent _quitEvent;
        private AutoResetEvent _renewSession;
        private AutoResetEvent _getMessage;
        /// <summary>
        /// Holds a value only while a poll is in flight, so Restart and Shutdown can cancel a
        /// blocked request; otherwise it is null.
        /// </summary>
        CancellationTokenSource cancellationToken;

        string _session_id;
        string sbcHostname;

        int retryTimeout;
        /// <summary>
        /// Makes the first setState report its state even when that equals the initial false.
        /// </summary>
        bool isFirstTimeStartup = true;

        public const int DEFAULT_RETRY_TIMEOUT = 10000;

        /// <summary>
        /// The first slot is always passed an empty string, then come the session id and the last
        /// timestamp. A null timestamp formats as an empty string.
        /// </summary>
        const String GET_AUTH = "{0}sbc/notification?session_id={1}&last_ts={2}";
        const Int32 SHORT_TIMEOUT = 5000;
        const Int32 SBC_PORT = 80;

        /// <summary>
        /// retryTimeout is the base retry delay in milliseconds. _renewSession is set so the
        /// thread's first wakeup creates a session. The thread starts only if the configuration is
        /// complete.
        /// </summary>
        public Sbc(Int32 retryTimeout, SbcStatusDelegateType statusDelegate, SbcNewMessageDelegateType newMessageDelegate)
        {
            log.Info("Sbc Constructor");
            isConnected = false;
            this.retryTimeout = retryTimeout;
            this.statusDelegate = statusDelegate;
            this.newMessageDelegate = newMessageDelegate;
            subscriptionList = new Dictionary<string, int>();

            _quitEvent = new ManualResetEvent(false);
            _renewSession = new AutoResetEvent(true);
            _getMessage = new AutoResetEvent(false);

            Restart();
        }

        /// <summary>
        /// last_ts, the retry delay and the error count live only on this thread and start over
        /// with each new thread. WaitAny favours the lowest index, so quit beats renewal and
        /// renewal beats a pending poll, even if the get-message event was left signalled.
        /// </summary>
        private void SBCThreadMain(Object state)
        {
            string last_ts = null;
            var retryDelay = retryTimeout;
            var errorCounter = 0;
            System.Timers.Timer newTimer = null;
            WaitHandle[] waitHandles = new WaitHandle[] { _quitEvent, _renewSession, _getMessage };
            TimeSpan InfiniteTimeSpan = TimeSpan.FromMilliseconds(-1);
            while (true)
            {
                int waitIndex = WaitHandle.WaitAny(waitHandles, InfiniteTimeSpan);
                try
                {
                    switch (waitIndex)
                    {
                        case 0:
                            // Only the most recent retry timer is disposed here.
                            if (newTimer != null)
                            {
                                newTimer.Stop();
                                newTimer.Dispose();
                            }
                            return;
                        case 1:
                            // last_ts is cleared so the first poll on the new session sends none.
                            DoConfigureSession();
                            last_ts = null;
                            _getMessage.Set();
                            break;
                        case 2:
                            // The connection is reported as up when a poll starts, not when it
                            // returns.
                            if (!isConnected)
                            {
                                setState(true);
                            }
                            cancellationToken = new CancellationTokenSource();
                            // Blocking call that Restart or Shutdown can cancel through the token.
                            String response = Net.doGetUTF8(Net.sbc,
                                String.Format(GET_AUTH, "", session_id, last_ts), false, cancellationToken);
                            cancellationToken = null;

                            // Any successful poll resets the back-off to the base delay.
                            retryDelay = retryTimeout;
                            errorCounter = 0;

                            if (response.Length > 0 && newMessageDelegate != null)
                            {
                                //split message text and last_ts 
                                String[] response_split = response.Split(new char[] { '\u001F' });
                                newMessageDelegate(response_split[0]);
                                last_ts = response_split[1];
                            }
                                
                            // Re-arms itself so the thread polls again immediately.
                            _getMessage.Set();
                            break;
                        default:
                            throw new InvalidOperationException($"wait index out of bound: {waitIndex})");
                    }
                }
                catch (TaskCanceledException)
                {
                    log.Info("task cancelled");
                    _quitEvent.Set();
                }
                catch (Exception ex)
                {
                    // An error while stopping leaves the loop without a retry.
                    if (waitIndex == 0)
                    {
                        break;
                    }

                    log.Error($"Exception in Restart()", ex);
                    setState(false);

                    // A protocol violation is treated as a session that needs renewing. It is
                    // renewed at once, without counting an error or waiting.
                    if (ex != null && ex is WebException && (ex as WebException).Status == WebExceptionStatus.ServerProtocolViolation)
                    {
                        log.Info("Session not valid, renewing");
                        _renewSession.Set();
                    }
                    else
                    {
                        if (ex is WebException && (ex as WebException).Response != null)
                        {
                            if (((ex as WebException).Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                            {
                                // A 401 under PIN authentication breaks out of the while loop.
                                // That ends the thread with no retry until Restart runs again.
                                if (BELLERO.Client.Common.Configurator.config.authenticationType == Config.AUTH_PIN)
                                    break;
                            }
                        }

                        log.Info("Error after apply Retry Timeout");
                        errorCounter++;

                        // With the 10000 ms that Notify passes, errors 1 to 50 wait 10 s. Errors
                        // 51 to 200 wait 6 × 10000 = 60 s, and beyond 200 each waits 60 × 10000 =
                        // 600,000 ms.
                        if (errorCounter > 200)
                        {
                            log.Info("Waiting time 1 hour");
                            retryDelay = retryTimeout * 60;
                        }
                        else if (errorCounter > 50)
                        {
                            log.Info("Waiting time 1 min");
                            retryDelay = retryTimeout * 6;
                        }

                        // One-shot timer that signals renewal when it fires, so every retry
                        // rebuilds the whole session rather than repeating the poll.
                        newTimer = new System.Timers.Timer(retryDelay);
                        newTimer.Elapsed += (sender, ev) => _renewSession.Set();
                        newTimer.AutoReset = false;
                        newTimer.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the polling thread. Any failed request or parse throws into the thread's error
        /// handling, which schedules a retry. The history server is set only when versioning is on
        /// and a non-empty hostname comes back.
        /// </summary>
        private void DoConfigureSession()
        {
            log.Info("Create Session via Orchestrator");
            SbcServerObj sbcBroker = JsonConvert.DeserializeObject<SbcServerObj>(Net.doGetUTF8(Net.orchestrator, SbcServerObj.URI, true, null));
            sbcHostname = sbcBroker.getHostname();
            Net.initSbc(sbcHostname);

            ViewServerObj viewServerBroker = JsonConvert.DeserializeObject<ViewServerObj>(Net.doGetUTF8(Net.orchestrator, ViewServerObj.URI, true, null));
            Net.initViewServer(viewServerBroker.hostname);

            if (Configurator.config.versioningEnabled)
            {
                string historyServerHostname = JsonConvert.DeserializeObject<string>(Net.doGetUTF8(Net.orchestrator, HistoryServerObj.URI, true, null));
                if (historyServerHostname != null && !historyServerHostname.Equals(""))
                {
                    Net.initHistoryServer(historyServerHostname);
                }
            }

            // Sent to the broker set up just above, so Net.initSbc must run first.
            SessionResponse sessionCreateResponse = JsonConvert.DeserializeObject<SessionResponse>(Net.doGetUTF8(Net.sbc, SsSessionCreateObj.URI, true, null));
            session_id = sessionCreateResponse.getSession_id();

            // Registers the broker session with the orchestrator, tagged with the config id.
            // keepAlive repeats this post with a null timestamp.
            string sessionJSON = JsonConvert.SerializeObject(new SbcSession(sbcHostname, sessionCreateResponse.getTimestamp(), sessionCreateResponse.getSession_id(), Configurator.config.id));
            Int64 dummy = 0;
            Net.doPostUTF8(Net.orchestrator, SbcSessionCreateObj.URI, true, sessionJSON, ref dummy, false);
            log.Info("Session ID = " + session_id + " / sbcHostname = " + sbcHostname);
        }

        /// <summary>
        /// Called by the constructor and on configuration reload. It stops any running thread by
        /// setting quit, cancelling a poll in flight and joining. quit is then reset, since
        /// otherwise the new thread would exit on its first wait. Renewal is signalled so the new
        /// thread starts with a fresh session. With an incomplete configuration no thread is
        /// started.
        /// </summary>
        public void Restart()
        {
            try
            {
                log.Info("Thread - Create");
                if (sbcThread != null)
                {
                    log.Info("Thread - Shutdown");
                    setState(false);
                    _quitEvent.Set();
                    if (cancellationToken != null)
                    {
                        cancellationToken.Cancel();
                    }
                    sbcThread.Join();
                    log.Info("Thread - Join");
                }

                if (Configurator.config.IsComplete())
                {
                    log.Info("Thread - Start");
                    _quitEvent.Reset();
                    _renewSession.Set();
                    sbcThread = new Thread(SBCThreadMain);
                    if (sbcThread.Name == null)
                    {
                        sbcThread.Name = "SBC Thread";
                    }
                    sbcThread.Start();
                    log.Info("Thread - Started");
                }
            }
            catch (Exception e)
            {
                log.Error($"Exception in Restart()", e);
            }
        }

        /// <summary>
        /// Same stop sequence as Restart, but without reporting the disconnected state. Does
        /// nothing if no thread was ever started.
        /// </summary>
        public void Shutdown()
        {
            if (sbcThread != null)
            {
                log.Info("Thread - Shutdown");
                _quitEvent.Set();
                if (cancellationToken != null)
                {
                    cancellationToken.Cancel();
                }
                sbcThread.Join();
                log.Info("Thread - Join");
            }
        }

        /// <summary>
        /// Fires the delegate on the first call whatever the state, then only on a real change.
        /// After the first call, a null delegate leaves isConnected unchanged.
        /// </summary>
        private void setState(Boolean state)
        {
            if (isFirstTimeStartup || (statusDelegate != null && isConnected != state))
            {
                isConnected = state;
                statusDelegate?.Invoke(state);
            }
            isFirstTimeStartup = false;
        }


        /// <summary>
        /// Reposts the current session to the orchestrator. A failure is logged and then rethrown,
        /// so the Notify worker logs it too.
        /// </summary>
        public void keepAlive()
        {
            try
            {
                string sessionJSON = JsonConvert.SerializeObject(new SbcSession(sbcHostname, null, session_id, Configurator.config.id));
                Int64 dummy = 0;
                Net.doPostUTF8(Net.orchestrator, SbcSessionCreateObj.URI, true, sessionJSON, ref dummy, false);
            }
            catch (Exception e)
            {
                log.Error($"Exception - keepAlive:", e);
                throw e;
            }
        }
    }

    /// <summary>
    /// Shape of the broker's session-create reply, filled by Json.NET.
    /// </summary>
    public class SessionResponse
    {
        public string session_id = null;
        public string timestamp = null;

        public SessionResponse(String session_id, String timestamp)
        {
            this.session_id = session_id;
            this.timestamp = timestamp;
        }

        public String getSession_id()
        {
            return session_id;
        }

        public void setSession_id(String session_id)
        {
            this.session_id = session_id;
        }

        public String getTimestamp()
        {
            return timestamp;
        }

        public void setTimestamp(String timestamp)
        {
            this.timestamp = timestamp;
        }
    }

    /// <summary>
    /// Serialized for the orchestrator; only the public fields become JSON, not the get and set
    /// methods.
    /// </summary>
    public class SbcSession
    {
        public string sbcHostname = null;
        public string timestamp = null;
        public string sessionId = null;
        public string userId = null;

        public SbcSession(string sbcHostname, string timestamp, string sessionId, string userId)
        {
            this.sbcHostname = sbcHostname;
            this.timestamp = timestamp;
            this.sessionId = sessionId;
            this.userId = userId;
        }

        public string getSbcHostname()
        {
            return sbcHostname;
        }

        public void setSbcHostname(string sbcHostname)
        {
            this.sbcHostname = sbcHostname;
        }

        public string getCreationTime()
        {
            return timestamp;
        }

        public void setCreationTime(string creationTime)
        {
            this.timestamp = creationTime;
        }

        public string getSessionId()
        {
            return sessionId;
        }

        public void setSessionId(string sessionId)
        {
            this.sessionId = sessionId;
        }

        public string getUserId()
        {
            return userId;
        }

        public void setUserId(string userId)
        {
            this.userId = userId;
        }
    }

    /// <summary>
    /// Has no parameterless constructor, so Json.NET builds it through the constructor, matching
    /// JSON names to parameter names. DoConfigureSession reads only the hostname.
    /// </summary>
    public class SbcServerObj
    {
        /// <summary>
        /// Orchestrator path that names the broker.
        /// </summary>
        public static string URI = "/server/sbc";

        private String hostname;

        private String description;

        private int state;

        public SbcServerObj(String hostname, String description, int state)
        {
            this.hostname = hostname;
            this.description = description;
            this.state = state;
        }

        public String getHostname()
        {
            return hostname;
        }

        public void setHostname(String hostname)
        {
            this.hostname = hostname;
        }

        public String getDescription()
        {
            return description;
        }

        public void setDescription(String description)
        {
            this.description = description;
        }

        public int getState()
        {
            return state;
        }

        public void setState(int state)
        {
            this.state = state;
        }
    }
}
