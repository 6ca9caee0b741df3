/*
 * Turns pointer events on an unselected shape into shape actions that the owning WorkbookView
 * fires. Pointer-down reports Click and pointer-up reports DoubleClick, and in both cases
 * ChartHandle's handling runs first.
 */
using System.Drawing.Drawing2D;
using SpreadsheetGear.Windows.Forms;

class ShapeClickHandler : ChartHandle
{
    internal ShapeClickHandler(SheetInputHandler inputHandler, ShapeEditorBase editor)
        : base(inputHandler, editor)
    {

    }
    internal override void OnPointerDown(SlotLayout point)
    {
        // The base call comes before the selection check, so the check sees any state the base
        // handling left behind.
        base.OnPointerDown(point);
        // A selected shape raises no action.
        if (!this.IsShapeSelected())
        {
            this.RaiseShapeAction(ShapeActionType.Click);
        }
    }
    internal override void OnPointerUp(SlotLayout point)
    {
        base.OnPointerUp(point);
        if (!this.IsShapeSelected())
        {
            this.RaiseShapeAction(ShapeActionType.DoubleClick);
        }
    }

    private void RaiseShapeAction(ShapeActionType actionType)
    {
        this.OwnerView.FireShapeAction(this.GetShape(), actionType, null);
    }
    private WorkbookView OwnerView
    {
        // The explicit cast throws InvalidCastException if the lock manager is not a WorkbookView.
        get { return (WorkbookView)base.GetLockManager(); }
    }
}
