using Xunit;

namespace CallingCardApp.Tests
{
    public class PhoneTests
    {
        [Fact]
        public void StartsOnTheCardsPageAndCallsAPhonebookNumberAtOnce()
        {
            string output = new PhoneSession().Run("show", "tap buttonPhonebook", "1");
            Assert.StartsWith("page: /CardsListPage.xaml\n", output);
            Assert.Contains("  0. Sample 1 ", output);
            Assert.Contains("  1. Sample 2 (To Edit before dialing) ", output);
            Assert.Contains("message: Trial mode expires in 7 days.\ncall: 1-800-123-4567,,,,,,+44 20 7946 0018 Alice Martin\n", output);
        }
    }
}
