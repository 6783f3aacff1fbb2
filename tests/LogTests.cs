/*
 * Checks the text Log writes. Each line holds a bracketed timestamp with two-digit day and month
 * fields, a four-digit year and time to milliseconds, then the level tag and message. The format
 * must hold under a German culture without changing the caller's culture. A path inside a missing
 * folder must neither throw nor create the file.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;
using zenroTia.Common.Utilities;

namespace Automation.Tests
{
    public class LogTests
    {
        [Fact]
        public void EachLineHasTheTimeStampAndItsLevelTag()
        {
            string path = TestSupport.NewLog();

            Log.Info("first");
            Log.Success("second");
            Log.Warning("third");
            Log.Error("fourth");

            string[] lines = File.ReadAllLines(path);
            // Exactly four lines: one per call, with no header or blank lines.
            Assert.Equal(4, lines.Length);
            Assert.Matches(@"^\[\d{2}/\d{2}/\d{4} \d{2}:\d{2}:\d{2}\.\d{3}\]: \[INFO\] first$", lines[0]);
            Assert.EndsWith("]: [SUCCESS] second", lines[1]);
            Assert.EndsWith("]: [WARNING] third", lines[2]);
            Assert.EndsWith("]: [ERROR] fourth", lines[3]);
        }

        [Fact]
        public void TheTimeStampIsEnglishAndTheCallersCultureStays()
        {
            string path = TestSupport.NewLog();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the date separator is '.', so the '/' in the pattern only matches if Log
            // formats with a fixed culture rather than the thread's.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Log.Info("first");

                // Log must leave the thread culture as the caller set it.
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Matches(@"^\[\d{2}/\d{2}/\d{4} \d{2}:\d{2}:\d{2}\.\d{3}\]: \[INFO\] first$", File.ReadAllLines(path)[0]);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AnUnwritablePathDoesNotThrow()
        {
            // The "missing" folder is never created, so the write cannot succeed.
            string path = Path.Combine(TestSupport.NewFolder(), "missing", "test.log");
            Log.LogFile = path;

            // The test passes only if Error swallows the failed write.
            Log.Error("lost");

            Assert.False(File.Exists(path));
        }
    }
}
