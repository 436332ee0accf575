namespace LogAnalyzer
{
    /// <summary>
    /// Local program's setting information.
    /// </summary>
    public class LocalEnviObj
    {
        #region "Attributes"
        /// <summary>
        /// Plain setting holder: properties store values as given with no validation, so paths stay
        /// null until assigned.
        /// </summary>
        private string m_strLogPath;
        private string m_strTargetPath;
        private string m_strProjectPath;
        private string m_strTempPath;
        /// <summary>
        /// This holds the default LOG_LEVEL value until SystemLogLevel is set.
        /// </summary>
        private LOG_LEVEL m_LogLevel;
        #endregion

        #region "Properties"

        /// <summary>
        /// System's log level.
        /// </summary>
        /// <value></value>
        public LOG_LEVEL SystemLogLevel { get { return m_LogLevel; } set { m_LogLevel = value; } }

        /// <summary>
        /// Log file' save path
        /// </summary>
        /// <value>Log file path</value>
        public string LogPath { get { return m_strLogPath; } set { m_strLogPath = value; } }

        /// <summary> 
        /// 報告自動儲存路徑
        /// </summary>
        public string TargetPath { get { return m_strTargetPath; } set { m_strTargetPath = value; } }

        /// <summary> 
        /// 專案存放路徑
        /// </summary>
        public string ProjectPath { get { return m_strProjectPath; } set { m_strProjectPath = value; } }
        /// <summary> 
        /// Temp壓縮檔存放路徑
        /// </summary>
        public string TempPath { get { return m_strTempPath; } set { m_strTempPath = value; } }

        /// <summary>
        /// Program path。
        /// </summary>
        /// <value>The program path.</value>
        public string ProgramPath { get; set; }
        #endregion

    }
}
