/*
 * Checks that the Google Update policy applied by GoogleUpdateBlocker reads as set until its
 * UpdateDefault value is overwritten in the registry or the policy is removed, and cleans up in
 * every case.
 */
using Microsoft.Win32;
using Xunit;

namespace Automation.Tests
{
    public class GoogleUpdateBlockerTests
    {
        [Fact]
        public void AppliedPolicyIsSetUntilAValueChangesOrItIsRemoved()
        {
            try
            {
                Assert.True(GoogleUpdateBlocker.ApplyUpdatePolicy());
                Assert.True(GoogleUpdateBlocker.IsPolicySet());

                // The blocker's own path: Mono's registry keeps one cache a path as written.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Google\Update\", true))
                {
                    // Writing 1 over UpdateDefault by hand must make IsPolicySet false, so the
                    // check reads the value itself and not only whether the key exists.
                    key.SetValue("UpdateDefault", 1, RegistryValueKind.DWord);
                }
                Assert.False(GoogleUpdateBlocker.IsPolicySet());

                Assert.True(GoogleUpdateBlocker.ApplyUpdatePolicy());
                GoogleUpdateBlocker.RemoveUpdatePolicy();
                Assert.False(GoogleUpdateBlocker.IsPolicySet());
            }
            finally
            {
                // Runs even when an assert fails, so the policy is not left on the machine for
                // later tests.
                GoogleUpdateBlocker.RemoveUpdatePolicy();
            }
        }
    }
}
