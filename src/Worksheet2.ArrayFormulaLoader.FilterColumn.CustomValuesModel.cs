using System;
using System.Collections;
using System.Collections.Generic;
using SpreadsheetGear;

internal partial class Worksheet2
{
    internal partial class ArrayFormulaLoader
    {
        internal partial class FilterColumn
        {
            /// <summary>
            /// Keeps the rows whose cell shows one of a list of texts, is blank when blanks are
            /// selected, or holds a date within one of a list of date groups (operator Values).
            /// </summary>
            internal class CustomValuesModel : AutoFilterCriteria
            {
                /// <summary>
                /// This array is indexed by (int)grouping and cast back from an index, so its order
                /// must follow the values of AutoFilterDateTimeGrouping. The same names are also
                /// the attribute names of a dateGroupItem's parts.
                /// </summary>
                private static readonly string[] GroupingNames = { "year", "month", "day", "hour", "minute", "second" };

                private bool blanks;

                /// <summary>
                /// Texts that differ only in case count as one entry, and the first spelling added
                /// is the one kept and written out.
                /// </summary>
                private Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

                /// <summary>
                /// This is used as a set: a repeated item collapses into one entry by the equality
                /// of AutoFilterDateTimeGroupItem.
                /// </summary>
                private Dictionary<AutoFilterDateTimeGroupItem, AutoFilterDateTimeGroupItem> dateGroups = new Dictionary<AutoFilterDateTimeGroupItem, AutoFilterDateTimeGroupItem>();

                internal CustomValuesModel(FilterColumn owner)
                    : base(owner)
                {
                }

                /// <summary>
                /// criteria1 is a text or a list of texts, where "=" or "" stands for blanks;
                /// criteria2 is a date group item or a list of them.
                /// </summary>
                internal CustomValuesModel(FilterColumn owner, object criteria1, object criteria2)
                    : base(owner)
                {
                    // A null criteria1 adds nothing, and a single string counts as one item, not
                    // as a list of characters.
                    foreach (object item in AsList(criteria1))
                    {
                        // Non-text items are converted with the worksheet formatter's culture, so
                        // they compare against cell text as the sheet shows it. A null item in a
                        // list converts to an empty string and so selects blanks.
                        string text = Convert.ToString(item, owner.parentFilter.worksheet.GetFormatter().Culture());
                        if (text.Length == 0 || text == "=")
                        {
                            this.blanks = true;
                        }
                        else
                        {
                            this.AddValue(text);
                        }
                    }
                    foreach (object item in AsList(criteria2))
                    {
                        AutoFilterDateTimeGroupItem group = item as AutoFilterDateTimeGroupItem;
                        if (group == null)
                        {
                            // One wrong item fails the whole constructor, even after texts and
                            // earlier groups were taken in.
                            throw new ArgumentException("The date groups of a values filter must be AutoFilterDateTimeGroupItem objects.");
                        }
                        // Assigning rather than adding lets a repeated group pass without an
                        // exception.
                        this.dateGroups[group] = group;
                    }
                }

                private static IEnumerable AsList(object criteria)
                {
                    if (criteria == null)
                    {
                        return new object[0];
                    }
                    // A string is IEnumerable of its characters, so it has to be tested before the
                    // IEnumerable check.
                    if (criteria is string || !(criteria is IEnumerable))
                    {
                        return new object[] { criteria };
                    }
                    return (IEnumerable)criteria;
                }

                private void AddValue(string text)
                {
                    // A case variant of a text already held is dropped, not added.
                    if (!this.values.ContainsKey(text))
                    {
                        this.values.Add(text, text);
                    }
                }

                /// <summary>
                /// Copies of the selection: blanks, the texts and the date groups.
                /// </summary>
                internal void method_0(out bool selectsBlanks, out Dictionary<string, string> selectedValues, out Dictionary<AutoFilterDateTimeGroupItem, AutoFilterDateTimeGroupItem> selectedDateGroups)
                {
                    selectsBlanks = this.blanks;
                    // This is a copy, so callers can change it without touching the filter.
                    // Passing the comparer keeps the copy case-insensitive.
                    selectedValues = new Dictionary<string, string>(this.values, StringComparer.OrdinalIgnoreCase);
                    selectedDateGroups = new Dictionary<AutoFilterDateTimeGroupItem, AutoFilterDateTimeGroupItem>(this.dateGroups);
                }

                internal override AutoFilterOperator GetOperator()
                {
                    return AutoFilterOperator.Values;
                }

                /// <summary>
                /// The texts, with "=" for blanks.
                /// </summary>
                internal override object GetValue()
                {
                    List<string> list = new List<string>(this.values.Keys);
                    if (this.blanks)
                    {
                        // This is the same marker the constructor accepts for blanks, so the value
                        // can be passed back to recreate the filter.
                        list.Add("=");
                    }
                    return list.ToArray();
                }

                internal AutoFilterDateTimeGroupItem[] GetDateGroups()
                {
                    if (this.dateGroups.Count == 0)
                    {
                        // When there are no groups this returns null, not an empty array.
                        return null;
                    }
                    AutoFilterDateTimeGroupItem[] groups = new AutoFilterDateTimeGroupItem[this.dateGroups.Count];
                    this.dateGroups.Keys.CopyTo(groups, 0);
                    return groups;
                }

                internal override bool IsMatch(int row, int column)
                {
                    // This overload carries no value, so only the blanks choice decides the match.
                    return this.blanks;
                }

                internal override bool IsMatch(int row, int column, CharBuffer text)
                {
                    // The match is against the cell's displayed text from GetCellText, not against
                    // the passed value.
                    return this.MatchesText(row, column);
                }

                internal override bool IsMatch(int row, int column, double number)
                {
                    // A number matches either by its displayed text or as a date within a selected
                    // group.
                    return this.MatchesText(row, column) || this.MatchesDate(row, column, number);
                }

                internal override bool IsMatch(int row, int column, bool logical)
                {
                    return this.MatchesText(row, column);
                }

                internal override bool IsMatch(int row, int column, ValueError error)
                {
                    return this.MatchesText(row, column);
                }

                private bool MatchesText(int row, int column)
                {
                    // The count check avoids fetching the cell text when only blanks or dates are
                    // selected.
                    return this.values.Count != 0 && this.values.ContainsKey(this.owner.parentFilter.worksheet.GetCellText(row, column));
                }

                /// <summary>
                /// A number shown as a date matches a date group that contains it.
                /// </summary>
                private bool MatchesDate(int row, int column, double number)
                {
                    if (this.dateGroups.Count == 0)
                    {
                        return false;
                    }
                    Worksheet2 sheet = this.owner.parentFilter.worksheet;
                    bool date1904 = sheet.parentWorkbook.Date1904;
                    // Only numbers that are valid serials in the workbook's date system and whose
                    // cell style passes FirstHasTime take part in date matching.
                    if (!DateHelper.IsValidSerial(number, date1904) || !sheet.GetCellStyle(row, column).FirstHasTime())
                    {
                        return false;
                    }
                    // The 1904 flag shifts the mapping, so the same serial gives different dates
                    // in the two date systems.
                    DateTime value = new DateTime(DateHelper.TicksFromSerial(number, date1904));
                    foreach (AutoFilterDateTimeGroupItem group in this.dateGroups.Keys)
                    {
                        // A group built from the cell's date at the same grouping must equal the
                        // selected item. Any coarsening to that grouping is left to
                        // AutoFilterDateTimeGroupItem.
                        if (group.Equals(new AutoFilterDateTimeGroupItem(group.DateTimeGrouping, value)))
                        {
                            return true;
                        }
                    }
                    return false;
                }

                internal override void WriteXml(ElementWriter2 writer)
                {
                    writer.WriteStartElement("filters");
                    writer.WriteTrueAttribute("blank", this.blanks);
                    foreach (string text in this.values.Keys)
                    {
                        writer.WriteStartElement("filter");
                        writer.WriteStringAttribute("val", text);
                        writer.CloseElement();
                    }
                    foreach (AutoFilterDateTimeGroupItem group in this.dateGroups.Keys)
                    {
                        DateTime value = group.DateTime;
                        AutoFilterDateTimeGrouping grouping = group.DateTimeGrouping;
                        writer.WriteStartElement("dateGroupItem");
                        writer.WriteIntAttribute("year", value.Year);
                        // These tests rely on the enum running Year < Month < ... < Second. For
                        // example, a Month grouping writes only year and month.
                        if (grouping >= AutoFilterDateTimeGrouping.Month)
                        {
                            writer.WriteIntAttribute("month", value.Month);
                        }
                        if (grouping >= AutoFilterDateTimeGrouping.Day)
                        {
                            writer.WriteIntAttribute("day", value.Day);
                        }
                        if (grouping >= AutoFilterDateTimeGrouping.Hour)
                        {
                            writer.WriteIntAttribute("hour", value.Hour);
                        }
                        if (grouping >= AutoFilterDateTimeGrouping.Minute)
                        {
                            writer.WriteIntAttribute("minute", value.Minute);
                        }
                        if (grouping >= AutoFilterDateTimeGrouping.Second)
                        {
                            writer.WriteIntAttribute("second", value.Second);
                        }
                        writer.WriteStringAttribute("dateTimeGrouping", GroupingNames[(int)grouping]);
                        writer.CloseElement();
                    }
                    writer.CloseElement();
                }

                internal void ReadXml(ElementReader reader)
                {
                    FiltersReader filters = new FiltersReader();
                    filters.Reader = reader;
                    filters.Model = this;
                    reader.ReadAttributes(filters.ReadAttribute);
                    reader.ReadChildren(filters.ReadChild);
                }

                /// <summary>
                /// Up to two texts, or one text and blanks, fit an AUTOFILTER record; longer lists
                /// and date groups need an AUTOFILTER12 record.
                /// </summary>
                internal override bool UsesFutureRecord()
                {
                    // For example, two texts give an AUTOFILTER record, while two texts plus
                    // blanks count as three and need AUTOFILTER12.
                    return this.values.Count + (this.blanks ? 1 : 0) > 2 || this.dateGroups.Count != 0;
                }

                /// <summary>
                /// Writes the texts as equality tests joined by Or. In an AUTOFILTER12 record each
                /// test goes into a continuation record; date groups are not kept in the binary
                /// format.
                /// </summary>
                internal override void WriteRecord(BiffRecordWriter writer)
                {
                    List<string> texts = new List<string>(this.values.Keys);
                    if (this.UsesFutureRecord())
                    {
                        // Blanks count as one more test. Each test gets its own continuation
                        // record.
                        int count = texts.Count + (this.blanks ? 1 : 0);
                        writer.WriteInt32(0);
                        writer.WriteInt32(0);
                        writer.WriteInt32(count);
                        writer.WriteInt32(0);
                        writer.WriteUInt16(8);
                        writer.WriteInt32(0);
                        writer.WriteUInt32(uint.MaxValue);
                        writer.WritePadding(16);
                        CellRange range = this.owner.parentFilter.filterRange;
                        for (int i = 0; i < count; i++)
                        {
                            writer.FinishRecord();
                            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Record087F);
                            writer.WriteShort(2175);
                            writer.WriteShort(1);
                            writer.WriteShort(range.Top());
                            writer.WriteShort(range.Bottom());
                            writer.WriteShort(range.FirstColumn());
                            writer.WriteShort(range.LastColumn());
                            // Indexes past the texts stand for the blanks test: it gets a null
                            // operand text and no string body.
                            string text = i < texts.Count ? texts[i] : null;
                            CustomFilterModel.WriteOperand(writer, (int)Top10Kind.Kind2, text);
                            if (text != null)
                            {
                                CustomFilterModel.WriteText(writer, text);
                            }
                        }
                        return;
                    }
                    if (this.blanks)
                    {
                        // A null entry marks blanks. It takes one of the two operand slots but
                        // gets no fSimple bit and no text.
                        texts.Add(null);
                    }
                    // wJoin Or, and fSimple for each plain text test.
                    int flags = 1;
                    for (int i = 0; i < texts.Count; i++)
                    {
                        if (texts[i] != null)
                        {
                            // The first test uses bit 2 and the second bit 3. For example, one
                            // text plus blanks gives 1 | 4 = 5, and two texts give 1 | 4 | 8 = 13.
                            flags |= 4 << i;
                        }
                    }
                    writer.WriteShort(flags);
                    // Both operands are always written. An unused slot gets kind 0 and no text.
                    for (int i = 0; i < 2; i++)
                    {
                        CustomFilterModel.WriteOperand(writer, i < texts.Count ? (int)Top10Kind.Kind2 : 0, i < texts.Count ? texts[i] : null);
                    }
                    // Text bodies follow both operands, in the same order as the operands.
                    for (int i = 0; i < texts.Count; i++)
                    {
                        if (texts[i] != null)
                        {
                            CustomFilterModel.WriteText(writer, texts[i]);
                        }
                    }
                }

                /// <summary>
                /// Reads the attributes and the filter and dateGroupItem children of a filters
                /// element.
                /// </summary>
                private sealed class FiltersReader
                {
                    public ElementReader Reader;

                    public CustomValuesModel Model;

                    private int[] parts;

                    private AutoFilterDateTimeGrouping grouping;

                    internal void ReadAttribute()
                    {
                        if (this.Reader.GetLocalName() == "blank")
                        {
                            this.Model.blanks = this.Reader.ReadBool();
                        }
                        else
                        {
                            this.Reader.SkipAttribute();
                        }
                    }

                    internal void ReadChild()
                    {
                        string name = this.Reader.GetLocalName();
                        if (name == "filter")
                        {
                            this.Reader.ReadAttributes(this.ReadFilterAttribute);
                        }
                        else if (name == "dateGroupItem")
                        {
                            // The parts are reset for each element so none carry over from the
                            // previous item. Year, month and day default to 1 so a coarse grouping
                            // that omits them still makes a valid DateTime.
                            this.parts = new int[] { 1, 1, 1, 0, 0, 0 };
                            this.grouping = AutoFilterDateTimeGrouping.Year;
                            this.Reader.ReadAttributes(this.ReadDateAttribute);
                            // The DateTime is built only after all attributes are read, so they
                            // may come in any order.
                            try
                            {
                                DateTime value = new DateTime(this.parts[0], this.parts[1], this.parts[2], this.parts[3], this.parts[4], this.parts[5]);
                                AutoFilterDateTimeGroupItem group = new AutoFilterDateTimeGroupItem(this.grouping, value);
                                this.Model.dateGroups[group] = group;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                // An impossible part, such as month 13, reports an error and drops
                                // only this item.
                                this.Reader.ReportError();
                            }
                        }
                        // This runs for every child, including unknown ones, to move the reader
                        // past it.
                        this.Reader.SkipElement();
                    }

                    private void ReadFilterAttribute()
                    {
                        if (this.Reader.GetLocalName() == "val")
                        {
                            this.Model.AddValue(this.Reader.ReadString());
                        }
                        else
                        {
                            this.Reader.SkipAttribute();
                        }
                    }

                    private void ReadDateAttribute()
                    {
                        string name = this.Reader.GetLocalName();
                        if (name == "dateTimeGrouping")
                        {
                            int index = Array.IndexOf(GroupingNames, this.Reader.ReadString());
                            if (index < 0)
                            {
                                this.Reader.ReportError();
                                // An unknown grouping name is reported and falls back to year.
                                index = 0;
                            }
                            this.grouping = (AutoFilterDateTimeGrouping)index;
                            return;
                        }
                        int part = Array.IndexOf(GroupingNames, name);
                        if (part >= 0)
                        {
                            this.parts[part] = this.Reader.ReadInt();
                        }
                        else
                        {
                            this.Reader.SkipAttribute();
                        }
                    }
                }
            }
        }
    }
}
