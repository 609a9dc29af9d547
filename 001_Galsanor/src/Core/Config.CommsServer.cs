using System.ServiceModel;
using Galsanor.Comms;
using Galsanor.Meters;

namespace Galsanor.Core
{
    /// <summary>
    /// Тип обозреваемого пространства адресов.
    /// Всё хранилище адресов OPC сервера организовано по принципу леса-дерева. 
    /// Данные адреса представляют собой узлы ветвления такого дерева.
    /// </summary>
    public enum OPCBROWSESPACE
    {
        /// <summary>
        /// Обозреваемое пространство времени реального доступа к данным.
        /// </summary>
        OPC_SPACE_DA = 1,
        /// <summary>
        /// Обозреваемое пространство исторического доступа к данным.
        /// </summary>
        OPC_SPACE_HDA = 2
    }

    /// <summary>
    /// Тип ответвления дерева адресов хранилища сервера.
    /// </summary>
    public enum OPCBROWSETYPE
    {
        /// <summary>
        /// Перебор ответвлений
        /// </summary>
        OPC_BRANCH = 1,
        /// <summary>
        /// Перебор уникальных - не имеющих ответвлений меток
        /// </summary>
        OPC_LEAF = 2,
        /// <summary>
        /// Перебор ответвлений начиная с текущего
        /// </summary>
        OPC_FLAT = 3,
        /// <summary>
        /// Перебор элементов
        /// </summary>
        OPC_ITEMS = 4
    }

    /// Направление ответвления относительно текущей ветви
    public enum OPCBROWSEDIRECTION
    {
        OPC_BROWSE_UP = 1,
        OPC_BROWSE_DOWN = 2,
        OPC_BROWSE_TO = 3
    }

    [ServiceContract]
    public interface IOpcServer
    {
        [OperationContract]
        int BrowseItemIDs(
            OPCBROWSESPACE BrowseSpace,
            OPCBROWSETYPE BrowseType,
            string FilterTypeString,
            int AccessRightsFilter,
            string CurrentBranch,
            out string[] ItemIDs
            );
        
        [OperationContract]
        int BrowseChangePosition(OPCBROWSEDIRECTION BrowseDirection, ref string CurrentBranch, string MoveTo);

        [OperationContract]
        int BrowseGetFullItemID(string ItemDataID, string currBranch, out string FullItemID);
    }
}
