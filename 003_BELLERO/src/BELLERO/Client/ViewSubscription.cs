/*
 * Pairs a view id with a view server string, both held as public fields.
 */
namespace BELLERO.Client
{
    public class ViewSubscription
    {
        public string view_id;
        public string view_server;

        public ViewSubscription(string view_id, string view_server) {
            this.view_id = view_id;
            this.view_server = view_server;
        }
    }
}
