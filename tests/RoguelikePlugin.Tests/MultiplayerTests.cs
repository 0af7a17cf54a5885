using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// A second client on the host: the plug-in's five broadcasts between it and the host.
    /// </summary>
    public class MultiplayerTests
    {
        [Fact]
        public void EachOfTheFiveBroadcastsReachesTheOtherPeer()
        {
            var run = WorldRun.Start("scene game\nframes 5\nremote connect Bob\nwait 1\n" +
                "remote send PlayerStats PlayerName=Bob Kills=7 Deaths=2\nremote send Gear GearId=awp_sniper\nkey K\nframes 5\nscreen\nkey K\n" +
                "remote send WorldEvent EventType=26\nremote send LobbyReward RewardType=1 RewardKey=bob_island\n" +
                "remote send Fx FxType=2 PosX=0 PosY=2 PosZ=26 EndX=0 EndY=2 EndZ=30\nframes 5\npos\nscreen\nwait 4\nremote recv\n");
            string received = run.Output.Split("> remote recv\n")[1];

            // The remote's stats in the host's kill log; its world event 26 takes the host into
            // the Kraken's arena; its lobby reward gives the host a gun token.
            Assert.Contains("K: 7  •  D: 2", run.Screens[0]);
            Assert.Contains("  at 8493.00 ", run.Output.Split("> pos\n")[1]);
            Assert.Contains("LOBBY BOSS DEFEATED! +1 GUN TOKEN!", run.Screens[1]);
            // The host passes each of them on to the clients, and sends its own stats and gear.
            Assert.Contains("received PlayerStats PlayerObjectId=7 PlayerName=Bob Kills=7 Deaths=2", received);
            Assert.Contains("received Gear PlayerObjectId=7 GearId=awp_sniper", received);
            Assert.Contains("received WorldEvent EventType=26 ", received);
            Assert.Contains("received LobbyReward RewardType=1 RewardKey=bob_island", received);
            Assert.Contains("received Fx SenderObjectId=7 FxType=2 ", received);
            Assert.Contains("received PlayerStats PlayerObjectId=6 PlayerName=Player ", received);
            Assert.Contains("received Gear PlayerObjectId=6 ", received);
        }

        [Fact]
        public void TheNestsLobbyRewardPaysItsMoneyOnce_AndOnlyOnceForItsKey()
        {
            const string Reward = "remote send LobbyReward RewardType=1 RewardKey=leviathan_test_1\nframes 3\n";
            var run = WorldRun.Start("scene game\nframes 5\nremote connect\nwait 1\nmoney 100\n" + Reward + "screen\n" + Reward + "pos\n");
            Assert.Contains("LEVIATHAN'S NEST CLEARED (LOBBY)! +1 Gun Token, +1 Card Pack & +$500!", run.Screens[0]);
            Assert.Contains("[ui] $600\n", run.Screens[0]);
            Assert.DoesNotContain("Cash:", run.Screens[0]);
            Assert.Contains("money 600", run.Output.Split("> pos\n")[1]);
        }

        [Fact]
        public void AWorldEventNamingTheHostsOwnPlayerAsSenderIsIgnored()
        {
            var run = WorldRun.Start("scene game\nframes 5\nremote connect Bob\nwait 1\nremote send WorldEvent EventType=26 SenderObjectId=6\nframes 5\npos\nwait 2\nremote recv\n");
            Assert.Contains("received PlayerStats PlayerObjectId=6 PlayerName=Player ", run.Output);
            Assert.Contains("  at 0.00 1.00 24.00 ", run.Output.Split("> pos\n")[1]);
        }
    }
}
