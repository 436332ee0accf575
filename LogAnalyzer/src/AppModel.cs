using System.Collections.Generic;

namespace LogAnalyzer
{
    /// <summary>
    /// A product whose logs the Log Collect window gathers.
    /// </summary>
    public class AppModel
    {
        public string DisplayName { get; set; }
        /// <summary>Key under HKCU\SOFTWARE\Sollano\.</summary>
        public string RegistryName { get; set; }
        /// <summary>Folder under LocalAppData\Sollano\ that holds "log\".</summary>
        public string LogDirectory { get; set; }
        /// <summary>Folder under AppData\SollaNo\InstallShield_Log\.</summary>
        public string InstallShellDirectory { get; set; }
        public bool HasIscan { get; set; }
        public bool HasSalesforce { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public static class AppNames
    {
        /// <summary>
        /// The order is fixed: the three apps that AskForRestart names and that keep their log
        /// level under a ProjectList subkey.
        /// </summary>
        public static readonly IList<AppModel> All = new List<AppModel>
        {
            new AppModel { DisplayName = "WorldCard", RegistryName = "WorldCard", LogDirectory = "WorldCard", InstallShellDirectory = "WorldCard", HasIscan = true },
            new AppModel { DisplayName = "WorldCard Cloud", RegistryName = "WorldcardCloud", LogDirectory = "WorldcardCloud", InstallShellDirectory = "WorldcardCloud", HasIscan = true },
            new AppModel { DisplayName = "WorldCard Team", RegistryName = "WorldCardTeam", LogDirectory = "WorldCardTeam", InstallShellDirectory = "WorldCardTeam", HasIscan = true, HasSalesforce = true },
        }.AsReadOnly();
    }
}
