/*
 * Runs the server built from stubs/Server and the tray program as separate mono processes, both
 * confined to a fresh temporary root, and gives tests ways to reach them. The constructor picks a
 * free loopback port, creates the home, tmp and local folders and the upgrader file, then starts
 * the server. StartTray writes a config that points at that port and starts the tray with its
 * environment redirected into the root. Tests send one-line requests over the tray's client pipe,
 * read pushed lines through NotifyReader, and call the server directly over HTTP as another user.
 * Dispose kills both processes and deletes the root.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BELLERO.Client.Common;
using Xunit;

namespace BELLERO.Tests
{
    // The tray program and the stand-in server run as processes of their own: the tray reads its
    // config and keeps its pipes, log and key under a private HOME and TMPDIR, so no test touches
    // the user's files. All tray tests share one collection, so only one tray runs at a time.
    [CollectionDefinition("Notify", DisableParallelization = true)]
    public class NotifyCollection { }

    public sealed class NotifyHost : IDisposable
    {
        /// <summary>
        /// Eight hex characters of a new GUID keep each host's folder apart; because everything the
        /// tray writes lands under it, Dispose can remove it all in one delete.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "bellero-notify-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public string Home => Path.Combine(Root, "home");
        public string Tmp => Path.Combine(Root, "tmp");
        public string Local => Path.Combine(Root, "local");
        public string ConfigFile => Path.Combine(Home, ".config", "SpreadSheetSpace.conf");
        /// <summary>
        /// The tray's data folder inside the redirected HOME; tests look here for the files it
        /// stores per view.
        /// </summary>
        public string DataFolder => Path.Combine(Home, ".config", Constants.BASE_FOLDDER);
        /// <summary>
        /// Sits under Local, which StartTray hands to the tray as LOCALAPPDATA.
        /// </summary>
        public string UpgraderPath => Path.Combine(Local, "SpreadSheetSpace", "SpreadSheetSpaceUpgrade.exe");
        /// <summary>
        /// Set once by the constructor; StopServer and StartServer reuse it, so a written config
        /// stays valid across a server restart.
        /// </summary>
        public int Port;
        public Process Server;
        public Process Tray;

        static string RepoRoot()
        {
            // Walks up from the test binaries' folder, one parent at a time, until a folder holds
            // BELLERO.sln.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "BELLERO.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            return dir;
        }

        // The configuration the test assembly was built with (its folder is bin/<Configuration>/net48).
        static string BuiltExe(string project, string exe)
        {
            // Example: a base directory of .../tests/BELLERO.Tests/bin/Debug/net48/ is trimmed,
            // and the parent of net48 is Debug, so the result is
            // <repo>/<project>/bin/Debug/net48/<exe>.
            string config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            return Path.Combine(RepoRoot(), project, "bin", config, "net48", exe);
        }

        public NotifyHost()
        {
            // These folders must exist before the tray starts; the upgrader's folder must also
            // exist before the copy, because File.Copy creates no directories.
            Directory.CreateDirectory(Path.Combine(Home, ".config"));
            Directory.CreateDirectory(Tmp);
            Directory.CreateDirectory(Path.GetDirectoryName(UpgraderPath));
            // The upgrader stand-in: a program that runs until its input ends, i.e. until the test
            // closes the tray's standard input, which it inherits.
            File.Copy("/bin/cat", UpgraderPath);
            // Binding port 0 makes the OS choose a free loopback port; the listener is stopped
            // again so the server can take that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            StartServer();
        }

        public void StartServer()
        {
            Server = Start(BuiltExe(Path.Combine("stubs", "Server"), "Server.exe"), Port.ToString(), null);
            // GetResponse raises WebException both while nothing listens and on an error status,
            // so this keeps polling the features endpoint until it succeeds, for up to 10 s.
            WaitFor(() => { try { Http("GET", "/tspace/object/global/features", null, null); return true; } catch (WebException) { return false; } }, 10000, "server up");
        }

        public void StopServer()
        {
            Server.Kill();
            // Bounded wait, so the process is gone before a later StartServer reuses Port.
            Server.WaitForExit(10000);
        }

        public void WriteConfig(string user, string password)
        {
            // One "key value" pair per line; the password goes through CommonUtil.EncryptString,
            // and the id line is left without a value for the tray to fill in (the fixture waits
            // for "id u1").
            File.WriteAllText(ConfigFile, "httpProtocol False\nbaseURI http://127.0.0.1:" + Port + "/tspace\nid\nuser_name " + user + "\npassword " + CommonUtil.EncryptString(password) + "\nuseProxy False\n");
        }

        public void StartTray(string user, string password)
        {
            WriteConfig(user, password);
            // The setup runs before Start, so the tray's home, config, temp and local app data all
            // resolve under Root; standard input is redirected so the test owns the pipe the
            // upgrader inherits.
            Tray = Start(BuiltExe("002_BELLERONotify", "SpreadSheetSpaceNotify.exe"), "", psi =>
            {
                psi.EnvironmentVariables["HOME"] = Home;
                psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
                psi.EnvironmentVariables["TMPDIR"] = Tmp;
                psi.EnvironmentVariables["LOCALAPPDATA"] = Local;
                psi.EnvironmentVariables["MONO_IOMAP"] = "all";
                psi.RedirectStandardInput = true;
            });
            // The tray counts as ready once its client pipe appears as a file in Tmp; this waits
            // up to 20 s.
            WaitFor(() => File.Exists(Path.Combine(Tmp, "CoreFxPipe_PipeClient")), 20000, "tray pipes");
        }

        public void StopTray()
        {
            Tray.Kill();
            // The upgrader stand-in ends with its input; it also holds the tray's output open, so
            // the wait has a limit rather than waiting for the end of that output.
            Tray.StandardInput.Close();
            Tray.WaitForExit(10000);
        }

        static Process Start(string exe, string args, Action<ProcessStartInfo> setup)
        {
            // Every program runs through mono; the exe path is quoted so a space in it survives,
            // and args follow after one space.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            setup?.Invoke(psi);
            Process p = Process.Start(psi);
            // Output and error are read asynchronously by handlers that discard every line, so a
            // child writing a lot never blocks on a full pipe.
            p.OutputDataReceived += (s, e) => { };
            p.ErrorDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            return p;
        }

        public static void WaitFor(Func<bool> condition, int ms, string what)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The condition is checked before the clock, so one that already holds returns at
            // once; a timeout is raised only after the elapsed time passes ms, polling every 100
            // ms.
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > ms)
                    throw new TimeoutException("waiting for " + what);
                Thread.Sleep(100);
            }
        }

        public string Log
        {
            get
            {
                string path = Path.Combine(Tmp, "BELLERO.Notify.log");
                // A missing log reads as "", so Contains checks inside WaitFor simply keep
                // polling.
                if (!File.Exists(path))
                    return "";
                // FileShare.ReadWrite lets the read open the log while the tray still has it open
                // for writing.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return new StreamReader(fs).ReadToEnd();
            }
        }

        public string Config => File.Exists(ConfigFile) ? File.ReadAllText(ConfigFile) : "";

        /// <summary>One request line on PipeClient, as the add-in sends it; returns the reply line.</summary>
        public string Request(string json)
        {
            // Each call opens a fresh connection that the using closes after one line out and one
            // line back; AutoFlush sends the line before ReadLine blocks.
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", Path.Combine(Tmp, "CoreFxPipe_PipeClient"), PipeDirection.InOut))
            {
                pipe.Connect(10000);
                StreamWriter writer = new StreamWriter(pipe) { AutoFlush = true };
                writer.WriteLine(json);
                return new StreamReader(pipe).ReadLine();
            }
        }

        /// <summary>Connects to PipeNotify and queues each line it sends.</summary>
        public NotifyReader OpenNotify()
        {
            // Each call makes a new reader with its own connection.
            return new NotifyReader(Path.Combine(Tmp, "CoreFxPipe_PipeNotify"));
        }

        /// <summary>A call to the stand-in server as another user would make it.</summary>
        public string Http(string method, string path, string user, string body)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Port + path);
            req.Method = method;
            req.Timeout = 10000;
            if (user != null)
            {
                // The password is the user name plus "-pw", the same pattern the fixture uses for
                // alice; with no user, no credentials are sent.
                req.Headers.Add("user_name", user);
                req.Headers.Add("password", user + "-pw");
            }
            if (body != null)
            {
                // The body is written before GetResponse, which is what sends the request.
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                req.ContentType = "application/json";
                using (Stream s = req.GetRequestStream())
                    s.Write(bytes, 0, bytes.Length);
            }
            using (WebResponse resp = req.GetResponse())
                return new StreamReader(resp.GetResponseStream()).ReadToEnd();
        }

        /// <summary>A file as the add-in pushes it unencrypted: Base64 of a DataEncrypt JSON.</summary>
        public static string Blob(string text)
        {
            // The text is JSON-serialized first, so quotes and newlines are escaped inside the
            // data field before the whole object is Base64-encoded.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"Encrypt\":false,\"symmetricKeys\":null,\"data\":" + Newtonsoft.Json.JsonConvert.SerializeObject(text) + ",\"symmetricAlgorithm\":99}"));
        }

        /// <summary>bob shares a view with alice straight on the server; returns its id.</summary>
        public string BobSharesWithAlice(string text)
        {
            // Posts as bob one full file with sequence number 1, owner u2 and alice granted
            // permission type 0, then returns the viewId from the reply.
            string reply = Http("POST", "/viewserver/push", "bob",
                "{\"fileList\":[{\"filename\":null,\"sequenceNumber\":1,\"data\":\"" + Blob(text) + "\",\"type\":0}],\"owner\":\"u2\",\"usersPermission\":[{\"mail\":\"alice@example.com\",\"permissionType\":0}],\"description\":\"shared\",\"fromAddin\":true,\"metadata\":\"{}\"}");
            return (string)Newtonsoft.Json.Linq.JObject.Parse(reply)["viewId"];
        }

        public void Dispose()
        {
            // Tray first, then Server; the null check covers a tray that was never started, and an
            // InvalidOperationException from a process already gone is ignored so cleanup
            // continues.
            foreach (Process p in new[] { Tray, Server })
            {
                try
                {
                    if (p != null && !p.HasExited)
                    {
                        p.Kill();
                        p.WaitForExit(5000);
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            // Ends the upgrader stand-in, which reads the tray's standard input.
            try { Tray?.StandardInput.Close(); } catch (Exception) { }
            // Delete failures are swallowed so Dispose never throws.
            try { Directory.Delete(Root, true); } catch (Exception) { }
        }
    }

    /// <summary>
    /// Connects to a pipe the tray writes to and queues each line on a background thread, so tests
    /// can wait for a particular line with Next.
    /// </summary>
    public sealed class NotifyReader : IDisposable
    {
        readonly NamedPipeClientStream pipe;
        /// <summary>
        /// Unbounded; lines stay queued until Next takes them, and lines Next skips are dropped.
        /// </summary>
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        /// <summary>
        /// Written by the reader thread and polled from the test thread, hence volatile.
        /// </summary>
        public volatile bool Closed;

        public NotifyReader(string path)
        {
            pipe = new NamedPipeClientStream(".", path, PipeDirection.In);
            // Blocks up to 10 s; the reader thread starts only after the connection exists.
            pipe.Connect(10000);
            Thread t = new Thread(() =>
            {
                try
                {
                    StreamReader reader = new StreamReader(pipe);
                    // The loop ends when the tray closes its end (ReadLine returns null) or a read
                    // fails; either way Closed becomes true.
                    for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                        lines.Add(line);
                }
                catch (Exception)
                {
                }
                Closed = true;
            }) { IsBackground = true };
            t.Start();
        }

        /// <summary>The next line that satisfies the condition, skipping others; fails after ms.</summary>
        public string Next(Func<string, bool> condition, int ms = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (true)
            {
                // The remaining time is recomputed on each pass, so skipped lines do not extend
                // the limit: with ms 10000 and 3000 spent, the next TryTake waits at most 7000.
                int left = ms - (int)sw.ElapsedMilliseconds;
                if (left <= 0 || !lines.TryTake(out string line, left))
                    throw new TimeoutException("no matching notify line");
                if (condition(line))
                    return line;
            }
        }

        public void Dispose()
        {
            // Only the pipe is disposed; the reader thread is not joined.
            pipe.Dispose();
        }
    }
}
