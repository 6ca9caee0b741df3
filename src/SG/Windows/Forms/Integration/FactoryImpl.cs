/*
 * Backs the reflective factory with Windows Forms. It finds edit sessions and owner windows in the
 * control tree, shows the save, password and about dialogs, and opens or reuses the workbook
 * designer, focusing the sheet or workbook that was asked for. The services reach the workbook
 * set, the command manager and the host through the stored context.
 */
using SpreadsheetGear;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Windows.Forms;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace SG.Windows.Forms.Integration;

/// <summary>
/// Windows Forms implementation of the dialog and designer services used by a workbook set context,
/// the type that IntegrationFactory.Create loads by name. Initialize must be called before any
/// member that reaches the owner, or those members fail on a null owner.
/// </summary>
internal class FactoryImpl : IntegrationFactory
{
	/// <summary>
	/// This is the context set by Initialize, and GetOwner, GetCommandManager and GetWorkbookSet
	/// all read it.
	/// </summary>
	private WorkbookSetContext owner;

	internal override void Initialize(WorkbookSetContext context)
	{
		owner = context;
	}

	/// <summary>
	/// Runs once before this type is first used, and registers each of the listed dialog and
	/// explorer types with EventRegistry.
	/// </summary>
	static FactoryImpl()
	{
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.AboutDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.AutoFilterCustomDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.AutoFilterDateDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.AutoFilterTop10Dialog));
		EventRegistry.RegisterType(typeof(AutoShapeDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.ColumnWidthDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.DataSeriesDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.DeleteCellsDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.FindReplaceDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.GoalSeekDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.GotoDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.GroupDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.InsertCellsDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.OptionsDialog));
		EventRegistry.RegisterType(typeof(PasswordDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.PasteSpecialDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.RowHeightDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.StandardWidthDialog));
		EventRegistry.RegisterType(typeof(TrialDialog));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.UngroupDialog));
		EventRegistry.RegisterType(typeof(RangeExplorer));
		EventRegistry.RegisterType(typeof(ChartExplorer));
		EventRegistry.RegisterType(typeof(ShapeExplorer));
		EventRegistry.RegisterType(typeof(RENNOTIA.Windows.Forms.SortExplorer));
		EventRegistry.RegisterType(typeof(WorkbookExplorer));
	}

	internal override IEditSession FindHostControl(object target)
	{
		// Only the direct children of the target are checked, and the first match in Controls
		// order wins. Otherwise the search moves to the parent, and it returns null at the top,
		// where Parent is null, or when the target is not a Control.
		Control control = target as Control;
		if (control != null)
		{
			Control.ControlCollection controls = control.Controls;
			for (int i = 0; i < controls.Count; i++)
			{
				Control child = controls[i];
				if (child is IEditSession)
				{
					return (IEditSession)child;
				}
			}
			return FindHostControl(control.Parent);
		}
		return null;
	}

	internal override IntRectangle GetPrimaryScreenBounds()
	{
		// These are the full primary screen bounds, including any area the taskbar covers.
		System.Drawing.Rectangle bounds = Screen.PrimaryScreen.Bounds;
		return new IntRectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
	}

	internal override object GetOwnerWindow(object target)
	{
		// A null target gives null. A control resolves to its top-level control, or to itself when
		// it has none. Any other IWin32Window is used as it is, and anything else goes to the data
		// store holder, where a result that is not an IWin32Window becomes null.
		IWin32Window result = null;
		if (target != null)
		{
			Control control = target as Control;
			if (control != null)
			{
				result = control.TopLevelControl;
				if (result == null)
				{
					result = control;
				}
			}
			else
			{
				result = (target as IWin32Window);
				if (result == null)
				{
					result = (GetOwner().GetDataStoreHolder().GetOwnerWindow(target) as IWin32Window);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Creates the view that a designer window hosts for a workbook: a WorkbookView, which is both
	/// the window and the control.
	/// </summary>
	internal override void CreateDesigner(Pattern2 controlType, bool flag, IWorkbook workbook, out IApplicationWindow window, out object control)
	{
		WorkbookView view = new WorkbookView(workbook);
		window = view;
		control = view;
	}

	internal override ShapeKind PromptSaveWorkbook(WorkbookHolder holder)
	{
		IWorkbook workbook = holder.ReadWorkbook();
		string name = workbook.Name;
		FileFormat fileFormat = workbook.FileFormat;
		// OnSaveFileOk expects this holder in the dialog's Tag.
		return (ShapeKind)ControlHelper.ShowSaveFileDialog(OnSaveFileOk, name, fileFormat, holder);
	}

	/// <summary>
	/// Runs when the user confirms a file in the save dialog. The chosen filter index is mapped to
	/// a file format and the save runs through the command manager; if the command reports failure,
	/// cancelling keeps the dialog open so that another name or format can be picked.
	/// </summary>
	private void OnSaveFileOk(object sender, CancelEventArgs e)
	{
		SaveFileDialog dialog = (SaveFileDialog)sender;
		WorkbookHolder holder = (WorkbookHolder)dialog.Tag;
		IWorkbook workbook = holder.ReadWorkbook();
		FileFormat fileFormat = CommonHelpers.FromFormatCode(dialog.FilterIndex);
		string fileName = dialog.FileName;
		bool changed = holder.ReadChanged();
		Command command = new WorkbookCommand.SaveWorkbookCommand(workbook, fileFormat, fileName, changed);
		if (!GetCommandManager().Execute(command))
		{
			e.Cancel = true;
		}
	}

	internal override bool ShowAboutDialog(object ownerWindow)
	{
		RENNOTIA.Windows.Forms.AboutDialog dialog = new RENNOTIA.Windows.Forms.AboutDialog(GetWorkbookSet());
		// Returns true only when the dialog closes with OK.
		return ControlHelper.ShowModal(GetOwner(), ownerWindow, dialog) == DialogResult.OK;
	}

	internal override ShapeKind ShowInputDialog(PasswordRequestHandler handler, string prompt, bool confirm, out string value)
	{
		// The dialog is shown with no owner window. After it closes, the result and the text are
		// read before Release, and value is null when the dialog holds no value.
		PasswordDialog dialog = new PasswordDialog();
		dialog.SetPrompt(prompt);
		dialog.SetConfirmationRequired(confirm);
		dialog.SetPasswordHandler(handler);
		ControlHelper.ShowModal(GetOwner(), null, dialog);
		ShapeKind result = dialog.GetResult();
		value = (dialog.HasValue() ? dialog.GetValue() : null);
		dialog.Release();
		return result;
	}

	internal override IWorkbookForm ShowWorkbookDesigner(IApplicationWindow window, object ownerWindow, object target, bool modal = false, bool showInTaskbar = true, bool reserved = false)
	{
		// A designer that the host already has is reused as it is. A new one is made only when
		// there is none, and it is shown modal or modeless according to the modal flag.
		WorkbookDesigner designer = (WorkbookDesigner)(object)GetOwner().GetHost();
		if (designer == null)
		{
			designer = new WorkbookDesigner(GetWorkbookSet());
			designer.ControlType = window.GetControlType();
			IWin32Window parent = ownerWindow as IWin32Window;
			if (modal)
			{
				if (designer.ShowInTaskbar != showInTaskbar)
				{
					designer.ShowInTaskbar = showInTaskbar;
				}
				if (parent == null)
				{
					designer.ShowDialog();
				}
				else
				{
					designer.ShowDialog(parent);
				}
				// A modal designer returns only after it closes, so in that case no sheet or
				// workbook is focused.
				return designer;
			}
			if (parent == null)
			{
				designer.Show();
			}
			else
			{
				designer.Show(parent);
			}
		}
		IWorkbookView view = null;
		if (target is ISheet)
		{
			bool flag = true;
			ISheet sheet = target as ISheet;
			// For a hidden sheet the user is asked first, and flag becomes false unless the reply
			// is Button, in which case nothing is focused. For a visible sheet the assignment is
			// skipped and flag stays true.
			if (sheet.Visible == SpreadsheetGear.SheetVisibility.Hidden && (flag = GetOwner().PromptUser("The sheet will be unhidden in order to display it in the Workbook Designer.", ResolveMode.Exact) == ShapeKind.Button))
			{
				sheet.Visible = SpreadsheetGear.SheetVisibility.Visible;
			}
			if (flag)
			{
				// The first designer window whose active workbook holds the sheet gets that
				// sheet's tab selected and becomes the view to activate.
				System.Collections.Generic.List<IWorkbookView> windows = designer.GetWindows(sheet.Workbook);
				for (int num = 0; num < windows.Count; num++)
				{
					IWorkbookView candidate = windows[num];
					if (candidate.ExposeActiveWorkbook().Sheets.Contains(sheet))
					{
						candidate.ExposeView().GetWorkbookTabs().SetSheetSelected(sheet, true);
						view = candidate;
						break;
					}
				}
			}
		}
		else if (target is IWorkbook)
		{
			view = designer.GetFirstWindow(target as IWorkbook);
		}
		// The designer is brought forward before the view, and only when a matching view was
		// found.
		if (view != null)
		{
			designer.Activate();
			view.Activate();
		}
		return designer;
	}

	internal IWorkbookForm LoadDesignerFromBase64(string data)
	{
		// This sets designer mode on WorkbookContext as a whole, before anything is loaded.
		WorkbookContext.IsDesignerMode = true;
		IWorkbookSet workbookSet = Factory.GetWorkbookSet(CultureInfo.CurrentCulture);
		SpreadsheetGear.ComponentModel.WorkbookSetContainer workbookSetContainer = new SpreadsheetGear.ComponentModel.WorkbookSetContainer(workbookSet);
		// The new set stays locked while the Base64 data is read, and the finally block releases
		// the lock even if reading throws.
		workbookSet.GetLock();
		try
		{
			workbookSetContainer.ReadFromBase64String(data);
		}
		finally
		{
			workbookSet.ReleaseLock();
		}
		WorkbookDesigner designer = new WorkbookDesigner(workbookSet);
		// The designer is shown modal and kept off the taskbar, and it is returned only after it
		// closes.
		designer.ControlType = Pattern2.Dot;
		designer.ShowInTaskbar = false;
		designer.ShowDialog();
		return designer;
	}

	private CommandManager GetCommandManager()
	{
		return GetOwner().GetCommandManager();
	}

	private WorkbookSetContext GetOwner()
	{
		return owner;
	}

	private IWorkbookSet GetWorkbookSet()
	{
		return GetOwner().GetWorkbookSet();
	}
}
