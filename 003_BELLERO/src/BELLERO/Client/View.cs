/*
 * Carries an id, a view server and a Metadata object that Json.NET builds through the marked
 * constructor, matching parameter names to JSON properties.
 */
using Newtonsoft.Json;
using BELLERO.Client.Common;
namespace BELLERO.Client
{
    public class View
    {
        [JsonConstructor]
        public View(string id, string view_server, Metadata metadata)
        {
            this.id = id;
            this.view_server = view_server;
            this.metadata = metadata;
        }
        public string id { get; set; }
        public string view_server { get; set; }
        public Metadata metadata { get; set; }
    }
}
