using System.ComponentModel;

namespace Galsanor.Meters
{
    /// <summary>
    /// Назначение тега; по нему выбираются права доступа OPC.
    /// </summary>
    public enum TagKind
    {
        [Description("параметры")] DataRW,
        [Description("текущие значения")] Data,
        [Description("итоговые значения")] Power,
        [Description("часы прибора")] Correction,
        [Description("профиль архива")] PowerProfile,
        [Description("служебные")] deduced
    }

    /// <summary>
    /// Вид узла параметра прибора семейства 6.
    /// </summary>
    public enum Tag6NodeType
    {
        Var,
        Structure,
        Array
    }

    /// <summary>
    /// Протокол шины; описание - имя шины в конфигурации.
    /// </summary>
    public enum BusProtocolType
    {
        [Description("СПСеть")] СПСеть6 = 6,
        [Description("RS232/485")] RS4 = 4,
        Galsanor6 = СПСеть6,
        Galsanor4 = RS4
    }

    /// <summary>
    /// Теги, которые сервер читает сам (см. Meter.GetWellKnownTags).
    /// </summary>
    public enum ImportantTag
    {
        /// <summary> единицы измерения </summary>
        EU
    }
}
