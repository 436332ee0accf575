namespace CommonLog
{
    /// <summary>
    /// Lower numbers are more severe: 1 is a serious error and 4 is trace. 0 is no level.
    /// </summary>
    public enum LOG_LEVEL
    {
        LL_UNSPECIFIED = 0,
        LL_SERIOUS_ERROR = 1,
        LL_SUB_FUNC = 2,
        LL_NORMAL_LOG = 3,
        LL_TRACE_LOG = 4
    }
}
