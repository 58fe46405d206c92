/*
 * Maps keys to objects held through LazyWeakReference instances that have no factory. A cached
 * object therefore stays reachable only while something else references it or while it is pinned
 * with KeepAlive. Lookups return null for missing or collected entries, CleanUp drops entries
 * whose object was collected, and Clear drops every entry that is not pinned.
 */
using System.Collections.Generic;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Простейший кэш для объектов
    /// </summary>
    internal class ObjectCache<TValue, TKey> where TValue : class
    {
        public delegate TKey GetKeyFromValueDelegate(TValue obj);

        private Dictionary<TKey, LazyWeakReference<TValue>> mdicObjectCache = new Dictionary<TKey, LazyWeakReference<TValue>>();

        /// <summary>
        /// Взять кэшированный объект
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                LazyWeakReference<TValue> reference;
                if (this.mdicObjectCache.TryGetValue(key, out reference) && reference.HasValue)
                {
                    return reference.Value;
                }

                return default(TValue);
            }

            set
            {
                LazyWeakReference<TValue> reference;
                // A live entry is never replaced: storing B under the key of a live A keeps A.
                // Only an empty or collected entry is overwritten.
                if (this.mdicObjectCache.TryGetValue(key, out reference) && reference.HasValue)
                {
                    return;
                }

                reference = new LazyWeakReference<TValue>();
                // Storing null creates an entry with no value; it reads back as null and CleanUp
                // removes it.
                reference.Value = value;
                this.mdicObjectCache[key] = reference;
            }
        }

        public void Store(TValue[] objects, GetKeyFromValueDelegate KeyFromValue)
        {
            foreach (TValue obj in objects)
            {
                // Keys come from the supplied delegate. When two objects map to the same key, the
                // first one stays while it is alive.
                this[KeyFromValue(obj)] = obj;
            }
        }

        public void KeepAlive(TKey key)
        {
            this.KeepAlive(key, true);
        }

        public void KeepAlive(TKey key, bool keepAlive)
        {
            LazyWeakReference<TValue> reference;
            if (this.mdicObjectCache.TryGetValue(key, out reference) && reference.HasValue)
            {
                reference.KeepAlive(keepAlive);
            }
        }

        public void CleanUp()
        {
            // Keys are copied first because removing from a Dictionary while enumerating it throws
            // InvalidOperationException.
            List<TKey> keys = new List<TKey>(this.mdicObjectCache.Keys);
            foreach (TKey key in keys)
            {
                LazyWeakReference<TValue> reference = this.mdicObjectCache[key];
                if (!reference.HasValue)
                {
                    this.mdicObjectCache.Remove(key);
                }
            }
        }

        public void Clear()
        {
            List<TKey> keys = new List<TKey>(this.mdicObjectCache.Keys);
            foreach (TKey key in keys)
            {
                LazyWeakReference<TValue> reference = this.mdicObjectCache[key];
                // Pinned entries survive Clear and stay cached until they are unpinned.
                if (!reference.IsKeepingAlive)
                {
                    this.mdicObjectCache.Remove(key);
                }
            }
        }
    }
}
