/*
 * Runs protocol calls against a loopback TCP peer that answers with a corrupted frame or not at
 * all. Each case checks both the reason carried by the thrown ECommException and the exact
 * sequence of protocol events. The cases cover the M4 short and extended frames and the SP bus.
 * failedCall gives each case a fresh protocol, connection and listener, so events from one case
 * never reach another.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Galsanor.Comms;
using Galsanor.Comms.Connections;
using Galsanor.Comms.Protocols;
using Galsanor.Comms.Protocols.M4;
using Galsanor.Comms.Protocols.SPBus;
using Galsanor.Meters;
using Xunit;
using ProtoEvent = Galsanor.Comms.Protocols.Protocol.ProtoEvent;

namespace Galsanor.Tests
{
    public class ProtocolTests
    {
        // one call of the protocol against a peer that answers the request frame with reply(request)
        // (null: no answer); the bus counts both the events and the exception's reason
        private static ECommException failedCall(Protocol proto, FrameReader.Measure measure, Func<byte[], byte[]> reply,
            Action call, List<ProtoEvent> events)
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var conn = new TCPConnection(300, "127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port);
                // The connection opens when the protocol first needs it.
                conn.OnConnectRequired += (s, e) => conn.Open();
                proto.connection = conn;
                proto.OnEvent += events.Add;
                // its own thread: a pool thread may come later than the protocol's 300 ms wait
                var peer = Task.Factory.StartNew(() =>
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var stream = client.GetStream();
                        // FrameReader reads exactly one request frame, its length found by
                        // measure, before reply sees it.
                        var answer = reply(new FrameReader(stream.Read).Next(measure));
                        if (answer != null) { stream.Write(answer, 0, answer.Length); }
                        // Blocks until the connection is closed, so the peer stays connected
                        // through the protocol's wait.
                        stream.ReadByte();
                    }
                }, TaskCreationOptions.LongRunning);
                var ex = Assert.Throws<ECommException>(call);
                // Closing releases the peer's ReadByte, and Wait then rethrows anything the peer
                // threw.
                conn.Close();
                peer.Wait();
                return ex;
            }
            finally
            {
                listener.Stop();
            }
        }

        private static byte[] corrupt(byte[] frame)
        {
            // Changes the second-to-last byte in place. XOR with the non-zero 0x5A always alters
            // it, so the frame no longer checks.
            frame[frame.Length - 2] ^= 0x5A;
            return frame;
        }

        [Fact]
        public void BadChecksumsAndMissingRepliesAreCountedAsTheBusExpects()
        {
            // Gives the length of an M4 frame from its first n bytes; the peer uses it to read the
            // request.
            FrameReader.Measure m4 = (b, n) => Packet.FrameLength(b, n, Packet.RequestDataLength);
            var meter4 = (Galsanor4L)Meter.SPT943;

            // M4 short frame with a bad checksum
            var proto4 = new M4Protocol(BaudRate.Baud9600);
            var events = new List<ProtoEvent>();
            // The reply copies the request's NT from byte 1 and carries the six data bytes ReadRAM
            // asks for, so only the check fails.
            var ex = failedCall(proto4, m4,
                req => corrupt(new Packet { NT = req[1], FunctionCode = Packet.Opcode.READ_RAM, Data = new byte[6] }.ToBytes()),
                () => proto4.ReadRAM(meter4, 1, 243, 6), events);
            Assert.Equal(CommError.BadCRC, ex.Reason);
            // Exactly one send and one CRC error: the exception follows without any resend.
            Assert.Equal(new[] { ProtoEvent.PacketSent, ProtoEvent.RxCrcError }, events.ToArray());

            // M4 extended frame with a bad CRC
            proto4 = new M4Protocol(BaudRate.Baud9600);
            events = new List<ProtoEvent>();
            ex = failedCall(proto4, m4,
                req => corrupt(new Packet { NT = req[1], Extended = true, ID = req[3], FunctionCode = Packet.Opcode.READ_RSP }.ToBytes()),
                () => { bool[] notFilled; proto4.readTagsM4((Galsanor4M)Meter.SPT944, 2, new[] { 0 }, new[] { 1024 }, out notFilled); }, events);
            Assert.Equal(CommError.BadCRC, ex.Reason);
            Assert.Equal(new[] { ProtoEvent.PacketSent, ProtoEvent.RxCrcError }, events.ToArray());

            // SP bus: the request echoed with a bad CRC
            var proto6 = new SPBusProtocol(false);
            events = new List<ProtoEvent>();
            // The request is parsed and serialised again, so the echo is a well-formed SP bus
            // frame apart from the changed byte.
            ex = failedCall(proto6, Galsanor6.Packet.FrameLength, req => corrupt(Galsanor6.Packet.Parse(req, 0).ToBytes()),
                () => proto6.GetDeviceClock(Meter.X601, 128, 1), events);
            Assert.Equal(CommError.BadCRC, ex.Reason);
            Assert.Equal(new[] { ProtoEvent.PacketSent, ProtoEvent.RxCrcError }, events.ToArray());

            // no reply within the connection's ReadTimeout
            proto4 = new M4Protocol(BaudRate.Baud9600);
            events = new List<ProtoEvent>();
            // null makes the peer send nothing, so the read waits out the 300 ms timeout.
            ex = failedCall(proto4, m4, req => null, () => proto4.ReadFlashBytes(meter4, 1, 560, 16), events);
            Assert.Equal(CommError.Timeout, ex.Reason);
            Assert.Equal(new[] { ProtoEvent.PacketSent, ProtoEvent.RxTimeout }, events.ToArray());
        }
    }
}
