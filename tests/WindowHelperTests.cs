/*
 * Checks WindowHelper's helpers: DPAPI decryption, the registry checks on the Citrix ICA client's
 * CCM key and its two values, deleting .ica files from a downloads folder, launch time arithmetic,
 * and trimming the domain and port from a published server address. The registry test saves the
 * CCM values that exist, works on the key directly, and puts them back in a finally block. The
 * checks return "" when all is well, and otherwise a text that ends in "~" plus the full key path.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Automation.Tests
{
    public class WindowHelperTests
    {
        [Fact]
        public void DecryptGivesThePlainTextAndDecryptPasswordNullForOtherText()
        {
            // A non-ASCII password round-trips, so Decrypt reads the bytes as UTF-8, the same way
            // Protect writes them.
            Assert.Equal("Pässw0rd!", WindowHelper.Decrypt(TestSupport.Protect("Pässw0rd!")));
            // DecryptPassword gives null rather than throwing, both for base64 that does not
            // unprotect and for text that is not base64 at all.
            Assert.Null(WindowHelper.DecryptPassword("bm12NPZke5UdG0ZrJX=="));
            Assert.Null(WindowHelper.DecryptPassword("not base64"));
        }

        [Fact]
        public void CcmChecksTellAnAbsentKeyAWrongValueAndAMissingValue()
        {
            // The 32-bit view of the client's key under HKEY_LOCAL_MACHINE.
            const string clientPath = @"SOFTWARE\Wow6432Node\Citrix\ICA Client";
            // The expected results carry the path with the full hive name.
            const string ccmPath = @"HKEY_LOCAL_MACHINE\" + clientPath + @"\CCM";
            using (RegistryKey client = Registry.LocalMachine.CreateSubKey(clientPath))
            {
                // The install of the ICA client stand-in is put back as it was.
                object liveMonitoring = null, simulationApi = null;
                using (RegistryKey ccm = client.OpenSubKey("CCM"))
                {
                    // With no CCM key both saved values stay null, and the finally block then
                    // leaves the key deleted.
                    if (ccm != null)
                    {
                        liveMonitoring = ccm.GetValue("AllowLiveMonitoring");
                        simulationApi = ccm.GetValue("AllowSimulationAPI");
                    }
                }
                try
                {
                    // The false argument stops DeleteSubKeyTree from throwing when CCM is already
                    // absent.
                    client.DeleteSubKeyTree("CCM", false);
                    // A missing key is reported by returning its full path.
                    Assert.Equal(ccmPath, WindowHelper.CheckForCcmSubKey());

                    using (RegistryKey ccm = client.CreateSubKey("CCM"))
                    {
                        ccm.SetValue("AllowLiveMonitoring", 1, RegistryValueKind.DWord);
                        ccm.SetValue("AllowSimulationAPI", 0, RegistryValueKind.DWord);
                    }
                    Assert.Equal("", WindowHelper.CheckForCcmSubKey());
                    Assert.Equal("", WindowHelper.CheckForKeyAllowLiveMonitoring());
                    // With AllowLiveMonitoring 1 the check gives "", while AllowSimulationAPI 0
                    // gives "Value Invalid~" plus the path.
                    Assert.Equal("Value Invalid~" + ccmPath, WindowHelper.CheckForKeyAllowSimulationAPI());

                    using (RegistryKey ccm = client.OpenSubKey("CCM", true))
                    {
                        ccm.DeleteValue("AllowLiveMonitoring");
                    }
                    // A deleted value gives a result that ends with the path but lacks the "Value
                    // Invalid" start, so a missing value can be told from a wrong one.
                    string missing = WindowHelper.CheckForKeyAllowLiveMonitoring();
                    Assert.False(missing.StartsWith("Value Invalid"));
                    Assert.EndsWith("~" + ccmPath, missing);
                }
                finally
                {
                    client.DeleteSubKeyTree("CCM", false);
                    // Values are put back only if both existed before.
                    if (liveMonitoring != null && simulationApi != null)
                    {
                        using (RegistryKey ccm = client.CreateSubKey("CCM"))
                        {
                            // Written back as DWord whatever kind they had.
                            ccm.SetValue("AllowLiveMonitoring", liveMonitoring, RegistryValueKind.DWord);
                            ccm.SetValue("AllowSimulationAPI", simulationApi, RegistryValueKind.DWord);
                        }
                    }
                }
            }
        }

        [Fact]
        public void DeleteAllIcaFilesLeavesOtherFilesAndAcceptsAMissingFolder()
        {
            string downloads = TestSupport.NewFolder();
            File.WriteAllText(Path.Combine(downloads, "Notepad.ica"), "[Notepad]");
            File.WriteAllText(Path.Combine(downloads, "notes.txt"), "keep");

            // Only the .ica file is removed and notes.txt stays, as the exact file list shows.
            Assert.True(WindowHelper.DeleteAllIcaFilesFromDownloadsFolder(downloads));
            Assert.Equal(new[] { Path.Combine(downloads, "notes.txt") }, Directory.GetFiles(downloads));
            // A folder that does not exist still gives true.
            Assert.True(WindowHelper.DeleteAllIcaFilesFromDownloadsFolder(Path.Combine(downloads, "missing")));
        }

        [Fact]
        public void LaunchTimeLeavesOutTheDisclaimerWaitOnlyWhenADisclaimerWasAnswered()
        {
            DateTime start = new DateTime(2026, 1, 1, 10, 0, 0);
            DateTime end = start.AddSeconds(42.5);

            // Without a disclaimer the full 42.5 s counts. With one answered, its 30 s wait is
            // taken off: 42.5 − 30 = 12.5. GetTimeDiff takes the end first and prints "42.5
            // sec(s)".
            Assert.Equal(42.5, WindowHelper.TimeDiffInSecs(start, end, false, 30));
            Assert.Equal(12.5, WindowHelper.TimeDiffInSecs(start, end, true, 30));
            Assert.Equal("42.5 sec(s)", WindowHelper.GetTimeDiff(end, start));
        }

        [Theory]
        [InlineData("xa1.corp.test:1494", "xa1")]
        [InlineData("xa1", "xa1")]
        [InlineData("10.1.2.3:1494", "10.1.2.3")]
        [InlineData("", "")]
        public void PublishedServerLosesItsDomainAndPort(string address, string server)
        {
            // "xa1.corp.test:1494" loses both domain and port, while an IP address keeps its dots
            // and only loses the port. An empty address stays empty.
            Assert.Equal(server, WindowHelper.RemoveFQDNAndPortFromPubServer(address));
        }
    }
}
