/*
 * Implements meter exchanges over the M4 bus. Public operations build request bytes and pass them
 * to one of two exchange overloads: short frames with a fixed reply length, or extended frames
 * carrying an ID and tagged items. Both overloads end in the Packet-level exchange, which sends
 * the request, receives a frame sized by Packet.FrameLength, and checks the checksum and NT. A
 * session starts with SelectDeviceAndChannel, which switches a serial line to the target rate and
 * remembers the starting rate so ResetInternalBusState can restore it. packetId advances on every
 * extended request so each reply can be matched to its request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsanor.Comms.Connections;
using Galsanor.Meters;
using Opcode = Galsanor.Comms.Protocols.M4.Packet.Opcode;
using Tag = Galsanor.Comms.Protocols.M4.Packet.Tag;

namespace Galsanor.Comms.Protocols.M4
{
    /// <summary>
    /// Протокол шины RS (кадры M4, см. Packet): 4L - чтение ОЗУ и флэш-памяти, запись параметров;
    /// 4M - чтение и запись параметров по каналу и номеру, архивы по времени.
    /// </summary>
    public class M4Protocol : Protocol
    {
        private readonly BaudRate targetBaudRate;
        /// <summary>
        /// This is set only on the first switch and cleared by ResetInternalBusState.
        /// </summary>
        private BaudRate? initialBaudRate;
        /// <summary>
        /// As a byte, it wraps from 255 back to 0.
        /// </summary>
        private byte packetId;

        public M4Protocol(BaudRate targetBaudRate)
        {
            this.targetBaudRate = targetBaudRate;
        }

        /// <summary> код модели в идентификации прибора </summary>
        public static byte ModelCode(Meter meter)
        {
            // The code is the meter's position in SupportedMeters. A meter missing from that list
            // gives -1, which becomes 255 in an unchecked context.
            return (byte)Array.IndexOf(Meter.SupportedMeters.ToArray(), meter);
        }

        /// <summary>
        /// После ошибки обмена: линия возвращается на начальную скорость (прибор ждет SELECT на ней).
        /// </summary>
        public void ResetInternalBusState()
        {
            var serial = connection as SerialConnection;
            // The rate is restored only when a switch was recorded. The field is cleared in every
            // case, so the next select records the rate afresh.
            if (serial != null && initialBaudRate.HasValue) { serial.BaudRate = initialBaudRate.Value; }
            initialBaudRate = null;
        }

        public override void CheckMeterType(byte? srcNT, byte dstNT, Meter meter)
        {
            // The first byte of the identification reply must equal the model code; otherwise
            // wrongMeter is thrown.
            if (SelectDeviceAndChannel((Galsanor4)meter, dstNT, null)[0] != ModelCode(meter)) { throw wrongMeter(dstNT, meter); }
        }

        /// <summary>
        /// Начало сеанса: идентификация прибора; после ответа последовательная линия переходит на
        /// целевую скорость шины.
        /// </summary>
        public byte[] SelectDeviceAndChannel(Galsanor4 meter, byte nt, byte? ch)
        {
            // The speed is sent in hundreds of baud, low byte first. For example, 57600 gives 576
            // = 0x240, sent as 0x40 then 0x02. A null channel is sent as 0xFF.
            int speed = (int)targetBaudRate / 100;
            var ident = exchange(nt, Opcode.SELECT, new byte[] { ch ?? 0xFF, (byte)speed, (byte)(speed >> 8) }, Packet.IDENT_LENGTH);
            var serial = connection as SerialConnection;
            // The rate switches only after a successful reply, only on a serial connection, and
            // only when the target is non-zero and differs from the current rate.
            if (serial != null && targetBaudRate != 0 && serial.BaudRate != targetBaudRate)
            {
                // Repeated selects keep the first recorded rate, so a reset returns to the line's
                // true starting rate.
                if (initialBaudRate == null) { initialBaudRate = serial.BaudRate; }
                serial.BaudRate = targetBaudRate;
            }
            return ident;
        }

        public byte[] ReadRAM(Galsanor4L meter, byte nt, int addr, int count)
        {
            // The address takes two bytes, low first, and count takes one byte. The reply must be
            // exactly count bytes long.
            return exchange(nt, Opcode.READ_RAM, new byte[] { (byte)addr, (byte)(addr >> 8), (byte)count }, count);
        }

        public byte[] ReadFlashPages(Galsanor4L meter, byte nt, int page, int count)
        {
            return exchange(nt, Opcode.READ_FLASH, new byte[] { (byte)page, (byte)(page >> 8), (byte)count }, count * Packet.PAGE_SIZE);
        }

        /// <summary> count байтов флэш-памяти с addr (запросами до MAX_PAGES страниц) </summary>
        public byte[] ReadFlashBytes(Galsanor4L meter, byte nt, int addr, int count)
        {
            var res = new byte[count];
            // Pages are read in chunks of up to MAX_PAGES. For example, with 64-byte pages, addr
            // 520 and count 16 both fall on page 8. Then from = 520 and to = 536, so 16 bytes are
            // copied from offset 8 of the chunk into res[0].
            int last = (addr + count - 1) / Packet.PAGE_SIZE;
            for (int page = addr / Packet.PAGE_SIZE; page <= last; page += Packet.MAX_PAGES)
            {
                int n = Math.Min(Packet.MAX_PAGES, last - page + 1);
                var b = ReadFlashPages(meter, nt, page, n);
                // from and to clip each chunk to the requested range. Only the first and last
                // chunks are copied partially.
                int from = Math.Max(addr, page * Packet.PAGE_SIZE);
                int to = Math.Min(addr + count, (page + n) * Packet.PAGE_SIZE);
                Array.Copy(b, from - page * Packet.PAGE_SIZE, res, from - addr, to - from);
            }
            return res;
        }

        /// <summary> запись параметра 4L; null - принято </summary>
        public ErrorCode? WriteParameterL4(Galsanor4L meter, byte nt, byte ch, int ordinal, string value, bool? oper)
        {
            // The write is a single item; the reply byte is cast to ErrorCode, and null means the
            // meter accepted the value.
            return (ErrorCode?)writeParams(nt, new[] { new TagWriteData { channel = ch, ordinal = ordinal, value = value, oper = oper } })[0];
        }

        /// <summary> запись параметров 4M; на каждый null - принято, иначе ErrorCode </summary>
        public byte?[] WriteParamsM4(Galsanor4M meter, byte nt, TagWriteData[] data)
        {
            return writeParams(nt, data);
        }

        private byte?[] writeParams(byte nt, TagWriteData[] data)
        {
            var req = new List<byte>();
            foreach (var d in data)
            {
                // Each item consists of the parameter address, the text value and, when oper is
                // set, a Flags byte of 1 or 0.
                Packet.PutParam(req, d.channel, d.ordinal);
                Packet.PutText(req, d.value);
                if (d.oper.HasValue) { Packet.Put(req, Tag.Flags, (byte)(d.oper.Value ? 1 : 0)); }
            }
            // The reply must contain exactly one item per written parameter.
            var items = exchange(nt, Opcode.WRITE, req, Opcode.WRITE_RSP, data.Length);
            // Ack maps to null, Err maps to its code byte, and any other tag throws.
            return items.Select(x => x.Key == Tag.Ack ? null : x.Key == Tag.Err ? (byte?)x.Value : throw replyError("результат записи")).ToArray();
        }

        /// <summary> значения (текст) параметров 4M; notFilled - прибор не дал значения (оно null) </summary>
        public object[] readTagsM4(Galsanor4M meter, byte nt, int[] ch, int[] ord, out bool[] notFilled)
        {
            var req = new List<byte>();
            for (int i = 0; i < ch.Length; i++) { Packet.PutParam(req, ch[i], ord[i]); }
            var items = exchange(nt, Opcode.READ, req, Opcode.READ_RSP, ch.Length);
            // An item other than OctetString marks the value as not filled, and its value is
            // returned as null.
            notFilled = items.Select(x => x.Key != Tag.OctetString).ToArray();
            return items.Select(x => x.Key == Tag.OctetString ? x.Value : null).ToArray();
        }

        /// <summary>
        /// До count записей архива 4M с начала интервала, в который попадает start, по end (MinValue -
        /// без конца), по возрастанию времени; next - время следующей записи или MinValue.
        /// </summary>
        public void readArchiveM4(Galsanor4M meter, byte nt, byte area, ushort folder, byte ch, M4ArchiveId id,
            DateTime start, DateTime end, int count, out M4ArchiveRecord[] records, out DateTime next)
        {
            var req = new List<byte>();
            // The record count is capped at 255 so it fits in one byte. The folder is sent in two
            // bytes, low first.
            Packet.Put(req, Tag.Archive, area, (byte)folder, (byte)(folder >> 8), ch, (byte)id, (byte)Math.Min(count, 255));
            Packet.PutTime(req, start);
            Packet.PutTime(req, end);
            // Passing -1 accepts any number of items.
            var items = exchange(nt, Opcode.READ_ARCHIVE, req, Opcode.READ_RSP, -1);
            if (items.Count == 0 || items[0].Key != Tag.Time) { throw replyError("ответ на запрос архива"); }
            // The first item must be a Time giving the next record's time; a null value becomes
            // MinValue.
            next = (DateTime?)items[0].Value ?? DateTime.MinValue;
            var recs = new List<M4ArchiveRecord>();
            var values = new List<object>();
            // A Time item opens a record, and the OctetStrings after it are that record's values.
            // A value arriving before any record, or a null or foreign tag, throws.
            foreach (var item in items.Skip(1))
            {
                if (item.Key == Tag.OctetString && recs.Count > 0) { values.Add(item.Value); continue; }
                if (item.Key != Tag.Time || item.Value == null) { throw replyError("запись архива"); }
                // The previous record's values are stored when the next Time arrives. The last
                // record gets its values after the loop.
                if (recs.Count > 0) { recs[recs.Count - 1].values = values.ToArray(); }
                values.Clear();
                var t = (DateTime)item.Value;
                // For Day and Month ids, dt stays MinValue and only intervalMark keeps the reply
                // time. For other ids both fields get that time.
                bool byRDRH = id == M4ArchiveId.Day || id == M4ArchiveId.Month;
                recs.Add(new M4ArchiveRecord { intervalMark = t, dt = byRDRH ? DateTime.MinValue : t });
            }
            if (recs.Count > 0) { recs[recs.Count - 1].values = values.ToArray(); }
            records = recs.ToArray();
        }

        // короткий запрос - данные ответа длиной replyLength
        private byte[] exchange(byte nt, Opcode fnc, byte[] data, int replyLength)
        {
            var reply = exchange(new Packet { NT = nt, FunctionCode = fnc, Data = data },
                op => op == Opcode.REFUSE ? 1 : replyLength);
            // Both extended replies and replies to a function other than the request or REFUSE are
            // rejected.
            if (reply.Extended || (reply.FunctionCode != fnc && reply.FunctionCode != Opcode.REFUSE)) { throw replyError("функция " + reply.FunctionCode); }
            if (reply.FunctionCode == Opcode.REFUSE)
            {
                throw new ECommException(ExcSeverity.Hardwear, CommError.ProtocolError, "прибор отказал в запросе: " + (ErrorCode)reply.Data[0]);
            }
            return reply.Data;
        }

        // расширенный запрос - элементы ответа (count элементов, если count >= 0)
        private List<KeyValuePair<Tag, object>> exchange(byte nt, Opcode fnc, List<byte> payload, Opcode rsp, int count)
        {
            // The ID is incremented before use, so the first extended request carries ID 1.
            var id = ++packetId;
            var reply = exchange(new Packet { NT = nt, Extended = true, ID = id, FunctionCode = fnc, Data = payload.ToArray() }, op => -1);
            // The reply must be extended, echo the same ID and use the expected response opcode.
            if (!reply.Extended || reply.ID != id || reply.FunctionCode != rsp) { throw replyError("функция " + reply.FunctionCode); }
            List<KeyValuePair<Tag, object>> items;
            try
            {
                items = Packet.ParseTags(reply.Data);
            }
            catch (Exception ex)
            {
                // A parse failure is reported as a reply error carrying the parser's message.
                throw replyError(ex.Message);
            }
            if (count >= 0 && items.Count != count) { throw replyError("число элементов " + items.Count); }
            return items;
        }

        private Packet exchange(Packet request, Func<Opcode, int> shortDataLength)
        {
            send(request.ToBytes());
            // FrameLength serves as the measure, so receive gets exactly one whole frame.
            var frame = receive((buf, n) => Packet.FrameLength(buf, n, shortDataLength));
            bool checksumOk;
            var reply = Packet.Parse(frame, out checksumOk);
            // The checksum is checked before NT, so a corrupted frame reports a checksum error,
            // not a wrong address.
            if (!checksumOk) { throw crcError(); }
            if (reply.NT != request.NT) { throw replyError("NT=" + reply.NT); }
            // PacketReceived is raised only after both checks pass.
            raise(ProtoEvent.PacketReceived);
            return reply;
        }
    }
}
