/*
 * Runs the add-in connector's entry point in-process through reflection and captures what it
 * writes to the console. It checks two behaviours: shutdown_notify ends running processes that
 * carry the notify and upgrade names and reports a count, and malformed argument lists print the
 * usage to standard error and return -1. The process test starts copies of /bin/sleep under those
 * names in a fresh temp folder. It then removes the processes and the folder whether or not its
 * assertions pass.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace BELLERO.Tests
{
    /// <summary>The add-in connector (001) through its Program.Main. In the tray program's
    /// collection: shutdown_notify ends every process of those names, the tray tests' upgrader too.</summary>
    [Collection("Notify")]
    public class AddinConnectorTests
    {
        static int RunMain(string[] args, out string stdout, out string stderr)
        {
            // Main is not public, so it is looked up with NonPublic | Static binding on the type
            // loaded from the AddinConnector assembly.
            MethodInfo main = Assembly.Load("AddinConnector").GetType("BELLERO.Client.AddinConnector.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            TextWriter oldOut = Console.Out, oldErr = Console.Error;
            var o = new StringWriter(); var e = new StringWriter();
            // Both streams are swapped before the call and restored in finally, so output is
            // captured even when Main throws and later tests write to the real console again.
            Console.SetOut(o); Console.SetError(e);
            // args is wrapped in an object[] so Invoke passes it as Main's single string[]
            // parameter rather than spreading the strings; exceptions from Main arrive wrapped in
            // TargetInvocationException.
            try { return (int)main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(oldOut); Console.SetError(oldErr); stdout = o.ToString(); stderr = e.ToString(); }
        }

        // A running program with the process name the connector looks for: a copy of sleep.
        static Process StartNamed(string dir, string name)
        {
            string exe = Path.Combine(dir, name);
            // The process name comes from the executable's file name, so a copy of sleep under the
            // wanted name is found by a search by name.
            File.Copy("/bin/sleep", exe, true);
            // The argument 60 keeps the copy alive for a minute, which is long enough for the
            // connector to end it.
            return Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false });
        }

        [Fact]
        public void ShutdownNotifyEndsNotifyAndUpgradeProcessesAndCountsNotify()
        {
            string dir = Path.Combine(Path.GetTempPath(), "connector-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Process notify = StartNamed(dir, "SpreadSheetSpaceNotify");
            Process upgrade = StartNamed(dir, "SpreadSheetSpaceUpgrade");
            try
            {
                string output, errors;
                int rc = RunMain(new[] { "shutdown_notify" }, out output, out errors);

                Assert.Equal(0, rc);
                Match closed = Regex.Match(output, @"Closed (\d+)");
                Assert.True(closed.Success, output);
                // Only at least one is required, because other processes with the notify name may
                // be running too.
                Assert.True(int.Parse(closed.Groups[1].Value) >= 1, output);
                Assert.True(notify.WaitForExit(5000));
                Assert.True(upgrade.WaitForExit(5000));
            }
            finally
            {
                // Only processes that are still running are killed, so a failed assertion leaves
                // no sleep copies behind and Directory.Delete can remove their executables.
                foreach (var p in new[] { notify, upgrade }) if (!p.HasExited) p.Kill();
                Directory.Delete(dir, true);
            }
        }

        // Arguments separated by '|'; null for none.
        [Theory]
        [InlineData(null)]
        [InlineData("SpreadSheetSpace|attach")]
        [InlineData("|connect")]
        public void WrongArgumentsPrintTheUsageAndReturnMinusOne(string joined)
        {
            string output, errors;
            // The three cases are: no arguments at all, an action "attach" after a prefix, and an
            // empty prefix before "connect".
            int rc = RunMain(joined == null ? new string[0] : joined.Split('|'), out output, out errors);

            Assert.Equal(-1, rc);
            Assert.StartsWith("Usage: AddinConnector.exe ADDIN_DESC_PREFIX ACTION", errors);
            // No "Closed" line shows that no action ran after the usage was printed.
            Assert.DoesNotContain("Closed", output);
        }
    }
}
