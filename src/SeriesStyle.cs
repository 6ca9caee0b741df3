/*
 * Holds the per-series or per-point chart formatting for one series and moves it between object
 * state, XML chart elements and binary records. SeriesStyle owns a line/fill format plus four
 * settings objects (bar shape, marker, explosion, option flags), and answers the format's requests
 * for automatic colors through ChartFormat.IChartLinesSource. The host supplies the mode, the
 * owning chart and whether this style belongs to a single point, and it receives change notices.
 * Automatic colors come from the workbook palette or from theme accents tinted by index. The
 * marker keeps a pending kind so that its automatic style and size are computed late, in Resolve,
 * once the series line is known.
 */
using System.Runtime.CompilerServices;
using SpreadsheetGear.Charts;

internal class SeriesStyle : ChartFormat.IChartLinesSource
{
	/// <summary>
	/// Supplies the mode, the chart and the point count, and receives change notices forwarded from
	/// both this style and its marker.
	/// </summary>
	private readonly ISeriesHost host;

	private readonly ChartFormat format;

	private readonly BarShapeSettings barShape;

	private readonly MarkerSettings marker;

	private readonly ExplosionSettings explosion;

	private readonly SeriesOptionSettings options;

	/// <summary>
	/// Stored as ushort, so the int passed to the constructor is truncated to 16 bits.
	/// </summary>
	private readonly ushort seriesIndex;

	private ushort pointIndex;

	/// <summary>
	/// Read from and written to the binary record as-is, and compared in IsEqualTo, but not
	/// otherwise changed here except by reset and copy.
	/// </summary>
	private ushort revision;

	private SeriesState state;

	ChartAdapter ChartFormat.IChartLinesSource.GetOwner()
	{
		return GetChart();
	}

	RenderFlags ChartFormat.IChartLinesSource.GetFlags()
	{
		return RenderFlags.Shadow | RenderFlags.Glow;
	}

	/// <summary>
	/// Only makes sure the chart layout is resolved; the requested flags themselves are not used.
	/// </summary>
	void ChartFormat.IChartLinesSource.RequestFlags(RenderFlags flags)
	{
		EnsureResolved();
	}

	void ChartFormat.IChartLinesSource.GetFillColorState(out SpreadsheetGear.Color color, out Flag fill)
	{
		// In Month2.March the series gets a palette fill; in every other mode the fill is the
		// system Window color with Flag.Clear.
		Month2 mode = GetSeriesMode();
		if (mode == Month2.March)
		{
			color = GetAutoColor(forFill: true);
			fill = Flag.Set;
		}
		else
		{
			color = SpreadsheetGear.SystemColors.Window;
			fill = Flag.Clear;
		}
	}

	void ChartFormat.IChartLinesSource.GetLineColorState(out SpreadsheetGear.Color color, out LineDashStyle2 dashStyle, out Compare2 compare)
	{
		color = SpreadsheetGear.Colors.Black;
		dashStyle = LineDashStyle2.Solid;
		compare = Compare2.Equal;
		// Starts from black, solid and Compare2.Equal; Month2.April swaps in the palette line
		// color, Month2.June only changes the compare value, and other modes keep the starting
		// values.
		switch (GetSeriesMode())
		{
		case Month2.April:
			color = GetAutoColor(forFill: false);
			break;
		case Month2.June:
			compare = Compare2.Greater;
			break;
		}
	}

	void ChartFormat.IChartLinesSource.GetLinePendingState(out ColorValue color, out Flag fill)
	{
		Month2 mode = GetSeriesMode();
		if (mode == Month2.March)
		{
			color = GetThemeColor();
			fill = Flag.Set;
		}
		else
		{
			color = new ColorValue(ColorValue.LineFormatType.None);
			fill = Flag.Clear;
		}
	}

	void ChartFormat.IChartLinesSource.GetLineWeightState(out ColorValue color, out LineDashStyle2 dashStyle, out float weight)
	{
		// Defaults are automatic color, solid dash and 0.75 weight. Month2.March hides the line,
		// Month2.April uses the theme color at 2.25, and Month2.May keeps the color at weight 1.
		color = new ColorValue(ColorValue.LineFormatType.Automatic);
		dashStyle = LineDashStyle2.Solid;
		weight = 0.75f;
		switch (GetSeriesMode())
		{
		case Month2.March:
			dashStyle = LineDashStyle2.None;
			break;
		case Month2.April:
			color = GetThemeColor();
			weight = 2.25f;
			break;
		case Month2.May:
			weight = 1f;
			break;
		}
	}

	void ChartFormat.IChartLinesSource.SetChangeKind(MarkerStyle2 change)
	{
		// A refresh is pushed into the marker first because an automatic marker's default size
		// depends on this series line's thickness (see GetDefaultSize), so its cached size must be
		// recomputed on the next Resolve.
		if (change == MarkerStyle2.Refresh)
		{
			marker.EnsureChangeState();
		}
		NotifyChange(change);
	}

	[SpecialName]
	internal SeriesState GetState()
	{
		return state;
	}

	[SpecialName]
	internal void SetState(SeriesState value)
	{
		state = value;
	}

	[SpecialName]
	internal Month2 GetSeriesMode()
	{
		return host.UseLegacyLayout();
	}

	/// <summary>
	/// The series format is refreshed before the marker, whose own RefreshFormatting also re-flags
	/// an automatic marker for recomputation.
	/// </summary>
	internal void RefreshFormatting()
	{
		format.ApplyPendingFlags(RenderFlags.Shadow | RenderFlags.Glow);
		marker.RefreshFormatting();
	}

	internal void CopyFrom(SeriesStyle other)
	{
		// Copies every part plus state and revision; the point and series indexes stay those of
		// this instance.
		format.CopyFrom(other.format);
		barShape.CopyFrom(other.barShape);
		explosion.CopyFrom(other.explosion);
		options.CopyFrom(other.options);
		marker.CopyFrom(other.marker);
		state = other.state;
		revision = other.revision;
	}

	internal bool IsEqualTo(SeriesStyle other)
	{
		// Full equality: revision, bar shape, explosion, option flags and marker must match before
		// the shared format is compared.
		if (revision == other.revision && barShape.IsEqualTo(other.barShape) && explosion.IsEqualTo(other.explosion) && options.IsEqualTo(other.options) && marker.IsEqualTo(other.marker))
		{
			return format.IsSameAs(other.format);
		}
		return false;
	}

	/// <summary>
	/// Looser check used for appearance only: bar shape, explosion, options and revision are
	/// ignored.
	/// </summary>
	internal bool IsVisuallyEqual(SeriesStyle other)
	{
		if (marker.IsEqualTo(other.marker))
		{
			return format.IsSameAs(other.format);
		}
		return false;
	}

	internal void ResetToDefaults()
	{
		format.ClearOverrides();
		barShape.Reset();
		explosion.Reset();
		options.Reset();
		marker.ResetToDefaults();
		state = SeriesState.None;
		revision = 0;
	}

	internal void ClearOverrides()
	{
		// The format call comes first, then the marker is put into linked-automatic mode so its
		// style and size are derived on the next Resolve.
		format.MarkAllOverridden();
		marker.ClearOverrides();
	}

	internal void ApplyChartType(ChartType chartType, int seriesPosition)
	{
		// Every chart type starts from box bars, no marker, no explosion, connecting lines shown,
		// not smooth and flat bubbles; the switch only changes what a type needs, and unlisted
		// types keep these defaults.
		SpreadsheetGear.Charts.BarShape shape = SpreadsheetGear.Charts.BarShape.Box;
		MarkerStyle markerStyle = MarkerStyle.None;
		bool exploded = false;
		bool noConnectingLines = false;
		bool smooth = false;
		bool bubble3D = false;
		switch (chartType)
		{
		case ChartType.Bubble3DEffect:
			bubble3D = true;
			break;
		case ChartType.ConeBarClustered:
		case ChartType.ConeBarStacked:
		case ChartType.ConeBarStacked100:
		case ChartType.ConeCol:
		case ChartType.ConeColClustered:
		case ChartType.ConeColStacked:
		case ChartType.ConeColStacked100:
			shape = SpreadsheetGear.Charts.BarShape.ConeToPoint;
			break;
		case ChartType.CylinderBarClustered:
		case ChartType.CylinderBarStacked:
		case ChartType.CylinderBarStacked100:
		case ChartType.CylinderCol:
		case ChartType.CylinderColClustered:
		case ChartType.CylinderColStacked:
		case ChartType.CylinderColStacked100:
			shape = SpreadsheetGear.Charts.BarShape.Cylinder;
			break;
		case ChartType.PyramidBarClustered:
		case ChartType.PyramidBarStacked:
		case ChartType.PyramidBarStacked100:
		case ChartType.PyramidCol:
		case ChartType.PyramidColClustered:
		case ChartType.PyramidColStacked:
		case ChartType.PyramidColStacked100:
			shape = SpreadsheetGear.Charts.BarShape.PyramidToPoint;
			break;
		case ChartType.PieExploded:
		case ChartType.PieExploded3D:
		case ChartType.DoughnutExploded:
			exploded = true;
			break;
		case ChartType.StockHLC:
			noConnectingLines = true;
			// In high-low-close stock charts only one series gets a dot marker: seriesIndex 3 when
			// seriesPosition is 1, or seriesIndex 2 when it is 0. Any other combination keeps
			// MarkerStyle.None.
			switch (seriesPosition)
			{
			case 1:
				if (seriesIndex == 3)
				{
					markerStyle = MarkerStyle.Dot;
				}
				break;
			case 0:
				if (seriesIndex == 2)
				{
					markerStyle = MarkerStyle.Dot;
				}
				break;
			}
			break;
		case ChartType.StockOHLC:
			noConnectingLines = true;
			break;
		case ChartType.XYScatter:
			markerStyle = MarkerStyle.Automatic;
			noConnectingLines = true;
			break;
		case ChartType.LineMarkers:
		case ChartType.LineMarkersStacked:
		case ChartType.LineMarkersStacked100:
		case ChartType.RadarMarkers:
		case ChartType.XYScatterLines:
			markerStyle = MarkerStyle.Automatic;
			break;
		case ChartType.XYScatterSmooth:
			markerStyle = MarkerStyle.Automatic;
			smooth = true;
			break;
		case ChartType.XYScatterSmoothNoMarkers:
			smooth = true;
			break;
		}
		barShape.SetShape(shape);
		// Exploded pie and doughnut types get an explosion amount of 25; all others are reset to
		// 0.
		explosion.SetAmount(exploded ? 25 : 0);
		// The flag is inverted here because ApplyMarkerOptions takes showLines rather than
		// noConnectingLines.
		ApplyMarkerOptions(!noConnectingLines, smooth, markerStyle);
		options.SetBubble3D(bubble3D);
	}

	internal void ApplyMarkerOptions(bool showLines, bool smooth, MarkerStyle markerStyle)
	{
		// With lines shown only the line override is set; without them the weight is set to 2.25
		// and then the line is reset through the format.
		if (showLines)
		{
			format.SetLineOverride(true);
		}
		else
		{
			format.SetLineWeight(2.25);
			format.ResetLine();
		}
		options.SetSmooth(smooth);
		marker.ApplyStyle(markerStyle);
	}

	internal void ReadRevision(BiffRecordWriter record)
	{
		revision = record.ReadUInt16();
	}

	internal void ReadState(BiffRecordWriter record)
	{
		state = (SeriesState)record.ReadUInt16();
	}

	internal void WriteRecord(BiffRecordWriter writer, int index, bool resetShape)
	{
		// DataFormat record fields in order: point index, the caller's index, series index and
		// revision, each written as a short.
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.DataFormat);
		writer.WriteShort(pointIndex);
		writer.WriteShort(index);
		writer.WriteShort(seriesIndex);
		writer.WriteShort(revision);
		writer.FinishRecord();
		// Sub-records follow in a fixed order: bar shape, line, fill, explosion, options, an
		// optional fill extension and the marker, closed by an end-of-block record.
		writer.WriteWindow2();
		barShape.WriteRecord(writer, resetShape);
		format.WriteLineProperties(writer);
		bool wroteFill = format.WriteFillRecord(writer);
		explosion.WriteRecord(writer);
		options.WriteRecord(writer);
		// The fill extension is written only in Month2.March and only when WriteFillRecord
		// reported that it wrote no fill record.
		if (!wroteFill && GetSeriesMode() == Month2.March)
		{
			format.WriteFillExtension(writer);
		}
		marker.WriteRecord(writer);
		writer.WriteEndOfBlock();
	}

	[SpecialName]
	private ushort GetColorIndex()
	{
		// When the host reports a point count this style is for a single point, so the point index
		// picks the color; otherwise the series index does.
		if (!host.TryGetIndex(out int pointCount))
		{
			return seriesIndex;
		}
		return pointIndex;
	}

	[SpecialName]
	private ColorValue GetThemeColor()
	{
		int index;
		int count;
		// The count feeds groupCount below: the host's point count for a point, or the chart's
		// next series index for a series.
		if (host.TryGetIndex(out int pointCount))
		{
			index = pointIndex;
			count = pointCount;
		}
		else
		{
			index = seriesIndex;
			count = GetChart().GetSeriesCollection().NextSeriesIndex();
		}
		// Six theme accents are cycled, starting at color scheme index 4, so index 7 uses 4 + 1 =
		// 5.
		int offset = index % 6;
		ColorValue.ColorBuilder builder = new ColorValue.ColorBuilder((SpreadsheetGear.Themes.ColorSchemeIndex)(4 + offset));
		// Integer division happens before the double conversion. Example: index 7, count 10 gives
		// group 2, groupCount 3 and tint (-70 + 140 * 2/3) / 100, about 0.23; index 0, count 3
		// gives group 1, groupCount 2 and tint 0.
		double group = index / 6 + 1;
		double groupCount = count / 6 + 2;
		// group is at least 1 and groupCount at least 2, so the tint stays above -0.7; when index
		// does not exceed count the ratio is below 1 and the tint stays below 0.7.
		double tint = (-70.0 + 140.0 * (group / groupCount)) / 100.0;
		builder.SetTintAndShade(tint);
		return builder.Build();
	}

	[SpecialName]
	private ChartAdapter GetChart()
	{
		return host.IsLayoutLoaded();
	}

	[SpecialName]
	private Workbook2 GetWorkbook()
	{
		return GetChart().GetWorkbookSettings();
	}

	private void EnsureResolved()
	{
		GetChart().EnsureLayout();
	}

	private SpreadsheetGear.Color GetAutoColor(bool forFill)
	{
		int index = GetColorIndex();
		// Fill and line use different offsets and moduli, then add 8. Example: index 0 gives
		// palette 24 for fill and 32 for line; index 40 wraps to (56 % 56) + 8 = 8 for fill.
		int paletteIndex = (forFill ? ((index + 16) % 56) : ((index + 24) % 55)) + 8;
		return GetWorkbook().GetPaletteColor(paletteIndex);
	}

	private void NotifyChange(MarkerStyle2 change)
	{
		host.ForwardChange(change);
	}

	[SpecialName]
	internal ChartFormat GetShapeFormat()
	{
		return format;
	}

	[SpecialName]
	internal BarShapeSettings GetBarShape()
	{
		return barShape;
	}

	[SpecialName]
	internal MarkerSettings GetMarker()
	{
		return marker;
	}

	[SpecialName]
	internal ExplosionSettings GetExplosion()
	{
		return explosion;
	}

	[SpecialName]
	internal int GetPointIndex()
	{
		return pointIndex;
	}

	[SpecialName]
	internal void SetPointIndex(int value)
	{
		pointIndex = (ushort)value;
	}

	[SpecialName]
	internal int GetSeriesIndex()
	{
		return seriesIndex;
	}

	[SpecialName]
	internal SeriesOptionSettings GetFlags3()
	{
		return options;
	}

	/// <summary>
	/// The format and marker are given this instance as their IChartLinesSource, so their automatic
	/// values are supplied by the methods above; the marker builds its own format with itself as
	/// source.
	/// </summary>
	internal SeriesStyle(ISeriesHost host, int seriesIndex, int pointIndex)
	{
		this.host = host;
		this.seriesIndex = (ushort)seriesIndex;
		this.pointIndex = (ushort)pointIndex;
		format = new ChartFormat(this);
		marker = new MarkerSettings(this);
		barShape = new BarShapeSettings();
		explosion = new ExplosionSettings();
		options = new SeriesOptionSettings();
	}

	/// <summary>
	/// Encodes the six bar shapes with two values: shapeBase Shown selects the cylinder/cone family
	/// and Hidden the box/pyramid family, while shapeTop Low, Normal or High selects flat, to point
	/// or to max.
	/// </summary>
	internal class BarShapeSettings
	{
		private Visibility shapeBase;

		private Priority shapeTop;

		[SpecialName]
		internal SpreadsheetGear.Charts.BarShape GetShape()
		{
			// Any shapeTop other than Normal or High, including values read from a record, falls
			// to the flat shape of its family.
			if (shapeBase == Visibility.Shown)
			{
				switch (shapeTop)
				{
				default:
					return SpreadsheetGear.Charts.BarShape.Cylinder;
				case Priority.Normal:
					return SpreadsheetGear.Charts.BarShape.ConeToPoint;
				case Priority.High:
					return SpreadsheetGear.Charts.BarShape.ConeToMax;
				}
			}
			switch (shapeTop)
			{
			default:
				return SpreadsheetGear.Charts.BarShape.Box;
			case Priority.Normal:
				return SpreadsheetGear.Charts.BarShape.PyramidToPoint;
			case Priority.High:
				return SpreadsheetGear.Charts.BarShape.PyramidToMax;
			}
		}

		[SpecialName]
		internal void SetShape(SpreadsheetGear.Charts.BarShape shape)
		{
			// Shapes not listed leave both fields unchanged.
			switch (shape)
			{
			case SpreadsheetGear.Charts.BarShape.Box:
				shapeBase = Visibility.Hidden;
				shapeTop = Priority.Low;
				break;
			case SpreadsheetGear.Charts.BarShape.Cylinder:
				shapeBase = Visibility.Shown;
				shapeTop = Priority.Low;
				break;
			case SpreadsheetGear.Charts.BarShape.ConeToPoint:
				shapeBase = Visibility.Shown;
				shapeTop = Priority.Normal;
				break;
			case SpreadsheetGear.Charts.BarShape.ConeToMax:
				shapeBase = Visibility.Shown;
				shapeTop = Priority.High;
				break;
			case SpreadsheetGear.Charts.BarShape.PyramidToPoint:
				shapeBase = Visibility.Hidden;
				shapeTop = Priority.Normal;
				break;
			case SpreadsheetGear.Charts.BarShape.PyramidToMax:
				shapeBase = Visibility.Hidden;
				shapeTop = Priority.High;
				break;
			}
		}

		internal void CopyFrom(BarShapeSettings other)
		{
			shapeBase = other.shapeBase;
			shapeTop = other.shapeTop;
		}

		internal bool IsEqualTo(BarShapeSettings other)
		{
			if (shapeBase == other.shapeBase)
			{
				return shapeTop == other.shapeTop;
			}
			return false;
		}

		internal void Reset()
		{
			shapeBase = Visibility.Hidden;
			shapeTop = Priority.Low;
		}

		internal SpreadsheetGear.Charts.BarShape ReadShape(ElementReader reader)
		{
			SpreadsheetGear.Charts.BarShape shape = SpreadsheetGear.Charts.BarShape.Box;
			// ReadStringVal is given "box", and an unrecognised string reports an error, so both
			// paths end as Box.
			switch (reader.ReadStringVal("box"))
			{
			case "box":
				shape = SpreadsheetGear.Charts.BarShape.Box;
				break;
			case "cone":
				shape = SpreadsheetGear.Charts.BarShape.ConeToPoint;
				break;
			case "coneToMax":
				shape = SpreadsheetGear.Charts.BarShape.ConeToMax;
				break;
			case "cylinder":
				shape = SpreadsheetGear.Charts.BarShape.Cylinder;
				break;
			case "pyramid":
				shape = SpreadsheetGear.Charts.BarShape.PyramidToPoint;
				break;
			case "pyramidToMax":
				shape = SpreadsheetGear.Charts.BarShape.PyramidToMax;
				break;
			default:
				reader.ReportError();
				break;
			}
			SetShape(shape);
			return shape;
		}

		internal void WriteShape(ElementWriter2 writer)
		{
			SpreadsheetGear.Charts.BarShape shape = GetShape();
			// Maps back to the same strings ReadShape accepts, so a value written here reads back
			// to the same shape; any other value is written as "box".
			string value = shape switch
			{
				SpreadsheetGear.Charts.BarShape.Box => "box", 
				SpreadsheetGear.Charts.BarShape.Cylinder => "cylinder", 
				SpreadsheetGear.Charts.BarShape.ConeToPoint => "cone", 
				SpreadsheetGear.Charts.BarShape.ConeToMax => "coneToMax", 
				SpreadsheetGear.Charts.BarShape.PyramidToPoint => "pyramid", 
				SpreadsheetGear.Charts.BarShape.PyramidToMax => "pyramidToMax", 
				_ => "box", 
			};
			writer.WriteNsValueElement("c", "shape", value);
		}

		internal void ReadRecord(BiffRecordWriter record)
		{
			// Each field is one byte, cast straight to its enum without a range check.
			shapeBase = (Visibility)record.ReadByte();
			shapeTop = (Priority)record.ReadByte();
		}

		internal void WriteRecord(BiffRecordWriter writer, bool resetShape)
		{
			Visibility baseValue;
			Priority topValue;
			// With resetShape the stored shape is ignored and the record describes a Box (Hidden,
			// Low).
			if (resetShape)
			{
				baseValue = Visibility.Hidden;
				topValue = Priority.Low;
			}
			else
			{
				baseValue = shapeBase;
				topValue = shapeTop;
			}
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Chart3DBarShape);
			writer.WriteByte((byte)baseValue);
			writer.WriteByte((byte)topValue);
			writer.FinishRecord();
		}
	}

	/// <summary>
	/// Marker state for the series. Size is kept in twentieths of a point, so 7 points is stored as
	/// 140. An automatic marker's style and size are derived values held in a pending kind (Plain
	/// means nothing to do) and are filled in by Resolve.
	/// </summary>
	internal class MarkerSettings : ChartFormat.IChartLinesSource
	{
		private readonly SeriesStyle owner;

		private readonly ChartFormat format;

		private Kind pending;

		private MarkerStyle style;

		private short size;

		private bool automatic;

		ChartAdapter ChartFormat.IChartLinesSource.GetOwner()
		{
			return GetChart();
		}

		RenderFlags ChartFormat.IChartLinesSource.GetFlags()
		{
			return RenderFlags.Shadow | RenderFlags.Glow;
		}

		void ChartFormat.IChartLinesSource.RequestFlags(RenderFlags flags)
		{
			owner.EnsureResolved();
		}

		void ChartFormat.IChartLinesSource.GetFillColorState(out SpreadsheetGear.Color color, out Flag fill)
		{
			Month2 mode = GetSeriesMode();
			// Marker colors follow the palette only in Month2.April; other modes use system colors
			// with no fill and no line.
			if (mode == Month2.April)
			{
				color = owner.GetAutoColor(forFill: false);
				fill = Flag.Set;
			}
			else
			{
				color = SpreadsheetGear.SystemColors.Window;
				fill = Flag.Clear;
			}
		}

		void ChartFormat.IChartLinesSource.GetLineColorState(out SpreadsheetGear.Color color, out LineDashStyle2 dashStyle, out Compare2 compare)
		{
			compare = Compare2.Less;
			Month2 mode = GetSeriesMode();
			if (mode == Month2.April)
			{
				color = owner.GetAutoColor(forFill: false);
				dashStyle = LineDashStyle2.Solid;
			}
			else
			{
				color = SpreadsheetGear.SystemColors.WindowText;
				dashStyle = LineDashStyle2.None;
			}
		}

		void ChartFormat.IChartLinesSource.GetLinePendingState(out ColorValue color, out Flag fill)
		{
			fill = Flag.Clear;
			Month2 mode = GetSeriesMode();
			if (mode == Month2.April)
			{
				color = owner.GetThemeColor();
				// Only the styles listed get a fill; X, Star, Plus, None and the rest keep
				// Flag.Clear.
				switch (GetRawStyle())
				{
				case MarkerStyle.Square:
				case MarkerStyle.Diamond:
				case MarkerStyle.Triangle:
				case MarkerStyle.Dot:
				case MarkerStyle.Dash:
				case MarkerStyle.Circle:
					fill = Flag.Set;
					break;
				}
			}
			else
			{
				color = new ColorValue(ColorValue.LineFormatType.None);
			}
		}

		void ChartFormat.IChartLinesSource.GetLineWeightState(out ColorValue color, out LineDashStyle2 dashStyle, out float weight)
		{
			weight = 0.75f;
			Month2 mode = GetSeriesMode();
			if (mode == Month2.April)
			{
				color = owner.GetThemeColor();
				dashStyle = LineDashStyle2.Solid;
			}
			else
			{
				color = new ColorValue(ColorValue.LineFormatType.Automatic);
				dashStyle = LineDashStyle2.None;
			}
		}

		void ChartFormat.IChartLinesSource.SetChangeKind(MarkerStyle2 change)
		{
			owner.NotifyChange(change);
		}

		[SpecialName]
		internal SpreadsheetGear.Color GetFillColor()
		{
			return format.get_FillColor();
		}

		[SpecialName]
		internal void SetFillColor(SpreadsheetGear.Color value)
		{
			format.set_FillColor(value);
			// Setting a color on a marker that is not visible (non-automatic with
			// MarkerStyle.None) makes it automatic, so IsVisible then returns true.
			if (!IsVisible())
			{
				SetAutomatic(true);
			}
		}

		[SpecialName]
		internal SpreadsheetGear.Color GetLineColor()
		{
			return format.get_LineColor();
		}

		[SpecialName]
		internal void SetLineColor(SpreadsheetGear.Color value)
		{
			format.set_LineColor(value);
			if (!IsVisible())
			{
				SetAutomatic(true);
			}
		}

		[SpecialName]
		internal ChartFormat GetFormat()
		{
			return format;
		}

		internal void CopyFrom(MarkerSettings other)
		{
			// A linked-automatic source stays linked; any other automatic source becomes plain
			// automatic. Style and size are copied only for non-automatic markers.
			if (other.automatic)
			{
				if (other.pending == Kind.Link)
				{
					SetLinkedAutomatic();
				}
				else
				{
					SetAutomatic(true);
				}
			}
			else
			{
				SetAutomatic(false);
				style = other.style;
				size = other.size;
			}
			format.CopyFrom(other.format);
		}

		internal bool IsEqualTo(MarkerSettings other)
		{
			// Both sides are resolved first so pending defaults are computed; two automatic
			// markers match whatever their stored style and size.
			Resolve();
			other.Resolve();
			if (automatic == other.automatic && (automatic || (style == other.style && size == other.size)))
			{
				return format.IsSameAs(other.format);
			}
			return false;
		}

		internal void ResetToDefaults()
		{
			format.ClearOverrides();
			SetAutomatic(true);
			style = MarkerStyle.Diamond;
			// 140 is 7 points in twentieths.
			size = 140;
		}

		internal void ClearOverrides()
		{
			format.MarkAllOverridden();
			SetLinkedAutomatic();
		}

		internal void ApplyStyle(MarkerStyle markerStyle)
		{
			format.SetFillOverride(true);
			format.SetLineOverride(true);
			// applyDefaultSize is false because the size is set right after: 60 (3 points) for
			// dots and 140 (7 points) for anything else, including MarkerStyle.Automatic.
			SetStyleCore(markerStyle, applyDefaultSize: false);
			if (markerStyle == MarkerStyle.Dot)
			{
				size = 60;
			}
			else
			{
				size = 140;
			}
		}

		internal void SetAutomatic(bool value)
		{
			// The assignment inside the condition stores value first; true queues a Formula
			// recomputation, and false marks the state as Plain.
			if (automatic = value)
			{
				pending = Kind.Formula;
			}
			else
			{
				pending = Kind.Plain;
			}
		}

		internal void BindReader(ElementReader reader)
		{
			reader.ReadChildren(delegate
			{
				switch (reader.GetLocalName())
				{
				case "symbol":
					{
						// "picture" keeps the Diamond default, and unknown strings report an error
						// and also end as Diamond.
						MarkerStyle parsed = MarkerStyle.Diamond;
						switch (reader.ReadStringVal())
						{
						case "diamond":
							parsed = MarkerStyle.Diamond;
							break;
						case "x":
							parsed = MarkerStyle.X;
							break;
						case "picture":
							break;
						case "none":
							parsed = MarkerStyle.None;
							break;
						case "auto":
							parsed = MarkerStyle.Automatic;
							break;
						case "triangle":
							parsed = MarkerStyle.Triangle;
							break;
						case "square":
							parsed = MarkerStyle.Square;
							break;
						case "circle":
							parsed = MarkerStyle.Circle;
							break;
						case "dash":
							parsed = MarkerStyle.Dash;
							break;
						case "dot":
							parsed = MarkerStyle.Dot;
							break;
						case "plus":
							parsed = MarkerStyle.Plus;
							break;
						case "star":
							parsed = MarkerStyle.Star;
							break;
						default:
							reader.ReportError();
							break;
						}
						SetStyleCore(parsed, applyDefaultSize: false);
						break;
					}
				case "size":
					// A size after the symbol matters: if the symbol was "auto", SetSizeCore swaps
					// in the default style and turns automatic off, so "auto" then size 5 yields a
					// fixed default-style marker stored as 100.
					SetSizeCore(reader.ReadBoundedIntVal(2, 72, 5), fromUser: false);
					break;
				case "spPr":
					format.ReadShapeDefaults(reader);
					break;
				case "extLst":
					reader.SkipElement();
					break;
				default:
					reader.SkipElement();
					break;
				}
			});
		}

		internal void WriteMarker(ElementWriter2 writer, bool force)
		{
			PrepareForWrite();
			// The element is skipped entirely when the symbol is automatic (and not forced) and
			// the format needs no shape defaults.
			bool writeSymbol = force || !automatic;
			bool writeShape = format.NeedsWriteDefault(false);
			if (!(writeSymbol | writeShape))
			{
				return;
			}
			writer.WriteStartNsElement("c", "marker");
			bool visible = style != MarkerStyle.None;
			if (writeSymbol)
			{
				// Automatic markers are written as "auto"; styles without their own case,
				// including Circle, become "circle".
				string value = ((!automatic) ? (style switch
				{
					MarkerStyle.None => "none", 
					MarkerStyle.Square => "square", 
					MarkerStyle.Diamond => "diamond", 
					MarkerStyle.Triangle => "triangle", 
					MarkerStyle.X => "x", 
					MarkerStyle.Star => "star", 
					MarkerStyle.Dot => "dot", 
					MarkerStyle.Dash => "dash", 
					MarkerStyle.Plus => "plus", 
					_ => "circle", 
				}) : "auto");
				writer.WriteNsValueElement("c", "symbol", value);
				// Size is written in whole points only for a fixed, visible marker; 150 twentieths
				// is written as 7 because of integer division.
				if (!automatic && visible)
				{
					writer.WriteNsIntValue1("c", "size", GetSizeInPoints());
				}
			}
			if (writeShape && visible)
			{
				format.WriteShapeDefaults(writer);
			}
			writer.CloseElement();
		}

		internal void ReadRecord(BiffRecordWriter record)
		{
			// Record layout as written by WriteRecord: two 32-bit ARGB values, style, flags, two
			// color fields, then a 32-bit size. The ARGB pair is skipped and the two colors are
			// read with ReadColor from the bytes after the flags.
			record.SkipBytes(8);
			style = (MarkerStyle)record.ReadUInt16();
			ushort flags = record.ReadUInt16();
			// Flag bit 0x1 marks an automatic marker, 0x10 a hidden interior and 0x20 a hidden
			// border.
			automatic = (flags & 1) != 0;
			bool interiorHidden = (flags & 0x10) != 0;
			bool borderHidden = (flags & 0x20) != 0;
			if (automatic)
			{
				// An automatic marker is set to Link, so Resolve later derives its style and size
				// from the series line and then treats it as fixed.
				pending = Kind.Link;
				format.MarkAllOverridden();
				record.SkipBytes(4);
			}
			else
			{
				pending = Kind.Plain;
				format.SetFillOverride(false);
				format.SetLineOverride(false);
				SpreadsheetGear.Color foreColor = record.ReadColor();
				SpreadsheetGear.Color backColor = record.ReadColor();
				LineDashStyle2 dashStyle = borderHidden ? LineDashStyle2.None : LineDashStyle2.Solid;
				Flag fill = interiorHidden ? Flag.Clear : Flag.Set;
				format.SetLineFormat(foreColor, dashStyle, Compare2.Less);
				format.SetFillColor(backColor, fill);
			}
			// The 32-bit size is cast to short.
			size = (short)record.ReadUInt32();
		}

		internal void WriteRecord(BiffRecordWriter writer)
		{
			PrepareForWrite();
			SpreadsheetGear.Color foreColor = SpreadsheetGear.SystemColors.WindowText;
			SpreadsheetGear.Color backColor = SpreadsheetGear.SystemColors.WindowText;
			// 77 is the starting index handed to the format, which may replace it along with the
			// colors.
			int foreIndex = 77;
			int backIndex = 77;
			LineDashStyle2 dashStyle = LineDashStyle2.Solid;
			Compare2 compare = Compare2.Less;
			format.GetLineFormat(ref foreColor, ref foreIndex, ref dashStyle, ref compare);
			format.GetFillColor(ref backColor, ref backIndex, out bool interiorHidden);
			bool borderHidden = dashStyle == LineDashStyle2.None;
			int foreArgb = foreColor.ToArgb();
			int backArgb = backColor.ToArgb();
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.MarkerFormat);
			writer.WriteInt32(foreArgb);
			writer.WriteInt32(backArgb);
			writer.WriteShort((int)style);
			// Only the interior (0x10) and border (0x20) bits are set here.
			ushort flags = 0;
			if (interiorHidden)
			{
				flags |= 0x10;
			}
			if (borderHidden)
			{
				flags |= 0x20;
			}
			writer.WriteShort(flags);
			writer.WriteShort(foreIndex);
			writer.WriteShort(backIndex);
			writer.WriteInt32(size);
			writer.FinishRecord();
		}

		[SpecialName]
		private Month2 GetSeriesMode()
		{
			return owner.GetSeriesMode();
		}

		[SpecialName]
		private ushort GetColorIndex()
		{
			return owner.GetColorIndex();
		}

		[SpecialName]
		private short GetDefaultSize()
		{
			ChartFormat seriesFormat = GetSeriesFormat();
			if (seriesFormat.get_LineNone())
			{
				return 140;
			}
			// The default size grows with the series line. Example: thickness 0.75 gives (int)1.5
			// = 1, (1 + 3) * 20 = 80 (4 points); thickness 2.25 gives (4 + 3) * 20 = 140. With no
			// line it is 140.
			return (short)(((int)(seriesFormat.GetLineThickness() * 2.0) + 3) * 20);
		}

		[SpecialName]
		private MarkerStyle GetDefaultStyle()
		{
			if (GetSeriesMode() == Month2.April)
			{
				int count = ChartPositionHelper.MarkerStyleCycle.Length;
				// In Month2.April the style cycles through MarkerStyleCycle by color index, so a
				// series or point index wraps at the table's length; other modes use Diamond.
				return ChartPositionHelper.MarkerStyleCycle[GetColorIndex() % count];
			}
			return MarkerStyle.Diamond;
		}

		[SpecialName]
		private ChartAdapter GetChart()
		{
			return owner.GetChart();
		}

		[SpecialName]
		private ChartFormat GetSeriesFormat()
		{
			return owner.GetShapeFormat();
		}

		[SpecialName]
		private int GetSizeInPoints()
		{
			return size / 20;
		}

		[SpecialName]
		private Workbook2 GetWorkbook()
		{
			return owner.GetWorkbook();
		}

		private void SetLinkedAutomatic()
		{
			automatic = true;
			pending = Kind.Link;
		}

		[SpecialName]
		internal bool IsVisible()
		{
			// Automatic markers always count as visible; fixed ones are visible unless their style
			// is None.
			if (!automatic)
			{
				return style != MarkerStyle.None;
			}
			return true;
		}

		[SpecialName]
		internal bool IsAutomatic()
		{
			Resolve();
			return automatic;
		}

		[SpecialName]
		internal int GetSize()
		{
			Resolve();
			return GetSizeInPoints();
		}

		[SpecialName]
		internal void SetSize(int value)
		{
			SetSizeCore(value, fromUser: true);
		}

		private void SetSizeCore(int points, bool fromUser)
		{
			// Leaving automatic mode keeps the automatic look by taking the default style before
			// the size is fixed.
			if (automatic)
			{
				style = GetDefaultStyle();
			}
			SetAutomatic(false);
			// Points are stored as twentieths, so 5 becomes 100.
			size = (short)(points * 20);
		}

		[SpecialName]
		internal int GetRawSize()
		{
			Resolve();
			return size;
		}

		[SpecialName]
		internal MarkerStyle GetStyle()
		{
			Resolve();
			if (!automatic)
			{
				return style;
			}
			// Callers see MarkerStyle.Automatic for an automatic marker, while GetRawStyle returns
			// the derived style.
			return MarkerStyle.Automatic;
		}

		[SpecialName]
		internal void SetStyle(MarkerStyle value)
		{
			SetStyleCore(value, applyDefaultSize: true);
		}

		private void SetStyleCore(MarkerStyle value, bool applyDefaultSize)
		{
			if (value == MarkerStyle.Automatic)
			{
				SetAutomatic(true);
				return;
			}
			// Only a marker leaving automatic mode through SetStyle gets its size reset to the
			// line-based default; a fixed marker keeps its size.
			if (automatic & applyDefaultSize)
			{
				size = GetDefaultSize();
			}
			SetAutomatic(false);
			style = value;
		}

		[SpecialName]
		internal MarkerStyle GetRawStyle()
		{
			Resolve();
			return style;
		}

		internal void RefreshFormatting()
		{
			format.ApplyPendingFlags(RenderFlags.Shadow | RenderFlags.Glow);
			EnsureChangeState();
		}

		internal void EnsureChangeState()
		{
			// An automatic marker already resolved is re-queued so its derived style and size
			// follow later changes to the series line.
			if (automatic && pending == Kind.Plain)
			{
				pending = Kind.Formula;
			}
		}

		private void Resolve()
		{
			// The chart layout is resolved first because the defaults read the mode, color index
			// and series line.
			owner.EnsureResolved();
			if (pending != Kind.Plain)
			{
				switch (pending)
				{
				case Kind.Formula:
					style = GetDefaultStyle();
					size = GetDefaultSize();
					break;
				case Kind.Link:
					style = GetDefaultStyle();
					// A linked marker gets size 100 (5 points) when the series line is default,
					// else the line-based size, and then stops being automatic.
					if (GetSeriesFormat().get_LineIsDefault())
					{
						size = 100;
					}
					else
					{
						size = GetDefaultSize();
					}
					automatic = false;
					break;
				}
				// Either branch leaves the marker Plain, so later calls reuse the computed style
				// and size until EnsureChangeState or SetAutomatic queues work again.
				pending = Kind.Plain;
			}
		}

		private void PrepareForWrite()
		{
			Resolve();
			// The marker's style and size are settled before the format's values, and both before
			// any output is built.
			format.ResolveAll();
		}

		internal MarkerSettings(SeriesStyle owner)
		{
			this.owner = owner;
			format = new ChartFormat(this);
		}
	}

	internal class ExplosionSettings
	{
		/// <summary>
		/// Stored as ushort, so SetAmount truncates larger or negative ints to 16 bits.
		/// </summary>
		private ushort amount;

		[SpecialName]
		internal int GetAmount()
		{
			return amount;
		}

		[SpecialName]
		internal void SetAmount(int value)
		{
			amount = (ushort)value;
		}

		[SpecialName]
		internal bool HasExplosion()
		{
			return amount > 0;
		}

		internal void CopyFrom(ExplosionSettings other)
		{
			amount = other.amount;
		}

		internal bool IsEqualTo(ExplosionSettings other)
		{
			return amount == other.amount;
		}

		internal void Reset()
		{
			amount = 0;
		}

		internal void ReadXml(ElementReader reader)
		{
			SetAmount(reader.ReadIntVal());
		}

		internal void WriteXml(ElementWriter2 writer, bool force)
		{
			// A zero explosion is omitted unless forced, while WriteRecord always writes its
			// PieFormat record.
			if (force || GetAmount() != 0)
			{
				writer.WriteNsIntValue3("c", "explosion", GetAmount());
			}
		}

		internal void ReadRecord(BiffRecordWriter record)
		{
			amount = record.ReadUInt16();
		}

		internal void WriteRecord(BiffRecordWriter writer)
		{
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.PieFormat);
			writer.WriteShort(amount);
			writer.FinishRecord();
		}
	}

	internal class SeriesOptionSettings
	{
		/// <summary>
		/// The Fill bit holds the bubble-3D option and the Outline bit holds the smooth option; any
		/// other bits read from a record are kept and compared as-is.
		/// </summary>
		private DrawFlags2 flags;

		[SpecialName]
		internal bool GetBubble3D()
		{
			return (flags & DrawFlags2.Fill) != 0;
		}

		[SpecialName]
		internal void SetBubble3D(bool value)
		{
			if (value)
			{
				flags |= DrawFlags2.Fill;
			}
			else
			{
				flags &= ~DrawFlags2.Fill;
			}
		}

		[SpecialName]
		internal bool GetSmooth()
		{
			return (flags & DrawFlags2.Outline) != 0;
		}

		[SpecialName]
		internal void SetSmooth(bool value)
		{
			if (value)
			{
				flags |= DrawFlags2.Outline;
			}
			else
			{
				flags &= ~DrawFlags2.Outline;
			}
		}

		internal void CopyFrom(SeriesOptionSettings other)
		{
			flags = other.flags;
		}

		internal bool IsEqualTo(SeriesOptionSettings other)
		{
			return flags == other.flags;
		}

		internal void Reset()
		{
			flags = DrawFlags2.NoneDraw;
		}

		internal void ReadBubble3D(ElementReader reader)
		{
			SetBubble3D(reader.ReadToggleElement());
		}

		internal void WriteBubble3D(ElementWriter2 writer)
		{
			// bubble3D is written only when true, while smooth is always written with its current
			// value.
			if (GetBubble3D())
			{
				writer.WriteBoolValueElementNs("c", "bubble3D", true);
			}
		}

		internal void ReadSmooth(ElementReader reader)
		{
			SetSmooth(reader.ReadToggleElement());
		}

		internal void WriteSmooth(ElementWriter2 writer)
		{
			writer.WriteBoolValueElementNs("c", "smooth", GetSmooth());
		}

		internal void ReadRecord(BiffRecordWriter record)
		{
			flags = (DrawFlags2)record.ReadUInt16();
		}

		internal void WriteRecord(BiffRecordWriter writer)
		{
			// The SerFmt record is omitted when no bits are set.
			if (flags != DrawFlags2.NoneDraw)
			{
				writer.WriteRecordHeader(BiffRecordWriter.RecordType2.SerFmt);
				writer.WriteShort((int)flags);
				writer.FinishRecord();
			}
		}
	}

	/// <summary>
	/// TryGetIndex returns true with a point count when the style belongs to a single point, which
	/// switches color and tint indexing from the series index to the point index.
	/// </summary>
	internal interface ISeriesHost
	{
		[SpecialName]
		Month2 UseLegacyLayout();

		[SpecialName]
		ChartAdapter IsLayoutLoaded();

		void ForwardChange(MarkerStyle2 change);

		bool TryGetIndex(out int count);
	}
}
