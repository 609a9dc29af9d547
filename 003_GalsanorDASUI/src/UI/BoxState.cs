namespace Galsanor.DAS.UI {
    /// <summary>
    /// Отметка узла в дереве выбора ветви (AddBranchForm): хранится в TreeListNode.StateImageIndex
    /// как индекс картинки флажка; -1 - узел без отметки.
    /// </summary>
    public enum BoxState {
        Unchecked = 0,
        Checked = 1
    }
}
