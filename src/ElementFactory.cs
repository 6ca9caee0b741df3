/// <summary>
/// Builds the chart, default-element and handle objects for a ShapeEditorBase, passing each one a
/// context read from this instance (ViewContext, ChartOptions or ChartData) and the factory itself.
/// </summary>
internal class ElementFactory : ShapeEditorBase
{
	internal ElementFactory(ViewControllerBase controller, IShapeEditor editor)
		: base(controller, editor)
	{
	}

	internal override ChartBuilderBase CreateChartFactory()
	{
		return new ChartModelImpl(this.ViewContext(), this);
	}

	internal override WorkbookCommandHandler CreateDefaultElement()
	{
		return new ContextSourceBinder(this.ChartOptions(), this);
	}

	internal override InteractionTool CreateHandle(Quality quality)
	{
		switch (quality)
		{
		case Quality.Draft:
			return new CommentShape(this.ChartData(), this);
		case Quality.Good:
			return new ButtonShape(this.ChartData(), this);
		case Quality.Best:
			return new ShapeClickHandler(this.ChartData(), this);
		default:
			// Any Quality other than Draft, Good or Best returns null, so callers must check for
			// null.
			return null;
		}
	}
}
