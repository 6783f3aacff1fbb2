using System;
using System.IO;
using System.Threading;

namespace zenroTia.Common.Utilities
{
    /// <summary>
    /// All state is static, so every caller in the process shares one log file.
    /// </summary>
    public static class Log
    {
        #region Fields
        private static string mLogFile = string.Empty;
        #endregion Fields

        #region Properties
        public static string LogFile { get { return mLogFile; } set { mLogFile = value; } }
        #endregion Properties

        #region Methods
        public static void Info(string message, bool isEnableCmdOutput = false)
        {
            WriteToLog(message, LogType.INFO);

            if (isEnableCmdOutput)
            {
                // display message to output console as well.
                Console.WriteLine(message);
            }
        }

        public static void Success(string message, bool isEnableCmdOutput = false)
        {
            WriteToLog(message, LogType.SUCCESS);

            if (isEnableCmdOutput)
            {
                // display message to output console as well.
                Console.WriteLine(message);
            }
        }

        public static void Warning(string message, bool isEnableCmdOutput = false)
        {
            WriteToLog(message, LogType.WARNING);

            if (isEnableCmdOutput)
            {
                // display message to output console as well.
                Console.WriteLine(message);
            }
        }

        public static void Error(string message, bool isEnableCmdOutput = false)
        {
            WriteToLog(message, LogType.ERROR);

            if (isEnableCmdOutput)
            {
                // display error message to output console as well.
                Console.WriteLine(message);
            }
        }

        private static void WriteToLog(string message, LogType level)
        {
            // Any failure, such as a bad path or a locked file, is swallowed, so logging never
            // throws to the caller and the entry is lost.
            try
            {
                // Formatting with en-US makes the "/" and ":" separators in the time stamp come out
                // the same whatever the machine's regional settings, and leaves the culture of the
                // calling thread as it is.
                System.Globalization.CultureInfo english = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                string text = DateTime.Now.ToString("[MM/dd/yyy HH:mm:ss.fff]: ", english);
                if (level.Equals(LogType.INFO))
                    text += "[INFO] " + message;
                else if (level.Equals(LogType.SUCCESS))
                    text += "[SUCCESS] " + message;
                else if (level.Equals(LogType.WARNING))
                    text += "[WARNING] " + message;
                else if (level.Equals(LogType.ERROR))
                    text += "[ERROR] " + message;

                // With no log file set, nothing is written, but the console echo in the public
                // methods still happens.
                if (!string.IsNullOrEmpty(mLogFile))
                {
                    // The file is opened, appended to and closed on every call, so no handle stays
                    // open between entries; the file is created if it does not exist.
                    using (StreamWriter sw = File.AppendText(mLogFile))
                    {
                        sw.AutoFlush = true;
                        sw.WriteLine(text);
                        sw.Close();
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion Methods

        #region Types
        [Flags]
        private enum LogType : int
        {
            INFO = 0,
            SUCCESS = 1,
            WARNING = 2,
            ERROR = 3,
        }
        #endregion Types
    }
}
