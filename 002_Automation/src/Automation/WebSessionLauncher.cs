/*
 * Drives a Chrome browser through Selenium to sign in to a web portal, open a published resource
 * and watch the remote session it starts, logging each step through Log. TryInitialize must
 * succeed first, because every other page method works on the shared _webDriver it creates.
 * DetectLoginPage returns a form-type code that SubmitUserCredentials uses to choose its element
 * locators, and WaitForResourceElement returns the tile element that ProcessResource clicks.
 * ProcessResource then either hands a downloaded ICA file to the ICA client and watches its CCM
 * sessions, or watches session windows by process and title; both paths end by logging the session
 * off. LogOffPortal, QuitDriver and KillChromeDriverProcesses tear down the portal session, the
 * driver and its processes, and most lookups retry in short loops and swallow exceptions, so a
 * missing element usually shows up as a null, a false or a logged error.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Remote;
using OpenQA.Selenium.Support.UI;
using OpenQA.Selenium.Interactions;
using WFICALib;
using zenroTia.Common.Utilities;

namespace Automation
{
  /// <summary>
  /// One instance holds one driver session; the four settings come from the constructor and
  /// _webDriver is set by TryInitialize, after which the page methods can be called in turn.
  /// </summary>
  internal class WebSessionLauncher
  {
    /// <summary>
    /// Null until TryInitialize succeeds; every page method dereferences it, so they must run after
    /// a successful TryInitialize.
    /// </summary>
    IWebDriver _webDriver = null;
    /// <summary>
    /// Only SetWIVCEvent reads this handle.
    /// </summary>
    AutoResetEvent _autoEventWIVC = null;

    string _browserName = string.Empty;
    string _driverPath = string.Empty;
    /// <summary>
    /// Seconds that SubmitUserCredentials keeps rescanning the domain dropdown for a matching
    /// option; the 15 is always replaced by the constructor argument.
    /// </summary>
    int _domainPathTimeOut = 15;
    /// <summary>
    /// Comma-separated key names that EnableOnScreenKeyboard sends one by one, each uppercased and
    /// wrapped in braces, e.g. "tab,enter" is sent as {TAB} and then {ENTER}.
    /// </summary>
    string _warningList = string.Empty;

    /// <summary>
    /// Private, so every instance goes through the four-argument constructor and starts with all
    /// settings filled in.
    /// </summary>
    WebSessionLauncher() { /* Prevent no arg constructor */ }

    /// <summary>
    /// Only stores the settings; no driver or browser is created until TryInitialize runs.
    /// </summary>
    public WebSessionLauncher(string driverPath, string browserName, int domainPathTimeOut, string warningList)
    {
        _browserName = browserName;
        _driverPath = driverPath;
        _domainPathTimeOut = domainPathTimeOut;
        _warningList = warningList;
    }

    /// <summary>
    /// Returns true only when the browser name is exactly "chrome" (case-sensitive),
    /// ChromeDriver.exe exists in _driverPath and the remote session is created; any other browser
    /// name returns false without logging anything.
    /// </summary>
    public bool TryInitialize()
    {
        try
        {
            if(_browserName.Equals(@"chrome"))
            {
                Log.Info(@"Checking for ChromeDriver executable", false);
                // A missing executable falls through to the error log below and then to the false
                // return.
                if (CheckFileExists(_driverPath, @"ChromeDriver.exe"))
                {
                    Log.Info(@"Creating " + _browserName + @" object", false);
                    // start-maximized opens the window full size, --no-sandbox turns off Chrome's
                    // process sandbox, and excluding disable-default-apps removes that switch from
                    // the command line the driver would otherwise add.
                    ChromeOptions options = new ChromeOptions();
                    options.AddExcludedArgument(@"disable-default-apps");
                    options.AddArgument(@"start-maximized");
                    options.AddArguments(@"--no-sandbox");

                    // No driver process is started here: the session is requested from whatever
                    // listens on localhost port 9515, the ChromeDriver default port, so the file
                    // check above only confirms the executable is present and the driver must
                    // already be running.
                    _webDriver = new OpenQA.Selenium.Remote.RemoteWebDriver(new System.Uri(@"http://localhost:9515"), options);
                    return true;
                }
                Log.Error(_browserName + @" Web Driver executable is not found at " + _driverPath, false);
            }
            return false;
        }
        catch (Exception ex)
        {
            // Failures while creating the session, such as nothing listening on the port, end here
            // and return false with the exception text logged.
            Log.Error(@"Initialize WebDriver falied for Browser " + _browserName + @" & Driver Path is " + _driverPath + @".", false);
            Log.Error(ex.ToString(), false);
            return false;
        }
    }

    private bool CheckFileExists(string driverPath, string driverExe)
    {
        try
        {
            // Joins the folder and file with a backslash, e.g. driverPath C:\drivers gives
            // C:\drivers\ChromeDriver.exe; any exception is treated as the file not existing.
            return File.Exists(driverPath + @"\" + driverExe);
        }
        catch (Exception)
        {
        }

        return false;
    }

    /// <summary>
    /// Navigates to url, brings Chrome to the front if another window is active, then waits for the
    /// page to finish loading; any exception, including a null _webDriver when TryInitialize has
    /// not run, returns false.
    /// </summary>
    public bool OpenBrowser(string url, int openBrwsrTimeOut)
    {
        try
        {
            _webDriver.Url = url;

            // The active window title is compared by its end, case-insensitively, so a title
            // ending in "chrome" counts as already focused; a null title skips the activation
            // step.
            string browserName = WindowHelper.GetActiveWindowName();
            if(browserName != null)
            {
                if(!browserName.ToLower().EndsWith(@"chrome"))
                    WindowHelper.ActivateBrowserWindow(@"chrome");
            }

            // openBrwsrTimeOut is in seconds and bounds only the readyState wait, not the
            // navigation above.
            return WaitForPageLoad(openBrwsrTimeOut);
        }
        catch (Exception ex)
        {
            Log.Error(@"OpenBrowser Failed: " + ex.Message, false);
            return false;
        }
    }

    /// <summary>
    /// Polls document.readyState through WebDriverWait until it reads "complete" or
    /// openBrwsrTimeOut seconds pass; returns false on timeout and also whenever any poll threw,
    /// since status is never set back to true once cleared.
    /// </summary>
    public bool WaitForPageLoad(int openBrwsrTimeOut)
	{
        //Define a return status
        bool status = true;
        //The max amount of time to wait
        TimeSpan waitTimeout = new TimeSpan(0, 0, openBrwsrTimeOut);
        //So we can explicitly wait so long for ready state complete
        WebDriverWait wait = new WebDriverWait(_webDriver, waitTimeout);
        //Wait for the ready state of complete
        try
        {
            IJavaScriptExecutor jsDriver = _webDriver as IJavaScriptExecutor;
            if (jsDriver == null)
            {
                Log.Error(@"Driver must support javascript execution", false);
                return status;
            }
            // The lambda's true return ends the wait; an exception whose message says the browser
            // or window is gone also returns true so polling stops early, with status already set
            // to false.
            bool par = wait.Until(currentDriver =>
            {
                try
                {
                    //Loop to see if the document is complete
                    return jsDriver.ExecuteScript(@"if (document.readyState) return document.readyState;").ToString().ToLower() == @"complete";
                }
                catch (InvalidOperationException e)
                {
                    // Cleared before the message test, so even an exception that keeps polling
                    // marks the final result as failed.
                    status = false;
                    //Window is no longer available
                    return e.Message.ToLower().Contains(@"unable to get browser");
                }
                catch (WebDriverException e)
                {
                    status = false;
                    //Browser is no longer available
                    return e.Message.ToLower().Contains(@"unable to connect");
                }
                catch (Exception)
                {
                    // Any other error keeps polling until the timeout but still makes the method
                    // return false.
                    status = false;
                    return false;
                }
            });
        }
        catch (WebDriverTimeoutException)
        {
            // WebDriverWait throws this when the limit passes without the lambda returning true;
            // e.g. openBrwsrTimeOut 30 gives a 30-second limit.
            Log.Error(@"Waiting for Page Load has timed out.", false);
            status = false;
        }
        catch
        {
            status = false;
        }
        return status;
    }

    /// <summary>
    /// Makes up to `seconds` tries and returns "NG", "SF", "OKTA", "ADFS", "F5", "AzureAD" or
    /// "unknown"; each try clears interstitial pages, probes every form's login button and user
    /// name box, and stops at the first form with both present. `seconds` is a try count, not wall
    /// time: each failed try sleeps at least a second on top of its lookups, and zero or fewer
    /// tries return "unknown" at once.
    /// </summary>
    public string DetectLoginPage(bool clickContinue, int seconds)
    {
        // Stays true once the detect link has been clicked, so later tries no longer look for that
        // link.
        bool gotRsrcPge = false;
        string clientType = @"unknown";

        Log.Info(@"Detecting login page.", false);
        for (int sec = 1; sec <= seconds; sec++)
        {
            //Detect Receiver or Workspace link for ChromeOS
            if (!gotRsrcPge)
                gotRsrcPge = CheckAndConfirmDetectWorkspace();

            // Runs on every try after the detect link was clicked, because the already-installed
            // prompt can appear on a later try.
            if (gotRsrcPge)
                CheckWorkspaceAlreadyInstalled();

            // These two clicks run on every try before any probing, so a page offering them is
            // moved past before the form checks below.
            NetScalerSwitchToUserNameAndPasswrd();
            StoreFrontCompanyPromptSignInBtn();

            //NetScaler Login: Netscaler Gateway
            IWebElement NGLogonBtn = null;
            IWebElement NGuserNameTB = null;

            //NetScaler Login: StoreFront
            IWebElement SFLogonBtn = null;
            IWebElement SFuserNameTB = null;

            //NetScaler Login: Okta identity Provider
            IWebElement OKTALogonBtn = null;
            IWebElement OKTAuserNameTB = null;

            //NetScaler Login: ADFS identity Provider
            IWebElement ADFSLogonBtn = null;
            IWebElement ADFSuserNameTB = null;

            //NetScaler Login: F5 identity Provider
            IWebElement F5LogonBtn = null;
            IWebElement F5userNameTB = null;

            //NetScaler Login: Azure AD identity provider
            IWebElement AzureADSumbitBtn = null;
            IWebElement AzureADuserNameTB = null;

            //NetScaler Login: Continue detection to Get to Login possible IdPs
            IWebElement continueBtn = null;

            //NetScaler Gateway
            try{
                // Three locators are tried in order; each moves to the next only when FindElement
                // throws, and when all three throw the button stays null.
                NGLogonBtn = _webDriver.FindElement(By.Id(@"Log_On"));
            }catch (Exception){
                try{
                    NGLogonBtn = _webDriver.FindElement(By.XPath(
                        @"//a[@id='loginBtn']"));
                }catch (Exception){
                    //X1 Netscaler login button
                    try{
                        NGLogonBtn = _webDriver.FindElement(By.Id(
                            @"nsg-x1-logon-button"));
                    }catch (Exception){ }
                }
            }

            //NetScaler Login: Netscaler Gateway user name textbox
            try{
                // An id containing spaces is passed as written; the fallback by name "login" runs
                // only if it is not found.
                NGuserNameTB = _webDriver.FindElement(
                    By.Id(@"Enter user name"));
            }catch (Exception){
                try{
                    NGuserNameTB = _webDriver.FindElement(By.Name(@"login"));
                }catch (Exception) { }
            }

            //StoreFront
            try{
                SFLogonBtn = _webDriver.FindElement(By.Id(@"loginBtn"));
            }catch (Exception){
                try{
                    SFLogonBtn = _webDriver.FindElement(
                        By.Id(@"ws-credentials-submit"));
                }catch (Exception) { }
            }

            //StoreFront user name textbox
            try{
                // SF and F5 both look up the name "username", so on one page both user name boxes
                // are the same element.
                SFuserNameTB = _webDriver.FindElement(By.Name(@"username"));
            }catch (Exception) { }

            //Okta
            try{
                OKTALogonBtn = _webDriver
                    .FindElement(By.Id(@"okta-signin-submit"));
            }catch (Exception) { }

            //Okta user name textbox
            try{
                OKTAuserNameTB = _webDriver
                    .FindElement(By.Id(@"okta-signin-username"));
            }catch (Exception) { }

            //ADFS
            try{
                ADFSLogonBtn = _webDriver.FindElement(By.XPath(
                    @"//div[@id='submissionArea']/span[@id='submitButton']"));
            }catch (Exception) { }

            //ADFS user name textbox
            try{
                ADFSuserNameTB = _webDriver.FindElement(By.XPath(@"//div[@id='userNameArea']/input[@id='userNameInput']"));
            }catch (Exception) { }

            //F5
            try{
                F5LogonBtn = _webDriver.FindElement(By.XPath(@"//tr/td/input[@type='submit']"));
            }catch (Exception) { }

            //F5 User Name textbox
            try{
                // Because of the shared name, a page with this box is reported as F5 only when
                // every SF button locator failed, since the SF branch is checked first.
                F5userNameTB = _webDriver.FindElement(By.Name(@"username"));
            }catch (Exception) { }

            //Azure AD
            try{
                // The same XPath SetAzureADUserPwd later uses for its Next and Login buttons.
                AzureADSumbitBtn = _webDriver.FindElement(By.XPath(@"//div/input[@type='submit']"));
            }catch (Exception) { }

            //Azure AD Username Textbox
            try{
                AzureADuserNameTB = _webDriver.FindElement(By.Name(@"loginfmt"));
            }catch (Exception) { }

            // The continue button is searched only when clickContinue is set, and it is clicked
            // only on a try where no complete form was found.
            if (clickContinue){
                try{
                    continueBtn = Get2LoginPageContinueBtn();
                }catch { }
            }
            
            //Netscaler Login
            if (NGLogonBtn != null && NGuserNameTB != null){
                clientType = @"NG";
                break;
            }else if (SFLogonBtn != null && SFuserNameTB != null){
                clientType = @"SF";
                break;
            }else if (OKTALogonBtn != null && OKTAuserNameTB != null){
                clientType = @"OKTA";
                break;
            }else if (ADFSLogonBtn != null && ADFSuserNameTB != null) {
                clientType = @"ADFS";
                break;
            }else if (F5LogonBtn != null && F5userNameTB != null){
                clientType = @"F5";
                break;
            }else if (AzureADSumbitBtn != null && AzureADuserNameTB != null){
                clientType = @"AzureAD";
                break;
            }else if (continueBtn != null){
                try{
                    // After a continue click the try ends with a 2-second pause instead of the
                    // 1-second one, and the next try probes the new page.
                    continueBtn.Click();
                    Thread.Sleep(new TimeSpan(0, 0, 2));
                    Log.Success(@"Click 'Continue' button to Get to Login page", false);
                }catch { }
            }else{
                // Logged once per fruitless try with its number, then a one-second pause before
                // the next try.
                Log.Info(@"Try #" + sec + @": Still detecting login page...", false);
                Thread.Sleep(new TimeSpan(0, 0, 1));
            }
        }

        // Stays "unknown" when no try found a complete form, and the caller gets no hint of which
        // fields were missing.
        return clientType;
    }

    /// <summary>
    /// Clicks a visible button whose inner div text contains "already installed" in any letter
    /// case; every error is swallowed, so a missing or hidden link simply does nothing.
    /// </summary>
    private void CheckWorkspaceAlreadyInstalled()
    {
        IWebElement iWaLink = null; //I already have it link  

        try
        {
            try
            {
                // translate maps A-Z to a-z because browser XPath 1.0 has no lower-case function;
                // e.g. a div reading "Already Installed" matches.
                iWaLink = _webDriver.FindElement(By.XPath("//button/div[contains(translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), 'already installed')]"));
            }
            catch { }

            if (iWaLink != null)
            {
                if (iWaLink.Displayed)
                {
                    //Focus on browser
                    WindowHelper.ActivateBrowserWindow(@"chrome");
                    // Chrome is activated and ESC is sent to the focused window, each followed by
                    // a one-second pause, before the link is hovered and clicked.
                    Thread.Sleep(new TimeSpan(0, 0, 1));
                    WindowHelper.SendKeys("{ESC}");
                    Thread.Sleep(new TimeSpan(0, 0, 1));

                    //Mouse hovering then click I already have it link
                    new Actions((RemoteWebDriver)_webDriver).MoveToElement(iWaLink).Perform();
                    iWaLink.Click();
                    Log.Info("Already installed link clicked", false);
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Returns true only when the detect button is found, displayed and clicked without an
    /// exception; every other case returns false.
    /// </summary>
    private bool CheckAndConfirmDetectWorkspace()
    {
        IWebElement detectWorkspaceLink = null;

        try
        {
            try
            {
                // Same lower-casing trick as CheckWorkspaceAlreadyInstalled, matching text
                // containing "detect workspace".
                detectWorkspaceLink = _webDriver.FindElement(By.XPath("//button/div[contains(translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), 'detect workspace')]"));
            }
            catch { }

            if (detectWorkspaceLink != null)
            {
                if (detectWorkspaceLink.Displayed)
                {
                    detectWorkspaceLink.Click();
                    Log.Info("Detect Receiver or Workspace link clicked", false);
                    return true;
                }
            }
        }
        catch { }

        return false;
    }

    /// <summary>
    /// Clicks the link only if it is displayed; matching is on the exact link text, so different
    /// wording or letter case is not found.
    /// </summary>
    private void NetScalerSwitchToUserNameAndPasswrd()
    {
        IWebElement switchToUserLink = null;

        try
        {
            // FindElement throws when nothing matches, so the null check below only ever sees an
            // element and the catch handles the miss.
            switchToUserLink = _webDriver.FindElement(By.LinkText("Switch to user name and password"));
            if (switchToUserLink != null)
            {
                if (switchToUserLink.Displayed)
                {
                    switchToUserLink.Click();
                    Log.Info("Switch to user name and password link clicked", false);
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Only a button that is a direct child of a form and whose text contains "sign in" in any case
    /// qualifies; hidden buttons are left alone.
    /// </summary>
    private void StoreFrontCompanyPromptSignInBtn()
    {
        IWebElement signInLink = null;

        try
        {
            signInLink = _webDriver.FindElement(By.XPath(@"//form/button[contains(translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'), 'sign in')]"));
            if (signInLink != null)
            {
                if (signInLink.Displayed)
                {
                    signInLink.Click();
                    Log.Info("SignIn button clicked in company prompt page", false);
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Returns the first anchor whose outerText exactly equals one of ten labels, otherwise the
    /// first input named "yes", otherwise null; comparisons are case-sensitive and untrimmed, so
    /// "continue" or "Continue " do not match.
    /// </summary>
    private IWebElement Get2LoginPageContinueBtn()
    {
        //Possible Get 2 Login Page [Continue/Yes] buttons
        IWebElement continueBtn = null;

        IList <IWebElement> aTags_continueBtn = null;
        string continueBtnOK = "OK";
        string continueBtnAccept = "Accept";
        string continueBtnLogOn = "Log on";
        string continueBtnIAccept = "I Accept";
        string continueBtnIAgree = "I Agree";
        string continueBtnAgree = "Agree";
        string continueBtnContinue = "Continue";
        string continueBtnAcknowledge = "Acknowledge";
        string continueBtnIAcknoledge = "I Acknowledge";
        string continueBtnHere2Continue = "here to continue...";
        try
        {
            // With no anchors FindElements gives an empty list and the loop does nothing; the list
            // stays null only if the call throws.
            aTags_continueBtn = _webDriver.FindElements(By.TagName(@"a"));
        }
        catch (Exception) { }

        if (aTags_continueBtn != null)
        {
            foreach (IWebElement aTag_continueBtn in aTags_continueBtn)
            {
                if (aTag_continueBtn != null)
                {
                    // outerText is read through GetAttribute, which returns the DOM property value
                    // when the element has one; an anchor with empty text is skipped.
                    string a = aTag_continueBtn.GetAttribute(@"outerText");
                    if (!string.IsNullOrEmpty(a))
                    {
                        if (a.Equals(continueBtnOK) || a.Equals(continueBtnAccept) || a.Equals(continueBtnLogOn) || a.Equals(continueBtnIAccept) ||
                            a.Equals(continueBtnIAgree) || a.Equals(continueBtnAgree) || a.Equals(continueBtnContinue) || a.Equals(continueBtnAcknowledge) ||
                            a.Equals(continueBtnIAcknoledge) || a.Equals(continueBtnHere2Continue))
                        {
                            continueBtn = aTag_continueBtn;
                            break;
                        }
                    }
                }
            }
        }

        // Anchors take precedence: the input scan runs only when no anchor label matched.
        if (continueBtn != null)
            return continueBtn;

        //Get  2 Login Page Yes button

        try
        {
            // The same list variable is reused for inputs, so the first scan's results are no
            // longer needed past this point.
            aTags_continueBtn = _webDriver.FindElements(By.TagName(@"input"));
        }
        catch (Exception) { }

        if (aTags_continueBtn != null)
        {
            foreach (IWebElement aTag_continueBtn in aTags_continueBtn)
            {
                if (aTag_continueBtn != null)
                {
                    string name = aTag_continueBtn.GetAttribute("name");
                    if (!string.IsNullOrEmpty(name))
                    {
                        // Exact lower-case "yes"; an input named "Yes" is not taken.
                        if (name.Equals("yes"))
                        {
                            continueBtn = aTag_continueBtn;
                            break;
                        }
                    }
                }
            }
        }

        return continueBtn;
    }
    
    /// <summary>
    /// Fills the user name, clicks Next, waits for the password field, fills it, clicks Login and
    /// then Yes. Returns true as soon as any step's element is missing and false only when all five
    /// succeed, matching SubmitUserCredentials where true means failure; each missing element is
    /// logged by name.
    /// </summary>
    private bool SetAzureADUserPwd(string usr, string pwd, int time)
    {
        IWebElement azureADUserNameTb = null;
        IWebElement azureADPwdTb = null;
        IWebElement azureADLoginBtn = null;
        IWebElement azureADNextBtn = null;
        IWebElement azureADYesBtn = null;
        bool retVal = false;
        
        Log.Info(@"Getting Next button from Azure AD page", false);
        try{
            // The Next button is located before the user name is typed, with the XPath later
            // reused for the Login button on the next page.
            azureADNextBtn = _webDriver.FindElement(By.XPath(@"//div/input[@type='submit']"));
        }catch { }

        //Set User name
        Log.Info(@"Getting UserID textbox", false);
        try
        {
            azureADUserNameTb = _webDriver.FindElement(By.Name(@"loginfmt"));
        }catch { }
        if (azureADUserNameTb != null)
        {
            Log.Success(@"Setting UserID : " + usr, false);
            azureADUserNameTb.SendKeys(usr);
        }else{
            Log.Error(@"UserID textbox not found", false);
            // Assigns and returns true in one step, ending the flow before Next is clicked.
            return retVal = true;
        }
        
        //Click Azure AD Next button
        if (azureADNextBtn != null)
        {
            Log.Success(@"Click Next button", false);
            IJavaScriptExecutor jse = _webDriver as IJavaScriptExecutor;
            // A script click runs the element's click handler without the driver's visibility and
            // overlap checks that a native Click applies.
            jse.ExecuteScript(@"arguments[0].click()", azureADNextBtn);
        }
        else
        {
            Log.Error(@"Next button not found", false);
            return retVal = true;
        }
       
        //Get Azure AD Password textbox and Login button
        Log.Info(@"Getting Password textbox from Next page", false);
        try{
            // Waits up to `time` seconds for a clickable passwd field; a timeout is swallowed and
            // leaves the field null, which ends the method with true below.
            azureADPwdTb = new WebDriverWait(_webDriver, new TimeSpan(0, 0, time)).Until(ExpectedConditions.ElementToBeClickable(By.Name(@"passwd")));
        }catch { }

        Log.Info(@"Getting Login button", false);
        try{
            // Looked up afresh on the password page rather than reusing the Next button element
            // found earlier.
            azureADLoginBtn = _webDriver.FindElement(By.XPath(@"//div/input[@type='submit']"));
        }catch { }
        
        //Set Password and Login on Azure AD Password Page
        if (azureADPwdTb != null){
            Log.Success(@"Setting Password : *********", false);
            // pwd goes through WindowHelper.Decrypt just before typing, so callers pass it in the
            // form that method expects and the log only shows it masked.
            azureADPwdTb.SendKeys(WindowHelper.Decrypt(pwd));
        }else {
            Log.Error(@"Password textbox not found", false);
            return retVal = true;
        }

        if (azureADLoginBtn != null){
            Log.Success(@"Click Login button", false);
            IJavaScriptExecutor jse = _webDriver as IJavaScriptExecutor;
            jse.ExecuteScript(@"arguments[0].click()", azureADLoginBtn);
        }else{
            Log.Error(@"Login button not found", false);
            return retVal = true;
        }

        //Detect and Click Yes button
        Log.Info(@"Getting Yes button from Next page", false);
        try{
            // Only a submit input whose value is exactly "Yes" counts; it gets up to `time`
            // seconds to become clickable.
            azureADYesBtn = new WebDriverWait(_webDriver, new TimeSpan(0, 0, time)).Until(ExpectedConditions.ElementToBeClickable(By.XPath(@"//input[@type='submit'][@value='Yes']")));
        }catch { }

        if (azureADYesBtn != null){
            Log.Success(@"Click Yes button", false);
            IJavaScriptExecutor jse = _webDriver as IJavaScriptExecutor;
            jse.ExecuteScript(@"arguments[0].click()", azureADYesBtn);
        }else{
            Log.Error(@"Yes button not found", false);
            return retVal = true;
        }

        return retVal;
    }

    /// <summary>
    /// Returns true when any step failed and false only when all succeeded. "AzureAD" is handed off
    /// entirely; the other codes from DetectLoginPage first gather their fields, then wait for page
    /// load, type user name, password and second factor, pick the domain, tick a eula box and click
    /// login. An unknown code finds no fields and ends with true because the user name box is
    /// missing.
    /// </summary>
    public bool SubmitUserCredentials(string clientType, string fqdn, string usr, string pwd, string twoFA, int time)
    {
        Log.Info(@"Submitting User Credentials", false);

        //NetScaler or IdP login button
        IWebElement LogonBtn = null;
        //NetScaler or IdP username/password/Two-Factor authentication textbox
        IWebElement pwdTB = null;
        IWebElement twoFATB = null;
        IWebElement termsnConditionsCB = null;
        //NetScaler user name textbox
        IWebElement userTB = null;
        bool retVal = false;
        string userNameInput;
        //domain dropdown
        IWebElement domainDrop = null;


        if (clientType.Equals(@"AzureAD"))
        {
            try
            {
                // The Azure flow's own true or false is returned directly, and an exception thrown
                // inside it also counts as failure.
                retVal = SetAzureADUserPwd(usr, pwd, time);
            }catch {
                retVal = true;
            }
            return retVal;
        }
        else if (clientType.Equals(@"NG"))
        {
            Log.Info(@"Getting Login button from NG page", false);
            //NetScaler Gateway
            try
            {
                // Same three-locator chain as in DetectLoginPage, so the form it recognised as
                // "NG" is found the same way here.
                LogonBtn = _webDriver.FindElement(By.Id(@"Log_On"));
            }
            catch (Exception)
            {
                try
                {
                    LogonBtn = _webDriver.FindElement(By.XPath(@"//a[@id='loginBtn']"));
                }
                catch (Exception)
                {
                    //X1 Netscaler login button
                    try
                    {
                        LogonBtn = _webDriver.FindElement(By.Id(@"nsg-x1-logon-button"));
                    }
                    catch (Exception) { }
                }
            }

            Log.Info(@"Getting UserName textbox", false);
            //NetScaler Gateway
            try
            {
                userTB = _webDriver.FindElement(By.Id(@"Enter user name"));
            }
            catch (Exception)
            {
                try
                {
                    userTB = _webDriver.FindElement(By.Name(@"login"));
                }
                catch (Exception) { }
            }

            Log.Info(@"Getting Password textbox", false);

            try
            {
                // Tried first by id and then by name, both "passwd".
                pwdTB = _webDriver.FindElement(By.Id(@"passwd"));
            }
            catch (Exception)
            {
                try
                {
                    pwdTB = _webDriver.FindElement(By.Name(@"passwd"));
                }
                catch { }
            }

            // The second-factor box is only looked for when twoFA is set and not "none" in any
            // letter case.
            if (!string.IsNullOrEmpty(twoFA))
            {
                if (!twoFA.ToLower().Equals(@"none"))
                {
                    try
                    {
                        Log.Info(@"Getting Two Factor Authentication textbox", false);
                        twoFATB = _webDriver.FindElement(By.Id(@"passwd1"));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            twoFATB = _webDriver.FindElement(By.Name(@"passwd1"));
                        }
                        catch { }
                    }
                }
            }

           
            try
            {
                // A domain select found by id or name; its presence later forces the bare user
                // name and triggers the option search.
                domainDrop = _webDriver.FindElement(By.Id(@"domain"));
            }
            catch (Exception)
            {
                try
                {
                    domainDrop = _webDriver.FindElement(By.Name(@"domain"));
                }
                catch { }
            }

            try
            {
                // Matches a checkbox whose id or name contains "eula", all compared in lower case;
                // e.g. id "EULA_Accept" with type "CheckBox" matches.
                termsnConditionsCB = _webDriver.FindElement(By.XPath(
                    @"//input[translate(@type, " +
                    @"'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') " +
                    @"= 'checkbox' and " +
                    @"(contains(translate(@id, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', " +
                    @"'abcdefghijklmnopqrstuvwxyz'), 'eula') or " +
                    @"contains(translate(@name, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', " +
                    @"'abcdefghijklmnopqrstuvwxyz'), 'eula'))]"
                ));
            }
            catch { }
        }
        else if (clientType.Equals(@"SF"))
        {
            Log.Info(@"Getting Login button from SF page", false);
            //StoreFront
            try
            {
                LogonBtn = _webDriver.FindElement(By.Id(@"loginBtn"));
            }
            catch (Exception)
            {
                try
                {
                    LogonBtn = _webDriver.FindElement(By.Id(@"ws-credentials-submit"));
                }
                catch (Exception) { }
            }

            Log.Info(@"Getting UserName textbox", false);
            //StoreFront
            try
            {
                userTB = _webDriver.FindElement(By.Name(@"username"));
            }
            catch { }

            Log.Info(@"Getting Password textbox", false);
            //StoreFront
            try
            {
                pwdTB = _webDriver.FindElement(By.Name(@"password"));
            }
            catch { }

            try
            {
                domainDrop = _webDriver.FindElement(By.Id(@"domain"));
            }
            catch (Exception)
            {
                try
                {
                    domainDrop = _webDriver.FindElement(By.Name(@"domain"));
                }
                catch { }
            }


            try
            {
                termsnConditionsCB = _webDriver.FindElement(By.XPath(
                    @"//input[translate(@type, " +
                    @"'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') " +
                    @"= 'checkbox' and " +
                    @"(contains(translate(@id, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', " +
                    @"'abcdefghijklmnopqrstuvwxyz'), 'eula') or " +
                    @"contains(translate(@name, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', " +
                    @"'abcdefghijklmnopqrstuvwxyz'), 'eula'))]"
                ));
            }
            catch { }
        }
        else if (clientType.Equals(@"OKTA"))
        {
            Log.Info(@"Getting Login button from OKTA page", false);
            //Okta
            try
            {
                // The OKTA, ADFS and F5 branches look up no domain dropdown or eula box, so those
                // steps below do nothing for them.
                LogonBtn = _webDriver.FindElement(By.Id(@"okta-signin-submit"));
            }
            catch (Exception) { }

            Log.Info(@"Getting UserName textbox", false);
            //Okta
            try
            {
                userTB = _webDriver.FindElement(By.Id(@"okta-signin-username"));
            }
            catch (Exception) { }

            Log.Info(@"Getting Password textbox", false);
            //Okta
            try
            {
                pwdTB = _webDriver.FindElement(By.Id(@"okta-signin-password"));
            }
            catch (Exception) { }
        }
        else if (clientType.Equals(@"ADFS"))
        {
            Log.Info(@"Getting Login button from ADFS page", false);
            //ADFS
            try
            {
                LogonBtn = _webDriver.FindElement(By.XPath(@"//div[@id='submissionArea']/span[@id='submitButton']"));
            }
            catch (Exception) { }

            Log.Info(@"Getting UserName textbox", false);
            //ADFS
            try
            {
                userTB = _webDriver.FindElement(By.XPath(@"//div[@id='userNameArea']/input[@id='userNameInput']"));
            }
            catch (Exception) { }

            Log.Info(@"Getting Password textbox", false);
            //ADFS
            try
            {
                pwdTB = _webDriver.FindElement(By.XPath(@"//div[@id='passwordArea']/input[@id='passwordInput']"));
            }
            catch (Exception) { }
        }
        else if (clientType.Equals(@"F5"))
        {
            Log.Info(@"Getting Login button from F5 page", false);
            //F5
            try
            {
                LogonBtn = _webDriver.FindElement(By.XPath(@"//tr/td/input[@type='submit']"));
            }
            catch (Exception) { }

            Log.Info(@"Getting UserName textbox", false);
            //F5
            try
            {
                userTB = _webDriver.FindElement(By.Name(@"username"));
            }
            catch (Exception) { }
            
            // With a second factor the F5 fields take other roles: "password" receives the twoFA
            // value and "password1" receives the password; without one, "password" receives the
            // password.
            if (!string.IsNullOrEmpty(twoFA))
            {
                if (!twoFA.ToLower().Equals(@"none"))
                {
                    Log.Info(@"Getting Two Factor Authentication textbox", false);
                    try
                    {
                        twoFATB = _webDriver.FindElement(By.Name(@"password"));
                    }
                    catch (Exception) { }

                    Log.Info(@"Getting Password textbox", false);
                    try
                    {
                        pwdTB = _webDriver.FindElement(By.Name(@"password1"));
                    }
                    catch (Exception) { }
                }else{
                    Log.Info(@"Getting Password textbox", false);
                    try
                    {
                        pwdTB = _webDriver.FindElement(By.Name(@"password"));
                    }
                    catch (Exception) { }
                }
            }else{
                Log.Info(@"Getting Password textbox", false);
                try
                {
                    pwdTB = _webDriver.FindElement(By.Name(@"password"));
                }
                catch (Exception) { }
            }
        }

        //Set UserName and Passsword
        if (!WaitForPageLoad(time))
        {
            // Page load is checked only after every element was located, and a timeout returns
            // true before anything is typed.
            Log.Error(_browserName + @" Browser did not respond within time allotted.", false);
            return true;
        }

        // The log shows usr alone, not the composed userNameInput that is typed.
        Log.Success(@"Setting UserName : " + usr, false);
        // fqdn "corp" with usr "jdoe" gives "corp\jdoe"; an empty fqdn or "none" in any case gives
        // "jdoe". fqdn must not be null, since Length is read here outside any try.
        if (fqdn.Length > 0)
        {
            if (!fqdn.ToLower().Equals(@"none"))
                userNameInput = fqdn + @"\" + usr;
            else
                userNameInput = usr;
        }
        else
        {
            userNameInput = usr;
        }

        // Either override below reverts to the bare usr, so a domain prefix survives only with no
        // second factor and no domain dropdown.
        if (!string.IsNullOrEmpty(twoFA))
        {
            if (!twoFA.ToLower().Equals(@"none"))
            {
                //In case of two-factor authentication, Username should not have the
                //domain details
                userNameInput = usr;
            }
        }

        //Other IdP's seems to vary the Domain dropdown auto selection functionality
        if (domainDrop != null)
            userNameInput = usr;

        try
        {
            // Each field is filled in its own try, so a failure in one still lets the later fields
            // run; a failure only sets retVal.
            if (userTB != null)
            {
                userTB.SendKeys(userNameInput);
            }
            else
            {
                Log.Error(@"UserName textbox not found", false);
                Log.Error(@"Make sure your Netscaler Gateway Virtual Server Portal Theme is set to either Default, X1, Greenbubble or your Custom Theme is created using one of these.", false);
                retVal = true;
            }
        }
        catch (Exception)
        {
            retVal = true;
        }

        try
        {
            if (pwdTB != null)
            {
                Log.Success(@"Setting Password : *********", false);
                // Same WindowHelper.Decrypt step as the Azure flow; the typed value never appears
                // in the log.
                pwdTB.SendKeys(WindowHelper.Decrypt(pwd));
            }
            else
            {
                Log.Error(@"Password textbox not found", false);
                Log.Error(@"Make sure your Netscaler Gateway Virtual Server Portal Theme is set to either Default, X1, Greenbubble or your Custom Theme is created using one of these.", false);
                retVal = true;
            }
        }
        catch (Exception)
        {
            retVal = true;
        }

        try
        {
            if (!string.IsNullOrEmpty(twoFA))
            {
                if (!twoFA.ToLower().Equals(@"none"))
                {
                    if (twoFATB != null)
                    {
                        Log.Success(@"Setting Two Factor Authentication", false);
                        // The second-factor value also goes through WindowHelper.Decrypt, so twoFA
                        // must arrive in the same form as pwd.
                        twoFATB.SendKeys(WindowHelper.Decrypt(twoFA));
                    }
                    else
                    {
                        // A missing second-factor box is logged as info and leaves retVal alone,
                        // unlike the missing user name and password boxes.
                        Log.Info(@"Two-factor authentication textbox not found", false);
                    }
                }
            }
        }
        catch (Exception)
        {
            retVal = true;
        }

        try
        {
            if (domainDrop != null)
            {
                // fqdn is compared with the visible option text, so for a page with a dropdown it
                // must equal that text exactly apart from letter case.
                Log.Info(@"Setting domain: " + fqdn, false);
                bool sel = false;
                // Elapsed time uses DateTime.Now; e.g. with 15 seconds and a 2-second pause the
                // options are scanned about eight times before giving up, and a miss is not logged
                // or counted as failure.
                DateTime st = DateTime.Now;
                while (DateTime.Now.Subtract(st).TotalSeconds <=
                    _domainPathTimeOut)
                {
                    // Only the options inside domainDrop are scanned. The first option whose text
                    // equals fqdn (ignoring case) is clicked.
                    ReadOnlyCollection<IWebElement> opts =
                        domainDrop.FindElements(By.XPath(@".//option"));
                    foreach (IWebElement opt in opts)
                    {
                        if (!string.IsNullOrEmpty(opt.Text))
                        {
                            if (opt.Text.ToLower().Equals(fqdn.ToLower()))
                            {
                                opt.Click();
                                Log.Info(@"Domain Found and Click on it", false);
                                sel = true;
                                break;
                            }
                        }
                    }

                    if (sel)
                        break;

                    // The pause runs only when no option matched; a matching click breaks out of
                    // both loops first.
                    Thread.Sleep(new TimeSpan(0, 0, 2));
                }
            }
        }
        catch { }

        //Accept Terms and Conditions
        try
        {
            // Only the NG and SF branches look for this box, so for other codes it stays null and
            // nothing is clicked.
            if (termsnConditionsCB != null)
            {
                Log.Info(@"Setting Terms & Conditions", false);
                termsnConditionsCB.Click();
            }
        }
        catch { }

        //Login
        try
        {
            // For NG, SF, OKTA and ADFS the login control is clicked by id through script;
            // getElementById returning null makes the script throw, which moves to the next id or,
            // after the last one, sets retVal.
            if (clientType.Equals(@"NG"))
            {
                try
                {
                    IJavaScriptExecutor ex = _webDriver as IJavaScriptExecutor;
                    ex.ExecuteScript(@"window.document.getElementById('Log_On').click()");
                }
                catch (Exception)
                {
                    try
                    {
                        IJavaScriptExecutor ex = _webDriver as IJavaScriptExecutor;
                        ex.ExecuteScript(@"window.document.getElementById('loginBtn').click()");
                    }
                    catch (Exception)
                    {
                        try
                        {
                            IJavaScriptExecutor ex = _webDriver as IJavaScriptExecutor;
                            ex.ExecuteScript(@"window.document.getElementById('nsg-x1-logon-button').click()");
                        }
                        catch (Exception)
                        {
                            retVal = true;
                        }
                    }
                }
            }
            else if (clientType.Equals(@"SF"))
            {
                try
                {
                    IJavaScriptExecutor ex = _webDriver as IJavaScriptExecutor;
                    ex.ExecuteScript(@"window.document.getElementById('loginBtn').click()");
                }
                catch (Exception)
                {
                    try
                    {
                        IJavaScriptExecutor ex = _webDriver as IJavaScriptExecutor;
                        ex.ExecuteScript(@"window.document.getElementById('ws-credentials-submit').click()");
                    }
                    catch (Exception)
                    {
                        retVal = true;
                    }
                }
            }
            else if (clientType.Equals(@"OKTA"))
            {
                try
                {
                    IJavaScriptExecutor ex = _webDriver as IJavaScriptExecutor;
                    ex.ExecuteScript(@"window.document.getElementById('okta-signin-submit').click()");
                }
                catch (Exception)
                {
                    retVal = true;
                }
            }
            else if (clientType.Equals(@"ADFS"))
            {
                try
                {
                    IJavaScriptExecutor ex = _webDriver as IJavaScriptExecutor;
                    ex.ExecuteScript(@"window.document.getElementById('submitButton').click()");
                }
                catch (Exception)
                {
                    retVal = true;
                }
            }
            else if (clientType.Equals(@"F5"))
            {
                try
                {
                    // F5 uses the element found earlier; if it is null the call throws and is
                    // caught as a failure.
                    LogonBtn.Click();
                }
                catch (Exception)
                {
                    retVal = true;
                }
            }
        }
        catch (Exception)
        {
            // Reached only if something outside the inner tries throws, such as a clientType that
            // is null.
            Log.Error(@"Log on button not found", false);
            retVal = true;
        }
        // False only when every step above succeeded; the AzureAD path returned earlier.
        return retVal;
    }

    /// <summary>
    /// Makes up to `seconds` tries, each clearing the detect and already-installed links and then
    /// looking for the button labelled "User menu"; a displayed one ends the search, otherwise a
    /// continue button is clicked or a second passes. Returns whether the marker existed on the
    /// last try.
    /// </summary>
    public bool WaitForResourcesPage(bool clickContinue, string windowTitle, int seconds)
    {
        IWebElement resourcesMarker = null; //User Menu
        bool gotRsrcPge = false;

        for (int sec = 1; sec <= seconds; sec++)
        {
            IWebElement continueBtn = null;
            // Reset on each try so the final result depends only on the last try.
            resourcesMarker = null;

            //Detect Receiver or Workspace link for ChromeOS
            if (!gotRsrcPge)
                gotRsrcPge = CheckAndConfirmDetectWorkspace();

            //Workspace already Installed link click for ChromeOS
            if (gotRsrcPge)
                CheckWorkspaceAlreadyInstalled();

            try
            {
                resourcesMarker = _webDriver.FindElement(By.XPath(@"//button[@aria-label='User menu']"));
            }
            catch { }

            // The continue search runs before the marker test, but its click only happens when the
            // marker was absent or hidden.
            if (clickContinue)
            {
                try
                {
                    continueBtn = Get2LoginPageContinueBtn();
                }
                catch { }
            }

            //Resource Page
            if (resourcesMarker != null)
            {
                if (resourcesMarker.Displayed)
                {
                    Log.Success(@"Successfully found Resources page", false);
                    break;
                }
            }
            // Reached only when the marker was missing or hidden; a click ends the try with a
            // 2-second pause instead of 1.
            if (continueBtn != null)
            {
                //Possible Get 2nd Login page so, click Continue
                try
                {
                    Log.Info("Click 'Continue' button to Get to Resource page", false);
                    continueBtn.Click();
                    Thread.Sleep(new TimeSpan(0, 0, 2));
                }
                catch (Exception) { }
            }
            else
            {
                Log.Info(@"Try #" + sec + @": Still looking for resources page...", false);
                Thread.Sleep(new TimeSpan(0, 0, 1));
            }
        }
        // The result tests existence only, so a marker found but not displayed on the last try
        // still returns true; zero tries return false.
        if (resourcesMarker != null)
            return true;
        return false;
    }

    /// <summary>
    /// Opens the category view and then looks for the tile by exact lower-cased text, returning it
    /// only if displayed and null otherwise. Categories other than APPS, DESKTOPS and HOME (any
    /// letter case) skip navigation and search the current view.
    /// </summary>
    private IWebElement FindResourceElement(string tileName, string tileCategory)
    {
        IList<IWebElement> appCtgryElmntLst = null;
        IWebElement foundWbElmnt = null;

        //Navigate to the respective destop/app/other caregory
        try
        {
            if (tileCategory.ToUpper().Equals(@"APPS"))
            {
                appCtgryElmntLst = _webDriver.FindElements(By.XPath(@"//a[@href='#/apps/all']"));
            }
            else if (tileCategory.ToUpper().Equals(@"DESKTOPS"))
            {
                appCtgryElmntLst = _webDriver.FindElements(By.XPath(@"//a[@href='#/desktops/all']"));
            }
            else if (tileCategory.ToUpper().Equals(@"HOME"))
            {
                appCtgryElmntLst = _webDriver.FindElements(By.XPath(@"//a[@href='#/home']"));
            }
        }
        catch { }

        if (appCtgryElmntLst != null)
        {
            // Only the first displayed link that clicks without error is used; the view then gets
            // 100 ms before the tile search.
            foreach (IWebElement appCtgryElmnt in appCtgryElmntLst)
            {
                if (appCtgryElmnt != null)
                {
                    if (appCtgryElmnt.Displayed)
                    {
                        try
                        {
                            appCtgryElmnt.Click();
                            Thread.Sleep(100);
                            break;
                        }
                        catch { }
                    }
                }
            }
        }

        //Nagivate to the respective application tile
        try
        {
            // The tile text must equal tileName after both are lowercased; a partial name does not
            // match. A tile that exists but is hidden is treated as not found.
            // A name with an apostrophe is quoted with double quotes instead.
            string quote = tileName.Contains("'") ? "\"" : "'";
            // A div below a button whose own text, lower-cased, equals the lower-cased name; e.g.
            // tileName "Notepad" is searched as 'notepad'.
            IWebElement tileElmnt = _webDriver.FindElement(By.XPath(@"//button//*/div[translate(text(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')=" + quote + tileName.ToLower() + quote + "]"));

            if (tileElmnt != null){
                if (tileElmnt.Displayed)
                {
                    foundWbElmnt = tileElmnt;
                }
            }
        }
        catch { }
        return foundWbElmnt;
    }

    /// <summary>
    /// Calls FindResourceElement every 2 seconds until a tile is returned or `seconds` have
    /// elapsed; e.g. 10 allows tries near 0, 2, 4, 6, 8 and 10 s plus lookup time. Each try
    /// re-clicks the category link, and null is returned on timeout.
    /// </summary>
    public IWebElement WaitForResourceElement(string item, string rsrcType, int seconds)
    {
        IWebElement rsrcElmnt = null;
        // UtcNow keeps local clock shifts out of the elapsed-time test.
        DateTime rsrcSrchStrtTm = DateTime.UtcNow;

        while (DateTime.UtcNow.Subtract(rsrcSrchStrtTm).TotalSeconds <= seconds)
        {
            Log.Info(@"Try to find resource: " + item, false);
            rsrcElmnt = FindResourceElement(item, rsrcType);
            if (rsrcElmnt != null)
                break;
            Thread.Sleep(TimeSpan.FromSeconds(2));
        }

        return rsrcElmnt;
    }

    /// <summary>
    /// Clicks the resource and watches its session. With useIca 1 the portal hands out an ICA
    /// file, which is given to the ICA client and watched through its CCM sessions; any other
    /// value leaves the launch to the browser and watches the session windows.
    /// </summary>
    public void ProcessResource(IWebElement rsrcElmnt, string resourceName, string windowTitle, int session, string downloadsPath,
        int logoffTime, int time, int useIca, bool showDisclaimer, int seconds, bool isClosePortalDisable)
    {
        try
        {
            // Taken before the click, so the launch time logged later includes the click and every
            // wait that follows.
            DateTime launchStartTime = DateTime.Now;
            Log.Info(@"Launching " + resourceName, false);
            try
            {
                rsrcElmnt.Click();
            }
            catch
            {
                // Used only when the native click throws; the script click fires without the
                // driver's visibility checks.
                IJavaScriptExecutor executor = _webDriver as IJavaScriptExecutor;
                executor.ExecuteScript("arguments[0].click();", rsrcElmnt);
            }

            // Created on both paths; the browser path only uses it for the disclaimer keystroke
            // and the final logoff.
            ICAClientClass icaClient = new ICAClientClass();

            if (useIca != 1)
            {
                // On this path `time` is the window-polling try count, and downloadsPath and
                // logoffTime play no part.
                LookForSession(icaClient, resourceName, windowTitle, session, time, showDisclaimer, seconds, launchStartTime, isClosePortalDisable);
                return;
            }

            // Only a finished download counts: the browser writes to another name until it is done.
            string icaFile = null;
            DateTime icaSrchStrtTm = DateTime.UtcNow;
            // Polls the folder once a second for up to `time` seconds; a folder that does not
            // exist is simply rechecked.
            while (icaFile == null && DateTime.UtcNow.Subtract(icaSrchStrtTm).TotalSeconds <= time)
            {
                // GetFiles with a three-letter extension pattern also returns longer extensions
                // that begin with it, so EndsWith keeps only names ending exactly in .ica; a
                // matching file already in the folder also counts, and the first one returned is
                // used.
                if (Directory.Exists(downloadsPath))
                    icaFile = Directory.GetFiles(downloadsPath, @"*.ica").FirstOrDefault(f => f.EndsWith(@".ica", StringComparison.OrdinalIgnoreCase));
                if (icaFile == null)
                    Thread.Sleep(TimeSpan.FromSeconds(1));
            }

            if (icaFile == null)
            {
                Log.Error(@"No ICA file for " + resourceName + @" was downloaded to " + downloadsPath + @" within " + time + @" seconds.", false);
                WindowHelper.CheckForICAFileExistence(false);
                return;
            }

            Log.Info(@"ICA file downloaded: " + icaFile, false);
            // Takes the first line starting with "Address=" and drops those 8 characters, e.g.
            // "Address=srv01:1494" gives "srv01:1494"; null when no such line. It only names the
            // server in a later failure message.
            string publishedServer = File.ReadAllLines(icaFile).Where(l => l.StartsWith(@"Address=")).Select(l => l.Substring(8).Trim()).FirstOrDefault();
            // The file is loaded before Connect, so the connection uses the settings it contains.
            icaClient.LoadIcaFile(icaFile);
            icaClient.Connect();

            // The ICA path passes logoffTime and publishedServer on to the CCM-session overload.
            LookForSession(icaClient, resourceName, windowTitle, session, logoffTime, time, showDisclaimer, seconds, launchStartTime, publishedServer, isClosePortalDisable);
        }
        catch (Exception ex)
        {
            Log.Error(@"ProcessResource Failed: " + ex.Message, false);
        }
    }

    /// <summary>
    /// True only when a div whose class attribute is exactly messageBoxContent holds a p element
    /// with non-empty text, which is logged as an error; a div carrying extra classes is not
    /// matched.
    /// </summary>
    private bool CheckAlerts()
    {
        bool alertsFound = false;
        IWebElement pageAlertDiv = null;
        IWebElement pageAlertDivPara = null;

        try
        {
            pageAlertDiv = _webDriver.FindElement(By.XPath(@"//div[@class='messageBoxContent']"));
        }
        catch (Exception) { }

        if (pageAlertDiv != null)
        {
            try
            {
                pageAlertDivPara = pageAlertDiv.FindElement(By.TagName(@"p"));
            }
            catch (Exception) { }

            if (pageAlertDivPara != null)
            {
                string pageAlerts = pageAlertDivPara.Text;
                if (!string.IsNullOrEmpty(pageAlerts))
                {
                    Log.Error(pageAlerts, false);
                    alertsFound = true;
                }
            }
        }
        return alertsFound;
    }

    private void SetWIVCEvent()
    {
        bool resetEvent = _autoEventWIVC.Set();
    }

    /// <summary>
    /// Sends the disclaimer keystrokes to the first session window that matches. It polls once a
    /// second for up to time minus 1 tries, e.g. 60 gives 59, and returns right after handling one
    /// window; `seconds` is the pause EnableOnScreenKeyboard takes before typing.
    /// </summary>
    private void LookForSession(ICAClient session, string resourceName, string windowTitle, int warningMsgPid, int seconds, int time,
        bool showDisclaimer)
    {
        try
        {
            for (int cutr = 1; cutr < time; cutr++)
            {
                List<int> pidLst = WindowHelper.GetProcessIdList(new List<string>() { @"wfica32", @"cdviewer" }, warningMsgPid);

                if (pidLst.Count > 0)
                {
                    foreach (int pid in pidLst)
                    {
                        string winTitle = WindowHelper.GetWindowTitleFromPid(pid);
                        if (!string.IsNullOrEmpty(winTitle))
                        {
                            // Security-warning windows are skipped here; the other two overloads
                            // answer them.
                            if (!winTitle.ToLower().Contains(@"citrix receiver - security warning"))
                            {
                                // A window matches on the given title when showDisclaimer is set
                                // and windowTitle is not "none", or on the resource name; all
                                // tests are case-insensitive contains checks.
                                if((showDisclaimer && (!windowTitle.ToLower().Equals(@"none") && winTitle.ToLower().Contains(windowTitle.ToLower()))) || winTitle.ToLower().Contains(resourceName.ToLower()))
                                {
                                    EnableOnScreenKeyboard(session, pid, winTitle, seconds);
                                    showDisclaimer = false;
                                    return;
                                }

                                if (showDisclaimer)
                                {
                                    // Sign-in or logon screens also receive the keystrokes while a
                                    // disclaimer is expected.
                                    if (winTitle.ToLower().Contains(@"windows sign-in") || winTitle.ToLower().StartsWith(@"windows logon"))
                                    {
                                        EnableOnScreenKeyboard(session, pid, winTitle, seconds);
                                        showDisclaimer = false;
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
    /// Focuses the security-warning window by pid and then by title, and sends DOWN followed 100 ms
    /// later by "~"; all errors are swallowed.
    /// </summary>
    private void EnableReceiverOrWorkspaceOnScrnKybd(int pid, string winTitle)
    {
        try
        {
            Log.Info("Citrix Receiver/Workspace - Security Warning Msg is enabled.", false);
            //If the security warning is shown, hit accept button
            WindowHelper.SetForegroundWindow(WindowHelper.GetWindowHandle(pid));
            WindowHelper.ActivateWindowByTitle(winTitle);
            WindowHelper.SendKeys("{DOWN}");
            Thread.Sleep(new TimeSpan(0, 0, 0, 0, 100));
            WindowHelper.SendKeys("~");
        }catch { }
    }  
    
    /// <summary>
    /// Waits sleepB4SndKys seconds, focuses the window three ways, sends each _warningList key a
    /// second apart, then presses Enter through the ICA session keyboard. The focusing adds two
    /// more seconds, so 5 gives about 7 s before the first key.
    /// </summary>
    private void EnableOnScreenKeyboard(ICAClient session, int pid, string winTitle, int sleepB4SndKys)
    {
        try
        {
            Log.Info("Disclaimer is enabled and waiting for " + sleepB4SndKys + " secs", false);
            Thread.Sleep(new TimeSpan(0, 0, sleepB4SndKys));

            //If Disclaimer message is shown, hit accept button
            WindowHelper.SetForegroundWindow(WindowHelper.GetWindowHandle(pid));
            Thread.Sleep(new TimeSpan(0, 0, 0, 0, 500));
            WindowHelper.ActivateWindowByTitle(winTitle);
            Thread.Sleep(new TimeSpan(0, 0, 0, 0, 500));
            WindowHelper.FocusWindow(WindowHelper.GetWindowPointer(pid), winTitle);
            Thread.Sleep(new TimeSpan(0, 0, 1));
            // RemoveEmptyEntries drops blanks, e.g. "tab,,enter" gives two keys; entries are not
            // trimmed, so "tab, enter" sends "{ ENTER}".
            string[] warningListArr = _warningList.Split(new string[] { @"," }, StringSplitOptions.RemoveEmptyEntries);
            if (warningListArr != null)
            {
                if (warningListArr.Length > 0)
                {
                    foreach (string key in warningListArr)
                    {
                        Log.Info("Sendkey : " + key.ToUpper(), false);
                        WindowHelper.SendKeys("{" + key.ToUpper() + "}");
                        Thread.Sleep(new TimeSpan(0, 0, 1));
                    }
                }
            }

            try
            {
                // This Enter goes through the ICA session's own keyboard rather than
                // WindowHelper.SendKeys; key down and up are 200 ms apart, and a failure here is
                // swallowed.
                session.Session.Keyboard.SendKeyDown((int)System.Windows.Forms.Keys.Enter);
                Thread.Sleep(new TimeSpan(0, 0, 0, 0, 200));
                session.Session.Keyboard.SendKeyUp((int)System.Windows.Forms.Keys.Enter);

            }
            catch { }
        }catch { }
    }
               
    /// <summary>
    /// Browser-launch path: scans session process window titles once a second until one matches
    /// windowTitle or resourceName and ConfirmIsActiveSession holds for it, or time minus 1 tries
    /// pass, e.g. 60 gives 59. A portal alert ends the wait at once, and either outcome ends with
    /// LogOffAndDisconnect on the given client.
    /// </summary>
    private void LookForSession(ICAClientClass session, string resourceName, string windowTitle, int warningMsgPid, int time,
        bool showDisclaimer, int seconds, DateTime launchStartTime, bool isClosePortalDisable)
    {
        bool sessionFound = false;
        bool connected = false;
        // Keeps the caller's flag, because showDisclaimer is cleared once the keys are sent and
        // TimeDiffInSecs still needs to know a disclaimer wait was part of the launch.
        bool disclaimerStatus = showDisclaimer;
        int session_LogonSession_Pid = 0;
        string session_LogonSession_WindowName = string.Empty;
        int dsply_rcrd_cnt = 1;
        // Set when an unrelated window ending in "remote" is seen; on failure it keeps the final
        // reset of the process environment flag from running.
        bool suspectCitrixReceiverActive = false;

        Log.Info(@"Looking for a Session, time out is " + time + @" seconds.", false);

        do
        {
            if (CheckAlerts())
            {
                Log.Error(@"Alerts found", false);
                break;
            }

            // Once a window matched, later tries skip the scan and only recheck whether that pid's
            // session is active.
            if (!sessionFound)
            {
                List<int> pidLst = WindowHelper.GetProcessIdList(new List<string>() { @"wfica32", @"cdviewer" }, warningMsgPid);
                
                if (pidLst.Count > 0)
                {
                    foreach (int pid in pidLst)
                    {
                        string winTitle = WindowHelper.GetWindowTitleFromPid(pid);
                        Log.Info("Found process title is: " + winTitle + " and Given window title is: " + windowTitle + " and Given resource name is: " + resourceName, false);
                        // windowTitle "none" turns off title matching, so only the resource name
                        // counts; e.g. resourceName "Notepad" matches a title "notepad - session".
                        if ((!windowTitle.ToLower().Equals(@"none") && winTitle.ToLower().Contains(windowTitle.ToLower())) || winTitle.ToLower().Contains(resourceName.ToLower()))
                        {
                            Log.Success("Session is connected", false);

                            if (showDisclaimer)
                            {
                                EnableOnScreenKeyboard(session, pid, winTitle, seconds);
                                showDisclaimer = false;
                            }
                            sessionFound = true;
                            session_LogonSession_Pid = pid;
                            session_LogonSession_WindowName = winTitle;
                            break;
                        }else {
                            if (showDisclaimer)
                            {
                                if (winTitle.ToLower().Contains("windows sign-in") || winTitle.ToLower().StartsWith("windows logon"))
                                {
                                    EnableOnScreenKeyboard(session, pid, winTitle, seconds);
                                    showDisclaimer = false;
                                }
                            }
                            
                            // Security warnings are answered on every try they appear, even after
                            // the disclaimer was handled.
                            if (winTitle.ToLower().Contains("citrix receiver - security warning") || winTitle.ToLower().Contains("citrix workspace - security warning"))
                            {
                                EnableReceiverOrWorkspaceOnScrnKybd(pid, winTitle);
                            }

                            if (!string.IsNullOrEmpty(winTitle))
                            {
                                // A window ending in "remote" that contains neither the title nor
                                // the resource name sets the environment flag to true; windowTitle
                                // "none" is compared here as plain text.
                                if (winTitle.ToLower().EndsWith(@"remote"))
                                {
                                    if (!winTitle.ToLower().Contains(windowTitle.ToLower()))
                                    {
                                        if (!winTitle.ToLower().Contains(resourceName.ToLower()))
                                        {
                                            WindowHelper.SetProcessEnvironmentVariable(true);
                                            suspectCitrixReceiverActive = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                }
                else
                {
                    Log.Info("Neither wfica32 or cdviewer processes found for session: " + warningMsgPid, false);
                }
            }

            if(sessionFound)
            {
                //Is Active Session verification
                if (WindowHelper.ConfirmIsActiveSession(session_LogonSession_Pid))
                {
                    connected = true;
                    break;
                }
            }

            // Logged on every try, including tries after the window was found but before its
            // session turned active.
            Log.Info(@"Try #" + dsply_rcrd_cnt + @": Waiting to find a Session", false);
            //Define the retry interval
            Thread.Sleep(new TimeSpan(0, 0, 1));
            dsply_rcrd_cnt++;
        } while (dsply_rcrd_cnt < time);

        if (connected)
        {
            // On success the environment flag is cleared only when isClosePortalDisable is set,
            // then the session is held for `time` more seconds before logoff.
            WindowHelper.DisableTransportConnectedAlert();
            Log.Info("Title is " + session_LogonSession_WindowName, false);
            double time_taken_to_launch = WindowHelper.TimeDiffInSecs(launchStartTime, DateTime.Now,
                disclaimerStatus, seconds
            );
            Log.Success(@"Time taken to launch App is: " + time_taken_to_launch + " sec(s)", false);
            if (isClosePortalDisable)
            {
                WindowHelper.SetProcessEnvironmentVariable(false);
            }
            //Provide the seconds to verify process exit status
            Thread.Sleep(new TimeSpan(0, 0, time));
        }
        else
        {
            // On failure the flag is cleared unless an unrelated remote window set it during this
            // call.
            Log.Error(@"Unable to successfully launched " + resourceName, false);
            if (!suspectCitrixReceiverActive)
            {
                WindowHelper.SetProcessEnvironmentVariable(false);
            }
        }
        // Runs after both success and failure, so a launched session is always handed to logoff
        // unless an exception left the method first.
        LogOffAndDisconnect(session, session_LogonSession_Pid);
    }

    /// <summary>
    /// Logs off through the client, then disconnects only if it still reports a connection; every
    /// error is swallowed.
    /// </summary>
    private void LogOffAndDisconnect(ICAClientClass session, int pid)
    {
        try
        {
            session.Logoff();
            if (session.IsConnected())
                session.Disconnect();
        }
        catch { }
    }

    /// <summary>
    /// ICA path in four waits: enumerate CCM sessions until one exists, poll IsConnected, wait for
    /// the session's server address, then watch windows until the resource window's session is
    /// active. Alerts or no sessions return without logoff; no connection, no address, and both
    /// launch outcomes end in LogOffAndDisconnect with the still-open enumeration handle.
    /// </summary>
    private void LookForSession(ICAClientClass session, string resourceName, string windowTitle, int warningMsgPid, int logoffTime, int time,
        bool showDisclaimer, int seconds, DateTime launchStartTime, string publishedServer, bool isClosePortalDisable)
    {
        int num_of_sess_found = 0;
        int enum_handle = 0;
        string activeXenApp = string.Empty;
        string logonSesId = string.Empty;
        bool isAlertFound = false;
        bool suspectCitrixReceiverActive = false;
        bool suspectReceiverActiveOnLaunch = false;

        Log.Info(@"Looking for a Session, time out is " + time + @" seconds.", false);

        // Starts at 0, so enumeration gets up to `time` tries, one second apart.
        int retryCount = 0;
        do
        {
            isAlertFound = CheckAlerts();
            if (isAlertFound)
            {
                break;
            }

            // Output mode is set before each enumeration.
            session.OutputMode = OutputMode.OutputModeNormal;

            //Must call EnumerateCCMSessions first. This function returns an
            //enumeration handle. The numer of sessions can be determined by calling 
            //WFICALib_ctl.ICAClientClass::GetEnumNameCount
            enum_handle = session.EnumerateCCMSessions();
            // On a hit the loop breaks with enum_handle still open, because it is read again below
            // and by LogOffAndDisconnect; only empty enumerations are closed here.
            num_of_sess_found = session.GetEnumNameCount(enum_handle);
            if (num_of_sess_found > 0)
                break;
            session.CloseEnumHandle(enum_handle);
            
            Log.Info(@"Try #" + retryCount + @": Waiting to find a Session", false);
            Thread.Sleep(new TimeSpan(0, 0, 1));
            retryCount++;
        } while (retryCount < time);


        if (isAlertFound)
        {
            Log.Error(@"Alerts found", false);
            WindowHelper.SetProcessEnvironmentVariable(false);
            return;
        }
                
        // Reached when every try found no session; the last handle was already closed inside the
        // loop.
        if (num_of_sess_found == 0)
        {
            Log.Error(@"There is no server connection and sessions. We are unable to confirm if session launched successfully for " + resourceName + @". Check the web frontend (e.g Storefront) logs for any errors. You can also manually try launching " + resourceName + @" to see the error being generated.", false);
            WindowHelper.SetProcessEnvironmentVariable(false);
            return;
        }

        if (num_of_sess_found >= 1)
        {
            Log.Success(@"Session found " + num_of_sess_found, false);
            Log.Success(@"Waiting for an Active Connection, time out is " + time + @" seconds.", false);

            //Get the session ID of the first enumerated session
            logonSesId = session.GetEnumNameByIndex(enum_handle, 0);

            //Start monitoring for session disconnect or logoff
            //Must be called before SessionsChangeCallback is triggered.
            session.StartMonitoringCCMSession(logonSesId, true);

            // Only the first enumerated session, index 0, is monitored and tested for connection;
            // IsConnected gets up to time minus 1 one-second tries.
            bool connected = false;
            int dsply_rcrd_cnt = 1;

            //retry in time intervals
            do
            {
                Log.Info(@"Try #" + dsply_rcrd_cnt + @": Waiting for a connection", false);
                connected = session.IsConnected();
                if (connected)
                {
                    Log.Success("Session is connected", false);
                    break;
                }
                else
                {
                    dsply_rcrd_cnt++;
                    //define the seconds
                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }

            } while (dsply_rcrd_cnt < time);
            
            if (connected)
            {
                // The disclaimer goes through the seven-argument overload before the server
                // lookup, with `seconds` as its pre-key pause and `time` as its try limit.
                if (showDisclaimer)
                {
                    LookForSession(session, resourceName, windowTitle, warningMsgPid, seconds, time,
                        showDisclaimer
                    );
                }

                Log.Info(@"Looking for an active XenApp Server for " + resourceName, false);

                //define the seconds
                int waitTime = time / 3;
                // waitTime is a third of time but at least 30; e.g. time 60 gives 20, raised to
                // 30, so up to 29 tries 3 s apart, about 87 s, while time 150 gives 50.
                if (waitTime < 30)
                    waitTime = 30;
                int countr = 1;

                while (countr < waitTime)
                {
                    Log.Info(@"Try #" + countr + @": Waiting to find an active XenApp Server for " + resourceName, false);
                    //Wait for logon session
                    try
                    {
                        // A failing or empty address read counts as not yet found; a failure logs
                        // the client's last error text.
                        activeXenApp = session.GetSessionString(ICASessionString.sessStrIPAddress);
                    }
                    catch (Exception)
                    {
                        Log.Error(session.GetErrorMessage(session.GetLastError()), false);
                    }

                    if (!string.IsNullOrEmpty(activeXenApp))
                    {
                        Log.Success(@"The AppServer is " + activeXenApp, false);
                        Log.Success(@"Number of sessions found is " + num_of_sess_found, false);
                        Log.Success(@"Found an active XenApp Server for " + resourceName, false);
                        break;
                    }
                    else if (string.IsNullOrEmpty(activeXenApp))
                    {
                        // While waiting, unrelated windows ending in "remote" set the environment
                        // flag and mark the suspect flag checked on the no-address path.
                        List<int> pidLst = WindowHelper.GetProcessIdList(new List<string>() { @"wfica32", @"cdviewer" }, warningMsgPid);
                        if (pidLst.Count > 0)
                        {
                            foreach (int pid in pidLst)
                            {
                                string winTitle = WindowHelper.GetWindowTitleFromPid(pid);
                                
                                if (!string.IsNullOrEmpty(winTitle))
                                {
                                    if (winTitle.ToLower().EndsWith(@"remote"))
                                    {
                                        if (!winTitle.ToLower().Contains(windowTitle.ToLower()))
                                        {
                                            if (!winTitle.ToLower().Contains(resourceName.ToLower()))
                                            {
                                                WindowHelper.SetProcessEnvironmentVariable(true);
                                                suspectCitrixReceiverActive = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    countr++;
                    Thread.Sleep(TimeSpan.FromSeconds(3));
                }

                //Wait Until App is launched
                if (!string.IsNullOrEmpty(activeXenApp))
                {
                    WindowHelper.DisableTransportConnectedAlert();
                    // Starts at 1, so the launch check gets up to time minus 1 one-second tries.
                    int retryCount1 = 1;
                    bool signonLaunchSuccessful = false;
                    do
                    {
                        isAlertFound = CheckAlerts();
                        if (isAlertFound)
                        {
                            Log.Error(@"Alerts found", false);
                            break;
                        }
                        
                        List<int> pidLst = WindowHelper.GetProcessIdList(new List<string>() { @"wfica32", @"cdviewer" }, warningMsgPid);
                        
                        if (pidLst.Count > 0)
                        {
                            foreach (int pid in pidLst)
                            {
                                string windTitle = WindowHelper.GetWindowTitleFromPid(pid);
                                int windPid = WindowHelper.GetForegroundWindowProcessId();
                                string frgrndWinTitle = WindowHelper.GetActiveWindowName();

                                Log.Info("Found process title is: " + windTitle + " and Given window title is: " + windowTitle + " and Given resource name is: " + resourceName, false);
                                Log.Info("Found citrix receiver process PID is: " + pid + " and ForeGround window PID is: " + windPid + " and ForeGround window title is: " + frgrndWinTitle, false);
                                // A title match alone is not enough; the pid's session must also
                                // be active, otherwise the next pid is examined.
                                if ((!windowTitle.ToLower().Equals(@"none") && windTitle.ToLower().Contains(windowTitle.ToLower())) || windTitle.ToLower().Contains(resourceName.ToLower()))
                                {
                                    if (WindowHelper.ConfirmIsActiveSession(pid))
                                    {
                                        signonLaunchSuccessful = true;
                                        break;
                                    }
                                    continue;
                                }

                                // When this process owns the foreground window and its title ends
                                // in "\remote", the foreground title is matched instead, and such
                                // a window skips the warning and suspect checks below.
                                if (windPid == pid)
                                {
                                    if (frgrndWinTitle.ToLower().EndsWith(@"\remote"))
                                    {
                                        windTitle = frgrndWinTitle;
                                        if ((!windowTitle.ToLower().Equals(@"none") && windTitle.ToLower().Contains(windowTitle.ToLower())) || windTitle.ToLower().Contains(resourceName.ToLower()))
                                        {
                                            if (WindowHelper.ConfirmIsActiveSession(pid))
                                            {
                                                signonLaunchSuccessful = true;
                                                break;
                                            }
                                        }
                                        continue;
                                    }
                                }

                                // Security warnings seen during the launch check are answered with
                                // DOWN and Enter.
                                if (windTitle.ToLower().Contains("citrix receiver - security warning") || windTitle.ToLower().Contains("citrix workspace - security warning"))
                                {
                                    EnableReceiverOrWorkspaceOnScrnKybd(pid, windTitle);
                                }

                                if (!string.IsNullOrEmpty(windTitle))
                                {
                                    if (windTitle.ToLower().EndsWith(@"remote"))
                                    {
                                        if (!windTitle.ToLower().Contains(windowTitle.ToLower()))
                                        {
                                            if (!windTitle.ToLower().Contains(resourceName.ToLower()))
                                            {
                                                WindowHelper.SetProcessEnvironmentVariable(true);
                                                suspectReceiverActiveOnLaunch = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Log.Info("Neither wfica32 or cdviewer processes found for session: " + warningMsgPid, false);
                        }

                        if (signonLaunchSuccessful)
                            break;

                        Log.Info(@"Try #" + retryCount1 + @": Waiting to find a launched resource", false);
                        Thread.Sleep(new TimeSpan(0, 0, 1));
                        retryCount1++;
                    } while (retryCount1 < time);

                    if (signonLaunchSuccessful)
                    {
                        WindowHelper.DisableTransportConnectedAlert();
                        // showDisclaimer is the caller's value, unchanged in this overload, so
                        // TimeDiffInSecs knows whether the disclaimer pause was part of the
                        // launch.
                        double time_taken_to_launch = WindowHelper.TimeDiffInSecs(launchStartTime,
                            DateTime.Now, showDisclaimer, seconds
                        );
                        Log.Success(@"Time taken to launch App is: " + time_taken_to_launch + " sec(s)", false);
                        Log.Success("Session ID: " + logonSesId, false);
                        Log.Success("Active XenApp Server is: " + activeXenApp, false);
                        if (isClosePortalDisable)
                        {
                            WindowHelper.SetProcessEnvironmentVariable(false);
                        }
                        //Provide seconds 
                        Thread.Sleep(new TimeSpan(0, 0, time));
                        // Counters are read after the `time`-second hold and just before logoff.
                        GetSessionCounters(session);
                    }
                    else{
                        Log.Error(@"Unable to confirm '" + resourceName
                            + @"' is launched in this session.", false
                        );
                        // On failure the environment flag is cleared unless an unrelated remote
                        // window set it during the launch check.
                        if (!suspectReceiverActiveOnLaunch)
                        {
                            WindowHelper.SetProcessEnvironmentVariable(false);
                        }
                    }
                    //Free up the resource or struct gets a memory leak 
                    LogOffAndDisconnect(session, num_of_sess_found, enum_handle, logoffTime);
                }
                else
                {
                    // WindowHelper strips the domain and port from the address; an empty result
                    // drops the server part of the message.
                    string pubServer = WindowHelper.RemoveFQDNAndPortFromPubServer(publishedServer);
                    string pubServerAsSuffix = !string.IsNullOrEmpty(pubServer) ?
                        " from published Server " + pubServer : string.Empty;
                    Log.Error(@"We are unable to confirm if session launched successfully for " + resourceName + pubServerAsSuffix + @". Check the web frontend (e.g Storefront) logs for any errors. You can also manually try launching " + resourceName + @" to see the error being generated.", false);
                    if (!suspectCitrixReceiverActive)
                    {
                        WindowHelper.SetProcessEnvironmentVariable(false);
                    }
                    //Free up the resource or struct gets a memory leak 
                    LogOffAndDisconnect(session, num_of_sess_found, enum_handle, logoffTime);
                }
            }
            else
            {
                // Sessions were enumerated but the first never connected, so they are still logged
                // off before returning.
                Log.Error(@"Unable to connect that session launched for " + resourceName, false);
                WindowHelper.SetProcessEnvironmentVariable(false);
                LogOffAndDisconnect(session, num_of_sess_found, enum_handle, logoffTime);
            }
        }
    }

    /// <summary>
    /// The counters are only logged. The latency counter is read only for versions above 2.2; for
    /// example, "2.3" and "3.0" qualify and "2.2" does not. A version part that is not a number
    /// throws, and then no counters are logged.
    /// </summary>
    private void GetSessionCounters(ICAClientClass session)
    {
        try
        {
            if (session != null)
            {
                string version = session.Version;
                // A null version skips only the latency counter; the four byte and frame counters
                // below are still read.
                if (version != null)
                {
                    string[] parts = version.Split('.');
                    int ver_major = parts.Length > 0 ? Convert.ToInt32(parts[0])
                        : 0;
                    int ver_minor = parts.Length > 1 ? Convert.ToInt32(parts[1])
                        : 0;

                    if (ver_major > 2 || (ver_major == 2 && ver_minor > 2))
                    {
                        Log.Info(@"SessionAverageLatency: " + session.GetSessionCounter(ICASessionCounter.SessionAverageLatency), false);
                    }
                }

                Log.Info(@"SessionIncomingBytes: " + session.GetSessionCounter(ICASessionCounter.SessionIncomingBytes), false);
                Log.Info(@"SessionOutgoingBytes: " + session.GetSessionCounter(ICASessionCounter.SessionOutgoingBytes), false);
                Log.Info(@"SessionIncomingFrames: " + session.GetSessionCounter(ICASessionCounter.SessionIncomingFrames), false);
                Log.Info(@"SessionOutgoingFrames: " + session.GetSessionCounter(ICASessionCounter.SessionOutgoingFrames), false);
            }
        }
        catch { }
    }
   
    /// <summary>
    /// For each enumerated session it starts monitoring, logs off and stops monitoring, then closes
    /// the handle and re-enumerates every 3 seconds for max(10, time/3) polls until none remain,
    /// disconnecting if one still does. E.g. time 60 gives 20 polls, about 60 s; time 12 gives 4,
    /// raised to 10, about 30 s.
    /// </summary>
    private void LogOffAndDisconnect(ICAClientClass session, int num_of_sess_found, int enum_handle, int time)
    {
        if (num_of_sess_found >= 1)
        {
            for (int i = 0; i < num_of_sess_found; i++)
            {
                try
                {
                    //Get the session ID of the enumerated session
                    string logonSesId = session.GetEnumNameByIndex(enum_handle, i);

                    //Start monitoring for session disconnect or logoff
                    //Must be called before SessionsChangeCallback is triggered.
                    session.StartMonitoringCCMSession(logonSesId, true);


                    //Logoff the session and check that there are no more active sessions.
                    session.Logoff();

                    //Stop monitoring this session Id.
                    session.StopMonitoringCCMSession(logonSesId);
                }
                catch { }
            }
            // The caller's handle is closed here, after the per-session logoffs; each poll below
            // opens and closes its own handle.
            int close_status = session.CloseEnumHandle(enum_handle);
            // Just for internal Verification only and to verify the session is logged off
            Log.Info(@"Waiting for session to Logoff, timeout is " + time + @" seconds", false);

            int waitTime = time / 3;
            if (waitTime < 10)
                waitTime = 10;
            int j;
            for (j = 1; j <= waitTime; j++)
            {
                Log.Info(@"Waiting for session to Logoff.", false);
                Thread.Sleep(new TimeSpan(0, 0, 3));
                //Must call EnumerateCCMSessions first. This function returns an
                //enumeration handle. The numer of sessions can be determined by calling 
                //WFICALib_ctl.ICAClientClass::GetEnumNameCount
                try
                {
                    // The count is read only after index 0 is fetched and monitored, so if either
                    // call throws the count keeps its previous value and polling continues.
                    enum_handle = session.EnumerateCCMSessions();
                    string logonSesId = session.GetEnumNameByIndex(enum_handle, 0);
                    session.StartMonitoringCCMSession(logonSesId, true);
                    num_of_sess_found = session.GetEnumNameCount(enum_handle);
                    session.StopMonitoringCCMSession(logonSesId);
                    session.CloseEnumHandle(enum_handle);
                }
                catch { }
                Log.Info("Number of sessions found after logoff sent " + num_of_sess_found.ToString(), false);
                if (num_of_sess_found == 0)
                {
                    break;
                }
            }

            // j ends at waitTime + 1 when the loop runs out, so this fires after every poll still
            // saw a session; a zero count has already broken out.
            if (num_of_sess_found >= 1 && j >= waitTime)
            {
                Log.Warning("Session is still connected, sending the Disconnect command", false);
                try
                {
                    if (session.IsConnected())
                        session.Disconnect();
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// Up to `time` tries open the user menu and click an item whose text contains "log out" in any
    /// case; after a click, up to `time` one-second polls wait for "logged off" text or a username
    /// field. Nothing is returned and every error is swallowed, so callers cannot tell whether
    /// logoff happened.
    /// </summary>
    public void LogOffPortal(int time)
    {
        bool isLogoffClicked = false;
        try
        {
            Log.Info("Getting log off link", false);
            // This loop has no pause apart from 100 ms after a menu click, so its tries pass as
            // fast as the lookups allow.
            for (int i = 1; i <= time; i++)
            {
                //After Session logon, that Workspace indicator is in Expanded state so, collapsing that indicator
                try
                {
                    // Only a button reporting aria-expanded='false' is clicked, so a menu already
                    // expanded is left as it is.
                    IWebElement wkspcIndctrUsrMnuClps = _webDriver.FindElement(By.XPath(@"//button[@aria-label='User menu' and @aria-expanded='false']"));
                    if (wkspcIndctrUsrMnuClps != null)
                    {
                        if (wkspcIndctrUsrMnuClps.Displayed)
                        {
                            wkspcIndctrUsrMnuClps.Click();
                            Thread.Sleep(100);
                        }
                    }
                }
                catch { }

                //Clicking Log Off
                try
                {
                    // translate on "." lower-cases the item's full text including its descendants,
                    // so "Log Out" inside a nested span still matches.
                    IWebElement logOffElmnt = _webDriver.FindElement(By.XPath(@"//ul/li[contains(translate(., 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'),'log out')]"));
                    if (logOffElmnt != null)
                    {
                        if (logOffElmnt.Displayed)
                        {
                            try
                            {
                                logOffElmnt.Click();
                                isLogoffClicked = true;
                            }
                            catch
                            {
                                try
                                {
                                    //Driver directly tries to interact with element
                                    IJavaScriptExecutor executor = _webDriver as IJavaScriptExecutor;
                                    // Used only when the native click throws; a failure here
                                    // leaves isLogoffClicked false and the next try starts.
                                    executor.ExecuteScript("arguments[0].click();", logOffElmnt);
                                    isLogoffClicked = true;
                                }
                                catch { }
                            }
                        }
                    }
                }
                catch { }

                if (isLogoffClicked)
                    break;
            }

            if (isLogoffClicked)
            {
                //Check post log off page is shown
                for (int i = 1; i <= time; i++)
                {
                    IWebElement loggedOffElmnt = null, firstTbElmnt = null;

                    // The username field is looked for only when the logged-off lookup throws,
                    // that is when no such text is on the page.
                    try
                    {
                        //***Post Logoff either you will see "You have been logged off" or user name/password page***
                        //Check whether page is in Logoff state
                        loggedOffElmnt =
                            _webDriver.FindElement(By.XPath(@"//div/div/*[contains(translate(., 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz'),'logged off')]"));
                    }
                    catch { try { firstTbElmnt = _webDriver.FindElement(By.Name(@"username")); } catch { } }

                    if (loggedOffElmnt != null || firstTbElmnt != null)
                        break;

                    Thread.Sleep(new TimeSpan(0, 0, 1));
                }
            }
        }catch (Exception) { }
    }

    /// <summary>
    /// Ends the browser session through the driver; a null driver or a failure is ignored, and
    /// _webDriver keeps its reference.
    /// </summary>
    public void QuitDriver()
    {
        try
        {
            if (_webDriver != null)
            {
                _webDriver.Quit();
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Kills every process on the machine named ChromeDriver (GetProcessesByName takes the name
    /// without .exe), waiting up to 10 s for each to exit; an exception stops the loop for the
    /// remaining processes.
    /// </summary>
    public void KillChromeDriverProcesses()
    {
        string exe = @"ChromeDriver";
        try{
            // The match covers driver processes started by other instances too, not only the one
            // this instance connected to.
            Process[] driverExe = Process.GetProcessesByName(exe);

            foreach (Process proc in driverExe){
                if (proc != null){
                    if (!proc.HasExited){
                        proc.Kill();
                    }
                }
                //The return value of this method is true if the associated process has exited. It is false if the associated process has not exited, or if you have not requested exit notification by setting the EnableRaisingEvents property to true.
                bool hasExited = proc.WaitForExit(10000);
            }
        }catch (Exception) { }
        // Runs after the try, so Task Manager is closed even when enumerating or killing the
        // processes failed.
        WindowHelper.CloseTaskManager();
    }
  }
}
