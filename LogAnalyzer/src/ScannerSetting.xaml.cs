/*
 * Settings window that lets the user switch on saving of original scanner pictures and choose the
 * folder they go to, storing both as values under a current-user registry key. On load it checks
 * that the installed scanner server executable is new enough and disables the whole window if not,
 * then fills the checkbox and path from the registry. Changing the checkbox or the folder writes
 * straight back to the registry. A folder is stored only after it has been created if needed and
 * proved writable by CheckPathPermission. currentFolder tracks the last folder accepted, falling
 * back to a default under the user's Pictures folder.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace LogAnalyzer
{
    /// <summary>
    /// ScannerSetting.xaml 的互動邏輯
    /// </summary>
    public partial class ScannerSetting : Window
    {
        /// <summary>
        /// The full hive-prefixed name is the form the static Registry.GetValue and SetValue
        /// methods take.
        /// </summary>
        private const string SM_REGISTRY_KEY = "HKEY_CURRENT_USER\\SOFTWARE\\Sollano\\ScannerManager";
        private const string SM_PICPATH_ENABLE_NAME = "SaveOriginal";
        private const string SM_PICPATH_CUSTOM_NAME = "CustomPicPath";

        private readonly string defaultFolder;
        private string currentFolder;

        public ScannerSetting()
        {
            InitializeComponent();
            defaultFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
                                + "\\Sollano\\ScannerImages";
            Loaded += ScannerSetting_Loaded;
        }

        private void ScannerSetting_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing or too old executable disables the window, but the values below are still
            // loaded and shown.
            if (!IsIscanServerSupported())
            {
                IsEnabled = false;
                hintTextblock.Text = Properties.Resources.ScannerManagerTooLow;
            }

            bool enabled = GetOriginPicStatus();
            chkEnableOriginal.IsChecked = picPathGrid.IsEnabled = enabled;
            // The handlers are subscribed only after IsChecked is set, so loading the stored state
            // does not fire them and write it back.
            chkEnableOriginal.Checked += chkEnableOriginal_Checked;
            chkEnableOriginal.Unchecked += chkEnableOriginal_Unchecked;

            currentFolder = GetOriginPicPath();
            // The path is shown only while saving is on; currentFolder is kept either way for a
            // later check.
            if (enabled)
                tbPicPath.Text = currentFolder;
        }

        private void chkEnableOriginal_Checked(object sender, RoutedEventArgs e)
        {
            picPathGrid.IsEnabled = true;
            SetOriginPicStatus(true);
            // The shown path is updated even if the folder is rejected and the registry path is
            // left unchanged.
            SetOriginPicPath(currentFolder);
            tbPicPath.Text = currentFolder;
        }

        private void chkEnableOriginal_Unchecked(object sender, RoutedEventArgs e)
        {
            picPathGrid.IsEnabled = false;
            SetOriginPicStatus(false);
        }

        private bool GetOriginPicStatus()
        {
            try
            {
                // GetValue returns null when the key is missing and the default 0 when only the
                // value is missing, and both read as off; any value that parses to a positive
                // integer reads as on.
                object result = Registry.GetValue(SM_REGISTRY_KEY, SM_PICPATH_ENABLE_NAME, 0);

                if (result != null)
                {
                    if (int.TryParse(result.ToString(), out int status))
                    {
                        if (status > 0)
                            return true;
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return false;
        }

        private void SetOriginPicStatus(bool isEnabled)
        {
            int n = isEnabled ? 1 : 0;

            try
            {
                Registry.SetValue(SM_REGISTRY_KEY,
                    SM_PICPATH_ENABLE_NAME,
                    n,
                    RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private string GetOriginPicPath()
        {
            try
            {
                // Any stored value, even an empty string, is used as is; only a missing value or
                // an error falls back to defaultFolder.
                object path = Registry.GetValue(SM_REGISTRY_KEY, SM_PICPATH_CUSTOM_NAME, null);
                if (path != null)
                {
                    return path.ToString();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return defaultFolder;
        }

        /// <summary>
        /// The steps run in order: create the folder if needed, prove it writable, then store it.
        /// Returns true only when the registry write succeeds, and each failure has already been
        /// shown to the user.
        /// </summary>
        private bool SetOriginPicPath(string path)
        {
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    // The permission is not enough, so this directory hasnt been created.
                    return false;
                }
            }

            if (!CheckPathPermission(path))
            {
                MessageBox.Show(Properties.Resources.ScannerPathPermission,
                    "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (Directory.Exists(path))
            {
                try
                {
                    Registry.SetValue(SM_REGISTRY_KEY,
                        SM_PICPATH_CUSTOM_NAME,
                        path,
                        RegistryValueKind.String);
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            return false;
        }

        private void btnSelectPath_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                InitialDirectory = defaultFolder
            };

            // && short-circuits, so nothing is written after a cancel, and currentFolder changes
            // only when the path was stored.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok && SetOriginPicPath(dialog.FileName))
            {
                currentFolder = dialog.FileName;
                tbPicPath.Text = currentFolder;
            }
        }

        private void btnResetPath_Click(object sender, RoutedEventArgs e)
        {
            // Writes the default path even if it matches the current one; on failure the shown
            // path stays as it was.
            if (SetOriginPicPath(defaultFolder))
            {
                tbPicPath.Text = defaultFolder;
                currentFolder = defaultFolder;
            }
        }

        private void btnOpenPath_Click(object sender, RoutedEventArgs e)
        {
            // Only an existing folder is handed to Process.Start; otherwise the user gets a
            // warning.
            if (Directory.Exists(currentFolder))
                Process.Start(currentFolder);
            else
                MessageBox.Show(Properties.Resources.ScannerPathNotExist, "", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Tests write access by creating and deleting a file; any exception, or a missing folder,
        /// gives false.
        /// </summary>
        private bool CheckPathPermission(string path)
        {
            if (Directory.Exists(path))
            {
                // A name no file has, so the check never deletes one of the user's files.
                string testFilePath = Path.Combine(path, "test_" + Guid.NewGuid().ToString("N") + ".txt");
                try
                {
                    if (File.Exists(testFilePath))
                        File.Delete(testFilePath);
                    // The file is closed at once so the delete that follows is not blocked by an
                    // open handle.
                    FileStream fs = File.Create(testFilePath);
                    fs.Close();
                    fs.Dispose();
                    File.Delete(testFilePath);
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return false;
                }
            }

            return false;
        }

        private bool IsIscanServerSupported()
        {
            // the original picture saving feature can be used from 1.0.1.3.
            string filename = @"C:\Program Files (x86)\Sollano\iScan2\Bin\Server\ScannerManagerApp.exe";

            if (!File.Exists(filename))
                return false;

            FileVersionInfo versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(filename);
            Version MinSupportVersion = new Version(1, 0, 1, 3);
            Version currentVersion = new Version(versionInfo.FileMajorPart,
                versionInfo.FileMinorPart, versionInfo.FileBuildPart, versionInfo.FilePrivatePart);

            if (currentVersion >= MinSupportVersion)
                    return true;

            return false;
        }
    }
}
