namespace WpsGoWifi
{
    public struct BindBody : IBody
    {
        public string uid;
        public string penid;
    }

    public struct GetClientBody : IBody
    {
        public string penid;
    }

    public struct MessageBody : IBody
    {
        public string fromUid;
        public string toUid;
        public Message msgType;
        /// <summary>
        /// Typed as object so one body type can carry different payloads.
        /// </summary>
        public object text;
    }

    /// <summary>
    /// Every field is nullable, so an unset setting stays distinct from false or zero.
    /// </summary>
    public struct MessageText
    {
        public bool? direction;
        public int? uiLang;
        public int? scanLang;
        public int? timeType;
    }
    
    /// <summary>
    /// Values are option indexes, not minutes: Thirty is 2 and OneHour is 3.
    /// </summary>
    public enum ShutdownTime
    {
        Never = 0,
        Fifteen = 1,
        Thirty = 2,
        OneHour = 3
    }
    
    /// <summary>
    /// Values are option indexes, not minutes: Ten is 4.
    /// </summary>
    public enum SleepTime
    {
        Never = 0,
        One = 1,
        Three = 2,
        Five = 3,
        Ten = 4
    }

    public struct RegisterBody : IBody
    {
        public string uid;
        public int type;
    }
    

    public struct UsbBody : IBody
    {
        public string content;
    }
}
