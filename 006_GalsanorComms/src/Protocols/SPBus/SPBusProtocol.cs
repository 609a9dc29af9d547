using System;
using System.Collections.Generic;
using System.Linq;
using Galsanor.Comms.Connections;
using Galsanor.Meters;
using Function = Galsanor.Meters.Galsanor6.Function;
using Record = Galsanor.Meters.Galsanor6.Packet.Record;

namespace Galsanor.Comms.Protocols.SPBus
{
    /*
     * Протокол шины СПСеть (семейство 6), кадры Galsanor6.Packet. DataHead - номер запроса (S0..S99),
     * ответ повторяет его и функцию. В режиме без адресов кадры идут без DAD и SAD. Тела (записи из
     * полей; время - "дд-ММ-гг/чч:мм:сс"):
     *   ReadParams            [канал, номер]...             -> на каждый [значение, единицы]
     *   ReadIndexParams       [канал, номер, индекс, число] -> на каждый элемент [значение, единицы]
     *   WriteParam            [канал, номер, индекс (-1 - без индекса), значение] -> [итог: "" - принято, иначе текст ошибки]
     *   ReadArchive           [канал, номер], [начало], [конец] -> те же три записи, затем строки
     *                         [значение, единицы, время] от новых к старым (и по одной соседней за границами)
     *   ReadArchiveDescriptor [0, номер] -> [0, номер], [названия полей строки] или [текст ошибки с '?']
     *   ReadArchiveRecord     [0, номер], [время] -> [0, номер], затем, если запись есть: [время записи,
     *                         время предыдущей ("" - нет)], [поля записи]
     *   ReadClock -> [время];  WriteClock [время] -> [итог];  Identify -> [модель (Caption)]
     *   ReadParamDirect       без адресов, к адаптеру: [номер] -> [текст] (параметр 3: "NT = nn" -
     *                         сетевой номер адаптера nn).
     * Значение с '?' в конце - недостоверное.
     */
    public class SPBusProtocol : Protocol
    {
        private readonly bool addressLessMode;

        public SPBusProtocol(bool addressLessMode)
        {
            this.addressLessMode = addressLessMode;
        }

        public override void CheckMeterType(byte? srcNT, byte dstNT, Meter meter)
        {
            if (DetectDevice(srcNT ?? 0, dstNT) != meter) { throw wrongMeter(dstNT, meter); }
        }

        /// <summary> запрос и ответ на него (noReply - ответа не ждать, вернуть null) </summary>
        public SPBusPacket DoRequest(SPBusPacket request, bool noReply)
        {
            if (addressLessMode) { request.DAD = request.SAD = null; }
            send(request.ToBytes());
            if (noReply) { return null; }
            var frame = receive(Galsanor6.Packet.FrameLength);
            if (!Galsanor6.Packet.CrcOk(frame)) { throw crcError(); }
            SPBusPacket reply;
            try
            {
                reply = SPBusPacket.FromFrame(frame);
            }
            catch (Exception ex)
            {
                throw replyError(ex.Message);
            }
            if (reply.Func != request.Func || reply.DataHead != request.DataHead) { throw replyError("функция или номер запроса"); }
            raise(ProtoEvent.PacketReceived);
            return reply;
        }

        private List<Record> request(int src, int dst, string seq, Function func, params string[][] records)
        {
            return DoRequest(SPBusPacket.Build(src, dst, seq, func, records), false).Records;
        }

        private static string field(List<Record> records, int record, int field)
        {
            return records.Count > record && records[record].FieldCount > field ? records[record].Fields[field] : "";
        }

        /// <summary> прямой запрос параметра адаптера шины </summary>
        public string RequestParamDirect(int ordinal)
        {
            var pkt = SPBusPacket.Build(0, 0, "", Function.ReadParamDirect, SPBusPacket.Fields(ordinal));
            pkt.DAD = pkt.SAD = null;
            return field(DoRequest(pkt, false).Records, 0, 0);
        }

        public void readTags(int src, byte dst, string seq, int[] ch, int[] ord, out string[] data, out string[] eu)
        {
            var records = request(src, dst, seq, Function.ReadParams, ch.Select((c, i) => SPBusPacket.Fields(c, ord[i])).ToArray());
            values(records, ch.Length, out data, out eu);
        }

        public void readIndexTags(int src, byte dst, string seq, int ch, int ord, int firstIndex, int count, out string[] data, out string[] eu)
        {
            var records = request(src, dst, seq, Function.ReadIndexParams, SPBusPacket.Fields(ch, ord, firstIndex, count));
            values(records, count, out data, out eu);
        }

        private void values(List<Record> records, int count, out string[] data, out string[] eu)
        {
            if (records.Count != count || records.Any(r => r.FieldCount < 2)) { throw replyError("число значений " + records.Count); }
            data = records.Select(r => r.Fields[0]).ToArray();
            eu = records.Select(r => r.Fields[1]).ToArray();
        }

        /// <summary> запись параметра; "" - принято, иначе текст ошибки прибора </summary>
        public string writeTag(int src, byte dst, string seq, int ch, int ord, int index, string value, bool noReply)
        {
            var reply = DoRequest(SPBusPacket.Build(src, dst, seq, Function.WriteParam, SPBusPacket.Fields(ch, ord, index, value)), noReply);
            return reply == null ? "" : field(reply.Records, 0, 0);
        }

        /// <summary> запись архива-таблицы на время at или ближайшая раньше; null - такой нет </summary>
        public string[] readArchiveRecord(int src, byte dst, string seq, int ord, DateTime at, out DateTime recTime, out DateTime prevPtr)
        {
            var records = request(src, dst, seq, Function.ReadArchiveRecord, SPBusPacket.Fields(0, ord), SPBusPacket.Fields(at));
            recTime = prevPtr = DateTime.MinValue;
            if (records.Count < 3) { return null; }
            recTime = Galsanor6.TimeStringToDateTime(records[1].Fields[0]);
            string prev = field(records, 1, 1);
            if (prev != "") { prevPtr = Galsanor6.TimeStringToDateTime(prev); }
            return records[2].Fields;
        }

        public DateTime GetDeviceClock(Meter meter, byte src, byte dst)
        {
            return Galsanor6.TimeStringToDateTime(field(request(src, dst, "", Function.ReadClock), 0, 0));
        }

        public bool WriteRTC(int src, byte dst, DateTime time)
        {
            return field(request(src, dst, "", Function.WriteClock, SPBusPacket.Fields(time)), 0, 0) == "";
        }

        /// <summary> модель прибора с адресом dst (-1 - любого); null - незнакомая </summary>
        public Galsanor6 DetectDevice(int src, int dst)
        {
            string model = field(request(src, dst, "", Function.Identify), 0, 0);
            return Meter.SupportedMeters.OfType<Galsanor6>().FirstOrDefault(m => m.Caption == model);
        }

        /// <summary> проверка связи с адаптером; результат - скорость линии (бит/с, 0 - не последовательная) </summary>
        public int MEKHandshake()
        {
            RequestParamDirect(3);
            var serial = connection as SerialConnection;
            return serial != null ? (int)serial.BaudRate : 0;
        }

        public void HangupModem()
        {
            var modem = connection as ModemConnection;
            if (modem != null) { modem.Hangup(); }
        }
    }
}
