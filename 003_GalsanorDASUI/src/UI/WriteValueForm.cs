using System.Windows.Forms;

namespace Galsanor.DAS.UI {
    /// <summary>
    /// Ввод значения для записи в тег.
    /// </summary>
    public class WriteValueForm : Form {
        private TextBox valueBox = new TextBox { Left = 12, Top = 40, Width = 376 };

        public WriteValueForm( string tagPath ) {
            Dialogs.Setup( this, "Запись значения", 400, 115 );
            Controls.Add( Dialogs.Label( "тег " + tagPath, 12, 15 ) );
            Controls.Add( valueBox );
            Dialogs.AddButtons( this, DialogResult.OK, DialogResult.Cancel );
        }

        public string Value { get { return valueBox.Text; } set { valueBox.Text = value; } }
    }
}
