// Stand-in for the product's server state behind the tray program (002_BELLERONotify): user
// accounts (read from users.json), views with their owner, recipients and pushed versions, public
// keys, broker sessions with their queued notifications, events, sharing locks, market and stock
// data. Every answer is computed from this state; Program.cs routes the HTTP calls here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BELLERO.Stubs.Server
{
    public class User
    {
        public string user_name, password, email, id, first_name, last_name;
        public JArray features, addressBook, groups;
    }

    public class Version
    {
        public long seq, creation_time;
        public JToken fileList, optionalFileList;
        public string senderMail;
    }

    public class ViewRec
    {
        public string id, view_server, ownerId, description, metadata, comment;
        public long creation_time, lastUpdate, publication_time;
        public int state;
        public bool encrypted, published;
        public List<JObject> recipients = new List<JObject>();   // {mail, permissionType}
        public List<Version> versions = new List<Version>();
        public HashSet<string> subscribers = new HashSet<string>();
        public long NextSeq { get { return versions.Count == 0 ? 0 : versions[versions.Count - 1].seq + 1; } }
    }

    public class Session
    {
        public string id, userId;
        public long created;
        public List<KeyValuePair<long, string>> queue = new List<KeyValuePair<long, string>>();
    }

    public class SharingRec
    {
        public string id, ownerId, lockerId;
        public List<string[]> views = new List<string[]>();     // {user_id, view_id, view_server}
    }

    public class Store
    {
        public const string LAST_UPDATE_FOR_SPACE = "Last-Update-For-Space";
        public const string LAST_UPDATE_FOR_SHEET = "Last-Update-For-Sheet";
        /// <summary>A broker poll with nothing to deliver answers "" after this long (the client gives up at 100 s).</summary>
        public static int IdleWaitMs = 20000;

        readonly object gate = new object();
        readonly string baseAddress;
        public JArray globalFeatures;
        JArray tickers;
        List<User> users = new List<User>();
        Dictionary<string, ViewRec> views = new Dictionary<string, ViewRec>();
        Dictionary<string, JObject> keys = new Dictionary<string, JObject>();
        Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        Dictionary<string, SharingRec> sharings = new Dictionary<string, SharingRec>();
        List<JObject> history = new List<JObject>();
        long lastTs, counter;

        public Store(string data, string baseAddress)
        {
            this.baseAddress = baseAddress;
            JObject d = JObject.Parse(data);
            globalFeatures = (JArray)d["globalFeatures"] ?? new JArray();
            tickers = (JArray)d["tickers"] ?? new JArray();
            users = d["users"].ToObject<List<User>>();
            foreach (User u in users)
            {
                u.features = u.features ?? new JArray();
                u.addressBook = u.addressBook ?? new JArray();
                u.groups = u.groups ?? new JArray();
            }
        }

        string ViewServerHost { get { return baseAddress + "/viewserver"; } }

        long NextTs()
        {
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            lastTs = Math.Max(now, lastTs + 1);
            return lastTs;
        }

        string NewId(string prefix) { return prefix + (++counter); }

        static string S(JToken t, params string[] names)
        {
            if (t is JObject o)
                foreach (string n in names)
                    if (o[n] != null && o[n].Type != JTokenType.Null)
                        return (string)o[n];
            return null;
        }

        User ByMail(string mail) { return users.FirstOrDefault(u => string.Equals(u.email, mail, StringComparison.OrdinalIgnoreCase)); }
        User ById(string id) { return users.FirstOrDefault(u => u.id == id); }

        // ---------------------------------------------------------------- accounts

        public User Auth(Req r)
        {
            User u = OptionalAuth(r);
            if (u == null)
                throw new HttpError(401, "credentials required");
            return u;
        }

        public User OptionalAuth(Req r)
        {
            if (r.userName == null)
                return null;
            User u = users.FirstOrDefault(x => x.user_name == r.userName);
            if (u == null || u.password != r.password)
                throw new HttpError(401, "wrong user name or password");
            return u;
        }

        public object Authenticate(User u)
        {
            return new { userId = u.id, statusCode = 200, email = u.email, message = "OK" };
        }

        static JObject UserBase(User u)
        {
            if (u == null) return null;
            return new JObject { ["id"] = u.id, ["first_name"] = u.first_name, ["last_name"] = u.last_name, ["mail"] = u.email, ["ldap_username"] = u.user_name };
        }

        JObject Contact(User owner, string mail)
        {
            JObject c = owner.addressBook.OfType<JObject>().FirstOrDefault(x => string.Equals((string)x["emailAddress"], mail, StringComparison.OrdinalIgnoreCase));
            User known = ByMail(mail);
            return new JObject
            {
                ["owner"] = owner.id,
                ["firstName"] = c != null ? c["firstName"] : (JToken)known?.first_name,
                ["lastName"] = c != null ? c["lastName"] : (JToken)known?.last_name,
                ["emailAddress"] = mail
            };
        }

        public object AddressBook(User u)
        {
            return new { contactList = u.addressBook.Select(c => Contact(u, (string)c["emailAddress"])).ToList() };
        }

        public object Groups(User u)
        {
            return new
            {
                groupList = u.groups.Select(g => new
                {
                    owner = u.id,
                    name = (string)g["name"],
                    contactList = ((JArray)g["members"] ?? new JArray()).Select(m => Contact(u, (string)m)).ToList()
                }).ToList()
            };
        }

        public object ValidateRecipients(User u, JToken body)
        {
            IEnumerable<string> mails;
            if (body is JArray a) mails = a.Select(x => (string)x);
            else if (body is JObject o) mails = ((JArray)(o["mails"] ?? o["recipients"]) ?? new JArray()).Select(x => (string)x);
            else mails = ((string)body ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            bool pub = globalFeatures.Any(f => (string)f["name"] == "public_registration" && string.Equals((string)f["value"], "True", StringComparison.OrdinalIgnoreCase));
            return new { publicRegistration = pub, unknownUsers = mails.Select(m => m.Trim()).Where(m => ByMail(m) == null).ToList() };
        }

        // ---------------------------------------------------------------- keys

        public string SaveKey(User u, JToken body)
        {
            string key = S(body, "key");
            if (string.IsNullOrEmpty(key))
                return "err1: no key given";
            lock (gate)
                keys[u.id] = new JObject { ["id"] = "key-" + u.id, ["userId"] = u.id, ["userMail"] = u.email, ["creationTime"] = NextTs().ToString(), ["description"] = "", ["key"] = key };
            return "OK";
        }

        JObject KeyFor(string mail)
        {
            User u = ByMail(mail);
            if (u != null && keys.TryGetValue(u.id, out JObject k))
                return (JObject)k.DeepClone();
            return new JObject { ["id"] = null, ["userId"] = u?.id, ["userMail"] = mail, ["creationTime"] = null, ["description"] = null, ["key"] = null };
        }

        public object PublicKeys(User u, JToken body)
        {
            lock (gate)
            {
                List<string> mails;
                if (body is JArray a)
                    mails = a.Select(x => (string)x).ToList();
                else
                {
                    // An update asks by view: the keys of the view's recipients.
                    ViewRec v = Find(S(body, "id"));
                    if (!CanRead(u, v))
                        throw new HttpError(403, "not a reader of this view");
                    mails = v.recipients.Select(p => (string)p["mail"]).ToList();
                }
                return new { publicKeys = mails.Select(KeyFor).ToList() };
            }
        }

        // ---------------------------------------------------------------- views

        ViewRec Find(string id)
        {
            if (id == null || !views.TryGetValue(id, out ViewRec v))
                throw new HttpError(404, "no view " + id);
            return v;
        }

        bool IsRecipient(User u, ViewRec v, bool write)
        {
            return v.recipients.Any(p => string.Equals((string)p["mail"], u.email, StringComparison.OrdinalIgnoreCase)
                                         && (!write || (int?)p["permissionType"] == 1));
        }

        bool CanRead(User u, ViewRec v) { return v.ownerId == u.id || IsRecipient(u, v, false) || v.subscribers.Contains(u.id); }
        bool CanWrite(User u, ViewRec v) { return v.ownerId == u.id || IsRecipient(u, v, true); }

        IEnumerable<User> Audience(ViewRec v)
        {
            HashSet<string> ids = new HashSet<string> { v.ownerId };
            foreach (JObject p in v.recipients)
            {
                User r = ByMail((string)p["mail"]);
                if (r != null) ids.Add(r.id);
            }
            ids.UnionWith(v.subscribers);
            return ids.Select(ById).Where(x => x != null);
        }

        static List<JObject> Permissions(JToken list)
        {
            return (list as JArray ?? new JArray()).OfType<JObject>()
                .Select(p => new JObject { ["mail"] = ((string)p["mail"] ?? "").ToLower(), ["permissionType"] = (int?)p["permissionType"] ?? 0 }).ToList();
        }

        static bool IsEncrypted(JToken files)
        {
            JToken first = (files as JArray)?.FirstOrDefault();
            try
            {
                string data = (string)first?["data"];
                if (data == null) return false;
                return (bool?)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data)))["Encrypt"] ?? false;
            }
            catch (Exception) { return false; }
        }

        /// <summary>Queues the view's change for every user who receives it (not the actor), on
        /// each of their broker sessions and in their event history.</summary>
        void NotifyAudience(ViewRec v, User actor, string type, string role, IEnumerable<User> audience = null)
        {
            long ts = NextTs();
            v.lastUpdate = ts;
            foreach (User r in (audience ?? Audience(v)).ToList())
            {
                if (r.id == actor.id) continue;
                Queue(r.id, Message(v, actor, r, type, ts), ts);
                if (role != null)
                    history.Add(new JObject { ["id"] = NewId("h"), ["view_id"] = v.id, ["viewServer"] = v.view_server, ["recipient_id"] = r.id, ["event_time"] = ts, ["role"] = role });
            }
            Monitor.PulseAll(gate);
        }

        string Message(ViewRec v, User actor, User to, string type, long ts)
        {
            return new JObject
            {
                ["notificationType"] = type, ["sender"] = actor.user_name, ["senderMail"] = actor.email, ["senderId"] = actor.id,
                ["description"] = v.description, ["metadata"] = v.metadata, ["timestamp"] = ts,
                ["viewId"] = v.id, ["viewServer"] = v.view_server, ["clientType"] = 0, ["formId"] = null, ["formServer"] = null,
                ["userId"] = to.id, ["tagged"] = false, ["seqNum"] = v.versions.Count == 0 ? 0 : v.versions.Last().seq, ["fileName"] = null
            }.ToString(Formatting.None);
        }

        void Queue(string userId, string text, long ts)
        {
            foreach (Session s in sessions.Values)
                if (s.userId == userId)
                    s.queue.Add(new KeyValuePair<long, string>(ts, text));
        }

        object PushResponse(ViewRec v, User u, string viewId, int status, string message, bool authorize = true)
        {
            return new
            {
                viewId = viewId, viewServer = v?.view_server ?? ViewServerHost, nextSeqNumAvailable = v?.NextSeq ?? 0,
                statusCode = status, message = message,
                authenticationResponse = new { userId = u.id, statusCode = 200, email = u.email, message = "OK" },
                authorizationResponse = new { authorize = authorize, message = message, statusCode = status }
            };
        }

        Version NewVersion(User u, JToken body)
        {
            JArray files = body["fileList"] as JArray ?? new JArray();
            long seq = files.Count == 0 ? 0 : files.Max(f => (long?)f["sequenceNumber"] ?? 0);
            return new Version { seq = seq, creation_time = NextTs(), fileList = files, optionalFileList = body["optionalFileList"], senderMail = u.email };
        }

        public object Push(User u, JToken body)
        {
            lock (gate)
            {
                string id = S(body, "id");
                if (id != null && views.ContainsKey(id))
                    return PushResponse(views[id], u, id, 409, "view " + id + " exists");
                ViewRec v = new ViewRec
                {
                    id = id ?? NewId("v"), view_server = ViewServerHost, ownerId = u.id, description = S(body, "description"),
                    metadata = S(body, "metadata"), recipients = Permissions(body["usersPermission"]), creation_time = NextTs(),
                    encrypted = IsEncrypted(body["fileList"])
                };
                v.versions.Add(NewVersion(u, body));
                views[v.id] = v;
                NotifyAudience(v, u, "NEW_VIEW", "NEW_VIEW");
                return PushResponse(v, u, v.id, 200, "OK");
            }
        }

        public object Update(User u, string id, JToken body)
        {
            lock (gate)
            {
                if (!views.TryGetValue(id, out ViewRec v))
                    return PushResponse(null, u, id, 404, "no view " + id);
                if (!CanWrite(u, v))
                    return PushResponse(v, u, id, 401, "no push permission on view " + id, false);
                JArray files = body["fileList"] as JArray;
                if (files == null || files.Count == 0)
                    return PushResponse(v, u, id, 400, "no files");
                // Stale: another client already pushed this sequence number.
                long last = (long?)files.Last["sequenceNumber"] ?? 0;
                if (last < v.NextSeq)
                    return PushResponse(v, u, id, 403, "sequence number " + last + " already used");
                v.versions.Add(NewVersion(u, body));
                v.encrypted = IsEncrypted(files);
                v.metadata = S(body, "metadata") ?? v.metadata;
                v.description = S(body, "description") ?? v.description;
                List<User> before = Audience(v).ToList();
                if (v.ownerId == u.id && body["usersPermission"] is JArray)
                    v.recipients = Permissions(body["usersPermission"]);
                List<User> added = Audience(v).Where(x => !before.Any(b => b.id == x.id)).ToList();
                NotifyAudience(v, u, "CHANGE_RECIPIENTS", "CHANGE_RECIPIENT", added);
                NotifyAudience(v, u, "UPDATE_VIEW", "UPDATE", Audience(v).Where(x => !added.Contains(x)));
                return PushResponse(v, u, id, 200, "OK");
            }
        }

        object PullResponse(string id, IEnumerable<Version> list, bool template, long seq, int status, string message)
        {
            List<Version> vs = list.ToList();
            return new
            {
                id = id,
                fileList = vs.SelectMany(x => (x.fileList as JArray ?? new JArray()).Children()).ToList(),
                optionalFileList = template && vs.Count > 0 ? vs.Last().optionalFileList : null,
                seqNum = seq, statusCode = status, message = message
            };
        }

        public object Pull(User u, JToken body)
        {
            lock (gate)
            {
                string id = S(body, "id");
                if (id == null || !views.TryGetValue(id, out ViewRec v))
                    return PullResponse(id, new Version[0], false, 0, 404, "no view " + id);
                if (!CanRead(u, v))
                    return PullResponse(id, new Version[0], false, 0, 403, "not a reader of view " + id);
                bool template = ((body["optionalFilenameList"] as JArray) ?? new JArray()).Any(x => (string)x == "Template");
                long clientSeq = (long?)body["clientSeqNum"] ?? 0;
                // Versions the client lacks, starting from the last one that holds a full file
                // (FileType 0); an up-to-date client gets no files.
                List<Version> newer = v.versions.Where(x => clientSeq <= 0 || x.seq > clientSeq).ToList();
                int full = newer.FindLastIndex(x => (x.fileList as JArray ?? new JArray()).Any(f => (int?)f["type"] == 0));
                if (full > 0) newer = newer.Skip(full).ToList();
                long seq = v.versions.Count == 0 ? 0 : v.versions.Last().seq;
                return PullResponse(id, newer, template, seq, 200, "OK");
            }
        }

        public object TakeHistory(User u, JToken body)
        {
            lock (gate)
            {
                string id = S(body, "id");
                if (id == null || !views.TryGetValue(id, out ViewRec v))
                    return new object[0];
                if (!CanRead(u, v))
                    throw new HttpError(403, "not a reader of view " + id);
                return v.versions.Select(x => new { view_id = v.id, view_server = v.view_server, version_number = x.seq, creation_time = x.creation_time, sender = x.senderMail }).ToList();
            }
        }

        public object TakeVersion(User u, JToken body)
        {
            lock (gate)
            {
                ViewRec v = Find(S(body["viewObj"], "id"));
                if (!CanRead(u, v))
                    throw new HttpError(403, "not a reader of view " + v.id);
                long from = (long?)body["requiredVersion"] ?? 0, to = (long?)body["fromVersion"] ?? 0;
                if (to < from) to = from;
                return new
                {
                    pullResponses = v.versions.Where(x => x.seq >= from && x.seq <= to)
                        .Select(x => PullResponse(v.id, new[] { x }, true, x.seq, 200, "OK")).ToList()
                };
            }
        }

        JObject CommonViewObj(ViewRec v)
        {
            JToken meta = null;
            try { meta = v.metadata == null ? null : JToken.Parse(v.metadata); } catch (JsonException) { }
            return new JObject
            {
                ["id"] = v.id, ["owner"] = UserBase(ById(v.ownerId)),
                ["usersPermissionObj"] = new JArray(v.recipients.Select(p => new JObject { ["user"] = UserBase(ByMail((string)p["mail"])), ["userPermission"] = p })),
                ["creation_time"] = v.creation_time, ["view_server"] = v.view_server, ["description"] = v.description,
                ["metadata"] = meta, ["encrypted"] = v.encrypted, ["clientType"] = 0, ["state"] = v.state, ["category"] = 0
            };
        }

        public object ObjectList(User u)
        {
            lock (gate)
                return views.Values.Where(v => CanRead(u, v)).Select(v => new { id = v.id, view_server = v.view_server, clientType = 0, metadata = v.metadata }).ToList();
        }

        /// <summary>Filter (description or owner mail contains it), sort, then offset/fetch.</summary>
        static List<T> Page<T>(IEnumerable<T> all, JToken req, Func<T, string> text, Func<T, string, IComparable> key, out int total)
        {
            string filter = S(req, "filter");
            List<T> list = all.Where(x => string.IsNullOrEmpty(filter) || (text(x) ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            JToken sorting = req?["sorting"];
            string column = S(sorting, "column");
            JToken dir = sorting is JObject ? sorting["sorting"] : null;
            bool desc = dir != null && ((dir.Type == JTokenType.Integer && (int)dir == 1) || (string)dir == "DESC");
            list = (desc ? list.OrderByDescending(x => key(x, column)) : list.OrderBy(x => key(x, column))).ToList();
            total = list.Count;
            int offset = (int?)req?["offset"] ?? 0, fetch = (int?)req?["fetch"] ?? 0;
            return list.Skip(offset).Take(fetch > 0 ? fetch : int.MaxValue).ToList();
        }

        IComparable ViewKey(ViewRec v, string column)
        {
            switch (column)
            {
                case "description": return v.description ?? "";
                case "id": return v.id;
                case "owner": return ById(v.ownerId)?.email ?? "";
                case "publication_time": return v.publication_time;
                case "last_update": return v.lastUpdate;
                default: return v.creation_time;
            }
        }

        string ViewText(ViewRec v) { return v.description + " " + v.comment + " " + ById(v.ownerId)?.email; }

        public object Browse(User u, JToken req)
        {
            lock (gate)
            {
                List<ViewRec> page = Page(views.Values.Where(v => CanRead(u, v)), req, ViewText, ViewKey, out int total);
                return new { totalViews = total, views = page.Select(CommonViewObj).ToList() };
            }
        }

        public JObject GetView(User u, string idAndServer)
        {
            lock (gate)
            {
                ViewRec v = Find(idAndServer.Split('&')[0]);
                if (!CanRead(u, v))
                    throw new HttpError(403, "not a reader of view " + v.id);
                return CommonViewObj(v);
            }
        }

        public object FormMetadata(User u, JToken body)
        {
            JObject o = GetView(u, S(body, "id", "viewId", "view_id") ?? "");
            return new { id = o["id"], view_server = o["view_server"], description = o["description"], metadata = o["metadata"] };
        }

        // ---------------------------------------------------------------- events

        static long Number(JToken body, params string[] names)
        {
            if (body == null) return 0;
            if (body.Type == JTokenType.Integer || body.Type == JTokenType.Float) return (long)body;
            if (body.Type == JTokenType.String) { long.TryParse((string)body, out long n); return n; }
            foreach (string n in names)
                if (body is JObject o && o[n] != null && o[n].Type != JTokenType.Null) return (long)o[n];
            return 0;
        }

        public Reply ObjectUpdates(User u, JToken body)
        {
            lock (gate)
            {
                long ts = Number(body, "timestamp", "last_update", "lastUpdate");
                List<ViewRec> mine = views.Values.Where(v => CanRead(u, v)).ToList();
                Reply r = Reply.Json(mine.Where(v => v.lastUpdate > ts).Select(CommonViewObj).ToList());
                r.header = LAST_UPDATE_FOR_SPACE;
                r.headerValue = Math.Max(ts, mine.Select(v => v.lastUpdate).DefaultIfEmpty(0).Max()).ToString();
                return r;
            }
        }

        public Reply MultiNotification(User u, JToken body)
        {
            lock (gate)
            {
                long ts = Number(body, "timestamp");
                List<JObject> mine = history.Where(h => (string)h["recipient_id"] == u.id && (long)h["event_time"] > ts).ToList();
                Reply r = Reply.Json(mine);
                r.header = LAST_UPDATE_FOR_SPACE;
                r.headerValue = Math.Max(ts, mine.Select(h => (long)h["event_time"]).DefaultIfEmpty(0).Max()).ToString();
                return r;
            }
        }

        /// <summary>creation, import, refresh, update, form, unlink: recorded with their time, which
        /// comes back in the sheet header. Unlink by the owner deletes the view and tells its
        /// recipients; unlink by a recipient drops them from the view.</summary>
        public Reply Event(User u, string kind, JToken body)
        {
            string[] kinds = { "creation", "import", "refresh", "update", "form", "unlink" };
            if (!kinds.Contains(kind))
                throw new HttpError(404, "no event " + kind);
            lock (gate)
            {
                string id = S(body, "id", "viewId", "view_id");
                if (kind == "unlink" && id != null && views.TryGetValue(id, out ViewRec v))
                {
                    if (v.ownerId == u.id)
                    {
                        NotifyAudience(v, u, "DELETE_METADATA", null);
                        views.Remove(id);
                    }
                    else
                    {
                        v.recipients.RemoveAll(p => string.Equals((string)p["mail"], u.email, StringComparison.OrdinalIgnoreCase));
                        v.subscribers.Remove(u.id);
                    }
                }
                long t = NextTs();
                Reply r = Reply.Json(new { @event = kind, viewId = id, userId = u.id, timestamp = t });
                r.header = LAST_UPDATE_FOR_SHEET;
                r.headerValue = t.ToString();
                return r;
            }
        }

        // ---------------------------------------------------------------- broker

        public object SbcServer(User u) { return new { hostname = baseAddress + "/broker/", description = "broker", state = 0 }; }
        public object ViewServerInfo(User u) { return new { hostname = ViewServerHost, state = 0 }; }

        public string HistoryServerInfo(User u)
        {
            bool on = globalFeatures.Any(f => (string)f["name"] == "versioning" && string.Equals((string)f["value"], "True", StringComparison.OrdinalIgnoreCase));
            return on ? baseAddress : "";
        }

        public object CreateSession(User u)
        {
            lock (gate)
            {
                Session s = new Session { id = NewId("s"), userId = u.id, created = NextTs() };
                sessions[s.id] = s;
                return new { session_id = s.id, timestamp = s.created.ToString() };
            }
        }

        public string RegisterSession(User u, JToken body)
        {
            lock (gate)
            {
                string id = S(body, "sessionId");
                if (id == null || !sessions.TryGetValue(id, out Session s) || s.userId != u.id)
                    throw new HttpError(404, "no session " + id + " for " + u.user_name);
                return "OK";
            }
        }

        /// <summary>Long-poll: the oldest message after last_ts as text + U+001F + its time, or ""
        /// when nothing arrives within IdleWaitMs.</summary>
        public string Poll(string sessionId, string lastTs)
        {
            lock (gate)
            {
                if (sessionId == null || !sessions.TryGetValue(sessionId, out Session s))
                    throw new HttpError(404, "no session " + sessionId);
                long.TryParse(lastTs, out long last);
                s.queue.RemoveAll(m => m.Key <= last);
                DateTime end = DateTime.UtcNow.AddMilliseconds(IdleWaitMs);
                while (s.queue.Count == 0)
                {
                    int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                    if (left <= 0 || !sessions.ContainsKey(sessionId))
                        return "";
                    Monitor.Wait(gate, left);
                }
                return s.queue[0].Value + "\u001F" + s.queue[0].Key;
            }
        }

        // ---------------------------------------------------------------- sharing

        SharingRec FindSharing(JToken body)
        {
            string id = S(body, "sharing_id");
            if (id == null || !sharings.TryGetValue(id, out SharingRec s))
                throw new HttpError(404, "no sharing " + id);
            return s;
        }

        JObject SharingJson(SharingRec s)
        {
            string vs = ViewServerHost;
            return new JObject
            {
                ["sharing_id"] = s.id, ["sharing_view_server"] = vs, ["sharing_viewserver"] = vs,
                ["owner_id"] = s.ownerId, ["locker_id"] = s.lockerId, ["owner"] = UserBase(ById(s.ownerId)),
                ["sharingViewsObj"] = new JArray(s.views.Select(x => new JObject
                {
                    ["viewSharing"] = new JObject { ["sharing_id"] = s.id, ["sharing_view_server"] = vs, ["user_id"] = x[0], ["view_id"] = x[1], ["view_server"] = x[2] },
                    ["user"] = UserBase(ById(x[0]))
                })),
                ["views"] = new JArray(s.views.Select(x => new JObject { ["id"] = x[1], ["viewserver"] = x[2], ["user_id"] = x[0], ["mail"] = ById(x[0])?.email ?? "" }))
            };
        }

        /// <summary>Joins the caller's view to a sharing, creating the sharing when no id is given.</summary>
        public JObject Share(User u, JToken body)
        {
            lock (gate)
            {
                SharingRec s;
                if (S(body, "sharing_id") == null)
                {
                    s = new SharingRec { id = NewId("sh"), ownerId = u.id };
                    sharings[s.id] = s;
                }
                else
                    s = FindSharing(body);
                string viewId = S(body, "view_id", "id");
                if (viewId != null && !s.views.Any(x => x[0] == u.id && x[1] == viewId))
                    s.views.Add(new[] { u.id, viewId, S(body, "view_server", "viewserver") ?? ViewServerHost });
                return SharingJson(s);
            }
        }

        public JToken GetSharing(User u, JToken body)
        {
            lock (gate)
            {
                if (S(body, "sharing_id") == null)
                    return new JArray(sharings.Values.Where(s => s.ownerId == u.id || s.views.Any(x => x[0] == u.id)).Select(SharingJson));
                return SharingJson(FindSharing(body));
            }
        }

        /// <summary>One user holds the lock at a time; anyone else gets 409 with the current holder.</summary>
        public Reply Lock(User u, JToken body, bool take)
        {
            lock (gate)
            {
                SharingRec s = FindSharing(body);
                if (s.lockerId != null && s.lockerId != u.id)
                    return Reply.Json(SharingJson(s), 409);
                s.lockerId = take ? u.id : null;
                return Reply.Json(SharingJson(s));
            }
        }

        // ---------------------------------------------------------------- market

        JObject Published(ViewRec v)
        {
            return new JObject
            {
                ["id"] = v.id, ["view_server"] = v.view_server, ["owner"] = UserBase(ById(v.ownerId)), ["description"] = v.description,
                ["comment"] = v.comment, ["publication_time"] = v.publication_time, ["client_type"] = 0
            };
        }

        ViewRec FindPublished(string id)
        {
            ViewRec v = Find(id);
            if (!v.published)
                throw new HttpError(404, "view " + id + " is not published");
            return v;
        }

        public object MarketBrowse(User u, JToken req)
        {
            lock (gate)
            {
                List<ViewRec> all = views.Values.Where(v => v.published).ToList();
                List<ViewRec> page = Page(all, req, ViewText, (v, c) => ViewKey(v, c ?? "publication_time"), out int total);
                var authors = all.GroupBy(v => v.ownerId).Select(g => new { id = g.Key, first_name = ById(g.Key)?.first_name, last_name = ById(g.Key)?.last_name, mail = ById(g.Key)?.email, publishedViews = g.Count() }).ToList();
                return new { totalViews = total, views = page.Select(Published).ToList(), totalAuthors = authors.Count, authors = authors };
            }
        }

        public JObject MarketDetail(string id) { lock (gate) return Published(FindPublished(id)); }

        public object MarketViewList(string idAndServer)
        {
            lock (gate)
            {
                ViewRec v = FindPublished(idAndServer.Split('&')[0]);
                return views.Values.Where(x => x.published && x.ownerId == v.ownerId).Select(Published).ToList();
            }
        }

        public JObject Publish(User u, JToken body)
        {
            lock (gate)
            {
                ViewRec v = Find(S(body, "id", "viewId", "view_id"));
                if (v.ownerId != u.id)
                    throw new HttpError(403, "only the owner publishes view " + v.id);
                v.published = true;
                v.state = 2;
                v.publication_time = NextTs();
                v.comment = S(body, "comment") ?? v.comment;
                v.description = S(body, "description") ?? v.description;
                return Published(v);
            }
        }

        public JObject MarketSubscribe(User u, JToken body, bool subscribe)
        {
            lock (gate)
            {
                ViewRec v = FindPublished(S(body, "id", "viewId", "view_id", "market_id"));
                if (subscribe && v.subscribers.Add(u.id))
                    history.Add(new JObject { ["id"] = NewId("h"), ["view_id"] = v.id, ["viewServer"] = v.view_server, ["recipient_id"] = u.id, ["event_time"] = NextTs(), ["role"] = "NEW_VIEW" });
                if (!subscribe)
                    v.subscribers.Remove(u.id);
                JObject o = Published(v);
                o["subscribed"] = v.subscribers.Contains(u.id);
                return o;
            }
        }

        public object CreateMarketView(User u, JToken body)
        {
            lock (gate)
            {
                ViewRec v = new ViewRec
                {
                    id = NewId("v"), view_server = ViewServerHost, ownerId = u.id, description = S(body, "description"),
                    metadata = S(body, "metadata"), recipients = Permissions(body["usersPermission"]), creation_time = NextTs(),
                    state = body?["state"] != null && body["state"].Type == JTokenType.Integer ? (int)body["state"] : 1
                };
                views[v.id] = v;
                return PushResponse(v, u, v.id, 200, "OK");
            }
        }

        // ---------------------------------------------------------------- stock

        public object Tickers()
        {
            return tickers.OfType<JObject>().Select(t => new { isin = (string)t["isin"], alfacode = (string)t["alfacode"], name = (string)t["name"] }).ToList();
        }

        /// <summary>The quotes (timestamp, open, close, min, max, totQuantity) of one ticker, by
        /// isin or alfacode, from begin_date to end_date (ms since 1970; end 0 = no end).</summary>
        public object StockCoordinates(JToken body)
        {
            string code = S(body, "isin", "alfacode");
            JObject t = tickers.OfType<JObject>().FirstOrDefault(x => (string)x["isin"] == code || (string)x["alfacode"] == code);
            if (t == null)
                throw new HttpError(404, "no ticker " + code);
            long begin = Number(body, "begin_date"), end = Number(body?["end_date"]);
            return ((JArray)t["quotes"] ?? new JArray()).Where(q => (long)q["timestamp"] >= begin && (end == 0 || (long)q["timestamp"] <= end)).ToList();
        }
    }
}
