/*
 * Connects or disconnects COM add-ins in every running Excel instance whose add-in description
 * starts with a given prefix, or else kills two helper processes. Main checks the arguments and
 * calls ActivateInstances. ActivateInstances walks each top-level XLMAIN window and uses
 * EnumChildWindows with EnumChildProc to find an EXCEL7 child. It then gets that window's object
 * through AccessibleObjectFromWindow, reads Application by late binding and wraps it in NetOffice
 * to set Connect on matching add-ins. The exit code is 0 on success and -1 on bad arguments or an
 * exception.
 */
using NetOffice.ExcelApi;
using NetOffice.OfficeApi;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace BELLERO.Client.AddinConnector
{
    partial class Program
    {
        [DllImport("User32")]
        public static extern int GetClassName(int hWnd, StringBuilder lpClassName, int nMaxCount);

        public delegate bool EnumChildCallback(int hwnd, ref int lParam);

        [DllImport("User32")]
        public static extern bool EnumChildWindows(
        int hWndParent, EnumChildCallback lpEnumFunc, ref int lParam);

        [DllImport("User32")]
        public static extern int FindWindowEx(int hwndParent, int hwndChildAfter, string lpszClass, int missing);


        [DllImport("Oleacc.dll")]
        private static extern int AccessibleObjectFromWindow(int hwnd, UInt32 dwObjectID, byte[] riid,
        ref ExcelWindow ptr);

        /// <summary>
        /// Keeps enumeration going by always returning true, so if several children have class
        /// EXCEL7, lParam ends up holding the last one visited.
        /// </summary>
        public static bool EnumChildProc(int hwnd, ref int lParam)
        {
            StringBuilder buf = new StringBuilder(128);
            GetClassName(hwnd, buf, 128);
            if (buf.ToString() == "EXCEL7")
            { lParam = hwnd; }
            return true;
        }
        
       internal static void ActivateInstances(string prefix, bool isConnect)
        {
            const UInt32 OBJID_NATIVEOM = 0xFFFFFFF0;
            int hWndXLMAIN = 0;
            while (true)
            {
                // Passing the previous handle as hwndChildAfter resumes the search after it, and a
                // result of 0 means no more XLMAIN windows, which ends the loop.
                hWndXLMAIN = FindWindowEx(0, hWndXLMAIN, "XLMAIN", 0);
                if (hWndXLMAIN == 0)
                    break;
                // get Excel instance handle
                int iExcel = 0;
                EnumChildCallback ecc = new EnumChildCallback(EnumChildProc);
                // If no EXCEL7 child is found, iExcel stays 0 and this Excel window is skipped.
                EnumChildWindows(hWndXLMAIN, ecc, ref iExcel);
                if (iExcel != 0)
                {
                    Guid IID_IAccessible = new Guid("{00020893-0000-0000-C000-000000000046}");
                    ExcelWindow ex = null;
                    // A non-negative return is treated as success, so any failing window is
                    // silently passed over.
                    if (AccessibleObjectFromWindow(iExcel, OBJID_NATIVEOM, IID_IAccessible.ToByteArray(), ref ex) >= 0)
                    {
                        // get Com Instance
                        object application = ex.GetType().InvokeMember("Application", System.Reflection.BindingFlags.GetProperty, null, ex, null);
                        Application app = new NetOffice.ExcelApi.Application(null, application);
                        NetOffice.OfficeApi.COMAddIns ss = app.COMAddIns;

                        int count = app.COMAddIns.Count;
                        // COMAddIns is indexed from 1, so the loop runs from 1 to Count inclusive.
                        for (int i = 1; i <= count; i++) {
                            NetOffice.OfficeApi.COMAddIn ai = app.COMAddIns[i];
                            // The prefix match is case-sensitive, and every matching add-in in
                            // every instance gets the same Connect value.
                            if (ai.Description.StartsWith(prefix))
                            {
                                Console.WriteLine("Found");
                                if (isConnect)
                                {
                                    ai.Connect = true;
                                }
                                else { 
                                    ai.Connect = false;
                                }
                            }
                            // Each add-in wrapper is disposed whether or not it matched.
                            ai.Dispose();
                        }
                        ss.Dispose();

                    }
                }
            }
        }

        [STAThread]
        static int Main(string[] args)
        {
            // This mode never touches Excel; it only terminates processes by name.
            if ((args.Length == 1) && args[0].Equals("shutdown_notify"))
            {
                Process[] plist = Process.GetProcessesByName("SpreadSheetSpaceNotify");
                int c = 0;
                foreach (Process proc in plist)
                {
                    proc.Kill();
                    // Each process gets up to 20 seconds to exit, and c counts only those that
                    // did; for example, with two processes where one times out, the output is
                    // "Closed 1".
                    if (!proc.WaitForExit(20000))
                    {
                        Console.WriteLine("Failed");
                    }
                    else { c++; }
                }
                Console.WriteLine("Closed " + c);

                // Upgrade processes are killed the same way but are not counted.
                Process[] plistup = Process.GetProcessesByName("SpreadSheetSpaceUpgrade");
                foreach (Process proc in plistup)
                {
                    proc.Kill();
                    if (!proc.WaitForExit(20000))
                    {
                        Console.WriteLine("Failed");
                    }
                }
                return 0;
            }
            // The arguments must be exactly two, with a non-empty prefix and an action of exactly
            // "connect" or "disconnect", case-sensitive.
            if (args.Length != 2 || args[0].Length < 1 || (!args[1].Equals("connect") && !args[1].Equals("disconnect")))
            {
                Console.Error.WriteLine("Usage: AddinConnector.exe ADDIN_DESC_PREFIX ACTION\r\n" 
                    +"       ACTION = { connect | disconnect }\r\n"
                    +"or:\r\n"
                    +"       AddinLoader.exe shutdown_notify");
                return -1;
            }
            
            try
            {
                // Any exception stops the walk and is reported with its stack trace, and add-ins
                // already changed keep their new state.
                ActivateInstances(args[0], args[1].Equals("connect"));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message + "," + e.StackTrace);
                return -1;
            }
            return 0;
        }
    }
}
