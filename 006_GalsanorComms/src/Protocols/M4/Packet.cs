using System;
using System.Collections.Generic;
using System.Text;
using Galsanor.Meters;

namespace Galsanor.Comms.Protocols.M4
{
    /*
     * Кадры M4 (шина RS: семейства 4L и 4M) - кодек для M4Protocol и имитатора приборов.
     *   короткий:    10 NT FNC данные CS 16. CS = Galsanor4.Checksum8 по NT, FNC и данным. Длина
     *                данных задается функцией (запросы - RequestDataLength, ответ - тем, что спрошено).
     *   расширенный: 10 NT 90 ID ATTR LENмл LENст FNC данные CRCст CRCмл. LEN = 1 + длина данных,
     *                CRC = Meter.CRC16 по байтам от NT до конца данных. ID - номер запроса, ответ
     *                повторяет его; ATTR = 0. Данные - элементы "тег, длина (0..127), значение" (Tag).
     * Функции (Opcode; ответ на короткий запрос несет код запроса или REFUSE):
     *   SELECT      короткий: канал (0xFF - без канала), скорость/100 (2 байта) -> IDENT_LENGTH байтов
     *               идентификации: код модели (M4Protocol.ModelCode), версия, конфигурация (бит 3 - единицы СИ);
     *   READ_RAM    короткий: адрес (2 байта), число байтов (до 64) -> байты ОЗУ;
     *   READ_FLASH  короткий: страница (2 байта), число страниц (до MAX_PAGES) -> страницы по PAGE_SIZE байтов;
     *   REFUSE      короткий ответ-отказ: 1 байт ErrorCode;
     *   READ        расширенный: ParamNo... -> READ_RSP: на каждый OctetString (значение - текст) или Err;
     *   WRITE       расширенный: на каждый ParamNo, OctetString[, Flags: 1 - '*', 0 - '#'] -> WRITE_RSP:
     *               на каждый Ack или Err;
     *   READ_ARCHIVE расширенный: Archive, Time начала, Time конца (пустой - без конца) -> READ_RSP: Time
     *               следующей записи (пустой - ее нет), затем записи: Time (начало интервала или время
     *               события), OctetString на каждое значение.
     * Числа - младшим байтом вперед; время - ГГ ММ ДД чч мм сс (год от 2000); текст - кодировка 866.
     */
    public class Packet
    {
        public enum Opcode : byte
        {
            SELECT = 0x01,
            READ_RAM = 0x02,
            READ_FLASH = 0x03,
            REFUSE = 0x0F,
            READ = 0x11,
            WRITE = 0x12,
            READ_ARCHIVE = 0x13,
            READ_RSP = 0x21,
            WRITE_RSP = 0x22,
            EXT = 0x90
        }

        public enum Tag : byte
        {
            OctetString = 0x04,
            Ack = 0x46,
            Time = 0x49,
            /// <summary> номер параметра: канал (1 байт), номер (4 байта) </summary>
            ParamNo = 0x4A,
            Flags = 0x4B,
            /// <summary> архив: область, папка (2 байта), канал, M4ArchiveId, число записей (до 255) </summary>
            Archive = 0x4C,
            /// <summary> ошибка: 1 байт ErrorCode </summary>
            Err = 0x55
        }

        public const byte START = 0x10, END = 0x16;
        public const int IDENT_LENGTH = 3, PAGE_SIZE = 64, MAX_PAGES = 16;
        private static readonly Encoding cp866 = Encoding.GetEncoding(866);

        public byte NT;
        public Opcode FunctionCode;
        public bool Extended;
        public byte ID;
        public byte Attributes;
        public byte[] Data = new byte[0];

        public byte[] ToBytes()
        {
            var f = new List<byte> { START, NT };
            if (Extended)
            {
                int len = Data.Length + 1;
                f.AddRange(new[] { (byte)Opcode.EXT, ID, Attributes, (byte)len, (byte)(len >> 8), (byte)FunctionCode });
                f.AddRange(Data);
                ushort crc = 0;
                Meter.CRC16(ref crc, f.ToArray(), 1, f.Count - 1);
                f.Add((byte)(crc >> 8));
                f.Add((byte)crc);
            }
            else
            {
                f.Add((byte)FunctionCode);
                f.AddRange(Data);
                f.Add(Galsanor4.Checksum8(f.ToArray(), 1, f.Count - 1));
                f.Add(END);
            }
            return f.ToArray();
        }

        /// <summary> длина данных короткого запроса; -1 - такого запроса нет </summary>
        public static int RequestDataLength(Opcode fnc)
        {
            return fnc == Opcode.SELECT || fnc == Opcode.READ_RAM || fnc == Opcode.READ_FLASH ? 3 : -1;
        }

        /// <summary> FrameReader.Measure для кадров M4; shortDataLength - длина данных короткого кадра по функции </summary>
        public static int FrameLength(byte[] buf, int count, Func<Opcode, int> shortDataLength)
        {
            if (buf[0] != START) return -1;
            if (count < 3) return 0;
            int len;
            if (buf[2] == (byte)Opcode.EXT)
            {
                if (count < 7) return 0;
                len = 9 + (buf[5] | buf[6] << 8);
            }
            else
            {
                len = shortDataLength((Opcode)buf[2]);
                if (len < 0) return -1;
                len += 5;
            }
            return count < len ? 0 : len;
        }

        /// <summary> разбор кадра, выделенного FrameLength; checksumOk - сошлась ли контрольная сумма </summary>
        public static Packet Parse(byte[] frame, out bool checksumOk)
        {
            var p = new Packet { NT = frame[1], FunctionCode = (Opcode)frame[2] };
            if (p.FunctionCode == Opcode.EXT && frame.Length > 9)
            {
                p.Extended = true;
                p.ID = frame[3];
                p.Attributes = frame[4];
                p.FunctionCode = (Opcode)frame[7];
                p.Data = new byte[frame.Length - 10];
                Array.Copy(frame, 8, p.Data, 0, p.Data.Length);
                ushort crc = 0;
                Meter.CRC16(ref crc, frame, 1, frame.Length - 3);
                checksumOk = crc == (frame[frame.Length - 2] << 8 | frame[frame.Length - 1]);
            }
            else
            {
                p.Data = new byte[frame.Length - 5];
                Array.Copy(frame, 3, p.Data, 0, p.Data.Length);
                checksumOk = frame[frame.Length - 2] == Galsanor4.Checksum8(frame, 1, frame.Length - 3) && frame[frame.Length - 1] == END;
            }
            return p;
        }

        /// <summary>
        /// Элемент данных расширенного кадра с позиции i: parsed - текст (OctetString), (канал, номер)
        /// (ParamNo), время или null (Time), код (Err), иначе байты значения. Возвращает длину элемента.
        /// </summary>
        public static int ParseM4Tag(byte[] data, int i, out object parsed)
        {
            int len = data[i + 1];
            if (len > 127 || i + 2 + len > data.Length) throw new FormatException("некорректный элемент данных M4");
            var v = new byte[len];
            Array.Copy(data, i + 2, v, 0, len);
            switch ((Tag)data[i])
            {
                case Tag.OctetString: parsed = cp866.GetString(v); break;
                case Tag.ParamNo: parsed = Tuple.Create((int)v[0], v[1] | v[2] << 8 | v[3] << 16 | v[4] << 24); break;
                case Tag.Time: parsed = len == 0 ? null : (object)new DateTime(2000 + v[0], v[1], v[2], v[3], v[4], v[5]); break;
                case Tag.Err: parsed = v[0]; break;
                default: parsed = v; break;
            }
            return 2 + len;
        }

        /// <summary> все элементы данных расширенного кадра </summary>
        public static List<KeyValuePair<Tag, object>> ParseTags(byte[] data)
        {
            var res = new List<KeyValuePair<Tag, object>>();
            for (int i = 0; i < data.Length; )
            {
                object parsed;
                var tag = (Tag)data[i];
                i += ParseM4Tag(data, i, out parsed);
                res.Add(new KeyValuePair<Tag, object>(tag, parsed));
            }
            return res;
        }

        public static void Put(List<byte> to, Tag tag, params byte[] value)
        {
            to.Add((byte)tag);
            to.Add((byte)value.Length);
            to.AddRange(value);
        }

        public static void PutText(List<byte> to, string text)
        {
            Put(to, Tag.OctetString, cp866.GetBytes(text));
        }

        public static void PutParam(List<byte> to, int channel, int ordinal)
        {
            Put(to, Tag.ParamNo, (byte)channel, (byte)ordinal, (byte)(ordinal >> 8), (byte)(ordinal >> 16), (byte)(ordinal >> 24));
        }

        /// <summary> время (годы 2000..2255); DateTime.MinValue - пустой элемент </summary>
        public static void PutTime(List<byte> to, DateTime t)
        {
            if (t == DateTime.MinValue) { Put(to, Tag.Time); return; }
            if (t.Year < 2000) { t = new DateTime(2000, 1, 1); }
            if (t.Year > 2255) { t = new DateTime(2255, 12, 31, 23, 59, 59); }
            Put(to, Tag.Time, (byte)(t.Year - 2000), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second);
        }
    }
}
