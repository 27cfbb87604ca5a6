/*
 * Tests the two buffers: FIFObuf must take a batch only when it fits whole and must pop in push
 * order, and RINGbuf must keep only the newest items and peek without removing them.
 */
using Xunit;

namespace EgBM.Tests
{
    public class BufferTests
    {
        [Fact]
        public void FIFObuf_RefusesABatchThatDoesNotFitWholeAndPopsInOrder()
        {
            var buff = new FIFObuf { loMaxSnapBuffSize = 2 };
            byte[] a = { 1 }, b = { 2 }, c = { 3 };

            // Three items against a limit of two means the batch is refused and none of it is
            // stored.
            Assert.False(buff.fnPushMemBuff(new object[] { a, b, c }));
            Assert.False(buff.fnExists_MemBuffItem());

            Assert.True(buff.fnPushMemBuff(new object[] { a, b }));
            Assert.False(buff.fnPushMemBuff(new object[] { c }));
            Assert.Same(a, buff.fnPopMemBuff_ByteArray());
            Assert.Same(b, buff.fnPopMemBuff_ByteArray());
            Assert.False(buff.fnExists_MemBuffItem());
        }

        [Fact]
        public void RINGbuf_KeepsTheNewestAndPeeksWithoutRemoving()
        {
            var ring = new RINGbuf { loMaxRingBuffSize = 3 };
            for (int i = 1; i <= 5; i++)
            {
                ring.fnPokeMemBuff(i);
            }

            Assert.Equal(new object[] { 3, 4, 5 }, ring.queue.ToArray());
            Assert.True(ring.fnExists_MemBuffItem(3));
            Assert.False(ring.fnExists_MemBuffItem(4));
            // Pushing 1 to 5 into a ring of 3 leaves 3, 4 and 5, so the newest two are 4 and 5.
            Assert.Equal(new object[] { 4, 5 }, ring.fnPeekMemBuff(2));
            Assert.Equal(new object[] { 3, 4, 5 }, ring.fnPeekMemBuff(3));
            Assert.Equal(3, ring.queue.Count);
        }
    }
}
