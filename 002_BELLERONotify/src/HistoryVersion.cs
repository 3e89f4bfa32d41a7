/*
 * JSON record of one view version, as listed in the history server's takeHistory reply.
 */
using System;

namespace BELLERO.Notify {
    public class HistoryVersion
    {
        public String view_id;
        public String view_server;
        public long version_number;
        public long creation_time;
        public VersionTag tag;
        public String sender;
    }
}
