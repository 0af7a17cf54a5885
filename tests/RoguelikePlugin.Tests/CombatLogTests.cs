using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>The kill log (K) and the death log (L).</summary>
    public class CombatLogTests
    {
        [Fact]
        public void KListsAGunKillAndAKnifeKill_AndLListsADeathWithItsCause()
        {
            // The sniper's one shot kills a shark 6 m off; the knife (slot 2) takes five swings at one
            // close by. Then the player dies beside a third shark.
            string swing = "mouse left down\nframes 40\nmouse left up\nframes 20\n";
            List<string> screens = HostRun.Screens(HostRun.Script("scene game\nframes 5\n" + WeaponTests.BuyAmmo +
                "key X\nframes 5\nkey R\nwait 2\nspawn Shark 6\nlook 10 0\n" + WeaponTests.Click + "frames 3\n" +
                "key X\nframes 5\nspawn Shark 1.5\nlook 20 0\nkey 2\nframes 5\n" + string.Concat(Enumerable.Repeat(swing, 5)) +
                "key K\nframes 12\nscreen\nkey K\nframes 3\nspawn Shark 5\nhurt 1000\nframes 5\nkey L\nframes 12\nscreen\n",
                WeaponTests.Profile("Guns=awp_sniper\n")));
            string[] kills = WeaponTests.Texts(screens[0]);
            Assert.Contains("KILL LOG • 2 TOTAL KILL(S)", kills);
            Assert.Contains("Shark", kills);
            Assert.Contains("2x", kills);
            Assert.Contains("6.0 m away", kills);
            Assert.Contains("1.0 m away", kills);
            string[] deaths = WeaponTests.Texts(screens[1]);
            Assert.Contains("DEATH LOG • 1 TOTAL DEATH(S)", deaths);
            Assert.Contains("Shark", deaths);
            Assert.Contains("Slain in combat", deaths);
        }
    }
}
