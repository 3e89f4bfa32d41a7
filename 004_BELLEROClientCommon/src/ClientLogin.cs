namespace BELLERO.Client.Common
{
    /// <summary>
    /// Login settings the add-in sends to Notify, which builds and validates a Config from them.
    /// serverIPAdressTextBox and serverPort are used instead of serverAddress when the former is
    /// not empty; the proxy fields are read only when useProxy/useCredentials are set.
    /// </summary>
    public class ClientLogin
    {
        public string serverAddress;
        public string serverIPAdressTextBox;
        public decimal serverPort;
        public bool useHttps;
        public bool untrusted_cert;
        public bool useProxy;
        public string proxyDomain;
        public bool useCredentials;
        public string userName;
        public string password;
        public string proxy;
        public decimal port;
        public string proxyUserName;
        public string proxyPassword;
        public Culture culture;
        /// <summary>
        /// When true the settings are only checked against the server, not saved.
        /// </summary>
        public bool testConfig;

        public ClientLogin(string serverAddress, string serverIPAdressTextBox, decimal serverPort, bool useHttps,
            bool untrusted_cert, bool useProxy, string proxyDomain, bool useCredentials, string userName,
            string password, string proxy, decimal port, string proxyUserName, string proxyPassword,
            Culture culture, bool testConfig)
        {
            this.serverAddress = serverAddress;
            this.serverIPAdressTextBox = serverIPAdressTextBox;
            this.serverPort = serverPort;
            this.useHttps = useHttps;
            this.untrusted_cert = untrusted_cert;
            this.useProxy = useProxy;
            this.proxyDomain = proxyDomain;
            this.useCredentials = useCredentials;
            this.userName = userName;
            this.password = password;
            this.proxy = proxy;
            this.port = port;
            this.proxyUserName = proxyUserName;
            this.proxyPassword = proxyPassword;
            this.culture = culture;
            this.testConfig = testConfig;
        }
    }
}
