/*
 * Stops Google Update from running and updating, in three separate ways: it stops its two Windows
 * services, renames GoogleUpdate.exe under both Program Files folders, and writes update policy
 * values under HKEY_LOCAL_MACHINE. The public methods swallow exceptions. Failures therefore show
 * only through the bool results of BlockerFilesExist, IsPolicySet and ApplyUpdatePolicy, or not at
 * all. SetUpdateBlocked kills running GoogleUpdate processes before it moves any files. Writing
 * under Program Files and HKEY_LOCAL_MACHINE needs the process to run with administrator rights.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Automation
 {
    class GoogleUpdateBlocker
     {
        public GoogleUpdateBlocker()
         {
        }
        /// <summary>
        /// Both the 64-bit and the x86 Program Files locations are listed, so either install layout
        /// is covered. The _Blocked names are the rename targets that BlockerFilesExist looks for.
        /// </summary>
        static string UpdateExePath = @"C:\Program Files\Google\Update\GoogleUpdate.exe";
        static string UpdateExePathX86 = @"C:\Program Files (x86)\Google\Update\GoogleUpdate.exe";
        static string BlockedExePath = @"C:\Program Files\Google\Update\GoogleUpdate_Blocked.exe";
        static string BlockedExePathX86 = @"C:\Program Files (x86)\Google\Update\GoogleUpdate_Blocked.exe";
        /// <summary>
        /// This path is relative to HKEY_LOCAL_MACHINE and is shared by the policy read, write and
        /// delete methods below.
        /// </summary>
        static string PolicyKeyPath = @"SOFTWARE\Policies\Google\Update\";
        public static void StopUpdateServices()
         {
            // Each service gets up to 2000 ms to reach Stopped, so this call can block for roughly
            // four seconds in the worst case.
            StopService("gupdate", 2000);
            StopService("gupdatem", 2000);
        }
        /// <summary>
        /// Only a service in the Running state is stopped, and stopped, paused or pending services
        /// are left as they are. If the service does not exist, reading Status throws. A
        /// WaitForStatus timeout also throws. The empty catch absorbs both cases.
        /// </summary>
        static void StopService(string serviceName, int timeoutMilliseconds)
        {
            try
             {
                using (ServiceController service = new ServiceController(serviceName))
                if (service != null)
                 {
                    switch (service.Status) {
                        case ServiceControllerStatus.Running:
                            TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                            service.Stop();
                            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                            break;
                        default:
                            break;
                    }
                }
            }
            catch {
            }
        }
        /// <summary>
        /// Kills each process with this name that has not exited. Because the catch sits outside
        /// the loop, one failing Kill ends the loop for the remaining processes.
        /// </summary>
        static void KillProcesses(string processName)
        {
            try
             {
                foreach (Process process in Process.GetProcessesByName(processName)) {
                    if (process != null)
                     {
                        switch (process.HasExited) {
                            case false:
                                process.Kill();
                                break;
                        }
                    }
                }
            }
            catch {
            }
        }
    /// <summary>
    /// Returns true when at least one of the two _Blocked files is present, meaning at least one
    /// install has been renamed.
    /// </summary>
    public static bool BlockerFilesExist()
         {
            try
             {
                if (!File.Exists(BlockedExePath)) {
                    if (!File.Exists(BlockedExePathX86))
                     {
                        return false;
                    }
                }
                return true;
            }
            catch {
            }
            return false;
        }
    /// <summary>
    /// With true, each live executable is renamed to its _Blocked name, and with false the rename
    /// is reversed. A source that does not exist is skipped inside MoveExecutable, so a machine
    /// with only one of the two installs is handled. A second call with the same flag finds nothing
    /// to move.
    /// </summary>
    public static void SetUpdateBlocked(bool blocked)
        {
            try
             {
                KillProcesses("GoogleUpdate");
                if (blocked)
                 {
                    MoveExecutable(UpdateExePath, BlockedExePath);
                    MoveExecutable(UpdateExePathX86, BlockedExePathX86);
                }
                else {
                    MoveExecutable(BlockedExePath, UpdateExePath);
                    MoveExecutable(BlockedExePathX86, UpdateExePathX86);
                }
            }
            catch (Exception) {
            }
        }
    /// <summary>
    /// File.Move throws if the destination already exists. That exception is absorbed, and the
    /// source file is left where it was.
    /// </summary>
    public static void MoveExecutable(string sourcePath, string destinationPath)
         {
            try
             {
                if (File.Exists(sourcePath))
                 {
                    File.Move(sourcePath, destinationPath);
                    if (Directory.Exists(destinationPath))
                     {
                        Directory.Delete(sourcePath);
                    }
                }
            }
            catch {
            }
        }
        public static bool IsPolicySet()
         {
            try
             {
                RegistryKey policyKey = null;
                // The open has its own try, so a refused open leaves policyKey null and the method
                // falls through to false.
                try
                 {
                    policyKey = Registry.LocalMachine.OpenSubKey(PolicyKeyPath, true);
                }
                catch {
                }
                using (policyKey)
                if (policyKey != null)
                 {
                    object checkPeriod = policyKey.GetValue(@"AutoUpdateCheckPeriodMinutes");
                    object checksDisabled = policyKey.GetValue(@"DisableAutoUpdateChecksCheckboxValue");
                    object updateDefault = policyKey.GetValue(@"UpdateDefault");
                    // Returns true only when all three values exist and equal 0, 1 and 0 in that
                    // order. Any other value, or one that Convert.ToDecimal cannot convert (which
                    // throws into the outer catch), yields false.
                    if (checkPeriod != null && checksDisabled != null && updateDefault != null)
                     {
                        if (Convert.ToDecimal(checkPeriod) == decimal.Zero)
                         {
                            if (Convert.ToDecimal(checksDisabled) == decimal.One)
                             {
                                if (Convert.ToDecimal(updateDefault) == decimal.Zero)
                                 {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch {
            }
            return false;
        }
    /// <summary>
    /// Deletes the whole policy key tree first, so any other values under it are dropped, then
    /// recreates the key and writes the triple that IsPolicySet checks. It returns true only after
    /// all three SetValue calls succeed.
    /// </summary>
    public static bool ApplyUpdatePolicy()
         {
            try
             {
                try
                 {
                    Registry.LocalMachine.DeleteSubKeyTree(PolicyKeyPath);
                }
                catch {
                }
                RegistryKey policyKey = Registry.LocalMachine.OpenSubKey(PolicyKeyPath, true);
                // Makes sure the key exists. The created key is closed here and reopened writable
                // just below, so the writes go through a single handle.
                if (policyKey == null)
                 {
                    RegistryKey createdKey = Registry.LocalMachine.CreateSubKey(PolicyKeyPath);
                    createdKey.Close();
                }
                else
                    policyKey.Close();
                policyKey = Registry.LocalMachine.OpenSubKey(PolicyKeyPath, true);
                using (policyKey)
                if (policyKey != null)
                 {
                    // Writes 0, 1 and 0, the exact triple that IsPolicySet accepts.
                    policyKey.SetValue(@"AutoUpdateCheckPeriodMinutes", Convert.ToDecimal(0), RegistryValueKind.DWord);
                    policyKey.SetValue(@"DisableAutoUpdateChecksCheckboxValue", Convert.ToDecimal(1), RegistryValueKind.DWord);
                    policyKey.SetValue(@"UpdateDefault", Convert.ToDecimal(0), RegistryValueKind.DWord);
                    policyKey.Close();
                    return true;
                }
            }
            catch {
            }
            return false;
        }
        /// <summary>
        /// DeleteSubKeyTree throws when the key is absent, and that is absorbed here, so calling
        /// this on a machine without the policy has no effect.
        /// </summary>
        public static void RemoveUpdatePolicy()
         {
            try
             {
                Registry.LocalMachine.DeleteSubKeyTree(PolicyKeyPath);
            }
            catch {
            }
        }
    }
}
