/*
 * Abstract base for serial-line connections: adds baud rate, stop bits and full line parameters on
 * top of Connection, which each subclass applies to its own port.
 */
namespace Galsanor.Comms.Connections
{
    /// <summary>
    /// Соединение через последовательный порт: добавляет параметры линии.
    /// </summary>
    public abstract class SerialConnection : Connection
    {
        protected SerialConnection(int readTimeout, string address)
            : base(readTimeout, address)
        {
        }

        public abstract BaudRate BaudRate { get; set; }

        public abstract void SetStopBits(StopBits stopBits);

        public abstract void SetParams(BaudRate baudRate, int DataBits, StopBits StopBits, Parity Parity);
    }
}
