/*
 * Checks the log viewer's parts against files the tests write themselves. Logs from WSLog,
 * ExceptionHandler and Logger are parsed back by LogFile into ComposedLog entries, and short-form
 * lines take their date from the file. The tests also cover sorting on each column, Settings and
 * the two mapping tables round-tripping through XML, a folder round-tripping through PPGZip,
 * finding a message's source line, the encoding check, and exporting event log rows to a workbook.
 * xUnit builds a new instance for each test, so each test gets its own temporary folder, which
 * Dispose deletes with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CommonLog;
using LogAnalyzer;
using Xunit;

namespace Apps.Tests
{
    public sealed class LogAnalyzerTests : IDisposable
    {
        /// <summary>
        /// The Guid "N" form gives 32 hex digits and no dashes, so the folder name is unique to
        /// this instance. The trailing separator lets tests build file paths with a plain + and a
        /// file name.
        /// </summary>
        readonly string m_Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "LogAnalyzerTests_" + Guid.NewGuid().ToString("N"))).FullName + Path.DirectorySeparatorChar;

        public LogAnalyzerTests()
        {
            // MappingTablesAreSavedAndRestored sets the static moduleFileMappingTable to null
            // before restoring it, so each test starts from a freshly reset table instead of
            // whatever an earlier test left.
            ModuleFileMappingTable.ResetModuleFileMappingTable();
        }

        /// <summary>
        /// Deletes recursively because the tests leave logs, XML files, an archive and extracted
        /// folders behind.
        /// </summary>
        public void Dispose() => Directory.Delete(m_Dir, true);

        /// <summary>
        /// Polls 400 times at 50 ms, about 20 s in all, until the file exists and has at least
        /// count lines. This lets a test wait for writes that land after WriteLog returns.
        /// </summary>
        static string[] WaitForLines(string file, int count)
        {
            for (int i = 0; i < 400; i++)
            {
                if (File.Exists(file))
                {
                    string[] lines = File.ReadAllLines(file);
                    if (lines.Length >= count) return lines;
                }
                Thread.Sleep(50);
            }
            // On timeout, the message holds the file's text (or "missing") and a listing of its
            // folder, to show what did arrive.
            throw new TimeoutException(file + (File.Exists(file) ? ": " + File.ReadAllText(file) : " missing") + " " + string.Join(",", Directory.GetFiles(Path.GetDirectoryName(file))));
        }

        [Fact]
        public void LogWrittenByWSLogIsReadBackByLogFileParse()
        {
            // At LL_NORMAL_LOG, the LL_TRACE_LOG line below is dropped, so only two entries reach
            // the file.
            var env = new EnviObj { LogPath = m_Dir, SystemLogLevel = LOG_LEVEL.LL_NORMAL_LOG };
            // HandleException writes through logEnviObj, so pointing it at env puts the exception
            // into the same Main log file.
            ExceptionHandler.logEnviObj = env;
            WSLog.WriteLog(env, "Main", LOG_LEVEL.LL_NORMAL_LOG, "import done");
            WSLog.WriteLog(env, "Main", LOG_LEVEL.LL_TRACE_LOG, "filtered out");
            // The message's embedded newline makes the exception span two file lines. With the
            // normal entry, that gives the three lines waited for below, but only two parsed
            // entries.
            ExceptionHandler.HandleException("Main", new InvalidOperationException("first\nsecond"));
            // The file name is the module name, today's date as yyyyMMdd, then .log.
            string file = m_Dir + "Main" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            WaitForLines(file, 3);

            var log = new LogFile(file);
            Assert.True(log.Parse());
            Assert.Equal(2, log.logList.Count);
            ComposedLog first = log.logList[0], second = log.logList[1];
            Assert.Equal(LOG_LEVEL.LL_NORMAL_LOG, first.logLevel);
            Assert.Equal("import done", first.logContent);
            Assert.InRange(first.logTime, DateTime.Now.AddMinutes(-1), DateTime.Now);
            // Line numbers count from 1; the first entry sits on the file's first line.
            Assert.Equal(1, first.logLineNumber);
            Assert.Equal("WSAPrint", first.moduleName);
            Assert.Equal(LOG_LEVEL.LL_SERIOUS_ERROR, second.logLevel);
            // The two file lines of the exception are joined back into one entry with CRLF between
            // them. StartsWith allows for whatever follows the message in the entry.
            Assert.StartsWith("System.InvalidOperationException: first\r\nsecond", second.logContent);
        }

        [Fact]
        public void ScanToPcErrorLinesAreEntriesOfTheirOwn()
        {
            // 004's Logger writes the files this window imports; an entry starts only at a
            // "(LL_X_Y)" level name. Both levels are written at any registry level.
            string module = "ParseTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Both calls use WpsGoWifi.LOG_LEVEL, a different enum from the CommonLog LOG_LEVEL
            // that the asserts below compare against.
            WpsGoWifi.Logger.WriteLog(module, WpsGoWifi.LOG_LEVEL.LL_ERROR_LOG, "send failed");
            WpsGoWifi.Logger.WriteLog(module, WpsGoWifi.LOG_LEVEL.LL_SERIOUS_ERROR, "gave up");
            // A random module name gives a new file on each run, so no earlier entries get mixed
            // in.
            string file = WpsGoWifi.Logger.GetLogPath() + module + DateTime.Now.ToString("yyyyMMdd") + ".log";
            var log = new LogFile(file);
            Assert.True(log.Parse());
            // The file is deleted right after parsing, before the asserts, so a failing assert
            // still leaves nothing behind in the shared log folder.
            File.Delete(file);
            Assert.Equal(new[] { "send failed", "gave up" }, log.logList.Select(l => l.logContent));
            // The level name written as LL_SERIOUS_ERROR by Logger maps onto CommonLog's
            // LL_SERIOUS_ERROR.
            Assert.Equal(LOG_LEVEL.LL_SERIOUS_ERROR, log.logList[1].logLevel);
        }

        [Fact]
        public void ShortFormatLinesTakeTheirDateFromTheFile()
        {
            string file = m_Dir + "Tool.log";
            // These are short-form "HH:mm:ss-fff" lines. [LL_DANGER] reads as a serious error,
            // [LL_NORMAL] as a normal log, and a line with no tag falls back to a trace log.
            File.WriteAllLines(file, new[] { "08:15:30-125 [LL_DANGER] boom", "08:15:31-000 [LL_NORMAL]ok", "08:15:32-000 plain" });
            // Short lines carry no date, so the parser takes the date from the file's last write
            // time.
            DateTime written = File.GetLastWriteTime(file);

            var log = new LogFile(file);
            Assert.True(log.Parse());
            Assert.Equal(new[] { LOG_LEVEL.LL_SERIOUS_ERROR, LOG_LEVEL.LL_NORMAL_LOG, LOG_LEVEL.LL_TRACE_LOG }, log.logList.Select(l => l.logLevel).ToArray());
            // For example, "08:15:30-125" becomes 8 h 15 min 30 s 125 ms on the write date.
            Assert.Equal(new DateTime(written.Year, written.Month, written.Day, 8, 15, 30, 125), log.logList[0].logTime);
            Assert.Equal(" boom", log.logList[0].logContent);
            // Short-form lines carry no module, which leaves an empty string rather than null.
            Assert.Equal("", log.logList[0].moduleName);
            // exported in the short form, with no NUL before the time
            Assert.Equal("08:15:30-125 [LL_DANGER] boom", log.logList[0].ToString());
            // ToString(null) and the parameterless ToString give the same text.
            Assert.Equal(log.logList[0].ToString(null), log.logList[0].ToString());
        }

        [Fact]
        public void SortsByEachColumnBothWays()
        {
            // The two entries differ in every sortable column, and early's moduleName is null, so
            // each comparer meets a real difference and the module comparer also meets a null.
            var early = new ComposedLog { logTime = new DateTime(2024, 1, 1), logLevel = LOG_LEVEL.LL_TRACE_LOG, logContent = "b", LogFileName = "a", moduleName = null };
            var late = new ComposedLog { logTime = new DateTime(2024, 1, 2), logLevel = LOG_LEVEL.LL_SERIOUS_ERROR, logContent = "a", LogFileName = "b", moduleName = "m" };
            // ascending puts the later entry first for time; the other columns sort as read
            var firstAscending = new Dictionary<SORT_COLUMN, ComposedLog>
            {
                [SORT_COLUMN.LOG_TIME] = late,
                [SORT_COLUMN.LOG_LEVEL] = late,
                [SORT_COLUMN.LOG_CONTENT] = late,
                [SORT_COLUMN.LOG_FILE_NAME] = early,
                [SORT_COLUMN.LOG_MODULE] = early,
            };
            // For each column, an ascending sort must put the mapped entry first. With only two
            // entries, a descending sort must then put the other one first.
            foreach (var pair in firstAscending)
            {
                // ArrayList.Sort takes the non-generic IComparer that SortComparer is passed as.
                var list = new System.Collections.ArrayList { early, late };
                list.Sort(new ComposedLog.SortComparer(pair.Key, SORT_DIRECTION.SORT_DIRECTION_ASCEND));
                Assert.Same(pair.Value, list[0]);
                list.Sort(new ComposedLog.SortComparer(pair.Key, SORT_DIRECTION.SORT_DIRECTION_DESCEND));
                Assert.NotSame(pair.Value, list[0]);
            }
        }

        [Fact]
        public void SettingsKeepSearchOptionsAndLeaveImportsOutWhenAsked()
        {
            // Both flags start true, so the first save keeps the search options as well as the
            // import path and file list.
            var settings = new Settings
            {
                SaveImportedFiles = true,
                SaveSearchOptions = true,
                m_SearchDateTime = "2024/03/05",
                m_SearchKeyWord = "timeout",
                m_SearchLogLevel = new List<LOG_LEVEL> { LOG_LEVEL.LL_UNSPECIFIED, LOG_LEVEL.LL_SUB_FUNC },
                OriginalImportPath = "/logs/in",
                importedLogFileList = new List<LogFile> { new LogFile("/logs/in/Main20240305.log") },
            };
            string file = m_Dir + "APSettings.XML";
            Assert.True(Settings.Serialization(file, settings));
            var restored = Settings.Deserialization(file);
            Assert.Equal("2024/03/05", restored.m_SearchDateTime);
            Assert.Equal("timeout", restored.m_SearchKeyWord);
            // The level list is compared element by element, order included.
            Assert.Equal(settings.m_SearchLogLevel, restored.m_SearchLogLevel);
            Assert.Equal("/logs/in", restored.OriginalImportPath);
            // Assert.Single fails unless exactly one file came back, then returns it so its
            // FullFileName can be checked.
            Assert.Equal("/logs/in/Main20240305.log", Assert.Single(restored.importedLogFileList).FullFileName);

            // Only SaveImportedFiles is turned off; SaveSearchOptions stays true for the second
            // save.
            settings.SaveImportedFiles = false;
            Assert.True(Settings.Serialization(file, settings));
            restored = Settings.Deserialization(file);
            // Import data is left out, so the path comes back null, and the list may come back
            // either null or empty.
            Assert.Null(restored.OriginalImportPath);
            Assert.Empty(restored.importedLogFileList ?? new List<LogFile>());
            // After this second save, the keyword also comes back null.
            Assert.Null(restored.m_SearchKeyWord);
            // A missing file gives null rather than throwing.
            Assert.Null(Settings.Deserialization(m_Dir + "missing.XML"));
        }

        [Fact]
        public void MappingTablesAreSavedAndRestored()
        {
            // The color table is reset first, so the saved table holds the four rows checked
            // below.
            ColorMapping.ResetColorMappingTable();
            Assert.True(ColorMapping.SaveColorMappingTable(m_Dir + "ColorMappingTable.XML"));
            // Clearing the table means only RestoreColorMappingTable can fill it for the asserts
            // that follow.
            ColorMapping.ColorMappingTable = null;
            Assert.True(ColorMapping.RestoreColorMappingTable(m_Dir + "ColorMappingTable.XML"));
            // The first row maps LL_SERIOUS_ERROR to "Red".
            Assert.Equal(4, ColorMapping.ColorMappingTable.Count);
            Assert.Equal("Red", ColorMapping.ColorMappingTable[0].fontColor);
            Assert.Equal(LOG_LEVEL.LL_SERIOUS_ERROR, ColorMapping.ColorMappingTable[0].logLevel);

            // On ModuleFileMappingTable, this method writes the module-to-file table.
            Assert.True(ModuleFileMappingTable.SaveColorMappingTable(m_Dir + "ModuleFileNameMapping.XML"));
            ModuleFileMappingTable.moduleFileMappingTable = null;
            Assert.True(ModuleFileMappingTable.RestoreModuleFileMappingTable(m_Dir + "ModuleFileNameMapping.XML"));
            // After the restore there is one row for each entry of AvailableMappings.
            Assert.Equal(ModuleFileMappingTable.AvailableMappings.Length, ModuleFileMappingTable.moduleFileMappingTable.Count);
            // The lookup is given a lowercase key and still finds the row, which returns both of
            // its file names.
            Assert.Equal(new[] { "WSDBCard", "WCSQLDB" }, ModuleFileMappingTable.GetMappingRecord("wsdbcard"));
            // Restoring from a missing file returns false.
            Assert.False(ModuleFileMappingTable.RestoreModuleFileMappingTable(m_Dir + "missing.XML"));
        }

        [Fact]
        public void GZipArchivesAFolderAndOverwritesALargerArchive()
        {
            // A file in the root and one in a subfolder check that the archive keeps relative
            // paths.
            string source = Directory.CreateDirectory(m_Dir + "src").FullName;
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.log"), "alpha");
            File.WriteAllText(Path.Combine(source, "sub", "b.log"), "beta");
            string archive = m_Dir + "Log.gz";
            // The archive is first filled with 100000 zero bytes, so it starts out far larger than
            // the real archive.
            File.WriteAllBytes(archive, new byte[100000]);

            PPGZip.CompressDirectory(source, archive, null);
            // Staying under 1000 bytes shows the old content was replaced, not kept or appended
            // to.
            Assert.True(new FileInfo(archive).Length < 1000);
            PPGZip.DecompressToDirectory(archive, m_Dir + "out", null);
            // Extraction rebuilds the same tree, sub folder included, under out.
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(m_Dir + "out", "a.log")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(m_Dir + "out", "sub", "b.log")));
        }

        [Fact]
        public void FindsTheSourceLineOfAMessage()
        {
            string file = m_Dir + "Source.cs";
            // The message sits on the third of four lines, inside a call and indented.
            File.WriteAllLines(file, new[] { "class A", "{", "    Log(\"Import work complete\");", "}" });
            var found = FoundEntry.FindEntries(file, "Import work complete");
            var entry = Assert.Single(found);
            // lineNumber counts from 1, so the third line gives 3.
            Assert.Equal(3, entry.lineNumber);
            // content is the whole matching line, indentation and quotes included.
            Assert.Equal("    Log(\"Import work complete\");", entry.content);
            // No match gives null, not an empty list.
            Assert.Null(FoundEntry.FindEntries(file, "not there"));
        }

        [Fact]
        public void EncodingCheckLeavesTheStreamToBeRead()
        {
            // These are plain UTF-8 bytes with no byte order mark.
            var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes("no mark\nsecond line"));
            // hasBom starts true, so the false checked below must have been written by
            // GetEncoding.
            bool hasBom = true;
            // With no byte order mark, the result is still UTF-8.
            Assert.Equal(System.Text.Encoding.UTF8.WebName, Utilities.GetEncoding(stream, ref hasBom).WebName);
            Assert.False(hasBom);
            // The reader gets the whole text from the first byte, so GetEncoding left the stream
            // at its start.
            Assert.Equal("no mark\nsecond line", new StreamReader(stream).ReadToEnd());
        }

        [Fact]
        public void EventLogIsExportedToExcel()
        {
            // A single row with a value in every column.
            var entries = new List<EventLogModel>
            {
                new EventLogModel { Source = "App", InstanceId = 1000, Message = "crash", TimeGenerated = new DateTime(2024, 3, 5, 8, 0, 0), UserName = "user", EntryType = "Error" },
            };
            // ExportToExcel returns the folder it wrote into, not the workbook's path.
            string folder = new PPExport().ExportToExcel(entries);
            // Earlier runs can leave other EventLog workbooks in that folder, so the most recently
            // written one is taken.
            string workbook = Directory.GetFiles(folder, "EventLog*.xlsx").OrderBy(File.GetLastWriteTime).Last();
            using (var book = new ClosedXML.Excel.XLWorkbook(workbook))
            {
                // Row 1 holds the headers and row 2 the entry, with Message in column 3 and
                // InstanceId in column 2.
                var sheet = book.Worksheet("Event Log");
                Assert.Equal("Message", sheet.Cell(1, 3).GetString());
                Assert.Equal("crash", sheet.Cell(2, 3).GetString());
                Assert.Equal(1000, sheet.Cell(2, 2).GetValue<long>());
            }
        }
    }
}
