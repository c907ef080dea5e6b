/*
 * Writes what the installer and an earlier run leave in the registry, under the key of the
 * running executable's name, as MainSettings reads them.
 */
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelriTra.Tests
{
    /// <summary>
    /// All tests share these registry keys and the static settings, which is why the assembly turns
    /// off parallel test runs.
    /// </summary>
    internal static class TestRegistry
    {
        /// <summary>
        /// The key path ends in App.ExecutableName, so the keys follow the name of the running test
        /// host.
        /// </summary>
        private static string Key
        {
            get { return @"SOFTWARE\VelriTra\" + App.ExecutableName; }
        }

        /// <summary>
        /// Writes fixed installer values in the 64-bit LocalMachine view, where only the name,
        /// culture and version vary. Unless keepSettings is set, it then deletes the user key. The
        /// false argument keeps that delete from throwing when the key is absent.
        /// </summary>
        public static void Install(string appName = "VelriTra", string cultureCode = "en-US", string version = "1.0.0.0", bool keepSettings = false)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var subKey = baseKey.CreateSubKey(Key))
            {
                subKey.SetValue("InstallPath", "/opt/velritra");
                subKey.SetValue("InstallTime", "2026-12-01 10:00:00");
                subKey.SetValue("AppVersion", version);
                subKey.SetValue("AppName", appName);
                subKey.SetValue("InstanceListName", "default");
                subKey.SetValue("CultureCode", cultureCode);
                subKey.SetValue("Owner", "Owner");
                subKey.SetValue("Copyright", "Copyright");
                subKey.SetValue("Www", "http://www.webcams.example/");
                subKey.SetValue("WwwLabel", "webcams");
            }
            if (!keepSettings)
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                    baseKey.DeleteSubKeyTree(Key, false);
        }

        /// <summary>
        /// Sets the user key's Settings value directly, so a test can plant XML for Load that Save
        /// would never write.
        /// </summary>
        public static void SaveSettingsXml(string xml)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            using (var subKey = baseKey.CreateSubKey(Key))
                subKey.SetValue("Settings", xml);
        }
    }
}
