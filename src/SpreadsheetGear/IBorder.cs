namespace SpreadsheetGear
{
	public interface IBorder
	{
		bool ColorDefined { get; }
		LineStyle LineStyle { get; set; }
		bool LineStyleDefined { get; }
		BorderWeight Weight { get; set; }
		bool WeightDefined { get; }
	}
}
