/*
 * Holds one view as read from JSON. Newtonsoft.Json builds it through the marked constructor,
 * which copies each value into its property and parses the metadata, delivered as a JSON string,
 * into a Metadata object. seqNum and filename are not set by the constructor and must be assigned
 * afterwards.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using BELLERO.Client.Common;

namespace BELLERO.Notify
{
    /// <summary>
    /// This class contains all necessary information about a single piece of information.
    /// </summary>
    public class View
    {
        public long seqNum;
        public string filename;

        [JsonConstructor]
        public View(string id, UserObj sender, List<UserObj> recipients, long creationTime, string view_server,string description, string metadata) 
        {
            this.id = id;
            this.sender = sender;
            this.recipient = recipients;
            this.creationTime = creationTime;
            this.view_server = view_server;
            this.description = description;
            // A null metadata string is not parsed, so the metadata property stays null.
            if (metadata!=null)
                this.metadata = JsonConvert.DeserializeObject<Metadata>(metadata);
        }

        public string id { set; get; }
        public UserObj sender { set; get; }
        public List<UserObj> recipient { set; get; }
        public long creationTime { set; get; }
        public string view_server { set; get; }
        public string description { set; get; }
        public Metadata metadata { set; get; }
    }
}
