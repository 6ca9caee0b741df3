namespace SpreadsheetGear.Shapes
{
	public enum AutoShapeType
	{
		Rectangle,
		Parallelogram,
		Trapezoid,
		Diamond,
		Oval,
		Arc,
		IsoscelesTriangle,
		RightTriangle,
		Octagon,
		Hexagon,
		RegularPentagon,
		Cross,
		RightArrow,
		LeftArrow,
		UpArrow,
		DownArrow,
		LeftRightArrow,
		UpDownArrow,
		RightArrowCallout,
		LeftArrowCallout,
		UpArrowCallout,
		DownArrowCallout,
		LeftRightArrowCallout,
		UpDownArrowCallout,
		FlowchartManualInput,
		FlowchartOffpageConnector,
		FlowchartPreparation,
		FlowchartConnector,
		FlowchartProcess,
		FlowchartDecision,
		FlowchartData,
		FlowchartManualOperation,
		FlowchartExtract,
		FlowchartMerge,
		FlowchartCollate,
		FlowchartSort,
		/// <summary>
		/// The shapes of a range differ.
		/// </summary>
		Mixed
	}
}
