namespace CommonLib
{
    /// <summary>
    /// Levels in order of detail: a logger writes a message when its level is at most the logger's level.
    /// </summary>
    public enum LogLevel
    {
        None = 0,
        Error = 1,
        Warning = 2,
        Information = 3,
        Debug = 4,
        All = 5
    }
}
