using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Web;
using WebCache = System.Web.Caching.Cache;
using com.norvano.vw.tp;
using VirtualWorksRT.tp.CacheBuilder;

namespace VirtualWorksRT.Cache
{
    /// <summary>
    /// One in-process cache per caching technique, kept in the ASP.NET cache under the technique
    /// name and the key. Entries hold their own copy of a CacheItem: callers clear the item they
    /// stored and the item they read. Session entries (sessionScoped) expire after the session
    /// timeout without use; the others stay until removed.
    /// </summary>
    public class CacheModel
    {
        private readonly string _prefix;

        internal CacheModel(CachingTechnique technique)
        {
            _prefix = technique.ToString() + ":";
            CompletedInitilization = true;
        }

        /// <summary>True once the cache can be used.</summary>
        public bool CompletedInitilization { get; private set; }

        /// <summary>Stores (or replaces) a copy of the item under the key.</summary>
        public void Add(string key, object item, bool sessionScoped)
        {
            TimeSpan sliding = WebCache.NoSlidingExpiration;
            if (sessionScoped)
                sliding = TimeSpan.FromMinutes(HttpContext.Current != null && HttpContext.Current.Session != null ? HttpContext.Current.Session.Timeout : 20);
            HttpRuntime.Cache.Insert(_prefix + key, Copy(item), null, WebCache.NoAbsoluteExpiration, sliding);
        }

        /// <summary>A copy of the item stored under the key, or null.</summary>
        public object Get(string key, bool sessionScoped)
        {
            return Copy(HttpRuntime.Cache.Get(_prefix + key));
        }

        /// <summary>Removes the key; an unknown key is ignored.</summary>
        public void Remove(string key, bool sessionScoped)
        {
            HttpRuntime.Cache.Remove(_prefix + key);
        }

        private static object Copy(object item)
        {
            CacheItem cacheItem = item as CacheItem;
            if (cacheItem == null)
                return item;
            IDictionary<string, object> values = cacheItem.Item as IDictionary<string, object>;
            return new CacheItem { Item = values != null ? new Dictionary<string, object>(values) : cacheItem.Item, Context = cacheItem.Context };
        }
    }
}

namespace VirtualWorksRT.tp.CacheBuilder
{
    /// <summary>
    /// Hands out the cache of a caching technique, created on first use.
    /// </summary>
    public static class CacheInitializer
    {
        private static readonly ConcurrentDictionary<CachingTechnique, VirtualWorksRT.Cache.CacheModel> _models =
            new ConcurrentDictionary<CachingTechnique, VirtualWorksRT.Cache.CacheModel>();

        public static VirtualWorksRT.Cache.CacheModel Instance(CachingTechnique technique)
        {
            return _models.GetOrAdd(technique, t => new VirtualWorksRT.Cache.CacheModel(t));
        }
    }

    /// <summary>
    /// A cached value with the context it was stored in.
    /// </summary>
    [Serializable]
    public class CacheItem
    {
        public CacheItem()
        {
            Context = new CacheItemContext();
        }

        public object Item { get; set; }
        public CacheItemContext Context { get; set; }
    }

    /// <summary>
    /// The service a cached reply belongs to, or the session locale and login context of a
    /// cached report value.
    /// </summary>
    [Serializable]
    public class CacheItemContext
    {
        public string ActivityName { get; set; }
        public string ComponentName { get; set; }
        public string ServiceName { get; set; }
        public string Sct_LoginOU { get; set; }
        public string Sct_LoginRole { get; set; }
        public string Sct_DateFormat { get; set; }
        public string Sct_DateDayStyle { get; set; }
        public string Sct_DateMonthStyle { get; set; }
        public string Sct_DateYearStyle { get; set; }
        public string Sct_DateSep { get; set; }
        public string Sct_TimeFmt { get; set; }
        public string Sct_TimeSep { get; set; }
        public string Sct_TimeHrStyle { get; set; }
        public string Sct_TimeMintStyle { get; set; }
        public string Sct_TimeSecStyle { get; set; }
        public string Sct_TimeSymbol_AM { get; set; }
        public string Sct_TimeSymbol_PM { get; set; }
        public string Sct_LoginLangId { get; set; }
        public string Sct_LoginUser { get; set; }
        public string Sct_Rt_Url { get; set; }
        public string Sct_Report_Url { get; set; }
        public string Sct_Segment_Id { get; set; }
        public string Sct_Reqid_Id { get; set; }
        public string Sct_Numdecsep { get; set; }
        public string Sct_Numformat { get; set; }
        public string Sct_Numnegformat { get; set; }
        public string Sct_Fdow { get; set; }
        public string Sct_Numsymbol { get; set; }
    }
}
