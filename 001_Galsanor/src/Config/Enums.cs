/*
 * Defines the OPC item access rights and the archive kinds, with each member carrying Russian
 * display text in a Description attribute.
 */
using System.ComponentModel;
using Galsanor.Utils;

namespace Galsanor.Config
{
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum OPCAccess : short
    {
        [Description("чтение")]
        READABLE = 1,
        [Description("запись")]
        WRITEABLE = 2,
        [Description("чтение/запись")]
        READWRITEABLE = 3,
        /// <summary>
        /// These aliases share values 1, 2 and 3 with the members above, so both spellings compare
        /// equal; ReadWrite's value 3 is 1 | 2.
        /// </summary>
        Read = READABLE,
        Write = WRITEABLE,
        ReadWrite = READWRITEABLE,
    };

    public enum OpcArchiveType : int
    {
        [Description("не определено")] undefined = 0,
        /// <summary>
        /// Later members take implicit values, minute = 1 through control = 11, so inserting a
        /// member shifts every following number.
        /// </summary>
        [Description("минутный архив")] minute,
        [Description("получасовой архив")] half_hour,
        [Description("часовой архив")] hour,
        [Description("суточный архив")] day,
        [Description("декадный архив")] decade,
        [Description("месячный архив")] month,
        [Description("Асинхронный архив НС")] async_error_log,
        [Description("Асинхронный архив изменений БД")] async_param_chg,
        [Description("Асинхронный архив перерывов питания")] async_power_brk,
        [Description("Асинхронный сменный архив")] async_shift,
        [Description("Контрольный архив")] control,
    };
}
