// Part of the OPC toolkit stand-in (see Program.cs): how it reaches the server - the program's own
// binding and endpoint addresses (Loader: net.tcp://host:port/name, host and port from the toolkit's
// OpcToolkit.exe.config or its command line).
using System.ServiceModel;
using Galsanor.DAS;

namespace Galsanor.OpcToolkit
{
    static class ServerLink
    {
        /// <summary>
        /// Opens a duplex channel to the endpoint name whose callbacks go to callbackObject.
        /// </summary>
        public static T Open<T>(object callbackObject, string name)
        {
            var factory = new DuplexChannelFactory<T>(new InstanceContext(callbackObject), Loader.netTcpBinding);
            Loader.SetMaxItemsInObjectGraph(factory.Endpoint);
            T channel = factory.CreateChannel(new EndpointAddress(Loader.GetServerUri(null, name)));
            ((IClientChannel)channel).Open();
            return channel;
        }
    }
}
