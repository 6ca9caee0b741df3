/*
 * Gathers shared chart rules: named constants and messages, validators that throw when an enum or
 * number falls outside its accepted range, and lookups that map a ChartType, chart group or series
 * to a ChartFamily or ChartKind. Every member is static, and no state is kept beyond the constants
 * and one static array. Validators return nothing; they either pass silently or throw through the
 * Throw helpers at the end of the class, so a caller can run them before changing anything. The
 * kind and family lookups try the richer ChartContext or ChartRecords object first, then the first
 * series, then the plain ChartType switch. GetKindFlags and the Is...Kind predicates then compare
 * or sort the resulting kinds.
 */
using SpreadsheetGear.Charts;
using System;

/// <summary>
/// Holds only constants, one static array and static methods, so nothing here needs an instance,
/// and its own methods reach members through the class name.
/// </summary>
internal class ChartPositionHelper
{
	/// <summary>
	/// Several constants share a value under different names. For example, MaxRowIndex and
	/// MaxRowLimit are both 32000, and TwoCount, TwoMinimum and TwoLevel are all 2. Changing one
	/// name does not change its twins.
	/// </summary>
	internal const int MinimumSeriesCount = 2;

	internal const int MaxIntegerLimit = 2147483647;

	internal const int MaxRowIndex = 32000;

	/// <summary>
	/// ValidateSeriesCount and ValidateTrendlineCount compare against the literal 255 rather than
	/// this constant or MaxTrendlineCount, so changing either constant alone leaves those checks
	/// unchanged.
	/// </summary>
	internal const int MaxSeriesCount = 255;

	internal const int MaxTrendlineCount = 255;

	internal const AxisCrosses AutomaticAxisCrosses = AxisCrosses.Automatic;

	internal const AxisCrosses MinimumAxisCrosses = AxisCrosses.Minimum;

	internal const AxisGroup PrimaryAxisGroup = AxisGroup.Primary;

	internal const AxisGroup SecondaryAxisGroup = AxisGroup.Secondary;

	internal const AxisType CategoryAxisType = AxisType.Category;

	internal const AxisType SeriesAxisType = AxisType.Series;

	internal const BarShape BoxBarShape = BarShape.Box;

	internal const BarShape PyramidToPointBarShape = BarShape.PyramidToPoint;

	internal const CategoryType AutomaticScaleCategoryType = CategoryType.AutomaticScale;

	internal const CategoryType TimeScaleCategoryType = CategoryType.TimeScale;

	internal const ChartType ClusteredColumnChartType = ChartType.ColumnClustered;

	internal const ChartType AreaChartType = ChartType.Area;

	internal const ChartType SmoothScatterNoMarkersChartType = ChartType.XYScatterSmoothNoMarkers;

	internal const ChartSplitType PositionSplitType = ChartSplitType.Position;

	/// <summary>
	/// Same value as PositionSplitType, so the two names can be swapped freely.
	/// </summary>
	internal const ChartSplitType DefaultPositionSplitType = ChartSplitType.Position;

	internal const ChartSplitType CustomSplitType = ChartSplitType.Custom;

	internal const DataLabelPosition MixedLabelPosition = DataLabelPosition.Mixed;

	internal const DataLabelPosition CustomLabelPosition = DataLabelPosition.Custom;

	internal const DisplayBlanksAs NotPlottedBlanks = DisplayBlanksAs.NotPlotted;

	internal const DisplayBlanksAs InterpolatedBlanks = DisplayBlanksAs.Interpolated;

	internal const EndStyleCap NoEndCap = EndStyleCap.NoCap;

	internal const EndStyleCap EndCap = EndStyleCap.Cap;

	internal const ErrorBarDirection XErrorBarDirection = ErrorBarDirection.X;

	internal const ErrorBarDirection YErrorBarDirection = ErrorBarDirection.Y;

	internal const ErrorBarInclude NoneErrorBarInclude = ErrorBarInclude.None;

	internal const ErrorBarInclude BothErrorBarInclude = ErrorBarInclude.Both;

	internal const ErrorBarType PercentErrorBarType = ErrorBarType.Percent;

	internal const ErrorBarType StandardErrorBarType = ErrorBarType.StError;

	internal const MarkerStyle AutomaticMarkerStyle = MarkerStyle.Automatic;

	internal const MarkerStyle PlusMarkerStyle = MarkerStyle.Plus;

	internal const LegendPosition BottomLegendPosition = LegendPosition.Bottom;

	internal const LegendPosition CustomLegendPosition = LegendPosition.Custom;

	internal const RowCol ColumnsRowCol = RowCol.Columns;

	internal const RowCol RowsRowCol = RowCol.Rows;

	internal const ScaleType LinearScaleType = ScaleType.Linear;

	internal const ScaleType LogarithmicScaleType = ScaleType.Logarithmic;

	internal const SizeRepresents AreaSizeRepresents = SizeRepresents.Area;

	/// <summary>
	/// Same value as AreaSizeRepresents, so the two names can be swapped freely.
	/// </summary>
	internal const SizeRepresents DefaultAreaSizeRepresents = SizeRepresents.Area;

	internal const SizeRepresents WidthSizeRepresents = SizeRepresents.Width;

	internal const TickLabelPosition NoneTickLabelPosition = TickLabelPosition.None;

	internal const TickLabelPosition NextToAxisTickLabelPosition = TickLabelPosition.NextToAxis;

	internal const TickMark NoneTickMark = TickMark.None;

	internal const TickMark CrossTickMark = TickMark.Cross;

	internal const TimeUnit DaysTimeUnit = TimeUnit.Days;

	internal const TimeUnit YearsTimeUnit = TimeUnit.Years;

	internal const TrendlineType LinearTrendlineType = TrendlineType.Linear;

	internal const TrendlineType MovingAverageTrendlineType = TrendlineType.MovingAvg;

	internal const int MinimumAxisCount = 1;

	internal const int MinimumGroupCount = 1;

	internal const int MaxIntegerMinusOne = 2147483646;

	/// <summary>
	/// One below MaxRowLimit. ClampDoubleToRowLimit caps at 31999 and ClampIntToRowLimit at 32000,
	/// both written there as literals rather than read from these constants.
	/// </summary>
	internal const int MaxCellLimit = 31999;

	internal const int ZeroIndex = 0;

	internal const int DefaultTenCount = 10;

	internal const int TwoCount = 2;

	internal const int ThousandLimit = 1000;

	internal const int OneMinimum = 1;

	internal const int MaxNineDigitValue = 999999999;

	internal const int OneMinimumAlt = 1;

	internal const int HundredValue = 100;

	internal const int ZeroOffset = 0;

	internal const int ThreeHundredValue = 300;

	internal const int HundredMinimum = 100;

	internal const int OneDefault = 1;

	internal const int TwoThousandValue = 2000;

	internal const int FiftyValue = 50;

	internal const int ZeroStart = 0;

	internal const int TenValue = 10;

	internal const int NinetyValue = 90;

	internal const int FifteenValue = 15;

	/// <summary>
	/// NegativeNinetyValue and NinetyValue are the bounds that ValidateOrientation reads.
	/// </summary>
	internal const int NegativeNinetyValue = -90;

	internal const int ZeroRotation = 0;

	internal const int NinetyRotation = 90;

	internal const int ZeroAngle = 0;

	internal const int TwentyFiveValue = 25;

	internal const int ZeroPercent = 0;

	internal const int ZeroOrigin = 0;

	internal const int ZeroExtra = 0;

	internal const int FullCircleDegrees = 360;

	internal const int OneFiftyValue = 150;

	internal const int ZeroBase = 0;

	internal const int FiveHundredValue = 500;

	internal const int OneFiftyMinimum = 150;

	internal const int ZeroLimit = 0;

	internal const int FiveHundredLimit = 500;

	internal const int HundredCount = 100;

	internal const int FiveValue = 5;

	internal const int FiveHundredMaximum = 500;

	internal const int FiveMinimum = 5;

	internal const int TwoMinimum = 2;

	internal const int SeventyTwoPoints = 72;

	internal const int ZeroPadding = 0;

	internal const int NegativeHundredValue = -100;

	internal const int HundredMaximum = 100;

	internal const int ThirtyValue = 30;

	internal const int ZeroShift = 0;

	internal const int TwoHundredValue = 200;

	internal const int TwentyValue = 20;

	internal const int ZeroStep = 0;

	internal const int FullCircleAlt = 360;

	internal const int SeventyFiveValue = 75;

	internal const int FiveOffset = 5;

	internal const int TwoHundredMaximum = 200;

	internal const int TenMaximum = 10;

	internal const int ZeroGap = 0;

	internal const int HundredGap = 100;

	internal const int TwoGap = 2;

	internal const int ZeroSpacing = 0;

	internal const int MaxRowLimit = 32000;

	internal const int TwoLevel = 2;

	internal const int ZeroLevel = 0;

	internal const int ZeroDepth = 0;

	internal const int HundredDepth = 100;

	internal const double ZeroDoubleValue = 0.0;

	internal const double ZeroDoubleMinimum = 0.0;

	internal const double HalfValue = 0.5;

	internal const double MaxDoubleValue = double.MaxValue;

	internal const double ZeroDoubleOffset = 0.0;

	internal const double ZeroDoubleBase = 0.0;

	internal const double MaxDoubleLimit = double.MaxValue;

	internal const double ZeroDoubleStep = 0.0;

	internal const int TwoLevelAlt = 2;

	internal const int OneLevel = 1;

	internal const int TwoLevelCount = 2;

	internal const int SixValue = 6;

	internal const int TwoStep = 2;

	internal const int TwoSteps = 2;

	internal const int MaxByteValue = 255;

	internal const string AxisTitleText = "Axis Title";

	internal const string ChartTitleText = "Chart Title";

	internal const string ChartAreaText = "Chart Area";

	/// <summary>
	/// Same text as ChartTitleText; GetElementName returns this text as a literal rather than
	/// reading either constant.
	/// </summary>
	internal const string ChartTitleLabelText = "Chart Title";

	internal const string LegendText = "Legend";

	internal const string PlotAreaText = "Plot Area";

	/// <summary>
	/// The Throw helpers near the end of the class pass these texts as the Message of an
	/// InvalidOperationException; for example, Throw3DNotValid uses Invalid3DChartMessage.
	/// </summary>
	internal const string Invalid3DChartMessage = "This operation is not valid on 3-Dimensional charts.";

	internal const string Invalid2DChartMessage = "This operation is not valid on 2-Dimensional charts.";

	internal const string BubbleOnlyMessage = "This operation is only valid on Bubble charts.";

	internal const string InvalidAxisTypeMessage = "This operation is not valid on the current axis type.";

	internal const string ShareAxisTypeMessage = "Unable to share axis with this series type.";

	internal const string PrimaryAxisRequiredMessage = "At least one series must remain on primary axis.";

	internal const string InvalidChartObjectMessage = "This operation is not valid on the current chart object.";

	internal const string InvalidChartTypeMessage = "This operation is not valid on the current chart type.";

	internal const string LogarithmicOnlyMessage = "This operation is only valid on logarithmic scales.";

	internal const string InvalidTrendlineLabelMessage = "This operation is not valid on a trendline label.";

	internal const string InvalidTrendlineTypeMessage = "This operation is not valid on the current trendline type.";

	internal const string MainSeriesOnlyMessage = "This operation is only valid on the main chart series collection.";

	internal const string InvalidDataValueTypeMessage = "Invalid data value type.";

	internal const string InvalidFormulaMessage = "Invalid formula.";

	internal const string InvalidNumberFormatMessage = "Invalid number format.";

	internal const float ThinLineWeight = 0.75f;

	internal const float ThickLineWeight = 2.25f;

	internal const float UnitLineWeight = 1f;

	internal const short LargeShortSize = 140;

	internal const short MediumShortSize = 100;

	internal const short SmallShortSize = 60;

	/// <summary>
	/// Nine marker styles in a fixed order. The array is static and its elements can be written, so
	/// a change to one element is seen by every reader.
	/// </summary>
	internal static MarkerStyle[] MarkerStyleCycle = new MarkerStyle[]
	{
		MarkerStyle.Diamond,
		MarkerStyle.Square,
		MarkerStyle.Triangle,
		MarkerStyle.X,
		MarkerStyle.Star,
		MarkerStyle.Circle,
		MarkerStyle.Plus,
		MarkerStyle.Dot,
		MarkerStyle.Dash
	};

	/// <summary>
	/// Throws only when count equals 255; any other value passes, including negative values and
	/// values above 255. When checked against the count before an addition, this lets 254 grow to
	/// 255 and refuses the next addition.
	/// </summary>
	internal static void ValidateSeriesCount(int count)
	{
		if (count == 255)
		{
			ChartPositionHelper.ThrowInvalidOperation("Number of series cannot exceed " + 255 + ".");
		}
	}

	/// <summary>
	/// Same rule as ValidateSeriesCount, applied to trendlines with its own message.
	/// </summary>
	internal static void ValidateTrendlineCount(int count)
	{
		if (count == 255)
		{
			ChartPositionHelper.ThrowInvalidOperation("Number of trendlines cannot exceed " + 255 + ".");
		}
	}

	/// <summary>
	/// Accepts -90 through 90 inclusive, plus the single extra value 255. For example, -90 and 255
	/// pass, while 91 and -91 throw with the text Orientation.
	/// </summary>
	internal static void ValidateOrientation(int orientation)
	{
		if ((orientation < ChartPositionHelper.NegativeNinetyValue || orientation > ChartPositionHelper.NinetyValue) && orientation != 255)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("Orientation");
		}
	}

	/// <summary>
	/// Only zero is refused; negative counts pass this check.
	/// </summary>
	internal static void ValidateDataPointCount(int count)
	{
		if (count == 0)
		{
			ChartPositionHelper.ThrowInvalidOperation("At least one data point is required.");
		}
	}

	/// <summary>
	/// Compares underlying enum values and accepts 0 through 3. A value cast from an out-of-range
	/// integer, such as (AxisCrosses)4, can be held by the enum type but still throws here.
	/// </summary>
	internal static void ValidateAxisCrosses(AxisCrosses value)
	{
		if (value < 0 || value > (AxisCrosses)3)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("AxisCrosses");
		}
	}

	/// <summary>
	/// Accepts underlying values 0 and 1 only.
	/// </summary>
	internal static void ValidateAxisGroup(AxisGroup value)
	{
		if (value < 0 || value > (AxisGroup)1)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("AxisGroup");
		}
	}

	/// <summary>
	/// Accepts underlying values 0 through 2.
	/// </summary>
	internal static void ValidateAxisType(AxisType value)
	{
		if (value < 0 || value > (AxisType)2)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("AxisType");
		}
	}

	/// <summary>
	/// Accepts underlying values 0 through 5.
	/// </summary>
	internal static void ValidateBarShape(BarShape value)
	{
		if (value < 0 || value > (BarShape)5)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("BarShape");
		}
	}

	/// <summary>
	/// Accepts underlying values 0 through 2.
	/// </summary>
	internal static void ValidateCategoryType(CategoryType value)
	{
		if (value < 0 || value > (CategoryType)2)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("CategoryType");
		}
	}

	/// <summary>
	/// Custom is refused first with an ArgumentException and its own message. Every other value
	/// except underlying zero then fails the range check, so zero is the only value that can get
	/// through.
	/// </summary>
	internal static void ValidateChartElementPosition(ChartElementPosition value)
	{
		if (value == ChartElementPosition.Custom)
		{
			ChartPositionHelper.ThrowArgument("Custom chart element position is read only for manual positioned objects.");
		}
		if (value != 0)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("ChartElementPosition");
		}
	}

	/// <summary>
	/// Stock types throw only when rejectStock is true. Combination always throws an
	/// ArgumentException, whatever rejectStock is. Any type that survives the switch must still lie
	/// between underlying values 0 and 73.
	/// </summary>
	internal static void ValidateChartType(ChartType chartType, bool rejectStock)
	{
		switch (chartType)
		{
		case ChartType.StockHLC:
		case ChartType.StockOHLC:
		case ChartType.StockVHLC:
		case ChartType.StockVOHLC:
			if (rejectStock)
			{
				ChartPositionHelper.ThrowInvalidChartType();
			}
			break;
		case ChartType.Combination:
			ChartPositionHelper.ThrowArgument("Combination charts are created by applying various chart types to individual series.");
			break;
		}
		// Runs after the switch, so a stock type that was allowed is still range-checked.
		if (chartType < 0 || chartType > (ChartType)73)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("ChartType");
		}
	}

	/// <summary>
	/// requiredCount stays -1 for every type not named in the switch, and those types pass with any
	/// seriesCount.
	/// </summary>
	internal static void ValidateSeriesCountForChartType(ChartType chartType, int seriesCount)
	{
		int requiredCount = -1;
		// exact starts true; only the surface types turn it off, which asks for a minimum instead
		// of an exact count.
		bool exact = true;
		switch (chartType)
		{
		case ChartType.Surface:
		case ChartType.SurfaceWireframe:
		case ChartType.SurfaceTopView:
		case ChartType.SurfaceTopViewWireframe:
			requiredCount = 2;
			exact = false;
			break;
		case ChartType.StockHLC:
			requiredCount = 3;
			break;
		case ChartType.StockOHLC:
		case ChartType.StockVHLC:
			requiredCount = 4;
			break;
		case ChartType.StockVOHLC:
			requiredCount = 5;
			break;
		}
		// Worked cases: StockOHLC with 3 series throws "Chart type requires exactly 4 series.",
		// while StockVOHLC with 5 series passes. Surface passes with 2 or more series and throws
		// "at least 2" with 1.
		if (requiredCount != -1)
		{
			if (exact)
			{
				if (seriesCount != requiredCount)
				{
					ChartPositionHelper.ThrowInvalidOperation("Chart type requires exactly " + requiredCount + " series.");
				}
			}
			else if (seriesCount < requiredCount)
			{
				ChartPositionHelper.ThrowInvalidOperation("Chart type requires at least " + requiredCount + " series.");
			}
		}
	}

	/// <summary>
	/// Accepts underlying values 0 through 3.
	/// </summary>
	internal static void ValidateChartSplitType(ChartSplitType value)
	{
		if (value < 0 || value > (ChartSplitType)3)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("ChartSplitType");
		}
	}

	/// <summary>
	/// Mixed and Custom each get an ArgumentException before the range check. Other values must lie
	/// between underlying -1 and 10 inclusive.
	/// </summary>
	internal static void ValidateDataLabelPosition(DataLabelPosition value)
	{
		switch (value)
		{
		case DataLabelPosition.Mixed:
			ChartPositionHelper.ThrowArgument("Mixed data label position is read only.");
			break;
		case DataLabelPosition.Custom:
			ChartPositionHelper.ThrowArgument("Custom data label position is read only for manual positioned data labels.");
			break;
		}
		if (value < (DataLabelPosition)(-1) || value > (DataLabelPosition)10)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("DataLabelPosition");
		}
	}

	/// <summary>
	/// Accepts underlying values 0 through 2.
	/// </summary>
	internal static void ValidateDisplayBlanksAs(DisplayBlanksAs value)
	{
		if (value < 0 || value > (DisplayBlanksAs)2)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("DisplayBlanksAs");
		}
	}

	/// <summary>
	/// Accepts underlying values 0 and 1 only.
	/// </summary>
	internal static void ValidateEndStyleCap(EndStyleCap value)
	{
		if (value < 0 || value > (EndStyleCap)1)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("EndStyleCap");
		}
	}

	/// <summary>
	/// The custom check runs first. A Custom type with requireCustom false, or a non-Custom type
	/// with requireCustom true, throws an ArgumentException before the direction, include and type
	/// ranges are examined.
	/// </summary>
	internal static void ValidateErrorBar(ErrorBarDirection direction, ErrorBarInclude include, ErrorBarType type, bool requireCustom)
	{
		if ((type == ErrorBarType.Custom) != requireCustom)
		{
			if (requireCustom)
			{
				ChartPositionHelper.ThrowArgument("This operation is only valid with custom error bar type.");
			}
			else
			{
				ChartPositionHelper.ThrowArgument("This operation is not valid with custom error bar type.");
			}
		}
		if (direction < 0 || direction > (ErrorBarDirection)1)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("ErrorBarDirection");
		}
		if (include < 0 || include > (ErrorBarInclude)3)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("ErrorBarInclude");
		}
		// The type range starts at 1, not 0, so underlying 0 is refused here.
		if (type < (ErrorBarType)1 || type > (ErrorBarType)5)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("ErrorBarType");
		}
	}

	/// <summary>
	/// Custom is refused with its own message first; after that, only underlying values 0 through 7
	/// pass.
	/// </summary>
	internal static void ValidateLegendPosition(LegendPosition value)
	{
		if (value == LegendPosition.Custom)
		{
			ChartPositionHelper.ThrowArgument("Custom legend position is read only for manual positioned legends.");
		}
		if (value < 0 || value > (LegendPosition)7)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("LegendPosition");
		}
	}

	/// <summary>
	/// Underlying -1 counts as valid here, up to 9 inclusive.
	/// </summary>
	internal static void ValidateMarkerStyle(MarkerStyle value)
	{
		if (value < (MarkerStyle)(-1) || value > (MarkerStyle)9)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("MarkerStyle");
		}
	}

	internal static void ValidateRowCol(RowCol value)
	{
		if (value < 0 || value > (RowCol)1)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("RowCol");
		}
	}

	internal static void ValidateScaleType(ScaleType value)
	{
		if (value < 0 || value > (ScaleType)1)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("ScaleType");
		}
	}

	/// <summary>
	/// The range starts at 1, so underlying 0 is refused and only 1 and 2 remain.
	/// </summary>
	internal static void ValidateSizeRepresents(SizeRepresents value)
	{
		if (value < (SizeRepresents)1 || value > (SizeRepresents)2)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("SizeRepresents");
		}
	}

	/// <summary>
	/// Accepts underlying values 0 through 3.
	/// </summary>
	internal static void ValidateTickLabelPosition(TickLabelPosition value)
	{
		if (value < 0 || value > (TickLabelPosition)3)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("TickLabelPosition");
		}
	}

	/// <summary>
	/// Accepts underlying values 0 through 3.
	/// </summary>
	internal static void ValidateTickMark(TickMark value)
	{
		if (value < 0 || value > (TickMark)3)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("TickMark");
		}
	}

	/// <summary>
	/// Accepts underlying values 0 through 2.
	/// </summary>
	internal static void ValidateTimeUnit(TimeUnit value)
	{
		if (value < 0 || value > (TimeUnit)2)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("TimeUnit");
		}
	}

	/// <summary>
	/// Accepts underlying values -1 through 4.
	/// </summary>
	internal static void ValidateTrendlineType(TrendlineType value)
	{
		if (value < (TrendlineType)(-1) || value > (TrendlineType)4)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange("TrendlineType");
		}
	}

	/// <summary>
	/// Zero and negative values throw. The name comes first in the text: for the name Size it reads
	/// "Size - Value must be greater than zero".
	/// </summary>
	internal static void ValidatePositiveValue(double value, string name)
	{
		if (value <= 0.0)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange(name + " - Value must be greater than zero");
		}
	}

	/// <summary>
	/// A value equal to minimum passes. For value 4, minimum 5 and the name Size, the text is "Size
	/// - Value must be greater than or equal to 5".
	/// </summary>
	internal static void ValidateMinimumIntValue(int value, int minimum, string name)
	{
		if (value < minimum)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange(name + " - Value must be greater than or equal to " + minimum);
		}
	}

	/// <summary>
	/// Same rule as ValidateMinimumIntValue, applied to doubles.
	/// </summary>
	internal static void ValidateMinimumDoubleValue(double value, double minimum, string name)
	{
		if (value < minimum)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange(name + " - Value must be greater than or equal to " + minimum);
		}
	}

	/// <summary>
	/// Both ends are inclusive. With minimum 0 and maximum 100, both 0 and 100 pass, and 101 throws
	/// "Gap - Value must be between 0 and 100" for the name Gap.
	/// </summary>
	internal static void ValidateIntRange(int value, int minimum, int maximum, string name)
	{
		if (value < minimum || value > maximum)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange(string.Concat(new object[]
			{
				name,
				" - Value must be between ",
				minimum,
				" and ",
				maximum
			}));
		}
	}

	/// <summary>
	/// Same inclusive bounds as ValidateIntRange, applied to doubles.
	/// </summary>
	internal static void ValidateDoubleRange(double value, double minimum, double maximum, string name)
	{
		if (value < minimum || value > maximum)
		{
			ChartPositionHelper.ThrowArgumentOutOfRange(string.Concat(new object[]
			{
				name,
				" - Value must be between ",
				minimum,
				" and ",
				maximum
			}));
		}
	}

	internal static bool AreEquivalentAxes(CellFormat first, CellFormat second)
	{
		// Two references to the same object, including two nulls, count as equal. If exactly one
		// of them is null, the result is false. Otherwise the comparison is passed to EqualsFont.
		return first == second || (first != null && second != null && first.EqualsFont(second));
	}

	/// <summary>
	/// Same null handling as AreEquivalentAxes, with RunsEqual deciding for two distinct non-null
	/// bodies.
	/// </summary>
	internal static bool AreEquivalentLayouts(TextBody first, TextBody second)
	{
		return first == second || (first != null && second != null && first.RunsEqual(second));
	}

	/// <summary>
	/// Same null handling as AreEquivalentAxes, with IsSameFormat deciding for two distinct
	/// non-null formats.
	/// </summary>
	internal static bool AreEquivalentSeriesFormats(NumberFormat2 first, NumberFormat2 second)
	{
		return first == second || (first != null && second != null && first.IsSameFormat(second));
	}

	/// <summary>
	/// Math.Min caps the value at 31999, and the cast to int drops the fraction toward zero. For
	/// example, 40000.0 gives 31999 and 12.9 gives 12. Small or negative values are not raised.
	/// </summary>
	internal static int ClampDoubleToRowLimit(double value)
	{
		return (int)Math.Min(value, 31999.0);
	}

	/// <summary>
	/// Caps at 32000, one above the cap of the double version; lower values are returned unchanged.
	/// </summary>
	internal static int ClampIntToRowLimit(int value)
	{
		return Math.Min(value, 32000);
	}

	/// <summary>
	/// Needs at least two characters with '=' first, so a lone "=" gives false and "=A1" gives
	/// true; null gives false.
	/// </summary>
	internal static bool IsFormulaText(string text)
	{
		return text != null && text.Length > 1 && text.StartsWith("=");
	}

	/// <summary>
	/// The mask keeps only those two flags, so any other bits returned by GetVersionFlags do not
	/// affect the result.
	/// </summary>
	internal static bool HasLabelFlags(Workbook2 workbook)
	{
		// Returns true when either Version4 or Version5 is set.
		return (workbook.GetVersionFlags() & (Workbook2.FormatFlags2.Version4 | Workbook2.FormatFlags2.Version5)) != 0;
	}

	/// <summary>
	/// Here num holds MathHelper.Log(value, step), and num3 holds MathHelper.Power(step, num2) for
	/// the nearest whole number num2. num2 replaces num only when num3 equals
	/// MathHelper.RoundSignificant(value).
	/// </summary>
	internal static double RoundToStep(double value, double step)
	{
		// Gets the quotient, then rounds it to the nearest integer. If the product of step and
		// that integer equals the value as processed by RoundSignificant, the whole number is returned.
		// Otherwise the unrounded quotient is returned. This removes small floating-point noise
		// only when the rounded result checks back exactly.
		double num = MathHelper.Log(value, step);
		// Math.Round without a mode rounds midpoints to the even neighbour, so 2.5 becomes 2 and
		// 3.5 becomes 4.
		int num2 = (int)Math.Round(num);
		double num3 = MathHelper.Power(step, num2);
		// An exact == on doubles, so the whole number is kept only when both sides match exactly.
		if (MathHelper.RoundSignificant(value) == num3)
		{
			num = num2;
		}
		return num;
	}

	/// <summary>
	/// Here num is MathHelper.Power(left, right), num2 is its nearest whole number, and num3 is
	/// MathHelper.Log(num2, left). num2 replaces num only when num3 equals
	/// MathHelper.RoundSignificant(right).
	/// </summary>
	internal static double RoundToStepReverse(double left, double right)
	{
		// This is the mirror of RoundToStep with the operand roles swapped. The whole number is
		// kept only when multiplying it back by left reproduces right as processed by RoundSignificant.
		double num = MathHelper.Power(left, right);
		int num2 = (int)Math.Round(num);
		double num3 = MathHelper.Log(num2, left);
		if (MathHelper.RoundSignificant(right) == num3)
		{
			num = num2;
		}
		return num;
	}

	/// <summary>
	/// StockHLC and StockOHLC count as Line. StockVHLC and StockVOHLC are not listed, so they take
	/// the default.
	/// </summary>
	internal static ChartFamily GetChartTypeFamily(ChartType chartType)
	{
		// Every ChartType not listed here, including the area types, falls into Area.
		switch (chartType)
		{
		case ChartType.ColumnClustered:
		case ChartType.ColumnStacked:
		case ChartType.ColumnStacked100:
		case ChartType.Column3D:
		case ChartType.ColumnClustered3D:
		case ChartType.ColumnStacked1003D:
		case ChartType.ColumnStacked3D:
		case ChartType.ConeCol:
		case ChartType.PyramidCol:
		case ChartType.CylinderCol:
		case ChartType.ConeColClustered:
		case ChartType.ConeColStacked:
		case ChartType.ConeColStacked100:
		case ChartType.PyramidColClustered:
		case ChartType.PyramidColStacked:
		case ChartType.PyramidColStacked100:
		case ChartType.CylinderColClustered:
		case ChartType.CylinderColStacked:
		case ChartType.CylinderColStacked100:
		case ChartType.BarClustered:
		case ChartType.BarStacked:
		case ChartType.BarStacked100:
		case ChartType.BarClustered3D:
		case ChartType.BarStacked3D:
		case ChartType.BarStacked1003D:
		case ChartType.ConeBarClustered:
		case ChartType.ConeBarStacked:
		case ChartType.ConeBarStacked100:
		case ChartType.PyramidBarClustered:
		case ChartType.PyramidBarStacked:
		case ChartType.PyramidBarStacked100:
		case ChartType.CylinderBarClustered:
		case ChartType.CylinderBarStacked:
		case ChartType.CylinderBarStacked100:
			return ChartFamily.Bar;
		case ChartType.PieOfPie:
		case ChartType.BarOfPie:
			return ChartFamily.OfPie;
		case ChartType.Line:
		case ChartType.LineMarkers:
		case ChartType.LineMarkersStacked:
		case ChartType.LineMarkersStacked100:
		case ChartType.LineStacked:
		case ChartType.LineStacked100:
		// Line3D stays in the Line family here, while GetChartTypeKind gives it a kind of its own.
		case ChartType.Line3D:
		case ChartType.StockHLC:
		case ChartType.StockOHLC:
			return ChartFamily.Line;
		case ChartType.Pie:
		case ChartType.PieExploded:
		case ChartType.Pie3D:
		case ChartType.PieExploded3D:
		case ChartType.Doughnut:
		case ChartType.DoughnutExploded:
			return ChartFamily.Pie;
		case ChartType.Radar:
		case ChartType.RadarMarkers:
		case ChartType.RadarFilled:
			return ChartFamily.Radar;
		case ChartType.XYScatter:
		case ChartType.XYScatterSmooth:
		case ChartType.XYScatterSmoothNoMarkers:
		case ChartType.XYScatterLines:
		case ChartType.XYScatterLinesNoMarkers:
		case ChartType.Bubble:
		case ChartType.Bubble3DEffect:
			return ChartFamily.Scatter;
		case ChartType.Surface:
		case ChartType.SurfaceWireframe:
		case ChartType.SurfaceTopView:
		case ChartType.SurfaceTopViewWireframe:
			return ChartFamily.Surface;
		default:
			return ChartFamily.Area;
		}
	}

	/// <summary>
	/// Separates 2-D from 3-D shapes. Plain column, bar, line, area and pie types map to their 2-D
	/// kind, while the 3-D, cone, pyramid and cylinder types map to Column3D, Bar3D, Line3D, Area3D
	/// or Pie3D.
	/// </summary>
	internal static ChartKind GetChartTypeKind(ChartType chartType)
	{
		switch (chartType)
		{
		case ChartType.ColumnClustered:
		case ChartType.ColumnStacked:
		case ChartType.ColumnStacked100:
			return ChartKind.Column;
		case ChartType.BarClustered:
		case ChartType.BarStacked:
		case ChartType.BarStacked100:
			return ChartKind.Bar;
		case ChartType.Line:
		case ChartType.LineMarkers:
		case ChartType.LineMarkersStacked:
		case ChartType.LineMarkersStacked100:
		case ChartType.LineStacked:
		case ChartType.LineStacked100:
		// Only the two stock types without volume are listed; StockVHLC and StockVOHLC take the
		// default.
		case ChartType.StockHLC:
		case ChartType.StockOHLC:
			return ChartKind.Line;
		case ChartType.Pie:
		case ChartType.PieExploded:
			return ChartKind.Pie;
		case ChartType.XYScatter:
		case ChartType.XYScatterSmooth:
		case ChartType.XYScatterSmoothNoMarkers:
		case ChartType.XYScatterLines:
		case ChartType.XYScatterLinesNoMarkers:
		case ChartType.Bubble:
		case ChartType.Bubble3DEffect:
			return ChartKind.Scatter;
		case ChartType.Area:
		case ChartType.AreaStacked:
		case ChartType.AreaStacked100:
			return ChartKind.Area;
		case ChartType.Doughnut:
		case ChartType.DoughnutExploded:
			return ChartKind.Doughnut;
		case ChartType.Radar:
		case ChartType.RadarMarkers:
		case ChartType.RadarFilled:
			return ChartKind.Radar;
		case ChartType.Surface:
		case ChartType.SurfaceWireframe:
		case ChartType.SurfaceTopView:
		case ChartType.SurfaceTopViewWireframe:
			return ChartKind.Surface;
		case ChartType.Column3D:
		case ChartType.ColumnClustered3D:
		case ChartType.ColumnStacked1003D:
		case ChartType.ColumnStacked3D:
		case ChartType.ConeCol:
		case ChartType.PyramidCol:
		case ChartType.CylinderCol:
		case ChartType.ConeColClustered:
		case ChartType.ConeColStacked:
		case ChartType.ConeColStacked100:
		case ChartType.PyramidColClustered:
		case ChartType.PyramidColStacked:
		case ChartType.PyramidColStacked100:
		case ChartType.CylinderColClustered:
		case ChartType.CylinderColStacked:
		case ChartType.CylinderColStacked100:
			return ChartKind.Column3D;
		case ChartType.BarClustered3D:
		case ChartType.BarStacked3D:
		case ChartType.BarStacked1003D:
		case ChartType.ConeBarClustered:
		case ChartType.ConeBarStacked:
		case ChartType.ConeBarStacked100:
		case ChartType.PyramidBarClustered:
		case ChartType.PyramidBarStacked:
		case ChartType.PyramidBarStacked100:
		case ChartType.CylinderBarClustered:
		case ChartType.CylinderBarStacked:
		case ChartType.CylinderBarStacked100:
			return ChartKind.Bar3D;
		case ChartType.Line3D:
			return ChartKind.Line3D;
		case ChartType.Area3D:
		case ChartType.AreaStacked3D:
		case ChartType.AreaStacked1003D:
			return ChartKind.Area3D;
		case ChartType.Pie3D:
		case ChartType.PieExploded3D:
			return ChartKind.Pie3D;
		// PieOfPie and BarOfPie share Pie with plain pie here, even though GetChartTypeFamily
		// gives them a family of their own.
		case ChartType.PieOfPie:
		case ChartType.BarOfPie:
			return ChartKind.Pie;
		// Unlisted types return Area, which is the same value as the 2-D area types. The
		// default cannot be told apart from Area.
		default:
			return ChartKind.Area;
		}
	}

	/// <summary>
	/// Uses the first group, in ChartGroups order, whose AxisGroup matches, and ignores later
	/// matches. With no match, for example when asking for Secondary on a chart with only primary
	/// groups, the chart's own ChartType decides.
	/// </summary>
	internal static ChartKind GetGroupKind(IChart chart, AxisGroup axisGroup)
	{
		IChartGroup chartGroup = null;
		IChartGroups chartGroups = chart.ChartGroups;
		for (int i = 0; i < chartGroups.Count; i++)
		{
			IChartGroup chartGroup2 = chartGroups[i];
			if (chartGroup2.AxisGroup == axisGroup)
			{
				chartGroup = chartGroup2;
				break;
			}
		}
		if (chartGroup != null)
		{
			return ChartPositionHelper.GetGroupKindFromGroup(chartGroup);
		}
		return ChartPositionHelper.GetChartTypeKind(chart.ChartType);
	}

	/// <summary>
	/// A ChartContext group answers directly. Otherwise the first series in the collection decides,
	/// and an empty group falls back to its chart's ChartType.
	/// </summary>
	internal static ChartKind GetGroupKindFromGroup(IChartGroup chartGroup)
	{
		ChartContext context = chartGroup as ChartContext;
		if (context != null)
		{
			return context.GetChartTypeKind();
		}
		// SeriesCollection[0] is read only after the Count > 0 check, so an empty group is never
		// indexed.
		if (chartGroup.SeriesCollection.Count > 0)
		{
			return ChartPositionHelper.GetSeriesKind(chartGroup.SeriesCollection[0]);
		}
		return ChartPositionHelper.GetChartTypeKind(chartGroup.Chart.ChartType);
	}

	/// <summary>
	/// A ChartRecords series reports its kind through GetAxisType; any other ISeries is mapped from
	/// its ChartType.
	/// </summary>
	internal static ChartKind GetSeriesKind(ISeries series)
	{
		ChartRecords records = series as ChartRecords;
		if (records != null)
		{
			return records.GetAxisType();
		}
		return ChartPositionHelper.GetChartTypeKind(series.ChartType);
	}

	/// <summary>
	/// Follows the same three steps as GetGroupKindFromGroup but yields a ChartFamily:
	/// ChartContext.GetSeriesKind first, then the first series, then the chart's ChartType.
	/// </summary>
	internal static ChartFamily GetGroupFamily(IChartGroup chartGroup)
	{
		ChartContext context = chartGroup as ChartContext;
		if (context != null)
		{
			return context.GetSeriesKind();
		}
		if (chartGroup.SeriesCollection.Count > 0)
		{
			return ChartPositionHelper.GetSeriesFamily(chartGroup.SeriesCollection[0]);
		}
		return ChartPositionHelper.GetChartTypeFamily(chartGroup.Chart.ChartType);
	}

	/// <summary>
	/// A ChartRecords series asks its group through GetSeriesGroup().GetSeriesKind(); any other
	/// series maps its ChartType through GetChartTypeFamily.
	/// </summary>
	internal static ChartFamily GetSeriesFamily(ISeries series)
	{
		ChartRecords records = series as ChartRecords;
		if (records != null)
		{
			return records.GetSeriesGroup().GetSeriesKind();
		}
		return ChartPositionHelper.GetChartTypeFamily(series.ChartType);
	}

	/// <summary>
	/// Four kinds get display text, and ChartTitle returns the literal "Chart Title", the same text
	/// as ChartTitleText. Any other kind gets an empty string.
	/// </summary>
	internal static string GetElementName(ChartElementKind elementKind)
	{
		switch (elementKind)
		{
		case ChartElementKind.ChartArea:
			return ChartPositionHelper.ChartAreaText;
		case ChartElementKind.ChartTitle:
			return "Chart Title";
		case ChartElementKind.Legend:
			return ChartPositionHelper.LegendText;
		case ChartElementKind.PlotArea:
			return ChartPositionHelper.PlotAreaText;
		default:
			return "";
		}
	}

	/// <summary>
	/// Maps Equal to 1, Greater to 2 and Above to 3, and every other Compare2 value to 0.25. These
	/// are float literals, not the ThinLineWeight, ThickLineWeight or UnitLineWeight constants.
	/// </summary>
	internal static float GetLineWeight(Compare2 weight)
	{
		switch (weight)
		{
		case Compare2.Equal:
			return 1f;
		case Compare2.Greater:
			return 2f;
		case Compare2.Above:
			return 3f;
		default:
			return 0.25f;
		}
	}

	/// <summary>
	/// Each Throw helper always throws, so a call to one ends the caller's path. The break written
	/// after such calls inside a switch is still needed, because the language cannot see that these
	/// methods never return.
	/// </summary>
	internal static void ThrowArgumentNull()
	{
		throw new System.ArgumentNullException();
	}

	internal static void ThrowArgument(string message)
	{
		throw new System.ArgumentException(message);
	}

	/// <summary>
	/// The single string goes to the ArgumentOutOfRangeException(string) constructor, which treats
	/// it as the parameter name. Texts such as Orientation or "Gap - Value must be between 0 and
	/// 100" therefore land in ParamName and are appended to the standard out-of-range message.
	/// </summary>
	internal static void ThrowArgumentOutOfRange(string message)
	{
		throw new System.ArgumentOutOfRangeException(message);
	}

	internal static void ThrowIndexOutOfRange()
	{
		throw new System.IndexOutOfRangeException();
	}

	internal static void ThrowInvalidOperation(string message)
	{
		throw new System.InvalidOperationException(message);
	}

	/// <summary>
	/// This helper and those after it wrap ThrowInvalidOperation with one of the message constants,
	/// so each raises InvalidOperationException.
	/// </summary>
	internal static void ThrowInvalidAxisType()
	{
		ChartPositionHelper.ThrowInvalidOperation(ChartPositionHelper.InvalidAxisTypeMessage);
	}

	internal static void ThrowNoChartObject()
	{
		ChartPositionHelper.ThrowInvalidOperation(ChartPositionHelper.InvalidChartObjectMessage);
	}

	internal static void ThrowInvalidChartType()
	{
		ChartPositionHelper.ThrowInvalidOperation(ChartPositionHelper.InvalidChartTypeMessage);
	}

	internal static void Throw3DNotValid()
	{
		ChartPositionHelper.ThrowInvalidOperation(ChartPositionHelper.Invalid3DChartMessage);
	}

	internal static void Throw2DNotValid()
	{
		ChartPositionHelper.ThrowInvalidOperation(ChartPositionHelper.Invalid2DChartMessage);
	}

	internal static void ThrowInvalidTrendlineLabel()
	{
		ChartPositionHelper.ThrowInvalidOperation(ChartPositionHelper.InvalidTrendlineLabelMessage);
	}

	internal static void ThrowInvalidTrendlineType()
	{
		ChartPositionHelper.ThrowInvalidOperation(ChartPositionHelper.InvalidTrendlineTypeMessage);
	}

	/// <summary>
	/// All three outputs are cleared first, so every path, including the default, leaves them set.
	/// Kinds that reach the default, such as Pie, Doughnut and Pie3D, get all three false.
	/// </summary>
	internal static void GetKindFlags(ChartKind kind, out bool first, out bool second, out bool third)
	{
		third = false;
		second = false;
		first = false;
		switch (kind)
		{
		case ChartKind.Bar:
		case ChartKind.Bar3D:
			// Bar and Bar3D are the only kinds that set all three flags.
			third = true;
			second = true;
			first = true;
			return;
		// Radar is the only kind that sets second alone, so AreKindFlagsEqual matches it with no
		// other kind.
		case ChartKind.Radar:
			second = true;
			return;
		case ChartKind.Area:
		case ChartKind.Area3D:
		case ChartKind.Column:
		case ChartKind.Column3D:
		case ChartKind.Line:
		case ChartKind.Line3D:
		case ChartKind.Scatter:
		case ChartKind.Surface:
			second = true;
			first = true;
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// Pie and Doughnut both give (false, false, false) and match, while Radar (false, true, false)
	/// and Line (true, true, false) do not. Bar and Bar3D match only each other.
	/// </summary>
	internal static bool AreKindFlagsEqual(ChartKind firstKind, ChartKind secondKind)
	{
		bool flag;
		bool flag2;
		bool flag3;
		ChartPositionHelper.GetKindFlags(firstKind, out flag, out flag2, out flag3);
		bool flag4;
		bool flag5;
		bool flag6;
		ChartPositionHelper.GetKindFlags(secondKind, out flag4, out flag5, out flag6);
		// Two kinds match when all three flags agree. For example, Area and Surface both give
		// (true, true, false), so they count as equal.
		return flag == flag4 && flag2 == flag5 && flag3 == flag6;
	}

	/// <summary>
	/// True for the eight 2-D kinds listed. Every 3-D kind, Surface and any other kind return
	/// false.
	/// </summary>
	internal static bool IsSingleAxisKind(ChartKind kind)
	{
		switch (kind)
		{
		case ChartKind.Area:
		case ChartKind.Bar:
		case ChartKind.Column:
		case ChartKind.Doughnut:
		case ChartKind.Line:
		case ChartKind.Pie:
		case ChartKind.Radar:
		case ChartKind.Scatter:
			return true;
		default:
			return false;
		}
	}

	internal static bool IsStackableKind(ChartKind kind)
	{
		// This is the same list as IsSingleAxisKind without Scatter.
		switch (kind)
		{
		case ChartKind.Area:
		case ChartKind.Bar:
		case ChartKind.Column:
		case ChartKind.Doughnut:
		case ChartKind.Line:
		case ChartKind.Pie:
		case ChartKind.Radar:
			return true;
		// Scatter, Surface and every 3-D kind land here.
		default:
			return false;
		}
	}
}
