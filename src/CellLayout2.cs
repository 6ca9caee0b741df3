/// <summary>
/// Holds the layout state of one grid cell: a start position and a current row/column, plus a bit
/// set of flags exposed as getter/setter pairs. ApplyAlignment turns the range's formatting and
/// value type into alignment, rotation, wrapping and edge flags. LayoutText reads those flags to
/// set the font and content, grow or shrink fill text to the available width, and fall back to
/// repeated "#" when needed. HasDisplayChange rebuilds a formula cell in a shared draw-cache
/// element and compares the results, calling SetStart, SetPosition, Place, ApplyAlignment and then
/// LayoutText in that order. The nested list shifts and recycles elements, and in UpdateCells sends
/// each one to border drawing, overflow handling or pending clearing.
/// </summary>
internal class CellLayout2 : ShapeElement
{
    /// <summary>
    /// Set together with row by SetStart and returned by ColumnStart.
    /// </summary>
    private int startRow;
    private int row;
    /// <summary>
    /// Set together with column by SetStart and returned by RowStart.
    /// </summary>
    private int startColumn;
    private int column;
    /// <summary>
    /// Backing bits for every bool getter/setter pair below; Reset restores CellLayoutFlags.Default
    /// but keeps the Pending bit.
    /// </summary>
    private CellLayoutFlags flags;

    [System.Runtime.CompilerServices.SpecialName]
    internal int RowStart()
    {
        // Returns startColumn, the second argument given to SetStart; the list's ShiftRows,
        // FirstRowStart and LastRowStart all work from this value.
        return this.startColumn;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Column()
    {
        return this.column;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsMerged()
    {
        // Each getter tests one bit of flags; the matching setter below sets or clears only that
        // bit and leaves the others unchanged.
        return (this.flags & CellLayoutFlags.Merged) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void IsMerged(bool A_0)
    {
        // True ORs the bit in, false masks it out with its complement, so calling the setter twice
        // with the same value has no further effect.
        if (A_0) {
            this.flags |= CellLayoutFlags.Merged;
            return;
        }
        this.flags &= ~CellLayoutFlags.Merged;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsLocked()
    {
        return (this.flags & CellLayoutFlags.Locked) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void IsLocked(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.Locked;
            return;
        }
        this.flags &= ~CellLayoutFlags.Locked;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal CellLayoutFlags Flags()
    {
        return this.flags;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasFormula()
    {
        return (this.flags & CellLayoutFlags.Formula) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void HasFormula(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.Formula;
            return;
        }
        this.flags &= ~CellLayoutFlags.Formula;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsPending()
    {
        return (this.flags & CellLayoutFlags.Pending) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void IsPending(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.Pending;
            return;
        }
        this.flags &= ~CellLayoutFlags.Pending;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasOverlays()
    {
        return (this.flags & CellLayoutFlags.Overlays) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void HasOverlays(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.Overlays;
            return;
        }
        this.flags &= ~CellLayoutFlags.Overlays;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsShrinkToFit()
    {
        return (this.flags & CellLayoutFlags.ShrinkToFit) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void IsShrinkToFit(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.ShrinkToFit;
            return;
        }
        this.flags &= ~CellLayoutFlags.ShrinkToFit;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsOverflowing2()
    {
        return (this.flags & CellLayoutFlags.Overflowing) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void IsOverflowing(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.Overflowing;
            return;
        }
        this.flags &= ~CellLayoutFlags.Overflowing;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsIndented()
    {
        return (this.flags & CellLayoutFlags.Indented) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void IsIndented(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.Indented;
            return;
        }
        this.flags &= ~CellLayoutFlags.Indented;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsEdge()
    {
        // True if either edge bit is set; ApplyAlignment writes TopEdge from its
        // fill/center-across result and BottomEdge from its rotation-based result.
        return this.IsTopEdge() || this.IsBottomEdge();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsTopEdge()
    {
        return (this.flags & CellLayoutFlags.TopEdge) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void IsTopEdge(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.TopEdge;
            return;
        }
        this.flags &= ~CellLayoutFlags.TopEdge;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsBottomEdge()
    {
        return (this.flags & CellLayoutFlags.BottomEdge) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void IsBottomEdge(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.BottomEdge;
            return;
        }
        this.flags &= ~CellLayoutFlags.BottomEdge;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsRightAligned()
    {
        return (this.flags & CellLayoutFlags.RightAligned) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void IsRightAligned(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.RightAligned;
            return;
        }
        this.flags &= ~CellLayoutFlags.RightAligned;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsText()
    {
        return (this.flags & CellLayoutFlags.Text) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void IsText(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.Text;
            return;
        }
        this.flags &= ~CellLayoutFlags.Text;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsBorderCell()
    {
        // True if either border bit is set; UpdateCells sends such elements only to border drawing
        // and skips all other handling for them.
        return this.HasTopBorder() || this.HasLeftBorder();
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasTopBorder()
    {
        return (this.flags & CellLayoutFlags.TopBorder) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void HasTopBorder(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.TopBorder;
            return;
        }
        this.flags &= ~CellLayoutFlags.TopBorder;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasLeftBorder()
    {
        return (this.flags & CellLayoutFlags.LeftBorder) != 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void HasLeftBorder(bool A_0)
    {
        if (A_0) {
            this.flags |= CellLayoutFlags.LeftBorder;
            return;
        }
        this.flags &= ~CellLayoutFlags.LeftBorder;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int ColumnStart()
    {
        // Returns startRow, the first argument given to SetStart.
        return this.startRow;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Row()
    {
        return this.row;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal override ElementKind GetElementKind()
    {
        // elementKind starts as Cell and changes only through SetKind; Remove applies its
        // pending-based filtering only to Cell elements.
        return this.elementKind;
    }

    internal override void CopyFrom(UIElement A_0)
    {
        // The base copy runs first; the argument must be a CellLayout2, because for any other type
        // `as` yields null and the field reads below throw.
        base.CopyFrom(A_0);
        CellLayout2 loc_1 = A_0 as CellLayout2;
        this.startRow = loc_1.startRow;
        this.startColumn = loc_1.startColumn;
        this.row = loc_1.row;
        this.column = loc_1.column;
        // Copies the whole bit set, Pending included.
        this.flags = loc_1.flags;
        return;
    }

    internal bool HasDisplayChange(RenderState renderState)
    {
        // Only formula cells can change on their own, so everything else reports false without
        // doing any layout work.
        if (this.HasFormula()) {
            SpreadsheetGear.Advanced.Cells.IValue loc_2 = renderState.GetValues()[this.Row(), this.Column()];
            if (loc_2 != null && loc_2.HasFormula) {
                SpreadsheetGear.IRange loc_3 = renderState.GetRange()[this.Row(), this.Column()];
                // A scratch element owned by renderState and reused by every call; the next lines
                // overwrite its start, position, bounds, alignment and text with this cell's data.
                CellLayout2 loc_4 = renderState.GetDrawCache();
                // SetStart takes (row, column); ColumnStart gives startRow and RowStart gives
                // startColumn, so this copies the start unchanged, and SetPosition then copies the
                // current cell, which may differ.
                loc_4.SetStart(this.ColumnStart(), this.RowStart());
                loc_4.SetPosition(this.Row(), this.Column());
                loc_4.Place(this.Left(), this.Top(), this.Width(), this.Height());
                // ApplyAlignment must run before LayoutText, which reads the IsText, HasOverlays,
                // rotation, outlined and multiline state it sets.
                loc_4.ApplyAlignment(renderState, loc_3, loc_2);
                loc_4.LayoutText(renderState, loc_3);
                // When both text buffers are empty, for example when only "#" content was
                // produced, the Content strings are compared instead; otherwise SameAs compares
                // the two textFormat values.
                if (this.textFormat.GetText().IsEmpty()) {
                    if (loc_4.textFormat.GetText().IsEmpty()) {
                        return !string.Equals(this.get_Content(), loc_4.get_Content());
                    }
                }
                return !this.textFormat.SameAs(ref loc_4.textFormat);
            }
        }
        // Non-formula cells, and cells whose current value is null or no longer has a formula,
        // report no change.
        return false;
    }

    internal override void Reset()
    {
        // Zeroes all positions and restores the default flags. Pending survives the reset; only
        // ClearPending or a setter call clears it. elementKind is left as it is.
        base.Reset();
        this.column = 0;
        this.row = 0;
        this.startColumn = 0;
        this.startRow = 0;
        bool loc_2 = this.IsPending();
        this.flags = CellLayoutFlags.Default;
        this.IsPending(loc_2);
        return;
    }

    internal void ApplyAlignment(RenderState renderState, SpreadsheetGear.IRange A_1, SpreadsheetGear.Advanced.Cells.IValue A_2)
    {
        // loc_5 marks a text value, loc_6 a formula, loc_1 embedded-objects mode, loc_7 overlays,
        // loc_10 the wrap argument and loc_9 the multiline argument for ApplyWrapping, loc_11 the
        // rotation, and loc_12/loc_13 the alignments.
        SpreadsheetGear.Advanced.Cells.ValueType loc_4 = A_2.Type;
        bool loc_5 = loc_4 == SpreadsheetGear.Advanced.Cells.ValueType.Text;
        bool loc_6 = A_2.HasFormula;
        bool loc_1 = renderState.HasEmbeddedObjects();
        bool loc_7 = false;
        bool loc_9 = false;
        bool loc_10 = false;
        int loc_11 = 0;
        SpreadsheetGear.HAlign loc_12 = SpreadsheetGear.HAlign.Left;
        SpreadsheetGear.VAlign loc_13 = SpreadsheetGear.VAlign.Bottom;
        // In embedded-objects mode, any value that is not literal text (non-text or a formula)
        // loses all formatting: left/bottom alignment, no rotation, no wrap, no multiline.
        if (loc_1 && (!loc_5 || loc_6)) {
            loc_7 = loc_9 = false;
            loc_10 = false;
            loc_11 = 0;
            loc_12 = SpreadsheetGear.HAlign.Left;
        }
        else {
            // Overlays apply only to literal text, never to formula results.
            loc_7 = loc_5 && !loc_6;
            // Wrapping comes from the range only for text values; Justify and Distributed below
            // can still force it.
            loc_10 = loc_5 && A_1.WrapText;
            loc_9 = true;
            loc_11 = A_1.Orientation;
            loc_12 = A_1.HorizontalAlignment;
            loc_13 = A_1.VerticalAlignment;
            // General is resolved into a concrete alignment. Logical and Error values center.
            // Otherwise: orientation 0 gives Right for non-text values unless the number format
            // index is 49, and Left for text; -90 gives Left; 255 gives Center; 90 gives Right;
            // any other positive value, such as 45, gives Left; any other negative value, such as
            // -30, gives Right.
            switch (loc_12) {
                case SpreadsheetGear.HAlign.General: {
                    if (loc_4 == SpreadsheetGear.Advanced.Cells.ValueType.Logical || loc_4 == SpreadsheetGear.Advanced.Cells.ValueType.Error) {
                        loc_12 = SpreadsheetGear.HAlign.Center;
                        break;
                    }
                    switch (loc_11) {
                        case 0: {
                            // The cast requires the range to be a Worksheet2.CellArea.
                            loc_12 = ((!loc_5 && ((Worksheet2.CellArea)A_1).GetNumberFormatObject().GetIndex() != 49) ? SpreadsheetGear.HAlign.Right : SpreadsheetGear.HAlign.Left);
                            break;
                            }
                        case -90: {
                            loc_12 = SpreadsheetGear.HAlign.Left;
                            break;
                            }
                        default:
                            switch (loc_11) {
                                case 255: {
                                    loc_12 = SpreadsheetGear.HAlign.Center;
                                    break;
                                    }
                                case 90: {
                                    loc_12 = SpreadsheetGear.HAlign.Right;
                                    break;
                                    }
                                default:
                                    loc_12 = ((loc_11>0) ? SpreadsheetGear.HAlign.Left : SpreadsheetGear.HAlign.Right);
                                    break;
                                }
                                break;
                            }
                        break;
                    }
                // Fill clears overlays, multiline, wrap and rotation, but keeps the Fill alignment
                // itself.
                case SpreadsheetGear.HAlign.Fill: {
                    loc_7 = loc_9 = false;
                    loc_10 = false;
                    loc_11 = 0;
                    break;
                    }
                // CenterAcrossSelection forces rotation 0 and leaves wrapping as the range set it.
                case SpreadsheetGear.HAlign.CenterAcrossSelection: {
                    loc_11 = 0;
                    break;
                    }
                // Justify and Distributed force wrapping even for non-text values.
                case SpreadsheetGear.HAlign.Justify:
                case SpreadsheetGear.HAlign.Distributed: {
                    loc_10 = true;
                    break;
                }
            }
            // Runs after the switch, so orientation 255 disables both wrap and multiline whatever
            // the alignment.
            if (loc_11 == 0xff) {
                loc_9 = loc_10 = false;
            }
        }
        bool loc_14 = false;
        bool loc_15 = false;
        // Edge flags are computed only outside embedded-objects mode; otherwise both stay false.
        if (!loc_1) {
            // loc_15 needs no wrapping. For text it also needs rotation 0 or strictly between -90
            // and 90; for non-text it needs a nonzero rotation in that range. Text at 45 gives
            // true, a number at 0 gives false, a number at 30 gives true, and anything at 90 or
            // 255 gives false.
            if (!loc_10) {
                if (loc_5) {
                    loc_15 = loc_11 == 0 || (loc_11 > -90 && loc_11 < 90);
                }
                else {
                    loc_15 = loc_11 != 0 && (loc_11 > -90 && loc_11 < 90);
                }
            }
            // RightAligned and Indented must already be set on this element; they cancel loc_15
            // for Right and Left alignment. Fill sets loc_14 unless the element is indented, and
            // CenterAcrossSelection always sets it.
            bool loc_16 = this.IsRightAligned();
            bool loc_17 = this.IsIndented();
            switch (loc_12) {
                case SpreadsheetGear.HAlign.Left: {
                    if (loc_17) {
                        loc_15 = false;
                    }
                    break;
                    }
                case SpreadsheetGear.HAlign.Right: {
                    if (loc_16) {
                        loc_15 = false;
                    }
                    break;
                    }
                case SpreadsheetGear.HAlign.Fill: {
                    if (loc_17) {
                        loc_15 = false;
                        break;
                    }
                    loc_14 = true;
                    break;
                    }
                case SpreadsheetGear.HAlign.CenterAcrossSelection: {
                    loc_14 = true;
                    break;
                }
            }
            // Both edge results are dropped for right-aligned or indented elements that have one
            // of them set, when the element shrinks to fit at rotation 0 or renderState marks this
            // cell dirty.
            if ((loc_16 || loc_17) && (loc_14 || loc_15) && ((this.IsShrinkToFit() && loc_11 == 0) || renderState.IsCellDirty(this.Row(), this.Column()))) {
                loc_15 = false;
                loc_14 = false;
            }
        }
        // Results are written only here; IsClipped is always reset, and ApplyWrapping runs last
        // with the wrap and multiline values.
        this.set_HorizontalAlign(loc_12);
        this.set_VerticalAlign(loc_13);
        this.set_Rotation(loc_11);
        this.HasFormula(loc_6);
        this.set_IsClipped(false);
        this.IsTopEdge(loc_14);
        this.IsBottomEdge(loc_15);
        this.HasOverlays(loc_7);
        this.IsText(loc_5);
        this.ApplyWrapping(loc_10, loc_9);
        return;
    }

    /// <summary>
    /// A_0 sets outlined, grouped and shadowed together, and A_1 sets multiline; LayoutText and
    /// UpdateBounds later branch on IsOutlined.
    /// </summary>
    internal void ApplyWrapping(bool A_0, bool A_1)
    {
        this.set_IsOutlined(A_0);
        this.set_IsGrouped(A_0);
        this.set_IsShadowed(A_0);
        this.set_IsMultiline(A_1);
        return;
    }

    internal void LayoutText(RenderState renderState, SpreadsheetGear.IRange A_1)
    {
        // Needs ApplyAlignment to have run, because it depends on the flags, rotation and
        // alignment set there.
        RenderContext loc_1 = renderState.GetItem();
        Worksheet2 loc_2 = renderState.GetSheet();
        // The font is applied before any UpdateBounds call, so every measurement below uses it.
        this.ApplyFontToSelection(A_1.Font);
        // In embedded-objects mode the formula text is shown unless FormulaHidden and
        // ProtectContents are both true; after one measurement the method ends, with no fill
        // handling and no "#" fallback.
        if (renderState.HasEmbeddedObjects()) {
            if (!A_1.FormulaHidden || !loc_2.ProtectContents) {
                this.SetText(A_1.Formula, false);
            }
            this.UpdateBounds(renderState);
            return;
        }
        // loc_3 selects height-based width checks and is also forced on for unrotated elements;
        // loc_13 makes the stall checks compare Left instead of LeftLimit.
        bool loc_3 = this.get_IsRotated();
        bool loc_13 = this.get_IsUnrotated();
        if (loc_13) {
            loc_3 = true;
        }
        bool loc_4 = this.IsText();
        // RenderCell fills textFormat from the sheet; a false result skips all text work and leads
        // to the "#" fallback for non-text values.
        bool loc_5 = this.textFormat.RenderCell(loc_2, this.row, this.column, renderState.HasRowLinks(), loc_13);
        if (loc_5) {
            // For overlay text with runs present, the runs are applied; a StyleIndex above 1 then
            // ends the method after one measurement and skips the font merge, fill and fallback.
            if (this.HasOverlays()) {
                CharBuffer.TextRun[] loc_6 = null;
                ColorPalette.GetRunsForRange(loc_2, this.Row(), this.Column(), out loc_6);
                if (loc_6 != null && loc_6.Length != 0) {
                    this.ApplyRuns(ref this.textFormat.text, loc_6);
                    if (this.get_StyleIndex() > 1) {
                        this.UpdateBounds(renderState);
                        return;
                    }
                }
            }
            // The color starts as FillColor unless textFormat has its own color; GetCellFont may
            // then change the masked style bits, the underline, the color and a print flag.
            SpreadsheetGear.Color loc_7 = this.get_FillColor();
            if (this.textFormat.HasColor()) {
                loc_7 = this.textFormat.GetColor();
            }
            FontStyle2 loc_8 = this.get_FontStyle();
            // Only the bits under mask 11 go to GetCellFont, and the merge below writes back only
            // those bits, keeping the rest of the current style.
            CellFormat.FontFlags loc_9 = (CellFormat.FontFlags)((int)loc_8 & 11);
            SpreadsheetGear.UnderlineStyle loc_10 = (((loc_8 & FontStyle2.Underline) != 0) ? SpreadsheetGear.UnderlineStyle.Single : SpreadsheetGear.UnderlineStyle.None);
            bool loc_11 = false;
            loc_2.GetCellFont(this.Row(), this.Column(), ref loc_9, ref loc_10, ref loc_7, ref loc_11);
            // A true print flag from GetCellFont turns on print suppression for the whole render
            // state, not only this cell.
            if (loc_11) {
                renderState.SetPrintSuppressed(true);
            }
            loc_8 = (FontStyle2)(((int)loc_8 & ~11) | ((int)loc_9 & 11));
            if (loc_10 == SpreadsheetGear.UnderlineStyle.Single) {
                loc_8 |= FontStyle2.Underline;
            }
            else {
                loc_8 &= ~FontStyle2.Underline;
            }
            this.set_FontStyle(loc_8);
            this.set_FillColor(loc_7);
            string loc_12 = this.textFormat.GetText().ToString();
            bool loc_14 = this.get_IsOutlined();
            // Newlines are stripped only for non-text values that are not outlined; for example,
            // an unwrapped number rendered as "1\n2" becomes "12".
            bool loc_15 = !loc_4 && !loc_14 && loc_12.Contains("\n");
            this.SetText(loc_12, loc_15);
            // A positive GetCharCount drives the fill loops below, and multiline is turned off in
            // that case.
            if (this.textFormat.GetCharCount() > 0) {
                this.set_IsMultiline(false);
            }
            this.UpdateBounds(renderState);
            int loc_16 = 0;
            bool loc_17 = this.get_HorizontalAlign() == SpreadsheetGear.HAlign.Fill;
            if (this.textFormat.GetCharCount() > 0) {
                // If the text is already wider than the cell, it is replaced by a single "#"
                // registered through AddChar, so the loops below repeat that character.
                if (this.get_WidthLimit() > this.Width()) {
                    this.set_WidthLimit(0);
                    this.textFormat.Reset();
                    loc_12 = "#";
                    this.textFormat.SetText(new CharBuffer(loc_12));
                    this.textFormat.AddChar(1, this.textFormat.GetText().CharAt(0));
                    this.SetText(loc_12, loc_15);
                    this.UpdateBounds(renderState);
                }
                // loc_18 is the number of fill positions, loc_19 the cursor passed by ref to
                // ExpandFillAt and ShrinkFillAt, loc_20 the available width (AdvanceRows(column)
                // for locked Fill cells), loc_21/loc_22 the previous LeftLimit/Left, and loc_23
                // the per-step growth samples.
                int loc_18 = this.textFormat.GetCharCount();
                int loc_19 = 0;
                int loc_20 = this.Width();
                if (this.IsLocked() && loc_17) {
                    loc_20 = renderState.AdvanceRows(this.column);
                }
                double loc_21 = this.get_LeftLimit();
                double loc_22 = this.get_Left();
                double[] loc_23 = null;
                int loc_24 = 0;
                // Rotated text grows until its width passes the cell height; other text grows
                // until get_WidthLimit passes the available width. The second loop then backs off one
                // step at a time until it fits again.
                while (loc_3 ? this.get_Width() <= this.Height() : this.get_WidthLimit() <= loc_20) {
                    this.textFormat.ExpandFillAt(ref loc_19, 1);
                    if (loc_16 == 0 && !loc_3) {
                        loc_23 = new double[loc_18];
                    }
                    loc_16++;
                    loc_12 = this.textFormat.GetText().ToString();
                    this.SetText(loc_12, loc_15);
                    this.UpdateBounds(renderState);
                    // Stops when a step did not move the measured edge, so a step that adds no
                    // width cannot keep the loop going forever.
                    if (loc_13 ? this.get_Left() <= loc_22 : this.get_LeftLimit() <= loc_21) {
                        break;
                    }
                    // After loc_18 single measured steps, the recorded growths are cycled to
                    // predict further steps without measuring each one. With growths 3 and 4,
                    // WidthLimit 20 and width 30: 20+3=23 counts, 23+4=27 counts, and 27+3=30
                    // reaches the limit, giving 2 extra steps.
                    if (loc_23 != null) {
                        loc_23[loc_24] = this.get_LeftLimit() - loc_21;
                        if (++loc_24 == loc_23.Length) {
                            double loc_25 = this.get_WidthLimit();
                            int loc_26 = 0;
                            int loc_27 = loc_16;
                            while (true) {
                                double loc_28 = loc_23[loc_26];
                                if ((loc_25 + loc_28) >= loc_20) {
                                    break;
                                }
                                loc_16++;
                                loc_25 += loc_28;
                                if (++loc_26 == loc_24) {
                                    loc_26 = 0;
                                }
                            }
                            // The predicted extra steps are spread over the loc_18 positions: each
                            // gets the quotient, and the first positions get one more until the
                            // remainder is used up. For example, 7 steps over 3 positions gives 3,
                            // 2, 2.
                            int loc_29 = (loc_16 - loc_27) / loc_18;
                            int loc_30 = (loc_16 - loc_27) % loc_18;
                            while (loc_27 < loc_16) {
                                int loc_32 = loc_29;
                                if (loc_30 != 0) {
                                    loc_30--;
                                    loc_32 = (loc_29 + 1);
                                }
                                this.textFormat.ExpandFillAt(ref loc_19, loc_32);
                                loc_27 += loc_32;
                            }
                            // Dropping the samples makes the prediction run only once per layout.
                            loc_23 = null;
                            if (loc_27 != loc_16) {
                                loc_12 = this.textFormat.GetText().ToString();
                                this.SetText(loc_12, loc_15);
                                this.UpdateBounds(renderState);
                            }
                        }
                    }
                    loc_21 = this.get_LeftLimit();
                    loc_22 = this.get_Left();
                }
                // Backs off one fill step at a time, updating the count, until the text fits or no
                // added steps remain.
                while (loc_16 != 0 && (loc_3 ? this.get_Width() >= this.Height() : this.get_WidthLimit() > loc_20)) {
                    this.textFormat.ShrinkFillAt(ref loc_19);
                    loc_16--;
                    loc_12 = this.textFormat.GetText().ToString();
                    this.SetText(loc_12, loc_15);
                    this.UpdateBounds(renderState);
                }
            }
            // Shortening is tried only when no fill was applied. A failed RenderScaled leaves loc_5
            // false, which later leads to the "#" display for non-text values.
            if (loc_16 == 0) {
                while (loc_3 ? this.get_Width() > this.Height() : this.get_WidthLimit() > this.Width()) {
                    // Each successful RenderScaled rewrites textFormat and the text is measured
                    // again; the loop ends when it fits or RenderScaled returns false.
                    if (!(loc_5 = this.textFormat.RenderScaled(loc_2, this.Row(), this.Column(), loc_13))) {
                        break;
                    }
                    loc_12 = this.textFormat.GetText().ToString();
                    this.SetText(loc_12, loc_15);
                    this.UpdateBounds(renderState);
                }
            }
            // For auto-sized cells, Fill alignment flushes any fill runs and repeats the whole
            // content across the width. Otherwise, when newlines were being stripped, the element
            // is multiline and the range wraps, wrapping is switched on and the content is set
            // again with its newlines kept.
            if (loc_5 && this.get_IsAutoSized()) {
                if (loc_17) {
                    if (this.get_RunCount() != 0) {
                        this.textFormat.FlushFill();
                        loc_12 = this.textFormat.GetText().ToString();
                        this.SetText(loc_12, loc_15);
                    }
                    this.RepeatText(renderState, this.get_Content(), loc_3, loc_13);
                }
                else if (loc_15 && this.get_IsMultiline() && A_1.WrapText) {
                    this.ApplyWrapping(true, true);
                    this.SetText(loc_12, false);
                }
            }
        }
        // Only non-text values that failed rendering get the "#" fallback; text cells never show
        // it.
        if (!loc_5 && !loc_4) {
            this.set_HorizontalAlign(SpreadsheetGear.HAlign.Center);
            if (loc_13) {
                this.set_VerticalAlign(SpreadsheetGear.VAlign.Center);
            }
            this.RepeatText(renderState, "#", loc_3, loc_13);
        }
        return;
    }

    /// <summary>
    /// Limits are set only for fixed-position elements. Outlined and unrotated: WidthLimit=Width(),
    /// Width=Height(). A quarter turn gives WidthLimit=Height() and Width=Width(); any other
    /// rotation sets both to the smaller side.
    /// </summary>
    internal void UpdateBounds(RenderState renderState)
    {
        if (this.get_IsFixedPosition()) {
            if (this.get_IsOutlined()) {
                double loc_1;
                double loc_2;
                if (this.get_IsRotated()) {
                    if (this.get_IsQuarterTurn()) {
                        loc_1 = this.Height();
                        loc_2 = this.Width();
                    }
                    else {
                        loc_2 = System.Math.Min(this.Width(), this.Height());
                        loc_1 = loc_2;
                    }
                }
                else {
                    loc_1 = this.Width();
                    loc_2 = this.Height();
                }
                this.set_WidthLimit(loc_1);
                this.set_Width(loc_2);
            }
            else {
                double loc_3;
                if (this.get_IsRotated()) {
                    if (this.IsText()) {
                        // For rotated text the limit is the height divided by the sine of the
                        // absolute rotation; for example, height 20 at 30 degrees gives 20 / 0.5 =
                        // 40. Rotated non-text gets 0.
                        float loc_4 = AngleMath.ToRadians(System.Math.Abs(this.get_Rotation()));
                        loc_3 = this.Height() / System.Math.Sin((double)loc_4);
                    }
                    else {
                        loc_3 = 0;
                    }
                }
                else {
                    // Unrotated, non-outlined elements take their limit from
                    // renderState.GetRotationAngle().
                    loc_3 = renderState.GetRotationAngle();
                }
                this.set_WidthLimit(loc_3);
            }
        }
        // The loops in LayoutText and RepeatText read get_Width, get_WidthLimit, get_Left and
        // get_LeftLimit right after this call, so it must follow every SetText.
        this.AcceptVisitor(renderState.GetItem());
        return;
    }

    internal void ClearPending(RenderState renderState)
    {
        // Calls the base Remove directly, skipping this class's pending filter, and then clears
        // Pending.
        base.Remove(renderState.GetItem(), SortOrder2.Unsorted);
        this.IsPending(false);
        return;
    }

    internal override void Remove(RenderContext A_0, SortOrder2 A_1)
    {
        // Elements are removed only if not hidden by default. For Cell elements, Custom removes
        // only pending ones and Ascending only non-pending ones, replacing the hidden check; other
        // orders keep it.
        bool loc_1 = !this.IsHidden();
        if (this.GetElementKind() == ElementKind.Cell) {
            switch (A_1) {
                case SortOrder2.Custom: {
                    loc_1 = this.IsPending();
                    break;
                }
                case SortOrder2.Ascending: {
                    loc_1 = !this.IsPending();
                    break;
                }
            }
        }
        if (loc_1) {
            base.Remove(A_0, A_1);
        }
        return;
    }

    internal void SetStart(int A_0, int A_1)
    {
        // SetStart moves both start and current position; SetPosition below moves only the current
        // one.
        this.startRow = this.row = A_0;
        this.startColumn = this.column = A_1;
        return;
    }

    internal void SetPosition(int A_0, int A_1)
    {
        this.row = A_0;
        this.column = A_1;
        return;
    }

    /// <summary>
    /// Setting a kind other than Cell turns off the pending-based filtering in Remove.
    /// </summary>
    internal void SetKind(ElementKind A_0)
    {
        this.elementKind = A_0;
        return;
    }

    /// <summary>
    /// Starts from empty and appends copies of A_1, measuring each time. It stops when the next
    /// copy would pass 65535 characters, when a copy overflows the width (that copy is removed), or
    /// when the measured edge stops moving. A_2 compares width against height, and A_3 uses Left
    /// for the stall check.
    /// </summary>
    private void RepeatText(RenderState renderState, string A_1, bool A_2, bool A_3)
    {
        this.textFormat.Reset();
        double loc_1 = 0;
        double loc_2 = 0;
        // The length cap is checked before appending, so the content never passes 65535
        // characters.
        while (this.textFormat.text.Length() + A_1.Length <= 65535) {
            this.textFormat.text.Append(A_1);
            this.SetText(this.textFormat.text.ToString(), false);
            this.UpdateBounds(renderState);
            // Example: if five "#" fit, the sixth makes the element too wide and is cut off,
            // leaving five.
            if (A_2 ? this.get_Width() > this.Height() : this.get_WidthLimit() > this.Width()) {
                this.textFormat.text.SetLength((this.textFormat.text.Length() - A_1.Length));
                this.SetText(this.textFormat.text.ToString(), false);
                return;
            }
            // The previous values start at 0, so a first copy whose edge is at or below 0 ends the
            // loop with that one copy kept.
            if (A_3 ? this.get_Left() <= loc_2 : this.get_LeftLimit() <= loc_1) {
                return;
            }
            loc_1 = this.get_LeftLimit();
            loc_2 = this.get_Left();
        }
        return;
    }

    private void SetText(string A_0, bool A_1)
    {
        // True strips every newline, which joins the lines with no separator.
        if (A_1) {
            A_0 = A_0.Replace("\n", "");
        }
        this.set_Content(A_0);
        return;
    }

    /// <summary>
    /// Set once here and changed only through SetKind.
    /// </summary>
    private ElementKind elementKind = ElementKind.Cell;

    /// <summary>
    /// List whose new elements come from CreateUIElement; removed elements go back through
    /// AddRecyclable.
    /// </summary>
    internal class CellLayoutList : UIElement.UIList<CellLayout2>
    {
        [System.Runtime.CompilerServices.SpecialName]
        internal int FirstRowStart()
        {
            // -1 means the list is empty; otherwise it is the first element's RowStart (its
            // startColumn).
            if (this.Count > 0) {
                return this.First.RowStart();
            }
            return -1;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int LastRowStart()
        {
            // Same as above, for the last element.
            if (this.Count > 0) {
                return this.Last.RowStart();
            }
            return -1;
        }

        internal void ShiftRows(RowFlags.RowShift A_0)
        {
            // A shift with no effect leaves the list untouched.
            if (!A_0.HasShift()) {
                return;
            }
            int loc_1 = A_0.First();
            int loc_2 = A_0.Last();
            int loc_3 = A_0.Delta();
            // With a negative delta, elements whose RowStart is at least First are packed to the
            // front in order and offset; all others are recycled and their slots set to null.
            if (loc_3 < 0) {
                int loc_4 = 0;
                for (int loc_5 = 0; loc_5 < this.Count; loc_5 += 1) {
                    CellLayout2 loc_6 = this[loc_5];
                    // Example: First 10, delta -3, elements at 8, 12 and 15: 8 is recycled, 12 and
                    // 15 move to slots 0 and 1 and get Offset(-3, 0), and Count becomes 2.
                    if (loc_6.RowStart() >= loc_1) {
                        int loc_7 = loc_4++;
                        CellLayout2 loc_8 = this[loc_7];
                        // Until the first element is dropped, each kept element is already in its
                        // slot and is not moved.
                        if (loc_8 != loc_6) {
                            loc_8 = loc_6;
                            this[loc_7] = loc_6;
                            this[loc_5] = null;
                        }
                        loc_8.Offset(loc_3, 0);
                    }
                    else {
                        this.AddRecyclable(loc_6);
                        this[loc_5] = null;
                    }
                }
                this.Count = loc_4;
                return;
            }
            // With zero or positive delta the list is walked backwards; elements with RowStart at
            // most Last are offset, and the others are recycled and Count is reduced.
            for (int loc_9 = this.Count - 1; loc_9 >= 0; loc_9 += -1) {
                CellLayout2 loc_10 = this[loc_9];
                if (loc_10.RowStart() <= loc_2) {
                    loc_10.Offset(loc_3, 0);
                }
                else {
                    this.AddRecyclable(loc_10);
                    this[loc_9] = null;
                    this.Count--;
                }
            }
            return;
        }

        internal override UIElement CreateUIElement()
        {
            // Factory the base list uses to create new elements.
            return new CellLayout2();
        }

        internal bool AnyDisplayChange(RenderState renderState)
        {
            // Stops at the first element that reports a change; each check reuses the same
            // draw-cache element.
            for (int loc_1 = 0; loc_1 < this.Count; loc_1 += 1) {
                if (this[loc_1].HasDisplayChange(renderState)) {
                    return true;
                }
            }
            return false;
        }

        internal void UpdateCells(RenderState renderState)
        {
            RenderContext loc_1 = renderState.GetItem();
            SheetRenderer loc_2 = renderState.GetHost();
            PivotItemList loc_3 = loc_2.GetGridRenderer();
            BorderRenderer loc_4 = loc_2.GetCommentRenderer();
            RangeIndex loc_5 = renderState.GetDirtyList();
            // loc_6 marks a blocked render state and gates every pending-clearing step below.
            bool loc_6 = renderState.IsBlocked();
            DrawStatus loc_7 = renderState.GetCellState();
            bool loc_8 = false;
            bool loc_9 = false;
            bool loc_10 = false;
            // Repaint sets all three flags and Relayout sets the first two; any other status
            // leaves them false.
            switch (loc_7) {
                case DrawStatus.Repaint: {
                    loc_8 = true;
                    loc_9 = true;
                    loc_10 = true;
                    break;
                }
                case DrawStatus.Relayout: {
                    loc_8 = true;
                    loc_9 = true;
                    break;
                }
            }
            for (int loc_11 = 0; loc_11 < this.Count; loc_11 += 1) {
                CellLayout2 loc_12 = this[loc_11];
                // Border cells clear Pending only when blocked, always get their border range
                // drawn, and then skip all later checks.
                if (loc_12.IsBorderCell()) {
                    if (loc_6) {
                        loc_12.ClearPending(renderState);
                    }
                    loc_4.ApplyBorderRange(renderState, loc_12.GetBounds());
                    continue;
                }
                // On Repaint, overflowing elements are removed with Ascending order, which for
                // Cell elements removes only non-pending ones.
                if (loc_12.IsOverflowing2()) {
                    if (loc_10) {
                        loc_12.Remove(loc_1, SortOrder2.Ascending);
                    }
                    if (loc_3.FindMatch(loc_12) == null) {
                        if (loc_12.get_IsAutoSized()) {
                            // && binds tighter than ||: an element is added on Relayout or
                            // Repaint, or when blocked and its RowStart row is in the dirty list.
                            if (loc_8 || loc_6 && loc_5.ContainsRow(loc_12.RowStart())) {
                                loc_3.Add2(loc_12);
                            }
                        }
                        // The border range is drawn only when the grid renderer had no match for
                        // this element.
                        loc_4.ApplyBorderRange(renderState, loc_12.GetBounds());
                    }
                    continue;
                }
                // The rest clear Pending only when blocked, either on Relayout/Repaint or when the
                // dirty list contains (ColumnStart, RowStart); when not blocked, nothing happens
                // to them.
                if (loc_6 && (loc_9 || loc_5.Contains(loc_12.ColumnStart(), loc_12.RowStart()))) {
                    loc_12.ClearPending(renderState);
                }
            }
            return;
        }
    }
}
