// The program's start: a second start shows the running copy's window (the named event uiLoaded)
// and exits; else it loads the configuration named on the command line (or the last one used), hosts
// the server (Loader.HostServer) and runs the configurator window until it closes or the server's Shutdown.
using System;
using System.ServiceModel;
using System.Threading;
using Galsanor.Comms;
using Galsanor.Core;

namespace Galsanor.DAS
{
    public static class DasMain
    {
        /// <summary>
        /// Сервер запускается при загрузке программы (настройка autostart); окно стартует свёрнутым
        /// </summary>
        public static bool autostart = Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["autostart"]);
        /// <summary>
        /// Сервер размещён в этом процессе (null - окно работает без сервера)
        /// </summary>
        public static ServiceHost serverHost;
        /// <summary>
        /// Сигнал окну показаться (именованное событие программы: его устанавливает повторный запуск)
        /// </summary>
        public static EventWaitHandle uiLoaded;

        private const string lastConfigKey = "lastConfig";

        [STAThread]
        static void Main(string[] args)
        {
            bool createdNew;
            uiLoaded = new EventWaitHandle(false, EventResetMode.ManualReset, "GalsanorDAS.uiLoaded", out createdNew);
            if (!createdNew)
            {
                // программа уже запущена: её окно покажется, второй сервер не нужен
                uiLoaded.Set();
                return;
            }
            var settings = Loader.OpenSettings();
            string cfgFile = args.Length > 0 ? System.IO.Path.GetFullPath(args[0]) : settings.AppSettings.Settings[lastConfigKey]?.Value;
            if (args.Length > 0)
            {
                settings.AppSettings.Settings.Remove(lastConfigKey);
                settings.AppSettings.Settings.Add(lastConfigKey, cfgFile);
                settings.Save(System.Configuration.ConfigurationSaveMode.Modified);
            }
            var shutdown = new ManualResetEvent(false);
            using (var server = new DataServer(cfgFile, Loader.CreateLogger(), CommsLogLevel.DEBUG, () => shutdown.Set()))
            {
                serverHost = Loader.HostServer(server);
                if (autostart)
                {
                    server.Start("автозапуск");
                }
                // окно конфигуратора в этом процессе; выгрузка сервера (Shutdown) закрывает и его
                ThreadPool.RegisterWaitForSingleObject(shutdown, (state, timedOut) => UI.RemoteCallGuard.NeedExit(), null, Timeout.Infinite, true);
                System.Windows.Forms.Application.Run(new UI.MainForm());
                try
                {
                    serverHost.Close(TimeSpan.FromSeconds(5));
                }
                catch
                {
                    serverHost.Abort();
                }
            }
        }
    }
}
