using System;
using System.ServiceModel;
using Galsanor.Meters;

namespace Galsanor.Core
{
    [ServiceKnownType(typeof(string[]))]
    [ServiceKnownType(typeof(int[]))]
    public interface IHdaToolkitCallbacks
    {
        [OperationContract]
        bool cbReadComplete(int ServerInstanceID, int transactionID, int status, HistoricalSeries[] items, int[] errors);
        [OperationContract]
        bool cbReadAttributeComplete(int ServerInstanceID, int transactionID, int status, int clientHandle, OpcHdaAttribute[] Attributes, int[] errors);
        [OperationContract]
        bool cbDataChange(int ServerInstanceID, int transactionID, int status, HistoricalSeries[] ItemsValues, int[] errors);
        [OperationContract(IsOneWay = true)]
        void cbShutdownHDA(string reason);
        [OperationContract]
        int cbPong();
    }

    /// <summary>
    /// Интерфейс, реализуемый службой, предоставляющей клиентам исторические данные.
    /// </summary>
    /// <remarks>
    /// Все пространства адресов в HDA Galsanor реконструируются параметром OPCBROWSESPACE.OPC_SPACE_DA. 
    /// Единственное ограничение: если объект с адресом является просто ветвью (не листом) вышеупомянутого дерева, 
    /// параметр integer EGU_CLASS:1:{F06EC544-1A1E-412d-8829-08609E06694D} (Engineering units class) и любые другие 
    /// параметры, которые зависят от EGU (например, Engineering units high limit), возвращаются как VT_EMPTY.
    /// 
    /// Тип интерфейса IOPCHDA_SyncRead используется для синхронного доступа к историческим данным.
    /// Если такого необходимости нет, используйте IOPCHDA_AsyncRead. Внешний интерфейс IOPCHDA_Sub может 
    /// понадобиться, а может не понадобиться. Если клиенту требуется реконструируемая история, он на вызов 
    /// IOPCHDA_Sync::Readraw() должен получить OPC_S_UNSUPPORTEDRATE и OPC_E_BADRATE. Вызов 
    /// IOPCHDA_Sync::Readprocessed() никогда не возвращает OPC_S_UNSUPPORTEDRATE или OPC_E_BADRATE, 
    /// поскольку в пространстве DA не существует добавляемых значений. Если же сервер HDA не реконструируем, 
    /// область его пространств адресов менее ограничена. В этом случае клиент может адресовать любую ветвь в пространстве HDA.
    /// </remarks>
    [ServiceContract(CallbackContract = typeof(IHdaToolkitCallbacks))]
    [ServiceKnownType(typeof(string[]))]
    [ServiceKnownType(typeof(int[]))]
    public interface IHdaServer: IOpcServer
    {
        [OperationContract]
        void HDA_RegisterClient();

        [OperationContract]
        int HDA_GetStatus(
            out OPCHDA_ServerStatus Status,
            out DateTime CurrentTime,
            out DateTime StartTime,
            out UInt16 MajorVersion,
            out UInt16 MinorVersion,
            out UInt16 BuildNumber,
            out UInt32 MaxReturnValues,
            out String StatusString,
            out String VendorInfo);

        [OperationContract]
        int HDA_GetSupportedAttributes(out OpcHdaAttributeDef[] attributes);

        [OperationContract]
        int HDA_ClientConnect();

        [OperationContract]
        void HDA_ClientDisconnect(int ServerInstanceID);

        [OperationContract]
        int HDA_GetItemHandles(int SrvInstanceID,
            /*[In]*/ string[] itemID, 
            /*[In]*/ int[] clientHnd, 
            out int[] serverHnd, out int[] errors);

        [OperationContract]
        int HDA_ReleaseItemHandles(
            /*[In]*/ int[] serverHnd,
            out int[] errors);

        /// <summary>
        /// Проверка корректности имён тегов (аналог ValidateTag )
        /// </summary>
        [OperationContract]
        int HDA_ValidateItemIDs(string[] itemID, out int[] errors);

        [OperationContract]
        int HDA_ReadRaw(
            OPCHDATIME startTime, 
            OPCHDATIME endTime, 
            int numValues, 
            bool bounds,
            int[] serverHandles, 
            out HistoricalSeries[] itemValues,
            out int[] errors);

        /// <summary>
        /// \brief asynchronous historical data read
        /// </summary>
        [OperationContract]
        int HDA_ReadRawAsync(
            int clientID,   /// \param clientID[in] - id клиента (экземляра OPC тулкита) 
            int transactionID, /// \param transactionID[in] - id transaction получаемый от сервера
            OPCHDATIME startTime, /// \param startTime[in] - включительно
            OPCHDATIME endTime, /// \param endTime[in] - не включительно
            int numValues, /// \param numValues[in] - ожидаемое количестов значений  в запрашиваемом интервале, 0 - неограничено
            bool bounds, /// \param bounds[in] - включать ли значения, попадающие в интервал по краям не содержащиеся в нём
            int[] serverHandles, /// \param serverHandles[in] - массив хендлов для запросов
            out uint cancelID, /// \param cancelId[out] - ID задания (транзакции)
            out int[] errors /// \param errors[out] - результат выполнения каждого запроса
            );

        [OperationContract]
        int HDA_AdviseRaw(
          int clientID,
          int transactionID,
          OPCHDATIME startTime,
          TimeSpan interval,
          int[] serverHandles,
          out uint cancelID,
          out int[] errors);

        [OperationContract]
        int HDA_ReadAttribute(
            OPCHDATIME startTime,
            OPCHDATIME endTime,
            int serverHandle, int[] attributeIDs,
            out OpcHdaAttribute[] AttributeValues,
            out int[] errors);
        
        [OperationContract]
        int HDA_ReadAttributeAsync(
          int clientID,
          int transactionID,
          OPCHDATIME startTime,
          OPCHDATIME endTime,
          int serverHandle,
          int[] attributeIDs,
          out uint cancelID,
          out int[] errors);

        /// <summary>
        /// Отменить выполнения заранее положенной транзакции чтения
        /// </summary>
        [OperationContract]
        int HDA_CancelAsyncRead(int clientID, uint cancelID);

        [OperationContract]
        int HDA_Ping();
    }
}
