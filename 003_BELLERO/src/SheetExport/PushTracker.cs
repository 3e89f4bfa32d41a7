using System.Collections.Generic;
using BELLERO.Client;

namespace SheetExport
{
    /// <summary>
    /// Remembers, per object (by localId), whether its workbook with formulas has been sent since
    /// the add-in started. Until then a push must be a full one carrying the workbook bytes.
    /// </summary>
    internal static class PushTracker
    {
        private static readonly HashSet<string> formulasSent = new HashSet<string>();

        public static bool NeedsFormulas(BELLEROObj obj)
        {
            lock (formulasSent)
            {
                return !formulasSent.Contains(obj.localId);
            }
        }

        public static void MarkPushed(BELLEROObj obj)
        {
            lock (formulasSent)
            {
                formulasSent.Add(obj.localId);
            }
        }
    }
}
