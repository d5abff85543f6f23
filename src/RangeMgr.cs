using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace SolverStudio
{
    public static class RangeMgr
    {
        /// <summary>
        /// _cachedRanges holds strong references to the ranges that need writing back. _weakRefs
        /// lets ranges that are not held be shared while they are still alive. InitManager must run
        /// before use, and Clear sets both back to null.
        /// </summary>
        public static Dictionary<string, CachedRange> _cachedRanges;
        public static Dictionary<string, WeakReference> _weakRefs;

        // algorithm
        //  - Create Key from Range
        //  - Get CachedRange from _cachedRanges.
        //    - if Found, return
        //  - Get CachedRange from _weakRefs.
        //    - if Found, if holdreference add to _cachedRange, return
        //  - Create new CachedRange and reader data from sheet
        //    - add to weakref table
        //    - if holdreference add to _cachedRange
        //  
        public static CachedRange GetCachedRange(Excel.Range range, bool holdInCache, 
            CachedRange.InitialiseData initialiseData = CachedRange.InitialiseData.FromSheet)
        {
            // Equal ranges share one CachedRange, so writes through any wrapper are seen by all. A
            // range already cached is returned as it is, and initialiseData is then ignored.
            string key = ExcelUtilities.FullRangeName(range);
            CachedRange cachedRange; 
            if (_cachedRanges.TryGetValue(key, out cachedRange))
                return cachedRange;
            WeakReference weakRef;
            if (_weakRefs.TryGetValue(key, out weakRef))
            {
                cachedRange = weakRef.Target as CachedRange;
                if (cachedRange != null)
                {
                    if (holdInCache)
                        _cachedRanges[key] = cachedRange;
                    return cachedRange;
                }
            }
            cachedRange = new CachedRange(range, initialiseData);
            // hold the cached range in the cache to stop it disappearing
            if (holdInCache)
                _cachedRanges[key] = cachedRange;

            _weakRefs[key] = new WeakReference(cachedRange);
            return cachedRange;
        }

        // Algorithm
        // - go through each cached range and call WriteBack.
        public static void WriteBackAll()
        {
            foreach (var cacheRange in _cachedRanges.Values)
                cacheRange.WriteBack();
        }
        public static void InitManager()
        {
            _cachedRanges = new Dictionary<string, CachedRange>();
            _weakRefs = new Dictionary<string, WeakReference>();
        }

        public static void ClearCache()
        {
            // simple create a new one, GB will take care of removing the old
            // assuming evrybody written back OK!
            _cachedRanges = new Dictionary<string, CachedRange>();
            // don't do anything with the weakrefs - they can stay!
        }

        public static void Clear()
        {
            _cachedRanges = null;
            _weakRefs = null;
        }
    }
}
