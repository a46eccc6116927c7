/*
 * Checks that a message sent through TvpMessageCenter.Instance reaches the matching subscriber,
 * and stops reaching it after Unsubscribe with the same two names.
 */
using Xunit;

namespace zenvaRex.Tests
{
    public class TvpMessageCenterTests
    {
        [Fact]
        public void SentMessageReachesSubscriberUntilUnsubscribed()
        {
            string sReceived = null;
            TvpMessageCenter.Instance.Subscribe("Test", "TestMessage", (x) => { sReceived = x; });
            TvpMessageCenter.Instance.Send("TestMessage", "Done");
            Assert.Equal("Done", sReceived);

            TvpMessageCenter.Instance.Unsubscribe("Test", "TestMessage");
            TvpMessageCenter.Instance.Send("TestMessage", "Again");
            // The value stays "Done", which shows the removed handler did not run for "Again".
            Assert.Equal("Done", sReceived);
        }
    }
}
