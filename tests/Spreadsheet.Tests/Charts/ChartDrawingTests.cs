using SpreadsheetGear;
using SpreadsheetGear.Charts;
using System;
using System.Drawing;
using Xunit;
using Color = System.Drawing.Color;

namespace Spreadsheet.Tests.Charts
{
    /// <summary>
    /// Charts are drawn to bitmaps and checked by counting pixels of a colour set on one element.
    /// </summary>
    public class ChartDrawingTests
    {
        /// <summary>
        /// The colour the first series is expected to be drawn in when none is set; stock types
        /// check lime instead.
        /// </summary>
        private static readonly Color SeriesBlue = Color.FromArgb(0x4F, 0x81, 0xBD);
        /// <summary>
        /// Pure green, which is drawn as System.Drawing Color.Lime. The baseline check asserts no
        /// lime appears before an element is coloured.
        /// </summary>
        private static readonly SpreadsheetGear.Color Green = SpreadsheetGear.Color.FromArgb(0, 255, 0);

        public ChartDrawingTests()
        {
            LicensedState.Ensure();
        }

        // Pixels of the chart's image near the colour; with no legend they lie in the plot area or the titles.
        private static int Count(IChart chart, Color color)
        {
            int count = 0;
            using (Bitmap bitmap = new SpreadsheetGear.Drawing.Image(chart).GetBitmap())
                for (int y = 0; y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        Color p = bitmap.GetPixel(x, y);
                        // A pixel counts when each channel is within 29 of the colour, so
                        // anti-aliased edges near it are included.
                        if (Math.Abs(p.R - color.R) < 30 && Math.Abs(p.G - color.G) < 30 && Math.Abs(p.B - color.B) < 30)
                            count++;
                    }
            return count;
        }

        [Theory]
        [InlineData(ChartType.ColumnClustered, "A1:C4")]
        [InlineData(ChartType.ColumnStacked100, "A1:C4")]
        [InlineData(ChartType.BarStacked, "A1:C4")]
        [InlineData(ChartType.Line, "A1:C4")]
        [InlineData(ChartType.Area, "A1:C4")]
        [InlineData(ChartType.Pie, "A1:C4")]
        [InlineData(ChartType.XYScatter, "A1:C4")]
        [InlineData(ChartType.Bubble, "A1:C4")]
        [InlineData(ChartType.Radar, "A1:C4")]
        [InlineData(ChartType.StockHLC, "I1:K4")]
        [InlineData(ChartType.StockOHLC, "H1:K4")]
        [InlineData(ChartType.StockVOHLC, "G1:K4")]
        public void EveryLaidOutChartTypeDrawsItsSeries(ChartType type, string source)
        {
            IChart chart = ChartTests.AddChart(ChartTests.Sheet(), source);
            chart.ChartType = type;
            chart.HasLegend = false;
            Color expected = SeriesBlue;
            if (type.ToString().StartsWith("Stock"))
            {
                // The price series draw no line of their own: the high-low lines join them.
                chart.ChartGroups[chart.ChartGroups.Count - 1].HiLoLines.Format.Line.ForeColor.RGB = Green;
                expected = Color.Lime;
            }

            // More than 50 matching pixels counts the series as drawn.
            Assert.True(Count(chart, expected) > 50, type + " shows no series");
        }

        [Fact]
        public void SlantedTickLabelsAreDrawnWhole()
        {
            IWorksheet sheet = ChartTests.Sheet();
            for (int row = 2; row <= 5; row++)
                sheet.Cells[row - 1, 0].Value = new DateTime(2020, row * 2 - 3, 1);
            sheet.Cells["A2:A5"].NumberFormat = "dd.mm.yyyy";
            // B2:B4 keep the 3, 4 and 5 from Sheet(), and B5 adds a fourth value.
            sheet.Cells["B5"].Value = 40.0;
            IChart narrow = sheet.Shapes.AddChart(0, 0, 300, 200).Chart;
            IChart wide = sheet.Shapes.AddChart(0, 0, 1200, 200).Chart;
            foreach (IChart chart in new[] { narrow, wide })
            {
                chart.SetSourceData(sheet.Cells["A1:B5"], RowCol.Columns);
                chart.HasLegend = false;
                chart.Axes[AxisType.Category].TickLabels.Font.Color = Green;
                chart.Axes[AxisType.Value].TickLabels.Font.Color = SpreadsheetGear.Color.FromArgb(255, 0, 0);
            }
            // The red value labels are counted flat, before being slanted.
            int flat = Count(narrow, Color.Red);
            narrow.Axes[AxisType.Value].TickLabels.Orientation = 45;

            // The narrow chart slants its date labels to fit them; the wide one lays them flat.
            Assert.True(Count(narrow, Color.Lime) > Count(wide, Color.Lime) / 2);
            // Slanted by 45 degrees, the value labels must still show more than half their flat
            // pixels, so they are not clipped.
            Assert.True(Count(narrow, Color.Red) > flat / 2);
        }

        [Theory]
        [InlineData("title")]
        [InlineData("axis title")]
        [InlineData("gridlines")]
        [InlineData("data labels")]
        [InlineData("trendline")]
        [InlineData("error bars")]
        [InlineData("down bars")]
        [InlineData("drop lines")]
        [InlineData("high-low lines")]
        [InlineData("series fill")]
        [InlineData("point fill")]
        [InlineData("plot area")]
        [InlineData("legend")]
        public void ChartElementsAreDrawnWithTheirFormat(string element)
        {
            IChart chart = ChartTests.AddChart(ChartTests.Sheet(), "A1:C4");
            chart.HasLegend = false;
            // No lime appears before the change, so every lime pixel afterwards comes from the
            // element.
            Assert.Equal(0, Count(chart, Color.Lime));
            ISeries series = chart.SeriesCollection[0];
            switch (element)
            {
                case "title":
                    chart.HasTitle = true;
                    chart.ChartTitle.Text = "Sales";
                    chart.ChartTitle.Font.Color = Green;
                    break;
                case "axis title":
                    chart.Axes[AxisType.Category].HasTitle = true;
                    chart.Axes[AxisType.Category].AxisTitle.Font.Color = Green;
                    break;
                case "gridlines":
                    chart.Axes[AxisType.Value].MajorGridlines.Format.Line.ForeColor.RGB = Green;
                    break;
                case "data labels":
                    series.HasDataLabels = true;
                    series.DataLabels.Font.Color = Green;
                    break;
                case "trendline":
                    series.Trendlines.Add(TrendlineType.Linear).Format.Line.ForeColor.RGB = Green;
                    break;
                case "error bars":
                    series.ErrorBar(ErrorBarDirection.Y, ErrorBarInclude.Both, ErrorBarType.FixedValue, 1.0).Format.Line.ForeColor.RGB = Green;
                    break;
                case "down bars":
                    // Up-down bars, drop lines and high-low lines are set on a line chart group.
                    // North (3, 4, 5) lies above South (1, 2, 3) at every category, so each
                    // up-down bar is a down bar.
                    chart.ChartType = ChartType.Line;
                    chart.ChartGroups[0].HasUpDownBars = true;
                    chart.ChartGroups[0].DownBars.Format.Fill.ForeColor.RGB = Green;
                    break;
                case "drop lines":
                    chart.ChartType = ChartType.Line;
                    chart.ChartGroups[0].HasDropLines = true;
                    chart.ChartGroups[0].DropLines.Format.Line.ForeColor.RGB = Green;
                    break;
                case "high-low lines":
                    chart.ChartType = ChartType.Line;
                    chart.ChartGroups[0].HasHiLoLines = true;
                    chart.ChartGroups[0].HiLoLines.Format.Line.ForeColor.RGB = Green;
                    break;
                case "series fill":
                    series.Format.Fill.ForeColor.RGB = Green;
                    break;
                case "point fill":
                    // Index 1 is the second point, Q2.
                    series.Points[1].Format.Fill.ForeColor.RGB = Green;
                    break;
                case "plot area":
                    chart.PlotArea.Format.Fill.ForeColor.RGB = Green;
                    break;
                case "legend":
                    chart.HasLegend = true;
                    chart.Legend.Font.Color = Green;
                    break;
            }

            // More than 20 lime pixels counts the element as drawn.
            Assert.True(Count(chart, Color.Lime) > 20, element + " is not drawn");
        }

        [Fact]
        public void ANamedAxisTitleIsDrawnWithItsOwnText()
        {
            IChart chart = ChartTests.AddChart(ChartTests.Sheet(), "A1:C4");
            chart.HasLegend = false;
            IAxis axis = chart.Axes[AxisType.Category];
            axis.HasTitle = true;
            axis.AxisTitle.Font.Color = Green;
            int width;
            // Only the axis title is lime, so Ink measures the title alone.
            Rectangle unnamed = Ink(chart, out width);
            axis.AxisTitle.Text = "Quarters of the year";
            Rectangle named = Ink(chart, out width);

            // The drawn title is the named text, twice as long as the default caption.
            Assert.True(named.Width > unnamed.Width * 3 / 2, named + " is no wider than " + unnamed);
            Assert.Equal("Quarters of the year", axis.AxisTitle.Text);
        }

        [Fact]
        public void ALongChartTitleWrapsInsideTheChart()
        {
            IChart chart = ChartTests.AddChart(ChartTests.Sheet(), "A1:C4");
            chart.HasTitle = true;
            chart.ChartTitle.Font.Color = Green;
            chart.ChartTitle.Text = "Quarterly";
            int width;
            Rectangle line = Ink(chart, out width);
            chart.ChartTitle.Text = "Quarterly sales of the northern and the southern regions in every year";
            Rectangle ink = Ink(chart, out width);

            // The title breaks onto a second text row instead of running past the chart's sides.
            Assert.True(ink.Height > line.Height * 3 / 2, ink + " is one row high; one row is " + line);
            // The ink must stay 2 pixels inside each side of the image.
            Assert.True(ink.Left > 2 && ink.Right < width - 2, ink + " leaves the chart");
        }

        [Fact]
        public void LegendEntriesAreDrawnAsWideAsTheSameTickLabel()
        {
            IWorksheet sheet = ChartTests.Sheet();
            IChart chart = sheet.Shapes.AddChart(0, 0, 400, 270).Chart;
            // By rows, B1's "North" becomes the only category label, and series 0 is renamed to
            // match, so the legend entry and the tick label draw the same word.
            chart.SetSourceData(sheet.Cells["A1:B4"], RowCol.Rows);
            chart.SeriesCollection[0].Name = "North";
            int width;
            chart.Legend.Font.Color = Green;
            Rectangle entry = Ink(chart, out width);
            // The legend goes back to black so the second image has only the tick label in lime.
            chart.Legend.Font.Color = SpreadsheetGear.Color.FromArgb(0, 0, 0);
            chart.Axes[AxisType.Category].TickLabels.Font.Color = Green;
            Rectangle label = Ink(chart, out width);

            // The entry "North" is not clipped short of the unclipped tick label "North".
            Assert.True(entry.Width >= label.Width, entry + " is narrower than " + label);
        }

        // Bounds of the pixels near lime in the chart's image.
        private static Rectangle Ink(IChart chart, out int width)
        {
            // With no lime pixel, right stays below left, so the rectangle's width is negative and
            // a width or height check fails.
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            using (Bitmap bitmap = new SpreadsheetGear.Drawing.Image(chart).GetBitmap())
            {
                width = bitmap.Width;
                for (int y = 0; y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        Color p = bitmap.GetPixel(x, y);
                        // Stricter than Count: strong green with little red and blue.
                        if (p.G > 200 && p.R < 100 && p.B < 100)
                        {
                            // Right and bottom are exclusive, one past the last lime pixel.
                            left = Math.Min(left, x); right = Math.Max(right, x + 1);
                            top = Math.Min(top, y); bottom = Math.Max(bottom, y + 1);
                        }
                    }
            }
            return Rectangle.FromLTRB(left, top, right, bottom);
        }
    }
}
