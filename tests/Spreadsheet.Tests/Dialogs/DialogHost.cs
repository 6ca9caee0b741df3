using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using System;
using System.Windows.Forms;

namespace Spreadsheet.Tests.Dialogs
{
    /// <summary>
    /// A shown form holding a WorkbookView on a new workbook, and the steps a user takes in a
    /// dialog: find a control by name, set it, click a button.
    /// </summary>
    internal sealed class DialogHost : IDisposable
    {
        internal readonly IWorkbook Workbook;
        internal readonly IWorksheet Sheet;
        internal readonly WorkbookView View;
        internal readonly Form Form;

        internal DialogHost()
        {
            LicensedState.Ensure();
            Workbook = Factory.GetWorkbook();
            Sheet = Workbook.Worksheets[0];
            View = new WorkbookView(Workbook) { Dock = DockStyle.Fill };
            Form = new Form { Width = 640, Height = 480 };
            Form.Controls.Add(View);
            Form.Show();
            Application.DoEvents();
        }

        internal WorkbookSetContext Context
        {
            get { return WorkbookSetContext.GetForWorkbookSet(Workbook.WorkbookSet); }
        }

        /// <summary>Opens a dialog the way the view's menus and keys do, with its key.</summary>
        internal Form Open(string key)
        {
            Form dialog = (Form)Context.ShowExplorer(View, key);
            Application.DoEvents();
            return dialog;
        }

        internal void Select(string address)
        {
            Workbook.WorkbookSet.GetLock();
            try { Sheet.Range[address].Select(); }
            finally { Workbook.WorkbookSet.ReleaseLock(); }
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            Control[] found = parent.Controls.Find(name, true);
            Assert.True(found.Length > 0, name + " not found in " + parent.Name);
            return (T)found[0];
        }

        internal static void Click(Control parent, string name)
        {
            Find<Button>(parent, name).PerformClick();
            Application.DoEvents();
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            Application.DoEvents();
        }
    }
}
