/*
 * Wraps a native text-sending library loaded from PPSW\PPSendWordMG.dll, keeping one service ID in
 * a static field. Init registers the app ID and stores the ID the library returns, SendWord sends
 * text through that ID, and Uninit releases it and resets it to 0.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WpsGoWifi
{
    /// <summary>
    /// 文字傳送library
    /// </summary>
    internal static class TextSender
    {
        //呼叫函示的回傳
        private const int RTN_SWMG_SUCCESS = 1;  //成功碼
        private const int RTN_SWMG_FAIL = 0x0C000000;  //失敗碼
        private const int RTN_SWMG_PARAM = RTN_SWMG_FAIL - 1;      //引數錯誤

        //using PPSendWord library
        private const string PPSendWord_Path = "PPSW\\PPSendWordMG.dll";
        /// <summary>
        /// Filled in by SWMG_Init and reset to 0 by Uninit; 0 means no service is open.
        /// </summary>
        private static uint serviceID = 0;

        #region PPSendWord library

        [DllImport(PPSendWord_Path, CharSet = CharSet.Unicode)]
        private static extern int SWMG_Init(ref uint pdwServiceID, StringBuilder szAppID, [MarshalAs(UnmanagedType.I1)] bool enableLog);

        [DllImport(PPSendWord_Path)]
        private static extern int SWMG_UnInit(uint dwServiceID);

        [DllImport(PPSendWord_Path)]
        private static extern int SWMG_Send(uint dwServiceID, [MarshalAs(UnmanagedType.LPWStr)]String lpszwData, uint uSize, bool bTail);

        /// <summary>
        /// Fills the buffer with an ANSI string, so the caller must give it enough capacity.
        /// </summary>
        [DllImport(PPSendWord_Path)]
        private static extern bool SWMG_GetVer([MarshalAs(UnmanagedType.LPStr)]StringBuilder pszVersion);

        #endregion

        public static bool Init(bool enableLog)
        {
            // 筆程式進入點

            //Service ID初始化、連線
            StringBuilder szAPPID = new StringBuilder(260);
            szAPPID.Append("WPSWiFi");
            // The library writes the new service ID back through the ref argument; any return
            // other than 1 is treated as failure.
            int rtn = SWMG_Init(ref serviceID, szAPPID, enableLog);
            if (RTN_SWMG_SUCCESS != rtn)
            {
                return false;
            }
            return true;
        }

        public static void Uninit()
        {
            // 程式退出點
            if (serviceID == 0)
            {
                return;
            }

            SWMG_UnInit(serviceID);
            serviceID = 0;
        }

        public static string GetVersion()
        {
            // The 260-character capacity is the buffer the native call writes the version into.
            StringBuilder szVersion = new StringBuilder(260);
            SWMG_GetVer(szVersion);
            return szVersion.ToString();
        }

        /// <summary>
        /// 文字傳送
        /// </summary>
        /// <param name="inputStrSend">欲傳的文字</param>
        public static void SendWord(string inputStrSend)
        {
            if (string.IsNullOrEmpty(inputStrSend))
            {
                return;
            }
            //慘過滲入的帶入參數一定有「\r」且會直接送出，所以在送出前先把「\r」消掉
            inputStrSend = inputStrSend.Replace("\r", String.Empty);
            bool bTail = true;                  //決定是否是最終傳送值
            // The length passed is the count of UTF-16 chars after the "\r" removal, not a byte
            // count.
            SWMG_Send(serviceID, inputStrSend, (uint)inputStrSend.Length, bTail);
        }
    }
}
