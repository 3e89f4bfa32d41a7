/*
 * Defines the responses a client receives. Every one shares a BELLEROResponseType held in the base
 * ClientResponse, and each subclass adds one payload: a Message, an SbcMessage status, or plain
 * text. When Json.NET builds the base type it uses the constructor that takes an int and casts it
 * to the enum, so the type is read from JSON as a number.
 */
using Newtonsoft;
using Newtonsoft.Json;

namespace BELLERO.Client.Common
{
    public class ClientResponse
    {
        [JsonConstructorAttribute]
        public ClientResponse(int type)
        {
            // A C# enum cast does not validate, so an integer with no matching member, such as 99,
            // is stored as (BELLEROResponseType)99 without error.
            this.type = (BELLEROResponseType)type;
        }

        public ClientResponse(BELLEROResponseType type)
        {
            this.type = type;
        }

        public BELLEROResponseType type { get; set; }

    }

    public class ClientUpdateResponse : ClientResponse
    {
        public Message message;
        public bool forceRefresh;


        public ClientUpdateResponse(BELLEROResponseType type, Message message, bool forceRefresh) : base(type)
        {
            this.type = type;
            this.message = message;
            this.forceRefresh = forceRefresh;
        }
    }

    public class ClientSbcResponse : ClientResponse
    {
        public SbcMessage message;

        public ClientSbcResponse(BELLEROResponseType type, SbcMessage message) : base(type)
        {
            this.type = type;
            this.message = message;
        }
    }

    public class ClientDeletedUserResponse : ClientResponse
    {
        public Message message;

        public ClientDeletedUserResponse(BELLEROResponseType type, Message message) : base(type)
        {
            this.type = type;
            this.message = message;
        }
    }

    public class ClientDeleteMetadataResponse : ClientResponse
    {
        public Message message;

        public ClientDeleteMetadataResponse(BELLEROResponseType type, Message message) : base(type)
        {
            this.type = type;
            this.message = message;
        }
    }

    public class ClientMessage : ClientResponse
    {
        public string message;

        public ClientMessage(BELLEROResponseType type, string message) : base(type)
        {
            this.type = type;
            this.message = message;
        }
    }

    public class SbcMessage
    {
        [JsonConstructorAttribute]
        public SbcMessage(bool status)
        {
            this.status = status;
        }

        /// <summary>
        /// Settable only through the constructor, which Json.NET calls with the JSON status value
        /// because of the [JsonConstructor] attribute.
        /// </summary>
        public bool status { get; private set; }
    }
}
