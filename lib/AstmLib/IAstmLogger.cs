namespace AstmLib
{
    public enum AstmLogLevel
    {
        Info = 0,
        Error,
        UnknownError,
        Warning
    }

    // What the drivers write to: the program passes its own logger.
    public interface IAstmLogger
    {
        void Log(AstmLogLevel level, string message);
    }
}
