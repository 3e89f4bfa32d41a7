using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using Newtonsoft.Json;
using BELLERO.Client.Common;
using Message = BELLERO.Client.Common.Message;

namespace BELLERO.Notify
{
    /// <summary>
    /// The tray: an icon that follows the broker connection, a menu (notification history and its
    /// clearing, about, management console, exit) and balloons for server notifications, which are
    /// also handed on to the add-in through IPCommunication. Owns the Notify instance.
    /// </summary>
    public class CustomApplicationContext : ApplicationContext
    {
        private static ILog log = Logger.getLogger();

        /// <summary>
        /// The running tray, reached by the static calls Notify makes from its worker thread.
        /// </summary>
        private static CustomApplicationContext current;

        private NotifyIcon notifyIcon;
        private ContextMenuStrip menu;
        private ToolStripMenuItem historyItem;
        /// <summary>
        /// Created on the UI thread; calls from other threads are marshalled through it.
        /// </summary>
        private Control uiThread;

        /// <summary>
        /// Shown notifications, newest first, at most config.history_size of them (10 when unset).
        /// </summary>
        private readonly List<string> notificationHistory = new List<string>();

        internal Notify notify;

        public CustomApplicationContext()
        {
            current = this;
            uiThread = new Control();
            uiThread.CreateControl();

            menu = new ContextMenuStrip();
            menu.Renderer = new CustomRenderer();
            historyItem = new ToolStripMenuItem(Strings.NOTIFICATION_HISTORY, Resource.history16);
            historyItem.DropDownOpening += (sender, e) => FillHistoryMenu();
            FillHistoryMenu();
            menu.Items.Add(historyItem);
            menu.Items.Add(new ToolStripMenuItem(Strings.MGMTCONSOLE_LINK, Resource.console16, (sender, e) => OpenManagementConsole()));
            menu.Items.Add(new ToolStripMenuItem(Strings.ABOUT, Resource.information16, (sender, e) => ShowAbout()));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new ToolStripMenuItem(Strings.EXIT, Resource.exit16, (sender, e) => ExitThread()));

            notifyIcon = new NotifyIcon();
            notifyIcon.ContextMenuStrip = menu;
            notifyIcon.BalloonTipClicked += (sender, e) => OnActivated(notifyIcon.Tag as string, null);
            SetStatusIcon(false);
            notifyIcon.Visible = true;

            notify = new Notify(SbcStatus, SbcNewMessage, this);
        }

        /// <summary>
        /// The icon of the size the system uses for small icons: base when connected, yellow when not.
        /// </summary>
        private void SetStatusIcon(bool state)
        {
            int size = SystemInformation.SmallIconSize.Width;
            Icon icon;
            if (size >= 32)
                icon = state ? Resource.base32 : Resource.yellow32;
            else if (size >= 24)
                icon = state ? Resource.base24 : Resource.yellow24;
            else if (size >= 20)
                icon = state ? Resource.base20 : Resource.yellow20;
            else
                icon = state ? Resource.base16 : Resource.yellow16;
            // Hidden while it changes: Mono's X11 tray undocks a shown icon whose image changes.
            bool visible = notifyIcon.Visible;
            notifyIcon.Visible = false;
            notifyIcon.Icon = icon;
            notifyIcon.Text = state ? Strings.NOTIFY_TOOLTIP_CONNECTED : Strings.NOTIFY_TOOLTIP_NOT_CONNECTED;
            notifyIcon.Visible = visible;
        }

        private void OnUiThread(Action action)
        {
            if (uiThread.InvokeRequired)
                uiThread.BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// Broker status delegate (called on the broker thread): the icon follows it and the add-in
        /// is told.
        /// </summary>
        private void SbcStatus(bool state)
        {
            log.Info("Sbc status " + state);
            OnUiThread(() => SetStatusIcon(state));
            IPCommunication.AddNotificationMessage(BELLEROResponseType.SbcResponse, new SbcMessage(state));
            if (state && Configurator.isAuthenticated())
            {
                // Catches up on the events the server recorded while this client was away.
                try
                {
                    Util.searchNewView(FileUtil.ReadNotifyFile());
                }
                catch (Exception e)
                {
                    log.Error("searchNewView failed", e);
                }
            }
        }

        /// <summary>
        /// Broker message delegate: a Message goes on to the add-in under the response type its
        /// notification type calls for and is shown; any other text goes on as a client message.
        /// </summary>
        private void SbcNewMessage(string text)
        {
            log.Info("Sbc message " + text);
            Message message = null;
            try
            {
                message = Message.Deserialize(text);
            }
            catch (JsonException)
            {
            }
            if (message == null)
            {
                IPCommunication.AddNotificationMessage(BELLEROResponseType.PushArtifactResponse, text);
                ShowNotification(Strings.SPREADSHEETSPACE, text, "");
                return;
            }

            string kind;
            switch (message.notificationType)
            {
                case NotificationType.NEW_VIEW:
                    IPCommunication.AddNotificationMessage(BELLEROResponseType.CreateEventResponse, message);
                    kind = "";
                    break;
                case NotificationType.DELETE_METADATA:
                    // The local copies of views the server no longer has go too.
                    try
                    {
                        Util.purgeUnknownViews(message);
                    }
                    catch (Exception e)
                    {
                        log.Error("purgeUnknownViews failed", e);
                    }
                    IPCommunication.AddNotificationMessage(BELLEROResponseType.DeleteMetadataResponse, message);
                    kind = "DELETE_";
                    break;
                case NotificationType.UNLINK_VIEW:
                    IPCommunication.AddNotificationMessage(BELLEROResponseType.DeleteMetadataResponse, message);
                    kind = "UNLINK_";
                    break;
                case NotificationType.DELETED_USER:
                    IPCommunication.AddNotificationMessage(BELLEROResponseType.YouAreDeletedResponse, message);
                    kind = "DELETE_";
                    break;
                default:
                    IPCommunication.AddNotificationMessage(BELLEROResponseType.UpdateEventResponse, message);
                    kind = "UPDATE_";
                    break;
            }

            string objectKind = ObjectKind(message.metadata);
            string title = Text("NOTIFICATION_" + kind + "TITLE_" + objectKind, Strings.NOTIFICATION_TITLE_GENERIC);
            string body = Text("NOTIFICATION_" + kind + "MESSAGE_" + objectKind, Strings.NOTIFICATION_MESSAGE_GENERIC);
            string entry = Text("NOTIFICATION_HISTORY_" + kind + "MESSAGE_" + objectKind, body);
            string from = message.senderMail ?? message.sender;
            ShowNotification(title, body + (string.IsNullOrEmpty(message.description) ? "" : " " + message.description) + (string.IsNullOrEmpty(from) ? "" : " (" + from + ")"), "",
                entry + (string.IsNullOrEmpty(message.description) ? "" : " " + message.description));
        }

        /// <summary>
        /// The object kind the notification strings are keyed by, from the view's metadata.
        /// </summary>
        private static string ObjectKind(string metadata)
        {
            try
            {
                Metadata m = metadata == null ? null : JsonConvert.DeserializeObject<Metadata>(metadata);
                if (m != null)
                {
                    switch (m.excelType)
                    {
                        case ExcelType.FORM: return "FORM";
                        case ExcelType.SHARING: return "SHARING";
                        case ExcelType.SNAPSHOT: return "SNAPSHOT";
                        case ExcelType.COEDIT: return "COEDIT";
                    }
                }
            }
            catch (JsonException)
            {
            }
            return "CONNECTION";
        }

        private static string Text(string key, string fallback)
        {
            return Strings.ResourceManager.GetString(key, Strings.Culture) ?? fallback;
        }

        private void FillHistoryMenu()
        {
            historyItem.DropDownItems.Clear();
            lock (notificationHistory)
            {
                foreach (string entry in notificationHistory)
                {
                    historyItem.DropDownItems.Add(new ToolStripMenuItem(entry, Resource.receive16));
                }
            }
            if (historyItem.DropDownItems.Count > 0)
            {
                historyItem.DropDownItems.Add(new ToolStripSeparator());
            }
            historyItem.DropDownItems.Add(new ToolStripMenuItem(Strings.NOTIFICATION_HISTORY_CLEAR, Resource.clear16, (sender, e) => ClearHistory()));
        }

        private void ClearHistory()
        {
            lock (notificationHistory)
            {
                notificationHistory.Clear();
            }
            FillHistoryMenu();
        }

        private void AddHistory(string entry)
        {
            int size = Configurator.config.history_size > 0 ? Configurator.config.history_size : 10;
            lock (notificationHistory)
            {
                notificationHistory.Insert(0, DateTime.Now.ToString("g") + " " + entry);
                if (notificationHistory.Count > size)
                {
                    notificationHistory.RemoveRange(size, notificationHistory.Count - size);
                }
            }
        }

        /// <summary>
        /// The management console on the configured server.
        /// </summary>
        private string ManagementConsoleAddress
        {
            get
            {
                if (Configurator.config.baseURI == null)
                    return null;
                return new Uri(Configurator.config.baseURI, "/tspace-admin-ng/").ToString();
            }
        }

        private void OpenManagementConsole()
        {
            try
            {
                Process.Start(ManagementConsoleAddress);
            }
            catch (Exception e)
            {
                log.Error("Cannot open the management console " + ManagementConsoleAddress, e);
            }
        }

        private string AboutText
        {
            get
            {
                return Strings.SPREADSHEETSPACE + Environment.NewLine + Strings.VERSION + " " + Assembly.GetExecutingAssembly().GetName().Version
                    + Environment.NewLine + (Configurator.config.email ?? Configurator.config.user_name);
            }
        }

        private void ShowAbout()
        {
            MessageBox.Show(AboutText, Strings.ABOUT, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// A balloon (or toast) was clicked: extra is a link to open when given.
        /// </summary>
        public static void OnActivated(string extra, Dictionary<string, string> input)
        {
            log.Info("Notification activated " + extra);
            if (string.IsNullOrEmpty(extra))
                return;
            try
            {
                Process.Start(extra);
            }
            catch (Exception e)
            {
                log.Error("Cannot open " + extra, e);
            }
        }

        public static void ShowNotification(string title, string text, string extra)
        {
            ShowNotification(title, text, extra, title + ": " + text);
        }

        private static void ShowNotification(string title, string text, string extra, string historyEntry)
        {
            log.Info("Notification: " + title + ": " + text);
            CustomApplicationContext tray = current;
            if (tray == null)
                return;
            tray.AddHistory(historyEntry);
            tray.OnUiThread(() =>
            {
                tray.notifyIcon.Tag = extra;
                tray.notifyIcon.ShowBalloonTip(5000, title, text, ToolTipIcon.Info);
            });
        }

        /// <summary>
        /// Called on the Notify worker at start and after a login: names the account in use.
        /// </summary>
        public static void NotifyStartMessage()
        {
            string account = Configurator.config.email ?? Configurator.config.user_name;
            ShowNotification(Strings.SPREADSHEETSPACE, string.IsNullOrEmpty(account) ? Strings.NOTIFY_TOOLTIP_NOT_CONNECTED : account, "");
        }

        /// <summary>
        /// Hides the icon before the message loop ends.
        /// </summary>
        protected override void ExitThreadCore()
        {
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            base.ExitThreadCore();
        }
    }
}
