/*
 * Identifies a view by id and server, together with a message, the next available sequence number,
 * and the authentication and authorization results. It carries the same data as PushResponse's
 * constructor, minus the status code.
 */
namespace BELLERO.Client.Common
{
    public class ViewDescriptor
    {
        public string viewId;
        public string viewServer;
        public string message;
        public long nextAvailableSequenceNumber;
        public AuthenticationResponse authentication;
        public AuthorizationResponse authorization;

        public ViewDescriptor(string viewId, string viewServer, string message, long nextAvailableSequenceNumber, AuthenticationResponse authentication, AuthorizationResponse authorization)
        {
            this.viewId = viewId;
            this.viewServer = viewServer;
            this.message = message;
            this.nextAvailableSequenceNumber = nextAvailableSequenceNumber;
            this.authentication = authentication;
            this.authorization = authorization;
        }
    }
}
