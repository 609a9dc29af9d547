/*
 * Adapts a WinPort handle to the SerialConnection contract: the base class drives open, close,
 * read, write and purge through the Internal* overrides, each of which forwards to the single
 * WinPort held in port. Line settings are written to port under a lock on the port object, and
 * baud-rate and full parameter changes are passed to Mon as info messages. A read that returns no
 * bytes comes out of WinPort as TimeoutException and is turned here into a response-timeout
 * ECommException.
 */
using Galsanor.Comms.Win;
using System;
using System.IO.Ports;

namespace Galsanor.Comms.Connections
{
    public class _WinPortConnection : SerialConnection
    {
        /// <summary>
        /// Releases the port only on an explicit dispose; nulling it makes a second call do nothing
        /// and lets setReadTimeout's null check skip the port afterwards.
        /// </summary>
        public override void Dispose(bool disposing){
            if(disposing && port != null){
                port.Dispose();
                port = null;
            }
        }

        /// <summary>
        /// Порт модема
        /// </summary>
        public WinPort port { get; protected set; }

        /// <summary>
        /// Builds a port with no name or line settings, for subclasses that set port themselves
        /// through the protected setter; until then ResourceName returns null.
        /// </summary>
        protected _WinPortConnection(string address, int readTimeout) : base(readTimeout, address){
            port = new WinPort{ ReadTimeout = readTimeout};
        }

        /// <summary>
        /// Создает связь через COM-порт
        /// </summary>
        public _WinPortConnection(int readTimeout, string portName, BaudRate baudRate, System.IO.Ports.StopBits stopBits)
        :base(readTimeout, portName){
            // A zero BaudRate falls back to 2400, so default(BaudRate) opens at 2400 baud; any
            // other value is used as its numeric rate, always with 8 data bits and no parity.
            int br = (baudRate == 0) ? 2400 : (int)baudRate;
            port = new WinPort(portName, br, System.IO.Ports.Parity.None, 8,stopBits){ ReadTimeout = readTimeout};
        }

        public override string ResourceName{
            get { return port.PortName; }
        }

        void Port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e){
         }

        /// <summary>
        /// port is still null while the base constructor runs and again after Dispose, so the
        /// timeout is always stored in the base but only passed on when a port exists.
        /// </summary>
        protected override void setReadTimeout(int newTimeout){
            base.setReadTimeout(newTimeout);
            if( port != null)
                port.ReadTimeout = newTimeout;
         }

        /// <summary>
        /// DTR is raised and the current ReadTimeout copied onto the port after opening, so a
        /// timeout set before Open carries over; no connection details are reported.
        /// </summary>
        protected override void InternalOpen(out string connectionDetails)
        {
            connectionDetails = null;
            Mon(MonitorEventType.MSG_INFO, null, string.Format("@ Baudrate = {0}", port.BaudRate));
            port.Open();
            port.DtrEnable = true;
            port.ReadTimeout = ReadTimeout;
        }

        protected override void InternalClose(){
            port.Close();
        }

        /// <exception cref="ECommException"> Если модем не отвечает или отвечает с ошибкой</exception>
        protected override int InternalRead(byte[] buf, int Start,int MaxLength){
            try{
                return port.Read(buf,Start,MaxLength);
            }catch(Exception e){
                // Only an exact TimeoutException, which WinPort.Read throws when no byte arrives,
                // becomes a response-timeout error; derived types and IOException from failed
                // native calls are rethrown with their stack intact.
                if(e.GetType() == typeof (TimeoutException))
                    throw new ECommException(ExcSeverity.EXC_ERROR, CommError.COMMERR_RESPONSE_TIMEOUT);
                throw;
            }
         }

        protected override void InternalWrite(byte[] buf, int Start, int nBytes){
            port.Write(buf, Start, nBytes);
        }

        /// <summary>
        /// Skipped unless the connection is open, since the port handle is null before Open and
        /// after Close.
        /// </summary>
        protected override void InternalPurgeComms(PurgeFlags what)
        { if (State != ConnectionState.OPENED)
                return;
            port.PurgeComms( what.HasFlag(PurgeFlags.TX), what.HasFlag(PurgeFlags.RX));
	    }

        public override void SetStopBits(StopBits stopBits)
        {
            // Locking the port object serialises this with BaudRate and SetParams; only One and
            // Two are mapped, so any other StopBits value leaves the port setting unchanged.
            lock (port)
            {
                switch (stopBits)
                {
                    case Comms.StopBits.One:
                        port.StopBits = System.IO.Ports.StopBits.One;
                        break;
                    case Comms.StopBits.Two:
                        port.StopBits = System.IO.Ports.StopBits.Two;
                        break;
                }
            }
        }

        public override BaudRate BaudRate
        {
            get{ return (BaudRate) port.BaudRate; }
            set
            {
                lock (port)
                {
                    port.BaudRate = (int) value;
                    Mon(MonitorEventType.MSG_INFO, null, string.Format("@ Baudrate = {0}", value));
                }
            }
        }

        /// <summary>
        /// Проверяет, отличается ли данное соединение от заданного (по параметрам основного ресурса)
        /// </summary>
        /// <param name="Target">Другое соединение</param>
        /// <returns>true, Если отличается. К примеру, по номеру COM-порта. </returns>
        protected override bool isConflictingWith(Connection Target)
        {
            // Returns true only when Target is also a _WinPortConnection on the same port name;
            // for any other type cTarget is null, the null name compares unequal, and the result
            // is false.
            var cTarget = Target as _WinPortConnection;
            if (cTarget?.port.PortName != port.PortName)
                return false; // Все в порядке
            return true;
        }

        public override void SetParams(BaudRate baudRate, int DataBits, StopBits StopBits, Parity Parity)
        {
            // The lock is re-entrant, so the nested SetStopBits call, which takes the same lock,
            // does not block; an unsupported parity throws after baud rate, data bits and stop
            // bits are already assigned.
            lock (port)
            {
                port.BaudRate = (int)baudRate;
                port.DataBits = DataBits;
                SetStopBits(StopBits);
                switch (Parity)
                {
                    case Comms.Parity.NONE:
                        port.Parity = System.IO.Ports.Parity.None;
                        break;
                    case Comms.Parity.ODD:
                        port.Parity = System.IO.Ports.Parity.Odd;
                        break;
                    case Comms.Parity.EVEN:
                        port.Parity = System.IO.Ports.Parity.Even;
                        break;
                    default:
                        throw new Exception("unsupported parity");
                }
            }
            // Runs after the lock is released; with parity None, ParityReplace keeps whatever
            // value it had.
            if (port.Parity != System.IO.Ports.Parity.None)
                port.ParityReplace = 00; //fParityErr=true, чтобы можно было читать данные с ошибкой четности
            Mon(MonitorEventType.MSG_INFO, null, String.Format("@ port set to {0} {1},{2},{3}", baudRate, DataBits,
                                                               Parity, StopBits));
        }
    }
}
