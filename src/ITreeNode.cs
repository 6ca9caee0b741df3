/// <summary>
/// A node in a display tree with a check mark, a parent and indexed children.
/// </summary>
internal interface ITreeNode
{
    bool GetChecked();
    void SetChecked(bool value);
    int GetNodeCount();
    ITreeNode GetParent();
    /// <summary>
    /// The tag object associated with this node.
    /// </summary>
    object Tag { get; set; }
    /// <summary>
    /// The text to display in the tree.
    /// </summary>
    string Text { get; set; }
    void AddNode(ITreeNode node);
    /// <summary>
    /// Expands the children of this node.
    /// </summary>
    void Expand();
    /// <summary>
    /// Returns the child at the given index.
    /// </summary>
    ITreeNode GetNode(int index);
}
