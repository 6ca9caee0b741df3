/*
 * Draws the tracking line for a chart shape on the owning WorkbookView and leaves all other
 * behavior to ChartShapeBase.
 */
using System.Drawing.Drawing2D;




class ChartShapeRenderer: ChartShapeBase
{
    internal ChartShapeRenderer(SheetInputHandler inputHandler, SheetContext context)
        : base(inputHandler, context)
    {
    }
    protected override void ApplyLayout(GridPoint clientBounds, GridPoint hotSpotClientBounds)
    {
        // The line runs from the client bounds point to the hot-spot point.
        ControlHelper.DrawTrackLine(this.OwnerView, clientBounds, hotSpotClientBounds);
    }
    private SpreadsheetGear.Windows.Forms.WorkbookView OwnerView
    {
        // The explicit cast throws InvalidCastException if the lock manager is some other type.
        get { return (SpreadsheetGear.Windows.Forms.WorkbookView)base.GetLockManager(); }
    }
}
