/*
 * Exercises cirularqueue as a fixed-size byte ring across index wrap-around, non-consuming peeks
 * and the full state.
 */
using Xunit;

public class cirularqueueTests
{
    [Fact]
    public void KeepsOrderAcrossWrapAndPeekLeavesData()
    {
        // After five bytes go in and out, both ends sit at 5, so the next six bytes wrap past the
        // end of the eight-byte store.
        cirularqueue queue = new cirularqueue(8);
        byte[] five = new byte[5];
        queue.Add2Queue(new byte[] { 0, 0, 0, 0, 0 }, 0, 5);
        queue.GetQueueDate(five, 5);

        Assert.Equal(6, queue.Add2Queue(new byte[] { 9, 1, 2, 3, 4, 5, 6 }, 1, 6));
        byte[] peek = new byte[6];
        // The peek copies without consuming: the use count stays 6, and the later take returns the
        // same bytes.
        Assert.True(queue.PreGetQueueDate(peek, 6));
        Assert.Equal(6, queue.GetUseDateNum());
        byte[] got = new byte[6];
        Assert.True(queue.GetQueueDate(got, 6));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, peek);
        Assert.Equal(peek, got);
        Assert.True(queue.IsEmpty());
        Assert.False(queue.GetQueueDate(got, 1));
    }

    [Fact]
    public void FullQueueTakesNoMore()
    {
        cirularqueue queue = new cirularqueue(8);
        // An eight-byte queue reports only 7 free, so Add2Queue takes 7 of the 10 bytes and
        // returns that count.
        Assert.Equal(7, queue.GetFreeDateNum());

        Assert.Equal(7, queue.Add2Queue(new byte[10], 0, 10));
        Assert.True(queue.IsFull());
        Assert.Equal(7, queue.GetUseDateNum());
        // A take larger than what is stored returns false.
        Assert.False(queue.GetQueueDate(new byte[8], 8));
        Assert.Equal(0, queue.Add2Queue(new byte[] { 1 }, 0, 1));
    }
}
