using System;
using System.Windows.Forms;

namespace Galsanor.DAS.UI {
    /// <summary>
    /// Ожидание запроса к серверу. Закрывается владельцем (DialogResult = OK) по завершении запроса;
    /// "Отмена" вызывает обработчик отмены и закрывает окно.
    /// </summary>
    public class WaitForm : Form {
        public WaitForm( EventHandler onCancel ) {
            Dialogs.Setup( this, Application.ProductName, 300, 110 );
            ControlBox = false;
            Controls.Add( Dialogs.Label( "Выполняется запрос к серверу...", 12, 15 ) );
            Controls.Add( new ProgressBar { Style = ProgressBarStyle.Marquee, Left = 12, Top = 40, Width = 276 } );
            Dialogs.AddButtons( this, DialogResult.Cancel );
            ((Button)CancelButton).Click += onCancel;
        }
    }
}
