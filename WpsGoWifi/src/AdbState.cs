namespace WpsGoWifi
{
    /// <summary>
    /// other = 0 is the value of an AdbState that was never set.
    /// </summary>
    internal enum AdbState
    {
        other = 0,
        offline = 1,
        device = 2,
        unauthorized = 3,
        recovery = 4,
        sideload = 5,
        host = 6
    }
}
