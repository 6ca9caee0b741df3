/// <summary>
/// Keeps an array of BlockNode children and creates them on demand. GetCell grows the array when
/// the index is past its end, filling every new slot, while TryGetCell returns null past the end
/// and never grows it.
/// </summary>
internal class CellTable : CalcBase
{
  private readonly byte nodeLevel;

  protected CellTable()
  {
  }

  internal CellTable(WorkbookContext context, CalcBase parent, CalcLevel level, CalcLevel childLevel)
    : base(context, parent, level)
  {
    this.nodeLevel = (byte) childLevel;
  }

  internal BlockNode GetCell(WorkbookContext context, int index)
  {
    BlockNode[] nodes = this.Nodes();
    return index < nodes.Length ? nodes[index] : this.Grow(context, index);
  }

  internal BlockNode TryGetCell(int index)
  {
    BlockNode[] nodes = this.Nodes();
    return index >= nodes.Length ? null : nodes[index];
  }

  [System.Runtime.CompilerServices.SpecialName]
  private CalcLevel NodeLevel()
  {
    return (CalcLevel) this.nodeLevel;
  }

  private BlockNode Grow(WorkbookContext context, int index)
  {
    BlockNode[] grown = new BlockNode[index + 1];
    int count = this.Nodes().Length;
    ArrayUtil.CopyElements(this.Nodes(), grown, count);
    while (true)
    {
      // Each new node gets the child level passed at construction and its own index, so after Grow
      // every slot from the old length up to index holds a node.
      grown[count] = new BlockNode(context, this, this.NodeLevel(), NodeFlags.flag_2, count);
      if (count == index)
        break;
      ++count;
    }
    this.SetNodes(grown, grown.Length);
    return grown[index];
  }
}
