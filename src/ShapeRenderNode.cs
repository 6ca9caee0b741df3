/*
 * Builds the form-control shape for a shape in this node's sheet view and pane: BuildFillResult
 * uses FormControlShape.CreateCustom, and BuildStrokeResult uses FormControlShape.Create.
 */
using SpreadsheetGear.Shapes;

internal class ShapeRenderNode : CellHitInfo
{
    internal ShapeRenderNode(SheetContext context) : base(context)
    {
    }

    internal override LockableControlShape BuildFillResult(ShapeBase.ShapeContainer container, IShape shape)
    {
        return FormControlShape.CreateCustom(this.GetView().SheetView(), container, shape, this.GetPaneIndex());
    }

    internal override LockableControlShape BuildStrokeResult(ShapeBase.ShapeContainer container, IShape shape)
    {
        return FormControlShape.Create(this.GetView().SheetView(), container, shape, this.GetPaneIndex());
    }
}
