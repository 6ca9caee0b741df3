/*
 * One preset gradient swatch. Its index picks a preset from PresetGradientSource, and its look is
 * rendered once by SpreadsheetGear into a cached bitmap. That bitmap is released on reset or on an
 * index change, and it is rebuilt on the next draw.
 */
using System.Drawing;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal class PresetSwatch : PickerItem
{
    private PresetGradientSource source;
    private Image preview;

    internal PresetSwatch(PresetGradientSource owner, int index)
        : base(index) 
    {
        source = owner;
    }

    internal PresetGradientType GetPreset()
    {
        return PresetGradientSource.GetPresetForIndex(GetIndex());
    }

    internal override string GetDisplayName()
    {
        return ControlHelper.GetPresetName(GetPreset());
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

    internal void SetIndex3(int index)
    {
        // Only a real index change invalidates the cached bitmap.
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
            // Converts pixels to points at 96 DPI, so 40 pixels gives 30 points and the shape
            // matches the swatch bounds.
            double points_Width = bounds.Width * 72d / 96d;
            double points_Height = bounds.Height * 72d / 96d;
            IShape shape = worksheet.Shapes.AddShape(AutoShapeType.Rectangle, 0, 0, 
                points_Width, points_Height);
            shape.Line.Visible = false;
            IShapeFillFormat fillFormat = (IShapeFillFormat)shape.Fill;
            // Unlike the angle swatches, the fill comes solely from the preset and does not depend
            // on any stop list.
            fillFormat.ApplyPreset(GetPreset());
            SpreadsheetGear.Drawing.Image image0 = new SpreadsheetGear.Drawing.Image(shape);
            image0.IsShowTrialWatermark = false;
            preview = image0.GetBitmap();
            // Releases the temporary workbook set once the bitmap has been taken.
            newWorkbook.WorkbookSet.Dispose();
        }
        return preview;
    }
}
