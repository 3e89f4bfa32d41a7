/*
 * Holds one subscription record of session id, integer type, uuid and view server; the constructor
 * sets them, and each get/set pair reads or replaces the same public field, so direct field writes
 * and setters are interchangeable.
 */
using System;

namespace BELLERO.Notify
{
    public class SbcSubscription
    {
        public string sessionId;
        /// <summary>
        /// Any int is accepted, and nothing here gives it a meaning or range.
        /// </summary>
        public int type;
        public string uuid;
        public string viewServer;

        /// <summary>
        /// Stores each argument as given, with no null or value checks.
        /// </summary>
        public SbcSubscription(String sessionId,int type, String uuid, String viewServer)
        {
            this.sessionId = sessionId;
            this.type = type;
            this.uuid = uuid;
            this.viewServer = viewServer;
        }

        public string getSessionId()
        {
            return sessionId;
        }

        public void setSessionId(String sessionId)
        {
            this.sessionId = sessionId;
        }

        public int getType()
        {
            return type;
        }

        public void setType(int type)
        {
            this.type = type;
        }

        public String getUuid()
        {
            return uuid;
        }

        public void setUuid(String uuid)
        {
            this.uuid = uuid;
        }

        public String getViewServer()
        {
            return viewServer;
        }

        public void setViewServer(String viewServer)
        {
            this.viewServer = viewServer;
        }
    }
}
