using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>The perk cards' effects in play: vitals, kills, the air jump, gun and melee hits.</summary>
    public class CardEffectTests
    {
        private const string Shot = "mouse left down\nframes 1\nmouse left up\nwait 0.5\n";
        private const string Buffs = "key F6\nframes 30\nscreen\nkey F6\nframes 10\n";

        private static string Profile(string perks, string gun = "") =>
            "TutorialDone=1\nFirstWorldEventDone=1\nSecondWorldEventDone=1\nGuns=" + gun + "\nEquippedGun=" + gun + "\nPerks=" + perks + "\n";

        private static string Run(string script, string perks, string gun = "") =>
            HostRun.Script(script, ("HOST_DATA_DIR", HostRun.DataDir(("Roguelike.Profile.Host_Game.txt", Profile(perks, gun)))));

        private static string Repeat(string lines, int n) => string.Concat(Enumerable.Repeat(lines, n));

        /// <summary>A number from each line that a pattern's first group matches, in order.</summary>
        private static float[] Numbers(string output, string pattern) =>
            Regex.Matches(output, pattern).Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();

        private static int Counter(string screen, string name) => (int)Numbers(screen, Regex.Escape(name) + @": \+(\d+)").Single();

        // Tidal Regeneration, Midas Killstreak (a knife kill) and the Aegis of the Soulbound, then a second death.
        private static readonly Lazy<string> VitalsRun = new Lazy<string>(() => Run("scene game\nframes 30\nhurt 60\nwait 1\npos\nwait 1\npos\n" +
            "spawn Shark 1.5\nlook 14.6 0\nkey 2\nframes 5\n" + Repeat("mouse left down\nframes 40\nmouse left up\nframes 20\n", 5) + "pos\n" +
            "hurt 1000\nframes 2\npos\nwait 1\nhurt 1000\nframes 2\npos\nwait 6\nkey L\nframes 20\nscreen\nkey L\nframes 10\n" + Buffs,
            "Tidal Regeneration|Aegis of the Soulbound|Midas Killstreak"));

        [Fact]
        public void TidalRegenerationHealsTwoASecond_MidasPays85AKill_AndTheAegisUndoesADeathAtHalfHealth()
        {
            string output = VitalsRun.Value;
            float[] health = Numbers(output, @"> pos\n  at .* health (\d+)/175");
            float[] money = Numbers(output, @"> pos\n  at .* money (\d+)");
            Assert.Equal(2f, health[1] - health[0]);
            // The knife kill, the run's only one, pays.
            Assert.Equal(new[] { 0f, 0f, 85f }, money.Take(3));
            Assert.Contains("K: 1  •", HostRun.Screens(output)[0]);
            // The first death is undone where the player fell, at once, at half of 175: no respawn.
            Assert.Equal(87f, health[3]);
            Assert.Contains("Soulbound Aegis Revive HP: +87", HostRun.Screens(output)[1]);
        }

        [Fact]
        public void TheAegisRevivesOnlyTheFirstDeathOfARun_TheSecondIsADeath()
        {
            string output = VitalsRun.Value;
            Assert.Equal(0f, Numbers(output, @"> pos\n  at .* health (\d+)/175")[4]);
            Assert.Contains("DEATH LOG • 1 TOTAL DEATH(S)", HostRun.Screens(output)[0]);
            Assert.Contains("Aegis of the Soulbound (Revive Used)", HostRun.Screens(output)[1]);
        }

        [Fact]
        public void BloodlustPulse_StartsBelow40PercentHealthOnly_DoublesWalkSpeed_AndHealsBackTo41PercentAfter15Seconds()
        {
            string output = Run("scene game\nframes 30\nhurt 40\nframes 5\nstats\nwait 1\nhurt 15\nframes 5\nstats\nwait 15\nstats\n", "Bloodlust Pulse");
            string[] stats = output.Split("> stats\n").Skip(1).ToArray();
            // 50/90 is 56%: no frenzy yet. 35/90 is 39%: the frenzy. 41% of 90 rounds up to 37.
            Assert.Contains("health 50/90", stats[0]);
            Assert.Contains("walk 4.5  sprint 7.5", stats[0]);
            Assert.Contains("health 35/90", stats[1]);
            Assert.Contains("walk 9  sprint 15", stats[1]);
            Assert.Contains("health 37/90", stats[2]);
            Assert.Contains("walk 4.5  sprint 7.5", stats[2]);
        }

        // One jump; then Space once in the air; then Space twice in the air, the second near the top.
        private const string Jumps = "scene game\nframes 30\nkey Space\nframes 40\npos\nwait 3\n" +
            "key Space\nframes 20\nkey Space\nframes 50\npos\nwait 3\n" +
            "key Space\nframes 20\nkey Space\nframes 30\nkey Space\nframes 20\npos\n";

        private static readonly Lazy<float[]> SkyhopperHeights = new Lazy<float[]>(() => Numbers(Run(Jumps, "Skyhopper Fins"), @"  at [-\d.]+ ([-\d.]+) "));

        [Fact]
        public void SkyhopperFins_SpaceInTheAirJumpsAgain_HigherThanOneJumpGoes()
        {
            float[] y = SkyhopperHeights.Value;
            // One jump tops out near 3.5; the air jump carries on past 5.
            Assert.True(y[1] > y[0] + 1f, string.Join(" ", y));
        }

        [Fact]
        public void SkyhopperFins_GiveOneAirJumpUntilLanding_AndWithoutTheCardSpaceInTheAirDoesNothing()
        {
            float[] y = SkyhopperHeights.Value;
            // A third Space at the top of the air jump changes nothing; the landing before gave the air jump back.
            Assert.True(Math.Abs(y[2] - y[1]) < 0.3f, string.Join(" ", y));
            float[] plain = Numbers(Run(Jumps, ""), @"  at [-\d.]+ ([-\d.]+) ");
            Assert.True(plain[1] < plain[0], string.Join(" ", plain));
        }

        // A deagle with the gun cards: four sharks 16 m ahead shot four times, then a fifth time;
        // reloaded, then a boss 20 m ahead shot ten times. The remote client sees the effects.
        private static readonly Lazy<string> GunRun = new Lazy<string>(() => Run("scene game\nframes 30\nremote connect\nmoney 1000\n" +
            "key X\nframes 10\nkey F7\nframes 20\nclick 1271 625\nframes 10\nkey Escape\nframes 10\n" + Shot + "wait 1.1\n" +
            Repeat("spawn Shark 16\n", 4) + "look 3.9 0\n" + Repeat(Shot, 4) + Buffs + "remote recv\n" + Shot + Buffs +
            "key R\nwait 2\nboss Kraken 20\nlook -2.2 0\nscreen\n" + Repeat(Shot, 10) + "screen\n" + Buffs + "remote recv\n",
            "Cryo-Tipped Rounds|Tesla Arc Coil|Volatile Powder|Phantom Magazine|Horizon Scope|Leviathan Bane", "deagle"));

        [Fact]
        public void GunCards_FreezeChainExplodeAndAddDamage_AndThePhantomMagazineSavesRounds()
        {
            string output = GunRun.Value;
            List<string> screens = HostRun.Screens(output);
            string fx = string.Join("\n", output.Split("> remote recv\n").Skip(1));
            Assert.Contains("FxType=1 ", fx);
            // The Tesla counter counts the arcs past the struck creature, which go to other ones.
            Assert.True(Counter(screens[0], "Tesla Arc Coil Shock DMG") > 0);
            Assert.True(Numbers(fx, @"FxType=2 TargetObjectId=(\d+)").Distinct().Count() >= 2);
            // The fifth shot's blast strikes the three sharks still alive, 90 each.
            Assert.Equal(270, Counter(screens[1], "Volatile Powder Explosion DMG"));
            Assert.Contains("FxType=4 ", fx);
            string final = screens[4];
            Assert.True(Counter(final, "Leviathan Bane Boss DMG") > 0);
            Assert.Contains("FxType=5 ", fx);
            Assert.True(Counter(final, "Horizon Scope Longshot DMG") > 0);
            // Ten shots from a full magazine of ten leave rounds in it.
            Assert.Contains("  10 / 10", screens[2]);
            Assert.True(Numbers(screens[3], @"  (\d+) / 10\n").First() > 0);
        }

        [Fact]
        public void VolatilePowderWaitsForTheFifthShot_HorizonScopeForShotsFrom18m_LeviathanBaneForBosses()
        {
            List<string> screens = HostRun.Screens(GunRun.Value);
            Assert.Equal(0, Counter(screens[0], "Volatile Powder Explosion DMG"));
            Assert.Equal(0, Counter(screens[1], "Horizon Scope Longshot DMG"));
            Assert.Equal(0, Counter(screens[1], "Leviathan Bane Boss DMG"));
            // Shots 10 and 15 explode at the boss too.
            Assert.Equal(450, Counter(screens[4], "Volatile Powder Explosion DMG"));
        }

        [Fact]
        public void ThePhantomMagazinesBonusShotStrikesTheCreature_NotTheFirstShotsEffectPieces()
        {
            // A deagle, its mags bought, and a boss 10 m ahead shot twelve times.
            string output = Run("scene game\nframes 30\nmoney 1000\nkey X\nframes 10\nkey F7\nframes 20\nclick 1271 625\nframes 10\nkey Escape\nframes 10\n" +
                "key R\nwait 2\nboss Kraken 10\nlook 3 0\nwait 3.5\n" + Repeat(Shot, 12) + Buffs, "Phantom Magazine", "deagle");
            Assert.True(Counter(HostRun.Screens(output)[0], "Phantom Mag Bonus Shot DMG") > 0);
        }

        [Fact]
        public void MeleeHits_OfTheIconicSwordAndTheDragonScimitar_PullAVortex_HitBossesHarder_AndSendABloodOrb()
        {
            // A shark 2 m ahead, another 5 m ahead and a boss 3 m ahead; one swing.
            const string swing = "scene game\nframes 30\nremote connect\nkey X\nframes 20\nhurt 30\n" +
                "spawn Shark 2\nspawn Shark 5\nboss Kraken 3\nmouse left down\nframes 1\nmouse left up\nwait 2\npos\n" + Buffs + "remote recv\n";
            foreach (string weapon in new[] { "wooden_sword", "dragon_scimitar" })
            {
                string output = Run(swing, "Abyssal Vortex|Leviathan Bane|Sanguine Fang", weapon);
                string screen = HostRun.Screens(output)[0];
                // The shark 5 m ahead was not struck; the vortex on the first one crushes it.
                Assert.True(Counter(screen, "Abyssal Vortex Crush DMG") > 0, weapon);
                Assert.Contains("FxType=3 ", output);
                Assert.True(Counter(screen, "Leviathan Bane Boss DMG") > 0, weapon);
                Assert.Contains("FxType=5 ", output);
                // With the fixed random seed the swing sends an orb, which heals 10 on its return.
                Assert.Contains("health 51/85", output);
                Assert.Contains("health 61/85  ", output);
                Assert.Equal(10, Counter(screen, "Sanguine Fang Orb HP Healed"));
                Assert.Contains("FxType=7 ", output);
            }
        }

        [Fact]
        public void TheGamesKnife_SetsOffTheMeleeCards_AndSendsItsThunderstrikeShock()
        {
            // A shark 2 m ahead struck with another 5 m ahead; then, away from them, a boss 2.5 m ahead struck.
            string output = Run("scene game\nframes 30\nremote connect\nkey 2\nwait 1\nhurt 30\nspawn Shark 2\nspawn Shark 5\nlook 25 0\n" + Shot +
                "wait 0.5\ntp -10 1 24\nlook -25 0\nboss Kraken 2.5\nwait 3.2\n" + Shot + "wait 0.5\n" + Buffs + "remote recv\n",
                "Abyssal Vortex|Leviathan Bane|Sanguine Fang|Thunderstrike Core");
            string screen = HostRun.Screens(output)[0];
            Assert.True(Counter(screen, "Abyssal Vortex Crush DMG") > 0);
            Assert.Contains("FxType=3 ", output);
            Assert.True(Counter(screen, "Leviathan Bane Boss DMG") > 0);
            // With the fixed random seed the first hit sends an orb, which heals 10 on its return.
            Assert.True(Counter(screen, "Sanguine Fang Orb HP Healed") >= 10);
            Assert.Contains("FxType=7 ", output);
            Assert.True(Counter(screen, "Thunderstrike Shockwave DMG") > 0);
            Assert.Contains("FxType=6 ", output);
        }
    }
}
