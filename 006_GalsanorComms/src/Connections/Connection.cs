using System;
using System.Collections.Generic;

namespace Galsanor.Comms.Connections
{
    /// <summary>
    /// Коммуникационное соединение шины: открытие и закрытие линии, чтение и запись байтов,
    /// события состояния и журнала, кадры для монитора обмена.
    /// Наследник реализует Internal*-методы; все остальное делает этот класс.
    /// </summary>
    public abstract class Connection : IDisposable
    {
        public delegate void LogEventDelegate(CommsLogLevel level, string message, Exception exc);
        public delegate void ConnectionStateChangeDelegate(ConnectionState newState);

        /// <summary> сообщение для журнала сервера </summary>
        public event LogEventDelegate OnLogEvent;
        /// <summary>
        /// Линия нужна протоколу, а соединение закрыто. Обработчик открывает соединение
        /// или отказывает, бросая ECommException.
        /// </summary>
        public event EventHandler OnConnectRequired;
        /// <summary> состояние соединения изменилось </summary>
        public event ConnectionStateChangeDelegate OnConnectionStateChange;

        #region монитор обмена
        public enum MonitorEventType
        {
            RX,
            TX,
            START,
            MSGSTART,
            MSGEND,
            INFO,
            MSG_INFO = INFO
        }

        /// <summary> событие обмена для монитора </summary>
        public class MonitorEvent
        {
            public DateTime timestamp;
            public MonitorEventType evtType;
            public string address;
            public byte[] data;
            public string info;

            public MonitorEvent(MonitorEventType evtType, string address, byte[] data, string info)
            {
                this.timestamp = DateTime.Now;
                this.evtType = evtType;
                this.address = address;
                this.data = data;
                this.info = info;
            }
        }

        /// <summary> кадры всех соединений процесса (подписывается CommMonitor) </summary>
        internal static event Action<MonitorEvent> MonitorFeed;

        private static readonly List<Connection> openConnections = new List<Connection>();

        /// <summary> открытые соединения процесса </summary>
        internal static Connection[] OpenConnections
        {
            get { lock (openConnections) { return openConnections.ToArray(); } }
        }

        protected void Mon(MonitorEventType evtType, byte[] data, string info)
        {
            var feed = MonitorFeed;
            if (feed != null) { feed(new MonitorEvent(evtType, address, data, info)); }
        }

        private void monData(MonitorEventType evtType, byte[] buf, int start, int count)
        {
            if (MonitorFeed == null) { return; }
            var data = new byte[count];
            Array.Copy(buf, start, data, 0, count);
            Mon(evtType, data, null);
        }
        #endregion

        private readonly object sync = new object();
        private int readTimeout;

        /// <summary> адрес соединения (порт, модем, хост:порт) для монитора </summary>
        public string address { get; private set; }

        public ConnectionState State { get; private set; }

        /// <summary> время последнего приема </summary>
        public DateTime LastRXTime { get; private set; }

        protected Connection(int readTimeout, string address)
        {
            this.readTimeout = readTimeout;
            this.address = address;
            State = ConnectionState.Closed;
        }

        /// <summary> таймаут чтения, мс </summary>
        public int ReadTimeout
        {
            get { return readTimeout; }
            set { setReadTimeout(value); }
        }

        protected virtual void setReadTimeout(int newTimeout)
        {
            readTimeout = newTimeout;
        }

        /// <summary> занимаемый коммуникационный ресурс </summary>
        public virtual string ResourceName
        {
            get { return address; }
        }

        /// <summary> true, если соединение занимает тот же ресурс, что и target </summary>
        public bool ConflictsWith(Connection target)
        {
            return isConflictingWith(target);
        }

        protected virtual bool isConflictingWith(Connection target)
        {
            return target.ResourceName == ResourceName;
        }

        /// <summary> счетчиков у соединения нет: пакеты и ошибки считает шина </summary>
        public void ResetStatistics()
        {
        }

        private void setState(ConnectionState newState)
        {
            State = newState;
            var handler = OnConnectionStateChange;
            if (handler != null) { handler(newState); }
        }

        private void log(CommsLogLevel level, string message, Exception exc = null)
        {
            var handler = OnLogEvent;
            if (handler != null) { handler(level, message, exc); }
        }

        public void Open()
        {
            lock (sync)
            {
                if (State == ConnectionState.Open) { return; }
                setState(ConnectionState.Opening);
                string details;
                try
                {
                    InternalOpen(out details);
                }
                catch (Exception)
                {
                    try { InternalClose(); } catch (Exception) { }
                    setState(ConnectionState.Closed);
                    throw;
                }
                lock (openConnections) { openConnections.Add(this); }
                setState(ConnectionState.Open);
                Mon(MonitorEventType.START, null, details ?? ResourceName);
                log(CommsLogLevel.Info, "соединение установлено " + (details ?? ResourceName));
            }
        }

        public void Close()
        {
            lock (sync)
            {
                if (State == ConnectionState.Closed) { return; }
                setState(ConnectionState.Closing);
                try
                {
                    InternalClose();
                }
                finally
                {
                    lock (openConnections) { openConnections.Remove(this); }
                    setState(ConnectionState.Closed);
                }
                log(CommsLogLevel.Info, "соединение закрыто");
            }
        }

        // линия нужна, а соединение закрыто: попросить владельца открыть его
        private void connectIfRequired()
        {
            if (State == ConnectionState.Open) { return; }
            var handler = OnConnectRequired;
            if (handler != null) { handler(this, EventArgs.Empty); }
            if (State != ConnectionState.Open) { throw new InvalidOperationException("соединение не открыто: " + ResourceName); }
        }

        public void Write(byte[] buf, int start, int count)
        {
            connectIfRequired();
            InternalWrite(buf, start, count);
            monData(MonitorEventType.TX, buf, start, count);
        }

        /// <summary>
        /// Читает то, что пришло (от 1 до maxLength байтов), ожидая не дольше ReadTimeout.
        /// </summary>
        /// <exception cref="ECommException">ничего не пришло (Reason = CommError.Timeout)</exception>
        public int Read(byte[] buf, int start, int maxLength)
        {
            connectIfRequired();
            int n;
            try
            {
                n = InternalRead(buf, start, maxLength);
            }
            catch (TimeoutException)
            {
                throw new ECommException(ExcSeverity.Hardwear, CommError.Timeout, "нет ответа за " + ReadTimeout + " мс");
            }
            LastRXTime = DateTime.Now;
            monData(MonitorEventType.RX, buf, start, n);
            return n;
        }

        public void PurgeComms(PurgeFlags what)
        {
            InternalPurgeComms(what);
        }

        public void Dispose()
        {
            Close();
            Dispose(true);
        }

        public virtual void Dispose(bool disposing)
        {
        }

        protected abstract void InternalOpen(out string connectionDetails);
        protected abstract void InternalClose();
        /// <exception cref="TimeoutException">ничего не пришло за ReadTimeout</exception>
        protected abstract int InternalRead(byte[] buf, int start, int maxLength);
        protected abstract void InternalWrite(byte[] buf, int start, int count);
        protected abstract void InternalPurgeComms(PurgeFlags what);
    }
}
