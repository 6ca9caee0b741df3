using System.Collections.Generic;
using SpreadsheetGear;
using Formatting=System.Xml.Formatting;
using RD=SpreadsheetGear.Drawing;
using SpreadsheetGear.Advanced.Cells;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, IPrintable, IWorksheet, ISheet, IValues, ITabStyle, ITab
{
	internal void LoadRecords(BiffRecordWriter A_0)
	{
		IsWritingSheet = true;
		struct10_1.Initialize(parentWorkbook.method_70(), parentWorkbook.GetChartsSubstream(), 0x3fff);
		GetPageSetup().SetDefaultMargins();
		WorkbookContext.LoadSettings2 settings = null;
		if (workbookSet.IsDefaultCalcSettings())
		{
			workbookSet.SetCalcSettings(settings = new WorkbookContext.LoadSettings2());
		}
		else if (workbookSet.GetWorkbookCount() == 0)
		{
			settings = workbookSet.GetCalcSettings();
		}
		bool hyperlinksPending = false;
		parentWorkbook.method_70();
		CalcEngine calcEngine = GetCalcEngine();
		if (A_0.IsFinished)
		{
			calcEngine.RefreshDependents(A_0);
		}
		FormulaNodes.ResultSink result = new FormulaNodes.ResultSink(false);
		A_0.SetContext(this);
		BiffRecordWriter.RecordType2 previousType = A_0.RecordType();
		List<DrawingTypes.ShapeImpl> shapes = null;
		int nextColumn = 0;
		bool reading = true;
		while (reading)
		{
			if (A_0.RecordType() != BiffRecordWriter.RecordType2.Continue)
			{
				previousType = A_0.RecordType();
			}
			A_0.ReadRecordHeader();
			switch (((int) A_0.RecordType()) & 0xff)
			{
				case 0:
					if (A_0.RecordType() == BiffRecordWriter.RecordType2.HLinkTooltip)
					{
						if (hyperlinksPending)
						{
							Hyperlinks2.ReadTooltip(A_0);
						}
						break;
					}
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Dimensions)
					{
						break;
					}
					int firstUsedRow = A_0.PeekInt32(4);
					A_0.PeekInt16(8);
					int firstUsedColumn = A_0.PeekInt16(10);
					this.dimensionLastRow = firstUsedRow;
					this.dimensionLastColumn = firstUsedColumn;
					break;

				case 1:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.BlankCell)
					{
						break;
					}
					A_0.EnsureAvailable(6);
					A_0.ReadCellReference(0);
					break;

				case 3:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Number)
					{
						break;
					}
					A_0.EnsureAvailable(14);
					A_0.ReadCellReference(0);
					if (A_0.TryPeekDouble(6))
					{
						this.SetCellNumber(A_0.GetLength(), A_0.GetMark(), A_0.LastDouble, false);
					}
					else
					{
						this.SetCellError(A_0.GetLength(), A_0.GetMark(), SpreadsheetGear.ValueError.Num);
					}
					break;

				case 4:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Label)
					{
						break;
					}
					A_0.EnsureAvailable(8);
					A_0.ReadCellReference(0);
					A_0.SkipBytes(6);
					A_0.ReadRangeOperand(ref A_0.textBuffer);
					this.SetCellText(A_0.GetLength(), A_0.GetMark(), parentWorkbook.GetVbaReaderState().GetOrAddIndexRef(ref A_0.textBuffer));
					if (A_0.AvailableBytes() == 2)
					{
						A_0.ReadUInt16();
					}
					break;

				case 5:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.BoolErr)
					{
						break;
					}
					A_0.EnsureAvailable(8);
					A_0.ReadCellReference(0);
					byte boolOrError = A_0.PeekByteOffset(6);
					if (A_0.PeekByteOffset(7) == 0)
					{
						this.SetCellLogical(A_0.GetLength(), A_0.GetMark(), boolOrError != 0);
					}
					else
					{
						this.SetCellError(A_0.GetLength(), A_0.GetMark(), ToValueError((ErrorCode) boolOrError));
					}
					break;

				case 6:
					if ((A_0.RecordType() != BiffRecordWriter.RecordType2.Formula) && (A_0.RecordType() != BiffRecordWriter.RecordType2.Formula4))
					{
						break;
					}
					A_0.EnsureAvailable(0x16);
					A_0.ReadCellReference(0);
					if ((A_0.PeekByteAt(12) == 0xff) && (A_0.PeekByteAt(13) == 0xff))
					{
						switch (A_0.PeekByteAt(6))
						{
							case 1:
								result.method_13(A_0.PeekByteAt(8) != 0);
								break;

							case 2:
								result.method_1(ToValueError((ErrorCode) A_0.PeekByteAt(8)));
								break;

							case 0:
							case 3:
								result.method_40();
								break;

							default:
								A_0.OnEndOfData();
								break;
						}
					}
					else
					{
						result.method_38(A_0, 6);
					}
					A_0.PeekIntFromBuffer(14);
					int formulaLength = A_0.PeekIntFromBuffer(20);
					A_0.Advance(0x16);
					if ((formulaLength == 5) && ((A_0.PeekByteAt(0) == 1) || (A_0.PeekByteAt(0) == 2)))
					{
						A_0.EnsureAvailable(5);
						int hostRow = A_0.PeekIntFromBuffer(1);
						int hostColumn = A_0.PeekIntFromBuffer(3);
						if ((hostRow == A_0.GetLength()) && (hostColumn == A_0.GetMark()))
						{
							A_0.ReadRecordHeader();
							bool isShared = A_0.RecordType() == BiffRecordWriter.RecordType2.Array;
							bool isTable = A_0.RecordType() == BiffRecordWriter.RecordType2.Table;
							if (!isShared && !isTable && (A_0.RecordType() != BiffRecordWriter.RecordType2.ShrFmla))
							{
								A_0.OnEndOfData();
							}
							CellRange range = new CellRange();
							if (!isTable)
							{
								A_0.EnsureAvailable(6);
								range.Top(A_0.PeekIntFromBuffer(0));
								range.Bottom(A_0.PeekIntFromBuffer(2));
								range.FirstColumn(A_0.PeekByteOffset(4));
								range.LastColumn(A_0.PeekByteOffset(5));
								A_0.Advance(6);
							}
							if (!range.IsValid())
							{
								A_0.OnEndOfData();
							}
							if (isShared)
							{
								A_0.EnsureAvailable(6);
								A_0.PeekIntFromBuffer(0);
								A_0.Advance(6);
							}
							else if (!isTable)
							{
								A_0.SkipBytes(2);
							}
							if (isTable)
							{
								A_0.EnsureAvailable(CollapsedFlag);
								int tableFirstRow = A_0.PeekIntFromBuffer(0);
								int tableLastRow = A_0.PeekIntFromBuffer(2);
								int tableFirstColumn = A_0.PeekByteOffset(4);
								int tableLastColumn = A_0.PeekByteOffset(5);
								range.SetBounds(tableFirstRow, tableFirstColumn, tableLastRow, tableLastColumn);
								range.struct95_0.Offset(-1, -1);
								if (!SpreadsheetLimits.IsValidRangeAddress(tableFirstRow, tableFirstColumn, tableLastRow, tableLastColumn))
								{
									A_0.OnEndOfData();
								}
								int tableOptions = A_0.PeekIntFromBuffer(6);
								bool alwaysCalc = (tableOptions & 12) != 0;
								bool notRowInput = (tableOptions & 12) != 4;
								bool noFirstInput = (tableOptions & CollapsedFlag) != 0;
								bool noSecondInput = (tableOptions & CustomWidthFlag) != 0;
								int firstInputRow = A_0.PeekIntFromBuffer(8);
								int firstInputColumn = A_0.PeekIntFromBuffer(10);
								int secondInputRow = A_0.PeekIntFromBuffer(12);
								int secondInputColumn = A_0.PeekIntFromBuffer(14);
								CellPosition firstInput;
								CellPosition secondInput;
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
								this.SetCellFormula(A_0.GetLength(), A_0.GetMark(), calcEngine.CreateArray(this, A_0.GetLength(), A_0.GetMark(), tableFirstRow, tableFirstColumn, tableLastRow, tableLastColumn, firstInput, secondInput, alwaysCalc, notRowInput, noFirstInput, noSecondInput));
							}
							else
							{
								formulaLength = A_0.ReadUInt16();
							}
							if (!isTable)
							{
								FormulaNodes.FormulaNode formula;
								if (isShared)
								{
									formula = calcEngine.CreateRangeRef(formulaLength, A_0, range);
								}
								else
								{
									formula = calcEngine.CreateCellRef(formulaLength, A_0, false, A_0.GetContext(), true, false);
								}
								this.SetCellFormula(A_0.GetLength(), A_0.GetMark(), formula);
							}
						}
						else
						{
							this.SetCellFormula(A_0.GetLength(), A_0.GetMark(), this.GetCellFormula(hostRow, hostColumn));
						}
					}
					else
					{
						this.SetCellFormula(A_0.GetLength(), A_0.GetMark(), calcEngine.CreateCellRef(formulaLength, A_0, false, A_0.GetContext(), true, false));
					}
					this.SetCellResult(A_0.GetLength(), A_0.GetMark(), result);
					break;

				case 7:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.String)
					{
						break;
					}
					A_0.ReadRangeOperand(ref result.struct98_0);
					result.method_45();
					this.SetCellResult(A_0.GetLength(), A_0.GetMark(), result);
					break;

				case 8:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Row)
					{
						break;
					}
					A_0.EnsureAvailable(CollapsedFlag);
					int row = A_0.PeekIntFromBuffer(0);
					int rowLastColumn = A_0.PeekIntFromBuffer(4);
					if (!SpreadsheetLimits.IsValidRowPosition(row) || !SpreadsheetLimits.IsValidColumnBoundary(rowLastColumn))
					{
						A_0.OnEndOfData();
					}
					int rowHeight = A_0.PeekIntFromBuffer(6) & 0x7fff;
					int rowOptions = A_0.PeekIntFromBuffer(12);
					int rowExtra = A_0.PeekIntFromBuffer(14);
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
					if (rowHeight == 0)
					{
						rowHeight = this.struct8_3.GetDefaultValue();
						rowFlags |= RowFlags.Hidden;
					}
					this.struct8_2.SetIfDifferent(row, (ushort) rowFlags);
					this.struct8_3.SetIfDifferent(row, rowHeight);
					if ((rowOptions & 0x80) != 0)
					{
						int styleIndex = rowExtra & 0xfff;
						this.struct10_2.SetDefault(row, A_0.Tracker.Items739A.method_0(styleIndex));
					}
					break;

				case 9:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Bof)
					{
						break;
					}
					if (A_0.ReadUInt16() != 0x600)
					{
						A_0.OnEndOfData();
					}
					BinaryBuffer.SheetKind sheetKind = (BinaryBuffer.SheetKind) A_0.ReadUInt16();
					if (sheetKind != BinaryBuffer.SheetKind.Chart)
					{
						A_0.OnEndOfData();
						reading = false;
						break;
					}
					if (!workbookSet.ReadObjects || !this.GetShapes().ReadChart(A_0))
					{
						while (true)
						{
							A_0.ReadRecordHeader();
							BiffRecordWriter.RecordType2 innerType = A_0.RecordType();
							if (innerType == BiffRecordWriter.RecordType2.Eof)
							{
								break;
							}
							if (innerType == BiffRecordWriter.RecordType2.Bof)
							{
								A_0.OnEndOfData();
								break;
							}
						}
					}
					break;

				case 10:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Eof)
					{
						break;
					}
					this.OutlineSettings.SetShapeSelection(shapes);
					this.method_25();
					reading = false;
					break;

				case 12:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.CalcCount)
					{
						break;
					}
					ushort iterationCount = A_0.ReadUInt16();
					if (settings != null)
					{
						settings.SetIterationCount(iterationCount);
					}
					break;

				case 13:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.CalcMode)
					{
						break;
					}
					SpreadsheetGear.Calculation calculation = (SpreadsheetGear.Calculation) ((short) A_0.ReadUInt16());
					if (!SpreadsheetLimits.IsValidCalculation(calculation))
					{
						A_0.OnEndOfData();
					}
					if (settings != null)
					{
						settings.Mode = calculation;
						this.workbookSet.UpdateBackgroundFlag();
					}
					break;

				case 15:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.RefMode)
					{
						break;
					}
					SpreadsheetGear.ReferenceStyle referenceStyle = (SpreadsheetGear.ReferenceStyle) A_0.ReadInt16();
					if (!SpreadsheetLimits.IsValidReferenceStyle(referenceStyle))
					{
						A_0.OnEndOfData();
					}
					if (settings != null)
					{
						settings.ReferenceStyle = referenceStyle;
					}
					break;

				case 0x10:
					if ((A_0.RecordType() == BiffRecordWriter.RecordType2.Delta) && (settings != null) && A_0.TryReadFiniteDouble())
					{
						this.workbookSet.MaxChange = A_0.LastDouble;
					}
					break;

				case 0x11:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Iteration)
					{
						break;
					}
					bool iterate = A_0.ReadBool16();
					if (settings != null)
					{
						settings.IterationEnabled = iterate;
					}
					break;

				case 0x12:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Protect)
					{
						break;
					}
					this.IsProtected = A_0.ReadBool16();
					break;

				case 0x13:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Password)
					{
						break;
					}
					this.ProtectionPasswordHash = A_0.ReadUInt16();
					break;

				case 20:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Header)
					{
						break;
					}
					GetPageSetup().ReadFooter(A_0);
					break;

				case 0x15:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Footer)
					{
						break;
					}
					GetPageSetup().ReadHeader(A_0);
					break;

				case 0x1a:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.VerticalPageBreaks)
					{
						break;
					}
					this.FirstPageHeaderFooter.ReadBreaks(A_0);
					break;

				case 0x1b:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.HorizontalPageBreaks)
					{
						break;
					}
					this.EvenOddHeaderFooter.ReadBreaks(A_0);
					break;

				case 0x1c:
					if ((A_0.RecordType() != BiffRecordWriter.RecordType2.Note) || !this.workbookSet.ReadObjects)
					{
						break;
					}
					this.GetShapes().ReadNote(A_0);
					break;

				case 0x1d:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Selection)
					{
						break;
					}
					ColumnOutline selectionOutline = this.OutlineSettings;
					ColumnOutline.ColumnKind paneKind = (ColumnOutline.ColumnKind) A_0.ReadByte();
					int activeRow = A_0.ReadUInt16();
					int activeColumn = A_0.ReadUInt16();
					ushort activeIndex = A_0.ReadUInt16();
					ushort areaCount = A_0.ReadUInt16();
					if (!ColumnOutline.IsValidPane(paneKind) || !SpreadsheetLimits.IsValidCellAddress(activeRow, activeColumn) || (activeIndex >= areaCount))
					{
						A_0.OnEndOfData();
					}
					int firstRow = A_0.ReadUInt16();
					int lastRow = A_0.ReadUInt16();
					int firstColumn = A_0.ReadByte();
					int lastColumn = A_0.ReadByte();
					CellArea activeCell;
					CellArea selection;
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
								A_0.OnEndOfData();
							}
							selectionAreas[areaIndex].SetBounds(firstRow, firstColumn, lastRow, lastColumn);
							areaIndex++;
							if (areaIndex == areaCount)
							{
								break;
							}
							firstRow = A_0.ReadUInt16();
							lastRow = A_0.ReadUInt16();
							firstColumn = A_0.ReadByte();
							lastColumn = A_0.ReadByte();
						}
						selection = (areaCount == 1) ? new CellArea(this, selectionAreas[0]) : new CellArea.CellAreaList(this, selectionAreas);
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
					if (A_0.RecordType() == BiffRecordWriter.RecordType2.Array)
					{
						A_0.OnEndOfData();
					}
					break;

				case 0x25:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.DefaultRowHeight)
					{
						break;
					}
					ushort defaultRowOptions = A_0.ReadUInt16();
					int defaultRowHeight = A_0.ReadUInt16();
					RowFlags defaultRowFlags = (RowFlags) 0;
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
						defaultRowHeight = 0xff;
						defaultRowFlags |= RowFlags.Hidden;
					}
					this.struct8_2.SetDefaultValue((ushort) defaultRowFlags);
					this.struct8_3.SetDefaultValue(defaultRowHeight);
					break;

				case 0x26:
					if (A_0.RecordType() == BiffRecordWriter.RecordType2.LeftMargin)
					{
						A_0.ReadDoubleIfValid(ref this.GetPageSetup().LeftMargin2);
					}
					break;

				case 0x27:
					if (A_0.RecordType() == BiffRecordWriter.RecordType2.RightMargin)
					{
						A_0.ReadDoubleIfValid(ref this.GetPageSetup().RightMargin2);
					}
					break;

				case 40:
					if (A_0.RecordType() == BiffRecordWriter.RecordType2.TopMargin)
					{
						A_0.ReadDoubleIfValid(ref this.GetPageSetup().PrintAreaMargin);
					}
					break;

				case 0x29:
					if (A_0.RecordType() == BiffRecordWriter.RecordType2.BottomMargin)
					{
						A_0.ReadDoubleIfValid(ref this.GetPageSetup().HeaderMargin2);
					}
					break;

				case 0x2a:
					if (A_0.RecordType() == BiffRecordWriter.RecordType2.PrintHeaders)
					{
						this.GetPageSetup().PrintHeadings2 = A_0.ReadBool16();
					}
					break;

				case 0x2b:
					if (A_0.RecordType() == BiffRecordWriter.RecordType2.PrintGridLines)
					{
						this.GetPageSetup().PrintGridLines = A_0.ReadBool16();
					}
					break;

				case 60:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Continue)
					{
						break;
					}
					if ((previousType == BiffRecordWriter.RecordType2.MsoDrawing) || (previousType == BiffRecordWriter.RecordType2.Obj) || (previousType == BiffRecordWriter.RecordType2.Txo) || (previousType == BiffRecordWriter.RecordType2.Eof))
					{
						if (this.workbookSet.ReadObjects)
						{
							DrawingTypes.ShapeImpl.ShapeCollection.ShapeDataReader.Read(this.GetShapes(), A_0.PrimaryBuffer());
						}
					}
					else if (previousType == BiffRecordWriter.RecordType2.Pls)
					{
						this.GetPageSetup().AppendPrinterData(A_0);
					}
					break;

				case 0x3e:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Window2)
					{
						break;
					}
					ColumnOutline windowOutline = this.OutlineSettings;
					ColumnOutline.RowFlags windowFlags = (ColumnOutline.RowFlags) A_0.ReadUInt16();
					windowOutline.enum139_0 = windowFlags & ((ColumnOutline.RowFlags) 0xf9ff);
					windowOutline.SetScrollRowOrigin(A_0.ReadUInt16());
					windowOutline.SetScrollColumnOrigin(A_0.ReadUInt16());
					windowOutline.SetGridlineColorIndex(A_0.ReadInt16());
					A_0.SkipBytes(2);
					windowOutline.WorkbookViewId = A_0.ReadUInt16();
					windowOutline.ZoomScale = A_0.ReadUInt16();
					break;

				case 0x41:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Pane)
					{
						break;
					}
					this.OutlineSettings.struct43_0.SplitColumn = A_0.ReadUInt16();
					this.OutlineSettings.struct43_0.SplitRow = A_0.ReadUInt16();
					this.OutlineSettings.struct43_0.SetScrollRow(A_0.ReadUInt16());
					this.OutlineSettings.struct43_0.SetScrollColumn(A_0.ReadByte());
					A_0.SkipBytes(1);
					ColumnOutline.ColumnKind activePane = (ColumnOutline.ColumnKind) A_0.ReadUInt16();
					if (!ColumnOutline.IsValidPane(activePane))
					{
						A_0.OnEndOfData();
					}
					this.OutlineSettings.SetActivePane(activePane);
					break;

				case 0x4d:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Pls)
					{
						break;
					}
					this.GetPageSetup().ReadPrinterData(A_0);
					break;

				case 0x55:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.DefColWidth)
					{
						break;
					}
					int defaultWidth = A_0.ReadUInt16();
					this.struct8_1.SetDefaultValue((defaultWidth * 0x100) + 0x16d);
					this.HasDefaultColWidth = true;
					break;

				case 0x5d:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Obj)
					{
						break;
					}
					if ((A_0.AvailableBytes() > 6) && (A_0.PeekIntFromBuffer(0) == 0x15) && (A_0.PeekIntFromBuffer(2) == 0x12) && (A_0.PeekIntFromBuffer(4) == 15))
					{
						this.isSpecialSheet = true;
					}
					if (this.workbookSet.ReadObjects)
					{
						this.GetShapes().ReadObject(A_0);
					}
					break;

				case 0x5f:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.SaveRecalc)
					{
						break;
					}
					bool saveRecalc = A_0.ReadBool16();
					if (settings != null)
					{
						settings.Enabled = saveRecalc;
					}
					break;

				case 0x62:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.SheetExt)
					{
						break;
					}
					this.ReadTabColor(A_0);
					break;

				case 0x7d:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.ColInfo)
					{
						break;
					}
					A_0.EnsureAvailable(10);
					int columnFirst = A_0.PeekIntFromBuffer(0);
					int columnLast = A_0.PeekIntFromBuffer(2);
					int columnWidth = A_0.PeekIntFromBuffer(4);
					A_0.ReadNameReference(6);
					int columnOptions = A_0.PeekIntFromBuffer(8);
					if (columnFirst > nextColumn)
					{
						this.struct10_1.SetRange(nextColumn, columnFirst - 1, this.struct10_1.DefaultValue());
					}
					if (columnLast == 0x100)
					{
						this.struct10_1.SetDefaultValue(A_0.GetSink());
						columnLast = 0x3fff;
					}
					if (!SpreadsheetLimits.IsValidColumnSpan(columnFirst, columnLast))
					{
						A_0.OnEndOfData();
					}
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
					this.struct10_1.SetRange(columnFirst, columnLast, A_0.GetSink());
					if (columnWidth != 0)
					{
						this.struct8_1.SetRangeValue(columnFirst, columnLast, columnWidth);
					}
					else
					{
						columnFlags |= ColumnFlags.Hidden;
					}
					this.struct8_0.SetRangeValue(columnFirst, columnLast, (ushort) columnFlags);
					nextColumn = columnLast + 1;
					break;

				case 0x7e:
					if (A_0.RecordType() == BiffRecordWriter.RecordType2.Rk)
					{
						A_0.EnsureAvailable(10);
						A_0.ReadCellReference(0);
						if (((int) A_0.ReadRkValue(6)) == 0)
						{
							this.SetCellNumber(A_0.GetLength(), A_0.GetMark(), A_0.LastDouble, false);
						}
						else
						{
							this.SetCellError(A_0.GetLength(), A_0.GetMark(), SpreadsheetGear.ValueError.Num);
						}
					}
					else if ((A_0.RecordType() == BiffRecordWriter.RecordType2.Record087E) && (this.ProtectedRanges != null))
					{
						this.ProtectedRanges.method_32(A_0);
					}
					break;

				case 0x80:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Guts)
					{
						break;
					}
					this.OutlinePrefs.Read(A_0);
					break;

				case 0x81:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.WsBool)
					{
						break;
					}
					ushort sheetOptions = A_0.ReadUInt16();
					this.AutoPageBreaks = (sheetOptions & 1) != 0;
					this.TransitionEvaluation = (sheetOptions & 0x4000) != 0;
					this.TransitionEntry = (sheetOptions & 0x8000) != 0;
					this.OutlinePrefs.IsAutoStyle = (sheetOptions & CustomWidthFlag) != 0;
					this.OutlinePrefs.SummaryBelow = (sheetOptions & 0x40) != 0;
					this.OutlinePrefs.SummaryRight = (sheetOptions & 0x80) != 0;
					this.GetPageSetup().Draft2 = (sheetOptions & 0x100) != 0;
					this.OutlineSettings.SetShowOutlineSymbols((sheetOptions & 0x600) == 0x400);
					break;

				case 130:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.GridSet)
					{
						break;
					}
					this.GetPageSetup().GridLinesSet = A_0.ReadBool16();
					break;

				case 0x83:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.HCenter)
					{
						break;
					}
					this.GetPageSetup().CenterHorizontally2 = A_0.ReadBool16();
					break;

				case 0x84:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.VCenter)
					{
						break;
					}
					this.GetPageSetup().CenterVertically2 = A_0.ReadBool16();
					break;

				case 0x99:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.StandardWidth)
					{
						break;
					}
					ushort standardWidth = A_0.ReadUInt16();
					if (standardWidth != 0)
					{
						this.struct8_1.SetDefaultValue(standardWidth);
						this.HasDefaultColWidth = true;
					}
					else
					{
						this.struct8_0.SetDefaultValue(this.struct8_0.GetDefaultValue() | 8);
					}
					break;

				case 0x9b:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.FilterMode)
					{
						break;
					}
					this.IsRecalcPending = true;
					break;

				case 0x9d:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.AutoFilterInfo)
					{
						break;
					}
					int filterColumnCount = A_0.ReadUInt16();
					CellRange filterRange;
					FormulaNodes.CellReference3 filterName;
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
					if ((A_0.RecordType() == BiffRecordWriter.RecordType2.AutoFilter) && (this.ProtectedRanges != null))
					{
						this.ProtectedRanges.method_31(A_0);
					}
					break;

				case 160:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Scl)
					{
						break;
					}
					int zoomNumerator = A_0.ReadUInt16();
					int zoomDenominator = A_0.ReadUInt16();
					if (zoomDenominator != 0)
					{
						this.OutlineSettings.ZoomScale = (ushort) ((zoomNumerator * 100) / zoomDenominator);
					}
					break;

				case 0xa1:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.Setup)
					{
						break;
					}
					this.GetPageSetup().ReadPageSetup(A_0);
					break;

				case 170:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.UserSViewBegin)
					{
						break;
					}
					do
					{
						A_0.ReadRecordHeader();
					}
					while (A_0.RecordType() != BiffRecordWriter.RecordType2.UserSViewEnd);
					break;

				case 0xb0:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.CondFmt)
					{
						break;
					}
					this.ConditionalFormats.AddEntry(A_0);
					break;

				case 0xb2:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.DVal)
					{
						break;
					}
					this.DataValidations.ReadHeader(A_0);
					break;

				case 0xb6:
					if ((A_0.RecordType() != BiffRecordWriter.RecordType2.Txo) || !this.workbookSet.ReadObjects)
					{
						break;
					}
					this.GetShapes().ReadText(A_0);
					break;

				case 0xb8:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.HLink)
					{
						break;
					}
					hyperlinksPending = this.Hyperlinks2.ReadRecord(A_0);
					break;

				case 0xba:
					if ((A_0.RecordType() != BiffRecordWriter.RecordType2.CodeName) || !this.workbookSet.ReadVBA)
					{
						break;
					}
					A_0.ReadRangeOperand(ref this.codeName);
					break;

				case 0xbd:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.MulRk)
					{
						break;
					}
					A_0.EnsureAvailable(4);
					int rkRow = A_0.PeekIntFromBuffer(0);
					int rkColumn = A_0.PeekIntFromBuffer(2);
					int rkLastColumn = rkColumn + ((A_0.AvailableBytes() - 4) / 6) - 1;
					if (!SpreadsheetLimits.IsValidRowPosition(rkRow) || !SpreadsheetLimits.IsValidColumnSpan(rkColumn, rkLastColumn))
					{
						A_0.OnEndOfData();
					}
					int rkOffset = 4;
					while (rkColumn <= rkLastColumn)
					{
						A_0.ReadNameReference(rkOffset);
						this.SetCellStyle(rkRow, rkColumn, A_0.GetSink());
						if (((int) A_0.ReadRkValue(rkOffset + 2)) == 0)
						{
							this.SetCellNumber(rkRow, rkColumn, A_0.LastDouble, false);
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
					if (A_0.RecordType() == BiffRecordWriter.RecordType2.MulBlank)
					{
						A_0.EnsureAvailable(4);
						int blankRow = A_0.PeekIntFromBuffer(0);
						int blankColumn = A_0.PeekByteAt(2);
						int blankLastColumn = blankColumn + ((A_0.AvailableBytes() - 4) >> 1) - 2;
						int blankOffset = 4;
						while (blankColumn <= blankLastColumn)
						{
							A_0.ReadNameReference(blankOffset);
							this.SetCellStyle(blankRow, blankColumn, A_0.GetSink());
							blankColumn++;
							blankOffset += 2;
						}
					}
					else if (A_0.RecordType() == BiffRecordWriter.RecordType2.Dv)
					{
						this.DataValidations.ReadValidation(A_0);
					}
					break;

				case 0xd6:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.RString)
					{
						break;
					}
					A_0.EnsureAvailable(8);
					A_0.ReadCellReference(0);
					A_0.SkipBytes(6);
					A_0.ReadRangeOperand(ref A_0.textBuffer);
					CharBuffer text = new CharBuffer(ref A_0.textBuffer);
					int runCount = A_0.ReadUInt16();
					CharBuffer.TextRun[] runs = A_0.ReadCellRanges(ref runCount, text.Length());
					int stringIndex = parentWorkbook.GetVbaReaderState().GetOrAddIndex(ref text, runs);
					this.SetCellText(A_0.GetLength(), A_0.GetMark(), stringIndex);
					break;

				case 0xe5:
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.MergeCells)
					{
						break;
					}
					int mergedTotal = this.mergedAreaCount + A_0.ReadUInt16();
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
						int mergeFirstRow = A_0.ReadUInt16();
						int mergeLastRow = A_0.ReadUInt16();
						int mergeFirstColumn = A_0.ReadUInt16();
						int mergeLastColumn = A_0.ReadUInt16();
						if (!SpreadsheetLimits.IsValidRangeAddress(mergeFirstRow, mergeFirstColumn, mergeLastRow, mergeLastColumn))
						{
							A_0.OnEndOfData();
						}
						this.struct96_0[this.mergedAreaCount].SetBounds(mergeFirstRow, mergeFirstColumn, mergeLastRow, mergeLastColumn);
						this.mergedAreaCount++;
					}
					this.MarkMergeChanged();
					break;

				case 0xec:
					if ((A_0.RecordType() != BiffRecordWriter.RecordType2.MsoDrawing) || !this.workbookSet.ReadObjects)
					{
						break;
					}
					DrawingTypes.ShapeImpl.ShapeCollection.ShapeDataReader.Read(this.GetShapes(), A_0.PrimaryBuffer());
					break;

				case 0xed:
					if ((A_0.RecordType() != BiffRecordWriter.RecordType2.MsoDrawingSelection) || !this.workbookSet.ReadObjects)
					{
						break;
					}
					A_0.SkipBytes(8);
					int shapeCount = A_0.ReadInt32();
					A_0.SkipBytes(8);
					DrawingTypes.ShapeImpl.ShapeCollection shapeCollection = this.GetShapes();
					for (int shapeIndex = 0; shapeIndex < shapeCount; shapeIndex++)
					{
						int shapeId = A_0.ReadInt32();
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
					if (A_0.RecordType() != BiffRecordWriter.RecordType2.LabelSst)
					{
						break;
					}
					A_0.EnsureAvailable(10);
					A_0.ReadCellReference(0);
					uint sharedStringIndex = A_0.PeekUInt32(6);
					RunStore runStore = this.EnsureRowBlocks(A_0.GetMark())[A_0.GetMark()];
					runStore.SetInt(A_0.GetLength(), A_0.DispatchPending(runStore, sharedStringIndex, A_0.GetLength()), true);
					break;

				default:
					break;
			}
		}
		this.RefreshAutoFilterState();
		if (settings != null)
		{
			this.workbookSet.SetCalcSettings(settings);
		}
		if ((this.pageSetupState != null) && (this.pageSetupState.PrinterData != null) && (this.pageSetupState.PrinterData.Length == 0x2020))
		{
			this.pageSetupState.PrinterData = null;
		}
		if ((this.OutlineSettings.struct43_0.SplitColumn | this.OutlineSettings.struct43_0.SplitRow) == 0)
		{
			this.OutlineSettings.enum139_0 &= (ColumnOutline.RowFlags) 0xfff7;
		}
		for (int i = 0; i < this.struct8_1.SegmentCount(); i++)
		{
			RangeMap2.Segment segment = this.struct8_1.GetSegments()[i];
			if (segment.GetValue() != this.struct8_1.GetDefaultValue())
			{
				this.struct8_0.ApplyMask(segment.GetStart(), segment.GetEnd(), 0xffdf, CustomWidthFlag);
			}
		}
		IsWritingSheet = false;
	}
}
