/*
 * Keeps a worksheet's data validation rules, one DataValidation per rule, each holding a packed
 * flag word, four message strings, two formula slots and the set of cells it covers. The set
 * writes its items to XML and binary records and reads them back, answers whether cells pass, and
 * manages one drop-down shape. That shape is placed beside the active cell when the cell carries a
 * List rule with its drop-down enabled, and is hidden or deleted otherwise. Most edits to an
 * item's type or cells call RefreshPromptShape, which reaches the owning sheet only for List
 * rules. Formula text is built in a buffer shared by the workbook set, so each BuildFormulaText
 * call clears it first and copies the result out before returning.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Drawing;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab {
	internal partial class DataValidationSet {

		/// <summary>
		/// Writes nothing when there are no items. The window attributes appear only when at least
		/// one of anchorRow and anchorCol is nonzero; anchorRow goes to xWindow and anchorCol to
		/// yWindow. Each item then writes its own dataValidation child in stored order.
		/// </summary>
		internal  void WriteXml(ElementWriter2 writer)
		{
			int total = count;
			if (total != 0)
			{
				writer.WriteStartElement("dataValidations");
				if ((anchorRow | anchorCol) != 0)
				{
					writer.WriteIntAttribute("xWindow", anchorRow);
					writer.WriteIntAttribute("yWindow", anchorCol);
				}
				writer.WriteIntAttribute("count", total);
				for (int j = 0; j < total; j++)
				{
					items[j].WriteXmlElement(writer);
				}
				writer.CloseElement();
			}
		}

		/// <summary>
		/// Adds an item only when the reader's sync object reports support; otherwise nothing is
		/// read from the record. The new item is stored at index count, which then grows by one.
		/// </summary>
		internal  void ReadValidation(BiffRecordWriter reader)
		{
			if (reader.GetSync().IsSupported())
			{
				DataValidation validation;
				validation = new DataValidation(sheet);
				validation.ReadBinary(reader);
				items[count++] = validation;
			}
		}

		/// <summary>
		/// Each incoming validation is handled in list order. Its ranges are first passed to the
		/// set's ApplyRange, then GetOrAddItem returns either an existing item or the incoming one
		/// itself. When an existing item comes back, the incoming cells are added to it. In both
		/// cases RefreshPromptShape runs on the item that ends up holding the cells.
		/// </summary>
		internal  void MergeValidations(System.Collections.Generic.List<DataValidation> validations)
		{
			for (int i = validations.Count, j = 0; j < i; j++)
			{
				DataValidation validation;
				validation = validations[j];
				this.ApplyRange(validation.GetRanges());
				DataValidation existing;
				existing = this.GetOrAddItem(validation);
				if (existing != validation)
				{
					existing.CopyRangesFrom(validation);
				}
				existing.RefreshPromptShape();
			}
		}

		/// <summary>
		/// Each item adds its own copy for the area through AddCopyTo; result is passed by ref, so
		/// an item may create or replace the list.
		/// </summary>
		internal  void CollectValidations(CellArea area, ref System.Collections.Generic.List<DataValidation> result)
		{
			for (int i = 0; i < count; i++)
			{
				items[i].AddCopyTo(area, ref result);
			}
		}

		/// <summary>
		/// Finds the first item, in stored order, that contains the active cell, has type List and
		/// shows its drop-down. If one exists, the shape is created if needed, then placed and
		/// filled, and the method returns. Otherwise any recorded shape is deleted when deleteShape
		/// is true, or hidden when false. Once no shape remains, objectId returns to -1 and both
		/// anchors return to 0.
		/// </summary>
		internal  void UpdatePromptShape(bool deleteShape)
		{
			if (count != 0)
			{
				ColumnOutline outline = sheet.OutlineSettings;
				SpreadsheetGear.IRange range;
				range = outline.ActiveCell;
				int row = range.Row;
				int column = range.Column;

				DataValidation match = null;
				for (int k = 0; k < count; k++)
				{
					DataValidation candidate = items[k];
					if (candidate.ContainsPoint(row, column) && candidate.GetValidationType() == SpreadsheetGear.ValidationType.List && candidate.GetShowDropDown())
					{
						match = candidate;
						break;
					}
				}

				if (match != null)
				{
					double height;
					double rowHeight;
					EnsurePromptShape();
					height = 19;
					matchedShape.Height = height;
					rowHeight = sheet.GetRowHeightInPoints(row);
					double top;
					top = outline.RowToPoints(row);
					// The shape is 19 points high and sits on the bottom edge of the row, but
					// never higher than one point below the row's top. For a 15-point row, top +
					// (15 - 19) is top - 4, so Max picks top + 1; for a 30-point row it picks top
					// + 11.
					matchedShape.Top = System.Math.Max(top + 1,
						top + (double)(rowHeight - height));

					double width;
					width = 15;
					matchedShape.Width = width;
					// Fifteen points wide, starting one point right of the active column's right
					// edge, which is the left edge of column + 1.
					matchedShape.Left = outline.ColumnToPoints(column + 1) + 1;

					ControlEnums control;
					control = matchedShape.Obj;
					// Only a shape with a control object gets the list items for the active cell,
					// the formula results and a link to that single cell's address in the
					// workbook's reference style. NotifyChanged follows these updates.
					if (control != null)
					{
						bool hasBlankItem;
						control.SetItemStrings(match.GetListItems(row, column, out hasBlankItem));
						control.SetItemFormulas(match.FormulaRefs);

						WorkbookContext context;
						context = sheet.GetWorkbookSet();
						control.LinkToFormula(((SpreadsheetGear.IWorkbookSet)context).GetAddress(row, column, row, column, 0, 0, true, true, true, true, false, context.GetReferenceStyle()), false);
						matchedShape.NotifyChanged(ObjectChangeKind.const_7);
					}
					matchedShape.PoppedUp = DrawingTypes.ShapeImpl.PopState.PoppedUp;
					return;
				}
			}

			// -1 means no shape id is recorded, so there is nothing to hide or delete.
			if (!(objectId == -1))
			{
				if (matchedShape == null)
				{
					matchedShape = sheet.GetShapes().FindByObjectId(objectId);
				}
				if (matchedShape != null)
				{
					if (deleteShape)
					{
						matchedShape.Delete();
						matchedShape = null;
					}
					else
					{
						matchedShape.Visible = false;
						matchedShape.PoppedUp = DrawingTypes.ShapeImpl.PopState.Hidden;
					}
				}
				// Reached when the shape was just deleted or could not be found by its id.
				// Clearing the id and anchors stops later lookups from searching for it again.
				if (matchedShape == null)
				{
					objectId = -1;
					DataValidationSet owner;
					owner = this;
					anchorCol = 0;
					owner.anchorRow = 0;
				}
			}
		}

		/// <summary>
		/// Returns the cached shape, or looks it up by objectId when only the id is known. A failed
		/// lookup clears the id, sets both anchors to 0 and returns null, so callers treat the
		/// shape as absent.
		/// </summary>
		internal  DrawingTypes.ShapeImpl GetPromptShape()
		{
			if (matchedShape != null)
			{
				return matchedShape;
			}
			if (objectId != -1)
			{
				matchedShape = sheet.GetShapes().FindByObjectId(objectId);
				if (matchedShape != null)
				{
					return matchedShape;
				}
				objectId = -1;
				DataValidationSet owner;
				owner = this;
				anchorCol = 0;
				owner.anchorRow = 0;
			}
			return null;
		}

		/// <summary>
		/// Compares by reference with the cached shape only. When nothing is cached, only a null
		/// shape matches, even if objectId is set.
		/// </summary>
		internal  bool IsPromptShape(IShape shape)
		{
			return shape == matchedShape;
		}

		/// <summary>
		/// Reuses the shape GetPromptShape finds. Otherwise it adds a new validation drop-down to
		/// the sheet and records its ObjID, so GetPromptShape can find it again after the cached
		/// reference is dropped.
		/// </summary>
		private  DrawingTypes.ShapeImpl EnsurePromptShape()
		{
			GetPromptShape();
			if (matchedShape != null)
			{
				return matchedShape;
			}
			matchedShape = sheet.GetShapes().AddValidationDropDown();
			objectId = matchedShape.ObjID;
			return matchedShape;
		}

		/// <summary>
		/// Checks each area of the CellArea in turn, scanning items in stored order. An item whose
		/// ContainsCell is true for the area decides it: every cell is tested with method_66, and
		/// the scan of items ends. An item that only overlaps part of the area is checked with
		/// CoversAllCells, and the scan continues. Any failure returns false at once. Areas no item
		/// touches pass, and an empty CellArea returns true.
		/// </summary>
		internal  bool AreCellsValid(CellArea area)
		{
			int areaCount, index;
			areaCount = area.GetAreaCount();
			for (index = 0; index < areaCount; index++)
			{
				CellRange range;
				range = area.GetArea(index);

				DataValidation validation;

				int j;
				for (j = 0; j < count; j++)
				{
					validation = items[j];
					if (validation.ContainsRangeOf(range))
					{
						if (validation.ContainsCell(range))
						{
							if (!sheet.method_66(range, validation))
							{
								return false;
							}
							break;
						}
						if (!validation.CoversAllCells(range))
						{
							return false;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Writes a DVal header record carrying the set's flags, both anchors, the shape id and a
		/// block count, then one record group per item. Nothing is written when the set is empty.
		/// </summary>
		internal  void WriteBinary(BiffRecordWriter writer)
		{
			if (count != 0)
			{
				int blocks;
				blocks = 0;
				for (int i = 0; i < count; i++)
				{
					// Adds the item's range count divided by RecordBlockSize, rounded up. With a
					// block size of B, an item with 0 ranges adds 0, one with B ranges adds 1 and
					// one with B + 1 ranges adds 2.
					blocks += (items[i].CountRanges() + RecordBlockSize - 1) / RecordBlockSize;
				}
				writer.WriteRecordHeader(BiffRecordWriter.RecordType2.DVal);
				writer.WriteShort((ushort)flags);
				writer.WriteInt32(anchorRow);
				writer.WriteInt32(anchorCol);
				writer.WriteInt32(objectId);
				writer.WriteInt32(blocks);
				writer.FinishRecord();
				for (int j = 0; j < count; j++)
				{
					items[j].Write(writer);
				}
			}
		}

		internal partial class DataValidation {

			/// <summary>
			/// Reset clears only CacheStamp; CachedRow, CachedColumn, HasBlankListItem and
			/// CachedFormulas keep their values.
			/// </summary>
			internal  int CachedRow;
			internal  int CachedColumn;
			internal  int CacheStamp;
			internal  bool HasBlankListItem;
			internal  string[] CachedFormulas;
			internal  FormulaNodes.ResultSink[] FormulaRefs;
			/// <summary>
			/// Packed settings. Bits 0-3 hold the validation type and bits 4-6 the alert style. Bit
			/// 7 (0x80) is the strict flag, bit 8 (0x100) allow blank, and bit 9 (0x200) is set
			/// when the drop-down is hidden. Bit 18 (0x40000) is show input message, bit 19
			/// (0x80000) show error message, and bits 20-23 hold the operator. IsEquivalentTo
			/// compares the whole word.
			/// </summary>
			private  uint Flags;
			private  string PromptTitle;
			private  string ErrorTitle2;
			private  string Prompt;
			private  string ErrorMessage2;
			private  FormulaNodes.FormulaSlot Formula12;
			private  FormulaNodes.FormulaSlot Formula22;
			/// <summary>
			/// Cells covered by this rule, bounded by the sheet's maximum row and column. RangeSet
			/// calls take the column before the row, so the methods here swap their arguments.
			/// </summary>
			private  RangeSet Ranges;
			private  Worksheet2 Owner;

			private  FormulaNodes.ResultSink ComparisonValue;

			/// <summary>
			/// Starts with no flag bits set, no cells, empty message strings and empty formula
			/// slots; Clone and ReadBinary build on this state.
			/// </summary>
			internal DataValidation(Worksheet2 owner)
			{
				Owner = owner;
				Ranges = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
				ErrorMessage2 = (ErrorTitle2 = (Prompt = (PromptTitle = "")));
				Formula12 = new FormulaNodes.FormulaSlot();
				Formula22 = new FormulaNodes.FormulaSlot();
			}

			/// <summary>
			/// Turns on allow blank, show input message and show error message (0x100, 0x40000,
			/// 0x80000), then packs type, style and operator. UpdateListFlag runs after the
			/// formulas are assigned because it inspects formula 1.
			/// </summary>
			internal DataValidation(Worksheet2 owner, SpreadsheetGear.ValidationType type, SpreadsheetGear.ValidationAlertStyle alertStyle, SpreadsheetGear.ValidationOperator validationOperator, FormulaNodes.FormulaNode formula1, FormulaNodes.FormulaNode formula2) : this(owner)
			{
				Flags = 256u | 262144u | 524288u;
				SetValidationType(type);
				SetErrorStyle(alertStyle);
				SetOperator(validationOperator);
				CalcEngine engine;
				engine = owner.GetCalcEngine();
				Formula12.Assign(engine, formula1);
				Formula22.Assign(engine, formula2);
				UpdateListFlag();
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  SpreadsheetGear.ValidationAlertStyle GetErrorStyle()
			{
				return (SpreadsheetGear.ValidationAlertStyle)(int)((Flags >> 4) & 7);
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetErrorStyle(SpreadsheetGear.ValidationAlertStyle value)
			{
				// 0xFFFFFF8F clears bits 4-6 before the new style is shifted in.
				Flags = ((Flags & 0xFFFFFF8F) | ((uint)value << 4));
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  bool GetShowDropDown()
			{
				// The bit is inverted: a clear 0x200 means the drop-down shows, so new rules show
				// it by default.
				return (Flags & 0x200) == 0;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetShowDropDown(bool value)
			{
				if (!value)
				{
					Flags |= 512 ;
				}
				else
				{
					Flags &= 0xFFFFFDFF;
				}
				RefreshPromptShape();
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  string GetErrorMessage()
			{
				return ErrorMessage2;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetErrorMessage(string value)
			{
				// Every message string passes through ValidateStringLength before it is stored.
				ErrorMessage2 = SpreadsheetLimits.ValidateStringLength(value);
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  string GetErrorTitle()
			{
				return ErrorTitle2;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetErrorTitle(string value)
			{
				ErrorTitle2 = SpreadsheetLimits.ValidateStringLength(value);
			}

			/// <summary>
			/// Display text relative to the given cell, built with the owner's formatter; see
			/// BuildFormulaText.
			/// </summary>
			internal  string GetFormula1Text(int row, int column)
			{
				return BuildFormulaText(Owner.GetFormatter(), Formula12.GetNode(), row, column, false);
			}

			internal  string GetFormula2Text(int row, int column)
			{
				return BuildFormulaText(Owner.GetFormatter(), Formula22.GetNode(), row, column, false);
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  bool GetAllowBlank()
			{
				return (Flags & 0x100) != 0;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetAllowBlank(bool value)
			{
				if (value)
				{
					Flags |= 256 ;
				}
				else
				{
					Flags &= 0xFFFFFEFF;
				}
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  string GetPrompt()
			{
				return Prompt;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetPrompt(string value)
			{
				Prompt = SpreadsheetLimits.ValidateStringLength(value);
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  string GetPromptTitle()
			{
				return PromptTitle;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetPromptTitle(string value)
			{
				PromptTitle = SpreadsheetLimits.ValidateStringLength(value);
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  SpreadsheetGear.ValidationOperator GetOperator()
			{
				// Bits 20-23, so the result is in the range 0-15.
				return (SpreadsheetGear.ValidationOperator)(int)((Flags >> 20) & 15);
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetOperator(SpreadsheetGear.ValidationOperator value)
			{
				// 0xFF0FFFFF clears bits 20-23 before the operator is shifted in.
				Flags = ((Flags & 0xFF0FFFFF) | ((uint)value << 20));
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  RangeSet GetRanges()
			{
				return Ranges;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  bool GetShowErrorMessage()
			{
				return (Flags & 0x80000) != 0;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetShowErrorMessage(bool value)
			{
				if (value)
				{
					Flags |= 524288 ;
				}
				else
				{
					Flags &= 0xFFF7FFFF;
				}
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  bool GetShowInputMessage()
			{
				return (Flags & 0x40000) != 0;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetShowInputMessage(bool value)
			{
				if (value)
				{
					Flags |= 262144 ;
				}
				else
				{
					// 4294705151 is 0xFFFBFFFF, which clears only bit 18.
					Flags &= 4294705151u;
				}
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  bool GetStrictFlag()
			{
				return (Flags & 0x80) != 0;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetStrictFlag(bool value)
			{
				if (value)
				{
					Flags |= 128 ;
				}
				else
				{
					// 4294967167 is 0xFFFFFF7F, which clears only bit 7.
					Flags &= 4294967167u;
				}
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  SpreadsheetGear.ValidationType GetValidationType()
			{
				return (SpreadsheetGear.ValidationType)(int)(Flags & 15);
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  void SetValidationType(SpreadsheetGear.ValidationType value)
			{
				// RefreshPromptShape runs before and after the bits change, so a switch into List
				// and a switch away from List each reach the owner.
				RefreshPromptShape();
				SetTypeBits(value);
				RefreshPromptShape();
			}

			internal void SetTypeBits(SpreadsheetGear.ValidationType value)
			{
				// 4294967280 is 0xFFFFFFF0. It clears bits 0-3 and ORs in the new type without any
				// refresh, unlike SetValidationType.
				Flags = ((Flags & 4294967280u) | (uint)value);
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal  bool IsValid()
			{
				// A rule with no cells left counts as not valid.
				return !Ranges.IsEmpty();
			}

			internal  void Reset()
			{
				CacheStamp = 0;
			}

			internal  void AddArea(int firstRow, int firstColumn, int lastRow, int lastColumn)
			{
				Ranges.Add(firstColumn, firstRow, lastColumn, lastRow);
				RefreshPromptShape();
			}

			internal  void AddArea(CellArea area)
			{
				Ranges.Add(area);
				RefreshPromptShape();
			}

			internal  void CopyRangesFrom(DataValidation source)
			{
				Ranges.Add(source.Ranges);
				RefreshPromptShape();
			}

			internal  void UpdateListFlag()
			{
				// Strict is set only for List rules whose formula 1 is a NumericConstantNode, the
				// node type BuildFormulaText reads list text from. Any other type or formula
				// clears it.
				this.SetStrictFlag(GetValidationType() == SpreadsheetGear.ValidationType.List && Formula12.GetNode() is FormulaNodes.NumericConstantNode);
			}

			internal  void RefreshPromptShape()
			{
				if (GetValidationType() == SpreadsheetGear.ValidationType.List)
				{
					// Only List rules reach the owner's SetFlag0.
					Owner.SetFlag0();
				}
			}

			internal  void Move(int firstRow, int firstColumn, int lastRow, int lastColumn)
			{
				// Removes the rectangle from this rule's cells; Recalculate uses it to detach a
				// run of cells.
				Ranges.Subtract(firstColumn, firstRow, lastColumn, lastRow);
				RefreshPromptShape();
			}

			internal  void ApplyRange(RangeSet ranges)
			{
				// Removes every cell in ranges from this rule.
				Ranges.Subtract(ranges);
				RefreshPromptShape();
			}

			internal  bool OverlapsRanges(CellArea area)
			{
				return Ranges.Contains(area);
			}

			internal  bool ContainsCell(CellRange range)
			{
				return Ranges.Contains(range);
			}

			/// <summary>
			/// The column comes first in the RangeSet call.
			/// </summary>
			internal  bool ContainsPoint(int row, int column)
			{
				return Ranges.Contains(column, row);
			}

			/// <summary>
			/// Copies the flags and the four strings, then each formula. A formula is translated
			/// through translator when one is given, with its call stack released after each
			/// translation; otherwise the same node is assigned. A null formula in source leaves
			/// this rule's formula as it was. Cells are replaced only when copyRanges is true.
			/// </summary>
			internal  void CopyFrom(FormulaNodes.ChartEventArgs translator, DataValidation source, bool copyRanges)
			{
				Flags = source.Flags;
				PromptTitle = source.PromptTitle;
				ErrorTitle2 = source.ErrorTitle2;
				Prompt = source.Prompt;
				ErrorMessage2 = source.ErrorMessage2;
				CalcEngine engine;
				engine = Owner.GetCalcEngine();
				FormulaNodes.FormulaNode formula;
				formula = source.Formula12.GetNode();
				if (formula != null)
				{
					if (translator != null)
					{
						this.Formula12.Assign(engine, translator.method_15(formula, 0, 0, 0, 0, CalcMode2.Normal, null, false));
						translator.method_0().ReleaseCallStack();
					}
					else
					{
						this.Formula12.Assign(engine, formula);
					}
				}
				formula = source.Formula22.GetNode();
				if (formula != null)
				{
					if (translator != null)
					{
						this.Formula22.Assign(engine, translator.method_15(formula, 0, 0, 0, 0, CalcMode2.Normal, null, false));
						translator.method_0().ReleaseCallStack();
					}
					else
					{
						this.Formula22.Assign(engine, formula);
					}
				}
				if (copyRanges)
				{
					Ranges.CopyFrom(source.Ranges);
				}
				RefreshPromptShape();
			}

			/// <summary>
			/// The copy gets the same flags, strings and formula nodes but no cells, because the
			/// new instance starts with an empty RangeSet. Callers add cells themselves, as
			/// SaveUndoState does.
			/// </summary>
			internal  DataValidation Clone()
			{
				DataValidation copy;
				copy = new DataValidation(Owner);
				copy.Flags = Flags;
				copy.PromptTitle = PromptTitle;
				copy.ErrorTitle2 = ErrorTitle2;
				copy.Prompt = Prompt;
				copy.ErrorMessage2 = ErrorMessage2;
				CalcEngine engine;
				engine = Owner.GetCalcEngine();
				copy.Formula12.Assign(engine, Formula12.GetNode());
				copy.Formula22.Assign(engine, Formula22.GetNode());
				copy.RefreshPromptShape();
				return copy;
			}

			internal  void CopyRange(DataValidation source, int sourceFirstRow, int sourceFirstColumn, int sourceLastRow, int sourceLastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn)
			{
				// Maps the source area's cells onto the target area within the sheet limits, with
				// the arguments in column-first order.
				Ranges.CopyArea(source.Ranges, sourceFirstColumn, sourceFirstRow, sourceLastColumn, sourceLastRow, targetFirstColumn, targetFirstRow, targetLastColumn, targetLastRow, SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
				RefreshPromptShape();
			}

			internal  void Offset(int value0, int value1, int value2, int value3, int value4, int value5)
			{
				// Offset returns a new RangeSet that replaces the old one; the six values are
				// passed through unchanged.
				Ranges = Ranges.Offset(value0, value1, value2, value3, value4, value5);
				RefreshPromptShape();
			}

			internal  bool IsEquivalentTo(DataValidation other)
			{
				// Formula nodes are compared by reference and cells are ignored, so two rules
				// covering different cells can still be equivalent.
				return Flags == other.Flags && Formula12.GetNode() == other.Formula12.GetNode() && Formula22.GetNode() == other.Formula22.GetNode() && Prompt.Equals(other.Prompt) && PromptTitle.Equals(other.PromptTitle) && ErrorMessage2.Equals(other.ErrorMessage2) && ErrorTitle2.Equals(other.ErrorTitle2);
			}

			internal  bool MatchesSettings(SpreadsheetGear.ValidationType type, SpreadsheetGear.ValidationAlertStyle alertStyle, SpreadsheetGear.ValidationOperator validationOperator, FormulaNodes.FormulaNode formula1, FormulaNodes.FormulaNode formula2)
			{
				// Only type, alert style, operator and the two formula nodes are compared;
				// messages and the other flag bits take no part.
				if (GetValidationType() != type || GetErrorStyle() != alertStyle || GetOperator() != validationOperator || Formula12.GetNode() != formula1)
				{
					return false;
				}
				return Formula22.GetNode() == formula2;
			}

			/// <summary>
			/// Re-resolves both formulas through visitor. When either formula is lazy, the result
			/// can differ per cell. The cells are then walked column by column in vertical runs,
			/// and each run whose formulas change is split off into a clone. Otherwise both
			/// formulas are resolved once and replaced in place. Undo state is saved at most once
			/// per call, before the first change.
			/// </summary>
			internal  void Recalculate(FormulaNodes.NodeVisitor visitor, ref RangeSet coveredRanges)
			{
				FormulaNodes.FormulaNode first;
				FormulaNodes.FormulaNode second;
				first = this.Formula12.GetNode();
				second = this.Formula22.GetNode();
				CalcEngine engine;
				engine = this.Owner.GetCalcEngine();
				if (((first != null && first.IsLazy()) || (second != null && second.IsLazy())))
				{
					RangeSet pending;
					pending = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
					pending.CopyFrom(this.Ranges);
					bool saved;
					saved = false;
					// A null coveredRanges is created as the whole sheet, so all of this rule's
					// cells are processed. A supplied one limits the work to cells it still holds.
					if (coveredRanges == null)
					{
						coveredRanges = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
						coveredRanges.Add(0, 0, SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
					}
					else
					{
						pending.Intersect(coveredRanges);
					}

					CellRange area;

					RangeSet.RangeEnumerator enumerator;
					// The loop enumerates pending, a separate copy, so Move shrinking Ranges
					// inside the loop does not disturb it.
					enumerator = new RangeSet.RangeEnumerator(pending);
					DataValidationSet validations;
					validations = this.Owner.DataValidations;
					while (enumerator.MoveNext())
					{
						enumerator.GetCurrent(out area);
						for (int column = area.FirstColumn(); column <= area.LastColumn(); column++)
						{
							int row;
							row = area.Top();
							while (row <= area.Bottom())
							{
								FormulaNodes.FormulaNode newFirst;
								FormulaNodes.FormulaNode newSecond;
								// The second ResolveFormulaRange call takes visitor.RowCount from
								// this first call as its row count, so the two calls must stay in
								// this order.
								newFirst = this.ResolveFormulaRange(first, row, column, area.Bottom() - row + 1, visitor);
								newSecond = this.ResolveFormulaRange(second, row, column, visitor.RowCount, visitor);
								if (newFirst != first || newSecond != second)
								{
									if (!saved)
									{
										this.SaveUndoState();
										saved = true;
									}

									DataValidation copy;
									copy = this.Clone();
									copy.Formula12.Assign(engine, newFirst);
									copy.Formula22.Assign(engine, newSecond);
									// The run leaves this rule and its cells go to the copy
									// holding the new formulas. For example, a run starting at row
									// 4 with RowCount 3 moves rows 4 to 6 of this column.
									this.Move(row, column, row + visitor.RowCount - 1, column);
									validations.SetItemSpan(copy, row, column, visitor.RowCount);
								}
								// visitor.RowCount is the length of the run just resolved; it must be
								// at least 1 or this loop never ends.
								row += visitor.RowCount;
							}
						}
					}
					// Removing the processed cells lets a caller that passes the same
					// coveredRanges to later rules skip cells already handled.
					coveredRanges.Subtract(pending);
					return;
				}
				FormulaNodes.FormulaNode resolvedFirst;
				FormulaNodes.FormulaNode resolvedSecond;
				// Non-lazy formulas are resolved once, at row 0 and column 0, with a row count of
				// 1.
				resolvedFirst = this.ResolveFormula(first, visitor);
				resolvedSecond = this.ResolveFormula(second, visitor);
				if (first != resolvedFirst || second != resolvedSecond)
				{
					SaveUndoState();
					Formula12.Assign(engine, resolvedFirst);
					Formula22.Assign(engine, resolvedSecond);
				}
			}

			/// <summary>
			/// Records a full copy, cells included, with the workbook's change handler; with no
			/// handler nothing is recorded.
			/// </summary>
			internal  void SaveUndoState()
			{
				CellArea.CellRangeSegment handler;
				handler = Owner.workbookSet.GetChangeHandler();
				if (handler != null)
				{
					DataValidation copy;
					copy = this.Clone();
					// Clone carries no cells, so they are added here before the copy is handed
					// over.
					copy.CopyRangesFrom(this);
					handler.AddValidation(copy);
				}
			}

			/// <summary>
			/// A null formula is returned unchanged without calling the visitor.
			/// </summary>
			internal  FormulaNodes.FormulaNode ResolveFormula(FormulaNodes.FormulaNode formula, FormulaNodes.NodeVisitor visitor)
			{
				if (formula != null)
				{
					formula = visitor.Visit(Owner, 0, 0, 1, false, CalcMode2.Normal, formula);
				}
				return formula;
			}

			/// <summary>
			/// Like ResolveFormula, but for the given cell and rowCount and with the range argument
			/// set to true; a null formula passes through.
			/// </summary>
			internal  FormulaNodes.FormulaNode ResolveFormulaRange(FormulaNodes.FormulaNode formula, int row, int column, int rowCount, FormulaNodes.NodeVisitor visitor)
			{
				if (formula != null)
				{
					formula = visitor.Visit(Owner, row, column, rowCount, true, CalcMode2.Normal, formula);
				}
				return formula;
			}

			/// <summary>
			/// Builds text in the workbook set's shared formula buffer, which is cleared first.
			/// String constants are written directly. Numbers are written directly, or through a
			/// number format for display of Date and Time rules. Other formulas are written as
			/// references relative to row and column. forXml selects A1 style, comma separators,
			/// quoting of list text and no leading '='. A null formula or an empty buffer gives an
			/// empty string.
			/// </summary>
			internal  string BuildFormulaText(CalculationSettings settings, FormulaNodes.FormulaNode formula, int row, int column, bool forXml)
			{
				WorkbookContext context;
				context = Owner.workbookSet;
				context.formulaBuffer.method_16(0);
				if (formula != null)
				{
					SpreadsheetGear.ValidationType validationType;
					validationType = GetValidationType();
					switch (formula.GetNodeType())
					{
						case FormulaNodes.ArgumentTypes.FunctionKind.String:
							{
								if (validationType == SpreadsheetGear.ValidationType.List && forXml)
								{
									context.formulaBuffer.method_18('"');
								}
								CharBuffer text;
								text = ((FormulaNodes.NumericConstantNode)formula).GetValue();
								context.formulaBuffer.method_31(ref text);
								// For List rules, each NUL character in the text becomes a
								// separator: a comma in XML, or the ListSeparator of settings for
								// display. At a quote, the index is advanced and passed to
								// method_88 with another quote, so that position is not scanned
								// again. With forXml, the stored text a, NUL, b comes out as a,b
								// inside quotes.
								if (validationType == SpreadsheetGear.ValidationType.List)
								{
									int i;
									for (i = 1; i < context.formulaBuffer.method_15(); i++)
									{
										switch (context.formulaBuffer.method_0(i))
										{
											case '"':
												context.formulaBuffer.method_88(++i, '"');
												continue;
											default:
												continue;
											case '\0':
												break;
										}
										context.formulaBuffer.method_1(i, forXml ? ',' : settings.ListSeparator());
									}
									if (forXml)
									{
										context.formulaBuffer.method_18('"');
									}
								}
								// Clearing formula marks the text as finished, so the reference
								// writer below is skipped.
								formula = null;
								break;
							}
						case FormulaNodes.ArgumentTypes.FunctionKind.Integer:
						case FormulaNodes.ArgumentTypes.FunctionKind.Number:
							{
								double number;
								number = formula.ReadDouble(ref context.calcEngine.Context.StateRef);
								if (!forXml)
								{
									SpreadsheetGear.ValidationType currentType;
									currentType = GetValidationType();
									switch (currentType)
									{
										case SpreadsheetGear.ValidationType.Time:
											{
												CharBuffer timeText;
												// For display, Time rules format with entry 19 and
												// Date rules with entry 14, and both return at once
												// without using the shared buffer.
												Owner.FormatNumericCell(Owner.parentWorkbook.GetFontCollectionState().GetEntry(19), number, out timeText);
												return timeText.ToString();
											}
										case SpreadsheetGear.ValidationType.Date:
											{
												CharBuffer dateText;
												Owner.FormatNumericCell(Owner.parentWorkbook.GetFontCollectionState().GetEntry(14), number, out dateText);
												return dateText.ToString();
											}
									}
								}
								context.formulaBuffer.method_21(number, settings);
								formula = null;
								break;
							}
						default:
							if (!forXml)
							{
								// Display text for other formulas starts with '='; XML text does
								// not.
								context.formulaBuffer.method_18('=');
							}
							break;
					}
					if (formula != null)
					{
						SpreadsheetGear.ReferenceStyle referenceStyle;
						if (forXml)
						{
							referenceStyle = SpreadsheetGear.ReferenceStyle.A1;
						}
						else
						{
							referenceStyle = context.GetReferenceStyle();
						}
						// XML always uses A1 references; display uses the workbook's reference
						// style.
						context.calcEngine.EvaluateRangeAt(ref context.calcEngine.Context.StateRef, Owner, row, column, formula, referenceStyle, ref context.formulaBuffer);
					}
					if (context.formulaBuffer.method_15() != 0)
					{
						return context.formulaBuffer.ToString();
					}
				}
				return "";
			}

			internal  void Adjust(int value0, int value1, int value2, int value3, int value4, int value5)
			{
				// Move returns a new RangeSet that replaces the current one.
				Ranges = Ranges.Move(value0, value1, value2, value3, value4, value5);
				RefreshPromptShape();
			}

			/// <summary>
			/// Walks each rectangle of this rule. Every rectangle for which ExpandToInclude with
			/// range returns true must pass method_66 for all its cells. A rule with no cells
			/// returns true.
			/// </summary>
			internal  bool CoversAllCells(CellRange range)
			{
				RangeSet.RangeEnumerator enumerator;
				enumerator = new RangeSet.RangeEnumerator(Ranges);
				while (enumerator.MoveNext())
				{
					CellRange current;
					enumerator.GetCurrent(out current);
					if (current.ExpandToInclude(range) && !Owner.method_66(current, this))
					{
						return false;
					}
				}
				return true;
			}

			internal  bool Intersects(int firstRow, int firstColumn, int lastRow, int lastColumn)
			{
				return Ranges.Intersects(firstColumn, firstRow, lastColumn, lastRow);
			}

			internal  bool Intersects(CellArea area)
			{
				return Ranges.Intersects(area);
			}

			internal  bool ContainsRangeOf(CellRange range)
			{
				// This is an overlap test: true when any cell of range lies in this rule.
				return Ranges.Intersects(range);
			}

			internal  bool AllowsEdit(CellArea area)
			{
				return Ranges.Contains(area);
			}

			internal  bool HasRangesIn(CellArea area)
			{
				return Ranges.IsWithin(area);
			}

			/// <summary>
			/// The refreshes before and after let both the old and the new type reach the owner
			/// when either is List. UpdateListFlag comes after the formulas because it reads
			/// formula 1.
			/// </summary>
			internal  void Assign(SpreadsheetGear.ValidationType type, SpreadsheetGear.ValidationAlertStyle alertStyle, SpreadsheetGear.ValidationOperator validationOperator, FormulaNodes.FormulaNode formula1, FormulaNodes.FormulaNode formula2)
			{
				RefreshPromptShape();
				SetValidationType(type);
				SetErrorStyle(alertStyle);
				SetOperator(validationOperator);
				CalcEngine engine;
				engine = Owner.GetCalcEngine();
				Formula12.Assign(engine, formula1);
				Formula22.Assign(engine, formula2);
				UpdateListFlag();
				RefreshPromptShape();
			}

			/// <summary>
			/// Reads in record order: the flag word, the four strings, then the formula lengths.
			/// Those lengths are peeked ahead so the range list can be marked before the formulas
			/// are decoded. Each formula is preceded by 4 skipped bytes, and a zero length leaves
			/// its slot empty. Each range follows as first row, last row, first column, last
			/// column. ResetMark runs at the end.
			/// </summary>
			internal  void ReadBinary(BiffRecordWriter reader)
			{
				Flags = reader.ReadUInt32();
				GetFormulaText(reader, ref PromptTitle);
				GetFormulaText(reader, ref ErrorTitle2);
				GetFormulaText(reader, ref Prompt);
				GetFormulaText(reader, ref ErrorMessage2);
				int formula1Length;
				formula1Length = reader.PeekIntFromBuffer(0);
				// Offsets follow from formula 1's length: with a length of 5, formula 2's length
				// is peeked at offset 9.
				int formula2Length = reader.PeekIntFromBuffer(2 + formula1Length + 2);
				int rangeOffset = reader.PeekIntFromBuffer(4 + formula1Length + 4 + formula2Length + 2);
				int rangeLength = reader.PeekIntFromBuffer(4 + formula1Length + 4 + formula2Length + 2 + 2 + 2);
				reader.SetMark(rangeOffset, rangeLength);
				reader.SkipBytes(4);
				CalcEngine engine;
				engine = reader.GetSync().calcEngine;
				if (formula1Length != 0)
				{
					this.Formula12.Assign(engine, engine.DecodeFormula(formula1Length, reader, null, false, false, CalcMode2.Normal, reader.GetContext(), false, true, false, false));
				}
				reader.SkipBytes(4);
				if (formula2Length != 0)
				{
					this.Formula22.Assign(engine, engine.DecodeFormula(formula2Length, reader, null, false, false, CalcMode2.Normal, reader.GetContext(), false, true, false, false));
				}
				int rangeCount;
				rangeCount = reader.ReadUInt16();
				int i = 0;
				while (i < rangeCount)
				{
					int firstRow = reader.ReadUInt16();
					int lastRow = reader.ReadUInt16();
					int firstColumn = reader.ReadUInt16();
					int lastColumn = reader.ReadUInt16();
					Ranges.Add(firstColumn, firstRow, lastColumn, lastRow);
					i++;
				}
				RefreshPromptShape();
				reader.ResetMark();
			}

			/// <summary>
			/// A handler reads this element's attributes first, then its child formula elements in
			/// order from index 0. UpdateListFlag runs last because the strict flag depends on the
			/// type and formula 1 just read.
			/// </summary>
			internal  void BindEvents(ElementReader reader, bool isExtended)
			{
				DataValidationEventHandler handler;
				handler = new DataValidationEventHandler();
				handler.Validation = this;
				handler.Reader = reader;
				handler.IsExtended = isExtended;
				handler.FirstRow = 0;
				handler.FirstColumn = 0;
				handler.Reader.ReadAttributes(new ReaderCallback(handler.ReadAttribute));
				handler.CurrentFormula = null;
				handler.FormulaIndex = 0;
				handler.Reader.ReadChildren(new ReaderCallback(handler.ReadFormula));
				UpdateListFlag();
			}

			/// <summary>
			/// Writes only non-default values: type, style and operator when nonzero, boolean
			/// attributes only when true, and message strings only when non-empty. showDropDown is
			/// written when bit 0x200 is set, that is when GetShowDropDown is false. Writing sqref
			/// also yields a first row and column, which the formula elements use as the cell their
			/// relative references are written from.
			/// </summary>
			internal  void WriteXmlElement(ElementWriter2 writer)
			{

				writer.WriteStartElement("dataValidation");
				SpreadsheetGear.ValidationType validationType;
				validationType = GetValidationType();
				if (validationType != 0)
				{
					writer.WriteStringAttribute("type", DataValidation.FormatType(validationType));
				}
				SpreadsheetGear.ValidationAlertStyle validationAlertStyle;
				validationAlertStyle = GetErrorStyle();
				if (validationAlertStyle != 0)
				{
					writer.WriteStringAttribute("errorStyle", DataValidation.FormatErrorStyle(validationAlertStyle));
				}
				SpreadsheetGear.ValidationOperator validationOperator;
				validationOperator = GetOperator();
				if (validationOperator != 0)
				{
					writer.WriteStringAttribute("operator", DataValidation.FormatOperator(validationOperator));
				}
				if (GetAllowBlank())
				{
					writer.WriteBoolAttribute("allowBlank", true);
				}
				if (!GetShowDropDown())
				{
					writer.WriteBoolAttribute("showDropDown", true);
				}
				if (GetShowInputMessage())
				{
					writer.WriteBoolAttribute("showInputMessage", true);
				}
				if (GetShowErrorMessage())
				{
					writer.WriteBoolAttribute("showErrorMessage", true);
				}
				if (ErrorTitle2.Length != 0)
				{
					writer.WriteEscapedStringAttribute("errorTitle", ErrorTitle2);
				}
				if (ErrorMessage2.Length != 0)
				{
					writer.WriteEscapedStringAttribute("error", ErrorMessage2);
				}
				if (PromptTitle.Length != 0)
				{
					writer.WriteEscapedStringAttribute("promptTitle", PromptTitle);
				}
				if (Prompt.Length != 0)
				{
					writer.WriteEscapedStringAttribute("prompt", Prompt);
				}
				writer.Writer().WriteStartAttribute("sqref");
				int firstRow;
				int firstColumn;
				Ranges.WriteSqref(writer, out firstRow, out firstColumn);
				writer.Writer().WriteEndAttribute();
				this.WriteFormulaElement(writer, "formula1", Formula12, firstRow, firstColumn);
				this.WriteFormulaElement(writer, "formula2", Formula22, firstRow, firstColumn);
				writer.CloseElement();
			}

			/// <summary>
			/// Writes no element at all when the slot is empty.
			/// </summary>
			private  void WriteFormulaElement(ElementWriter2 writer, string elementName, FormulaNodes.FormulaSlot slot, int row, int column)
			{
				FormulaNodes.FormulaNode formula;
				formula = slot.GetNode();
				if (formula != null)
				{
					writer.WriteStartElement(elementName);
					writer.Writer().WriteString(BuildFormulaText(writer.DefaultNamespaces(), formula, row, column, true));
					writer.CloseElement();
				}
			}

			/// <summary>
			/// Unknown text reports an error to the reader and falls back to Information.
			/// </summary>
			internal static SpreadsheetGear.ValidationAlertStyle ParseErrorStyle(ElementReader reader, string value)
			{
				if (!(value == "information"))
				{
					if (!(value == "stop"))
					{
						if (!(value == "warning"))
						{
							reader.ReportError();
							return SpreadsheetGear.ValidationAlertStyle.Information;
						}
						return SpreadsheetGear.ValidationAlertStyle.Warning;
					}
					return SpreadsheetGear.ValidationAlertStyle.Stop;
				}
				return SpreadsheetGear.ValidationAlertStyle.Information;
			}

			/// <summary>
			/// Value 0 gives stop, Information gives information, and any other value gives
			/// warning.
			/// </summary>
			internal static string FormatErrorStyle(SpreadsheetGear.ValidationAlertStyle value)
			{
				if (value != 0)
				{
					if (value == SpreadsheetGear.ValidationAlertStyle.Information)
					{
						return "information";
					}
					return "warning";
				}
				return "stop";
			}

			/// <summary>
			/// The text between maps to Default; unknown text reports an error and also returns
			/// Default.
			/// </summary>
			internal static SpreadsheetGear.ValidationOperator ParseOperator(ElementReader reader, string value)
			{
				switch (value)
				{
					case "lessThan":
						return SpreadsheetGear.ValidationOperator.Less;
					case "greaterThan":
						return SpreadsheetGear.ValidationOperator.Greater;
					case "equal":
						return SpreadsheetGear.ValidationOperator.Equal;
					case "notEqual":
						return SpreadsheetGear.ValidationOperator.NotEqual;
					case "notBetween":
						return SpreadsheetGear.ValidationOperator.NotBetween;
					case "between":
						return SpreadsheetGear.ValidationOperator.Default;
					case "lessThanOrEqual":
						return SpreadsheetGear.ValidationOperator.LessEqual;
					case "greaterThanOrEqual":
						return SpreadsheetGear.ValidationOperator.GreaterEqual;
				}
				reader.ReportError();
				return SpreadsheetGear.ValidationOperator.Default;
			}

			/// <summary>
			/// Any value not listed, NotEqual included, returns notEqual.
			/// </summary>
			internal static string FormatOperator(SpreadsheetGear.ValidationOperator value)
			{
				switch (value)
				{
					case SpreadsheetGear.ValidationOperator.Default:
						return "between";
					case SpreadsheetGear.ValidationOperator.NotBetween:
						return "notBetween";
					case SpreadsheetGear.ValidationOperator.Equal:
						return "equal";
					case SpreadsheetGear.ValidationOperator.Greater:
						return "greaterThan";
					case SpreadsheetGear.ValidationOperator.Less:
						return "lessThan";
					case SpreadsheetGear.ValidationOperator.GreaterEqual:
						return "greaterThanOrEqual";
					case SpreadsheetGear.ValidationOperator.LessEqual:
						return "lessThanOrEqual";
					default:
						return "notEqual";
				}
			}
		}
	}
	/// <summary>
	/// True when every cell of range passes validation.
	/// </summary>
	internal bool method_66(CellRange range, DataValidationSet.DataValidation validation)
	{
		// Column runs are fetched once per column, then each row of the range is checked from top
		// to bottom. The first failing cell ends the scan, and an empty range returns true.
		for (int column = range.FirstColumn(); column <= range.LastColumn(); column++)
		{
			RunStore store = GetColumnRuns(column);
			for (int row = range.Top(); row <= range.Bottom(); row++)
			{
				if (!validation.IsValidValue(store, row))
				{
					return false;
				}
			}
		}
		return true;
	}
}
