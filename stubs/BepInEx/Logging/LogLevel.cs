// Stand-in for BepInEx (LogLevel): the level of a log line.
namespace BepInEx.Logging
{
    public enum LogLevel
    {
        Error,
        Warning,
        Message,
        Info,
        Debug
    }
}
