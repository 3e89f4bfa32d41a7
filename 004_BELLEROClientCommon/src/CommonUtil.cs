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
        public static readonly string file_path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.BASE_FOLDDER);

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

        public static string NewlineEscape(String s)
        {
            return s.Replace("\n", "<br />");
        }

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
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static object BELLEROFileLocker = new Object();

        public static string secret = Constants.DES_SECRET_KEY;
        public static string EncryptString(string data)
        {
            if (data == null)
                return null;

            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, new DESCryptoServiceProvider { Key = Encoding.ASCII.GetBytes(secret), IV = Encoding.ASCII.GetBytes(secret) }.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cs);
            sw.WriteLine(data);
            sw.Close();
            cs.Close();
            return Convert.ToBase64String(ms.ToArray());
        }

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

        public static void saveCSV(object[,] values, string filePath)
        {
            using (var writer = new StreamWriter(filePath))
            {
                for (int row = 1; row <= values.GetLength(0); row++)
                {
                    var rowValues = new StringBuilder();
                    for (int column = 1; column <= values.GetLength(1); column++)
                    {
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

        public enum ClientInstance
        {
            JARVIS,
            WWW,
            INTERNAL,
            RELEASE
        }

        public enum OBJECT_TYPE
        {
            Connection = 1,
            OpenData = 7
        }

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
        }

        public static bool getNotificationEnable(ViewBase view, long timestamp = 0)
        {
            try
            {
                bool enable = true;
                long last_msg_time = 0;

                string folder_path = Path.Combine(file_path, Configurator.config.id, view.view_server.Replace("/", "_").Replace(":", ""), view.id);
                string msg_history_path = folder_path + @"\msg_history.txt";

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

                        sr = new StreamReader(msg_history_path);

                        int line_cnt = 0;
                        while (sr.Peek() >= 0)
                        {
                            string str = sr.ReadLine();
                            if (line_cnt == 0)
                            {
                                enable = Convert.ToBoolean(str);
                            }
                            else if (line_cnt == 1)
                            {
                                last_msg_time = Convert.ToInt64(str);
                            }

                            if (++line_cnt == 2)
                            {
                                break;
                            }
                        }
                        if (sr != null)
                        {
                            sr.Close();
                            sr.Dispose();
                        }
                        sw = new StreamWriter(msg_history_path, false);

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
                            enable = false;
                        }
                        else
                        {
                            sw.WriteLine(enable);
                            if (last_msg_time != 0)
                                sw.WriteLine(last_msg_time);
                        }

                        return enable;
                    }
                    catch
                    {
                        return true;
                    }
                    finally
                    {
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
                return true;
            }
        }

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

    public enum ClientType
    {
        EXCEL,
        POWERPOINT
    }

    public enum ExcelType
    {
        VIEW,
        SNAPSHOT,
        SHARING,
        OPENDATA,
        FORM,
        COEDIT,
    }

    public enum FileType
    {
        FULL,
        DELTA,
        OPTIONAL
    }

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
    }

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

        DISCONNECT = 99
    }

    public enum Sorting
    {
        ASC,
        DESC
    }

    public enum BELLEROResponseType
    {
        UPDATE,
        FORM_UPDATE,
        SBC_STATE,
        FORCE_DELETE_METADATA,
        FORCE_DELETE_USER,
        CLIENT_MESSAGE
    }

    public enum ViewState
    {
        PRIVATE,
        MARKET_READY,
        PUBLISHED
    }

    public enum ViewPermissionType
    {
        NULL = -1,
        ONLY_PULL,
        PUSH_AND_PULL
    }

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
        REFRESH_VIEW
    }

    public enum ViewCategory
    {
        OTHER,
        STOCK
    }
}
