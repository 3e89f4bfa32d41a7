// Stand-in for Excel's part in hosting the add-in: it starts the in-memory Excel of stubs/NetOffice,
// loads SpreadSheetSpaceClient.dll, connects it (OnConnection, GetCustomUI + the ribbon's onLoad,
// CTPFactoryAvailable, OnStartupComplete), calls the ribbon callbacks by name as Excel does, and
// services the add-in's WPF dispatcher from its window's message loop (see README, stubs).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Xml.Linq;
using Extensibility;
using NetOffice.ExcelApi;
using NetOffice.OfficeApi;

namespace ExcelHost
{
    public static class Program
    {
        /// <summary>Arguments: workbook files of the stand-in to open; with none, a new workbook.</summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new Application();
            foreach (string file in args)
            {
                app.Workbooks.Open(file);
            }
            if (app.Workbooks.Count == 0)
            {
                app.Workbooks.Add();
            }
            System.Windows.Forms.Application.EnableVisualStyles();
            var host = new AddinHost(app, Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "SpreadSheetSpaceClient.dll"));
            host.Connect();
            System.Windows.Forms.Application.Run(new HostForm(app, host));
            host.Disconnect();
        }
    }

    /// <summary>One COM add-in as Excel loads it, and the ribbon and task panes it gave Excel.</summary>
    public class AddinHost
    {
        public readonly Application App;
        public readonly object Addin;
        public readonly COMAddIn ComAddIn;
        public readonly IRibbonUI RibbonUI = new IRibbonUI();
        public readonly ICTPFactory PaneFactory = new ICTPFactory(null, null);
        public XElement Ribbon;
        bool started;

        public AddinHost(Application app, string dll)
        {
            App = app;
            Type type = Assembly.LoadFrom(dll).GetTypes().First(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).Length > 0
                && typeof(IDTExtensibility2).IsAssignableFrom(t));
            string progId = ((ProgIdAttribute)type.GetCustomAttributes(typeof(ProgIdAttribute), false)[0]).Value;
            Addin = Activator.CreateInstance(type);
            ComAddIn = app.COMAddIns.Register(progId, progId, Addin, on => { if (on) Load(); else Unload(); });
        }

        public void Connect() { ComAddIn.Connect = true; }
        public void Disconnect() { ComAddIn.Connect = false; }

        // Excel's order: OnConnection, the ribbon markup and its onLoad, the task-pane factory,
        // then OnStartupComplete (only at Excel's own start; later connects start from OnConnection).
        void Load()
        {
            Array custom = new object[0];
            var ext = (IDTExtensibility2)Addin;
            ext.OnConnection(App, started ? ext_ConnectMode.ext_cm_AfterStartup : ext_ConnectMode.ext_cm_Startup, ComAddIn, ref custom);
            var ribbon = Addin as IRibbonExtensibility;
            string xml = ribbon == null ? "" : ribbon.GetCustomUI("Microsoft.Excel.Workbook");
            Ribbon = xml == "" ? null : XElement.Parse(xml);
            if (Ribbon != null && Ribbon.Attribute("onLoad") != null)
            {
                Call(Ribbon.Attribute("onLoad").Value, RibbonUI);
            }
            var panes = Addin as ICustomTaskPaneConsumer;
            if (panes != null)
            {
                panes.CTPFactoryAvailable(PaneFactory);
            }
            if (!started)
            {
                ext.OnStartupComplete(ref custom);
            }
            started = true;
        }

        void Unload()
        {
            Array custom = new object[0];
            foreach (var pane in PaneFactory.Panes.ToList())
            {
                pane.Delete();
            }
            ((IDTExtensibility2)Addin).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            Ribbon = null;
        }

        /// <summary>Calls a ribbon callback by its name in the markup; an exception thrown by the
        /// callback is reported, as Excel does, and the control keeps its default.</summary>
        public object Call(string callback, params object[] args)
        {
            MethodInfo m = Addin.GetType().GetMethod(callback, BindingFlags.Public | BindingFlags.Instance);
            if (m == null)
            {
                Console.Error.WriteLine("ribbon callback not found: " + callback);
                return null;
            }
            try
            {
                return m.Invoke(Addin, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine("ribbon callback " + callback + " failed: " + e.InnerException);
                return null;
            }
        }

        /// <summary>Runs the operations queued on this thread's dispatcher, as Excel's message loop
        /// does for the add-in's Dispatcher.BeginInvoke calls.</summary>
        public static void PumpDispatcher()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }
}
