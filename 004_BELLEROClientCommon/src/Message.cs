/*
 * Represents a notification about a view, optionally tied to a form, a user and a sender, with
 * JSON conversion in both directions. The 14-argument constructor is the one Json.NET calls. The
 * shorter constructor chains to it, setting the form, user and sender ids to null and tagged to
 * false. Deserialize reads JSON text into a Message, and ToString returns the JSON serialization
 * of its public fields and properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BELLERO.Client.Common
{
    public class Message
    {

        [JsonConstructorAttribute]
        public Message(NotificationType notificationType, string sender, string senderMail, string description,
            string metadata, long timestamp, string viewId, string viewServer, ClientType clientType, string formId,
            string formServer, string userId, string senderId, bool tagged)
        {
            this.notificationType = notificationType;
            this.sender = sender;
            this.senderMail = senderMail;
            this.description = description;
            this.metadata = metadata;
            this.timestamp = timestamp;
            this.viewId = viewId;
            this.viewServer = viewServer;
            this.clientType = clientType;
            this.formId = formId;
            this.formServer = formServer;
            this.userId = userId;
            this.senderId = senderId;
            this.tagged = tagged;
        }

        /// <summary>
        /// A view notification without form, user and sender ids (null) and not tagged.
        /// </summary>
        public Message(NotificationType notificationType, string sender, string senderMail, string description,
            string metadata, long timestamp, string viewId, string viewServer, ClientType clientType)
            : this(notificationType, sender, senderMail, description, metadata, timestamp, viewId, viewServer, clientType, null, null, null, null, false)
        {
        }

        /// <summary>
        /// Private setter: viewId, notificationType and viewServer can be set only through a
        /// constructor, including the one Json.NET calls.
        /// </summary>
        public string viewId { get; private set; }

        /// <summary>
        /// Written to and read from JSON as the enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public NotificationType notificationType { get; private set; }

        public string viewServer { get; private set; }

        /// <summary>
        /// fileName and seqNum are not constructor parameters, so they stay null and 0 unless
        /// assigned after construction, for instance by Json.NET filling matching public members
        /// once the constructor has run.
        /// </summary>
        public string fileName;
        public long seqNum;

        public string formId { get; set; }
        public string formServer { get; set; }
        public string sender;
        public string senderId;
        public string description;
        public string metadata;
        public long timestamp;
        public ClientType clientType;
        public string userId { get; set; }
        public string senderMail { get; set; }
        public bool tagged;

        public static Message Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<Message>(serialized);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
