/*
 * Holds one conditional-format rule and the collection that groups such rules with the cells they
 * cover. A rule has a condition type, an operator, up to two formula slots and a lazily created
 * format set of font, border and fill overrides. Rules are loaded from XML text through ApplyTo or
 * from a binary CF record through ReadRecord, and saved through WriteCfRule or WriteRecord; the
 * binary reader and writer must keep the same field order: header, lengths, flags, then the font,
 * border and fill blocks, then the formula tokens. Format getters reach the set through
 * GetFontFormat, GetBorderFormat and GetPatternFormat and get null while no set exists, while
 * setters go through GetOrCreateFormatSet, which takes a set from the workbook only on first need.
 * The collection keeps its rules in an array that is replaced on every add or removal, and its
 * cells in a RangeSet that takes column before row.
 */
using System;
using SpreadsheetGear;

internal partial class Worksheet2
{
	internal partial class BorderCache
	{
		internal partial class ConditionalFormat
		{
			/// <summary>
			/// Parses the element's text into formula number formulaIndex, relative to the given
			/// row and column and using the reader's XML namespaces, and stores it in slot.
			/// vmethod_49 is then called on the stored node with the same engine, as AddRule does
			/// for the nodes it creates.
			/// </summary>
			internal void ApplyTo(ElementReader reader, FormulaNodes.FormulaSlot slot, int formulaIndex, int row, int column)
			{
				string text = reader.ReadText();
				Worksheet2 worksheetInternal = this.ownerRange.Sheet();
				CalcEngine engine = worksheetInternal.GetCalcEngine();
				slot.Assign(engine, worksheetInternal.ConditionalFormats.CreateFormula(this.conditionType, this.conditionOperator, text, formulaIndex, row, column, true, reader.XmlNamespaces));
				slot.GetNode().vmethod_49(engine);
			}
			/// <summary>
			/// Emits one cfRule element. priority is a counter shared by the caller across rules:
			/// it is incremented before being written, so a caller starting at 0 gets priorities 1,
			/// 2 and 3 for three rules in turn.
			/// </summary>
			internal void WriteCfRule(ElementWriter2 writer, int row, int column, ref int priority)
			{
				writer.WriteStartElement("cfRule");
				string text2;
				// Only CellValue rules are written as cellIs; every other type becomes expression
				// and gets no operator attribute.
				switch (this.conditionType)
				{
					case SpreadsheetGear.FormatConditionType.CellValue:
						text2 = "cellIs";
						break;
					default:
						text2 = "expression";
						break;
				}
				writer.WriteStringAttribute("type", text2);
				// dxfId is left out when the rule has no format set.
				if (this.formatSet != null)
				{
					writer.WriteIntAttribute("dxfId", this.formatSet.Index());
				}
				int num = priority + 1;
				priority = num;
				writer.WriteIntAttribute("priority", num);
				// stopIfTrue is written as true for every rule.
				writer.WriteBoolAttribute("stopIfTrue", true);
				if (this.conditionType == SpreadsheetGear.FormatConditionType.CellValue)
				{
					// The default branch maps NotBetween, and any operator not listed, to
					// notBetween.
					switch (this.conditionOperator)
					{
						case SpreadsheetGear.FormatConditionOperator.Between:
							text2 = "between";
							break;
						default:
							text2 = "notBetween";
							break;
						case SpreadsheetGear.FormatConditionOperator.Equal:
							text2 = "equal";
							break;
						case SpreadsheetGear.FormatConditionOperator.NotEqual:
							text2 = "notEqual";
							break;
						case SpreadsheetGear.FormatConditionOperator.Greater:
							text2 = "greaterThan";
							break;
						case SpreadsheetGear.FormatConditionOperator.Less:
							text2 = "lessThan";
							break;
						case SpreadsheetGear.FormatConditionOperator.GreaterEqual:
							text2 = "greaterThanOrEqual";
							break;
						case SpreadsheetGear.FormatConditionOperator.LessEqual:
							text2 = "lessThanOrEqual";
							break;
					}
					writer.WriteStringAttribute("operator", text2);
				}
				// The first formula is always attempted; WriteFormula writes nothing for an empty
				// slot.
				this.WriteFormula(writer, this.firstFormula, row, column);
				if (this.conditionType == SpreadsheetGear.FormatConditionType.CellValue)
				{
					// A second formula element is written only for the two range operators.
					if ((this.conditionOperator == SpreadsheetGear.FormatConditionOperator.Between) ||
						(this.conditionOperator == SpreadsheetGear.FormatConditionOperator.NotBetween))
					{
						WriteFormula(writer, this.secondFormula, row, column);
					}
				}
				writer.CloseElement();
			}
			private void WriteFormula(ElementWriter2 writer, FormulaNodes.FormulaSlot slot, int row, int column)
			{
				// A null node means the slot is empty, and no formula element is emitted.
				FormulaNodes.FormulaNode range = slot.GetNode();
				if (range != null)
				{
					CharBuffer formulaBytes = this.BuildFormulaText(range, row, column, true);
					writer.WriteBufferElement("formula", ref formulaBytes);
				}
			}
			/// <summary>
			/// Extracts one border side from packed fields: a 7-bit colour index and a 4-bit style.
			/// Example: colorBits 0x0A80 with colorShift 7 gives 0x15 = 21, which is kept; a result
			/// below 8 or from 64 up becomes 64. styleBits 0x0021 with styleShift 4 gives style 2.
			/// </summary>
			private static BorderEdge CreateBorderSide(int colorBits, int colorShift, int styleBits, int styleShift)
			{
				int num = colorBits >> colorShift & 0x7F;
				if (num < 8 || num >= 64)
					num = 64;
				return new BorderEdge((BorderStyle3)(styleBits >> styleShift & 0xF), ColorValue2.FromIndex(num));
			}
			/// <summary>
			/// Produces the binary token form of the slot's formula through the calc engine's
			/// EvaluateRelative; an empty slot yields a new serializer, so the caller has one in
			/// both cases.
			/// </summary>
			private void GetFormulaTokens(out FormulaNodes.ArgumentTypes.FormulaSerializer tokens, FormulaNodes.FormulaSlot slot)
			{
				FormulaNodes.FormulaNode range = slot.GetNode();
				if (range != null)
					this.ownerRange.Sheet().GetCalcEngine().EvaluateRelative(range, false, true, out tokens, out FormulaNodes.ArgumentTypes.FormulaSerializer unusedTokens);
				else
					tokens = new FormulaNodes.ArgumentTypes.FormulaSerializer();
			}
			/// <summary>
			/// Parses a binary CF record. The field order must mirror WriteRecord: a type byte, an
			/// operator byte, two formula lengths, a 32-bit flag word and 2 skipped bytes. Then
			/// come the optional font, border and fill blocks, each present only when its flag bit
			/// is set, and last the formula tokens.
			/// </summary>
			private void ReadRecord(BiffRecordWriter record)
			{
				this.conditionType = (SpreadsheetGear.FormatConditionType)record.ReadByte();
				this.conditionOperator = (SpreadsheetGear.FormatConditionOperator)record.ReadByte();
				int firstLength = record.ReadUInt16();
				int secondLength = record.ReadUInt16();
				uint flags = record.ReadUInt32();
				record.SkipBytes(2);
				CalcEngine internalRawRangeReadWrite = record.GetSync().calcEngine;
				// Font block. Only italic, strikethrough, bold weight, underline and colour are
				// applied, and each only when its own override field allows it.
				if ((flags & 67108864u) != 0u)
				{
					record.SkipBytes(64);
					record.ReadInt32();
					int num = record.ReadInt32();
					// In the style word, bit 2 is italic and bit 128 is strikethrough; a weight of
					// 700 or more counts as bold.
					bool italic = (num & 2) != 0;
					bool strikethrough = (num & 128) != 0;
					bool bold = record.ReadInt16() >= 700;
					record.ReadUInt16();
					SpreadsheetGear.UnderlineStyle underline = (SpreadsheetGear.UnderlineStyle)(record.ReadInt32() & 3);
					int colorIndex = record.ReadInt32();
					record.SkipBytes(4);
					num = record.ReadInt32();
					// In this second word a clear bit means the value is set: bit 2 for bold and
					// italic together, bit 128 for strikethrough. Underline is applied when its
					// later word equals 0.
					bool flag = (num & 2) == 0;
					bool flag2 = (num & 128) == 0;
					record.SkipBytes(4);
					bool flag3 = record.ReadInt32() == 0;
					record.SkipBytes(CollapsedFlag);
					record.ReadUInt16();
					CellFormat font = this.GetOrCreateFont();
					if (flag)
					{
						font.SetBold(bold);
						font.SetItalic(italic);
						font.SetBoldOverride(true);
						font.SetItalicOverride(true);
					}
					if (flag2)
					{
						font.SetStrikethrough(strikethrough);
						font.SetStrikeOverride(true);
					}
					if (flag3)
					{
						font.SetUnderlineStyle(underline);
						font.SetUnderlineOverride(true);
					}
					// -1 means no colour; any index outside 8 to 63 is stored as index 64.
					if (colorIndex != -1)
					{
						if (colorIndex < 8 || colorIndex > 63)
							colorIndex = 64;
						font.SetColor(ColorValue2.FromIndex(colorIndex));
						font.SetColorOverride(true);
					}
				}
				// Border block: a 16-bit word of 4-bit styles and a 32-bit word of 7-bit colours.
				// Flag bits 1024, 2048, 4096 and 8192, when clear, each mark one side, edge
				// indexes 0 to 3, as present.
				if ((flags & 268435456u) != 0u)
				{
					int styles = record.ReadUInt16();
					int colors = record.ReadInt32();
					record.SkipBytes(2);
					CellBorders border = this.GetOrCreateBorder();
					if ((flags & 1024u) == 0u)
					{
						border.SetEdge(0, CreateBorderSide(colors, 0, styles, 0));
						border.SetLeft(true);
					}
					if ((flags & 2048u) == 0u)
					{
						border.SetEdge(1, CreateBorderSide(colors, 7, styles, 4));
						border.SetRight(true);
					}
					if ((flags & 4096u) == 0u)
					{
						border.SetEdge(2, CreateBorderSide(colors, CollapsedFlag, styles, 8));
						border.SetTop(true);
					}
					if ((flags & 8192u) == 0u)
					{
						border.SetEdge(3, CreateBorderSide(colors, 23, styles, 12));
						border.SetBottom(true);
					}
				}
				// Fill block: the pattern sits in bits 10 to 15 of the first word, and the second
				// word packs the background colour in bits 0 to 6 and the foreground in bits 7 to
				// 13. Flag bits 65536, 262144 and 131072, when clear, mark pattern, foreground and
				// background as present.
				if ((flags & 536870912u) != 0u)
				{
					int patternBits = record.ReadUInt16();
					int colorBits = record.ReadInt16();
					Fill2 fill = this.GetOrCreatePattern();
					if ((flags & 65536u) == 0u)
					{
						fill.SetPattern((Pattern)(patternBits >> 10 & 63));
						fill.SetPatternFlag(true);
					}
					if ((flags & 262144u) == 0u)
					{
						// Example: colorBits 0x0A0C gives foreground (0x0A00 >> 7) = 20 and
						// background 0x0C = 12. Foreground indexes above 63 become 65, background
						// ones become 64.
						int num5 = (colorBits & 16256) >> 7;
						if (num5 > 63)
							num5 = 65;
						fill.SetForeground(ColorValue2.FromIndex(num5));
						fill.SetForegroundFlag(true);
					}
					if ((flags & 131072u) == 0u)
					{
						int num6 = (colorBits & 127);
						if (num6 > 63)
							num6 = 64;
						fill.SetBackground(ColorValue2.FromIndex(num6));
						fill.SetBackgroundFlag(true);
					}
				}
				// After all the formats are filled in, the set goes through CompactFormatSet,
				// which replaces it with the one its owner's Swap returns.
				if (this.formatSet != null)
					this.CompactFormatSet();
				// Formula tokens follow the format blocks; a zero length leaves that slot
				// unchanged.
				if (firstLength != 0)
					this.firstFormula.Assign(internalRawRangeReadWrite, internalRawRangeReadWrite.DecodeFormula(firstLength, record, null, false, false, CalcMode2.Normal, record.GetContext(), false, true, false, false));
				if (secondLength != 0)
					this.secondFormula.Assign(internalRawRangeReadWrite, internalRawRangeReadWrite.DecodeFormula(secondLength, record, null, false, false, CalcMode2.Normal, record.GetContext(), false, true, false, false));
			}
			/// <summary>
			/// Writes a binary CF record in the order ReadRecord reads it. The two token lengths go
			/// in the header, and the tokens themselves follow all the format blocks.
			/// </summary>
			private void WriteRecord(BiffRecordWriter record)
			{
				Workbook2 sf = this.ownerRange.Sheet().parentWorkbook;
				record.WriteRecordHeader(BiffRecordWriter.RecordType2.Cf);
				record.WriteByte((int)this.conditionType);
				record.WriteByte((int)this.conditionOperator);
				FormulaNodes.ArgumentTypes.FormulaSerializer tokens;
				this.GetFormulaTokens(out tokens, this.firstFormula);
				// The first formula's tokens are copied into their own array before the second
				// formula is serialized.
				byte[] array = new byte[tokens.GetLength()];
				if (array.Length > 0)
				{
					ArrayUtil.CopyBytes(tokens.GetBuffer(), array, tokens.GetLength());
				}
				FormulaNodes.ArgumentTypes.FormulaSerializer tokens2;
				this.GetFormulaTokens(out tokens2, this.secondFormula);
				record.WriteShort(array.Length);
				record.WriteShort(tokens2.GetLength());
				// Starting flag word. Each block that is present sets its block bit and clears the
				// per-value bit of each value it holds; if nothing changed the word, 0 is written
				// instead.
				uint num = 2151677951u;
				CellFormat font = this.GetFontFormat();
				bool flag = false;
				if (font != null)
				{
					// The font block is written only when the font has some override bit set.
					flag = (font.GetOverrideBits() != 0u);
					if (flag)
						num |= 67108864u;
				}
				Fill2 fill = this.GetPatternFormat();
				bool flag2 = fill != null && fill.GetMaskedFlags() != 0;
				if (flag2)
				{
					num |= 536870912u;
					if (fill.HasPatternFlag())
					{
						num &= 0xFFFEFFFF;
					}
					if (fill.HasForegroundFlag())
					{
						num &= 0xFFFBFFFF;
					}
					if (fill.HasBackgroundFlag())
					{
						num &= 0xFFFDFFFF;
					}
				}
				CellBorders border = this.GetBorderFormat();
				bool flag3 = border != null && border.GetMaskedFlags() != 0;
				if (flag3)
				{
					num |= 268435456U;
					if (border.HasLeft())
					{
						num &= 0xFFFFFBFF;
					}
					if (border.HasRight())
					{
						num &= 0xFFFFF7FF;
					}
					if (border.HasTop())
					{
						num &= 0xFFFFEFFF;
					}
					if (border.HasBottom())
					{
						num &= 0xFFFFDFFF;
					}
				}
				if (num == 2151677951u)
				{
					num = 0u;
				}
				record.WriteUInt32(num);
				record.WritePadding(2);
				if (flag)
				{
					record.WritePadding(64);
					// Size is written when overridden, else -1; the weight is 700 for bold, 400
					// otherwise, and -1 when bold is not overridden.
					record.WriteInt32(font.HasSizeOverride() ? font.GetSize() : -1);
					int value = 0;
					if (font.IsItalic())
					{
						value = 2;
					}
					if (font.IsStrikethrough())
					{
						value |= 128;
					}
					record.WriteInt32(value);
					record.WriteUInt16(font.HasBoldOverride() ? (font.IsBold() ? 700 : 400) : -1);
					record.WriteShort(65535);
					// Underline is written as 255 when it is not overridden.
					if (font.HasUnderlineOverride())
					{
						value = (int)font.GetUnderlineStyle();
					}
					else
					{
						value = 255;
					}
					record.WriteInt32(value);
					int value2 = -1;
					// The colour becomes a palette index resolved against the workbook; an index
					// outside 8 to 63 is written as 32767, and -1 means no colour override.
					if (font.HasColorOverride())
					{
						value2 = font.GetColor().ToIndex(sf, true);
						if (value2 < 8 || value2 > 63)
						{
							value2 = 32767;
						}
					}
					record.WriteInt32(value2);
					record.WritePadding(4);
					// Starts as all ones and clears a bit for each override present: the low 2
					// bits for style, bit 4 for underline and bit 128 for strikethrough.
					// ReadRecord tests bits 2 and 128 of this word.
					uint num2 = 4294967295u;
					if (font.HasStyleOverride())
					{
						num2 &= 0xFFFFFFFC;
					}
					if (font.HasUnderlineOverride())
					{
						num2 &= 0xFFFFFFFB;
					}
					if (font.HasStrikeOverride())
					{
						num2 &= 0xFFFFFF7F;
					}
					record.WriteUInt32(num2);
					record.WriteInt32(1);
					// Underline and style each get 0 when overridden and 1 otherwise; ReadRecord
					// treats 0 in the underline field as present.
					record.WriteInt32(font.HasUnderlineOverride() ? 0 : 1);
					record.WriteInt32(font.HasStyleOverride() ? 0 : 1);
					record.WriteInt32(1);
					record.WritePadding(8);
					record.WriteUInt16(1);
				}
				if (flag3)
				{
					// Sides that are not present add nothing, so their style and colour bits stay
					// 0.
					int num3 = 0;
					int num4 = 0;
					this.PackBorderSide(border, ref num3, 0, ref num4, 0, 0, border.HasLeft());
					this.PackBorderSide(border, ref num3, 4, ref num4, 7, 1, border.HasRight());
					this.PackBorderSide(border, ref num3, 8, ref num4, CollapsedFlag, 2, border.HasTop());
					this.PackBorderSide(border, ref num3, 0xC, ref num4, 0x17, 3, border.HasBottom());
					record.WriteShort(num3);
					record.WriteInt32(num4);
					record.WritePadding(2);
				}
				if (flag2)
				{
					// The pattern is shifted up to bit 10, or 0 is written when unset. Colours
					// default to 64 for background and 65 for foreground, the same values used
					// when an index falls outside the CodeMapper range.
					record.WriteShort(fill.HasPatternFlag() ? ((int)fill.GetPattern() << 10) : 0);
					int num5 = 64;
					int num6 = 65;
					if (fill.HasBackgroundFlag())
					{
						num5 = fill.GetBackground().ToIndex(sf, true);
						if (!CodeMapper.IsWithinCodeRange(num5))
						{
							num5 = 64;
						}
					}
					if (fill.HasForegroundFlag())
					{
						num6 = fill.GetForeground().ToIndex(sf, true);
						if (!CodeMapper.IsWithinCodeRange(num6))
						{
							num6 = 65;
						}
					}
					// Inverse of the split in ReadRecord: background 12 and foreground 20 give 12
					// | 20 << 7 = 2572 (0x0A0C).
					record.WriteShort(num5 | num6 << 7);
				}
				// The first formula's tokens are written even when empty; the second formula's
				// only when non-empty.
				record.WriteByteArray(array);
				if (tokens2.GetLength() != 0)
				{
					record.WriteBytes(tokens2.GetBuffer(), 0, tokens2.GetLength());
				}
				record.FinishRecord();
			}
			/// <summary>
			/// ORs one side's style into styles at styleShift, and its palette index, resolved
			/// against the workbook, into colors at colorShift. Does nothing when present is false.
			/// </summary>
			private void PackBorderSide(CellBorders borders, ref int styles, int styleShift, ref int colors, int colorShift, int index, bool present)
			{
				if (present)
				{
					BorderEdge side = borders.GetEdge(index);
					styles |= (int)side.GetStyle() << styleShift;
					int num = side.GetColorSource().ToIndex(this.GetStyleRegistry(), true);
					colors |= num << colorShift;
				}
			}
			/// <summary>
			/// Empties both formula slots through the engine and returns the format set with Drop,
			/// leaving formatSet null so later getters give their defaults.
			/// </summary>
			internal void Release()
			{
				CalcEngine engine = this.ownerRange.Sheet().GetCalcEngine();
				this.firstFormula.Assign(engine, null);
				this.secondFormula.Assign(engine, null);
				if (this.formatSet != null)
				{
					this.formatSet.Drop();
					this.formatSet = null;
				}
			}
			internal bool GetStopIfTrue()
			{
				CellBorders border = this.GetBorderFormat();
				return border != null && border.HasLeft();
			}
			internal Workbook2 GetStyleRegistry() => this.ownerRange.Sheet().parentWorkbook;

			/// <summary>
			/// Palette index of one side's colour when that side's flag is set, else 0.
			/// </summary>
			private int ReadBorderValue(CellBorders.BorderFlags lockFlag, int index)
			{
				CellBorders border = this.GetBorderFormat();
				if (border != null && (border.GetFlags() & lockFlag) != 0)
				{
					return border.GetEdge(index).GetColorSource().ToIndex(this.GetStyleRegistry(), true);
				}
				return 0;
			}
			/// <summary>
			/// Setting a color keeps the side's existing style. A side not yet flagged, or flagged
			/// with style 0, gets BorderStyle3.Thin. The side flag is then set.
			/// </summary>
			private void WriteBorderValue(CellBorders.BorderFlags flag, int index, int colorIndex)
			{
				CellBorders border = this.GetOrCreateBorder();
				BorderStyle3 style = BorderStyle3.Thin;
				CellBorders.BorderFlags enum2 = border.GetFlags();
				if ((enum2 & flag) != 0)
				{
					style = border.GetEdge(index).GetStyle();
					if (style == 0)
					{
						style = BorderStyle3.Thin;
					}
				}
				border.SetEdge(index, new BorderEdge(style, ColorValue2.FromIndex(colorIndex)));
				border.SetFlags(enum2 | flag);
			}
			/// <summary>
			/// Style of one side when it is flagged, else BorderStyle3.None.
			/// </summary>
			private BorderStyle3 ReadBorderStyle(CellBorders.BorderFlags flag, int index)
			{
				CellBorders border = this.GetBorderFormat();
				if (border != null && (border.GetFlags() & flag) != 0)
				{
					return border.GetEdge(index).GetStyle();
				}
				return BorderStyle3.None;
			}
			/// <summary>
			/// Sets a side's style while keeping its colour; a side not yet flagged gets palette
			/// index 64 as its colour. The side flag is then set.
			/// </summary>
			private void WriteBorderStyle(CellBorders.BorderFlags flag, int index, BorderStyle3 style)
			{
				CellBorders border = this.GetOrCreateBorder();
				int defaultPaletteIndexOrRBG = 64;
				CellBorders.BorderFlags enum2 = border.GetFlags();
				if ((enum2 & flag) != 0)
				{
					defaultPaletteIndexOrRBG = border.GetEdge(index).GetColorSource().ToIndex(this.GetStyleRegistry(), true);
				}
				border.SetEdge(index, new BorderEdge(style, ColorValue2.FromIndex(defaultPaletteIndexOrRBG)));
				border.SetFlags(enum2 | flag);
			}
			internal int GetLeftColorIndex()
			{
				return this.ReadBorderValue(CellBorders.BorderFlags.Left, 0);
			}
			/// <summary>
			/// Each side wrapper passes one BorderFlags value and one edge index to the shared read
			/// and write helpers.
			/// </summary>
			internal void SetLeftColorIndex(int colorIndex)
			{
				this.WriteBorderValue(CellBorders.BorderFlags.Left, 0, colorIndex);
			}
			internal BorderStyle3 GetLeftStyle()
			{
				return this.ReadBorderStyle(CellBorders.BorderFlags.Left, 0);
			}
			internal void SetLeftStyle(BorderStyle3 style)
			{
				this.WriteBorderStyle(CellBorders.BorderFlags.Left, 0, style);
			}
			internal bool HasLeftFlag()
			{
				CellBorders border = this.GetBorderFormat();
				return border != null && border.HasRight();
			}
			internal int GetTopColorIndex()
			{
				return this.ReadBorderValue(CellBorders.BorderFlags.Right, 1);
			}
			internal void SetTopColorIndex(int colorIndex)
			{
				this.WriteBorderValue(CellBorders.BorderFlags.Right, 1, colorIndex);
			}
			internal BorderStyle3 GetTopStyle()
			{
				return this.ReadBorderStyle(CellBorders.BorderFlags.Right, 1);
			}
			internal void SetTopStyle(BorderStyle3 style)
			{
				this.WriteBorderStyle(CellBorders.BorderFlags.Right, 1, style);
			}
			internal bool HasTopFlag()
			{
				CellBorders border = this.GetBorderFormat();
				return border != null && border.HasTop();
			}
			internal int GetRightColorIndex()
			{
				return this.ReadBorderValue(CellBorders.BorderFlags.Top, 2);
			}
			internal void SetRightColorIndex(int colorIndex)
			{
				this.WriteBorderValue(CellBorders.BorderFlags.Top, 2, colorIndex);
			}
			internal BorderStyle3 GetRightStyle()
			{
				return this.ReadBorderStyle(CellBorders.BorderFlags.Top, 2);
			}
			internal void SetRightStyle(BorderStyle3 style)
			{
				this.WriteBorderStyle(CellBorders.BorderFlags.Top, 2, style);
			}
			internal bool HasRightFlag()
			{
				CellBorders border = this.GetBorderFormat();
				return border != null && border.HasBottom();
			}
			internal int GetBottomColorIndex()
			{
				return this.ReadBorderValue(CellBorders.BorderFlags.Bottom, 3);
			}
			internal void SetBottomColorIndex(int colorIndex)
			{
				this.WriteBorderValue(CellBorders.BorderFlags.Bottom, 3, colorIndex);
			}
			internal BorderStyle3 GetBottomStyle()
			{
				return this.ReadBorderStyle(CellBorders.BorderFlags.Bottom, 3);
			}
			internal void SetBottomStyle(BorderStyle3 style)
			{
				this.WriteBorderStyle(CellBorders.BorderFlags.Bottom, 3, style);
			}
			/// <summary>
			/// Returns ColorValue2.Empty when there is no font or no colour override.
			/// </summary>
			internal ColorValue2 GetFontColor()
			{
				CellFormat font = this.GetFontFormat();
				if (font != null && font.HasColorOverride())
				{
					return font.GetColor();
				}
				return ColorValue2.Empty;
			}
			/// <summary>
			/// Creates the format set and font object if needed, then marks the colour as
			/// overridden so that WriteRecord and the getters see it.
			/// </summary>
			internal void SetFontColor(ColorValue2 color)
			{
				CellFormat font = this.GetOrCreateFont();
				font.SetColor(color);
				font.SetColorOverride(true);
			}
			internal bool HasFontColor()
			{
				CellFormat font = this.GetFontFormat();
				return font != null && font.HasColorOverride();
			}
			internal int GetFontColorIndex()
			{
				CellFormat font = this.GetFontFormat();
				if (font != null && font.HasSizeOverride())
				{
					return font.GetSize();
				}
				return -1;
			}
			internal void SetFontColorIndex(int value)
			{
				CellFormat font = this.GetOrCreateFont();
				font.SetSize(value);
				font.SetSizeOverride(true);
			}
			internal bool HasFontColorIndex()
			{
				CellFormat font = this.GetFontFormat();
				return font != null && font.HasSizeOverride();
			}
			/// <summary>
			/// These three getters return null while formatSet is null.
			/// </summary>
			internal Fill2 GetPatternFormat()
			{
				if (this.formatSet == null)
				{
					return null;
				}
				return this.formatSet.GetFill();
			}
			internal CellFormat GetFontFormat()
			{
				if (this.formatSet == null)
				{
					return null;
				}
				return this.formatSet.GetFont();
			}
			internal CellBorders GetBorderFormat()
			{
				if (this.formatSet == null)
				{
					return null;
				}
				return this.formatSet.GetBorder();
			}
			/// <summary>
			/// The replacement is obtained while the old set is still held; Drop is called on
			/// the old set only afterwards.
			/// </summary>
			internal void DetachFormatSet()
			{
				if (this.formatSet != null)
				{
					ItemIota detached = this.ownerRange.Sheet().parentWorkbook.GetBordersState().TakeFor(this.formatSet);
					this.formatSet.Drop();
					this.formatSet = detached;
				}
			}
			/// <summary>
			/// Replaces formatSet with whatever its owner's Swap returns for it, then calls
			/// method_17 on the result; nothing happens when there is no set.
			/// </summary>
			internal void CompactFormatSet()
			{
				if (this.formatSet != null)
				{
					this.formatSet = this.formatSet.Owner2().Swap(this.formatSet);
					this.formatSet.method_17();
				}
			}
			/// <summary>
			/// Takes a new set from the workbook's borders state on first use and touches it; later
			/// calls return the same set.
			/// </summary>
			internal ItemIota GetOrCreateFormatSet()
			{
				if (this.formatSet == null)
				{
					this.formatSet = this.ownerRange.Sheet().parentWorkbook.GetBordersState().Take();
					this.formatSet.Touch();
				}
				return this.formatSet;
			}
			/// <summary>
			/// Creates the format set if needed, then the border object inside it.
			/// </summary>
			internal CellBorders GetOrCreateBorder()
			{
				return this.GetOrCreateFormatSet().GetOrCreateBorder();
			}
			internal Fill2 GetOrCreatePattern()
			{
				return this.GetOrCreateFormatSet().GetOrCreateFillObject();
			}
			internal CellFormat GetOrCreateFont()
			{
				return this.GetOrCreateFormatSet().GetOrCreateFontObject();
			}
			internal bool GetFontItalic()
			{
				CellFormat font = this.GetFontFormat();
				if (font == null)
				{
					return false;
				}
				return font.IsBold();
			}
			internal void SetFontItalic(bool value)
			{
				CellFormat font = this.GetOrCreateFont();
				font.SetBold(value);
				font.SetBoldOverride(true);
				font.SetItalicOverride(true);
			}
			internal bool GetFontStrikethrough()
			{
				CellFormat font = this.GetFontFormat();
				return font != null && font.HasBoldOverride();
			}
			internal bool GetFontBold()
			{
				CellFormat font = this.GetFontFormat();
				if (font == null)
				{
					return false;
				}
				return font.IsItalic();
			}
			internal void SetFontBold(bool value)
			{
				CellFormat font = this.GetOrCreateFont();
				font.SetItalic(value);
				font.SetBoldOverride(true);
				font.SetItalicOverride(true);
			}
			internal bool GetFontShadow()
			{
				CellFormat font = this.GetFontFormat();
				return font != null && font.HasItalicOverride();
			}
			internal bool GetFontOutline()
			{
				CellFormat font = this.GetFontFormat();
				return font != null && font.IsStrikethrough();
			}
			internal void SetFontOutline(bool value)
			{
				CellFormat font = this.GetOrCreateFont();
				font.SetStrikethrough(value);
				font.SetStrikeOverride(true);
			}
			internal bool HasFontShadow()
			{
				CellFormat font = this.GetFontFormat();
				return font != null && font.HasStrikeOverride();
			}
			/// <summary>
			/// UnderlineStyle.None when there is no font object; otherwise the stored style,
			/// whether or not its override flag is set.
			/// </summary>
			internal UnderlineStyle GetUnderlineStyle()
			{
				CellFormat font = this.GetFontFormat();
				if (font == null)
				{
					return UnderlineStyle.None;
				}
				return font.GetUnderlineStyle();
			}
			internal void SetUnderlineStyle(UnderlineStyle underlineStyle)
			{
				CellFormat font = this.GetOrCreateFont();
				font.SetUnderlineStyle(underlineStyle);
				font.SetUnderlineOverride(true);
			}
			internal bool HasUnderline()
			{
				CellFormat font = this.GetFontFormat();
				return font != null && font.HasUnderlineOverride();
			}
			/// <summary>
			/// Pattern.None unless the fill exists and its pattern flag is set.
			/// </summary>
			internal Pattern GetPatternType()
			{
				Fill2 fill = this.GetPatternFormat();
				if (fill != null && fill.HasPatternFlag())
				{
					return fill.GetPattern();
				}
				return Pattern.None;
			}
			internal void SetPatternType(Pattern pattern)
			{
				Fill2 fill = this.GetOrCreatePattern();
				fill.SetPattern(pattern);
				fill.SetPatternFlag(true);
			}
			internal bool HasPattern()
			{
				Fill2 fill = this.GetPatternFormat();
				return fill != null && fill.HasPatternFlag();
			}
			/// <summary>
			/// Reads the fill's background colour; Empty when it is not flagged.
			/// </summary>
			internal ColorValue2 GetPatternColor()
			{
				Fill2 fill = this.GetPatternFormat();
				if (fill != null && fill.HasBackgroundFlag())
				{
					return fill.GetBackground();
				}
				return ColorValue2.Empty;
			}
			internal void SetPatternColor(ColorValue2 color)
			{
				Fill2 fill = this.GetOrCreatePattern();
				fill.SetBackground(color);
				fill.SetBackgroundFlag(true);
			}
			/// <summary>
			/// Index form of the same background colour, resolved against the workbook; 0 when it
			/// is not flagged.
			/// </summary>
			internal int GetPatternColorIndex()
			{
				Fill2 fill = this.GetPatternFormat();
				if (fill != null && fill.HasBackgroundFlag())
				{
					return fill.GetBackground().ToIndex(this.GetStyleRegistry(), true);
				}
				return 0;
			}
			/// <summary>
			/// Stores ColorValue2.FromIndex(colorIndex) as given; no range check is made here.
			/// </summary>
			internal void SetPatternColorIndex(int colorIndex)
			{
				Fill2 fill = this.GetOrCreatePattern();
				fill.SetBackground(ColorValue2.FromIndex(colorIndex));
				fill.SetBackgroundFlag(true);
			}
			internal bool HasPatternColor()
			{
				Fill2 fill = this.GetPatternFormat();
				return fill != null && fill.HasBackgroundFlag();
			}
			/// <summary>
			/// Reads the fill's foreground colour; Empty when it is not flagged.
			/// </summary>
			internal ColorValue2 GetPatternBackground()
			{
				Fill2 fill = this.GetPatternFormat();
				if (fill != null && fill.HasForegroundFlag())
				{
					return fill.GetForeground();
				}
				return ColorValue2.Empty;
			}
			internal void SetPatternBackground(ColorValue2 color)
			{
				Fill2 fill = this.GetOrCreatePattern();
				fill.SetForeground(color);
				fill.SetForegroundFlag(true);
			}
			internal int GetPatternBackgroundIndex()
			{
				Fill2 fill = this.GetPatternFormat();
				if (fill != null && fill.HasForegroundFlag())
				{
					return fill.GetForeground().ToIndex(this.GetStyleRegistry(), true);
				}
				return 0;
			}
			internal void SetPatternBackgroundIndex(int colorIndex)
			{
				Fill2 fill = this.GetOrCreatePattern();
				fill.SetForeground(ColorValue2.FromIndex(colorIndex));
				fill.SetForegroundFlag(true);
			}
			internal bool HasPatternBackground()
			{
				Fill2 fill = this.GetPatternFormat();
				return fill != null && fill.HasForegroundFlag();
			}

			internal partial class ConditionalFormatCollection
			{
				private const int ChunkSize = 1026;
				/// <summary>
				/// Both cache fields are copied as they are by CopyFrom and Clone.
				/// </summary>
				private bool effectiveCache;
				private bool cacheStale;
				/// <summary>
				/// Rules in order; replaced by a new array on each add, removal or copy, not
				/// resized in place.
				/// </summary>
				private Worksheet2.BorderCache.ConditionalFormat[] rules;
				/// <summary>
				/// Cells the rules apply to. RangeSet takes column before row, so the wrappers
				/// below that pass coordinates swap the row and column arguments.
				/// </summary>
				private RangeSet ranges;
				private Worksheet2 sheet;

				/// <summary>
				/// Starts with the shared empty rule array and an empty range set bounded by the
				/// sheet's maximum column and row.
				/// </summary>
				internal ConditionalFormatCollection(Worksheet2 owner)
				{
					this.sheet = owner;
					this.ranges = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
					this.rules = emptyRules;
				}

				/// <summary>
				/// No check beyond the array's own; ValidateIndex gives a clearer exception.
				/// </summary>
				internal Worksheet2.BorderCache.ConditionalFormat this[int index]
				{
					get
					{
						return this.rules[index];
					}
				}

				internal int GetRuleCount()
				{
					return this.rules.Length;
				}

				internal RangeSet GetRangeIndex()
				{
					return this.ranges;
				}

				/// <summary>
				/// True when at least one rule is skipped (incomplete). An empty collection returns false.
				/// </summary>
				internal bool HasAnyRuleSet()
				{
					int num = this.GetRuleCount();
					for (int i = 0; i < num; i++)
					{
						if (this.rules[i].IsSkipped)
						{
							return true;
						}
					}
					return false;
				}

				internal bool IsEmpty()
				{
					return !this.ranges.IsEmpty();
				}

				/// <summary>
				/// Builds formulas 1 and 2 with the sheet's formatter settings, wraps them in a new
				/// rule, invalidates the cache and appends it. The finally block calls vmethod_49
				/// on each node that was created, even if a later step threw.
				/// </summary>
				internal void AddRule(FormatConditionType type, FormatConditionOperator conditionOperator, string formula1, string formula2, int row, int column)
				{
					FormulaNodes.FormulaNode range = null;
					FormulaNodes.FormulaNode range2 = null;
					Worksheet2 worksheet = this.Sheet();
					try
					{
						CalculationSettings settings = worksheet.GetFormatter();
						range = worksheet.ConditionalFormats.CreateFormula(type, conditionOperator, formula1, 1, row, column, false, settings);
						range2 = worksheet.ConditionalFormats.CreateFormula(type, conditionOperator, formula2, 2, row, column, false, settings);
						Worksheet2.BorderCache.ConditionalFormat value = new Worksheet2.BorderCache.ConditionalFormat(this, type, conditionOperator, range, range2);
						this.InvalidateCache();
						this.AppendRule(value);
					}
					finally
					{
						if (range != null)
						{
							range.vmethod_49(worksheet.GetCalcEngine());
						}
						if (range2 != null)
						{
							range2.vmethod_49(worksheet.GetCalcEngine());
						}
					}
				}

				/// <summary>
				/// Arguments arrive as row, column, lastRow, lastColumn and are reordered for
				/// RangeSet.
				/// </summary>
				internal void AddRange(int row, int column, int lastRow, int lastColumn)
				{
					this.ranges.Add(column, row, lastColumn, lastRow);
					this.NotifyRangeChanged();
				}

				internal void AddRegion(Worksheet2.CellArea area)
				{
					this.ranges.Add(area);
					this.NotifyRangeChanged();
				}

				/// <summary>
				/// Merges only the other collection's ranges; its rules are not taken.
				/// </summary>
				internal void AddCollection(Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection other)
				{
					this.ranges.Add(other.ranges);
					this.NotifyRangeChanged();
				}

				/// <summary>
				/// Grows by one: a 3-rule array becomes a new 4-slot array with the rule at index
				/// 3.
				/// </summary>
				internal void AppendRule(Worksheet2.BorderCache.ConditionalFormat rule)
				{
					int num = this.rules.Length;
					Worksheet2.BorderCache.ConditionalFormat[] array = new Worksheet2.BorderCache.ConditionalFormat[num + 1];
					ArrayUtil.CopyElements(this.rules, array, num);
					array[num] = rule;
					this.rules = array;
				}

				internal void ValidateIndex(int index)
				{
					if (index < 0 || index >= this.rules.Length)
					{
						throw new System.IndexOutOfRangeException("Invalid conditional format index.");
					}
				}

				internal void NotifyChanged()
				{
				}

				internal void NotifyRangeChanged()
				{
				}

				/// <summary>
				/// Removes the given area from the range set; no range is moved.
				/// </summary>
				internal void ShiftRanges(int row, int column, int lastRow, int lastColumn)
				{
					this.ranges.Subtract(column, row, lastColumn, lastRow);
				}

				/// <summary>
				/// Removes every area in rangeSet from this collection's ranges.
				/// </summary>
				internal void SetRangeIndex(RangeSet rangeSet)
				{
					this.ranges.Subtract(rangeSet);
				}

				internal bool ContainsRegion(Worksheet2.CellArea area)
				{
					return this.ranges.Contains(area);
				}

				internal bool ContainsKey(CellRange cellRange)
				{
					return this.ranges.Contains(cellRange);
				}

				internal bool ContainsCell(int row, int column)
				{
					return this.ranges.Contains(column, row);
				}

				/// <summary>
				/// Replaces this collection's rules with clones of the source's, made with context
				/// and detach set to true. Ranges are copied only when copyRanges is set and are
				/// otherwise kept as they are.
				/// </summary>
				internal void CopyFrom(FormulaNodes.ChartEventArgs context, Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection source, bool copyRanges)
				{
					this.effectiveCache = source.effectiveCache;
					this.cacheStale = source.cacheStale;
					int num = source.rules.Length;
					this.rules = new Worksheet2.BorderCache.ConditionalFormat[num];
					for (int i = 0; i < num; i++)
					{
						this.rules[i] = source.rules[i].CloneFor(this, context, true);
					}
					if (copyRanges)
					{
						this.ranges.CopyFrom(source.ranges);
					}
				}

				/// <summary>
				/// The clone gets the empty range set the constructor makes, so only rules and
				/// cache fields carry over; each rule is cloned with no context.
				/// </summary>
				internal Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection Clone(bool detach)
				{
					Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection clone = new Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection(this.sheet);
					int num = this.GetRuleCount();
					clone.rules = new Worksheet2.BorderCache.ConditionalFormat[num];
					for (int i = 0; i < num; i++)
					{
						clone.rules[i] = this.rules[i].CloneFor(clone, null, detach);
					}
					clone.effectiveCache = this.effectiveCache;
					clone.cacheStale = this.cacheStale;
					return clone;
				}

				/// <summary>
				/// Copies the part of the source's ranges inside the first area into the target
				/// area of this set, clipped to the sheet limits.
				/// </summary>
				internal void InsertRange(Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection source, int firstRow, int firstColumn, int lastRow, int lastColumn, int targetFirstRow, int targetFirstColumn, int targetLastRow, int targetLastColumn)
				{
					this.ranges.CopyArea(source.ranges, firstColumn, firstRow, lastColumn, lastRow, targetFirstColumn, targetFirstRow, targetLastColumn, targetLastRow, SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
					this.NotifyRangeChanged();
				}

				/// <summary>
				/// Runs CompactFormatSet on every rule.
				/// </summary>
				internal void ReleaseRules()
				{
					int num = this.GetRuleCount();
					for (int i = 0; i < num; i++)
					{
						this.rules[i].CompactFormatSet();
					}
				}

				/// <summary>
				/// Removing the only remaining rule removes the whole collection from the sheet
				/// instead, without calling Release here. Otherwise the rule is released and the
				/// array is rebuilt without it: with 4 rules and index 1, element 0 is copied, then
				/// elements 2 and 3 go into slots 1 and 2. The index is not checked here.
				/// </summary>
				internal void RemoveRuleAt(int index)
				{
					int num = this.GetRuleCount();
					if (num == 1)
					{
						this.sheet.ConditionalFormats.Remove(this);
						return;
					}
					this.rules[index].Release();
					Worksheet2.BorderCache.ConditionalFormat[] array = new Worksheet2.BorderCache.ConditionalFormat[num - 1];
					ArrayUtil.CopyElements(this.rules, array, index);
					if (index + 1 < num)
					{
						ArrayUtil.CopyElementsAt(this.rules, index + 1, array, index, num - (index + 1));
					}
					this.rules = array;
				}

				/// <summary>
				/// Unlike the other range methods, this replaces the range set with the one
				/// Offset returns.
				/// </summary>
				internal void ResizeRange(int firstRow, int firstColumn, int lastRow, int lastColumn, int rowOffset, int columnOffset)
				{
					this.ranges = this.ranges.Offset(firstRow, firstColumn, lastRow, lastColumn, rowOffset, columnOffset);
					this.NotifyRangeChanged();
				}

				/// <summary>
				/// Equal only with the same count and each rule IsSameAs its counterpart at the
				/// same position, so order matters; ranges are not compared.
				/// </summary>
				internal bool EqualsRules(Worksheet2.BorderCache.ConditionalFormat.ConditionalFormatCollection other)
				{
					int num = this.GetRuleCount();
					if (num == other.GetRuleCount())
					{
						for (int i = 0; i < num; i++)
						{
							if (false == this.rules[i].IsSameAs(other.rules[i]))
							{
								return false;
							}
						}
						return true;
					}
					return false;
				}
			}
		}
	}
}
