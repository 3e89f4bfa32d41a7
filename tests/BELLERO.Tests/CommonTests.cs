/*
 * Tests the shared client library: saving and loading the config file, validation in the Config
 * constructor, and the DES and AES string helpers. Further tests cover per-view notification
 * throttling, the dialogs that Error.HandleException opens for failed requests, and the JSON form
 * of the pipe requests. The assembly attribute installs CommonTestFramework, which redirects the
 * config folder before any test touches Common. Classes that read or write Configurator.config or
 * the config file share the non-parallel "BELLERO config" collection and call
 * CommonTestHome.Ensure in their constructor. The error tests open real WinForms dialogs, close
 * them from a timer that ticks inside their modal loop, and get genuine HTTP error responses from
 * a one-shot local TCP server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BELLERO.Client.Common;
using Newtonsoft.Json;
using Xunit;

[assembly: TestFramework("BELLERO.Tests.CommonTestFramework", "BELLERO.Tests")]

namespace BELLERO.Tests
{
    [Collection("BELLERO config")]
    public class CommonConfiguratorTests
    {
        /// <summary>
        /// Ensure fails the test if the config path is not under the temp folder, so Save never
        /// writes the user's own file.
        /// </summary>
        public CommonConfiguratorTests() { CommonTestHome.Ensure(); }

        [Fact]
        public void Save_then_Load_round_trips_the_config_with_the_password_DES_encrypted()
        {
            // The thread's UI culture is put back in finally, so whatever the config round trip
            // does to it stays inside this test.
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // The password goes into Config already encrypted; the email is in mixed case and
                // the proxy port is the decimal 3128m, to test how Load returns them.
                var saved = new Config("http://127.0.0.1:8080/tspace", true, false, "42", "alice", "Alice@Example.org",
                    CommonUtil.EncryptString("s3cret pass"), true, "127.0.0.1", 3128m, true, "puser", "ppass", "pdom",
                    new Culture("es"), "10100", false, false, false, true, true, 7, true, true, false, true);
                Configurator.Save(saved);

                string file = File.ReadAllText(Common.configfile_path);
                Assert.DoesNotContain("s3cret pass", file);
                Assert.Contains("password " + saved.password, file);

                Config loaded = Configurator.Load();
                // The base URI comes back with a trailing slash added.
                Assert.Equal(new Uri("http://127.0.0.1:8080/tspace/"), loaded.baseURI);
                Assert.Equal("42", loaded.id);
                Assert.Equal("alice", loaded.user_name);
                Assert.Equal("alice@example.org", loaded.email);
                Assert.Equal("s3cret pass", CommonUtil.DecryptString(loaded.password));
                // The culture name "es" comes back expanded to "es-ES".
                Assert.Equal("es-ES", loaded.culture.GetName());
                Assert.True(loaded.untrusted_cert);
                Assert.False(loaded.httpProtocol);
                Assert.True(loaded.useProxy);
                Assert.Equal("127.0.0.1", loaded.proxy);
                Assert.Equal(3128, loaded.port);
                Assert.Equal("puser", loaded.proxy_user_name);
                Assert.Equal("pdom", loaded.proxy_domain);
                Assert.Equal("10100", loaded.notAskAgain);
                Assert.False(loaded.firstRun);
                Assert.False(loaded.activation);
                Assert.True(loaded.formEnabled);
                Assert.Equal(7, loaded.versionLimits);
                Assert.True(loaded.fullRibbonEnabled);
                Assert.False(loaded.autoHighlightsEnabled);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = ui;
            }
        }

        [Fact]
        public void Load_stops_reading_at_a_bad_value_and_keeps_what_came_before()
        {
            // The third line holds "maybe", which is not a boolean, for useProxy.
            File.WriteAllLines(Common.configfile_path, new[] {
                "id 7", "not_ask_again 1", "useProxy maybe", "user_name bob", "activation False" }, Encoding.UTF8);

            Config loaded = Configurator.Load();

            // Trace: id 7 is read, and not_ask_again 1 is read and comes back as "10000". Reading
            // then stops at "useProxy maybe", so useProxy keeps false, user_name stays null and
            // activation keeps true instead of the later False.
            Assert.Equal("7", loaded.id);
            Assert.Equal("10000", loaded.notAskAgain);
            Assert.False(loaded.useProxy);
            Assert.Null(loaded.user_name);
            Assert.True(loaded.activation);
        }

        [Fact]
        public void Config_refuses_missing_credentials_and_non_http_server_addresses()
        {
            // Only the server address, the user (used as the email too) and the password vary;
            // every other argument is a fixed valid value.
            Func<string, string, string, Config> make = (url, user, password) => new Config(url, false, true, null, user, user,
                password, false, null, 0m, false, null, null, null, new Culture(null), "00000", true, true, true, false,
                false, 0, false, false, false, false);

            // An empty user or an empty password raises LanlerioException with
            // VALIDATION_MISSING_PARM as its message.
            Assert.Equal(Strings.VALIDATION_MISSING_PARM, Assert.Throws<LanlerioException>(() => make("http://127.0.0.1/", "", "pw")).Message);
            Assert.Equal(Strings.VALIDATION_MISSING_PARM, Assert.Throws<LanlerioException>(() => make("http://127.0.0.1/", "bob", "")).Message);
            // Text that is not an absolute URI and an ftp address both get VALIDATION_SERVER_URL;
            // https is accepted and gets a trailing slash.
            Assert.Equal(Strings.VALIDATION_SERVER_URL, Assert.Throws<LanlerioException>(() => make("no address", "bob", "pw")).Message);
            Assert.Equal(Strings.VALIDATION_SERVER_URL, Assert.Throws<LanlerioException>(() => make("ftp://127.0.0.1/", "bob", "pw")).Message);
            Assert.Equal(new Uri("https://127.0.0.1/x/"), make("https://127.0.0.1/x", "bob", "pw").baseURI);
        }
    }

    [Collection("BELLERO config")]
    public class CommonUtilTests
    {
        public CommonUtilTests() { CommonTestHome.Ensure(); }

        [Fact]
        public void DES_and_AES_helpers_decrypt_what_they_encrypt_and_only_with_the_same_key()
        {
            string des = CommonUtil.EncryptString("pässword 1");
            Assert.NotEqual("pässword 1", des);
            Assert.Equal("pässword 1", CommonUtil.DecryptString(des));
            // EncryptString gives the same ciphertext as DES with the built-in key, so the output
            // is deterministic for a given input.
            Assert.Equal(des, CommonUtil.EncryptStringDES("pässword 1", Constants.DES_SECRET_KEY));

            // The DES key here is eight characters long.
            string des2 = CommonUtil.EncryptStringDES("data", "k3yk3yk3");
            Assert.Equal("data", CommonUtil.DecryptStringDES(des2, "k3yk3yk3"));
            // A wrong key may throw, which SafeDecrypt turns into null, or may return other text;
            // either way the plain text must not come back.
            Assert.NotEqual("data", SafeDecrypt(() => CommonUtil.DecryptStringDES(des2, "otherkey")));

            // A 16-character AES key is used, and a newline in the data shows that multi-line text
            // survives the round trip.
            string aes = CommonUtil.EncryptStringAES("multi\nline data", "0123456789abcdef");
            Assert.Equal("multi\nline data", CommonUtil.DecryptStringAES(aes, "0123456789abcdef"));
            Assert.NotEqual("multi\nline data", SafeDecrypt(() => CommonUtil.DecryptStringAES(aes, "fedcba9876543210")));

            // A null input passes through EncryptString as null.
            Assert.Null(CommonUtil.EncryptString(null));
            Assert.Equal("", CommonUtil.DecryptString(""));
        }

        private static string SafeDecrypt(Func<string> decrypt)
        {
            try { return decrypt(); } catch (Exception) { return null; }
        }

        [Fact]
        public void Notifications_of_a_view_are_throttled_to_one_per_90_seconds_and_can_be_switched_off()
        {
            // A fixed user id and a view id made unique by a Guid keep the first call from meeting
            // throttle state left by other tests; the old id is restored in finally.
            string id = Configurator.config.id;
            try
            {
                Configurator.config.id = "throttle-user";
                var view = new CommonUtil.ViewBase("view-" + Guid.NewGuid().ToString("N"), "http://127.0.0.1:9000/vs");
                // Trace with t = 1000000: t is allowed; t+89999 is blocked; t+90000 is allowed, so
                // the 90000 limit is inclusive; t+100000 is blocked, because only 10000 have
                // passed since the last allowed call.
                long t = 1000000;

                Assert.True(CommonUtil.getNotificationEnable(view, t));
                Assert.False(CommonUtil.getNotificationEnable(view, t + 89999));
                Assert.True(CommonUtil.getNotificationEnable(view, t + 90000));
                Assert.False(CommonUtil.getNotificationEnable(view, t + 100000));

                // Switching off blocks the view even long after the window; switching on allows it
                // again at once at t+500000.
                CommonUtil.setNotificationEnable(view, false);
                Assert.False(CommonUtil.getNotificationEnable(view, t + 500000));
                CommonUtil.setNotificationEnable(view, true);
                Assert.True(CommonUtil.getNotificationEnable(view, t + 500000));
            }
            finally
            {
                Configurator.config.id = id;
            }
        }
    }

    [Collection("BELLERO config")]
    public class CommonErrorTests
    {
        public CommonErrorTests() { CommonTestHome.Ensure(); }

        /// <summary>
        /// Each case pairs a status with the Strings key of the expected message; 453 has no key
        /// because the response body itself is shown.
        /// </summary>
        public static IEnumerable<object[]> Codes()
        {
            yield return new object[] { 401, "UNAUTH_COMM_ERROR" };
            yield return new object[] { 450, "DATA_MISSED_COMM_ERROR" };
            yield return new object[] { 462, "DATA_TABLE_MISSED_COMM_ERROR" };
            yield return new object[] { 453, null };
            yield return new object[] { 407, "PROXY_AUTHENTICATION_REQUIRED" };
            yield return new object[] { 463, "UNAUTHORIZED_UPDATE_ERROR" };
            yield return new object[] { 474, "TOO_MANY_USER_ERROR" };
            yield return new object[] { 404, "GENERIC_COMM_ERROR" };
            yield return new object[] { 500, "GENERIC_NEW_ERROR" };
        }

        [Theory]
        [MemberData(nameof(Codes))]
        public void HandleException_shows_the_message_of_each_HTTP_status(int status, string key)
        {
            // The body names the status, so the 453 case can tell it apart.
            WebException e = RequestFailingWith(status, "body of " + status);
            List<Form> shown = ShowAndCollect(() => Error.HandleException(e));

            // Exactly one dialog must open, and its title must be the error title.
            Form box = Assert.Single(shown);
            string expected = key == null ? "body of " + status : Strings.ResourceManager.GetString(key);
            Assert.Equal(expected, MessageBoxText(box));
            Assert.Equal(Strings.ERROR_MSG_TITLE, box.Text);
        }

        [Fact]
        public void HandleException_maps_a_failed_request_to_the_communication_error()
        {
            // A LanlerioException carrying the request-sending text is shown as the generic
            // communication error.
            List<Form> shown = ShowAndCollect(() => Error.HandleException(new LanlerioException(Strings.SENDING_REQUEST_ERROR)));
            Assert.Equal(Strings.GENERIC_COMM_ERROR, MessageBoxText(Assert.Single(shown)));
        }

        [Fact]
        public void HandleException_425_opens_the_pending_registration_form_which_resend_closes()
        {
            WebException e = RequestFailingWith(425, "");
            bool closedByLink = false;
            List<Form> shown = ShowAndCollect(() => Error.HandleException(e), form =>
            {
                LinkLabel link = form.Controls.OfType<LinkLabel>().Single();
                Assert.Equal(Strings.PENDING_REGISTRATION_LINK, link.Text);
                // OnLinkClicked is not public, so it is invoked by reflection with the first link
                // to act as a user's click.
                link.GetType().GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                // This is read before ShowAndCollect closes the form itself, so a true value means
                // the link closed it.
                closedByLink = !form.Visible || form.IsDisposed;
            });

            Assert.IsType<PendingRegistrationForm>(Assert.Single(shown));
            Assert.True(closedByLink);
        }

        private static string MessageBoxText(Form box)
        {
            // The text shown is read from the dialog's private msgbox_text field.
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        /// <summary>
        /// Runs show on this thread; each dialog it opens is recorded, handed to act (or closed) from
        /// a timer that ticks inside the dialog's modal loop.
        /// </summary>
        private static List<Form> ShowAndCollect(Action show, Action<Form> act = null)
        {
            var shown = new List<Form>();
            // A WinForms timer ticks on this thread's message loop, which the modal dialog keeps
            // pumping, so it fires while show is still blocked.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            Exception failure = null;
            timer.Tick += (s, a) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // Forms already recorded are skipped, so act runs only once for each dialog
                    // even if it is still open on the next tick.
                    if (shown.Contains(f)) continue;
                    shown.Add(f);
                    // A failure in act is stored, so the dialog is still closed and the exception
                    // is rethrown on the test thread after show returns.
                    try { if (act != null) act(f); }
                    catch (Exception ex) { failure = ex; }
                    // Closing the dialog ends its modal loop and lets show return.
                    if (f.Visible) f.Close();
                }
            };
            timer.Start();
            try { show(); }
            finally { timer.Stop(); timer.Dispose(); }
            if (failure != null) throw failure;
            return shown;
        }

        /// <summary>
        /// Makes a real HTTP exchange with a one-shot local server that answers with the status, so
        /// the WebException carries an HttpWebResponse as in production.
        /// </summary>
        private static WebException RequestFailingWith(int status, string body)
        {
            // Port 0 lets the system choose a free port, which is then read back from the
            // endpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    // The request headers are read up to the blank line before answering, so the
                    // client has finished sending first.
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                    byte[] content = Encoding.UTF8.GetBytes(body);
                    // Content-Length and Connection: close let the client read the whole body and
                    // know the exchange has ended.
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + " Status\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: "
                        + content.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(content, 0, content.Length);
                }
            });
            server.Start();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/");
                // With no proxy, the request goes straight to the loopback server.
                request.Proxy = null;
                request.Timeout = 10000;
                // HttpWebRequest throws WebException for an error status, so a status that does
                // not fail reaches the next line instead.
                using (request.GetResponse()) { }
                throw new InvalidOperationException("status " + status + " did not fail");
            }
            catch (WebException e)
            {
                return e;
            }
            finally
            {
                // The wait for the server thread is bounded at ten seconds, and the listener is
                // stopped whatever happened.
                server.Join(10000);
                listener.Stop();
            }
        }
    }

    /// <summary>
    /// Requests are written as the add-in's PipeBridge writes them (JsonConvert.SerializeObject of the
    /// request object) and read as IPCommunication reads them: first as ClientRequest for the type,
    /// then again as the class that type expects.
    /// </summary>
    public class CommonRequestTests
    {
        /// <summary>
        /// Serializes as the sender does, reads the type through the base class, then reads the
        /// whole line again as T.
        /// </summary>
        private static T ReadAs<T>(object request, BELLEROGetType expectedType)
        {
            string line = JsonConvert.SerializeObject(request);
            // Each request must serialize to a single line.
            Assert.DoesNotContain("\n", line);
            Assert.Equal(expectedType, JsonConvert.DeserializeObject<ClientRequest>(line).type);
            return JsonConvert.DeserializeObject<T>(line);
        }

        [Fact]
        public void Body_requests_carry_the_callers_text_unchanged()
        {
            // The body holds escaped quotes and must come back exactly, so it is carried as a
            // string rather than parsed.
            const string body = "{\"id\":\"v1\",\"text\":\"a \\\"quoted\\\" value\"}";
            Assert.Equal(body, ReadAs<GenericRequest>(new GenericRequest(BELLEROGetType.EVENT_CREATION, body), BELLEROGetType.EVENT_CREATION).body);
            Assert.Equal(body, ReadAs<ClientLoginRequest>(new ClientLoginRequest(BELLEROGetType.LOGIN, body), BELLEROGetType.LOGIN).body);
            Assert.Equal(body, ReadAs<ClientObjectListUpdateRequest>(new ClientObjectListUpdateRequest(BELLEROGetType.OBJECTLIST_UPDATE, body), BELLEROGetType.OBJECTLIST_UPDATE).body);
            Assert.Equal(body, ReadAs<ClientGetFormRequest>(new ClientGetFormRequest(BELLEROGetType.GET_FORM, body), BELLEROGetType.GET_FORM).body);
            Assert.Equal(body, ReadAs<ClientRecalculateRequest>(new ClientRecalculateRequest(BELLEROGetType.RECALCULATE, body), BELLEROGetType.RECALCULATE).body);
            Assert.Equal(body, ReadAs<ClientGetStockViewRequest>(new ClientGetStockViewRequest(BELLEROGetType.GET_STOCK_VIEW, body), BELLEROGetType.GET_STOCK_VIEW).body);
            Assert.Equal(body, ReadAs<ClientMarketSubscribeRequest>(new ClientMarketSubscribeRequest(BELLEROGetType.TSPACE_SUBSCRIBE, body), BELLEROGetType.TSPACE_SUBSCRIBE).body);
            // DISCONNECT carries only its type.
            Assert.Equal(BELLEROGetType.DISCONNECT, ReadAs<ClientRequest>(new ClientRequest(BELLEROGetType.DISCONNECT), BELLEROGetType.DISCONNECT).type);
        }

        [Fact]
        public void Pull_and_push_requests_carry_their_request_objects()
        {
            // The sequence number 12 comes back as 12L, which the object[] comparison needs
            // because the boxed types must match.
            var pull = ReadAs<ClientPullRequest>(new ClientPullRequest(BELLEROGetType.PULL_LIST,
                new PullRequest("v1", "vs1", new List<string> { "a.csv" }, 12, ObjType.FORM)), BELLEROGetType.PULL_LIST).pullRequest;
            Assert.Equal(new object[] { "v1", "vs1", "a.csv", 12L, ObjType.FORM },
                new object[] { pull.id, pull.viewServer, pull.optionalFilenameList.Single(), pull.clientSeqNum, pull.type });

            var push = ReadAs<ClientPushRequest>(new ClientPushRequest(BELLEROGetType.PUSH,
                JsonConvert.DeserializeObject<PushRequest>("{\"id\":\"v2\",\"viewServer\":\"vs2\",\"description\":\"d\"}")), BELLEROGetType.PUSH).pushRequest;
            Assert.Equal(new[] { "v2", "vs2", "d" }, new[] { push.id, push.viewServer, push.description });
        }

        [Fact]
        public void Subscribe_and_unsubscribe_requests_name_the_view_and_its_server()
        {
            // The subscribe classes name the server field view_server, unlike viewServer in the
            // pull and push objects.
            var sub = ReadAs<ClientSubscribeRequest>(new ClientSubscribeRequest(BELLEROGetType.SUBSCRIBE, "v3", "vs3", ObjType.SNAPSHOT), BELLEROGetType.SUBSCRIBE);
            Assert.Equal(new object[] { "v3", "vs3", ObjType.SNAPSHOT }, new object[] { sub.id, sub.view_server, sub.objType });

            var unsub = ReadAs<ClientUnsubscribeRequest>(new ClientUnsubscribeRequest(BELLEROGetType.UNSUBSCRIBE, "v4", "vs4"), BELLEROGetType.UNSUBSCRIBE);
            Assert.Equal(new[] { "v4", "vs4" }, new[] { unsub.id, unsub.view_server });
        }
    }
}
