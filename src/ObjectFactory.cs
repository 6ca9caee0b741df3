/// <summary>
/// Overrides the SheetContext factory hooks so each request returns a newly built shape or cell
/// object, and all but the scroll controller receive this factory as their context. Tool creation
/// switches on the Rating value: Zero through Four each build one of five tools over the shared
/// input handler, and any other value returns null. The primary handler is built over the key
/// handler instead, and the scroll controller over the view host alone.
/// </summary>
internal class ObjectFactory: SheetContext
{
    internal ObjectFactory(ViewControllerBase controller) : base(controller)
    {
    }

    internal override WorkbookCommandHandler CreatePrimaryHandler()
    {
        return new ContextItemBinder(this.GetKeyHandler(), this);
    }

    internal override InteractionTool CreateHandlerOfKind(Rating kind)
    {
        switch (kind)
        {
        case Rating.Zero:
            return new ShapeLayer2(this.GetInputHandler(), this);
        case Rating.One:
            return new ShapeGroup(this.GetInputHandler(), this);
        case Rating.Two:
            return new RangeShapeRenderer(this.GetInputHandler(), this);
        case Rating.Three:
            return new ChartShapeRenderer(this.GetInputHandler(), this);
        case Rating.Four:
            return new ShapeFrame(this.GetInputHandler(), this);
        default:
            return null;
        }
    }

    internal override CellHitInfo CreateEditor()
    {
        return new ShapeRenderNode(this);
    }

    internal override ScrollControllerBase CreateScrollController()
    {
        return new SnapshotRenderer(this.GetViewHost());
    }

    internal override ShapeEditorBase CreateFormatter()
    {
        return new ElementFactory(this.GetController(), this);
    }
}
