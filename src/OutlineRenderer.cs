/*
 * Lays out, paints and hit-tests a sheet's outline controls on two axes. Each axis has a button
 * area, split into one band per nesting level, and a summary strip that holds the numbered level
 * labels. OutlineRenderer keeps a rectangle set by SetBounds and derives every sub-area from it
 * and from the sheet renderer's FormatStyle. Render first calls RenderOutline, which, when an
 * options flag is set, rebuilds each axis (OutlineAxis.LayoutOutline walks the visible grid parts
 * and feeds each item's level to every OutlineLevel, which opens and closes buttons). Render then
 * draws, and the hit-test methods read the button and label lists built by that layout.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

/// <summary>
/// Owns exactly two OutlineAxis instances, one built with the row flag and one without, and lends
/// them its bounds, its styles and the sheet renderer.
/// </summary>
internal class OutlineRenderer : UIElement.ElementBase.ChartElementBase
{
    /// <summary>
    /// Source of the options flags, the FormatStyle (via GetShapeRenderer), the cell layout and the
    /// sheet model used during layout.
    /// </summary>
    private readonly SheetRenderer sheetRenderer;
    /// <summary>
    /// Constructed with isRow true; it is laid out only when width is positive, because its areas
    /// (ColumnHeaderBounds and RowHeaderBounds) take their width from Width().
    /// </summary>
    private readonly OutlineRenderer.OutlineAxis rowAxis;
    /// <summary>
    /// Constructed with isRow false; it is laid out only when height is positive, because its areas
    /// (ClientBounds and FullBounds) take their height from Height().
    /// </summary>
    private readonly OutlineRenderer.OutlineAxis columnAxis;
    /// <summary>
    /// The four geometry fields are written only by SetBounds; a width or height of zero or less
    /// turns off the matching axis in layout, drawing and hit tests.
    /// </summary>
    private int left;
    private int width;
    private int top;
    private int height;
    /// <summary>
    /// The four style fields are non-null only inside Render's drawing block; OutlineAxis.DrawAxis
    /// reads them through the private getters, so it must run within that block.
    /// </summary>
    private LineStyle2 frameLine;
    private BorderStyle2 buttonBorder;
    /// <summary>
    /// Set to true only by RenderOutline when the options flag is present, and set back to false at
    /// the end of Render, so each drawing pass needs a layout pass in the same Render call.
    /// </summary>
    private bool isPainting;
    private LineStyle2 symbolLine;
    private LineStyle2 connectorLine;

    internal OutlineRenderer(SheetRenderer renderer)
    {
        this.sheetRenderer = renderer;
        this.rowAxis = new OutlineRenderer.OutlineAxis(this, true);
        this.columnAxis = new OutlineRenderer.OutlineAxis(this, false);
    }

    [SpecialName]
    internal int Bottom()
    {
        return this.top + this.height;
    }

    [SpecialName]
    internal IntRectangle FullBounds()
    {
        // Starts at the right edge of this element, spans Top to Bottom, and takes its width from
        // the format style's AltSpan. It serves as the column axis's summary strip and as the area
        // tested by HitsRowHeader.
        return new IntRectangle(this.Right(), this.Top(), this.GetFormatStyle().AltSpan(), this.Height());
    }

    [SpecialName]
    internal int Height()
    {
        return this.height;
    }

    [SpecialName]
    internal OutlineRenderer.OutlineAxis ColumnAxis()
    {
        return this.columnAxis;
    }

    [SpecialName]
    internal IntRectangle ClientBounds()
    {
        // Runs from the format style's bounds X to its size. For example, X 40 and size 500 give a
        // rectangle 460 wide at x 40, with this element's vertical extent. It serves as the column
        // axis's button area.
        return new IntRectangle(this.GetFormatStyle().GetBounds().GetX(), this.Top(), this.GetFormatStyle().GetSize() - this.GetFormatStyle().GetBounds().GetX(), this.Height());
    }

    [SpecialName]
    internal bool HasHeight()
    {
        return this.height > 0;
    }

    [SpecialName]
    internal int Top()
    {
        return this.top;
    }

    [SpecialName]
    internal IntRectangle RowHeaderBounds()
    {
        // Sits directly below this element (y = Bottom), has the same left and width, and takes
        // its height from the format style's Span. It serves as the row axis's label strip.
        return new IntRectangle(this.Left(), this.Bottom(), this.Width(), this.GetFormatStyle().Span());
    }

    [SpecialName]
    internal OutlineRenderer.OutlineAxis RowAxis()
    {
        return this.rowAxis;
    }

    [SpecialName]
    internal IntRectangle ColumnHeaderBounds()
    {
        // Has this element's left and width. Vertically it runs from the format style's AltBounds
        // Y down to its Offset, so an Offset at or above that Y gives a non-positive height. It
        // serves as the row axis's button area.
        return new IntRectangle(this.Left(), this.GetFormatStyle().GetAltBounds().GetY(), this.Width(), this.GetFormatStyle().GetOffset() - this.GetFormatStyle().GetAltBounds().GetY());
    }

    [SpecialName]
    internal int Right()
    {
        return this.left + this.width;
    }

    [SpecialName]
    internal bool HasWidth()
    {
        return this.width > 0;
    }

    [SpecialName]
    internal int Width()
    {
        return this.width;
    }

    [SpecialName]
    internal int Left()
    {
        return this.left;
    }

    [SpecialName]
    internal IntRectangle Bounds()
    {
        return new IntRectangle(this.left, this.top, this.width, this.height);
    }

    [SpecialName]
    internal bool HasBothAxes()
    {
        // Uses a non-short-circuit &, but both sides only read fields. The result gates the corner
        // rectangle in Render and the test in HitsBounds.
        return this.HasWidth() & this.HasHeight();
    }

    /// <summary>
    /// Rebuilds both axes, but only when the options report HasPrimaryFlagFour; otherwise nothing
    /// changes and the following Render draws nothing, because painting stays off.
    /// </summary>
    internal void RenderOutline(RenderContext context)
    {
        if (this.sheetRenderer.GetOptions().HasPrimaryFlagFour())
        {
            this.SetPainting(true);
            // Layout is bracketed by CompleteFrom/DetachFrom with false, in the same way that
            // Render brackets drawing with the true variants.
            this.CompleteFrom(context, false);
            // An axis with no extent is cleared with Reset5 instead of laid out, so its empty
            // bounds make DrawAxis and FindButton/FindLevel find nothing.
            if (this.HasWidth())
                this.rowAxis.LayoutOutline(context);
            else
                this.rowAxis.Reset5(context);
            if (this.HasHeight())
                this.columnAxis.LayoutOutline(context);
            else
                this.columnAxis.Reset5(context);
            this.DetachFrom(context, false);
            // Clears the Right border flag from the primary options once both axes have been
            // processed.
            this.sheetRenderer.GetOptions().ClearPrimaryFlags(BorderFlags.Right);
        }
    }

    /// <summary>
    /// A point counts as outline if it falls in either button area or either summary strip.
    /// </summary>
    internal bool IsOutlineAt(int x, int y)
    {
        if (!this.HitsButton(x, y))
            return this.HitsHeader(x, y);
        return true;
    }

    internal bool HitsColumnHeader(int x, int y)
    {
        if (this.HasHeight())
            return this.ClientBounds().Contains(x, y);
        return false;
    }

    internal bool HitsRowHeader(int x, int y)
    {
        if (this.HasHeight())
            return this.FullBounds().Contains(x, y);
        return false;
    }

    internal bool HitsHeader(int x, int y)
    {
        if (!this.HitsColumnHeader(x, y))
            return this.HitsRowHeader(x, y);
        return true;
    }

    /// <summary>
    /// Each axis's buttons live in its own button area: ColumnHeaderBounds holds the row axis's
    /// bands and ClientBounds holds the column axis's bands. The point is therefore routed to the
    /// axis that owns the area it hits. The row area is checked first, and null means no area or no
    /// button matched.
    /// </summary>
    internal OutlineLevel.OutlineButton GetButtonAt(int x, int y)
    {
        if (this.HitsColumnButton(x, y))
            return this.rowAxis.FindButton(x, y);
        if (this.HitsColumnHeader(x, y))
            return this.columnAxis.FindButton(x, y);
        return null;
    }

    /// <summary>
    /// Routes by summary strip: a point in RowHeaderBounds searches the row axis labels and a point
    /// in FullBounds searches the column axis labels. Otherwise the result is null.
    /// </summary>
    internal OutlineRenderer.OutlineLevel GetLevelAt(int x, int y)
    {
        if (this.HitsRowButton(x, y))
            return this.rowAxis.FindLevel(x, y);
        if (this.HitsRowHeader(x, y))
            return this.columnAxis.FindLevel(x, y);
        return null;
    }

    internal bool HitsColumnButton(int x, int y)
    {
        if (this.HasWidth())
            return this.ColumnHeaderBounds().Contains(x, y);
        return false;
    }

    internal bool HitsRowButton(int x, int y)
    {
        if (this.HasWidth())
            return this.RowHeaderBounds().Contains(x, y);
        return false;
    }

    internal bool HitsButton(int x, int y)
    {
        if (!this.HitsColumnButton(x, y))
            return this.HitsRowButton(x, y);
        return true;
    }

    internal bool HitsBounds(int x, int y)
    {
        if (this.HasBothAxes())
            return this.Bounds().Contains(x, y);
        return false;
    }

    /// <summary>
    /// Stores the values with no validation; hit tests and the next layout pass read them directly.
    /// </summary>
    internal void SetBounds(int newLeft, int newTop, int newWidth, int newHeight)
    {
        this.left = newLeft;
        this.top = newTop;
        this.width = newWidth;
        this.height = newHeight;
    }

    /// <summary>
    /// Drawing happens only if RenderOutline turned painting on in this same call. Styles are
    /// fetched from the context, both axes are drawn, and the styles are then cleared.
    /// </summary>
    internal override void Render(RenderContext context)
    {
        this.RenderOutline(context);
        if (!this.IsPainting())
            return;
        this.CompleteFrom(context, true);
        context.Begin();
        if (this.HasWidth() || this.HasHeight())
        {
            this.SetButtonBorder(context.GetFillForKind(BorderKind.Button));
            this.SetFrameLine(context.GetLineForKind(FillMode2.Frame));
            this.SetConnectorLine(context.GetLineForKind(FillMode2.Connector));
            // Symbols inside buttons are drawn with the same line style as the connectors.
            this.SetSymbolLine(this.GetConnectorLine());
            this.rowAxis.DrawAxis(context);
            this.columnAxis.DrawAxis(context);
            // The framed rectangle of the whole element is drawn only when both axes have extent.
            if (this.HasBothAxes())
                context.OutlineRectangle(this.GetButtonBorder(), this.GetFrameLine(), this.Bounds());
            // Nulling the styles afterwards means any DrawAxis call outside this block would draw
            // with null styles.
            this.SetButtonBorder(null);
            this.SetFrameLine(null);
            this.SetConnectorLine(null);
            this.SetSymbolLine(null);
        }
        this.DetachFrom(context, true);
        this.SetPainting(false);
    }

    [SpecialName]
    private LineStyle2 GetFrameLine()
    {
        return this.frameLine;
    }

    [SpecialName]
    private void SetFrameLine(LineStyle2 line)
    {
        this.frameLine = line;
    }

    [SpecialName]
    private BorderStyle2 GetButtonBorder()
    {
        return this.buttonBorder;
    }

    [SpecialName]
    private void SetButtonBorder(BorderStyle2 border)
    {
        this.buttonBorder = border;
    }

    /// <summary>
    /// The format style that all derived rectangles measure against is whatever the sheet
    /// renderer's GetShapeRenderer returns.
    /// </summary>
    [SpecialName]
    private FormatStyle GetFormatStyle()
    {
        return this.sheetRenderer.GetShapeRenderer();
    }

    [SpecialName]
    private bool IsPainting()
    {
        return this.isPainting;
    }

    [SpecialName]
    private void SetPainting(bool value)
    {
        this.isPainting = value;
    }

    [SpecialName]
    private SheetRenderer GetSheetRenderer()
    {
        return this.sheetRenderer;
    }

    [SpecialName]
    private LineStyle2 GetSymbolLine()
    {
        return this.symbolLine;
    }

    [SpecialName]
    private void SetSymbolLine(LineStyle2 line)
    {
        this.symbolLine = line;
    }

    [SpecialName]
    private LineStyle2 GetConnectorLine()
    {
        return this.connectorLine;
    }

    [SpecialName]
    private void SetConnectorLine(LineStyle2 line)
    {
        this.connectorLine = line;
    }

    /// <summary>
    /// One nesting level on an axis, numbered from 1 (EnsureLevels creates them with index + 1). It
    /// holds a band rectangle, a label showing its number, finished buttons, short grid ticks, and
    /// at most one pending button that stays open while items are nested deeper than this level.
    /// </summary>
    internal class OutlineLevel
    {
        private readonly OutlineRenderer.OutlineLevel.OutlineButton.ButtonList buttons = new OutlineRenderer.OutlineLevel.OutlineButton.ButtonList();
        private readonly Span.SpanList gridLines = new Span.SpanList();
        private readonly OutlineRenderer.OutlineAxis axis;
        private readonly ShapeElement label;
        private IntRectangle bounds;
        private int index;
        private const int MinMargin = 2;
        private OutlineRenderer.OutlineLevel.OutlineButton pendingButton;

        internal OutlineLevel(OutlineRenderer.OutlineAxis owner, int levelIndex)
        {
            this.axis = owner;
            this.index = levelIndex;
            this.label = new ShapeElement();
            // The label text is the level number, drawn at a fixed 7.25 font size.
            this.label.set_FontSize(7.25f);
            this.label.set_Content(levelIndex.ToString());
        }

        [SpecialName]
        internal int ButtonCount()
        {
            return this.buttons.Count;
        }

        [SpecialName]
        internal ShapeElement Label()
        {
            return this.label;
        }

        [SpecialName]
        internal bool HasPrimaryBounds()
        {
            return this.axis.HasSummaryBounds();
        }

        [SpecialName]
        internal bool HasSecondaryBounds()
        {
            return this.axis.IsRow();
        }

        [SpecialName]
        internal OutlineRenderer.OutlineLevel.OutlineButton.ButtonList Buttons()
        {
            return this.buttons;
        }

        [SpecialName]
        internal int Index()
        {
            return this.index;
        }

        [SpecialName]
        internal IntRectangle GetBounds()
        {
            return this.bounds;
        }

        [SpecialName]
        internal void SetBounds(IntRectangle value)
        {
            this.bounds = value;
        }

        [SpecialName]
        internal int GetLineCount()
        {
            return this.gridLines.GetCount();
        }

        /// <summary>
        /// Offset into the band by a quarter of its width, but never less than 2. For example, a
        /// width of 16 gives x + 4 and a width of 6 gives x + 2. Row-axis ticks start here.
        /// </summary>
        [SpecialName]
        internal int RightEdge()
        {
            return this.bounds.GetX() + Math.Max(2, this.bounds.GetWidth() / 4);
        }

        /// <summary>
        /// The vertical counterpart of RightEdge: y plus the larger of 2 and a quarter of the
        /// height. Column-axis ticks start here.
        /// </summary>
        [SpecialName]
        internal int BottomEdge()
        {
            return this.bounds.GetY() + Math.Max(2, this.bounds.GetHeight() / 4);
        }

        [SpecialName]
        internal bool IsOutlineVisible()
        {
            return this.axis.HasBounds();
        }

        /// <summary>
        /// Marked Conditional("DEBUG"), so calls to it are compiled only in DEBUG builds; it
        /// fetches the axis's track and discards it.
        /// </summary>
        [Conditional("DEBUG")]
        internal void DrawDebugInfo()
        {
            GridLayout layout = this.axis.Owner().GetSheetRenderer().GetCellModel();
            if (this.HasSecondaryBounds())
                layout.GetRowTrack();
            else
                layout.GetColumnTrack();
        }

        /// <summary>
        /// Called once per item, in walk order, for every level. An item deeper than this level
        /// opens a button, but only when none is pending, the caller marks the item as first, and
        /// the previous item sat exactly at this level. An item at or above this level closes the
        /// pending button, which is kept only if UpdateLayout accepts it. For example, with levels
        /// 1,2,2,1, level 1 opens at the second item, ignores the third, and closes at the fourth.
        /// The result tells whether a button is still open.
        /// </summary>
        internal bool UpdateButton(
          int level,
          int previousLevel,
          int position,
          int previousPosition,
          int itemIndex,
          bool isRow,
          bool summaryBefore,
          bool shown,
          bool isFirst)
        {
            if (level > this.index)
            {
                if (isFirst && this.pendingButton == null && previousLevel == this.index)
                {
                    this.pendingButton = this.buttons.Make();
                    // Configure receives the item index as the button's level, shown as its symbol
                    // flag and summaryBefore as its enabled flag. The span between the current and
                    // previous positions sets where the button sits.
                    this.pendingButton.Configure(ref this.bounds, position, previousPosition, itemIndex, isRow, shown, summaryBefore);
                }
            }
            else if (this.pendingButton != null)
            {
                // The pending reference is dropped whether or not the button is added, so a
                // rejected button is simply discarded from this level.
                if (this.pendingButton.UpdateLayout(position, itemIndex))
                    this.buttons.Add(this.pendingButton);
                this.pendingButton = null;
            }
            return this.pendingButton != null;
        }

        /// <summary>
        /// Adds a 2-pixel tick for each item sitting exactly at this level, except at level 1. The
        /// tick is placed one pixel past the midpoint of the item's span. For example, positions
        /// 100 and 120 give middle 111, and on the row axis the tick runs from RightEdge to
        /// RightEdge + 2 at y 111.
        /// </summary>
        internal void UpdateGridLines(int level, int position, int previousPosition, bool isRow)
        {
            if (this.index <= 1 || level != this.index)
                return;
            int middle = (position + previousPosition) / 2 + 1;
            int x1;
            int y1;
            int x2;
            int y2;
            if (isRow)
            {
                x1 = this.RightEdge();
                x2 = x1 + 2;
                y1 = middle;
                y2 = middle;
            }
            else
            {
                x1 = middle;
                x2 = middle;
                y1 = this.BottomEdge();
                y2 = y1 + 2;
            }
            this.gridLines.Add(x1, y1, x2, y2);
        }

        /// <summary>
        /// Returns the first button in list order whose hit area contains the point, or null.
        /// </summary>
        internal OutlineRenderer.OutlineLevel.OutlineButton FindButton(int x, int y)
        {
            int count = this.ButtonCount();
            for (int i = 0; i < count; ++i)
            {
                OutlineRenderer.OutlineLevel.OutlineButton button = this.buttons[i];
                if (button.Contains(x, y))
                    return button;
            }
            return null;
        }

        /// <summary>
        /// Ticks are drawn before buttons so that button frames and symbols paint over them.
        /// </summary>
        internal void DrawButtons(
          RenderContext context,
          BorderStyle2 border,
          LineStyle2 frame,
          LineStyle2 connector,
          LineStyle2 symbol)
        {
            this.gridLines.DrawAll(context, connector);
            int count = this.ButtonCount();
            for (int i = 0; i < count; ++i)
                this.buttons[i].DrawSelf(context, border, frame, connector, symbol);
        }

        /// <summary>
        /// Draws the level label unselected, using the summary strip's border and frame styles.
        /// </summary>
        internal void PrepareDraw(RenderContext context, BorderStyle2 border, LineStyle2 frame)
        {
            this.Label().SetSelected(false);
            this.Label().PrepareForVisit(context);
            this.Label().PaintWith(context, border, frame);
        }

        /// <summary>
        /// Called at the start of every layout so that buttons, ticks and a half-open button from
        /// the previous pass do not carry over; ButtonList.Reset also resets each button.
        /// </summary>
        internal void Reset3()
        {
            this.buttons.Reset(0);
            this.gridLines.Clear();
            this.pendingButton = null;
        }

        /// <summary>
        /// A collapse/expand control for one group: a square frame, an optional bracket line
        /// running from the button's center to its far end, and a minus or plus symbol. isColumn is
        /// set from the owning axis's row flag.
        /// </summary>
        internal class OutlineButton : UIElement
        {
            private readonly Span.SpanList bracketLines = new Span.SpanList();
            private readonly Span.SpanList symbolLines = new Span.SpanList();
            private IntRectangle bounds;
            private bool isColumn;
            private bool showSymbol;
            private bool isEnabled;
            private int level;
            private int y;
            private int center;
            private int x;
            private const int TickLength = 5;

            /// <summary>
            /// The button's length along the axis (height when isColumn, width otherwise) must be
            /// at least 9 for a symbol to be drawn.
            /// </summary>
            [SpecialName]
            internal bool HasWideBounds()
            {
                if (!this.isColumn)
                    return this.bounds.GetWidth() >= 9;
                return this.bounds.GetHeight() >= 9;
            }

            [SpecialName]
            internal bool HasBounds()
            {
                if (!this.isColumn)
                    return this.bounds.GetWidth() > 0;
                return this.bounds.GetHeight() > 0;
            }

            /// <summary>
            /// Despite the names, LeftEdge is an x offset and RightEdge is a y offset, each the
            /// larger of 2 and a quarter of the matching extent. They place the bracket line across
            /// the band.
            /// </summary>
            [SpecialName]
            internal int LeftEdge()
            {
                return this.bounds.GetX() + Math.Max(2, this.bounds.GetWidth() / 4);
            }

            [SpecialName]
            internal int RightEdge()
            {
                return this.bounds.GetY() + Math.Max(2, this.bounds.GetHeight() / 4);
            }

            [SpecialName]
            internal bool ShowSymbol()
            {
                return this.showSymbol;
            }

            /// <summary>
            /// Returns the enabled flag that Configure set, which also decides the bracket
            /// direction in UpdateLayout and the direction of ChildLevel.
            /// </summary>
            [SpecialName]
            internal bool IsCollapsed()
            {
                return this.isEnabled;
            }

            [SpecialName]
            internal bool IsColumn()
            {
                return this.isColumn;
            }

            [SpecialName]
            internal int GetLineCount()
            {
                return this.bracketLines.GetCount();
            }

            [SpecialName]
            internal int X()
            {
                return this.x;
            }

            [SpecialName]
            internal int Center()
            {
                return this.center;
            }

            [SpecialName]
            internal int Y()
            {
                return this.y;
            }

            [SpecialName]
            internal int Level()
            {
                return this.level;
            }

            /// <summary>
            /// One less than the stored level when the enabled flag is set, one more otherwise.
            /// </summary>
            [SpecialName]
            internal int ChildLevel()
            {
                if (!this.isEnabled)
                    return this.level + 1;
                return this.level - 1;
            }

            [SpecialName]
            internal int SymbolLineCount()
            {
                return this.symbolLines.GetCount();
            }

            [SpecialName]
            internal override ElementKind GetElementKind()
            {
                return ElementKind.OutlineButton;
            }

            [Conditional("DEBUG")]
            internal void TraceState()
            {
            }

            /// <summary>
            /// Completes a button once its group ends at position. A position equal to the center,
            /// or a button with neither a symbol flag nor a positive extent, is rejected and
            /// returns false. Otherwise it records the far end of the bracket, builds the bracket
            /// and symbol lines, and returns true.
            /// </summary>
            internal bool UpdateLayout(int position, int itemIndex)
            {
                if (position != this.center && (this.showSymbol || this.HasBounds()))
                {
                    // The far end lies 2 before the position when enabled and 3 past it otherwise.
                    // The item index is likewise stepped by one in the matching direction.
                    if (this.isEnabled)
                    {
                        this.x = position - 2;
                        this.y = itemIndex - 1;
                    }
                    else
                    {
                        this.x = position + 3;
                        this.y = itemIndex + 1;
                    }
                    if (this.showSymbol)
                    {
                        // For columns the bracket is a vertical line at LeftEdge from the center
                        // to the far end, ending in a 5-pixel horizontal tick that starts one
                        // pixel left of the line.
                        if (this.isColumn)
                        {
                            int lineX = this.LeftEdge();
                            int lineX2 = lineX;
                            int start = this.Center();
                            int end = this.X();
                            this.bracketLines.Add(lineX, start, lineX2, end);
                            int tickX = lineX - 1;
                            this.bracketLines.Add(tickX, end, tickX + 5, end);
                        }
                        else
                        {
                            // For rows the bracket is a horizontal line at RightEdge from the
                            // center to the far end, ending in a 5-pixel vertical tick that starts
                            // one pixel above the line.
                            int start = this.Center();
                            int end = this.X();
                            int lineY = this.RightEdge();
                            int lineY2 = lineY;
                            this.bracketLines.Add(start, lineY, end, lineY2);
                            int tickY = lineY - 1;
                            this.bracketLines.Add(end, tickY, end, tickY + 5);
                        }
                    }
                    // The symbol is inset 3 pixels from the left and top and 2 from the right and
                    // bottom. For example, bounds at (10,20) sized 12 by 12 give a bar from 13 to
                    // 20 at y 26, and without the symbol flag a vertical bar at x 16 from 23 to 30
                    // as well.
                    if (this.HasWideBounds())
                    {
                        int symbolLeft = this.bounds.GetX() + 3;
                        int symbolTop = this.bounds.GetY() + 3;
                        int symbolRight = this.bounds.GetRight() - 2;
                        int symbolBottom = this.bounds.GetBottom() - 2;
                        int middleY = (symbolTop + symbolBottom) / 2;
                        this.symbolLines.Add(symbolLeft, middleY, symbolRight, middleY);
                        if (!this.showSymbol)
                        {
                            int middleX = (symbolLeft + symbolRight) / 2;
                            this.symbolLines.Add(middleX, symbolTop, middleX, symbolBottom);
                        }
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// A hit on either the enlarged frame or the bracket strip counts.
            /// </summary>
            internal bool Contains(int pointX, int pointY)
            {
                if (!this.ButtonHitBounds().Contains(pointX, pointY))
                    return this.BracketHitBounds().Contains(pointX, pointY);
                return true;
            }

            internal void ResetBounds()
            {
                this.bounds = IntRectangle.Empty;
            }

            /// <summary>
            /// The button is a square whose side is the band's cross size. It is centered on the
            /// midpoint of start and end, then clamped into the span between them. For example,
            /// with a band width of 16, start 100 and end 140, the center is 120 and the square
            /// runs from 112 to 128. A span of 100 to 108 yields only 8 pixels, too short for
            /// HasWideBounds, so no symbol is drawn.
            /// </summary>
            internal void Configure(
              ref IntRectangle levelBounds,
              int start,
              int end,
              int levelIndex,
              bool alongColumn,
              bool symbol,
              bool enabled)
            {
                this.showSymbol = symbol;
                this.isEnabled = enabled;
                this.level = levelIndex;
                this.center = (start + end) / 2;
                int low = Math.Min(start, end);
                int high = Math.Max(start, end);
                this.isColumn = alongColumn;
                if (alongColumn)
                {
                    int size = levelBounds.GetWidth();
                    int boundsLeft = levelBounds.GetX();
                    int buttonTop = Math.Max(this.center - size / 2, low);
                    int boundsRight = boundsLeft + size;
                    int buttonBottom = Math.Min(buttonTop + size, high);
                    this.bounds = IntRectangle.FromLTRB(boundsLeft, buttonTop, boundsRight, buttonBottom);
                }
                else
                {
                    int size = levelBounds.GetHeight();
                    int buttonLeft = Math.Max(this.center - size / 2, low);
                    int boundsTop = levelBounds.GetY();
                    int buttonRight = Math.Min(buttonLeft + size, high);
                    int boundsBottom = boundsTop + size;
                    this.bounds = IntRectangle.FromLTRB(buttonLeft, boundsTop, buttonRight, boundsBottom);
                }
            }

            /// <summary>
            /// Draws the bracket first, then the frame if the button has extent, then the symbol on
            /// top.
            /// </summary>
            internal void DrawSelf(
              RenderContext context,
              BorderStyle2 border,
              LineStyle2 frame,
              LineStyle2 connector,
              LineStyle2 symbol)
            {
                this.bracketLines.DrawAll(context, connector);
                if (this.HasBounds())
                    context.OutlineRectangle(border, frame, this.bounds);
                this.symbolLines.DrawAll(context, symbol);
            }

            /// <summary>
            /// Empties both line lists and the bounds so ButtonList can reuse this instance for a
            /// new button.
            /// </summary>
            internal override void Reset()
            {
                this.bracketLines.ClearAndSetCapacity(0);
                this.symbolLines.ClearAndSetCapacity(0);
                this.bounds = IntRectangle.Empty;
            }

            /// <summary>
            /// Enlarges the frame by one pixel at the left and top, three at the right and two at
            /// the bottom. For example, (10,20,12,12) becomes (9,19,16,15). A button with no extent
            /// has no hit area.
            /// </summary>
            [SpecialName]
            private IntRectangle ButtonHitBounds()
            {
                if (this.HasBounds())
                {
                    IntRectangle hit = this.bounds;
                    hit.SetX(hit.GetX() - 1);
                    hit.SetY(hit.GetY() - 1);
                    hit.SetWidth(hit.GetWidth() + 4);
                    hit.SetHeight(hit.GetHeight() + 3);
                    return hit;
                }
                return IntRectangle.Empty;
            }

            /// <summary>
            /// Covers the bracket line with a 5-pixel-wide strip, extended 2 pixels past each end
            /// of the center to far-end span; without the symbol flag there is no strip.
            /// </summary>
            [SpecialName]
            private IntRectangle BracketHitBounds()
            {
                if (this.showSymbol)
                {
                    int low = Math.Min(this.center, this.x) - 2;
                    int high = Math.Max(this.center, this.x) + 2;
                    if (this.isColumn)
                    {
                        int lineLeft = this.LeftEdge() - 2;
                        int lineRight = lineLeft + 5;
                        int lineTop = low;
                        int lineBottom = high;
                        return IntRectangle.FromLTRB(lineLeft, lineTop, lineRight, lineBottom);
                    }
                    int spanLeft = low;
                    int spanRight = high;
                    int lineTop2 = this.RightEdge() - 2;
                    int lineBottom2 = lineTop2 + 5;
                    return IntRectangle.FromLTRB(spanLeft, lineTop2, spanRight, lineBottom2);
                }
                return IntRectangle.Empty;
            }

            /// <summary>
            /// Pooled list of buttons that creates new buttons on demand and resets every existing
            /// one before the base list resets to the requested capacity.
            /// </summary>
            internal class ButtonList : UIElement.UIList<OutlineRenderer.OutlineLevel.OutlineButton>
            {
                internal override UIElement CreateUIElement()
                {
                    return new OutlineRenderer.OutlineLevel.OutlineButton();
                }

                internal override void Reset(int capacity)
                {
                    for (int index = 0; index < this.Count; ++index)
                        this[index].Reset();
                    base.Reset(capacity);
                }
            }
        }
    }

    /// <summary>
    /// The outline state for one direction: the level list, the button area (outlineBounds), the
    /// label strip (summaryBounds), and the row flag that picks which sheet data and rectangles are
    /// used.
    /// </summary>
    internal class OutlineAxis
    {
        private readonly System.Collections.Generic.List<OutlineRenderer.OutlineLevel> levels;
        private IntRectangle outlineBounds;
        private IntRectangle summaryBounds;
        private bool isRow;
        private readonly OutlineRenderer owner;

        internal OutlineAxis(OutlineRenderer outline, bool rowAxis)
        {
            this.owner = outline;
            this.levels = new System.Collections.Generic.List<OutlineRenderer.OutlineLevel>();
            this.isRow = rowAxis;
        }

        /// <summary>
        /// Both dimensions must be positive; a zero or negative dimension suppresses label
        /// placement and strip drawing.
        /// </summary>
        [SpecialName]
        internal bool HasSummaryBounds()
        {
            if (this.summaryBounds.GetWidth() > 0)
                return this.summaryBounds.GetHeight() > 0;
            return false;
        }

        [SpecialName]
        internal bool IsRow()
        {
            return this.isRow;
        }

        [SpecialName]
        internal System.Collections.Generic.List<OutlineRenderer.OutlineLevel> Levels()
        {
            return this.levels;
        }

        [SpecialName]
        internal int LevelCount()
        {
            return this.levels.Count;
        }

        [SpecialName]
        internal OutlineRenderer Owner()
        {
            return this.owner;
        }

        [SpecialName]
        internal bool HasBounds()
        {
            if (this.outlineBounds.GetWidth() > 0)
                return this.outlineBounds.GetHeight() > 0;
            return false;
        }

        [Conditional("DEBUG")]
        internal void DrawDebugInfo()
        {
        }

        /// <summary>
        /// Empties both rectangles and drops every level, so drawing and hit tests on this axis
        /// find nothing until the next layout.
        /// </summary>
        internal void Reset5(RenderContext context)
        {
            this.outlineBounds = IntRectangle.Empty;
            this.summaryBounds = IntRectangle.Empty;
            this.levels.Clear();
            this.levels.TrimExcess();
        }

        /// <summary>
        /// Searches levels from the lowest index up and returns the first button that contains the
        /// point.
        /// </summary>
        internal OutlineRenderer.OutlineLevel.OutlineButton FindButton(int x, int y)
        {
            int count = this.LevelCount();
            for (int i = 0; i < count; ++i)
            {
                OutlineRenderer.OutlineLevel.OutlineButton button = this.levels[i].FindButton(x, y);
                if (button != null)
                    return button;
            }
            return null;
        }

        internal OutlineRenderer.OutlineLevel FindLevel(int x, int y)
        {
            int count = this.LevelCount();
            for (int i = 0; i < count; ++i)
            {
                OutlineRenderer.OutlineLevel level = this.levels[i];
                if (level.Label().Contains(x, y))
                    return level;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds this axis for the current view. It sizes the level list, assigns each level its
        /// band and label square, then walks the visible grid parts. It replays any items skipped
        /// between parts at an unchanged position, and finally continues past the last part until
        /// every open button is closed.
        /// </summary>
        internal void LayoutOutline(RenderContext context)
        {
            SheetRenderer renderer = this.Owner().GetSheetRenderer();
            GridLayout layout = renderer.GetCellModel();
            Worksheet2 sheet = renderer.GetSheetAsInfo();
            GridParts.Track track;
            bool summaryBefore;
            int levelCount;
            // The row axis reads its level count from GetColumnBreakCount and the row track, and
            // places summaries before when the summary row is Above. The column axis uses
            // GetPageBreakCount, the column track and a summary column of Left.
            if (this.isRow)
            {
                levelCount = sheet.GetColumnBreakCount();
                summaryBefore = sheet.Outline.SummaryRow == SpreadsheetGear.SummaryRow.Above;
                track = layout.GetRowTrack();
            }
            else
            {
                levelCount = sheet.GetPageBreakCount();
                summaryBefore = sheet.Outline.SummaryColumn == SpreadsheetGear.SummaryColumn.Left;
                track = layout.GetColumnTrack();
            }
            this.EnsureLevels(context, levelCount);
            ViewMetrics metrics = context.Metrics();
            int margin = ColorPalette.GetOutlineMargin(metrics);
            int levelSize = ColorPalette.GetLevelSize(metrics);
            if (this.isRow)
            {
                // Row-axis levels are vertical bands levelSize wide placed side by side. For
                // example, outline x 0, margin 3 and size 16 put level 1 at x 3 and level 2 at x
                // 19. Each label is a levelSize square centered vertically in the summary strip,
                // so a strip at y 100 that is 20 high puts labels at y 102.
                this.outlineBounds = this.Owner().ColumnHeaderBounds();
                this.summaryBounds = this.Owner().RowHeaderBounds();
                for (int index = 0; index < levelCount; ++index)
                {
                    OutlineRenderer.OutlineLevel level = this.levels[index];
                    IntRectangle levelBounds = IntRectangle.Empty;
                    int levelX = this.outlineBounds.GetX() + margin + levelSize * (level.Index() - 1);
                    levelBounds.SetX(levelX);
                    levelBounds.SetY(this.outlineBounds.GetY());
                    levelBounds.SetWidth(levelSize);
                    levelBounds.SetHeight(this.outlineBounds.GetHeight());
                    level.SetBounds(levelBounds);
                    if (this.HasSummaryBounds())
                    {
                        ShapeElement label = level.Label();
                        int labelY = this.summaryBounds.GetY() + (this.summaryBounds.GetHeight() - levelSize) / 2;
                        label.Place(levelX, labelY, levelSize, levelSize);
                        label.set_FillColor(ColorPalette.DefaultFontColor);
                    }
                }
            }
            else
            {
                // Column-axis levels mirror the row case: horizontal bands stacked by level index,
                // with labels centered horizontally in the summary strip.
                this.outlineBounds = this.Owner().ClientBounds();
                this.summaryBounds = this.Owner().FullBounds();
                for (int index = 0; index < levelCount; ++index)
                {
                    OutlineRenderer.OutlineLevel level = this.levels[index];
                    IntRectangle levelBounds = IntRectangle.Empty;
                    int levelY = this.outlineBounds.GetY() + margin + levelSize * (level.Index() - 1);
                    levelBounds.SetX(this.outlineBounds.GetX());
                    levelBounds.SetY(levelY);
                    levelBounds.SetWidth(this.outlineBounds.GetWidth());
                    levelBounds.SetHeight(levelSize);
                    level.SetBounds(levelBounds);
                    if (this.HasSummaryBounds())
                    {
                        ShapeElement label = level.Label();
                        int labelX = this.summaryBounds.GetX() + (this.summaryBounds.GetWidth() - levelSize) / 2;
                        label.Place(labelX, levelY, levelSize, levelSize);
                        label.set_FillColor(ColorPalette.DefaultFontColor);
                    }
                }
            }
            // With no visible parts, levels keep their bands and labels but receive no buttons.
            if (track.IsEmpty())
                return;
            // lastIndex of -1 marks that no part has been processed yet; the walk assumes level 1
            // before the first item.
            int lastIndex = -1;
            int previousLevel = 1;
            int position;
            // When summaries come first the walk runs forward from the layout's top or left edge;
            // otherwise it runs backward from the bottom or right edge, subtracting part sizes.
            if (summaryBefore)
                position = this.isRow ? layout.GetTop() : layout.GetLeft();
            else
                position = this.isRow ? layout.GetBottom() : layout.GetRight();
            int previousPosition = position;
            int partCount = track.GetCount();
            for (int i = 0; i < partCount; ++i)
            {
                int partIndex = summaryBefore ? i : partCount - i - 1;
                GridParts part = track.GetPart(partIndex);
                int itemIndex = part.GetIndex();
                int level = OutlineAxis.GetOutlineLevel(sheet, itemIndex, this.isRow);
                int current = itemIndex;
                // If the first visible part is nested deeper than level 1, the sheet is searched
                // toward the limit (0, or the maximum index) for a starting item. The items from
                // there up to this part are then replayed. A result of -1 starts the replay at the
                // limit and takes this part's level as the previous level.
                if (lastIndex == -1)
                {
                    if (level > 1)
                    {
                        int limit;
                        if (summaryBefore)
                        {
                            limit = 0;
                            current = sheet.FindNextDetailSize(itemIndex, 0, 1, true, this.isRow);
                        }
                        else
                        {
                            limit = this.isRow ? SpreadsheetLimits.MaxRowIndex : SpreadsheetLimits.MaxColumnIndex;
                            current = sheet.FindNextRunIndex(itemIndex, limit, 1, true, this.isRow);
                        }
                        if (current == -1)
                        {
                            current = limit;
                            previousLevel = level;
                        }
                    }
                }
                else
                {
                    // Later parts resume at the item right after (or before, when walking
                    // backward) the last processed part, so items hidden between parts are still
                    // replayed.
                    current = summaryBefore ? lastIndex + 1 : lastIndex - 1;
                }
                // Replayed items all update buttons at the current position, with previousPosition
                // reset to it, so they change the level transitions without moving any button.
                while (summaryBefore ? (current >= 0 && current < itemIndex) : current > itemIndex)
                {
                    int currentLevel = OutlineAxis.GetOutlineLevel(sheet, current, this.isRow);
                    bool shown = OutlineAxis.IsShown(sheet, current, this.isRow);
                    this.UpdateButtons(currentLevel, previousLevel, position, previousPosition, current, this.isRow, summaryBefore, shown, true);
                    previousLevel = currentLevel;
                    current = summaryBefore
                        ? sheet.FindNextRunIndex(current, itemIndex - 1, currentLevel, false, this.isRow)
                        : sheet.FindNextDetailSize(current, itemIndex + 1, currentLevel, false, this.isRow);
                    previousPosition = position;
                }
                // The visible part itself is always treated as shown and first, then the position
                // advances by its size before ticks are added for the span it covered.
                this.UpdateButtons(level, previousLevel, position, previousPosition, itemIndex, this.isRow, summaryBefore, true, true);
                lastIndex = itemIndex;
                previousLevel = level;
                previousPosition = position;
                if (summaryBefore)
                    position += part.GetSize();
                else
                    position -= part.GetSize();
                this.UpdateLevelLines(level, position, previousPosition, this.isRow);
            }
            // After the last part the walk continues toward a sentinel beyond the sheet
            // (RowBoundary or ColumnBoundary, or -1 when walking backward), so groups that run off
            // screen still get closed.
            int end;
            int first;
            if (summaryBefore)
            {
                end = this.isRow ? SpreadsheetLimits.RowBoundary : SpreadsheetLimits.ColumnBoundary;
                first = lastIndex + 1;
            }
            else
            {
                end = -1;
                first = lastIndex - 1;
            }
            int next = first;
            while (summaryBefore ? next <= end : next >= end)
            {
                int nextLevel;
                bool shown;
                bool isFirst;
                // At the sentinel a level-1, not shown, not first item is fed in, which closes
                // every pending button and opens none.
                if (next == end)
                {
                    nextLevel = 1;
                    shown = false;
                    isFirst = false;
                }
                else
                {
                    nextLevel = OutlineAxis.GetOutlineLevel(sheet, next, this.isRow);
                    shown = OutlineAxis.IsShown(sheet, next, this.isRow);
                    isFirst = next == first;
                }
                // Items past the view advance the position by 10 when shown and by 0 when hidden,
                // so brackets extend a fixed step past the edge.
                int gap = shown ? 10 : 0;
                // The walk stops as soon as no level has a button pending, because nothing further
                // can change this pass's output.
                if (!this.UpdateButtons(nextLevel, previousLevel, position, previousPosition, next, this.isRow, summaryBefore, shown, isFirst))
                    return;
                previousLevel = nextLevel;
                previousPosition = position;
                if (summaryBefore)
                {
                    int limit = this.isRow ? SpreadsheetLimits.MaxRowIndex : SpreadsheetLimits.MaxColumnIndex;
                    next = sheet.FindNextRunIndex(next, limit, nextLevel, false, this.isRow);
                    position += gap;
                }
                else
                {
                    next = sheet.FindNextDetailSize(next, 0, nextLevel, false, this.isRow);
                    position -= gap;
                }
                // A failed search (-1) jumps straight to the sentinel so the closing item is still
                // processed.
                if (next == -1)
                    next = end;
            }
        }

        /// <summary>
        /// The row axis reads levels with GetColumnFormatIndex and the column axis with
        /// GetRowFormatIndex, passing the item index unchanged.
        /// </summary>
        private static int GetOutlineLevel(Worksheet2 sheet, int itemIndex, bool rowAxis)
        {
            if (!rowAxis)
                return sheet.GetRowFormatIndex(itemIndex);
            return sheet.GetColumnFormatIndex(itemIndex);
        }

        /// <summary>
        /// The row axis uses IsRowVisible and the column axis IsColumnShown; the result becomes the
        /// shown flag given to buttons.
        /// </summary>
        private static bool IsShown(Worksheet2 sheet, int itemIndex, bool rowAxis)
        {
            if (!rowAxis)
                return sheet.IsColumnShown(itemIndex);
            return sheet.IsRowVisible(itemIndex);
        }

        /// <summary>
        /// Reads the owner's styles, so it must run inside Render's drawing block. Each area's
        /// rectangle is passed to the context with AddRect before its contents are drawn and
        /// removed with ClearRects afterwards. Buttons are drawn only when the button area has
        /// extent, and labels only when the summary strip does.
        /// </summary>
        internal void DrawAxis(RenderContext context)
        {
            if (this.HasBounds())
            {
                BorderStyle2 border = this.Owner().GetButtonBorder();
                LineStyle2 frame = this.Owner().GetFrameLine();
                LineStyle2 connector = this.Owner().GetConnectorLine();
                LineStyle2 symbol = this.Owner().GetSymbolLine();
                context.OutlineRectangle(border, frame, this.outlineBounds);
                context.AddRect(this.outlineBounds);
                int count = this.LevelCount();
                for (int index = 0; index < count; ++index)
                    this.levels[index].DrawButtons(context, border, frame, connector, symbol);
                context.ClearRects();
            }
            if (!this.HasSummaryBounds())
                return;
            BorderStyle2 summaryBorder = this.Owner().GetButtonBorder();
            LineStyle2 summaryFrame = this.Owner().GetFrameLine();
            context.OutlineRectangle(summaryBorder, summaryFrame, this.summaryBounds);
            context.AddRect(this.summaryBounds);
            int levelTotal = this.LevelCount();
            for (int index = 0; index < levelTotal; ++index)
                this.levels[index].PrepareDraw(context, summaryBorder, summaryFrame);
            context.ClearRects();
        }

        /// <summary>
        /// Every level receives every item; |= evaluates each call, so no level misses an update.
        /// The result is true if any level still has a button pending.
        /// </summary>
        private bool UpdateButtons(
          int level,
          int previousLevel,
          int position,
          int previousPosition,
          int itemIndex,
          bool rowAxis,
          bool summaryBefore,
          bool shown,
          bool isFirst)
        {
            bool pending = false;
            int count = this.LevelCount();
            for (int index = 0; index < count; ++index)
                pending |= this.levels[index].UpdateButton(level, previousLevel, position, previousPosition, itemIndex, rowAxis, summaryBefore, shown, isFirst);
            return pending;
        }

        /// <summary>
        /// Passes each item's new and previous positions to every level, where only the level whose
        /// index matches the item's level adds a tick.
        /// </summary>
        private void UpdateLevelLines(int level, int position, int previousPosition, bool rowAxis)
        {
            int count = this.LevelCount();
            for (int index = 0; index < count; ++index)
                this.levels[index].UpdateGridLines(level, position, previousPosition, rowAxis);
        }

        /// <summary>
        /// Grows or shrinks the list to count while keeping existing levels. For example, going
        /// from 1 to 3 adds levels numbered 2 and 3. All kept levels are then reset, so every
        /// layout starts with no buttons or ticks.
        /// </summary>
        private void EnsureLevels(RenderContext context, int count)
        {
            int current = this.LevelCount();
            if (count > current)
            {
                for (int index = current; index < count; ++index)
                    this.levels.Add(new OutlineRenderer.OutlineLevel(this, index + 1));
            }
            else if (count < current)
            {
                this.levels.RemoveRange(count, current - count);
                this.levels.TrimExcess();
            }
            for (int index = 0; index < count; ++index)
                this.levels[index].Reset3();
        }
    }
}
