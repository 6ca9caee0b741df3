using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.Dialogs
{
    public class ShapeDialogTests
    {
        public ShapeDialogTests()
        {
            LicensedState.Ensure();
        }

        /// <summary>OK does nothing before a shape is picked; then the picked shape is inserted.</summary>
        [Fact]
        public void TheAutoShapeDialogInsertsThePickedShape()
        {
            using (DialogHost host = new DialogHost())
            {
                Form dialog = host.Open("AutoShapeDialog");
                DialogHost.Click(dialog, "buttonOK");
                // OK with no shape picked leaves the dialog open.
                Assert.True(dialog.Visible);
                // A mouse down at (12, 12) picks a shape.
                DialogHost.MouseDown(dialog, "shapePicker", 12, 12);
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
                Assert.Equal(ShapeType.AutoShape, host.Locked(() => host.Sheet.Shapes[0].Type));
            }
        }

        /// <summary>A chart of A1:B3 (two series), selected.</summary>
        private static IChart AddChart(DialogHost host)
        {
            return host.Locked(() =>
            {
                // The values do not matter. With RowCol.Columns, each of the two columns becomes a
                // series.
                host.Sheet.Cells["A1:B3"].Value = 1;
                IShape shape = host.Sheet.Shapes.AddChart(10, 10, 200, 150);
                shape.Chart.SetSourceData(host.Sheet.Cells["A1:B3"], RowCol.Columns);
                // The chart is selected so the chart explorer opens on it.
                shape.Select(true);
                return shape.Chart;
            });
        }

        [Fact]
        public void TheChartExplorerChangesTheChartType()
        {
            using (DialogHost host = new DialogHost())
            {
                IChart chart = AddChart(host);
                Form explorer = host.Open("ChartExplorer");
                DialogHost.Choose(explorer, "listBoxCategory", "Line");
                // Choosing Line fills the picker with line types; the mouse down at (12, 12) picks
                // one.
                DialogHost.MouseDown(explorer, "chartTypePicker", 12, 12);
                Assert.Equal(ChartType.Line, host.Locked(() => chart.ChartType));
            }
        }

        [Fact]
        public void TheShapeExplorerSetsThePlacement()
        {
            using (DialogHost host = new DialogHost())
            {
                IShape shape = host.Locked(() =>
                {
                    IShape added = host.Sheet.Shapes.AddShape(AutoShapeType.Rectangle, 10, 10, 100, 50);
                    added.Select(true);
                    return added;
                });
                Form explorer = host.Open("ShapeExplorer");
                DialogHost.Find<RadioButton>(explorer, "radioButtonFreeFloating").Checked = true;
                // Placement is read through a shape range holding only this shape.
                Assert.Equal(Placement.FreeFloating, host.Locked(() => host.Sheet.Shapes.GetShapeRange(new[] { shape }).Placement));
            }
        }

        /// <summary>The legend and value axis panels' boxes, clicked once.</summary>
        [Theory]
        [InlineData("Legend", "checkBoxShowLegend")]
        [InlineData("Primary Value Axis", "checkBoxHasMajorGridlines")]
        public void AChartPanelBoxChangesTheChart(string node, string box)
        {
            using (DialogHost host = new DialogHost())
            {
                IChart chart = AddChart(host);
                // read runs under the lock each time it is called.
                System.Func<bool> read = () => node == "Legend" ? chart.HasLegend : chart.Axes[AxisType.Value].HasMajorGridlines;
                bool before = host.Locked(read);
                Form explorer = host.OpenNode("ChartExplorer", node);
                DialogHost.Toggle(explorer, box);
                // The box must flip the state, whatever it started as.
                Assert.Equal(!before, host.Locked(read));
            }
        }

        /// <summary>Secondary axis on a series' panel moves the series there, and the panel shows it when opened again.</summary>
        [Fact]
        public void TheChartExplorerPutsASeriesOnTheSecondaryAxis()
        {
            using (DialogHost host = new DialogHost())
            {
                IChart chart = AddChart(host);
                // The series' tree node is named after the series.
                string name = host.Locked(() => chart.SeriesCollection[0].Name);
                Form explorer = host.OpenNode("ChartExplorer", name);
                DialogHost.Find<RadioButton>(explorer, "radioButtonSecondaryAxis").Checked = true;
                Assert.Equal(AxisGroup.Secondary, host.Locked(() => chart.SeriesCollection[0].AxisGroup));
                // The explorer is closed and opened again, so the panel must read the axis group
                // back from the chart.
                explorer.Close();
                explorer = host.OpenNode("ChartExplorer", name);
                Assert.True(DialogHost.Find<RadioButton>(explorer, "radioButtonSecondaryAxis").Checked);
            }
        }

        /// <summary>The title panel applies its text; New Trendline adds a trendline to the series.</summary>
        [Fact]
        public void TheChartExplorerSetsTheTitleAndAddsATrendline()
        {
            using (DialogHost host = new DialogHost())
            {
                IChart chart = AddChart(host);
                Form explorer = host.OpenNode("ChartExplorer", "Title");
                DialogHost.Find<TextBox>(explorer, "textBoxText").Text = "Sales";
                DialogHost.Click(explorer, "buttonApply");
                // "" is used when there is no title, so the assert fails on text instead of
                // throwing.
                Assert.Equal("Sales", host.Locked(() => chart.HasTitle ? chart.ChartTitle.Text : ""));
                explorer = host.OpenNode("ChartExplorer", "Trendlines");
                // New Trendline in the tree view's context menu adds the trendline to the first
                // series.
                DialogHost.Find<TreeView>(explorer, "treeView").ContextMenuStrip.Items["newTrendlineMenuItem"].PerformClick();
                Assert.Equal(1, host.Locked(() => chart.SeriesCollection[0].Trendlines.Count));
            }
        }
    }
}
