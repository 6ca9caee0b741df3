/*
 * Hit-tests a pointer position against the sheet's shapes and keeps the shape found, plus whether
 * it came from GetShapeAt, to pick a cursor and to act on a press. CanHandle sets that state, so
 * it must run before the other members, which dereference the stored shape. A press does one of
 * three things: it starts text editing of a comment or text box, it applies a selection step to
 * the top-level shape and may hand off to the layer's selection tool, or it only opens the shape
 * explorer. Release commits the layer's selection.
 */
using System;

internal abstract class ChartHandle : ThresholdDragTool
{
    /// <summary>
    /// Replaced on every CanHandle call and null when nothing was hit; the getters below use it
    /// without a null check.
    /// </summary>
    private ShapeBase currentShape;
    /// <summary>
    /// True only when the last CanHandle found the shape through GetShapeAt rather than HitTest.
    /// </summary>
    private bool onAdjustHandle;

    internal ChartHandle(SheetInputHandler handler, ShapeEditorBase editor) : base(handler, editor)
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal override bool IsSuspended()
    {
        return this.IsShapeSelected();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal SpreadsheetGear.Shapes.IShape GetShape()
    {
        return this.GetCurrentWrapper().GetShape();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal ShapeBase GetCurrentWrapper()
    {
        return this.currentShape;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsEditableText()
    {
        SpreadsheetGear.Shapes.ShapeType shapeType = this.currentShape.GetShapeType();
        // Only Comment and TextBox shapes qualify, and only while IsVisibleCached is false; every
        // other shape type gives false.
        return ((shapeType == SpreadsheetGear.Shapes.ShapeType.Comment) || (shapeType == SpreadsheetGear.Shapes.ShapeType.TextBox)) && !this.currentShape.IsVisibleCached();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsShapeSelected()
    {
        return this.currentShape.IsReadOnly();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal SpreadsheetGear.Shapes.IShape GetNativeShape()
    {
        return this.currentShape.GetTopLevelShape();
    }

    internal override CursorKind GetDefaultResult(SlotLayout slot)
    {
        // The adjust-handle check comes first, so a text shape hit on a handle still shows the
        // const_5 cursor.
        if (this.onAdjustHandle)
        {
            return CursorKind.const_5;
        }
        if (this.IsEditableText())
        {
            return CursorKind.Text;
        }
        return CursorKind.Move;
    }

    internal override bool CanHandle(SlotLayout slot)
    {
        // The flag is reset on every hit test so a previous adjust-handle hit does not carry over.
        // GetShapeAt is checked before HitTest. A hit there switches to the const_5 cursor and
        // rules out text editing.
        this.onAdjustHandle = false;
        this.currentShape = this.GetShapeItem().GetShapeAt(slot.ReadOffsetX(), slot.ReadOffsetY());
        if (this.currentShape != null)
        {
            this.onAdjustHandle = true;
        }
        else
        {
            this.currentShape = this.GetShapeItem().HitTest(slot.ReadOffsetX(), slot.ReadOffsetY());
        }
        return this.currentShape != null;
    }

    internal override void TryGetChildTool(SlotLayout slot, out InteractionTool nextTool)
    {
        base.TryGetChildTool(slot, out nextTool);
        if (!this.IsSelectionActive() && !this.IsInEditMode())
        {
            return;
        }
        // Both refreshes run before any decision reads the shape, and the finally block repeats
        // UpdateVisibility on every exit, including the early returns.
        this.GetCurrentWrapper().RefreshFromShape();
        this.GetCurrentWrapper().UpdateVisibility();
        try
        {
            // Text editing needs all of these: the pointer is not on an adjust handle, the sheet
            // is not read-only, the range is not locked and a selection is active. A false
            // CanEnterEdit stops it before anything is selected.
            if ((!this.onAdjustHandle && !this.IsSheetReadOnly()) && (!this.IsRangeLocked() && this.IsSelectionActive()) && this.IsEditableText())
            {
                if (!this.GetRangeInfo().CanEnterEdit())
                {
                    return;
                }
                // On this path the plain shape, not the top-level one, gets step One with no
                // permission, and the selection is committed before BeginEdit.
                this.GetShapeContainer().RefreshSelection();
                this.GetLayer().ApplySelectionStep(this.GetShape(), Count2.One, Permission.NonePermission, Targets.Cells | Targets.Shapes);
                this.GetLayer().CommitSelection();
                this.GetRangeInfo().BeginEdit(DataType.Boolean);
                return;
            }
            // When the layout is dirty nothing more happens, and nextTool stays as the base call
            // set it.
            if (!this.GetCurrentWrapper().IsLayoutDirty())
            {
                if (!this.GetRangeInfo().CanEnterEdit())
                {
                    return;
                }
                this.GetShapeContainer().RefreshSelection();
                // Index 2 never applies a selection step; at most it opens the shape explorer.
                if (slot.ReadFirstIndex() == 2)
                {
                    if (this.IsSelectionActive() && this.GetLockManager().AllowShapeExplorer)
                    {
                        this.FindNamedRange("ShapeExplorer");
                    }
                    return;
                }
                // With a selection active on a writable, unlocked sheet, the step is One unless
                // IsShapeSelected is true. On a read-only or locked sheet it is Three with Write
                // permission if IsShapeSelected is true, else Two. With no active selection it is
                // One unless IsShapeSelected is true. Zero skips ApplySelectionStep.
                Count2 step = Count2.Zero;
                Permission permission = Permission.NonePermission;
                if (this.IsSelectionActive())
                {
                    if (!this.IsSheetReadOnly() && !this.IsRangeLocked())
                    {
                        if (!this.IsShapeSelected())
                        {
                            step = Count2.One;
                        }
                    }
                    else if (this.IsShapeSelected())
                    {
                        step = Count2.Three;
                        permission = Permission.Write;
                    }
                    else
                    {
                        step = Count2.Two;
                    }
                }
                else if (!this.IsShapeSelected())
                {
                    step = Count2.One;
                }
                if (step != Count2.Zero)
                {
                    this.GetLayer().ApplySelectionStep(this.GetNativeShape(), step, permission, Targets.Cells | Targets.Shapes);
                }
                if (this.IsInEditMode())
                {
                    this.GetLayer().CommitSelection();
                }
                // Handing off needs the same writable, unlocked, active-selection conditions, and
                // the selection tool gets this tool as its parent.
                if (this.IsSelectionActive() && (!this.IsSheetReadOnly() && !this.IsRangeLocked()))
                {
                    InteractionTool selectionTool = this.GetLayer().SelectionHandle();
                    selectionTool.SetParentTool(this);
                    nextTool = selectionTool;
                }
            }
        }
        finally
        {
            this.GetCurrentWrapper().UpdateVisibility();
        }
    }

    internal override void TryGetNextTool(SlotLayout slot, out InteractionTool nextTool)
    {
        base.TryGetNextTool(slot, out nextTool);
        // The slot is marked enabled only when CommitSelection reports true.
        if (this.GetLayer().CommitSelection())
        {
            slot.WriteEnabled(true);
        }
    }
}
