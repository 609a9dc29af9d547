/*
 * Exposes one shared server object to OPC DA toolkit, OPC HDA toolkit and configurator UI clients
 * over WCF callback channels, on top of a configuration tree loaded from file. Start walks the
 * tree, attaches a runtime object to each bus, counter and item node, and indexes items by name
 * path in allItems; DA and HDA validation then map those names to integer handles kept in
 * daServerItems and hdaServerItems. Reads, writes and history requests become IORequest objects
 * grouped in an IORequestBatch and enqueued on each item's owning counter; callers block on the
 * batch wait handle, and batches still pending are tracked in asyncBatchList so they can be
 * cancelled. Registering a DA or HDA channel starts the server, a DA channel also arms a 500 ms
 * refresh timer, and Stop tears the runtime down and notifies both toolkits. Log entries at or
 * above the minimum level go to NLog, to a bounded in-memory list and to the UI channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Galsanor.Core.Runtime;
using Galsanor.Meters;
using Galsanor.Comms;
using Galsanor.WinComms;
using Galsanor.WinUtils;
using Galsanor.Utils;
using Galsanor.Config;
using System.Reflection;
using Galsanor.Config.ConfigRuntimeExtensions;
using NLog;

namespace Galsanor.Core
{
    /// <summary>
    /// Single instance with multiple concurrency means WCF dispatches calls from every connected
    /// channel onto this one object in parallel, which is why many accesses to the shared maps
    /// below take configLocker, _asyncBatchListLock, cltConnLock or the logEvents list lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class DataServer : IDaServer, IOpcServer, IHdaServer, IServerControl, IDisposable
    {
        /// <summary>
        /// Set by the constructor and cleared by Dispose; the constructor refuses to run while it
        /// is set, so a second server cannot be created alongside the first, and other code in this
        /// class logs through Instance.Log.
        /// </summary>
        internal static DataServer Instance = null;
        /// <summary>
        /// Lock for the item and handle maps, taken by browsing, DA and HDA handle validation, DA
        /// handle lookup and the handle removal in UI_ReadDA.
        /// </summary>
        private object configLocker = new object();
        private CConfig config = null;              //текущая конфигурация сервера
        /// <summary>
        /// Serialises UI, DA and HDA channel registration and disconnection handlers, together with
        /// HDA client connect and disconnect counting.
        /// </summary>
        private object cltConnLock = new object();  //монитор подключения клиентов
        private DateTime ServerCreateTime;
        private OpcServerState state;                    //состояние сервера
        private NLog.Logger logger;
        /// <summary>
        /// Full name path to runtime item, rebuilt by Start from the configuration tree and
        /// including each bus's control item; DA and HDA name validation and DA_GetItemProperties
        /// resolve item IDs here.
        /// </summary>
        private Dictionary<string, Item> allItems = new Dictionary<string, Item>();  //элементы для быстрого поиска
        /// <summary>
        /// Batch ID to batch, holding only batches that had at least one unfinished request when
        /// registered; entries leave on batch completion or through cancelHdaTransactions, and
        /// CancelAsyncBatch can only reach batches still listed.
        /// </summary>
        private Dictionary<int, IORequestBatch> asyncBatchList = new Dictionary<int, IORequestBatch>();
        private object _asyncBatchListLock = new object();
        //runtime interfaces state
        private bool uiConnected = false;
        //
        private Action OnShutdown;

        //logging and messages
        private CommsLogLevel minLogLevel = CommsLogLevel.DEBUG;
        private object logLock = new object();
        /// <summary>
        /// Cap on retained log events; the list is pre-sized to it and Log trims the oldest entry
        /// once the count reaches it.
        /// </summary>
        private const int HOLD_MAX_EVENTS = 1000;
        private List<ServerEvent> logEvents = new List<ServerEvent>(HOLD_MAX_EVENTS);
        /// <summary>
        /// Host hook called by ClientConnectionsChanged with whether a DA channel, an HDA channel
        /// and a UI are currently connected.
        /// </summary>
        public ClientConnectionsChangedDelegate OnClientConnectionsChanged;
        /// <summary>
        /// Batch most recently started by UI_ReadDA, UI_WriteDA or UI_ReadHDA; UI_CancelIO cancels
        /// this one by its ID, and each new UI call replaces it.
        /// </summary>
        private IORequestBatch uiBatch;

        #region test
        private void testTask()
        {
            while (state != OpcServerState.OPC_STATUS_RUNNING) { Thread.Sleep(100); }
            int[] daHandles;
            int[] errors;
            List<CItem> flat = new List<CItem>();
            config.GetItemsFlat(ref flat);

            CItem[] daItems = flat.Where(x => !x.IsArchive).ToArray();
            CItem hdaItem_irisa1 = flat.Single(x => x.Key == "65532");
            CItem hdaItem_irisa7 = flat.Single(x => x.Key == "65534");
            CItem hdaItem_electric = flat.Single(x => x.Key == "097");

            string[] idapaths = daItems.Select(x => x.NamePath).ToArray();
            int status = this.DA_ValidateItems(idapaths, false, out daHandles, out errors);
            if (errors.Any(x => x != 0)) { throw new Exception("DA validate failed"); }
            string[] hdaPaths = new string[] { hdaItem_irisa1.NamePath, hdaItem_irisa7.NamePath, hdaItem_electric.NamePath };

            int[] hdaHandles;
            this.HDA_GetItemHandles(0, hdaPaths, new int[] { 55, 56, 57 }, out hdaHandles, out errors);
            if (errors.Any(x => x != 0)) { throw new Exception("HDA validate failed"); }

            while (state == OpcServerState.OPC_STATUS_RUNNING)
            {
                object[] values;
                short[] qualities;
                DateTime[] timestamps;
                int[] dataErrors;
                this.DA_RefreshItems(daHandles, out values, out qualities, out timestamps, out dataErrors);

                HistoricalSeries[] histValues;
                int[] histErrors;
                this.HDA_ReadRaw(getHdaTime("20.01.2022 00:00:00"), getHdaTime("20.01.2022 00:00:00"), 10, true, new int[] { hdaHandles[0] }, out histValues, out histErrors);
            }

            Thread.Sleep(100);
        }

        private OPCHDATIME getHdaTime(string sdt)
        {
            DateTime dtl = DateTime.Parse(sdt);
            DateTime dt = DateTime.SpecifyKind(dtl, DateTimeKind.Local);
            return new OPCHDATIME() { ftTicksUTC = dt.ToFileTimeUtc() };
        }
        #endregion

        /// <summary>
        /// Attached by registerAsyncBatch to OnComplete of tracked batches; removes the finished
        /// batch from asyncBatchList so the map holds only pending work. Senders that are not
        /// batches are ignored, and an ID already removed by cancelHdaTransactions is skipped
        /// rather than treated as an error.
        /// </summary>
        private void asyncBatchCompletedHandler(object sender, EventArgs e)
        {
            IORequestBatch batch = sender as IORequestBatch;
            if (batch == null) { return; }
            lock (_asyncBatchListLock)
            {
                if (asyncBatchList.ContainsKey(batch.ID))
                {
                    asyncBatchList.Remove(batch.ID);
                }
            }
        }
        /// <summary>
        /// Tracks a batch only when some request is still pending; a batch whose requests were all
        /// created already completed (bad handles, missing rights, stopped buses) is never added
        /// and gets no completion handler. A batch ID already present makes Dictionary.Add throw.
        /// </summary>
        private void registerAsyncBatch(IORequestBatch batch)
        {
            bool add = false;
            for (int i = 0; i < batch.Count; i++) 
            { 
                if (!batch[i].Completed) 
                { 
                    add = true; 
                    break; 
                } 
            }
            if (add)
            {
                batch.OnComplete += asyncBatchCompletedHandler;
                lock (_asyncBatchListLock)
                {
                    asyncBatchList.Add(batch.ID, batch);
                }
            }
        }

        /// <summary>
        /// The static instance is claimed before the configuration loads because CConfig reports
        /// problems through OnConfigMessage and the catch block logs via Instance. A failed load
        /// leaves a configuration built without a file and state NOCONFIG. The refresh timer is
        /// created disarmed, with infinite due time and period, until a DA client registers. On a
        /// successful load the server ends SUSPENDED, waiting for Start.
        /// </summary>
        public DataServer(string opcCfgFilename, NLog.Logger logger, CommsLogLevel minLogLevel, Action shutdownHandler)
        {
            OnShutdown = shutdownHandler;
            this.logger = logger;
            this.minLogLevel = minLogLevel;
            // Checked after the handler, logger and level fields are set but before Instance is
            // overwritten, so a second construction throws without replacing the existing server
            // in Instance.
            if (DataServer.Instance != null)
            {
                throw new Exception("multiple DataServer instances not allowed");
            }
            //load opc configuration
            Version ver = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            Log(CommsLogLevel.DEBUG, Facilities.Core, null, "создание экземпляра сервера", "v" + ver.ToString());
            DataServer.Instance = this;
            try
            {
                config = new CConfig(opcCfgFilename, OnConfigMessage);
            }
            catch (Exception ex)
            {
                Instance.Log(CommsLogLevel.ERROR, Facilities.Core, null,
                    "ошибка загрузки файла конфигурации \"" + opcCfgFilename + "\"", ex.Message + "\r\n" + ex.StackTrace);
                //работаем без конфигурации
                config = new CConfig(OnConfigMessage);
                SrvState = OpcServerState.OPC_STATUS_NOCONFIG;
            }
            //инициализация таймера периодического обновления DA тегов
            daUpdateTimer = new Timer(new TimerCallback(daUpdateTimerProc), this, Timeout.Infinite, Timeout.Infinite);
            //создание экземпляров runtime объектов
            var testReferenceItems = ReferenceConfig.Items;
            this.ServerCreateTime = DateTime.Now;

            // state still holds its default here unless the catch set NOCONFIG, so only a
            // successful load moves the server to SUSPENDED.
            if (state != OpcServerState.OPC_STATUS_NOCONFIG) { SrvState = OpcServerState.OPC_STATUS_SUSPENDED; }
        }
        /// <summary>
        /// Disarms the refresh timer first so no tick runs while Stop dismantles the runtime
        /// objects, stops only when not already suspended, then disposes the timer and releases
        /// Instance so another DataServer may be constructed.
        /// </summary>
        void IDisposable.Dispose()
        {
            DA_DisablePeriodicUpdate();
            if (state != OpcServerState.OPC_STATUS_SUSPENDED)
            {
                this.Stop(".Dispose()");
            }
            daUpdateTimer.Dispose();
            DataServer.Instance = null;
        }
        public void Cleanup()
        {
        }
        /// <summary>
        /// Configuration warnings from CConfig arrive here and are logged at WARNING against the
        /// reporting entity.
        /// </summary>
        private void OnConfigMessage(string Entity, string message, string extendedinfo)
        {
            Log(CommsLogLevel.WARNING, Facilities.Core, Entity, message, extendedinfo);
        }

        /// <summary>
        /// Events below minLogLevel, by enum order, are discarded completely, so they reach neither
        /// NLog, the in-memory list nor the UI. The NLog level is picked by the numeric value of
        /// the CommsLogLevel and the facility name becomes the logger name. An NLog failure is
        /// swallowed, so the event is still stored and sent to the UI.
        /// </summary>
        public void Log(CommsLogLevel level, Facilities Facility, string Entity, string Message, string ExtendedInfo = null)
        {
            if (level < minLogLevel)
            {
                return;
            }
            ServerEvent logEvt = new ServerEvent(DateTime.Now, level, Facility, Entity, Message, ExtendedInfo);
            try
            {
                LogEventInfo evt = new LogEventInfo(NLog.LogLevel.FromOrdinal((int)level), Facility.ToString(), Message);
                evt.Properties["objName"] = Entity;
                if (!string.IsNullOrEmpty(ExtendedInfo))
                {
                    evt.Properties["extInfo"] = ExtendedInfo;
                }
                logger.Log(evt);
            }
            catch { } // не будем обращать внимание
            // The list object itself is the lock, shared with UI_RegisterClient and
            // UI_GetServerState, which copy it.
            lock (logEvents)
            {
                logEvents.Add(logEvt);
                // Trimming happens after the add: the 1000th event brings Count to 1000, the
                // oldest is dropped, so at most 999 events are retained between calls.
                if (logEvents.Count >= HOLD_MAX_EVENTS)
                {
                    logEvents.RemoveAt(0); //слишком много
                }
            }
            // Sent outside the lock, so a slow UI call does not block other threads waiting on
            // logEvents.
            callUi(ui => ui.cbLogEvent(logEvt));
        }
        //
        public string CurrentConfigFile
        {
            get
            {
                return config.FileName;
            }
            // Refused while RUNNING, since runtime objects are attached to the current tree. The
            // old configuration is cleared before the new file loads, so if that load throws, the
            // exception reaches the caller and config still refers to the cleared tree; the server
            // state is not changed here.
            set
            {
                if (SrvState == OpcServerState.OPC_STATUS_RUNNING)
                {
                    throw new InvalidOperationException("Конфигурация сервера не может быть изменена во время выполнения");
                }
                config.Clear();
                config = new CConfig(value, OnConfigMessage);
            }
        }
        #region UI interface

        /// <summary>
        /// Signature of OnClientConnectionsChanged: one flag each for DA channel, HDA channel and
        /// UI presence.
        /// </summary>
        public delegate void ClientConnectionsChangedDelegate(bool daActive, bool hdaActive, bool uiActive);
        public delegate void LogMessageEvent(ServerEvent evt);

        /// <summary>
        /// Wired to the UI channel's Closed event; only the flag is cleared here, and uiCallbacks
        /// is dropped later by callUi when a call on the closed channel throws.
        /// </summary>
        private void UI_ClientDisconnected(object sender, EventArgs e)
        {
            lock (cltConnLock)
            {
                Instance.Log(CommsLogLevel.INFORMATION, Facilities.Core, null, "UI отключен", null);
                uiConnected = false;
                ClientConnectionsChanged();
            }
        }
        /// <summary>
        /// Must run inside a WCF operation because it takes the callback channel from
        /// OperationContext.Current; a new UI replaces any earlier channel. It returns a copy of
        /// the retained log events without clearing them, unlike UI_GetServerState, which drains
        /// the list.
        /// </summary>
        public ServerEvent[] UI_RegisterClient()
        {
            lock (cltConnLock)
            {
                Log(CommsLogLevel.INFORMATION, Facilities.Core, null, "UI подключен", null);
                uiConnected = true;
                uiCallbacks = OperationContext.Current.GetCallbackChannel<IUiCallbacks>();
                OperationContext.Current.Channel.Closed += UI_ClientDisconnected;
                ClientConnectionsChanged();
            }
            lock (logEvents)
            {
                return logEvents.ToArray();
            }
        }
        public void UI_WCF_Keepalive()
        {
        }

        private IUiCallbacks uiCallbacks = null;
        /// <summary>
        /// Вызов окна конфигуратора; канал закрытого окна больше не вызывается
        /// </summary>
        private void callUi(Action<IUiCallbacks> call)
        {
            // The field is read once into a local so a concurrent reset cannot null it between the
            // check and the call. Any exception drops the channel, but CompareExchange clears the
            // field only if it still holds the failed channel, so a UI that registered in the
            // meantime keeps its new one.
            var ui = uiCallbacks;
            if (ui == null)
            {
                return;
            }
            try
            {
                call(ui);
            }
            catch
            {
                Interlocked.CompareExchange(ref uiCallbacks, null, ui);
            }
        }
        /// <summary>
        /// Called by the setters of SrvState, DaClientCount and HdaClientCount, so the UI receives
        /// the state and both counts after each change.
        /// </summary>
        private void OnStateChange()
        {
            callUi(ui => ui.cbServerStateChange(state, DaClientCount, HdaClientCount));
        }
        public OpcServerState SrvState
        {
            get
            {
                return state;
            }
            // Writing through this setter is what notifies the UI; the constructor and Stop both
            // change state this way.
            private set
            {
                state = value;
                OnStateChange();
            }
        }
        /// <summary>
        /// Visitor passed to config.Enumerate by Start. Nodes already carrying a runtime element
        /// are skipped, so a second visit does not recreate them. Item nodes get an Item6, Item4L
        /// or Item4M by configuration type and are indexed by name path; an item of another type is
        /// indexed with a null value, which DA validation treats as unknown. A duplicate name path
        /// makes Dictionary.Add throw and aborts Start.
        /// </summary>
        private void attachRuntimeElementsProc(CNode node)
        {
            if (node.RuntimeElement != null)
            {
                return;
            }
            // Control items are excluded here because the bus branch below indexes them itself.
            if (node is CItem && !(node is BusControlCfgItem))
            {
                if (node is CItem6)
                {
                    node.RuntimeElement = new Item6(node as CItem6);
                }
                else if (node is CItem4L)
                {
                    node.RuntimeElement = new Item4L(node as CItem4L);
                }
                else if (node is CItem4M)
                {
                    node.RuntimeElement = new Item4M(node as CItem4M);
                }
                allItems.Add(node.NamePath, node.RuntimeElement as Item);
            }
            else if (node is CBus)
            {
                // Each bus gets a control leaf under BusControlCfgItem.DefaultName. On the first
                // Start it is created together with its BusControlItem; on later Starts the
                // existing leaf is reused, and because detachRuntimeElementsProc spares it, its
                // runtime element is still present to be indexed.
                BusControlCfgItem ctlItem;
                if (!node.Leafs.KeyExist(BusControlCfgItem.DefaultName))
                {
                    ctlItem = new BusControlCfgItem(node as CBus);
                    node.Leafs.Add(ctlItem);
                    ctlItem.RuntimeElement = new BusControlItem(ctlItem);
                }
                else
                {
                    ctlItem = node.Leafs.GetLeaf(BusControlCfgItem.DefaultName) as BusControlCfgItem;
                }
                allItems.Add(ctlItem.NamePath, ctlItem.RuntimeElement as BusControlItem);
                // Bus configuration types other than these two get no runtime element, so Start
                // and Stop pass over them.
                if (node is CBus4)
                {
                    node.RuntimeElement = new Bus4(node as CBus4);
                }
                else if (node is CBus6)
                {
                    node.RuntimeElement = new Bus6(node as CBus6);
                }
            }
            else if (node is CCounter4L)
            {
                node.RuntimeElement = new Counter4L(node as CCounter4L);
            }
            else if (node is CCounter4M)
            {
                node.RuntimeElement = new Counter4M(node as CCounter4M);
            }
            else if (node is CCounter6)
            {
                node.RuntimeElement = new Counter6(node as CCounter6);
            }
        }
        /// <summary>
        /// Run by Stop over the whole tree; clearing RuntimeElement lets the next Start build fresh
        /// runtime objects, while bus control items keep theirs so the control leaf can be indexed
        /// again.
        /// </summary>
        private void detachRuntimeElementsProc(CNode node)
        {
            if (!(node is BusControlCfgItem))
            {
                node.RuntimeElement = null;
            }
        }
        /// <summary>
        /// Decides whether a bus may take its communication resource, holding the lock on this
        /// object. Without Forced, a bus in Stop is refused, and the first other top-level bus
        /// whose connection conflicts makes the call return false. With Forced, every conflicting
        /// bus is closed and set to Stop and the scan continues. Example: A is forced while B and C
        /// use the same port; B and C are closed and stopped, A becomes StartRequired and true is
        /// returned.
        /// </summary>
        public bool RequestConnection(Bus bus, bool Forced)
        {
            lock (this)
            {
                //проверка, может ли iBus быть активным в момент вызова
                if (!Forced && bus.BusState == BusState.Stop)
                {
                    Instance.Log(CommsLogLevel.INFORMATION, Facilities.Bus, bus.Name,
                        "шина в состоянии 'Stop', авто-подключение невозможно", null);
                    return false;
                }
                bool cnflct = false;
                //Начинаем проверку
                foreach (CNode node in this.config.Leafs)
                {
                    Bus other = node.RuntimeElement as Bus;
                    if (other != null && other != bus && other.Connection.ConflictsWith(bus.Connection))
                    {
                        cnflct = true;
                        Instance.Log(CommsLogLevel.INFORMATION, Facilities.Bus, bus.Name,
                            "коммуникационный ресурс '" + bus.Connection.ResourceName + "' занят другой шиной", null);
                        if (Forced)
                        {
                            other.Connection.Close();
                            other.BusState = BusState.Stop;
                            // Reset after evicting the other bus so a forced request ends
                            // successful even though conflicts were found.
                            cnflct = false;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                if (!cnflct)
                {
                    bus.BusState = BusState.StartRequired;
                }
                return !cnflct;
            }
        }
        /// <summary>
        /// Called by DA and HDA registration; returns at once when already RUNNING, so repeated
        /// registrations rebuild nothing. Otherwise it rebuilds allItems by attaching runtime
        /// elements over the whole tree, starts the runtime bus of each top-level node that has
        /// one, and only then reports RUNNING.
        /// </summary>
        public void Start(string reason)
        {
            if (this.SrvState == OpcServerState.OPC_STATUS_RUNNING)
            {
                return;
            }
            allItems.Clear();
            config.Enumerate(attachRuntimeElementsProc);
            Log(CommsLogLevel.INFORMATION, Facilities.Core, "", "запуск сервера", reason);

            //runtime objects creation
            foreach (CNode node in this.config.Leafs)
            {
                (node.RuntimeElement as Bus)?.Start();
            }
            SrvState = OpcServerState.OPC_STATUS_RUNNING;
        }
        /// <summary>
        /// The refresh timer is disarmed before buses stop, buses stop before runtime elements are
        /// detached, and toolkits are told after that, with client counts zeroed. The finally block
        /// resets every indexed item, drops all DA and HDA handles and sets SUSPENDED even when an
        /// earlier step threw; such an exception still propagates to the caller. Example:
        /// stopReason "X" sends "Server stopped. Reason: X" to both toolkits.
        /// </summary>
        public void Stop(string stopReason)
        {
            string info = "останов сервера";
            Instance.Log(CommsLogLevel.INFORMATION, Facilities.Core, null, info, "причина: " + stopReason);
            try
            {
                DA_DisablePeriodicUpdate();
                foreach (CNode it in config.Leafs)
                {
                    if (it.RuntimeElement is Bus)//временное решение проблемы попадания в config элементов других типов
                    {
                        (it.RuntimeElement as Bus).Stop("причина: " + info);
                    }
                }
                config.Enumerate(detachRuntimeElementsProc);

                //
                string reason = "Server stopped";
                if (!string.IsNullOrEmpty(stopReason))
                {
                    reason += ". Reason: " + stopReason;
                }
                if (daCallbacks != null)
                {
                    daCallbacks.cbShutdownDA(reason);
                }
                DaClientCount = 0;
                //
                if (hdaCallbacks != null)
                {
                    hdaCallbacks.cbShutdownHDA(reason);
                }
                HdaClientCount = 0;
            }
            finally
            {
                //item properties
                foreach (var kv in allItems)
                {
                    // allItems itself survives Stop; the next Start clears and refills it.
                    kv.Value.Reset();
                }
                daServerItems.Clear();
                hdaServerItems.Clear();
                SrvState = OpcServerState.OPC_STATUS_SUSPENDED;
            }
        }


        /// <summary>
        /// The flags come from whether DA and HDA callback channels are set, not from the client
        /// counts, so DA_ServerInstancesChange does not affect them.
        /// </summary>
        internal void ClientConnectionsChanged()
        {
            if (OnClientConnectionsChanged != null)
            {
                OnClientConnectionsChanged.Invoke(daCallbacks != null, hdaCallbacks != null, uiConnected);
            }
        }
        /// <summary>
        /// Cancels the last UI batch by ID; if that batch already finished and left asyncBatchList,
        /// CancelAsyncBatch just returns E_FAIL.
        /// </summary>
        public void UI_CancelIO()
        {
            this.CancelAsyncBatch(uiBatch.ID);
        }
        /// <summary>
        /// Blocking DA read for the configurator. Tags are validated without registering them with
        /// the DA toolkit, read through the same batch path DA clients use, and the temporary
        /// handles are removed afterwards. Output arrays are parallel to Tags, and entries stay at
        /// their defaults when the whole batch failed. Engineering units are looked up per handle,
        /// timestamps converted to local time, and display formats taken from the item.
        /// </summary>
        public int UI_ReadDA(string[] Tags, out object[] Values, out string[] EUs, out OPCQuality[] Qualities, out DateTime[] Timestamps, out string[] Formats, out int[] Errors)
        {
            Errors = new int[Tags.Length];
            Values = new object[Tags.Length];
            EUs = new string[Tags.Length];
            Qualities = new OPCQuality[Tags.Length];
            Timestamps = new DateTime[Tags.Length];
            Formats = new string[Tags.Length];
            
            int[] handles, errors;
            // DA_ValidateItems replaces this array through its out parameter.
            errors = new int[Tags.Length];
            DA_ValidateItems(Tags, false, out handles,  out errors);

            DasAsyncResult ar = DA_BeginRead(handles);
            uiBatch = ar.AsyncState as IORequestBatch;
            ar.AsyncWaitHandle.WaitOne();
            try
            {
                
                if (HRESULTS.Succeeded(uiBatch.Result))
                {
                    for (int i = 0; i < uiBatch.Count; i++)
                    {
                        IORequest req = uiBatch[i];
                        Errors[i] = req.Result;
                        // Entries that were not read requests (a tag validated to -1, missing read
                        // rights, a stopped bus) only get their error code.
                        if (req is ReadTagRequest)
                        {
                            ReadTagRequest rdReq = uiBatch[i] as ReadTagRequest;
                            Values[i] = HRESULTS.Succeeded(rdReq.Result) ? rdReq.Value : null;
                            Qualities[i] = rdReq.Quality;
                            //EU
                            object eu;
                            // DA_GetPropertyValue resolves by handle, so this must run before the
                            // handle cleanup below; a failed lookup leaves the unit null.
                            int res = DA_GetPropertyValue(handles[i], (int)DAProperties.EngUnits, out eu);
                            if (res == 0) { EUs[i] = Convert.ToString(eu); }
                            Timestamps[i] = rdReq.TimeStamp.ToLocalTime();
                            Formats[i] = rdReq.Item.DisplayFormat;
                        }
                    }
                }
                //clear handles
                for (int i = 0; i < handles.Length; i++)
                {
                    // Only handles created by the validation are removed; -1 placeholders for
                    // unknown tags are skipped.
                    if (errors[i] == 0) 
                    { 
                        lock (configLocker) { daServerItems.Remove(handles[i]); }
                    }
                }
                return uiBatch.Result;
            }
            catch
            {
                return HRESULTS.E_EXCEPTION;
            }
        }
        /// <summary>
        /// Single-tag blocking write for the configurator, using the same validate, begin, wait,
        /// end and release steps as a DA client. The tag's own write code comes back through Error
        /// and the overall DA_EndWrite status as the result.
        /// </summary>
        public int UI_WriteDA(string Tag, object Value, out int Error)
        {
            int[] handle,errors;
            DA_ValidateItems(new string[] { Tag }, false, out handle, out errors);
            DasAsyncResult ar = DA_BeginWrite(handle, new object[] { Value });
            uiBatch = ar.AsyncState as IORequestBatch;
            ar.AsyncWaitHandle.WaitOne();
            int status = DA_EndWrite(ar, out errors);
            // Releases the temporary handle; a -1 handle from a failed validation is simply not
            // found.
            DA_ReleaseHandles(handle);
            Error = errors[0];
            return status;
        }
        /// <summary>
        /// Blocking HDA read for the configurator. Client handles are the tag indices, so each
        /// returned series carries the position of its tag, and the instance id -1 marks the
        /// handles as belonging to no HDA client. After the read, engineering units are fetched per
        /// handle and the handles are released.
        /// </summary>
        public int UI_ReadHDA(string[] Tags, DateTime Start, DateTime End, int NumValues, bool IncludeBounds, out HistoricalSeries[] Values, out string[] EUs, out int[] Errors)
        {
            //convert and validate
            int[] handles = new int[Tags.Length];
            // Example: three tags get client handles 0, 1 and 2.
            for (int i = 0; i < handles.Length; i++) { handles[i] = i; }
            int[] hndHda, errors;
            HDA_GetItemHandles(-1, Tags, handles, out hndHda, out errors);
            DasAsyncResult ar = HDA_BeginReadRaw(hndHda, Start, End, NumValues, IncludeBounds);
            uiBatch = ar.AsyncState as IORequestBatch;
            ar.AsyncWaitHandle.WaitOne();
            int status = HDA_EndReadRaw(ar, out Values, out Errors);

            EUs = new string[Tags.Length];
            for (int i = 0; i < Tags.Length; i++)
            {
                OpcHdaAttribute[] attributes;
                int[] hdaErrors;
                // With bString left at its default, file time zero resolves to the earliest
                // file-time instant, not DateTime.MinValue, so the attribute read passes its time
                // check; only this start time is used as the instant.
                int st = HDA_ReadAttribute(new OPCHDATIME() { ftTicksUTC = 0 }, new OPCHDATIME() { ftTicksUTC = 0 }, hndHda[i],
                    new int[] { (int)OPCHDA_AttributeID.OPCHDA_ENG_UNITS }, out attributes, out hdaErrors);
                if (HRESULTS.Succeeded(st) && hdaErrors[0] == 0)
                {
                    // Array-valued units are joined with spaces; any other value is converted with
                    // Convert.ToString.
                    if (attributes[0].Values[0] is string[])
                    {
                        EUs[i] = (attributes[0].Values[0] as string[]).ArrayToString(" ");
                    }
                    else
                    {
                        EUs[i] = Convert.ToString(attributes[0].Values[0]);
                    }
                }
                else
                {
                    // A failed handle or attribute read gives an empty unit string rather than
                    // null.
                    EUs[i] = "";
                }
            }
            int[] handleErrors;
            HDA_ReleaseItemHandles(hndHda, out handleErrors);
            return status;
        }
        /// <summary>
        /// Notifies both toolkit channels, ignoring any failure so one dead channel does not
        /// prevent the rest, then calls the host-supplied shutdown action. It does not call Stop or
        /// change the server state itself.
        /// </summary>
        public void Shutdown(string reason)
        {
            Log(CommsLogLevel.DIAGNOSE, Facilities.Core, null, "DataServer.Shutdown()", null);
            try
            {
                if (daCallbacks != null)
                {
                    daCallbacks.cbShutdownDA(reason);
                }
            }
            catch { }
            try
            {
                if (hdaCallbacks != null)
                {
                    hdaCallbacks.cbShutdownHDA(reason);
                }
            }
            catch { }
            this.OnShutdown();
        }
        #endregion
        #region browser interfaces
        /// <summary>
        /// Access filter 0 accepts any item; otherwise the item's rights and the filter must share
        /// a bit, e.g. rights 3 with filter 1 gives 1 and passes, filter 4 gives 0 and fails. A
        /// null, empty or "void" (any case) type name accepts any type; otherwise the item's data
        /// type name must match exactly, case included.
        /// </summary>
        private bool checkFilters(CItem ic, string FilterTypeName, int AccessRightsFilter)
        {
            bool filterAccess = AccessRightsFilter == 0 ? true : (((short)ic.accessRights & AccessRightsFilter) > 0);
            bool filterType = (String.IsNullOrEmpty(FilterTypeName) || FilterTypeName.ToLower() == "void") ? true : FilterTypeName == ic.DataType.Name;
            return filterAccess && filterType;
        }
        /// <summary>
        /// Recursive flat listing: child branches are descended first, then the items of this level
        /// are added, so deeper items precede shallower ones. Prefix is the dotted path of cbr and
        /// gets a dot appended only when non-empty. In HDA mode (returnDA false) archive items are
        /// listed without filters; in DA mode, non-archive items that pass checkFilters. Example:
        /// branch A holding branch B with item x, plus item y, gives "A.B.x" then "A.y".
        /// </summary>
        private void BrowseFlatHandleBranch(CNode cbr, List<string> items, string Prefix, bool returnDA, string typeFilterName, int accessRightsFilter)
        {
            if (!String.IsNullOrEmpty(Prefix))
            {
                Prefix += ".";
            }
            foreach (CNode node in cbr.Leafs)
            {
                if (node.NodeType != NodeType.Item)
                {
                    BrowseFlatHandleBranch(node, items, Prefix + node.Name, returnDA, typeFilterName, accessRightsFilter);
                }
            }
            foreach (CNode node in cbr.Leafs)
            {
                if (node.NodeType == NodeType.Item && ((node as CItem).IsArchive == !returnDA))
                {
                    if (!returnDA)
                    {
                        items.Add(Prefix + node.Name);
                    }
                    else if (checkFilters(node as CItem, typeFilterName, accessRightsFilter))
                    {
                        items.Add(Prefix + node.Name);
                    }
                }
            }
        }
        private int ElementLevel(string Path)
        {
            return Path.Split('.').Length;
        }
        /// <summary>
        /// Lists names under the current branch, rooted at config when CurrentBranch is empty; an
        /// unknown branch gives E_INVALIDARG. FLAT returns full dotted IDs recursively, while the
        /// other browse types look only at direct children. The result is S_FALSE when nothing
        /// matches and S_OK otherwise, and ItemIDs stays null on an error return.
        /// </summary>
        public int BrowseItemIDs(OPCBROWSESPACE BrowseSpace, OPCBROWSETYPE BrowseType, string FilterTypeName, int AccessRightsFilter, string CurrentBranch, out string[] ItemIDs)
        {
            // In the HDA space the caller's type and access filters are overridden; the HDA
            // listing paths below do not call checkFilters.
            if (BrowseSpace == OPCBROWSESPACE.OPC_SPACE_HDA)
            {
                FilterTypeName = null;
                AccessRightsFilter = (int)(OPCAccess.READWRITEABLE);
            }
            lock (configLocker)
            {
                ItemIDs = null;
                CNode branch = config;
                List<string> items = new List<string>();
                if (!String.IsNullOrEmpty(CurrentBranch))
                {
                    branch = FollowPath(CurrentBranch);
                }
                if (branch == null)
                {
                    return HRESULTS.E_INVALIDARG;
                }
                switch (BrowseType)
                {
                    case OPCBROWSETYPE.OPC_FLAT:
                        BrowseFlatHandleBranch(branch, items, CurrentBranch, BrowseSpace == OPCBROWSESPACE.OPC_SPACE_DA, FilterTypeName, AccessRightsFilter);
                        break;
                    default:
                        foreach (CNode node in branch.Leafs)
                        {
                            switch (BrowseType)
                            {
                                case OPCBROWSETYPE.OPC_BRANCH:
                                    if (node.NodeType != NodeType.Item)
                                    {
                                        // HDA branch listings leave out container nodes.
                                        if (BrowseSpace == OPCBROWSESPACE.OPC_SPACE_HDA && node.NodeType == NodeType.Container)
                                            continue;
                                        items.Add(node.Name);
                                    }
                                    break;
                                case OPCBROWSETYPE.OPC_LEAF:
                                    if (node.NodeType == NodeType.Item)
                                    {
                                        if (BrowseSpace == OPCBROWSESPACE.OPC_SPACE_HDA && ((node as CItem).IsArchive))
                                        {
                                            items.Add(node.Name);
                                        }
                                        else if (BrowseSpace == OPCBROWSESPACE.OPC_SPACE_DA && !((node as CItem).IsArchive) && checkFilters(node as CItem, FilterTypeName, AccessRightsFilter))
                                        {
                                            items.Add(node.Name);
                                        }
                                    }
                                    break;
                                // Returns full IDs, prefixing CurrentBranch and a dot when it is
                                // not empty. In the DA space the call returns E_FAIL, which, being
                                // inside the loop, happens only when the branch has a child; an
                                // empty branch yields S_FALSE instead.
                                case OPCBROWSETYPE.OPC_ITEMS:
                                    if (BrowseSpace != OPCBROWSESPACE.OPC_SPACE_HDA)
                                    {
                                        return HRESULTS.E_FAIL;
                                    }
                                    else
                                    {
                                        if (node.NodeType == NodeType.Item && ((node as CItem).IsArchive))
                                        {
                                            string s = CurrentBranch;
                                            if (!string.IsNullOrEmpty(s)) { s += "."; }
                                            s += node.Name;
                                            items.Add(s);

                                        }
                                    }
                                    break;
                                // An unsupported browse type likewise fails only when the branch
                                // has children.
                                default:
                                    return HRESULTS.E_INVALIDARG;
                            }
                        }
                        break;
                }
                ItemIDs = items.ToArray();
                return ItemIDs.Length == 0 ? HRESULTS.S_FALSE : HRESULTS.S_OK;
            }
        }

        private CNode v_FollowNamePath(string path, bool bUnVirtualize = false)
        {
            CNode currentBranch = config;
            var names = path.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            while (i < names.Length)
            {
                CNode item = currentBranch.Leafs.GetLeaf(names[i]);
                if (item == null)
                {
                    if (i <= 2)
                    {
                        return null;
                    }
                    if (bUnVirtualize)
                    {
                        var refitem = ReferenceConfig.Items[currentBranch.KeyPath].Leafs.GetLeaf(names[i]);
                        if (refitem == null)
                        {
                            return null;
                        }
                        item = (CNode)refitem.Clone(currentBranch);
                        item.Name = names[i];
                        currentBranch.Leafs.Add(item);
                        attachRuntimeElementsProc(item);
                    }
                    else
                    {
                        return null;
                    }
                }
                currentBranch = item;
                if (!bUnVirtualize && i == 2)
                {
                    if (!ReferenceConfig.Items.TryGetValue(currentBranch.KeyPath, out currentBranch))
                    {
                        break;
                    }
                }
                i++;
            }
            return currentBranch;
        }

        /// <summary>
        /// Resolves a dotted path through the configuration's own lookup; null means no such node.
        /// </summary>
        private CNode FollowPath(string Path)
        {
            return config.FollowNamePath(Path);
        }

        /// <summary>
        /// Moves a browse position held by the caller, changing CurrentBranch only on success. TO
        /// jumps to an absolute path, empty meaning root, which must name a node that is not an
        /// item; DOWN appends one name and validates it the same way. UP returns E_FAIL at the
        /// root, goes to the root when the parent is the root node, and otherwise drops the last
        /// path segment. Any other direction gives E_INVALIDARG.
        /// </summary>
        public int BrowseChangePosition(OPCBROWSEDIRECTION BrowseDirection, ref string CurrentBranch, string MoveTo)
        {
            lock (configLocker)
            {
                if (BrowseDirection == OPCBROWSEDIRECTION.OPC_BROWSE_TO)
                {
                    if (String.IsNullOrEmpty(MoveTo))
                    {
                        CurrentBranch = "";
                        return 0;
                    }
                    CNode branch = FollowPath(MoveTo);
                    if (branch == null || branch.NodeType == NodeType.Item)
                    {
                        return HRESULTS.E_INVALIDARG;
                    }
                    CurrentBranch = MoveTo;
                    return 0;
                }
                else if (BrowseDirection == OPCBROWSEDIRECTION.OPC_BROWSE_DOWN)
                {
                    if (MoveTo.Trim().Length == 0)
                    {
                        return HRESULTS.E_INVALIDARG;
                    }
                    // TrimStart removes the leading dot produced at the root: "" plus "." plus "A"
                    // becomes "A", while from "A" moving to "B" gives "A.B".
                    string nextBrPath = (CurrentBranch + "." + MoveTo).TrimStart('.');
                    CNode nextBranch = FollowPath(nextBrPath);
                    if (nextBranch == null || nextBranch.NodeType == NodeType.Item)
                    {
                        return HRESULTS.E_INVALIDARG;
                    }
                    CurrentBranch = nextBrPath;
                    return 0;
                }
                else if (BrowseDirection == OPCBROWSEDIRECTION.OPC_BROWSE_UP)
                {
                    if (String.IsNullOrEmpty(CurrentBranch))
                    {
                        return HRESULTS.E_FAIL;
                    }
                    CNode item = FollowPath(CurrentBranch);
                    if (item == null || item.Parent == null)
                    {
                        return HRESULTS.E_INVALIDARG;
                    }
                    else if (item.Parent.NodeType == NodeType.RootNode)
                    {
                        CurrentBranch = "";
                    }
                    else
                    {
                        // The new path is cut from the string, not read from the tree: "A.B.C" is
                        // rebuilt as "A.B." and the trailing dot removed, giving "A.B".
                        string[] elements = CurrentBranch.Split('.');
                        StringBuilder sb = new StringBuilder();
                        for (int i = 0; i < (elements.Length - 1); i++)
                        {
                            sb.Append(elements[i]);
                            sb.Append('.');
                        }
                        CurrentBranch = sb.Remove(sb.Length - 1, 1).ToString();
                    }
                    return 0;
                }
                else
                {
                    return HRESULTS.E_INVALIDARG;
                }
            }
        }

        /// <summary>
        /// Turns a browse name into a full item ID and checks that some node, item or branch,
        /// exists there. An ID starting with currBranch is taken as already full; otherwise it is
        /// joined to the branch with a dot. Example: branch "A" and "x" give "A.x"; with an empty
        /// branch every ID starts with it and is used as given. A path that resolves to nothing
        /// returns the 0xC0040007 code with FullItemID null.
        /// </summary>
        public int BrowseGetFullItemID(string ItemDataID, string currBranch, out string FullItemID)
        {
            lock (configLocker)
            {
                FullItemID = null;
                string FullPath;
                if (ItemDataID.StartsWith(currBranch))
                {
                    FullPath = ItemDataID;
                    if (FollowPath(FullPath) == null)
                    {
                        return unchecked((int)0xC0040007);
                    }
                }
                else
                {
                    FullPath = (currBranch + "." + ItemDataID).TrimStart('.');
                    if (FollowPath(FullPath) == null)
                    {
                        return unchecked((int)0xC0040007);
                    }
                }
                FullItemID = FullPath;
                return 0;
            }
        }
        #endregion
        #region Server Monitoring Interface
        /// <summary>
        /// Polling endpoint for the UI: returns the state, both client counts and the events logged
        /// since the previous drain, then clears the list, so one poll at most returns each event.
        /// </summary>
        public ServerEvent[] UI_GetServerState(out OpcServerState currentState, out int daClientCount, out int hdaClientCount)
        {
            currentState = state;
            daClientCount = DaClientCount;
            hdaClientCount = HdaClientCount;
            ServerEvent[] events;
            lock (logEvents)
            {
                events = logEvents.ToArray();
                logEvents.Clear();
            }
            return events;
        }
        /// <summary>
        /// Takes effect for later Log calls; events below the new level are not kept for the UI
        /// either.
        /// </summary>
        public void SetMinLogLevel(CommsLogLevel newMinLevel)
        {
            minLogLevel = newMinLevel;
        }
        #endregion
        #region DA Interface
        /// <summary>
        /// Must be called inside a WCF operation, as it reads the callback channel from
        /// OperationContext.Current and replaces any earlier DA channel. It starts the server if
        /// needed, arms the refresh timer to fire at once and then every 500 ms, and reports the
        /// connection change. Failures are logged and not passed back to the caller.
        /// </summary>
        public void DA_RegisterClient()
        {
            try
            {
                lock (cltConnLock)
                {
                    //callback channel
                    daCallbacks = OperationContext.Current.GetCallbackChannel<IDaToolkitCallbacks>();
                    OperationContext.Current.Channel.Closed += daClientChannelClosed;

                    //start server if not already started
                    this.Start("активность DA интерфейса");
                    DA_EnablePeriodicUpdate();
                    ClientConnectionsChanged();
                }
            }
            catch (Exception ex)
            {
                Log(CommsLogLevel.ERROR, Facilities.Core, "DA interface", ex.GetType().Name + ": " + ex.Message, ex.StackTrace);
            }
        }
        /// <summary>
        /// On DA channel close the refresh timer is disarmed and the channel dropped, but the
        /// server stays RUNNING and DA handles remain in daServerItems. DaClientCount is not
        /// touched here; it follows DA_ServerInstancesChange.
        /// </summary>
        private void daClientChannelClosed(Object Sender, EventArgs e)
        {
            lock (cltConnLock)
            {
                Instance.Log(CommsLogLevel.INFORMATION, Facilities.Core, null, "DA интерфейс отключился", null);
                DA_DisablePeriodicUpdate();
                daCallbacks = null;
                ClientConnectionsChanged();
            }
        }
        /// <summary>
        /// Handle lookup under configLocker; returns null for unknown or released handles.
        /// </summary>
        public Item LookupDAHandle(int daHandle)
        {
            Item res = null;
            lock (configLocker) { daServerItems.TryGetValue(daHandle, out res); }
            return res;
        }
        /// <summary>
        /// Maps each ID to a new DA handle under configLocker. Unknown or archive items get -1 and
        /// the 0xC0040007 code. With addToolkitItems the item is first registered with the DA
        /// toolkit, its scan rate multiplied by 1000 (5 becomes 5000), and a toolkit failure gives
        /// -1 and the toolkit's code. The return value is the count of valid IDs, not an HRESULT,
        /// except that an exception returns E_EXCEPTION with both arrays null. The same ID
        /// validated twice gets two handles to one item.
        /// </summary>
        public int DA_ValidateItems(string[] FullItemIDs, bool addToolkitItems, out int[] handles, out int[] err)
        {
            try
            {
                lock (configLocker)
                {
                    int valid = 0;
                    err = new int[FullItemIDs.Length];
                    handles = new int[FullItemIDs.Length];

                    for (int i = 0; i < FullItemIDs.Length; i++)
                    {
                        Item item = null;
                        allItems.TryGetValue(FullItemIDs[i], out item);
                        if (item == null || item.IsArchive)
                        {
                            err[i] = unchecked((int)0xC0040007);
                            handles[i] = -1;
                        }
                        else
                        {
                            //setup OPC toolkit structures
                            int tookitError = HRESULTS.S_OK;
                            // The counter advances only on success, so a failed registration
                            // leaves this number for the next ID; handles start at 1, keeping -1
                            // free as the failure marker.
                            int toolkitHandle = daHandleCounter;
                            if (addToolkitItems)
                            {
                                // DAsrv_AddItem returns -1 when no DA channel is registered or the
                                // callback throws.
                                tookitError = this.DAsrv_AddItem(
                                        toolkitHandle,
                                        FullItemIDs[i],
                                        (short)item.AccessRights,
                                        item.Value,
                                        (short)item.Quality,
                                        item.TimeStamp,
                                        item.ScanRate * 1000);
                                if (HRESULTS.Succeeded(tookitError)) 
                                { 
                                    item.daHandle = toolkitHandle; 
                                }
                            }
                            if (HRESULTS.Succeeded(tookitError))
                            {
                                daServerItems.Add(toolkitHandle, item);
                                handles[i] = toolkitHandle;
                                err[i] = HRESULTS.S_OK;
                                daHandleCounter++;
                                valid++;
                            }
                            else
                            {
                                handles[i] = -1;
                                err[i] = tookitError;
                            }
                        }
                    }
                    return valid;
                }
            }
            catch (Exception ex)
            {
                Log(CommsLogLevel.ERROR, Facilities.Core, "DA interface", ex.GetType().Name + ": " + ex.Message, ex.StackTrace);
                handles = null;
                err = null;
                return HRESULTS.E_EXCEPTION;
            }
        }
        /// <summary>
        /// Removes handles from the DA map only; unknown handles, -1 included, are ignored, and
        /// nothing is unregistered from the toolkit.
        /// </summary>
        public void DA_ReleaseHandles(int[] handles)
        {
            lock (configLocker)
            {
                for (int i = 0; i < handles.Length; i++)
                {
                    daServerItems.Remove(handles[i]);
                }
            }
        }
        /// <summary>
        /// Looks the item up by ID, not by handle, so no validation is needed first. With
        /// returnAll, numProp and propertyIDs are replaced by the full property list; otherwise the
        /// first numProp entries of the caller's propertyIDs are used, so numProp must not exceed
        /// that array. Unknown property IDs give empty strings, the 0xC0040203 code and an overall
        /// S_FALSE. Value is allocated only when returnValues is set and stays null otherwise.
        /// </summary>
        public int DA_GetItemProperties(string itemID, bool returnValues, bool returnAll, ref int numProp, ref int[] propertyIDs,
                                    out string[] propertyNames, out string[] propertyDescr, out object[] Value, out int[] error)
        {
            Value = null; error = null; propertyNames = null; propertyDescr = null;
            try
            {
                int res = HRESULTS.S_OK;
                if (itemID.Length == 0)
                {
                    return HRESULTS.E_INVALIDARG;
                }
                Item runItem = null;
                allItems.TryGetValue(itemID, out runItem);
                if (runItem == null)
                {
                    return unchecked((int)0xC0040007);
                }
                if (returnAll)
                {
                    Property[] props = Item.Properties.AllProperties();
                    numProp = props.Length;
                    propertyIDs = new int[numProp];
                    for (int i = 0; i < props.Length; i++)
                    {
                        propertyIDs[i] = props[i].id;
                    }
                }
                propertyNames = new string[numProp];
                propertyDescr = new string[numProp];
                if (returnValues)
                {
                    Value = new object[numProp];
                }
                error = new int[numProp];
                for (int i = 0; i < numProp; i++)
                {
                    Property prop = Item.Properties[propertyIDs[i]];
                    if (prop != null)
                    {
                        propertyNames[i] = prop.name;
                        propertyDescr[i] = prop.description;
                        if (returnValues)
                        {
                            Value[i] = runItem.GetPropertyValue(prop.id);
                        }
                        error[i] = HRESULTS.S_OK;
                    }
                    else
                    {
                        propertyNames[i] = "";
                        propertyDescr[i] = "";
                        if (returnValues)
                        {
                            Value[i] = "";
                        }
                        error[i] = unchecked((int)0xC0040203);
                        res = HRESULTS.S_FALSE;
                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                Log(CommsLogLevel.ERROR, Facilities.Core, "DA interface", ex.GetType().Name + ": " + ex.Message, ex.StackTrace);
                return HRESULTS.E_EXCEPTION;
            }
        }
        /// <summary>
        /// Works on a DA handle rather than an ID and reports only the user property set, with
        /// values; an unknown handle returns the 0xC0040001 code with every output null and numProp
        /// 0. A property read that throws turns the whole call into E_EXCEPTION.
        /// </summary>
        public int DA_QueryProperties(int ItemHandle, out int numProp, out int[] IDs, out string[] Names, out string[] Descriptions, out object[] Values)
        {
            IDs = null; Names = null; Descriptions = null; Values = null;
            numProp = 0;
            try
            {
                Item item;
                var allProps = Item.Properties.UserProperties();
                if (daServerItems.TryGetValue(ItemHandle, out item))
                {
                    numProp = allProps.Length;
                    IDs = new int[numProp];
                    Names = new string[numProp];
                    Descriptions = new string[numProp];
                    Values = new object[numProp];
                    
                    for (int i = 0; i < numProp; i++)
                    {
                        var prop = allProps[i];
                        IDs[i] = prop.id;
                        Names[i] = prop.name;
                        Descriptions[i] = prop.description;
                        Values[i] = item.GetPropertyValue(prop.id);
                    }
                    return HRESULTS.S_OK;
                }
                else return unchecked((int)0xC0040001);
            }
            catch (Exception ex)
            {
                Log(CommsLogLevel.ERROR, Facilities.Core, "DA interface", ex.GetType().Name + ": " + ex.Message, ex.StackTrace);
                return HRESULTS.E_EXCEPTION;
            }
        }
        /// <summary>
        /// A failing property read is caught on its own and returned as the 0xC0040203 code,
        /// distinct from the 0xC0040001 code for an unknown handle.
        /// </summary>
        public int DA_GetPropertyValue(int ItemHandle, int pID, out object Value)
        {
            Value = null;
            try
            {
                Item item;
                if (daServerItems.TryGetValue(ItemHandle, out item))
                {
                    try
                    {
                        Value = item.GetPropertyValue(pID);
                        return HRESULTS.S_OK;
                    }
                    catch (Exception) { return unchecked((int)0xC0040203); }
                }
                return unchecked((int)0xC0040001);
            }
            catch (Exception ex)
            {
                Log(CommsLogLevel.ERROR, Facilities.Core, "DA interface", ex.GetType().Name + ": " + ex.Message, ex.StackTrace);
                return HRESULTS.E_EXCEPTION;
            }
        }
        /// <summary>
        /// Builds one request per handle in input order, so DA_EndWrite's errors line up with
        /// handles; values needs at least as many entries. Writable items get a WriteTagRequest,
        /// others a request already completed with OPC_E_BADRIGHTS, and unknown handles one
        /// completed with the 0xC0040001 code. Pending writes are queued on the owning counter's
        /// daRequests after the batch is registered, and the returned result carries the batch and
        /// its wait handle.
        /// </summary>
        public DasAsyncResult DA_BeginWrite(int[] handles, object[] values)
        {
            var requests = new List<IORequest>();
            for (int i = 0; i < handles.Length; i++)
            {
                Item item = null;
                daServerItems.TryGetValue(handles[i], out item);
                IORequest req;
                if (item != null)
                {
                    if (item.AccessRights == OPCAccess.WRITEABLE || item.AccessRights == OPCAccess.READWRITEABLE)
                    {
                        req = new WriteTagRequest(handles[i], values[i]);
                    }
                    else
                    {
                        req = new IOCompletedRequest(HRESULTS.OPC_E_BADRIGHTS);
                    }
                    // Bus control items are written right here, synchronously, and this result
                    // replaces whatever the rights check produced, so a control item is written
                    // whatever its access rights.
                    if (item is BusControlItem)
                    {
                        req = new IOCompletedRequest((item as BusControlItem).Write(values[i]) ? HRESULTS.S_OK : HRESULTS.E_FAIL);
                    }
                }
                else
                {
                    req = new IOCompletedRequest(unchecked((int)0xC0040001));
                }
                requests.Add(req);
            }
            //
            IORequestBatch batch = new IORequestBatch(requests.ToArray(), -1, -1, null);
            this.registerAsyncBatch(batch);
            for (int i = 0; i < batch.Count; i++)
            {
                if (batch[i] is WriteTagRequest)
                {
                    var req = batch[i] as WriteTagRequest;
                    req.Item.OwnerCounter.daRequests.Enqueue(req);
                }
            }
            var ar = new DasAsyncResult(batch, batch.WaitHandle, false);
            Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "DA", string.Format("write queued for {0} tags", handles.Length), string.Format("batch id={0}", batch.ID));
            return ar;
        }
        /// <summary>
        /// Does not wait, so call it only after the batch wait handle is signalled. A cancelled
        /// batch reports E_ABORT for every entry and overall; otherwise per-request results are
        /// copied and any failure makes the result S_FALSE. Example: three writes where one item
        /// lacks rights give OPC_E_BADRIGHTS in that slot and S_FALSE overall.
        /// </summary>
        public int DA_EndWrite(DasAsyncResult asyncResult, out int[] errors)
        {
            IORequestBatch batch = (IORequestBatch)asyncResult.AsyncState;
            errors = new int[batch.Count];
            int result = HRESULTS.S_OK;
            for (int i = 0; i < batch.Count; i++)
            {
                if (batch.Cancelled)
                {
                    errors[i] = HRESULTS.E_ABORT;
                    result = HRESULTS.E_ABORT;
                }
                else
                {
                    errors[i] = batch[i].Result;
                    if (!HRESULTS.Succeeded(errors[i]))
                    {
                        result = HRESULTS.S_FALSE;
                    }
                }
            }
            Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "DA", string.Format("write completed, result={0}", result), string.Format("batch id={0}", batch.ID));
            return result;
        }
        /// <summary>
        /// Synchronous write built from DA_BeginWrite and DA_EndWrite; the wait has no timeout, and
        /// an exception gives E_EXCEPTION with errors null.
        /// </summary>
        public int DA_WriteItems(int[] handles, object[] values, out int[] errors)
        {
            errors = null;
            try
            {
                DasAsyncResult ar = this.DA_BeginWrite(handles, values);
                ar.AsyncWaitHandle.WaitOne();
                return this.DA_EndWrite(ar, out errors);
            }
            catch (Exception ex)
            {
                Log(CommsLogLevel.ERROR, Facilities.Core, "DA interface", ex.GetType().Name + ": " + ex.Message, ex.StackTrace);
                return HRESULTS.E_EXCEPTION;
            }
        }
        /// <summary>
        /// Orders reads by the owning counter's name path, then by the owning bus's item comparer,
        /// so the requests of one counter are contiguous and in that comparer's order. DA_BeginRead
        /// relies on this grouping to take each counter's queue lock once per run.
        /// </summary>
        private static int readOpsSorter(ReadTagRequest a, ReadTagRequest b)
        {
            int res = string.Compare(a.Item.OwnerCounter.NamePath, b.Item.OwnerCounter.NamePath);
            if (res != 0) return res;
            return (a.Item.OwnerCounter.OwnerBus.ItemComparer).Compare(a.Item, b.Item);
        }
        /// <summary>
        /// Turns handles into a read batch in input order. Unknown handles, items whose rights are
        /// neither exactly READABLE nor READWRITEABLE, and ordinary items on a bus in Stop or
        /// Disconnecting become requests already completed with an error code. Bus control items
        /// skip the bus check, are refreshed in place and complete at once with S_OK. The remaining
        /// reads are sorted and queued per counter; on an exception the batch is cancelled but
        /// still returned.
        /// </summary>
        public DasAsyncResult DA_BeginRead(int[] srvHandles)
        {
            IORequest[] reqs = new IORequest[srvHandles.Length];
            for (int i = 0; i < srvHandles.Length; i++)
            {
                Item item = null;
                daServerItems.TryGetValue(srvHandles[i], out item);
                if (item == null) 
                { 
                    reqs[i] = new IOCompletedRequest(unchecked((int)0xC0040001)); 
                    continue; 
                }
                if (item.AccessRights != OPCAccess.READABLE && item.AccessRights != OPCAccess.READWRITEABLE) 
                { 
                    reqs[i] = new IOCompletedRequest(HRESULTS.OPC_E_BADRIGHTS); 
                    continue;
                }
                if (!(item is BusControlItem) && (item.OwnerCounter.OwnerBus.BusState == BusState.Stop ||
                    item.OwnerCounter.OwnerBus.BusState == BusState.Disconnecting))
                {
                    reqs[i] = new IOCompletedRequest(HRESULTS.E_FAIL);
                    continue;
                }
                reqs[i] = new ReadTagRequest(srvHandles[i]);
                if (item is BusControlItem)
                {
                    (item as BusControlItem).Update();
                    reqs[i].OnComplete(HRESULTS.S_OK);
                }
            }

            var batch = new IORequestBatch(reqs, -1, -1, null);
            this.registerAsyncBatch(batch);
            try
            {
                // Only reads still pending go to counter queues; completed control-item reads and
                // error placeholders stay in the batch for result reporting.
                List<ReadTagRequest> readOps = new List<ReadTagRequest>(srvHandles.Length);
                foreach (var it in reqs)
                {
                    if (
                           (it is ReadTagRequest) &&
                           (!it.Completed)
                       )
                    {
                        readOps.Add(it as ReadTagRequest);
                    }
                }
                readOps.Sort(readOpsSorter);
                Counter lastCounter = null;
                foreach (ReadTagRequest req in readOps)
                {
                    // When the counter changes, the previous counter's queue lock is released and
                    // the next one taken, so each counter's run of requests enters its queue as
                    // one block.
                    if (req.Item.OwnerCounter != lastCounter)
                    {
                        if (lastCounter != null) 
                        { 
                            Monitor.Exit(lastCounter.daRequests.LockObject); 
                        }
                        Monitor.Enter(req.Item.OwnerCounter.daRequests.LockObject);
                        lastCounter = req.Item.OwnerCounter;
                    }
                    req.Item.OwnerCounter.daRequests.Enqueue(req);
                }
                if (lastCounter != null) 
                { 
                    Monitor.Exit(lastCounter.daRequests.LockObject); 
                }
                var ar = new DasAsyncResult(batch, batch.WaitHandle, false);
                // With no handles there is no request to report completion, so the batch's
                // completion path is invoked directly with null.
                if (batch.Count == 0) 
                { 
                    batch.OnRequestComplete(null); 
                }
                Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "DA", string.Format("read queued for {0} tags", srvHandles.Length), string.Format("batch id={0}", batch.ID));
                return ar;
            }
            catch (Exception ex)
            {
                Log(CommsLogLevel.ERROR, Facilities.Core, "DA", ex.Message, ex.StackTrace);
                this.CancelAsyncBatch(batch.ID);
                return new DasAsyncResult(batch, batch.WaitHandle, false);
            }
        }
        /// <summary>
        /// Throws unless the batch has completed, so call it after waiting. Values, qualities and
        /// timestamps are read from each item's cached state at this moment, not from the request.
        /// Entries that were not read requests keep a null value, quality 0 and the current local
        /// time, with their code in errors.
        /// </summary>
        public void DA_EndRead(DasAsyncResult result, out object[] values, out short[] qualities, out DateTime[] timestamps, out int[] errors)
        {
            if (!result.IsCompleted)
            {
                throw new Exception("read request not completed yet");
            }
            IORequestBatch batch = result.AsyncState as IORequestBatch;
            values = new object[batch.Count];
            qualities = new short[batch.Count];
            timestamps = new DateTime[batch.Count];
            errors = new int[batch.Count];
            for (int i = 0; i < batch.Count; i++)
            {
                IORequest req = batch[i];
                errors[i] = req.Result;
                timestamps[i] = DateTime.Now;
                if (req is ReadTagRequest && req.Item != null)
                {
                    values[i] = req.Item.Value;
                    qualities[i] = (short)req.Item.Quality;
                    timestamps[i] = req.Item.TimeStamp;
                }
            }
            Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "DA", string.Format("read completed"), string.Format("batch id={0}", batch.ID));
        }
        /// <summary>
        /// Synchronous read for the DA toolkit: a null array is E_INVALIDARG, an empty one returns
        /// empty arrays without creating a batch, and otherwise a read is begun, waited on without
        /// timeout and ended. S_OK is returned even when single entries failed; their codes are in
        /// errors.
        /// </summary>
        public int DA_RefreshItems(int[] srvHandles, out object[] values, out short[] qualities, out DateTime[] timestamps, out int[] errors)
        {
            values = null;
            qualities = null;
            timestamps = null;
            errors = null;
            try
            {
                if (srvHandles == null)
                {
                    return HRESULTS.E_INVALIDARG;
                }
                if (srvHandles.Length == 0)
                {
                    values = new object[0];
                    qualities = new short[0];
                    timestamps = new DateTime[0];
                    errors = new int[0];
                    return HRESULTS.S_OK;
                }
                DasAsyncResult result = this.DA_BeginRead(srvHandles);
                result.AsyncWaitHandle.WaitOne();
                this.DA_EndRead(result, out values, out qualities, out timestamps, out errors);
                return HRESULTS.S_OK;
            }
            catch (Exception ex)
            {
                Log(CommsLogLevel.ERROR, Facilities.Core, "DA interface", ex.GetType().Name + ": " + ex.Message, ex.StackTrace);
                return HRESULTS.E_EXCEPTION;
            }
        }

        /// <summary>
        /// Forwards the ping to the DA toolkit and returns its answer; with no DA channel it
        /// reports S_OK, and a channel failure is logged and returned as E_EXCEPTION.
        /// </summary>
        public int DA_Ping()
        {
            try
            {
                return daCallbacks?.cbPong() ?? HRESULTS.S_OK;
            }
            catch (Exception ex)
            {
                Log(CommsLogLevel.ERROR, Facilities.Core, "DA interface", ex.GetType().Name + ": " + ex.Message, ex.StackTrace);
                return HRESULTS.E_EXCEPTION;
            }
        }
        private int _daClientCount = 0;
        /// <summary>
        /// Changing the count pushes the new state and counts to the UI.
        /// </summary>
        public int DaClientCount
        {
            get
            {
                return _daClientCount;
            }
            private set
            {
                _daClientCount = value;
                OnStateChange();
            }
        }
        /// <summary>
        /// Called as DA toolkit clients come and go: action 1 adds one client, action 2 removes
        /// one, and any other action changes nothing yet still returns S_OK.
        /// </summary>
        public int DA_ServerInstancesChange(int action, int instanceHandle)
        {
            int toolkitResult;
            try
            {
                if (action == 1)
                {
                    DaClientCount = DaClientCount + 1;
                    Instance.Log(CommsLogLevel.INFORMATION, Facilities.Core, null, "подключение DA клиента", null);
                }
                else if (action == 2)
                {
                    Instance.Log(CommsLogLevel.INFORMATION, Facilities.Core, null, "отключение DA клиента", null);
                    DaClientCount = DaClientCount - 1;
                }
                toolkitResult = HRESULTS.S_OK;
            }
            catch (Exception ex)
            {
                Log(CommsLogLevel.ERROR, Facilities.Core, "DA interface", ex.GetType().Name + ": " + ex.Message, ex.StackTrace);
                toolkitResult = HRESULTS.E_EXCEPTION;
            }
            return toolkitResult;
        }
        private void DA_EnablePeriodicUpdate()
        {
            // Due time 0 fires the first tick immediately; after that it ticks every 500 ms.
            daUpdateTimer.Change(0, 500);
        }
        private void DA_DisablePeriodicUpdate()
        {
            daUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }
        /// <summary>
        /// 1 while a tick is running. Timer callbacks run on thread-pool threads and can overlap
        /// when a tick outlasts 500 ms; Interlocked.Exchange returns the previous value, so a tick
        /// that finds 1 leaves at once. The finally block clears it on every exit from the try
        /// block, including the early return with no handles.
        /// </summary>
        private int daPeriodicUpdateInProgress = 0;
        /// <summary>
        /// Each tick asks the DA toolkit which handles need fresh data (maxAge -1), refreshes bus
        /// control items directly and groups the rest by owning counter. A counter receives a new
        /// sorted queue only when its daUpdateRequests is null; if the previous queue is still set,
        /// this tick's items for that counter are dropped and the next tick asks the toolkit again.
        /// </summary>
        private void daUpdateTimerProc(object state)
        {
            if (Interlocked.Exchange(ref daPeriodicUpdateInProgress, 1) == 1) { return; }
            try
            {
                // The timer was created with this object as its state argument.
                DataServer srv = state as DataServer;
                //всегда запрашиваем обновление, т.к. принудительно кэжируемые данные могут устаревать
                int[] hnds;
                srv.DAsrv_GetRefreshNeed(-1, out hnds);
                if (hnds.Length == 0) { return; }
                Dictionary<Counter, List<Item>> cntList = new Dictionary<Counter, List<Item>>();
                for (int i = 0; i < hnds.Length; i++)
                {
                    Item item = srv.LookupDAHandle(hnds[i]);
                    if (item != null)
                    {
                        if (item is BusControlItem)
                        {
                            (item as BusControlItem).Update();
                        }
                        else
                        {
                            List<Item> itemList;
                            if (!cntList.TryGetValue(item.OwnerCounter, out itemList))
                            {
                                cntList.Add(item.OwnerCounter, itemList = new List<Item>());
                            }
                            itemList.Add(item);
                        }
                    }
                }
                foreach (var it in cntList)
                {
                    Counter counter = it.Key;
                    lock (counter.daUpdateRequestsLock)//блокировка очереди counter.daUpdateRequests
                    {
                        if (counter.daUpdateRequests == null)
                        {
                            List<Item> itemList = it.Value;
                            // itemList cannot be empty here because a list is created only when
                            // its first item is added; the comparer of the counter's bus decides
                            // the queue order.
                            itemList.Sort(itemList[0].OwnerCounter.OwnerBus.ItemComparer);
                            counter.daUpdateRequests = new Queue<Item>(itemList);
                        }
                    }
                }
                cntList.Clear();
                return;
            }
            catch (Exception ex)
            {
                Instance.Log(CommsLogLevel.ERROR, Facilities.Core, "DA update timer", ex.Message, ex.StackTrace);
                return;
            }
            finally
            {
                daPeriodicUpdateInProgress = 0;
            }
        }

        //DA TOOLKIT INTEGRATION
        private int daHandleCounter = 1;
        /// <summary>
        /// DA handle to item; several handles may point at one item, and Stop clears the map.
        /// </summary>
        private Dictionary<int, Item> daServerItems = new Dictionary<int, Item>();
        private Timer daUpdateTimer;
        /// <summary>
        /// Set by DA_RegisterClient and nulled when its channel closes; the DAsrv_ wrappers and
        /// DA_Ping check it before use.
        /// </summary>
        private IDaToolkitCallbacks daCallbacks = null;


        /// <summary>
        /// Wrapper for the toolkit's add-item callback: -1 when no DA channel is set or the
        /// callback throws, and that exception is swallowed.
        /// </summary>
        public int DAsrv_AddItem(int AppItemHandle, string ItemId, int AccessRights, object InitValue, short quality, DateTime timestamp, int scanRate)
        {
            try
            {
                if (daCallbacks != null)
                {
                    return this.daCallbacks.cbAddItem(AppItemHandle, ItemId, AccessRights, InitValue, quality, timestamp, scanRate);
                }
            }
            catch (Exception)
            {
            }
            return -1;
        }

        /// <summary>
        /// With no channel or a failing callback every out value is zeroed or emptied and -1
        /// returned.
        /// </summary>
        public int DAsrv_GetItemInfo(string itemID, out int GroupLinkCounter, out int GroupActiveLinkCounter, out int AppHandle, out int ScanRate, out int SamplingRate, out string DataType)
        {
            try
            {
                if (daCallbacks != null)
                {
                    return this.daCallbacks.cbGetItemInfo(itemID, out GroupLinkCounter, out GroupActiveLinkCounter, out AppHandle, out ScanRate, out SamplingRate, out DataType);

                }
            }
            catch (Exception)
            {
            }
            AppHandle = 0;
            GroupLinkCounter = 0;
            GroupActiveLinkCounter = 0;
            SamplingRate = 0;
            DataType = "";
            ScanRate = 0;
            return -1;
        }

        /// <summary>
        /// Pushes a value to the DA toolkit; a callback failure is logged and -1 returned, and -1
        /// is also returned when there is no channel.
        /// </summary>
        public int DAsrv_SetItemValue(int AppItemHandle, object newValue, short quality, DateTime timestamp)
        {
            try
            {
                if (daCallbacks != null)
                {
                    return this.daCallbacks.cbSetItemValue(AppItemHandle, newValue, quality, timestamp);
                }
            }
            catch (Exception ex)
            {
                Instance.Log(CommsLogLevel.ERROR, Facilities.Core, "DA", "ошибка вызова daCallbacks.cbSetItemValue", ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// Forwards the state to the DA toolkit; no channel or a failure is silently ignored.
        /// </summary>
        public void DAsrv_SetServerState(int State)
        {
            try
            {
                if (daCallbacks != null)
                {
                    this.daCallbacks.cbSetServerState(State);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// hnd starts as an empty array, so with no channel or a failing callback the caller gets
        /// zero handles, which makes the refresh tick return early.
        /// </summary>
        public void DAsrv_GetRefreshNeed(int maxAge, out int[] hnd)
        {
            hnd = new int[0];
            try
            {
                if (daCallbacks != null)
                {
                    this.daCallbacks.cbGetRefreshNeed(maxAge, out hnd);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region HDA Interface

        //TOOLKIT INTEGRATION
        private static List<OpcHdaAttributeDef> supportedOpcHdaAttributes = new List<OpcHdaAttributeDef>
        {
            new OpcHdaAttributeDef
            {
                // Reported in this order by HDA_GetSupportedAttributes; the last three entries are
                // array-valued, so their data types combine the element type with VT.ARRAY.
                id = OPCHDA_AttributeID.OPCHDA_DATA_TYPE,
                name = "Data Type",
                dataType = (short)VT.UI2,
                description = "Data type for the item"
            },
            new OpcHdaAttributeDef
            {
                id = OPCHDA_AttributeID.OPCHDA_DESCRIPTION,
                name = "Description",
                dataType = (short)VT.BSTR,
                description = "Item Description"
            },
            new OpcHdaAttributeDef
            {
                id = OPCHDA_AttributeID.OPCHDA_ENG_UNITS,
                name = "Eng Units",
                dataType = (short)VT.BSTR,
                description = "Label to use in displays to define the units for the item"
            },
            new OpcHdaAttributeDef
            {
                id = OPCHDA_AttributeID.OPCHDA_ITEMID,
                name = "ItemID",
                dataType = (short)VT.BSTR,
                description = "Item ID"
            },
            new OpcHdaAttributeDef
            {
                id = OPCHDA_AttributeID.OPCHDA_GALSANOR_ELEMENTS_NAMES,
                name = "ElementNames",
                dataType = (short)(VT.BSTR | VT.ARRAY),
                description = "elements names for array tags"
            },
            new OpcHdaAttributeDef
            {
                id = OPCHDA_AttributeID.OPCHDA_GALSANOR_ELEMENTS_ORDINALS,
                name = "ElementOrdinals",
                dataType = (short)(VT.UI4 | VT.ARRAY),
                description = "elements ordinals for array tags"
            },
            new OpcHdaAttributeDef
            {
                id = OPCHDA_AttributeID.OPCHDA_GALSANOR_ELEMENTS_UNITS,
                name = "ElementUnits",
                dataType = (short)(VT.BSTR | VT.ARRAY),
                description = "elements eng. units for array tags"
            }
        };


        /// <summary>
        /// Returns a new array each call, so callers cannot change the static list itself; the
        /// definition objects are shared.
        /// </summary>
        public int HDA_GetSupportedAttributes(out OpcHdaAttributeDef[] attrs)
        {
            attrs = supportedOpcHdaAttributes.ToArray();
            return HRESULTS.S_OK;
        }

        /// <summary>
        /// Same registration pattern as DA_RegisterClient and likewise needs a WCF operation
        /// context, but it arms no refresh timer and has no try block, so failures reach the
        /// caller.
        /// </summary>
        public void HDA_RegisterClient()
        {
            lock (cltConnLock)
            {
                //callback channel
                hdaCallbacks = OperationContext.Current.GetCallbackChannel<IHdaToolkitCallbacks>();
                OperationContext.Current.Channel.Closed += HDA_ToolkitDisconnected;

                //start server if not already started
                this.Start("активность HDA интерфейса");
                ClientConnectionsChanged();
            }
        }
        /// <summary>
        /// Record per issued HDA handle: the owning HDA client instance, the client's own handle
        /// echoed back in results, the server handle and the item.
        /// </summary>
        public class HDAHandleInfo
        {
            public int srvInstance;
            public int clientHandle;
            public int serverHandle;
            public Item item;
        }

        /// <summary>
        /// Next HDA handle; starting at 1 leaves -1 free for failed entries.
        /// </summary>
        private int hdaHandleCounter = 1;
        /// <summary>
        /// Server HDA handle to handle record; cleared by Stop.
        /// </summary>
        private Dictionary<int, HDAHandleInfo> hdaServerItems = new Dictionary<int, HDAHandleInfo>();

        /// <summary>
        /// Lookup without configLocker; returns null for unknown or released handles.
        /// </summary>
        public HDAHandleInfo LookupHDAHandle(int hdaHandle)
        {
            HDAHandleInfo res = null;
            hdaServerItems.TryGetValue(hdaHandle, out res);
            return res;
        }

        /// <summary>
        /// Issues a new HDA handle for each archive item ID under configLocker, with cltHandles
        /// parallel to itemID; a repeated ID gets a second handle. Other IDs get -1 and the
        /// 0xC0040007 code. Example: with the counter at 1 and IDs archive, non-archive, archive,
        /// the handles are 1, -1, 2 and the result is S_FALSE; S_OK comes only when every ID was
        /// valid.
        /// </summary>
        public int HDA_GetItemHandles(int SrvInstanceID, string[] itemID, int[] cltHandles, out int[] handles, out int[] errors)
        {
            lock (configLocker)
            {
                int validItems = 0;
                errors = new int[itemID.Length];
                handles = new int[itemID.Length];
                for (int i = 0; i < itemID.Length; i++)
                {
                    handles[i] = -1;
                    Item item = null;
                    allItems.TryGetValue(itemID[i], out item);
                    if (item != null && item.IsArchive)
                    {
                        int newHandle = hdaHandleCounter++;
                        hdaServerItems.Add(newHandle, new HDAHandleInfo() { srvInstance = SrvInstanceID, serverHandle = newHandle, clientHandle = cltHandles[i], item = item });
                        handles[i] = newHandle;
                        errors[i] = HRESULTS.S_OK;
                        validItems++;
                    }
                    else
                    {
                        errors[i] = unchecked((int)0xC0040007);
                    }
                }
                return validItems == itemID.Length ? HRESULTS.S_OK : HRESULTS.S_FALSE;
            }
        }

        /// <summary>
        /// Unknown handles, -1 placeholders included, report the 0xC0040001 code and make the
        /// result S_FALSE; known ones are removed.
        /// </summary>
        public int HDA_ReleaseItemHandles(int[] serverHnd, out int[] errors)
        {
            errors = new int[serverHnd.Length];
            int res = HRESULTS.S_OK;
            for (int i = 0; i < serverHnd.Length; i++)
            {
                HDAHandleInfo item;
                if (hdaServerItems.TryGetValue(serverHnd[i], out item))
                {
                    hdaServerItems.Remove(serverHnd[i]);
                    errors[i] = HRESULTS.S_OK;
                }
                else
                {
                    errors[i] = unchecked((int)0xC0040001);
                    res = HRESULTS.S_FALSE;
                }
            }
            return res;
        }

        /// <summary>
        /// Checks presence in allItems only, so a non-archive item passes here although
        /// HDA_GetItemHandles would reject it.
        /// </summary>
        public int HDA_ValidateItemIDs(string[] itemID, out int[] errors)
        {
            int validItems = 0;
            errors = new int[itemID.Length];
            for (int i = 0; i < itemID.Length; i++)
            {
                Item item;
                if (allItems.TryGetValue(itemID[i], out item))
                {
                    validItems++;
                    errors[i] = HRESULTS.S_OK;
                }
                else
                {
                    errors[i] = unchecked((int)0xC0040007);
                }
            }
            return validItems == itemID.Length ? HRESULTS.S_OK : HRESULTS.S_FALSE;
        }

        /// <summary>
        /// DateTime.MinValue stands for a time given as an empty string. Both times empty is
        /// invalid, and with nValues 0 both must be set. Example: a start time, an empty end and
        /// nValues 10 pass; the same with nValues 0 fail.
        /// </summary>
        private bool hda_ValidateTimeDomain(DateTime start, DateTime end, int nValues)
        {
            if (start == DateTime.MinValue && end == DateTime.MinValue)
            {
                return false;
            }
            if (nValues == 0)
            {
                if (start == DateTime.MinValue || end == DateTime.MinValue) return false;
            }
            return true;
        }

        /// <summary>
        /// Numeric times are UTC file times, clamped to MAX_FT_TICKS so FromFileTimeUtc cannot
        /// overflow. String times are relative expressions: spaces are removed and text uppercased,
        /// a base keyword from NOW to SECOND is cut from the current UTC time, then offsets with
        /// units Y, MO, W, D, H, M or S are applied left to right. An empty string yields MinValue
        /// with success; a bad keyword, unit or number, or any exception, yields false.
        /// </summary>
        private bool hda_ResolveTime(OPCHDATIME oTime, out DateTime dt)
        {
            dt = DateTime.MinValue;
            try
            {
                if (!oTime.bString)
                {
                    if (oTime.ftTicksUTC > MAX_FT_TICKS) { dt = DateTime.FromFileTimeUtc(MAX_FT_TICKS); }
                    else dt = DateTime.FromFileTimeUtc(oTime.ftTicksUTC);
                    return true;
                }
                else
                {
                    if (oTime.szTime == null || oTime.szTime.Length == 0)
                    {
                        dt = DateTime.MinValue; return true;  //weird, eh?
                    }
                    string stringTime = oTime.szTime.Trim().Replace(" ", "").ToUpper();
                    // Splitting on the operators loses them, so the loop below recovers each
                    // operator from rest by position. Example: "DAY-1H" splits into "DAY" and
                    // "1H".
                    string[] tokens = stringTime.Split(new char[] { '+', '-' });
                    if (tokens.Length < 1) return false;
                    DateTime now = DateTime.UtcNow;
                    //simple token
                    int Year = now.Year,
                        Month = now.Month,
                        Dow = (int)now.DayOfWeek,
                        Day = now.Day,
                        Hour = now.Hour,
                        Minute = now.Minute,
                        Second = now.Second;
                    DateTime steady;
                    switch (tokens[0])
                    {
                        case "NOW":
                            steady = now;
                            break;
                        case "YEAR":
                            steady = new DateTime(Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                            break;
                        case "MONTH":
                            steady = new DateTime(Year, Month, 1, 0, 0, 0, DateTimeKind.Utc);
                            break;
                        case "WEEK":
                            // WEEK goes back to the most recent Sunday, as DayOfWeek counts Sunday
                            // as 0: on a Wednesday (3) it subtracts three days from today's UTC
                            // midnight.
                            steady = new DateTime(Year, Month, Day, 0, 0, 0, DateTimeKind.Utc).AddDays(-Dow);
                            break;
                        case "DAY":
                            steady = new DateTime(Year, Month, Day, 0, 0, 0, DateTimeKind.Utc);
                            break;
                        case "HOUR":
                            steady = new DateTime(Year, Month, Day, Hour, 0, 0, DateTimeKind.Utc);
                            break;
                        case "MINUTE":
                            steady = new DateTime(Year, Month, Day, Hour, Minute, 0, DateTimeKind.Utc);
                            break;
                        case "SECOND":
                            steady = new DateTime(Year, Month, Day, Hour, Minute, Second, DateTimeKind.Utc);
                            break;
                        default:
                            return false;
                    }
                    // For "DAY-1H", rest becomes "-1H"; each pass reads its first character as the
                    // operator and then cuts off that operator and the token, leaving "" here.
                    string rest = stringTime.Substring(tokens[0].Length, stringTime.Length - tokens[0].Length);
                    for (int i = 1; i < tokens.Length; i++)
                    {
                        string number = tokens[i];
                        string op = rest.Substring(0, 1);
                        if (op != "+" && op != "-") return false;
                        rest = rest.Substring(number.Length + 1, rest.Length - number.Length - 1);
                        string nums = op;
                        for (int j = 0; j < number.Length; j++)
                        {
                            if (!char.IsDigit(number[j])) break;
                            nums += number[j];
                        }
                        int count;
                        if (!int.TryParse(nums, out count)) return false;
                        // nums is the operator plus the digits, so its length minus one is the
                        // digit count and the remainder is the unit: for "15M" after "-", nums is
                        // "-15" and the unit is "M", meaning minutes, whereas "MO" means months.
                        number = number.Substring(nums.Length - 1, number.Length - nums.Length + 1).ToUpper().Trim();
                        switch (number)
                        {
                            case "Y":
                                steady = steady.AddYears(count);
                                break;
                            case "MO":
                                steady = steady.AddMonths(count);
                                break;
                            case "W":
                                steady = steady.AddDays(7 * count);
                                break;
                            case "D":
                                steady = steady.AddDays(count);
                                break;
                            case "H":
                                steady = steady.AddHours(count);
                                break;
                            case "M":
                                steady = steady.AddMinutes(count);
                                break;
                            case "S":
                                steady = steady.AddSeconds(count);
                                break;
                            default:
                                return false;
                        }
                    }
                    dt = steady;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The non-short-circuit &amp; makes both conversions run, so both out times are assigned
        /// whatever the first one returns; the time domain check follows.
        /// </summary>
        private int hda_readArgCheck(OPCHDATIME opcStartTime, OPCHDATIME opcEndTime, int numValues, out DateTime startTime, out DateTime endTime)
        {
            int res = HRESULTS.S_OK;
            if (!(hda_ResolveTime(opcStartTime, out startTime) & hda_ResolveTime(opcEndTime, out endTime)))
            {
                res = HRESULTS.E_INVALIDARG;
            }
            if (!hda_ValidateTimeDomain(startTime, endTime, numValues))
            {
                res = HRESULTS.E_INVALIDARG;
            }
            return res;
        }
        /// <summary>
        /// Synchronous raw read: the times are resolved and checked, then a read batch is begun and
        /// waited on without timeout, and the batch result is returned with one series slot per
        /// handle.
        /// </summary>
        public int HDA_ReadRaw(OPCHDATIME opcStartTime, OPCHDATIME opcEndTime, int numValues, bool includeBounds, int[] handles, out HistoricalSeries[] itemValues, out int[] errors)
        {
            errors = null;
            itemValues = null;
            DateTime startTime, endTime;
            int res;
            if ((res = hda_readArgCheck(opcStartTime, opcEndTime, numValues, out startTime, out endTime)) != HRESULTS.S_OK)
            {
                return res;
            }
            //
            DasAsyncResult ar = this.HDA_BeginReadRaw(handles, startTime, endTime, numValues, includeBounds);
            ar.AsyncWaitHandle.WaitOne();
            return this.HDA_EndReadRaw(ar, out itemValues, out errors);
        }
        /// <summary>
        /// UTC times are converted to local time while MinValue passes through as the empty marker;
        /// times of other kinds are used unchanged. Each handle becomes a raw-read request, or one
        /// already completed with E_FAIL for a stopped or disconnecting bus or with the 0xC0040001
        /// code for an unknown handle. Pending reads are queued on their counters' hdaRequestList
        /// while the batch lock is held; the client instance and transaction ids travel on the
        /// batch.
        /// </summary>
        public DasAsyncResult HDA_BeginReadRaw(int[] handles, DateTime startTime, DateTime endTime, int numValues, bool includeBounds, int cltInstanceID = -1, int cltTransactionID = -1, IOBatchProgressDelegate progressHandler = null)
        {
            if (startTime != DateTime.MinValue && startTime.Kind == DateTimeKind.Utc)
            {
                startTime = startTime.ToLocalTime();
            }
            if (endTime != DateTime.MinValue && endTime.Kind == DateTimeKind.Utc)
            {
                endTime = endTime.ToLocalTime();
            }
            List<IORequest> reqs = new List<IORequest>();
            for (int i = 0; i < handles.Length; i++)
            {
                IORequest req;
                HDAHandleInfo hdaItem = this.LookupHDAHandle(handles[i]);// handle = srvHandle
                if (hdaItem != null)
                {
                    if (hdaItem.item.OwnerCounter.OwnerBus.BusState == BusState.Stop ||
                        hdaItem.item.OwnerCounter.OwnerBus.BusState == BusState.Disconnecting)
                    {
                        req = new IOCompletedRequest(HRESULTS.E_FAIL);
                    }
                    else
                    {
                        req = new HDAReadRawRequest(hdaItem, startTime, endTime, includeBounds, numValues);
                    }
                }
                else
                {
                    req = new IOCompletedRequest(unchecked((int)0xC0040001));
                }
                reqs.Add(req);
            }
            //
            IORequestBatch batch = new IORequestBatch(reqs.ToArray(), cltInstanceID, cltTransactionID, progressHandler);
            this.registerAsyncBatch(batch);
            lock (batch.lockObject)
            {
                foreach (var it in batch)
                {
                    if (it is HDAReadRawRequest)
                    {
                        HDAReadRawRequest req = it as HDAReadRawRequest;
                        req.Item.OwnerCounter.hdaRequestList.Enqueue(req);
                    }
                }
            }
            //
            DasAsyncResult ar = new DasAsyncResult(batch, batch.WaitHandle, false);
            DataServer.Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "HDA", string.Format("ReadRaw queued for {0} tags", handles.Length), string.Format("batch id={0}", batch.ID));
            return ar;
        }

        /// <summary>
        /// Starts a raw read and returns before the data arrives; cancelID is the batch ID for
        /// HDA_CancelAsyncRead. errors carries only the codes of requests that completed at once,
        /// pending ones report 0, and any immediate failure makes the result S_FALSE. When nothing
        /// is left pending, the completion callback is sent here directly and errors is then
        /// replaced by HDA_OnReadBatchComplete's array.
        /// </summary>
        public int HDA_ReadRawAsync(int clientInstanceID, int transactionID, OPCHDATIME opcStartTime, OPCHDATIME opcEndTime, int numValues, bool includeBounds, int[] handles, out uint cancelID, out int[] errors)
        {
            errors = null;
            cancelID = 0;
            //расшифруем время
            DateTime startTime, endTime;
            int res;
            if ((res = hda_readArgCheck(opcStartTime, opcEndTime, numValues, out startTime, out endTime)) != HRESULTS.S_OK)
            {
                return res;
            }
            //подтянем данные
            DasAsyncResult ar = this.HDA_BeginReadRaw(handles, startTime, endTime, numValues, includeBounds, clientInstanceID, transactionID);
            IORequestBatch batch = ar.AsyncState as IORequestBatch;
            cancelID = (uint)batch.ID;
            errors = new int[batch.Count];
            //сформируем результат
            int result = HRESULTS.S_OK;
            bool reqCompleted = true;
            for (int i = 0; i < batch.Count; i++)
            {
                errors[i] = batch[i] is IOCompletedRequest ? batch[i].Result : 0;
                if (!HRESULTS.Succeeded(errors[i]))
                {
                    result = HRESULTS.S_FALSE;
                }
                if (!batch[i].Completed) { reqCompleted = false; }
            }
            if (reqCompleted)
            {
                HDA_OnReadBatchComplete(batch, out errors, true);
            }
            return result;
        }

        /// <summary>
        /// Does not wait, so call it after the batch wait handle is signalled; returns the batch's
        /// overall result.
        /// </summary>
        public int HDA_EndReadRaw(DasAsyncResult asyncResult, out HistoricalSeries[] itemsSeries, out int[] errors)
        {
            IORequestBatch batch = asyncResult.AsyncState as IORequestBatch;
            itemsSeries = this.HDA_OnReadBatchComplete(batch, out errors);
            DataServer.Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "HDA", string.Format("ReadRaw completed with result={0}", batch.Result), string.Format("batch id={0}", batch.ID));
            return batch.Result;
        }

        /// <summary>
        /// Builds per-handle results: a cancelled batch gives E_ABORT and a null series everywhere;
        /// otherwise each request's result is copied, raw-read requests produce a series with their
        /// client handle and data, and other entries keep a null series. With doCallback the
        /// results go to the HDA toolkit with the batch's client instance and transaction ids.
        /// </summary>
        public HistoricalSeries[] HDA_OnReadBatchComplete(IORequestBatch batch, out int[] errors, bool doCallback = false)
        {
            errors = new int[batch.Count];
            HistoricalSeries[] itemsData = new HistoricalSeries[batch.Count];
            for (int i = 0; i < batch.Count; i++)
            {
                if (batch.Cancelled)
                {
                    errors[i] = HRESULTS.E_ABORT;
                    itemsData[i] = null;
                }
                else
                {
                    errors[i] = batch[i].Result;
                    if (batch[i] is HDAReadRawRequest)
                    {
                        HDAReadRawRequest req = batch[i] as HDAReadRawRequest;
                        itemsData[i] = new HistoricalSeries() { ClientHandle = req.ClientHandle, Data = req.Data };
                        if (HRESULTS.Succeeded(req.Result))
                        {
                            DataServer.Instance.Log(CommsLogLevel.INFORMATION, Facilities.Counter, req.Item.NamePath, string.Format("прочитано {0} {1}", itemsData[i].Data.Count, itemsData[i].Data.Count.RecordsWord()), null);
                        }
                        else
                        {
                            DataServer.Instance.Log(CommsLogLevel.WARNING, Facilities.Counter, req.Item.NamePath, "ошибка чтения", null);
                        }
                    }
                }
            }
            if (doCallback)
            {
                hda_ReadCompleteCallback(batch.cltInstanceID, batch.transactionID, batch.Result, itemsData, errors);
            }
            return itemsData;
        }
        /// <summary>
        /// Subscribes handles to ongoing raw data from a start time, which must resolve and must
        /// not be the empty-string MinValue; an update interval of zero becomes one minute. Only
        /// valid handles become requests, so batch positions need not match handle positions, while
        /// errors is indexed by handle. Requests go to each counter's hdaAdviseList under the batch
        /// lock, cancelID is the batch ID, and any handle error makes the result S_FALSE.
        /// </summary>
        public int HDA_AdviseRaw(int cltInstanceID, int cltTransactionID, OPCHDATIME opcStartTime, TimeSpan cltUpdateInterval, int[] handles, out uint cancelID, out int[] errors)
        {
            errors = null;
            cancelID = 0;
            DateTime startTime;
            if (!this.hda_ResolveTime(opcStartTime, out startTime))
            {
                return HRESULTS.E_INVALIDARG;
            }
            if (startTime == DateTime.MinValue)
            {
                return HRESULTS.E_INVALIDARG;
            }
            errors = new int[handles.Length];
            //
            List<HDAAdviseRawRequest> reqs = new List<HDAAdviseRawRequest>(handles.Length);
            // Resolved times carry UTC kind, so this yields the local time that the request paths
            // use.
            startTime = startTime.ToLocalTime();
            for (int i = 0; i < handles.Length; i++)
            {
                HDAHandleInfo hdaItem = this.LookupHDAHandle(handles[i]);
                if (hdaItem != null)
                {
                    if (hdaItem.item.OwnerCounter.OwnerBus.BusState == BusState.Stop ||
                            hdaItem.item.OwnerCounter.OwnerBus.BusState == BusState.Disconnecting)
                    {
                        errors[i] = HRESULTS.E_FAIL;
                    }
                    else
                    {
                        if (cltUpdateInterval.TotalSeconds == 0)
                        {
                            cltUpdateInterval = new TimeSpan(0, 1, 0);
                        }
                        reqs.Add(new HDAAdviseRawRequest(hdaItem, startTime, cltUpdateInterval));
                    }
                }
                else
                {
                    errors[i] = unchecked((int)0xC0040001);
                }
            }
            IORequestBatch batch = new AdviseBatch(reqs.ToArray(), cltInstanceID, cltTransactionID, cltUpdateInterval);
            registerAsyncBatch(batch);
            cancelID = (uint)batch.ID;

            //
            lock (batch.lockObject)
            {
                foreach (var it in batch)
                {
                    if (it is HDAAdviseRawRequest)
                    {
                        HDAAdviseRawRequest req = it as HDAAdviseRawRequest;
                        req.Item.OwnerCounter.hdaAdviseList.Enqueue(req);
                        Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Counter, req.Item.NamePath, string.Format("advise queued, ClientID={0}, CancelID={1}", cltInstanceID, cancelID),
                            string.Format("TransactionID={0}, startTime={1}, updateInterval={2}", cltTransactionID, req.StartTime, req.UpdateInterval));
                    }
                }
            }
            int result = HRESULTS.S_OK;
            foreach (int it in errors) if (it != 0) { result = HRESULTS.S_FALSE; break; }
            Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "HDA", string.Format("advise queued for {0} tags", handles.Length), string.Format("batch id={0}", batch.ID));
            return result;
        }

        //HDA ASYNCHRONOUS TRANSACTIONS INTERFACES
        public int CancelAsyncBatch(int batchId)
        {
            // Cancels a batch only while it is listed in asyncBatchList; finished or never-tracked
            // batches return E_FAIL, and the entry is not removed here.
            lock (_asyncBatchListLock)
            {
                IORequestBatch batch;
                if (asyncBatchList.TryGetValue(batchId, out batch))
                {
                    batch.Cancel();
                    Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "HDA", "cancelled async transaction", string.Format("batchId={0}", batchId));
                    return HRESULTS.S_OK;
                }
                else
                {
                    Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "HDA", string.Format("async transaction with batchId={0} not found, can't cancel", batchId), null);
                    return HRESULTS.E_FAIL;
                }
            }
        }
        /// <summary>
        /// Cancels by batch ID alone; ClientID is not checked.
        /// </summary>
        public int HDA_CancelAsyncRead(int ClientID, uint CancelID)
        {
            return CancelAsyncBatch((int)CancelID);
        }
        /// <summary>
        /// Synchronous attribute read that discards the client handle.
        /// </summary>
        public int HDA_ReadAttribute(OPCHDATIME opcStartTime, OPCHDATIME opcEndTime, int serverHandle, int[] attributeIDs, out OpcHdaAttribute[] Attributes, out int[] errors)
        {
            int clientHandle;
            return this.HDA_internalReadAttribute(opcStartTime, opcEndTime, serverHandle, attributeIDs, out clientHandle, out Attributes, out errors);
        }
        /// <summary>
        /// Only the start time is used, as the single instant stamped on each value; the end time
        /// is not read, and a start given as an empty string is rejected. Unknown handles give the
        /// 0xC0040001 code and stopped or disconnecting buses E_FAIL. Each attribute yields one
        /// value from the item, while an undefined attribute ID yields a null entry,
        /// OPC_E_INVALIDATTRID and an overall S_FALSE.
        /// </summary>
        private int HDA_internalReadAttribute(OPCHDATIME opcStartTime, OPCHDATIME opcEndTime, int serverHandle, int[] attributeIDs, out int clientHandle, out OpcHdaAttribute[] attributes, out int[] errors)
        {
            errors = null;
            attributes = null;
            clientHandle = 0;
            DateTime timeInstance;
            if (!this.hda_ResolveTime(opcStartTime, out timeInstance))
            {
                return HRESULTS.E_INVALIDARG;
            }
            if (timeInstance == DateTime.MinValue)
            {
                return HRESULTS.E_INVALIDARG;
            }
            HDAHandleInfo hdaItem = this.LookupHDAHandle(serverHandle);// handle = srvHandle
            if (hdaItem == null)
            {
                return unchecked((int)0xC0040001);
            }
            if (hdaItem.item.OwnerCounter.OwnerBus.BusState == BusState.Stop ||
                hdaItem.item.OwnerCounter.OwnerBus.BusState == BusState.Disconnecting)
            {
                return HRESULTS.E_FAIL;
            }
            int result = HRESULTS.S_OK;
            //
            clientHandle = hdaItem.clientHandle;
            errors = new int[attributeIDs.Length];
            attributes = new OpcHdaAttribute[attributeIDs.Length];
            for (int i = 0; i < attributeIDs.Length; i++)
            {
                attributes[i] =
                    new OpcHdaAttribute()
                    {
                        AttributeID = (OPCHDA_AttributeID)attributeIDs[i],
                        ClientHandle = hdaItem.clientHandle,
                        TimeStamps = new DateTime[] { timeInstance },
                        Values = new Object[] { null }
                    };
                if (Enum.IsDefined(typeof(OPCHDA_AttributeID), (uint)attributeIDs[i]))//не уверен, что это нужно...
                {
                    attributes[i].Values[0] = hdaItem.item.GetHDAAttributeValue((OPCHDA_AttributeID)attributeIDs[i]);
                }
                else
                {
                    attributes[i] = null; // неизвестный идентификатор не сериализуется в OPCHDA_AttributeID
                    errors[i] = HRESULTS.OPC_E_INVALIDATTRID;
                    result = HRESULTS.S_FALSE;
                }
            }
            return result;
        }
        /// <summary>
        /// Runs the read synchronously and, on success, sends the completion callback before
        /// returning; cancelID is 0 because nothing is left to cancel. On failure no callback is
        /// sent and only the code is returned.
        /// </summary>
        public int HDA_ReadAttributeAsync(int serverInstanceID, int transactionID, OPCHDATIME opcStartTime, OPCHDATIME opcEndTime, int serverHandle, int[] attributeIDs,
            out uint cancelID, out int[] errors)
        {
            OpcHdaAttribute[] attributes = new OpcHdaAttribute[attributeIDs.Length];
            int clientHandle;
            int st = this.HDA_internalReadAttribute(opcStartTime, opcEndTime, serverHandle, attributeIDs, out clientHandle, out attributes, out errors);
            cancelID = 0;
            if (HRESULTS.Succeeded(st))
            {
                hda_ReadAttributeCompleteCallback(serverInstanceID, transactionID, st, clientHandle, attributes, errors);
            }
            return st;
        }
        /// <summary>
        /// Counts a new HDA client and returns its instance id; the generator starts at 0 and is
        /// incremented first, so the first client gets 1 and ids are not reused while the server
        /// lives.
        /// </summary>
        public int HDA_ClientConnect()
        {
            int result;
            lock (cltConnLock)
            {
                result = HdaClientCount;
                HdaClientCount = result + 1;
                hda_InstanceIDGenerator++;
                Instance.Log(CommsLogLevel.INFORMATION, Facilities.Core, null, "подключение HDA клиента", "ID=" + hda_InstanceIDGenerator.ToString());
                result = hda_InstanceIDGenerator;
            }
            return result;
        }

        /// <summary>
        /// On HDA channel loss the count drops to 0 and every tracked batch is cancelled, whatever
        /// client it belongs to, DA and UI batches included.
        /// </summary>
        private void HDA_ToolkitDisconnected(object Sender, EventArgs e)
        {
            lock (cltConnLock)
            {
                HdaClientCount = 0;
                Instance.Log(CommsLogLevel.INFORMATION, Facilities.Core, null, "HDA интерфейс отключился", null);
                cancelHdaTransactions(HDA_CLIENT_ANY);
                hdaCallbacks = null;
                ClientConnectionsChanged();
            }
        }

        /// <summary>
        /// Matching batches are collected first and cancelled afterwards because removing from a
        /// Dictionary while enumerating it throws. HDA_CLIENT_ANY matches every batch; any other id
        /// matches batches with that client instance id.
        /// </summary>
        private void cancelHdaTransactions(int clientInstanceId)
        {

            lock (_asyncBatchListLock)
            {
                List<KeyValuePair<int, IORequestBatch>> transactions = new List<KeyValuePair<int, IORequestBatch>>();
                foreach (var kv in asyncBatchList)
                {
                    if (kv.Value.cltInstanceID == clientInstanceId || clientInstanceId == HDA_CLIENT_ANY)
                    {
                        transactions.Add(kv);
                    }
                }
                foreach (var kv in transactions)
                {
                    kv.Value.Cancel();
                    asyncBatchList.Remove(kv.Key);
                }
            }
        }

        /// <summary>
        /// Decrements the count and cancels only this client's tracked batches.
        /// </summary>
        public void HDA_ClientDisconnect(int HDAClientInstanceID)
        {

            lock (cltConnLock)
            {
                HdaClientCount = HdaClientCount - 1;
                Instance.Log(CommsLogLevel.INFORMATION, Facilities.Core, null, "отключение HDA клиента", "ID=" + HDAClientInstanceID.ToString());
                this.cancelHdaTransactions(HDAClientInstanceID);
            }
        }
        private int _hdaClientCount = 0;
        /// <summary>
        /// Same UI notification as DaClientCount.
        /// </summary>
        public int HdaClientCount
        {
            get
            {
                return _hdaClientCount;
            }
            private set
            {
                _hdaClientCount = value;
                OnStateChange();
            }
        }

        /// <summary>
        /// Reports up and "Running" regardless of the server state; times are in UTC, with the
        /// start time taken from construction. Version parts come from the executing assembly and
        /// vendor text from its company attribute, with a fixed fallback. A reflection failure
        /// returns E_FAIL with the defaults set at the top.
        /// </summary>
        public int HDA_GetStatus(out OPCHDA_ServerStatus Status, out DateTime CurrentTime, out DateTime StartTime, out ushort MajorVersion,
            out ushort MinorVersion, out ushort BuildNumber, out uint MaxReturnValues, out string StatusString, out string VendorInfo)
        {
            MajorVersion = 0; MinorVersion = 0; BuildNumber = 0; VendorInfo = ""; MaxReturnValues = 0;
            Status = OPCHDA_ServerStatus.OPCHDA_UP;
            StatusString = "Running";
            CurrentTime = DateTime.UtcNow;
            StartTime = this.ServerCreateTime.ToUniversalTime();
            try
            {
                Version ver = Assembly.GetExecutingAssembly().GetName().Version;
                MajorVersion = (ushort)ver.Major;
                MinorVersion = (ushort)ver.Minor;
                BuildNumber = (ushort)ver.Build;
                object[] atrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
                if (atrs.Length > 0)
                {
                    VendorInfo = (atrs[0] as AssemblyCompanyAttribute).Company;
                }
                else
                {
                    VendorInfo = "ПОСТАВЩИК";
                }
            }
            catch (Exception)
            {
                return HRESULTS.E_FAIL;
            }
            return HRESULTS.S_OK;
        }

        /// <summary>
        /// Delivery failures are logged at DIAGNOSE only and nothing is retried.
        /// </summary>
        protected void hda_ReadCompleteCallback(int srvInstanceID, int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
        {
            try
            {
                if (hdaCallbacks != null)
                {
                    hdaCallbacks.cbReadComplete(srvInstanceID, transactionID, status, itemValues, errors);
                }
            }
            catch (Exception ex)
            {
                Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "HDA", "cbReadComplete exception", ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as hda_ReadCompleteCallback, for attribute reads.
        /// </summary>
        protected void hda_ReadAttributeCompleteCallback(int serverInstanceID, int transactionID, int status, int clientHandle, OpcHdaAttribute[] Attributes, int[] errors)
        {
            try
            {
                if (hdaCallbacks != null)
                {
                    hdaCallbacks.cbReadAttributeComplete(serverInstanceID, transactionID, status, clientHandle, Attributes, errors);
                }
            }
            catch (Exception ex)
            {
                Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "HDA", "cbReadAttributeComplete exception", ex.Message);
            }
        }

        /// <summary>
        /// Pushes advised data to the HDA toolkit; failures are logged at DIAGNOSE and not passed
        /// on.
        /// </summary>
        public void hda_DataChangeCallback(int ServerInstanceID, int transactionID, int status, HistoricalSeries[] itemValues, int[] errors)
        {
            try
            {
                if (hdaCallbacks != null)
                {
                    hdaCallbacks.cbDataChange(ServerInstanceID, transactionID, status, itemValues, errors);
                }
            }
            catch (Exception ex)
            {
                Instance.Log(CommsLogLevel.DIAGNOSE, Facilities.Core, "HDA", "cbDataChange exception", ex.Message);
            }
        }
        /// <summary>
        /// Wildcard for cancelHdaTransactions; batches created for DA and UI use carry -1 as their
        /// client instance id as well.
        /// </summary>
        private const int HDA_CLIENT_ANY = -1;

        /// <summary>
        /// Unlike DA_Ping there is no try block, so a failing HDA channel throws to the caller.
        /// </summary>
        public int HDA_Ping()
        {
            if (hdaCallbacks != null) return hdaCallbacks.cbPong();
            else return HRESULTS.S_OK;
        }

        /// <summary>
        /// Largest file time a DateTime can hold; hda_ResolveTime clamps larger inputs to it.
        /// </summary>
        private long MAX_FT_TICKS = DateTime.MaxValue.ToFileTimeUtc();

        /// <summary>
        /// Set by HDA_RegisterClient and nulled when that channel closes.
        /// </summary>
        private IHdaToolkitCallbacks hdaCallbacks = null;

        /// <summary>
        /// Last HDA client instance id handed out by HDA_ClientConnect.
        /// </summary>
        private int hda_InstanceIDGenerator = 0;
        #endregion
    }
}
