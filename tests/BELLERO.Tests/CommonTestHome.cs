using System;
using System.IO;
using BELLERO.Client.Common;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace BELLERO.Tests
{
    /// <summary>
    /// Redirects the config folder before any test of the assembly runs (Mono runs no module
    /// initialisers, and 004 fixes its paths the first time it is touched).
    /// </summary>
    public class CommonTestFramework : XunitTestFramework
    {
        public CommonTestFramework(IMessageSink messageSink) : base(messageSink)
        {
            CommonTestHome.Redirect();
        }
    }

    /// <summary>
    /// Points ApplicationData (XDG_CONFIG_HOME under Mono) at a temp folder while 004 computes its
    /// file paths, which it does once per process, so no test reads or writes the user's real config
    /// file. The variable is restored afterwards so that programs the tests start see the caller's.
    /// Tests that write the config file or Configurator.config join the "BELLERO config" collection.
    /// </summary>
    public static class CommonTestHome
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "bellero-tests-" + Guid.NewGuid().ToString("N"));

        static CommonTestHome()
        {
            Directory.CreateDirectory(Folder);
            string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            FixPaths();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
        }

        public static void Redirect() { }

        public static void Ensure()
        {
            Assert.StartsWith(Folder, FixPaths());
        }

        // Kept apart from the static constructor: Mono runs Common's static initialiser when it
        // compiles a method that reads it, which must happen only after the variable is set.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string FixPaths()
        {
            Assert.StartsWith(Common.configfile_path.Substring(0, Common.configfile_path.Length - "SpreadSheetSpace.conf".Length),
                CommonUtil.file_path);
            return Common.configfile_path;
        }
    }

    [CollectionDefinition("BELLERO config", DisableParallelization = true)]
    public class CommonConfigCollection { }
}
