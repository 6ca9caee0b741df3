using System.Drawing;
using SpreadsheetGear.Shapes;

/// <summary>
/// One button of the AutoShape type picker; the picker's current category decides which shape
/// the button's index stands for.
/// </summary>
internal class AutoShapePickerItem : PickerItem
{
	private AutoShapePicker owner;

	internal AutoShapePickerItem(AutoShapePicker owner, int index) : base(index)
	{
		this.owner = owner;
	}

	internal AutoShapeType GetShapeType()
	{
		return owner.GetShapeType(GetIndex());
	}

	internal override string GetDisplayName()
	{
		return ControlHelper.SplitWords(GetShapeType().ToString());
	}

	/// <summary>
	/// Draws the shape's outline, scaled from its unit box into the button. Shapes without a
	/// polygon outline draw as an ellipse.
	/// </summary>
	internal override void DrawContent(Graphics graphics, Rectangle bounds, bool showText, bool enabled)
	{
		Rectangle box = bounds;
		box.Inflate(-4, -4);
		if (box.Width <= 0 || box.Height <= 0)
		{
			return;
		}
		Pen pen = enabled ? SystemPens.WindowText : SystemPens.GrayText;
		FloatPoint[] outline = ShapeHelpers2.GetAutoShapeOutline(GetShapeType());
		if (outline == null)
		{
			graphics.DrawEllipse(pen, box);
			return;
		}
		PointF[] points = new PointF[outline.Length];
		for (int i = 0; i < outline.Length; i++)
		{
			// The unit box runs from -1 to 1 on each axis.
			points[i] = new PointF(box.X + (outline[i].GetX() + 1f) * box.Width / 2f, box.Y + (outline[i].GetY() + 1f) * box.Height / 2f);
		}
		graphics.DrawPolygon(pen, points);
	}
}
