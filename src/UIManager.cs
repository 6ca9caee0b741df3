using SpreadsheetGear.Shapes;

/// <summary>
/// A host of a workbook set that supplies its own controls for unlocked form-control shapes.
/// </summary>
internal abstract class UIManager
{
	/// <summary>
	/// The control to show for the shape, or null to show the built-in one.
	/// </summary>
	internal abstract object GetCustomControl(IShape shape);
}
