using SpreadsheetGear;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.Dialogs
{
    public class SmallDialogTests
    {
        public SmallDialogTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void GoToSelectsTheReferenceAndKeepsABadOneOpen()
        {
            using (DialogHost host = new DialogHost())
            {
                Form dialog = host.Open("GotoDialog");
                DialogHost.Find<TextBox>(dialog, "textBoxReference").Text = "no such place";
                DialogHost.Click(dialog, "buttonOK");
                Assert.True(dialog.Visible);
                DialogHost.Find<TextBox>(dialog, "textBoxReference").Text = "C5";
                DialogHost.Click(dialog, "buttonOK");
                Assert.False(dialog.Visible);
                Assert.Equal("$C$5", host.Sheet.WindowInfo.ActiveCell.Address);
            }
        }
    }
}
