/*
 * Turns one log file into a list of ComposedLog entries and, for startup logs, extracts client
 * machine details; it also holds the static colour and module lookup tables. Parse reads the file
 * line by line and recognises two layouts by regular expression: a full date stamp with a
 * parenthesised level, or a time-of-day stamp with a bracketed level. It builds one entry per
 * recognised line and appends any other line to the previous entry. Each entry's module comes from
 * ModuleFileMappingTable, keyed by the file name with its date removed, so that table must be
 * filled before parsing. When the path contains "Startup", ParseStartupInfo then scans the
 * finished entries for known header sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LogAnalyzer
{
    public class LogFile
    {
        /// <summary>
        /// Section headers that are looked for at the start of lines inside startup log entries.
        /// </summary>
        private const string osinfo = "[OS Info]";
        private const string cpuinfo = "[CPU Info]";
        private const string memoryinfo = "[Memory Info]";
        private const string swversion = "[Software Version]";

        /// <summary>
        /// Created anew by each Parse of a startup file and filled by ParseStartupInfo; stays null
        /// for other files.
        /// </summary>
        public ClientInfo ClientInfo;

        public string FullFileName { get; set; }
        public string FileNameWithoutExt
        {
            get
            {
                return Path.GetFileNameWithoutExtension(FullFileName);
            }
        }

        /// <summary>
        /// Cuts the name at its first digit when at least eight characters remain from there, e.g.
        /// "Startup12345678" gives "Startup". With no digit the name is returned whole. With fewer
        /// than eight characters from the digit on, as in "Main1", Substring throws, the exception
        /// is logged and the whole name is returned.
        /// </summary>
        public string FileNameWithoutExtAndDate
        {
            get
            {
                if (!String.IsNullOrEmpty(FileNameWithoutExt))
                {
                    int indexOfDigit = FileNameWithoutExt.IndexOfAny("1234567890".ToCharArray());
                    string date = null;
                    if (indexOfDigit >= 0)
                    {
                        try
                        {
                            date = FileNameWithoutExt.Substring(indexOfDigit, 8);
                            return FileNameWithoutExt.Substring(0, indexOfDigit);
                        }
                        catch (Exception ex)
                        {
                            CommonLog.ExceptionHandler.HandleException(this.GetType().Name, ex);
                            return FileNameWithoutExt;
                        }
                    }
                    return FileNameWithoutExt;
                }
                else
                {
                    return FileNameWithoutExt;
                }
            }
        }

        /// <summary>
        /// Kept out of XML serialization and filled only by Parse, so it is null on a LogFile that
        /// has never been parsed.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<ComposedLog> logList { get; private set; }
        /// <summary>
        /// Set to true by ParseStartupInfo when at least one of the four sections is found.
        /// </summary>
        public bool hasClientInfo = false;

        public LogFile()
        {
            FullFileName = "";
        }

        public LogFile(string fname)
        {
            FullFileName = fname;
        }

        #region ====== LogFile操作相关函数 ======

        /// <summary>
        /// Returns false when the file does not exist, or when a line raises one of the caught
        /// argument exceptions; logList then keeps the entries built before that line. Otherwise
        /// returns true. bRemoveInvalidChars strips NUL characters from each line before matching.
        /// </summary>
        public bool Parse(bool bRemoveInvalidChars = false)
        {
            if (!File.Exists(FullFileName))
            {
                return false;
            }

            // Clearing the existing list means parsing the same object twice does not duplicate
            // entries.
            if (logList==null)
                this.logList=new List<ComposedLog>();
            else
                this.logList.Clear();

            // Format-2 lines carry only a time of day; their date is taken from the file's last
            // write time.
            DateTime lastWriteTime = File.GetLastWriteTime(FullFileName);

            // The true argument lets StreamReader choose the encoding from a byte order mark.
            using (StreamReader reader = new StreamReader(FullFileName, true))
            {


                int lineCount = 0;

                // 动态读取log格式
                // format-1 = year/month/day hour:min:sec:millisec *******  (LL_*_*) msg
                // format-2 = Hour:min:sec-millisec *******  [LL_*] msg
                
                while (true)
                {
                    String line = reader.ReadLine();
                    if (line == null)
                        break;

                    if (bRemoveInvalidChars)
                    {
                        line=line.Replace("\0", ""); // 去掉line中的\0
                    }

                    //precaution to handle misspellings in logs
                    line = line.Replace("(LL_SERIUS_ERROR)", "(LL_SERIOUS_ERROR)");

                    // Counts every physical line, continuation lines included, so logLineNumber is
                    // the 1-based line in the file.
                    lineCount++;

                    //匹配此格式所需要的条件
                    string format1TimePattern = @"[\d]{4}/[\d]{2}/[\d]{2} [\d]{2}:[\d]{2}:[\d]{2}:[\d]{3}";
                    // Format-1 level tags are LL followed by exactly two uppercase words in
                    // parentheses, e.g. (LL_TRACE_LOG); format-2 tags are LL and one uppercase
                    // word in brackets, e.g. [LL_DANGER]. Tags containing digits match neither
                    // pattern.
                    string format1LogLevelPattern = @"\(LL_[A-Z]+_[A-Z]+\)";
                    string format2TimePattern = @"[\d]{2}:[\d]{2}:[\d]{2}-[\d]{3}";
                    string format2LogLevelPattern = @"\[LL_[A-Z]+\]";

                    string targetString = line;

                    // Both flags are declared inside the loop, so every line is tried against
                    // format 1 first and against format 2 only when format 1 fails.
                    bool caseA_always = true;
                    bool caseB_always = false;
                    // Records whether this line became an entry; if not, it is treated as a
                    // continuation of the previous entry.
                    bool caseA_B_logUpdateDone = false;

                    ComposedLog newLog = new ComposedLog();

                    try
                    {

                        MatchCollection match1ts=null, match1ls=null, match2ts=null,match2ls=null;
                        /* format is year/month/day hour:min:sec:millisec *******  (LL_*) msg */
                        if (caseA_always)
                        {
                            match1ts=Regex.Matches(targetString, format1TimePattern, RegexOptions.Multiline);
                            match1ls=Regex.Matches(targetString, format1LogLevelPattern, RegexOptions.Multiline);
                        }

                        if (caseB_always)
                        {
                            match2ts = Regex.Matches(targetString, format2TimePattern, RegexOptions.Multiline);
                            match2ls = Regex.Matches(targetString, format2LogLevelPattern, RegexOptions.Multiline);
                        }

                        // A line counts as format 1 only when it has both a full date-time stamp
                        // and a two-part parenthesised level; either one alone falls through to
                        // the format-2 test.
                        if (match1ts!=null && match1ts.Count >0 && match1ls!=null && match1ls.Count>0)
                        {
                            int contentStartIndex = 0;
                            foreach (Match match in match1ts.Cast<Match>())
                            {
                                DateTime time;
                                // Three attempts in turn: invariant-culture parsing, the exact
                                // layout with its millisecond field, then the current culture. If
                                // all fail, logTime keeps the value ComposedLog starts with.
                                bool parsed = DateTime.TryParse(match.Value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out time);
                                if (parsed)
                                    newLog.logTime = time;
                                else if (DateTime.TryParseExact(match.ToString(), "yyyy/MM/dd HH:mm:ss:fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                                    newLog.logTime = time;
                                else if (DateTime.TryParse(match.Value, out time))
                                    newLog.logTime = time;

                                contentStartIndex = match.Index + match.Length;

                                break; // stop after the first match. There is supposed to be only one match.
                            }


                            LOG_LEVEL level;
                            foreach (Match match in match1ls.Cast<Match>())
                            {
                                // The parentheses are removed so the tag text matches a LOG_LEVEL
                                // member name; an unknown tag leaves logLevel at its initial
                                // value.
                                bool parsed = Enum.TryParse<LOG_LEVEL>(match.ToString().Replace("(", "").Replace(")", ""), out level);
                                if (parsed)
                                    newLog.logLevel = level;

                                // Content starts after the level tag, replacing the position after
                                // the timestamp, and the +1 skips the one character that follows
                                // the tag.
                                contentStartIndex = match.Index + match.Length + 1;

                                break; // stop after the first match. There is supposed to be only one match.
                            }

                            // Because of that +1, the start can pass the end of a line that ends
                            // with the tag; the bound check then gives empty content instead of an
                            // exception.
                            string content = contentStartIndex < targetString.Length ? targetString.Substring(contentStartIndex) : "";
                            newLog.logContent = content;

                            newLog.logLineNumber = lineCount;

                            // The lookup key is the file name without its date, e.g.
                            // "Startup12345678" is looked up as "Startup"; element 1 of a match is
                            // the module name.
                            string[] moduleName_fileNameWithoutExt =
                     ModuleFileMappingTable.GetMappingRecord(this.FileNameWithoutExtAndDate);

                            if (moduleName_fileNameWithoutExt != null)
                            {
                                newLog.LogFileName = this.FileNameWithoutExt;
                                newLog.moduleName = moduleName_fileNameWithoutExt[1];
                            }
                            else
                            {
                                // When no mapping matches, format-1 entries leave moduleName
                                // unset, while format-2 entries below set it to an empty string.
                                newLog.LogFileName = this.FileNameWithoutExt;     // 有的log里没有feature的信息,eg:ShortenURL:Record:utility
                            }


                            // Format 0 marks the dated, parenthesised layout; format 1 below marks
                            // the time-of-day, bracketed layout.
                            newLog.Format = 0;


                            logList.Add(newLog);
                            caseA_B_logUpdateDone = true;

                        }
                        else
                        {

                            if (!caseB_always)
                            {
                                match2ts = Regex.Matches(targetString, format2TimePattern, RegexOptions.Multiline);
                                match2ls = Regex.Matches(targetString, format2LogLevelPattern, RegexOptions.Multiline);
                            }



                            // Format 2 needs only the time stamp; when no bracketed level is
                            // present the level defaults to LL_TRACE_LOG.
                            if (match2ts.Count>0)
                            {
                                caseA_always=false;
                                caseB_always=true;

                                int contentStartIndex = 0;
                                foreach (Match match in match2ts.Cast<Match>())
                                {
                                    DateTime time;
                                    // Example: "13:05:09-120" in a file last written on day D
                                    // becomes D at 13:05:09.120. An unparsable time leaves logTime
                                    // unchanged.
                                    bool parsed = DateTime.TryParseExact(match.ToString(), "HH:mm:ss-fff", null,
                                                        DateTimeStyles.None, out time);
                                    if (parsed)
                                        newLog.logTime = new DateTime(lastWriteTime.Year, lastWriteTime.Month,
                                                            lastWriteTime.Day, time.Hour, time.Minute, time.Second,
                                                            time.Millisecond);

                                    contentStartIndex = match.Index + match.Length;

                                    break; // stop after the first match. There is supposed to be only one match.
                                }

                                if (match2ls.Count>0)
                                {
                                    foreach (Match match in match2ls.Cast<Match>())
                                    {
                                        LOG_LEVEL level;
                                        string logLevel_string = match.ToString();
                                        logLevel_string=logLevel_string.Replace("[", "");
                                        logLevel_string=logLevel_string.Replace("]", "");
                                        bool parsed = Enum.TryParse<LOG_LEVEL>(logLevel_string, out level);

                                        if (parsed)
                                        {
                                            newLog.logLevel = level;
                                        }
                                        else
                                        {
                                            // Bracketed tags that are not LOG_LEVEL names are
                                            // mapped, ignoring case: LL_NORMAL to LL_NORMAL_LOG,
                                            // LL_DANGER to LL_SERIOUS_ERROR, and any other tag to
                                            // LL_TRACE_LOG.
                                            if (String.Equals(logLevel_string, "LL_NORMAL",
                                                   StringComparison.OrdinalIgnoreCase))
                                            {
                                                newLog.logLevel = LOG_LEVEL.LL_NORMAL_LOG;
                                            }
                                            else if (String.Equals(logLevel_string, "LL_DANGER",
                                                           StringComparison.OrdinalIgnoreCase))
                                            {
                                                newLog.logLevel = LOG_LEVEL.LL_SERIOUS_ERROR;
                                            }
                                            else // e.g.LL_ACTIV31  LL_ACTV11  LL_DB1  LL_WARN  LL_SQLB1
                                            {
                                                newLog.logLevel = LOG_LEVEL.LL_TRACE_LOG;
                                            }
                                        }


                                        // There is no +1 here, so the content keeps whatever
                                        // character follows the tag; the start never passes the
                                        // line's end, so the Substring below cannot throw.
                                        contentStartIndex = match.Index + match.Length;

                                        break; // stop after the first match. There is supposed to be only one match.
                                    }
                                }
                                else
                                {
                                    newLog.logLevel = LOG_LEVEL.LL_TRACE_LOG;
                                }

                                string content = targetString.Substring(contentStartIndex);

                                newLog.logContent = content;
                                newLog.logLineNumber = lineCount;
                                string[] moduleName_fileNameWithoutExt =
                                    ModuleFileMappingTable.GetMappingRecord(this.FileNameWithoutExtAndDate);
                                if (moduleName_fileNameWithoutExt != null)
                                {
                                    newLog.LogFileName = this.FileNameWithoutExt;
                                    newLog.moduleName = moduleName_fileNameWithoutExt[1];
                                }
                                else
                                {
                                    newLog.LogFileName = this.FileNameWithoutExt;
                                    newLog.moduleName = "";
                                }
                                //formagt=1时就是level log的log格式
                                newLog.Format = 1;


                                logList.Add(newLog);
                                caseA_B_logUpdateDone = true;
                            }
                        }

                        // 不符合任何格式的行附加到上一条log的内容中
                        if (!caseA_B_logUpdateDone && logList.Count > 0)
                        {
                            // Unmatched lines are joined to the last entry with "\r\n". Lines
                            // before the first recognised line are dropped, because there is no
                            // entry to join them to.
                            newLog = logList[logList.Count - 1];
                            newLog.logContent = newLog.logContent + "\r\n" + line;
                            logList[logList.Count - 1] = newLog;
                        }
                    }
                    catch (ArgumentNullException err)
                    {
                        // Each handler logs the error and abandons the file with false. The two
                        // derived exception types are caught before ArgumentException because the
                        // language rejects a base-type catch placed ahead of a derived one.
                        CommonLog.ExceptionHandler.HandleException(this.GetType().Name, err);

                        return false;
                    }
                    catch (ArgumentOutOfRangeException err)
                    {
                        CommonLog.ExceptionHandler.HandleException(this.GetType().Name, err);

                        return false;
                    }
                    catch (ArgumentException err)
                    {

                        // if the reg is null
                        CommonLog.ExceptionHandler.HandleException(this.GetType().Name, err);

                        return false;
                    }
                    
                }

                //if this is a startupLog, parse the SW, CPU, and Memory info
                if (FullFileName.Contains("Startup"))
                {
                    // The test is case-sensitive and looks at the whole path, folders included.
                    // Startup details are read only after every line is parsed, because they come
                    // from finished entries.
                    ClientInfo = new ClientInfo();
                    ParseStartupInfo();
                }
                return true;
            }
        }

        /// <summary>
        /// Reads client details from the parsed entries, walking from the last entry to the first
        /// so the latest occurrence of each section wins. Each entry's content is split on '\n'.
        /// Continuation lines were joined with "\r\n", so a value taken from the line after a
        /// header keeps a trailing '\r' unless it is the entry's last line.
        /// </summary>
        private void ParseStartupInfo()
        {
            bool osFound = false;
            bool cpuFound = false;
            bool memFound = false;
            bool swFound = false;

            //get the pieces of info from log list reversely (last to first)
            for (int i = logList.Count - 1; i >= 0; i--)
            {
                // Stops once all four values are known.
                if (osFound & cpuFound & swFound & memFound)
                {
                    break;
                }

                // Software version and OS info are looked for only in entries containing the
                // software header, and CPU and memory only in entries containing the CPU header.
                // Because of the else, an entry holding the software header is never checked for
                // CPU or memory.
                if ((!swFound || !osFound) && logList[i].logContent.Contains(swversion))
                {
                    string[] content = logList[i].logContent.Split('\n');

                    for (int j = 0; j < content.Length; j++)
                    {
                        // A header must start its split line and have a following line to read; a
                        // header on the entry's last line is ignored.
                        if ((!swFound) && content[j].StartsWith(swversion) && j + 1 < content.Length)
                        {
                            ClientInfo.SWVersion = content[j + 1];
                            swFound = true;
                        }
                        else if ((!osFound) && content[j].StartsWith(osinfo) && j + 1 < content.Length)
                        {
                            ClientInfo.OSVersion = content[j + 1];
                            osFound = true;
                        }
                    }
                }
                else if ((!cpuFound || !memFound) && logList[i].logContent.Contains(cpuinfo))
                {
                    string[] content = logList[i].logContent.Split('\n');

                    for (int j = 0; j < content.Length; j++)
                    {
                        // Memory info joins the three lines after its header directly, so three
                        // more lines must exist; e.g. pieces "[Memory Info]", "a", "b", "c" give
                        // a, b and c run together.
                        if ((!memFound) && content[j].StartsWith(memoryinfo) && j + 3 < content.Length)
                        {
                            ClientInfo.MemoryInfo = content[j + 1] + content[j + 2] + content[j + 3];
                            memFound = true;
                        }
                        else if ((!cpuFound) && content[j].StartsWith(cpuinfo) && j + 1 < content.Length)
                        {
                            ClientInfo.CPUInfo = content[j + 1];
                            cpuFound = true;
                        }
                    }
                }
            }

            // Any one section found is enough to set hasClientInfo.
            if (osFound | cpuFound | swFound | memFound)
                hasClientInfo = true;
        }

        #endregion
    }


    /// <summary>
    /// Holds the process-wide table of colours per log level. ResetColorMappingTable or
    /// RestoreColorMappingTable must run before SaveColorMappingTable, which uses the table without
    /// a null check.
    /// </summary>
    public class ColorMapping
    {
        public static ColorSettings ColorMappingTable;

        /// <summary>
        /// ResetColorMappingTable uses index 0 as the default colour and index 1 as the error
        /// colour, so those two positions matter.
        /// </summary>
        private static string[] AvailableColors = { "Black"/*keep this one*/, 
                                                    "Red", 
                                                    "Orange", 
                                                    "Gold", 
                                                    "Green", 
                                                    "Salmon", 
                                                    "Navy", 
                                                    "Purple", 
                                                    "Gray",
                                                    "Magenta",
                                                    /*keep*/"Yellow", 
                                                    "Lime",
                                                    "Cyan", 
                                                    "Blue", 
                                                    "Aquamarine", 
                                                    "Olive" 
                                                 };

        public static string[] ListAvailableColors
        {
            get { return AvailableColors; }
        }

        /// <summary>
        /// Refills an existing table in place, so code holding the same ColorSettings instance sees
        /// the reset: serious errors get Red and the other three levels get Black.
        /// </summary>
        public static void ResetColorMappingTable()
        {
            if (ColorMappingTable == null)
                ColorMappingTable = new ColorSettings();
            else
                ColorMappingTable.Clear();

            //set default values for 4 settings
            ColorMappingTable.Add(new ColorSetting(LOG_LEVEL.LL_SERIOUS_ERROR, AvailableColors[1]));
            ColorMappingTable.Add(new ColorSetting(LOG_LEVEL.LL_SUB_FUNC, AvailableColors[0]));
            ColorMappingTable.Add(new ColorSetting(LOG_LEVEL.LL_NORMAL_LOG, AvailableColors[0]));
            ColorMappingTable.Add(new ColorSetting(LOG_LEVEL.LL_TRACE_LOG, AvailableColors[0]));
        }


        public static bool SaveColorMappingTable(string FileName)
        {
            return ColorMappingTable.SerializeCollection(FileName);
        }
        public static bool RestoreColorMappingTable(string FileName)
        {
            // When deserialization yields null, the table is left null and false is returned;
            // ResetColorMappingTable restores a usable table.
            ColorMappingTable = ColorSettings.DeserializeCollection(FileName);

            if (ColorMappingTable != null)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// Maps log file name stems to the module they belong to; LogFile.Parse reads it through
    /// GetMappingRecord.
    /// </summary>
    class ModuleFileMappingTable
    {
        public static ModuleFileMappings moduleFileMappingTable;

        /// <summary>
        /// Default stem-to-module pairs copied into the live table by ResetModuleFileMappingTable.
        /// Several stems appear more than once with different modules; GetMappingRecord returns
        /// only the earliest pair in the table for a stem.
        /// </summary>
        public static ModuleFileMapping[] AvailableMappings =
        {
            new ModuleFileMapping("Phonetic", "WSBKernel"),
            new ModuleFileMapping("WSDBCard","WCSQLDB"),
            new ModuleFileMapping("SQLiteDBLayer","WCSQLDB"),
            new ModuleFileMapping("WSACategory","WSACategory"),
            new ModuleFileMapping("WCACategory","WSACategory"),

            new ModuleFileMapping("System","WSBSystem"),
            new ModuleFileMapping("SQLiteDB","WCSQLDB"),
            new ModuleFileMapping("login","WCSevenX"),
            new ModuleFileMapping("WSDataPackage","WSBSystem"),
            new ModuleFileMapping("WSBGlobal","WSBGlobal"),
            new ModuleFileMapping("WSBGlobal","WSBSystem"),
            new ModuleFileMapping("WSAListView","WSAListView" ),
            new ModuleFileMapping("WSAListView","WSAUtilityUI" ),
            new ModuleFileMapping("WebService","WSBSystem" ),
            new ModuleFileMapping("SyncTestData","WSBSystem" ),
            new ModuleFileMapping("SollaNoUpdate","WCSevenX" ),
            new ModuleFileMapping("Main","WSAPrint" ),
            new ModuleFileMapping("Main","WCSevenX" ),
            new ModuleFileMapping("Main","WSAEdit" ),
            new ModuleFileMapping("Main","WSAListView" ),
            new ModuleFileMapping("Main","WSAUtilityUI" ),
            new ModuleFileMapping("Main","WSBSystem" ),
            new ModuleFileMapping("LoadingIcon","WCSevenX" ),
            new ModuleFileMapping("LoadingIcon","WSACategory" ),
            new ModuleFileMapping("LoadingIcon","WSAListView" ),
            new ModuleFileMapping("CardInfoArea","WSAImageView" ),
            new ModuleFileMapping("Kernel","WSBKernel" ),
            new ModuleFileMapping("TempletCategoryPanel","WSAPrint" ),
            new ModuleFileMapping("Startup","WCSevenX" ),
            new ModuleFileMapping("Startup","WSBSystem" ),
            new ModuleFileMapping("MainWindow","WCSevenX" ),
            new ModuleFileMapping("ImageEdit","WSAEdit" ),
            new ModuleFileMapping("TagView","WSAEdit" ),
            new ModuleFileMapping("WMSync","WSBSync" ),
            new ModuleFileMapping("WMSync","WSBSystem" ),
            new ModuleFileMapping("WMSync","WSBActV13" ),
            new ModuleFileMapping("WMSync","WSBActV14" ),
            new ModuleFileMapping("WMSync","WSBActV15" ),
            new ModuleFileMapping("WMSync","WSBActV16" ),
            new ModuleFileMapping("WMSync","WSBActV17" ),
            new ModuleFileMapping("WMSync","WSBActV18" ),
            new ModuleFileMapping("WMSync","WSBActV19" ),
            new ModuleFileMapping("Dropboxie","WSBSync" ),
            new ModuleFileMapping("TheSameCompare","WSBSystem" ),
            new ModuleFileMapping("PasswordDlg","WSAUtilityUI" ),
            new ModuleFileMapping("PasswordDlg","WSBSystem" ),
            new ModuleFileMapping("Global","WSBSystem" ),
            new ModuleFileMapping("WMain","WCSevenX" ),
            new ModuleFileMapping("Office365Plugin","WSBSync" ),
            new ModuleFileMapping("DBLayer","WCSQLDB" ),
            new ModuleFileMapping("Region","WCSevenX" ),
            new ModuleFileMapping("PimSelWnd","WSBSync" ),
            new ModuleFileMapping("WEdit","WSAEdit" ),
            new ModuleFileMapping("DuplicateResultBar","WSAUtilityUI" ),
            new ModuleFileMapping("NoticeWnd","WCSevenX" ),
            new ModuleFileMapping("UsageStatistic SentSocket","WSBSystem" ),
            new ModuleFileMapping("ShareDlg","WSAUtilityUI" ),
            new ModuleFileMapping("ShareOption","WSAUtilityUI" ),
            new ModuleFileMapping("TheSameCompareDlg","WSAUtilityUI" ),
            new ModuleFileMapping("wsproduct","WSBGlobal" ),
            new ModuleFileMapping("GooglePlugin","GoogleContactPlugin" ),
            new ModuleFileMapping("GooglePlugin","WSBSync" ),
            new ModuleFileMapping("PromotionAD","WSAUtilityUI" ),
            new ModuleFileMapping("WSImageView","WSAImageView" ),
            new ModuleFileMapping("WSImageView","WSAUtilityUI" ),
            new ModuleFileMapping("WSAPrint","WSAPrint" ),
            new ModuleFileMapping("ScanWizard","WSAScanWzd" ),
            new ModuleFileMapping("ScanWizard","WSAEdit" ),
            new ModuleFileMapping("WSCalibrateWZD","WSAScanWzd" ),
        };

        public static void ResetModuleFileMappingTable()
        {
            if (moduleFileMappingTable == null)
                moduleFileMappingTable = new ModuleFileMappings();
            else
                moduleFileMappingTable.Clear();

           // Clearing and refilling keeps the same table instance while restoring the default
           // pairs.
           moduleFileMappingTable.AddRange(AvailableMappings);
        }

        /// <summary>
        /// Writes the module mapping table to FileName; the table must already have been reset or
        /// restored.
        /// </summary>
        public static bool SaveColorMappingTable(string FileName)
        {
            return moduleFileMappingTable.SerializeCollection(FileName);
        }
        public static bool RestoreModuleFileMappingTable(string FileName)
        {
            // When deserialization yields null, the table is left null and false is returned, so
            // GetMappingRecord cannot be used until the table is reset.
            moduleFileMappingTable = ModuleFileMappings.DeserializeCollection(FileName);

            if (moduleFileMappingTable != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// check if the fileName matches a predefined filenameStarter, return the file + moduleName array.
        /// </summary>
        /// <param name="fileNameWithoutExt">fileName without ext</param>
        /// <returns>predefined filenameStarter and moduleName</returns>
        public static string[] GetMappingRecord(string fileNameWithoutExt)
        {
            // Matching is whole-name equality ignoring case, not a prefix test: "startup" matches
            // "Startup", but "StartupX" matches nothing. A match is returned as
            // {fileNameStartWith, moduleFileNameWithoutExt}; null means no match or an empty name.
            if (String.IsNullOrEmpty(fileNameWithoutExt))
                return null;

            // The table must have been filled by ResetModuleFileMappingTable or
            // RestoreModuleFileMappingTable; a null table throws here.
            int len = moduleFileMappingTable.Count;

            for (int i = 0; i < len; i++)
            {
                var mapping = moduleFileMappingTable[i];
                if (fileNameWithoutExt.Equals(mapping.fileNameStartWith, StringComparison.OrdinalIgnoreCase))
                {
                    string[] mapp = new string[2];
                    mapp[0] = mapping.fileNameStartWith;
                    mapp[1] = mapping.moduleFileNameWithoutExt;
                    return mapp;
                }
            }

            return null;
        }
    }
}
