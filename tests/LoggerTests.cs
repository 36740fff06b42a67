/*
 * Checks that the logger always writes its header line, drops messages below its current level and
 * puts an exception's type and message on its own line after the entry it belongs to.
 */
using System;
using System.IO;
using Telrevex.Util.Log;
using Xunit;

namespace Tvsu.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void TelrevexLoggerWritesTheMessagesOfItsLevelAndAbove()
        {
            string file = TestEnvironment.NewInstallationDir() + "tvsu_log.txt";
            TelrevexLogger logger = new TelrevexLogger(file);
            // At Warning, the Info call below must leave no line in the file, which is why exactly
            // four lines are expected.
            logger.CurrentLevel = Level.Warning;

            logger.LogHead("Evritra System Update build: 2026");
            logger.Log(Level.Info, "not written");
            logger.Log(Level.Warning, "written");
            logger.Log(Level.Severe, "failed", new IOException("disk full"));
            // Dispose runs before the file is read, and the test relies on that to find every
            // entry in the file.
            logger.Dispose();

            string[] lines = File.ReadAllLines(file);
            Assert.Equal("Evritra System Update build: 2026", lines[0]);
            // Only the end of each entry is compared, so the text before the level is not checked;
            // the entry carries the calling class and method.
            Assert.EndsWith(" Warning LoggerTests.TelrevexLoggerWritesTheMessagesOfItsLevelAndAbove: written", lines[1]);
            Assert.EndsWith(" Severe LoggerTests.TelrevexLoggerWritesTheMessagesOfItsLevelAndAbove: failed", lines[2]);
            Assert.Equal("System.IO.IOException: disk full", lines[3]);
            Assert.Equal(4, lines.Length);
        }
    }
}
