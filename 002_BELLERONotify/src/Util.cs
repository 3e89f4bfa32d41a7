/*
 * Manages this client's notification work against a central orchestrator. It posts and deletes
 * subscriptions, deletes local view copies the server no longer lists, and turns the server's
 * notification history into view refreshes, recording the last timestamp seen. It also handles the
 * user's RSA key pair: it creates or imports the private key in the user's folder and registers
 * the public half with the server. Encrypt and Decrypt use that key pair to wrap a random text key
 * per recipient, which then encrypts or decrypts the payload. The nested classes are the JSON
 * shapes exchanged with the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BELLERO.Client.Common;

namespace BELLERO.Notify
{
    public class Util
    {
        private static log4net.ILog log = Logger.getLogger();

        public Util()
		{

		}

        /// <summary>
        /// Posts each subscription as its own JSON request to /api/notify. The result is the
        /// response to the last request only, or null for an empty list. A missing connection is
        /// logged and then surfaces as an exception with a generic message.
        /// </summary>
        public static string Subscribe(List<SbcSubscription> subs)
        {
            if (!Notify.sbc.isConnected)
            {
                log.Error("Unable to subscribe. Your notification client is not connected.");
                throw new Exception("Internal error");
            }

            // Returning early on an empty list means no request is sent and nothing is logged.
            if (subs.Count == 0) return null;

            string ret=null;
            foreach (var sub in subs)
            {
                var jsonSub= JsonConvert.SerializeObject(sub);
                // Reset to zero for each request; the value the call writes back is not read
                // afterwards.
                long pauseMillis = 0;
                ret = Net.doPostUTF8(Net.orchestrator, "/api/notify", true, jsonSub, ref pauseMillis, false);
            }

            log.Info("Subscribed to "+subs.Count+" objects");
            return ret;
        }

        /// <summary>
        /// Mirrors Subscribe, but sends DELETE requests. The same connection check and empty-list
        /// result apply, and only the last response is returned.
        /// </summary>
        public static string Unsubscribe(List<SbcSubscription> subs)
        {
            if (!Notify.sbc.isConnected)
            {
                log.Error("Unable to unsubscribe. Your notification client is not connected.");
                throw new Exception("Internal error");
            }

            if (subs.Count == 0) return null;

            string ret=null;
            foreach (var sub in subs)
            {
                var jsonSub = JsonConvert.SerializeObject(sub);
                ret = Net.doDeleteUTF8(Net.orchestrator, "/api/notify", true, jsonSub);
            }

            log.Info("Unsubscribed to " + subs.Count + " objects");
            return ret;
        }

        /// <summary>
        /// Compares every locally stored view against the server's list and deletes each local view
        /// that has no match on both id and server. Returns true only when a deleted view is the
        /// one named in msg, so the caller can react to losing the view currently open.
        /// </summary>
        public static bool purgeUnknownViews(Message msg = null)
        {
            List<ViewObj> allViewsSrv = JsonConvert.DeserializeObject<List<ViewObj>>(API.GetObjectList());
            List<ViewObjFS> allViewsFileSystem = FileUtil.GetLocalViews();

            bool isCurrentViewOpen = false;
            foreach (ViewObjFS entry in allViewsFileSystem)
            {
                bool matchFound = false;
                foreach (ViewObj srvEntry in allViewsSrv)
                {
                    string tempServerViewSrv = srvEntry.view_server.Replace("https://", "").Replace("/", "");
                    if (srvEntry.id == entry.id && tempServerViewSrv == entry.view_server)
                    {
                        matchFound = true;
                        break;
                    }
                }


                if (matchFound == false)
                {
                    log.Info("purgeUnknownViews: deleting local data of view "+entry.filepath);
                    if(msg != null)
                    {
                        // msg's server is normalised the same way as the server list, so both
                        // sides compare in the local form.
                        if(msg.viewId == entry.id && msg.viewServer.Replace("https://", "").Replace("/", "") == entry.view_server)
                        {
                            isCurrentViewOpen = true;
                        }
                    }
                    bool deletedLocalView = FileUtil.DeleteLocalView(entry);
                }
            }

            return isCurrentViewOpen;
        }

        /// <summary>
        /// search new view
        /// </summary>
        /// <param name="ts">timestamp</param>
        /// <returns>true, if notification is view received else false</returns>
        public static bool searchNewView(long ts)
        {
            string json = JsonConvert.SerializeObject(ts);
            bool updateFails = false;
            long tempTs = 0;
            List<History> historys = API.checkNotification(json, ref tempTs);
            bool newViewReceived = false;

            if (historys.Count > 0)
            {
                foreach (var item in historys)
                {
                    // A View built only to carry id and server into the refresh calls. The other
                    // fields are left empty.
                    View tempView = new View(item.view_id, null, null, 0, item.viewServer,null,"");
                    if (item.role == HistoryRoleType.CHANGE_RECIPIENT)
                    {
                        // if new recipient, delete all things (cursor, etc) and restart
                        FileUtil.ForceFullUpdate(tempView);
                        // After ForceFullUpdate clears local state, the refresh runs only when
                        // both server and id are present. Otherwise the entry is skipped silently
                        // and no failure is recorded.
                        if (tempView.view_server != null && tempView.id != null && !FileUtil.refreshView(tempView, item.event_time))
                        {
                            updateFails = true;
                            log.Error("Can not update view (change recipient) " + tempView.id + ". viewSever: " + tempView.view_server);
                        }
                    }
                    else if ((item.role == HistoryRoleType.NEW_VIEW) || (item.role == HistoryRoleType.UPDATE))
                    {
                        // new view - will be automatically subscribed to the view
                        if (tempView.view_server != null && tempView.id != null)
                            if (!FileUtil.refreshView(tempView, item.event_time))
                            {
                                updateFails = true;
                                log.Error("Can not update view (new_view or update) " + tempView.id + ". viewSever: " + tempView.view_server);
                            }
                            else if (item.role == HistoryRoleType.NEW_VIEW)
                            {
                                // ok, we received a new view
                                newViewReceived = true;
                            }
                    }
                    else
                    {
                        // other event types like close and read ... all these are only relevant for other audience members
                        // we can neglect or ignore these events for this task
                    }
                }

                // The new timestamp is stored only if every refresh succeeded, so a failed batch
                // is asked for again on the next call from the old timestamp.
                if (!updateFails && tempTs != 0)
                {
                    // conform we have seen the data of timestamp "tempTs" 
                    FileUtil.WriteNotifyFile(tempTs);
                }
                return newViewReceived;
            }
            else
            {
                // With no history entries there is nothing that can fail, so any timestamp the
                // server returned is stored at once.
                if (tempTs != 0)
                {
                    FileUtil.WriteNotifyFile(tempTs);
                }
            }

            return newViewReceived;
        }

        /// <summary>
        /// Creates a 2048-bit RSA key pair for the configured user when no private key file exists
        /// yet, and registers its public half with the server. If the file already exists, it
        /// returns true without contacting the server. An empty or null user id returns false.
        /// </summary>
        internal static bool GenerateKey()
        {
            if (Configurator.config.id == null || Configurator.config.id == "")
                return false;

            String privateKeyPath = Path.Combine(FileUtil.file_path, Configurator.config.id, "privateKey.xml");

            // The private key is written to disk before the public key is sent to the server. If
            // sending fails, the catch below deletes the file, so a later call will create and
            // send a new pair.
            if (!File.Exists(privateKeyPath))
            {
                String userKeyDir = Path.Combine(FileUtil.file_path, Configurator.config.id);
                if (!Directory.Exists(userKeyDir))
                {
                    DirectoryInfo di = Directory.CreateDirectory(userKeyDir);
                }

                int DwKeySize = 2048;
                FileStream stream = null;
                StreamWriter outputStream = null;
                RSACryptoServiceProvider provider = new RSACryptoServiceProvider(DwKeySize);
                try
                {
                    stream = new FileStream(privateKeyPath, FileMode.Create, FileAccess.Write);
                    outputStream = new StreamWriter(stream);
                    // ToXmlString(true) includes the private parameters, so this file holds the
                    // full key pair in plain XML.
                    outputStream.Write(provider.ToXmlString(true));
                    outputStream.Flush();

                }
                catch
                {
                    return false;
                }
                finally
                {
                    if (outputStream != null)
                        outputStream.Close();

                    if (stream != null)
                        stream.Close();
                }

                try//share public key
                {
                    string publicKey = provider.ToXmlString(false);
                    PublicKey publicKeyObj = new PublicKey(null, null, null, null, publicKey);
                    long pauseMillis = 0;
                    string objectJson = JsonConvert.SerializeObject(publicKeyObj);
                    string response = Net.doPostUTF8(Net.orchestrator, Configurator.config.userKeyWebService, true, objectJson, ref pauseMillis, false);
                    // The server signals rejection with a body that starts with "err1". Throwing
                    // here sends control to the catch, which removes the key that was just
                    // written.
                    if (response.StartsWith("err1"))
                    {
                        log.Error("Error registering public key at server.");
                        throw new Exception(response);
                    }
                }
                catch
                {
                    if (File.Exists(privateKeyPath))
                        File.Delete(privateKeyPath);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Imports a private key from an XML file chosen by the caller. Its public half is
        /// registered first, and the key is then copied over the user's privateKey.xml. Any
        /// failure, including an unreadable file or invalid XML, is logged and returns false.
        /// </summary>
        internal static bool UpdateKey(String newKeyPath)
        {
            try
            {
                if (Configurator.config.id == null || Configurator.config.id == "")
                    return false;

                // make sure the path /mount/share/id exist
                String userKeyDir = Path.Combine(FileUtil.file_path, Configurator.config.id);
                if (!Directory.Exists(userKeyDir))
                {
                    DirectoryInfo di = Directory.CreateDirectory(userKeyDir);
                }


                String destPrivateKeyPath = Path.Combine(FileUtil.file_path, Configurator.config.id, "privateKey.xml");

                // FromXmlString replaces the 2048-bit key that the constructor generated, so the
                // imported key's size is what counts.
                string text = File.ReadAllText(newKeyPath);
                RSACryptoServiceProvider provider = new RSACryptoServiceProvider(2048);
                provider.FromXmlString(text);

                //post public key
                string publicKey = provider.ToXmlString(false);
                PublicKey publicKeyObj = new PublicKey(null, null, null, null,publicKey);
                long pauseMillis = 0;
                string objectJson = JsonConvert.SerializeObject(publicKeyObj);
                string response = Net.doPostUTF8(Net.orchestrator, Configurator.config.userKeyWebService, true, objectJson, ref pauseMillis, false);
                if (response.StartsWith("err1"))
                {
                    log.Error("Error registering public key at server.");
                    throw new Exception(response);
                }

                // The old key is replaced only once the server holds the new public half.
                File.Copy(newKeyPath, destPrivateKeyPath, true);
            }
            catch (Exception e)
            {
                log.Error("Error registering public key at server.", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hybrid encryption: one random 16-character key is created per call. It is encrypted with
        /// RSA-OAEP separately for each public key, and the data itself is encrypted once with AES
        /// using that key string. The result is DataEncrypt JSON flagged as encrypted, holding one
        /// SymmetricKey entry per recipient.
        /// </summary>
        internal static string Encrypt(string data, PublicKeysResponse publicKeys)
        {
            try
            {
                String symetricKey = RandomKey(SymmetricAlgorithmEnum.AES256);
                
                // The key has only ASCII characters, so ASCII bytes here and UTF-8 decoding in
                // Decrypt give the same string.
                byte[] symetricKeyBytes = Encoding.ASCII.GetBytes(symetricKey);
                List<SymmetricKey> symmetricKeys = new List<SymmetricKey>();

                foreach (PublicKey publicKey in publicKeys.publicKeys)
                {
                    RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
                    provider.FromXmlString(publicKey.key);
                    // The second argument true selects OAEP padding, and Decrypt uses the same
                    // setting.
                    byte[] encryptedKey = provider.Encrypt(symetricKeyBytes, true);
                    symmetricKeys.Add(new SymmetricKey(publicKey.userId, Convert.ToBase64String(encryptedKey)));
                }

                string encryptedData = CommonUtil.EncryptStringAES(data, symetricKey);

                return JsonConvert.SerializeObject(new DataEncrypt(true, symmetricKeys, encryptedData, SymmetricAlgorithmEnum.AES256));
            }
            catch (Exception ex)
            {
                log.Error("Error encrypting data.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reverses Encrypt for the configured user. It looks for entries whose userId matches the
        /// user, unwraps the first one the private key can decrypt, then decrypts the data with AES
        /// for AES256 and DES for any other algorithm value. Unencrypted payloads are returned as
        /// they are, and null means no entry could be unwrapped.
        /// </summary>
        internal static string Decrypt(string jsonDataEncrypt)
        {
            try
            {
                DataEncrypt dataEncrypt = JsonConvert.DeserializeObject<DataEncrypt>(jsonDataEncrypt);
                if (dataEncrypt.Encrypt)
                {
                    String symmetricKeyString = null;
                    string text = System.IO.File.ReadAllText(Path.Combine(FileUtil.file_path, Configurator.config.id, "privateKey.xml"));
                    RSACryptoServiceProvider provider = new RSACryptoServiceProvider(2048);
                    provider.FromXmlString(text);
                    foreach (SymmetricKey symmetricKey in dataEncrypt.symmetricKeys)
                    {
                        if (symmetricKey.userId.Equals(Configurator.config.id))
                        {
                            Byte[] encryptedKey = Convert.FromBase64String(symmetricKey.Key);
                            // A failed unwrap is swallowed so that the loop can try further
                            // entries with the same user id, such as one made for an earlier key.
                            try
                            {
                                Byte[] symmetricKeyBytes = provider.Decrypt(encryptedKey, true);
                                symmetricKeyString = Encoding.UTF8.GetString(symmetricKeyBytes);
                                break;
                            }
                            catch
                            {
                            }
                        }
                    }

                    if (symmetricKeyString == null)
                    {
                        log.Info("This user can't decipher this message.");
                        return null;
                    }

                    if (dataEncrypt.symmetricAlgorithm == SymmetricAlgorithmEnum.AES256)
                        return CommonUtil.DecryptStringAES(dataEncrypt.data, symmetricKeyString);
                    else
                        return CommonUtil.DecryptStringDES(dataEncrypt.data, symmetricKeyString);
                }
                else return dataEncrypt.data;
            }
            catch (Exception ex)
            {
                log.Error("Error Decrypting message.",ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a random key string of 16 characters for AES256 and 8 for every other value. Each
        /// character comes from 4 random bytes read as an unsigned integer and reduced modulo the
        /// 66 allowed characters. For example, 100 % 66 = 34, which selects 'j'.
        /// </summary>
        public static string RandomKey(SymmetricAlgorithmEnum symmetricAlgorithmEnum)
        {
            try
            {
                // 66 characters in all: 25 uppercase letters without I, 25 lowercase letters
                // without l, the 10 digits and 6 symbols.
                const string allowedChars = "ABCDEFGHJKLMNOPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz0123456789$#+-*^";
                int length;
                if (symmetricAlgorithmEnum == SymmetricAlgorithmEnum.AES256)
                    length = 16;
                else
                    length = 8;
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    char[] key = new char[length];
                    byte[] buffer = new byte[4];
                    for (int i = 0; i < length; i++)
                    {
                        rng.GetBytes(buffer);
                        key[i] = allowedChars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)allowedChars.Length)];
                    }
                    return new string(key);
                }
            }
            catch (Exception ex)
            {
                log.Error("Error getting random key.", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Wraps the list of recipient public keys that Encrypt iterates over.
        /// </summary>
        public class PublicKeysResponse
        {
            public List<PublicKey> publicKeys;

            public PublicKeysResponse(List<PublicKey> publicKeys)
            {
                this.publicKeys = publicKeys;
            }
        }

        /// <summary>
        /// A public key as exchanged with the server. The constructor does not set userMail, and
        /// when registering a key only the key XML is filled in.
        /// </summary>
        public class PublicKey
        {
            public PublicKey(string id, string userId, string creationTime, string description, string key)
            {
                this.id = id;
                this.userId = userId;
                this.creationTime = creationTime;
                this.description = description;
                this.key = key;
            }

            public string id;
            public string userId;
            public string userMail;
            public string creationTime;
            public string description;
            public string key;
        }

        /// <summary>
        /// The encrypted envelope. Newtonsoft serializes the public fields under these same names,
        /// so renaming a field changes the JSON format on the wire.
        /// </summary>
        public class DataEncrypt
        {
            public DataEncrypt(bool Encrypt, List<SymmetricKey> symmetricKeys, string data, SymmetricAlgorithmEnum symmetricAlgorithm)
            {
                this.Encrypt = Encrypt;
                this.symmetricKeys = symmetricKeys;
                this.data = data;
                this.symmetricAlgorithm = symmetricAlgorithm;
            }

            /// <summary>
            /// When false, data holds plain text, and Decrypt returns it without looking for any
            /// keys.
            /// </summary>
            public bool Encrypt;
            public List<SymmetricKey> symmetricKeys;
            public string data;
            public SymmetricAlgorithmEnum symmetricAlgorithm;
        }
        /// <summary>
        /// One recipient's copy of the symmetric key: the text key encrypted with RSA and then
        /// Base64-encoded.
        /// </summary>
        public class SymmetricKey
        {
            public SymmetricKey(string userId, string Key)
            {
                this.userId = userId;
                this.Key = Key;
            }

            public string userId;
            public string Key;
        }

        /// <summary>
        /// Decrypt treats AES256 as AES and every other value, NONE included, as DES. RandomKey
        /// makes 16-character keys only for AES256.
        /// </summary>
        public enum SymmetricAlgorithmEnum { DES, AES128, AES192, AES256, NONE = 99 };
    }
}
