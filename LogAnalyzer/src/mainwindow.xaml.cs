/*
 * Drives a WPF log viewer window. It copies chosen .log files into a per-day working folder,
 * parses them, merges the entries of the selected files into one list view, and filters that list
 * by level, date and keyword. It also sorts and exports the list, and jumps from a row to the
 * matching place in Notepad or, through a running IDE process, in a source file. Long steps share
 * one BackgroundWorker: each starter hooks its own DoWork and RunWorkerCompleted pair, disables
 * the window and shows a WaitCursor, and its completion handler restores the UI and unhooks the
 * pair. Filters, folders and flags live in APSettings, which is read from XML in the constructor
 * and written back on closing, together with the module and color mapping tables. The
 * selectionIssued flag and bSelectAllItems keep the select-all check box and the file list
 * selection in step without each change re-triggering the other.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace LogAnalyzer
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged, IDisposable
    {
        #region Properites
        public static readonly DependencyProperty iUseToolProperty = DependencyProperty.Register(
            "iUseTool", typeof(Int32), typeof(MainWindow), new UIPropertyMetadata(0)
            );
        /// <summary>
        /// Win32 imports. FindWindow looks up a top-level window by class name or title.
        /// SetForegroundWindow brings a window to the front; it moves focus back here when an
        /// editor exits and hands focus to the editor or IDE before keystrokes are sent.
        /// </summary>
        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The getter returns the constant 0, so every block in this class guarded by iUseTool == 0
        /// runs: settings restore and save, the Notepad wrap change, tooltips and title, and
        /// reloading the last import.
        /// </summary>
        public int iUseTool
        {
            get { return 0; }
        }
        #endregion

        #region Member Variables
        /// <summary>
        /// Shared by import, export, search, restore and source search, so only one of these can
        /// run at a time. Each starter disables the window before RunWorkerAsync, and each
        /// completion handler re-enables it and detaches its own DoWork/RunWorkerCompleted pair.
        /// The file-selection merge uses a local worker of its own instead.
        /// </summary>
        private BackgroundWorker bkWorker = null;

        //Import Work 相關
        private DoWorkEventHandler importWork;
        /// <summary>
        /// These handler fields are built once in MainWindow_Loaded and attached to bkWorker only
        /// for one run, so they must exist before any button that starts a run can be clicked.
        /// </summary>
        private DoWorkEventHandler exportWork;
        private DoWorkEventHandler searchWork;
        private RunWorkerCompletedEventHandler importWorkComplete;
        private RunWorkerCompletedEventHandler exportWorkComplete;
        private RunWorkerCompletedEventHandler searchWorkComplete;

        //Env variables
        private LocalEnviObj m_EnviObj = null;
        /// <summary>
        /// Logging environment created first in the constructor and handed to Utilities and the
        /// exception handler, so every later WriteLog and HandleException call has a target.
        /// </summary>
        private CommonLog.EnviObj m_LogEnviObj = null;

        /// <summary>
        /// Base set of entries for a plain Query. It is filled by the first file-selection merge
        /// after being cleared by import, refresh, restore or reset, and stays until cleared again,
        /// so later selection changes do not replace it.
        /// </summary>
        private List<ComposedLog> m_LV_ContentData = null;

        //log 排序用
        private ListSortDirection _sortDirection;
        /// <summary>
        /// Header of the column currently sorted, or null. Together with _sortDirection it is
        /// reapplied after every search, so new results keep the user's sort order.
        /// </summary>
        private GridViewColumnHeader _sortColumn = null;
        /// <summary>
        /// Arrow adorner on the sorted header. Sort removes it from whichever of the first five
        /// headers carries it before adding a new one.
        /// </summary>
        private SortingAdorner _sortingAdorner = null;

        //特別物件
        private WaitCursor m_WaitCursor = null;
        /// <summary>
        /// Items of the date selector. Index 0 is the unspecified resource text, followed by the
        /// distinct file dates in yyyy/MM/dd, the same format the query and the date selector
        /// handler parse back.
        /// </summary>
        private List<string> m_DateTimeStrList = null;

        private DoWorkEventHandler loadImportedFilesWork;
        private RunWorkerCompletedEventHandler loadImportedFilesComplete;

        private DoWorkEventHandler searchSrcForIDEWork;
        private RunWorkerCompletedEventHandler searchSrcForIDEWorkComplete;

        /// <summary>
        /// Notepad's word-wrap setting as found at load time. MainWindow_Closing writes it back,
        /// undoing the change made in MainWindow_Loaded.
        /// </summary>
        private bool bNotepadAutoWrap;
        /// <summary>
        /// When true, Btn_QueryByFilters_Click filters the rows currently in LV_Content instead of
        /// m_LV_ContentData. It is set only around the automatic query that follows a
        /// file-selection merge.
        /// </summary>
        private bool bSecondFilter;
        /// <summary>
        /// Lower-cased keyword of the last Find Next; a different keyword restarts the search at
        /// row 0.
        /// </summary>
        private string lastSearchKeyword;
        #endregion

        #region Public Static Methods


        /// <summary>
        /// Guards the two-way link between bSelectAllItems and the file list. BINDING_ISSUED marks
        /// a selection change made by the setter itself, so the merge completion does not write
        /// bSelectAllItems back; CLEAR_ISSUED is the idle state.
        /// </summary>
        public SELECTION_ISSUED selectionIssued = SELECTION_ISSUED.CLEAR_ISSUED;

        /// <summary>
        /// Bound two-way to the select-all check box. When idle, true selects every file, and false
        /// clears the selection only if every file was selected, so unticking after a partial
        /// manual selection leaves it alone. Either change first sets BINDING_ISSUED. When not
        /// idle, the call only returns the state to idle, letting the merge completion update the
        /// box without touching the selection. The setter reads LB_ImportedFiles, so it must not
        /// run before InitializeComponent.
        /// </summary>
        public bool bSelectAllItems
        {
            get
            {
                return _bSelectAllItems;
            }
            set
            {
                _bSelectAllItems = value;
                OnPropertyChanged("bSelectAllItems");
                if (selectionIssued == SELECTION_ISSUED.CLEAR_ISSUED)
                {
                    // Counts are taken before any change, and a null collection counts as zero, so
                    // with an empty list unticking does nothing.
                    int selectedCount = (LB_ImportedFiles.SelectedItems != null ? LB_ImportedFiles.SelectedItems.Count : 0);
                    int AllItems = (LB_ImportedFiles.Items != null ? LB_ImportedFiles.Items.Count : 0);
                    if (_bSelectAllItems)
                    {
                        selectionIssued = SELECTION_ISSUED.BINDING_ISSUED;
                        //只有全選時會進來
                        LB_ImportedFiles.SelectAll();
                    }
                    else
                    {
                        //只有全部取消時會進來
                        if (AllItems > 0 && selectedCount == AllItems)
                        {
                            selectionIssued = SELECTION_ISSUED.BINDING_ISSUED;
                            // SelectedIndex -1 clears the whole selection. The SelectionChanged
                            // that follows merges nothing, and the user is told no entries were
                            // found.
                            LB_ImportedFiles.SelectedIndex = -1;
                        }
                    }
                }
                else
                {
                    selectionIssued = SELECTION_ISSUED.CLEAR_ISSUED;
                }

            }
        }
        #endregion

        #region Public Properties
        public ObservableCollection<LogFile> m_LogFileList { get; private set; }
        #endregion

        #region Public Methods
        #region Implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for name when anyone is subscribed. The bSelectAllItems setter
        /// uses it to update the two-way bound check box.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler eh = PropertyChanged; //如果訂閱者不為 0
            if (eh != null)
            {
                //通知訂閱者的資料改變了
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        /// <summary>
        /// Persisted user settings: filters, folders, export and save flags, and the files of the
        /// last import. The constructor loads or creates it, so handlers may assume it is non-null
        /// until Dispose sets it to null.
        /// </summary>
        public Settings APSettings { get; set; }

        /// <summary>
        /// Editor processes started by a double-click, each mapped to the file path passed to it.
        /// When no window title matches, a process is found here by file name, and the entry is
        /// removed when the process exits. Additions and removals lock the dictionary.
        /// </summary>
        public Dictionary<System.Diagnostics.Process, string> OpenedProcess { get; private set; }

        #region Constructor
        /// <summary>
        /// Sets up logging, builds the window, fills the level selector, creates the working
        /// folders, and restores settings and mapping tables from XML under ProjectPath. Only then
        /// are Loaded, Closing and Closed hooked. The order matters: logging comes first so
        /// failures can be recorded, and InitializeComponent runs before any control or the
        /// bSelectAllItems setter is touched. The level selector's SelectionChanged is subscribed
        /// only after the saved selection is restored.
        /// </summary>
        public MainWindow()
        {
            Trace.WriteLine("MainWindow Constructor");

            m_LogEnviObj = CommonLog.WSLog.CreateEnvironmentObject("LogAnalysisTool");

            Utilities.logEnviObj = m_LogEnviObj;


            CommonLog.ExceptionHandler.logEnviObj = m_LogEnviObj;

            //設定畫面內容
            InitializeComponent();

            bSecondFilter = false;

            //設定綁定資料來源
            this.DataContext = this;
            CB_SelectAllFiles.DataContext = this;
            LV_Content.DataContext = this;

            // Row 0 is the unspecified resource text and the other rows are LOG_LEVEL names.
            // Enum.TryParse turns each selected row back into a level and fails only for row 0,
            // which callers map to LL_UNSPECIFIED.
            var list = new List<string>();
            list.Add(Properties.Resources.CMBX_DEFAULT_UNSPECIFIED_Text);
            list.Add(LOG_LEVEL.LL_SERIOUS_ERROR.ToString());
            list.Add(LOG_LEVEL.LL_SUB_FUNC.ToString());
            list.Add(LOG_LEVEL.LL_NORMAL_LOG.ToString());
            list.Add(LOG_LEVEL.LL_TRACE_LOG.ToString());
            LBX_LogLevelSelector.ItemsSource = list;
            LBX_LogLevelSelector.SelectedIndex = 0;

            // Runs through the setter while idle; with nothing imported both counts are 0, so
            // nothing is selected or cleared.
            bSelectAllItems = false;

            //初始化設定檔
            if (m_EnviObj == null)
            {
                // Roaming application data holds the project folder: the settings XML files and,
                // per day, the copies of imported logs. A trailing backslash is added if missing
                // because later paths are joined by plain concatenation.
                string cacheDevFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                if (cacheDevFile[cacheDevFile.Length - 1] != '\\')
                    cacheDevFile += "\\";
                cacheDevFile += @"SollaNo\LogAnalysisTool\";
                if (!Directory.Exists(cacheDevFile))
                    Directory.CreateDirectory(cacheDevFile);

                // Local application data holds the Log and Temp folders; only Log is created here.
                string temppath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                if (temppath[temppath.Length - 1] != '\\')
                    temppath += "\\";
                temppath += @"SollaNo\LogAnalysisTool\";
                if (!Directory.Exists(temppath))
                    Directory.CreateDirectory(temppath);

                m_EnviObj = new LocalEnviObj();
                m_EnviObj.LogPath = temppath + @"Log\";
                if (!Directory.Exists(m_EnviObj.LogPath))
                    Directory.CreateDirectory(m_EnviObj.LogPath);
                m_EnviObj.TempPath = temppath + @"Temp\";
                m_EnviObj.ProjectPath = cacheDevFile;
                m_EnviObj.ProgramPath = AppDomain.CurrentDomain.BaseDirectory;
                m_EnviObj.SystemLogLevel = LOG_LEVEL.LL_TRACE_LOG;

                if (iUseTool == 0)
                {
                    string cachePath = m_EnviObj.ProjectPath;
                    string cacheAPSettingsXML = cachePath + "APSettings.XML";
                    // APSettings stays null when the XML is missing or deserialization returns
                    // null, and both cases fall through to fresh defaults below.
                    APSettings = null;
                    if (File.Exists(cacheAPSettingsXML))
                    {
                        APSettings = Settings.Deserialization(cacheAPSettingsXML);
                    }

                    if (APSettings == null)
                    {
                        //重設 Module FileMapping Table
                        ModuleFileMappingTable.ResetModuleFileMappingTable();

                        // Fresh settings are filled by ClearAPSettings, which leaves
                        // LL_UNSPECIFIED as the only search level, so the restore below selects
                        // the unspecified row.
                        APSettings = new Settings();
                        APSettings.m_SearchLogLevel = new List<LOG_LEVEL>();

                        ClearAPSettings();

                    }

                    Trace.Write("Restored SearchLogLevel Count = " + APSettings.m_SearchLogLevel.Count.ToString());
                    // The selection is emptied and the index set to -1 before the saved rows are
                    // added. Each LL_UNSPECIFIED entry is mapped back to the unspecified resource
                    // text because that row is not a level name.
                    LBX_LogLevelSelector.SelectedItems.Clear();
                    //必須 先呼叫 CLEAR.
                    LBX_LogLevelSelector.SelectedIndex = -1;
                    foreach (var ll in APSettings.m_SearchLogLevel)
                    {
                        if (ll == LOG_LEVEL.LL_UNSPECIFIED)
                        {
                            LBX_LogLevelSelector.SelectedItems.Add(Properties.Resources.CMBX_DEFAULT_UNSPECIFIED_Text);
                        }
                        else
                        {
                            LBX_LogLevelSelector.SelectedItems.Add(ll.ToString());
                        }
                    }
                    //然後再啟動 event
                    LBX_LogLevelSelector.SelectionChanged += CMBX_LogLevelSelector_SelectionChanged;

                    // Shows the saved project path used for the source lookup; an empty string
                    // leaves the box blank.
                    TBX_ProjectPath.Text = APSettings.m_SearchProjectPath;

                    // The module file mapping table is restored from its XML when that file
                    // exists, otherwise reset.
                    cachePath = m_EnviObj.ProjectPath;
                    cacheAPSettingsXML = cachePath + "ModuleFileNameMapping.XML";
                    if (File.Exists(cacheAPSettingsXML))
                    {
                        ModuleFileMappingTable.RestoreModuleFileMappingTable(cacheAPSettingsXML);
                    }
                    else
                    {
                        ModuleFileMappingTable.ResetModuleFileMappingTable();
                    }

                    cacheAPSettingsXML = cachePath + "ColorMappingTable.XML";
                    // If restoring the color mapping table fails, the file is deleted (errors
                    // ignored) and the table reset, so the next close can write a fresh one when
                    // SaveColorSettings is set.
                    if (File.Exists(cacheAPSettingsXML))
                    {
                        //實測這邊就有可能有問題導致回復不了, 目前還不知道是不是序列化的問題
                        if (!ColorMapping.RestoreColorMappingTable(cacheAPSettingsXML))
                        {
                            try
                            {
                                File.Delete(cacheAPSettingsXML);
                            }
                            catch (Exception sub_e)
                            {

                            }
                            ColorMapping.ResetColorMappingTable();
                        }
                    }
                    else
                    {
                        ColorMapping.ResetColorMappingTable();
                    }

                }

            }

            // Worker, handlers and the restore of the last import are set up in MainWindow_Loaded,
            // not here.
            Loaded += MainWindow_Loaded;
            this.Closed += MainWindow_Closed;
            this.Closing += MainWindow_Closing;

        }


        /// <summary>
        /// On closing, writes APSettings, the module mapping and, when SaveColorSettings is set,
        /// the color mapping to XML under ProjectPath, and restores Notepad's wrap setting. It then
        /// deletes the folder named for the current day under ProjectPath, which holds the copies
        /// that today's imports made; only today's folder is removed. Deletion errors, such as a
        /// missing folder, are swallowed. Any other error is logged and shown but does not cancel
        /// the close.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (iUseTool == 0)
                {
                    if (m_EnviObj != null)
                    {
                        string cachePath = m_EnviObj.ProjectPath;
                        string cacheAPSettingsXML = cachePath + "APSettings.XML";
                        Settings.Serialization(cacheAPSettingsXML, APSettings);

                        cacheAPSettingsXML = cachePath + "ModuleFileNameMapping.XML";
                        ModuleFileMappingTable.SaveColorMappingTable(cacheAPSettingsXML);

                        if (APSettings.SaveColorSettings)
                        {
                            cacheAPSettingsXML = cachePath + "ColorMappingTable.XML";
                            ColorMapping.SaveColorMappingTable(cacheAPSettingsXML);
                        }

                    }
                    //還原 Notepad Auto Wrap
                    ChangeNotePadAutoWrap(bNotepadAutoWrap);

                }

                try
                {
                    DateTime now = DateTime.Now;
                    string dateStr = now.ToString("yyyyMMdd");

                    string path = m_EnviObj.ProjectPath + dateStr + "\\";
                    DirectoryInfo dir = new DirectoryInfo(path);

                    // Files and subfolders are removed first, then the folder itself.
                    foreach (System.IO.FileInfo file in dir.GetFiles())
                    {
                        file.Delete();
                    }

                    foreach (System.IO.DirectoryInfo subDirectory in dir.GetDirectories())
                    {
                        subDirectory.Delete(true);
                    }

                    dir.Delete(true);
                }
                catch (Exception e_Clean)
                {
                }
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keeps the maximum size equal to the current work area, never below the minimum size. If
        /// the main window is maximized and its rendered size differs from the work area, the size
        /// is set to the work area and the window is hidden and shown to lay it out again. Example:
        /// a 1040 px work area with MinHeight 600 gives MaxHeight 1040, and a 500 px work area
        /// gives 600.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            double screenheight = SystemParameters.WorkArea.Height;
            double screenWidth = SystemParameters.WorkArea.Width; ;

            if (screenheight > this.MinHeight)
                this.MaxHeight = screenheight;
            else
                this.MaxHeight = this.MinHeight;

            if (screenWidth > this.MinWidth)
                this.MaxWidth = screenWidth;
            else
                this.MaxWidth = this.MinWidth;

            if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                Size winSize = this.RenderSize;
                if (winSize.Height != screenheight || winSize.Width != screenWidth)
                {
                    winSize.Height = screenheight;
                    winSize.Width = screenWidth;
                    this.RenderSize = winSize;
                    this.Hide();
                    this.Show();
                    this.UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Sets Notepad's fWrap value under HKEY_CURRENT_USER to 1 or 0 and returns whether the
        /// value read before the change was 1; an absent value reads as 1. If the Notepad key does
        /// not exist, nothing is written and true is returned. On any error the exception is logged
        /// and true is returned. Loaded calls it with false and keeps the result; Closing passes
        /// that result back.
        /// </summary>
        public bool ChangeNotePadAutoWrap(bool bAutoWrap)
        {
            try
            {
                Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Notepad");
                if (rk != null)
                {
                    UInt32 cacheValue = Convert.ToUInt32(rk.GetValue("fWrap", 1));
                    if (bAutoWrap)
                        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Notepad", "fWrap", "1", Microsoft.Win32.RegistryValueKind.DWord);
                    else
                        Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Notepad", "fWrap", "0", Microsoft.Win32.RegistryValueKind.DWord);

                    return (cacheValue == 1) ? true : false;
                }
            }
            catch (Exception e)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", e);
            }

            return true;
        }
        private void MainWindow_Closed(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Runs once the window is loaded. It sets tooltips and title, binds the select-all box,
        /// creates the shared worker with its progress handler, and builds every
        /// DoWork/RunWorkerCompleted pair. Last, it starts a restore of the previously imported
        /// files if APSettings still lists any.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowSizing.WindowInitialized(this);

            if (iUseTool == 0)
            {
                // Notepad wrapping is switched off for the session, and the earlier value is kept
                // for MainWindow_Closing.
                bNotepadAutoWrap = ChangeNotePadAutoWrap(false);

                //Set ToolTips
                GVCH_LogTime.ToolTip = Properties.Resources.ToolTipClickToSort_Text;
                GVCH_LogLevel.ToolTip = Properties.Resources.ToolTipClickToSort_Text;
                GVCH_LogMessage.ToolTip = Properties.Resources.ToolTipClickToSort_Text;
                GVCH_LogFileName.ToolTip = Properties.Resources.ToolTipClickToSort_Text;
                GVCH_LogModuleName.ToolTip = Properties.Resources.ToolTipClickToSort_Text;
                // The title shows the executing assembly's version.
                this.Title = "LogAnalysisTool v" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            }

            // Two-way binding with this window as source. Ticking the box calls the
            // bSelectAllItems setter at once (PropertyChanged trigger), and OnPropertyChanged
            // updates the box when code sets the property.
            Binding _bSelectAllItemsBinding = new Binding("bSelectAllItems");
            //如果綁定來源是當前的 class, 要設定成 Window 才能綁到 class 的 property
            _bSelectAllItemsBinding.Source = this;
            //必須屬性被絕對修改的時候才會觸發執行
            _bSelectAllItemsBinding.Mode = BindingMode.TwoWay;
            _bSelectAllItemsBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            CB_SelectAllFiles.SetBinding(CheckBox.IsCheckedProperty, _bSelectAllItemsBinding);




            bkWorker = new BackgroundWorker();
            bkWorker.WorkerReportsProgress = true;
            bkWorker.WorkerSupportsCancellation = true;
            // One progress handler for every run on bkWorker. The reported value is divided by 100
            // for the bar, so 7500 becomes 75 and the text "75 %". A null message clears the
            // detail label. It runs on the UI thread because every RunWorkerAsync call is made
            // from there.
            bkWorker.ProgressChanged += (object o, ProgressChangedEventArgs arg) =>
            {
                string msg = (string)arg.UserState;
                PB_Progress.Value = arg.ProgressPercentage / 100.0;
                TBX_Progress.Text = PB_Progress.Value.ToString() + " %";
                if (msg != null)
                    L_OpDetail.Content = msg;
                else
                    L_OpDetail.Content = "";
            };


            // Import. The argument is the array of chosen paths. Each file is copied into
            // ProjectPath\yyyyMMdd\ under its own name with the extension replaced by .log,
            // overwriting any copy, and is parsed from there. The date of its first entry is
            // recorded once. The result carries the new LogFile collection and the date strings.
            importWork = (object o, DoWorkEventArgs arg) =>
            {
                string[] files = (string[])arg.Argument;
                if (files == null) return;

                int fileCount = files.Length;

                //建立時間子目錄
                DateTime now = DateTime.Now;
                string dateStr = now.ToString("yyyyMMdd");

                //臨時目錄 用專案目錄
                string targetPath = m_EnviObj.ProjectPath + dateStr + "\\";
                //給輸出用的
                m_EnviObj.TargetPath = targetPath;
                // TargetPath now points at the copies: Export opens its folder dialog there, and
                // the double-click handler builds the path opened in the editor from it.
                if (!Directory.Exists(targetPath))
                    Directory.CreateDirectory(targetPath);

                ObservableCollection<LogFile> logFileList = new ObservableCollection<LogFile>();

                //To record how many dates these logs covered
                List<DateTime> dateTimeList = new List<DateTime>();

                for (int i = 0; i < fileCount; i++)
                {
                    // The loop stops early only if Cancel has been set on these event args.
                    if (arg.Cancel && arg.Cancel == true) break;

                    string srcFilePath = files[i];
                    System.IO.File.Copy(srcFilePath, targetPath + System.IO.Path.GetFileNameWithoutExtension(srcFilePath) + ".log", true);

                    LogFile logFileObj = new LogFile(targetPath + System.IO.Path.GetFileNameWithoutExtension(srcFilePath) + ".log");
                    logFileObj.Parse(APSettings.RemoveInvalidChars);

                    // A file with no parsed entries adds no date but is still listed. Example:
                    // first entries on days A, A and B give the date list [unspecified, A, B].
                    if (logFileObj.logList.Count > 0)
                    {
                        DateTime logDateTime = logFileObj.logList[0].logTime.Date;
                        if (dateTimeList.Contains(logDateTime) == false)
                        {
                            dateTimeList.Add(logDateTime);
                        }
                    }
                    logFileList.Add(logFileObj);
                    // Progress after file i is (i+1)*10000/count; file 3 of 4 gives 7500, shown as
                    // 75 %.
                    bkWorker.ReportProgress((((i + 1) * 10000) / fileCount), "正在匯入 Log 文件 ...");
                    Thread.Sleep(10);
                }

                //Sort the so far collected DateTime ascending
                dateTimeList.Sort(new ComparerDatTimeAsc());
                //Add [ unspecified ] tag
                List<string> datetimeString = new List<string>();
                // Row 0 is the unspecified text, so choosing it means no date filter. The dates
                // follow ascending in yyyy/MM/dd, the format the query parses back.
                datetimeString.Add(Properties.Resources.CMBX_DEFAULT_UNSPECIFIED_Text);
                foreach (DateTime csDateTime in dateTimeList)
                {
                    datetimeString.Add(csDateTime.ToString("yyyy/MM/dd"));
                }
                dateTimeList.Clear();

                //雖然在 WorkCompleted 會有 GC, 但是那樣也來不及, 所以這裡再 GC 一次
                GC.Collect(GC.MaxGeneration);
                Thread.Sleep(10);

                bkWorker.ReportProgress(10000 * 100, "正在匯入 Log 文件 ...");
                Thread.Sleep(10);
                // The collection and the date list travel back in one object array in this order,
                // and importWorkComplete reads them by index.
                arg.Result = new object[] { logFileList, datetimeString };
            };
            // Import completion. On error it logs and shows the error. Otherwise it stores the
            // files in APSettings.importedLogFileList, fills the date selector, resets the level
            // selector to its unspecified row, binds and selects all files, and shows client info.
            // In every case it then clears progress, re-enables the window and detaches the import
            // pair.
            importWorkComplete = (object o, RunWorkerCompletedEventArgs arg) =>
            {
                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "Import work complete");
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }

                if (arg.Error != null)
                {
                    CommonLog.ExceptionHandler.HandleException("MainWindow", arg.Error);
                    MessageBox.Show(arg.Error.Message);
                }
                else if (!arg.Cancelled)
                {
                    object[] returnValue = (object[])arg.Result;

                    ObservableCollection<LogFile> finalCol = (ObservableCollection<LogFile>)returnValue[0];

                    APSettings.importedLogFileList = new List<LogFile>(finalCol);

                    m_DateTimeStrList = (List<string>)returnValue[1];
                    CMBX_LogDateSelector.ItemsSource = m_DateTimeStrList;
                    CMBX_LogDateSelector.SelectedIndex = 0;
                    LBX_LogLevelSelector.SelectedIndex = 0;

                    LB_ImportedFiles.ItemsSource = finalCol;
                    LB_ImportedFiles.DisplayMemberPath = "FileNameWithoutExt";

                    // Selecting every file raises LB_ImportedFiles_SelectionChanged, which merges
                    // their entries into LV_Content. m_LV_ContentData was cleared when the import
                    // began, so this merge becomes the base set for plain queries.
                    this.LB_ImportedFiles.SelectAll();

                    tbClientInfo.Text = "";

                    foreach (LogFile _logFile in finalCol)
                    {
                        if (_logFile.hasClientInfo)
                        {
                            // Client info is joined into one line with carriage returns turned
                            // into ", ", and only the first file that has it is used.
                            string _cliStr = _logFile.ClientInfo.SWVersion + " " +
                                _logFile.ClientInfo.OSVersion + ", " +
                                _logFile.ClientInfo.CPUInfo + " " +
                                _logFile.ClientInfo.MemoryInfo;

                            _cliStr = _cliStr.Replace("\r", ", ");

                            tbClientInfo.Text = _cliStr;
                            break;
                        }
                    }

                    // Row 1 of the root grid holds the client info line: 0 px when there is none,
                    // otherwise 20 px.
                    if (tbClientInfo.Text.Length == 0)
                        SuperGridRoot.RowDefinitions[1].Height = new GridLength(0);
                    else
                        SuperGridRoot.RowDefinitions[1].Height = new GridLength(20);

                }
                PB_Progress.Value = 0;
                TBX_Progress.Text = "";
                L_OpDetail.Content = "";
                this.IsEnabled = true;

                bkWorker.DoWork -= importWork;
                bkWorker.RunWorkerCompleted -= importWorkComplete;
            };

            // Export. The argument is [output folder, selected LogFile items, rows shown in
            // LV_Content]. With ExportToOneFile, the shown rows, already filtered and sorted, go
            // to one file named all_ plus a yyyyMMddHHmmss stamp, with .txt or .txt.gz. Otherwise
            // each selected file's full entry list is written uncompressed to
            // MultiExport\<name>.txt. With ExportContentCompressed, the whole MultiExport folder
            // is then packed into Exported_<stamp>.gz. A failed write sets Cancel and ends the
            // run.
            exportWork = (object o, DoWorkEventArgs arg) =>
            {
                object[] data = arg.Argument as System.Object[];
                string outputPath = data[0] as string;
                IList items = data[1] as IList;
                IList composedLogsWaitToExport = data[2] as IList;


                string outputExportFileName = null;

                DateTime now = DateTime.Now;
                string strExportExt = ".txt";
                string strExportCompressedExt = strExportExt + ".gz";
                if (APSettings.ExportToOneFile)
                {
                    outputExportFileName = outputPath + "\\" + "all_" + now.ToString("yyyyMMddHHmmss") + (APSettings.ExportContentCompressed ? strExportCompressedExt : strExportExt);
                }
                else
                {
                    if (APSettings.ExportContentCompressed)
                        strExportCompressedExt = ".gz";

                    outputExportFileName = null;
                }


                int iGUIUpdateRate = 0;
                int exportCnt = 0;
                if (outputExportFileName == null)
                {
                    outputPath += "\\MultiExport";
                    if (!Directory.Exists(outputPath))
                        Directory.CreateDirectory(outputPath);

                    // Per-file progress after the k-th of n files is k*10000/n.
                    exportCnt = items.Count;
                    foreach (var item in items)
                    {
                        LogFile cacheLogFile = item as LogFile;

                        outputExportFileName = outputPath + "\\" + cacheLogFile.FileNameWithoutExt + strExportExt;

                        //存下來的內容 包含詳細在記憶體的所有時間資訊
                        bool bRet = ExportLogRecord(outputExportFileName, cacheLogFile.logList, false, null);

                        // Each per-file write passes no compression and no callback, so in this
                        // mode compression happens once, on the folder, after all files are
                        // written.
                        if (!bRet)
                        {
                            arg.Cancel = true;
                            arg.Result = null;
                            return;
                        }

                        iGUIUpdateRate++;
                        bkWorker.ReportProgress((iGUIUpdateRate * 10000 / exportCnt), "正在匯出 Log ...");
                        Thread.Sleep(10);
                    }

                    if (APSettings.ExportContentCompressed)
                    {
                        // The archive path climbs out of MultiExport with \..\, so the archive
                        // lands in the folder the user chose.
                        outputExportFileName = outputPath + "\\..\\" +
                            "Exported_" +
                            System.DateTime.Now.ToString("yyyyMMddHHmmss") +
                            strExportCompressedExt;
                        PPGZip.CompressDirectory(outputPath, outputExportFileName, null);
                    }
                }
                else
                {
                    // The callback receives a 0..1 fraction, scaled here to the same hundredths of
                    // a percent as the other reports. A failed write stops the export as in
                    // per-file mode.
                    bool bRet = ExportLogRecord(outputExportFileName, composedLogsWaitToExport,
                        APSettings.ExportContentCompressed, (double value, object obj) =>
                        {
                            bkWorker.ReportProgress((int)(value * 10000), "正在匯出 Log ...");
                            Thread.Sleep(10);
                        });
                    if (!bRet)
                    {
                        arg.Cancel = true;
                        arg.Result = null;
                        return;
                    }
                }

                Thread.Sleep(10);
                bkWorker.ReportProgress(10000 * 100, "正在匯出 Log ...");
                Thread.Sleep(10);
            };

            // Export completion: clears progress, disposes the wait cursor, re-enables the window
            // and detaches the export pair. The files are already on disk, so nothing is shown.
            exportWorkComplete = (object o, RunWorkerCompletedEventArgs arg) =>
            {

                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "Export work complete");
                PB_Progress.Value = 0;
                TBX_Progress.Text = "";
                L_OpDetail.Content = "";
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }
                this.IsEnabled = true;
                bkWorker.DoWork -= exportWork;
                bkWorker.RunWorkerCompleted -= exportWorkComplete;
            };

            // Search. The argument is [level list, date or null, keyword, source list], in the
            // order Btn_QueryByFilters_Click builds it. With no level filter (null, empty or
            // containing LL_UNSPECIFIED), no date and a blank keyword, the whole source is taken.
            // Otherwise an entry is kept only when its level is in the list, its time lies in
            // [date, next day), and the keyword occurs, ignoring case, in its content, file name
            // or module name.
            searchWork = (object o, DoWorkEventArgs arg) =>
            {
                object[] args = arg.Argument as object[];
                List<LOG_LEVEL> arg_LogLevel = (List<LOG_LEVEL>)args[0];
                DateTime? arg_DateTime = (DateTime?)args[1];
                DateTime? arg_DateTimeNextDay = null;
                if (arg_DateTime != null)
                    arg_DateTimeNextDay = arg_DateTime.Value.AddDays(1);
                string arg_KeyWord = (string)args[2];
                IList arg_From = (IList)args[3];

                int inputCount = arg_From.Count;
                List<ComposedLog> resultList = new List<ComposedLog>();

                // x100 is one percent of the input. Progress is reported for every entry below
                // 10000 entries and every x100 entries above that; the short-circuit keeps i %
                // x100 from running when x100 could be 0. Example: 250000 entries give x100 =
                // 2500, so about 100 reports.
                int x100 = inputCount / 100;

                bool bLogLevelParamUnspecified = ((arg_LogLevel == null || arg_LogLevel.Count == 0) || (arg_LogLevel.Contains(LOG_LEVEL.LL_UNSPECIFIED)));
                bool bDateParamUnspecified = (arg_DateTime == null);
                bool bKeyWordUnspecified = (string.IsNullOrEmpty(arg_KeyWord) || string.IsNullOrWhiteSpace(arg_KeyWord));

                if (bLogLevelParamUnspecified && bDateParamUnspecified && bKeyWordUnspecified)
                {
                    //三個查詢條件都不明確, 直接全部導入!

                    List<ComposedLog> original_Items = arg_From as List<ComposedLog>;
                    resultList.AddRange(original_Items);
                }
                else
                {
                    for (int i = 0; i < inputCount; i++)
                    {
                        ComposedLog log = arg_From[i] as ComposedLog;
                        bool bLogLevelParam = ((arg_LogLevel != null && arg_LogLevel.Count > 0) && (arg_LogLevel.Contains(LOG_LEVEL.LL_UNSPECIFIED) == false));
                        bool logLevelCheck = (bLogLevelParam == false) || (arg_LogLevel.Contains(log.logLevel));

                        bool bDateTimeParam = (arg_DateTime != null);
                        // Example: a date D keeps times from D 00:00 up to, but not including,
                        // 00:00 of the following day.
                        bool dateTimeCheck = (bDateTimeParam == false) || (log.logTime >= arg_DateTime && log.logTime < arg_DateTimeNextDay);

                        bool bKeyWord = (string.IsNullOrEmpty(arg_KeyWord) == false && string.IsNullOrWhiteSpace(arg_KeyWord) == false);
                        bool keyWordCheck = (bKeyWord == false) ||
                            (((log.logContent != null && log.logContent.IndexOf(arg_KeyWord, StringComparison.OrdinalIgnoreCase) >= 0) ||
                            (log.LogFileName != null && log.LogFileName.IndexOf(arg_KeyWord, StringComparison.OrdinalIgnoreCase) >= 0))
                            || (log.moduleName != null && log.moduleName.IndexOf(arg_KeyWord, StringComparison.OrdinalIgnoreCase) >= 0));

                        if (logLevelCheck && dateTimeCheck && keyWordCheck)
                        {
                            resultList.Add(log);
                        }
                        if ((inputCount < 10000) || (i % x100 == 0))
                        {
                            bkWorker.ReportProgress(((i + 1) * 10000 / inputCount), "正在搜尋 Log ...");
                            Thread.Sleep(1);
                        }
                    }
                }
                Thread.Sleep(10);
                bkWorker.ReportProgress(10000 * 100, "正在搜尋 Log ...");
                Thread.Sleep(10);
                // The result is always a list, empty when nothing matched; searchWorkComplete
                // shows a message in that case.
                arg.Result = resultList;

            };
            // Search completion: replaces LV_Content's source with the result and reapplies the
            // user's sort column and direction, or sorts by time ascending when none is set. It
            // tells the user when nothing was found, then clears progress and detaches the search
            // pair.
            searchWorkComplete = (object o, RunWorkerCompletedEventArgs arg) =>
            {

                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "Search work complete");
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }

                if (arg.Error != null)
                {
                    CommonLog.ExceptionHandler.HandleException("MainWindow", arg.Error);
                    MessageBox.Show(arg.Error.Message);
                }
                else if (!arg.Cancelled)
                {
                    if (arg.Result != null)
                    {
                        LV_Content.ItemsSource = null;
                        List<ComposedLog> sourcec = (List<ComposedLog>)arg.Result;
                        LV_Content.ItemsSource = sourcec;

                        // GetBindingPathFromColumn maps the header's text to a property name; if
                        // the text matches none, the new rows stay unsorted.
                        if (_sortColumn != null)
                        {
                            string bindingPath = GetBindingPathFromColumn(_sortColumn);
                            if (bindingPath != null)
                            {
                                Sort(bindingPath, _sortDirection);
                            }
                        }
                        else
                        {
                            this.Sort("logTime", ListSortDirection.Ascending);
                        }

                        if (sourcec.Count == 0)
                        {
                            MessageBox.Show("沒有找到可供檢閱的 Log 紀錄");
                        }
                    }

                }
                PB_Progress.Value = 0;
                TBX_Progress.Text = "";
                L_OpDetail.Content = "";
                this.IsEnabled = true;
                bkWorker.DoWork -= searchWork;
                bkWorker.RunWorkerCompleted -= searchWorkComplete;
            };

            // Restore. The argument is the LogFile list kept in APSettings, and TargetPath is
            // taken from the folder of its first file. With no files, or when that folder no
            // longer exists, the run ends with no result and the completion leaves the lists
            // empty. Otherwise each file is parsed again in place, and the same date list as for
            // an import is built.
            loadImportedFilesWork = (object o, DoWorkEventArgs arg) =>
            {
                List<LogFile> args = (List<LogFile>)arg.Argument;

                //這邊才是真實的要工作
                m_EnviObj.TargetPath = null;
                if (args != null && args.Count > 0)
                {
                    m_EnviObj.TargetPath = System.IO.Path.GetDirectoryName(args[0].FullFileName) + "\\";
                }

                if (m_EnviObj.TargetPath == null || !Directory.Exists(m_EnviObj.TargetPath))
                {
                    return;
                }

                //To record how many dates these logs covered
                List<DateTime> dateTimeList = new List<DateTime>();

                int restoredFileCount = args.Count;
                for (int i = 0; i < restoredFileCount; i++)
                {
                    if (arg.Cancel && arg.Cancel == true) break;

                    args[i].Parse(APSettings.RemoveInvalidChars);

                    if (args[i].logList.Count > 0)
                    {
                        DateTime thisDateTime = args[i].logList[0].logTime.Date;
                        if (dateTimeList.Contains(thisDateTime) == false)
                        {
                            dateTimeList.Add(thisDateTime);
                        }
                    }

                    bkWorker.ReportProgress(((i + 1) * 10000 / restoredFileCount), "正在回復前次匯入的 Log 文件 ...");
                    Thread.Sleep(10);
                }

                //Sort the so far collected DateTime ascending
                dateTimeList.Sort(new ComparerDatTimeAsc());
                //Add [ unspecified ] tag
                List<string> datetimeString = new List<string>();
                datetimeString.Add(Properties.Resources.CMBX_DEFAULT_UNSPECIFIED_Text);
                foreach (DateTime csDateTime in dateTimeList)
                {
                    datetimeString.Add(csDateTime.ToString("yyyy/MM/dd"));
                }
                dateTimeList.Clear();
                dateTimeList = null;

                //雖然在 WorkCompleted 會有 GC, 但是那樣也來不及, 所以這裡再 GC 一次
                GC.Collect(GC.MaxGeneration);
                Thread.Sleep(10);

                bkWorker.ReportProgress(10000 * 100, "正在回復前次匯入的 Log 文件 ...");
                Thread.Sleep(10);
                // The existing LogFile objects are reused, wrapped in a new ObservableCollection
                // for the file list.
                arg.Result = new object[] { new ObservableCollection<LogFile>(args), datetimeString };
            };
            // Restore completion: binds the files and selects them all, which starts the merge.
            // With SaveSearchOptions the saved levels, date and keyword are put back. The level
            // selector's handler is detached meanwhile, because it rebuilds m_SearchLogLevel from
            // the selection and would change the list being looped over. A saved date missing from
            // the new date list falls back to the unspecified row.
            loadImportedFilesComplete = (object o, RunWorkerCompletedEventArgs arg) =>
            {
                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "Load Imported work complete");
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }

                if (!arg.Cancelled && arg.Result != null)
                {
                    object[] returnValue = (object[])arg.Result;

                    ObservableCollection<LogFile> finalCol = (ObservableCollection<LogFile>)returnValue[0];

                    m_DateTimeStrList = (List<string>)returnValue[1];
                    CMBX_LogDateSelector.ItemsSource = m_DateTimeStrList;

                    LB_ImportedFiles.ItemsSource = finalCol;
                    LB_ImportedFiles.DisplayMemberPath = "FileNameWithoutExt";

                    this.LB_ImportedFiles.SelectAll();

                    if (APSettings.SaveSearchOptions)
                    {

                        LBX_LogLevelSelector.SelectionChanged -= CMBX_LogLevelSelector_SelectionChanged;
                        LBX_LogLevelSelector.SelectedItems.Clear();
                        foreach (var ll in APSettings.m_SearchLogLevel)
                        {
                            if (ll == LOG_LEVEL.LL_UNSPECIFIED)
                            {
                                LBX_LogLevelSelector.SelectedItems.Add(Properties.Resources.CMBX_DEFAULT_UNSPECIFIED_Text);
                            }
                            else
                            {
                                LBX_LogLevelSelector.SelectedItems.Add(ll.ToString());
                            }
                        }
                        LBX_LogLevelSelector.SelectionChanged += CMBX_LogLevelSelector_SelectionChanged;

                        if (!string.IsNullOrEmpty(APSettings.m_SearchDateTime) &&
                            m_DateTimeStrList.IndexOf(APSettings.m_SearchDateTime) >= 0)
                        {
                            CMBX_LogDateSelector.SelectedIndex = m_DateTimeStrList.IndexOf(APSettings.m_SearchDateTime);
                        }
                        else
                        {
                            CMBX_LogDateSelector.SelectedIndex = 0;
                        }

                        TBX_LogKeyWordSelector.Text = APSettings.m_SearchKeyWord;
                    }
                    else
                    {
                        CMBX_LogDateSelector.SelectedIndex = 0;
                        LBX_LogLevelSelector.SelectedIndex = 0;
                    }
                }
                PB_Progress.Value = 0;
                TBX_Progress.Text = "";
                L_OpDetail.Content = "";
                this.IsEnabled = true;

                bkWorker.DoWork -= loadImportedFilesWork;
                bkWorker.RunWorkerCompleted -= loadImportedFilesComplete;
            };

            // Source search for a double-clicked row. The argument is [project folder, words of
            // the log message]. Step 1 collects FoundEntry items from every .cs file under the
            // folder for the first word with a double quote in front. Step 2 narrows those items
            // with the remaining words.
            searchSrcForIDEWork = (object o, DoWorkEventArgs arg) =>
            {
                object[] args = (object[])arg.Argument;
                string projectPath = args[0] as string;
                string[] criteria = args[1] as string[];

                var files = Directory.EnumerateFiles(projectPath, "*.cs", SearchOption.AllDirectories);

                List<string> srcFileList = new List<string>(files);
                int srcFilesCount = srcFileList.Count;
                List<FoundEntry> logList = new List<FoundEntry>();

                if (srcFileList.Count > 0)
                    bkWorker.ReportProgress(0, "正在搜尋 源代碼 ... " + Path.GetFileName(srcFileList[0]));

                //檔名搜尋時不考慮 Double quotes 的影響
                string key = "\"" + criteria[0];

                // Progress after source file i is (i+1)*10000/count, and the message names the
                // file that comes next.
                for (int i = 0; i < srcFilesCount; i++)
                {
                    List<FoundEntry> subList = FoundEntry.FindEntries(srcFileList[i], key);
                    if (subList != null)
                    {
                        CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "subList.Count " + subList.Count.ToString());
                        logList.AddRange(subList);
                        CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "completed = " + ((i + 1) * 100.0 / srcFilesCount).ToString());
                    }
                    if (i + 1 < srcFilesCount)
                        bkWorker.ReportProgress(((i + 1) * 10000 / srcFilesCount), "正在搜尋 源代碼 ... " + Path.GetFileName(srcFileList[i + 1]));
                    else
                        bkWorker.ReportProgress(((i + 1) * 10000 / srcFilesCount), "正在搜尋 源代碼 ... 完成!");
                    Thread.Sleep(10);
                }
                #region Step 2

                // Ticks are 100 ns, so the elapsed ticks divided by 10000 give the milliseconds
                // written to the log.
                long start = DateTime.Now.Ticks;
                int totalMeet = logList.Count;
                int total_SearchWords = criteria.Length;

                // Words are tried in order from index 1, each as a whole token of some entry's
                // content, split on spaces, CRLF, tabs and double quotes with case ignored. The
                // scan stops at the first word that occurs nowhere, and j holds its index.
                int j = 1;
                for (; j < total_SearchWords; j++)
                {
                    bool bThere = false;
                    key = criteria[j];
                    foreach (var item in logList)
                    {
                        var texts = item.content.Split(new string[] { " ", "\r\n", "\t", "\"" }, StringSplitOptions.RemoveEmptyEntries);
                        bThere = Array.Exists(texts, (E) => key.Equals(E, StringComparison.OrdinalIgnoreCase));
                        if (bThere) break;
                    }
                    if (!bThere) break;
                }

                //j = total_SearchWords - 1, 應該就是最有利的過濾條件
                //j = 1, 就是最差的, 全部都要搜
                j--;
                // After the decrement, j is the last index of the unbroken run of words that each
                // occur somewhere. Example: with words [A, B, C, D] where B and C occur but D does
                // not, the scan stops at 3 and j becomes 2, so an entry survives only if it
                // contains both B and C. With a single word, or when B occurs nowhere, j is 0 and
                // every entry is kept.
                if (j >= 1)
                {
                    // k advances only when the entry is kept, because removing an entry shifts the
                    // next one into index k.
                    for (int k = 0; k < logList.Count;)
                    {
                        FoundEntry entry = logList[k];

                        var texts = entry.content.Split(new string[] { " ", "\r\n", "\t", "\"" }, StringSplitOptions.RemoveEmptyEntries);

                        bool thisLogEntryMeetCriteria = true;
                        for (int m = 1; m <= j; m++)
                        {
                            key = criteria[m];
                            thisLogEntryMeetCriteria = thisLogEntryMeetCriteria && Array.Exists(texts, (E) => key.Equals(E, StringComparison.OrdinalIgnoreCase));
                        }
                        if (thisLogEntryMeetCriteria)
                            k++;
                        else
                        {
                            logList.Remove(entry);
                        }
                    }
                }
                long elapseFull = DateTime.Now.Ticks;
                long elapse1 = elapseFull - start;
                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_NORMAL_LOG, "二次搜尋, 總共資料量 " + totalMeet.ToString() + ", 耗時 = " + (elapse1 / 10000.0).ToString() + " ms");

                #endregion
                Thread.Sleep(10);
                bkWorker.ReportProgress(10000 * 100, "正在搜尋 源代碼 ... 完成!");
                Thread.Sleep(10);
                // The surviving entries go to searchSrcForIDEWorkComplete, which lists them in
                // LV_SrcSearchContent or reports that nothing was found.
                arg.Result = logList;
            };
            // Also re-enables LV_Content, which the double-click handler disabled before starting
            // this search.
            searchSrcForIDEWorkComplete = (object o, RunWorkerCompletedEventArgs arg) =>
            {
                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "Search Source Files for IDE work complete");
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }

                if (!arg.Cancelled)
                {
                    if (arg.Result != null)
                    {
                        List<FoundEntry> logList = (List<FoundEntry>)arg.Result;


                        if (logList.Count == 0)
                        {
                            MessageBox.Show("找不到");
                        }
                        else

                        {
                            LV_SrcSearchContent.ItemsSource = logList;
                        }
                    }
                }
                PB_Progress.Value = 0;
                TBX_Progress.Text = "";
                L_OpDetail.Content = "";
                this.IsEnabled = true;
                bkWorker.DoWork -= searchSrcForIDEWork;
                bkWorker.RunWorkerCompleted -= searchSrcForIDEWorkComplete;

                LV_Content.IsEnabled = true;
            };

            // If the settings still list files from the last session, the same reset as for an
            // import is done and the restore worker is started on that list.
            if (iUseTool == 0)
            {
                //在上次的 Log 還在的情況下, 先回復上次的匯入
                if (APSettings.importedLogFileList != null && APSettings.importedLogFileList.Count > 0)
                {
                    if (m_DateTimeStrList != null)
                        m_DateTimeStrList.Clear();
                    m_DateTimeStrList = null;
                    CMBX_LogDateSelector.ItemsSource = null;
                    LB_ImportedFiles.ItemsSource = null;
                    bSelectAllItems = false;

                    bkWorker.DoWork += loadImportedFilesWork;
                    bkWorker.RunWorkerCompleted += loadImportedFilesComplete;
                    if (m_WaitCursor != null)
                    {
                        m_WaitCursor.Dispose();
                        m_WaitCursor = null;
                    }
                    this.IsEnabled = false;
                    m_WaitCursor = new WaitCursor();
                    m_LV_ContentData = null;
                    bkWorker.RunWorkerAsync(APSettings.importedLogFileList);
                }
            }
        }


        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Opens the settings dialog seeded with the current flags and editor path. On OK the
        /// values are copied back, the editor path is trimmed, and the default view over
        /// LV_Content's rows is refreshed; with no rows there is no view and nothing is refreshed.
        /// </summary>
        private void Btn_SpecifyColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ColorSettingDialog dlg = new ColorSettingDialog();
                dlg.Owner = this;
                dlg.SaveColorSettings = APSettings.SaveColorSettings;
                dlg.SaveImportedFiles = APSettings.SaveImportedFiles;
                dlg.SaveSearchOptions = APSettings.SaveSearchOptions;
                dlg.SaveSearchProjectPath = APSettings.SaveSearchProjectPath;
                dlg.CustomEditorPath = APSettings.CustomEditorPath;
                dlg.RemoveInvalidChars = APSettings.RemoveInvalidChars;
                var ret = dlg.ShowDialog();
                if (ret != null && ret.Value)
                {
                    APSettings.SaveColorSettings = dlg.SaveColorSettings;
                    APSettings.SaveImportedFiles = dlg.SaveImportedFiles;
                    APSettings.SaveSearchOptions = dlg.SaveSearchOptions;
                    APSettings.SaveSearchProjectPath = dlg.SaveSearchProjectPath;
                    APSettings.CustomEditorPath = dlg.CustomEditorPath == null ? dlg.CustomEditorPath : dlg.CustomEditorPath.Trim();
                    APSettings.RemoveInvalidChars = dlg.RemoveInvalidChars;

                    ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(LV_Content.ItemsSource);

                    if (view != null)
                        view.Refresh();
                }
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns a fixed subfolder of the local application-data folder, creating it if needed;
        /// it serves as the import dialog's starting folder.
        /// </summary>
        public static string GetDefaultLogPath()
        {
            var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\sollano\\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Lets the user pick one or more .log files and remembers their folder, with a trailing
        /// backslash, for Refresh. It then clears the date list, file list, base set and source
        /// results and starts the import worker with the chosen paths. The window stays disabled
        /// until importWorkComplete.
        /// </summary>
        private void Btn_Import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();

                string cachePath = GetDefaultLogPath();
                dialog.InitialDirectory = cachePath;
                dialog.Filter = "Log Files|*.log";
                dialog.CheckFileExists = true;
                dialog.CheckPathExists = true;
                dialog.Multiselect = true;
                dialog.SupportMultiDottedExtensions = true;
                dialog.ValidateNames = true;
                dialog.Title = Properties.Resources.Btn_Import_ToolTip;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string[] fileNames = dialog.FileNames;

                    //記住此次路徑
                    APSettings.OriginalImportPath = System.IO.Path.GetDirectoryName(fileNames[0]);
                    if (APSettings.OriginalImportPath[APSettings.OriginalImportPath.Length - 1] != '\\')
                    {
                        APSettings.OriginalImportPath += "\\";
                    }

                    if (m_DateTimeStrList != null)
                        m_DateTimeStrList.Clear();
                    m_DateTimeStrList = null;
                    CMBX_LogDateSelector.ItemsSource = null;
                    LB_ImportedFiles.ItemsSource = null;
                    // bSelectAllItems is reset after the file list is unbound, so the setter finds
                    // no items to clear.
                    bSelectAllItems = false;
                    bkWorker.DoWork += importWork;
                    bkWorker.RunWorkerCompleted += importWorkComplete;
                    if (m_WaitCursor != null)
                    {
                        m_WaitCursor.Dispose();
                        m_WaitCursor = null;
                    }
                    this.IsEnabled = false;
                    m_WaitCursor = new WaitCursor();
                    m_LV_ContentData = null;

                    //屏蔽原始碼
                    LV_SrcSearchContent.ItemsSource = null;
                    bkWorker.RunWorkerAsync(fileNames);
                }
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        private void Btn_ExitApplication_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Merges the entries of all selected files on a worker of its own (the local bkWorker
        /// hides the field) and shows them sorted by time. About 100 ms later it runs the current
        /// filters over them by calling Btn_QueryByFilters_Click with bSecondFilter set. The file
        /// list is disabled for the whole chain; it is re-enabled when the chain ends, after an
        /// empty result, or on an exception. The root grid ignores hits while the merge runs.
        /// </summary>
        private void LB_ImportedFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LB_ImportedFiles.IsEnabled = false;
            try
            {
                if (selectionIssued == SELECTION_ISSUED.BINDING_ISSUED || selectionIssued == SELECTION_ISSUED.CLEAR_ISSUED)
                {

                    if (LB_ImportedFiles.ItemsSource != null)
                    {
                        BackgroundWorker bkWorker = new BackgroundWorker();
                        bkWorker.WorkerReportsProgress = true;
                        bkWorker.WorkerSupportsCancellation = true;

                        bkWorker.ProgressChanged += (object o, ProgressChangedEventArgs arg) =>
                        {
                            string msg = (string)arg.UserState;
                            PB_Progress.Value = arg.ProgressPercentage / 100.0;
                            TBX_Progress.Text = PB_Progress.Value.ToString() + " %";
                            if (msg != null)
                                L_OpDetail.Content = msg;
                            else
                                L_OpDetail.Content = "";
                        };
                        // The worker waits 100 ms, then appends each selected LogFile's entries in
                        // selection order; an empty or null selection gives a null result.
                        DoWorkEventHandler bkWorker_DoWork = (object o, DoWorkEventArgs arg) =>
                        {
                            Thread.Sleep(100);
                            //使用者中斷?
                            if (arg.Cancel) return;

                            object[] param = (object[])arg.Argument;
                            IList selectedItems = param[0] as IList;

                            if (selectedItems != null && selectedItems.Count > 0)
                            {
                                List<ComposedLog> combinedItems = new List<ComposedLog>();

                                int selectedCnt = selectedItems.Count;
                                int count = 0;
                                foreach (var item in selectedItems)
                                {
                                    //使用者中斷?
                                    if (arg.Cancel) return;

                                    LogFile selectedFile = item as LogFile;
                                    if (selectedFile != null)
                                    {
                                        combinedItems.AddRange(selectedFile.logList);
                                    }
                                    count++;
                                    // Progress per file is count*10000/selected; 2 of 5 gives
                                    // 4000, shown as 40 %.
                                    bkWorker.ReportProgress((int)(count * 10000.0 / selectedCnt), "正在處理選取的 Log ...");
                                    Thread.Sleep(10);
                                }
                                arg.Result = combinedItems;
                            }
                            else
                                arg.Result = null;
                            Thread.Sleep(10);
                            bkWorker.ReportProgress(10000 * 100, "正在處理選取的 Log ...");
                            Thread.Sleep(10);
                        };


                        if (bkWorker.IsBusy == false)
                        {
                            bkWorker.DoWork += bkWorker_DoWork;
                            RunWorkerCompletedEventHandler bkWorker_runWorkCompleted = null;
                            // Declared before it is assigned so the lambda can detach itself from
                            // the worker.
                            bkWorker_runWorkCompleted = (object o, RunWorkerCompletedEventArgs arg) =>
                            {
                                bool earlyReturn = false;
                                if (!arg.Cancelled)
                                {
                                    // Only the first merge after m_LV_ContentData was cleared is
                                    // kept as the base set; later merges only change what
                                    // LV_Content shows.
                                    if (m_LV_ContentData == null)
                                    {
                                        //第一次的初次設定時才會設定到
                                        m_LV_ContentData = (List<ComposedLog>)arg.Result;
                                    }

                                    LV_Content.ItemsSource = (List<ComposedLog>)arg.Result;

                                    // A new merge drops the user's sort column and shows the rows
                                    // by time ascending.
                                    _sortColumn = null;
                                    _sortDirection = ListSortDirection.Ascending;
                                    this.Sort("logTime", ListSortDirection.Ascending);

                                    if (LV_Content.Items == null || LV_Content.Items.Count == 0)
                                    {
                                        MessageBox.Show("沒有找到可供檢閱的 Log 紀錄");
                                        earlyReturn = true;
                                    }
                                }

                                // When the selection change came from the bSelectAllItems setter,
                                // the check box is already right and is left alone. Otherwise it
                                // is set, through the setter, to whether every file is now
                                // selected.
                                if (selectionIssued != SELECTION_ISSUED.BINDING_ISSUED)
                                {
                                    //如果並非是因為 bSelectAll = true 的餵入之後產生的 SelectionChanged Event
                                    //就要進行後續動作
                                    if (LB_ImportedFiles.SelectedItems.Count == LB_ImportedFiles.Items.Count)
                                    {
                                        //把 Binding 的 variable 值設為全選 true
                                        bSelectAllItems = true;
                                    }
                                    else
                                        bSelectAllItems = false;
                                }

                                PB_Progress.Value = 0;
                                TBX_Progress.Text = "";
                                L_OpDetail.Content = "";
                                // Back to idle for the next selection change, whatever the setter
                                // did above.
                                selectionIssued = SELECTION_ISSUED.CLEAR_ISSUED;

                                if (m_WaitCursor != null)
                                {
                                    m_WaitCursor.Dispose();
                                    m_WaitCursor = null;
                                }

                                bkWorker.DoWork -= bkWorker_DoWork;
                                bkWorker.RunWorkerCompleted -= bkWorker_runWorkCompleted;

                                //解除 View 無法點選的動作
                                WPFRootGrid.IsHitTestVisible = true;

                                // The filter pass is queued from a task after 100 ms and runs on
                                // the dispatcher, so it starts after this handler has returned.
                                // bSecondFilter makes the query read LV_Content's rows instead of
                                // the base set. Resetting the flag right after the call is enough,
                                // because the query reads its source list before its worker
                                // starts.
                                if (earlyReturn == false)
                                {

                                    //執行二次過濾動作
                                    Task task = new Task(() =>
                                    {
                                        Thread.Sleep(100);

                                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            bSecondFilter = true;
                                            this.Btn_QueryByFilters_Click(null, null);
                                            bSecondFilter = false;
                                            LB_ImportedFiles.IsEnabled = true;
                                        }));
                                    });
                                    task.Start();
                                }
                                else
                                {
                                    LB_ImportedFiles.IsEnabled = true;
                                }
                            };

                            bkWorker.RunWorkerCompleted += bkWorker_runWorkCompleted;

                            // The list view is emptied and the root grid made unclickable before
                            // the merge starts; the completion restores hit testing.
                            LV_Content.ItemsSource = null;
                            WPFRootGrid.IsHitTestVisible = false;

                            if (m_WaitCursor != null)
                            {
                                m_WaitCursor.Dispose();
                                m_WaitCursor = null;
                            }
                            m_WaitCursor = new WaitCursor();

                            if (bkWorker.IsBusy == false)
                            {
                                bkWorker.RunWorkerAsync(new object[] { LB_ImportedFiles.SelectedItems });
                            }
                            else
                            {
                                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SERIOUS_ERROR, "ListBox Item SelectionChanged, bkWorker is busy");
                            }
                        }
                        else
                        {
                            CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SERIOUS_ERROR, "2 ListBox Item SelectionChanged, bkWorker is busy");
                        }
                    }
                    else
                    {
                        LV_Content.ItemsSource = null;
                        selectionIssued = SELECTION_ISSUED.CLEAR_ISSUED;
                    }
                }
            }
            catch (Exception exception)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", exception);
                LB_ImportedFiles.IsEnabled = true;
            }
        }

        /// <summary>
        /// Maps a header's displayed text, compared with the localized resource strings, to the
        /// ComposedLog property that column shows; any other header gives null.
        /// </summary>
        private string GetBindingPathFromColumn(GridViewColumnHeader column)
        {
            String bindingPath = null;
            if (column.Content.Equals(Properties.Resources.GVCH_LogTime_Text))
                bindingPath = "logTime";
            else if (column.Content.Equals(Properties.Resources.GVCH_LogLevel_Text))
                bindingPath = "logLevel";
            else if (column.Content.Equals(Properties.Resources.GVCH_LogMessage_Text))
                bindingPath = "logContent";
            else if (column.Content.Equals(Properties.Resources.GVCH_LogFileName_Text))
                bindingPath = "LogFileName";
            else if (column.Content.Equals(Properties.Resources.GVCH_LogModuleName_Text))
                bindingPath = "moduleName";
            return bindingPath;
        }

        /// <summary>
        /// Header click. Clicking the sorted header again flips the direction; clicking another
        /// header clears the old one's template and sorts the new one ascending. The arrow template
        /// comes from the window resources. The property path comes from the column's
        /// DisplayMemberBinding, or from the header text when there is none.
        /// </summary>
        private void LV_Content_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var column = e.OriginalSource as GridViewColumnHeader;
                if (column == null)
                {
                    return;
                }

                //Reset and create new sorting adorner
                if (_sortColumn == column)
                    _sortDirection = (_sortDirection == ListSortDirection.Ascending ?
                    ListSortDirection.Descending : ListSortDirection.Ascending);
                else
                {
                    if (_sortColumn != null)
                    {
                        _sortColumn.Column.HeaderTemplate = null;
                    }
                    _sortColumn = column;
                    _sortDirection = ListSortDirection.Ascending;
                }

                if (_sortDirection == ListSortDirection.Ascending)
                {
                    column.Column.HeaderTemplate = Resources["ArrowUp"] as DataTemplate;
                }
                else
                {
                    column.Column.HeaderTemplate = Resources["ArrowDown"] as DataTemplate;
                }

                string header = String.Empty;
                Binding binding = _sortColumn.Column.DisplayMemberBinding as Binding;
                if (binding != null)
                {
                    header = binding.Path.Path;
                }
                else
                {
                    header = GetBindingPathFromColumn(_sortColumn);
                }

                if (header != null)
                    Sort(header, _sortDirection);
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Looks through the first five GridView columns, so the view must have at least five. It
        /// removes the old sorting adorner from whichever header carries it and picks the first
        /// header whose mapped property equals header, ignoring case. If none matches, it returns
        /// false and leaves the view as it was. Otherwise the sort state and adorner move to that
        /// header, and a ComposedLog.SortComparer becomes the view's CustomSort.
        /// </summary>
        public bool Sort(string header, ListSortDirection sortDirection)
        {
            GridViewColumnHeader columnHeaderClicked = null;
            int i = 0;

            for (i = 0; i < 5; i++)
            {
                GridViewColumnHeader columnHeader = (GridViewColumnHeader)((GridView)LV_Content.View).Columns[i].Header;
                // Remove arrow from previously sorted header 
                if (_sortingAdorner != null && _sortingAdorner.AdornedElement != null &&
                    _sortingAdorner.AdornedElement.Equals(columnHeader))
                {
                    AdornerLayer.GetAdornerLayer(columnHeader).Remove(_sortingAdorner);
                    _sortingAdorner = null;
                }

                if (columnHeaderClicked == null)
                {
                    string bindingPath = GetBindingPathFromColumn(columnHeader);
                    if (bindingPath != null && bindingPath.Equals(header, StringComparison.OrdinalIgnoreCase))
                    {
                        columnHeaderClicked = columnHeader;
                    }
                }
            }


            if (columnHeaderClicked != null)
            {
                _sortColumn = columnHeaderClicked;
                _sortDirection = sortDirection;
                _sortingAdorner = new SortingAdorner(columnHeaderClicked, _sortDirection);
                AdornerLayer.GetAdornerLayer(columnHeaderClicked).Add(_sortingAdorner);
            }
            else
                return false;

            // Returns false when LV_Content has no source, after the adorner has already been
            // placed.
            ListCollectionView view = (ListCollectionView)CollectionViewSource.GetDefaultView(LV_Content.ItemsSource);
            if (view == null)
                return false;

            SORT_COLUMN sortColumn;

            if (header.Equals("logLevel", StringComparison.OrdinalIgnoreCase))
            {
                sortColumn = SORT_COLUMN.LOG_LEVEL;
            }
            else if (header.Equals("logContent", StringComparison.OrdinalIgnoreCase))
            {
                sortColumn = SORT_COLUMN.LOG_CONTENT;
            }
            else if (header.Equals("LogFileName", StringComparison.OrdinalIgnoreCase))
            {
                sortColumn = SORT_COLUMN.LOG_FILE_NAME;
            }
            else if (header.Equals("moduleName", StringComparison.OrdinalIgnoreCase))
            {
                sortColumn = SORT_COLUMN.LOG_MODULE;
            }
            else
            {
                // Any property other than logLevel, logContent, LogFileName and moduleName sorts
                // by time.
                sortColumn = SORT_COLUMN.LOG_TIME;
            }

            ComposedLog.SortComparer _sorCmr = new ComposedLog.SortComparer(sortColumn,
                (_sortDirection == ListSortDirection.Ascending ?
                SORT_DIRECTION.SORT_DIRECTION_ASCEND : SORT_DIRECTION.SORT_DIRECTION_DESCEND));


            // DeferRefresh makes clearing the descriptions and setting the comparer cause one
            // re-sort instead of two.
            using (view.DeferRefresh())
            {
                view.SortDescriptions.Clear();
                view.CustomSort = _sorCmr;
            }
            return true;
        }

        /// <summary>
        /// Collects the filters from the controls, stores them in APSettings and starts the search
        /// worker. Selected level rows that do not parse, namely the unspecified row, become
        /// LL_UNSPECIFIED, which makes the search ignore levels. The date is parsed in the
        /// yyyy/MM/dd form the date list was built with. The unspecified row or a failed parse
        /// means no date filter, stored as an empty string.
        /// </summary>
        private void Btn_QueryByFilters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_NORMAL_LOG, "Prepare for Query");

                string keywordStr = TBX_LogKeyWordSelector.Text;
                string dateStr = (string)CMBX_LogDateSelector.SelectedValue;
                List<LOG_LEVEL> lllist;
                IList itemList = LBX_LogLevelSelector.SelectedItems;
                lllist = new List<LOG_LEVEL>();
                foreach (var item in itemList)
                {
                    LOG_LEVEL ll;
                    int cacheIdx = itemList.IndexOf(item);
                    bool bRet = Enum.TryParse<LOG_LEVEL>((string)item, out ll);
                    if (!bRet)
                        lllist.Add(LOG_LEVEL.LL_UNSPECIFIED);
                    else
                        lllist.Add(ll);
                }

                DateTime? _logTime = null;
                if (dateStr != null && dateStr.Equals(Properties.Resources.CMBX_DEFAULT_UNSPECIFIED_Text) == false)
                {
                    DateTime tmp;
                    var bResult = DateTime.TryParseExact(dateStr, "yyyy/MM/dd", null, System.Globalization.DateTimeStyles.None, out tmp);
                    if (bResult)
                        _logTime = tmp;
                    else
                        _logTime = null;
                }
                else
                    _logTime = null;

                string _logTimeString;
                if (_logTime != null)
                    _logTimeString = _logTime.Value.ToString("yyyy/MM/dd");
                else
                    _logTimeString = "";

                //Record to APSettings for restoring 2day
                APSettings.m_SearchDateTime = _logTimeString;
                APSettings.m_SearchLogLevel = lllist;
                APSettings.m_SearchKeyWord = keywordStr;

                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_NORMAL_LOG, "Query KeyWord = " + keywordStr + ", DateTime = " + _logTimeString + ", LogLevel = " + lllist.ToString());

                List<ComposedLog> _sourceList;
                // After a merge the rows just shown are the source, so the filters apply to
                // exactly the selected files.
                if (bSecondFilter == true)
                {
                    _sourceList = (List<ComposedLog>)LV_Content.ItemsSource;
                }
                else
                {
                    // m_LV_ContentData is filled only by the first file selection after an import,
                    // refresh or restore, so a plain Query searches that set, and before it nothing.
                    _sourceList = m_LV_ContentData ?? new List<ComposedLog>();
                }

                bkWorker.WorkerReportsProgress = true;
                bkWorker.WorkerSupportsCancellation = true;
                bkWorker.DoWork += searchWork;
                bkWorker.RunWorkerCompleted += searchWorkComplete;
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }
                this.IsEnabled = false;
                m_WaitCursor = new WaitCursor();
                // The argument order must match the unpacking at the top of searchWork.
                bkWorker.RunWorkerAsync(new object[] { APSettings.m_SearchLogLevel,
                _logTime, APSettings.m_SearchKeyWord, _sourceList});
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Asks for a target folder, starting at TargetPath, and stops on cancel. Otherwise it
        /// starts the export worker with the folder, the selected files and LV_Content.Items, which
        /// are the rows as currently filtered and sorted.
        /// </summary>
        private void Btn_Export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string outputPath = m_EnviObj.TargetPath;

                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.SelectedPath = outputPath;
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    outputPath = dialog.SelectedPath;

                }
                else
                    return;


                bkWorker.DoWork += exportWork;
                bkWorker.RunWorkerCompleted += exportWorkComplete;
                if (m_WaitCursor != null)
                {
                    m_WaitCursor.Dispose();
                    m_WaitCursor = null;
                }
                this.IsEnabled = false;
                m_WaitCursor = new WaitCursor();
                bkWorker.RunWorkerAsync(new object[] { outputPath, LB_ImportedFiles.SelectedItems, LV_Content.Items });
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes each item's ToString() as one line to OutputFileName, replacing any existing
        /// file, as UTF-8 without a byte order mark, through a GZipStream when
        /// ExportContentCompressed is set. thread_delegate, if given, receives the fraction done.
        /// An empty list gives an empty file. Any exception is logged and turned into false; true
        /// means every line was written.
        /// </summary>
        private bool ExportLogRecord(string OutputFileName, System.Collections.IList sources,
            bool ExportContentCompressed, UpdateProgressEventHandler thread_delegate)
        {
            try
            {
                IList logList = sources as IList;
                int logCount = logList.Count;

                if (ExportContentCompressed)
                {
                    using (var fs = new System.IO.FileStream(OutputFileName,
                        System.IO.FileMode.Create, System.IO.FileAccess.Write, FileShare.None))
                    using (var gz = new System.IO.Compression.GZipStream(fs,
                        System.IO.Compression.CompressionMode.Compress))
                    using (var sw = new StreamWriter(gz, new UTF8Encoding(false)))
                    {
                        int x100 = logCount / 100;
                        for (int i = 0; i < logCount; i++)
                        {
                            sw.WriteLine(logList[i].ToString());

                            if ((logCount < 10000) || ((i % x100) == 0))
                            {
                                if (thread_delegate != null)
                                    thread_delegate(((i + 1.0) / logCount), null);
                            }
                        }

                        sw.Flush();
                        gz.Flush();
                        fs.Flush();
                    }

                }
                else
                {
                    // The finally block disposes the stream even when creating the writer fails;
                    // disposing it again after the writer has closed it has no effect.
                    FileStream fs = null;
                    try
                    {
                        fs = new System.IO.FileStream(OutputFileName,
                        System.IO.FileMode.Create, System.IO.FileAccess.Write, FileShare.None);
                        using (var sw = new StreamWriter(fs, new UTF8Encoding(false)))
                        {
                            int x100 = logCount / 100;
                            for (int i = 0; i < logCount; i++)
                            {
                                sw.WriteLine(logList[i].ToString());
                                if ((logCount < 10000) || ((i % x100) == 0))
                                {
                                    if (thread_delegate != null)
                                        thread_delegate(((i + 1.0) / logCount), null);
                                }
                            }

                            sw.Flush();
                            fs.Flush();
                        }
                    }
                    finally
                    {
                        if (fs != null) fs.Dispose();
                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                return false;
            }
        }

        /// <summary>
        /// Double-click on a row. For a log entry it finds the imported LogFile whose path contains
        /// the entry's file name plus .log and builds the path of the copy under TargetPath. When
        /// the entry has a positive line number, it either starts a source search
        /// (DoubleClickToOpenSourceInIDE) or opens the copy in Notepad and searches for the entry
        /// there. For a FoundEntry it drives a running devenv or WDExpress process to open that
        /// file at its line. LV_Content is disabled first and re-enabled by the later steps or on
        /// their errors.
        /// </summary>
        private void listViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LV_Content.IsEnabled = false;
            int lineNumber = -1;
            string targetFileFullName = "";
            string fullLogFileName = "";

            ComposedLog log = null;

            ListViewItem clickedItem = sender as ListViewItem;
            LogFile targetLogFile = null;
            var composedLog = clickedItem.Content as ComposedLog;

            if (composedLog != null)
            {
                try
                {
                    log = clickedItem.Content as ComposedLog;
                    if (log == null) return;

                    int clickedIndex = LV_Content.Items.IndexOf(clickedItem);

                    string dstDirectoryPath = m_EnviObj.TargetPath;
                    fullLogFileName = log.LogFileName;
                    fullLogFileName += ".log";

                    // The first imported file whose full path contains the name, ignoring case, is
                    // used; it feeds the Notepad line recount.
                    foreach (var file in LB_ImportedFiles.Items)
                    {
                        var cacheFile = file as LogFile;
                        if (cacheFile.FullFileName.IndexOf(fullLogFileName, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            targetLogFile = cacheFile;
                            break;
                        }
                    }


                    if (log.logLineNumber > 0)
                        lineNumber = log.logLineNumber;

                    targetFileFullName = m_EnviObj.TargetPath + fullLogFileName;
                }
                catch (Exception ex)
                {
                    CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SERIOUS_ERROR, "取得檔案名稱與行號發生錯誤, 因為 : " + ex.Message);
                    CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                    LV_Content.IsEnabled = true;
                    return;
                }

                if (lineNumber > 0)
                {
                    CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_NORMAL_LOG, "Goto Line = " + lineNumber.ToString());

                    // The source lookup needs a project folder; without one the user is told and
                    // nothing else happens.
                    if (APSettings.DoubleClickToOpenSourceInIDE)
                    {
                        //檢查是否有設定專案路徑
                        if (string.IsNullOrEmpty(APSettings.m_SearchProjectPath) ||
                            string.IsNullOrWhiteSpace(APSettings.m_SearchProjectPath))
                        {
                            MessageBox.Show("必須設置專案路徑, 才能夠雙擊打開程式碼");
                            LV_Content.IsEnabled = true;
                            return;
                        }
                    }

                    if (APSettings.DoubleClickToOpenSourceInIDE &&
                        !(string.IsNullOrEmpty(APSettings.m_SearchProjectPath) ||
                        string.IsNullOrWhiteSpace(APSettings.m_SearchProjectPath)))
                    {


                        // The message is split into words on spaces, CRLF and tabs.
                        // searchSrcForIDEWork searches the first word with a leading quote and
                        // uses the rest to narrow the hits.
                        var texts = log.logContent.Split(new string[] { " ", "\r\n", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                        if (texts.Length == 0)
                        {
                            //文字長度太短, 不知道是甚麼
                        }
                        else
                        {
                            //先清掉原本的搜尋結果
                            LV_SrcSearchContent.ItemsSource = null;
                            bkWorker.DoWork += searchSrcForIDEWork;
                            bkWorker.RunWorkerCompleted += searchSrcForIDEWorkComplete;
                            if (m_WaitCursor != null)
                            {
                                m_WaitCursor.Dispose();
                                m_WaitCursor = null;
                            }
                            this.IsEnabled = false;
                            m_WaitCursor = new WaitCursor();

                            //第一個字串是一定要搜尋的
                            var firstKeyWord = texts[0];

                            bkWorker.RunWorkerAsync(new object[] { APSettings.m_SearchProjectPath, texts });
                        }


                    }
                    else
                    {
                        try
                        {
                            // The editor is fixed to notepad.exe, so the line recount below always
                            // runs.
                            string editor = "notepad.exe";

                            CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "指定的編輯器是 : " + editor);

                            if (editor.Contains("notepad.exe"))
                            {
                                int old_lineNumber = lineNumber;
                                // A recount of 0 or less, which happens for a file's first entry,
                                // keeps the entry's own line number.
                                lineNumber = RecalculateNotePadLineNumber(targetLogFile, log);
                                if (lineNumber <= 0)
                                    lineNumber = old_lineNumber;
                            }

                            // An editor already showing this file is reused. First choice is any
                            // notepad process whose window title contains the file name; next is
                            // any process this window started for a path containing it.
                            var targetNotePads = System.Diagnostics.Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(editor));
                            Process result = null;
                            foreach (Process p in targetNotePads)
                            {
                                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "視窗標題 = " + p.MainWindowTitle);
                                if (p.MainWindowTitle.IndexOf(fullLogFileName, StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    result = p;
                                    break;
                                }
                            }
                            if (result == null)
                            {
                                CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "根據檔案名稱 " + fullLogFileName + " 找不到已經開啟的 NotePad");
                                if (OpenedProcess != null)
                                {
                                    foreach (var pItem in OpenedProcess)
                                    {
                                        if (pItem.Value.IndexOf(fullLogFileName, StringComparison.OrdinalIgnoreCase) >= 0)
                                        {
                                            result = pItem.Key;
                                            break;
                                        }
                                    }

                                    if (result == null)
                                        CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "根據儲存的紀錄也找不到對應的已經開啟的 編輯器");
                                }

                            }
                            // Otherwise Notepad is started on the copy under TargetPath. On exit,
                            // the callback, run on the UI thread, brings this window to the front
                            // and drops the process from OpenedProcess.
                            if (result == null)
                            {
                                result = new System.Diagnostics.Process();
                                result.StartInfo.FileName = editor;
                                result.StartInfo.Arguments = targetFileFullName;
                                bool bRetVal = result.Start();

                                if (bRetVal)
                                {
                                    result.EnableRaisingEvents = true;
                                    result.Exited += (o, arg) =>
                                    {
                                        this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                        {
                                            Process p = o as Process;
                                            if (p.HasExited)
                                            {
                                                //強制焦點回到本 window 上
                                                Process _currentProcess = Process.GetCurrentProcess();
                                                IntPtr _currentWndHandle = _currentProcess.MainWindowHandle;
                                                SetForegroundWindow(_currentWndHandle);

                                                if (OpenedProcess != null)
                                                {
                                                    lock (OpenedProcess)
                                                    {
                                                        OpenedProcess.Remove(p);
                                                    }
                                                }
                                            }
                                        }));
                                    };

                                    // The dictionary is created on first use, and every later add
                                    // or remove locks it.
                                    if (OpenedProcess == null)
                                        OpenedProcess = new Dictionary<System.Diagnostics.Process, string>();
                                    if (OpenedProcess != null)
                                    {
                                        lock (OpenedProcess)
                                        {
                                            OpenedProcess.Add(result, targetFileFullName);
                                        }
                                    }
                                }
                                else
                                    return;
                            }

                            // Jumps to the entry by its text. After 500 ms, the entry's
                            // ToString("No Content") text goes to the clipboard. After another 100
                            // ms, Notepad is brought to the front once idle and sent Ctrl+Home,
                            // Ctrl+F, Ctrl+V, Enter, Esc and Home with 50 ms gaps: go to the top,
                            // open Find, paste and search the text, close the box, go to the line
                            // start. Both steps go through the dispatcher because clipboard access
                            // needs the UI thread.
                            Task task = new Task(() =>
                            {
                                //必須休息一下, 否則 SetFocus 無效
                                Thread.Sleep(500);
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    Trace.WriteLine("");
                                    Clipboard.SetDataObject(log.ToString("No Content"));
                                }));

                                Thread.Sleep(100);
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    result.WaitForInputIdle();
                                    IntPtr nptr = result.MainWindowHandle;
                                    SetForegroundWindow(nptr);
                                    System.Windows.Forms.SendKeys.SendWait("^{HOME}");
                                    Thread.Sleep(50);
                                    System.Windows.Forms.SendKeys.SendWait("^{f}");
                                    Thread.Sleep(50);
                                    System.Windows.Forms.SendKeys.SendWait("^{v}");
                                    Thread.Sleep(50);
                                    System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                                    Thread.Sleep(50);
                                    System.Windows.Forms.SendKeys.SendWait("{ESC}");
                                    Thread.Sleep(50);
                                    System.Windows.Forms.SendKeys.SendWait("{HOME}");
                                    Thread.Sleep(50);

                                    //恢復點選的 
                                    this.LV_Content.IsEnabled = true;
                                }));
                            });
                            task.Start();
                        }
                        catch (Exception ex)
                        {
                            CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SERIOUS_ERROR, "無法啟動 NotePad, 因為 : " + ex.Message);
                            CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                            MessageBox.Show(ex.Message);

                            //恢復點選的 
                            this.LV_Content.IsEnabled = true;
                        }
                    }
                }
            }
            else
            {
                // Source hit: the IDE is looked up as a devenv process, or WDExpress when there is
                // none, and the first process found is used.
                var issrcIDEEntry = clickedItem.Content as FoundEntry;
                if (issrcIDEEntry != null)
                {
                    FoundEntry entry = null;
                    entry = clickedItem.Content as FoundEntry;
                    if (entry != null)
                    {

                        try
                        {
                            lineNumber = entry.lineNumber;

                            Process[] ps = System.Diagnostics.Process.GetProcessesByName("devenv");
                            if (ps == null || ps.Length == 0)
                            {
                                ps = System.Diagnostics.Process.GetProcessesByName("WDExpress");
                            }

                            if (ps != null)
                            {
                                // Opening the file: the full path goes to the clipboard, the IDE
                                // comes to the front, and Ctrl+O, Ctrl+V, Enter paste the path
                                // into its open dialog.
                                Clipboard.SetDataObject(entry.FullFileName);
                                Thread.Sleep(100);

                                IntPtr nptr = ps[0].MainWindowHandle;
                                SetForegroundWindow(nptr);
                                ps[0].WaitForInputIdle();
                                System.Windows.Forms.SendKeys.SendWait("^{o}");
                                Thread.Sleep(50);
                                System.Windows.Forms.SendKeys.SendWait("^{v}");
                                Thread.Sleep(50);
                                System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                                Thread.Sleep(50);

                                // After 500 ms, while the file opens, the line number is copied
                                // and sent with Ctrl+G, Ctrl+V, Enter to the go-to-line dialog,
                                // and then LV_Content is re-enabled.
                                Task task = new Task(() =>
                                {
                                    Thread.Sleep(500);
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        Clipboard.SetDataObject(lineNumber.ToString());
                                    }));

                                    Thread.Sleep(100);
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        nptr = ps[0].MainWindowHandle;
                                        SetForegroundWindow(nptr);
                                        ps[0].WaitForInputIdle();
                                        System.Windows.Forms.SendKeys.SendWait("^{g}");
                                        Thread.Sleep(50);
                                        System.Windows.Forms.SendKeys.SendWait("^{v}");
                                        Thread.Sleep(50);
                                        System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                                        Thread.Sleep(50);

                                        //恢復點選的 
                                        this.LV_Content.IsEnabled = true;
                                    }));
                                });
                                task.Start();

                            }
                        }
                        catch (Exception ex)
                        {
                            CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SERIOUS_ERROR, "無法啟動 devenv, 因為 : " + ex.Message);
                            CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                            MessageBox.Show(ex.Message);
                            //恢復點選的 
                            this.LV_Content.IsEnabled = true;
                        }
                    }
                }
            }

            // Marks the double-click handled so it does not bubble to outer elements.
            e.Handled = true;
        }

        /// <summary>
        /// Recounts where an entry sits in the file as Notepad displays it: one plus the display
        /// lines of every entry before it, each counted by GetLineNumberFromContent with
        /// 1024-character breaks. Example: three earlier one-line entries plus one single-line
        /// entry of 1500 characters give 1+1+1+2+1 = 6. An entry at index 0 gives 0, which the
        /// caller treats as no result; an entry not in the list (IndexOf -1) gives 1.
        /// </summary>
        private int RecalculateNotePadLineNumber(LogFile targetLogFile, ComposedLog log)
        {
            //此為目標 log 檔的實際行號, wrapping 不計前前後後正確行數 content 合併起來就可以了
            int realDesiredLineNumber = 0;
            int cntLHead = targetLogFile.logList.IndexOf(log);

            if (cntLHead != 0)
            {
                for (int i = 0; i < cntLHead; i++)
                {
                    ComposedLog cacheLog = targetLogFile.logList[i];
                    int lineCount = GetLineNumberFromContent(cacheLog.ToString(), 1024);
                    realDesiredLineNumber += lineCount;
                }
                //+1 : Notepad 的捲軸是從頭往下走的, 不是寫檔案增加的動作, 故只要行數會被量起來一定比被量的 Log 行數少一行
                realDesiredLineNumber++;
            }
            return realDesiredLineNumber;
        }

        /// <summary>
        /// Counts the display lines of a text, starting at 1. With breakLength below 1 it is the
        /// number of CRLF-separated lines. Otherwise each CRLF-terminated segment adds
        /// ceiling(length/breakLength), so an empty segment adds 0, and the text after the last
        /// CRLF adds floor(length/breakLength).
        /// </summary>
        private int GetLineNumberFromContent(string logContent, int breakLength)
        {
            int lineCount = 1;
            int startIdx = 0;
            int idx;

            if (breakLength < 1)
            {
                while (true)
                {
                    idx = logContent.IndexOf("\r\n", startIdx);
                    if (idx < 0)
                        return lineCount;

                    lineCount++;
                    startIdx = idx + ("\r\n").Length;
                }
            }

            string logContentCache = logContent;	//for debugging purpose;
            while (startIdx < logContent.Length)
            {
                idx = logContent.IndexOf("\r\n", startIdx);
                if (idx < 0)
                {
                    int rest_content = (logContent.Substring(startIdx)).Length;
                    lineCount += rest_content / breakLength;
                    return lineCount;
                }

                int nProceedUnbreakedLineCount = (logContent.Substring(startIdx, idx - startIdx)).Length;
                // Example with breakLength 1024 and the text "abc" + CRLF + 2000 characters: the
                // count starts at 1, the 3-character segment adds 1, and the 2000-character rest
                // adds 1, giving 3.
                lineCount += (nProceedUnbreakedLineCount + breakLength - 1) / breakLength;
                startIdx = idx + ("\r\n").Length;
            }

            return lineCount;
        }

        /// <summary>
        /// Reset button: returns the window and the settings to their start-up state.
        /// </summary>
        private void Btn_RestoreDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RestoreToStartUpState();
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Puts APSettings back to defaults. There are no imported files and LL_UNSPECIFIED is the
        /// only level. Date, keyword, project path and import path are empty, colors are saved, and
        /// every other save, export, IDE and cleanup flag is off. No control is changed and nothing
        /// is written to disk; the next close saves the result.
        /// </summary>
        private void ClearAPSettings()
        {
            APSettings.ExportContentCompressed = false;
            APSettings.ExportToOneFile = false;

            if (APSettings.importedLogFileList != null)
            {
                APSettings.importedLogFileList.Clear();
                APSettings.importedLogFileList = null;
            }

            // An existing level list is reused, so anything holding a reference to it sees the
            // single LL_UNSPECIFIED entry.
            if (APSettings.m_SearchLogLevel == null)
                APSettings.m_SearchLogLevel = new List<LOG_LEVEL>();
            else
                APSettings.m_SearchLogLevel.Clear();
            APSettings.m_SearchLogLevel.Add(LOG_LEVEL.LL_UNSPECIFIED);
            APSettings.m_SearchDateTime = "";
            APSettings.m_SearchKeyWord = "";
            APSettings.m_SearchProjectPath = "";
            APSettings.SaveColorSettings = true;
            //restore unchecked
            APSettings.SaveImportedFiles = false;
            //restore unchecked
            APSettings.SaveSearchOptions = false;
            //restore unchecked
            APSettings.SaveSearchProjectPath = false;
            //restore unchecked
            APSettings.DoubleClickToOpenSourceInIDE = false;
            //restore unchecked
            APSettings.ExportContentCompressed = false;
            //restore unchecked
            APSettings.ExportToOneFile = false;

            APSettings.OriginalImportPath = "";
            //restore unchecked
            APSettings.RemoveInvalidChars = false;
        }

        /// <summary>
        /// Clears editor tracking, the selectors, both list views, the keyword, the date list, the
        /// file lists and the base set. It also resets the color table and the settings and removes
        /// the sort arrow and sort state. A background task then runs two garbage collections 500
        /// ms apart, logging each step through the dispatcher.
        /// </summary>
        private void RestoreToStartUpState()
        {
            if (OpenedProcess != null)
            {
                OpenedProcess.Clear();
                OpenedProcess = null;
            }

            CMBX_LogDateSelector.ItemsSource = null;
            LBX_LogLevelSelector.SelectedIndex = 0;
            TBX_LogKeyWordSelector.Text = "";
            LB_ImportedFiles.ItemsSource = null;
            LV_Content.ItemsSource = null;
            if (m_DateTimeStrList != null)
                m_DateTimeStrList.Clear();
            m_DateTimeStrList = null;
            if (m_LogFileList != null)
                m_LogFileList.Clear();
            m_LogFileList = null;
            if (m_LV_ContentData != null)
                m_LV_ContentData.Clear();
            m_LV_ContentData = null;
            LV_SrcSearchContent.ItemsSource = null;
            ColorMapping.ResetColorMappingTable();

            if (m_WaitCursor != null)
            {
                m_WaitCursor.Dispose();
                m_WaitCursor = null;
            }

            bSelectAllItems = false;
            ClearAPSettings();

            // Same adorner removal as in Sort, over the first five columns.
            for (int i = 0; i < 5; i++)
            {
                GridViewColumnHeader columnHeader =
                (GridViewColumnHeader)((GridView)LV_Content.View).Columns[i].Header;
                // Remove arrow from previously sorted header 
                if (_sortingAdorner != null && _sortingAdorner.AdornedElement != null &&
                    _sortingAdorner.AdornedElement.Equals(columnHeader))
                {
                    AdornerLayer.GetAdornerLayer(columnHeader).Remove(_sortingAdorner);
                    _sortingAdorner = null;
                }
            }
            _sortColumn = null;
            _sortDirection = ListSortDirection.Ascending;
            this.UpdateLayout();

            Task task = new Task(() =>
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "Prepare For GC");
                }));
                System.Threading.Thread.Sleep(500);

                //Force GC
                GC.Collect();
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "First GC done");
                }));
                System.Threading.Thread.Sleep(500);
                GC.Collect();
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    CommonLog.WSLog.WriteLog(m_LogEnviObj, "MainWindow", CommonLog.LOG_LEVEL.LL_SUB_FUNC, "Second GC done");
                }));
            });
            task.Start();
        }

        /// <summary>
        /// Asks for the project folder used by the source search and stores it with a trailing
        /// backslash.
        /// </summary>
        private void BTN_SelectProjectPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (dialog.SelectedPath[dialog.SelectedPath.Length - 1] != '\\')
                        APSettings.m_SearchProjectPath = dialog.SelectedPath + "\\";
                    else
                        APSettings.m_SearchProjectPath = dialog.SelectedPath;

                    TBX_ProjectPath.Text = APSettings.m_SearchProjectPath;
                }

            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Re-imports from the folder of the last import, taking every .log file at its top level
        /// rather than only the files chosen before; the run is the same as in Btn_Import_Click.
        /// Without a stored folder, or when it is gone, the user is told to import again.
        /// </summary>
        private void Btn_Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //在上次的 Log 還在的情況下, 先回復上次的匯入

                if (!string.IsNullOrEmpty(APSettings.OriginalImportPath) &&
                    Directory.Exists(APSettings.OriginalImportPath))
                {
                    string[] fileNames = Directory.GetFiles(APSettings.OriginalImportPath, "*.log", SearchOption.TopDirectoryOnly);

                    if (m_DateTimeStrList != null)
                        m_DateTimeStrList.Clear();
                    m_DateTimeStrList = null;
                    CMBX_LogDateSelector.ItemsSource = null;
                    LB_ImportedFiles.ItemsSource = null;
                    bSelectAllItems = false;
                    bkWorker.DoWork += importWork;
                    bkWorker.RunWorkerCompleted += importWorkComplete;
                    if (m_WaitCursor != null)
                    {
                        m_WaitCursor.Dispose();
                        m_WaitCursor = null;
                    }
                    this.IsEnabled = false;
                    m_WaitCursor = new WaitCursor();
                    m_LV_ContentData = null;

                    //屏蔽原始碼
                    LV_SrcSearchContent.ItemsSource = null;
                    bkWorker.RunWorkerAsync(fileNames);
                }
                else
                {
                    MessageBox.Show("回復記憶中的檔案卻找不到原始的匯入路徑, 所以無法重新整理. 請重新匯入.");
                }
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds APSettings.m_SearchLogLevel from the selected rows in selection order. The
        /// unspecified row, which does not parse as a level, is inserted at the front as
        /// LL_UNSPECIFIED. When the row being handled is at index 0 of the selection and the list
        /// already holds more than one level, the list is cut to its first entry and the selector
        /// set back to row 0. Does nothing before APSettings exists.
        /// </summary>
        private void CMBX_LogLevelSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (APSettings == null) return;

                IList selectedItems = LBX_LogLevelSelector.SelectedItems;
                Trace.WriteLine("Selected Items.count = " + selectedItems.Count.ToString());

                APSettings.m_SearchLogLevel.Clear();

                foreach (var item in selectedItems)
                {
                    Trace.WriteLine("Selected item = " + item);
                    int cacheIdx = selectedItems.IndexOf(item);

                    LOG_LEVEL cacheLL;

                    bool bRet = Enum.TryParse<LOG_LEVEL>((string)item, out cacheLL);
                    if (bRet)
                        APSettings.m_SearchLogLevel.Add(cacheLL);
                    else
                        APSettings.m_SearchLogLevel.Insert(0, LOG_LEVEL.LL_UNSPECIFIED);

                    if (cacheIdx == 0)
                    {
                        if (APSettings.m_SearchLogLevel.Count > 1)
                        {
                            while (APSettings.m_SearchLogLevel.Count > 1)
                            {
                                APSettings.m_SearchLogLevel.RemoveAt(1);
                            }
                            LBX_LogLevelSelector.SelectedIndex = 0;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Stores the selected date string when it parses as yyyy/MM/dd; the unspecified row or no
        /// selection stores an empty string.
        /// </summary>
        private void CMBX_LogDateSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (APSettings == null) return;

                int cacheSelectedIndex;
                DateTime dt;
                cacheSelectedIndex = CMBX_LogDateSelector.SelectedIndex;
                var bResult = DateTime.TryParseExact((string)CMBX_LogDateSelector.SelectedValue, "yyyy/MM/dd", null,
                    System.Globalization.DateTimeStyles.None, out dt);
                if (bResult)
                {
                    APSettings.m_SearchDateTime = (string)CMBX_LogDateSelector.SelectedValue;
                }
                else
                {
                    APSettings.m_SearchDateTime = "";
                }
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Keeps the keyword in APSettings as it is typed, so it is saved on close even without a
        /// query.
        /// </summary>
        private void TBX_LogKeyWordSelector_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (APSettings == null) return;

                APSettings.m_SearchKeyWord = TBX_LogKeyWordSelector.Text;
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Hides the whole analyser grid and sets the title to the fixed LogTool text.
        /// </summary>
        private void Btn_UseLogTool_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WPFRootGrid.Visibility = Visibility.Collapsed;
                this.Title = "LogTool v" + "1.0.1";
                this.UpdateLayout();
            }
            catch (Exception ex)
            {
                CommonLog.ExceptionHandler.HandleException("MainWindow", ex);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Gives every column the same width: the list's width minus 25 pixels, divided by the
        /// column count. Example: 525 pixels and 5 columns give 100 each. Only width changes are
        /// handled.
        /// </summary>
        private void lvWorkList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            if (e.WidthChanged)
            {
                GridView view = listView.View as GridView;
                double columnWidth = (listView.ActualWidth - 25) / view.Columns.Count;
                foreach (var column in view.Columns)
                {
                    column.Width = columnWidth;
                }
            }
        }


        #region IDisposable Support

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Dispose pattern. With disposing true, the worker and wait cursor are disposed and each
        /// handler field is emptied, since removing a delegate from itself leaves null. In either
        /// case references to data, settings and processes are dropped, and disposedValue stops a
        /// second run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (bkWorker != null)
                        bkWorker.Dispose();
                    bkWorker = null;


                    if (m_WaitCursor != null)
                        m_WaitCursor.Dispose();
                    m_WaitCursor = null;

                    importWork -= importWork;
                    importWorkComplete -= importWorkComplete;
                    exportWork -= exportWork;
                    exportWorkComplete -= exportWorkComplete;
                    searchWork -= searchWork;
                    searchWorkComplete -= searchWorkComplete;
                    loadImportedFilesWork -= loadImportedFilesWork;
                    loadImportedFilesComplete -= loadImportedFilesComplete;
                    searchSrcForIDEWork -= searchSrcForIDEWork;
                    searchSrcForIDEWorkComplete -= searchSrcForIDEWorkComplete;




                }

                m_EnviObj = null;
                m_LogEnviObj = null;
                if (m_LV_ContentData != null)
                    m_LV_ContentData.Clear();
                m_LV_ContentData = null;
                _sortColumn = null;
                if (m_DateTimeStrList != null)
                    m_DateTimeStrList.Clear();
                m_DateTimeStrList = null;

                _sortingAdorner = null;
                if (m_LogFileList != null)
                    m_LogFileList.Clear();
                m_LogFileList = null;
                APSettings = null;

                if (OpenedProcess != null)
                    OpenedProcess.Clear();
                OpenedProcess = null;

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Swallows the mouse event so it travels no further up the tree.
        /// </summary>
        private void EmptyMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Find Next within the rows as shown. It lower-cases the keyword and checks each row's
        /// content from lastSearchIndex on, selecting and scrolling to the first hit and moving the
        /// index past it. A new keyword starts at row 0, an empty one resets, and no hit before the
        /// end leaves everything unchanged. Once the index passes the last row, "Last one!" is
        /// shown and the search wraps. Example: hits in rows 2 and 9 of 10; clicks select 2, then
        /// 9, then show the message.
        /// </summary>
        private void BtnFindNext_OnClick(object sender, RoutedEventArgs e)
        {
            string keyword = TBX_LogKeyWordSelector.Text;
            if (string.IsNullOrEmpty(keyword))
            {
                lastSearchKeyword = null;
                lastSearchIndex = 0;
                return;
            }
            keyword = keyword.ToLower();

            if (lastSearchKeyword != keyword)
                lastSearchIndex = 0;

            lastSearchKeyword = keyword;

            if (LV_Content.ItemsSource == null) return;

            if (lastSearchIndex >= LV_Content.Items.Count)
            {
                MessageBox.Show("Last one!");
                lastSearchIndex = 0;
                return;
            }

            for (int i = lastSearchIndex; i < LV_Content.Items.Count; i++)
            {
                var item = LV_Content.Items[i] as ComposedLog;
                if (item == null) continue;
                if (item.logContent.ToLower().Contains(keyword))
                {
                    LV_Content.SelectedIndex = lastSearchIndex = i;
                    LV_Content.ScrollIntoView(LV_Content.SelectedItem);
                    lastSearchIndex++;
                    break;
                }
            }
        }

        /// <summary>
        /// Minimizing this window also minimizes its owner, when it has one.
        /// </summary>
        private void MainWindow_OnStateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                if (Owner != null)
                    Owner.WindowState = WindowState.Minimized;
            }
        }
        #endregion

        /// <summary>
        /// Backing field of bSelectAllItems, assigned only in its setter so the selection logic
        /// always runs.
        /// </summary>
        private bool _bSelectAllItems;
        /// <summary>
        /// Row where the next Find Next starts; reset to 0 by a new or empty keyword and after the
        /// last-row message.
        /// </summary>
        private int lastSearchIndex = 0;
    }
}
