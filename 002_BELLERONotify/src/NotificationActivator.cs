/*
 * Lets a Windows toast activation reach the running process through COM. RegisterComServer writes
 * the per-user LocalServer32 registry entry that names the executable. RegisterComType registers
 * this class for COM clients and stores the callback, and Activate forwards each activation's
 * arguments and user input to that callback. Two static fields hold the callback and the
 * registration cookie for the whole process. UnregisterComType and UnregisterComServer undo the
 * two registrations separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.Win32;

namespace BELLERO.Notify {
    /// <summary>
    /// Exposes a COM-callable object for receiving notification callbacks
    /// </summary>
    [ComSourceInterfaces(typeof(INotificationActivationCallback))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("F5B13FA4-8472-4F82-8A47-515B879006BA")]
    public class NotificationActivator : INotificationActivationCallback {
        /// <summary>
        /// Cookie returned by RegisterTypeForComClients; a non-null value means the type is
        /// currently registered.
        /// </summary>
        private static int? _cookie;
        /// <summary>
        /// Callback stored by RegisterComType; it is kept after UnregisterComType.
        /// </summary>
        private static Action<string, Dictionary<string, string>> _action;
        private static ILog log = Logger.getLogger();

        /// <summary>
        /// Turns the first count input entries into a dictionary keyed by Key. Null data gives a
        /// null dictionary, and duplicate keys make ToDictionary throw ArgumentException. Nothing
        /// runs if no callback was stored.
        /// </summary>
        public void Activate([MarshalAs(UnmanagedType.LPWStr)] string appUserModelId, [MarshalAs(UnmanagedType.LPWStr)] string invokedArgs,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] NOTIFICATION_USER_INPUT_DATA[] data, uint count) {
            _action?.Invoke(invokedArgs, data?.Take((int)count).ToDictionary(x => x.Key, x => x.Value));
        }

        public static void RegisterComServer(Type activatorType, string executablePath, string arguments = null) {
            // Whitespace-only paths are rejected too, also with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(executablePath)) {
                throw new ArgumentNullException("executablePath");
            }
            // arguments are appended right after the closing quote, so the caller must supply a
            // leading space. For example, path app.exe with arguments " -a" gives "app.exe" -a,
            // and null arguments add nothing.
            var serverPath = "\"" + executablePath + "\"" + arguments; 
            // A per-user key under HKEY_CURRENT_USER, addressed by the activator type's GUID
            // attribute value.
            var keyName = @"Software\Classes\CLSID\{" + activatorType.GUID + @"}\LocalServer32";
            using (var subKey = Registry.CurrentUser.OpenSubKey(keyName)) {
                var value = subKey?.GetValue(null) as string;
                // A case-insensitive match of the existing default value skips the write. A
                // missing key leaves value null and falls through to creation.
                if (string.Equals(value, serverPath, StringComparison.OrdinalIgnoreCase)) {
                    return;
                }
            }
            using (var createdKey = Registry.CurrentUser.CreateSubKey(keyName)) {
                createdKey.SetValue(null, serverPath);
            }
        }

        /// <summary>
        /// Unregisters the Local Server COM server. When it is unregistered, the OS
        /// knows not to launch the executable when the COM component is requested.
        /// </summary>
        /// <param name="activatorType">The type of the NotificationActivator.</param>
        public static void UnregisterComServer(Type activatorType) {
            var keyName = @"Software\Classes\CLSID\{" + activatorType.GUID + @"}\LocalServer32";
            using (var subKey = Registry.CurrentUser.OpenSubKey(keyName)) {
                if (subKey == null) {
                    return;
                }
            }
            // Deletes the LocalServer32 key and any subkeys below it; the CLSID key above it stays
            // in place.
            Registry.CurrentUser.DeleteSubKeyTree(keyName);
        }

        public static void RegisterComType(Type activatorType, Action<string, Dictionary<string, string>> action) {
            // A repeat call while registered returns early, and the action passed in that call is
            // ignored.
            if (_cookie != null) {
                return;
            }
            // MultipleUse lets one registered class object serve every activation until it is
            // unregistered.
            _cookie = new RegistrationServices().RegisterTypeForComClients(
                activatorType, 
                RegistrationClassContext.LocalServer,
                RegistrationConnectionType.MultipleUse);
            _action = action;
        }

        public static void UnregisterComType() {
            if (_cookie == null) {
                return;
            }
            // Revokes the registration and clears the cookie so that RegisterComType can register
            // again.
            new RegistrationServices().UnregisterTypeForComClients(_cookie.Value);
            _cookie = null;
        }
    }
}
