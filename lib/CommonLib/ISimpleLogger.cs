using System;

namespace CommonLib
{
    public interface ISimpleLogger
    {
        void Log(string contents);
        void Log(Exception contents);
        /// <summary>
        /// The exception is written at the given level instead of the default.
        /// </summary>
        void Log(Exception contents, LogLevel level);
        void Warning(string contents);
        void Error(string contents);
        void Information(string contents);
        void Debug(string contents);
    }

    /// <summary>
    /// A logger bound to one file. Filename is the path it writes to.
    /// </summary>
    public interface ISimpleFileLogger : ISimpleLogger
    {
        string Filename { get; }
    }
}
