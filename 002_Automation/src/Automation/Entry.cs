/*
 * Program entry point: parses the command line into run settings and requires both a log folder
 * and a log file name before doing anything else. It then applies the browser update policy if it
 * is not already set, and hands the settings to the launcher. The script runs only when the
 * launcher's Initialize returns true.
 */
using System;
using System.Reflection;
using zenroTia.Common.Utilities;

namespace Automation
{
    class Entry
    {
        static void Main(string[] args)
        {
            // Any exception that is not handled ends the process through CrashHandler with exit
            // code 0.
            AppDomain.CurrentDomain.UnhandledException
            += new UnhandledExceptionEventHandler(CrashHandler);
            #region code
            try
            {
                RunSettings cmdlet_arg = new RunSettings(args);

                string logfilepath = cmdlet_arg.LogFilePath;
                string logfilename = cmdlet_arg.LogFileName;

                if (!string.IsNullOrEmpty(logfilepath) && !string.IsNullOrEmpty(logfilename))
                {
                    // This is set first so every later Log call, including the launcher's, writes
                    // here; for example, folder C:\Logs and name run.txt give C:\Logs\run.txt.
                    Log.LogFile = logfilepath + "\\" + logfilename;

                    if (!GoogleUpdateBlocker.IsPolicySet())
                    {
                        bool isPolicyApplied = GoogleUpdateBlocker.ApplyUpdatePolicy();

                        if (!GoogleUpdateBlocker.BlockerFilesExist())
                        {
                            // Errors while stopping update services are swallowed, so the launch
                            // still goes ahead.
                            try
                            {
                                GoogleUpdateBlocker.StopUpdateServices();
                                GoogleUpdateBlocker.SetUpdateBlocked(true);
                            }
                            catch
                            {
                            }
                        }
                    }

                    LauncherScript objICAClient = new LauncherScript();

                    if (!objICAClient.Initialize(cmdlet_arg))
                    {
                        return;
                    }

                    objICAClient.RunLauncherScript();
                }
                else
                    Console.WriteLine("Arguments Missing Error: Could not find valid log file Name or Path, Please try again!.");
            }

            catch (Exception Ex)
            {
                Console.WriteLine("Main Exception: " + Ex);
                return;
            }

            #endregion
        }

        private static void CrashHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Environment.Exit(0);
        }
    }
}
