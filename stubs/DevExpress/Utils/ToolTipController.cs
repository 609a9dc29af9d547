// Stand-in for DevExpress.Utils.ToolTipController and DefaultToolTipController: a controller asks its
// GetActiveObjectInfo handlers what to show at the mouse and shows the text in a WinForms ToolTip.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils {

    public enum DefaultBoolean { True, False, Default }

    public delegate void ToolTipControllerGetActiveObjectInfoEventHandler(object sender, ToolTipControllerGetActiveObjectInfoEventArgs e);

    public class ToolTipControlInfo {
        public ToolTipControlInfo(object obj, string text) { Object = obj; Text = text; }
        public object Object { get; private set; }
        public string Text { get; private set; }
    }

    public class ToolTipControllerGetActiveObjectInfoEventArgs : EventArgs {
        public ToolTipControllerGetActiveObjectInfoEventArgs(Control selectedControl, Point controlMousePosition) {
            SelectedControl = selectedControl;
            ControlMousePosition = controlMousePosition;
        }
        public Control SelectedControl { get; private set; }
        public Point ControlMousePosition { get; private set; }
        /// <summary>Set by a handler to the object under the mouse and its text; left null, no tip is shown.</summary>
        public ToolTipControlInfo Info { get; set; }
    }

    /// <summary>
    /// The controls of this library report mouse moves to DefaultController. A tip shows after
    /// InitialDelay, or ReshowDelay while another tip was just shown, and stays while the mouse is
    /// over the same object.
    /// </summary>
    public class ToolTipController : Component {
        static ToolTipController defaultController;
        readonly ToolTip toolTip = new ToolTip();
        readonly Timer timer = new Timer();
        Control control;
        ToolTipControlInfo info;
        Point position;
        bool shown;

        public ToolTipController() {
            InitialDelay = 500;
            ReshowDelay = 100;
            timer.Tick += ShowHint;
        }

        public static ToolTipController DefaultController {
            get { return defaultController ?? (defaultController = new ToolTipController()); }
        }

        public int InitialDelay { get; set; }
        public int ReshowDelay { get; set; }
        public bool Rounded { get; set; }
        public bool ShowBeak { get; set; }

        public event ToolTipControllerGetActiveObjectInfoEventHandler GetActiveObjectInfo;

        internal void ProcessMove(Control source, Point pt) {
            var e = new ToolTipControllerGetActiveObjectInfoEventArgs(source, pt);
            if (GetActiveObjectInfo != null) GetActiveObjectInfo(this, e);
            if (e.Info != null && info != null && source == control && Equals(e.Info.Object, info.Object) && e.Info.Text == info.Text) return;
            bool wasShown = shown;
            HideHint();
            if (e.Info == null) return;
            control = source;
            info = e.Info;
            position = pt;
            timer.Interval = Math.Max(1, wasShown ? ReshowDelay : InitialDelay);
            timer.Start();
        }

        internal void HideHint() {
            timer.Stop();
            if (control != null && shown) toolTip.Hide(control);
            control = null;
            info = null;
            shown = false;
        }

        void ShowHint(object sender, EventArgs e) {
            timer.Stop();
            if (control == null || control.IsDisposed) return;
            toolTip.Show(info.Text, control, position.X, position.Y + 20);
            shown = true;
        }
    }

    /// <summary>Places on a form the settings of ToolTipController.DefaultController.</summary>
    public class DefaultToolTipController : Component {
        public DefaultToolTipController(IContainer container) { container.Add(this); }

        public ToolTipController DefaultController { get { return ToolTipController.DefaultController; } }

        /// <summary>Tips are shown as plain text here, so the setting changes nothing.</summary>
        public void SetAllowHtmlText(Control control, DefaultBoolean value) { }
    }
}
