namespace BELLERO.Client.Common
{
    /// <summary>
    /// Envelope of every request the add-in sends to Notify over the pipe. Notify first reads only
    /// type, then parses the same line again as the subclass that type expects.
    /// </summary>
    public class ClientRequest
    {
        public BELLEROGetType type { get; set; }

        public ClientRequest(BELLEROGetType type)
        {
            this.type = type;
        }
    }

    /// <summary>
    /// Request whose payload is the caller's JSON text, carried unparsed in body.
    /// </summary>
    public class GenericRequest : ClientRequest
    {
        public string body;

        public GenericRequest(BELLEROGetType type, string body) : base(type)
        {
            this.body = body;
        }
    }

    /// <summary>
    /// Wraps a PullRequest so it travels with the BELLEROGetType carried by ClientRequest.
    /// </summary>
    public class ClientPullRequest : ClientRequest
    {
        public PullRequest pullRequest;

        public ClientPullRequest(BELLEROGetType type, PullRequest pullRequest) : base(type)
        {
            this.pullRequest = pullRequest;
        }
    }

    /// <summary>
    /// Login request; body is the JSON of a ClientLogin.
    /// </summary>
    public class ClientLoginRequest : GenericRequest
    {
        public ClientLoginRequest(BELLEROGetType type, string body) : base(type, body) { }
    }

    /// <summary>
    /// Asks for the updates of the client's object list; body is the caller's JSON.
    /// </summary>
    public class ClientObjectListUpdateRequest : GenericRequest
    {
        public ClientObjectListUpdateRequest(BELLEROGetType type, string body) : base(type, body) { }
    }

    /// <summary>
    /// Recalculation request; body is posted as is to the recalculate service.
    /// </summary>
    public class ClientRecalculateRequest : GenericRequest
    {
        public ClientRecalculateRequest(BELLEROGetType type, string body) : base(type, body) { }
    }

    /// <summary>
    /// Asks for a form or view; body is the caller's JSON.
    /// </summary>
    public class ClientGetFormRequest : GenericRequest
    {
        public ClientGetFormRequest(BELLEROGetType type, string body) : base(type, body) { }
    }

    /// <summary>
    /// Asks for a stock view; body is the caller's JSON.
    /// </summary>
    public class ClientGetStockViewRequest : GenericRequest
    {
        public ClientGetStockViewRequest(BELLEROGetType type, string body) : base(type, body) { }
    }

    /// <summary>
    /// Subscribes to or unsubscribes from a market view; body is the caller's JSON.
    /// </summary>
    public class ClientMarketSubscribeRequest : GenericRequest
    {
        public ClientMarketSubscribeRequest(BELLEROGetType type, string body) : base(type, body) { }
    }

    /// <summary>
    /// Request that subscribes the client to one view, identified by its id together with the view
    /// server that hosts it, and the kind of object it is.
    /// </summary>
    public class ClientSubscribeRequest : ClientRequest
    {
        public ClientSubscribeRequest(BELLEROGetType type, string id, string view_server, ObjType objType) : base(type)
        {
            this.id = id;
            this.view_server = view_server;
            this.objType = objType;
        }

        public string id { get; set; }

        /// <summary>
        /// It contains the id of the view server
        /// </summary>
        public string view_server { get; set; }

        public ObjType objType { get; set; }
    }
}
