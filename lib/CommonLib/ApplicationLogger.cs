using System;

namespace CommonLib
{
    /// <summary>
    /// The program-wide log. Calls made before Initialize are dropped.
    /// </summary>
    public static class ApplicationLogger
    {
        private static FileLogger logger;

        /// <summary>
        /// Each call replaces the earlier logger. It is returned so callers can use the file logger
        /// directly.
        /// </summary>
        public static ISimpleFileLogger Initialize(LogLevel level, string filePath)
        {
            logger = new FileLogger(level, filePath);
            return logger;
        }

        internal static ISimpleFileLogger Current
        {
            get { return logger; }
        }

        private static void Write(LogLevel level, string format, object[] args)
        {
            // The field is read once, so a concurrent Initialize cannot swap it between the null
            // check and the write.
            var current = logger;
            if (current == null)
                return;
            string text = format;
            // Formatting happens only when there are arguments, so braces in a plain message are
            // written as they are.
            if (args != null && args.Length > 0)
            {
                try
                {
                    text = string.Format(format, args);
                }
                catch (FormatException)
                {
                    // A format that does not fit its arguments is logged raw with the arguments
                    // appended, so logging never throws here.
                    text = format + " | " + string.Join(", ", args);
                }
            }
            current.Write(level, text);
        }

        public static void Debug(string format, params object[] args)
        {
            Write(LogLevel.Debug, format, args);
        }

        public static void Log(string format, params object[] args)
        {
            Write(LogLevel.Information, format, args);
        }

        public static void Log(Exception ex)
        {
            var current = logger;
            if (current != null)
                current.Log(ex);
        }

        public static void Warning(string message)
        {
            // No arguments are passed, so the message is never formatted and may contain braces.
            Write(LogLevel.Warning, message, null);
        }

        public static void Error(string message)
        {
            Write(LogLevel.Error, message, null);
        }

        public static void Information(string message)
        {
            Write(LogLevel.Information, message, null);
        }
    }
}
