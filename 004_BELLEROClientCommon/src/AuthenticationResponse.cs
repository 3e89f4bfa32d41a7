/*
 * Holds an authentication reply parsed from JSON: Deserialize hands the text to Newtonsoft.Json,
 * which builds it through the marked constructor.
 */
using Newtonsoft.Json;
using System;

namespace BELLERO.Client.Common
{
    public class AuthenticationResponse
    {
        public string userId;
        public int statusCode;
        public string email;
        public string message;

        [JsonConstructor]
        public AuthenticationResponse(string userId, int statusCode, string email, string message)
        {
            this.userId = userId;
            this.statusCode = statusCode;
            // Stored lowercased so later email comparisons ignore case; a null email stays null.
            this.email = email?.ToLower();
            this.message = message;
        }

        public static AuthenticationResponse Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<AuthenticationResponse>(serialized);
        }
    }
}
