using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using log4net;

namespace BELLERO.Notify
{
    static class Program
    {
        private static ILog log = Logger.getLogger();

        /// <summary>
        /// Registers the toast activator, opens the add-in pipes, runs the tray until Exit, then
        /// stops every thread the program started.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                NotificationActivator.RegisterComServer(typeof(NotificationActivator), Application.ExecutablePath);
                NotificationActivator.RegisterComType(typeof(NotificationActivator), CustomApplicationContext.OnActivated);
            }
            catch (Exception e)
            {
                // Toast activation needs Windows COM; the tray runs on without it.
                log.Error("Cannot register the notification activator", e);
            }

            // Nothing else touches IPCommunication before the add-in's first request, and its static
            // constructor is what opens the pipes.
            RuntimeHelpers.RunClassConstructor(typeof(IPCommunication).TypeHandle);

            CustomApplicationContext context = new CustomApplicationContext();
            Application.Run(context);

            log.Info("Tray closed");
            context.notify.close();
            IPCommunication.Shutdown();
            HistoryKeeper.Shutdown();
            try
            {
                NotificationActivator.UnregisterComType();
            }
            catch (Exception e)
            {
                log.Error("Cannot unregister the notification activator", e);
            }
        }
    }
}
