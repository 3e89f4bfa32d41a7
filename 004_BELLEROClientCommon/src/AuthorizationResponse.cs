/*
 * Holds an authorization outcome: an allow flag, a message and a numeric status code, all copied
 * straight from the constructor arguments.
 */
namespace BELLERO.Client.Common
{
    public class AuthorizationResponse
    {
        // Variables
        public bool authorize;
        public string message;
        public int statusCode;

        // Constructor
        public AuthorizationResponse(bool authorize, string message, int statusCode)
        {
            this.authorize = authorize;
            this.message = message;
            this.statusCode = statusCode;
        }
    }
}
