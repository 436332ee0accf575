using System;

namespace LogAnalyzer
{
    public enum SORT_COLUMN
    {
        LOG_TIME,
        LOG_LEVEL,
        LOG_CONTENT,
        LOG_FILE_NAME,
        LOG_MODULE
    }

    /// <summary>
    /// Used as a sign by ComposedLog.SortComparer.
    /// </summary>
    public enum SORT_DIRECTION
    {
        SORT_ASCENDING = 1,
        SORT_DIRECTION_ASCEND = 1,
        SORT_DIRECTION_DESCEND = -1
    }

    /// <summary>
    /// Who started a change of the imported-file selection.
    /// </summary>
    public enum SELECTION_ISSUED
    {
        CLEAR_ISSUED,
        BINDING_ISSUED
    }

    public delegate void UpdateProgressEventHandler(double fraction, object state);

    /// <summary>
    /// One Application event log entry as the Log Collect window lists and exports it.
    /// </summary>
    public class EventLogModel
    {
        public string Source { get; set; }
        public long InstanceId { get; set; }
        public string Message { get; set; }
        public DateTime TimeGenerated { get; set; }
        public string UserName { get; set; }
        public string EntryType { get; set; }
    }

    /// <summary>
    /// Client details read from a Startup log; kept in APSettings.XML.
    /// </summary>
    public class ClientInfo
    {
        public string SWVersion { get; set; }
        public string OSVersion { get; set; }
        public string CPUInfo { get; set; }
        public string MemoryInfo { get; set; }

        public ClientInfo()
        {
        }
    }
}
