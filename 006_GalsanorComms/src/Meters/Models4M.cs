/*
 * Defines the 4M-family models. Each sealed model's constructor calls heatMeter or gasMeter with
 * the numbers of its РД and РЧ parameters, and heat meters also pass their archive kinds. These
 * helpers build the "ОБЩ" channel with clock, settlement parameters and two logs, then register
 * its unit tags as well-known EU tags through euTags. Finally they add a pipe channel with t, P,
 * the W/V total and the requested archives. Every tag is located only by channel and parameter
 * number, with no memory address, so reads and writes go by number and archives are read by time.
 */
using System;
using System.Linq;

namespace Galsanor.Meters
{
    /*
     * Таблица моделей семейства 4M. Параметры адресуются номером канала (0 - ОБЩ, 1 и 2 -
     * экземпляры канала трубопровода) и номером параметра. Значения - текст:
     *   ТО 1024 - "чч-мм-сс", ДО 1025 - "дд-ММ-гг" (часы прибора);
     *   РД и РЧ - номера по модели (6,7; SPT943rev3 3,4; SPT944 10,11; у LGK410 их нет);
     *   ЕИ 30 (тепловычислители) - код 0..2, [P1] 40 и [dP1] 41 (газ) - код 0..3.
     * Запись архива - массив значений: t (индекс 0), W/V (индекс 1).
     */
    public abstract partial class Galsanor4M
    {
        /// <summary>
        /// Units default to an empty string. The resulting definition holds no address: Ordinal
        /// together with the channel is the whole address.
        /// </summary>
        protected TagDef4M Tag4M(ChannelDef ch, string name, int ordinal, string description, TagKind kind, Type type, string units = "")
        {
            return Tag(new TagDef4M
            {
                ChannelDef = ch, Name = name, Ordinal = ordinal, Description = description, Kind = kind,
                ElementType = type, Units = units
            });
        }

        /// <summary>
        /// Канал "ОБЩ": часы, РД/РЧ (если заданы), журналы.
        /// </summary>
        protected ChannelDef commonChannel(int? rd, int? rh)
        {
            var ch = Channel("ОБЩ", "общесистемные параметры", 0, 1);
            Tag4M(ch, "ТО", 1024, "время", TagKind.Correction, typeof(string));
            Tag4M(ch, "ДО", 1025, "дата", TagKind.Correction, typeof(string));
            // Only rd is tested, and rh.Value is then read unconditionally, so callers pass both
            // numbers or neither. A null rh with a non-null rd throws InvalidOperationException.
            if (rd.HasValue)
            {
                Tag4M(ch, "РД", rd.Value, "расчетные сутки", TagKind.DataRW, typeof(string));
                Tag4M(ch, "РЧ", rh.Value, "расчетный час", TagKind.DataRW, typeof(string));
            }
            // Both logs hold up to 400 entries and carry no index or record addresses.
            Archive(new ArchiveDef4M { ChannelDef = ch, ArchiveType = ArchiveType.ErrorsLog, Name = "НС", Description = "журнал нештатных ситуаций", ElementType = typeof(string), Capacity = 400 });
            Archive(new ArchiveDef4M { ChannelDef = ch, ArchiveType = ArchiveType.ParamsLog, Name = "ИЗМ", Description = "журнал изменений параметров", ElementType = typeof(string), Capacity = 400 });
            return ch;
        }

        /// <summary>
        /// Теги единиц измерения канала ОБЩ, которые сервер читает сам (ImportantTag.EU).
        /// </summary>
        protected void euTags(ChannelDef common, params TagDef4M[] tags)
        {
            // The instance is built from common.Start, so each DataTag points at the ОБЩ channel
            // instance, not at a pipe instance.
            var channel = new ChannelInstance(common.Start);
            // Each tag becomes a DataTag holding its ordinal and name, and the whole set is
            // registered under ImportantTag.EU.
            WellKnown(ImportantTag.EU, tags.Select(t => new DataTag(channel, t.Ordinal, t.Name)).ToArray());
        }

        /// <summary>
        /// Канал трубопровода (экземпляры 1 и 2): t, P, итог W/V; архивы заданных видов с полями t и W/V.
        /// </summary>
        protected ChannelDef pipeChannel(string prefix, string description, string pUnits, string wName, string wDescription, string wUnits, params ArchiveType[] archiveTypes)
        {
            var ch = Channel(prefix, description, 1, 2);
            Tag4M(ch, "t", 156, "температура", TagKind.Data, typeof(float), "°C");
            Tag4M(ch, "P", 157, "давление", TagKind.Data, typeof(float), pUnits);
            Tag4M(ch, wName, 158, wDescription, TagKind.Power, typeof(double), wUnits);
            // Each archive kind adds two fields and one archive. Passing no kinds leaves the pipe
            // channel without archives.
            foreach (var type in archiveTypes)
            {
                // FieldIndex is the position in the record's value array: 0 holds t and 1 holds
                // W/V.
                Field(new ArchiveFieldDef4M { ChannelDef = ch, ArchiveType = type, Name = "t", Description = "температура, среднее", ElementType = typeof(float), Units = "°C", FieldIndex = 0 });
                Field(new ArchiveFieldDef4M { ChannelDef = ch, ArchiveType = type, Name = wName, Description = wDescription + " за интервал", ElementType = typeof(float), Units = wUnits, FieldIndex = 1 });
                // The name is the upper-cased first letter of the kind's acronym plus "А". For
                // example, an acronym beginning with "с" gives "СА". Every kind gets capacity
                // 1080.
                Archive(new ArchiveDef4M { ChannelDef = ch, ArchiveType = type, Name = char.ToUpper(type.Acronym[0]) + "А", Description = "архив: " + type.Acronym.ToLower(), Capacity = 1080 });
            }
            return ch;
        }

        protected void heatMeter(int rd, int rh, params ArchiveType[] archiveTypes)
        {
            var common = commonChannel(rd, rh);
            // The ЕИ tag is created and registered as the EU tag in one step. Its value is text
            // holding code 0..2.
            euTags(common, Tag4M(common, "ЕИ", 30, "единицы измерения (код 0..2)", TagKind.DataRW, typeof(string)));
            pipeChannel("ТВ", "тепловой ввод", "[P]", "W", "тепловая энергия", "[Q]", archiveTypes);
        }

        protected ChannelDef gasMeter(int? rd, int? rh)
        {
            var common = commonChannel(rd, rh);
            // Gas meters register two unit tags, [P1] (40) and [dP1] (41), both coded 0..3.
            euTags(common, Tag4M(common, "[P1]", 40, "единицы давления (код 0..3)", TagKind.DataRW, typeof(string)),
                Tag4M(common, "[dP1]", 41, "единицы перепада давления (код 0..3)", TagKind.DataRW, typeof(string)));
            // Every gas meter gets Hour and Day archives. The pressure units key "[P1]" is the
            // name of the tag registered above.
            pipeChannel("ТР", "трубопровод", "[P1]", "V", "объем", "м3", ArchiveType.Hour, ArchiveType.Day);
            // The common channel is returned so a model can add its own tags to it, as TSPG742
            // does.
            return common;
        }
    }

    public sealed class TSPG742 : Galsanor4M
    {
        internal TSPG742()
        {
            var common = gasMeter(6, 7);
            // Table 2 and parameter 50 are packed into one ordinal: 2 * 100000 + 50 = 200050.
            Tag4M(common, "ТБ2", 2 * 100000 + 50, "параметр 50 таблицы 2", TagKind.DataRW, typeof(string));
        }
    }

    public sealed class TSPT941_20 : Galsanor4M
    {
        internal TSPT941_20()
        {
            heatMeter(6, 7, ArchiveType.Hour, ArchiveType.Day);
        }
    }

    public sealed class TSPT940 : Galsanor4M
    {
        internal TSPT940()
        {
            heatMeter(6, 7, ArchiveType.Hour, ArchiveType.Day);
        }
    }

    public sealed class TSPG740 : Galsanor4M
    {
        internal TSPG740()
        {
            gasMeter(6, 7);
        }
    }

    public sealed class TSPT943rev3 : Galsanor4M
    {
        internal TSPT943rev3()
        {
            // This revision keeps РД and РЧ at parameters 3 and 4.
            heatMeter(3, 4, ArchiveType.Hour, ArchiveType.Day);
        }
    }

    public sealed class TSPT944 : Galsanor4M
    {
        internal TSPT944()
        {
            // Four archive kinds are passed, so the pipe channel gets eight fields and four
            // archives.
            heatMeter(10, 11, ArchiveType.Hour, ArchiveType.Day, ArchiveType.Month, ArchiveType.Control);
        }
    }

    /// <summary>
    /// РД и РЧ не настраиваются ("01", "00"), часы читаются с сервера.
    /// </summary>
    public sealed class TLGK410 : Galsanor4M
    {
        internal TLGK410()
        {
            // Passing null for both skips the РД and РЧ tags entirely.
            gasMeter(null, null);
        }
    }
}
