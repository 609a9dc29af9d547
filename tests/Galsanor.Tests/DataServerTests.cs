/*
 * Runs DataServer the way the program builds it, against the sample configuration, and checks it
 * through the OPC toolkit interface. Browsing is tested by branch, leaf, item and flat listings of
 * the DA and HDA spaces, by moving the browse position and by resolving full item IDs. Other tests
 * check the logger the server is given, how the bus "state" tag gates RequestConnection, and
 * SyncRecordCache. Each server is made by withServer and disposed when its test ends, even if the
 * test fails.
 */
using System;
using System.IO;
using System.Linq;
using Galsanor.Comms;
using Galsanor.Comms.Connections;
using Galsanor.Comms.Protocols.M4;
using Galsanor.Config;
using Galsanor.Core;
using Galsanor.Core.Runtime;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Galsanor.Tests
{
    /// <summary>
    /// The server as the program makes it: a .ocf file, an NLog logger, the least level logged and a shutdown
    /// handler. It reads the reference tree, so it runs in the config tests' collection.
    /// </summary>
    [Collection(ConfigTests.ReferenceCollection)]
    public class DataServerTests
    {
        /// <summary>
        /// Builds the server with the given logger, or one named "DataServer" by default, at DEBUG
        /// level and with a shutdown handler that does nothing. It then runs the test and disposes
        /// the server in finally.
        /// </summary>
        private static void withServer(string ocf, Action<DataServer> test, NLog.Logger logger = null)
        {
            var srv = new DataServer(ocf, logger ?? LogManager.GetLogger("DataServer"), CommsLogLevel.DEBUG, () => { });
            try { test(srv); }
            finally { ((IDisposable)srv).Dispose(); }
        }

        /// <summary>
        /// Asserts the HRESULT before returning the IDs. An expected value of 0 means success, so
        /// callers pass expected only for the S_FALSE, E_FAIL or E_INVALIDARG cases.
        /// </summary>
        private static string[] browse(IOpcServer srv, OPCBROWSESPACE space, OPCBROWSETYPE type, string branch,
            string typeFilter = null, int accessFilter = 0, int expected = 0)
        {
            string[] ids;
            Assert.Equal(expected, srv.BrowseItemIDs(space, type, typeFilter, accessFilter, branch, out ids));
            return ids;
        }

        #region browsing
        [Fact]
        public void ToolkitListsBranchesLeavesAndFlatIdsOfEachSpace()
        {
            withServer(ConfigTests.samplePath, srv => {
                const OPCBROWSESPACE DA = OPCBROWSESPACE.OPC_SPACE_DA, HDA = OPCBROWSESPACE.OPC_SPACE_HDA;
                Assert.Equal(new[] { "RS", "SP" }, browse(srv, DA, OPCBROWSETYPE.OPC_BRANCH, ""));
                // a structure is a branch of the DA space only; archives are the leaves of the HDA space
                Assert.Equal(new[] { "031(ДТ)" }, browse(srv, DA, OPCBROWSETYPE.OPC_BRANCH, "SP.X601.ОБЩ"));
                // Asking for HDA branches where only DA has one yields no IDs and S_FALSE, not an
                // error.
                Assert.Empty(browse(srv, HDA, OPCBROWSETYPE.OPC_BRANCH, "SP.X601.ОБЩ", expected: HRESULTS.S_FALSE));
                Assert.Equal(new[] { "ЧР", "СР" }, browse(srv, DA, OPCBROWSETYPE.OPC_LEAF, "SP.X601.ОБЩ"));
                Assert.Equal(new[] { "НС#1", "НС#2" }, browse(srv, HDA, OPCBROWSETYPE.OPC_LEAF, "SP.X601.ОБЩ"));
                Assert.Equal(new[] { "SP.X601.ТВ1.t(ч)", "SP.X601.ТВ1.ЧА" }, browse(srv, HDA, OPCBROWSETYPE.OPC_ITEMS, "SP.X601.ТВ1"));
                // An items listing of the DA space is refused with E_FAIL; only the return code is
                // checked here.
                browse(srv, DA, OPCBROWSETYPE.OPC_ITEMS, "SP.X601.ТВ1", expected: HRESULTS.E_FAIL);

                // flat: full IDs below the branch, DA tags by data type and access rights, HDA archives unfiltered
                Assert.Equal(new[] { "SP.X601.ОБЩ.031(ДТ).Тмин", "SP.X601.ОБЩ.031(ДТ).Тмакс", "SP.X601.ТВ1.t" },
                    browse(srv, DA, OPCBROWSETYPE.OPC_FLAT, "SP", "Single"));
                // Adding the WRITEABLE access filter to the same "Single" query drops
                // SP.X601.ТВ1.t and keeps only the two Т tags.
                Assert.Equal(new[] { "SP.X601.ОБЩ.031(ДТ).Тмин", "SP.X601.ОБЩ.031(ДТ).Тмакс" },
                    browse(srv, DA, OPCBROWSETYPE.OPC_FLAT, "SP", "Single", (int)OPCAccess.WRITEABLE));
                // Only the count is pinned for the "void" type filter, not the IDs.
                Assert.Equal(6, browse(srv, DA, OPCBROWSETYPE.OPC_FLAT, "SP", "void").Length);
                // The same "Single" and WRITEABLE filters that narrow the DA list still return
                // these HDA archives, so the HDA flat listing ignores both filters.
                Assert.Equal(new[] { "RS.SPT944.ОБЩ.НС", "RS.SPT944.ТВ1.t(ч)", "RS.SPT944.ТВ1.W(ч)", "RS.SPT944.ТВ1.ЧА", "RS.SPT944.ТВ1.СА" },
                    browse(srv, HDA, OPCBROWSETYPE.OPC_FLAT, "RS.SPT944", "Single", (int)OPCAccess.WRITEABLE));

                // A branch that the tree does not hold is an invalid argument.
                browse(srv, DA, OPCBROWSETYPE.OPC_LEAF, "SP.X602", expected: HRESULTS.E_INVALIDARG);
            });
        }

        [Fact]
        public void ToolkitMovesUpDownAndToABranchAndGetsFullItemIds()
        {
            withServer(ConfigTests.samplePath, srv => {
                string branch = "";
                // Each OPC_BROWSE_DOWN appends one name to branch, so three steps from the root
                // give "SP.X601.ОБЩ".
                Assert.Equal(0, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, ref branch, "SP"));
                Assert.Equal(0, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, ref branch, "X601"));
                Assert.Equal(0, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, ref branch, "ОБЩ"));
                Assert.Equal("SP.X601.ОБЩ", branch);
                // a tag is no branch, nor is what the tree does not hold
                Assert.Equal(HRESULTS.E_INVALIDARG, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, ref branch, "ЧР"));
                Assert.Equal(HRESULTS.E_INVALIDARG, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, ref branch, " "));
                // A refused move leaves branch as it was.
                Assert.Equal("SP.X601.ОБЩ", branch);

                // OPC_BROWSE_UP drops the last segment. Three steps from "SP.X601.ОБЩ" reach the
                // root "", and one more is refused with E_FAIL.
                Assert.Equal(0, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_UP, ref branch, null));
                Assert.Equal("SP.X601", branch);
                Assert.Equal(0, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_UP, ref branch, null));
                Assert.Equal(0, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_UP, ref branch, null));
                Assert.Equal("", branch);
                Assert.Equal(HRESULTS.E_FAIL, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_UP, ref branch, null));

                // OPC_BROWSE_TO takes a whole path at once. It accepts "" as the root but refuses
                // the path of a tag.
                Assert.Equal(0, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_TO, ref branch, "RS.SPT944.ТВ1"));
                Assert.Equal("RS.SPT944.ТВ1", branch);
                Assert.Equal(HRESULTS.E_INVALIDARG, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_TO, ref branch, "RS.SPT944.ТВ1.t"));
                Assert.Equal(0, srv.BrowseChangePosition(OPCBROWSEDIRECTION.OPC_BROWSE_TO, ref branch, ""));
                Assert.Equal("", branch);

                string id;
                // A bare leaf name is joined to the branch with a dot.
                Assert.Equal(0, srv.BrowseGetFullItemID("t(ч)", "SP.X601.ТВ1", out id));
                Assert.Equal("SP.X601.ТВ1.t(ч)", id);
                // An ID that is already full comes back unchanged.
                Assert.Equal(0, srv.BrowseGetFullItemID("SP.X601.ТВ1.ЧА", "SP.X601.ТВ1", out id));
                Assert.Equal("SP.X601.ТВ1.ЧА", id);
                // A name the branch does not hold fails with this code and leaves id null.
                Assert.Equal(unchecked((int)0xC0040007), srv.BrowseGetFullItemID("t(с)", "SP.X601.ТВ1", out id));
                Assert.Null(id);
            });
        }
        #endregion

        [Fact]
        public void ConfigurationMessagesGoToTheNLogLoggerAsWarnings()
        {
            // The copy adds to the first root node a meter key, SPT999, that the reference
            // configuration does not hold. It is saved to a temporary file so the sample itself
            // stays unchanged.
            var doc = System.Xml.Linq.XDocument.Load(ConfigTests.samplePath);
            doc.Root.Elements("node").First().Add(new System.Xml.Linq.XElement("node",
                new System.Xml.Linq.XAttribute("key", "SPT999"), new System.Xml.Linq.XAttribute("Name", "старый")));
            var path = Path.GetTempFileName();
            doc.Save(path);
            // Each log event is flattened into level, logger, the objName event property and
            // message, separated by "|", so the assertions can compare whole strings.
            var memory = new MemoryTarget { Layout = "${level}|${logger}|${event-properties:objName}|${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(memory);
            // A separate LogFactory keeps these rules out of the global LogManager configuration
            // that the other tests use.
            var factory = new LogFactory { Configuration = config };
            try {
                withServer(path, srv => {
                    // The server was given a logger named "DataServer", yet these entries appear
                    // under "Core"; the creation message has an empty objName.
                    Assert.Contains("Debug|Core||создание экземпляра сервера", memory.Logs);
                    // The skipped node is reported as a warning whose objName is the bus name
                    // joined to the node's Name.
                    Assert.Contains("Warn|Core|RS.старый|элемент не найден в справочной конфигурации и пропущен", memory.Logs);
                }, factory.GetLogger("DataServer"));
            }
            finally {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The bus asks DataServer.RequestConnection to reopen its line when the protocol needs it closed; the bus
        /// "state" tag starts and stops the bus. The sample's buses are offline here: started, they open nothing.
        /// </summary>
        [Fact]
        public void ARunningBusGetsItsLineAndAStoppedOneNot()
        {
            var cfg = new CConfig(ConfigTests.samplePath, null);
            // Every bus is switched to Offline before saving, so starting the server opens no real
            // line.
            foreach (CBus bus in cfg.Leafs)
                bus.ConnectionType = ConnectionType.Offline;
            var path = Path.GetTempFileName();
            cfg.Save(path);
            try {
                withServer(path, srv => {
                    srv.Start("тест");
                    int[] handles, errors;
                    // The first ID is a tag on bus RS and the second is that bus's "state" tag;
                    // their handles are used below.
                    Assert.Equal(2, srv.DA_ValidateItems(new[] { "RS.SPT943.ТВ1.t", "RS.state" }, false, out handles, out errors));
                    // The bus is reached from the tag's handle through the counter that owns it.
                    Bus rs = srv.LookupDAHandle(handles[0]).OwnerCounter.OwnerBus;
                    // After Start, the bus waits in StartRequired, and in that state
                    // RequestConnection grants the line.
                    Assert.Equal(BusState.StartRequired, rs.BusState);
                    Assert.True(srv.RequestConnection(rs, false));

                    // Writing "stop" to the state tag puts the bus in Stop, and RequestConnection
                    // then refuses.
                    Assert.Equal(HRESULTS.S_OK, srv.DA_WriteItems(new[] { handles[1] }, new object[] { "stop" }, out errors));
                    Assert.Equal(BusState.Stop, rs.BusState);
                    Assert.False(srv.RequestConnection(rs, false));

                    // Writing "start" returns the bus to StartRequired, and the line is granted
                    // again.
                    Assert.Equal(HRESULTS.S_OK, srv.DA_WriteItems(new[] { handles[1] }, new object[] { "start" }, out errors));
                    Assert.Equal(BusState.StartRequired, rs.BusState);
                    Assert.True(srv.RequestConnection(rs, false));
                    srv.Stop("тест");
                });
            }
            finally {
                File.Delete(path);
            }
        }

        /// <summary> a 4M interval cached as empty (the device's current one) takes its record when it comes </summary>
        [Fact]
        public void ArchiveCacheTakesTheRecordOfAnIntervalCachedAsEmpty()
        {
            // An hourly cache, so an interval is identified by its hour mark.
            var cache = new SyncRecordCache(OpcArchiveType.hour);
            var h10 = new DateTime(2026, 12, 1, 10, 0, 0);
            // The 10:00 interval is first cached with no records.
            cache.Add(h10, new M4ArchiveRecord[0], DateTime.MinValue, h10.AddMinutes(90));
            var rec = new M4ArchiveRecord { dt = h10.AddHours(1), intervalMark = h10.AddHours(1) };
            // A record whose interval mark is 11:00 arrives in a later Add; the two calls also
            // differ in their fourth argument, 11:30 against 12:10.
            cache.Add(rec.intervalMark, new[] { rec }, DateTime.MinValue, h10.AddMinutes(130));
            DateTime start = h10, end = DateTime.MinValue;
            M4ArchiveRecord[] records;
            // Reading from 10:00 with end left at DateTime.MinValue must return the one record;
            // the earlier empty entry must not hide it.
            cache.Read(ref start, ref end, 0, out records);
            Assert.Equal(new[] { rec }, records);
        }
    }
}
