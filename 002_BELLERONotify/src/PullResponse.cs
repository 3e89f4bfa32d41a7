/*
 * Holds the result of a pull request as public fields, which Deserialize fills from JSON by
 * sending the parsed values through the JsonConstructor-marked constructor.
 */
using System.Collections.Generic;
using BELLERO.Client.Common;
using Newtonsoft.Json;

namespace BELLERO.Notify {
    public class PullResponse {
        public string id;
        public List<FileBlob> fileList = null;
        public List<FileBlob> optionalFileList = null;
        public long seqNum;
        public int statusCode;
        public string message;

        /// <summary>
        /// Json.NET matches these parameters to JSON properties by name; properties missing from
        /// the JSON arrive as defaults, so the lists may be null and seqNum zero.
        /// </summary>
        [JsonConstructor]
        public PullResponse(string id, List<FileBlob> fileList,List<FileBlob> optionalFileList, long seqNum, int statusCode,string message) {
            this.id = id;
            this.fileList = fileList;
            this.optionalFileList = optionalFileList;
            try { this.seqNum = seqNum; } catch {
                this.seqNum = 0;
            }
            this.statusCode = statusCode;
            this.message = message;
        }

        /// <summary>
        /// Malformed JSON makes JsonConvert throw instead of returning a partial object.
        /// </summary>
        public static PullResponse Deserialize(string serialized) {
            return JsonConvert.DeserializeObject<PullResponse>(serialized);
        }
    }
}
