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

        /// <summary>
        /// Writes the value into the cell at targetRow of target. A formula is moved from sourceRow
        /// of source with its references adjusted through context when adjust is set, else put in
        /// as it is; a text is taken into target's string table. True when a formula was written.
        /// </summary>
        internal bool method_6(RunStore source, int sourceRow, RunStore target, int targetRow, bool adjust, FormulaNodes.ChartEventArgs context, bool record, bool pasteFormats)
        {
            switch (Kind)
            {
                case RunStore.RunKind.Number:
                    target.SetDouble(targetRow, Number, record);
                    return false;
                case RunStore.RunKind.Text:
                    {
                        int index = target.Sheet().ImportIndex(target.Settings(), source.Settings(), Index);
                        target.Sheet().ApplyFormat(index, target, targetRow);
                        target.SetInt(targetRow, index, record);
                        return false;
                    }
                case RunStore.RunKind.Boolean:
                    target.SetErrorCode(targetRow, Code, record);
                    return false;
                case RunStore.RunKind.Formula:
                    if (adjust && sourceRow >= 0)
                    {
                        return target.CopyRangeTo(source, sourceRow, targetRow, 1, 1, true, true, context, record, true, true);
                    }
                    target.SetReference(targetRow, Slot.GetNode(source.Tables()), record, true);
                    return true;
                default:
                    target.SplitAt(targetRow, 1, record);
                    return false;
            }
        }

        /// <summary>
        /// The formula of a formula value, read from the calculation chain entries.
        /// </summary>
        internal FormulaNodes.FormulaNode method_7(RunStore.RunBounds[] table)
        {
            return table[Slot.GetNodeIndex()].method_37();
        }

        /// <summary>
        /// A constant formula node holding the value (a formula gives its current result).
        /// </summary>
        internal FormulaNodes.FormulaNode method_8(RunStore store, Workbook2 workbook)
        {
            CalcEngine engine = store.Context();
            switch (Kind)
            {
                case RunStore.RunKind.Number:
                    return engine.GetNumber(Number);
                case RunStore.RunKind.Text:
                    {
                        CharBuffer text = CharBuffer.Empty;
                        store.Rows()[Index].LoadInto(store.Sheet(), ref text);
                        return new FormulaNodes.NumericConstantNode(text);
                    }
                case RunStore.RunKind.Boolean:
                    if (RunStore.IsTrueOrFalse(Code))
                    {
                        return engine.GetBool(RunStore.IsNonZero(Code));
                    }
                    return engine.GetError(RunStore.ToValueError(Code));
                case RunStore.RunKind.Formula:
                    switch (Slot.GetKindNow())
                    {
                        case Worksheet2.FilterKind.Thin:
                            return engine.GetNumber(Slot.NumberValue());
                        case Worksheet2.FilterKind.Medium:
                            return new FormulaNodes.NumericConstantNode(Slot.GetReferenceOrBlank(workbook.owningSet));
                        case Worksheet2.FilterKind.Thick:
                            return engine.GetBool(Slot.LogicalValue());
                        case Worksheet2.FilterKind.Double:
                            return engine.GetError(Slot.ErrorValue());
                        default:
                            return engine.zeroValue;
                    }
                default:
                    return engine.BlankNode;
            }
        }

        /// <summary>
        /// The text of a text value, or of a formula's text result (brought up to date first when
        /// recalc is set); empty for other values.
        /// </summary>
        internal CharBuffer GetText(RunStore store, ref RunStore.RunCursor cursor, ref CharBuffer buffer, bool recalc)
        {
            switch (Kind)
            {
                case RunStore.RunKind.Text:
                    store.Rows()[Index].LoadInto(store.Sheet(), ref buffer);
                    return buffer;
                case RunStore.RunKind.Formula:
                    if (recalc)
                    {
                        Slot.EnsureCalculated(store.Tables(), cursor.Position);
                    }
                    return Slot.GetReferenceOrBlank(store.Tables());
                default:
                    return CharBuffer.Empty;
            }
        }
    }
}
