using System.IO;
using Xunit;

namespace RoguelikePlugin.Tests
{
    /// <summary>
    /// The plug-in's own self-test, run from the README's start command:
    /// the host loads the plug-in through the chainloader and plays a script against it.
    /// </summary>
    public class HostScriptTests
    {
        [Fact]
        public void PatchTestFile_RunsTheSelfTestAndWritesItsFourPassLines()
        {
            string file = Path.GetTempFileName();
            HostRun.Script("scene game\nwait 9\n", ("PATCH_TEST_FILE", file));
            Assert.Equal(new[] { "pass mod-loaded", "pass card-draft-opened", "pass card-selected-buff-applied", "pass three-fish-reopen-draft" },
                File.ReadAllLines(file));
        }
    }
}
