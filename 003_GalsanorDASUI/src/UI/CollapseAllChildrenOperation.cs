using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;

namespace Galsanor.DAS.UI {
    /// <summary>
    /// Сворачивает узел и всех его потомков (для TreeList.NodesIterator.DoOperation).
    /// </summary>
    public class CollapseAllChildrenOperation : TreeListOperation {
        private TreeListNode root;

        public CollapseAllChildrenOperation( TreeListNode root ) {
            this.root = root;
        }

        public override void Execute( TreeListNode node ) {
            for (TreeListNode n = node; n != null; n = n.ParentNode) {
                if (n == root) {
                    node.Expanded = false;
                    return;
                }
            }
        }
    }
}
