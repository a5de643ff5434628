/*
 * Unit tests on the app's view models that run in the test process, not through the phone. They
 * check the order of find/replace rules, pattern substitution, the splitting of dialing steps and
 * a contact's picture decode.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CallingCardApp.Tests
{
    public class RuleTests
    {
        [Fact]
        public void FindReplaceRulesRunInOrderAndAPrefixRuleReplacesOnlyAtTheStart()
        {
            // Rules run in order on "020-1234". The prefix-only "0" rule gives "+4420-1234", "-"
            // to nothing gives "+44201234", and "+44" to "0044" gives "0044201234".
            CardItemViewModel card = new CardItemViewModel { DestFindRep = "0=+44?1&-=&+44=0044&" };
            Assert.Equal("0044201234", card.ApplyFindRepToNumber("020-1234"));

            card.DestFindRep = "9=1&&x&";
            Assert.Equal(2, card.DestFindRepTriples.Length);
            Assert.Equal(new[] { "", "", "0" }, card.DestFindRepTriples[1]);
            // Without the "?1" flag the rule replaces every "9", not only the first.
            Assert.Equal("1111", card.ApplyFindRepToNumber("9999"));
        }

        [Fact]
        public void PatternPutsAccessNumberPinAndNumberInPlace()
        {
            CardItemViewModel card = new CardItemViewModel { Pattern = "[a],[p]#,[n]w", AccessNumber = "123", Pin = "9" };
            Assert.Equal("123,9#,555w", card.ApplyPatternToNumber("555"));
        }

        [Fact]
        public void DialingStepsMergePausesAndDigitsAndReadBackAsThePattern()
        {
            DialingOrderViewModel steps = new DialingOrderViewModel();
            // Runs of commas and runs of digits each merge into one step. GetPattern joins the
            // steps back into the same string.
            steps.PopulateDialingOrderList("[a],,,[p]12w[n]");
            Assert.Equal(new[] { "[a]", ",,,", "[p]", "12", "w", "[n]" }, steps.DialingOrderList.Select(s => s.Name));
            Assert.Equal("[a],,,[p]12w[n]", steps.GetPattern());
        }

        [Fact]
        public void AContactPictureDecodesFromTheStartOnEveryRead()
        {
            ContactItemViewModel contact = new ContactItemViewModel { PicStream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "alice.jpg")) };
            // The 8x6 size matches the picture tag the phone transcripts print for this contact.
            Assert.Equal(8, contact.Picture.PixelWidth);
            Assert.Equal(6, contact.Picture.PixelHeight);
        }
    }
}
