/*
 * Loads the sheetData part of a spreadsheet XML file into per-column cell stores, and provides the
 * setters that later edit those cells. ReadSheetData walks rows and cells with one XmlReader. It
 * applies row heights, flags and styles, then turns each cell's formula and value elements into
 * stored formulas, cached results, numbers, booleans, errors or shared-string indexes. Cell values
 * live in columnStores, one RunStore per column. Setters that write a value grow this array
 * through EnsureRowBlocks, while readers and ClearCells treat a column past its end as empty.
 * Typed entries pass through the workbook set's single formulaBuffer and are parsed by
 * TrySetEntry. Format edits follow one pattern: take a copy with TakeFor, change it, and store
 * what Swap returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SpreadsheetGear;
using SpreadsheetGear.Advanced.Cells;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
	/// <summary>
	/// Reads rows until the closing sheetData element. When expandSharedFormulas is true, a shared
	/// formula's master is laid over its whole ref range at once. When it is false, the master is
	/// kept in a list indexed by si, and each follower cell is given that same node.
	/// </summary>
	private void ReadSheetData(ElementReader reader, bool expandSharedFormulas)
	{
		XmlReader xmlReader = reader.GetReader();
		// Declared outside the row loop, so it keeps its value from the v element until the switch
		// near the end of the same cell reads it.
		int sharedStringIndex = 0;
		int row = -1;
		// formulaRange, formulaKind, the two data table inputs and sharedIndex all outlive a
		// single cell. hasRange, which is reset for each cell, records whether formulaRange was
		// set for the current one.
		CellRange formulaRange = default(CellRange);
		Worksheet2.CellFormulaKind formulaKind = Worksheet2.CellFormulaKind.Normal;
		CellPosition firstInput = default(CellPosition);
		CellPosition secondInput = default(CellPosition);
		// One result sink is reused for every cell; method_39 is called on it at the start of each
		// c element.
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
				// Rows without an r attribute are numbered one past the previous row. For example,
				// rows after r="5" with no r become 5 and 6 in zero-based terms; r overrides the
				// count when present.
				row++;
				// Starts at -1 so the first c without an r attribute lands in column 0.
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
							// height that rounds to 0 also marks the row with Hidden, the same
							// flag the "hidden" attribute sets.
							height = (int)Math.Round(reader.ReadDouble() * 20.0);
							if (height == 0)
							{
								rowFlags |= Worksheet2.RowFlags.Hidden;
							}
							break;
						case "outlineLevel":
							// The outline level is OR-ed straight into the low bits of the flags;
							// ReadInt limits it to 0 through 7.
							rowFlags |= (Worksheet2.RowFlags)reader.ReadInt(0, 7);
							this.OutlinePrefs.MarkRowsDirty();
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
					// A zero height is not stored as a value. It is recorded only through Hidden
					// above.
					if (height != 0)
					{
						this.rowHeights.SetIfDifferent(row, height);
					}
					if (customFormat)
					{
						// The row's style becomes the row default only when customFormat is true;
						// otherwise the s attribute is read and then ignored.
						rowFormat = reader.Context.exportContext.Items739A.method_0(styleIndex);
						this.rowFormatMap.SetDefault(row, rowFormat);
					}
				}
				// With neither ht nor customHeight present, the row takes only the CustomWidthFlag
				// bit from the row map's default value; no other default bits are copied.
				if (!hasHeight)
				{
					rowFlags |= (Worksheet2.RowFlags)(this.rowFlagMap.GetDefaultValue() & CustomWidthFlag);
				}
				this.rowFlagMap.SetIfDifferent(row, (ushort)rowFlags);
				if (!isEmpty)
				{
					while (!xmlReader.EOF)
					{
						reader.MoveToNextNode();
						if (reader.GetStartElementName() == "c")
						{
							// Counted like rows: a c without r takes the next column, and an r
							// attribute can reset both row and column.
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
							// The format a cell would inherit is the row format when the row has
							// one, otherwise the column's format. SetCellStyle is called only when
							// the cell's own style differs from this.
							CellFormat2 cellState = rowFormat;
							if (cellState == null)
							{
								cellState = this.columnFormatMap[column];
							}
							CellFormat2 cellFormat = reader.Context.exportContext.Items739A.method_0(cellStyleIndex);
							if (cellFormat != cellState)
							{
								this.SetCellStyle(row, column, cellFormat);
							}
							if (isEmpty)
							{
								// An empty c element carries only a style, so nothing more is read
								// for it.
								continue;
							}
							// The child elements are expected in the order f, v, is, extLst. Each
							// step below moves on only after matching its element.
							reader.MoveToNextNode();
							if (reader.GetStartElementName() == "f")
							{
								// From here on, cellFlags is nonzero exactly when the cell has an
								// f element. The storage step further down branches on that.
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
								// Formula text is read only for a non-empty f element. When it is
								// absent, formulaText stays cleared and IsEnd is true later; that
								// is the case shared followers and data tables rely on.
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
										// Math.Abs of NaN or infinity fails this test, so both are
										// stored as a #NUM! error instead of a number.
										if (magnitude <= double.MaxValue)
										{
											// Zero and subnormal values fall below the smallest
											// normal double, 2.2250738585072014E-308. They are
											// switched to Zero, which is later stored as
											// exactly 0.0.
											if (magnitude >= 2.2250738585072014E-308)
											{
												result.SetNumber(number);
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
										// Error text that TryParseError does not recognise is
										// stored as #N/A.
										if (!reader.valueCursor.TryParseError(out valueError))
										{
											valueError = ValueError.NA;
										}
										result.method_1(valueError);
										reader.MoveToEndElement();
										break;
									}
									case Worksheet2.CellValueKind.SharedString:
										// Only the index is kept here. It is turned into a string
										// slot by reader.ResolveIndex when the value is stored
										// below.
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
								// Inline strings are accepted only when the cell type is InlineString
								// and there is no formula element.
								if (cellFlags != 0 || valueKind != Worksheet2.CellValueKind.InlineString)
								{
									reader.ReportError();
								}
								CharBuffer.TextRun[] runs;
								// The inline string, with any rich-text runs, is added to the
								// workbook's string table, and the cell gets the returned index.
								// The continue skips the value switch below.
								this.parentWorkbook.GetStyleCollection().ReadRichText(reader, ref result.struct98_0, out runs);
								int textIndex = this.parentWorkbook.GetVbaReaderState().GetOrAddIndex(ref result.struct98_0, runs);
								this.SetCellText(row, column, textIndex);
								continue;
							}
							// Extension data inside a cell is skipped without being read.
							if (reader.GetStartElementName() == "extLst")
							{
								reader.SkipElement();
							}
							// Cells with an f element are stored here as formulas, and the value
							// from v becomes their cached result. Every other cell falls through
							// to the plain value switch.
							if (cellFlags != 0)
							{
								FormulaNodes.FormulaNode formula;
								if (!formulaText.IsEnd())
								{
									switch (formulaKind)
									{
									case Worksheet2.CellFormulaKind.Normal:
										formula = this.GetCalcEngine().CreateRef(ref formulaText, this, row, column, ReferenceStyle.A1, this, true, false);
										if (formula == null)
										{
											reader.ReportError();
										}
										// ReleaseCallStack follows each formula parse so that the
										// calc engine's parse state does not carry over to the
										// next cell.
										this.SetCellFormula(row, column, formula);
										this.GetCalcEngine().ReleaseCallStack();
										break;
									case Worksheet2.CellFormulaKind.Shared:
										if ((cellFlags & Worksheet2.CellFlags.SharedIndex) == 0)
										{
											reader.ReportError();
										}
										// A shared master is the cell that carries both text and a
										// ref range.
										if (hasRange)
										{
											formula = this.GetCalcEngine().CreateRef(ref formulaText, this, row, column, ReferenceStyle.A1, this, true, false);
											if (formula == null)
											{
												reader.ReportError();
											}
											if (expandSharedFormulas)
											{
												this.SetFormulaRange(formula, row, column, formulaRange.Top(), formulaRange.FirstColumn(), formulaRange.Bottom(), formulaRange.LastColumn(), false);
											}
											else
											{
												this.SetCellFormula(row, column, formula);
												if (sharedFormulas == null)
												{
													sharedFormulas = new List<FormulaNodes.FormulaNode>();
												}
												// The list is padded with nulls up to si, so masters
												// may arrive in any order. For example, with one
												// entry and si=3, two nulls are added and the
												// formula then lands at index 3.
												while (sharedFormulas.Count < sharedIndex)
												{
													sharedFormulas.Add(null);
												}
												if (sharedFormulas.Count == sharedIndex)
												{
													sharedFormulas.Add(formula);
												}
												else
												{
													sharedFormulas[sharedIndex] = formula;
												}
											}
											this.GetCalcEngine().ReleaseCallStack();
										}
										else if (!expandSharedFormulas && (cellFlags & Worksheet2.CellFlags.SharedIndex) != 0)
										{
											formula = sharedFormulas[sharedIndex];
											this.SetCellFormula(row, column, formula);
										}
										break;
									case Worksheet2.CellFormulaKind.Array:
										if (hasRange)
										{
											formula = this.GetCalcEngine().CreateReferenceFromArea(ref formulaText, this, formulaRange, ReferenceStyle.A1);
											if (formula == null)
											{
												reader.ReportError();
											}
											// An array formula is anchored at the top-left corner
											// of its ref range, whichever cell carried it, and
											// covers the whole range.
											this.SetFormulaRange(formula, formulaRange.Top(), formulaRange.FirstColumn(), formulaRange.Top(), formulaRange.FirstColumn(), formulaRange.Bottom(), formulaRange.LastColumn(), true);
											this.GetCalcEngine().ReleaseCallStack();
										}
										break;
									default:
										reader.ReportError();
										break;
									}
								}
								else if (formulaKind == Worksheet2.CellFormulaKind.DataTable)
								{
									// A data table must be declared at the top-left cell of its
									// ref range; other placements are reported.
									if (!hasRange || row != formulaRange.Top() || column != formulaRange.FirstColumn())
									{
										reader.ReportError();
									}
									// The two orientation arguments come from dt2D and dtr. A 2D
									// table gives (true, true), a one-input row table (true,
									// false), and a one-input column table (false, true).
									formula = this.GetCalcEngine().CreateArray(this, row, column, row, column, formulaRange.Bottom(), formulaRange.LastColumn(), firstInput, secondInput, (cellFlags & Worksheet2.CellFlags.TwoDimensional) != 0 || (cellFlags & Worksheet2.CellFlags.DataTableRow) != 0, (cellFlags & Worksheet2.CellFlags.TwoDimensional) != 0 || (cellFlags & Worksheet2.CellFlags.DataTableRow) == 0, (cellFlags & Worksheet2.CellFlags.DeleteFirstInput) != 0, (cellFlags & Worksheet2.CellFlags.DeleteSecondInput) != 0);
									this.SetFormulaRange(formula, row, column, row, column, formulaRange.Bottom(), formulaRange.LastColumn(), true);
								}
								else if (!expandSharedFormulas && (cellFlags & Worksheet2.CellFlags.SharedIndex) != 0)
								{
									formula = sharedFormulas[sharedIndex];
									this.SetCellFormula(row, column, formula);
								}
								// The value from v is stored as the formula's cached result only
								// when result.method_3() returns false.
								if (!result.method_3())
								{
									this.SetCellResult(row, column, result);
								}
								continue;
							}
							RunStore store = this.EnsureRowBlocks(column)[column];
							FormulaNodes.FormulaNode existing = store.GetReference(row);
							// If the column store already holds a reference formula node at this
							// row, that node is kept. The read value is passed to it as a result
							// rather than replacing it.
							if (existing != null && existing.IsReference())
							{
								store.AcceptCell(row, result);
								continue;
							}
							switch (valueKind)
							{
							case Worksheet2.CellValueKind.Number:
								// A Number cell with no v element has nothing to store, so the
								// value is written only when result.method_5() holds.
								if (result.method_5())
								{
									store.SetDouble(row, result.NumericValue, true);
								}
								break;
							case Worksheet2.CellValueKind.Zero:
								// Zero and subnormal values, switched to Zero above, are stored as
								// exactly 0.0.
								store.SetDouble(row, 0.0, true);
								break;
							case Worksheet2.CellValueKind.Boolean:
								store.SetBool(row, result.method_12(), true);
								break;
							case Worksheet2.CellValueKind.Error:
								store.SetErrorKind(row, result.method_0(), true);
								break;
							case Worksheet2.CellValueKind.SharedString:
								// The index read from v is mapped by the reader into the
								// workbook's string table before the cell takes it.
								this.SetCellText(row, column, reader.ResolveIndex(sharedStringIndex));
								break;
							case Worksheet2.CellValueKind.FormulaString:
							{
								int textIndex = this.parentWorkbook.GetVbaReaderState().GetOrAddIndexRef(ref result.struct98_0);
								this.SetCellText(row, column, textIndex);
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
	/// (row, column) is the cell holding the formula node. The first/last bounds are the block that
	/// node covers. Each column in that block is rebuilt so its cells refer back to the anchor;
	/// isArray selects array rather than shared layout.
	/// </summary>
	internal void SetFormulaRange(FormulaNodes.FormulaNode formula, int row, int column, int firstRow, int firstColumn, int lastRow, int lastColumn, bool isArray)
	{
		// Growing to lastColumn first ensures every columnStores index used by the loop below
		// exists.
		this.EnsureRowBlocks(lastColumn);
		this.columnStores[column].SetFormula(row, formula, true);
		for (int i = firstColumn; i <= lastColumn; i++)
		{
			this.columnStores[i].RebuildSegments(formula, row, column, isArray, firstRow, lastRow);
		}
	}

	internal void Accept(BiffRecordWriter writer)
	{
		// The writer is pointed at this sheet before the shapes are handed to it, so what it
		// writes is tied to this sheet.
		writer.SetContext(this);
		this.GetShapes().ReadChart(writer);
	}

	/// <summary>
	/// SaveAs, SaveToMemory and SaveToStream each forward to the parent workbook, passing this
	/// sheet and null along with the target and format.
	/// </summary>
	public void SaveAs(string path, FileFormat fileFormat)
	{
		this.parentWorkbook.SaveToPath(this, null, path, fileFormat);
	}

	public byte[] SaveToMemory(FileFormat fileFormat)
	{
		return this.parentWorkbook.SaveToByteArray(this, null, fileFormat);
	}

	public void SaveToStream(Stream stream, FileFormat fileFormat)
	{
		this.parentWorkbook.WriteToStream(this, null, stream, fileFormat);
	}

	/// <summary>
	/// Only the first runCount entries of runs are used. A shorter array is copied out so the
	/// string table gets an array of exactly that length, and a count of 0 means plain text with no
	/// runs.
	/// </summary>
	internal void SetArrayValues(int row, int column, ref CharBuffer text, CharBuffer.TextRun[] runs, int runCount)
	{
		if (runCount == 0)
		{
			runs = null;
		}
		else if (runCount != runs.Length)
		{
			CharBuffer.TextRun[] array = new CharBuffer.TextRun[runCount];
			ArrayUtil.CopyElements(runs, array, runCount);
			runs = array;
		}
		int valueMetadataIndex = this.parentWorkbook.GetVbaReaderState().GetOrAddIndex(ref text, runs);
		this.SetCellText(row, column, valueMetadataIndex);
	}

	/// <summary>
	/// Before the flags change, the sheet's scroll column and second-pane column are moved off any
	/// column that is about to become hidden, or back onto columns that are about to show again.
	/// ExpandRange reads the map in its old state, so it must run before ApplyMask.
	/// </summary>
	internal void SetColumnHidden(int firstColumn, int lastColumn, bool hidden)
	{
		int start = this.ExpandRange(ref this.columnFlagMap, firstColumn, lastColumn, hidden, this.OutlineSettings.GetVisibleScrollColumn());
		int end = this.ExpandRange(ref this.columnFlagMap, firstColumn, lastColumn, hidden, this.OutlineSettings.GetSecondPaneColumn());
		// The end position is never allowed below GetFrozenColumnEnd, unless ExpandRange returned a
		// negative value.
		if (end >= 0 && end < this.OutlineSettings.GetFrozenColumnEnd())
		{
			end = this.OutlineSettings.GetFrozenColumnEnd();
		}
		// ApplyMask clears the bits of 40 across the range, then sets them all when hiding. When
		// showing, it sets CustomWidthFlag instead.
		int mask = ~40;
		int value = hidden ? 40 : CustomWidthFlag;
		// When the range is every column, the default flags are updated as well. Columns the map
		// does not list then follow the same hidden state, and CustomWidthFlag is added to the
		// default in both cases.
		if (firstColumn == 0 && lastColumn == SpreadsheetLimits.MaxColumnIndex)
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

	/// <summary>
	/// Spaces, apostrophes and digits would be read differently if entered bare, so SetCharValue
	/// quotes them.
	/// </summary>
	internal static bool NeedsTextQuote(char value)
	{
		return value == ' ' || value == '\'' || (value >= '0' && value <= '9');
	}

	/// <summary>
	/// A quoted character goes through TrySetEntry. For example, '7' becomes "'7"; TrySetEntry
	/// removes the apostrophe, stores "7" as text, and sets the quote prefix flag on the cell's
	/// format. A '\0' clears the cell, and any other character is stored directly as a
	/// one-character string.
	/// </summary>
	internal void SetCharValue(int row, int column, char value)
	{
		if (Worksheet2.NeedsTextQuote(value))
		{
			// formulaBuffer belongs to the workbook set and is overwritten by every entry, so its
			// contents are valid only during this call.
			this.workbookSet.formulaBuffer.SetChar('\'');
			this.workbookSet.formulaBuffer.method_18(value);
			bool formatChanged;
			this.TrySetEntry(row, column, this.workbookSet.formulaBuffer, ReferenceStyle.A1, false, false, out formatChanged, false);
			return;
		}
		if (value == '\0')
		{
			this.ClearCells(row, column, 1, true);
			return;
		}
		this.workbookSet.formulaBuffer.SetChar(value);
		this.SetTextInternal(row, column, ref this.workbookSet.formulaBuffer);
	}

	/// <summary>
	/// Checks the length first, then loads the text into the shared formulaBuffer. SetEntryText
	/// decides whether the text flag and number parsing apply, and TrySetEntry then parses the
	/// entry.
	/// </summary>
	internal bool TrySetTextValue(int row, int column, string text, ReferenceStyle referenceStyle, out bool formatChanged, bool skipEdge)
	{
		SpreadsheetLimits.ValidateFormulaLength(text.Length);
		bool setTextFlag = false;
		bool parseNumbers = false;
		this.workbookSet.formulaBuffer.SetEntryText(text, ref setTextFlag, ref parseNumbers);
		return this.TrySetEntry(row, column, this.workbookSet.formulaBuffer, referenceStyle, setTextFlag, parseNumbers, out formatChanged, skipEdge);
	}

	/// <summary>
	/// Walks the column from firstRow to lastRow in spans that share one format, as reported by
	/// GetCellAndSpan. Only spans whose number format differs are touched, each span is restyled in
	/// one SetCellStyleRange call, and the loop resumes at spanEnd + 1.
	/// </summary>
	internal void SetStyleRange(int firstRow, int lastRow, int column, NumberFormat2 numberFormat)
	{
		while (firstRow <= lastRow)
		{
			int spanEnd;
			CellFormat2 current = this.GetCellAndSpan(firstRow, lastRow, column, out spanEnd);
			if (current.NumberFormat() != numberFormat)
			{
				// When the inherited format from GetCell already has the wanted number format, or
				// the edited format equals it, null is stored, so the span falls back to what it
				// inherits instead of holding a copy.
				CellFormat2 baseFormat = this.GetCell(firstRow, column);
				CellFormat2 newFormat = null;
				if (baseFormat.NumberFormat() != numberFormat)
				{
					CellFormat2 edited = this.parentWorkbook.method_70().TakeFor(current);
					edited.SetNumberFormat(numberFormat);
					newFormat = this.parentWorkbook.method_70().Swap(edited);
					if (newFormat == baseFormat)
					{
						newFormat = null;
					}
				}
				this.SetCellStyleRange(firstRow, column, spanEnd, newFormat);
			}
			firstRow = spanEnd + 1;
		}
	}

	/// <summary>
	/// Gives the cell format with its number format replaced. If the result is the same object
	/// GetCell returns for the cell, null is passed so that no explicit style is kept.
	/// </summary>
	internal void SetStyleAt(int row, int column, CellFormat2 format, NumberFormat2 numberFormat)
	{
		if (format.NumberFormat() != numberFormat)
		{
			CellFormat2 edited = this.parentWorkbook.method_70().TakeFor(format);
			edited.SetNumberFormat(numberFormat);
			format = this.parentWorkbook.method_70().Swap(edited);
		}
		if (format == this.GetCell(row, column))
		{
			format = null;
		}
		this.SetCellStyle(row, column, format);
	}

	/// <summary>
	/// A copy of the format is stored only when the quote prefix flag actually changes; calling it
	/// with the current value does nothing.
	/// </summary>
	internal void SetLocked(int row, int column, bool value)
	{
		CellFormat2 format = this.GetCellAt(row, column);
		if (format.QuotePrefixFlag() != value)
		{
			CellFormat2 edited = this.parentWorkbook.method_70().TakeFor(format);
			edited.SetQuotePrefixFlag(value);
			this.SetCellStyle(row, column, this.parentWorkbook.method_70().Swap(edited));
		}
	}

	/// <summary>
	/// Parses an entry in this order: a leading apostrophe or a Text number format gives text; more
	/// than one character starting with '=' gives a formula; empty input clears the cell. Anything
	/// else is tried as a number or date when parseNumbers is set (as a boolean otherwise), then as
	/// an error, and falls back to text. Returns false only when the formula does not parse.
	/// formatChanged reports that a new cell format was stored.
	/// </summary>
	internal bool TrySetEntry(int row, int column, CharBuffer text, ReferenceStyle referenceStyle, bool setTextFlag, bool parseNumbers, out bool formatChanged, bool skipEdge)
	{
		formatChanged = false;
		CellFormat2 format = this.GetCellAt(row, column);
		int formatIndex = format.NumberFormat().GetIndex();
		bool markText = false;
		bool isFormula = false;
		FormulaCursor cursor = new FormulaCursor(this.GetFormatter(), text);
		// With skipEdge set, a cell at the range edge is left untouched and counted as success.
		if (skipEdge && this.IsAtRangeEdge(row, column))
		{
			return true;
		}
		try
		{
			bool quoted = cursor.Accept('\'');
			NumberFormat2 numberFormat = format.NumberFormat();
			NumberFormat2.SectionKind kind = numberFormat.FirstKind();
			if (quoted || kind == NumberFormat2.SectionKind.Text)
			{
				if (quoted)
				{
					text.RemoveAt(0);
				}
				this.SetCellText(row, column, this.parentWorkbook.GetVbaReaderState().GetOrAddIndexRef(ref text));
				markText = setTextFlag;
			}
			else if (cursor.GetEnd() > 1 && cursor.Accept('='))
			{
				FormulaNodes.FormulaNode formula = this.GetCalcEngine().CreateRef(ref cursor, this, row, column, referenceStyle, this, true, false);
				if (formula == null)
				{
					return false;
				}
				this.SetCellFormula(row, column, formula);
				isFormula = true;
			}
			else if (cursor.IsEnd())
			{
				this.ClearCells(row, column, 1, true);
			}
			else
			{
				bool stored = false;
				if (parseNumbers)
				{
					double number = 0.0;
					// TryParseNumber may change formatIndex to the format the typed number
					// implies, for example a percentage or currency entry. That index is compared
					// with the cell's format further down.
					if (cursor.TryParseNumber(ref number, ref formatIndex, !numberFormat.StartsWithNumberOrLiteral() && kind != NumberFormat2.SectionKind.Literal, false))
					{
						this.SetCellNumber(row, column, number, true);
						stored = true;
					}
					else if (cursor.TryParseDateTime(ref number, ref formatIndex, this.parentWorkbook.Date1904, -1))
					{
						// A date or time must take the whole entry. Otherwise the cursor is
						// rewound to 0 so that the error test and the text fallback see the entry
						// from its start.
						cursor.SkipSpaces();
						if (cursor.IsEnd())
						{
							this.SetCellNumber(row, column, number, true);
							stored = true;
						}
						else
						{
							cursor.SetPosition(0);
						}
					}
				}
				else
				{
					bool boolean;
					// Booleans are tried only when number parsing is off, and must also take the
					// whole entry.
					if (cursor.TryParseBoolean(out boolean))
					{
						cursor.SkipSpaces();
						if (cursor.IsEnd())
						{
							this.SetCellLogical(row, column, boolean);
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
							this.SetCellError(row, column, valueError);
							stored = true;
						}
					}
				}
				if (!stored)
				{
					this.SetCellText(row, column, this.parentWorkbook.GetVbaReaderState().GetOrAddIndexRef(ref text));
					markText = setTextFlag;
				}
			}
			CellFormat2 edited = null;
			// The flag read by QuotePrefixFlag is set to whether the entry was quoted. A copy of the
			// format is made only when that flag or the text mark must change.
			if (quoted != format.QuotePrefixFlag() || (markText && !format.WrapText()))
			{
				edited = this.parentWorkbook.method_70().TakeFor(format);
				edited.SetQuotePrefixFlag(quoted);
				if (markText)
				{
					edited.SetWrapText(true);
				}
			}
			// A format suggested by parsing replaces the cell's own only when the section kinds,
			// compared under mask 507, differ. The cell's kind must not be Number, and a kind of 0
			// with a section condition blocks the change. A Decimal cell given a Decimal|Time
			// entry, or the reverse, is first treated as matching.
			if (formatIndex != numberFormat.GetIndex())
			{
				NumberFormat2 parsedFormat = this.parentWorkbook.GetFontCollectionState().GetEntry(formatIndex);
				NumberFormat2.SectionKind parsedKind = parsedFormat.FirstKind();
				switch (parsedKind)
				{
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
				if (((ushort)parsedKind & 507) != ((ushort)kind & 507) && kind != NumberFormat2.SectionKind.Number && (kind != 0 || !numberFormat.HasSectionCondition()))
				{
					if (edited == null)
					{
						edited = this.parentWorkbook.method_70().TakeFor(format);
					}
					edited.SetNumberFormat(parsedFormat);
				}
			}
			if (edited != null)
			{
				this.SetCellStyle(row, column, this.parentWorkbook.method_70().Swap(edited));
				formatChanged = true;
			}
			// The flag is set for formulas and cleared for other entries, and the call is made on
			// every successful path.
			this.SetRowFlag(column, isFormula);
		}
		finally
		{
			// The parser state is reset by ReleaseCallStack on every exit, including the early false
			// return and any exception.
			this.GetCalcEngine().ReleaseCallStack();
		}
		return true;
	}

	/// <summary>
	/// Input starting with '=' becomes one array formula over the whole range, anchored at the
	/// top-left cell. Anything else is entered in the top-left cell, with skipEdge set, and then
	/// copied across the range. Returns false when the entry or formula fails to parse.
	/// </summary>
	internal bool SetRangeInput(int firstRow, int firstColumn, int lastRow, int lastColumn, string input)
	{
		if (input.Length != 0 && input[0] == '=')
		{
			this.GetCellAt(firstRow, firstColumn);
			CharBuffer buffer = new CharBuffer(input);
			FormulaCursor cursor = new FormulaCursor(this.GetFormatter(), buffer);
			cursor.Accept('=');
			try
			{
				FormulaNodes.FormulaNode formula = this.GetCalcEngine().CreateReferenceFromArea(ref cursor, this, new CellRange(firstRow, firstColumn, lastRow, lastColumn), this.workbookSet.GetReferenceStyle());
				if (formula == null)
				{
					return false;
				}
				// Each column from firstColumn to lastColumn is grown and rebuilt as an array
				// segment anchored at (firstRow, firstColumn), the same layout SetFormulaRange
				// makes.
				this.EnsureRowBlocks(firstColumn)[firstColumn].SetFormula(firstRow, formula, true);
				for (int i = firstColumn; i <= lastColumn; i++)
				{
					this.EnsureRowBlocks(i)[i].RebuildSegments(formula, firstRow, firstColumn, true, firstRow, lastRow);
				}
				this.SetRowsFlag(firstColumn, lastColumn, true);
			}
			finally
			{
				this.GetCalcEngine().ReleaseCallStack();
			}
		}
		else
		{
			bool formatChanged;
			if (!this.TrySetTextValue(firstRow, firstColumn, input, this.workbookSet.GetReferenceStyle(), out formatChanged, true))
			{
				return false;
			}
			// For a range of more than one cell, the first cell's entry is copied across the rest
			// of the range. Only a multi-cell range pays for the BeginEdit/EndEdit bracket.
			if (firstRow != lastRow || firstColumn != lastColumn)
			{
				this.parentWorkbook.BeginEdit();
				try
				{
					CalcRequest calcRequest = CalcRequest.Values;
					// Pastes from the top-left cell to the whole range; formatChanged from the
					// first entry is passed on, so that a format set by parsing is copied too.
					this.PasteRangeFrom(this, firstRow, firstColumn, firstRow, firstColumn, firstRow, firstColumn, lastRow, lastColumn, false, formatChanged, false, true, true, false, false, PasteOperation.None, false, ref calcRequest, false, false, false, false, false);
					this.SetRowsFlag(firstColumn, lastColumn, false);
				}
				finally
				{
					this.parentWorkbook.EndEdit();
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
		this.ApplyRowStyle(0, 0, SpreadsheetLimits.MaxRowIndex, SpreadsheetLimits.MaxColumnIndex);
	}

	/// <summary>
	/// Columns past the last store are cut off, since they hold no cells. The flag is then cleared
	/// for each column that was refreshed.
	/// </summary>
	internal void ApplyRowStyle(int firstRow, int firstColumn, int lastRow, int lastColumn)
	{
		this.ShowFlagA();
		RunStore[] array = this.columnStores;
		if (lastColumn > array.Length - 1)
		{
			lastColumn = array.Length - 1;
		}
		for (int i = firstColumn; i <= lastColumn; i++)
		{
			array[i].RefreshCellValues(firstRow, lastRow);
		}
		this.SetRowsFlag(firstColumn, lastColumn, false);
	}

	internal void SetRowHidden(int index)
	{
		BlockNode[] array = this.Nodes();
		if (index < array.Length)
		{
			array[index].Normalize(false);
		}
		this.method_14();
	}

	internal void SetRowFlag(int index, bool value)
	{
		BlockNode[] array = this.Nodes();
		if (index < array.Length)
		{
			array[index].PropagatePins(value);
		}
		this.method_15(value);
	}

	/// <summary>
	/// last is clamped to the node array, so a first past its end leaves the loop empty and only
	/// method_15 runs.
	/// </summary>
	internal void SetRowsFlag(int first, int last, bool value)
	{
		BlockNode[] array = this.Nodes();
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

	/// <summary>
	/// Works on rows through rowFlagMap, the same way SetColumnHidden works on columns. It moves
	/// the scroll row and last pane row before the Hidden bit is set or cleared over the range.
	/// </summary>
	internal void SetColumnHiddenRange(int firstRow, int lastRow, bool hidden)
	{
		int start = this.ExpandRange(ref this.rowFlagMap, firstRow, lastRow, hidden, this.OutlineSettings.GetVisibleScrollRow());
		int end = this.ExpandRange(ref this.rowFlagMap, firstRow, lastRow, hidden, this.OutlineSettings.GetLastPaneRow());
		// The pane row is never left above the frozen row end, unless ExpandRange returned a
		// negative value.
		if (end >= 0 && end < this.OutlineSettings.GetFrozenRowEnd())
		{
			end = this.OutlineSettings.GetFrozenRowEnd();
		}
		// For every row, the map default's Hidden bit is updated too, so rows the map does not
		// list follow the new state.
		if (firstRow == 0 && lastRow == SpreadsheetLimits.MaxRowIndex)
		{
			Worksheet2.RowFlags flags = (Worksheet2.RowFlags)(ushort)this.rowFlagMap.GetDefaultValue();
			if (hidden)
			{
				flags |= Worksheet2.RowFlags.Hidden;
			}
			else
			{
				flags &= ~Worksheet2.RowFlags.Hidden;
			}
			this.rowFlagMap.SetDefaultValue((ushort)flags);
		}
		this.rowFlagMap.MaskRange(firstRow, lastRow, 8, hidden);
		this.OutlineSettings.SetVisibleScrollRow(start);
		this.OutlineSettings.SetLastPaneRow(end);
	}

	/// <summary>
	/// Returns where a scroll or pane position should go, reading the map before the hidden bit (8)
	/// changes. Hiding a visible position inside first..last moves it to the next run after last
	/// that lacks bit 8, or to map.Length() if there is none. Showing moves a position in
	/// first+1..last+1 that follows a bit-8 run back toward first.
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
					// Example when hiding 2..4 with the position at 3 visible: the search starts
					// at 5 and returns the start of the first run without bit 8, skipping whole
					// runs at a time.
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
				// Example when showing 5..9 with the position at 10: if runs 8..9 and 5..7 both
				// have bit 8, the walk goes 10, 8, 5 and stops at first. If 5..7 lacked the bit, 8
				// would be returned.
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

	/// <summary>
	/// Stores text as-is, with no parsing or quote handling, then clears the flag as TrySetEntry
	/// does for non-formula entries.
	/// </summary>
	internal void SetTextValue(int row, int column, string text)
	{
		this.workbookSet.formulaBuffer.SetText(text);
		this.SetCellText(row, column, this.parentWorkbook.GetVbaReaderState().GetOrAddIndexRef(ref this.workbookSet.formulaBuffer));
		this.SetRowFlag(column, false);
	}

	/// <summary>
	/// The value store of each column; every slot holds a store, and columns past the end have
	/// none yet.
	/// </summary>
	private RunStore[] columnStores = EmptyRowBlocks;

	/// <summary>
	/// Every sheet starts from this shared empty array. GrowRowBlocks always builds a new array
	/// rather than changing this one.
	/// </summary>
	private static readonly RunStore[] EmptyRowBlocks = new RunStore[0];

	/// <summary>
	/// Set for a dialog sheet, found from its dialog-box object when the sheet is read.
	/// </summary>
	private bool isSpecialSheet;

	/// <summary>
	/// The column stores, grown first so that column has one.
	/// </summary>
	internal RunStore[] EnsureRowBlocks(int column)
	{
		if (column >= this.columnStores.Length)
		{
			this.GrowRowBlocks(column);
		}
		return this.columnStores;
	}

	/// <summary>
	/// Grows the column stores like GrowColumns grows the column formats; each new column gets an
	/// empty store.
	/// </summary>
	private void GrowRowBlocks(int column)
	{
		// The new stores are added only after the old ones are copied, so existing columns keep
		// their store objects and only the added slots are new.
		RunStore[] stores = new RunStore[WorksheetBase.GrowLength(column, this.columnStores.Length, this.dimensionLastColumn, SpreadsheetLimits.ColumnBoundary)];
		ArrayUtil.CopyElements(this.columnStores, stores, this.columnStores.Length);
		for (int i = this.columnStores.Length; i < stores.Length; i++)
		{
			stores[i] = new RunStore(this, i);
		}
		this.columnStores = stores;
	}

	/// <summary>
	/// The value store of a column; a column without one gets it first.
	/// </summary>
	internal override RunStore GetColumnRuns(int column)
	{
		return this.EnsureRowBlocks(column)[column];
	}

	/// <summary>
	/// The calculation chain entries of the workbook set.
	/// </summary>
	internal RunStore.RunBounds[] method_69()
	{
		return this.workbookSet.GetStyleTables();
	}

	/// <summary>
	/// A cursor on the formula cell at row and column, or the empty cursor when the cell holds
	/// no formula.
	/// </summary>
	internal RunStore.RangeCursor method_27(int row, int column)
	{
		// Columns without a store yield the empty cursor from smethod_0 instead of being created.
		if (column < this.columnStores.Length)
		{
			return this.columnStores[column].GetCellInfo(row);
		}
		return RunStore.RangeCursor.smethod_0();
	}

	/// <summary>
	/// For a text cell, points format at its shared string; false for any other cell.
	/// </summary>
	internal bool TryGetCellFormat(int row, int column, ref RunStore.CellFormat format)
	{
		return column < this.columnStores.Length && this.columnStores[column].TryGetCellFormat(row, ref format);
	}

	/// <summary>
	/// record is passed to the store, which marks the cell changed only when it is set.
	/// </summary>
	internal void SetCellNumber(int row, int column, double value, bool record)
	{
		this.EnsureRowBlocks(column)[column].SetDouble(row, value, record);
	}

	/// <summary>
	/// index is a slot of the shared string table; the cell takes a reference on it.
	/// </summary>
	internal void SetCellText(int row, int column, int index)
	{
		RunStore store = this.EnsureRowBlocks(column)[column];
		// The string slot is handled by SharedStrings before the index is written into the store;
		// SetStringIndex leaves that step to its caller.
		this.SharedStrings.ApplyFormat(index, store, row);
		store.SetInt(row, index, true);
	}

	/// <summary>
	/// index is a slot of the shared string table. Unlike SetCellText the cell takes no reference
	/// on it here; the caller gives it one.
	/// </summary>
	internal void SetStringIndex(int row, int column, int index)
	{
		this.EnsureRowBlocks(column)[column].SetInt(row, index, true);
	}

	/// <summary>
	/// code is a logical or error value as the cell store keeps it.
	/// </summary>
	internal void method_47(int row, int column, int code)
	{
		this.EnsureRowBlocks(column)[column].SetErrorCode(row, code, true);
	}

	/// <summary>
	/// Copies the cells of rowCount rows and columnCount columns from row and column into the
	/// stores of a snapshot, at rowOffset and columnOffset; stores grows to hold the columns,
	/// each new store empty. A column the sheet has no store for stays empty. The cells are copied
	/// as owned by the snapshot (strings counted, formulas bound to its stores), as its Commit and
	/// Dispose hand them back or release them.
	/// </summary>
	internal void method_33(int row, int column, ref RunStore[] stores, int rowOffset, int columnOffset, int rowCount, int columnCount)
	{
		// stores may be null on the first call. It grows to columnOffset + columnCount, and each
		// new store is tied to sheet column column - columnOffset + i. For example, column 10 and
		// offset 2 give slot 2 the store for column 10.
		int length = stores == null ? 0 : stores.Length;
		if (columnOffset + columnCount > length)
		{
			RunStore[] grown = new RunStore[columnOffset + columnCount];
			if (length != 0)
			{
				ArrayUtil.CopyElements(stores, grown, length);
			}
			for (int i = length; i < grown.Length; i++)
			{
				grown[i] = new RunStore(this, column - columnOffset + i);
			}
			stores = grown;
		}
		// The copy stops at the first sheet column that has no store, leaving the remaining
		// snapshot columns empty.
		for (int i = 0; i < columnCount && column + i < this.columnStores.Length; i++)
		{
			stores[columnOffset + i].CopyRangeTo(this.columnStores[column + i], row, rowOffset, rowCount, rowCount, true, true, null, false, false, true);
		}
	}

	/// <summary>
	/// Called once the cell data of a file were read: the cells were stored without the change
	/// notices, so the used range is worked out again on its next use.
	/// </summary>
	internal void method_25()
	{
		this.usedRangeDirty = true;
	}

	/// <summary>
	/// The workbook state.Scope, which formulas of this sheet may refer to, is about to be
	/// detached: pending calculation is done first, so that the results the cells keep are taken
	/// from it while it is still open.
	/// </summary>
	internal void method_55(ref CalcEngine.EvalState state)
	{
		this.GetCalcEngine().CalculateIfNeeded(false);
	}

	internal void SetCellError(int row, int column, SpreadsheetGear.ValueError error)
	{
		this.EnsureRowBlocks(column)[column].SetErrorKind(row, error, true);
	}

	internal void SetCellLogical(int row, int column, bool value)
	{
		this.EnsureRowBlocks(column)[column].SetBool(row, value, true);
	}

	/// <summary>
	/// Clears count cells of the column from row down; a column without a store holds nothing.
	/// </summary>
	internal void ClearCells(int row, int column, int count, bool record)
	{
		if (column < this.columnStores.Length)
		{
			// A column past the end of columnStores is skipped, with nothing to clear and no store
			// created.
			this.columnStores[column].SplitAt(row, count, record);
		}
	}

	/// <summary>
	/// The formula node of a cell, or null when the cell holds no formula.
	/// </summary>
	internal FormulaNodes.FormulaNode GetCellFormula(int row, int column)
	{
		if (column >= this.columnStores.Length)
		{
			return null;
		}
		return this.columnStores[column].GetReference(row);
	}

	/// <summary>
	/// Stores a value read from a file as the cached result of the formula in the cell.
	/// </summary>
	internal void SetCellResult(int row, int column, FormulaNodes.ResultSink result)
	{
		this.EnsureRowBlocks(column)[column].AcceptCell(row, result);
	}

	/// <summary>
	/// Reads the value of a cell into sink; false when the cell holds nothing. recalc is passed to
	/// the store, which then brings a formula result up to date first.
	/// </summary>
	internal bool TryGetCellValue(int row, int column, FormulaNodes.ResultSink sink, bool recalc)
	{
		// A column with no store reports false without being created.
		return column < this.columnStores.Length && this.columnStores[column].VisitCell(row, sink, recalc);
	}
}
