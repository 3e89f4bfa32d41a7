/*
 * Describes a view being pushed: its id and server, lists of file descriptors, the owner, user
 * permissions and state, plus description, metadata, client type, an encryption flag and an
 * optional ViewSharing. Four constructors each fill a different subset of these and leave the rest
 * at their defaults. Json.NET uses the 11-argument constructor, and encrypted and viewSharing are
 * left for it to fill from matching members after construction.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELLERO.Client.Common
{
    public class PushRequest
    {
        public string id;
        public string viewServer;
        public List<FileDescpript> optionalFileList;
        public List<FileDescpript> files;
        public string owner;
        public List<UserPermissionWs> usersPermission;
        /// <summary>
        /// id, viewServer and state are the only values that every constructor sets.
        /// </summary>
        public ViewState state;

        public string description;
        public bool fromAddin;
        public ClientType clientType;
        public string metadata;
        public bool encrypted;

        public ViewSharing viewSharing;

        /// <summary>
        /// Leaves description and metadata null, fromAddin and encrypted false, and clientType at
        /// its default.
        /// </summary>
        public PushRequest(string id, string viewServer, List<FileDescpript> optionalFileList,
            List<FileDescpript> files, string owner, List<UserPermissionWs> usersPermission, ViewState state)
        {
            this.id = id;
            this.viewServer = viewServer;
            this.optionalFileList = optionalFileList;
            this.files = files;
            this.owner = owner;
            this.usersPermission = usersPermission;
            this.state = state;
        }

        [JsonConstructorAttribute]
        public PushRequest(string id, string viewServer, List<FileDescpript> optionalFileList,
            List<FileDescpript> files, string owner, List<UserPermissionWs> usersPermission, string description,
            bool fromAddin, string metadata, ClientType clientType, ViewState state)
        {
            this.id = id;
            this.viewServer = viewServer;
            this.optionalFileList = optionalFileList;
            this.files = files;
            this.owner = owner;
            this.usersPermission = usersPermission;
            this.description = description;
            this.fromAddin = fromAddin;
            this.metadata = metadata;
            this.clientType = clientType;
            this.state = state;
        }

        /// <summary>
        /// Leaves owner, usersPermission, description and metadata null, and both flags false.
        /// </summary>
        public PushRequest(string id, string viewServer, List<FileDescpript> optionalFileList,
            List<FileDescpript> files, ViewState state)
        {
            this.id = id;
            this.viewServer = viewServer;
            this.optionalFileList = optionalFileList;
            this.files = files;
            this.state = state;
        }

        /// <summary>
        /// The parameter order differs from the other constructors: description comes before
        /// usersPermission. The owner is read from Configurator.config.id when the object is built,
        /// fromAddin is forced to true, and both file lists are null.
        /// </summary>
        public PushRequest(string id, string description, List<UserPermissionWs> usersPermission, string view_server, string metadata, bool encrypted, ClientType clientType, ViewState state)
        {
            this.id = id;
            this.description = description;
            this.owner = Configurator.config.id;
            this.usersPermission = usersPermission;
            this.fromAddin = true;
            this.viewServer = view_server;
            this.metadata = metadata;
            this.optionalFileList = null;
            this.files = null;
            this.encrypted = encrypted;
            this.clientType = clientType;
            this.state = state;
        }
    }
}
