/*
 * Event argument types that carry pen and USB readings to handlers. The first seven set their
 * values once in a constructor and expose private setters, so a handler can read them but not
 * change them. The last three have public setters and no constructor; they are filled with object
 * initializers, and because one instance goes to every handler of an event, a change made by one
 * handler is seen by the ones after it.
 */
using System;

namespace WpsGoWifi
{
    public class ScanEventArgs : EventArgs
    {
        public string Text { get; private set; }

        public ScanEventArgs(string text)
        {
            Text = text;
        }
    }

    public class ButtonEventArgs : EventArgs
    {
        public int ButtonId { get; private set; }

        public ButtonEventArgs(int buttonId)
        {
            ButtonId = buttonId;
        }
    }

    public class BatteryEventArgs : EventArgs
    {
        public int Battery { get; private set; }

        public BatteryEventArgs(int battery)
        {
            Battery = battery;
        }
    }

    public class LanguageSetEventArgs : EventArgs
    {
        public int LanguageId { get; private set; }

        public LanguageSetEventArgs(int languageId)
        {
            LanguageId = languageId;
        }
    }

    /// <summary>
    /// One flag whose meaning depends on the event that raises it.
    /// </summary>
    public class BoolEventArgs : EventArgs
    {
        public bool Value { get; private set; }

        public BoolEventArgs(bool value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// A pen's reply with its device text, the message it answers and the link it came by.
    /// </summary>
    public class DeviceInfoEventArgs : EventArgs
    {
        public DeviceText Info { get; private set; }
        public Message MsgType { get; private set; }
        /// <summary>
        /// Lets a handler tell which link the reply arrived on when more than one is in use.
        /// </summary>
        public ConnectType From { get; private set; }

        public DeviceInfoEventArgs(DeviceText info, Message msgType, ConnectType from)
        {
            Info = info;
            MsgType = msgType;
            From = from;
        }
    }

    /// <summary>
    /// Pairs the command sent with the response code received and the link it came by.
    /// </summary>
    public class PenErrorEventArgs : EventArgs
    {
        public Command Cmd { get; private set; }
        public ResponseCode Code { get; private set; }
        public ConnectType From { get; private set; }

        public PenErrorEventArgs(Command cmd, ResponseCode code, ConnectType from)
        {
            Cmd = cmd;
            Code = code;
            From = from;
        }
    }

    /// <summary>
    /// Both fields start out null until the raiser sets them.
    /// </summary>
    public class UsbComSerialNumberInfo : EventArgs
    {
        public string SerialNumber { get; set; }
        public string Model { get; set; }
    }

    public class UsbComVersionNumberInfo : EventArgs
    {
        public string VersionNumber { get; set; }
    }

    public class UsbComDirectionInfo : EventArgs
    {
        /// <summary>
        /// The lower-case name is kept as it is, because bindings or handlers refer to it by this
        /// name.
        /// </summary>
        public bool isLeftHand { get; set; }
    }
}
