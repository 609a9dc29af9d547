// Stand-in for DevExpress.XtraEditors.SplitContainerControl: two panels and a draggable splitter on
// WinForms, with the collapse and fixed-panel settings the configurator uses.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraEditors {

    public enum SplitCollapsePanel { None, Panel1, Panel2 }

    public enum SplitFixedPanel { None, Panel1, Panel2 }

    public class SplitGroupPanel : Panel { }

    /// <summary>
    /// Horizontal puts the panels side by side, otherwise Panel1 is above Panel2. SplitterPosition is
    /// the size of the fixed panel (of Panel1 when none is fixed), so the other panel takes up a
    /// resize. Collapsed hides CollapsePanel and gives the whole area to the other panel.
    /// </summary>
    public class SplitContainerControl : Control, ISupportInitialize {
        const int SplitterSize = 6;
        bool horizontal = true, collapsed, dragging;
        int splitterPosition = 100;
        SplitFixedPanel fixedPanel = SplitFixedPanel.Panel1;
        SplitCollapsePanel collapsePanel;

        public SplitContainerControl() {
            Panel1 = new SplitGroupPanel();
            Panel2 = new SplitGroupPanel();
            Controls.Add(Panel1);
            Controls.Add(Panel2);
        }

        public SplitGroupPanel Panel1 { get; private set; }
        public SplitGroupPanel Panel2 { get; private set; }
        public bool Horizontal { get { return horizontal; } set { horizontal = value; PerformLayout(); } }
        public int SplitterPosition { get { return splitterPosition; } set { splitterPosition = value; PerformLayout(); } }
        public SplitFixedPanel FixedPanel { get { return fixedPanel; } set { fixedPanel = value; PerformLayout(); } }
        public SplitCollapsePanel CollapsePanel { get { return collapsePanel; } set { collapsePanel = value; PerformLayout(); } }
        public bool Collapsed { get { return collapsed; } set { collapsed = value; PerformLayout(); } }

        public void SetPanelCollapsed(bool collapse) { Collapsed = collapse; }

        public void BeginInit() { }
        public void EndInit() { PerformLayout(); }

        int Length { get { return horizontal ? ClientSize.Width : ClientSize.Height; } }

        protected override void OnLayout(LayoutEventArgs e) {
            base.OnLayout(e);
            SplitGroupPanel hidden = !collapsed ? null : collapsePanel == SplitCollapsePanel.Panel1 ? Panel1
                                   : collapsePanel == SplitCollapsePanel.Panel2 ? Panel2 : null;
            Panel1.Visible = hidden != Panel1;
            Panel2.Visible = hidden != Panel2;
            if (hidden != null) {
                (hidden == Panel1 ? Panel2 : Panel1).Bounds = ClientRectangle;
                return;
            }
            int size1 = fixedPanel == SplitFixedPanel.Panel2 ? Length - splitterPosition - SplitterSize : splitterPosition;
            size1 = Math.Max(0, Math.Min(size1, Length - SplitterSize));
            int size2 = Math.Max(0, Length - size1 - SplitterSize);
            if (horizontal) {
                Panel1.Bounds = new Rectangle(0, 0, size1, ClientSize.Height);
                Panel2.Bounds = new Rectangle(size1 + SplitterSize, 0, size2, ClientSize.Height);
            } else {
                Panel1.Bounds = new Rectangle(0, 0, ClientSize.Width, size1);
                Panel2.Bounds = new Rectangle(0, size1 + SplitterSize, ClientSize.Width, size2);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            dragging = e.Button == MouseButtons.Left;
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            Cursor = horizontal ? Cursors.VSplit : Cursors.HSplit;
            if (!dragging) return;
            int size1 = (horizontal ? e.X : e.Y) - SplitterSize / 2;
            SplitterPosition = fixedPanel == SplitFixedPanel.Panel2 ? Length - size1 - SplitterSize : size1;
        }

        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            dragging = false;
        }
    }
}
