using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Galsanor.WinUtils
{
    /// <summary>
    /// Не дает системе уснуть, пока идет опрос (каждый поток шины вызывает PreventSleep при
    /// старте и AllowSleep при выходе). Под Mono нет Win32-функций питания, поэтому, пока есть хоть
    /// один запрос, держится блокировка systemd-inhibit; где ее нет, вызовы ничего не делают.
    /// </summary>
    public static class SleepUtil
    {
        private static readonly object sync = new object();
        private static int requests;
        private static Process inhibitor;

        /// <param name="keepDisplayOn">не гасить и экран (блокировать и простой)</param>
        public static void PreventSleep(bool keepDisplayOn)
        {
            lock (sync)
            {
                if (requests++ > 0) return;
                var psi = new ProcessStartInfo("systemd-inhibit",
                    "--what=" + (keepDisplayOn ? "sleep:idle" : "sleep") + " --who=Galsanor --why=опрос --mode=block cat")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                try
                {
                    inhibitor = Process.Start(psi);
                }
                catch (Win32Exception)
                {
                    inhibitor = null;
                }
            }
        }

        public static void AllowSleep()
        {
            lock (sync)
            {
                if (requests == 0 || --requests > 0 || inhibitor == null) return;
                // блокировка держится, пока открыт ввод cat
                inhibitor.StandardInput.Close();
                inhibitor.Dispose();
                inhibitor = null;
            }
        }
    }
}
