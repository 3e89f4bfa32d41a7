/*
 * Plays the add-in against a real tray: NotifyPipeFixture starts the server, starts the tray
 * logged in as alice, waits until it reports a live connection and has written alice's id, and
 * only then opens the notify pipe. Each test serializes an anonymous object carrying a
 * BELLEROGetType over the client pipe and checks the reply line; some also wait for a matching
 * notify line, inspect files in the tray's data folder, or ask the server directly as bob. Tests
 * share the tray's login and the fixture's notify reader, so a test that logs out must leave a
 * fresh reader behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BELLERO.Client.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELLERO.Tests
{
    // One tray (alice) and one stand-in server for the whole class; every test makes its own views.
    public sealed class NotifyPipeFixture : IDisposable
    {
        /// <summary>
        /// A field initializer, so the server is already up when the constructor starts the tray.
        /// </summary>
        public readonly NotifyHost Host = new NotifyHost();
        public NotifyReader Notify;

        public NotifyPipeFixture()
        {
            Host.StartTray("alice", "alice-pw");
            // Both conditions are needed: the status line in the log shows the tray is connected,
            // and "id u1" in the config shows it logged in and wrote alice's id back.
            NotifyHost.WaitFor(() => Host.Log.Contains("Sbc status True") && Host.Config.Contains("id u1"), 20000, "tray start");
            // Not readonly, because the Logout test replaces it.
            Notify = Host.OpenNotify();
        }

        public void Dispose()
        {
            // The reader goes first, then the host kills the processes and deletes the root.
            Notify.Dispose();
            Host.Dispose();
        }
    }

    // The add-in's side of the pipes: one request line in, one reply line out on PipeClient, and the
    // lines PipeNotify pushes.
    [Collection("Notify")]
    public class NotifyPipeTests : IClassFixture<NotifyPipeFixture>
    {
        readonly NotifyPipeFixture f;
        NotifyHost Host => f.Host;
        /// <summary>
        /// The same loopback port as the server, so requests name the server the tray is configured
        /// for.
        /// </summary>
        string ViewServer => "http://127.0.0.1:" + Host.Port + "/viewserver";

        public NotifyPipeTests(NotifyPipeFixture f)
        {
            this.f = f;
        }

        string Request(object request)
        {
            // Newtonsoft writes the enum values, such as type, as numbers by default.
            return Host.Request(JsonConvert.SerializeObject(request));
        }

        string TempFile(string name, string text)
        {
            // The GUID prefix keeps files apart across tests, and placing them under Root means
            // Dispose removes them.
            string path = Path.Combine(Host.Root, Guid.NewGuid().ToString("N") + name);
            File.WriteAllText(path, text);
            return path;
        }

        object PullRequest(string id)
        {
            // Asks for the Template and Data optional files, with client sequence number 0.
            return new { id = id, viewServer = ViewServer, optionalFilenameList = new[] { "Template", "Data" }, clientSeqNum = 0, type = 1 };
        }

        [Fact]
        public void PushPullAndUpdate_KeepTheVersionsTheAddinReadsBack()
        {
            string data = TempFile("data.csv", "a\tb\n1\t2");
            string template = TempFile("view.api.json", "{\"api\":1}");
            var push = new
            {
                files = new[] { new FileDescpript(data, null, 1, FileType.FULL) },
                optionalFileList = new[] { new FileDescpript(template, "view.api.json", 1, FileType.OPTIONAL) },
                owner = "u1", description = "sales", fromAddin = true, metadata = "{}", clientType = 0, state = 0,
                usersPermission = new[] { new UserPermissionWs("alice@example.com", ViewPermissionType.PUSH_AND_PULL) }
            };
            // Push creates the view from one full data file at sequence 1 plus a template as an
            // optional file.
            JObject pushed = JObject.Parse(Request(new { type = BELLEROGetType.Push, pushRequest = push }));
            Assert.Equal(200, (int)pushed["statusCode"]);
            // Every recipient (alice herself) has a public key, so the files travel encrypted.
            Assert.True((bool)pushed["isEncrypt"]);
            // After the push the local source data file no longer exists.
            Assert.False(File.Exists(data));
            string id = (string)pushed["viewId"];

            // The pull reply carries the sequence number and paths of files the tray wrote;
            // optionalFileName is an array whose first entry holds the template.
            JObject pulled = JObject.Parse(Request(new { type = BELLEROGetType.Pull, pullRequest = PullRequest(id) }));
            Assert.Equal(1, (long)pulled["seqNum"]);
            Assert.Equal("a\tb\n1\t2", File.ReadAllText((string)pulled["fileName"]));
            Assert.Equal("{\"api\":1}", File.ReadAllText((string)pulled["optionalFileName"][0]));

            string data2 = TempFile("data.csv", "a\tb\n3\t4");
            var update = new { id = id, viewServer = ViewServer, files = new[] { new FileDescpript(data2, null, 2, FileType.FULL) }, owner = "u1", clientType = 0, state = 0 };
            // PushEBOR with sequence 2 updates the same view, and the reply lists every
            // recipient's mail.
            JObject updated = JObject.Parse(Request(new { type = BELLEROGetType.PushEBOR, pushRequest = update }));
            Assert.Equal(200, (int)updated["statusCode"]);
            Assert.Equal(new[] { "alice@example.com" }, updated["recipientsMail"].Select(x => (string)x));

            pulled = JObject.Parse(Request(new { type = BELLEROGetType.Pull, pullRequest = PullRequest(id) }));
            Assert.Equal(2, (long)pulled["seqNum"]);
            Assert.Equal("a\tb\n3\t4", File.ReadAllText((string)pulled["fileName"]));

            // PullList returns every version in order; currentSeqNumIndex 1 points at the second
            // entry, version 2, and version 1's csv is still on disk.
            ClientPullListResponse list = JsonConvert.DeserializeObject<ClientPullListResponse>(Request(new { type = BELLEROGetType.PullList, pullRequest = PullRequest(id) }));
            Assert.Equal(new long[] { 1, 2 }, list.versionsInfo.Select(v => v.sequenceNumber));
            Assert.Equal(1, list.currentSeqNumIndex);
            Assert.Equal("a\tb\n1\t2", File.ReadAllText(list.versionsInfo[0].csvPath));
        }

        [Fact]
        public void PushUpdate_AfterAnotherClientsUpdate_RefreshesTheViewAndTellsTheAddin()
        {
            // Unlike the first test this uses state 1 and shares with bob rather than alice.
            string data = TempFile("data.csv", "mine 1");
            var push = new
            {
                files = new[] { new FileDescpript(data, null, 1, FileType.FULL) },
                owner = "u1", description = "both edit", fromAddin = true, metadata = "{}", clientType = 0, state = 1,
                usersPermission = new[] { new UserPermissionWs("bob@example.com", ViewPermissionType.PUSH_AND_PULL) }
            };
            string id = (string)JObject.Parse(Request(new { type = BELLEROGetType.Push, pushRequest = push }))["viewId"];
            // bob sends version 2 first.
            Host.Http("POST", "/viewserver/update/" + id, "bob", "{\"fileList\":[{\"filename\":null,\"sequenceNumber\":2,\"data\":\"" + NotifyHost.Blob("bob 2") + "\",\"type\":0}]}");

            string data2 = TempFile("data.csv", "mine 2");
            var update = new { id = id, viewServer = ViewServer, files = new[] { new FileDescpript(data2, null, 2, FileType.FULL) }, owner = "u1", clientType = 0, state = 1 };
            // alice's update also claims sequence 2, which bob already took, so the tray answers
            // 403.
            Assert.Equal(403, (int)JObject.Parse(Request(new { type = BELLEROGetType.PushEBOR, pushRequest = update }))["statusCode"]);
            // The line is picked out by message.viewId, so lines for other tests' views are
            // skipped; the ?. covers lines without a message.
            JObject line = JObject.Parse(f.Notify.Next(l => (string)JObject.Parse(l)["message"]?["viewId"] == id));
            Assert.Equal((int)BELLEROResponseType.UPDATE, (int)line["type"]);
            // bob's version is the local one now.
            string versions = Directory.GetFiles(Host.DataFolder, "seqnum.txt", SearchOption.AllDirectories).Single(p => Path.GetFileName(Path.GetDirectoryName(p)) == id);
            Assert.Equal("2", File.ReadAllText(versions));
            // Each version keeps its data.csv in a subfolder named by its sequence number.
            Assert.Equal("bob 2", File.ReadAllText(Path.Combine(Path.GetDirectoryName(versions), "2", "data.csv")));
        }

        [Fact]
        public void Subscribe_TellsTheAddinTheLocalVersionAndCountsReferences()
        {
            string id = Host.BobSharesWithAlice("x\ty");
            // Besides the "OK" reply, subscribing pushes an UPDATE line that carries the local
            // version's sequence number and file.
            Assert.Equal("OK", Request(new { type = BELLEROGetType.Subscribe, id = id, view_server = ViewServer, objType = ObjType.Notebook }));
            JObject line = JObject.Parse(f.Notify.Next(l => (string)JObject.Parse(l)["message"]?["viewId"] == id && (int)JObject.Parse(l)["type"] == (int)BELLEROResponseType.UPDATE));
            Assert.Equal(1, (long)line["message"]["seqNum"]);
            Assert.Equal("x\ty", File.ReadAllText((string)line["message"]["fileName"]));

            // Two subscriptions need two unsubscribes; only the third unsubscribe, with no
            // reference left, gets "VIEW NOT SUBSCRIBED".
            Assert.Equal("OK", Request(new { type = BELLEROGetType.Subscribe, id = id, view_server = ViewServer, objType = ObjType.Notebook }));
            Assert.Equal("OK", Request(new { type = BELLEROGetType.Unsubscribe, id = id, view_server = ViewServer }));
            Assert.Equal("OK", Request(new { type = BELLEROGetType.Unsubscribe, id = id, view_server = ViewServer }));
            Assert.Equal("VIEW NOT SUBSCRIBED", Request(new { type = BELLEROGetType.Unsubscribe, id = id, view_server = ViewServer }));
        }

        [Fact]
        public void RetrieveFile_DownloadsTheVersionsTheStoreLacks()
        {
            string id = Host.BobSharesWithAlice("v1");
            // With a second version on the server the tray's store holds neither, so both must be
            // downloaded.
            Host.Http("POST", "/viewserver/update/" + id, "bob", "{\"fileList\":[{\"filename\":null,\"sequenceNumber\":2,\"data\":\"" + NotifyHost.Blob("v2") + "\",\"type\":0}]}");

            // The reply is empty at once, and the downloads finish later, so the test has to poll.
            Assert.Equal("", Request(new { type = BELLEROGetType.RetrieveFile, body = JsonConvert.SerializeObject(new[] { new { id = id, view_server = ViewServer } }) }));
            // This first lookup is overwritten inside WaitFor; the ?? "" only keeps the variable
            // non-null.
            string versions = Directory.GetFiles(Host.DataFolder, "versions.json", SearchOption.AllDirectories).FirstOrDefault(p => Path.GetFileName(Path.GetDirectoryName(p)) == id) ?? "";
            NotifyHost.WaitFor(() =>
            {
                versions = Directory.GetFiles(Host.DataFolder, "versions.json", SearchOption.AllDirectories).FirstOrDefault(p => Path.GetFileName(Path.GetDirectoryName(p)) == id);
                // Ready once versions.json exists and holds two entries keyed by sequence number.
                return versions != null && JsonConvert.DeserializeObject<Dictionary<long, VersionInfo>>(File.ReadAllText(versions)).Count == 2;
            }, 10000, "history versions");
            Dictionary<long, VersionInfo> stored = JsonConvert.DeserializeObject<Dictionary<long, VersionInfo>>(File.ReadAllText(versions));
            Assert.Equal("v1", File.ReadAllText(stored[1].csvPath));
            Assert.Equal("v2", File.ReadAllText(stored[2].csvPath));
        }

        [Fact]
        public void ServerCalls_AnswerWithTheServerReply()
        {
            string id = Host.BobSharesWithAlice("data");
            // These calls relay the server's reply, so only its shape and a known value are
            // checked.
            Assert.Contains("versioning", Request(new { type = BELLEROGetType.Feature }));
            Assert.StartsWith("[", Request(new { type = BELLEROGetType.UserFeature }));
            Assert.Contains("bob@example.com", (string)JObject.Parse(Request(new { type = BELLEROGetType.AddressBook }))["contactList"][0]["emailAddress"]);
            Assert.NotNull(JObject.Parse(Request(new { type = BELLEROGetType.GroupTag }))["groupList"]);

            string browse = JsonConvert.SerializeObject(new BrowseRequest("", 0, 100, new BrowseSorting("description", Sorting.ASC)));
            // One browse body serves both paging calls; the view just shared must appear in the
            // object list.
            Assert.Contains(id, Request(new { type = BELLEROGetType.GetObjectListPaging, body = browse }));
            Assert.Contains("totalViews", Request(new { type = BELLEROGetType.GetPublishedListPaging, body = browse }));
            Assert.Contains(id, Request(new { type = BELLEROGetType.GetBELLEROObjectUpdates, body = "0" }));
            string view = JsonConvert.SerializeObject(new { id = id, view_server = ViewServer, metadata = (string)null });
            Assert.Equal(id, (string)JObject.Parse(Request(new { type = BELLEROGetType.GetViewForm, body = view }))["id"]);
            Assert.Equal(id, (string)JObject.Parse(Request(new { type = BELLEROGetType.GetForm, body = "{\"id\":\"" + id + "\"}" }))["id"]);
            // Of the two addresses only the one with no account comes back, and Single requires
            // exactly one.
            Assert.Equal("nobody@example.com", (string)JObject.Parse(Request(new { type = BELLEROGetType.CheckRecipients, body = "[\"bob@example.com\",\"nobody@example.com\"]" }))["unknownUsers"].Single());

            JArray tickers = JArray.Parse(Request(new { type = BELLEROGetType.Tickers }));
            // The first ticker's isin is reused so both stock requests name one the server knows.
            string isin = (string)tickers[0]["isin"];
            Assert.StartsWith("[", Request(new { type = BELLEROGetType.GetStockView, body = "{\"isin\":\"" + isin + "\"}" }));
            Assert.StartsWith("[", Request(new { type = BELLEROGetType.GetCustomStockView, body = "{\"isin\":\"" + isin + "\"}" }));
        }

        [Fact]
        public void Events_AnswerTheServerTimeOfEachEvent()
        {
            string id = Host.BobSharesWithAlice("data");
            long last = 0;
            // Six event types are sent in this order; each reply is parsed as a number and must be
            // larger than the one before it, so starting last at 0 also requires the first to be
            // positive.
            foreach (BELLEROGetType type in new[] { BELLEROGetType.EventCreate, BELLEROGetType.EventImport, BELLEROGetType.EventRefresh, BELLEROGetType.EventUpdate, BELLEROGetType.EventForm, BELLEROGetType.Unlink })
            {
                long ts = long.Parse(Request(new { type = type, body = "{\"id\":\"" + id + "\"}" }));
                Assert.True(ts > last, type + " answered " + ts);
                last = ts;
            }
        }

        [Fact]
        public void Sharing_LocksForOneUserAtATime()
        {
            string id = Host.BobSharesWithAlice("data");
            // The sharing_id returned here goes in the body of every following sharing call.
            string sharingId = (string)JObject.Parse(Request(new { type = BELLEROGetType.Sharing, body = "{\"view_id\":\"" + id + "\"}" }))["sharing_id"];
            string body = "{\"sharing_id\":\"" + sharingId + "\"}";
            Assert.Equal(id, (string)JObject.Parse(Request(new { type = BELLEROGetType.SharingObject, body = body }))["views"][0]["id"]);

            // alice locks (locker u1) and unlocks (locker null), then bob locks over HTTP and
            // becomes locker u2.
            Assert.Equal("u1", (string)JObject.Parse(Request(new { type = BELLEROGetType.LockSharing, body = body }))["locker_id"]);
            Assert.Equal(JTokenType.Null, JObject.Parse(Request(new { type = BELLEROGetType.UnlockSharing, body = body }))["locker_id"].Type);
            Assert.Equal("u2", (string)JObject.Parse(Host.Http("POST", "/tspace/object/lock", "bob", body))["locker_id"]);
            // While bob holds the lock alice's request comes back as the add-in's error reply.
            Assert.Contains(Strings.EXCEPTION_409, (string)JObject.Parse(Request(new { type = BELLEROGetType.LockSharing, body = body }))["BELLERO_ERROR"]);
        }

        [Fact]
        public void Market_CreatePublishSubscribeAndBrowse()
        {
            // A view created with no files and no permissions.
            var push = new { description = "market view", metadata = "{}", owner = "u1", clientType = 0, state = 1, usersPermission = new object[0] };
            string id = (string)JObject.Parse(Request(new { type = BELLEROGetType.CreateView, pushRequest = push }))["viewId"];
            Assert.NotNull(id);
            // Publishing stores the comment, which GetFormDetail later returns; its body is the
            // bare id, not JSON.
            Assert.Equal(id, (string)JObject.Parse(Request(new { type = BELLEROGetType.Publish, body = "{\"id\":\"" + id + "\",\"comment\":\"hello\"}" }))["id"]);
            // Subscribing and then unsubscribing flips the subscribed flag each time.
            Assert.True((bool)JObject.Parse(Request(new { type = BELLEROGetType.MarketSubscribe, body = "{\"id\":\"" + id + "\"}" }))["subscribed"]);
            Assert.False((bool)JObject.Parse(Request(new { type = BELLEROGetType.MarketUnsubscribe, body = "{\"id\":\"" + id + "\"}" }))["subscribed"]);
            Assert.Equal("hello", (string)JObject.Parse(Request(new { type = BELLEROGetType.GetFormDetail, body = id }))["comment"]);
            string view = JsonConvert.SerializeObject(new { id = id, view_server = ViewServer, metadata = (string)null });
            Assert.Contains(id, Request(new { type = BELLEROGetType.GetMarketView, body = view }));
        }

        [Fact]
        public void UpdateKey_InstallsTheKeyAndUploadsItsPublicHalf()
        {
            // A fresh 2048-bit key; the file holds its XML including the private parameters, and
            // UpdateKey takes the file's path as its body.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
            string path = TempFile("key.xml", rsa.ToXmlString(true));
            Assert.Equal("True", Request(new { type = BELLEROGetType.UpdateKey, body = path }));
            // bob reads alice's public key from the server, which must equal the public-only XML,
            // while the full XML is stored under DataFolder/u1.
            JObject keys = JObject.Parse(Host.Http("POST", "/tspace/publicKeys", "bob", "[\"alice@example.com\"]"));
            Assert.Equal(rsa.ToXmlString(false), (string)keys["publicKeys"][0]["key"]);
            Assert.Equal(rsa.ToXmlString(true), File.ReadAllText(Path.Combine(Host.DataFolder, "u1", "privateKey.xml")));

            // A path with no file behind it yields "False".
            Assert.Equal("False", Request(new { type = BELLEROGetType.UpdateKey, body = Path.Combine(Host.Root, "missing.xml") }));
        }

        [Fact]
        public void Errors_AnswerAsTheCodeSays()
        {
            // A type with no case: an empty reply line.
            Assert.Equal("", Request(new { type = BELLEROGetType.DELETE_FILE }));
            // A server error: the exception text in BELLERO_ERROR.
            string view = JsonConvert.SerializeObject(new { id = "no-such-view", view_server = ViewServer, metadata = (string)null });
            // An unknown view makes the server call fail, and the error text starts with the web
            // status message.
            Assert.StartsWith(Strings.EXCEPTION_WEB_STATUS_CODE, (string)JObject.Parse(Request(new { type = BELLEROGetType.GetViewForm, body = view }))["BELLERO_ERROR"]);
            // A line that is not JSON is sent raw and still gets a BELLERO_ERROR reply.
            Assert.NotNull(JObject.Parse(Host.Request("not json"))["BELLERO_ERROR"]);
            // A request pipe closed before its line: the error reply can't be written, and the tray
            // still answers the next request.
            using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", Path.Combine(Host.Tmp, "CoreFxPipe_PipeClient"), System.IO.Pipes.PipeDirection.InOut))
            {
                // Connects and closes at once without writing a line.
                pipe.Connect(10000);
            }
            // The same request as the first one, showing the tray still answers after the dropped
            // connection.
            Assert.Equal("", Request(new { type = BELLEROGetType.DELETE_FILE }));
        }

        [Fact]
        public void Logout_DropsTheNotifyConnection()
        {
            // After the "LogOut" reply the tray closes its end of the notify pipe, which makes the
            // reader's thread set Closed.
            Assert.Equal("LogOut", Request(new { type = BELLEROGetType.Logout }));
            NotifyHost.WaitFor(() => f.Notify.Closed, 5000, "notify pipe closed");
            // Reopening leaves the fixture with a working reader for whichever tests run after
            // this one.
            f.Notify.Dispose();
            // The tray waits for the add-in again.
            f.Notify = Host.OpenNotify();
        }
    }
}
