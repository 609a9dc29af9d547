using System;
using System.Collections.Generic;

namespace Galsanor.Meters
{
    /// <summary>
    /// Канал прибора: Prefix - ключ канала в конфигурации, Start и Count - номера его экземпляров
    /// (0 - общесистемный, 1 и 2 - первый и второй).
    /// </summary>
    public sealed class ChannelDef
    {
        public ChannelDef(string prefix, string description, int start, int count)
        {
            Prefix = prefix;
            Description = description;
            Start = start;
            Count = count;
        }

        public string Prefix { get; }
        public string Description { get; }
        public int Start { get; }
        public int Count { get; }
    }

    /// <summary>
    /// Параметр прибора. Name - ключ тега в канале, Ordinal - номер параметра в протоколе.
    /// </summary>
    public abstract class TagDef
    {
        public ChannelDef ChannelDef { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string DescriptionEx { get; set; } = "";
        public TagKind Kind { get; set; }
        public Type ElementType { get; set; }
        /// <summary> период обновления, с </summary>
        public int UpdateRate { get; set; } = 10;
        public int Ordinal { get; set; }
        /// <summary> единицы; "[P]", "[Q]" и т.п. заменяются единицами, прочитанными из прибора </summary>
        public string Units { get; set; } = "";
        public string DisplayFormat { get; set; } = "";
    }

    /// <summary>
    /// Параметр прибора семейства 4L: где он лежит в памяти прибора и как закодирован.
    /// </summary>
    public sealed class TagDef4L : TagDef
    {
        /// <summary> в ОЗУ (иначе во флэш-памяти) </summary>
        public bool InRAM { get; set; }
        /// <summary> адрес в канале 1 (и 0); null - адрес зависит от СП (TSPG741) </summary>
        public int? pAddress { get; set; }
        public Galsanor4L.BinaryType internalDataType { get; set; }
        /// <summary> добавка к адресу для канала 2 </summary>
        public int? pChannelOffset { get; set; }
        /// <summary> адрес дробной добавки в ОЗУ (FormattedLong) для _UnsignedLongWithRAMAddon </summary>
        public int? pAddonAddress { get; set; }
        /// <summary> добавка к адресу дробной части для канала 2 </summary>
        public int? pAddonOffset { get; set; }
    }

    /// <summary>
    /// Параметр прибора семейства 4M (канал и номер; номер от 100000 несет номер таблицы:
    /// Ordinal / 100000).
    /// </summary>
    public sealed class TagDef4M : TagDef
    {
    }

    /// <summary>
    /// Параметр прибора семейства 6. Элементы структуры - Var с номером структуры и Index;
    /// массив - Array с Count элементов.
    /// </summary>
    public sealed class DataTagDef6 : TagDef
    {
        public int? Index { get; set; }
        public Tag6NodeType NodeType { get; set; }
        public string Address { get; set; }
        public int? Count { get; set; }
    }

    /// <summary>
    /// Поле архива.
    /// </summary>
    public abstract class ArchiveFieldDef
    {
        public ChannelDef ChannelDef { get; set; }
        public ArchiveType ArchiveType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Type ElementType { get; set; }
        public string DisplayFormat { get; set; } = "";
    }

    public abstract class ArchiveFieldDef4 : ArchiveFieldDef
    {
        public string Units { get; set; } = "";
    }

    /// <summary>
    /// Поле записи интервального архива 4L: смещение в записи и кодировка.
    /// </summary>
    public sealed class ArchiveFieldDef4L : ArchiveFieldDef4
    {
        public int FieldOffset { get; set; }
        public Galsanor4L.BinaryType InternalType { get; set; }
    }

    /// <summary>
    /// Поле записи архива 4M: индекс значения в записи.
    /// </summary>
    public sealed class ArchiveFieldDef4M : ArchiveFieldDef4
    {
        public int FieldIndex { get; set; }
    }

    /// <summary>
    /// Архив параметра прибора семейства 6 с номером Ordinal (Address - его текст).
    /// </summary>
    public sealed class ArchiveFieldDef6 : ArchiveFieldDef
    {
        public int Ordinal { get; set; }
        public string Address { get { return Ordinal.ToString(); } }
        /// <summary> имя с суффиксом вида архива: "t(ч)" </summary>
        public string NameSuffixed { get { return Name + "(" + char.ToLower(ArchiveType.Acronym[0]) + ")"; } }
    }

    /// <summary>
    /// Архив прибора целиком (запись - массив значений полей).
    /// </summary>
    public abstract class ArchiveDef
    {
        public ChannelDef ChannelDef { get; set; }
        public ArchiveType ArchiveType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Type ElementType { get; set; } = typeof(object[]);
        /// <summary> число записей </summary>
        public int Capacity { get; set; }
    }

    /// <summary>
    /// Архив 4L во флэш-памяти: указатель (IndexAddr), заголовки (время записей, HeadersAddr) и
    /// записи по RecordSize байт (RecordsAddr); *2 - то же для канала 2. Журналы событий
    /// (IsServiceArchive) заголовков не имеют: время лежит в самой записи.
    /// </summary>
    public sealed class ArchiveDef4L : ArchiveDef
    {
        public int IndexAddr { get; set; }
        public int? HeadersAddr { get; set; }
        public int RecordsAddr { get; set; }
        public int? IndexAddr2 { get; set; }
        public int? HeadersAddr2 { get; set; }
        public int? RecordsAddr2 { get; set; }
        public int RecordSize { get; set; }
        /// <summary> архив канала 2 моделей 4 и 6 (лежит по адресам *2) </summary>
        public bool poorMans942 { get; set; }
    }

    /// <summary>
    /// Архив 4M (читается по времени): Hour, Day, Month, Control, ErrorsLog/Diags, ParamsLog.
    /// </summary>
    public sealed class ArchiveDef4M : ArchiveDef
    {
    }

    /// <summary>
    /// Архив прибора семейства 6 с номером параметра Ordinal (Address - его текст).
    /// </summary>
    public sealed class ArchiveDef6 : ArchiveDef
    {
        public ArchiveDef6(ChannelDef channel, ArchiveType type, Type elementType, int capacity, string name, string description, int ordinal)
        {
            ChannelDef = channel;
            ArchiveType = type;
            ElementType = elementType;
            Capacity = capacity;
            Name = name;
            Description = description;
            Ordinal = ordinal;
        }

        public int Ordinal { get; }
        public string Address { get { return Ordinal.ToString(); } }
    }

    /// <summary>
    /// Архив семейства 6, который прибор отдает частями (по номеру на часть).
    /// </summary>
    public sealed class MultipartArchiveDef6 : ArchiveDef
    {
        public int[] Ordinals { get; set; }
    }

    /// <summary>
    /// Канал, к которому относится DataTag: номер экземпляра.
    /// </summary>
    public sealed class ChannelInstance
    {
        public ChannelInstance(int no)
        {
            No = no;
        }

        public int No { get; }
    }

    /// <summary>
    /// Параметр, который сервер читает сам (ImportantTag), вместе с последним прочитанным значением.
    /// </summary>
    public sealed class DataTag
    {
        public DataTag(ChannelInstance channel, int ordinal, string name)
        {
            Channel = channel;
            Ordinal = ordinal;
            Name = name;
        }

        public ChannelInstance Channel { get; }
        public int Ordinal { get; }
        public string Name { get; }
        public object Value { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
