using System;
using System.IO;
using System.Collections.Generic;
using Quest.Toad.Util;

namespace Quest.Toad.Cache
{
    public class CacheSettings
    {
        private static CacheSettings instance;

        public bool DiscardCacheOnExit;
        public bool ExpireDiskCacheOnStartExit = true;
        public bool DontUseDiskCache;
        public bool DisableCaching;

        /// <summary>
        /// The age in days past which ExpireCache drops an entry.
        /// </summary>
        public int ExpireDays = 7;

        public static CacheSettings Instance
        {
            get
            {
                return instance ?? (instance = (CacheSettings)XmlFile.Load(typeof(CacheSettings),
                    Path.Combine(Global.ApplicationDataDirectory, "CacheSettings.xml")) ?? new CacheSettings());
            }
        }
    }

    public class CacheEntry
    {
        public string Key;
        public string Value;
        public DateTime Created = DateTime.Now;
    }

    /// <summary>
    /// A memory cache, loaded from and persisted to the disk cache under the data folder.
    /// </summary>
    public sealed class CacheManager
    {
        private static CacheManager instance;

        private CacheManager()
        {
            Entries = (List<CacheEntry>)XmlFile.Load(typeof(List<CacheEntry>), DiskCacheFile) ?? new List<CacheEntry>();
        }

        public static CacheManager Instance
        {
            get { return instance ?? (instance = new CacheManager()); }
        }

        public List<CacheEntry> Entries { get; private set; }

        private static string DiskCacheFile
        {
            get { return Path.Combine(Global.ApplicationDataDirectory, "Cache.xml"); }
        }

        /// <summary>
        /// Drops every entry from memory and, unless memoryOnly, from disk.
        /// </summary>
        public void ClearCache(bool memoryOnly)
        {
            Entries.Clear();
            if (!memoryOnly)
            {
                File.Delete(DiskCacheFile);
            }
        }

        /// <summary>
        /// Drops the entries older than the cache settings allow.
        /// </summary>
        public void ExpireCache()
        {
            DateTime oldest = DateTime.Now.AddDays(-CacheSettings.Instance.ExpireDays);
            Entries.RemoveAll(entry => entry.Created < oldest);
        }

        public void PersistMemoryCache()
        {
            XmlFile.Save(DiskCacheFile, Entries);
        }
    }
}
