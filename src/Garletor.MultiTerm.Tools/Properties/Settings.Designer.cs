namespace Garletor.MultiTerm.Tools.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.5.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("GARLETOR\\GARLETOR MultiTerm\\Termbases\\")]
        public string TermbasesPath {
            get {
                return ((string)(this["TermbasesPath"]));
            }
            set {
                this["TermbasesPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LocalTermbaseUpdate")]
        public string LogFile {
            get {
                return ((string)(this["LogFile"]));
            }
            set {
                this["LogFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("GARLETOR International\\MultiTerm\\Termbases\\MTMaster.mdb")]
        public string OldMTMasterPath {
            get {
                return ((string)(this["OldMTMasterPath"]));
            }
            set {
                this["OldMTMasterPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("GARLETOR International\\MultiTerm\\Termbases\\Backup\\MTMaster.mdb")]
        public string MTMasterBackupPath {
            get {
                return ((string)(this["MTMasterBackupPath"]));
            }
            set {
                this["MTMasterBackupPath"] = value;
            }
        }
    }
}
