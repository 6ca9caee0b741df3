using System;

/// <summary>
/// A set of marked indexes from 0 to a maximum, kept as sorted, disjoint spans of consecutive
/// marked indexes. Copies of the struct share the span array; Clone gives a copy of its own.
/// </summary>
internal struct CellIndex
{
    private static readonly Span[] NoSpans = new Span[0];

    private Span[] spans;

    private int count;

    private int max;

    /// <summary>
    /// Marks every index from 0 to max, or none.
    /// </summary>
    internal void Reset(bool marked, int max)
    {
        this.max = max;
        count = 0;
        spans = NoSpans;
        if (marked)
        {
            Insert(0, new Span(0, max));
        }
    }

    internal void Clear()
    {
        count = 0;
    }

    /// <summary>
    /// The number of marked spans.
    /// </summary>
    internal int Count()
    {
        return count;
    }

    internal Span[] Spans()
    {
        return spans;
    }

    /// <summary>
    /// The position in Spans of the span with the given order; the spans are stored in order.
    /// </summary>
    internal int SpanIndex(int order)
    {
        return order;
    }

    internal bool IsMarked(int index)
    {
        int position = Find(index);
        return position < count && spans[position].Start() <= index;
    }

    /// <summary>
    /// The run of equally marked indexes that holds index: a marked span, or the gap between
    /// two of them.
    /// </summary>
    internal void GetRun(int index, out int start, out int end, out bool marked)
    {
        int position = Find(index);
        if (position < count && spans[position].Start() <= index)
        {
            start = spans[position].Start();
            end = spans[position].End();
            marked = true;
            return;
        }
        start = position > 0 ? spans[position - 1].End() + 1 : 0;
        end = position < count ? spans[position].Start() - 1 : max;
        marked = false;
    }

    internal void Set(int index, bool marked)
    {
        Set(index, index, marked);
    }

    /// <summary>
    /// Marks or unmarks the indexes from first to last.
    /// </summary>
    internal void Set(int first, int last, bool marked)
    {
        if (first > last)
        {
            return;
        }
        // The spans that touch or overlap first..last are taken out and rebuilt.
        int position = Find(first - 1 < 0 ? 0 : first - 1);
        int lastPosition = position;
        while (lastPosition < count && spans[lastPosition].Start() <= last + 1)
        {
            lastPosition++;
        }
        int removed = lastPosition - position;
        Span before = default(Span);
        Span after = default(Span);
        bool hasBefore = false;
        bool hasAfter = false;
        int newStart = first;
        int newEnd = last;
        if (removed != 0)
        {
            Span firstSpan = spans[position];
            Span lastSpan = spans[lastPosition - 1];
            if (marked)
            {
                newStart = Math.Min(first, firstSpan.Start());
                newEnd = Math.Max(last, lastSpan.End());
            }
            else
            {
                if (firstSpan.Start() < first)
                {
                    before = new Span(firstSpan.Start(), Math.Min(firstSpan.End(), first - 1));
                    hasBefore = true;
                }
                if (lastSpan.End() > last)
                {
                    after = new Span(Math.Max(lastSpan.Start(), last + 1), lastSpan.End());
                    hasAfter = true;
                }
            }
            Array.Copy(spans, lastPosition, spans, position, count - lastPosition);
            count -= removed;
        }
        if (marked)
        {
            Insert(position, new Span(newStart, newEnd));
            return;
        }
        if (hasAfter)
        {
            Insert(position, after);
        }
        if (hasBefore)
        {
            Insert(position, before);
        }
    }

    /// <summary>
    /// The position of the first span that ends at or after index.
    /// </summary>
    private int Find(int index)
    {
        int low = 0;
        int high = count;
        while (low < high)
        {
            int middle = (low + high) >> 1;
            if (spans[middle].End() < index)
            {
                low = middle + 1;
            }
            else
            {
                high = middle;
            }
        }
        return low;
    }

    private void Insert(int position, Span span)
    {
        if (spans == null || count == spans.Length)
        {
            Span[] grown = new Span[Math.Max(4, count * 2)];
            if (count != 0)
            {
                Array.Copy(spans, grown, count);
            }
            spans = grown;
        }
        Array.Copy(spans, position, spans, position + 1, count - position);
        spans[position] = span;
        count++;
    }

    /// <summary>
    /// A copy with a span array of its own.
    /// </summary>
    internal CellIndex Clone()
    {
        CellIndex copy = this;
        copy.spans = count == 0 ? NoSpans : (Span[])spans.Clone();
        return copy;
    }

    internal void CopyFrom(ref CellIndex other)
    {
        this = other.Clone();
    }

    internal static bool AreEqual(CellIndex first, CellIndex second)
    {
        if (first.count != second.count)
        {
            return false;
        }
        for (int i = 0; i < first.count; i++)
        {
            if (first.spans[i].Start() != second.spans[i].Start() || first.spans[i].End() != second.spans[i].End())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A span of consecutive marked indexes, both ends included.
    /// </summary>
    internal struct Span
    {
        private int start;

        private int end;

        internal Span(int start, int end)
        {
            this.start = start;
            this.end = end;
        }

        internal int Start()
        {
            return start;
        }

        internal int End()
        {
            return end;
        }

        internal void Shift(int offset)
        {
            start += offset;
            end += offset;
        }
    }
}
