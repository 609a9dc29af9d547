using System;

namespace Galsanor.Comms.Protocols.M4
{
    /// <summary>
    /// Параметр для записи (M4Protocol.WriteParamsM4).
    /// </summary>
    public class TagWriteData
    {
        public int channel;
        public int ordinal;
        public string value;
        /// <summary> признак в конце текста клиента: true - '*', false - '#', null - нет </summary>
        public bool? oper;
    }

    /// <summary>
    /// Код отказа прибора (элемент Err расширенного кадра, ответ REFUSE).
    /// </summary>
    public enum ErrorCode : byte
    {
        InvalidOrdinalOrOverflow = 1,
        NotSettable = 2,
        WrongValue = 3
    }

    /// <summary>
    /// Архив прибора 4M.
    /// </summary>
    public enum M4ArchiveId : byte
    {
        Hour,
        Day,
        Month,
        Control,
        ErrorLogEvents,
        ParamChgLog
    }

    /// <summary>
    /// Запись архива 4M.
    /// </summary>
    public class M4ArchiveRecord
    {
        /// <summary> время записи; у суточных и месячных - DateTime.MinValue (его строит сервер по РЧ/РД) </summary>
        public DateTime dt;
        /// <summary> начало интервала записи (у журналов - время события) </summary>
        public DateTime intervalMark;
        /// <summary> object[]: значения полей (текст) </summary>
        public object values;
    }
}
