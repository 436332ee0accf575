namespace WpsGoWifi.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.14.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideStartupTip {
            get {
                return ((bool)(this["HideStartupTip"]));
            }
            set {
                this["HideStartupTip"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.DateTime LastLaunchTime {
            get {
                return ((global::System.DateTime)(this["LastLaunchTime"]));
            }
            set {
                this["LastLaunchTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPenId {
            get {
                return ((string)(this["LastPenId"]));
            }
            set {
                this["LastPenId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0")]
        public global::System.Drawing.Point BarLocation {
            get {
                return ((global::System.Drawing.Point)(this["BarLocation"]));
            }
            set {
                this["BarLocation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastScanLang {
            get {
                return ((string)(this["LastScanLang"]));
            }
            set {
                this["LastScanLang"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LastScanLangOrientation {
            get {
                return ((bool)(this["LastScanLangOrientation"]));
            }
            set {
                this["LastScanLangOrientation"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoUpdate {
            get {
                return ((bool)(this["AutoUpdate"]));
            }
            set {
                this["AutoUpdate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.DateTime NextUpdateTime {
            get {
                return ((global::System.DateTime)(this["NextUpdateTime"]));
            }
            set {
                this["NextUpdateTime"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RecoverTextFromTTS {
            get {
                return ((bool)(this["RecoverTextFromTTS"]));
            }
            set {
                this["RecoverTextFromTTS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RecoverTranslateFromTTS {
            get {
                return ((bool)(this["RecoverTranslateFromTTS"]));
            }
            set {
                this["RecoverTranslateFromTTS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RecoverDictFromTTS {
            get {
                return ((bool)(this["RecoverDictFromTTS"]));
            }
            set {
                this["RecoverDictFromTTS"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoSpeak {
            get {
                return ((bool)(this["AutoSpeak"]));
            }
            set {
                this["AutoSpeak"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideDictionaryTip {
            get {
                return ((bool)(this["HideDictionaryTip"]));
            }
            set {
                this["HideDictionaryTip"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastTrasnlateLang {
            get {
                return ((string)(this["LastTrasnlateLang"]));
            }
            set {
                this["LastTrasnlateLang"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastDictionaryLang {
            get {
                return ((string)(this["LastDictionaryLang"]));
            }
            set {
                this["LastDictionaryLang"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int Button1 {
            get {
                return ((int)(this["Button1"]));
            }
            set {
                this["Button1"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Button2 {
            get {
                return ((int)(this["Button2"]));
            }
            set {
                this["Button2"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastConnectType {
            get {
                return ((int)(this["LastConnectType"]));
            }
            set {
                this["LastConnectType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsSendWordNotTrimEnd {
            get {
                return ((bool)(this["IsSendWordNotTrimEnd"]));
            }
            set {
                this["IsSendWordNotTrimEnd"] = value;
            }
        }
        
        /// <summary>
        /// The Wi-Fi relay that WpsWifiClient connects to.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("wss://pc.wss.scanpen-relay.example")]
        public string RelayUrl {
            get {
                return ((string)(this["RelayUrl"]));
            }
            set {
                this["RelayUrl"] = value;
            }
        }
        
        /// <summary>
        /// The WPS Go message hub that WpsGoClient connects to.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("wss://msg.hub.example/ExchangeHub")]
        public string HubUrl {
            get {
                return ((string)(this["HubUrl"]));
            }
            set {
                this["HubUrl"] = value;
            }
        }
    }
}
