/*
 * Holds the line format for a chart's drop lines, gridlines, high-low lines, leader lines and
 * series lines, and acts as the source that its ChartFormat calls back into for owner, flags and
 * default colour, dash and weight states. Formatting is loaded by walking an element's children
 * and reading only shape properties, written back as a namespaced "c" element, and emitted as BIFF
 * line properties.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;

internal class ChartLinesFormat : ChartFormat.IChartLinesSource, IDropLines, IGridlines, IHiLoLines, ILeaderLines, ISeriesLines
{
  private ChartAdapter chartAdapter;
  private ChartFormat chartFormat;

  public IChartFormat Format
  {
    get
    {
      return this.chartFormat;
    }
  }

  [System.Runtime.CompilerServices.SpecialName]
  ChartAdapter ChartFormat.IChartLinesSource.GetOwner()
  {
    return this.chartAdapter;
  }

  [System.Runtime.CompilerServices.SpecialName]
  RenderFlags ChartFormat.IChartLinesSource.GetFlags()
  {
    // Always reports the glow flag, and RequestFlags discards what it is given, so the flags
    // cannot be changed through this source.
    return RenderFlags.Glow;
  }

  void ChartFormat.IChartLinesSource.RequestFlags(RenderFlags flags)
  {
  }

  /// <summary>
  /// Default fill reported to ChartFormat is the system window colour, shown as visible.
  /// </summary>
  void ChartFormat.IChartLinesSource.GetFillColorState(out SpreadsheetGear.Color color, out Flag visible)
  {
    color = SpreadsheetGear.SystemColors.Window;
    visible = Flag.Set;
  }

  void ChartFormat.IChartLinesSource.GetLineColorState(out SpreadsheetGear.Color color, out LineDashStyle2 dashStyle, out Compare2 compare)
  {
    color = SpreadsheetGear.SystemColors.WindowText;
    dashStyle = LineDashStyle2.Solid;
    compare = Compare2.Less;
  }

  /// <summary>
  /// No pending line colour is supplied, and its visibility flag is cleared.
  /// </summary>
  void ChartFormat.IChartLinesSource.GetLinePendingState(out ColorValue color, out Flag visible)
  {
    color = null;
    visible = Flag.Clear;
  }

  /// <summary>
  /// Default line is an automatic colour, solid, 0.75 points wide.
  /// </summary>
  void ChartFormat.IChartLinesSource.GetLineWeightState(out ColorValue color, out LineDashStyle2 dashStyle, out float weight)
  {
    color = new ColorValue(ColorValue.LineFormatType.Automatic);
    dashStyle = LineDashStyle2.Solid;
    weight = 0.75f;
  }

  /// <summary>
  /// The requested marker kind is ignored.
  /// </summary>
  void ChartFormat.IChartLinesSource.SetChangeKind(MarkerStyle2 style)
  {
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal ChartFormat GetChartFormat()
  {
    return this.chartFormat;
  }

  internal void CopyFormatFrom(ChartLinesFormat source)
  {
    // Only the format is copied; this object keeps its own adapter, and source must still hold a
    // format.
    this.chartFormat.CopyFrom(source.chartFormat);
  }

  internal void Reset()
  {
    // After this, Format returns null and the methods that use chartFormat cannot run.
    this.chartAdapter = null;
    this.chartFormat = null;
  }

  internal void ApplyFormat()
  {
    this.chartFormat.ClearOverrides();
  }

  internal void AttachToElement(ElementReader reader)
  {
    ChartLinesFormat.PropertiesHandler handler = new ChartLinesFormat.PropertiesHandler();
    handler.Owner = this;
    handler.Element = reader;
    // ReaderCallback takes no arguments, so the handler carries owner and reader into each
    // per-child call.
    handler.Element.ReadChildren(new ReaderCallback(handler.ApplyShapeProperties));
  }

  internal void WriteTo(ElementWriter2 writer, string name)
  {
    writer.WriteStartNsElement("c", name);
    this.chartFormat.WriteShapeDefaults(writer);
    writer.CloseElement();
  }

  internal void Render(BiffRecordWriter writer)
  {
    this.chartFormat.WriteLineProperties(writer);
  }

  internal ChartLinesFormat(ChartAdapter chartAdapter)
  {
    this.chartAdapter = chartAdapter;
    // Passing this makes the new ChartFormat read its owner and defaults through the interface
    // members above.
    this.chartFormat = new ChartFormat(this);
  }

  private sealed class PropertiesHandler
  {
    public ElementReader Element;
    public ChartLinesFormat Owner;

    internal void ApplyShapeProperties()
    {
      string str = this.Element.GetLocalName();
      // Any child other than spPr is skipped so the reader moves past it.
      if (str == "spPr")
        this.Owner.chartFormat.ReadShapeDefaults(this.Element);
      else
        this.Element.SkipElement();
    }
  }
}
