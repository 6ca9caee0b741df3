/// <summary>
/// Implements a chart legend behind the public ILegend interface. Position, orientation and overlay
/// are kept in fields, and the other work goes to three parts it creates: a ChartElementState for
/// the frame, a DataLabel for text formatting and an ElementLayout for placement and size. The
/// legend is also the label's source and the layout's host, and it answers their callbacks.
/// LegendEntry holds per-entry override formatting and falls back to the legend label's text body.
/// Data is read and written as XML, with a LegendXmlReader routing each child element, and as
/// binary records: a header record followed by a nested block.
/// </summary>
internal class ChartLegend : DataLabel.IDataLabelSource, ElementLayout.IChartHost, SpreadsheetGear.Charts.ILegend
{
	/// <summary>
	/// One legend entry's override, made of a deleted flag and a DataLabel that exists only while
	/// the entry has its own formatting.
	/// </summary>
	internal class LegendEntry : DataLabel.IDataLabelSource
	{
		private ChartAdapter owner;

		private DataLabel label;

		private bool isDeleted;

		[System.Runtime.CompilerServices.SpecialName]
		bool DataLabel.IDataLabelSource.UseLegacyLayout()
		{
			return false;
		}

		[System.Runtime.CompilerServices.SpecialName]
		void DataLabel.IDataLabelSource.SetDeleted(bool a_0)
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		int DataLabel.IDataLabelSource.Refresh()
		{
			return 0;
		}

		CellFormat DataLabel.IDataLabelSource.GetTextBody(bool a_0)
		{
			// An entry returns the legend label's text body instead of its own, so its text starts
			// from the legend's formatting.
			return this.owner.GetLegend().label.GetTextBody();
		}

		string DataLabel.IDataLabelSource.GetText()
		{
			return null;
		}

		bool DataLabel.IDataLabelSource.ValidateText(bool a_0)
		{
			return false;
		}

		[System.Runtime.CompilerServices.SpecialName]
		bool DataLabel.IDataLabelSource.HasLinkedData()
		{
			return false;
		}

		[System.Runtime.CompilerServices.SpecialName]
		bool DataLabel.IDataLabelSource.IsShown()
		{
			return false;
		}

		void DataLabel.IDataLabelSource.ClearText()
		{
		}

		void DataLabel.IDataLabelSource.SetTextBody(CellFormat a_0)
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool GetIsDeleted()
		{
			return this.isDeleted;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool HasFormatting()
		{
			return this.label != null;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal DataLabel Formatting()
		{
			return this.label;
		}

		internal void ApplyFormat(CellFormat a_0)
		{
			bool flag = this.label != null;
			if (flag)
			{
				this.label.ApplyTextBody(a_0);
			}
		}

		internal void Release(Worksheet2 a_0)
		{
			this.ReleaseLabel(a_0);
		}

		internal void Detach(Worksheet2 a_0)
		{
			this.ReleaseLabel(a_0);
			this.owner = null;
		}

		internal void SetStyle(FormulaNodes.NodeVisitor a_0)
		{
			bool flag = this.label != null;
			if (flag)
			{
				this.label.ApplyStyleSet(a_0);
			}
		}

		internal void ResetStyle()
		{
			bool flag = this.label != null;
			if (flag)
			{
				this.label.ClearFormatting();
			}
		}

		internal void CopyFrom(ChartLegend.LegendEntry a_0, FormulaNodes.ChartEventArgs a_1)
		{
			// When the source has a label, one is created here if needed, without defaults because
			// the copy fills it. When the source has none, any label this entry holds is detached
			// and dropped, so the two entries match.
			DataLabel sourceLabel = a_0.label;
			bool flag = sourceLabel != null;
			if (flag)
			{
				this.EnsureLabel(false).CopyFrom(sourceLabel, a_1);
			}
			else
			{
				this.ReleaseLabel(this.owner.GetWorksheet());
			}
			this.isDeleted = a_0.isDeleted;
		}

		internal void Clear()
		{
			this.isDeleted = false;
			// Unlike ReleaseLabel, this drops the label without detaching it from the worksheet.
			this.label = null;
		}

		internal DataLabel ReadFrom(BiffRecordWriter a_0)
		{
			// Bit 0 is the deleted flag and bit 1 says that formatting follows. A label is created
			// with defaults only when bit 1 is set. The method returns the label, which is null if
			// bit 1 is clear and no label existed, so the caller knows whether label data comes
			// next.
			ushort num = a_0.ReadUInt16();
			this.isDeleted = (num & 1) != 0;
			bool flag = (num & 2) != 0;
			if (flag)
			{
				this.EnsureLabel(true);
			}
			return this.label;
		}

		internal void WriteTo(BiffRecordWriter a_0, int a_1)
		{
			// a_1 is written ahead of the flag word, which uses the same two bits that ReadFrom
			// reads.
			a_0.WriteRecordHeader(BiffRecordWriter.RecordType2.LegendException);
			a_0.WriteShort(a_1);
			ushort num = 0;
			bool flag = this.isDeleted;
			if (flag)
			{
				num = (ushort)(num | 1);
			}
			bool flag2 = this.HasFormatting();
			if (flag2)
			{
				num = (ushort)(num | 2);
			}
			a_0.WriteShort(num);
			a_0.FinishRecord();
			bool flag3 = this.HasFormatting();
			if (flag3)
			{
				a_0.WriteWindow2();
				this.label.WriteTo(a_0);
				a_0.WriteEndOfBlock();
			}
		}

		private void ReleaseLabel(Worksheet2 a_0)
		{
			// Without a label this does nothing, so calling it twice is harmless.
			bool flag = this.label != null;
			if (flag)
			{
				this.label.Detach(a_0);
				this.label = null;
			}
		}

		private DataLabel EnsureLabel(bool a_0)
		{
			// a_0 only matters when a label is created here, and an existing label is returned
			// unchanged.
			bool flag = this.label == null;
			if (flag)
			{
				this.label = new DataLabel(this.owner, this);
				bool flag2 = a_0;
				if (flag2)
				{
					this.label.InitializeDefaults(true);
				}
			}
			return this.label;
		}

		internal LegendEntry(ChartAdapter a_0)
		{
			this.owner = a_0;
		}
	}

	/// <summary>
	/// Holds the state for one SubscribeReader call, and ReadElement runs once for each child of
	/// the legend element.
	/// </summary>
	private sealed class LegendXmlReader
	{
		public ElementReader reader;

		public ChartLegend legend;

		internal void ReadElement()
		{
			string name = this.reader.GetLocalName();
			switch (name)
			{
			case "legendEntry":
				// Entry elements are skipped whole, attributes included, so XML reading never
				// fills LegendEntry data.
				this.reader.SkipAttributes();
				this.reader.SkipElement();
				break;
			case "overlay":
				this.legend.Layout().SetOverlayFlag(!this.reader.ReadToggleElement());
				break;
			case "spPr":
				this.legend.FormatData().ReadShapeDefaults(this.reader);
				break;
			case "legendPos":
			{
				// Right is used when the val attribute is missing, and an unknown value is
				// reported and also leaves Right. ApplyPosition then sets orientation and
				// automatic layout as well.
				SpreadsheetGear.Charts.LegendPosition legendPosition = SpreadsheetGear.Charts.LegendPosition.Right;
				string value = this.reader.ReadStringVal("r");
				switch (value)
				{
				case "b":
					legendPosition = SpreadsheetGear.Charts.LegendPosition.Bottom;
					break;
				case "tr":
					legendPosition = SpreadsheetGear.Charts.LegendPosition.Corner;
					break;
				case "l":
					legendPosition = SpreadsheetGear.Charts.LegendPosition.Left;
					break;
				case "r":
					legendPosition = SpreadsheetGear.Charts.LegendPosition.Right;
					break;
				case "t":
					legendPosition = SpreadsheetGear.Charts.LegendPosition.Top;
					break;
				default:
					this.reader.ReportError();
					break;
				}
				this.legend.ApplyPosition(legendPosition);
				break;
			}
			case "extLst":
				this.reader.SkipElement();
				break;
			case "layout":
				this.legend.Layout().BindReader(this.reader);
				break;
			case "txPr":
				this.legend.label.ReadTextProperties(this.reader);
				break;
			default:
				// Unknown children are skipped so that the rest of the legend is still read.
				this.reader.SkipElement();
				break;
			}
		}
	}

	private ChartElementState state;

	private ElementLayout layout;

	private DataLabel label;

	private SpreadsheetGear.Charts.LegendPosition position;

	private bool isVertical;

	private bool isOverlay;

	public SpreadsheetGear.IFont Font
	{
		get
		{
			return this.label.GetFont();
		}
	}

	public SpreadsheetGear.Charts.IChartFormat Format
	{
		get
		{
			return this.FormatData();
		}
	}

	public double Height
	{
		get
		{
			return this.Layout().GetScaledHeight();
		}
		set
		{
			this.Layout().SetScaledHeight(value);
		}
	}

	public bool IncludeInLayout
	{
		get
		{
			return this.Layout().IsOverlay();
		}
		set
		{
			this.Layout().SetOverlay(value);
		}
	}

	public double Left
	{
		get
		{
			return this.Layout().GetScaledLeft();
		}
		set
		{
			this.Layout().SetScaledLeft(value);
		}
	}

	public SpreadsheetGear.Charts.LegendPosition Position
	{
		get
		{
			// When the layout is not automatic, Custom is reported instead of the stored position.
			return !this.Layout().IsAutomatic() ? SpreadsheetGear.Charts.LegendPosition.Custom : this.GetPosition();
		}
		set
		{
			// The owner's worksheet is required before the value is validated and applied, and the
			// owner is marked dirty afterwards.
			this.BeginChange();
			ChartPositionHelper.ValidateLegendPosition(value);
			this.ApplyPosition(value);
			this.NotifyChanged(CellEventKind.const_11, EffectFlags.Blur | EffectFlags.Emboss);
		}
	}

	public double Top
	{
		get
		{
			return this.Layout().GetScaledTop();
		}
		set
		{
			this.Layout().SetScaledTop(value);
		}
	}

	public double Width
	{
		get
		{
			return this.Layout().GetScaledWidth();
		}
		set
		{
			this.Layout().SetScaledWidth(value);
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	bool DataLabel.IDataLabelSource.UseLegacyLayout()
	{
		return false;
	}

	[System.Runtime.CompilerServices.SpecialName]
	void DataLabel.IDataLabelSource.SetDeleted(bool a_0)
	{
	}

	[System.Runtime.CompilerServices.SpecialName]
	int DataLabel.IDataLabelSource.Refresh()
	{
		return 0;
	}

	CellFormat DataLabel.IDataLabelSource.GetTextBody(bool a_0)
	{
		return this.Owner().GetDefaultTextFormat();
	}

	string DataLabel.IDataLabelSource.GetText()
	{
		return null;
	}

	bool DataLabel.IDataLabelSource.ValidateText(bool a_0)
	{
		return false;
	}

	[System.Runtime.CompilerServices.SpecialName]
	bool DataLabel.IDataLabelSource.HasLinkedData()
	{
		return false;
	}

	[System.Runtime.CompilerServices.SpecialName]
	bool DataLabel.IDataLabelSource.IsShown()
	{
		return false;
	}

	void DataLabel.IDataLabelSource.ClearText()
	{
		// Clearing the text clears the owner's series styles and marks the owner dirty.
		this.Owner().ClearSeriesStyles();
		this.NotifyChanged(CellEventKind.const_11, EffectFlags.Blur | EffectFlags.Emboss);
	}

	void DataLabel.IDataLabelSource.SetTextBody(CellFormat a_0)
	{
	}

	[System.Runtime.CompilerServices.SpecialName]
	ChartAdapter ElementLayout.IChartHost.UseLegacyLayout()
	{
		return this.Owner();
	}

	[System.Runtime.CompilerServices.SpecialName]
	bool ElementLayout.IChartHost.IsLayoutLoaded()
	{
		return true;
	}

	[System.Runtime.CompilerServices.SpecialName]
	bool ElementLayout.IChartHost.Refresh()
	{
		return true;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ChartFormat FormatData()
	{
		return this.state.Content();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ChartAdapter Owner()
	{
		return this.state.Owner();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ChartElementState Model()
	{
		return this.state;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsOverlay()
	{
		return this.isOverlay;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsVertical()
	{
		return this.isVertical;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ElementLayout Layout()
	{
		return this.layout;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Charts.LegendPosition GetPosition()
	{
		return this.position;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal DataLabel Formatting()
	{
		return this.label;
	}

	internal void ApplyFormat(CellFormat a_0)
	{
		this.label.ApplyTextBody(a_0);
	}

	internal void ClearFormat()
	{
		this.label.ReleaseRichText();
	}

	internal void Release(Worksheet2 a_0)
	{
		// All three parts are torn down and set to null, so any later member that reaches state,
		// label or layout throws NullReferenceException.
		this.state.Detach();
		this.layout.Reset();
		this.label.Detach(a_0);
		this.state = null;
		this.label = null;
		this.layout = null;
	}

	internal void SetStyle(FormulaNodes.NodeVisitor a_0)
	{
		this.label.ApplyStyleSet(a_0);
	}

	internal void ResetStyle()
	{
		this.label.ClearFormatting();
	}

	internal void CopyFrom(ChartLegend a_0, FormulaNodes.ChartEventArgs a_1)
	{
		// The fields are copied first, then each part copies from its counterpart, and only the
		// label copy receives a_1.
		this.position = a_0.position;
		this.isOverlay = a_0.isOverlay;
		this.isVertical = a_0.isVertical;
		this.state.CopyFrom(a_0.state);
		this.layout.CopyFrom(a_0.layout);
		this.label.CopyFrom(a_0.label, a_1);
	}

	internal void Initialize()
	{
		this.position = SpreadsheetGear.Charts.LegendPosition.Right;
		this.isVertical = true;
		// The legend starts on the right, vertical, and overlaid only for the Run kind, and then
		// each part is reset to its defaults.
		this.isOverlay = (this.state.Kind() == Phase.Run);
		this.state.Reset();
		this.layout.ResetToDefaults();
		this.label.InitializeDefaults(true);
	}

	internal void SubscribeReader(ElementReader a_0)
	{
		ChartLegend.LegendXmlReader handler = new ChartLegend.LegendXmlReader();
		handler.legend = this;
		handler.reader = a_0;
		// ReadChildren calls ReadElement for each child, and all calls share this handler's reader
		// and legend.
		handler.reader.ReadChildren(new ReaderCallback(handler.ReadElement));
	}

	internal void WriteXml(ElementWriter2 a_0)
	{
		a_0.WriteStartNsElement("c", "legend");
		string value;
		// This reverses the reader's mapping, and any position without a letter here, Custom for
		// example, is written as r.
		switch (this.position)
		{
		case SpreadsheetGear.Charts.LegendPosition.Left:
			value = "l";
			break;
		case SpreadsheetGear.Charts.LegendPosition.Top:
			value = "t";
			break;
		case SpreadsheetGear.Charts.LegendPosition.Right:
			value = "r";
			break;
		case SpreadsheetGear.Charts.LegendPosition.Bottom:
			value = "b";
			break;
		case SpreadsheetGear.Charts.LegendPosition.Corner:
			value = "tr";
			break;
		default:
			value = "r";
			break;
		}
		// Children are written in the order legendPos, layout, overlay, spPr, txPr.
		a_0.WriteNsValueElement("c", "legendPos", value);
		this.Layout().WriteLayout(a_0);
		this.Layout().WriteOverlay(a_0);
		this.FormatData().WriteShapeDefaults(a_0);
		this.label.WriteDataLabel(a_0, "txPr", false);
		a_0.CloseElement();
	}

	internal void ReadBinary(BiffRecordWriter a_0)
	{
		this.Layout().ReadSecondaryDefaults(a_0);
		// After the layout data come a position byte, one ignored byte and a flag word. Merged
		// sets vertical, Indented sets overlay, and any of Locked, Wrapped or Shrink turns on
		// automatic position.
		this.position = (SpreadsheetGear.Charts.LegendPosition)a_0.ReadByte();
		a_0.ReadByte();
		CellFlags @enum = (CellFlags)a_0.ReadUInt16();
		this.isVertical = ((@enum & CellFlags.Merged) != 0);
		this.isOverlay = ((@enum & CellFlags.Indented) != 0);
		this.Layout().SetAutoPosition((@enum & (CellFlags.Locked | CellFlags.Wrapped | CellFlags.Shrink)) != 0);
	}

	internal void WriteBinary(BiffRecordWriter a_0)
	{
		a_0.WriteRecordHeader(BiffRecordWriter.RecordType2.Legend);
		this.Layout().WriteSecondaryData(a_0, this.isOverlay);
		a_0.WriteByte((int)this.position);
		// This fills the byte that ReadBinary skips.
		a_0.WriteByte(1);
		CellFlags flags = CellFlags.Hidden;
		// Hidden is always set. Merged is set only for a vertical legend whose layout is
		// auto-sized, so a vertical legend sized by hand reads back as not vertical.
		bool flag = this.isVertical && this.Layout().IsAutoSize();
		if (flag)
		{
			flags |= CellFlags.Merged;
		}
		bool flag2 = this.isOverlay;
		if (flag2)
		{
			flags |= CellFlags.Indented;
		}
		bool flag3 = this.Layout().IsAutoPosition();
		if (flag3)
		{
			flags |= (CellFlags.Locked | CellFlags.Wrapped | CellFlags.Shrink);
		}
		a_0.WriteShort((int)flags);
		a_0.FinishRecord();
		a_0.WriteWindow2();
		// The nested block holds the layout record, then the label, then the frame state. Writing
		// sets the frame's IsVisible from the layout's auto-size, so this call changes state.
		this.Layout().WritePrimaryRecord(a_0, this.isOverlay);
		this.label.WriteTo(a_0);
		this.state.SetVisible(this.Layout().IsAutoSize());
		this.state.WriteTo(a_0);
		a_0.WriteEndOfBlock();
	}

	private void BeginChange()
	{
		this.Owner().RequireWorksheet();
	}

	private void NotifyChanged(CellEventKind a_0, EffectFlags a_1)
	{
		this.Owner().MarkDirty(a_0, a_1);
	}

	private void ApplyPosition(SpreadsheetGear.Charts.LegendPosition a_0)
	{
		// Bottom and Top make the legend horizontal, and Corner, Right and Left make it vertical.
		// Any other value keeps the current orientation. Switching the layout to automatic lets
		// the Position getter report this value instead of Custom.
		SpreadsheetGear.Charts.LegendPosition legendPosition = a_0;
		this.position = legendPosition;
		switch (legendPosition)
		{
		case SpreadsheetGear.Charts.LegendPosition.Bottom:
		case SpreadsheetGear.Charts.LegendPosition.Top:
			this.isVertical = false;
			break;
		case SpreadsheetGear.Charts.LegendPosition.Corner:
		case SpreadsheetGear.Charts.LegendPosition.Right:
		case SpreadsheetGear.Charts.LegendPosition.Left:
			this.isVertical = true;
			break;
		}
		this.Layout().SetAutomatic(true);
	}

	internal ChartLegend(ChartAdapter a_0, Phase a_1)
	{
		// The state is created first because Owner and FormatData read through it. The label gets
		// this legend as its source and the layout gets it as its host.
		this.state = new ChartElementState(a_0, a_1);
		this.label = new DataLabel(a_0, this);
		this.layout = new ElementLayout(this);
	}
}
