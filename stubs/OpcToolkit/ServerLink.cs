// Part of the OPC toolkit stand-in (see Program.cs): the one place that says how it reaches the
// server - the binding and the endpoint address net.tcp://host:port/name.
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace Galsanor.OpcToolkit
{
    static class ServerLink
    {
        public static string Host = ConfigurationManager.AppSettings["host"] ?? "localhost";
        public static int Port = int.Parse(ConfigurationManager.AppSettings["port"] ?? "8301");

        public static NetTcpBinding netTcpBinding = new NetTcpBinding(SecurityMode.None)
        {
            MaxReceivedMessageSize = int.MaxValue,
            MaxBufferSize = int.MaxValue,
            ReaderQuotas = XmlDictionaryReaderQuotas.Max,
            // a synchronous archive read waits for the meters; the callbacks may be far apart
            SendTimeout = TimeSpan.FromMinutes(10),
            ReceiveTimeout = TimeSpan.FromDays(1),
        };

        public static string GetServerUri(string host, string name)
        {
            return string.Format("net.tcp://{0}:{1}/{2}", host ?? Host, Port, name);
        }

        public static void SetMaxItemsInObjectGraph(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription op in endpoint.Contract.Operations)
            {
                var dcs = op.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (dcs != null)
                {
                    dcs.MaxItemsInObjectGraph = int.MaxValue;
                }
            }
        }

        /// <summary>
        /// Opens a duplex channel to the endpoint name whose callbacks go to callbackObject.
        /// </summary>
        public static T Open<T>(object callbackObject, string name)
        {
            var factory = new DuplexChannelFactory<T>(new InstanceContext(callbackObject), netTcpBinding);
            SetMaxItemsInObjectGraph(factory.Endpoint);
            T channel = factory.CreateChannel(new EndpointAddress(GetServerUri(null, name)));
            ((IClientChannel)channel).Open();
            return channel;
        }
    }
}
