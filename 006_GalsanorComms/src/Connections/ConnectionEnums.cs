namespace Galsanor.Comms.Connections
{
    /// <summary>
    /// Тип подключения шины (по нему Bus.CreateConnection выбирает класс соединения).
    /// </summary>
    public enum ConnectionType
    {
        Offline,
        SerialPort,
        Modem,
        TCPClient,
        UDPClient,
        Radius
    }

    /// <summary>
    /// Состояние соединения. Значения совпадают с BusState (шина приводит одно к другому):
    /// Opening - Connecting, Open - Connected, Closing - Disconnecting, Closed - StartRequired
    /// (закрытое соединение работающей шины поток шины открывает).
    /// </summary>
    public enum ConnectionState
    {
        Opening = 1,
        OPENED = Open,
        Open = 2,
        CONNECTED = Open,
        Closing = 3,
        Closed = 4
    }
}
