/*
 * Keeps text values and JSON-serialized metadata in an Excel worksheet's custom properties through
 * NetOffice, and defines plain data classes for users, their email addresses and table names. The
 * property helpers share one pattern: walk the sheet's CustomProperties collection by name, then
 * log, and rethrow any failure. Setting a property first removes any existing entry by calling the
 * read helper. Both deleting and adding flag the parent workbook as unsaved. The user and mail
 * classes lowercase addresses on construction and are built from JSON through their marked
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

using NetOffice.ExcelApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SheetExport
{
    static class CustomPropertyHelper
    {
        /// <summary>
        /// Shared serializer settings, built once by the static constructor, that treat dates as
        /// UTC and format them with a resource-supplied pattern.
        /// </summary>
        public static Newtonsoft.Json.JsonSerializerSettings JsonSettings;
        
        /// <summary>
        /// Runs once before any member of the class is first used, so JsonSettings is already set
        /// when any caller reads it.
        /// </summary>
        static CustomPropertyHelper()
        {
            JsonSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc,
                DateFormatString = StringResources.GetResourceString(75507)
            };
        }

        /// <summary>
        /// Removes the first property whose name matches exactly and logs a warning when none
        /// matches. Errors are logged and thrown on to the caller.
        /// </summary>
        public static void DeleteCustomProperty(NetOffice.ExcelApi.Worksheet worksheet, string propertyName)
        {
            try
            {
                string prefix = StringResources.GetResourceString(74893);
                string name = propertyName;
                string threadLabel = StringResources.GetResourceString(74946);
                // Compares the current thread with the client dispatcher's thread so the log shows
                // whether Excel was called from that thread.
                bool onMainThread = Thread.CurrentThread == BELLERO.Client.Core.dispatcher.Thread;
                BELLERO.Client.Logger.Info(prefix + name + threadLabel + onMainThread.ToString());
                NetOffice.ExcelApi.CustomProperties properties = worksheet.CustomProperties;
                
                // The COM collection is 1-based, so the loop runs from 1 through Count inclusive.
                for (int index = 1; index <= properties.Count; index++)
                {
                    if (properties[index].Name == propertyName)
                    {
                        // Only the first match is removed before returning. Marking the parent
                        // workbook as not saved makes Excel treat the removal as an unsaved
                        // change.
                        properties[index].Delete();
                        ((NetOffice.ExcelApi.Workbook)worksheet.Parent).Saved = false;
                        BELLERO.Client.Logger.Info(StringResources.GetResourceString(74987));
                        return;
                    }
                }
                BELLERO.Client.Logger.Warn(StringResources.GetResourceString(75036) + propertyName);
            }
            catch (Exception ex)
            {
                BELLERO.Client.Logger.Error(StringResources.GetResourceString(75109), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Replaces a property by removing any same-named entries and then adding a new one with
        /// the given value. It marks the workbook unsaved and rethrows errors after logging them.
        /// </summary>
        public static void SetCustomProperty(NetOffice.ExcelApi.Worksheet worksheet, string propertyName, string value)
        {
            try
            {
                // The existence check goes through GetCustomPropertyValue, which returns null for
                // a property whose value is not a string. Such a property is not removed before
                // Add.
                if (GetCustomPropertyValue(worksheet, propertyName) != null)
                {
                    BELLERO.Client.Logger.Warn(StringResources.GetResourceString(75166) + propertyName);
                    
                    // Count and the indexer are read from worksheet.CustomProperties again on
                    // every pass, so each check sees the collection as it is after any earlier
                    // Delete.
                    for (int index = 1; index <= worksheet.CustomProperties.Count; index++)
                    {
                        if (worksheet.CustomProperties[index].Name == propertyName)
                        {
                            worksheet.CustomProperties[index].Delete();
                        }
                    }
                }
                // The returned property object is stored but not used further here.
                NetOffice.ExcelApi.CustomProperty property = worksheet.CustomProperties.Add(propertyName, value);
                ((NetOffice.ExcelApi.Workbook)worksheet.Parent).Saved = false;
            }
            catch (Exception ex)
            {
                BELLERO.Client.Logger.Error(StringResources.GetResourceString(75265), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the value of the first property whose name matches exactly, or null when none
        /// matches. Enumeration errors are logged and thrown on.
        /// </summary>
        public static string GetCustomPropertyValue(NetOffice.ExcelApi.Worksheet worksheet, string propertyName)
        {
            try
            {
                foreach (NetOffice.ExcelApi.CustomProperty property in worksheet.CustomProperties)
                {
                    if (property.Name == propertyName)
                    {
                        string result = null;
                        // A failed cast, for example when the value is numeric, is swallowed, so
                        // the method returns null just as it does for a missing property.
                        try
                        {
                            result = (string) property.Value;
                        } catch (Exception) { }
                        return result;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                BELLERO.Client.Logger.Error(StringResources.GetResourceString(75328), ex);
                throw ex;
            }
        }

        /// <summary>
        /// Collects every property whose name starts with a resource-supplied prefix, deserializes
        /// its string value as StockMetadata and attaches the worksheet to each result. A null
        /// worksheet yields an empty list.
        /// </summary>
        public static List<BELLERO.Client.StockMetadata> LoadStockMetadata(NetOffice.ExcelApi.Worksheet worksheet)
        {
            NetOffice.ExcelApi.CustomProperties properties = null;
            try
            {
                var list = new List<BELLERO.Client.StockMetadata>();
                if (worksheet != null)
                {
                    properties = worksheet.CustomProperties;
                    foreach (NetOffice.ExcelApi.CustomProperty property in properties)
                    {
                        if (property.Name.StartsWith(StringResources.GetResourceString(34195)))
                        {
                            // Each property is parsed on its own, so one malformed JSON value is
                            // logged and skipped while the others are still returned.
                            try
                            {
                                BELLERO.Client.StockMetadata metadata = JsonConvert.DeserializeObject<BELLERO.Client.StockMetadata>((string) property.Value);
                                // The worksheet is set after deserialization so each entry can
                                // refer back to the sheet it was read from.
                                metadata.ws = worksheet;
                                list.Add(metadata);
                            } catch (Exception ex)
                            {
                                BELLERO.Client.Logger.Error(StringResources.GetResourceString(75393), ex);
                            }
                        }
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                // Any failure outside the per-property parsing is logged and becomes an empty list
                // rather than an exception.
                BELLERO.Client.Logger.Error(StringResources.GetResourceString(75440), ex);
                return new List<BELLERO.Client.StockMetadata>();
            }
            finally
            {
                // The CustomProperties wrapper is disposed whether the load succeeded or not. It
                // stays null, and nothing is disposed, when the worksheet was null.
                properties?.Dispose();
            }
        }
    }
}
namespace BELLERO.Client
{
    /// <summary>
    /// An email address with the owning user's id and a validation flag. Only the address can be
    /// changed after construction.
    /// </summary>
    public class mail
    {
        private string _email;
        private string _userId;
        private bool _isValidated;
        
        /// <summary>
        /// Used by Json.NET, which matches the JSON keys email, user_id and is_validated to these
        /// parameter names. The address is lowercased, and a null address stays null.
        /// </summary>
        [JsonConstructor]
        public mail(string email, string user_id, bool is_validated)
        {
            string normalized;
            if (email != null)
            {
                normalized = email.ToLower();
            }
            else
            {
                normalized = email;
            }
            this.email = normalized;
            this.is_validated = is_validated;
            this.user_id = user_id;
        }

        /// <summary>
        /// Lowercases the address and leaves user_id null and is_validated false.
        /// </summary>
        public mail(string email)
        {
            string normalized;
            if (email != null)
            {
                normalized = email.ToLower();
            }
            else
            {
                normalized = email;
            }
            this.email = normalized;
        }

        public string email
        {
            get
            {
                return this._email;
            }
            set
            {
                this._email = value;
            }
        }

        public string user_id
        {
            get
            {
                return this._userId;
            }
            private set
            {
                this._userId = value;
            }
        }

        public bool is_validated
        {
            get
            {
                return this._isValidated;
            }
            private set
            {
                this._isValidated = value;
            }
        }
    }
}
namespace BELLERO.Client
{
    /// <summary>
    /// A user record with id, names, primary mail, LDAP username, a numeric state and untyped
    /// roles. Only primary_email has a public setter.
    /// </summary>
    public class UserObj
    {
        private string _id;
        private string _firstName;
        private mail _primaryEmail;
        private string _ldapUsername;
        private string _lastName;
        private int _state;
        private object _roles;
        
        /// <summary>
        /// Starts every string field as "" and leaves the mail null, state 0 and roles null.
        /// </summary>
        public UserObj()
        {
            this.id = "";
            this.primary_email = null;
            this.ldap_username = "";
            this.first_name = "";
            this.last_name = "";
        }

        /// <summary>
        /// Sets ldap_username to "" and leaves state 0 and roles null.
        /// </summary>
        public UserObj(string id, mail email, string firstName, string lastName)
        {
            this.id = id;
            this.primary_email = email;
            this.ldap_username = "";
            this.first_name = firstName;
            this.last_name = lastName;
        }
        
        /// <summary>
        /// Json.NET maps these parameter names to the JSON keys and passes roles through as
        /// whatever object the JSON produced.
        /// </summary>
        [JsonConstructor]
        public UserObj(string id, string first_name, string last_name, mail primary_email, string ldap_username, int state, Object roles)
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
        /// Builds the mail from the raw address and leaves first_name and last_name null. The
        /// address is lowercased here and again by the mail constructor, which has no further
        /// effect.
        /// </summary>
        public UserObj(string id, string email, string ldap_username)
        {
            this.id = id;
            string normalized;
            if (email != null)
            {
                normalized = email.ToLower();
            }
            else
            {
                normalized = email;
            }
            this.primary_email = new mail(normalized);
            this.ldap_username = ldap_username;
        }

        public string id
        {
            get
            {
                return this._id;
            }
            private set
            {
                this._id = value;
            }
        }

        public string first_name
        {
            get
            {
                return this._firstName;
            }
            private set
            {
                this._firstName = value;
            }
        }

        public mail primary_email
        {
            get
            {
                return this._primaryEmail;
            }
            set
            {
                this._primaryEmail = value;
            }
        }

        public string ldap_username
        {
            get
            {
                return this._ldapUsername;
            }
            private set
            {
                this._ldapUsername = value;
            }
        }

        public string last_name
        {
            get
            {
                return this._lastName;
            }
            private set
            {
                this._lastName = value;
            }
        }

        public int state
        {
            get
            {
                return this._state;
            }
            private set
            {
                this._state = value;
            }
        }

        public Object roles
        {
            get
            {
                return this._roles;
            }
            private set
            {
                this._roles = value;
            }
        }
        
        /// <summary>
        /// Two users are equal when id, mail address, LDAP username, first name and last name all
        /// match. State and roles are ignored, which matches the fields GetHashCode combines.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            UserObj userObj = obj as UserObj;
            if (userObj == null)
            {
                return false;
            }
            try {
                // The == test covers two nulls. When only this side is null, Equals throws and the
                // catch returns false. For example, this.id null and other id "a": == is false,
                // the Equals call throws, and the result is false.
                if (this.id == userObj.id || this.id.Equals(userObj.id))
                {
                    // string.Equals with the null-conditional reads compares addresses safely when
                    // either mail is null. Two missing mails count as equal.
                    if (string.Equals(this.primary_email?.email, userObj.primary_email?.email))
                    {
                        if (this.ldap_username == userObj.ldap_username || this.ldap_username.Equals(userObj.ldap_username))
                        {
                            if (this.first_name == userObj.first_name || this.first_name.Equals(userObj.first_name))
                            {
                                if (this.last_name == userObj.last_name || this.last_name.Equals(userObj.last_name))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            } catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Any of id, primary_email, ldap_username, first_name and last_name may be null. A null
        /// field or address hashes as "".
        /// </summary>
        public override int GetHashCode()
        {
            return (this.id ?? "").GetHashCode() ^ (this.primary_email?.email ?? "").GetHashCode() ^ (this.ldap_username ?? "").GetHashCode() ^ (this.first_name ?? "").GetHashCode() ^ (this.last_name ?? "").GetHashCode();
        }

        /// <summary>
        /// Joins each non-empty name followed by the same resource-supplied separator, then the
        /// address wrapped in two further resource strings. A null or empty name adds nothing.
        /// </summary>
        public override string ToString()
        {
            string firstPart;
            if (this.first_name != null && !this.first_name.Equals(""))
            {
                firstPart = "" + this.first_name + SheetExport.StringResources.GetResourceString(9279);
            }
            else
            {
                firstPart = "";
            }
            string lastPart;
            if (this.last_name != null && !this.last_name.Equals(""))
            {
                lastPart = "" + this.last_name + SheetExport.StringResources.GetResourceString(9279);
            }
            else
            {
                lastPart = "";
            }
            // A missing mail makes the null-conditional yield null, which concatenates as an empty
            // address.
            return firstPart + lastPart + SheetExport.StringResources.GetResourceString(75550) + this.primary_email?.email + SheetExport.StringResources.GetResourceString(9287);
        }
    }
}
namespace BELLERO.Client
{
    /// <summary>
    /// Pairs a table's local name with its original name, both stored as given.
    /// </summary>
    public class TableName
    {
        public string localName;
        public string originalName;

        public TableName(string localName, string originalName)
        {
            this.localName = localName;
            this.originalName = originalName;
        }
    }   

    
}
