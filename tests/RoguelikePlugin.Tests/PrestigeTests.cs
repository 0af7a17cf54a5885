using System.Collections.Generic;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>The buffs overlay (F6) and the prestige ceremony it opens at tier 10.</summary>
    public class PrestigeTests
    {
        private const string Profile = "Roguelike.Profile.Host_Game.txt";

        [Fact]
        public void F6ListsTheBuffs_AndPrestigeAtTierTenKeepsTheChosenCardAsAHeirloomAndResetsTheRun()
        {
            string data = HostRun.DataDir((Profile, "Tier=10\nTotalFish=150\nPerks=Swift Stride|Titan's Spool\nTutorialDone=1\n"));
            // Open the ceremony, choose Swift Stride over the rarer card it preselects, ascend and let
            // it play its 3.6 s.
            List<string> screens = HostRun.Screens(HostRun.Script("scene game\nframes 5\nkey F6\nframes 30\nscreen\n" +
                "click 543 130\nframes 30\nclick 620 330\nframes 5\nclick 1320 605\nwait 2.5\nscreen\nwait 1.5\nscreen\n", ("HOST_DATA_DIR", data)));
            Assert.Contains("ACTIVE DECK & MODIFIERS • 2 CARD(S)", screens[0]);
            Assert.Contains("• +6% Move Speed / • +6% Sprint Speed / • +30% Reel Speed", screens[0]);
            Assert.Contains("* 2x PERMANENT HEIRLOOM ENSHRINED! *", screens[1]);
            Assert.Contains("ACTIVE DECK & MODIFIERS • 1 CARD(S)• * PRESTIGE 1", screens[2]);
            Assert.Contains("Card Tier 1/10 for Prestige • Total Fish Caught: 0 • Permanent Heirlooms: 1", screens[2]);
            Assert.Contains("* 2x HEIRLOOM • COMMON", screens[2]);
            Assert.DoesNotContain("Titan's Spool", screens[2]);
            // The heirloom's effects count twice; the prestige awards four picks.
            Assert.Contains("• +36% Move Speed / • +36% Sprint Speed", screens[2]);
            Assert.Contains("DRAFT [F5] (4)", screens[2]);
        }

        [Fact]
        public void BelowTierTen_ThePrestigeButtonOpensNoCeremony()
        {
            string data = HostRun.DataDir((Profile, "Tier=9\nPerks=Astral Overdrive\nTutorialDone=1\n"));
            string screen = HostRun.Screens(HostRun.Script("scene game\nframes 5\nkey F6\nframes 30\nclick 543 130\nframes 30\nscreen\n",
                ("HOST_DATA_DIR", data)))[0];
            Assert.Contains("PRESTIGE (TIER 9/10)", screen);
            // The card's "+15% Gun & Melee Damage" raises both.
            Assert.Contains("• +15% Melee Force / • +15% Gun Damage", screen);
            Assert.DoesNotContain("PRESTIGE SANCTUM", screen);
        }
    }
}
