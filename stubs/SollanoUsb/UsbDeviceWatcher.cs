// Stand-in for the vendor's Sollano USB watcher library (not served by a registry): reports USB
// device arrivals and removals, with their VID and PID, through WMI events.
using System;
using System.Management;
using System.Text.RegularExpressions;

namespace Sollano
{
    /// <summary>
    /// A USB device's product and vendor ids; equal when both match.
    /// </summary>
    public sealed class DeviceId : IEquatable<DeviceId>
    {
        public string PID { get; private set; }
        public string VID { get; private set; }

        public DeviceId(string pid, string vid)
        {
            PID = pid;
            VID = vid;
        }

        public bool Equals(DeviceId other)
        {
            return other != null && string.Equals(PID, other.PID, StringComparison.OrdinalIgnoreCase)
                && string.Equals(VID, other.VID, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => Equals(obj as DeviceId);

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(PID ?? "") ^ StringComparer.OrdinalIgnoreCase.GetHashCode(VID ?? "");
        }
    }

    public class UsbEventArgs : EventArgs
    {
        /// <summary>Null when the device id carries no VID and PID.</summary>
        public DeviceId Id { get; private set; }

        public UsbEventArgs(DeviceId id)
        {
            Id = id;
        }
    }

    public class UsbDeviceWatcher : IDisposable
    {
        private const string Query = "SELECT * FROM {0} WITHIN 1 WHERE TargetInstance ISA 'Win32_PnPEntity'";
        private readonly ManagementEventWatcher added;
        private readonly ManagementEventWatcher removed;

        public event EventHandler<UsbEventArgs> DeviceAdded;
        public event EventHandler<UsbEventArgs> DeviceRemoved;

        public UsbDeviceWatcher()
        {
            added = new ManagementEventWatcher(new WqlEventQuery(string.Format(Query, "__InstanceCreationEvent")));
            added.EventArrived += (s, e) => DeviceAdded?.Invoke(this, new UsbEventArgs(ParseId(e)));
            added.Start();
            removed = new ManagementEventWatcher(new WqlEventQuery(string.Format(Query, "__InstanceDeletionEvent")));
            removed.EventArrived += (s, e) => DeviceRemoved?.Invoke(this, new UsbEventArgs(ParseId(e)));
            removed.Start();
        }

        private static DeviceId ParseId(EventArrivedEventArgs e)
        {
            var instance = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            string deviceId = instance?["DeviceID"]?.ToString() ?? "";
            Match vid = Regex.Match(deviceId, @"VID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
            Match pid = Regex.Match(deviceId, @"PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
            return vid.Success && pid.Success ? new DeviceId(pid.Groups[1].Value, vid.Groups[1].Value) : null;
        }

        public void Dispose()
        {
            added.Stop();
            added.Dispose();
            removed.Stop();
            removed.Dispose();
        }
    }
}
