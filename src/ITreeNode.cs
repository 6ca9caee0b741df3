/// <summary>
/// A node in a display tree with a parent, a level and indexed children.
/// </summary>
internal interface ITreeNode
{
    /// <summary>
    /// Returns true if this node is expanded.
    /// </summary>
    bool IsExpanded();
    void SetExpanded(bool value);
    /// <summary>
    /// Depth of this node in the tree.
    /// </summary>
    int GetLevel();
    ITreeNode GetParent();
    /// <summary>
    /// The tag object associated with this node.
    /// </summary>
    object Tag { get; set; }
    /// <summary>
    /// The text to display in the tree.
    /// </summary>
    string Text { get; set; }
    void AddNode(ITreeNode value);
    /// <summary>
    /// Expands the children of this node.
    /// </summary>
    void Expand();
    /// <summary>
    /// Returns the child at the given index.
    /// </summary>
    ITreeNode GetNode(int index);
}
