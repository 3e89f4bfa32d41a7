/*
 * A pull request for a view identified by id and server. It can be limited to a list of file names
 * and carries a client sequence number. type defaults to ObjType.CONNECTION when omitted.
 */
using System.Collections.Generic;

namespace BELLERO.Client.Common
{
    public class PullRequest
    {
        public string id;
        public string viewServer;
        public List<string> optionalFilenameList;
        public long clientSeqNum;
        public ObjType type;

        public PullRequest(string id, string viewServer, List<string> optionalFilenameList, long clientSeqNum,
            ObjType type = ObjType.CONNECTION)
        {
            this.id = id;
            this.viewServer = viewServer;
            this.optionalFilenameList = optionalFilenameList;
            this.clientSeqNum = clientSeqNum;
            this.type = type;
        }
    }
}
