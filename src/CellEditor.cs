/*
 * Runs in-cell editing for a worksheet grid. A RangeEditor session captures the selection and
 * active cell when it is built, and serves that cell's colours, alignment, rich-text runs and
 * protection state. Its ComputeAlignedContent sizes and places the edit box, growing it over
 * neighbouring cells so the text fits. The outer CellEditor drives the session lifecycle through
 * host events: Begin raises the begin-edit event, ProcessInput raises the end-edit event and runs
 * an edit command, and Finish raises the cancel-edit event. Every mode switch goes through
 * ChangeMode, which resets the FormulaEditor or starts a point-mode reference edit. FormulaEditor
 * writes text back through UpdateText.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

/// <summary>
/// Shares the editMode field across all of its methods. Every mode transition goes through
/// ChangeMode, and the active RangeEditor session is reached through GetRangeEditor.
/// </summary>
internal abstract class CellEditor : EditSession, FormulaEditor.IFormulaTextSink
{
    /// <summary>
    /// Per-session state tied to one SheetContext. The target range and cell are fixed in the
    /// constructor and cleared again by Detach.
    /// </summary>
    internal class RangeEditor : EditSession.EditSessionState
    {
        /// <summary>
        /// Context that opened the session. It supplies the panes for layout and receives the host
        /// notifications sent from Begin and Finish.
        /// </summary>
        private SheetContext cellOwner;

        /// <summary>
        /// Selection at the time the session started. It is passed with the target cell to the
        /// end-edit and cancel-edit events and to the edit command.
        /// </summary>
        private IRange targetRange;

        /// <summary>
        /// Active cell at the time the session started. Every formatting, alignment and protection
        /// read is made against this cell.
        /// </summary>
        private IRange targetCell;

        /// <summary>
        /// Set for percent-formatted cells. SetChange clears it once it has appended a '%' or once
        /// the text already contains one.
        /// </summary>
        private bool percentFlag;

        /// <summary>
        /// Set together with percentFlag and never cleared in this class. HandleEvent2 reads it to
        /// step the caret over a trailing '%'.
        /// </summary>
        private bool keepFormat;

        [SpecialName]
        internal IRange GetTargetCell()
        {
            return this.targetCell;
        }

        [SpecialName]
        internal override Color GetFillColor()
        {
            Color result;
            // Uses the cell's interior colour only when it is fully opaque (alpha 255). Any partly
            // or fully transparent interior falls back to the window background colour.
            if ((result = ColorPalette.GetInteriorColor(this.GetTargetCell().Interior)).A != 255)
            {
                result = SystemColors.Window;
            }
            return result;
        }

        [SpecialName]
        internal override Color GetLineColor()
        {
            return Colors.Empty;
        }

        [SpecialName]
        internal override Color GetFontColor()
        {
            return ColorPalette.GetFontColor(this.GetTargetCell().Font);
        }

        [SpecialName]
        internal override CellFormat GetFormat()
        {
            return RangeHelper.GetCellInfo(this.GetTargetCell()).Font();
        }

        /// <summary>
        /// Reduces the cell's alignment to Left, Center or Right horizontally and Top, Center or
        /// Bottom vertically. While formulas are displayed, the horizontal value stays Left.
        /// Example: a general-aligned cell holding 42 gives Right, and a Justify cell gives Left
        /// with wrap forced on.
        /// </summary>
        internal void GetAlignment(out HAlign horizontal, out VAlign vertical, out bool wrap)
        {
            horizontal = HAlign.Left;
            vertical = this.GetTargetCell().VerticalAlignment;
            wrap = this.GetTargetCell().WrapText;
            if (!this.GetWindowInfo().DisplayFormulas)
            {
                horizontal = this.GetTargetCell().HorizontalAlignment;
                // The zero enum value is resolved from the cell's value rather than used directly.
                if (horizontal == 0)
                {
                    SpreadsheetGear.Advanced.Cells.IValue value = RangeHelper.GetCellValue(this.GetTargetCell());
                    // Empty cells (null value) and formula cells align left.
                    if (value == null || value.HasFormula)
                    {
                        horizontal = HAlign.Left;
                    }
                    else
                    {
                        switch (value.Type)
                        {
                            case SpreadsheetGear.Advanced.Cells.ValueType.Number:
                                horizontal = HAlign.Right;
                                break;
                            case SpreadsheetGear.Advanced.Cells.ValueType.Logical:
                            case SpreadsheetGear.Advanced.Cells.ValueType.Error:
                                horizontal = HAlign.Center;
                                break;
                            default:
                                horizontal = HAlign.Left;
                                break;
                        }
                    }
                }
            }
            // Collapses every horizontal value to three. CenterAcrossSelection and Distributed
            // become Center, and Justify becomes Left but forces wrapping.
            switch (horizontal)
            {
                case HAlign.Right:
                    horizontal = HAlign.Right;
                    break;
                default:
                    horizontal = HAlign.Left;
                    break;
                case HAlign.Justify:
                    horizontal = HAlign.Left;
                    wrap = true;
                    break;
                case HAlign.Center:
                case HAlign.CenterAcrossSelection:
                case HAlign.Distributed:
                    horizontal = HAlign.Center;
                    break;
            }
            // Keeps Bottom, maps Center and Distributed to Center, and maps every other value to
            // Top.
            switch (vertical)
            {
                case VAlign.Bottom:
                    vertical = VAlign.Bottom;
                    break;
                default:
                    vertical = VAlign.Top;
                    break;
                case VAlign.Center:
                case VAlign.Distributed:
                    vertical = VAlign.Center;
                    break;
            }
        }

        internal override void GetRuns(out CharBuffer.TextRun[] runs)
        {
            IRange range = this.GetTargetCell();
            // Gets the rich-text runs through the sheet view. That view is the worksheet cast to
            // Worksheet2, so it is null when the worksheet is another type.
            ColorPalette.GetRunsForRange(this.GetSheetView(), range.Row, range.Column, out runs);
        }

        [SpecialName]
        internal override bool IsEditable()
        {
            // Editing is refused only when the sheet protects its contents and the cell is locked.
            // Begin checks this before raising any event.
            return !this.GetWorksheet().ProtectContents || !this.GetTargetCell().Locked;
        }

        [SpecialName]
        internal bool GetPercentFlag()
        {
            return this.percentFlag;
        }

        [SpecialName]
        internal void SetPercentFlag(bool value)
        {
            this.percentFlag = value;
        }

        [SpecialName]
        internal bool GetKeepFormat()
        {
            return this.keepFormat;
        }

        [SpecialName]
        internal void SetKeepFormat(bool value)
        {
            this.keepFormat = value;
        }

        [SpecialName]
        internal IRange GetTargetRange()
        {
            return this.targetRange;
        }

        [SpecialName]
        internal IWorksheet GetWorksheet()
        {
            return this.GetBook().GetWorksheet();
        }

        [SpecialName]
        internal Worksheet2 GetSheetView()
        {
            // The 'as' cast yields null when the worksheet is not a Worksheet2.
            return this.GetWorksheet() as Worksheet2;
        }

        [SpecialName]
        internal SheetContext GetCellOwner()
        {
            return this.cellOwner;
        }

        [SpecialName]
        internal IWorksheetWindowInfo GetWindowInfo()
        {
            return this.GetBook().GetWorksheetWindowInfo();
        }

        /// <summary>
        /// Bundles the selection, the active cell, the final text and the commit axis into one
        /// request. The current change's formatting is attached as rich-text runs so the command
        /// applies both the text and its runs.
        /// </summary>
        internal RangeCommands.CommandRequest CreateEditRequest(Axis axis, string text)
        {
            RangeCommands.CommandRequest request = new RangeCommands.CommandRequest(this.GetTargetRange(), this.GetTargetCell(), text, axis);
            request.SetRichTextRuns(this.GetChange().get_Formatting());
            return request;
        }

        internal override void Detach()
        {
            // The base detach runs first, then the sheet references are dropped so a detached
            // state holds none of them.
            base.Detach();
            this.cellOwner = null;
            this.targetRange = null;
            this.targetCell = null;
        }

        /// <summary>
        /// Computes where the edit box sits and where the text sits inside it, and stores both on
        /// the change. When layout is false, or when the merge area's top-left cell is not visible,
        /// the change is returned with only its bounds reset.
        /// </summary>
        internal EditSnapshot ComputeAlignedContent(bool layout)
        {
            this.GetChange().ResetBounds();
            if (layout)
            {
                this.Flush();
                ViewMetrics metrics = this.BeginUpdate();
                try
                {
                    SheetContext owner = this.GetCellOwner();
                    IRange range = this.GetTargetCell().MergeArea;
                    // Chooses the pane that shows the top-left cell of the merge area, so merged
                    // cells are laid out as one block.
                    CellHitInfo hitInfo = owner.Panes().SelectPane(range.Row, range.Column, ScrollAlignment.const_2, true);
                    GridLayout grid = hitInfo.GetRangeView();
                    CellRange cells = RangeHelper.ToCellRect(range);
                    if (grid.IsVisible(cells.Top(), cells.FirstColumn(), cells.Top(), cells.FirstColumn()))
                    {
                        IntRectangle bounds = grid.GetRangeBounds(cells, true);
                        int left = bounds.GetX();
                        int top = bounds.GetY();
                        int right = bounds.GetRight();
                        int bottom = bounds.GetBottom();
                        HAlign hAlign;
                        VAlign vAlign;
                        bool wrap;
                        this.GetAlignment(out hAlign, out vAlign, out wrap);
                        // Sets growth limits. Wrapped text cannot grow left of the cell, while
                        // unwrapped text may reach the grid's left edge. The right limit is
                        // likewise the cell or grid edge, capped by hitInfo.GetViewportLastRow().
                        // The bottom limit is the smaller of the grid bottom and the viewport
                        // bottom edge.
                        int minLeft = wrap ? left : grid.GetLeft();
                        int minTop = grid.GetTop();
                        int maxRight = Math.Min(wrap ? right : grid.GetRight(), hitInfo.GetViewportLastRow());
                        int maxBottom = Math.Min(grid.GetBottom(), hitInfo.GetViewportBottomEdge());
                        left = Math.Max(left, minLeft);
                        top = Math.Max(top, minTop);
                        right = Math.Min(right, maxRight);
                        bottom = Math.Min(bottom, maxBottom);
                        int width = right - left;
                        int height = bottom - top;
                        int center = (left + right) / 2;
                        int textX;
                        int textWidth;
                        // textX and textWidth describe the text area relative to the left edge.
                        // For Center, span is the smaller free margin, so growth is symmetric.
                        // Example: left=100, right=160, minLeft=0, maxRight=400 gives span=100,
                        // textX=-100, textWidth=260. For Right, text may extend left back to
                        // minLeft. For Left, text may extend right up to maxRight.
                        switch (hAlign)
                        {
                            case HAlign.Center:
                                {
                                    int span = Math.Min(left - minLeft, maxRight - right);
                                    minLeft = left - span;
                                    maxRight = right + span;
                                    textX = minLeft - left;
                                    textWidth = maxRight - minLeft;
                                    break;
                                }
                            case HAlign.Right:
                                textX = minLeft - left;
                                textWidth = right - minLeft;
                                break;
                            default:
                                textX = 0;
                                textWidth = maxRight - left;
                                break;
                        }
                        // First measurement pass, unoutlined and without a width limit. It records
                        // get_Left as plainHeight and get_Right as plainExtent.
                        this.GetChange().ResetBounds();
                        this.GetChange().set_IsOutlined(false);
                        metrics.DrawShape(this.GetChange());
                        int plainHeight = (int)this.GetChange().get_Left();
                        double plainExtent = this.GetChange().get_Right();
                        // Second pass with the width limit and outlining on. Its get_LeftLimit
                        // gives textExtent and get_Left gives textHeight. Outlining then stays on
                        // only if this pass's get_Right exceeds plainExtent.
                        this.GetChange().ResetBounds();
                        this.GetChange().set_WidthLimit(textWidth);
                        this.GetChange().set_IsOutlined(true);
                        metrics.DrawShape(this.GetChange());
                        int textExtent = (int)this.GetChange().get_LeftLimit();
                        int textHeight = (int)this.GetChange().get_Left();
                        this.GetChange().set_IsOutlined((this.GetChange().get_Right() > plainExtent));
                        bool fits;
                        // Wrapped text fits when its height is within the cell height. Unwrapped
                        // text fits when the width limit did not change its height.
                        if (wrap)
                        {
                            fits = (textHeight <= height);
                        }
                        else
                        {
                            fits = (plainHeight == textHeight);
                        }
                        int offsetY;
                        // Vertical offset from the matching measured height. Example: a height of
                        // 40 with a text height of 16 gives 12 for Center and 24 for Bottom.
                        // Unwrapped text may get a negative offset; wrapped text is clamped to 0
                        // so it never starts above the cell.
                        switch (vAlign)
                        {
                            case VAlign.Center:
                                offsetY = (height - (wrap ? textHeight : plainHeight)) / 2;
                                break;
                            case VAlign.Bottom:
                                offsetY = height - (wrap ? textHeight : plainHeight);
                                break;
                            default:
                                offsetY = 0;
                                break;
                        }
                        if (wrap)
                        {
                            offsetY = Math.Max(offsetY, 0);
                        }
                        int textHeightAvailable = maxBottom - top - offsetY;
                        if (!wrap)
                        {
                            // Unwrapped text that starts above the cell pulls the range up to the
                            // row holding textTop. The difference is added to offsetY so the text
                            // keeps its screen position. Example: top=200, offsetY=-10, and a row
                            // starting at 180 give top=180 and offsetY=10.
                            int textTop = top + offsetY;
                            if (top > textTop)
                            {
                                CellPosition cell = grid.GetCellAt(left, textTop);
                                cells.Top(cell.Row());
                                IntRectangle expanded = grid.GetRangeBounds(cells, true);
                                offsetY += top - expanded.GetY();
                                top = expanded.GetY();
                                bottom = expanded.GetBottom();
                            }
                        }
                        int textBottom = top + offsetY + textHeight;
                        // Extends the range down to the row that contains the text's bottom edge,
                        // then re-reads top and bottom from the expanded bounds.
                        if (bottom < textBottom)
                        {
                            CellPosition cell = grid.GetCellAt(left, textBottom);
                            cells.Bottom(cell.Row());
                            IntRectangle expanded = grid.GetRangeBounds(cells, true);
                            top = expanded.GetY();
                            bottom = expanded.GetBottom();
                        }
                        // Unwrapped text spills over neighbouring columns. Center expands to the
                        // columns under both ends of a textExtent-wide span, then keeps the
                        // smaller half-width so the box stays centred. Right moves the first
                        // column left, and Left moves the last column right.
                        if (!wrap)
                        {
                            switch (hAlign)
                            {
                                case HAlign.Center:
                                    {
                                        int half = textExtent / 2;
                                        int spanLeft = center - half;
                                        int spanRight = center + half;
                                        if (left > spanLeft || right < spanRight)
                                        {
                                            CellPosition first = grid.GetCellAt(spanLeft, top);
                                            CellPosition last = grid.GetCellAt(spanRight, top);
                                            cells.FirstColumn(first.Column());
                                            cells.LastColumn(last.Column());
                                            IntRectangle expanded = grid.GetRangeBounds(cells, true);
                                            int expandedLeft = Math.Max(expanded.GetX(), minLeft);
                                            int expandedRight = Math.Min(expanded.GetRight(), maxRight);
                                            int halfWidth = Math.Min(center - expandedLeft, expandedRight - center);
                                            left = center - halfWidth;
                                            right = center + halfWidth;
                                            textX = minLeft - left;
                                        }
                                        break;
                                    }
                                case HAlign.Right:
                                    {
                                        int textLeft = right - textExtent;
                                        if (left > textLeft)
                                        {
                                            cells.FirstColumn(grid.GetCellAt(textLeft, top).Column());
                                            IntRectangle expanded = grid.GetRangeBounds(cells, true);
                                            left = expanded.GetX();
                                            right = expanded.GetRight();
                                            textX = minLeft - left;
                                        }
                                        break;
                                    }
                                default:
                                    {
                                        int textRight = left + textExtent;
                                        if (right < textRight)
                                        {
                                            CellPosition cell = grid.GetCellAt(textRight, top);
                                            cells.LastColumn(cell.Column());
                                            IntRectangle expanded = grid.GetRangeBounds(cells, true);
                                            left = expanded.GetX();
                                            right = expanded.GetRight();
                                        }
                                        break;
                                    }
                            }
                        }
                        // Clamps again to the limits, because the expansions above may have
                        // reached past them.
                        left = Math.Max(left, minLeft);
                        top = Math.Max(top, minTop);
                        right = Math.Min(right, maxRight);
                        bottom = Math.Min(bottom, maxBottom);
                        width = right - left;
                        height = bottom - top;
                        // When the text fits, it fills the whole box with no offset. Otherwise the
                        // reported vertical alignment becomes Top while the computed offsetY is
                        // kept.
                        if (fits)
                        {
                            offsetY = 0;
                            textHeightAvailable = height;
                        }
                        else
                        {
                            vAlign = VAlign.Top;
                        }
                        // Clamping can leave right < left or bottom < top, so negative sizes are
                        // raised to zero before use.
                        width = Math.Max(0, width);
                        height = Math.Max(0, height);
                        textWidth = Math.Max(0, textWidth);
                        textHeightAvailable = Math.Max(0, textHeightAvailable);
                        // Place sets the outer box. Stamp sets the text rectangle relative to that
                        // box.
                        this.GetChange().Place(left, top, width, height);
                        this.GetChange().Stamp(new IntRectangle(textX, offsetY, textWidth, textHeightAvailable));
                        this.GetChange().set_HorizontalAlign(hAlign);
                        this.GetChange().set_VerticalAlign(vAlign);
                    }
                }
                finally
                {
                    // Each BeginUpdate needs a matching EndUpdate. This runs, along with Discard,
                    // even if layout throws.
                    this.EndUpdate();
                    this.Discard();
                }
            }
            return this.GetChange();
        }

        /// <summary>
        /// Attaches the host window info and this session's sheet window info to the book settings,
        /// and returns the metrics used for measuring. EndUpdate clears them.
        /// </summary>
        internal ViewMetrics BeginUpdate()
        {
            return this.GetBookSettings().AttachWindowInfo(this.GetHost().GetWindowInfo(), this.GetWindowInfo());
        }

        internal void EndUpdate()
        {
            this.GetBookSettings().ClearWindowInfo();
        }

        /// <summary>
        /// Marks the session as a formula when the text starts with '+', '-' or '='. For percent
        /// cells, the first numeric entry gets a '%' appended to its first style run. Example:
        /// typing "5" yields "5%" with the caret after the 5.
        /// </summary>
        internal override void SetChange(EditSnapshot snapshot)
        {
            string text = snapshot.get_Content();
            base.SetFormula(text.Length > 0 && this.IsFormulaStart(text[0]));
            if (this.GetPercentFlag())
            {
                int length = text.Length;
                if (text.IndexOf('%') >= 0)
                {
                    // Text that already contains a '%' turns the auto-suffix off for the rest of
                    // the session.
                    this.SetPercentFlag(false);
                }
                else if (!this.GetOwner().HasActiveSession() || this.GetEditor().GetStyle().SelectionStart == length)
                {
                    double number;
                    if (double.TryParse(text, out number))
                    {
                        EditSnapshot percentSnapshot = new EditSnapshot();
                        percentSnapshot.MergeRangeFrom(snapshot);
                        CellStyle style = percentSnapshot.get_Formatting().First;
                        style.Text = style.Text + "%";
                        // Puts the caret at the original length, just before the added '%', so
                        // further digits land in front of it.
                        percentSnapshot.SetCaretOffset(length);
                        snapshot = percentSnapshot;
                        this.SetPercentFlag(false);
                    }
                }
            }
            base.SetChange(snapshot);
        }

        private bool IsFormulaStart(char c)
        {
            return c == '+' || c == '-' || c == '=';
        }
        /// <summary>
        /// When no initial value is given, the text comes from the cell's formula, and Enter mode
        /// becomes Edit if that formula is non-empty.
        /// </summary>
        internal RangeEditor(EditSession session, SheetContext owner, DataType dataType, EditMode mode, string value) : base(session, owner.GetSheetInfo())
        {
            this.cellOwner = owner;
            this.targetRange = owner.SelectionRange();
            this.targetCell = owner.ActiveCell();
            if (value == null)
            {
                value = this.targetCell.Formula;
                if (mode == EditMode.Enter && !string.IsNullOrEmpty(value))
                {
                    mode = EditMode.Edit;
                }
            }
            // Percent-formatted cells enable both the auto '%' suffix and the keep-format behavior
            // that is used in HandleEvent2.
            if (this.targetCell.NumberFormatType == SpreadsheetGear.NumberFormatType.Percent)
            {
                this.SetPercentFlag(true);
                this.SetKeepFormat(true);
            }
            this.SetMode(dataType);
            this.SetState(mode);
            this.SetText(value);
        }
    }
    /// <summary>
    /// Created with this editor as its text sink. Reference edits come back through UpdateText.
    /// </summary>
    private FormulaEditor formulaEditor;

    internal CellEditor(CellEditController controller) : base(controller)
    {
        this.formulaEditor = new FormulaEditor(this);
    }

    [SpecialName]
    internal CellEditor.RangeEditor GetRangeEditor()
    {
        // Direct cast: throws if the current session is not a RangeEditor.
        return (CellEditor.RangeEditor)this.GetSession();
    }

    [SpecialName]
    internal override LineStyle3 GetMode()
    {
        return LineStyle3.Dotted;
    }

    [SpecialName]
    internal override bool IsPointing()
    {
        // Pointing means already in point mode, or in Enter mode with the caret right after an
        // operator.
        return this.IsPointMode() || this.IsAfterOperator();
    }

    /// <summary>
    /// Switches to point mode when the caret follows an operator. While in point mode, it hands the
    /// formula editor the host's sheet context as its pending host. Returns whether point mode is
    /// now active.
    /// </summary>
    internal override bool TryPointing()
    {
        if (this.IsAfterOperator())
        {
            this.ChangeMode(EditMode.Point);
        }
        if (this.IsPointMode())
        {
            this.GetFormulaEditor().SetPendingHost(this.PendingFormulaHost());
        }
        return this.IsPointMode();
    }

    /// <summary>
    /// Starts a session only for editable states. The begin-edit handler may rewrite the text,
    /// which is applied only if it changed, and may veto the edit. A locked cell on a protected
    /// sheet shows an error and raises no event.
    /// </summary>
    internal override bool Begin(EditSession.EditSessionState state)
    {
        bool result;
        if (state.IsEditable())
        {
            ((CellEditor.RangeEditor)state).GetCellOwner().NotifyHost(Targets.Cells | Targets.Shapes);
            string text = state.GetChangeText();
            bool valid = state.GetHost().RaiseCellBeginEdit(state.GetMode(), ref text);
            if (!string.Equals(text, state.GetChangeText()))
            {
                state.SetText(text);
            }
            if (valid)
            {
                this.SetSession(state);
                this.ChangeMode(state.GetState());
                this.Show();
                result = true;
            }
            else
            {
                result = false;
            }
        }
        else
        {
            this.GetOwner().ShowEditError("Locked cells cannot be modified when protection is enabled.");
            result = false;
        }
        return result;
    }

    /// <summary>
    /// Cancel path. It raises the cancel-edit event before checking for a state, and with no state
    /// it returns true. Text rewritten by the handler is applied as a new snapshot, with the caret
    /// moved to the end in both editors.
    /// </summary>
    internal override bool Finish(EditOptions options)
    {
        bool force = (options & EditOptions.Force) != 0;
        string text = this.GetSessionText();
        bool valid = this.GetHostView().RaiseCellCancelEdit(this.GetRangeEditor().GetTargetRange(), this.GetRangeEditor().GetTargetCell(), ref text);
        bool result;
        if (!this.HasState())
        {
            result = true;
        }
        else
        {
            if (!string.Equals(text, this.GetSessionText()))
            {
                EditSnapshot snapshot = this.GetRangeEditor().GetChange().CreateNamed(text, false);
                this.ApplyChange(null, snapshot);
                this.SyncEditors();
            }
            // When the handler accepts or Force is set, pending changes are applied with !force.
            // Host cells are notified unless forced, and the mode returns to Ready. Otherwise it
            // returns false and editing continues.
            if (valid || force)
            {
                this.GetSession().ApplyPending(!force);
                if (!force)
                {
                    this.GetRangeEditor().GetCellOwner().NotifyHost(Targets.Cells);
                }
                this.ChangeMode(EditMode.Ready);
                result = true;
            }
            else
            {
                result = false;
            }
        }
        return result;
    }

    /// <summary>
    /// Commit path. The returned Direction acts as an outcome code: Up means there was no state,
    /// and Left means the command succeeded.
    /// </summary>
    internal override Direction ProcessInput(Axis axis, EditOptions options)
    {
        bool force = (options & EditOptions.Force) != 0;
        ITextEditor editor = this.GetStyle();
        string text = this.GetSessionText();
        bool valid = this.GetHostView().RaiseCellEndEdit(this.GetRangeEditor().GetTargetRange(), this.GetRangeEditor().GetTargetCell(), ref text);
        Direction result;
        if (!this.HasState())
        {
            result = Direction.Up;
        }
        else
        {
            if (!string.Equals(text, this.GetSessionText()))
            {
                EditSnapshot snapshot = this.GetRangeEditor().GetChange().CreateNamed(text, false);
                this.ApplyChange(null, snapshot);
                this.SyncEditors();
            }
            // Right, the default, keeps editing with the caret at the end; this covers a handler
            // rejection and other failures. Down ends the edit after a failed command that was
            // forced, no longer owns the session, or got a confirm result of ShapeKind.Checkbox.
            Direction direction = Direction.Right;
            if (valid || force)
            {
                RangeCommands.CommandRequest request = this.GetRangeEditor().CreateEditRequest(axis, text);
                // Forced commits suppress both exception display and error display.
                request.DisplayException = !force;
                request.SetShowErrors(!force);
                if (this.GetCommandManager().Execute(request))
                {
                    direction = Direction.Left;
                }
                else if (force || !this.GetOwner().IsSession(this) || (request.HasValidationException() && request.GetValidationException().GetConfirmResult() == ShapeKind.Checkbox))
                {
                    direction = Direction.Down;
                }
            }
            // The state is checked again after the command runs, and pending changes are applied
            // only if one is still held.
            if (this.HasState())
            {
                this.GetSession().ApplyPending(true);
            }
            switch (direction)
            {
                case Direction.Down:
                case Direction.Left:
                    this.ChangeMode(EditMode.Ready);
                    break;
                case Direction.Right:
                    this.ChangeMode(EditMode.Edit);
                    editor.MoveCaretToEnd();
                    break;
            }
            result = direction;
        }
        return result;
    }

    internal override void ResetControl()
    {
        // Ends the external edit source's edit only while it is editing. ChangeMode calls this on
        // entering Ready.
        if (this.IsEditing())
        {
            this.GetEditSource().EndEdit();
        }
    }

    /// <summary>
    /// Key routing. Enter with ReadPrimary set inserts a line break in place; any other Enter goes
    /// to the host. Space is forwarded only with a modifier while pointing. Arrows, Home and End
    /// are forwarded unless in Edit mode, where they stay in the text. Tab, Escape, PageUp and
    /// PageDown are always forwarded.
    /// </summary>
    internal override void HandleEvent1(object sender, OptionsState e)
    {
        switch (e.ReadMode())
        {
            case Key.F2:
            case Key.F4:
            case Key.F5:
                // F5 reaches HandleFunctionKey too, but only F2 and F4 act there.
                this.HandleFunctionKey(e);
                break;
            case Key.Enter:
                if (e.ReadPrimary())
                {
                    this.GetStyle().InsertLineBreak();
                    e.WriteTertiary(true);
                    e.WriteAdvanced(true);
                    return;
                }
                this.ForwardKey(e);
                return;
            case Key.Space:
                if ((e.ReadSecondary() || e.ReadExtended()) && this.IsPointing())
                {
                    this.ForwardKey(e);
                }
                break;
            case Key.End:
            case Key.Home:
            case Key.Left:
            case Key.Up:
            case Key.Right:
            case Key.Down:
                if (!this.IsEditMode())
                {
                    this.ForwardKey(e);
                }
                break;
            case Key.Tab:
            case Key.Escape:
            case Key.PageUp:
            case Key.PageDown:
                this.ForwardKey(e);
                break;
        }
    }

    internal override void HandleEvent2(object sender, TextState e)
    {
        char c = e.FirstChar();
        // Typing '%' while the caret sits just before a trailing '%' in a keepFormat session sets
        // WriteActive and moves the caret past the existing '%'. Example: text "5%" with the caret
        // at 1 meets every condition.
        if (c == '%')
        {
            this.GetRangeEditor();
            int selectionStart = this.GetStyle().SelectionStart;
            string text = this.GetSessionText();
            int length = text.Length;
            if (length > 0 && selectionStart == length - 1 && text[selectionStart] == '%' && this.GetRangeEditor().GetKeepFormat())
            {
                e.WriteActive(true);
                this.GetStyle().Select(selectionStart + 1, 0);
            }
        }
        // Any typed character leaves point mode and returns to Enter.
        this.LeavePointMode();
    }

    /// <summary>
    /// Sets WriteTertiary and WriteAdvanced for the same keys HandleEvent1 routes. Other keys are
    /// left untouched.
    /// </summary>
    internal override void HandleEvent3(object sender, OptionsState e)
    {
        switch (e.ReadMode())
        {
            case Key.Tab:
            case Key.Enter:
            case Key.Escape:
            case Key.Space:
            case Key.PageUp:
            case Key.PageDown:
            case Key.End:
            case Key.Home:
            case Key.Left:
            case Key.Up:
            case Key.Right:
            case Key.Down:
            case Key.F2:
            case Key.F4:
            case Key.F5:
                e.WriteTertiary(true);
                e.WriteAdvanced(true);
                return;
        }
    }

    internal override void HandleEvent4(object sender, SlotLayout e)
    {
        // Any such event during an active edit switches to Edit mode.
        if (this.HasState())
        {
            this.ChangeMode(EditMode.Edit);
        }
    }

    [SpecialName]
    private FormulaEditor.IFormulaHost PendingFormulaHost()
    {
        return this.GetHost().GetSheetContext();
    }

    [SpecialName]
    private bool IsAfterOperator()
    {
        // True when the nearest operator before the caret sits directly before it; ')' does not
        // count. Example: "=A1+" with the caret at 4 finds '+' at 3, which is true. "=A1)" with
        // the caret at 4 skips ')' and finds '=' at 0, which is false.
        return this.IsEnterMode() && this.GetSession().IsFormula() && this.GetStyle().SelectionStart > 0 && this.FindOperator(this.GetSessionText(), this.GetStyle().SelectionStart, true, false) == this.GetStyle().SelectionStart - 1;
    }

    [SpecialName]
    private FormulaEditor.IFormulaHost ReferenceHost()
    {
        // Returns null when the session is not on the same sheet; otherwise the owning context is
        // the reference host.
        if (!this.IsSameSheet())
        {
            return null;
        }
        return this.GetRangeEditor().GetCellOwner();
    }

    [SpecialName]
    private FormulaEditor GetFormulaEditor()
    {
        return this.formulaEditor;
    }

    private void LeavePointMode()
    {
        if (this.IsPointMode())
        {
            this.ChangeMode(EditMode.Enter);
        }
    }

    private void ForwardKey(OptionsState e)
    {
        // Events are suspended so the routed key does not echo back into this editor. UnlockHost
        // runs even if routing throws.
        this.LockHost();
        // The routing keys go to the host's key handler. Tab, Enter and Escape go to the host
        // view's handler instead.
        try
        {
            switch (e.ReadMode())
            {
                case Key.Space:
                case Key.End:
                case Key.Home:
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                case Key.PageUp:
                case Key.PageDown:
                    this.GetHost().GetKeyHandler().Dispatch(e);
                    break;
                case Key.Tab:
                case Key.Enter:
                case Key.Escape:
                    this.GetHostView().GetKeyHandler().Dispatch(e);
                    break;
            }
        }
        finally
        {
            this.UnlockHost();
        }
        // Marks the key as handled whichever handler received it.
        e.WriteAdvanced(true);
        e.WriteTertiary(true);
    }

    /// <summary>
    /// Backward mode checks indices start-1 down to 0, and forward mode checks start up to the end.
    /// Both return the first operator's index, or -1 if none is found. includeClosing decides
    /// whether ')' counts.
    /// </summary>
    private int FindOperator(string text, int start, bool backward, bool includeClosing)
    {
        int result;
        if (backward)
        {
            int index = start;
            while (index-- > 0)
            {
                char c = text[index];
                if (this.IsOperator(c, includeClosing))
                {
                    return index;
                }
            }
            return -1;
        }
        int i = start;
        while (i < text.Length)
        {
            char c = text[i];
            if (this.IsOperator(c, includeClosing))
            {
                result = i;
                return result;
            }
            i++;
        }
        result = -1;
        return result;
    }

    private bool HandleFunctionKey(OptionsState e)
    {
        bool result = false;
        bool primary = e.ReadPrimary();
        bool secondary = e.ReadSecondary();
        bool extended = e.ReadExtended();
        Key key = e.ReadMode();
        // Only unmodified F2 and F4 do anything: F2 toggles Edit and Enter, and F4 toggles a
        // reference.
        if (key == Key.F2)
        {
            if (!primary && !secondary && !extended)
            {
                this.ToggleEditMode();
            }
        }
        else if (key == Key.F4)
        {
            if (!primary && !secondary && !extended)
            {
                this.ToggleReference();
            }
        }
        return result;
    }

    /// <summary>
    /// The list separator is checked first, before the ')' rule. Space and '!' also count as
    /// operators, alongside arithmetic, comparison, '&amp;', ':', '.' and '('.
    /// </summary>
    private bool IsOperator(char c, bool includeClosing)
    {
        bool result;
        if (c == this.GetSettings().ListSeparator())
        {
            result = true;
        }
        else
        {
            if (c == ')')
            {
                result = includeClosing;
                return result;
            }
            if (c == '(' || c == '+' || c == '-' || c == '*' || c == '/' || c == '^' || c == '&' || c == '=' || c == '<' || c == '>' || c == ':' || c == '.')
            {
                result = true;
            }
            else if (c == ' ')
            {
                result = true;
            }
            else if (c == '!')
            {
                result = true;
            }
            else
            {
                result = false;
            }
        }
        return result;
    }

    private void SyncEditors()
    {
        // Moves the caret to the end in this editor and, while an edit source is editing, in its
        // text editor too. This keeps both in step after a handler rewrites the text.
        this.GetStyle().MoveCaretToEnd();
        if (this.IsEditing())
        {
            this.GetEditSource().GetTextEditor().MoveCaretToEnd();
        }
    }

    private void ChangeMode(EditMode mode)
    {
        if (this.editMode != mode)
        {
            // The mode-change notification fires only when the mode crosses between editing and
            // not editing. End runs every time the new mode is not an editing mode.
            bool wasEditing = this.HasState();
            this.editMode = mode;
            // Ready and the two typing modes reset the formula editor, and Ready also ends the
            // external edit. Point starts a reference edit over the current text and selection.
            switch (mode)
            {
                case EditMode.Ready:
                    this.GetFormulaEditor().ResetEdit();
                    this.ResetControl();
                    break;
                case EditMode.Edit:
                case EditMode.Enter:
                    this.GetFormulaEditor().ResetEdit();
                    break;
                case EditMode.Point:
                    this.GetFormulaEditor().BeginEdit(this.ReferenceHost(), this.GetSessionText(), this.GetStyle().SelectionStart, this.GetStyle().SelectionLength, false, true);
                    break;
            }
            if (wasEditing != this.HasState())
            {
                this.GetSession().ReportChange();
            }
            if (!this.HasState())
            {
                this.End();
            }
        }
    }

    /// <summary>
    /// Runs with the host locked. In point mode the formula editor inserts or cycles the reference
    /// directly. In a formula, the token around the selection is edited instead.
    /// </summary>
    private void ToggleReference()
    {
        this.LockHost();
        try
        {
            bool handled = false;
            if (this.IsPointMode())
            {
                handled = this.GetFormulaEditor().TryInsertCellReference();
            }
            else if (this.GetSession().IsFormula())
            {
                int selectionStart = this.GetStyle().SelectionStart;
                if (selectionStart > 0)
                {
                    string text = this.GetSessionText();
                    int selectionLength = this.GetStyle().SelectionLength;
                    int selectionEnd = selectionStart + selectionLength;
                    int length = text.Length;
                    // The token runs from just after the previous operator (counting ')') to the
                    // next operator after the selection end, or to the text end. Example: "=A1+B2"
                    // with the caret at 5 gives tokenStart 4, tokenEnd 6 and the token "B2".
                    int tokenStart = this.FindOperator(text, selectionStart, true, true) + 1;
                    int tokenEnd = this.FindOperator(text, selectionEnd, false, true);
                    if (tokenEnd == -1)
                    {
                        tokenEnd = length;
                    }
                    if (tokenEnd > tokenStart)
                    {
                        int startIndex = tokenStart;
                        int tokenLength = tokenEnd - tokenStart;
                        // The offset-selection flag is passed as true unless the caret is at the
                        // end of the text.
                        bool doOffsetSelection = selectionStart != length;
                        this.GetFormulaEditor().BeginEdit(this.ReferenceHost(), text, startIndex, tokenLength, doOffsetSelection, false);
                        handled = this.GetFormulaEditor().TryInsertCellReference();
                        this.GetFormulaEditor().ResetEdit();
                    }
                }
            }
            if (!handled)
            {
                CommonHelpers.DoNothing();
            }
        }
        finally
        {
            this.UnlockHost();
        }
    }

    private void ToggleEditMode()
    {
        // From Edit it goes to Enter. From any other mode, Point and Ready included, it goes to
        // Edit.
        if (this.IsEditMode())
        {
            this.ChangeMode(EditMode.Enter);
            return;
        }
        this.ChangeMode(EditMode.Edit);
    }

    /// <summary>
    /// Receives replacement text from the formula editor, applies it as a new snapshot, then
    /// restores the given selection.
    /// </summary>
    void FormulaEditor.IFormulaTextSink.UpdateText(string text, int selectionStart, int selectionLength)
    {
        EditSnapshot snapshot = this.GetRangeEditor().GetChange().CreateNamed(text, false);
        this.ApplyChange(null, snapshot);
        this.GetStyle().Select(selectionStart, selectionLength);
    }
}
