using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using zenroTia.Common.Utilities;

// Log, the registry and the one chromedriver on port 9515 are shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Automation.Tests
{
    static class TestSupport
    {
        /// <summary>
        /// A secret as the monitoring system passes it: DPAPI-protected for this user, in base64.
        /// </summary>
        public static string Protect(string plain)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null,
                DataProtectionScope.CurrentUser));
        }

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "automation-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// Points Log at a new file in a new folder and gives its path.
        /// </summary>
        public static string NewLog()
        {
            Log.LogFile = Path.Combine(NewFolder(), "test.log");
            return Log.LogFile;
        }

        public static string ReadLog(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public static string RepoRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "start.sh")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }

        public static string PortalUrl(string page)
        {
            return new Uri(Path.Combine(RepoRoot, "stubs", "portal")).AbsoluteUri + "/" + page;
        }
    }
}
