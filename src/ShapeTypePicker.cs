using System;
using System.Drawing;
using SpreadsheetGear.Shapes;

/// <summary>
/// Picker of an AutoShape type from the twelve shapes of the current category.
/// </summary>
internal class ShapeTypePicker : PickerControl<AutoShapePickerItem>
{
	public ShapeTypePicker()
	{
	}

	internal override PickerGrid<AutoShapePickerItem> CreateProvider()
	{
		return new AutoShapePicker();
	}

	/// <summary>
	/// Rectangle when nothing is selected.
	/// </summary>
	internal AutoShapeType GetSelectedShapeType()
	{
		AutoShapePickerItem item = GetSelectedItem();
		if (item == null)
		{
			return AutoShapeType.Rectangle;
		}
		return item.GetShapeType();
	}

	/// <summary>
	/// A type that the current category does not show leaves nothing selected.
	/// </summary>
	internal void SelectShapeType(AutoShapeType shapeType)
	{
		ApplySelection(item => item.GetShapeType() == shapeType);
	}

	protected override Size DefaultSize
	{
		get { return AutoShapePicker.PickerSize; }
	}
}
