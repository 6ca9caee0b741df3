using SpreadsheetGear;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

/// <summary>
/// The only IDataSeriesSink member implemented here is imethod_3, which routes a node to
/// ReplaceFormula.
/// </summary>
internal class ChartSeriesReference
    : FormulaNodes.IDataSeriesSink
{
    /// <summary>
    /// Services the owning object provides. The series asks for its adapter, linked text, plot
    /// options and sibling series here instead of holding them itself.
    /// </summary>
    internal interface ISeriesHost
    {
        /// <summary>
        /// Returns the ChartAdapter that WorkbookContext wraps, so FormulaContext, WorksheetOf,
        /// FormulaOptions and Sheet all reach the workbook through this call.
        /// </summary>
        [SpecialName]
        ChartAdapter UseLegacyLayout();
        /// <summary>
        /// Returns the linked text that WriteBinary writes for a User series that has no formula
        /// while HasLinkedText is true.
        /// </summary>
        [SpecialName]
        string IsLayoutLoaded();
        [SpecialName]
        void SetLinkedText(string text);
        /// <summary>
        /// GetValuesReference calls this with Source.File, and that series' point count sizes
        /// generated sequences and the Web Draft check.
        /// </summary>
        ChartSeriesReference GetSeries(Source source);

        /// <summary>
        /// Fills renderFlags and chartKind at the start of every UpdateData.
        /// </summary>
        void GetPlotOptions(Source source, out Permissions flags, out Density kind);
        /// <summary>
        /// Consulted only for Clipboard series with no formula, both in NeedsDefaultRefresh and in
        /// UpdateData's choice to keep, fill or clear the points.
        /// </summary>
        bool UsesDefaultValues(Source source);
        bool HasLinkedText(Source source);
    }
    #region Instance data fields
    private readonly ISeriesHost host;
    private readonly Source source;
    /// <summary>
    /// ReadFormula and SetFormula set Stage.Approved for a constant formula and Stage.Review
    /// otherwise. ClearToEmptyLiteral sets Stage.Draft, which makes a Web series without a formula
    /// use a generated sequence. ReadBinary casts the stored byte directly.
    /// </summary>
    private Stage valueKind;
    /// <summary>
    /// Anchor.Window marks text data (strRef, strLit, multi-level, SetText) and Anchor.Page marks
    /// numeric data. For Unlocked output, WriteData uses it to choose between a string reference
    /// and numRef.
    /// </summary>
    private Anchor dataMode;
    private Density chartKind;
    /// <summary>
    /// Last flags returned by host.GetPlotOptions. Permissions.Admin among them decides in
    /// ComputeSeriesData whether cachedValue exists.
    /// </summary>
    private Permissions renderFlags;
    /// <summary>
    /// Assigned from seriesData.ContentFlags() only for Web series with Low or High chart kinds.
    /// Bits.Second there switches the series to text mode.
    /// </summary>
    private Bits styleFlags;
    /// <summary>
    /// Null means the format follows the source. ReadRangeFormula stores null for sourceLinked, and
    /// WriteNumberFormat writes sourceLinked true when this is null.
    /// </summary>
    private NumberFormat2 numberFormat;
    /// <summary>
    /// Nodes stored here get AddRef, and ReleaseFormula passes the current node to vmethod_49
    /// before clearing it.
    /// </summary>
    private FormulaNodes.FormulaNode formula;
    /// <summary>
    /// An extra point beyond seriesData that TotalPointCount counts. Only ComputeSeriesData creates
    /// it, when Permissions.Admin is set, and it is dropped together with the series data.
    /// </summary>
    private FormulaNodes.ResultSink cachedValue;
    private RangeArea.AreaCollection seriesData;
    /// <summary>
    /// Null means no literal, which is not the same as empty. HasLiteralText and the Partial branch
    /// of WriteData test for null, and SetCachedText stores "" in place of null.
    /// </summary>
    private string literalText;
    /// <summary>
    /// Context version and engine calc id seen at the last refresh. ResetCounters zeroes both, so
    /// the next RefreshSeriesCache compares against 0.
    /// </summary>
    private long lastVersion;
    private int lastCalcId;
    /// <summary>
    /// True after UpdateData when it produced points, had a non-constant formula, or had no formula
    /// at all.
    /// </summary>
    private bool populated;
    /// <summary>
    /// Set by SetFormula so that NeedsRefresh forces the next RefreshSeriesCache to re-evaluate,
    /// and cleared by that refresh.
    /// </summary>
    private bool formulaChanged;
    #endregion
    #region Instance methods
    [SpecialName]
    internal Density ChartKind()
    {
        return chartKind;
    }

    [SpecialName]
    internal Bits StyleFlags()
    {
        return styleFlags;
    }

    [SpecialName]
    internal ChartAdapter WorkbookContext()
    {
        return host.UseLegacyLayout();
    }

    [SpecialName]
    internal Anchor DataMode()
    {
        return dataMode;
    }

    [SpecialName]
    internal CalcEngine FormulaContext()
    {
        return WorkbookContext().GetCalcEngine();
    }

    [SpecialName]
    internal bool HasRange()
    {
        // Tests the number format, not the series data.
        return numberFormat != null;
    }

    [SpecialName]
    internal bool HasLiteralText()
    {
        return literalText != null;
    }

    [SpecialName]
    internal bool HasFormulaResult()
    {
        return formula != null;
    }

    [SpecialName]
    internal bool HasSeriesData()
    {
        return seriesData != null;
    }

    [SpecialName]
    internal bool HasNestedSeries()
    {
        // True when the evaluated data holds a two-dimensional area. For Unlocked text data,
        // WriteData then writes multiLvlStrRef in place of strRef.
        return HasSeriesData() && seriesData.HasTwoDimensionalArea();
    }

    [SpecialName]
    internal bool IsLiteralSource()
    {
        return source == Source.User;
    }

    [SpecialName]
    internal int SeriesCount()
    {
        // With no data the series still counts as one, whereas SeriesPointCount gives 0 in the
        // same case.
        if (!HasSeriesData())
        {
            return 1;
        }

        return seriesData.GetMaxLength();
    }

    [SpecialName]
    internal Permissions RenderFlags()
    {
        return renderFlags;
    }

    [SpecialName]
    internal NumberFormat2 GetNumberFormat()
    {
        return numberFormat;
    }

    [SpecialName]
    internal void SetNumberFormat(NumberFormat2 format)
    {
        numberFormat = format;
    }

    [SpecialName]
    internal NumberFormat2 PrimaryRange()
    {
        return GetRangeAt(0);
    }

    [SpecialName]
    internal Stage ValueKind()
    {
        return valueKind;
    }

    [SpecialName]
    internal int TotalPointCount()
    {
        int count = SeriesPointCount();
        // The cached value counts as one extra point. Example: 4 evaluated points plus a
        // cachedValue give 5.
        if (cachedValue != null)
        {
            count++;
        }
        return count;
    }

    [SpecialName]
    internal int SeriesPointCount()
    {
        if (!HasSeriesData())
        {
            return 0;
        }

        return seriesData.Index();
    }

    [SpecialName]
    internal int RoundedPointCount()
    {
        // ChartPositionHelper.ClampIntToRowLimit bounds the total, with the cached point included.
        return ChartPositionHelper.ClampIntToRowLimit(TotalPointCount());
    }

    [SpecialName]
    internal RangeArea.AreaCollection SeriesData()
    {
        return seriesData;
    }

    [SpecialName]
    internal bool IsPopulated()
    {
        return populated;
    }

    [SpecialName]
    internal Workbook2 WorksheetOf()
    {
        return WorkbookContext().GetWorkbookSettings();
    }

    [SpecialName]
    internal WorkbookContext FormulaOptions()
    {
        return WorkbookContext().GetCalcContext();
    }

    [SpecialName]
    internal Worksheet2 Sheet()
    {
        return WorkbookContext().GetWorksheet();
    }

    /// <summary>
    /// Conditional("DEBUG") removes calls to this method from builds that do not define that
    /// symbol.
    /// </summary>
    [Conditional("DEBUG")]
    internal void LogState()
    {
        FormulaContext();
    }

    internal void RefreshSeriesCache()
    {
        WorkbookContext context;
        context = this.FormulaOptions();
        CalcEngine engine;
        engine = context.calcEngine;
        int calcId;
        calcId = engine.GetCalcId();
        long version;
        version = context.NextVersion();
        // Precedence makes this (id or version changed, and no pending work) or NeedsRefresh().
        // Example: if the calc id moved from 7 to 8 while the engine still has pending work,
        // nothing happens unless NeedsRefresh is true; a call made once the work is done
        // refreshes.
        if (((calcId != this.lastCalcId) || (version != this.lastVersion)) && (!engine.HasPendingWork()) || (this.NeedsRefresh()))
        {
            // Points are re-evaluated first, and then non-User series set the workbook dirty
            // flags.
            this.UpdateData(this.formula);
            this.InvalidateWorkbook();
            if (!engine.HasPendingWork())
            {
                // The calc id is recorded only when no work is pending. A refresh forced by
                // NeedsRefresh during pending work therefore keeps the old id, and a later call
                // compares again.
                this.lastCalcId = engine.ResetCalcIdFlag();
            }
            // The version is read again after the update, so any change the update made is already
            // in the snapshot and is not mistaken for a new change on the next call.
            this.lastVersion = context.NextVersion();
            formulaChanged = false;
        }
    }

    internal NumberFormat2 GetRangeAt(int index)
    {
        // Example: with 3 points, index 2 returns that point's format, and index 3 falls back to
        // the adapter's GetAxisFormula; so does any index when there is no data.
        if (HasSeriesData() && seriesData.Index() > index)
        {
            return seriesData.GetCellAt(index);
        }
        return WorkbookContext().GetAxisFormula();
    }

    internal void ClearRangeState(Worksheet2 sheet)
    {
        ReleaseFormula();
        ClearSeriesData();
    }

    internal void Render(FormulaNodes.NodeVisitor visitor)
    {
        if (formula != null)
        {
            // The visitor rewrites the formula for this sheet at origin 0,0. If it returns the
            // same node, ReplaceFormula does nothing; otherwise the old node is swapped out and
            // the workbook context is notified.
            ReplaceFormula(visitor.Visit(Sheet(), 0, 0, 1, false, CalcMode2.Normal, formula));
        }
    }

    /// <summary>
    /// Resets the stored calculation id so the data is updated again.
    /// </summary>
    internal void ResetPointIndex()
    {
        this.lastCalcId = 0;
    }

    /// <summary>
    /// Releases the formula reference if present.
    /// </summary>
    private void ReleaseFormula()
    {
        if (formula != null)
        {
            formula.vmethod_49(FormulaContext());
            // Clearing the field after vmethod_49 stops a later ReleaseFormula from passing the
            // same node to vmethod_49 again.
            formula = null;
        }
    }

    /// <summary>
    /// Ensures <paramref name="node"/> is the reference and tells the
    /// workbook context that we have been modified.
    /// </summary>
    private void ReplaceFormula(FormulaNodes.FormulaNode node)
    {
        if (ReferenceEquals(formula, node))
        {
            return;
        }

        // NotifyCellEdit receives the old node while the field still holds it, before
        // ReleaseFormula passes it to vmethod_49.
        FormulaOptions().NotifyCellEdit(this, formula);
        if (node != null)
        {
            // The new node gets AddRef before the old one is released. A null node just leaves the
            // series without a formula.
            node.AddRef();
        }
        ReleaseFormula();
        formula = node;
    }

    /// <summary>
    /// Any node handed to this sink becomes the series formula through ReplaceFormula, including
    /// the edit notification.
    /// </summary>
    void FormulaNodes.IDataSeriesSink.imethod_3(CalcEngine engine, FormulaNodes.FormulaNode node)
    {
        ReplaceFormula(node);
    }

    internal void CopyFrom(ChartSeriesReference other, FormulaNodes.ChartEventArgs args)
    {
        valueKind = other.valueKind;
        dataMode = other.dataMode;
        literalText = other.literalText;

        ReleaseFormula();
        if (other.formula != null)
        {
            // The other series' formula is translated by args.method_15 with zero offsets onto
            // this series' sheet. The result gets its own AddRef, and the call stack is released
            // afterwards.
            formula = args.method_15(other.formula, 0, 0, 0, 0, CalcMode2.Normal, Sheet(), false);
            formula.AddRef();
            args.method_0().ReleaseCallStack();
        }

        if (other.numberFormat != null)
        {
            Workbook2 targetBook;
            targetBook = this.WorksheetOf();
            Workbook2 sourceBook;
            sourceBook = other.WorksheetOf();
            // A format from another workbook is interned into this workbook's collection; within
            // the same workbook the object is shared.
            if (!ReferenceEquals(targetBook, sourceBook))
            {
                numberFormat = targetBook.GetFontCollectionState().Intern(other.numberFormat);
            }
            else
            {
                numberFormat = other.numberFormat;
            }
        }
        else
        {
            numberFormat = null;
        }
        // Points are copied only from a Review series that has data. In any other case they are
        // dropped, and the cachedValue goes with them.
        if ((other.valueKind == Stage.Review) && (other.seriesData != null))
        {
            EnsureSeriesData().CopyFrom(other.seriesData);
        }
        else
        {
            ClearSeriesData();
        }
        // The zeroed snapshots make the next RefreshSeriesCache see a change, unless the engine's
        // id and version are both 0.
        ResetCounters();
    }

    internal void InvalidateWorkbook()
    {
        // User series never set dirty flags. Every other source sets Blur, Bevel and Emboss on the
        // adapter.
        if (!IsLiteralSource())
        {
            WorkbookContext().SetDirtyFlags(
                EffectFlags.Blur
                | EffectFlags.Bevel
                | EffectFlags.Emboss
                );
        }
    }

    /// <summary>
    /// Resets the stored calculation id and version so the data is updated again.
    /// </summary>
    internal void ResetCounters()
    {
        this.lastCalcId =  0;
        this.lastVersion = 0;
    }

    internal void ResetAll()
    {
        // Restores the same Review and Page defaults as ClearToBlank, and also clears numberFormat
        // and cachedValue and zeroes the refresh snapshots.
        valueKind               = Stage.Review;
        dataMode                = Anchor.Page;
        numberFormat            = null;
        formula                 = null;
        seriesData              = null;
        cachedValue             = null;
        literalText             = null;
        ResetCounters();
    }

    internal void ReadRangeFormula(ElementReader reader)
    {
        ChartSeriesReference.FormatCodeReader state = new ChartSeriesReference.FormatCodeReader();
        state.reader = reader;
        state.formatCode = "";
        // sourceLinked starts true, so a numFmt without that attribute counts as linked and leaves
        // numberFormat null even when a formatCode is present.
        state.sourceLinked = true;
        state.reader.ReadAttributes(new ReaderCallback(state.ReadFormatProperty));
        if (state.sourceLinked)
        {
            numberFormat = null;
            return;
        }
        NumberFormat2 format;
        // A code the adapter cannot parse leads to ReportError; if that returns, numberFormat ends
        // up null.
        format = WorkbookContext().ParseFormula(state.formatCode, true);
        if (format == null)
        {
            state.reader.ReportError();
        }

        numberFormat = format;
    }

    internal void WriteNumberFormat(ElementWriter2 writer, bool writeDefault)
    {
        bool hasFormat;
        // Nothing is written when there is no format and writeDefault is false.
        if ((hasFormat = (numberFormat != null)) || writeDefault)
        {
            writer.WriteStartNsElement("c", "numFmt");
            ChartAdapter adapter;
            adapter = this.WorkbookContext();
            NumberFormat2 format;
            bool linked;
            if (hasFormat)
            {
                format = numberFormat;
                linked = false;
            }
            else
            {
                // The default is written as the axis format marked sourceLinked, which
                // ReadRangeFormula reads back as a null format.
                format = adapter.GetAxisFormula();
                linked = true;
            }
            CharBuffer formatText;
            formatText = adapter.GetFormulaValue(format, true);
            writer.WriteFullBufferAttribute("formatCode", ref formatText);
            writer.WriteBoolAttribute("sourceLinked", linked);
            writer.CloseElement();
        }
    }

    internal void ReadNumericData(ElementReader reader, Lock sourceType)
    {
        ChartSeriesReference.NumericDataReader state = new ChartSeriesReference.NumericDataReader();
        state.owner = this;
        state.reader    = reader;
        // The allowed element set depends on sourceType, and DispatchNumericChild checks every
        // recognised child against it.
        state.allowed   = this.GetAllowedElements(sourceType);
        state.reader.ReadChildren(new ReaderCallback(state.DispatchNumericChild));
    }

    internal void WriteData(ElementWriter2 writer, Lock sourceType, string elementName)
    {
        this.GetAllowedElements(sourceType);
        switch (sourceType)
        {
            // Unlocked data is written only when there is a formula. Text mode writes
            // multiLvlStrRef for two-dimensional data and strRef otherwise; numeric mode writes
            // numRef.
            case Lock.Unlocked:
                if (!this.HasFormulaResult())
                {
                    break;
                }
                writer.WriteStartNsElement("c", elementName);
                if (dataMode == Anchor.Window)
                {
                    if (this.HasNestedSeries())
                    {
                        WriteMultiLevelReference(writer);
                    }
                    else
                    {
                        WriteStringReference(writer);
                    }
                }
                else
                {
                    WriteNumericReference(writer);
                }
                writer.CloseElement();
                break;
            // Locked data always uses numRef and is skipped when there is no formula.
            case Lock.Locked:
                if (!this.HasFormulaResult())
                {
                    break;
                }
                writer.WriteStartNsElement("c", elementName);
                WriteNumericReference(writer);
                writer.CloseElement();
                break;
            // Partial writes a formula as strRef and otherwise the literal text as a bare v. An
            // empty literal still produces an element, because only null counts as missing.
            case Lock.Partial:
                if ((!this.HasLiteralText()) && (!this.HasFormulaResult()))
                {
                    break;
                }
                writer.WriteStartNsElement("c", elementName);
                if (this.HasFormulaResult())
                {
                    WriteStringReference(writer);
                }
                else
                {
                    writer.WriteNsTextElement("c", "v", literalText);
                }
                writer.CloseElement();
                break;
        }
    }

    private void ReadNumericReference(ElementReader reader)
    {
        ChartSeriesReference.NumericReferenceReader state = new ChartSeriesReference.NumericReferenceReader();
        state.owner = this;
        state.reader = reader;
        // Page is set before the children are read because a ptCount inside numCache passes the
        // current dataMode on to SetDataMode.
        this.dataMode = Anchor.Page;
        state.reader.ReadChildren(new ReaderCallback(state.DispatchNumericReference));
    }

    private void WriteNumericReference(ElementWriter2 writer)
    {
        writer.WriteStartNsElement("c", "numRef");
        this.WriteFormula(writer);
        this.WriteNumericCache(writer, "numCache");
        writer.CloseElement();
    }

    private void ReadNumericCache(ElementReader reader)
    {
        ChartSeriesReference.NumericCacheReader state = new ChartSeriesReference.NumericCacheReader();
        state.owner = this;
        state.reader    = reader;
        this.dataMode = Anchor.Page;
        state.reader.ReadChildren(new ReaderCallback(state.DispatchNumericCache));
    }


    private void WriteNumericCache(ElementWriter2 writer, string elementName)
    {
        writer.WriteStartNsElement("c", elementName);
        writer.CloseElement();
    }

    private void ReadNumericPoint(ElementReader reader)
    {
        ChartSeriesReference.NumericPointReader state = new ChartSeriesReference.NumericPointReader();
        state.owner = this;
        state.reader = reader;
        // The idx attribute is read before the children so that DispatchNumericPoint knows which
        // cell to fill.
        state.index    = this.ReadPointIndex(state.reader);
        state.reader.ReadChildren(new ReaderCallback(state.DispatchNumericPoint));
    }

    private int ReadPointIndex(ElementReader reader)
    {
        // The index starts at -1, so a pt without idx fails the range check below.
        int index = -1;
        if (reader.GetReader().MoveToFirstAttribute())
        {
            do
            {
                string name;
                name = reader.GetLocalName();
                if (name == "idx")
                {
                    // idx is read as an unsigned 16-bit value, which limits it to 0 through 65535.
                    index = reader.ReadUShort();
                }
                else if (name != "formatCode")
                {
                    reader.SkipAttribute();
                }
            }
            while (reader.GetReader().MoveToNextAttribute());
            // The reader returns from the attributes to the element so that ReadChildren can
            // continue with its children.
            reader.GetReader().MoveToElement();
        }

        int count;
        count = HasSeriesData() ? this.seriesData.Index() : 0;
        // Valid indices run from 0 to count-1 of the grid sized by an earlier ptCount. Example:
        // ptCount 3 allows idx 0, 1 and 2. idx 3, a missing idx, or any pt that comes before
        // ptCount calls ReportError.
        if ((index < 0) || (index >= count))
        {
            reader.ReportError();
        }

        return index;
    }


    internal void ReadStringReference(ElementReader reader)
    {
        ChartSeriesReference.StringReferenceReader state = new ChartSeriesReference.StringReferenceReader();
        state.owner = this;
        state.reader    = reader;
        // String references switch the series to text mode before their cache's ptCount is read.
        this.dataMode = Anchor.Window;
        state.reader.ReadChildren(new ReaderCallback(state.DispatchStringReference));
    }

    internal void WriteStringReference(ElementWriter2 writer)
    {
        writer.WriteStartNsElement("c", "strRef");
        this.WriteFormula(writer);
        this.WriteStringCache(writer, "strCache");
        writer.CloseElement();
    }


    private void ReadStringCache(ElementReader reader)
    {
        ChartSeriesReference.StringCacheReader state = new ChartSeriesReference.StringCacheReader();
        state.owner = this;
        state.reader    = reader;
        this.dataMode = Anchor.Window;
        state.reader.ReadChildren(new ReaderCallback(state.DispatchStringCache));
    }

    private void WriteStringCache(ElementWriter2 writer, string elementName)
    {
        writer.WriteStartNsElement("c", elementName);
        writer.CloseElement();
    }

    private void ReadStringPoint(ElementReader reader)
    {
        ChartSeriesReference.StringPointReader state;
        state        = new ChartSeriesReference.StringPointReader();
        state.owner = this;
        state.reader    = reader;
        state.index       = this.ReadPointIndex(state.reader);
        state.reader.ReadChildren(new ReaderCallback(state.DispatchStringPoint));
    }

    private void ReadMultiLevelReference(ElementReader reader)
    {
        ChartSeriesReference.MultiLevelReferenceReader state = new ChartSeriesReference.MultiLevelReferenceReader();
        state.owner = this;
        state.reader = reader;
        this.dataMode = Anchor.Window;
        state.reader.ReadChildren(new ReaderCallback(state.DispatchMultiLevelReference));
    }

    private void WriteMultiLevelReference(ElementWriter2 writer)
    {
        writer.WriteStartNsElement("c", "multiLvlStrRef");
        this.WriteFormula(writer);
        this.WriteMultiLevelCache(writer, "multiLvlStrCache");
        writer.CloseElement();
    }


    private void ReadMultiLevelCache(ElementReader reader)
    {
        ChartSeriesReference.MultiLevelCacheReader state = new ChartSeriesReference.MultiLevelCacheReader();
        state.owner = this;
        state.reader = reader;
        this.dataMode = Anchor.Window;
        state.reader.ReadChildren(new ReaderCallback(state.DispatchMultiLevelCache));
    }

    private void WriteMultiLevelCache(ElementWriter2 writer, string elementName)
    {
        writer.WriteStartNsElement("c", elementName);
        writer.CloseElement();
    }

    private void ReadMultiLevelPoint(ElementReader reader)
    {
        ChartSeriesReference.MultiLevelPointReader state = new ChartSeriesReference.MultiLevelPointReader();
        state.owner = this;
        state.reader = reader;
        // A lvl element carries no idx of its own. Each pt inside it reads its own idx through
        // ReadStringPoint, against the single grid sized by ptCount.
        state.reader.ReadChildren(new ReaderCallback(state.DispatchMultiLevelPoint));
    }

    private void ReadFormula(ElementReader reader)
    {
        // Attributes of the f element are ignored; only its text is parsed.
        reader.SkipAttributes();
        string formulaText;
        formulaText = reader.ReadElementText();
        bool accepted;
        accepted = false;
        FormulaNodes.FormulaNode node;
        node = null;
        CalcEngine engine;
        engine = FormulaContext();
        try
        {
            SpreadsheetGear.ReferenceStyle style;
            // Legacy workbooks parse with the engine's reference style, and all others parse as
            // A1, which matches what WriteFormula writes.
            if (WorksheetOf().IsLegacyVersion())
            {
                style = engine.Context2.GetReferenceStyle();
            }
            else
            {
                style = SpreadsheetGear.ReferenceStyle.A1;
            }
            node = ParseFormula(engine, reader.XmlNamespaces, formulaText, style);
            if (node != null)
            {
                node.AddRef();
                accepted = true;
            }
        }
        finally
        {
            // The call stack is released whether or not parsing threw.
            engine.ReleaseCallStack();
            if (node != null)
            {
                // A node that parsed but was never accepted, for example because AddRef threw,
                // goes to vmethod_49 instead of being kept.
                if (accepted)
                {
                    formula = node;
                    if (formula.IsConstant())
                    {
                        valueKind = Stage.Approved;
                    }
                    else
                    {
                        valueKind = Stage.Review;
                    }
                }
                else
                {
                    node.vmethod_49(engine);
                }
            }
        }
        // A null parse, which includes empty text, reports an error after the finally block has
        // run.
        if (!accepted)
        {
            reader.ReportError();
        }
    }


    private void WriteFormula(ElementWriter2 writer)
    {
        string formulaText;
        // Formulas are always written in A1 style, whatever style the engine context uses.
        formulaText = this.FormatFormula(this.FormulaContext(), this.formula, SpreadsheetGear.ReferenceStyle.A1);
        writer.WriteNsTextElement("c", "f", formulaText);
    }

    private ViewOptions GetAllowedElements(Lock sourceType)
    {
        ViewOptions allowed = ViewOptions.NoneOption;
        
        switch (sourceType)
        {
            case Lock.Unlocked:
                allowed =
                ViewOptions.Rows
                | ViewOptions.Columns
                | ViewOptions.Names
                | ViewOptions.Notes
                | ViewOptions.Outline;
                break;
            case Lock.Locked:
                allowed =
                ViewOptions.Columns
                | ViewOptions.Names;
                break;
            case Lock.Partial:
                allowed =
                ViewOptions.Outline
                | ViewOptions.Frozen;
                break;
        }

        return allowed;
    }

    internal void ReadBinary(BiffRecordWriter record, Source kind)
    {
        // Reading starts at the value kind byte. The source byte that WriteBinary writes before it
        // is not read here.
        valueKind = (Stage)record.ReadByte();
        // Bit 0 of the options word says a format entry follows. Otherwise the two-byte index slot
        // that WriteBinary always writes is skipped.
        if ((record.ReadUInt16() & 1) != 0)
        {
            numberFormat = record.GetBook().GetFontCollectionState().GetCellEntry(record);
        }
        else
        {
            record.SkipBytes(2);
            numberFormat = null;
        }
        int formulaLength;
        formulaLength = record.ReadUInt16();
        // A length of 0 means no formula; otherwise that many token bytes are decoded into a node
        // that gets AddRef.
        if (formulaLength != 0)
        {
            formula = record.GetSync().calcEngine.DecodeFormula(formulaLength, record, null, false, false, CalcMode2.Normal, record.GetContext(), true, false, false, false);
            formula.AddRef();
        }
        else
        {
            formula = null;
        }
    }

    internal void WriteBinary(BiffRecordWriter record)
    {
        // Record layout: source byte, value kind byte, options word with bit 0 set for a format,
        // format index (0 when there is none), token length, the token bytes, then any extra
        // bytes.
        record.WriteRecordHeader(BiffRecordWriter.RecordType2.Ai);
        record.WriteByte((int)source);
        record.WriteByte((int)valueKind);
        ushort options = 0;

        if ((numberFormat != null))
        {
            options |= 1;
        }
        record.WriteShort(options);
        // The index slot is written even without a format, so the fields after it stay at fixed
        // offsets.
        record.WriteShort(numberFormat != null ? numberFormat.GetIndex() : 0);
        if ((formula != null))
        {
            FormulaNodes.ArgumentTypes.FormulaSerializer tokens;
            tokens = default(FormulaNodes.ArgumentTypes.FormulaSerializer);
            FormulaNodes.ArgumentTypes.FormulaSerializer extra;
            extra = default(FormulaNodes.ArgumentTypes.FormulaSerializer);
            // The formula is serialised into tokens plus an extra block. Only the token length is
            // written, and the extra bytes follow the tokens directly.
            record.GetSync().calcEngine.EvaluateRelative(formula, false, false, out tokens, out extra);
            record.WriteShort(tokens.GetLength());
            
            record.WriteBytes(tokens.GetBuffer(), 0, tokens.GetLength());
            if (extra.GetLength() != 0)
            {
                record.WriteBytes(extra.GetBuffer(), 0, extra.GetLength());
            }
        }
        else
        {
            record.WriteShort(0);
        }

        record.FinishRecord();
        // Only User series add a SeriesText record. Its text is the host's linked text when there
        // is no formula and the host has linked text; otherwise it is the points joined by
        // BuildPointsText. Null or empty text writes no record.
        if (IsLiteralSource())
        {
            string text;
            if (!this.HasFormulaResult() && this.host.HasLinkedText(this.source))
            {
                text = this.host.IsLayoutLoaded();
            }
            else
            {
                text = this.BuildPointsText();
            }
            if (!string.IsNullOrEmpty(text))
            {
                record.WriteRecordHeader(BiffRecordWriter.RecordType2.SeriesText);
                record.WriteShort(0);
                record.textBuffer.SetText(text);
                WorkbookContext().WriteFormulaBlock(record, ref record.textBuffer);
                record.FinishRecord();
            }
        }
    }

    internal void ResetPoint(BiffRecordWriter record, int index)
    {
        // Each of the point readers below reads and drops a leading two-byte field before using
        // index.
        record.ReadUInt16();
        FormulaNodes.ResultSink value;
        // seriesData must exist here. When the cell at index is null, method_39 is not called.
        value = seriesData.GetCellByOffset(index);
        if (value != null)
        {
            value.method_39();
        }            
    }

    internal void ReadPointFormat(BiffRecordWriter record, int index)
    {
        record.ReadUInt16();
        byte rawValue;
        rawValue = record.ReadByte();
        byte isError;
        // Example: rawValue 1 with isError 0 calls method_13(true), and rawValue 0 gives false.
        // Any nonzero isError makes rawValue an ErrorCode that ToValueError converts.
        isError = record.ReadByte();
        FormulaNodes.ResultSink value;
        value = seriesData.GetCellByOffset(index);
        if (value != null)
        {
            if (isError == 0)
            {
                value.method_13(rawValue == 1);
                return;
            }
            value.method_1(Worksheet2.ToValueError((ErrorCode)rawValue));
        }
    }

    internal void ReadPointText(BiffRecordWriter record, int index)
    {
        record.ReadUInt16();
        // The text is read into record.textBuffer before the cell is looked up, so it is consumed
        // even when the cell is null.
        record.ReadRangeOperand(ref record.textBuffer);
        FormulaNodes.ResultSink value;
        value = seriesData.GetCellByOffset(index);
        if (value != null)
        {
            value.method_47(ref record.textBuffer);
        }            
    }

    internal void ReadPointData(BiffRecordWriter record, int index)
    {
        record.ReadUInt16();
        FormulaNodes.ResultSink value;
        value = seriesData.GetCellByOffset(index);
        if (value != null)
        {
            // The cell's method_38 reads the value from the record, and when the cell is null
            // nothing more is read here.
            value.method_38(record, 0);
        }            
    }

    internal void ReadBinaryRange(BiffRecordWriter record)
    {
        // The format entry is always read from the record, and no flag is checked first.
        numberFormat = record.GetBook().GetFontCollectionState().GetCellEntry(record);
    }

    internal void WriteBinaryRange(BiffRecordWriter record)
    {
        // No IFmt record is written when the format follows the source.
        if (numberFormat != null)
        {
            record.WriteRecordHeader(BiffRecordWriter.RecordType2.IFmt);
            record.WriteShort(numberFormat.GetIndex());
            record.FinishRecord();
        }            
    }

    internal void SetText(string text)
    {
        if (HasFormulaResult())
        {
            // A formula series keeps the text in its first point, and a one-cell grid is created
            // when there are no points yet.
            if (!HasSeriesData())
            {
                AllocateSeriesData(1, 1, 1);
            }

            seriesData.GetCellByOffset(0).SetText(text);
        }
        else if (host.HasLinkedText(source))
        {
            host.SetLinkedText(text);
        }
        else
        {
            literalText = text;
        }
        // Every branch ends with the series in text mode.
        dataMode = Anchor.Window;
    }

    internal string GetText()
    {
        if (HasFormulaResult())
        {
            return this.GetFormulaText();
        }
        if (HasLiteralText())
        {
            return literalText;
        }
        return "";
    }

    internal string GetFormulaText()
    {
        CalcEngine engine;
        engine = this.FormulaContext();
        string text;
        text = this.FormatFormula(engine, this.formula, engine.Context2.GetReferenceStyle());
        // The = prefix is added only to non-empty text, so a formula that formats to nothing gives
        // "".
        if (text.Length > 0)
        {
            text = "=" + text;
        }
        return text;
    }

    internal string BuildPointsText()
    {
        if (formula != null)
        {
            ChartAdapter adapter;
            adapter = this.WorkbookContext();
            CharBuffer buffer;
            // The calc context's shared scratch buffer is reset and reused; ToString copies the
            // result out before anything else can overwrite it.
            buffer = adapter.GetCalcContext().scratchBuffer;
            buffer.SetLength(0);
            int count;
            // seriesData must be non-null whenever a formula is set, because its point count
            // drives the loop.
            count = seriesData.Index();
            int i;
            for (i = 0; i < count; i++)
            {
                FormulaNodes.ResultSink value;
                value = this.seriesData.GetCellByOffset(i);
                NumberFormat2 format;
                format = seriesData.GetCellAt(i);
                adapter.ReadRangeFormula(value, format, ref buffer);
                // A separator goes only between points. Example: points 1, 2 and 3 give "1 2 3"
                // with no trailing space.
                if (i < count - 1)
                {
                    buffer.Append(' ');
                }                    
            }
            return buffer.ToString();
        }
        // Without a formula this returns the literal text, which may be null.
        return literalText;
    }

    internal void SetDataMode(Anchor mode, int count)
    {
        dataMode = mode;

        // The count comes from ptCount. A positive count makes a grid of 1 area, count rows and 1
        // column, while 0 or a negative value clears the points and the cached value.
        if (count > 0)
        {
            this.AllocateSeriesData(1, count, 1);
        }
        else
        {
            this.ClearSeriesData();
        }
    }

    internal void ClearToBlank()
    {
        ClearSeriesData();
        ReleaseFormula();
        literalText             = null;
        valueKind               = Stage.Review;
        dataMode                = Anchor.Page;
    }

    internal void ClearValue()
    {
        Source kind = this.source;
        // Only Web series clear to an empty Draft literal; every other source clears to blank.
        if (kind != Source.Web)
        {
            this.ClearToBlank();
            return;
        }
        this.ClearToEmptyLiteral();
    }

    internal void ClearToEmptyLiteral()
    {
        ClearToBlank();
        // Draft makes NeedsDefaultRefresh and UpdateData generate a sequence for a Web series that
        // has no formula.
        valueKind = Stage.Draft;
    }

    internal void SetValue(object value, bool clearIfNull)
    {
        // A null value with clearIfNull false matches none of the types below and ends in the
        // invalid type error.
        if (clearIfNull && value == null)
        {
            ClearValue();
            return;
        }
        if ((value is string))
        {
            // Strings are always parsed as formulas here; ParseInput is the entry that also
            // accepts plain text.
            SetFormula((string)value, clearIfNull);
            return;
        }
        if ((value is IRange))
        {
            IRange range;
            range = (IRange)value;
            bool external;
            // The address is absolute and carries the sheet only when the range is on another
            // worksheet; its style follows FormulaOptions.
            external = !ReferenceEquals(range.Worksheet, Sheet());
            SetFormula(range.GetAddress(true, true, FormulaOptions().GetReferenceStyle(), external, null), clearIfNull);
            return;
        }
        if ((value is double))
        {
            SetNumber((double)value);
            return;
        }
        if ((value is int))
        {
            SetNumber((int)value);
            return;
        }
        if ((value is bool))
        {
            // Booleans are stored as the numbers 1 and 0.
            SetNumber((bool)value ? 1d : 0d);
            return;
        }
        if ((value is decimal))
        {
            // decimal is converted to double, so values beyond double precision are rounded.
            SetNumber((double)(decimal)value);
            return;
        }
        if ((value is long))
        {
            SetNumber((long)value);
            return;
        }
        if ((value is short))
        {
            SetNumber((short)value);
            return;
        }
        if ((value is float))
        {
            SetNumber((float)value);
            return;
        }
        if ((value is byte))
        {
            SetNumber((byte)value);
            return;
        }
        // Any other type, such as char or uint, throws.
        ChartPositionHelper.ThrowArgument("Invalid data value type.");
    }

    internal void SetFormula(string text, bool clearIfEmpty)
    {
        FormulaNodes.FormulaNode node;
        if (clearIfEmpty)
        {
            if (text == null || text.Length == 0)
            {
                this.ClearValue();
                // Clearing through empty text also marks the workbook dirty, which SetValue's null
                // path does not do.
                this.InvalidateWorkbook();
                return;
            }
        }
        bool accepted;
        accepted = false;
        node = null;
        CalcEngine engine;
        engine = this.FormulaContext();
        try
        {
            WorkbookContext context;
            context = engine.Context2;
            // Parsing uses the engine context's settings and reference style, which may differ
            // from the A1 that ReadFormula uses.
            node = this.ParseFormula(engine, context.method_79(), text, context.GetReferenceStyle());
            if (node != null)
            {
                node.AddRef();
                bool firstFlag;
                bool secondFlag;
                // The node is evaluated at 0,0 on this sheet only to get two dimension flags, and
                // those flags decide acceptance by source.
                engine.Evaluate(Sheet(), node, 0, 0, false).GetDimensionFlags(ref engine.Context.StateRef, out firstFlag, out secondFlag);
                // User requires both flags false, and Web accepts any formula. File and Clipboard
                // reject only when the second flag is set, and any other source is never accepted.
                switch (source)
                {
                    case Source.User:
                        accepted = !firstFlag && !secondFlag;
                        break;
                    case Source.Web:
                        accepted = true;
                        break;
                    case Source.File:
                    case Source.Clipboard:
                        accepted = !secondFlag;
                        break;
                }
            }
        }
        finally
        {
            engine.ReleaseCallStack();
            if (node != null)
            {
                if (accepted)
                {
                    this.ReleaseFormula();
                    formula = node;
                    literalText = null;
                    if (formula.IsConstant())
                    {
                        valueKind = Stage.Approved;
                    }
                    else
                    {
                        valueKind = Stage.Review;
                    }                        
                    // This flag makes the next RefreshSeriesCache re-evaluate even when the calc
                    // id and version are unchanged.
                    formulaChanged = true;
                }
                else
                {
                    node.vmethod_49(engine);
                }
            }
        }
        // Null or empty text with clearIfEmpty false parses to null and ends here with the invalid
        // formula error.
        if (!accepted)
        {
            ChartPositionHelper.ThrowArgument("Invalid formula.");
        }
        this.InvalidateWorkbook();

    }

    internal void ParseInput(string text, bool clearIfEmpty)
    {       
        if (clearIfEmpty)
        {
            if (text == null || text.Length == 0)
            {
                this.ClearValue();
                return;
            }
        }
        // Text that ChartPositionHelper.IsFormulaText recognises is parsed, and anything else is
        // kept as literal text, which drops the points and the formula.
        if (ChartPositionHelper.IsFormulaText(text))
        {
            SetFormula(text, clearIfEmpty);
            return;
        }
        SetLiteralText(text);
    }


    internal void SetNumber(double value)
    {
        string arrayText;
        // Example: 2.5 becomes "{2.5}" in a culture that uses a period. The culture comes from the
        // same context settings that SetFormula parses with, so the separator reads back the same
        // way.
        arrayText = '{' + Convert.ToString(value, this.FormulaContext().Context2.method_79().Culture()) + '}';
        this.SetFormula(arrayText, false);
        literalText             = null;
        // SetFormula marks this constant Approved, and resetting it to Review keeps NeedsRefresh
        // from applying its Approved AllHaveSheet check.
        valueKind               = Stage.Review;
        dataMode                = Anchor.Page;
    }

    internal void SetLiteralText(string text)
    {
        this.ClearSeriesData();
        this.ReleaseFormula();
        this.SetCachedText(text);
    }

    [SpecialName]
    private bool NeedsRefresh()
    {
        // A pending formula change always wins, whatever the data looks like.
        if (formulaChanged)
        {
            return true;
        }
        if (HasFormulaResult())
        {
            // A formula that has never been evaluated into points always needs a refresh.
            if (!HasSeriesData())
            {
                return true;
            }
            // A constant formula needs re-evaluation as long as any point lacks a sheet, according
            // to AllHaveSheet.
            if (valueKind == Stage.Approved)
            {
                return !seriesData.AllHaveSheet();
            }
        }
        return NeedsDefaultRefresh();
    }

    [SpecialName]
    private bool NeedsDefaultRefresh()
    {
        if (!HasFormulaResult())
        {
            // Only series without a formula reach this switch, and only Clipboard and Web can ask
            // for a refresh here.
            switch (source)
            {
                case Source.Clipboard:
                    return !HasSeriesData() && host.UsesDefaultValues(source);
                case Source.Web:
                    if (valueKind == Stage.Draft)
                    {
                        // Example: if the File series has 5 points and this Draft series has 4,
                        // the counts differ and a refresh follows. GetValuesCount refreshes that
                        // File series first.
                        return !HasSeriesData() || !seriesData.IsSingleArea() || seriesData.Index() != GetValuesCount();
                    }
                    break;
            }
        }
        return false;
    }

    private void UpdateData(FormulaNodes.FormulaNode node)
    {
        // Plot options are read before the formula check, so renderFlags and chartKind are current
        // on both paths.
        host.GetPlotOptions(source, out renderFlags, out chartKind);
        if (node != null)
        {
            EnsureSeriesData();
            // Hidden cells are left out only for non-User series, and only when the adapter's
            // PlotVisibleOnly is set.
            bool visibleOnly = !this.IsLiteralSource() && this.WorkbookContext().PlotVisibleOnly;
            this.FormulaContext().EvaluateInto(this.Sheet(), node, this.seriesData, visibleOnly, int.MaxValue);
            bool twoDimensional;
            twoDimensional = this.seriesData.HasTwoDimensionalArea();
            // A constant formula that yields no points leaves populated false; any non-constant
            // formula counts as populated.
            populated = (this.seriesData.Index() > 0) || !node.IsConstant();
            switch (this.source)
            {
                default:
                    return;
                    // User series with a formula are always treated as text and get no statistics
                    // pass.
                    case Source.User:
                        this.dataMode = Anchor.Window;
                        return;
                    case Source.Web:
                        Density kind;
                        kind = this.ChartKind();
                        switch (kind)
                        {
                            // Low charts compute statistics only for numeric content. Content with
                            // Bits.Second stays as text, without a statistics pass.
                            case Density.Low:
                            {
                                this.styleFlags = this.seriesData.ContentFlags();
                                bool isText;
                                isText = (this.styleFlags & Bits.Second) != 0;
                                this.dataMode = isText ? Anchor.Window : Anchor.Page;
                                if (!isText)
                                {
                                ComputeSeriesData(true);
                                }
                                return;
                            }
                            case Density.Medium:
                                ComputeSeriesData(true);
                                this.dataMode = Anchor.Page;
                                return;
                            // High charts compute statistics only for numeric, one-dimensional,
                            // populated data. Text, two-dimensional or empty results instead get a
                            // FillSequence grid sized to the File series.
                            case Density.High:
                            {
                                this.styleFlags = this.seriesData.ContentFlags();
                                bool hasText;
                                hasText = (this.styleFlags & Bits.Second) != 0;
                                this.dataMode = hasText ? Anchor.Window : Anchor.Page;
                                if (!(hasText || twoDimensional) && this.populated)
                                {
                                    this.ComputeSeriesData(true);
                                }
                                else
                                {
                                    this.FillSeriesData(true);
                                }
                                return;
                            }
                            default:
                                return;
                        }
                    case Source.File:
                    case Source.Clipboard:
                        this.ComputeSeriesData(true);
                        this.dataMode = Anchor.Page;
                        return;
            }
        }
        // Without a formula the series counts as populated, and what happens to any existing
        // points depends on the source.
        this.populated = true;
        switch (this.source)
        {
            case Source.File:
                // File series keep whatever points they hold and only rerun statistics without
                // evaluating.
                this.ComputeSeriesData(false);
                return;
            case Source.Web:
                // A Web series that is not Draft keeps its points; a Draft one is refilled with a
                // sequence matching the File series' point count.
                if (this.valueKind != Stage.Draft)
                {
                    this.ComputeSeriesData(false);
                }
                else
                {
                    this.FillSeriesData(true);
                    this.dataMode = Anchor.Page;
                }
                return;
            case Source.Clipboard:
                // A Clipboard series using host defaults gets a generated sequence the first time
                // and a statistics pass after that.
                if (this.host.UsesDefaultValues(this.source))
                {
                    if (!this.HasSeriesData())
                    {
                        this.FillSeriesData(false);
                        this.dataMode = Anchor.Page;
                        return;
                    }
                    this.ComputeSeriesData(false);
                    return;
                }
                break;
            case Source.User:
                return;
            default:
                return;
        }
        // Reached only by a Clipboard series whose host does not use default values.
        this.ClearSeriesData();
    }

    private FormulaNodes.FormulaNode ParseFormula(CalcEngine engine, CalculationSettings settings, string text, SpreadsheetGear.ReferenceStyle style)
    {
        if (text != null && text.Length != 0)
        {
            Worksheet2 sheet;
            sheet = Sheet();
            WorkbookContext context;
            context = FormulaOptions();
            bool previousFlag;
            // userFlag is forced true while parsing and restored in finally, even when the parse
            // throws.
            previousFlag = context.userFlag;
            context.userFlag = true;
            try
            {
                FormulaNodes.FormulaNode node;
                node = engine.EvaluateFormulaText(settings, text, sheet, 0, 0, CalcMode2.Normal, style, null, CalcEngine.CellLocation.ParseMode.Suspended, false, false, false, false);
                if (node != null)
                {
                    // The parsed node is replaced by what RebindTarget returns for this engine.
                    node = node.RebindTarget(engine);
                }
                return node;
            }
            finally
            {
                context.userFlag = previousFlag;
            }
        }
        return null;
    }

    /// <summary>
    /// Formats the formula reference as text.
    /// </summary>
    private string FormatFormula(CalcEngine engine, FormulaNodes.FormulaNode node, SpreadsheetGear.ReferenceStyle style)
    {
        WorkbookContext context;
        context = FormulaOptions();

        // The shared scratch buffer is cleared first, so a null node or empty output gives "".
        context.scratchBuffer.SetLength(0);
        if (node != null)
        {
            engine.EvaluateRangeAt(ref context.calcEngine.Context.StateRef, Sheet(), 0, 0, node, style, ref context.scratchBuffer);
        }
        if (context.scratchBuffer.Length() == 0)
        {
            return "";
        }
        return context.scratchBuffer.ToString();
    }

    private ChartSeriesReference GetValuesReference()
    {
        ChartSeriesReference values;
        // The File series is refreshed before it is returned, so its point count reflects the
        // current calculation.
        values = host.GetSeries(Source.File);
        values.RefreshSeriesCache();
        return values;
    }

    /// <summary>
    /// Calls <see cref="GetValuesReference"/> and returns its point count.
    /// </summary>
    private int GetValuesCount()
    {
        return GetValuesReference().TotalPointCount();
    }

    /// <summary>
    /// If the cached value is null, allocates it.
    /// </summary>
    private void EnsureCachedValue()
    {
        if (cachedValue == null)
        {
            cachedValue = new FormulaNodes.ResultSink(false);
        }
    }

    /// <summary>
    /// If there is no series data, allocates it.
    /// </summary>
    private RangeArea.AreaCollection EnsureSeriesData()
    {
      if (!HasSeriesData())
      {
        // The new collection is bound to this series' workbook.
        seriesData = new RangeArea.AreaCollection(WorksheetOf());
      }
      return seriesData;
    }

    private void AllocateSeriesData(int areaCount, int rows, int columns)
    {
        EnsureSeriesData().ResizeGrid(areaCount, rows, columns);
    }

    private void ComputeSeriesData(bool evaluate)
    {
        if (HasSeriesData())
        {
            Permissions flags;
            flags = this.RenderFlags();
            CalcEngine engine;
            engine = this.FormulaContext();
            // The engine state points at this sheet only for the statistics pass and is set back
            // to null afterwards.
            engine.Context.StateRef.set_Formula(this.Sheet());
            seriesData.ComputeStatistics(ref engine.Context.StateRef, flags, evaluate);
            // With Permissions.Admin a cached extra point is kept, which TotalPointCount counts;
            // without it the point is dropped.
            if ((flags & Permissions.Admin) != 0)
            {
                this.EnsureCachedValue();
            }
            else
            {
                this.ClearCachedValue();
            }
            engine.Context.StateRef.set_Formula(null);
        }
    }

    private void FillSeriesData(bool fill)
    {
        int count;
        // The sequence length comes from the File series. Example: 6 File points give a grid of 1
        // area, 6 rows and 1 column.
        count = this.GetValuesCount();
        this.AllocateSeriesData(1, count, 1);
        seriesData.FillSequence(fill);
    }

    /// <summary>
    /// Sets the cached value to null.
    /// </summary>
    private void ClearCachedValue()
    {
        cachedValue = null;
    }

    /// <summary>
    /// Sets the series data to null, 
    /// and calls <see cref="ClearCachedValue"/>.
    /// </summary>
    private void ClearSeriesData()
    {
        seriesData = null;
        this.ClearCachedValue();
    }

    /// <summary>
    /// Sets the literal text to <paramref name="text"/>, treating null as empty.
    /// </summary>
    private void SetCachedText(string text)
    {
        if (text == null)
        {
            text = "";
        }
        literalText = text;
        valueKind = Stage.Review;
        dataMode = Anchor.Window;
    }
    #endregion

    #region Constructors
    internal ChartSeriesReference(ChartSeriesReference.ISeriesHost host, Source source)
    {
        // host and source never change after construction. Every other field keeps its default
        // until a setter, a reader or ResetAll assigns it.
        this.host   = host;
        this.source = source;
    }
    #endregion

    #region Nested Types
    /// <summary>
    /// Collects the numFmt attributes for ReadRangeFormula. ReadFormatProperty runs once per
    /// attribute through the ReaderCallback.
    /// </summary>
    private sealed class FormatCodeReader
    {
        public ElementReader reader;
        public string formatCode;
        public bool sourceLinked;

        #region Instance methods
        internal void ReadFormatProperty()
        {
            string name;
            name = reader.GetLocalName();
            if (name == "formatCode")
            {
                formatCode = reader.ReadValue();
            }
            else if (name == "sourceLinked")
            {
                sourceLinked = reader.ReadBool();
            }
            else
            {
                reader.SkipAttribute();
            }
        }
        #endregion
    }

    /// <summary>
    /// Checks each child against the set from GetAllowedElements: numRef needs Names, numLit
    /// Columns, strRef Outline, strLit Notes, multiLvlStrRef Rows and v Frozen. Example: Locked
    /// allows only numRef and numLit, so a strRef there reports an error.
    /// </summary>
    private sealed class NumericDataReader
    {
        public ElementReader reader;
        public ViewOptions allowed;
        public ChartSeriesReference owner;

        public NumericDataReader()
        {
        }

        #region Instance methods
        internal void DispatchNumericChild()
        {
            string name;
            name = reader.GetLocalName();
            if (name == "numRef")
            {
                if ((allowed & ViewOptions.Names) != 0)
                {
                    owner.ReadNumericReference(reader);
                }
                else
                {
                    reader.ReportError();
                }
            }
            else if (name == "numLit")
            {
                if ((allowed & ViewOptions.Columns) != 0)
                {
                    owner.ReadNumericCache(reader);
                }
                else
                {
                    reader.ReportError();
                }
            }
            else if (name == "strRef")
            {
                if ((allowed & ViewOptions.Outline) != 0)
                {
                    owner.ReadStringReference(reader);
                }
                else
                {
                    reader.ReportError();
                }
            }
            else if (name == "strLit")
            {
                if ((allowed & ViewOptions.Notes) != 0)
                {
                    owner.ReadStringCache(reader);
                }
                else
                {
                    reader.ReportError();
                }
            }
            else if (name == "multiLvlStrRef")
            {
                if ((allowed & ViewOptions.Rows) != 0)
                {
                    owner.ReadMultiLevelReference(reader);
                }
                else
                {
                    reader.ReportError();
                }
            }
            else if (name == "v")
            {
                // A bare v is accepted only with Frozen, which only Partial allows, and it becomes
                // literal text in text mode.
                if ((allowed & ViewOptions.Frozen) != 0)
                {
                    string text;
                    text = reader.ReadText();
                    owner.SetCachedText(text);
                }
                else
                {
                    reader.ReportError();
                }
            }
            else
            {
                // Unknown children are skipped rather than reported.
                reader.SkipElement();
            }
        }
        #endregion
    }

    private sealed class NumericReferenceReader
    {
        public ElementReader reader;
        public ChartSeriesReference owner;

        #region Instance methods
        internal void DispatchNumericReference()
        {
            string name;
            name = reader.GetLocalName();
            // The formula and the cache may come in either order; each child is handled as it
            // arrives.
            if (name == "f")
            {
                owner.ReadFormula(reader);
            }
            else if (name == "numCache")
            {
                owner.ReadNumericCache(reader);
            }
            else if (name == "extLst")
            {
                reader.SkipElement();
            }
            else
            {
                reader.SkipElement();
            }
        }
        #endregion
    }

    private sealed class NumericCacheReader
    {
        public ElementReader reader;
        public ChartSeriesReference owner;

        #region Instance methods
        internal void DispatchNumericCache()
        {
            string name;
            name = reader.GetLocalName();
            // formatCode here is a child element and is skipped, so it never changes numberFormat.
            if (name == "formatCode")
            {
                reader.SkipElement();
            }
            else if (name == "ptCount")
            {
                int count;
                count = reader.ReadIntVal();
                if (count < 0)
                {
                    // A negative ptCount calls ReportError, and if that returns, SetDataMode
                    // clears the points.
                    reader.ReportError();
                }
                // The current dataMode, set by the enclosing reference or literal reader, is
                // passed through unchanged.
                owner.SetDataMode(owner.dataMode, count);
            }
            else if (name == "pt")
            {
                owner.ReadNumericPoint(reader);
            }
            else if (name == "extLst")
            {
                reader.SkipElement();
            }
            else
            {
                reader.SkipElement();
            }
        }
        #endregion
    }

    private sealed class NumericPointReader
    {
        public ElementReader reader;
        public int index;
        public ChartSeriesReference owner;

        public NumericPointReader()
        {
        }

        #region Instance methods
        internal void DispatchNumericPoint()
        {
            string name;
            name = reader.GetLocalName();
            if (name == "v")
            {
                // ReadPointIndex checked index against the grid sized by ptCount, and the cell's
                // method_36 reads the value from the reader.
                owner.seriesData.GetCellByOffset(index).method_36(reader);
            }
            else
            {
                reader.SkipElement();
            }
        }
        #endregion
    }

    private sealed class StringReferenceReader
    {
        public ElementReader reader;
        public ChartSeriesReference owner;

        #region Instance methods
        internal void DispatchStringReference()
        {
            string name;
            name = reader.GetLocalName();
            if (name == "f")
            {
                owner.ReadFormula(reader);
            }
            else if (name == "strCache")
            {
                owner.ReadStringCache(reader);
            }
            else if (name == "extLst")
            {
                reader.SkipElement();
            }
            else
            {
                reader.SkipElement();
            }
        }
        #endregion
    }

    /// <summary>
    /// Works like NumericCacheReader without a formatCode case, and its pt elements go to
    /// ReadStringPoint.
    /// </summary>
    private sealed class StringCacheReader
    {
        public ElementReader reader;
        public ChartSeriesReference owner;

        #region Instance methods
        internal void DispatchStringCache()
        {
            string name;
            name = reader.GetLocalName();
            if (name == "ptCount")
            {
                int count;
                count = reader.ReadIntVal();
                if (count < 0)
                {
                    reader.ReportError();
                }
                owner.SetDataMode(owner.dataMode, count);
            }
            else if (name == "pt")
            {
                owner.ReadStringPoint(reader);
            }
            else if (name == "extLst")
            {
                reader.SkipElement();
            }
            else
            {
                reader.SkipElement();
            }
        }
        #endregion
    }

    private sealed class StringPointReader
    {
        public ElementReader reader;
        public int index;
        public ChartSeriesReference owner;

        public StringPointReader()
        {
        }

        #region Instance methods
        internal void DispatchStringPoint()
        {
            string name;
            name = reader.GetLocalName();
            if (name == "v")
            {
                string text;
                text = reader.ReadText();
                // The text goes into the cell at the index checked by ReadPointIndex.
                owner.seriesData.GetCellByOffset(index).SetText(text);
            }
            else
            {
                reader.SkipElement();
            }
        }
        #endregion
    }

    private sealed class MultiLevelReferenceReader
    {
        public ElementReader reader;
        public ChartSeriesReference owner;

        #region Instance methods
        internal void DispatchMultiLevelReference()
        {
            string name;
            name = reader.GetLocalName();
            if (name == "f")
            {
                owner.ReadFormula(reader);
            }
            else if (name == "multiLvlStrCache")
            {
                owner.ReadMultiLevelCache(reader);
            }
            else if (name == "extLst")
            {
                reader.SkipElement();
            }
            else
            {
                reader.SkipElement();
            }
        }
        #endregion
    }

    private sealed class MultiLevelCacheReader
    {
        public ElementReader reader;
        public ChartSeriesReference owner;

        #region Instance methods
        internal void DispatchMultiLevelCache()
        {
            string name;
            name = reader.GetLocalName();
            if (name == "ptCount")
            {
                int count;
                count = reader.ReadIntVal();
                if (count < 0)
                {
                    reader.ReportError();
                }
                owner.SetDataMode(owner.dataMode, count);
            }
            else if (name == "lvl")
            {
                // Each lvl is read as a list of string points over the grid sized by ptCount.
                owner.ReadMultiLevelPoint(reader);
            }
            else if (name == "extLst")
            {
                reader.SkipElement();
            }
            else
            {
                reader.SkipElement();
            }
        }
        #endregion
    }

    private sealed class MultiLevelPointReader
    {
        public ElementReader reader;
        public ChartSeriesReference owner;

        #region Instance methods
        internal void DispatchMultiLevelPoint()
        {
            string name;
            name = reader.GetLocalName();
            // Only pt children are read inside a level; everything else is skipped.
            if (name == "pt")
            {
                owner.ReadStringPoint(reader);
            }
            else
            {
                reader.SkipElement();
            }
        }
        #endregion
    }
    #endregion
}
