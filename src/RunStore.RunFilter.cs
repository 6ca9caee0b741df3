using System;
using SpreadsheetGear;

internal partial class RunStore
{
    /// <summary>
    /// The value of one cell as read from its run: the run kind and, by kind, the number, the
    /// shared string index, the packed logical or error code (0 false, 255 true, otherwise the
    /// error) or the formula slot. The kind past the end of the runs (RunKind.Error, value 4)
    /// is a blank cell.
    /// </summary>
    internal struct RunFilter
    {
        internal RunStore.RunKind Kind;

        internal double Number;

        internal int Index;

        internal int Code;

        internal Worksheet2.ResultSlot Slot;

        internal void Clear()
        {
            this = default(RunFilter);
            Kind = RunStore.RunKind.Error;
        }

        internal bool IsBlank()
        {
            return Kind == RunStore.RunKind.Error;
        }

        internal bool IsFormula()
        {
            return Kind == RunStore.RunKind.Formula;
        }

        internal double GetNumber()
        {
            return Kind == RunStore.RunKind.Formula ? Slot.Number : Number;
        }

        internal int GetCode()
        {
            return Code;
        }

        /// <summary>
        /// The kind of value, as formula results are classed: a number, a text, a logical, an
        /// error, or nothing.
        /// </summary>
        internal Worksheet2.FilterKind GetKind()
        {
            switch (Kind)
            {
                case RunStore.RunKind.Number:
                    return Worksheet2.FilterKind.Thin;
                case RunStore.RunKind.Text:
                    return Worksheet2.FilterKind.Medium;
                case RunStore.RunKind.Boolean:
                    return RunStore.IsTrueOrFalse(Code) ? Worksheet2.FilterKind.Thick : Worksheet2.FilterKind.Double;
                case RunStore.RunKind.Formula:
                    return Slot.Kind();
                default:
                    return Worksheet2.FilterKind.NoBorder;
            }
        }

        internal void SetNumber(double value)
        {
            Kind = RunStore.RunKind.Number;
            Number = value;
        }

        internal void SetError(ValueError error)
        {
            Kind = RunStore.RunKind.Boolean;
            Code = (int)error;
        }
    }
}
