using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The Master Sword's pedestal on the island, the Kraken's arena it opens, and the island
    /// bosses the boss manager starts.
    /// </summary>
    public class BossAndArenaTests
    {
        private const string Swing = WeaponTests.Click;

        [Fact]
        public void ThePedestalRefusesTooLittleMoney_AndDrawsTheMasterSwordWithEnough()
        {
            var run = WorldRun.Start("scene game\nframes 5\ntp 0.7 1 3\nmoney 50000\nkey E\nframes 3\nscreen\nmoney 50000\nkey E\nframes 3\nscreen\n",
                new[] { "TutorialDone=1" });
            Assert.Contains("Need $100,000 to pull the Master Sword!", run.Screens[0]);
            Assert.Contains("[ui] $50000", run.Screens[0]);
            Assert.Contains("MASTER SWORD DRAWN!", run.Screens[1]);
            Assert.Contains("[ui] $0", run.Screens[1]);
            Assert.Equal("master_sword", run.Saved("Guns"));
        }

        [Fact]
        public void TheMasterSwordSeversAKrakenTentacleInTheArena()
        {
            // The sword's owner challenges the Kraken at the pedestal ($5,000), and a lobby peer's
            // call takes the arena's players in once more, which raises the tentacles anew. The
            // first tentacle rises 3.8 m ahead of the spot the player is put on; two swings do not
            // sever it, four do.
            var run = WorldRun.Start("scene game\nframes 5\ntp 0.7 1 3\nmoney 5000\nkey E\nwait 3.5\nscreen\n" +
                "remote connect Bob\nwait 1\nremote send WorldEvent EventType=26\nframes 5\ntp 8484 322.7 3139.2\nlook 0 0\nwait 1\n" +
                Swing + "wait 0.6\n" + Swing + "wait 0.6\nscreen\n" + Swing + "wait 0.6\n" + Swing + "wait 0.6\nscreen\n",
                new[] { "TutorialDone=1", "Guns=master_sword" });
            Assert.Contains("THE KRAKEN AWAKENS!", run.Screens[0]);
            Assert.Contains("(0/3 SEVERED)", run.Screens[0]);
            Assert.Contains("(0/3 SEVERED)", run.Screens[1]);
            Assert.Contains("(1/3 SEVERED)", run.Screens[2]);
        }

        [Fact]
        public void ATentacleIsImmuneToAnyWeaponButTheMasterSword()
        {
            // In the arena the mouse wheel turns the hotbar from the sword to the keyblade.
            var run = WorldRun.Start("scene game\nframes 5\ntp 0.7 1 3\nmoney 5000\nkey E\nwait 3.5\ntp 8484 322.7 3139.2\nlook 0 0\n" +
                "scroll -1\nwait 1\n" + Swing + "wait 0.6\nscreen\n",
                new[] { "TutorialDone=1", "Guns=master_sword,keyblade" });
            Assert.Contains("KEYBLADE", run.Screens[0]);
            Assert.Contains("TENTACLE IMMUNE! Only the Master Sword can damage Tentacles!", run.Screens[0]);
            Assert.Contains("(0/3 SEVERED)", run.Screens[0]);
        }

        [Fact]
        public void ABossStartedByTheBossManagerDies_AndGivesOneGunTokenPerIsland()
        {
            const string KillBoss = "boss Giant 2.5\nwait 3.2\n" + Swing + "wait 0.6\n" + Swing + "wait 2.6\n" + Swing + "wait 0.6\n" + Swing + "wait 1\nscreen\n";
            var run = WorldRun.Start("scene game\nframes 5\nkey 2\n" + KillBoss + "tp 6 1 24\n" + KillBoss + "key K\nframes 12\nscreen\n");
            Assert.Contains("ISLAND BOSS DEFEATED! +1 GUN TOKEN!", run.Screens[0]);
            Assert.DoesNotContain("ISLAND BOSS DEFEATED!", run.Screens[1]);
            Assert.Contains("KILL LOG • 2 TOTAL KILL(S)", run.Screens[2]);
            Assert.Equal("1", run.Saved("GunTokens"));
        }

        [Fact]
        public void WithTwinTitansUnlockedABossFightSpawnsATwin_AndEachKillGivesAGunToken()
        {
            // The twin, a copy of the loaded boss asset, stands 7.5 m to the boss's right.
            const string Kill = Swing + "wait 0.6\n" + Swing + "wait 2.6\n" + Swing + "wait 0.6\n" + Swing + "wait 1\nscreen\n";
            var run = WorldRun.Start("scene game\nframes 5\nremote connect\nwait 1\nremote send LobbyReward RewardType=2 RewardKey=twin_titans\n" +
                "frames 5\nkey 2\nboss Giant 2.5\nframes 5\nscreen\nwait 3.2\n" + Kill + "tp 7.5 1 29\nlook 0 180\n" + Kill);
            Assert.Contains("TWIN TITANS! A SECOND BOSS HAS SPAWNED!", run.Screens[0]);
            Assert.Contains("BOSS II (TWIN TITAN) • 100 / 100 HP", run.Screens[0]);
            Assert.Contains("ISLAND BOSS DEFEATED! +1 GUN TOKEN!", run.Screens[1]);
            Assert.Contains("TWIN BOSS DEFEATED! +1 GUN TOKEN!", run.Screens[2]);
            Assert.Equal("2", run.Saved("GunTokens"));
        }
    }
}
