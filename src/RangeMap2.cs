/// <summary>
/// Maps integer positions from 0 through a limit onto 16-bit values, storing only ordered runs
/// (segments) and reporting defaultValue for any position no segment covers. Segments live in a gap
/// buffer: one array with a block of unused slots starting at logical index gapStart, which
/// MapIndex skips when turning a logical index into an array slot, so inserts and removals near the
/// gap copy little. A cursor and its cached copy current remember the last segment visited; Seek
/// starts from there, and edits keep current and the cursor's array slot equal by writing both.
/// Editing methods split, trim, stretch or drop segments, then Coalesce or RemoveSegments merges
/// neighbours that touch and hold equal values. Initialize or CopyFrom sets up the array that later
/// inserts grow through EnsureCapacity.
/// </summary>
internal struct RangeMap2
{
    // Fields
    private int cursor;
    /// <summary>
    /// Highest position the map covers, inclusive: GetRangeAt and GetNextRange end a trailing
    /// uncovered run at it, NextBoundary returns limit+1 when no segment follows, and ShiftRanges
    /// clips or drops segments pushed beyond it.
    /// </summary>
    private int limit;
    /// <summary>
    /// Logical index where the block of unused slots begins; live segments with a lower index sit
    /// in the slot of the same number, the others sit gapSize slots further on.
    /// </summary>
    private int gapStart;
    /// <summary>
    /// Number of unused slots; count plus gapSize equals the array length, which is why
    /// EnsureCapacity can test count + extra against the length.
    /// </summary>
    private int gapSize;
    /// <summary>
    /// Number of live segments, kept in order of start without overlap.
    /// </summary>
    private int count;
    private int defaultValue;
    /// <summary>
    /// Copy of the segment at the cursor. Segment is a struct, so a change to current does not
    /// reach the array slot or the other way round; edits write both, and ClampCursor or a reload
    /// from the slot brings them back in line.
    /// </summary>
    private RangeMap2.Segment current;
    /// <summary>
    /// Shared zero-length array given to newly initialized maps; since its length is 0, the first
    /// insert makes EnsureCapacity allocate a new array instead of writing into it.
    /// </summary>
    private static RangeMap2.Segment[] emptySegments = new RangeMap2.Segment[0];
    private RangeMap2.Segment[] segments;
    /// <summary>
    /// When true, SetValue and SetRangeValue treat writing defaultValue as clearing: the positions
    /// lose their coverage instead of getting a segment that holds the default.
    /// </summary>
    internal bool fastPathEnabled;

    // Nested Types
    internal struct Segment
    {
        // Fields
        private int start;
        /// <summary>
        /// Inclusive last position: start 4 with end 4 covers one position, and callers test
        /// adjacency with end + 1 == next start.
        /// </summary>
        private int end;
        /// <summary>
        /// Only 16 bits are kept, both in the constructor and in SetValue: 70000 is stored as 4464.
        /// </summary>
        private ushort value;

        // Methods
        internal Segment(int start, int end, int value)
        {
            this.start = start;
            this.end = end;
            this.value = (ushort)value;
        }

        internal bool SameAs(RangeMap2.Segment other)
        {
            // Values are compared as stored, so two segments built from ints that differ only
            // above bit 15 count as the same.
            return (((this.GetStart() == other.GetStart()) && (this.GetEnd() == other.GetEnd())) && (this.GetValue() == other.GetValue()));
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int GetStart()
        {
            return this.start;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetStart(int start)
        {
            this.start = start;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int GetEnd()
        {
            return this.end;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetEnd(int end)
        {
            this.end = end;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int GetValue()
        {
            return this.value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetValue(int value)
        {
            this.value = (ushort)value;
        }

        internal void Shift(int offset)
        {
            // Both ends move by the same amount, so the length is kept; SetAllValues applies this
            // to every live segment.
            this.start += offset;
            this.end += offset;
        }
    }

    // Methods
    internal int FindValue(int position)
    {
        // Binary search with local bounds only, so unlike GetValue it leaves cursor and current
        // alone. Example with [0,3] and [8,9], position 5: index 0 ends before 5 so low becomes 1,
        // index 1 starts after 5 with middle equal to low, and defaultValue is returned.
        int high = (this.count - 1);
        if (high >= 0)
        {
            int low = 0;
            while (true)
            {
                int middle = ((low + high) >> 1);
                int slot = this.MapIndex(middle);
                if (position <= this.segments[slot].GetEnd())
                {
                    if (position >= this.segments[slot].GetStart())
                    {
                        return this.segments[slot].GetValue();
                    }
                    if (middle <= low)
                    {
                        break;
                    }
                    high = (middle - 1);
                }
                else
                {
                    if (middle >= high)
                    {
                        break;
                    }
                    low = (middle + 1);
                }
            }
        }
        // Reached for an empty map or for a position in a gap.
        return this.defaultValue;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetValue(int position)
    {
        // Seek leaves the cursor on the covering segment, so reads at nearby positions start their
        // next search close by.
        if (this.Seek(position))
            return this.current.GetValue();
        return this.defaultValue;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void SetValue(int position, int value)
    {
        // Writing the default with the fast path on removes coverage of this one position instead.
        if (this.fastPathEnabled && (this.defaultValue == value))
        {
            this.ClearRange(position, position);
            return;
        }
        int neighbor;
        int bound;
        // Each pass returns, except when a clear value trims one position off the current segment;
        // that segment then no longer covers position, so the next pass takes the uncovered
        // branch.
        while (true)
        {
            // Cursor on the last segment and position past its end: the value is appended at the
            // end without a Seek.
            if ((this.GetCursor() == (this.count - 1)) && (position > this.current.GetEnd()))
            {
                // Right after the last segment with the same value, that segment grows by one,
                // written to current and to its slot.
                if ((position == (this.current.GetEnd() + 1)) && (value == this.current.GetValue()))
                {
                    bound = (this.current.GetEnd() + 1);
                    this.current.SetEnd(bound);
                    this.segments[this.MapIndex(this.GetCursor())].SetEnd(bound);
                    return;
                }
                if (this.IsClearValue(value))
                {
                    return;
                }
                // MoveGap puts the gap after the last segment and makes room for one; raising
                // count and gapStart while lowering gapSize turns the first gap slot into the new
                // last segment, whose slot equals its index because it lies below gapStart.
                this.MoveGap(this.count, 1);
                this.count++;
                this.gapStart++;
                this.gapSize--;
                this.current.SetEnd(position);
                this.current.SetStart(position);
                this.current.SetValue(value);
                this.NotifyRemoved(value);
                this.SetCursor((this.GetCursor() + 1));
                this.segments[this.GetCursor()] = this.current;
                return;
            }
            // Position is uncovered. A failed Seek leaves the cursor on a segment bordering that
            // gap, so the checks below try to grow the cursor segment or one of its neighbours by
            // one position before adding a segment.
            if (!this.Seek(position))
            {
                if (!this.IsClearValue(value))
                {
                    if (this.count > 0)
                    {
                        // Grows the cursor segment to the right; if that closes the gap to an
                        // equal-valued next segment, Coalesce merges the two.
                        if ((position == (this.current.GetEnd() + 1)) && (this.current.GetValue() == value))
                        {
                            bound = (this.current.GetEnd() + 1);
                            this.current.SetEnd(bound);
                            this.segments[this.MapIndex(this.GetCursor())].SetEnd(bound);
                            if ((this.GetCursor() + 1) < this.count)
                            {
                                neighbor = this.MapIndex((this.GetCursor() + 1));
                                if (((this.current.GetEnd() + 1) == this.segments[neighbor].GetStart()) && (value == this.segments[neighbor].GetValue()))
                                {
                                    this.Coalesce();
                                }
                            }
                            return;
                        }
                        // Grows the cursor segment to the left, merging it with the previous
                        // segment when they now touch with equal values.
                        if ((position == (this.current.GetStart() - 1)) && (this.current.GetValue() == value))
                        {
                            bound = (this.current.GetStart() - 1);
                            this.current.SetStart(bound);
                            this.segments[this.MapIndex(this.GetCursor())].SetStart(bound);
                            if (this.GetCursor() > 0)
                            {
                                neighbor = this.MapIndex((this.GetCursor() - 1));
                                if ((this.current.GetStart() == (this.segments[neighbor].GetEnd() + 1)) && (value == this.segments[neighbor].GetValue()))
                                {
                                    this.Coalesce();
                                }
                            }
                            return;
                        }
                        // Here a neighbour, not the cursor segment, borders position with the same
                        // value; only its array slot changes, since current holds a different
                        // segment.
                        if ((this.GetCursor() + 1) < this.count)
                        {
                            neighbor = this.MapIndex((this.GetCursor() + 1));
                            if (((position + 1) == this.segments[neighbor].GetStart()) && (value == this.segments[neighbor].GetValue()))
                            {
                                this.segments[neighbor].SetStart((this.segments[neighbor].GetStart() - 1));
                                return;
                            }
                        }
                        if (this.GetCursor() > 0)
                        {
                            neighbor = this.MapIndex((this.GetCursor() - 1));
                            if (((position - 1) == this.segments[neighbor].GetEnd()) && (value == this.segments[neighbor].GetValue()))
                            {
                                this.segments[neighbor].SetEnd((this.segments[neighbor].GetEnd() + 1));
                                return;
                            }
                        }
                    }
                    // Opens one slot at logical index cursor+1 and copies current into it, so both
                    // slots hold the cursor segment; the new one-position segment then overwrites
                    // whichever slot keeps the order. Example: cursor on [10,12], position 20
                    // gives [10,12] then [20,20]; position 5 gives [5,5] then [10,12].
                    this.InsertSlots(1);
                    if ((this.GetCursor() + 1) < this.SegmentCount())
                    {
                        this.segments[this.MapIndex((this.GetCursor() + 1))] = this.current;
                    }
                    // count is 1 here only when the map was empty before the insert; the cursor
                    // then stays at 0 for the single slot, whatever the zeroed current holds.
                    if ((this.count != 1) && (position > this.current.GetEnd()))
                    {
                        this.SetCursor((this.GetCursor() + 1));
                    }
                    this.current.SetEnd(position);
                    this.current.SetStart(position);
                    this.NotifyRemoved(value);
                    this.current.SetValue(value);
                    this.segments[this.MapIndex(this.GetCursor())] = this.current;
                }
                return;
            }
            // Position already holds this value, so nothing changes.
            if (this.current.GetValue() == value)
            {
                return;
            }
            // A one-position segment gets the new value in place and Coalesce joins it to
            // neighbours that touch it and now hold the same value; with a clear value the segment
            // is removed instead.
            if (this.current.GetStart() == this.current.GetEnd())
            {
                if (!this.IsClearValue(value))
                {
                    this.NotifyRemoved(value);
                    this.NotifyMerged(this.current.GetValue());
                    this.segments[this.MapIndex(this.GetCursor())].SetValue(value);
                    this.current.SetValue(value);
                    this.Coalesce();
                }
                else
                {
                    this.RemoveCurrent();
                }
                return;
            }
            if (position == this.current.GetStart())
            {
                // If the previous segment ends right before position with the new value, position
                // moves over to it: the cursor segment loses its first position, the previous one
                // gains it, and the cursor follows to the previous one.
                if (this.GetCursor() > 0)
                {
                    neighbor = this.MapIndex((this.GetCursor() - 1));
                    if (((this.segments[neighbor].GetEnd() + 1) == position) && (this.segments[neighbor].GetValue() == value))
                    {
                        int index = this.GetCursor();
                        this.SetCursor((index - 1));
                        int slot = this.MapIndex(index);
                        this.segments[slot].SetStart((this.segments[slot].GetStart() + 1));
                        this.segments[neighbor].SetEnd((this.segments[neighbor].GetEnd() + 1));
                        this.current = this.segments[neighbor];
                        return;
                    }
                }
                if (!this.IsClearValue(value))
                {
                    // Splits into [position,position] with the new value at the cursor and
                    // [position+1,end] with the old value in the slot opened after it.
                    this.InsertSlots(1);
                    this.SetSegmentAt((this.GetCursor() + 1), (position + 1), this.current.GetEnd(), this.current.GetValue());
                    this.current.SetEnd(position);
                    this.NotifyRemoved(value);
                    this.current.SetValue(value);
                    this.segments[this.MapIndex(this.GetCursor())] = this.current;
                    return;
                }
                // Clearing the first position trims it off and loops; the next pass finds position
                // uncovered.
                bound = (this.current.GetStart() + 1);
                this.current.SetStart(bound);
                this.segments[this.MapIndex(this.GetCursor())].SetStart(bound);
                continue;
            }
            // Position lies strictly inside a segment of two or more positions.
            if (position != this.current.GetEnd())
            {
                if (!this.IsClearValue(value))
                {
                    // Splits into three: the array slot is cut to end at position-1 while current
                    // still holds the old end, which SetSegmentAt uses for the right part.
                    // Example: [10,20]=A with B at 15 gives [10,14]=A, [15,15]=B, [16,20]=A, the
                    // cursor on the middle one.
                    this.InsertSlots(2);
                    this.segments[this.MapIndex(this.GetCursor())].SetEnd((position - 1));
                    this.SetCursor((this.GetCursor() + 1));
                    this.SetSegmentAt((this.GetCursor() + 1), (position + 1), this.current.GetEnd(), this.current.GetValue());
                    this.NotifyRemoved(this.current.GetValue());
                    this.OnSegmentInserted((this.GetCursor() + 1));
                    this.current.SetEnd(position);
                    this.current.SetStart(position);
                    this.NotifyRemoved(value);
                    this.current.SetValue(value);
                    this.segments[this.MapIndex(this.GetCursor())] = this.current;
                    return;
                }
                // Clearing an inner position splits the segment around it: [10,20] cleared at 15
                // leaves [10,14] and [16,20], the cursor on the second.
                this.InsertSlots(1);
                this.segments[this.MapIndex(this.GetCursor())].SetEnd((position - 1));
                this.SetCursor((this.GetCursor() + 1));
                this.current.SetStart((position + 1));
                this.segments[this.MapIndex(this.GetCursor())] = this.current;
                this.NotifyRemoved(this.current.GetValue());
                this.OnSegmentInserted(this.GetCursor());
                return;
            }
            // Position is the last of a longer segment; if the next segment starts right after it
            // with the new value, position moves to that segment and the cursor follows.
            if ((this.GetCursor() + 1) < this.count)
            {
                neighbor = this.MapIndex((this.GetCursor() + 1));
                if (((this.segments[neighbor].GetStart() - 1) == position) && (this.segments[neighbor].GetValue() == value))
                {
                    int index = this.GetCursor();
                    this.SetCursor((index + 1));
                    int slot = this.MapIndex(index);
                    this.segments[slot].SetEnd((this.segments[slot].GetEnd() - 1));
                    this.segments[neighbor].SetStart((this.segments[neighbor].GetStart() - 1));
                    this.current = this.segments[neighbor];
                    return;
                }
            }
            if (!this.IsClearValue(value))
            {
                // Cuts the last position off the cursor segment and stores [position,position]
                // with the new value in the slot opened after it; current's end already equals
                // position.
                this.InsertSlots(1);
                int slot = this.MapIndex(this.GetCursor());
                this.segments[slot].SetEnd((this.segments[slot].GetEnd() - 1));
                this.current.SetStart(position);
                this.NotifyRemoved(value);
                this.current.SetValue(value);
                this.SetCursor((this.GetCursor() + 1));
                this.segments[this.MapIndex(this.GetCursor())] = this.current;
                return;
            }
            // Clearing the last position trims it off and loops to the uncovered branch.
            bound = (this.current.GetEnd() - 1);
            this.current.SetEnd(bound);
            this.segments[this.MapIndex(this.GetCursor())].SetEnd(bound);
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int SegmentCount()
    {
        return this.count;
    }

    /// <summary>
    /// Rewrites the segments for a new default: each uncovered run becomes a segment holding the
    /// old default, and segments holding newDefault are dropped. Example: limit 9, default 0, one
    /// segment [3,4]=5; rebasing to 5 leaves [0,2]=0 and [5,9]=0. Output is written over the array
    /// from slot 0 while input is read through MapIndex, and AppendSegment moves to a list when a
    /// write could pass the slot being read.
    /// </summary>
    internal void RebaseDefault(int newDefault)
    {
        if (this.defaultValue != newDefault)
        {
            int next = 0;
            int written = 0;
            System.Collections.Generic.List<RangeMap2.Segment> rebuilt = null;
            for (int index = 0; (index < this.count); index = (index + 1))
            {
                RangeMap2.Segment segment = this.segments[this.MapIndex(index)];
                if (segment.GetStart() > next)
                {
                    this.AppendSegment(next, (segment.GetStart() - 1), this.defaultValue, newDefault, this.MapIndex(index), ref written, ref rebuilt);
                }
                this.AppendSegment(segment.GetStart(), segment.GetEnd(), segment.GetValue(), newDefault, this.MapIndex(index), ref written, ref rebuilt);
                next = (segment.GetEnd() + 1);
            }
            // The run after the last segment up to limit also becomes a segment; the last array
            // slot is passed as readSlot since no input remains to be read.
            if (next <= this.GetLimit())
            {
                this.AppendSegment(next, this.GetLimit(), this.defaultValue, newDefault, (this.segments.Length - 1), ref written, ref rebuilt);
            }
            if (rebuilt != null)
            {
                this.segments = rebuilt.ToArray();
            }
            // The output fills slots 0 to written-1, so the gap starts there and runs to the end
            // of the array, and the cursor restarts at 0.
            this.gapStart = this.count = written;
            this.gapSize = (this.segments.Length - written);
            this.SetCursor(0);
            this.defaultValue = newDefault;
            if (this.count != 0)
            {
                this.current = this.segments[0];
            }
        }
    }

    /// <summary>
    /// Adds one segment to the output unless its value equals skipValue. readSlot is the slot of
    /// the segment RebaseDefault has already copied into a local, so writing up to it is harmless;
    /// once written passes it, an in-place write could hit a segment not yet read, so the output so
    /// far is copied into a list and later segments are added there.
    /// </summary>
    internal void AppendSegment(int start, int end, int value, int skipValue, int readSlot, ref int written, ref System.Collections.Generic.List<RangeMap2.Segment> rebuilt)
    {
        if (value != skipValue)
        {
            if (((written > readSlot)
                        && (rebuilt == null)))
            {
                rebuilt = new System.Collections.Generic.List<RangeMap2.Segment>((written + 1));
                for (int index = 0; (index < written); index = (index + 1))
                {
                    rebuilt.Add(this.segments[index]);
                }
            }
            RangeMap2.Segment segment = new RangeMap2.Segment();
            segment.SetStart(start);
            segment.SetEnd(end);
            segment.SetValue(value);
            if (rebuilt != null)
            {
                rebuilt.Add(segment);
            }
            else
            {
                this.segments[written] = segment;
            }
            written = (written + 1);
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int GetDefaultValue()
    {
        return this.defaultValue;
    }

    /// <summary>
    /// Calls the hooks with the new and the old default, then replaces the default without touching
    /// segments, so stored segments holding the new value stay stored; RebaseDefault instead
    /// rewrites them.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal void SetDefaultValue(int value)
    {
        this.NotifyChanging(value);
        this.NotifyChanged(this.GetDefaultValue());
        this.defaultValue = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int LastRangeEnd()
    {
        // An empty map gives -1, one before the first position.
        if (this.count != 0)
        {
            return this.segments[this.MapIndex((this.count - 1))].GetEnd();
        }
        return -1;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Length()
    {
        // Returns limit, the last valid position, not a number of positions or segments.
        return this.GetLimit();
    }

    /// <summary>
    /// Empties the map but keeps the array, turning every slot into gap; defaultValue, limit and
    /// fastPathEnabled stay as they were, and a null array leaves gapSize at 0.
    /// </summary>
    internal void Reset()
    {
        this.current = new RangeMap2.Segment();
        this.gapSize = 0;
        this.gapStart = 0;
        this.SetCursor(0);
        this.count = 0;
        if (this.segments != null)
        {
            this.gapSize = this.segments.Length;
        }
    }

    /// <summary>
    /// Removes coverage from first through last so those positions read defaultValue: cut a segment
    /// that starts before first, step to the first segment ending at or after first, then drop the
    /// segments ending by last and trim the start of one running past it. Example: [0,9] cleared
    /// over 3..5 first splits off [6,9], is cut to [0,2], and then nothing more is removed.
    /// </summary>
    internal void ClearRange(int first, int last)
    {
        if (this.SegmentCount() != 0)
        {
            // A segment straddling first is cut to end at first-1; if it also runs past last, its
            // tail [last+1,end] is first saved as a new segment after it.
            if (this.Seek(first) && (first > this.current.GetStart()))
            {
                if (this.current.GetEnd() > last)
                {
                    this.InsertSlots(1);
                    this.NotifyRemoved(this.current.GetValue());
                    this.SetSegmentAt((this.GetCursor() + 1), (last + 1), this.current.GetEnd(), this.current.GetValue());
                    this.OnSegmentInserted((this.GetCursor() + 1));
                }
                this.segments[this.MapIndex(this.GetCursor())].SetEnd((first - 1));
                this.current.SetEnd((first - 1));
            }
            // The cursor segment ends before first, after the cut or after a failed Seek left it
            // left of the gap; move to the next segment, or stop when none follows.
            if (this.current.GetEnd() < first)
            {
                if ((this.GetCursor() + 1) == this.SegmentCount())
                {
                    return;
                }
                this.SetCursor((this.GetCursor() + 1));
                this.current = this.segments[this.MapIndex(this.GetCursor())];
            }
            int firstRemoved = this.GetCursor();
            int removeCount = 0;
            bool reachedLast = false;
            // Counts segments ending at or before last; reachedLast marks that the final segment
            // was counted, so none remains to trim.
            while (last >= this.current.GetEnd())
            {
                removeCount = (removeCount + 1);
                if ((this.GetCursor() + 1) >= this.SegmentCount())
                {
                    reachedLast = true;
                    break;
                }

                this.SetCursor((this.GetCursor() + 1));
                this.current = this.segments[this.MapIndex(this.GetCursor())];
            }
            // The first segment not wholly inside the range loses its positions up to last.
            if (!reachedLast && (last >= this.current.GetStart()))
            {
                this.segments[this.MapIndex(this.GetCursor())].SetStart((last + 1));
                this.current.SetStart((last + 1));
            }
            // Runs even when removeCount is zero, since it also re-syncs the cursor and merges the
            // segments left on either side.
            this.RemoveSegments(firstRemoved, removeCount);
        }
    }

    /// <summary>
    /// Merges the cursor segment with touching equal-valued neighbours until neither side matches.
    /// A left merge stretches the left neighbour and removes the cursor segment, after which the
    /// cursor names the following one; a right merge stretches the right neighbour back over it.
    /// Example: [0,2]=A, [3,5]=A, [6,9]=A with the cursor in the middle ends as [0,9]=A. The cursor
    /// may then rest on a different segment than before.
    /// </summary>
    internal void Coalesce()
    {
        int neighbor;
        while (true)
        {
            if (this.GetCursor() > 0)
            {
                neighbor = this.MapIndex((this.GetCursor() - 1));
                if ((this.segments[neighbor].GetValue() == this.current.GetValue()) && (this.segments[neighbor].GetEnd() == (this.current.GetStart() - 1)))
                {
                    this.segments[neighbor].SetEnd(this.current.GetEnd());
                    this.RemoveCurrent();
                    continue;
                }
            }
            if ((this.GetCursor() + 1) >= this.count)
                break;
            neighbor = this.MapIndex((this.GetCursor() + 1));
            if ((this.segments[neighbor].GetValue() != this.current.GetValue()) || (this.segments[neighbor].GetStart() != (this.current.GetEnd() + 1)))
                break;
            this.segments[neighbor].SetStart(this.current.GetStart());
            this.RemoveCurrent();
        }
    }

    /// <summary>
    /// The copy starts as a zeroed struct, so fastPathEnabled is false as well; it gets its own
    /// array, so edits to either map leave the other unchanged.
    /// </summary>
    internal RangeMap2 Clone()
    {
        RangeMap2 copy = new RangeMap2();
        copy.CopyFrom(ref this);
        return copy;
    }

    /// <summary>
    /// Copies into a new array that is exactly full, with no gap, leaving the segments in logical
    /// order. Cursor and default value are not copied. ArrayUtil.CopyElements and CopyElementsAt are used
    /// here as the front and tail copy steps around the source gap.
    /// </summary>
    internal void CopyFrom(ref RangeMap2 source)
    {
        this.SetLimit(source.GetLimit());
        this.segments = new RangeMap2.Segment[source.SegmentCount()];
        this.count = (this.gapStart = this.segments.Length);
        this.gapSize = 0;
        // Physical slots below the source gap are logical segments 0 to gapStart-1 and keep their
        // places.
        ArrayUtil.CopyElements(source.segments, this.segments, source.gapStart);
        if (this.count > source.gapStart)
        {
            // Segments stored after the source gap are copied to follow them directly, so the
            // target has no hole.
            ArrayUtil.CopyElementsAt(source.segments, (source.gapStart + source.gapSize), this.segments, source.gapStart, (this.count - source.gapStart));
        }
        if (this.SegmentCount() != 0)
        {
            this.current = this.segments[0];
        }
    }

    /// <summary>
    /// Writes the source values of sourceFirst..sourceLast into targetFirst..targetLast, one run of
    /// constant source value per pass, repeating the source range from its start while target
    /// positions remain. Runs equal to this map's default are cleared rather than stored. source is
    /// passed by ref because Seek and AdvanceTo move its cursor.
    /// </summary>
    internal void CopyRange(ref RangeMap2 source, int sourceFirst, int sourceLast, int targetFirst, int targetLast)
    {
        // Copying the whole 0..limit span also takes over the source default, before any run is
        // compared with it.
        if (((((sourceFirst == 0) && (targetFirst == 0)) && (sourceLast == this.GetLimit())) && (targetLast == this.GetLimit())))
        {
            this.defaultValue = source.defaultValue;
        }
        int position = sourceFirst;
        while (targetFirst <= targetLast)
        {
            int value;
            int next;
            // Inside a source segment the run ends at its end or at sourceLast, whichever comes
            // first; in a gap it ends where AdvanceTo finds the next segment, or at sourceLast
            // when none follows.
            if (source.Seek(position))
            {
                next = System.Math.Min((sourceLast + 1), (source.current.GetEnd() + 1));
                value = source.current.GetValue();
            }
            else
            {
                next = position;
                if (source.AdvanceTo(ref next))
                {
                    if (next > sourceLast)
                    {
                        next = (sourceLast + 1);
                    }
                }
                else
                {
                    next = (sourceLast + 1);
                }
                value = source.defaultValue;
            }
            // Clips the run to the target positions still left to write.
            if ((next - position) > ((targetLast - targetFirst) + 1))
            {
                next = ((position + targetLast) - targetFirst) + 1;
            }
            int length = (next - position);
            if (value != this.defaultValue)
            {
                this.SetRangeValue(targetFirst, ((targetFirst + length) - 1), value);
            }
            else
            {
                this.ClearRange(targetFirst, ((targetFirst + length) - 1));
            }
            targetFirst += length;
            position = next;
            // Wrap-around: with source [0,1]=7 and default 0, copying 0..3 into 10..17 sets 10..11
            // to 7, clears 12..13, then repeats for 14..17.
            if (position > sourceLast)
            {
                position = sourceFirst;
            }
        }
    }

    /// <summary>
    /// Deletes the shift positions from start on and moves later coverage left by shift: a segment
    /// straddling start keeps its start while its end moves left, though not below start-1;
    /// segments wholly in the deleted window are removed; a moved segment that then touches an
    /// equal-valued predecessor is merged into it. Example: [0,4]=A and [8,12]=A with start 3,
    /// shift 5 become [0,7]=A.
    /// </summary>
    internal void TruncateRange(int start, int shift)
    {
        if (this.Seek(start))
        {
            // A segment beginning before start keeps its start; the loop below begins with the
            // segment after it.
            if (this.current.GetStart() < start)
            {
                int newEnd = (this.current.GetEnd() - shift);
                if (newEnd < (start - 1))
                {
                    newEnd = (start - 1);
                }
                this.current.SetEnd(newEnd);
                this.segments[this.MapIndex(this.GetCursor())] = this.current;
                if ((this.GetCursor() + 1) == this.SegmentCount())
                {
                    return;
                }
                this.SetCursor((this.GetCursor() + 1));
                this.current = this.segments[this.MapIndex(this.GetCursor())];
            }
        }
        else
        {
            if (this.SegmentCount() == 0)
            {
                return;
            }
            // A failed Seek may leave the cursor left of start; the first segment to move is then
            // the next one.
            if (this.current.GetEnd() < start)
            {
                if ((this.GetCursor() + 1) == this.SegmentCount())
                {
                    return;
                }
                this.SetCursor((this.GetCursor() + 1));
                this.current = this.segments[this.MapIndex(this.GetCursor())];
            }
        }
        this.MoveGap(this.GetCursor(), 0);
        bool hasNext;
        do
        {
            hasNext = ((this.GetCursor() + 1) < this.SegmentCount());
            int newStart = (this.current.GetStart() - shift);
            int newEnd = (this.current.GetEnd() - shift);
            // Starts that fall inside the deleted window are pulled up to start; a segment whose
            // new end lies before that was wholly deleted and is removed.
            if (newStart < start)
            {
                newStart = start;
            }
            if (newStart <= newEnd)
            {
                // A predecessor ending at or after newStart-1 with the same value absorbs this
                // segment; RemoveCurrent then leaves the cursor on the next segment, so no
                // explicit step is needed.
                if ((this.GetCursor() != 0)
                    && ((this.segments[this.MapIndex((this.GetCursor() - 1))].GetEnd() + 1) >= newStart)
                    && (this.segments[this.MapIndex((this.GetCursor() - 1))].GetValue() == this.current.GetValue()))
                {
                    this.segments[this.MapIndex((this.GetCursor() - 1))].SetEnd(newEnd);
                    this.RemoveCurrent();
                }
                else
                {
                    this.current.SetStart(newStart);
                    this.current.SetEnd(newEnd);
                    this.segments[this.MapIndex(this.GetCursor())] = this.current;
                    if (hasNext)
                    {
                        this.SetCursor((this.GetCursor() + 1));
                        this.current = this.segments[this.MapIndex(this.GetCursor())];
                    }
                }
            }
            else
            {
                this.RemoveCurrent();
            }
        }
        while (hasNext);
        // Brings the cursor back into range if it is at or past count after the removals.
        if (this.GetCursor() >= this.SegmentCount())
        {
            if (this.SegmentCount() != 0)
            {
                this.SetCursor((this.SegmentCount() - 1));
                this.current = this.segments[this.MapIndex(this.GetCursor())];
            }
            else
            {
                this.current = new RangeMap2.Segment();
                this.SetCursor(0);
            }
        }
    }

    /// <summary>
    /// Restores the cursor rule after bulk edits: cursor within 0..count-1 with current equal to
    /// its slot, or cursor 0 and a zeroed current for an empty map.
    /// </summary>
    internal void ClampCursor()
    {
        if (this.SegmentCount() != 0)
        {
            if (this.GetCursor() >= this.SegmentCount())
            {
                this.SetCursor((this.SegmentCount() - 1));
            }
            this.current = this.segments[this.MapIndex(this.GetCursor())];
        }
        else
        {
            this.SetCursor(0);
            this.current = new RangeMap2.Segment();
        }
    }

    /// <summary>
    /// Returns the covering segment with true, or with false the uncovered run holding position and
    /// the default value; the run's bounds come from the segments around the gap, one of which a
    /// failed Seek leaves at the cursor. Example: [5,9] and [20,25] with position 12 give 10 to 19
    /// whichever of the two the cursor rests on.
    /// </summary>
    internal bool GetRangeAt(int position, out int start, out int end, out int value)
    {
        if (this.Seek(position))
        {
            start = this.current.GetStart();
            end = this.current.GetEnd();
            value = this.current.GetValue();
            return true;
        }
        start = 0;
        end = this.GetLimit();
        value = this.GetDefaultValue();
        if (this.SegmentCount() != 0)
        {
            if (position < this.current.GetStart())
            {
                end = (this.current.GetStart() - 1);
                if (this.GetCursor() != 0)
                {
                    start = (this.segments[this.MapIndex((this.GetCursor() - 1))].GetEnd() + 1);
                }
            }
            else
            {
                start = (this.current.GetEnd() + 1);
                if (((this.GetCursor() + 1) < this.SegmentCount()))
                {
                    end = (this.segments[this.MapIndex((this.GetCursor() + 1))].GetStart() - 1);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same answer as GetRangeAt, but SeekSegment searches from the caller's index and segment, so
    /// this map's cursor and current stay put. index must name a live segment when the map is not
    /// empty, as it is read first; on false, index names a segment bordering the gap and segment is
    /// replaced by the gap's run.
    /// </summary>
    internal bool GetNextRange(int position, ref int index, ref RangeMap2.Segment segment)
    {
        if (this.SeekSegment(position, ref index, ref segment))
        {
            return true;
        }
        if (this.SegmentCount() != 0)
        {
            if (position < segment.GetStart())
            {
                segment = new RangeMap2.Segment((((index != 0)) ? (this.segments[this.MapIndex((index - 1))].GetEnd() + 1) : 0), (segment.GetStart() - 1), this.GetDefaultValue());
            }
            else
            {
                segment = new RangeMap2.Segment((segment.GetEnd() + 1), (((index + 1) < this.SegmentCount())) ? (this.segments[this.MapIndex((index + 1))].GetStart() - 1) : this.GetLimit(), this.GetDefaultValue());
            }
        }
        else
        {
            segment = new RangeMap2.Segment(0, this.GetLimit(), this.GetDefaultValue());
        }
        return false;
    }

    /// <summary>
    /// Reads the cached segment at the cursor; position is not consulted, so the result reflects
    /// wherever the last cursor move left it.
    /// </summary>
    internal int GetCurrentEnd(int position)
    {
        return this.current.GetEnd();
    }

    /// <summary>
    /// Moves position to the start of the next segment beginning after it and returns true, or
    /// returns false with position unchanged when none exists. Example with [2,3] and [7,9]: 2 and
    /// 5 both become 7, while 10 gives false.
    /// </summary>
    internal bool AdvanceTo(ref int position)
    {
        if (this.Seek(position))
        {
            if (((this.GetCursor() + 1) < this.count))
            {
                this.SetCursor((this.GetCursor() + 1));
                this.current = this.segments[this.MapIndex(this.GetCursor())];
                position = this.current.GetStart();
                return true;
            }
            return false;
        }
        // A failed Seek may leave the cursor on the segment before the gap; step to the one after
        // it.
        if (((position > this.current.GetEnd()) && ((this.GetCursor() + 1) < this.count)))
        {
            this.SetCursor((this.GetCursor() + 1));
            this.current = this.segments[this.MapIndex(this.GetCursor())];
        }
        if (this.current.GetStart() > position)
        {
            position = this.current.GetStart();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the first position after position where coverage changes: end+1 inside a segment,
    /// the next segment's start in a gap, or limit+1 when no segment follows. An empty map gives
    /// limit+1 because cursor and count are both 0.
    /// </summary>
    internal int NextBoundary(int position)
    {
        if (this.Seek(position))
        {
            return (this.current.GetEnd() + 1);
        }
        if (position > this.current.GetEnd())
        {
            if (((this.GetCursor() + 1) < this.count))
            {
                this.SetCursor((this.GetCursor() + 1));
                this.current = this.segments[this.MapIndex(this.GetCursor())];
                return this.current.GetStart();
            }
        }
        else if (this.GetCursor() < this.count)
        {
            return this.current.GetStart();
        }
        return (this.GetLimit() + 1);
    }

    /// <summary>
    /// Returns the raw array in physical order, gap slots included; read it through MapIndex for
    /// indexes below count.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal RangeMap2.Segment[] GetSegments()
    {
        return this.segments;
    }

    /// <summary>
    /// Takes the bits of first where mask has ones and those of second elsewhere: first 12, second
    /// 10, mask 6 give 4 | 8 = 12.
    /// </summary>
    private static int Blend(int first, int second, int mask)
    {
        return (first & mask) | (second & ~mask);
    }

    /// <summary>
    /// Like CopyRange, but each target run gets Blend of the source value and the target's own
    /// value under mask, so runs of both maps are found each pass and the shorter one is written.
    /// Results equal to the default are cleared. Example with mask 0xF0: source 0x12 over target
    /// 0x34 writes 0x14.
    /// </summary>
    internal void CombineRange(ref RangeMap2 source, int sourceFirst, int sourceLast, int targetFirst, int targetLast, int mask)
    {
        // A full-span combine also blends the two defaults, before runs are compared with this
        // map's default.
        if (((((sourceFirst == 0) && (targetFirst == 0)) && (sourceLast == this.GetLimit())) && (targetLast == this.GetLimit())))
        {
            this.defaultValue = Blend(source.defaultValue, this.defaultValue, mask);
        }
        int position = sourceFirst;
        while (targetFirst <= targetLast)
        {
            int sourceValue;
            int sourceNext;
            if (source.Seek(position))
            {
                sourceNext = System.Math.Min((sourceLast + 1), (source.current.GetEnd() + 1));
                sourceValue = source.current.GetValue();
            }
            else
            {
                sourceNext = position;
                if (source.AdvanceTo(ref sourceNext))
                {
                    if (sourceNext > sourceLast)
                    {
                        sourceNext = (sourceLast + 1);
                    }
                }
                else
                {
                    sourceNext = (sourceLast + 1);
                }
                sourceValue = source.defaultValue;
            }
            if ((sourceNext - position) > ((targetLast - targetFirst) + 1))
            {
                sourceNext = ((position + targetLast) - targetFirst) + 1;
            }
            int targetValue;
            int targetNext;
            // The target run is found the same way in this map, starting at targetFirst.
            if (this.Seek(targetFirst))
            {
                targetNext = System.Math.Min((targetLast + 1), (this.current.GetEnd() + 1));
                targetValue = this.current.GetValue();
            }
            else
            {
                targetNext = targetFirst;
                if (this.AdvanceTo(ref targetNext))
                {
                    if (targetNext > targetLast)
                    {
                        targetNext = (targetLast + 1);
                    }
                }
                else
                {
                    targetNext = (targetLast + 1);
                }
                targetValue = this.defaultValue;
            }
            if ((targetNext - targetFirst) > ((targetLast - targetFirst) + 1))
            {
                targetNext = ((targetFirst + targetLast) - targetFirst) + 1;
            }
            // length is the shorter of the two runs, so both the source value and the target value
            // stay fixed across the written stretch.
            int length = System.Math.Min((sourceNext - position), (targetNext - targetFirst));
            int combined = Blend(sourceValue, targetValue, mask);
            if (combined != this.defaultValue)
            {
                this.SetRangeValue(targetFirst, ((targetFirst + length) - 1), combined);
            }
            else
            {
                this.ClearRange(targetFirst, ((targetFirst + length) - 1));
            }
            targetFirst += length;
            position = sourceNext;
            if (position > sourceLast)
            {
                position = sourceFirst;
            }
        }
    }

    /// <summary>
    /// Widens low and high to take in the first and the last segment whose value shares a bit with
    /// mask: low drops to the start of the first such segment if that is lower, high rises to the
    /// end of the last one if that is higher. Example: [2,3]=1, [10,12]=0, [20,25]=1, mask 1, low
    /// 8, high 15 give low 2 and high 25.
    /// </summary>
    internal void FindMaskedBounds(ref int low, ref int high, int mask)
    {
        int first = 0;
        // Skips maskless segments starting before low; the scan stops at one with mask bits or
        // starting at or after low.
        while ((first < this.count)
            && ((this.segments[this.MapIndex(first)].GetValue() & mask) == 0)
            && (this.segments[this.MapIndex(first)].GetStart() < low))
            ++first;

        if (first < this.count)
        {
            int firstStart = this.segments[this.MapIndex(first)].GetStart();
            if (firstStart < low)
            {
                low = firstStart;
            }

            // Walks back from the last segment; the first with mask bits, or ending at or before
            // high, decides high, since all earlier segments end before it.
            for (int index = (this.count - 1); (index >= first); index = (index - 1))
            {
                int lastEnd = this.segments[this.MapIndex(index)].GetEnd();
                if (((this.segments[this.MapIndex(index)].GetValue() & mask) != 0) || (lastEnd <= high))
                {
                    if (lastEnd > high)
                    {
                        high = lastEnd;
                    }
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Sets up an empty map: the default goes through SetDefaultValue and its hooks, and the shared
    /// zero-length array is replaced by EnsureCapacity on the first insert.
    /// </summary>
    internal void Initialize(int defaultValue, int limit)
    {
        this.SetDefaultValue(defaultValue);
        this.SetLimit(limit);
        this.segments = emptySegments;
        this.gapSize = 0;
        this.gapStart = 0;
        this.count = 0;
        this.SetCursor(0);
        this.current = new RangeMap2.Segment();
    }

    /// <summary>
    /// Moves coverage at and after position by offset: a segment straddling position keeps its
    /// start and only its end moves, every later segment moves whole, and segments pushed past
    /// limit are clipped at it while they still start within it and dropped otherwise. Example:
    /// limit 20, [5,8] and [15,18], position 6, offset 4 give [5,12] and [19,20].
    /// </summary>
    internal void ShiftRanges(int position, int offset)
    {
        RangeMap2.Segment[] items = this.segments;
        if (position > this.GetLimit())
        {
            return;
        }
        // A position in the gap after the cursor segment starts the walk at the next segment; if
        // none follows, nothing lies at or after position.
        if (!this.Seek(position))
        {
            if (this.SegmentCount() == 0)
            {
                return;
            }
            if (position > this.current.GetEnd())
            {
                if ((this.GetCursor() + 1) == this.SegmentCount())
                {
                    return;
                }
                this.SetCursor((this.GetCursor() + 1));
                this.current = items[this.MapIndex(this.GetCursor())];
            }
        }
        int index = this.GetCursor();
        int slot = this.MapIndex(index);
        if ((this.current.GetStart() >= position))
        {
            this.current.SetStart((this.current.GetStart() + offset));
        }
        int end = (this.current.GetEnd() + offset);
        items[slot].SetStart(this.current.GetStart());
        items[slot].SetEnd(end);
        // Walks physical slots directly, jumping over the gap when the slot reaches gapStart, and
        // stops at the first segment that now ends past limit.
        while (end <= this.GetLimit())
        {
            index = (index + 1);
            if (index >= this.SegmentCount())
                break;
            slot = (slot + 1);
            if (slot == this.gapStart)
            {
                slot += this.gapSize;
            }
            items[slot].SetStart((items[slot].GetStart() + offset));
            items[slot].SetEnd((items[slot].GetEnd() + offset));
            end = items[slot].GetEnd();
        }
        // If that segment still starts at or before limit it is cut to end at limit and kept;
        // every segment from index on is removed.
        if ((end > this.GetLimit()))
        {
            if (items[slot].GetStart() <= this.GetLimit())
            {
                items[slot].SetEnd(this.GetLimit());
                index = (index + 1);
            }
            if ((index < this.SegmentCount()))
            {
                this.RemoveSegments(index, (this.SegmentCount() - index));
            }
        }
        // Reloads current from the array, since the loop updated slots only.
        this.ClampCursor();
    }

    /// <summary>
    /// Opens length positions at position: ShiftRanges moves later coverage right, then the new
    /// positions take the value covering position-1, or are cleared if it is uncovered. Example:
    /// [2,5]=A with 3 positions inserted at 6 becomes [2,8]=A. At position 0 a segment starting
    /// there moves whole, leaving the new positions uncovered.
    /// </summary>
    internal void InsertRange(int position, int length)
    {
        this.ShiftRanges(position, length);
        if (position > 0)
        {
            if (this.Seek(position - 1))
            {
                this.SetRangeValue(position, (position + length) - 1, this.current.GetValue());
                return;
            }
            this.ClearRange(position, (position + length) - 1);
        }
    }

    internal bool IsEmpty()
    {
        return (this.SegmentCount() == 0);
    }

    /// <summary>
    /// True when first and last lie in one segment, or in one uncovered run as GetRangeAt reports
    /// it; the value is ignored.
    /// </summary>
    internal bool ContainsRange(int first, int last)
    {
        int start;
        int end;
        int value;
        this.GetRangeAt(first, out start, out end, out value);
        return ((start <= first) && !(end < last));
    }

    /// <summary>
    /// Returns true exactly when some position from first to last is uncovered: it follows
    /// back-to-back segments from the one covering first and returns false once they reach past
    /// last. An uncovered first or an empty map gives true. Example with [0,4] and [5,9]: 2..8
    /// gives false, 2..12 gives true.
    /// </summary>
    internal bool IsContiguous(int first, int last)
    {
        if ((this.SegmentCount() != 0) && this.Seek(first))
        {
            int index = this.GetCursor();
            int slot = this.MapIndex(index);
            while (true)
            {
                first = this.segments[slot].GetEnd() + 1;
                if (first > last)
                {
                    return false;
                }
                index = (index + 1);
                if (index == this.SegmentCount())
                {
                    break;
                }
                slot = this.MapIndex(index);
                if (first != this.segments[slot].GetStart())
                {
                    break;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the first uncovered position at or after position, hopping along back-to-back
    /// segments, or last+1 when coverage runs past last. Example: [3,4] and [5,7] with position 3
    /// and last 10 give 8.
    /// </summary>
    internal int SkipCovered(int position, int last)
    {
        if ((this.SegmentCount() != 0))
        {
            while (this.Seek(position))
            {
                position = this.current.GetEnd() + 1;
                if (position > last)
                {
                    return (last + 1);
                }
            }
        }
        return position;
    }

    /// <summary>
    /// Gives value to the uncovered positions from first to last, one gap per pass, leaving
    /// existing segments as they are. Example: [3,4]=A filled with B over 0..6 gives [0,2]=B,
    /// [3,4]=A, [5,6]=B.
    /// </summary>
    internal void FillRange(int first, int last, int value)
    {
        do
        {
            int start = this.SkipCovered(first, last);
            if ((start > last))
                break;
            int end = System.Math.Min((this.NextBoundary(start) - 1), last);
            this.SetRangeValue(start, end, value);
            first = (end + 1);
        }
        while (first <= last);
    }

    /// <summary>
    /// True when no position from first to last is covered: first lies in a gap and the next
    /// segment, if any, starts after last. A failed Seek may leave the cursor on either side of the
    /// gap, hence the two checks.
    /// </summary>
    internal bool CanExtend(int first, int last)
    {
        if ((this.SegmentCount() != 0))
        {
            if (this.Seek(first))
            {
                return false;
            }
            if ((first > this.current.GetEnd()))
            {
                return (((this.GetCursor() + 1) >= this.SegmentCount()) || (last < this.segments[this.MapIndex((this.GetCursor() + 1))].GetStart()));
            }
            return (last < this.current.GetStart());
        }
        return true;
    }

    /// <summary>
    /// Clears bits over the range, then sets them again when set is true: with bits 4, clearing
    /// turns 5 into 1 and setting turns 1 into 5.
    /// </summary>
    internal void MaskRange(int first, int last, int bits, bool set)
    {
        int andMask = ~bits;
        int orMask = (set ? bits : 0);
        this.ApplyMask(first, last, andMask, orMask);
    }

    /// <summary>
    /// Applies (value &amp; andMask) | orMask to each segment or uncovered run in first..last and
    /// writes only runs whose result differs. Results are cut to 16 bits to match stored values.
    /// Example: 0xF0 with andMask ~0x10 and orMask 0x01 becomes 0xE1.
    /// </summary>
    internal void ApplyMask(int first, int last, int andMask, int orMask)
    {
        while (first <= last)
        {
            int value = this.GetValue(first);
            int next = System.Math.Min(this.NextBoundary(first), (last + 1));
            int masked = (ushort)((value & andMask) | orMask);
            if (masked != value)
            {
                this.SetRangeValue(first, (next - 1), masked);
            }
            first = next;
        }
    }

    /// <summary>
    /// SetValue settles the first position, with any split or merge, then that segment is stretched
    /// to last and the segments it now overlaps are dropped or trimmed as in ClearRange. Example:
    /// [0,2]=A, [5,6]=B, [9,12]=C set to D over 1..10 gives [0,0]=A, [1,10]=D, [11,12]=C.
    /// </summary>
    internal void SetRangeValue(int first, int last, int value)
    {
        if ((this.fastPathEnabled && (this.defaultValue == value)))
        {
            this.ClearRange(first, last);
        }
        else if (!this.IsClearValue(value))
        {
            this.SetValue(first, value);
            // SetValue may merge or move the cursor, so the segment now covering first is looked
            // up again.
            this.Seek(first);
            if ((last > this.current.GetEnd()))
            {
                this.segments[this.MapIndex(this.GetCursor())].SetEnd(last);
                this.current.SetEnd(last);
                if ((this.GetCursor() + 1) != this.SegmentCount())
                {
                    this.SetCursor((this.GetCursor() + 1));
                    this.current = this.segments[this.MapIndex(this.GetCursor())];
                    int firstRemoved = this.GetCursor();
                    int removeCount = 0;
                    bool reachedLast = false;
                    while (last >= this.current.GetEnd())
                    {
                        removeCount = (removeCount + 1);
                        if ((this.GetCursor() + 1) >= this.SegmentCount())
                        {
                            reachedLast = true;
                            break;
                        }
                        this.SetCursor((this.GetCursor() + 1));
                        this.current = this.segments[this.MapIndex(this.GetCursor())];
                    }
                    if (!reachedLast && (last >= this.current.GetStart()))
                    {
                        this.segments[this.MapIndex(this.GetCursor())].SetStart((last + 1));
                        this.current.SetStart((last + 1));
                    }
                    // Leaves the cursor on the trimmed segment, so Coalesce merges it with the
                    // stretched one when their values match.
                    this.RemoveSegments(firstRemoved, removeCount);
                }
            }
        }
        else
        {
            this.ClearRange(first, last);
        }
    }

    /// <summary>
    /// Replaces the value of the segment at the cursor after seeking position, then merges it with
    /// equal neighbours; position is expected to lie in a segment, as the segment the cursor rests
    /// on is the one changed.
    /// </summary>
    internal void SetLastValue(int position, int unused, int value)
    {
        if ((position != this.current.GetStart()))
        {
            this.Seek(position);
        }
        this.segments[this.MapIndex(this.GetCursor())].SetValue(value);
        this.current.SetValue(value);
        this.Coalesce();
    }

    /// <summary>
    /// Sets value from position up to last, first cutting last to the end of the covering segment
    /// or of the gap holding position. On return position holds the last position set when more
    /// than one was set. Example: [10,12]=A with position 3, last 20, value B gives [3,9]=B and
    /// position 9.
    /// </summary>
    internal void ExtendRange(ref int position, int last, int value)
    {
        if ((this.count != 0))
        {
            if (this.Seek(position))
            {
                last = System.Math.Min(last, this.current.GetEnd());
            }
            else if ((position < this.current.GetStart()))
            {
                last = System.Math.Min(last, (this.current.GetStart() - 1));
            }
            else if (((this.GetCursor() + 1) < this.count))
            {
                last = System.Math.Min(last, (this.segments[this.MapIndex((this.GetCursor() + 1))].GetStart() - 1));
            }
        }
        // The position is passed to SetValue as is, since SetValue takes a position and not a
        // slot number.
        this.SetValue(position, value);
        // The segment SetValue left at the cursor is stretched to last; a next segment it now
        // overlaps loses its start, or is removed when wholly covered, as when SetValue split
        // [0,9]=A and [4,9] is overrun.
        if ((position < last))
        {
            position = last;
            if ((last > this.current.GetEnd()))
            {
                this.segments[this.MapIndex(this.GetCursor())].SetEnd(last);
                this.current.SetEnd(last);
                if (((this.GetCursor() + 1) < this.count))
                {
                    int nextStart = this.segments[this.MapIndex((this.GetCursor() + 1))].GetStart();
                    if (((last + 1) >= nextStart))
                    {
                        if ((last >= nextStart))
                        {
                            this.segments[this.MapIndex((this.GetCursor() + 1))].SetStart((last + 1));
                            if ((last >= this.segments[this.MapIndex((this.GetCursor() + 1))].GetEnd()))
                            {
                                this.SetCursor((this.GetCursor() + 1));
                                this.current = this.segments[this.MapIndex(this.GetCursor())];
                                this.RemoveCurrent();
                            }
                        }
                        this.Coalesce();
                    }
                }
            }
        }
    }

    /// <summary>
    /// With value equal to defaultValue nothing happens, so an existing segment at position keeps
    /// its value.
    /// </summary>
    internal void SetIfDifferent(int position, int value)
    {
        if ((value != this.defaultValue))
        {
            this.SetValue(position, value);
        }
    }

    /// <summary>
    /// Empty hook; SetValue calls it with a new value before storing it, and ClearRange and
    /// SetValue with a segment's value when splitting that segment.
    /// </summary>
    internal void NotifyRemoved(int value)
    {
    }

    /// <summary>
    /// Empty hook that SetDefaultValue calls with the new default.
    /// </summary>
    internal void NotifyChanging(int value)
    {
    }

    /// <summary>
    /// Empty hook that SetDefaultValue calls with the old default before replacing it.
    /// </summary>
    internal void NotifyChanged(int value)
    {
    }

    /// <summary>
    /// Grows only when the gap has fewer than extra free slots. The new length is count*3/2 capped
    /// at limit+1, the number of positions 0..limit, but never below count+extra: count 4, extra 1,
    /// limit 100 give 6. Segments after the gap go to the end of the new array, so every added slot
    /// joins the gap.
    /// </summary>
    private void EnsureCapacity(int extra)
    {
        if ((this.count + extra) > this.segments.Length)
        {
            RangeMap2.Segment[] grown = new RangeMap2.Segment[System.Math.Max((this.count + extra), System.Math.Min(((this.count * 3) / 2), (this.GetLimit() + 1)))];
            int added = (grown.Length - this.segments.Length);
            ArrayUtil.CopyElements(this.segments, grown, this.gapStart);
            int tail = (this.count - this.gapStart);
            if ((tail != 0))
            {
                ArrayUtil.CopyElementsAt(this.segments, (this.gapStart + this.gapSize), grown, (grown.Length - tail), tail);
            }
            this.segments = grown;
            this.gapSize += added;
        }
    }

    /// <summary>
    /// Empty hook called with the logical index of a segment split off by SetValue or ClearRange.
    /// </summary>
    private void OnSegmentInserted(int index)
    {
    }

    /// <summary>
    /// Example: with gapStart 2 and gapSize 3, indexes 0 and 1 are slots 0 and 1, while index 2 is
    /// slot 5.
    /// </summary>
    internal int MapIndex(int index)
    {
        if ((index >= this.gapStart))
        {
            return (index + this.gapSize);
        }
        return index;
    }

    /// <summary>
    /// Moves the cursor to the segment holding position and returns true. It checks the cursor
    /// segment, then its neighbour toward position, then binary-searches the rest, narrowing low
    /// and high past each segment on the wrong side. On false the cursor rests on a segment
    /// bordering the gap holding position, or on the first or last segment when position lies
    /// outside them all; SetValue, GetRangeAt, AdvanceTo, NextBoundary and CanExtend rely on this.
    /// </summary>
    private bool Seek(int position)
    {
        int high = (this.count - 1);
        if (high < 0)
        {
            return false;
        }
        int low = 0;
        while (true)
        {
            if (position <= this.current.GetEnd())
            {
                if (position >= this.current.GetStart())
                {
                    return true;
                }
                if (this.GetCursor() > 0)
                {
                    this.SetCursor((this.GetCursor() - 1));
                    this.current = this.segments[this.MapIndex(this.GetCursor())];
                    if (position >= this.current.GetStart())
                    {
                        return (position <= this.current.GetEnd());
                    }
                }
                // Every segment from the cursor on starts after position.
                high = (this.GetCursor() - 1);
            }
            else
            {
                if ((this.GetCursor() + 1) < this.count)
                {
                    this.SetCursor((this.GetCursor() + 1));
                    this.current = this.segments[this.MapIndex(this.GetCursor())];
                    if (position <= this.current.GetEnd())
                    {
                        return (position >= this.current.GetStart());
                    }
                }
                // Every segment up to the cursor ends before position.
                low = (this.GetCursor() + 1);
            }
            if (low > high)
            {
                return false;
            }
            this.SetCursor(((low + high) / 2));
            this.current = this.segments[this.MapIndex(this.GetCursor())];
        }
    }

    /// <summary>
    /// Same search as Seek, run on the caller's index and segment instead of cursor and current;
    /// index must lie in 0..count-1 when the map is not empty, since it is read first.
    /// </summary>
    private bool SeekSegment(int position, ref int index, ref RangeMap2.Segment segment)
    {
        int high = (this.count - 1);
        if (high < 0)
        {
            return false;
        }
        int low = 0;
        segment = this.segments[this.MapIndex(index)];
        while (true)
        {
            if (position <= segment.GetEnd())
            {
                if (position >= segment.GetStart())
                {
                    return true;
                }
                if (index > 0)
                {
                    index = (index - 1);
                    segment = this.segments[this.MapIndex(index)];
                    if (position >= segment.GetStart())
                    {
                        return (position <= segment.GetEnd());
                    }
                }
                high = (index - 1);
            }
            else
            {
                if ((index + 1) < this.count)
                {
                    index = (index + 1);
                    segment = this.segments[this.MapIndex(index)];
                    if (position <= segment.GetEnd())
                    {
                        return (position >= segment.GetStart());
                    }
                }
                low = (index + 1);
            }
            if (low > high)
            {
                return false;
            }
            index = ((low + high) / 2);
            segment = this.segments[this.MapIndex(index)];
        }
    }

    /// <summary>
    /// Writes a fresh segment into the slot for a logical index without touching current; the
    /// callers here use it for the slot after the cursor.
    /// </summary>
    private void SetSegmentAt(int index, int start, int end, int value)
    {
        this.segments[this.MapIndex(index)] = new RangeMap2.Segment(start, end, value);
    }

    /// <summary>
    /// Turns the first gap slots into live segments at logical indexes cursor+1 onwards by moving
    /// the gap there and claiming them, for the caller to fill; later segments move up by slots
    /// indexes. When the cursor equals the count, as in an empty map, only capacity is ensured.
    /// </summary>
    private void InsertSlots(int slots)
    {
        if ((this.GetCursor() == this.SegmentCount()))
        {
            this.EnsureCapacity(slots);
        }
        else
        {
            this.MoveGap((this.GetCursor() + 1), slots);
        }
        this.count += slots;
        this.gapStart += slots;
        this.gapSize -= slots;
    }

    /// <summary>
    /// Ensures room for extra more segments, then moves the gap to start at logical index index by
    /// copying the segments between the old and new start across it. Example: gapStart 5, gapSize
    /// 3, index 2 moves slots 2..4 to 5..7. With an empty gap only gapStart changes.
    /// </summary>
    private void MoveGap(int index, int extra)
    {
        this.EnsureCapacity(extra);
        if ((this.gapStart != index))
        {
            if ((this.gapSize != 0))
            {
                if ((index < this.gapStart))
                {
                    int moved = (this.gapStart - index);
                    ArrayUtil.CopyElementsAt(this.segments, index, this.segments, (index + this.gapSize), moved);
                }
                else
                {
                    int moved = (index - this.gapStart);
                    ArrayUtil.CopyElementsAt(this.segments, (this.gapStart + this.gapSize), this.segments, this.gapStart, moved);
                }
            }
            this.gapStart = index;
        }
    }

    /// <summary>
    /// Returns false for every value; callers take their removal or trimming branch only on true.
    /// </summary>
    private bool IsClearValue(int value)
    {
        return false;
    }

    /// <summary>
    /// Moves every live segment's start and end by offset, keeping their lengths and order.
    /// </summary>
    internal void SetAllValues(int offset)
    {
        for (int index = 0; (index < this.count); index = (index + 1))
        {
            this.segments[this.MapIndex(index)].Shift(offset);
        }
    }

    internal void OnSegmentChanged(ref RangeMap2.Segment segment)
    {
    }

    /// <summary>
    /// Empty hook that SetValue calls with the old value when it changes a one-position segment in
    /// place.
    /// </summary>
    internal void NotifyMerged(int value)
    {
    }

    /// <summary>
    /// Removes the cursor segment by making its slot part of the gap. If it is not last, the gap is
    /// placed beside its slot and gapStart set to the cursor, so the cursor then names the
    /// following segment; if it is last, the gap moves to the end, gapStart steps back over it and
    /// the cursor steps back. current is reloaded, or zeroed with cursor 0 when the map becomes
    /// empty.
    /// </summary>
    private void RemoveCurrent()
    {
        if (((this.GetCursor() + 1) < this.count))
        {
            if ((this.GetCursor() < (this.gapStart - 1)))
            {
                this.MoveGap((this.GetCursor() + 1), 0);
            }
            else if ((this.GetCursor() > this.gapStart))
            {
                this.MoveGap(this.GetCursor(), 0);
            }
            this.gapStart = this.GetCursor();
        }
        else
        {
            this.MoveGap((this.GetCursor() + 1), 0);
            this.gapStart--;
            if ((this.GetCursor() != 0))
            {
                int index = this.GetCursor();
                this.SetCursor((index - 1));
            }
        }
        this.count--;
        this.gapSize++;
        if ((this.count != 0))
        {
            this.current = this.segments[this.MapIndex(this.GetCursor())];
        }
        else
        {
            this.current = new RangeMap2.Segment();
            this.SetCursor(0);
        }
    }

    /// <summary>
    /// Removes removeCount segments from logical index first by placing the gap right before or
    /// after them and widening it over them. The cursor then goes to first, or to the new last
    /// segment when first is past the end, and Coalesce merges it with a touching equal-valued
    /// neighbour. A count of zero only repositions the cursor and merges.
    /// </summary>
    private void RemoveSegments(int first, int removeCount)
    {
        if ((first < this.gapStart))
        {
            this.MoveGap((first + removeCount), 0);
        }
        else if ((first > this.gapStart))
        {
            this.MoveGap(first, 0);
        }
        this.gapStart = first;
        this.count -= removeCount;
        this.gapSize += removeCount;
        if ((this.SegmentCount() == 0))
        {
            this.current = new RangeMap2.Segment();
            this.SetCursor(0);
        }
        else
        {
            this.SetCursor(first);
            if ((this.GetCursor() == this.SegmentCount()))
            {
                this.SetCursor((this.SegmentCount() - 1));
            }
            this.current = this.segments[this.MapIndex(this.GetCursor())];
            this.Coalesce();
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    private int GetCursor()
    {
        return this.cursor;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetCursor(int index)
    {
        this.cursor = index;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private int GetLimit()
    {
        return this.limit;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetLimit(int limit)
    {
        this.limit = limit;
    }
}
