using System;
using System.IO;
using SelsaRen.Common.Logging;
using Xunit;

namespace SelsaRen.Monitor.Tests.Logging
{
    public class LoggerTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string m_oldFolder = Logger.LogFolder;
        private readonly string m_oldName = Logger.LogFileName;
        private readonly int m_oldSize = Logger.MaxLogSize;
        private readonly LoggingLevel m_oldLevel = Logger.Level;

        public LoggerTests()
        {
            Directory.CreateDirectory(m_folder);
            Logger.LogFolder = m_folder;
            Logger.LogFileName = "test.log";
        }

        public void Dispose()
        {
            Logger.LogFolder = m_oldFolder;
            Logger.LogFileName = m_oldName;
            Logger.MaxLogSize = m_oldSize;
            Logger.Level = m_oldLevel;
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void Messages_below_the_level_are_not_written()
        {
            Logger.Level = LoggingLevel.Error;
            Logger.Info("routine {0}", 1);
            Logger.Error("broken {0}", 2);
            Logger.Exception(new InvalidOperationException("gone"));

            string text = File.ReadAllText(Path.Combine(m_folder, "test.log"));
            Assert.DoesNotContain("routine 1", text);
            Assert.Contains("broken 2", text);
            Assert.Contains("gone", text);
        }

        [Fact]
        public void A_full_log_is_rolled_over()
        {
            Logger.Level = LoggingLevel.Trace;
            Logger.MaxLogSize = 200;
            for (int i = 0; i < 10; i++)
            {
                Logger.Info("line {0} of the log that fills it", i);
            }

            Assert.True(new FileInfo(Path.Combine(m_folder, "test.log")).Length <= 200);
            Assert.Contains("line", File.ReadAllText(Path.Combine(m_folder, "test.log.1")));
        }
    }
}
