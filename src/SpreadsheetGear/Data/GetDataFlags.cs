using System;

namespace SpreadsheetGear.Data
{
	/// <summary>
	/// Options for reading a range into a DataTable or DataSet.
	/// </summary>
	[Flags]
	public enum GetDataFlags
	{
		None = 0x0,
		NoColumnHeaders = 0x1,
		NoColumnTypes = 0x2,
		FormattedText = 0x4
	}
}
