using System.Collections.Generic;

namespace BELLERO.Client
{
    /// <summary>
    /// Values remembered by the add-in while Excel runs, by key. Get returns null for a key never
    /// set.
    /// </summary>
    public static class LocalCache
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static object Get(string key)
        {
            lock (values)
            {
                object value;
                return values.TryGetValue(key, out value) ? value : null;
            }
        }

        public static void Set(string key, object value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }
    }
}
