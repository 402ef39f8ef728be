#pragma warning disable 1591

namespace CalriBex.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        public Settings() {
            // Mono saves a string setting that still holds its default as empty; assigning each
            // value again before a save writes it out.
            this.SettingsSaving += new global::System.Configuration.SettingsSavingEventHandler(this.RewriteValues);
        }
        
        private void RewriteValues(object sender, global::System.ComponentModel.CancelEventArgs e) {
            foreach (global::System.Configuration.SettingsPropertyValue value in this.PropertyValues) {
                value.PropertyValue = value.PropertyValue;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int SSDPort {
            get {
                return ((int)(this["SSDPort"]));
            }
            set {
                this["SSDPort"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int DiscoveryTime {
            get {
                return ((int)(this["DiscoveryTime"]));
            }
            set {
                this["DiscoveryTime"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int NonSSLPort {
            get {
                return ((int)(this["NonSSLPort"]));
            }
            set {
                this["NonSSLPort"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ScanStation {
            get {
                return ((string)(this["ScanStation"]));
            }
            set {
                this["ScanStation"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string STIScanner {
            get {
                return ((string)(this["STIScanner"]));
            }
            set {
                this["STIScanner"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool StartAtLogon {
            get {
                return ((bool)(this["StartAtLogon"]));
            }
            set {
                this["StartAtLogon"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("255.255.255.255")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string BroadcastAddress {
            get {
                return ((string)(this["BroadcastAddress"]));
            }
            set {
                this["BroadcastAddress"] = value;
            }
        }
    }
}

#pragma warning restore 1591
