/*
 * Carries the ASTM link over one TCP socket. In client mode Connect can first ping the host, then
 * connects with a 3 s limit. In server mode Open starts a listener and Connect accepts a waiting
 * LIS without blocking. ReadByte fills a 4096-byte buffer from the socket and hands it out one
 * byte at a time. Disconnect clears both the socket and that buffer, so the next Connect starts
 * clean, and reads poll in 100 ms steps so they notice Close.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using AstmLib.Defines;

namespace AstmLib.Hardware.TcpIp
{
    // ASTM over TCP/IP: connects to the LIS (client) or waits for it on the given address and port (server).
    public class ASTMTcpIpHardwareDriver2 : ASTMHardwareDriver
    {
        /// <summary>
        /// Bytes received but not yet returned lie between bufferPos and bufferLen.
        /// </summary>
        private readonly byte[] buffer = new byte[4096];
        private int bufferPos;
        private int bufferLen;
        private TcpListener listener;
        private Socket socket;
        /// <summary>
        /// Written by Close from the thread calling Stop while the link thread reads it, hence
        /// volatile.
        /// </summary>
        private volatile bool closed = true;
        private string lastError;

        public ASTMTcpIpHardwareDriver2(string ipAddress, int port, E_TcpIpMode mode, IAstmLogger log, Encoding encoding, bool doPing)
            : base(log, encoding)
        {
            IpAddress = ipAddress;
            Port = port;
            Mode = mode;
            DoPing = doPing;
        }

        public string IpAddress { get; private set; }
        public int Port { get; private set; }
        public E_TcpIpMode Mode { get; private set; }
        public bool DoPing { get; private set; }

        public override E_AstmPhysicalLayer PhysicalLayer
        {
            get { return E_AstmPhysicalLayer.TcpIp; }
        }

        public override bool AreSettingsChanged(ApplicationSettingsBase settings)
        {
            // The casts expect a string, an int, an int for the mode and a bool under these
            // setting names.
            return (string)settings["AstmIpAddress"] != IpAddress || (int)settings["AstmPortNumber"] != Port
                || (int)settings["AstmTcpIpMode"] != (int)Mode || (bool)settings["AstmDoPing"] != DoPing;
        }

        private IPAddress ResolveAddress()
        {
            IPAddress address;
            // A literal address is used as given; otherwise the host name is resolved, preferring
            // an IPv4 address.
            if (IPAddress.TryParse(IpAddress, out address))
            {
                return address;
            }
            // When no IPv4 address exists, the first address of any family is taken, which means a
            // second lookup.
            return Dns.GetHostAddresses(IpAddress).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                ?? Dns.GetHostAddresses(IpAddress).First();
        }

        public override void Open()
        {
            closed = false;
            if (Mode == E_TcpIpMode.Server)
            {
                // Server mode listens from Open on, so the LIS can connect before the link loop
                // asks.
                listener = new TcpListener(ResolveAddress(), Port);
                listener.Start();
                Write(AstmLogLevel.Info, "Waiting for the LIS on {0}:{1}", IpAddress, Port);
            }
        }

        public override void Close()
        {
            closed = true;
            Disconnect();
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
        }

        public override bool Connect()
        {
            // A held socket counts as connected without a check; a dropped one shows up on the
            // next read or write.
            if (socket != null)
            {
                return true;
            }
            if (closed)
            {
                return false;
            }
            if (Mode == E_TcpIpMode.Server)
            {
                // Pending keeps AcceptSocket from blocking the link thread; while a socket is
                // held, no further LIS is accepted.
                if (listener == null || !listener.Pending())
                {
                    return false;
                }
                socket = listener.AcceptSocket();
                Write(AstmLogLevel.Info, "LIS connected from {0}", socket.RemoteEndPoint);
                return true;
            }
            try
            {
                if (DoPing)
                {
                    using (var ping = new Ping())
                    {
                        var reply = ping.Send(IpAddress, 1000);
                        if (reply == null || reply.Status != IPStatus.Success)
                        {
                            // Thrown to reach the catch below, which logs it and returns false.
                            throw new IOException(string.Format("{0} does not answer ping", IpAddress));
                        }
                    }
                }
                var address = ResolveAddress();
                var s = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                var pending = s.BeginConnect(address, Port, null, null);
                // Waits at most 3 s for the connection.
                if (!pending.AsyncWaitHandle.WaitOne(3000) || !s.Connected)
                {
                    s.Close();
                    throw new IOException(string.Format("no connection to {0}:{1}", IpAddress, Port));
                }
                s.EndConnect(pending);
                // Sends small writes, such as a single ACK, at once without delay.
                s.NoDelay = true;
                socket = s;
                lastError = null;
                Write(AstmLogLevel.Info, "Connected to the LIS at {0}:{1}", IpAddress, Port);
                return true;
            }
            catch (Exception ex)
            {
                // Logged once until the next successful connection, as the link retries every second.
                if (lastError != ex.Message)
                {
                    lastError = ex.Message;
                    Write(AstmLogLevel.Warning, "Connecting to the LIS: {0}", ex.Message);
                }
                return false;
            }
        }

        public override void Disconnect()
        {
            // The field is cleared before closing, so other calls see no socket.
            var s = socket;
            socket = null;
            // Bytes left from the dropped connection are discarded.
            bufferPos = bufferLen = 0;
            if (s != null)
            {
                try
                {
                    s.Close();
                }
                catch (SocketException)
                {
                }
            }
        }

        public override int ReadByte(int timeoutMs)
        {
            // Buffered bytes are returned first, without touching the socket.
            if (bufferPos < bufferLen)
            {
                return buffer[bufferPos++];
            }
            var s = socket;
            if (s == null)
            {
                throw new IOException("not connected");
            }
            // Short polls, so that Close is seen quickly.
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // Poll takes microseconds: 100000 is 100 ms.
            while (!s.Poll(100000, SelectMode.SelectRead))
            {
                if (closed)
                {
                    throw new IOException("closed");
                }
                if (DateTime.UtcNow >= until)
                {
                    return -1;
                }
            }
            int n = s.Receive(buffer);
            // Zero bytes after a readable poll means the LIS closed the connection. The socket is
            // dropped and the exception ends the current transfer.
            if (n == 0)
            {
                Disconnect();
                Write(AstmLogLevel.Warning, "The LIS closed the connection");
                throw new IOException("connection closed");
            }
            bufferLen = n;
            // The first byte is returned now, the rest from the buffer on later calls.
            bufferPos = 1;
            return buffer[0];
        }

        public override void Write(byte[] data)
        {
            var s = socket;
            if (s == null)
            {
                throw new IOException("not connected");
            }
            s.Send(data);
        }
    }
}
