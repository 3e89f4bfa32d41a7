/*
 * Holds one history record linking an id, a view and its server, a recipient, a long event time
 * and a role.
 */
using System;

namespace BELLERO.Notify
{
    public class History
    {
        public String id;
        public String view_id;
        public String viewServer;
        public String recipient_id;
        public long event_time;
        public HistoryRoleType role;

        /// <summary>
        /// Stores every argument unchecked, so null strings are kept.
        /// </summary>
        public History(String id, String view_id, String viewServer, String recipient_id, long event_time, HistoryRoleType role)
        {
            this.id = id;
            this.view_id = view_id;
            this.viewServer = viewServer;
            this.recipient_id = recipient_id;
            this.event_time = event_time;
            this.role = role;
        }
    }
}
