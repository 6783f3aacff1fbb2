using System;
using System.Threading;
using System.IO;

namespace zenroTia.Common.Utilities
{
    /// <summary>
    /// Console output happens only after the file write is attempted, and it prints the bare
    /// message without the timestamp or level tag.
    /// </summary>
    public static class Log
    {      
        /// <summary>
        /// File Path of the log file.
        /// Used to read / write log messages to that file
        /// </summary>
        static private string _logFile = string.Empty;
        /// <summary>
        /// The value is taken as given; whether it points to a usable file is checked only when a
        /// message is written.
        /// </summary>
        public static string LogFile
        {
            get
            {
                return _logFile;
            }
            set
            {
                _logFile = value;
            }
        }

        /// <summary>
        /// Write an Info Level log message
        /// </summary>
        /// <param name="message"></param>
        static public void Info(String message, bool isEnableCmdOutput = false)
        {
            logMessage(message, LogLevel.Info2);
            if (isEnableCmdOutput) { Console.WriteLine(message); }
        }

        /// <summary>
        /// Successfully Executed code after an Information message
        /// </summary>
        /// <param name="message"></param>
        static public void Success(String message, bool isEnableCmdOutput = false)
        {
            logMessage(message, LogLevel.Success2);
            if (isEnableCmdOutput) { Console.WriteLine(message); }
        }

        /// <summary>
        /// Write a Warning message
        /// Expected the code to meet the expectations but  
        /// lets developer know that give module didn't met the expectations
        /// </summary>
        /// <param name="message"></param>
        static public void Warning(String message, bool isEnableCmdOutput = false)
        {
            logMessage(message, LogLevel.Warning2);
            if (isEnableCmdOutput) { Console.WriteLine(message); }

        }

        /// <summary>
        /// Write an Error Log message.
        /// Code encounterd an error due to some dependency factor    
        /// </summary>
        /// <param name="message"></param>
        static public void Error(String message, bool isEnableCmdOutput = false)
        {
            logMessage(message, LogLevel.Error2);
            if (isEnableCmdOutput) { Console.WriteLine(message); }
        }

        /// <summary>
        /// The values 0 to 3 are compared only for equality, never combined as bits, so they behave
        /// as plain distinct levels.
        /// </summary>
        [Flags]
        enum LogLevel
        {
            Info2 = 0,
            Success2 = 1,
            Warning2 = 2,
            Error2 = 3,
        }

        /// <summary>
        /// Internal/Private method to write log messages at different severity levels
        /// </summary>
        /// <param name="message">Message to print</param>
        /// <param name="severity"> 
        /// Info2 - Writes Info level Logs. This can be used for logs in normal working scenario.
        /// Success2 - Writes success level Logs
        /// Warning2 - Writes warning level Logs. Use this to indicate not to fail when an exception occurs.
        /// Error2 - Writes error level Logs. use this when scenario results in a failure.
        /// </param>
        static private void logMessage(String message, LogLevel severity)
        {
            // Every failure, from a bad path to a locked file, is swallowed by the empty catch, so
            // logging never throws to the caller and a failed write leaves no trace.
            try
            {
                //.NET tries to write time as per installed OS's language style.
                //That is an issue when OS is set to non-English language and actual progress info shows Local Time.
                //For consistency and readability the time stamp is written in English, leaving the caller's culture as it is.
                System.Globalization.CultureInfo english = System.Globalization.CultureInfo.GetCultureInfo("en-US");

                // With the "yyy" year specifier the year is still written in full, so the prefix
                // looks like "[03/07/2024 14:05:09.123]: " in local time.
                String timeStamp = DateTime.Now.ToString("[MM/dd/yyy HH:mm:ss.fff]: ", english);
                if (severity.Equals(LogLevel.Info2))
                {
                    timeStamp += "[INFO] " + message;
                }
                else if (severity.Equals(LogLevel.Success2))
                {
                    timeStamp += "[SUCCESS] " + message;
                }
                else if (severity.Equals(LogLevel.Warning2))
                {
                    timeStamp += "[WARNING] " + message;
                }
                else if (severity.Equals(LogLevel.Error2))
                {
                    timeStamp += "[ERROR] " + message;
                }

                // With no path set, for example an empty or null LogFile, nothing is written, but
                // the console echo in the public methods still happens.
                if (!string.IsNullOrEmpty(_logFile))
                {
                    // The file is opened, appended and closed on every call, so each line reaches
                    // the file straight away and no handle stays open between calls.
                    using (StreamWriter sWriter = File.AppendText(_logFile))
                    {
                        sWriter.AutoFlush = true;
                        sWriter.WriteLine(timeStamp);
                        sWriter.Close();
                    }
                }
            }
            catch (Exception) { }
        } // logMessage()
    } //Log Class
}
