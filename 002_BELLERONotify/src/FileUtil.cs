using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using Newtonsoft.Json;
using BELLERO.Client.Common;

namespace BELLERO.Notify
{
    /// <summary>
    /// Local store of the views this client receives, under the per-user data folder:
    /// &lt;file_path&gt;\&lt;userId&gt;\&lt;server&gt;\&lt;viewId&gt;\ holds versions.json (every stored
    /// version with the paths of its files, as the add-in reads them back), seqnum.txt (the current
    /// version) and one folder per sequence number with the decoded files of that version.
    /// </summary>
    public static class FileUtil
    {
        private static ILog log = Logger.getLogger();

        public static readonly string file_path = CommonUtil.file_path;

        private const string versionsFile = "versions.json";
        private const string seqNumFile = "seqnum.txt";
        private const string notifyFile = "notify.txt";
        private const string dataFile = "data.csv";

        /// <summary>
        /// Folder name of a view server: the same reduction purgeUnknownViews applies to the server
        /// list, so local and server entries compare equal.
        /// </summary>
        private static string ServerFolder(string view_server)
        {
            return view_server.Replace("https://", "").Replace("/", "");
        }

        private static string ViewFolder(View view)
        {
            return Path.Combine(file_path, Configurator.config.id, ServerFolder(view.view_server), view.id);
        }

        /// <summary>
        /// Pulls the latest version of the view when the server has a newer one and answers with the
        /// paths of the current local files.
        /// </summary>
        public static ClientPullResponse Pull(PullRequest pullRequest, long ts)
        {
            View view = new View(pullRequest.id, null, null, 0, pullRequest.viewServer, null, null);
            if (!refreshView(view, ts) && !HaveView(view, ObjType.VIEW_FILE))
            {
                throw new LanlerioException(Strings.ERROR_MISSING_VIEW);
            }

            VersionInfo current = CurrentVersion(view);
            List<string> optionalFileName = new List<string>();
            if (current != null && current.templatePath != null)
            {
                optionalFileName.Add(current.templatePath);
            }
            if (current != null && current.tableMetadataPath != null)
            {
                optionalFileName.Add(current.tableMetadataPath);
            }
            return new ClientPullResponse(pullRequest.id, pullRequest.viewServer, current != null ? current.csvPath : null, optionalFileName, getSequenceNumber(view));
        }

        /// <summary>
        /// Lists the stored versions of a view, oldest first, with the index of the current one.
        /// A view with nothing stored is pulled first.
        /// </summary>
        public static ClientPullListResponse PullList(PullRequest pullRequest)
        {
            View view = new View(pullRequest.id, null, null, 0, pullRequest.viewServer, null, null);
            Dictionary<long, VersionInfo> versions = readInfoFileView(view);
            if (versions == null)
            {
                refreshView(view, 0);
                versions = readInfoFileView(view) ?? new Dictionary<long, VersionInfo>();
            }
            List<VersionInfo> versionsInfo = versions.OrderBy(v => v.Key).Select(v => v.Value).ToList();
            long seqNum = getSequenceNumber(view);
            return new ClientPullListResponse(pullRequest.id, pullRequest.viewServer, versionsInfo, seqNum, versionsInfo.FindIndex(v => v.sequenceNumber == seqNum));
        }

        /// <summary>
        /// Deletes the local files a push or update has sent.
        /// </summary>
        public static void removeFile(PushRequest pushRequest)
        {
            foreach (List<FileDescpript> list in new List<FileDescpript>[] { pushRequest.files, pushRequest.optionalFileList })
            {
                if (list == null)
                {
                    continue;
                }
                foreach (FileDescpript file in list)
                {
                    try
                    {
                        if (file.filepath != null && File.Exists(file.filepath))
                        {
                            File.Delete(file.filepath);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("removeFile " + file.filepath, ex);
                    }
                }
            }
        }

        public static bool refreshView(View view, long ts)
        {
            return refreshView(view, ts, true, "");
        }

        /// <summary>
        /// Pulls the view from its server (the template too when getTemplate is set) and stores it as
        /// the current version when it is newer than the local one. Sets view.seqNum and
        /// view.filename to the current local version. False when the pull fails.
        /// </summary>
        public static bool refreshView(View view, long ts, bool getTemplate, string sender)
        {
            try
            {
                long local = getSequenceNumber(view);
                PullResponse pullResponse = API.pull(view, local, getTemplate);
                if (pullResponse.seqNum > local || !HaveView(view, ObjType.VIEW_FILE))
                {
                    SaveView(pullResponse, view, true, pullResponse.seqNum, ts, true, false, sender);
                }

                VersionInfo current = CurrentVersion(view);
                view.seqNum = getSequenceNumber(view);
                view.filename = current != null ? current.csvPath : null;
                return true;
            }
            catch (Exception ex)
            {
                log.Error("refreshView " + view.id + " " + view.view_server, ex);
                return false;
            }
        }

        /// <summary>
        /// Stored versions of a view by sequence number, or null when none is stored.
        /// </summary>
        public static Dictionary<long, VersionInfo> readInfoFileView(View view)
        {
            string path = Path.Combine(ViewFolder(view), versionsFile);
            lock (CommonUtil.BELLEROFileLocker)
            {
                if (!File.Exists(path))
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<Dictionary<long, VersionInfo>>(File.ReadAllText(path));
            }
        }

        private static void writeInfoFileView(View view, Dictionary<long, VersionInfo> versions)
        {
            Directory.CreateDirectory(ViewFolder(view));
            File.WriteAllText(Path.Combine(ViewFolder(view), versionsFile), JsonConvert.SerializeObject(versions));
        }

        /// <summary>
        /// The stored record of the current local version, or null.
        /// </summary>
        private static VersionInfo CurrentVersion(View view)
        {
            VersionInfo current = null;
            Dictionary<long, VersionInfo> versions = readInfoFileView(view);
            if (versions != null)
            {
                versions.TryGetValue(getSequenceNumber(view), out current);
            }
            return current;
        }

        /// <summary>
        /// True when the current version's data file is on disk (every caller asks for VIEW_FILE).
        /// </summary>
        public static bool HaveView(View view, ObjType type)
        {
            VersionInfo current = CurrentVersion(view);
            return current != null && current.csvPath != null && File.Exists(current.csvPath);
        }

        /// <summary>
        /// Sequence number of the current local version, 0 when none.
        /// </summary>
        public static long getSequenceNumber(View view)
        {
            string path = Path.Combine(ViewFolder(view), seqNumFile);
            lock (CommonUtil.BELLEROFileLocker)
            {
                return File.Exists(path) ? Convert.ToInt64(File.ReadAllText(path).Trim()) : 0;
            }
        }

        /// <summary>
        /// Decodes the blobs of one version into &lt;view folder&gt;\&lt;seqNum&gt;\ and records the
        /// version. The data file becomes csvPath; an optional file whose name holds "metadata" is the
        /// table metadata and any other the template; when the pull brought no template the previous
        /// version's template and metadata stay in use. setCurrent makes this version the current one;
        /// tagged marks a version the history server keeps.
        /// </summary>
        public static void SaveView(PullResponse pullResponse, View view, bool logMissing, long seqNum, long creationTime, bool setCurrent, bool tagged, string sender)
        {
            string folder = Path.Combine(ViewFolder(view), seqNum.ToString());
            string csvPath = null;
            string templatePath = null;
            string tableMetadataPath = null;
            bool decrypted = true;

            lock (CommonUtil.BELLEROFileLocker)
            {
                Directory.CreateDirectory(folder);
                if (pullResponse.fileList != null)
                {
                    foreach (FileBlob blob in pullResponse.fileList)
                    {
                        string path = Path.Combine(folder, blob.filename ?? dataFile);
                        decrypted &= WriteBlob(blob, path);
                        if (csvPath == null)
                        {
                            csvPath = path;
                        }
                    }
                }
                if (pullResponse.optionalFileList != null)
                {
                    int i = 0;
                    foreach (FileBlob blob in pullResponse.optionalFileList)
                    {
                        string path = Path.Combine(folder, blob.filename ?? ("optional" + i++));
                        decrypted &= WriteBlob(blob, path);
                        if (Path.GetFileName(path).Contains("metadata"))
                        {
                            tableMetadataPath = path;
                        }
                        else
                        {
                            templatePath = path;
                        }
                    }
                }
                if (csvPath == null && logMissing)
                {
                    log.Error("SaveView: version " + seqNum + " of view " + view.id + " has no data file");
                }

                Dictionary<long, VersionInfo> versions = readInfoFileView(view) ?? new Dictionary<long, VersionInfo>();
                if (templatePath == null && tableMetadataPath == null)
                {
                    VersionInfo previous = versions.Where(v => v.Key < seqNum).OrderBy(v => v.Key).Select(v => v.Value).LastOrDefault();
                    if (previous != null)
                    {
                        templatePath = previous.templatePath;
                        tableMetadataPath = previous.tableMetadataPath;
                    }
                }
                DateTime timestamp = creationTime > 0 ? DateTimeOffset.FromUnixTimeMilliseconds(creationTime).UtcDateTime : DateTime.UtcNow;
                versions[seqNum] = new VersionInfo(csvPath, templatePath, tableMetadataPath, tagged, decrypted, timestamp, seqNum, sender);
                writeInfoFileView(view, versions);
                if (setCurrent)
                {
                    File.WriteAllText(Path.Combine(ViewFolder(view), seqNumFile), seqNum.ToString());
                }
            }
        }

        /// <summary>
        /// Writes the text a blob carries (Base64 of a DataEncrypt JSON, deciphered with this
        /// user's key when encrypted). False when this user cannot decipher it; the file is then
        /// left empty.
        /// </summary>
        private static bool WriteBlob(FileBlob blob, string path)
        {
            string text = blob.data == null ? null : Util.Decrypt(Encoding.UTF8.GetString(Convert.FromBase64String(blob.data)));
            File.WriteAllText(path, text ?? "");
            return blob.data == null || text != null;
        }

        /// <summary>
        /// Removes the stored versions that are neither tagged, current, nor in the server's version
        /// list.
        /// </summary>
        public static void removeUntaggedFile(View view, List<HistoryVersion> serverVersions)
        {
            lock (CommonUtil.BELLEROFileLocker)
            {
                Dictionary<long, VersionInfo> versions = readInfoFileView(view);
                if (versions == null)
                {
                    return;
                }
                long current = getSequenceNumber(view);
                foreach (long seqNum in versions.Keys.ToList())
                {
                    if (versions[seqNum].taggedVersion || seqNum == current || (serverVersions != null && serverVersions.Any(v => v.version_number == seqNum)))
                    {
                        continue;
                    }
                    string folder = Path.Combine(ViewFolder(view), seqNum.ToString());
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                    versions.Remove(seqNum);
                }
                writeInfoFileView(view, versions);
            }
        }

        /// <summary>
        /// Every view stored for the current user, with its server folder name and its folder.
        /// </summary>
        public static List<ViewObjFS> GetLocalViews()
        {
            List<ViewObjFS> views = new List<ViewObjFS>();
            string userFolder = Path.Combine(file_path, Configurator.config.id);
            if (!Directory.Exists(userFolder))
            {
                return views;
            }
            foreach (string serverFolder in Directory.GetDirectories(userFolder))
            {
                foreach (string viewFolder in Directory.GetDirectories(serverFolder))
                {
                    if (File.Exists(Path.Combine(viewFolder, versionsFile)))
                    {
                        views.Add(new ViewObjFS(Path.GetFileName(viewFolder), Path.GetFileName(serverFolder), viewFolder));
                    }
                }
            }
            return views;
        }

        public static bool DeleteLocalView(ViewObjFS view)
        {
            try
            {
                lock (CommonUtil.BELLEROFileLocker)
                {
                    Directory.Delete(view.filepath, true);
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("DeleteLocalView " + view.filepath, ex);
                return false;
            }
        }

        /// <summary>
        /// Drops everything stored for the view, so the next refresh pulls it in full.
        /// </summary>
        public static void ForceFullUpdate(View view)
        {
            lock (CommonUtil.BELLEROFileLocker)
            {
                if (Directory.Exists(ViewFolder(view)))
                {
                    Directory.Delete(ViewFolder(view), true);
                }
            }
        }

        /// <summary>
        /// The server timestamp up to which notifications have been seen, 0 when none is recorded.
        /// </summary>
        public static long ReadNotifyFile()
        {
            string path = Path.Combine(file_path, Configurator.config.id, notifyFile);
            return File.Exists(path) ? Convert.ToInt64(File.ReadAllText(path).Trim()) : 0;
        }

        /// <summary>
        /// Records the server timestamp up to which notifications have been seen.
        /// </summary>
        public static void WriteNotifyFile(long ts)
        {
            string userFolder = Path.Combine(file_path, Configurator.config.id);
            Directory.CreateDirectory(userFolder);
            File.WriteAllText(Path.Combine(userFolder, notifyFile), ts.ToString());
        }
    }
}
