// The program's settings (App.config: host, port, dataDirectory) and how it reaches the server:
// the binding (DuplexTcpBinding) and the addresses net.tcp://host:port/name of the endpoints
// "control", "da", "hda", at which HostServer hosts it.
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Galsanor.Core;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Galsanor.DAS
{
    public static class Loader
    {
        public static string host = ConfigurationManager.AppSettings["host"] ?? "localhost";
        public static int port = int.Parse(ConfigurationManager.AppSettings["port"] ?? "8301");
        /// <summary>
        /// Каталог данных программы (журнал, хранилище настроек); относительный путь - от каталога данных пользователя
        /// </summary>
        public static string dataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            ConfigurationManager.AppSettings["dataDirectory"] ?? "GalsanorDAS");
        /// <summary>
        /// Хранилище настроек программы в каталоге данных (последняя конфигурация, список недавних файлов)
        /// </summary>
        public static string configFilename = "GalsanorDAS.user.config";

        public static Binding netTcpBinding = new DuplexTcpBinding();

        /// <summary>
        /// Адрес конечной точки сервера; host == null - этот компьютер
        /// </summary>
        public static string GetServerUri(string host, string name)
        {
            return string.Format("net.tcp://{0}:{1}/{2}", host ?? Loader.host, port, name);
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
        /// Хранилище настроек программы (Loader.dataDirectory\Loader.configFilename)
        /// </summary>
        public static Configuration OpenSettings()
        {
            Directory.CreateDirectory(dataDirectory);
            var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(dataDirectory, configFilename) };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Журнал сервера: файл logs\GalsanorDAS.log в каталоге данных
        /// </summary>
        public static NLog.Logger CreateLogger()
        {
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(dataDirectory, "logs", "GalsanorDAS.log"),
                Layout = "${longdate} ${level:uppercase=true} ${logger} [${event-properties:objName}] ${message} ${event-properties:extInfo}",
            };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(file);
            LogManager.Configuration = config;
            return LogManager.GetLogger("GalsanorDAS");
        }

        /// <summary>
        /// Размещает сервер на net.tcp с конечными точками "control", "da" и "hda"
        /// </summary>
        public static ServiceHost HostServer(DataServer server)
        {
            var svcHost = new ServiceHost(server);
            svcHost.AddServiceEndpoint(typeof(IServerControl), netTcpBinding, GetServerUri(null, "control"));
            svcHost.AddServiceEndpoint(typeof(IDaServer), netTcpBinding, GetServerUri(null, "da"));
            svcHost.AddServiceEndpoint(typeof(IHdaServer), netTcpBinding, GetServerUri(null, "hda"));
            foreach (ServiceEndpoint endpoint in svcHost.Description.Endpoints)
            {
                SetMaxItemsInObjectGraph(endpoint);
            }
            svcHost.Open();
            return svcHost;
        }
    }
}
