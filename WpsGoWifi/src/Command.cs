namespace WpsGoWifi
{
    public enum Command
    {
        Heatbeat = 1,
        /// <summary>
        /// Later members count up: Message 31, Bind 32, GetConnectedClient 33, UnBind 34,
        /// Disconnect 35. Inserting one shifts them.
        /// </summary>
        Register = 30,
        Message,
        Bind,
        GetConnectedClient,
        UnBind,
        Disconnect
    }
}
