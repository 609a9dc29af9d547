using System;

namespace Galsanor.Meters
{
    /*
     * Таблица моделей семейства 4L.
     *
     * Память прибора (адреса в байтах; флэш читается страницами по 64 байта):
     *   ОЗУ:  часы 243..248 (у SPT941 - 100..105): ГГ ММ ДД чч мм сс;
     *         канал 1: t 320, P 324, W/V 328 (целая часть), канал 2 - на 32 дальше;
     *         дробная часть W/V 400, канала 2 - 408.
     *   флэш: символ модели 48 (SPT942: '4' и '6' - модели без первого ввода); СП 512 (SPG741);
     *         ЕИ 520; КТ 528 (канала 2 - 532); РД и РЧ по 8 байт с 560 (SPT943), 576 (SPT941_10),
     *         592 (SPT942), 736 (SPG741); коды единиц давления SPG741 768..775;
     *         ВП1/ВП2 SPG741 832..851 (адрес зависит от СП, см. TSPG741);
     *         архивы - с 1024 (см. pipeChannel и TSPT942): указатель - страница, заголовки -
     *         до 8 байт на запись, записи - Capacity x RecordSize.
     */
    public abstract partial class Galsanor4L
    {
        protected TagDef4L Tag4L(ChannelDef ch, string name, int ordinal, string description, TagKind kind, Type type,
            string units, bool inRam, int? address, BinaryType binType, int? channelOffset = null)
        {
            return Tag(new TagDef4L
            {
                ChannelDef = ch, Name = name, Ordinal = ordinal, Description = description, Kind = kind,
                ElementType = type, Units = units, InRAM = inRam, pAddress = address, internalDataType = binType,
                pChannelOffset = channelOffset
            });
        }

        /// <summary>
        /// Канал "ОБЩ": ДО и ТО на часах в ОЗУ, РД и РЧ во флэш (если rdrh задан),
        /// журналы НС и изменений.
        /// </summary>
        protected ChannelDef commonChannel(int clock, int? rdrh)
        {
            var ch = Channel("ОБЩ", "общесистемные параметры", 0, 1);
            Tag4L(ch, "ДО", 20, "дата", TagKind.Correction, typeof(string), "", true, clock, BinaryType.Date);
            Tag4L(ch, "ТО", 21, "время", TagKind.Correction, typeof(string), "", true, clock + 3, BinaryType.Time);
            if (rdrh.HasValue)
            {
                Tag4L(ch, "РД", 24, "расчетные сутки", TagKind.DataRW, typeof(string), "", false, rdrh, BinaryType.serialnumber);
                Tag4L(ch, "РЧ", 25, "расчетный час", TagKind.DataRW, typeof(string), "", false, rdrh + 8, BinaryType.serialnumber);
            }
            Archive(new ArchiveDef4L
            {
                ChannelDef = ch, ArchiveType = ArchiveType.ErrorsLog, Name = "НС", Description = "журнал нештатных ситуаций",
                ElementType = typeof(string), Capacity = 100, IndexAddr = 2176, RecordsAddr = 2240,
                RecordSize = SizeOf(BinaryType.ServiceArchiveType)
            });
            Archive(new ArchiveDef4L
            {
                ChannelDef = ch, ArchiveType = ArchiveType.ParamsLog, Name = "ИЗМ", Description = "журнал изменений параметров",
                ElementType = typeof(string), Capacity = 100, IndexAddr = 3072, RecordsAddr = 3136,
                RecordSize = SizeOf(BinaryType.modification)
            });
            return ch;
        }

        /// <summary>
        /// Канал трубопровода (экземпляры 1 и 2): t, P, итог W/V с дробной частью в ОЗУ,
        /// константа КТ во флэш, суточный архив (t, W/V).
        /// </summary>
        protected ChannelDef pipeChannel(string prefix, string description, string pUnits, string wName, string wDescription, string wUnits)
        {
            var ch = Channel(prefix, description, 1, 2);
            Tag4L(ch, "t", 156, "температура", TagKind.Data, typeof(float), "°C", true, 320, BinaryType.FormattedLong, 32);
            Tag4L(ch, "P", 157, "давление", TagKind.Data, typeof(float), pUnits, true, 324, BinaryType.FormattedLong, 32);
            var w = Tag4L(ch, wName, 158, wDescription, TagKind.Power, typeof(double), wUnits, true, 328, BinaryType._UnsignedLongWithRAMAddon, 32);
            w.pAddonAddress = 400;
            w.pAddonOffset = 8;
            Tag4L(ch, "КТ", 50, "константа температуры", TagKind.DataRW, typeof(float), "°C", false, 528, BinaryType.FormattedLong, 4);

            Field(new ArchiveFieldDef4L
            {
                ChannelDef = ch, ArchiveType = ArchiveType.Day, Name = "t", Description = "температура, среднее за сутки",
                ElementType = typeof(float), Units = "°C", FieldOffset = 0, InternalType = BinaryType.FormattedLong
            });
            Field(new ArchiveFieldDef4L
            {
                ChannelDef = ch, ArchiveType = ArchiveType.Day, Name = wName, Description = wDescription + " за сутки",
                ElementType = typeof(float), Units = wUnits, FieldOffset = 4, InternalType = BinaryType.FormattedLong
            });
            Archive(new ArchiveDef4L
            {
                ChannelDef = ch, ArchiveType = ArchiveType.Day, Name = "СА", Description = "суточный архив",
                Capacity = 32, RecordSize = 8,
                IndexAddr = 1024, HeadersAddr = 1088, RecordsAddr = 1344,
                IndexAddr2 = 1600, HeadersAddr2 = 1664, RecordsAddr2 = 1920
            });
            return ch;
        }

        /// <summary>
        /// Тепловычислитель: ОБЩ с ЕИ (если задан адрес), ТВ1/ТВ2.
        /// </summary>
        protected void heatMeter(int clock, int? rdrh, bool euInFlash)
        {
            var common = commonChannel(clock, rdrh);
            if (euInFlash)
                Tag4L(common, "ЕИ", 30, "единицы измерения (0..2)", TagKind.DataRW, typeof(byte), "", false, 520, BinaryType.UnsignedChar);
            pipeChannel("ТВ", "тепловой ввод", "[P]", "W", "тепловая энергия", "[Q]");
        }
    }

    public sealed class TSPT941 : Galsanor4L
    {
        internal TSPT941()
        {
            heatMeter(100, null, false);
        }
    }

    public sealed class TSPT941_10 : Galsanor4L
    {
        internal TSPT941_10()
        {
            heatMeter(243, 576, true);
        }
    }

    public sealed class TSPT942 : Galsanor4L
    {
        internal TSPT942()
        {
            heatMeter(243, 592, true);
            // модели 4 и 6: суточный архив единственного ввода лежит по своим адресам (канал 102)
            var single = Channel("ТВМ", "тепловой ввод моделей 4 и 6", 2, 1);
            Archive(new ArchiveDef4L
            {
                ChannelDef = single, ArchiveType = ArchiveType.Day, Name = "СА", Description = "суточный архив",
                Capacity = 32, RecordSize = 8, poorMans942 = true,
                IndexAddr = 4736, HeadersAddr = 4800, RecordsAddr = 5056,
                IndexAddr2 = 4736, HeadersAddr2 = 4800, RecordsAddr2 = 5056
            });
        }
    }

    public sealed class TSPT943 : Galsanor4L
    {
        internal TSPT943()
        {
            heatMeter(243, 560, true);
        }
    }

    /// <summary>
    /// Корректор газа. Параметры БД (номера 200..299) ВП1 и ВП2 лежат по адресам и под номерами,
    /// зависящими от схемы СП (флэш 512).
    /// </summary>
    public sealed class TSPG741 : Galsanor4L
    {
        /// <summary> ключи кодов единиц давления (по байту во флэш с 768) </summary>
        public static readonly string[] PressureUnitKeys = { "[dP1]", "[dP2]", "[dP3]", "[P1]", "[P2]", "[P3]", "[P4]", "[Pб]" };

        /// <summary> адрес во флэш по СП (индекс - СП); -1 - параметра при этой СП нет </summary>
        public static readonly int[] DBParamAddrVP1 = { 832, 840, 848 };
        public static readonly int[] DBParamAddrVP2 = { 836, 844, -1 };
        /// <summary> номер параметра для записи по СП; null - параметра при этой СП нет </summary>
        public static readonly int?[] DBParamOrdinalVP1 = { 201, 211, 221 };
        public static readonly int?[] DBParamOrdinalVP2 = { 202, 212, null };

        internal TSPG741()
        {
            var common = commonChannel(243, 736);
            Tag4L(common, "СП", 31, "схема потребления", TagKind.DataRW, typeof(string), "", false, 512, BinaryType.serialnumber);
            for (int i = 0; i < PressureUnitKeys.Length; i++)
                Tag4L(common, PressureUnitKeys[i], 41 + i, "единицы давления (0..3)", TagKind.DataRW, typeof(byte), "", false, 768 + i, BinaryType.UnsignedChar);
            Tag4L(common, "ВП1", 201, "верхний предел датчика 1", TagKind.DataRW, typeof(float), "[P1]", false, null, BinaryType.FormattedLong);
            Tag4L(common, "ВП2", 202, "верхний предел датчика 2", TagKind.DataRW, typeof(float), "[P2]", false, null, BinaryType.FormattedLong);
            pipeChannel("ТР", "трубопровод", "[P1]", "V", "объем", "м3");
        }

        public static int GetMappedDBParamAddr(string key, byte sp)
        {
            var table = key == "ВП1" ? DBParamAddrVP1 : key == "ВП2" ? DBParamAddrVP2 : null;
            return table != null && sp < table.Length ? table[sp] : -1;
        }

        public static int? GetMappedDBParamOrdinal(string key, byte sp)
        {
            var table = key == "ВП1" ? DBParamOrdinalVP1 : key == "ВП2" ? DBParamOrdinalVP2 : null;
            return table != null && sp < table.Length ? table[sp] : null;
        }
    }
}
