using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
	private void ReadSheetData(ElementReader reader, bool expandSharedFormulas)
	{
		XmlReader xmlReader = reader.GetReader();
		int sharedStringIndex = 0;
		int row = -1;
		CellRange formulaRange = default(CellRange);
		Worksheet2.CellFormulaKind formulaKind = Worksheet2.CellFormulaKind.Normal;
		CellPosition firstInput = default(CellPosition);
		CellPosition secondInput = default(CellPosition);
		FormulaNodes.ResultSink result = new FormulaNodes.ResultSink(false);
		FormulaCursor formulaText = new FormulaCursor(reader.XmlNamespaces, 31);
		List<FormulaNodes.FormulaNode> sharedFormulas = null;
		int sharedIndex = 0;
		while (!xmlReader.EOF)
		{
			reader.MoveToNextNode();
			if (reader.GetStartElementName() == "row")
			{
				bool isEmpty = xmlReader.IsEmptyElement;
				row++;
				int column = -1;
				CellFormat2 rowFormat = null;
				Worksheet2.RowFlags rowFlags = 0;
				bool hasHeight = false;
				if (xmlReader.MoveToFirstAttribute())
				{
					bool customFormat = false;
					int height = 0;
					int styleIndex = 0;
					do
					{
						switch (reader.GetLocalName())
						{
						case "customHeight":
							hasHeight = true;
							if (reader.ReadBool())
							{
								rowFlags |= Worksheet2.RowFlags.CustomHeight;
							}
							break;
						case "collapsed":
							if (reader.ReadBool())
							{
								rowFlags |= Worksheet2.RowFlags.Collapsed;
							}
							break;
						case "s":
							styleIndex = reader.ReadInt(0, 65534);
							break;
						case "hidden":
							if (reader.ReadBool())
							{
								rowFlags |= Worksheet2.RowFlags.Hidden;
							}
							break;
						case "r":
							row = reader.ReadRowIndex();
							break;
						case "ht":
							hasHeight = true;
							// Row heights are read in points and stored in twentieths of a point,
							// rounded. For example, ht="15" gives 300 and ht="0.3" gives 6. Any
							// height that rounds to 0 also marks the row with flag_1, the same
							// flag the "hidden" attribute sets.
							height = (int)Math.Round(reader.ReadDouble() * 20.0);
							if (height == 0)
							{
								rowFlags |= Worksheet2.RowFlags.Hidden;
							}
							break;
						case "outlineLevel":
							rowFlags |= (Worksheet2.RowFlags)reader.ReadInt(0, 7);
							this.OutlinePrefs.method_5();
							break;
						case "thickTop":
							if (reader.ReadBool())
							{
								rowFlags |= Worksheet2.RowFlags.ThickTop;
							}
							break;
						case "customFormat":
							customFormat = reader.ReadBool();
							break;
						case "thickBot":
							if (reader.ReadBool())
							{
								rowFlags |= Worksheet2.RowFlags.ThickBottom;
							}
							break;
						}
					}
					while (xmlReader.MoveToNextAttribute());
					// A zero height is not stored as a value. It is recorded only through flag_1
					// above.
					if (height != 0)
					{
						this.rowHeights.SetIfDifferent(row, height);
					}
					// The row style is applied only when customFormat is true. Otherwise "s" is
					// read but ignored.
					if (customFormat)
					{
						rowFormat = reader.Context.exportContext.Items739A.GetAt(styleIndex);
						this.rowFormats.SetDefault(row, rowFormat);
					}
				}
				// A row with no "ht" and no "customHeight" takes only the CustomWidthFlag bit from
				// the sheet's default row flags. It therefore keeps the sheet's default height
				// state.
				if (!hasHeight)
				{
					rowFlags |= (Worksheet2.RowFlags)(this.rowFlags.GetDefaultValue() & CustomWidthFlag);
				}
				this.rowFlags.SetIfDifferent(row, (ushort)rowFlags);
				if (!isEmpty)
				{
					while (!xmlReader.EOF)
					{
						reader.MoveToNextNode();
						if (reader.GetStartElementName() == "c")
						{
							column++;
							isEmpty = xmlReader.IsEmptyElement;
							int cellStyleIndex = 0;
							Worksheet2.CellValueKind valueKind = Worksheet2.CellValueKind.Number;
							Worksheet2.CellFlags cellFlags = Worksheet2.CellFlags.None;
							bool hasRange = false;
							result.method_39();
							if (xmlReader.MoveToFirstAttribute())
							{
								do
								{
									switch (reader.GetLocalName())
									{
									case "r":
										reader.ReadCellRange(ref row, ref column);
										break;
									case "t":
										valueKind = Worksheet2.ReadCellType(reader, result);
										break;
									case "s":
										cellStyleIndex = reader.ReadInt(0, 65534);
										break;
									}
								}
								while (xmlReader.MoveToNextAttribute());
							}
							// The cell style is compared with the row format, or with the column
							// format when the row has none. A style is stored only when it
							// differs, so cells that match their row or column keep no style of
							// their own.
							CellFormat2 cellState = rowFormat;
							if (cellState == null)
							{
								cellState = this.columnFormats[column];
							}
							CellFormat2 cellFormat = reader.Context.exportContext.Items739A.GetAt(cellStyleIndex);
							if (cellFormat != cellState)
							{
								this.SetCellStyle(row, column, cellFormat);
							}
							// A self-closing cell element carries only a style, so nothing more is
							// read for it.
							if (isEmpty)
							{
								continue;
							}
							reader.MoveToNextNode();
							if (reader.GetStartElementName() == "f")
							{
								isEmpty = xmlReader.IsEmptyElement;
								cellFlags = Worksheet2.CellFlags.Formula;
								formulaKind = Worksheet2.CellFormulaKind.Normal;
								formulaText.Clear();
								if (xmlReader.MoveToFirstAttribute())
								{
									do
									{
										switch (reader.GetLocalName())
										{
										case "ca":
											if (reader.ReadBool())
											{
												cellFlags |= Worksheet2.CellFlags.CalculateCell;
											}
											break;
										case "bx":
											reader.Finish();
											break;
										case "dtr":
											if (reader.ReadBool())
											{
												cellFlags |= Worksheet2.CellFlags.DataTableRow;
											}
											break;
										case "t":
											switch (xmlReader.Value)
											{
											case "shared":
												formulaKind = Worksheet2.CellFormulaKind.Shared;
												break;
											case "array":
												formulaKind = Worksheet2.CellFormulaKind.Array;
												break;
											case "dataTable":
												formulaKind = Worksheet2.CellFormulaKind.DataTable;
												break;
											case "normal":
												formulaKind = Worksheet2.CellFormulaKind.Normal;
												break;
											default:
												reader.ReportError();
												break;
											}
											break;
										case "del1":
											if (reader.ReadBool())
											{
												cellFlags |= Worksheet2.CellFlags.DeleteFirstInput;
											}
											break;
										case "del2":
											if (reader.ReadBool())
											{
												cellFlags |= Worksheet2.CellFlags.DeleteSecondInput;
											}
											break;
										case "dt2D":
											if (reader.ReadBool())
											{
												cellFlags |= Worksheet2.CellFlags.TwoDimensional;
											}
											break;
										case "r2":
											reader.ReadRangeRef(out secondInput);
											break;
										case "r1":
											reader.ReadRangeRef(out firstInput);
											break;
										case "ref":
											hasRange = true;
											reader.ReadCellRef(out formulaRange);
											break;
										case "si":
											sharedIndex = reader.ReadInt();
											cellFlags |= Worksheet2.CellFlags.SharedIndex;
											break;
										case "aca":
											if (reader.ReadBool())
											{
												cellFlags |= Worksheet2.CellFlags.AlwaysCalculateArray;
											}
											break;
										}
									}
									while (xmlReader.MoveToNextAttribute());
								}
								if (!isEmpty && reader.MoveToText())
								{
									reader.ReadInto(ref formulaText);
									reader.MoveToEndElement();
								}
								reader.MoveToNextNode();
							}
							if (reader.GetStartElementName() == "v" && !xmlReader.IsEmptyElement)
							{
								if (reader.MoveToText())
								{
									switch (valueKind)
									{
									case Worksheet2.CellValueKind.Number:
									{
										double number = reader.ReadDouble();
										double magnitude = Math.Abs(number);
										// NaN and infinities fail this test and become a #NUM!
										// error.
										if (magnitude <= double.MaxValue)
										{
											// Zero and subnormal values fall below the smallest
											// normal double, 2.2250738585072014E-308. They are
											// switched to const_1, which is later stored as
											// exactly 0.0.
											if (magnitude >= 2.2250738585072014E-308)
											{
												result.method_15(number);
											}
											else
											{
												result.method_56();
												valueKind = Worksheet2.CellValueKind.Zero;
											}
										}
										else
										{
											result.method_1(ValueError.Num);
											valueKind = Worksheet2.CellValueKind.Error;
										}
										break;
									}
									case Worksheet2.CellValueKind.Boolean:
										result.method_13(xmlReader.ReadContentAsBoolean());
										break;
									case Worksheet2.CellValueKind.Error:
									{
										reader.ApplyBoolFlag(false);
										ValueError valueError;
										// An unrecognised error text falls back to #N/A.
										if (!reader.valueCursor.TryParseError(out valueError))
										{
											valueError = ValueError.NA;
										}
										result.method_1(valueError);
										reader.MoveToEndElement();
										break;
									}
									case Worksheet2.CellValueKind.SharedString:
										sharedStringIndex = xmlReader.ReadContentAsInt();
										break;
									case Worksheet2.CellValueKind.FormulaString:
										reader.ReadPlainText(ref result.struct98_0);
										result.method_45();
										reader.MoveToEndElement();
										break;
									default:
										reader.ReportError();
										return;
									}
								}
								reader.MoveToNextNode();
							}
							if (reader.GetStartElementName() == "is" && !xmlReader.IsEmptyElement)
							{
								// Inline strings are accepted only when the cell type is const_4
								// and there is no formula element.
								if (cellFlags != 0 || valueKind != Worksheet2.CellValueKind.InlineString)
								{
									reader.ReportError();
								}
								CharBuffer.TextRun[] runs;
								this.parentWorkbook.method_54().method_26(reader, ref result.struct98_0, out runs);
								int textIndex = this.parentWorkbook.method_65().method_12(ref result.struct98_0, runs);
								this.method_48(row, column, textIndex);
								continue;
							}
							if (reader.GetStartElementName() == "extLst")
							{
								reader.SkipElement();
							}
							if (cellFlags != 0)
							{
								FormulaNodes.FormulaNode formula;
								if (!formulaText.IsEnd())
								{
									switch (formulaKind)
									{
									case Worksheet2.CellFormulaKind.Normal:
										formula = this.GetCalcEngine().method_53(ref formulaText, this, row, column, ReferenceStyle.A1, this, true, false);
										if (formula == null)
										{
											reader.ReportError();
										}
										this.method_95(row, column, formula);
										this.GetCalcEngine().method_87();
										break;
									case Worksheet2.CellFormulaKind.Shared:
										if ((cellFlags & Worksheet2.CellFlags.SharedIndex) == 0)
										{
											reader.ReportError();
										}
										if (hasRange)
										{
											formula = this.GetCalcEngine().method_53(ref formulaText, this, row, column, ReferenceStyle.A1, this, true, false);
											if (formula == null)
											{
												reader.ReportError();
											}
											// When expanding, the master formula is spread over
											// its whole "ref" range at once. Follower cells then
											// add nothing.
											if (expandSharedFormulas)
											{
												this.SetFormulaRange(formula, row, column, formulaRange.Top(), formulaRange.FirstColumn(), formulaRange.Bottom(), formulaRange.LastColumn(), false);
											}
											else
											{
												this.method_95(row, column, formula);
												if (sharedFormulas == null)
												{
													sharedFormulas = new List<FormulaNodes.FormulaNode>();
												}
												// The list is padded with nulls so that the master's
												// "si" slot exists. For example, si=3 on an empty
												// list adds three nulls and then the formula at
												// index 3.
												while (sharedFormulas.Count < sharedIndex)
												{
													sharedFormulas.Add(null);
												}
												// A later master with the same "si" replaces the
												// earlier entry.
												if (sharedFormulas.Count == sharedIndex)
												{
													sharedFormulas.Add(formula);
												}
												else
												{
													sharedFormulas[sharedIndex] = formula;
												}
											}
											this.GetCalcEngine().method_87();
										}
										else if (!expandSharedFormulas && (cellFlags & Worksheet2.CellFlags.SharedIndex) != 0)
										{
											// A follower cell reuses the master formula stored
											// under its "si". The master must therefore come
											// earlier in the sheet, or the entry is null or out of
											// range.
											formula = sharedFormulas[sharedIndex];
											this.method_95(row, column, formula);
										}
										break;
									case Worksheet2.CellFormulaKind.Array:
										if (hasRange)
										{
											formula = this.GetCalcEngine().method_54(ref formulaText, this, formulaRange, ReferenceStyle.A1);
											if (formula == null)
											{
												reader.ReportError();
											}
											this.SetFormulaRange(formula, formulaRange.Top(), formulaRange.FirstColumn(), formulaRange.Top(), formulaRange.FirstColumn(), formulaRange.Bottom(), formulaRange.LastColumn(), true);
											this.GetCalcEngine().method_87();
										}
										break;
									default:
										reader.ReportError();
										break;
									}
								}
								else if (formulaKind == Worksheet2.CellFormulaKind.DataTable)
								{
									// A data table must be read at the top-left cell of its "ref"
									// range. Anything else is rejected.
									if (!hasRange || row != formulaRange.Top() || column != formulaRange.FirstColumn())
									{
										reader.ReportError();
									}
									// The first boolean is true for dt2D or dtr. The second is
									// true for dt2D or when dtr is absent. del1 and del2 are
									// passed as they are.
									formula = this.GetCalcEngine().method_50(this, row, column, row, column, formulaRange.Bottom(), formulaRange.LastColumn(), firstInput, secondInput, (cellFlags & Worksheet2.CellFlags.TwoDimensional) != 0 || (cellFlags & Worksheet2.CellFlags.DataTableRow) != 0, (cellFlags & Worksheet2.CellFlags.TwoDimensional) != 0 || (cellFlags & Worksheet2.CellFlags.DataTableRow) == 0, (cellFlags & Worksheet2.CellFlags.DeleteFirstInput) != 0, (cellFlags & Worksheet2.CellFlags.DeleteSecondInput) != 0);
									this.SetFormulaRange(formula, row, column, row, column, formulaRange.Bottom(), formulaRange.LastColumn(), true);
								}
								else if (!expandSharedFormulas && (cellFlags & Worksheet2.CellFlags.SharedIndex) != 0)
								{
									formula = sharedFormulas[sharedIndex];
									this.method_95(row, column, formula);
								}
								// The cached result is stored only when a value was actually read
								// for this formula cell.
								if (!result.method_3())
								{
									this.method_31(row, column, result);
								}
								continue;
							}
							// A cell already covered by a reference formula from an earlier array
							// or data table keeps that formula. The read value is stored as its
							// cached result.
							RunStore store = this.method_72(column)[column];
							FormulaNodes.FormulaNode existing = store.method_96(row);
							if (existing != null && existing.IsReference())
							{
								store.method_85(row, result);
								continue;
							}
							switch (valueKind)
							{
							case Worksheet2.CellValueKind.Number:
								if (result.method_5())
								{
									store.method_101(row, result.NumericValue, true);
								}
								break;
							case Worksheet2.CellValueKind.Zero:
								store.method_101(row, 0.0, true);
								break;
							case Worksheet2.CellValueKind.Boolean:
								store.method_107(row, result.method_12(), true);
								break;
							case Worksheet2.CellValueKind.Error:
								store.method_108(row, result.method_0(), true);
								break;
							case Worksheet2.CellValueKind.SharedString:
								this.method_48(row, column, reader.ResolveIndex(sharedStringIndex));
								break;
							case Worksheet2.CellValueKind.FormulaString:
							{
								int textIndex = this.parentWorkbook.method_65().method_6(ref result.struct98_0);
								this.method_48(row, column, textIndex);
								break;
							}
							default:
								reader.ReportError();
								return;
							}
						}
						else if (reader.GetStartElementName() == "extLst")
						{
							reader.SkipElement();
						}
						else if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.LocalName == "row")
						{
							break;
						}
					}
				}
			}
			else if (xmlReader.NodeType == XmlNodeType.EndElement && xmlReader.LocalName == "sheetData")
			{
				return;
			}
		}
	}

	/// <summary>
	/// The column store list is first grown to reach lastColumn. Then the formula is placed in the
	/// anchor cell, and every column in the range records the anchor and the row span.
	/// </summary>
	internal void SetFormulaRange(FormulaNodes.FormulaNode formula, int row, int column, int firstRow, int firstColumn, int lastRow, int lastColumn, bool isArray)
	{
		this.method_72(lastColumn);
		this.rowBlocks[column].method_104(row, formula, true);
		for (int i = firstColumn; i <= lastColumn; i++)
		{
			this.rowBlocks[i].method_51(formula, row, column, isArray, firstRow, lastRow);
		}
	}

	internal void Accept(BiffRecordWriter writer)
	{
		writer.SetContext(this);
		this.GetShapes().method_2(writer);
	}

	public void SaveAs(string path, FileFormat fileFormat)
	{
		this.parentWorkbook.method_33(this, null, path, fileFormat);
	}

	public byte[] SaveToMemory(FileFormat fileFormat)
	{
		return this.parentWorkbook.method_34(this, null, fileFormat);
	}

	public void SaveToStream(Stream stream, FileFormat fileFormat)
	{
		this.parentWorkbook.method_121(this, null, stream, fileFormat);
	}

	internal void SetArrayValues(int row, int column, ref CharBuffer text, CharBuffer.TextRun[] runs, int runCount)
	{
		if (runCount == 0)
		{
			runs = null;
		}
		else if (runCount != runs.Length)
		{
			CharBuffer.TextRun[] array = new CharBuffer.TextRun[runCount];
			ArrayUtil.smethod_8(runs, array, runCount);
			runs = array;
		}
		int valueMetadataIndex = this.parentWorkbook.method_65().method_12(ref text, runs);
		this.method_48(row, column, valueMetadataIndex);
	}

	internal void SetColumnHidden(int firstColumn, int lastColumn, bool hidden)
	{
		int start = this.ExpandRange(ref this.columnFlagMap, firstColumn, lastColumn, hidden, this.OutlineSettings.GetVisibleScrollColumn());
		int end = this.ExpandRange(ref this.columnFlagMap, firstColumn, lastColumn, hidden, this.OutlineSettings.GetSecondPaneColumn());
		// The end position is never allowed below method_17, unless ExpandRange returned a
		// negative value.
		if (end >= 0 && end < this.OutlineSettings.GetFrozenColumnEnd())
		{
			end = this.OutlineSettings.GetFrozenColumnEnd();
		}
		// The mask clears bits 8 and 32 (8 | 32 = 40). Hiding sets both bits. Unhiding sets only
		// CustomWidthFlag.
		int mask = ~40;
		int value = hidden ? 40 : CustomWidthFlag;
		// Only a span covering every column, 0 to 16383, also updates the default flags. This lets
		// columns beyond the stored runs follow the change.
		if (firstColumn == 0 && lastColumn == 16383)
		{
			Worksheet2.ColumnFlags flags = (Worksheet2.ColumnFlags)(ushort)this.columnFlagMap.GetDefaultValue();
			if (hidden)
			{
				flags |= Worksheet2.ColumnFlags.Hidden;
			}
			else
			{
				flags &= ~Worksheet2.ColumnFlags.Hidden;
			}
			this.columnFlagMap.SetDefaultValue((ushort)flags | CustomWidthFlag);
		}
		this.columnFlagMap.ApplyMask(firstColumn, lastColumn, mask, value);
		this.OutlineSettings.SetVisibleScrollColumn(start);
		this.OutlineSettings.SetSecondPaneColumn(end);
	}

	internal static bool NeedsTextQuote(char value)
	{
		// A leading space, an apostrophe or a digit would otherwise be parsed as something other
		// than plain text. These characters are entered with an apostrophe prefix so they are
		// stored as text.
		return value == ' ' || value == '\'' || (value >= '0' && value <= '9');
	}

	internal void SetCharValue(int row, int column, char value)
	{
		if (Worksheet2.NeedsTextQuote(value))
		{
			this.workbookSet.struct98_1.method_48('\'');
			this.workbookSet.struct98_1.method_18(value);
			bool formatChanged;
			this.TrySetEntry(row, column, this.workbookSet.struct98_1, ReferenceStyle.A1, false, false, out formatChanged, false);
			return;
		}
		// A NUL character clears the cell instead of storing text.
		if (value == '\0')
		{
			this.method_54(row, column, 1, true);
			return;
		}
		this.workbookSet.struct98_1.method_48(value);
		this.method_99(row, column, ref this.workbookSet.struct98_1);
	}

	internal bool TrySetTextValue(int row, int column, string text, ReferenceStyle referenceStyle, out bool formatChanged, bool skipEdge)
	{
		SpreadsheetLimits.ValidateFormulaLength(text.Length);
		bool setTextFlag = false;
		bool parseNumbers = false;
		this.workbookSet.struct98_1.method_57(text, ref setTextFlag, ref parseNumbers);
		return this.TrySetEntry(row, column, this.workbookSet.struct98_1, referenceStyle, setTextFlag, parseNumbers, out formatChanged, skipEdge);
	}

	internal void SetStyleRange(int firstRow, int lastRow, int column, NumberFormat2 numberFormat)
	{
		while (firstRow <= lastRow)
		{
			int spanEnd;
			CellFormat2 current = this.GetCellAndSpan(firstRow, lastRow, column, out spanEnd);
			if (current.method_29() != numberFormat)
			{
				CellFormat2 baseFormat = this.GetCell(firstRow, column);
				CellFormat2 newFormat = null;
				if (baseFormat.method_29() != numberFormat)
				{
					CellFormat2 edited = this.parentWorkbook.method_70().method_13(current);
					edited.method_30(numberFormat);
					newFormat = this.parentWorkbook.method_70().method_15(edited);
					if (newFormat == baseFormat)
					{
						newFormat = null;
					}
				}
				this.SetCellStyleRange(firstRow, column, lastRow, newFormat);
			}
			firstRow = spanEnd + 1;
		}
	}

	internal void SetStyleAt(int row, int column, CellFormat2 format, NumberFormat2 numberFormat)
	{
		if (format.method_29() != numberFormat)
		{
			CellFormat2 edited = this.parentWorkbook.method_70().method_13(format);
			edited.method_30(numberFormat);
			format = this.parentWorkbook.method_70().method_15(edited);
		}
		// Null means the cell uses the format it would inherit anyway, so no separate style is
		// stored.
		if (format == this.GetCell(row, column))
		{
			format = null;
		}
		this.SetCellStyle(row, column, format);
	}

	internal void SetLocked(int row, int column, bool value)
	{
		CellFormat2 format = this.GetCellAt(row, column);
		if (format.method_49() != value)
		{
			CellFormat2 edited = this.parentWorkbook.method_70().method_13(format);
			edited.method_50(value);
			this.SetCellStyle(row, column, this.parentWorkbook.method_70().method_15(edited));
		}
	}

	internal bool TrySetEntry(int row, int column, CharBuffer text, ReferenceStyle referenceStyle, bool setTextFlag, bool parseNumbers, out bool formatChanged, bool skipEdge)
	{
		formatChanged = false;
		CellFormat2 format = this.GetCellAt(row, column);
		int formatIndex = format.method_29().GetIndex();
		bool markText = false;
		bool isFormula = false;
		FormulaCursor cursor = new FormulaCursor(this.method_136(), text);
		// With skipEdge set, a cell at the edge of a range is left untouched and still reports
		// success.
		if (skipEdge && this.IsAtRangeEdge(row, column))
		{
			return true;
		}
		try
		{
			bool quoted = cursor.Accept('\'');
			NumberFormat2 numberFormat = format.method_29();
			NumberFormat2.SectionKind kind = numberFormat.FirstKind();
			if (quoted || kind == NumberFormat2.SectionKind.Text)
			{
				if (quoted)
				{
					// The leading apostrophe is removed from the stored text. The quote is kept
					// only as the format flag handled below.
					text.RemoveAt(0);
				}
				this.method_48(row, column, this.parentWorkbook.method_65().method_6(ref text));
				markText = setTextFlag;
			}
			else if (cursor.GetEnd() > 1 && cursor.Accept('='))
			{
				FormulaNodes.FormulaNode formula = this.GetCalcEngine().method_53(ref cursor, this, row, column, referenceStyle, this, true, false);
				if (formula == null)
				{
					return false;
				}
				this.method_95(row, column, formula);
				isFormula = true;
			}
			else if (cursor.IsEnd())
			{
				this.method_54(row, column, 1, true);
			}
			else
			{
				bool stored = false;
				if (parseNumbers)
				{
					double number = 0.0;
					// Number parsing may change formatIndex to a format implied by the input, such
					// as a percentage or a currency style.
					if (cursor.TryParseNumber(ref number, ref formatIndex, !numberFormat.StartsWithNumberOrLiteral() && kind != NumberFormat2.SectionKind.Literal, false))
					{
						this.method_44(row, column, number, true);
						stored = true;
					}
					else if (cursor.TryParseDateTime(ref number, ref formatIndex, this.parentWorkbook.Date1904, -1))
					{
						cursor.SkipSpaces();
						if (cursor.IsEnd())
						{
							this.method_44(row, column, number, true);
							stored = true;
						}
						else
						{
							// Text follows the date, so the cursor is rewound and the error and
							// text checks start from the beginning again.
							cursor.SetPosition(0);
						}
					}
				}
				else
				{
					bool boolean;
					if (cursor.TryParseBoolean(out boolean))
					{
						cursor.SkipSpaces();
						if (cursor.IsEnd())
						{
							this.method_50(row, column, boolean);
							stored = true;
						}
					}
				}
				if (!stored)
				{
					ValueError valueError;
					if (cursor.TryParseError(out valueError))
					{
						cursor.SkipSpaces();
						if (cursor.IsEnd())
						{
							this.method_49(row, column, valueError);
							stored = true;
						}
					}
				}
				if (!stored)
				{
					this.method_48(row, column, this.parentWorkbook.method_65().method_6(ref text));
					markText = setTextFlag;
				}
			}
			CellFormat2 edited = null;
			// The flag read by method_49 is set to whether the entry was quoted. A copy of the
			// format is made only when that flag or the text mark must change.
			if (quoted != format.method_49() || (markText && !format.method_84()))
			{
				edited = this.parentWorkbook.method_70().method_13(format);
				edited.method_50(quoted);
				if (markText)
				{
					edited.method_85(true);
				}
			}
			if (formatIndex != numberFormat.GetIndex())
			{
				NumberFormat2 parsedFormat = this.parentWorkbook.method_55().method_0(formatIndex);
				NumberFormat2.SectionKind parsedKind = parsedFormat.FirstKind();
				switch (parsedKind)
				{
				// Decimal and Decimal|Time are treated as the same kind here. A date-time format
				// implied by the input therefore does not replace a plain decimal format, and the
				// reverse also holds.
				case NumberFormat2.SectionKind.Decimal | NumberFormat2.SectionKind.Time:
					if (kind == NumberFormat2.SectionKind.Decimal)
					{
						kind = parsedKind;
					}
					break;
				case NumberFormat2.SectionKind.Decimal:
					if (kind == (NumberFormat2.SectionKind.Decimal | NumberFormat2.SectionKind.Time))
					{
						kind = parsedKind;
					}
					break;
				}
				// Only the bits in mask 507 are compared. A Number cell format is never replaced.
				// A conditional format with kind 0 is also kept.
				if (((ushort)parsedKind & 507) != ((ushort)kind & 507) && kind != NumberFormat2.SectionKind.Number && ((ushort)kind != 0 || !numberFormat.HasSectionCondition()))
				{
					if (edited == null)
					{
						edited = this.parentWorkbook.method_70().method_13(format);
					}
					edited.method_30(parsedFormat);
				}
			}
			if (edited != null)
			{
				this.SetCellStyle(row, column, this.parentWorkbook.method_70().method_15(edited));
				formatChanged = true;
			}
			this.SetRowFlag(column, isFormula);
		}
		finally
		{
			// The parser state is reset by method_87 on every exit, including the early false
			// return and any exception.
			this.GetCalcEngine().method_87();
		}
		return true;
	}

	internal bool SetRangeInput(int firstRow, int firstColumn, int lastRow, int lastColumn, string input)
	{
		// Input that starts with "=" is entered as a single array formula over the whole range,
		// anchored at the top-left cell.
		if (input.Length != 0 && input[0] == '=')
		{
			this.GetCellAt(firstRow, firstColumn);
			CharBuffer buffer = new CharBuffer(input);
			FormulaCursor cursor = new FormulaCursor(this.method_136(), buffer);
			cursor.Accept('=');
			try
			{
				FormulaNodes.FormulaNode formula = this.GetCalcEngine().method_54(ref cursor, this, new CellRange(firstRow, firstColumn, lastRow, lastColumn), this.workbookSet.method_6());
				if (formula == null)
				{
					return false;
				}
				this.method_72(firstColumn)[firstColumn].method_104(firstRow, formula, true);
				for (int i = firstColumn; i <= lastColumn; i++)
				{
					this.method_72(i)[i].method_51(formula, firstRow, firstColumn, true, firstRow, lastRow);
				}
				this.SetRowsFlag(firstColumn, lastColumn, true);
			}
			finally
			{
				this.GetCalcEngine().method_87();
			}
		}
		else
		{
			bool formatChanged;
			if (!this.TrySetTextValue(firstRow, firstColumn, input, this.workbookSet.method_6(), out formatChanged, true))
			{
				return false;
			}
			// For a range of more than one cell, the first cell's entry is copied across the rest
			// of the range. Only a multi-cell range pays for the method_128/method_129 bracket.
			if (firstRow != lastRow || firstColumn != lastColumn)
			{
				this.parentWorkbook.method_128();
				try
				{
					CalcRequest calcRequest = CalcRequest.Values;
					this.method_191(this, firstRow, firstColumn, firstRow, firstColumn, firstRow, firstColumn, lastRow, lastColumn, false, formatChanged, false, true, true, false, false, PasteOperation.None, false, ref calcRequest, false, false, false, false, false);
					this.SetRowsFlag(firstColumn, lastColumn, false);
				}
				finally
				{
					this.parentWorkbook.method_129();
				}
			}
		}
		return true;
	}

	internal void SetSheetIndex(int value)
	{
		this.cachedRowCount = value;
	}

	internal void ResetFormatting()
	{
		this.ApplyRowStyle(0, 0, 1048575, 16383);
	}

	internal void ApplyRowStyle(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		this.method_139();
		RunStore[] array = this.rowBlocks;
		// Columns beyond the allocated stores have nothing to clear, so the range is clamped to
		// the existing array.
		if (lastColumn > array.Length - 1)
		{
			lastColumn = array.Length - 1;
		}
		for (int i = firstColumn; i <= lastColumn; i++)
		{
			array[i].method_50(firstRow, lastRow);
		}
		this.SetRowsFlag(firstColumn, lastColumn, false);
	}

	internal void SetRowHidden(int index)
	{
		BlockNode[] array = this.method_3();
		if (index < array.Length)
		{
			array[index].Normalize(false);
		}
		this.method_14();
	}

	internal void SetRowFlag(int index, bool value)
	{
		BlockNode[] array = this.method_3();
		if (index < array.Length)
		{
			array[index].PropagatePins(value);
		}
		this.method_15(value);
	}

	internal void SetRowsFlag(int first, int last, bool value)
	{
		BlockNode[] array = this.method_3();
		// The range is clamped to the existing blocks. The method_15 call still runs for the full
		// request.
		if (last >= array.Length)
		{
			last = array.Length - 1;
		}
		for (int i = first; i <= last; i++)
		{
			array[i].PropagatePins(value);
		}
		this.method_15(value);
	}

	internal void SetColumnHiddenRange(int firstRow, int lastRow, bool hidden)
	{
		int start = this.ExpandRange(ref this.rowFlags, firstRow, lastRow, hidden, this.OutlineSettings.GetVisibleScrollRow());
		int end = this.ExpandRange(ref this.rowFlags, firstRow, lastRow, hidden, this.OutlineSettings.GetLastPaneRow());
		if (end >= 0 && end < this.OutlineSettings.GetFrozenRowEnd())
		{
			end = this.OutlineSettings.GetFrozenRowEnd();
		}
		// Only a span covering all rows, 0 to 1048575, updates the default row flags.
		if (firstRow == 0 && lastRow == 1048575)
		{
			Worksheet2.RowFlags flags = (Worksheet2.RowFlags)(ushort)this.rowFlags.GetDefaultValue();
			if (hidden)
			{
				flags |= Worksheet2.RowFlags.Hidden;
			}
			else
			{
				flags &= ~Worksheet2.RowFlags.Hidden;
			}
			this.rowFlags.SetDefaultValue((ushort)flags);
		}
		this.rowFlags.MaskRange(firstRow, lastRow, 8, hidden);
		this.OutlineSettings.SetVisibleScrollRow(start);
		this.OutlineSettings.SetLastPaneRow(end);
	}

	/// <summary>
	/// This moves an outline boundary position across runs that have bit 8 set. Hiding with the
	/// position inside [first, last] moves it forward to the next run without bit 8, or to the map
	/// length. Unhiding moves it back to the start of the hidden run just before it, but never
	/// below first. Positions outside the range are returned unchanged.
	/// </summary>
	private int ExpandRange(ref RangeMap2 map, int first, int last, bool hidden, int position)
	{
		int start;
		int end;
		int flags;
		if (hidden)
		{
			if (first <= position && position <= last)
			{
				map.GetRangeAt(position, out start, out end, out flags);
				if ((flags & 8) == 0)
				{
					position = last + 1;
					while (position < map.Length())
					{
						map.GetRangeAt(position, out start, out end, out flags);
						if ((flags & 8) == 0)
						{
							return position;
						}
						position = end + 1;
					}
					position = map.Length();
				}
			}
		}
		else if (first < position && position <= last + 1)
		{
			map.GetRangeAt(position - 1, out start, out end, out flags);
			if ((flags & 8) != 0)
			{
				position = start;
				while (position > first)
				{
					map.GetRangeAt(position - 1, out start, out end, out flags);
					if ((flags & 8) == 0)
					{
						return position;
					}
					position = start;
				}
				position = first;
			}
		}
		return position;
	}

	internal void SetTextValue(int row, int column, string text)
	{
		this.workbookSet.struct98_1.method_56(text);
		this.method_48(row, column, this.parentWorkbook.method_65().method_6(ref this.workbookSet.struct98_1));
		this.SetRowFlag(column, false);
	}
}
