using SpreadsheetGear.Charts;
using SpreadsheetGear.Commands;

/// <summary>
/// Provides the sources of chart types for the chart type commands.
/// </summary>
internal abstract class ChartTypeFormatting
{
	protected ChartTypeFormatting()
	{
	}

	/// <summary>
	/// Provides chart type information for the current selection.
	/// </summary>
	internal abstract class ChartTypeSource
	{
		private WorkbookSetContext owner;

		internal abstract ChartType GetChartType();

		internal abstract string GetName();

		internal abstract Command CreateCommand(ChartType chartType);

		internal ChartTypeSource(WorkbookSetContext owner)
		{
			this.owner = owner;
		}

		internal SelectionState GetActiveValidator()
		{
			return GetCommandManager().ActiveValidator;
		}

		internal CommandManager GetCommandManager()
		{
			return GetOwner().GetCommandManager();
		}

		internal WorkbookSetContext GetOwner()
		{
			return owner;
		}

		/// <summary>
		/// Provides the chart type of the active chart.
		/// </summary>
		internal class ChartLevelChartTypeSource : ChartTypeSource
		{
			internal ChartLevelChartTypeSource(WorkbookSetContext owner)
				: base(owner)
			{
			}

			/// <summary>
			/// Gets the chart type of the active chart.
			/// </summary>
			/// <returns>The chart type of the active chart, or Combination
			/// if there is no active chart.</returns>
			internal override ChartType GetChartType()
			{
				if (HasChart())
				{
					return GetChart().ChartType;
				}
				return ChartType.Combination;
			}

			internal override string GetName()
			{
				return "Chart type";
			}

			internal override Command CreateCommand(ChartType chartType)
			{
				return new ChartCommand.ChartTypeCommand(GetChart(), chartType);
			}

			private IChart GetChart()
			{
				return GetActiveValidator().ActiveChart;
			}

			private bool HasChart()
			{
				return GetActiveValidator().HasActiveChart;
			}
		}

		/// <summary>
		/// Provides the chart type of a chart series.
		/// </summary>
		internal class SeriesChartTypeSource : ChartTypeSource
		{
			/// <summary>
			/// The chart series.
			/// </summary>
			private ISeries series;

			internal SeriesChartTypeSource(WorkbookSetContext owner, ISeries series)
				: base(owner)
			{
				this.series = series;
			}

			internal override ChartType GetChartType()
			{
				return series.ChartType;
			}

			internal override string GetName()
			{
				return "Series chart type";
			}

			/// <summary>
			/// The command is built for the series' chart and then tied to the series, so only that
			/// series changes type.
			/// </summary>
			internal override Command CreateCommand(ChartType chartType)
			{
				ChartCommand.ChartTypeCommand command = new ChartCommand.ChartTypeCommand(GetChart(), chartType);
				command.SetSeries(series);
				return command;
			}

			private IChart GetChart()
			{
				return GetChartGroup().Chart;
			}

			private IChartGroup GetChartGroup()
			{
				return GetChartContext();
			}

			private ChartContext GetChartContext()
			{
				return GetRecords().GetSeriesGroup();
			}

			/// <summary>
			/// Casts the series to ChartRecords to reach its chart group; the cast throws if the
			/// series has any other runtime type.
			/// </summary>
			private ChartRecords GetRecords()
			{
				return (ChartRecords)(object)series;
			}
		}
	}
}
