/*
 * Models the answer to a pull for one view: its id and server, the list of available file
 * versions, and two sequence numbers. Deserialize turns JSON text into this type through Json.NET,
 * which builds each VersionInfo through its [JsonConstructor] constructor by matching JSON names
 * to parameter names. Each VersionInfo points by path to a CSV file, a template and table
 * metadata, flags whether the version is tagged or decrypted, and records its timestamp, sequence
 * number and sender.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELLERO.Client.Common
{
    public class ClientPullListResponse
    {

        public ClientPullListResponse(string id, string viewServer, List<VersionInfo> versionsInfo, long seqNum, long currentSeqNumIndex)
        {
            this.id = id;
            this.viewServer = viewServer;
            this.versionsInfo = versionsInfo;
            this.seqNum = seqNum;
            this.currentSeqNumIndex = currentSeqNumIndex;
        }

        public string id;
        public string viewServer;
        public List<VersionInfo> versionsInfo;
        public long seqNum;
        public long currentSeqNumIndex;

        /// <summary>
        /// Malformed JSON makes Json.NET throw here rather than return a partly filled object.
        /// </summary>
        public static ClientPullListResponse Deserialize(string serialized)
        {
            return JsonConvert.DeserializeObject<ClientPullListResponse>(serialized);
        }
    }

    public class VersionInfo
    {
        [JsonConstructorAttribute]
        public VersionInfo(string csvPath, string templatePath, string tableMetadataPath, bool taggedVersion, bool decryptedVersion, DateTime timestamp, long sequenceNumber, string sender)
        {
            this.csvPath = csvPath;
            this.templatePath = templatePath;
            this.tableMetadataPath = tableMetadataPath;
            this.taggedVersion = taggedVersion;
            this.decryptedVersion = decryptedVersion;
            this.timestamp = timestamp;
            this.sequenceNumber = sequenceNumber;
            this.sender = sender;
        }

        public string csvPath;
        public string templatePath;
        public string tableMetadataPath;
        public bool taggedVersion;
        public bool decryptedVersion;
        public DateTime timestamp;
        public long sequenceNumber;
        public string sender;
    }
}
