/*
 * Loads one worksheet from a stream of binary spreadsheet records and fills in cells, formulas,
 * row and column layout, page setup, window and pane state, selection, drawing objects and
 * workbook calculation settings. LoadRecords loops until an Eof record or a non-chart Bof, reading
 * one record header per pass and switching on the low byte of the record type. Each case then
 * checks the full type, because several types share a low byte. Some records depend on state left
 * by earlier ones, such as the cell position, the shared formula result, the auto-filter loader
 * and the collected shape selection.
 */
using System.Collections.Generic;
using SpreadsheetGear;
using Formatting=System.Xml.Formatting;
using RD=SpreadsheetGear.Drawing;
using SpreadsheetGear.Advanced.Cells;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
	/// <summary>
	/// Reads records from reader into this sheet until the sheet's Eof record is handled or a Bof
	/// for anything other than a chart is met. Invalid field values are passed to
	/// reader.OnEndOfData. IsWritingSheet stays true while the loop runs and is cleared after the
	/// final fix-ups.
	/// </summary>
	internal void LoadRecords(BiffRecordWriter reader)
	{
		IsWritingSheet = true;
		// The column format map is set up first, with 0x3fff as its last column, so that ColInfo
		// records can fill ranges and defaults into it.
		columnFormatMap.Initialize(parentWorkbook.method_70(), parentWorkbook.GetChartsSubstream(), 0x3fff);
		GetPageSetup().SetDefaultMargins();
		// Calculation settings are collected only when the workbook set still has default
		// settings, which get a fresh object, or when no workbook is loaded yet. In every other
		// case settings stays null, so CalcCount, CalcMode, RefMode, Delta, Iteration and
		// SaveRecalc records change nothing.
		WorkbookContext.LoadSettings2 settings = null;
		if (workbookSet.IsDefaultCalcSettings())
		{
			workbookSet.SetCalcSettings(settings = new WorkbookContext.LoadSettings2());
		}
		else if (workbookSet.GetWorkbookCount() == 0)
		{
			settings = workbookSet.GetCalcSettings();
		}
		// Set from the HLink case; an HLinkTooltip record is read only when the last HLink record
		// returned true.
		bool hyperlinksPending = false;
		parentWorkbook.method_70();
		CalcEngine calcEngine = GetCalcEngine();
		if (reader.IsFinished)
		{
			calcEngine.RefreshDependents(reader);
		}
		// One result sink is shared by the Formula case and the String record that can follow it,
		// so a string result is written into the same sink the formula just stored.
		FormulaNodes.ResultSink result = new FormulaNodes.ResultSink(false);
		reader.SetContext(this);
		// Remembers the type of the last record that was not a Continue record, so a Continue
		// record can be routed to drawing data or printer data.
		BiffRecordWriter.RecordType2 previousType = reader.RecordType();
		List<DrawingTypes.ShapeImpl> shapes = null;
		int nextColumn = 0;
		bool reading = true;
		while (reading)
		{
			// RecordType still reports the record handled in the previous pass here, so
			// previousType keeps the last non-Continue type seen before the next header is read.
			if (reader.RecordType() != BiffRecordWriter.RecordType2.Continue)
			{
				previousType = reader.RecordType();
			}
			reader.ReadRecordHeader();
			// Only the low byte selects the case. For example, Dimensions and HLinkTooltip both
			// fall into case 0, and each case compares the full type before it reads anything.
			switch (((int) reader.RecordType()) & 0xff)
			{
				case 0:
					if (reader.RecordType() == BiffRecordWriter.RecordType2.HLinkTooltip)
					{
						if (hyperlinksPending)
						{
							Hyperlinks2.ReadTooltip(reader);
						}
						break;
					}
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Dimensions)
					{
						break;
					}
					// Takes the 32-bit value at offset 4 and the 16-bit value at offset 10 as the
					// sheet dimensions. The 16-bit value at offset 8 is peeked and its result is
					// discarded.
					int firstUsedRow = reader.PeekInt32(4);
					reader.PeekInt16(8);
					int firstUsedColumn = reader.PeekInt16(10);
					this.dimensionLastRow = firstUsedRow;
					this.dimensionLastColumn = firstUsedColumn;
					break;

				case 1:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.BlankCell)
					{
						break;
					}
					reader.EnsureAvailable(6);
					// A blank cell only has its cell reference read; no cell value is set.
					reader.ReadCellReference(0);
					break;

				case 3:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Number)
					{
						break;
					}
					reader.EnsureAvailable(14);
					reader.ReadCellReference(0);
					// When the double at offset 6 cannot be read, the cell gets a #NUM error
					// instead of a number.
					if (reader.TryPeekDouble(6))
					{
						this.SetCellNumber(reader.GetLength(), reader.GetMark(), reader.LastDouble, false);
					}
					else
					{
						this.SetCellError(reader.GetLength(), reader.GetMark(), SpreadsheetGear.ValueError.Num);
					}
					break;

				case 4:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Label)
					{
						break;
					}
					reader.EnsureAvailable(8);
					reader.ReadCellReference(0);
					// Skips the 6-byte cell header (reference and style) and reads the text that
					// follows, which is stored once in the workbook string table; the cell then
					// gets its index.
					reader.SkipBytes(6);
					reader.ReadRangeOperand(ref reader.textBuffer);
					this.SetCellText(reader.GetLength(), reader.GetMark(), parentWorkbook.GetVbaReaderState().GetOrAddIndexRef(ref reader.textBuffer));
					// When exactly two bytes remain after the text, they are read and discarded so
					// the record is fully consumed.
					if (reader.AvailableBytes() == 2)
					{
						reader.ReadUInt16();
					}
					break;

				case 5:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.BoolErr)
					{
						break;
					}
					reader.EnsureAvailable(8);
					reader.ReadCellReference(0);
					byte boolOrError = reader.PeekByteOffset(6);
					// Byte 7 decides the kind of value: zero means byte 6 is a boolean, where any
					// non-zero byte is true; otherwise byte 6 is an error code mapped through
					// ToValueError.
					if (reader.PeekByteOffset(7) == 0)
					{
						this.SetCellLogical(reader.GetLength(), reader.GetMark(), boolOrError != 0);
					}
					else
					{
						this.SetCellError(reader.GetLength(), reader.GetMark(), ToValueError((ErrorCode) boolOrError));
					}
					break;

				case 6:
					if ((reader.RecordType() != BiffRecordWriter.RecordType2.Formula) && (reader.RecordType() != BiffRecordWriter.RecordType2.Formula4))
					{
						break;
					}
					reader.EnsureAvailable(0x16);
					reader.ReadCellReference(0);
					// 0xff in both bytes 12 and 13 marks a cached result that is not a number.
					// Byte 6 then gives its kind: 1 is a boolean from byte 8, 2 is an error from
					// byte 8, and 0 or 3 go to method_40. Any other kind is reported. Otherwise
					// the result is read as a value from offset 6.
					if ((reader.PeekByteAt(12) == 0xff) && (reader.PeekByteAt(13) == 0xff))
					{
						switch (reader.PeekByteAt(6))
						{
							case 1:
								result.method_13(reader.PeekByteAt(8) != 0);
								break;

							case 2:
								result.method_1(ToValueError((ErrorCode) reader.PeekByteAt(8)));
								break;

							case 0:
							case 3:
								result.method_40();
								break;

							default:
								reader.OnEndOfData();
								break;
						}
					}
					else
					{
						result.method_38(reader, 6);
					}
					reader.PeekIntFromBuffer(14);
					// The formula token length at offset 20 is taken before advancing past the
					// 0x16-byte fixed part, so the token bytes start at offset 0 afterwards.
					int formulaLength = reader.PeekIntFromBuffer(20);
					reader.Advance(0x16);
					// A 5-byte formula whose first byte is 1 or 2 only points at a host cell,
					// given as the row at offset 1 and the column at offset 3. The host cell's own
					// record carries the real formula.
					if ((formulaLength == 5) && ((reader.PeekByteAt(0) == 1) || (reader.PeekByteAt(0) == 2)))
					{
						reader.EnsureAvailable(5);
						int hostRow = reader.PeekIntFromBuffer(1);
						int hostColumn = reader.PeekIntFromBuffer(3);
						// When this cell is its own host, the next record must be Array, Table or
						// ShrFmla, and it defines the formula. When the host is another cell, that
						// cell's formula is reused, so the host must already have been loaded.
						if ((hostRow == reader.GetLength()) && (hostColumn == reader.GetMark()))
						{
							reader.ReadRecordHeader();
							bool isArray = reader.RecordType() == BiffRecordWriter.RecordType2.Array;
							bool isTable = reader.RecordType() == BiffRecordWriter.RecordType2.Table;
							if (!isArray && !isTable && (reader.RecordType() != BiffRecordWriter.RecordType2.ShrFmla))
							{
								reader.OnEndOfData();
							}
							CellRange range = new CellRange();
							// Array and ShrFmla records begin with the range they cover: a 16-bit
							// top and bottom row and an 8-bit first and last column. Table records
							// have no such prefix here.
							if (!isTable)
							{
								reader.EnsureAvailable(6);
								range.Top(reader.PeekIntFromBuffer(0));
								range.Bottom(reader.PeekIntFromBuffer(2));
								range.FirstColumn(reader.PeekByteOffset(4));
								range.LastColumn(reader.PeekByteOffset(5));
								reader.Advance(6);
							}
							if (!range.IsValid())
							{
								reader.OnEndOfData();
							}
							// Array records then skip 6 more bytes, and ShrFmla records skip 2,
							// before the 16-bit formula length read below.
							if (isArray)
							{
								reader.EnsureAvailable(6);
								reader.PeekIntFromBuffer(0);
								reader.Advance(6);
							}
							else if (!isTable)
							{
								reader.SkipBytes(2);
							}
							if (isTable)
							{
								reader.EnsureAvailable(CollapsedFlag);
								int tableFirstRow = reader.PeekIntFromBuffer(0);
								int tableLastRow = reader.PeekIntFromBuffer(2);
								int tableFirstColumn = reader.PeekByteOffset(4);
								int tableLastColumn = reader.PeekByteOffset(5);
								range.SetBounds(tableFirstRow, tableFirstColumn, tableLastRow, tableLastColumn);
								// After the bounds are set from the table record, the start cell
								// is moved one row up and one column left.
								range.startCell.Offset(-1, -1);
								if (!SpreadsheetLimits.IsValidRangeAddress(tableFirstRow, tableFirstColumn, tableLastRow, tableLastColumn))
								{
									reader.OnEndOfData();
								}
								int tableOptions = reader.PeekIntFromBuffer(6);
								// Bits 12 of the options drive two flags. For example, options 4
								// gives alwaysCalc true and notRowInput false, and options 8 gives
								// both true.
								bool alwaysCalc = (tableOptions & 12) != 0;
								bool notRowInput = (tableOptions & 12) != 4;
								bool noFirstInput = (tableOptions & CollapsedFlag) != 0;
								bool noSecondInput = (tableOptions & CustomWidthFlag) != 0;
								int firstInputRow = reader.PeekIntFromBuffer(8);
								int firstInputColumn = reader.PeekIntFromBuffer(10);
								int secondInputRow = reader.PeekIntFromBuffer(12);
								int secondInputColumn = reader.PeekIntFromBuffer(14);
								CellPosition firstInput;
								CellPosition secondInput;
								// An input column of 0xffff means the table has no such input
								// cell, so an empty position is used and the matching no-input
								// flag is forced on.
								if (firstInputColumn != 0xffff)
								{
									firstInput = new CellPosition(firstInputRow, firstInputColumn);
								}
								else
								{
									firstInput = new CellPosition();
									noFirstInput = true;
								}
								if (secondInputColumn != 0xffff)
								{
									secondInput = new CellPosition(secondInputRow, secondInputColumn);
								}
								else
								{
									secondInput = new CellPosition();
									noSecondInput = true;
								}
								// A data table's formula is built by CreateArray from its bounds,
								// inputs and flags; there is no token list to parse.
								this.SetCellFormula(reader.GetLength(), reader.GetMark(), calcEngine.CreateArray(this, reader.GetLength(), reader.GetMark(), tableFirstRow, tableFirstColumn, tableLastRow, tableLastColumn, firstInput, secondInput, alwaysCalc, notRowInput, noFirstInput, noSecondInput));
							}
							else
							{
								formulaLength = reader.ReadUInt16();
							}
							if (!isTable)
							{
								FormulaNodes.FormulaNode formula;
								if (isArray)
								{
									// Array formulas are parsed against the range read from the
									// Array record, while shared formulas are parsed relative to
									// the current cell, using the length read just above.
									formula = calcEngine.CreateRangeRef(formulaLength, reader, range);
								}
								else
								{
									formula = calcEngine.CreateCellRef(formulaLength, reader, false, reader.GetContext(), true, false);
								}
								this.SetCellFormula(reader.GetLength(), reader.GetMark(), formula);
							}
						}
						else
						{
							this.SetCellFormula(reader.GetLength(), reader.GetMark(), this.GetCellFormula(hostRow, hostColumn));
						}
					}
					else
					{
						this.SetCellFormula(reader.GetLength(), reader.GetMark(), calcEngine.CreateCellRef(formulaLength, reader, false, reader.GetContext(), true, false));
					}
					// The cached result from the start of the record is attached after the
					// formula, so a String record that follows can overwrite it.
					this.SetCellResult(reader.GetLength(), reader.GetMark(), result);
					break;

				case 7:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.String)
					{
						break;
					}
					// No cell reference is read for a String record, so the result is stored at
					// the position left by the preceding Formula record.
					reader.ReadRangeOperand(ref result.struct98_0);
					result.method_45();
					this.SetCellResult(reader.GetLength(), reader.GetMark(), result);
					break;

				case 8:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Row)
					{
						break;
					}
					reader.EnsureAvailable(CollapsedFlag);
					int row = reader.PeekIntFromBuffer(0);
					int rowLastColumn = reader.PeekIntFromBuffer(4);
					if (!SpreadsheetLimits.IsValidRowPosition(row) || !SpreadsheetLimits.IsValidColumnBoundary(rowLastColumn))
					{
						reader.OnEndOfData();
					}
					// The high bit of the height field is masked off. For example, 0x8120 gives a
					// height of 0x120.
					int rowHeight = reader.PeekIntFromBuffer(6) & 0x7fff;
					int rowOptions = reader.PeekIntFromBuffer(12);
					int rowExtra = reader.PeekIntFromBuffer(14);
					// The low three option bits are copied into the row flags as they are, and the
					// other option and extra bits are mapped to named flags one by one.
					RowFlags rowFlags = (RowFlags) ((ushort) (rowOptions & 7));
					if ((rowOptions & CollapsedFlag) != 0)
					{
						rowFlags |= RowFlags.Collapsed;
					}
					if ((rowOptions & CustomWidthFlag) != 0)
					{
						rowFlags |= RowFlags.Hidden;
					}
					if ((rowOptions & 0x40) != 0)
					{
						rowFlags |= RowFlags.CustomHeight;
					}
					if ((rowExtra & 0x1000) != 0)
					{
						rowFlags |= RowFlags.ThickTop;
					}
					if ((rowExtra & 0x2000) != 0)
					{
						rowFlags |= RowFlags.ThickBottom;
					}
					// A zero height is replaced by the sheet's default row height and the row is
					// marked hidden, so a stored height is never zero.
					if (rowHeight == 0)
					{
						rowHeight = this.rowHeights.GetDefaultValue();
						rowFlags |= RowFlags.Hidden;
					}
					this.rowFlagMap.SetIfDifferent(row, (ushort) rowFlags);
					this.rowHeights.SetIfDifferent(row, rowHeight);
					if ((rowOptions & 0x80) != 0)
					{
						// When option bit 0x80 is set, the low 12 bits of rowExtra give the row
						// style index. For example, rowExtra 0x100F sets ThickTop and style 15.
						int styleIndex = rowExtra & 0xfff;
						this.rowFormatMap.SetDefault(row, reader.Tracker.Items739A.method_0(styleIndex));
					}
					break;

				case 9:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Bof)
					{
						break;
					}
					// A nested Bof must carry version 0x600. Only a chart substream is read in
					// place; any other kind ends the loop.
					if (reader.ReadUInt16() != 0x600)
					{
						reader.OnEndOfData();
					}
					BinaryBuffer.SheetKind sheetKind = (BinaryBuffer.SheetKind) reader.ReadUInt16();
					if (sheetKind != BinaryBuffer.SheetKind.Chart)
					{
						reader.OnEndOfData();
						reading = false;
						break;
					}
					// When objects are not read, or ReadChart returns false, every record up to
					// the chart's Eof is skipped. A further Bof before that Eof is reported and
					// stops the skipping.
					if (!workbookSet.ReadObjects || !this.GetShapes().ReadChart(reader))
					{
						while (true)
						{
							reader.ReadRecordHeader();
							BiffRecordWriter.RecordType2 innerType = reader.RecordType();
							if (innerType == BiffRecordWriter.RecordType2.Eof)
							{
								break;
							}
							if (innerType == BiffRecordWriter.RecordType2.Bof)
							{
								reader.OnEndOfData();
								break;
							}
						}
					}
					break;

				case 10:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Eof)
					{
						break;
					}
					// At the sheet's Eof, the shapes collected from MsoDrawingSelection records
					// become the shape selection. This is null when none were found.
					this.OutlineSettings.SetShapeSelection(shapes);
					this.method_25();
					reading = false;
					break;

				case 12:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.CalcCount)
					{
						break;
					}
					ushort iterationCount = reader.ReadUInt16();
					if (settings != null)
					{
						settings.SetIterationCount(iterationCount);
					}
					break;

				case 13:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.CalcMode)
					{
						break;
					}
					// The 16-bit value is cast through short so that negative calculation modes
					// keep their sign.
					SpreadsheetGear.Calculation calculation = (SpreadsheetGear.Calculation) ((short) reader.ReadUInt16());
					if (!SpreadsheetLimits.IsValidCalculation(calculation))
					{
						reader.OnEndOfData();
					}
					if (settings != null)
					{
						settings.Mode = calculation;
						this.workbookSet.UpdateBackgroundFlag();
					}
					break;

				case 15:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.RefMode)
					{
						break;
					}
					SpreadsheetGear.ReferenceStyle referenceStyle = (SpreadsheetGear.ReferenceStyle) reader.ReadInt16();
					if (!SpreadsheetLimits.IsValidReferenceStyle(referenceStyle))
					{
						reader.OnEndOfData();
					}
					if (settings != null)
					{
						settings.ReferenceStyle = referenceStyle;
					}
					break;

				case 0x10:
					// The Delta value is read only when settings are being collected and the
					// double is finite; otherwise MaxChange is left unchanged.
					if ((reader.RecordType() == BiffRecordWriter.RecordType2.Delta) && (settings != null) && reader.TryReadFiniteDouble())
					{
						this.workbookSet.MaxChange = reader.LastDouble;
					}
					break;

				case 0x11:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Iteration)
					{
						break;
					}
					bool iterate = reader.ReadBool16();
					if (settings != null)
					{
						settings.IterationEnabled = iterate;
					}
					break;

				case 0x12:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Protect)
					{
						break;
					}
					this.IsProtected = reader.ReadBool16();
					break;

				case 0x13:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Password)
					{
						break;
					}
					this.ProtectionPasswordHash = reader.ReadUInt16();
					break;

				case 20:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Header)
					{
						break;
					}
					GetPageSetup().ReadFooter(reader);
					break;

				case 0x15:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Footer)
					{
						break;
					}
					GetPageSetup().ReadHeader(reader);
					break;

				case 0x1a:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.VerticalPageBreaks)
					{
						break;
					}
					this.FirstPageHeaderFooter.ReadBreaks(reader);
					break;

				case 0x1b:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.HorizontalPageBreaks)
					{
						break;
					}
					this.EvenOddHeaderFooter.ReadBreaks(reader);
					break;

				case 0x1c:
					if ((reader.RecordType() != BiffRecordWriter.RecordType2.Note) || !this.workbookSet.ReadObjects)
					{
						break;
					}
					this.GetShapes().ReadNote(reader);
					break;

				case 0x1d:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Selection)
					{
						break;
					}
					ColumnOutline selectionOutline = this.OutlineSettings;
					// A selection record holds the pane, the active row, active column and active
					// area index, then a list of areas. An active index not below the area count
					// is reported.
					ColumnOutline.ColumnKind paneKind = (ColumnOutline.ColumnKind) reader.ReadByte();
					int activeRow = reader.ReadUInt16();
					int activeColumn = reader.ReadUInt16();
					ushort activeIndex = reader.ReadUInt16();
					ushort areaCount = reader.ReadUInt16();
					if (!ColumnOutline.IsValidPane(paneKind) || !SpreadsheetLimits.IsValidCellAddress(activeRow, activeColumn) || (activeIndex >= areaCount))
					{
						reader.OnEndOfData();
					}
					int firstRow = reader.ReadUInt16();
					int lastRow = reader.ReadUInt16();
					int firstColumn = reader.ReadByte();
					int lastColumn = reader.ReadByte();
					CellArea activeCell;
					CellArea selection;
					// A single one-cell area is used as both the selection and the active cell,
					// with no range array built.
					if ((areaCount == 1) && (firstRow == lastRow) && (firstColumn == lastColumn))
					{
						selection = activeCell = new CellArea(this, firstRow, firstColumn);
					}
					else
					{
						CellRange[] selectionAreas = new CellRange[areaCount];
						int areaIndex = 0;
						while (true)
						{
							// Row bounds of 0 to 0x3fff or 0 to 0xffff are widened to 0 to
							// 0xfffff, and columns 0 to 0xff to 0 to 0x3fff, so whole-row and
							// whole-column selections cover the full grid.
							if ((firstRow == 0) && ((lastRow == 0x3fff) || (lastRow == 0xffff)))
							{
								lastRow = 0xfffff;
							}
							if ((firstColumn == 0) && (lastColumn == 0xff))
							{
								lastColumn = 0x3fff;
							}
							if (!SpreadsheetLimits.IsValidRangeAddress(firstRow, firstColumn, lastRow, lastColumn))
							{
								reader.OnEndOfData();
							}
							selectionAreas[areaIndex].SetBounds(firstRow, firstColumn, lastRow, lastColumn);
							areaIndex++;
							if (areaIndex == areaCount)
							{
								break;
							}
							firstRow = reader.ReadUInt16();
							lastRow = reader.ReadUInt16();
							firstColumn = reader.ReadByte();
							lastColumn = reader.ReadByte();
						}
						selection = (areaCount == 1) ? new CellArea(this, selectionAreas[0]) : new CellArea.CellAreaList(this, selectionAreas);
						// If the active cell lies outside the selection, it is moved to the first
						// area's first cell.
						if (!selection.ContainsCell(activeRow, activeColumn))
						{
							activeRow = selection.Areas[0].Row;
							activeColumn = selection.Areas[0].Column;
						}
						activeCell = new CellArea(this, activeRow, activeColumn);
					}
					selectionOutline.GetPane(paneKind).SetRange(activeCell, activeIndex, selection, false);
					break;

				case 0x21:
					// An Array record reached on its own, not right after its Formula record, is
					// reported as invalid.
					if (reader.RecordType() == BiffRecordWriter.RecordType2.Array)
					{
						reader.OnEndOfData();
					}
					break;

				case 0x25:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.DefaultRowHeight)
					{
						break;
					}
					ushort defaultRowOptions = reader.ReadUInt16();
					int defaultRowHeight = reader.ReadUInt16();
					RowFlags defaultRowFlags = 0;
					if ((defaultRowOptions & 1) != 0)
					{
						defaultRowFlags = RowFlags.CustomHeight;
					}
					if ((defaultRowOptions & 2) != 0)
					{
						defaultRowFlags |= RowFlags.Hidden;
					}
					if ((defaultRowOptions & 4) != 0)
					{
						defaultRowFlags |= RowFlags.ThickTop;
					}
					if ((defaultRowOptions & 8) != 0)
					{
						defaultRowFlags |= RowFlags.ThickBottom;
					}
					if (defaultRowHeight == 0)
					{
						// A zero default height becomes 0xff and the default rows are marked
						// hidden, as in the Row case.
						defaultRowHeight = 0xff;
						defaultRowFlags |= RowFlags.Hidden;
					}
					this.rowFlagMap.SetDefaultValue((ushort) defaultRowFlags);
					this.rowHeights.SetDefaultValue(defaultRowHeight);
					break;

				case 0x26:
					if (reader.RecordType() == BiffRecordWriter.RecordType2.LeftMargin)
					{
						// The margin fields are updated only when ReadDoubleIfValid accepts the
						// stored double; otherwise the defaults set at the start are kept.
						reader.ReadDoubleIfValid(ref this.GetPageSetup().LeftMargin2);
					}
					break;

				case 0x27:
					if (reader.RecordType() == BiffRecordWriter.RecordType2.RightMargin)
					{
						reader.ReadDoubleIfValid(ref this.GetPageSetup().RightMargin2);
					}
					break;

				case 40:
					if (reader.RecordType() == BiffRecordWriter.RecordType2.TopMargin)
					{
						reader.ReadDoubleIfValid(ref this.GetPageSetup().PrintAreaMargin);
					}
					break;

				case 0x29:
					if (reader.RecordType() == BiffRecordWriter.RecordType2.BottomMargin)
					{
						reader.ReadDoubleIfValid(ref this.GetPageSetup().HeaderMargin2);
					}
					break;

				case 0x2a:
					if (reader.RecordType() == BiffRecordWriter.RecordType2.PrintHeaders)
					{
						this.GetPageSetup().PrintHeadings2 = reader.ReadBool16();
					}
					break;

				case 0x2b:
					if (reader.RecordType() == BiffRecordWriter.RecordType2.PrintGridLines)
					{
						this.GetPageSetup().PrintGridLines = reader.ReadBool16();
					}
					break;

				case 60:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Continue)
					{
						break;
					}
					// Continue data after MsoDrawing, Obj, Txo or Eof goes to the shape reader,
					// and after Pls it goes to printer data. Continue records after any other type
					// are ignored.
					if ((previousType == BiffRecordWriter.RecordType2.MsoDrawing) || (previousType == BiffRecordWriter.RecordType2.Obj) || (previousType == BiffRecordWriter.RecordType2.Txo) || (previousType == BiffRecordWriter.RecordType2.Eof))
					{
						if (this.workbookSet.ReadObjects)
						{
							DrawingTypes.ShapeImpl.ShapeCollection.ShapeDataReader.Read(this.GetShapes(), reader.PrimaryBuffer());
						}
					}
					else if (previousType == BiffRecordWriter.RecordType2.Pls)
					{
						this.GetPageSetup().AppendPrinterData(reader);
					}
					break;

				case 0x3e:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Window2)
					{
						break;
					}
					ColumnOutline windowOutline = this.OutlineSettings;
					ColumnOutline.RowFlags windowFlags = (ColumnOutline.RowFlags) reader.ReadUInt16();
					// Bits 0x200 and 0x400 are cleared from the stored window options, and every
					// other bit is kept.
					windowOutline.windowOptions = windowFlags & ((ColumnOutline.RowFlags) 0xf9ff);
					windowOutline.SetScrollRowOrigin(reader.ReadUInt16());
					windowOutline.SetScrollColumnOrigin(reader.ReadUInt16());
					windowOutline.SetGridlineColorIndex(reader.ReadInt16());
					reader.SkipBytes(2);
					windowOutline.WorkbookViewId = reader.ReadUInt16();
					windowOutline.ZoomScale = reader.ReadUInt16();
					break;

				case 0x41:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Pane)
					{
						break;
					}
					this.OutlineSettings.paneSplit.SplitColumn = reader.ReadUInt16();
					this.OutlineSettings.paneSplit.SplitRow = reader.ReadUInt16();
					this.OutlineSettings.paneSplit.SetScrollRow(reader.ReadUInt16());
					this.OutlineSettings.paneSplit.SetScrollColumn(reader.ReadByte());
					reader.SkipBytes(1);
					// The active pane is read after one padding byte, and it must be a valid pane
					// kind.
					ColumnOutline.ColumnKind activePane = (ColumnOutline.ColumnKind) reader.ReadUInt16();
					if (!ColumnOutline.IsValidPane(activePane))
					{
						reader.OnEndOfData();
					}
					this.OutlineSettings.SetActivePane(activePane);
					break;

				case 0x4d:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Pls)
					{
						break;
					}
					this.GetPageSetup().ReadPrinterData(reader);
					break;

				case 0x55:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.DefColWidth)
					{
						break;
					}
					int defaultWidth = reader.ReadUInt16();
					// The width is scaled by 0x100 and offset by 0x16d. For example, 8 gives 8 *
					// 256 + 365 = 2413. A later StandardWidth record with a non-zero width
					// replaces this default.
					this.columnWidths.SetDefaultValue((defaultWidth * 0x100) + 0x16d);
					this.HasDefaultColWidth = true;
					break;

				case 0x5d:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Obj)
					{
						break;
					}
					// When more than six bytes remain and the first three 16-bit values are 0x15,
					// 0x12 and 15, the sheet is marked special, whether or not objects are read.
					if ((reader.AvailableBytes() > 6) && (reader.PeekIntFromBuffer(0) == 0x15) && (reader.PeekIntFromBuffer(2) == 0x12) && (reader.PeekIntFromBuffer(4) == 15))
					{
						this.isSpecialSheet = true;
					}
					if (this.workbookSet.ReadObjects)
					{
						this.GetShapes().ReadObject(reader);
					}
					break;

				case 0x5f:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.SaveRecalc)
					{
						break;
					}
					bool saveRecalc = reader.ReadBool16();
					if (settings != null)
					{
						settings.Enabled = saveRecalc;
					}
					break;

				case 0x62:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.SheetExt)
					{
						break;
					}
					this.ReadTabColor(reader);
					break;

				case 0x7d:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.ColInfo)
					{
						break;
					}
					reader.EnsureAvailable(10);
					int columnFirst = reader.PeekIntFromBuffer(0);
					int columnLast = reader.PeekIntFromBuffer(2);
					int columnWidth = reader.PeekIntFromBuffer(4);
					reader.ReadNameReference(6);
					int columnOptions = reader.PeekIntFromBuffer(8);
					// Columns skipped between the previous ColInfo record and this one get the
					// default format. This relies on ColInfo records arriving in ascending column
					// order.
					if (columnFirst > nextColumn)
					{
						this.columnFormatMap.SetRange(nextColumn, columnFirst - 1, this.columnFormatMap.DefaultValue());
					}
					// A last column of 0x100 makes this record's format the default for all
					// columns and stretches the range to 0x3fff; a last column of 0xff is
					// stretched the same way below.
					if (columnLast == 0x100)
					{
						this.columnFormatMap.SetDefaultValue(reader.GetSink());
						columnLast = 0x3fff;
					}
					if (!SpreadsheetLimits.IsValidColumnSpan(columnFirst, columnLast))
					{
						reader.OnEndOfData();
					}
					// Bits 8 to 10 of the options are copied into the low bits of the column
					// flags, and the low bits and bit 0x1000 map to named flags.
					ColumnFlags columnFlags = (ColumnFlags) ((ushort) ((columnOptions >> 8) & 7));
					if ((columnOptions & 1) != 0)
					{
						columnFlags |= ColumnFlags.Hidden;
					}
					if ((columnOptions & 2) != 0)
					{
						columnFlags |= ColumnFlags.CustomWidth;
					}
					if ((columnOptions & 4) != 0)
					{
						columnFlags |= ColumnFlags.BestFit;
					}
					if ((columnOptions & 8) != 0)
					{
						columnFlags |= ColumnFlags.Phonetic;
					}
					if ((columnOptions & 0x1000) != 0)
					{
						columnFlags |= ColumnFlags.Collapsed;
					}
					if (columnLast == 0xff)
					{
						columnLast = 0x3fff;
					}
					this.columnFormatMap.SetRange(columnFirst, columnLast, reader.GetSink());
					// A zero width is never stored as a width; the columns are marked hidden
					// instead.
					if (columnWidth != 0)
					{
						this.columnWidths.SetRangeValue(columnFirst, columnLast, columnWidth);
					}
					else
					{
						columnFlags |= ColumnFlags.Hidden;
					}
					this.columnFlagMap.SetRangeValue(columnFirst, columnLast, (ushort) columnFlags);
					// Records where the next column to fill starts; the gap check above depends on
					// it.
					nextColumn = columnLast + 1;
					break;

				case 0x7e:
					if (reader.RecordType() == BiffRecordWriter.RecordType2.Rk)
					{
						reader.EnsureAvailable(10);
						reader.ReadCellReference(0);
						// ReadRkValue returns zero when the packed value decodes to LastDouble;
						// any other return marks the cell #NUM.
						if (reader.ReadRkValue(6) == 0)
						{
							this.SetCellNumber(reader.GetLength(), reader.GetMark(), reader.LastDouble, false);
						}
						else
						{
							this.SetCellError(reader.GetLength(), reader.GetMark(), SpreadsheetGear.ValueError.Num);
						}
					}
					else if ((reader.RecordType() == BiffRecordWriter.RecordType2.Record087E) && (this.ProtectedRanges != null))
					{
						this.ProtectedRanges.method_32(reader);
					}
					break;

				case 0x80:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Guts)
					{
						break;
					}
					this.OutlinePrefs.Read(reader);
					break;

				case 0x81:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.WsBool)
					{
						break;
					}
					ushort sheetOptions = reader.ReadUInt16();
					this.AutoPageBreaks = (sheetOptions & 1) != 0;
					this.TransitionEvaluation = (sheetOptions & 0x4000) != 0;
					this.TransitionEntry = (sheetOptions & 0x8000) != 0;
					this.OutlinePrefs.IsAutoStyle = (sheetOptions & CustomWidthFlag) != 0;
					this.OutlinePrefs.SummaryBelow = (sheetOptions & 0x40) != 0;
					this.OutlinePrefs.SummaryRight = (sheetOptions & 0x80) != 0;
					this.GetPageSetup().Draft2 = (sheetOptions & 0x100) != 0;
					// Outline symbols are shown only when bit 0x400 is set and bit 0x200 is clear.
					this.OutlineSettings.SetShowOutlineSymbols((sheetOptions & 0x600) == 0x400);
					break;

				case 130:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.GridSet)
					{
						break;
					}
					this.GetPageSetup().GridLinesSet = reader.ReadBool16();
					break;

				case 0x83:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.HCenter)
					{
						break;
					}
					this.GetPageSetup().CenterHorizontally2 = reader.ReadBool16();
					break;

				case 0x84:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.VCenter)
					{
						break;
					}
					this.GetPageSetup().CenterVertically2 = reader.ReadBool16();
					break;

				case 0x99:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.StandardWidth)
					{
						break;
					}
					ushort standardWidth = reader.ReadUInt16();
					// A zero standard width leaves the default width unchanged and ORs 8 into the
					// default column flags.
					if (standardWidth != 0)
					{
						this.columnWidths.SetDefaultValue(standardWidth);
						this.HasDefaultColWidth = true;
					}
					else
					{
						this.columnFlagMap.SetDefaultValue(this.columnFlagMap.GetDefaultValue() | 8);
					}
					break;

				case 0x9b:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.FilterMode)
					{
						break;
					}
					// Set here and cleared by AutoFilterInfo when the sheet's auto-filter range
					// cannot be matched.
					this.IsRecalcPending = true;
					break;

				case 0x9d:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.AutoFilterInfo)
					{
						break;
					}
					int filterColumnCount = reader.ReadUInt16();
					CellRange filterRange;
					FormulaNodes.CellReference3 filterName;
					// Filter records are kept only when the sheet already has an auto-filter range
					// with the same column count. The loader stored in ProtectedRanges is what
					// AutoFilter records and Record087E are passed to later. Otherwise the pending
					// flag is cleared and any name found is detached.
					if (this.TryGetAutoFilterRange(out filterName, out filterRange) && (filterRange.ColumnCount() == filterColumnCount))
					{
						this.ProtectedRanges = new ArrayFormulaLoader(this, filterRange);
					}
					else
					{
						this.IsRecalcPending = false;
						if (filterName != null)
						{
							filterName.Detach();
						}
					}
					break;

				case 0x9e:
					if ((reader.RecordType() == BiffRecordWriter.RecordType2.AutoFilter) && (this.ProtectedRanges != null))
					{
						this.ProtectedRanges.method_31(reader);
					}
					break;

				case 160:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Scl)
					{
						break;
					}
					int zoomNumerator = reader.ReadUInt16();
					int zoomDenominator = reader.ReadUInt16();
					if (zoomDenominator != 0)
					{
						// The zoom is the numerator times 100 over the denominator, truncated. For
						// example, 3 over 4 gives 75. A zero denominator leaves the zoom
						// unchanged.
						this.OutlineSettings.ZoomScale = (ushort) ((zoomNumerator * 100) / zoomDenominator);
					}
					break;

				case 0xa1:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.Setup)
					{
						break;
					}
					this.GetPageSetup().ReadPageSetup(reader);
					break;

				case 170:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.UserSViewBegin)
					{
						break;
					}
					// Every record up to and including UserSViewEnd is skipped without being read.
					do
					{
						reader.ReadRecordHeader();
					}
					while (reader.RecordType() != BiffRecordWriter.RecordType2.UserSViewEnd);
					break;

				case 0xb0:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.CondFmt)
					{
						break;
					}
					this.ConditionalFormats.AddEntry(reader);
					break;

				case 0xb2:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.DVal)
					{
						break;
					}
					this.DataValidations.ReadHeader(reader);
					break;

				case 0xb6:
					if ((reader.RecordType() != BiffRecordWriter.RecordType2.Txo) || !this.workbookSet.ReadObjects)
					{
						break;
					}
					this.GetShapes().ReadText(reader);
					break;

				case 0xb8:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.HLink)
					{
						break;
					}
					hyperlinksPending = this.Hyperlinks2.ReadRecord(reader);
					break;

				case 0xba:
					if ((reader.RecordType() != BiffRecordWriter.RecordType2.CodeName) || !this.workbookSet.ReadVBA)
					{
						break;
					}
					reader.ReadRangeOperand(ref this.codeName);
					break;

				case 0xbd:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.MulRk)
					{
						break;
					}
					reader.EnsureAvailable(4);
					int rkRow = reader.PeekIntFromBuffer(0);
					int rkColumn = reader.PeekIntFromBuffer(2);
					// Each packed entry is 6 bytes long, a style index followed by the value,
					// after the 4-byte row and first column. For example, 22 available bytes give
					// (22 - 4) / 6 = 3 cells, so the last column is the first column + 2.
					int rkLastColumn = rkColumn + ((reader.AvailableBytes() - 4) / 6) - 1;
					if (!SpreadsheetLimits.IsValidRowPosition(rkRow) || !SpreadsheetLimits.IsValidColumnSpan(rkColumn, rkLastColumn))
					{
						reader.OnEndOfData();
					}
					int rkOffset = 4;
					while (rkColumn <= rkLastColumn)
					{
						reader.ReadNameReference(rkOffset);
						this.SetCellStyle(rkRow, rkColumn, reader.GetSink());
						// Each cell gets its style first and then its number, or #NUM when the
						// packed value is rejected.
						if (reader.ReadRkValue(rkOffset + 2) == 0)
						{
							this.SetCellNumber(rkRow, rkColumn, reader.LastDouble, false);
						}
						else
						{
							this.SetCellError(rkRow, rkColumn, SpreadsheetGear.ValueError.Num);
						}
						rkColumn++;
						rkOffset += 6;
					}
					break;

				case 190:
					if (reader.RecordType() == BiffRecordWriter.RecordType2.MulBlank)
					{
						reader.EnsureAvailable(4);
						int blankRow = reader.PeekIntFromBuffer(0);
						int blankColumn = reader.PeekByteAt(2);
						// Entries are 2 bytes each after the 4-byte header, and two entries' worth
						// is subtracted. For example, 10 available bytes give (10 - 4) >> 1 = 3,
						// so the last column is the first column + 1 and two cells are styled.
						int blankLastColumn = blankColumn + ((reader.AvailableBytes() - 4) >> 1) - 2;
						int blankOffset = 4;
						while (blankColumn <= blankLastColumn)
						{
							reader.ReadNameReference(blankOffset);
							this.SetCellStyle(blankRow, blankColumn, reader.GetSink());
							blankColumn++;
							blankOffset += 2;
						}
					}
					else if (reader.RecordType() == BiffRecordWriter.RecordType2.Dv)
					{
						this.DataValidations.ReadValidation(reader);
					}
					break;

				case 0xd6:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.RString)
					{
						break;
					}
					reader.EnsureAvailable(8);
					reader.ReadCellReference(0);
					reader.SkipBytes(6);
					reader.ReadRangeOperand(ref reader.textBuffer);
					CharBuffer text = new CharBuffer(ref reader.textBuffer);
					int runCount = reader.ReadUInt16();
					// runCount is passed by reference, so ReadCellRanges may change it. The runs
					// are checked against the text length before the text and runs are added to
					// the workbook string table together.
					CharBuffer.TextRun[] runs = reader.ReadCellRanges(ref runCount, text.Length());
					int stringIndex = parentWorkbook.GetVbaReaderState().GetOrAddIndex(ref text, runs);
					this.SetCellText(reader.GetLength(), reader.GetMark(), stringIndex);
					break;

				case 0xe5:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.MergeCells)
					{
						break;
					}
					// Several MergeCells records add to one array. The array is grown to the new
					// total, entries already read are copied, and mergedAreaCount always counts
					// the filled entries.
					int mergedTotal = this.mergedAreaCount + reader.ReadUInt16();
					if (this.mergedAreaCount == 0)
					{
						this.struct96_0 = new CellRange[mergedTotal];
					}
					else
					{
						CellRange[] destinationArray = new CellRange[mergedTotal];
						ArrayUtil.CopyElements(this.struct96_0, destinationArray, this.mergedAreaCount);
						this.struct96_0 = destinationArray;
					}
					while (this.mergedAreaCount < mergedTotal)
					{
						int mergeFirstRow = reader.ReadUInt16();
						int mergeLastRow = reader.ReadUInt16();
						int mergeFirstColumn = reader.ReadUInt16();
						int mergeLastColumn = reader.ReadUInt16();
						if (!SpreadsheetLimits.IsValidRangeAddress(mergeFirstRow, mergeFirstColumn, mergeLastRow, mergeLastColumn))
						{
							reader.OnEndOfData();
						}
						this.struct96_0[this.mergedAreaCount].SetBounds(mergeFirstRow, mergeFirstColumn, mergeLastRow, mergeLastColumn);
						this.mergedAreaCount++;
					}
					this.MarkMergeChanged();
					break;

				case 0xec:
					if ((reader.RecordType() != BiffRecordWriter.RecordType2.MsoDrawing) || !this.workbookSet.ReadObjects)
					{
						break;
					}
					DrawingTypes.ShapeImpl.ShapeCollection.ShapeDataReader.Read(this.GetShapes(), reader.PrimaryBuffer());
					break;

				case 0xed:
					if ((reader.RecordType() != BiffRecordWriter.RecordType2.MsoDrawingSelection) || !this.workbookSet.ReadObjects)
					{
						break;
					}
					// Skips 8 bytes, reads the shape count, and skips 8 more bytes before the
					// 32-bit shape ids. Ids with no matching shape are ignored, and the list is
					// created only when a first match is found.
					reader.SkipBytes(8);
					int shapeCount = reader.ReadInt32();
					reader.SkipBytes(8);
					DrawingTypes.ShapeImpl.ShapeCollection shapeCollection = this.GetShapes();
					for (int shapeIndex = 0; shapeIndex < shapeCount; shapeIndex++)
					{
						int shapeId = reader.ReadInt32();
						DrawingTypes.ShapeImpl shape = shapeCollection.FindById(shapeId);
						if (shape != null)
						{
							if (shapes == null)
							{
								shapes = new List<DrawingTypes.ShapeImpl>();
							}
							shapes.Add(shape);
						}
					}
					break;

				case 0xfd:
					if (reader.RecordType() != BiffRecordWriter.RecordType2.LabelSst)
					{
						break;
					}
					reader.EnsureAvailable(10);
					reader.ReadCellReference(0);
					// The 32-bit string index at offset 6 is handed to DispatchPending, and the
					// value it returns is stored in the row block run store at the current
					// position.
					uint sharedStringIndex = reader.PeekUInt32(6);
					RunStore runStore = this.EnsureRowBlocks(reader.GetMark())[reader.GetMark()];
					runStore.SetInt(reader.GetLength(), reader.DispatchPending(runStore, sharedStringIndex, reader.GetLength()), true);
					break;

				default:
					break;
			}
		}
		// Runs after the loop so that FilterMode, AutoFilterInfo and AutoFilter records have all
		// been seen before the filter state is refreshed.
		this.RefreshAutoFilterState();
		if (settings != null)
		{
			// Settings collected during the load are stored again on the workbook set, so the
			// values read from the calculation records take effect.
			this.workbookSet.SetCalcSettings(settings);
		}
		// Printer data exactly 0x2020 bytes long is dropped after loading.
		if ((this.pageSetupState != null) && (this.pageSetupState.PrinterData != null) && (this.pageSetupState.PrinterData.Length == 0x2020))
		{
			this.pageSetupState.PrinterData = null;
		}
		// When the pane has neither a split column nor a split row, bit 0x8 is cleared from the
		// window options.
		if ((this.OutlineSettings.paneSplit.SplitColumn | this.OutlineSettings.paneSplit.SplitRow) == 0)
		{
			this.OutlineSettings.windowOptions &= (ColumnOutline.RowFlags) 0xfff7;
		}
		// Each width segment that differs from the default width gets ApplyMask with 0xffdf and
		// CustomWidthFlag on its column span. This runs after the loop, so widths from both
		// ColInfo and the default-width records are compared.
		for (int i = 0; i < this.columnWidths.SegmentCount(); i++)
		{
			RangeMap2.Segment segment = this.columnWidths.GetSegments()[i];
			if (segment.GetValue() != this.columnWidths.GetDefaultValue())
			{
				this.columnFlagMap.ApplyMask(segment.GetStart(), segment.GetEnd(), 0xffdf, CustomWidthFlag);
			}
		}
		IsWritingSheet = false;
	}
}
