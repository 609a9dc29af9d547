using System;

namespace Galsanor.Comms
{
    /// <summary>
    /// Скорость обмена последовательного порта; значение - скорость в бит/с.
    /// </summary>
    public enum BaudRate
    {
        Baud300 = 300,
        Baud600 = 600,
        Baud1200 = 1200,
        Baud2400 = 2400,
        Baud4800 = 4800,
        Baud9600 = 9600,
        Baud19200 = 19200,
        Baud38400 = 38400,
        Baud57600 = 57600,
        Baud115200 = 115200
    }

    /// <summary>
    /// Количество стоп-битов (значения совпадают с System.IO.Ports.StopBits).
    /// </summary>
    public enum StopBits
    {
        One = 1,
        Two = 2
    }

    /// <summary>
    /// Контроль четности (значения совпадают с System.IO.Ports.Parity).
    /// </summary>
    public enum Parity
    {
        NONE = 0,
        ODD = 1,
        EVEN = 2
    }

    /// <summary>
    /// Что очистить в буферах соединения.
    /// </summary>
    [Flags]
    public enum PurgeFlags
    {
        /// <summary> прием: прервать чтение и сбросить принятое </summary>
        RX = 1,
        /// <summary> передача: прервать и сбросить неотправленное </summary>
        TX = 2,
        TxAbort = TX
    }

    /// <summary>
    /// Тяжесть ошибки связи: по ней поток шины решает, что делать дальше.
    /// </summary>
    public enum ExcSeverity
    {
        /// <summary> шина останавливается </summary>
        Fatal,
        /// <summary> шлюз Radius недоступен: пауза перед следующей попыткой </summary>
        SevereWaitRecover,
        /// <summary> соединение закрывается и открывается снова после паузы </summary>
        NonFatal,
        /// <summary> предупреждение: обмен продолжается </summary>
        WarningNow,
        /// <summary> ошибка прибора или его ответа (в т.ч. нет ответа): обмен продолжается </summary>
        Hardwear,
        EXC_ERROR = Hardwear
    }

    /// <summary>
    /// Причина ошибки связи.
    /// </summary>
    public enum CommError
    {
        BusStopped,
        COMMERR_RESPONSE_TIMEOUT = Timeout,
        /// <summary> нет ответа за время ReadTimeout (поток шины считает его таймаутом) </summary>
        Timeout = 1,
        BadCRC,
        ProtocolError
    }
}
