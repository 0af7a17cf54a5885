/*
 * Sends single key presses to the host as script input and checks the resulting screens: F9 to F11
 * leave a player's run unchanged, Escape closes the deck that F5 opened, and P toggles a time
 * freeze.
 */
using System.Collections.Generic;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>HUD keys that act as their buttons, and the developer keys that stay shut.</summary>
    public class HudKeyTests
    {
        [Fact]
        public void F9F10AndF11DoNothingForAPlayersAccount()
        {
            string screen = HostRun.Screens(HostRun.Script("scene game\ncatch Cod\ncatch Cod\ncatch Cod\n" +
                "key F9\nframes 2\nkey F10\nframes 2\nkey F11\nframes 12\nscreen\n"))[0];
            // No tier unlocked (F9), no run reset (F10), no sandbox menu (F11).
            Assert.Contains("3/10 FISH", screen);
            Assert.DoesNotContain("DEBUG", screen);
        }

        [Fact]
        public void EscapeClosesTheOpenDeck()
        {
            List<string> screens = HostRun.Screens(HostRun.Script("scene game\nframes 3\nkey F5\nframes 12\nscreen\nkey Escape\nframes 12\nscreen\n"));
            Assert.Contains("ROGUELIKE DECK • TIER 1", screens[0]);
            // After Escape the deck heading is gone entirely, not only its tier line.
            Assert.DoesNotContain("ROGUELIKE DECK", screens[1]);
        }

        [Fact]
        public void PFreezesTime_AndPressedAgainResumesIt()
        {
            List<string> screens = HostRun.Screens(HostRun.Script("scene game\nframes 3\nkey P\nframes 2\nscreen\nkey P\nframes 2\nscreen\nwait 4\nscreen\n"));
            Assert.Contains("TIME FROZEN — PRESS [P] TO RESUME", screens[0]);
            Assert.Contains("TIME RESUMED!", screens[1]);
            Assert.DoesNotContain("TIME FROZEN", screens[1]);
            // The resume notice is temporary, and after wait 4 it no longer shows.
            Assert.DoesNotContain("TIME RESUMED!", screens[2]);
        }
    }
}
