/*
 * Whole-application settings object, stored as one XML string in the current user's registry and
 * seeded from installer values in the local machine hive. Load reads that string and deserializes
 * it, then marks the settings uninitialized if no views are chosen. Save serializes the whole
 * object and writes it back, creating the key when absent. New builds defaults and fills in
 * install data. FillInitData can rerun in upgrade mode to refresh install values without touching
 * the chosen culture.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;
using VelriTra.Settings.Data;
namespace VelriTra.Settings
{
    [Serializable]
    public class MainSettings
    {
        [XmlElement("DisplayedInstance")]
        public InstanceSettings DisplayedInstance { get; set; }

        /// <summary>
        /// The views the screensaver rotates through; an empty list makes Load reset IsInitialized.
        /// </summary>
        public List<InstanceSettings> DisplayedInstances { get; set; }
        
        public DisplaySettings Display { get; set; }

        public LocaleSettings Locale { get; set; }

        public SourceSettings Source { get; set; }

        public CustomizationSettings Customization { get; set; }

        public string InstallPath { get; set; }

        public string InstallTime { get; set; }

        public string Version { get; set; }

        public bool IsInitialized { get; set; }

        public bool DebugMode { get; set; }


        /// <summary>
        /// Creates every child section, so a fresh object has no null sections and an empty view
        /// list.
        /// </summary>
        public MainSettings()
        {
            DisplayedInstances = new List<InstanceSettings>();
            Display = new DisplaySettings();
            Locale = new LocaleSettings();
            Source = new SourceSettings();
            Customization = new CustomizationSettings();
        }

        static string regKey = @"SOFTWARE\VelriTra";

        
        /// <summary>
        /// Key path per executable, so each screensaver executable keeps its own settings under the
        /// shared SOFTWARE\VelriTra key.
        /// </summary>
        private static string GetRegKey()
        {
            return string.Format(@"{0}\{1}", regKey, App.ExecutableName);
        }

        public void Save()
        {
            using (StringWriter writer = new StringWriter())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MainSettings));
                serializer.Serialize(writer, this);

                PutData(writer.ToString());
            }
        }


        public static bool Exists()
        {
            return GetData() != null;
        }

        private static string GetData()
        {
                // Both hives are opened in the 64-bit registry view, so 32-bit and 64-bit
                // processes on 64-bit Windows read and write the same keys.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey subKey = baseKey.OpenSubKey(GetRegKey()))
                    {
                        // A missing key gives null, which Exists reports as no saved settings.
                        if (subKey == null)
                            return null;
                        return (string)subKey.GetValue("Settings");
                    }
                }

        }

        private static void PutData(string data)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
            {
                // Opens the key writable, creating it on first save; the finally block releases
                // the key handle even when writing fails.
                RegistryKey sk = baseKey.OpenSubKey(GetRegKey(), true);
                if(sk == null)
                    sk = baseKey.CreateSubKey(GetRegKey());
                try
                {
                    sk.SetValue("Settings", data);
                }
                finally
                {
                    if (sk != null)
                        sk.Dispose();
                }

            }
        }
        

        public static MainSettings Load()
        {
            string xml = GetData();
             using (StringReader reader = new StringReader(xml))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(MainSettings));
                // XmlSerializer sets each property in turn, so a stored InstanceDurationS outside
                // 20..600 makes deserialization throw.
                MainSettings settings = (MainSettings)deserializer.Deserialize(reader);
                // Runs after deserialization so that settings saved with no chosen views are
                // treated as not set up.
                MaintainCompatibility(settings);
                return settings;
            }
        }

        private static void MaintainCompatibility(MainSettings settings)
        {
            if (settings.DisplayedInstances == null || settings.DisplayedInstances.Count == 0)
                settings.IsInitialized = false;
        }

        /// <summary>
        /// Defaults plus install data, without reading any saved user settings.
        /// </summary>
        public static MainSettings New()
        {
            MainSettings settings = new MainSettings();
            settings.FillInitData();
            return settings;
        }

        /// <summary>
        /// Reads the installer's AppVersion from the local machine hive, not from the per-user
        /// settings.
        /// </summary>
        public static string GetInstallVersion()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(GetRegKey()))
                {
                    return (string)subKey.GetValue("AppVersion");
                }
            }
        }

        public static string GetInstallTime()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(GetRegKey()))
                {
                    return (string)subKey.GetValue("InstallTime");
                }
            }
        }

        public void FillInitData(bool upgradeMode = false)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey subKey = baseKey.OpenSubKey(GetRegKey()))
                {
                    // Every value comes from the installer's key in the local machine hive; a
                    // missing value sets the property to null.
                    InstallPath = (string)subKey.GetValue("InstallPath");
                    InstallTime = (string)subKey.GetValue("InstallTime");
                    Version = (string)subKey.GetValue("AppVersion");
                    Customization.AppName = (string)subKey.GetValue("AppName");
                    Source.InstanceListName = (string)subKey.GetValue("InstanceListName");


                    // Upgrade mode leaves the current culture as it is, so a user's chosen
                    // language survives while the other install values are refreshed.
                    if(!upgradeMode)
                        Locale.CultureCode = (string)subKey.GetValue("CultureCode");

                    Customization.Owner = (string)subKey.GetValue("Owner");
                    Customization.Copyright = (string)subKey.GetValue("Copyright");
                    Customization.Www = (string)subKey.GetValue("Www");
                    Customization.WwwLabel = (string)subKey.GetValue("WwwLabel");
                }
            }
        }
    }
}
