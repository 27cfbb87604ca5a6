using System;
using System.Collections.Generic;
using System.Linq;

namespace EgBM
{
    /// <summary>
    /// Ring of the newest frames, at most loMaxRingBuffSize. Frames dropped from the ring are not
    /// disposed, because peeked frames may still wait in a save buffer.
    /// </summary>
    public class RINGbuf
    {
        public Queue<Object> queue = new Queue<Object>();
        public long loMaxRingBuffSize { get; set; }

        public void fnPokeMemBuff(Object pokedata)
        {
            lock (queue)
            {
                queue.Enqueue(pokedata);
                while (queue.Count > loMaxRingBuffSize)
                {
                    queue.Dequeue();
                }
            }
        }

        public bool fnExists_MemBuffItem(int inItemNum)
        {
            return queue.Count >= inItemNum;
        }

        /// <summary>
        /// The newest inItemNum items, oldest first, left in the ring.
        /// </summary>
        public Object[] fnPeekMemBuff(int inItemNum)
        {
            lock (queue)
            {
                return queue.Skip(queue.Count - inItemNum).ToArray();
            }
        }

        public void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }
    }
}
