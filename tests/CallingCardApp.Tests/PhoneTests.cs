/*
 * Drives the app end to end through PhoneSession. Each test starts a fresh session with its own
 * temporary store, may seed the cards and settings files first, then types a script of commands:
 * tap, select, type, show, back, ok, cancel, home and wait. The assertions run on the printed
 * transcript of pages, lists, messages, chooser prompts and "call:" lines. A number typed after a
 * phonebook tap picks that contact from the chooser. Tests that check what is saved reuse one
 * session, so a later Run starts on the store an earlier one left.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace CallingCardApp.Tests
{
    /// <summary>
    /// One test for each thing a user does with the app, each a typed session on the phone.
    /// </summary>
    public class PhoneTests
    {
        /// <summary>
        /// The call line expected for the first phonebook contact through Sample 1. The pattern
        /// "[a],,,[p],,,[n]" with an empty pin puts six commas between the access number and the
        /// destination, and the contact's name follows after a space.
        /// </summary>
        private const string ALICE = "1-800-123-4567,,,,,,+44 20 7946 0018 Alice Martin";
        /// <summary>
        /// A settings line in the key TAB type TAB value form that Seed writes. It turns on
        /// edit-before-dial, so a picked number waits in the box until CallButton is tapped.
        /// </summary>
        private const string EDIT_B4_DIAL = "S_EnableEditB4Dial\tBoolean\tTrue";
        /// <summary>
        /// Passed to Seed for no recents or favourites. Seed still pads the favourites to ten empty
        /// "|" slots.
        /// </summary>
        private static readonly string[] NONE = new string[0];

        [Fact]
        public void StartsOnTheCardsPageAndCallsAPhonebookNumberAtOnce()
        {
            // No Seed, so this checks the cards, favourites and trial state of a first start.
            string output = new PhoneSession().Run("show", "tap buttonPhonebook", "1");
            Assert.StartsWith("page: /CardsListPage.xaml\n", output);
            Assert.Contains("  0. Sample 1 ", output);
            Assert.Contains("  1. Sample 2 (To Edit before dialing) ", output);
            // Each of the ten empty favourite slots shows a 1x1 picture.
            Assert.Contains("FavesListBox:\n" + string.Concat(Enumerable.Range(0, 10).Select(i => "  " + i + ". <1x1>\n")) + "(edit favorites)", output);
            // With no first-use date in the settings, the trial message counts seven days and the
            // call still goes through.
            Assert.Contains("message: Trial mode expires in 7 days.\ncall: " + ALICE + "\n", output);
        }

        [Fact]
        public void FollowsThePhonesTheme()
        {
            Assert.Contains("<delete.dark.png>", new PhoneSession().Run("show"));
            // The array goes to the phone as command-line arguments. The theme picks which icon
            // file a delete button names.
            Assert.Contains("<delete.light.png>", new PhoneSession().Run(new[] { "--theme", "light" }, "show"));
        }

        [Fact]
        public void WithEditBeforeDialAPickedNumberWaitsInTheBoxAndAnEmptyNumberAsksForOne()
        {
            // Picking contact 2 only fills the box. CallButton then calls it with its name. A
            // typed number calls without a name. A `type` with no text empties the box, and
            // tapping a card with an empty box must not call.
            string output = new PhoneSession().Seed(NONE, NONE, "", EDIT_B4_DIAL).Run(
                "tap buttonPhonebook", "2", "show", "tap CallButton",
                "type phoneSelectedTextBlock 555 0100", "tap CallButton",
                "type phoneSelectedTextBlock", "tap CardsList 0 CardName");
            Assert.Contains("[phoneSelectedTextBlock: +1 212 555 0147]", output);
            Assert.Contains("call: 1-800-123-4567,,,,,,+1 212 555 0147 Bob Lee\n", output);
            Assert.Contains("call: 1-800-123-4567,,,,,,555 0100\n", output);
            // Splitting on "call:" gives one more piece than there are calls, so this counts
            // exactly two calls.
            Assert.Equal(2, output.Split("call:").Length - 1);
            Assert.EndsWith("message: Please choose a destination number to call\n", output);
        }

        [Fact]
        public void CallsThroughACardWithItsRulesAndKeepsThirtyInHistory()
        {
            // i.ToString("00") pads the index, so entry R5 gets "+1 555 0105" and the numbers run
            // from 0100 to 0129.
            string[] recents = Enumerable.Range(0, 30).Select(i => "R" + i + "|+1 555 01" + i.ToString("00")).ToArray();
            string output = new PhoneSession().Seed(recents, new[] { "Mum|+1 555 0200" }, "+1 555 0200", EDIT_B4_DIAL).Run(
                "select CardListPicker 1", "tap CallButton",
                "type phoneSelectedTextBlock +1 555 0105", "tap CardsList 0 CardName",
                "tap Settings", "select RecentsAndFavesPivot 1", "show");
            // Card 1 is Sample 2: pattern "[a][p][n]" with empty access number and pin, and the
            // rule "+=00?1" turns the leading "+" of "+1 555 0200" into "00".
            Assert.Contains("call: 001 555 0200\n", output);
            Assert.Contains("call: 1-800-123-4567,,,,,,+1 555 0105\n", output);
            string history = PhoneSession.After(output, "RecentsListBox:\n");
            // The call to R5's number moves R5 to the top under its old name, and the call to
            // Mum's number comes second. Only R5 shows the add-favourite icon, because Mum is
            // already a favourite.
            Assert.StartsWith("  0. R5 +1 555 0105 <addfave.dark.png>\n  1. Mum +1 555 0200\n  2. R0 ", history);
            // That leaves 2 + 29 entries with R5 moved rather than copied. The cap of thirty ends
            // the list at R28 and drops R29.
            Assert.Contains("  29. R28 ", history);
            Assert.DoesNotContain("R29", history);
        }

        [Fact]
        public void TheChosenCardIsKeptAcrossPagesAndRunsAndDirectDialCallsTheNumberAsItIs()
        {
            PhoneSession phone = new PhoneSession();
            // Picker index 2 is the entry after the two sample cards. It survives the trip to
            // Settings and back, and its call is the bare number plus name with no pattern.
            string output = phone.Run("select CardListPicker 2", "tap Settings", "back", "tap buttonPhonebook", "2");
            Assert.Contains("call: +1 212 555 0147 Bob Lee\n", output);
            // The second Run reads the saved store. The star marks the chosen card.
            Assert.Contains("* 2. <Direct Dial>", phone.Run("show"));
        }

        [Fact]
        public void CallsAFavouriteOrAHistoryEntryFromTheCardsPage()
        {
            string output = new PhoneSession().Seed(new[] { "Ann|+44 20 7946 0001" }, new[] { "Bo|+44 20 7946 0002" }, "").Run(
                "select FavesListBox 0", "select RecentsListBox 1");
            Assert.Contains("call: 1-800-123-4567,,,,,,+44 20 7946 0002 Bo\n", output);
            Assert.Contains("call: 1-800-123-4567,,,,,,+44 20 7946 0001 Ann\n", output);
        }

        [Fact]
        public void AddsACardWithItsAccessNumberPinAndRules()
        {
            string output = new PhoneSession().Run(
                "tap buttonAddCard", "show", "tap nameTextBox", "tap ChooserImage", "2",
                "type pinTextBox 77", "tap moreButton", "type findTextBox1 +", "type replaceTextBox1 00", "tap matchCheckBox1",
                "tap Save", "show", "select CardListPicker 2", "tap buttonPhonebook", "1");
            // A new card's default name numbers it after the two existing cards.
            Assert.Contains("New Card\nName\n[nameTextBox: Card #3]\n", output);
            Assert.Contains("  2. Card #3 ", PhoneSession.After(output, "page: /CardsListPage.xaml"));
            // The access number comes from contact 2 and the pin is 77. The checked "+" to "00"
            // rule rewrites the destination's leading "+".
            Assert.Contains("call: +1 212 555 0147,,,77,,,0044 20 7946 0018 Alice Martin\n", output);
        }

        [Fact]
        public void EditsACardFromEitherPageAndCancelOrBackDropsTheEdit()
        {
            // Cancel on the page opened from the cards list, and back on the page opened from
            // Settings, both discard the edit. Only the last edit, ended with Save, is kept.
            string output = new PhoneSession().Run(
                "tap CardsList 0 buttonEditCard", "show", "type nameTextBox X", "tap Cancel",
                "tap Settings", "select CardsListBox 1", "type nameTextBox Y", "back",
                "select CardsListBox 1", "type nameTextBox Renamed", "tap Save", "show");
            Assert.Contains("Edit Card\nName\n[nameTextBox: Sample 1]", output);
            string cards = PhoneSession.After(output, "CardsListBox:\n");
            // Index 1 is Sample 2, which the Settings list opened for the saved edit.
            Assert.StartsWith("  0. Sample 1\n  1. Renamed\n", cards);
        }

        [Fact]
        public void EditsTheDialingSequence()
        {
            string output = new PhoneSession().Run(
                "tap buttonAddCard", "type accessTextBox 123",
                "tap DialingOrderListBox 0 DeleteImage", "tap DialingOrderListBox 2 DeleteImage",
                "tap DialingOrderListBox 3 UpImage", "tap DialingOrderListBox 0 DownImage",
                "select DialingOrderListBox 3 PausePicker 0",
                "tap buttonDialingSequence", "type AnyNumberTextBox 99", "tap buttonAddAnyNumber",
                "tap buttonDialingSequence", "tap buttonAddWait",
                "tap buttonDialingSequence", "tap buttonAddPauseTwice", "show",
                "tap Save", "select CardListPicker 2", "tap buttonPhonebook", "1");
            // The step added by buttonAddPauseTwice shows as Pause {2} at position 6.
            Assert.Contains("  6. Step 6. Pause {2} ", output);
            // The dial string the edited steps produce, with the card's access number 123 and the
            // typed 99 after the destination.
            Assert.Contains("call: ,,,123+44 20 7946 0018,99w,, Alice Martin\n", output);
        }

        [Fact]
        public void DeletesACardAfterTheConfirmationAndTheChosenCardStaysChosen()
        {
            // Deleting Sample 1 while Sample 2 is chosen shifts the chosen card from index 1 to 0.
            // The next call therefore still goes through Sample 2's "+" to "00" rule.
            string output = new PhoneSession().Run(
                "select CardListPicker 1", "tap CardsList 0 DeleteImage", "cancel", "tap CardsList 0 DeleteImage", "ok",
                "tap buttonPhonebook", "1", "tap buttonAddCard", "tap Save", "select CardListPicker 1",
                "tap CardsList 0 buttonEditCard", "tap Delete", "ok", "show");
            Assert.Contains("message: Sample 1: Are you sure you want to delete this card?\n", output);
            Assert.Contains("call: 0044 20 7946 0018 Alice Martin\n", output);
            Assert.Contains("message: Sample 2 (To Edit before dialing): Are you sure you want to delete this card?\n", output);
            string cards = PhoneSession.After(output, "CardsList:\n");
            // Card #2 is the default name given while one card existed. It is the only card left
            // after Sample 2 is deleted from its edit page.
            Assert.StartsWith("  0. Card #2 ", cards);
            Assert.StartsWith("(add card)", cards.Split('\n')[1]);
            // The card added and chosen last stays chosen after the other card is deleted.
            Assert.Contains("CardListPicker:\n* 0. Card #2\n  1. <Direct Dial>\n", cards);
        }

        [Fact]
        public void AddsMovesAndDeletesFavouritesAndRefusesAnEleventh()
        {
            // Nine favourites leave one free slot of ten. Adding Ann fills it, so adding Bo must
            // be refused.
            string[] faves = Enumerable.Range(1, 9).Select(i => "F" + i + "|+1 555 010" + i).ToArray();
            string output = new PhoneSession().Seed(new[] { "Ann|+44 20 7946 0001", "Bo|+44 20 7946 0002" }, faves, "").Run(
                "tap Settings", "select RecentsAndFavesPivot 1", "tap RecentsListBox 0 AddFaveImage",
                "select RecentsAndFavesPivot 1", "tap RecentsListBox 1 AddFaveImage",
                "select RecentsAndFavesPivot 2", "tap Edit", "tap FavesListBox 9 buttonMoveUp", "tap FavesListBox 0 buttonDelete", "tap FavesListBox 0 ChooserImage", "3",
                "tap FavesListBox 1 buttonDelete", "tap Done",
                "tap Add Fave", "tap FavesListBox 9 ChooserImage", "2", "tap Done", "show");
            Assert.Contains("message: All Favorites slots have been filled. Please delete a favorite slot to add another.\n", output);
            string list = PhoneSession.After(output, "FavesListBox:\n");
            Assert.StartsWith("  0. <1x1> Carla Diaz +61 2 5550 1234 ", list);
            Assert.Contains("  1. <1x1> F3 ", list);
            Assert.Contains("  7. <1x1> Ann +44 20 7946 0001 ", list);
            // The asserts require that Ann reaches slot 8 when slot 9 moves up, and drops to 7
            // once the two slots cleared in edit mode close up. The third contact takes slot 0,
            // and slot 9 is left free for Add Fave to take contact 2.
            Assert.Contains("  8. <1x1> F9 +1 555 0109\n  9. <1x1> Bob Lee +1 212 555 0147\n", list);
        }

        [Fact]
        public void DeletesAHistoryEntryInEditModeAndClearsHistory()
        {
            string output = new PhoneSession().Seed(new[] { "Ann|+44 20 7946 0001", "Bo|+44 20 7946 0002", "Cy|+1 555 0100" }, NONE, "").Run(
                "tap Settings", "select RecentsAndFavesPivot 1", "tap Edit", "tap RecentsListBox 0 buttonDelete", "show",
                "tap Clear History", "show", "select RecentsAndFavesPivot 0", "back", "tap Settings");
            // Deleting entry 0 in edit mode removes Ann. The list entry also carries the country
            // found for the number.
            Assert.Contains("RecentsListBox:\n  0. Bo +44 20 7946 0002 United Kingdom ", output);
            Assert.Contains("  1. Cy +1 555 0100 (buttonDelete", output);
            Assert.DoesNotContain("Ann", output);
            // After Clear History, leaving Settings and coming back, the last list printed is
            // empty, so the app bar follows its header directly.
            Assert.StartsWith("appbar:", PhoneSession.After(output, "RecentsListBox:\n"));
        }

        [Fact]
        public void OptionsChangeTheCardsPageAndThePhonebookFlowAndOpenTheFaqAndTheReview()
        {
            string output = new PhoneSession().Run(
                "tap buttonPhonebook", "1", "tap Settings", "select RecentsAndFavesPivot 3",
                "tap EditB4DialToggle", "tap HistoryToggle", "tap FavesToggle", "tap buttonFAQ", "tap buttonLeaveFeedback",
                "back", "tap buttonPhonebook", "2", "show");
            Assert.Contains("browser: http://dialer-help.example/faq-1\nmarketplace: review\n", output);
            // The text after the last chooser covers only the second pick, made after the toggles.
            // So the absence of a call there shows that edit-before-dial is now on.
            string page = PhoneSession.After(output, "chooser:");
            Assert.DoesNotContain("call:", page);
            Assert.Contains("[phoneSelectedTextBlock: +1 212 555 0147]", page);
            Assert.DoesNotContain("FavesListBox", page);
            Assert.DoesNotContain("RecentsListBox", page);
        }

        [Fact]
        public void SavesCardsHistoryFavouritesAndTheNumberForTheNextStart()
        {
            PhoneSession phone = new PhoneSession();
            // The first run makes a history entry by calling contact 1, adds the card Kept and
            // makes that history entry a favourite. The second run must show all three from the
            // store.
            phone.Run("tap buttonPhonebook", "1", "tap buttonAddCard", "type nameTextBox Kept", "tap Save",
                "tap Settings", "select RecentsAndFavesPivot 1", "tap RecentsListBox 0 AddFaveImage");
            string output = phone.Run("show", "tap CardsList 0 CardName");
            Assert.Contains("  2. Kept ", output);
            Assert.Contains("FavesListBox:\n  0. <8x6> Alice Martin +44 20 7946 0018 ", output);
            Assert.Contains("RecentsListBox:\n  0. <8x6> Alice Martin +44 20 7946 0018 ", output);
            // Tapping a card calls the restored chosen number, which is dialed without a name.
            Assert.EndsWith("(Settings)\ncall: 1-800-123-4567,,,,,,+44 20 7946 0018\n", output);
            // The "home" step sends the app to the background, and the session kills the phone
            // instead of closing the app. So the cards file must already hold the new card.
            Assert.True(new PhoneSession().StoresWhileRunning("Left|", "tap buttonAddCard", "type nameTextBox Left", "tap Save", "home"));
        }

        [Fact]
        public void ShowsTheLocalTimeAtTheDestination()
        {
            // The wait comes first. The area-code table behind the country line loads in the
            // background, as the spin-wait in TimeZoneTests shows.
            string output = new PhoneSession().Seed(NONE, NONE, "", EDIT_B4_DIAL).Run(
                "wait 500", "type phoneSelectedTextBlock +44 20 7946 0000", "show", "tap CallButton", "type phoneSelectedTextBlock +1 212 555 0100", "show",
                "type phoneSelectedTextBlock 020 7946 0000", "show", "tap Settings", "select RecentsAndFavesPivot 1", "show");
            // Piece 1 follows the first show (+44), piece 2 the second (+1 212) and piece 3 the
            // third (no leading "+").
            string[] shown = output.Split("[phoneSelectedTextBlock: ");
            Assert.Contains("]\nUnited Kingdom (", shown[1]);
            // A code shared by two countries lists both, each with a "start to end" time range.
            Assert.Matches(@"\]\nUnited States \(.+ to .+\) Canada \(.+ to .+\)\n", shown[2]);
            // A number without "+" gets no country line. The Call label follows the box at once.
            Assert.StartsWith("020 7946 0000]\n(Call)\n", shown[3]);
            // The number called without a name enters history as Unnamed, with its country.
            Assert.Contains("  0. <Unnamed> +44 20 7946 0000 United Kingdom (", output);
        }

        [Fact]
        public void AFavouriteOrHistoryEntryGetsItsContactsPictureOnEveryPage()
        {
            // Both seeded entries use contact 1's number. They show that contact's 8x6 picture
            // whatever their own names are, and an empty name shows as Unnamed.
            string output = new PhoneSession().Seed(new[] { "|+44 20 7946 0018" }, new[] { "Al|+44 20 7946 0018" }, "").Run(
                "show", "tap Settings", "select RecentsAndFavesPivot 2", "show");
            Assert.Contains("FavesListBox:\n  0. <8x6> Al ", output);
            Assert.Contains("RecentsListBox:\n  0. <8x6> <Unnamed> ", output);
            Assert.Contains("FavesListBox:\n  0. <8x6> Al ", PhoneSession.After(output, "page: /Settings.xaml"));
        }

        [Fact]
        public void TheTrialRemindsOnceOnDaySixAndRefusesCallsAfterDaySeven()
        {
            string day6 = new PhoneSession().Seed(NONE, NONE, "", _FirstUse(-6)).Run(
                "tap buttonPhonebook", "1", "ok", "tap buttonPhonebook", "1");
            // On day six the reminder counts one day. OK opens the marketplace detail page before
            // the chooser.
            Assert.Contains("message: Reminder: Trial is about to expire in 1 days. Launch marketplace to buy?\nmarketplace: detail\nchooser:", day6);
            // Only one call results from the two phonebook picks.
            Assert.Equal(1, day6.Split("call:").Length - 1);
            string day8 = new PhoneSession().Seed(NONE, NONE, "", _FirstUse(-8)).Run(
                "tap buttonPhonebook", "1", "cancel", "tap buttonPhonebook", "1", "ok");
            // On day eight each phonebook tap shows the expired message. Cancel and OK both stop
            // the call, and only OK opens the marketplace.
            Assert.Equal(2, day8.Split("message: Trial Expired: Launch marketplace to buy?\n").Length - 1);
            Assert.DoesNotContain("call:", day8);
            Assert.EndsWith("marketplace: detail\n", day8);
        }

        [Fact]
        public void LoadSettingsKeepsTheCardsBeforeADamagedLineAndReadsAShortFile()
        {
            // "Bad|[n]" has fewer fields than a card line needs. Loading keeps Good, which comes
            // before it, and stops there, so After is dropped too.
            string damaged = new PhoneSession().WriteCardsFile(
                "$Recents$\n0\n$Faves$\n0\n$NumberChosen$\n\n$Cards$\nheader\nGood|[n]|||x=y&|\nBad|[n]\nAfter|[n]||||\n").Run("show");
            Assert.Contains("CardsList:\n  0. Good ", damaged);
            Assert.DoesNotContain("After", damaged);
            // The history count says two but only one line follows. Two blank history entries load
            // and no cards are read.
            string shortFile = new PhoneSession().WriteCardsFile("$Recents$\n2\nAnn\n").Run("show");
            Assert.Contains("CardsList:\n(add card)", shortFile);
            Assert.Contains("RecentsListBox:\n  0. <1x1>\n  1. <1x1>\n", shortFile);
        }

        private static string _FirstUse(int days)
        {
            // A negative count puts the first use that many days before today. The date is written
            // in the invariant culture so the app can read it back.
            return "FirstUseDate\tString\t" + DateTime.Today.AddDays(days).ToString(CultureInfo.InvariantCulture);
        }
    }
}
