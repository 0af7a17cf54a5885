using System.Linq;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>The telemetry heartbeat, sent to the mod site stand-in when its config enables it.</summary>
    public class TelemetryTests
    {
        [Theory]
        [InlineData("true", true)]
        [InlineData("false", false)]
        public void TheHeartbeatReachesTheModSite_OnlyWhenEnabled(string enabled, bool sent)
        {
            string data = HostRun.DataDir(("Reelbound.Telemetry.cfg", "Enabled=" + enabled + "\r\nClientId=0123456789abcdef\r\n"));
            // The heartbeat goes out on a thread of its own: forty seconds of game time give it about two seconds of real time.
            string output = HostRun.Script("scene menu\n" + string.Concat(Enumerable.Repeat("wait 1\n", 40)), ("HOST_DATA_DIR", data));
            string[] heartbeats = output.Split('\n').Where(l => l.StartsWith("[ModSite] heartbeat")).ToArray();
            Assert.Equal(sent ? new[] { "[ModSite] heartbeat {\"id\":\"0123456789abcdef\",\"version\":\"0.9.52\"}" } : new string[0], heartbeats);
        }
    }
}
