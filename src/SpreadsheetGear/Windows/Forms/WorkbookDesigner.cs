using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace SpreadsheetGear.Windows.Forms
{
	/// <summary>
	/// The Workbook Designer: an MDI window on a workbook set, with a WorkbookWindow for each workbook
	/// of the set, a menu and a tool bar with the file, print, clipboard, undo, dialog and explorer
	/// commands, the formula bar over the active window and a status bar. While it is open it is
	/// the host of the set (WorkbookSetContext.GetHost), which tells it about added, closed and
	/// saved workbooks, undo changes and the status text.
	/// </summary>
	public class WorkbookDesigner : Form, IWorkbookForm
	{
		private readonly IWorkbookSet workbookSet;

		private readonly WorkbookSetContext uiManager;

		private readonly FormulaBar formulaBar;

		private readonly ToolStripStatusLabel statusLabel;

		private readonly RecentFilesMenu recentFiles;

		/// <summary>
		/// The items that act on the active window; they are enabled only while there is one.
		/// </summary>
		private readonly List<ToolStripItem> windowItems = new List<ToolStripItem>();

		private readonly List<ToolStripItem> undoItems = new List<ToolStripItem>();

		private readonly List<ToolStripItem> redoItems = new List<ToolStripItem>();

		private Pattern2 controlType;

		private bool undoChanged;

		private bool windowsChanged;

		public WorkbookDesigner(IWorkbookSet workbookSet)
		{
			this.workbookSet = workbookSet;
			uiManager = WorkbookSetContext.GetForWorkbookSet(workbookSet);
			Text = "Workbook Designer";
			Size = new Size(800, 600);
			IsMdiContainer = true;

			MenuStrip menuStrip = new MenuStrip();
			ToolStrip toolStrip = new ToolStrip();
			formulaBar = new FormulaBar();
			formulaBar.Dock = DockStyle.Top;
			StatusStrip statusStrip = new StatusStrip();
			statusLabel = new ToolStripStatusLabel();
			statusStrip.Items.Add(statusLabel);

			ToolStripMenuItem fileMenu = AddMenu(menuStrip, "&File");
			AddCommand(fileMenu, toolStrip, "&New", Properties.Resources.fileNew_Image, Keys.Control | Keys.N, NewWorkbook, false);
			AddCommand(fileMenu, toolStrip, "&Open...", Properties.Resources.fileOpen_Image, Keys.Control | Keys.O, OpenWorkbook, false);
			AddCommand(fileMenu, null, "&Close", null, Keys.None, delegate { GetActiveWindow().Close(); }, true);
			fileMenu.DropDownItems.Add(new ToolStripSeparator());
			AddCommand(fileMenu, toolStrip, "&Save", Properties.Resources.fileSave_Image, Keys.Control | Keys.S, delegate { uiManager.SaveWorkbookLocked(GetActiveView().ActiveWorkbook, false, false); }, true);
			AddCommand(fileMenu, null, "Save &As...", null, Keys.None, delegate { uiManager.SaveWorkbookLocked(GetActiveView().ActiveWorkbook, true, false); }, true);
			fileMenu.DropDownItems.Add(new ToolStripSeparator());
			toolStrip.Items.Add(new ToolStripSeparator());
			AddCommand(fileMenu, null, "Page Set&up...", null, Keys.None, delegate { uiManager.GetSelectionTracker().ShowPageSetup(this); }, true);
			AddCommand(fileMenu, toolStrip, "&Print...", Properties.Resources.filePrint_Image, Keys.Control | Keys.P, delegate { GetActiveView().Print(true); }, true);
			AddCommand(fileMenu, toolStrip, "Print Pre&view", Properties.Resources.filePrintPreview_Image, Keys.None, delegate { GetActiveView().PrintPreview(); }, true);
			// The recent files are listed above the last two items, the separator and Exit.
			fileMenu.DropDownItems.Add(new ToolStripSeparator());
			AddCommand(fileMenu, null, "E&xit", null, Keys.None, Close, false);
			recentFiles = new RecentFilesMenu(OpenRecentFile, fileMenu);

			ToolStripMenuItem editMenu = AddMenu(menuStrip, "&Edit");
			toolStrip.Items.Add(new ToolStripSeparator());
			undoItems.AddRange(AddCommand(editMenu, toolStrip, "&Undo", Properties.Resources.editUndo_Image, Keys.None, delegate { uiManager.GetCommandManager().Undo(); }, false));
			redoItems.AddRange(AddCommand(editMenu, toolStrip, "&Redo", Properties.Resources.editRedo_Image, Keys.None, delegate { uiManager.GetCommandManager().Redo(); }, false));
			editMenu.DropDownItems.Add(new ToolStripSeparator());
			toolStrip.Items.Add(new ToolStripSeparator());
			AddCommand(editMenu, toolStrip, "Cu&t", Properties.Resources.editCut_Image, Keys.None, delegate { GetActiveView().Cut(); }, true);
			AddCommand(editMenu, toolStrip, "&Copy", Properties.Resources.editCopy_Image, Keys.None, delegate { GetActiveView().Copy(); }, true);
			AddCommand(editMenu, toolStrip, "&Paste", Properties.Resources.editPaste_Image, Keys.None, delegate { GetActiveView().Paste(); }, true);
			AddDialog(editMenu, "Paste &Special...", CommonHelpers.PasteSpecialDialogKey);
			editMenu.DropDownItems.Add(new ToolStripSeparator());
			AddDialog(editMenu, "&Insert...", CommonHelpers.InsertCellsDialogKey);
			AddDialog(editMenu, "&Delete...", CommonHelpers.DeleteCellsDialogKey);
			AddDialog(editMenu, "F&ill Series...", CommonHelpers.DataSeriesDialogKey);
			editMenu.DropDownItems.Add(new ToolStripSeparator());
			AddDialog(editMenu, "&Find and Replace...", CommonHelpers.FindReplaceDialogKey);
			AddDialog(editMenu, "&Go To...", CommonHelpers.GotoDialogKey);

			ToolStripMenuItem insertMenu = AddMenu(menuStrip, "&Insert");
			AddDialog(insertMenu, "&AutoShape...", CommonHelpers.AutoShapeDialogKey);

			ToolStripMenuItem formatMenu = AddMenu(menuStrip, "F&ormat");
			AddDialog(formatMenu, "Row &Height...", CommonHelpers.RowHeightDialogKey);
			AddDialog(formatMenu, "Column &Width...", CommonHelpers.ColumnWidthDialogKey);
			AddDialog(formatMenu, "&Standard Width...", CommonHelpers.StandardWidthDialogKey);
			formatMenu.DropDownItems.Add(new ToolStripSeparator());
			AddDialog(formatMenu, "&Group...", CommonHelpers.GroupDialogKey);
			AddDialog(formatMenu, "&Ungroup...", CommonHelpers.UngroupDialogKey);

			ToolStripMenuItem dataMenu = AddMenu(menuStrip, "&Data");
			AddDialog(dataMenu, "&Sort...", CommonHelpers.SortExplorerKey);
			AddDialog(dataMenu, "&Goal Seek...", CommonHelpers.GoalSeekDialogKey);

			ToolStripMenuItem toolsMenu = AddMenu(menuStrip, "&Tools");
			AddDialog(toolsMenu, "&Workbook Explorer...", CommonHelpers.WorkbookExplorerKey);
			AddDialog(toolsMenu, "&Range Explorer...", CommonHelpers.RangeExplorerKey);
			AddDialog(toolsMenu, "&Chart Explorer...", CommonHelpers.ChartExplorerKey);
			AddDialog(toolsMenu, "S&hape Explorer...", CommonHelpers.ShapeExplorerKey);
			toolsMenu.DropDownItems.Add(new ToolStripSeparator());
			AddDialog(toolsMenu, "&Options...", CommonHelpers.OptionsDialogKey);

			// The open windows are listed below New Window.
			ToolStripMenuItem windowMenu = AddMenu(menuStrip, "&Window");
			AddCommand(windowMenu, null, "&New Window", null, Keys.None, delegate { OpenWindow(GetActiveView().ActiveWorkbook); }, true);
			menuStrip.MdiWindowListItem = windowMenu;

			ToolStripMenuItem helpMenu = AddMenu(menuStrip, "&Help");
			AddCommand(helpMenu, null, "&About...", Properties.Resources.help_Image, Keys.None, delegate { uiManager.ShowExplorer(this, CommonHelpers.AboutDialogKey); }, false);

			// Docked in reverse order of adding: the status bar at the bottom, the menu at the top,
			// then the tool bar and the formula bar over the windows.
			Controls.Add(formulaBar);
			Controls.Add(toolStrip);
			Controls.Add(menuStrip);
			Controls.Add(statusStrip);
			MainMenuStrip = menuStrip;
			uiManager.SetHost(this);
		}

		/// <summary>
		/// The kind of view its windows ask the integration factory for (WorkbookWindow).
		/// </summary>
		internal Pattern2 ControlType
		{
			get { return controlType; }
			set { controlType = value; }
		}

		internal WorkbookSetContext UIManager
		{
			get { return uiManager; }
		}

		/// <summary>
		/// The open windows that show the workbook. A closed workbook leaves its windows empty, and
		/// no workbook (null) has no windows, so closing an empty window closes no workbook.
		/// </summary>
		internal List<IWorkbookView> GetWindows(IWorkbook workbook)
		{
			List<IWorkbookView> windows = new List<IWorkbookView>();
			if (workbook != null)
			{
				foreach (Form child in MdiChildren)
				{
					IWorkbookView window = child as WorkbookWindow;
					if (window != null && !window.IsClosed() && window.ExposeActiveWorkbook() == workbook)
					{
						windows.Add(window);
					}
				}
			}
			return windows;
		}

		internal IWorkbookView GetFirstWindow(IWorkbook workbook)
		{
			List<IWorkbookView> windows = GetWindows(workbook);
			return (windows.Count == 0) ? null : windows[0];
		}

		internal void GetLock()
		{
			workbookSet.GetLock();
		}

		internal void ReleaseLock()
		{
			workbookSet.ReleaseLock();
		}

		/// <summary>
		/// Marks the windows as changed (a window was closed or a workbook saved); ValidateWindows
		/// shows the change.
		/// </summary>
		internal void InvalidateWindows()
		{
			windowsChanged = true;
		}

		/// <summary>
		/// Updates the titles of the open windows and the menus, once for all changes since
		/// InvalidateWindows.
		/// </summary>
		internal void ValidateWindows()
		{
			if (windowsChanged)
			{
				windowsChanged = false;
				foreach (Form child in MdiChildren)
				{
					IWorkbookView window = child as WorkbookWindow;
					if (window != null && !window.IsClosed())
					{
						window.ExposeView().UpdateTitleBar();
					}
				}
				UpdateMenus();
			}
		}

		/// <summary>
		/// Opens a window for each workbook of the set.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			GetLock();
			try
			{
				IWorkbooks workbooks = workbookSet.Workbooks;
				for (int i = 0; i < workbooks.Count; i++)
				{
					OpenWindow(workbooks[i]);
				}
			}
			finally
			{
				ReleaseLock();
			}
			UpdateMenus();
		}

		protected override void OnMdiChildActivate(EventArgs e)
		{
			base.OnMdiChildActivate(e);
			UpdateMenus();
		}

		/// <summary>
		/// The set has no host any more; the window state its windows saved is kept.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			uiManager.SetHost(null);
			try
			{
				Properties.Settings.Default.Save();
			}
			catch
			{
			}
		}

		private static ToolStripMenuItem AddMenu(MenuStrip menuStrip, string text)
		{
			ToolStripMenuItem menu = new ToolStripMenuItem(text);
			menuStrip.Items.Add(menu);
			return menu;
		}

		/// <summary>
		/// Adds a menu item, and a tool bar button with the same image when a tool bar is given, that
		/// run the action. Returns the items it added.
		/// </summary>
		private ToolStripItem[] AddCommand(ToolStripMenuItem menu, ToolStrip toolStrip, string text, Image image, Keys shortcut, MethodInvoker action, bool needsWindow)
		{
			EventHandler click = delegate { Run(action); };
			ToolStripMenuItem item = new ToolStripMenuItem(text, image, click);
			item.ShortcutKeys = shortcut;
			menu.DropDownItems.Add(item);
			List<ToolStripItem> items = new List<ToolStripItem>();
			items.Add(item);
			if (toolStrip != null)
			{
				ToolStripButton button = new ToolStripButton(text.Replace("&", string.Empty).Replace("...", string.Empty), image, click);
				button.DisplayStyle = ToolStripItemDisplayStyle.Image;
				toolStrip.Items.Add(button);
				items.Add(button);
			}
			if (needsWindow)
			{
				windowItems.AddRange(items);
			}
			return items.ToArray();
		}

		/// <summary>
		/// Adds a menu item that shows the registered dialog or explorer with the key.
		/// </summary>
		private void AddDialog(ToolStripMenuItem menu, string text, string key)
		{
			AddCommand(menu, null, text, null, Keys.None, delegate { uiManager.ShowExplorer(this, key); }, true);
		}

		/// <summary>
		/// Runs a command with the set locked; an exception is shown to the user.
		/// </summary>
		private void Run(MethodInvoker action)
		{
			GetLock();
			try
			{
				action();
			}
			catch (Exception ex)
			{
				uiManager.ShowException(ex);
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// A new workbook is added to the set, and gets its window when the set reports it.
		/// </summary>
		private void NewWorkbook()
		{
			bool added;
			uiManager.SaveWorkbookAs(null, out added);
		}

		private void OpenWorkbook()
		{
			string fileName = ControlHelper.ShowOpenFileDialog();
			if (fileName != null)
			{
				OpenFile(fileName);
			}
		}

		/// <summary>
		/// A file that is missing is taken off the recent files by the set's context
		/// (RemoveRecentFile).
		/// </summary>
		private void OpenFile(string fileName)
		{
			bool opened;
			uiManager.SaveWorkbookAs(fileName, out opened);
		}

		private void OpenRecentFile(object sender, EventArgs e)
		{
			string fileName = (string)((ToolStripItem)sender).Tag;
			Run(delegate { OpenFile(fileName); });
		}

		private WorkbookWindow GetActiveWindow()
		{
			WorkbookWindow window = ActiveMdiChild as WorkbookWindow;
			if (window == null || ((IWorkbookView)window).IsClosed())
			{
				return null;
			}
			return window;
		}

		private IApplicationWindow GetActiveView()
		{
			WorkbookWindow window = GetActiveWindow();
			return (window == null) ? null : window.GetView();
		}

		/// <summary>
		/// The system places and sizes the window; its window state is the one the last active
		/// window saved.
		/// </summary>
		private void OpenWindow(IWorkbook workbook)
		{
			WorkbookWindow window = new WorkbookWindow(this, workbook);
			window.StartPosition = FormStartPosition.WindowsDefaultBounds;
			window.WindowState = Properties.Settings.Default.WorkbookWindowWindowState;
			window.Show();
		}

		/// <summary>
		/// Closes the windows whose workbook was closed.
		/// </summary>
		private void CloseEmptyWindows()
		{
			foreach (Form child in MdiChildren)
			{
				IWorkbookView window = child as WorkbookWindow;
				if (window != null && !window.IsClosed() && window.ExposeActiveWorkbook() == null)
				{
					window.Close();
				}
			}
		}

		/// <summary>
		/// A workbook that was opened from or saved to a file goes to the top of the recent files.
		/// </summary>
		private void AddRecentFile(IWorkbook workbook)
		{
			string fileName = workbook.FullName;
			if (!string.IsNullOrEmpty(fileName) && Path.IsPathRooted(fileName))
			{
				recentFiles.AddFile(fileName);
				recentFiles.UpdateMenu(true);
			}
		}

		private void UpdateMenus()
		{
			bool hasWindow = GetActiveWindow() != null;
			foreach (ToolStripItem item in windowItems)
			{
				item.Enabled = hasWindow;
			}
			recentFiles.UpdateMenu(true);
			ShowUndoState();
		}

		private void ShowUndoState()
		{
			SpreadsheetGear.Commands.CommandManager commandManager = uiManager.GetCommandManager();
			foreach (ToolStripItem item in undoItems)
			{
				item.Enabled = commandManager.CanUndo;
			}
			foreach (ToolStripItem item in redoItems)
			{
				item.Enabled = commandManager.CanRedo;
			}
		}

		#region IWorkbookForm

		/// <summary>
		/// The dialogs of the active window's view; none while no window is active.
		/// </summary>
		IShapeHost IWorkbookForm.GetShapeHost()
		{
			IApplicationWindow view = GetActiveView();
			return (view == null) ? null : view.GetShapeHost();
		}

		/// <summary>
		/// Activates the window of the view that became the set's active view.
		/// </summary>
		void IWorkbookForm.Attach(IApplicationWindow view)
		{
			foreach (Form child in MdiChildren)
			{
				WorkbookWindow window = child as WorkbookWindow;
				if (window != null && window.GetView() == view)
				{
					if (ActiveMdiChild != window)
					{
						window.Activate();
					}
					break;
				}
			}
			UpdateMenus();
		}

		void IWorkbookForm.UpdateMenus()
		{
			UpdateMenus();
		}

		void IWorkbookForm.InvalidateUndo()
		{
			undoChanged = true;
		}

		void IWorkbookForm.RemoveRecentFile(string fileName)
		{
			recentFiles.RemoveFile(fileName);
			recentFiles.UpdateMenu(true);
		}

		void IWorkbookForm.SetStatusText(string value)
		{
			statusLabel.Text = value;
		}

		/// <summary>
		/// An added workbook gets a window (once the designer is loaded; before, OnLoad opens them
		/// all). The windows of a closed workbook are closed after the event, since one of them may
		/// be the window whose closing closed the workbook. A saved workbook may have a new name.
		/// </summary>
		void IWorkbookForm.OnHostChanged(object sender, HostEventArgs e)
		{
			switch (e.GetKind())
			{
				case EventKind.const_9:
					AddRecentFile(e.GetWorkbook());
					if (IsHandleCreated)
					{
						OpenWindow(e.GetWorkbook());
					}
					break;
				case EventKind.const_11:
					if (IsHandleCreated)
					{
						BeginInvoke(new MethodInvoker(CloseEmptyWindows));
					}
					break;
				case EventKind.const_12:
					AddRecentFile(e.GetWorkbook());
					InvalidateWindows();
					ValidateWindows();
					break;
			}
		}

		void IWorkbookForm.ValidateUndo()
		{
			if (undoChanged)
			{
				undoChanged = false;
				ShowUndoState();
			}
		}

		#endregion

		#region ISynchronizedInvoke

		bool ISynchronizedInvoke.ContainsFocus()
		{
			return ContainsFocus;
		}

		bool ISynchronizedInvoke.IsFocused()
		{
			return Focused;
		}

		bool ISynchronizedInvoke.InvokeRequired
		{
			get { return InvokeRequired; }
		}

		FloatPoint2 ISynchronizedInvoke.GetLocation()
		{
			return new FloatPoint2(Location.X, Location.Y);
		}

		void ISynchronizedInvoke.SetLocation(FloatPoint2 value)
		{
			Location = new Point((int)value.X(), (int)value.Y());
		}

		void ISynchronizedInvoke.BeginInvoke(Delegate method, object[] args)
		{
			BeginInvoke(method, args);
		}

		void ISynchronizedInvoke.Focus()
		{
			Focus();
		}

		#endregion
	}
}
