/*
 * Drives the host through scripted runs to check that catches fill tier progress and bank perk
 * points, that F5 opens a draft of face-down cards, and how rerolls and picks behave. Each test
 * builds one command script, runs it with HostRun.Script and reads the captured screens back in
 * order with HostRun.Screens.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>Catches, tiers and the card draft: reveal, select and reroll.</summary>
    public class DraftTests
    {
        /// <summary>
        /// A click at a fixed spot that the assertions show spends a reroll, then ten frames for
        /// the draft to redraw.
        /// </summary>
        private const string Reroll = "click 1417 131\nframes 10\n";
        /// <summary>
        /// The first click on this card reveals it and a second selects it, which is why the tests
        /// click twice before a perk is taken.
        /// </summary>
        private const string FirstCard = "click 600 400\nframes 40\n";

        /// <summary>
        /// For example, Catches(2) gives "scene game\ncatch Cod\ncatch Cod\n"; ten catches fill
        /// tier 1.
        /// </summary>
        private static string Catches(int n) => "scene game\n" + string.Concat(Enumerable.Repeat("catch Cod\n", n));

        /// <summary>
        /// Each face-down card prints the reveal prompt on two lines, so six matching lines count
        /// as three cards; an odd count rounds down.
        /// </summary>
        private static int FaceDownCards(string screen) => screen.Split('\n').Count(l => l.EndsWith("  CLICK TO REVEAL")) / 2;

        [Fact]
        public void CatchesRaiseTheTier_F5Drafts_TheRerollRunsOut_AndTheSelectedPerkChangesAStat()
        {
            string output = HostRun.Script(Catches(10) + "stats\nkey F5\nframes 10\nscreen\n" +
                Reroll + "screen\n" + FirstCard + Reroll + "screen\n" + FirstCard + "stats\n");
            List<string> screens = HostRun.Screens(output);
            Assert.Contains("Tier 1 Progress: 10/10", output);
            Assert.Contains("TIER 2 DRAFT • 1 PERK POINT(S) BANKED", screens[0]);
            Assert.Contains("REROLL (1 LEFT)", screens[0]);
            Assert.Equal(3, FaceDownCards(screens[0]));
            Assert.Contains("REROLL USED (0 LEFT)", screens[1]);
            // The second reroll deals nothing: the revealed first card stays face up. With the fixed
            // random seed it is Copper Sinker, whose -10% jump force the stats then show.
            Assert.Equal(2, FaceDownCards(screens[2]));
            Assert.Contains("-10% Jump Force", screens[2]);
            Assert.Contains("Selected Perk: Copper Sinker (COMMON)", output);
            Assert.Contains("jump 6\n", output);
            // 6 × (1 − 0.10) = 5.4: the jump stat before and after the pick.
            Assert.Contains("jump 5.4\n", output);
        }

        [Fact]
        public void TheSecondTierNeedsTwelveFish_AndTheNextPointsDraftGetsItsRerollBack()
        {
            // 22 catches are 10 for tier 1 plus 12 for tier 2, so two points are banked and the
            // draft is for tier 3.
            List<string> screens = HostRun.Screens(HostRun.Script(Catches(22) + "key F5\nframes 10\n" + Reroll + "screen\n" +
                FirstCard + FirstCard + "screen\n"));
            Assert.Contains("TIER 3 DRAFT • 2 PERK POINT(S) BANKED", screens[0]);
            Assert.Contains("REROLL USED (0 LEFT)", screens[0]);
            Assert.Contains("TIER 3 DRAFT • 1 PERK POINT(S) BANKED", screens[1]);
            Assert.Contains("REROLL (1 LEFT)", screens[1]);
            Assert.Equal(3, FaceDownCards(screens[1]));
        }

        [Fact]
        public void ARestartWithChronosAnchorHeld_OpensTheDraftWithItsExtraReroll()
        {
            string screen = HostRun.Screens(HostRun.Script("scene game\nframes 5\nkey F5\nframes 10\nscreen\n",
                ("HOST_DATA_DIR", HostRun.DataDir(("Roguelike.Profile.Host_Game.txt", "TutorialDone=1\nTier=2\nPerkPoints=1\nPerks=Chronos Anchor\n")))))[0];
            Assert.Contains("REROLL (2 LEFT)", screen);
        }
    }
}
