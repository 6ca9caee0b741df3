/*
 * Builds the formatting-category tree for a shape selection and supplies each category's options
 * panel. ShapeSelectionNode creates one child for each category enabled in the explorer's
 * CategoryFlags, numbering them in build order, and then attaches itself to the main form's tree
 * view. RefreshChildren detaches or reattaches those children according to the selection-kind
 * flags the validator reports, putting reattached children back in their original order. As with
 * range nodes, CreateValue reuses a registered panel of the node's type, and ApplyValue points it
 * at that node's source or target.
 */
using System;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

/// <summary>
/// Base for shape category nodes. The index records a child's position in build order and is the
/// value UpdateChildNode sorts by when reattaching.
/// </summary>
internal abstract class ShapeCategoryNode : ExplorerNode
{
    private int index;
    internal ShapeCategoryNode(TreeNavigationForm form, int index) : base(form)
    {
        this.index = index;
    }
    internal int GetIndex()
    {
        return this.index;
    }
    /// <summary>
    /// HasItems, GetShapeFlags and GetShapeRange all read the current selection from the validator,
    /// so their results follow the selection rather than being stored here.
    /// </summary>
    internal bool HasItems()
    {
        return this.GetValidator().HasShapeSelection;
    }
    /// <summary>
    /// Casts the main form to ShapeExplorer; on any other form type this throws
    /// InvalidCastException.
    /// </summary>
    internal ShapeExplorer GetExplorer()
    {
        return (ShapeExplorer)this.GetMainForm();
    }
    internal ShapeFlags2 GetShapeFlags()
    {
        return this.GetValidator().GetSelectionKind;
    }
    internal IShapeRange GetShapeRange()
    {
        return this.GetValidator().ShapeSelection;
    }
    /// <summary>
    /// AutoShapeNode, ControlNode, ShapeProtectionNode and ShapeSelectionNode keep this default, so
    /// their panels receive only the RunGuarded call.
    /// </summary>
    internal override void ApplyValue(OptionsPanelBase panel)
    {
        panel.RunGuarded();
    }

    /// <summary>
    /// Each child is kept in a field even while detached from Nodes, so RefreshChildren can
    /// reattach it. A field stays null when its category flag is off.
    /// </summary>
    internal class ShapeSelectionNode : ShapeCategoryNode
    {
        private ShapeCategoryNode.ShapeAlignmentNode alignmentNode;
        private ShapeCategoryNode.AutoShapeNode autoShapeNode;
        private ShapeCategoryNode.ControlNode controlNode;
        private ShapeCategoryNode.FillNode fillNode;
        private ShapeCategoryNode.ShapeFontNode fontNode;
        private ShapeCategoryNode.LineNode lineNode;
        private ShapeCategoryNode.ShapeProtectionNode protectionNode;
        /// <summary>
        /// The root's own index is 0. The forced refresh runs even with no shape selected, so the
        /// initial visible set is applied.
        /// </summary>
        internal ShapeSelectionNode(TreeNavigationForm form) : base(form, 0)
        {
            this.BuildNodes();
            this.RefreshChildren(true);
        }
        internal override string GetNodeName()
        {
            return "Shape";
        }
        /// <summary>
        /// Any IShapeRange key resolves to this root; any other key goes to the base lookup.
        /// </summary>
        internal override ExplorerNode MatchKey(object key)
        {
            if (key is IShapeRange)
                return this;
            return base.MatchKey(key);
        }
        /// <summary>
        /// The PlacementOptionsPanel receives the category flags only on the first request and is
        /// reused after that.
        /// </summary>
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase propertyPage = registry.FindByType(typeof(PlacementOptionsPanel));
            if (null == propertyPage)
            {
                propertyPage = new PlacementOptionsPanel(GetController(), this.GetExplorer().CategoryFlags);
                registry.Add(propertyPage);
            }
            this.ApplyValue(propertyPage);
            return propertyPage;
        }
        /// <summary>
        /// With a partial category set and at least one attached child, this returns the first
        /// attached child instead of the base result.
        /// </summary>
        internal override ExplorerNode GetParentNode()
        {
            if (!this.ShowsAllCategories() && this.Nodes.Count > 0)
                return (ExplorerNode)this.FirstNode;
            return base.GetParentNode();
        }
        /// <summary>
        /// A non-forced call with no shape range returns early and leaves the current children in
        /// place.
        /// </summary>
        internal void RefreshChildren(bool force)
        {
            if (!force && null == this.GetShapeRange())
                return;
            ShapeFlags2 flags = this.GetShapeFlags();
            // An empty selection kind falls back to Fill, Line and Shadow. No child is built for
            // Shadow, so only the fill and line nodes remain visible.
            if (ShapeFlags2.None == flags)
                flags = ShapeFlags2.Fill | ShapeFlags2.Line | ShapeFlags2.Shadow;
            // A category stays attached only when its bit is in the selection kind. For example,
            // Font | Fill keeps the font and fill nodes and detaches the rest.
            this.UpdateChildNode(this.alignmentNode, (flags & ShapeFlags2.Alignment) != ShapeFlags2.None);
            this.UpdateChildNode(this.fontNode, (flags & ShapeFlags2.Font) != ShapeFlags2.None);
            this.UpdateChildNode(this.fillNode, (flags & ShapeFlags2.Fill) != ShapeFlags2.None);
            this.UpdateChildNode(this.lineNode, (flags & ShapeFlags2.Line) != ShapeFlags2.None);
            this.UpdateChildNode(this.protectionNode, (flags & ShapeFlags2.Protection) != ShapeFlags2.None);
            this.UpdateChildNode(this.autoShapeNode, (flags & ShapeFlags2.AutoShape) != ShapeFlags2.None);
            this.UpdateChildNode(this.controlNode, (flags & ShapeFlags2.Control) != ShapeFlags2.None);
        }
        private bool ShowsAllCategories()
        {
            return this.GetExplorer().CategoryFlags == ShapeExplorerCategoryFlags.All;
        }
        /// <summary>
        /// The index advances only for categories that are built, so the numbers have no gaps:
        /// flags Font | Line give the font node 0 and the line node 1.
        /// </summary>
        private void BuildNodes()
        {
            this.Text = "ShapeSelection";
            this.Nodes.Clear();
            int index = 0;
            ShapeExplorerCategoryFlags categoryFlags = this.GetExplorer().CategoryFlags;
            if ((categoryFlags & ShapeExplorerCategoryFlags.Alignment) != ShapeExplorerCategoryFlags.None)
                this.Nodes.Add(this.alignmentNode = new ShapeCategoryNode.ShapeAlignmentNode(this.GetMainForm(), index++));
            if ((categoryFlags & ShapeExplorerCategoryFlags.Font) != ShapeExplorerCategoryFlags.None)
                this.Nodes.Add(this.fontNode = new ShapeCategoryNode.ShapeFontNode(this.GetMainForm(), index++));
            if ((categoryFlags & ShapeExplorerCategoryFlags.Fill) != ShapeExplorerCategoryFlags.None)
                this.Nodes.Add(this.fillNode = new ShapeCategoryNode.FillNode(this.GetMainForm(), index++));
            if ((categoryFlags & ShapeExplorerCategoryFlags.Line) != ShapeExplorerCategoryFlags.None)
                this.Nodes.Add(this.lineNode = new ShapeCategoryNode.LineNode(this.GetMainForm(), index++));
            if ((categoryFlags & ShapeExplorerCategoryFlags.Protection) != ShapeExplorerCategoryFlags.None)
                this.Nodes.Add(this.protectionNode = new ShapeCategoryNode.ShapeProtectionNode(this.GetMainForm(), index++));
            if ((categoryFlags & ShapeExplorerCategoryFlags.AutoShape) != ShapeExplorerCategoryFlags.None)
                this.Nodes.Add(this.autoShapeNode = new ShapeCategoryNode.AutoShapeNode(this.GetMainForm(), index++));
            if ((categoryFlags & ShapeExplorerCategoryFlags.Control) != ShapeExplorerCategoryFlags.None)
                this.Nodes.Add(this.controlNode = new ShapeCategoryNode.ControlNode(this.GetMainForm(), index++));
            // The root joins the tree view only after all categories have been created.
            this.GetMainForm().TreeView.Nodes.Add(this);
        }
        /// <summary>
        /// Null nodes, meaning categories that were not built, are ignored. Showing a node that is
        /// already present, or hiding one that is already absent, does nothing.
        /// </summary>
        private void UpdateChildNode(ShapeCategoryNode node, bool visible)
        {
            if (null == node)
                return;
            if (visible)
            {
                if (this.Nodes.Contains(node))
                    return;
                // Inserts before the first child whose index is larger, which keeps build order.
                // With attached indexes 0 and 3, a node with index 2 goes to position 1; if no
                // index is larger, the node is appended.
                int index = 0;
                while (index < this.Nodes.Count)
                {
                    ShapeCategoryNode child = (ShapeCategoryNode)this.Nodes[index];
                    if (node.GetIndex() < child.GetIndex())
                    {
                        this.Nodes.Insert(index, node);
                        return;
                    }
                    ++index;
                }
                this.Nodes.Add(node);
            }
            else
            {
                if (!this.Nodes.Contains(node))
                    return;
                this.Nodes.Remove(node);
            }
        }
    }

    /// <summary>
    /// Shape alignment node. It uses the same AlignmentOptionsPanel type as the range tree, fed a
    /// shape alignment source that is built once.
    /// </summary>
    private class ShapeAlignmentNode : ShapeCategoryNode
    {
        private AlignmentFormatting.AlignmentSource alignmentSource;
        internal ShapeAlignmentNode(TreeNavigationForm form, int index) : base(form, index)
        {
            this.alignmentSource = new AlignmentFormatting.AlignmentSource.ShapeAlignmentSource(this.GetController());
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "Alignment";
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(AlignmentOptionsPanel));
            if (null == page)
            {
                page = new AlignmentOptionsPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as AlignmentOptionsPanel).UpdateVisibility(this.alignmentSource);
        }
        private void InitializeNode()
        {
            this.Text = "Alignment";
            this.Nodes.Clear();
        }
    }

    /// <summary>
    /// AutoShape category that keeps the base ApplyValue.
    /// </summary>
    private class AutoShapeNode : ShapeCategoryNode
    {
        internal AutoShapeNode(TreeNavigationForm form, int index) : base(form, index)
        {
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "AutoShape";
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(AutoShapeOptionsPanel));
            if (null == page)
            {
                page = new AutoShapeOptionsPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        private void InitializeNode()
        {
            this.Text = "AutoShape";
            this.Nodes.Clear();
        }
    }

    /// <summary>
    /// Control category that keeps the base ApplyValue.
    /// </summary>
    private class ControlNode : ShapeCategoryNode
    {
        internal ControlNode(TreeNavigationForm form, int index) : base(form, index)
        {
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "Control";
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(ControlOptionsPanel));
            if (null == page)
            {
                page = new ControlOptionsPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        private void InitializeNode()
        {
            this.Text = "Control";
            this.Nodes.Clear();
        }
    }

    /// <summary>
    /// Fill node. Its fill target is built once from the controller and passed to the panel on
    /// every ApplyValue.
    /// </summary>
    private class FillNode : ShapeCategoryNode
    {
        private FillFormatCommands.FillFormatTarget fillTarget;
        internal FillNode(TreeNavigationForm form, int index) : base(form, index)
        {
            this.fillTarget = new FillFormatCommands.FillFormatTarget.ShapeFillTarget(this.GetController());
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "Fill";
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(PanelFill));
            if (null == page)
            {
                page = new PanelFill(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as PanelFill).SetFillTarget(this.fillTarget);
        }
        private void InitializeNode()
        {
            this.Text = "Fill";
            this.Nodes.Clear();
        }
    }

    /// <summary>
    /// Shape font node. Unlike the range FontNode, its target is always set in the constructor.
    /// </summary>
    private class ShapeFontNode : ShapeCategoryNode
    {
        private FontFormatCommands.FontFormatTarget fontTarget;
        internal ShapeFontNode(TreeNavigationForm form, int index) : base(form, index)
        {
            this.fontTarget = new FontFormatCommands.FontFormatTarget.ShapeFontTarget(this.GetController());
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "Font";
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(FontOptionsPanel));
            if (null == page)
            {
                page = new FontOptionsPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as FontOptionsPanel).ApplySelection(this.fontTarget);
        }
        private void InitializeNode()
        {
            this.Text = "Font";
            this.Nodes.Clear();
        }
    }

    /// <summary>
    /// Line node. Its line source is built once and handed to the panel each time the panel is
    /// applied.
    /// </summary>
    private class LineNode : ShapeCategoryNode
    {
        private LineFormatting.LineFormatSource lineSource;
        internal LineNode(TreeNavigationForm form, int index) : base(form, index)
        {
            this.lineSource = new LineFormatting.LineFormatSource.ShapeLineSource(this.GetController());
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "Line";
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(LineOptionsPanel));
            if (null == page)
            {
                page = new LineOptionsPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as LineOptionsPanel).SetLineOptionSource(this.lineSource);
        }
        private void InitializeNode()
        {
            this.Text = "Line";
            this.Nodes.Clear();
        }
    }

    /// <summary>
    /// Shape protection looks up ProtectionOptionsPanel2, a separate panel type from the one the
    /// range Protection node uses.
    /// </summary>
    private class ShapeProtectionNode : ShapeCategoryNode
    {
        internal ShapeProtectionNode(TreeNavigationForm form, int index) : base(form, index)
        {
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "Protection";
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(ProtectionOptionsPanel2));
            if (null == page)
            {
                page = new ProtectionOptionsPanel2(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        private void InitializeNode()
        {
            this.Text = "Protection";
            this.Nodes.Clear();
        }
    }
}
