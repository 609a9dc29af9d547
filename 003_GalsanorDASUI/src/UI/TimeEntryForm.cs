using System;
using System.Drawing;
using System.Windows.Forms;

namespace Galsanor.DAS.UI {
    /// <summary>
    /// Параметры чтения архива: начало и конец интервала (без отметки - открытая граница,
    /// DateTime.MinValue), число значений (0 - все) и включение граничных значений.
    /// </summary>
    public class TimeEntryForm : Form {
        private DateTimePicker startPicker = timePicker( 12 );
        private DateTimePicker endPicker = timePicker( 42 );
        private NumericUpDown numValuesBox = new NumericUpDown { Location = new Point( 130, 72 ), Width = 80, Maximum = 100000 };
        private CheckBox includeBoundsBox = new CheckBox { Location = new Point( 12, 102 ), Width = 250, Text = "включать граничные значения" };

        public TimeEntryForm() {
            Dialogs.Setup( this, "Чтение архива", 340, 170 );
            startPicker.Value = DateTime.Today.AddDays( -1 );
            endPicker.Value = DateTime.Now;
            Controls.AddRange( new Control[] { Dialogs.Label( "начало", 12, 15 ), startPicker, Dialogs.Label( "конец", 12, 45 ), endPicker,
                                               Dialogs.Label( "число значений", 12, 75 ), numValuesBox, includeBoundsBox } );
            Dialogs.AddButtons( this, DialogResult.OK, DialogResult.Cancel );
        }

        public DateTime Start { get { return startPicker.Checked ? startPicker.Value : DateTime.MinValue; } }
        public DateTime End { get { return endPicker.Checked ? endPicker.Value : DateTime.MinValue; } }
        public int NumValues { get { return (int)numValuesBox.Value; } }
        public bool IncludeBounds { get { return includeBoundsBox.Checked; } }

        private static DateTimePicker timePicker( int top ) {
            return new DateTimePicker { Location = new Point( 130, top ), Width = 195, Format = DateTimePickerFormat.Custom,
                                        CustomFormat = "dd.MM.yyyy HH:mm:ss", ShowCheckBox = true, Checked = true };
        }
    }
}
