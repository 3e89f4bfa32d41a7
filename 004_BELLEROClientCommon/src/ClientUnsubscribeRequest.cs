namespace BELLERO.Client.Common
{
    /// <summary>
    /// Request that ends the client's subscription to one view, identified by its id together with
    /// the view server that hosts it.
    /// </summary>
    public class ClientUnsubscribeRequest : ClientRequest
    {
        public ClientUnsubscribeRequest(BELLEROGetType type, string id, string view_server) : base(type)
        {
            this.id = id;
            this.view_server = view_server;
        }

        public string id { get; set; }

        /// <summary>
        /// It contains the id of the view server
        /// </summary>
        public string view_server { get; set; }
    }
}
