/*
 * Language setting, serializable with the rest of the settings; the culture picks the names of
 * the views.
 */
using System;

namespace VelriTra.Settings.Data
{
    [Serializable]
    public class LocaleSettings
    {
        public string CultureCode { get; set; }
    }
}
