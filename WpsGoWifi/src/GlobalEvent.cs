using System;
using WpsGoWifi.Properties;

namespace WpsGoWifi
{
    /// <summary>
    /// App-wide state and notifications: how the pen is connected now, how it should be connected
    /// next time, and the close, mutex and reconnect requests that windows pass to each other.
    /// </summary>
    public static class GlobalEvent
    {
        public static ConnectType CurrentConnectType { get; set; } = ConnectType.None;

        /// <summary>
        /// Kept in Settings.LastConnectType, so the choice outlives the run; None means ask.
        /// </summary>
        public static ConnectType PreferredConnectType
        {
            get { return (ConnectType)Settings.Default.LastConnectType; }
            set { Settings.Default.LastConnectType = (int)value; }
        }

        public static bool CanDictionaryProcessUrl { get; set; } = true;

        public static event EventHandler OnCloseApp;
        public static event EventHandler OnFreeMutex;
        public static event EventHandler OnFreeMutexAndRestart;
        public static event EventHandler OnAskReconnect;

        public static void CloseApp()
        {
            OnCloseApp?.Invoke(null, EventArgs.Empty);
        }

        public static void FreeMutex()
        {
            OnFreeMutex?.Invoke(null, EventArgs.Empty);
        }

        public static void FreeMutexAndRestart()
        {
            OnFreeMutexAndRestart?.Invoke(null, EventArgs.Empty);
        }

        public static void AskReconnect()
        {
            OnAskReconnect?.Invoke(null, EventArgs.Empty);
        }
    }
}
