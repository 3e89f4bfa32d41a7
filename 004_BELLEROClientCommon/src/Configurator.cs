/*
 * Holds the client's process-wide settings in static fields, and reads and writes them as a
 * per-user file of "key value" lines. The static constructor runs first. It applies overrides from
 * an AES-encrypted license file to the server address, protocol, instance and client type. Only
 * then does it load the config and build the help and sign-up URLs, so both use the overridden
 * values. Load, Save and ResetConfig guard the config file with a named mutex, and ResetConfig
 * also sets a named auto-reset event so other holders of that name can react. Email checks map the
 * domain to ASCII before a regex match, and a PBKDF2-HMAC-SHA256 routine derives the 32-byte AES
 * key that license decryption uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using Newtonsoft.Json;



namespace BELLERO.Client.Common
{
    public static class Configurator
    {

        /// <summary>
        /// Four entries in a fixed order: the first is built from null and the others from the
        /// Strings values for English, Spanish and Indonesian.
        /// </summary>
        public static readonly List<Culture> cultures = new List<Culture> { 
            new Culture(null), 
            new Culture(Strings.English),
            new Culture(Strings.Spanish),
            new Culture(Strings.Indonesian)
        };

        public static bool httpProtocol = true;
        /// <summary>
        /// Built-in default that a "serverInstance=" line in the license file replaces.
        /// </summary>
        public static string serverInstance = "SBS_2.2";
        /// <summary>
        /// Host and path with no scheme; the scheme prefix and a path suffix are added wherever a
        /// URL is built. A license line "defaultServerAddress=..." replaces it.
        /// </summary>
        public static string defaultServerAddress = "server.example/SBS_2.2";
        /// <summary>
        /// Replaced by a "clientType=" license line holding an enum member name.
        /// </summary>
        public static CommonUtil.ClientInstance clientType = CommonUtil.ClientInstance.WWW;


        public static string viewServerAddress;
        /// <summary>
        /// Assigned only in the static constructor, so a later change to httpProtocol or
        /// defaultServerAddress does not update it.
        /// </summary>
        public static string documentationPluginAddress;
        public static string documentationTspaceAddress;
        public static string createUserAddress;

        public static bool defaulUntrustedCert = false;

        //global config file.
        public static Config config = new Config();

        // Synchronize access to config
        public static Mutex configMutex = new Mutex(false, Common.configMutexName);
        /// <summary>
        /// Auto-reset, so each Set releases one waiting thread and then returns to unsignalled.
        /// Because the event is named, another process that opens the same name shares it.
        /// </summary>
        public static EventWaitHandle configSignal = new EventWaitHandle(false, EventResetMode.AutoReset, Common.configSignalName);
        public delegate void MenuInvalidateDelegateType();
        public static MenuInvalidateDelegateType menuInvalidateDelegate = null;

        /// <summary>
        /// Carries a failure out of DomainMapper, since a MatchEvaluator can only return the
        /// replacement text. IsValidEmail clears it before each Replace.
        /// </summary>
        private static bool problem = false;

        /// <summary>
        /// The order matters: the license must be read before Load and the URL lines, because both
        /// use httpProtocol and defaultServerAddress.
        /// </summary>
        static Configurator()
        {
            LoadLicense();

            // Replaces the instance that the field initializer created, so no code sees that first
            // object after static setup.
            config = Load();

            documentationPluginAddress = (httpProtocol ? "https://" : "http://") + defaultServerAddress + "/tspace-admin-html/index.html#!/Guia_Configuracion/esguiaConfiguracion.html";
            documentationTspaceAddress = (httpProtocol ? "https://" : "http://") + defaultServerAddress + "/tspace-admin-html/index.html#!/Guia_Configuracion/esguiaConfiguracion.html";
            createUserAddress = (httpProtocol ? "https://" : "http://") + defaultServerAddress + "/tspace-admin-ng/#!/create";
        }

        /// <summary>
        /// Empty on purpose: calling it makes the runtime run the static constructor, which loads
        /// the license and config, at a point the caller chooses.
        /// </summary>
        public static void Init() { }

        /**
         * When the email can't be validated and needs to resend the email
         */
        public static void UI_ResendActivation(PendingRegistrationForm form)
        {
            // Closing the form is the whole of this method's work.
            form.Close();
        }
        /// <summary>
        /// Returns false for null or empty input, for a domain that IdnMapping rejects, and for
        /// anything the format pattern does not match.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            problem = false;
            // Stops here before Regex.Replace, which would throw on a null input.
            if (String.IsNullOrEmpty(email)) return false;


            // Use IdnMapping class to convert Unicode domain names.
            email = Regex.Replace(email, @"(@)(.+)$", DomainMapper);
            // A domain rejected by IdnMapping fails here. Otherwise the ASCII form must match the
            // pattern. The local part is either a quoted string or starts and ends with a letter
            // or digit with no two dots in a row. The domain is either a bracketed dotted IPv4
            // literal, or labels ending in a top-level part of 2 to 24 letters, digits or hyphens.
            if (problem) return false;

            // Return true if email is in valid e-mail format. 
            return Regex.IsMatch(email,
                  @"^(?("")(""[^""]+?""@)|(([0-9a-zA-Z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-zA-Z])@))" +
                   @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-zA-Z][-0-9a-zA-Z]*[0-9a-zA-Z]*\.)+[a-zA-Z0-9][\-a-zA-Z0-9]{0,22}[a-zA-Z0-9]))$",
                   RegexOptions.IgnoreCase);
        }
        private static string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            // The match starts at the first "@", so for "a@b@c" group 2 is "b@c" and the later "@"
            // goes to IdnMapping.
            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                // The domain is returned unchanged; the caller rejects the address through the
                // flag instead.
                problem = true;
            }
            return match.Groups[1].Value + domainName;
        }



        /**
         * If it fails it raises an exception. The caller should show a dialog.
         */
        public static void Save(Config config)
        {
            // the definition of the whole config is here and with the constructor!
            string[] lines = {
                                 "httpProtocol " + Convert.ToString(config.httpProtocol),
                                 "baseURI " + (config.baseURI == null ? "" : config.baseURI.ToString()),
                                 "untrusted_cert " + Convert.ToString(config.untrusted_cert),
                                 "id " + config.id,
                                 "user_name " + config.user_name,
                                 "email " + (config.email == null ? "" : config.email.ToLower()),
                                 "password " + config.password,
                                 "useProxy " + Convert.ToString(config.useProxy),
                                 "proxy " + config.proxy,
                                 "port " + config.port,
                                 "useCredentials " + Convert.ToString(config.useCredentials),
                                 "proxy_user_name " + config.proxy_user_name,
                                 "proxy_password " + config.proxy_password,
                                 "proxy_domain " + config.proxy_domain,
                                 "culture " + config.culture.GetName(),
                                 "not_ask_again " + config.notAskAgain,
                                 "first_run " + config.firstRun.ToString(),
                                 "show_open_data " + config.showOpenData.ToString(),
                                 "useAutomatic " + config.useAutomatic.ToString(),
                                 "useSync " + config.useSync.ToString(),
                                 "addressbookType " + config.addressbookType,
                                 "authenticationType " + config.authenticationType,
                                 "addressbook " + config.addressbook.ToString(),
                                 "useServices " + config.useServices.ToString(),
                                 "history_size " + config.history_size,
                                 "useStock " + config.useStock.ToString(),
                                 "publicRegistration " + config.publicRegistration.ToString(),
                                 "tspace " + config.tspace.ToString(),
                                 "publisher " + config.publisher.ToString(),
                                 "tspaceLink " + config.tspaceLink.ToString(),
                                 "globalUser " + config.globalUser.ToString(),
                                 "syncAddin " + config.syncAddin.ToString(),
                                 "simplifiedRibbon " + config.simplifiedRibbon.ToString(),
                                 "activation " + config.activation.ToString(),
                                 "formEnabled " + config.formEnabled.ToString(),
                                 "versioningEnabled " + config.versioningEnabled.ToString(),
                                 "versionLimits " + config.versionLimits,
                                 "autoVersioningEnabled " + config.autoVersioningEnabled.ToString(),
                                 "sharingEnabled " + config.sharingEnabled.ToString(),
                                 "autoHighlightsEnabled " + config.autoHighlightsEnabled.ToString(),
                                 "fullRibbonEnabled " + config.fullRibbonEnabled.ToString()
                             };

            // Each line above is a key, one space and the value, which is the format Load splits
            // on the first space. Every key written has a matching case in Load, so a new setting
            // needs an entry in both places. Booleans come out as "True" or "False", which
            // Convert.ToBoolean in Load reads back. A null baseURI or email becomes an empty
            // value.
            bool gotLock = false;
            try
            {
                // Waits at most 500 ms for another holder of the named mutex. On timeout it throws
                // before the file is touched, and gotLock stays false.
                if (!configMutex.WaitOne(500))
                    throw new Exception(Strings.GENERIC_ERROR);
                gotLock = true;

                // Rewrites the whole file in UTF-8, so keys not in the array are dropped from
                // disk.
                File.WriteAllLines(Common.configfile_path, lines, System.Text.Encoding.UTF8);

                // gotLock tells the catch below whether the mutex is held, so it releases only a
                // lock that was actually taken.
                if (gotLock)
                    configMutex.ReleaseMutex();
            }
            catch (Exception ex)
            {
                if (gotLock)
                    configMutex.ReleaseMutex();

                // Rethrows both the timeout and any write error, so the culture below is applied
                // only after a successful write.
                throw ex;
            }

            // The parameter named config shadows the static field. Save therefore writes and
            // applies the given object but leaves Configurator.config unchanged.
            config.culture.Apply();
        }

        /**
         * Checks the configuration file. If it doesn't exist, uses the default values
         **/
        public static Config Load()
        {
            // The mutex is taken only when one of the two files exists, so the defaults branch
            // runs without locking.
            bool gotLock = false;
            // Keys that are absent from the file keep the values Config's constructor gave them.
            Config configFromFile = new Config();
            try
            {

                // There are three sources in priority order: the saved config file, then a
                // credentials file from the installer, then defaults only.
                if (File.Exists(Common.configfile_path))
                {
                    // A timeout throws into the empty catch below. The caller then gets this
                    // Config with constructor values and no baseURI set by this method.
                    if (!configMutex.WaitOne(500))
                        throw new Exception(Strings.GENERIC_ERROR);
                    gotLock = true;

                    // A value that fails to parse, such as "port abc" or "useProxy yes", throws to
                    // the empty catch and ends the loop. Lines already read keep their values, and
                    // all later lines fall back to defaults.
                    foreach (var line in File.ReadAllLines(Common.configfile_path, System.Text.Encoding.UTF8))
                    {
                        // A line with no space, or one that starts with a space (giving an empty
                        // key), is skipped by the check below.
                        string[] linePair = line.Split(new char[] { ' ' }, 2); //< maximum 2 pairs. The second part can have whitespace characters				
                        // Unknown keys match no case and are silently ignored.
                        if (linePair.Length >= 2 && linePair[0].Length >= 1)
                            switch (linePair[0])
                            {
                                case "baseURI":
                                    {
                                        if (linePair[1] == null ||
                                            linePair[1].Length == 0)
                                            configFromFile.baseURI = new Uri((httpProtocol ? "https://" : "http://") + defaultServerAddress + "/tspace", UriKind.Absolute);
                                        else
                                            configFromFile.baseURI = new Uri(linePair[1], UriKind.Absolute);
                                        break;
                                    }
                                case "untrusted_cert":
                                    {
                                        // Convert.ToBoolean ignores case and surrounding
                                        // whitespace, so "true", "True" and " TRUE " all parse.
                                        configFromFile.untrusted_cert = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "httpProtocol":
                                    {
                                        // Stored only on the returned Config; the static
                                        // httpProtocol used for building URLs keeps its license or
                                        // default value.
                                        configFromFile.httpProtocol = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "id":
                                    {
                                        configFromFile.id = linePair[1];
                                        break;
                                    }
                                case "user_name":
                                    {
                                        configFromFile.user_name = linePair[1];
                                        break;
                                    }
                                case "email":
                                    {
                                        // Lower-cased on read as Save does on write, so
                                        // comparisons elsewhere see one form.
                                        configFromFile.email = linePair[1].ToLower();
                                        break;
                                    }
                                case "password":
                                    {
                                        // Kept exactly as stored. The installer branch below
                                        // stores the result of CommonUtil.EncryptString, so this
                                        // holds whatever form was last saved.
                                        configFromFile.password = linePair[1];
                                        break;
                                    }
                                case "useProxy":
                                    {
                                        configFromFile.useProxy = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "proxy":
                                    {
                                        configFromFile.proxy = linePair[1];
                                        break;
                                    }
                                case "port":
                                    {
                                        // Convert.ToInt32 throws on non-numeric or out-of-range
                                        // text, which ends parsing at this line.
                                        configFromFile.port = Convert.ToInt32(linePair[1]);
                                        break;
                                    }
                                case "useCredentials":
                                    {
                                        configFromFile.useCredentials = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "proxy_user_name":
                                    {
                                        configFromFile.proxy_user_name = linePair[1];
                                        break;
                                    }
                                case "proxy_password":
                                    {
                                        configFromFile.proxy_password = linePair[1];
                                        break;
                                    }
                                case "proxy_domain":
                                    {
                                        configFromFile.proxy_domain = linePair[1];
                                        break;
                                    }
                                case "culture":
                                    {
                                        // Rebuilt from the name that Save wrote with GetName.
                                        configFromFile.culture = new Culture(linePair[1]);
                                        break;
                                    }
                                case "useAutomatic":
                                    {
                                        configFromFile.useAutomatic = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "useSync":
                                    {
                                        configFromFile.useSync = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "addressbookType":
                                    {
                                        configFromFile.addressbookType = linePair[1];
                                        break;
                                    }
                                case "authenticationType":
                                    {
                                        configFromFile.authenticationType = linePair[1];
                                        break;
                                    }
                                case "addressbook":
                                    {
                                        configFromFile.addressbook = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }

                                case "not_ask_again":
                                    {
                                        // Only exact-case "True" and "False" are turned into
                                        // lower-case "true" and "false" before
                                        // CompleteNotAskAgain. Any other text is passed through
                                        // unchanged.
                                        if (linePair[1].Equals("True"))
                                        {
                                            configFromFile.notAskAgain = Config.CompleteNotAskAgain("true");
                                        }
                                        else if (linePair[1].Equals("False"))
                                        {
                                            configFromFile.notAskAgain = Config.CompleteNotAskAgain("false");
                                        }
                                        else
                                        {
                                            configFromFile.notAskAgain = Config.CompleteNotAskAgain(linePair[1]);
                                        }
                                        break;
                                    }
                                case "first_run":
                                    {
                                        configFromFile.firstRun = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "show_open_data":
                                    {
                                        configFromFile.showOpenData = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "useServices":
                                    {
                                        configFromFile.useServices = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "useStock":
                                    {
                                        configFromFile.useStock = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "history_size":
                                    {
                                        // Same Int32 rule as port: a bad value ends the parse.
                                        configFromFile.history_size = Convert.ToInt32(linePair[1]);
                                        break;
                                    }
                                case "activation":
                                    {
                                        configFromFile.activation = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "formEnabled":
                                    {
                                        configFromFile.formEnabled = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "autoHighlightsEnabled":
                                    {
                                        configFromFile.autoHighlightsEnabled = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "versioningEnabled":
                                    {
                                        configFromFile.versioningEnabled = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "versionLimits":
                                    {
                                        // Same Int32 rule as port: a bad value ends the parse.
                                        configFromFile.versionLimits = Convert.ToInt32(linePair[1]);
                                        break;
                                    }
                                case "autoVersioningEnabled":
                                    {
                                        configFromFile.autoVersioningEnabled = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "sharingEnabled":
                                    {
                                        configFromFile.sharingEnabled = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "fullRibbonEnabled":
                                    {
                                        configFromFile.fullRibbonEnabled = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "publicRegistration":
                                    {
                                        configFromFile.publicRegistration = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "tspace":
                                    {
                                        configFromFile.tspace = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "publisher":
                                    {
                                        configFromFile.publisher = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "tspaceLink":
                                    {
                                        configFromFile.tspaceLink = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "globalUser":
                                    {
                                        configFromFile.globalUser = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "syncAddin":
                                    {
                                        configFromFile.syncAddin = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "simplifiedRibbon":
                                    {
                                        configFromFile.simplifiedRibbon = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                            }
                    }
                }
                else if (File.Exists(Common.loginFromInstaller_path))
                {
                    // Reached only when no config file exists. The mutex guards this file as well.
                    if (!configMutex.WaitOne(500))
                        throw new Exception(Strings.GENERIC_ERROR);
                    gotLock = true;
                    // We found a credentials file generated during installation, so we need to parse it.
                    foreach (var line in File.ReadAllLines(Common.loginFromInstaller_path, System.Text.Encoding.UTF8))
                    {
                        string[] linePair = line.Split(new char[] { ' ' }, 2); //< maximum 2 pairs. The second part can have whitespace characters
                        if (linePair.Length >= 2 && linePair[0].Length >= 1)
                            switch (linePair[0])
                            {
                                // Only user_name and password are read from the installer file;
                                // any other key is ignored.
                                case "user_name":
                                    {
                                        configFromFile.user_name = linePair[1];
                                        break;
                                    }
                                case "password":
                                    {
                                        // Stored through CommonUtil.EncryptString, unlike the
                                        // config-file branch, which stores the password text as
                                        // read.
                                        configFromFile.password = CommonUtil.EncryptString(linePair[1]);
                                        break;
                                    }
                            }
                    }
                    // The installer file carries no address, so the built-in or license-supplied
                    // server address is used.
                    configFromFile.baseURI = new Uri((httpProtocol ? "https://" : "http://") + defaultServerAddress + "/tspace",
                                                     UriKind.Absolute);
                }

                // default values
                else
                {
                    configFromFile.baseURI = new Uri((httpProtocol ? "https://" : "http://") + defaultServerAddress + "/tspace",
                                                     UriKind.Absolute);
                }
            }
            catch (Exception)
            { }

            // Placed after the catch so the mutex is released even when parsing threw partway.
            if (gotLock)
                configMutex.ReleaseMutex();

            // Runs for every returned Config, including one left partly filled by a swallowed
            // exception.
            configFromFile.culture.Apply();
            return configFromFile;
        }

        /// <summary>
        /// PBKDF2 with HMAC-SHA256 as the PRF. For block i (1-based), U1 = HMAC(salt || i as 4
        /// big-endian bytes) and each later Uj = HMAC(Uj-1). The block is the XOR of U1 through
        /// U{iterationCount}, blocks are joined, and the result is cut to dklen bytes.
        /// </summary>
        public static byte[] PBKDF2Sha256GetBytes(int dklen, byte[] password, byte[] salt, int iterationCount)
        {
            using (var hmac = new HMACSHA256(password))
            {
                // SHA-256 gives 256 bits, so hashLength is 32 and the round-up for a partial byte
                // never applies.
                int hashLength = hmac.HashSize / 8;
                if ((hmac.HashSize & 7) != 0)
                    hashLength++;
                // keyLength becomes the block count, rounded up below. For example, dklen 32 gives
                // 1 block and dklen 40 gives 1 + 1 = 2 blocks.
                int keyLength = dklen / hashLength;
                // Negative lengths are rejected before any hashing.
                if ((long)dklen > 0xFFFFFFFFL * hashLength || dklen < 0)
                    throw new ArgumentOutOfRangeException("dklen");
                if (dklen % hashLength != 0)
                    keyLength++;
                // Holds the salt plus 4 trailing bytes, which are rewritten with each block index.
                byte[] extendedkey = new byte[salt.Length + 4];
                Buffer.BlockCopy(salt, 0, extendedkey, 0, salt.Length);
                using (var ms = new MemoryStream())
                {
                    for (int i = 0; i < keyLength; i++)
                    {
                        // Writes the 1-based index big-endian, so the first block hashes salt
                        // followed by 00 00 00 01.
                        extendedkey[salt.Length] = (byte)(((i + 1) >> 24) & 0xFF);
                        extendedkey[salt.Length + 1] = (byte)(((i + 1) >> 16) & 0xFF);
                        extendedkey[salt.Length + 2] = (byte)(((i + 1) >> 8) & 0xFF);
                        extendedkey[salt.Length + 3] = (byte)(((i + 1)) & 0xFF);
                        byte[] u = hmac.ComputeHash(extendedkey);
                        // Zeroes the index bytes so only the salt stays in the buffer between
                        // blocks.
                        Array.Clear(extendedkey, salt.Length, 4);
                        // f starts as the U1 array itself. Each later ComputeHash returns a new
                        // array, so XORing into f never touches the current u.
                        byte[] f = u;
                        // With iterationCount 1 this loop does not run and the block is just U1.
                        for (int j = 1; j < iterationCount; j++)
                        {
                            u = hmac.ComputeHash(u);
                            for (int k = 0; k < f.Length; k++)
                            {
                                f[k] ^= u[k];
                            }
                        }
                        // The block is appended before it is cleared, so the stream holds the only
                        // copy.
                        ms.Write(f, 0, f.Length);
                        Array.Clear(u, 0, u.Length);
                        Array.Clear(f, 0, f.Length);
                    }
                    // Keeps the first dklen bytes. With dklen 40, 64 bytes are made and the last
                    // 24 are dropped.
                    byte[] dk = new byte[dklen];
                    ms.Position = 0;
                    ms.Read(dk, 0, dklen);
                    ms.Position = 0;

                    // Overwrites the stream's bytes with zeros before it is disposed. Writing from
                    // position 0 over the existing length does not grow the stream.
                    for (long i = 0; i < ms.Length; i++)
                    {
                        ms.WriteByte(0);
                    }
                    Array.Clear(extendedkey, 0, extendedkey.Length);
                    return dk;
                }
            }
        }

        /// <summary>
        /// AES with AesManaged defaults (CBC mode, PKCS7 padding). The 32-byte key makes it
        /// AES-256, and the ciphertext is returned as Base64.
        /// </summary>
        private static string Encrypt(string plainText)
        {
            // Must stay byte-for-byte the same as the IV in Decrypt, or text encrypted here will
            // not decrypt there.
            byte[] iv = new byte[] {
                0x72,
               0x37,
               0xAF,
               0x0A,
               0xC3,
               0xB2,
               0x7E,
               0x58,
               0xE3,
               0x8B,
               0x5C,
               0x9C,
               0xD9,
               0xD2,
               0x85,
               0xC3
            };

            // Each call reruns the full key derivation of 65536 HMAC rounds.
            byte[] ekey = getKey();

            byte[] key = new byte[32];

            // getKey already returns exactly 32 bytes, so this copy equals ekey.
            Array.Copy(ekey, key, 32);

            var aes = new AesManaged();
            ICryptoTransform encryptor = aes.CreateEncryptor(key, iv);

            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(
                        encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
        }
        /// <summary>
        /// Reverses Encrypt with the same key, IV and mode. Bad Base64 throws FormatException; a
        /// wrong key or damaged data usually fails the padding check with CryptographicException.
        /// </summary>
        private static string Decrypt(string base64Encrypted)
        {
            byte[] iv = new byte[] {
                0x72,
               0x37,
               0xAF,
               0x0A,
               0xC3,
               0xB2,
               0x7E,
               0x58,
               0xE3,
               0x8B,
               0x5C,
               0x9C,
               0xD9,
               0xD2,
               0x85,
               0xC3
            };
            byte[] ekey = getKey();

            byte[] key = new byte[32];

            Array.Copy(ekey, key, 32);

            var aes = new AesManaged();
            ICryptoTransform decryptor = aes.CreateDecryptor(key, iv);

            // Decodes the whole string. Whitespace is allowed by the Base64 decoder, but any other
            // non-Base64 character throws.
            byte[] base64Bytes = Convert.FromBase64CharArray(
                        base64Encrypted.ToCharArray(), 0, base64Encrypted.Length);

            byte[] decryptedBytes = decryptor.TransformFinalBlock(base64Bytes, 0, base64Bytes.Length);
            return Encoding.UTF8.GetString(decryptedBytes);

        }

        // Generate Key for AES-CBC-Pkcs7 256-bit encryption
        public static byte[] getKey()
        {
            // PBKDF2-HMAC-SHA-256
            string saltTest = "<SALT_PLACEHOLDER>";
            // The salt and password strings are turned into ASCII bytes, so the derived key
            // depends on both strings staying exactly as written.
            byte[] saltBuff = System.Text.Encoding.ASCII.GetBytes(saltTest);
            string passTest = "<PASSWORD_PLACEHOLDER>";
            byte[] passBuff = System.Text.Encoding.ASCII.GetBytes(passTest);

            // Asks for 32 bytes, which is one SHA-256 block, so the block loop runs once with
            // 65536 iterations.
            var key = PBKDF2Sha256GetBytes(32, passBuff, saltBuff, 65536);

            return key;
        }

        /// <summary>
        /// Any failure is swallowed: a missing, short or corrupt file leaves the built-in defaults.
        /// Values already applied from earlier license lines stay applied.
        /// </summary>
        public static void LoadLicense()
        {
            try
            {
                if (File.Exists(Common.license_path))
                {
                    // Drops the first 44 characters of the file and decrypts the rest as Base64.
                    // The plain text is split on CR and LF with empty entries removed, so CRLF
                    // endings do not make blank lines. A file shorter than 44 characters throws
                    // ArgumentOutOfRangeException, which the catch swallows.
                    string[] licenseLines = Decrypt(File.ReadAllText(Common.license_path, System.Text.Encoding.UTF8).Substring(44)).Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var line in licenseLines)
                    {
                        // Splits on the first "=" only, so a value may itself contain "=".
                        string[] linePair = line.Split(new char[] { '=' }, 2); //< maximum 2 pairs. The second part can have whitespace characters				
                        if (linePair.Length >= 2 && linePair[0].Length >= 1)
                        {
                            switch (linePair[0])
                            {
                                case "serverInstance":
                                    {
                                        // Each recognised key overwrites a static default; unknown
                                        // keys are ignored.
                                        serverInstance = linePair[1];
                                        break;
                                    }
                                case "defaultServerAddress":
                                    {
                                        defaultServerAddress = linePair[1];
                                        break;
                                    }
                                case "httpProtocol":
                                    {
                                        // Boolean.Parse rules apply: case and surrounding spaces
                                        // are ignored, and any other text throws, which stops the
                                        // remaining lines.
                                        httpProtocol = Convert.ToBoolean(linePair[1]);
                                        break;
                                    }
                                case "clientType":
                                    {
                                        // Enum.Parse here is case-sensitive. An unknown name
                                        // throws and ends license processing at this line.
                                        clientType = (CommonUtil.ClientInstance)Enum.Parse(typeof(CommonUtil.ClientInstance), linePair[1]);
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the saved file and replaces the in-memory config with defaults, but keeps the
        /// activation flag. Nothing is written back to disk here.
        /// </summary>
        public static void ResetConfig()
        {
            bool gotLock = false;
            try
            {
                // On timeout the catch shows an error box and neither the file nor config changes.
                if (!configMutex.WaitOne(500))
                    throw new Exception(Strings.GENERIC_ERROR);
                gotLock = true;

                //We maintain the previous activation status
                bool activation = config.activation;
                //We delete the configfile
                if (File.Exists(Common.configfile_path))
                {
                    // If the delete throws, the catch runs before config is replaced, so the old
                    // settings stay in memory.
                    File.Delete(Common.configfile_path);
                }

                // load a new configuration-file with default-options
                config = new Config();
                // Applies the default culture at once, because no Load or Save follows.
                config.culture.Apply();

                // Restores activation only on the in-memory object. The file stays deleted until a
                // later Save writes it.
                config.activation = activation;
                // Wakes one waiter on the named event, which may be in another process, to report
                // the reset.
                bool result = configSignal.Set();
            }
            catch (Exception)
            {
                // Shown for any failure, including a lock timeout.
                DialogResult dr = MessageBox.Show(Strings.GENERIC_ERROR,
                                                  Strings.MSGBOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Released only if WaitOne succeeded, and only after the message box is closed.
            if (gotLock)
                configMutex.ReleaseMutex();
        }

        /// <summary>
        /// Reads the static config, so after ResetConfig it reflects whatever id the new default
        /// Config carries.
        /// </summary>
        public static bool isAuthenticated()
        {
            // Returns true only when id is neither null nor empty, the same test as
            // string.IsNullOrEmpty negated.
            if (Configurator.config.id != null)
            {
                return Configurator.config.id != "";
            }
            return false;
        }

    }
}
