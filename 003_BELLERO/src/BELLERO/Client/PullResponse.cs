using System;
using System.Collections.Generic;

namespace BELLERO.Client
{
    /// <summary>
    /// Answer of the tray program to a pull, read by the add-in: the local paths of the files it
    /// downloaded for a view. fileName is the data file, optionalFileName the template and the
    /// other extra files, seqNum the version they belong to.
    /// </summary>
    public class PullResponse
    {
        public string id;

        public String viewServer;

        public string fileName;

        public List<string> optionalFileName;

        public long seqNum;

        public PullResponse(String id, String viewServer, String fileName, List<String> optionalFileName, long seqNum)
        {
            this.id = id;
            this.viewServer = viewServer;
            this.fileName = fileName;
            this.optionalFileName = optionalFileName;
            this.seqNum = seqNum;
        }
    }
}
