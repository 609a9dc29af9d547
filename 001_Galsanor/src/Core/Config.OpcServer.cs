using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using Galsanor.Comms;
using Galsanor.Meters;

namespace Galsanor.Core
{
    public enum Facilities
    {
        Unknown = -1,
        Core = 0,
        Bus = 1,
        Connection = 2,
        Counter = 3,
        Configuration = 4,
        UI = 10,
    }

    /// <summary>
    /// OPC DataAccess quality
    /// </summary>
    public enum OPCQuality
    {
        BAD = 0x00, // value true value may not be legal for the item.
        UNCERTAIN = 0x40, // last known value.
        GOOD = 0xC0, // value is good.

        // substatuses
        CONFIG_ERROR = 0X04, // generic quality set when connection fails. limits bad.
        NOT_CONNECTED = 0X08, // the value has not been initialized.  limits bad.
        DEVICE_FAILURE = 0X0C, // device connection failure.  limits bad.
        SENSOR_FAILURE = 0X10, // connected device indicated an internal failure. limits bad.
        LAST_KNOWN = 0X14, // service is reporting the last know value. limits uncertain.
        COMM_FAILURE = 0X18, // service has lost communications to the data source. limits uncertain
        OUT_OF_SERVICE = 0X1C, // the point is configured to be ignored. limits uncertain.

        // OPC 2.00 values
        WAITING_FOR_INITIAL_DATA = 0x20, // set when a subscription is first created - limits bad
        LAST_USABLE = 0x44, // last usable value. limits uncertain.
        SENSOR_CAL = 0X50, // sensor reporting that it needs calibration. limits uncertain.
        EGU_EXCEEDED = 0X54, // limits constant
        SUB_NORMAL = 0X58, // limits constant

        // OPC 2.0 limits
        LOCAL_OVERRIDE = 0xD8, // block has been overridden - will not return to automatic
    }

    [ServiceKnownType(typeof(string[]))]
    [ServiceKnownType(typeof(int[]))]
    [ServiceContract(CallbackContract = typeof(IUiCallbacks))]
    public interface IServerControl
    {
        [OperationContract]
        ServerEvent[] UI_RegisterClient();

        /// <summary>
        /// Конфигурационный файл который сервер отразит в памяти
        /// </summary>
        string CurrentConfigFile { [OperationContract] get; [OperationContract] set; }

        OpcServerState SrvState { [OperationContract] get; }

        int DaClientCount { [OperationContract] get; }

        int HdaClientCount { [OperationContract] get; }

        [OperationContract]
        void Start(string startReason = null);

        [OperationContract]
        void Stop(string stopReason = null);

        /// <summary>
        /// Синхронное чтение меток
        /// </summary>
        [OperationContract]
        int UI_ReadDA(string[] Tags, out object[] Values, out string[] EUs, out OPCQuality[] Qualities,
            out DateTime[] Timestamps, out string[] Formats,
            out int[] Errors);

        /// <summary>
        /// Синхронная запись значения
        /// </summary>
        /// <param name="Tag">Имя метки для записи</param>
        /// <param name="Value">записываемое значение</param>
        /// <param name="Error">Результат исполнения</param>
        [OperationContract]
        int UI_WriteDA(string Tag, object Value, out int Error);

        /// <summary>
        /// Синхронное чтение исторических данных на вполне определённую дату
        /// </summary>
        /// <param name="Tags"></param>
        /// <param name="Start"></param>
        /// <param name="End"></param>
        /// <param name="NumValues"></param>
        /// <param name="IncludeBounds"></param>
        /// <param name="Values"></param>
        /// <param name="EUs">Вернутые единицы измерений обнаруженных меток</param>
        /// <param name="Errors">Результат исполнения</param>
        [OperationContract]
        int UI_ReadHDA(
            string[] Tags,
            DateTime Start, DateTime End,  
            int NumValues,  
            bool IncludeBounds, 
            out HistoricalSeries[] Values,
            out string[] EUs,
            out int[] Errors);

        /// <summary>
        /// Этот метод вызывается в ответ на закрытия клиентской стороны.
        /// </summary>
        [OperationContract]
        void UI_CancelIO();

        [OperationContract]
        void UI_WCF_Keepalive();

        [OperationContract(IsOneWay = true)]
        void Shutdown(string reason = null);

        [OperationContract]
        ServerEvent[] UI_GetServerState(out OpcServerState currentState, out int daClientCount, out int hdaClientCount);

        /// <summary>
        /// Установить минимальный уровень логгируемых сообщений.
        /// </summary>
        /// <param name="minLevel">Минимальный уровень события, принимаемый к логгированию.</param>
        [OperationContract]
        void SetMinLogLevel(CommsLogLevel minLevel);
    }

    /// <summary>
    /// OPC Server state
    /// </summary>
    public enum OpcServerState 
    {
        OPC_STATUS_RUNNING = 1, 
        OPC_STATUS_FAILED  = 2,
        OPC_STATUS_NOCONFIG = 3,
        OPC_STATUS_SUSPENDED = 4,
        OPC_STATUS_TEST = 5, 
        OPC_STATUS_COMM_FAULT = 6, 
        Running = OPC_STATUS_RUNNING,
        Disconnected = OPC_STATUS_SUSPENDED,
        Loaded = OPC_STATUS_NOCONFIG,
    };

    [Flags]
    public enum OPCHDAQuality 
    {
        EXTRADATA = 0x00010000,
        INTERPOLATED = 0x00020000,
        RAW = 0x00040000,
        CALCULATED = 0x00080000,
        NOBOUND = 0x00100000,
        NODATA = 0x00200000,
        DATALOST = 0x00400000,
        CONVERSION = 0x00800000,
        PARTIALDATA = 0x01000000
    };

    [DataContract]
    public struct OPCHDATIME
    {
        [DataMember]
        public bool bString;
        [DataMember]
        public long ftTicksUTC;
        [DataMember]
        public string szTime;
    }

    [DataContract]
    public enum OPCHDA_AttributeID: uint
    {
        [EnumMember]
        OPCHDA_DATA_TYPE = 1,
        [EnumMember]
        OPCHDA_DESCRIPTION = 2,
        [EnumMember]
        OPCHDA_ENG_UNITS = 3,
        [EnumMember]
        OPCHDA_ITEMID    = 13,
        [EnumMember]
        OPCHDA_GALSANOR_ELEMENTS_DATATYPES = 0x80001000,
        [EnumMember]
        OPCHDA_GALSANOR_ELEMENTS_NAMES = 0x80001001,
        [EnumMember]
        OPCHDA_GALSANOR_ELEMENTS_ORDINALS = 0x80001002,
        [EnumMember]
        OPCHDA_GALSANOR_ELEMENTS_UNITS = 0x80001003
    }

    public enum OPCHDA_ServerStatus
    {
        OPCHDA_UP = 1,
        OPCHDA_DOWN = 2,
        OPCHDA_INDETERMINATE = 3
    };
}
