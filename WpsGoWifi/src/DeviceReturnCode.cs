using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WpsGoWifi
{
    /// <summary>
    /// Serialized by member name, so renaming a member changes the JSON text. An unknown name fails
    /// to deserialize.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum DeviceReturnCode
    {
        SUCCESS,
        APP_UNPAIRED,
        APP_NOT_PAIRED,
        DEVICE_CONNECTED,
        DEVICE_DISCONNECTED,
        APP_DATA_FROM_DEVICE,
        DEVICE_NOT_FOUND,
        DEVICE_NOT_CONNECTED,
        DEVICE_UNPAIRED,
        DEVICE_IS_PAIRED_BY_OTHER_APP,
        PARAM_ERROR,
        OK
    }
}
