using System;
using System.Globalization;
using System.Linq;
using Galsanor.Meters;

namespace Galsanor.Comms.Protocols.SPBus
{
    /// <summary>
    /// Кадр СПСеть в запросах и ответах SPBusProtocol; кодек - Galsanor6.Packet.
    /// </summary>
    public class SPBusPacket : Galsanor6.Packet
    {
        /// <summary> длина принятого кадра в 16-битных словах </summary>
        public int Length { get; private set; }

        /// <summary> поле данных: тело кадра текстом </summary>
        public string DataField { get { return Body; } }

        public static SPBusPacket Build(int src, int dst, string seq, Galsanor6.Function func, params string[][] records)
        {
            var pkt = new SPBusPacket { DAD = (byte)dst, SAD = (byte)src, Func = func, DataHead = seq };
            pkt.Records.AddRange(records.Select(r => new Record { Fields = r }));
            return pkt;
        }

        /// <summary> поля записи из значений (числа - с точкой) </summary>
        public static string[] Fields(params object[] values)
        {
            return values.Select(v => v is DateTime ? Galsanor6.DateTimeToTimeString((DateTime)v) : Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray();
        }

        public static SPBusPacket BuildReadArchivePacket(int src, byte dst, string seq, int ch, int ord, DateTime start, DateTime end)
        {
            return Build(src, dst, seq, Galsanor6.Function.ReadArchive, Fields(ch, ord), Fields(start), Fields(end));
        }

        public static SPBusPacket BuildReadArchiveDescriptorPacket(int src, byte dst, string seq, int ord)
        {
            return Build(src, dst, seq, Galsanor6.Function.ReadArchiveDescriptor, Fields(0, ord));
        }

        internal static SPBusPacket FromFrame(byte[] frame)
        {
            var pkt = new SPBusPacket { Length = (frame.Length + 1) / 2 };
            pkt.read(frame, 0);
            return pkt;
        }
    }
}
