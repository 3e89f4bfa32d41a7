using System;
using System.Linq;

namespace BELLERO.Notify
{
    /// <summary>
    /// Equality and hashing use id, the primary email address, ldap_username, first_name and
    /// last_name. state and roles are ignored, so users differing only there are Equal and hash
    /// alike.
    /// </summary>
    public class UserObj
    {
        /// <summary>
        /// The primary email stays null, so Equals and GetHashCode treat the address as null. state
        /// is 0 and roles is null.
        /// </summary>
        public UserObj()
        { id = ""; primary_email = null; ldap_username = ""; first_name = ""; last_name = ""; }

        /// <summary>
        /// ldap_username is set to empty, not null. state and roles keep their defaults, 0 and
        /// null.
        /// </summary>
        public UserObj(string id, mail email, string firstName, string lastName)
        {
            this.id = id; primary_email = email; ldap_username = ""; first_name = firstName; last_name = lastName;
        }

        /// <summary>
        /// Newtonsoft picks this constructor and matches JSON property names to these parameter
        /// names.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public UserObj(string id, string first_name, string last_name, mail primary_email, string ldap_username,int state, object roles)
        {
            this.id = id;
            this.primary_email = primary_email;
            this.ldap_username = ldap_username;
            this.first_name = first_name;
            this.last_name = last_name;
            this.state = state;
            this.roles = roles;
        }

        /// <summary>
        ///  identification of the user. Never visible to the user.
        /// </summary>
        public string id { get; private set; }

        /// <summary>
        ///  the first name of the user as given from the corresponding ldap/IdP database
        /// </summary>
        public string first_name { get; private set; }


        /// <summary>
        ///  the primary email of the user as given from the corresponding ldap/IdP database
        /// </summary>
        public mail primary_email { get; private set; }

        /// <summary>
        ///  the user name of the user as given from the corresponding ldap/IdP database
        /// </summary>
        public string ldap_username { get; private set; }


        /// <summary>
        ///  the last name of the user as given from the corresponding ldap/IdP database
        /// </summary>
        public string last_name { get; private set; }

        /// <summary>
        ///  the state of the user as: NEW_ENTRY, ACTIVE
        /// </summary>
        public  int state { get; private set; }

        /// <summary>
        ///  the roles of the user: no roles have been specified yet
        /// </summary>
        public  object roles { get; private set; }
                
        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            UserObj temp = obj as UserObj;
            if (temp == null)
            {
                return false;
            }
            else
            {
                try
                {
                    // The == test lets two null ids match. If only this.id is null, Equals throws,
                    // and the catch below turns that into false.
                    if (id == temp.id || this.id.Equals(temp.id))//both null or equal)
                    {
                        // Compares only the address string; user_id and is_validated of mail are
                        // ignored. Addresses are lowercased by mail, so case never differs.
                        if (string.Equals(primary_email?.email, temp.primary_email?.email))
                        {
                            if (ldap_username == temp.ldap_username || ldap_username.Equals(temp.ldap_username))
                            {
                                if (first_name == temp.first_name || first_name.Equals(temp.first_name))
                                {
                                    if (last_name == temp.last_name || last_name.Equals(temp.last_name))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    return false;
                }
                catch(Exception ex)
                {
                    return false;
                }
            }
        }

        public override int GetHashCode()
        {
            // XORs the same five fields Equals compares, with null counting as 0, so Equal users
            // always get equal hashes.
            return (id == null ? 0 : id.GetHashCode()) ^ (primary_email == null || primary_email.email == null ? 0 : primary_email.email.GetHashCode()) ^ (ldap_username == null ? 0 : ldap_username.GetHashCode()) ^ (first_name == null ? 0 : first_name.GetHashCode()) ^ (last_name == null ? 0 : last_name.GetHashCode());
        }

        public override string ToString()
        {
            string firstname = (first_name != null && !first_name.Equals(""))? first_name + " ": "";
            string lastname = (last_name != null && !last_name.Equals(""))? last_name + " ": "";
            // For example, first_name "Ann" and last_name "" give "Ann <" + primary_email + ">".
            // Empty or null names are dropped together with their space.
            return firstname + lastname + "<" + primary_email + ">";
        }
    }
}
