/*
 * Starts the whole data server against simulated meter buses and drives it as a client over WCF
 * duplex channels. The tests cover DA reads, writes and periodic updates; HDA raw reads, async
 * reads, advise and attributes; the bus state tag; and the configurator's state and shutdown.
 * Program builds one running instance per test and tears it down in Dispose. Toolkit receives
 * every callback, stores item values and queues each call, so a test can wait for a named one with
 * Next. HDA client handles are the items' positions 1..n.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Galsanor.Comms;
using Galsanor.Config;
using Galsanor.Core;
using Galsanor.DAS;
using Galsanor.Meters;
using MeterSim;
using NLog;
using Xunit;

namespace Galsanor.Tests
{
    /// <summary>
    /// The toolkits' jobs end to end: DataServer hosted by the program's start (Loader.HostServer) on net.tcp,
    /// the sample configuration pointed at the meter stand-in's buses, and a toolkit on the "da" and "hda"
    /// endpoints (and the configurator's "control").
    /// </summary>
    [Collection(ConfigTests.ReferenceCollection)]
    public class ServerJobTests
    {
        /// <summary>
        /// Upper bound for each wait on a callback or on shutdown.
        /// </summary>
        private static readonly TimeSpan wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Binds port 0 to get an OS-assigned port, then releases it so the caller can listen on
        /// it. Nothing holds the port in between.
        /// </summary>
        internal static ushort freePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return (ushort)port;
        }

        /// <summary> one callback the toolkit got: its name and arguments </summary>
        internal sealed class Call
        {
            public string Name;
            /// <summary>
            /// The quality for cbSetItemValue, or the status argument for the HDA callbacks.
            /// </summary>
            public int Status;
            public HistoricalSeries[] Series;
            public OpcHdaAttribute[] Attributes;
            public int[] Errors;
        }

        /// <summary>
        /// Callbacks come on WCF threads, possibly several at once and not on the test thread,
        /// hence the concurrent collections.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        internal sealed class Toolkit : IDaToolkitCallbacks, IHdaToolkitCallbacks, IUiCallbacks
        {
            /// <summary>
            /// The latest value per item handle, set by cbAddItem or cbSetItemValue.
            /// </summary>
            public readonly ConcurrentDictionary<int, object> Items = new ConcurrentDictionary<int, object>();
            public readonly BlockingCollection<Call> Calls = new BlockingCollection<Call>();

            /// <summary>
            /// Takes queued calls until one has the given name, dropping the others. Each take
            /// waits up to 30 s and fails with the name if nothing comes.
            /// </summary>
            public Call Next(string name)
            {
                Call call;
                do Assert.True(Calls.TryTake(out call, wait), name + " не пришел"); while (call.Name != name);
                return call;
            }

            public void cbSetServerState(int newState) { }
            public int cbAddItem(int AppItemHandle, string ItemId, int AccessRights, object InitValue, short quality, DateTime timestamp, int scanRate)
            {
                // Recording the item makes cbGetRefreshNeed report it.
                Items[AppItemHandle] = InitValue;
                return 0;
            }
            public int cbGetItemInfo(string itemID, out int GroupLinkCounter, out int GroupActiveLinkCounter, out int AppHandle, out int ScanRate, out int SamplingRate, out string DataType)
            {
                GroupLinkCounter = GroupActiveLinkCounter = AppHandle = ScanRate = SamplingRate = 0;
                DataType = "";
                // -1: the toolkit knows no item by that ID.
                return -1;
            }
            public int cbSetItemValue(int AppItemHandle, object newValue, short quality, DateTime timestamp)
            {
                Items[AppItemHandle] = newValue;
                // Queued with the quality in Status so a test can check it.
                Calls.Add(new Call { Name = "cbSetItemValue", Status = quality });
                return 0;
            }
            /// <summary>
            /// Every known item is requested on each refresh, whatever maxAge is.
            /// </summary>
            public void cbGetRefreshNeed(int maxAge, out int[] hnd) { hnd = Items.Keys.ToArray(); }
            public void cbShutdownDA(string reason) { }
            public int cbPong() { return 0; }
            public bool cbReadComplete(int ServerInstanceID, int transactionID, int status, HistoricalSeries[] items, int[] errors)
            {
                Calls.Add(new Call { Name = "cbReadComplete", Status = status, Series = items, Errors = errors });
                return true;
            }
            public bool cbReadAttributeComplete(int ServerInstanceID, int transactionID, int status, int clientHandle, OpcHdaAttribute[] Attributes, int[] errors)
            {
                Calls.Add(new Call { Name = "cbReadAttributeComplete", Status = status, Attributes = Attributes, Errors = errors });
                return true;
            }
            public bool cbDataChange(int ServerInstanceID, int transactionID, int status, HistoricalSeries[] ItemsValues, int[] errors)
            {
                Calls.Add(new Call { Name = "cbDataChange", Status = status, Series = ItemsValues, Errors = errors });
                return true;
            }
            public void cbShutdownHDA(string reason) { }
            public void cbServerStateChange(OpcServerState currentState, int daClientCount, int hdaClientCount) { }
            public void cbLogEvent(ServerEvent Event) { }
        }

        /// <summary>
        /// The program with the meters: buses RS (SPT943@1, SPT944@2) and SP (X601@1) of the stand-in on free
        /// ports, the sample .ocf rewritten to them, the server hosted on a free port; the toolkit connected and
        /// registered as the DA and HDA toolkits (which starts the server), with HDA client instance Instance.
        /// </summary>
        internal sealed class Program : IDisposable
        {
            public readonly DataServer Server;
            public readonly Toolkit Toolkit = new Toolkit();
            public readonly IDaServer Da;
            public readonly IHdaServer Hda;
            public readonly int Instance;
            /// <summary>
            /// Set by the server's shutdown callback given in the constructor.
            /// </summary>
            public readonly System.Threading.ManualResetEvent Shutdown = new System.Threading.ManualResetEvent(false);
            private readonly ServiceHost host;
            private readonly List<SimBus> buses = new List<SimBus>();
            private readonly List<ICommunicationObject> channels = new List<ICommunicationObject>();
            /// <summary>
            /// Temporary file holding the rewritten configuration, deleted in Dispose.
            /// </summary>
            private readonly string ocf = Path.GetTempFileName();

            public Program()
            {
                // The sample configuration is changed in memory and saved to ocf, not back to the
                // sample.
                var cfg = new CConfig(ConfigTests.samplePath, null);
                foreach (CBus bus in cfg.Leafs)
                {
                    // RS gets the two M4 meters, and any other bus gets the SP meter X601.
                    var meters = (bus.Name == "RS" ? new[] { "SPT943@1", "SPT944@2" } : new[] { "X601@1" }).Select(SimMeter.Create).ToList();
                    SimBus sim = bus.Name == "RS" ? (SimBus)new M4Bus(meters) : new SpBus(meters);
                    // Each bus is pointed at its own simulator port before saving, so the server
                    // connects to the simulators.
                    bus.IPPort = freePort();
                    sim.Listen(bus.IPPort);
                    buses.Add(sim);
                }
                cfg.Save(ocf);
                // Loader.port is static, so instances must not overlap; the xUnit collection runs
                // its tests one at a time.
                Loader.port = freePort();
                Server = new DataServer(ocf, LogManager.CreateNullLogger(), CommsLogLevel.DEBUG, () => Shutdown.Set());
                // If hosting or connecting throws, using never receives the object, so Dispose
                // runs here before the rethrow.
                try
                {
                    host = Loader.HostServer(Server);
                    Da = Open<IDaServer>("da");
                    Da.DA_RegisterClient();
                    Hda = Open<IHdaServer>("hda");
                    Hda.HDA_RegisterClient();
                    // The HDA client instance passed to the HDA calls below.
                    Instance = Hda.HDA_ClientConnect();
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public T Open<T>(string name)
            {
                // Every channel shares the one Toolkit as its callback instance, so all callbacks
                // land in the same queue.
                var factory = new DuplexChannelFactory<T>(new InstanceContext(Toolkit), Loader.netTcpBinding);
                Loader.SetMaxItemsInObjectGraph(factory.Endpoint);
                T channel = factory.CreateChannel(new EndpointAddress(Loader.GetServerUri(null, name)));
                // Listed before Open so Dispose aborts it even when Open throws.
                channels.Add((ICommunicationObject)channel);
                ((ICommunicationObject)channel).Open();
                return channel;
            }

            public int[] DaHandles(params string[] ids)
            {
                int[] handles, errors;
                Da.DA_ValidateItems(ids, false, out handles, out errors);
                // An unknown ID gets handle -1, which fails here.
                Assert.DoesNotContain(-1, handles);
                return handles;
            }

            public int[] HdaHandles(params string[] ids)
            {
                int[] handles, errors;
                // Client handles are 1..n in ID order, so a series' ClientHandle is its item's
                // 1-based position.
                Assert.Equal(HRESULTS.S_OK, Hda.HDA_GetItemHandles(Instance, ids, Enumerable.Range(1, ids.Length).ToArray(), out handles, out errors));
                return handles;
            }

            public object[] Read(int[] handles, out int[] errors)
            {
                object[] values;
                short[] qualities;
                DateTime[] timestamps;
                // Qualities and timestamps are dropped; per-item errors go back to the caller.
                Da.DA_RefreshItems(handles, out values, out qualities, out timestamps, out errors);
                return values;
            }

            public void Dispose()
            {
                ((IDisposable)Server).Dispose();
                // Mono's duplex channels hang on Close: they are aborted
                foreach (var channel in channels) channel.Abort();
                host?.Abort();
                foreach (var bus in buses) bus.Stop();
                File.Delete(ocf);
            }
        }

        private static OPCHDATIME time(string s)
        {
            // Relative time text such as NOW-3D is sent as a string for the server to parse.
            return new OPCHDATIME { bString = true, szTime = s };
        }

        /// <summary> each point of an interval archive a record of the range, its value the stand-in's of its time </summary>
        private static void assertArchive(HistoricalSeries series, int clientHandle, DateTime start, Func<VQT, double> value)
        {
            // The client handle must match the position given in HdaHandles.
            Assert.Equal(clientHandle, series.ClientHandle);
            Assert.True(series.Data.Count >= 2, series.Data.Count + " точек");
            foreach (VQT p in series.Data)
            {
                // Every point must lie between the requested start and now.
                Assert.InRange(p.Timestamp, start, DateTime.Now);
                Assert.Equal((int)OPCHDAQuality.RAW | (int)OPCQuality.GOOD, p.Quality);
                // Removing day and hour/100 must leave a whole number to 3 decimals. A point on
                // day 5 at 13:00 with value 25.13 leaves 25.13 - 5 - 0.13 = 20.
                double sample = value(p) - p.Timestamp.Day - p.Timestamp.Hour / 100.0;
                Assert.Equal(Math.Round(sample), sample, 3);
            }
        }

        private static double number(object v)
        {
            // Invariant culture, so text values such as "5.5" parse whatever the machine's locale.
            return Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void DaReadGetsEachFamilysValuesAndAWrongIdItsError()
        {
            using (var p = new Program())
            {
                int[] handles, errors;
                // Four of the five IDs are valid. The last names an unknown parameter X and gets
                // error 0xC0040007.
                Assert.Equal(4, p.Da.DA_ValidateItems(new[] { "RS.SPT943.ТВ1.t", "RS.SPT944.ТВ1.t", "SP.X601.ТВ1.t", "RS.state", "RS.SPT943.ТВ1.X" },
                    false, out handles, out errors));
                Assert.Equal(new[] { 0, 0, 0, 0, unchecked((int)0xC0040007) }, errors);
                object[] values = p.Read(handles.Take(4).ToArray(), out errors);
                // No errors for the four valid handles, across both meter families and the bus
                // state.
                Assert.Equal(new int[4], errors);
                // the stand-in's t at the time read: a whole number + hour/100 + minute/10000 (4M sends text)
                foreach (object v in values.Take(3))
                    Assert.InRange(number(v) % 1, 0, 0.236);
                Assert.StartsWith("Connected", (string)values[3]);
            }
        }

        [Fact]
        public void DaWriteChangesWhatIsReadAndARefusedWriteGivesItsError()
        {
            using (var p = new Program())
            {
                int[] handles = p.DaHandles("RS.SPT943.ОБЩ.ЕИ", "RS.SPT944.ОБЩ.ЕИ", "SP.X601.ОБЩ.031(ДТ).Тмин", "RS.SPT943.ТВ1.t");
                int[] errors;
                // ЕИ on both M4 meters and an SP parameter are writable, and reading back shows
                // the new values, the text "5.5" as 5.5.
                Assert.Equal(HRESULTS.S_OK, p.Da.DA_WriteItems(handles.Take(3).ToArray(), new object[] { "2", "2", "5.5" }, out errors));
                Assert.Equal(new[] { 2.0, 2.0, 5.5 }, p.Read(handles.Take(3).ToArray(), out errors).Select(number));
                // The measured t is not writable: the call returns S_FALSE, and the item gets
                // OPC_E_BADRIGHTS.
                Assert.Equal(HRESULTS.S_FALSE, p.Da.DA_WriteItems(handles.Skip(3).ToArray(), new object[] { "1" }, out errors));
                Assert.Equal(HRESULTS.OPC_E_BADRIGHTS, errors[0]);
            }
        }

        [Fact]
        public void PeriodicUpdateSendsTheToolkitsItemsTheirValues()
        {
            using (var p = new Program())
            {
                int[] handles, errors;
                // true adds the items to the toolkit through cbAddItem, so its Items keys match
                // the handles.
                p.Da.DA_ValidateItems(new[] { "SP.X601.ТВ1.t", "RS.state" }, true, out handles, out errors);
                Assert.Equal(handles.OrderBy(h => h), p.Toolkit.Items.Keys.OrderBy(h => h));
                // Each of the two items gets a GOOD update, and Next skips any other callbacks in
                // between.
                Assert.Equal((short)OPCQuality.GOOD, p.Toolkit.Next("cbSetItemValue").Status);
                Assert.Equal((short)OPCQuality.GOOD, p.Toolkit.Next("cbSetItemValue").Status);
                Assert.InRange(number(p.Toolkit.Items[handles[0]]) % 1, 0, 0.236);
            }
        }

        [Fact]
        public void HdaReadGetsEachFamilysArchives()
        {
            using (var p = new Program())
            {
                int[] handles = p.HdaHandles("RS.SPT943.ТВ1.t(с)", "RS.SPT943.ОБЩ.НС", "RS.SPT944.ТВ1.t(ч)", "SP.X601.ТВ1.t(ч)", "SP.X601.ОБЩ.НС#1");
                HistoricalSeries[] series;
                int[] errors;
                // Three days back of the hourly, daily and log archives of both families.
                Assert.Equal(HRESULTS.S_OK, p.Hda.HDA_ReadRaw(time("NOW-3D"), time("NOW"), 0, false, handles, out series, out errors));
                Assert.Equal(new int[5], errors);
                DateTime start = DateTime.Now.AddDays(-3);
                assertArchive(series[0], 1, start, v => number(v.Value));
                assertArchive(series[2], 3, start, v => number(v.Value));
                assertArchive(series[3], 4, start, v => number(v.Value));
                // the logs: an event every 6 hours, its text numbered by it; rows of family 6 with their time first
                Assert.InRange(series[1].Data.Count, 12, 13);
                Assert.All(series[1].Data, v => Assert.StartsWith("НС", (string)v.Value));
                // Element 1 of each X601 row equals the SPT943 event text at the same position.
                Assert.Equal(series[1].Data.Select(v => v.Value), series[4].Data.Select(v => ((System.Collections.IList)v.Value)[1]));
            }
        }

        [Fact]
        public void AsyncReadCompletesThroughTheCallbackAndCancelStopsIt()
        {
            using (var p = new Program())
            {
                int[] handles = p.HdaHandles("RS.SPT944.ТВ1.t(ч)", "SP.X601.ТВ1.t(ч)");
                uint cancelID;
                int[] errors;
                // Transaction 7; its result comes later through cbReadComplete.
                Assert.Equal(HRESULTS.S_OK, p.Hda.HDA_ReadRawAsync(p.Instance, 7, time("NOW-3H"), time("NOW"), 0, false, handles, out cancelID, out errors));
                Call done = p.Toolkit.Next("cbReadComplete");
                Assert.Equal(HRESULTS.S_OK, done.Status);
                assertArchive(done.Series[0], 1, DateTime.Now.AddHours(-3), v => number(v.Value));
                assertArchive(done.Series[1], 2, DateTime.Now.AddHours(-3), v => number(v.Value));

                // a wrong handle fails alone; a cancelled read does not complete
                Assert.Equal(HRESULTS.S_FALSE, p.Hda.HDA_ReadRawAsync(p.Instance, 8, time("NOW-300D"), time("NOW"), 0, false, new[] { handles[0], -5 }, out cancelID, out errors));
                Assert.Equal(new[] { 0, unchecked((int)0xC0040001) }, errors);
                Assert.Equal(HRESULTS.S_OK, p.Hda.HDA_CancelAsyncRead(p.Instance, cancelID));
                // No callback of any kind may come within 3 s of the cancel.
                Assert.False(p.Toolkit.Calls.TryTake(out done, 3000));
            }
        }

        [Fact]
        public void AdviseSendsTheNewPointsThenEmptyChanges()
        {
            using (var p = new Program())
            {
                int[] handles = p.HdaHandles("RS.SPT944.ТВ1.t(ч)");
                uint cancelID;
                int[] errors;
                // Starts from NOW-3H, then sends changes every 2 s.
                Assert.Equal(HRESULTS.S_OK, p.Hda.HDA_AdviseRaw(p.Instance, 9, time("NOW-3H"), TimeSpan.FromSeconds(2), handles, out cancelID, out errors));
                Call change;
                // Changes without points may come first. The first one with points carries the
                // last 3 hours.
                do change = p.Toolkit.Next("cbDataChange"); while (change.Series[0].Data.Count == 0);
                assertArchive(change.Series[0], 1, DateTime.Now.AddHours(-3), v => number(v.Value));
                // The next change holds nothing new: OPC_S_NODATA with an empty series.
                change = p.Toolkit.Next("cbDataChange");
                Assert.Equal(new[] { HRESULTS.OPC_S_NODATA }, change.Errors);
                Assert.Empty(change.Series[0].Data);
                Assert.Equal(HRESULTS.S_OK, p.Hda.HDA_CancelAsyncRead(p.Instance, cancelID));
            }
        }

        [Fact]
        public void AttributesComeSyncAndAsyncAndAnUnknownOneGivesItsError()
        {
            using (var p = new Program())
            {
                int h = p.HdaHandles("RS.SPT944.ТВ1.ЧА")[0];
                OpcHdaAttribute[] attrs;
                int[] errors;
                // Engineering units, the element names and the unknown ID 77.
                var ids = new[] { (int)OPCHDA_AttributeID.OPCHDA_ENG_UNITS, unchecked((int)OPCHDA_AttributeID.OPCHDA_GALSANOR_ELEMENTS_NAMES), 77 };
                // One bad ID makes the whole call S_FALSE, while the others still get values.
                Assert.Equal(HRESULTS.S_FALSE, p.Hda.HDA_ReadAttribute(time("NOW"), time(""), h, ids, out attrs, out errors));
                Assert.Equal(new[] { 0, 0, HRESULTS.OPC_E_INVALIDATTRID }, errors);
                // ЧА lists the names of its elements, here ТВ1_t and ТВ1_W.
                Assert.Equal(new[] { "ТВ1_t", "ТВ1_W" }, (string[])attrs[1].Values[0]);

                uint cancelID;
                // Only the two valid IDs are sent; the result comes through
                // cbReadAttributeComplete.
                Assert.Equal(HRESULTS.S_OK, p.Hda.HDA_ReadAttributeAsync(p.Instance, 3, time("NOW"), time(""), h, ids.Take(2).ToArray(), out cancelID, out errors));
                Call done = p.Toolkit.Next("cbReadAttributeComplete");
                Assert.Equal(new[] { "ТВ1_t", "ТВ1_W" }, (string[])done.Attributes[1].Values[0]);
            }
        }

        [Fact]
        public void TheStateTagStopsAndStartsItsBus()
        {
            using (var p = new Program())
            {
                int[] handles = p.DaHandles("RS.state", "RS.SPT943.ТВ1.t", "SP.X601.ТВ1.t");
                int[] errors;
                // Writing "stop" to RS.state halts that bus only.
                Assert.Equal(HRESULTS.S_OK, p.Da.DA_WriteItems(new[] { handles[0] }, new object[] { "stop" }, out errors));
                object[] values = p.Read(handles, out errors);
                Assert.StartsWith("Stop", (string)values[0]);
                // The stopped bus's tag fails with E_FAIL while the SP bus still reads.
                Assert.Equal(new[] { 0, HRESULTS.E_FAIL, 0 }, errors);

                // "start" brings the RS bus back, and all three items then read without errors.
                Assert.Equal(HRESULTS.S_OK, p.Da.DA_WriteItems(new[] { handles[0] }, new object[] { "start" }, out errors));
                values = p.Read(handles, out errors);
                Assert.Equal(new int[3], errors);
                Assert.StartsWith("Connected", (string)values[0]);
            }
        }

        [Fact]
        public void TheConfiguratorGetsTheStateAndTheEventsSinceItAskedAndShutsTheServerDown()
        {
            using (var p = new Program())
            {
                // The configurator's endpoint, which shares the toolkit callback instance.
                var control = p.Open<IServerControl>("control");
                OpcServerState state;
                int da, hda;
                // The first call returns the events logged so far, including the server start and
                // the HDA connect made in Program.
                ServerEvent[] events = control.UI_GetServerState(out state, out da, out hda);
                Assert.Equal(OpcServerState.OPC_STATUS_RUNNING, state);
                Assert.Contains(events, e => e.Message == "запуск сервера" && e.Facility == Facilities.Core);
                Assert.Contains(events, e => e.Message == "подключение HDA клиента");
                // One HDA client: the connect made by Program.
                Assert.Equal(1, hda);

                int[] errors;
                p.Read(p.DaHandles("SP.X601.ТВ1.t"), out errors);
                events = control.UI_GetServerState(out state, out da, out hda);
                // The second call returns only events since the first: the refresh just made, not
                // the start again.
                Assert.Contains(events, e => e.Message.StartsWith("refreshed 1 DA tags") && e.Entity == "SP.X601");
                Assert.DoesNotContain(events, e => e.Message == "запуск сервера");

                // The server's shutdown callback sets Program.Shutdown.
                control.Shutdown("тест");
                Assert.True(p.Shutdown.WaitOne(wait));
            }
        }
    }
}
