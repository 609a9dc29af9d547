/*
 * Runs one communication bus: it builds a Connection from the configuration node, attaches the
 * given Protocol to it, and counts packets and errors, raising an event on each change. Start
 * hooks the connection events and starts a background thread. Each pass of that thread opens the
 * connection if required, sends TCP keepalives, and gives one counter a time slice, cycling
 * through the bus's counters in order and pausing after an idle round. Errors are counted and
 * handled by severity: a doubling wait for Radius, a stop for fatal errors, and otherwise a close
 * and doubling reconnect pause while pending requests are failed. Stop signals the thread, closes
 * the connection, joins or aborts the thread, and then fails pending requests and resets each
 * counter. Subclasses supply the protocol-specific operations.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

using Galsanor.Comms;
using Galsanor.Config;
using Galsanor.Comms.Connections;
using Galsanor.Comms.Protocols;
using Galsanor.WinUtils;

namespace Galsanor.Core.Runtime
{
    /// <summary>
    /// Шина. Объект времени выполнения, соответствующий шине в конфигурационном дереве.
    /// </summary>
    public abstract class Bus : RuntimeNode
    {
        #region поля времени выполнения
        /// <summary>
        /// Состояние шины
        /// </summary>
        public BusState BusState;


        /// <summary>
        /// Конфигурационный узел, соответствующий этому объекту времени выполнения
        /// </summary>
        public CBus cfgBus
        {
            // A direct cast, so it throws InvalidCastException if the configuration node is not a
            // CBus.
            get { return (CBus)cfgNode; }
        }

        // свойства - копии соответствующих полей конфигурационного узла
        public ConnectionType ConnectionType { get { return cfgBus.ConnectionType; } }
        public int InactivityTimeout { get { return cfgBus.InactivityTimeout; } }

        /// <summary>
        /// Таймаут последовательного порта
        /// </summary>
        public int Timeout
        {
            get { return cfgBus.Timeout; }
            // Writes the configuration value and also applies it at once as the read timeout of
            // the live connection, if one exists.
            set { cfgBus.Timeout = value; if (Connection != null) { Connection.ReadTimeout = value; } }
        }

        /// <summary>
        /// Телефонный номер для подключения (используется только для модемного соединения)
        /// </summary>
        public string PhoneNumber { get { return cfgBus.PhoneNumber; } }
        /// <summary>
        /// Имя модема (используется только для модемного соединения)
        /// </summary>
        public string ModemName { get { return cfgBus.ModemName; } }
        /// <summary>
        /// Используемый COM-порт
        /// </summary>
        public string ComPort { get { return cfgBus.ComPort; } }
        /// <summary>
        /// Скорость обмена по последовательному порту (бит/с)
        /// </summary>
        public BaudRate ComPortBaudRate { get { return cfgBus.ComPortBaudRate; } }
        /// <summary>
        /// ко-во стоп-битов последовательного интерфейса
        /// </summary>
        public StopBits ComPortStopBits { get { return cfgBus.ComPortStopBits; } }
        public string IPAddress { get { return cfgBus.IPAddress; } }
        public ushort IPPort { get { return cfgBus.IPPort; } }

        internal Galsanor.Comms.Protocols.Protocol protocol { get; private set; }

        /// <summary>
        /// Init runs before the connection exists, so its statistics reset skips the connection.
        /// protocol.connection gets whatever CreateConnection left in mConnection, which is null if
        /// creation failed and was logged.
        /// </summary>
        public Bus(CBus bus, Galsanor.Comms.Protocols.Protocol protocol)
            : base(bus)
        {
            Init();
            busStoppedEvent = new ManualResetEvent(false);
            CreateConnection();
            this.protocol = protocol;
            protocol.connection = mConnection;
            protocol.OnEvent += protocolEventHandler;
        }

        // учет событий протокола в счетчиках шины
        private void protocolEventHandler(Galsanor.Comms.Protocols.Protocol.ProtoEvent eventType)
        {
            // Each increment goes through a property setter, so every protocol event also raises
            // OnBusEvent; event types not listed are ignored.
            switch (eventType)
            {
                case Galsanor.Comms.Protocols.Protocol.ProtoEvent.PacketSent:
                    TxPacketCount++;
                    break;
                case Galsanor.Comms.Protocols.Protocol.ProtoEvent.PacketReceived:
                    RxPacketCount++;
                    break;
                case Galsanor.Comms.Protocols.Protocol.ProtoEvent.RxTimeout:
                    TimeoutsCount++;
                    break;
                case Galsanor.Comms.Protocols.Protocol.ProtoEvent.RxCrcError:
                    CrcErrorsCount++;
                    break;
                case Galsanor.Comms.Protocols.Protocol.ProtoEvent.RxGeneralError:
                    GenErrorsCount++;
                    break;
            }
        }

        /// <summary>
        /// Backing fields for the counters below; ResetStatistics writes them directly.
        /// </summary>
        private int _txPktCnt, _rxPktCnt, _timeoutsCnt, _crcErrorsCnt, _genErrorsCnt;

        /// <summary>
        /// счетчик посланных пакетов
        /// </summary>
        public int TxPacketCount {
            get { return _txPktCnt; }
            // Every assignment, including ++, raises the matching bus event.
            protected set { _txPktCnt = value; SendEvent( BusEventType.TxPacket ); }
        }
        /// <summary>
        /// счетчик принятых пакетов
        /// </summary>
        public int RxPacketCount { get { return _rxPktCnt; }
            protected set { _rxPktCnt = value; SendEvent( BusEventType.RxPacket ); }
        }

        /// <summary>
        /// счетчик таймаутов при приеме
        /// </summary>
        public int TimeoutsCount { get { return _timeoutsCnt; }
            protected set { _timeoutsCnt = value; SendEvent( BusEventType.RxTimeout ); }
        }

        /// <summary>
        /// счетчик ошибок контрольной суммы
        /// </summary>
        public int CrcErrorsCount { get { return _crcErrorsCnt ; }
            protected set { _crcErrorsCnt = value; SendEvent( BusEventType.RxCRCError); }
        }

        /// <summary>
        /// счетчик "общих" ошибок интерфейса связи
        /// </summary>
        public int GenErrorsCount { get { return _genErrorsCnt; }
            protected set { _genErrorsCnt = value; SendEvent( BusEventType.RxGenError); }
        }

        /// <summary>
        /// Zeroes the fields directly rather than through the setters, so a reset raises no bus
        /// events; the connection's own statistics are reset too.
        /// </summary>
        internal void ResetStatistics() {
            if (mConnection != null) { mConnection.ResetStatistics(); }
            _txPktCnt = 0; _rxPktCnt = 0; _crcErrorsCnt = 0; _timeoutsCnt = 0;_genErrorsCnt = 0;
        }

        // event to notify everybody wheather bus counters are updated
        public delegate void BusEventDelegate(BusEventType evtType);
        /// <summary>
        /// A public delegate field, so it can hold several handlers and any caller can replace or
        /// invoke it.
        /// </summary>
        public BusEventDelegate OnBusEvent;

        /// <summary>
        /// Handler exceptions are swallowed so that a failing subscriber cannot break the counter
        /// update on the bus thread or in the protocol callback.
        /// </summary>
        private void SendEvent(BusEventType et) {
            try {
                if (OnBusEvent != null) { OnBusEvent(et); }
            }
            catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// Инициализация
        /// здесь выполняется инициализация шины,
        /// неизменяемые параметры которой можно изменить,
        /// через конфигурационный файл
        /// но до старта шины (вызова метода Start())
        /// при запущенной шине объект НЕ доступен для изменения)
        /// </summary>
        public void Init()
        {
            // Called both from the constructor and from every Start, so statistics are zeroed and
            // internalInit runs again on each start.
            ResetStatistics();
            internalInit();
        }
        #region отображение в браузере
        /// <summary>
        /// текущее состояние шины (для браузера)
        /// </summary>
        [Browsable(false)]
        public string State
        {
            set { }
            get
            {
                // Example output: "Connected -  TX:5 RX:4  - [TO:1 CRC:0 GEN:0]", or the same
                // counters after "NO CONNECTION" when no connection object exists.
                string st = mConnection == null ? "NO CONNECTION" : BusState.ToString();
                return st +
                    " - " +
                    " TX:" + Convert.ToString(TxPacketCount) +
                    " RX:" + Convert.ToString(RxPacketCount) +
                    "  - [TO:" + Convert.ToString(TimeoutsCount) +
                    " CRC:" + Convert.ToString(CrcErrorsCount) +
                    " GEN:" + Convert.ToString(GenErrorsCount) +
                    "]";
            }
        }


        #endregion

        #region общие методы и поля

        private const int MAX_GROUP_LENGTH = 16;
        /// <summary>
        /// 2000 ms is the starting delay for both the Radius wait and the reconnect pause in
        /// ThreadProc; both double from here.
        /// </summary>
        private const int RADIUS_INITIAL_BUS_WAIT = 2000;

        /// <summary>
        /// объект коммуникационных соединений
        /// </summary>
        public Connection mConnection;
        private Thread mThread;
        /// <summary>
        /// событие остановки потока шины
        /// </summary>
        public ManualResetEvent busStoppedEvent;

        /// <summary>
        /// Updated when the connection is opened and on busy rounds; drives the modem inactivity
        /// close in ThreadProc.
        /// </summary>
        protected DateTime mLastActivityTime;
        protected int mRD;
        protected int mRH;

        //создание объекта соединения в соотвествии с конфигурационным узлом шины
        private void CreateConnection()
        {
            // если уже создан - удалить (прибить ресурсы)
            if (mConnection != null) { mConnection.Dispose(); mConnection = null; }

            // Any failure, including an unsupported connection type, is logged as Fatal and
            // swallowed, which leaves mConnection null; Start checks for that and refuses to run.
            try
            {
                if (this.ConnectionType == ConnectionType.Offline)
                {   //виртуальное соединение для офлайнового режима
                    mConnection = new OfflineConnection(this);
                }
                else if (this.ConnectionType == ConnectionType.SerialPort)
                {   //обычный порт
                    mConnection = new SerialPortConnection(cfgBus.Timeout, cfgBus.ComPort, cfgBus.ComPortBaudRate, cfgBus.ComPortStopBits);
                }
                else if (this.ConnectionType == ConnectionType.Modem)
                {   //модем
                    mConnection = new ModemConnection(cfgBus.Timeout, cfgBus.ModemName, cfgBus.PhoneNumber);
                }
                else if (this.ConnectionType == ConnectionType.TCPClient)
                {   //TC клиент
                    mConnection = new TCPConnection(cfgBus.Timeout, cfgBus.IPAddress, cfgBus.IPPort);
                }
                else if (this.ConnectionType == ConnectionType.UDPClient)
                {   //UDP клиент
                    mConnection = new UDPConnection(cfgBus.Timeout, cfgBus.IPAddress, cfgBus.IPPort);
                }
                else if (this.ConnectionType == ConnectionType.Radius)
                {   //Radius шлюз
                    mConnection = new RadiusConnection(cfgBus.Timeout, cfgBus.IPAddress, cfgBus.IPPort, cfgBus.RadiusUsername, cfgBus.RadiusPassword, cfgBus.RadiusAdapterID, cfgBus.RadiusBusId);
                }
                else { throw new Exception("неподдерживаемый тип подключения шины"); }
            }
            catch (Exception ex) {
                DataServer.Instance.Log(CommsLogLevel.Fatal, Facilities.Bus, Name, ex.Message);
            }
        }


        /// <summary>
        /// состояние соединения, изменилось
        /// </summary>
        /// <param name="newState"></param>
        private void connectionStateChanged(ConnectionState newState)
        {
            // The cast maps the connection state to the bus state by numeric value.
            BusState = (BusState)newState;
        }

        /// <summary>
        /// установка соединения
        /// </summary>
        private void openConnection()
        {
            // A fatal comm error marks the bus stopped before rethrowing; every exception still
            // reaches the caller, which in the thread loop is the severity handling.
            try
            {
                mConnection.Open();
            }
            catch (Exception ex)
            {
                if ((ex is ECommException) && (ex as ECommException).Severity == ExcSeverity.Fatal)
                {
                    BusState = BusState.Stop;
                }
                throw;
            }
        }

        // обработчик события Connection.OnConnectRequired,
        // если нужен сигнал на открытие потока связи (в режиме выключенного автозапуска например)
        private void connectRequired(object sender, EventArgs e)
        {
            // If another bus holds the communication resource, Stop is queued on a separate task
            // and the WarningNow exception cancels the operation that asked for the connection.
            if (DataServer.Instance.RequestConnection(this, false) == false) {
                DataServer.Instance.Log(CommsLogLevel.Info, Facilities.Bus, Name, string.Format("коммуникационный ресурс {0} занят другой шиной", this.mConnection.ResourceName));
                Task.Factory.StartNew(() => { this.Stop(); });
                throw new ECommException(ExcSeverity.WarningNow, CommError.BusStopped);
            }
                
            this.openConnection();
        }

        /// <summary>
        /// обработка тегов "управления шиной"
        /// </summary>
        internal bool DoControl(string value) {
            // Surrounding whitespace and NUL characters are stripped, and the command is matched
            // without regard to case. "start" on a bus whose thread exists and is not stopped does
            // nothing; otherwise it reserves the resource with the second argument true and starts
            // a thread if none exists. Any other text returns false.
            value = value.Trim().Trim(new [] {(char)0});
            if (value.ToLower() == "start") {
                if (mThread != null && BusState != BusState.Stop) { return true; }
                DataServer.Instance.RequestConnection(this, true);
                if (mThread == null) { Start(); }
                return true;
            }
            if (value.ToLower() == "stop") {
                Stop("команда от тэга управления шиной");
                return true;
            }
            return false;
        }
        private DateTime lastKeepaliveSent = DateTime.MinValue;
        /// <summary>
        /// Silence is measured from the later of the last received data and the last keepalive.
        /// Example: with an interval of 30 and the last reception 40 s ago, one zero byte is
        /// written and the clock restarts from now.
        /// </summary>
        private void doKeepalives() {
            if (cfgBus.KeepaliveInterval == 0) { return; }
            DateTime lastComm = new DateTime(Math.Max(mConnection.LastRXTime.Ticks, this.lastKeepaliveSent.Ticks));
            if ((DateTime.Now - lastComm).TotalSeconds > cfgBus.KeepaliveInterval) {
                //если ничего не было принято или отправлено за KeepaliveInterval секунд, следует отправить keepalive пакет. 
                mConnection.Write(new Byte[1], 0, 1);
                lastKeepaliveSent = DateTime.Now;
            } //else......... ничего не делаем, нет необходимости в keepalive-пакетах
        }

        internal bool OfflineMode { get { return ConnectionType == ConnectionType.Offline; } }

        /// <summary>
        /// основной метод работы шины (запускается в отдельном потоке)
        /// </summary>
        private void ThreadProc()
        {
            // Both waits start at 2000 ms. The leaf enumerator lives across loop passes, so each
            // pass serves one counter and the bus moves through the counters in turn.
            int badConnWaitMs = RADIUS_INITIAL_BUS_WAIT;
            int radiusBusyWaitMs= RADIUS_INITIAL_BUS_WAIT;
            bool busy = false; bool restoreRequired = false; bool counterProcessed; Counter ctr;
            IEnumerator ie = cfgNode.Leafs.GetEnumerator();

            // Paired with AllowSleep after the loop exits.
            Galsanor.WinUtils.SleepUtil.PreventSleep(false);

            do {
                ctr = null;
                try
                {
                    // если нужно открыть соединение - открыть
                    if (BusState == BusState.StartRequired && OfflineMode==false) {
                        openConnection();
                        mLastActivityTime = DateTime.Now;
                    }
                    // Keepalives are sent only on an open TCP connection with a non-zero interval.
                    if (mConnection is TCPConnection && mConnection.State == ConnectionState.Open && cfgBus.KeepaliveInterval > 0) { doKeepalives(); }

                    // выполнить TimeQuantum для очередного счетчика
                    counterProcessed = false;
                    // Skips leaves that are not counters until one counter gets its slice or the
                    // list runs out.
                    while (!counterProcessed && ie.MoveNext())
                    {
                        ctr = null;
                        if (!(ie.Current is CCounter)) { continue; }
                        ctr = ((CCounter)ie.Current).RuntimeElement as Counter;

                        if (mConnection is RadiusConnection)
                        {
                            // For Radius the connection is opened on demand, only when the counter
                            // wants a slice and the bus is in its default state or waiting to
                            // start.
                            if (ctr.NeedTimeQuantum() == true && (this.BusState == default(BusState) || BusState == BusState.StartRequired)) {
                                // проверить state соединения
                                if (!OfflineMode) { openConnection(); }
                            }
                        }

                        // после ошибки обмена восстановить шину
                        if (restoreRequired && this.BusState == BusState.Connected) {
                            RestoreFromCommError();
                            mConnection.PurgeComms(PurgeFlags.RX);
                            restoreRequired = false;
                        }

                        // busy collects the counters' reports over the whole round; offline buses
                        // pass Custom1 instead of no flags.
                        busy |= ctr.TimeQuantum(OfflineMode ? Counter.TimeQuantumFlags.Custom1 : Counter.TimeQuantumFlags.Empty);

                        // A successful slice lets the Radius connection check whether to release
                        // the bus, and resets the Radius wait to its starting value.
                        if (mConnection is RadiusConnection)
                        {
                            ((RadiusConnection)mConnection).checkReleaseBus(false);
                            radiusBusyWaitMs = RADIUS_INITIAL_BUS_WAIT;
                        }
                        counterProcessed = true;
                    }

                    // End of the round: the enumerator is rewound. If no counter reported work,
                    // the Radius bus gets a release check with true and the thread waits 200 ms or
                    // until a stop is signalled.
                    if (!counterProcessed)
                    {
                        ie.Reset();

                        // если ни один счетчик не был занят, подождать немного/набраться сил / не грузить проц.
                        if (!busy)
                        {
                            if (mConnection is RadiusConnection) { 
                                ((RadiusConnection)mConnection).checkReleaseBus(true);
                            }
                            busStoppedEvent.WaitOne(200); 
                        }
                        busy = false;
                    }

                    // A connected bus restarts the reconnect pause at 2000 ms.
                    if (BusState == BusState.Connected) {
                        badConnWaitMs = RADIUS_INITIAL_BUS_WAIT;
                    }

                    // авто-протирка шины (автоматическое закрытие коммуникационного порта для модема)
                    // (определяет повисшие сессии модема)
                    if (ConnectionType == ConnectionType.Modem && InactivityTimeout != 0)
                    {
                        if (busy) { mLastActivityTime = DateTime.Now; }
                        else
                        {
                            if (mLastActivityTime != DateTime.MinValue
                            && BusState == BusState.Connected)
                            {
                                if ((DateTime.Now - mLastActivityTime).TotalSeconds > InactivityTimeout)
                                {
                                    DataServer.Instance.Log(Galsanor.Comms.CommsLogLevel.Info, Facilities.Bus, Name,
                                        string.Format("отсутствие обмена в течение {0} с, авто-закрытие соединения", InactivityTimeout));
                                    this.Connection.Close();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // если стоп-сигнал - закончить
                        if (busStoppedEvent.WaitOne(0, false)) { break; }

                        // зафиксировать счетчик ошибок
                        if (ex is ECommException)
                        {
                            // Comm errors are counted as timeout, CRC or general and mark the bus
                            // for recovery; other exceptions are logged with their type name
                            // instead.
                            var reason = (ex as ECommException).Reason;
                            if (reason == CommError.Timeout) { TimeoutsCount++; }
                            else { if (reason == CommError.BadCRC) { CrcErrorsCount++; } else { GenErrorsCount++; }}
                            restoreRequired = true;
                        }
                        else { DataServer.Instance.Log(Galsanor.Comms.CommsLogLevel.Error, Facilities.Bus, Name, ex.GetType().Name, ex.Message); } 

                        // зафиксировать событие
                        string ownname = ctr != null ? ctr.NamePath : this.Name;
                        // The log names the counter being served when the error occurred, and adds
                        // a stack trace only for non-comm errors raised while connected.
                        string ownmsg = this.BusState == BusState.Connected && !(ex is ECommException) ? ex.StackTrace : null;
                        DataServer.Instance.Log(CommsLogLevel.Error, Facilities.Counter, ownname, ex.Message, ownmsg);

                        // в случае ошибки Radius-шлюза заснуть на довольно долгое время
                        if (ex is ECommException && (ex as ECommException).Severity == ExcSeverity.SevereWaitRecover)
                        {
                            DataServer.Instance.Log(CommsLogLevel.Debug, Facilities.Bus, Name, "ожидание доступности шины Radius");
                            // The wait can be cut short by a stop signal and then doubles with a
                            // 60 s cap: 2, 4, 8, 16, 32, 60, 60 s.
                            busStoppedEvent.WaitOne(radiusBusyWaitMs, false);
                            if ((radiusBusyWaitMs *= 2) > 60000) radiusBusyWaitMs = 60000;
                        }
                        else if (ex is ECommException && (ex as ECommException).Severity == ExcSeverity.Fatal)
                        {
                            // если фатальная ошибка...
                            //завершить цикл - закрыть порт
                            Stop("ошибка " + ex.GetType().Name + ": " + ex.Message);
                            // Stop called from this thread does not join it (it detects the
                            // current thread), so this break is what ends the loop.
                            break;
                        }
                        else if (!(ex is ECommException) || (ex as ECommException).Severity == ExcSeverity.NonFatal)
                        {
                            // выполним сброс шины (закроем коммуникационный поток)
                            // таким образом дадим перезапустить соединени се следующей попытки
                            DataServer.Instance.Log(CommsLogLevel.Info, Facilities.Bus, Name, string.Format("сброс соединения"));
                            // Closing the connection lets the next pass reopen it.
                            this.mConnection.Close();

                            // выполним паузу (для того чтобы модем сам закрыл линию если это модемная шина)
                            DataServer.Instance.Log(CommsLogLevel.Info, Facilities.Bus, Name, "пауза " + Convert.ToString(badConnWaitMs / 1000) + "c перед следующей попыткой соединения");
                            // The pause runs in 100 ms slices so a stop signal ends it quickly,
                            // and each slice fails all pending counter requests so callers get a
                            // timely answer.
                            DateTime tw = DateTime.Now.AddMilliseconds(badConnWaitMs);
                            while (DateTime.Now < tw)
                            {
                                // если сигнал останоcтки - прервать паузу
                                if (busStoppedEvent.WaitOne(100, false) == true) { break; }
                                // перевести все pending запросы в неудачные, для обеспечения своевременного отклика
                                failAllPendingRequests();
                            }

                            // при каждой попытке время следует увеличивать в два раза (но не все время...)
                            if ((badConnWaitMs *= 2) > 300000) badConnWaitMs = 300000;
                            restoreRequired = true;
                        }
                    }
                    catch (Exception ex2) {
                        // Errors raised while handling an error are only logged, so the bus thread
                        // keeps running.
                        DataServer.Instance.Log(CommsLogLevel.Error, Facilities.Bus, Name, 
                            string.Format("ошибка '{0}:{1}' во время обработки исключения: ", ex2.GetType().Name, ex2.Message), 
                            ex2.StackTrace);
                    }
                }
            } while (!busStoppedEvent.WaitOne(0) && mThread.ThreadState == ThreadState.Background);
            Galsanor.WinUtils.SleepUtil.AllowSleep();
            DataServer.Instance.Log(CommsLogLevel.Verbose, Facilities.Bus, Name, "exiting thread",
                string.Format("thread state={0}, stop event {1} signaled", Thread.CurrentThread.ThreadState, busStoppedEvent.WaitOne(0) ? "is" : "not"));
        }

        // переключить все счетчики в протцесс-фейл состояния
        private void failAllPendingRequests()
        {
            try
            {
                MemberCollection lfs = cfgNode.Leafs;
                IEnumerator ie = lfs.GetEnumerator();
                while (ie.MoveNext())
                {
                    if (ie.Current is CCounter)
                    {
                        ((ie.Current as CCounter).RuntimeElement as Counter).TimeQuantum(Counter.TimeQuantumFlags.BusNotConnected);
                    }
                }
            }
            catch (Exception ex)
            {
                DataServer.Instance.Log(CommsLogLevel.Error, Facilities.Bus, Name, "exception in failAllPendingRequests()", ex.Message + ":" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Переопределяется в наследниках для операций восстановления шины порта в случае ошибки
        /// </summary>
        protected virtual void RestoreFromCommError() { } 

        /// <summary>
        /// метод вызываемый ДССой для запуска шины
        /// </summary>
        public void Start() {
            DataServer.Instance.Log(CommsLogLevel.Info, Facilities.Bus, Name, "запуск шины");
            lock (this) {
                if (mThread != null) { return; }
                Init();
                busStoppedEvent.Reset();

                if (mConnection == null) {
                    DataServer.Instance.Log(CommsLogLevel.Error, Facilities.Bus, Name, "запуск шины невозможен, отсутствует подключение");
                    return;
                }

                mConnection.OnLogEvent += mConnection_OnLogEvent;
                mConnection.OnConnectRequired += connectRequired;
                // The bus starts from the connection's current state; later changes arrive through
                // connectionStateChanged.
                this.BusState = (BusState)mConnection.State;
                mConnection.OnConnectionStateChange += connectionStateChanged;

                mThread = new Thread(this.ThreadProc);
                // A background thread, so it does not keep the process alive; its name is built
                // from the bus path.
                mThread.IsBackground = true; mThread.Name = NamePath + "_bus_thread";
                mThread.Start();
            }
        }

        private void mConnection_OnLogEvent(CommsLogLevel level, string message, Exception exc) {
            DataServer.Instance.Log(level, Facilities.Connection, Name, message, exc!=null ? exc.Message : null);
        }

        /// <summary>
        /// Остановка шины
        /// (выполняется при завершении работы с ДССой)
        /// </summary>
        public void Stop(string reason = null)
        {
             // The bus thread gets 10 seconds to finish before it is aborted.
             TimeSpan maxWait = new TimeSpan(0, 0, 10);

            lock (this)
            {
                if (mThread != null)
                {
                    DataServer.Instance.Log(CommsLogLevel.Info, Facilities.Bus, Name, "останов шины", reason);
                    // The event is set before the connection is closed, so an exception this
                    // causes on the bus thread is caught and ends the loop at the stop check.
                    busStoppedEvent.Set();
                    bool joined = false;
                    try
                    {
                        mConnection.OnConnectRequired -= connectRequired;
                        mConnection.Close();
                        BusState = BusState.Stop;
                        mConnection.OnLogEvent -= mConnection_OnLogEvent;
                        mConnection.OnConnectionStateChange -= connectionStateChanged;
                        // Counts as joined when called from the bus thread itself (the fatal-error
                        // path), since a thread cannot join itself.
                        joined = (mThread == Thread.CurrentThread) || mThread.Join(maxWait);
                    }
                    catch (Exception ex)
                    {
                        DataServer.Instance.Log(CommsLogLevel.Error, Facilities.Bus, "", "ошибка остановки шины: '" + ex.Message + "'");
                    }

                    if (joined == false)
                    {
                        //завершается раньше таймаута, если все играет правильно
                        DataServer.Instance.Log(CommsLogLevel.Verbose, Facilities.Bus, Name,
                            string.Format("bus thread failed to finish in {0} s, terminating", maxWait.TotalSeconds));
                        // Reached when the join timed out or one of the steps above threw.
                        mThread.Abort();
                    }
                    
                    mThread = null;

                }
                // Runs even when no thread was running, so pending requests are always failed and
                // every counter is reset on Stop.
                failAllPendingRequests();

                // сбросить счетчики
                MemberCollection lfs = cfgNode.Leafs;
                foreach(CNode cn in lfs)
                {
                    if(cn is CCounter) ((Counter)cn.RuntimeElement).Reset();
                }

            }
        }

        /// <summary>
        /// Коммуникационный объект. Соединение. Принадлежит шине.
        /// </summary>
        [Browsable(false)]
        public Connection Connection
        {
            get { return mConnection; }
        }

        #endregion

        #region Методы, переопределяемые в наследниках для модификации поведения

        // возврат IComparer для сортировки тэгов (переопределяется в наследнике и возвразает соответствующий компаратор)
        internal abstract IComparer<Item> ItemComparer { get; }

        /// <summary>
        /// Операции иициализации, специфичные для реализации конкретной шины, 
        /// выполняемые при загрузке
        /// </summary>
        public abstract void internalInit();
        public abstract void OnAfterConnect();
        public abstract void OnBeforeDisconnect();

        /// <summary>
        /// здесь выполнение начальчных настроек перед запуском обработки тэгов шины
        /// </summary>
        protected abstract void ConnectionGuard();

        /// <summary>
        /// Subclasses implement the protocol-specific reads and writes below; Counter4M archives
        /// reach the device through a Bus4 subclass.
        /// </summary>
        public abstract void RefreshItemGroup(Item[] Items);

        /// <summary>
        /// послать команду на запись значения в счетчик
        /// </summary>
        public abstract int WriteItem(Item item, string value);

        /// <summary>
        /// чтение часов прибора
        /// </summary>
        public abstract DateTime ReadDeviceRTC(Counter dev);

        /// <summary>
        /// установка часов прибора
        /// </summary>
        public abstract bool WriteDeviceRTC(Counter Dev, DateTime NewTime);

        internal abstract void BeforeAnyRequest(Counter counter);

        #endregion
    }
}
