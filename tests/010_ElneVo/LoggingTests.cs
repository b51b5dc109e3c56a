/*
 * Runs the process-wide debug logger. It checks the dated daily file it writes, filtering by
 * level, configuration made after the logger was first read, and the aliases and ordering of
 * LogLevel. Because the logger is shared, its level and folder are restored after use, and the
 * late-configuration case runs in a separate AppDomain.
 */
using System;
using System.IO;
using ElneVo;
using Xunit;

namespace MiraTix.Tests.ElneVo
{
    public class LoggingTests
    {
        /// <summary>
        /// Waits 300 ms and returns true, so it can be chained with &amp;&amp; after a successful
        /// wait.
        /// </summary>
        private static bool SleepTrue()
        {
            System.Threading.Thread.Sleep(300);
            return true;
        }

        [Fact]
        public void WritesTheDaysFileFilteredByLevel()
        {
            using (var dir = new TempFolder())
            {
                var logger = DebugLogger.Logger;
                // The shared logger's level and folder are saved, to be restored in finally for
                // other tests.
                var (level, folder) = (logger.LogLevel, logger.LogDirectory);
                try
                {
                    logger.LogDirectory = dir.Path;
                    logger.LogLevel = LogLevel.Standard;
                    // The expected file is named for today's date as day-month-year with a .log
                    // extension.
                    string file = Path.Combine(dir.Path, DateTime.Now.ToString("dd-MM-yyyy") + ".log");
                    // Each message is written by its own thread: wait for one before the next.
                    // A writer closes the file just after its text shows: give it that moment.
                    // The file is read shared for writing, so a look at it never makes a writer fail.
                    Func<string> read = () => { using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) return reader.ReadToEnd(); };
                    // Waits for the text to appear in the file, then pauses before the next
                    // message.
                    Func<string, bool> logged = text => LoopbackServer.WaitFor(() => File.Exists(file) && read().Contains(text)) && SleepTrue();
                    logger.Append("prog", "kept error", LogLevel.Error);
                    Assert.True(logged("|Log From prog:kept error"));
                    logger.Append("prog", "dropped debug", LogLevel.Debug);
                    // Under Standard this user-debugging message is dropped; under DEBUG the same
                    // call is written.
                    global::TorvoVan.Log.Print("dropped user debugging");
                    logger.Append("prog", "kept minimal", LogLevel.Minimal);
                    Assert.True(logged("kept minimal"));
                    // Neither dropped message, the Debug append or the user-debugging print,
                    // reaches the file.
                    Assert.DoesNotContain("dropped", read());

                    logger.LogLevel = LogLevel.DEBUG;
                    global::TorvoVan.Log.Print("user debugging shown");
                    Assert.True(logged("user debugging shown"));
                }
                finally
                {
                    logger.LogLevel = level;
                    logger.LogDirectory = folder;
                }
            }
        }

        [Fact]
        public void ConfigurationMadeAfterTheLoggerWasReadIsKept()
        {
            using (var dir = new TempFolder())
            {
                // The logger is one per process: a domain of its own starts it unread.
                var domain = AppDomain.CreateDomain("logging", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    // The folder is passed into the new domain through its data, since the
                    // callback is static and takes no arguments.
                    domain.SetData("dir", dir.Path);
                    domain.DoCallBack(ReadThenConfigure);
                    // The single file in the folder is read shared, while the logger may still
                    // hold it open.
                    Func<string> read = () => { using (var reader = new StreamReader(new FileStream(Directory.GetFiles(dir.Path)[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) return reader.ReadToEnd(); };
                    Assert.True(LoopbackServer.WaitFor(() => Directory.GetFiles(dir.Path).Length == 1 && read().Contains("|Log From prog:configured late")));
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }
        }

        private static void ReadThenConfigure()
        {
            // A message is appended before any configuration, which makes the logger exist before
            // SetDebugLoggerInstance is called.
            DebugLogger.Logger.Append("too early", LogLevel.Error);
            DebugLogger.SetDebugLoggerInstance("prog", (string)AppDomain.CurrentDomain.GetData("dir"), LogLevel.Standard).Append("configured late", LogLevel.Error);
        }

        [Fact]
        public void NamesOfOneStepShareItsValueAndParseByName()
        {
            // OFF parses case-insensitively to the same value as Off and None; Debug and
            // UserDebugging share one value.
            Assert.Equal(LogLevel.Off, LogLevel.None);
            Assert.Equal(LogLevel.Off, (LogLevel)Enum.Parse(typeof(LogLevel), "OFF", true));
            Assert.Equal(LogLevel.Debug, LogLevel.UserDebugging);
            Assert.True(LogLevel.Error < LogLevel.Minimal && LogLevel.Minimal < LogLevel.Standard && LogLevel.Standard < LogLevel.Debug);
            // DeviceSync lies above Debug and below FULL.
            Assert.True(LogLevel.DeviceSync > LogLevel.Debug && LogLevel.DeviceSync < LogLevel.FULL);
            Assert.Equal(LogLevel.Standard, (LogLevel)Enum.Parse(typeof(LogLevel), "standard", true));
        }
    }
}
