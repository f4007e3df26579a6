/*
 * Runs the instrument side of an ASTM link on one background thread. Start opens the hardware
 * driver and starts Run, which keeps reconnecting. When a queued message's retry time has come,
 * Run sends it; otherwise it listens for an ENQ from the LIS. Callers queue built messages with
 * Send from any thread. The link thread only peeks at the head, and SendQueued removes it after
 * delivery or after MaxRetries failed attempts. Received frames are joined into one text, parsed
 * into AstmMessage objects and handed to OnMessagesReceived on the link thread, while Raise lets
 * derived classes pass events to the context captured in Start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using AstmLib.Hardware;
using AstmLib.Messages;

namespace AstmLib
{
    // E1381 low-level transfer over a hardware driver: establishment (ENQ/ACK/NAK), numbered frames with
    // checksum and retries, records over 240 characters split with ETB, termination (EOT).
    public class AstmDriver
    {
        public const byte STX = 0x02, ETX = 0x03, EOT = 0x04, ENQ = 0x05, ACK = 0x06, LF = 0x0A, CR = 0x0D, NAK = 0x15, ETB = 0x17;
        public const int MaxFrameText = 240;
        /// <summary>
        /// How long WaitReply waits for an answer to an ENQ or a frame, in milliseconds.
        /// </summary>
        private const int ReplyTimeout = 15000;
        /// <summary>
        /// How long Receive waits for each byte while the LIS is sending a message.
        /// </summary>
        private const int FrameTimeout = 30000;
        /// <summary>
        /// Limit both for the answers to one frame in Transmit and for failed attempts at one
        /// queued message in SendQueued.
        /// </summary>
        private const int MaxRetries = 6;

        /// <summary>
        /// Built messages waiting to be sent; locked because Send runs on callers' threads while
        /// the link thread peeks and dequeues.
        /// </summary>
        private readonly Queue<string> outgoing = new Queue<string>();
        /// <summary>
        /// Set by Stop so the link thread's one-second pauses end at once.
        /// </summary>
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Thread worker;
        /// <summary>
        /// Read by the link thread in every loop and written by Start and Stop on other threads,
        /// hence volatile.
        /// </summary>
        private volatile bool running;
        private SynchronizationContext context;
        /// <summary>
        /// Consecutive failed Transmit calls for the message at the head of the queue; reset on
        /// success or when the message is dropped.
        /// </summary>
        private int failedAttempts;
        /// <summary>
        /// Earliest time for the next send attempt. Transmit moves it 1 s ahead after contention
        /// and 10 s ahead after refusal, silence or a rejected frame. After a success it goes back
        /// to MinValue.
        /// </summary>
        private DateTime nextSendTime = DateTime.MinValue;

        public event Action OnStoped;

        public ASTMHardwareDriver HardwareDriver { get; protected set; }

        protected IAstmLogger Logger { get; set; }

        public bool IsStarted
        {
            get { return running; }
        }

        // Events reach the handlers through the synchronization context of the thread that called Start
        // (the UI thread in the program); without one they are raised on the link thread.
        public virtual void Start()
        {
            if (running)
            {
                return;
            }
            // Captured before the thread starts; Raise posts to it.
            context = SynchronizationContext.Current;
            // Opened before running is set, so an exception here leaves the driver stopped and
            // Start can be called again.
            HardwareDriver.Open();
            stopEvent.Reset();
            running = true;
            // A background thread, so it does not keep the process alive.
            worker = new Thread(Run) { IsBackground = true, Name = "ASTM link" };
            worker.Start();
        }

        public virtual void Stop()
        {
            if (!running)
            {
                return;
            }
            // Cleared first so Run and WaitReply leave their loops.
            running = false;
            stopEvent.Set();
            // Closing the hardware makes the link thread's next read throw, ending any wait on the
            // line.
            HardwareDriver.Close();
            // Stop may run on the link thread itself, for example from a handler called without a
            // captured context; joining would then wait on itself.
            if (worker != Thread.CurrentThread)
            {
                worker.Join(5000);
            }
            // OnStoped runs on the thread calling Stop, not through Raise; an exception from it is
            // logged.
            var handler = OnStoped;
            if (handler != null)
            {
                try
                {
                    handler();
                }
                catch (Exception ex)
                {
                    Log(AstmLogLevel.UnknownError, ex.ToString());
                }
            }
        }

        protected void Send(AstmMessage message)
        {
            lock (outgoing)
            {
                // Built on the caller's thread; the text reaches the line later, when the link
                // thread takes it.
                outgoing.Enqueue(message.Build());
            }
        }

        /// <summary>
        /// Called on the link thread once a complete message arrived and parsed into at least one
        /// record.
        /// </summary>
        protected virtual void OnMessagesReceived(List<AstmMessage> messages)
        {
        }

        protected void Raise(Action action)
        {
            SendOrPostCallback call = o =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log(AstmLogLevel.UnknownError, ex.ToString());
                }
            };
            // Post returns at once: the action runs later on the captured context while the link
            // thread goes on.
            if (context != null)
            {
                context.Post(call, null);
            }
            else
            {
                // With no captured context, the action runs at once on the current thread.
                call(null);
            }
        }

        protected void Log(AstmLogLevel level, string message)
        {
            if (Logger != null)
            {
                Logger.Log(level, message);
            }
        }

        private void Run()
        {
            // Whether the last Connect succeeded; it decides the pause after an exception.
            bool connected = false;
            while (running)
            {
                try
                {
                    // Called each loop; both hardware drivers return true at once while the link
                    // is up.
                    if (!HardwareDriver.Connect())
                    {
                        connected = false;
                        // Pauses 1 s between attempts; Stop ends the pause early.
                        stopEvent.WaitOne(1000);
                        continue;
                    }
                    connected = true;
                    string message = null;
                    // Sending takes precedence over listening once the retry time has passed. The
                    // head message is only peeked, so it stays queued until SendQueued decides.
                    if (DateTime.UtcNow >= nextSendTime)
                    {
                        lock (outgoing)
                        {
                            message = outgoing.Count > 0 ? outgoing.Peek() : null;
                        }
                    }
                    if (message != null)
                    {
                        SendQueued(message);
                        continue;
                    }
                    // With nothing to send, waits up to 100 ms for the LIS to start a transfer;
                    // any other byte is ignored.
                    if (HardwareDriver.ReadByte(100) == ENQ)
                    {
                        Receive();
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions raised during Stop come from the closed hardware and are not
                    // logged.
                    if (running)
                    {
                        Log(AstmLogLevel.Error, "ASTM link: " + ex.Message);
                        // Drops the link so the next loop reconnects; after a link that was up,
                        // waits 1 s first.
                        HardwareDriver.Disconnect();
                        if (connected)
                        {
                            stopEvent.WaitOne(1000);
                        }
                    }
                }
            }
        }

        private void SendQueued(string message)
        {
            // Example: a message that fails six times in a row, counting contention as a failure,
            // is logged and removed on the sixth failure, so the next queued message gets its
            // turn.
            if (Transmit(message))
            {
                failedAttempts = 0;
                lock (outgoing)
                {
                    outgoing.Dequeue();
                }
                return;
            }
            if (++failedAttempts >= MaxRetries)
            {
                Log(AstmLogLevel.Error, "Message not delivered, dropped:\r\n" + message);
                failedAttempts = 0;
                lock (outgoing)
                {
                    outgoing.Dequeue();
                }
            }
        }

        // Sends one message; false when the LIS refused or did not answer (the link retries it later).
        private bool Transmit(string message)
        {
            HardwareDriver.Write(new[] { ENQ });
            int reply = WaitReply();
            if (reply == ENQ)
            {
                // Contention: the instrument keeps priority and asks again after a second.
                nextSendTime = DateTime.UtcNow.AddSeconds(1);
                return false;
            }
            if (reply != ACK)
            {
                // Anything but NAK (no answer, or an EOT) is closed with an EOT; after a NAK none
                // is sent.
                if (reply != NAK)
                {
                    HardwareDriver.Write(new[] { EOT });
                }
                // Receiver busy or silent: try again after 10 s.
                nextSendTime = DateTime.UtcNow.AddSeconds(10);
                return false;
            }
            Log(AstmLogLevel.Info, "Sent:\r\n" + message);
            // Frame numbers start at 1 and run 1..7, 0, 1...
            int number = 1;
            // Encoded with the hardware driver's encoding, so the 240 limit counts bytes, not
            // characters.
            foreach (var piece in SplitIntoFrames(HardwareDriver.Encoding.GetBytes(message)))
            {
                var frame = BuildFrame(number, piece.Key, piece.Value);
                // Counts the answers that were not ACK or EOT; each NAK or ENQ sends the same
                // frame again with the same number.
                int tries = 0;
                while (true)
                {
                    HardwareDriver.Write(frame);
                    reply = WaitReply();
                    // EOT from the receiver asks to stop; the frame was taken, the rest is sent.
                    if (reply == ACK || reply == EOT)
                    {
                        break;
                    }
                    // No answer aborts at once; after six refusals the frame was sent six times
                    // and the transfer is abandoned.
                    if (reply == -1 || ++tries >= MaxRetries)
                    {
                        HardwareDriver.Write(new[] { EOT });
                        Log(AstmLogLevel.Error, "Frame " + number + " not accepted");
                        nextSendTime = DateTime.UtcNow.AddSeconds(10);
                        return false;
                    }
                }
                // Example: the seventh frame carries 7, the eighth 0, the ninth 1.
                number = (number + 1) % 8;
            }
            HardwareDriver.Write(new[] { EOT });
            // Success clears the retry time so the next queued message goes out in the next loop.
            nextSendTime = DateTime.MinValue;
            return true;
        }

        private int WaitReply()
        {
            // Any other byte, such as noise, is skipped until one of the four answers comes.
            var until = DateTime.UtcNow.AddMilliseconds(ReplyTimeout);
            // Also ends when Stop clears running, returning -1 as for a timeout.
            while (running && DateTime.UtcNow < until)
            {
                int b = HardwareDriver.ReadByte(200);
                if (b == ACK || b == NAK || b == ENQ || b == EOT)
                {
                    return b;
                }
            }
            return -1;
        }

        private void Receive()
        {
            // Accepts the LIS's ENQ; its frames follow.
            HardwareDriver.Write(new[] { ACK });
            var data = new MemoryStream();
            // The first frame must carry number 1; lastAccepted lets a repeated frame be
            // acknowledged without storing its text twice.
            int expected = 1;
            int lastAccepted = -1;
            while (running)
            {
                int b = HardwareDriver.ReadByte(FrameTimeout);
                // With nothing for FrameTimeout, the partial message is discarded without an
                // answer.
                if (b == -1)
                {
                    Log(AstmLogLevel.Error, "Receive timeout, message discarded");
                    return;
                }
                if (b == EOT)
                {
                    break;
                }
                // Bytes between frames other than STX are skipped.
                if (b != STX)
                {
                    continue;
                }
                var frame = new List<byte> { STX };
                // Collects up to the LF; the 512-byte cap ends a runaway frame, which then fails
                // ParseFrame and gets a NAK.
                while (b != LF && frame.Count < 512)
                {
                    b = HardwareDriver.ReadByte(FrameTimeout);
                    if (b == -1)
                    {
                        Log(AstmLogLevel.Error, "Receive timeout, message discarded");
                        return;
                    }
                    frame.Add((byte)b);
                }
                int number;
                byte[] text;
                if (!ParseFrame(frame.ToArray(), out number, out text))
                {
                    Log(AstmLogLevel.Warning, "Bad frame, NAK");
                    HardwareDriver.Write(new[] { NAK });
                    continue;
                }
                if (number == lastAccepted)
                {
                    // Our ACK was lost and the frame came again.
                    HardwareDriver.Write(new[] { ACK });
                    continue;
                }
                // A frame out of sequence is refused and its text is not kept.
                if (number != expected)
                {
                    HardwareDriver.Write(new[] { NAK });
                    continue;
                }
                // Only the text between FN and ETX/ETB is kept, so a record split over frames is
                // joined again.
                data.Write(text, 0, text.Length);
                lastAccepted = number;
                expected = (number + 1) % 8;
                HardwareDriver.Write(new[] { ACK });
            }
            // Decoded only after EOT, so a multi-byte character split across frames is rebuilt
            // whole.
            string message = HardwareDriver.Encoding.GetString(data.ToArray());
            Log(AstmLogLevel.Info, "Received:\r\n" + message);
            var messages = AstmMessage.Parse(message);
            // A message that parses to no records is only logged.
            if (messages.Count > 0)
            {
                OnMessagesReceived(messages);
            }
        }

        // Each record (ending with CR) in its own frames: pieces of at most 240 bytes, the last one closed by ETX.
        public static List<KeyValuePair<byte[], bool>> SplitIntoFrames(byte[] message)
        {
            var pieces = new List<KeyValuePair<byte[], bool>>();
            int start = 0;
            while (start < message.Length)
            {
                // Each record ends after its CR; text with no further CR forms a last record up to
                // the end.
                int end = Array.IndexOf(message, CR, start);
                end = end < 0 ? message.Length : end + 1;
                // Example: a 500-byte record gives pieces of 240, 240 and 20 bytes flagged false,
                // false, true; an empty message gives no pieces.
                for (int pos = start; pos < end; pos += MaxFrameText)
                {
                    int count = Math.Min(MaxFrameText, end - pos);
                    var piece = new byte[count];
                    Array.Copy(message, pos, piece, 0, count);
                    pieces.Add(new KeyValuePair<byte[], bool>(piece, pos + count == end));
                }
                start = end;
            }
            return pieces;
        }

        // STX FN text ETX|ETB C1 C2 CR LF; the checksum is the sum of FN..ETX|ETB modulo 256, in hex.
        public static byte[] BuildFrame(int number, byte[] text, bool last)
        {
            // The number is kept to one digit, '0' to '7'.
            var frame = new List<byte> { STX, (byte)('0' + number % 8) };
            frame.AddRange(text);
            frame.Add(last ? ETX : ETB);
            // Checksum covers FN (index 1) through the ETX/ETB just added. Example: frame 1 with
            // text "H" gives 0x31 + 0x48 + 0x03 = 0x7C, written "7C".
            frame.AddRange(Encoding.ASCII.GetBytes(Checksum(frame, 1, frame.Count - 1)));
            frame.Add(CR);
            frame.Add(LF);
            return frame.ToArray();
        }

        public static string Checksum(IList<byte> bytes, int offset, int count)
        {
            int sum = 0;
            for (int i = offset; i < offset + count; i++)
            {
                sum += bytes[i];
            }
            // Only the low 8 bits are kept, as two uppercase hex digits.
            return (sum % 256).ToString("X2");
        }

        public static bool ParseFrame(byte[] frame, out int number, out byte[] text)
        {
            number = -1;
            text = null;
            int n = frame.Length;
            // Seven bytes is the shortest frame: STX, FN, ETX or ETB, two checksum digits, CR, LF,
            // with empty text. The terminator always sits 5 bytes from the end.
            if (n < 7 || frame[0] != STX || frame[n - 2] != CR || frame[n - 1] != LF || frame[1] < '0' || frame[1] > '7'
                || (frame[n - 5] != ETX && frame[n - 5] != ETB))
            {
                return false;
            }
            string sum = Encoding.ASCII.GetString(frame, n - 4, 2);
            // The compare ignores case, so lowercase hex digits are accepted.
            if (!string.Equals(sum, Checksum(frame, 1, n - 5), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            number = frame[1] - '0';
            // The text is everything between FN and the terminator; whether ETX or ETB ended it is
            // not returned.
            text = new byte[n - 7];
            Array.Copy(frame, 2, text, 0, text.Length);
            return true;
        }

        public static DateTime? ConvertDateFromAstmFormat(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            DateTime result;
            // Accepts a full date-time, a date-time without seconds, or a date alone, after
            // trimming. Any other text gives null.
            if (DateTime.TryParseExact(value.Trim(), new[] { "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return null;
        }

        public static string ConvertDateToAstmFormat(DateTime? value)
        {
            // Date only; a missing value becomes an empty field.
            return value.HasValue ? value.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : "";
        }

        public static string ConvertDateTimeToAstmFormat(DateTime value)
        {
            // Full date and time to the second, in the invariant culture.
            return value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
    }
}
