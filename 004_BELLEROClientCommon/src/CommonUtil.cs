/*
 * Provides shared client helpers and the enums that name numeric codes. CommonUtil offers MD5 hex
 * hashing, DES and AES string encryption to Base64 and back, a copy from a 1-based grid to a
 * 0-based one, tab-separated export of a 1-based grid, and a per-view notification throttle kept
 * on disk. getNotificationEnable and setNotificationEnable share one small file per view under
 * file_path, and both take the BELLEROFileLocker lock before touching it. setNotificationEnable
 * writes only the flag, so the next get call starts with no stored time. Many enum members below
 * are aliases that share a value with another member, so stored or compared values should be
 * treated as numbers, not names.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;

using BELLERO.Client.Common;

namespace BELLERO.Client.Common
{
    public static class CommonUtil
    {

        /// <summary>
        /// Identifies one view by id and server. Both notification methods build the view's folder
        /// from these two fields, so a null field sends the call into its catch: get then returns
        /// true and set does nothing.
        /// </summary>
        public class ViewBase
        {
            public string id;
            public string view_server;

            public ViewBase(string id, string view_server)
            {
                this.id = id;
                this.view_server = view_server;
            }

        }
        /// <summary>
        /// Per-user ApplicationData folder joined with Constants.BASE_FOLDDER. It is the root of
        /// every notification history path built below.
        /// </summary>
        public static readonly string file_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.BASE_FOLDDER);

        /// <summary>
        /// Copies m into a new 0-based array of the same size, with r[i, j] taken from m[i+1, j+1].
        /// This stays in range only when both lower bounds of m are 1. For example, a 1-based 2x3
        /// grid maps m[1,1]..m[2,3] to r[0,0]..r[1,2]. Elements are object references, so the cells
        /// themselves are shared, not cloned.
        /// </summary>
        public static Object[,] MatrixShift(Object[,] m)
        {
            Object[,] r = new Object[m.GetLength(0), m.GetLength(1)];

            for (int i = 0; i < m.GetLength(0); i++)
            {
                for (int j = 0; j < m.GetLength(1); j++)
                {
                    r[i, j] = m[(i + 1), (j + 1)];
                }
            }

            return r;
        }

        /// <summary>
        /// Replaces only "\n", so a "\r\n" pair becomes "\r&lt;br /&gt;". A null s throws.
        /// </summary>
        public static string NewlineEscape(String s)
        {
            return s.Replace("\n", "<br />");
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of input and returns the 16-byte digest as 32 lowercase hex
        /// characters. A null input throws from GetBytes.
        /// </summary>
        public static string getMd5Hash(string input)
        {
            // Create a new instance of the MD5CryptoServiceProvider object.
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // "x2" pads each byte to two digits, so 10 becomes "0a" and the result is always
                // 32 characters long.
                sBuilder.Append(data[i].ToString("x2"));
            }
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        public static bool verifyMd5Hash(string input, string hash)
        {
            // Hash the input.
            string hashOfInput = getMd5Hash(input);

            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;
            // The comparison is ordinal and ignores case, so an uppercase hex hash such as
            // "0A1B..." still matches. A null hash never matches a computed one, so the method
            // returns false.
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Lock object shared by getNotificationEnable and setNotificationEnable so their reads and
        /// rewrites of a history file don't interleave. It serializes threads in this process only.
        /// </summary>
        public static object BELLEROFileLocker = new Object();

        /// <summary>
        /// Public and writable. EncryptString and DecryptString read it at each call, so changing
        /// it changes the key for both from then on.
        /// </summary>
        public static string secret = Constants.DES_SECRET_KEY;
        /// <summary>
        /// DES-encrypts data with secret's ASCII bytes as both key and IV, and returns Base64. The
        /// key and IV must each be 8 bytes, so secret must be 8 ASCII characters. WriteLine adds a
        /// line break before encryption, and DecryptString reads back only one line, so the pair
        /// round-trips only text without line breaks. Null data returns null.
        /// </summary>
        public static string EncryptString(string data)
        {
            if (data == null)
                return null;

            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, new DESCryptoServiceProvider { Key = Encoding.ASCII.GetBytes(secret), IV = Encoding.ASCII.GetBytes(secret) }.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cs);
            sw.WriteLine(data);
            // Closing the writer flushes it and closes the crypto stream, which writes the final
            // padded block. ToArray runs after that and still works on the closed MemoryStream.
            sw.Close();
            cs.Close();
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Works like EncryptString but takes the key as a parameter. Its output decrypts with
        /// DecryptStringDES given the same mysecret, or with DecryptString when mysecret equals
        /// secret.
        /// </summary>
        public static string EncryptStringDES(string data, string mysecret)
        {
            if (data == null)
                return null;

            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, new DESCryptoServiceProvider { Key = Encoding.ASCII.GetBytes(mysecret), IV = Encoding.ASCII.GetBytes(mysecret) }.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cs);
            sw.WriteLine(data);
            sw.Close();
            cs.Close();
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// AES-encrypts with mysecret's ASCII bytes as both key and IV. The IV must be 16 bytes, so
        /// mysecret must be 16 ASCII characters, which makes this AES-128. Unlike the DES methods
        /// it writes data without adding a line break, and DecryptStringAES reads to the end, so
        /// text containing line breaks round-trips intact. Null data returns null.
        /// </summary>
        public static string EncryptStringAES(string data, string mysecret)
        {
            try
            {
                if (data == null)
                    return null;

                using (Aes myAes = Aes.Create())
                {
                    myAes.Key = Encoding.ASCII.GetBytes(mysecret);
                    myAes.IV = Encoding.ASCII.GetBytes(mysecret);
                    ICryptoTransform encryptor = myAes.CreateEncryptor();
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        {
                            // The writer's using must end before ToArray: disposing it closes the
                            // crypto stream, which puts the last padded block into ms.
                            using (StreamWriter sw = new StreamWriter(cs))
                                sw.Write(data);
                            return Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reverses EncryptString with the shared secret. Null and "" come back unchanged.
        /// Otherwise data is Base64-decoded, DES-decrypted and only its first line returned, which
        /// drops the line break EncryptString added. Malformed Base64 throws FormatException to the
        /// caller.
        /// </summary>
        public static string DecryptString(string data)
        {
            if (data == null || data == "")
                return data;
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            DES.Key = Encoding.ASCII.GetBytes(secret);
            DES.IV = Encoding.ASCII.GetBytes(secret);
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(data));
            CryptoStream cs = new CryptoStream(ms, DES.CreateDecryptor(), CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cs);
            string val = sr.ReadLine();
            sr.Close();
            cs.Close();
            ms.Close();
            return val;
        }
        /// <summary>
        /// Same steps as DecryptString, but with the caller's key. It expects output from
        /// EncryptStringDES and returns null or "" unchanged.
        /// </summary>
        public static string DecryptStringDES(string data, string mysecret)
        {
            try
            {
                if (data == null || data == "")
                    return data;
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                DES.Key = Encoding.ASCII.GetBytes(mysecret);
                DES.IV = Encoding.ASCII.GetBytes(mysecret);
                MemoryStream ms = new MemoryStream(Convert.FromBase64String(data));
                CryptoStream cs = new CryptoStream(ms, DES.CreateDecryptor(), CryptoStreamMode.Read);
                StreamReader sr = new StreamReader(cs);
                string val = sr.ReadLine();
                sr.Close();
                cs.Close();
                ms.Close();
                return val;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reverses EncryptStringAES under the same 16-character key rule. ReadToEnd returns the
        /// whole plaintext, line breaks included, while null or "" is returned as given.
        /// </summary>
        public static string DecryptStringAES(string cipherText, string mysecret)
        {
            try
            {
                if (cipherText == null || cipherText == "")
                    return cipherText;
                byte[] buffer = Convert.FromBase64String(cipherText);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.ASCII.GetBytes(mysecret);
                    aes.IV = Encoding.ASCII.GetBytes(mysecret);
                    using (MemoryStream ms = new MemoryStream(buffer))
                    {
                        using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            using (StreamReader sr = new StreamReader(cs))
                                return sr.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes values as tab-separated text, one line per row, creating or overwriting the file.
        /// It reads indices 1 through GetLength, so the grid must be 1-based, like MatrixShift's
        /// input. For example, the 2x2 grid {a, b; c, null} gives the lines "a&lt;TAB&gt;b" and
        /// "c&lt;TAB&gt;": a null cell is empty, and tabs go between columns but not after the
        /// last.
        /// </summary>
        public static void saveCSV(object[,] values, string filePath)
        {
            using (var writer = new StreamWriter(filePath))
            {
                for (int row = 1; row <= values.GetLength(0); row++)
                {
                    var rowValues = new StringBuilder();
                    for (int column = 1; column <= values.GetLength(1); column++)
                    {
                        // Each line break inside a cell becomes the ESC character U+001B, so a
                        // multi-line cell doesn't split its row across file lines.
                        if (values[row, column] == null)
                            rowValues.Append("");
                        else
                            rowValues.Append(values[row, column].ToString().Replace('\n', '\u001b'));
                        if (column < values.GetLength(1))
                        {
                            rowValues.Append('\t');
                        }
                    }
                    writer.WriteLine(rowValues.ToString());
                }
            }
        }

        /// <summary>
        /// The values are implicit, running 0 to 8 in declaration order, so inserting a member
        /// shifts every later value.
        /// </summary>
        public enum ClientInstance
        {
            JARVIS,
            WWW,
            INTERNAL,
            RELEASE,

            // Client types the add-in (003) tells apart: its ribbon groups show only for the
            // first four, and EXCEL opens the debug form.
            BELLERO,
            SSSA,
            GarnoNex,
            SSSAG,
            EXCEL
        }

        /// <summary>
        /// Only 1 and 7 have names. Casting another number gives an unnamed value whose ToString is
        /// just the digits.
        /// </summary>
        public enum OBJECT_TYPE
        {
            Connection = 1,
            OpenData = 7
        }

        /// <summary>
        /// Explicit log codes, grouped in pairs from 5110 for update events and from 5200 for
        /// first-start details.
        /// </summary>
        public enum ServerCodeLog
        {
            BELLERO_API_ADDIN_NEW_MANUAL_UPDATE_4_SENDER = 5110,
            BELLERO_API_ADDIN_NEW_MANUAL_UPDATE_4_RECEIVER = 5111,
            BELLERO_API_ADDIN_NEW_AUTOMATIC_UPDATE_4_SENDER = 5112,
            BELLERO_API_ADDIN_NEW_AUTOMATIC_UPDATE_4_RECEIVER = 5113,
            BELLERO_API_ADDIN_CHANGE_MANUAL2AUTO_UPDATE_4_SENDER = 5114,
            BELLERO_API_ADDIN_CHANGE_MANUAL2AUTO_UPDATE_4_RECEIVER = 5115,
            BELLERO_API_ADDIN_CHANGE_AUTO2MANUAL_UPDATE_4_SENDER = 5116,
            BELLERO_API_ADDIN_CHANGE_AUTO2MANUAL_UPDATE_4_RECEIVER = 5117,
            BELLERO_API_ADDIN_CLICK_AUTOMATIC_CHECKBOX = 5118,
            BELLERO_API_ADDIN_FIRSTSTART_EXCEL_VERSION = 5200,
            BELLERO_API_ADDIN_FIRSTSTART_WINDOWS_VERSION = 5201,

            // Names the add-in's import list (003 ListForm) logs under.
            IMPORT = BELLERO_API_ADDIN_NEW_MANUAL_UPDATE_4_RECEIVER,
            /// <summary>
            /// IMPORT and MANUAL_IMPORT are both 5111, and IMPORT_RT and MANUAL_IMPORT_RT are both
            /// 5113, so either name of a pair logs the same code.
            /// </summary>
            MANUAL_IMPORT = BELLERO_API_ADDIN_NEW_MANUAL_UPDATE_4_RECEIVER,
            IMPORT_RT = BELLERO_API_ADDIN_NEW_AUTOMATIC_UPDATE_4_RECEIVER,
            MANUAL_IMPORT_RT = BELLERO_API_ADDIN_NEW_AUTOMATIC_UPDATE_4_RECEIVER,
            IMPORT_RT_NO_PERMISSION = BELLERO_API_ADDIN_CLICK_AUTOMATIC_CHECKBOX,
        }

        /// <summary>
        /// Decides whether a notification for view may be shown now, using a file whose first line
        /// holds the enable flag and whose second holds the last shown timestamp. A nonzero
        /// timestamp at least 90,000 units after the stored one (or with none stored) is recorded
        /// and allowed; one sooner than that is refused and the stored time is kept. With timestamp
        /// 0 the call only reports the stored flag. Any failure returns true.
        /// </summary>
        public static bool getNotificationEnable(ViewBase view, long timestamp = 0)
        {
            try
            {
                bool enable = true;
                long last_msg_time = 0;

                string folder_path = Path.Combine(file_path, Configurator.config.id, view.view_server.Replace("/", "_").Replace(":", ""), view.id);
                string msg_history_path = folder_path + @"\msg_history.txt";

                // Holds the lock across the read and the rewrite, so two threads can't both pass
                // the 90,000 check on the same old time.
                lock (BELLEROFileLocker)
                {
                    StreamWriter sw = null;
                    StreamReader sr = null;
                    try
                    {
                        if (!Directory.Exists(folder_path))
                            Directory.CreateDirectory(folder_path);

                        if (!File.Exists(msg_history_path))
                            File.Create(msg_history_path).Dispose();

                        // An empty new file yields enable true and last_msg_time 0.
                        sr = new StreamReader(msg_history_path);

                        int line_cnt = 0;
                        while (sr.Peek() >= 0)
                        {
                            string str = sr.ReadLine();
                            if (line_cnt == 0)
                            {
                                // Convert.ToBoolean accepts the "True"/"False" text that
                                // WriteLine(bool) produces. Other text throws, and the call then
                                // returns true.
                                enable = Convert.ToBoolean(str);
                            }
                            else if (line_cnt == 1)
                            {
                                last_msg_time = Convert.ToInt64(str);
                            }

                            // Stops after two lines, so extra lines are ignored and dropped by the
                            // rewrite.
                            if (++line_cnt == 2)
                            {
                                break;
                            }
                        }
                        // The reader must be closed before the writer opens the same file, since
                        // the open read handle would make the write open fail.
                        if (sr != null)
                        {
                            sr.Close();
                            sr.Dispose();
                        }
                        // Truncates the file, so every branch below rewrites both lines in full.
                        sw = new StreamWriter(msg_history_path, false);

                        // For example, with a stored 1,000,000, a timestamp of 1,090,000 passes
                        // (1,000,000 + 90,000 <= 1,090,000), is stored and returns true, while
                        // 1,050,000 falls to the next branch.
                        if (enable && timestamp != 0 && (last_msg_time == 0 || last_msg_time + 90 * 1000 <= timestamp))
                        {
                            sw.WriteLine(enable);
                            sw.WriteLine(timestamp);
                        }
                        else if (enable && timestamp != 0 && last_msg_time + 90 * 1000 > timestamp)
                        {
                            sw.WriteLine(enable);
                            if (last_msg_time != 0)
                                sw.WriteLine(last_msg_time);
                            // Throttled: the stored time stays, so the 90,000 window still counts
                            // from the last shown message, not from this refused one.
                            enable = false;
                        }
                        else
                        {
                            // Disabled or no timestamp: rewrites what was read and returns the
                            // stored flag unchanged.
                            sw.WriteLine(enable);
                            if (last_msg_time != 0)
                                sw.WriteLine(last_msg_time);
                        }

                        return enable;
                    }
                    catch
                    {
                        // On a read, parse or write failure inside the lock, the notification is
                        // allowed rather than suppressed.
                        return true;
                    }
                    finally
                    {
                        // The reader may already be closed; closing again is harmless.
                        if (sr != null)
                        {
                            sr.Close();
                            sr.Dispose();
                        }
                        if (sw != null)
                        {
                            sw.Close();
                            sw.Dispose();
                        }
                    }
                }
            }
            catch
            {
                // Covers failures before the lock, such as a null view, server or config id while
                // building the path.
                return true;
            }
        }

        /// <summary>
        /// Overwrites the view's history file with only the flag line, so any stored time is
        /// dropped and the next getNotificationEnable call with a timestamp is not throttled.
        /// Creates the folder and file if needed, takes the same lock as getNotificationEnable, and
        /// swallows every failure.
        /// </summary>
        public static void setNotificationEnable(ViewBase view, bool enable)
        {
            try
            {
                string folder_path = Path.Combine(file_path, Configurator.config.id, view.view_server.Replace("/", "_").Replace(":", ""), view.id);
                string msg_history_path = folder_path + @"\msg_history.txt";

                lock (BELLEROFileLocker)
                {
                    StreamWriter sw = null;
                    try
                    {
                        if (!Directory.Exists(folder_path))
                            Directory.CreateDirectory(folder_path);

                        if (!File.Exists(msg_history_path))
                            File.Create(msg_history_path).Dispose();

                        sw = new StreamWriter(msg_history_path, false);
                        sw.WriteLine(enable);
                    }
                    catch
                    {

                    }
                    finally
                    {
                        if (sw != null)
                        {
                            sw.Close();
                            sw.Dispose();
                        }
                    }
                }
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// EXCEL is 0, so default(ClientType) and the aliases RPC, DESKTOP and CLIENT_EXCEL are all
    /// EXCEL. A switch can't list EXCEL and one of its aliases as separate cases.
    /// </summary>
    public enum ClientType
    {
        EXCEL,
        POWERPOINT,
        Notify,

        // Name the add-in's sync engine (003 SheetExport) uses for the same value.
        RPC = EXCEL,

        // Names the add-in (003 Client) uses for the same value.
        DESKTOP = EXCEL,
        CLIENT_EXCEL = EXCEL
    }

    /// <summary>
    /// VIEW through MARKET take 0 to 9. EXCEL_LIST_OBJECT and EXCEL_REFERENCE start a separate
    /// block at 100, so the first block can grow up to 99 without colliding.
    /// </summary>
    public enum ExcelType
    {
        VIEW,
        SNAPSHOT,
        SHARING,
        OPENDATA,
        FORM,
        COEDIT,
        NOTEBOOK,
        DASH,
        CHART,
        MARKET,

        // Names the add-in (003 Client BELLEROObj) reads from view metadata.
        EXCEL_WORKBOOK = VIEW,
        EXCEL_CHART = CHART,
        EXCEL_FORM = FORM,
        EXCEL_COEDIT = COEDIT,
        EXCEL_LIST_OBJECT = 100,
        EXCEL_REFERENCE = 101,
    }

    /// <summary>
    /// FULL, DELTA and OPTIONAL are 0, 1 and 2, and every other member aliases one of them.
    /// VIEW_FILE, BUF and DATA are all FULL.
    /// </summary>
    public enum FileType
    {
        FULL,
        DELTA,
        OPTIONAL,

        // Names the tray program (002) uses for the same values.
        VIEW_FILE = FULL,
        OLD_XLS_FILE = OPTIONAL,

        // Names the add-in's sync engine (003 SheetExport) uses for the same values.
        BUF = FULL,
        DATA = FULL,
        DELTA_CELL = DELTA
    }

    /// <summary>
    /// Members fall in three numeric bands: 0 to 11, 100 to 130 and 200 to 222. Each alias carries
    /// the value of the member it names.
    /// </summary>
    public enum ObjType
    {
        UNKNOWN,
        CONNECTION,
        FORM,
        SNAPSHOT,
        OPENDATA,
        SHARING,
        SYNC,
        COEDIT,
        Dash,
        Spreadsheet,
        Market,
        VIEW_FILE,

        // Names the tray program (002) uses for the same values.
        Notebook = CONNECTION,
        Form = FORM,

        // Names the add-in's sync engine and self-tests (003 SheetExport) use. The five kinds that
        // BuildPutData serializes (CELL_RANGE, FULL_TABLE, EXTRA_TABLE, FULL_CHART, IMAGE) are the
        // kinds the engine pushes; a shared worksheet part is an ORIGINAL.
        ORIGINAL = 100,
        VIEW = 101,
        COEDIT_VIEW = 102,
        COEDIT_ORIGINAL = 103,
        VIEW_COEDIT_BCK = 104,
        VIEW_PARTIAL = 105,
        EXPORT = 106,
        NEW_CHART = 107,
        CHART = 108,
        PICTURE = 109,
        Graphic = 110,
        CELL = 111,
        COLUMN = 112,
        ROW = 113,
        RANGE = 114,
        Region = 115,
        Table = 116,
        AGGREGATE_TABLE = 117,
        PIVOT_TABLE = 118,
        EMBEDDED_CHART_OBJECT = 119,
        WORKBOOK = 120,
        /// <summary>
        /// WORKSHEET reuses 100, so no member takes 121.
        /// </summary>
        WORKSHEET = ORIGINAL,
        MERGE = 122,
        MERGE_S = 123,
        MASK = 124,
        ADHOC = 125,
        CHAT = 126,
        FILE = 127,
        INTEGRATION = 128,
        UNIT = 129,
        remote = 130,
        Snapshot = SNAPSHOT,
        view = VIEW,
        VIEW_COEDIT = COEDIT_VIEW,
        Export = EXPORT,
        Chart = CHART,
        Picture = PICTURE,
        Cell = CELL,
        WS = WORKSHEET,
        SHEET = WORKSHEET,
        CELL_RANGE = ORIGINAL,
        FULL_TABLE = EXPORT,
        EXTRA_TABLE = COEDIT_ORIGINAL,
        /// <summary>
        /// FULL_CHART equals COEDIT (7), not CHART (108), and IMAGE on the next line equals VIEW
        /// (101), not PICTURE (109). A switch on these values must use the base names once only.
        /// </summary>
        FULL_CHART = COEDIT,
        IMAGE = VIEW,

        // Names the add-in (003 Client: ribbon menus, context menu, import list, task pane) uses.
        WorkSheet = WORKSHEET,
        BELLEROCoedit = COEDIT,
        CO_EDIT = COEDIT,
        View = VIEW,
        /// <summary>
        /// The explicit values here skip 203, 205 and 209, the slots where the aliases Standalone,
        /// BELLEROTable and SHARED_RANGE sit in declaration order.
        /// </summary>
        FormRow = 200,
        FormMySent = 201,
        Recipient = 202,
        Standalone = WorkSheet,   // a view the ribbon creates from the selection, as PublishForm's User
        Sender = 204,
        BELLEROTable = FULL_TABLE,   // the kind of an Excel table (EXCEL_LIST_OBJECT)
        Reference = 206,
        STOCKS = 207,
        STREAM = 208,
        SHARED_RANGE = CELL_RANGE,   // Core.UI_SheetChange sends its formulas under the same rule as BuildPutData's CELL_RANGE
        CHART_VIEW = 210,
        MARKET_IMAGE = 211,
        XLS = 212,
        XLSM = 213,
        READONLY = 214,
        READONLYCOEDIT = 215,
        PIVOT = 216,
        SYNC_FOLDER = 217,
        SYNC_VIEW_MANAGE = 218,
        ENTIRE_WORKBOOK = 219,
        ENTIRE_WORKBOOK_REAL_TIME = 220,
        REAL_TIME = 221,
        BOOK = 222,
        User = WorkSheet
    }

    /// <summary>
    /// The base members take 0 to 41 implicitly, so a new base member must go after SUBSCRIBE_LIST
    /// or every later number shifts.
    /// </summary>
    public enum BELLEROGetType
    {
        PULL,
        PUSH,
        UPDATE,
        VIEW_LIST,
        OBJECTLIST_UPDATE,
        EVENT_CREATION,
        EVENT_UPDATE,
        EVENT_IMPORT,
        EVENT_REFRESH,
        EVENT_FORM,
        USER_FEATURES,
        GLOBAL_FEATURES,
        ADDRESSBOOK_CONTACTS,
        ADDRESSBOOK_GROUPS,
        LOGIN,
        GET_FORM,
        PULL_LIST,
        RECALCULATE,
        SUBSCRIBE,
        UNSUBSCRIBE,
        GET_TICKERS,
        GET_STOCK_VIEW,
        GET_CUSTOM_STOCK,
        TSPACE_SUBSCRIBE,
        TSPACE_UNSUBSCRIBE,
        CREATE_TSPACE_VIEW,
        PUBLISH_VIEW,
        GET_VIEW,
        VIEW_LIST_PUBLISHED,
        DELETE_FILE,
        UPDATE_KEY,
        LOCK_COEDIT,
        UNLOCK_COEDIT,
        GET_COEDIT_OBJ,
        GET_COEDIT,
        EVENT_UNLINK,
        UPDATE_ICON_UPDATED,
        CHECK_RECIPIENTS,
        REFRESH_HISTORY,
        GET_TSPACE_VIEW,
        PUBLISHED_VIEW_DETAIL,
        SUBSCRIBE_LIST,

        /// <summary>
        /// Logout and Close alias 99 further down.
        /// </summary>
        DISCONNECT = 99,

        // Names the tray program (002) uses for the same values (these numbers cross the pipes).
        Pull = PULL,
        Push = PUSH,
        PushEBOR = UPDATE,
        GetObjectListPaging = VIEW_LIST,
        GetBELLEROObjectUpdates = OBJECTLIST_UPDATE,
        EventCreate = EVENT_CREATION,
        EventUpdate = EVENT_UPDATE,
        EventImport = EVENT_IMPORT,
        EventRefresh = EVENT_REFRESH,
        EventForm = EVENT_FORM,
        UserFeature = USER_FEATURES,
        Feature = GLOBAL_FEATURES,
        AddressBook = ADDRESSBOOK_CONTACTS,
        GroupTag = ADDRESSBOOK_GROUPS,
        LogIn = LOGIN,
        GetForm = GET_FORM,
        PullList = PULL_LIST,
        Recalculate = RECALCULATE,
        Subscribe = SUBSCRIBE,
        Unsubscribe = UNSUBSCRIBE,
        Tickers = GET_TICKERS,
        GetStockView = GET_STOCK_VIEW,
        GetCustomStockView = GET_CUSTOM_STOCK,
        MarketSubscribe = TSPACE_SUBSCRIBE,
        MarketUnsubscribe = TSPACE_UNSUBSCRIBE,
        CreateView = CREATE_TSPACE_VIEW,
        Publish = PUBLISH_VIEW,
        GetViewForm = GET_VIEW,
        GetPublishedListPaging = VIEW_LIST_PUBLISHED,
        UpdateKey = UPDATE_KEY,
        LockSharing = LOCK_COEDIT,
        UnlockSharing = UNLOCK_COEDIT,
        SharingObject = GET_COEDIT_OBJ,
        Sharing = GET_COEDIT,
        Unlink = EVENT_UNLINK,
        CheckRecipients = CHECK_RECIPIENTS,
        RetrieveFile = REFRESH_HISTORY,
        GetMarketView = GET_TSPACE_VIEW,
        GetFormDetail = PUBLISHED_VIEW_DETAIL,
        Logout = DISCONNECT,

        // Names the add-in's pipe client (003 SheetExport PipeBridge.SendRequest) switches on. Each is
        // the value whose request the tray program reads in the envelope that case builds.
        GetAllStaticWorkbook = VIEW_LIST,
        GetAllStaticWorksheet = EVENT_CREATION,
        GetAllStaticNamedRange = EVENT_UPDATE,
        GetAllStaticOption = EVENT_IMPORT,
        GetAllStaticEnumItem = EVENT_REFRESH,
        GetAllDynamicOption = EVENT_FORM,
        ClientFunctionResponse = PUBLISH_VIEW,
        GetAllReactiveType = VIEW_LIST_PUBLISHED,
        GetAllReactiveObject = UPDATE_KEY,
        GetAllReactiveShow = LOCK_COEDIT,
        GetAllReactiveHideRow = UNLOCK_COEDIT,
        GetAllReactiveHideColumn = GET_COEDIT_OBJ,
        GetAllReactiveLockRow = GET_COEDIT,
        GetAllReactiveLockColumn = EVENT_UNLINK,
        GetAllReactiveMethod = CHECK_RECIPIENTS,
        GetAllReactiveValidation = REFRESH_HISTORY,
        Execution = PUBLISHED_VIEW_DETAIL,
        GetObjectLists = OBJECTLIST_UPDATE,
        PullChangesFromWx = PULL,
        GetAllServerState = PULL_LIST,
        GetFromPrimary = PUSH,
        GetFromLocation = UPDATE,
        GetFromPosition = CREATE_TSPACE_VIEW,
        FormRequest = GET_FORM,
        FormRequestEditor = GET_VIEW,
        GetAssessments = GET_TSPACE_VIEW,
        Close = DISCONNECT,
        IsAuthenticated = USER_FEATURES,
        GetFunctions = GLOBAL_FEATURES,
        GetEnumSuggestions = ADDRESSBOOK_CONTACTS,
        RecoveryFromWxRestart = ADDRESSBOOK_GROUPS,
        Authenticate = LOGIN,
        GetGridViews = GET_TICKERS,
        SelectStockView = GET_STOCK_VIEW,
        CreateStockView = GET_CUSTOM_STOCK,
        OutOfSequence = SUBSCRIBE,
        SubmitChange = UNSUBSCRIBE,

        // Names the add-in's sync engine and self-tests (003 SheetExport) use for the same values:
        // queued actions name the event they log, and a queued pipe request is a subscribe or an
        // unsubscribe envelope.
        CREATE = EVENT_CREATION,
        SAVE_SHARED_INFO = EVENT_CREATION,
        IMPORT = EVENT_IMPORT,
        SAVE_BELLERO = EVENT_IMPORT,
        REFRESH = EVENT_REFRESH,
        GET_SHEET_NO_META = EVENT_REFRESH,
        UNKNOWN_PULL = EVENT_REFRESH,
        /// <summary>
        /// REFRESH, GET_SHEET_NO_META, UNKNOWN_PULL, MERGE, EventRefresh and GetAllStaticEnumItem
        /// are all 8, so a receiver can't tell these names apart.
        /// </summary>
        MERGE = EVENT_REFRESH,
        UPDATE_CELLS = UPDATE,
        UNLINK = EVENT_UNLINK,
        PIPE_REQUEST = SUBSCRIBE,
        PIPE_NOTIFY = UNSUBSCRIBE,
        DeleteFile = DELETE_FILE,
        LOCK_SHARING = LOCK_COEDIT,
        UNLOCK_SHARING = UNLOCK_COEDIT,
        REFRESH_COEDIT = GET_COEDIT,
        UPDATE_ICON = UPDATE_ICON_UPDATED,
        PUBLISH = PUBLISH_VIEW,
        CLIENT_LOGIN = LOGIN,
        Login = LOGIN,
        login = LOGIN,
        LOGIN_USER = LOGIN,
        /// <summary>
        /// Eight names share LOGIN's 14, so ToString on 14 may give any of them. Parse by name
        /// succeeds for each, and values should be compared, not strings.
        /// </summary>
        REGISTER = LOGIN,

        // Add-in (003 SheetExport) names with no counterpart in the tray program.
        EDITING = 100,
        UpdateCollection = 101,
        UpdateObjectMap = 102,

        // Names the add-in (003 Client) sends: address book, view lookups, (un)subscribe
        // envelopes it builds itself, tickers and the task pane's history refresh.
        AB_GET_CONTACT = ADDRESSBOOK_CONTACTS,
        AB_GET_GROUPS = ADDRESSBOOK_GROUPS,
        VIEW_GET = GET_VIEW,
        GET_VIEW_GET_BY_SYNC_INDEX = GET_VIEW,
        SUBSCRIPTION = SUBSCRIBE,
        POST_VIEW_SUBSCRIBE = SUBSCRIBE,
        POST_VIEW_GET_REFRESH = SUBSCRIBE,
        POST_VIEW_UNSUBSCRIBE = UNSUBSCRIBE,
        LIST_OF_TICKERS = GET_TICKERS,
        REFRESH_VIEWS = REFRESH_HISTORY
    }

    /// <summary>
    /// ASC is 0, so an unset Sorting means ascending.
    /// </summary>
    public enum Sorting
    {
        ASC,
        DESC
    }

    /// <summary>
    /// The six base values are 0 to 5, and each later name aliases one of them.
    /// </summary>
    public enum BELLEROResponseType
    {
        UPDATE,
        FORM_UPDATE,
        SBC_STATE,
        FORCE_DELETE_METADATA,
        FORCE_DELETE_USER,
        CLIENT_MESSAGE,

        // Names the tray program (002) uses for the same values.
        Update = UPDATE,
        UpdateEventResponse = UPDATE,
        CreateEventResponse = FORM_UPDATE,
        SbcResponse = SBC_STATE,
        DeleteMetadataResponse = FORCE_DELETE_METADATA,
        YouAreDeletedResponse = FORCE_DELETE_USER,
        PushArtifactResponse = CLIENT_MESSAGE,

        // Names the add-in (003 SheetExport ProcessResponseQueue) uses for the same values.
        CON_FAILED = CLIENT_MESSAGE,
        DELETED_VIEW = FORCE_DELETE_METADATA,
        DELET_USR = FORCE_DELETE_USER,
        SBC = SBC_STATE,
        PARTIALREFRAGMENT = FORM_UPDATE
    }

    /// <summary>
    /// Three bands: 0 to 4, 100 to 103 and 200 to 206.
    /// </summary>
    public enum ViewState
    {
        PRIVATE,
        MARKET_READY,
        PUBLISHED,
        Open,
        Lock,

        // Names the add-in's self-tests (003 SheetExport) use, with no counterpart.
        EDIT = 100,
        NORMAL = 101,
        VIEW = 102,
        live = 103,

        // Names the add-in (003 Client) uses.
        LIVE = live,
        ACTIVE = 200,
        LISTEDDELETED = 201,
        LISTEDRECEIVED = 202,
        FORK = 203,
        DELETE = 204,
        CLOSED = 205,
        FINISHED = 206
    }

    /// <summary>
    /// NULL is -1, so ONLY_PULL is 0, and default(ViewPermissionType) is ONLY_PULL, not NULL or
    /// NONE. An unset field therefore reads as pull-only.
    /// </summary>
    public enum ViewPermissionType
    {
        NULL = -1,
        ONLY_PULL,
        PUSH_AND_PULL,

        // Names the add-in's sync engine (003 SheetExport) uses for the same values.
        READ = ONLY_PULL,
        READ_ONLY = ONLY_PULL,
        RO = ONLY_PULL,
        ReadOnly = ONLY_PULL,
        VIEW = ONLY_PULL,
        PERMISSION_TYPE_VIEW = ONLY_PULL,
        WRITE = PUSH_AND_PULL,
        READ_WRITE = PUSH_AND_PULL,
        RW = PUSH_AND_PULL,
        EDIT = PUSH_AND_PULL,
        PERMISSION_TYPE_EDIT = PUSH_AND_PULL,

        // Add-in (003 SheetExport) names with no counterpart.
        FORMULAS = 100,
        LOCKED = 101,
        OWNER = 102,
        SaveAsNewWorkbook = 103,

        // Names the add-in (003 Client) uses: the receiving and the sending side of a view.
        NONE = NULL,
        RECEIVER = ONLY_PULL,
        CONSUMER = ONLY_PULL,
        VIEWER_PERM = ONLY_PULL,
        SENDER = PUSH_AND_PULL,
        PROVIDER = PUSH_AND_PULL,
        Editable = PUSH_AND_PULL,
        AUTOREAD = 200,
        OVERLAY = 201,
        UNKNOWN = 202,
        CAN_IMPORT = 203,
        EXECUTE = 204
    }

    /// <summary>
    /// Implicit values 0 to 9, with View last at 9.
    /// </summary>
    public enum NotificationType
    {
        NEW_VIEW,
        UPDATE_VIEW,
        CHANGE_RECIPIENTS,
        DELETED_USER,
        UPDATE_FORM,
        DELETE_METADATA,
        UNLINK_VIEW,
        IMPORT_VIEW,
        REFRESH_VIEW,
        View
    }

    /// <summary>
    /// Implicit values 0 to 3, and OTHER, 0, is the default.
    /// </summary>
    public enum ViewCategory
    {
        OTHER,
        STOCK,

        // Names the add-in (003 Client) uses.
        File,
        NOTIFICATION
    }
}
