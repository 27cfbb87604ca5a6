/*
 * Checks LogSave through its single instance: a level outside the Init mask returns 2 and writes
 * nothing, accepted lines end with the level, a four-digit hex code and the text, and a third line
 * past the two-record limit starts a second file.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace EgBM.Tests
{
    public class LogSaveTests
    {
        [Fact]
        public void LogOutput_WritesFilteredLinesAndRollsOverAtTheRecordLimit()
        {
            string folder = TestEnv.NewFolder();
            LogSave log = LogSave.GetInstance();
            log.Init("Test", folder, LogSave.CRT | LogSave.ERR, 2);

            Assert.Equal(2, log.LogOutput(LogSave.INF, LogSave.INFO, "filtered"));
            Assert.Empty(Directory.GetFiles(folder));

            Assert.Equal(0, log.LogOutput(LogSave.ERR, LogSave.TryCatch_Err, "first"));
            Assert.Equal(0, log.LogOutput(LogSave.CRT, 0x12u, "second"));
            string[] lines = File.ReadAllLines(Directory.GetFiles(folder).Single());
            Assert.Matches("^.+,ERR,0x5000,first$", lines[0]);
            Assert.Matches("^.+,CRT,0x0012,second$", lines[1]);

            Assert.Equal(0, log.LogOutput(LogSave.ERR, 0, "third"));
            Assert.Equal(2, Directory.GetFiles(folder).Length);
        }
    }
}
