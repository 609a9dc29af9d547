// Stand-in for Crad.Windows.Forms.Actions.Action and AboutAction: a command whose text, tooltip, image,
// enabled and visible state are pushed to every menu item and button bound to it by ActionList.SetAction.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Crad.Windows.Forms.Actions {

    /// <summary>
    /// Clicking a bound item raises Execute with the action as sender. A property set on the action
    /// goes to all its items; on binding, the action's properties that are set go to the new item.
    /// </summary>
    public class Action : Component {
        readonly List<Component> targets = new List<Component>();
        string text, toolTipText;
        Image image;
        Keys shortcutKeys;
        bool enabled = true, visible = true;

        public event EventHandler Execute;

        public string Text { get { return text; } set { text = value; Push(i => i.Text = value, b => b.Text = value); } }
        public string ToolTipText { get { return toolTipText; } set { toolTipText = value; Push(i => i.ToolTipText = value, null); } }
        public Image Image { get { return image; } set { image = value; Push(i => i.Image = value, b => b.Image = value); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Push(i => i.Enabled = value, b => b.Enabled = value); } }
        public bool Visible { get { return visible; } set { visible = value; Push(i => i.Visible = value, b => b.Visible = value); } }

        /// <summary>Run from the key handler of the ActionList's container; menu items show the keys.</summary>
        public Keys ShortcutKeys {
            get { return shortcutKeys; }
            set { shortcutKeys = value; Push(ShowShortcut, null); }
        }

        public void DoExecute() {
            if (Execute != null) Execute(this, EventArgs.Empty);
        }

        internal void Bind(Component target) {
            targets.Add(target);
            var item = target as ToolStripItem;
            if (item != null) item.Click += delegate { DoExecute(); };
            var button = target as ButtonBase;
            if (button != null) button.Click += delegate { DoExecute(); };
            Apply(target, i => { if (text != null) i.Text = text; }, b => { if (text != null) b.Text = text; });
            Apply(target, i => { if (toolTipText != null) i.ToolTipText = toolTipText; }, null);
            Apply(target, i => { if (image != null) i.Image = image; }, b => { if (image != null) b.Image = image; });
            Apply(target, i => { i.Enabled = enabled; i.Visible = visible; }, b => { b.Enabled = enabled; b.Visible = visible; });
            Apply(target, ShowShortcut, null);
        }

        void ShowShortcut(ToolStripItem item) {
            var menuItem = item as ToolStripMenuItem;
            if (menuItem != null && shortcutKeys != Keys.None) menuItem.ShortcutKeyDisplayString = new KeysConverter().ConvertToString(shortcutKeys);
        }

        void Push(Action<ToolStripItem> toItem, Action<ButtonBase> toButton) {
            foreach (Component target in targets) Apply(target, toItem, toButton);
        }

        static void Apply(Component target, Action<ToolStripItem> toItem, Action<ButtonBase> toButton) {
            if (target is ToolStripItem) toItem((ToolStripItem)target);
            else if (target is ButtonBase && toButton != null) toButton((ButtonBase)target);
        }
    }

    /// <summary>The "about" command: TextPrefix, a format with {0}, gives the Text with the product name.</summary>
    public class AboutAction : Action, ISupportInitialize {
        string textPrefix;
        bool initializing;

        public string TextPrefix {
            get { return textPrefix; }
            set { textPrefix = value; if (!initializing) ApplyPrefix(); }
        }

        public void BeginInit() { initializing = true; }
        public void EndInit() { initializing = false; ApplyPrefix(); }

        void ApplyPrefix() {
            if (!string.IsNullOrEmpty(textPrefix)) Text = string.Format(textPrefix, Application.ProductName);
        }
    }
}
