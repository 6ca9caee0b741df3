using System;
using System.Globalization;
using SpreadsheetGear;

internal partial class Worksheet2
{
    internal partial class ArrayFormulaLoader
    {
        internal partial class FilterColumn
        {
            /// <summary>
            /// Criteria of one or two comparisons joined by And or Or, such as "&gt;=10" and
            /// "&lt;20", or "=a*" with wildcards (the operators Custom, And and Or).
            /// </summary>
            internal class CustomFilterModel : AutoFilterCriteria
            {
                /// <summary>
                /// Sign 0 means "no condition". The constructors and readers keep any condition in
                /// slot 0 before slot 1. Matches, WriteXml and GetValue rely on that order.
                /// </summary>
                private const int NoOperand = 0;

                /// <summary>
                /// These AFDOper type codes test for blanks. The record holds only padding for
                /// them, with no operand.
                /// </summary>
                private const int Blanks = 0x0C;

                private const int NonBlanks = 0x0E;

                /// <summary>
                /// Indexed by sign: 1 "&lt;", 2 "=", 3 "&lt;=", 4 "&gt;", 5 "&lt;&gt;", 6 "&gt;=".
                /// Index 0 is unused, so a zero sign maps to no operator.
                /// </summary>
                private static readonly string[] OperatorTexts = { "", "<", "=", "<=", ">", "<>", ">=" };

                /// <summary>
                /// Same order as OperatorTexts, so one sign indexes both arrays.
                /// </summary>
                private static readonly string[] OperatorNames = { "", "lessThan", "equal", "lessThanOrEqual", "greaterThan", "notEqual", "greaterThanOrEqual" };

                private AutoFilterOperator filterOperator;

                /// <summary>
                /// The comparison of each condition as a Top10Kind code, 0 for no condition.
                /// </summary>
                private readonly int[] signs = new int[2];

                /// <summary>
                /// The operand of each condition: a double, a string or null for blank.
                /// </summary>
                private readonly object[] operands = new object[2];

                /// <summary>
                /// Starts with no conditions, joined by And.
                /// </summary>
                internal CustomFilterModel(FilterColumn owner)
                    : base(owner)
                {
                    this.filterOperator = AutoFilterOperator.And;
                }

                /// <summary>
                /// Either criteria may be null. A lone criteria2 ends up in slot 0.
                /// </summary>
                internal CustomFilterModel(FilterColumn owner, object criteria1, AutoFilterOperator filterOperator, object criteria2)
                    : base(owner)
                {
                    this.filterOperator = filterOperator;
                    // Operands are parsed in the sheet's culture. "1,5" is a number under a
                    // comma-decimal culture and text under an English one.
                    CultureInfo culture = owner.parentFilter.worksheet.GetFormatter().Culture();
                    this.Parse(0, criteria1, culture);
                    this.Parse(1, criteria2, culture);
                    // Moves a lone second condition forward, e.g. (null, "<5") becomes ("<5",
                    // none).
                    if (this.signs[0] == 0)
                    {
                        this.signs[0] = this.signs[1];
                        this.operands[0] = this.operands[1];
                        this.signs[1] = 0;
                        this.operands[1] = null;
                    }
                }

                internal override AutoFilterOperator GetOperator()
                {
                    return this.filterOperator;
                }

                /// <summary>
                /// Rebuilds the criteria text from sign and operand, e.g. "&gt;=" and 10 give
                /// "&gt;=10". A blank operand gives the operator alone, such as "=".
                /// </summary>
                internal override object GetValue()
                {
                    return this.GetCriteriaText(0);
                }

                internal object GetSecondValue()
                {
                    return this.GetCriteriaText(1);
                }

                private bool IsOr()
                {
                    return this.filterOperator == AutoFilterOperator.Or;
                }

                /// <summary>
                /// Reads a criteria such as "&gt;=10", "&lt;&gt;x" or a plain value (equality).
                /// </summary>
                private void Parse(int index, object criteria, CultureInfo culture)
                {
                    // A null criteria leaves the slot empty.
                    if (criteria == null)
                    {
                        return;
                    }
                    if (!(criteria is string))
                    {
                        this.signs[index] = (int)Top10Kind.Kind2;
                        this.operands[index] = Convert.ToDouble(criteria, culture);
                        return;
                    }
                    string text = (string)criteria;
                    int sign = (int)Top10Kind.Kind2;
                    int length = 0;
                    // The two-character operators are tried before "<" and ">".
                    for (int kind = OperatorTexts.Length - 1; kind > 0; kind--)
                    {
                        string prefix = OperatorTexts[kind];
                        // A prefix only replaces a shorter match, so "<=5" takes "<=" even though
                        // "<" also matches. Text with no operator prefix means equality.
                        if (prefix.Length > length && text.StartsWith(prefix, StringComparison.Ordinal))
                        {
                            sign = kind;
                            length = prefix.Length;
                        }
                    }
                    this.signs[index] = sign;
                    // An empty rest gives a blank operand: "=" then tests for blank cells, "<>"
                    // for non-blank ones.
                    this.operands[index] = ParseOperand(text.Substring(length), culture);
                }

                private static object ParseOperand(string text, CultureInfo culture)
                {
                    if (text.Length == 0)
                    {
                        return null;
                    }
                    double number;
                    // NumberStyles.Float takes a sign, decimal point and exponent but no thousands
                    // separators. So "1,000" under an English culture stays text.
                    if (double.TryParse(text, NumberStyles.Float, culture, out number))
                    {
                        return number;
                    }
                    return text;
                }

                private string GetCriteriaText(int index)
                {
                    if (this.signs[index] == 0)
                    {
                        return null;
                    }
                    object operand = this.operands[index];
                    string value = operand is double ? ((double)operand).ToString(this.owner.parentFilter.worksheet.GetFormatter().Culture()) : (string)operand;
                    return OperatorTexts[this.signs[index]] + value;
                }

                internal override bool IsMatch(int row, int column)
                {
                    // This is the only overload that passes blank as true. The typed overloads
                    // pass the cell value.
                    return this.Matches(row, column, null, true);
                }

                internal override bool IsMatch(int row, int column, CharBuffer text)
                {
                    return this.Matches(row, column, text.ToString(), false);
                }

                internal override bool IsMatch(int row, int column, double number)
                {
                    return this.Matches(row, column, number, false);
                }

                internal override bool IsMatch(int row, int column, bool logical)
                {
                    return this.Matches(row, column, logical, false);
                }

                internal override bool IsMatch(int row, int column, ValueError error)
                {
                    return this.Matches(row, column, error, false);
                }

                private bool Matches(int row, int column, object value, bool blank)
                {
                    bool first = this.Test(0, row, column, value, blank);
                    // Without a second condition the first result stands, whatever the operator.
                    if (this.signs[1] == 0)
                    {
                        return first;
                    }
                    bool second = this.Test(1, row, column, value, blank);
                    return this.IsOr() ? (first || second) : (first && second);
                }

                /// <summary>
                /// Numbers are compared with numbers; any other operand is compared, ignoring case
                /// and with the wildcards * and ?, with the text the cell displays.
                /// </summary>
                private bool Test(int index, int row, int column, object value, bool blank)
                {
                    Top10Kind sign = (Top10Kind)this.signs[index];
                    object operand = this.operands[index];
                    // Only "=" and "<>" can match here. A blank cell passes "<>5" and fails ">=5".
                    // "=" with a blank operand matches only blank cells.
                    if (blank || operand == null)
                    {
                        bool equal = blank && operand == null;
                        return sign == Top10Kind.Kind2 ? equal : (sign == Top10Kind.Kind5 ? !equal : false);
                    }
                    int order;
                    if (operand is double)
                    {
                        // A text, logical or error cell against a number operand passes only "<>".
                        if (!(value is double))
                        {
                            return sign == Top10Kind.Kind5;
                        }
                        order = ((double)value).CompareTo((double)operand);
                    }
                    else
                    {
                        Worksheet2 sheet = this.owner.parentFilter.worksheet;
                        CalculationSettings settings = sheet.GetFormatter();
                        // Text operands are compared with the text GetCellText returns, not with
                        // value. So "=1*" can match a number shown as 1.5.
                        CharBuffer text = new CharBuffer(sheet.GetCellText(row, column));
                        CharBuffer pattern = new CharBuffer((string)operand);
                        if (sign == Top10Kind.Kind2 || sign == Top10Kind.Kind5)
                        {
                            // mode starts at 0. AnalyzePattern takes pattern and mode by ref and
                            // may change both before Matches uses them.
                            CalculationSettings.CompareMode mode = 0;
                            CalculationSettings.AnalyzePattern(ref pattern, ref mode);
                            bool equal = settings.Matches(ref pattern, ref text, mode);
                            return sign == Top10Kind.Kind2 ? equal : !equal;
                        }
                        // Ordered comparisons with a text operand never match number cells.
                        if (value is double)
                        {
                            return false;
                        }
                        // The argument order (cell, operand) makes a negative result mean the cell
                        // sorts first, which the "<" case expects.
                        order = settings.Compare(ref text, ref pattern);
                    }
                    // Cases follow OperatorTexts: Kind1 is "<", through default for ">=".
                    switch (sign)
                    {
                        case Top10Kind.Kind1:
                            return order < 0;
                        case Top10Kind.Kind2:
                            return order == 0;
                        case Top10Kind.Kind3:
                            return order <= 0;
                        case Top10Kind.Kind4:
                            return order > 0;
                        case Top10Kind.Kind5:
                            return order != 0;
                        default:
                            return order >= 0;
                    }
                }

                internal override void WriteXml(ElementWriter2 writer)
                {
                    writer.WriteStartElement("customFilters");
                    // and="1" is written only for And with two conditions. A single condition is
                    // written without it and reads back as Or, which Matches treats the same way.
                    writer.WriteTrueAttribute("and", !this.IsOr() && this.signs[1] != 0);
                    // Stops at the first empty slot.
                    for (int i = 0; i < 2 && this.signs[i] != 0; i++)
                    {
                        writer.WriteStartElement("customFilter");
                        // Equality is written with no operator attribute. ReadChild defaults a
                        // missing operator to equality.
                        if (this.signs[i] != (int)Top10Kind.Kind2)
                        {
                            writer.WriteStringAttribute("operator", OperatorNames[this.signs[i]]);
                        }
                        object operand = this.operands[i];
                        if (operand is double)
                        {
                            writer.WriteDoubleAttribute("val", (double)operand);
                        }
                        else
                        {
                            // A blank operand is written as val="", which ParseOperand reads back
                            // as null.
                            writer.WriteStringAttribute("val", operand == null ? "" : (string)operand);
                        }
                        writer.CloseElement();
                    }
                    writer.CloseElement();
                }

                internal void ReadXml(ElementReader reader)
                {
                    // Each call uses a fresh reader, so its slot count starts at 0.
                    CustomFiltersReader filters = new CustomFiltersReader();
                    filters.Reader = reader;
                    filters.Model = this;
                    // Without and="1" the conditions are joined by Or.
                    this.filterOperator = AutoFilterOperator.Or;
                    reader.ReadAttributes(filters.ReadAttribute);
                    reader.ReadChildren(filters.ReadChild);
                }

                /// <summary>
                /// Reads the join bits and the two operands of an AUTOFILTER record; false when
                /// the record holds no condition.
                /// </summary>
                internal bool ReadRecord(BiffRecordWriter reader, int flags)
                {
                    // Only the low two bits choose the join: 1 is Or, and 0, 2 or 3 are And.
                    // WriteRecord writes 1 for Or.
                    this.filterOperator = (flags & 3) == 1 ? AutoFilterOperator.Or : AutoFilterOperator.And;
                    int[] lengths = new int[2];
                    // Both 10-byte operands come before any text, so the texts are read in a
                    // second pass.
                    for (int i = 0; i < 2; i++)
                    {
                        lengths[i] = ReadOperand(reader, out this.signs[i], out this.operands[i]);
                    }
                    for (int i = 0; i < 2; i++)
                    {
                        if (lengths[i] > 0)
                        {
                            // Replaces the empty placeholder string that ReadOperand set.
                            this.operands[i] = ReadText(reader, lengths[i]);
                        }
                    }
                    // A condition found only in the second operand moves to slot 0, as in the
                    // constructor.
                    if (this.signs[0] == 0)
                    {
                        this.signs[0] = this.signs[1];
                        this.operands[0] = this.operands[1];
                        this.signs[1] = 0;
                    }
                    return this.signs[0] != 0;
                }

                internal override void WriteRecord(BiffRecordWriter writer)
                {
                    // Bit 0 holds the join. Bits 2 and 3 mark slots 0 and 1 as text equalities. Or
                    // with two text equalities gives 1 | 4 | 8 = 13.
                    int flags = this.IsOr() ? 1 : 0;
                    for (int i = 0; i < 2; i++)
                    {
                        if (this.signs[i] == (int)Top10Kind.Kind2 && this.operands[i] is string)
                        {
                            // fSimple1 and fSimple2: a plain equality with a text.
                            flags |= 4 << i;
                        }
                    }
                    writer.WriteShort(flags);
                    // All operands go first, then the texts in slot order: the layout ReadRecord
                    // expects.
                    for (int i = 0; i < 2; i++)
                    {
                        WriteOperand(writer, this.signs[i], this.operands[i]);
                    }
                    for (int i = 0; i < 2; i++)
                    {
                        // Texts go only for the slots WriteOperand wrote as type 6.
                        if (this.signs[i] != 0 && this.operands[i] is string)
                        {
                            WriteText(writer, (string)this.operands[i]);
                        }
                    }
                }

                /// <summary>
                /// Reads a 10-byte AFDOper; the result is the length of the text that follows the
                /// two operands, or 0.
                /// </summary>
                internal static int ReadOperand(BiffRecordWriter reader, out int sign, out object operand)
                {
                    // Layout is a type byte, a sign byte, then eight bytes whose use depends on
                    // the type. Every case consumes ten bytes in all.
                    int type = reader.ReadByte();
                    sign = reader.ReadByte();
                    operand = null;
                    int length = 0;
                    switch (type)
                    {
                        case 2:
                            {
                                int rk = reader.ReadInt32();
                                reader.SkipBytes(4);
                                // RK value. With bit 1 set it is a signed 30-bit integer in the
                                // upper bits. Otherwise the upper 30 bits are the top of a double
                                // whose low 32 bits are zero. Bit 0 divides by 100: 495 (123 << 2
                                // | 3) reads as 1.23.
                                double value = (rk & 2) != 0 ? rk >> 2 : BitConverter.Int64BitsToDouble((long)(rk & ~3) << 32);
                                operand = (rk & 1) != 0 ? value / 100.0 : value;
                                break;
                            }
                        case 4:
                            reader.TryReadFiniteDouble();
                            operand = reader.LastDouble;
                            break;
                        case 6:
                            reader.SkipBytes(4);
                            // Only the text length is stored here. The characters come after both
                            // operands.
                            length = reader.ReadByte();
                            reader.SkipBytes(3);
                            operand = "";
                            break;
                        case 8:
                            {
                                int value = reader.ReadByte();
                                bool error = reader.ReadByte() != 0;
                                reader.SkipBytes(6);
                                // An error becomes a blank test with the record's sign. A logical
                                // becomes the text TRUE or FALSE, compared with displayed text.
                                operand = error ? (object)null : (value != 0 ? "TRUE" : "FALSE");
                                break;
                            }
                        case Blanks:
                            reader.SkipBytes(8);
                            // The record's sign byte is replaced: Blanks always means "=" blank
                            // and NonBlanks "<>" blank.
                            sign = (int)Top10Kind.Kind2;
                            break;
                        case NonBlanks:
                            reader.SkipBytes(8);
                            sign = (int)Top10Kind.Kind5;
                            break;
                        default:
                            reader.SkipBytes(8);
                            // Any other type is no condition, whatever its sign byte.
                            sign = NoOperand;
                            break;
                    }
                    return length;
                }

                internal static string ReadText(BiffRecordWriter reader, int length)
                {
                    // The low bit of the flag byte gives the character width for ReadCharSized.
                    // length counts characters, not bytes.
                    int wide = reader.ReadByte() & 1;
                    char[] chars = new char[length];
                    for (int i = 0; i < length; i++)
                    {
                        chars[i] = reader.ReadCharSized(wide);
                    }
                    return new string(chars);
                }

                /// <summary>
                /// Writes a 10-byte AFDOper: a number, a text whose characters follow the two
                /// operands, blank (null) or no condition.
                /// </summary>
                internal static void WriteOperand(BiffRecordWriter writer, int sign, object operand)
                {
                    if (sign == NoOperand)
                    {
                        // Ten bytes keep the slot size fixed, so the second operand stays at its
                        // offset.
                        writer.WritePadding(10);
                        return;
                    }
                    if (operand == null)
                    {
                        // The sign byte is 0 because the type alone says blank or non-blank, as
                        // ReadOperand expects.
                        writer.WriteByte(sign == (int)Top10Kind.Kind5 ? NonBlanks : Blanks);
                        writer.WriteByte(0);
                        writer.WritePadding(8);
                        return;
                    }
                    if (operand is double)
                    {
                        writer.WriteByte(4);
                        writer.WriteByte(sign);
                        writer.WriteDouble((double)operand);
                        return;
                    }
                    writer.WriteByte(6);
                    writer.WriteByte(sign);
                    writer.WriteInt32(0);
                    // These are the positions ReadOperand reads: four skipped bytes, the length,
                    // then three bytes it skips.
                    writer.WriteByte(((string)operand).Length);
                    writer.WriteByte(1);
                    writer.WriteByte(0);
                    writer.WriteByte(0);
                }

                internal static void WriteText(BiffRecordWriter writer, string text)
                {
                    // Flag 1 makes ReadText read the characters as wide.
                    writer.WriteByte(1);
                    writer.WriteUnicodeString(text);
                }

                internal static int ParseOperatorName(string name)
                {
                    // IndexOf gives -1 for an unknown name and 0 for "". Both fall back to
                    // equality.
                    int index = Array.IndexOf(OperatorNames, name);
                    return index > 0 ? index : (int)Top10Kind.Kind2;
                }

                /// <summary>
                /// Reads the attributes and the customFilter children of a customFilters element.
                /// </summary>
                private sealed class CustomFiltersReader
                {
                    public ElementReader Reader;

                    public CustomFilterModel Model;

                    private int count;

                    private int sign;

                    private string value;

                    internal void ReadAttribute()
                    {
                        if (this.Reader.GetLocalName() == "and")
                        {
                            this.Model.filterOperator = this.Reader.ReadBool() ? AutoFilterOperator.And : AutoFilterOperator.Or;
                        }
                        else
                        {
                            this.Reader.SkipAttribute();
                        }
                    }

                    internal void ReadChild()
                    {
                        // The count == 2 check skips any customFilter beyond the second, so the
                        // two slots are never overrun.
                        if (this.Reader.GetLocalName() != "customFilter" || this.count == 2)
                        {
                            this.Reader.SkipElement();
                            return;
                        }
                        // Per-child defaults, used when attributes are missing: equality, and val
                        // "" (blank).
                        this.sign = (int)Top10Kind.Kind2;
                        this.value = "";
                        this.Reader.ReadAttributes(this.ReadFilterAttribute);
                        this.Model.signs[this.count] = this.sign;
                        // val is parsed with the invariant culture, not the sheet culture the
                        // constructor uses.
                        this.Model.operands[this.count] = ParseOperand(this.value, CultureInfo.InvariantCulture);
                        this.count++;
                        this.Reader.SkipElement();
                    }

                    private void ReadFilterAttribute()
                    {
                        string name = this.Reader.GetLocalName();
                        if (name == "operator")
                        {
                            this.sign = ParseOperatorName(this.Reader.ReadString());
                        }
                        else if (name == "val")
                        {
                            this.value = this.Reader.ReadString();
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
