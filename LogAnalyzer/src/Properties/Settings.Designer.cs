namespace LogAnalyzer.Properties
{
    /// <summary>
    /// User-scoped settings of the Log Tool.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// When set and the tool runs elevated, the start window opens the Log Collect window at once.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsRestartCollector
        {
            get { return ((bool)(this["IsRestartCollector"])); }
            set { this["IsRestartCollector"] = value; }
        }
    }
}
