/*
 * Runs the WPF application as a single instance. A named system mutex, created already owned when
 * the class initializes, decides whether this process goes on or shuts down with exit code 1. The
 * process that wins hooks unhandled exceptions, picks a UI culture from marker files, switches to
 * explicit shutdown and subscribes to the two GlobalEvent mutex events. It then shows the splash
 * dialog modally and, once that closes, the main window. Later, GlobalEvent can ask it to release
 * the mutex and either quit or start a fresh copy of itself.
 */
using System;
using System.Windows;
using System.Threading;
using System.Globalization;
using WpsGoWifi.Tools;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace WpsGoWifi
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Asked to be owned from the start. If another process already holds the name, ownership
        /// is not granted, and the zero-timeout WaitOne in Application_OnStartup then fails.
        /// </summary>
        private static Mutex mutex = new Mutex(true, "{F304605E-CE2C-4F23-9476-201C928C20F3}");

        private void MainFunction(SplashScreenWin splash)
        {
            try
            {
                // Show returns at once. With explicit shutdown mode, the process then lives on the
                // dispatcher loop until something calls Shutdown.
                MainWindow main = new MainWindow();
                main.Show();
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc);
                WpsGoWifi.Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "Unhandled app error:\n" + exc);
                // With explicit shutdown mode nothing else would end the windowless app, which
                // holds the mutex and turns every new start away.
                Shutdown(-1);
            }
        }

        private void Application_OnStartup(object sender, StartupEventArgs e)
        {
            // Logged before the mutex check, so a rejected second instance still leaves a startup
            // line.
            WpsGoWifi.Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Scan2PC start " + SystemInfo.GetVersionInfo());
            try
            {
                // A mutex is re-entrant, so the owning process gets true at once. With
                // TimeSpan.Zero, a process that does not own it gets false without blocking.
                if (mutex.WaitOne(TimeSpan.Zero, true))           // allow multi-instance for debugger
                {
                    AppDomain.CurrentDomain.UnhandledException += HandleOtherExceptions;

                    // Marker files are looked up relative to the current working directory, and
                    // the first match in this order wins. For example, with both ja.txt and
                    // zh-CN.txt present the result is ja-JP, and zh-TW.txt is tried before
                    // zh-CN.txt. With no marker file, the system UI culture stays.
                    CultureInfo user_culture = null;
                    if (File.Exists("en.txt") || File.Exists("en-US.txt"))
                    {
                        user_culture = new CultureInfo("en-US");            // global change to English
                    }
                    else if (File.Exists("ja.txt") || File.Exists("ja-JP.txt"))
                    {
                        user_culture = new CultureInfo("ja-JP");            // global change to Japanese
                    }
                    else if (File.Exists("zh-TW.txt"))
                    {
                        user_culture = new CultureInfo("zh-TW");
                    }
                    else if (File.Exists("zh-CN.txt"))
                    {
                        user_culture = new CultureInfo("zh-CN");
                    }
                    else if (File.Exists("de.txt") || File.Exists("de-DE.txt"))
                    {
                        user_culture = new CultureInfo("de-DE");
                    }
                    else if (File.Exists("es.txt") || File.Exists("es-ES.txt"))
                    {
                        user_culture = new CultureInfo("es-ES");
                    }
                    else if (File.Exists("fr.txt") || File.Exists("fr-FR.txt"))
                    {
                        user_culture = new CultureInfo("fr-FR");
                    }
                    else if (File.Exists("it.txt") || File.Exists("it-IT.txt"))
                    {
                        user_culture = new CultureInfo("it-IT");
                    }
                    else if (File.Exists("ko.txt") || File.Exists("ko-KR.txt"))
                    {
                        user_culture = new CultureInfo("ko-KR");
                    }

                    if (user_culture != null)
                    {
                        // Only the UI culture changes, which drives resource lookup;
                        // CurrentCulture, used for number and date formatting, is left as the
                        // system set it.
                        CultureInfo.CurrentUICulture = user_culture;
                        WpsGoWifi.Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "Startup locale override: " + CultureInfo.CurrentUICulture.Name);
                    }
                    else
                    {
                        WpsGoWifi.Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "Startup locale: " + CultureInfo.CurrentUICulture.Name);
                    }
                    WpsGoWifi.Logger.WriteLog("Startup", LOG_LEVEL.LL_TRACE_LOG, "System info: " + SystemInfo.GetOSInfo());

                    // Under the default OnLastWindowClose mode, closing the splash, the only
                    // window so far, would end the app before MainFunction opens the main window.
                    Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;     // for seeral dialogs

                    // Subscribed before any window exists, so a window can raise these events from
                    // its first moment.
                    GlobalEvent.OnFreeMutex += GlobalEvent_OnFreeMutex;
                    GlobalEvent.OnFreeMutexAndRestart += GlobalEvent_OnFreeMutexAndRestart;

                    SplashScreenWin splash = new SplashScreenWin();
                    // ShowDialog blocks until the splash closes; only after that is the main
                    // window built.
                    splash.ShowDialog();
                    MainFunction(splash);
                }
                else
                {
                    if (Debugger.IsAttached)                        // allow multi-instance for debugger
                    {
                        mutex.ReleaseMutex();
                        mutex.Dispose();
                    }
                    WpsGoWifi.Logger.WriteLog("Startup", LOG_LEVEL.LL_SUB_FUNC, "Not getting mutex, will close.");
                    // Exit code 1 marks the second-instance case, apart from the -1 used for
                    // errors.
                    this.Shutdown(1);
                }
            }
            catch (Exception exc)
            {
                WpsGoWifi.Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "Not getting mutex, error: " + exc);
                Shutdown(-1);
            }
        }

        private void GlobalEvent_OnFreeMutexAndRestart(object sender, EventArgs e)
        {
            // The mutex is released and disposed first, so the new process started below can take
            // it.
            mutex.ReleaseMutex();
            mutex.Dispose();
            try
            {

                ProcessStartInfo Info = new ProcessStartInfo();
                // The hidden cmd runs choice with a single Y option, no prompt and Y as default
                // after a one-second timeout, which acts as a one-second delay. START then
                // launches the entry assembly; the empty quoted title keeps the quoted path from
                // being read as the window title.
                Info.Arguments = "/C choice /C Y /N /D Y /T 1 & START \"\" \"" + Assembly.GetEntryAssembly()?.Location + "\"";
                Info.WindowStyle = ProcessWindowStyle.Hidden;
                Info.CreateNoWindow = true;
                Info.FileName = "cmd.exe";
                Process.Start(Info);
            }
            catch (Exception exc)
            {
                // If the start fails, only the message is shown; this process is still ended
                // below, so no new copy runs.
                MessageBox.Show(exc.Message);
            }
            Process.GetCurrentProcess().Kill();
            Shutdown(0);
        }

        private void GlobalEvent_OnFreeMutex(object sender, EventArgs e)
        {
            // Unlike the restart path, the mutex is released but not disposed before the normal
            // exit.
            mutex.ReleaseMutex();
            Shutdown(0);
        }

        private void HandleOtherExceptions(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception, so ToString is the fallback text.
            string message = (e.ExceptionObject as Exception)?.Message ?? e.ExceptionObject.ToString();
            MessageBox.Show(message, WpsGoWifi.Properties.Resources.TitleMessage, MessageBoxButton.OK, MessageBoxImage.Warning);
            WpsGoWifi.Logger.WriteLog("Startup", LOG_LEVEL.LL_SERIOUS_ERROR, "HandleOtherExceptions, error: " + message);
            mutex.ReleaseMutex();
            Shutdown(-1);
        }
    }
}
