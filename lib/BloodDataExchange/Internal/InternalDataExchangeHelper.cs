using System;
using System.Globalization;

namespace BloodDataExchange.Internal
{
    // Data packed into one ASTM field, its parts as components.
    public static class InternalDataExchangeHelper
    {
        // FTP access to the program's logs: port^user^password.
        public static string GetFtpData(int port, string user, string password)
        {
            return string.Join("^", port.ToString(CultureInfo.InvariantCulture), user, password);
        }

        // A device task loaded from the LIS: name^yyyyMMddHHmmss.
        public static string PackDeviceTaskResults(string taskName, DateTime when)
        {
            return string.Join("^", taskName, when.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
        }
    }
}
