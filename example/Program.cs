using System;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;

/// <summary>
/// Shows a new workbook, or the workbook file given on the command line, in a window.
/// </summary>
static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		IWorkbook workbook = args.Length > 0 ? Factory.GetWorkbookSet().Workbooks.Open(args[0]) : Factory.GetWorkbook();
		Form form = new Form();
		WorkbookView view = new WorkbookView(workbook);
		view.Dock = DockStyle.Fill;
		form.Controls.Add(view);
		Application.Run(form);
	}
}
