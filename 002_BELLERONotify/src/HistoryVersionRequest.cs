/*
 * Carries a view's ViewObj and two version numbers to the history server; HistoryKeeper sets
 * requiredVersion to the missing version and fromVersion to zero.
 */
using Newtonsoft.Json;

namespace BELLERO.Notify
{
    public class HistoryVersionRequest
    {
        public ViewObj viewObj;
        public long requiredVersion;
        public long fromVersion;
        
        [JsonConstructor]
        public HistoryVersionRequest(ViewObj viewObj, long requiredVersion, long fromVersion)
        {
            this.viewObj = viewObj;
            this.requiredVersion = requiredVersion;
            this.fromVersion = fromVersion;
        }
    }
}
