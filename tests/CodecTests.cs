using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CodecTests
{
    [Fact]
    public void GluedFramesDecodeToBothMessages()
    {
        byte[] a = { 1, 2, 3 }, b = { 0, 255, 10, 13 };
        CNetRes[] res = Codec.DecodeToArr(Codec.Encode(a).Concat(Codec.Encode(b)).ToArray());

        Assert.Equal(2, res.Length);
        Assert.All(res, r => Assert.Equal((int)ENetError.Ok, r.code));
        Assert.Equal(a, res[0].buff);
        Assert.Equal(b, res[1].buff);
    }

    [Fact]
    public void BadBuffersGiveBufferLenError()
    {
        Assert.Equal((int)ENetError.BufferLenError, Codec.DecodeToArr(new byte[] { 5 }).Single().code);
        Assert.Equal((int)ENetError.BufferLenError, Codec.DecodeToArr(new byte[] { 5, 0, 1, 2 }).Single().code);
        Assert.Null(Codec.Encode(new byte[0]));
    }
}
