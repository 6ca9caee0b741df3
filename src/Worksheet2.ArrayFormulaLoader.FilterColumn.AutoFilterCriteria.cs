using System;
using SpreadsheetGear;

internal partial class Worksheet2
{
    internal partial class ArrayFormulaLoader
    {
        internal partial class FilterColumn
        {
            /// <summary>
            /// The criteria of one filter column: which rows it keeps, and how it is saved.
            /// The value kinds a criteria does not handle never match.
            /// </summary>
            internal abstract class AutoFilterCriteria
            {
                internal FilterColumn owner;

                internal AutoFilterCriteria(FilterColumn owner)
                {
                    this.owner = owner;
                }

                internal abstract AutoFilterOperator GetOperator();

                internal abstract object GetValue();

                /// <summary>
                /// Whether a blank cell of the given row matches.
                /// </summary>
                internal virtual bool IsMatch(int row, int version)
                {
                    return false;
                }

                internal virtual bool IsMatch(int row, int version, CharBuffer text)
                {
                    return false;
                }

                internal virtual bool IsMatch(int row, int version, double number)
                {
                    return false;
                }

                internal virtual bool IsMatch(int row, int version, bool logical)
                {
                    return false;
                }

                internal virtual bool IsMatch(int row, int version, ValueError error)
                {
                    return false;
                }

                internal virtual bool IsDynamic()
                {
                    return false;
                }

                /// <summary>
                /// Works out the bounds that depend on the data or the date, before rows are
                /// matched. Criteria without such bounds have nothing to do.
                /// </summary>
                internal virtual void ComputeRange()
                {
                }

                /// <summary>
                /// A copy of these criteria for the given column.
                /// </summary>
                internal virtual AutoFilterCriteria Clone(FilterColumn column)
                {
                    AutoFilterCriteria copy = (AutoFilterCriteria)MemberwiseClone();
                    copy.owner = column;
                    return copy;
                }

                /// <summary>
                /// Whether the criteria are saved in an AUTOFILTER12 record, whose body WriteRecord
                /// writes from the filter type on; otherwise WriteRecord writes the AUTOFILTER body
                /// after the column index.
                /// </summary>
                internal virtual bool UsesFutureRecord()
                {
                    return false;
                }

                internal abstract void WriteRecord(BiffRecordWriter writer);

                internal abstract void WriteXml(ElementWriter2 writer);
            }
        }
    }
}
