namespace CommonLog
{
    /// <summary>
    /// What a logger needs: where its files go, the highest level written and the program's folder.
    /// </summary>
    public class EnviObj
    {
        public string LogPath { get; set; }
        public LOG_LEVEL SystemLogLevel { get; set; }
        public string ProgramPath { get; set; }
    }
}
