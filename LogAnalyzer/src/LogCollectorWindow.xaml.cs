/*
 * Collects diagnostic logs for the product picked in CMBX_ProductSelector and packs them into .gz
 * archives under localLogPath. It also lists recent Application event log warnings and errors in a
 * sortable list, switches logging levels in the registry, unpacks a chosen archive, and can start
 * a mail message with the full archive attached. In most actions, ppExport copies a source folder
 * into an export folder and returns its path, then PPGZip.CompressDirectory packs that folder
 * while progressBar1 tracks progress. The handlers share localLogPath, the static directoryPath,
 * m_WaitCursor, backgroundWorker, bMail and eventLogEntries. The event list loads in the
 * background after the window loads, so an event export started earlier works on an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using CommonLog;
using LogAnalyzer.Properties;
using Microsoft.Win32;



namespace LogAnalyzer
{
    /// <summary>
    /// Interaction logic for LogCollectorWindow.xaml
    /// </summary>
    public partial class LogCollectorWindow
    {
        #region Single log actions uses these paths

        /// <summary>
        /// Installer folder used by the all-logs export when the selected product has HasIscan set.
        /// It is built from the ProgramFilesX86 special folder plus a fixed subfolder, and only
        /// read.
        /// </summary>
        readonly string A6_Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) +
                                 "\\InstallShield Installation Information\\{D1EB6A38-DA47-4163-ABF1-DB814D7D5DFB}";

        /// <summary>
        /// Resolves to &lt;LocalApplicationData&gt;\temp\TWAIN.log. Both the IScan2 export and the
        /// all-logs export copy it only when the file exists.
        /// </summary>
        readonly string TWAIN_LOG = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "temp", "TWAIN.log");

        #endregion

        /// <summary>
        /// This one static field is written by two code paths. buttonGUnzip_Click sets it to the
        /// unpack target, and backgroundWorker2Compress_DoWork sets it to localLogPath as the
        /// folder to compress. Each reader must run after the writer of its own path.
        /// </summary>
        private static string directoryPath = @"c:\temp";

        /// <summary>
        /// Localized message texts, loaded once in the constructor from Properties.Resources and
        /// shown in the result and error dialogs.
        /// </summary>
        private readonly string MlgShowResualt;
        private readonly string MlgRunOutlook;
        private readonly string MlgDecompressionComplete;
        private readonly string MlgNoZip;

        /// <summary>
        /// Root under the Personal (Documents) folder. It ends with a backslash so that archive
        /// names such as "Log.gz" can be appended by plain string concatenation.
        /// </summary>
        private readonly string localLogPath;
        private readonly PPExport ppExport = new PPExport();
        private GridViewColumnHeader _logToolSortColumn;
        private ListSortDirection _logToolSortDirection;
        private SortingAdorner _logToolSortingAdorner;
        private BackgroundWorker backgroundWorker;
        /// <summary>
        /// Starts empty and is replaced with the loaded list in GetEventWorker_RunWorkerCompleted.
        /// Event exports read whatever list is here when they start.
        /// </summary>
        private List<EventLogModel> eventLogEntries = new List<EventLogModel>();
        /// <summary>
        /// Exists only while a long operation runs. Every path that ends such an operation disposes
        /// it and sets it to null, and the null checks in the handlers depend on that.
        /// </summary>
        private WaitCursor m_WaitCursor;
        /// <summary>
        /// Callback that PPGZip calls from the compression thread. Each call adds one to
        /// progressBar1.
        /// </summary>
        private readonly PPGZip.ProgressDelegate progressReporter;
        /// <summary>
        /// Set only by buttonZipAllMail_Click. backgroundWorker_RunWorkerCompleted reads it to
        /// decide whether to open a mail message, then clears it.
        /// </summary>
        private bool bMail;

        public LogCollectorWindow()
        {
            InitializeComponent();
            localLogPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\SollanoLog\\";
            Title = Title + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            MlgShowResualt = Properties.Resources.MlgShowResualt_Text;
            MlgRunOutlook = Properties.Resources.MlgRunOutlook_Text;
            MlgDecompressionComplete = Properties.Resources.MlgDecompressionComplete_Text;
            MlgNoZip = Properties.Resources.MlgNoZip_Text;
            // PPGZip invokes this callback from a Task.Run thread, and WPF controls can only be
            // touched on the UI thread. Dispatcher.Invoke therefore performs the increment on the
            // dispatcher and blocks the caller until it is done. The progress message is ignored.
            this.progressReporter = progressMsg =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(() => { progressBar1.Value++; })
                );
            };
            // Selecting index 0 here means later GetSelectedApp calls get a valid index into
            // AppNames.All. An index of -1 (no selection) would not index that collection.
            CMBX_ProductSelector.ItemsSource = AppNames.All;
            CMBX_ProductSelector.SelectedIndex = 0;
        }

        /// <summary>
        /// Window load initial setting
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogCollectorWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Fills the path boxes with default locations. The user can edit them, and the export
            // buttons read the box text, not these defaults.
            textBoxIScanPath.Text = GetDefaultIscanLogPath();
            textBoxSalesforcePath.Text = GetDefaultSalesforceLogPath();
            textBoxInstallSheldPath.Text = GetDefaultInstallerLogPath(CMBX_ProductSelector.SelectedIndex);
            string debugLevel = GetLogLogLevelString(CMBX_ProductSelector.SelectedIndex);
            // The box is checked only when the stored level is exactly "4". A missing key or value
            // gives "" and leaves it unchecked. The Checked and Unchecked handlers compare against
            // the stored level first, so setting IsChecked from that level writes nothing back.
            if (debugLevel == "4") cboLogStatus.IsChecked = true; else cboLogStatus.IsChecked = false;

            // Reads the event log off the UI thread. progressGrid stays visible until the
            // completion handler swaps it for rightGrid.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += GetEventWorker_DoWork;
            worker.RunWorkerCompleted += GetEventWorker_RunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private void GetEventWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // DoWork catches every exception and stores ex.ToString() as the result. So the result
            // is either the list or an error string, and a string leads to the else branch with
            // that text appended to ExecuteProcessError.
            if (e.Result is List<EventLogModel> doneList)
            {
                eventLogEntries = doneList;
                // Raises the height cap before binding the list as the grid's source. The first
                // row is selected only if at least one entry came back.
                dataGridView1.MaxHeight = 3000;
                dataGridView1.ItemsSource = doneList;
                if (dataGridView1.HasItems)
                    dataGridView1.SelectedIndex = 0;
            }
            else
            {
                string result = Properties.Resources.ExecuteProcessError + e.Result;
                MessageBox.Show(this, result);
            }
            // Runs on both outcomes, so the loading panel is always replaced by the main panel,
            // even after an error.
            progressGrid.Visibility = Visibility.Collapsed;
            rightGrid.Visibility = Visibility.Visible;
        }

        private void GetEventWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var eventLog = new EventLog("Application");
                // Keeps only Warning and Error entries whose TimeGenerated falls strictly inside
                // the last five days up to now. For example, an entry from six days ago or an
                // Information entry is dropped.
                DateTime startTime = DateTime.Now.AddDays(-5);
                DateTime endTime = DateTime.Now;
                var logList = eventLog.Entries.Cast<EventLogEntry>().Where(e2 => e2.TimeGenerated > startTime && e2.TimeGenerated < endTime &&
                    (e2.EntryType == EventLogEntryType.Warning || e2.EntryType == EventLogEntryType.Error)).Select(e2 => new EventLogModel
                    {
                        Source = e2.Source,
                        InstanceId = e2.InstanceId,
                        Message = e2.Message,
                        TimeGenerated = e2.TimeGenerated,
                        UserName = e2.UserName,
                        EntryType = e2.EntryType.ToString(),
                    });

                // The Select is lazy, so ToList is the point where entries are actually read.
                // Because it runs inside the try, a read failure becomes the string result and
                // does not become a worker error.
                e.Result = logList.ToList();
            }
            catch (Exception ex)
            {
                e.Result = ex.ToString();
            }
        }

        private void dataGridView1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clicks inside the list that do not originate from a column header return
                // immediately.
                GridViewColumnHeader column = e.OriginalSource as GridViewColumnHeader;
                if (column == null)
                {
                    return;
                }
                // Clicking the same header again flips the direction. For example, "Message"
                // clicked twice gives Ascending, then Descending. A different header starts at
                // Ascending.
                if (_logToolSortColumn == column)
                {
                    _logToolSortDirection = _logToolSortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                }
                else
                {
                    if (_logToolSortColumn != null)
                    {
                        // Clears the previous column's header template before the new column
                        // becomes the sort column.
                        _logToolSortColumn.Column.HeaderTemplate = null;
                    }
                    _logToolSortColumn = column;
                    _logToolSortDirection = ListSortDirection.Ascending;
                }

                string header = string.Empty;
                // The sort property comes from the column's DisplayMemberBinding path when it has
                // one. Otherwise it comes from matching the header's Content against the six known
                // property names.
                Binding columnBinding = _logToolSortColumn.Column.DisplayMemberBinding as Binding;
                if (columnBinding != null)
                {
                    header = columnBinding.Path.Path;
                }
                else
                {
                    header = GetLogToolBindingPathFromColumn(_logToolSortColumn);
                }
                // An unrecognized header yields null, and in that case no sort is applied.
                if (header != null) LogToolSort(header, _logToolSortDirection);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void lvWorkList_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (e.WidthChanged)
            {
                GridView gridView = (listView.View as GridView);
                if (listView.ActualWidth > 0)
                {
                    // Splits the width left after taking off 25 units evenly across all columns.
                    // For example, an ActualWidth of 625 with 6 columns gives (625 - 25) / 6 = 100
                    // for each column.
                    double targetWidth = (listView.ActualWidth - 25) / gridView.Columns.Count;
                    foreach (GridViewColumn gv in gridView.Columns)
                    {
                        gv.Width = targetWidth;
                    }
                }
            }
        }

        private void cboLogStatus_Checked(object sender, RoutedEventArgs e)
        {
            int iSelectedIndex = CMBX_ProductSelector.SelectedIndex;
            bool needAskRestart = false;
            try
            {
                string selectedLogLevelString = GetLogLogLevelString(iSelectedIndex);
                // Writes only when the stored level is not already "4". needAskRestart is set
                // before the writes, so the restart prompt follows any attempt to change the
                // level.
                if (selectedLogLevelString != "4")
                {
                    needAskRestart = true;
                    // The product LogLevel is written as the string "4" under HKEY_CURRENT_USER,
                    // at the key path chosen by GetLogRegistryPath.
                    string logPath = @"HKEY_CURRENT_USER\" + GetLogRegistryPath(iSelectedIndex);
                    Registry.SetValue(logPath, "LogLevel", "4", RegistryValueKind.String);

                    // Products with HasIscan also get the scanner key's LogLevel and the HKLM
                    // TWAIN DEBUGLEVEL. The DWord kind stores the string "4" or "9" as a number.
                    // On 64-bit Windows the key under Wow6432Node is written.
                    if (GetSelectedApp(iSelectedIndex).HasIscan)
                    {
                        Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Sollano\ScannerManager", "LogLevel", "4", RegistryValueKind.DWord);
                        if (Environment.Is64BitOperatingSystem) Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\AjaxData\TWAIN", "DEBUGLEVEL", "9", RegistryValueKind.DWord); else
                            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AjaxData\TWAIN", "DEBUGLEVEL", "9", RegistryValueKind.DWord);
                    }
                }
            }
            catch (System.Security.SecurityException se)
            {
                // Lacking rights to write the registry ends the whole process with exit code 1
                // after the message. Other failures are only logged and shown.
                ExceptionHandler.HandleException("MainWindow", se);
                MessageBox.Show("Please run as administrator");
                System.Environment.Exit(1);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The prompt runs from finally, so it still appears when a write after the flag
                // was set fails with a non-security exception.
                if (needAskRestart) AskForRestart();
            }
        }

        private void cboLogStatus_Unchecked(object sender, RoutedEventArgs e)
        {
            int iSelectedIndex = CMBX_ProductSelector.SelectedIndex;
            try
            {
                string selectedLogLevelString = GetLogLogLevelString(iSelectedIndex);
                // This mirrors the Checked handler but lowers the levels: LogLevel "2" and
                // DEBUGLEVEL 0. It writes only when the stored level is "4", and it never asks for
                // a restart.
                if (selectedLogLevelString == "4")
                {
                    string logPath = @"HKEY_CURRENT_USER\" + GetLogRegistryPath(iSelectedIndex);
                    Registry.SetValue(logPath, "LogLevel", "2", RegistryValueKind.String);
                    if (GetSelectedApp(iSelectedIndex).HasIscan)
                    {
                        Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Sollano\ScannerManager", "LogLevel", "2", RegistryValueKind.DWord);
                        if (Environment.Is64BitOperatingSystem)
                        {
                            Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\AjaxData\TWAIN", "DEBUGLEVEL", "0", RegistryValueKind.DWord);
                        }
                        else
                        {
                            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\AjaxData\TWAIN", "DEBUGLEVEL", "0", RegistryValueKind.DWord);
                        }
                    }
                }
            }
            catch (System.Security.SecurityException se)
            {
                ExceptionHandler.HandleException("MainWindow", se);
                MessageBox.Show("Please run as administrator");
                System.Environment.Exit(1);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        private async Task<bool> CompressLogAsync(string targetFileName, string compressPath)
        {
            try
            {
                // Counts every file under compressPath, including subfolders, to set
                // progressBar1.Maximum. An empty folder gives a maximum of 0, and a missing folder
                // throws into the catch below.
                string[] sFiles = Directory.GetFiles(compressPath, "*.*", SearchOption.AllDirectories);
                progressBar1.Maximum = sFiles.Length;
                progressBar1.Value = 1;
                // Makes sure localLogPath\Log exists. The archive itself goes to targetFileName.
                string MainPath = localLogPath + string.Format("{0}", "Log");
                if (!Directory.Exists(MainPath))
                {
                    Directory.CreateDirectory(MainPath);
                }
                // The window is disabled for the whole run to block a second export from starting
                // while compression is in progress.
                IsEnabled = false;
                m_WaitCursor = new WaitCursor();
                // Compression runs on a pool thread. The await resumes on the UI thread, so the
                // dialog and control updates that follow are on the thread that owns them.
                await Task.Run(() =>
                {
                    PPGZip.CompressDirectory(compressPath, targetFileName, this.progressReporter);
                });
                // Success path: remove the wait cursor, report the archive path, reset the bar and
                // enable the window again. The result is true.
                m_WaitCursor.Dispose();
                m_WaitCursor = null;
                string msg = MlgShowResualt + Environment.NewLine + targetFileName;
                MessageBox.Show(this, msg, "PPLogTool", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                progressBar1.Value = 0;
                this.IsEnabled = true;
                return true;
            }
            catch (Exception ex)
            {
                progressBar1.Value = 0;
                // The window is re-enabled only when a wait cursor exists. That cursor is created
                // right after the window is disabled, so a failure before that point (for example
                // in GetFiles) leaves the window enabled already.
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                    this.IsEnabled = true;
                }
                ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        private async void buttonEventViewer_Click(object sender, RoutedEventArgs e)
        {
            string targetFileName = localLogPath + "EventLog.gz";
            // ExportToExcel receives the current eventLogEntries, which is still empty if the
            // background load has not finished. The folder it returns is what gets compressed into
            // EventLog.gz.
            string CompressPath = ppExport.ExportToExcel(eventLogEntries);
            await CompressLogAsync(targetFileName, CompressPath);
        }

        private async void buttonIscanLog_Click(object sender, RoutedEventArgs e)
        {
            string targetFileName = localLogPath + "IScan2.gz";
            string CompressPath = ppExport.ExportLog(textBoxIScanPath.Text, "IScan2");
            // The TWAIN log is added to the export folder only when both exist. File.Copy does not
            // overwrite, so when TWAIN.log is already present the exception is swallowed and the
            // existing copy stays.
            if (Directory.Exists(CompressPath) && File.Exists(TWAIN_LOG))
            {
                string TwainLog = CompressPath + "\\TWAIN.log";
                try
                {
                    File.Copy(TWAIN_LOG, TwainLog);
                }
                catch
                {
                }
            }
            string avisionPath = GetAvisionA8LogPath();
            // GetAvisionA8LogPath returns null when the registry key or its SAVEPATH value is
            // missing. This export runs only for an existing folder, and it runs before the
            // compression step.
            if (!string.IsNullOrEmpty(avisionPath) && Directory.Exists(avisionPath))
            {
                ppExport.ExportLog(avisionPath, "IScan2\\Avision");
            }

            await CompressLogAsync(targetFileName, CompressPath);
        }

        private async void buttonSalesforceLog_Click(object sender, RoutedEventArgs e)
        {
            string targetFileName = localLogPath + "Salesforce_Log.gz";
            string CompressPath = ppExport.ExportLog(textBoxSalesforcePath.Text, "Salesforce_Log");
            await CompressLogAsync(targetFileName, CompressPath);
        }

        private async void buttonGUnzip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog opens in localLogPath, where the export actions write their .gz
                // archives.
                var openFileDialog = new OpenFileDialog
                {
                    InitialDirectory = localLogPath
                };
                if (openFileDialog.ShowDialog() == true)
                {
                    // Archives decompress into a folder named after the file without its
                    // extension, the folder checked here. For example, Log.gz gives
                    // localLogPath\Log and IScan2.gz gives localLogPath\IScan2.
                    directoryPath = localLogPath + Path.GetFileNameWithoutExtension(openFileDialog.FileName);
                    // If the target folder already exists the user must confirm its deletion.
                    // Cancel ends the action before anything is unpacked.
                    if (Directory.Exists(directoryPath))
                    {
                        string askMsg = string.Format(Properties.Resources.AskDeleteExistingLog, directoryPath);
                        MessageBoxResult result = MessageBox.Show(this, askMsg, "PPLogTool", MessageBoxButton.OKCancel,
                            MessageBoxImage.Question);
                        if (result == MessageBoxResult.OK)
                        {
                            try
                            {
                                // A failed delete is only written to the console, and the
                                // unpacking still goes ahead into the existing folder.
                                Directory.Delete(directoryPath, true);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                            }
                        }
                        else return;
                    }

                    // The archive's size is not known ahead of time, so the bar runs in
                    // indeterminate mode. PPGZip gets no progress callback here.
                    progressBar1.IsIndeterminate = true;
                    m_WaitCursor = new WaitCursor();
                    await Task.Run(() =>
                    {
                        Thread.Sleep(500);
                        // The target is recomputed with the same expression as directoryPath, so
                        // it matches the folder that was checked and shown in the completion
                        // message.
                        PPGZip.DecompressToDirectory(openFileDialog.FileName,
                            localLogPath + Path.GetFileNameWithoutExtension(openFileDialog.FileName), null);
                    });
                    progressBar1.IsIndeterminate = false;

                    if (m_WaitCursor != null)
                    {
                        m_WaitCursor.Dispose();
                        m_WaitCursor = null;
                    }
                    string msg = MlgDecompressionComplete + Environment.NewLine + directoryPath;
                    MessageBox.Show(this, msg, "PPLogTool", MessageBoxButton.OK, MessageBoxImage.None,
                        MessageBoxResult.OK);
                }
            }
            catch (Exception ex)
            {
                progressBar1.IsIndeterminate = false;
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }
                ExceptionHandler.HandleException("MainWindow", ex);
                // Every failure here, whether from the dialog, the delete or the unpacking, shows
                // the same MlgNoZip message and not the exception text.
                MessageBox.Show(this, MlgNoZip, "PPLogTool", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            }
        }

        private void buttonZipAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window stays disabled until backgroundWorker_RunWorkerCompleted re-enables
                // it. The catch below clears the wait cursor but does not touch IsEnabled.
                IsEnabled = false;
                m_WaitCursor = new WaitCursor();
                backgroundWorker = new BackgroundWorker();
                // Cancellation is enabled but never requested. Progress reports go through
                // ProgressChanged, which WPF runs on the UI thread.
                backgroundWorker.WorkerReportsProgress = true;
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.DoWork += backgroundWorker2Compress_DoWork;
                backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
                backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;

                // The maximum of 8 matches the eight ReportProgress calls in
                // backgroundWorker2Compress_DoWork. Each value is therefore a step number, not a
                // percentage.
                progressBar1.Maximum = 8;
                progressBar1.Value = 0;
                // The selected AppModel is read on the UI thread and passed as the argument, so
                // the worker decides which steps to run from HasIscan and HasSalesforce.
                backgroundWorker.RunWorkerAsync(GetSelectedApp(CMBX_ProductSelector.SelectedIndex));
            }
            catch (Exception ex)
            {
                progressBar1.Value = 0;
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }
                ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        private void buttonZipAllMail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IsEnabled = false;
                m_WaitCursor = new WaitCursor();
                // This handler matches buttonZipAll_Click except for this flag, which makes the
                // completion handler open a mail message after a successful run.
                bMail = true;
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerReportsProgress = true;
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.DoWork += backgroundWorker2Compress_DoWork;
                backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
                backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;

                progressBar1.Maximum = 8;
                progressBar1.Value = 0;
                backgroundWorker.RunWorkerAsync(GetSelectedApp(CMBX_ProductSelector.SelectedIndex));
            }
            catch (Exception ex)
            {
                progressBar1.Value = 0;
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }
                ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        private void backgroundWorker2Compress_DoWork(Object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. An exception thrown here is caught by BackgroundWorker
            // and arrives as e.Error in backgroundWorker_RunWorkerCompleted.
            var model = (AppModel)e.Argument;
            // The whole localLogPath tree is the folder that gets compressed, so the static
            // directoryPath is pointed at it first.
            directoryPath = localLogPath;
            // Deletes all of localLogPath recursively, including any earlier archives. A failure,
            // such as the folder not existing yet, is logged and does not stop the run.
            DeleteOldLogDirectory(directoryPath);
            backgroundWorker.ReportProgress(1);

            // The text boxes belong to the UI thread, so reading their text and running the export
            // is done through Dispatcher.Invoke. The worker waits for each call to finish before
            // reporting the next step.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                ppExport.ExportLog(textBoxAppLogPath.Text, "Log4");
            }));

            backgroundWorker.ReportProgress(2);

            // Steps 3, 5, 6 and part of 7 depend on the product flags. The progress report is
            // still sent when a step is skipped, so the bar always reaches 8.
            if (model.HasIscan)
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    ppExport.ExportLog(textBoxIScanPath.Text, "IScan2");
                }));
            }

            backgroundWorker.ReportProgress(3);

            // This step reads no control, so it runs directly on the worker thread with the list
            // captured by eventLogEntries at this moment.
            ppExport.ExportToExcel(eventLogEntries);

            backgroundWorker.ReportProgress(4);

            if (model.HasSalesforce)
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    ppExport.ExportLog(textBoxSalesforcePath.Text, "Salesforce_Log");
                }));
            }

            backgroundWorker.ReportProgress(5);

            if (model.HasIscan)
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    ppExport.ExportLog(A6_Path, "A6_Log");
                }));
            }

            backgroundWorker.ReportProgress(6);

            if (model.HasIscan)
            {
                // Copies TWAIN.log into the root of localLogPath, not into a subfolder. If the
                // copy fails, for example because the file already exists, the error is swallowed.
                if (Directory.Exists(directoryPath) && File.Exists(TWAIN_LOG))
                {
                    string TwainLog = directoryPath + "\\TWAIN.log";
                    try
                    {
                        File.Copy(TWAIN_LOG, TwainLog);
                    }
                    catch
                    {
                    }
                }
            }

            string avisionPath = GetAvisionA8LogPath();
            // This runs only for HasIscan products when the registry gives an existing folder. It
            // uses the same export name as buttonIscanLog_Click.
            if (model.HasIscan && !string.IsNullOrEmpty(avisionPath) && Directory.Exists(avisionPath))
            {
                ppExport.ExportLog(avisionPath, "IScan2\\Avision");
            }

            backgroundWorker.ReportProgress(7);

            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                // Installer logs are exported twice under the same "InstallShield_Log" name: once
                // from the path in the text box and once from the ApplicationData root, both with
                // the selected product index.
                ppExport.ExportLog(textBoxInstallSheldPath.Text, "InstallShield_Log", CMBX_ProductSelector.SelectedIndex);
                var targetPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)  + "\\";
                ppExport.ExportLog(targetPath, "InstallShield_Log", CMBX_ProductSelector.SelectedIndex);
            }));

            // Packs the whole localLogPath tree into localLogPath\Log.gz with no progress
            // callback. The bar only moves to 8 after this call returns.
            string targetFileName = localLogPath + string.Format("{0}", "Log.gz");
            PPGZip.CompressDirectory(directoryPath, targetFileName, null);

            backgroundWorker.ReportProgress(8);
        }

        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressPercentage holds the step number from 1 to 8, against a Maximum of 8.
            progressBar1.Value = e.ProgressPercentage;
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork ends, whether it succeeded or failed. The cursor
            // is released first in both cases.
            if (m_WaitCursor != null)
            {
                m_WaitCursor.Dispose();
                m_WaitCursor = null;
            }

            if (e.Error != null)
            {
                // A failed step leaves no complete archive, so nothing is mailed.
                ExceptionHandler.HandleException("MainWindow", e.Error);
                MessageBox.Show(this, e.Error.Message, "PPLogTool", MessageBoxButton.OK, MessageBoxImage.Error);
                bMail = false;
            }
            else
            {
                // On success the message shows the folder localLogPath, where Log.gz was written.
                string msg = MlgShowResualt + Environment.NewLine + localLogPath;
                MessageBox.Show(this, msg, "PPLogTool", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            }
            progressBar1.Value = 0;
            // bMail is still true only after a successful run started from buttonZipAllMail_Click.
            // It is cleared once used so that later plain runs do not send mail.
            if (bMail)
            {
                SendMail("support@logsupport.example", localLogPath + string.Format("{0}", "Log.gz"));
                bMail = false;
            }

            this.IsEnabled = true;
        }

        /// <summary>
        /// The first three products (index 0 to 2) keep LogLevel under a ProjectList subkey. For
        /// example, index 1 gives SOFTWARE\Sollano\&lt;RegistryName&gt;\ProjectList, and index 3
        /// or above gives SOFTWARE\Sollano\&lt;RegistryName&gt;.
        /// </summary>
        private string GetLogRegistryPath(int index)
        {
            // GetSelectedApp indexes AppNames.All directly, so the index must be a valid position.
            // The constructor selects 0 to ensure that.
            string registryPath = @"SOFTWARE\Sollano\" + GetSelectedApp(index).RegistryName;
            if (index < 3)
            {
                registryPath += @"\ProjectList";
            }

            return registryPath;
        }

        private string GetLogLogLevelString(int index)
        {
            // The result is "" when the key or the LogLevel value is missing, because
            // Convert.ToString of null gives "". Any exception gives "2", the same as the disabled
            // level. Callers only compare the result with "4".
            string regLogLevel = "";
            try
            {
                string logPath = GetLogRegistryPath(index);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(logPath))
                {
                    if (key != null)
                    {
                        regLogLevel = Convert.ToString(key.GetValue("LogLevel"));
                    }
                }
            }
            catch (Exception ex)
            {
                regLogLevel = "2";
                ExceptionHandler.HandleException("MainWindow", ex);
            }
            return regLogLevel;
        }

        private string GetLogToolBindingPathFromColumn(GridViewColumnHeader column)
        {
            string header = null;
            // Maps the header Content to the EventLogModel property of the same name. Any other
            // content returns null, and callers then skip sorting.
            if (column.Content.Equals("Source"))
                header = "Source";
            else if (column.Content.Equals("InstanceId"))
                header = "InstanceId";
            else if (column.Content.Equals("Message"))
                header = "Message";
            else if (column.Content.Equals("TimeGenerated"))
                header = "TimeGenerated";
            else if (column.Content.Equals("UserName"))
                header = "UserName";
            else if (column.Content.Equals("EntryType"))
                header = "EntryType";
            return header;
        }

        private bool LogToolSort(string header, ListSortDirection sortDirection)
        {
            GridViewColumnHeader column = null;
            // Assumes the list has at least six columns. Fewer would throw on Columns[i], and
            // dataGridView1_Click catches that and shows the message.
            for (int i = 0; i < 6; i++)
            {
                GridViewColumnHeader gridh = (GridViewColumnHeader)((GridView)dataGridView1.View).Columns[i].Header;
                // Every pass removes the old arrow adorner from whichever header carries it. The
                // first header whose mapped name matches the requested property, ignoring case,
                // becomes the sorted column.
                if (_logToolSortingAdorner != null && _logToolSortingAdorner.AdornedElement != null &&
                    _logToolSortingAdorner.AdornedElement.Equals(gridh))
                {
                    AdornerLayer.GetAdornerLayer(gridh).Remove(_logToolSortingAdorner);
                    _logToolSortingAdorner = null;
                }

                if (column == null)
                {
                    string gridhheader = GetLogToolBindingPathFromColumn(gridh);
                    if (gridhheader != null && gridhheader.Equals(header, StringComparison.OrdinalIgnoreCase))
                    {
                        column = gridh;
                    }
                }
            }
            if (column != null)
            {
                _logToolSortColumn = column;
                _logToolSortDirection = sortDirection;
                _logToolSortingAdorner = new SortingAdorner(column, _logToolSortDirection);
                AdornerLayer.GetAdornerLayer(column).Add(_logToolSortingAdorner);
            }
            else
                return false;
            // The default view of a List is a ListCollectionView. DeferRefresh applies the cleared
            // and new SortDescriptions in a single refresh when the using block ends.
            ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(dataGridView1.ItemsSource);
            if (view == null) return false;
            using (view.DeferRefresh())
            {
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(header, _logToolSortDirection));
            }
            return true;
        }

        private void AskForRestart()
        {
            int iSelectedIndex = CMBX_ProductSelector.SelectedIndex;

            string restartAppName = null;
            try
            {
                // Only indexes 0 to 2 map to a process name. Any other product gets no prompt.
                if (iSelectedIndex == 0)
                {
                    restartAppName = "WorldCard";
                }
                else if (iSelectedIndex == 1)
                {
                    restartAppName = "WorldcardCloud";
                }
                else if (iSelectedIndex == 2)
                {
                    restartAppName = "WorldCardTeam";
                }

                if (!string.IsNullOrEmpty(restartAppName))
                {
                    Process[] localByName = Process.GetProcessesByName(restartAppName);
                    // The prompt appears only when a process with that name is currently running.
                    // Otherwise the method returns without showing anything.
                    if (localByName.Length < 1) return;
                    MessageBox.Show(this, string.Format(Properties.Resources.AskForRestartContent, restartAppName),
                        Properties.Resources.AskForRestartTitle, MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        private void SendMail(string emailAddress, string FilePath)
        {
            Process mailProcess = new Process();
            try
            {
                Process[] myProcesses = Process.GetProcessesByName("OUTLOOK");
                // Starts the executable of the first running process named OUTLOOK, with its path
                // quoted. If no such process is running, myProcesses[0] throws and the catch shows
                // MlgRunOutlook.
                mailProcess.StartInfo.FileName = string.Format("\"{0}\"", myProcesses[0].Modules[0].FileName);

                // /c ipm.note opens a new message item, /m sets emailAddress as the recipient and
                // /a attaches the file at FilePath. The file path is quoted so that spaces
                // survive.
                mailProcess.StartInfo.Arguments = string.Format(" /c ipm.note /m {0} /a \"{1}\"", emailAddress, FilePath);
                mailProcess.Start();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(this, MlgRunOutlook, "PPLogTool", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
            finally
            {
                // Close only releases this Process object's resources. The mail program that was
                // started keeps running.
                mailProcess.Close();
                mailProcess = null;
            }
        }

        private void DeleteOldLogDirectory(string path)
        {
            try
            {
                // The recursive delete removes the folder and everything under it. Any failure,
                // including a missing folder, is only passed to ExceptionHandler.
                Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("MainWindow", ex);
            }
        }

        private void CMBX_ProductSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the product refreshes the app and installer paths and the checkbox. Setting
            // IsChecked may raise the Checked or Unchecked handler, which writes nothing because
            // the stored level already matches.
            textBoxAppLogPath.Text = GetDefaultLogPathLogTool(CMBX_ProductSelector.SelectedIndex);
            textBoxInstallSheldPath.Text = GetDefaultInstallerLogPath(CMBX_ProductSelector.SelectedIndex);

            string debugLevel = GetLogLogLevelString(CMBX_ProductSelector.SelectedIndex);
            if (debugLevel == "4") cboLogStatus.IsChecked = true; else cboLogStatus.IsChecked = false;

            var isIscan = GetSelectedApp(CMBX_ProductSelector.SelectedIndex).HasIscan;
            var isSales = GetSelectedApp(CMBX_ProductSelector.SelectedIndex).HasSalesforce;

            // Hidden keeps the layout space of the scanner and service controls, so the other
            // controls do not shift when a product lacks them.
            buttonIscanLog.Visibility = isIscan ? Visibility.Visible : Visibility.Hidden;
            labelIscanLog.Visibility = isIscan ? Visibility.Visible : Visibility.Hidden;
            textBoxIScanPath.Visibility = isIscan ? Visibility.Visible : Visibility.Hidden;

            labelSalesforce.Visibility = isSales ? Visibility.Visible : Visibility.Hidden;
            textBoxSalesforcePath.Visibility = isSales ? Visibility.Visible : Visibility.Hidden;
            buttonSalesforceLog.Visibility = isSales ? Visibility.Visible : Visibility.Hidden;

        }

        private async void ExportLog4btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Follows the same steps as CompressLogAsync, but exports the app log folder from
                // textBoxAppLogPath into Log4.gz. It has its own try/catch and returns no result.
                string targetFileName = localLogPath + string.Format("{0}", "Log4.gz");
                string CompressPath = "";
                CompressPath = ppExport.ExportLog(textBoxAppLogPath.Text, "Log4");
                // Counts the exported files so progressBar1.Maximum matches the callbacks,
                // starting from 1. An empty export gives a maximum of 0.
                string[] sFiles = Directory.GetFiles(CompressPath, "*.*", SearchOption.AllDirectories);
                progressBar1.Maximum = sFiles.Length;
                progressBar1.Value = 1;
                this.IsEnabled = false;
                m_WaitCursor = new WaitCursor();

                await Task.Run(() =>
                {
                    PPGZip.CompressDirectory(CompressPath, targetFileName, this.progressReporter);
                });
                // The wait cursor is checked for null before disposing. The success path then
                // resets the bar and enables the window again.
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }
                string msg = MlgShowResualt + Environment.NewLine + targetFileName;
                MessageBox.Show(this, msg, "PPLogTool", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                progressBar1.Value = 0;
                this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // As in CompressLogAsync, the window is re-enabled only if the wait cursor was
                // created. A failure during the export or the file count leaves IsEnabled
                // untouched.
                progressBar1.Value = 0;
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                    this.IsEnabled = true;
                }
                ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        public static string GetDefaultLogPathLogTool(int iSelectedProduct)
        {
            // The path ends with a backslash. For example, an app whose LogDirectory is "X" gives
            // <LocalApplicationData>\...\X\log\.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                   "\\Sollano\\" + GetSelectedApp(iSelectedProduct).LogDirectory + "\\log\\";
        }

        public static string GetDefaultIscanLogPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                   "\\Sollano\\ScannerManager\\";
        }

        public static string GetDefaultSalesforceLogPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                   "\\Sollano\\SalesforceManager\\";
        }

        /// <summary>
        /// "SollaNo" differs in case from other paths, but Windows paths ignore case, so it names
        /// the same folder.
        /// </summary>
        public static string GetDefaultInstallerLogPath(int index)
        {
            // Builds <ApplicationData>\SollaNo\InstallShield_Log\ followed by the selected app's
            // InstallShellDirectory, with no trailing separator added.
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                   "\\SollaNo\\InstallShield_Log\\" + GetSelectedApp(index).InstallShellDirectory;
        }

        static string GetAvisionA8LogPath()
        {
            string regPath;
            // On a 64-bit OS the key is opened under WOW6432Node, the same branch the log level
            // handlers write DEBUGLEVEL to.
            if (Environment.Is64BitOperatingSystem)
                regPath = @"SOFTWARE\WOW6432Node\AjaxData\TWAIN";
            else
                regPath = @"Software\AjaxData\TWAIN";
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (key != null)
                    {
                        // When the key exists but SAVEPATH does not, GetValue returns null and
                        // ToString throws. The catch then prints the error and the method returns
                        // null.
                        string savepath = key.GetValue("SAVEPATH").ToString();
                        return savepath;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return null;
        }

        static AppModel GetSelectedApp(int index)
        {
            // Shared by the instance handlers and the static path helpers, so every product lookup
            // uses the same AppNames.All ordering as the combo box items.
            return AppNames.All[index];
        }
    }
}
