/*
 * Defines the JSON messages exchanged with the hub. The WpsGoPacket factories make every outgoing
 * message: a CONNECT packet that carries a constant key, and SENDDATA packets whose Data is a
 * SendData naming the pen and the request type. Commands for the pen itself go through
 * CreateToPenPacket, which turns a ToPenRequest into a string inside ConnectDevice.Data, so it
 * travels as JSON text inside JSON. Replies are read as DeviceResponse, whose Data string holds a
 * DeviceReturnData, and device details are read as WpsGoDeviceInfo.
 */
using Newtonsoft.Json;
using System;

namespace WpsGoWifi
{
    /// <summary>
    /// By default these numbers are what goes out as Type in a ToPenRequest and what is read back
    /// as Type in a DeviceReturnData, so each value must match the pen's numbering.
    /// </summary>
    internal enum PenRequestType
    {
        GetDeviceInfo = 0,
        SetLanguage = 1,
        SetHandDirection = 2,
        Scan = 3,
        GetBattery = 4,
        ButtonPressed = 5,
        PointerPressed = 6
    }
    class WpsGoPacket
    {
        /// <summary>
        /// Sent as Data of the CONNECT packet; the server's reply to that packet supplies the
        /// connection id that WpsGoClient uses afterwards.
        /// </summary>
        private const string CONNECT_DATA = "YOUR_HUB_AUTH_KEY";
        public ClientType ClientType;
        public WpsGoCommand Command;
        public string ConnectionID;
        public object Data;

        /// <summary>
        /// Private, so packets can only be made through the factory methods below.
        /// </summary>
        private WpsGoPacket()
        {

        }
        /// <summary>
        /// ConnectionID is empty because the id is only known from the reply to this packet.
        /// </summary>
        public static WpsGoPacket CreateConnectPacket()
        {
            WpsGoPacket packet = new WpsGoPacket
            {
                ClientType = ClientType.APP,
                Command = WpsGoCommand.CONNECT,
                ConnectionID = "",
                Data = CONNECT_DATA
            };
            return packet;
        }

        /// <summary>
        /// For find, pair, unpair and heartbeat, DeviceConnect.Data stays an empty string because
        /// these carry no ToPenRequest.
        /// </summary>
        public static WpsGoPacket CreateFindPacket(string connectionId, string penId)
        {
            SendData data = new SendData(penId, RequestType.APP_FIND);
            WpsGoPacket packet = new WpsGoPacket
            {
                ClientType = ClientType.APP,
                Command = WpsGoCommand.SENDDATA,
                ConnectionID = connectionId,
                Data = data
            };
            return packet;
        }
        public static WpsGoPacket CreatePairPacket(string connectionId, string penId)
        {
            SendData data = new SendData(penId, RequestType.APP_PAIR);
            WpsGoPacket packet = new WpsGoPacket
            {
                ClientType = ClientType.APP,
                Command = WpsGoCommand.SENDDATA,
                ConnectionID = connectionId,
                Data = data
            };
            return packet;
        }
        public static WpsGoPacket CreateUnPairPacket(string connectionId, string penId)
        {
            SendData data = new SendData(penId, RequestType.APP_UNPAIR);
            WpsGoPacket packet = new WpsGoPacket
            {
                ClientType = ClientType.APP,
                Command = WpsGoCommand.SENDDATA,
                ConnectionID = connectionId,
                Data = data
            };
            return packet;
        }
        /// <summary>
        /// The heartbeat is an APP_LONG_POOLING request; WpsGoClient sends it from its timer and
        /// treats a failed reply as the pen being gone.
        /// </summary>
        public static WpsGoPacket CreateHeartbeatPacket(string connectionId, string penId)
        {
            SendData data = new SendData(penId, RequestType.APP_LONG_POOLING);
            WpsGoPacket packet = new WpsGoPacket
            {
                ClientType = ClientType.APP,
                Command = WpsGoCommand.SENDDATA,
                ConnectionID = connectionId,
                Data = data
            };
            return packet;
        }

        public static WpsGoPacket CreateDeviceInfoPacket(string connectionId, string penId)
        {
            ToPenRequest tpr = new ToPenRequest
            {
                Type = PenRequestType.GetDeviceInfo//0
            };
            return CreateToPenPacket(connectionId, penId, tpr);
        }
        public static WpsGoPacket CreateBatteryPacket(string connectionId, string penId)
        {
            ToPenRequest tpr = new ToPenRequest
            {
                Type = PenRequestType.GetBattery//4
            };
            return CreateToPenPacket(connectionId, penId, tpr);
        }
        public static WpsGoPacket CreateSetLanguagePacket(string connectionId, string penId, int languageId)
        {
            ToPenRequest tpr = new ToPenRequest
            {
                Type = PenRequestType.SetLanguage, //1
                Value = languageId
            };
            return CreateToPenPacket(connectionId, penId, tpr);
        }

        /// <summary>
        /// WpsGoClient reads the pen's answer back with the same mapping, taking 0 as right hand.
        /// </summary>
        public static WpsGoPacket CreateSetHandPacket(string connectionId, string penId, bool isRightHand)
        {
            ToPenRequest tpr = new ToPenRequest
            {
                Type = PenRequestType.SetHandDirection, //2
                Value = isRightHand ? 0 : 1 //0: right hand, 1: left hand
            };
            return CreateToPenPacket(connectionId, penId, tpr);
        }

        /// <summary>
        /// Wraps a pen command in an APP_SEND_TO_DEVICE request. An OK reply to it keeps
        /// WpsGoClient waiting until the pen answers in a broadcast.
        /// </summary>
        private static WpsGoPacket CreateToPenPacket(string connectionId, string penId, ToPenRequest tpr)
        {
            SendData data = new SendData(penId, RequestType.APP_SEND_TO_DEVICE, tpr);
            WpsGoPacket packet = new WpsGoPacket
            {
                ClientType = ClientType.APP,
                Command = WpsGoCommand.SENDDATA,
                ConnectionID = connectionId,
                Data = data
            };
            return packet;
        }
    }

    class ToPenRequest
    {
        public PenRequestType Type;
        /// <summary>
        /// Nullable so requests without a value, such as GetDeviceInfo and GetBattery, carry null.
        /// SendData serializes with default settings, so the text still contains "Value":null.
        /// </summary>
        public int? Value;
    }

    class ConnectDevice
    {
        public string Id;

        public string Data;
    }

    class SendData
    {
        public RequestType Request;
        public ConnectDevice DeviceConnect;

        /// <summary>
        /// Data starts as an empty string and is replaced by the request's JSON text when one is
        /// given; for example, a battery request gives Data {"Type":4,"Value":null}.
        /// </summary>
        public SendData(string penId, RequestType requestType, ToPenRequest request = null)
        {
            Request = requestType;
            DeviceConnect = new ConnectDevice
            {
                Id = penId,
                Data = ""
            };
            if (request != null)
            {
                DeviceConnect.Data = JsonConvert.SerializeObject(request);
            }
        }
    }

    /// <summary>
    /// Read from the raw text of both SENDDATA_RETURN and SVR_BOARDCAST messages. ConnectionID is
    /// compared with the client's id only for broadcasts, and Data is a JSON string that
    /// ParseWpsGoReturnData decodes again.
    /// </summary>
    class DeviceResponse
    {
        public string ConnectionID;
        public WpsGoCommand Command;
        public RequestType Request;
        public string DeviceId;
        public DeviceReturnCode Code; // e.g. DEVICE_CONNECTED, OK...
        public string Data;
    }
    class DeviceReturnData
    {
        public PenRequestType Type;
        /// <summary>
        /// Typed object because its JSON form depends on Type; WpsGoClient turns it back into text
        /// with ToString and parses that according to Type.
        /// </summary>
        public object Value;
    }
    /// <summary>
    /// Used both as the parsed device details and as the DeviceInfo event's args; WpsGoClient
    /// stores only DeviceModel and FirmwareVer in its own properties.
    /// </summary>
    class WpsGoDeviceInfo : EventArgs
    {
        public string DeviceModel;
        public string FirmwareVer;
        public string AppVer;
        public int ScanLang;
        public int RightHand;
    }
}
