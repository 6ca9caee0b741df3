/// <summary>
/// ChartController subclass that supplies its parts: a ChartModelImpl builder tied to the
/// controller, a RangeSelectTool hit tester on the input handler, and a ReadOnlyBehavior scroll
/// controller on the view host.
/// </summary>
internal class ShapeFactory : ChartController
{
    // Methods
    internal ShapeFactory(ViewControllerBase controller) : base(controller)
    {
    }

    internal override ChartBuilderBase CreateBuilder()
    {
        return new ChartModelImpl(base.GetController(), this);
    }

    internal override InteractionTool CreateHitTesterForController()
    {
        return new RangeSelectTool(base.GetInputHandler());
    }

    internal override ScrollControllerBase CreateScrollController()
    {
        return new ReadOnlyBehavior(base.GetViewHost());
    }
}
