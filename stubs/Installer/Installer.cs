/*
 * Stand-in for the screensaver's installer, which is not part of this project. It writes the
 * values the installer leaves in the local machine hive under SOFTWARE\VelriTra\<executable name>,
 * where MainSettings reads them. Given a file, it also saves that file as the user's settings, as
 * the settings dialog would after OK.
 * Usage: Installer.exe [executable name, default VelriTra] [settings XML file]
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Installer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var name = args.Length > 0 ? args[0] : "VelriTra";
            var key = @"SOFTWARE\VelriTra\" + name;
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var subKey = baseKey.CreateSubKey(key))
            {
                subKey.SetValue("InstallPath", AppDomain.CurrentDomain.BaseDirectory);
                subKey.SetValue("InstallTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                subKey.SetValue("AppVersion", "1.0.0.0");
                subKey.SetValue("AppName", "VelriTra");
                subKey.SetValue("InstanceListName", "default");
                subKey.SetValue("CultureCode", "en-US");
                subKey.SetValue("Owner", "VelriTra");
                subKey.SetValue("Copyright", "(c) VelriTra");
                subKey.SetValue("Www", "http://www.webcams.example/");
                subKey.SetValue("WwwLabel", "www.webcams.example");
            }
            Console.WriteLine("Installer values written to " + key);
            if (args.Length > 1)
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                using (var subKey = baseKey.CreateSubKey(key))
                {
                    subKey.SetValue("Settings", File.ReadAllText(args[1]));
                }
                Console.WriteLine("Settings saved from " + args[1]);
            }
        }
    }
}
