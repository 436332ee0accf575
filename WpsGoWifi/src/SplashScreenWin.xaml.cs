/*
 * Runs the application's startup steps behind a splash window, updating a status label and
 * progress bar before each one. The Loaded handler calls them in a fixed order: log level,
 * settings upgrade, languages, speech, text sender, then analytics. It then sets DialogResult to
 * false and closes the window.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace WpsGoWifi {

    /// <summary>
    /// SplashScreenWin
    /// </summary>
    public partial class SplashScreenWin : Window {

        public SplashScreenWin() {
            InitializeComponent();
        }

        /// <summary>
        /// Only the TextSender step is wrapped in try/catch, so an exception from any other step
        /// ends this handler before Close is reached.
        /// </summary>
        private async void SplashScreenWin_OnLoaded(object sender, RoutedEventArgs e) {
            lbStatus.Content = WpsGoWifi.Properties.Resources.Splash1;
            progressBar.Value = 1d;
            Logger.TrySetDefaultLogLevel();
            // Yielding briefly lets the first label and bar values render before the synchronous
            // steps that follow.
            await Task.Delay(50);

            progressBar.Value = 5d;
            lbStatus.Content = WpsGoWifi.Properties.Resources.Splash2;
            UpgradeSettings();

            progressBar.Value = 10d;
            lbStatus.Content = WpsGoWifi.Properties.Resources.Splash3;
            WpsGoWifi.Translate.Languages.InitLanguages();

            progressBar.Value = 20d;
            lbStatus.Content = WpsGoWifi.Properties.Resources.Splash4;
            WpsGoWifi.Translate.TTS.Init();

            progressBar.Value = 30d;
            lbStatus.Content = WpsGoWifi.Properties.Resources.Splash5;
            try {
                // The flag is true only when the log level is LL_SUB_FUNC or higher. A false
                // result is only logged, while an exception is also shown to the user.
                if (TextSender.Init(Logger.GetLogLevel() >= LOG_LEVEL.LL_SUB_FUNC)) {
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_NORMAL_LOG, "PPSendWord version " + TextSender.GetVersion());
                } else {
                    Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "PPSendWord init failed.");
                }
            } catch (Exception ex) {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_ERROR_LOG, "PPSendWord init failed. " + ex);
                MessageBox.Show(ex.Message);
            }

            progressBar.Value = 40d;
            WpsGoWifi.Tools.MatomoAnalytics.Init();

            progressBar.Value = 50d;
            lbStatus.Content = WpsGoWifi.Properties.Resources.Splash6;
            progressBar.Value = 80d;
            await Task.Delay(300);

            DialogResult = false;
            Close();
        }

        /// <summary>
        /// UpgradeRequired is cleared and saved even when Upgrade throws, so a failed upgrade is
        /// not retried on the next start.
        /// </summary>
        private static void UpgradeSettings() {
            if (!WpsGoWifi.Properties.Settings.Default.UpgradeRequired) {
                return;
            }
            try {
                WpsGoWifi.Properties.Settings.Default.Upgrade();
            } catch (Exception ex) {
                Logger.WriteLog("Startup", LOG_LEVEL.LL_ERROR_LOG, "Failed to upgrade setting: " + ex);
            }
            WpsGoWifi.Properties.Settings.Default.UpgradeRequired = false;
            WpsGoWifi.Properties.Settings.Default.Save();
        }
    }
}
