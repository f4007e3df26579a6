/*
 * Maps an ASTM library log level onto an E_AstmLogRecordType, prefixes the message with "ASTM" and
 * that type's display text from the shared converter, and routes it to the application logger's
 * information, warning or error output. The converter is static, so every call reuses one
 * instance.
 */
using AstmLib;
using CommonLib;

namespace Rotor.ASTM
{
    // Writes the ASTM exchange (messages sent and received, link events) to the application log.
    public class ASTMLogger : IAstmLogger
    {
        private static readonly E_AstmLogRecordTypeEnumConverter converter = new E_AstmLogRecordTypeEnumConverter();

        public void Log(AstmLogLevel level, string message)
        {
            E_AstmLogRecordType type;
            switch (level)
            {
                case AstmLogLevel.Error:
                    type = E_AstmLogRecordType.Error;
                    break;
                case AstmLogLevel.UnknownError:
                    type = E_AstmLogRecordType.UnknownError;
                    break;
                case AstmLogLevel.Warning:
                    type = E_AstmLogRecordType.Warning;
                    break;
                // Any level other than Error, UnknownError and Warning falls to Info, so an
                // unlisted level is still logged rather than dropped.
                default:
                    type = E_AstmLogRecordType.Info;
                    break;
            }
            string text = string.Format("ASTM {0}: {1}", converter.ConvertToString(type), message);
            switch (type)
            {
                case E_AstmLogRecordType.Info:
                    ApplicationLogger.Information(text);
                    break;
                case E_AstmLogRecordType.Warning:
                    ApplicationLogger.Warning(text);
                    break;
                // Error and UnknownError both go to the error output; only their text prefix tells
                // them apart.
                default:
                    ApplicationLogger.Error(text);
                    break;
            }
        }
    }
}
