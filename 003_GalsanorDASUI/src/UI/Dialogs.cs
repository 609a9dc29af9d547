using System.Drawing;
using System.Windows.Forms;

namespace Galsanor.DAS.UI {
    /// <summary>
    /// Общее оформление диалогов конфигуратора: заголовок, размер, кнопки внизу справа.
    /// </summary>
    internal static class Dialogs {
        internal static void Setup( Form form, string text, int width, int height ) {
            form.Text = text;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = form.MinimizeBox = form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.ClientSize = new Size( width, height );
        }

        /// <summary>
        /// Кнопки с результатами results справа налево в их порядке: "OK" - кнопка по Enter,
        /// "Отмена" - по Esc.
        /// </summary>
        internal static void AddButtons( Form form, params DialogResult[] results ) {
            int x = form.ClientSize.Width - 12;
            for (int i = results.Length - 1; i >= 0; i--) {
                x -= 75;
                var button = new Button { Text = results[i] == DialogResult.OK ? "OK" : "Отмена", DialogResult = results[i],
                                          Location = new Point( x, form.ClientSize.Height - 35 ), Width = 75,
                                          Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
                x -= 8;
                form.Controls.Add( button );
                if (results[i] == DialogResult.OK) form.AcceptButton = button;
                if (results[i] == DialogResult.Cancel || results.Length == 1) form.CancelButton = button;
            }
        }

        internal static Label Label( string text, int left, int top ) {
            return new Label { Location = new Point( left, top ), AutoSize = true, Text = text };
        }
    }
}
