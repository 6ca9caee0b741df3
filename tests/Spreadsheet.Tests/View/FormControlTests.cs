using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using System.Windows.Forms;
using Xunit;

namespace Spreadsheet.Tests.View
{
    public class FormControlTests
    {
        public FormControlTests()
        {
            LicensedState.Ensure();
        }

        [Fact]
        public void AListValidationShowsItsArrowAndAPickSetsTheCell()
        {
            IWorkbook workbook = Factory.GetWorkbook();
            workbook.Worksheets[0].Cells["B2"].Validation.Add(ValidationType.List, ValidationAlertStyle.Stop, ValidationOperator.Default, "a,b,c", null);
            using (var view = new ViewHost(workbook))
            {
                view.Click(view.At("B2"));
                ListDropDownControl arrow = view.Child<ListDropDownControl>();
                Assert.True(arrow != null && arrow.Visible);
                ViewHost.ClickControl(arrow);
                ListBox list = arrow.GetListBox();
                Assert.True(list.Visible);
                // A pick in the list, then the release that closes it.
                list.SelectedIndex = 1;
                ViewHost.ClickControl(list);
                Assert.Equal("b", view.Value("B2"));
                // Mono's tool strips fail in their finalizer when left undisposed.
                arrow.GetDropDown().Dispose();
            }
        }
    }
}
