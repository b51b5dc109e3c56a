namespace ElneVo
{
    /// <summary>
    /// Values are ordered by verbosity; the logger compares them numerically.
    /// </summary>
    public enum LogLevel
    {
        Off = 0,
        Error = 50,
        Info = 75,
        ALL = 100
    }
}
