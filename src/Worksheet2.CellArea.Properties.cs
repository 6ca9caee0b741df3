/*
 * Exposes the per-range properties of CellArea: formulas and values, cell formats, row and column
 * visibility and outline state, merging, page breaks, activation and comments. Most getters call
 * EnsureValid and then read either the top-left cell of struct96_0 or the combined format state
 * from GetFormatState. Format setters share one pattern: ValidateEdit, walk the cells with
 * CellEnumerator, make a cell editable only where its value or Apply flag differs, and call
 * CommitChange once if anything changed. The Formula and Value setters write the top-left cell
 * first and then copy it over the rest of each area through PropagateFormula.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Advanced.Cells;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
	internal partial class CellArea : IEnumerable, IPrintable, IRange, IHyperlinks
	{
		///<summary>
		///For internal use.
		///</summary>
		public IRange EntireRow{get{return WithRangeFlags(RangeKind.RowsOnly);}}

		///<summary>
		///For internal use.
		///</summary>
		public string Entry{get{EnsureValid(); return worksheet.GetCellText(struct96_0.Top(), struct96_0.FirstColumn(), false);}}

		///<summary>
		///For internal use.
		///</summary>
		public IFont Font{get{return GetFormatState().GetFont();}}

		///<summary>
		///For internal use.
		///</summary>
		public IFormatConditions FormatConditions {get {return new FormatConditions2(this);}}

		///<summary>
		///For internal use.
		///</summary>
		public bool FormatConditionsDefined{get{EnsureValid(); return worksheet.ConditionalFormats.IsFullyCovered(this);}}

		///<summary>
		///For internal use.
		///</summary>
		public string Formula
		{
			get
			{
				// Only the top-left cell of struct96_0 is read, in the workbook set's current
				// reference style, so the other cells of a multi-cell range do not affect the
				// result.
				EnsureValid(); return worksheet.GetFormulaAddress(struct96_0.Top(), struct96_0.FirstColumn(), worksheet.workbookSet.GetReferenceStyle());
			}

			set
			{
				// eProlog starts as a values recalculation and is passed by ref to
				// PropagateFormula, which may change it before CommitChange uses it.
				EnsureValid(); ValidateEdit(true, false, false, true); CalcRequest eProlog = CalcRequest.Values; int row = struct96_0.Top(); int column = struct96_0.FirstColumn(); bool bOK;
				// The text is parsed into the top-left cell first, so a false return throws before
				// any other cell is touched. bOK carries the parse outcome into the copy step.
				if(!worksheet.TrySetTextValue(row, column, value, worksheet.workbookSet.GetReferenceStyle(), out bOK, true))
					throw new ArgumentException("Invalid formula.");
				// A single cell is already done. Otherwise the top-left cell that was just written
				// is pasted into the rest of every area.
				if(!IsSingleCell())
					PropagateFormula(bOK, ref eProlog);
				// CommitChange runs once, after every area has been written.
				CommitChange(eProlog);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public string FormulaArray{get{return Formula;} set{EnsureValid(); ValidateEdit(true, false, true, true); if(!worksheet.SetRangeInput(struct96_0.Top(), struct96_0.FirstColumn(), struct96_0.Bottom(), struct96_0.LastColumn(), value)) throw new ArgumentException("Invalid array formula."); CommitChange(CalcRequest.Values);}}

		///<summary>
		///For internal use.
		///</summary>
		public bool FormulaHidden
		{
			get{return GetFormatState().GetFormulaHidden();}

			set
			{
				// bHandled stays false unless some cell needs a change, so assigning a value that
				// already matches every cell commits nothing.
				EnsureValid(); ValidateEdit(false, false, false, true); bool bHandled = false;
				// The loop ends when Current returns null. MoveNext must run on every pass,
				// whether or not the cell was changed.
				CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null)
				{
					// A cell is rewritten when its hidden flag differs or ApplyProtection is off,
					// so a cell that already has the value still gets its Apply flag turned on.
					if(cells.Current().Hidden() != value || !cells.Current().ApplyProtection())
						{CellFormat2 format = cells.GetEditable(); format.SetHidden(value); format.SetApplyProtection(true); bHandled = true;}
					cells.MoveNext();
				}
				// Commits with CalcRequest.Formats, and only when at least one cell changed.
				if(bHandled)CommitChange(CalcRequest.Formats);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool FormulaHiddenDefined{get{return GetFormatState().IsFormulaHiddenDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public string FormulaR1C1
		{
			get
			{
				// Same read as Formula, but always in R1C1 style, whatever the workbook set's
				// reference style is.
				EnsureValid(); return worksheet.GetFormulaAddress(struct96_0.Top(), struct96_0.FirstColumn(), ReferenceStyle.R1C1);
			}

			set
			{
				EnsureValid(); ValidateEdit(true, false, false, true); CalcRequest eProlog = CalcRequest.Values; bool bOK;
				// Same flow as the Formula setter, except the text is parsed as R1C1.
				if(!worksheet.TrySetTextValue(struct96_0.Top(), struct96_0.FirstColumn(), value, ReferenceStyle.R1C1, out bOK, true))
					throw new ArgumentException("Invalid formula.");
				if(!IsSingleCell())
					PropagateFormula(bOK, ref eProlog);
				CommitChange(eProlog);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool HasArray{get{return GetFormatState().GetHasArray();}}

		///<summary>
		///For internal use.
		///</summary>
		public bool HasArrayDefined{get{return GetFormatState().IsHasArrayDefined();}}

		/// <summary>
		/// The shape collection is null when the sheet has no shapes, and then the result is false.
		/// The do-while checks area 0 unconditionally and then each further area up to
		/// GetAreaCount. The first area whose bounds contain a shape returns true.
		/// </summary>
		internal bool OverlapsShape()
		{
			EnsureValid(); DrawingTypes.ShapeImpl.ShapeCollection shapeCollection = worksheet.shapes; if(shapeCollection != null) {int index = 0; do {CellRange area = GetArea(index); if(shapeCollection.HasShapeInArea(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn()))return true;} while((index += 1) < GetAreaCount());}
			return false;
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool HasFormula{get{worksheet.BeginAccess(); return worksheet.IsFilled(struct96_0.Top(), struct96_0.FirstColumn());}}

		///<summary>
		///For internal use.
		///</summary>
		public bool HasFormulaDefined{get{return GetFormatState().IsHasFormulaDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public bool HasValidation{get{EnsureValid(); bool found; return worksheet.DataValidations.FindItem(this, out found) != null;}}

		///<summary>
		///For internal use.
		///</summary>
		public double Height{get{EnsureValid(); return worksheet.SumRowHeightPoints(struct96_0.Top(), struct96_0.Bottom());}}

		///<summary>
		///For internal use.
		///</summary>
		public bool Hidden
		{
			get
			{
				// ColumnsOnly is tested before RowsOnly, so a range carrying both flags reports
				// the hidden state of its first column. A range with neither flag throws with the
				// RowOrColumnRequired message.
				EnsureValid(); if((GetRangeFlags() & RangeKind.ColumnsOnly) != 0)return worksheet.IsColumnHidden(struct96_0.FirstColumn()); if((GetRangeFlags() & RangeKind.RowsOnly) != 0)return worksheet.IsRowHiddenFlag(struct96_0.Top()); throw new InvalidOperationException(GetFormulaContext().RowOrColumnRequired);
			}

			set
			{
				// InvalidateFormatRange runs before any hidden flag changes. It is told whether
				// the range spans entire rows and entire columns.
				EnsureValid(); CheckRowsOrColumns(); worksheet.ThrowIfProtected(); bool bEntireColumns = CoversEntireColumns(); InvalidateFormatRange(CoversEntireRows(), bEntireColumns, false);
				// Each area is handled separately. For whole columns, the area's column span is
				// hidden or shown. Otherwise the area's row span goes to SetColumnHiddenRange, and
				// visibility is refreshed after each area.
				CellRangeEnumerator areas = new CellRangeEnumerator(this, bEntireColumns); CellRange area; while(areas.TryMoveNext(out area))
					if(CoversEntireColumns())
						worksheet.SetColumnHidden(area.FirstColumn(), area.LastColumn(), value); else
						{worksheet.SetColumnHiddenRange(area.Top(), area.Bottom(), value); worksheet.RefreshVisibility();}
				// Commits a visibility change, not a format change.
				CommitChange(CalcRequest.Visibility);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public HAlign HorizontalAlignment
		{
			get{return GetFormatState().GetHorizontalAlignment();}
			set
			{
				// IsValidHAlign decides validity. An invalid value throws ArgumentException before
				// any cell is touched.
				EnsureValid(); ValidateEdit(false, false, false, true); bool bHandled = false; if(SpreadsheetLimits.IsValidHAlign(value))
				{
					CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null)
					{
						// Same rule as the other format setters: rewrite when the alignment
						// differs or ApplyAlignment is off.
						if(cells.Current().HorizontalAlignment() != value || !cells.Current().ApplyAlignment())
							{CellFormat2 format = cells.GetEditable(); format.SetHorizontalAlignment(value); format.SetApplyAlignment(true); bHandled = true;}
						cells.MoveNext();
					}
					if(bHandled)
						CommitChange(CalcRequest.Formats);
				}
				else throw new ArgumentException("Invalid HAlign value.");
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool HorizontalAlignmentDefined{get{return GetFormatState().IsHorizontalAlignmentDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public IHyperlinks Hyperlinks{get{return this;}}

		///<summary>
		///For internal use.
		///</summary>
		public int IndentLevel
		{
			get{return GetFormatState().GetIndentLevel();}
			set
			{
				// ValidateIndentLevel runs before the loop, so an out-of-range level leaves every
				// cell unchanged.
				EnsureValid(); ValidateEdit(false, false, false, true); bool bHandled = false; SpreadsheetLimits.ValidateIndentLevel(value);
				CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null)
				{
					// A nonzero indent forces any alignment other than Left, Right or Distributed
					// to Left. Example: indent 2 on a Center cell stores indent 2 with Left, while
					// indent 0 keeps Center. The cell is rewritten when the indent, the adjusted
					// alignment or ApplyAlignment differs.
					HAlign alignment = cells.Current().HorizontalAlignment(); if(value != 0 && alignment != HAlign.Left && alignment != HAlign.Right && alignment != HAlign.Distributed) alignment = HAlign.Left; if(cells.Current().Indent() != value || cells.Current().HorizontalAlignment() != alignment || !cells.Current().ApplyAlignment())
						{CellFormat2 format = cells.GetEditable(); format.SetIndent(value); format.SetHorizontalAlignment(alignment); format.SetApplyAlignment(true); bHandled = true;}
					cells.MoveNext();
				}
				if(bHandled)CommitChange(CalcRequest.Formats);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public IInterior Interior{get{return GetFormatState().GetInterior();}}

		///<summary>
		///For internal use.
		///</summary>
		public bool IsEntireColumns{get{if(!struct96_0.IsFullColumn()) return false; CellRange[] areas = GetAreaArray(); if(areas != null)for(int index = 1 ; index < areas.Length ; index++) if(!areas[index].IsFullColumn())return false; return true;}}

		///<summary>
		///For internal use.
		///</summary>
		public bool IsEntireRows{get{if(!struct96_0.IsFullRow()) return false; CellRange[] areas = GetAreaArray(); if(areas != null)for(int index = 1 ; index < areas.Length ; index++) if(!areas[index].IsFullRow())return false; return true;}}

		///<summary>
		///For internal use.
		///</summary>
		public bool IsVolatileOrCircularFormula{get{EnsureValid(); if(struct96_0.IsSingleCell() && GetAreaArray() == null) {RunStore.RangeCursor cursor = worksheet.method_27(struct96_0.Top(), struct96_0.FirstColumn()); if(cursor.method_45()) return false; cursor.method_42(); return cursor.method_71();} throw new InvalidOperationException();}}

		///<summary>
		///For internal use.
		///</summary>
		public bool Locked
		{
			get{return GetFormatState().GetLocked();}
			set
			{
				EnsureValid(); ValidateEdit(false, false, false, true); bool bHandled = false;
				CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null)
				{
					// A cell is rewritten when its locked flag differs or ApplyProtection is off.
					// bHandled gates the single Formats commit.
					if(cells.Current().Locked() != value || !cells.Current().ApplyProtection())
						{CellFormat2 format = cells.GetEditable(); format.SetLocked(value); format.SetApplyProtection(true); bHandled = true;}
					cells.MoveNext();
				}
				if(bHandled)CommitChange(CalcRequest.Formats);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool LockedDefined{get{return GetFormatState().IsLockedDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public IRange MergeArea
		{
			get
			{
				// CheckSingleArea rejects ranges with several areas. The merged areas are the
				// first mergedAreaCount entries of worksheet.struct96_0, scanned in order.
				EnsureValid(); CheckSingleArea(); CellRange[] merged = worksheet.struct96_0; int count = worksheet.mergedAreaCount;
				// Only the cell at (Row, Column) is tested. The first merged area that contains it
				// is returned as a new CellArea.
				for(int index = 0 ; index < count ; index++) {CellRange area = merged[index]; if(area.ContainsRow(Row) && area.ContainsColumn(Column)) return new CellArea(worksheet, merged[index]);}
				// No merged area contains the cell, so the range itself is returned.
				return this;
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool MergeCells{get{EnsureValid(); return worksheet.HasRangeWithValue(Row, Column);} set{EnsureValid(); SetMerged(value);}}

		///<summary>
		///For internal use.
		///</summary>
		public bool MergeCellsDefined
		{
			get
			{
				// A single cell always reports true. Otherwise checking starts with struct96_0,
				// and later areas are taken from GetAreaArray by index.
				EnsureValid(); if(IsSingleCell()) return true; int areaIndex = 0; CellRange area = struct96_0;
				while(true)
				{
					// The first merged range that overlaps the current area decides the answer:
					// true only if it wholly contains that area. Example: for area A1:B2, a merged
					// range A1:C3 gives true, while B2:C3 overlaps without containing and gives
					// false.
					int count = worksheet.mergedAreaCount; CellRange[] merged = worksheet.struct96_0; for(int index = 0 ; index < count ; index++) if(merged[index].OverlapsRange(area)) return merged[index].ContainsRange(area);
					// An area that overlaps no merged range moves the check to the next area. When
					// every area has been checked without an overlap, the result is true.
					if((areaIndex += 1) >= GetAreaCount()) return true;
					area = GetAreaArray()[areaIndex];
				}
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public IName Name
		{
			get
			{
				// Names are matched only for ranges with a single area. Defined names are scanned
				// in order, and the first one whose RefersToArea matches this worksheet and
				// struct96_0 is returned; otherwise the result is null.
				EnsureValid(); if(GetAreaCount() == 1) {foreach(FormulaNodes.CellReference3 name in worksheet.parentWorkbook.GetDefinedNamesState().GetNames()) if(name.RefersToArea(worksheet, ref struct96_0)) return name;} return null;
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		internal NumberFormat2 GetNumberFormatObject()
		{
			return GetFormatState().GetNumberFormatObject();
		}

		///<summary>
		///For internal use.
		///</summary>
		public string NumberFormat
		{
			get
			{
				return GetFormatState().GetNumberFormat();
			}

			set
			{
				// A null value throws ArgumentNullException after ValidateEdit but before the
				// shared buffer is touched.
				EnsureValid(); ValidateEdit(false, false, false, true); WorkbookContext context = worksheet.workbookSet; if(value == null) throw new ArgumentNullException();
				// The text goes into the workbook set's shared formulaBuffer. If it is empty, the
				// general format is appended in its place, so "" acts as the general format.
				context.formulaBuffer.SetText(value); if(context.formulaBuffer.Length() == 0) context.method_79().AppendGeneralFormat(ref context.formulaBuffer);
				// AddEntry returning null means the text could not be parsed as a number format.
				// The exception comes before any cell is changed.
				NumberFormat2 numberFormat = worksheet.parentWorkbook.GetFontCollectionState().AddEntry(context.formulaBuffer, false); if(numberFormat == null) throw new ArgumentException("Invalid number format."); bool bHandled = false;
				CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null)
				{
					// A cell is rewritten when its number format differs from the entry AddEntry
					// returned, or when ApplyNumberFormat is off.
					if(cells.Current().NumberFormat() != numberFormat || !cells.Current().ApplyNumberFormat()){CellFormat2 format = cells.GetEditable(); format.SetNumberFormat(numberFormat); format.SetApplyNumberFormat(true); bHandled = true;}
					cells.MoveNext();
				}
				// RefreshNumberFormat runs even when no cell changed; only the commit depends on
				// bHandled.
				RefreshNumberFormat(); if(bHandled)CommitChange(CalcRequest.Formats);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public NumberFormatType NumberFormatType
		{
			get
			{
				// The switch reads the first-section kind of the top-left cell's number format.
				// The kind is masked with 0xFDFD first, so bits outside that mask never select a
				// case.
				EnsureValid(); NumberFormat2.SectionKind kind = worksheet.GetCellAt(Row, Column).NumberFormat().FirstKind(); switch(kind & (NumberFormat2.SectionKind)0xFDFD)
				{
				// When no masked bit is set, the unmasked kind is tested: Meridiem gives Time,
				// then Number gives Number, and anything else gives None.
				case NumberFormat2.SectionKind.None: if((kind & NumberFormat2.SectionKind.Meridiem) != 0) return NumberFormatType.Time; if((kind & NumberFormat2.SectionKind.Number) != 0) return NumberFormatType.Number; return NumberFormatType.None;
				case NumberFormat2.SectionKind.Literal: return NumberFormatType.General;
				case NumberFormat2.SectionKind.Number: case NumberFormat2.SectionKind.Literal | NumberFormat2.SectionKind.Number: return NumberFormatType.Number;
				case NumberFormat2.SectionKind.Date: return NumberFormatType.Currency;
				case NumberFormat2.SectionKind.Fraction: return NumberFormatType.Scientific;
				case NumberFormat2.SectionKind.Percent: return NumberFormatType.Percent;
				case NumberFormat2.SectionKind.Scientific: return NumberFormatType.Fraction;
				case NumberFormat2.SectionKind.Text: return NumberFormatType.Text;
				case NumberFormat2.SectionKind.Decimal: return NumberFormatType.Date;
				case NumberFormat2.SectionKind.Decimal | NumberFormat2.SectionKind.Time: return NumberFormatType.DateTime;
				case NumberFormat2.SectionKind.Time: return NumberFormatType.Time;
				// Any masked combination not listed above falls back to General.
				default: return NumberFormatType.General;
				}
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool NumberFormatDefined{get{return GetFormatState().IsNumberFormatDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public int Orientation
		{
			get
			{
				return GetFormatState().GetOrientation();
			}

			set
			{
				// Accepted values are -90 through 90 inclusive, plus 255. For example, 45 and 255
				// pass, while 91 or -91 throw ArgumentOutOfRangeException before any cell changes.
				EnsureValid(); ValidateEdit(false, false, false, true); if(value >= -90 && value <= 90 || value == 255)
				{
					bool bHandled = false;
					CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null)
					{
						if(cells.Current().TextRotation() != value || !cells.Current().ApplyAlignment())
							{CellFormat2 format = cells.GetEditable(); format.SetTextRotation(value); format.SetApplyAlignment(true); bHandled = true;}
						cells.MoveNext();
					}
					// Row heights are invalidated before the commit, and only when some cell's
					// rotation was actually rewritten.
					if(bHandled)
						{InvalidateRowHeights(); CommitChange(CalcRequest.Formats);}
				}
				else throw new ArgumentOutOfRangeException("Invalid Orientation.");
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool OrientationDefined{get{return GetFormatState().IsOrientationDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public int OutlineLevel
		{
			// Outline levels are stored zero-based, so the getter adds 1: a stored 0 reads as 1.
			get{EnsureValid(); CheckRowsOrColumns(); bool bDefined; return GetOutlineLevel(out bDefined) + 1;}
			set
			{
				// Public levels 1 to 8 are stored as 0 to 7, so 3 is stored as 2. The range check
				// runs before CheckRowsOrColumns and the protection check.
				EnsureValid(); if(value < 1 || value > 8) throw new ArgumentException("OutlineLevel must be between 1 and 8."); CheckRowsOrColumns(); worksheet.ThrowIfProtected(); SetOutlineLevel(value - 1); CommitChange(CalcRequest.Visibility);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool OutlineLevelDefined{get{EnsureValid(); bool bDefined = false; if((GetRangeFlags() & (RangeKind.ColumnsOnly | RangeKind.RowsOnly)) != 0) GetOutlineLevel(out bDefined); return bDefined;}}

		///<summary>
		///For internal use.
		///</summary>
		public PageBreak PageBreak
		{
			set
			{
				// Only Manual and None are accepted; any other value throws.
				EnsureValid(); switch(value)
				{
				// Manual adds a row break at Row unless Row is 0 or the range covers entire
				// columns. It adds a column break at Column unless Column is 0 or the range covers
				// entire rows. Example: a range at row 4, column 2 adds both breaks; one at row 0,
				// column 0 adds neither, so it throws.
				case PageBreak.Manual: bool bAdded = false; if(Row != 0 && !CoversEntireColumns()) {worksheet.EvenOddHeaderFooter.AddBreak(Row, 0, SpreadsheetLimits.MaxColumnIndex); bAdded = true;} if(Column != 0 && !CoversEntireRows()) {worksheet.FirstPageHeaderFooter.AddBreak(Column, 0, SpreadsheetLimits.MaxRowIndex); bAdded = true;} if(!bAdded)throw new InvalidOperationException("Unable to set manual page breaks."); return;
				// bAllColumns holds when the range spans every column, and bAllRows when it spans
				// every row. If both hold, all breaks are reset. If only bAllColumns holds, the
				// break at Row is removed; if only bAllRows holds, the break at Column is removed.
				// If neither holds, the switch breaks out to the final removal.
				case PageBreak.None: bool bAllColumns = CoversEntireRows() || struct96_0.FirstColumn() == 0 && struct96_0.LastColumn() == SpreadsheetLimits.MaxColumnIndex; bool bAllRows = CoversEntireColumns() || struct96_0.Top() == 0 && struct96_0.Bottom() == SpreadsheetLimits.MaxRowIndex; if(bAllColumns) if(bAllRows) {worksheet.EvenOddHeaderFooter.Reset(); worksheet.FirstPageHeaderFooter.Reset(); return;} else {worksheet.EvenOddHeaderFooter.RemoveBreaksAt(Row);return;} else if(bAllRows) {worksheet.FirstPageHeaderFooter.RemoveBreaksAt(Column);return;} break;
				default: throw new ArgumentOutOfRangeException("Invalid PageBreak.");
				}
				// Reached only by None on a range that spans neither all rows nor all columns.
				// Breaks at both Row and Column are removed.
				worksheet.EvenOddHeaderFooter.RemoveBreaksAt(Row); worksheet.FirstPageHeaderFooter.RemoveBreaksAt(Column);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public char PrefixCharacter
		{
			get{return GetFormatState().GetPrefixCharacter();}
		}

		///<summary>
		///For internal use.
		///</summary>
		public void SetPrefixCharacter(char prefix)
		{
			// Only '\0' (no prefix) and '\'' (quote prefix) are accepted; anything else throws
			// before any cell is visited.
			EnsureValid(); ValidateEdit(true, true, false, true); bool hasPrefix; switch(prefix)
			{
			case '\0': hasPrefix = false; break;
			case '\'': hasPrefix = true; break;
			default: throw new ArgumentException("PrefixCharacter must be '\\0' or '\\''.");
			}
			bool bHandled = false;
			CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null)
			{
				// Only the quote-prefix flag is compared and set. Unlike the other format setters,
				// no Apply flag is touched.
				if(cells.Current().QuotePrefix() != hasPrefix)
					{cells.GetEditable().SetQuotePrefix(hasPrefix); bHandled = true;}
				cells.MoveNext();
			}
			if(bHandled)
				CommitChange(CalcRequest.Formats);
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool PrefixCharacterDefined{get{return GetFormatState().IsPrefixCharacterDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public IRange Range{get{return Cells;}}

		/// <summary>
		/// Both outputs come from the top-left corner of struct96_0.
		/// </summary>
		internal void GetRowAndColumn(out int row, out int column) {row = struct96_0.Top(); column = struct96_0.FirstColumn();}

		///<summary>
		///For internal use.
		///</summary>
		public int Row{get{return struct96_0.Top();}}

		///<summary>
		///For internal use.
		///</summary>
		public int RowCount{get{return struct96_0.RowCount();}}

		///<summary>
		///For internal use.
		///</summary>
		public double RowHeight{get{EnsureValid(); bool bDefined; return GetRowHeight(out bDefined);} set{EnsureValid(); SetRowHeight(value);}}

		///<summary>
		///For internal use.
		///</summary>
		public bool RowHeightDefined{get{EnsureValid(); bool bDefined; GetRowHeight(out bDefined); return bDefined;}}

		///<summary>
		///For internal use.
		///</summary>
		public IRange Rows{get{return GetSubRange(RangeKind.RowsOnly);}}

		///<summary>
		///For internal use.
		///</summary>
		public bool ShowDetail
		{
			get
			{
				// Rows are checked first: a whole-row range must be a single row and is read from
				// rowFlagMap with SummaryBelow. Any other range must be a single column and is
				// read from columnFlagMap with SummaryRight.
				EnsureValid(); CheckRowsOrColumns(); if(CoversEntireRows()) {CheckSingleRow(); return worksheet.IsRunBoundaryClear(ref worksheet.rowFlagMap, struct96_0.Top(), worksheet.OutlinePrefs.SummaryBelow);} CheckSingleColumn(); return worksheet.IsRunBoundaryClear(ref worksheet.columnFlagMap, struct96_0.FirstColumn(), worksheet.OutlinePrefs.SummaryRight);
			}

			set
			{
				// Drawing objects across the whole sheet are updated for the row or column
				// direction before the outline state changes.
				EnsureValid(); CheckRowsOrColumns(); worksheet.ThrowIfProtected(); bool bEntireRows = CoversEntireRows(); worksheet.UpdateDrawingObjects(0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex, bEntireRows, !bEntireRows, false);
				if(bEntireRows) {CheckSingleRow(); worksheet.SetDetailHidden(ref worksheet.rowFlagMap, struct96_0.Top(), worksheet.OutlinePrefs.SummaryBelow, value);} else {CheckSingleColumn(); worksheet.SetDetailHidden(ref worksheet.columnFlagMap, struct96_0.FirstColumn(), worksheet.OutlinePrefs.SummaryRight, value);}
				// The setter finishes through ApplyChange with SheetChangeKind.Outline instead of
				// CommitChange.
				worksheet.ApplyChange(SheetChangeKind.Outline);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool ShrinkToFit
		{
			// Follows the shared setter pattern with ApplyAlignment, committing Formats only when
			// some cell changed.
			get{return GetFormatState().GetShrinkToFit();} set{EnsureValid(); ValidateEdit(false, false, false, true); bool bHandled = false; CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null) {if(cells.Current().ShrinkToFit() != value || !cells.Current().ApplyAlignment()){CellFormat2 format = cells.GetEditable(); format.SetShrinkToFit(value); format.SetApplyAlignment(true); bHandled = true;} cells.MoveNext();} if(bHandled)CommitChange(CalcRequest.Formats);}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool ShrinkToFitDefined{get{return GetFormatState().IsShrinkToFitDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public IStyle Style{get{return GetFormatState().GetStyle();} set{EnsureValid(); ValidateEdit(false, false, false, true); if(ApplyStyle(((ItemEta)(object)value).method_34())) CommitChange(CalcRequest.Formats);}}

		internal bool ApplyStyle(CellFormat2 style)
		{
			// A cell is skipped when IsSameAs reports that it already matches the style. Otherwise
			// the style becomes its parent and SetStyleXf(false) is applied. The return value
			// tells the Style setter whether to commit.
			bool bHandled = false; CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null) {if(!cells.Current().IsSameAs(style)){CellFormat2 format = cells.GetEditable(); format.SetParent(style); format.SetStyleXf(false); bHandled = true;} cells.MoveNext();} return bHandled;
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool StyleDefined{get{return GetFormatState().IsStyleDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public string Text{get{EnsureValid(); if(IsSingleCell())return worksheet.GetCellText(struct96_0.Top(), struct96_0.FirstColumn()); return null;}}

		///<summary>
		///For internal use.
		///</summary>
		public IValidation Validation{get{return new RangeValidation(this);}}

		///<summary>
		///For internal use.
		///</summary>
		public bool ValidationDefined{get{EnsureValid(); return worksheet.DataValidations.AllItemsEditable(this);}}

		private void PropagateFormula(bool bOK, ref CalcRequest request)
		{
			// The source is the top-left cell of struct96_0, which the caller has already written.
			int sourceRow = struct96_0.Top(); int sourceColumn = struct96_0.FirstColumn(); int areaIndex = 0;
			do
			{
				CellRange area = GetArea(areaIndex);
				// An area that is exactly the source cell needs no copy. Any other area, including
				// one that contains the source cell, is pasted into.
				bool bSourceOnly = area.Top() == sourceRow && area.Bottom() == sourceRow && area.FirstColumn() == sourceColumn && area.LastColumn() == sourceColumn;
				if(!bSourceOnly)
				{
					// Each area's pastes sit inside one workbook batch. EndEdit always runs in
					// the finally block, so a failing paste still closes the batch.
					worksheet.parentWorkbook.BeginEdit();
					try
					{
						if(worksheet.IsRecalcPending)
						{
							// While a recalculation is pending, the flag is cleared for the
							// pastes. The finally block restores it to true even if a paste
							// throws.
							worksheet.IsRecalcPending = false; int firstRow = area.Top(); int lastRow = area.Bottom();
							try
							{
								// runEnd starts one row above the area, so the first search begins
								// at firstRow.
								int runStart = 0; int runEnd = firstRow - 1;
								while(runEnd < lastRow)
								{
									// Each run found is pasted on its own, and the loop stops when
									// no run is found or runEnd reaches lastRow. Example: if runs
									// 10-19 and 30-39 are found in rows 10-50, there are two
									// pastes, and then a failed search from row 40 ends the loop.
									if(!worksheet.TryFindNextRowRunForward(runEnd + 1, lastRow, ref runStart, ref runEnd)) break;
									// The source cell is pasted over the run's rows and the full
									// column span of the area. request is passed by ref, so each
									// paste can change what the caller commits.
									worksheet.PasteRangeFrom(worksheet, sourceRow, sourceColumn, sourceRow, sourceColumn, runStart, area.FirstColumn(), runEnd, area.LastColumn(), false, bOK, false, true, true, false, false, PasteOperation.None, false, ref request, false, false, false, false, false);
								}
							}
							finally {worksheet.IsRecalcPending = true;}
						}
						else
							worksheet.PasteRangeFrom(worksheet, sourceRow, sourceColumn, sourceRow, sourceColumn, area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn(), false, bOK, false, true, true, false, false, PasteOperation.None, false, ref request, false, false, false, false, false);
					}
					finally {worksheet.parentWorkbook.EndEdit();}
				}
			}
			while((areaIndex += 1) < GetAreaCount());
		}

		private object[,] GetValuesArray()
		{
			// The array is zero-based and sized from struct96_0 alone. Example: 3 rows by 2
			// columns starting at row 5, column 1 gives object[3,2], with values[0,0] read from
			// (5,1) and values[2,1] from (7,2).
			object[,] values = new object[struct96_0.RowCount(), struct96_0.ColumnCount()]; for(int row = 0 ; row < struct96_0.RowCount() ; row++) for(int column = 0 ; column < struct96_0.ColumnCount() ; column++) values[row, column] = worksheet.GetCellValue(struct96_0.Top() + row, struct96_0.FirstColumn() + column); return values;
		}

		///<summary>
		///For internal use.
		///</summary>
		public object Value
		{
			get
			{
				// A single cell yields its scalar value; any larger range yields the array from
				// GetValuesArray.
				EnsureValid(); if(struct96_0.IsSingleCell()) return worksheet.GetCellValue(struct96_0.Top(), struct96_0.FirstColumn()); return GetValuesArray();
			}

			set
			{
				EnsureValid(); ValidateEdit(true, false, false, true); CalcRequest request = CalcRequest.Values; int row = struct96_0.Top(); int column = struct96_0.FirstColumn(); bool bOK;
				// A single cell is written directly, with no propagation.
				if(IsSingleCell())
					worksheet.SetCellValue(row, column, value, out bOK, this); else
				{
					// A two-dimensional object array is written cell by cell over struct96_0's
					// rows and columns. It needs at least RowCount by ColumnCount elements or
					// indexing throws, and extra elements are ignored. Any other value is written
					// to the top-left cell and then copied over all areas by PropagateFormula.
					object[,] values = value as object[,]; if(values != null)
					{
						for(int rowOffset = 0 ; rowOffset < struct96_0.RowCount() ; rowOffset++)
							for(int columnOffset = 0 ; columnOffset < struct96_0.ColumnCount() ; columnOffset++)
								worksheet.SetCellValue(row + rowOffset, column + columnOffset, values[rowOffset, columnOffset], out bOK, this);
					}
					else {worksheet.SetCellValue(row, column, value, out bOK, this); PropagateFormula(bOK, ref request);}
				}
				// In the scalar path, request may already have been changed by PropagateFormula.
				CommitChange(request);
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public SpreadsheetGear.ValueType ValueType {get {EnsureValid(); return worksheet.GetColumnRuns(Column).GetValue(Row);}}

		///<summary>
		///For internal use.
		///</summary>
		public VAlign VerticalAlignment
		{
			get{return GetFormatState().GetVerticalAlignment();}
			set
			{
				// An alignment that fails IsValidVAlign throws ArgumentException after
				// ValidateEdit but before any cell changes.
				EnsureValid(); ValidateEdit(false, false, false, true); if(SpreadsheetLimits.IsValidVAlign(value)) {bool bHandled = false;
				CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null) {if(cells.Current().VerticalAlignment() != value || !cells.Current().ApplyAlignment()){CellFormat2 format = cells.GetEditable(); format.SetVerticalAlignment(value); format.SetApplyAlignment(true); bHandled = true;} cells.MoveNext();}
				if(bHandled)
					CommitChange(CalcRequest.Formats);}
				else throw new ArgumentException("VerticalAlignment");
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool VerticalAlignmentDefined{get{return GetFormatState().IsVerticalAlignmentDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public double Width
		{
			get
			{
				// The sum comes from SumRowHeightPointsInRange over the first to last column of
				// struct96_0, using GetFormatSet.
				EnsureValid(); return worksheet.SumRowHeightPointsInRange(GetFormatSet(), struct96_0.FirstColumn(), struct96_0.LastColumn());
			}
		}

		IWorkbookSet IRange.WorkbookSet{get{return worksheet.GetWorkbookSet();}}

		///<summary>
		///For internal use.
		///</summary>
		internal WorkbookContext GetWorkbookData() {return worksheet.GetWorkbookSet();}

		IWorksheet IRange.Worksheet{get{return worksheet;}}

		///<summary>
		///For internal use.
		///</summary>
		internal Worksheet2 GetWorksheet() {return worksheet;}

		///<summary>
		///For internal use.
		///</summary>
		public bool WrapText
		{
			get{return GetFormatState().GetWrapText();}

			set
			{
				EnsureValid(); ValidateEdit(false, false, false, true); bool bHandled = false;
				CellEnumerator cells = new CellEnumerator(this, false); while(cells.Current() != null)
				{
					// A cell is rewritten when its wrap flag differs or ApplyAlignment is off.
					if(cells.Current().WrapText() != value || !cells.Current().ApplyAlignment())
						{CellFormat2 format = cells.GetEditable(); format.SetWrapText(value); format.SetApplyAlignment(true); bHandled = true;}
					cells.MoveNext();
				}
				// Row heights are invalidated only when a cell actually changed, before the
				// Formats commit.
				if(bHandled)
					{InvalidateRowHeights(); CommitChange(CalcRequest.Formats);}
			}
		}

		///<summary>
		///For internal use.
		///</summary>
		public bool WrapTextDefined{get{return GetFormatState().IsWrapTextDefined();}}

		///<summary>
		///For internal use.
		///</summary>
		public void Activate()
		{
			// The range's sheet is activated first. The current active cell and the selection come
			// from OutlineSettings.
			EnsureValid(); ActivateSheet(); Worksheet2.ColumnOutline windowInfo = worksheet.OutlineSettings; CellArea active = windowInfo.GetActiveCell(); int row = Row; int column = Column;
			// Nothing is reselected when the active cell already sits at the range's top-left
			// corner and Selection is null.
			if(active.Row != row || active.Column != column || windowInfo.Selection != null)
			{
				// A multi-cell range makes only its top-left cell active.
				active = IsSingleCell() ? this : new CellArea(worksheet, row, column);
				// The existing selection is kept when TryFindArea finds the cell in it, and index
				// becomes the matching area. Otherwise the selection collapses to the active cell
				// at area 0.
				CellArea selection = windowInfo.GetSelectionRange(); int index = windowInfo.GetActiveCellId(); if(!selection.TryFindArea(row, column, ref index)) {selection = active; index = 0;} windowInfo.ActivePane2.SetRange(active, index, selection, true);
			}
			// The window notification is sent even when no reselection took place.
			worksheet.NotifyWindowInfoChanged(windowInfo, ActivateKind.Selection);
		}

		///<summary>
		///For internal use.
		///</summary>
		public IComment AddComment(string text)
		{
			// Only ranges with a single area are allowed. A cell that already has a comment throws
			// with its address in the message.
			EnsureValid(); CheckSingleArea(); if(Comment != null) throw new InvalidOperationException(Address + " already contains a comment");
			int r = Row; int c = Column; double l, t, w, h;
			// The comment shape is placed using the top-left cell's bounds in points.
			worksheet.GetCellBoundsPoints(r, c, out l, out t, out w, out h);
			return worksheet.GetShapes().AddComment(text, r, c, l, t, w, h);
		}
	}
}
