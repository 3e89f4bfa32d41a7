using System;

namespace BELLERO.Notify
{
    /// <summary>
    /// A history server host and its state code.
    /// </summary>
    public class HistoryServerObj
    {
        public String hostname;
        public int state;
    }
}
