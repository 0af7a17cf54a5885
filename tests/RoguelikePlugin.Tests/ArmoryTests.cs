using System.Collections.Generic;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>The armory (F7): gun tokens, the roll, tiers, and the guns a death impounds.</summary>
    public class ArmoryTests
    {
        [Fact]
        public void ATokenRollsAGun_ASecondRaisesItsTier_ADeathImpoundsIt_And200BuysItBack()
        {
            // Two tokens at $2,500 and the $200 rebuy. With the fixed random seed the roll gives
            // the Alien Ray Gun, the third row; its tier button sits right of the equip button.
            string output = HostRun.Script("scene game\nframes 5\nmoney 5300\nkey F7\nframes 12\n" +
                "click 959 625\nframes 3\nclick 647 625\nwait 2\nclick 959 625\nframes 3\nclick 640 312\nframes 3\nclick 1275 565\nframes 3\nscreen\n" +
                "key F7\nframes 3\nhurt 1000\nwait 6\nkey F7\nframes 12\nclick 640 312\nframes 3\nscreen\nclick 975 565\nframes 3\nscreen\npos\n");
            List<string> screens = HostRun.Screens(output);
            Assert.Contains("Alien Ray Gun", screens[0]);
            Assert.Contains("UNLOCKED • T2/4", screens[0]);
            Assert.Contains("T3: LASER SIGHT (1 TKN)", screens[0]);
            Assert.Contains("TOKENS: 0", screens[0]);
            Assert.Contains("IMPOUNDED • $200", screens[1]);
            Assert.Contains("RE-UNLOCK ($200)", screens[1]);
            Assert.Contains("EQUIPPED • T2/4", screens[2]);
            Assert.Contains("money 100\n", output.Split("> pos\n")[1]);
        }

        [Fact]
        public void TheAegisOfTheSoulboundKeepsTheGunsThroughADeath()
        {
            // The Aegis's one revive takes the first death; the second is a real one.
            var screens = HostRun.Screens(HostRun.Script("scene game\nframes 5\nhurt 1000\nwait 1\nhurt 1000\nwait 6\nkey F7\nframes 12\nscreen\n" +
                "key F7\nframes 12\nkey L\nframes 12\nscreen\n", WeaponTests.Profile("Guns=deagle\nPerks=Aegis of the Soulbound\n")));
            Assert.Contains("UNLOCKED • T1/4", screens[0]);
            Assert.DoesNotContain("IMPOUNDED", screens[0]);
            Assert.Contains("DEATH LOG • 1 TOTAL DEATH(S)", screens[1]);
        }
    }
}
