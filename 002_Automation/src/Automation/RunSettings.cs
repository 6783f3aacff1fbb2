/*
 * Exposes named run options from the command line. Each property parses its raw string on every
 * read and falls back to a fixed default when the key is absent or cannot be parsed. Path, title
 * and resource values have every "~$~" replaced with a space before they are returned.
 * HasEmptyValue lets a caller check several values for emptiness in one call.
 */
using System;

namespace Automation
 {
    class RunSettings : PrefixedSettingsBase
     {
        public RunSettings(string[] args)
            : base(args)
         {
        }
        public RunSettings(string[] args, string prefix)
            : base(args, prefix)
        { }
        public bool ShowPrompt
         {
            get {
                bool showPrompt;
                // bool.TryParse accepts only "true" or "false" in any letter case, so "1", "yes"
                // or a missing key (null) all give false.
                if (!bool.TryParse(ReadValue("Prompt"), out showPrompt))
                 {
                    showPrompt = false;
                }
                return showPrompt;
            }
        }
        public string TwoFactorMode
         {
            get {
                // Any non-empty text is returned unchanged; only a missing or empty value becomes
                // "none".
                string mode = ReadValue("TwoFactorAuth");
                if (string.IsNullOrEmpty(mode))
                 {
                    return "none";
                }
                return mode;
            }
        }
        /// <summary>
        /// SiteUrl, UserName, Password, Domain and LogFileName return the raw value, or null when
        /// the key is missing.
        /// </summary>
        public string SiteUrl {
            get {
                return ReadValue("SiteURL");
            }
        }
        public string UserName {
            get {
                return ReadValue("UserName");
            }
        }
        public string Password {
            get {
                return ReadValue("Password");
            }
        }
        public string Domain {
            get {
                return ReadValue("Domain");
            }
        }
        public string LogFilePath {
            get {
                string logFilePath = ReadValue("LogFilePath");
                if (!string.IsNullOrEmpty(logFilePath))
                 {
                    // Example: "C:\My~$~Logs" becomes "C:\My Logs". A null value passes through as
                    // null.
                    logFilePath = logFilePath.Replace("~$~", " ");
                }
                return logFilePath;
            }
        }
        public string DriverPath {
            get {
                string driverPath = ReadValue("DriverPath");
                if (!string.IsNullOrEmpty(driverPath))
                 {
                    driverPath = driverPath.Replace("~$~", " ");
                }
                return driverPath;
            }
        }
        public string LogFileName {
            get {
                return ReadValue("LogFileName");
            }
        }
        public string ResourceName {
            get {
                string resourceName = ReadValue("ResourceName");
                if (!string.IsNullOrEmpty(resourceName))
                 {
                    resourceName = resourceName.Replace("~$~", " ");
                }
                return resourceName;
            }
        }
        public string WindowTitle {
            get {
                string windowTitle = ReadValue("WindowTitle");
                // Unlike LogFilePath and DriverPath, a missing title gives the string "none"
                // rather than null.
                if (!string.IsNullOrEmpty(windowTitle))
                 {
                    windowTitle = windowTitle.Replace("~$~", " ");
                }
                else
                 {
                    windowTitle = "none";
                }
                return windowTitle;
            }
        }
        public string Browser {
            get {
                string browser = ReadValue("Browser");
                // Any non-empty name is returned as given, without validation or case change;
                // "chrome" is used only when the value is missing or empty.
                if (string.IsNullOrEmpty(browser))
                 {
                    browser = "chrome";
                }
                return browser;
            }
        }
        public string TabName {
            get {
                string tabName = ReadValue("TabName");
                if (string.IsNullOrEmpty(tabName))
                 {
                    tabName = "FAVORITES";
                }
                return tabName;
            }
        }
        public int Sid
         {
            get {
                int sid;
                // A missing or non-numeric value gives 0, and so does a number outside int range,
                // for example "3000000000".
                if (!int.TryParse(ReadValue("Sid"), out sid))
                 {
                    sid = 0;
                }
                return sid;
            }
        }
        public int AppWaitSeconds
         {
            get {
                int appWaitSeconds;
                // The wait defaults are 90 seconds here, 30 for logoff and page, and 15 for
                // others. A parseable negative number is returned as is.
                if (!int.TryParse(ReadValue("TimeToWaitForApp"), out appWaitSeconds))
                 {
                    appWaitSeconds = 90;
                }
                return appWaitSeconds;
            }
        }
        public int LogoffWaitSeconds
         {
            get {
                int logoffWaitSeconds;
                if (!int.TryParse(ReadValue("TimeToWaitForLogoff"), out logoffWaitSeconds))
                 {
                    logoffWaitSeconds = 30;
                }
                return logoffWaitSeconds;
            }
        }
        public int PageWaitSeconds {
            get {
                int pageWaitSeconds;
                if (!int.TryParse(ReadValue("TimeToWaitForPage"), out pageWaitSeconds))
                 {
                    pageWaitSeconds = 30;
                }
                return pageWaitSeconds;
            }
        }
        public int OtherWaitSeconds {
            get {
                int otherWaitSeconds;
                if (!int.TryParse(ReadValue("TimeToWaitForOthers"), out otherWaitSeconds))
                 {
                    otherWaitSeconds = 15;
                }
                return otherWaitSeconds;
            }
        }
        public int UseIca {
            get {
                int useIca;
                if (!int.TryParse(ReadValue("UseICA"), out useIca))
                 {
                    // Defaults to 1 when missing or non-numeric, so only an explicit value changes
                    // it.
                    useIca = 1;
                }
                return useIca;
            }
        }
        public bool ShowDisclaimer
         {
            get {
                bool showDisclaimer;
                // Uses the same parsing rules as ShowPrompt, so only "true" turns the disclaimer
                // on.
                if (!bool.TryParse(ReadValue("IsDisclaimer"), out showDisclaimer))
                 {
                    showDisclaimer = false;
                }
                return showDisclaimer;
            }
        }
        public int DisclaimerTimeoutSeconds {
            get {
                int disclaimerTimeout;
                if (!int.TryParse(ReadValue("DisclaimerTimeout"), out disclaimerTimeout))
                 {
                    // Defaults to 30 seconds when the value is missing or non-numeric.
                    disclaimerTimeout = 30;
                }
                return disclaimerTimeout;
            }
        }
        public string ScreenshotPath {
            get {
                string screenshotPath = ReadValue("ScreenshotFilePath");
                // ScreenshotPath and ScreenshotName both map a missing or empty value to "none"
                // instead of null.
                if (!string.IsNullOrEmpty(screenshotPath))
                 {
                    screenshotPath = screenshotPath.Replace("~$~", " ");
                }
                else
                 {
                    screenshotPath = "none";
                }
                return screenshotPath;
            }
        }
        public string ScreenshotName {
            get {
                string screenshotName = ReadValue("ScreenshotFileName");
                if (!string.IsNullOrEmpty(screenshotName))
                 {
                    screenshotName = screenshotName.Replace("~$~", " ");
                }
                else
                 {
                    screenshotName = "none";
                }
                return screenshotName;
            }
        }
        public bool CaptureOnSuccess {
            get {
                bool captureOnSuccess;
                // Defaults to false unless the argument parses as "true".
                if (!bool.TryParse(ReadValue("SuccessScreenshot"), out captureOnSuccess))
                 {
                    captureOnSuccess = false;
                }
                return captureOnSuccess;
            }
        }
        /// <summary>
        /// Returns true as soon as any element is null or empty, for example {"url", "", "pw"}. A
        /// null or zero-length array returns false, so passing no values reports nothing empty.
        /// </summary>
        public bool HasEmptyValue(string[] values)
         {
            if (values != null)
             {
                if (values.Length != 0)
                 {
                    foreach (string value in values)
                     {
                        if (string.IsNullOrEmpty(value))
                         {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
