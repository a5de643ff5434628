/*
 * Checks the country rows and local-time text behind the destination line: how a start offset and
 * an end offset become a time range, and how a dialed number matches the longest calling code.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CallingCardApp.Tests
{
    public class TimeZoneTests
    {
        [Fact]
        public void AnOffsetsSignCoversItsMinutesAndAnEndOffsetMakesARange()
        {
            IDDCodeInfo row = new IDDCodeInfo { CountryName = "X", StartGMTBase = "-05:30", EndGMTBase = "+01:00" };
            DateTime now;
            string text;
            // Repeats until the clock's minute holds across the call, so the expected times match
            // the minute the method read.
            do
            {
                now = DateTime.UtcNow;
                text = row.GetTimeFriendlyText();
            }
            while (DateTime.UtcNow.Minute != now.Minute);
            // "-05:30" is −330 minutes. The minus sign applies to the minutes as well as the
            // hours.
            string start = Regex.Escape(now.AddMinutes(-330).ToString("t"));
            string end = Regex.Escape(now.AddHours(1).ToString("t"));
            Assert.Matches("^\\((\\w+ )?" + start + " to (\\w+ )?" + end + "\\)$", text);
        }

        [Fact]
        public void TheLongestCodeWinsWhateverTheFormattingAndASharedCodeGivesEveryRow()
        {
            AreaCodeTimeZones table = new AreaCodeTimeZones();
            table.Initialize();
            // Initialize fills the table in the background, so the test polls IsInitialized for up
            // to five seconds.
            Assert.True(SpinWait.SpinUntil(table.IsInitialized, 5000));
            // Spaces, brackets and dots are ignored, and the longer code 1876 wins over 1.
            Assert.Equal(new[] { "Jamaica" }, table.GetIDDCodeInfoAtAreaCode("+1 (876) 555.0100").Select(r => r.CountryName));
            Assert.Equal(new[] { "United States", "Canada" }, table.GetIDDCodeInfoAtAreaCode("+1 212 555 0100").Select(r => r.CountryName));
            Assert.Equal(new[] { "Russia", "Kazakhstan" }, table.GetIDDCodeInfoAtAreaCode("+7 495 000 0000").Select(r => r.CountryName));
            // An unknown code gives no rows.
            Assert.Empty(table.GetIDDCodeInfoAtAreaCode("+0 555"));
        }
    }
}
