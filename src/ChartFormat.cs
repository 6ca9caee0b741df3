/// <summary>
/// Keeps the fill and line formatting of one chart element, and turns defaults supplied by an
/// IChartLinesSource into concrete values only when the format is accessed. Each part has a state
/// field and an auto flag. Setters and readers mark a part custom and resolved, while an auto bit
/// in a record, ClearOverrides or ApplyPendingFlags leave a pending state that ResolveFill or
/// ResolveLine applies on the next access. The same object reads and writes BIFF area, line and
/// GelFrame records and the spPr and invertIfNegative elements, and it presents itself to the
/// public fill and line wrappers as a one-item collection. ChartFillSettings applies the same
/// operations across a list of formats that it rebuilds from its own source.
/// </summary>
internal class ChartFormat : PropertyBag.GradientStopOps, IWorkbookContext, IWorksheetItems, SpreadsheetGear.Charts.IChartFormat
{
	/// <summary>
	/// Supplies the owning adapter, the render flags that say which parts this format supports, and
	/// the default color, style and weight values that the Resolve methods apply.
	/// </summary>
	private readonly ChartFormat.IChartLinesSource source;

	/// <summary>
	/// Negative means the fill is resolved. Positive means the next ResolveFill copies the source's
	/// fill color and turns fillAuto off. Neutral means it applies the source's pending solid color
	/// or no fill, while fillAuto stays as it is.
	/// </summary>
	private Polarity fillState;

	/// <summary>
	/// Line counterpart of fillState: Minus means resolved, Plus takes the source's color, style
	/// and weight, and Zero takes the source's width-based default.
	/// </summary>
	private Sign2 lineState;

	/// <summary>
	/// True when the fill is automatic; an automatic fill is left out of spPr and does not count in
	/// the NeedsWrite test.
	/// </summary>
	private bool fillAuto;

	private bool invertIfNegative;

	private bool lineAuto;

	/// <summary>
	/// Set only by ShapePropertyReader when ReadLine returns false; cleared by SetLineOverride, by
	/// MarkLineOverridden and by the resolve that consumes it.
	/// </summary>
	private bool lineWidthPending;

	/// <summary>
	/// Kept as bit 2 of the line record flags; copied by CopyFrom and compared by IsSameAs, but not
	/// by IsLineEqual.
	/// </summary>
	private bool lineVisible;

	SpreadsheetGear.Shapes.IFillFormat SpreadsheetGear.Charts.IChartFormat.Fill
	{
		get
		{
			// Throws unless the source's flags include Shadow; the fill is resolved first so the
			// wrapper sees concrete values.
			if (!HasFillSupport())
			{
				ChartPositionHelper.ThrowNoChartObject();
			}
			ResolveFill();
			return new FillFormat(this, false);
		}
	}

	SpreadsheetGear.Shapes.ILineFormat SpreadsheetGear.Charts.IChartFormat.Line
	{
		get
		{
			// Needs the Glow flag, the line counterpart of the Shadow check on Fill.
			if (!HasLineSupport())
			{
				ChartPositionHelper.ThrowNoChartObject();
			}
			ResolveLine();
			return new LineFormat(this);
		}
	}

	ShapeStyle IWorkbookContext.Style
	{
		get
		{
			return null;
		}
	}

	Workbook2 IWorkbookContext.Workbook
	{
		get
		{
			return GetWorkbook();
		}
	}

	/// <summary>
	/// Line is the line and Fill the fill. Making the part custom before notifying keeps a
	/// pending default from replacing the edited values.
	/// </summary>
	void IWorkbookContext.OnFormatChanged(MarkerStyle2 kind)
	{
		switch (kind)
		{
		case MarkerStyle2.Line:
			SetLineOverride(false);
			break;
		case MarkerStyle2.Fill:
			SetFillOverride(false);
			break;
		}
		NotifyChanged(kind);
	}

	void IWorkbookContext.NotifyPictureReference()
	{
		GetAdapter().NotifyChartChanged();
	}

	/// <summary>
	/// Presents this format as a one-item collection to the fill and line wrappers; any index
	/// returns this instance.
	/// </summary>
	PropertyBag.GradientStopOps IWorksheetItems.this[int index]
	{
		get
		{
			return this;
		}
	}

	int IWorksheetItems.Count
	{
		get
		{
			return 1;
		}
	}

	ShapeStyle IWorksheetItems.Style
	{
		get
		{
			return null;
		}
	}

	Workbook2 IWorksheetItems.Workbook
	{
		get
		{
			return GetWorkbook();
		}
	}

	void IWorksheetItems.Refresh()
	{
		EnsureWorksheet();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Color get_FillColor()
	{
		ResolveFill();
		// Resolving first makes a pending default visible, and the workbook's theme state is
		// passed so that the primary color comes back as a concrete value.
		SpreadsheetGear.Color color = GetFill().GetPrimaryColorAt(GetWorkbook().GetThemeState());
		// Rebuilt from R, G and B alone, so the alpha of the stored color is dropped.
		return SpreadsheetGear.Color.FromArgb(color.R, color.G, color.B);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void set_FillColor(SpreadsheetGear.Color value)
	{
		// Making the fill custom first keeps a pending default from overwriting this color on the
		// next ResolveFill.
		SetFillOverride(false);
		GetFill().SetSolidColor(value);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Color get_LineColor()
	{
		ResolveLine();
		SpreadsheetGear.Color color = GetLine().GetFill().GetPrimaryColorAt(GetWorkbook().GetThemeState());
		return SpreadsheetGear.Color.FromArgb(color.R, color.G, color.B);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void set_LineColor(SpreadsheetGear.Color value)
	{
		// Same ordering as set_FillColor, applied to the line's own fill.
		SetLineOverride(false);
		GetLine().GetFill().SetSolidColor(value);
	}

	/// <summary>
	/// Reads the line state without resolving it first. True when the line is drawn (automatic or
	/// filled); chart type resolution takes it as the lines flag.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal bool get_LineDrawn()
	{
		return lineAuto || !IsLineNoFill();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool get_FillNone()
	{
		ResolveFill();
		// After resolving, a Positive state has already turned fillAuto off, so this reports true
		// only for an automatic fill that stays automatic.
		return fillAuto;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void set_FillNone(bool value)
	{
		EnsureWorksheet();
		// True leaves the fill automatic with a Neutral pending default; false makes it custom and
		// keeps the current fill values.
		SetFillOverride(value);
		NotifyChanged(MarkerStyle2.Fill);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool get_FillIsDefault()
	{
		ResolveFill();
		// True when the resolved fill's type is NoFill.
		return IsFillNoFill();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool get_FillIsOverridden()
	{
		// Reads the raw state without resolving, so it turns false once any ResolveFill has run.
		return fillState == Polarity.Positive;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool get_LineNone()
	{
		ResolveLine();
		return lineAuto;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void set_LineNone(bool value)
	{
		EnsureWorksheet();
		// Uses the same states as set_FillNone, with Zero as the pending line state; both paths
		// also clear lineWidthPending.
		SetLineOverride(value);
		NotifyChanged(MarkerStyle2.Line);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool get_LineIsDefault()
	{
		ResolveLine();
		return IsLineNoFill();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool get_LineVisible()
	{
		return lineVisible;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void set_LineVisible(bool value)
	{
		lineVisible = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool get_LineIsOverridden()
	{
		return lineState == Sign2.Plus;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool get_InvertIfNegative()
	{
		return invertIfNegative;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void set_InvertIfNegative(bool value)
	{
		invertIfNegative = value;
	}

	internal void CopyFrom(ChartFormat other)
	{
		// Tracks whether either part is custom; the base property bag, which holds fill and line
		// together, is copied only in that case.
		bool copyBase = false;
		if (HasFillSupport())
		{
			// Reads other's auto flag without resolving it, so a pending state on other is carried
			// over as a pending state here rather than as values.
			if (other.fillAuto)
			{
				if (other.get_FillIsOverridden())
				{
					MarkFillOverridden();
				}
				else
				{
					SetFillOverride(true);
				}
			}
			else
			{
				// A custom fill on other makes this fill custom. For example, a custom fill with
				// an automatic line sets copyBase, so base.CopyFrom brings over other's line
				// values too while lineAuto stays true.
				SetFillOverride(false);
				copyBase = true;
			}
			// invertIfNegative is copied only when fill is supported, and lineVisible only when
			// line is supported.
			invertIfNegative = other.invertIfNegative;
		}
		if (HasLineSupport())
		{
			if (other.lineAuto)
			{
				if (other.get_LineIsOverridden())
				{
					MarkLineOverridden();
				}
				else
				{
					SetLineOverride(true);
				}
			}
			else
			{
				SetLineOverride(false);
				copyBase = true;
			}
			lineVisible = other.lineVisible;
		}
		if (copyBase)
		{
			base.CopyFrom(other);
		}
	}

	internal bool IsSameAs(ChartFormat other)
	{
		// Each step runs only if the previous one matched, so fill and line are resolved only when
		// needed.
		bool flagsEqual = invertIfNegative == other.invertIfNegative && lineVisible == other.lineVisible;
		bool result = flagsEqual;
		if (flagsEqual)
		{
			result = IsFillEqual(other);
		}
		if (result)
		{
			result = IsLineEqual(other);
		}
		return result;
	}

	internal bool IsFillEqual(ChartFormat other)
	{
		ResolveFill();
		other.ResolveFill();
		bool result;
		// Two automatic fills count as equal without comparing values; one automatic and one
		// custom count as different.
		if ((result = fillAuto == other.fillAuto) && !fillAuto)
		{
			// Two NoFill fills count as equal without IsSameFill; otherwise the full comparison
			// decides.
			if (!IsFillNoFill() || !other.IsFillNoFill())
			{
				result = IsSameFill(other);
			}
		}
		return result;
	}

	internal bool IsLineEqual(ChartFormat other)
	{
		ResolveLine();
		other.ResolveLine();
		bool result;
		if ((result = lineAuto == other.lineAuto) && !lineAuto)
		{
			// Same rule as IsFillEqual, applied to the line's fill.
			if (!IsLineNoFill() || !other.IsLineNoFill())
			{
				result = IsSameLine(other);
			}
		}
		return result;
	}

	internal double GetPendingLineWeight()
	{
		ColorValue color;
		LineDashStyle2 style;
		float weight;
		// Only the width is used; it comes from the source rather than from this format's line,
		// and is widened from float.
		source.GetLineWeightState(out color, out style, out weight);
		return weight;
	}

	internal double GetLineThickness()
	{
		// Unlike GetPendingLineWeight, this reads the width stored on the current line, without
		// resolving it.
		return GetLine().GetWidth();
	}

	internal void ClearOverrides()
	{
		// Each supported part goes back to automatic with a pending default and has its flag
		// cleared; unsupported parts keep their state.
		if (HasFillSupport())
		{
			SetFillOverride(true);
			invertIfNegative = false;
		}
		if (HasLineSupport())
		{
			SetLineOverride(true);
			lineVisible = false;
		}
	}

	internal void ReadFillRecord(BiffRecordWriter record)
	{
		// The first eight bytes are skipped; colorFlag is read from the same position where
		// WriteFillRecord writes the pattern.
		record.SkipBytes(8);
		Flag colorFlag = (Flag)record.ReadUInt16();
		ushort flags = record.ReadUInt16();
		// Bit 0 marks an automatic fill and bit 1 marks invertIfNegative; a flags value of 3 sets
		// both.
		fillAuto = (flags & 1) != 0;
		invertIfNegative = (flags & 2) != 0;
		if (fillAuto)
		{
			// An automatic fill is left Positive, so the next ResolveFill copies the source's fill
			// color and turns fillAuto off.
			fillState = Polarity.Positive;
			record.SkipBytes(4);
			return;
		}
		// A custom fill is marked resolved before its color is applied, so no pending default
		// replaces it.
		fillState = Polarity.Negative;
		SpreadsheetGear.Color color = record.ReadColor();
		record.SkipBytes(2);
		SetFillColor(color, colorFlag);
	}

	internal void ReadFillEffects(BiffRecordWriter record)
	{
		// Making the fill custom first keeps the gradient stops read next from being replaced by a
		// default.
		SetFillOverride(false);
		ChunkStream.ChunkCursor cursor = record.SecondaryBuffer();
		cursor.ReadHeader();
		PropertyBag.GradientStopOps.Serializer.Read(this, cursor, this, true);
	}

	internal void ReadLineRecord(BiffRecordWriter record)
	{
		record.SkipBytes(4);
		LineDashStyle2 style = (LineDashStyle2)record.ReadUInt16();
		Compare2 weight = (Compare2)record.ReadInt16();
		ushort flags = record.ReadUInt16();
		// Bit 0 marks an automatic line and bit 2 marks lineVisible; a flags value of 5 sets both.
		lineAuto = (flags & 1) != 0;
		lineVisible = (flags & 4) != 0;
		if (lineAuto)
		{
			// Plus makes the next ResolveLine copy the source's color, style and weight.
			lineState = Sign2.Plus;
			record.SkipBytes(2);
			return;
		}
		lineState = Sign2.Minus;
		SpreadsheetGear.Color color = record.ReadColor();
		SetLineFormat(color, style, weight);
	}

	internal void ReadNothing(BiffRecordWriter record)
	{
	}

	/// <summary>
	/// Starts from the Window color with index 78 and WindowText with index 77; GetFillColor may
	/// replace the foreground. The return value decides whether WriteLine also emits the extension
	/// record.
	/// </summary>
	internal bool WriteFillRecord(BiffRecordWriter record)
	{
		ResolveFill();
		SpreadsheetGear.Color foreground = SpreadsheetGear.SystemColors.Window;
		int foregroundIndex = 78;
		bool noPattern;
		// GetFillColor may replace the foreground color and its index and reports whether a
		// pattern is drawn; its return value is passed back to WriteLine.
		bool result = GetFillColor(ref foreground, ref foregroundIndex, out noPattern);
		int foregroundArgb = foreground.ToArgb();
		int backgroundArgb = SpreadsheetGear.SystemColors.WindowText.ToArgb();
		int backgroundIndex = 77;
		// No pattern is written as Clear; otherwise Set is written.
		Flag pattern = noPattern ? Flag.Clear : Flag.Set;
		record.WriteRecordHeader(BiffRecordWriter.RecordType2.AreaFormat);
		record.WriteColor(foregroundArgb);
		record.WriteColor(backgroundArgb);
		record.WriteShort((int)pattern);
		ushort flags = 0;
		// Only bit 1 is written here, matching the bit that ReadFillRecord takes as
		// invertIfNegative.
		if (invertIfNegative)
		{
			flags |= 2;
		}
		record.WriteShort(flags);
		record.WriteShort(foregroundIndex);
		record.WriteShort(backgroundIndex);
		record.FinishRecord();
		return result;
	}

	internal void WriteFillExtension(BiffRecordWriter record)
	{
		record.WriteRecordHeader(BiffRecordWriter.RecordType2.GelFrame);
		ChunkStream.ChunkCursor cursor = record.SecondaryBuffer();
		Flush(true);
		PropertyBag.GradientStopOps.Serializer.Write(this, cursor);
		// When the serializer wrote nothing, the writer is rewound by four bytes instead of
		// finishing the record.
		if (record.PendingBytes() == 0)
		{
			record.RewindFour();
			return;
		}
		record.FinishRecord();
	}

	/// <summary>
	/// Defaults are WindowText with index 77, style Solid and weight Less, unless GetLineFormat
	/// replaces them. Only bit 2 of the flags is written.
	/// </summary>
	internal void WriteLineProperties(BiffRecordWriter record)
	{
		ResolveLine();
		SpreadsheetGear.Color color = SpreadsheetGear.SystemColors.WindowText;
		int colorIndex = 77;
		LineDashStyle2 style = LineDashStyle2.Solid;
		Compare2 weight = Compare2.Less;
		GetLineFormat(ref color, ref colorIndex, ref style, ref weight);
		int argb = color.ToArgb();
		record.WriteRecordHeader(BiffRecordWriter.RecordType2.LineFormat);
		record.WriteColor(argb);
		record.WriteShort((int)style);
		record.WriteUInt16((int)weight);
		ushort flags = 0;
		if (lineVisible)
		{
			flags |= 4;
		}
		record.WriteShort(flags);
		record.WriteShort(colorIndex);
		record.FinishRecord();
	}

	internal void WriteLine(BiffRecordWriter record)
	{
		// The line record comes first and the area record second; the GelFrame extension follows
		// only when WriteFillRecord returns false.
		WriteLineProperties(record);
		if (!WriteFillRecord(record))
		{
			WriteFillExtension(record);
		}
	}

	internal void ReadInvertIfNegative(ElementReader reader)
	{
		invertIfNegative = reader.ReadToggleElement();
	}

	internal void WriteInvertIfNegative(ElementWriter2 writer)
	{
		writer.WriteBoolValueElementNs("c", "invertIfNegative", invertIfNegative);
	}

	internal void ReadChildElements(ElementReader reader)
	{
		ChartFormat.ChartElementSkipper skipper = new ChartFormat.ChartElementSkipper();
		skipper.Reader = reader;
		// Without fill support the reader's ReportError is called, and the children are still
		// walked.
		if (!HasFillSupport())
		{
			skipper.Reader.ReportError();
		}
		skipper.Reader.ReadChildren(new ReaderCallback(skipper.ProcessElement));
	}

	internal void WriteNoOp(ElementWriter2 writer)
	{
		ShouldWriteExtension();
	}

	internal bool ShouldWriteExtension()
	{
		return false;
	}

	internal void ReadShapeProperties(ElementReader reader, double lineWidth)
	{
		ChartFormat.ShapePropertyReader propertyReader = new ChartFormat.ShapePropertyReader();
		propertyReader.Format = this;
		propertyReader.Reader = reader;
		propertyReader.LineWidth = lineWidth;
		propertyReader.ApplyFill = HasFillSupport();
		propertyReader.ApplyLine = HasLineSupport();
		// Attributes go to ReadBlackWhite, then children in the drawing namespace go to
		// ReadShapeElement, each using the part flags captured above.
		propertyReader.Reader.ReadAttributes(new ReaderCallback(propertyReader.ReadBlackWhite));
		propertyReader.Reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(propertyReader.ReadShapeElement));
	}

	internal void ReadShapeDefaults(ElementReader reader)
	{
		// 0.75 is the line width in points that is passed on when ReadLine is called.
		ReadShapeProperties(reader, 0.75);
	}

	internal void WriteShapeProperties(ElementWriter2 writer, bool writeFill, bool writeLine, double lineWidth)
	{
		// spPr is written only when a checked, supported part is not automatic after resolving.
		// For example, an automatic fill with a custom line writes an spPr that holds only the
		// line.
		if (NeedsWrite(true, writeFill, writeLine))
		{
			writer.WriteStartNsElement("c", "spPr");
			if (writeFill && !fillAuto)
			{
				WriteFill(writer);
			}
			if (writeLine && !lineAuto)
			{
				// The width in points is converted to EMUs and truncated to int.
				int width = (int)PropertyBag.PointsToEmu(lineWidth);
				WriteLine(writer, width);
			}
			writer.CloseElement();
		}
	}

	internal void WriteShapeDefaults(ElementWriter2 writer)
	{
		WriteShapeProperties(writer, true, true, 0.75);
	}

	internal bool NeedsWrite(bool resolve, bool checkFill, bool checkLine)
	{
		bool result = false;
		// A part counts only when it is both requested and supported by the source's flags. With
		// resolve false the current auto flags are read as they are, so a pending Positive state
		// still counts as automatic.
		if (checkFill && HasFillSupport())
		{
			if (resolve)
			{
				ResolveFill();
			}
			if (!fillAuto)
			{
				result = true;
			}
		}
		if (checkLine && HasLineSupport())
		{
			if (resolve)
			{
				ResolveLine();
			}
			if (!lineAuto)
			{
				result = true;
			}
		}
		return result;
	}

	internal bool NeedsWriteDefault(bool resolve)
	{
		return NeedsWrite(resolve, true, true);
	}

	internal void SetFillOverride(bool value)
	{
		fillAuto = value;
		// True means automatic with a Neutral pending default; false means custom and already
		// resolved.
		if (value)
		{
			fillState = Polarity.Neutral;
			return;
		}
		fillState = Polarity.Negative;
	}

	internal void MarkFillOverridden()
	{
		// The fill stays automatic until the next ResolveFill, which then copies the source's fill
		// color and turns fillAuto off.
		fillAuto = true;
		fillState = Polarity.Positive;
	}

	internal void MarkAllOverridden()
	{
		MarkFillOverridden();
		MarkLineOverridden();
	}

	internal void ResetFill()
	{
		SetFillOverride(false);
	}

	internal void SetLineOverride(bool value)
	{
		lineAuto = value;
		if (value)
		{
			lineState = Sign2.Zero;
		}
		else
		{
			lineState = Sign2.Minus;
		}
		// Either way, a pending width re-apply is dropped.
		lineWidthPending = false;
	}

	internal void MarkLineOverridden()
	{
		lineAuto = true;
		lineState = Sign2.Plus;
		lineWidthPending = false;
	}

	internal void ResetLine()
	{
		SetLineOverride(false);
		// Leaves a custom line that draws nothing.
		GetLine().GetFill().SetNoFill();
	}

	internal void SetLineWeight(double weight)
	{
		GetLine().SetWidth(weight);
	}

	internal void ResolveAll()
	{
		ResolveFill();
		ResolveLine();
	}

	internal void ApplyPendingFlags(RenderFlags flags)
	{
		// A resolved automatic part goes back to pending, so its next resolve re-reads the
		// source's default; custom parts and Positive states are untouched.
		if ((flags & RenderFlags.Shadow) != 0 && fillAuto && fillState == Polarity.Negative)
		{
			fillState = Polarity.Neutral;
		}
		if ((flags & RenderFlags.Glow) != 0 && lineAuto && lineState == Sign2.Minus)
		{
			lineState = Sign2.Zero;
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	private ChartAdapter GetAdapter()
	{
		return source.GetOwner();
	}

	[System.Runtime.CompilerServices.SpecialName]
	private bool HasFillSupport()
	{
		// Shadow in the source's flags enables the fill part; Glow enables the line part.
		return (source.GetFlags() & RenderFlags.Shadow) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private bool IsFillNoFill()
	{
		return GetFill().FillType == FillFormat2.FillKind.NoFill;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private bool HasLineSupport()
	{
		return (source.GetFlags() & RenderFlags.Glow) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private bool IsLineNoFill()
	{
		return GetLine().GetFill().FillType == FillFormat2.FillKind.NoFill;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private Workbook2 GetWorkbook()
	{
		return GetAdapter().GetWorkbookSettings();
	}

	private void EnsureWorksheet()
	{
		GetAdapter().RequireWorksheet();
	}

	private void NotifyChanged(MarkerStyle2 kind)
	{
		source.SetChangeKind(kind);
		// Only Fill and Line mark the owning adapter dirty; other kinds are just passed to the
		// source.
		if (kind == MarkerStyle2.Fill || kind == MarkerStyle2.Line)
		{
			GetAdapter().MarkDirty(CellEventKind.const_8, EffectFlags.NoneEffect);
		}
	}

	private void ResolveFill()
	{
		// The source is asked for the Shadow flag on every call, even when nothing is pending.
		source.RequestFlags(RenderFlags.Shadow);
		if (fillState != Polarity.Negative)
		{
			Polarity state = fillState;
			SpreadsheetGear.Color color;
			Flag flag;
			ColorValue colorValue;
			FillFormat2 fill;
			switch (state)
			{
			case Polarity.Positive:
				source.GetFillColorState(out color, out flag);
				SetFillColor(color, flag);
				fillAuto = false;
				break;
			case Polarity.Neutral:
				// Neutral uses the source's pending color: Set gives a solid fill in that color,
				// any other flag gives no fill, and fillAuto is left unchanged.
				source.GetLinePendingState(out colorValue, out flag);
				fill = GetFill();
				if (flag == Flag.Set)
				{
					fill.SetSolidColor(colorValue);
				}
				else
				{
					fill.SetNoFill();
				}
				break;
			}
			// Resolving happens once: the state becomes Negative, and later calls do nothing until
			// the state is made pending again.
			fillState = Polarity.Negative;
		}
	}

	/// <summary>
	/// Line state mirrors the fill: Plus takes the source's color state and turns lineAuto off.
	/// Zero applies a solid line of the source's width and color only when its style is Solid;
	/// any other style gives a no-fill line.
	/// </summary>
	private void ResolveLine()
	{
		source.RequestFlags(RenderFlags.Glow);
		if (lineState != Sign2.Minus)
		{
			Sign2 state = lineState;
			if (state == Sign2.Plus)
			{
				SpreadsheetGear.Color color;
				LineDashStyle2 colorStyle;
				Compare2 weight;
				source.GetLineColorState(out color, out colorStyle, out weight);
				SetLineFormat(color, colorStyle, weight);
				lineAuto = false;
			}
			else if (state == Sign2.Zero)
			{
				ColorValue colorValue;
				LineDashStyle2 style;
				float width;
				source.GetLineWeightState(out colorValue, out style, out width);
				LineFormat2 line = GetLine();
				if (style == LineDashStyle2.Solid)
				{
					line.Initialize(SpreadsheetGear.Shapes.LineDashStyle.Solid, width, colorValue);
				}
				else
				{
					line.GetFill().SetNoFill();
				}
			}
			lineState = Sign2.Minus;
			return;
		}
		// On a line that is already resolved, a pending width flag re-applies a solid line in the
		// source's color but keeps the line's current width; the style and width from the source
		// are ignored here.
		if (lineWidthPending)
		{
			ColorValue pendingColor;
			LineDashStyle2 pendingStyle;
			float pendingWidth;
			source.GetLineWeightState(out pendingColor, out pendingStyle, out pendingWidth);
			LineFormat2 pendingLine = GetLine();
			pendingLine.Initialize(SpreadsheetGear.Shapes.LineDashStyle.Solid, pendingLine.GetWidth(), pendingColor);
			lineWidthPending = false;
		}
	}

	internal ChartFormat(ChartFormat.IChartLinesSource source)
	{
		this.source = source;
	}

	/// <summary>
	/// Applies the single-format operations across a list of ChartFormat items that its source
	/// fills for one scale, and rebuilds the list when the source's version number changes.
	/// </summary>
	internal class ChartFillSettings : IWorksheetItems, SpreadsheetGear.Charts.IChartFormat
	{
		private readonly ChartFormat.ChartFillSettings.IFormatItemSource source;

		private readonly Scale scale;

		/// <summary>
		/// Cached list; GetItem reads it without refreshing, so callers must call GetCount or First
		/// before indexing.
		/// </summary>
		private readonly System.Collections.Generic.List<ChartFormat> items;

		/// <summary>
		/// Value of IsLayoutLoaded at the last rebuild; starts at zero.
		/// </summary>
		private long version;

		SpreadsheetGear.Shapes.IFillFormat SpreadsheetGear.Charts.IChartFormat.Fill
		{
			get
			{
				// Every item is resolved before the wrapper is built over the whole collection.
				ResolveFills();
				return new FillFormat(this, false);
			}
		}

		SpreadsheetGear.Shapes.ILineFormat SpreadsheetGear.Charts.IChartFormat.Line
		{
			get
			{
				ResolveLines();
				return new LineFormat(this);
			}
		}

		PropertyBag.GradientStopOps IWorksheetItems.this[int index]
		{
			get
			{
				return GetItem(index);
			}
		}

		int IWorksheetItems.Count
		{
			get
			{
				return GetCount();
			}
		}

		ShapeStyle IWorksheetItems.Style
		{
			get
			{
				return null;
			}
		}

		Workbook2 IWorksheetItems.Workbook
		{
			get
			{
				return GetWorkbook();
			}
		}

		void IWorksheetItems.Refresh()
		{
			EnsureWorksheet();
		}

		[System.Runtime.CompilerServices.SpecialName]
		private ChartFormat GetItem(int index)
		{
			return items[index];
		}

		[System.Runtime.CompilerServices.SpecialName]
		private int GetCount()
		{
			RefreshItems();
			return items.Count;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ChartFormat First()
		{
			RefreshItems();
			// An empty list makes the list indexer throw ArgumentOutOfRangeException.
			return GetItem(0);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool GetFirstFillNone()
		{
			return First().get_FillNone();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetAllFillNone(bool value)
		{
			EnsureWorksheet();
			// Count is read once before the loop, which refreshes the list; one change
			// notification then covers all items.
			for (int count = GetCount(), index = 0; index < count; index++)
			{
				GetItem(index).SetFillOverride(value);
			}
			NotifyChanged(MarkerStyle2.Fill);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool AllFillNoneEqual()
		{
			EnsureWorksheet();
			bool first = First().get_FillNone();
			// Starts at 1 because item 0 supplies the value compared against, so a single item
			// gives true. Each get_FillNone call resolves its item first.
			for (int count = GetCount(), index = 1; index < count; index++)
			{
				if (GetItem(index).get_FillNone() != first)
				{
					return false;
				}
			}
			return true;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool GetFirstLineNone()
		{
			return First().get_LineNone();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetAllLineNone(bool value)
		{
			EnsureWorksheet();
			for (int count = GetCount(), index = 0; index < count; index++)
			{
				GetItem(index).SetLineOverride(value);
			}
			NotifyChanged(MarkerStyle2.Line);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool AllLineNoneEqual()
		{
			EnsureWorksheet();
			bool first = First().get_LineNone();
			for (int count = GetCount(), index = 1; index < count; index++)
			{
				if (GetItem(index).get_LineNone() != first)
				{
					return false;
				}
			}
			return true;
		}

		internal double GetFirstLineWeight()
		{
			// The weight comes from the first item's source, not from any item's line.
			return First().GetPendingLineWeight();
		}

		[System.Runtime.CompilerServices.SpecialName]
		private ChartAdapter GetAdapter()
		{
			return source.UseLegacyLayout();
		}

		[System.Runtime.CompilerServices.SpecialName]
		private Workbook2 GetWorkbook()
		{
			return GetAdapter().GetWorkbookSettings();
		}

		private void RefreshItems()
		{
			// Any value from IsLayoutLoaded that differs from the stored one clears and refills
			// the list for this scale, then records the new value.
			if (source.IsLayoutLoaded() != version)
			{
				items.Clear();
				source.FillItems(items, scale);
				version = source.IsLayoutLoaded();
			}
		}

		private void EnsureWorksheet()
		{
			GetAdapter().RequireWorksheet();
		}

		private void NotifyChanged(MarkerStyle2 kind)
		{
			// The source receives the scale along with the kind; Fill and Line kinds also mark the
			// adapter dirty.
			source.ChangeState(kind, scale);
			if (kind == MarkerStyle2.Fill || kind == MarkerStyle2.Line)
			{
				GetAdapter().MarkDirty(CellEventKind.const_8, EffectFlags.NoneEffect);
			}
		}

		private void ResolveFills()
		{
			for (int count = GetCount(), index = 0; index < count; index++)
			{
				GetItem(index).ResolveFill();
			}
		}

		private void ResolveLines()
		{
			for (int count = GetCount(), index = 0; index < count; index++)
			{
				GetItem(index).ResolveLine();
			}
		}

		internal ChartFillSettings(ChartFormat.ChartFillSettings.IFormatItemSource source, Scale scale)
		{
			this.source = source;
			this.scale = scale;
			items = new System.Collections.Generic.List<ChartFormat>();
		}

		/// <summary>
		/// Supplies the adapter, a version number, the items for a scale, and the change
		/// notification.
		/// </summary>
		internal interface IFormatItemSource
		{
			ChartAdapter UseLegacyLayout();

			long IsLayoutLoaded();

			void FillItems(System.Collections.Generic.List<ChartFormat> items, Scale scale);

			void ChangeState(MarkerStyle2 kind, Scale scale);
		}
	}

	private sealed class ChartElementSkipper
	{
		public ElementReader Reader;

		/// <summary>
		/// Skips each child element, whatever its name.
		/// </summary>
		internal void ProcessElement()
		{
			string name = Reader.GetLocalName();
			if (name != "applyToFront" && name != "applyToSides" && name != "applyToEnd" && name != "pictureFormat" && name != "pictureStackUnit")
			{
				Reader.SkipElement();
				return;
			}
			Reader.SkipElement();
		}
	}

	private sealed class ShapePropertyReader
	{
		public ElementReader Reader;

		public bool ApplyFill;

		public bool ApplyLine;

		public double LineWidth;

		public ChartFormat Format;

		/// <summary>
		/// bwMode goes to ReportError; any other attribute is skipped.
		/// </summary>
		internal void ReadBlackWhite()
		{
			string name = Reader.GetLocalName();
			if (name == "bwMode")
			{
				Reader.ReportError();
				return;
			}
			Reader.SkipAttribute();
		}

		internal void ReadShapeElement()
		{
			string name = Reader.GetLocalName();
			switch (name)
			{
			case "blipFill":
			case "solidFill":
			case "noFill":
			case "pattFill":
			case "grpFill":
			case "gradFill":
				// Fill elements are read only when fill is supported; otherwise they are skipped.
				if (ApplyFill)
				{
					// Marking the fill custom and resolved first keeps a pending default from
					// overwriting the fill that ReadFill reads on the next ResolveFill.
					Format.SetFillOverride(false);
					Format.ReadFill(Reader);
					return;
				}
				Reader.SkipElement();
				return;
			case "effectLst":
			case "effectDag":
			case "sp3d":
			case "scene3d":
			case "extLst":
				Reader.SkipElement();
				return;
			case "ln":
				// An ln element without line support goes to ReportError rather than being
				// skipped.
				if (!ApplyLine)
				{
					Reader.ReportError();
					return;
				}
				Format.SetLineOverride(false);
				if (!Format.ReadLine(Reader, (int)PropertyBag.PointsToEmu(LineWidth)))
				{
					// The flag must be set after SetLineOverride(false), which clears it. When
					// ReadLine returns false, the next ResolveLine re-applies a solid line with
					// the source's color and keeps the width already on the line.
					Format.lineWidthPending = true;
				}
				return;
			// Geometry and transform elements go to ReportError, and unknown elements are skipped.
			case "custGeom":
			case "prstGeom":
			case "xfrm":
				Reader.ReportError();
				return;
			default:
				Reader.SkipElement();
				return;
			}
		}
	}

	/// <summary>
	/// GetFlags decides which parts exist, and RequestFlags is called at the start of each resolve.
	/// </summary>
	internal interface IChartLinesSource
	{
		ChartAdapter GetOwner();

		RenderFlags GetFlags();

		void RequestFlags(RenderFlags flags);

		/// <summary>
		/// Read by the Positive fill resolve.
		/// </summary>
		void GetFillColorState(out SpreadsheetGear.Color color, out Flag flag);

		/// <summary>
		/// Read by the Plus line resolve and passed to SetLineFormat.
		/// </summary>
		void GetLineColorState(out SpreadsheetGear.Color color, out LineDashStyle2 style, out Compare2 weight);

		/// <summary>
		/// Read by the Neutral fill resolve.
		/// </summary>
		void GetLinePendingState(out ColorValue color, out Flag flag);

		/// <summary>
		/// Read by the Zero line resolve, by the pending-width re-apply and by
		/// GetPendingLineWeight.
		/// </summary>
		void GetLineWeightState(out ColorValue color, out LineDashStyle2 style, out float width);

		void SetChangeKind(MarkerStyle2 kind);
	}
}
