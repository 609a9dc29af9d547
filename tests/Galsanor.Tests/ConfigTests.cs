/*
 * Checks the configuration tree against the reference tree built by ReferenceConfig: loading the
 * sample .ocf so that its nodes relink to reference definitions, saving it back unchanged or
 * edited, reporting the nodes and values the reference cannot take, and the rules for adding
 * copies, naming them, tracking Modified and walking leafs. New nodes are made as the configurator
 * makes them, by copying the reference node at parent key path plus key. ReferenceConfig.Items is
 * static and shared, so tests that change it put it back. The reference-tree theory swaps
 * ConfigurationManager's configuration system to set showX6archivesAsDA, then clears the cached
 * tree so the next Items rebuilds it under that setting. Temporary files are made by tempFile and
 * deleted by each test at its end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Internal;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Galsanor.Comms;
using Galsanor.Comms.Connections;
using Galsanor.Config;
using Galsanor.Config.ConfigRuntimeExtensions;
using Galsanor.Meters;
using Xunit;

namespace Galsanor.Tests
{
    /// <summary>
    /// Tests that build ReferenceConfig anew join this collection, so that no other test reads it meanwhile.
    /// </summary>
    [Collection(ReferenceCollection)]
    public class ConfigTests
    {
        /// <summary>
        /// Public so that another test class can name the same collection in its Collection
        /// attribute; xUnit runs the classes of one collection one after another, not in parallel.
        /// </summary>
        public const string ReferenceCollection = "ReferenceConfig";

        /// <summary>
        /// Looked up next to the test assembly, so sample.ocf has to be in the build output folder.
        /// </summary>
        internal static readonly string samplePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.ocf");

        /// <summary> the configurator's "add element": a copy of the reference leaf under parent </summary>
        private static CNode add(CNode parent, string key)
        {
            // The reference node is found by the parent's key path plus key, so parent
            // "config.RSbus" with key "SPT943" copies "config.RSbus.SPT943". Use this only where
            // the reference allows the copy, since CreateCopy gives null where it forbids one.
            var copy = ReferenceConfig.Items[parent.KeyPath + "." + key].CreateCopy(parent);
            copy.ConstrainNameUniqueness();
            parent.Leafs.Add(copy);
            return copy;
        }

        /// <summary>
        /// Path.GetTempFileName already creates an empty file. Without text it stays empty for Save
        /// to overwrite; each caller deletes it.
        /// </summary>
        private static string tempFile(string text = null)
        {
            var path = Path.GetTempFileName();
            if (text != null) File.WriteAllText(path, text);
            return path;
        }

        #region .ocf
        [Fact]
        public void SampleLoadsRelinkedToTheReferenceAndEditsRoundTrip()
        {
            var messages = new List<string>();
            // The callback gets one call per node the load cannot place, so an empty list means
            // every node of the sample found its reference node.
            var cfg = new CConfig(samplePath, (entity, message, info) => messages.Add(entity + ": " + message));
            Assert.Empty(messages);
            Assert.False(cfg.Modified);
            Assert.Equal(samplePath, cfg.FileName);

            // Paths here use the sample's own names, such as RS, while key paths use reference
            // keys. The casts check that each node came back as the reference's type.
            var rs = (CBus4)cfg.FollowNamePath("RS");
            Assert.Equal(ConnectionType.TCPClient, rs.ConnectionType);
            Assert.Equal("127.0.0.1:4001", rs.IPAddress + ":" + rs.IPPort);
            var spt944 = (CCounter4M)cfg.FollowNamePath("RS.SPT944");
            Assert.Equal(2, spt944.NT);
            Assert.Same(Meter.SPT944, spt944.Meter);
            var archive = (CItem6)cfg.FollowNamePath("SP.X601.ТВ1.t(ч)");
            // Relinking shares the reference node's itemDef object (Assert.Same), not a copy of
            // it.
            Assert.Same(((CItem)ReferenceConfig.Items[archive.KeyPath]).itemDef, archive.itemDef);
            Assert.True(archive.IsArchive);
            Assert.Equal(BusAddress.Auto.Value, ((CBus6)cfg.FollowNamePath("SP")).ServerNT.Value);

            // saved unchanged, the sample is the same file
            var copy = tempFile();
            // Saving the just-loaded sample reproduces it byte for byte, so the sample is stored
            // in exactly the format Save writes.
            cfg.Save(copy);
            Assert.Equal(File.ReadAllText(samplePath), File.ReadAllText(copy));

            // what the user sets comes back, defaults included
            rs.ConnectionType = ConnectionType.SerialPort;
            // These settings, and the ServerNT of 5 above, differ from the sample, so the reload
            // below can show that each is written and read back.
            rs.ComPort = "COM7";
            rs.ComPortBaudRate = BaudRate.Baud2400;
            rs.ComPortStopBits = StopBits.Two;
            rs.Timeout = 1000;
            ((CBus6)cfg.FollowNamePath("SP")).ServerNT = 5;
            spt944.ArchiveFolder = 3;
            spt944.TimeSync = true;
            spt944.Comment = "котельная\r\nвторая строка";
            // The new pipe is the meter's second channel: the reload finds it under its user name
            // "подача" with Channel 2.
            var tv2 = add(spt944, "ТВ");
            tv2.Name = "подача";
            add(tv2, "t");
            cfg.Save(copy);
            var loaded = new CConfig(copy, (entity, message, info) => messages.Add(entity + ": " + message));
            Assert.Empty(messages);
            var rs2 = (CBus4)loaded.FollowNamePath("RS");
            // Joining enum values gives their names, so one string compares all five settings.
            Assert.Equal("SerialPort COM7 Baud2400 Two 1000", string.Join(" ", rs2.ConnectionType, rs2.ComPort, rs2.ComPortBaudRate, rs2.ComPortStopBits, rs2.Timeout));
            Assert.Equal(5, ((CBus6)loaded.FollowNamePath("SP")).ServerNT.Value);
            var spt944b = (CCounter4M)loaded.FollowNamePath("RS.SPT944");
            Assert.Equal("3 True котельная\r\nвторая строка", string.Join(" ", spt944b.ArchiveFolder, spt944b.TimeSync, spt944b.Comment));
            var t2 = (CItem)loaded.FollowNamePath("RS.SPT944.подача.t");
            Assert.Equal(2, t2.Channel);
            // The key path keeps the reference keys RSbus and ТВ, not the user names RS and
            // подача.
            Assert.Equal("config.RSbus.SPT944.ТВ.t", t2.KeyPath);
            File.Delete(copy);
        }

        [Fact]
        public void NodesTheReferenceNoLongerHoldsAreReportedAndTheRestLoads()
        {
            var doc = XDocument.Load(samplePath);
            // The SPT999 node has a key the reference lacks, and so does its ОБЩ child.
            var rs = doc.Root.Elements("node").First();
            rs.Add(new XElement("node", new XAttribute("key", "SPT999"), new XAttribute("Name", "старый"), new XElement("node", new XAttribute("key", "ОБЩ"))));
            // The last top node is SP; its first child is X601 and X601's first child is ОБЩ. The
            // next lines re-key ОБЩ's first item to 999 and set X601's NT to a word instead of a
            // number.
            var x601common = doc.Root.Elements("node").Last().Element("node").Element("node");
            x601common.Element("node").SetAttributeValue("key", "999");
            x601common.Element("node").SetAttributeValue("Name", "убран");
            x601common.Parent.SetAttributeValue("NT", "один");
            var path = tempFile(doc.ToString());

            var messages = new List<string>();
            var cfg = new CConfig(path, (entity, message, info) => messages.Add(entity + " | " + info));
            // Three reports, not four: the unknown meter is reported once even though its child is
            // unknown too. The info part carries the reference key path that was looked for, for
            // example config.RSbus.SPT999.
            Assert.Equal(3, messages.Count);
            Assert.Equal("RS.старый | config.RSbus.SPT999", messages[0]);
            Assert.StartsWith("SP.X601 | ", messages[1]);
            Assert.Equal("SP.X601.ОБЩ.убран | config.SPbus.X601.ОБЩ.999", messages[2]);
            // Only the unknown nodes are dropped: RS keeps its two meters, ОБЩ keeps its other
            // four leafs, and the unreadable NT comes back as 0.
            Assert.Equal(new[] { "SPT943", "SPT944" }, cfg.FollowNamePath("RS").Leafs.Cast<CNode>().Select(n => n.Name));
            Assert.Equal(4, cfg.FollowNamePath("SP.X601.ОБЩ").Leafs.Count);
            Assert.Equal(0, ((CCounter)cfg.FollowNamePath("SP.X601")).NT);
            // Dropping nodes during the load does not count as an edit.
            Assert.False(cfg.Modified);
            File.Delete(path);
        }

        [Fact]
        public void AFileThatIsNoConfigurationThrows()
        {
            var other = tempFile("<?xml version=\"1.0\"?><settings />");
            var text = tempFile("не xml");
            // xUnit's Assert.Throws<Exception> needs exactly Exception, not a subclass. A
            // well-formed XML file that is not a configuration gives a message naming the file;
            // text that is not XML gives an exception that wraps the parser's error.
            Assert.Contains(other, Assert.Throws<Exception>(() => new CConfig(other, null)).Message);
            Assert.NotNull(Assert.Throws<Exception>(() => new CConfig(text, null)).InnerException);
            File.Delete(other);
            File.Delete(text);
        }
        #endregion

        #region the reference tree
        /// <summary>
        /// ConfigurationManager.AppSettings as the configuration system serves it, with one value replaced (Mono and
        /// .NET Framework hold the system in a private static field of ConfigurationManager).
        /// </summary>
        private sealed class AppSetting : IInternalConfigSystem, IDisposable
        {
            /// <summary>
            /// The field is found by its type, not its name; First throws if the runtime has no
            /// such field.
            /// </summary>
            private static readonly FieldInfo systemField = typeof(ConfigurationManager)
                .GetFields(BindingFlags.NonPublic | BindingFlags.Static).First(f => f.FieldType == typeof(IInternalConfigSystem));
            private readonly NameValueCollection settings;
            private readonly IInternalConfigSystem inner;

            public AppSetting(string key, string value)
            {
                // A copy of the current settings with this key set or added; the real AppSettings
                // collection is left as it is.
                settings = new NameValueCollection(ConfigurationManager.AppSettings) { [key] = value };
                // The current system is kept in inner and this object installed in its place.
                // Dispose puts inner back, so an instance must be disposed or later code keeps
                // reading the replaced value.
                inner = (IInternalConfigSystem)systemField.GetValue(null);
                systemField.SetValue(null, this);
            }

            /// <summary>
            /// Only appSettings is served from the copy; every other section, refresh and
            /// user-config question goes to the saved system.
            /// </summary>
            public object GetSection(string name) { return name == "appSettings" ? settings : inner.GetSection(name); }
            public void RefreshConfig(string name) { inner.RefreshConfig(name); }
            public bool SupportsUserConfig { get { return inner.SupportsUserConfig; } }
            public void Dispose() { systemField.SetValue(null, inner); }
        }

        /// <summary> the next ReferenceConfig.Items builds the tree anew </summary>
        private static void dropReference()
        {
            // nodeDict is looked up by name, so renaming that field in ReferenceConfig makes
            // GetField give null here.
            typeof(ReferenceConfig).GetField("nodeDict", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReferenceTreeHoldsEveryMeterWithX6ArchivesAsHdaOrDa(bool showX6archivesAsDA)
        {
            try {
                using (new AppSetting("showX6archivesAsDA", showX6archivesAsDA.ToString())) {
                    // Dropped inside the using, so the rebuild triggered by the next line reads
                    // the replaced setting.
                    dropReference();
                    var items = ReferenceConfig.Items;
                    // Every entry's key is its node's own KeyPath.
                    Assert.All(items, kv => Assert.Equal(kv.Key, kv.Value.KeyPath));
                    foreach (var m in Meter.SupportedMeters) {
                        // Galsanor6 meters sit under SPbus and the others under RSbus, each keyed
                        // by its type name without the first character.
                        var counter = (CCounter)items["config." + (m is Galsanor6 ? "SPbus." : "RSbus.") + m.GetType().Name.Substring(1)];
                        Assert.Same(m, counter.Meter);
                        // Every channel of every meter has at least one leaf.
                        Assert.All(counter.Leafs.Cast<CChannel>(), ch => Assert.NotEqual(0, ch.Leafs.Count));
                        if (m is Galsanor4)
                            Assert.True(items.ContainsKey(counter.KeyPath + ".ОБЩ.ДО") && items.ContainsKey(counter.KeyPath + ".ОБЩ.ТО"));
                    }
                    // structure members are created under the channel but belong to the structure
                    Assert.IsType<CContainer6>(items["config.SPbus.X601.ОБЩ.031.031н01"].Parent);

                    var field = items["config.SPbus.X601.ТВ.165"];
                    // With the setting on, field 165 becomes a container of 100 element items that
                    // are not archives, numbered from "165н01" with Index 1. With it off, the
                    // field itself is one archive item.
                    if (showX6archivesAsDA) {
                        var element = (CItem6)field.Leafs.GetLeaf("165н01");
                        Assert.False(element.IsArchive);
                        Assert.Equal(1, element.Index);
                        Assert.Equal(100, field.Leafs.Count);
                    }
                    else
                        Assert.True(((CItem6)field).IsArchive);
                }
            }
            finally {
                // Runs after the using has restored the real setting, so the next reader of Items
                // rebuilds the tree under it.
                dropReference();
            }
        }
        #endregion

        #region the editing rules
        [Fact]
        public void CreateCopyRefusesWhatTheReferenceForbids()
        {
            // A configuration with no file; nodes are added through add.
            var cfg = new CConfig(null);
            var rs = add(cfg, "RSbus");
            var spt943 = add(rs, "SPT943");
            // X601 is kept under SPbus in the reference, so it cannot be copied under an RS bus.
            Assert.Null(ReferenceConfig.Items["config.SPbus.X601"].CreateCopy(rs));
            var common = add(spt943, "ОБЩ");
            // A meter takes one ОБЩ, and ОБЩ takes one ДО; a second copy gives null.
            Assert.Null(ReferenceConfig.Items["config.RSbus.SPT943.ОБЩ"].CreateCopy(spt943));
            add(common, "ДО");
            Assert.Null(ReferenceConfig.Items["config.RSbus.SPT943.ОБЩ.ДО"].CreateCopy(common));

            var refPipe = ReferenceConfig.Items["config.RSbus.SPT943.ТВ"];
            var tv1 = add(spt943, "ТВ");
            var tv2 = add(spt943, "ТВ");
            // The pipes are numbered on creation. A third is refused, and removing ТВ1 frees
            // channel 1 for the next copy.
            Assert.Equal("ТВ1 ТВ2", tv1.Name + " " + tv2.Name);
            Assert.Null(refPipe.CreateCopy(spt943));
            spt943.Leafs.Remove(tv1);
            Assert.Equal(1, ((CChannel)refPipe.CreateCopy(spt943)).Index);

            // buses and meters repeat; the configurator clones only what is not unique
            Assert.NotNull(spt943.CreateCopy(rs));
            Assert.NotNull(rs.CreateCopy(cfg));
            // Unique is false for meters and pipes and true for ОБЩ and the root, matching the
            // refusals above.
            Assert.Equal("False False True True", string.Join(" ", spt943.Unique, tv2.Unique, common.Unique, cfg.Unique));
        }

        [Fact]
        public void CopiesGetUniqueNamesAndKeepTheReferenceKeyPath()
        {
            var cfg = new CConfig(null);
            var rs = add(cfg, "RSbus");
            rs.Name = "RS";
            var first = add(rs, "SPT943");
            // Copies of the same key get "-2", "-3" and so on.
            Assert.Equal("SPT943-2 SPT943-3", add(rs, "SPT943").Name + " " + add(rs, "SPT943").Name);
            first.Name = "spt943";
            // Renaming the first meter to "spt943" does not give the next copy the plain name; it
            // still counts on to "-4".
            Assert.Equal("SPT943-4", add(rs, "SPT943").Name);

            var t = (CItem)add(add(first, "ТВ"), "t");
            Assert.Equal("config.RSbus.SPT943.ТВ.t", t.KeyPath);
            Assert.Equal("RS.spt943.ТВ1.t", t.NamePath);
            // FollowNamePath ignores case, as "rs" and "тв1" show.
            Assert.Same(t, cfg.FollowNamePath("rs.SPT943.тв1.T"));
            Assert.Null(cfg.FollowNamePath("RS.spt943.ТВ2.t"));
            Assert.Same(first, t.Counter);
            // Channel is the pipe's number within its meter; Counter is the meter above it.
            Assert.Equal(1, t.Channel);
        }

        [Fact]
        public void CopiesKeepTheDefinitionButShareNoState()
        {
            var cfg = new CConfig(null);
            var tv = add(add(add(cfg, "RSbus"), "SPT943"), "ТВ");
            var reference = (CItem4L)ReferenceConfig.Items["config.RSbus.SPT943.ТВ.СА"];
            // The reference node is shared by all tests, so its Tag is set here only to show that
            // copies do not take it, and is cleared at the end.
            reference.Tag = "узел окна выбора";
            var day = (CItem4L)add(tv, "СА");
            Assert.Same(reference.itemDef, day.itemDef);
            Assert.Null(day.Tag);
            Assert.Empty(day.Leafs.Cast<CNode>());
            // the runtime translates the units of the fields in place
            day.ArrayEUs[1] = "Гкал";
            // The copy has its own ArrayEUs array: changing element 1 leaves the reference's
            // "[Q]".
            Assert.Equal("[Q]", reference.ArrayEUs[1]);
            reference.Tag = null;
        }

        [Fact]
        public void ModifiedFollowsAddRemoveEditAndSave()
        {
            var cfg = new CConfig(null);
            Assert.False(cfg.Modified);
            var rs = add(cfg, "RSbus");
            Assert.True(cfg.Modified);
            var path = tempFile();
            cfg.Save(path);
            // Save clears Modified; adding or removing a leaf sets it again.
            Assert.False(cfg.Modified);
            var counter = add(rs, "SPT943");
            Assert.True(cfg.Modified);
            cfg.Save(path);
            Assert.True(rs.Leafs.Remove(counter));
            Assert.True(cfg.Modified);
            cfg.Save(path);
            // Removing a leaf that is no longer there returns false and leaves Modified clear.
            Assert.False(rs.Leafs.Remove(counter));
            Assert.False(cfg.Modified);
            cfg.NodePropertiesChanged();
            Assert.True(cfg.Modified);
            // A configuration freshly loaded from a file starts unmodified.
            Assert.False(new CConfig(path, null).Modified);
            File.Delete(path);
        }

        [Fact]
        public void WalksSeeLeafsAddedMeanwhileAndStartOverOnReset()
        {
            var cfg = new CConfig(null);
            var rs = add(cfg, "RSbus");
            add(rs, "SPT943");
            var seen = new List<string>();
            // the server adds the bus's "state" item while the walk visits the bus
            cfg.Enumerate(n => { seen.Add(n.Name); if (n == rs) add(rs, "SPT944"); });
            // The walk starts at the root, named "конфигурация", and visits a leaf added during
            // the walk after the leafs already there.
            Assert.Equal(new[] { "конфигурация", rs.Name, "SPT943", "SPT944" }, seen);

            // the bus thread keeps one enumerator and resets it after the last meter
            var ie = rs.Leafs.GetEnumerator();
            // An enumerator that has reached the end still picks up a leaf added afterwards, and
            // Reset starts it again from the first leaf.
            while (ie.MoveNext()) { }
            add(rs, "SPT941");
            Assert.True(ie.MoveNext());
            Assert.Equal("SPT941", ((CNode)ie.Current).Name);
            ie.Reset();
            Assert.True(ie.MoveNext());
            Assert.Equal("SPT943", ((CNode)ie.Current).Name);
        }

        [Fact]
        public void GridShowsTheConnectionSettingsOfTheBusConnectionTypeOnly()
        {
            var bus = (CBus)add(new CConfig(null), "SPbus");
            var expected = new Dictionary<ConnectionType, string>
            {
                { ConnectionType.Offline, "" },
                { ConnectionType.SerialPort, "ComPort ComPortBaudRate ComPortStopBits" },
                { ConnectionType.Modem, "InactivityTimeout ModemName PhoneNumber" },
                { ConnectionType.TCPClient, "IPAddress IPPort KeepaliveInterval" },
                { ConnectionType.UDPClient, "IPAddress IPPort" },
                { ConnectionType.Radius, "IPAddress IPPort RadiusAdapterID RadiusBusId RadiusPassword RadiusUsername" },
            };
            // All connection settings that any type shows; the grid's names are cut down to these
            // and sorted ordinally to compare with the expected line.
            var settings = expected.Values.SelectMany(x => x.Split(' ')).Distinct().ToArray();
            foreach (var kv in expected) {
                bus.ConnectionType = kv.Key;
                // The names come from the bus's TypeConverter, as a property grid gets them, so
                // they follow ConnectionType; for example, with Offline none of the settings
                // remain.
                var shown = TypeDescriptor.GetConverter(bus).GetProperties(bus).Cast<PropertyDescriptor>().Select(p => p.Name).ToArray();
                Assert.Equal(kv.Value, string.Join(" ", settings.Intersect(shown).OrderBy(x => x, StringComparer.Ordinal)));
                // ConnectionType and ServerNT are shown for every connection type, and Tag for
                // none.
                Assert.Contains("ConnectionType", shown);
                Assert.Contains("ServerNT", shown);
                Assert.DoesNotContain("Tag", shown);
            }
        }
        #endregion
    }
}
