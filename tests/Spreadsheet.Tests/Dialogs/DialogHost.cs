using SpreadsheetGear;
using SpreadsheetGear.Windows.Forms;
using System;
using System.Windows.Forms;
using Xunit;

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
            // The first paint chooses the view of the active sheet, which takes the keys.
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
            return dialog;
        }

        /// <summary>Reads or changes the workbook under the lock that a shown view asks for.</summary>
        internal T Locked<T>(Func<T> read)
        {
            Workbook.WorkbookSet.GetLock();
            try { return read(); }
            finally { Workbook.WorkbookSet.ReleaseLock(); }
        }

        internal void Select(string address)
        {
            Locked(() => { Sheet.Range[address].Select(); return 0; });
        }

        /// <summary>Opens an explorer and clicks the tree node with this text, which shows its panel.</summary>
        internal Form OpenNode(string key, string node)
        {
            Form explorer = Open(key);
            TreeView tree = Find<TreeView>(explorer, "treeView");
            tree.ExpandAll();
            tree.SelectedNode = FindNode(tree.Nodes, node);
            Assert.NotNull(tree.SelectedNode);
            return explorer;
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode node in nodes)
            {
                TreeNode found = node.Text == text ? node : FindNode(node.Nodes, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The Enter key in a box, which applies an explorer panel's value.</summary>
        internal static void PressEnter(Control control)
        {
            typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(control, new object[] { new KeyEventArgs(Keys.Return) });
        }

        /// <summary>
        /// Runs act on the form of this name once it shows: a modal dialog runs its own message
        /// loop, in which the timer ticks. A failure closes the dialog and is thrown by Rethrow.
        /// </summary>
        internal static void WhenShown(string name, Action<Form> act)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if ((form.Name == name || form.GetType().Name == name) && form.Visible)
                    {
                        timer.Dispose();
                        try { act(form); }
                        catch (Exception e) { failure = e; form.Close(); }
                        return;
                    }
                }
            };
            timer.Start();
        }

        private static Exception failure;

        internal static void Rethrow()
        {
            Exception e = failure;
            failure = null;
            if (e != null)
                throw new InvalidOperationException("The dialog's steps failed", e);
        }

        /// <summary>Picks the item of a list or combo box that shows this text, as a user does.</summary>
        internal static void Choose(Control parent, string name, string text)
        {
            ListControl list = Find<ListControl>(parent, name);
            System.Collections.IList items = list is ComboBox ? (System.Collections.IList)((ComboBox)list).Items : ((ListBox)list).Items;
            for (int i = 0; i < items.Count; i++)
            {
                if (list.GetItemText(items[i]) == text)
                {
                    list.SelectedIndex = i;
                    return;
                }
            }
            Assert.Fail(text + " is not offered in " + name);
        }

        /// <summary>A press of the left mouse button on a control, as on the first item of a picker.</summary>
        internal static void MouseDown(Control parent, string name, int x, int y)
        {
            typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(Find<Control>(parent, name), new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        /// <summary>A click on a check box, as a user makes it.</summary>
        internal static void Toggle(Control parent, string name)
        {
            typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(Find<CheckBox>(parent, name), new object[] { EventArgs.Empty });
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
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
        }
    }
}
