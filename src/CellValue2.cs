/*
 * Builds a de-duplicated, sortable list of the distinct values in a range of cells, and counts how
 * many of them are dates, date-times, numbers and text. CellValueSet.Add wraps each cell in a
 * CellValue2, and Load classifies it from its IValue and its trimmed display text. Duplicates are
 * detected through the lookup dictionary using the Equals/GetHashCode pair below, so only the
 * first copy of a value is kept, and it gets the current count as its rank. Sort then orders the
 * list by kind, error state, value and finally rank.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;

internal class CellValue2 : IEquatable<CellValue2>, IComparable
{
    private readonly CellValue2.CellValueSet owner;
    private CellKind2 kind;
    private SpreadsheetGear.Advanced.Cells.ValueType valueType;
    private ValueError valueError;
    private DateTime dateTime;
    private string text;
    private double number;
    /// <summary>
    /// Position in insertion order, set by CellValueSet.Add. It is the last tiebreak in CompareTo,
    /// and Sort does not change it.
    /// </summary>
    private int rank;

    internal CellValue2(CellValue2.CellValueSet owner)
    {
        this.owner = owner;
    }

    /// <summary>
    /// Two non-date entries match when their display text matches, ignoring case under the current
    /// culture, so the number 5 shown as "5" equals a text cell "5". Once either side is a date,
    /// both must be dates with the same timestamp. GetHashCode uses the same split, which keeps the
    /// lookup dictionary consistent.
    /// </summary>
    bool IEquatable<CellValue2>.Equals(CellValue2 other)
    {
        if (this.kind != CellKind2.Date && other.kind != CellKind2.Date)
            return string.Equals(this.text, other.text, StringComparison.CurrentCultureIgnoreCase);
        return this.kind == other.kind && this.dateTime == other.dateTime;
    }

    public override int GetHashCode()
    {
        if (this.kind == CellKind2.Date)
            return Hashing.Mix2((int) this.kind, this.dateTime.GetHashCode());
        return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.text);
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal CellKind2 Kind()
    {
        return this.kind;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal DateTime Timestamp()
    {
        return this.dateTime;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Day()
    {
        return this.dateTime.Day;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal string Text()
    {
        return this.text;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool HasTime()
    {
        // True when the hour, minute or second is non-zero, so a timestamp at exactly midnight
        // reports no time.
        return this.Hour() > 0 || this.Minute() > 0 || this.Second() > 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Hour()
    {
        return this.dateTime.Hour;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Rank()
    {
        return this.rank;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void SetRank(int value)
    {
        this.rank = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsBlank()
    {
        // Blank means the trimmed display text is null or empty, even when the cell holds a value.
        return string.IsNullOrEmpty(this.text);
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsError()
    {
        return this.valueType == SpreadsheetGear.Advanced.Cells.ValueType.Error;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Minute()
    {
        return this.dateTime.Minute;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Month()
    {
        return this.dateTime.Month;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal double Number()
    {
        return this.number;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Second()
    {
        return this.dateTime.Second;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal ValueError ErrorCode()
    {
        return this.valueError;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal SpreadsheetGear.Advanced.Cells.ValueType ValueType()
    {
        return this.valueType;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal int Year()
    {
        return this.dateTime.Year;
    }

    /// <summary>
    /// Uses the given range as scratch, overwriting its value and number format. Hour and seconds
    /// are formatted from the stored serial. The minute is written as a plain number with format
    /// "00", so minute 5 yields "05".
    /// </summary>
    internal void ExtractTimeFields(IRange range, out string hour, out string minute, out string second)
    {
        range.Value = this.Number();
        range.NumberFormat = "HH AM/PM";
        hour = range.Text;
        range.NumberFormat = "SS";
        second = range.Text;
        range.Value = this.Minute();
        range.NumberFormat = "00";
        minute = range.Text;
    }

    /// <summary>
    /// Also overwrites the range's value and format, rendering the serial three times to get the
    /// year, the full month name and the two-digit day as the workbook would show them.
    /// </summary>
    internal void ExtractDateFields(IRange range, out string year, out string month, out string day)
    {
        range.Value = this.Number();
        range.NumberFormat = "YYYY";
        year = range.Text;
        range.NumberFormat = "MMMM";
        month = range.Text;
        range.NumberFormat = "DD";
        day = range.Text;
    }

    internal void Load(IRange range, IValue value)
    {
        this.valueType = value.Type;
        Worksheet2 worksheet = (Worksheet2) range.Worksheet;
        // The display text is captured and trimmed for every value type, so the equality and blank
        // checks see the shown text without surrounding spaces.
        CharBuffer buffer;
        worksheet.TryGetDisplayText(range.Row, range.Column, out buffer);
        buffer.Trim();
        this.text = buffer.ToString();
        // Value types not handled below leave kind and number as they were.
        switch (this.valueType)
        {
            case SpreadsheetGear.Advanced.Cells.ValueType.Number:
                this.number = value.Number;
                // A number counts as a date only when its cell format is a date or date-time
                // format and the serial is valid for the workbook's 1900 or 1904 date system.
                // Otherwise it stays a number. In both cases number keeps the serial, which
                // CompareTo uses to order dates.
                NumberFormatType formatType = range.NumberFormatType;
                if (formatType != NumberFormatType.Date && formatType != NumberFormatType.DateTime)
                {
                    this.kind = CellKind2.Number;
                    return;
                }
                IWorkbook workbook = worksheet.parentWorkbook;
                if (DateHelper.IsValidSerial(this.number, workbook.Date1904))
                {
                    this.dateTime = workbook.NumberToDateTime(this.number);
                    this.kind = CellKind2.Date;
                    return;
                }
                this.kind = CellKind2.Number;
                return;
            case SpreadsheetGear.Advanced.Cells.ValueType.Text:
                this.kind = CellKind2.Text;
                return;
            // Logical values become numbers, TRUE as 1 and FALSE as 0, so they sort among the
            // numbers.
            case SpreadsheetGear.Advanced.Cells.ValueType.Logical:
                this.kind = CellKind2.Number;
                this.number = value.Logical ? 1 : 0;
                return;
            // Errors are classed as text but keep their code. IsError reads valueType, so
            // CellValueSet.Add leaves errors out of the kind counts.
            case SpreadsheetGear.Advanced.Cells.ValueType.Error:
                this.valueError = value.Error;
                this.kind = CellKind2.Text;
                return;
        }
    }

    /// <summary>
    /// Orders first by kind enum value, then puts errors after non-errors of the same kind, with
    /// errors ordered by code. Dates and numbers compare by serial and fall back to rank when
    /// equal. Text compares case-insensitively and returns directly, so rank never breaks text
    /// ties. For example, two numbers of 3.0 shown as "3" and "3.00" both survive de-duplication
    /// and are ordered by rank.
    /// </summary>
    int IComparable.CompareTo(object obj)
    {
        CellValue2 other = (CellValue2) obj;
        CellKind2 otherKind = other.Kind();
        if (this.kind < otherKind)
            return -1;
        if (this.kind > otherKind)
            return 1;
        bool isError = this.IsError();
        bool otherIsError = other.IsError();
        if (isError && !otherIsError)
            return 1;
        if (otherIsError && !isError)
            return -1;
        if (isError)
        {
            ValueError otherError = other.ErrorCode();
            if (this.valueError < otherError)
                return -1;
            if (this.valueError > otherError)
                return 1;
        }
        switch (this.kind)
        {
            case CellKind2.Date:
            case CellKind2.Number:
                double otherNumber = other.Number();
                if (this.number < otherNumber)
                    return -1;
                if (this.number > otherNumber)
                    return 1;
                break;
            case CellKind2.Text:
                return string.Compare(this.text, other.Text(), StringComparison.CurrentCultureIgnoreCase);
        }
        int otherRank = other.Rank();
        if (this.rank < otherRank)
            return -1;
        if (this.rank > otherRank)
            return 1;
        return 0;
    }

    /// <summary>
    /// Holds the distinct values in insertion order until Sort is called, alongside a dictionary
    /// that is used only to detect duplicates.
    /// </summary>
    internal class CellValueSet
    {
        private readonly List<CellValue2> items;
        private readonly Dictionary<CellValue2, CellValue2> lookup;
        private int dateCount;
        private int dateTimeCount;
        private int numberCount;
        private int textCount;
        private bool hasBlanks;

        internal CellValueSet()
        {
            this.items = new List<CellValue2>();
            this.lookup = new Dictionary<CellValue2, CellValue2>();
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal CellValue2 this[int index] => this.items[index];

        [System.Runtime.CompilerServices.SpecialName]
        internal CellKind2 DominantKind()
        {
            var kind = CellKind2.Text;
            if (this.dateCount > this.numberCount && this.dateCount > this.textCount)
                kind = CellKind2.Date;
            else if (this.numberCount > this.textCount)
                kind = CellKind2.Number;
            return kind;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal int Count()
        {
            return this.items.Count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasItems()
        {
            return this.Count() > 0;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasDates()
        {
            return this.dateCount > 0;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasDateTimes()
        {
            return this.dateTimeCount > 0;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasNumbers()
        {
            return this.numberCount > 0;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasTexts()
        {
            return this.textCount > 0;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal bool HasBlanks()
        {
            return this.hasBlanks;
        }

        internal void Clear()
        {
            this.items.Clear();
            this.lookup.Clear();
            this.textCount = 0;
            this.numberCount = 0;
            this.dateTimeCount = 0;
            this.dateCount = 0;
            this.hasBlanks = false;
        }

        /// <summary>
        /// A null value only marks blanks. A value with blank display text also marks blanks and is
        /// not stored, but it still reaches the kind counts below. A duplicate is neither stored
        /// nor counted, and errors are never counted. A new entry's rank is the count before
        /// insertion, which equals its list index until Sort runs.
        /// </summary>
        internal void Add(IRange range, IValue value)
        {
            if (value == null)
            {
                this.hasBlanks = true;
            }
            else
            {
                var cellValue = new CellValue2(this);
                cellValue.Load(range, value);
                var flag = true;
                if (!cellValue.IsBlank())
                {
                    if (!this.lookup.ContainsKey(cellValue))
                    {
                        cellValue.SetRank(this.Count());
                        this.items.Add(cellValue);
                        this.lookup.Add(cellValue, cellValue);
                    }
                    else
                        flag = false;
                }
                else
                    this.hasBlanks = true;
                if (!flag || cellValue.IsError())
                    return;
                switch (cellValue.Kind())
                {
                    case CellKind2.Date:
                        ++this.dateCount;
                        // Every date adds to dateCount, but only dates with a non-zero time part
                        // also add to dateTimeCount.
                        if (!cellValue.HasTime())
                            return;
                        ++this.dateTimeCount;
                        break;
                    case CellKind2.Number:
                        ++this.numberCount;
                        break;
                    case CellKind2.Text:
                        ++this.textCount;
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the non-generic IComparable implementation. Ranks and the lookup are left
        /// unchanged, so afterwards the indexer returns values in sorted order.
        /// </summary>
        internal void Sort()
        {
            this.items.Sort();
        }
    }
}
