using System;
using System.Collections.Generic;
using SpreadsheetGear;

internal partial class Worksheet2
{
    internal partial class ArrayFormulaLoader
    {
        internal partial class FilterColumn
        {
            /// <summary>
            /// Keeps the rows whose number is among the largest or smallest items of the column,
            /// counted as items or as a percentage of the numbers (the operators Top10Items,
            /// Bottom10Items, Top10Percent and Bottom10Percent).
            /// </summary>
            internal class TopItemModel : AutoFilterCriteria
            {
                private double count;

                private bool top;

                private bool percent;

                /// <summary>
                /// The smallest number kept (largest for a bottom filter); NaN until ComputeRange
                /// has found it, or when the column holds no number.
                /// </summary>
                private double threshold;

                /// <summary>
                /// The item starts as a top filter. The count stays 0 until ReadXml or ReadRecord
                /// sets it.
                /// </summary>
                internal TopItemModel(FilterColumn owner)
                    : base(owner)
                {
                    this.top = true;
                    this.threshold = double.NaN;
                }

                internal TopItemModel(FilterColumn owner, double count, bool top, bool percent)
                    : base(owner)
                {
                    // 1 to 500 items, or 1 to 100 percent.
                    if (count < 1.0 || count > (percent ? 100.0 : 500.0) || Math.Floor(count) != count)
                    {
                        // The limit of 500 fits the nine bits the count takes in the record flags,
                        // which hold at most 511.
                        throw new ArgumentOutOfRangeException("criteria1", percent ? "The percentage must be a whole number from 1 to 100." : "The item count must be a whole number from 1 to 500.");
                    }
                    this.count = count;
                    this.top = top;
                    this.percent = percent;
                    this.threshold = double.NaN;
                }

                /// <summary>
                /// The number of items, or the percentage.
                /// </summary>
                internal double method_0()
                {
                    return this.count;
                }

                internal override AutoFilterOperator GetOperator()
                {
                    if (this.top)
                    {
                        return this.percent ? AutoFilterOperator.Top10Percent : AutoFilterOperator.Top10Items;
                    }
                    return this.percent ? AutoFilterOperator.Bottom10Percent : AutoFilterOperator.Bottom10Items;
                }

                internal override object GetValue()
                {
                    return this.count;
                }

                internal override bool IsMatch(int row, int column, double number)
                {
                    if (double.IsNaN(this.threshold))
                    {
                        // Until a threshold is known, no number matches, rather than every number.
                        return false;
                    }
                    // Every value equal to the threshold is kept, so ties can keep more rows than
                    // the count. For example, with 5, 5, 5, 1 and top 1, three rows match.
                    return this.top ? number >= this.threshold : number <= this.threshold;
                }

                /// <summary>
                /// Finds the threshold among the numbers of the column below the header row. With 7
                /// numbers, top 3 items keeps the 3 largest and top 50 percent the 3 largest (7 *
                /// 50 / 100 rounded down, and at least one).
                /// </summary>
                internal override void ComputeRange()
                {
                    CellRange range = this.owner.parentFilter.filterRange;
                    Worksheet2 sheet = this.owner.parentFilter.worksheet;
                    int column = this.owner.GetSheetColumn();
                    List<double> numbers = new List<double>();
                    // The scan starts below the header row.
                    for (int row = range.Top() + 1; row <= range.Bottom(); row++)
                    {
                        object value = sheet.GetCellValue(row, column);
                        // Only double values count; text, logicals, errors and blanks are left
                        // out.
                        if (value is double)
                        {
                            numbers.Add((double)value);
                        }
                    }
                    if (numbers.Count == 0)
                    {
                        this.threshold = double.NaN;
                        return;
                    }
                    numbers.Sort();
                    // Percent rounds down but keeps at least one: 10 percent of 7 numbers is 0.7,
                    // so 1 is kept. An item count above the number of values is capped: top 10
                    // over 7 numbers keeps all 7.
                    int kept = this.percent ? Math.Max(1, (int)(numbers.Count * this.count / 100.0)) : Math.Min(numbers.Count, (int)this.count);
                    // The list is sorted ascending. With 7 numbers and 3 kept, the top threshold
                    // is index 4, the third largest, and the bottom threshold is index 2.
                    this.threshold = this.top ? numbers[numbers.Count - kept] : numbers[kept - 1];
                }

                internal override void WriteXml(ElementWriter2 writer)
                {
                    writer.WriteStartElement("top10");
                    writer.WriteFalseAttribute("top", this.top);
                    writer.WriteTrueAttribute("percent", this.percent);
                    writer.WriteDoubleAttribute("val", this.count);
                    // filterVal is omitted while the threshold is unknown.
                    if (!double.IsNaN(this.threshold))
                    {
                        writer.WriteDoubleAttribute("filterVal", this.threshold);
                    }
                    writer.CloseElement();
                }

                internal void ReadXml(ElementReader reader)
                {
                    Top10Reader attributes = new Top10Reader();
                    attributes.Reader = reader;
                    attributes.Model = this;
                    reader.ReadAttributes(attributes.ReadAttribute);
                    reader.SkipElement();
                }

                /// <summary>
                /// Reads the top and percent bits and the count from the flags of an AUTOFILTER
                /// record, and the threshold from its first operand.
                /// </summary>
                internal void ReadRecord(BiffRecordWriter reader, int flags)
                {
                    this.top = (flags & 0x20) != 0;
                    this.percent = (flags & 0x40) != 0;
                    // The count sits in the nine bits from bit 7, so it ranges from 0 to 511.
                    this.count = flags >> 7 & 0x1FF;
                    int sign;
                    object operand;
                    int length = CustomFilterModel.ReadOperand(reader, out sign, out operand);
                    if (operand is double)
                    {
                        this.threshold = (double)operand;
                    }
                    // The second operand is read only to move past it.
                    CustomFilterModel.ReadOperand(reader, out sign, out operand);
                    // Any text body follows both operands and belongs to the first one.
                    if (length > 0)
                    {
                        CustomFilterModel.ReadText(reader, length);
                    }
                }

                internal override void WriteRecord(BiffRecordWriter writer)
                {
                    // fTopN, fTop, fPercent and the count in the top nine bits.
                    int flags = 0x10 | (this.top ? 0x20 : 0) | (this.percent ? 0x40 : 0) | ((int)this.count << 7);
                    writer.WriteShort(flags);
                    if (double.IsNaN(this.threshold))
                    {
                        // Ten bytes of padding take the place of the first operand when there is
                        // no threshold. The second operand is always padding.
                        writer.WritePadding(10);
                    }
                    else
                    {
                        CustomFilterModel.WriteOperand(writer, (int)(this.top ? Top10Kind.Kind6 : Top10Kind.Kind3), this.threshold);
                    }
                    writer.WritePadding(10);
                }

                /// <summary>
                /// Reads the attributes of a top10 element.
                /// </summary>
                private sealed class Top10Reader
                {
                    public ElementReader Reader;

                    public TopItemModel Model;

                    internal void ReadAttribute()
                    {
                        switch (this.Reader.GetLocalName())
                        {
                            case "top":
                                this.Model.top = this.Reader.ReadBool();
                                break;
                            case "percent":
                                this.Model.percent = this.Reader.ReadBool();
                                break;
                            case "val":
                                this.Model.count = this.Reader.ReadDouble();
                                break;
                            case "filterVal":
                                // A threshold read here is used for matching until ComputeRange
                                // replaces it.
                                this.Model.threshold = this.Reader.ReadDouble();
                                break;
                            default:
                                this.Reader.SkipAttribute();
                                break;
                        }
                    }
                }
            }
        }
    }
}
