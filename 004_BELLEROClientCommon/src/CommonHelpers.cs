/*
 * Shared client settings: per-user file paths under the roaming application-data folder, a mutex
 * name and a signal name, log file names and tutorial view identifiers, along with a field-only
 * record for published views and a lookup of the assembly version.
 */
using System;
using System.IO;
using System.Reflection;

namespace BELLERO.Client.Common
{
    /// <summary>
    /// Field-only data holder with no behaviour; every field starts at its default until set.
    /// </summary>
    public class PublishedViewObj
    {
        public string id;
        public string view_server;
        public UserBase owner;
        public string description;
        public string comment;
        public long publication_time;
        public ClientType client_type;
    }

    public static class Common
    {
        /// <summary>
        /// These paths are resolved once, when the class is first used, from the current user's
        /// ApplicationData folder.
        /// </summary>
        public static readonly String configfile_path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "SpreadSheetSpace.conf");
        public static readonly String license_path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "SpreadSheetSpaceLicense.bin");
        public static readonly String loginFromInstaller_path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "SpreadSheetSpaceInstaller.config");
        public static readonly String loaderUsernameFile_path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "SpreadSheetSpaceLauncher.username");

        /// <summary>
        /// Only names are kept here; nothing in this class creates the mutex or signal.
        /// </summary>
        public static readonly String configMutexName = "SpreadSheetSpaceMutex";
        public static readonly String configSignalName = "SpreadSheetSpaceSignal";

        // Log file names
        public static readonly String clientLogFilename = "clientLog.txt";
        public static readonly String notifyLogFilename = "notifyLog.txt";
        public static readonly String upgradeLogFilename = "upgradeLog.txt";

        // Tutorial witness view name
        public static readonly String tutorialViewId = "2e4ea36d535209d5e2aed02688972f55";
        public static readonly String tutorialViewServer = "5a491d2fb9b5666ea1ec3b46725dd19f.views.example";

        /// <summary>
        /// Reads the version of the assembly that contains this class, and swallows any exception.
        /// </summary>
        public static Version getVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            } catch(Exception) {}

            // Fallback returned on failure, parsing to major, minor, build and revision of 99
            // each.
            return Version.Parse("99.99.99.99");
        }
    }
}
