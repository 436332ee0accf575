namespace WpsGoWifi
{
    /// <summary>
    /// None = 0 is the value of a HardwareKeys that was never set.
    /// </summary>
    internal enum HardwareKeys
    {
        None = 0,
        Dot = 0,
        Enter = 1,
        Space = 2,
        Tab = 3,
        Undo = 4,
        Redo = 5
    }
}
