/*
 * Starts the notification client and keeps it running. The constructor records the installed
 * version, loads the global and user feature lists and checks credentials. It then builds the Sbc
 * connection, two repeating timers and a background thread. Timers and other code only signal wait
 * handles. The background thread waits on all of them and does the matching work: it reloads
 * configuration and restarts the Sbc connection, shows the start message, sends a keep-alive or
 * launches the upgrader. close stops the thread, then the upgrader process, then the Sbc
 * connection, in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using log4net;
using Newtonsoft.Json;
using BELLERO.Client.Common;
using static BELLERO.Client.Common.Common;
using static BELLERO.Client.Common.Configurator;
using static BELLERO.Notify.Logger;
using static BELLERO.Client.Common.Strings;
using static BELLERO.Notify.Util;

namespace BELLERO.Notify
{
    class Notify
    {
        //sbc system
        static ILog log = getLogger();

        /// <summary>
        /// Manual reset, so once close sets it, it stays signalled and the worker loop sees it on
        /// its next wait.
        /// </summary>
        ManualResetEvent _quitEvent;
        /// <summary>
        /// Starts signalled, so the worker shows the start message on its first pass. Being an
        /// auto-reset event, each later Set shows it once more.
        /// </summary>
        public static AutoResetEvent _doNotifyStartMessage;
        /// <summary>
        /// Starts unsignalled, so the first keep-alive is sent only after a full keep-alive
        /// interval.
        /// </summary>
        AutoResetEvent _doKeepAliveEvent;
        /// <summary>
        /// Starts signalled, so an upgrade check runs as soon as the worker starts and then on each
        /// upgrade timer tick.
        /// </summary>
        AutoResetEvent _doKeepAliveUpgradeEvent;

        //workers
        private readonly System.Timers.Timer _doKeepAliveTimer;
        private readonly System.Timers.Timer _doKeepAliveUpgradeTimer;
        private Thread _worker;
        public static Sbc sbc;

        /// <summary>
        /// 12 * 60 * 60 * 1000 = 43,200,000 ms, which is twelve hours between keep-alives.
        /// </summary>
        public static int keepAliveTimeout = 12 * 60 * 60 * 1000;
        public static int errorTimeout = 60 * 1000;
        /// <summary>
        /// 60,000 ms, so the upgrade timer fires once a minute.
        /// </summary>
        public static int keepAliveUpgradeTimeout = 1 * 60 * 1000;
        /// <summary>
        /// File name only; the constructor places it one folder above the executable.
        /// </summary>
        public static string bellero_version = "Installed_BELLERO_version.txt"; 

        /// <summary>
        /// Each setup step has its own try block. A failed version write, feature load or
        /// credential check is logged and the rest still runs. The Sbc, the events, the timers and
        /// the worker are always created.
        /// </summary>
        public Notify(Sbc.SbcStatusDelegateType sbcStatusDelegate, Sbc.SbcNewMessageDelegateType sbcNewMessageDelegate, CustomApplicationContext application)
        {
            log.Info("==============   BELLERO Notify Launched   ===============");

            try
            {
                // The file goes in the parent of the executable's folder, e.g. exe in X\bin gives
                // X\Installed_BELLERO_version.txt.
                string path_version =
                    Path.Combine(
                    Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).ToString(),
                        bellero_version
                    );

                // Overwritten on every launch with the running version.
                File.WriteAllText(path_version, Common.getVersion().ToString());
            }
            catch (Exception e)
            {
                log.Error("Failed to save current version, upgrader will not be available", e);
            }

            //base setup
            //load global features
            try
            {
                string global_featuresJSON = API.getGlobalFeatures(true);
                Config.SetGlobalFeature(JsonConvert.DeserializeObject<List<Feature>>(global_featuresJSON));
            }
            catch (Exception e)
            {
                log.Error("Failed to load global features...", e);
            }

            // claim session and validate via configurator
            try
            {
                // User features, removal of the installer login file and key generation happen
                // only when validation succeeds. Otherwise a notification is shown and startup
                // continues without them.
                if (API.ValidateCredentials(BELLERO.Client.Common.Configurator.config, BELLERO.Client.Common.Configurator.config.httpProtocol))
                {
                    string privilegesJSON = API.getUserFeatures(true);
                    Config.SetUserFeature(JsonConvert.DeserializeObject<List<Feature>>(privilegesJSON));

                    // Removed only after a successful validation, so a failed validation leaves
                    // the file in place.
                    if (System.IO.File.Exists(loginFromInstaller_path))
                        System.IO.File.Delete(loginFromInstaller_path);


                    if (Util.GenerateKey() == false)
                    {
                        log.Error("Cannot generate WrapKey");
                    }
                }
                else
                {
                    CustomApplicationContext.ShowNotification(
                          BELLERO.Client.Common.Strings.SPREADSHEETSPACE,
                          BELLERO.Client.Common.Strings.UNAUTH_COMM_ERROR,
                          ""
                      );
                }
            }
            catch (Exception e)
            {
                log.Error("Exception BELLERO.Notify Constructor ", e);
            }

            // 10000 is the Sbc base retry delay in milliseconds. The Sbc constructor starts its
            // own polling thread if the configuration is complete.
            sbc = new Sbc(
                10000,
                sbcStatusDelegate,
                sbcNewMessageDelegate
                );

            //event body
            _quitEvent = new ManualResetEvent(false);
            _doNotifyStartMessage = new AutoResetEvent(true);
            _doKeepAliveEvent = new AutoResetEvent(false);
            _doKeepAliveUpgradeEvent = new AutoResetEvent(true);
            // Timer callbacks run on pool threads and only set events, so all real work stays on
            // the worker thread.
            _doKeepAliveTimer = new System.Timers.Timer(keepAliveTimeout);
            _doKeepAliveTimer.Elapsed += (sender, e) => _doKeepAliveEvent.Set();
            _doKeepAliveTimer.AutoReset = true;
            _doKeepAliveTimer.Enabled = true;
            _doKeepAliveUpgradeTimer = new System.Timers.Timer(keepAliveUpgradeTimeout);
            _doKeepAliveUpgradeTimer.Elapsed += (sender, e) => _doKeepAliveUpgradeEvent.Set();
            _doKeepAliveUpgradeTimer.AutoReset = true;
            _doKeepAliveUpgradeTimer.Enabled = true;

            // A background thread, so it does not keep the process alive if close is never called.
            _worker = new Thread(BackgroundWorker);
            _worker.IsBackground = true;
            _worker.Name = "Notify BackgroundWorker";
            _worker.Start();
        }


        /// <summary>
        /// Runs one task per wakeup. WaitAny returns the lowest signalled index, so a configuration
        /// change is handled before anything else and quit is handled last. Each task catches its
        /// own exceptions so the loop keeps running.
        /// </summary>
        void BackgroundWorker(object state)
        {
            WaitHandle[] waitHandles = new WaitHandle[]
            {
                Configurator.configSignal,
                _doNotifyStartMessage,
                _doKeepAliveEvent,
                _doKeepAliveUpgradeEvent,
                _quitEvent
            };
            // -1 ms is an infinite wait, so the loop wakes only when a handle is signalled.
            TimeSpan InfiniteTimeSpan = TimeSpan.FromMilliseconds(-1);
            bool quit = false;
            while (!quit)
            {
                int waitIndex = WaitHandle.WaitAny(waitHandles, InfiniteTimeSpan);
                switch (waitIndex)
                {
                    case 0:
                        try
                        {
                            log.Info("Notify - Reload Configurator");
                            // Reloads the configuration and then restarts the Sbc, so its polling
                            // thread runs again under the reloaded settings.
                            Configurator.config = Configurator.Load();

                            sbc.Restart();
                        }
                        catch (Exception e)
                        {
                            log.Error("Exception in Configurator notification", e);
                        }
                        break;
                    case 1:
                        log.Info("Notify - Start Message");
                        CustomApplicationContext.NotifyStartMessage();
                        break;
                    case 2: //do keep alive
                        try
                        {
                            sbc.keepAlive();
                            log.Info("Exec Keep Alive");
                        }
                        catch (Exception e)
                        {
                            log.Error("Exception in Keep Alive", e);
                        }
                        break;
                    case 3: //do keep alive upgrade
                        try
                        {
                            startUpgrade();
                        }
                        catch (Exception e)
                        {
                            log.Error("Exception in Keep Alive Upgrade", e);
                        }
                        break;
                    case 4:
                        // Leaves the loop; the timers are then stopped and disposed on this
                        // thread, after no more wakeups will be handled.
                        quit = true;
                        break;
                    default:
                        throw new InvalidOperationException($"wait index out of bound: {waitIndex})");
                }
            }

            log.Info($"Notify initiate shutdown");

            //kill both timers
            _doKeepAliveTimer.Stop();
            _doKeepAliveTimer.Dispose();
            _doKeepAliveUpgradeTimer.Stop();
            _doKeepAliveUpgradeTimer.Dispose();
        }

        /// <summary>
        /// Blocks until the worker exits. The worker is joined first, so it cannot launch a new
        /// upgrader after killUpgrade has run. The Sbc thread is stopped last.
        /// </summary>
        public void close()
        {
            log.Info($"Notify shutting down");

            _quitEvent.Set();
            _worker.Join();

            log.Info($"Notify closed");
            log.Info($"Notify stopping upgrade process");
            killUpgrade();
            sbc.Shutdown();
        }

        /// <summary>
        /// Stop followed by Start restarts the interval, so the next keep-alive comes a full twelve
        /// hours from now.
        /// </summary>
        public void ResetKeepAliveTimer()
        {
            log.Info("Keep Alive: Reset notify server Keep Alive Interval!");

            //Reset time
            _doKeepAliveTimer.Stop();
            _doKeepAliveTimer.Start();
        }

        /// <summary>
        /// Kills every process with the upgrader's name and waits up to 20 seconds for each one.
        /// The result of the wait only writes a console line. An exception from any process is
        /// logged and ends the loop.
        /// </summary>
        public static void killUpgrade()
        {
            try
            {
                foreach (Process p in System.Diagnostics.Process.GetProcessesByName(Strings.UPGRADE_PROCESS_NAME))
                {
                    p.Kill();
                    if (!p.WaitForExit(20000)) // Give process 20 seconds to close
                    {
                        Console.WriteLine("waiting for process to end surpassed 20 seconds, process done");
                    }
                }
            }
            catch (Exception e) {
                log.Error("Exception in killUpgrade", e);
            }
        }

        /// <summary>
        /// Launches the installer only when no upgrader process is running, so the once-a-minute
        /// timer does not stack copies. Environment variables in the path are expanded first, and
        /// the process handle is not kept.
        /// </summary>
        public static void startUpgrade()
        {
            try
            {
                if (Process.GetProcessesByName(Strings.UPGRADE_PROCESS_NAME).Length == 0)
                {
                    log.Info("Attempting download of new installer for upgrade-on-startup");
                    Process proc = Process.Start(Environment.ExpandEnvironmentVariables(Strings.INSTALLER_PATH));
                }
            }
            catch (Exception e)
            {
                log.Error("Exception in startUpgrade", e);
            }
        }

        /// <summary>
        /// Kills and then starts, so a fresh upgrader runs even if one was already running. Both
        /// callees log their own exceptions.
        /// </summary>
        public static void restartUpgrade()
        {
            try
            {
                killUpgrade();
                startUpgrade();
            }
            catch (Exception e)
            {
                log.Error("Exception in startUpgrade", e);
            }
        }
    }
}
