/*
 * Wraps a SerialPort that is built once with 8 data bits and no parity; its read timeout follows
 * the connection's ReadTimeout. Open, Close, Read and Write map straight onto the port. The
 * BaudRate, StopBits and Parity enums are cast by value to the System.IO.Ports types, so their
 * numbers are used as they stand.
 */
using System.IO.Ports;

namespace Galsanor.Comms.Connections
{
    /// <summary>
    /// Соединение через COM-порт (System.IO.Ports.SerialPort), 8 бит данных, без четности.
    /// </summary>
    public class SerialPortConnection : SerialConnection
    {
        /// <summary>
        /// COM-порт
        /// </summary>
        public SerialPort port;

        /// <summary>
        /// Создает связь через COM-порт; скорость 0 - 2400 бит/с
        /// </summary>
        public SerialPortConnection(int readTimeout, string portName, BaudRate baudRate, StopBits stopBits)
            : base(readTimeout, portName)
        {
            // The enum's numeric value is passed as bits per second; only 0 is replaced, by 2400.
            int br = (baudRate == 0) ? 2400 : (int)baudRate;
            port = new SerialPort(portName, br, System.IO.Ports.Parity.None, 8, (System.IO.Ports.StopBits)stopBits);
            port.ReadTimeout = readTimeout;
        }

        public override string ResourceName
        {
            // Conflicts are checked by port name, so any two connections on the same COM port
            // conflict.
            get { return port.PortName; }
        }

        protected override void setReadTimeout(int newTimeout)
        {
            base.setReadTimeout(newTimeout);
            // The base keeps the value for ReadTimeout; the port needs it too, because
            // SerialPort.Read waits by its own timeout.
            port.ReadTimeout = newTimeout;
        }

        protected override void InternalOpen(out string connectionDetails)
        {
            port.Open();
            port.DtrEnable = true;
            connectionDetails = string.Format("{0} {1} бит/с", port.PortName, port.BaudRate);
        }

        protected override void InternalClose()
        {
            port.Close();
        }

        protected override int InternalRead(byte[] buf, int start, int maxLength)
        {
            // When nothing arrives within port.ReadTimeout, SerialPort.Read throws
            // TimeoutException, which Connection.Read turns into ECommException with
            // CommError.Timeout.
            return port.Read(buf, start, maxLength);
        }

        protected override void InternalWrite(byte[] buf, int start, int count)
        {
            port.Write(buf, start, count);
        }

        protected override void InternalPurgeComms(PurgeFlags what)
        {
            // Discarding buffers on a closed SerialPort throws, so purging a closed connection
            // does nothing.
            if (!port.IsOpen) { return; }
            if (what.HasFlag(PurgeFlags.RX)) { port.DiscardInBuffer(); }
            if (what.HasFlag(PurgeFlags.TX)) { port.DiscardOutBuffer(); }
        }

        public override BaudRate BaudRate
        {
            get { return (BaudRate)port.BaudRate; }
            set
            {
                port.BaudRate = (int)value;
                // Baud changes are reported to the monitor; SetStopBits is not.
                Mon(MonitorEventType.INFO, null, string.Format("@ Baudrate = {0}", value));
            }
        }

        public override void SetStopBits(StopBits stopBits)
        {
            port.StopBits = (System.IO.Ports.StopBits)stopBits;
        }

        public override void SetParams(BaudRate baudRate, int DataBits, StopBits StopBits, Parity Parity)
        {
            port.BaudRate = (int)baudRate;
            port.DataBits = DataBits;
            port.StopBits = (System.IO.Ports.StopBits)StopBits;
            port.Parity = (System.IO.Ports.Parity)Parity;
            Mon(MonitorEventType.INFO, null, string.Format("@ port set to {0} {1},{2},{3}", baudRate, DataBits, Parity, StopBits));
        }

        public override void Dispose(bool disposing)
        {
            // Connection.Dispose calls this after Close, so the port is already closed here.
            if (disposing) { port.Dispose(); }
        }
    }
}
