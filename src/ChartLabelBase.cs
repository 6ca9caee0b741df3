/*
 * Wraps one DataLabel that holds the label state, and registers itself as that label's
 * IDataLabelSource so the label can call back for style, text and refresh. Subclasses provide
 * GetStyle, Text, IsEnabled, HasCustomText, Refresh2 and ApplyStyle. Text is resolved from three
 * flags that are read through the label: IsDeleted, IsAutoTitle and HasRichText. The Bind methods
 * read title, trendline-label and text child elements, and the Write methods emit them again.
 * Public mutators call BeginEdit first and Refresh2 last.
 */
using System.Diagnostics;
using SpreadsheetGear.Charts;

internal abstract class ChartLabelBase : DataLabel.IDataLabelSource
{
	/// <summary>
	/// Set by AttachContext and cleared to null by Detach; almost every member dereferences it, so
	/// nothing but AttachContext may be called after Detach.
	/// </summary>
	private DataLabel dataLabel;

	internal abstract CellFormat GetStyle(bool create);
	internal virtual int GetIndex()
	{
		return 0;
	}
	internal abstract string Text();
	internal abstract bool IsEnabled(bool value);
	internal abstract bool HasCustomText();
	internal abstract void Refresh2();
	internal abstract void ApplyStyle(CellFormat format);

	#region Constructor

	/// <summary>
	/// Attaching here registers this object as the label's source before any other member can run.
	/// </summary>
	internal ChartLabelBase(DataLabel label)
	{
		AttachContext(label);
	}

	#endregion
	#region Private Instance Properties

	internal ChartFormat GetChartGroup()
	{
		return GetRootLayout().Content();
	}

	internal ChartAdapter GetChart()
	{
		return dataLabel.GetChartPart();
	}

	internal ChartSeriesReference GetTextModel()
	{
		return dataLabel.GetFormatting();
	}

	/// <summary>
	/// SyncFormatting runs on the label first, so the returned model reflects the label's current
	/// formatting.
	/// </summary>
	internal ChartSeriesReference GetRefreshedTextModel()
	{
		EnsureLoaded();
		return GetTextModel();
	}

	internal ChartElementState GetRootLayout()
	{
		return dataLabel.GetShapeStyle();
	}

	internal bool IsDeleted()
	{
		return dataLabel.HasLeaderLines();
	}

	internal void SetDeleted2(bool value)
	{
		dataLabel.SetLeaderLines(value);
	}

	internal bool IsAutoTitle()
	{
		return dataLabel.HasRichText();
	}

	internal bool HasRichText()
	{
		return GetTextModel().HasFormulaResult();
	}

	/// <summary>
	/// True when any one of the three label flags is set; false only when all three are clear.
	/// </summary>
	internal bool IsCustomized()
	{
		return IsDeleted() || IsAutoTitle() || HasRichText();
	}

	internal ElementLayout GetTextOptions()
	{
		return dataLabel.GetTextProperties();
	}

	internal int GetTextRotation()
	{
		return dataLabel.GetRotationDegrees();
	}

	/// <summary>
	/// The rotation is validated before it is stored, so an out-of-range value never reaches the
	/// label; Refresh2 runs only after the new value is in place.
	/// </summary>
	internal void SetRotation(int rotation)
	{
		BeginEdit();
		ChartPositionHelper.ValidateOrientation(rotation);
		dataLabel.SetRotationDegrees(rotation);
		Refresh2();
	}

	internal DataLabel GetContext()
	{
		return dataLabel;
	}

	#endregion
	#region Internal Instance Methods

	internal virtual void CopyFrom(ChartLabelBase source, FormulaNodes.ChartEventArgs args)
	{
		dataLabel.CopyFrom(source.dataLabel, args);
	}

	internal virtual void Detach(Worksheet2 sheet)
	{
		dataLabel.Detach(sheet);
		dataLabel = null;
	}

	internal void AddHandler(FormulaNodes.NodeVisitor visitor)
	{
		dataLabel.ApplyStyleSet(visitor);
	}


	internal void ResetLayout()
	{
		dataLabel.ClearFormatting();
	}

	internal void BeginEdit()
	{
		GetChart().RequireWorksheet();
	}

	internal void SetFormat(CellFormat format)
	{
		dataLabel.ApplyTextBody(format);
	}

	internal void SetFormatRange(CellFormat first, CellFormat second)
	{
		dataLabel.ApplyTextBodies(first, second);
	}

	internal void EnsureLoaded()
	{
		dataLabel.SyncFormatting();
	}

	internal void DisableAutoUpdate()
	{
		dataLabel.SetTextVisible(false);
	}

	internal void Commit()
	{
		GetTextModel().ClearToBlank();
	}

	internal void ClearContent()
	{
		dataLabel.TrimRichText();
	}

	internal CharactersView GetBodyProperties()
	{
		return dataLabel.GetCharacters();
	}

	internal string GetDisplayText(bool raw)
	{
		BeginEdit();
		return ResolveText(raw);
	}

	/// <summary>
	/// Precedence: if IsDeleted is set, the subclass Text() is used; else if the model has a
	/// formula result, raw picks GetText and non-raw picks BuildPointsText; otherwise the label's
	/// own custom text is returned.
	/// </summary>
	internal string ResolveText(bool raw)
	{
		if (IsDeleted())
		{
			return Text();
		}
		else if (HasRichText())
		{
			return raw ? GetRefreshedTextModel().GetText() : GetRefreshedTextModel().BuildPointsText();
		}
		else
		{
			return dataLabel.GetCustomText();
		}
	}

	internal void SetText(string text)
	{
		BeginEdit();
		ApplyText(text);
		Refresh2();
	}

	/// <summary>
	/// Clearing the deleted flag first lets ResolveText fall through to the model or custom text. A
	/// formula goes into the model and the rich text is trimmed; plain text goes into the
	/// characters and the model is blanked. Each path leaves only one text source.
	/// </summary>
	internal void ApplyText(string text)
	{
		SetDeleted2(false);
		if (ChartPositionHelper.IsFormulaText(text))
		{
			GetTextModel().SetFormula(text, false);
			ClearContent();
		}
		else
		{
			GetBodyProperties().Characters.Text = text;
			Commit();
		}
	}

	internal void AttachContext(DataLabel label)
	{
		dataLabel = label;
		dataLabel.SetDataSource(this);
	}

	internal void SetPosition(CellEventKind kind, EffectFlags flags)
	{
		GetChart().MarkDirty(kind, flags);
	}

	/// <summary>
	/// Unknown children are passed to SkipElement and extLst to SkipElement, so reading moves past
	/// elements this class does not model.
	/// </summary>
	internal void BindTitleHandler(ElementReader reader)
	{
		reader.ReadChildren(delegate()
		{
			string str = reader.GetLocalName();
			switch (str)
			{
				case "tx": this.BindRichTextHandler(reader); break;
				case "layout": this.GetTextOptions().BindReader(reader); break;
				// The stored overlay flag is the negation of the value read from the toggle
				// element.
				case "overlay": this.GetTextOptions().SetOverlayFlag(!reader.ReadToggleElement()); break;
				case "spPr": this.GetChartGroup().ReadShapeDefaults(reader); break;
				case "txPr": this.WriteRichText(reader); break;
				case "extLst": reader.SkipElement(); break;
				default: reader.SkipElement(); break;
			}
		});
	}

	internal void WriteTitle(ElementWriter2 writer)
	{
		// Children are written in the order tx, layout, overlay, spPr, txPr; the trendline writer
		// below uses a different order and adds numFmt.
		writer.WriteStartNsElement("c", "title");
		WriteTextBody(writer);
		GetTextOptions().WriteLayout(writer);
		GetTextOptions().WriteOverlay(writer);
		GetChartGroup().WriteShapeDefaults(writer);
		WriteTextProperties(writer, null);
		writer.CloseElement();
	}

	internal void BindTrendlineHandler(ElementReader reader)
	{
		reader.ReadChildren(delegate()
		{
			string str = reader.GetLocalName();
			switch (str)
			{
				case "layout": this.GetTextOptions().BindReader(reader); break;
				case "tx": this.BindRichTextHandler(reader); break;
				case "numFmt": this.GetTextModel().ReadRangeFormula(reader); break;
				case "spPr": this.GetChartGroup().ReadShapeDefaults(reader); break;
				case "txPr": this.WriteRichText(reader); break;
				case "extLst": reader.SkipElement(); break;
				default: reader.SkipElement(); break;
			}
		});
	}

	internal void WriteTrendlineLabel(ElementWriter2 writer)
	{
		writer.WriteStartNsElement("c", "trendlineLbl");
		GetTextOptions().WriteLayout(writer);
		WriteTextBody(writer);
		GetTextModel().WriteNumberFormat(writer, false);
		GetChartGroup().WriteShapeDefaults(writer);
		WriteTextProperties(writer, null);
		writer.CloseElement();
	}

	internal void BindRichTextHandler(ElementReader reader)
	{
		// The flag is cleared before the children are read, so any tx element resets it, even one
		// whose children are all skipped.
		SetDeleted2(false);
		reader.ReadChildren(delegate()
		{
			string str = reader.GetLocalName();
			switch (str)
			{
				case "rich": this.WriteRichText(reader); break;
				case "strRef": this.GetTextModel().ReadStringReference(reader); break;
				default: reader.SkipElement(); break;
			}
		});
	}

	/// <summary>
	/// Writes c:tx only when IsDeleted is false and returns whether it wrote anything. A
	/// formula-backed model is written as a string reference; otherwise the label writes its rich
	/// text.
	/// </summary>
	internal bool WriteTextBody(ElementWriter2 writer)
	{
		if (!IsDeleted())
		{
			writer.WriteStartNsElement("c", "tx");
			if (HasRichText())
				GetTextModel().WriteStringReference(writer);
			else
				dataLabel.WriteDataLabel(writer, "rich", true);
			writer.CloseElement();
			return true;
		}
		return false;
	}

	internal void WriteRichText(ElementReader reader)
	{
		dataLabel.ReadTextProperties(reader);
	}

	/// <summary>
	/// The other label is written in place of this one when this label has no custom text or both
	/// texts are equal. Output happens when other is given or when either flag is set, and hasOther
	/// is passed on to the label's writer.
	/// </summary>
	internal void WriteTextProperties(ElementWriter2 writer, DataLabel other)
	{
		DataLabel label = this.dataLabel;
		bool hasOther;
		if (hasOther = (other != null))
		{
			if (!this.dataLabel.HasCustomText() || this.dataLabel.AreTextsEqual(other))
			{
				label = other;
			}
		}
		if (hasOther || IsDeleted() || HasRichText())
		{
			label.WriteDataLabel(writer, "txPr", hasOther);
		}
	}

	internal void WriteLabelFormat(ElementReader reader, ChartBuilder2.BarGroupBuilder.SeriesBuilder.PointBuilder.ReadState state)
	{
		dataLabel.ReadLabelElement(reader, state);
	}

	internal void WriteDataLabel(ElementWriter2 writer, DataLabel other, bool includeSource)
	{
		GetTextModel().WriteNumberFormat(writer, includeSource);
		GetChartGroup().WriteShapeDefaults(writer);
		WriteTextProperties(writer, other);
		string position = null;
		// Any position not listed leaves position null, and then no dLblPos element is written.
		switch (dataLabel.GetPosition())
		{ case DataLabelPosition.OutsideEnd: position = "outEnd"; break;
			case DataLabelPosition.InsideEnd: position = "inEnd"; break;
			case DataLabelPosition.Center: position = "ctr"; break;
			case DataLabelPosition.InsideBase: position = "inBase"; break;
			case DataLabelPosition.Above: position = "t"; break;
			case DataLabelPosition.Below: position = "b"; break;
			case DataLabelPosition.Left: position = "l"; break;
			case DataLabelPosition.Right: position = "r"; break;
			case DataLabelPosition.BestFit: position = "bestFit"; break;
		}
		if (position != null)
		{
			writer.WriteNsValueElement("c", "dLblPos", position);
		}
		writer.WriteBoolValueElementNs("c", "showLegendKey", dataLabel.IsLegendKeyShown());
		writer.WriteBoolValueElementNs("c", "showVal", dataLabel.IsValueShown());
		writer.WriteBoolValueElementNs("c", "showCatName", dataLabel.IsCategoryNameShown());
		// The series-name flag is written as false whatever the label holds.
		writer.WriteBoolValueElementNs("c", "showSerName", false);
		writer.WriteBoolValueElementNs("c", "showPercent", dataLabel.IsPercentShown());
		writer.WriteBoolValueElementNs("c", "showBubbleSize", dataLabel.IsBubbleSizeShown());
	}
	#endregion
	#region Private Instance Methods

	/// <summary>
	/// Because of the Conditional attribute, calls to this method are removed unless DEBUG is
	/// defined. The getter results are discarded.
	/// </summary>
	[Conditional("DEBUG")]
	internal void ValidateState()
	{
		IsDeleted();
		IsAutoTitle();
		HasRichText();
	}
	#endregion

	#region IDataLabelSource

	bool DataLabel.IDataLabelSource.UseLegacyLayout()
	{
		return false;
	}

	/// <summary>
	/// Intentionally empty: the deleted state is changed only through SetDeleted2.
	/// </summary>
	void DataLabel.IDataLabelSource.SetDeleted(bool value)
	{
	}

	int DataLabel.IDataLabelSource.Refresh()
	{
		return GetIndex();
	}

	CellFormat DataLabel.IDataLabelSource.GetTextBody(bool create)
	{
		return GetStyle(create);
	}

	/// <summary>
	/// Returns non-raw resolved text only when the subclass reports custom text and either
	/// IsDeleted or HasRichText holds; otherwise it returns null.
	/// </summary>
	string DataLabel.IDataLabelSource.GetText()
	{
		if (HasCustomText() && (IsDeleted() || HasRichText()))
		{
			return ResolveText(false);
		}
		return null;
	}

	bool DataLabel.IDataLabelSource.ValidateText(bool value)
	{
		return IsEnabled(value);
	}

	bool DataLabel.IDataLabelSource.HasLinkedData()
	{
		return HasCustomText();
	}

	bool DataLabel.IDataLabelSource.IsShown()
	{
		return false;
	}

	void DataLabel.IDataLabelSource.ClearText()
	{
		Refresh2();
	}

	void DataLabel.IDataLabelSource.SetTextBody(CellFormat format)
	{
		ApplyStyle(format);
	}

	#endregion
}
