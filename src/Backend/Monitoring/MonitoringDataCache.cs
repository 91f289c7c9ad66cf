/*
 * Bounded history holding at most bufferSize items, split into items already returned by Data
 * (cached) and items added since then (buffer); once full, each Add drops the oldest item.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Monitoring
{
    public class MonitoringDataCache<T>
    {
        private readonly int bufferSize;
        private readonly Queue<T> buffer;
        private readonly List<T> cached;
        
        public MonitoringDataCache(int bufferSize = 1000)
        {
            if (bufferSize < 1)
            {
                throw new ArgumentException("Must have buffer size > 0", nameof(bufferSize));
            }
            
            this.buffer = new Queue<T>(bufferSize);
            this.cached = new List<T>(bufferSize);
            this.bufferSize = bufferSize;
        }
        
        public void Add(T value)
        {
            // Cached items are always older than buffered ones, so eviction takes from cached
            // first. Example with size 3: after adding a, b and c and calling Data, cached is [a,
            // b, c]; adding d removes a, and Data then returns [b, c, d].
            if (cached.Count + buffer.Count == bufferSize)
            {
                if (cached.Count > 0)
                {
                    cached.RemoveAt(0);
                }
                else
                {
                    buffer.Dequeue();
                }
            }
            
            buffer.Enqueue(value);
        }
        
        public T[] Data()
        {
            cached.AddRange(buffer);
            buffer.Clear();
            return cached.ToArray();
        }
        
        /// <summary>
        /// Items not yet returned are kept, so the next Data call holds only the newer ones.
        /// </summary>
        public void ClearCache()
        {
            cached.Clear();
        }
        
        public void ClearAll()
        {
            cached.Clear();
            buffer.Clear();
        }
    }
}
