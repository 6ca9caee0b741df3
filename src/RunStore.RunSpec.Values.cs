internal partial class RunStore : IArraySearch
{
  internal partial struct RunSpec
  {
    /// <summary>
    /// Each error value is boxed once into errorValues, so GetObjectValue returns the same objects
    /// on every call. Slot 0 is null.
    /// </summary>
    static RunSpec()
    {
      RunSpec.NullValue = SpreadsheetGear.ValueError.Null;
      RunSpec.DivZeroValue = SpreadsheetGear.ValueError.Div0;
      RunSpec.ValueErrorValue = SpreadsheetGear.ValueError.Value;
      RunSpec.RefErrorValue = SpreadsheetGear.ValueError.Ref;
      RunSpec.NameErrorValue = SpreadsheetGear.ValueError.Name;
      RunSpec.NumErrorValue = SpreadsheetGear.ValueError.Num;
      RunSpec.NAErrorValue = SpreadsheetGear.ValueError.NA;
      RunSpec.errorValues = new object[8]
      {
        null,
        RunSpec.NullValue,
        RunSpec.DivZeroValue,
        RunSpec.ValueErrorValue,
        RunSpec.RefErrorValue,
        RunSpec.NameErrorValue,
        RunSpec.NumErrorValue,
        RunSpec.NAErrorValue
      };
      RunSpec.TrueValue = true;
      RunSpec.FalseValue = false;
    }

    /// <summary>
    /// Scans this run's share of [start, end] in the direction of step (1 or -1) for the first cell
    /// whose argument kind equals kind, and writes that cell's absolute position into found. first
    /// is clamped only on the side the scan starts from, while last is clamped into the run. A
    /// negative product then means the range misses the run.
    /// </summary>
    internal bool FindMatchingCell(
      ref CalcEngine.EvalState state,
      RunStore store,
      int start,
      int end,
      FormulaNodes.ArgumentKind kind,
      ref int found,
      int step)
    {
      int first = start - this.startIndex;
      int last = end - this.startIndex;
      if (first < 0 && step == 1)
        first = 0;
      else if (first >= this.length && step == -1)
        first = this.length - 1;
      if (last >= this.length)
        last = this.length - 1;
      else if (last < 0)
        last = 0;
      // Example: startIndex 10, length 5, start 8, end 20, step 1 gives first 0 and last 4, so
      // offsets 0..4 are scanned. With start 16 instead, first is 6 and (4 - 6) * 1 < 0, so the
      // method returns false.
      if ((last - first) * step < 0)
        return false;
      switch (this.Kind)
      {
        // Number and Text runs are treated as a single kind, so a match is simply the first cell
        // in scan order.
        case RunStore.RunKind.Number:
          if (kind == FormulaNodes.ArgumentKind.Number2)
          {
            found = this.startIndex + first;
            return true;
          }
          break;
        case RunStore.RunKind.Formula:
          Worksheet2.ResultSlot[] slots = store.resultSlotStore.items;
          while (true)
          {
            // GetResultKind reads through state, so the cursor is placed on each cell first.
            state.Cursor.SetPositionOn(store, this.startIndex + first);
            if (slots[this.dataOffset + first].GetResultKind(ref state) == kind)
            {
              found = this.startIndex + first;
              return true;
            }
            // The check comes after the test so that last itself is examined; the earlier sign
            // check ensures stepping from first reaches last.
            if (first == last)
              return false;
            first += step;
          }
        case RunStore.RunKind.Text:
          if (kind == FormulaNodes.ArgumentKind.Name2)
          {
            found = this.startIndex + first;
            return true;
          }
          break;
        default:
          if (kind == FormulaNodes.ArgumentKind.ErrorValue || kind == FormulaNodes.ArgumentKind.Boolean)
          {
            int[] codes = store.integerStore.items;
            while (true)
            {
              int code = codes[this.dataOffset + first];
              // Codes 0 and RunStore.MaxValue count as booleans and every other code as an error,
              // so each cell is tested on its own code.
              FormulaNodes.ArgumentKind codeKind = code == RunStore.MaxValue || code == 0 ? FormulaNodes.ArgumentKind.Boolean : FormulaNodes.ArgumentKind.ErrorValue;
              if (codeKind == kind)
              {
                found = this.startIndex + first;
                return true;
              }
              if (first == last)
                return false;
              first += step;
            }
          }
          break;
      }
      return false;
    }

    /// <summary>
    /// Writes the cell's value into sink according to the run kind. Text cells hold an index into
    /// store.Rows(), and other integer codes go to method_10. Past the end it calls method_39 and
    /// returns false. Only the upper end is checked, so position must not be before startIndex.
    /// </summary>
    internal bool VisitCell(
      RunStore store,
      int position,
      FormulaNodes.ResultSink sink,
      bool recalc)
    {
      int offset = position - this.startIndex;
      if (offset >= this.length)
      {
        sink.method_39();
        return false;
      }
      switch (this.Kind)
      {
        case RunStore.RunKind.Number:
          sink.SetNumber(store.numberStore.items[this.dataOffset + offset]);
          break;
        case RunStore.RunKind.Formula:
          store.resultSlotStore.items[this.dataOffset + offset].ApplyValueTo(store.Tables(), position, sink, recalc);
          break;
        case RunStore.RunKind.Text:
          store.Rows()[store.integerStore.items[this.dataOffset + offset]].WriteTo(store.Sheet(), sink);
          break;
        default:
          sink.method_10(store.integerStore.items[this.dataOffset + offset]);
          break;
      }
      return true;
    }

    /// <summary>
    /// Only formula cells inside the run pass an update to sink; anything else does nothing.
    /// </summary>
    internal void NotifyCell(RunStore store, int position, FormulaNodes.ResultSink sink)
    {
      int offset = position - this.startIndex;
      if (offset >= this.length || this.Kind != RunStore.RunKind.Formula)
        return;
      store.resultSlotStore.items[this.dataOffset + offset].ApplyUpdate(store.Tables(), sink, position);
    }

    /// <summary>
    /// Returns true only for a formula cell inside the run whose slot reports FilterKind Thin or
    /// NoBorder.
    /// </summary>
    internal bool IsCellResolved(RunStore store, int position)
    {
      int offset = position - this.startIndex;
      if (offset >= this.length || this.Kind != RunStore.RunKind.Formula)
        return false;
      Worksheet2.FilterKind filterKind = store.resultSlotStore.items[this.dataOffset + offset].GetKindNow();
      return filterKind == Worksheet2.FilterKind.Thin || filterKind == Worksheet2.FilterKind.NoBorder;
    }

    /// <summary>
    /// Leaves value untouched and returns false past the end or for Text, Boolean and Error runs.
    /// Formula cells answer through their slot, with recalc passed on.
    /// </summary>
    internal bool TryGetNumber(RunStore store, int position, ref double value, bool recalc)
    {
      int offset = position - this.startIndex;
      if (offset < this.length)
      {
        switch (this.Kind)
        {
          case RunStore.RunKind.Number:
            value = store.numberStore.items[this.dataOffset + offset];
            return true;
          case RunStore.RunKind.Formula:
            return store.resultSlotStore.items[this.dataOffset + offset].TryGetNumberRef(store.Tables(), position, ref value, recalc);
        }
      }
      return false;
    }

    /// <summary>
    /// There is no length check, and every non-Number kind is read as a formula slot, so callers
    /// must pass a position inside a Number or Formula run.
    /// </summary>
    internal double GetNumber(RunStore store, int position)
    {
      int offset = position - this.startIndex;
      switch (this.Kind)
      {
        case RunStore.RunKind.Number:
          return store.numberStore.items[this.dataOffset + offset];
        default:
          return store.resultSlotStore.items[this.dataOffset + offset].NumberValue();
      }
    }

    /// <summary>
    /// The same precondition applies: only Boolean runs read the integer code, and every other kind
    /// is read as a formula slot.
    /// </summary>
    internal bool HasBooleanValue(RunStore store, int position)
    {
      int offset = position - this.startIndex;
      return this.Kind != RunStore.RunKind.Boolean ? store.resultSlotStore.items[this.dataOffset + offset].LogicalValue() : RunStore.IsNonZero(store.integerStore.items[this.dataOffset + offset]);
    }

    /// <summary>
    /// Text cells load into the caller's buffer and return it. Formula cells return their slot's
    /// reference or blank, after EnsureCalculated when recalc is set. Anything else yields
    /// CharBuffer.Empty.
    /// </summary>
    internal CharBuffer GetValueRef(
      RunStore store,
      int position,
      ref CharBuffer buffer,
      bool recalc)
    {
      int offset = position - this.startIndex;
      if (offset < this.length)
      {
        switch (this.Kind)
        {
          case RunStore.RunKind.Formula:
            if (recalc)
            {
              store.resultSlotStore.items[this.dataOffset + offset].EnsureCalculated(store.Tables(), position);
              return store.resultSlotStore.items[this.dataOffset + offset].GetReferenceOrBlank(store.Tables());
            }
            return store.resultSlotStore.items[this.dataOffset + offset].GetReferenceOrBlank(store.Tables());
          case RunStore.RunKind.Text:
            store.Rows()[store.integerStore.items[this.dataOffset + offset]].LoadInto(store.Sheet(), ref buffer);
            return buffer;
        }
      }
      return CharBuffer.Empty;
    }

    internal object GetObjectValue(RunStore store, int position)
    {
      int offset = position - this.startIndex;
      if (offset >= this.length)
        return null;
      int index = offset + this.dataOffset;
      switch (this.Kind)
      {
        case RunStore.RunKind.Number:
          return store.numberStore.items[index];
        case RunStore.RunKind.Formula:
          return store.resultSlotStore.items[index].GetObjectValue(store.Tables(), position);
        case RunStore.RunKind.Text:
          return store.Rows()[store.integerStore.items[index]].GetValueObject(store.Sheet(), store.Tables());
        default:
          int code = store.integerStore.items[index];
          // Codes accepted by IsTrueOrFalse give the shared true or false value via IsNonZero;
          // other codes map through ToValueError to an errorValues entry.
          return !RunStore.IsTrueOrFalse(code) ? RunSpec.errorValues[(int) RunStore.ToValueError(code)] : (RunStore.IsNonZero(code) ? RunSpec.TrueValue : RunSpec.FalseValue);
      }
    }

    internal int ExtendForward<T, U>(RunStore store, ref SharedStringStore<T, U> storage, int newLength) where U : struct, ICountable
    {
      // ReallocateRange gets the old length before it is overwritten. The new offset it returns is
      // stored and handed back for the caller to fill.
      this.dataOffset = storage.ReallocateRange(this.dataOffset, this.length, newLength, store);
      this.length = newLength;
      return this.dataOffset;
    }

    internal int ExtendBackward<T, U>(RunStore store, ref SharedStringStore<T, U> storage, int count) where U : struct, ICountable
    {
      this.dataOffset = storage.RelocateRange(this.dataOffset, this.length, count, store);
      // Grows the run toward lower positions. Example: startIndex 10, length 5, count 3 gives
      // startIndex 7 and length 8, still ending at 14.
      this.startIndex -= count;
      this.length += count;
      return this.dataOffset;
    }

    internal void Reset(RunStore store)
    {
      switch (this.Kind)
      {
        case RunStore.RunKind.Number:
        case RunStore.RunKind.Formula:
        case RunStore.RunKind.Text:
          break;
      }
    }

    internal SpreadsheetGear.ValueType GetValueType(RunStore store, int position)
    {
      int offset = position - this.startIndex;
      if (offset >= this.length)
        return SpreadsheetGear.ValueType.Empty;
      switch (this.Kind)
      {
        case RunStore.RunKind.Number:
          return SpreadsheetGear.ValueType.Number;
        case RunStore.RunKind.Formula:
          return store.resultSlotStore.items[this.dataOffset + offset].GetPublicValueType(store.Tables(), position);
        case RunStore.RunKind.Text:
          return SpreadsheetGear.ValueType.Text;
        default:
          // Integer-code runs report Logical or Error for each cell by its code.
          return !RunStore.IsTrueOrFalse(store.integerStore.items[this.dataOffset + offset]) ? SpreadsheetGear.ValueType.Error : SpreadsheetGear.ValueType.Logical;
      }
    }
  }

  /// <summary>
  /// Stored as a byte. Boolean and Error runs both keep codes in integerStore, and most switches
  /// above handle both in their default branch, telling them apart by code rather than by kind.
  /// </summary>
  internal enum RunKind : byte
  {
    Number,
    Formula,
    Text,
    Boolean,
    Error,
  }
}
