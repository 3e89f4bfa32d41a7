/*
 * Holds the pullResponses list the history server returns for one version request; HistoryKeeper
 * saves each entry to disk.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELLERO.Notify
{
    public class HistoryVersionResponse
    {
        public List<PullResponse> pullResponses;

        [JsonConstructor]
        public HistoryVersionResponse(List<PullResponse> pullResponses)
        {
            this.pullResponses = pullResponses;
        }
    }
}
