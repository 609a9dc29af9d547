using Galsanor.Comms.Connections;
using Galsanor.Comms.Win;

namespace Galsanor.Comms
{
    /// <summary>
    /// Монитор обмена: окно MonitorForm с кадрами всех открытых соединений процесса.
    /// </summary>
    public class CommMonitor
    {
        private static readonly CommMonitor instance = new CommMonitor();
        public static CommMonitor Instance { get { return instance; } }

        private MonitorForm form;

        /// <summary>
        /// Открывает окно монитора (или выводит уже открытое на передний план).
        /// </summary>
        public void StartMonitor()
        {
            if (form == null || form.IsDisposed)
            {
                form = new MonitorForm(this);
                form.FormClosed += (s, e) => Connection.MonitorFeed -= feed;
                Connection.MonitorFeed += feed;
            }
            form.Show();
            form.Activate();
        }

        private void feed(Connection.MonitorEvent evt)
        {
            var f = form;
            if (f != null && !f.IsDisposed) { f.AddEvent(evt); }
        }

        /// <summary> открытые соединения процесса </summary>
        public Connection[] GetConnections()
        {
            return Connection.OpenConnections;
        }
    }
}
