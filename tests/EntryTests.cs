using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Automation.Tests
{
    /// <summary>
    /// Runs the built program as start.sh does: under mono, with the stand-in portal, the ICA
    /// client stand-in, Xvfb and chromedriver on port 9515 that start.sh provides.
    /// </summary>
    public class EntryTests
    {
        static string Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono",
                "\"" + Path.Combine(TestSupport.RepoRoot, "002_Automation", "bin", "Debug", "net48", "Automation.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        static string[] RunArgs(string logFolder, string resourceName)
        {
            string driverFolder = TestSupport.NewFolder();
            File.WriteAllText(Path.Combine(driverFolder, "ChromeDriver.exe"), "");
            return new[] { "-LogFilePath", logFolder, "-LogFileName", "run.log", "-SiteURL", TestSupport.PortalUrl("index.html"),
                "-DriverPath", driverFolder, "-UserName", "tester", "-Password", TestSupport.Protect("T3st#Secret"),
                "-Domain", "lab", "-ResourceName", resourceName, "-TabName", "APPS", "-TimeToWaitForApp", "4",
                "-TimeToWaitForLogoff", "3", "-TimeToWaitForPage", "15", "-TimeToWaitForOthers", "3" };
        }

        [Fact]
        public void WithoutALogPathItSaysSoAndEnds()
        {
            Assert.Contains("Arguments Missing Error: Could not find valid log file Name or Path", Run("-LogFileName", "run.log"));
        }

        [Fact]
        public void AWholeRunLogsOnLaunchesLogsTheSessionOffAndLogsOff()
        {
            string logFolder = TestSupport.NewFolder();
            GoogleUpdateBlocker.RemoveUpdatePolicy();

            Run(RunArgs(logFolder, "Calculator"));

            string log = TestSupport.ReadLog(Path.Combine(logFolder, "run.log"));
            string icaFile = Path.Combine(System.Environment.GetEnvironmentVariable("USERPROFILE"), "downloads", "Calculator.ica");
            string address = File.ReadAllLines(icaFile).Single(l => l.StartsWith("Address=")).Substring(8);
            Assert.Contains("[SUCCESS] STOREFRONT DETECTED", log);
            Assert.Contains("[SUCCESS] Successfully found Resources page", log);
            Assert.Contains("[INFO] Try # RESOURCE SUCCESS", log);
            Assert.Contains("[SUCCESS] The AppServer is " + address, log);
            Assert.Contains("[INFO] Number of sessions found after logoff sent 0", log);
            Assert.Contains("[INFO] Sending Logoff Command", log);
            Assert.Contains("[INFO] Script end date ", log);
            Assert.True(GoogleUpdateBlocker.IsPolicySet());
        }

        [Fact]
        public void AnEmptyRequiredValueStopsBeforeTheBrowserOpens()
        {
            string logFolder = TestSupport.NewFolder();

            Run(RunArgs(logFolder, ""));

            string log = TestSupport.ReadLog(Path.Combine(logFolder, "run.log"));
            Assert.Contains("[ERROR] Arguments Missing - values can not be Null or Empty.", log);
            Assert.DoesNotContain("Creating chrome object", log);
        }
    }
}
