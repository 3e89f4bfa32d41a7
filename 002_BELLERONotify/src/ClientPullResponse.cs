using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace BELLERO.Notify
{
    /// <summary>
    /// Response from the server naming one file to fetch for a view.
    /// </summary>
    public class ClientPullResponse
    {
        /// <summary>
        /// Unique id of file
        /// </summary>
        /// <remarks>Mandatory</remarks>
        public string id;

        public String viewServer;

        /// <summary>
        /// Obfuscated filename sent by Notify Server
        /// </summary>
        /// <remarks>Mandatory</remarks>
        public string fileName;

        /// <summary>
        /// Extra file names that come with the main file. They are kept exactly as the server sends
        /// them.
        /// </summary>
        public List<string> optionalFileName;

        /// <summary>
        /// Sequence Number
        /// </summary>
        public long seqNum;

        public ClientPullResponse(String id, String viewServer, String fileName, List<String> optionalFileName, long seqNum)
        {
            this.id = id;
            this.viewServer = viewServer;
            this.fileName = fileName;
            this.optionalFileName = optionalFileName;
            this.seqNum = seqNum;
        }
    }
}
