/*
 * Carries the reply to a push: the view's id and server, the next free sequence number, a status
 * code and message, and the authentication and authorization results.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace BELLERO.Client.Common
{
    public class PushResponse
    {
        [JsonConstructorAttribute]
        public PushResponse(string viewId, string viewServer, long nextSeqNumAvailable, int statusCode, string message, AuthenticationResponse authenticationResponse, AuthorizationResponse authorizationResponse)
        {
            this.viewId = viewId;
            this.viewServer = viewServer;
            this.nextSeqNumAvailable = nextSeqNumAvailable;
            this.statusCode = statusCode;
            this.message = message;
            this.authenticationResponse = authenticationResponse;
            this.authorizationResponse = authorizationResponse;
        }

        // Variables
        public string viewId { get; set; }
        public string viewServer { get; set; }
        public long nextSeqNumAvailable;
        public int statusCode;
        public string message;
        /// <summary>
        /// recipientsMail and isEncrypt are not constructor parameters, so they stay null and false
        /// unless assigned afterwards, including by Json.NET after construction.
        /// </summary>
        public List<string> recipientsMail;
        public bool isEncrypt;

        public AuthenticationResponse authenticationResponse;
        public AuthorizationResponse authorizationResponse;
    }
}
