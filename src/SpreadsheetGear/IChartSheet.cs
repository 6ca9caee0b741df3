using SpreadsheetGear.Charts;

namespace SpreadsheetGear
{
	public interface IChartSheet
	{
		/// <summary>
		/// Exposes only its chart; this interface does not derive from ISheet.
		/// </summary>
		IChart Chart { get; }
	}
}
