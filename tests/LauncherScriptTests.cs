/*
 * Drives LauncherScript.Initialize with RunSettings built from a known-good argument list. Each
 * bad setting must make it return false and write a given message to a fresh log. An unset
 * USERPROFILE must do the same. Good settings with a protected two-factor value must pass.
 * USERPROFILE is process-wide, so each test that changes it saves it first and puts it back in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Automation.Tests
{
    public class LauncherScriptTests
    {
        /// <summary>
        /// Good settings; an override comes first, so that it wins over the value given here.
        /// </summary>
        static RunSettings Settings(params string[] overrides)
        {
            string[] good = { "-SiteURL", "file:///portal/index.html", "-DriverPath", "/drivers", "-UserName", "jdoe",
                "-Password", TestSupport.Protect("Passw0rd"), "-Domain", "corp", "-ResourceName", "Notepad",
                "-Browser", "chrome", "-TabName", "APPS" };
            // Overrides go in front because RunSettings keeps the first of two equal keys, so
            // "-Browser", "Chrome" beats the later "-Browser", "chrome".
            return new RunSettings(overrides.Concat(good).ToArray());
        }

        /// <summary>
        /// Each row holds the overriding tokens and the text expected in the log.
        /// </summary>
        public static IEnumerable<object[]> EarlyStops()
        {
            yield return new object[] { new[] { "-ResourceName", "" }, "Arguments Missing - values can not be Null or Empty." };
            // Valid base64 that was not made by Protect, so decryption fails.
            yield return new object[] { new[] { "-Password", "bm12NPZke5UdG0ZrJX==" }, "Decrypting password has Failed." };
            yield return new object[] { new[] { "-TwoFactorAuth", "123456" }, "Decrypting twoFactorAuthentication password has Failed." };
            // The browser check is case-sensitive: "Chrome" is rejected while the default "chrome"
            // passes, and "firefox" is rejected outright.
            yield return new object[] { new[] { "-Browser", "Chrome" }, "Invalid Browser: Chrome" };
            yield return new object[] { new[] { "-Browser", "firefox" }, "Invalid Browser: firefox" };
        }

        [Theory]
        [MemberData(nameof(EarlyStops))]
        public void InitializeStopsOnABadSetting(string[] overrides, string logged)
        {
            // A new log file per case keeps messages from other tests out of the Contains check.
            string log = TestSupport.NewLog();

            Assert.False(new LauncherScript().Initialize(Settings(overrides)));
            Assert.Contains(logged, TestSupport.ReadLog(log));
        }

        [Fact]
        public void InitializeStopsWithoutAUserProfile()
        {
            string log = TestSupport.NewLog();
            string profile = Environment.GetEnvironmentVariable("USERPROFILE");
            // Clearing the variable for the whole process is what makes the profile lookup fail.
            Environment.SetEnvironmentVariable("USERPROFILE", null);
            try
            {
                Assert.False(new LauncherScript().Initialize(Settings()));
                Assert.Contains("Could not found user profile path.", TestSupport.ReadLog(log));
            }
            finally
            {
                // Restored so later tests, and the launcher tests that read the profile, see the
                // real value.
                Environment.SetEnvironmentVariable("USERPROFILE", profile);
            }
        }

        [Fact]
        public void InitializeAcceptsGoodSettingsWithAProtectedTwoFactorValue()
        {
            string profile = Environment.GetEnvironmentVariable("USERPROFILE");
            // Points the profile at a new empty folder, so Initialize finds a path that exists
            // without touching the real profile.
            Environment.SetEnvironmentVariable("USERPROFILE", TestSupport.NewFolder());
            try
            {
                // The two-factor value is protected like the password, so both decryptions
                // succeed.
                Assert.True(new LauncherScript().Initialize(Settings("-TwoFactorAuth", TestSupport.Protect("123456"))));
            }
            finally
            {
                Environment.SetEnvironmentVariable("USERPROFILE", profile);
            }
        }
    }
}
