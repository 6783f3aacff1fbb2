/*
 * Checks how RunSettings turns argument tokens into settings. A token with the prefix ("-" by
 * default, or one passed in) takes the next token as its value. The first of two equal keys wins
 * whatever their case. "~$~" becomes a space in path and name values. Absent values give defaults
 * or "none", and values that do not parse fall back.
 */
using Xunit;

namespace Automation.Tests
{
    public class RunSettingsTests
    {
        [Fact]
        public void PrefixedTokensTakeTheNextTokenAndOthersAreSkipped()
        {
            // "stray" has no prefix and is skipped. "3" parses into the int Sid. "-Domain" is the
            // last token with no value after it, so Domain stays null.
            RunSettings settings = new RunSettings(new[] { "stray", "-UserName", "jdoe", "-Sid", "3", "-Domain" });

            Assert.Equal("jdoe", settings.UserName);
            Assert.Equal(3, settings.Sid);
            Assert.Null(settings.Domain);
        }

        [Fact]
        public void TheFirstOfTwoEqualKeysWinsWhateverTheirCase()
        {
            // "-BROWSER" matches the same key ignoring case, yet the earlier "firefox" is kept.
            RunSettings settings = new RunSettings(new[] { "-Browser", "firefox", "-BROWSER", "chrome" });

            Assert.Equal("firefox", settings.Browser);
        }

        [Fact]
        public void KeysAreFoundWithTheirOwnPrefixInAnyCase()
        {
            // With "/" as the prefix, "/username" in lower case still maps to UserName, while
            // "-Domain" is not a key and Domain stays null.
            RunSettings settings = new RunSettings(new[] { "/username", "jdoe", "-Domain", "corp" }, "/");

            Assert.Equal("jdoe", settings.UserName);
            Assert.Null(settings.Domain);
        }

        [Fact]
        public void TildeDollarTildeStandsForASpace()
        {
            // Each of these four settings swaps "~$~" for a space, e.g. "Office~$~Desktop" becomes
            // "Office Desktop".
            RunSettings settings = new RunSettings(new[] { "-LogFilePath", @"C:\Test~$~Logs", "-ResourceName", "Office~$~Desktop",
                "-WindowTitle", "My~$~App", "-DriverPath", @"C:\Web~$~Drivers" });

            Assert.Equal(@"C:\Test Logs", settings.LogFilePath);
            Assert.Equal("Office Desktop", settings.ResourceName);
            Assert.Equal("My App", settings.WindowTitle);
            Assert.Equal(@"C:\Web Drivers", settings.DriverPath);
        }

        [Fact]
        public void AbsentValuesGiveTheDefaultsAndNoneMarkers()
        {
            // No tokens at all, so every property shows its fallback.
            RunSettings settings = new RunSettings(new string[0]);

            Assert.Equal("chrome", settings.Browser);
            Assert.Equal("FAVORITES", settings.TabName);
            Assert.Equal("none", settings.TwoFactorMode);
            Assert.Equal("none", settings.WindowTitle);
            Assert.Equal("none", settings.ScreenshotPath);
            Assert.Equal("none", settings.ScreenshotName);
            // The app wait defaults to 90 s, the other waits to 30 s or 15 s, UseIca to 1, and
            // SiteUrl has no default and stays null.
            Assert.Equal(90, settings.AppWaitSeconds);
            Assert.Equal(30, settings.LogoffWaitSeconds);
            Assert.Equal(30, settings.PageWaitSeconds);
            Assert.Equal(15, settings.OtherWaitSeconds);
            Assert.Equal(30, settings.DisclaimerTimeoutSeconds);
            Assert.Equal(1, settings.UseIca);
            Assert.Null(settings.SiteUrl);
        }

        [Fact]
        public void UnparsableNumbersAndFlagsFallBack()
        {
            // "ten" and "x" are not integers, so AppWaitSeconds keeps 90 and Sid gets 0. "yes",
            // "1" and "on" do not set the flags, and UseIca "yes" keeps 1.
            RunSettings settings = new RunSettings(new[] { "-TimeToWaitForApp", "ten", "-Sid", "x", "-UseICA", "yes",
                "-IsDisclaimer", "yes", "-Prompt", "1", "-SuccessScreenshot", "on" });

            Assert.Equal(90, settings.AppWaitSeconds);
            Assert.Equal(0, settings.Sid);
            Assert.Equal(1, settings.UseIca);
            Assert.False(settings.ShowDisclaimer);
            Assert.False(settings.ShowPrompt);
            Assert.False(settings.CaptureOnSuccess);
        }
    }
}
