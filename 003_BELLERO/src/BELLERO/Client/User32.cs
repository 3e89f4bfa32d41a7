using System;
using System.Runtime.InteropServices;

namespace BELLERO.Client
{
    /// <summary>
    /// Win32 window calls used by the context menu to give the focus back to the window that was
    /// active before a sheet was protected: GetActiveWindow remembers that window, IsWindowFocused
    /// tells whether it still is the foreground window and SetFocus2 brings it back.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
        private static extern IntPtr NativeGetActiveWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);

        private static IntPtr lastActiveWindow = IntPtr.Zero;

        public static IntPtr GetActiveWindow()
        {
            lastActiveWindow = NativeGetActiveWindow();
            return lastActiveWindow;
        }

        public static bool IsWindowFocused()
        {
            return lastActiveWindow != IntPtr.Zero && GetForegroundWindow() == lastActiveWindow;
        }

        public static void SetFocus2()
        {
            if (lastActiveWindow != IntPtr.Zero)
            {
                SetForegroundWindow(lastActiveWindow);
                SetFocus(lastActiveWindow);
            }
        }
    }
}
