using System.Windows.Forms;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Windows.Forms;

/// <summary>
/// The dialog service of a workbook view: message boxes owned by the view, and the save prompt,
/// password prompt, About box and Workbook Designer of the integration factory. Prompt results are
/// the dialog results (ShapeKind follows DialogResult, ResolveMode MessageBoxButtons).
/// </summary>
internal class ViewDialogService : IShapeHost
{
	private readonly WorkbookView view;

	internal ViewDialogService(WorkbookView view)
	{
		this.view = view;
	}

	/// <summary>
	/// The size, in points, that a new form control of the type gets: the default size of the
	/// Windows Forms control that shows it.
	/// </summary>
	void IShapeHost.GetControlSize(FormControlType controlType, out double width, out double height)
	{
		using (Control control = CreateControl(controlType))
		using (System.Drawing.Graphics graphics = view.CreateGraphics())
		{
			width = control.Width * 72.0 / graphics.DpiX;
			height = control.Height * 72.0 / graphics.DpiY;
		}
	}

	ShapeKind IShapeHost.ApplyStyle(WorkbookHolder holder)
	{
		return GetFactory().PromptSaveWorkbook(holder);
	}

	void IShapeHost.Commit()
	{
		GetFactory().ShowAboutDialog(view);
	}

	ShapeKind IShapeHost.ResolveName(string name, ResolveMode mode)
	{
		return (ShapeKind)MessageBox.Show(view, name, CommonHelpers.ProductName, (MessageBoxButtons)mode);
	}

	void IShapeHost.Remove(string name)
	{
		MessageBox.Show(view, name, CommonHelpers.ProductName);
	}

	/// <summary>
	/// The answer is also kept on the exception, where the validating command reads it.
	/// </summary>
	ShapeKind IShapeHost.HandleError(DataValidationException exception)
	{
		ShapeKind result = (ShapeKind)MessageBox.Show(view, exception.Message, exception.GetCaption(), (MessageBoxButtons)exception.GetButtons(), (MessageBoxIcon)exception.GetIcon(), (MessageBoxDefaultButton)exception.GetPromptKind());
		exception.SetConfirmResult(result);
		return result;
	}

	ShapeKind IShapeHost.Invoke(PasswordRequestHandler handler, string text, bool option, out string result)
	{
		return GetFactory().ShowInputDialog(handler, text, option, out result);
	}

	IWorkbookForm IShapeHost.Wrap(object value)
	{
		return GetFactory().ShowWorkbookDesigner(view, view, value);
	}

	IWorkbookForm IShapeHost.WrapPair(object first, object second)
	{
		return GetFactory().ShowWorkbookDesigner(view, first, second);
	}

	private IntegrationFactory GetFactory()
	{
		return ((IApplicationWindow)view).GetWorkbookSetContext().GetDataStoreHolder();
	}

	private static Control CreateControl(FormControlType controlType)
	{
		switch (controlType)
		{
			case FormControlType.CheckBox:
				return new CheckBox();
			case FormControlType.DropDown:
				return new ComboBox();
			case FormControlType.GroupBox:
				return new GroupBox();
			case FormControlType.Label:
				return new Label();
			case FormControlType.ListBox:
				return new ListBox();
			case FormControlType.OptionButton:
				return new RadioButton();
			case FormControlType.ScrollBar:
				return new VScrollBar();
			case FormControlType.Spinner:
				return new NumericUpDown();
			default:
				return new Button();
		}
	}
}
