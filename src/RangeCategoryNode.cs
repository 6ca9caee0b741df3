/*
 * Builds the formatting-category tree shown for a cell range and supplies the options panel for
 * whichever node is selected. Constructing RangeSelectionNode adds one child for each category
 * enabled in the explorer's CategoryFlags, then attaches the root to the main form's tree view.
 * Each node's CreateValue looks in the ControlRegistry for a panel of its type and creates and
 * registers one only on the first request. It then calls ApplyValue, which points that shared
 * panel at the node's own source or target. The conditional-formats node keeps one child per
 * format condition of the active range, and each child rebinds its font, border and interior
 * subnodes to that condition.
 */
using System;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;

/// <summary>
/// Base for every range category node. By default a node is a leaf with no action, and its
/// ApplyValue only calls RunGuarded on the panel; subclasses replace this when their panel needs a
/// source or target.
/// </summary>
internal abstract class RangeCategoryNode : ExplorerNode
{
    internal RangeCategoryNode(TreeNavigationForm form) : base(form)
    {
    }
    /// <summary>
    /// Returns false here; ConditionalFormatsNode overrides it to report true.
    /// </summary>
    internal virtual bool IsContainer()
    {
        return false;
    }
    /// <summary>
    /// Refuses children by default; ConditionalFormatsNode allows one while fewer than three
    /// conditions exist.
    /// </summary>
    internal virtual bool CanAddChild()
    {
        return false;
    }
    /// <summary>
    /// Casts the main form to RangeExplorer, so a node placed on any other form type throws
    /// InvalidCastException here.
    /// </summary>
    internal RangeExplorer GetExplorer()
    {
        return (RangeExplorer)GetMainForm();
    }
    /// <summary>
    /// Does nothing by default; ConditionalFormatsNode overrides it to add a new format condition.
    /// </summary>
    internal virtual void OnAction()
    {
    }
    /// <summary>
    /// HyperlinkNode, ProtectionNode, ValidationNode and RangeSelectionNode keep this default, so
    /// their panels receive only the RunGuarded call.
    /// </summary>
    internal override void ApplyValue(OptionsPanelBase panel)
    {
        panel.RunGuarded();
    }

    /// <summary>
    /// Root of the range tree. Its constructor runs BuildNodes, which creates the category children
    /// and also adds this node to the tree view, so creating one has that side effect.
    /// </summary>
    internal class RangeSelectionNode : RangeCategoryNode
    {
        internal RangeSelectionNode(TreeNavigationForm form) : base(form)
        {
            BuildNodes();
        }
        internal override string GetNodeName()
        {
            return "Range";
        }
        /// <summary>
        /// True only when a conditional-formats child exists and its child count differs from the
        /// active range's condition count. With that category turned off it is always false.
        /// </summary>
        internal bool HasConditionalFormats()
        {
            RangeCategoryNode.ConditionalFormatsNode node = GetConditionalFormatsNode();
            return null != node && node.NeedsSync();
        }
        /// <summary>
        /// Children are added in a fixed order, whatever the order of the flag bits. For example,
        /// flags NumberFormat | Font give two children: Number Format first, then Font.
        /// </summary>
        internal void BuildNodes()
        {
            this.Text = "RangeSelection";
            // Clears existing children so a rebuild starts from an empty list rather than
            // appending to it.
            this.Nodes.Clear();
            RangeExplorerCategoryFlags flags = this.GetExplorer().CategoryFlags;
            if ((flags & RangeExplorerCategoryFlags.NumberFormat) != RangeExplorerCategoryFlags.None) 
                this.Nodes.Add(new RangeCategoryNode.NumberFormatNode(GetMainForm()));
            if ((flags & RangeExplorerCategoryFlags.Alignment) != RangeExplorerCategoryFlags.None)
                this.Nodes.Add(new RangeCategoryNode.AlignmentNode(GetMainForm()));
            if ((flags & RangeExplorerCategoryFlags.Font) != RangeExplorerCategoryFlags.None)
                this.Nodes.Add(new RangeCategoryNode.FontNode(GetMainForm(), new FontFormatCommands.FontFormatTarget.DefaultValueBinder(GetMainForm().GetContext())));
            if ((flags & RangeExplorerCategoryFlags.Borders) != RangeExplorerCategoryFlags.None)
                this.Nodes.Add(new RangeCategoryNode.BordersNode(GetMainForm(), BorderEdges.All, new BorderFormatting.BorderSource.RangeBorderSource(GetMainForm().GetContext())));
            if ((flags & RangeExplorerCategoryFlags.Interior) != RangeExplorerCategoryFlags.None)
                this.Nodes.Add(new RangeCategoryNode.InteriorNode(GetMainForm(), new InteriorFormatCommands.InteriorFormatTarget.DefaultPresenterBinder(GetMainForm().GetContext())));
            if ((flags & RangeExplorerCategoryFlags.Protection) != RangeExplorerCategoryFlags.None)
                this.Nodes.Add(new RangeCategoryNode.ProtectionNode(GetMainForm()));
            if ((flags & RangeExplorerCategoryFlags.Hyperlink) != RangeExplorerCategoryFlags.None)
                this.Nodes.Add(new RangeCategoryNode.HyperlinkNode(GetMainForm()));
            if ((flags & RangeExplorerCategoryFlags.Validation) != RangeExplorerCategoryFlags.None)
                this.Nodes.Add(new RangeCategoryNode.ValidationNode(GetMainForm()));
            if ((flags & RangeExplorerCategoryFlags.FormatConditions) != RangeExplorerCategoryFlags.None)
                this.Nodes.Add(new RangeCategoryNode.ConditionalFormatsNode(GetMainForm()));
            // The node attaches itself as a root of the main form's TreeView only after all its
            // children are in place.
            GetMainForm().TreeView.Nodes.Add(this);
        }
        /// <summary>
        /// Any IRange key resolves to this root; any other key goes to the base lookup.
        /// </summary>
        internal override ExplorerNode MatchKey(object key)
        {
            if (key is IRange)
                return this;
            return base.MatchKey(key);
        }
        /// <summary>
        /// The FormatCellsPanel receives the category flags only when it is first created. Later
        /// requests reuse the registered panel with whatever flags it was built with.
        /// </summary>
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase propertyPage = registry.FindByType(typeof(FormatCellsPanel));
            if (null == propertyPage)
            {
                propertyPage = new FormatCellsPanel(this.GetController(), this.GetExplorer().CategoryFlags);
                registry.Add(propertyPage);
            }
            this.ApplyValue(propertyPage);
            return propertyPage;
        }
        /// <summary>
        /// With a partial category set and at least one child, this returns the first child instead
        /// of the base result. For example, flags Font | Borders yield the Font node.
        /// </summary>
        internal override ExplorerNode GetParentNode()
        {
            if (!this.ShowsAllCategories() && this.Nodes.Count > 0)
                return (ExplorerNode)this.FirstNode;
            return base.GetParentNode();
        }
        /// <summary>
        /// Does nothing when the conditional-formats category was not built.
        /// </summary>
        internal void RefreshConditionalFormats()
        {
            RangeCategoryNode.ConditionalFormatsNode node = this.GetConditionalFormatsNode();
            if (null != node)
                node.SyncNodes();
        }
        private bool ShowsAllCategories()
        {
            return this.GetExplorer().CategoryFlags == RangeExplorerCategoryFlags.All;
        }
        /// <summary>
        /// The TreeNodeCollection string indexer matches on a child's Name, so this finds the node
        /// only if its Name equals "ConditionalFormats". A different node carrying that Name would
        /// fail the cast.
        /// </summary>
        private RangeCategoryNode.ConditionalFormatsNode GetConditionalFormatsNode()
        {
            TreeNode treeNode = this.Nodes["ConditionalFormats"];
            if (null != treeNode)
                return (RangeCategoryNode.ConditionalFormatsNode)treeNode;
            return null;
        }
    }

    /// <summary>
    /// Range alignment node. Its alignment source is built once from the controller and reused on
    /// every ApplyValue.
    /// </summary>
    private class AlignmentNode : RangeCategoryNode
    {
        private AlignmentFormatting.AlignmentSource alignmentSource;
        internal AlignmentNode(TreeNavigationForm form) : base(form)
        {
            this.alignmentSource = new AlignmentFormatting.AlignmentSource.RangeAlignmentSource(this.GetController());
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "Alignment";
        }
        internal void InitializeNode()
        {
            this.Text = "Alignment";
            this.Nodes.Clear();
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
        /// <summary>
        /// The as-cast yields null for any other panel type, so this must receive the
        /// AlignmentOptionsPanel that CreateValue returns, or it throws NullReferenceException.
        /// </summary>
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as AlignmentOptionsPanel).UpdateVisibility(this.alignmentSource);
        }
    }

    /// <summary>
    /// Node for border formatting over a set of edges. The two-argument constructor leaves
    /// borderSource null until SetBorderFormat runs, which is how ConditionalFormatNode binds it
    /// after creation.
    /// </summary>
    private class BordersNode : RangeCategoryNode
    {
        private BorderFormatting.BorderSource borderSource;
        private BorderEdges edges;
        internal BordersNode(TreeNavigationForm form, BorderEdges edges) : base(form)
        {
            this.edges = edges;
            this.InitializeNode();
        }
        /// <summary>
        /// Chains to the other constructor first, so the edge children exist before SetBorderFormat
        /// pushes the source down to them.
        /// </summary>
        internal BordersNode(TreeNavigationForm form, BorderEdges edges, BorderFormatting.BorderSource borderSource) : this(form, edges)
        {
            this.SetBorderFormat(borderSource);
        }
        internal override string GetNodeName()
        {
            return "Borders";
        }
        /// <summary>
        /// Each test checks for overlap, so a group flag such as Outside matches when edges shares
        /// any bit with it.
        /// </summary>
        internal void InitializeNode()
        {
            this.Text = "Borders";
            this.Nodes.Clear();
            // The Outside and Inside group children are skipped when edges is exactly that group,
            // because this node already represents it. For edges equal to Outside, only the
            // single-edge children it overlaps are added.
            if ((this.edges & BorderEdges.Outside) != BorderEdges.None && this.edges != BorderEdges.Outside)
                this.Nodes.Add(new RangeCategoryNode.BordersEdgeNode(this.GetMainForm(), BorderEdges.Outside));
            if ((this.edges & BorderEdges.Inside) != BorderEdges.None && this.edges != BorderEdges.Inside)
                this.Nodes.Add(new RangeCategoryNode.BordersEdgeNode(this.GetMainForm(), BorderEdges.Inside));
            if ((this.edges & BorderEdges.Top) != BorderEdges.None)
                this.Nodes.Add(new RangeCategoryNode.BordersEdgeNode(this.GetMainForm(), BorderEdges.Top));
            if ((this.edges & BorderEdges.Left) != BorderEdges.None)
                this.Nodes.Add(new RangeCategoryNode.BordersEdgeNode(this.GetMainForm(), BorderEdges.Left));
            if ((this.edges & BorderEdges.Bottom) != BorderEdges.None)
                this.Nodes.Add(new RangeCategoryNode.BordersEdgeNode(this.GetMainForm(), BorderEdges.Bottom));
            if ((this.edges & BorderEdges.Right) != BorderEdges.None)
                this.Nodes.Add(new RangeCategoryNode.BordersEdgeNode(this.GetMainForm(), BorderEdges.Right));
            if ((this.edges & BorderEdges.InsideVertical) != BorderEdges.None)
                this.Nodes.Add(new RangeCategoryNode.BordersEdgeNode(this.GetMainForm(), BorderEdges.InsideVertical));
            // Same overlap test as the ones above, written as an early return.
            if ((this.edges & BorderEdges.InsideHorizontal) == BorderEdges.None)
                return;
            this.Nodes.Add(new RangeCategoryNode.BordersEdgeNode(this.GetMainForm(), BorderEdges.InsideHorizontal));
        }
        /// <summary>
        /// Uses the same BorderOptionsPanel type as BordersEdgeNode; ApplyValue passes this node's
        /// full edge set so the panel covers all of it.
        /// </summary>
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(BorderOptionsPanel));
            if (null == page)
            {
                page = new BorderOptionsPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as BorderOptionsPanel).UpdateBorders(this.borderSource, this.edges);
        }
        /// <summary>
        /// Stores the source and copies it to every child. Each child is a BordersEdgeNode, because
        /// InitializeNode adds nothing else.
        /// </summary>
        internal void SetBorderFormat(BorderFormatting.BorderSource borderSource)
        {
            this.borderSource = borderSource;
            for (int index = 0; index < this.Nodes.Count; ++index)
                ((RangeCategoryNode.BordersEdgeNode)this.Nodes[index]).SetBorderFormat(this.borderSource);
        }
    }

    /// <summary>
    /// One edge or edge group under a BordersNode. It gets its source only through the parent's
    /// SetBorderFormat.
    /// </summary>
    private class BordersEdgeNode : RangeCategoryNode
    {
        private BorderFormatting.BorderSource borderSource;
        private BorderEdges edges;
        internal BordersEdgeNode(TreeNavigationForm form, BorderEdges edges) : base(form)
        {
            this.edges = edges;
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "BordersEdge";
        }
        internal void InitializeNode()
        {
            // Any value outside the listed edges and groups leaves Text unchanged.
            switch (this.edges)
            {
                case BorderEdges.Top:
                    this.Text = "Top";
                    break;
                case BorderEdges.Left:
                    this.Text = "Left";
                    break;
                case BorderEdges.Bottom:
                    this.Text = "Bottom";
                    break;
                case BorderEdges.Right:
                    this.Text = "Right";
                    break;
                case BorderEdges.InsideVertical:
                    this.Text = "Inside Vertical";
                    break;
                case BorderEdges.InsideHorizontal:
                    this.Text = "Inside Horizontal";
                    break;
                case BorderEdges.Outside:
                    this.Text = "Outside";
                    break;
                case BorderEdges.Inside:
                    this.Text = "Inside";
                    break;
            }
            this.Nodes.Clear();
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(BorderOptionsPanel));
            if (null == page)
            {
                page = new BorderOptionsPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        /// <summary>
        /// Uses the same panel type as the parent but narrows it to this node's single edge or
        /// group.
        /// </summary>
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as BorderOptionsPanel).UpdateBorders(this.borderSource, this.edges);
        }
        internal void SetBorderFormat(BorderFormatting.BorderSource borderSource)
        {
            this.borderSource = borderSource;
        }
    }

    /// <summary>
    /// One format condition of the active range. Its font, border and interior children start
    /// without targets and receive them in Bind.
    /// </summary>
    private class ConditionalFormatNode : RangeCategoryNode
    {
        private IFormatCondition formatCondition;
        private RangeCategoryNode.FontNode fontNode;
        private RangeCategoryNode.BordersNode bordersNode;
        private RangeCategoryNode.InteriorNode interiorNode;
        internal ConditionalFormatNode(TreeNavigationForm form) : base(form)
        {
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "ConditionalFormat";
        }
        /// <summary>
        /// Paste is always allowed, while delete depends on whether the selection is editable.
        /// </summary>
        internal override bool CanPaste()
        {
            return true;
        }
        internal override bool CanDelete()
        {
            return this.IsSelectionEditable();
        }
        /// <summary>
        /// Passes the visible range and the bound condition to a select command; formatCondition
        /// stays null until Bind has run.
        /// </summary>
        internal override void OnSelected()
        {
            ExecuteCommand(new RangeCommands.SelectFormatConditionCommand(GetVisibleRange(), formatCondition));
        }
        /// <summary>
        /// Borders under a condition use only BorderEdges.Outside, unlike the range Borders node,
        /// which gets BorderEdges.All.
        /// </summary>
        internal void InitializeNode()
        {
            this.Nodes.Clear();
            this.fontNode = new RangeCategoryNode.FontNode(this.GetMainForm());
            this.bordersNode = new RangeCategoryNode.BordersNode(this.GetMainForm(), BorderEdges.Outside);
            this.interiorNode = new RangeCategoryNode.InteriorNode(this.GetMainForm());
            this.Nodes.Add(this.fontNode);
            this.Nodes.Add(this.bordersNode);
            this.Nodes.Add(this.interiorNode);
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase updateConditionPage = registry.FindByType(typeof(PanelConditionalFormat));
            if (null == updateConditionPage)
            {
                updateConditionPage = new PanelConditionalFormat(this.GetController());
                registry.Add(updateConditionPage);
            }
            this.ApplyValue(updateConditionPage);
            return updateConditionPage;
        }
        /// <summary>
        /// Hands the bound condition to the panel; before Bind that value is null.
        /// </summary>
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as PanelConditionalFormat).SetFormatCondition(this.formatCondition);
        }
        /// <summary>
        /// Index is zero-based but the label is one-based: index 0 gives "Condition 1", and index 2
        /// gives "Condition 3".
        /// </summary>
        internal void Bind(IFormatCondition condition, int index)
        {
            formatCondition = condition;
            string str = "Condition " + (index + 1);
            // Text is assigned only when it differs, so rebinding a node at an unchanged position
            // leaves its label alone.
            if(!String.Equals(Text, str))
                Text = str;
            // Each Bind builds new target objects around the controller and this condition,
            // replacing the children's previous ones.
            this.fontNode.SetFontFormat(new FontFormatCommands.FontFormatTarget.ConditionalFontTarget(this.GetController(), this.formatCondition));
            this.bordersNode.SetBorderFormat(new BorderFormatting.BorderSource.ConditionalBorderSource(this.GetController(), this.formatCondition));
            this.interiorNode.SetInteriorFormat(new InteriorFormatCommands.InteriorFormatTarget.ConditionalInteriorTarget(this.GetController(), this.formatCondition));
        }
    }

    /// <summary>
    /// Container for the active range's format conditions. SyncNodes keeps its children matched one
    /// to one with them, by position.
    /// </summary>
    private class ConditionalFormatsNode : RangeCategoryNode
    {
        internal ConditionalFormatsNode(TreeNavigationForm form) : base(form)
        {
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "ConditionalFormats";
        }
        internal override bool IsContainer()
        {
            return true;
        }
        /// <summary>
        /// Adding is allowed only while the selection is editable and fewer than three conditions
        /// exist; at three it returns false.
        /// </summary>
        internal override bool CanAddChild()
        {
            return this.IsSelectionEditable() && this.GetFormatConditionCount() < 3;
        }
        /// <summary>
        /// True whenever the condition count and the child count differ, including zero conditions
        /// with leftover children.
        /// </summary>
        internal bool NeedsSync()
        {
            return this.GetFormatConditionCount() != this.Nodes.Count;
        }
        /// <summary>
        /// Tag is set to a marker before the add command runs, so a later SyncNodes that grows the
        /// list can swap it for the newly added node. If the command fails, the marker is cleared.
        /// </summary>
        internal override void OnAction()
        {
            Tag = "AddConditionalFormat";

            // The new condition starts as a cell-value Between condition with both formulas null.
            RangeCommands.AddFormatConditionCommand updateConditionParams = new RangeCommands.AddFormatConditionCommand(GetVisibleRange(), GetActiveRange(), FormatConditionType.CellValue, FormatConditionOperator.Between, null, null);
            if (!this.ExecuteCommand(updateConditionParams))
                this.Tag = null;
        }
        /// <summary>
        /// The initial sync creates children for any conditions already on the active range.
        /// </summary>
        internal void InitializeNode()
        {
            this.Text = "Conditional Formats";
            this.SyncNodes();
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(PanelConditionalFormats));
            if (null == page)
            {
                page = new PanelConditionalFormats(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as PanelConditionalFormats).RunGuarded();
        }
        /// <summary>
        /// Grows or shrinks the child list to match the condition count, then rebinds every child
        /// to its condition by position. For example, with one child and three conditions, children
        /// at positions 1 and 2 are added, and if Tag is set it becomes the position-2 node.
        /// </summary>
        internal void SyncNodes()
        {
            IFormatConditions formatConditions = this.GetFormatConditions();
            // No selected range counts as zero conditions, so every child is removed below.
            int conditionCount = null == formatConditions ? 0 : formatConditions.Count;
            int nodeCount = this.Nodes.Count;
            if (conditionCount > nodeCount)
            {
                for (int index = nodeCount; index < conditionCount; ++index)
                {
                    RangeCategoryNode.ConditionalFormatNode node = new RangeCategoryNode.ConditionalFormatNode(this.GetMainForm());
                    this.Nodes.Add(node);
                    if (this.Tag != null && index == conditionCount - 1)
                        this.Tag = node;
                }
                // Called once after any growth, whether or not Tag was set.
                this.RunPendingAction(true, false);
            }
            else
            {
                if (conditionCount < nodeCount)
                {
                    int index = nodeCount;
                    // The post-decrement compares before stepping down. With three children and
                    // one condition it removes positions 2 and then 1, and stops.
                    while (index-- > conditionCount)
                        this.Nodes.RemoveAt(index);
                }
            }
            // With no condition collection there is nothing to bind after the removal above.
            if (null == formatConditions)
                return;
            for (int nIndex = 0; nIndex < conditionCount; ++nIndex)
            {
                IFormatCondition condition = formatConditions[nIndex];
                ((RangeCategoryNode.ConditionalFormatNode)this.Nodes[nIndex]).Bind(condition, nIndex);
            }
        }
        /// <summary>
        /// Returns null when no range is selected; otherwise returns the active range's collection.
        /// </summary>
        private IFormatConditions GetFormatConditions()
        {
            if (!this.IsRangeSelected())
                return null;
            return this.GetActiveRange().FormatConditions;
        }
        private int GetFormatConditionCount()
        {
            IFormatConditions formatConditions = this.GetFormatConditions();
            if (null == formatConditions)
                return 0;
            return formatConditions.Count;
        }
    }

    /// <summary>
    /// Font node. The one-argument constructor leaves fontTarget null for ConditionalFormatNode to
    /// fill through SetFontFormat, while the range root passes a target at construction.
    /// </summary>
    private class FontNode : RangeCategoryNode
    {
        private FontFormatCommands.FontFormatTarget fontTarget;
        internal FontNode(TreeNavigationForm form) : base(form)
        {
            this.InitializeNode();
        }
        /// <summary>
        /// Chains to the one-argument constructor so InitializeNode runs before the target is
        /// stored.
        /// </summary>
        internal FontNode(TreeNavigationForm form, FontFormatCommands.FontFormatTarget fontTarget) : this(form)
        {
            this.SetFontFormat(fontTarget);
        }
        internal override string GetNodeName()
        {
            return "Font";
        }
        internal void InitializeNode()
        {
            this.Text = "Font";
            this.Nodes.Clear();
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
        /// <summary>
        /// Rebinds the FontOptionsPanel to this node's target on every call, since range and
        /// condition font nodes look up the same panel type.
        /// </summary>
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as FontOptionsPanel).ApplySelection(this.fontTarget);
        }
        internal void SetFontFormat(FontFormatCommands.FontFormatTarget fontTarget)
        {
            this.fontTarget = fontTarget;
        }
    }

    /// <summary>
    /// Hyperlink category; it keeps the base ApplyValue, which only calls RunGuarded.
    /// </summary>
    private class HyperlinkNode : RangeCategoryNode
    {
        internal HyperlinkNode(TreeNavigationForm form) : base(form)
        {
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "Hyperlink";
        }
        internal void InitializeNode()
        {
            this.Text = "Hyperlink";
            this.Nodes.Clear();
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(HyperlinkPanel));
            if (null == page)
            {
                page = new HyperlinkPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
    }

    /// <summary>
    /// Interior node. Like FontNode, its target stays null when created by ConditionalFormatNode
    /// until SetInteriorFormat runs.
    /// </summary>
    private class InteriorNode : RangeCategoryNode
    {
        private InteriorFormatCommands.InteriorFormatTarget interiorTarget;
        internal InteriorNode(TreeNavigationForm form) : base(form)
        {
            this.InitializeNode();
        }
        internal InteriorNode(TreeNavigationForm form, InteriorFormatCommands.InteriorFormatTarget interiorTarget) : this(form)
        {
            this.SetInteriorFormat(interiorTarget);
        }
        internal override string GetNodeName()
        {
            return "Interior";
        }
        internal void InitializeNode()
        {
            this.Text = "Interior";
            this.Nodes.Clear();
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(ColorPatternPanel));
            if (null == page)
            {
                page = new ColorPatternPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as ColorPatternPanel).SetSelection(this.interiorTarget);
        }
        internal void SetInteriorFormat(InteriorFormatCommands.InteriorFormatTarget interiorTarget)
        {
            this.interiorTarget = interiorTarget;
        }
    }

    /// <summary>
    /// Number format node. Its source is built once from the controller at construction.
    /// </summary>
    private class NumberFormatNode : RangeCategoryNode
    {
        private NumberFormatting.NumberFormatSource numberFormatSource;
        internal NumberFormatNode(TreeNavigationForm form) : base(form)
        {
            this.numberFormatSource = new NumberFormatting.NumberFormatSource.RangeNumberFormatSource(this.GetController());
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "NumberFormat";
        }
        internal void InitializeNode()
        {
            this.Text = "Number Format";
            this.Nodes.Clear();
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(NumberFormatPanel));
            if (null == page)
            {
                page = new NumberFormatPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
        internal override void ApplyValue(OptionsPanelBase panel)
        {
            (panel as NumberFormatPanel).SetFormatSource(this.numberFormatSource);
        }
    }

    /// <summary>
    /// Protection category that keeps the base ApplyValue.
    /// </summary>
    private class ProtectionNode : RangeCategoryNode
    {
        internal ProtectionNode(TreeNavigationForm form) : base(form)
        {
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "Protection";
        }
        internal void InitializeNode()
        {
            this.Text = "Protection";
            this.Nodes.Clear();
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(ProtectionOptionsPanel));
            if (null == page)
            {
                page = new ProtectionOptionsPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
    }

    /// <summary>
    /// Validation category that keeps the base ApplyValue.
    /// </summary>
    private class ValidationNode : RangeCategoryNode
    {
        internal ValidationNode(TreeNavigationForm form) : base(form)
        {
            this.InitializeNode();
        }
        internal override string GetNodeName()
        {
            return "Validation";
        }
        internal void InitializeNode()
        {
            this.Text = "Validation";
            this.Nodes.Clear();
        }
        internal override OptionsPanelBase CreateValue(ControlRegistry registry)
        {
            OptionsPanelBase page = registry.FindByType(typeof(ValidationPanel));
            if (null == page)
            {
                page = new ValidationPanel(this.GetController());
                registry.Add(page);
            }
            this.ApplyValue(page);
            return page;
        }
    }
}
