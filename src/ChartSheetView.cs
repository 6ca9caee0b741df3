/// <summary>
/// Exposes a chart sheet through the sheet members inherited from SheetBase, adding only the chart
/// adapter it was given.
/// </summary>
internal class ChartSheetView : SheetBase, SpreadsheetGear.IPrintable, SpreadsheetGear.ISheet, SpreadsheetGear.IChartSheet
{
  private ChartAdapter chart;

  internal ChartSheetView(Worksheet2 worksheet, ChartAdapter chart)
    : base(worksheet)
  {
    this.chart = chart;
  }

  public SpreadsheetGear.Charts.IChart Chart
  {
    get
    {
      return this.chart;
    }
  }
}
