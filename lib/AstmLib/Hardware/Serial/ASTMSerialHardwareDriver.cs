/*
 * Connects the ASTM link to a serial port at a fixed 9600 baud, 8 data bits, no parity and one
 * stop bit; only the port name comes from settings. Open creates the port object, and Connect
 * opens it, with the link loop repeating Connect until it succeeds. ReadByte reads in 100 ms
 * slices so that Close is noticed.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Ports;
using System.Text;
using AstmLib.Defines;

namespace AstmLib.Hardware.Serial
{
    public class SerialPortSettings
    {
        public string PortName { get; set; }
    }

    // ASTM over a serial port (E1381 defaults: 9600 8N1).
    public class ASTMSerialHardwareDriver : ASTMHardwareDriver
    {
        private SerialPort port;
        /// <summary>
        /// Set by Close from the thread calling Stop while the link thread reads it, hence
        /// volatile.
        /// </summary>
        private volatile bool closed = true;
        /// <summary>
        /// The last open error logged, so a port that keeps failing logs each distinct error once.
        /// </summary>
        private string lastError;

        public ASTMSerialHardwareDriver(SerialPortSettings settings, IAstmLogger log, Encoding encoding)
            : base(log, encoding)
        {
            Settings = settings;
        }

        public SerialPortSettings Settings { get; private set; }

        public override E_AstmPhysicalLayer PhysicalLayer
        {
            get { return E_AstmPhysicalLayer.Serial; }
        }

        public override bool AreSettingsChanged(ApplicationSettingsBase settings)
        {
            // Only the port name is compared, as it is the only configurable value.
            return (string)settings["AstmComPortName"] != Settings.PortName;
        }

        public override void Open()
        {
            closed = false;
            // Only created here; Connect opens it.
            port = new SerialPort(Settings.PortName, 9600, Parity.None, 8, StopBits.One);
        }

        public override void Close()
        {
            closed = true;
            Disconnect();
        }

        public override bool Connect()
        {
            if (closed || port == null)
            {
                return false;
            }
            if (port.IsOpen)
            {
                return true;
            }
            try
            {
                port.Open();
                lastError = null;
                Write(AstmLogLevel.Info, "Port {0} opened", Settings.PortName);
                return true;
            }
            catch (Exception ex)
            {
                if (lastError != ex.Message)
                {
                    lastError = ex.Message;
                    Write(AstmLogLevel.Warning, "Opening port {0}: {1}", Settings.PortName, ex.Message);
                }
                return false;
            }
        }

        public override void Disconnect()
        {
            if (port != null && port.IsOpen)
            {
                port.Close();
            }
        }

        public override int ReadByte(int timeoutMs)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                // After Close the read throws, which ends the link thread's wait.
                if (closed || !port.IsOpen)
                {
                    throw new IOException("port closed");
                }
                // Reads in 100 ms slices until the caller's timeout has passed.
                port.ReadTimeout = 100;
                try
                {
                    return port.ReadByte();
                }
                catch (TimeoutException)
                {
                    if (DateTime.UtcNow >= until)
                    {
                        return -1;
                    }
                }
            }
        }

        public override void Write(byte[] data)
        {
            port.Write(data, 0, data.Length);
        }
    }
}
