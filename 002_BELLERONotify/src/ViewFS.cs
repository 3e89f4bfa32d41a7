/*
 * Plain holders for a view: ViewObj carries an id, a view server, a client type and raw metadata
 * text, while ViewObjFS pairs an id and view server with a file path.
 */
namespace BELLERO.Notify
{
    public class ViewObj
    {

        public ViewObj(string id, string view_server, BELLERO.Client.Common.ClientType clientType, string metadata)
        {
            this.id = id;
            this.view_server = view_server;
            this.clientType = clientType;
            // Metadata is kept as an unparsed string here, unlike View, which turns it into a
            // Metadata object.
            this.metadata = metadata;
        }

        /// <summary>
        /// Newtonsoft.Json uses this constructor, which takes no client type, so deserialized
        /// objects keep clientType at its default value.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public ViewObj(string id, string view_server, string metadata)
        {
            this.id = id;
            this.view_server = view_server;
            this.metadata = metadata;
        }

        public string id { set; get; }
        public string view_server { set; get; }
        public BELLERO.Client.Common.ClientType clientType { set; get; }
        public string metadata { set; get; }
    }

    public class ViewObjFS
    {
        public ViewObjFS(string id, string view_server, string filepath)
        {
           this.id = id;
           this.view_server = view_server;
           this.filepath = filepath;
          
        }

        public string id { set; get; }
        public string view_server { set; get; }
        public string filepath { set; get; }
    }
}
