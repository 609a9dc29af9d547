/*
 * Shared socket handling for TCP and UDP: the subclass creates and connects the socket when
 * opening. Reading first polls for up to ReadTimeout, so a silent line raises TimeoutException
 * instead of blocking in Receive. Closing closes the socket and forgets it.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace Galsanor.Comms.Connections
{
    /// <summary>
    /// Общее для соединений через сокет (TCP, UDP): адрес хост:порт, чтение с ожиданием
    /// ReadTimeout, запись, очистка приема.
    /// </summary>
    public abstract class SocketConnection : Connection
    {
        protected readonly string host;
        protected readonly ushort port;
        protected Socket socket;

        protected SocketConnection(int readTimeout, string host, ushort port)
            : base(readTimeout, host + ":" + port)
        {
            this.host = host;
            this.port = port;
        }

        protected override void InternalClose()
        {
            if (socket != null) { socket.Close(); socket = null; }
        }

        /// <exception cref="TimeoutException">ничего не пришло за ReadTimeout</exception>
        protected void waitData()
        {
            // Poll takes microseconds: a ReadTimeout of 500 ms becomes 500000.
            if (!socket.Poll(ReadTimeout * 1000, SelectMode.SelectRead)) { throw new TimeoutException(); }
        }

        protected override int InternalRead(byte[] buf, int start, int maxLength)
        {
            waitData();
            int n = socket.Receive(buf, start, maxLength, SocketFlags.None);
            // Poll reported the socket readable, but Receive got 0 bytes: the peer has shut down.
            // This raises IOException, not a timeout.
            if (n == 0) { throw new IOException("соединение закрыто удаленной стороной: " + address); }
            return n;
        }

        protected override void InternalWrite(byte[] buf, int start, int count)
        {
            socket.Send(buf, start, count, SocketFlags.None);
        }

        protected override void InternalPurgeComms(PurgeFlags what)
        {
            if (socket == null || !what.HasFlag(PurgeFlags.RX)) { return; }
            var junk = new byte[4096];
            // Drains whatever is already buffered, in 4096-byte chunks; the TX flag is ignored
            // because sent data cannot be taken back.
            while (socket.Available > 0) { socket.Receive(junk); }
        }
    }
}
