/*
 * Edits the text of a shape inside a session. The nested ShapeEditContext reads the first shape of
 * its editor's ShapeRange to supply text, colours, character format and alignment. Its ApplyLayout
 * measures that shape against its container and writes the placement into the session's change
 * object. ShapeEditor accepts a context in Begin only when the shape is not locked. ProcessInput
 * turns an axis into a ShapeCommand run by the command manager. SetMode reports activity changes
 * and ends the session once the new mode leaves it without state.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal abstract class ShapeEditor : EditSession
{
    internal class ShapeEditContext : EditSession.EditSessionState
    {
        private ShapeEditorBase shapeEditor;

        /// <summary>
        /// A null text means editing starts from the shape's current characters.
        /// </summary>
        internal ShapeEditContext(EditSession session, ActiveSheetInfo sheetInfo, ShapeEditorBase editor, DataType dataType, EditMode mode, string text) : base(session, sheetInfo)
        {
            // This must be assigned before the null check below, because GetShape reaches the
            // shape range through GetSheet, which returns this field.
            this.shapeEditor = editor;
            if (text == null)
            {
                text = this.GetShape().TextFrame.Characters.Text;
            }
            this.SetMode(dataType);
            this.SetState(mode);
            this.SetText(text);
        }

        internal override Color GetFillColor()
        {
            return ColorPalette.GetFillColor(this.GetShape().Fill);
        }

        internal override Color GetLineColor()
        {
            return ColorPalette.GetLineColor(this.GetShape().Line);
        }

        internal override Color GetFontColor()
        {
            return ColorPalette.GetFontColor(this.GetTextFrame().Characters.Font);
        }

        internal override CellFormat GetFormat()
        {
            return ((CharacterRange)this.GetTextFrame().Characters).FirstFormat();
        }

        /// <summary>
        /// Folds the frame's alignment into three values: Distributed becomes Center, and any value
        /// outside the listed cases becomes Left.
        /// </summary>
        internal HAlign GetHorizontalAlign()
        {
            switch (this.GetTextFrame().HorizontalAlignment)
            {
            case HAlign.Left:
                return HAlign.Left;
            case HAlign.Center:
            case HAlign.Distributed:
                return HAlign.Center;
            case HAlign.Right:
                return HAlign.Right;
            default:
                return HAlign.Left;
            }
        }

        /// <summary>
        /// Same folding as the horizontal case: Distributed becomes Center, and unlisted values
        /// become Top.
        /// </summary>
        internal VAlign GetVerticalAlign()
        {
            switch (this.GetTextFrame().VerticalAlignment)
            {
            case VAlign.Top:
                return VAlign.Top;
            case VAlign.Center:
            case VAlign.Distributed:
                return VAlign.Center;
            case VAlign.Bottom:
                return VAlign.Bottom;
            default:
                return VAlign.Top;
            }
        }

        /// <summary>
        /// Only the locked flag reported by the host decides the result, so a locked shape is
        /// refused even if it is not protected.
        /// </summary>
        internal override bool IsEditable()
        {
            bool isProtected;
            bool isLocked;
            this.GetSheet().ShapeHost().GetLockState(this.GetShape(), out isProtected, out isLocked);
            return !isLocked;
        }

        /// <summary>
        /// Returns null when the editor has no shape range, and otherwise the shape at index 0. The
        /// text and colour getters above dereference the result without a check.
        /// </summary>
        internal IShape GetShape()
        {
            IShapeRange shapeRange = this.GetSheet().ShapeRange();
            if (shapeRange == null)
            {
                return null;
            }
            return shapeRange[0];
        }

        internal ShapeEditorBase GetSheet()
        {
            return this.shapeEditor;
        }

        internal ITextFrame GetTextFrame()
        {
            return this.GetShape().TextFrame;
        }

        /// <summary>
        /// A null result means there is no shape. ProcessInput treats that as Down and leaves edit
        /// mode.
        /// </summary>
        internal ShapeCommands.ShapeCommand CreateCommand(Axis axis)
        {
            IShape shape = this.GetShape();
            if (shape != null)
            {
                return new ShapeCommands.ShapeCommand(shape, base.GetChange(), axis);
            }
            return null;
        }

        /// <summary>
        /// After this, GetSheet returns null, so any later call that goes through the shape throws.
        /// </summary>
        internal override void Detach()
        {
            base.Detach();
            this.shapeEditor = null;
        }

        /// <summary>
        /// Worked case: bounds (10,20)-(110,60) with inset give left 12, top 21, width 98, height
        /// 39. Clip (0,0)-(100,50) gives a visible area of 12,21, 88 by 29. Stamp receives
        /// (0,0,98,39). With layout false, only the bounds are reset.
        /// </summary>
        internal EditSnapshot ApplyLayout(bool layout, bool inset)
        {
            base.GetChange().ResetBounds();
            if (layout)
            {
                this.Flush();
                ViewMetrics metrics = this.BeginLayout();
                try
                {
                    ShapeBase shapeBase = this.GetSheet().FindShapeContext(this.GetShape());
                    if (shapeBase != null)
                    {
                        HAlign hAlign = this.GetHorizontalAlign();
                        VAlign vAlign = this.GetVerticalAlign();
                        IntRectangle clip = new IntRectangle(shapeBase.GetContainer().GetBoundsLeft(), shapeBase.GetContainer().GetBoundsTop(), shapeBase.GetContainer().GetBoundsRight(), shapeBase.GetContainer().GetBoundsBottom());
                        IntRectangle bounds = shapeBase.GetBounds();
                        int clipLeft = clip.GetX();
                        int clipTop = clip.GetY();
                        int clipRight = clip.GetRight();
                        int clipBottom = clip.GetBottom();
                        int left = bounds.GetX();
                        int top = bounds.GetY();
                        if (inset)
                        {
                            left += 2;
                            top++;
                        }
                        int right = bounds.GetRight();
                        int bottom = bounds.GetBottom();
                        int width = right - left;
                        int height = bottom - top;
                        // Bounds are cleared again after Flush and BeginLayout, right before the
                        // width limit that DrawShape measures with is set.
                        base.GetChange().ResetBounds();
                        base.GetChange().set_WidthLimit(width);
                        metrics.DrawShape(base.GetChange());
                        int visibleLeft = Math.Max(clipLeft, left);
                        int visibleTop = Math.Max(clipTop, top);
                        int visibleRight = Math.Min(clipRight, right);
                        int visibleBottom = Math.Min(clipBottom, bottom);
                        int w = visibleRight - visibleLeft;
                        int h = visibleBottom - visibleTop;
                        // x and y are zero unless the shape starts before the clip edge. For
                        // example, left -5 against clipLeft 0 gives x = -5, the offset of the full
                        // shape from the visible area.
                        int x = Math.Min(0, left - clipLeft);
                        int y = Math.Min(0, top - clipTop);
                        int width_ = width;
                        int height_ = height;
                        base.GetChange().Place(visibleLeft, visibleTop, w, h);
                        base.GetChange().Stamp(new IntRectangle(x, y, width_, height_));
                        base.GetChange().set_HorizontalAlign(hAlign);
                        base.GetChange().set_VerticalAlign(vAlign);
                    }
                }
                finally
                {
                    // EndLayout and Discard run even when layout throws, which keeps them paired
                    // with Flush and BeginLayout.
                    this.EndLayout();
                    this.Discard();
                }
            }
            return base.GetChange();
        }

        /// <summary>
        /// Pairs with EndLayout: ApplyLayout takes metrics here and refreshes the host in its
        /// finally block.
        /// </summary>
        internal ViewMetrics BeginLayout()
        {
            return this.GetSheet().ShapeLayout();
        }

        internal void EndLayout()
        {
            this.GetSheet().RefreshHost();
        }

        /// <summary>
        /// The character buffer filled by ColorPalette is not passed back; callers get only the
        /// runs.
        /// </summary>
        internal override void GetRuns(out CharBuffer.TextRun[] textRuns)
        {
            CharBuffer buffer;
            ColorPalette.GetTextRuns(this.GetTextFrame(), out buffer, out textRuns);
        }
    }

    internal ShapeEditor(CellEditController controller) : base(controller)
    {
    }

    /// <summary>
    /// The current session must be a ShapeEditContext, or the cast throws InvalidCastException.
    /// </summary>
    internal ShapeEditor.ShapeEditContext GetShapeContext()
    {
        return (ShapeEditor.ShapeEditContext)this.GetSession();
    }

    /// <summary>
    /// Comment shapes get a dashed style. Every other shape type, AutoShape included, gets solid.
    /// </summary>
    internal override LineStyle3 GetMode()
    {
        switch (this.GetShapeContext().GetShape().Type)
        {
        case ShapeType.AutoShape:
            return LineStyle3.Solid;
        case ShapeType.Comment:
            return LineStyle3.Dashed;
        default:
            return LineStyle3.Solid;
        }
    }

    /// <summary>
    /// The session is stored before SetMode, because SetMode may call GetSession().ReportChange. A
    /// locked shape shows an error and leaves the session unset.
    /// </summary>
    internal override bool Begin(EditSession.EditSessionState state)
    {
        if (state.IsEditable())
        {
            this.SetSession(state);
            this.SetMode(EditMode.Edit);
            this.Show();
            return true;
        }
        this.GetOwner().ShowEditError("Locked shapes cannot be modified when protection is enabled.");
        return false;
    }

    /// <summary>
    /// Always succeeds. Switching to Ready runs ResetControl and may end the session through
    /// SetMode.
    /// </summary>
    internal override bool Finish(EditOptions options)
    {
        this.SetMode(EditMode.Ready);
        return true;
    }

    internal override Direction ProcessInput(Axis axis, EditOptions options)
    {
        // When Force is set, exceptions are not displayed, and a failed command reports Down
        // rather than Right.
        bool silent = (options & EditOptions.Force) != 0;
        // Outcomes: command executed gives Left; command failed with Force gives Down; command
        // failed without Force gives Right; no shape gives Down. Right is the only result that
        // keeps the current mode.
        Direction result = Direction.Right;
        ShapeCommands.ShapeCommand command = this.GetShapeContext().CreateCommand(axis);
        if (command != null)
        {
            command.DisplayException = !silent;
            if (this.GetCommandManager().Execute(command))
            {
                result = Direction.Left;
            }
            else if (silent)
            {
                result = Direction.Down;
            }
        }
        else
        {
            result = Direction.Down;
        }
        if (result != Direction.Right)
        {
            this.SetMode(EditMode.Ready);
        }
        return result;
    }

    /// <summary>
    /// Only Tab and Escape are handled. They are forwarded to the host view's key handler and then
    /// marked through WriteAdvanced and WriteTertiary. Other keys pass through untouched.
    /// </summary>
    internal override void HandleEvent1(object sender, OptionsState e)
    {
        Key key = e.ReadMode();
        if (key == Key.Tab || key == Key.Escape)
        {
            // LockHost and UnlockHost bracket the forwarding of the key, and the finally block
            // ensures UnlockHost runs even if forwarding throws.
            this.LockHost();
            try
            {
                this.GetHostView().GetKeyHandler().Dispatch(e);
                e.WriteAdvanced(true);
                e.WriteTertiary(true);
            }
            finally
            {
                this.UnlockHost();
            }
        }
    }

    /// <summary>
    /// Marks Tab and Escape the same way as HandleEvent1, but without forwarding them to the host.
    /// </summary>
    internal override void HandleEvent3(object sender, OptionsState e)
    {
        Key key = e.ReadMode();
        if (key == Key.Tab || key == Key.Escape)
        {
            e.WriteTertiary(true);
            e.WriteAdvanced(true);
        }
    }

    /// <summary>
    /// Setting the current mode again does nothing, so no reset, report or end happens twice.
    /// </summary>
    private void SetMode(EditMode mode)
    {
        if (this.editMode != mode)
        {
            // The activity state is captured before the change, so ReportChange fires only when the
            // switch actually changes it.
            bool wasActive = base.HasState();
            switch (this.editMode = mode)
            {
            case EditMode.Ready:
                this.ResetControl();
                break;
            }
            if (wasActive != base.HasState())
            {
                this.GetSession().ReportChange();
            }
            // The session ends whenever the new mode leaves no state, even though the mode field
            // keeps the new value.
            if (!base.HasState())
            {
                this.End();
                return;
            }
        }
    }
}
