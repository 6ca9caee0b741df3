internal partial class Worksheet2
{
    internal partial class ArrayFormulaLoader
    {
        internal partial class FilterColumn
        {
            internal partial class DynamicFilter
            {
                /// <summary>
                /// A dynamic filter is always written in the AUTOFILTER12 form.
                /// </summary>
                internal override bool UsesFutureRecord()
                {
                    return true;
                }
            }
        }
    }
}
