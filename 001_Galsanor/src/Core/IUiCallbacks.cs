/*
 * WCF operations that report the server's state with DA and HDA client counts, and that deliver
 * each log event one-way.
 */
using System.ServiceModel;
// ReSharper disable CheckNamespace
namespace Galsanor.Core
// ReSharper restore CheckNamespace
{
    public interface IUiCallbacks
    {
        [OperationContract]
        void cbServerStateChange(OpcServerState currentState, 
            int daClientCount, int hdaClientCount);

        [OperationContract(IsOneWay = true)]
        void cbLogEvent(ServerEvent Event);
    }
}
