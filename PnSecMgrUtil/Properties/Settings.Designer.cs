#pragma warning disable 1591

namespace PnSecMgrUtil.Properties {
    
    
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
        
        [global::System.Configuration.DefaultSettingValueAttribute("ShareScanService")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ServiceName {
            get {
                return ((string)(this["ServiceName"]));
            }
            set {
                this["ServiceName"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection Certificates {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["Certificates"]));
            }
            set {
                this["Certificates"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string CertificateThumbPrint {
            get {
                return ((string)(this["CertificateThumbPrint"]));
            }
            set {
                this["CertificateThumbPrint"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int DiscoveryPortNumber {
            get {
                return ((int)(this["DiscoveryPortNumber"]));
            }
            set {
                this["DiscoveryPortNumber"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("443")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int SSLPortNumber {
            get {
                return ((int)(this["SSLPortNumber"]));
            }
            set {
                this["SSLPortNumber"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int NonSSLPortNumber {
            get {
                return ((int)(this["NonSSLPortNumber"]));
            }
            set {
                this["NonSSLPortNumber"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool SSLStatus {
            get {
                return ((bool)(this["SSLStatus"]));
            }
            set {
                this["SSLStatus"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool SSL128Bits {
            get {
                return ((bool)(this["SSL128Bits"]));
            }
            set {
                this["SSL128Bits"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool SSL256Bits {
            get {
                return ((bool)(this["SSL256Bits"]));
            }
            set {
                this["SSL256Bits"] = value;
            }
        }
    }
}

#pragma warning restore 1591
