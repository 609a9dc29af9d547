using System;
using System.Threading;
using System.Windows.Forms;

namespace Galsanor.DAS.UI {
    /// <summary>
    /// Охрана удалённого вызова: пока вызов к серверу выполняется (блок using), потеря канала
    /// (NeedExit) не закрывает программу; выход выполняется по завершении последнего вызова.
    /// </summary>
    public sealed class RemoteCallGuard : IDisposable {
        private static int callsInProgress;
        private static int exitRequested;

        public RemoteCallGuard() {
            Interlocked.Increment( ref callsInProgress );
        }

        public void Dispose() {
            if (Interlocked.Decrement( ref callsInProgress ) == 0 && exitRequested != 0)
                exit();
        }

        /// <summary>
        /// Канал связи с сервером закрыт или неисправен: работа конфигуратора завершается.
        /// </summary>
        public static void NeedExit() {
            if (Interlocked.Exchange( ref exitRequested, 1 ) == 0 && callsInProgress == 0)
                exit();
        }

        private static void exit() {
            Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (form != null && form.IsHandleCreated)
                form.BeginInvoke( new MethodInvoker( Application.Exit ) );
            else
                Application.Exit();
        }
    }
}
