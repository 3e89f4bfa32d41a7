using System;

namespace BELLERO.Notify
{
    public class mail
    {
        
        /// <summary>
        ///  the email address
        /// </summary>
        public string email { get; private set; }

        /// <summary>
        ///  the tenant that the user is referencing is in
        /// </summary>
        public string user_id { get; private set; }

        /// <summary>
        ///  the state of the user
        /// </summary>
        public bool is_validated { get; private set; }

        /// <summary>
        /// create an email address used for sending data
        /// </summary>
        /// <param name="email">the email address</param>
        [Newtonsoft.Json.JsonConstructor]
        public mail(string email, string user_id,bool is_validated)
        {
            // Lowercasing here is what makes UserObj.Equals compare addresses without regard to
            // case. A null email stays null.
            this.email = email == null ? email : email.ToLower();
            this.is_validated = is_validated;
            this.user_id = user_id;
        }

        /// <summary>
        /// user_id stays null and is_validated false.
        /// </summary>
        public mail(string email)
        {
            this.email = email == null ? email : email.ToLower();
        }

    }
}
