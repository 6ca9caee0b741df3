/*
 * Tests charts on worksheet shapes, all built on one sample sheet of categories, two series and
 * stock-style columns. Sheet builds the sample sheet, and AddChart places a chart on it from a
 * source range, with series taken from columns. The tests cover how source ranges become series,
 * how series references follow edits, copies and xlsx saves, and which combinations of chart type
 * and settings are refused.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace Spreadsheet.Tests.Charts
{
    public class ChartTests
    {
        public ChartTests()
        {
            LicensedState.Ensure();
        }

        // A sheet with categories in A2:A4, two series in B:C and stock prices in G:K.
        internal static IWorksheet Sheet()
        {
            // A fresh workbook, so its first sheet is named Sheet1 and the expected reference
            // strings depend on that name.
            IWorksheet sheet = Factory.GetWorkbook().Worksheets[0];
            sheet.Cells["A1:C4"].Value = new object[,] { { null, "North", "South" }, { "Q1", 3.0, 1.0 }, { "Q2", 4.0, 2.0 }, { "Q3", 5.0, 3.0 } };
            sheet.Cells["G1:K4"].Value = new object[,] { { "Vol", "Open", "High", "Low", "Close" }, { 5.0, 2.0, 6.0, 1.0, 4.0 }, { 3.0, 4.0, 5.0, 2.0, 3.0 }, { 4.0, 3.0, 7.0, 2.0, 6.0 } };
            return sheet;
        }

        internal static IChart AddChart(IWorksheet sheet, string source)
        {
            // The chart is placed at the top-left, 300 by 200 in size. The IChart comes from the
            // new shape.
            IChart chart = sheet.Shapes.AddChart(0, 0, 300, 200).Chart;
            // With RowCol.Columns each data column becomes a series, its header becomes the name
            // and the first column gives the categories.
            chart.SetSourceData(sheet.Cells[source], RowCol.Columns);
            return chart;
        }

        [Fact]
        public void AChartIsAddedToASheetWithSourceDataAndType()
        {
            IWorksheet sheet = Sheet();
            IChart chart = AddChart(sheet, "A1:C4");

            Assert.Equal(1, sheet.Shapes.Count);
            Assert.Same(sheet, chart.Sheet);
            Assert.Equal(ChartType.ColumnClustered, chart.ChartType);
            Assert.Equal(new[] { "North", "South" }, new[] { chart.SeriesCollection[0].Name, chart.SeriesCollection[1].Name });
            Assert.Equal("=Sheet1!$C$2:$C$4", chart.SeriesCollection[1].Values);
            Assert.Equal("=Sheet1!$A$2:$A$4", chart.SeriesCollection[1].XValues);

            // Switching to rows makes one series per data row (Q1 to Q3), so the second series is
            // row 3, B3:C3.
            chart.SetSourceData(sheet.Cells["A1:C4"], RowCol.Rows);
            Assert.Equal(3, chart.SeriesCollection.Count);
            Assert.Equal("=Sheet1!$B$3:$C$3", chart.SeriesCollection[1].Values);

            chart.ChartType = ChartType.LineMarkers;
            Assert.Equal(ChartType.LineMarkers, chart.ChartType);
            // Setting the chart's type also sets the type of each existing series.
            Assert.Equal(ChartType.LineMarkers, chart.SeriesCollection[0].ChartType);
        }

        [Fact]
        public void WholeColumnsAreCutToTheUsedRangeAndSeveralAreasAreRefused()
        {
            IWorksheet sheet = Sheet();
            // Clearing the stock columns leaves the used range at A1:C4, apart from the chart
            // shape itself.
            sheet.Cells["G1:K4"].Clear();
            // Shapes widen the used range: this chart stays within rows 1 and 2.
            IChart chart = sheet.Shapes.AddChart(0, 0, 20, 20).Chart;
            // The whole columns A:C are cut to the used rows, so series values start below the
            // header row at row 2 and end at row 4.
            chart.SetSourceData(sheet.Cells["A:C"], RowCol.Columns);

            Assert.Equal(2, chart.SeriesCollection.Count);
            Assert.Equal("=Sheet1!$B$2:$B$4", chart.SeriesCollection[0].Values);
            // A source range of two separate areas is refused rather than joined.
            Assert.Throws<InvalidOperationException>(() => chart.SetSourceData(sheet.Cells["A1:A4,C1:C4"], RowCol.Columns));
        }

        [Fact]
        public void SeriesAreAddedChangedAndDeleted()
        {
            IWorksheet sheet = Sheet();
            IChart chart = AddChart(sheet, "A1:C4");
            // A new series is empty until its Values and Name are set.
            ISeries added = chart.SeriesCollection.Add();
            added.Values = "=Sheet1!$G$2:$G$4";
            added.Name = "Volume";
            // Deleting the first series moves the others up, so South goes to index 0 and the
            // added series to index 1.
            chart.SeriesCollection[0].Delete();

            Assert.Equal(2, chart.SeriesCollection.Count);
            Assert.Equal("South", chart.SeriesCollection[0].Name);
            Assert.Equal("Volume", chart.SeriesCollection[1].Name);
            Assert.Equal("=Sheet1!$G$2:$G$4", chart.SeriesCollection[1].Values);
        }

        [Fact]
        public void ANumberGivenAsSeriesValuesIsWrittenInTheWorkbooksCultureNotTheThreads()
        {
            CultureInfo threadCulture = Thread.CurrentThread.CurrentCulture;
            // The workbook is fixed to en-US, whose decimal separator is a point.
            IWorksheet sheet = Factory.GetWorkbook(new CultureInfo("en-US")).Worksheets[0];
            ISeries series = sheet.Shapes.AddChart(0, 0, 300, 200).Chart.SeriesCollection.Add();
            try
            {
                // de-DE uses a comma as the decimal separator, so a formula built in the thread's
                // culture would read 1,5.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                series.Values = 1.5;
            }
            finally
            {
                // The thread culture is restored in finally so that later tests on this thread
                // still run in their own culture.
                Thread.CurrentThread.CurrentCulture = threadCulture;
            }

            Assert.Equal("=({1.5})", series.Values);
        }

        [Fact]
        public void SeriesReferencesFollowTheSheetsEditsAndCopies()
        {
            IWorksheet sheet = Sheet();
            IChart chart = AddChart(sheet, "A1:C4");
            // The copy is named 'Sheet1 (2)', and its chart points at the copy's own cells.
            IWorksheet copy = (IWorksheet)sheet.CopyAfter(sheet);
            // Inserting a row above the data moves the original series down one row. The copy's
            // references stay where they were.
            sheet.Cells["A1"].EntireRow.Insert();

            Assert.Equal("=Sheet1!$B$3:$B$5", chart.SeriesCollection[0].Values);
            Assert.Equal("='Sheet1 (2)'!$B$2:$B$4", copy.Shapes[0].Chart.SeriesCollection[0].Values);
            // Deleting the column that held the series leaves a #REF! reference instead of moving
            // to another column.
            sheet.Cells["B:B"].Delete();
            Assert.Equal("=Sheet1!#REF!", chart.SeriesCollection[0].Values);
        }

        /// <summary>
        /// A fixed maximum is no longer automatic, data labels come one a point, an error bar gives
        /// the series error bars, and a trendline added is deleted again.
        /// </summary>
        [Fact]
        public void ChartSettingsCarryTheirRules()
        {
            IChart chart = AddChart(Sheet(), "A1:C4");
            IAxis values = chart.Axes[AxisType.Value];
            values.MaximumScale = 10;
            ISeries series = chart.SeriesCollection[0];
            series.HasDataLabels = true;
            series.ErrorBar(ErrorBarDirection.Y, ErrorBarInclude.Both, ErrorBarType.FixedValue, 1.0);
            // The trendline is deleted right after it is added, so the count of trendlines
            // afterwards must be zero.
            series.Trendlines.Add(TrendlineType.Linear).Delete();

            Assert.False(values.MaximumScaleIsAuto);
            // There are three labels, one for each category point Q1 to Q3.
            Assert.Equal(3, series.DataLabels.Count);
            Assert.True(series.HasErrorBars);
            Assert.Equal(0, series.Trendlines.Count);
        }

        [Fact]
        public void ASeriesOnTheSecondaryAxisMakesACombination()
        {
            IChart chart = AddChart(Sheet(), "A1:C4");
            ISeries south = chart.SeriesCollection[1];
            // The axis group is set before the type, and the result is checked only in this order.
            south.AxisGroup = AxisGroup.Secondary;
            south.ChartType = ChartType.Line;

            // The chart's own type then reports Combination, with one chart group for each axis
            // group.
            Assert.Equal(ChartType.Combination, chart.ChartType);
            Assert.Equal(2, chart.ChartGroups.Count);
            Assert.True(chart.HasAxis[AxisType.Value, AxisGroup.Secondary]);
            Assert.NotNull(chart.Axes[AxisType.Value, AxisGroup.Secondary]);
            // Only a secondary value axis is created. The missing secondary category axis is
            // reported as false by HasAxis and as null by Axes.
            Assert.False(chart.HasAxis[AxisType.Category, AxisGroup.Secondary]);
            Assert.Null(chart.Axes[AxisType.Category, AxisGroup.Secondary]);
        }

        [Fact]
        public void CategoriesOverTwoColumnsAreSavedAndReadBackFromXlsx()
        {
            IWorksheet sheet = Sheet();
            // The categories span two columns, A and B, which gives multi-level categories.
            AddChart(sheet, "A1:C4").SeriesCollection[0].XValues = "=Sheet1!$A$2:$B$4";

            // Saved as xlsx in memory and reopened in the same workbook set, so the test never
            // touches the disk.
            byte[] saved = sheet.Workbook.SaveToMemory(FileFormat.OpenXMLWorkbook);
            IWorkbook read = sheet.Workbook.WorkbookSet.Workbooks.OpenFromMemory(saved);
            Assert.Equal("=Sheet1!$A$2:$B$4", read.Worksheets[0].Shapes[0].Chart.SeriesCollection[0].XValues);
        }

        [Fact]
        public void TypesAndViewsThatDoNotFitTheChartAreRefused()
        {
            IChart chart = AddChart(Sheet(), "A1:C4");

            // Combination cannot be set directly; it only comes from mixing series types, as in
            // the secondary-axis test.
            Assert.Throws<ArgumentException>(() => chart.ChartType = ChartType.Combination);
            Assert.Throws<InvalidOperationException>(() => chart.ChartType = ChartType.StockHLC);
            // Rotation is refused while the chart is a flat column type. It is accepted after
            // switching to Column3D.
            Assert.Throws<InvalidOperationException>(() => chart.Rotation = 30);
            chart.ChartType = ChartType.Column3D;
            chart.Rotation = 30;
            Assert.Equal(30.0, chart.Rotation);
        }
    }
}
