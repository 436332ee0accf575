/*
 * Runs the startup window, which opens the log analysis window, the log collector window, a
 * scanner settings dialog or the external TwainCallerTest program. Its title shows the assembly
 * version and, for an elevated process, an administrator note. Each tool window opens modally with
 * this window as owner, so its click handler waits until that window closes. The exit button
 * closes any analysis window still referenced and sets WSLog.stopAfterConsumed before closing
 * itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Security.Principal;
using CommonLog;
using LogAnalyzer.Properties;

namespace LogAnalyzer
{
    /// <summary>
    /// StartupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class StartupWindow : Window
    {
        private MainWindow mainWnd;

        public StartupWindow()
        {
            try
            {
                InitializeComponent();

                this.Title = Properties.Resources.Title_StartupWindow_Text + " " +
                             System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                if (IsAdministrator())    this.Title = this.Title + " - " + Properties.Resources.IsAdministrator;

                LoadShieldImage();
            }
            catch (Exception ex)
            {
                // Walks to the innermost exception so the message box shows the root cause rather
                // than its wrappers.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }

                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Win Api iteam
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "LoadImage", CharSet = CharSet.Unicode)]
        static extern IntPtr LoadImage(IntPtr hinst, string lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);

        private void StartupWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // When the saved setting asks for it and the process is elevated, opens the collector
            // straight away. The null event args are never read by that handler.
            if (Properties.Settings.Default.IsRestartCollector && IsAdministrator()) Btn_UseLogCollectTool_Click(this, null);
        }

        private void Btn_UseLogAnalysisTool_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mainWnd        = new MainWindow();
                mainWnd.Owner  = this;
                mainWnd.ShowDialog();
                // ShowDialog returns only after the analysis window closes, so the field is
                // non-null only while that dialog is open.
                mainWnd        = null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("StartupWindow", ex);
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace);
            }            
        }

        private void Btn_UseLogCollectTool_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LogCollectorWindow collectorWnd = new LogCollectorWindow();
                collectorWnd.Owner = this;
                collectorWnd.ShowDialog();
                collectorWnd = null;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException("StartupWindow", ex);
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        private void Btn_ExitApplication_Click(object sender, RoutedEventArgs e)
        {
            if (mainWnd != null)
            {
                mainWnd.Close();
                mainWnd = null;
            }
            WSLog.stopAfterConsumed = true;
            this.Close();
        }

        private void btnScannerPicTool_Click(object sender, RoutedEventArgs e)
        {
            ScannerSetting ss = new ScannerSetting();
            ss.Owner = this;
            ss.ShowDialog();
        }

        private void BtnTwainCallerTest_OnClick(object sender, RoutedEventArgs e)
        {
            // SpecialFolderOption.Create makes the base folder if it does not exist yet.
            var tempFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create);

            tempFolder = tempFolder + @"\SollaNo\TwainCallerTest\";

            string tempFilePath;

            try
            {
                var commFolder = $"{tempFolder}comm\\";
                // Both calls succeed without change when the folders already exist.
                Directory.CreateDirectory(tempFolder);
                Directory.CreateDirectory(commFolder);
            }
            catch (Exception exp)
            {
                MessageBox.Show(string.Format(Properties.Resources.CreateTempDirError, tempFolder, exp.Message));
                return;
            }


            // ExtractExes signals failure by returning false, and its out path is appended to the
            // error message.
            if (ExtractResouce.ExtractExes(tempFolder, out tempFilePath) == false)
            {
                MessageBox.Show(Properties.Resources.ExtractTempError + tempFilePath);
                return;
            }

            try
            {

                ProcessStartInfo pInfo = new ProcessStartInfo();
                pInfo.FileName = $@"{tempFolder}TwainCallerTest.exe";
                pInfo.UseShellExecute = true;
                // The runas verb with shell execution asks Windows to start the program elevated,
                // so the user sees a UAC prompt. Declining it throws, and the catch below reports
                // the error.
                pInfo.Verb = "runas";
                using (Process myProcess = Process.Start(pInfo))
                {
                    // Blocks this window's UI thread until the test program exits.
                    myProcess.WaitForExit();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.ExecuteProcessError + ex.Message);
                return;
            } 
        }

        /// <summary>
        /// 非windows系統圖按鈕 -> #106 admin icon
        /// </summary>
        private void LoadShieldImage()
        {
            //Get a handle to the icon required.
            //Pass "#" followed by the resource number.
            try
            {
                // Type 1 requests an icon at the system small-icon width and height.
                IntPtr hBitmap = LoadImage(IntPtr.Zero, "#106", 1, System.Windows.Forms.SystemInformation.SmallIconSize.Width,
                    System.Windows.Forms.SystemInformation.SmallIconSize.Height, 0);

                BitmapSource bmp = Imaging.CreateBitmapSourceFromHIcon(hBitmap, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                
                shieldImage2.Source = bmp;
            }
            catch(Exception exp)
            {
                // If loading or converting the icon throws, the error goes to the console. The
                // label then shows the administrator text joined to the test button caption, at
                // font size 14.
                Console.WriteLine(exp);

                lbTestTwain.Content = $@"{Properties.Resources.IsAdministrator}{Properties.Resources.Btn_TwailCallerTest}";
                lbTestTwain.FontSize = 14;
            }
        }

        /// <summary>
        /// Checks the current process token, so under UAC an administrator account running without
        /// elevation gets false.
        /// </summary>
        private static bool IsAdministrator()
        {
            // Get current Windows user 
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();

            // Get current Windows user principal 
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);

            // Return TRUE if user is in role "Administrator" 
            return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }

}
