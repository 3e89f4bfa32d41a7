/*
 * Holds the client's connection, proxy, account and feature settings, and validates them when they
 * are built from user input. The full constructor checks the credentials and the server URL, makes
 * the URL end with a slash, and keeps proxy details only when the matching flags are on. The
 * parameterless constructor builds a blank configuration and reads two of its defaults from
 * Configurator. A five-character string of '0'/'1' flags records which prompts the user chose not
 * to see again, and it is read and written by position. Two static methods read feature lists,
 * write the parsed values into the shared Configurator.config instance, and then persist it
 * through Configurator.Save.
 */
using BELLERO.Client.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELLERO.Client.Common
{
    public class Config
    {
        public Uri baseURI { get; set; }
        public bool untrusted_cert { get; set; }
        public bool httpProtocol { get; set; }
        public string id { get; set; }
        public string user_name { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public bool useProxy { get; set; }
        public string proxy { get; set; }
        public int port { get; set; }
        public bool useCredentials { get; set; }
        public string proxy_user_name { get; set; }
        public string proxy_password { get; set; }
        public string proxy_domain { get; set; }
        /// <summary>
        /// Holds a Culture object rather than an id; the id-based constructor wraps its culture_id
        /// argument with new Culture before storing it.
        /// </summary>
        public Culture culture { get; set; }
        public bool useAutomatic { get; set; }
        public bool useSync { get; set; }
        public string authenticationType { get; set; }
        public string addressbookType { get; set; }
        public bool addressbook { get; set; }
        public bool useServices { get; set; }
        public bool syncAddin { get; set; }
        public bool useStock { get; set; }
        /// <summary>
        /// Number stored as an int; it defaults to 5 in both constructors and in SetUserFeature
        /// when no value is sent.
        /// </summary>
        public int history_size { get; set; }
        public bool publicRegistration { get; set; }
        public bool tspace { get; set; }
        public bool publisher { get; set; }
        public bool tspaceLink { get; set; }
        public bool simplifiedRibbon { get; set; }
        public bool globalUser { get; set; }
        public string supportMail { get; set; }
        /// <summary>
        /// Five characters, each '0' or '1', one per TypeNotAskAgain position from Welcome to
        /// PublishGuide; see SetNotAskAgain and CompleteNotAskAgain.
        /// </summary>
        public string notAskAgain { get; set; }
        public bool firstRun { get; set; }
        public bool showOpenData { get; set; }
        public bool updateHistoryTaskpaneLanguage { get; set; }
        public bool formEnabled { get; set; }
        public bool sharingEnabled { get; set; }
        public bool fullRibbonEnabled { get; set; }
        public bool versioningEnabled { get; set; }
        public bool autoVersioningEnabled { get; set; }
        public int versionLimits { get; set; }
        public bool overlay { get; set; }
        public bool autoHighlightsEnabled { get; set; }
        public bool enableUnauthentication { get; set; }
        public bool activation { get; set; }
        /// <summary>
        /// Orchestrator path where the user's public key is uploaded; not stored in the config file.
        /// </summary>
        public string userKeyWebService { get; set; } = "/user/key";
        /// <summary>
        /// Server the add-in's self-tests check against; not stored in the config file, and empty
        /// means none.
        /// </summary>
        public string remote_server { get; set; } = "";

        /// <summary>
        /// Value of authenticationType when the server uses PIN authentication.
        /// </summary>
        public static string AUTH_PIN = "pin";

        /// <summary>
        /// Convenience overload that turns culture_id into a Culture and forwards every argument to
        /// the main constructor, which does all of the validation; the email is lowercased before
        /// it is forwarded.
        /// </summary>
        public Config(
            string url,
            bool untrusted_cert,
			bool httpProtocol,
            string id,
            string user_name,
            string email,
            string password,
            bool useProxy,
            string proxy,
            decimal port,
            bool useCredentials,
            string proxyUserName,
            string proxyPassword,
            string proxyDomain,
            string culture_id,
            string notAskAgain,
            bool firstRun,
            bool showOpenData,
            bool activation,
            bool formEnabled,
            bool versioningEnabled,
            int versionLimits,
            bool autoVersioningEnabled,
            bool sharingEnabled,
            bool autoHighlightsEnabled,
            bool fullRibbonEnabled)
            : this(
            url,
            untrusted_cert,
            httpProtocol,
            id,
            user_name,
            ((email != null) ? email.ToLower() : email),
            password,
            useProxy,
            proxy,
            port,
            useCredentials,
            proxyUserName,
            proxyPassword,
            proxyDomain,
            new Culture(culture_id),
            notAskAgain,
            firstRun,
            showOpenData,
            activation,
            formEnabled,
            versioningEnabled,
            versionLimits,
            autoVersioningEnabled,
            sharingEnabled,
            autoHighlightsEnabled,
            fullRibbonEnabled)
        {}

        /// <summary>
        /// Validates in a fixed order: credentials first, then URL syntax, then URL scheme. The
        /// first failure throws LanlerioException, so no half-built Config is returned.
        /// </summary>
        public Config(
            string url,
            bool untrusted_cert,
            bool httpProtocol,
            string id,
            string user_name,
            string email,
            string password,
            bool useProxy,
            string proxy,
            decimal port,
            bool useCredentials,
            string proxyUserName,
            string proxyPassword,
            string proxyDomain,
            Culture culture,
            string notAskAgain,
            bool firstRun,
            bool showOpenData,
            bool activation,
            bool formEnabled,
            bool versioningEnabled,
            int versionLimits,
            bool autoVersioningEnabled,
            bool sharingEnabled,
            bool autoHighlightsEnabled,
            bool fullRibbonEnabled)
        {
            // Only empty strings are rejected here; both cases raise the same
            // VALIDATION_MISSING_PARM message.
            if ((user_name == "") || (password == ""))
            {
                throw new LanlerioException(Strings.VALIDATION_MISSING_PARM);
            }
            this.id = id;
            this.user_name = user_name;
            // Lowercases the address, so "Ann@Host" is stored as "ann@host"; a null email stays
            // null.
            this.email = ((email != null) ? email.ToLower() : email);
            this.password = password;
            // Every exception in this block becomes VALIDATION_SERVER_URL. An empty url fails on
            // index -1, and a string that is not absolute, such as "server.local/", makes the Uri
            // constructor throw UriFormatException.
            try
            {
	     if ( url[ url.Length - 1 ] != '/' )
                {
                    baseURI = new Uri( url + "/", UriKind.Absolute );
                }
                else
                { 
                    baseURI = new Uri( url, UriKind.Absolute );
                }
            
	    }
            catch (Exception)
            {
                throw new LanlerioException(Strings.VALIDATION_SERVER_URL);
            }

            // Absolute URIs with other schemes, such as ftp or file, parse without error, so this
            // separate check turns them away.
            if ((baseURI.Scheme != Uri.UriSchemeHttp) && (baseURI.Scheme != Uri.UriSchemeHttps))
            {
                throw new LanlerioException(Strings.VALIDATION_SERVER_URL);
            }
            this.culture = culture;
            this.httpProtocol = httpProtocol;
            this.untrusted_cert = untrusted_cert;
            this.useProxy = useProxy;
            // Proxy host and port are kept only when useProxy is true; otherwise they are cleared
            // to null and 0 whatever was passed. The decimal-to-int cast truncates, so 8080.7
            // becomes 8080, and a value outside the int range throws OverflowException, which is
            // not caught here.
            if (useProxy)
            {
                this.proxy = proxy;
                this.port = (int)port;
            }
            else
            {
                this.proxy = null;
                this.port = 0;
            }           
            this.useCredentials = useCredentials;
            // The proxy credentials follow the same rule: all three are stored only when
            // useCredentials is true and are otherwise set to null.
            if (useCredentials)
            {
                this.proxy_user_name = proxyUserName;
                this.proxy_password = proxyPassword;
                this.proxy_domain = proxyDomain;
            }
            else
            {
                this.proxy_user_name = null;
                this.proxy_password = null;
                this.proxy_domain = null;
            }
            this.notAskAgain = notAskAgain;
            this.firstRun = firstRun;
            this.showOpenData = showOpenData;
            // The remaining server-driven settings start from fixed defaults here;
            // SetGlobalFeature and SetUserFeature later overwrite them from feature lists.
            this.updateHistoryTaskpaneLanguage = true;
            this.activation = activation;
            this.useAutomatic = false;
            this.useSync = false;
            this.useStock = false;
            this.history_size = 5;
            this.authenticationType = "default";
            this.addressbookType = "default";
            this.addressbook = false;
            this.useServices = false;

            // Unlike the flags above, these document-feature settings come straight from the
            // caller.
            this.formEnabled = formEnabled;
            this.versioningEnabled = versioningEnabled;
            this.autoHighlightsEnabled = autoHighlightsEnabled;
            this.versionLimits = versionLimits;
            this.autoVersioningEnabled = autoVersioningEnabled;
            this.sharingEnabled = sharingEnabled;
            this.publicRegistration = false;
            this.tspace = false;
            this.publisher = false;
            this.globalUser = false;
            this.tspaceLink = false;
            this.enableUnauthentication = false;
            this.fullRibbonEnabled = fullRibbonEnabled;
        }

        /// <summary>
        /// Builds an unconfigured instance with no server URL or credentials, so IsComplete returns
        /// false for it. untrusted_cert and httpProtocol are copied from static Configurator
        /// values, which must already be set when this runs.
        /// </summary>
        public Config() {
            this.baseURI = null;
            this.untrusted_cert = Configurator.defaulUntrustedCert;
            this.httpProtocol = Configurator.httpProtocol;
            this.id = null;
            this.user_name = null;
            this.email = null;
            this.password = null;
            this.culture = new Culture(null);
            this.useProxy = false;
            this.proxy = null;
            this.port = 0;            
            this.useCredentials = false;
            this.proxy_user_name = null;
            this.proxy_password = null;
            this.proxy_domain = null;
            this.useAutomatic = false;
            this.useSync = false;
            this.authenticationType = "default";
            this.addressbookType = "default";
            this.addressbook = false;
            // The All case builds a new string without reading the old one, so it works while
            // notAskAgain is still null and leaves it as "00000".
            this.SetNotAskAgain(TypeNotAskAgain.All, false);
            // A new blank configuration is marked as a first run, unlike the full constructor,
            // which takes firstRun from its caller.
            this.firstRun = true;
            this.useServices = false;
            this.useStock = this.useStock;
            this.history_size = 5;
            this.activation = true;
            this.updateHistoryTaskpaneLanguage = true;
            this.showOpenData = true;
            this.formEnabled = false;
            this.autoHighlightsEnabled = false;
            this.versionLimits = 0;
            this.autoVersioningEnabled = false;
            this.sharingEnabled = false;
            this.publicRegistration = publicRegistration;
            this.globalUser = globalUser;
            this.tspace = tspace;
            this.publisher = publisher;
            this.tspaceLink = tspaceLink;
            this.overlay = false;
            this.enableUnauthentication = enableUnauthentication;
        }

        /// <summary>
        /// Returns true only when baseURI is set, user_name is neither null nor empty, and password
        /// is not null. An empty password counts as present here, although the full constructor
        /// rejects one.
        /// </summary>
        public bool IsComplete()
        {
            if( baseURI != null )
                if (user_name != null)
                    if (user_name != "")
                        if (password != null)
                            return true;

            return false;
        }

        /// <summary>
        /// Builds a diagnostic text in a fixed order. Only baseURI and culture are labelled, and
        /// null strings show up as nothing between the commas. Passwords, email and id are not
        /// included.
        /// </summary>
        public override String ToString()
        {
            return "{\"baseURI\": "
                + ( baseURI == null? "" : baseURI.ToString() )
                + "," + untrusted_cert.ToString()
                + "," + user_name
                + "," + useProxy.ToString()
                + "," + proxy
                + "," + port
                + "," + useCredentials.ToString()
                + "," + proxy_user_name
                + "," + proxy_domain
                + ",\"culture\": " + culture;
        }

        /// <summary>
        /// Each named type maps to one character: Welcome 0, Opendata 1, ExposeTable 2,
        /// ExposeHidden 3, PublishGuide 4. Every case except All edits the existing string, so
        /// notAskAgain must already be at least that long. Pass shorter stored strings through
        /// CompleteNotAskAgain first.
        /// </summary>
        public void SetNotAskAgain(TypeNotAskAgain typeNotAskAgain, bool value)
        {
            switch (typeNotAskAgain)
            {
                case TypeNotAskAgain.All:
                    this.notAskAgain = "";
                    for (int i = 0; i < 5; i++)
                    {
                        // Convert.ToInt32 turns true into 1 and false into 0, so five passes give
                        // "11111" or "00000".
                        this.notAskAgain += Convert.ToInt32(value).ToString();
                    }
                    break;
                case TypeNotAskAgain.Welcome:
                    // Remove followed by Insert at the same index replaces exactly one character;
                    // for example "10110" with Welcome set to false becomes "00110".
                    this.notAskAgain = this.notAskAgain.Remove(0, 1).Insert(0, Convert.ToInt32(value).ToString());
                    break;
                case TypeNotAskAgain.Opendata:
                    this.notAskAgain = this.notAskAgain.Remove(1, 1).Insert(1, Convert.ToInt32(value).ToString());
                    break;
                case TypeNotAskAgain.ExposeTable:
                    this.notAskAgain = this.notAskAgain.Remove(2, 1).Insert(2, Convert.ToInt32(value).ToString());
                    break;
                case TypeNotAskAgain.ExposeHidden:
                    this.notAskAgain = this.notAskAgain.Remove(3, 1).Insert(3, Convert.ToInt32(value).ToString());
                    break;
                case TypeNotAskAgain.PublishGuide:
                    this.notAskAgain = this.notAskAgain.Remove(4, 1).Insert(4, Convert.ToInt32(value).ToString());
                    break;
            }
        }

        /// <summary>
        /// Only the character '1' reads as true; any other character reads as false. All has no
        /// case here, so asking for it returns false.
        /// </summary>
        public bool GetNotAskAgain(TypeNotAskAgain typeNotAskAgain)
        {
            switch (typeNotAskAgain)
            {
                case TypeNotAskAgain.Welcome:
                    return (this.notAskAgain[0] == '1');
                case TypeNotAskAgain.Opendata:
                    return (this.notAskAgain[1] == '1');
                case TypeNotAskAgain.ExposeTable:
                    return (this.notAskAgain[2] == '1');
                case TypeNotAskAgain.ExposeHidden:
                    return (this.notAskAgain[3] == '1');
                case TypeNotAskAgain.PublishGuide:
                    return (this.notAskAgain[4] == '1');
            }
            return false;
        }

        /// <summary>
        /// Pads a stored flag string on the right with '0' up to five characters, so "1" becomes
        /// "10000". A string of five or more characters is returned unchanged, which lets older,
        /// shorter values work with SetNotAskAgain's fixed positions.
        /// </summary>
        public static string CompleteNotAskAgain(string partial)
        {
            for (int i = partial.Length; i < 5; i++)
            {
                partial += "0";
            }

            return partial;
        }

        /// <summary>
        /// All is handled only by SetNotAskAgain, where it sets every position at once. The other
        /// members name single positions in order from index 0 to 4.
        /// </summary>
        public enum TypeNotAskAgain
        {
            All,
            Welcome,
            Opendata,
            ExposeTable,
            ExposeHidden,
            PublishGuide
        }

        /// <summary>
        /// Applies global feature values to the shared Configurator.config and then saves it. Names
        /// are matched exactly; unknown names are ignored, and when a name repeats, the last value
        /// wins. Any setting missing from the list, including every setting when the list is null,
        /// is reset to its default rather than kept.
        /// </summary>
        public static void SetGlobalFeature(List<Feature> features)
        {
            string addressbookType = null,
                   authenticationType= null,
                   publicRegistration= null,
                   tspaceLink= null,
                   supportMail= null,
                   versioningEnabled= null,
                   enableUnauthentication= null;

            if (features != null)
            {
                foreach (Feature feature in features)
                {
                    switch (feature.name)
                    {
                        case "addressbook_type":
                            addressbookType = feature.value;
                            break;
                        case "authentication_type":
                            authenticationType = feature.value;
                            break;
                        case "public_registration":
                            publicRegistration = feature.value;
                            break;
                        case "tspace_link":
                        // Both names set the same value, and whichever comes later in the list
                        // wins.
                        case "spaces_link":
                            tspaceLink = feature.value;
                            break;
                        case "support_mail":
                            // The support address is lowercased; a null value for this feature
                            // would throw here.
                            supportMail = feature.value.ToLower();
                            break;
                        case "versioning":
                            versioningEnabled = feature.value;
                            break;
                        case "enable_unauthentication":
                            enableUnauthentication = feature.value;
                            break;
                    }
                }
            }
            if (addressbookType != null)
            {
                Configurator.config.addressbookType = addressbookType;
            }
            else
            {
                Configurator.config.addressbookType = "default";
            }
            if (authenticationType != null)
            {
                Configurator.config.authenticationType = authenticationType;
            }
            else
            {
                Configurator.config.authenticationType = "default";
            }
            // Convert.ToBoolean(string) accepts "true" or "false" in any letter case and throws
            // FormatException for other text such as "1" or "y". A throw here leaves the earlier
            // assignments applied and skips the Save below.
            if (publicRegistration != null)
            {
                Configurator.config.publicRegistration = Convert.ToBoolean(publicRegistration);
            }
            else
            {
                Configurator.config.publicRegistration = false;
            }
            if (tspaceLink != null)
            {
                Configurator.config.tspaceLink = Convert.ToBoolean(tspaceLink);
            }
            else
            {
                Configurator.config.tspaceLink = false;
            }
            if (supportMail != null)
            {
                Configurator.config.supportMail = supportMail;
            }
            else
            {
                // Falls back to a fixed support address when the list carries no support_mail
                // entry.
                Configurator.config.supportMail = "support@vendor.example";
            }
            if (versioningEnabled != null)
            {
                Configurator.config.versioningEnabled = Convert.ToBoolean(versioningEnabled);
            }
            else
            {
                Configurator.config.versioningEnabled = false;
            }
            if (enableUnauthentication != null)
            {
                Configurator.config.enableUnauthentication = Convert.ToBoolean(enableUnauthentication);
            }
            else
            {
                Configurator.config.enableUnauthentication = false;
            }
            // The values were written into the shared instance in place, so they are visible to
            // the rest of the program even before this save returns.
            Configurator.Save(Configurator.config);
        }

        /// <summary>
        /// Applies per-user feature values to the shared Configurator.config and saves it,
        /// following the same collect-then-apply pattern as SetGlobalFeature. Here a flag is true
        /// only for the exact text "y" or "1"; "true", "Y" and "yes" all give false. Missing
        /// entries reset their setting to its default.
        /// </summary>
        public static void SetUserFeature(List<Feature> features)
        {
            string useAutomatic = null,
                   useServices = null,
                   addressbook = null,
                   useSync = null,
                   history_size = null,
                   useStock = null,
                   tspace = null,
                   publisher = null,
                   globalUser = null,
                   overlay = null,
                   syncAddin = null,
                   simplifiedRibbon = null;
            if (features != null)
            {
                foreach (Feature feature in features)
                {
                    switch (feature.name)
                    {
                        case "addressbook":
                            addressbook = feature.value;
                            break;
                        case "use_automatic":
                            useAutomatic = feature.value;
                            break;
                        case "use_services":
                            useServices = feature.value;
                            break;
                        case "use_sync":
                            useSync = feature.value;
                            break;
                        case "history_size":
                            history_size = feature.value;
                            break;
                        case "use_stock":
                            useStock = feature.value;
                            break;
                        case "tspace":
                        // Both names set the same tspace value, and whichever appears last in the
                        // list wins.
                        case "sds_client":
                            tspace = feature.value;
                            break;
                        case "publisher":
                            publisher = feature.value;
                            break;
                        case "global":
                            globalUser = feature.value;
                            break;
                        case "overlay":
                            overlay = feature.value;
                            break;
                        case "sync_addin":
                            syncAddin = feature.value;
                            break;
                        case "simplified_ribbon":
                            simplifiedRibbon = feature.value;
                            break;
                    }
                }
            }
            // For example, a use_automatic value of "1" turns the flag on, while "0", "yes" or no
            // entry turns it off.
            if ((useAutomatic != null) && ((useAutomatic == "y") || (useAutomatic == "1")))
            {
                Configurator.config.useAutomatic = true;
            }
            else
            {
                Configurator.config.useAutomatic = false;
            }

            if ((useServices != null) && ((useServices == "y") || (useServices == "1")))
            {
                Configurator.config.useServices = true;
            }
            else
            {
                Configurator.config.useServices = false;
            }

            if ((addressbook != null) && ((addressbook == "y") || (addressbook == "1")))
            {
                Configurator.config.addressbook = true;
            }
            else
            {
                Configurator.config.addressbook = false;
            }

            if ((useSync != null) && ((useSync == "y") || (useSync == "1")))
            {
                Configurator.config.useSync = true;
            }
            else
            {
                Configurator.config.useSync = false;
            }
            // int.Parse turns "10" into 10 and throws FormatException for text such as "ten". A
            // throw here leaves the flags above already applied but skips the later settings and
            // the Save.
            if (history_size != null)
	        {
	            Configurator.config.history_size = int.Parse(history_size);
	        }
	        else
	        {
	            Configurator.config.history_size = 5;
	        }

            if ((useStock != null) && ((useStock == "y") || (useStock == "1")))
            {
                Configurator.config.useStock = true;
            }
            else
            {
                Configurator.config.useStock = false;
            }

            if ((tspace != null) && ((tspace == "y") || (tspace == "1")))
            {
                Configurator.config.tspace = true;
            }
            else
            {
                Configurator.config.tspace = false;
            }

            if ((publisher != null) && ((publisher == "y") || (publisher == "1")))
	        {
	            Configurator.config.publisher = true;
	        }
	        else
	        {
	            Configurator.config.publisher = false;
	        }

            if ((globalUser != null) && ((globalUser == "y") || (globalUser == "1")))
            {
                Configurator.config.globalUser = true;
            }
            else
            {
                Configurator.config.globalUser = false;
            }
            if ((overlay != null) && ((overlay == "y") || (overlay == "1")))
            {
                Configurator.config.overlay = true;
            }
            else
            {
                Configurator.config.overlay = false;
            }

            if ((syncAddin != null) && ((syncAddin == "y") || (syncAddin == "1")))
            {
                Configurator.config.syncAddin = true;
            }
            else
            {
                Configurator.config.syncAddin = false;
            }

            if ((simplifiedRibbon != null) && ((simplifiedRibbon == "y") || (simplifiedRibbon == "1")))
            {
                Configurator.config.simplifiedRibbon = true;
            }
            else
            {
                Configurator.config.simplifiedRibbon = false;
            }
            // Persists the shared configuration only after every user feature has been applied.
            Configurator.Save(Configurator.config);
        }

    }
}
