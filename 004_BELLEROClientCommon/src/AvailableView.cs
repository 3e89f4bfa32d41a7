/*
 * Describes a view that a client may open, named by the pair of id and view_server, with a
 * description, a comment, the client type it belongs to and a category; the constructor only
 * copies its arguments.
 */
namespace BELLERO.Client.Common
{
    public class AvailableView
    {
        public string id;
        public string view_server;
        public string description;
        public string comment;
        public ClientType clientType;
        public ViewCategory category;

        public AvailableView(string id, string view_server, string description, string comment, ClientType clientType,
            ViewCategory category)
        {
            this.id = id;
            this.view_server = view_server;
            this.description = description;
            this.comment = comment;
            this.clientType = clientType;
            this.category = category;
        }
    }
}
