/*
 * Commands that each add one kind of drawing object to a sheet's shape collection: an AutoShape, a
 * chart, a form control, a line, a picture or a text box. The abstract base takes the IShapes
 * collection, passes its sheet's workbook to the Command base, and exposes the collection through
 * GetShapes. Each subclass only stores its placement arguments in the constructor. The insertion
 * happens in Execute, and the created shape is kept so a caller can read it afterwards. Every
 * subclass reports CommandUndoSupport.None.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Charts;

internal abstract class InsertShapeCommand : Command
{
    /// <summary>
    /// The constructor reads shapes.Sheet.Workbook for the base call, so a null collection throws
    /// before this field is ever assigned.
    /// </summary>
    private IShapes shapes;

    internal InsertShapeCommand(IShapes shapes)
: base(shapes.Sheet.Workbook)
{
    this.shapes = shapes;
}

[System.Runtime.CompilerServices.SpecialName]
protected IShapes GetShapes()
{
    return this.shapes;
}

internal class InsertAutoShapeCommand : InsertShapeCommand
{
    /// <summary>
    /// Null until Execute has run; after that it holds the shape that AddShape returned, which
    /// InsertedShape hands back.
    /// </summary>
    private IShape insertedShape;

    private AutoShapeType autoShapeType;

    private double left;

    private double top;

    private double width;

    private double height;

    internal InsertAutoShapeCommand(IShapes shapes, AutoShapeType autoShapeType, double left, double top, double width, double height)
: base(shapes)
{
    this.autoShapeType = autoShapeType;
    this.left = left;
    this.top = top;
    this.width = width;
    this.height = height;
}

public override string DisplayText
{
get
{
return "Insert AutoShape";
}
}

[System.Runtime.CompilerServices.SpecialName]
internal IShape InsertedShape()
{
    return this.insertedShape;
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.None;
}
}

/// <summary>
/// Only Execute touches the sheet; building the command leaves the collection unchanged.
/// </summary>
protected override bool Execute()
{
this.insertedShape = this.GetShapes().AddShape(this.autoShapeType, this.left, this.top, this.width, this.height);
return true;
}
}

internal class InsertChartCommand : InsertShapeCommand
{
private ChartType chartType;

private IRange sourceRange;

private IShape chartShape;

private double left;

private double top;

private double width;

private double height;

internal InsertChartCommand(IShapes shapes, IRange sourceRange, ChartType chartType, double left, double top, double width, double height)
: base(shapes)
{
    this.sourceRange = sourceRange;
    this.chartType = chartType;
    this.left = left;
    this.top = top;
    this.width = width;
    this.height = height;
}

public override string DisplayText
{
get
{
return "Insert Chart";
}
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.None;
}
}

/// <summary>
/// Reads Chart through ChartShape, so calling this before Execute dereferences a null shape and
/// throws a NullReferenceException.
/// </summary>
[System.Runtime.CompilerServices.SpecialName]
internal IChart Chart()
{
    return this.ChartShape().Chart;
}

[System.Runtime.CompilerServices.SpecialName]
internal IShape ChartShape()
{
    return this.chartShape;
}

protected override bool Execute()
{
// Checked before AddChart, so if this throws, no chart shape has been added to the sheet yet.
CommonHelpers.ThrowIfMultipleAreas(this.sourceRange);
this.chartShape = this.GetShapes().AddChart(this.left, this.top, this.width, this.height);
// The new chart is configured in a fixed order: type first, then source data with the chosen
// orientation, then page setup.
IChart chart = this.chartShape.Chart;
chart.ChartType = this.chartType;
// Series run along the longer dimension. A 10-row by 2-column range has RowCount 10 > ColumnCount
// 2, so it plots by columns. A 3-by-3 or wider range plots by rows, so ties go to rows.
RowCol plotBy;
if (this.sourceRange.RowCount > this.sourceRange.ColumnCount)
{
plotBy = RowCol.Columns;
}
else
{
plotBy = RowCol.Rows;
}
chart.SetSourceData(this.sourceRange, plotBy);
chart.PageSetup.Orientation = PageOrientation.Landscape;
return true;
}
}

internal class InsertFormControlCommand : InsertShapeCommand
{
private IShape insertedShape;

private FormControlType formControlType;

private double left;

private double top;

private double width;

private double height;

internal InsertFormControlCommand(IShapes shapes, FormControlType formControlType, double left, double top, double width, double height)
: base(shapes)
{
    this.formControlType = formControlType;
    this.left = left;
    this.top = top;
    this.width = width;
    this.height = height;
}

public override string DisplayText
{
get
{
return "Insert Control";
}
}

[System.Runtime.CompilerServices.SpecialName]
internal IShape InsertedShape()
{
    return this.insertedShape;
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.None;
}
}

protected override bool Execute()
{
this.insertedShape = this.GetShapes().AddFormControl(this.formControlType, this.left, this.top, this.width, this.height);
return true;
}
}

internal class InsertLineCommand : InsertShapeCommand
{
private IShape insertedShape;

private double beginX;

private double beginY;

private double endX;

private double endY;

internal InsertLineCommand(IShapes shapes, double beginX, double beginY, double endX, double endY)
: base(shapes)
{
    this.beginX = beginX;
    this.beginY = beginY;
    this.endX = endX;
    this.endY = endY;
}

public override string DisplayText
{
get
{
return "Insert Line";
}
}

[System.Runtime.CompilerServices.SpecialName]
internal IShape InsertedShape()
{
    return this.insertedShape;
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.None;
}
}

protected override bool Execute()
{
// The line is given by its two end points rather than by a bounding box, and they are passed to
// AddLine unchanged.
this.insertedShape = this.GetShapes().AddLine(this.beginX, this.beginY, this.endX, this.endY);
return true;
}
}

internal class InsertPictureCommand : InsertShapeCommand
{
    private IShape insertedShape;

    /// <summary>
    /// Passed to AddPicture as given; the file is read during Execute, not when the command is
    /// built.
    /// </summary>
    private string fileName;

    private double left;

    private double top;

    private double width;

    private double height;

    /// <summary>
    /// Passes zero width and height, which makes UseImageSize true, so Execute sizes the shape from
    /// the image itself.
    /// </summary>
    internal InsertPictureCommand(IShapes shapes, string fileName, double left, double top)
: this(shapes, fileName, left, top, 0.0, 0.0)
{
}

internal InsertPictureCommand(IShapes shapes, string fileName, double left, double top, double width, double height)
: base(shapes)
{
    this.fileName = fileName;
    this.left = left;
    this.top = top;
    this.width = width;
    this.height = height;
}

public override string DisplayText
{
get
{
return "Insert Picture";
}
}

[System.Runtime.CompilerServices.SpecialName]
internal IShape InsertedShape()
{
    return this.insertedShape;
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.None;
}
}

protected override bool Execute()
{
    try
    {
        this.insertedShape = this.GetShapes().AddPicture(this.fileName, this.left, this.top, this.width, this.height);
        // When either requested dimension is zero or negative, both dimensions are recomputed from
        // the image's pixel size and resolution.
        if (this.UseImageSize())
        {
            // The pixel size and dpi are read through the worksheet viewport's GetPictureCrop,
            // using the picture format of the shape that was just added.
            float pixelWidth, pixelHeight, dpiX, dpiY;
            (this.insertedShape as DrawingTypes.ShapeImpl).Worksheet.GetViewport().GetPictureCrop(this.insertedShape.PictureFormat, out pixelWidth, out pixelHeight, out dpiX, out dpiY);
            // Points are pixels × 72 / dpi, so a 192-pixel-high image at 96 dpi becomes 144
            // points. The 0.5-point floor stops a zero pixel size from giving a zero-size shape.
            this.insertedShape.Height = System.Math.Max(pixelHeight * 72.0 / dpiY, 0.5);
            this.insertedShape.Width = System.Math.Max(pixelWidth * 72.0 / dpiX, 0.5);
        }
    }
    catch (OutOfMemoryException)
    {
        // An OutOfMemoryException raised while adding or measuring the picture reaches the caller
        // as this invalid-format message instead.
        throw new Exception("The file does not have a valid image format.");
    }
    return true;
}

[System.Runtime.CompilerServices.SpecialName]
private bool UseImageSize()
{
    // Both dimensions are tested together. A width of 200 with a height of 0 still takes this
    // path, so the 200 is discarded and both sides come from the image.
    return this.width <= 0.0 || this.height <= 0.0;
}
}

internal class InsertTextBoxCommand : InsertShapeCommand
{
private IShape insertedShape;

private double left;

private double top;

private double width;

private double height;

internal InsertTextBoxCommand(IShapes shapes, double left, double top, double width, double height)
: base(shapes)
{
    this.left = left;
    this.top = top;
    this.width = width;
    this.height = height;
}

public override string DisplayText
{
get
{
return "Insert TextBox";
}
}

[System.Runtime.CompilerServices.SpecialName]
internal IShape InsertedShape()
{
    return this.insertedShape;
}

public override CommandUndoSupport UndoSupport
{
get
{
return CommandUndoSupport.None;
}
}

protected override bool Execute()
{
// The text box is added empty at the given bounds; its text is not set by this command.
this.insertedShape = this.GetShapes().AddTextBox(this.left, this.top, this.width, this.height);
return true;
}
}
}
