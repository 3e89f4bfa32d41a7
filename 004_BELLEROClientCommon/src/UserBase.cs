/*
 * Describes a user by id, first and last name, mail and LDAP username, all read-only once
 * constructed.
 */
using Newtonsoft.Json;
using System;

namespace BELLERO.Client.Common
{
    public class UserBase
    {

        [JsonConstructorAttribute]
        public UserBase(string id, string first_name, string last_name, string mail, string ldap_username)
        {
            this.id = id;
            this.first_name = first_name;
            this.last_name = last_name;
            // ToLower uses the current culture's rules, and a null mail throws
            // NullReferenceException; after this step, addresses that differed only in case are
            // the same string.
            this.mail = mail.ToLower();
            this.ldap_username = ldap_username;
        }

        public string id { get; private set; }
        public string first_name { get; private set; }
        public string last_name { get; private set; }
        public string mail { get; private set; }
        public string ldap_username { get; private set; }
    }
}
