namespace LogAnalyzer.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx (English).
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("LogAnalyzer.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string AskDeleteExistingLog => ResourceManager.GetString("AskDeleteExistingLog", resourceCulture);

        public static string AskForRestartContent => ResourceManager.GetString("AskForRestartContent", resourceCulture);

        public static string AskForRestartTitle => ResourceManager.GetString("AskForRestartTitle", resourceCulture);

        public static string Btn_Import_ToolTip => ResourceManager.GetString("Btn_Import_ToolTip", resourceCulture);

        public static string Btn_TwailCallerTest => ResourceManager.GetString("Btn_TwailCallerTest", resourceCulture);

        public static string CMBX_DEFAULT_UNSPECIFIED_Text => ResourceManager.GetString("CMBX_DEFAULT_UNSPECIFIED_Text", resourceCulture);

        public static string CreateTempDirError => ResourceManager.GetString("CreateTempDirError", resourceCulture);

        public static string ExecuteProcessError => ResourceManager.GetString("ExecuteProcessError", resourceCulture);

        public static string ExtractTempError => ResourceManager.GetString("ExtractTempError", resourceCulture);

        public static string GVCH_LogTime_Text => ResourceManager.GetString("GVCH_LogTime_Text", resourceCulture);

        public static string GVCH_LogLevel_Text => ResourceManager.GetString("GVCH_LogLevel_Text", resourceCulture);

        public static string GVCH_LogMessage_Text => ResourceManager.GetString("GVCH_LogMessage_Text", resourceCulture);

        public static string GVCH_LogFileName_Text => ResourceManager.GetString("GVCH_LogFileName_Text", resourceCulture);

        public static string GVCH_LogModuleName_Text => ResourceManager.GetString("GVCH_LogModuleName_Text", resourceCulture);

        public static string IsAdministrator => ResourceManager.GetString("IsAdministrator", resourceCulture);

        public static string MlgShowResualt_Text => ResourceManager.GetString("MlgShowResualt_Text", resourceCulture);

        public static string MlgRunOutlook_Text => ResourceManager.GetString("MlgRunOutlook_Text", resourceCulture);

        public static string MlgDecompressionComplete_Text => ResourceManager.GetString("MlgDecompressionComplete_Text", resourceCulture);

        public static string MlgNoZip_Text => ResourceManager.GetString("MlgNoZip_Text", resourceCulture);

        public static string ScannerManagerTooLow => ResourceManager.GetString("ScannerManagerTooLow", resourceCulture);

        public static string ScannerPathPermission => ResourceManager.GetString("ScannerPathPermission", resourceCulture);

        public static string ScannerPathNotExist => ResourceManager.GetString("ScannerPathNotExist", resourceCulture);

        public static string Title_StartupWindow_Text => ResourceManager.GetString("Title_StartupWindow_Text", resourceCulture);

        public static string ToolTipClickToSort_Text => ResourceManager.GetString("ToolTipClickToSort_Text", resourceCulture);
    }
}
