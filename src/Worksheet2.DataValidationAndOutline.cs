/*
 * Reads data validation rules from worksheet XML, checks cell values against them, builds the item
 * lists for list rules, and writes the rules as BIFF records. Validation works on a fixed path:
 * IsValidValue loads the cell into ComparisonValue, works out a number for the rule type, and
 * compares it with the bounds from Formula12 and Formula22. For list rules it passes to IsInList,
 * which uses the items from GetListItems. The file also holds a sheet-by-name lookup, the outline
 * summary and level settings, and a page break list that shifts breaks along rows or columns.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Runtime.CompilerServices;
using System.Xml;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
	internal partial class DataValidationSet
	{
		internal enum CellState
		{
			Value0,
			Value1,
			Value2,
			Value3,
			Value4,
			Value5,
			Value6,
			Value7
		}

		internal enum CellKind
		{
			Value0,
			Value1,
			Value2,
			Value3,
			Value4,
			Value5,
			Value6,
			Value7
		}

		internal partial class DataValidation
		{
			/// <summary>
			/// Holds the parse state for one dataValidation element. Parsing sqref sets FirstRow
			/// and FirstColumn, and ReadFormula then uses them as the anchor cell for relative
			/// references. Because of this, the sqref attribute must be read before the formula
			/// child elements.
			/// </summary>
			private sealed class DataValidationEventHandler
			{
				public ElementReader Reader;

				public int FirstRow;

				public int FirstColumn;

				public bool IsExtended;

				public int FormulaIndex;

				public FormulaNodes.FormulaSlot CurrentFormula;

				public DataValidation Validation;

				internal void ReadAttribute()
				{
					// Sends each attribute, by its local name, to the matching setter. Names not
					// listed here are skipped, not rejected.
					string text = Reader.GetLocalName();
					switch (text)
					{
					case "type":
						Validation.SetTypeBits(ParseType(Reader, Reader.ReadString()));
						return;
					case "showErrorMessage":
						Validation.SetShowErrorMessage(Reader.ReadBool());
						return;
					case "error":
						Validation.ErrorMessage2 = Reader.ReadValue();
						return;
					case "showDropDown":
						// The value is stored inverted: SetShowDropDown receives the negation of
						// the attribute. So showDropDown="1" passes false.
						Validation.SetShowDropDown(!Reader.ReadBool());
						return;
					case "promptTitle":
						Validation.PromptTitle = Reader.ReadValue();
						return;
					case "errorStyle":
						Validation.SetErrorStyle(ParseErrorStyle(Reader, Reader.ReadString()));
						return;
					case "imeMode":
						// imeMode is read past and discarded, the same way as an unknown
						// attribute.
						Reader.SkipAttribute();
						return;
					case "errorTitle":
						Validation.ErrorTitle2 = Reader.ReadValue();
						return;
					case "allowBlank":
						Validation.SetAllowBlank(Reader.ReadBool());
						return;
					case "prompt":
						Validation.Prompt = Reader.ReadValue();
						return;
					case "showInputMessage":
						Validation.SetShowInputMessage(Reader.ReadBool());
						return;
					case "operator":
						Validation.SetOperator(ParseOperator(Reader, Reader.ReadString()));
						return;
					case "sqref":
						// Parses the reference list into Ranges and writes the first cell back
						// into FirstRow and FirstColumn by ref. IsExtended is passed through to
						// the parser.
						Validation.Ranges.Parse(Validation.Owner.GetWorkbookSet(), Reader.XmlNamespaces, Reader.ReadValue(), ref FirstRow, ref FirstColumn, IsExtended);
						return;
					}
					Reader.SkipAttribute();
				}

				internal void ReadFormula()
				{
					// formula1 fills Formula12 and formula2 fills Formula22. Any other child
					// element is skipped, and the current slot stays as it was.
					string text = Reader.GetLocalName();
					if (!(text == "formula1"))
					{
						if (!(text == "formula2"))
						{
							Reader.SkipElement();
							return;
						}
						else
						{
							FormulaIndex = 2;
							CurrentFormula = Validation.Formula22;
						}
					}
					else
					{
						FormulaIndex = 1;
						CurrentFormula = Validation.Formula12;
					}
					string text2 = Reader.ReadText();
					// Empty element text leaves the slot untouched. Otherwise the text is parsed
					// relative to the sqref anchor, using the rule type and operator already read.
					// It is then assigned to the slot and passed to vmethod_49 with the same
					// engine.
					if (text2.Length != 0)
					{
						FormulaNodes.FormulaNode node = CellArea.RangeValidation.CreateFormulaExpression(Validation.Owner, FirstRow, FirstColumn, Validation.GetValidationType(), Validation.GetOperator(), text2, FormulaIndex, true, Reader.XmlNamespaces);
						CalcEngine engine = Validation.Owner.GetCalcEngine();
						CurrentFormula.Assign(engine, node);
						node.vmethod_49(engine);
					}
				}
			}

			internal static SpreadsheetGear.ValidationType ParseType(ElementReader reader, string value)
			{
				// Maps the XML type names to ValidationType. "none" maps to InputOnly, and "whole"
				// maps to WholeNumber.
				switch (value)
				{
				case "decimal":
					return SpreadsheetGear.ValidationType.Decimal;
				case "list":
					return SpreadsheetGear.ValidationType.List;
				case "textLength":
					return SpreadsheetGear.ValidationType.TextLength;
				case "custom":
					return SpreadsheetGear.ValidationType.Custom;
				case "none":
					return SpreadsheetGear.ValidationType.InputOnly;
				case "time":
					return SpreadsheetGear.ValidationType.Time;
				case "whole":
					return SpreadsheetGear.ValidationType.WholeNumber;
				case "date":
					return SpreadsheetGear.ValidationType.Date;
				}
				// An unknown type name is reported to the reader, and parsing goes on with Custom
				// as the result.
				reader.ReportError();
				return SpreadsheetGear.ValidationType.Custom;
			}

			internal static string FormatType(SpreadsheetGear.ValidationType type)
			{
				// The reverse of ParseType. Any value not listed, including WholeNumber, becomes
				// "whole".
				return type switch
				{
					SpreadsheetGear.ValidationType.InputOnly => "none", 
					SpreadsheetGear.ValidationType.Decimal => "decimal", 
					SpreadsheetGear.ValidationType.List => "list", 
					SpreadsheetGear.ValidationType.Date => "date", 
					SpreadsheetGear.ValidationType.Time => "time", 
					SpreadsheetGear.ValidationType.TextLength => "textLength", 
					SpreadsheetGear.ValidationType.Custom => "custom", 
					_ => "whole", 
				};
			}

			internal void GetFormulaText(BiffRecordWriter writer, ref string text)
			{
				text = "";
				writer.ReadRangeOperand(ref writer.textBuffer);
				// An empty buffer, or a buffer holding just one '\0' character, both give an empty
				// string. Any other content is returned as text.
				if (writer.textBuffer.Length() != 0 && (writer.textBuffer.Length() != 1 || writer.textBuffer.CharAt(0) != 0))
				{
					text = writer.textBuffer.ToString();
				}
				else
				{
					text = "";
				}
			}

			internal void AddCopyTo(CellArea area, ref List<DataValidation> list)
			{
				// Only a validation whose ranges meet area gets copied. The copy gets area added
				// to its ranges and is then intersected with this validation's ranges. The list is
				// created only when the first copy is added, so it stays null if nothing
				// intersects.
				if (Intersects(area))
				{
					DataValidation copy = Clone();
					copy.Ranges.Add(area);
					copy.Ranges.Intersect(Ranges);
					if (list == null)
					{
						list = new List<DataValidation>();
					}
					list.Add(copy);
				}
			}

			internal bool IsValidValue(RunStore store, int row)
			{
				// With allowBlank set, a row that the store reports outside its segment passes at
				// once, before any value is read.
				if (GetAllowBlank() && !store.IsWithinSegment(row))
				{
					return true;
				}
				SpreadsheetGear.ValidationType validationType = GetValidationType();
				FormulaNodes.ResultSink value = ComparisonValue;
				// For every type except Custom and InputOnly, the cell is visited into
				// ComparisonValue. The sink is created on first use and reused afterwards.
				// IsInList reads ComparisonValue, so the list case depends on this step coming
				// first.
				if (validationType != SpreadsheetGear.ValidationType.Custom && validationType != SpreadsheetGear.ValidationType.InputOnly)
				{
					if (value == null)
					{
						ComparisonValue = value = new FormulaNodes.ResultSink(false);
					}
					store.VisitCell(row, value, true);
				}
				CalcEngine engine = Owner.GetCalcEngine();
				int column = store.version;
				double number;
				switch (GetValidationType())
				{
				default:
					return true;
				case SpreadsheetGear.ValidationType.InputOnly:
					return true;
				case SpreadsheetGear.ValidationType.WholeNumber:
					if (!value.method_5())
					{
						return false;
					}
					number = value.NumericValue;
					// A value with a fractional part fails. For example, 3.5 fails because
					// Math.Floor gives 3, while 4.0 passes on to the bound checks.
					if (Math.Floor(number) != number)
					{
						return false;
					}
					break;
				case SpreadsheetGear.ValidationType.Decimal:
					if (!value.method_5())
					{
						return false;
					}
					number = value.NumericValue;
					break;
				case SpreadsheetGear.ValidationType.List:
					return IsInList(row, column);
				case SpreadsheetGear.ValidationType.Date:
				case SpreadsheetGear.ValidationType.Time:
					if (!value.method_5())
					{
						return false;
					}
					number = value.NumericValue;
					// A date or time must be a valid serial for the workbook's date system, 1900
					// or 1904, before its bounds are checked.
					if (!DateHelper.IsValidSerial(number, Owner.parentWorkbook.Date1904))
					{
						return false;
					}
					break;
				case SpreadsheetGear.ValidationType.TextLength:
					// The error state is cleared first, so that only a failure from this
					// conversion makes the value invalid. The number compared is then taken from
					// the shared scratch buffer with method_15.
					engine.Context.StateRef.ClearError();
					value.method_32(ref engine.Context.StateRef, ref Owner.workbookSet.scratchBuffer);
					if (engine.Context.StateRef.HasError())
					{
						return false;
					}
					number = Owner.workbookSet.scratchBuffer.method_15();
					break;
				case SpreadsheetGear.ValidationType.Custom:
					// A custom rule evaluates Formula12 at the cell. It is valid only when the
					// result from method_29 is true and method_4 is false. A custom rule with no
					// formula always fails.
					if (Formula12.GetNode() != null)
					{
						value = engine.Evaluate(Owner, Formula12.GetNode(), row, column, true);
						bool result = value.method_29(ref engine.Context.StateRef, false);
						return !value.method_4() && result;
					}
					return false;
				}
				bool failed = false;
				// A missing first bound becomes double.MaxValue, and a missing second bound
				// becomes double.MinValue. A bound that raises an evaluation error makes the value
				// invalid.
				double first = EvaluateFormula(Formula12.GetNode(), row, column, double.MaxValue, ref failed);
				if (failed)
				{
					return false;
				}
				// The comparison is rounded, so values that differ only by small floating point
				// noise count as equal.
				int compareFirst = MathHelper.CompareRounded(ref number, ref first);
				switch (GetOperator())
				{
				default:
					return true;
				// Default works as "between", with both ends included. With bounds 1 and 10, the
				// value 10 passes and 11 fails. NotBetween turns this around: 0 passes because it
				// is below 1. If Formula22 is absent, the MinValue default makes compareSecond
				// positive for any finite number, so Default fails and NotBetween passes.
				case SpreadsheetGear.ValidationOperator.Default:
				case SpreadsheetGear.ValidationOperator.NotBetween:
				{
					double second = EvaluateFormula(Formula22.GetNode(), row, column, double.MinValue, ref failed);
					if (failed)
					{
						return false;
					}
					int compareSecond = MathHelper.CompareRounded(ref number, ref second);
					if (GetOperator() == SpreadsheetGear.ValidationOperator.Default)
					{
						return compareFirst >= 0 && compareSecond <= 0;
					}
					return compareFirst < 0 || compareSecond > 0;
				}
				case SpreadsheetGear.ValidationOperator.Equal:
					return compareFirst == 0;
				case SpreadsheetGear.ValidationOperator.NotEqual:
					return compareFirst != 0;
				case SpreadsheetGear.ValidationOperator.Greater:
					return compareFirst > 0;
				case SpreadsheetGear.ValidationOperator.Less:
					return compareFirst < 0;
				case SpreadsheetGear.ValidationOperator.GreaterEqual:
					return compareFirst >= 0;
				case SpreadsheetGear.ValidationOperator.LessEqual:
					return compareFirst <= 0;
				}
			}

			internal string[] GetListItems(int row, int column, out bool isLiteralList)
			{
				CalcEngine engine = Owner.GetCalcEngine();
				isLiteralList = false;
				FormulaNodes.FormulaNode formula = Formula12.GetNode();
				if (formula == null)
				{
					HasBlankListItem = false;
					FormulaRefs = null;
					// With no formula the list is empty. The empty array is reused rather than
					// allocated again.
					if (CachedFormulas == null || CachedFormulas.Length != 0)
					{
						CachedFormulas = new string[0];
					}
				}
				else if (formula is FormulaNodes.NumericConstantNode constant)
				{
					HasBlankListItem = false;
					FormulaRefs = null;
					isLiteralList = true;
					if (CachedFormulas != null)
					{
						return CachedFormulas;
					}
					WorkbookContext context = Owner.workbookSet;
					CharBuffer text = constant.GetValue();
					// A literal list is split on '\0' characters, so n separators give n+1 items.
					// The result is cached until CachedFormulas is replaced. It is not checked
					// against the calc id.
					int itemCount = 1;
					int length = text.Length();
					for (int i = 0; i < length; i++)
					{
						if (text.CharAt(i) == '\0')
						{
							itemCount++;
						}
					}
					CachedFormulas = new string[itemCount];
					int position = 0;
					for (int i = 0; i < itemCount; i++)
					{
						context.scratchBuffer.method_16(0);
						while (position < length)
						{
							char c = text.CharAt(position++);
							if (c == '\0')
							{
								break;
							}
							// A space is appended only once the item already has content, so
							// leading spaces are dropped and inner and trailing spaces are kept.
							// For example, "a\0 b c" gives "a" and "b c".
							if (c != ' ' || context.scratchBuffer.method_15() != 0)
							{
								context.scratchBuffer.method_18(c);
							}
						}
						CachedFormulas[i] = context.scratchBuffer.ToString();
					}
				}
				else if (CacheStamp != engine.GetCalcId() || CachedRow != row || CachedColumn != column)
				{
					// A formula-based list is evaluated again only when the calc id or the anchor
					// cell has changed. Otherwise the cached array is returned.
					FormulaNodes.ResultWriter writer = engine.Evaluate(Owner, formula, row, column, false);
					engine.Context.StateRef.PushLevel();
					try
					{
						CacheStamp = engine.ResetCalcIdFlag();
						CachedRow = row;
						CachedColumn = column;
						HasBlankListItem = false;
						FormulaRefs = null;
						int rowCount = 0;
						int columnCount = 0;
						int firstRow = 0;
						int firstColumn = 0;
						WorksheetBase sheet = null;
						Worksheet2 worksheet = null;
						// If evaluation failed, or the result is not a cell or an area, both
						// counts stay 0. The check below then returns an empty list.
						if (!engine.Context.StateRef.HasError())
						{
							switch (writer.GetKind())
							{
							case FormulaNodes.ArgumentKind.SheetCell:
							case FormulaNodes.ArgumentKind.Union2:
								columnCount = (rowCount = 1);
								firstRow = writer.Row;
								firstColumn = writer.Column;
								sheet = writer.GetOwner();
								break;
							case FormulaNodes.ArgumentKind.SheetArea:
							case FormulaNodes.ArgumentKind.Reference:
								rowCount = writer.GetWidth();
								columnCount = writer.GetRowCount();
								firstRow = writer.FirstRow;
								firstColumn = writer.ColStart;
								sheet = writer.GetOwner();
								break;
							}
						}
						// Only a single row or a single column gives items. A block such as 3 by 2
						// gives an empty list.
						if (rowCount != 1 && columnCount != 1)
						{
							if (CachedFormulas == null || CachedFormulas.Length != 0)
							{
								CachedFormulas = new string[0];
							}
							return CachedFormulas;
						}
						if (sheet != null)
						{
							worksheet = sheet.worksheet;
							// The longer side is clipped to what the sheet actually holds, with at
							// least one item kept. For columns the limit is the sheet's column
							// count. For rows it comes from the column's run length less firstRow,
							// and it is 1 when ColStart is past the sheet's columns.
							if (rowCount > columnCount)
							{
								rowCount = ((writer.ColStart < sheet.GetColumnCount()) ? Math.Max(1, Math.Min(rowCount, sheet.GetColumnRuns(firstColumn).Length() - firstRow)) : 1);
							}
							else
							{
								columnCount = Math.Max(1, Math.Min(columnCount, sheet.GetColumnCount() - firstColumn));
							}
						}
						// The array is sized for the longer side. Cells rejected by HasCellValue
						// add no items, so the array can end up longer than needed.
						CachedFormulas = new string[Math.Max(rowCount, columnCount)];
						FormulaNodes.ResultSink current = engine.Context.StateRef.scratchWriter;
						int written = 0;
						int visited = 0;
						for (int i = 0; i < rowCount; i++)
						{
							for (int j = 0; j < columnCount; j++)
							{
								// A cell rejected by HasCellValue adds no item but still counts in
								// visited. When a later cell is written, the gap is filled with ""
								// and marked as a blank item. For example, a, skipped, c gives
								// "a", "", "c". A trailing gap is never filled and is cut off by
								// the trim below.
								if (sheet == null || sheet.HasCellValue(i + firstRow, j + firstColumn))
								{
									engine.Context.StateRef.ClearError();
									writer.VisitAtAlternate(ref engine.Context.StateRef, i, j, current);
									if (worksheet != null)
									{
										while (written < visited)
										{
											HasBlankListItem = true;
											CachedFormulas[written++] = "";
										}
										if (FormulaRefs == null)
										{
											FormulaRefs = new FormulaNodes.ResultSink[CachedFormulas.Length];
										}
										FormulaNodes.ResultSink item = (FormulaRefs[written] = new FormulaNodes.ResultSink(false));
										current.method_33(ref engine.Context.StateRef, item);
										if (item.method_9())
										{
											if (item.struct98_0.method_13())
											{
												HasBlankListItem = true;
											}
											CachedFormulas[written] = item.struct98_0.ToString();
										}
										else
										{
											CachedFormulas[written] = worksheet.GetCellText(i + firstRow, j + firstColumn);
										}
										written++;
									}
									else if (!engine.Context.StateRef.HasError())
									{
										while (written < visited)
										{
											HasBlankListItem = true;
											CachedFormulas[written++] = "";
										}
										if (!current.method_9())
										{
											current.method_32(ref engine.Context.StateRef, ref current.struct98_0);
										}
										if (current.struct98_0.method_15() == 0)
										{
											HasBlankListItem = true;
										}
										CachedFormulas[written++] = current.struct98_0.ToString();
									}
								}
								visited++;
							}
						}
						// Trims unused slots, including a trailing run of skipped cells, so the
						// array length is the number of items written.
						if (written != CachedFormulas.Length)
						{
							string[] array = new string[written];
							ArrayUtil.CopyElements(CachedFormulas, array, written);
							CachedFormulas = array;
						}
					}
					finally
					{
						// Pairs with PushLevel above, so the context is restored even when
						// evaluation throws.
						engine.Context.StateRef.PopLevel();
					}
				}
				return CachedFormulas;
			}

			internal bool IsInList(int row, int column)
			{
				CalcEngine engine = Owner.GetCalcEngine();
				string[] array = GetListItems(row, column, out var isLiteralList);
				// When the list holds a blank item, any value passes under allowBlank, before any
				// comparison is made.
				if (GetAllowBlank() && HasBlankListItem)
				{
					return true;
				}
				FormulaNodes.ArgumentKind kind = ComparisonValue.GetKind();
				switch (kind)
				{
				case FormulaNodes.ArgumentKind.Number2:
				{
					FormulaNodes.ResultWriter writer = engine.Context.StateRef.scratchWriter;
					engine.Context.StateRef.set_Formula(Owner);
					try
					{
						// Items read from a worksheet keep their evaluated results in FormulaRefs.
						// A numeric cell value matches only items that pass method_5 and are equal
						// to it after rounding.
						FormulaNodes.ResultSink[] refs = FormulaRefs;
						if (refs != null)
						{
							for (int j = 0; j < refs.Length; j++)
							{
								FormulaNodes.ResultSink item = refs[j];
								if (item != null && item.method_5() && MathHelper.CompareRounded(ref item.NumericValue, ref ComparisonValue.NumericValue) == 0)
								{
									return true;
								}
							}
							return false;
						}
						// Without worksheet results, each item's text is evaluated as a number.
						// Items that raise an error are skipped, not treated as failures.
						for (int k = 0; k < array.Length; k++)
						{
							engine.Context.StateRef.ClearError();
							string formula = array[k];
							writer.SetText(formula);
							double num = writer.EvaluateDouble(ref engine.Context.StateRef);
							if (!engine.Context.StateRef.HasError() && MathHelper.CompareRounded(ref num, ref ComparisonValue.NumericValue) == 0)
							{
								return true;
							}
						}
						return false;
					}
					finally
					{
						engine.Context.StateRef.set_Formula(null);
					}
				}
				case FormulaNodes.ArgumentKind.Boolean:
					// A Boolean value is first written as the engine's boolean text into the
					// sink's text. It then falls through to the text comparison.
					ComparisonValue.struct98_0.method_56(engine.Context2.method_79().BooleanText(ComparisonValue.method_12()));
					goto case FormulaNodes.ArgumentKind.Name2;
				case FormulaNodes.ArgumentKind.Name2:
					for (int i = 0; i < array.Length; i++)
					{
						string text = array[i];
						// Literal list items are compared with method_76. Items from cells are
						// compared with the owner's formatter TextEquals.
						if (isLiteralList)
						{
							if (ComparisonValue.struct98_0.method_76(text))
							{
								return true;
							}
						}
						else if (Owner.GetFormatter().TextEquals(ref ComparisonValue.struct98_0, text))
						{
							return true;
						}
					}
					return false;
				}
				return false;
			}

			internal double EvaluateFormula(FormulaNodes.FormulaNode formula, int row, int column, double defaultValue, ref bool failed)
			{
				// A null formula returns defaultValue and leaves failed unchanged. An evaluation
				// error sets failed but still returns the computed number. Callers therefore have
				// to check failed before using the number.
				if (formula == null)
				{
					return defaultValue;
				}
				CalcEngine engine = Owner.GetCalcEngine();
				double result = engine.Evaluate(Owner, formula, row, column, true).EvaluateDouble(ref engine.Context.StateRef);
				if (engine.Context.StateRef.HasError())
				{
					failed = true;
				}
				return result;
			}

			internal void WriteOptionalString(BiffRecordWriter writer, string text)
			{
				// An empty text is written with WriteInt32(1) instead of as a string.
				if (text.Length != 0)
				{
					writer.textBuffer.SetText(text);
					writer.WriteCellRange(ref writer.textBuffer);
				}
				else
				{
					writer.WriteInt32(1);
				}
			}

			internal void Release()
			{
				// Release only calls RebindFormulas. That refreshes the prompt shape and then
				// detaches both formula slots from the calc engine.
				RebindFormulas();
			}

			internal void RebindFormulas()
			{
				RefreshPromptShape();
				CalcEngine engine = Owner.GetCalcEngine();
				Formula12.Assign(engine, null);
				Formula22.Assign(engine, null);
			}

			internal int CountRanges()
			{
				return Ranges.AreaCount(true);
			}

			internal bool MoveNextRange(ref RangeSet.RangeEnumerator enumerator, ref CellRange range)
			{
				while (enumerator.MoveNext())
				{
					enumerator.GetCurrent(out range);
					// Ranges for which ClipToSheetLimits returns false are skipped. Only ranges
					// that it accepts are counted or written.
					if (range.ClipToSheetLimits())
					{
						return true;
					}
				}
				return false;
			}

			internal void Write(BiffRecordWriter writer)
			{
				// The first pass counts the ranges that can be written. The second pass walks the
				// same enumerator again after Reset, so both passes see the same sequence. If no
				// range is left, no record is written at all.
				int remaining = 0;
				RangeSet.RangeEnumerator enumerator = new RangeSet.RangeEnumerator(Ranges);
				CellRange range = default(CellRange);
				while (MoveNextRange(ref enumerator, ref range))
				{
					remaining++;
				}
				enumerator.Reset();
				while (remaining != 0)
				{
					MoveNextRange(ref enumerator, ref range);
					writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Dv);
					writer.WriteUInt32(Flags);
					WriteOptionalString(writer, PromptTitle);
					WriteOptionalString(writer, ErrorTitle2);
					WriteOptionalString(writer, Prompt);
					WriteOptionalString(writer, ErrorMessage2);
					writer.SetMark(range.Top(), range.FirstColumn());
					// Each formula is serialized relative to the top-left cell of the current
					// range. It is written as a length, a zero short and the bytes. An absent
					// formula is written as 4 padding bytes.
					for (int i = 0; i < 2; i++)
					{
						FormulaNodes.FormulaNode formula = ((i == 0) ? Formula12.GetNode() : Formula22.GetNode());
						if (formula != null)
						{
							writer.GetSync().calcEngine.EvaluateWithOffsets(range.Top(), range.FirstColumn(), formula, false, true, out FormulaNodes.ArgumentTypes.FormulaSerializer serializer, out FormulaNodes.ArgumentTypes.FormulaSerializer _);
							writer.WriteShort(serializer.GetLength());
							writer.WriteShort(0);
							writer.WriteBytes(serializer.GetBuffer(), 0, serializer.GetLength());
						}
						else
						{
							writer.WritePadding(4);
						}
					}
					writer.ResetMark();
					// Each record holds at most RecordBlockSize ranges. The header, the strings
					// and the formulas are repeated for every further block until remaining
					// reaches 0.
					int count = Math.Min(RecordBlockSize, remaining);
					writer.WriteShort(count);
					remaining -= count;
					while (true)
					{
						writer.WriteShort(range.Top());
						writer.WriteShort(range.Bottom());
						writer.WriteShort(range.FirstColumn());
						writer.WriteShort(range.LastColumn());
						if (--count == 0)
						{
							break;
						}
						MoveNextRange(ref enumerator, ref range);
					}
					writer.FinishRecord();
				}
			}
		}

		/// <summary>
		/// Reads the attributes of the dataValidations container and turns each dataValidation
		/// child into a new rule.
		/// </summary>
		private sealed class DataValidationSetReader
		{
			public ElementReader Reader;

			public bool IsStrictMode;

			public DataValidationSet Owner;

			internal void ReadSetAttribute()
			{
				string text = Reader.GetLocalName();
				if (!(text == "disablePrompts"))
				{
					if (!(text == "xWindow"))
					{
						if (!(text == "yWindow"))
						{
							if (!(text == "count"))
							{
								Reader.SkipAttribute();
							}
							else
							{
								Owner.items = new DataValidation[Owner.count];
							}
						}
						else
						{
							Owner.anchorCol = Reader.ReadInt();
						}
					}
					else
					{
						Owner.anchorRow = Reader.ReadInt();
					}
				}
				else
				{
					Reader.SkipAttribute();
				}
			}

			internal void ReadChild()
			{
				if (Reader.GetLocalName() == "dataValidation")
				{
					// The rule is added to the set before its events are bound, so the reader
					// fills in an object the set already holds.
					DataValidation validation = new DataValidation(Owner.sheet);
					Owner.Add(validation);
					validation.BindEvents(Reader, IsStrictMode);
				}
				else
				{
					Reader.SkipElement();
				}
			}
		}

		[Flags]
		internal enum ValidationBlockType : ushort
		{
			Bit1 = 1,
			Bit2 = 2,
			Bit4 = 4
		}
	}

	internal sealed class WorksheetCollection : BucketSetBase<Worksheet2>.BucketSet
	{
		/// <summary>
		/// A single reusable key whose sheetName is overwritten on every lookup. A lookup must
		/// therefore finish before the next one begins.
		/// </summary>
		private Worksheet2 lookupKey;

		internal Worksheet2 GetSheet(FormulaCursor name)
		{
			name.CopyRangeTo(ref lookupKey.sheetName);
			return this[lookupKey];
		}

		internal Worksheet2 GetSheet(CharBuffer name)
		{
			lookupKey.sheetName.method_53(ref name);
			return this[lookupKey];
		}

		internal WorksheetCollection(Workbook2 workbook) : base(3)
		{
			lookupKey = new Worksheet2(workbook.owningSet);
			lookupKey.sheetName = CharBuffer.Empty;
		}
	}

	internal class WindowInfoHelper
	{
		internal static SpreadsheetGear.IWorksheetWindowInfo WrapWindowInfo(SpreadsheetGear.IWorksheet worksheet)
		{
			// Returns a new ColumnOutline built from the worksheet's WindowInfo, which must be a
			// ColumnOutline or the cast throws. ReleaseWindowInfo casts back and calls
			// ReapplyToOwner.
			return new ColumnOutline((ColumnOutline)worksheet.WindowInfo);
		}

		internal static void ReleaseWindowInfo(SpreadsheetGear.IWorksheetWindowInfo windowInfo)
		{
			((ColumnOutline)windowInfo).ReapplyToOwner();
		}
	}

	internal sealed class OutlinePrefs2 : SpreadsheetGear.IOutline
	{
		internal bool IsAutoStyle;

		internal bool SummaryBelow;

		internal bool SummaryRight;

		private ushort RowExtent;

		private ushort ColumnExtent;

		private ushort RowLevelCount;

		private ushort ColumnLevelCount;

		private bool RowsDirty;

		private bool ColumnsDirty;

		private Worksheet2 Worksheet;

		public SpreadsheetGear.SummaryColumn SummaryColumn
		{
			get
			{
				EnsureLoaded();
				if (!SummaryRight)
				{
					return SpreadsheetGear.SummaryColumn.Left;
				}
				return SpreadsheetGear.SummaryColumn.Right;
			}
			set
			{
				EnsureLoaded();
				Worksheet.ThrowIfProtected();
				// The flag is flipped, and a change raised, only when the requested side differs
				// from the current one. Setting the same value again is a no-op.
				if (SummaryRight != (value != SpreadsheetGear.SummaryColumn.Left))
				{
					SummaryRight = !SummaryRight;
					Worksheet.ApplyChange(SheetChangeKind.Outline);
				}
			}
		}

		public SpreadsheetGear.SummaryRow SummaryRow
		{
			get
			{
				EnsureLoaded();
				if (!SummaryBelow)
				{
					return SpreadsheetGear.SummaryRow.Above;
				}
				return SpreadsheetGear.SummaryRow.Below;
			}
			set
			{
				EnsureLoaded();
				Worksheet.ThrowIfProtected();
				if (SummaryBelow != (value != SpreadsheetGear.SummaryRow.Above))
				{
					SummaryBelow = !SummaryBelow;
					Worksheet.ApplyChange(SheetChangeKind.Outline);
				}
			}
		}

		public void ShowLevels(int rowLevels, int columnLevels)
		{
			EnsureLoaded();
			Worksheet.ThrowIfProtected();
			// The non-short-circuit | makes sure both the row map and the column map are updated.
			// Visibility is refreshed only if either of them changed.
			if (Worksheet.UpdateOutlineLevels(ref Worksheet.rowFlagMap, rowLevels, Worksheet.OutlinePrefs.SummaryBelow) | Worksheet.UpdateOutlineLevels(ref Worksheet.columnFlagMap, columnLevels, Worksheet.OutlinePrefs.SummaryRight))
			{
				Worksheet.RefreshVisibility();
				Worksheet.ApplyChange(SheetChangeKind.Outline);
			}
		}

		internal int GetColumnLevelCount()
		{
			EnsureLoaded();
			UpdateLevels();
			return ColumnLevelCount;
		}

		internal int GetRowLevelCount()
		{
			UpdateLevels();
			return RowLevelCount;
		}

		internal OutlinePrefs2(Worksheet2 worksheet)
		{
			Worksheet = worksheet;
			SummaryRight = true;
			SummaryBelow = true;
		}

		internal void EnsureLoaded()
		{
			Worksheet.BeginAccess();
		}

		internal void CopyFrom(OutlinePrefs2 other)
		{
			IsAutoStyle = other.IsAutoStyle;
			SummaryBelow = other.SummaryBelow;
			SummaryRight = other.SummaryRight;
			RowExtent = other.RowExtent;
			ColumnExtent = other.ColumnExtent;
			RowLevelCount = other.RowLevelCount;
			ColumnLevelCount = other.ColumnLevelCount;
			RowsDirty = other.RowsDirty;
			ColumnsDirty = other.ColumnsDirty;
		}

		internal void MarkColumnsDirty()
		{
			ColumnsDirty = true;
		}

		internal void MarkRowsDirty()
		{
			RowsDirty = true;
		}

		internal void Read(BiffRecordWriter reader)
		{
			RowExtent = reader.ReadUInt16();
			ColumnExtent = reader.ReadUInt16();
			RowLevelCount = reader.ReadUInt16();
			ColumnLevelCount = reader.ReadUInt16();
			ColumnsDirty = false;
			RowsDirty = false;
		}

		internal void UpdateLevels()
		{
			if (RowsDirty)
			{
				// Only an axis marked dirty is recomputed, and afterwards both flags are cleared.
				// Read also clears them, so values loaded from a file are kept until a Mark call.
				ComputeLevels(ref Worksheet.rowFlagMap, out RowExtent, out RowLevelCount);
			}
			if (ColumnsDirty)
			{
				ComputeLevels(ref Worksheet.columnFlagMap, out ColumnExtent, out ColumnLevelCount);
			}
			ColumnsDirty = false;
			RowsDirty = false;
		}

		internal void Write(BiffRecordWriter writer)
		{
			UpdateLevels();
			writer.WriteShort(RowExtent);
			writer.WriteShort(ColumnExtent);
			writer.WriteShort(RowLevelCount);
			writer.WriteShort(ColumnLevelCount);
		}

		private void ComputeLevels(ref RangeMap2 map, out ushort extent, out ushort levels)
		{
			levels = 0;
			extent = 0;
			int index = 0;
			do
			{
				// Only the low three bits of each map value count as the level. The highest level
				// found across all entries wins.
				int level = map.GetValue(index) & 7;
				if (level > levels)
				{
					levels = (ushort)level;
				}
			}
			while (map.AdvanceTo(ref index));
			if (levels != 0)
			{
				// A sheet with no levels keeps extent 0. Otherwise the count is one more than the
				// highest level. For example, a highest level of 2 gives 3 levels and an extent of
				// 5 + 3 × 12 = 41.
				int baseExtent = 5;
				levels = (ushort)(levels + 1);
				extent = (ushort)(baseExtent + levels * 12);
			}
		}
	}

	internal sealed partial class ConditionalFormatList : SpreadsheetGear.IHPageBreaks, SpreadsheetGear.IVPageBreaks
	{
		private PageBreak2[] pageBreaks;

		private int int_0;

		private bool bool_0;

		private Worksheet2 class723_0;

		SpreadsheetGear.IHPageBreak SpreadsheetGear.IHPageBreaks.this[int index]
		{
			get
			{
				// InvalidateSheet runs before the break is read, so the indexer always goes
				// through it first.
				InvalidateSheet();
				return GetBreak(index);
			}
		}

		SpreadsheetGear.IVPageBreak SpreadsheetGear.IVPageBreaks.this[int index]
		{
			get
			{
				InvalidateSheet();
				return GetBreak(index);
			}
		}

		SpreadsheetGear.IHPageBreak SpreadsheetGear.IHPageBreaks.Add(SpreadsheetGear.IRange range)
		{
			InvalidateSheet();
			// A horizontal break is added at the range's row and covers columns 0 through the last
			// column. Listeners are notified after it is added.
			PageBreak2 pageBreak = AddBreak(range.Row, 0, SpreadsheetLimits.MaxColumnIndex);
			NotifyChanged();
			return pageBreak;
		}

		SpreadsheetGear.IVPageBreak SpreadsheetGear.IVPageBreaks.Add(SpreadsheetGear.IRange range)
		{
			InvalidateSheet();
			PageBreak2 pageBreak = AddBreak(range.Column, 0, SpreadsheetLimits.MaxRowIndex);
			NotifyChanged();
			return pageBreak;
		}

		public int Count => int_0;

		internal ConditionalFormatList(Worksheet2 worksheet, bool isVertical)
		{
			this.class723_0 = worksheet;
			this.bool_0 = isVertical;
			pageBreaks = emptyBreaks;
		}

		internal PageBreak2 GetBreak(int index)
		{
			// Valid indexes are 0 through Count − 1. Any other index throws
			// IndexOutOfRangeException.
			if (index < 0 || index >= int_0)
			{
				throw new IndexOutOfRangeException();
			}
			return pageBreaks[index];
		}

		internal PageBreak2 GetOrAddBreak(SpreadsheetGear.IRange range)
		{
			// The bool_0 value passed to the constructor chooses the axis. When false, the break
			// goes at the range's row across all columns. When true, it goes at the range's column
			// across all rows.
			if (!bool_0)
			{
				return AddBreak(range.Row, 0, SpreadsheetLimits.MaxColumnIndex);
			}
			return AddBreak(range.Column, 0, SpreadsheetLimits.MaxRowIndex);
		}

		internal void ShiftVerticalBreaksForward(int position, int amount)
		{
			AdjustBreaks(position, amount, SpreadsheetLimits.MaxRowIndex);
		}

		internal void ShiftHorizontalBreaksForward(int position, int amount)
		{
			AdjustBreaks(position, amount, SpreadsheetLimits.MaxColumnIndex);
		}

		internal void ShiftVerticalBreaksBackward(int position, int amount)
		{
			// The backward shifts pass the negated amount to AdjustBreaks, along with the limit
			// for that axis.
			AdjustBreaks(position, -amount, SpreadsheetLimits.MaxRowIndex);
		}

		internal void ShiftHorizontalBreaksBackward(int position, int amount)
		{
			AdjustBreaks(position, -amount, SpreadsheetLimits.MaxColumnIndex);
		}
	}
}
