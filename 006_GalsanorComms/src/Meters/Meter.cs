using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Galsanor.Meters
{
    /// <summary>
    /// Описание модели прибора: каналы, параметры и архивы. Каждая модель - один экземпляр
    /// класса T+ключ (TSPT943: ключ прибора в конфигурации "SPT943"); экземпляры сравниваются
    /// по ссылке. Таблицы моделей: Models4L.cs, Models4M.cs, Models6.cs.
    /// </summary>
    public abstract class Meter
    {
        public static readonly TSPT941 SPT941 = new TSPT941();
        public static readonly TSPT941_10 SPT941_10 = new TSPT941_10();
        public static readonly TSPT942 SPT942 = new TSPT942();
        public static readonly TSPT943 SPT943 = new TSPT943();
        public static readonly TSPG741 SPG741 = new TSPG741();
        public static readonly TSPG742 SPG742 = new TSPG742();
        public static readonly TSPT941_20 SPT941_20 = new TSPT941_20();
        public static readonly TSPT940 SPT940 = new TSPT940();
        public static readonly TSPG740 SPG740 = new TSPG740();
        public static readonly TSPT943rev3 SPT943rev3 = new TSPT943rev3();
        public static readonly TSPT944 SPT944 = new TSPT944();
        public static readonly TLGK410 LGK410 = new TLGK410();
        public static readonly TX601 X601 = new TX601();

        private static readonly Meter[] supported =
        {
            SPT941, SPT941_10, SPT942, SPT943, SPG741,
            SPG742, SPT941_20, SPT940, SPG740, SPT943rev3, SPT944, LGK410,
            X601
        };

        /// <summary> все модели, которые знает сервер </summary>
        public static IEnumerable<Meter> SupportedMeters { get { return supported; } }

        private readonly List<ChannelDef> channels = new List<ChannelDef>();
        private readonly List<ArchiveFieldDef> archiveFields = new List<ArchiveFieldDef>();
        private readonly List<ArchiveDef> archives = new List<ArchiveDef>();
        private readonly Dictionary<ImportantTag, DataTag[]> wellKnownTags = new Dictionary<ImportantTag, DataTag[]>();

        protected Meter()
        {
            Caption = GetType().Name.Substring(1);
            Tags = new TagList();
        }

        /// <summary> название модели </summary>
        public string Caption { get; }
        public TagList Tags { get; }
        public IEnumerable<ChannelDef> Channels { get { return channels; } }
        public IEnumerable<ArchiveFieldDef> ArchiveFields { get { return archiveFields; } }
        public IEnumerable<ArchiveDef> Archives { get { return archives; } }

        /// <summary>
        /// Параметры, которые сервер читает сам (например, единицы измерения).
        /// </summary>
        public Dictionary<ImportantTag, DataTag[]> GetWellKnownTags()
        {
            return wellKnownTags;
        }

        #region построение таблиц
        protected ChannelDef Channel(string prefix, string description, int start, int count)
        {
            var ch = new ChannelDef(prefix, description, start, count);
            channels.Add(ch);
            return ch;
        }

        protected T Tag<T>(T tag) where T : TagDef
        {
            Tags.Add(tag);
            return tag;
        }

        protected void Field(ArchiveFieldDef field)
        {
            archiveFields.Add(field);
        }

        protected void Archive(ArchiveDef archive)
        {
            archives.Add(archive);
        }

        protected void WellKnown(ImportantTag key, params DataTag[] tags)
        {
            wellKnownTags.Add(key, tags);
        }
        #endregion

        /// <summary>
        /// CRC-16 (полином 0x1021, старшим битом вперед) по count байтам buf с start; crc - начальное
        /// значение (0) и результат. В кадре CRC передается старшим байтом вперед.
        /// </summary>
        public static void CRC16(ref ushort crc, byte[] buf, int start, int count)
        {
            for (int i = start; i < start + count; i++)
            {
                crc ^= (ushort)(buf[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
        }

        /// <summary>
        /// Дата и время из текста: день, месяц, год (2 или 4 цифры), часы, минуты[, секунды] -
        /// числа через любые разделители ("05-03-24 13-45-07", "05.03.2024/13:45").
        /// </summary>
        internal static DateTime ParseDateTime(string text)
        {
            var n = Regex.Matches(text ?? "", @"\d+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
            if (n.Length < 5 || n.Length > 6)
                throw new FormatException("некорректные дата и время: '" + text + "'");
            int year = n[2] < 100 ? 2000 + n[2] : n[2];
            return new DateTime(year, n[1], n[0], n[3], n[4], n.Length > 5 ? n[5] : 0, DateTimeKind.Local);
        }
    }

    /// <summary>
    /// Параметры модели прибора.
    /// </summary>
    public sealed class TagList
    {
        private readonly List<TagDef> all = new List<TagDef>();

        public IEnumerable<TagDef> All { get { return all; } }

        internal void Add(TagDef tag)
        {
            all.Add(tag);
        }
    }
}
