using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELLERO.Tests
{
    // The tray program (002) from its Main, against the stand-in server.
    [Collection("Notify")]
    public class NotifyTrayTests
    {
        static bool IsStatus(string line, bool status)
        {
            JObject o = JObject.Parse(line);
            return (int)o["type"] == 2 && (bool)o["message"]["status"] == status;
        }

        [Fact]
        public void Start_SavesFeaturesValidatesAndUploadsTheKey()
        {
            using (NotifyHost host = new NotifyHost())
            {
                host.StartTray("alice", "alice-pw");
                string keyFile = Path.Combine(host.DataFolder, "u1", "privateKey.xml");
                NotifyHost.WaitFor(() => File.Exists(keyFile) && host.Log.Contains("Sbc status True"), 20000, "start");

                Assert.Contains("id u1", host.Config);
                Assert.Contains("email alice@example.com", host.Config);
                // versioning comes from the server's global features.
                Assert.Contains("versioningEnabled True", host.Config);
                // The public half of the key created at start is what the server hands to others.
                string modulus = System.Xml.Linq.XElement.Parse(File.ReadAllText(keyFile)).Element("Modulus").Value;
                JObject keys = JObject.Parse(host.Http("POST", "/tspace/publicKeys", "bob", "[\"alice@example.com\"]"));
                Assert.Contains(modulus, (string)keys["publicKeys"][0]["key"]);
            }
        }

        [Fact]
        public void WrongPassword_ShowsTheUnauthorisedNotificationAndSavesNothing()
        {
            using (NotifyHost host = new NotifyHost())
            {
                host.StartTray("alice", "not-her-password");
                NotifyHost.WaitFor(() => host.Log.Contains("Sbc Constructor"), 20000, "start");

                Assert.Contains("Notification: " + BELLERO.Client.Common.Strings.SPREADSHEETSPACE + ": " + BELLERO.Client.Common.Strings.UNAUTH_COMM_ERROR, host.Log);
                Assert.DoesNotContain("id u1", host.Config);
                Assert.False(Directory.Exists(Path.Combine(host.DataFolder, "u1")));
            }
        }

        [Fact]
        public void Polling_FollowsTheServerAndForwardsItsMessages()
        {
            using (NotifyHost host = new NotifyHost())
            {
                host.StartTray("alice", "alice-pw");
                using (NotifyReader notify = host.OpenNotify())
                {
                    notify.Next(l => IsStatus(l, true), 20000);

                    // bob shares a view with alice: the server queues a message for her session.
                    string id = host.BobSharesWithAlice("a\tb");
                    string line = notify.Next(l => JObject.Parse(l)["message"]?["viewId"]?.ToString() == id);
                    Assert.Equal("NEW_VIEW", (string)JObject.Parse(line)["message"]["notificationType"]);

                    host.StopServer();
                    notify.Next(l => IsStatus(l, false), 20000);
                    // A key update the server cannot take answers False and keeps the old key.
                    string keyFile = Path.Combine(host.DataFolder, "u1", "privateKey.xml");
                    string oldKey = File.ReadAllText(keyFile);
                    string newKey = Path.Combine(host.Root, "key.xml");
                    File.WriteAllText(newKey, new System.Security.Cryptography.RSACryptoServiceProvider(2048).ToXmlString(true));
                    Assert.Equal("False", host.Request(Newtonsoft.Json.JsonConvert.SerializeObject(new { type = BELLERO.Client.Common.BELLEROGetType.UpdateKey, body = newKey })));
                    Assert.Equal(oldKey, File.ReadAllText(keyFile));
                    host.StartServer();
                    // The retry opens a new session after the base delay of 10 s.
                    notify.Next(l => IsStatus(l, true), 30000);
                }
            }
        }

        [Fact]
        public void Reconnect_CatchesUpOnMissedViewsAndPurgesDeletedOnes()
        {
            using (NotifyHost host = new NotifyHost())
            {
                host.StartTray("alice", "alice-pw");
                NotifyHost.WaitFor(() => host.Log.Contains("Sbc status True"), 20000, "start");
                host.StopTray();

                // While the tray is away bob shares a view with alice.
                string id = host.BobSharesWithAlice("missed");

                host.StartTray("alice", "alice-pw");
                Func<string> viewFolder = () => Directory.GetDirectories(host.DataFolder, id, SearchOption.AllDirectories).FirstOrDefault();
                NotifyHost.WaitFor(() => viewFolder() != null && File.Exists(Path.Combine(viewFolder(), "1", "data.csv")), 20000, "catch-up");
                Assert.Equal("missed", File.ReadAllText(Path.Combine(viewFolder(), "1", "data.csv")));
                // The time of the events seen is recorded once they are all handled.
                NotifyHost.WaitFor(() => File.Exists(Path.Combine(host.DataFolder, "u1", "notify.txt")), 10000, "notify time");

                // bob deletes it: the local copy goes.
                host.Http("POST", "/tspace/event/unlink", "bob", "{\"id\":\"" + id + "\"}");
                NotifyHost.WaitFor(() => viewFolder() == null, 10000, "purge");
            }
        }

        [Fact]
        public void Login_ReloadsTheConfigAndRestartsSessionAndUpgrader()
        {
            using (NotifyHost host = new NotifyHost())
            {
                host.StartTray("alice", "alice-pw");
                // The upgrader is started when none runs.
                Func<Process[]> upgraders = () => Process.GetProcessesByName("SpreadSheetSpaceUpgrade")
                    .Where(p => { try { return p.MainModule.FileName == host.UpgraderPath; } catch (Exception) { return false; } }).ToArray();
                NotifyHost.WaitFor(() => upgraders().Length == 1, 20000, "upgrader");
                int first = upgraders()[0].Id;

                using (NotifyReader notify = host.OpenNotify())
                {
                    notify.Next(l => IsStatus(l, true), 20000);
                    string login = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("http://127.0.0.1:" + host.Port + "/tspace", "", 0m, false, false, false, "", false, "alice", "alice-pw", "", 0m, "", "", new BELLERO.Client.Common.Culture(null), false));
                    string reply = host.Request(Newtonsoft.Json.JsonConvert.SerializeObject(new { type = 14, body = login }));
                    Assert.Equal("u1", reply);

                    notify.Next(l => IsStatus(l, false), 20000);
                    // A restart that meets the one still running retries after the base delay of 10 s.
                    notify.Next(l => IsStatus(l, true), 20000);
                }
                NotifyHost.WaitFor(() => host.Log.Contains("Notify - Reload Configurator"), 10000, "config reload");
                // The login restarts the upgrader.
                NotifyHost.WaitFor(() => upgraders().Length == 1 && upgraders()[0].Id != first, 10000, "upgrader restart");

                // A test login of another account answers its id and leaves the tray on alice's.
                string test = Newtonsoft.Json.JsonConvert.SerializeObject(new BELLERO.Client.Common.ClientLogin("http://127.0.0.1:" + host.Port + "/tspace", "", 0m, false, false, false, "", false, "bob", "bob-pw", "", 0m, "", "", new BELLERO.Client.Common.Culture(null), true));
                Assert.Equal("u2", host.Request(Newtonsoft.Json.JsonConvert.SerializeObject(new { type = 14, body = test })));
                Assert.Contains("\"owner\":\"u1\"", host.Request(Newtonsoft.Json.JsonConvert.SerializeObject(new { type = BELLERO.Client.Common.BELLEROGetType.AB_GET_CONTACT })));
            }
        }
    }
}
