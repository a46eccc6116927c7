using Xunit;

namespace zenvaRex.Tests
{
    public class InstrumentImageCacheTests
    {
        [Fact]
        public void LastImageAddedUnderAnIdWinsAndUnknownIdGivesNull()
        {
            var theCache = new InstrumentImageCache();
            theCache.AddImageToCache(1, new byte[] { 1 });
            theCache.AddImageToCache(1, new byte[] { 2 });
            Assert.Equal(new byte[] { 2 }, theCache.FindImage(1));
            Assert.Null(theCache.FindImage(7));
        }
    }
}
