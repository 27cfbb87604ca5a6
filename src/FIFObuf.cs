/*
 * Holds a bounded first-in-first-out queue of untyped items. Pushes are accepted only as whole
 * batches that fit under loMaxSnapBuffSize, and each pop casts the head item to the type the
 * caller asks for. Each typed pop keeps the last item it took, so popping an empty queue hands
 * that item back again; before the first pop this is an empty array, Mat or ImageData. Callers
 * must pop with the same type that was pushed, because a failed cast is caught and the previously
 * kept item is returned instead.
 */
using System;
using System.Collections.Generic;

using OpenCvSharp; //バッファで使ってるプロパティMat


namespace EgBM
{
    public class FIFObuf
    {
        private Queue<Object> queue = new Queue<Object>();

        /// <summary>
        /// Last value handed out by each typed pop. It is returned again when the queue is empty or
        /// the pop throws.
        /// </summary>
        private byte[] popbyte = new byte[0];
        private Mat popmat = new Mat();
        private ImageData imagedata = new ImageData();
        public long loMaxSnapBuffSize { get; set; }

        //Mem保存に関するもの
        public bool fnPushMemBuff(Object[] pushdata)
        {
            try
            {
                // All or nothing: a batch that does not fit is refused whole, so a partial batch
                // is never queued. The free-space check runs under the same lock.
                lock (queue)
                {
                    if (fnGetFreeSize_MemBuff() >= pushdata.Length)
                    {
                        for (int i = 0; i < pushdata.Length; i++)
                        {
                            queue.Enqueue(pushdata[i]);
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
        public byte[] fnPopMemBuff_ByteArray()
        {
            try
            {
                if (fnExists_MemBuffItem())
                {
                    lock (queue)
                    {
                        popbyte = (byte[])(queue.Dequeue());
                    }
                }
                return popbyte;
            }
            catch
            {
                return popbyte;
            }
        }
        public Mat fnPopMemBuff_Mat()
        {
            try
            {
                if (fnExists_MemBuffItem())
                {
                    lock (queue)
                    {
                        popmat = (Mat)(queue.Dequeue());
                    }
                }
                // The Mat is returned as a clone, so the caller gets its own image data while
                // popmat stays here for the next empty-queue return.
                return popmat.Clone();
            }
            catch
            {
                return popmat.Clone();
            }
        }
        public ImageData fnPopMemBuff_ImageData()
        {
            try
            {
                if (fnExists_MemBuffItem())
                {
                    lock (queue)
                    {
                        imagedata = (ImageData)(queue.Dequeue());
                    }
                }
                return imagedata.Clone();
            }
            catch
            {
                return imagedata.Clone();
            }
        }
        /// <summary>
        /// Can go negative if the limit is lowered below the current count. For example, a limit of
        /// 300 with 298 queued gives 2, so a batch of 3 is refused.
        /// </summary>
        public long fnGetFreeSize_MemBuff()                          //バッファの残りの数
        {
            return loMaxSnapBuffSize - queue.Count;
        }

        public bool fnExists_MemBuffItem()
        {
            if (queue.Count >= 1)
            {
                return true;
            }
            else
            {
                return false;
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
