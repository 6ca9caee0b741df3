/*
 * Holds one cell-format border set as an array of up to seven edges, in the fixed order left,
 * right, top, bottom, diagonal, vertical, horizontal, plus a ushort flag word for diagonal
 * direction, outline and which edges were specified. Instances come from a BorderFactory pool: a
 * copy is taken with Take or TakeFor, filled in, and the result of Swap is what callers keep.
 * SetEdge, WithEdges, WithoutEdgesOf, Load and CreateFromEdges trim trailing empty edges, and
 * GetEdge reports any index past the array as BorderEdge.Empty. Equality and hashing both go
 * through GetNotNeedSetOptions, so edge-marker bits only count once the Dirty flag is set. Borders
 * are read and written as "border" elements and packed into binary cell-format bits by
 * EncodeToBits.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;

/// <summary>
/// Represents the set of borders (Left Right Top Bottom Diagonal Vertical
/// Horizontal) which are each instances of BorderEdge.  Edges missing at the
/// end of the collection are treated as empty.
/// </summary>
/// <remarks>
/// Instances are considered immutable.  Take a copy from the factory before
/// modifying.
/// </remarks>
internal class CellBorders : PooledItem<CellBorders, CellBorders.BorderFactory>, IKeyedSet<CellBorders>
{
    /// <summary>
    /// Array positions of each edge. An array of length n holds exactly the first n of these, so
    /// the length alone tells which edges can be non-empty.
    /// </summary>
    internal const int LeftEdgeIndex = 0;
    internal const int RightEdgeIndex = 1;
    internal const int TopEdgeIndex = 2;
    internal const int BottomEdgeIndex = 3;
    private const int DiagonalEdgeIndex = 4;
    private const int VerticalEdgeIndex = 5;
    private const int HorizontalEdgeIndex = 6;
    /// <summary>
    /// This is the highest index, so a full array has 7 entries, and the uniformity checks use it
    /// to tell whether some edges are implied empty.
    /// </summary>
    private const int LastEdgeIndex = 6;
    /// <summary>
    /// This is the same slot as DiagonalEdgeIndex. The BordersIndex overloads store both diagonal
    /// directions in this one slot and tell them apart by the DiagonalUp and DiagonalDown flags.
    /// </summary>
    internal const int DiagonalFlagIndex = 4;

    /// <summary>
    /// Edges in the order left, right, top, bottom, diagonal, vertical,
    /// horizontal.  Trailing empty edges are left out.
    /// </summary>
    private BorderEdge[] borders;

    /// <summary>
    /// Diagonal and outline options and markers of the edges that were specified.
    /// </summary>
    private BorderFlags options;

    /// <summary>
    /// Hash Code.
    /// </summary>
    /// <returns>Hash code.</returns>
    public override int GetHashCode() 
    {
        // Combines the same masked options and edge count that HasSameEdges compares.
        var hashCode = Hashing.Mix2((ushort)GetNotNeedSetOptions(), borders.Length);
        for (var i = 0; i < borders.Length; i++)
            hashCode = Hashing.Mix(borders[i].GetHashCode());
        return hashCode;
    }

    /// <summary>
    /// For this type the pooled value and the pooled item are the same object.
    /// </summary>
    internal override CellBorders GetItem()
    {
        return this;
    }

    /// <summary>
    /// Gets the edge for a particular edge index. 
    /// </summary>
    internal BorderEdge GetEdge(int index)
    {
        // Indices past the trimmed array read as BorderEdge.Empty. This includes Int32.MaxValue,
        // which the BordersIndex overload passes for an unflagged diagonal.
        return index < borders.Length ? borders[index] : BorderEdge.Empty;
    }

    /// <summary>
    /// Sets the edge for a particular edge index, trimming or growing the edge array.
    /// </summary>
    internal void SetEdge(int index, BorderEdge value)
    {
        // This mutates in place, so per the class remarks it belongs on a copy taken from the
        // factory.
        var borderIsEmpty = value.IsEmpty();
        if (index < borders.Length)
        {
            // Clearing the last stored edge shrinks the array past every empty edge before it. For
            // example, clearing index 2 of [L, empty, T] walks down to index 1, finds L non-empty
            // at borders[0], and leaves length 1.
            if (borderIsEmpty && index == borders.Length - 1)
            {
                // Remove this edge and any empty edges before it
                for (; index != 0; index--)
                    if (!borders[index - 1].IsEmpty())
                        break;
                var newBorders = (index != 0) ? new BorderEdge[index] : BordersEmptyArray;
                ArrayUtil.CopyElements(borders, newBorders, index);
                borders = newBorders;
                return;
            }
            // Clearing an edge that is not last keeps the array length, so an empty entry can sit
            // between non-empty ones.
            borders[index] = value;
            return;
        }
        // An empty value past the end changes nothing, since such indices already read as empty.
        // Int32.MaxValue is excluded so that index + 1 cannot overflow; it is the no-op index the
        // BordersIndex overload passes.
        if (!borderIsEmpty && index < Int32.MaxValue)
        {
            // Up-size borders
            var newBorders = new BorderEdge[index + 1];
            ArrayUtil.CopyElements(borders, newBorders, borders.Length);
            // Gaps between the old end and the new edge get explicit empty edges. For example,
            // setting index 3 on [L] gives [L, Empty, Empty, X].
            for (var i = borders.Length; i < index; i++)
                newBorders[i] = BorderEdge.Empty;
            newBorders[index] = value;
            borders = newBorders;
        }
    }

    /// <summary>
    /// True if all edges, including the implied empty ones, have the same color.
    /// </summary>
    internal bool HasUniformColor()
    {
        // An empty array means every edge is implied empty, and therefore uniform.
        if (borders.Length != 0)
        {
            var color = borders[0].GetColorSource();
            // With fewer than seven stored edges at least one edge is implied empty, so the first
            // stored color must also match the empty edge's color.
            if (borders.Length <= LastEdgeIndex && ColorValue2.AreDifferent(color, BorderEdge.Empty.GetColorSource()))
                return false;
            for (var i = 1; i < borders.Length; i++)
                if (ColorValue2.AreDifferent(color, borders[i].GetColorSource()))
                    return false;
        }
        return true;
    }

    /// <summary>
    /// True if all edges, including the implied empty ones, have the same line style.
    /// </summary>
    internal bool HasUniformLineStyle()
    {
        if (borders.Length != 0)
        {
            var lineStyle = borders[0].GetLineStyle();
            // This is the same implied-empty check as HasUniformColor, here applied to line style.
            if (borders.Length <= LastEdgeIndex && lineStyle != BorderEdge.Empty.GetLineStyle())
                return false;
            for (var i = 1; i < borders.Length; i++)
                if (lineStyle != borders[i].GetLineStyle())
                    return false;
        }
        return true;
    }

    /// <summary>
    /// True if all edges, including the implied empty ones, have the same weight.
    /// </summary>
    internal bool HasUniformWeight()
    {
        if (borders.Length != 0)
        {
            var borderWeight = borders[0].GetWeight();
            // This is the same implied-empty check, here applied to weight.
            if (borders.Length <= LastEdgeIndex && borderWeight != BorderEdge.Empty.GetWeight())
                return false;
            for (var i = 1; i < borders.Length; i++)
                if (borderWeight != borders[i].GetWeight())
                    return false;
        }
        return true;
    }

    /// <summary>
    /// Gets the edge for a particular BordersIndex.
    /// </summary>
    internal BorderEdge GetEdge(BordersIndex bordersIndex)
    {
        // Int32.MaxValue stays only when a diagonal direction is asked for but not flagged, and
        // GetEdge then returns BorderEdge.Empty.
        var index = Int32.MaxValue;
        switch (bordersIndex)
        {
            // Every BordersIndex value not listed below maps to the top slot.
            default:
                index = TopEdgeIndex;
                break;
            case BordersIndex.DiagonalDown:
                if (HasDiagonalDown())
                    index = DiagonalFlagIndex;
                break;
            case BordersIndex.DiagonalUp:
                if (HasDiagonalUp())
                    index = DiagonalFlagIndex;
                break;
            case BordersIndex.EdgeBottom:
                index = BottomEdgeIndex;
                break;
            case BordersIndex.EdgeLeft:
                index = LeftEdgeIndex;
                break;
            case BordersIndex.EdgeRight:
                index = RightEdgeIndex;
                break;
        }
        return GetEdge(index);
    }

    /// <summary>
    /// Sets the edge for a particular BordersIndex.
    /// </summary>
    internal void SetEdge(BordersIndex bordersIndex, BorderEdge value)
    {
        // Int32.MaxValue makes the final SetEdge a no-op.
        var index = Int32.MaxValue;
        bool hasStyle;
        switch (bordersIndex)
        {
            default:
                index = TopEdgeIndex;
                break;
            case BordersIndex.DiagonalDown:
                // The direction flag follows whether the value has a style. With no style the flag
                // is cleared and SetEdge gets Int32.MaxValue, so whatever edge sits in the
                // diagonal slot is left as it was.
                SetDiagonalDown(hasStyle = value.GetStyle() != 0);
                if (hasStyle)
                    index = DiagonalFlagIndex;
                break;
            case BordersIndex.DiagonalUp:
                SetDiagonalUp(hasStyle = value.GetStyle() != 0);
                if (hasStyle)
                    index = DiagonalFlagIndex;
                break;
            case BordersIndex.EdgeBottom:
                index = BottomEdgeIndex;
                break;
            case BordersIndex.EdgeLeft:
                index = LeftEdgeIndex;
                break;
            case BordersIndex.EdgeRight:
                index = RightEdgeIndex;
                break;
        }
        SetEdge(index, value);
    }

    /// <summary>
    /// True if the diagonal edge runs from top left to bottom right.
    /// </summary>
    internal bool HasDiagonalDown()
    {
        return (options & BorderFlags.DiagonalDown) != 0;
    }

    internal void SetDiagonalDown(bool value)
    {
        if (value)
        {
            options |= BorderFlags.DiagonalDown;
            return;
        }
        options &= ~BorderFlags.DiagonalDown;
    }

    /// <summary>
    /// True if the diagonal edge runs from bottom left to top right.
    /// </summary>
    internal bool HasDiagonalUp()
    {
        return (options & BorderFlags.DiagonalUp) != 0;
    }

    internal void SetDiagonalUp(bool value)
    {
        if (value)
        {
            options |= BorderFlags.DiagonalUp;
            return;
        }
        options &= ~BorderFlags.DiagonalUp;
    }

    /// <summary>
    /// Set all borders to empty.
    /// </summary>
    internal void Reset6()
    {
        // Keeps only the Dirty bit, dropping the diagonal, outline and edge-marker flags, and
        // points at the shared empty array.
        options &= BorderFlags.Dirty;
        borders = BordersEmptyArray;
        MarkDirty();
    }

    /// <summary>
    /// Apply the colors of these borders to the specified context.
    /// </summary>
    internal void ApplyStyleTo(CellFormat2.BorderSet.ApplyContext context)
    {
        // edgeKinds has five entries, so only the left, right, top, bottom and diagonal colors are
        // applied; vertical and horizontal edges are not passed on.
        for (int count = Math.Min(borders.Length, edgeKinds.Length), i = 0; i < count; i++)
            borders[i].GetColorSource().ApplyTo(context, edgeKinds[i]);
    }

    /// <summary>
    /// Uses the same five-edge limit as ApplyStyleTo, passing the caller's state by reference to
    /// each edge's color.
    /// </summary>
    internal void ApplyStyleWithState(CellFormat2 format, ref CellFormat2.ApplyState state, int index)
    {
        for (int count = Math.Min(borders.Length, edgeKinds.Length), i = 0; i < count; i++)
            borders[i].GetColorSource().ApplyToCells(format, ref state, index, edgeKinds[i]);
    }

    /// <summary>
    /// Unlike Reset6, this leaves the edge array as it is and only clears every flag except Dirty
    /// after the base reset.
    /// </summary>
    internal override void Reset()
    {
        base.Reset();
        options &= BorderFlags.Dirty;
    }

    /// <summary>
    /// Copy the data of that instance, translating colors into this workbook.
    /// </summary>
    /// <param name="that">CellBorders to copy from.</param>
    internal override void Attach(CellBorders that)
    {
        // Flags are copied as they stand, including the Dirty bit.
        options = that.options;
        var length = that.borders.Length;
        // The existing array is reused when the lengths match, and every slot is overwritten
        // below.
        if (borders.Length != length)
            borders = new BorderEdge[length];
        for (var i = 0; i < length; i++)
        {
            var border = that.borders[i];
            // Colors are translated from that instance's manager into this one's. Only style and
            // color are carried into the new edge.
            borders[i] = new BorderEdge(border.GetStyle(), ColorValue2.Translate(border.GetColorSource(), Manager(), that.Manager()));
        }
        MarkDirty();
    }

    /// <summary>
    /// Equals test for CellBorders.
    /// </summary>
    /// <param name="that">Right hand side of == operator.</param>
    /// <returns>True if the same, otherwise false.</returns>
    internal bool HasSameEdges(CellBorders that)
    {
        // Options are compared through GetNotNeedSetOptions, so edge-marker bits are ignored while
        // Dirty is clear, and an instance with Dirty set never matches one without it.
        if (GetNotNeedSetOptions() == that.GetNotNeedSetOptions())
        {
            // Lengths must match exactly; trailing empty edges are not treated as equal to missing
            // ones here.
            if (borders.Length != that.borders.Length)
                return false;
            for (var i = 0; i < borders.Length; i++)
                if (!borders[i].IsSameAs(ref that.borders[i]))
                    return false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Pool equivalence uses the same test as HasSameEdges.
    /// </summary>
    bool IKeyedSet<CellBorders>.IsEquivalentTo(CellBorders that)
    {
        return HasSameEdges(that);
    }

    /// <summary>
    /// Get the number of edges
    /// </summary>
    internal int GetEdgeCount()
    {
        // Counts stored edges only, after trimming, not the seven logical edges.
        return borders.Length;
    }

    /// <summary>
    /// Returns an instance with the specified edges (trailing empty edges are dropped).
    /// </summary>
    internal CellBorders WithEdges(BorderEdge[] edges)
    {
        // Trims the input's trailing empty edges first; for example, [L, R, Empty] gives length 2.
        var length = edges.Length;
        for (; length > 0; length--)
            if (!edges[length - 1].IsEmpty())
                break;
        // When the trimmed edges already match, this instance is returned and no pooled copy is
        // taken.
        var same = borders.Length == length;
        for (var i = 0; same && i < length; i++)
            if (!borders[i].IsSameAs(ref edges[i]))
                same = false;
        if (!same)
        {
            var pool = Owner2();
            // TakeFor starts from this instance and only the edge array is replaced below. The
            // copy is handed to Swap and Swap's result is returned, so callers must use the return
            // value.
            var newBorders = pool.TakeFor(this);
            if (length != newBorders.borders.Length)
                newBorders.borders = length == 0 ? BordersEmptyArray : new BorderEdge[length];
            ArrayUtil.CopyElements(edges, newBorders.borders, length);
            return pool.Swap(newBorders);
        }
        return this;
    }

    /// <summary>
    /// Returns an instance which keeps only the edges that are the same in that instance.
    /// </summary>
    internal CellBorders WithoutEdgesOf(CellBorders that)
    {
        // Equal instances return this unchanged. Otherwise the copy keeps an edge only where that
        // has the same edge at the same index.
        if (!HasSameEdges(that))
        {
            var pool = Owner2();
            var newBorders = pool.TakeFor(this);
            var lastIndex = -1;
            // Example: this [A, B, C] against that [A, X] keeps A, resets B because it differs,
            // resets C because that has no third edge, and ends with lastIndex 0.
            for (var i = 0; i < newBorders.borders.Length; i++)
            {
                if (i < that.borders.Length && newBorders.borders[i].IsSameAs(ref that.borders[i]))
                {
                    // Only non-empty kept edges move lastIndex, so kept empty edges at the end are
                    // trimmed too.
                    if (!newBorders.borders[i].IsEmpty())
                        lastIndex = i;
                }
                else
                    newBorders.borders[i].Reset();
            }
            // Shortens the array to lastIndex + 1 entries. With nothing kept, lastIndex is -1 and
            // a zero-length array results.
            if (lastIndex + 1 < newBorders.borders.Length)
            {
                var trimmed = new BorderEdge[lastIndex + 1];
                ArrayUtil.CopyElements(newBorders.borders, trimmed, trimmed.Length);
                newBorders.borders = trimmed;
            }
            return pool.Swap(newBorders);
        }
        return this;
    }

    /// <summary>
    /// Add these borders into the bits of the binary cell format record.
    /// </summary>
    internal void EncodeToBits(ref int data0, ref int data1, ref uint data2)
    {
        // Fields are ORed into the caller's words, so bits already set there stay. data0 holds the
        // left, right, top and bottom styles at shifts 0, 4, 8 and 12. data1 holds the left and
        // right widths at shifts 0 and 7, with diagonal-down and diagonal-up at bits 14 and 15.
        // data2 holds the top, bottom and diagonal widths at shifts 0, 7 and 14, with the diagonal
        // style at 21.
        BorderEdge border;
        // Each field is written only when the array is long enough to store that edge, so missing
        // edges add no bits.
        if (3 < borders.Length)
        {
            border = borders[BottomEdgeIndex];
            data0 |= (int) border.GetStyle() << 12;
            data2 |= (ushort) (border.GetWidth(Manager()) << 7);
        }
        if (4 < borders.Length)
        {
            border = borders[DiagonalEdgeIndex];
            data2 |= (uint) border.GetStyle() << 21;
            data2 |= (uint) (border.GetWidth(Manager()) << 14);
        }
        if (borders.Length != 0)
        {
            border = borders[LeftEdgeIndex];
            data0 |= (int) border.GetStyle();
            data1 |= border.GetWidth(Manager());
        }
        if (1 < borders.Length)
        {
            border = borders[RightEdgeIndex];
            data0 |= (int) border.GetStyle() << 4;
            data1 |= border.GetWidth(Manager()) << 7;
        }
        if (2 < borders.Length)
        {
            border = borders[TopEdgeIndex];
            data0 |= (int) border.GetStyle() << 8;
            data2 |= (uint) border.GetWidth(Manager());
        }
        if (HasDiagonalDown())
            data1 |= 0x4000;
        if (HasDiagonalUp())
            data1 |= 0x8000;
    }

    /// <summary>
    /// Read the borders from a border element. 
    /// </summary>
    /// <param name="reader">Reader positioned on the element.</param>
    internal void Load(ElementReader reader)
    {
        // A fresh seven-slot buffer covers every edge index this element can name.
        Load(reader, new BorderEdge[7]);
    }

    /// <summary>
    /// newBorders is a scratch buffer that LoadFrom shares across every border, so stale entries
    /// are reset as they are reached.
    /// </summary>
    internal void Load(ElementReader reader, BorderEdge[] newBorders)
    {
        var lastIndex = -1;
        // Starts from no edges and only the Dirty flag.
        Reset6();
        // Attributes set or clear the diagonal and outline flags; any other attribute is skipped.
        reader.ReadAttributes(delegate
        {
            switch (reader.GetLocalName())
            {
                case "diagonalUp":
                    if (reader.ReadBool())
                        options |= BorderFlags.DiagonalUp;
                    else
                        options &= ~BorderFlags.DiagonalUp;
                    break;

                case "diagonalDown":
                    if (reader.ReadBool())
                        options |= BorderFlags.DiagonalDown;
                    else
                        options &= ~BorderFlags.DiagonalDown;
                    break;

                case "outline":
                    if (reader.ReadBool())
                        options |= BorderFlags.Outline;
                    else
                        options &= ~BorderFlags.Outline;
                    break;

                default:
                    reader.SkipAttribute();
                    break;
            }
        });
        // One BorderEdge value is reused: each known child is loaded into it and then copied into
        // its slot.
        var border = default(BorderEdge);
        reader.ReadChildren(delegate
        {
            // Each known child sets its edge-marker flag, even when the loaded edge turns out
            // empty.
            var borderIndex = -1;
            switch (reader.GetLocalName())
            {
                case "left":
                    options |= BorderFlags.Left;
                    borderIndex = LeftEdgeIndex;
                    break;

                case "right":
                    options |= BorderFlags.Right;
                    borderIndex = RightEdgeIndex;
                    break;

                case "top":
                    options |= BorderFlags.Top;
                    borderIndex = TopEdgeIndex;
                    break;

                case "bottom":
                    options |= BorderFlags.Bottom;
                    borderIndex = BottomEdgeIndex;
                    break;

                case "diagonal":
                    options |= BorderFlags.Diagonal;
                    borderIndex = DiagonalEdgeIndex;
                    break;

                case "vertical":
                    options |= BorderFlags.Vertical;
                    borderIndex = VerticalEdgeIndex;
                    break;

                case "horizontal":
                    options |= BorderFlags.Horizontal;
                    borderIndex = HorizontalEdgeIndex;
                    break;

                default:
                    reader.SkipElement();
                    // An unknown child is skipped and no edge is read or stored for it.
                    return;
            }
            border.LoadFromElement(reader);
            // Empty edges are not stored, so a child with no border leaves lastIndex alone and is
            // trimmed away.
            if (!border.IsEmpty())
            {
                // Resets every slot from the previous highest stored index up to this one,
                // clearing stale data in the shared buffer. For example, with lastIndex -1 and a
                // "top" child, slots 0 to 2 are reset before top is stored. An edge read out of
                // order, below lastIndex, just overwrites its slot.
                while (lastIndex < borderIndex)
                    newBorders[++lastIndex].Reset();
                newBorders[borderIndex] = border;
            }
        });
        // borders is empty after Reset6, so this allocates lastIndex + 1 slots whenever any edge
        // was stored, and the copy takes only those.
        if (lastIndex + 1 != borders.Length)
            borders = new BorderEdge[lastIndex + 1];
        ArrayUtil.CopyElements(newBorders, borders, lastIndex + 1);
    }

    /// <summary>
    /// True if any edge has a line style.
    /// </summary>
    internal bool HasAnyStyle()
    {
        // Only stored edges are checked.
        for (var i = 0; i < borders.Length; i++)
            if (borders[i].GetStyle() != 0)
                return true;
        return false;
    }

    /// <summary>
    /// Write these borders as a border element.
    /// </summary>
    internal void Save(ElementWriter2 writer)
    {
        // Diagonal and outline attributes are written only when true; false values are omitted.
        writer.WriteStartElement("border");
        if (HasDiagonalDown())
            writer.WriteBoolAttribute("diagonalDown", true);
        if (HasDiagonalUp())
            writer.WriteBoolAttribute("diagonalUp", true);
        if ((options & BorderFlags.Outline) != 0)
            writer.WriteBoolAttribute("outline", true);
        // Stored edges are written by name, then empty ones fill in up to the diagonal. So left
        // through diagonal always appear, while vertical and horizontal appear only when stored.
        for (var index = 0; index < borders.Length; index++)
            borders[index].WriteXml(borderNames[index], writer, false);
        for (var index = borders.Length; index <= 4; index++)
            BorderEdge.Empty.WriteXml(borderNames[index], writer, false);
        writer.CloseElement();
    }

    /// <summary>
    /// Write only the specified outer edges as a border element.
    /// </summary>
    internal void SaveCompact(ElementWriter2 writer)
    {
        // Writes only the four outer edges whose marker flag is set. Each goes through GetEdge, so
        // an unstored edge comes out as BorderEdge.Empty; diagonal, outline and inner edges are
        // left out.
        writer.WriteStartElement("border");
        for (var index = 0; index < 4; index++)
            if ((optionMasks[index] & options) != 0)
                GetEdge(index).WriteXml(borderNames[index], writer, true);
        writer.CloseElement();
    }

    /// <summary>
    /// New instances start with the shared empty array and no flags.
    /// </summary>
    internal CellBorders(BorderFactory pool) : base(pool)
    {
        borders = BordersEmptyArray;
        options = BorderFlags.NoFlags;
    }

    /// <summary>
    /// Starts with no edges but the given flags, including any edge markers or Dirty bit.
    /// </summary>
    internal CellBorders(BorderFactory pool, BorderFlags options) : base(pool)
    {
        borders = BordersEmptyArray;
        this.options = options;
    }

    internal BorderFlags GetFlags()
    {
        return options;
    }

    internal void SetFlags(BorderFlags value)
    {
        options = value;
    }

    /// <summary>
    /// Keeps only the seven edge-marker bits, dropping diagonal direction, outline and Dirty.
    /// </summary>
    internal BorderFlags GetMaskedFlags()
    {
        return options & BorderFlags.EdgeMask;
    }

    /// <summary>
    /// The Has/Set pairs below read and write edge-marker flags only; they do not change the stored
    /// edges.
    /// </summary>
    internal bool HasTop()
    {
        return (options & BorderFlags.Top) != 0;
    }

    internal void SetTop(bool value)
    {
        if (value)
        {
            options |= BorderFlags.Top;
            return;
        }
        options &= ~BorderFlags.Top;
    }

    internal bool HasLeft()
    {
        return (options & BorderFlags.Left) != 0;
    }

    internal void SetLeft(bool value)
    {
        if (value)
        {
            options |= BorderFlags.Left;
            return;
        }
        options &= ~BorderFlags.Left;
    }

    internal bool HasBottom()
    {
        return (options & BorderFlags.Bottom) != 0;
    }

    internal void SetBottom(bool value)
    {
        if (value)
        {
            options |= BorderFlags.Bottom;
            return;
        }
        options &= ~BorderFlags.Bottom;
    }

    internal bool HasRight()
    {
        return (options & BorderFlags.Right) != 0;
    }

    internal void SetRight(bool value)
    {
        if (value)
        {
            options |= BorderFlags.Right;
            return;
        }
        options &= ~BorderFlags.Right;
    }

    /// <summary>
    /// True if both instances specify the same edges.
    /// </summary>
    internal static bool HaveSameFlags(CellBorders left, CellBorders right)
    {
        // A null instance counts as having no edge markers. For example, null against an instance
        // whose only marker is Left compares 0 with 8 and returns false.
        var leftFlags = left == null ? 0 : (ushort) left.GetMaskedFlags();
        var rightFlags = right != null ? right.GetMaskedFlags() : BorderFlags.NoFlags;
        return leftFlags == (ushort) rightFlags;
    }

    private BorderFlags GetNotNeedSetOptions()
    {
        // While Dirty is clear the edge-marker bits are dropped. For example, Left | DiagonalUp
        // (9) gives 1, but Dirty | Left | DiagonalUp (1033) stays 1033.
        return ((options & BorderFlags.Dirty) == 0) ? (options & ~BorderFlags.EdgeMask) : options;
    }

    /// <summary>
    /// Runs parallel to the first five edge indices, and its length caps the edges that
    /// ApplyStyleTo and ApplyStyleWithState pass on.
    /// </summary>
    private static readonly CellFormat2.BorderEdge[] edgeKinds =
    {
        CellFormat2.BorderEdge.SetBorderLeft,
        CellFormat2.BorderEdge.SetBorderRight,
        CellFormat2.BorderEdge.SetBorderTop,
        CellFormat2.BorderEdge.SetBorderBottom,
        CellFormat2.BorderEdge.SetBorderDiagonal
    };

    /// <summary>
    /// Element names indexed by edge index. Save and SaveCompact use them, and they match the child
    /// names Load accepts.
    /// </summary>
    private static readonly string[] borderNames =
    {
        "left", 
        "right", 
        "top", 
        "bottom",
        "diagonal",
        "vertical",
        "horizontal"
    };

    /// <summary>
    /// Shared zero-length array that instances without stored edges point to.
    /// </summary>
    private static BorderEdge[] BordersEmptyArray = new BorderEdge[0];

    /// <summary>
    /// The edge-marker flag for each edge index, which SaveCompact tests.
    /// </summary>
    private static BorderFlags[] optionMasks = 
    { 
        BorderFlags.Left, 
        BorderFlags.Right, 
        BorderFlags.Top, 
        BorderFlags.Bottom, 
        BorderFlags.Diagonal, 
        BorderFlags.Vertical, 
        BorderFlags.Horizontal 
    };

    /// <summary>
    /// Pool of CellBorders built for a workbook. CreateFromEdges, CreateCleared and LoadFrom each
    /// take an instance, fill it and return or register the result of Swap.
    /// </summary>
    internal class BorderFactory : PooledItem<CellBorders, BorderFactory>.LocalPool
    {
        internal BorderFactory(Workbook2 workbook) : base(workbook, 1)
        {
        }

        /// <summary>
        /// Parameters come in top, left, bottom, right order but are stored in left, right, top,
        /// bottom, diagonal order. The length is set by the last non-empty edge in storage order;
        /// for example, only top non-empty gives length 3, and the given left and right, even if
        /// empty, fill slots 0 and 1.
        /// </summary>
        internal CellBorders CreateFromEdges(BorderEdge top, BorderEdge left, BorderEdge bottom, BorderEdge right, BorderEdge diagonal, BorderFlags options)
        {
            var borders2 = Take();
            borders2.options = options;
            var length = 0;
            if (!diagonal.IsEmpty())
                length = 5;
            else if (!bottom.IsEmpty())
                length = 4;
            else if (!top.IsEmpty())
                length = 3;
            else if (!right.IsEmpty())
                length = 2;
            else if (!left.IsEmpty())
                length = 1;
            if (length != borders2.borders.Length)
                borders2.borders = new BorderEdge[length];
            if (length > DiagonalEdgeIndex)
                borders2.borders[DiagonalEdgeIndex] = diagonal;
            if (length > BottomEdgeIndex)
                borders2.borders[BottomEdgeIndex] = bottom;
            if (length > TopEdgeIndex)
                borders2.borders[TopEdgeIndex] = top;
            if (length > RightEdgeIndex)
                borders2.borders[RightEdgeIndex] = right;
            if (length > LeftEdgeIndex)
                borders2.borders[LeftEdgeIndex] = left;
            borders2.MarkDirty();
            borders2 = Swap(borders2);
            return borders2;
        }

        /// <summary>
        /// Takes an instance and clears it to no edges, keeping only the Dirty flag.
        /// </summary>
        internal CellBorders CreateCleared()
        {
            var borders2 = Take();
            borders2.Reset6();
            return Swap(borders2);
        }

        internal override CellBorders CreateValue()
        {
            return new CellBorders(this);
        }

        internal void LoadFrom(ElementReader reader)
        {
            int count;
            // A count attribute lets the pool grow once for the expected number of borders.
            if (reader.TryGetIntAttribute("count", out count))
                CheckGrowSize(count);
            // One seven-slot buffer is shared by every border element; Load resets slots as it
            // fills them.
            var newBorders = new BorderEdge[7];
            reader.ReadChildren(delegate
            {
                if (reader.GetLocalName() == "border")
                {
                    var borders2 = Take();
                    borders2.Load(reader, newBorders);
                    borders2 = Swap(borders2);
                    // Each pooled result is added to Items734 of the reader's export context in
                    // document order.
                    reader.Context.exportContext.Items734.AddAndInit(borders2);
                    return;
                }
                reader.SkipElement();
            });
        }

        internal void SaveAll(ElementWriter2 writer, List<CellBorders> items)
        {
            writer.WriteStartElement("borders");
            var count = items.Count;
            // Writes the count first, then one border element per item in list order.
            writer.WriteIntAttribute("count", count);
            for (var i = 0; i < count; i++)
                items[i].Save(writer);
            writer.CloseElement();
        }
    }

    /// <summary>
    /// DiagonalUp 1, DiagonalDown 2 and Outline 4 describe the border. Left through Horizontal (8
    /// to 512) mark which edges were specified. Dirty 1024 makes equality include those markers.
    /// </summary>
    [Flags]
    internal enum BorderFlags : ushort
    {
        NoFlags = 0,
        DiagonalUp = 1,
        DiagonalDown = 2,
        Outline = 4,
        Left = 8,
        Top = 16,
        Right = 32,
        Bottom = 64,
        Diagonal = 128,
        Vertical = 256,
        Horizontal = 512,
        Dirty = 1024,
        /// <summary>
        /// Unset is another name for NoFlags.
        /// </summary>
        Unset = 0,
        /// <summary>
        /// The sum of the seven edge markers: 8 + 16 + 32 + 64 + 128 + 256 + 512 = 1016.
        /// </summary>
        EdgeMask = Left | Top | Right | Bottom | Diagonal | Vertical | Horizontal
    }
}
