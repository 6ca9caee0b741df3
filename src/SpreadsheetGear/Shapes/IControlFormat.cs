namespace SpreadsheetGear.Shapes
{
	/// <summary>
	/// Settings of a form control (see ControlFormatValues).
	/// </summary>
	public interface IControlFormat
	{
		int DropDownLines { get; set; }

		double LargeChange { get; set; }

		string LinkedCell { get; set; }

		string[] List { get; }

		string ListFillRange { get; set; }

		int ListIndex { get; set; }

		double Max { get; set; }

		double Min { get; set; }

		double SmallChange { get; set; }

		double Value { get; set; }
	}
}
