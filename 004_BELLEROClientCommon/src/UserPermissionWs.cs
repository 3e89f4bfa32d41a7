using System;

namespace BELLERO.Client.Common
{
    /// <summary>
    /// Class that represents a user with its right to see the view.
    /// </summary>
    public class UserPermissionWs : IEquatable<UserPermissionWs>
    {
        /// <summary>
        /// Mail of the user.
        /// </summary>
        public string mail;

        /// <summary>
        /// Type of permission of the user for a certain view.
        /// </summary>
        public ViewPermissionType permissionType;

        /// <summary>
        /// Instantiates a UserPermissionWs.
        /// </summary>
        /// <param name="mail">Mail of the user.</param>
        /// <param name="permissionType">Type of permission.</param>
        public UserPermissionWs(string mail, ViewPermissionType permissionType)
        {
            // Mail is lower-cased so that comparisons ignore case; a null mail throws here.
            this.mail = mail.ToLower();
            this.permissionType = permissionType;
        }


        /// <summary>
        /// Check the equality with another UserPermissionWs.
        /// </summary>
        /// <param name="other">Another UserPermissionWs.</param>
        /// <returns>True if the mail of the two UserPermissionWs are the same.</returns>
        public bool Equals(UserPermissionWs other)
        {
            // Only the mail is compared, so two entries with different permission types count as
            // equal. Equals is overridden without GetHashCode, so hash-based collections do not
            // use this rule; a null other or other.mail throws.
            return this.mail == other.mail.ToLower();
        }
    }
}
