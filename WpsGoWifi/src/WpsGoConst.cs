using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WpsGoWifi
{
    public enum Message
    {
        /// <summary>
        /// A status reply carries no msgType.
        /// </summary>
        None = 0,
        /// <summary>
        /// Implicit members count up from 100: HomeKey 101, DeviceInfo 102, Battery 103,
        /// SetLanguage 104.
        /// </summary>
        ScanResult = 100,
        HomeKey,
        DeviceInfo,
        Battery,
        SetLanguage,
        SetDirection,
        SetAutoShutdown,
        SetAutoSleep,
        SetUiLanguage,
        BatteryLow = 108,
        Success = 200,
        PenDisconnect = 404,
        ClientDisconnect = 405
    }

    public enum ResponseCode
    {
        Success = 8000,
        Error = 8004,
        Disconnected = 9002,
        InvalidParameter = 9005
    }

    /// <summary>
    /// Member names are the JSON values. Renaming one changes what is sent and read.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    internal enum RequestType
    {
        APP_FIND,
        APP_PAIR,
        APP_UNPAIR,
        APP_LONG_POOLING,
        APP_SEND_TO_DEVICE,
        DEVICE_CONNECT,
        DEVICE_DISCONNECT,
        DEVICE_LONG_POOLING,
        DEVICE_SEND_TO_APP,
        DEVICE_UNPAIR,
        SVR_BOARDCAST
    }


    /// <summary>
    /// Serialized as the strings "Pen" or "APP".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum ClientType
    {
        Pen,
        APP
    }
}
