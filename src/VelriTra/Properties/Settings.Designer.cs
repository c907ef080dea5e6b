namespace VelriTra.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("large")]
        public string preferredResolution
        {
            get
            {
                return ((string)(this["preferredResolution"]));
            }
            set
            {
                this["preferredResolution"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool debug_mode
        {
            get
            {
                return ((bool)(this["debug_mode"]));
            }
            set
            {
                this["debug_mode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int instanceRepositoryMode
        {
            get
            {
                return ((int)(this["instanceRepositoryMode"]));
            }
            set
            {
                this["instanceRepositoryMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool showDateLocationOnScreen
        {
            get
            {
                return ((bool)(this["showDateLocationOnScreen"]));
            }
            set
            {
                this["showDateLocationOnScreen"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("120")]
        public int showLocationDuration
        {
            get
            {
                return ((int)(this["showLocationDuration"]));
            }
            set
            {
                this["showLocationDuration"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool rotationDirection
        {
            get
            {
                return ((bool)(this["rotationDirection"]));
            }
            set
            {
                this["rotationDirection"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int rotationSpeed
        {
            get
            {
                return ((int)(this["rotationSpeed"]));
            }
            set
            {
                this["rotationSpeed"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int frameRate
        {
            get
            {
                return ((int)(this["frameRate"]));
            }
            set
            {
                this["frameRate"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.cam-panoramas.example/1.0/cams")]
        public string instanceListUrl
        {
            get
            {
                return ((string)(this["instanceListUrl"]));
            }
            set
            {
                this["instanceListUrl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string localImageDirectories
        {
            get
            {
                return ((string)(this["localImageDirectories"]));
            }
            set
            {
                this["localImageDirectories"] = value;
            }
        }
    }
}
