internal class ChartModelImpl : ChartBuilderBase {
    internal ChartModelImpl(ViewControllerBase controller, ICellView view) : base(controller, view) {
    }
    internal override WorkbookCommandHandler CreatePrimaryRenderer() {
        // Builds the primary renderer from the current palette and this model.
        return new ContextRecordBinder(Palette(), this);
    }
    internal override InteractionTool CreateHitTester(RendererMode mode) {
        // Only the default mode gets a hit tester; every other mode returns null, so callers must
        // check the result.
        if (mode == default(RendererMode)) {
            return new ShapeBaseShim(Styles(), this);
        }
        return null;
    }
}
