/*
 * Opens a TCP client with Nagle's delay turned off, so short request frames leave at once.
 */
using System.Net.Sockets;

namespace Galsanor.Comms.Connections
{
    /// <summary>
    /// TCP-клиент: поток байтов к хосту:порту (например, к преобразователю Ethernet-RS485).
    /// </summary>
    public class TCPConnection : SocketConnection
    {
        public TCPConnection(int readTimeout, string host, ushort port)
            : base(readTimeout, host, port)
        {
        }

        protected override void InternalOpen(out string connectionDetails)
        {
            var client = new TcpClient();
            client.NoDelay = true;
            // The socket is stored before Connect, so if Connect fails, the InternalClose that
            // Connection.Open calls can still close it.
            socket = client.Client;
            client.Connect(host, port);
            connectionDetails = string.Format("TCP {0} -> {1}", socket.LocalEndPoint, socket.RemoteEndPoint);
        }
    }
}
