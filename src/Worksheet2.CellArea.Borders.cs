/*
 * Reads and writes cell borders for a range, and steps through the cells and text runs that a font
 * change has to reach. A border setter on BorderCollection, or on one of its eight Border items,
 * fills a BorderUpdate with the sides to change and the new colour, line style or weight.
 * BorderUpdate.Apply then walks the range with a CellEnumerator and writes a side only where
 * Commit reports a change. Getters first call BorderCollection.EnsureLoaded, which rereads the
 * sides of every area into the collection and its items whenever the sheet's LastModifiedStamp
 * differs from the stored one, so all items share one cached snapshot. FontWalker moves a
 * CellEnumerator over whole cells and then moves a run editor over rich-text runs, while
 * CellEnumerator supplies the current cell format and takes editable formats when they are asked
 * for.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, ITab
{
    internal partial class CellArea : IEnumerable, IRange, IHyperlinks, IPrintable
    {
        /// <summary>
        /// Holds one pending border change: the *Set flags record which sides were marked and which
        /// property a setter supplied, and Apply writes that change to every matching side in an
        /// area. A default instance has nothing marked, so a setter marks sides with MarkAllEdges
        /// or MarkIndex and sets one property before it calls Apply.
        /// </summary>
        private struct BorderUpdate
        {
            /// <summary>
            /// Marks the four outer edges and both inside directions but not the diagonals, so
            /// whole-collection setters leave diagonal borders as they are.
            /// </summary>
            internal void MarkAllEdges()
            {
                this.edgeBottomSet = true;
                this.edgeLeftSet = true;
                this.edgeRightSet = true;
                this.edgeTopSet = true;
                this.insideHorizontalSet = true;
                this.insideVerticalSet = true;
            }

            /// <summary>
            /// Marks only the one side named by index. A BordersIndex value that is not listed sets
            /// no flag, and Apply then writes no side.
            /// </summary>
            internal void MarkIndex(BordersIndex index)
            {
                switch (index)
                {
                    case BordersIndex.DiagonalDown:
                        {
                            this.diagonalDownSet = true;
                            break;
                        }

                    case BordersIndex.DiagonalUp:
                        {
                            this.diagonalUpSet = true;
                            break;
                        }

                    case BordersIndex.EdgeTop:
                        {
                            this.edgeTopSet = true;
                            break;
                        }

                    case BordersIndex.EdgeBottom:
                        {
                            this.edgeBottomSet = true;
                            break;
                        }

                    case BordersIndex.EdgeLeft:
                        {
                            this.edgeLeftSet = true;
                            break;
                        }

                    case BordersIndex.EdgeRight:
                        {
                            this.edgeRightSet = true;
                            break;
                        }

                    case BordersIndex.InsideHorizontal:
                        {
                            this.insideHorizontalSet = true;
                            break;
                        }

                    case BordersIndex.InsideVertical:
                        {
                            this.insideVerticalSet = true;
                            break;
                        }
                }
            }

            /// <summary>
            /// Stores a ready colour and sets formatSet, which sends Commit down its colour path;
            /// any line style or weight on the same update is then not used.
            /// </summary>
            [SpecialName]
            internal void SetFormat(ColorValue2 value)
            {
                this.color = value;
                this.formatSet = true;
            }

            [SpecialName]
            internal void SetLineStyle(LineStyle value)
            {
                this.lineStyle = value;
                this.lineStyleSet = true;
            }

            /// <summary>
            /// Also sets formatSet, so Commit treats a theme colour as a colour change; the tint is
            /// filled in later from each edge's present colour.
            /// </summary>
            [SpecialName]
            internal void SetThemeColor(SpreadsheetGear.Themes.ColorSchemeIndex value)
            {
                this.themeColor = value;
                this.themeColorSet = true;
                this.formatSet = true;
            }

            /// <summary>
            /// Takes the integer tint value. Like SetThemeColor it sets formatSet, and Commit pairs
            /// the tint with each edge's present theme colour.
            /// </summary>
            [SpecialName]
            internal void SetTintAndShade(int value)
            {
                this.tintAndShade = value;
                this.tintAndShadeSet = true;
                this.formatSet = true;
            }

            /// <summary>
            /// Does not set formatSet. Commit takes the weight path whenever neither a colour nor a
            /// line style was given.
            /// </summary>
            [SpecialName]
            internal void SetWeight(BorderWeight value)
            {
                this.weight = value;
                this.weightSet = true;
            }

            /// <summary>
            /// Changes the edge field in place as the update asks and returns true only when the
            /// result differs from the edge as it was loaded, which lets ApplyEdge leave unchanged
            /// cells alone. If both a theme colour and a tint were given, the theme branch wins and
            /// the tint comes from the edge rather than from the update.
            /// </summary>
            private bool Commit()
            {
                BorderEdge previous = this.edge;
                if (this.formatSet)
                {
                    if (this.themeColorSet)
                    {
                        // A new theme colour is combined with GetTint of the edge's present
                        // colour source, so that part of the old colour carries over.
                        this.color = ColorValue2.FromTheme(this.themeColor, this.edge.GetColorSource().GetTint());
                    }
                    else if (this.tintAndShadeSet)
                    {
                        // A tint on its own keeps the edge's present theme colour (GetThemeColor) and
                        // only replaces the tint.
                        this.color = ColorValue2.FromTheme(this.edge.GetColorSource().GetThemeColor(true), this.tintAndShade);
                    }
                    this.edge.SetColorSource(this.color);
                    // When IsNone holds for the new colour, the edge is switched off. Otherwise
                    // a colour given to an edge with no line also gets a thin line, so the colour
                    // can show.
                    if (this.color.IsNone())
                    {
                        this.edge.SetStyle(BorderStyle3.None);
                    }
                    else if (this.edge.GetStyle() == BorderStyle3.None)
                    {
                        this.edge.SetStyle(BorderStyle3.Thin);
                    }
                }
                else
                {
                    // A line style keeps the edge's present weight. Otherwise the update's weight
                    // is paired with the edge's present line style, so setting only a weight keeps
                    // each side's line style.
                    if (this.lineStyleSet)
                    {
                        this.edge.SetStyle(BorderEdge.FromLineStyle(this.lineStyle, this.edge.GetWeight()));
                    }
                    else
                    {
                        this.edge.SetStyle(BorderEdge.FromWeightAndLineStyle(this.weight, this.edge.GetLineStyle()));
                    }
                    // After a style change, a visible edge whose colour source satisfies IsNone
                    // gets the default colour, and an edge with no line has its colour cleared.
                    // This keeps colour and style consistent.
                    if (this.edge.GetStyle() != BorderStyle3.None)
                    {
                        if (this.edge.GetColorSource().IsNone())
                        {
                            this.edge.ResetToDefaultColor();
                        }
                    }
                    else
                    {
                        this.edge.ClearColor();
                    }
                }
                // Compares against the edge as it stood before this call. True means the side
                // really changed, which is the only case in which ApplyEdge writes.
                return !previous.IsSameAs(ref this.edge);
            }

            /// <summary>
            /// Loads the side at index from the current cell's border and runs Commit on it. Only
            /// on a change does it ask the cursor for an editable format, write the side and set
            /// ApplyBorder, so cells whose side already matches are never made editable.
            /// </summary>
            private void ApplyEdge(ref CellEnumerator cursor, BordersIndex index)
            {
                this.edge = cursor.Current().Border().GetEdge(index);
                if (this.Commit())
                {
                    CellFormat2 cellFormat = cursor.GetEditable();
                    cellFormat.SetBorderSide(index, this.edge);
                    cellFormat.SetApplyBorder(true);
                }
            }

            /// <summary>
            /// Validates the area for an edit, walks every cell that the cursor yields, decides for
            /// each cell which sides the marked flags reach, and requests CommitChange for borders
            /// once after the whole walk. Which sides a cell gets depends on where it lies within
            /// the cursor's struct96_0 range.
            /// </summary>
            internal void Apply(CellArea area)
            {
                area.ValidateEdit(false, false, false, true);
                CellEnumerator cursor = new CellEnumerator(area, true);
                // A null Current ends the walk; MoveNext at the bottom of the loop advances it.
                while (cursor.Current() != null)
                {
                    int column = cursor.GetColumn();
                    int row = cursor.GetRow();
                    // Left and right sides are considered only for rows inside struct96_0. Example
                    // with columns 2 to 4 and both edgeLeft and insideVertical set: column 2 gets
                    // its left side through edgeLeft, and columns 3 and 4 get theirs through
                    // insideVertical, so each inside line is written on both cells that share it.
                    if (cursor.struct96_0.ContainsRow(row))
                    {
                        if (column <= cursor.struct96_0.FirstColumn())
                        {
                            // At the first column the left side counts as an outer edge, except
                            // that while IsAtEnd is set the inside-vertical flag decides instead.
                            if (cursor.IsAtEnd() ? this.insideVerticalSet : this.edgeLeftSet)
                            {
                                this.ApplyEdge(ref cursor, BordersIndex.EdgeLeft);
                            }
                        }
                        else if (column <= cursor.struct96_0.LastColumn() && this.insideVerticalSet)
                        {
                            this.ApplyEdge(ref cursor, BordersIndex.EdgeLeft);
                        }
                        // This mirrors the left side. At the last column the right side counts as
                        // an outer edge, and columns from the first up to but not including the
                        // last get it through insideVertical; in the 2 to 4 example that is
                        // columns 2 and 3.
                        if (column >= cursor.struct96_0.LastColumn())
                        {
                            if (cursor.IsAtEnd() ? this.insideVerticalSet : this.edgeRightSet)
                            {
                                this.ApplyEdge(ref cursor, BordersIndex.EdgeRight);
                            }
                        }
                        else if (column >= cursor.struct96_0.FirstColumn() && this.insideVerticalSet)
                        {
                            this.ApplyEdge(ref cursor, BordersIndex.EdgeRight);
                        }
                    }
                    // Top and bottom sides follow the same pattern for columns inside struct96_0,
                    // with IsSkipped in place of IsAtEnd choosing between the inside-horizontal
                    // flag and the outer flag at the first and last rows.
                    if (cursor.struct96_0.ContainsColumn(column))
                    {
                        if (row <= cursor.struct96_0.Top())
                        {
                            if (cursor.IsSkipped() ? this.insideHorizontalSet : this.edgeTopSet)
                            {
                                this.ApplyEdge(ref cursor, BordersIndex.EdgeTop);
                            }
                        }
                        else if (row <= cursor.struct96_0.Bottom() && this.insideHorizontalSet)
                        {
                            this.ApplyEdge(ref cursor, BordersIndex.EdgeTop);
                        }
                        if (row >= cursor.struct96_0.Bottom())
                        {
                            if (cursor.IsSkipped() ? this.insideHorizontalSet : this.edgeBottomSet)
                            {
                                this.ApplyEdge(ref cursor, BordersIndex.EdgeBottom);
                            }
                        }
                        else if (row >= cursor.struct96_0.Top() && this.insideHorizontalSet)
                        {
                            this.ApplyEdge(ref cursor, BordersIndex.EdgeBottom);
                        }
                    }
                    // Diagonals have no outer or inside form: each marked diagonal goes on every
                    // cell within struct96_0.
                    if (cursor.struct96_0.ContainsCell(row, column))
                    {
                        if (this.diagonalDownSet)
                        {
                            this.ApplyEdge(ref cursor, BordersIndex.DiagonalDown);
                        }
                        if (this.diagonalUpSet)
                        {
                            this.ApplyEdge(ref cursor, BordersIndex.DiagonalUp);
                        }
                    }
                    cursor.MoveNext();
                }
                area.CommitChange(CalcRequest.Borders);
            }

            /// <summary>
            /// The side being worked on. ApplyEdge loads it, and Commit changes it in place before
            /// it is written back.
            /// </summary>
            private BorderEdge edge;

            /// <summary>
            /// The colour that Commit writes. SetFormat sets it directly, or Commit rebuilds it
            /// from a theme colour or a tint.
            /// </summary>
            private ColorValue2 color;

            /// <summary>
            /// Chooses the colour path in Commit over the line style and weight path.
            /// </summary>
            private bool formatSet;

            /// <summary>
            /// This flag and the following side flags are set by MarkIndex or MarkAllEdges and read
            /// by Apply. An inside flag also governs the matching sides of cells away from the
            /// outer edges.
            /// </summary>
            private bool diagonalDownSet;

            private bool diagonalUpSet;

            private bool edgeBottomSet;

            private bool edgeLeftSet;

            private bool edgeRightSet;

            private bool edgeTopSet;

            private bool insideHorizontalSet;

            private bool insideVerticalSet;

            /// <summary>
            /// Each value a setter supplies comes with a flag that tells Commit whether it was
            /// given.
            /// </summary>
            private LineStyle lineStyle;

            private bool lineStyleSet;

            private SpreadsheetGear.Themes.ColorSchemeIndex themeColor;

            private bool themeColorSet;

            private int tintAndShade;

            private bool tintAndShadeSet;

            private BorderWeight weight;

            private bool weightSet;
        }

        private sealed partial class BorderCollection : IBorders
        {
            /// <summary>
            /// Counts the items that received at least one side in the last load. Interior sides go
            /// to the inside items and border sides go to the edge items, so a single-cell range
            /// never loads the two inside items.
            /// </summary>
            public int Count
            {
                get
                {
                    this.EnsureLoaded();
                    int count = 0;
                    for (int i = 0; i < this.borderItems.Length; i++)
                    {
                        if (this.borderItems[i].loaded)
                        {
                            count++;
                        }
                    }
                    return count;
                }
            }

            public IWorkbookSet WorkbookSet
            {
                get
                {
                    return this.range.GetWorkbookData();
                }
            }

            /// <summary>
            /// Reports the colour merged from the outer sides; ColorDefined says whether all of
            /// them agreed.
            /// </summary>
            public Color Color
            {
                get
                {
                    this.EnsureLoaded();
                    return this.borderColorValue.ToColor(this.range.worksheet.parentWorkbook, true);
                }
                // Sets the colour on all outer and inside sides of the range but not on the
                // diagonals. MarkChanged runs EnsureValid on the range before the walk starts.
                set
                {
                    this.MarkChanged();
                    BorderUpdate update = default(BorderUpdate);
                    update.MarkAllEdges();
                    update.SetFormat(ColorValue2.FromCellColor(value, true));
                    update.Apply(this.range);
                }
            }

            /// <summary>
            /// Becomes false once any merged outer side has a colour source that differs from the
            /// first one read.
            /// </summary>
            public bool ColorDefined
            {
                get
                {
                    this.EnsureLoaded();
                    return this.colorDefined;
                }
            }

            public int ColorIndex
            {
                get
                {
                    this.EnsureLoaded();
                    return this.borderColorValue.ToColorIndex(this.range.worksheet.parentWorkbook, true);
                }
                // Uses the same all-sides walk as the Color setter, with the colour given as an
                // index.
                set
                {
                    this.MarkChanged();
                    BorderUpdate update = default(BorderUpdate);
                    update.MarkAllEdges();
                    update.SetFormat(ColorValue2.FromColorIndex(value));
                    update.Apply(this.range);
                }
            }

            /// <summary>
            /// Line style of the first outer side that was merged; LineStyleDefined says whether
            /// the other outer sides matched it.
            /// </summary>
            public LineStyle LineStyle
            {
                get
                {
                    this.EnsureLoaded();
                    return this.lineStyle;
                }
                set
                {
                    this.MarkChanged();
                    BorderUpdate update = default(BorderUpdate);
                    update.MarkAllEdges();
                    update.SetLineStyle(value);
                    update.Apply(this.range);
                }
            }

            /// <summary>
            /// Returns isInside, which MergeEdge clears together with isLinked whenever a merged
            /// side differs in line style or weight, so this value and WeightDefined always agree.
            /// </summary>
            public bool LineStyleDefined
            {
                get
                {
                    this.EnsureLoaded();
                    return this.isInside;
                }
            }

            public SpreadsheetGear.Themes.ColorSchemeIndex ThemeColor
            {
                get
                {
                    this.EnsureLoaded();
                    return this.borderColorValue.GetThemeColor(true);
                }
                // Each side keeps its own present tint and takes the new theme colour, because
                // Commit reads the tint per edge.
                set
                {
                    this.MarkChanged();
                    BorderUpdate update = default(BorderUpdate);
                    update.MarkAllEdges();
                    update.SetThemeColor(value);
                    update.Apply(this.range);
                }
            }

            public double TintAndShade
            {
                get
                {
                    this.EnsureLoaded();
                    return this.borderColorValue.GetTintAndShade();
                }
                // Each side keeps its own present theme colour, because Commit reads it per edge
                // and only replaces the tint.
                set
                {
                    this.MarkChanged();
                    BorderUpdate update = default(BorderUpdate);
                    update.MarkAllEdges();
                    // TintAndShade is stored as a short, so ToTintValue converts the double before
                    // it reaches the update.
                    update.SetTintAndShade(ColorValue2.ToTintValue(value));
                    update.Apply(this.range);
                }
            }

            public BorderWeight Weight
            {
                get
                {
                    this.EnsureLoaded();
                    return this.borderWeight;
                }
                // Each side keeps its present line style, and Commit combines the new weight with
                // it.
                set
                {
                    this.MarkChanged();
                    BorderUpdate update = default(BorderUpdate);
                    update.MarkAllEdges();
                    update.SetWeight(value);
                    update.Apply(this.range);
                }
            }

            public bool WeightDefined
            {
                get
                {
                    this.EnsureLoaded();
                    return this.isLinked;
                }
            }

            /// <summary>
            /// Creates one Border item for each BordersIndex value from 0 to 7. SetEdge finds an
            /// item by casting the index back to int, so an item's array position equals its index
            /// value.
            /// </summary>
            internal BorderCollection(CellArea owner)
            {
                this.range = owner;
                this.borderItems = new BorderCollection.Border[8];
                for (int i = 0; i < 8; i++)
                {
                    this.borderItems[i] = new BorderCollection.Border(this, (BordersIndex)i);
                }
            }

            /// <summary>
            /// Folds one outer side into the collection summary. The first side after a reset seeds
            /// colour, line style and weight and sets all three defined flags; later sides can only
            /// clear flags. A line style or weight mismatch clears both isLinked and isInside and
            /// returns early. Only sides on the area borders and winning neighbour sides reach
            /// here, so inside sides never affect the summary.
            /// </summary>
            private void MergeEdge(BorderEdge edge)
            {
                if (this.Loaded)
                {
                    if (ColorValue2.AreDifferent(this.borderColorValue, edge.GetColorSource()))
                    {
                        this.colorDefined = false;
                    }
                    if (this.lineStyle != edge.GetLineStyle() || this.borderWeight != edge.GetWeight())
                    {
                        this.isLinked = (this.isInside = false);
                        return;
                    }
                }
                else
                {
                    this.borderColorValue = edge.GetColorSource();
                    this.colorDefined = true;
                    this.lineStyle = edge.GetLineStyle();
                    this.isInside = true;
                    this.borderWeight = edge.GetWeight();
                    this.isLinked = true;
                    this.Loaded = true;
                }
            }

            /// <summary>
            /// Passes a side to the item for its index. ApplyCellBorders calls this for every side
            /// of every cell it reads, inside sides included.
            /// </summary>
            private void SetEdge(BorderEdge edge, BordersIndex index)
            {
                this.borderItems[(int)index].MergeEdge(edge);
            }

            /// <summary>
            /// Rebuilds the cached summary and all items only when the sheet's LastModifiedStamp
            /// differs from the stamp kept in colorValue, so repeated getters between edits cost
            /// one comparison. The rebuild first clears every loaded flag so that MergeEdge seeds
            /// afresh, and then reads each column of each area from top to bottom.
            /// </summary>
            private void EnsureLoaded()
            {
                Worksheet2 sheet = this.range.worksheet;
                if (this.colorValue == sheet.LastModifiedStamp())
                {
                    return;
                }
                sheet.BeginAccess();
                this.Loaded = false;
                for (int i = 0; i < this.borderItems.Length; i++)
                {
                    this.borderItems[i].loaded = false;
                }
                sheet.parentWorkbook.method_70();
                int areaCount = this.range.GetAreaCount();
                for (int j = 0; j < areaCount; j++)
                {
                    // Area 0 is the range's own struct96_0; later areas come from GetAreaArray.
                    CellRange area = (j == 0) ? this.range.struct96_0 : this.range.GetAreaArray()[j];
                    int lastColumn = area.LastColumn();
                    int column = area.FirstColumn();
                    while (column <= lastColumn)
                    {
                        // The top row is always read, so the top edge and the neighbour above it
                        // are merged.
                        int row = area.Top();
                        int bottom = area.Bottom();
                        CellFormat2 cell = sheet.GetCellAt(row, column);
                        this.ApplyCellBorders(cell, area, row, column);
                        // Example: for rows 5 to 5 only row 5 is read. For rows 5 to 6 the inner
                        // loop does not run, and row 6 is read below as the bottom row.
                        if (++row <= bottom)
                        {
                            while (row < bottom)
                            {
                                cell = sheet.GetCellAt(row, column);
                                this.ApplyCellBorders(cell, area, row, column);
                                int next = row;
                                // Rows between row and the value that FindNearestBoundary leaves
                                // in next are not read. At the first and last column the
                                // neighbouring column is asked too and the smaller row is kept,
                                // because ApplyCellBorders also reads that neighbour's facing side
                                // through ExtendEdge.
                                sheet.FindNearestBoundary(ref next, column);
                                if (column == area.FirstColumn() && column != 0)
                                {
                                    int leftNext = row;
                                    sheet.FindNearestBoundary(ref leftNext, column - 1);
                                    if (leftNext < next)
                                    {
                                        next = leftNext;
                                    }
                                }
                                if (column == area.LastColumn() && column != SpreadsheetLimits.MaxColumnIndex)
                                {
                                    int rightNext = row;
                                    sheet.FindNearestBoundary(ref rightNext, column + 1);
                                    if (rightNext < next)
                                    {
                                        next = rightNext;
                                    }
                                }
                                row = next;
                            }
                            // The bottom row is read separately, so the bottom edge is merged even
                            // when the skipping passed over the rows above it.
                            cell = sheet.GetCellAt(bottom, column);
                            this.ApplyCellBorders(cell, area, bottom, column);
                        }
                        column++;
                    }
                    // Stored after an area has been read; later getters compare the sheet's stamp
                    // against it to decide whether to rebuild.
                    this.colorValue = sheet.LastModifiedStamp();
                }
            }

            /// <summary>
            /// Sorts a cell's sides into outer and inside items by where the cell lies in the area.
            /// Sides on the area border are merged into the collection summary, may be replaced by
            /// the neighbour's facing side through ExtendEdge, and go to the Edge items. Other
            /// sides go to InsideHorizontal or InsideVertical, and the diagonals always go to their
            /// own items.
            /// </summary>
            private void ApplyCellBorders(CellFormat2 cell, CellRange area, int row, int column)
            {
                CellBorders borders = cell.Border();
                BorderEdge top = borders.GetEdge(BordersIndex.EdgeTop);
                BorderEdge left = borders.GetEdge(BordersIndex.EdgeLeft);
                BorderEdge bottom = borders.GetEdge(BordersIndex.EdgeBottom);
                BorderEdge right = borders.GetEdge(BordersIndex.EdgeRight);
                BorderEdge diagonalDown = borders.GetEdge(BordersIndex.DiagonalDown);
                BorderEdge diagonalUp = borders.GetEdge(BordersIndex.DiagonalUp);
                BordersIndex topIndex = BordersIndex.InsideHorizontal;
                BordersIndex bottomIndex = BordersIndex.InsideHorizontal;
                BordersIndex leftIndex = BordersIndex.InsideVertical;
                BordersIndex rightIndex = BordersIndex.InsideVertical;
                if (row == area.Top())
                {
                    this.MergeEdge(top);
                    // Row 0 has no row above it, so no neighbour is read there; the checks below
                    // guard the other sides against MaxRowIndex and MaxColumnIndex in the same
                    // way.
                    if (row > 0)
                    {
                        this.ExtendEdge(ref top, row - 1, column, BordersIndex.EdgeBottom);
                    }
                    topIndex = BordersIndex.EdgeTop;
                }
                if (row == area.Bottom())
                {
                    this.MergeEdge(bottom);
                    if (row < SpreadsheetLimits.MaxRowIndex)
                    {
                        this.ExtendEdge(ref bottom, row + 1, column, BordersIndex.EdgeTop);
                    }
                    bottomIndex = BordersIndex.EdgeBottom;
                }
                if (column == area.FirstColumn())
                {
                    this.MergeEdge(left);
                    if (column > 0)
                    {
                        this.ExtendEdge(ref left, row, column - 1, BordersIndex.EdgeRight);
                    }
                    leftIndex = BordersIndex.EdgeLeft;
                }
                if (column == area.LastColumn())
                {
                    this.MergeEdge(right);
                    if (column < SpreadsheetLimits.MaxColumnIndex)
                    {
                        this.ExtendEdge(ref right, row, column + 1, BordersIndex.EdgeLeft);
                    }
                    rightIndex = BordersIndex.EdgeRight;
                }
                this.SetEdge(top, topIndex);
                this.SetEdge(left, leftIndex);
                this.SetEdge(right, rightIndex);
                this.SetEdge(bottom, bottomIndex);
                this.SetEdge(diagonalDown, BordersIndex.DiagonalDown);
                this.SetEdge(diagonalUp, BordersIndex.DiagonalUp);
            }

            /// <summary>
            /// Runs EnsureValid on the range before a setter builds its update.
            /// </summary>
            private void MarkChanged()
            {
                this.range.EnsureValid();
            }

            /// <summary>
            /// Reads the neighbour cell's side that faces this cell, for example the bottom side of
            /// the cell above for a top edge. When CompareBorders ranks the neighbour's side above
            /// the cell's own, the neighbour's side replaces it through the ref parameter and is
            /// merged into the summary too. The reported outer edge is therefore whichever of the
            /// two shared sides wins.
            /// </summary>
            private void ExtendEdge(ref BorderEdge edge, int row, int column, BordersIndex index)
            {
                BorderEdge neighbour = this.range.worksheet.GetCellAt(row, column).Border().GetEdge(index);
                if (neighbour.CompareBorders(false, edge, false, this.range.worksheet.parentWorkbook) > 0)
                {
                    edge = neighbour;
                    this.MergeEdge(edge);
                }
            }

            /// <summary>
            /// One of the eight per-index views. Getters go through the owner's EnsureLoaded, so
            /// every item is refreshed together from one pass. Setters mark only this item's index
            /// and run the same BorderUpdate walk over the owner's range; for an inside index that
            /// walk writes the matching sides of interior cells, and for a diagonal index it writes
            /// every cell.
            /// </summary>
            private sealed class Border : IBorderStyle, IBorder
            {
                public IWorkbookSet WorkbookSet
                {
                    get
                    {
                        return this.owner.WorkbookSet;
                    }
                }

                public Color Color
                {
                    get
                    {
                        this.EnsureLoaded();
                        return this.color.ToColor(this.owner.range.worksheet.parentWorkbook, true);
                    }
                    // Only this index is marked, so the other sides of the range keep their
                    // colour.
                    set
                    {
                        this.MarkChanged();
                        BorderUpdate update = default(BorderUpdate);
                        update.MarkIndex(this.index);
                        update.SetFormat(ColorValue2.FromCellColor(value, true));
                        update.Apply(this.owner.range);
                    }
                }

                public bool ColorDefined
                {
                    get
                    {
                        this.EnsureLoaded();
                        return this.colorDefined;
                    }
                }

                public int ColorIndex
                {
                    get
                    {
                        this.EnsureLoaded();
                        return this.color.ToColorIndex(this.owner.range.worksheet.parentWorkbook, true);
                    }
                    set
                    {
                        this.MarkChanged();
                        BorderUpdate update = default(BorderUpdate);
                        update.MarkIndex(this.index);
                        update.SetFormat(ColorValue2.FromColorIndex(value));
                        update.Apply(this.owner.range);
                    }
                }

                public LineStyle LineStyle
                {
                    get
                    {
                        this.EnsureLoaded();
                        return this.lineStyle;
                    }
                    set
                    {
                        this.MarkChanged();
                        BorderUpdate update = default(BorderUpdate);
                        update.MarkIndex(this.index);
                        update.SetLineStyle(value);
                        update.Apply(this.owner.range);
                    }
                }

                public bool LineStyleDefined
                {
                    get
                    {
                        this.EnsureLoaded();
                        return this.lineStyleDefined;
                    }
                }

                public SpreadsheetGear.Themes.ColorSchemeIndex ThemeColor
                {
                    get
                    {
                        this.EnsureLoaded();
                        return this.color.GetThemeColor(true);
                    }
                    set
                    {
                        this.MarkChanged();
                        BorderUpdate update = default(BorderUpdate);
                        update.MarkIndex(this.index);
                        update.SetThemeColor(value);
                        update.Apply(this.owner.range);
                    }
                }

                public double TintAndShade
                {
                    get
                    {
                        this.EnsureLoaded();
                        return this.color.GetTintAndShade();
                    }
                    set
                    {
                        this.MarkChanged();
                        BorderUpdate update = default(BorderUpdate);
                        update.MarkIndex(this.index);
                        update.SetTintAndShade(ColorValue2.ToTintValue(value));
                        update.Apply(this.owner.range);
                    }
                }

                public BorderWeight Weight
                {
                    get
                    {
                        this.EnsureLoaded();
                        return this.weight;
                    }
                    set
                    {
                        this.MarkChanged();
                        BorderUpdate update = default(BorderUpdate);
                        update.MarkIndex(this.index);
                        update.SetWeight(value);
                        update.Apply(this.owner.range);
                    }
                }

                /// <summary>
                /// Cleared together with lineStyleDefined, so the two always agree.
                /// </summary>
                public bool WeightDefined
                {
                    get
                    {
                        this.EnsureLoaded();
                        return this.weightDefined;
                    }
                }

                internal Border(BorderCollection owner, BordersIndex index)
                {
                    this.owner = owner;
                    this.index = index;
                }

                /// <summary>
                /// Uses the same merge rule as the collection's MergeEdge, kept per item. The first
                /// side seeds the values, a later side with a different colour clears colorDefined,
                /// and a style or weight mismatch clears both lineStyleDefined and weightDefined.
                /// </summary>
                internal void MergeEdge(BorderEdge edge)
                {
                    if (this.loaded)
                    {
                        if (ColorValue2.AreDifferent(this.color, edge.GetColorSource()))
                        {
                            this.colorDefined = false;
                        }
                        if (this.lineStyle != edge.GetLineStyle() || this.weight != edge.GetWeight())
                        {
                            this.weightDefined = (this.lineStyleDefined = false);
                            return;
                        }
                    }
                    else
                    {
                        this.color = edge.GetColorSource();
                        this.colorDefined = true;
                        this.lineStyle = edge.GetLineStyle();
                        this.lineStyleDefined = true;
                        this.weight = edge.GetWeight();
                        this.weightDefined = true;
                        this.loaded = true;
                    }
                }

                private void EnsureLoaded()
                {
                    this.owner.EnsureLoaded();
                }

                internal void MarkChanged()
                {
                    this.owner.MarkChanged();
                }

                /// <summary>
                /// Returns the raw merged colour value rather than a converted Color or colour
                /// index.
                /// </summary>
                [SpecialName]
                public ColorValue2 GetColor()
                {
                    this.EnsureLoaded();
                    return this.color;
                }

                /// <summary>
                /// Writes a ready colour value to this item's index through the colour path of
                /// Commit, like the Color setter but without the conversion from Color.
                /// </summary>
                [SpecialName]
                public void SetColor(ColorValue2 value)
                {
                    this.MarkChanged();
                    BorderUpdate update = default(BorderUpdate);
                    update.MarkIndex(this.index);
                    update.SetFormat(value);
                    update.Apply(this.owner.range);
                }

                /// <summary>
                /// Internal so that the owner's EnsureLoaded can clear it before a rebuild; Count
                /// also reads it.
                /// </summary>
                internal bool loaded;

                private readonly BorderCollection owner;

                private ColorValue2 color;

                private bool colorDefined;

                private BordersIndex index;

                private LineStyle lineStyle;

                private bool lineStyleDefined;

                private BorderWeight weight;

                private bool weightDefined;
            }
        }

        /// <summary>
        /// Steps through every font that a font change on a range or on a span of characters must
        /// reach. It can start in range mode on whole cells through a CellEnumerator; for a
        /// FormatState owner it then scans the range's cells for rich-text runs and walks them with
        /// a run editor, while a CharacterSpan owner walks its span's runs. method_0 to method_3
        /// act on the present position, and method_4 moves that position on.
        /// </summary>
        private struct FontWalker
        {
            /// <summary>
            /// Works out the owner's kind by casting: format is set for a FormatState owner and
            /// span for a CharacterSpan owner, and the owning range is validated for an edit in
            /// either case. Range mode is used for a FormatState owner and for a span that starts
            /// at character 0, and a span owner also gets a run editor over its span.
            /// </summary>
            internal FontWalker(CellArea.FormatState.FontFormat font)
            {
                CellArea.FormatState format = font.owner as CellArea.FormatState;
                CellArea.FormatState.CharacterSpan span = font.owner as CellArea.FormatState.CharacterSpan;
                this.source = format;
                if (format != null)
                {
                    format.Range3().ValidateEdit(false, false, false, true);
                }
                else
                {
                    span.OwnerRange().ValidateEdit(false, false, false, true);
                }
                this.usingRange = false;
                this.cursor = default(CellArea.CellEnumerator);
                this.runEditor = default(CellArea.FormatState.CharacterSpan.RunEditor);
                this.area = default(CellRange);
                this.row = 0;
                this.column = 0;
                this.areaIndex = 0;
                if (format != null || span.Start() == 0)
                {
                    this.usingRange = true;
                    this.cursor = new CellArea.CellEnumerator((format != null) ? format.Range3() : span.OwnerRange(), false);
                }
                if (span != null)
                {
                    this.runEditor = new CellArea.FormatState.CharacterSpan.RunEditor(span);
                }
            }

            /// <summary>
            /// Gives the font at the present position: the current cell's font in range mode,
            /// otherwise the run editor's current run.
            /// </summary>
            [SpecialName]
            internal CellFormat method_0()
            {
                if (this.usingRange)
                {
                    return this.cursor.Current().Font();
                }
                return this.runEditor.CurrentRun();
            }

            /// <summary>
            /// True outside range mode. In range mode it is true only when the current cell has
            /// ApplyFont set.
            /// </summary>
            [SpecialName]
            internal bool method_1()
            {
                return !this.usingRange || this.cursor.Current().ApplyFont();
            }

            /// <summary>
            /// Gives a writable font for the present position: taken through the cursor's
            /// GetOrLoadFormat in range mode, otherwise a new run from the run editor.
            /// </summary>
            internal CellFormat method_2()
            {
                if (this.usingRange)
                {
                    return this.cursor.GetOrLoadFormat();
                }
                return this.runEditor.CreateRun();
            }

            /// <summary>
            /// Finishes the change at the present position. In range mode the editable cell, if one
            /// was taken, gets ApplyFont set; for a CharacterSpan owner with a format taken, the
            /// current cell's font is also inserted into the run editor through Insert2. Outside
            /// range mode the run editor commits its pending run.
            /// </summary>
            internal void method_3()
            {
                if (this.usingRange)
                {
                    if (this.cursor.GetCell() != null)
                    {
                        this.cursor.GetCell().SetApplyFont(true);
                    }
                    if (this.source != null || this.cursor.GetFormat() == null)
                    {
                        return;
                    }
                    this.runEditor.Insert2(this.cursor.Current().Font());
                    return;
                }
                this.runEditor.CommitPending();
            }

            /// <summary>
            /// Moves to the next position. Range mode ends when the cursor runs out. A FormatState
            /// owner then starts a scan of the range's areas one row above the top of the first
            /// area, so the first step lands on the top row.
            /// </summary>
            internal void method_4()
            {
                if (this.usingRange)
                {
                    this.cursor.MoveNext();
                    if (this.cursor.Current() != null)
                    {
                        return;
                    }
                    this.usingRange = false;
                    if (this.source != null)
                    {
                        this.areaIndex = 0;
                        this.area = this.source.Range3().struct96_0;
                        this.row = this.area.Top() - 1;
                        this.column = this.area.FirstColumn();
                    }
                }
                // Advances within the present cell's runs first. Only when those are used up does
                // the scan look for the next cell that has runs.
                if (this.source != null)
                {
                    this.runEditor.Advance();
                    if (this.runEditor.CurrentRun() != null)
                    {
                        return;
                    }
                    while (true)
                    {
                        Worksheet2 sheet = this.source.Range3().worksheet;
                        // A column beyond columnStores holds no stored cells, so column jumps to
                        // the area's last column and the increment below ends the area.
                        if (this.column >= sheet.columnStores.Length)
                        {
                            this.column = this.area.LastColumn();
                        }
                        else
                        {
                            // Rows past the column's stored length are not scanned. Example: an
                            // area bottom of 100 with a store length of 40 gives a lastRow of 39.
                            int lastRow = Math.Min(this.area.Bottom(), sheet.columnStores[this.column].Length() - 1);
                            while (++this.row <= lastRow)
                            {
                                if (this.TryLoadCell())
                                {
                                    return;
                                }
                            }
                        }
                        // After the last column, the next area, if there is one, is taken from
                        // GetAreaArray. With no further area the method returns and leaves the run
                        // editor without a current run.
                        if (++this.column > this.area.LastColumn())
                        {
                            this.areaIndex++;
                            CellRange[] areas = this.source.Range3().GetAreaArray();
                            if (areas == null || this.areaIndex == areas.Length)
                            {
                                return;
                            }
                            this.area = areas[this.areaIndex];
                            this.column = this.area.FirstColumn();
                        }
                        // Each new column or area starts one row above its top, to match the
                        // pre-increment in the row loop.
                        this.row = this.area.Top() - 1;
                    }
                }
                // Reached when source is null, that is for a CharacterSpan owner, whose run editor
                // simply moves on.
                this.runEditor.Advance();
            }

            /// <summary>
            /// Prepares a run editor over the cell at row and column, from character 0 to the entry
            /// length. Returns false, so the scan moves on, when TryGetCellFormat finds no format there or
            /// the entry lookup yields null.
            /// </summary>
            internal bool TryLoadCell()
            {
                RunStore.CellFormat cellFormat = default(RunStore.CellFormat);
                Worksheet2 sheet = this.source.Range3().worksheet;
                if (!sheet.TryGetCellFormat(this.row, this.column, ref cellFormat))
                {
                    return false;
                }
                if (sheet.SharedStrings.GetSlots()[cellFormat.GetEntryIndex()].GetRuns(sheet.SharedStrings, cellFormat.GetEntryIndex()) == null)
                {
                    return false;
                }
                // A one-cell CellArea is built so that GetCharacters can produce the span the new
                // run editor works on.
                CellArea cell = new CellArea(sheet, this.row, this.column);
                CellArea.FormatState.CharacterSpan span = (CellArea.FormatState.CharacterSpan)cell.GetCharacters(0, cellFormat.GetEntryLength());
                this.runEditor = new CellArea.FormatState.CharacterSpan.RunEditor(span);
                return true;
            }

            private CellArea.FormatState.CharacterSpan.RunEditor runEditor;

            /// <summary>
            /// True while whole cells are walked; method_4 clears it when the cursor runs out.
            /// </summary>
            private bool usingRange;

            private CellArea.CellEnumerator cursor;

            /// <summary>
            /// Null for a CharacterSpan owner; method_3 and method_4 branch on this.
            /// </summary>
            private CellArea.FormatState source;

            /// <summary>
            /// Row and column of the run scan, with area and areaIndex naming the area being
            /// scanned.
            /// </summary>
            private int row;

            private int column;

            private int areaIndex;

            private CellRange area;
        }

        private partial struct CellEnumerator
        {
            /// <summary>
            /// rangeMode is kept as fromRange: BorderUpdate.Apply passes true and FontWalker passes
            /// false. Every field is assigned before Begin is called, as C# requires before a
            /// struct constructor calls an instance member. The sheet's BeginAccess is called, and
            /// method_70 supplies the record that GetEditable takes cells from.
            /// </summary>
            internal CellEnumerator(CellArea area, bool rangeMode)
            {
                this.areaWalker = new CellArea.CellRangeEnumerator(area);
                this.owner = area;
                this.cellCount = area.GetAreaCount();
                this.fromRange = rangeMode;
                this.row = (this.column = 0);
                this.shrinking = (this.atEnd = false);
                this.changed = false;
                this.walkState = CellArea.CellEnumerator.CellWalkState.Cells2;
                this.struct96_0 = default(CellRange);
                this.format = null;
                this.cell = null;
                this.current = null;
                Worksheet2 sheet = area.worksheet;
                sheet.BeginAccess();
                this.cells = sheet.parentWorkbook.method_70();
                this.Begin();
            }

            [SpecialName]
            internal bool IsRangeMode()
            {
                return this.fromRange;
            }

            [SpecialName]
            internal int GetColumn()
            {
                return this.column;
            }

            [SpecialName]
            internal int GetRow()
            {
                return this.row;
            }

            [SpecialName]
            internal CellArea.CellEnumerator.CellWalkState GetState()
            {
                return this.walkState;
            }

            /// <summary>
            /// Reports the shrinking flag, which LoadCurrent also branches on.
            /// </summary>
            [SpecialName]
            internal bool IsSkipped()
            {
                return this.shrinking;
            }

            /// <summary>
            /// Reports atEnd, which BorderUpdate.Apply and SkipToCell read.
            /// </summary>
            [SpecialName]
            internal bool IsAtEnd()
            {
                return this.atEnd;
            }

            [SpecialName]
            internal CellFormat2 GetCell()
            {
                return this.cell;
            }

            [SpecialName]
            internal CellFormat GetFormat()
            {
                return this.format;
            }

            [SpecialName]
            internal Worksheet2 GetSheet()
            {
                return this.owner.worksheet;
            }

            [SpecialName]
            internal CellFormat2 Current()
            {
                return this.current;
            }

            /// <summary>
            /// Applies only when IsAtEnd is set, IsSkipped is not, and the column holds no entry for
            /// this row. If the workbook-level formatRanges then has a format for the row that
            /// differs from current, a cell is loaded.
            /// </summary>
            internal void SkipToCell()
            {
                if (this.IsAtEnd() && !this.IsSkipped() && (this.GetColumn() >= this.GetSheet().columnCellFormats.Length || this.GetSheet().columnCellFormats[this.GetColumn()].method_1(this.GetRow()) == null))
                {
                    CellFormat2 defaultFormat = this.GetSheet().parentWorkbook.formatRanges.method_1(this.GetRow());
                    if (defaultFormat != null && !object.ReferenceEquals(defaultFormat, this.current))
                    {
                        // The result is not used; the call leaves an editable cell stored in the
                        // cell field.
                        this.GetEditable();
                    }
                }
            }

            /// <summary>
            /// Takes a font format for the current cell from the workbook's style collection on
            /// first use and keeps it in format, so later calls return the same object while the
            /// field is set. Current must be non-null, because its Font is read.
            /// </summary>
            internal CellFormat GetOrLoadFormat()
            {
                if (this.format != null)
                {
                    return this.format;
                }
                return this.format = this.owner.worksheet.parentWorkbook.GetStyleCollection().TakeFor(this.current.Font());
            }

            /// <summary>
            /// Takes an editable cell for current from the record obtained in the constructor and
            /// keeps it in cell. BorderUpdate.ApplyEdge writes borders to it, and
            /// FontWalker.method_3 sets ApplyFont on it.
            /// </summary>
            internal CellFormat2 GetEditable()
            {
                if (this.cell != null)
                {
                    return this.cell;
                }
                return this.cell = this.cells.TakeFor(this.current);
            }

            /// <summary>
            /// Looks up current in rowFormatMap for this row. If nothing is found, a walk that is
            /// not shrinking falls back to columnFormatMap at column 16383. A shrinking walk instead
            /// lets AdvanceTo move the row and reloads there. If AdvanceTo fails, current stays
            /// null.
            /// </summary>
            internal void LoadCurrent()
            {
                Worksheet2 sheet = this.owner.worksheet;
                this.current = sheet.rowFormatMap.method_1(this.row);
                if (this.current != null)
                {
                    return;
                }
                if (!this.shrinking)
                {
                    this.current = sheet.columnFormatMap.method_1(SpreadsheetLimits.MaxColumnIndex);
                    return;
                }
                if (sheet.rowFormatMap.AdvanceTo(ref this.row))
                {
                    this.current = sheet.rowFormatMap.method_1(this.row);
                    return;
                }
            }

            /// <summary>
            /// Read by BorderUpdate.Apply as the bounds that decide which sides count as outer and
            /// which as inside.
            /// </summary>
            internal CellRange struct96_0;

            private bool fromRange;

            private int column;

            private int row;

            private CellArea.CellEnumerator.CellWalkState walkState;

            private bool atEnd;

            private bool shrinking;

            private bool changed;

            private CellFormat format;

            private CellFormat2 cell;

            private readonly CellArea owner;

            private CellArea.CellRangeEnumerator areaWalker;

            private readonly int cellCount;

            private CellFormat2 current;

            /// <summary>
            /// Source of the editable cells that GetEditable returns.
            /// </summary>
            private readonly CellFormat2.ItemThetaRecord cells;
        }
    }
}
