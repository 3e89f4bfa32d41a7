// Stand-in for the product's server as the tray program (002_BELLERONotify) reaches it over HTTP:
// this file is the HTTP front (listener on 127.0.0.1, path routing, credential headers) for the
// orchestrator, the broker (SBC), the view server, the history server and the stock API. State
// and answers are in Store.cs.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELLERO.Stubs.Server
{
    /// <summary>An answer: HTTP status, body and optional last-update header.</summary>
    public class Reply
    {
        public int status = 200;
        public string body = "";
        public string header;
        public string headerValue;

        public static Reply Json(object o, int status = 200) { return new Reply { status = status, body = JsonConvert.SerializeObject(o) }; }
        public static Reply Text(string s, int status = 200) { return new Reply { status = status, body = s ?? "" }; }
    }

    /// <summary>One parsed request: method, path with repeated slashes folded, query, body, user.</summary>
    public class Req
    {
        public string method;
        public string path;
        public string query;
        public string body;
        public string userName;
        public string password;

        public string Query(string name)
        {
            foreach (string part in (query ?? "").Split('&'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && Uri.UnescapeDataString(part.Substring(0, eq)) == name)
                    return Uri.UnescapeDataString(part.Substring(eq + 1));
            }
            return null;
        }

        public JToken Json()
        {
            try { return string.IsNullOrWhiteSpace(body) ? null : JToken.Parse(body); }
            catch (JsonException) { throw new HttpError(400, "body is not JSON"); }
        }
    }

    public class HttpError : Exception
    {
        public int status;
        public HttpError(int status, string message) : base(message) { this.status = status; }
    }

    public static class Program
    {
        public const int DEFAULT_PORT = 8765;

        static Store store;

        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DEFAULT_PORT;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.json");

            store = new Store(File.ReadAllText(dataFile), "http://127.0.0.1:" + port);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/ (users from " + dataFile + ")");
            Serve(listener);
            return 0;
        }

        static void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                // One thread per request: broker polls block for a while.
                new Thread(() => Handle(ctx)) { IsBackground = true }.Start();
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            Reply reply;
            Req req = new Req();
            try
            {
                string raw = ctx.Request.RawUrl;
                int q = raw.IndexOf('?');
                req.query = q >= 0 ? raw.Substring(q + 1) : "";
                req.path = Regex.Replace(Uri.UnescapeDataString(q >= 0 ? raw.Substring(0, q) : raw), "/+", "/");
                req.method = ctx.Request.HttpMethod;
                req.userName = ctx.Request.Headers["user_name"];
                req.password = ctx.Request.Headers["password"];
                using (StreamReader sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                    req.body = sr.ReadToEnd();
                reply = Route(req);
            }
            catch (HttpError e)
            {
                reply = Reply.Text(e.Message, e.status);
            }
            catch (Exception e)
            {
                reply = Reply.Text(e.ToString(), 500);
            }
            Console.WriteLine(req.method + " " + req.path + " -> " + reply.status);
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.body ?? "");
                ctx.Response.StatusCode = reply.status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                if (reply.header != null)
                    ctx.Response.Headers[reply.header] = reply.headerValue;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("reply failed: " + e.Message);
            }
        }

        static Reply Route(Req r)
        {
            string p = r.path;
            if (p.StartsWith("/broker/"))
                return Broker(r, p.Substring("/broker".Length));
            if (p.StartsWith("/viewserver/"))
                return ViewServer(r, p.Substring("/viewserver".Length));
            if (p.StartsWith("/history/server/history/object/"))
                return History(r, p.Substring("/history/server/history/object".Length));
            if (p.StartsWith("/stockapi/"))
                return Stock(r, p.Substring("/stockapi".Length));
            if (p.StartsWith("/tspace/"))
                p = p.Substring("/tspace".Length);
            return Orchestrator(r, p);
        }

        static Reply Broker(Req r, string p)
        {
            if (r.method == "GET" && p == "/sbc/session")
                return Reply.Json(store.CreateSession(store.Auth(r)));
            if (r.method == "GET" && p == "/sbc/notification")
                return Reply.Text(store.Poll(r.Query("session_id"), r.Query("last_ts")));
            throw new HttpError(404, "no such broker path " + p);
        }

        static Reply ViewServer(Req r, string p)
        {
            if (r.method != "POST")
                throw new HttpError(404, "no such view server path " + p);
            if (p == "/push")
                return Reply.Json(store.Push(store.Auth(r), r.Json()));
            if (p == "/pull")
                return Reply.Json(store.Pull(store.Auth(r), r.Json()));
            if (p.StartsWith("/update/"))
                return Reply.Json(store.Update(store.Auth(r), p.Substring("/update/".Length), r.Json()));
            throw new HttpError(404, "no such view server path " + p);
        }

        static Reply History(Req r, string p)
        {
            if (r.method == "POST" && p == "/takeHistory")
                return Reply.Json(store.TakeHistory(store.Auth(r), r.Json()));
            if (r.method == "POST" && p == "/takVersion")
                return Reply.Json(store.TakeVersion(store.Auth(r), r.Json()));
            throw new HttpError(404, "no such history path " + p);
        }

        static Reply Stock(Req r, string p)
        {
            if (r.method == "GET" && p == "/stock/tickers")
                return Reply.Json(store.Tickers());
            if (r.method == "POST" && p == "/stockview/coordinates")
                return Reply.Json(store.StockCoordinates(r.Json()));
            throw new HttpError(404, "no such stock path " + p);
        }

        static Reply Orchestrator(Req r, string p)
        {
            string m = r.method;
            if (m == "POST" && p.StartsWith("/authenticate/"))
            {
                // The client reads a refused sign-in from a body that starts with "ERROR".
                try { return Reply.Json(store.Authenticate(store.Auth(r))); }
                catch (HttpError e) when (e.status == 401) { return Reply.Text("ERROR " + e.Message); }
            }
            if (m == "GET" && p == "/object/global/features")
                return Reply.Json(store.globalFeatures);
            if (m == "GET" && p == "/object/user/features")
                return Reply.Json(store.Auth(r).features);
            if (m == "GET" && p == "/object/address/book")
                return Reply.Json(store.AddressBook(store.Auth(r)));
            if (m == "GET" && p == "/object/group/list")
                return Reply.Json(store.Groups(store.Auth(r)));
            if (m == "GET" && p == "/server/sbc")
                return Reply.Json(store.SbcServer(store.Auth(r)));
            if (m == "GET" && p == "/server/view")
                return Reply.Json(store.ViewServerInfo(store.Auth(r)));
            if (m == "GET" && p == "/server/history")
                return Reply.Json(store.HistoryServerInfo(store.Auth(r)));
            if (m == "POST" && p == "/sbc/session")
                return Reply.Text(store.RegisterSession(store.Auth(r), r.Json()));
            if (m == "POST" && p == "/user/key")
                return Reply.Text(store.SaveKey(store.Auth(r), r.Json()));
            if (m == "POST" && p == "/publicKeys")
                return Reply.Json(store.PublicKeys(store.Auth(r), r.Json()));
            if (m == "GET" && p == "/objects")
                return Reply.Json(store.ObjectList(store.Auth(r)));
            if (m == "POST" && p == "/objects")
                return Reply.Json(store.Browse(store.Auth(r), r.Json()));
            if (m == "POST" && p == "/event/notify")
                return store.ObjectUpdates(store.Auth(r), r.Json());
            if (m == "POST" && p.StartsWith("/event/"))
                return store.Event(store.Auth(r), p.Substring("/event/".Length), r.Json());
            if (m == "POST" && p == "/multi/notification")
                return store.MultiNotification(store.Auth(r), r.Json());
            if (m == "POST" && p == "/object/share")
                return Reply.Json(store.Share(store.Auth(r), r.Json()));
            if (m == "POST" && p == "/object/getsharing")
                return Reply.Json(store.GetSharing(store.Auth(r), r.Json()));
            if (m == "POST" && (p == "/object/lock" || p == "/object/unlock"))
                return store.Lock(store.Auth(r), r.Json(), p == "/object/lock");
            if (m == "POST" && p == "/message/validate")
                return Reply.Json(store.ValidateRecipients(store.Auth(r), r.Json()));
            if (m == "POST" && p == "/offline/form/metadata")
                return Reply.Json(store.FormMetadata(store.Auth(r), r.Json()));
            if (m == "POST" && p == "/offline/stock/view/coordinates")
            {
                store.Auth(r);
                return Stock(r, "/stockview/coordinates");
            }
            if (m == "GET" && p.StartsWith("/object/market/"))
                return Reply.Json(store.MarketDetail(p.Substring("/object/market/".Length)));
            if (m == "GET" && p.StartsWith("/object/"))
                return Reply.Json(store.GetView(store.Auth(r), p.Substring("/object/".Length)));
            if (m == "GET" && p.StartsWith("/market/view/listobjs/"))
                return Reply.Json(store.MarketViewList(p.Substring("/market/view/listobjs/".Length)));
            if (m == "POST" && p == "/market/objs")
                return Reply.Json(store.MarketBrowse(store.OptionalAuth(r), r.Json()));
            if (m == "POST" && p == "/market/publish")
                return Reply.Json(store.Publish(store.Auth(r), r.Json()));
            if (m == "POST" && (p == "/market/subscribe" || p == "/market/unsubscribe"))
                return Reply.Json(store.MarketSubscribe(store.Auth(r), r.Json(), p == "/market/subscribe"));
            if (m == "POST" && p == "/market/view/create")
                return Reply.Json(store.CreateMarketView(store.Auth(r), r.Json()));
            throw new HttpError(404, "no such path " + m + " " + p);
        }
    }
}
