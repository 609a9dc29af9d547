/*
 * Exercises the three line types from the bus's side. A TCP line opens itself through
 * OnConnectRequired on its first write, reads back what a loopback peer sends and reports
 * CommError.Timeout once nothing more arrives. A UDP line hands a datagram out across several
 * reads. A Radius line with no gateway fails to open with the bus back-off severity.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Galsanor.Comms;
using Galsanor.Comms.Connections;
using Xunit;

namespace Galsanor.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void TcpConnectionOpensOnDemandExchangesTimesOutAndCloses()
        {
            // Port 0 lets the system pick a free port; the connection is later given the port the
            // listener actually bound.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var conn = new TCPConnection(300, "127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port);
                var states = new List<ConnectionState>();
                conn.OnConnectionStateChange += s => states.Add(s);
                // as the bus does: the line is opened when the protocol first needs it
                conn.OnConnectRequired += (s, e) => conn.Open();

                // Nothing has opened the line yet, so this write must raise OnConnectRequired, and
                // that opens the line before the bytes go out.
                conn.Write(new byte[] { 0x10, 0x01, 0x16 }, 0, 3);
                using (var peer = listener.AcceptTcpClient())
                {
                    var stream = peer.GetStream();
                    var got = new byte[3];
                    // A stream read may return fewer bytes than asked for, so it loops until all
                    // three have arrived.
                    for (int n = 0; n < 3; ) { n += stream.Read(got, n, 3 - n); }
                    Assert.Equal(new byte[] { 0x10, 0x01, 0x16 }, got);

                    stream.Write(new byte[] { 0x55, 0xAA }, 0, 2);
                    var buf = new byte[8];
                    int rx = 0;
                    // Reading at offset 1 checks that Read honours the offset: buf[0] must stay 0
                    // while the two bytes land in buf[1] and buf[2].
                    while (rx < 2) { rx += conn.Read(buf, 1 + rx, 7 - rx); }
                    Assert.Equal(new byte[] { 0, 0x55, 0xAA }, new[] { buf[0], buf[1], buf[2] });

                    // nothing more comes: the bus counts only CommError.Timeout as a timeout
                    var ex = Assert.Throws<ECommException>(() => conn.Read(buf, 0, 8));
                    Assert.Equal(CommError.Timeout, ex.Reason);

                    conn.Close();
                }
                // Exactly these four states must be reported, so the write opened the line once
                // and the timeout did not close or reopen it.
                Assert.Equal(new[] { ConnectionState.Opening, ConnectionState.Open, ConnectionState.Closing, ConnectionState.Closed }, states.ToArray());
            }
            finally
            {
                // In finally, so the port is released even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void UdpReadReturnsTheRestOfADatagramOnTheNextRead()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var peerEp = (IPEndPoint)peer.Client.LocalEndPoint;
                var conn = new UDPConnection(1000, "127.0.0.1", (ushort)peerEp.Port);
                conn.Open();
                // The peer only learns the connection's endpoint from a datagram it receives, and
                // it answers to that endpoint.
                conn.Write(new byte[] { 1 }, 0, 1);
                var from = new IPEndPoint(IPAddress.Any, 0);
                peer.Receive(ref from);
                peer.Send(new byte[] { 1, 2, 3, 4, 5 }, 5, from);

                var buf = new byte[5];
                // Asking for 2 of a 5-byte datagram returns 2; the remaining 3 must come from the
                // next read rather than being lost.
                Assert.Equal(2, conn.Read(buf, 0, 2));
                Assert.Equal(3, conn.Read(buf, 2, 3));
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, buf);
                conn.Close();
            }
        }

        [Fact]
        public void RadiusOpenWithoutAGatewayFailsWithTheBusBackOff()
        {
            // no gateway listens (and under Mono Radius.Helper cannot even initialise): Open must
            // fail as ECommException with SevereWaitRecover, so the bus thread waits and retries
            var conn = new RadiusConnection(300, "127.0.0.1", ServerJobTests.freePort(), "user", "password", "adapter", "bus1");
            var ex = Assert.Throws<ECommException>(() => conn.Open());
            Assert.Equal(ExcSeverity.SevereWaitRecover, ex.Severity);
            // The failed open leaves no half-open line behind.
            Assert.Equal(ConnectionState.Closed, conn.State);
        }
    }
}
