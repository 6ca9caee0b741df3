using System.Windows.Forms;

/// <summary>
/// Adapts a Windows Forms TreeNode to ITreeNode. Children added through AddNode must be
/// CheckableTreeNode; any other type casts to null.
/// </summary>
internal class CheckableTreeNode : TreeNode, ITreeNode {
    bool ITreeNode.GetChecked() {
      return Checked;
    }

    void ITreeNode.SetChecked(bool A_0) {
      // Assigns only on change, so setting the current value raises no check events.
      if (Checked != A_0) {
        Checked = A_0;
      }
    }

    int ITreeNode.GetNodeCount() {
      return Nodes.Count;
    }

    ITreeNode ITreeNode.GetParent() {
      return (Parent as ITreeNode);
    }

    object ITreeNode.Tag {
      get { return base.Tag; }
      set { base.Tag = value; }
    }

    string ITreeNode.Text {
      get { return base.Text; }
      set { base.Text = value; }
    }

    void ITreeNode.AddNode(ITreeNode A_0) {
      Nodes.Add(A_0 as CheckableTreeNode);
    }

    void ITreeNode.Expand() {
      base.Expand();
    }

    ITreeNode ITreeNode.GetNode(int A_0) {
      return (Nodes[A_0] as ITreeNode);
    }
}
