using System.Configuration;
using System.Text;
using AstmLib.Defines;

namespace AstmLib.Hardware
{
    // A byte link to the LIS. Only the ASTM link thread reads and writes it.
    public abstract class ASTMHardwareDriver
    {
        protected ASTMHardwareDriver(IAstmLogger log, Encoding encoding)
        {
            Log = log;
            Encoding = encoding;
        }

        protected IAstmLogger Log { get; private set; }

        public abstract E_AstmPhysicalLayer PhysicalLayer { get; }

        public Encoding Encoding { get; private set; }

        // Compares the driver's own parameters with the program's settings, read by name.
        public abstract bool AreSettingsChanged(ApplicationSettingsBase settings);

        public abstract void Open();

        public abstract void Close();

        // True when the link is up; otherwise tries once to bring it up.
        public abstract bool Connect();

        // Drops the current link (the next Connect makes a new one).
        public abstract void Disconnect();

        // The next byte, or -1 when none came in time. Throws when the link is lost.
        public abstract int ReadByte(int timeoutMs);

        public abstract void Write(byte[] data);

        protected void Write(AstmLogLevel level, string format, params object[] args)
        {
            if (Log != null)
            {
                Log.Log(level, string.Format(format, args));
            }
        }
    }
}
