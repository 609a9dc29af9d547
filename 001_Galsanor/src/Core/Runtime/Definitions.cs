using System;
using System.ComponentModel;
using Galsanor.Comms.Connections;

namespace Galsanor.Core.Runtime
{
    /// <summary>
    /// События, возникающие при обмене кадрами по последовательной шине.
    /// </summary>
    public enum BusEventType
    { 
        /// <summary>
        /// Принятие ответного кадра.
        /// </summary>
        RxPacket,
        /// <summary>
        /// Посылка запросного кадра.
        /// </summary>
        TxPacket,
        /// <summary>
        /// Таймаут ожидания ответного кадра.
        /// </summary>
        RxTimeout,
        /// <summary>
        /// Принятый кадр имел неправильную контрольную сумму.
        /// </summary>
        RxCRCError,
        /// <summary>
        /// Принятый кадр имел некорректный адрес прибора, кодификатор или счётчик.
        /// </summary>
        RxGenError
    }

    /// <summary>
    /// Состояние драйвера последовательного порта.
    /// </summary>
    public enum BusState
    {
        /// <summary>
        /// Шина соединения отсутствует. Соответствует первоначальному состоянию драйвера порта.
        /// </summary>
        NotConnected,
        /// <summary>
        /// Драйвер порта выполняет переход в соединённое состояние.
        /// </summary>
        Connecting = ConnectionState.Opening,
        /// <summary>
        /// Шина соединения с прибором установлена. Можно осуществлять обмен данными.
        /// </summary>
        Connected = ConnectionState.Open,
        /// <summary>
        /// Драйвер последоватльного порта выполняет переход в отсоединённое состояние.
        /// </summary>
        Disconnecting = ConnectionState.Closing,
        /// <summary>
        /// Шина запущена, соединение закрыто: поток шины его откроет.
        /// </summary>
        StartRequired = ConnectionState.Closed,
        /// <summary>
        /// Последовательный порт остановлен по запросу службы.
        /// </summary>
        Stop
    }

    public enum ReadDir
    {
        ToFuture,
        ToPast
    }

    #region DA перенумерованные данные сервера
    /// <summary>
    /// Коды свойств объектов сервера OPC
    /// </summary>
    public enum DAProperties
    {
        RE_DataType = 1,
        RE_Value = 2,
        RE_Quality = 3,
        RE_Timestamp = 4,
        RE_AccessRights = 5,
        RE_ScanRate = 6,
        EngUnits = 100,
        Description = 101,
        ChannelKind = 5000,
        Channel = 5001,
        Ordinal = 5002,
        Index = 5003,
        Name = 5004,
        Comment = 5100,
        DisplayFormat = 5101,
        FuncGroup = 5102,
    }
    #endregion

    public delegate void IOBatchProgressDelegate(int clientId, int transactionId, IORequest request, double progress);
    public delegate object GetObjectDelegate(Archive4 archive, byte[] buffer, int offset);
}
