namespace SpreadsheetGear
{
	public interface IBorder
	{
		Color Color { get; set; }
		bool ColorDefined { get; }
		LineStyle LineStyle { get; set; }
		bool LineStyleDefined { get; }
		BorderWeight Weight { get; set; }
		bool WeightDefined { get; }
	}
}
