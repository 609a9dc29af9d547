/*
 * Defines family-6 models. Tag6 builds each data tag with a text address: the three-digit ordinal,
 * followed by "н" and a two-digit index for an element of a structure or array. TX601 uses it for
 * a common channel holding plain, structure and array tags plus a log spread over two ordinals. It
 * also defines a pipe channel with an hourly archive.
 */
using System;

namespace Galsanor.Meters
{
    /*
     * Таблица моделей семейства 6. Адрес параметра - его номер из трех цифр ("024"), элемент
     * структуры или массива - номер и индекс ("031н00"). РЧ - параметр 24, РД - 25 канала 0.
     */
    public abstract partial class Galsanor6
    {
        /// <summary>
        /// Address examples: ordinal 24 with no index gives "024", and ordinal 31 with index 1
        /// gives "031н01". Ordinals of 1000 or more give four or more digits.
        /// </summary>
        protected DataTagDef6 Tag6(ChannelDef ch, Tag6NodeType nodeType, string name, int ordinal, int? index, string description,
            TagKind kind, Type type, int? count = null)
        {
            return Tag(new DataTagDef6
            {
                ChannelDef = ch, NodeType = nodeType, Name = name, Ordinal = ordinal, Index = index, Count = count,
                Address = ordinal.ToString("000") + (index.HasValue ? "н" + index.Value.ToString("00") : ""),
                Description = description, Kind = kind, ElementType = type
            });
        }
    }

    public sealed class TX601 : Galsanor6
    {
        internal TX601()
        {
            var common = Channel("ОБЩ", "общесистемные параметры", 0, 1);
            Tag6(common, Tag6NodeType.Var, "ЧР", 24, null, "расчетный час", TagKind.DataRW, typeof(int));
            Tag6(common, Tag6NodeType.Var, "СР", 25, null, "расчетные сутки", TagKind.DataRW, typeof(int));
            // The structure and its two elements share ordinal 31. Only the index separates the
            // addresses "031", "031н00" and "031н01".
            Tag6(common, Tag6NodeType.Structure, "ДТ", 31, null, "диапазон температуры", TagKind.DataRW, typeof(float));
            Tag6(common, Tag6NodeType.Var, "Тмин", 31, 0, "нижняя граница температуры", TagKind.DataRW, typeof(float));
            Tag6(common, Tag6NodeType.Var, "Тмакс", 31, 1, "верхняя граница температуры", TagKind.DataRW, typeof(float));
            // The array tag carries Count 4 and the plain address "040", with no index.
            Tag6(common, Tag6NodeType.Array, "КП", 40, null, "коэффициенты преобразования", TagKind.DataRW, typeof(float), 4);
            // Each log record is a string array assembled from the two ordinals 65532 and 65533.
            Archive(new MultipartArchiveDef6
            {
                ChannelDef = common, ArchiveType = ArchiveType.ErrorsLog, Name = "НС", Description = "журнал нештатных ситуаций",
                ElementType = typeof(string[]), Capacity = 500, Ordinals = new[] { 65532, 65533 }
            });

            var pipe = Channel("ТВ", "тепловой ввод", 1, 2);
            Tag6(pipe, Tag6NodeType.Var, "t", 160, null, "температура", TagKind.Data, typeof(float));
            Tag6(pipe, Tag6NodeType.Var, "W", 161, null, "тепловая энергия", TagKind.Power, typeof(double));
            Field(new ArchiveFieldDef6
            {
                ChannelDef = pipe, ArchiveType = ArchiveType.Hour, Name = "t", Description = "температура, среднее за час",
                ElementType = typeof(float), Ordinal = 165
            });
            // The hourly archive keeps 1080 records and is read through ordinal 65530. Its t field
            // is taken from ordinal 165.
            Archive(new ArchiveDef6(pipe, ArchiveType.Hour, typeof(string[]), 1080, "ЧА", "часовой архив", 65530));
        }
    }
}
