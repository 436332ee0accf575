/*
 * Shows an available update's version and release notes, and either launches the downloaded
 * installer through the shell or just closes. The window subscribes to the app-wide close event in
 * its constructor and unsubscribes in its Closing handler. That handler also saves the "don't
 * check next time" checkbox as the inverse of the AutoUpdate setting.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;

namespace WpsGoWifi.Tools
{
    public partial class SollaNoUpdateDlg : Window
    {
        readonly string m_SetupFilePath;

        public SollaNoUpdateDlg(string releaseNote, string setupFilePath, string version)
        {
            InitializeComponent();

            m_SetupFilePath = setupFilePath;
            // Clearing the context menu removes the text box's default copy and paste menu from
            // the release notes.
            TB_RELEASE_NOTE_CONTENT.ContextMenu = null;
            TB_RELEASE_NOTE_CONTENT.Text = releaseNote;
            TB_UPDATE_MSG.Text = Properties.Resources.UpdateVersionText1 + " " + version + " " + Properties.Resources.UpdateVersionText2;
            // Removed again when the window closes.
            GlobalEvent.OnCloseApp += GlobalEvent_OnCloseApp;
        }

        private void SollaNoUpdateDlg_OnLoaded(object sender, RoutedEventArgs e)
        {
            Title = Properties.Resources.TitleUpdate;
        }

        private void GlobalEvent_OnCloseApp(object sender, EventArgs e)
        {
            Close();
        }

        private void MainWnd_Closing(object sender, CancelEventArgs e)
        {
            // A checked box turns AutoUpdate off, so SollanoUpdate.Update and its retry handler
            // return early on later runs; an unset (null) box counts as unchecked and keeps it on.
            Properties.Settings.Default.AutoUpdate = !(CB_NEXT_CHECK.IsChecked ?? false);
            Properties.Settings.Default.Save();
            GlobalEvent.OnCloseApp -= GlobalEvent_OnCloseApp;
        }

        private void BTN_UPDATE_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = m_SetupFilePath;
                    proc.StartInfo.UseShellExecute = true;
                    proc.StartInfo.RedirectStandardOutput = false;

                    // Disposing the Process object after Start only releases its handle, and the
                    // installer keeps running; the dialog closes whether or not the launch
                    // succeeded.
                    proc.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLog("AutoUpdate", LOG_LEVEL.LL_SERIOUS_ERROR, "Run update installer error: " + ex?.Message);
            }

            Close();
        }

        private void BTN_NOT_NOW_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
