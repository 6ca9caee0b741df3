using SpreadsheetGear;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.Dialogs
{
    public class RangeExplorerTests
    {
        public RangeExplorerTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void TheFontPanelMakesTheSelectionBold()
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2:C3");
                Form explorer = host.OpenNode("RangeExplorer", "Font");
                // Choosing the style applies it at once, with no Apply click.
                DialogHost.Choose(explorer, "comboBoxFontStyle", "Bold");
                Assert.True(host.Locked(() => host.Sheet.Cells["C3"].Font.Bold));
                // C3 lies inside the selection and C4 just outside it, so only the selection may
                // change.
                Assert.False(host.Locked(() => host.Sheet.Cells["C4"].Font.Bold));
            }
        }

        [Fact]
        public void TheProtectionPanelUnlocksTheSelection()
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2");
                Form explorer = host.OpenNode("RangeExplorer", "Protection");
                // Cells start locked, so one toggle unlocks B2.
                DialogHost.Toggle(explorer, "checkBoxLocked");
                Assert.False(host.Locked(() => host.Sheet.Cells["B2"].Locked));
            }
        }

        [Fact]
        public void TheNumberFormatPanelSetsTheFormat()
        {
            using (DialogHost host = new DialogHost())
            {
                // Here the function returns the assigned value.
                host.Locked(() => host.Sheet.Cells["B2"].Value = 0.5);
                host.Select("B2");
                Form explorer = host.OpenNode("RangeExplorer", "Number Format");
                DialogHost.Choose(explorer, "listBoxCategory", "Percentage");
                DialogHost.Choose(explorer, "listBoxFormat", "0.00%");
                // 0.5 shown as 0.00% is 50.00%.
                Assert.Equal("50.00%", host.Locked(() => host.Sheet.Cells["B2"].Text));
            }
        }

        [Fact]
        public void TheAlignmentPanelCentresTheSelection()
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2");
                Form explorer = host.OpenNode("RangeExplorer", "Alignment");
                DialogHost.Choose(explorer, "listBoxHorizontal", "Center");
                Assert.Equal(HAlign.Center, host.Locked(() => host.Sheet.Cells["B2"].HorizontalAlignment));
            }
        }

        [Fact]
        public void TheValidationPanelAddsAValidation()
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2");
                Form explorer = host.OpenNode("RangeExplorer", "Validation");
                DialogHost.Choose(explorer, "comboBoxType", "Whole number");
                DialogHost.Find<TextBox>(explorer, "textBoxFormula1").Text = "1";
                DialogHost.Find<TextBox>(explorer, "textBoxFormula2").Text = "10";
                // This panel applies only on Apply.
                DialogHost.Click(explorer, "buttonApply");
                Assert.Equal(ValidationType.WholeNumber, host.Locked(() => host.Sheet.Cells["B2"].Validation.Type));
                Assert.Equal("10", host.Locked(() => host.Sheet.Cells["B2"].Validation.Formula2));
            }
        }

        [Fact]
        public void TheHyperlinkPanelAddsALink()
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2");
                Form explorer = host.OpenNode("RangeExplorer", "Hyperlink");
                DialogHost.Choose(explorer, "comboBoxLinkTo", "Web Address");
                TextBox address = DialogHost.Find<TextBox>(explorer, "textBoxWebAddress");
                address.Text = "http://example.com/";
                // The address is applied on Enter.
                DialogHost.PressEnter(address);
                Assert.Equal("http://example.com/", host.Locked(() => host.Sheet.Cells["B2"].Hyperlinks[0].Address));
            }
        }

        /// <summary>New Conditional Format, its bounds entered with Enter; a bad expression is refused.</summary>
        [Fact]
        public void ANewConditionalFormatTakesItsBounds()
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2");
                Form explorer = host.OpenNode("RangeExplorer", "Conditional Formats");
                // The new format is added through the tree view's context menu.
                DialogHost.Find<TreeView>(explorer, "treeView").ContextMenuStrip.Items["newConditionalFormatMenuItem"].PerformClick();
                foreach (string box in new[] { "textBoxFormula1", "textBoxFormula2" })
                {
                    TextBox bound = DialogHost.Find<TextBox>(explorer, box);
                    // The bounds 1 and 10 are each committed with Enter. They read back as the
                    // formulas "=1" and "=10".
                    bound.Text = box == "textBoxFormula1" ? "1" : "10";
                    DialogHost.PressEnter(bound);
                }
                IFormatCondition condition = host.Locked(() => host.Sheet.Cells["B2"].FormatConditions[0]);
                Assert.Equal("=1 =10", host.Locked(() => condition.Formula1 + " " + condition.Formula2));
                DialogHost.Choose(explorer, "comboBoxType", "Formula Is");
                TextBox formula = DialogHost.Find<TextBox>(explorer, "textBoxFormula1");
                // "=(" does not parse, so Formula1 must stay "=1".
                formula.Text = "=(";
                DialogHost.PressEnter(formula);
                Assert.Equal("=1", host.Locked(() => host.Sheet.Cells["B2"].FormatConditions[0].Formula1));
            }
        }

        /// <summary>A click on the black swatch of the interior colors, or on the medium border style.</summary>
        [Theory]
        [InlineData("Interior", "colorPickerColor", 30, 30)]
        [InlineData("Outside", "borderPickerStyle", 110, 14)]
        public void APickerPanelFormatsTheSelection(string node, string picker, int x, int y)
        {
            using (DialogHost host = new DialogHost())
            {
                host.Select("B2");
                IRange b2 = host.Locked(() => host.Sheet.Cells["B2"]);
                // Interior compares pattern and ARGB color; the border case reads the top edge's
                // line style. Each is read under the lock and must differ after the click.
                System.Func<string> read = () => node == "Interior" ? b2.Interior.Pattern + " " + b2.Interior.Color.ToArgb() : b2.Borders[BordersIndex.EdgeTop].LineStyle.ToString();
                string before = host.Locked(read);
                Form explorer = host.OpenNode("RangeExplorer", node);
                // The coordinates depend on the picker's layout, and a layout change moves what
                // they hit.
                DialogHost.MouseDown(explorer, picker, x, y);
                Assert.NotEqual(before, host.Locked(read));
            }
        }
    }
}
