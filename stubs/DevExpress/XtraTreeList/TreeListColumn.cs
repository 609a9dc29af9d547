// Stand-in for DevExpress.XtraTreeList.Columns (TreeListColumn and its collection) and
// DevExpress.XtraTreeList.Data.UnboundColumnType: the members the configurator sets and reads.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.XtraTreeList.Columns {

    /// <summary>
    /// These flags are only stored here and nothing in this stub reads them; in DevExpress they
    /// control editing, moving, sorting and the Customization Form.
    /// </summary>
    public class TreeListOptionsColumn {
        public bool AllowEdit { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowMoveToCustomizationForm { get; set; }
        public bool AllowSort { get; set; }
        public bool ReadOnly { get; set; }
        public bool ShowInCustomizationForm { get; set; }
    }

    /// <summary>
    /// A column shows the node values kept under its AbsoluteIndex. Visible columns are ordered by
    /// VisibleIndex; hiding a column sets VisibleIndex to -1, and a non-negative VisibleIndex shows it.
    /// </summary>
    public class TreeListColumn {
        int width = 75, visibleIndex = -1;
        string caption;

        public TreeList TreeList { get; internal set; }
        public int AbsoluteIndex { get; internal set; }
        public string Name { get; set; }
        public string FieldName { get; set; }
        public string Caption { get { return caption; } set { caption = value; Changed(); } }
        public int MinWidth { get; set; }
        public int Width { get { return width; } set { width = value; Changed(); } }
        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
        public Data.UnboundColumnType UnboundType { get; set; }
        public bool AllowIncrementalSearch { get; set; }

        public bool Visible {
            get { return visibleIndex >= 0; }
            set {
                if (value == Visible) return;
                VisibleIndex = !value ? -1 : TreeList == null ? 0 : TreeList.Columns.Where(c => c.Visible).Count();
            }
        }

        public int VisibleIndex {
            get { return visibleIndex; }
            set { visibleIndex = value < 0 ? -1 : value; Changed(); }
        }

        void Changed() {
            if (TreeList != null) TreeList.LayoutChanged();
        }
    }

    public class TreeListColumnCollection : IEnumerable<TreeListColumn> {
        readonly TreeList owner;
        readonly List<TreeListColumn> list = new List<TreeListColumn>();
        internal TreeListColumnCollection(TreeList owner) { this.owner = owner; }

        public int Count { get { return list.Count; } }
        public TreeListColumn this[int index] { get { return list[index]; } }
        /// <summary>The column with this FieldName, or null.</summary>
        public TreeListColumn this[string fieldName] { get { return list.FirstOrDefault(c => c.FieldName == fieldName); } }

        public void Add(TreeListColumn column) {
            column.TreeList = owner;
            column.AbsoluteIndex = list.Count;
            list.Add(column);
            owner.LayoutChanged();
        }

        public void AddRange(TreeListColumn[] columns) {
            foreach (TreeListColumn column in columns) Add(column);
        }

        public IEnumerator<TreeListColumn> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace DevExpress.XtraTreeList.Data {
    /// <summary>
    /// This stub has only three members; the DevExpress enum also has Integer, Decimal, DateTime
    /// and Boolean.
    /// </summary>
    public enum UnboundColumnType { Bound, String, Object }
}
