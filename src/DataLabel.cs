/*
 * Holds a chart data label's formatting: number format id, color, a bit set of display options,
 * position, raw rotation and an optional rich text body. It reads that state from XML elements and
 * from a binary record stream, and writes it back as binary records. Through explicit interface
 * members the label hosts its own TextBody, ElementLayout and ChartSeriesReference, and most of
 * those members forward to the IDataLabelSource. The text body is created lazily and released when
 * emptied, so a null textBody means no custom text. The constructor creates the three helper
 * objects and Detach nulls them, after which the label must not be used.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Charts;

internal class DataLabel : TextBody.ITextBodyHost, IItemCollection, ElementLayout.IChartHost, ChartSeriesReference.ISeriesHost
{
	/// <summary>
	/// Supplies label defaults and reacts to text changes for the owner of this label; most
	/// explicit host members below forward here, so it must be set before they run.
	/// </summary>
	internal interface IDataLabelSource
	{
		[SpecialName]
		bool UseLegacyLayout();

		[SpecialName]
		void SetDeleted(bool value);

		[SpecialName]
		int Refresh();

		CellFormat GetTextBody(bool create);

		string GetText();

		[SpecialName]
		bool HasLinkedData();

		[SpecialName]
		bool IsShown();

		bool ValidateText(bool value);

		void ClearText();

		void SetTextBody(CellFormat format);
	}

	/// <summary>
	/// May be null when built through the single-argument constructor; every member that calls into
	/// it needs SetDataSource first.
	/// </summary>
	private IDataLabelSource dataSource;

	/// <summary>
	/// Created only on demand by GetOrCreateRichText and set back to null by ReleaseRichText, so
	/// null stands for "no custom text or text properties".
	/// </summary>
	private TextBody textBody;

	private ChartSeriesReference seriesReference;

	private ChartElementState elementState;

	private ElementLayout layout;

	/// <summary>
	/// The one-argument constructor and ReadFrom leave this unset; InitializeDefaults sets it to 1.
	/// </summary>
	private ushort numFormatId;

	private int colorArgb;

	/// <summary>
	/// Bit set behind the paired Is/Set accessors; ReadFrom and CopyFrom replace it wholesale, and
	/// WriteWithOptions writes an adjusted copy.
	/// </summary>
	private LabelFlags flags;

	private DataLabelPosition position;

	/// <summary>
	/// Raw stored value, not degrees; GetRotationDegrees and SetRotationDegrees convert between the
	/// two.
	/// </summary>
	private ushort rotation;

	[SpecialName]
	ChartAdapter ChartSeriesReference.ISeriesHost.UseLegacyLayout()
	{
		return GetChartPart();
	}

	/// <summary>
	/// Despite the member name, this returns the label's custom plain text, or null when no text
	/// body exists.
	/// </summary>
	[SpecialName]
	string ChartSeriesReference.ISeriesHost.IsLayoutLoaded()
	{
		return GetCustomText();
	}

	/// <summary>
	/// Creates the text body if needed so linked text always has somewhere to go.
	/// </summary>
	[SpecialName]
	void ChartSeriesReference.ISeriesHost.SetLinkedText(string text)
	{
		GetOrCreateRichText().SetText(text);
	}

	ChartSeriesReference ChartSeriesReference.ISeriesHost.GetSeries(Source source)
	{
		return null;
	}

	void ChartSeriesReference.ISeriesHost.GetPlotOptions(Source source, out Permissions permissions, out Density density)
	{
		permissions = Permissions.NonePerm;
		density = Density.Sparse;
	}

	/// <summary>
	/// True only for Source.User, the source the constructor gives seriesReference.
	/// </summary>
	bool ChartSeriesReference.ISeriesHost.UsesDefaultValues(Source source)
	{
		return source == Source.User;
	}

	bool ChartSeriesReference.ISeriesHost.HasLinkedText(Source source)
	{
		return true;
	}

	[SpecialName]
	ChartAdapter ElementLayout.IChartHost.UseLegacyLayout()
	{
		return GetChartPart();
	}

	[SpecialName]
	bool ElementLayout.IChartHost.IsLayoutLoaded()
	{
		return false;
	}

	[SpecialName]
	bool ElementLayout.IChartHost.Refresh()
	{
		return false;
	}

	bool TextBody.ITextBodyHost.UseLegacyLayout
	{
		get { return true; }
	}

	bool TextBody.ITextBodyHost.HasCustomRunFormat(bool value)
	{
		return dataSource.ValidateText(value);
	}

	PropertyBag.GradientStopOps TextBody.ITextBodyHost.Properties
	{
		get { return null; }
	}

	Worksheet2 TextBody.ITextBodyHost.Worksheet
	{
		get { return GetWorksheet(); }
	}

	void TextBody.ITextBodyHost.NotifyState(ObjectChangeKind kind)
	{
		dataSource.ClearText();
	}

	CellFormat TextBody.ITextBodyHost.GetDefaultRunFormat(bool create)
	{
		return dataSource.GetTextBody(create);
	}

	string TextBody.ITextBodyHost.GetFallbackText()
	{
		return dataSource.GetText();
	}

	void TextBody.ITextBodyHost.Refresh()
	{
		RefreshChart();
	}

	/// <summary>
	/// Reports rotation to the text body as the negated degree value, so a stored 30 gives angle
	/// -30. Legacy layout short-circuits with angle 1000, and a degree value of 255 is reported as
	/// stacked text. Otherwise the angle counts as default only when the source is not shown and
	/// the degrees equal the source's Refresh result.
	/// </summary>
	void TextBody.ITextBodyHost.GetRotation(out double angle, out bool stacked, out bool isDefault)
	{
		angle = 0.0;
		stacked = false;
		isDefault = true;
		bool shown = dataSource.IsShown();
		if (dataSource.UseLegacyLayout())
		{
			angle = 1000.0;
			return;
		}
		int num = GetRotationDegrees();
		if (num == 255)
		{
			stacked = true;
			isDefault = false;
			return;
		}
		angle = -num;
		isDefault = !shown && num == dataSource.Refresh();
	}

	/// <summary>
	/// Inverts GetRotation: angle 45 gives num -45, which SetRotationDegrees stores as 135. A num
	/// of 1000 is stored as 0 and marks the source through SetDeleted(true). Stacked text is stored
	/// as degree value 255. Every other call passes false to SetDeleted.
	/// </summary>
	void TextBody.ITextBodyHost.SetRotation(double angle, bool stacked)
	{
		int num = (int)(-angle);
		bool special = false;

		if (num == 1000)
		{
			special = true;
			num = 0;
		}
		else if (stacked)
		{
			num = 255;
		}

		SetRotationDegrees(num);
		dataSource.SetDeleted(special);
	}

	void TextBody.ITextBodyHost.ApplyRunFormat(CellFormat format)
	{
		dataSource.SetTextBody(format);
	}

	void IItemCollection.Refresh()
	{
		RefreshChart();
	}

	/// <summary>
	/// There is exactly one item, so the index is ignored and the text body is created on demand.
	/// </summary>
	TextBody IItemCollection.GetShape(int index)
	{
		return GetOrCreateRichText();
	}

	/// <summary>
	/// Change notifications through the collection interface are not supported and always throw.
	/// </summary>
	void IItemCollection.NotifyState(ObjectChangeKind kind)
	{
		throw new NotSupportedException();
	}

	int IItemCollection.Count
	{
		get { return 1; }
	}

	[SpecialName]
	internal bool IsAutoText()
	{
		return (flags & LabelFlags.flag_7) != 0;
	}

	[SpecialName]
	internal void SetAutoText(bool value)
	{
		if (value)
		{
			flags |= LabelFlags.flag_7;
		}
		else
		{
			flags &= ~LabelFlags.flag_7;
		}
	}

	[SpecialName]
	internal bool IsAutoColor()
	{
		return (flags & LabelFlags.flag_0) != 0;
	}

	[SpecialName]
	internal void SetAutoColor(bool value)
	{
		if (value)
		{
			flags |= LabelFlags.flag_0;
		}
		else
		{
			flags &= ~LabelFlags.flag_0;
		}
	}

	[SpecialName]
	internal bool HasLeaderLines()
	{
		return (flags & LabelFlags.flag_4) != 0;
	}

	[SpecialName]
	internal void SetLeaderLines(bool value)
	{
		if (value)
		{
			flags |= LabelFlags.flag_4;
		}
		else
		{
			flags &= ~LabelFlags.flag_4;
		}
	}

	[SpecialName]
	internal bool IsTextFormatted()
	{
		return (flags & LabelFlags.flag_6) != 0;
	}

	[SpecialName]
	internal void SetTextFormatted(bool value)
	{
		if (value)
		{
			flags |= LabelFlags.flag_6;
		}
		else
		{
			flags &= ~LabelFlags.flag_6;
		}
	}

	[SpecialName]
	internal bool IsCustomLabel()
	{
		return (flags & LabelFlags.flag_5) != 0;
	}

	[SpecialName]
	internal void SetCustomLabel(bool value)
	{
		if (value)
		{
			flags |= LabelFlags.flag_5;
		}
		else
		{
			flags &= ~LabelFlags.flag_5;
		}
	}

	[SpecialName]
	internal ushort GetNumFormatId()
	{
		return numFormatId;
	}

	[SpecialName]
	internal void SetNumFormatId(ushort value)
	{
		numFormatId = value;
	}

	[SpecialName]
	internal ChartFormat GetShapeFormat()
	{
		return elementState.Content();
	}

	[SpecialName]
	internal ChartAdapter GetChartPart()
	{
		return elementState.Owner();
	}

	/// <summary>
	/// Reads the text without creating a text body, so calling it has no side effects.
	/// </summary>
	[SpecialName]
	internal string GetCustomText()
	{
		if (textBody == null)
		{
			return null;
		}
		return textBody.GetPlainText();
	}

	[SpecialName]
	internal DataLabelPosition GetPosition()
	{
		return position;
	}

	[SpecialName]
	internal void SetPosition(DataLabelPosition value)
	{
		position = value;
	}

	[SpecialName]
	internal ChartSeriesReference GetFormatting()
	{
		return seriesReference;
	}

	/// <summary>
	/// Uses the first run of the custom text when runs exist; otherwise it asks the source for its
	/// default without creating one (create is false).
	/// </summary>
	[SpecialName]
	internal CellFormat GetTextBody()
	{
		if (HasCustomText())
		{
			return textBody.FirstRun;
		}
		return dataSource.GetTextBody(false);
	}

	[SpecialName]
	internal IFont GetFont()
	{
		return GetCharacters().Characters.Font;
	}

	[SpecialName]
	internal ChartElementState GetShapeStyle()
	{
		return elementState;
	}

	[SpecialName]
	internal bool HasCustomText()
	{
		return textBody != null && textBody.HasRuns;
	}

	[SpecialName]
	internal bool HasRichText()
	{
		return textBody != null && textBody.HasText;
	}

	/// <summary>
	/// Center is the implied alignment when no text body exists.
	/// </summary>
	[SpecialName]
	internal HAlign GetHorizontalAlign()
	{
		if (textBody != null)
		{
			return textBody.HorizontalAlignment;
		}
		return HAlign.Center;
	}

	[SpecialName]
	internal void SetHorizontalAlign(HAlign value)
	{
		// Setting Center on a label with no text body is a no-op, which avoids allocating a body
		// just to hold the default.
		if (textBody != null || value != HAlign.Center)
		{
			GetOrCreateRichText().HorizontalAlignment = value;
		}
	}

	[SpecialName]
	internal ElementLayout GetTextProperties()
	{
		return layout;
	}

	[SpecialName]
	internal int GetColorArgb()
	{
		return colorArgb;
	}

	[SpecialName]
	internal void SetColorArgb(int value)
	{
		colorArgb = value;
	}

	[SpecialName]
	internal ushort GetRotation()
	{
		return rotation;
	}

	[SpecialName]
	internal void SetRotation(ushort value)
	{
		rotation = value;
	}

	/// <summary>
	/// Maps raw rotation to signed degrees. Values 0 to 90 pass through. Values 91 to 180 become
	/// negative, so 135 gives 90 - 135 = -45. Anything above 180 returns 255.
	/// </summary>
	[SpecialName]
	internal int GetRotationDegrees()
	{
		int num = rotation;
		if (num > 90)
		{
			if (num <= 180)
			{
				return 90 - num;
			}
			return 255;
		}
		return num;
	}

	[SpecialName]
	internal void SetRotationDegrees(int value)
	{
		if (value < 0)
		{
			rotation = (ushort)(90 - value);
		}
		else
		{
			rotation = (ushort)value;
		}
	}

	[SpecialName]
	internal bool IsBubbleSizeShown()
	{
		return (flags & LabelFlags.flag_11) != 0;
	}

	[SpecialName]
	internal void SetBubbleSizeShown(bool value)
	{
		if (value)
		{
			flags |= LabelFlags.flag_11;
		}
		else
		{
			flags &= ~LabelFlags.flag_11;
		}
	}

	[SpecialName]
	internal bool IsLegendKeyShown()
	{
		return (flags & LabelFlags.flag_1) != 0;
	}

	[SpecialName]
	internal void SetLegendKeyShown(bool value)
	{
		if (value)
		{
			flags |= LabelFlags.flag_1;
		}
		else
		{
			flags &= ~LabelFlags.flag_1;
		}
	}

	[SpecialName]
	internal bool IsCategoryNameShown()
	{
		return (flags & LabelFlags.flag_12) != 0;
	}

	[SpecialName]
	internal void SetCategoryNameShown(bool value)
	{
		if (value)
		{
			flags |= LabelFlags.flag_12;
		}
		else
		{
			flags &= ~LabelFlags.flag_12;
		}
	}

	[SpecialName]
	internal bool IsPercentShown()
	{
		return (flags & LabelFlags.flag_10) != 0;
	}

	[SpecialName]
	internal void SetPercentShown(bool value)
	{
		if (value)
		{
			flags |= LabelFlags.flag_10;
		}
		else
		{
			flags &= ~LabelFlags.flag_10;
		}
	}

	[SpecialName]
	internal bool IsValueShown()
	{
		return (flags & LabelFlags.flag_2) != 0;
	}

	[SpecialName]
	internal void SetValueShown(bool value)
	{
		if (value)
		{
			flags |= LabelFlags.flag_2;
		}
		else
		{
			flags &= ~LabelFlags.flag_2;
		}
	}

	[SpecialName]
	internal IDataLabelSource GetDataSource()
	{
		return dataSource;
	}

	[SpecialName]
	internal void SetDataSource(IDataLabelSource source)
	{
		dataSource = source;
	}

	[SpecialName]
	internal Workbook2 GetChartSettings()
	{
		return GetChartPart().GetWorkbookSettings();
	}

	[SpecialName]
	internal Worksheet2 GetWorksheet()
	{
		return GetChartPart().GetWorksheet();
	}

	internal void ResetRichText()
	{
		if (textBody != null)
		{
			textBody.FinishRuns();
		}
	}

	/// <summary>
	/// Order matters: the text body and range state are released while the helper objects still
	/// exist, and only then are the references nulled. Afterwards any member that touches
	/// seriesReference, elementState or layout fails with a NullReferenceException.
	/// </summary>
	internal void Detach(Worksheet2 worksheet)
	{
		ReleaseRichText();
		seriesReference.ClearRangeState(worksheet);
		elementState.Detach();
		layout.Reset();
		seriesReference = null;
		elementState = null;
		layout = null;
	}

	internal void ApplyStyleSet(FormulaNodes.NodeVisitor visitor)
	{
		seriesReference.Render(visitor);
	}

	internal void ClearFormatting()
	{
		seriesReference.ResetPointIndex();
	}

	internal void SyncFormatting()
	{
		seriesReference.RefreshSeriesCache();
	}

	/// <summary>
	/// Turns on flag_0 and flag_7, so IsAutoColor and IsAutoText both return true. withLeaderLines
	/// also sets flag_4 and flag_5, the bits read by HasLeaderLines and IsCustomLabel. The helper
	/// objects are reset too, but an existing text body is kept.
	/// </summary>
	internal void InitializeDefaults(bool withLeaderLines)
	{
		numFormatId = 1;
		colorArgb = SystemColors.WindowText.ToArgb();
		flags = LabelFlags.flag_0 | LabelFlags.flag_7;
		if (withLeaderLines)
		{
			flags |= LabelFlags.flag_4 | LabelFlags.flag_5;
		}
		position = DataLabelPosition.Automatic;
		rotation = 0;
		seriesReference.ResetAll();
		elementState.Reset();
		layout.ResetToDefaults();
	}

	/// <summary>
	/// Scalar fields are copied directly and the helper objects copy themselves. Our text body is
	/// always released first, so when other has none this label ends with none as well; otherwise
	/// the copy is a clone hosted by this label.
	/// </summary>
	internal void CopyFrom(DataLabel other, FormulaNodes.ChartEventArgs args)
	{
		numFormatId = other.numFormatId;
		colorArgb = other.colorArgb;
		flags = other.flags;
		position = other.position;
		rotation = other.rotation;
		seriesReference.CopyFrom(other.seriesReference, args);
		elementState.CopyFrom(other.elementState);
		layout.CopyFrom(other.layout);
		ReleaseRichText();
		if (other.textBody != null)
		{
			textBody = other.textBody.Clone(this);
		}
	}

	/// <summary>
	/// Compares cheap scalar fields first and short-circuits. The element state comparison runs
	/// only when everything else already matches. For layouts, only their automatic setting is
	/// compared.
	/// </summary>
	internal bool IsSameAs(DataLabel other)
	{
		if (numFormatId == other.numFormatId && colorArgb == other.colorArgb && flags == other.flags && position == other.position && rotation == other.rotation && layout.IsAutomatic() == other.layout.IsAutomatic() && AreFormattingsEqual(other) && AreTextsEqual(other))
		{
			return elementState.IsSameAs(other.elementState);
		}
		return false;
	}

	internal bool AreTextsEqual(DataLabel other)
	{
		return ChartPositionHelper.AreEquivalentLayouts(textBody, other.textBody);
	}

	internal bool AreFormattingsEqual(DataLabel other)
	{
		return ChartPositionHelper.AreEquivalentSeriesFormats(seriesReference.GetNumberFormat(), other.seriesReference.GetNumberFormat());
	}

	internal void ApplyTextBody(CellFormat format)
	{
		ApplyTextBodies(format, null);
	}

	internal void ApplyTextBodies(CellFormat format, CellFormat previousFormat)
	{
		if (textBody != null)
		{
			textBody.ApplyRunFormatting(format, previousFormat);
		}
	}

	/// <summary>
	/// Trimming can leave the body with neither runs nor text, so it is released in that case to
	/// keep null meaning "no custom text".
	/// </summary>
	internal void SetTextVisible(bool value)
	{
		if (textBody != null)
		{
			textBody.TrimRuns(value);
			ReleaseRichTextIfEmpty();
		}
	}

	internal void TrimRichText()
	{
		if (textBody != null)
		{
			textBody.ResetText();
			ReleaseRichTextIfEmpty();
		}
	}

	internal CharactersView GetCharacters()
	{
		return new CharactersView(this);
	}

	internal TextBody GetOrCreateRichText()
	{
		if (textBody == null)
		{
			textBody = new TextBody(this, null);
		}
		return textBody;
	}

	internal void ReleaseRichText()
	{
		if (textBody != null)
		{
			textBody.DetachRuns();
			textBody = null;
		}
	}

	internal void ReleaseRichTextIfEmpty()
	{
		if (textBody != null && !textBody.HasRuns && !textBody.HasText)
		{
			ReleaseRichText();
		}
	}

	internal void ReadTextProperties(ElementReader reader)
	{
		GetOrCreateRichText().BindToSource(reader);
	}

	/// <summary>
	/// Decides whether a text properties element is needed. When the source is shown, that happens
	/// for non-legacy layout. When it is not shown, it happens when the raw rotation differs from
	/// the source's Refresh value, and the body is then created so it can be written. Otherwise the
	/// body is written only if it holds something non-default: the force flag, non-center
	/// alignment, text, several runs, or a first run that the source rejects or that differs from
	/// the source default.
	/// </summary>
	internal void WriteDataLabel(ElementWriter2 writer, string prefix, bool force)
	{
		bool flag;
		if (dataSource.IsShown())
		{
			flag = !dataSource.UseLegacyLayout();
		}
		else
		{
			flag = rotation != dataSource.Refresh();
		}
		if (flag)
		{
			GetOrCreateRichText();
		}
		if (textBody != null && (force || flag || textBody.HorizontalAlignment != HAlign.Center || textBody.HasText || textBody.HasMultipleRuns || (textBody.HasRuns && (dataSource.ValidateText(false) || textBody.FirstRun != dataSource.GetTextBody(true)))))
		{
			textBody.WriteLines(writer, "c", prefix);
		}
	}

	/// <summary>
	/// Dispatches on a hash of the element name, then confirms with an exact string compare; a hash
	/// hit with a different name is reported as an error. The separator and showSerName elements
	/// are skipped. Each recognised setting also marks the matching part of the point's read state.
	/// </summary>
	internal void ReadLabelElement(ElementReader reader, ChartBuilder2.BarGroupBuilder.SeriesBuilder.PointBuilder.ReadState state)
	{
		string name = reader.GetLocalName();
		switch (StringHasher.ComputeHash(name))
		{
		case 1787359420u:
			if (name == "separator")
			{
				reader.SkipElement();
				break;
			}
			reader.ReportError();
			break;
		case 187049056u:
			if (name == "spPr")
			{
				GetShapeFormat().ReadShapeDefaults(reader);
				state.SetMarkerFormat(true);
			}
			else
			{
				reader.ReportError();
			}
			break;
		case 156153651u:
			if (name == "dLblPos")
			{
				// Starts from Automatic, so an unknown position value is reported as an error but
				// still leaves the label at Automatic.
				DataLabelPosition labelPosition = DataLabelPosition.Automatic;
				string gvmlString = reader.ReadStringVal();
				switch (StringHasher.ComputeHash(gvmlString))
				{
				case 1791888364u:
					if (gvmlString == "outEnd")
					{
						labelPosition = DataLabelPosition.OutsideEnd;
					}
					else
					{
						reader.ReportError();
					}
					break;
				case 2232383715u:
					if (gvmlString == "inBase")
					{
						labelPosition = DataLabelPosition.InsideBase;
					}
					else
					{
						reader.ReportError();
					}
					break;
				case 4094158427u:
					if (gvmlString == "inEnd")
					{
						labelPosition = DataLabelPosition.InsideEnd;
					}
					else
					{
						reader.ReportError();
					}
					break;
				case 3876335077u:
					if (gvmlString == "b")
					{
						labelPosition = DataLabelPosition.Below;
					}
					else
					{
						reader.ReportError();
					}
					break;
				case 3909890315u:
					if (gvmlString == "l")
					{
						labelPosition = DataLabelPosition.Left;
					}
					else
					{
						reader.ReportError();
					}
					break;
				case 4065585376u:
					if (gvmlString == "ctr")
					{
						labelPosition = DataLabelPosition.Center;
					}
					else
					{
						reader.ReportError();
					}
					break;
				case 727414158u:
					if (gvmlString == "bestFit")
					{
						labelPosition = DataLabelPosition.BestFit;
					}
					else
					{
						reader.ReportError();
					}
					break;
				case 4144776981u:
					if (gvmlString == "r")
					{
						labelPosition = DataLabelPosition.Right;
					}
					else
					{
						reader.ReportError();
					}
					break;
				case 4044111267u:
					if (gvmlString == "t")
					{
						labelPosition = DataLabelPosition.Above;
					}
					else
					{
						reader.ReportError();
					}
					break;
				default:
					reader.ReportError();
					break;
				}
				SetPosition(labelPosition);
				state.SetFillFormat(true);
			}
			else
			{
				reader.ReportError();
			}
			break;
		case 1817100243u:
			if (name == "showVal")
			{
				SetValueShown(reader.ReadToggleElement());
				state.SetFillFormat(true);
			}
			else
			{
				reader.ReportError();
			}
			break;
		case 1904240470u:
			if (name == "numFmt")
			{
				GetFormatting().ReadRangeFormula(reader);
				state.SetTextFormat(true);
			}
			else
			{
				reader.ReportError();
			}
			break;
		case 2552311843u:
			if (name == "txPr")
			{
				ReadTextProperties(reader);
			}
			else
			{
				reader.ReportError();
			}
			break;
		case 2896250363u:
			if (name == "showBubbleSize")
			{
				SetBubbleSizeShown(reader.ReadToggleElement());
				state.SetFillFormat(true);
			}
			else
			{
				reader.ReportError();
			}
			break;
		case 3493545317u:
			if (name == "showPercent")
			{
				SetPercentShown(reader.ReadToggleElement());
				state.SetFillFormat(true);
			}
			else
			{
				reader.ReportError();
			}
			break;
		case 3511514515u:
			if (name == "showCatName")
			{
				SetCategoryNameShown(reader.ReadToggleElement());
				state.SetFillFormat(true);
			}
			else
			{
				reader.ReportError();
			}
			break;
		case 514203028u:
			if (name == "showLegendKey")
			{
				SetLegendKeyShown(reader.ReadToggleElement());
				state.SetFillFormat(true);
			}
			else
			{
				reader.ReportError();
			}
			break;
		case 774321037u:
			if (name == "showSerName")
			{
				reader.SkipElement();
			}
			else
			{
				reader.ReportError();
			}
			break;
		default:
			reader.ReportError();
			break;
		}
	}

	/// <summary>
	/// Fields are consumed in the same order WriteWithOptions emits them. An alignment byte outside
	/// 1, 2, 3, 4 and 7 leaves the current alignment unchanged.
	/// </summary>
	internal void ReadFrom(BiffRecordWriter reader)
	{
		int align = reader.ReadByte();
		switch (align)
		{
		case 1:
			SetHorizontalAlign(HAlign.Left);
			break;
		case 2:
			SetHorizontalAlign(HAlign.Center);
			break;
		case 3:
			SetHorizontalAlign(HAlign.Right);
			break;
		case 4:
			SetHorizontalAlign(HAlign.Justify);
			break;
		case 7:
			SetHorizontalAlign(HAlign.Distributed);
			break;
		}
		reader.ReadByte();
		numFormatId = reader.ReadUInt16();
		reader.SkipBytes(4);
		layout.ResetSecondaryData(reader);
		flags = (LabelFlags)reader.ReadUInt16();
		colorArgb = reader.ReadColor().ToArgb();
		int num = reader.ReadUInt16();
		// Only the low four bits carry the position. A stored Custom becomes Automatic with
		// automatic positioning switched off on the layout.
		position = (DataLabelPosition)(num & 15);
		if (position == DataLabelPosition.Custom)
		{
			GetTextProperties().SetAutoPosition(false);
			position = DataLabelPosition.Automatic;
		}
		rotation = reader.ReadUInt16();
		// The auto-color flag is never kept after reading: it is cleared and the color is forced
		// to the system window text color.
		if (IsAutoColor())
		{
			SetAutoColor(false);
			colorArgb = SystemColors.WindowText.ToArgb();
		}
	}

	internal void WriteRichTextBody(BiffRecordWriter writer, bool defaultOnly)
	{
		// Clears auto color before writing, so writing changes the flags as a side effect.
		SetAutoColor(false);
		GetOrCreateRichText().ApplyColor(writer, colorArgb, defaultOnly);
	}

	internal void WriteTo(BiffRecordWriter writer)
	{
		WriteWithOptions(writer, Grade.A, 0, 0);
	}

	/// <summary>
	/// Writes the main text record, then window data, layout defaults, rich text parts and the
	/// series formatting. Only a non-zero grade adds element state and a link record carrying
	/// grade, first and second. The block is always closed at the end.
	/// </summary>
	internal void WriteWithOptions(BiffRecordWriter writer, Grade grade, int first, int second)
	{
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Text);
		int val;
		switch (GetHorizontalAlign())
		{
		case HAlign.Left:
			val = 1;
			break;
		case HAlign.Center:
			val = 2;
			break;
		case HAlign.Right:
			val = 3;
			break;
		case HAlign.Justify:
			val = 4;
			break;
		case HAlign.Distributed:
			val = 7;
			break;
		default:
			val = 2;
			break;
		}
		writer.WriteByte((byte)val);
		writer.WriteByte(2);
		writer.WriteShort(numFormatId);
		GetColorIndices(writer, out var argb, out var colorIndex);
		writer.WriteColor(argb);
		bool linked = dataSource.HasLinkedData();
		layout.WriteSecondaryRecord(writer, linked);
		// flag_0 and flag_7 are stripped from the written copy only. flag_9 is added when both
		// category name and percent are shown; the field itself is unchanged.
		LabelFlags labelFlags = flags;
		labelFlags &= ~LabelFlags.flag_0;
		labelFlags &= ~LabelFlags.flag_7;
		if (IsCategoryNameShown() && IsPercentShown())
		{
			labelFlags |= LabelFlags.flag_9;
		}
		writer.WriteShort((int)labelFlags);
		writer.WriteShort(colorIndex);
		DataLabelPosition labelPosition = position;
		// Only a linked label written with Grade.E and a non-automatic layout position is written
		// as Custom, the value ReadFrom turns back into Automatic.
		if (linked && grade == Grade.E && !GetTextProperties().IsAutoPosition())
		{
			labelPosition = DataLabelPosition.Custom;
		}
		int val2 = (int)labelPosition & 15;
		writer.WriteShort(val2);
		writer.WriteShort(rotation);
		writer.FinishRecord();
		writer.WriteWindow2();
		layout.WriteSecondaryDefaultRecord(writer, linked);
		WriteRichTextParts(writer);
		// Series cache is refreshed immediately before the series formatting is written so the
		// binary output reflects current data.
		SyncFormatting();
		seriesReference.WriteBinary(writer);
		if (grade != 0)
		{
			elementState.WriteTo(writer);
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ObjectLink);
			writer.WriteShort((int)grade);
			writer.WriteShort(first);
			writer.WriteShort(second);
			writer.FinishRecord();
		}
		writer.WriteEndOfBlock();
	}

	internal void WriteRichTextParts(BiffRecordWriter writer)
	{
		if (textBody != null)
		{
			textBody.WriteDefaultRunProperties(writer);
			textBody.WriteRuns(writer);
		}
	}

	/// <summary>
	/// Matches the text color to the closest palette entry, then returns that entry's own ARGB, so
	/// the written color and the index always agree. The color comes from the first custom run when
	/// one exists, and from the system window text color otherwise.
	/// </summary>
	internal void GetColorIndices(BiffRecordWriter writer, out int argb, out int colorIndex)
	{
		Workbook2 theme = writer.GetBook();
		Color seriesColor;
		if (HasCustomText())
		{
			seriesColor = GetTextBody().GetColor().ToColor(theme, true);
		}
		else
		{
			seriesColor = SystemColors.WindowText;
		}
		int index = (colorIndex = theme.FindClosestColorIndex(seriesColor));
		argb = theme.GetPaletteColor(index).ToArgb();
	}

	/// <summary>
	/// Host refresh requests from both the text body and the item collection end here.
	/// </summary>
	private void RefreshChart()
	{
		GetChartPart().RequireWorksheet();
	}

	internal DataLabel(ChartAdapter chart)
		: this(chart, null)
	{
	}

	/// <summary>
	/// The helper objects are always created here, so they are non-null until Detach. The source
	/// may be null and must then be supplied through SetDataSource before any forwarding member
	/// runs.
	/// </summary>
	internal DataLabel(ChartAdapter chart, IDataLabelSource source)
	{
		seriesReference = new ChartSeriesReference(this, Source.User);
		elementState = new ChartElementState(chart, Phase.Stop);
		layout = new ElementLayout(this);
		dataSource = source;
	}
}
