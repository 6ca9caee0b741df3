/*
 * Builds the sort part of a navigation tree, with one options node that holds a sort spec and one
 * child node for each of its sort keys. Key nodes reach the spec, the sort cache and the explorer
 * through their parent options node. Each edit is bracketed by RequestRecalc and RequestRedraw,
 * stores the spec in the sort cache and flags the key nodes through the explorer. SyncKeyNodes
 * then makes the child count match the key count again.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Windows.Forms;

/// <summary>
/// Base class whose capability checks (CanSort2, CanAddKey, IsLocked, IsEnabled) return false and
/// whose Apply and Reload do nothing, so subclasses opt in by overriding them.
/// </summary>
internal abstract class SortNodeBase : ExplorerNode
{
    internal SortNodeBase(TreeNavigationForm form) : base(form)
    {
    }

    internal virtual bool CanSort2()
    {
        return false;
    }

    internal virtual bool CanAddKey()
    {
        return false;
    }

    internal bool IsSelectionSortable()
    {
        // Sortability comes from the validator's CanGroupSingleArea flag, so the selection has to
        // be a single area.
        return GetValidator().CanGroupSingleArea;
    }

    internal virtual bool IsLocked()
    {
        return false;
    }

    internal virtual bool IsEnabled()
    {
        return false;
    }

    internal RENNOTIA.Windows.Forms.SortExplorer GetExplorer()
    {
        // The cast throws InvalidCastException if the main form is not a SortExplorer.
        return (RENNOTIA.Windows.Forms.SortExplorer)GetMainForm();
    }

    internal SortHistory GetSortCache()
    {
        return GetController().GetContext();
    }

    internal virtual void Apply()
    {
    }

    internal virtual void Reload()
    {
    }

    internal class SortOptionsNode : SortNodeBase
    {
        private SortSpec sortSpec;

        internal SortOptionsNode(TreeNavigationForm form) : base(form)
        {
            // Construction has side effects: the node adds itself to the form's tree view, loads a
            // spec and creates its key children.
            Initialize();
        }

        internal override string GetNodeName()
        {
            return "Sort";
        }

        internal override bool CanSort2()
        {
            return true;
        }

        internal override bool CanAddKey()
        {
            if (IsSelectionSortable())
            {
                IRange range = GetVisibleRange();
                // Keys are limited by the number of lines across the sort direction. For a 5-row
                // by 3-column range with 3 keys, a non-Rows orientation gives 5 > 3, which is
                // true, while Rows gives 3 > 3, which is false.
                if (sortSpec.GetOrientation() != SortOrientation.Rows)
                {
                    return range.RowCount > sortSpec.GetKeys().Count;
                }
                return range.ColumnCount > sortSpec.GetKeys().Count;
            }
            return false;
        }

        internal SortSpec GetSortSpec()
        {
            return sortSpec;
        }

        internal override void Apply()
        {
            // RequestRedraw sits in the finally block, so it runs even if AddKey, Store or the
            // invalidation throws.
            RequestRecalc();
            try
            {
                // Tag briefly holds the new key. SyncKeyNodes swaps it for the node created for
                // that key.
                Tag = sortSpec.AddKey();
                Store();
                GetExplorer().InvalidateFlagSortKeyNodes(false);
            }
            finally
            {
                RequestRedraw();
            }
        }

        internal void Store()
        {
            GetSortCache().Remember(sortSpec);
        }

        internal bool ApplyState()
        {
            RangeCommands.SortCommand command = new RangeCommands.SortCommand(GetVisibleRange(), sortSpec);
            // The spec is remembered before the command runs, so it stays in the cache even if the
            // command fails.
            Store();
            return ExecuteCommand(command);
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            // The registry keeps one panel per type, so an existing panel is reused and only
            // refilled by ApplyValue.
            OptionsPanelBase panel = registry.FindByType(typeof(SortOrientationPanel));
            if (panel == null)
            {
                panel = new SortOrientationPanel(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        private void Initialize()
        {
            Text = "Sort Options";
            GetMainForm().TreeView.Nodes.Add(this);
            LoadSortSpec();
            SyncKeyNodes();
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((SortOrientationPanel)panel).Load(sortSpec);
        }

        internal void SyncKeyNodes()
        {
            List<SortKey> keys = sortSpec.GetKeys();
            int keyCount = keys.Count;
            int nodeCount = Nodes.Count;
            // When there are more keys than nodes, nodes are appended for the extra keys.
            if (keyCount > nodeCount)
            {
                for (int i = nodeCount; i < keyCount; i++)
                {
                    SortKeyNode keyNode = new SortKeyNode(GetMainForm());
                    Nodes.Add(keyNode);
                    // This matches the key that Apply left in Tag, so Tag ends up pointing at that
                    // key's node.
                    if (Tag == keys[i])
                    {
                        Tag = keyNode;
                    }
                }
                RunPendingAction(false, false);
            }
            else if (keyCount < nodeCount)
            {
                // Surplus nodes are removed from the end. With 4 nodes and 2 keys, index 3 is
                // removed and then index 2.
                int index = nodeCount;
                while (index-- > keyCount)
                {
                    Nodes.RemoveAt(index);
                }
            }
            // Only nodes created in this call get an index. With 1 node and 3 keys, nodes 1 and 2
            // become "Key 2" and "Key 3". When shrinking, this loop does not run.
            for (int i = nodeCount; i < keyCount; i++)
            {
                ((SortKeyNode)Nodes[i]).SetIndex(i);
            }
        }

        internal bool IsOutOfSync(Overlay overlay)
        {
            // The spec is reloaded only when the Side flag is set. In every case the result
            // compares the key count with the child count.
            if ((overlay & Overlay.Side) != 0)
            {
                LoadSortSpec();
            }
            return sortSpec.GetKeys().Count != Nodes.Count;
        }

        private void LoadSortSpec()
        {
            // A remembered spec is looked up only when a single-area range is selected;
            // every other case starts from a fresh spec with one key.
            if (IsRangeSelected() && GetVisibleRange().AreaCount == 1)
            {
                string name = RangeHelper.GetSheetName(GetVisibleRange());
                // A spec found in the cache is used as it is, without reloading the range.
                sortSpec = GetSortCache().FindSortByName(name);
                if (sortSpec == null)
                {
                    sortSpec = new SortSpec();
                    sortSpec.AddKey();
                    // Only a freshly created spec for a single-area selection reads the range.
                    sortSpec.LoadRange(GetVisibleRange());
                    return;
                }
            }
            else
            {
                sortSpec = new SortSpec();
                sortSpec.AddKey();
            }
        }
    }

    /// <summary>
    /// Child node standing for the key at keyIndex in its parent's spec. Capability checks and
    /// Apply are passed on to the parent.
    /// </summary>
    private class SortKeyNode : SortNodeBase
    {
        private int keyIndex;

        internal SortKeyNode(TreeNavigationForm form) : base(form)
        {
            ClearNodes();
        }

        internal override string GetNodeName()
        {
            return "SortKey";
        }

        internal override bool CanSort2()
        {
            return GetOptionsNode().CanSort2();
        }

        internal override bool CanAddKey()
        {
            return GetOptionsNode().CanAddKey();
        }

        internal override bool CanPaste()
        {
            return true;
        }

        internal override bool CanDelete()
        {
            // Deleting is allowed only while at least one other key would remain.
            return IsSelectionSortable() && GetSortSpec().GetKeys().Count > 1;
        }

        internal override bool IsLocked()
        {
            return false;
        }

        internal override bool IsEnabled()
        {
            return IsSelectionSortable();
        }

        internal override void Apply()
        {
            GetOptionsNode().Apply();
        }

        internal override void OnSelected()
        {
            RequestRecalc();
            try
            {
                // Removes this node's key from the spec. The tree is not changed here, so the
                // child nodes no longer match the keys until a resync.
                GetSortSpec().GetKeys().RemoveAt(keyIndex);
                GetOptionsNode().Store();
                GetExplorer().InvalidateFlagSortKeyNodes(false);
            }
            finally
            {
                RequestRedraw();
            }
        }

        internal override void Reload()
        {
            RequestRecalc();
            try
            {
                // Inserts a key at this node's index. Tag keeps whatever InsertKey returns.
                Tag = GetSortSpec().InsertKey(keyIndex);
                GetOptionsNode().Store();
                GetExplorer().InvalidateFlagSortKeyNodes(false);
            }
            finally
            {
                RequestRedraw();
            }
        }

        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase panel = registry.FindByType(typeof(SortKeyPanel));
            if (panel == null)
            {
                panel = new SortKeyPanel(GetController());
                registry.Add(panel);
            }
            ApplyValue(panel);
            return panel;
        }

        private void ClearNodes()
        {
            Nodes.Clear();
        }

        internal override void ApplyValue(OptionsPanelBase panel)
        {
            ((SortKeyPanel)panel).Load(GetSortSpec(), keyIndex);
        }

        internal void SetIndex(int index)
        {
            keyIndex = index;
            // Labels are one-based, so index 0 shows as "Key 1".
            Text = "Key " + (keyIndex + 1);
        }

        private SortSpec GetSortSpec()
        {
            return GetOptionsNode().GetSortSpec();
        }

        private SortOptionsNode GetOptionsNode()
        {
            // Assumes the node is a child of a SortOptionsNode. Otherwise the cast throws.
            return (SortOptionsNode)Parent;
        }
    }
}
