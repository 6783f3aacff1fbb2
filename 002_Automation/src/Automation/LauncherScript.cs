/*
 * Drives one scripted logon through a web portal. Initialize copies the run settings into fields,
 * validates and decrypts them, and builds the Chrome session wrapper. RunLauncherScript relies on
 * that wrapper, so it must follow only after Initialize returns true. RunLauncherScript checks
 * endpoint prerequisites and then runs NavigateToStoreFront to open the browser, detect the login
 * page, authenticate, launch the named resource and log off. It then quits the driver and kills
 * leftover driver processes whatever navigation returned. Most failures log an error, check for a
 * downloaded ICA file and return false instead of throwing.
 */
using System;
using System.Reflection;
using OpenQA.Selenium;
using OpenQA.Selenium.Support.UI;
using zenroTia.Common.Utilities;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Automation
{
    class LauncherScript
    {
        #region Private Variables
            private string url;
            private string driverPath;
            private string username;
            private string password;
            private string domain;

            /// <summary>
            /// Wait values in seconds: pageWait bounds page loads and credential submission,
            /// appWait bounds detection, resource and launch waits, logoffWait bounds logoff, and
            /// otherWait goes only to the launcher constructor.
            /// </summary>
            private int logoffWait;
            private int appWait;
            private int pageWait;
            private int otherWait;

            private string resourceName;
            private string windowTitle;
            private string browserType;

            /// <summary>
            /// Session id; it is logged by PreRequisities and passed to ProcessResource.
            /// </summary>
            private int session;
            private bool showPrompt;
            private string tabName;
            private string twoFactorAuthenticationType;

            private int useIca;
            private bool showDisclaimer;
            private int disclaimerTimeout;

            private string screenshotPath;
            private string screenshotName;
            private bool captureOnSuccess;

            /// <summary>
            /// This is created only by Initialize when the browser is "chrome". RunLauncherScript
            /// and NavigateToStoreFront dereference it, so both need a successful Initialize first.
            /// </summary>
            private WebSessionLauncher objChrome;

            /// <summary>
            /// Initialize sets this to the profile's downloads folder. PreRequisities clears ICA
            /// files there, and ProcessResource receives it.
            /// </summary>
            private string downloadsPath = string.Empty;
            /// <summary>
            /// Read from ConfigurationStore in Initialize; an empty value fails validation.
            /// </summary>
            private string disclaimerKeys = string.Empty;
        #endregion

        #region Public Methods
            /// <summary>
            /// Copies every run setting into fields and validates them. It logs and returns false
            /// on any empty required value, a missing profile path, a password or second-factor
            /// value that fails to decrypt, a non-chrome browser, or any exception. It returns true
            /// once the launcher exists.
            /// </summary>
            public bool Initialize(RunSettings cmdlet_arg)
            {
                try
                {
                    url = cmdlet_arg.SiteUrl;
                    driverPath = cmdlet_arg.DriverPath;
                    username = cmdlet_arg.UserName;
                    password = cmdlet_arg.Password;
                    domain = cmdlet_arg.Domain;

                    logoffWait = cmdlet_arg.LogoffWaitSeconds;
                    appWait = cmdlet_arg.AppWaitSeconds;
                    pageWait = cmdlet_arg.PageWaitSeconds;
                    otherWait = cmdlet_arg.OtherWaitSeconds;

                    resourceName = cmdlet_arg.ResourceName;
                    windowTitle = cmdlet_arg.WindowTitle;
                    browserType = cmdlet_arg.Browser;

                    session = cmdlet_arg.Sid;
                    showPrompt = cmdlet_arg.ShowPrompt;
                    tabName = cmdlet_arg.TabName;
                    twoFactorAuthenticationType = cmdlet_arg.TwoFactorMode;

                    useIca = cmdlet_arg.UseIca;
                    showDisclaimer = cmdlet_arg.ShowDisclaimer;
                    disclaimerTimeout = cmdlet_arg.DisclaimerTimeoutSeconds;

                    screenshotPath = cmdlet_arg.ScreenshotPath;
                    screenshotName = cmdlet_arg.ScreenshotName;
                    captureOnSuccess = cmdlet_arg.CaptureOnSuccess;

                    ConfigurationStore objConfiguration = new ConfigurationStore();
                    disclaimerKeys = objConfiguration.DisclaimerKeys;

                    // screenshotName, the wait values and the flags are not in this list, so they
                    // may be empty or zero and still pass.
                    if (cmdlet_arg.HasEmptyValue(new string[] { url, driverPath, username, password, domain,
                        resourceName, windowTitle, browserType, tabName, twoFactorAuthenticationType,
                        disclaimerKeys, screenshotPath }))
                    {
                        Log.Error("Arguments Missing - values can not be Null or Empty.", false);
                        return false;
                    }

                    downloadsPath = Environment.GetEnvironmentVariable("USERPROFILE");

                    if (string.IsNullOrEmpty(downloadsPath))
                    {
                        Log.Error("Could not found user profile path.", false);
                        return false;
                    }

                    downloadsPath = downloadsPath + "\\downloads";

                    // This uppercase form is what SubmitUserCredentials later receives.
                    domain = domain.ToUpper();

                    // Decryption here only tests validity: the result is discarded, and the field
                    // keeps the encrypted password that is passed on later.
                    if (WindowHelper.DecryptPassword(password) == null)
                    {
                        Log.Error("Decrypting password has Failed. Due to some exception occured.", false);
                        return false;
                    }

                    // A second-factor value of "none" in any letter case skips the check; any
                    // other value must decrypt just like the password.
                    if (!string.IsNullOrEmpty(twoFactorAuthenticationType))
                    {
                        if (twoFactorAuthenticationType.ToLower() != "none")
                        {
                            if (WindowHelper.DecryptPassword(twoFactorAuthenticationType) == null)
                            {
                                Log.Error("Decrypting twoFactorAuthentication password has Failed. Due to some exception occured.", false);
                                return false;
                            }
                        }
                    }

                    // Screenshot location and name are stored on WindowHelper's static properties
                    // before the launcher is built, so they are in place before any navigation
                    // step runs.
                    WindowHelper.ScreenshotPath = screenshotPath;
                    WindowHelper.ScreenshotName = screenshotName;

                    // Only "chrome" builds a launcher; any other value, including "firefox" and
                    // wrong case, is rejected.
                    if (!string.IsNullOrEmpty(browserType) && browserType.Equals("chrome"))
                        objChrome = new WebSessionLauncher(driverPath, browserType,
                            otherWait, disclaimerKeys);
                    else
                    {
                        Log.Info("Invalid Browser: " + browserType, false);
                        return false;
                    }
                }
                catch (Exception Ex)
                {
                    Log.Error("Initialize Error: " + Ex.ToString(), false);
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Runs the whole script and never lets an exception escape; any exception is logged.
            /// Cleanup runs only when prerequisites pass. When TryInitialize fails, navigation is
            /// skipped but the driver is still quit and its processes killed.
            /// </summary>
            public void RunLauncherScript()
            {
                try
                {
                    Log.Info("**********  LAUNCHER SCRIPT START  **********", false);
                    Log.Info("", false);
                    Log.Info("-Citrix Cloud WorkSpace-", false);

                    if (PreRequisities())
                    {
                        Log.Info("Script started at " + DateTime.Now, false);

                        if (objChrome.TryInitialize())
                        {
                            bool status = NavigateToStoreFront();
                        }

                        Log.Info("Quitting Chrome Browser", false);
                        objChrome.QuitDriver();
                        objChrome.KillChromeDriverProcesses();

                        Log.Info("Script end date " + DateTime.Now, false);
                    }
                    else
                        Log.Error("PreRequisites has failed.", false);

                    Log.Info("", false);
                    Log.Info("**********  LAUNCHER SCRIPT END  **********", false);
                }
                catch (Exception Ex)
                {
                    Log.Error("Run Simulator Error: " + Ex.ToString(), false);
                }
            }
        #endregion


        #region Private Methods

            /// <summary>
            /// Logs endpoint details and gates the run. It returns false for a non-English locale,
            /// a missing Citrix client DLL, a client version below 12, any missing or wrong ICA
            /// registry setting, or a failed ICA file cleanup. It returns true only when all of
            /// these pass.
            /// </summary>
            private bool PreRequisities()
            {
                string strUserName = WindowHelper.GetUserName();

                if (!string.IsNullOrEmpty(strUserName))
                    Log.Info("User: " + strUserName + " SID: " + session.ToString(), false);
                else
                    Log.Info("SID: " + session.ToString(), false);

                string sFqdn = WindowHelper.GetFqdn();

                if (!string.IsNullOrEmpty(sFqdn))
                {
                    Log.Info("FQDN: " + sFqdn, false);
                }

                string strLocale = WindowHelper.GetLocale();

                // When the locale cannot be read, the language check is skipped rather than
                // failed. The en- prefix is compared case-insensitively, so en-US and EN-GB pass
                // and fr-FR fails.
                if (!string.IsNullOrEmpty(strLocale))
                {
                    string strLanguagePacks = WindowHelper.GetLanguagePacks();

                    if (!string.IsNullOrEmpty(strLanguagePacks))
                        Log.Info("System Locale: " + strLocale + ", Language packs: " + strLanguagePacks, false);
                    else
                        Log.Info("System Locale: " + strLocale, false);

                    if (!strLocale.ToLower().StartsWith("en-"))
                    {
                        Log.Error("Endpoint should be English version of Windows operating system.", false);
                        return false;
                    }
                }

                // UAC status is only logged; it does not affect the result.
                bool isUACDisabled = WindowHelper.IsUACDisabled();
                Log.Info("UAC Status " + isUACDisabled.ToString(), false);

                Log.Info("Checking for any Citrix Receiver Processes", false);
                // Running Receiver processes are closed before the DLL and version checks,
                // whatever those checks return.
                WindowHelper.CloseCitrixReceiverProcesses();

                Log.Info("Checking for Citrix Client DLL", false);
                if (!WindowHelper.CheckForCitrixClientDLL())
                    return false;

                Log.Info("Checking Citrix Client Verion", false);
                int citrixClientVersion = WindowHelper.GetCitrixClientVersion();

                // Example: a version of 11 fails here, while 12 or 13 passes.
                if (citrixClientVersion < 12)
                {
                    Log.Error("Citrix Client Version " + citrixClientVersion + " is untested, please use Citrix Receiver 12.x or higher.", false);
                    return false;
                }
                else
                    Log.Success("Citrix Client Version is " + citrixClientVersion, false);

                // Registry checks run in order: CCM subkey, AllowLiveMonitoring, then
                // AllowSimulationAPI. Each helper returns an empty string when its setting is
                // fine, so the first non-empty result stops the chain with false.
                string key = WindowHelper.CheckForCcmSubKey();
                if (string.IsNullOrEmpty(key))
                {
                    key = WindowHelper.CheckForKeyAllowLiveMonitoring();

                    if (string.IsNullOrEmpty(key))
                    {
                        key = WindowHelper.CheckForKeyAllowSimulationAPI();

                        if (string.IsNullOrEmpty(key))
                            Log.Success("ICA Client Registry Settings: Enabled", false);
                        else
                        {
                            // A result starting with "Value Invalid" means the value exists but is
                            // not 1; any other text means the value is absent. The segment after
                            // the first '~' is the registry path quoted in the message.
                            if (key.StartsWith("Value Invalid"))
                                Log.Error("ICA Client Registry Settings: Not Enabled, Please change the value to 1 for the key " +
                                    "AllowSimulationAPI at the registry key " + key.Split('~')[1], false);
                            else
                                Log.Error("ICA Client Registry Settings: Not Enabled, Please add the key " +
                                    "AllowSimulationAPI with REG_DWORD (1) at the registry key " + key.Split('~')[1], false);
                            return false;
                        }
                    }
                    else
                    {
                        if (key.StartsWith("Value Invalid"))
                            Log.Error("ICA Client Registry Settings: Not Enabled, Please change the value to 1 for the key " +
                                "AllowLiveMonitoring at the registry key " + key.Split('~')[1], false);
                        else
                            Log.Error("ICA Client Registry Settings: Not Enabled, Please add the key " +
                                "AllowLiveMonitoring with REG_DWORD (1) at the registry key " + key.Split('~')[1], false);
                        return false;
                    }
                }
                else
                {
                    // The returned path names the missing CCM subkey; removing every "CCM"
                    // occurrence leaves the parent key to show the user.
                    Log.Error("ICA Client Registry Settings: Not Enabled, Please add the subkey CCM at the registry key "
                        + key.Replace("CCM",string.Empty), false);
                    return false;
                }

                Log.Info("Deleting existing ICA files in " + downloadsPath, false);
                // A failed cleanup of downloadsPath ends the run before the browser is ever
                // opened.
                if (!WindowHelper.DeleteAllIcaFilesFromDownloadsFolder(downloadsPath))
                {
                    Log.Error("Failed to Delete ICA Files.", false);
                    return false;
                }

                return true;
            }
        #endregion
        #region Navigation
            /// <summary>
            /// Performs the portal session once the driver is initialized: open, detect,
            /// authenticate, find the resource, launch it through ProcessResource, and log off. It
            /// returns true only when the resource element was found. Exceptions are caught, and
            /// only their stack trace is logged.
            /// </summary>
            private bool NavigateToStoreFront()
            {
                try
                {
                    // bootup_start_date anchors the total logon time that is logged once the
                    // resources page appears.
                    DateTime bootup_start_date = DateTime.Now;
                    DateTime bootup_end_date = DateTime.Now;

                    Log.Info("Opening " + browserType, false);

                    if (!objChrome.OpenBrowser(url, pageWait))
                    {
                        Log.Error("WebDriver/Browser has failed to load or open page.", false);

                        WindowHelper.CheckForICAFileExistence(false);
                        return false;
                    }

                    Log.Success("Time taken to launch " + browserType +
                                " process is: " + WindowHelper.GetTimeDiff(DateTime.Now, bootup_end_date), false);

                    Log.Info("Navigating to " + url, false);

                    // DetectLoginPage returns a code: "unknown" aborts, while NG, SF, OKTA, ADFS,
                    // F5 and AzureAD are only logged. Any other code falls through unlogged and is
                    // still passed to SubmitUserCredentials.
                    string strLoginPage = objChrome.DetectLoginPage(showPrompt, appWait);

                    if (strLoginPage.Equals("unknown"))
                    {
                        Log.Error("Can not detect the login page.", false);
                        WindowHelper.CheckForICAFileExistence(false);
                        return false;
                    }
                    else if (strLoginPage.Equals("NG"))
                    {
                        Log.Success("NETSCALER GATEWAY DETECTED", false);
                    }
                    else if (strLoginPage.Equals("SF"))
                    {
                        Log.Success("STOREFRONT DETECTED", false);
                    }
                    else if (strLoginPage.Equals("OKTA"))
                    {
                        Log.Success("OKTA INTERFACE DETECTED", false);
                    }
                    else if (strLoginPage.Equals("ADFS"))
                    {
                        Log.Success("ADFS INTERFACE DETECTED", false);
                    }
                    else if (strLoginPage.Equals("F5"))
                    {
                        Log.Success("F5 INTERFACE DETECTED", false);
                    }
                    else if (strLoginPage.Equals("AzureAD"))
                    {
                        Log.Success("AZURE AD INTERFACE DETECTED", false);
                    }

                    // Anchors the authentication time, which is measured when WaitForResourcesPage
                    // succeeds.
                    DateTime authenticate_end_date = DateTime.Now;

                    if (!objChrome.SubmitUserCredentials(strLoginPage, domain, username,
                        password, twoFactorAuthenticationType, pageWait))
                    {
                        if (!objChrome.WaitForPageLoad(pageWait))
                        {
                            Log.Error(browserType + " Browser did not repsond Page Ready within time allotted", false);

                            WindowHelper.CheckForICAFileExistence(false);

                            return false;
                        }

                        if (objChrome.WaitForResourcesPage(showPrompt, username, appWait))
                        {
                            Log.Success("Time taken for user authentications is: " + WindowHelper.GetTimeDiff(DateTime.Now, authenticate_end_date), false);

                            Log.Success("Time taken to logon process is: "
                                    + WindowHelper.GetTimeDiff(DateTime.Now, bootup_start_date), false);
                        }
                        else
                        {
                            Log.Error("Logon process failed", false);

                            WindowHelper.CheckForICAFileExistence(false);

                            return false;
                        }
                    }
                    else
                    {
                        Log.Error("Submiting User Credentials or Click Logon button has failed", false);

                        WindowHelper.CheckForICAFileExistence(false);

                        return false;
                    }

                    Log.Success("Testing \"" + resourceName + "\"", false);

                    // A null element means the resource was not found on the given tab within
                    // appWait; the portal is still logged off on that path before returning false.
                    IWebElement objResource = objChrome.WaitForResourceElement(resourceName, tabName, appWait);

                    if (objResource != null)
                    {
                        Log.Info("Try # RESOURCE SUCCESS", false);

                        // ProcessResource's outcome is not checked here; reaching this branch
                        // returns true after logoff.
                        objChrome.ProcessResource(objResource, resourceName, windowTitle, session, downloadsPath, logoffWait,
                            appWait, useIca, showDisclaimer, disclaimerTimeout, captureOnSuccess);

                        Log.Info("Sending Logoff Command", false);

                        objChrome.LogOffPortal(logoffWait);

                        return true;
                    }
                    else
                    {
                        Log.Error("The resource '" + resourceName + "' was not found. Either the resource was mistyped in the test configuration or it is not available on response page.", false);

                        WindowHelper.CheckForICAFileExistence(false);

                        Log.Info("Sending Logoff Command", false);

                        objChrome.LogOffPortal(logoffWait);

                        return false;
                    }
                }
                catch (Exception Ex)
                {
                    Log.Error("Run Launcher Script Error: " + Ex.StackTrace, false);
                    return false;
                }
            }
        #endregion
    }
}
