/*
 * A modal step that waits for a USB pen to become reachable and then ends itself. The constructor
 * registers the first window as the static instance, resets the shared guards and starts a
 * thread-pool timer. Each timer tick passes through PollOnceSafe and ScheduleReconcile into
 * ReconcileAsync, which checks UsbComClientManager. AskToLeave is the single exit: it trips a
 * one-shot flag, tears down the timer and token source, closes the window on its dispatcher and
 * raises AppEntered. Device removal also leads to AskToLeave. All of this state is static, so only
 * one session is active at a time.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WpsGoWifi.Connect
{
    /// <summary>
    /// Interaction logic for TeachEnterAppWindow.xaml
    /// </summary>
    public partial class TeachEnterAppWindow : Window
    {
        /// <summary>
        /// Interval for polling USB/pen status
        /// </summary>
        private static readonly TimeSpan _pollInterval = TimeSpan.FromSeconds(5);
        
        // Reentrancy guard so only one reconcile runs at a time
        private static int _reconcileQueued = 0;
        
        // One-shot guard to prevent repeated CloseWindow/ContentClosed calls
        private static int _closingTriggered = 0;

        /// <summary>
        /// The live window, or null. The constructor sets it and Closing clears it, so a later
        /// window can take over.
        /// </summary>
        private static TeachEnterAppWindow instance;
        /// <summary>
        /// Raised with a null sender from AskToLeave, once per session because of the
        /// _closingTriggered guard.
        /// </summary>
        public static event EventHandler AppEntered;

        /// <summary>
        /// Timer for polling USB/pen status from a worker thread
        /// </summary>
        private static System.Threading.Timer _pollTimer;

        /// <summary>
        /// Cancels pending reconcile work; AskToLeave cancels it and the constructor replaces it.
        /// </summary>
        private static CancellationTokenSource _cts;

        /// <summary>
        /// Determines whether to close the TeachEnterAppWindow
        /// </summary>
        /// <returns>Should always return true</returns>
        public static bool AskToLeave()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... AskToLeave");
            
            // Trip the one-shot guard; if already tripped, bail
            if (Interlocked.Exchange(ref _closingTriggered, 1) == 1)
            {
                // A repeated call still reports true but does nothing more, so AppEntered fires
                // once per session.
                return true;
            }

            // Stop the poll timer
            try
            {
                // The timer and token are swapped out atomically, so concurrent callers, such as
                // the timer thread and the DeviceRemoved handler, never dispose the same object
                // twice.
                var timer = Interlocked.Exchange(ref _pollTimer, null);
                try { timer?.Dispose(); } catch { }

                var cts = Interlocked.Exchange(ref _cts, null);
                try { cts?.Cancel(); cts?.Dispose(); } catch { }
            }
            catch { }

            // Close the window on the UI thread
            var win = instance;
            if (win != null)
            {
                // BeginInvoke is used because AskToLeave can run on a thread-pool thread from
                // ReconcileAsync, and Close must run on the window's own thread.
                win.Dispatcher.BeginInvoke(new Action(() =>
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... win.Close");
                    // This skips the call if the window has not loaded yet or has already closed.
                    if (win.IsLoaded)
                    {
                        win.Close();
                    }
                }));
            }

            // Fire event for the rest of the teach flow
            AppEntered?.Invoke(null, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// A second window created while one is live closes itself after Loaded and leaves the
        /// shared state untouched.
        /// </summary>
        public TeachEnterAppWindow()
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... new instance");

            if (instance != null)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... instance already exists, closing this new window");
                this.Loaded += (_, __) => { try { Close(); } catch { } };
                return;
            }

            instance = this;

            // Reset guards (matters across repeated sessions)
            Interlocked.Exchange(ref _closingTriggered, 0);
            // Both flags return to 0 so a new session can poll and close again after an earlier
            // session tripped them.
            Interlocked.Exchange(ref _reconcileQueued, 0);
            
            var oldCts = Interlocked.Exchange(ref _cts, null);
            try { oldCts?.Cancel(); oldCts?.Dispose(); } catch { }
            // Any token from an earlier session is cancelled first, so its reconcile tasks stop
            // before this session's source replaces it.
            _cts = new CancellationTokenSource();

            InitializeComponent();

            Closing += TeachEnterAppWindow_Closing;
            UsbComClientManager.DeviceRemoved += UsbComClientManager_DeviceRemoved;
            
            // The first poll fires immediately rather than after the 5-second interval.
            StartPolling();
        }

        /// <summary>
        /// Starts polling for USB/pen status changes from a worker thread
        /// </summary>
        public static void StartPolling()
        {
            // After AskToLeave the timer is null, so a new session builds a fresh timer; otherwise
            // the existing timer is rearmed to fire now.
            if (_pollTimer == null)
            {
                _pollTimer = new System.Threading.Timer(_ => PollOnceSafe(), null, TimeSpan.Zero, _pollInterval);
            }
            else
            {
                _pollTimer.Change(TimeSpan.Zero, _pollInterval);
            }
        }

        /// <summary>
        /// Runs on the timer's thread and swallows every exception, so a failing poll cannot escape
        /// the timer callback.
        /// </summary>
        private static void PollOnceSafe()
        {
            try
            {
                if (Volatile.Read(ref _closingTriggered) == 1)
                {
                    return;
                }
                ScheduleReconcile();
            }
            catch { }
        }

        /// <summary>
        /// Only one reconcile is in flight at a time. A tick that arrives while one is running is
        /// dropped, not queued, and the next tick retries.
        /// </summary>
        private static void ScheduleReconcile(TimeSpan? debounce = null)
        {
            if (Volatile.Read(ref _closingTriggered) == 1)
            {
                return;
            }

            if (Interlocked.Exchange(ref _reconcileQueued, 1) == 1)
            {
                return;
            }

            // With no token source this falls back to an uncancellable token.
            var token = _cts?.Token ?? CancellationToken.None;

            // Run slow work on a thread pool thread
            Task.Run(async () =>
            {
                try
                {
                    if (debounce.HasValue)
                    {
                        await Task.Delay(debounce.Value, token).ConfigureAwait(false);
                    }
                    await ReconcileAsync(token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    WriteLog(LOG_LEVEL.LL_TRACE_LOG, "Reconcile failed: " + ex);
                }
                finally
                {
                    // The flag is cleared whether the reconcile succeeded, was cancelled or threw,
                    // which lets the next tick schedule again.
                    Interlocked.Exchange(ref _reconcileQueued, 0);
                }
            }, token);
        }

        /// <summary>
        /// There are three outcomes: no connection ends the step, device info received ends it
        /// after requesting the version, and no device info yet leaves the window open for the next
        /// tick.
        /// </summary>
        private static async Task ReconcileAsync(CancellationToken token)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... ReconcileAsync");
            token.ThrowIfCancellationRequested();

            if (!UsbComClientManager.IsConnected)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... ReconcileAsync: Not connected, waiting for device.");
                AskToLeave();
                return;
            }

            // We have a device connection, now get device info
            await UsbComClientManager.RequestDeviceInfo().ConfigureAwait(false);
            
            if (UsbComClientManager.IsGetDeviceInfo)
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... ReconcileAsync: Device info received.");
                UsbComClientManager.AskForVersionNumber();
                AskToLeave();
            }
            else
            {
                WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... ReconcileAsync: Device info not yet received.");
            }
        }

        /// <summary>
        /// Unsubscribing keeps the static DeviceRemoved event from holding this window, and
        /// clearing instance lets a new window register.
        /// </summary>
        private void TeachEnterAppWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... TeachEnterAppWindow_Closing");
            try { UsbComClientManager.DeviceRemoved -= UsbComClientManager_DeviceRemoved; } catch { }
            instance = null;
        }

        private void UsbComClientManager_DeviceRemoved(object sender, EventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... UsbComClientManager_DeviceRemoved");
            AskToLeave();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            WriteLog(LOG_LEVEL.LL_TRACE_LOG, "TeachEnterAppWindow ... btnOK_Click");
            // This path goes through Closing but not through AskToLeave, so AppEntered is not
            // raised from here.
            Close();
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("TeachEnterAppWindow", level, log);
        }
    }
}
