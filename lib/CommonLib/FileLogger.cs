using System;
using System.IO;
using System.Text;

namespace CommonLib
{
    /// <summary>
    /// Appends timestamped lines to one file; safe for several threads.
    /// </summary>
    public class FileLogger : ISimpleFileLogger
    {
        private readonly object sync = new object();

        public FileLogger(LogLevel level, string filename)
        {
            Level = level;
            // The full path is fixed now, so a later change of the current directory does not move
            // the log.
            Filename = Path.GetFullPath(filename);
            string dir = Path.GetDirectoryName(Filename);
            // GetDirectoryName gives null for a root path. The folder is created up front so
            // appends do not fail on a missing directory.
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
        }

        public string Filename { get; private set; }

        public LogLevel Level { get; set; }

        public void Write(LogLevel level, string text)
        {
            // A line passes when its level is not after Level in the enum order. None is never
            // written.
            if (level > Level || level == LogLevel.None)
                return;
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, text, Environment.NewLine);
            // The lock serialises lines from threads that share this instance only.
            lock (sync)
            {
                try
                {
                    // The file is opened and closed for each line, so it is not held open in
                    // between.
                    File.AppendAllText(Filename, line, Encoding.UTF8);
                }
                catch (IOException)
                {
                    // a log line is never worth the caller's failure
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        public void Log(string contents)
        {
            Write(LogLevel.Information, contents);
        }

        public void Log(Exception contents)
        {
            Log(contents, LogLevel.Error);
        }

        public void Log(Exception contents, LogLevel level)
        {
            // A null exception is logged as a placeholder instead of throwing.
            Write(level, contents == null ? "(null exception)" : contents.ToString());
        }

        public void Warning(string contents)
        {
            Write(LogLevel.Warning, contents);
        }

        public void Error(string contents)
        {
            Write(LogLevel.Error, contents);
        }

        public void Information(string contents)
        {
            Write(LogLevel.Information, contents);
        }

        public void Debug(string contents)
        {
            Write(LogLevel.Debug, contents);
        }
    }
}
