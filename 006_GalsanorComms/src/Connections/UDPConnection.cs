/*
 * UDP client whose reads come from one buffered datagram at a time, so a reply larger than the
 * caller's buffer is handed out over several reads.
 */
using System;
using System.Net.Sockets;

namespace Galsanor.Comms.Connections
{
    /// <summary>
    /// UDP-клиент: датаграммы к хосту:порту. Непрочитанный остаток датаграммы отдается
    /// следующими чтениями.
    /// </summary>
    public class UDPConnection : SocketConnection
    {
        /// <summary>
        /// 65536 bytes holds any UDP datagram.
        /// </summary>
        private readonly byte[] datagram = new byte[65536];
        private int pending, pendingPos;

        public UDPConnection(int readTimeout, string host, ushort port)
            : base(readTimeout, host, port)
        {
        }

        protected override void InternalOpen(out string connectionDetails)
        {
            var client = new UdpClient();
            socket = client.Client;
            client.Connect(host, port);
            // Drops any leftover from a previous session.
            pending = 0;
            connectionDetails = string.Format("UDP {0} -> {1}", socket.LocalEndPoint, socket.RemoteEndPoint);
        }

        protected override int InternalRead(byte[] buf, int start, int maxLength)
        {
            if (pending == 0) {
                waitData();
                // On a datagram socket, one Receive returns one datagram.
                pending = socket.Receive(datagram);
                pendingPos = 0;
            }
            // With a 20-byte datagram and maxLength 8, reads return 8, 8 and 4; only the next read
            // waits again.
            int n = Math.Min(maxLength, pending);
            Array.Copy(datagram, pendingPos, buf, start, n);
            pendingPos += n;
            pending -= n;
            return n;
        }

        protected override void InternalPurgeComms(PurgeFlags what)
        {
            base.InternalPurgeComms(what);
            // The base has drained the socket; this also drops the unread rest of the buffered
            // datagram.
            if (what.HasFlag(PurgeFlags.RX)) { pending = 0; }
        }
    }
}
