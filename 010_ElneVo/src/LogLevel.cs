namespace ElneVo
{
    /// <summary>
    /// Values are ordered by verbosity; the logger compares them numerically.
    /// Names that the callers use for the same step share its value.
    /// </summary>
    public enum LogLevel
    {
        Off = 0,
        None = Off,
        OFF = Off,
        Error = 50,
        ERROR = Error,
        Minimal = 60,
        Standard = 70,
        Info = 75,
        INFORMATION = Info,
        Debug = 90,
        DEBUG = Debug,
        UserDebugging = Debug,
        DeviceSync = 95,
        ALL = 100,
        FULL = ALL
    }
}
