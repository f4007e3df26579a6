using System;

namespace Rotor.Helpers
{
    /// <summary>
    /// Исключение при импорте заданий на планшет
    /// </summary>
    public class DeviceTaskImportException : Exception
    {
        /// <summary>
        /// Carries only a message; no constructor here takes an inner exception.
        /// </summary>
        public DeviceTaskImportException(string message)
            : base(message)
        { 
        }
    }
}
