// Stand-in for Crad.Windows.Forms.Actions.ActionList: holds the actions, binds menu items and buttons
// to them, and runs an action whose ShortcutKeys are pressed in the container form.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;

namespace Crad.Windows.Forms.Actions {

    public class ActionCollection : Collection<Action> { }

    public class ActionList : Component, ISupportInitialize {
        ContainerControl containerControl;

        public ActionList() { Actions = new ActionCollection(); }

        public ActionCollection Actions { get; private set; }

        /// <summary>Its KeyDown (a form gets KeyPreview) runs the enabled, visible action with the pressed ShortcutKeys.</summary>
        public ContainerControl ContainerControl {
            get { return containerControl; }
            set {
                if (containerControl != null) containerControl.KeyDown -= ContainerKeyDown;
                containerControl = value;
                if (value == null) return;
                var form = value as Form;
                if (form != null) form.KeyPreview = true;
                value.KeyDown += ContainerKeyDown;
            }
        }

        /// <summary>target is a ToolStripItem or a ButtonBase.</summary>
        public void SetAction(Component target, Action action) {
            if (action != null) action.Bind(target);
        }

        public void BeginInit() { }
        public void EndInit() { }

        void ContainerKeyDown(object sender, KeyEventArgs e) {
            foreach (Action action in Actions) {
                if (action.ShortcutKeys != Keys.None && action.ShortcutKeys == e.KeyData && action.Enabled && action.Visible) {
                    e.Handled = e.SuppressKeyPress = true;
                    action.DoExecute();
                    return;
                }
            }
        }
    }
}
