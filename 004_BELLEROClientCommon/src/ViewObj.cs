/*
 * Describes a view as listed in BrowseResponse: its id and server, owner, per-user permissions,
 * creation time, description, parsed metadata, encryption flag, client type, state and category.
 * The JSON constructor receives the metadata as JSON text and parses it into Metadata through
 * Json.NET, which builds that object with Metadata's [JsonConstructor] constructor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELLERO.Client.Common
{
    public class ViewObj
    {
        [JsonConstructorAttribute]
        public ViewObj(string id, UserBase owner, List<UserPermissionObj> usersPermissionObj, long creation_time, string view_server, string description,
            string metadata, bool encrypted, ClientType clientType, ViewState state, ViewCategory category)
        {
            this.id = id;
            this.owner = owner;
            this.usersPermissionObj = usersPermissionObj;
            this.creation_time = creation_time;
            this.view_server = view_server;
            this.description = description;
            if (metadata != null)
            {
                // Malformed JSON text throws here, so no ViewObj is built.
                this.metadata = Newtonsoft.Json.JsonConvert.DeserializeObject<Metadata>(metadata);
            }
            else
            {
                this.metadata = Newtonsoft.Json.JsonConvert.DeserializeObject<Metadata>("");
            }
            this.encrypted = encrypted;
            this.clientType = clientType;
            this.state = state;
            this.category = category;
        }

        public string id { get; set; }
        public UserBase owner { get; set; }
        public List<UserPermissionObj> usersPermissionObj { get; set; }
        public long creation_time { get; set; }
        public string view_server { get; set; }
        public string description { get; set; }
        public Metadata metadata { get; set; }
        public bool encrypted { get; set; }
        public ClientType clientType { get; set; }
        public ViewState state { get; set; }
        public ViewCategory category { get; set; }
    }

    /// <summary>
    /// Pairs a user's full record with that user's permission entry. Both are stored as given, and
    /// nothing checks that their mails match.
    /// </summary>
    public class UserPermissionObj
    {
        public UserPermissionObj(UserBase user, UserPermissionWs userPermission)
        {
            this.user = user;
            this.userPermission = userPermission;
        }

        public UserBase user;
        public UserPermissionWs userPermission;
    }
}
