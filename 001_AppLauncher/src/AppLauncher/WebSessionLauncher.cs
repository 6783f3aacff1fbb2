/*
 * Drives a Chrome browser through Selenium to sign in to a web portal and find a resource's image,
 * then watches the ICA client session through WFICALib until the resource's window is active,
 * logging launch time and counters before logging sessions off. The driver field is created by
 * StartChromeDriver and shared by every browser method, so that call has to succeed before any
 * page work. DetectLoginPage sorts the page into a short type string such as "NG" or "AzureAD",
 * and SubmitCredentials and IsHomePageLoaded branch on those same strings. Most lookups and clicks
 * swallow their exceptions and report the outcome through null elements, booleans or log lines
 * instead.
 */
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Interactions;
using OpenQA.Selenium.Remote;
using OpenQA.Selenium.Support.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WFICALib;

namespace AppLauncher
{
    class WebSessionLauncher
    {
        /// <summary>
        /// Selenium session used by every page method. It stays null until StartChromeDriver
        /// connects, and CloseBrowser quits it; methods reached before that throw on it, and most
        /// of them catch that and report nothing found.
        /// </summary>
        IWebDriver driver;
        /// <summary>
        /// Only SignalSession touches this event. Set on an AutoResetEvent releases a single
        /// waiting thread, after which the event resets itself.
        /// </summary>
        AutoResetEvent sessionEvent;
        string browserName = string.Empty;
        /// <summary>
        /// Folder expected to hold ChromeDriver.exe; StartChromeDriver only checks that the file is
        /// present there.
        /// </summary>
        string driverPath = string.Empty;
        /// <summary>
        /// Seconds limit for IsHomePageLoaded's waits and for the domain-option polling in
        /// SubmitCredentials; the constructor replaces the default of 15.
        /// </summary>
        int timeoutSeconds = 15;
        /// <summary>
        /// Comma-separated key names that AcceptDisclaimer upper-cases, wraps in braces and sends
        /// one per second; an empty string sends no keys.
        /// </summary>
        string disclaimerKeys = string.Empty;

        /// <summary>
        /// Being private, this constructor keeps code outside the class from creating an instance
        /// without the driver path, browser name, timeout and disclaimer keys.
        /// </summary>
        private WebSessionLauncher()
        {
        }

        /// <summary>
        /// Only stores the settings; no browser or driver is touched until StartChromeDriver runs.
        /// </summary>
        internal WebSessionLauncher(string driverPath, string browserName, int timeoutSeconds, string disclaimerKeys)
        {
            this.browserName = browserName;
            this.driverPath = driverPath;
            this.timeoutSeconds = timeoutSeconds;
            this.disclaimerKeys = disclaimerKeys;
        }

        /// <summary>
        /// Builds Chrome options and opens a RemoteWebDriver session against a server at a fixed
        /// local URI, returning true once the driver field is set. Only the exact, case-sensitive
        /// browser name "chrome" is handled; any other name returns false with no log line. The
        /// method checks that ChromeDriver.exe exists under driverPath but does not start it, so if
        /// nothing answers at the URI the RemoteWebDriver constructor throws, the catch logs the
        /// full exception and false is returned.
        /// </summary>
        internal bool StartChromeDriver(bool acceptInsecureCertificates)
        {
            try
            {
                if (browserName.Equals("chrome"))
                {
                    Logger.Info("Checking for ChromeDriver executable");
                    if (DriverExists(driverPath, "ChromeDriver.exe"))
                    {
                        Logger.Info("Creating " + browserName + " object");
                        ChromeOptions options = new ChromeOptions();
                        options.AddExcludedArgument("disable-default-apps");
                        options.AddArgument("start-maximized");
                        options.AddArguments("--no-sandbox");
                        if (acceptInsecureCertificates)
                        {
                            // AcceptInsecureCertificates lets the session load pages whose TLS
                            // certificates fail validation, such as a self-signed portal
                            // certificate; it is set only when the caller asks for it.
                            options.AcceptInsecureCertificates = true;
                            Logger.Info("Accept insecure certificates");
                        }
                        // The URI is fixed, so driverPath only feeds the existence check above; a
                        // driver server has to be listening on this address already.
                        this.driver = new RemoteWebDriver(new Uri("http://localhost:9515"), options);
                        return true;
                    }
                    else
                        Logger.Error(this.browserName + " Web Driver executable is not found at " + this.driverPath);
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("Initialize WebDriver falied for Browser " + browserName + " & Driver Path is " + driverPath + ".");
                Logger.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Joins folder and file name with a backslash, so "C:\drivers" and "ChromeDriver.exe" give
        /// "C:\drivers\ChromeDriver.exe"; any exception from the check counts as not found.
        /// </summary>
        private bool DriverExists(string folder, string fileName)
        {
            try
            {
                return File.Exists(folder + @"\" + fileName);
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Navigates, brings a Chrome window to the front if another window has focus, and then
        /// returns WaitForPageLoad's result for the same timeout in seconds. Any exception during
        /// navigation or activation is logged by message only and returns false.
        /// </summary>
        internal bool OpenUrl(string url, int timeout)
        {
            try
            {
                this.driver.Url = url;
                string foregroundTitle = SystemHelper.GetForegroundWindowTitle();
                if (foregroundTitle != null)
                {
                    // The test is case-insensitive on the ending only, so a foreground title such
                    // as "Sign in - Chrome" counts as Chrome and no activation happens; a null
                    // title skips activation entirely.
                    if (!foregroundTitle.ToLower().EndsWith("chrome"))
                        SystemHelper.ActivateWindow("chrome");
                }
                return WaitForPageLoad(timeout);
            }
            catch (Exception ex)
            {
                Logger.Error("OpenBrowser Failed: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Polls document.readyState through JavaScript until it reads "complete" or timeout
        /// seconds pass, returning true on completion. WebDriverWait calls the lambda repeatedly:
        /// true stops the wait, false keeps polling, and running out of time throws
        /// WebDriverTimeoutException, which is caught below and turns into false.
        /// </summary>
        internal bool WaitForPageLoad(int timeout)
        {
            Boolean succeeded = true;
            // timeout is whole seconds, so 30 gives a wait of 30 seconds.
            TimeSpan waitTime = new TimeSpan(0, 0, timeout);
            WebDriverWait wait = new WebDriverWait(this.driver, waitTime);
            try
            {
                IJavaScriptExecutor scriptExecutor = this.driver as IJavaScriptExecutor;
                if (scriptExecutor == null)
                {
                    Logger.Error("Driver must support javascript execution");
                    return succeeded;
                }
                Boolean ready = wait.Until(webDriver =>
                {
                    try
                    {
                        // The script returns readyState when the document has one; the text is
                        // lowered before comparing, so only "complete" in any case ends the wait
                        // with success.
                        return scriptExecutor.ExecuteScript("if (document.readyState) return document.readyState;").ToString().ToLower() == "complete";
                    }
                    catch (InvalidOperationException invalidOperation)
                    {
                        // A message about the browser being unreachable makes the lambda return
                        // true, which stops polling at once, while succeeded is already false so
                        // the method still reports failure. The driver-connection case below works
                        // the same way, and any other exception keeps polling with succeeded
                        // cleared.
                        succeeded = false;
                        return invalidOperation.Message.ToLower().Contains("unable to get browser");
                    }
                    catch (WebDriverException webDriverError)
                    {
                        succeeded = false;
                        return webDriverError.Message.ToLower().Contains("unable to connect");
                    }
                    catch
                    {
                        succeeded = false;
                        return false;
                    }
                });
            }
            catch (WebDriverTimeoutException)
            {
                Logger.Error("Waiting for Page Load has timed out.");
                succeeded = false;
            }
            catch
            {
                succeeded = false;
            }
            return succeeded;
        }

        /// <summary>
        /// Repeats up to retries times. Each attempt first clears interstitial pages (client
        /// detection, the already-installed link, switching to password sign-in), then probes the
        /// page for a submit element and a user-name field for each known portal type. The first
        /// pair found, checked in the order NG, WI, SF, OKTA, ADFS, F5, AzureAD, decides the
        /// returned string. With no match it clicks a continue-style button if clickContinue found
        /// one, or waits a second, and tries again; retries of zero or less returns "unknown"
        /// without probing.
        /// </summary>
        internal string DetectLoginPage(Boolean clickContinue, int retries)
        {
            string loginType = "unknown";
            Logger.Info("Detecting login page.");
            for (int attempt = 1; attempt <= retries; attempt++)
            {
                IWebElement logOnButton = null;
                IWebElement wiLoginButton = null;
                IWebElement sfLoginButton = null;
                IWebElement oktaSubmit = null;
                IWebElement adfsSubmit = null;
                IWebElement f5Submit = null;
                IWebElement azureSubmit = null;
                IWebElement ngUserName = null;
                IWebElement wiUserName = null;
                IWebElement sfUserName = null;
                IWebElement oktaUserName = null;
                IWebElement adfsUserName = null;
                IWebElement f5UserName = null;
                IWebElement azureUserName = null;
                IWebElement continueButton = null;
                // The three helpers run on every attempt and swallow their own errors; any click
                // they make changes the page that the probes below then see.
                Boolean receiverDetected = ClickDetectReceiver();
                ClickAlreadyInstalled();
                ClickSwitchToPassword();
                try
                {
                    // The log-on button is tried against four locators in turn, each fallback
                    // running only when the previous FindElement throws. SubmitCredentials repeats
                    // this same chain for "NG", so the two chains have to be changed together.
                    logOnButton = this.driver.FindElement(By.Id("Log_On"));
                }
                catch (Exception)
                {
                    try
                    {
                        logOnButton = this.driver.FindElement(By.XPath("//a[@id='loginBtn']"));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            logOnButton = this.driver.FindElement(By.Id("nsg-x1-logon-button"));
                        }
                        catch (Exception)
                        {
                            try
                            {
                                logOnButton = this.driver.FindElement(By.Id("Logon"));
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                // For "NG" the user-name field is found by the id "Enter user name" first, then by
                // the name "login".
                try
                {
                    ngUserName = this.driver.FindElement(By.Id("Enter user name"));
                }
                catch (Exception)
                {
                    try
                    {
                        ngUserName = this.driver.FindElement(By.Name("login"));
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    wiLoginButton = this.driver.FindElement(By.Id("btnLogin"));
                }
                catch (Exception) { }

                try
                {
                    wiUserName = this.driver.FindElement(By.Name("user"));
                }
                catch (Exception) { }

                try
                {
                    sfLoginButton = this.driver.FindElement(By.Id("loginBtn"));
                }
                catch (Exception) { }

                // sfUserName and f5UserName use the same locator, By.Name("username"), so a page
                // with that field satisfies the user-name half of both the SF and F5 checks; the
                // submit locators and the check order below then decide the type.
                try
                {
                    sfUserName = this.driver.FindElement(By.Name("username"));
                }
                catch (Exception) { }

                try
                {
                    oktaSubmit = this.driver.FindElement(By.Id("okta-signin-submit"));
                }
                catch (Exception) { }

                try
                {
                    oktaUserName = this.driver.FindElement(By.Id("okta-signin-username"));
                }
                catch (Exception) { }

                try
                {
                    adfsSubmit = this.driver.FindElement(By.XPath("//div[@id='submissionArea']/span[@id='submitButton']"));
                }
                catch (Exception) { }

                try
                {
                    adfsUserName = this.driver.FindElement(By.XPath("//div[@id='userNameArea']/input[@id='userNameInput']"));
                }
                catch (Exception) { }

                try
                {
                    f5Submit = this.driver.FindElement(By.XPath("//tr/td/input[@type='submit']"));
                }
                catch (Exception) { }

                try
                {
                    f5UserName = this.driver.FindElement(By.Name("username"));
                }
                catch (Exception) { }

                try
                {
                    azureSubmit = this.driver.FindElement(By.XPath("//div/input[@type='submit']"));
                }
                catch (Exception) { }

                try
                {
                    azureUserName = this.driver.FindElement(By.Name("loginfmt"));
                }
                catch (Exception) { }

                // The continue button is only looked up here; it is clicked further down, and only
                // when no login type matched in this attempt.
                if (clickContinue)
                {
                    try
                    {
                        continueButton = FindContinueButton();
                    }
                    catch { }
                }
                // Order matters: an anchor with id "loginBtn" satisfies both the NG button
                // fallback and the SF button locator, so a page that also has a "login" field or
                // an "Enter user name" id is reported as NG before SF is checked.
                if (logOnButton != null && ngUserName != null)
                {
                    loginType = "NG";
                    break;
                }
                if (wiLoginButton != null && wiUserName != null)
                {
                    loginType = "WI";
                    break;
                }
                if (sfLoginButton != null && sfUserName != null)
                {
                    loginType = "SF";
                    break;
                }
                if (oktaSubmit != null && oktaUserName != null)
                {
                    loginType = "OKTA";
                    break;
                }
                if (adfsSubmit != null && adfsUserName != null)
                {
                    loginType = "ADFS";
                    break;
                }
                if (f5Submit != null && f5UserName != null)
                {
                    loginType = "F5";
                    break;
                }
                // AzureAD needs the submit input and the "loginfmt" field to be displayed, not
                // merely present, since IsDisplayed guards each; hidden elements leave the attempt
                // unmatched.
                if (azureSubmit != null)
                {
                    if (IsDisplayed(azureSubmit) && azureUserName != null)
                    {
                        if (IsDisplayed(azureUserName))
                        {
                            loginType = "AzureAD";
                            break;
                        }
                    }
                }
                // Clicking the continue button replaces the one-second pause with a two-second
                // pause for the next page to load. A failed click is ignored and the next attempt
                // probes again.
                if (continueButton != null)
                {
                    try
                    {
                        continueButton.Click();
                        Thread.Sleep(new TimeSpan(0, 0, 2));
                        Logger.Notice("Click 'Continue' button to Get to Login page");
                    }
                    catch
                    {
                    }
                }
                else
                {
                    Logger.Info("Try #" + attempt + ": Still detecting login page...");
                    Thread.Sleep(new TimeSpan(0, 0, 1));
                }
            }
            return loginType;
        }

        /// <summary>
        /// A null element, a hidden one, or one that throws when asked, for example because it left
        /// the page after being found, all count as not displayed.
        /// </summary>
        private bool IsDisplayed(IWebElement element)
        {
            try
            {
                return (element != null) && element.Displayed;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks for the "Already installed" link by id, then by link text, and clicks it only when
        /// visible. Before the click it brings Chrome to the front and sends "{ESC}" with
        /// one-second pauses, then moves the mouse onto the link through Selenium Actions and uses
        /// a native click. Every failure, including a missing link, is swallowed, so callers can
        /// run it on any page.
        /// </summary>
        private void ClickAlreadyInstalled()
        {
            IWebElement element = null;
            try
            {
                try
                {
                    element = this.driver.FindElement(By.Id("protocolhandler-detect-alreadyInstalledLink"));
                }
                catch
                {
                    try
                    {
                        element = this.driver.FindElement(By.LinkText("Already installed"));
                    }
                    catch
                    {
                    }
                }
                if (element != null)
                {
                    if (element.Displayed)
                    {
                        SystemHelper.ActivateWindow("chrome");
                        Thread.Sleep(new TimeSpan(0, 0, 1));
                        SystemHelper.SendKeys("{ESC}");
                        Thread.Sleep(new TimeSpan(0, 0, 1));
                        new Actions(this.driver).MoveToElement(element).Perform();
                        element.Click();
                        Logger.Info("Already installed link clicked");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Tries five locators for a client-detection or skip link, each only after the previous
        /// one throws, and clicks the first hit through JavaScript when it is displayed. Returns
        /// true only when a click was issued; a missing, hidden or failing element returns false.
        /// The last XPath lowercases the link text with translate, so an anchor whose text contains
        /// both "skip" and "log on" in any letter case matches.
        /// </summary>
        private Boolean ClickDetectReceiver()
        {
            IWebElement element = null;
            try
            {
                try
                {
                    element = this.driver.FindElement(By.Id("protocolhandler-welcome-installButton"));
                }
                catch
                {
                    try
                    {
                        element = this.driver.FindElement(By.LinkText("Detect Receiver"));
                    }
                    catch
                    {
                        try
                        {
                            element = this.driver.FindElement(By.XPath("//*[@id='protocolhandler-welcome']//*/div/a[1]"));
                        }
                        catch
                        {
                            try
                            {
                                element = this.driver.FindElement(By.Id("pluginassistant-skiplink"));
                            }
                            catch
                            {
                                try
                                {
                                    element = this.driver.FindElement(By.XPath("//a[contains(translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), 'skip') and contains(translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), 'log on')]"));
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                if ((element != null))
                {
                    if (element.Displayed)
                    {
                        // The click is dispatched by script on the element itself, so it does not
                        // depend on the link being clickable at its on-screen position as a native
                        // Selenium click would.
                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("arguments[0].click()", element);
                        Logger.Info("Detect Receiver link clicked");
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Switches a sign-in page to its user-name and password form when that link is visible;
        /// FindElement throws when the link is absent, and the catch turns that into a no-op.
        /// </summary>
        private void ClickSwitchToPassword()
        {
            IWebElement element = null;
            try
            {
                element = this.driver.FindElement(By.LinkText("Switch to user name and password"));
                if (element != null)
                {
                    if (element.Displayed)
                    {
                        element.Click();
                        Logger.Info("Switch to user name and password link clicked");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Clicks, through JavaScript, the first anchor containing an element whose class attribute
        /// is exactly "ica-access", when that element is displayed. Lookup and click have separate
        /// catches, so a failed lookup just leaves element null and nothing is clicked.
        /// </summary>
        private void ClickDesktopAccess()
        {
            IWebElement element = null;
            try
            {
                element = this.driver.FindElement(By.XPath("//a//*[@class='ica-access']"));
            }
            catch { }
            try
            {
                if (element != null)
                {
                    if (element.Displayed)
                    {
                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("arguments[0].click()", element);
                        Logger.Info("Virtual App and Desktop Access link clicked");
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns the first anchor whose outerText exactly equals one of the listed labels, or
        /// else the first input whose name is "yes", or null. Matching is exact and case-sensitive,
        /// so "continue" or "Continue " with a trailing space does not match "Continue". Anchors
        /// are scanned in document order, so the earliest matching link on the page wins.
        /// </summary>
        private IWebElement FindContinueButton()
        {
            IWebElement element = null;
            IList<IWebElement> elements = null;
            string okText = "OK";
            string acceptText = "Accept";
            string logOnText = "Log on";
            string iAcceptText = "I Accept";
            string iAgreeText = "I Agree";
            string agreeText = "Agree";
            string continueText = "Continue";
            string acknowledgeText = "Acknowledge";
            string iAcknowledgeText = "I Acknowledge";
            string hereToContinueText = @"here to continue...";
            try
            {
                elements = this.driver.FindElements(By.TagName("a"));
            }
            catch (Exception) { }
            if (elements != null)
            {
                foreach (IWebElement candidate in elements)
                {
                    if (candidate != null)
                    {
                        // outerText is a DOM property rather than an HTML attribute, and
                        // GetAttribute falls back to reading properties; anchors with no text give
                        // null or empty and are skipped.
                        string outerText = candidate.GetAttribute("outerText");
                        if (!string.IsNullOrEmpty(outerText))
                        {
                            if ((outerText.Equals(okText)) ||
                               (outerText.Equals(acceptText)) ||
                               (outerText.Equals(logOnText)) ||
                               (outerText.Equals(iAcceptText)) ||
                               (outerText.Equals(iAgreeText)) ||
                               (outerText.Equals(agreeText)) ||
                               (outerText.Equals(continueText)) ||
                               (outerText.Equals(acknowledgeText)) ||
                               (outerText.Equals(iAcknowledgeText)) ||
                               outerText.Equals(hereToContinueText))
                            {
                                element = candidate;
                                break;
                            }
                        }
                    }
                }
            }
            // An anchor match ends the search before any input element is examined.
            if (element != null)
                return element;

            try
            {
                elements = this.driver.FindElements(By.TagName("input"));
            }
            catch (Exception) { }
            if (elements != null)
            {
                foreach (IWebElement candidate in elements)
                {
                    if (candidate != null)
                    {
                        string name = candidate.GetAttribute("name");
                        if (!string.IsNullOrEmpty(name))
                        {
                            if (name.Equals("yes"))
                            {
                                element = candidate;
                                break;
                            }
                        }
                    }
                }
            }
            return element;
        }

        /// <summary>
        /// Clicks, through JavaScript, a submit input whose value is exactly "Yes" when it is
        /// displayed; a missing or hidden button leaves the page unchanged.
        /// </summary>
        private void ClickStaySignedIn()
        {
            try
            {
                IWebElement element = null;
                try
                {
                    element = this.driver.FindElement(By.XPath("//input[@type='submit'][@value='Yes']"));
                }
                catch { }
                if (element != null)
                {
                    if (element.Displayed)
                    {
                        Logger.Info("Click Yes button in stay signed-in page");
                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("arguments[0].click()", element);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs the two-page AzureAD sign-in: types the user name and clicks Next, waits for the
        /// password field, types it and clicks submit again, then optionally fills a one-time code
        /// and clicks Verify. Returns true when a step failed, matching SubmitCredentials' failed
        /// flag, and the first missing element returns at once without trying later steps. The
        /// password and code arrive encrypted and are decrypted only at the moment they are typed,
        /// while the log shows a fixed mask.
        /// </summary>
        private Boolean SubmitAzureAdCredentials(string userName, string password, string twoFactorCode, int timeout)
        {
            IWebElement userNameBox = null;
            IWebElement passwordBox = null;
            IWebElement twoFactorBox = null;
            IWebElement nextButton = null;
            IWebElement loginButton = null;
            IWebElement verifyButton = null;
            bool failed = false;
            Logger.Info("Getting Next button from Azure AD page");
            try
            {
                // The same generic submit XPath is reused later for the Login and Verify buttons;
                // each lookup returns the first matching submit input on whichever page is showing
                // at that moment.
                nextButton = this.driver.FindElement(By.XPath("//div/input[@type='submit']"));
            }
            catch { }

            Logger.Info("Getting UserID textbox");
            try
            {
                userNameBox = this.driver.FindElement(By.Name("loginfmt"));
            }
            catch { }
            if (userNameBox != null)
            {
                Logger.Notice("Setting UserID : " + userName);
                userNameBox.SendKeys(userName);
            }
            else
            {
                Logger.Error("UserID textbox not found");
                return failed = true;
            }
            if (nextButton != null)
            {
                Logger.Notice("Click Next button");
                var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("arguments[0].click()", nextButton);
            }
            else
            {
                Logger.Error("Next button not found");
                return failed = true;
            }
            Logger.Info("Getting Password textbox from Next page");
            DateTime passwordStart = DateTime.Now;
            // Polls for a clickable "passwd" field in two-second waits until timeout seconds have
            // passed since the Next click. A wait that times out throws and is ignored, so timeout
            // 10 gives about five or six waits before the field is declared missing.
            while (DateTime.Now.Subtract(passwordStart).TotalSeconds <= timeout)
            {
                try
                {
                    passwordBox = new WebDriverWait(this.driver, new TimeSpan(0, 0, 2)).Until(ExpectedConditions.ElementToBeClickable(By.Name("passwd")));
                }
                catch { }
                if (passwordBox != null)
                    break;
            }
            if (passwordBox != null)
            {
                Logger.Notice("Setting Password : *********");
                passwordBox.SendKeys(SystemHelper.Decrypt(password));
            }
            else
            {
                Logger.Error("Password textbox not found");
                return failed = true;
            }
            Logger.Info("Getting Login button");
            try
            {
                loginButton = this.driver.FindElement(By.XPath("//div/input[@type='submit']"));
            }
            catch { }
            if (loginButton != null)
            {
                Logger.Notice("Click Login button");
                var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("arguments[0].click()", loginButton);
            }
            else
            {
                Logger.Error("Login button not found");
                return failed = true;
            }
            // An empty code, or the word "none" in any case, skips the two-factor step, and
            // success is reported right after the login click.
            if (!string.IsNullOrEmpty(twoFactorCode))
            {
                if (!twoFactorCode.ToLower().Equals("none"))
                {
                    Logger.Info("Getting Two Factor Authentication textbox from Next page");
                    DateTime twoFactorStart = DateTime.Now;
                    while (DateTime.Now.Subtract(twoFactorStart).TotalSeconds <= timeout)
                    {
                        try
                        {
                            twoFactorBox = new WebDriverWait(this.driver, new TimeSpan(0, 0, 2)).Until(ExpectedConditions.ElementToBeClickable(By.Name("otc")));
                        }
                        catch { }
                        if (twoFactorBox != null)
                            break;
                    }
                    try
                    {
                        if (twoFactorBox != null)
                        {
                            String code = twoFactorCode;
                            // The stored code is decrypted to test whether it is a seed for
                            // generated codes. If so, a code is generated from the server time
                            // read through the current page address and re-encrypted, so the
                            // single decrypt-and-type step below handles static and generated
                            // codes alike; an empty generated code fails the method.
                            if (TwoFactorHelper.IsDynamicCode(SystemHelper.Decrypt(code), AuthMode.AzureAd))
                            {
                                Logger.Info("Dynamic Two Factor Authentication detected");
                                string currentUrl = this.driver.Url;
                                DateTime serverTime = TwoFactorHelper.GetServerTime(this.driver, currentUrl);
                                String generatedCode = TwoFactorHelper.GenerateCode(SystemHelper.Decrypt(code), serverTime);
                                if (!String.IsNullOrEmpty(generatedCode))
                                {
                                    code = SystemHelper.Encrypt(generatedCode);
                                }
                                else
                                {
                                    Logger.Error("Failed to generate dynamic Two Factor Authentication password");
                                    return failed = true;
                                }
                            }
                            Logger.Notice("Setting Two Factor Authentication");
                            twoFactorBox.SendKeys(SystemHelper.Decrypt(code));
                        }
                        else
                        {
                            Logger.Error("Two-factor authentication textbox not found");
                            return failed = true;
                        }
                    }
                    catch { return failed = true; }
                    Logger.Info("Getting Verify button");
                    try
                    {
                        verifyButton = this.driver.FindElement(By.XPath("//div/input[@type='submit']"));
                    }
                    catch { }
                    if (verifyButton != null)
                    {
                        Logger.Notice("Click Verify button");
                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("arguments[0].click()", verifyButton);
                    }
                    else
                    {
                        Logger.Error("Verify button not found");
                        return failed = true;
                    }
                }
            }
            return failed;
        }

        /// <summary>
        /// Fills and submits the sign-in form for loginType and returns true when something failed,
        /// false on success. "AzureAD" is handed to SubmitAzureAdCredentials; every other type
        /// first locates its submit element, user name, password and, where used, two-factor field,
        /// domain list and EULA checkbox, then fills what it found. Missing fields set failed and
        /// the method carries on, so later fields and the submit click are still attempted.
        /// loginType is compared case-sensitively and has to match DetectLoginPage's strings; an
        /// unrecognised type finds no user-name field and reports failure.
        /// </summary>
        internal bool SubmitCredentials(string url, string loginType, string domain, string userName, string password, string twoFactorCode, int timeout)
        {
            Logger.Info("Submitting User Credentials");
            IWebElement userNameBox = null;
            IWebElement passwordBox = null;
            IWebElement twoFactorBox = null;
            bool failed = false;
            IWebElement logOnButton = null;
            String fullUserName = string.Empty;
            IWebElement eulaCheckbox = null;
            IWebElement domainList = null;
            AuthMode authMode = AuthMode.Default;
            if (loginType.Equals("AzureAD"))
            {
                try
                {
                    failed = SubmitAzureAdCredentials(userName, password, twoFactorCode, timeout);
                }
                catch { failed = true; }
                return failed;
            }
            else
            {
                if (loginType.Equals("NG"))
                {
                    Logger.Info("Getting Login button from NG page");
                    try
                    {
                        logOnButton = this.driver.FindElement(By.Id("Log_On"));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            logOnButton = this.driver.FindElement(By.XPath("//a[@id='loginBtn']"));
                        }
                        catch (Exception)
                        {
                            try
                            {
                                logOnButton = this.driver.FindElement(By.Id("nsg-x1-logon-button"));
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    logOnButton = this.driver.FindElement(By.Id("Logon"));
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    Logger.Info("Getting UserName textbox");
                    try
                    {
                        userNameBox = this.driver.FindElement(By.Id("Enter user name"));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            userNameBox = this.driver.FindElement(By.Name("login"));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // The NG password field is found by the id "passwd", then by the name
                    // "passwd".
                    Logger.Info("Getting Password textbox");
                    try
                    {
                        passwordBox = this.driver.FindElement(By.Id("passwd"));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            passwordBox = this.driver.FindElement(By.Name("passwd"));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (!string.IsNullOrEmpty(twoFactorCode))
                    {
                        if (!twoFactorCode.ToLower().Equals("none"))
                        {
                            // Only the NG branch switches authMode to Gateway, and only when a
                            // real two-factor code is supplied; TwoFactorHelper.IsDynamicCode
                            // receives it later, while the F5 branch leaves Default.
                            authMode = AuthMode.Gateway;
                            try
                            {
                                Logger.Info("Getting Two Factor Authentication textbox");
                                twoFactorBox = this.driver.FindElement(By.Id("passwd1"));
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    twoFactorBox = this.driver.FindElement(By.Name("passwd1"));
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    try
                    {
                        domainList = this.driver.FindElement(By.Id("domain"));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            domainList = this.driver.FindElement(By.Name("domain"));
                        }
                        catch (Exception)
                        {
                        }
                    }

                    try
                    {
                        // The XPath lowercases type, id and name with translate, so any checkbox
                        // whose id or name contains "eula" in any letter case matches; the SF
                        // branch uses the same expression.
                        eulaCheckbox = this.driver.FindElement(By.XPath("//input[translate(@type, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') = 'checkbox' and (contains(translate(@id, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), 'eula') or contains(translate(@name, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), 'eula'))]"));
                    }
                    catch { }
                }
                else
                {
                    if (loginType.Equals("WI"))
                    {
                        Logger.Info("Getting Login button from XenApp Web Interface page");
                        try
                        {
                            logOnButton = this.driver.FindElement(By.Name("btnLogin"));
                        }
                        catch (Exception) { }

                        Logger.Info("Getting UserName textbox");
                        try
                        {
                            userNameBox = this.driver.FindElement(By.Name("user"));
                        }
                        catch (Exception) { }

                        Logger.Info("Getting Password textbox");
                        try
                        {
                            passwordBox = this.driver.FindElement(By.Name("password"));
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        // SF takes its button by the id "loginBtn", the user name by the name
                        // "username" and the password by the id "password", and shares the
                        // domain-list and EULA lookups with NG.
                        if (loginType.Equals("SF"))
                        {
                            Logger.Info("Getting Login button from SF page");
                            try
                            {
                                logOnButton = this.driver.FindElement(By.Id("loginBtn"));
                            }
                            catch (Exception) { }

                            Logger.Info("Getting UserName textbox");
                            try
                            {
                                userNameBox = this.driver.FindElement(By.Name("username"));
                            }
                            catch (Exception) { }

                            Logger.Info("Getting Password textbox");
                            try
                            {
                                passwordBox = this.driver.FindElement(By.Id("password"));
                            }
                            catch (Exception) { }

                            try
                            {
                                domainList = this.driver.FindElement(By.Id("domain"));
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    domainList = this.driver.FindElement(By.Name("domain"));
                                }
                                catch (Exception)
                                {
                                }
                            }

                            try
                            {
                                eulaCheckbox = this.driver.FindElement(By.XPath("//input[translate(@type, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') = 'checkbox' and (contains(translate(@id, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), 'eula') or contains(translate(@name, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), 'eula'))]"));
                            }
                            catch { }
                        }
                        else
                        {
                            if (loginType.Equals("OKTA"))
                            {
                                Logger.Info("Getting Login button from OKTA page");
                                try
                                {
                                    logOnButton = this.driver.FindElement(By.Id("okta-signin-submit"));
                                }
                                catch (Exception) { }

                                Logger.Info("Getting UserName textbox");
                                try
                                {
                                    userNameBox = this.driver.FindElement(By.Id("okta-signin-username"));
                                }
                                catch (Exception) { }

                                Logger.Info("Getting Password textbox");
                                try
                                {
                                    passwordBox = this.driver.FindElement(By.Id("okta-signin-password"));
                                }
                                catch (Exception) { }
                            }
                            else
                            {
                                if (loginType.Equals("ADFS"))
                                {
                                    Logger.Info("Getting Login button from ADFS page");
                                    try
                                    {
                                        logOnButton = this.driver.FindElement(By.XPath("//div[@id='submissionArea']/span[@id='submitButton']"));
                                    }
                                    catch (Exception) { }

                                    Logger.Info("Getting UserName textbox");
                                    try
                                    {
                                        userNameBox = this.driver.FindElement(By.XPath("//div[@id='userNameArea']/input[@id='userNameInput']"));
                                    }
                                    catch (Exception) { }

                                    Logger.Info("Getting Password textbox");
                                    try
                                    {
                                        passwordBox = this.driver.FindElement(By.XPath("//div[@id='passwordArea']/input[@id='passwordInput']"));
                                    }
                                    catch (Exception) { }
                                }
                                else
                                {
                                    if (loginType.Equals("F5"))
                                    {
                                        Logger.Info("Getting Login button from F5 page");
                                        try
                                        {
                                            logOnButton = this.driver.FindElement(By.XPath("//tr/td/input[@type='submit']"));
                                        }
                                        catch (Exception) { }

                                        Logger.Info("Getting UserName textbox");
                                        try
                                        {
                                            userNameBox = this.driver.FindElement(By.Name("username"));
                                        }
                                        catch (Exception) { }

                                        // With a real two-factor code, F5 types the code into the
                                        // "password" field and the account password into
                                        // "password1"; without one, "password" holds the account
                                        // password.
                                        if (!string.IsNullOrEmpty(twoFactorCode) && !twoFactorCode.ToLower().Equals("none"))
                                        {
                                            try
                                            {
                                                Logger.Info("Getting Two Factor Authentication textbox");
                                                twoFactorBox = this.driver.FindElement(By.Name("password"));
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            Logger.Info("Getting Password textbox");
                                            try
                                            {
                                                passwordBox = this.driver.FindElement(By.Name("password1"));
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                        else
                                        {
                                            Logger.Info("Getting Password textbox");
                                            try
                                            {
                                                passwordBox = this.driver.FindElement(By.Name("password"));
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            Logger.Notice("Setting UserName : " + userName);
            if (domain.Length > 0)
            {
                if (!domain.ToLower().Equals("none"))
                {
                    fullUserName = domain + @"\" + userName;
                }
                else
                    fullUserName = userName;
            }
            else
                fullUserName = userName;
            if (!string.IsNullOrEmpty(twoFactorCode))
            {
                if (!twoFactorCode.ToLower().Equals("none"))
                    fullUserName = userName;
            }
            if (domainList != null)
            {
                fullUserName = userName;
            }
            // Each fill step has its own try, so a failure typing the user name still lets the
            // password, code, domain, EULA and submit steps run; failed collects the overall
            // outcome.
            try
            {
                if (userNameBox != null)
                {
                    userNameBox.SendKeys(fullUserName);
                }
                else
                {
                    Logger.Error("UserName textbox not found");
                    Logger.Error("Make sure your Netscaler Gateway Virtual Server Portal Theme is set to either Default, X1, Greenbubble or your Custom Theme is created using one of these.");
                    failed = true;
                }
            }
            catch (Exception) { failed = true; }
            try
            {
                if (passwordBox != null)
                {
                    Logger.Notice("Setting Password : *********");
                    // The password is decrypted only for typing; the log line above shows a fixed
                    // mask instead.
                    passwordBox.SendKeys(SystemHelper.Decrypt(password));
                }
                else
                {
                    Logger.Error("Password textbox not found");
                    Logger.Error("Make sure your Netscaler Gateway Virtual Server Portal Theme is set to either Default, X1, Greenbubble or your Custom Theme is created using one of these.");
                    failed = true;
                }
            }
            catch (Exception) { failed = true; }
            try
            {
                if (!string.IsNullOrEmpty(twoFactorCode))
                {
                    if (!twoFactorCode.ToLower().Equals("none"))
                    {
                        if (twoFactorBox != null)
                        {
                            String code = twoFactorCode;
                            // Same static-or-generated handling as the AzureAD path, except the
                            // server time is read through the url argument rather than the current
                            // page address, and a failed generation sets failed but still types
                            // the stored code as it is.
                            if (TwoFactorHelper.IsDynamicCode(SystemHelper.Decrypt(code), authMode))
                            {
                                Logger.Info("Dynamic Two Factor Authentication detected");
                                DateTime serverTime = TwoFactorHelper.GetServerTime(this.driver, url);
                                String generatedCode = TwoFactorHelper.GenerateCode(SystemHelper.Decrypt(code), serverTime);
                                if (!String.IsNullOrEmpty(generatedCode))
                                {
                                    code = SystemHelper.Encrypt(generatedCode);
                                }
                                else
                                {
                                    Logger.Error("Failed to generate dynamic Two Factor Authentication password");
                                    failed = true;
                                }
                            }
                            Logger.Notice("Setting Two Factor Authentication");
                            twoFactorBox.SendKeys(SystemHelper.Decrypt(code));
                        }
                        else
                        {
                            Logger.Error("Two-factor authentication textbox not found");
                            failed = true;
                        }
                    }
                }
            }
            catch (Exception) { failed = true; }

            try
            {
                // Option text is compared with domain ignoring case, and the first equal option is
                // clicked. If the list never offers the domain, the loop keeps rescanning two
                // seconds apart until the limit and the form is submitted with whatever option was
                // already selected.
                if (domainList != null)
                {
                    Logger.Info("Setting domain: " + domain);
                    bool domainFound = false;
                    DateTime domainStart = DateTime.Now;
                    // The limit here is the instance timeoutSeconds, not the timeout parameter.
                    // The XPath ".//option" matches only the options in the domain list.
                    while (DateTime.Now.Subtract(domainStart).TotalSeconds <= timeoutSeconds)
                    {
                        foreach (IWebElement option in domainList.FindElements(By.XPath(".//option")))
                        {
                            if (!string.IsNullOrEmpty(option.Text))
                            {
                                if (option.Text.ToLower().Equals(domain.ToLower()))
                                {
                                    option.Click();
                                    Logger.Info("Domain Found and Click on it");
                                    domainFound = true;
                                    break;
                                }
                            }
                        }
                        if (domainFound)
                            break;
                        Thread.Sleep(new TimeSpan(0, 0, 2));
                    }
                }
            }
            catch { }

            try
            {
                if (eulaCheckbox != null)
                {
                    Logger.Info("Setting Terms & Conditions");
                    eulaCheckbox.Click();
                }
            }
            catch { }
            try
            {
                // Submits through JavaScript getElementById clicks: when an id is absent,
                // getElementById yields null, the script's click call throws in the page, Selenium
                // raises it here and the next id is tried. NG tries the same four ids as the
                // button lookup. F5 alone uses a native click on the element found earlier, so a
                // missing F5 button throws on null and sets failed.
                if (loginType.Equals("NG"))
                {
                    try
                    {
                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('Log_On').click()");
                    }
                    catch (Exception)
                    {
                        try
                        {
                            var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('loginBtn').click()");
                        }
                        catch (Exception)
                        {
                            try
                            {
                                var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('nsg-x1-logon-button').click()");
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('Logon').click()");
                                }
                                catch (Exception)
                                {
                                    failed = true;
                                }
                            }
                        }
                    }
                }
                else if (loginType.Equals("WI"))
                {
                    try
                    {
                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('btnLogin').click()");
                    }
                    catch (Exception)
                    {
                        failed = true;
                    }
                }
                else if (loginType.Equals("SF"))
                {
                    try
                    {
                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('loginBtn').click()");
                    }
                    catch (Exception)
                    {
                        failed = true;
                    }
                }
                else if (loginType.Equals("OKTA"))
                {
                    try
                    {
                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('okta-signin-submit').click()");
                    }
                    catch (Exception)
                    {
                        failed = true;
                    }
                }
                else if (loginType.Equals("ADFS"))
                {
                    try
                    {
                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('submitButton').click()");
                    }
                    catch (Exception)
                    {
                        failed = true;
                    }
                }
                else if (loginType.Equals("F5"))
                {
                    try
                    {
                        logOnButton.Click();
                    }
                    catch (Exception)
                    {
                        failed = true;
                    }
                }
            }
            catch (Exception)
            {
                Logger.Error("Log on button not found");
                failed = true;
            }
            return failed;
        }

        /// <summary>
        /// Waits up to timeoutSeconds for the post-login search box of the given type to become
        /// visible and returns true when it appears. NG and SF look for the same id and WI for
        /// another; the type is upper-cased before comparing, so "ng" also works here, and any
        /// other type returns false without waiting.
        /// </summary>
        internal bool IsHomePageLoaded(string loginType)
        {
            try
            {
                if (loginType.ToUpper().Equals("NG"))
                {
                    IWebElement searchBox = null;
                    try
                    {
                        // The wait throws WebDriverTimeoutException when the box stays hidden; the
                        // catch leaves searchBox null and the method falls through to false.
                        searchBox = new WebDriverWait(this.driver, new TimeSpan(0, 0, this.timeoutSeconds)).Until(ExpectedConditions.ElementIsVisible(By.Id("searchInputId")));
                    }
                    catch (Exception) { }
                    if (searchBox != null)
                        return true;
                }
                else if (loginType.ToUpper().Equals("WI"))
                {
                    IWebElement searchBox = null;
                    try
                    {
                        searchBox = new WebDriverWait(this.driver, new TimeSpan(0, 0, this.timeoutSeconds)).Until(ExpectedConditions.ElementIsVisible(By.Id("searchEntry")));
                    }
                    catch (Exception) { }
                    if (searchBox != null)
                        return true;
                }
                else if (loginType.ToUpper().Equals("SF"))
                {
                    IWebElement searchBox = null;
                    try
                    {
                        searchBox = new WebDriverWait(this.driver, new TimeSpan(0, 0, this.timeoutSeconds)).Until(ExpectedConditions.ElementIsVisible(By.Id("searchInputId")));
                    }
                    catch (Exception) { }
                    if (searchBox != null)
                        return true;
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Polls up to retries times for the resources page, using the presence of any known
        /// log-off link as the sign that sign-in finished. Each attempt first clears interstitials
        /// (client detection, already installed, desktop access, stay signed in); with no log-off
        /// link it clicks a continue-style button and waits two seconds when clickContinue found
        /// one, otherwise waits one second. Returns true only if the last lookup found a log-off
        /// link.
        /// </summary>
        internal bool WaitForResourcesPage(string loginType, Boolean clickContinue, int retries)
        {
            bool succeeded = false;
            IWebElement logOffLink = null;
            for (int attempt = 1; attempt <= retries; attempt++)
            {
                IWebElement continueButton = null;
                logOffLink = null;
                Boolean receiverDetected = ClickDetectReceiver();
                ClickAlreadyInstalled();
                ClickDesktopAccess();
                ClickStaySignedIn();
                if (clickContinue)
                {
                    try
                    {
                        continueButton = FindContinueButton();
                    }
                    catch { }
                }
                // logOffLink is reset at the top of each attempt, so only the final attempt's
                // lookup decides the result.
                logOffLink = FindLogOffLink(1);
                if (logOffLink != null)
                {
                    Logger.Notice("Successfully found Resources page");
                    break;
                }
                else
                {
                    if (continueButton != null)
                    {
                        try
                        {
                            Logger.Info("Click 'Continue' button to Get to Resource page");
                            continueButton.Click();
                            Thread.Sleep(new TimeSpan(0, 0, 2));
                        }
                        catch (Exception) { }
                    }
                    else
                    {
                        Logger.Info("Try #" + attempt + ": Still looking for resources page...");
                        Thread.Sleep(new TimeSpan(0, 0, 1));
                    }
                }
            }
            if (logOffLink != null)
            {
                return true;
            }
            return succeeded;
        }

        /// <summary>
        /// Scans every img on the page and returns the first displayed one whose alt text equals
        /// resourceName ignoring case, or null. Images whose class contains "applicationbundle" in
        /// any case are passed over; an image without a class attribute is still checked, and one
        /// that throws while being read is skipped.
        /// </summary>
        private IWebElement FindResourceImage(string resourceName)
        {
            IWebElement resource = null;
            IList<IWebElement> elements = null;
            try
            {
                elements = this.driver.FindElements(By.TagName("img"));
            }
            catch { }
            if (elements != null)
            {
                foreach (IWebElement candidate in elements)
                {
                    if (candidate != null)
                    {
                        string cssClass = string.Empty;
                        try
                        {
                            cssClass = candidate.GetAttribute("class");
                        }
                        catch { }
                        if (cssClass != null && cssClass.ToLower().Contains("applicationbundle"))
                            continue;
                        else
                        {
                            try
                            {
                                string altText = candidate.GetAttribute("alt");
                                if (altText != null)
                                {
                                    if (altText.ToLower().Equals(resourceName.ToLower()))
                                    {
                                        if (candidate.Displayed)
                                        {
                                            resource = candidate;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception) { continue; }
                        }
                    }
                }
            }
            return resource;
        }

        /// <summary>
        /// With tabName empty or "none" in any case, searches images directly. Otherwise it first
        /// clicks, through JavaScript, the first displayed anchor whose text equals tabName
        /// ignoring case, reading outerText and falling back to Text, and searches images only if
        /// that click happened; when no tab was clicked it returns null and WaitForResource tries
        /// again.
        /// </summary>
        private IWebElement FindResourceUnderTab(string resourceName, string tabName)
        {
            IWebElement resource = null;
            IList<IWebElement> elements = null;
            if (!string.IsNullOrEmpty(tabName))
            {
                if (tabName.ToLower() != "none")
                {
                    Boolean tabClicked = false;
                    try
                    {
                        elements = this.driver.FindElements((By.TagName("a")));
                    }
                    catch { }
                    if (elements != null)
                    {
                        foreach (IWebElement candidate in elements)
                        {
                            if (candidate != null)
                            {
                                try
                                {
                                    string text = candidate.GetAttribute("outerText");
                                    if (string.IsNullOrEmpty(text))
                                    {
                                        text = candidate.Text;
                                    }
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        if (text.ToUpper().Equals(tabName.ToUpper()))
                                        {
                                            if (candidate.Displayed)
                                            {
                                                var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("arguments[0].click()", candidate);
                                                tabClicked = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception) { continue; }
                            }
                        }
                    }
                    if (tabClicked)
                        resource = FindResourceImage(resourceName);
                }
                else
                    resource = FindResourceImage(resourceName);
            }
            else
                resource = FindResourceImage(resourceName);
            return resource;
        }

        /// <summary>
        /// Retries FindResourceUnderTab every two seconds until timeout seconds have passed,
        /// returning the element or null. Elapsed time is measured on the UTC clock, so local clock
        /// changes do not shorten or stretch it. With timeout 10 there are about five or six tries,
        /// depending on how long each scan takes, and each try clicks the tab again.
        /// </summary>
        internal IWebElement WaitForResource(string resourceName, string tabName, int timeout)
        {
            IWebElement resource = null;
            if (!string.IsNullOrEmpty(tabName))
            {
                if (tabName.ToLower() != "none")
                {
                    Logger.Info("Try to find '" + resourceName + "' resource under tab '" + tabName + "'");
                }
            }
            DateTime start = DateTime.UtcNow;
            while (DateTime.UtcNow.Subtract(start).TotalSeconds <= timeout)
            {
                Logger.Info("Try to find resource: " + resourceName);
                resource = FindResourceUnderTab(resourceName, tabName);
                if (resource != null)
                    break;
                Thread.Sleep(TimeSpan.FromSeconds(2));
            }
            return resource;
        }

        /// <summary>
        /// Reports whether the page shows an error message: it takes the first div whose class
        /// attribute is exactly "messageBoxContent", reads its first paragraph, and returns true
        /// after logging that text when it is non-empty. A box with extra classes, no paragraph or
        /// empty text returns false.
        /// </summary>
        private Boolean HasAlert()
        {
            Boolean alertFound = false;
            IWebElement messageBox = null;
            IWebElement messageParagraph = null;
            try
            {
                messageBox = this.driver.FindElement(By.XPath("//div[@class='messageBoxContent']"));
            }
            catch (Exception) { }
            if (messageBox != null)
            {
                try
                {
                    messageParagraph = messageBox.FindElement(By.TagName("p"));
                }
                catch (Exception) { }
                if (messageParagraph != null)
                {
                    string message = messageParagraph.Text;
                    if (!string.IsNullOrEmpty(message))
                    {
                        Logger.Error(message);
                        alertFound = true;
                    }
                }
            }
            return alertFound;
        }

        private void SignalSession()
        {
            Boolean signaled = sessionEvent.Set();
        }

        /// <summary>
        /// Polls the client windows of sessionId and accepts a disclaimer on the first window that
        /// qualifies, then returns. A window qualifies when its title contains resourceName, or,
        /// while disclaimerEnabled is true, windowTitle (unless it is "none") or a Windows sign-in
        /// title; security-warning windows are skipped. The loop makes timeout minus one passes a
        /// second apart, so timeout 1 or less does nothing. disclaimerEnabled is a copy, so
        /// clearing it here leaves the caller's flag unchanged.
        /// </summary>
        private void HandleDisclaimer(ICAClient client, string resourceName, string windowTitle, int sessionId, int disclaimerWait, int timeout, bool disclaimerEnabled)
        {
            try
            {
                for (int attempt = 1; attempt < timeout; attempt++)
                {
                    // Only processes named wfica32 or cdviewer that belong to the given session
                    // number are considered.
                    var processIds = SystemHelper.GetProcessIds(new List<string>() { "wfica32", "cdviewer" }, sessionId);
                    if (processIds.Count > 0)
                    {
                        foreach (int processId in processIds)
                        {
                            String title = SystemHelper.GetWindowTitle(processId);
                            if (!string.IsNullOrEmpty(title))
                            {
                                if (!title.ToLower().Contains("citrix receiver - security warning"))
                                {
                                    if ((disclaimerEnabled && windowTitle.ToLower() != "none" && title.ToLower().Contains(windowTitle.ToLower())) || title.ToLower().Contains(resourceName.ToLower()))
                                    {
                                        AcceptDisclaimer(client, processId, title, disclaimerWait);
                                        disclaimerEnabled = false;
                                        return;
                                    }
                                    else if (disclaimerEnabled)
                                    {
                                        if (title.ToLower().Contains("windows sign-in") || title.ToLower().StartsWith("windows logon"))
                                        {
                                            AcceptDisclaimer(client, processId, title, disclaimerWait);
                                            disclaimerEnabled = false;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    Thread.Sleep(new TimeSpan(0, 0, 1));
                }
            }
            catch { }
        }

        /// <summary>
        /// Focuses the warning window by process handle and then by title, sends "{DOWN}", waits
        /// 100 ms and sends "~" through SystemHelper.SendKeys; every failure is ignored.
        /// </summary>
        private void DismissSecurityWarning(int processId, string title)
        {
            try
            {
                Logger.Info("Citrix Receiver/Workspace - Security Warning Msg is enabled.");
                SystemHelper.SetForegroundWindow(SystemHelper.GetMainWindowHandle(processId));
                SystemHelper.ActivateWindowByTitle(title);
                SystemHelper.SendKeys("{DOWN}");
                Thread.Sleep(new TimeSpan(0, 0, 0, 0, 100));
                SystemHelper.SendKeys("~");
            }
            catch { }
        }

        /// <summary>
        /// Waits disclaimerWait seconds first, then focuses the window by process handle and by
        /// title, clicks inside its bounds and sends each configured key. For example
        /// disclaimerKeys "tab,space" sends "{TAB}" then "{SPACE}" with a second after each, and
        /// empty entries from doubled commas are dropped. It ends with a key down and key up of
        /// code 13 sent into the session through the client's keyboard, 200 ms apart; an error
        /// before that abandons the remaining steps.
        /// </summary>
        private void AcceptDisclaimer(ICAClient client, int processId, string title, int disclaimerWait)
        {
            try
            {
                Logger.Info("Disclaimer is enabled and waiting for " + disclaimerWait + " secs");
                Thread.Sleep(new TimeSpan(0, 0, disclaimerWait));
                SystemHelper.SetForegroundWindow(SystemHelper.GetMainWindowHandle(processId));
                Thread.Sleep(new TimeSpan(0, 0, 0, 0, 500));
                SystemHelper.ActivateWindowByTitle(title);
                Thread.Sleep(new TimeSpan(0, 0, 0, 0, 500));
                SystemHelper.ClickWindow(SystemHelper.GetWindowBounds(processId), title);
                Thread.Sleep(new TimeSpan(0, 0, 1));
                var keys = this.disclaimerKeys.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (keys != null)
                {
                    if (keys.Length > 0)
                    {
                        foreach (string key in keys)
                        {
                            Logger.Info("Sendkey : " + key.ToUpper());
                            SystemHelper.SendKeys("{" + key.ToUpper() + "}");
                            Thread.Sleep(new TimeSpan(0, 0, 1));
                        }
                    }
                }
                try
                {
                    client.Session.Keyboard.SendKeyDown(13);
                    Thread.Sleep(new TimeSpan(0, 0, 0, 0, 200));
                    client.Session.Keyboard.SendKeyUp(13);
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Waits for the launched resource's window among the client processes of sessionId and
        /// treats the launch as done once that window is active. Each pass checks for a page alert,
        /// which ends the wait, then scans client windows until one matches windowTitle (unless
        /// "none") or resourceName; meanwhile a sign-in window gets the pending disclaimer and
        /// security warnings are dismissed. Success logs the launch time, optionally saves a
        /// screenshot and holds the session for timeout seconds; the session is logged off at the
        /// end either way.
        /// </summary>
        private void WaitForSessionWindow(ICAClient client, string resourceName, string windowTitle, int sessionId, int timeout, bool disclaimerEnabled, int disclaimerWait, DateTime launchStart, bool screenshotOnSuccess)
        {
            bool windowFound = false;
            bool sessionActive = false;
            // Keeps the caller's disclaimer setting for the launch-time calculation, since
            // disclaimerEnabled itself is cleared once a disclaimer has been accepted.
            bool hadDisclaimer = disclaimerEnabled;
            int foundProcessId = default(int);
            string foundTitle = string.Empty;
            int attempt = 1;
            Boolean screenshotTaken = false;
            Logger.Info("Looking for a Session, time out is " + timeout + " seconds.");
            // The do-while runs once and then while attempt < timeout, so timeout 60 gives 59
            // passes of about a second plus scan time, and timeout 1 or less gives a single pass.
            do
            {
                // An alert ends the wait and takes the failure path, which saves a screenshot
                // unless one was already taken.
                if (HasAlert())
                {
                    Logger.Error("Alerts found");
                    break;
                }
                if (!windowFound)
                {
                    var processIds = SystemHelper.GetProcessIds(new List<string>() { "wfica32", "cdviewer" }, sessionId);
                    if (processIds.Count > 0)
                    {
                        foreach (int processId in processIds)
                        {
                            string title = SystemHelper.GetWindowTitle(processId);
                            Logger.Info("Found process title is: " + title + " and Given window title is: " + windowTitle + " and Given resource name is: " + resourceName);
                            if ((windowTitle.ToLower() != "none" && title.ToLower().Contains(windowTitle.ToLower())) || title.ToLower().Contains(resourceName.ToLower()))
                            {
                                Logger.Notice("Session is connected");
                                if (disclaimerEnabled)
                                {
                                    AcceptDisclaimer(client, processId, title, disclaimerWait);
                                    disclaimerEnabled = false;
                                }
                                windowFound = true;
                                foundProcessId = processId;
                                foundTitle = title;
                                break;
                            }
                            else
                            {
                                if (disclaimerEnabled)
                                {
                                    if (title.ToLower().Contains("windows sign-in") || title.ToLower().StartsWith("windows logon"))
                                    {
                                        AcceptDisclaimer(client, processId, title, disclaimerWait);
                                        disclaimerEnabled = false;
                                    }
                                }
                                if (title.ToLower().Contains("citrix receiver - security warning") || title.ToLower().Contains("citrix workspace - security warning"))
                                {
                                    DismissSecurityWarning(processId, title);
                                }
                                // A client window whose title ends in "remote" but names neither
                                // the expected window nor the resource is captured with
                                // SaveScreenshot(true), and screenshotTaken keeps the failure path
                                // from saving a second one.
                                if (!string.IsNullOrEmpty(title))
                                {
                                    if (title.ToLower().EndsWith("remote"))
                                    {
                                        if (!title.ToLower().Contains(windowTitle.ToLower()))
                                        {
                                            if (!title.ToLower().Contains(resourceName.ToLower()))
                                            {
                                                SystemHelper.SaveScreenshot(true);
                                                screenshotTaken = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                        Logger.Info("Neither wfica32 or cdviewer processes found for session: " + sessionId);
                }
                // Once a window has matched, later passes skip the scan and only test whether that
                // process's window is active.
                if (windowFound)
                {
                    if (SystemHelper.IsWindowActive(foundProcessId))
                    {
                        sessionActive = true;
                        break;
                    }
                }
                Logger.Info("Try #" + attempt + ": Waiting to find a Session");
                Thread.Sleep(new TimeSpan(0, 0, 1));
                attempt++;
            }
            while (attempt < timeout);
            if (sessionActive)
            {
                SystemHelper.RefreshForeground();
                Logger.Info("Title is " + foundTitle);
                double launchSeconds = SystemHelper.ComputeLaunchTime(launchStart, DateTime.Now, hadDisclaimer, disclaimerWait);
                Logger.Notice("Time taken to launch App is: " + launchSeconds + " sec(s)");
                if (screenshotOnSuccess)
                    SystemHelper.SaveScreenshot(false);
                // A successful run keeps the session open for timeout more seconds before the
                // log-off below.
                Thread.Sleep(new TimeSpan(0, 0, timeout));
            }
            else
            {
                Logger.Error("Unable to successfully launched " + resourceName);
                if (!screenshotTaken)
                    SystemHelper.SaveScreenshot(false);
            }
            LogOffSession(client, foundProcessId);
        }

        /// <summary>
        /// Sends a log-off to the client's session and, if the client still reports a connection
        /// afterwards, disconnects it; errors are swallowed.
        /// </summary>
        private void LogOffSession(ICAClient client, int processId)
        {
            try
            {
                client.Logoff();
                if (client.IsConnected())
                    client.Disconnect();
            }
            catch { }
        }

        /// <summary>
        /// Confirms a launch through the client's CCM session enumeration in stages, each with its
        /// own retry loop: wait for at least one session, monitor the first and wait for it to
        /// connect, handle a disclaimer, wait for a primary server address, then wait for the
        /// resource's window to be active. A page alert or a failed stage logs an error and saves a
        /// screenshot unless one was already taken. Once connected, whatever later stages find, it
        /// idles idleSeconds and logs off every enumerated session.
        /// </summary>
        private void MonitorCcmSession(ICAClient client, string resourceName, string windowTitle, int sessionId, int logOffTimeout, int timeout, int idleSeconds, bool disclaimerEnabled, int disclaimerWait, DateTime launchStart, string icaFile, bool screenshotOnSuccess)
        {
            int sessionCount = 0;
            int enumHandle = 0;
            string serverAddress = string.Empty;
            string sessionName = string.Empty;
            bool alertFound = false;
            bool serverScreenshotTaken = false;
            bool resourceScreenshotTaken = false;
            Logger.Info("Looking for a Session, time out is " + timeout + " seconds.");
            int sessionAttempt = 0;
            do
            {
                alertFound = HasAlert();
                if (alertFound)
                    break;
                // When sessions are found the loop breaks before CloseEnumHandle, keeping the
                // handle open for GetEnumNameByIndex and LogOffAllSessions, which closes it. A
                // pass that finds none closes its handle before retrying, and the loop makes
                // timeout passes starting from 0, one second apart.
                enumHandle = client.EnumerateCCMSessions();
                sessionCount = client.GetEnumNameCount(enumHandle);
                if (sessionCount > 0)
                    break;
                client.CloseEnumHandle(enumHandle);
                Logger.Info("Try #" + sessionAttempt + ": Waiting to find a Session");
                Thread.Sleep(new TimeSpan(0, 0, 1));
                sessionAttempt++;
            }
            while (sessionAttempt < timeout);
            if (alertFound)
            {
                Logger.Error("Alerts found");
                SystemHelper.SaveScreenshot(false);
            }
            else
            {
                if (sessionCount == 0)
                {
                    Logger.Error("There is no server connection and sessions. We are unable to confirm if session launched successfully for " + resourceName + ". Check the web frontend (e.g Storefront) logs for any errors. You can also manually try launching " + resourceName + " to see the error being generated.");
                    SystemHelper.SaveScreenshot(false);
                }
                else
                {
                    if (sessionCount >= 1)
                    {
                        Logger.Notice("Session found " + sessionCount);
                        Logger.Notice("Waiting for an Active Connection, time out is " + timeout + " seconds.");
                        sessionName = client.GetEnumNameByIndex(enumHandle, 0);
                        // Only the first enumerated session is monitored, so IsConnected and the
                        // session string and counter reads below refer to it.
                        client.StartMonitoringCCMSession(sessionName, true);
                        bool connected = false;
                        int connectAttempt = 1;
                        // The connection poll starts at 1 and stops when the counter reaches
                        // timeout, so timeout 60 gives 59 checks one second apart.
                        do
                        {
                            Logger.Info("Try #" + connectAttempt + ": Waiting for a connection");
                            connected = client.IsConnected();
                            if (connected)
                            {
                                Logger.Notice("Session is connected");
                                break;
                            }
                            connectAttempt++;
                            Thread.Sleep(TimeSpan.FromSeconds(1));
                        }
                        while (connectAttempt < timeout);
                        if (connected)
                        {
                            if (disclaimerEnabled)
                                HandleDisclaimer(client, resourceName, windowTitle, sessionId, disclaimerWait, timeout, disclaimerEnabled);
                            Logger.Info("Looking for an active XenApp Server for " + resourceName);
                            // Server polling gets timeout/3 attempts with a floor of 30, three
                            // seconds apart. Timeout 60 gives 20, raised to 30, and since the
                            // do-while stops when the counter reaches that number it makes 29
                            // tries, about 87 seconds; timeout 150 gives 50 and 49 tries.
                            int serverRetries = timeout / 3;
                            if (serverRetries < 30)
                                serverRetries = 30;
                            int serverAttempt = 1;
                            do
                            {
                                Logger.Info("Try #" + serverAttempt + ": Waiting to find an active XenApp Server for " + resourceName);
                                try
                                {
                                    serverAddress = client.GetSessionString(ICASessionString.ICASessionString_PRIMARY_SERVER_ADDRESS);
                                }
                                catch (Exception) { Logger.Error(client.GetErrorMessage(client.GetLastError())); }
                                if (!string.IsNullOrEmpty(serverAddress))
                                {
                                    Logger.Notice("The AppServer is " + serverAddress);
                                    Logger.Notice("Number of sessions found is " + sessionCount);
                                    Logger.Notice("Found an active XenApp Server for " + resourceName);
                                    break;
                                }
                                // While no address is known, client windows whose titles end in
                                // "remote" without naming the expected window or resource are
                                // captured, and serverScreenshotTaken stops the failure path from
                                // saving another.
                                if (string.IsNullOrEmpty(serverAddress))
                                {
                                    var processIds = SystemHelper.GetProcessIds(new List<string>() { "wfica32", "cdviewer" }, sessionId);
                                    if (processIds.Count > 0)
                                    {
                                        foreach (int processId in processIds)
                                        {
                                            String title = SystemHelper.GetWindowTitle(processId);
                                            if (!string.IsNullOrEmpty(title))
                                            {
                                                if (title.ToLower().EndsWith("remote"))
                                                {
                                                    if (!title.ToLower().Contains(windowTitle.ToLower()))
                                                    {
                                                        if (!title.ToLower().Contains(resourceName.ToLower()))
                                                        {
                                                            SystemHelper.SaveScreenshot(true);
                                                            serverScreenshotTaken = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                serverAttempt++;
                                Thread.Sleep(TimeSpan.FromSeconds(3));
                            }
                            while (serverAttempt < serverRetries);
                            if (!string.IsNullOrEmpty(serverAddress))
                            {
                                SystemHelper.RefreshForeground();
                                int resourceAttempt = 1;
                                bool resourceFound = false;
                                do
                                {
                                    if (HasAlert())
                                    {
                                        Logger.Error("Alerts found");
                                        break;
                                    }
                                    var processIds = SystemHelper.GetProcessIds(new List<string>() { "wfica32", "cdviewer" }, sessionId);
                                    if (processIds.Count > 0)
                                    {
                                        foreach (int processId in processIds)
                                        {
                                            string title = SystemHelper.GetWindowTitle(processId);
                                            int foregroundProcessId = SystemHelper.GetForegroundProcessId();
                                            string foregroundTitle = SystemHelper.GetForegroundWindowTitle();
                                            Logger.Info("Found process title is: " + title + " and Given window title is: " + windowTitle + " and Given resource name is: " + resourceName);
                                            Logger.Info("Found Citrix Receiver/Workspace App process PID is: " + processId + " and ForeGround window PID is: " + foregroundProcessId + " and ForeGround window title is: " + foregroundTitle);
                                            if ((windowTitle.ToLower() != "none" && title.ToLower().Contains(windowTitle.ToLower())) || title.ToLower().Contains(resourceName.ToLower()))
                                            {
                                                if (SystemHelper.IsWindowActive(processId))
                                                {
                                                    resourceFound = true;
                                                    break;
                                                }
                                                // A matching window that is not active yet moves
                                                // straight to the next process, skipping the warning
                                                // and screenshot checks for it.
                                                continue;
                                            }
                                            else if (foregroundProcessId == processId)
                                            {
                                                // When the window's own title does not match but it
                                                // is the foreground window with a title ending in
                                                // "\remote", the foreground title is matched
                                                // instead, and a match still has to be active to
                                                // count.
                                                if (foregroundTitle.ToLower().EndsWith("\\remote"))
                                                {
                                                    title = foregroundTitle;
                                                    if (((windowTitle.ToLower() != "none" && title.ToLower().Contains(windowTitle.ToLower())) || title.ToLower().Contains(resourceName.ToLower())) && SystemHelper.IsWindowActive(processId))
                                                    {
                                                        resourceFound = true;
                                                        break;
                                                    }
                                                    continue;
                                                }
                                            }
                                            if (title.ToLower().Contains("citrix receiver - security warning") || title.ToLower().Contains("citrix workspace - security warning"))
                                            {
                                                DismissSecurityWarning(processId, title);
                                            }
                                            if (!string.IsNullOrEmpty(title))
                                            {
                                                if (title.ToLower().EndsWith("remote"))
                                                {
                                                    if (!title.ToLower().Contains(windowTitle.ToLower()))
                                                    {
                                                        if (!title.ToLower().Contains(resourceName.ToLower()))
                                                        {
                                                            SystemHelper.SaveScreenshot(true);
                                                            resourceScreenshotTaken = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                        Logger.Info("Neither wfica32 or cdviewer processes found for session: " + sessionId);
                                    if (resourceFound)
                                        break;
                                    Logger.Info("Try #" + resourceAttempt + ": Waiting to find a launched resource");
                                    Thread.Sleep(new TimeSpan(0, 0, 1));
                                    resourceAttempt++;
                                }
                                while (resourceAttempt < timeout);
                                if (resourceFound)
                                {
                                    SystemHelper.RefreshForeground();
                                    // disclaimerEnabled still holds the caller's value here,
                                    // because HandleDisclaimer received a copy, so the launch time
                                    // uses the setting the method was called with.
                                    double launchSeconds = SystemHelper.ComputeLaunchTime(launchStart, DateTime.Now, disclaimerEnabled, disclaimerWait);
                                    Logger.Notice("Time taken to launch App is: " + launchSeconds + " sec(s)");
                                    Logger.Notice("Session ID: " + sessionName);
                                    Logger.Notice("Active XenApp Server is: " + serverAddress);
                                    if (screenshotOnSuccess)
                                        SystemHelper.SaveScreenshot(false);
                                    // Counters are read only after the session has been held open
                                    // for timeout seconds.
                                    Thread.Sleep(new TimeSpan(0, 0, timeout));
                                    LogSessionCounters(client);
                                }
                                else
                                {
                                    Logger.Error("Unable to confirm '" + resourceName + "' is launched in this session.");
                                    if (!resourceScreenshotTaken)
                                        SystemHelper.SaveScreenshot(false);
                                }
                            }
                            else
                            {
                                // Without a server address the error names the server read from
                                // the ICA file, when one can be read, so the launch can be traced
                                // on that server.
                                string publishedServer = SystemHelper.GetServerFromIcaFile(icaFile);
                                string serverText = !string.IsNullOrEmpty(publishedServer) ? " from published Server " + publishedServer : string.Empty;
                                Logger.Error("We are unable to confirm if session launched successfully for " + resourceName + serverText + ". Check the web frontend (e.g Storefront) logs for any errors. You can also manually try launching " + resourceName + " to see the error being generated.");
                                if (!serverScreenshotTaken)
                                    SystemHelper.SaveScreenshot(false);
                            }
                            Logger.Info("Session is idle for " + idleSeconds + " secs before logoff");
                            // Runs on every connected path, including failed server or resource
                            // checks, and passes the enumeration handle and count from the first
                            // stage so every session found then is logged off.
                            Thread.Sleep(new TimeSpan(0, 0, idleSeconds));
                            LogOffAllSessions(client, sessionCount, enumHandle, logOffTimeout);
                        }
                        else
                        {
                            Logger.Error("Unable to connect that session launched for " + resourceName);
                            SystemHelper.SaveScreenshot(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs the monitored session's byte, frame and error counters, plus average and last
        /// latency when the client version is above 2.2. A null client or session logs nothing, and
        /// any exception stops the remaining counters.
        /// </summary>
        private void LogSessionCounters(ICAClient client)
        {
            try
            {
                if (client != null)
                {
                    if (client.Session != null)
                    {
                        string version = client.Version;
                        if (version != null)
                        {
                            string[] versionParts = version.Split(new char[] { '.' });
                            // Only the first two dot-separated parts are read. For example,
                            // "14.1.2" gives major 14 and minor 1, which reads the latency
                            // counters because the version is above 2.2. A part that is not a
                            // number throws, and the outer catch then skips all counters.
                            int major = versionParts.Length > 0 ? Convert.ToInt32(versionParts[0]) : 0;
                            int minor = versionParts.Length > 1 ? Convert.ToInt32(versionParts[1]) : 0;
                            if (major > 2 || (major == 2 && minor > 2))
                            {
                                Logger.Info("SessionAverageLatency: " + client.GetSessionCounter(ICASessionCounter.ICASessionCounter_AVG_LATENCY));
                                Logger.Info("SessionLastLatency: " + client.GetSessionCounter(ICASessionCounter.ICASessionCounter_LAST_RTT));
                            }
                        }
                        Logger.Info("SessionIncomingBytes: " + client.GetSessionCounter(ICASessionCounter.ICASessionCounter_INBYTES));
                        Logger.Info("SessionOutgoingBytes: " + client.GetSessionCounter(ICASessionCounter.ICASessionCounter_OUTBYTES));
                        Logger.Info("SessionIncomingFrames: " + client.GetSessionCounter(ICASessionCounter.ICASessionCounter_INFRAMES));
                        Logger.Info("SessionOutgoingFrames: " + client.GetSessionCounter(ICASessionCounter.ICASessionCounter_OUTFRAMES));
                        Logger.Info("SessionIncomingErrors: " + client.GetSessionCounter(ICASessionCounter.ICASessionCounter_INERRORS));
                        Logger.Info("SessionOutgoingErrors: " + client.GetSessionCounter(ICASessionCounter.ICASessionCounter_OUTERRORS));
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Logs off each enumerated session by attaching to it by name, sending Logoff and
        /// detaching, then closes the enumeration handle and polls the session count every three
        /// seconds until it reaches zero. A failure on one session is skipped so the others are
        /// still logged off. A sessionCount below 1 does nothing at all, including leaving the
        /// handle open.
        /// </summary>
        private void LogOffAllSessions(ICAClient client, int sessionCount, int enumHandle, int logOffTimeout)
        {
            if (sessionCount >= 1)
            {
                for (int index = 0; index < sessionCount; index++)
                {
                    try
                    {
                        string name = client.GetEnumNameByIndex(enumHandle, index);
                        client.StartMonitoringCCMSession(name, true);
                        client.Logoff();
                        client.StopMonitoringCCMSession(name);
                    }
                    catch { }
                }
                int closeResult = client.CloseEnumHandle(enumHandle);
                Logger.Info("Waiting for session to Logoff, timeout is " + logOffTimeout + " seconds");
                // Polling gets logOffTimeout/3 tries with a floor of 10, three seconds apart:
                // logOffTimeout 60 gives 20 tries, up to about 60 seconds, and 15 gives 5, raised
                // to 10. A failed re-enumeration keeps the previous count.
                int retries = logOffTimeout / 3;
                if (retries < 10)
                    retries = 10;
                int attempt;
                for (attempt = 1; attempt <= retries; attempt++)
                {
                    Logger.Info("Waiting for session to Logoff.");
                    Thread.Sleep(new TimeSpan(0, 0, 3));
                    try
                    {
                        enumHandle = client.EnumerateCCMSessions();
                        sessionCount = client.GetEnumNameCount(enumHandle);
                        client.CloseEnumHandle(enumHandle);
                    }
                    catch { }
                    Logger.Info("Number of sessions found after logoff sent " + sessionCount);
                    if (sessionCount == 0)
                        break;
                }
                // After a full loop attempt equals retries plus one, so this branch runs only when
                // the count never reached zero; the client is then disconnected if it still
                // reports a connection.
                if (sessionCount >= 1 && attempt >= retries)
                {
                    Logger.Warning("Session is still connected, sending the Disconnect command");
                    try
                    {
                        if (client.IsConnected())
                            client.Disconnect();
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Clicks the first present log-off control among seven ids through JavaScript, each tried
        /// only when the previous script throws because its element is absent, then waits for the
        /// page to lose every known log-off link. That wait checks once per second for up to
        /// logOffTimeout passes and adds two seconds after the links disappear; if nothing was
        /// clicked it returns at once. All errors are swallowed.
        /// </summary>
        internal void LogOffWebPortal(int logOffTimeout)
        {
            bool logOffClicked = false;
            try
            {
                Logger.Info("Getting log off link");
                try
                {
                    var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('menuLogOffBtn').click()");
                    logOffClicked = true;
                }
                catch (Exception)
                {
                    try
                    {
                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('logoffLink').click()");
                        logOffClicked = true;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('userdetails-logoff').click()");
                            logOffClicked = true;
                        }
                        catch (Exception)
                        {
                            try
                            {
                                var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('wscLink').click()");
                                logOffClicked = true;
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('id_LogOff').click()");
                                    logOffClicked = true;
                                }
                                catch (Exception)
                                {
                                    try
                                    {
                                        var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('logoutAreaLogoutLink').click()");
                                        logOffClicked = true;
                                    }
                                    catch (Exception)
                                    {
                                        try
                                        {
                                            var clickResult = ((IJavaScriptExecutor)this.driver).ExecuteScript("window.document.getElementById('dropdownLogOffBtn').click()");
                                            logOffClicked = true;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (logOffClicked)
                {
                    for (int attempt = 1; attempt <= logOffTimeout; attempt++)
                    {
                        if (FindLogOffLink(1) == null)
                        {
                            Thread.Sleep(new TimeSpan(0, 0, 2));
                            break;
                        }
                        Thread.Sleep(new TimeSpan(0, 0, 1));
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the first element found among the known log-off ids, tried in list order, or
        /// null. attempts repeats the whole scan with no pause in between, and WaitForResourcesPage
        /// and LogOffWebPortal both pass 1.
        /// </summary>
        private IWebElement FindLogOffLink(int attempts = 1)
        {
            IWebElement logOffLink = null;
            List<string> linkIds = new List<string>() { "logoffLink", "userdetails-logoff", "wscLink", "id_LogOff", "logoutAreaLogoutLink", "menuLogOffBtn", "dropdownLogOffBtn" };
            for (int attempt = 1; attempt <= attempts; attempt++)
            {
                foreach (string linkId in linkIds)
                {
                    try
                    {
                        logOffLink = this.driver.FindElement(By.Id(linkId.Trim()));
                        if (logOffLink != null)
                            break;
                    }
                    catch (Exception) { }
                }
                if (logOffLink != null)
                {
                    break;
                }
            }
            return logOffLink;
        }
        /// <summary>
        /// Quit ends the WebDriver session and closes its browser windows; a driver that was never
        /// created is skipped and errors are ignored.
        /// </summary>
        internal void CloseBrowser()
        {
            try
            {
                if (this.driver != null)
                {
                    this.driver.Quit();
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Kills every process named ChromeDriver on the local machine, not only one tied to this
        /// instance, waiting up to 10 seconds for each to exit, then calls
        /// SystemHelper.KillBrowserProcesses. An exception stops the loop over the remaining
        /// processes, but the browser cleanup sits outside the try and still runs.
        /// </summary>
        internal void KillChromeDriverProcesses()
        {
            string processName = "ChromeDriver";
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                foreach (Process process in processes)
                {
                    if (process != null)
                    {
                        if (!process.HasExited)
                            process.Kill();
                    }
                    bool exited = process.WaitForExit(10000);
                }
            }
            catch (Exception) { }
            SystemHelper.KillBrowserProcesses();
        }
    }
}
