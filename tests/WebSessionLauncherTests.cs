/*
 * Runs WebSessionLauncher against the static portal pages under stubs/portal, in one Chrome
 * session that ChromeFixture shares across the class. The tests cover login page detection,
 * credential entry, resource tile lookup, logoff, and the stop when no ICA file is downloaded.
 * Some tests reach the launcher's private _webDriver by reflection to run script on the page and
 * read back what the launcher typed or clicked. The session carries over between tests, so each
 * test opens its own page first.
 */
using System;
using System.IO;
using System.Threading;
using OpenQA.Selenium;
using Xunit;

namespace Automation.Tests
{
    /// <summary>
    /// One Chrome session through the chromedriver on port 9515 for the whole class.
    /// </summary>
    public class ChromeFixture : IDisposable
    {
        /// <summary>
        /// Built once by xUnit for the class and handed to every test instance.
        /// </summary>
        internal readonly WebSessionLauncher Launcher;

        public ChromeFixture()
        {
            string driverFolder = TestSupport.NewFolder();
            // An empty file named ChromeDriver.exe is placed in the new driver folder given to the
            // launcher.
            File.WriteAllText(Path.Combine(driverFolder, "ChromeDriver.exe"), "");
            // The retry loop below allows up to 20 tries 500 ms apart, about 10 s. If every try
            // fails the constructor still returns, and the tests then fail on their own asserts.
            Launcher = new WebSessionLauncher(driverFolder, "chrome", 2, "ENTER");
            // A whole run kills every ChromeDriver when it ends; start.sh starts it again.
            for (int i = 0; i < 20 && !Launcher.TryInitialize(); i++)
                Thread.Sleep(500);
        }

        public void Dispose()
        {
            // Called once after the last test of the class.
            Launcher.QuitDriver();
        }
    }

    public class WebSessionLauncherTests : IClassFixture<ChromeFixture>
    {
        /// <summary>
        /// Same instance in every test, so the page left by one test is there when the next one
        /// starts.
        /// </summary>
        readonly WebSessionLauncher _launcher;

        public WebSessionLauncherTests(ChromeFixture chrome)
        {
            _launcher = chrome.Launcher;
        }

        IJavaScriptExecutor Script(string url)
        {
            // Asserts the page opened before handing out the driver. The reflection relies on the
            // private field name "_webDriver"; renaming that field makes GetField return null and
            // these tests throw.
            Assert.True(_launcher.OpenBrowser(url, 15));
            IWebDriver driver = (IWebDriver)typeof(WebSessionLauncher)
                .GetField("_webDriver", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(_launcher);
            return (IJavaScriptExecutor)driver;
        }

        [Fact]
        public void DetectLoginPageFindsTheStoreFrontFormAndNothingOnAPageWithoutOne()
        {
            _launcher.OpenBrowser(TestSupport.PortalUrl("index.html"), 15);
            // index.html holds the form reported as "SF"; resources.html has no login form and
            // gives "unknown".
            Assert.Equal("SF", _launcher.DetectLoginPage(false, 5));

            _launcher.OpenBrowser(TestSupport.PortalUrl("resources.html"), 15);
            Assert.Equal("unknown", _launcher.DetectLoginPage(false, 2));
        }

        [Fact]
        public void SubmitUserCredentialsTypesDomainUserAndTheDecryptedPassword()
        {
            IJavaScriptExecutor page = Script(TestSupport.PortalUrl("index.html"));
            // The logon click is kept on the page, so that the typed values can be read back.
            page.ExecuteScript("document.getElementById('loginBtn').onclick = function () { window.loggedOn = true; };");

            // False is the result when the form is filled and submitted; the next test gets true
            // when the page never becomes ready. Domain and user are joined as CORP\jdoe, and the
            // password is typed decrypted.
            Assert.False(_launcher.SubmitUserCredentials("SF", "CORP", "jdoe", TestSupport.Protect("Passw0rd"), "none", 10));

            Assert.Equal(@"CORP\jdoe", page.ExecuteScript("return document.getElementsByName('username')[0].value;"));
            Assert.Equal("Passw0rd", page.ExecuteScript("return document.getElementsByName('password')[0].value;"));
            Assert.Equal(true, page.ExecuteScript("return window.loggedOn === true;"));
        }

        [Fact]
        public void SubmitUserCredentialsFailsWhenThePageIsNotReadyInTime()
        {
            IJavaScriptExecutor page = Script(TestSupport.PortalUrl("index.html"));
            // Makes document.readyState report 'loading' forever, so the launcher's wait for the
            // page runs out.
            page.ExecuteScript("Object.defineProperty(document, 'readyState', { get: function () { return 'loading'; } });");

            Assert.True(_launcher.SubmitUserCredentials("SF", "CORP", "jdoe", TestSupport.Protect("Passw0rd"), "none", 1));

            // The empty username shows nothing was typed once the wait failed.
            Assert.Equal("", page.ExecuteScript("return document.getElementsByName('username')[0].value;"));
        }

        [Fact]
        public void WaitForResourceElementFindsATileUnderItsTabAndNullForAMissingOne()
        {
            _launcher.OpenBrowser(TestSupport.PortalUrl("resources.html#/home"), 15);

            // "calculator" in lower case finds the tile whose text is "Calculator", so the name
            // match ignores case. A tile that is not there gives null once the wait ends.
            IWebElement tile = _launcher.WaitForResourceElement("calculator", "APPS", 5);
            Assert.NotNull(tile);
            Assert.Equal("Calculator", tile.Text);
            Assert.Null(_launcher.WaitForResourceElement("Office Desktop", "APPS", 1));
        }

        [Fact]
        public void LogOffPortalReachesTheLoggedOffPage()
        {
            IJavaScriptExecutor page = Script(TestSupport.PortalUrl("resources.html#/home"));

            _launcher.LogOffPortal(5);

            // The loggedOff element is only visible after the logoff flow has run.
            Assert.Equal(true, page.ExecuteScript("return !document.getElementById('loggedOff').hidden;"));
        }

        [Fact]
        public void ProcessResourceStopsWhenNoIcaFileArrives()
        {
            string log = TestSupport.NewLog();
            _launcher.OpenBrowser(TestSupport.PortalUrl("resources.html#/apps/all"), 15);
            IWebElement tile = _launcher.WaitForResourceElement("Notepad", "APPS", 5);
            // A new empty folder, so no ICA file can ever appear in it.
            string emptyDownloads = TestSupport.NewFolder();

            _launcher.ProcessResource(tile, "Notepad", "none", 0, emptyDownloads, 1, 1, 1, false, 0, false);

            string text = TestSupport.ReadLog(log);
            Assert.Contains("[ERROR] No ICA file for Notepad was downloaded to " + emptyDownloads, text);
            // The launcher stops after the missing-file error and never reaches the session search
            // step.
            Assert.DoesNotContain("Looking for a Session", text);
        }
    }
}
