// Stand-in for DevExpress.XtraTreeList.Nodes (TreeListNode, TreeListNodes) and Nodes.Operations
// (TreeListNodesIterator, TreeListOperation): the members the configurator calls, on WinForms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes.Operations;

namespace DevExpress.XtraTreeList.Nodes {

    /// <summary>
    /// An unbound node. Cell values are kept by the column's AbsoluteIndex; a column may be named by
    /// that index, by its FieldName or by the column itself.
    /// </summary>
    public class TreeListNode {
        object[] values = new object[0];
        bool expanded;
        int imageIndex = -1, selectImageIndex = -1, stateImageIndex = -1;

        internal TreeListNode(TreeList treeList) {
            TreeList = treeList;
            Nodes = new TreeListNodes(null, this);
        }

        /// <summary>The tree the node is shown in; null once the node is removed from it.</summary>
        public TreeList TreeList { get; private set; }
        public TreeListNodes Nodes { get; private set; }
        public object Tag { get; set; }
        public TreeListNode ParentNode { get { return Owner == null ? null : Owner.ParentNode; } }
        /// <summary>
        /// In this stub HasChildren is read-only and true only when Nodes holds children; in
        /// DevExpress it can also be set, to show an expand button before the children are loaded.
        /// </summary>
        public bool HasChildren { get { return Nodes.Count > 0; } }
        public int ImageIndex { get { return imageIndex; } set { imageIndex = value; Changed(); } }
        public int SelectImageIndex { get { return selectImageIndex; } set { selectImageIndex = value; Changed(); } }
        public int StateImageIndex { get { return stateImageIndex; } set { stateImageIndex = value; Changed(); } }

        public int Level {
            get {
                int level = 0;
                for (TreeListNode p = ParentNode; p != null; p = p.ParentNode) level++;
                return level;
            }
        }

        public bool Selected {
            get { return TreeList != null && TreeList.Selection.Contains(this); }
            set {
                if (TreeList == null) return;
                if (value) TreeList.Selection.Add(this); else TreeList.Selection.Remove(this);
            }
        }

        /// <summary>Expanding a node that has children raises the tree's BeforeExpand first, which may replace them.</summary>
        public bool Expanded {
            get { return expanded; }
            set {
                if (value == expanded) return;
                if (value && HasChildren && TreeList != null) {
                    var e = new BeforeExpandEventArgs(this);
                    TreeList.RaiseBeforeExpand(e);
                    if (!e.CanExpand) return;
                }
                expanded = value;
                if (TreeList != null) TreeList.NodeExpandedChanged(this);
            }
        }

        public void ExpandAll() {
            Expanded = true;
            foreach (TreeListNode node in Nodes.ToArray()) node.ExpandAll();
        }

        public object this[object columnID] {
            get { return GetValue(columnID); }
            set { SetValue(columnID, value); }
        }

        public object GetValue(object columnID) {
            int i = ValueIndex(columnID);
            return i >= 0 && i < values.Length ? values[i] : null;
        }

        public void SetValue(object columnID, object value) {
            int i = ValueIndex(columnID);
            if (i < 0) return;
            if (i >= values.Length) Array.Resize(ref values, i + 1);
            values[i] = value;
            Changed();
        }

        /// <summary>
        /// This stub returns plain Convert.ToString of the stored value; DevExpress gives the text
        /// as the column's editor and display format show it.
        /// </summary>
        public string GetDisplayText(object columnID) {
            return Convert.ToString(GetValue(columnID));
        }

        internal TreeListNodes Owner { get; set; }

        internal bool IsChildOf(TreeListNode ancestor) {
            for (TreeListNode p = ParentNode; p != null; p = p.ParentNode) {
                if (p == ancestor) return true;
            }
            return false;
        }

        internal void Detach() {
            TreeList = null;
            foreach (TreeListNode node in Nodes) node.Detach();
        }

        int ValueIndex(object columnID) {
            if (columnID is int) return (int)columnID;
            var column = columnID as TreeListColumn;
            if (column == null && columnID is string && TreeList != null) column = TreeList.Columns[(string)columnID];
            return column == null ? -1 : column.AbsoluteIndex;
        }

        void Changed() {
            if (TreeList != null) TreeList.Invalidate();
        }
    }

    public class TreeListNodes : IEnumerable<TreeListNode> {
        readonly List<TreeListNode> list = new List<TreeListNode>();
        readonly TreeList rootTree;

        internal TreeListNodes(TreeList rootTree, TreeListNode parentNode) {
            this.rootTree = rootTree;
            ParentNode = parentNode;
        }

        public TreeListNode ParentNode { get; private set; }
        public int Count { get { return list.Count; } }
        public TreeListNode this[int index] { get { return list[index]; } }

        public void Clear() {
            TreeListNode[] removed = list.ToArray();
            list.Clear();
            Removed(removed);
        }

        public IEnumerator<TreeListNode> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal void Add(TreeListNode node) {
            node.Owner = this;
            list.Add(node);
            if (TreeList != null) TreeList.LayoutChanged();
        }

        internal void Remove(TreeListNode node) {
            if (list.Remove(node)) Removed(new[] { node });
        }

        TreeList TreeList { get { return ParentNode == null ? rootTree : ParentNode.TreeList; } }

        void Removed(TreeListNode[] nodes) {
            TreeList tree = TreeList;
            foreach (TreeListNode node in nodes) node.Owner = null;
            if (tree != null) tree.NodesRemoved(nodes);
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes.Operations {

    /// <summary>Work done on each node that TreeListNodesIterator visits.</summary>
    public abstract class TreeListOperation {
        /// <summary>
        /// DevExpress's TreeListOperation also has NeedsVisitChildren and CanContinueIteration, to
        /// skip a branch or stop early; this stub has neither, so Visit always goes through every
        /// node.
        /// </summary>
        public abstract void Execute(TreeListNode node);
    }

    public class TreeListNodesIterator {
        readonly TreeList treeList;
        internal TreeListNodesIterator(TreeList treeList) { this.treeList = treeList; }

        /// <summary>Visits every node of the tree, parents before children, collapsed branches included.</summary>
        public void DoOperation(TreeListOperation operation) {
            Visit(treeList.Nodes, operation);
        }

        static void Visit(TreeListNodes nodes, TreeListOperation operation) {
            foreach (TreeListNode node in nodes.ToArray()) {
                operation.Execute(node);
                Visit(node.Nodes, operation);
            }
        }
    }
}
