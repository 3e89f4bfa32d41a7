/*
 * Builds the HttpClient instances the notifier talks through and sends blocking JSON requests over
 * them. The static constructor builds the shared orchestrator client from configuration on first
 * use of Net. sbc, viewServer and historyServer stay null until their init methods run, and each
 * init call replaces the shared field. Every client gets the same proxy setup from
 * Configurator.config. doPostUTF8, doGetUTF8 and doDeleteUTF8 accept any of these clients, append
 * a relative path to its base address, add header credentials when asked, and block for the
 * result. Non-success statuses are logged and turned into LanlerioException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;

using log4net;
using BELLERO.Client.Common;
using System.Threading;

namespace BELLERO.Notify
{
    /// <summary>
    /// All fields are static and shared by every caller. The static constructor and the init
    /// methods write them, and this class does no synchronization around those writes or the reads
    /// that follow.
    /// </summary>
    public static class Net{
        private static ILog log = Logger.getLogger();
        public static String defaultServerAddress;
        public static HttpClient orchestrator;
        /// <summary>
        /// Null until initSbc runs; viewServer and historyServer are likewise null until
        /// initViewServer and initHistoryServer run.
        /// </summary>
        public static HttpClient sbc;
        public static HttpClient viewServer;
        public static HttpClient historyServer;
        /// <summary>
        /// Holds the full URI string passed to initViewServer, not a parsed host part.
        /// </summary>
        public static string viewServerHostname;
        /// <summary>
        /// Base of the stock API, on the orchestrator's host.
        /// </summary>
        public static string offlineDataStockAPI;
        
        
        /// <summary>
        /// Runs once, before the first access to any member of Net, so Configurator must already be
        /// loaded by then. An exception here surfaces as TypeInitializationException, and every
        /// later access to Net throws it as well.
        /// </summary>
        static Net(){
            // The scheme constant depends on Configurator.httpProtocol: HTTP_PROTOCOL when it is
            // true, HTTPS_PROTOCOL when it is false. It is prefixed to the configured server
            // address.
            defaultServerAddress = (Configurator.httpProtocol ? Constants.HTTP_PROTOCOL : Constants.HTTPS_PROTOCOL) + Configurator.defaultServerAddress;
            
            HttpClientHandler clientHandler = new HttpClientHandler();
            // The proxy address is built as "host:port" from config, so proxy "proxyhost" and port
            // 8080 give "proxyhost:8080". The same block is repeated in all six client factories
            // in this class, so a change to proxy handling has to be made in each of them.
            if (Configurator.config.useProxy){
                clientHandler.UseProxy = true;
                clientHandler.Proxy = new WebProxy(Configurator.config.proxy + ":" + Configurator.config.port);
                
                if (Configurator.config.useCredentials){
                    // Only an exactly empty domain selects the two-argument credential. Any other
                    // value, null included, is passed on as the domain.
                    if (Configurator.config.proxy_domain == ""){
                        clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password);
                    } else {
                        clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password, Configurator.config.proxy_domain);
                    }
                }
            }
            orchestrator = new HttpClient(clientHandler);
            // A configured baseURI takes precedence over the built default. The default path ends
            // in a slash, which matters because request URLs are formed by plain string
            // concatenation of base and relative path.
            if (Configurator.config.baseURI != null){
                orchestrator.BaseAddress = new Uri(Configurator.config.baseURI.ToString());    
            } else {
                orchestrator.BaseAddress = new Uri(defaultServerAddress + "/services/businessprocessmanager/orchestrator/");
            }
            offlineDataStockAPI = orchestrator.BaseAddress.GetLeftPart(UriPartial.Authority) + "/stockapi";
            
        }
        
        /// <summary>
        /// Returns a fresh client, owned by the caller, that follows the same proxy and
        /// base-address rules as the shared orchestrator. Each call creates a new handler, and
        /// neither the orchestrator field nor offlineDataStockAPI is changed.
        /// </summary>
        public static HttpClient getTempOrchestrator(){
            HttpClientHandler clientHandler = new HttpClientHandler();
            if (Configurator.config.useProxy){
                clientHandler.UseProxy = true;
                clientHandler.Proxy = new WebProxy(Configurator.config.proxy + ":" + Configurator.config.port);
                
                if (Configurator.config.useCredentials){
                    if (Configurator.config.proxy_domain == ""){
                        clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password);
                    } else {
                        clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password, Configurator.config.proxy_domain);
                    }
                }
            }
            HttpClient tempOrchestrator = new HttpClient(clientHandler);
            if (Configurator.config.baseURI != null){
                tempOrchestrator.BaseAddress = new Uri(Configurator.config.baseURI.ToString());
            } else {
                tempOrchestrator.BaseAddress = new Uri(defaultServerAddress + "/services/businessprocessmanager/orchestrator/");
            }
            return tempOrchestrator;
        }
        
        /// <summary>
        /// Replaces the shared sbc client. The given string is used unchanged as the base address,
        /// so it must be an absolute URI.
        /// </summary>
        public static void initSbc(String sbcUri){
            HttpClientHandler clientHandler = new HttpClientHandler();
            if (Configurator.config.useProxy){
                clientHandler.UseProxy = true;
                clientHandler.Proxy = new WebProxy(Configurator.config.proxy + ":" + Configurator.config.port);
                
                if (Configurator.config.useCredentials){
                    if (Configurator.config.proxy_domain == ""){
                        clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password);
                    } else {
                        clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password, Configurator.config.proxy_domain);
                    }
                }
            }
            sbc = new HttpClient(clientHandler);
            sbc.BaseAddress = new Uri(sbcUri);
        }
        
        /// <summary>
        /// Replaces the shared viewServer client and also records the passed string in
        /// viewServerHostname.
        /// </summary>
        public static void initViewServer(string viewServerUri)
        {
            HttpClientHandler clientHandler = new HttpClientHandler();
            if (Configurator.config.useProxy)
            {
                clientHandler.UseProxy = true;
                clientHandler.Proxy = new WebProxy(Configurator.config.proxy + ":" + Configurator.config.port);

                if (Configurator.config.useCredentials)
                {
                    if (Configurator.config.proxy_domain == "")
                    {
                        clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password);
                    }
                    else
                    {
                        clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password, Configurator.config.proxy_domain);
                    }
                }
            }
            viewServer = new HttpClient(clientHandler);
            viewServer.BaseAddress = new Uri(viewServerUri);
            viewServerHostname = viewServerUri;   
        }
        
        public static void initHistoryServer(string historyServerUri)
        {
            HttpClientHandler clientHandler = new HttpClientHandler();
            if (Configurator.config.useProxy)
            {
                clientHandler.UseProxy = true;
                clientHandler.Proxy = new WebProxy(Configurator.config.proxy + ":" + Configurator.config.port);

                if (Configurator.config.useCredentials)
                {
                    if (Configurator.config.proxy_domain == "")
                    {
                        clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password);
                    }
                    else
                    {
                        clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password, Configurator.config.proxy_domain);
                    }
                }
            }
            historyServer = new HttpClient(clientHandler);
            historyServer.BaseAddress = new Uri(historyServerUri + "/history/server/");
        }
        
        /// <summary>
        /// Unlike the shared clients, this one is not stored anywhere. It uses a 300000 ms (five
        /// minute) timeout instead of the HttpClient default. Any failure, such as a malformed URI,
        /// is logged and returns null, so callers must check for null.
        /// </summary>
        internal static HttpClient getViewServerFromUri(String viewServerUri){
            try{
                HttpClientHandler clientHandler = new HttpClientHandler();
                if (Configurator.config.useProxy){
                    clientHandler.UseProxy = true;
                    clientHandler.Proxy = new WebProxy(Configurator.config.proxy + ":" + Configurator.config.port);
                    
                    if (Configurator.config.useCredentials){
                        if (Configurator.config.proxy_domain == ""){
                            clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password);
                        } else {
                            clientHandler.Proxy.Credentials = new NetworkCredential(Configurator.config.proxy_user_name, Configurator.config.proxy_password, Configurator.config.proxy_domain);
                        }
                    }
                }
                HttpClient temp =  new HttpClient(clientHandler);
                temp.BaseAddress = new Uri(viewServerUri);
                temp.Timeout = TimeSpan.FromMilliseconds(300000);
                return temp;                
            } catch (Exception e){
                log.Error("getViewServerFromUri FAILED", e);  
                return null;
            }                         
        }
        
        /// <summary>
        /// Blocking POST of a JSON body that returns the response text and, through ts, the
        /// server's last-update value when one is sent. Credentials are added when auth is set and
        /// Configurator reports a logged-in user, or whenever forceAuth is set.
        /// </summary>
        internal static string doPostUTF8(HttpClient client, string relUrl, bool auth, string jsonBody, ref Int64 ts, bool forceAuth=false){
            try{
                HttpRequestMessage req = new HttpRequestMessage();
                // When config.httpProtocol is set, the process-wide ServicePointManager protocol
                // set is widened with TLS 1.0, 1.1 and 1.2. The |= keeps protocols that are
                // already enabled, and the change applies to every later connection in the
                // process.
                if (Configurator.config.httpProtocol){
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                // This is string concatenation, not Uri resolution. A base ending in
                // .../orchestrator/ plus "x/y" gives .../orchestrator/x/y, and a leading slash in
                // relUrl is kept as is.
                req.RequestUri = new Uri(client.BaseAddress + relUrl);
                req.Method = HttpMethod.Post;
                req.Content  = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                req.Headers.Add("authentication-scheme","Basic");
                if ((auth && Configurator.isAuthenticated()) || forceAuth){
                    req.Headers.Add("user_name", Configurator.config.user_name);
                    // The stored password is decrypted on every call and sent as a plain header
                    // next to user_name.
                    req.Headers.Add("password", CommonUtil.DecryptString(Configurator.config.password));
                }
                    
                // .Result blocks the calling thread and wraps failures in AggregateException,
                // which the first catch below unwraps.
                HttpResponseMessage response = client.SendAsync(req).Result;
                
                if (response.IsSuccessStatusCode){
                    // A 204 counts as success for IsSuccessStatusCode, so it is rejected here
                    // explicitly. Callers therefore never get an empty body from a 204.
                    if (response.StatusCode == System.Net.HttpStatusCode.NoContent){
                        log.Error("NoContent HTTP status code received from SBS/Orchestrator/3DS");
                        throw new LanlerioException("Unexpected error: try to connect to a different SBS/Orchestrator/3DS or restart SpreadNotify");
                    }

                    IEnumerable<string> last_update_temp = null;

                    // The space header is checked first, and the sheet header is read only when
                    // the space header is absent. ts stays unchanged when neither header is
                    // present or the value is empty. A non-numeric value makes Convert.ToInt64
                    // throw FormatException, which the general catch logs and rethrows.
                    if (response.Headers.TryGetValues(Constants.LAST_UPDATE_FOR_SPACE, out last_update_temp))
                    {
                        String last_update_string = last_update_temp.FirstOrDefault();
                        if (last_update_string != "")
                        {
                            ts = Convert.ToInt64(last_update_string);
                        }
                    }
                    else if (response.Headers.TryGetValues(Constants.LAST_UPDATE_FOR_SHEET, out last_update_temp))
                    {
                        String last_update_string = last_update_temp.FirstOrDefault();
                        if (last_update_string != "")
                        {
                            ts = Convert.ToInt64(last_update_string);
                        }
                    }


                    return response.Content.ReadAsStringAsync().Result;
                } else {
                    // A failed request is logged with its full URL and response, then mapped to an
                    // exception. 401 becomes the wrong-password message and 404 the not-found
                    // message. 409 becomes its message with the response body appended, and any
                    // other status becomes a message ending in the status code.
                    log.Error(client.BaseAddress + relUrl);
                    log.Error(response.ToString());
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized){
                        log.Error("Unauthorized status received from SBS/Orchestrator. Probable causes: Wrong password or invalid history path, try logging out and back in SpreadNotify");
                        throw new LanlerioException(Strings.EXCEPTION_WRONG_PW);
                    } else if (response.StatusCode == System.Net.HttpStatusCode.NotFound){
                        log.Error("NotFound status received from SBS/Orchestrator. Probable causes: Wrong url");
                        throw new LanlerioException(Strings.EXCEPTION_404);
                    } else if (response.StatusCode == System.Net.HttpStatusCode.Conflict){
                        string raw = response.Content.ReadAsStringAsync().Result;
                        log.Error("MergeConflict status received from SBS/Orchestrator. " + raw);
                        throw new LanlerioException(Strings.EXCEPTION_409 + raw);
                    } else {
                        log.Error("Unexpected HTTP status code received from SBS/Orchestrator. Try logging out and back in SpreadNotify");
                        throw new LanlerioException(Strings.EXCEPTION_WEB_STATUS_CODE +  response.StatusCode);
                    }
                }
            } catch (AggregateException e){
                log.Error("HTTP POST UTF8 FAILED", e);
                if (e.GetBaseException() is TaskCanceledException){
                    // A cancellation whose token reports no cancellation request is logged as a
                    // timeout of relUrl.
                    if (!((TaskCanceledException)(e.GetBaseException())).CancellationToken.IsCancellationRequested){
                        log.Error("Operation timed out: " + relUrl, e);
                    }
                }
                // Rethrows the innermost exception, so callers see the HttpRequestException or
                // TaskCanceledException itself rather than the AggregateException wrapper.
                throw e.GetBaseException();
            } catch (TaskCanceledException e){
                log.Error("HTTP POST UTF8 CANCELLED", e);
                if (!e.CancellationToken.IsCancellationRequested){
                    log.Error("Operation timed out: " + relUrl, e);
                }
                throw e;
            } catch(Exception e){
                log.Error("HTTP POST UTF8 FAILED", e);
                throw e;
            }
        }
        
        
        /// <summary>
        /// Blocking GET that returns the response body. Unlike doPostUTF8, it adds credentials
        /// whenever auth is set without asking Configurator, and it reads no last-update headers.
        /// The optional CancellationTokenSource lets another thread abort the wait by cancelling
        /// it.
        /// </summary>
        internal static string doGetUTF8(HttpClient client, string relUrl, bool auth, CancellationTokenSource cancellationToken=null){
            try{
                HttpRequestMessage req = new HttpRequestMessage();
                if (Configurator.config.httpProtocol){
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                req.RequestUri = new Uri(client.BaseAddress + relUrl);
                req.Method = HttpMethod.Get;
                req.Headers.Add("authentication-scheme","Basic");
                if (auth){
                    req.Headers.Add("user_name", Configurator.config.user_name);
                    req.Headers.Add("password", CommonUtil.DecryptString(Configurator.config.password));
                }
                
                HttpResponseMessage response = null;
                
                if (cancellationToken != null){
                    response =client.SendAsync(req, cancellationToken.Token).Result;
                } else {
                    response =client.SendAsync(req).Result;
                }
                
                // Every non-success status falls through to a single generic exception that
                // carries the status code; there is no per-status mapping here.
                if (response != null){
                    if (response.IsSuccessStatusCode) {                    
                        return response.Content.ReadAsStringAsync().Result;
                    }
                }
                log.Error(client.BaseAddress + relUrl);
                log.Error(response.ToString());
                log.Error("Unexpected HTTP status code received from server");
                                        
                throw new LanlerioException(Strings.EXCEPTION_WEB_STATUS_CODE +  response.StatusCode);
            } catch (TaskCanceledException e){
                log.Info("Get operation was cancelled");
                throw e;
            } catch (AggregateException e){
                if (e.GetBaseException() is TaskCanceledException){  
                    log.Info("Get operation was cancelled");
                } else {
                    log.Error("HTTP GET UTF8 FAILED" + e.GetBaseException().ToString(), e);
                }
                throw e.GetBaseException();
            } catch(Exception e){
                log.Error("HTTP GET UTF8 FAILED", e);
                throw e;
            }
        }

        /// <summary>
        /// Blocking DELETE that sends a JSON body, adds credentials when auth is set, and returns
        /// the response text. Every non-success status becomes the generic status-code exception,
        /// which the catch logs a second time.
        /// </summary>
        internal static string doDeleteUTF8(HttpClient client, string relUrl, bool auth, string jsonBody){
            try{
                HttpRequestMessage req = new HttpRequestMessage();
                if (Configurator.config.httpProtocol){
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                req.RequestUri = new Uri(client.BaseAddress + relUrl);
                req.Method = HttpMethod.Delete;
                req.Content  = new StringContent(jsonBody, Encoding.UTF8, "application/json");
                req.Headers.Add("authentication-scheme","Basic");
                if (auth){
                    req.Headers.Add("user_name", Configurator.config.user_name);
                    req.Headers.Add("password", CommonUtil.DecryptString(Configurator.config.password));
                }
                    
                HttpResponseMessage response = client.SendAsync(req).Result;
                
                if (response.IsSuccessStatusCode){
                    return response.Content.ReadAsStringAsync().Result;
                } else {
                    log.Error(client.BaseAddress + relUrl);
                    log.Error(response.ToString());
                    throw new LanlerioException(Strings.EXCEPTION_WEB_STATUS_CODE +  response.StatusCode);
                }
            } catch(Exception e){
                log.Error("HTTP DELETE UTF8 FAILED", e);
                throw e;
            }
        }
        
    }
    
    /// <summary>
    /// Holder pairing a body string with an Int64 last-update value; the constructor copies both
    /// arguments into the public fields.
    /// </summary>
    public class Response{
        public string body;
        public Int64 last_update;
        public Response(string body, Int64 last_update){
            this.body = body;
            this.last_update = last_update;
        }
    }
}
