/*
 * Stores the records that describe one worksheet form control or drawing object, and moves that
 * data between the records, a binary subrecord stream and the worksheet cells the control is
 * linked to. A control is built in one of two ways: from a type, which adds default records, or by
 * parsing subrecords from a reader. SaveTo writes the same layout back out. Value, range and item
 * accessors first check objType, then act on the ValueRange, CheckBox or ItemList record that
 * FindRecord locates by type. Cell links work in both directions: RefreshFromCell pulls linked
 * values into the records, PushValueToCell writes the control's value out, and EnsureCalcState
 * uses calcStamp so a refresh happens only after the calc engine's id changes.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;

/// <summary>
/// One instance belongs to one shape and keeps an ordered list of typed records. Their order
/// matters, because SaveTo stops at the first record whose Write returns true, and the parser stops
/// right after an ItemList record.
/// </summary>
internal class ControlEnums {
	/// <summary>
	/// Bit set of ShapeFlags, stored as a ushort in the Flags subrecord. It holds the Locked,
	/// Printable and Internal states.
	/// </summary>
	private ControlEnums.ShapeFlags flags;
	/// <summary>
	/// Optional bytes that SaveTo writes, under trailingType, in place of the End marker.
	/// CloneForShape copies them with Clone.
	/// </summary>
	private byte[] trailingData;
	private ControlEnums.RecordType trailingType;
	/// <summary>
	/// Object id. It is reserved on the worksheet whenever it is set by the type constructor, the
	/// parser or CloneForShape.
	/// </summary>
	private int objectId;
	/// <summary>
	/// Subrecords in stream order. FindRecord returns the first entry of a given type, so a
	/// duplicate type later in the list is never seen by the accessors.
	/// </summary>
	private List<ControlEnums.ControlRecord> records;
	private ControlEnums.ObjType objType;
	private DrawingTypes.ShapeImpl shape;
	private Worksheet2 worksheet;
	/// <summary>
	/// Holds the last calc id the control refreshed against, 0 after an invalidation, or -1 when a
	/// refresh ran while the engine still had work pending.
	/// </summary>
	private int calcStamp;
	/// <summary>
	/// Re-entrancy guard for the RemoveShape call in RefreshFromCell.
	/// </summary>
	private bool refreshing;
	/// <summary>
	/// Builds a new control of the given type. The private constructor runs first, so worksheet is
	/// set before InitializeRecords uses it.
	/// </summary>
	internal ControlEnums(DrawingTypes.ShapeImpl A_0, ControlEnums.ObjType A_1, int A_2, ControlEnums.ShapeFlags A_3) : this(A_0) {
		this.objType = A_1;
		this.objectId = A_2;
		A_0.Worksheet.ReserveObjectId(A_2);
		this.flags = A_3;
		this.InitializeRecords();
	}
	/// <summary>
	/// Adds the default records for a freshly created control. ValueRange bytes are read back by
	/// ControlRecord as little-endian ushorts: value at offset 4, minimum at 6, maximum at 8, small
	/// change at 10 and large change at 12. Types with no case here, and GroupBox, get no records
	/// at all.
	/// </summary>
	internal void InitializeRecords() {
		switch (this.objType) {
		case ControlEnums.ObjType.Comment: {
				byte[] array = new byte[22];
				array[18] = 1;
				this.records.Add(new ControlEnums.ControlRecord(ControlEnums.RecordType.Comment2, array));
				return;
			}
		case ControlEnums.ObjType.Spinner: {
				// Spinner defaults traced through ReadUInt16: maximum = 48 + 117*256 = 30000,
				// minimum 0, value 0, small change 1, large change 10.
				byte[] array = new byte[20];
				array[8] = 48;
				array[9] = 117;
				array[10] = 1;
				array[12] = 10;
				array[16] = 20;
				array[18] = 1;
				this.records.Add(new ControlEnums.ControlRecord(ControlEnums.RecordType.ValueRange, array));
				return;
			}
		case ControlEnums.ObjType.ScrollBar: {
				// Scroll bar defaults traced the same way: maximum 100, small change 1, large
				// change 10, value and minimum 0.
				byte[] array = new byte[20];
				array[8] = 100;
				array[10] = 1;
				array[12] = 10;
				array[14] = 1;
				array[16] = 20;
				array[18] = 1;
				this.records.Add(new ControlEnums.ControlRecord(ControlEnums.RecordType.ValueRange, array));
				return;
			}
		case ControlEnums.ObjType.ListBox:
		case ControlEnums.ObjType.ComboBox: {
				// List and combo boxes get a ValueRange record plus an empty ItemListRecord.
				// Through the six-argument ItemListRecord constructor, that list starts with
				// lineCount 8, count 0, selection 0, null items and no formula.
				byte[] array = new byte[20];
				array[8] = 100;
				array[10] = 1;
				array[12] = 10;
				array[16] = 16;
				array[18] = 1;
				this.records.Add(new ControlEnums.ControlRecord(ControlEnums.RecordType.ValueRange, array));
				this.records.Add(new ControlEnums.ControlRecord.ItemListRecord(this.worksheet, default(ControlEnums.ControlRecord.ControlFormula), 8, 0, 0, null));
				return;
			}
		case ControlEnums.ObjType.CheckBox: {
				// Check boxes get two records, CheckBoxOptions and CheckBoxValue. ApplyValue
				// writes the checked state into the first ushort of both.
				byte[] array = new byte[12];
				array[10] = 1;
				this.records.Add(new ControlEnums.ControlRecord(ControlEnums.RecordType.CheckBoxOptions, array));
				array = new byte[8];
				array[6] = 1;
				this.records.Add(new ControlEnums.ControlRecord(ControlEnums.RecordType.CheckBoxValue, array));
				return;
			}
		case ControlEnums.ObjType.GroupBox:
			return;
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal int GetLineCount() {
		ControlEnums.ObjType objType = this.objType;
		if (objType != ControlEnums.ObjType.ComboBox) {
			this.ThrowInvalidOperation();
		}
		return this.GetListRecord().GetLineCount();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLineCount(int A_0) {
		ControlEnums.ObjType objType = this.objType;
		if (objType != ControlEnums.ObjType.ComboBox) {
			this.ThrowInvalidOperation();
		}
		this.GetListRecord().SetLineCount(A_0);
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal string[] GetItems() {
		this.EnsureCalcState(true, true);
		return this.GetListRecord().TrimItems();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal double GetMaximum() {
		ControlEnums.ObjType objType = this.objType;
		if (objType == ControlEnums.ObjType.Spinner || objType == ControlEnums.ObjType.ScrollBar) {
			ControlEnums.ControlRecord record = this.FindRecord(ControlEnums.RecordType.ValueRange);
			if (record != null) {
				return record.GetMaximum();
			}
		}
		this.ThrowInvalidOperation();
		return 0.0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetMaximum(double A_0) {
		ControlEnums.ObjType objType = this.objType;
		if (objType == ControlEnums.ObjType.Spinner || objType == ControlEnums.ObjType.ScrollBar) {
			ControlEnums.ControlRecord record = this.FindRecord(ControlEnums.RecordType.ValueRange);
			if (record != null) {
				record.SetMaximum(A_0);
				return;
			}
		}
		this.ThrowInvalidOperation();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal double GetMinimum() {
		ControlEnums.ObjType objType = this.objType;
		if (objType == ControlEnums.ObjType.Spinner || objType == ControlEnums.ObjType.ScrollBar) {
			ControlEnums.ControlRecord record = this.FindRecord(ControlEnums.RecordType.ValueRange);
			if (record != null) {
				return record.GetMinimum();
			}
		}
		this.ThrowInvalidOperation();
		return 0.0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetMinimum(double A_0) {
		ControlEnums.ObjType objType = this.objType;
		if (objType == ControlEnums.ObjType.Spinner || objType == ControlEnums.ObjType.ScrollBar) {
			ControlEnums.ControlRecord record = this.FindRecord(ControlEnums.RecordType.ValueRange);
			if (record != null) {
				record.SetMinimum(A_0);
				return;
			}
		}
		this.ThrowInvalidOperation();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal double GetLargeChange() {
		ControlEnums.ObjType objType = this.objType;
		if (objType == ControlEnums.ObjType.ScrollBar) {
			ControlEnums.ControlRecord record = this.FindRecord(ControlEnums.RecordType.ValueRange);
			if (record != null) {
				return record.GetLargeChange();
			}
		}
		this.ThrowInvalidOperation();
		return 0.0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLargeChange(double A_0) {
		ControlEnums.ObjType objType = this.objType;
		if (objType == ControlEnums.ObjType.ScrollBar) {
			ControlEnums.ControlRecord record = this.FindRecord(ControlEnums.RecordType.ValueRange);
			if (record != null) {
				record.SetLargeChange(A_0);
				return;
			}
		}
		this.ThrowInvalidOperation();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal double GetSmallChange() {
		ControlEnums.ObjType objType = this.objType;
		if (objType == ControlEnums.ObjType.Spinner || objType == ControlEnums.ObjType.ScrollBar) {
			ControlEnums.ControlRecord record = this.FindRecord(ControlEnums.RecordType.ValueRange);
			if (record != null) {
				return record.GetSmallChange();
			}
		}
		this.ThrowInvalidOperation();
		return 0.0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetSmallChange(double A_0) {
		ControlEnums.ObjType objType = this.objType;
		if (objType == ControlEnums.ObjType.Spinner || objType == ControlEnums.ObjType.ScrollBar) {
			ControlEnums.ControlRecord record = this.FindRecord(ControlEnums.RecordType.ValueRange);
			if (record != null) {
				record.SetSmallChange(A_0);
				return;
			}
		}
		this.ThrowInvalidOperation();
	}
	/// <summary>
	/// The four list-editing methods go straight to the ItemList record. A control without one
	/// throws InvalidOperationException from GetListRecord.
	/// </summary>
	internal void AddListItem(string A_0) {
		this.GetListRecord().AddItem(A_0);
	}
	internal void InsertListItem(string A_0, int A_1) {
		this.GetListRecord().InsertItem(A_0, A_1);
	}
	internal void ClearListItems() {
		this.GetListRecord().ClearItems();
	}
	public void RemoveListItems(int A_0, int A_1) {
		this.GetListRecord().RemoveItems(A_0, A_1);
	}
	/// <summary>
	/// Returns the control's current value as a double: the ValueRange value for spinners and
	/// scroll bars, the zero-based selected index for lists, and the CheckBoxValue state for check
	/// boxes. When A_0 is true, the linked cells are read first. Lists also reload their items. Any
	/// other type, GroupBox included, throws. A missing record yields 0.
	/// </summary>
	internal double ReadCurrentValue(bool A_0) {
		double result = 0.0;
		ControlEnums.ObjType objType = this.objType;
		switch (objType) {
		case ControlEnums.ObjType.Spinner:
		case ControlEnums.ObjType.ScrollBar: {
				if (A_0) {
					this.EnsureCalcState(false, true);
				}
				ControlEnums.ControlRecord record = this.FindRecord(ControlEnums.RecordType.ValueRange);
				if (record != null) {
					result = record.GetValue();
				}
				break;
			}
		default:
			this.ThrowInvalidOperation();
			break;
		case ControlEnums.ObjType.ListBox:
		case ControlEnums.ObjType.ComboBox:
			if (A_0) {
				this.EnsureCalcState(true, true);
			}
			result = this.GetListRecord().GetSelectedIndex();
			break;
		case ControlEnums.ObjType.CheckBox: {
				if (A_0) {
					this.EnsureCalcState(false, true);
				}
				ControlEnums.ControlRecord record = this.FindRecord(ControlEnums.RecordType.CheckBoxValue);
				if (record != null) {
					result = record.GetPrimaryValue();
				}
				break;
			}
		}
		return result;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal int GetSelectedIndex() {
		switch (this.objType) {
		case ControlEnums.ObjType.ListBox:
		case ControlEnums.ObjType.ComboBox:
			break;
		default:
			this.ThrowInvalidOperation();
			break;
		}
		// The cast is exact, because GetSelectedIndex on the list record already returns an int
		// from -1 to count-1.
		return (int)this.ReadCurrentValue(true);
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetSelectedIndex(int A_0) {
		ControlEnums.ObjType objType = this.objType;
		if (objType != ControlEnums.ObjType.ListBox) {
			if (objType != ControlEnums.ObjType.ComboBox) {
				this.ThrowInvalidOperation();
				return;
			}
		}
		// Passes true as A_1, so the index is not clamped and a successful change is written back
		// to the linked cell.
		this.ApplyValue(A_0, true);
	}
	/// <summary>
	/// Sets the control's value from A_0. When A_1 is false, the value is clamped to the valid
	/// range. When A_1 is true, the value is used as given, and if the record changed it is also
	/// written to the linked cell. Any exception inside the switch is caught, flag stays false, and
	/// nothing is pushed.
	/// </summary>
	internal void ApplyValue(double A_0, bool A_1) {
		bool flag = false;
		try {
			// Values are floored before comparison, so 2.7 becomes 2 and -0.5 becomes -1.
			A_0 = Math.Floor(A_0);
			ControlEnums.ObjType objType = this.objType;
			switch (objType) {
			case ControlEnums.ObjType.Spinner:
			case ControlEnums.ObjType.ScrollBar: {
					ControlEnums.ControlRecord rangeRecord = this.FindRecord(ControlEnums.RecordType.ValueRange);
					if (rangeRecord != null && rangeRecord.GetValue() != A_0) {
						if (!A_1) {
							// Clamping to the record's range stops SetValue from throwing.
							// Example: with minimum 0 and maximum 100, an input of 150 is stored
							// as 100.
							A_0 = rangeRecord.ClampToRange(A_0);
						}
						rangeRecord.SetValue(A_0);
						flag = true;
					}
					break;
				}
			case ControlEnums.ObjType.ListBox:
			case ControlEnums.ObjType.ComboBox: {
					ControlEnums.ControlRecord.ItemListRecord listRecord = this.GetListRecord();
					// Items are reloaded first, without touching the value link, so the selected
					// index is compared and clamped against the current item count.
					this.EnsureCalcState(true, false);
					if (listRecord.GetSelectedIndex() != A_0) {
						int num = (int)A_0;
						if (!A_1) {
							num = listRecord.ClampItemIndex(num);
						}
						listRecord.SetSelectedIndex(num);
						flag = true;
					}
					break;
				}
			case ControlEnums.ObjType.CheckBox: {
					ControlEnums.ControlRecord valueRecord = this.FindRecord(ControlEnums.RecordType.CheckBoxValue);
					if (valueRecord != null && valueRecord.GetPrimaryValue() != A_0) {
						valueRecord.SetPrimaryValue(A_0);
						flag = true;
						// The CheckBoxOptions record gets the same first ushort, so the two check
						// box records stay in step.
						valueRecord = this.FindRecord(ControlEnums.RecordType.CheckBoxOptions);
						if (valueRecord != null) {
							valueRecord.SetPrimaryValue(A_0);
						}
					}
					break;
				}
			case ControlEnums.ObjType.GroupBox:
				break;
			}
		} catch {
		}
		if (flag & A_1) {
			this.PushValueToCell();
		}
	}
	/// <summary>
	/// Refreshes from the linked cells when the engine's calc id differs from calcStamp. While the
	/// engine still has pending work in automatic mode, it refreshes once and then marks calcStamp
	/// -1, so later calls in that state skip the refresh until the stamp is reset. Once the engine
	/// is idle, or in manual mode, the stamp becomes the id returned by ResetCalcIdFlag.
	/// </summary>
	internal void EnsureCalcState(bool A_0, bool A_1) {
		CalcEngine engine = this.worksheet.GetCalcEngine();
		if (engine.GetCalcId() != this.calcStamp && (!engine.HasPendingWork() || engine.Context2.CalculationMode() == Calculation.Manual || this.calcStamp != -1)) {
			this.RefreshFromCell(A_0, A_1);
			this.calcStamp = -1;
			if (!engine.HasPendingWork() || engine.Context2.CalculationMode() == Calculation.Manual) {
				this.calcStamp = engine.ResetCalcIdFlag();
			}
		}
	}
	/// <summary>
	/// Setting 0 forces the next EnsureCalcState to refresh, unless the engine's calc id is also 0.
	/// </summary>
	internal void ResetCalcStamp() {
		this.calcStamp = 0;
	}
	/// <summary>
	/// Writes the control's current value into its linked cell, converted to the form that cell
	/// holds. Spinners and scroll bars write the raw value. Non-internal lists write the one-based
	/// index. Internal lists write the selected item's formula result or its text. Check boxes
	/// write false, true or #N/A. The cell is assigned only when its value differs.
	/// </summary>
	internal void PushValueToCell() {
		if (this.TryGetCellRef(out Worksheet2 sheet, out int row, out int column)) {
			int num3 = (int)this.ReadCurrentValue(false);
			object obj = null;
			switch (this.objType) {
			case ControlEnums.ObjType.Spinner:
			case ControlEnums.ObjType.ScrollBar:
				obj = num3;
				break;
			case ControlEnums.ObjType.ListBox:
			case ControlEnums.ObjType.ComboBox:
				if (!this.IsInternalShape()) {
					// The cell holds a one-based position, the inverse of the "- 1" in
					// RefreshFromCell: selected index 2 is written as 3, and no selection (-1) is
					// written as 0.
					obj = num3 + 1;
				} else {
					string[] array = this.GetItems();
					if (array != null && num3 >= 0 && num3 < array.Length) {
						if (this.IsInternalShape()) {
							FormulaNodes.ResultSink[] array2 = this.GetItemFormulas();
							if (array2 != null && array2[num3] != null) {
								obj = array2[num3];
							} else {
								obj = array[num3];
							}
						} else {
							obj = array[num3];
						}
					}
				}
				break;
			case ControlEnums.ObjType.CheckBox:
				// Any state outside 0 to 2 is written as index 2 of CheckBoxValues, which is
				// ValueError.NA.
				if (num3 < 0 || num3 > 2) {
					num3 = 2;
				}
				obj = ControlEnums.CheckBoxValues[num3];
				break;
			}
			if (obj != null) {
				IRange range = sheet.Cells[row, column];
				object value = range.Value;
				if (value == null || !value.Equals(obj)) {
					try {
						// If the cell rejects the value, the control is first reloaded from the
						// cell and the shape is notified, so control and cell agree again. Then
						// the exception is rethrown.
						range.Value = obj;
					} catch {
						this.RefreshFromCell(false, true);
						this.shape.NotifyChanged(ObjectChangeKind.const_7);
						throw;
					}
				}
			}
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsCellBound() {
		switch (this.objType) {
		case ControlEnums.ObjType.Button:
		case ControlEnums.ObjType.CheckBox:
		case ControlEnums.ObjType.OptionButton:
		case ControlEnums.ObjType.EditBox:
		case ControlEnums.ObjType.Label:
		case ControlEnums.ObjType.Spinner:
		case ControlEnums.ObjType.ScrollBar:
		case ControlEnums.ObjType.ListBox:
		case ControlEnums.ObjType.GroupBox:
		case ControlEnums.ObjType.ComboBox:
			return true;
		}
		return false;
	}
	/// <summary>
	/// Pulls state from the linked cells. A_0 reloads list items, and A_1 reloads the value. The
	/// value is applied through ApplyValue with clamping and without a push back, so reading a cell
	/// never writes to it.
	/// </summary>
	internal void RefreshFromCell(bool A_0, bool A_1) {
		if (A_0) {
			ControlEnums.ObjType objType = this.objType;
			if (objType == ControlEnums.ObjType.ListBox || objType == ControlEnums.ObjType.ComboBox) {
				if (this.IsInternalShape()) {
					// RemoveShape may reach this method again. The flag makes such a nested call
					// skip the removal instead of repeating it.
					if (!this.refreshing) {
						this.refreshing = true;
						this.GetWorksheet().RemoveShape(this.shape);
						this.refreshing = false;
					}
				} else {
					this.GetListRecord().LoadItemsFromCell(this);
				}
			}
		}
		if (A_1) {
			FormulaNodes.ResultWriter link = this.GetLinkFormula();
			if (link != null) {
				CalcEngine engine = this.worksheet.GetCalcEngine();
				link.ApplyValueNested(ref engine.Context.StateRef);
				// Sentinel meaning "no value found". ApplyValue runs only when num has been
				// replaced.
				double num = -2147483648.0;
				if (this.IsInternalShape()) {
					// Internal combos select by matching the link's result against each item,
					// first by item formula and then by text, and take the first match. With no
					// match the value stays at -1, meaning no selection.
					num = -1.0;
					if (this.objType == ControlEnums.ObjType.ComboBox) {
						CharBuffer text;
						if (link.method_9()) {
							text = link.struct98_0;
						} else {
							text = new CharBuffer(0);
							link.WriteText(ref engine.Context.StateRef, ref text);
						}
						string[] array = this.GetItemStrings();
						if (array != null) {
							FormulaNodes.ResultSink[] array2 = this.GetItemFormulas();
							for (int i = 0; i < array.Length; i++) {
								if ((array2 != null && array2[i] != null && link.CompareDispatch(ref engine.Context.StateRef, array2[i]) == 0) || (array[i] != null && text.Equals(array[i]))) {
									num = i;
									break;
								}
							}
						}
					}
				} else {
					// Paired with the set_Formula(null) call below; keep both around the
					// evaluations.
					engine.Context.StateRef.set_Formula(this.worksheet);
					ControlEnums.ObjType objType = this.objType;
					switch (objType) {
					case ControlEnums.ObjType.Spinner:
					case ControlEnums.ObjType.ScrollBar: {
							double num2 = link.EvaluateDouble(ref engine.Context.StateRef);
							if (!engine.Context.StateRef.HasError()) {
								num = num2;
							}
							break;
						}
					case ControlEnums.ObjType.ListBox:
					case ControlEnums.ObjType.ComboBox: {
							double num2 = link.EvaluateDouble(ref engine.Context.StateRef);
							if (!engine.Context.StateRef.HasError()) {
								// The linked cell holds a one-based position: a cell value of 3
								// selects index 2, and 0 gives -1.
								num = num2 - 1.0;
							}
							break;
						}
					case ControlEnums.ObjType.CheckBox: {
							bool flag = link.EvaluateBoolean(ref engine.Context.StateRef);
							if (!engine.Context.StateRef.HasError()) {
								num = (flag ? 1.0 : 0.0);
							} else {
								// A #N/A in the linked cell maps to state 2. Any other error
								// leaves num at the sentinel, so the check box keeps its state.
								if (engine.Context.StateRef.get_Error() == ValueError.NA) {
									num = 2.0;
								}
							}
							break;
						}
					case ControlEnums.ObjType.GroupBox:
						break;
					}
					engine.Context.StateRef.set_Formula(null);
				}
				if (num != -2.147483648E+09) {
					this.ApplyValue(num, false);
				}
			}
		}
	}
	/// <summary>
	/// Gives the sheet, row and column of the cell link. With no link, the outputs are null, 0 and
	/// 0, and the method returns false.
	/// </summary>
	internal bool TryGetCellRef(out Worksheet2 A_0, out int A_1, out int A_2) {
		FormulaNodes.ResultWriter link = this.GetCellFormula();
		if (link != null) {
			return link.TryGetSheetLocation(out A_0, out A_1, out A_2);
		}
		A_0 = null;
		A_1 = 0;
		A_2 = 0;
		return false;
	}
	/// <summary>
	/// Unlike GetLinkFormula, this goes through GetLinkRecord, so types without a link record throw
	/// instead of returning null.
	/// </summary>
	internal FormulaNodes.ResultWriter GetCellFormula() {
		ControlEnums.ControlRecord.CellLinkRecord link = this.GetLinkRecord();
		if (link != null) {
			return link.ResolveCellRef();
		}
		return null;
	}
	/// <summary>
	/// Check boxes keep their link in CellLinkB. Spinners, scroll bars and lists keep theirs in
	/// CellLinkA. Every other type throws.
	/// </summary>
	internal ControlEnums.ControlRecord.CellLinkRecord GetLinkRecord() {
		ControlEnums.ControlRecord.CellLinkRecord result = null;
		switch (this.objType) {
		case ControlEnums.ObjType.Spinner:
		case ControlEnums.ObjType.ScrollBar:
		case ControlEnums.ObjType.ListBox:
		case ControlEnums.ObjType.ComboBox:
			result = (ControlEnums.ControlRecord.CellLinkRecord)this.FindRecord(ControlEnums.RecordType.CellLinkA);
			break;
		case ControlEnums.ObjType.CheckBox:
			result = (ControlEnums.ControlRecord.CellLinkRecord)this.FindRecord(ControlEnums.RecordType.CellLinkB);
			break;
		case ControlEnums.ObjType.GroupBox:
			this.ThrowInvalidOperation();
			break;
		default:
			this.ThrowInvalidOperation();
			break;
		}
		return result;
	}
	/// <summary>
	/// Same record choice as GetLinkRecord, except that types without a link, GroupBox included,
	/// return null instead of throwing.
	/// </summary>
	internal FormulaNodes.ResultWriter GetLinkFormula() {
		ControlEnums.ControlRecord.CellLinkRecord link = null;
		switch (this.objType) {
		case ControlEnums.ObjType.Spinner:
		case ControlEnums.ObjType.ScrollBar:
		case ControlEnums.ObjType.ListBox:
		case ControlEnums.ObjType.ComboBox:
			link = (ControlEnums.ControlRecord.CellLinkRecord)this.FindRecord(ControlEnums.RecordType.CellLinkA);
			break;
		case ControlEnums.ObjType.CheckBox:
			link = (ControlEnums.ControlRecord.CellLinkRecord)this.FindRecord(ControlEnums.RecordType.CellLinkB);
			break;
		case ControlEnums.ObjType.GroupBox:
			break;
		}
		if (link != null) {
			return link.ResolveCellRef();
		}
		return null;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal string[] GetItemStrings() {
		return this.GetListRecord().GetItems();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetItemStrings(string[] A_0) {
		this.GetListRecord().SetItems(A_0);
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal FormulaNodes.ResultSink[] GetItemFormulas() {
		return this.GetListRecord().GetItemFormulas();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetItemFormulas(FormulaNodes.ResultSink[] A_0) {
		this.GetListRecord().SetItemFormulas(A_0);
	}
	internal void InvalidateCalcState() {
		this.calcStamp = 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal string GetLinkText() {
		return this.GetFormulaText(this.GetLinkRecord());
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLinkText(string A_0) {
		this.LinkToFormula(A_0, true);
	}
	/// <summary>
	/// Sets or removes the value link. A null or empty A_0 removes the existing link record.
	/// Otherwise the parsed formula is stored in a new link record that replaces any old one. After
	/// that, either the control's value is pushed to the cell (A_1 true) or the cell's value is
	/// pulled into the control.
	/// </summary>
	internal void LinkToFormula(string A_0, bool A_1) {
		this.InvalidateCalcState();
		// Check boxes keep CellLinkB. The switch switches spinners, scroll bars and lists to
		// CellLinkA and throws for every other type before anything is parsed.
		ControlEnums.RecordType recordType = ControlEnums.RecordType.CellLinkB;
		ControlEnums.ObjType objType = this.objType;
		switch (objType) {
		case ControlEnums.ObjType.Spinner:
		case ControlEnums.ObjType.ScrollBar:
		case ControlEnums.ObjType.ListBox:
		case ControlEnums.ObjType.ComboBox:
			recordType = ControlEnums.RecordType.CellLinkA;
			break;
		case ControlEnums.ObjType.CheckBox:
			break;
		case ControlEnums.ObjType.GroupBox:
			this.ThrowInvalidOperation();
			break;
		default:
			this.ThrowInvalidOperation();
			break;
		}
		FormulaNodes.FormulaNode formula = this.ParseFormula(A_0);
		if (formula != null) {
			// The record now holds this formula. Release and SetFormula later pass it to
			// vmethod_49 when the record is dropped or replaced.
			formula.AddRef();
			ControlEnums.ControlRecord.CellLinkRecord link = new ControlEnums.ControlRecord.CellLinkRecord(recordType, formula, this.worksheet);
			this.AddOrReplaceRecord(link, recordType);
			this.worksheet.workbookSet.calcEngine.ReleaseCallStack();
			if (A_1) {
				this.PushValueToCell();
			} else {
				this.EnsureCalcState(false, true);
			}
		} else {
			ControlEnums.ControlRecord existing = this.FindRecord(recordType);
			if (existing != null) {
				this.RemoveRecord(existing);
			}
		}
	}
	/// <summary>
	/// Shared failure path for every accessor used on the wrong control type or on a control
	/// missing a required record.
	/// </summary>
	internal void ThrowInvalidOperation() {
		throw new InvalidOperationException("Invalid operation for this shape.");
	}
	internal ControlEnums.ControlRecord.ItemListRecord GetListRecord() {
		ControlEnums.ControlRecord.ItemListRecord listRecord = (ControlEnums.ControlRecord.ItemListRecord)this.FindRecord(ControlEnums.RecordType.ItemList);
		if (listRecord == null) {
			this.ThrowInvalidOperation();
		}
		return listRecord;
	}
	/// <summary>
	/// Same lookup as GetListRecord, but returns null instead of throwing when there is no list
	/// record.
	/// </summary>
	internal ControlEnums.ControlRecord.ItemListRecord FindListRecord() {
		return (ControlEnums.ControlRecord.ItemListRecord)this.FindRecord(ControlEnums.RecordType.ItemList);
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal string GetLinkFormulaText() {
		return this.GetFormulaText(this.GetListRecord());
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLinkFormulaText(string A_0) {
		this.InvalidateCalcState();
		ControlEnums.ControlRecord.ItemListRecord listRecord = this.GetListRecord();
		FormulaNodes.FormulaNode formula = this.ParseFormula(A_0);
		listRecord.SetFormula(formula);
		this.worksheet.workbookSet.calcEngine.ReleaseCallStack();
	}
	/// <summary>
	/// Adds a record while keeping stream order. A record of the same type is released and replaced
	/// in place. Otherwise the new record goes before the last ItemList or CheckBoxValue record, or
	/// at the end if there is neither. That keeps links ahead of ItemList, whose Write stops SaveTo
	/// and after which the parser stops reading.
	/// </summary>
	internal void AddOrReplaceRecord(ControlEnums.ControlRecord A_0, ControlEnums.RecordType A_1) {
		int count = this.records.Count;
		int i = count;
		for (int j = 0; j < count; j++) {
			ControlEnums.ControlRecord record = this.records[j];
			if (A_0.GetRecordType() == record.GetRecordType()) {
				record.Release();
				this.records[j] = A_0;
				return;
			}
			if (A_1 == record.GetRecordType()) {
				i = j;
			} else {
				if (record.GetRecordType() == ControlEnums.RecordType.ItemList || record.GetRecordType() == ControlEnums.RecordType.CheckBoxValue) {
					i = j;
				}
			}
		}
		this.records.Insert(i, A_0);
	}
	/// <summary>
	/// Parses subrecords until End, an ItemList record, or the reader runs out of bytes. Each
	/// subrecord starts with a ushort type and a ushort length. Link records are decoded into
	/// formulas, the Flags subrecord sets type, id and flags, and any other type is kept as raw
	/// bytes.
	/// </summary>
	internal ControlEnums(BiffRecordWriter A_0, DrawingTypes.ShapeImpl A_1) : this(A_1) {
		while (A_0.AvailableBytes() > 0) {
			ControlEnums.RecordType recordType = (ControlEnums.RecordType)A_0.ReadUInt16();
			int num = A_0.ReadUInt16();
			switch (recordType) {
			case ControlEnums.RecordType.End:
				return;
			case ControlEnums.RecordType.Reserved4:
			case ControlEnums.RecordType.CellLinkA:
			case ControlEnums.RecordType.CellLinkB:
				this.records.Add(new ControlEnums.ControlRecord.CellLinkRecord(recordType, num, A_0));
				continue;
			case ControlEnums.RecordType.Reserved9:
				// These bytes are skipped, not kept, so they will not be written back. The shape
				// is marked as modified.
				A_1.NotifyModified();
				A_0.SkipBytes(num);
				continue;
			case ControlEnums.RecordType.ItemList:
				this.records.Add(new ControlEnums.ControlRecord.ItemListRecord(num, A_0, this));
				// ItemList is always the last subrecord parsed. Anything after it in the stream is
				// left unread.
				return;
			case ControlEnums.RecordType.Flags:
				this.objType = (ControlEnums.ObjType)A_0.ReadUInt16();
				this.objectId = A_0.ReadUInt16();
				A_0.GetContext().ReserveObjectId(this.objectId);
				this.flags = (ControlEnums.ShapeFlags)A_0.ReadUInt16();
				// The Flags payload is three ushorts (6 bytes) followed by padding. For the length
				// 18 that SaveTo writes, 12 bytes are skipped.
				A_0.SkipBytes(num - 6);
				continue;
			}
			byte[] array = A_0.ReadByteArray(num);
			this.records.Add(new ControlEnums.ControlRecord(recordType, array));
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal int GetObjectId() {
		return this.objectId;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsInternalShape() {
		return (this.flags & ControlEnums.ShapeFlags.Internal) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal ControlEnums.DropDownStyleKind GetInternalAction() {
		if (this.IsInternalShape()) {
			return this.GetListRecord().GetAction();
		}
		return ControlEnums.DropDownStyleKind.None;
	}
	internal void EnsureNotInternal() {
		if (this.IsInternalShape()) {
			throw new InvalidOperationException("Invalid operation on internal shape.");
		}
	}
	/// <summary>
	/// Sets the Internal flag before storing the action. A control with no list record therefore
	/// throws only after the flag has already changed.
	/// </summary>
	internal void MakeInternal(ControlEnums.DropDownStyleKind A_0) {
		this.flags |= ControlEnums.ShapeFlags.Internal;
		this.GetListRecord().SetAction(A_0);
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsLocked() {
		return (this.flags & ControlEnums.ShapeFlags.Locked) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLocked(bool A_0) {
		if (A_0) {
			this.flags |= ControlEnums.ShapeFlags.Locked;
			return;
		}
		this.flags &= ~ControlEnums.ShapeFlags.Locked;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal string GetTypeName() {
		switch (this.objType) {
		case ControlEnums.ObjType.Text:
			return "Text Box";
		case ControlEnums.ObjType.Polygon:
			return "Freeform";
		case ControlEnums.ObjType.CheckBox:
			return "Check Box";
		case ControlEnums.ObjType.OptionButton:
			return "Option Button";
		case ControlEnums.ObjType.ScrollBar:
			return "Scroll Bar";
		case ControlEnums.ObjType.ListBox:
			return "List Box";
		case ControlEnums.ObjType.GroupBox:
			return "Group Box";
		case ControlEnums.ObjType.ComboBox:
			return "Drop Down";
		default:
			return this.objType.ToString();
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsPrintable() {
		return (this.flags & ControlEnums.ShapeFlags.Printable) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetPrintable(bool A_0) {
		if (A_0) {
			this.flags |= ControlEnums.ShapeFlags.Printable;
			return;
		}
		this.flags &= ~ControlEnums.ShapeFlags.Printable;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal ControlEnums.ObjType GetObjType() {
		return this.objType;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetObjType(ControlEnums.ObjType A_0) {
		this.objType = A_0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Worksheet2 GetWorksheet() {
		return this.worksheet;
	}
	/// <summary>
	/// Appends a two-byte little-endian record at the end of the list, without the replacement or
	/// ordering of AddOrReplaceRecord. For example, 0x1234 is stored as bytes 0x34, 0x12.
	/// </summary>
	internal void AddWordRecord(ControlEnums.RecordType A_0, ushort A_1) {
		byte[] array = new byte[2];
		array[0] = (byte)A_1;
		array[1] = (byte)(A_1 >> 8);
		this.records.Add(new ControlEnums.ControlRecord(A_0, array));
	}
	/// <summary>
	/// Copies this control onto another shape, which may be on another sheet. A_1 of 0 keeps the
	/// source id. Any other value becomes the new id, cut to 16 bits by the ushort cast. Each
	/// record is cloned through a ChartEventArgs copier, so formulas are copied for the target
	/// sheet rather than shared.
	/// </summary>
	internal ControlEnums CloneForShape(DrawingTypes.ShapeImpl A_0, int A_1) {
		Worksheet2 targetSheet = A_0.Worksheet;
		FormulaNodes.ChartEventArgs copier = new FormulaNodes.ChartEventArgs(this.worksheet, targetSheet, false, default(CellRange), default(CellRange), true, false);
		ControlEnums copy = new ControlEnums(A_0);
		copy.objType = this.objType;
		copy.objectId = (ushort)((A_1 == 0) ? this.objectId : A_1);
		targetSheet.ReserveObjectId(copy.objectId);
		copy.flags = this.flags;
		copy.trailingType = this.trailingType;
		if (this.trailingData != null) {
			copy.trailingData = (byte[])this.trailingData.Clone();
		}
		for (int i = 0; i < this.records.Count; i++) {
			copy.records.Add(this.records[i].Clone(copier, targetSheet));
		}
		return copy;
	}
	/// <summary>
	/// Lets every record drop its formula. The list itself is kept.
	/// </summary>
	internal void ReleaseRecords() {
		for (int i = 0; i < this.records.Count; i++) {
			this.records[i].Release();
		}
	}
	/// <summary>
	/// Passes the visitor to each record, and each one rewrites its formula, for example after the
	/// sheet structure changes.
	/// </summary>
	internal void RefreshRecords(FormulaNodes.NodeVisitor visitor) {
		for (int i = 0; i < this.records.Count; i++) {
			this.records[i].Rebind(visitor);
		}
	}
	internal void RemoveRecord(ControlEnums.ControlRecord A_0) {
		A_0.Release();
		this.records.Remove(A_0);
	}
	/// <summary>
	/// Linear scan that returns the first record of the type and skips null entries. It returns
	/// null when there is no match.
	/// </summary>
	internal ControlEnums.ControlRecord FindRecord(ControlEnums.RecordType A_0) {
		int count = this.records.Count;
		for (int i = 0; i < count; i++) {
			ControlEnums.ControlRecord record = this.records[i];
			if (record != null && record.GetRecordType() == A_0) {
				return record;
			}
		}
		return null;
	}
	/// <summary>
	/// Turns formula text into a node. Null or empty text returns null, which callers treat as
	/// clearing the formula. Text that does not parse throws ArgumentException.
	/// </summary>
	internal FormulaNodes.FormulaNode ParseFormula(string A_0) {
		if (A_0 != null && A_0.Length != 0) {
			WorkbookContext context = this.worksheet.workbookSet;
			context.formulaBuffer.SetText(A_0);
			FormulaCursor cursor = new FormulaCursor(context.method_79(), context.formulaBuffer);
			cursor.Accept('=');
			FormulaNodes.FormulaNode formula;
			formula = context.calcEngine.EvaluateInternal(ref cursor, this.worksheet, 0, 0, CalcMode2.Normal, context.GetReferenceStyle(), null, CalcEngine.CellLocation.ParseMode.None, true, false, false, false);
			if (formula != null) {
				return formula;
			}
			throw new ArgumentException("Invalid formula.");
		} else {
			return null;
		}
	}
	/// <summary>
	/// Formats the record's formula through the workbook's shared scratch buffer. An empty result,
	/// a null record, or a record without a formula all return "".
	/// </summary>
	internal string GetFormulaText(ControlEnums.ControlRecord A_0) {
		WorkbookContext context = this.worksheet.workbookSet;
		context.scratchBuffer.SetLength(0);
		if (A_0 != null) {
			FormulaNodes.FormulaNode formula = A_0.GetFormula();
			if (formula != null) {
				context.calcEngine.EvaluateRangeAt(ref context.calcEngine.Context.StateRef, this.worksheet, 0, 0, formula, context.GetReferenceStyle(), ref context.scratchBuffer);
			}
		}
		if (context.scratchBuffer.Length() == 0) {
			return "";
		}
		return context.scratchBuffer.ToString();
	}
	/// <summary>
	/// Writes the object as one Obj record. The value is refreshed from the cells first, so saved
	/// state matches the sheet. Then comes the Flags subrecord (type 21, length 18: type, id and
	/// flags as ushorts, then 12 padding bytes), then each record in order.
	/// </summary>
	internal void SaveTo(BiffRecordWriter writer) {
		this.EnsureCalcState(true, true);
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Obj);
		writer.WriteShort(21);
		writer.WriteShort(18);
		writer.WriteShort((int)this.objType);
		writer.WriteShort(this.objectId);
		writer.WriteShort((int)this.flags);
		writer.WritePadding(12);
		bool flag = true;
		for (int i = 0; i < this.records.Count; i++) {
			// A record returning true (ItemListRecord does) ends both the loop and the object.
			// Nothing after it is written, and no End marker is added.
			if (this.records[i].Write(writer, this)) {
				flag = false;
				break;
			}
		}
		if (this.trailingData == null) {
			if (flag) {
				// End marker: type 0 followed by a zero length written as two padding bytes.
				writer.WriteShort(0);
				writer.WritePadding(2);
			}
		} else {
			writer.WriteShort((int)this.trailingType);
			writer.WriteByteArray(this.trailingData);
		}
		writer.FinishRecord();
	}
	/// <summary>
	/// Shared start for every constructor. It binds the shape and its worksheet and creates an
	/// empty record list.
	/// </summary>
	private ControlEnums(DrawingTypes.ShapeImpl A_0) {
		this.shape = A_0;
		this.worksheet = A_0.Worksheet;
		this.records = new List<ControlEnums.ControlRecord>();
	}
	/// <summary>
	/// Indexed by check box state (0, 1 or 2) to get the cell value PushValueToCell writes.
	/// RefreshFromCell maps cell values back to the same indexes.
	/// </summary>
	private static object[] CheckBoxValues = new object[]
	{
		false,
		true,
		ValueError.NA
	};

	/// <summary>
	/// Base subrecord: a type plus raw bytes read as little-endian ushorts. Subclasses that hold
	/// formulas override GetFormula, Clone, Release, Rebind and Write.
	/// </summary>
	internal class ControlRecord {
		private byte[] data;
		private ControlEnums.RecordType recordType;
		internal ControlRecord(ControlEnums.RecordType A_0, byte[] A_1) {
			this.recordType = A_0;
			this.data = A_1;
		}
		internal ControlRecord(ControlEnums.RecordType A_0) {
			this.recordType = A_0;
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal ControlEnums.RecordType GetRecordType() {
			return this.recordType;
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal virtual FormulaNodes.FormulaNode GetFormula() {
			return null;
		}
		private ushort ReadUInt16(int A_0) {
			return (ushort)(this.data[A_0] | this.data[A_0 + 1] << 8);
		}
		/// <summary>
		/// Throws unless A_1 is a whole number from 0 to 65535. 1.5 casts to 1 and fails the check,
		/// and no ushort equals -1 or 70000, so those fail too.
		/// </summary>
		private void WriteUInt16(int A_0, double A_1) {
			ushort num = (ushort)A_1;
			if (num != A_1) {
				throw new ArgumentOutOfRangeException();
			}
			this.data[A_0] = (byte)num;
			this.data[A_0 + 1] = (byte)(num >> 8);
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal double GetPrimaryValue() {
			return this.ReadUInt16(0);
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetPrimaryValue(double A_0) {
			this.WriteUInt16(0, A_0);
		}
		/// <summary>
		/// Returns A_0 limited to the stored minimum and maximum. With minimum 0 and maximum 100,
		/// -5 gives 0 and 150 gives 100.
		/// </summary>
		internal double ClampToRange(double A_0) {
			if (A_0 < this.GetMinimum()) {
				return this.GetMinimum();
			}
			if (A_0 > this.GetMaximum()) {
				return this.GetMaximum();
			}
			return A_0;
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal double GetValue() {
			return this.ReadUInt16(4);
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetValue(double A_0) {
			if (A_0 < this.GetMinimum() || A_0 > this.GetMaximum()) {
				throw new ArgumentOutOfRangeException("Control value must be between min and max.");
			}
			this.WriteUInt16(4, A_0);
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal double GetMinimum() {
			return this.ReadUInt16(6);
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetMinimum(double A_0) {
			// Raising the minimum drags the maximum and then the value up to it.
			this.WriteUInt16(6, A_0);
			// SetMaximum can in turn call SetMinimum only when maximum < minimum, which cannot
			// happen once the maximum equals the minimum, so the recursion stops after one step.
			if (this.GetMinimum() > this.GetMaximum()) {
				this.SetMaximum(this.GetMinimum());
			}
			if (this.GetMinimum() > (double)this.GetValue()) {
				this.SetValue(this.GetMinimum());
			}
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal double GetMaximum() {
			return this.ReadUInt16(8);
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetMaximum(double A_0) {
			// Lowering the maximum pulls the minimum and then the value down to it.
			this.WriteUInt16(8, A_0);
			if (this.GetMaximum() < this.GetMinimum()) {
				this.SetMinimum(this.GetMaximum());
			}
			if (this.GetMaximum() < (double)this.GetValue()) {
				this.SetValue(this.GetMaximum());
			}
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal double GetLargeChange() {
			return this.ReadUInt16(12);
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetLargeChange(double A_0) {
			this.WriteUInt16(12, A_0);
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal double GetSmallChange() {
			return this.ReadUInt16(10);
		}
		[System.Runtime.CompilerServices.SpecialName]
		internal void SetSmallChange(double A_0) {
			this.WriteUInt16(10, A_0);
		}
		/// <summary>
		/// Only raw bytes are copied for the base type. The copier and target sheet are used by
		/// overrides that hold formulas.
		/// </summary>
		internal virtual ControlEnums.ControlRecord Clone(FormulaNodes.ChartEventArgs A_0, Worksheet2 A_1) {
			return new ControlEnums.ControlRecord(this.recordType, (byte[])this.data.Clone());
		}
		internal virtual void Release() {
		}
		internal virtual void Rebind(FormulaNodes.NodeVisitor A_0) {
		}
		/// <summary>
		/// Writes the type, the byte length and the bytes. Returning false lets SaveTo go on to the
		/// next record.
		/// </summary>
		internal virtual bool Write(BiffRecordWriter writer, ControlEnums A_1) {
			writer.WriteShort((int)this.recordType);
			writer.WriteShort(this.data.Length);
			writer.WriteByteArray(this.data);
			return false;
		}
		/// <summary>
		/// Reads a formula block: a length whose high bit is masked off, four skipped bytes, then
		/// the encoded formula. It returns the bytes used (6 + length). A zero length gives a null
		/// formula.
		/// </summary>
		internal static int ReadFormula(BiffRecordWriter reader, out FormulaNodes.FormulaNode A_1) {
			int length = reader.ReadUInt16() & 32767;
			reader.SkipBytes(4);
			if (length != 0) {
				A_1 = reader.GetSync().calcEngine.DecodeFormula(length, reader, null, false, false, CalcMode2.Normal, reader.GetContext(), true, false, false, false);
				A_1.AddRef();
			} else {
				A_1 = null;
			}
			return 6 + length;
		}
		/// <summary>
		/// Serialized form of one formula for writing. It holds nothing when there is no formula.
		/// </summary>
		internal struct FormulaSlot {
			private Nullable<FormulaNodes.ArgumentTypes.FormulaSerializer> serialized;
			[System.Runtime.CompilerServices.SpecialName]
			internal ushort GetSize() {
				if (!this.serialized.HasValue) {
					return 0;
				}
				return (ushort)this.serialized.Value.GetLength();
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal int GetTotalLength() {
				// 6 bytes for the 2-byte length and 4 padding bytes written by WriteTo, plus the
				// encoded formula.
				return 6 + this.GetSize();
			}
			internal FormulaSlot(BiffRecordWriter A_0, FormulaNodes.FormulaNode node) {
				if (node != null) {
					FormulaNodes.ArgumentTypes.FormulaSerializer primary;
					FormulaNodes.ArgumentTypes.FormulaSerializer secondary;
					A_0.GetSync().calcEngine.EvaluateRelative(node, false, false, out primary, out secondary);
					this.serialized = new Nullable<FormulaNodes.ArgumentTypes.FormulaSerializer>(primary);
					return;
				}
				this.serialized = null;
			}
			internal void WriteTo(BiffRecordWriter A_0) {
				A_0.WriteShort(this.GetSize() & 32767);
				A_0.WritePadding(4);
				if (this.serialized.HasValue) {
					A_0.WriteBytes(this.serialized.Value.GetBuffer(), 0, this.serialized.Value.GetLength());
				}
			}
		}
		/// <summary>
		/// Mutable struct holding one formula. Its methods change the instance they are called on,
		/// so they must be called on the owning field, not on a copy.
		/// </summary>
		internal struct ControlFormula {
			internal FormulaNodes.FormulaNode formula;
			internal ControlFormula(FormulaNodes.FormulaNode node) {
				this.formula = node;
			}
			/// <summary>
			/// Reads a field that starts with its total size. Example: size 12 with a 5-byte
			/// formula uses 6 + 5 = 11 bytes, and the last byte is skipped, which matches the even
			/// padding FormulaField writes.
			/// </summary>
			internal ControlFormula(BiffRecordWriter A_0) {
				int num = A_0.ReadUInt16();
				int num2 = 0;
				if (num != 0) {
					num2 += ControlEnums.ControlRecord.ReadFormula(A_0, out this.formula);
				} else {
					this.formula = null;
				}
				A_0.SkipBytes(num - num2);
			}
			internal void Release(CalcEngine engine) {
				if (this.formula != null) {
					this.formula.vmethod_49(engine);
				}
				this.formula = null;
			}
			internal ControlEnums.ControlRecord.ControlFormula Clone(FormulaNodes.ChartEventArgs args, Worksheet2 sheet) {
				FormulaNodes.FormulaNode copy = null;
				if (this.formula != null) {
					copy = args.method_15(this.formula, 0, 0, 0, 0, CalcMode2.Normal, sheet, false);
					copy.AddRef();
					args.method_0().ReleaseCallStack();
				}
				return new ControlEnums.ControlRecord.ControlFormula(copy);
			}
			internal void Rebind(FormulaNodes.NodeVisitor visitor, Worksheet2 sheet) {
				if (this.formula != null) {
					this.SetFormula(visitor.Visit(sheet, 0, 0, 1, false, CalcMode2.Normal, this.formula), sheet.GetCalcEngine());
				}
			}
			/// <summary>
			/// Does nothing when the node is unchanged. Otherwise the new node gets AddRef before
			/// the old one goes through vmethod_49.
			/// </summary>
			internal void SetFormula(FormulaNodes.FormulaNode node, CalcEngine engine) {
				if (this.formula != node) {
					if (node != null) {
						node.AddRef();
					}
					if (this.formula != null) {
						this.formula.vmethod_49(engine);
					}
					this.formula = node;
				}
			}
			/// <summary>
			/// Writes a ControlFormula as a size-prefixed field, padded to an even length.
			/// </summary>
			internal struct FormulaField {
				private readonly ControlEnums.ControlRecord.FormulaSlot slot;
				[System.Runtime.CompilerServices.SpecialName]
				private ushort GetPaddedSize() {
					if (this.slot.GetSize() != 0) {
						// Rounds the slot length up to even. A 5-byte formula gives 6 + 5 = 11,
						// padded to 12. No formula gives 0, so only the size field is written.
						return (ushort)(this.slot.GetTotalLength() + (this.slot.GetTotalLength() & 1));
					}
					return 0;
				}
				[System.Runtime.CompilerServices.SpecialName]
				internal int GetTotalLength() {
					return 2 + this.GetPaddedSize();
				}
				internal FormulaField(BiffRecordWriter A_0, ControlEnums.ControlRecord.ControlFormula A_1) {
					this.slot = new ControlEnums.ControlRecord.FormulaSlot(A_0, A_1.formula);
				}
				internal void WriteTo(BiffRecordWriter A_0) {
					A_0.WriteShort(this.GetPaddedSize());
					if (this.GetPaddedSize() != 0) {
						this.slot.WriteTo(A_0);
						if ((this.slot.GetTotalLength() & 1) != 0) {
							A_0.WritePadding(1);
						}
					}
				}
			}
		}
		/// <summary>
		/// Link subrecord (CellLinkA or CellLinkB) that holds a formula pointing at the linked
		/// cell.
		/// </summary>
		internal class CellLinkRecord : ControlEnums.ControlRecord {
			private FormulaNodes.FormulaNode formula;
			private Worksheet2 worksheet;
			/// <summary>
			/// A zero subrecord length means an empty link. Otherwise it reads formula length, 4
			/// skipped bytes, the formula and 1 trailing byte, the layout Write produces.
			/// </summary>
			internal CellLinkRecord(ControlEnums.RecordType A_0, int A_1, BiffRecordWriter A_2) : this(A_2.GetContext(), A_0) {
				if (A_1 != 0) {
					int length = A_2.ReadUInt16();
					A_2.SkipBytes(4);
					this.formula = A_2.GetSync().calcEngine.DecodeFormula(length, A_2, null, false, false, CalcMode2.Normal, A_2.GetContext(), true, false, false, false);
					this.formula.AddRef();
					A_2.SkipBytes(1);
				}
			}
			internal CellLinkRecord(ControlEnums.RecordType A_0, FormulaNodes.FormulaNode node, Worksheet2 sheet) : this(sheet, A_0) {
				this.formula = node;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal override FormulaNodes.FormulaNode GetFormula() {
				return this.formula;
			}
			internal override void Release() {
				if (this.formula != null) {
					this.formula.vmethod_49(this.worksheet.GetCalcEngine());
					this.formula = null;
				}
			}
			internal override ControlEnums.ControlRecord Clone(FormulaNodes.ChartEventArgs A_0, Worksheet2 A_1) {
				FormulaNodes.FormulaNode copy = null;
				if (this.formula != null) {
					copy = A_0.method_15(this.formula, 0, 0, 0, 0, CalcMode2.Normal, A_1, false);
					copy.AddRef();
					A_0.method_0().ReleaseCallStack();
				}
				return new ControlEnums.ControlRecord.CellLinkRecord(this.GetRecordType(), copy, A_1);
			}
			internal override void Rebind(FormulaNodes.NodeVisitor A_0) {
				if (this.formula != null) {
					this.SetFormula(A_0.Visit(this.worksheet, 0, 0, 1, false, CalcMode2.Normal, this.formula));
				}
			}
			/// <summary>
			/// Evaluates the link formula at row 0, column 0 of the owning sheet. It returns null
			/// when the link is empty.
			/// </summary>
			internal FormulaNodes.ResultWriter ResolveCellRef() {
				if (this.formula != null) {
					return this.worksheet.GetCalcEngine().Evaluate(this.worksheet, this.formula, 0, 0, false);
				}
				return null;
			}
			internal void SetFormula(FormulaNodes.FormulaNode A_0) {
				if (this.formula != A_0) {
					if (A_0 != null) {
						A_0.AddRef();
					}
					if (this.formula != null) {
						this.formula.vmethod_49(this.worksheet.GetCalcEngine());
					}
					this.formula = A_0;
				}
			}
			/// <summary>
			/// Internal shapes, and links without a formula, write nothing at all. This is not an
			/// empty subrecord.
			/// </summary>
			internal override bool Write(BiffRecordWriter A_0, ControlEnums A_1) {
				if (this.formula != null && !A_1.IsInternalShape()) {
					A_0.WriteShort((int)this.GetRecordType());
					FormulaNodes.ArgumentTypes.FormulaSerializer primary;
					primary = default(FormulaNodes.ArgumentTypes.FormulaSerializer);
					FormulaNodes.ArgumentTypes.FormulaSerializer secondary;
					secondary = default(FormulaNodes.ArgumentTypes.FormulaSerializer);
					A_0.GetSync().calcEngine.EvaluateRelative(this.formula, false, false, out primary, out secondary);
					// Subrecord length = 2-byte formula length + 4 padding + formula + 1 trailing
					// pad, so a 5-byte formula gives 12.
					A_0.WriteShort(primary.GetLength() + 7);
					A_0.WriteShort(primary.GetLength());
					A_0.WritePadding(4);
					A_0.WriteBytes(primary.GetBuffer(), 0, primary.GetLength());
					A_0.WritePadding(1);
				}
				return false;
			}
			private CellLinkRecord(Worksheet2 sheet, ControlEnums.RecordType A_1) : base(A_1) {
				this.worksheet = sheet;
			}
		}
		/// <summary>
		/// List contents of a list box or combo box: items, selection, style, line count and an
		/// optional formula that supplies the items from cells.
		/// </summary>
		internal class ItemListRecord : ControlEnums.ControlRecord {
			private ControlEnums.ControlRecord.ControlFormula linkFormula;
			private Worksheet2 worksheet;
			/// <summary>
			/// Displayed line count for combo boxes. It is stored as a ushort and written only for
			/// combos.
			/// </summary>
			private ushort lineCount;
			private ControlEnums.DropDownStyleKind action;
			/// <summary>
			/// One-based selection: 0 means none, and n selects items[n-1].
			/// </summary>
			private ushort selection;
			/// <summary>
			/// Number of used slots in items. The array may be longer after InsertItem grows it.
			/// </summary>
			private int count;
			private string[] items;
			/// <summary>
			/// Optional per-item formula results, indexed like items. Internal combos use them for
			/// matching and pushing values.
			/// </summary>
			private FormulaNodes.ResultSink[] itemFormulas;
			private ControlEnums.ControlRecord.ItemListRecord.ListStyle style;
			/// <summary>
			/// One byte per item, used only by the Ranked and Mixed styles. Any change to the item
			/// list drops these bytes.
			/// </summary>
			private byte[] selectionFlags;
			private bool flatStyle;
			/// <summary>
			/// Parses the ItemList payload: the source formula, item count, selection, a flags word
			/// (has-items bit, flat style, 2-bit style, 8-bit action), then extra combo fields,
			/// optional item strings and optional per-item selection bytes. The length argument is
			/// not used. If parsing fails, the formula already read is released before the
			/// exception is rethrown.
			/// </summary>
			internal ItemListRecord(int A_0, BiffRecordWriter A_1, ControlEnums A_2) : this(A_1.GetContext()) {
				this.linkFormula = new ControlEnums.ControlRecord.ControlFormula(A_1);
				try {
					int itemCount = A_1.ReadUInt16();
					// The array is sized in advance, so AddItem fills it in place without
					// reallocating. When the has-items bit is clear, it keeps itemCount null slots
					// and a count of 0.
					this.items = new string[itemCount];
					this.selection = A_1.ReadUInt16();
					BitBuffer bits = BitBuffer.FromUInt16(A_1.ReadUInt16());
					bits.ReadFlag();
					bool hasItems = bits.ReadFlag();
					bits.ReadFlag();
					this.flatStyle = bits.ReadFlag();
					this.style = (ControlEnums.ControlRecord.ItemListRecord.ListStyle)bits.ReadUInt(2);
					bits.SkipBits(2);
					this.action = (ControlEnums.DropDownStyleKind)bits.ReadByte(8);
					A_1.ReadUInt16();
					if (A_2.GetObjType() == ControlEnums.ObjType.ComboBox) {
						A_1.SkipBytes(2);
						this.lineCount = A_1.ReadUInt16();
						A_1.SkipBytes(2);
						if ((A_1.ReadRangeOperand(ref A_1.textBuffer) & 1) != 0) {
							A_1.SkipBytes(1);
						}
					}
					if (hasItems) {
						for (int i = 0; i < itemCount; i++) {
							A_1.ReadRangeOperand(ref A_1.textBuffer);
							this.AddItem(A_1.textBuffer.ToString());
						}
					}
					if (this.style != ControlEnums.ControlRecord.ItemListRecord.ListStyle.Plain) {
						this.selectionFlags = new byte[itemCount];
						for (int j = 0; j < itemCount; j++) {
							this.selectionFlags[j] = A_1.ReadByte();
						}
					}
					DrawingTypes.ShapeImpl shape = A_2.shape;
					// ValidationList and AutoFilter actions mark the shape modified when the
					// worksheet does not list it for that purpose. Any other action except None
					// always marks it.
					switch (this.action) {
					case ControlEnums.DropDownStyleKind.ValidationList:
						if (!this.worksheet.ContainsShape(shape)) {
							shape.NotifyModified();
						}
						break;
					case ControlEnums.DropDownStyleKind.AutoFilter:
						if (!this.worksheet.IsShapeInAutoFilter(shape)) {
							shape.NotifyModified();
						}
						break;
					case ControlEnums.DropDownStyleKind.None:
						break;
					default:
						shape.NotifyModified();
						break;
					}
				} catch {
					this.linkFormula.Release(this.worksheet.GetCalcEngine());
					throw;
				}
			}
			/// <summary>
			/// Adds style, a copy of the selection bytes and the action. Clone uses this so the
			/// copy shares no arrays with the source.
			/// </summary>
			internal ItemListRecord(Worksheet2 sheet, ControlEnums.ControlRecord.ControlFormula A_1, int A_2, int A_3, int A_4, string[] A_5, ControlEnums.ControlRecord.ItemListRecord.ListStyle A_6, byte[] A_7, ControlEnums.DropDownStyleKind A_8) : this(sheet, A_1, A_2, A_3, A_4, A_5) {
				this.style = A_6;
				this.selectionFlags = ((A_7 == null) ? null : ((byte[])A_7.Clone()));
				this.action = A_8;
			}
			/// <summary>
			/// The items array is copied, so later edits do not touch the caller's array. flatStyle
			/// starts true.
			/// </summary>
			internal ItemListRecord(Worksheet2 sheet, ControlEnums.ControlRecord.ControlFormula A_1, int A_2, int A_3, int A_4, string[] A_5) : this(sheet) {
				this.linkFormula = A_1;
				this.lineCount = (ushort)A_2;
				this.selection = (ushort)A_4;
				this.count = A_3;
				if (A_5 != null) {
					this.items = (string[])A_5.Clone();
				}
				this.flatStyle = true;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal int GetLineCount() {
				return this.lineCount;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal void SetLineCount(int A_0) {
				// Any value that does not fit a ushort (below 0 or above 65535) throws.
				if (A_0 != (ushort)A_0) {
					throw new ArgumentOutOfRangeException("Value must be between 0 and 30000.");
				}
				this.lineCount = (ushort)A_0;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal override FormulaNodes.FormulaNode GetFormula() {
				return this.linkFormula.formula;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal ControlEnums.DropDownStyleKind GetAction() {
				return this.action;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal void SetAction(ControlEnums.DropDownStyleKind A_0) {
				this.action = A_0;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal string[] GetItems() {
				return this.items;
			}
			/// <summary>
			/// Stores the caller's array without copying it. count becomes the array's length, a
			/// selection past the end becomes 0, and the selection bytes are dropped.
			/// </summary>
			[System.Runtime.CompilerServices.SpecialName]
			internal void SetItems(string[] A_0) {
				this.items = A_0;
				this.count = ((A_0 != null) ? A_0.Length : 0);
				if (this.selection > this.count) {
					this.selection = 0;
				}
				this.selectionFlags = null;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal FormulaNodes.ResultSink[] GetItemFormulas() {
				return this.itemFormulas;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal void SetItemFormulas(FormulaNodes.ResultSink[] A_0) {
				this.itemFormulas = A_0;
			}
			/// <summary>
			/// Keeps an index inside -1 to count-1. With count 3, 7 becomes 2 and -4 becomes -1.
			/// With count 0, every input becomes -1.
			/// </summary>
			internal int ClampItemIndex(int A_0) {
				if (A_0 < 0) {
					return -1;
				}
				if (A_0 >= this.count) {
					return this.count - 1;
				}
				return A_0;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal int GetSelectedIndex() {
				if (this.items == null) {
					return -1;
				}
				// Converts the one-based selection to a zero-based index, limited by count.
				// Selection 3 with count 2 gives 1, and selection 0 gives -1.
				return Math.Min(this.count, this.selection) - 1;
			}
			[System.Runtime.CompilerServices.SpecialName]
			internal void SetSelectedIndex(int A_0) {
				// Accepts -1 (stored as 0, no selection) up to count-1 (stored as count). Anything
				// else throws.
				A_0++;
				if (A_0 < 0 || A_0 > this.count) {
					throw new ArgumentOutOfRangeException("Invalid Value.");
				}
				this.selection = (ushort)A_0;
			}
			internal void AddItem(string A_0) {
				this.InsertItem(A_0, this.count);
			}
			/// <summary>
			/// Inserts at A_1 (0 to count), shifting later items up. When the array is null or
			/// full, a new one of length (count + 3) * 3 / 2 is allocated: 4 for an empty list, 10
			/// when 4 items are full.
			/// </summary>
			internal void InsertItem(string A_0, int A_1) {
				if (A_0 == null) {
					throw new ArgumentNullException("Invalid item.");
				}
				string[] array = this.items;
				if (A_1 < 0 || A_1 > this.count) {
					throw new ArgumentOutOfRangeException("Invalid item index.");
				}
				if (array != null && this.count != array.Length) {
					if (A_1 < this.count) {
						ArrayUtil.CopyElementsAt(array, A_1, array, A_1 + 1, this.count - A_1);
					}
				} else {
					string[] array2 = new string[(this.count + 3) * 3 / 2];
					if (A_1 != 0) {
						ArrayUtil.CopyElements(array, array2, A_1);
					}
					if (A_1 < this.count) {
						ArrayUtil.CopyElementsAt(array, A_1, array2, A_1 + 1, this.count - A_1);
					}
					this.items = (array = array2);
				}
				array[A_1] = A_0;
				this.count++;
			}
			internal void ClearItems() {
				// Nulls every used slot from the end but keeps the array's capacity. Selection and
				// selection bytes are reset.
				while (this.count != 0) {
					string[] array = this.items;
					int num = this.count - 1;
					this.count = num;
					array[num] = null;
				}
				this.selection = 0;
				this.selectionFlags = null;
			}
			/// <summary>
			/// Removes A_1 items starting at A_0 and throws unless A_0 &gt;= 0, A_1 &gt;= 1 and the
			/// range fits inside count. Example: with 5 items, (1, 2) moves items 3 and 4 down to 1
			/// and 2, nulls slots 4 and 3, and leaves count 3.
			/// </summary>
			public void RemoveItems(int A_0, int A_1) {
				string[] array = this.items;
				int num = this.count;
				if (A_0 >= 0 && A_1 >= 1 && A_0 + A_1 <= num) {
					if (A_0 + A_1 < num) {
						ArrayUtil.CopyElementsAt(array, A_0 + A_1, array, A_0, num - (A_0 + A_1));
					}
					while (A_1-- != 0) {
						array[num = num - 1] = null;
					}
					this.count = num;
					if (this.selection > this.count) {
						this.selection = 0;
					}
					this.selectionFlags = null;
					return;
				} else {
					throw new ArgumentOutOfRangeException("Invalid item index or count.");
				}
			}
			internal override void Release() {
				this.linkFormula.Release(this.worksheet.GetCalcEngine());
			}
			internal override ControlEnums.ControlRecord Clone(FormulaNodes.ChartEventArgs A_0, Worksheet2 A_1) {
				return new ControlEnums.ControlRecord.ItemListRecord(A_1, this.linkFormula.Clone(A_0, A_1), this.lineCount, this.count, this.selection, this.items, this.style, this.selectionFlags, this.action);
			}
			internal override void Rebind(FormulaNodes.NodeVisitor A_0) {
				this.linkFormula.Rebind(A_0, this.worksheet);
			}
			internal FormulaNodes.ResultWriter GetLinkedCellRef() {
				if (this.linkFormula.formula != null) {
					return this.worksheet.GetCalcEngine().Evaluate(this.worksheet, this.linkFormula.formula, 0, 0, false);
				}
				return null;
			}
			/// <summary>
			/// Fills the items from the source formula's result, one string per row from column 0.
			/// Error values become their error text. With no formula, items is only made non-null.
			/// A selection past the new row count becomes 0, and selection bytes whose length no
			/// longer matches are dropped.
			/// </summary>
			internal void LoadItemsFromCell(ControlEnums A_0) {
				if (this.linkFormula.formula == null) {
					if (this.items == null) {
						this.items = new string[0];
						this.count = 0;
					}
					return;
				}
				int rows = 0;
				int columns = 0;
				FormulaNodes.ResultWriter source = null;
				FormulaNodes.ResultSink sink = null;
				WorkbookContext context = this.worksheet.workbookSet;
				CalcEngine engine = context.calcEngine;
				if (this.linkFormula.formula != null) {
					source = engine.Evaluate(this.worksheet, this.linkFormula.formula, 0, 0, false);
					source.GetMaxDimensions(ref rows, ref columns);
					sink = new FormulaNodes.ResultSink(false);
				}
				if (this.items == null || this.items.Length != rows) {
					this.items = new string[rows];
				}
				for (int i = 0; i < rows; i++) {
					source.VisitAtAlternate(ref engine.Context.StateRef, i, 0, sink);
					string text = "";
					if (sink.method_9()) {
						text = sink.struct98_0.ToString();
					} else {
						sink.method_32(ref engine.Context.StateRef, ref context.scratchBuffer);
						if (sink.method_4()) {
							text = context.method_79().ErrorText(sink.method_0());
						} else {
							text = context.scratchBuffer.ToString();
						}
					}
					this.items[i] = text;
				}
				this.count = rows;
				if (this.selection > rows) {
					this.selection = 0;
				}
				if (this.selectionFlags != null && this.selectionFlags.Length != rows) {
					this.selectionFlags = null;
				}
			}
			/// <summary>
			/// Replaces items with an exact-length copy when there is spare capacity, so the
			/// returned array has count entries.
			/// </summary>
			internal string[] TrimItems() {
				if (this.count != this.items.Length) {
					string[] array = new string[this.count];
					ArrayUtil.CopyElements(this.items, array, this.count);
					this.items = array;
				}
				return this.items;
			}
			internal void SetFormula(FormulaNodes.FormulaNode A_0) {
				this.linkFormula.SetFormula(A_0, this.worksheet.GetCalcEngine());
			}
			/// <summary>
			/// Writes the ItemList payload and returns true, so SaveTo ends the object after it.
			/// Non-internal shapes write the layout the parsing constructor reads. Internal shapes
			/// write a fixed layout driven by the action instead.
			/// </summary>
			internal override bool Write(BiffRecordWriter A_0, ControlEnums A_1) {
				A_0.WriteShort((int)this.GetRecordType());
				// This length is derived from the writer's pending byte count, not from the bytes
				// that follow. The parser ignores the ItemList length and relies on the field
				// layout.
				A_0.WriteShort(8224 - A_0.PendingBytes() - 2);
				if (!A_1.IsInternalShape()) {
					new ControlEnums.ControlRecord.ControlFormula.FormulaField(A_0, this.linkFormula).WriteTo(A_0);
					A_0.WriteShort(this.count);
					// Ranked and Mixed styles write selection 0 here and carry their selection in
					// the per-item bytes written below.
					A_0.WriteShort((this.style == ControlEnums.ControlRecord.ItemListRecord.ListStyle.Plain) ? Math.Min(this.selection, this.count) : 0);
					// Item strings are stored only when no formula supplies them. The has-items
					// bit below tells the reader whether they follow.
					bool writeItems = this.linkFormula.formula == null && this.count != 0;
					BitBuffer bits;
					bits = default(BitBuffer);
					bits.WriteFlag(false);
					bits.WriteFlag(writeItems);
					bits.WriteFlag(false);
					bits.WriteFlag(this.flatStyle);
					bits.WriteUInt((uint)this.style, 2);
					bits.SkipWriteBits(2);
					bits.WriteInt(0, 8);
					A_0.WriteShort(BitBuffer.ToUInt16(bits));
					A_0.WriteShort(0);
					if (A_1.GetObjType() == ControlEnums.ObjType.ComboBox) {
						A_0.WritePadding(2);
						A_0.WriteShort(this.lineCount);
						A_0.WriteShort(0);
						A_0.textBuffer.Clear();
						if ((A_0.WriteCellRange(ref A_0.textBuffer) & 1) != 0) {
							A_0.WritePadding(1);
						}
					}
					if (writeItems) {
						for (int i = 0; i < this.count; i++) {
							A_0.textBuffer.SetText(this.items[i]);
							A_0.WriteCellRange(ref A_0.textBuffer);
						}
					}
					if (this.style != ControlEnums.ControlRecord.ItemListRecord.ListStyle.Plain) {
						// When the stored bytes are missing or have the wrong length, they are
						// rebuilt from the single selection: byte 1 for item selection-1 and 0 for
						// all the others.
						if (this.selectionFlags == null || this.selectionFlags.Length != this.count) {
							for (int j = 0; j < this.count; j++) {
								A_0.WriteByte((j == this.selection - 1) ? (byte)1 : (byte)0);
							}
						} else {
							for (int j = 0; j < this.count; j++) {
								A_0.WriteByte(this.selectionFlags[j]);
							}
						}
					}
				} else {
					int num;
					int num2;
					int num3;
					switch (this.action) {
					// Auto-filter drop-downs take one of their fields from the sheet's filter
					// column under the shape's first anchored column, adding bit 8 when that
					// filter is on.
					case ControlEnums.DropDownStyleKind.AutoFilter: {
						int column = A_1.shape.GetAnchor().FirstColumn();
						Worksheet2.ArrayFormulaLoader.FilterColumn filterColumn = this.worksheet.GetAutoFilterColumn(column);
						num = 4;
						num2 = 2;
						if (filterColumn.On) {
							num2 |= 8;
						}
						num3 = 0;
						break;
					}
					default:
						num = 1;
						num2 = 2;
						num3 = 80;
						break;
					}
					A_0.WriteShort(0);
					A_0.WriteShort(0);
					A_0.WriteShort(num);
					A_0.WriteByte(1);
					A_0.WriteByte((byte)this.action);
					A_0.WriteShort(0);
					A_0.WriteShort(num2);
					A_0.WriteShort(8);
					A_0.WriteShort(num3);
					A_0.textBuffer.Clear();
					if ((A_0.WriteCellRange(ref A_0.textBuffer) & 1) != 0) {
						A_0.WritePadding(1);
					}
				}
				return true;
			}
			private ItemListRecord(Worksheet2 sheet) : base(ControlEnums.RecordType.ItemList) {
				this.worksheet = sheet;
			}
			/// <summary>
			/// Plain lists store one selection index. The other styles store one selection byte per
			/// item.
			/// </summary>
			internal enum ListStyle {
				Plain,
				Ranked,
				Mixed
			}
		}
	}

	/// <summary>
	/// Shape flag bits. AllKnownBits is Locked | Printable | Bit13 | Bit14 (1 + 16 + 8192 + 16384),
	/// and LockedPrintableBit14 is 1 + 16 + 16384.
	/// </summary>
	[Flags]
	internal enum ShapeFlags : ushort {
		Locked = 1,
		Printable = 16,
		Internal = 256,
		Bit13 = 8192,
		Bit14 = 16384,
		AllKnownBits = 24593,
		LockedPrintableBit14 = 16401,
	}

	/// <summary>
	/// Action codes stored in an internal list's ItemList record. ValidationList and AutoFilter are
	/// checked against the worksheet when parsed.
	/// </summary>
	internal enum DropDownStyleKind {
		None = 0,
		Single = 1,
		AutoFilter = 3,
		Extended = 5,
		ValidationList = 6,
		Scroll = 7,
		Chart3 = 9,
	}

	/// <summary>
	/// Subrecord type codes as read from and written to the stream. End stops parsing, and Flags
	/// carries type, id and flags.
	/// </summary>
	internal enum RecordType {
		End = 0,
		Reserved4 = 4,
		Reserved5 = 5,
		Reserved6 = 6,
		Reserved7 = 7,
		Reserved8 = 8,
		Reserved9 = 9,
		CheckBoxOptions = 10,
		Reserved11 = 11,
		ValueRange = 12,
		Comment2 = 13,
		CellLinkA = 14,
		Reserved15 = 15,
		Reserved16 = 16,
		Reserved17 = 17,
		CheckBoxValue = 18,
		ItemList = 19,
		CellLinkB = 20,
		Flags = 21,
	}

	/// <summary>
	/// Object type codes stored as a ushort in the Flags subrecord. Values left out of this list
	/// are simply not named.
	/// </summary>
	internal enum ObjType {
		Group = 0,
		Line = 1,
		Rectangle = 2,
		Oval = 3,
		Arc = 4,
		Chart = 5,
		Text = 6,
		Button = 7,
		Picture = 8,
		Polygon = 9,
		CheckBox = 11,
		OptionButton = 12,
		EditBox = 13,
		Label = 14,
		DialogBox = 15,
		Spinner = 16,
		ScrollBar = 17,
		ListBox = 18,
		GroupBox = 19,
		ComboBox = 20,
		Comment = 25,
		MSODrawing = 30
	}
}
