/*
 * Branding values from the installer, serializable with the rest of the settings and shown in the
 * settings dialog.
 */
using System;

namespace VelriTra.Settings.Data
{
    [Serializable]
    public class CustomizationSettings
    {
        public string AppName { get; set; }
        public string Owner { get; set; }
        public string Copyright { get; set; }
        public string Www { get; set; }
        public string WwwLabel { get; set; }
    }
}
