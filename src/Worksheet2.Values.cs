/*
 * Supplies the cell value objects handed out through the advanced cells interface, along with
 * shared string storage and helpers that read auto-filter XML. Errors and logicals are shared
 * singleton instances, and numbers are small wrappers around a double. Text values point at a slot
 * in a shared string table, and formula values pass every query through a range cursor into the
 * run store. Each shared string slot is a RefBounds entry that holds a byte offset, a character
 * count, a one- or two-byte encoding flag and a reference count. Acquire and release calls must
 * pair up, and the last release hands the bytes back to the table and drops any run fonts. The
 * filter readers handle one attribute or child element per call, dispatching recognised names and
 * skipping the rest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, SpreadsheetGear.IWorksheet, ITabStyle, SpreadsheetGear.ITab, SpreadsheetGear.IPrintable
{
    internal partial class ArrayFormulaLoader : SpreadsheetGear.IAutoFilter
    {
        internal partial class FilterColumn : SpreadsheetGear.IFilter
        {
            internal partial class DynamicFilter : AutoFilterCriteria
            {
                /// <summary>
                /// Maps a dynamic filter criterion to the attribute text written for it. Relative
                /// periods use camel-case words, whole quarters become Q1 to Q4 and whole months
                /// become M1 to M12, so AllDatesInPeriodMarch yields "M3". Any value not listed,
                /// including one cast from an out-of-range integer, yields the literal text "null"
                /// rather than a null reference.
                /// </summary>
                private static string ToXmlName(ElementWriter2 writer, SpreadsheetGear.DynamicFilterCriteria value)
                {
                    switch (value)
                    {
                        case SpreadsheetGear.DynamicFilterCriteria.Today:
                            return "today";
                        case SpreadsheetGear.DynamicFilterCriteria.Yesterday:
                            return "yesterday";
                        case SpreadsheetGear.DynamicFilterCriteria.Tomorrow:
                            return "tomorrow";
                        case SpreadsheetGear.DynamicFilterCriteria.ThisWeek:
                            return "thisWeek";
                        case SpreadsheetGear.DynamicFilterCriteria.LastWeek:
                            return "lastWeek";
                        case SpreadsheetGear.DynamicFilterCriteria.NextWeek:
                            return "nextWeek";
                        case SpreadsheetGear.DynamicFilterCriteria.ThisMonth:
                            return "thisMonth";
                        case SpreadsheetGear.DynamicFilterCriteria.LastMonth:
                            return "lastMonth";
                        case SpreadsheetGear.DynamicFilterCriteria.NextMonth:
                            return "nextMonth";
                        case SpreadsheetGear.DynamicFilterCriteria.ThisQuarter:
                            return "thisQuarter";
                        case SpreadsheetGear.DynamicFilterCriteria.LastQuarter:
                            return "lastQuarter";
                        case SpreadsheetGear.DynamicFilterCriteria.NextQuarter:
                            return "nextQuarter";
                        case SpreadsheetGear.DynamicFilterCriteria.ThisYear:
                            return "thisYear";
                        case SpreadsheetGear.DynamicFilterCriteria.LastYear:
                            return "lastYear";
                        case SpreadsheetGear.DynamicFilterCriteria.NextYear:
                            return "nextYear";
                        case SpreadsheetGear.DynamicFilterCriteria.YearToDate:
                            return "yearToDate";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodQuarter1:
                            return "Q1";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodQuarter2:
                            return "Q2";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodQuarter3:
                            return "Q3";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodQuarter4:
                            return "Q4";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodJanuary:
                            return "M1";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodFebruary:
                            return "M2";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodMarch:
                            return "M3";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodApril:
                            return "M4";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodMay:
                            return "M5";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodJune:
                            return "M6";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodJuly:
                            return "M7";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodAugust:
                            return "M8";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodSeptember:
                            return "M9";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodOctober:
                            return "M10";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodNovember:
                            return "M11";
                        case SpreadsheetGear.DynamicFilterCriteria.AllDatesInPeriodDecember:
                            return "M12";
                        case SpreadsheetGear.DynamicFilterCriteria.AboveAverage:
                            return "aboveAverage";
                        case SpreadsheetGear.DynamicFilterCriteria.BelowAverage:
                            return "belowAverage";
                        default:
                            return "null";
                    }
                }

                /// <summary>
                /// Holds the reader and the filter being filled. Both fields must be assigned
                /// before ReadAttributes is called, because it dereferences them directly.
                /// </summary>
                private sealed class DynamicFilterLoader
                {
                    public ElementReader Reader;

                    public DynamicFilter Filter;

                    internal void ReadAttributes()
                    {
                        string name = this.Reader.GetLocalName();
                        // Handles one attribute per call, matching names case-sensitively. "type"
                        // goes through ParseCriteria, "val" and "maxVal" set minValue and
                        // maxValue, and any other name goes to SkipAttribute.
                        if (name == "type")
                        {
                            // The raw attribute string is passed to ParseCriteria together with
                            // the reader, so the mapping from text back to a criterion lives there
                            // and not in this loader.
                            this.Filter.criteria = DynamicFilter.ParseCriteria(this.Reader, this.Reader.ReadString());
                        }
                        else if (name == "val")
                        {
                            // val and maxVal fill the lower and upper bounds independently, so a
                            // missing maxVal leaves maxValue at whatever it already held.
                            this.Filter.minValue = this.Reader.ReadDouble();
                        }
                        else if (name == "maxVal")
                        {
                            this.Filter.maxValue = this.Reader.ReadDouble();
                        }
                        else
                        {
                            this.Reader.SkipAttribute();
                        }
                    }
                }

                /// <summary>
                /// Members are numbered 0 to 4 in declaration order, so default(ParseState) is
                /// Empty.
                /// </summary>
                private enum ParseState
                {
                    Empty = 0,
                    Single = 1,
                    Range2 = 2,
                    Multiple = 3,
                    Other = 4
                }
            }

            /// <summary>
            /// List of filter columns that also serves as the library's IFilters collection. The
            /// explicit indexer returns the same element as the list indexer, typed as IFilter.
            /// </summary>
            internal class FilterColumnList : List<FilterColumn>, SpreadsheetGear.IFilters
            {
                internal FilterColumnList(int capacity)
                    : base(capacity)
                {
                }

                SpreadsheetGear.IFilter SpreadsheetGear.IFilters.this[int index]
                {
                    get
                    {
                        return base[index];
                    }
                }

                /// <summary>
                /// Calls method_17 on each column in list order. The count is read once before the
                /// loop, so columns appended during the pass are not visited.
                /// </summary>
                internal void ApplyAll()
                {
                    int count = this.Count;
                    for (int i = 0; i < count; i++)
                    {
                        base[i].method_17();
                    }
                }

                /// <summary>
                /// Calls method_18 with true on each column, again only over the count taken before
                /// the loop starts.
                /// </summary>
                internal void ResetAll()
                {
                    int count = this.Count;
                    for (int i = 0; i < count; i++)
                    {
                        base[i].method_18(true);
                    }
                }
            }

            /// <summary>
            /// Routes one child element of a filter column to the column method that reads it. The
            /// Reader and Column2 fields must be set before ReadChild is called.
            /// </summary>
            private sealed class FilterColumnReader
            {
                public ElementReader Reader;

                public FilterColumn Column2;

                /// <summary>
                /// Unlike the attribute readers, this one switches on the element name. Each
                /// recognised filter kind passes the same reader to a different column method.
                /// </summary>
                internal void ReadChild()
                {
                    string name = this.Reader.GetLocalName();
                    switch (name)
                    {
                        // Extension lists and icon filters both go to SkipElement without being
                        // read. Unknown elements go to SkipElement instead.
                        case "extLst":
                        case "iconFilter":
                            this.Reader.SkipElement();
                            return;
                        case "top10":
                            this.Column2.method_19(this.Reader);
                            return;
                        case "filters":
                            this.Column2.method_24(this.Reader);
                            return;
                        case "dynamicFilter":
                            this.Column2.method_21(this.Reader);
                            return;
                        case "colorFilter":
                            this.Column2.method_22(this.Reader);
                            return;
                        case "customFilters":
                            this.Column2.method_20(this.Reader);
                            return;
                        default:
                            this.Reader.SkipElement();
                            return;
                    }
                }
            }

            /// <summary>
            /// Member values step by 2 from 0 to 14, so bit 0 is clear in every one of them.
            /// </summary>
            internal enum FilterFlags
            {
                Flag0 = 0,
                Flag1 = 2,
                Flag2 = 4,
                Flag3 = 6,
                Flag4 = 8,
                Flag5 = 10,
                Flag6 = 12,
                Flag7 = 14
            }

            /// <summary>
            /// Numbering starts at 1, so a zero-initialised field of this type equals none of the
            /// named members.
            /// </summary>
            internal enum Top10Kind
            {
                Kind1 = 1,
                Kind2 = 2,
                Kind3 = 3,
                Kind4 = 4,
                Kind5 = 5,
                Kind6 = 6
            }

            /// <summary>
            /// Also numbered from 1, so default(DateGroup) matches no named group.
            /// </summary>
            internal enum DateGroup
            {
                Group1 = 1,
                Group2 = 2,
                Group3 = 3,
                Group4 = 4,
                Group5 = 5,
                Group6 = 6
            }
        }

        /// <summary>
        /// Collects a filter column's attributes into public fields for the caller to read
        /// afterwards. A field keeps its default of 0 or false when its attribute is absent.
        /// </summary>
        private sealed class ColumnFilterReader
        {
            public ElementReader Reader;

            public int ColumnId;

            public bool HiddenButton;

            public bool ShowButton;

            internal void ReadAttributes()
            {
                // Same one-attribute-per-call pattern as the dynamic filter loader; unrecognized
                // names go to SkipAttribute.
                string name = this.Reader.GetLocalName();
                if (name == "colId")
                {
                    // colId is read as unsigned and cast to int, so in the default unchecked
                    // context a value above int.MaxValue would be stored as a negative number.
                    this.ColumnId = (int)this.Reader.ReadUInt();
                }
                else if (name == "hiddenButton")
                {
                    this.HiddenButton = this.Reader.ReadBool();
                }
                else if (name == "showButton")
                {
                    this.ShowButton = this.Reader.ReadBool();
                }
                else
                {
                    this.Reader.SkipAttribute();
                }
            }
        }
    }

    /// <summary>
    /// Error cell value. The type is sealed and its constructor is private, so the seven instances
    /// created in the static constructor are the only ones. Two error values are therefore the same
    /// kind exactly when they are the same reference.
    /// </summary>
    internal sealed class ErrorValue : SpreadsheetGear.Advanced.Cells.IValue
    {
        internal static readonly Worksheet2.ErrorValue[] ErrorValues;

        internal static readonly Worksheet2.ErrorValue ErrorNull;

        internal static readonly Worksheet2.ErrorValue ErrorDiv0;

        internal static readonly Worksheet2.ErrorValue ErrorValueKind;

        internal static readonly Worksheet2.ErrorValue ErrorRef;

        internal static readonly Worksheet2.ErrorValue ErrorName;

        internal static readonly Worksheet2.ErrorValue ErrorNum;

        internal static readonly Worksheet2.ErrorValue ErrorNA;

        private SpreadsheetGear.ValueError error;

        SpreadsheetGear.ValueError SpreadsheetGear.Advanced.Cells.IValue.Error
        {
            get
            {
                return error;
            }
        }

        string SpreadsheetGear.Advanced.Cells.IValue.Formula
        {
            get
            {
                return null;
            }
        }

        bool SpreadsheetGear.Advanced.Cells.IValue.HasFormula
        {
            get
            {
                return false;
            }
        }

        bool SpreadsheetGear.Advanced.Cells.IValue.Logical
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Kinds that are not numbers report NaN here rather than 0, so callers must check Type
        /// before using Number.
        /// </summary>
        double SpreadsheetGear.Advanced.Cells.IValue.Number
        {
            get
            {
                return double.NaN;
            }
        }

        string SpreadsheetGear.Advanced.Cells.IValue.Text
        {
            get
            {
                return null;
            }
        }

        SpreadsheetGear.Advanced.Cells.ValueType SpreadsheetGear.Advanced.Cells.IValue.Type
        {
            get
            {
                return SpreadsheetGear.Advanced.Cells.ValueType.Error;
            }
        }

        /// <summary>
        /// Clears the builder instead of appending to it, so a caller that reuses one builder
        /// across cells never sees text left over from a previous value.
        /// </summary>
        void SpreadsheetGear.Advanced.Cells.IValue.GetFormula(System.Text.StringBuilder builder)
        {
            builder.Length = 0;
        }

        void SpreadsheetGear.Advanced.Cells.IValue.GetText(System.Text.StringBuilder builder)
        {
            builder.Length = 0;
        }

        /// <summary>
        /// Indexes ErrorValues by the enum's integer value, so each error kind's number must match
        /// its position in the array. A value whose number is 0 gets the null entry, and a value
        /// outside 0 to 7 throws IndexOutOfRangeException.
        /// </summary>
        internal static Worksheet2.ErrorValue FromError(SpreadsheetGear.ValueError value)
        {
            return ErrorValues[(int)value];
        }

        private ErrorValue(SpreadsheetGear.ValueError value)
        {
            error = value;
        }

        /// <summary>
        /// Each named field is assigned inside the array initializer, so the fields and the lookup
        /// table share the same instances.
        /// </summary>
        static ErrorValue()
        {
            ErrorValues = new Worksheet2.ErrorValue[]
			{
				null,
				ErrorNull = new Worksheet2.ErrorValue(SpreadsheetGear.ValueError.Null),
				ErrorDiv0 = new Worksheet2.ErrorValue(SpreadsheetGear.ValueError.Div0),
				ErrorValueKind = new Worksheet2.ErrorValue(SpreadsheetGear.ValueError.Value),
				ErrorRef = new Worksheet2.ErrorValue(SpreadsheetGear.ValueError.Ref),
				ErrorName = new Worksheet2.ErrorValue(SpreadsheetGear.ValueError.Name),
				ErrorNum = new Worksheet2.ErrorValue(SpreadsheetGear.ValueError.Num),
				ErrorNA = new Worksheet2.ErrorValue(SpreadsheetGear.ValueError.NA)
			};
        }
    }

    /// <summary>
    /// Formula cell value that stores no result of its own. Every query indexes the cursor's
    /// method_50 array at method_53 and passes the cursor by reference to that entry, so answers
    /// come from the run store's current contents.
    /// </summary>
    internal sealed class FormulaValue : SpreadsheetGear.Advanced.Cells.IValue
    {
        private RunStore.RangeCursor cursor;

        SpreadsheetGear.ValueError SpreadsheetGear.Advanced.Cells.IValue.Error
        {
            get
            {
                return this.cursor.method_50()[this.cursor.method_53()].GetError(ref this.cursor);
            }
        }

        string SpreadsheetGear.Advanced.Cells.IValue.Formula
        {
            get
            {
                return this.cursor.method_50()[this.cursor.method_53()].GetFormula(ref this.cursor);
            }
        }

        bool SpreadsheetGear.Advanced.Cells.IValue.HasFormula
        {
            get
            {
                return true;
            }
        }

        bool SpreadsheetGear.Advanced.Cells.IValue.Logical
        {
            get
            {
                return this.cursor.method_50()[this.cursor.method_53()].GetLogical(ref this.cursor);
            }
        }

        double SpreadsheetGear.Advanced.Cells.IValue.Number
        {
            get
            {
                return this.cursor.method_50()[this.cursor.method_53()].GetNumber(ref this.cursor);
            }
        }

        string SpreadsheetGear.Advanced.Cells.IValue.Text
        {
            get
            {
                return this.cursor.method_50()[this.cursor.method_53()].GetTextValue(ref this.cursor);
            }
        }

        SpreadsheetGear.Advanced.Cells.ValueType SpreadsheetGear.Advanced.Cells.IValue.Type
        {
            get
            {
                // Type is the only query that passes cursor results, method_63 and method_55, by
                // value instead of passing the cursor itself.
                return this.cursor.method_50()[this.cursor.method_53()].GetValueType(this.cursor.method_63(), this.cursor.method_55());
            }
        }

        void SpreadsheetGear.Advanced.Cells.IValue.GetFormula(System.Text.StringBuilder builder)
        {
            this.cursor.method_50()[this.cursor.method_53()].GetFormulaInto(ref this.cursor, builder);
        }

        void SpreadsheetGear.Advanced.Cells.IValue.GetText(System.Text.StringBuilder builder)
        {
            this.cursor.method_50()[this.cursor.method_53()].GetTextInto(ref this.cursor, builder, this.cursor.method_55());
        }

        /// <summary>
        /// Two formula values are equal when their cursors agree on both method_54 and method_55.
        /// The store objects themselves are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            Worksheet2.FormulaValue other = obj as Worksheet2.FormulaValue;
            return other != null && this.cursor.method_54() == other.cursor.method_54() && this.cursor.method_55() == other.cursor.method_55();
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Builds a cursor over the given store at the given index, and every later query goes
        /// through this cursor.
        /// </summary>
        internal FormulaValue(RunStore store, int index)
        {
            this.cursor = new RunStore.RangeCursor(store, index);
        }
    }

    /// <summary>
    /// Logical cell value. The type is sealed and its constructor is private, so TrueValue and
    /// FalseValue are the only instances and Of always returns one of them.
    /// </summary>
    internal sealed class LogicalValue : SpreadsheetGear.Advanced.Cells.IValue
    {
        private bool logical;

        SpreadsheetGear.ValueError SpreadsheetGear.Advanced.Cells.IValue.Error
        {
            get
            {
                return SpreadsheetGear.ValueError.None;
            }
        }
        string SpreadsheetGear.Advanced.Cells.IValue.Formula
        {
            get
            {
                return null;
            }
        }

        bool SpreadsheetGear.Advanced.Cells.IValue.HasFormula
        {
            get
            {
                return false;
            }
        }

        bool SpreadsheetGear.Advanced.Cells.IValue.Logical
        {
            get
            {
                return this.logical;
            }
        }

        double SpreadsheetGear.Advanced.Cells.IValue.Number
        {
            get
            {
                return double.NaN;
            }
        }

        string SpreadsheetGear.Advanced.Cells.IValue.Text
        {
            get
            {
                return null;
            }
        }

        SpreadsheetGear.Advanced.Cells.ValueType SpreadsheetGear.Advanced.Cells.IValue.Type
        {
            get
            {
                return SpreadsheetGear.Advanced.Cells.ValueType.Logical;
            }
        }

        void SpreadsheetGear.Advanced.Cells.IValue.GetFormula(StringBuilder builder)
        {
            builder.Length = 0;
        }

        void SpreadsheetGear.Advanced.Cells.IValue.GetText(StringBuilder builder)
        {
            builder.Length = 0;
        }

        private LogicalValue(bool value)
        {
            this.logical = value;
        }

        /// <summary>
        /// false maps to FalseValue and true maps to TrueValue. Because the instances are shared,
        /// logical values can be compared by reference.
        /// </summary>
        internal static Worksheet2.LogicalValue Of(bool value)
        {
            if (!value)
            {
                return LogicalValue.FalseValue;
            }
            return LogicalValue.TrueValue;
        }

        /// <summary>
        /// Static field initializers run before Of can be called, so Of never returns null.
        /// </summary>
        private static readonly Worksheet2.LogicalValue TrueValue = new Worksheet2.LogicalValue(true);

        private static readonly Worksheet2.LogicalValue FalseValue = new Worksheet2.LogicalValue(false);
    }

    /// <summary>
    /// Number cell value holding one double. Unlike logicals and errors, a new instance is created
    /// for each value.
    /// </summary>
    internal sealed class NumberValue : SpreadsheetGear.Advanced.Cells.IValue
    {
        private double number;

        SpreadsheetGear.ValueError SpreadsheetGear.Advanced.Cells.IValue.Error
        {
            get
            {
                return SpreadsheetGear.ValueError.None;
            }
        }

        string SpreadsheetGear.Advanced.Cells.IValue.Formula
        {
            get
            {
                return null;
            }
        }

        bool SpreadsheetGear.Advanced.Cells.IValue.HasFormula
        {
            get
            {
                return false;
            }
        }

        bool SpreadsheetGear.Advanced.Cells.IValue.Logical
        {
            get
            {
                return false;
            }
        }

        double SpreadsheetGear.Advanced.Cells.IValue.Number
        {
            get
            {
                return this.number;
            }
        }

        string SpreadsheetGear.Advanced.Cells.IValue.Text
        {
            get
            {
                return null;
            }
        }

        SpreadsheetGear.Advanced.Cells.ValueType SpreadsheetGear.Advanced.Cells.IValue.Type
        {
            get
            {
                return SpreadsheetGear.Advanced.Cells.ValueType.Number;
            }
        }

        void SpreadsheetGear.Advanced.Cells.IValue.GetFormula(StringBuilder builder)
        {
            builder.Length = 0;
        }

        void SpreadsheetGear.Advanced.Cells.IValue.GetText(StringBuilder builder)
        {
            builder.Length = 0;
        }

        /// <summary>
        /// Equality uses the double == operator. Two values holding NaN therefore compare unequal,
        /// while 0.0 and -0.0 compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Worksheet2.NumberValue other = obj as Worksheet2.NumberValue;
            return other != null && this.number == other.number;
        }

        public override int GetHashCode()
        {
            return Hashing.MixDouble(1, ref this.number);
        }

        internal NumberValue(double value)
        {
            this.number = value;
        }
    }

    /// <summary>
    /// Text cell value that keeps only a reference to a shared string table slot. The characters
    /// stay in the table's byte store and are decoded on each request.
    /// </summary>
    internal sealed class TextValue : SpreadsheetGear.Advanced.Cells.IValue
    {
        private RunStore.CellFormat format;

        SpreadsheetGear.ValueError SpreadsheetGear.Advanced.Cells.IValue.Error
        {
            get
            {
                return SpreadsheetGear.ValueError.None;
            }
        }

        string SpreadsheetGear.Advanced.Cells.IValue.Formula
        {
            get
            {
                return null;
            }
        }

        bool SpreadsheetGear.Advanced.Cells.IValue.HasFormula
        {
            get
            {
                return false;
            }
        }

        bool SpreadsheetGear.Advanced.Cells.IValue.Logical
        {
            get
            {
                return false;
            }
        }
        double SpreadsheetGear.Advanced.Cells.IValue.Number
        {
            get
            {
                return double.NaN;
            }
        }

        string SpreadsheetGear.Advanced.Cells.IValue.Text
        {
            get
            {
                // Looks up the RefBounds entry at this value's slot index and decodes it into a
                // new string through the workbook's scratch buffer.
                return this.format.GetTable().GetSlots()[this.format.GetEntryIndex()].GetString(this.format.GetTable());
            }
        }

        SpreadsheetGear.Advanced.Cells.ValueType SpreadsheetGear.Advanced.Cells.IValue.Type
        {
            get
            {
                return SpreadsheetGear.Advanced.Cells.ValueType.Text;
            }
        }

        void SpreadsheetGear.Advanced.Cells.IValue.GetFormula(StringBuilder builder)
        {
            builder.Length = 0;
        }

        void SpreadsheetGear.Advanced.Cells.IValue.GetText(StringBuilder builder)
        {
            // Unlike Text, this writes the characters straight into the caller's builder and
            // resizes the builder to the string length, so no intermediate string is created.
            this.format.GetTable().GetSlots()[this.format.GetEntryIndex()].CopyTo(this.format.GetTable(), builder);
        }

        [SpecialName]
        internal Worksheet2.RefBounds[] GetRuns()
        {
            // Returns the format's entries array, typed as the same RefBounds struct that
            // describes text slots.
            return this.format.GetEntries();
        }

        [SpecialName]
        internal RunStore.CellFormat GetTextRef()
        {
            return this.format;
        }

        [SpecialName]
        internal int GetStringIndex()
        {
            return this.format.GetEntryIndex();
        }

        [SpecialName]
        internal SharedStringTable GetTable()
        {
            return this.format.GetTable();
        }

        /// <summary>
        /// Binds the value to one table slot. The index must already name a valid slot in that
        /// table, because every read indexes the slot array directly.
        /// </summary>
        internal TextValue(SharedStringTable table, int index)
        {
            this.format.Assign(table, index);
        }
    }

    /// <summary>
    /// Row and column pair used as a key in keyed sets. Equality is by value through
    /// IsEquivalentTo, and the hash packs both coordinates into one int.
    /// </summary>
    internal class CellAddress : IdentifiedObject, IKeyedSet<Worksheet2.CellAddress>
    {
        /// <summary>
        /// Set of addresses that is searched by coordinates without allocating. Get rewrites a
        /// single stored probe key and uses it as the index, so each call overwrites the probe left
        /// by the previous call.
        /// </summary>
        internal class AddressCache : BucketSetBase<Worksheet2.CellAddress>.BucketSet
        {
            private Worksheet2.CellAddress lookupKey = new Worksheet2.CellAddress();

            internal AddressCache()
                : base(7)
            {
            }

            internal Worksheet2.CellAddress Get(int row, int column)
            {
                this.lookupKey.Set(row, column);
                return this[this.lookupKey];
            }
        }

        private int Row;

        /// <summary>
        /// The column is kept as a short, and Set truncates larger column numbers with an unchecked
        /// cast. For example, 40000 would be stored as -25536.
        /// </summary>
        private short Column3;

        [SpecialName]
        internal int GetRow()
        {
            return this.Row;
        }

        [SpecialName]
        internal int GetColumn()
        {
            return this.Column3;
        }

        internal CellAddress()
        {
        }

        internal CellAddress(int row, int column)
        {
            this.Set(row, column);
        }

        public override int GetHashCode()
        {
            // Packs column and row into one int. For example, column 2 and row 5 give 2 *
            // RowBoundary + 5. Distinct cells get distinct hashes as long as the row stays below
            // RowBoundary.
            return this.Column3 * SpreadsheetLimits.RowBoundary + this.Row;
        }

        /// <summary>
        /// Compares coordinates only. other must not be null, because its fields are read directly.
        /// </summary>
        public bool IsEquivalentTo(Worksheet2.CellAddress other)
        {
            return this.Row == other.Row && this.Column3 == other.Column3;
        }

        internal void Set(int row, int column)
        {
            this.Row = row;
            this.Column3 = (short)column;
        }
    }

    /// <summary>
    /// Address that also carries two ReferenceState values, one primary and one secondary, which
    /// are adjusted only through AddRange.
    /// </summary>
    internal class CellRecord : Worksheet2.CellAddress
    {
        private ReferenceState primaryState;

        private ReferenceState secondaryState;

        [SpecialName]
        internal ReferenceState GetPrimaryRange()
        {
            return this.primaryState;
        }

        [SpecialName]
        internal ReferenceState GetSecondaryRange()
        {
            return this.secondaryState;
        }

        internal CellRecord(int row, int column)
            : base(row, column)
        {
        }

        internal void AddRange(WorkbookContext context, ReferenceState state, bool primary)
        {
            // State changes only when context.enabledFlag is set; otherwise the call is ignored. The
            // primary flag picks which of the two states is adjusted.
            if (context.enabledFlag)
            {
                if (primary)
                {
                    this.primaryState.SubtractElapsed(state);
                    return;
                }
                this.secondaryState.SubtractElapsed(state);
            }
        }
    }

    [DefaultMember("Item")]
    internal partial struct RefBounds
    {
        /// <summary>
        /// Number of references to this slot. AcquireFor, AcquireOn and AddRef raise it, Release
        /// and ReleaseAndNotify lower it, and the slot is torn down when it reaches zero.
        /// </summary>
        internal uint LockCount;

        internal int int_0;

        /// <summary>
        /// Byte offset of the first character in the table's byte table. The release methods reset
        /// it to 0 once the bytes have been passed to StoreValue.
        /// </summary>
        internal int DataOffset;

        /// <summary>
        /// Number of characters, not bytes. Because it is a ushort, one slot holds at most 65535
        /// characters.
        /// </summary>
        private ushort Length;

        /// <summary>
        /// When true, each character takes one byte, so only codes 0 to 255 fit. When false, each
        /// character takes two bytes, low byte first.
        /// </summary>
        internal bool IsCompact;

        /// <summary>
        /// Marks that the table holds extra text runs for this slot. The runs are fetched by slot
        /// index on the first acquire, on the last release and when a hash is computed.
        /// </summary>
        internal bool HasDependents;

        [SpecialName]
        internal char GetChar(SharedStringTable table, int index)
        {
            // Example: with DataOffset 10, index 3 reads byte 13 when compact. Otherwise it
            // combines bytes 16 and 17 as low | high << 8, so the bytes 0x41 and 0x00 give 'A'.
            if (this.IsCompact)
            {
                return (char)table.GetByteTable()[this.DataOffset + index];
            }
            return (char)(table.GetByteTable()[this.DataOffset + index * 2] | table.GetByteTable()[this.DataOffset + index * 2 + 1] << 8);
        }

        [SpecialName]
        internal int GetLength()
        {
            return this.Length;
        }

        /// <summary>
        /// Returns 1 for the empty string and 0 otherwise, the complement of GetNonEmpty.
        /// </summary>
        internal int GetEmptyCount()
        {
            if (this.GetLength() != 0)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Takes a reference on behalf of a cell in the given row. On the first reference (count 0)
        /// to a slot with runs, method_17 is called on each run's font, and then the count is
        /// raised. When the store has a calculator sheet, that row's unused flag is cleared for the
        /// store's version. A null table makes the whole call do nothing, including the count
        /// increase.
        /// </summary>
        internal void AcquireFor(RunStore store, int row, int slot)
        {
            SharedStringTable table = store.workbook.SharedStrings;
            if (table != null)
            {
                if (this.LockCount == 0u && this.HasDependents)
                {
                    CharBuffer.TextRun[] array = table.GetExtraRuns(slot);
                    for (int i = 0; i < array.Length; i++)
                    {
                        array[i].Font().method_17();
                    }
                }
                this.LockCount += 1u;
                Worksheet2 sheet = store.calculator;
                if (sheet != null)
                {
                    sheet.ClearUnusedFlag(row, store.version);
                }
            }
        }

        /// <summary>
        /// Same first-reference font handling as AcquireFor, but against a table passed in directly
        /// and with no row bookkeeping.
        /// </summary>
        internal void AcquireOn(SharedStringTable table, int slot)
        {
            if (this.LockCount == 0u && this.HasDependents)
            {
                CharBuffer.TextRun[] array = table.GetExtraRuns(slot);
                for (int i = 0; i < array.Length; i++)
                {
                    array[i].Font().method_17();
                }
            }
            this.LockCount += 1u;
        }

        /// <summary>
        /// Raises the count without the first-reference font step that both Acquire methods
        /// perform.
        /// </summary>
        internal void AddRef()
        {
            this.LockCount += 1u;
        }

        /// <summary>
        /// Returns 1 for non-empty text and 0 for empty text.
        /// </summary>
        internal int GetNonEmpty(ref CalcEngine.EvalState state)
        {
            if (this.Length != 0)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Decodes this text into the state's scratch buffer and asks the workbook calculator to
        /// compare other against it. The result is negated to put it in this-versus-other order, so
        /// a positive calculator result becomes negative.
        /// </summary>
        internal int Compare(SharedStringTable table, ref CalcEngine.EvalState state, ref CharBuffer other)
        {
            this.LoadInto(table, ref state.struct98_0);
            return -state.GetWorkbookCalculator().Compare(ref other, ref state.struct98_0);
        }

        /// <summary>
        /// Pushes an evaluation level to get a fresh result writer, decodes this text into it, and
        /// lets the node compare its own value against it. The sign is flipped as in Compare, and
        /// the level is popped before returning so that every push is matched by a pop.
        /// </summary>
        internal int CompareWithCalc(SharedStringTable table, ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter writer = state.CurrentNode2();
            this.LoadInto(table, ref writer.struct98_0);
            int result = -node.ReadValueInto(ref state, ref writer.struct98_0);
            state.PopLevel();
            return result;
        }

        /// <summary>
        /// Returns -1 whatever logical value is passed.
        /// </summary>
        internal int CompareLess(ref CalcEngine.EvalState state, bool value)
        {
            return -1;
        }

        /// <summary>
        /// Returns 1 whatever number is passed.
        /// </summary>
        internal int CompareGreater(ref CalcEngine.EvalState state, ref double value)
        {
            return 1;
        }

        internal int GetPriority(ref CalcEngine.EvalState state)
        {
            return 1;
        }

        /// <summary>
        /// Same push, load, compare and pop pattern as CompareWithCalc, except that the other
        /// cell's result writer does the string comparison.
        /// </summary>
        internal int CompareToCell(SharedStringTable table, ref CalcEngine.EvalState state, FormulaNodes.ResultWriter other)
        {
            state.PushLevel();
            FormulaNodes.ResultWriter writer = state.CurrentNode2();
            this.LoadInto(table, ref writer.struct98_0);
            int result = -other.CompareStringTo(ref state, ref writer.struct98_0);
            state.PopLevel();
            return result;
        }

        /// <summary>
        /// Writes an empty entry only when the current iteration counts all values. Otherwise
        /// nothing is recorded for this text.
        /// </summary>
        internal void RemoveFlag(ref CalcEngine.EvalState state)
        {
            if (state.Iteration.CountsAllValues())
            {
                state.WriteEmpty();
            }
        }

        /// <summary>
        /// Passes the pattern's storage from index 1 to Length + 1, matching the one-based layout
        /// of CharBuffer storage. This text is described by its byte offset, a character range of 0
        /// to Length and the compact flag, so the calculator reads it in place without decoding it.
        /// </summary>
        internal bool MatchesRange(SharedStringTable table, ref CalcEngine.EvalState state, ref CharBuffer pattern, CalculationSettings.CompareMode mode)
        {
            return state.GetWorkbookCalculator().Matches(pattern.GetStorage(), 1, pattern.Length() + 1, table.GetByteTable(), this.DataOffset, 0, this.GetLength(), mode, this.IsCompact);
        }

        internal bool MatchesKey(ref CalcEngine.EvalState state, ref CharBuffer key, SharedStringTable table)
        {
            // Length is checked first, so the byte comparison runs only for strings of equal
            // length. The compact flag picks the one-byte or two-byte comparison.
            return key.Length() == this.Length && (this.IsCompact ? state.GetWorkbookCalculator().EqualsCompact(ref key, table.GetByteTable(), this.DataOffset) : state.GetWorkbookCalculator().EqualsWide(ref key, table.GetByteTable(), this.DataOffset));
        }

        /// <summary>
        /// IsTrue and GetNumber both decode the text into the state's scratch buffer and let the
        /// state convert it, so the conversion rules live in the evaluation state.
        /// </summary>
        internal bool IsTrue(SharedStringTable table, ref CalcEngine.EvalState state)
        {
            this.LoadInto(table, ref state.struct98_0);
            return state.TryGetBool(ref state.struct98_0);
        }

        internal double GetNumber(SharedStringTable table, ref CalcEngine.EvalState state)
        {
            this.LoadInto(table, ref state.struct98_0);
            return state.GetNumericValue(ref state.struct98_0);
        }

        internal void Load(SharedStringTable table, ref CharBuffer buffer)
        {
            this.LoadInto(table, ref buffer);
        }

        /// <summary>
        /// Decodes the text into the state's buffer and stores it in the result slot as a text
        /// value, together with the state's current formula.
        /// </summary>
        internal void Store(SharedStringTable table, ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
        {
            this.LoadInto(table, ref state.struct98_0);
            slot.SetTextValue(state.get_Formula(), ref state.struct98_0);
        }

        /// <summary>
        /// method_45 is called on the sink before its buffer is overwritten with this text. WriteTo
        /// below performs the same two steps.
        /// </summary>
        internal void ApplyTo(SharedStringTable table, FormulaNodes.ResultSink sink)
        {
            sink.method_45();
            this.LoadInto(table, ref sink.struct98_0);
        }

        internal FormulaNodes.ArgumentKind GetValueKind(ref CalcEngine.EvalState state)
        {
            return FormulaNodes.ArgumentKind.Name2;
        }

        /// <summary>
        /// Text gives no number here. number is set to 0, and when the state has an error state the
        /// error is set to Value.
        /// </summary>
        internal void GetNumberOrError(ref CalcEngine.EvalState state, ref double number)
        {
            number = 0.0;
            if (state.HasErrorState)
            {
                state.set_Error(SpreadsheetGear.ValueError.Value);
            }
        }

        /// <summary>
        /// Builds a new string through the workbook's shared scratch buffer, sized to Length and
        /// filled from index 1 as CharBuffer storage expects. The buffer is overwritten on every
        /// call, so only the returned string survives.
        /// </summary>
        internal string GetString(SharedStringTable table)
        {
            byte[] array = table.GetByteTable();
            table.GetWorkbook().scratchBuffer.method_16(this.Length);
            char[] array2 = table.GetWorkbook().scratchBuffer.method_9();
            if (this.IsCompact)
            {
                for (int i = 0; i < this.Length; i++)
                {
                    array2[i + 1] = (char)array[this.DataOffset + i];
                }
            }
            else
            {
                for (int j = 0; j < this.Length; j++)
                {
                    array2[j + 1] = (char)(array[this.DataOffset + j * 2] | array[this.DataOffset + j * 2 + 1] << 8);
                }
            }
            return table.GetWorkbook().scratchBuffer.ToString();
        }

        /// <summary>
        /// Writes from index 0 because StringBuilder is zero-based, unlike CharBuffer. Setting
        /// Length first both truncates longer content and pads shorter content before the
        /// characters are overwritten.
        /// </summary>
        internal void CopyTo(SharedStringTable table, StringBuilder builder)
        {
            builder.Length = this.Length;
            byte[] array = table.GetByteTable();
            if (this.IsCompact)
            {
                for (int i = 0; i < this.Length; i++)
                {
                    builder[i] = (char)array[this.DataOffset + i];
                }
                return;
            }
            for (int j = 0; j < this.Length; j++)
            {
                builder[j] = (char)(array[this.DataOffset + j * 2] | array[this.DataOffset + j * 2 + 1] << 8);
            }
        }

        /// <summary>
        /// Replaces the buffer's contents. The buffer length is set to this text's length, and
        /// characters fill storage indices 1 to Length, leaving index 0 untouched.
        /// </summary>
        internal void LoadInto(SharedStringTable table, ref CharBuffer buffer)
        {
            buffer.SetLength(this.Length);
            char[] array = buffer.GetStorage();
            byte[] array2 = table.GetByteTable();
            if (this.IsCompact)
            {
                for (int i = 0; i < this.Length; i++)
                {
                    array[i + 1] = (char)array2[this.DataOffset + i];
                }
                return;
            }
            for (int j = 0; j < this.Length; j++)
            {
                array[j + 1] = (char)(array2[this.DataOffset + j * 2] | array2[this.DataOffset + j * 2 + 1] << 8);
            }
        }

        /// <summary>
        /// Adds this text after what the buffer already holds. Example: a buffer of length 3 plus a
        /// 2-character slot becomes length 5, with the new characters at storage indices 4 and 5,
        /// because the first character lives at index 1.
        /// </summary>
        internal void AppendTo(SharedStringTable table, ref CharBuffer buffer)
        {
            int num = buffer.Length();
            buffer.SetLength(num + this.Length);
            char[] array = buffer.GetStorage();
            byte[] array2 = table.GetByteTable();
            num++;
            if (this.IsCompact)
            {
                for (int i = 0; i < this.Length; i++)
                {
                    array[num + i] = (char)array2[this.DataOffset + i];
                }
                return;
            }
            for (int j = 0; j < this.Length; j++)
            {
                array[num + j] = (char)(array2[this.DataOffset + j * 2] | array2[this.DataOffset + j * 2 + 1] << 8);
            }
        }

        /// <summary>
        /// Decodes into the context's scratch buffer and returns a string copy, so the returned
        /// object stays valid after the buffer is reused.
        /// </summary>
        internal object GetValueObject(SharedStringTable table, WorkbookContext context)
        {
            this.LoadInto(table, ref context.scratchBuffer);
            return context.scratchBuffer.ToString();
        }

        internal void WriteTo(SharedStringTable table, FormulaNodes.ResultSink sink)
        {
            sink.method_45();
            this.LoadInto(table, ref sink.struct98_0);
        }

        /// <summary>
        /// Compact text is hashed byte by byte and wide text as 16-bit units, over Length units in
        /// both cases. When runs exist, their hash is mixed in, so the same characters with
        /// different runs can hash differently.
        /// </summary>
        internal int ComputeHash(SharedStringTable table, int slot)
        {
            int num;
            if (this.IsCompact)
            {
                num = Hashing.HashByteRangeMixed(table.GetByteTable(), this.DataOffset, this.Length);
            }
            else
            {
                num = Hashing.HashUInt16Range(table.GetByteTable(), this.DataOffset, this.Length);
            }
            if (this.HasDependents)
            {
                num = Hashing.Mix2(num, CharBuffer.TextRun.DependentHasher.Hash(table.GetExtraRuns(slot)));
            }
            return num;
        }

        /// <summary>
        /// Computes the hash from an already decoded buffer plus optional runs. A null runs array
        /// leaves just the buffer's own hash.
        /// </summary>
        internal static int ComputeHashCode(ref CharBuffer buffer, CharBuffer.TextRun[] runs)
        {
            int num = buffer.GetHashCode();
            if (runs != null)
            {
                num = Hashing.Mix2(num, CharBuffer.TextRun.DependentHasher.Hash(runs));
            }
            return num;
        }

        /// <summary>
        /// Drops one reference, so each call should pair with an earlier acquire or AddRef. At zero
        /// the slot is removed and its bytes are passed to StoreValue with their byte size: a
        /// 5-character wide string gives 10, a compact one gives 5. DataOffset is then reset before
        /// any runs are handled.
        /// </summary>
        internal void Release(SharedStringTable table, int slot)
        {
            uint num = this.LockCount - 1u;
            this.LockCount = num;
            if (num == 0u)
            {
                table.RemoveSlot(slot);
                if (this.Length != 0)
                {
                    table.StoreValue(this.DataOffset, this.IsCompact ? this.Length : (this.Length * 2));
                    this.DataOffset = 0;
                }
                if (this.HasDependents)
                {
                    // The run list must be fetched before RemoveExtraRuns drops it from the table.
                    // Each run then gets Drop, the counterpart of the method_17 call made
                    // when the first reference was taken.
                    CharBuffer.TextRun[] array = table.GetExtraRuns(slot);
                    table.RemoveExtraRuns(slot);
                    for (int i = 0; i < array.Length; i++)
                    {
                        array[i].Font().Drop();
                    }
                }
            }
        }

        /// <summary>
        /// Release variant that gets the table from the store's workbook and does nothing when the
        /// table is null. At zero it handles the runs before passing the bytes to StoreValue.
        /// Whether or not the count reached zero, it then clears the row's unused flag for any row
        /// of 0 or above, so a negative row skips the row bookkeeping.
        /// </summary>
        internal void ReleaseAndNotify(RunStore store, int row, int slot)
        {
            WorksheetBase workbook = store.workbook;
            SharedStringTable table = workbook.SharedStrings;
            if (table != null)
            {
                uint num = this.LockCount - 1u;
                this.LockCount = num;
                if (num == 0u)
                {
                    table.RemoveSlot(slot);
                    if (this.HasDependents)
                    {
                        CharBuffer.TextRun[] array = table.GetExtraRuns(slot);
                        table.RemoveExtraRuns(slot);
                        for (int i = 0; i < array.Length; i++)
                        {
                            array[i].Font().Drop();
                        }
                    }
                    if (this.Length != 0)
                    {
                        table.StoreValue(this.DataOffset, this.IsCompact ? this.Length : (this.Length * 2));
                        this.DataOffset = 0;
                    }
                }
                if (row >= 0)
                {
                    ((Worksheet2)workbook).ClearUnusedFlag(row, store.version);
                }
            }
        }
    }
}
