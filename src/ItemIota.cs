using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal class ItemIota : PooledItem<ItemIota, ItemIota.DxfCollection>, IKeyedSet<ItemIota>
{
	/// <summary>
	/// Starting value for the flags word in WriteBinary: every exclusion bit is set (left, right,
	/// top, bottom, pattern, background and foreground included) and the font, border and fill
	/// block bits are clear. Each part that is present clears its own exclusion bit. If the word
	/// still equals this value at the end, a zero word is written instead.
	/// </summary>
	private const uint AllExcludedFlags = 2151677951;
	private const uint ExclusionMask = 3720191;
	/// <summary>
	/// The block bits say which optional blocks follow the flags word. ReadBinary consumes and
	/// WriteBinary produces the blocks in the order font, border, fill.
	/// </summary>
	private const uint FontBlockFlag = 67108864;
	private const uint BorderBlockFlag = 268435456;
	/// <summary>
	/// A set exclusion bit means that part was not written. ReadBinary applies a part only when its
	/// bit is clear, and WriteBinary clears the bit only when that part is present.
	/// </summary>
	private const uint LeftExcludedFlag = 1024;
	private const uint RightExcludedFlag = 2048;
	private const uint TopExcludedFlag = 4096;
	private const uint BottomExcludedFlag = 8192;
	private const uint FillBlockFlag = 536870912;
	private const uint PatternExcludedFlag = 65536;
	private const uint BackgroundExcludedFlag = 131072;
	private const uint ForegroundExcludedFlag = 262144;
	/// <summary>
	/// Each of the three parts stays null until first read, attached or requested through a
	/// GetOrCreate method.
	/// </summary>
	private CellBorders borders;
	private Fill2 fill;
	private CellFormat font;

	public override int GetHashCode()
	{
		// A part that is null or has no bits set is hashed as a fixed constant, with a different
		// constant for each slot. An empty part therefore hashes the same as a missing one, and
		// empty parts in different slots do not cancel out.
		return Hashing.Mix3((((this.fill != null) && (this.fill.GetMaskedFlags() != 0)) ? this.fill.GetHashCode() : 7), (((this.font != null) && (this.font.GetOverrideBits() != 0)) ? this.font.GetHashCode() : 13), (((this.borders != null) && (this.borders.GetMaskedFlags() != 0)) ? this.borders.GetHashCode() : 0x11));
	}

	internal override void Reset()
	{
		// The parts are cleared before base.Reset so that an item reused from the pool carries no
		// formatting from its previous use.
		this.borders = null;
		this.fill = null;
		this.font = null;
		base.Reset();
	}

	internal ItemIota(ItemIota.DxfCollection owner) : base(owner)
	{
	}

	[SpecialName]
	internal bool HasFormatting()
	{
		// True when at least one part has nonzero override or masked bits. A part object that
		// exists but is empty counts as no formatting.
		return ((((this.font != null) && (this.font.GetOverrideBits() != 0)) || ((this.fill != null) && (this.fill.GetMaskedFlags() != 0))) || ((this.borders != null) && (this.borders.GetMaskedFlags() != 0)));
	}

	private void ReadDxfElement(ElementReader reader)
	{
		// Only font, fill and border children are loaded. Every other child element is skipped
		// whole, so number format, alignment and protection are not kept.
		reader.ReadChildren(delegate
		{
			string elementName = reader.GetLocalName();
			if (elementName == "font")
			{
				this.GetOrCreateFontObject().ReadFont(reader, false);
			}
			else if (elementName == "numFmt")
			{
				reader.SkipElement();
			}
			else if (elementName == "fill")
			{
				this.GetOrCreateFillObject().ReadFill(reader, true);
			}
			else if (elementName == "border")
			{
				this.GetOrCreateBorder().Load(reader);
			}
			else if (elementName == "alignment")
			{
				reader.SkipElement();
			}
			else if (elementName == "protection")
			{
				reader.SkipElement();
			}
			else if (elementName == "extLst")
			{
				reader.SkipElement();
			}
			else
			{
				reader.SkipElement();
			}
		});
		// Runs after all children are read, so the item is marked dirty once, whatever the
		// children contained.
		this.MarkDirty();
	}

	private void WriteDxf(ElementWriter2 writer)
	{
		// Each part is written only when it has nonzero bits, in the order font, fill, border. A
		// dxf with no formatting is written as an empty element.
		writer.WriteStartElement("dxf");
		if (this.font != null && this.font.GetOverrideBits() != 0)
		{
			this.font.WriteTo(writer, false, this.font.GetFlags());
		}
		if (this.fill != null && this.fill.GetMaskedFlags() != 0)
		{
			this.fill.WriteFill(writer, this.fill.GetFlags(), true);
		}
		if (this.borders != null && this.borders.GetMaskedFlags() != 0)
		{
			this.borders.SaveCompact(writer);
		}
		writer.CloseElement();
	}

	internal void ReadBinary(BiffRecordWriter reader)
	{
		// Layout read here: a 32-bit flags word and 2 skipped bytes, then the font block, border
		// block and fill block, each present only when its block bit is set. WriteBinary produces
		// the same layout.
		uint flags = reader.ReadUInt32();
		reader.SkipBytes(2);
		if ((flags & 67108864) != 0)
		{
			// The 64 skipped bytes and the next int are not used. WriteBinary writes padding and
			// the size (or -1) in these positions.
			reader.SkipBytes(64);
			reader.ReadInt32();
			int fontFlags = reader.ReadInt32();
			bool italic = (fontFlags & 2) > 0;
			bool strikeout = (fontFlags & 128) > 0;
			// A weight of 700 or more reads as bold. WriteBinary writes 700 or 400.
			bool bold = reader.ReadInt16() >= 700;
			reader.ReadUInt16();
			SpreadsheetGear.UnderlineStyle underline = (SpreadsheetGear.UnderlineStyle)(reader.ReadInt32() & 3);
			int colorIndex = reader.ReadInt32();
			reader.SkipBytes(4);
			int excludeFlags = reader.ReadInt32();
			// A cleared bit 1 of the exclusion word enables both bold and italic together.
			// WriteBinary clears bits 0 and 1 when the style override is set.
			bool hasStyle = (excludeFlags & 2) == 0;
			bool hasStrikeout = (excludeFlags & 128) == 0;
			reader.SkipBytes(4);
			// Underline presence comes from a separate int, where 0 means present. This matches
			// the HasUnderlineOverride ? 0 : 1 written by WriteBinary.
			bool hasUnderline = reader.ReadInt32() == 0;
			reader.SkipBytes(16);
			reader.ReadUInt16();
			CellFormat fontFormat = this.GetOrCreateFontObject();
			if (hasStyle)
			{
				fontFormat.SetBold(bold);
				fontFormat.SetItalic(italic);
				fontFormat.SetBoldOverride(true);
				fontFormat.SetItalicOverride(true);
			}
			if (hasStrikeout)
			{
				fontFormat.SetStrikethrough(strikeout);
				fontFormat.SetStrikeOverride(true);
			}
			if (hasUnderline)
			{
				fontFormat.SetUnderlineStyle(underline);
				fontFormat.SetUnderlineOverride(true);
			}
			// A colour index of -1 means no colour override, the same value WriteBinary writes
			// when none is set.
			if (colorIndex != -1)
			{
				// Indexes outside 8..63 are mapped to 64, which is passed to ColorValue2.FromIndex
				// in place of the stored value.
				if (colorIndex < 8 || colorIndex > 63)
				{
					colorIndex = 64;
				}

				fontFormat.SetColor(ColorValue2.FromIndex(colorIndex));
				fontFormat.SetColorOverride(true);
			}
		}
		if ((flags & 268435456) != 0)
		{
			// Styles hold four 4-bit fields at shifts 0, 4, 8 and 12, and colours hold four 7-bit
			// fields at shifts 0, 7, 16 and 23, in the order left, right, top, bottom.
			// EncodeBorderEdge uses the same shifts.
			int styles = reader.ReadUInt16();
			int colors = reader.ReadInt32();
			reader.SkipBytes(2);
			CellBorders borderFormat = this.GetOrCreateBorder();
			if ((flags & 1024) == 0)
			{
				borderFormat.SetEdge(0, ItemIota.DecodeBorderEdge(colors, 0, styles, 0));
				borderFormat.SetLeft(true);
			}
			if ((flags & 2048) == 0)
			{
				borderFormat.SetEdge(1, ItemIota.DecodeBorderEdge(colors, 7, styles, 4));
				borderFormat.SetRight(true);
			}
			if ((flags & 4096) == 0)
			{
				borderFormat.SetEdge(2, ItemIota.DecodeBorderEdge(colors, 16, styles, 8));
				borderFormat.SetTop(true);
			}
			if ((flags & 8192) == 0)
			{
				borderFormat.SetEdge(3, ItemIota.DecodeBorderEdge(colors, 23, styles, 12));
				borderFormat.SetBottom(true);
			}
		}
		if ((flags & 536870912) != 0)
		{
			int patternBits = reader.ReadUInt16();
			int colorBits = reader.ReadInt16();
			Fill2 fillFormat = this.GetOrCreateFillObject();
			if ((flags & 65536) == 0)
			{
				// The pattern is the 6-bit field in bits 10 to 15. For example, 3072 gives (3072 &
				// 64512) >> 10 = 3. WriteBinary writes the pattern shifted left by 10.
				fillFormat.SetPattern((SpreadsheetGear.Pattern)((patternBits & 64512) >> 10));
				fillFormat.SetPatternFlag(true);
			}
			if ((flags & 262144) == 0)
			{
				// The foreground is in bits 7 to 13 and the background in bits 0 to 6. For
				// example, 1344 gives foreground (1344 & 16256) >> 7 = 10 and background 1344 &
				// 127 = 64.
				int foregroundIndex = (colorBits & 16256) >> 7;
				if (foregroundIndex > 63)
				{
					// The pattern is set above before this check runs, so a pattern read in the
					// same record decides between 64 and 65.
					foregroundIndex = ((fillFormat.GetPattern() == SpreadsheetGear.Pattern.Solid) ? 64 : 65);
				}

				fillFormat.SetForeground(ColorValue2.FromIndex(foregroundIndex));
				fillFormat.SetForegroundFlag(true);
			}
			if ((flags & 131072) == 0)
			{
				int backgroundIndex = colorBits & 127;
				if (backgroundIndex > 63)
				{
					backgroundIndex = ((fillFormat.GetPattern() == SpreadsheetGear.Pattern.Solid) ? 64 : 65);
				}

				fillFormat.SetBackground(ColorValue2.FromIndex(backgroundIndex));
				fillFormat.SetBackgroundFlag(true);
			}
		}
	}

	private static BorderEdge DecodeBorderEdge(int colors, int colorShift, int styles, int styleShift)
	{
		// Pulls one edge's 7-bit colour index and 4-bit style out of the packed words. For
		// example, colours = 1546 with colorShift 7 gives 1546 >> 7 & 127 = 12. An index outside
		// 8..63 becomes 64.
		int colorIndex = colors >> colorShift & 127;
		if (colorIndex < 8 || colorIndex >= 64)
		{
			colorIndex = 64;
		}

		return new BorderEdge((BorderStyle3)(styles >> styleShift & 15), ColorValue2.FromIndex(colorIndex));
	}

	internal void WriteBinary(BiffRecordWriter writer, ref CellFormat2.BorderSet.ApplyContext context)
	{
		Workbook2 workbook = writer.GetBook();
		uint flags = 2151677951u;
		CellFormat fontFormat = this.GetFont();
		bool hasFont = fontFormat != null && fontFormat.GetOverrideBits() != 0;
		// The context is replaced on every call, so the context object the caller passed in is
		// discarded.
		context = new CellFormat2.BorderSet.ApplyContext(null, 0);
		if (hasFont)
		{
			flags |= 67108864u;
			fontFormat.method_53(context);
		}
		Fill2 fillFormat = this.GetFill();
		bool hasFill = fillFormat != null && fillFormat.GetMaskedFlags() != 0;
		if (hasFill)
		{
			flags |= 536870912u;
			if (fillFormat.HasPatternFlag())
			{
				// These masks each clear one exclusion bit: 4294901759 clears 65536 (pattern),
				// 4294705151 clears 262144 (foreground) and 4294836223 clears 131072 (background).
				flags &= 4294901759u;
			}

			if (fillFormat.HasForegroundFlag())
			{
				flags &= 4294705151u;
			}

			if (fillFormat.HasBackgroundFlag())
			{
				flags &= 4294836223u;
			}

			fillFormat.ApplyColors(context);
		}
		CellBorders borderFormat = this.GetBorder();
		bool hasBorders = borderFormat != null && borderFormat.GetMaskedFlags() != 0;
		if (hasBorders)
		{
			flags |= 268435456u;
			if (borderFormat.HasLeft())
			{
				// These masks clear 1024, 2048, 4096 and 8192 in turn, the left, right, top and
				// bottom exclusion bits that ReadBinary tests.
				flags &= 4294966271u;
			}

			if (borderFormat.HasRight())
			{
				flags &= 4294965247u;
			}

			if (borderFormat.HasTop())
			{
				flags &= 4294963199u;
			}

			if (borderFormat.HasBottom())
			{
				flags &= 4294959103u;
			}

			borderFormat.ApplyStyleTo(context);
		}
		if (flags == 2151677951u)
		{
			flags = 0u;
		}

		writer.WriteUInt32(flags);
		writer.WritePadding(2);
		if (hasFont)
		{
			writer.WritePadding(64);
			writer.WriteInt32(fontFormat.HasSizeOverride() ? fontFormat.GetSize() : -1);
			int fontFlags = 0;
			if (fontFormat.IsItalic())
			{
				fontFlags = 2;
			}

			if (fontFormat.IsStrikethrough())
			{
				fontFlags |= 128;
			}

			writer.WriteInt32(fontFlags);
			// A weight of -1 stands for no bold override. The WriteShort(65535) after it fills the
			// ushort that ReadBinary reads and discards.
			writer.WriteUInt16(fontFormat.HasBoldOverride() ? (fontFormat.IsBold() ? 700 : 400) : -1);
			writer.WriteShort(65535);
			if (fontFormat.HasUnderlineOverride())
			{
				fontFlags = (int)fontFormat.GetUnderlineStyle();
			}
			else
			{
				// The variable is reused here: 255 marks a missing underline override, otherwise
				// the underline style enum value is written.
				fontFlags = 255;
			}

			writer.WriteInt32(fontFlags);
			int colorIndex = -1;
			if (fontFormat.HasColorOverride())
			{
				colorIndex = fontFormat.GetColor().ToIndex(workbook, true);
				if (colorIndex < 8 || colorIndex > 63)
				{
					// A colour outside the 8..63 index range is written as 32767. On reading, any
					// value outside 8..63 other than -1 becomes 64.
					colorIndex = 32767;
				}
			}

			writer.WriteInt32(colorIndex);
			writer.WritePadding(4);
			// The exclusion word starts all ones and clears bits 0 and 1 for style, bit 2 for
			// underline and bit 7 for strikethrough. ReadBinary tests bits 1 and 7.
			uint excludeFlags = 4294967295u;
			if (fontFormat.HasStyleOverride())
			{
				excludeFlags &= 4294967292u;
			}

			if (fontFormat.HasUnderlineOverride())
			{
				excludeFlags &= 4294967291u;
			}

			if (fontFormat.HasStrikeOverride())
			{
				excludeFlags &= 4294967167u;
			}

			writer.WriteUInt32(excludeFlags);
			// These four ints and the 8 padding bytes fill the 16 bytes ReadBinary skips after the
			// underline int, and the final ushort fills the one it discards.
			writer.WriteInt32(1);
			writer.WriteInt32(fontFormat.HasUnderlineOverride() ? 0 : 1);
			writer.WriteInt32(fontFormat.HasStyleOverride() ? 0 : 1);
			writer.WriteInt32(1);
			writer.WritePadding(8);
			writer.WriteUInt16(1);
		}
		if (hasBorders)
		{
			int styles = 0;
			int colors = 0;
			// Edges without a flag add nothing, so their style and colour fields stay zero. For
			// example, left style 1 and bottom style 2 give styles = 1 | 2 << 12 = 8193.
			this.EncodeBorderEdge(borderFormat, ref styles, 0, ref colors, 0, 0, borderFormat.HasLeft());
			this.EncodeBorderEdge(borderFormat, ref styles, 4, ref colors, 7, 1, borderFormat.HasRight());
			this.EncodeBorderEdge(borderFormat, ref styles, 8, ref colors, 16, 2, borderFormat.HasTop());
			this.EncodeBorderEdge(borderFormat, ref styles, 12, ref colors, 23, 3, borderFormat.HasBottom());
			writer.WriteShort(styles);
			writer.WriteInt32(colors);
			writer.WritePadding(2);
		}
		if (hasFill)
		{
			writer.WriteShort(fillFormat.HasPatternFlag() ? ((int)fillFormat.GetPattern() << 10) : 0);
			// The defaults 64 and 65 are written for a colour that is absent or outside
			// CodeMapper's range. For example, background 64 and foreground 10 pack to 64 | 10 <<
			// 7 = 1344.
			int backgroundIndex = 64;
			int foregroundIndex = 65;
			if (fillFormat.HasBackgroundFlag())
			{
				backgroundIndex = fillFormat.GetBackground().ToIndex(workbook, true);
				if (!CodeMapper.IsWithinCodeRange(backgroundIndex))
				{
					backgroundIndex = 64;
				}
			}

			if (fillFormat.HasForegroundFlag())
			{
				foregroundIndex = fillFormat.GetForeground().ToIndex(workbook, true);
				if (!CodeMapper.IsWithinCodeRange(foregroundIndex))
				{
					foregroundIndex = 65;
				}
			}

			writer.WriteShort(backgroundIndex | foregroundIndex << 7);
		}
	}

	private void EncodeBorderEdge(CellBorders borderFormat, ref int styles, int styleShift, ref int colors, int colorShift, int edgeIndex, bool include)
	{
		if (include)
		{
			BorderEdge edge = borderFormat.GetEdge(edgeIndex);
			// The style and colour index are ORed in without masking, so they must fit their 4-bit
			// and 7-bit fields or they spill into the neighbouring edge.
			styles |= (int)edge.GetStyle() << styleShift;
			int colorIndex = edge.GetColorSource().ToIndex(borderFormat.Manager(), true);
			colors |= colorIndex << colorShift;
		}
	}

	internal void ReadBinaryDxf(BiffRecordWriter reader)
	{
		this.ReadBinary(reader);
		// Bytes left after the fixed block are read as an extension of typed records. The item is
		// marked dirty whether or not any extension was present.
		if (reader.AvailableBytes() > 0)
		{
			this.SkipBinaryExtension(reader);
		}
		this.MarkDirty();
	}

	internal void SkipBinaryExtension(BiffRecordWriter reader)
	{
		// Three ushorts are read and discarded, and the fourth is the record count. Despite the
		// method name, the records are parsed and applied, not skipped.
		reader.ReadUInt16();
		reader.ReadUInt16();
		reader.ReadUInt16();
		int count = reader.ReadUInt16();
		this.ReadBinaryRecords(reader, count);
	}

	internal CellFormat GetOrCreateFont(ref CellFormat fontFormat)
	{
		if (fontFormat == null)
		{
			// The object taken from the collection is derived from the current font. It stays a
			// local working copy until ReadBinaryRecords stores it back.
			fontFormat = this.Manager().GetStyleCollection().TakeFor(this.font);
		}
		return fontFormat;
	}

	internal Fill2 GetOrCreateFill(ref Fill2 fillFormat)
	{
		if (fillFormat == null)
		{
			fillFormat = this.Manager().method_72().TakeFor(this.fill);
		}
		return fillFormat;
	}

	internal void ReadBorderEdge(BiffRecordWriter reader, ref CellBorders borderFormat, SpreadsheetGear.BordersIndex index)
	{
		if (borderFormat == null)
		{
			borderFormat = this.GetOrCreateBorder();
		}
		// Only the colour source of the edge is replaced. The edge keeps its existing style and is
		// written back at the same index.
		BorderEdge edge = borderFormat.GetEdge(index);
		edge.SetColorSource(reader.ReadColorValue());
		borderFormat.SetEdge(index, edge);
	}

	internal void ReadBinaryRecords(BiffRecordWriter reader, int count)
	{
		// All records are applied to these working copies. They are stored into the fields only
		// after the loop, and only for parts that at least one record touched.
		CellFormat fontFormat = null;
		Fill2 fillFormat = null;
		CellBorders borderFormat = null;
		for (int i = 0; i < count; i++)
		{
			// The record type is taken from the low byte of the first ushort. The second ushort is
			// the record length, including this 4-byte header, which is why unknown records skip
			// length - 4 bytes.
			CellFormat2.BorderEdge recordType = (CellFormat2.BorderEdge)(byte)reader.ReadUInt16();
			int length = reader.ReadUInt16();
			switch (recordType)
			{
				case CellFormat2.BorderEdge.SetFillForeground:
				{
					Fill2 target = this.GetOrCreateFill(ref fillFormat);
					target.SetForeground(reader.ReadColor2());
					target.SetForegroundFlag(true);
					break;
				}
				case CellFormat2.BorderEdge.SetFillBackground:
				{
					Fill2 target = this.GetOrCreateFill(ref fillFormat);
					target.SetBackground(reader.ReadColor2());
					target.SetBackgroundFlag(true);
					break;
				}
				case CellFormat2.BorderEdge.FillColor:
				{
					Fill2 target = this.GetOrCreateFill(ref fillFormat);
					target.SetBackground(reader.ReadColorValue());
					target.SetBackgroundFlag(true);
					break;
				}
				case CellFormat2.BorderEdge.PatternColor:
				{
					Fill2 target = this.GetOrCreateFill(ref fillFormat);
					target.SetForeground(reader.ReadColorValue());
					target.SetForegroundFlag(true);
					break;
				}
				case CellFormat2.BorderEdge.SetBorderTop:
				{
					this.ReadBorderEdge(reader, ref borderFormat, SpreadsheetGear.BordersIndex.EdgeTop);
					borderFormat.SetTop(true);
					break;
				}
				case CellFormat2.BorderEdge.SetBorderBottom:
				{
					this.ReadBorderEdge(reader, ref borderFormat, SpreadsheetGear.BordersIndex.EdgeBottom);
					borderFormat.SetBottom(true);
					break;
				}
				case CellFormat2.BorderEdge.SetBorderLeft:
				{
					this.ReadBorderEdge(reader, ref borderFormat, SpreadsheetGear.BordersIndex.EdgeLeft);
					borderFormat.SetLeft(true);
					break;
				}
				case CellFormat2.BorderEdge.SetBorderRight:
				{
					this.ReadBorderEdge(reader, ref borderFormat, SpreadsheetGear.BordersIndex.EdgeRight);
					borderFormat.SetRight(true);
					break;
				}
				case CellFormat2.BorderEdge.SetBorderDiagonal:
				{
					if (borderFormat == null)
					{
						// The diagonal direction comes from which diagonal flag is already set on
						// the working borders, with down checked before up.
						borderFormat = this.Manager().GetFontsState().TakeFor(this.borders);
					}
					if (borderFormat.HasDiagonalDown())
					{
						this.ReadBorderEdge(reader, ref borderFormat, SpreadsheetGear.BordersIndex.DiagonalDown);
					}
					else if (borderFormat.HasDiagonalUp())
					{
						this.ReadBorderEdge(reader, ref borderFormat, SpreadsheetGear.BordersIndex.DiagonalUp);
					}
					break;
				}
				case CellFormat2.BorderEdge.SetFontSize:
				{
					CellFormat target = this.GetOrCreateFont(ref fontFormat);
					target.SetColor(reader.ReadColorValue());
					target.SetColorOverride(true);
					break;
				}
				case CellFormat2.BorderEdge.SetFontScheme:
				{
					CellFormat target = this.GetOrCreateFont(ref fontFormat);
					target.SetScheme((SpreadsheetGear.Themes.ThemeFont)reader.ReadByte());
					target.SetColorOverride(true);
					break;
				}
				default:
				{
					reader.SkipBytes(length - 4);
					break;
				}
			}
		}
		if (fontFormat != null)
		{
			this.font = fontFormat;
		}
		if (fillFormat != null)
		{
			this.fill = fillFormat;
		}
		if (borderFormat != null)
		{
			this.borders = borderFormat;
		}
	}

	internal void WriteBinaryRecord(BiffRecordWriter writer)
	{
		// WriteBinary replaces this context. Its group body is then written immediately after the
		// fixed block.
		CellFormat2.BorderSet.ApplyContext context = null;
		this.WriteBinary(writer, ref context);
		context.WriteGroupBody(writer);
	}

	internal void Touch()
	{
		this.MarkDirty();
	}

	internal CellFormat GetOrCreateFontObject()
	{
		if (this.font == null)
		{
			// A new font is bound to the manager's style collection. ReadDxfElement and ReadBinary
			// both fill it through this method.
			this.font = new CellFormat(this.Owner2().GetManager().GetStyleCollection(), CellFormat.FontFlags.DefaultFlag);
		}
		return this.font;
	}

	internal Fill2 GetOrCreateFillObject()
	{
		if (this.fill == null)
		{
			this.fill = new Fill2(this.Owner2().GetManager().method_72(), Fill2.FillFlags.Resolved);
		}
		return this.fill;
	}

	internal CellBorders GetOrCreateBorder()
	{
		if (this.borders == null)
		{
			this.borders = new CellBorders(this.Owner2().GetManager().GetFontsState(), CellBorders.BorderFlags.Dirty);
		}
		return this.borders;
	}

	public bool IsEquivalentTo(ItemIota other)
	{
		// The override and flag bits must match first. Detailed contents are then compared only
		// where both sides have the part, so two null parts count as equal.
		bool sameFlags = Fill2.HaveSameFlags(this.fill, other.fill) && CellFormat.HaveSameOverrideBits(this.font, other.font) && CellBorders.HaveSameFlags(this.borders, other.borders);
		bool result;
		if (sameFlags)
		{
			if (this.borders != null && other.borders != null && !this.borders.HasSameEdges(other.borders))
			{
				result = false;
			}
			else if (this.fill != null && other.fill != null && !this.fill.Matches(other.fill))
			{
				result = false;
			}
			else if (this.font != null && other.font != null && !this.font.EqualsFont(other.font))
			{
				result = false;
			}
			else
			{
				result = true;
			}
		}
		else
		{
			result = false;
		}
		return result;
	}

	[SpecialName]
	internal override ItemIota GetItem()
	{
		return this;
	}

	internal override void Attach(ItemIota other)
	{
		// Each part present on the other item is merged into this item's part, which is created
		// first if needed. Parts missing on the other item leave this item's parts unchanged.
		if (other.borders != null)
		{
			this.GetOrCreateBorder().Attach(other.borders);
		}
		if (other.fill != null)
		{
			this.GetOrCreateFillObject().Attach(other.fill);
		}
		if (other.font != null)
		{
			this.GetOrCreateFontObject().Attach(other.font);
		}
		this.MarkDirty();
	}

	[SpecialName]
	internal CellBorders GetBorder()
	{
		return this.borders;
	}

	[SpecialName]
	internal Fill2 GetFill()
	{
		return this.fill;
	}

	[SpecialName]
	internal CellFormat GetFont()
	{
		return this.font;
	}

	internal class DxfCollection : PooledItem<ItemIota, ItemIota.DxfCollection>.LocalPool
	{
		internal DxfCollection(Workbook2 workbook) : base(workbook, 0)
		{
		}

		internal void ReadElements(ElementReader reader)
		{
			// The count attribute is only used to size the pool ahead of time. Items are created
			// per dxf element whatever the count says.
			reader.ReadAttributes(delegate
			{
				string attributeName = reader.GetLocalName();
				if (attributeName == "count")
				{
					this.CheckGrowSize(reader.ReadInt());
				}
				else
				{
					reader.SkipAttribute();
				}
			});
			reader.ReadChildren(delegate
			{
				string elementName = reader.GetLocalName();
				if (elementName == "dxf")
				{
					// The item is filled from the element first. The item returned by Swap, not
					// necessarily the one just read, is then added to the export context list.
					ItemIota item = this.Take();
					item.ReadDxfElement(reader);
					item = this.Swap(item);
					reader.Context.exportContext.Items735.AddAndInit(item);
				}
				else
				{
					reader.SkipElement();
				}
			});
		}

		internal void WriteDxfs(ElementWriter2 writer, List<ItemIota> items)
		{
			int count = items.Count;
			// An empty list writes no dxfs element at all, rather than one with a count of zero.
			if (count != 0)
			{
				writer.WriteStartElement("dxfs");
				writer.WriteIntAttribute("count", count);
				for (int i = 0; i < count; i++)
				{
					items[i].WriteDxf(writer);
				}
				writer.CloseElement();
			}
		}

		internal override ItemIota CreateValue()
		{
			return new ItemIota(this);
		}
	}
}
