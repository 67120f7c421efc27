/*
 * On the title, the review and other-games buttons each print an [url] line with the expected
 * store address once the start message is dismissed.
 */
using Xunit;

namespace Tests
{
    public class LinkTests : GameTest
    {
        [Fact]
        public void ReviewAndOtherGamesButtonsOpenTheirAddresses()
        {
            Launch();
            var review = Run("press GameStartOK", "press ReviewButton", "press Review");
            Assert.Contains("[url] https://play.google.com/store/apps/details?id=jp.co.obmebex.encampmenthero", review);
            var others = Run("press OtherGameButton");
            Assert.Contains("[url] https://play.google.com/store/apps/developer?id=ObmeBex", others);
        }
    }
}
