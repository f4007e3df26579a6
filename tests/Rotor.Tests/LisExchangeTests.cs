/*
 * LisPeer plays the LIS on a loopback TCP listener, writing and reading E1381 frames byte by byte,
 * and the tests point the program's ASTM drivers at its port. The order of steps matters: create
 * the peer so it listens, start the driver so it connects, call Accept, then exchange messages
 * with Send and Receive. LisExchangeTests drives RotorAstmDeviceDriver directly and corrupts the
 * first frame. LisDataExchangeDriverTests writes the application Settings by reflection and goes
 * through LisDataExchangeDriver. Its StandBy makes the driver connect and send its all-orders
 * query, and then queries, cancelled orders and results are exchanged. Dispose shuts the driver
 * down before closing the peer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AstmLib.Defines;
using DataAccess.Entities;
using DataAccess.Enums;
using AstmLib.Hardware.TcpIp;
using AstmLib.Records;
using Rotor.ASTM;
using RotorExternalDataExchange.ASTM;
using SubSonic.Query;
using Xunit;

namespace Rotor.Tests
{
    // A LIS on loopback speaking E1381 by hand: frames, checksums and replies are its own.
    internal sealed class LisPeer : IDisposable
    {
        /// <summary>
        /// These are the link-layer control bytes. ENQ opens a transfer, ACK or NAK answers each
        /// frame and EOT ends the transfer. STX starts a frame, ETB closes a frame that the next
        /// one continues, and ETX closes the last frame of a record.
        /// </summary>
        public const int ENQ = 5, ACK = 6, NAK = 0x15, EOT = 4, STX = 2, ETX = 3, ETB = 0x17;
        /// <summary>
        /// Port 0 lets the system pick a free port, and the constructor reads it back into Port for
        /// the driver settings.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient client;
        private NetworkStream stream;

        public LisPeer()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public int Port { get; private set; }

        /// <summary>
        /// Waits up to timeoutMs for the driver to connect. On a timeout it returns false and
        /// leaves stream null, so Read and Write must not be used. The 20-second read timeout makes
        /// a silent driver fail with an IOException instead of hanging the test.
        /// </summary>
        public bool Accept(int timeoutMs)
        {
            var task = listener.AcceptTcpClientAsync();
            if (!task.Wait(timeoutMs))
            {
                return false;
            }
            client = task.Result;
            stream = client.GetStream();
            stream.ReadTimeout = 20000;
            return true;
        }

        /// <summary>
        /// Returns a byte value from 0 to 255, or -1 once the driver has closed its side.
        /// </summary>
        private int Read()
        {
            return stream.ReadByte();
        }

        private void Write(params byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// A frame is STX, the frame number digit, the text, then ETB or ETX, two hex checksum
        /// digits, and CR LF. The checksum sums the number digit through the terminator modulo 256,
        /// leaving STX out. For example, frame 1 with text "L|1|N\r" as the last frame sums to 516,
        /// giving 516 % 256 = 4, written "04". The number must stay 0 to 7 for the digit to be
        /// valid.
        /// </summary>
        public static byte[] Frame(int number, string text, bool last, bool badChecksum)
        {
            var body = new List<byte> { (byte)('0' + number) };
            body.AddRange(Encoding.ASCII.GetBytes(text));
            body.Add((byte)(last ? ETX : ETB));
            int sum = 0;
            body.ForEach(b => sum += b);
            var frame = new List<byte> { STX };
            frame.AddRange(body);
            // badChecksum adds one to the sum, so the driver must find a mismatch and answer NAK.
            frame.AddRange(Encoding.ASCII.GetBytes(((sum + (badChecksum ? 1 : 0)) % 256).ToString("X2")));
            frame.AddRange(new byte[] { 13, 10 });
            return frame.ToArray();
        }

        // Sends each record in frames of at most 240 characters; returns every reply byte the driver gave.
        public List<int> Send(string message, bool corruptFirstFrame)
        {
            // The first reply answers ENQ. After that there is one reply per frame in the order
            // sent, with two for the corrupted frame.
            var replies = new List<int>();
            Write(ENQ);
            replies.Add(Read());
            int number = 1;
            // Each record gets its CR back, so a frame never carries the end of one record
            // together with the start of the next.
            foreach (var record in message.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string text = record + "\r";
                // A record longer than 240 characters is cut, and only its final piece is marked
                // last. For example, 273 characters become a 240-character frame ending in ETB and
                // a 33-character frame ending in ETX.
                for (int pos = 0; pos < text.Length; pos += 240)
                {
                    string piece = text.Substring(pos, Math.Min(240, text.Length - pos));
                    bool last = pos + piece.Length == text.Length;
                    // Only the very first frame goes out corrupted. It is then resent intact under
                    // the same number, so a NAK comes right before its ACK.
                    if (corruptFirstFrame)
                    {
                        corruptFirstFrame = false;
                        Write(Frame(number, piece, last, true));
                        replies.Add(Read());
                    }
                    Write(Frame(number, piece, last, false));
                    replies.Add(Read());
                    // Numbers run 1 to 7, then 0, 1 and so on. They advance only after the intact
                    // copy, because a retransmission keeps its number.
                    number = (number + 1) % 8;
                }
            }
            Write(EOT);
            return replies;
        }

        // Waits for the driver's ENQ, accepts every frame and returns the message text.
        public string Receive()
        {
            // Bytes before ENQ are skipped. Getting -1 means the driver closed first, which fails
            // the test instead of looping forever.
            int b;
            while ((b = Read()) != ENQ)
            {
                Assert.NotEqual(-1, b);
            }
            Write(ACK);
            var text = new StringBuilder();
            // Each frame is read up to its LF. The ACK after it lets the driver send the next
            // frame, and EOT ends the message.
            while ((b = Read()) != EOT)
            {
                Assert.Equal(STX, b);
                var frame = new List<byte> { (byte)b };
                while (b != 10)
                {
                    b = Read();
                    frame.Add((byte)b);
                }
                // Cuts STX and the number digit (2 bytes) from the start, and the terminator,
                // checksum, CR and LF (5 bytes) from the end. Joining the texts gives back the
                // message with its record CRs. Checksums are not verified here.
                text.Append(Encoding.ASCII.GetString(frame.ToArray(), 2, frame.Count - 7));
                Write(ACK);
            }
            return text.ToString();
        }

        /// <summary>
        /// The client exists only if Accept succeeded; the listener is always stopped.
        /// </summary>
        public void Dispose()
        {
            if (client != null)
            {
                client.Close();
            }
            listener.Stop();
        }
    }

    public class LisExchangeTests
    {
        [Fact]
        public void FrameWithWrongChecksumIsNakedAndRetransmissionAccepted()
        {
            using (var peer = new LisPeer())
            {
                // Client mode makes the hardware driver dial the peer's port, which is already
                // listening since the peer's constructor started it.
                var hardware = new ASTMTcpIpHardwareDriver2("127.0.0.1", peer.Port, E_TcpIpMode.Client, new ASTMLogger(), Encoding.ASCII, false);
                var driver = new RotorAstmDeviceDriver();
                driver.Initialize("LIS", "ROTOR", "", hardware, E_AstmMode.Import, new ASTMLogger());
                AstmPatientRecord received = null;
                // The record can arrive after Send returns, so the handler stores it and signals
                // this event, and the test waits up to 10 s for it.
                var got = new ManualResetEvent(false);
                driver.OrderReceived += p =>
                {
                    received = p;
                    got.Set();
                };
                driver.Start();
                try
                {
                    Assert.True(peer.Accept(10000));
                    // The patient record is longer than one frame: the peer sends it in two, the first closed by ETB.
                    string name = "Ivanov" + new string('x', 250) + "^Ivan";
                    // The corrupted frame is the header. The replies expected are ACK to ENQ, then
                    // NAK and ACK for the header, and two ACKs for the patient record (11 + 261 +
                    // 1 = 273 characters: 240 + 33). Then come one ACK for the order and one for
                    // the terminator.
                    var replies = peer.Send("H|\\^&|||LIS\rP|1|LIS7|||" + name + "\rO|1|S1||^^^M1\rL|1|N\r", true);
                    Assert.Equal(new[] { LisPeer.ACK, LisPeer.NAK, LisPeer.ACK, LisPeer.ACK, LisPeer.ACK, LisPeer.ACK, LisPeer.ACK }, replies);
                    Assert.True(got.WaitOne(10000));
                    Assert.Equal("LIS7", received[AstmPatientRecordFields.PatientIdentifier]);
                    Assert.Equal("Ivan", received.Name);
                    // The surname holds 6 + 250 = 256 characters, which comes out only if the two
                    // frames of the patient record were joined.
                    Assert.Equal(256, received.Surname.Length);
                    Assert.Equal("M1", Assert.Single(received.Orders).TestCode);
                }
                finally
                {
                    // Stop is in finally so a failed assertion does not leave the driver running;
                    // using disposes the peer afterwards.
                    driver.Stop();
                }
            }
        }
    }

    // J19 through the program's driver, with Settings in TCP/IP client mode pointed at the peer.
    [Collection("Database")]
    public class LisDataExchangeDriverTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own instance and thus a fresh peer on a new port.
        /// </summary>
        private readonly LisPeer peer = new LisPeer();

        /// <summary>
        /// The fixture is requested only so the database is prepared; it is not kept.
        /// </summary>
        public LisDataExchangeDriverTests(DatabaseFixture db)
        {
        }

        /// <summary>
        /// Settings is a static singleton found by reflection, and its indexer sets values by name.
        /// The values stay in memory for any later test in the process.
        /// </summary>
        private static readonly ApplicationSettingsBase s = (ApplicationSettingsBase)typeof(LisDataExchangeDriver).Assembly
            .GetType("Rotor.Properties.Settings", true).GetProperty("Default").GetValue(null);

        // StandBy with the settings at the peer; in import mode the driver first asks for all pending orders.
        private string StandBy()
        {
            // Every connection value is written on each call, so a test does not rely on what an
            // earlier one left in Settings.
            s["IsLisDataExchangeActivated"] = true;
            s["AstmPhysicalLayer"] = (int)E_AstmPhysicalLayer.TcpIp;
            s["AstmTcpIpMode"] = (int)E_TcpIpMode.Client;
            s["AstmIpAddress"] = "127.0.0.1";
            s["AstmPortNumber"] = peer.Port;
            s["AstmDoPing"] = false;
            s["AstmMode"] = (int)E_AstmMode.Import;
            s["AstmSenderId"] = "ROTOR";
            s["AstmReceiverId"] = "LIS";
            s["AstmAccessPassword"] = "";
            s["AstmEncoding"] = "windows-1251";
            s["UsePrefix"] = false;
            s["UseSuffix"] = false;
            LisDataExchangeDriver.StandBy();
            Assert.True(peer.Accept(10000));
            // The first message after connecting is the driver's own query, which the callers read
            // off here before their exchange.
            return peer.Receive();
        }

        public void Dispose()
        {
            // The driver is shut down before the peer closes, so the peer's socket is still open
            // while the driver ends its connection.
            LisDataExchangeDriver.Shutdown();
            peer.Dispose();
        }

        [Fact]
        public void StandBy_ConnectsAndAsksTheLisForAllOrders()
        {
            string request = StandBy();
            // The header carries the sender and receiver ids set in StandBy, and Q|1|ALL asks for
            // every pending order.
            Assert.StartsWith("H|\\^&|||ROTOR|||||LIS||P|LIS2-A2|", request);
            Assert.EndsWith("\rQ|1|ALL||||||||||O\rL|1|N\r", request);
            Assert.True(LisDataExchangeDriver.CanImportSamplesFromLis());
        }

        [Fact]
        public void QueryForUnknownSample_GetsTheEmptyReply()
        {
            StandBy();
            peer.Send("H|\\^&|||LIS\rQ|1|^NOSUCH" + Guid.NewGuid().ToString("N").Substring(0, 8) + "^||||||||||O\rL|1|N\r", false);
            string reply = peer.Receive();
            Assert.StartsWith("H|\\^&|||ROTOR|||||LIS|", reply);
            Assert.EndsWith("\rL|1|I\r", reply);
        }

        // The order is deleted first (as the samples list does), then reported as cancelled (its result has no values).
        [Fact]
        public void DeletedOrder_ReachesTheLisAsCancelled()
        {
            string unique = Guid.NewGuid().ToString("N").Substring(0, 8);
            var methodic = new Methodic { Name = "M " + unique, ShortName = "M", Code = "M" + unique };
            methodic.Save();
            var sample = new Sample { Prefix = "", Number = "D" + unique, Suffix = "", SamplingDate = new DateTime(2024, 3, 1) };
            sample.Save();
            var order = new SampleOrder { IdSample = sample.Id, IdMethodic = methodic.Id, Status = (int)OrderStatus.Processed, CreatedOn = new DateTime(2024, 3, 1, 10, 20, 30) };
            order.Save();
            new SampleResult { IdOrder = order.Id, ResultStatus = (int)ResultStatus.Successful }.Save();
            StandBy();
            // The special mode is set after StandBy and put back in finally, since Settings
            // outlives the test.
            s["SpecialSystemMode"] = SpecialSystemMode.SendToLisDeletedOrders;
            try
            {
                order.Delete();
                LisDataExchangeDriver.SendRejectedOrderToLis(order);
                // The order record carries the sample number, the methodic code as the fourth test
                // id component, the order's creation time and the sampling date. It ends with the
                // fixed tail that the deleted order must produce.
                Assert.Contains("\rO|1|D" + unique + "||^^^M" + unique + "||20240301102030|20240301||||||||||||||||||P\\X\\I\r", peer.Receive());
            }
            finally
            {
                s["SpecialSystemMode"] = SpecialSystemMode.Usual;
            }
        }

        // A patient imported from the LIS may have no name: it is sent with an empty one, also when an
        // older database keeps NULL for it.
        [Theory]
        [InlineData("Petrov Petr Petrovich", "Petrov^Petr^Petrovich", false)]
        [InlineData(null, "^^", false)]
        [InlineData(null, "^^", true)]
        public void SampleResults_ReachTheLisAsHPORL(string info, string name, bool storedNull)
        {
            string unique = Guid.NewGuid().ToString("N").Substring(0, 8);
            var methodic = new Methodic { Name = "M " + unique, ShortName = "M", Code = "M" + unique };
            methodic.Save();
            var test = new Test { IdMethodic = methodic.Id, Name = "T", Designation = "T", Code = "T1", Type = (int)E_ValueType.Numeric, Unit = "copies/ml" };
            test.Save();
            var patient = new Patient { Info = info, Sex = (int)Sex.Male, Birthday = new DateTime(1980, 5, 17), LisId = "L" + unique };
            patient.Save();
            // The raw UPDATE writes NULL into Info after the save, so the send is tried on a row
            // as an older database holds it.
            if (storedNull)
            {
                new CodingHorror(ROTOR_DB_dboDB.dbo, "UPDATE Patients SET Info = NULL WHERE Id = @1", patient.Id).Execute();
            }
            var sample = new Sample { Prefix = "", Number = "N" + unique, Suffix = "", IdPatient = patient.Id, SamplingDate = new DateTime(2024, 3, 1), SenderInfo = "Dept 3", SenderOrganization = "Clinic 1" };
            sample.Save();
            var order = new SampleOrder { IdSample = sample.Id, IdMethodic = methodic.Id, Status = (int)OrderStatus.Processed, LisUserField = "UF", CreatedOn = new DateTime(2024, 3, 1, 10, 20, 30) };
            order.Save();
            var result = new SampleResult { IdOrder = order.Id, ResultStatus = (int)ResultStatus.Successful };
            result.Save();
            // The value is stored with a decimal comma and exponent, and it must reach the LIS as
            // 1500.
            new SampleResultSet { IdResult = result.Id, IdTest = test.Id, ResultValue = "1,5E+03" }.Save();
            StandBy();

            LisDataExchangeDriver.SendSampleResultsToLis(result);

            // Splitting on CR leaves the header first, which Skip(1) drops, and an empty string
            // after the terminator's CR.
            var lines = peer.Receive().Split('\r');
            Assert.Equal(new[]
            {
                "P|1|L" + unique + "|" + patient.Id + "||" + name + "||19800517|M",
                "O|1|N" + unique + "||^^^M" + unique + "||20240301102030|20240301|||Dept 3||||Clinic 1||||UF|||||||P",
                "R|1|^^^M" + unique + "^T1|1500|copies/ml||||F",
                "L|1|N",
                ""
            }, lines.Skip(1));
        }
    }
}
