namespace Galsanor.Comms
{
    /// <summary>
    /// Уровень сообщения журнала, по возрастанию важности. Числовое значение - порядковый номер
    /// уровня NLog (0 Trace ... 5 Fatal, 6 Off); имя уровня - ключ значка в журнале окна
    /// конфигуратора (Debug, Info, Warn, Error, Fatal).
    /// </summary>
    /// <remarks>
    /// Порядок объявления не менять: ToString() выбирает одно из равных имен двоичным поиском по
    /// этому порядку, и здесь он дает Debug, Info, Warn, Error и Fatal.
    /// </remarks>
    public enum CommsLogLevel
    {
        DIAGNOSE = Verbose,
        Verbose = 0,
        Detailed = Verbose,
        Debug = 1,
        DEBUG = Debug,
        Medium = Debug,
        INFORMATION = Info,
        Information = Info,
        Info = 2,
        INFO = Info,
        WARNING = Warn,
        Warning = Warn,
        WARN = Warn,
        Warn = 3,
        ERROR = Error,
        Error = 4,
        Fatal = 5,
        /// <summary> Журналирование запрещено (NLog Off). </summary>
        Prohibited = 6
    }
}
