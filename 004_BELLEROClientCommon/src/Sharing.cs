/*
 * Models sharing records. Sharing holds a sharing id and server together with owner and locker
 * user ids, and ViewSharing ties one such sharing to a user id and a view id and server.
 * SharingObj and ViewSharingObj are richer forms that hold UserBase objects instead of bare ids:
 * SharingObj has the owner, and each ViewSharingObj pairs one ViewSharing with a UserBase. Each
 * constructor is marked for Json.NET and only copies its arguments.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELLERO.Client.Common
{
    public class ViewSharing
    {

        [JsonConstructorAttribute]
        public ViewSharing(string sharing_id, string sharing_view_server, string user_id, string view_id, string view_server)
        {
            this.sharing_id = sharing_id;
            this.sharing_view_server = sharing_view_server;
            this.user_id = user_id;
            this.view_id = view_id;
            this.view_server = view_server;
        }

        /// <summary>
        /// sharing_id and sharing_view_server form the same id and server pair that Sharing and
        /// SharingObj carry.
        /// </summary>
        public string sharing_id;
        public string sharing_view_server;
        public string user_id;
        public string view_id;
        public string view_server;

    }

    public class Sharing
    {
        
        [JsonConstructorAttribute]
        public Sharing(string sharing_id, string sharing_view_server, string owner_id, string locker_id)
        {
            this.sharing_id = sharing_id;
            this.sharing_view_server = sharing_view_server;
            this.owner_id = owner_id;
            this.locker_id = locker_id;
        }

        public string sharing_id;
        public string sharing_view_server;
        public string owner_id;
        /// <summary>
        /// Stored as given, with no check against owner_id.
        /// </summary>
        public string locker_id;

    }

    public class SharingObj
    {

        [JsonConstructorAttribute]
        public SharingObj(string sharing_id, string sharing_view_server, UserBase owner, List<ViewSharingObj> sharingViewsObj)
        {
            this.sharing_id = sharing_id;
            this.sharing_view_server = sharing_view_server;
            this.owner = owner;
            this.sharingViewsObj = sharingViewsObj;
        }

        public string sharing_id;
        public string sharing_view_server;
        public UserBase owner;
        /// <summary>
        /// Kept exactly as passed; a null list is not replaced with an empty one.
        /// </summary>
        public List<ViewSharingObj> sharingViewsObj;
    }

    public class ViewSharingObj
    {
        [JsonConstructorAttribute]
        public ViewSharingObj(ViewSharing viewSharing, UserBase user)
        {
            this.viewSharing = viewSharing;
            this.user = user;
        }

        public ViewSharing viewSharing;
        public UserBase user;
    }
}
