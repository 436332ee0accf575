namespace WpsGoWifi
{
    /// <summary>
    /// Marks the bodies a Packet can carry.
    /// </summary>
    public interface IBody
    {
    }
}
