// Stand-in for the RS-bus meters (MeterSim): families 4L (memory by address) and 4M (parameters by
// channel and number), answering the M4 frames of Galsanor.Comms.Protocols.M4.Packet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Galsanor.Comms.Protocols.M4;
using Galsanor.Meters;
using BT = Galsanor.Meters.Galsanor4L.BinaryType;
using Opcode = Galsanor.Comms.Protocols.M4.Packet.Opcode;
using Tag = Galsanor.Comms.Protocols.M4.Packet.Tag;

namespace MeterSim
{
    abstract class Meter4 : SimMeter
    {
        protected Meter4(Meter model, byte nt) : base(model, nt) { }

        /// <summary> the reply to a request; a request it cannot serve gets REFUSE </summary>
        public Packet Answer(Packet request)
        {
            var reply = new Packet { NT = NT, Extended = request.Extended, ID = request.ID, FunctionCode = request.FunctionCode };
            var data = new List<byte>();
            try
            {
                if (request.FunctionCode == Opcode.SELECT) { data.AddRange(new byte[] { M4Protocol.ModelCode(Model), 1, 0 }); }
                else if (request.FunctionCode == Opcode.WRITE) { reply.FunctionCode = Opcode.WRITE_RSP; write(Packet.ParseTags(request.Data), data); }
                else { reply.FunctionCode = answer(request, data); }
            }
            catch (Exception)
            {
                return new Packet { NT = NT, FunctionCode = Opcode.REFUSE, Data = new[] { (byte)ErrorCode.InvalidOrdinalOrOverflow } };
            }
            reply.Data = data.ToArray();
            return reply;
        }

        private void write(List<KeyValuePair<Tag, object>> items, List<byte> data)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Key != Tag.ParamNo) { continue; }
                var param = (Tuple<int, int>)items[i].Value;
                var error = Write(param.Item1, param.Item2, (string)items[i + 1].Value);
                if (error == null) { Packet.Put(data, Tag.Ack); }
                else { Packet.Put(data, Tag.Err, (byte)error.Value); }
            }
        }

        /// <summary> a parameter write: null if taken </summary>
        protected abstract ErrorCode? Write(int ch, int ord, string text);

        /// <summary> the family's own requests: fills the reply data, returns the reply function </summary>
        protected abstract Opcode answer(Packet request, List<byte> data);
    }

    /// <summary>
    /// 4L: RAM (clock and live values) and flash (parameters, and the archive rings laid out as
    /// FlashRingBuffer.cs of the server describes) at the addresses of the model's tables.
    /// </summary>
    class Meter4L : Meter4
    {
        private readonly byte[] flash = new byte[8192];

        public Meter4L(Meter model, byte nt) : base(model, nt)
        {
            flash[48] = (byte)'1';
            foreach (var t in tags(false))
            {
                for (int ch = t.ChannelDef.Start; ch < t.ChannelDef.Start + t.ChannelDef.Count; ch++)
                {
                    encode(t.internalDataType, t.internalDataType == BT.serialnumber ? "01" : "0").CopyTo(flash, address(t, ch));
                }
            }
        }

        private IEnumerable<TagDef4L> tags(bool inRam)
        {
            return Model.Tags.All.OfType<TagDef4L>().Where(t => t.InRAM == inRam && t.pAddress.HasValue);
        }

        private static int address(TagDef4L tag, int ch)
        {
            return tag.pAddress.Value + (ch == 2 ? tag.pChannelOffset ?? 0 : 0);
        }

        private static byte[] number(BT type, double value)
        {
            switch (type)
            {
                case BT.FormattedLong: return BitConverter.GetBytes((float)value);
                case BT._UnsignedLongWithRAMAddon: return BitConverter.GetBytes(checked((uint)value));
                case BT.UnsignedChar: return new[] { checked((byte)value) };
            }
            throw new FormatException("не число: " + type);
        }

        private static byte[] encode(BT type, string text)
        {
            if (type != BT.serialnumber) { return number(type, double.Parse(text, System.Globalization.CultureInfo.InvariantCulture)); }
            var b = Encoding.ASCII.GetBytes(text.PadRight(Galsanor4L.SizeOf(type)));
            if (b.Length > Galsanor4L.SizeOf(type)) { throw new FormatException("длинный текст"); }
            return b;
        }

        private static byte[] time(DateTime t, bool date)
        {
            return date ? new[] { (byte)(t.Year - 2000), (byte)t.Month, (byte)t.Day } : new[] { (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
        }

        private byte[] ram()
        {
            var ram = new byte[1024];
            var now = Now;
            foreach (var t in tags(true))
            {
                for (int ch = t.ChannelDef.Start; ch < t.ChannelDef.Start + t.ChannelDef.Count; ch++)
                {
                    bool clock = t.internalDataType == BT.Date || t.internalDataType == BT.Time;
                    (clock ? time(now, t.internalDataType == BT.Date) : number(t.internalDataType, Sample(ch, t.Ordinal, now))).CopyTo(ram, address(t, ch));
                    if (t.pAddonAddress.HasValue)
                    {
                        number(BT.FormattedLong, 0.5).CopyTo(ram, t.pAddonAddress.Value + (ch == 2 ? t.pAddonOffset ?? 0 : 0));
                    }
                }
            }
            return ram;
        }

        // the archive rings as they stand at the meter's clock (see FlashRingBuffer.cs)
        private void writeArchives()
        {
            foreach (var a in Model.Archives.Cast<ArchiveDef4L>())
            {
                ring(a, a.IndexAddr, a.HeadersAddr, a.RecordsAddr, a.ChannelDef.Start);
                if (a.IndexAddr2.HasValue && a.IndexAddr2 != a.IndexAddr)
                {
                    ring(a, a.IndexAddr2.Value, a.HeadersAddr2, a.RecordsAddr2.Value, a.ChannelDef.Start + 1);
                }
            }
        }

        private void ring(ArchiveDef4L a, int indexAddr, int? headersAddr, int recordsAddr, int ch)
        {
            var type = a.ArchiveType;
            var newest = Newest(type);
            int written = Number(type, newest) + 1;
            BitConverter.GetBytes(written).CopyTo(flash, indexAddr);
            for (int k = 0; k < Math.Min(written, a.Capacity); k++)
            {
                var t = Step(type, newest, -k);
                int no = written - 1 - k, slot = no % a.Capacity;
                var head = new byte[] { 16 }.Concat(time(t, true)).Concat(time(t, false).Take(2)).ToArray();
                if (headersAddr.HasValue) { head.CopyTo(flash, headersAddr.Value + slot * 8); }
                var rec = new byte[a.RecordSize];
                if (type.IsIntervalArchive)
                {
                    foreach (var f in Model.ArchiveFields.OfType<ArchiveFieldDef4L>().Where(f => f.ArchiveType == type))
                    {
                        number(f.InternalType, Sample(ch, f.FieldOffset, t)).CopyTo(rec, f.FieldOffset);
                    }
                }
                else
                {
                    head.CopyTo(rec, 0);
                    if (type == ArchiveType.ErrorsLog) { rec[6] = (byte)(no % 32); rec[7] = (byte)(no % 2); }
                    else { rec[6] = 30; encode(BT.serialnumber, (no % 3).ToString()).CopyTo(rec, 8); }
                }
                rec.CopyTo(flash, recordsAddr + slot * a.RecordSize);
            }
        }

        private static byte[] slice(byte[] from, int start, int count)
        {
            var res = new byte[count];
            Array.Copy(from, start, res, 0, count);
            return res;
        }

        protected override Opcode answer(Packet request, List<byte> data)
        {
            int at = request.Data[0] | request.Data[1] << 8, count = request.Data[2];
            if (request.FunctionCode == Opcode.READ_RAM && count <= 64)
            {
                data.AddRange(slice(ram(), at, count));
            }
            else if (request.FunctionCode == Opcode.READ_FLASH && count <= Packet.MAX_PAGES)
            {
                writeArchives();
                data.AddRange(slice(flash, at * Packet.PAGE_SIZE, count * Packet.PAGE_SIZE));
            }
            else
            {
                throw new NotSupportedException();
            }
            return request.FunctionCode;
        }

        protected override ErrorCode? Write(int ch, int ord, string text)
        {
            var tag = Model.Tags.All.OfType<TagDef4L>().FirstOrDefault(t => t.Ordinal == ord && inChannel(t.ChannelDef, ch));
            int at = -1;
            var type = BT.FormattedLong;
            if (tag != null && tag.pAddress.HasValue)
            {
                at = address(tag, ch);
                type = tag.internalDataType;
            }
            else if (Model is TSPG741)
            {
                // СП-dependent parameters: written under the number of the scheme they belong to
                for (byte sp = 0; sp < TSPG741.DBParamAddrVP1.Length; sp++)
                {
                    foreach (var vp in new[] { "ВП1", "ВП2" })
                    {
                        if (TSPG741.GetMappedDBParamOrdinal(vp, sp) == ord) { at = TSPG741.GetMappedDBParamAddr(vp, sp); }
                    }
                }
            }
            if (at < 0) { return ErrorCode.InvalidOrdinalOrOverflow; }
            if (tag != null && !writable(tag)) { return ErrorCode.NotSettable; }
            if (type == BT.Date || type == BT.Time) { return setClock(tag.Name, text) ? (ErrorCode?)null : ErrorCode.WrongValue; }
            try
            {
                encode(type, text).CopyTo(flash, at);
                return null;
            }
            catch (Exception)
            {
                return ErrorCode.WrongValue;
            }
        }
    }

    /// <summary>
    /// 4M: parameters as text by channel and number (ТО 1024 and ДО 1025 are the clock), and
    /// archives by time.
    /// </summary>
    class Meter4M : Meter4
    {
        private static readonly ArchiveType[] archiveTypes =
            { ArchiveType.Hour, ArchiveType.Day, ArchiveType.Month, ArchiveType.Control, ArchiveType.ErrorsLog, ArchiveType.ParamsLog };

        public Meter4M(Meter model, byte nt) : base(model, nt) { }

        private TagDef4M find(int ch, int ord)
        {
            return Model.Tags.All.OfType<TagDef4M>().FirstOrDefault(t => t.Ordinal == ord && inChannel(t.ChannelDef, ch));
        }

        protected override Opcode answer(Packet request, List<byte> data)
        {
            var items = Packet.ParseTags(request.Data);
            if (request.FunctionCode == Opcode.READ)
            {
                foreach (var param in items.Select(x => (Tuple<int, int>)x.Value))
                {
                    var tag = find(param.Item1, param.Item2);
                    if (tag == null) { Packet.Put(data, Tag.Err, (byte)ErrorCode.InvalidOrdinalOrOverflow); }
                    else { Packet.PutText(data, read(tag, param.Item1)); }
                }
            }
            else if (request.FunctionCode == Opcode.READ_ARCHIVE)
            {
                var a = (byte[])items[0].Value;
                readArchive(a[3], archiveTypes[a[4]], a[5], (DateTime)items[1].Value, (DateTime?)items[2].Value ?? DateTime.MaxValue, data);
            }
            else
            {
                throw new NotSupportedException();
            }
            return Opcode.READ_RSP;
        }

        private string read(TagDef4M tag, int ch)
        {
            var now = Now;
            if (tag.Name == "ТО") { return now.ToString("HH-mm-ss"); }
            if (tag.Name == "ДО") { return now.ToString("dd-MM-yy"); }
            return writable(tag) ? storedValue(ch, tag.Ordinal) : Text(Sample(ch, tag.Ordinal, now));
        }

        private void readArchive(int ch, ArchiveType type, int count, DateTime start, DateTime end, List<byte> data)
        {
            var def = Model.Archives.FirstOrDefault(x => x.ArchiveType == type && inChannel(x.ChannelDef, ch));
            var newest = Newest(type);
            var t = Floor(type, start);
            if (t < start && type.IsServiceArchive) { t = Step(type, t, 1); }
            if (def == null) { t = DateTime.MaxValue; }
            else if (t < Step(type, newest, 1 - def.Capacity)) { t = Step(type, newest, 1 - def.Capacity); }
            var records = new List<byte>();
            for (int n = 0; t <= newest && t <= end && n < count; t = Step(type, t, 1), n++)
            {
                Packet.PutTime(records, t);
                if (type.IsServiceArchive) { Packet.PutText(records, logText(type, Number(type, t))); }
                foreach (var f in Model.ArchiveFields.OfType<ArchiveFieldDef4M>().Where(f => f.ArchiveType == type && f.ChannelDef == def.ChannelDef).OrderBy(f => f.FieldIndex))
                {
                    Packet.PutText(records, Text(Sample(ch, f.FieldIndex, t)));
                }
            }
            Packet.PutTime(data, t <= newest ? t : DateTime.MinValue);
            data.AddRange(records);
        }

        protected override ErrorCode? Write(int ch, int ord, string text)
        {
            var tag = find(ch, ord);
            if (tag == null) { return ErrorCode.InvalidOrdinalOrOverflow; }
            if (!writable(tag)) { return ErrorCode.NotSettable; }
            if (tag.Name == "ДО" || tag.Name == "ТО") { return setClock(tag.Name, text) ? (ErrorCode?)null : ErrorCode.WrongValue; }
            if (!isNumber(tag.ElementType, text)) { return ErrorCode.WrongValue; }
            stored[key(ch, ord)] = text;
            return null;
        }
    }
}
