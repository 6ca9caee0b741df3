/*
 * Works with SpreadsheetGear shapes: returns a form control's size through out width and height,
 * maps styles, names, validation errors and password prompts to a ShapeKind, removes shapes by
 * name, commits changes, and wraps one or two objects as an IWorkbookForm.
 */
using System.Runtime;
using SpreadsheetGear.Shapes;

internal interface IShapeHost
{
	void GetControlSize(FormControlType controlType, out double width, out double height);

	ShapeKind ApplyStyle(WorkbookHolder holder);

	void Commit();

	ShapeKind ResolveName(string name, ResolveMode mode);

	void Remove(string name);

	ShapeKind HandleError(DataValidationException exception);

	ShapeKind Invoke(PasswordRequestHandler handler, string text, bool option, out string result);

	IWorkbookForm Wrap(object value);

	IWorkbookForm WrapPair(object first, object second);
}
