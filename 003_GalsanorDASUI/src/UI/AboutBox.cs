using System.Reflection;
using System.Windows.Forms;

namespace Galsanor.DAS.UI {
    /// <summary>
    /// О программе: название, версия и назначение.
    /// </summary>
    public class AboutBox : Form {
        public AboutBox() {
            Dialogs.Setup( this, "О программе " + Application.ProductName, 420, 140 );
            Controls.Add( Dialogs.Label( Application.ProductName, 12, 15 ) );
            Controls.Add( Dialogs.Label( "Версия " + Assembly.GetExecutingAssembly().GetName().Version, 12, 38 ) );
            Controls.Add( Dialogs.Label( "Сервер сбора данных с приборов учёта (OPC DA, OPC HDA)", 12, 61 ) );
            Dialogs.AddButtons( this, DialogResult.OK );
        }
    }
}
