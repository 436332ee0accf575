/*
 * Exports data to a per-user log area under the Documents folder. One method writes event log
 * records to a new Excel workbook; the other copies the top-level files of a folder, optionally
 * filtered by name, into a named subfolder. Both build their paths from localLogPath and create
 * missing folders first. Both log failures instead of throwing and return the target folder path
 * whether or not the work finished.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace LogAnalyzer
{
    class PPExport
    {
        /// <summary>
        /// Recomputed on each access; it ends with a backslash, so callers append relative parts
        /// directly.
        /// </summary>
        private string localLogPath => Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\SollaNoLog\";

        public string ExportToExcel(List<EventLogModel> eventLogsList)
        {
            // The workbook is disposed in the finally block whatever happens inside the try.
            var workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add("Event Log");
            var defaultLogFolder = "";
            try
            {
                defaultLogFolder = localLogPath + string.Format(@"Log\{0}", "EventLog");
                if (!Directory.Exists(defaultLogFolder))
                {
                    Directory.CreateDirectory(defaultLogFolder);
                }
                worksheet.ColumnWidth = 30;
                worksheet.Cells("A1").Value = "Source";
                worksheet.Cells("B1").Value = "InstanceId";
                worksheet.Cells("C1").Value = "Message";
                worksheet.Cells("D1").Value = "TimeGenerated";
                worksheet.Cells("E1").Value = "UserName";
                worksheet.Cells("F1").Value = "EntryType";
                // Row 1 holds the headers, so record i goes to row i + 2; an empty list gives a
                // sheet with headers only.
                for (int i = 0; i < eventLogsList.Count; i++)
                {
                    worksheet.Cell(i + 2, 1).Value = eventLogsList[i].Source;
                    worksheet.Cell(i + 2, 2).Value = eventLogsList[i].InstanceId;
                    worksheet.Cell(i + 2, 3).Value = eventLogsList[i].Message;
                    worksheet.Cell(i + 2, 4).Value = eventLogsList[i].TimeGenerated;
                    worksheet.Cell(i + 2, 5).Value = eventLogsList[i].UserName;
                    worksheet.Cell(i + 2, 6).Value = eventLogsList[i].EntryType;
                }
                // save file
                string name = "EventLog";
                int number = 1;
                // This is the same folder as defaultLogFolder, and an existing export there is
                // never overwritten.
                var fullPath = localLogPath + string.Format(@"Log\{0}", string.Format("{0}\\EventLog.xlsx", name));
                // Probes numbered names until a free one is found: with EventLog.xlsx and
                // EventLog_1.xlsx present, the loop tries _1, then _2, and saves EventLog_2.xlsx.
                while (System.IO.File.Exists(fullPath))
                {
                    string fileName = "EventLog" + "_" + number.ToString() + ".xlsx";
                    fullPath = localLogPath + string.Format(@"Log\{0}", string.Format("{0}\\{1}", name, fileName));
                    number++;
                }
                workbook.SaveAs(fullPath);
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("PPLogTool", ex);
            }
            finally
            {
                workbook?.Dispose();
            }
            // The folder is returned, not the saved file, and it is returned even when saving
            // failed.
            return defaultLogFolder;
        }

        /// <summary>
        /// selectedInstallerType picks a name filter; null, 2 or any other unlisted value copies
        /// every file.
        /// </summary>
        public string ExportLog(string sourcePath, string FolderName, int? selectedInstallerType = null)
        {
            var defaultLogFolder = "";
            var sourceFile = "";
            var backupFolder = localLogPath + "Log";
            try
            {
                if (!Directory.Exists(backupFolder))
                {
                    Directory.CreateDirectory(backupFolder);
                }
                defaultLogFolder = localLogPath + string.Format(@"Log\{0}", FolderName);
                sourceFile = defaultLogFolder;
                if (!Directory.Exists(defaultLogFolder))
                {
                    Directory.CreateDirectory(defaultLogFolder);
                }
                // A missing source leaves an empty target folder, and its path is still returned.
                if (Directory.Exists(sourcePath))
                {
                    // Only files directly in sourcePath are taken, without walking subfolders, and
                    // the filters below test each full path case-sensitively.
                    var copyFiles = Directory.GetFiles(sourcePath);

                    if (selectedInstallerType != null)
                    {
                        switch (selectedInstallerType)
                        {
                            case 0:
                                copyFiles = copyFiles.Where(filename => filename.Contains("WorldCard_")).ToArray();
                                // Type 0 keeps names with the base marker but drops those with its
                                // longer cloud variant, since those also contain the base marker.
                                copyFiles = copyFiles.Where(filename => !filename.Contains("WorldCard_Cloud")).ToArray();
                                break;
                            case 1:
                                copyFiles = copyFiles.Where(filename => filename.Contains("WorldCard_Cloud")).ToArray();
                                break;
                            case 2:
                                break;
                        }
                    }
                    foreach (string copyfile in copyFiles)
                    {
                        sourceFile = Path.Combine(defaultLogFolder, Path.GetFileName(copyfile));
                        // Overwrites same-named files from an earlier export; a failure midway
                        // leaves the files copied so far in place.
                        File.Copy(copyfile, sourceFile, true);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("PPLogTool", ex);
                // Unlike ExportToExcel, this method also shows the error to the user.
                System.Windows.MessageBox.Show(ex.Message);
            }
            return defaultLogFolder;
        }
    }
}
