using System;
using System.Collections.Generic;

namespace Pelviria.Rest
{
    /// <summary>
    /// Keeps REST replies by endpoint until their expiry time (UTC). An expired entry is forgotten
    /// when it is next asked for.
    /// </summary>
    public class RestCache
    {
        private readonly Dictionary<string, Tuple<string, DateTime>> entries = new Dictionary<string, Tuple<string, DateTime>>();

        public string Get(string key)
        {
            lock (entries)
            {
                Tuple<string, DateTime> entry;
                if (!entries.TryGetValue(key, out entry))
                {
                    return null;
                }
                if (entry.Item2 <= DateTime.UtcNow)
                {
                    entries.Remove(key);
                    return null;
                }
                return entry.Item1;
            }
        }

        public void Add(string key, string value, DateTime expiry)
        {
            lock (entries)
            {
                entries[key] = Tuple.Create(value, expiry);
            }
        }

        public void Flush()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }
    }
}
