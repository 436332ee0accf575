namespace WpsGoWifi
{
    internal enum UsbComCmdType
    {
        /// <summary>
        /// Implicit values follow: SerialNumber 81 through LeaveApp 89. EnterApp is set to 96.
        /// </summary>
        OCR = 80,
        SerialNumber,
        VersionNumber,
        BtnADown,
        BtnAUp,
        BtnBDown,
        BtnBUp,
        GetDirection,
        SetDirection,
        LeaveApp,
        EnterApp = 96,
        ComControl
    }
}
