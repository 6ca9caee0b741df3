/// <summary>
/// Builds the chart model, a range selection tool and a read-only scroll controller for the view
/// controller it is given.
/// </summary>
internal class ShapeFactory : ChartController
{
    // Methods
    internal ShapeFactory(ViewControllerBase A_0) : base(A_0)
    {
    }

    internal override ChartBuilderBase CreateBuilder()
    {
        return new ChartModelImpl(base.method_34(), this);
    }

    internal override InteractionTool CreateHitTesterForController()
    {
        return new RangeSelectTool(base.method_30());
    }

    internal override ScrollControllerBase CreateEditor()
    {
        return new ReadOnlyBehavior(base.method_32());
    }
}
