/*
 * Defines two autofilter criteria that live inside a filter column. The first matches cells by
 * fill colour or font colour, taken from a stored differential format. The second matches numeric
 * cell values against dynamic rules: relative date periods, calendar quarters or months, and above
 * or below the column average. The colour criterion keeps its state in cellFormat and
 * autoFilterOperator. Both are set from a binary DXF (LoadFromFormat) or from XML attributes
 * (ReadFilter), and both are read again by IsMatch, WriteRecord and WriteXml. The dynamic
 * criterion keeps criteria, minValue and maxValue, and its range and average rules can only match
 * once those bounds are set by the ResultSink constructor or by ComputeRange.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, ITab
{
    internal partial class ArrayFormulaLoader : IAutoFilter
    {
        internal partial class FilterColumn : IFilter
        {
            internal partial class CellColorFilter : AutoFilterCriteria
            {
                /// <summary>
                /// Loads the colour criterion from binary DXF data read through the writer-typed
                /// reader argument, then picks one of four operators from the resulting fill.
                /// </summary>
                internal void LoadFromFormat(BiffRecordWriter reader, bool A_1)
                {
                    // A scratch item is taken from the book's collection and filled from the
                    // binary DXF. It is then passed through Swap, and the item Swap returns is the
                    // one kept as cellFormat. method_17 is called on that kept item, which is the
                    // same call HandleAttribute makes after resolving a dxfId.
                    ItemIota.DxfCollection dxfs = reader.GetBook().GetBordersState();
                    ItemIota format = dxfs.Take();
                    format.ReadBinaryDxf(reader);
                    cellFormat = dxfs.Swap(format);
                    cellFormat.method_17();
                    Fill2 fill = cellFormat.GetFill();
                    // A_1 selects font mode. There a solid fill whose background satisfies
                    // IsAutomatic means automatic font colour. In cell mode, a null fill, no pattern,
                    // or a foreground satisfying IsNone means no fill.
                    if (A_1)
                    {
                        bool automatic = fill != null && fill.GetPattern() == Pattern.Solid && fill.GetBackground().IsAutomatic();
                        autoFilterOperator = automatic ? AutoFilterOperator.AutomaticFontColor : AutoFilterOperator.FontColor;
                    }
                    else
                    {
                        bool noFill = fill == null || fill.GetPattern() == Pattern.None || fill.GetForeground().IsNone();
                        autoFilterOperator = noFill ? AutoFilterOperator.NoFill : AutoFilterOperator.CellColor;
                    }
                }

                /// <summary>
                /// Reads a colorFilter XML element. Attribute handling is done by a
                /// ColorFilterReader that writes straight into this object's fields, and the
                /// operator is settled once all attributes have been read.
                /// </summary>
                internal void ReadFilter(ElementReader xmlReader)
                {
                    ColorFilterReader filterReader = new ColorFilterReader();
                    filterReader.owner = this;
                    filterReader.reader = xmlReader;
                    // CellColor is set before the attributes are read, so an element with no
                    // cellColor attribute is treated as a cell-fill filter. A cellColor attribute,
                    // if present, overwrites this with CellColor or FontColor.
                    autoFilterOperator = AutoFilterOperator.CellColor;
                    filterReader.reader.ReadAttributes(filterReader.HandleAttribute);
                    if (cellFormat == null)
                    {
                        filterReader.reader.ReportError();
                    }
                    // GetOrCreateFillObject is used here rather than GetFill, so the checks below
                    // always have a fill object to read, even when the DXF carried no fill.
                    Fill2 fill = cellFormat.GetOrCreateFillObject();
                    // The operator is refined only after every attribute has been read, because
                    // dxfId and cellColor may appear in either order and the refinement needs
                    // both. Font mode becomes AutomaticFontColor when GetKind on the background
                    // is 0. Cell mode becomes NoFill when the fill has no pattern.
                    if (autoFilterOperator == AutoFilterOperator.FontColor)
                    {
                        if (fill.GetBackground().GetKind() == 0)
                        {
                            autoFilterOperator = AutoFilterOperator.AutomaticFontColor;
                        }
                    }
                    else
                    {
                        if (fill.GetPattern() == Pattern.None)
                        {
                            autoFilterOperator = AutoFilterOperator.NoFill;
                        }
                    }
                    // Skips whatever remains of the element once its attributes have been
                    // consumed, so the reader ends up past this colorFilter.
                    filterReader.reader.SkipElement();
                }

                [SpecialName]
                internal override AutoFilterOperator GetOperator()
                {
                    return autoFilterOperator;
                }

                /// <summary>
                /// Both FontColor and AutomaticFontColor count as font mode. CellColor and NoFill
                /// count as cell mode. This flag chooses which cell colour MatchesCell reads, the
                /// mode value WriteRecord writes, and the mode passed to ToColor.
                /// </summary>
                [SpecialName]
                private bool IsFontColorMode()
                {
                    return autoFilterOperator == AutoFilterOperator.FontColor || autoFilterOperator == AutoFilterOperator.AutomaticFontColor;
                }

                /// <summary>
                /// The filter's own colour always comes from the background of its stored fill,
                /// converted with the format's manager. The colour being tested comes from a
                /// different place: the cell's font colour in font mode, or the foreground of the
                /// cell's fill in cell mode.
                /// </summary>
                private Color GetColor()
                {
                    return cellFormat.GetOrCreateFillObject().GetBackground().ToColor(cellFormat.Manager(), IsFontColorMode());
                }

                internal override object GetValue()
                {
                    return GetColor();
                }

                /// <summary>
                /// Every IsMatch overload ignores the cell's value (text, number, boolean or error)
                /// and delegates to MatchesCell. A colour filter judges only the formatting at the
                /// position given by A_0 and A_1.
                /// </summary>
                internal override bool IsMatch(int A_0, int A_1)
                {
                    return MatchesCell(A_0, A_1);
                }

                internal override bool IsMatch(int A_0, int A_1, CharBuffer text)
                {
                    return MatchesCell(A_0, A_1);
                }

                internal override bool IsMatch(int A_0, int A_1, double A_2)
                {
                    return MatchesCell(A_0, A_1);
                }

                internal override bool IsMatch(int A_0, int A_1, bool A_2)
                {
                    return MatchesCell(A_0, A_1);
                }

                internal override bool IsMatch(int A_0, int A_1, ValueError error)
                {
                    return MatchesCell(A_0, A_1);
                }

                /// <summary>
                /// Resolves the cell through the worksheet that owns the parent filter, then tests
                /// it in order: NoFill first, then AutomaticFontColor, and otherwise an exact
                /// colour match.
                /// </summary>
                private bool MatchesCell(int A_0, int A_1)
                {
                    Worksheet2 worksheet = owner.parentFilter.worksheet;
                    CellFormat2 cell = worksheet.GetCellAt(A_0, A_1);
                    bool fontMode = IsFontColorMode();
                    ColorValue2 format = (fontMode ? cell.Font().GetColor() : cell.Fill().GetForeground());
                    // The colour is resolved against the workbook before the operator is checked,
                    // so it is computed even for NoFill, which never uses it.
                    Color color = format.ToColor(worksheet.parentWorkbook, fontMode);
                    if (autoFilterOperator == AutoFilterOperator.NoFill)
                    {
                        // NoFill looks only at the cell's pattern. A cell with any pattern fails,
                        // whatever its colours.
                        return cell.Fill().GetPattern() == Pattern.None;
                    }
                    if (autoFilterOperator == AutoFilterOperator.AutomaticFontColor)
                    {
                        // An automatic font colour matches only when IsRgb is false and the
                        // resolved colour equals SystemColors.WindowText.
                        return !format.IsRgb() && !(color != SystemColors.WindowText);
                    }
                    // Compares the packed ARGB integers, so alpha, red, green and blue must all be
                    // equal. For example, two colours that differ only in alpha do not match.
                    return GetColor().ToArgb() == color.ToArgb();
                }

                /// <summary>
                /// Writes the binary form of the colour criterion. The leading integer is 2 in font
                /// mode and 1 in cell mode, and it is followed by fixed fields in exactly this
                /// order. The stored format's binary DXF is appended last, and LoadFromFormat reads
                /// that DXF back.
                /// </summary>
                internal override void WriteRecord(BiffRecordWriter A_0)
                {
                    int mode = (IsFontColorMode() ? 2 : 1);
                    A_0.WriteInt32(mode);
                    A_0.WriteInt32(0);
                    A_0.WriteInt32(0);
                    A_0.WriteInt32(0);
                    A_0.WriteUInt16(8);
                    A_0.WriteInt32(0);
                    A_0.WriteUInt32(uint.MaxValue);
                    A_0.WritePadding(CollapsedFlag);
                    cellFormat.WriteBinaryRecord(A_0);
                }

                /// <summary>
                /// Writes a colorFilter element. dxfId holds the stored format's index. The flag
                /// passed for cellColor is true for CellColor and NoFill and false for both font
                /// modes, which mirrors how HandleAttribute maps cellColor on reading.
                /// </summary>
                internal override void WriteXml(ElementWriter2 A_0)
                {
                    A_0.WriteStartElement("colorFilter");
                    A_0.WriteIntAttribute("dxfId", cellFormat.Index());
                    A_0.WriteFalseAttribute("cellColor", autoFilterOperator == AutoFilterOperator.CellColor || autoFilterOperator == AutoFilterOperator.NoFill);
                    A_0.CloseElement();
                }

                /// <summary>
                /// Callback state for one ReadFilter call. reader is the element being parsed and
                /// owner is the criterion whose fields are written.
                /// </summary>
                private sealed class ColorFilterReader
                {
                    public ElementReader reader;

                    public CellColorFilter owner;

                    /// <summary>
                    /// Called once for each attribute of the element. dxfId resolves an existing
                    /// format by its integer index and calls method_17 on it. cellColor sets only
                    /// the raw CellColor or FontColor, which ReadFilter refines afterwards. Any
                    /// other attribute is skipped.
                    /// </summary>
                    internal void HandleAttribute()
                    {
                        string name = reader.GetLocalName();
                        if (name == "dxfId")
                        {
                            owner.cellFormat = reader.Context.exportContext.Items735.method_0(reader.ReadInt());
                            owner.cellFormat.method_17();
                        }
                        else if (name == "cellColor")
                        {
                            owner.autoFilterOperator = reader.ReadBool() ? AutoFilterOperator.CellColor : AutoFilterOperator.FontColor;
                        }
                        else
                        {
                            reader.SkipAttribute();
                        }
                    }
                }
            }

            internal partial class DynamicFilter : AutoFilterCriteria
            {
                /// <summary>
                /// Which dynamic rule applies. The default value, produced from the "null" type,
                /// matches every number.
                /// </summary>
                private DynamicFilterCriteria criteria;

                /// <summary>
                /// Lower bound for the relative-date rules, or the column average for AboveAverage
                /// and BelowAverage. NaN means not set, and WriteXml then omits val.
                /// </summary>
                private double minValue;

                /// <summary>
                /// Exclusive upper bound for the relative-date rules. NaN means not set, and
                /// WriteXml then omits maxVal.
                /// </summary>
                private double maxValue;

                /// <summary>
                /// Leaves criteria at its default and both bounds at 0. The two-argument
                /// constructor instead marks both bounds NaN.
                /// </summary>
                internal DynamicFilter(FilterColumn filterColumn)
                    : base(filterColumn)
                {
                }

                /// <summary>
                /// Both bounds start as NaN. A relative-date or average rule therefore matches
                /// nothing until the bounds are filled, because every comparison with NaN is false.
                /// </summary>
                internal DynamicFilter(FilterColumn filterColumn, DynamicFilterCriteria A_1)
                    : this(filterColumn)
                {
                    criteria = A_1;
                    minValue = double.NaN;
                    maxValue = double.NaN;
                }

                /// <summary>
                /// A bound is copied from its ResultSink only when the sink is non-null and
                /// method_5 returns true, and the value comes from method_14. Otherwise the bound
                /// keeps the NaN set by the chained constructor.
                /// </summary>
                internal DynamicFilter(FilterColumn filterColumn, DynamicFilterCriteria criteria, FormulaNodes.ResultSink A_2, FormulaNodes.ResultSink A_3)
                    : this(filterColumn, criteria)
                {
                    if (A_2 != null && A_2.method_5())
                    {
                        minValue = A_2.method_14();
                    }
                    if (A_3 != null && A_3.method_5())
                    {
                        maxValue = A_3.method_14();
                    }
                }

                /// <summary>
                /// Goes through the two-argument constructor, which sets NaN, and then overwrites
                /// both bounds with this filter's values. The copy keeps the same criteria and
                /// bounds but belongs to the given column.
                /// </summary>
                internal override AutoFilterCriteria Clone(FilterColumn filterColumn)
                {
                    return new DynamicFilter(filterColumn, criteria)
                    {
                        minValue = minValue,
                        maxValue = maxValue
                    };
                }

                /// <summary>
                /// Hands each attribute of the dynamicFilter element to a DynamicFilterLoader bound
                /// to this filter, then skips the rest of the element.
                /// </summary>
                internal void ReadElement(ElementReader reader)
                {
                    DynamicFilterLoader loader = new DynamicFilterLoader();
                    loader.Filter = this;
                    loader.Reader = reader;
                    loader.Reader.ReadAttributes(loader.ReadAttributes);
                    loader.Reader.SkipElement();
                }

                [SpecialName]
                internal override bool IsDynamic()
                {
                    return true;
                }

                /// <summary>
                /// Always reports Dynamic, whatever criteria holds. The actual rule is available
                /// through GetValue.
                /// </summary>
                [SpecialName]
                internal override AutoFilterOperator GetOperator()
                {
                    return AutoFilterOperator.Dynamic;
                }

                internal override object GetValue()
                {
                    return criteria;
                }

                /// <summary>
                /// Writes the main record, then one extra record for each bound. Relative-date
                /// rules write two extra records (minValue, then maxValue). The average rules write
                /// one (minValue). Quarter, month and default rules write none.
                /// </summary>
                internal override void WriteRecord(BiffRecordWriter A_0)
                {
                    int count = 0;
                    Top10Kind firstKind = Top10Kind.Kind2;
                    Top10Kind secondKind = Top10Kind.Kind2;
                    switch (criteria)
                    {
                        case DynamicFilterCriteria.Today:
                        case DynamicFilterCriteria.Yesterday:
                        case DynamicFilterCriteria.Tomorrow:
                        case DynamicFilterCriteria.ThisWeek:
                        case DynamicFilterCriteria.LastWeek:
                        case DynamicFilterCriteria.NextWeek:
                        case DynamicFilterCriteria.ThisMonth:
                        case DynamicFilterCriteria.LastMonth:
                        case DynamicFilterCriteria.NextMonth:
                        case DynamicFilterCriteria.ThisQuarter:
                        case DynamicFilterCriteria.LastQuarter:
                        case DynamicFilterCriteria.NextQuarter:
                        case DynamicFilterCriteria.ThisYear:
                        case DynamicFilterCriteria.LastYear:
                        case DynamicFilterCriteria.NextYear:
                        case DynamicFilterCriteria.YearToDate:
                            firstKind = Top10Kind.Kind6;
                            secondKind = Top10Kind.Kind3;
                            count = 2;
                            break;
                        case DynamicFilterCriteria.AboveAverage:
                            firstKind = Top10Kind.Kind4;
                            count = 1;
                            break;
                        case DynamicFilterCriteria.BelowAverage:
                            firstKind = Top10Kind.Kind1;
                            count = 1;
                            break;
                        case default(DynamicFilterCriteria):
                            break;
                    }
                    // The second integer is the criteria encoded by ArrayFormulaLoader.smethod_2.
                    // The third is the number of bound records that follow, so a reader knows how
                    // many to expect.
                    A_0.WriteInt32(0);
                    A_0.WriteInt32(ArrayFormulaLoader.smethod_2(criteria));
                    A_0.WriteInt32(count);
                    A_0.WriteInt32(0);
                    A_0.WriteUInt16(8);
                    A_0.WriteInt32(0);
                    A_0.WriteUInt32(uint.MaxValue);
                    A_0.WritePadding(CollapsedFlag);
                    // Each pass finishes the record being written and starts a new one. It stores
                    // the whole filter range's top, bottom, first column and last column, then a
                    // kind byte and a double. For example, ThisWeek writes minValue with Kind6 and
                    // then maxValue with Kind3.
                    for (int i = 0; i < count; i++)
                    {
                        A_0.FinishRecord();
                        A_0.WriteRecordHeader(BiffRecordWriter.RecordType2.Record087F);
                        A_0.WriteShort(2175);
                        A_0.WriteShort(1);
                        A_0.WriteShort(owner.parentFilter.filterRange.Top());
                        A_0.WriteShort(owner.parentFilter.filterRange.Bottom());
                        A_0.WriteShort(owner.parentFilter.filterRange.FirstColumn());
                        A_0.WriteShort(owner.parentFilter.filterRange.LastColumn());
                        double value;
                        Top10Kind kind;
                        if (i == 0)
                        {
                            value = minValue;
                            kind = firstKind;
                        }
                        else
                        {
                            value = maxValue;
                            kind = secondKind;
                        }
                        A_0.WriteByte(4);
                        A_0.WriteByte((int)kind);
                        A_0.WriteDouble(value);
                    }
                }

                /// <summary>
                /// Only numeric values are tested here. The default rule accepts everything.
                /// Average rules compare against minValue with strict inequality, so a value
                /// exactly equal to the average matches neither AboveAverage nor BelowAverage.
                /// </summary>
                internal override bool IsMatch(int A_0, int A_1, double A_2)
                {
                    bool matches = false;
                    switch (criteria)
                    {
                        case default(DynamicFilterCriteria):
                            return true;
                        case DynamicFilterCriteria.Today:
                        case DynamicFilterCriteria.Yesterday:
                        case DynamicFilterCriteria.Tomorrow:
                        case DynamicFilterCriteria.ThisWeek:
                        case DynamicFilterCriteria.LastWeek:
                        case DynamicFilterCriteria.NextWeek:
                        case DynamicFilterCriteria.ThisMonth:
                        case DynamicFilterCriteria.LastMonth:
                        case DynamicFilterCriteria.NextMonth:
                        case DynamicFilterCriteria.ThisQuarter:
                        case DynamicFilterCriteria.LastQuarter:
                        case DynamicFilterCriteria.NextQuarter:
                        case DynamicFilterCriteria.ThisYear:
                        case DynamicFilterCriteria.LastYear:
                        case DynamicFilterCriteria.NextYear:
                        case DynamicFilterCriteria.YearToDate:
                            // The range is half-open, so fractional serials that include a time of
                            // day still fall inside. For a day rule with min 100 and max 101,
                            // 100.75 matches and 101 does not.
                            matches = A_2 >= minValue && A_2 < maxValue;
                            break;
                        case DynamicFilterCriteria.AllDatesInPeriodQuarter1:
                        case DynamicFilterCriteria.AllDatesInPeriodQuarter2:
                        case DynamicFilterCriteria.AllDatesInPeriodQuarter3:
                        case DynamicFilterCriteria.AllDatesInPeriodQuarter4:
                            {
                                // The serial is decoded with the workbook's 1900 or 1904 date
                                // system. Numbers that IsValidSerial rejects leave matches false,
                                // so they never fall in any quarter or month.
                                bool date = owner.parentFilter.worksheet.parentWorkbook.Date1904;
                                if (DateHelper.IsValidSerial(A_2, date))
                                {
                                    DateHelper helper = default(DateHelper);
                                    helper.SetSerial(A_2, date);
                                    // The four quarter members are taken to be consecutive enum
                                    // values starting at 17, so this yields 1 to 4 (for example 19
                                    // - 17 + 1 = 3). The result is compared with
                                    // helper.Quarter(). Inserting or reordering enum members
                                    // breaks the match silently.
                                    matches = helper.Quarter() == (int)(criteria - 17 + 1);
                                }
                                break;
                            }
                        case DynamicFilterCriteria.AllDatesInPeriodJanuary:
                        case DynamicFilterCriteria.AllDatesInPeriodFebruary:
                        case DynamicFilterCriteria.AllDatesInPeriodMarch:
                        case DynamicFilterCriteria.AllDatesInPeriodApril:
                        case DynamicFilterCriteria.AllDatesInPeriodMay:
                        case DynamicFilterCriteria.AllDatesInPeriodJune:
                        case DynamicFilterCriteria.AllDatesInPeriodJuly:
                        case DynamicFilterCriteria.AllDatesInPeriodAugust:
                        case DynamicFilterCriteria.AllDatesInPeriodSeptember:
                        case DynamicFilterCriteria.AllDatesInPeriodOctober:
                        case DynamicFilterCriteria.AllDatesInPeriodNovember:
                        case DynamicFilterCriteria.AllDatesInPeriodDecember:
                            {
                                bool date = owner.parentFilter.worksheet.parentWorkbook.Date1904;
                                if (DateHelper.IsValidSerial(A_2, date))
                                {
                                    DateHelper helper = default(DateHelper);
                                    helper.SetSerial(A_2, date);
                                    // The twelve month members are taken to be consecutive enum
                                    // values starting at 21, so January gives 1 and December gives
                                    // 12 (for example 23 - 21 + 1 = 3). The result is compared
                                    // with helper.Month().
                                    matches = helper.Month() == (int)(criteria - 21 + 1);
                                }
                                break;
                            }
                        case DynamicFilterCriteria.AboveAverage:
                            return A_2 > minValue;
                        case DynamicFilterCriteria.BelowAverage:
                            return A_2 < minValue;
                    }
                    // A date match only counts when StartsWithNumberOrLiteral on the cell's style also holds. The
                    // default and average cases return earlier and skip this check.
                    if (matches)
                    {
                        return owner.parentFilter.worksheet.GetCellStyle(A_0, A_1).StartsWithNumberOrLiteral();
                    }
                    return false;
                }

                /// <summary>
                /// Converts a DateTime to a serial under the workbook's date system. It floors the
                /// result, which drops the time of day and gives that day's midnight serial.
                /// </summary>
                private double ToSerial(DateTime A_0)
                {
                    bool date = owner.parentFilter.worksheet.parentWorkbook.Date1904;
                    return Math.Floor(DateHelper.SerialFromTicks(A_0.Ticks, date));
                }

                private double ToEndOfMonthSerial(DateTime A_0)
                {
                    int month = A_0.Month - 1;
                    int year = A_0.Year;
                    int lastDay = DateHelper.DaysInMonth(month, year);
                    A_0 = A_0.AddDays(lastDay - A_0.Day);
                    return ToSerial(A_0);
                }

                /// <summary>
                /// Sets a half-open window [minValue, maxValue) around DateTime.Now, where A_1 is
                /// the period offset: 0 is the current period, -1 the previous one and 1 the next.
                /// Each ParseState branch handles a different period length.
                /// </summary>
                private void SetRelativeRange(ParseState A_0, int A_1)
                {
                    DateTime d = DateTime.Now;
                    switch (A_0)
                    {
                        // Empty branch: a one-day window. Yesterday, for instance, gives the
                        // floored serial of now minus one day, plus 1.
                        case ParseState.Empty:
                            {
                                minValue = ToSerial(d.AddDays(A_1));
                                maxValue = minValue + 1.0;
                                break;
                            }
                        // Single branch: weeks start on Sunday (DayOfWeek 0). On a Wednesday (3),
                        // the offset is 0 - 3 = -3 for ThisWeek and -7 - 3 = -10 for LastWeek, and
                        // each window spans seven days.
                        case ParseState.Single:
                            {
                                int dayOfWeek = (int)d.DayOfWeek;
                                A_1 *= 7;
                                if (dayOfWeek != 0)
                                {
                                    A_1 -= dayOfWeek;
                                }
                                minValue = ToSerial(d.AddDays(A_1));
                                maxValue = minValue + 7.0;
                                break;
                            }
                        // Range2 branch: first moves back to the 1st of the current month, then by
                        // A_1 months. Stepping from the 1st avoids AddMonths clamping a day such
                        // as the 31st. The upper bound is the 1st of the following month.
                        case ParseState.Range2:
                            {
                                int daysIntoMonth = d.Day - 1;
                                if (daysIntoMonth != 0)
                                {
                                    d = d.AddDays(-daysIntoMonth);
                                }
                                d = d.AddMonths(A_1);
                                minValue = ToSerial(d);
                                maxValue = ToSerial(d.AddMonths(1));
                                break;
                            }
                        // Multiple branch: first moves back to the 1st of the month, then to the
                        // first month of its quarter. In month 5, (5 - 1) % 3 = 1, so ThisQuarter
                        // steps back 1 month to month 4 and NextQuarter steps 3 - 1 = 2 months to
                        // month 7. Each window is three months long.
                        case ParseState.Multiple:
                            {
                                int daysIntoMonth = d.Day - 1;
                                if (daysIntoMonth != 0)
                                {
                                    d = d.AddDays(-daysIntoMonth);
                                }
                                A_1 *= 3;
                                A_1 -= (d.Month - 1) % 3;
                                d = d.AddMonths(A_1);
                                minValue = ToSerial(d);
                                maxValue = ToSerial(d.AddMonths(3));
                                break;
                            }
                        // Any other state is treated as a calendar year: from the first day of
                        // year Y + A_1 up to, but not including, the first day of the following
                        // year.
                        default:
                            {
                                int year = d.Year + A_1;
                                minValue = ToSerial(new DateTime(year, 1, 1));
                                maxValue = ToSerial(new DateTime(year + 1, 1, 1));
                                break;
                            }
                    }
                }

                /// <summary>
                /// Fills the bounds for rules that depend on the current clock or on the column's
                /// data. Quarter, month and default rules do not use bounds, so they are left
                /// untouched here.
                /// </summary>
                internal override void ComputeRange()
                {
                    ArrayFormulaLoader loader = owner.parentFilter;
                    Worksheet2 worksheet = loader.worksheet;
                    switch (criteria)
                    {
                        case DynamicFilterCriteria.Today:
                            SetRelativeRange(ParseState.Empty, 0);
                            break;
                        case DynamicFilterCriteria.Yesterday:
                            SetRelativeRange(ParseState.Empty, -1);
                            break;
                        case DynamicFilterCriteria.Tomorrow:
                            SetRelativeRange(ParseState.Empty, 1);
                            break;
                        case DynamicFilterCriteria.ThisWeek:
                            SetRelativeRange(ParseState.Single, 0);
                            break;
                        case DynamicFilterCriteria.LastWeek:
                            SetRelativeRange(ParseState.Single, -1);
                            break;
                        case DynamicFilterCriteria.NextWeek:
                            SetRelativeRange(ParseState.Single, 1);
                            break;
                        case DynamicFilterCriteria.ThisMonth:
                            SetRelativeRange(ParseState.Range2, 0);
                            break;
                        case DynamicFilterCriteria.LastMonth:
                            SetRelativeRange(ParseState.Range2, -1);
                            break;
                        case DynamicFilterCriteria.NextMonth:
                            SetRelativeRange(ParseState.Range2, 1);
                            break;
                        case DynamicFilterCriteria.ThisQuarter:
                            SetRelativeRange(ParseState.Multiple, 0);
                            break;
                        case DynamicFilterCriteria.LastQuarter:
                            SetRelativeRange(ParseState.Multiple, -1);
                            break;
                        case DynamicFilterCriteria.NextQuarter:
                            SetRelativeRange(ParseState.Multiple, 1);
                            break;
                        case DynamicFilterCriteria.ThisYear:
                            SetRelativeRange(ParseState.Other, 0);
                            break;
                        case DynamicFilterCriteria.LastYear:
                            SetRelativeRange(ParseState.Other, -1);
                            break;
                        case DynamicFilterCriteria.NextYear:
                            SetRelativeRange(ParseState.Other, 1);
                            break;
                        // The upper bound is tomorrow's midnight serial, so the window runs from
                        // the first day of the current year through the whole of today.
                        case DynamicFilterCriteria.YearToDate:
                            {
                                DateTime now = DateTime.Now;
                                int year = now.Year;
                                minValue = ToSerial(new DateTime(year, 1, 1));
                                maxValue = ToSerial(now.AddDays(1.0));
                                break;
                            }
                        case DynamicFilterCriteria.AboveAverage:
                        case DynamicFilterCriteria.BelowAverage:
                            // Averages the filtered column, which is the range's first column
                            // offset by owner.int_0. It starts one row below the range's top row
                            // and runs through its bottom row, so the top row is not included.
                            // Both average rules store the result in minValue.
                            minValue = worksheet.CalculateDynamicAverage(loader.filterRange.FirstColumn() + owner.int_0, loader.filterRange.Top() + 1, loader.filterRange.Bottom());
                            break;
                    }
                }

                /// <summary>
                /// Writes a dynamicFilter element with its type name. val and maxVal are written
                /// only when the matching bound is not NaN.
                /// </summary>
                internal override void WriteXml(ElementWriter2 A_0)
                {
                    A_0.WriteStartElement("dynamicFilter");
                    A_0.WriteStringAttribute("type", ToXmlName(A_0, criteria));
                    if (!double.IsNaN(minValue))
                    {
                        A_0.WriteDoubleAttribute("val", minValue);
                    }
                    if (!double.IsNaN(maxValue))
                    {
                        A_0.WriteDoubleAttribute("maxVal", maxValue);
                    }
                    A_0.CloseElement();
                }

                /// <summary>
                /// Maps XML type names to criteria. The switch is case-sensitive and matches exact
                /// strings. An unrecognised name is reported through ReportError and, if execution
                /// continues, falls back to the default criteria, which accepts every value.
                /// </summary>
                private static DynamicFilterCriteria ParseCriteria(ElementReader reader, string A_1)
                {
                    switch (A_1)
                    {
                        case "null":
                            return default(DynamicFilterCriteria);
                        case "today":
                            return DynamicFilterCriteria.Today;
                        case "yesterday":
                            return DynamicFilterCriteria.Yesterday;
                        case "tomorrow":
                            return DynamicFilterCriteria.Tomorrow;
                        case "thisWeek":
                            return DynamicFilterCriteria.ThisWeek;
                        case "lastWeek":
                            return DynamicFilterCriteria.LastWeek;
                        case "nextWeek":
                            return DynamicFilterCriteria.NextWeek;
                        case "thisMonth":
                            return DynamicFilterCriteria.ThisMonth;
                        case "lastMonth":
                            return DynamicFilterCriteria.LastMonth;
                        case "nextMonth":
                            return DynamicFilterCriteria.NextMonth;
                        case "thisQuarter":
                            return DynamicFilterCriteria.ThisQuarter;
                        case "lastQuarter":
                            return DynamicFilterCriteria.LastQuarter;
                        case "nextQuarter":
                            return DynamicFilterCriteria.NextQuarter;
                        case "thisYear":
                            return DynamicFilterCriteria.ThisYear;
                        case "lastYear":
                            return DynamicFilterCriteria.LastYear;
                        case "nextYear":
                            return DynamicFilterCriteria.NextYear;
                        case "yearToDate":
                            return DynamicFilterCriteria.YearToDate;
                        case "aboveAverage":
                            return DynamicFilterCriteria.AboveAverage;
                        case "belowAverage":
                            return DynamicFilterCriteria.BelowAverage;
                        case "Q1":
                            return DynamicFilterCriteria.AllDatesInPeriodQuarter1;
                        case "Q2":
                            return DynamicFilterCriteria.AllDatesInPeriodQuarter2;
                        case "Q3":
                            return DynamicFilterCriteria.AllDatesInPeriodQuarter3;
                        case "Q4":
                            return DynamicFilterCriteria.AllDatesInPeriodQuarter4;
                        case "M1":
                            return DynamicFilterCriteria.AllDatesInPeriodJanuary;
                        case "M2":
                            return DynamicFilterCriteria.AllDatesInPeriodFebruary;
                        case "M3":
                            return DynamicFilterCriteria.AllDatesInPeriodMarch;
                        case "M4":
                            return DynamicFilterCriteria.AllDatesInPeriodApril;
                        case "M5":
                            return DynamicFilterCriteria.AllDatesInPeriodMay;
                        case "M6":
                            return DynamicFilterCriteria.AllDatesInPeriodJune;
                        case "M7":
                            return DynamicFilterCriteria.AllDatesInPeriodJuly;
                        case "M8":
                            return DynamicFilterCriteria.AllDatesInPeriodAugust;
                        case "M9":
                            return DynamicFilterCriteria.AllDatesInPeriodSeptember;
                        case "M10":
                            return DynamicFilterCriteria.AllDatesInPeriodOctober;
                        case "M11":
                            return DynamicFilterCriteria.AllDatesInPeriodNovember;
                        case "M12":
                            return DynamicFilterCriteria.AllDatesInPeriodDecember;
                    }
                    reader.ReportError();
                    return default(DynamicFilterCriteria);
                }
            }
        }
    }
}
