namespace BELLERO.Client.Common
{
    /// <summary>
    /// Wraps a PushRequest so it travels with the BELLEROGetType carried by ClientRequest.
    /// </summary>
    public class ClientPushRequest : ClientRequest
    {
        public PushRequest pushRequest;

        public ClientPushRequest(BELLEROGetType type, PushRequest pushRequest) : base(type)
        {
            this.pushRequest = pushRequest;
        }
    }
}
