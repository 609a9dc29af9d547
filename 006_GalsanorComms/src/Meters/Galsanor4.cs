using System;
using System.Collections.Generic;
using System.Text;

namespace Galsanor.Meters
{
    /// <summary>
    /// Приборы шины RS (кадры M4): семейства 4L и 4M.
    /// </summary>
    public abstract class Galsanor4 : Meter
    {
        private static readonly string[] gasPressureUnits = { "кгс/см2", "МПа", "кПа", "бар" };
        // код "ЕИ" тепловычислителя: единицы давления [P] и тепла [Q]
        private static readonly string[,] heatUnits = { { "кг/см2", "Гкал" }, { "МПа", "ГДж" }, { "бар", "MWh" } };

        /// <summary>
        /// Контрольная сумма короткого кадра M4: дополнение суммы байтов до 0xFF.
        /// </summary>
        public static byte Checksum8(byte[] buf, int start, int count)
        {
            byte sum = 0;
            for (int i = start; i < start + count; i++)
                sum += buf[i];
            return (byte)~sum;
        }

        /// <summary>
        /// Единицы давления газа по коду 0..3.
        /// </summary>
        public static string getGasPressureUnits(int code)
        {
            return gasPressureUnits[code & 3];
        }

        /// <summary>
        /// Единицы для "[P]"-подобного обозначения по словарю прибора; иначе - само обозначение.
        /// </summary>
        public static string getEU(Dictionary<string, string> dict, string euValue)
        {
            string eu;
            if (dict != null && euValue != null && dict.TryGetValue(euValue, out eu))
                return eu;
            return euValue;
        }

        /// <summary>
        /// Время прибора из параметров даты ("дд-ММ-гг") и времени ("чч-мм-сс").
        /// </summary>
        public static DateTime CombineDateTime(string date, string time)
        {
            return ParseDateTime(date + " " + time);
        }

        /// <summary>
        /// Словарь единиц по прочитанным тегам единиц (ImportantTag.EU): тег "ЕИ" (код 0..2)
        /// дает [P] и [Q] тепловычислителя, тег с именем-обозначением ("[P1]") - единицы давления газа.
        /// </summary>
        public Dictionary<string, string> BuildEUDict(DataTag[] tags)
        {
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var tag in tags)
            {
                int code;
                if (!int.TryParse(Convert.ToString(tag.Value), out code)) code = 0;
                if (tag.Name == "ЕИ")
                {
                    if (code < 0 || code > 2) code = 0;
                    dict["[P]"] = heatUnits[code, 0];
                    dict["[Q]"] = heatUnits[code, 1];
                }
                else
                {
                    dict[tag.Name] = getGasPressureUnits(code);
                }
            }
            return dict;
        }
    }

    /// <summary>
    /// Семейство 4L: параметры читаются из ОЗУ и флэш-памяти прибора по адресам.
    /// </summary>
    public abstract partial class Galsanor4L : Galsanor4
    {
        /// <summary>
        /// Кодировки значений в памяти прибора (многобайтовые числа - младшим байтом вперед).
        /// </summary>
        public enum BinaryType
        {
            /// <summary> 8 байт текста (ASCII, дополнен пробелами или нулями) -> string </summary>
            serialnumber,
            /// <summary> запись журнала НС, 8 байт: 16, ГГ ММ ДД чч мм, номер НС, 1/0 (начало/конец) -> "НС05+" </summary>
            ServiceArchiveType,
            /// <summary> запись журнала изменений, 16 байт: 16, ГГ ММ ДД чч мм, номер параметра (2 байта), 8 байт текста нового значения -> "020=5" </summary>
            modification,
            /// <summary> 4 байта, float IEEE 754 -> float </summary>
            FormattedLong,
            /// <summary> 4 байта целого без знака -> double; к нему добавляется дробная часть FormattedLong из ОЗУ </summary>
            _UnsignedLongWithRAMAddon,
            /// <summary> 1 байт -> byte </summary>
            UnsignedChar,
            /// <summary> 3 байта ГГ ММ ДД (год от 2000) -> "дд-ММ-гг" </summary>
            Date,
            /// <summary> 3 байта чч мм сс -> "чч-мм-сс" </summary>
            Time
        }

        /// <summary>
        /// Поле записи интервального архива.
        /// </summary>
        public struct SyncRecordField
        {
            public int offset;
            public BinaryType binType;
        }

        public static int SizeOf(BinaryType type)
        {
            switch (type)
            {
                case BinaryType.serialnumber: return 8;
                case BinaryType.ServiceArchiveType: return 8;
                case BinaryType.modification: return 16;
                case BinaryType.FormattedLong: return 4;
                case BinaryType._UnsignedLongWithRAMAddon: return 4;
                case BinaryType.UnsignedChar: return 1;
                case BinaryType.Date: return 3;
                case BinaryType.Time: return 3;
            }
            throw new ArgumentException("неизвестный тип " + type);
        }

        public static object GetValue(BinaryType type, byte[] buf, int offset)
        {
            switch (type)
            {
                case BinaryType.serialnumber:
                    return text(buf, offset, 8);
                case BinaryType.ServiceArchiveType:
                    return "НС" + buf[offset + 6].ToString("00") + (buf[offset + 7] != 0 ? "+" : "-");
                case BinaryType.modification:
                    return BitConverter.ToUInt16(littleEndian(buf, offset + 6, 2), 0).ToString("000") + "=" + text(buf, offset + 8, 8);
                case BinaryType.FormattedLong:
                    return BitConverter.ToSingle(littleEndian(buf, offset, 4), 0);
                case BinaryType._UnsignedLongWithRAMAddon:
                    return (double)BitConverter.ToUInt32(littleEndian(buf, offset, 4), 0);
                case BinaryType.UnsignedChar:
                    return buf[offset];
                case BinaryType.Date:
                    return string.Format("{0:00}-{1:00}-{2:00}", buf[offset + 2], buf[offset + 1], buf[offset]);
                case BinaryType.Time:
                    return string.Format("{0:00}-{1:00}-{2:00}", buf[offset], buf[offset + 1], buf[offset + 2]);
            }
            throw new ArgumentException("неизвестный тип " + type);
        }

        private static string text(byte[] buf, int offset, int count)
        {
            return Encoding.ASCII.GetString(buf, offset, count).TrimEnd(' ', '\0');
        }

        private static byte[] littleEndian(byte[] buf, int offset, int count)
        {
            var b = new byte[count];
            Array.Copy(buf, offset, b, 0, count);
            if (!BitConverter.IsLittleEndian) Array.Reverse(b);
            return b;
        }
    }

    /// <summary>
    /// Семейство 4M: параметры читаются по номеру канала и параметра, архивы - по времени.
    /// </summary>
    public abstract partial class Galsanor4M : Galsanor4
    {
    }
}
