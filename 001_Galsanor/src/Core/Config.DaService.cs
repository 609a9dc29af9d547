using System;
using System.Linq;
using System.ServiceModel;
using Galsanor.Comms;

namespace Galsanor.Core
{
    [ServiceKnownType(typeof(int[]))]
    public interface IDaToolkitCallbacks
    {
        [OperationContract]
        void cbSetServerState(int newState);
        [OperationContract]
        int cbAddItem(int AppItemHandle, string ItemId, int AccessRights, object InitValue, 
            short quality, DateTime timestamp, int scanRate);
        [OperationContract]
        int cbGetItemInfo(string itemID, out int GroupLinkCounter, out int GroupActiveLinkCounter,
            out int AppHandle, out int ScanRate, out int SamplingRate, out string DataType);
        [OperationContract]
        int cbSetItemValue(int AppItemHandle, object newValue, short quality, DateTime timestamp);
        [OperationContract]
        void cbGetRefreshNeed(int maxAge, out int[] hnd);
        [OperationContract(IsOneWay=true)]
        void cbShutdownDA(string reason);
        [OperationContract]
        int cbPong();
    }

    [ServiceKnownType(typeof(int[]))]
    [ServiceContract(CallbackContract = typeof(IDaToolkitCallbacks))]
    public interface IDaServer: IOpcServer
    {
        /// <summary>
        /// Регистрирует клиента и начинает коммуникацию
        /// </summary>
        [OperationContract]
        void DA_RegisterClient();

        /// <summary>
        /// \brief prepare item in client-owned item list and
        /// \brief in the server list with items for callback
        /// \param action[in] - action to be taken with item
        ///   < 0 - remove item from server list
        ///   >=0 - add item (if it isn't" already in server list) and initialize item in expandable lists
        /// \param instanceHandle[in] -  client handle for toolkit
        /// \retval  ERROR_SUCCESS if everything is fine otherwise error code.
        /// </summary>
        [OperationContract]
        int DA_ServerInstancesChange(int action, int instanceHandle);
        
        [OperationContract]
        int DA_ValidateItems(string[] FullItemId, bool addItemsToToolkit, out int[] srvHandles, out int[] err);

        [OperationContract]
        int DA_GetItemProperties(string itemID, bool returnValues, bool returnAll, 
            ref int numProp, ref int[] propertyIDs,
            out string[] propertyNames, out string[] propertyDescr,
            out object[] Value, out int[] error);

        [OperationContract]
        int DA_QueryProperties(int ItemHandle, out int numProp, out int[] IDs, out string[] Names, out string[] Descriptions, out object[] Values);

        [OperationContract]
        int DA_GetPropertyValue(int ItemHandle, int pID, out object Value);

        /// <summary>
        /// \brief asynchronous transaction -- write items to resource (standard OPC command)
        /// \param Handles[in] - array of handles
        /// \param Values[in] - item values to be written
        /// \param Errors[out] - error codes
        /// </summary>
        [OperationContract]
        int DA_WriteItems(int[] Handles, object[] Values, out int[] Errors);

        /// <summary>
        /// \brief Syncronious read of items
        /// This method should be used only for critical tasks. Normally link works in async-mode.
        /// </summary>
        [OperationContract]
        int DA_RefreshItems(int[] srvHandles, out object[] values, out short[] qualities, out DateTime[] timestamps, out int[] errors);

        [OperationContract]
        int DA_Ping();
    }
}
