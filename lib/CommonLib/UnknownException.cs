using System;

namespace CommonLib
{
    /// <summary>
    /// Wraps an unexpected exception; creating one writes it to ExceptionLogger (callers show their own message).
    /// </summary>
    public class UnknownException : Exception
    {
        private static ISimpleLogger exceptionLogger;

        public UnknownException(Exception inner)
            : base(inner == null ? "Unknown error" : inner.Message, inner)
        {
            var log = ExceptionLogger;
            if (log != null)
                log.Log(inner ?? this);
        }

        /// <summary>
        /// The logger unknown exceptions go to; the application log unless set otherwise.
        /// </summary>
        public static ISimpleLogger ExceptionLogger
        {
            get { return exceptionLogger ?? ApplicationLogger.Current; }
            set { exceptionLogger = value; }
        }
    }
}
