using System;

namespace CommonLog
{
    /// <summary>
    /// Logs exceptions through WSLog once logEnviObj is set; never throws.
    /// </summary>
    public static class ExceptionHandler
    {
        public static EnviObj logEnviObj = null;

        public static void HandleException(string module, Exception ex)
        {
            try
            {
                if (logEnviObj != null && ex != null)
                {
                    WSLog.WriteLog(logEnviObj, module, LOG_LEVEL.LL_SERIOUS_ERROR, ex.ToString());
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
