// Stand-in install of the ICA client on this machine: writes, through Mono's registry, the HKLM
// values that the program's prerequisite checks read. The client's folder points at the built
// WFICALib stand-in, named by ICA_CLIENT_FOLDER. Run with: csharp install.cs
using Microsoft.Win32;

var folder = System.Environment.GetEnvironmentVariable("ICA_CLIENT_FOLDER");
using (var client = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Citrix\ICA Client"))
{
    client.SetValue("InstallFolder", folder);
}
using (var ccm = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Citrix\ICA Client\CCM"))
{
    ccm.SetValue("AllowLiveMonitoring", 1, RegistryValueKind.DWord);
    ccm.SetValue("AllowSimulationAPI", 1, RegistryValueKind.DWord);
}
System.Console.WriteLine("ICA client stand-in installed at " + folder);
