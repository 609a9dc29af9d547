using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Galsanor.Meters
{
    /// <summary>
    /// Приборы шины СПСеть (текстовый протокол) - семейство 6.
    /// </summary>
    public abstract partial class Galsanor6 : Meter
    {
        /// <summary>
        /// Время записи архива из текста прибора: "дд-ММ-гг/чч:мм:сс" (год может быть из 4 цифр,
        /// секунды - отсутствовать, разделители - любые).
        /// </summary>
        public static DateTime TimeStringToDateTime(string time)
        {
            return ParseDateTime(time);
        }

        /// <summary>
        /// Время в тексте кадра: "дд-ММ-гг/чч:мм:сс".
        /// </summary>
        public static string DateTimeToTimeString(DateTime time)
        {
            return time.ToString("dd-MM-yy/HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Код функции кадра СПСеть (ответ несет код запроса).
        /// </summary>
        public enum Function : byte
        {
            ReadParams = 0x01,
            WriteParam = 0x02,
            ReadIndexParams = 0x03,
            ReadArchive = 0x04,
            ReadArchiveDescriptor = 0x05,
            ReadArchiveRecord = 0x06,
            ReadClock = 0x07,
            WriteClock = 0x08,
            Identify = 0x09,
            ReadParamDirect = 0x0A
        }

        /// <summary>
        /// Кадр СПСеть:
        /// DLE SOH [DAD SAD] DLE ISI FNC DataHead DLE STX тело DLE ETX CRC(ст) CRC(мл).
        /// Байт DLE (0x10) внутри кадра передается дважды. CRC (Meter.CRC16) считается по байтам
        /// от DAD (после DLE SOH) до DLE ETX включительно. DataHead и тело - текст в кодировке 866;
        /// в теле каждое поле начинается с HT (0x09), каждая запись кончается FF (0x0C).
        /// Кодек кадра для протокола (SPBusPacket) и имитатора приборов.
        /// </summary>
        public class Packet
        {
            public const byte DLE = 0x10, SOH = 0x01, STX = 0x02, ETX = 0x03, ISI = 0x1F, HT = 0x09, FF = 0x0C;

            public byte? DAD;
            public byte? SAD;
            public Function Func;
            public string DataHead = "";
            public List<Record> Records = new List<Record>();

            public sealed class Record
            {
                public string[] Fields;
                public int FieldCount { get { return Fields.Length; } }
            }

            /// <summary>
            /// Позиция пары байтов b1 b2 в buf[start, start+len) или -1; удвоенные DLE пропускаются.
            /// </summary>
            public static int FindMarker(byte[] buf, int start, int len, byte b1, byte b2)
            {
                for (int i = start; i < start + len - 1; i++)
                {
                    if (buf[i] == b1 && buf[i + 1] == b2) return i;
                    if (buf[i] == DLE && buf[i + 1] == DLE) i++;
                }
                return -1;
            }

            /// <summary>
            /// Разбор кадра, начинающегося в buf не раньше start (CRC не проверяется).
            /// </summary>
            public static Packet Parse(byte[] buf, int start)
            {
                var pkt = new Packet();
                pkt.read(buf, start);
                return pkt;
            }

            protected void read(byte[] buf, int start)
            {
                int soh = FindMarker(buf, start, buf.Length - start, DLE, SOH);
                int isi = soh < 0 ? -1 : FindMarker(buf, soh + 2, buf.Length - soh - 2, DLE, ISI);
                int stx = isi < 0 ? -1 : FindMarker(buf, isi + 2, buf.Length - isi - 2, DLE, STX);
                int etx = stx < 0 ? -1 : FindMarker(buf, stx + 2, buf.Length - stx - 2, DLE, ETX);
                if (etx < 0 || stx - isi < 3)
                    throw new FormatException("некорректный кадр СПСеть");
                var addr = unstuff(buf, soh + 2, isi);
                if (addr.Length >= 2)
                {
                    DAD = addr[0];
                    SAD = addr[1];
                }
                var head = unstuff(buf, isi + 2, stx);
                Func = (Function)head[0];
                var cp866 = Encoding.GetEncoding(866);
                DataHead = cp866.GetString(head, 1, head.Length - 1);
                var records = cp866.GetString(unstuff(buf, stx + 2, etx)).Split((char)FF);
                // после последнего FF записей нет
                foreach (var rec in records.Take(records.Length - 1))
                    Records.Add(new Record { Fields = rec.Split((char)HT).Skip(1).ToArray() });
            }

            /// <summary>
            /// Тело кадра текстом: каждое поле с HT впереди, каждая запись с FF в конце.
            /// </summary>
            public string Body
            {
                get { return string.Concat(Records.Select(r => string.Concat(r.Fields.Select(f => (char)HT + f)) + (char)FF)); }
            }

            public byte[] ToBytes()
            {
                var cp866 = Encoding.GetEncoding(866);
                var f = new List<byte> { DLE, SOH };
                if (DAD.HasValue)
                    stuff(f, new[] { DAD.Value, SAD ?? 0 });
                f.AddRange(new[] { DLE, ISI });
                stuff(f, new[] { (byte)Func }.Concat(cp866.GetBytes(DataHead)));
                f.AddRange(new[] { DLE, STX });
                stuff(f, cp866.GetBytes(Body));
                f.AddRange(new[] { DLE, ETX });
                ushort crc = 0;
                Meter.CRC16(ref crc, f.ToArray(), 2, f.Count - 2);
                f.Add((byte)(crc >> 8));
                f.Add((byte)crc);
                return f.ToArray();
            }

            /// <summary>
            /// Длина кадра, начинающегося в buf[0], из count принятых байтов: 0 - кадр не полон,
            /// -1 - здесь кадр не начинается (для Comms.Protocols.FrameReader).
            /// </summary>
            public static int FrameLength(byte[] buf, int count)
            {
                if (buf[0] != DLE || (count > 1 && buf[1] != SOH)) return -1;
                int etx = FindMarker(buf, 2, count - 2, DLE, ETX);
                return etx < 0 || count < etx + 4 ? 0 : etx + 4;
            }

            public static bool CrcOk(byte[] frame)
            {
                ushort crc = 0;
                Meter.CRC16(ref crc, frame, 2, frame.Length - 4);
                return crc == (frame[frame.Length - 2] << 8 | frame[frame.Length - 1]);
            }

            private static void stuff(List<byte> to, IEnumerable<byte> bytes)
            {
                foreach (var b in bytes)
                {
                    to.Add(b);
                    if (b == DLE) to.Add(DLE);
                }
            }

            private static byte[] unstuff(byte[] buf, int from, int to)
            {
                var res = new List<byte>(to - from);
                for (int i = from; i < to; i++)
                {
                    res.Add(buf[i]);
                    if (buf[i] == DLE && i + 1 < to && buf[i + 1] == DLE) i++;
                }
                return res.ToArray();
            }
        }
    }
}
