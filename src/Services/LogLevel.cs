namespace NorviVik.Services
{
    /// <summary>
    /// Logging severity levels.
    /// </summary>
    public enum LogLevel
    {
        FATAL,
        ERROR,
        WARNING,
        INFO,
        DEBUG
    }
}
