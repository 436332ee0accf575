// Stand-in for the analytics service's tracker that 004's MatomoAnalytics calls: nothing is sent;
// every call answers that it was not sent.
namespace WpsGoWifi.Tools
{
    public enum TrackerExcptionType
    {
        Normal,
        OtherException,
        ArgumentExcption
    }

    public class TrackerResult
    {
        public TrackerExcptionType ExcptionType { get; set; }
        public string Message { get; set; }
    }

    public class Tracker
    {
        /// <summary>
        /// Every argument is ignored here, and no connection to a server is made.
        /// </summary>
        public Tracker(string serverUrl, string appVersion, string visitorId, string userId, int siteId, string appName,
            int screenWidth, int screenHeight, bool debug, int osMajor, int osMinor)
        {
        }

        private static TrackerResult NotSent()
        {
            return new TrackerResult { ExcptionType = TrackerExcptionType.OtherException, Message = "Analytics stand-in: nothing is sent." };
        }

        public TrackerResult SendOperation(WPS_OP op) => NotSent();

        public TrackerResult SendCustomOperation(string op) => NotSent();

        public TrackerResult SendAdView(string ad) => NotSent();

        public TrackerResult SendErrorLog(string moduleName, string errorMessage, string title) => NotSent();

        public TrackerResult SendEvent(string category, string action, int value) => NotSent();
    }
}
