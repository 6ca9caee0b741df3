/*
 * Scans formula and cell text held in a CharBuffer through a 16-bit current position and an
 * exclusive end. It offers try-parse methods for numbers, dates, times, error values, booleans,
 * comparison operators, names and A1 or R1C1 references. The parsers read through Current, PeekAt,
 * Accept and Advance, and the larger ones save their start and restore it when they reject.
 * Localised separators, currency and error text, month names and case folding come from the
 * CalculationSettings given to each constructor. TryReadName, Slice and SliceToEnd build
 * sub-cursors that carry the same settings and buffer with their own range. ReadXmlValue writes
 * the text length into storage slot 0 and the text from slot 1, and TryParseDigits,
 * ReadColumnLetters and ParseReference index raw storage with that one-slot offset.
 */
using System;
using System.Xml;
using System.Reflection;

/// <summary>
/// As a struct, each copy carries its own position and end. Code that must see this cursor advance
/// passes it by ref, as TryParseSignedInt does with ref this.
/// </summary>
[DefaultMember("Item")]
internal struct FormulaCursor
{
    /// <summary>
    /// Supplies the symbols, separators, keyword and error text and the ToUpper folding that every
    /// parser compares against. It is handed on unchanged to each sub-cursor.
    /// </summary>
    private readonly CalculationSettings settings;
    /// <summary>
    /// Sub-cursors are built from this same buffer value with their own range. TryReadQuotedName
    /// replaces it with a buffer of its own only when it has to collapse doubled quotes.
    /// </summary>
    private CharBuffer buffer;
    /// <summary>
    /// Exclusive end of the visible range. Current and PeekAt return '\0' at or past it, and the
    /// parsers use that as their end-of-text marker. As a ushort it limits a range to 65535
    /// characters.
    /// </summary>
    private ushort end;
    /// <summary>
    /// Index of the next unread character, measured in text positions, not in raw storage slots.
    /// </summary>
    private ushort position;

    /// <summary>
    /// Returned by ParseNumberFlags, combining sign bits (Negative, Positive, Parenthesized), shape
    /// bits (HasDecimal, DateLike) and format bits (Currency through MixedFraction). TryParseNumber
    /// turns the result into a format code.
    /// </summary>
    [Flags]
    internal enum NumberParseFlags
    {
        Currency = 1,
        Percent = 2,
        Exponent = 4,
        SimpleFraction = 8,
        MixedFraction = 16,
        /// <summary>
        /// Union of the five format bits: 1 + 2 + 4 + 8 + 16 = 31.
        /// </summary>
        AnyFormat = 31,
        HasDecimal = 32,
        /// <summary>
        /// Set when ParseNumberFlags accepts a thousands separator inside the integer digits, as in
        /// "1,234".
        /// </summary>
        DateLike = 64,
        Negative = 128,
        Positive = 256,
        /// <summary>
        /// Set together with Negative by a leading '(' and cleared by the matching ')'. A result
        /// that still carries it at the end is rejected.
        /// </summary>
        Parenthesized = 512,
        /// <summary>
        /// Negative | Positive, 128 + 256 = 384.
        /// </summary>
        Signed = 384,
        /// <summary>
        /// Bit 30, returned alone by ParseNumberFlags to mean rejection. A successful result is
        /// sign | format, which never includes it.
        /// </summary>
        Invalid = 1073741824
    }

    /// <summary>
    /// Gives only the text from position to end, so after some parsing it shows what is left
    /// unread.
    /// </summary>
    public override string ToString()
    {
        return buffer.ToString(position, end - position);
    }

    /// <summary>
    /// Hash of the current range as computed by CharBuffer.GetHash.
    /// </summary>
    internal int ToIntValue()
    {
        return buffer.GetHash(position, end - position);
    }

    /// <summary>
    /// Returns the same GetHash value as ToIntValue.
    /// </summary>
    internal int ToLongValue()
    {
        return buffer.GetHash(position, end - position);
    }

    internal static bool IsAsciiLetter(char c)
    {
        // The first test bounds c to 'A'..'z'. The second drops the six characters between 'Z' and
        // 'a' ('[' through '`'), so only A-Z and a-z pass.
        return c >= 'A' && c <= 'z' && (c <= 'Z' || c >= 'a');
    }

    /// <summary>
    /// Returns false whenever allow is false. Otherwise a letter must be followed by a letter,
    /// while a digit first passes whatever comes second. For example ('A','1') is false but
    /// ('1','x') is true.
    /// </summary>
    internal static bool IsNamePair(char first, char second, bool allow)
    {
        if (allow)
        {
            if (IsAsciiLetter(first))
            {
                return IsAsciiLetter(second);
            }
            if (first <= '9' && first >= '0')
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts with an empty range at 0 over CharBuffer.Empty and reserves capacity characters for
    /// later filling, for example by SetText or ReadXmlValue.
    /// </summary>
    internal FormulaCursor(CalculationSettings settings, int capacity)
    {
        this.settings = settings;
        this.buffer = CharBuffer.Empty;
        this.position = this.end = 0;
        this.buffer.EnsureCapacity(capacity);
    }

    /// <summary>
    /// Wraps text in a new CharBuffer but leaves position and end at zero, so the cursor sees an
    /// empty range until its end is set.
    /// </summary>
    internal FormulaCursor(CalculationSettings settings, string text)
    {
        this.settings = settings;
        this.buffer = new CharBuffer(text);
        this.position = this.end = 0;
    }

    /// <summary>
    /// Exact, case-sensitive prefix test that never moves the cursor. It fails when fewer
    /// characters remain than text holds and succeeds for an empty text.
    /// </summary>
    internal bool MatchesRemaining(string text)
    {
        if (Remaining() >= text.Length)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (PeekAt(i) != text[i])
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    internal void ReadXmlValue(XmlReader reader, bool normalize)
    {
        // The previous content is dropped, so the cursor's old range is no longer meaningful until
        // position and end are reset below.
        buffer.Clear();
        char[] chars = buffer.GetStorage();
        // Starts at 1 because slot 0 is reserved for the text length, written after each chunk.
        int length = 1;
        while (true)
        {
            // ReadValueChunk returns how many characters it placed, or 0 when the value is
            // exhausted, so length keeps growing until the value ends.
            length += reader.ReadValueChunk(chars, length, chars.Length - length);
            chars[0] = (char)(length - 1);
            // More than two free slots after a chunk means the reader stopped for lack of data,
            // not for lack of room. A nearly full array instead triggers growth and another read
            // at offset length.
            if ((chars.Length - length) > 2)
            {
                break;
            }
            // The cap is 0xffff because end is a ushort. Reaching it with the array still nearly
            // full throws instead of silently truncating the value.
            if (chars.Length >= 0xffff)
            {
                throw new Exception("XML Value too large to read.");
            }
            // Grows by half, for example 1000 slots to 1500, capped at 0xffff. Reading resumes at
            // offset length, so this needs the characters already read to stay in place.
            buffer.Resize(Math.Min(chars.Length * 3 / 2, 0xffff));
            chars = buffer.GetStorage();
        }
        position = 0;
        // length counts the reserved slot 0 as well, so the text length is length - 1.
        end = (ushort)(length - 1);
        if (normalize)
        {
            // After normalisation the length is read back from the buffer, because Unescape can
            // change it.
            buffer.Unescape();
            end = (ushort)buffer.Length();
        }
    }

    internal void SetText(string text)
    {
        // Replaces the buffer content and makes the whole new text the range, with position at its
        // start.
        buffer.SetText(text);
        end = (ushort)text.Length;
        position = 0;
    }

    /// <summary>
    /// Covers the buffer's entire current text, from 0 to its Length.
    /// </summary>
    internal FormulaCursor(CalculationSettings settings, CharBuffer buffer)
    {
        this.settings = settings;
        this.buffer = buffer;
        this.end = (ushort)buffer.Length();
        this.position = 0;
    }

    /// <summary>
    /// Takes start and end as given, cast to ushort. Callers keep start &lt;= end within the
    /// buffer.
    /// </summary>
    internal FormulaCursor(CalculationSettings settings, CharBuffer buffer, int start, int end)
    {
        this.settings = settings;
        this.buffer = buffer;
        this.position = (ushort)start;
        this.end = (ushort)end;
    }

    /// <summary>
    /// Uses the settings and buffer of source. The position and end of source are not read or
    /// changed.
    /// </summary>
    internal FormulaCursor(ref FormulaCursor source, int start, int end)
    {
        this.settings = source.settings;
        this.buffer = source.buffer;
        this.position = (ushort)start;
        this.end = (ushort)end;
    }

    internal char PeekAt(int offset)
    {
        // Offsets are relative to position and may be negative; ParseNumberFlags looks one back
        // with -1. Only the upper bound is checked, and anything at or past end reads as '\0'.
        if (position + offset < end)
        {
            return buffer.CharAt(position + offset);
        }
        return '\0';
    }

    internal CalculationSettings GetSymbols()
    {
        return settings;
    }

    internal bool IsEnd()
    {
        // Tests position == end exactly, whereas Current treats every position at or past end as
        // the end of the text.
        return position == end;
    }

    internal char Current()
    {
        // The '\0' sentinel lets parsers stop in their character tests without separate bounds
        // checks.
        return (position < end) ? buffer.CharAt(position) : '\0';
    }

    internal int GetEnd()
    {
        return end;
    }

    internal void SetEnd(int value)
    {
        // The value is cast to ushort. Callers keep it within the buffer and not below position.
        end = (ushort)value;
    }

    internal int GetPosition()
    {
        return position;
    }

    internal void SetPosition(int value)
    {
        position = (ushort)value;
    }

    internal int Remaining()
    {
        // Characters left in the range. TryAcceptText and the other matchers use it to reject a
        // pattern longer than what remains.
        return end - position;
    }

    internal void CopyEndFrom(FormulaCursor other)
    {
        // Only end is taken, so this cursor then runs from its own position up to where other
        // stops. other is passed by value and is not changed.
        end = other.end;
    }

    internal void CopyTokenTo(ref CharBuffer target)
    {
        // Appends the characters from position to end onto target without moving this cursor.
        target.Append(ref buffer, GetPosition(), GetEnd() - GetPosition());
    }

    internal bool Accept(char c)
    {
        // Only the input character goes through ToUpper, so c must already be in folded form. If
        // ToUpper maps 'a' to 'A', Accept('A') takes both cases.
        if (settings.ToUpper(Current()) != c)
        {
            return false;
        }
        Advance();
        return true;
    }

    internal bool IsExclamation()
    {
        // The reference parsers refuse a cell or range followed by '!', leaving that text for the
        // caller.
        return Current() == '!';
    }

    internal bool TryParseReference(int baseRow, int baseColumn, out CellRange range, SpreadsheetGear.ReferenceStyle style, bool limitWholeRanges, bool keepCorners)
    {
        // Saved so that every rejecting branch can put the cursor back where the caller left it.
        ushort start = position;
        range = default(CellRange);
        SkipWhitespace();
        // First attempt: a full cell such as A1 or R2C3, possibly followed by a separator and a
        // second cell.
        if (TryParseCell(baseRow, baseColumn, out range.startCell, style))
        {
            // The position right after the first cell, before any whitespace, used when nothing
            // valid follows.
            int afterFirst = position;
            SkipWhitespace();
            if (!Accept(settings.RangeSeparator))
            {
                // No separator: back up over the skipped whitespace and succeed with a one-cell
                // range whose end cell equals its start cell.
                SetPosition(afterFirst);
                range.endCell = range.startCell;
            }
            else
            {
                SkipWhitespace();
                if (TryParseCell(baseRow, baseColumn, out range.endCell, style))
                {
                    range.Selected(true);
                    // keepCorners leaves the two cells in the order they were typed. Otherwise
                    // NormalizeCorners is applied to the range.
                    if (!keepCorners)
                    {
                        range.NormalizeCorners();
                    }
                }
                else
                {
                    // The second cell failed. The end cell starts as a copy of the first, and in
                    // A1 style a ColumnLetter part read by TryReadRowOrColumnPart, if present,
                    // supplies its column and its Pinned flag.
                    range.endCell = range.startCell;
                    int lastColumn;
                    bool columnRelative;
                    bool columnHasNumber;
                    if (style == SpreadsheetGear.ReferenceStyle.A1 && TryReadRowOrColumnPart(settings.ColumnLetter, out lastColumn, out columnRelative, out columnHasNumber, baseColumn))
                    {
                        range.LastColumn(lastColumn);
                        range.endCell.Pinned(columnRelative);
                        range.Selected(true);
                        if (!keepCorners)
                        {
                            range.NormalizeCorners();
                        }
                        return true;
                    }
                    // Nothing usable after the separator: back up to just after the first cell and
                    // still succeed with the one-cell range, leaving the separator unread.
                    SetPosition(afterFirst);
                }
            }
            return true;
        }
        // A1 whole-row ranges such as 1:3 or $2:$5 come first, then whole-column ranges such as
        // A:C.
        if (style == SpreadsheetGear.ReferenceStyle.A1)
        {
            // A marker read here stays in effect for the row attempt and, if no row number
            // follows, for the column attempt.
            bool firstAbsolute = AcceptAbsoluteMarker();
            int first;
            // With limitWholeRanges set, whole rows are tried only when baseColumn is 0 and whole
            // columns only when baseRow is 0.
            if (!limitWholeRanges || baseColumn == 0)
            {
                // ReadRowNumber returns a zero-based row, so "3" gives 2, and it returns -1 when
                // no valid row number is there.
                if ((first = ReadRowNumber()) >= 0)
                {
                    if (Accept(settings.RangeSeparator))
                    {
                        bool secondAbsolute = AcceptAbsoluteMarker();
                        int second = ReadRowNumber();
                        // Reversed spans are put in order with their absolute flags, so 5:2 gives
                        // zero-based rows 1 through 4.
                        if (first > second)
                        {
                            TextAndByteHelpers.SwapInts(ref first, ref second);
                            TextAndByteHelpers.SwapBools(ref firstAbsolute, ref secondAbsolute);
                        }
                        // The range must not run into a name character or '!', so text such as
                        // "1:3X" is rejected.
                        if (SpreadsheetLimits.IsValidRowSpan(first, second) && !CalculationSettings.IsNameChar(Current()) && !IsExclamation())
                        {
                            // Spans every column. Marked gets the row-relative flag, which is true
                            // when no absolute marker was typed, and both Pinned flags are cleared
                            // because no column was written.
                            range = new CellRange(first, 0, second, SpreadsheetLimits.MaxColumnIndex);
                            range.startCell.Marked(!firstAbsolute);
                            range.endCell.Marked(!secondAbsolute);
                            range.endCell.Pinned(false);
                            range.startCell.Pinned(false);
                            return true;
                        }
                    }
                    // A row number was read but no valid row range followed. The parse fails at
                    // once without trying columns, since the text began with digits.
                    position = start;
                    return false;
                }
            }
            if (!limitWholeRanges || baseRow == 0)
            {
                // A lone column such as "A" does not qualify. The range separator must follow the
                // letters.
                if ((first = ReadColumnLetters()) >= 0 && Accept(settings.RangeSeparator))
                {
                    bool lastAbsolute = AcceptAbsoluteMarker();
                    int last = ReadColumnLetters();
                    if (first > last)
                    {
                        TextAndByteHelpers.SwapInts(ref first, ref last);
                        TextAndByteHelpers.SwapBools(ref firstAbsolute, ref lastAbsolute);
                    }
                    if (SpreadsheetLimits.IsValidColumnSpan(first, last) && !CalculationSettings.IsNameChar(Current()) && !IsExclamation())
                    {
                        // Spans every row. Pinned gets the column-relative flags and the Marked
                        // flags are cleared.
                        range = new CellRange(0, first, SpreadsheetLimits.MaxRowIndex, last);
                        range.startCell.Pinned(!firstAbsolute);
                        range.endCell.Pinned(!lastAbsolute);
                        range.endCell.Marked(false);
                        range.startCell.Marked(false);
                        return true;
                    }
                }
            }
        }
        else
        {
            bool firstRelative;
            int first;
            bool firstHasNumber;
            // R1C1 whole-row and whole-column forms, including relative ones such as R[-1]:R[1]
            // and a bare R or C. TryReadRowOrColumnPart resolves a bare letter to baseRow or
            // baseColumn.
            if (TryReadRowOrColumnPart(settings.RowLetter, out first, out firstRelative, out firstHasNumber, baseRow))
            {
                int afterRow = GetPosition();
                // The count of skipped characters lets the no-separator case below give them back.
                int spaces = SkipWhitespace();
                if (Accept(settings.RangeSeparator))
                {
                    SkipWhitespace();
                    bool secondRelative;
                    int second;
                    bool secondHasNumber;
                    // The second row part is missing. A numbered first part such as "R2:" falls
                    // back to that single row and backs up to before the separator, while a bare
                    // first R fails the whole parse.
                    if (!TryReadRowOrColumnPart(settings.RowLetter, out second, out secondRelative, out secondHasNumber, baseRow))
                    {
                        if (!firstHasNumber)
                        {
                            position = start;
                            return false;
                        }
                        second = first;
                        secondRelative = firstRelative;
                        SetPosition(afterRow);
                    }
                    if (first > second)
                    {
                        TextAndByteHelpers.SwapInts(ref first, ref second);
                        TextAndByteHelpers.SwapBools(ref firstRelative, ref secondRelative);
                    }
                    if (SpreadsheetLimits.IsValidRowSpan(first, second))
                    {
                        // A following non-name character makes a whole-row span. Otherwise a
                        // column part may follow, so R1:R3C2 gives rows 1 to 3 within column 2.
                        if (!CalculationSettings.IsNameChar(Current()))
                        {
                            range = new CellRange(first, 0, second, SpreadsheetLimits.MaxColumnIndex);
                            range.startCell.Marked(firstRelative);
                            range.endCell.Marked(secondRelative);
                            range.endCell.Pinned(false);
                            range.startCell.Pinned(false);
                            return true;
                        }
                        int column;
                        bool columnRelative;
                        bool columnHasNumber;
                        if (TryReadRowOrColumnPart(settings.ColumnLetter, out column, out columnRelative, out columnHasNumber, baseColumn) && !CalculationSettings.IsNameChar(Current()))
                        {
                            range = new CellRange(first, column, second, column);
                            range.startCell.Marked(firstRelative);
                            range.endCell.Marked(secondRelative);
                            range.endCell.Pinned(columnRelative);
                            range.startCell.Pinned(columnRelative);
                            return true;
                        }
                    }
                }
                else
                {
                    // No separator: whitespace after a numbered part is given back so it is not
                    // consumed. After a bare R it stays skipped, and the test below looks past it.
                    if (firstHasNumber && spaces != 0)
                    {
                        SetPosition(position - spaces);
                    }
                    // A single whole row, e.g. R5 gives zero-based row 4 across all columns. Cells
                    // such as R5C3 never get here because TryParseCell took them first.
                    if (!CalculationSettings.IsNameChar(Current()))
                    {
                        range = new CellRange(first, 0, first, SpreadsheetLimits.MaxColumnIndex);
                        range.startCell.Marked(firstRelative);
                        range.endCell.Marked(firstRelative);
                        range.endCell.Pinned(false);
                        range.startCell.Pinned(false);
                        return true;
                    }
                    SetPosition(afterRow);
                }
            }
            else if (TryReadRowOrColumnPart(settings.ColumnLetter, out first, out firstRelative, out firstHasNumber, baseColumn))
            {
                int afterColumn = GetPosition();
                int spaces = SkipWhitespace();
                if (Accept(settings.RangeSeparator))
                {
                    SkipWhitespace();
                    bool lastRelative;
                    int last;
                    bool lastHasNumber;
                    if (!TryReadRowOrColumnPart(settings.ColumnLetter, out last, out lastRelative, out lastHasNumber, baseColumn))
                    {
                        // As for rows, a missing last part is allowed only when the first had a
                        // number, e.g. "C2:".
                        if (!firstHasNumber)
                        {
                            position = start;
                            return false;
                        }
                        last = first;
                        lastRelative = firstRelative;
                        SetPosition(afterColumn);
                    }
                    if (first > last)
                    {
                        TextAndByteHelpers.SwapInts(ref first, ref last);
                        TextAndByteHelpers.SwapBools(ref firstRelative, ref lastRelative);
                    }
                    if (SpreadsheetLimits.IsValidColumnSpan(first, last) && !CalculationSettings.IsNameChar(Current()))
                    {
                        range = new CellRange(0, first, SpreadsheetLimits.MaxRowIndex, last);
                        range.startCell.Pinned(firstRelative);
                        range.endCell.Pinned(lastRelative);
                        range.endCell.Marked(false);
                        range.startCell.Marked(false);
                        return true;
                    }
                }
                else
                {
                    // Whitespace after a numbered column part is given back, as in the row case.
                    if (firstHasNumber && spaces != 0)
                    {
                        SetPosition(position - spaces);
                    }
                    if (!CalculationSettings.IsNameChar(Current()))
                    {
                        // A single whole column across every row.
                        range = new CellRange(0, first, SpreadsheetLimits.MaxRowIndex, first);
                        range.startCell.Pinned(firstRelative);
                        range.endCell.Pinned(firstRelative);
                        range.endCell.Marked(false);
                        range.startCell.Marked(false);
                        return true;
                    }
                }
            }
        }
        // Every unmatched shape ends here with the cursor back at the caller's start.
        position = start;
        return false;
    }

    /// <summary>
    /// Compares both sides through ToUpper, so case folding applies to each side. It advances
    /// only on a full match.
    /// </summary>
    internal bool TryMatchText(ref CharBuffer text)
    {
        // Rejecting a pattern longer than what remains keeps PeekAt's '\0' padding out of the
        // comparison.
        int length = text.Length();
        if (length > (end - position))
        {
            return false;
        }
        CalculationSettings symbols = GetSymbols();
        for (int i = 0; i < length; i++)
        {
            if (symbols.ToUpper(text.CharAt(i)) != symbols.ToUpper(PeekAt(i)))
            {
                return false;
            }
        }
        AdvanceBy(length);
        return true;
    }

    /// <summary>
    /// Skips the exact six-character prefix "_xlfn.", matched case-sensitively, and otherwise
    /// leaves the position unchanged.
    /// </summary>
    internal void SkipXlfnPrefix()
    {
        if (Remaining() >= 6 && PeekAt(0) == '_' && PeekAt(1) == 'x' && PeekAt(2) == 'l' && PeekAt(3) == 'f' && PeekAt(4) == 'n' && PeekAt(5) == '.')
        {
            position += 6;
        }
    }

    /// <summary>
    /// Same comparison as TryMatchText but against a string. An empty string matches and advances
    /// by zero.
    /// </summary>
    internal bool TryAcceptText(string text)
    {
        int length = text.Length;
        if (length > (end - position))
        {
            return false;
        }
        CalculationSettings symbols = GetSymbols();
        for (int i = 0; i < length; i++)
        {
            if (symbols.ToUpper(text[i]) != symbols.ToUpper(PeekAt(i)))
            {
                return false;
            }
        }
        AdvanceBy(length);
        return true;
    }

    /// <summary>
    /// True only when the whole remaining range equals text exactly and case-sensitively. The
    /// cursor never moves.
    /// </summary>
    internal bool EqualsRemaining(string text)
    {
        int length = text.Length;
        if (length != (end - position))
        {
            return false;
        }
        for (int i = 0; i < length; i++)
        {
            if (text[i] != PeekAt(i))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reports whether the marker was present and consumes it. Callers negate the result to get the
    /// relative flag.
    /// </summary>
    internal bool AcceptAbsoluteMarker()
    {
        return Accept(settings.AbsoluteMarker);
    }

    /// <summary>
    /// Consumes the locale's list separator, folded as in Accept.
    /// </summary>
    internal bool AcceptSeparator()
    {
        return Accept(settings.ListSeparator());
    }

    internal static int ToDateSerial(int year, int month, int day, int yearLength, int monthLength, int dayLength, bool date1904)
    {
        // The checks use digit counts, not values. A year below 100 may have at most 2 digits and
        // any other year at most 4, while month and day allow at most 2 each. So a day typed as
        // "005" (length 3) returns -1 without calling DateHelper.
        if ((yearLength <= ((year < 100) ? 2 : 4)) && (monthLength <= 2) && (dayLength <= 2))
        {
            return DateHelper.ToSerial(year, month, day, date1904, true);
        }
        return -1;
    }

    /// <summary>
    /// Tries numeric dates with three parts, then with two, then forms whose month comes from
    /// TryParseSignedInt. On success it sets format to 14, 15, 16 or 17 depending on the shape, and
    /// on failure it restores the position.
    /// </summary>
    internal bool TryParseDate(out int dateSerial, ref int format, bool date1904, int defaultYear = -1)
    {
        dateSerial = 0;
        int first = 0;
        int second = 0;
        int third = 0;
        int firstLength = 0;
        int secondLength = 0;
        int thirdLength = 0;
        int count = 0;
        int start = position;
        bool stopped = false;
        // Reads up to three integers joined by date separators into first, second and third with
        // their digit lengths.
        while (true)
        {
            bool parsed;
            if (count == 0)
            {
                parsed = TryParseInteger(out first, ref firstLength);
            }
            else if (count == 1)
            {
                parsed = TryParseInteger(out second, ref secondLength);
            }
            else
            {
                parsed = TryParseInteger(out third, ref thirdLength);
            }
            if (!parsed)
            {
                break;
            }
            count++;
            // Spaces are allowed on both sides of each separator.
            SkipSpaces();
            if (!AcceptDateSeparator())
            {
                stopped = true;
                break;
            }
            SkipSpaces();
            // A separator not followed by a digit ends the scan, with the separator already
            // consumed.
            if (!CalculationSettings.IsDigit(Current()))
            {
                stopped = true;
                break;
            }
            // A fourth part, meaning a separator and a digit after the third number, rejects the
            // whole text.
            if (count == 3)
            {
                SetPosition(start);
                return false;
            }
        }
        if (stopped && count == 3)
        {
            int serial;
            // Three parts are read year-first when the first is 1900..9999, so "2024-3-5" is March
            // 5. Otherwise settings.ToMonthDayYear reorders the parts and the third part becomes the
            // year.
            if (first < 1900 || first > 9999 || (serial = ToDateSerial(first, second, third, firstLength, secondLength, thirdLength, date1904)) < 0)
            {
                // The lengths are passed by ref alongside their numbers so that they stay paired.
                // Afterwards first is read as the month, second as the day and third as the year.
                settings.ToMonthDayYear(ref first, ref second, ref third, ref firstLength, ref secondLength, ref thirdLength);
                serial = ToDateSerial(third, first, second, thirdLength, firstLength, secondLength, date1904);
            }
            if (serial >= 0)
            {
                dateSerial = serial;
                // Every accepted three-part date gets format 14.
                format = 14;
                return true;
            }
            SetPosition(start);
            return false;
        }
        // Two parts: "3/5" is tried as month 3, day 5 of defaultYear with format 16.
        if (stopped && count == 2)
        {
            if (defaultYear < 0)
            {
                // A negative defaultYear means the current year from the system clock.
                defaultYear = DateTime.Now.Year;
            }
            int partialFormat = 16;
            int partialSerial = ToDateSerial(defaultYear, first, second, 4, firstLength, secondLength, date1904);
            if (partialSerial < 0)
            {
                // Fallback as month and year on day 1: for "3/2024" the first try fails on the
                // 4-digit day, and this gives March 1, 2024 with format 17.
                partialSerial = ToDateSerial(second, first, 1, secondLength, firstLength, 1, date1904);
                partialFormat = 17;
            }
            if (partialSerial >= 0)
            {
                dateSerial = partialSerial;
                format = partialFormat;
                return true;
            }
            SetPosition(start);
            return false;
        }
        // Month-name forms. first and second start at -1 so the code below can tell which numbers
        // were present.
        SetPosition(start);
        second = -1;
        first = -1;
        int month = -1;
        // Either the text starts with the month, so first stays -1, or a day number comes first
        // and must be followed by spaces or a date separator, as in "5-Mar" or "5 Mar 2024".
        if (!CalculationSettings.IsDigit(Current()) || (TryParseInteger(out first, ref firstLength) && SkipSeparatorSpaces()))
        {
            // The month value comes from TryParseSignedInt, which delegates to
            // settings.TryParseMonthName.
            if (TryParseSignedInt(out month))
            {
                bool valid = true;
                // Another number is read only if spaces or a separator were consumed and a digit
                // follows.
                if (SkipSeparatorSpaces() && CalculationSettings.IsDigit(Current()))
                {
                    // Month first, e.g. "Mar 5, 2024" if the list separator is ',': the day, then
                    // a date separator, or the list separator plus a space, then the year.
                    if (first == -1)
                    {
                        if (!TryParseInteger(out first, ref firstLength))
                        {
                            valid = false;
                        }
                        else
                        {
                            SkipSpaces();
                            if (AcceptDateSeparator())
                            {
                                SkipSpaces();
                                valid = CalculationSettings.IsDigit(Current()) && TryParseInteger(out second, ref secondLength);
                            }
                            else if (Accept(settings.ListSeparator()))
                            {
                                // After the list separator, a IsSpace character must follow
                                // before the year, otherwise the date is rejected.
                                if (CalculationSettings.IsSpace(Current()))
                                {
                                    SkipSpaces();
                                    valid = CalculationSettings.IsDigit(Current()) && TryParseInteger(out second, ref secondLength);
                                }
                                else
                                {
                                    valid = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Day first, so this number is the year, as in "5 Mar 2024".
                        valid = TryParseInteger(out second, ref secondLength);
                    }
                }
                if (valid)
                {
                    // No year number. "5-Mar" gives March 5 of defaultYear, and "Mar-2024" fails
                    // as a day (4 digits), then gives March 1, 2024.
                    if (second == -1)
                    {
                        if (defaultYear < 0)
                        {
                            defaultYear = DateTime.Now.Year;
                        }
                        // The month came from a name, so its length is passed as 2 and never fails
                        // the digit-count test.
                        int monthSerial = ToDateSerial(defaultYear, month, first, 4, 2, firstLength, date1904);
                        if (monthSerial >= 0)
                        {
                            dateSerial = monthSerial;
                            format = 16;
                            SkipSpaces();
                            return true;
                        }
                        monthSerial = ToDateSerial(first, month, 1, firstLength, 2, 1, date1904);
                        if (monthSerial >= 0)
                        {
                            dateSerial = monthSerial;
                            format = 17;
                            SkipSpaces();
                            return true;
                        }
                    }
                    else
                    {
                        // "5 Mar 2024" gives year 2024, month 3, day 5 with format 15.
                        int fullSerial = ToDateSerial(second, month, first, secondLength, 2, firstLength, date1904);
                        if (fullSerial >= 0)
                        {
                            dateSerial = fullSerial;
                            format = 15;
                            SkipSpaces();
                            return true;
                        }
                    }
                }
            }
        }
        // Restores the position for every month-name shape that did not produce a serial.
        SetPosition(start);
        return false;
    }

    internal bool AcceptDateSeparator()
    {
        // '/' and '-' are accepted in every locale, in addition to the locale's own date
        // separator.
        return Accept('/') || Accept('-') || Accept(settings.DateSeparator());
    }

    /// <summary>
    /// Accepts a date, a time, or both in either order. A combined value must pass
    /// DateHelper.IsValidSerial and then gets format 22. A lone date or time keeps the format its
    /// parser set. On failure the position is restored.
    /// </summary>
    internal bool TryParseDateTime(ref double value, ref int format, bool date1904, int defaultYear = -1)
    {
        int start = position;
        int date = 0;
        double time;
        // Date first, e.g. "2024-3-5 14:30". The date parser skips the spaces after the date, so
        // the time can begin right away.
        if (TryParseDate(out date, ref format, date1904, defaultYear))
        {
            if (TryParseTime(out time, ref format))
            {
                // The time is a fraction of a day added to the whole-day serial, so a date serial
                // d with 14:30 gives d + 0.6041666...
                time += date;
                if (DateHelper.IsValidSerial(time, date1904))
                {
                    value = time;
                    format = 22;
                    return true;
                }
            }
            else
            {
                // No time followed. TryParseTime has restored its own position, and format keeps
                // the value the date parser set.
                value = date;
                return true;
            }
        }
        else if (TryParseTime(out time, ref format))
        {
            // Time first, then an optional date after it.
            if (TryParseDate(out date, ref format, date1904, defaultYear))
            {
                time += date;
                if (DateHelper.IsValidSerial(time, date1904))
                {
                    value = time;
                    format = 22;
                    return true;
                }
            }
            else
            {
                value = time;
                return true;
            }
        }
        // Also reached when a date and time were both read but their sum failed IsValidSerial.
        SetPosition(start);
        return false;
    }

    /// <summary>
    /// Tries each error value from Null through NA in enum order against its text from
    /// settings.ErrorText. This relies on those enum members being contiguous.
    /// </summary>
    internal bool TryParseError(out SpreadsheetGear.ValueError error)
    {
        SpreadsheetGear.ValueError candidate = SpreadsheetGear.ValueError.Null;
        // Only text starting with '#' is tried. The candidate starts at the first member of the
        // contiguous run.
        if (Current() == '#')
        {
            while (true)
            {
                // TryAcceptText folds both sides, so error text matches regardless of the case it
                // is written in.
                if (TryAcceptText(settings.ErrorText(candidate)))
                {
                    error = candidate;
                    return true;
                }
                if (candidate == SpreadsheetGear.ValueError.NA)
                {
                    break;
                }
                candidate++;
            }
        }
        // On failure error is None and the position is unchanged, since TryAcceptText advances
        // only on a full match.
        error = SpreadsheetGear.ValueError.None;
        return false;
    }

    internal bool TrySkipBrackets()
    {
        // Skips one bracketed group with nesting. On success the cursor ends just past the
        // matching ']', and on failure it returns to start.
        int start = position;
        if (Accept('['))
        {
            int depth = 1;
            while (depth != 0)
            {
                switch (Current())
                {
                    // Running out of text, whose end shows as '\0', or meeting '"' abandons the
                    // group.
                    case '\0':
                    case '"':
                        SetPosition(start);
                        return false;
                    case ']':
                        depth--;
                        break;
                    case '[':
                        depth++;
                        break;
                    // An apostrophe escapes the next character. In "[a']b]" the ']' after the
                    // quote does not close the group. A quote with nothing after it fails.
                    case '\'':
                        if (Remaining() <= 1)
                        {
                            SetPosition(start);
                            return false;
                        }
                        Advance();
                        break;
                }
                // Each character, including the brackets that changed depth, is passed here
                // exactly once.
                Advance();
            }
            return true;
        }
        return false;
    }

    internal bool TryParseBoolean(out bool value)
    {
        // TrueText and FalseText go through TryAcceptWord, so they must not be followed by a name
        // character. value is false both for FALSE and for no match, and the return value tells
        // them apart.
        if (TryAcceptWord(settings.TrueText))
        {
            value = true;
            return true;
        }
        value = false;
        return TryAcceptWord(settings.FalseText);
    }

    internal bool TryParseComparison(ref FormulaNodes.ArgumentTypes.FunctionKind kind)
    {
        // Takes the longest operator: "<>" and "<=" before "<", and ">=" before ">". kind is left
        // unchanged when nothing matches.
        switch (Current())
        {
            case '<':
                kind = FormulaNodes.ArgumentTypes.FunctionKind.LessThan;
                Advance();
                switch (Current())
                {
                    case '>':
                        kind = FormulaNodes.ArgumentTypes.FunctionKind.NotEqual;
                        Advance();
                        break;

                    case '=':
                        kind = FormulaNodes.ArgumentTypes.FunctionKind.LessOrEqual;
                        Advance();
                        break;
                }
                return true;

            case '=':
                kind = FormulaNodes.ArgumentTypes.FunctionKind.Equal;
                Advance();
                return true;

            case '>':
                kind = FormulaNodes.ArgumentTypes.FunctionKind.GreaterThan;
                Advance();
                if (Current() == '=')
                {
                    kind = FormulaNodes.ArgumentTypes.FunctionKind.GreaterOrEqual;
                    Advance();
                }
                return true;
        }
        return false;
    }

    internal bool TryParseInteger(out int value, ref int length)
    {
        // Requires a digit at the cursor, so unlike TryParseDigits it never takes a leading '-'.
        // length counts every character consumed, including leading zeros, which the date and time
        // checks rely on.
        if (CalculationSettings.IsDigit(Current()))
        {
            int start = position;
            if (TryParseDigits(out value))
            {
                length = position - start;
                return true;
            }
        }
        value = 0;
        return false;
    }

    internal bool TryParseDigits(out int value)
    {
        // Raw storage index: slot 0 holds the length, so text position p lives at slot p + 1, and
        // index <= end means the text position is still before end.
        int index = position + 1;
        if (index <= end)
        {
            bool negative = false;
            char[] chars = buffer.GetStorage();
            int number = chars[index] - '0';
            // An optional leading '-', so "-12" gives -12. A '-' at the end or followed by a
            // non-digit fails without moving.
            if (number == '-' - '0')
            {
                if (++index > end)
                {
                    value = 0;
                    return false;
                }
                negative = true;
                number = chars[index] - '0';
            }
            if (number >= 0 && number <= 9)
            {
                while (++index <= end)
                {
                    int digit = chars[index] - '0';
                    if (digit < 0 || digit > 9)
                    {
                        break;
                    }
                    number = (number * 10) + digit;
                    // A product that turns negative is treated as overflow and fails, leaving
                    // position untouched.
                    if (number < 0)
                    {
                        value = 0;
                        return false;
                    }
                }
                // Converts the storage index back to a text position, just after the last digit.
                position = (ushort)(index - 1);
                value = negative ? -number : number;
                return true;
            }
        }
        value = 0;
        return false;
    }

    /// <summary>
    /// An optional '-' and then digits. number starts at -1 so that "no digits" and overflow share
    /// the same rejection below, which restores the position.
    /// </summary>
    internal bool TryParseLong(out long value)
    {
        ushort start = position;
        bool negative = Accept('-');
        char c = Current();
        long number = -1L;
        if (c >= '0' && c <= '9')
        {
            number = c - '0';
            while (true)
            {
                Advance();
                c = Current();
                if (c < '0' || c > '9')
                {
                    break;
                }
                number = (number * 10L) + (c - '0');
                if (number < 0L)
                {
                    break;
                }
            }
        }
        if (number < 0L)
        {
            value = 0L;
            position = start;
            return false;
        }
        value = negative ? -number : number;
        return true;
    }

    /// <summary>
    /// Unsigned digits without a sign. A new value smaller than the previous one is treated as
    /// overflow and restores the position.
    /// </summary>
    internal bool TryParseUInt(out uint value)
    {
        ushort start = position;
        char c = Current();
        if (c >= '0' && c <= '9')
        {
            uint number = (uint)(c - '0');
            while (true)
            {
                Advance();
                c = Current();
                if (c < '0' || c > '9')
                {
                    break;
                }
                uint next = (number * 10u) + (uint)(c - '0');
                if (next < number)
                {
                    value = 0u;
                    position = start;
                    return false;
                }
                number = next;
            }
            value = number;
            return true;
        }
        value = 0u;
        position = start;
        return false;
    }

    /// <summary>
    /// Reads up to nine hex digits, case-folded through ToUpper. Stops at the first non-hex
    /// character and consumes only what it read.
    /// </summary>
    internal bool TryParseHex(out int value)
    {
        CalculationSettings symbols = settings;
        char c = symbols.ToUpper(Current());
        int number;
        if (c >= '0' && c <= '9')
        {
            number = c - '0';
        }
        else if (c >= 'A' && c <= 'F')
        {
            number = (c - 'A') + 10;
        }
        else
        {
            value = 0;
            return false;
        }
        // count limits the loop to eight digits after the first. For example "1F" gives 1*16 + 15
        // = 31 and leaves the cursor on the character after 'F'.
        int count = 0;
        while (++count <= 8)
        {
            Advance();
            c = symbols.ToUpper(Current());
            if (c >= '0' && c <= '9')
            {
                number = (number * 0x10) + (c - '0');
            }
            else if (c >= 'A' && c <= 'F')
            {
                number = ((number * 0x10) + (c - 'A')) + 10;
            }
            else
            {
                break;
            }
        }
        value = number;
        return true;
    }

    internal bool TryParseSignedInt(out int value)
    {
        // Passes this cursor by ref so that the month parser advances it. TryParseDate uses the
        // value as the month, and the third output is discarded.
        bool flag;
        return settings.TryParseMonthName(ref this, out value, out flag);
    }

    internal bool TryParseNumber(ref double value, ref int format, bool allowFraction, bool allowTrailingText)
    {
        // The checks below give a precedence: Exponent, then Percent, SimpleFraction,
        // MixedFraction, Currency and DateLike. With none of these bits set, format is left as the
        // caller passed it.
        NumberParseFlags flags = ParseNumberFlags(ref value, allowFraction, allowTrailingText);
        if (flags != NumberParseFlags.Invalid)
        {
            // A decimal point or either fraction flag selects the second code of each pair. "12%"
            // gives 9, "12.5%" gives 10, "$5" gives 6 and "1,234.5" gives 4.
            bool hasFraction = (flags & (NumberParseFlags.SimpleFraction | NumberParseFlags.MixedFraction | NumberParseFlags.HasDecimal)) != 0;
            if ((flags & NumberParseFlags.Exponent) != 0)
            {
                format = 11;
            }
            else if ((flags & NumberParseFlags.Percent) != 0)
            {
                format = hasFraction ? 10 : 9;
            }
            else if ((flags & NumberParseFlags.SimpleFraction) != 0)
            {
                format = 12;
            }
            else if ((flags & NumberParseFlags.MixedFraction) != 0)
            {
                format = 13;
            }
            else if ((flags & NumberParseFlags.Currency) != 0)
            {
                format = hasFraction ? 8 : 6;
            }
            else if ((flags & NumberParseFlags.DateLike) != 0)
            {
                format = hasFraction ? 4 : 3;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads an optional prefix, integer digits, a decimal part, an exponent and a suffix. It keeps
    /// up to 15 significant digits in mantissa and folds the rest into a base-10 exponent, then
    /// scales once at the end. On rejection it restores the start and returns Invalid.
    /// </summary>
    internal NumberParseFlags ParseNumberFlags(ref double value, bool allowFraction, bool allowTrailingText)
    {
        int start = position;
        char c = Current();
        if (c == '\0')
        {
            // Empty input never parses.
            return NumberParseFlags.Invalid;
        }
        CalculationSettings symbols = settings;
        NumberParseFlags sign = 0;
        NumberParseFlags format = 0;
        int exponent = 0;
        bool hasDigits = false;
        int digitCount = 0;
        double mantissa = 0.0;
        // Set when the number starts with the decimal separator, as in ".5" or "-.5", so the
        // integer-digit loop is skipped.
        bool decimalFirst = false;
        // Prefix loop. Each of sign, currency and percent may appear once. IsSpace characters
        // are skipped, and anything else is invalid.
        while (c < '0' || c > '9')
        {
            // Only one sign is allowed; '-', '(' and '+' each require sign still to be 0.
            if (c == '-' && sign == 0)
            {
                sign = NumberParseFlags.Negative;
                Advance();
            }
            else if (c == symbols.DecimalSeparator())
            {
                decimalFirst = true;
                break;
            }
            else if (c == '(' && sign == 0)
            {
                sign = NumberParseFlags.Negative | NumberParseFlags.Parenthesized;
                Advance();
            }
            else if (c == '+' && sign == 0)
            {
                sign = NumberParseFlags.Positive;
                Advance();
            }
            else if ((c == '$' || c == '€') && format == 0)
            {
                format = NumberParseFlags.Currency;
                Advance();
            }
            else if (c == '%' && format == 0)
            {
                // A leading percent, as in "%50", scales by 10^-2 just as a trailing one does.
                format = NumberParseFlags.Percent;
                exponent = -2;
                Advance();
            }
            else if (TryAcceptText(symbols.CurrencySymbol()) && format == 0)
            {
                format = NumberParseFlags.Currency;
            }
            else
            {
                // Characters that IsSpace accepts are skipped, so "- 5" is read as -5. Anything
                // else before the digits rejects the text.
                if (!CalculationSettings.IsSpace(c))
                {
                    SetPosition(start);
                    return NumberParseFlags.Invalid;
                }
                Advance();
            }
            c = Current();
        }
        if (!decimalFirst)
        {
            hasDigits = true;
            // Leading zeros leave digitCount at 0, so they do not use up the 15 significant
            // digits.
            if (c != '0')
            {
                mantissa = c - '0';
                digitCount = 1;
            }
            while (true)
            {
                Advance();
                c = Current();
                if (c >= '0' && c <= '9')
                {
                    if (digitCount != 0)
                    {
                        // After 15 significant digits each further integer digit raises the
                        // exponent instead. "1234567890123456789" keeps 123456789012345, rounds up
                        // on the 16th digit '6' and gets exponent 4.
                        if (digitCount < 15)
                        {
                            mantissa *= 10.0;
                        }
                        else
                        {
                            exponent++;
                        }
                    }
                    if (c != '0')
                    {
                        if (digitCount < 15)
                        {
                            mantissa += c - '0';
                        }
                        else if (digitCount == 15 && c >= '5')
                        {
                            mantissa += 1.0;
                        }
                        digitCount++;
                    }
                    else if (digitCount != 0)
                    {
                        digitCount++;
                    }
                }
                else if (symbols.IsThousandsSeparator(c) && digitCount != 0 && CalculationSettings.IsDigit(PeekAt(-1)) && Remaining() >= 4 && CalculationSettings.IsDigit(PeekAt(1)) && CalculationSettings.IsDigit(PeekAt(2)) && CalculationSettings.IsDigit(PeekAt(3)))
                {
                    sign |= NumberParseFlags.DateLike;
                }
                else
                {
                    break;
                }
            }
        }
        if (c == symbols.DecimalSeparator())
        {
            // HasDecimal goes into sign, but the returned sign | format carries it either way.
            sign |= NumberParseFlags.HasDecimal;
            Advance();
            c = Current();
            while (c >= '0' && c <= '9')
            {
                hasDigits = true;
                if (digitCount != 0)
                {
                    if (digitCount < 15)
                    {
                        mantissa *= 10.0;
                    }
                    else
                    {
                        exponent++;
                    }
                }
                // Each fraction digit lowers the exponent by one. "0.0012" ends with mantissa 12
                // and exponent -4.
                exponent--;
                if (c != '0')
                {
                    if (digitCount < 15)
                    {
                        mantissa += c - '0';
                    }
                    else if (digitCount == 15 && c >= '5')
                    {
                        mantissa += 1.0;
                    }
                    digitCount++;
                }
                else if (digitCount != 0)
                {
                    digitCount++;
                }
                Advance();
                c = Current();
            }
        }
        // Text such as "." or "$" alone has no digits and is rejected.
        if (!hasDigits)
        {
            SetPosition(start);
            return NumberParseFlags.Invalid;
        }
        // The exponent marker is case-folded through ToUpper, so 'e' works when ToUpper maps it to
        // 'E'.
        if (symbols.ToUpper(c) == 'E')
        {
            format |= NumberParseFlags.Exponent;
            Advance();
            c = Current();
            bool negativeExponent = false;
            if (c == '+')
            {
                Advance();
                c = Current();
            }
            else if (c == '-')
            {
                negativeExponent = true;
                Advance();
                c = Current();
            }
            int exponentValue = 0;
            if (!CalculationSettings.IsDigit(c))
            {
                SetPosition(start);
                return NumberParseFlags.Invalid;
            }
            do
            {
                exponentValue = (exponentValue * 10) + (c - '0');
                // An exponent value that turns negative is treated as overflow and rejects the
                // text.
                if (exponentValue < 0)
                {
                    SetPosition(start);
                    return NumberParseFlags.Invalid;
                }
                Advance();
                c = Current();
            }
            while (CalculationSettings.IsDigit(c));
            // Joins the typed exponent with the digit scaling. "1.5E3" has mantissa 15 and
            // exponent -1 + 3 = 2, which gives 1500.
            exponent += negativeExponent ? -exponentValue : exponentValue;
        }
        // Suffix loop. It accepts a ')' closing a leading '(', a single percent if there is no
        // currency yet, one currency symbol, IsSpace characters, and fractions.
        while (c != '\0')
        {
            // Closing the leading parenthesis keeps Negative, so "(5)" ends as -5.
            if (c == ')' && (sign & NumberParseFlags.Parenthesized) != 0)
            {
                sign &= ~NumberParseFlags.Parenthesized;
                Advance();
            }
            else if (c == '%' && (format & (NumberParseFlags.Currency | NumberParseFlags.Percent)) == 0)
            {
                // "50%" gives mantissa 50 with exponent -2, that is 0.5.
                format |= NumberParseFlags.Percent;
                exponent -= 2;
                Advance();
            }
            else if (!TryAcceptText(symbols.CurrencySymbol()) && !Accept('$') && !Accept('€'))
            {
                if (CalculationSettings.IsSpace(c))
                {
                    Advance();
                }
                else
                {
                    // A fraction is only tried when there is no exponent, decimal part or earlier
                    // fraction.
                    if (((sign | format) & (NumberParseFlags.Exponent | NumberParseFlags.SimpleFraction | NumberParseFlags.MixedFraction | NumberParseFlags.HasDecimal)) != 0)
                    {
                        break;
                    }
                    int fractionStart = position;
                    double wholePart = mantissa;
                    double numerator = 0.0;
                    bool hasSlash = false;
                    // Mixed form "1 1/2": the space was skipped above, 1 becomes the numerator,
                    // and a '/' must follow.
                    if (CalculationSettings.IsDigit(c))
                    {
                        if (TryParseUnsigned(out numerator))
                        {
                            SkipSpaces();
                            hasSlash = Accept('/');
                        }
                    }
                    else if (allowFraction && Accept('/'))
                    {
                        numerator = mantissa;
                        mantissa = 0.0;
                        hasSlash = true;
                    }
                    if (hasSlash)
                    {
                        SkipSpaces();
                        double denominator;
                        if (TryParseUnsigned(out denominator) && denominator != 0.0)
                        {
                            // The flag depends on the denominator's size. "1 1/2" gives
                            // SimpleFraction and 1.5, while "3/16" gives MixedFraction and 0.1875.
                            // A zero denominator adds no flag.
                            format |= (denominator >= 10.0) ? NumberParseFlags.MixedFraction : NumberParseFlags.SimpleFraction;
                            mantissa += numerator / denominator;
                        }
                    }
                    // Not a fraction after all, e.g. "1 2": undo the mantissa change, return to
                    // the digits and stop. The end test below then decides.
                    if ((format & (NumberParseFlags.SimpleFraction | NumberParseFlags.MixedFraction)) == 0)
                    {
                        mantissa = wholePart;
                        SetPosition(fractionStart);
                        break;
                    }
                }
            }
            else
            {
                // A trailing currency is refused after a currency or percent prefix, and a
                // trailing '$' is always refused.
                if ((format & (NumberParseFlags.Currency | NumberParseFlags.Percent)) != 0 || c == '$')
                {
                    SetPosition(start);
                    return NumberParseFlags.Invalid;
                }
                format |= NumberParseFlags.Currency;
            }
            c = Current();
        }
        // Accepts only when any '(' was closed and, unless allowTrailingText is set, nothing but
        // spaces remains. IsAtEndAfterSpaces consumes those spaces.
        if ((sign & NumberParseFlags.Parenthesized) == 0 && (allowTrailingText || IsAtEndAfterSpaces()))
        {
            if (exponent != 0)
            {
                // Scales the mantissa by 10^exponent through DoubleBits in a single step.
                MathHelper.DoubleBits bits = default(MathHelper.DoubleBits);
                bits.SetBits((ulong)MathHelper.DoubleToBits(mantissa));
                bits.ScaleByPowerOfTen(exponent);
                value = bits.ToDouble();
                if (value <= double.MaxValue)
                {
                    // Results below the smallest positive normal double are flushed to 0, and
                    // results above double.MaxValue reject the text.
                    if (value >= 2.2250738585072014E-308)
                    {
                        if ((sign & NumberParseFlags.Negative) != 0)
                        {
                            value = -value;
                        }
                    }
                    else
                    {
                        value = 0.0;
                    }
                }
                else
                {
                    return NumberParseFlags.Invalid;
                }
            }
            else if ((sign & NumberParseFlags.Negative) != 0 && mantissa != 0.0)
            {
                value = -mantissa;
            }
            else
            {
                value = mantissa;
            }
            // The caller gets the sign bits and format bits together, for example Negative |
            // Parenthesized cleared to Negative for "(5)".
            return sign | format;
        }
        SetPosition(start);
        return NumberParseFlags.Invalid;
    }

    internal bool TryParseDecimal(ref double value)
    {
        // Uses the same 15 significant-digit limit as ParseNumberFlags.
        return TryParseDecimalWithDigits(ref value, 15);
    }

    /// <summary>
    /// Parses a signed decimal with at most maxDigits significant digits, rounding half up on the
    /// next digit. "0.0012" keeps 12 with exponent -4. A second '-' or a second decimal separator
    /// is invalid. Leading IsSpace characters are skipped.
    /// </summary>
    internal bool TryParseDecimalWithDigits(ref double value, int maxDigits)
    {
        int start = position;
        char c = Current();
        // A '+' is taken only as the very first character.
        if (c == '+')
        {
            Advance();
            c = Current();
        }
        if (c == '\0')
        {
            return false;
        }
        bool negative = false;
        char decimalSeparator = settings.DecimalSeparator();
        // Before the first digit or decimal separator only spaces and a single '-' may appear, so
        // " - 5" is read as -5.
        while (!CalculationSettings.IsDigit(c) && c != decimalSeparator)
        {
            if (c == '-')
            {
                if (negative)
                {
                    SetPosition(start);
                    return false;
                }
                negative = true;
            }
            else if (!CalculationSettings.IsSpace(c))
            {
                SetPosition(start);
                return false;
            }
            Advance();
            c = Current();
        }
        int exponent = 0;
        int exponentValue = 0;
        bool afterDecimal = false;
        // -1 marks that no digit has been seen, which the leading-zero loop uses to tell "0" from
        // no number.
        long number = -1L;
        // Skips leading zeros; those after the decimal separator each lower the exponent.
        while (c < '1' || c > '9')
        {
            if (c == '0')
            {
                number = 0L;
                if (afterDecimal)
                {
                    exponent--;
                }
            }
            else if (c != decimalSeparator)
            {
                // With no zero seen, number is still -1 and the text has no digits, so it fails.
                // After zeros the value is 0, as in "0" or "0.00".
                if (number != 0L)
                {
                    SetPosition(start);
                    return false;
                }
                break;
            }
            else if (afterDecimal)
            {
                SetPosition(start);
                return false;
            }
            else
            {
                afterDecimal = true;
            }
            Advance();
            c = Current();
        }
        if (c >= '1' && c <= '9')
        {
            number = c - '0';
            if (afterDecimal)
            {
                exponent--;
            }
            int digits = 1;
            bool pastLimit = false;
            while (true)
            {
                Advance();
                c = Current();
                if (c >= '0' && c <= '9')
                {
                    if (!pastLimit)
                    {
                        number = (number * 10L) + (c - '0');
                        if (afterDecimal)
                        {
                            exponent--;
                        }
                        // Once maxDigits digits are held, further digits no longer change number.
                        if (++digits >= maxDigits)
                        {
                            pastLimit = true;
                        }
                    }
                    else
                    {
                        // Extra integer digits raise the exponent and extra fraction digits are
                        // dropped. With maxDigits 3, "12356" keeps 123, rounds to 124 on the '5'
                        // and gives 124 * 10^2 = 12400.
                        if (!afterDecimal)
                        {
                            exponent++;
                        }
                        if (digits == maxDigits && c >= '5')
                        {
                            number += 1L;
                        }
                        digits++;
                    }
                }
                else if (c == decimalSeparator)
                {
                    if (afterDecimal)
                    {
                        SetPosition(start);
                        return false;
                    }
                    afterDecimal = true;
                }
                else
                {
                    break;
                }
            }
        }
        // Same exponent syntax as ParseNumberFlags: an optional sign and at least one digit.
        if (settings.ToUpper(c) == 'E')
        {
            Advance();
            c = Current();
            bool negativeExponent = false;
            if (c == '+')
            {
                Advance();
                c = Current();
            }
            else if (c == '-')
            {
                negativeExponent = true;
                Advance();
                c = Current();
            }
            if (!CalculationSettings.IsDigit(c))
            {
                SetPosition(start);
                return false;
            }
            do
            {
                exponentValue = (exponentValue * 10) + (c - '0');
                if (exponentValue < 0)
                {
                    SetPosition(start);
                    return false;
                }
                Advance();
                c = Current();
            }
            while (CalculationSettings.IsDigit(c));
            exponent += negativeExponent ? -exponentValue : exponentValue;
        }
        // Scaling is the same as in ParseNumberFlags. Values below the smallest normal double
        // become 0, and overflow fails and restores the start.
        if (exponent != 0)
        {
            MathHelper.DoubleBits bits = MathHelper.DoubleBits.FromDouble(number);
            bits.ScaleByPowerOfTen(exponent);
            value = bits.ToDouble();
            if (value <= double.MaxValue)
            {
                if (value >= 2.2250738585072014E-308)
                {
                    if (negative)
                    {
                        value = -value;
                    }
                }
                else
                {
                    value = 0.0;
                }
            }
            else
            {
                SetPosition(start);
                return false;
            }
        }
        else if (negative && number != 0L)
        {
            value = -((double)number);
        }
        else
        {
            value = number;
        }
        return true;
    }

    /// <summary>
    /// Skips every IsFormulaSpace whitespace character but counts only plain spaces.
    /// </summary>
    internal int CountSpaces()
    {
        int count = 0;
        CalculationSettings symbols = GetSymbols();
        char c = Current();
        while (symbols.IsFormulaSpace(c))
        {
            if (c == ' ')
            {
                count++;
            }
            Advance();
            c = Current();
        }
        return count;
    }

    internal void TrimTrailingSpaces()
    {
        // Drops only plain ' ' characters from the end and never moves end below position.
        while (position < end)
        {
            if (buffer.CharAt(end - 1) != ' ')
            {
                break;
            }
            end--;
        }
    }

    internal int SkipSpaces()
    {
        // Only plain ' ' counts here, unlike SkipWhitespace and CountSpaces. ApplyAmPm uses the
        // count to require a space before AM or PM.
        int count = 0;
        while (Current() == ' ')
        {
            Advance();
            count++;
        }
        return count;
    }

    internal bool SkipSeparatorSpaces()
    {
        // Consumes spaces, an optional date separator and more spaces. It reports whether anything
        // at all was consumed, so TryParseDate can require a break between its parts.
        int start = position;
        SkipSpaces();
        if (AcceptDateSeparator())
        {
            SkipSpaces();
        }
        return position != start;
    }

    internal bool TryAcceptSpacedTimeSeparator()
    {
        // A separator is required. Without one, the spaces are given back.
        int start = position;
        SkipSpaces();
        if (AcceptTimeSeparator())
        {
            SkipSpaces();
            return true;
        }
        SetPosition(start);
        return false;
    }

    /// <summary>
    /// Reads hours, an optional ":mm", ":ss" and ".fraction", then an optional AM/PM. On success
    /// time is a fraction of a day. format is 20 for h:mm, 21 with seconds, 47 with a fraction, 18
    /// or 19 with AM/PM, and 46 when a field is out of range.
    /// </summary>
    internal bool TryParseTime(out double time, ref int format)
    {
        int hours = 0;
        int hoursLength = 0;
        int minutes = 0;
        int minutesLength = 0;
        int seconds = 0;
        int secondsLength = 0;
        double fraction = 0.0;
        int start = position;
        int timeFormat = 20;
        if (TryParseInteger(out hours, ref hoursLength))
        {
            if (TryAcceptSpacedTimeSeparator())
            {
                if (TryParseInteger(out minutes, ref minutesLength))
                {
                    // The position after the minutes; the cursor returns here when no seconds
                    // follow.
                    int afterMinutes = position;
                    bool hasAmPm;
                    if (TryAcceptSpacedTimeSeparator())
                    {
                        if (TryParseInteger(out seconds, ref secondsLength))
                        {
                            timeFormat = 21;
                            // A fraction of a second must start with the decimal separator.
                            if (Current() == settings.DecimalSeparator())
                            {
                                int fractionFormat = 0;
                                // TryParseNumber is called with allowFraction off and trailing
                                // text allowed, and its format must stay 0, so ".5" gives 0.5
                                // second but a percent or exponent fails.
                                if (!TryParseNumber(ref fraction, ref fractionFormat, false, true) || fractionFormat != 0)
                                {
                                    SetPosition(start);
                                    time = 0.0;
                                    return false;
                                }
                                timeFormat = 47;
                            }
                        }
                    }
                    else
                    {
                        SetPosition(afterMinutes);
                    }
                    // AM/PM is only checked once minutes were read. An hour outside 1 to 12 with
                    // AM/PM fails the whole time.
                    if (!ApplyAmPm(ref hours, ref timeFormat, out hasAmPm))
                    {
                        SetPosition(start);
                        time = 0.0;
                        return false;
                    }
                }
                // Hours may have at most two digits unless the value is 100 or more, so "0012:00"
                // fails but "100:00" passes. Minutes and seconds allow two digits each.
                if ((hoursLength <= 2 || hours >= 100) && minutesLength <= 2 && secondsLength <= 2)
                {
                    bool overflow = false;
                    if (hours < 0 || hours > 23)
                    {
                        overflow = true;
                    }
                    if (minutes < 0 || minutes > 59)
                    {
                        // Minutes above 59 are allowed only with hour 0, so "0:90" passes but
                        // "1:90" fails.
                        if (hours != 0)
                        {
                            SetPosition(start);
                            time = 0.0;
                            return false;
                        }
                        overflow = true;
                    }
                    if (seconds < 0 || seconds > 59)
                    {
                        overflow = true;
                    }
                    if (overflow)
                    {
                        timeFormat = 46;
                    }
                    else if (fraction != 0.0)
                    {
                        timeFormat = 47;
                    }
                    // "25:30" gives (25*3600 + 30*60) / 86400 = 1.0625 with format 46, and "0:90"
                    // gives 0.0625.
                    time = ((hours * 60 * 60) + (minutes * 60) + seconds + fraction) / 86400.0;
                    format = timeFormat;
                    return true;
                }
            }
            else
            {
                bool hasAmPm;
                // An hour with no minutes counts only with AM or PM, so "5 PM" gives 17/24 and a
                // bare "5" is not a time.
                if (ApplyAmPm(ref hours, ref timeFormat, out hasAmPm) && hasAmPm)
                {
                    time = hours / 24.0;
                    format = timeFormat;
                    return true;
                }
            }
        }
        SetPosition(start);
        time = 0.0;
        return false;
    }

    private bool ApplyAmPm(ref int hour, ref int format, out bool hasAmPm)
    {
        hasAmPm = false;
        // At least one space must come before the A or P, so "5PM" is not accepted.
        if (SkipSpaces() != 0)
        {
            if (Accept('A'))
            {
                if (hour < 1 || hour > 12)
                {
                    return false;
                }
                // 12 AM becomes hour 0.
                if (hour == 12)
                {
                    hour = 0;
                }
                hasAmPm = true;
            }
            else if (Accept('P'))
            {
                if (hour < 1 || hour > 12)
                {
                    return false;
                }
                // 1 to 11 PM become 13 to 23, and 12 PM stays 12.
                if (hour != 12)
                {
                    hour += 12;
                }
                hasAmPm = true;
            }
            if (hasAmPm)
            {
                // The 'M' is optional. Format 20 becomes 18 and 21 becomes 19, while 47 is kept.
                Accept('M');
                if (format == 20)
                {
                    format = 18;
                }
                else if (format == 21)
                {
                    format = 19;
                }
            }
        }
        // True both when AM/PM was applied and when none was there. Spaces skipped without a
        // following A or P stay consumed.
        return true;
    }

    internal bool AcceptTimeSeparator()
    {
        // ':' is accepted in every locale, in addition to the locale's own time separator.
        return Accept(':') || Accept(settings.TimeSeparator());
    }

    /// <summary>
    /// Matches a keyword whose text is already in the form that ToUpper gives, and only the input
    /// side is folded. A following name character rejects the match, so "TRUEX" is not a boolean.
    /// </summary>
    internal bool TryAcceptWord(string word)
    {
        int length = word.Length;
        if (length > (end - position))
        {
            return false;
        }
        CalculationSettings symbols = settings;
        for (int i = 0; i < length; i++)
        {
            if (word[i] != symbols.ToUpper(PeekAt(i)))
            {
                return false;
            }
        }
        // The next-character test is made only when text remains in the range, because PeekAt
        // would return '\0' past end.
        if ((length < (end - position)) && CalculationSettings.IsNameChar(PeekAt(length)))
        {
            return false;
        }
        AdvanceBy(length);
        return true;
    }

    internal bool TryReadName(out FormulaCursor name)
    {
        char c = Current();
        // name starts as an empty range at the current position of the same buffer, and it stays
        // empty when the text does not start a name.
        name = new FormulaCursor(settings, buffer, position, position);
        if (!CalculationSettings.IsNameStartChar(c))
        {
            return false;
        }
        // Afterwards this cursor sits just past the name and name ends at the same place.
        do
        {
            Advance();
            c = Current();
        }
        while (CalculationSettings.IsNameChar(c));
        name.SetEnd(position);
        return true;
    }

    internal bool TryReadWord(out FormulaCursor word)
    {
        // Unlike TryReadName, any name character may come first, so digit-led words such as "1ST"
        // are read too.
        char c = Current();
        word = new FormulaCursor(settings, buffer, position, position);
        if (!CalculationSettings.IsNameChar(c))
        {
            return false;
        }
        do
        {
            Advance();
            c = Current();
        }
        while (CalculationSettings.IsNameChar(c));
        word.SetEnd(position);
        return true;
    }

    /// <summary>
    /// Reads a quoted name, whose range excludes the quotes, or otherwise an unquoted name as
    /// TryReadName does.
    /// </summary>
    internal bool TryReadQuotedName(out FormulaCursor name)
    {
        char c = Current();
        name = new FormulaCursor(settings, buffer, position, position);
        if (c == '\'')
        {
            Advance();
            // Moves the start of name past the opening quote.
            name.position++;
            bool hasEscapedQuote = false;
            while (true)
            {
                // IndexOfChar searches from the current position and returns an offset, which is
                // turned into an absolute index below. With no closing quote the read fails.
                int quoteIndex = IndexOfChar('\'');
                if (quoteIndex < 0)
                {
                    return false;
                }
                quoteIndex += GetPosition();
                SetPosition(quoteIndex + 1);
                name.SetEnd(quoteIndex);
                // A quote followed by another quote is an escaped quote, so scanning continues
                // past both.
                if (Current() != '\'')
                {
                    break;
                }
                hasEscapedQuote = true;
                Advance();
            }
            if (hasEscapedQuote)
            {
                // With doubled quotes present, the text is copied into name's own buffer and each
                // '' collapses to one quote in place. 'It''s' gives It's, with the range reset to
                // 0 through the new length.
                name.buffer = CharBuffer.Empty;
                name.buffer.Assign(ref buffer, name.position, name.end - name.position);
                int length = name.GetEnd() - name.GetPosition();
                int index = 0;
                for (int i = 0; i < length; i++)
                {
                    c = name.buffer.CharAt(i);
                    name.buffer.SetCharAt(index++, c);
                    if (c == '\'')
                    {
                        i++;
                    }
                }
                name.SetPosition(0);
                name.SetEnd(index);
            }
            return true;
        }
        if (!CalculationSettings.IsNameStartChar(c))
        {
            return false;
        }
        do
        {
            Advance();
            c = Current();
        }
        while (CalculationSettings.IsNameChar(c));
        name.SetEnd(position);
        return true;
    }

    internal bool AcceptSymbol(char c)
    {
        // Same test as Accept: only the input is folded, so c must already be in folded form.
        if (settings.ToUpper(Current()) != c)
        {
            return false;
        }
        Advance();
        return true;
    }

    internal int SkipWhitespace()
    {
        // Skips every IsFormulaSpace character and returns how many were skipped, so
        // TryParseReference can give them back.
        int start = position;
        while (settings.IsFormulaSpace(Current()))
        {
            Advance();
        }
        return position - start;
    }

    internal bool TryParseUnsigned(out double value)
    {
        // Unsigned digits into a double. Without a digit it returns false with value 0 and the
        // position unchanged.
        int start = position;
        value = 0.0;
        char c = Current();
        int digits = 0;
        if (CalculationSettings.IsDigit(c))
        {
            value = c - '0';
            while (true)
            {
                digits++;
                Advance();
                c = Current();
                if (!CalculationSettings.IsDigit(c))
                {
                    return true;
                }
                // After 15 digits further digits only multiply by 10, truncating instead of
                // rounding. So 17 digits keep the first 15 and scale by 100.
                if (digits < 15)
                {
                    value = (value * 10.0) + (c - '0');
                }
                else
                {
                    value *= 10.0;
                    if (value > double.MaxValue)
                    {
                        SetPosition(start);
                        return false;
                    }
                }
            }
        }
        return false;
    }

    internal static int ParseReference(ref CharBuffer text, ref FormulaCursor cursor, CalculationSettings settings)
    {
        // Offsets both raw storages by one slot to skip the stored length and compares text with
        // the cursor's range through settings.Compare, returning its result.
        return settings.Compare(text.GetStorage(), 1, text.Length(), cursor.buffer.GetStorage(), cursor.GetPosition() + 1,
            cursor.GetEnd() - cursor.GetPosition());
    }

    internal void CopyRangeTo(ref CharBuffer target)
    {
        // Replaces target's content with the range from position to end.
        target.Assign(ref buffer, GetPosition(), GetEnd() - GetPosition());
    }

    internal void CopyRangeOffsetTo(ref CharBuffer target, int offset, int length)
    {
        // offset is relative to position, so 0 means the current character.
        target.Assign(ref buffer, GetPosition() + offset, length);
    }

    internal void SliceToEnd(out FormulaCursor slice)
    {
        // The slice shares buffer and settings and covers what is left. Advancing either cursor
        // does not move the other.
        slice = new FormulaCursor(settings, buffer, position, end);
    }

    internal void Slice(out FormulaCursor slice, int offset, int length)
    {
        // offset is relative to position and length counts characters, so Slice(out s, 2, 3)
        // covers the three characters starting two after the cursor.
        offset += GetPosition();
        slice = new FormulaCursor(settings, buffer, offset, offset + length);
    }

    /// <summary>
    /// Expects the cursor just after an opening character. It returns the offset of the matching
    /// close, or -1. From "a(b))c" it returns 4, because the inner pair raises and then lowers
    /// depth. close is tested first, so if open equals close the first one wins.
    /// </summary>
    internal int IndexOfMatching(char open, char close)
    {
        int depth = 0;
        int index = position;
        for (; index < end; index++)
        {
            char c = buffer.CharAt(index);
            if (c == close)
            {
                if (depth == 0)
                {
                    return index - position;
                }
                depth--;
                continue;
            }
            if (c == open)
            {
                depth++;
            }
        }
        return -1;
    }

    internal int IndexOfChar(char c)
    {
        // Returns an offset relative to position, not an absolute index, or -1 when c does not
        // occur before end.
        int index = position;
        for (; index < end; index++)
        {
            if (buffer.CharAt(index) == c)
            {
                return index - position;
            }
        }
        return -1;
    }

    internal bool IsUnquotedName(WorkbookContext context)
    {
        // True only when the whole rest of the range is one name of at most 255 characters that
        // does not parse as a reference, so "A1" and "R1C1" are refused. The position is always
        // restored.
        int start = position;
        bool isName = false;
        CellRange range;
        if (CalculationSettings.IsNameStartChar(Current()) && !TryParseReference(0, 0, out range, context.GetReferenceStyle(), false, false))
        {
            int index = position + 1;
            while (index < end && CalculationSettings.IsNameChar(buffer.CharAt(index)))
            {
                index++;
            }
            if (index >= end && (index - start) <= 0xff)
            {
                isName = true;
            }
        }
        SetPosition(start);
        return isName;
    }

    internal void Advance()
    {
        // There is no bounds check; past end Current simply returns '\0'.
        position++;
    }

    internal bool IsAtEndAfterSpaces()
    {
        // Consumes the trailing spaces even when other text follows them.
        SkipSpaces();
        return position == end;
    }

    internal void Clear()
    {
        // Empties the range only. The buffer content is not touched.
        position = 0;
        end = 0;
    }

    internal void AdvanceBy(int count)
    {
        // The result is cast to ushort, as every position is.
        position = (ushort)(position + count);
    }

    internal void GetBufferSlice(out CharBuffer slice, int start, int length)
    {
        // start is an absolute buffer index, not relative to position, and the cursor does not
        // move.
        buffer.Slice(out slice, start, length);
    }

    internal string Substring(int start, int length)
    {
        // start is an absolute buffer index, unlike ToString, which begins at position.
        return buffer.ToString(start, length);
    }

    /// <summary>
    /// Reads one cell in the given style with zero-based row and column. It fails back to the start
    /// when the cell is out of range or runs into a name character or '!'. Pinned receives the
    /// column-relative flag and Marked the row-relative flag.
    /// </summary>
    internal bool TryParseCell(int baseRow, int baseColumn, out CellPosition cell, SpreadsheetGear.ReferenceStyle style)
    {
        ushort start = position;
        cell = default(CellPosition);
        int column;
        int row;
        bool columnRelative;
        bool rowRelative;
        if (style == SpreadsheetGear.ReferenceStyle.A1)
        {
            // In A1 style an absolute marker may come before the column and before the row, as in
            // $B$3. Its absence means relative.
            columnRelative = !AcceptAbsoluteMarker();
            column = ReadColumnLetters();
            rowRelative = !AcceptAbsoluteMarker();
            row = ReadRowNumber();
        }
        else
        {
            bool hasNumber;
            // In R1C1 style both a row part and a column part are required, in that order. A bare
            // R or C takes baseRow or baseColumn.
            if (!TryReadRowOrColumnPart(settings.RowLetter, out row, out rowRelative, out hasNumber, baseRow) ||
                !TryReadRowOrColumnPart(settings.ColumnLetter, out column, out columnRelative, out hasNumber, baseColumn))
            {
                position = start;
                return false;
            }
        }
        // ReadColumnLetters and ReadRowNumber return -1 on failure, so the lower bounds also
        // reject text that was missing either part.
        if (row >= 0 && row <= SpreadsheetLimits.MaxRowIndex && column >= 0 && column <= SpreadsheetLimits.MaxColumnIndex && !CalculationSettings.IsNameChar(Current()) && !IsExclamation())
        {
            cell.Pinned(columnRelative);
            cell.Marked(rowRelative);
            cell.Column(column);
            cell.Row(row);
            return true;
        }
        position = start;
        return false;
    }

    internal bool LooksLikeCellName()
    {
        // Checks without consuming whether an A1 cell name starts here, with optional markers. It
        // rejects a letter after the row (char.IsLetter), unlike TryParseCell, which rejects any
        // name character.
        bool result = false;
        ushort start = position;
        AcceptAbsoluteMarker();
        if (SpreadsheetLimits.IsValidColumn(ReadColumnLetters()))
        {
            AcceptAbsoluteMarker();
            if (SpreadsheetLimits.IsValidRowPosition(ReadRowNumber()) && !char.IsLetter(Current()))
            {
                result = true;
            }
        }
        position = start;
        return result;
    }

    internal bool TryParseA1Cell(ref int row, ref int column)
    {
        // A1 cell without absolute markers. row and column are written only on success, and the
        // position is restored otherwise.
        ushort start = position;
        int parsedColumn = ReadColumnLetters();
        int parsedRow = ReadRowNumber();
        if (parsedRow >= 0 && parsedRow <= SpreadsheetLimits.MaxRowIndex && parsedColumn >= 0 && parsedColumn <= SpreadsheetLimits.MaxColumnIndex && !CalculationSettings.IsNameChar(Current()))
        {
            row = parsedRow;
            column = parsedColumn;
            return true;
        }
        position = start;
        return false;
    }

    /// <summary>
    /// Reads one to three column letters from raw storage (slot = position + 1) as bijective base
    /// 26. With letter indexes 0 to 25, "A" gives 0, "AA" gives (1*26 + 0) + 1 - 1 = 26 and "XFD"
    /// gives 16383.
    /// </summary>
    private int ReadColumnLetters()
    {
        uint index = position;
        if (index < end)
        {
            char[] chars = buffer.GetStorage();
            char c = chars[((int)index) + 1];
            int column = CalculationSettings.ColumnLetterIndex(c);
            if (column >= 0)
            {
                column++;
                c = '\0';
                if (++index < end)
                {
                    c = chars[((int)index) + 1];
                    int letter = CalculationSettings.ColumnLetterIndex(c);
                    if (letter >= 0)
                    {
                        column = ((column * 26) + letter) + 1;
                        c = '\0';
                        if (++index < end)
                        {
                            c = chars[((int)index) + 1];
                            letter = CalculationSettings.ColumnLetterIndex(c);
                            if (letter >= 0)
                            {
                                column = ((column * 26) + letter) + 1;
                                c = '\0';
                                if (++index < end)
                                {
                                    c = chars[((int)index) + 1];
                                }
                            }
                        }
                    }
                }
                // A letter right after the letters, such as a fourth one, rejects the text, so
                // "ABCD" gives -1. The end of text shows here as '\0' because c is reset after
                // each letter.
                if (!char.IsLetter(c))
                {
                    position = (ushort)index;
                    return column - 1;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Reads a marker letter and an optional number. value is baseValue when the number is missing,
    /// value - 1 for an absolute number, and baseValue + n for a bracketed relative offset.
    /// hasNumber tells whether a number was typed.
    /// </summary>
    private bool TryReadRowOrColumnPart(char marker, out int value, out bool relative, out bool hasNumber, int baseValue)
    {
        relative = true;
        value = baseValue;
        hasNumber = false;
        if (!AcceptSymbol(marker))
        {
            return false;
        }
        if (Current() == '[' || CalculationSettings.IsDigit(Current()))
        {
            // A '[' makes the number a relative offset, which may be negative: with baseValue 4,
            // "[-1]" gives 3.
            relative = Accept('[');
            if (!TryParseDigits(out value))
            {
                return false;
            }
            if (!relative)
            {
                // Absolute numbers are one-based in the text, so R2 gives zero-based 1.
                value -= 1;
            }
            else
            {
                value += baseValue;
            }
            // A relative offset must be closed by ']'.
            if (relative && !Accept(']'))
            {
                return false;
            }
            hasNumber = true;
        }
        // A following '!' makes the part fail.
        return !IsExclamation();
    }

    private int ReadRowNumber()
    {
        int row;
        // Accepts 1 through 0x100000 (1048576) and returns the zero-based row. Missing or
        // out-of-range digits give -1.
        if (!TryParseDigits(out row) || row < 1 || row > 0x100000)
        {
            row = 0;
        }
        return row - 1;
    }
}
