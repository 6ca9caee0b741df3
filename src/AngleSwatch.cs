/*
 * One swatch in the direction grid. Its index gives its angle or preset position, and its look is
 * a gradient rendered by SpreadsheetGear and cached as a bitmap. The owning source supplies the
 * style, mode and stops. The cached bitmap is dropped on reset, on an index change or when the
 * source releases previews, and it is rebuilt on the next draw.
 */
using System.Drawing;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal class AngleSwatch : PickerItem
{
    private AngleGradientSource source;
    /// <summary>
    /// Cached rendering; null until the swatch is first drawn and again after DisposePreview.
    /// </summary>
    private Image preview;

    internal AngleSwatch(AngleGradientSource owner, int index)
        : base(index) 
    {
        source = owner;
    }

    internal double GetAngle()
    {
        return AngleGradientSource.GetAngleForIndex(GetIndex());
    }

    internal FillFormat2.PresetPosition GetDirection()
    {
        return AngleGradientSource.GetDirectionForIndex(GetIndex());
    }

    internal Gate GetStyle()
    {
        return source.GetStyle();
    }

    internal override string GetDisplayName()
    {
        switch (GetStyle())
        {
            case Gate.Open:
                return ControlHelper.GetPositionName(GetDirection());
            default:
                return ControlHelper.GetAngleName(GetAngle());
        }
    }

    internal override void ResetState()
    {
        DisposePreview();
        base.ResetState();
    }

    internal void DisposePreview()
    {
        if (preview != null)
        {
            preview.Dispose();
            preview = null;
        }
    }

    internal void SetIndex2(int index)
    {
        // Only a real index change invalidates the bitmap; setting the same index again keeps it.
        if (GetIndex() != index)
        {
            SetIndex(index);
            DisposePreview();
        }
    }

    internal override void DrawContent(Graphics graphics, Rectangle bounds, bool isHovered, bool isChecked)
    {
        graphics.DrawImage(CreateGradiantImage(graphics, bounds), bounds);
        DrawOutline(graphics, bounds, isHovered, isChecked);
    }

    private Image CreateGradiantImage(Graphics graphics, Rectangle bounds)
    {
        if (preview == null) 
        {
            IWorkbook newWorkbook = Factory.GetWorkbook();
            IWorksheet worksheet = newWorkbook.Worksheets[0];
            // Converts pixels to points at 96 DPI: a 40-pixel bound becomes 40 * 72 / 96 = 30
            // points.
            double pointsWidth = bounds.Width * 72d / 96d;
            double pointsHeight = bounds.Height * 72d / 96d;
            IShape shape = worksheet.Shapes.AddShape(AutoShapeType.Rectangle, 
                0, 0, pointsWidth, pointsHeight);
            shape.Line.Visible = false;
            IShapeFillFormat fillFormat = (IShapeFillFormat)shape.Fill;
            FillFormat2.PresetPosition direction;
            double value;
            // Open style varies the preset position and uses a fixed value of 90; every other
            // style uses the Default position with this swatch's angle.
            switch (GetStyle())
            {
                case Gate.Open:
                    direction = GetDirection();
                    value = 90;
                    break;
                default:
                    direction = FillFormat2.PresetPosition.Default;
                    value = GetAngle();
                    break;
            }
            fillFormat.ApplyGradientStops(source.GetMode(), 
                direction, value, source.GetStops());
            SpreadsheetGear.Drawing.Image image0 = new SpreadsheetGear.Drawing.Image(shape);
            image0.IsShowTrialWatermark = false;
            preview = image0.GetBitmap();
            // The temporary workbook set is released once the bitmap has been taken, so only the
            // bitmap is kept.
            newWorkbook.WorkbookSet.Dispose();
        }
        return preview;
    }
}
