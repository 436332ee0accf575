/*
 * Turns Windows power events into a suspend callback and a delayed, retried resume callback.
 * HookPowerEvents subscribes the handler to SystemEvents.PowerModeChanged, and UnhookPowerEvents
 * removes it and cancels any pending reconnect. Each Resume that follows a seen Suspend installs a
 * fresh CancellationTokenSource, so a later Resume, a Suspend or an unhook cancels the running
 * reconnect loop. ResumeReconnectAsync reports failures and cancellation through the log instead
 * of throwing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Elapsed = System.Timers.ElapsedEventArgs;

namespace WpsGoWifi.Tools
{
    /// <summary>
    /// Calls _onSuspend once on sleep. After wake it retries _onResumeOnce up to three times,
    /// cancelling any earlier resume attempt.
    /// </summary>
    class PowerModeChangedHelper
    {
        /// <summary>
        /// 0 means no pending Suspend and 1 means a Suspend was handled but its Resume not yet.
        /// Changed only through Interlocked.Exchange, so two events cannot both win the same
        /// transition.
        /// </summary>
        int _isSuspending = 0;
        /// <summary>
        /// Always taken out with Interlocked.Exchange before it is cancelled and disposed, so only
        /// one caller ever gets a given source back and disposes it.
        /// </summary>
        CancellationTokenSource _resumeCts;

        private readonly Func<bool> _onSuspend;                 
        private readonly Func<Task<bool>> _onResumeOnce;          

        public PowerModeChangedHelper(Func<bool> onSuspend, Func<Task<bool>> onResumeOnce)
        {
            // Null callbacks become ones that report success, so a null onResumeOnce ends the
            // reconnect loop after its first try.
            _onSuspend = onSuspend ?? (() => true);
            _onResumeOnce = onResumeOnce ?? (async () => await Task.FromResult(true));
        }

        public void HookPowerEvents()
        {
            SystemEvents.PowerModeChanged += this.OnPowerModeChanged;
        }

        public void UnhookPowerEvents()
        {
            SystemEvents.PowerModeChanged -= this.OnPowerModeChanged;
            // Cancelling stops a running loop at its next delay or token check. _isSuspending is
            // left as it is.
            var cts = Interlocked.Exchange(ref _resumeCts, null);
            cts?.Cancel();
            cts?.Dispose();
        }

        private void OnPowerModeChanged(object s, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                // The flag makes repeated Suspend events act once, and makes Resume act only after
                // a Suspend that was seen.
                if (Interlocked.Exchange(ref _isSuspending, 1) == 0)
                {
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "PowerModeChanged: Suspend");
                    var oldCts = Interlocked.Exchange(ref _resumeCts, null);
                    oldCts?.Cancel(); oldCts?.Dispose();

                    try
                    {
                        _onSuspend();
                    }
                    catch (Exception ex)
                    {
                        WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "PowerModeChanged: _onSuspend error " + ex?.ToString());
                    }
                }
            }
            else if (e.Mode == PowerModes.Resume)
            {
                if (Interlocked.Exchange(ref _isSuspending, 0) == 1)
                {
                    WriteLog(LOG_LEVEL.LL_SUB_FUNC, "PowerModeChanged: Resume");
                    var newCts = new CancellationTokenSource();
                    var oldCts = Interlocked.Exchange(ref _resumeCts, newCts);
                    oldCts?.Cancel(); oldCts?.Dispose();

                    // Fire and forget, because SystemEvents expects a void handler.
                    // ResumeReconnectAsync catches its own exceptions.
                    ResumeReconnectAsync(newCts.Token);
                }
            }
        }

        private async Task ResumeReconnectAsync(CancellationToken token)
        {
            try
            {
                // Gives the hardware time to come back before the first try.
                await Task.Delay(1500, token);

                int tryTime = 0;
                while (tryTime < 3)
                {
                    // Cancellation can also arrive here, while _onResumeOnce was running, because
                    // the callback itself is not given the token.
                    token.ThrowIfCancellationRequested();

                    bool rel = false;
                    try
                    {
                        // A thrown exception leaves rel false, so it counts as a failed try and
                        // gets the same back-off.
                        rel = await _onResumeOnce();
                    }
                    catch (Exception ex)
                    {
                        WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "PowerModeChanged: ResumeReconnectAsync _onResumeOnce error " + ex?.ToString());
                    }

                    if (rel == true)
                    {
                        WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Resume reconnect successful.");
                        break;
                    }
                    else
                    {
                        // Back-off waits of 500, 1000 and 2000 ms. The delay also follows the last
                        // failed try, before the loop ends.
                        await Task.Delay(500 * (1 << tryTime), token);
                        // If all three tries fail, tryTime goes 0, 1, 2, 3 after waits of 500,
                        // 1000 and 2000 ms. With the first 1500 ms delay, that is 5000 ms of
                        // waiting plus the time the callbacks take.
                        tryTime++;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Reached from the first delay, a back-off delay or the check at the top of the
                // loop.
                WriteLog(LOG_LEVEL.LL_SUB_FUNC, "Resume reconnect canceled.");
            }
            catch (Exception ex)
            {
                WriteLog(LOG_LEVEL.LL_SERIOUS_ERROR, "Resume reconnect error: " + ex?.ToString());
            }
        }

        private static void WriteLog(LOG_LEVEL level, string log)
        {
            Logger.WriteLog("PowerModeChangedHelper", level, log);
        }
    }
}
