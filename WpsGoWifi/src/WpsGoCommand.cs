using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace WpsGoWifi
{
    /// <summary>
    /// Written and read by member name, so the names themselves are the values sent.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    internal enum WpsGoCommand
    {
        CONNECT,
        CONNECT_RETURN,
        SENDDATA,
        SENDDATA_RETURN,
        SVR_BOARDCAST
    }
}
