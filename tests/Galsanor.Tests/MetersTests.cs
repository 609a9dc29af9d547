/*
 * Checks the meter descriptions with no device attached. It covers the 4L binary decoders reading
 * at offsets inside hand-built buffers, clock text parsing for the 4M and SP families, and unit
 * placeholders resolved through a dictionary built from the EU tags. It also checks the tag and
 * archive lookup tables by name and address, that no two values of a 4L model share memory, and
 * the frame checksums with a full SP bus frame parse. Each test builds its own input bytes and
 * compares the decoded results with known values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Galsanor.Meters;
using Xunit;
using BT = Galsanor.Meters.Galsanor4L.BinaryType;

namespace Galsanor.Tests
{
    public class MetersTests
    {
        /// <summary>
        /// Places data after offset zero bytes: at(3, 1, 2) is {0, 0, 0, 1, 2}. A decoder given
        /// offset 3 only passes if it skips the leading bytes.
        /// </summary>
        private static byte[] at(int offset, params byte[] data)
        {
            var buf = new byte[offset + data.Length];
            data.CopyTo(buf, offset);
            return buf;
        }

        [Fact]
        public void BinaryTypesDecodeToTheTypesTheRuntimeCasts()
        {
            // РД and РЧ are read as two serialnumbers in one block (Counter4L.internalGetRDRH)
            var rdrh = Encoding.ASCII.GetBytes("01      23\0\0\0\0\0\0");
            // Padding after the digits is not part of the value. The second number is read
            // SizeOf(serialnumber) bytes further on in the same buffer.
            Assert.Equal("01", (string)Galsanor4L.GetValue(BT.serialnumber, rdrh, 0));
            Assert.Equal("23", (string)Galsanor4L.GetValue(BT.serialnumber, rdrh, Galsanor4L.SizeOf(BT.serialnumber)));
            // The decoded text is numeric, so Convert.ToByte turns "01" into 1.
            Assert.Equal(1, Convert.ToByte(Galsanor4L.GetValue(BT.serialnumber, rdrh, 0)));

            // The four bytes read little-endian are 0x41AC0000, the IEEE single for 21.5 (exponent
            // 4, mantissa 1.34375, and 1.34375 × 16 = 21.5).
            Assert.Equal(21.5f, (float)Galsanor4L.GetValue(BT.FormattedLong, at(3, 0x00, 0x00, 0xAC, 0x41), 3));
            // The bytes 00 28 6B EE read little-endian are 0xEE6B2800 = 4000000000. That is above
            // int.MaxValue, so the value is unsigned and comes back as a double.
            Assert.Equal(4000000000d, (double)Galsanor4L.GetValue(BT._UnsignedLongWithRAMAddon, at(1, 0x00, 0x28, 0x6B, 0xEE), 1));
            Assert.Equal((byte)2, Galsanor4L.GetValue(BT.UnsignedChar, at(5, 2), 5));

            // the RAM clock ГГ ММ ДД чч мм сс read as ДО and ТО
            var clock = at(2, 24, 3, 5, 13, 45, 7);
            // The clock bytes are year, month, day, hour, minute, second, and Date renders the
            // first three as day-month-year text.
            Assert.Equal("05-03-24", Galsanor4L.GetValue(BT.Date, clock, 2));
            // Time starts right after Date at offset 5, which holds 13, so SizeOf(BT.Date) is 3.
            Assert.Equal("13-45-07", Galsanor4L.GetValue(BT.Time, clock, 2 + Galsanor4L.SizeOf(BT.Date)));

            // service records are decoded from the start of the record
            var ns = at(8, 16, 24, 3, 5, 13, 45, 5, 1);
            Assert.Equal("НС05+", Galsanor4L.GetValue(BT.ServiceArchiveType, ns, 8));
            var izm = at(16, 16, 24, 3, 5, 13, 45, 20, 0, (byte)'5', (byte)'.', (byte)'5', 32, 32, 32, 32, 32);
            // The bytes 20, 0 appear as 020, and the space-padded text 5.5 after them follows the
            // '='.
            Assert.Equal("020=5.5", Galsanor4L.GetValue(BT.modification, izm, 16));
            // A modification record is 16 bytes, so SizeOf covers the whole buffer after the
            // offset.
            Assert.Equal(izm.Length - 16, Galsanor4L.SizeOf(BT.modification));
        }

        [Fact]
        public void DeviceClockTextRoundTripsAndBadTextFails()
        {
            var t = new DateTime(2024, 3, 5, 13, 45, 7);
            // the 4M clock: ДО (1025) first, ТО (1024) second, as the runtime writes them
            Assert.Equal(t, Galsanor4.CombineDateTime(t.ToString("dd-MM-yy"), t.ToString("HH-mm-ss")));
            // Dots, colons and a four-digit year parse to the same moment as the dash form.
            Assert.Equal(t, Galsanor4.CombineDateTime("05.03.2024", "13:45:07"));
            // The SP text carries no seconds, so the result is 13:45:00, which is t less 7 s.
            Assert.Equal(t.AddSeconds(-7), Galsanor6.TimeStringToDateTime("05-03-24/13:45"));
            // Text that is not a date throws FormatException rather than yielding a default
            // moment.
            Assert.Throws<FormatException>(() => Galsanor4.CombineDateTime("нет данных", ""));
        }

        [Fact]
        public void UnitsPlaceholdersTranslateThroughTheDeviceDictionary()
        {
            // With no dictionary the placeholder comes back unchanged.
            Assert.Equal("[P]", Galsanor4.getEU(null, "[P]"));
            var heat = (Galsanor4)Meter.SPT944;
            var eu = heat.GetWellKnownTags()[ImportantTag.EU];
            // Code 1 of the heat meter's EU tag selects МПа for [P] and ГДж for [Q].
            eu[0].Value = "1";
            var dict = heat.BuildEUDict(eu);
            Assert.Equal("МПа", Galsanor4.getEU(dict, "[P]"));
            Assert.Equal("ГДж", Galsanor4.getEU(dict, "[Q]"));
            // A key the dictionary does not hold is returned as is.
            Assert.Equal("[P1]", Galsanor4.getEU(dict, "[P1]"));

            var gas = Meter.SPG742.GetWellKnownTags()[ImportantTag.EU];
            gas[0].Value = "6"; // only the two low bits are the code
            gas[1].Value = null; // not read: default units
            // 6 & 3 = 2, which gives кПа for [P1]. The null second tag leaves [dP1] at the units
            // of code 0.
            dict = Meter.SPG742.BuildEUDict(gas);
            Assert.Equal("кПа", Galsanor4.getEU(dict, "[P1]"));
            Assert.Equal(Galsanor4.getGasPressureUnits(0), Galsanor4.getEU(dict, "[dP1]"));
        }

        [Fact]
        public void TablesHoldWhatTheRuntimeLooksUpByKeyAndAddress()
        {
            // Each Galsanor4 model must carry the clock tags ДО and ТО on its ОБЩ channel.
            foreach (var m in Meter.SupportedMeters.OfType<Galsanor4>())
            {
                var common = m.Tags.All.Where(t => t.ChannelDef.Prefix == "ОБЩ").Select(t => t.Name).ToList();
                Assert.Contains("ДО", common);
                Assert.Contains("ТО", common);
            }
            foreach (var m in new Meter[] { Meter.SPT942, Meter.SPT943, Meter.SPT941_10 })
                Assert.NotNull(m.Tags.All.OfType<TagDef4L>().Single(t => t.Name == "ЕИ").pAddress);
            var spg = Meter.SPG741.Tags.All.OfType<TagDef4L>().ToList();
            // Counter4L reads each of these from the one flash page that holds it
            foreach (var key in new[] { "[dP1]", "[dP2]", "[dP3]", "[P1]", "[P2]", "[P3]", "[P4]", "[Pб]" })
            {
                var t = spg.Single(x => x.Name == key);
                // The value must end inside its 64-byte page. At address 60 a 4-byte value ends at
                // 60 + 4 = 64 and passes; at 62 it would cross into the next page.
                Assert.True(t.pAddress.Value % 64 + Galsanor4L.SizeOf(t.internalDataType) <= 64, key);
            }
            Assert.Equal(512, spg.Single(t => t.Name == "СП").pAddress);
            // Exactly four Galsanor4M models have a single EU tag.
            Assert.Equal(4, Meter.SupportedMeters.OfType<Galsanor4M>().Count(m => m.GetWellKnownTags()[ImportantTag.EU].Length == 1));

            // remapped parameters of SPG741
            Assert.Equal(840, TSPG741.GetMappedDBParamAddr("ВП1", 1));
            // -1 means the name has no address on that channel. A null ordinal means the
            // name/channel pair is not remapped, as for ДО.
            Assert.Equal(-1, TSPG741.GetMappedDBParamAddr("ВП2", 2));
            Assert.Equal(212, TSPG741.GetMappedDBParamOrdinal("ВП2", 1));
            Assert.Null(TSPG741.GetMappedDBParamOrdinal("ВП2", 2));
            Assert.Null(TSPG741.GetMappedDBParamOrdinal("ДО", 0));
        }

        [Fact]
        public void MemoryOfA4LModelHoldsEachValueOnce()
        {
            // For each model, every address range is collected per memory: a tag, its second
            // channel copy, its RAM addon, the model byte and every archive area. Then all pairs
            // are checked for overlap.
            foreach (var m in Meter.SupportedMeters.OfType<Galsanor4L>())
            {
                // [from, to) per memory: RAM true, flash false
                var used = new List<Tuple<bool, int, int, string>>();
                Action<bool, int, int, string> use = (ram, addr, size, what) => used.Add(Tuple.Create(ram, addr, addr + size, what));
                foreach (var t in m.Tags.All.OfType<TagDef4L>())
                {
                    // A tag without its own address uses the remapped addresses of channels 0 to
                    // 2, with the -1 entries dropped.
                    var addrs = t.pAddress.HasValue ? new[] { t.pAddress.Value }
                        : Enumerable.Range(0, 3).Select(sp => TSPG741.GetMappedDBParamAddr(t.Name, (byte)sp)).Where(a => a >= 0).ToArray();
                    int size = Galsanor4L.SizeOf(t.internalDataType);
                    foreach (var a in addrs)
                    {
                        use(t.InRAM, a, size, t.Name);
                        // A channel range reaching past channel 2 (e.g. Start 1, Count 2 gives 3 >
                        // 2) means a second copy lies pChannelOffset bytes further on.
                        if (t.ChannelDef.Start + t.ChannelDef.Count > 2) use(t.InRAM, a + t.pChannelOffset.Value, size, t.Name + "#2");
                    }
                    if (t.pAddonAddress.HasValue)
                    {
                        // The addon is a 4-byte RAM value, with a second one pAddonOffset further
                        // on.
                        use(true, t.pAddonAddress.Value, 4, t.Name + "+");
                        use(true, t.pAddonAddress.Value + t.pAddonOffset.Value, 4, t.Name + "+#2");
                    }
                }
                use(false, 48, 1, "модель");
                // poorMans942 archives are left out and get no ranges here.
                foreach (var a in m.Archives.Cast<ArchiveDef4L>().Where(a => !a.poorMans942))
                {
                    use(false, a.IndexAddr, 64, a.Name + " index");
                    use(false, a.RecordsAddr, a.Capacity * a.RecordSize, a.Name + " records");
                    if (a.HeadersAddr.HasValue) use(false, a.HeadersAddr.Value, a.Capacity * 8, a.Name + " headers");
                    if (a.RecordsAddr2.HasValue)
                    {
                        use(false, a.IndexAddr2.Value, 64, a.Name + " index2");
                        use(false, a.HeadersAddr2.Value, a.Capacity * 8, a.Name + " headers2");
                        use(false, a.RecordsAddr2.Value, a.Capacity * a.RecordSize, a.Name + " records2");
                    }
                }
                foreach (var x in used)
                    foreach (var y in used)
                        Assert.False(!ReferenceEquals(x, y) && x.Item1 == y.Item1 && x.Item2 < y.Item3 && y.Item2 < x.Item3,
                            m.Caption + ": " + x.Item4 + " overlaps " + y.Item4);
            }
        }

        [Fact]
        public void FrameChecksumsAndSPBusFrameParse()
        {
            ushort crc = 0;
            // The CRC runs from offset 1 over 9 bytes, skipping the 'x', so 0x31C3 is expected for
            // "123456789" from a zero start.
            Meter.CRC16(ref crc, Encoding.ASCII.GetBytes("x123456789"), 1, 9);
            Assert.Equal(0x31C3, crc);
            // Bytes 01 05 01 from offset 1 sum to 7, and the expected 0xF8 is that sum's one's
            // complement, 0xFF - 7.
            Assert.Equal(0xF8, Galsanor4.Checksum8(new byte[] { 0x10, 0x01, 0x05, 0x01, 0x16 }, 1, 3));

            // DAD 0x10 is sent twice; fields start with HT, records end with FF
            var body = new List<byte> { 0x10, 0x01, 0x10, 0x10, 0x80, 0x10, 0x1F, 0x01, (byte)'S', (byte)'7', 0x10, 0x02 };
            // Code page 866 text with two records: "\t0\t024\f" with fields 0 and 024, and "\tнет
            // данных\f" with one field.
            body.AddRange(Encoding.GetEncoding(866).GetBytes("\t0\t024\f\tнет данных\f"));
            body.AddRange(new byte[] { 0x10, 0x03 });
            ushort c = 0;
            // The CRC covers everything after the leading 10 01, doubled DAD included, and is
            // appended high byte first.
            Meter.CRC16(ref c, body.ToArray(), 2, body.Count - 2);
            body.Add((byte)(c >> 8));
            body.Add((byte)c);
            // Parse must skip the stray 0xFF placed before the frame.
            var frame = new byte[] { 0xFF }.Concat(body).ToArray();

            var pkt = Galsanor6.Packet.Parse(frame, 0);
            // The doubled 0x10 decodes as a single DAD byte.
            Assert.Equal((byte)0x10, pkt.DAD);
            Assert.Equal((byte)0x80, pkt.SAD);
            Assert.Equal(Galsanor6.Function.ReadParams, pkt.Func);
            Assert.Equal("S7", pkt.DataHead);
            Assert.Equal(2, pkt.Records.Count);
            Assert.Equal("024", pkt.Records[0].Fields[1]);
            Assert.Equal(1, pkt.Records[1].FieldCount);
            Assert.Equal("нет данных", pkt.Records[1].Fields[0]);
            // A frame cut off after its header throws FormatException instead of yielding a
            // partial packet.
            Assert.Throws<FormatException>(() => Galsanor6.Packet.Parse(new byte[] { 0x10, 0x01, 0x10, 0x1F, 0x01 }, 0));
        }
    }
}
