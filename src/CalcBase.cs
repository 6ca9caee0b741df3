using System;

/// <summary>
/// A level of the calculation tree: the engine, a workbook, a worksheet or a table of cell
/// blocks. Each level owns three chain nodes, one for each chain of its tier (the tier is the
/// level passed to the constructor, the chains are the tier plus 1, 2 and 3), and below it
/// either child levels or leaf block nodes. A level is marked dirty while something under it
/// waits to be calculated, so that clean subtrees are skipped.
/// </summary>
internal abstract class CalcBase : IdentifiedObject
{
    internal CalcBase parent;

    internal BlockNode chain1;

    internal BlockNode chain2;

    internal BlockNode chain3;

    private CalcBase[] children;

    private BlockNode[] nodes;

    private int count;

    private bool dirty;

    protected CalcBase()
    {
    }

    internal CalcBase(WorkbookContext context, CalcBase parent, CalcLevel level)
    {
        this.parent = parent;
        chain1 = new BlockNode(context, this, level + 1, NodeFlags.None, 0);
        chain2 = new BlockNode(context, this, level + 2, NodeFlags.None, 0);
        // chain3 takes the cells of circular references (BlockNode.GetLeafChild); its blocks are
        // the ones iterated (flag_4, BlockNode.IsQueued).
        chain3 = new BlockNode(context, this, level + 3, NodeFlags.flag_4, 0);
    }

    /// <summary>
    /// The number of children, or of leaf nodes when the level has no children.
    /// </summary>
    internal int Count()
    {
        return count;
    }

    /// <summary>
    /// The child levels, or null for a level that holds leaf nodes.
    /// </summary>
    internal CalcBase[] Children()
    {
        return children;
    }

    internal BlockNode[] Nodes()
    {
        return nodes;
    }

    internal void SetNodes(BlockNode[] nodes, int count)
    {
        this.nodes = nodes;
        this.count = count;
    }

    /// <summary>
    /// Makes the given levels the children of this level (the engine holds the workbooks, a
    /// workbook its sheets); only the first count entries are used. The array is kept, not
    /// copied.
    /// </summary>
    internal void method_19(CalcBase[] children, int count)
    {
        this.children = children;
        this.count = count;
    }

    /// <summary>
    /// The chain node of the given level: one of this level's three chains, or else one of the
    /// chains of a level above; null when no level holds it.
    /// </summary>
    internal BlockNode method_0(CalcLevel level)
    {
        for (CalcBase owner = this; owner != null; owner = owner.parent)
        {
            if (owner.chain1.Kind() == level)
                return owner.chain1;
            if (owner.chain2.Kind() == level)
                return owner.chain2;
            if (owner.chain3.Kind() == level)
                return owner.chain3;
        }
        return null;
    }

    internal bool IsDirty()
    {
        return dirty;
    }

    /// <summary>
    /// Marks this level, and every level above it that is not marked yet, as having work.
    /// </summary>
    internal void MarkDirty()
    {
        dirty = true;
        if (parent != null && !parent.IsDirty())
        {
            parent.MarkDirty();
        }
    }

    internal void ClearDirty()
    {
        dirty = false;
    }

    /// <summary>
    /// Told by a node of this level that it was refreshed at the given level: the formulas of the
    /// chains above that level, here and in every level above, may read what changed, so they are
    /// to be calculated again (see BlockNode.PropagatePins), and the level is marked so the next
    /// calculation visits it.
    /// </summary>
    internal void method_12(CalcLevel level, bool normalize)
    {
        MarkDirty();
        if (chain1.Kind() > level)
            chain1.PropagatePins(normalize);
        if (chain2.Kind() > level)
            chain2.PropagatePins(normalize);
        if (chain3.Kind() > level)
            chain3.PropagatePins(normalize);
        if (parent != null)
            parent.method_12(level, normalize);
    }

    /// <summary>
    /// Told that one of its leaf nodes was normalized: the level is marked as having work.
    /// </summary>
    internal void method_14()
    {
        MarkDirty();
    }

    /// <summary>
    /// Told that a cell of one of its leaf nodes changed and their formulas are to be calculated
    /// again, normalized first when normalize is set (see BlockNode.PropagatePins): as method_12
    /// for a refresh at the leaf level, so the formulas of this level and the levels above that
    /// read the cell are calculated again too.
    /// </summary>
    internal void method_15(bool normalize)
    {
        method_12(CalcLevel.const_1, normalize);
    }

    /// <summary>
    /// Marks every block of this level and of the levels below it as needing a refresh, so that
    /// the next calculation calculates all their formulas again.
    /// </summary>
    internal void MarkTreeDirty()
    {
        CalcEngine.MarkAllDirty(this);
    }

    /// <summary>
    /// Clears the work marks of this level and of every level below it.
    /// </summary>
    internal virtual void OnReset()
    {
        dirty = false;
        if (children != null)
        {
            for (int i = 0; i < count; i++)
            {
                children[i].OnReset();
            }
        }
    }
}
