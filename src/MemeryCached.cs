/*
 * Keeps one static, process-wide string-to-string store in a ConcurrentDictionary; CachedInfo
 * inserts or overwrites a key and GetCachedInfo reads it back.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace TALDEREN.VM
{
    public class MemeryCached
    {
        static ConcurrentDictionary<string, string> CachedDic = new ConcurrentDictionary<string, string>();
        public static bool CachedInfo(string key, string data)
        {
            if (CachedDic.ContainsKey(key))
                CachedDic[key] = data;
            else CachedDic.TryAdd(key, data);
            return true;
        }

        public static string GetCachedInfo(string key)
        {
            string data = null;
            // A key that was never stored leaves data as null.
            CachedDic.TryGetValue(key, out data);
            return data;
        }
    }
}
