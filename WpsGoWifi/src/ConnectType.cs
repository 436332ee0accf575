namespace WpsGoWifi
{
    /// <summary>
    /// Stored as an int in LastConnectType, so the numbers must stay fixed.
    /// </summary>
    public enum ConnectType
    {
        None = 0,
        WebSocket = 1,
        ADB = 2,
        WpsGO = 3,
        UsbCom = 4
    }
}
