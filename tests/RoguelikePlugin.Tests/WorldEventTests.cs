using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The world events, each reached the way a player meets it: a new profile's first event is
    /// the bloom at 3:00; a profile past its first event has the meteor shower next; one past both
    /// draws an event at 10:00, and the seed decides which.
    /// </summary>
    public class WorldEventTests
    {
        private static readonly string[] PastBothFirstEvents = { "TutorialDone=1", "FirstWorldEventDone=1", "SecondWorldEventDone=1" };
        private const string Swing = "mouse left down\nframes 1\nmouse left up\nframes 1\n";

        [Fact]
        public void TheBloomCountsDripCatchesReeledFromItsGlow_AndEndsAtTheThird()
        {
            // The bloom forms in open water ahead of the player, about 45 m up the z axis.
            var run = WorldRun.Start("scene game\nframes 5\nwait 182\nscreen\ntp 0 -4 40\nframes 5\n" +
                "catch Cod\nwait 2\nscreen\ncatch Cod\nwait 2\ncatch Cod\nwait 1\nscreen\n");
            Assert.Contains("BLOOM 01:5", run.Screens[0]);
            Assert.Contains("(0/3 DRIP)", run.Screens[0]);
            Assert.Contains("(1/3 DRIP)", run.Screens[1]);
            Assert.Contains("BIOLUMINESCENT BLOOM COMPLETE! (3/3", run.Screens[2]);
            Assert.Contains("NEXT EVENT", run.Screens[2]);
        }

        [Fact]
        public void AFishReeledFarFromTheBloomIsNoDripCatch()
        {
            // Reeled on the island, 21 m from the bloom's centre.
            var run = WorldRun.Start("scene game\nframes 5\nwait 182\ncatch Cod\nwait 2\nscreen\n");
            Assert.Contains("(0/3 DRIP)", run.Screens[0]);
            Assert.DoesNotContain("DRIP FISH", run.Screens[0]);
        }

        [Fact]
        public void MeteorLootAtTheCrashSiteIsTakenWithE()
        {
            var run = WorldRun.Start("scene game\nframes 5\nwait 601\nscreen\nwait 24\n" +
                "tp 1.07 1 14.5\nlook 44 180\nframes 2\nscreen\nkey E\nframes 2\nscreen\n",
                new[] { "TutorialDone=1", "FirstWorldEventDone=1", "SecondWorldEventDone=0" });
            Assert.Contains("METEOR SHOWER! IMPACT IN", run.Screens[0]);
            Assert.Contains("Void Glass ($150)  •  [E] Pick Up", run.Screens[1]);
            Assert.Contains("Void Glass ($150)  •  [F] Inspect  •  [Q] Throw", run.Screens[2]);
            Assert.DoesNotContain("[E] Pick Up", run.Screens[2]);
        }

        [Fact]
        public void TheStormsFloodIsSurvivedOnHighGround()
        {
            var run = WorldRun.Start("scene game\nframes 5\nwait 601\nscreen\nwait 10\nscreen\nwait 30\nscreen\npos\n", PastBothFirstEvents, 6);
            Assert.Contains("FLOOD IN 10s", run.Screens[0]);
            Assert.Contains("THE FLOOD HAS ARRIVED!", run.Screens[1]);
            Assert.Contains("SAFE 30s", run.Screens[1]);
            Assert.Contains("STORMY NIGHT CLEARED!", run.Screens[2]);
            Assert.Contains("health 100/100", run.Output.Split("> pos\n")[1]);
        }

        [Fact]
        public void DamageDuringTheFloodRestartsTheStormsThirtySeconds()
        {
            var run = WorldRun.Start("scene game\nframes 5\nwait 601\nwait 20\nscreen\nhurt 5\nframes 2\nscreen\n", PastBothFirstEvents, 6);
            Assert.Contains("SAFE 20s", run.Screens[0]);
            Assert.Contains("SAFE 30s", run.Screens[1]);
        }

        [Fact]
        public void AFrenzySpawnsFishThatChargeThePlayerOnTheShore()
        {
            var run = WorldRun.Start("scene game\nframes 5\nwait 601\nscreen\ntp 0 1 29.5\nwait 8\npos\n", PastBothFirstEvents, 2);
            Assert.Contains("FISH FRENZY 02:29 (30 LEFT)", run.Screens[0]);
            // Only frenzied fish bite for 8; the game's own bite is 10.
            int health = int.Parse(Regex.Match(run.Output.Split("> pos\n")[1], @"health (\d+)/100").Groups[1].Value);
            Assert.True(health < 100 && (100 - health) % 8 == 0, "health " + health);
        }

        [Fact]
        public void ShootingTheSwarmsRainbowGullEndsTheSwarm()
        {
            // A deagle with bullets bought at the ammo station; at 10:00 the rainbow gull circles
            // at (-13.4, 8.4, 18.5) on the frame the shot is fired, seen from the player's eyes.
            var run = WorldRun.Start("scene game\nframes 5\nkey X\nmoney 250\ntp -3.5 1 22\nlook 36 -90\nframes 3\nkey E\nframes 3\nkey R\nwait 2\n" +
                "tp 0 1 24\nlook -36 90\nwait 600\nscreen\nframes 1\nlook -21.77 -112.16\nmouse left down\nframes 1\nmouse left up\nframes 2\nscreen\n",
                PastBothFirstEvents.Append("Guns=deagle").ToArray(), 5);
            Assert.Contains("SEAGULL SWARM 02:5", run.Screens[0]);
            Assert.Contains("RAINBOW SEAGULL SHOT! DRIP FISH DROPPED! Event Complete!", run.Screens[1]);
            Assert.Contains("NEXT EVENT", run.Screens[1]);
        }

        [Fact]
        public void APirateCrewKilledAboardDiesAndDropsItsChest()
        {
            // At 10:00 the ship circles 58 m out with its crew on deck: the knife kills a raider
            // (33 hp) with a swing; the driver at the stern (83 hp) takes three.
            var run = WorldRun.Start("scene game\nframes 5\nkey 2\nwait 601\nscreen\ntp 58.0 -3.6 3.4\n" +
                "look 0 180\n" + Swing + "look 0 180\n" + Swing + "look 0 180\n" + Swing + Swing + "frames 5\nscreen\n",
                PastBothFirstEvents, 3);
            Assert.Contains("PIRATE PARTY! (5/5 LEFT", run.Screens[0]);
            Assert.Contains("PIRATE SHIP OBLITERATED! Pirate Party Cleared — +1 Gun Token!", run.Screens[1]);
            Assert.Equal("5", run.Saved("Kills"));
            Assert.Equal("1", run.Saved("GunTokens"));
            Assert.StartsWith("C:99:", run.Saved("WorldItems"));
        }
    }
}
