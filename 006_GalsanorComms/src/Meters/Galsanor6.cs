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
        /// </summary>
        public sealed class Packet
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
                int soh = FindMarker(buf, start, buf.Length - start, DLE, SOH);
                int isi = soh < 0 ? -1 : FindMarker(buf, soh + 2, buf.Length - soh - 2, DLE, ISI);
                int stx = isi < 0 ? -1 : FindMarker(buf, isi + 2, buf.Length - isi - 2, DLE, STX);
                int etx = stx < 0 ? -1 : FindMarker(buf, stx + 2, buf.Length - stx - 2, DLE, ETX);
                if (etx < 0 || stx - isi < 3)
                    throw new FormatException("некорректный кадр СПСеть");
                var pkt = new Packet();
                var addr = unstuff(buf, soh + 2, isi);
                if (addr.Length >= 2)
                {
                    pkt.DAD = addr[0];
                    pkt.SAD = addr[1];
                }
                var head = unstuff(buf, isi + 2, stx);
                pkt.Func = (Function)head[0];
                var cp866 = Encoding.GetEncoding(866);
                pkt.DataHead = cp866.GetString(head, 1, head.Length - 1);
                var records = cp866.GetString(unstuff(buf, stx + 2, etx)).Split((char)FF);
                // после последнего FF записей нет
                foreach (var rec in records.Take(records.Length - 1))
                    pkt.Records.Add(new Record { Fields = rec.Split((char)HT).Skip(1).ToArray() });
                return pkt;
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
