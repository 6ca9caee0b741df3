/*
 * Nested helpers for Worksheet2: a routine that computes successive fill-series values, small
 * callback and validation wrappers, and a set of handlers that read worksheet XML one element or
 * attribute at a time. The dispatcher classes switch on the reader's current local name and pass
 * each known child to a Worksheet2 reader method, skip it whole, or report an error. Each handler
 * holds its Reader and Worksheet in public fields, which must be set before its method runs. Some
 * handlers also carry state across calls (viewCount, nextColumn, hasDefaultColWidth and the row
 * and column flags), so one instance has to serve every sibling node of a parent. ComputeValue
 * advances stepCount or stepValue on every call, so repeated calls walk the series in order.
 */
using System;
using SpreadsheetGear;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
    // Embedded types
    private partial struct SeriesFiller
    {
        // Embedded types
        private partial class FillSeries2
        {
            // Fields
            private CharBuffer struct98_0 = CharBuffer.Empty;

            // Methods
            private double ComputeValue()
            {
                // Returns the next series value, or NaN when the result is not finite or no valid
                // monthly serial can be formed. The workbook's Date1904 setting is read once and
                // passed to the date checks and conversions.
                Workbook2 workbook = Owner.parentWorkbook;
                bool date1904 = workbook.Date1904;
                double value;
                // Every path through the body ends in break or return, so the loop runs exactly
                // once. Each break falls through to the final return of value.
                while (true)
                {
                    if (_kind == SeriesKind.Weekdays)
                    {
                        // stepCount is incremented before use, so the first call yields one step
                        // and not the seed. Worked example for a non-negative count: with
                        // stepValue 1, dayOffset 4 and startOffset 0, value is 1, weeks is 0, and
                        // value becomes 5. That carries into weeks 1 and value 0, so the serial is
                        // 7 plus the seed's fraction minus serialEpochOffset.
                        value = ++stepCount * stepValue;
                        if (value >= 0.0)
                        {
                            // value is split into whole five-day blocks and a remainder. Each
                            // block then becomes seven serial days at the weeks * 7.0 step.
                            double weeks = Math.Floor(value / 5.0);
                            value = (value - (weeks * 5.0)) + dayOffset;
                            weeks += startOffset;
                            if (value >= 5.0)
                            {
                                weeks += 1.0;
                                value -= 5.0;
                            }
                            // The fractional part of seedValue is added back, so every result
                            // keeps the seed's fraction.
                            value = (((weeks * 7.0) + value) + (seedValue - Math.Floor(seedValue))) - serialEpochOffset;
                            // Weekday results leave the loop here, so they never reach the
                            // IsFinite check, the monthly branch or the time adjustment below.
                            break;
                        }
                        // Negative counts are mirrored to a positive count and then subtracted
                        // from startOffset. Worked example: value -1 with dayOffset 0 gives
                        // weeksBack 0 and a remainder of -1. The remainder is below zero, so one
                        // week is borrowed: weeksBack becomes startOffset - 1 and the remainder
                        // becomes 4.
                        value = -value;
                        double weeksBack = Math.Floor(value / 5.0);
                        value = -(value - (weeksBack * 5.0)) + dayOffset;
                        weeksBack = startOffset - weeksBack;
                        if (value < 0.0)
                        {
                            weeksBack -= 1.0;
                            value += 5.0;
                        }
                        value = (((weeksBack * 7.0) + value) + (seedValue - Math.Floor(seedValue))) - serialEpochOffset;
                        break;
                    }
                    else
                    {
                        // Additive case: seed 10 with stepValue 2 gives 12, 14, 16 on successive
                        // calls.
                        if (_autoFill.SeriesType != DataSeriesType.Growth)
                        {
                            int step = ++stepCount;
                            value = step * stepValue + seedValue;
                        }
                        else
                        {
                            // Growth case: stepValue acts as the running multiplier and stepCount
                            // is not touched. Seed 3 with stepValue 2 and growthFactor 2 gives 6,
                            // then 12, then 24, as stepValue doubles after each use.
                            value = seedValue * stepValue;
                            stepValue *= growthFactor;
                        }
                    }
                    // A non-finite result becomes NaN before any monthly or time handling is
                    // applied.
                    if (!MathHelper.IsFinite(ref value))
                    {
                        return double.NaN;
                    }
                    if (_kind == SeriesKind.Monthly)
                    {
                        // In the Monthly kind, value is treated as a count of months. Worked
                        // example: 25 rounds to months 25, so month is 1 (zero-based) and year is
                        // 2, and ToSerial receives month 2. A value that fails IsValidSerial goes
                        // straight to the NaN return.
                        if (DateHelper.IsValidSerial(value, date1904))
                        {
                            // The day is at least 1 whatever Day returns.
                            int day = Math.Max(_dateTime.Day(), 1);
                            // Math.Round sends halves to the even integer, so 24.5 gives 24 and
                            // 25.5 gives 26.
                            int months = (int)Math.Round(value);
                            int month = months % 12;
                            int year = months / 12;
                            if (endOfMonth)
                            {
                                day = DateHelper.DaysInMonth(month, year);
                            }
                            int serial = DateHelper.ToSerial(year, month + 1, day, date1904, true);
                            // A negative serial from ToSerial leads to retries with a smaller day,
                            // stopping at 28. A day of 31 is tried as 30, 29 and then 28. If the
                            // serial is still negative, the method returns NaN.
                            while (serial < 0 && day > 28)
                            {
                                day--;
                                serial = DateHelper.ToSerial(year, month + 1, day, date1904, true);
                            }
                            if (serial >= 0)
                            {
                                // Only a non-negative serial is accepted; baseOffset is added to
                                // it.
                                value = serial + baseOffset;
                                break;
                            }
                        }
                        return double.NaN;
                    }
                    // Results for other sources go through RoundSignificant and skip the time adjustment
                    // below.
                    if (!sourceCell.StartsWithNumberOrLiteral())
                    {
                        return MathHelper.RoundSignificant(value);
                    }
                    // This branch only runs when the source starts with a number or literal. A
                    // negative result is moved up by one whole unit only when the first source
                    // value has a time and stepValue equals this exact constant. Any other step
                    // leaves the value unchanged.
                    if (value < 0.0 && sourceCell.FirstHasTime() && stepValue == -5.0 / 120.0)
                    {
                        value += 1.0;
                    }
                    break;
                }
                return value;
            }

            // Nested Types
            private enum SeriesKind : byte
            {
                /// <summary>
                /// ComputeValue checks only Weekdays and Monthly. Every other kind takes the
                /// general path, where Growth versus additive stepping is chosen by
                /// _autoFill.SeriesType rather than by this enum.
                /// </summary>
                Linear,
                Geometric,
                Monthly,
                Weekdays,
                Yearly,
                Quarterly,
                Custom,
            }

            private enum CaseMode : byte
            {
                Nearest,
                Up,
                Down,
                Truncate,
            }
        }

        // Nested Types
        internal enum FillDirection
        {
            FillDown,
            FillRight,
            FillUp,
            FillLeft,
        }
    }
    /// <summary>
    /// Invoke converts the address to a CellRecord with an explicit cast and refreshes SortKey from
    /// it with SetLayout. It then hands that same SortKey object to the callback on every call.
    /// </summary>
    private sealed class CallbackInvoker
    {
        // Fields
        public CallbackHolder Callback;
        public CellSortKey SortKey;

        // Methods
        internal void Invoke(CellAddress address)
        {
            CellRecord record = (CellRecord)address;
            SortKey.SetLayout(record);
            // Callback and its OnProcess delegate must be set before Invoke runs. Invoking a null
            // delegate throws NullReferenceException.
            Callback.OnProcess(SortKey);
        }
    }
    private sealed class CallbackHolder
    {
        // Fields
        public Action<CellSortKey> OnProcess;
    }
    /// <summary>
    /// Validate throws InvalidOperationException only when the slot has dependents and its node's
    /// bounds fall outside the rectangle in the four fields. Slots without dependents always pass.
    /// </summary>
    private sealed class ArrayFormulaValidator
    {
        // Fields
        public int FirstRow;
        public int FirstColumn;
        public int LastRow;
        public int LastColumn;

        // Methods
        internal void Validate(WorkbookContext context, ref ResultSlot slot)
        {
            // The four bound fields must be filled in before Validate is called, because
            // IsWithinBounds reads them directly.
            if (slot.HasDependents(context))
            {
                if (!slot.GetNode(context).GetBounds().IsWithinBounds(FirstRow, FirstColumn, LastRow, LastColumn))
                {
                    throw new InvalidOperationException("Operation is not valid for a partial array formula or data table.");
                }
            }
        }
    }
    /// <summary>
    /// Dispatcher for one child element, with a shorter list of known names than
    /// WorksheetElementDispatcher. Reader must be positioned on the child when Process runs.
    /// </summary>
    private sealed class SheetElementDispatcher
    {
        // Fields
        public ElementReader Reader;
        public Worksheet2 Worksheet;

        // Methods
        internal void Process()
        {
            string name = Reader.GetLocalName();
            // Children handed to SkipElement are passed over whole. Any name not listed here goes to
            // ReportError, so a child that should be tolerated needs its own case.
            switch (name)
            {
                case "sheetProtection":
                    Worksheet.ReadPageSetUpSection(Reader);
                    return;
                case "picture":
                case "extLst":
                case "legacyDrawingHF":
                case "customSheetViews":
                case "webPublishItems":
                case "legacyDrawing":
                    Reader.SkipElement();
                    return;
                case "sheetPr":
                    Worksheet.ReadSheetPrChildren(Reader);
                    return;
                case "headerFooter":
                    // headerFooter and pageSetup both go through GetOrCreateCommentStore, so the
                    // store is created on first use and shared by later elements.
                    Worksheet.GetOrCreateCommentStore().LoadHeaderFooter(Reader);
                    return;
                case "pageMargins":
                    Worksheet.ReadPageMargins(Reader);
                    return;
                case "drawing":
                    Worksheet.ReadPrintSetup(Reader);
                    return;
                case "sheetViews":
                    Worksheet.ReadSheetViewSection(Reader);
                    return;
                case "pageSetup":
                    Worksheet.GetOrCreateCommentStore().LoadAttributes(Reader);
                    return;
                default:
                    Reader.ReportError();
                    return;
            }
        }
    }
    /// <summary>
    /// Dispatcher for each child of the worksheet root. The FormatFlags bits are turned into bool
    /// arguments for the readers that need them. Names not listed in the switch go to ReportError.
    /// </summary>
    private sealed class WorksheetElementDispatcher
    {
        // Fields
        public ElementReader Reader;
        public Workbook2.FormatFlags2 FormatFlags;
        public Worksheet2 Worksheet;

        // Methods
        internal void Process()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "autoFilter":
                    // When WorkbookContext.Licensed is false, the autoFilter element is skipped
                    // whole and nothing from it is read.
                    if (WorkbookContext.Licensed)
                    {
                        Worksheet.ReadProtectionSection(Reader);
                        return;
                    }
                    Reader.SkipElement();
                    return;
                case "tableParts":
                case "extLst":
                case "protectedRanges":
                case "sortState":
                case "picture":
                case "smartTags":
                case "customSheetViews":
                case "ignoredErrors":
                case "dataConsolidate":
                case "oleObjects":
                case "legacyDrawingHF":
                case "scenarios":
                case "cellWatches":
                case "webPublishItems":
                case "customProperties":
                case "sheetCalcPr":
                case "controls":
                case "phoneticPr":
                    Reader.SkipElement();
                    return;
                case "legacyDrawing":
                    // The notes of the legacy drawing are the comments of the comments part.
                    CommentsPart.Read(Worksheet, Reader);
                    // CommentsPart.Read runs first, and SkipElement then consumes the
                    // legacyDrawing element itself.
                    Reader.SkipElement();
                    return;
                case "sheetProtection":
                    Worksheet.ReadSheetProtection(Reader);
                    return;
                case "sheetData":
                    // An empty sheetData returns before ReadSheetData, so method_25 only runs
                    // after a sheetData element that has content.
                    if (Reader.GetReader().IsEmptyElement)
                    {
                        return;
                    }
                    // Only the Spreadsheet bit of FormatFlags is tested here.
                    // conditionalFormatting and dataValidations test the Version4 bit instead.
                    Worksheet.ReadSheetData(Reader, (FormatFlags & Workbook2.FormatFlags2.Spreadsheet) != 0);
                    Worksheet.method_25();
                    return;
                case "printOptions":
                    Worksheet.GetOrCreateCommentStore().LoadOptions(Reader);
                    return;
                case "dimension":
                    Worksheet.ReadDimension(Reader);
                    return;
                case "colBreaks":
                    // colBreaks and rowBreaks go to two different ReadXml targets, passing false
                    // and true respectively.
                    Worksheet.FirstPageHeaderFooter.ReadXml(Reader, false);
                    return;
                case "mergeCells":
                    Worksheet.ReadMergeCells(Reader);
                    return;
                case "sheetFormatPr":
                    Worksheet.ReadRowColumnFlags(Reader);
                    return;
                case "conditionalFormatting":
                    Worksheet.ConditionalFormats.AddEntry(Reader, (FormatFlags & Workbook2.FormatFlags2.Version4) != 0);
                    return;
                case "sheetPr":
                    Worksheet.ReadPageSetUpPr(Reader);
                    return;
                case "drawing":
                    Worksheet.ReadPrintSetup(Reader);
                    return;
                case "headerFooter":
                    Worksheet.GetOrCreateCommentStore().LoadHeaderFooter(Reader);
                    return;
                case "pageSetup":
                    Worksheet.GetOrCreateCommentStore().LoadAttributes(Reader);
                    return;
                case "pageMargins":
                    Worksheet.ReadPageMargins(Reader);
                    return;
                case "hyperlinks":
                    Worksheet.Hyperlinks2.ReadXml(Reader);
                    return;
                case "cols":
                    Worksheet.ReadCols(Reader);
                    return;
                case "dataValidations":
                    Worksheet.DataValidations.ReadDrawingItems(Reader, (FormatFlags & Workbook2.FormatFlags2.Version4) != 0);
                    return;
                case "sheetViews":
                    Worksheet.ReadSheetViews(Reader);
                    return;
                case "rowBreaks":
                    Worksheet.EvenOddHeaderFooter.ReadXml(Reader, true);
                    return;
                default:
                    Reader.ReportError();
                    return;
            }
        }
    }
    /// <summary>
    /// Reads attributes and children of a publish-related element, one per call, by local name.
    /// </summary>
    private sealed class PublishPropertiesHandler
    {
        // Fields
        public ElementReader Reader;
        public Worksheet2 Worksheet;

        // Methods
        internal void ReadPublishInfo()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "published":
                    break;
                case "codeName":
                    // codeName is stored only when workbookSet.ReadVBA is set. Otherwise the case
                    // breaks without reading the value.
                    if (Worksheet.workbookSet.ReadVBA)
                    {
                        Worksheet.codeName.SetText(Reader.ReadString());
                    }
                    break;
                default:
                    Reader.SkipAttribute();
                    break;
            }
        }

        /// <summary>
        /// Only a tabColor child is read, through ReadColor(false, false). Every other child is
        /// skipped whole.
        /// </summary>
        internal void ReadTabColor()
        {
            string name = Reader.GetLocalName();
            if (name == "tabColor")
            {
                Worksheet.tabColor = Reader.ReadColor(false, false);
                return;
            }
            Reader.SkipElement();
        }
    }
    /// <summary>
    /// Attributes are handled in document order and each write replaces the previous one. For
    /// example, password followed by content="0" leaves the sheet unprotected but keeps the hash.
    /// </summary>
    private sealed class SheetProtectionHandler
    {
        // Fields
        public Worksheet2 Worksheet;
        public ElementReader Reader;

        // Methods
        internal void ReadProtection()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "password":
                    Worksheet.IsProtected = true;
                    // ParseHexUshort turns the password attribute's hex text into the stored
                    // ushort hash.
                    Worksheet.ProtectionPasswordHash = ElementReader.ParseHexUshort(Reader.ReadString());
                    break;
                case "content":
                    Worksheet.IsProtected = Reader.ReadBool();
                    break;
                case "objects":
                    break;
                default:
                    Reader.SkipAttribute();
                    break;
            }
        }
    }
    /// <summary>
    /// ReadSheetPrChild handles attributes, using SkipAttribute by default. ReadSheetPrElement
    /// handles child elements, using SkipElement by default.
    /// </summary>
    private sealed class SheetPropertiesHandler
    {
        // Fields
        public ElementReader Reader;
        public Worksheet2 Worksheet;

        // Methods
        internal void ReadSheetPrChild()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                // These attributes break without a read call and store nothing.
                case "syncRef":
                case "syncHorizontal":
                case "filterMode":
                case "published":
                case "syncVertical":
                case "enableFormatConditionsCalculation":
                    break;
                case "transitionEntry":
                    Worksheet.TransitionEntry = Reader.ReadBool();
                    break;
                case "transitionEvaluation":
                    Worksheet.TransitionEvaluation = Reader.ReadBool();
                    break;
                case "codeName":
                    if (Worksheet.workbookSet.ReadVBA)
                    {
                        Worksheet.codeName.SetText(Reader.ReadString());
                    }
                    break;
                default:
                    Reader.SkipAttribute();
                    break;
            }
        }

        /// <summary>
        /// tabColor is read the same way as in PublishPropertiesHandler.ReadTabColor. outlinePr and
        /// pageSetUpPr are handed on to their section readers.
        /// </summary>
        internal void ReadSheetPrElement()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "tabColor":
                    Worksheet.tabColor = Reader.ReadColor(false, false);
                    break;
                case "outlinePr":
                    Worksheet.ReadOutlineSection(Reader);
                    break;
                case "pageSetUpPr":
                    Worksheet.ReadPageSetUpPrSection(Reader);
                    break;
                default:
                    Reader.SkipElement();
                    break;
            }
        }
    }
    /// <summary>
    /// Reads pageSetUpPr attributes. fitToPage is written to the store from
    /// GetOrCreateCommentStore, while autoPageBreaks is written to the worksheet.
    /// </summary>
    private sealed class PageSetupPropertiesHandler
    {
        // Fields
        public ElementReader Reader;
        public Worksheet2 Worksheet;

        // Methods
        internal void ReadPageSetupProperties()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "autoPageBreaks":
                    Worksheet.AutoPageBreaks = Reader.ReadBool();
                    break;
                case "fitToPage":
                    Worksheet.GetOrCreateCommentStore().Draft2 = Reader.ReadBool();
                    break;
                default:
                    Reader.SkipAttribute();
                    break;
            }
        }
    }
    /// <summary>
    /// Reads outlinePr attributes. Three of them become OutlinePrefs properties, and
    /// showOutlineSymbols goes through an OutlineSettings method.
    /// </summary>
    private sealed class OutlinePropertiesHandler
    {
        // Fields
        public ElementReader Reader;
        public Worksheet2 Worksheet;

        // Methods
        internal void ReadOutlineProperties()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "applyStyles":
                    Worksheet.OutlinePrefs.IsAutoStyle = Reader.ReadBool();
                    break;
                case "summaryBelow":
                    Worksheet.OutlinePrefs.SummaryBelow = Reader.ReadBool();
                    break;
                case "summaryRight":
                    Worksheet.OutlinePrefs.SummaryRight = Reader.ReadBool();
                    break;
                case "showOutlineSymbols":
                    Worksheet.OutlineSettings.SetShowOutlineSymbols(Reader.ReadBool());
                    break;
                default:
                    Reader.SkipAttribute();
                    break;
            }
        }
    }
    /// <summary>
    /// As in SheetProtectionHandler, sheet and password both write IsProtected and the later
    /// attribute wins. sheet="0" after password clears protection, while password after sheet="0"
    /// sets it again.
    /// </summary>
    private sealed class ProtectionFlagsHandler
    {
        // Fields
        public ElementReader Reader;
        public Worksheet2 Worksheet;

        // Methods
        internal void ReadProtectionFlags()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "sheet":
                    Worksheet.IsProtected = Reader.ReadBool();
                    break;
                case "password":
                    Worksheet.IsProtected = true;
                    Worksheet.ProtectionPasswordHash = ElementReader.ParseHexUshort(Reader.ReadString());
                    break;
                case "selectLockedCells":
                case "formatCells":
                case "autoFilter":
                case "sort":
                case "deleteRows":
                case "insertHyperlinks":
                case "saltValue":
                case "selectUnlockedCells":
                case "scenarios":
                case "insertColumns":
                case "objects":
                case "spinCount":
                case "formatColumns":
                case "formatRows":
                case "algorithmName":
                case "pivotTables":
                case "deleteColumns":
                case "hashValue":
                case "insertRows":
                    // These attributes are consumed with SkipAttribute and nothing from them is
                    // stored.
                    Reader.SkipAttribute();
                    break;
                default:
                    Reader.SkipAttribute();
                    break;
            }
        }
    }
    /// <summary>
    /// The ref attribute builds a new ArrayFormulaLoader over the parsed range, replacing whatever
    /// ProtectedRanges held before.
    /// </summary>
    private sealed class AutoFilterHandler
    {
        // Fields
        public ElementReader Reader;
        public Worksheet2 Worksheet;

        // Methods
        internal void ReadAutoFilterRef()
        {
            string name = Reader.GetLocalName();
            if (name == "ref")
            {
                CellRange range;
                Reader.ReadCellRef(out range);
                Worksheet.ProtectedRanges = new ArrayFormulaLoader(Worksheet, range);
                return;
            }
            Reader.SkipAttribute();
        }

        /// <summary>
        /// filterColumn calls into ProtectedRanges, so it depends on ReadAutoFilterRef having
        /// already set that field from a ref attribute.
        /// </summary>
        internal void ReadAutoFilterChild()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "filterColumn":
                    Worksheet.ProtectedRanges.method_34(Reader);
                    break;
                case "sortState":
                case "extLst":
                    Reader.SkipElement();
                    break;
                default:
                    Reader.SkipElement();
                    break;
            }
        }
    }
    /// <summary>
    /// Each attribute is read with ReadDouble and stored without scaling into the shared store from
    /// GetOrCreateCommentStore.
    /// </summary>
    private sealed class PageMarginsHandler
    {
        // Fields
        public ElementReader Reader;
        public Worksheet2 Worksheet;

        // Methods
        internal void ReadPageMarginValue()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "left":
                    Worksheet.GetOrCreateCommentStore().LeftMargin2 = Reader.ReadDouble();
                    break;
                case "right":
                    Worksheet.GetOrCreateCommentStore().RightMargin2 = Reader.ReadDouble();
                    break;
                case "top":
                    Worksheet.GetOrCreateCommentStore().PrintAreaMargin = Reader.ReadDouble();
                    break;
                case "bottom":
                    Worksheet.GetOrCreateCommentStore().HeaderMargin2 = Reader.ReadDouble();
                    break;
                case "header":
                    Worksheet.GetOrCreateCommentStore().TopMargin2 = Reader.ReadDouble();
                    break;
                case "footer":
                    Worksheet.GetOrCreateCommentStore().BottomMargin2 = Reader.ReadDouble();
                    break;
                default:
                    Reader.SkipAttribute();
                    break;
            }
        }
    }
    private sealed class ControlsHandler
    {
        // Fields
        public ElementReader Reader;
        public Worksheet2 Worksheet;

        // Methods
        internal void ReadControl()
        {
            // The id text is read whether or not workbookSet.ReadObjects is set, so the attribute
            // is consumed either way. The related part is opened only when objects are being read.
            if (Reader.GetLocalName() == "id")
            {
                string id = Reader.ReadString();
                if (Worksheet.workbookSet.ReadObjects)
                {
                    // The related reader is disposed by the using block once DrawingPart.Read
                    // returns or throws.
                    using (ElementReader related = Reader.OpenRelatedPart(id))
                    {
                        DrawingTypes.ShapeImpl.ShapeCollection.DrawingPart.Read(Worksheet.GetShapes(), related);
                    }
                }
            }
            else
            {
                Reader.SkipAttribute();
            }
        }
    }
    private sealed class SheetViewsHandler
    {
        // Fields
        public ElementReader Reader;
        /// <summary>
        /// Counts the sheetView elements attached so far. It lives across calls on the same
        /// instance and starts at zero.
        /// </summary>
        public int viewCount;
        public Worksheet2 Worksheet;

        // Methods
        internal void ReadSheetViewsChild()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "sheetView":
                    // Only the first sheetView is attached to OutlineSettings. viewCount then
                    // stays at 1, so every later sheetView is skipped.
                    if (viewCount == 0)
                    {
                        Worksheet.OutlineSettings.AttachHandlers(Reader);
                        viewCount++;
                        return;
                    }
                    Reader.SkipElement();
                    return;
                case "extLst":
                    Reader.SkipElement();
                    return;
                default:
                    Reader.SkipElement();
                    return;
            }
        }
    }
    /// <summary>
    /// Reads sheetFormatPr attributes one per call. Row and column flags build up in the fields for
    /// the caller to collect afterward.
    /// </summary>
    private sealed class SheetFormatHandler
    {
        // Fields
        public ElementReader Reader;
        /// <summary>
        /// When defaultColWidth has already been applied, this flag makes a later baseColWidth do
        /// nothing. If baseColWidth comes first, a later defaultColWidth overwrites its value.
        /// </summary>
        public bool hasDefaultColWidth;
        public Worksheet2 Worksheet;
        public ColumnFlags columnFlags;
        public RowFlags rowFlags;

        // Methods
        internal void ReadFormatAttribute()
        {
            string name = Reader.GetLocalName();
            switch (name)
            {
                case "zeroHeight":
                    rowFlags |= RowFlags.Hidden;
                    return;
                case "outlineLevelCol":
                    // The outline level is read with the range 0 to 7 but not stored. Only the
                    // matching rows or columns are marked dirty.
                    Reader.ReadInt(0, 7);
                    Worksheet.OutlinePrefs.MarkColumnsDirty();
                    return;
                case "baseColWidth":
                    if (hasDefaultColWidth)
                    {
                        return;
                    }
                    // Worked example: baseColWidth 8 gives (8 + 1.42578125) * 256 = 2413.0, which
                    // is stored as 2413.
                    Worksheet.columnWidths.SetDefaultValue((int)Math.Round((Reader.ReadDouble() + 1.42578125) * 256.0));
                    Worksheet.HasDefaultColWidth = true;
                    return;
                case "outlineLevelRow":
                    Reader.ReadInt(0, 7);
                    Worksheet.OutlinePrefs.MarkRowsDirty();
                    return;
                case "defaultRowHeight":
                    // Heights are kept scaled by 20, so 15 gives 300. Math.Round sends halves to
                    // the even integer. A height that rounds to 0 sets Hidden and leaves the
                    // default height unchanged.
                    int height = (int)Math.Round(Reader.ReadDouble() * 20.0);
                    if (height != 0)
                    {
                        Worksheet.rowHeights.SetDefaultValue(height);
                        return;
                    }
                    rowFlags |= RowFlags.Hidden;
                    return;
                case "thickTop":
                    // For thickTop, thickBottom, customHeight and zeroHeight, the attribute's
                    // presence sets the flag; its value is not read here.
                    rowFlags |= RowFlags.ThickTop;
                    return;
                case "defaultColWidth":
                    // Widths are kept scaled by 256, so 9.140625 gives 2340. A width that rounds
                    // to 0 sets the Hidden column flag and leaves the default width unchanged.
                    int width = (int)Math.Round(Reader.ReadDouble() * 256.0);
                    if (width != 0)
                    {
                        Worksheet.columnWidths.SetDefaultValue(width);
                        Worksheet.HasDefaultColWidth = true;
                        hasDefaultColWidth = true;
                        return;
                    }
                    columnFlags |= ColumnFlags.Hidden;
                    return;
                case "thickBottom":
                    rowFlags |= RowFlags.ThickBottom;
                    return;
                case "customHeight":
                    rowFlags |= RowFlags.CustomHeight;
                    return;
                default:
                    Reader.SkipAttribute();
                    return;
            }
        }
    }
    private sealed class ColumnsHandler
    {
        // Fields
        public ElementReader Reader;
        public Worksheet2 Worksheet;
        /// <summary>
        /// Tracks the column after the last col element processed. It persists across calls so that
        /// gaps between elements can be found.
        /// </summary>
        public int nextColumn;

        // Methods
        internal void ReadColumns()
        {
            if (Reader.GetLocalName() == "col")
            {
                // The parser starts MinColumn, MaxColumn and Width at -1 and Flags and Style at 0.
                // ReadAttributes then invokes its ReadAttribute callback for each attribute.
                ColumnAttributeParser parser = new ColumnAttributeParser();
                parser.Context = this;
                parser.MinColumn = -1;
                parser.MaxColumn = -1;
                parser.Width = -1;
                parser.Flags = 0;
                parser.Style = 0;
                Reader.ReadAttributes(new ReaderCallback(parser.ReadAttribute));
                // The column range is validated only after all attributes have been read.
                SpreadsheetLimits.ValidateColumnRange(parser.MinColumn, parser.MaxColumn);
                // Width 0 becomes the Hidden flag and Width -1, so the width step further down
                // stores nothing for this element.
                if (parser.Width == 0)
                {
                    parser.Flags = parser.Flags | ColumnFlags.Hidden;
                    parser.Width = -1;
                }
                // The Style index is resolved to a CellFormat2 through the reader's export context
                // before any format map writes.
                CellFormat2 format = Reader.Context.exportContext.Items739A.method_0(parser.Style);
                // Columns skipped between the previous col element and this one get the default
                // format from DefaultValue. Only gaps ahead of nextColumn are filled, so an element
                // starting at or before nextColumn fills nothing.
                if (parser.MinColumn > nextColumn)
                {
                    Worksheet.columnFormatMap.SetRange(nextColumn, parser.MinColumn - 1, Worksheet.columnFormatMap.DefaultValue());
                }
                // A range ending at column 16383 sets the format through SetDefaultValue instead of a
                // ranged SetRange call.
                if (parser.MaxColumn == SpreadsheetLimits.MaxColumnIndex)
                {
                    Worksheet.columnFormatMap.SetDefaultValue(format);
                }
                else
                {
                    Worksheet.columnFormatMap.SetRange(parser.MinColumn, parser.MaxColumn, format);
                }
                // A width equal to the default from GetDefaultValue is not stored per column.
                if (parser.Width > 0 && parser.Width != Worksheet.columnWidths.GetDefaultValue())
                {
                    // Only a positive width is stored per column, which also excludes the -1 left
                    // when no width was given.
                    Worksheet.columnWidths.SetRangeValue(parser.MinColumn, parser.MaxColumn, parser.Width);
                }
                // Flags are stored only when they differ from the value returned by ColumnFlags2.
                if (parser.Flags != Worksheet.ColumnFlags2())
                {
                    Worksheet.columnFlagMap.SetRangeValue(parser.MinColumn, parser.MaxColumn, (ushort)parser.Flags);
                }
                // Worked example: elements covering 1 to 3 and then 6 to 6 set nextColumn to 4
                // after the first. The second element then fills 4 to 5 with the default format
                // before setting 6.
                nextColumn = parser.MaxColumn + 1;
                return;
            }
            Reader.SkipElement();
        }
    }
    private sealed partial class ColumnAttributeParser
    {
        // Fields
        public int MinColumn;
        /// <summary>
        /// These fields are read back by ColumnsHandler.ReadColumns after ReadAttributes returns.
        /// Context points to the handler that created the parser.
        /// </summary>
        public int MaxColumn;
        public int Width;
        public ColumnFlags Flags;
        public int Style;
        public ColumnsHandler Context;
    }
}
