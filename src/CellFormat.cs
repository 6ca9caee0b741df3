/*
 * Models one font as a pooled record shared by cell formats and rich-text runs. It stores size in
 * twentieths of a point, a flags word that mixes style bits with per-property override bits, a
 * color, underline, theme-font scheme, family, charset and name. Fonts are read from XML font or
 * rPr elements, where each child element sets a value and its override bit, or from BIFF FONT
 * records. They are written back to both formats, and the override bits decide which properties
 * MergeFrom copies and which elements WriteTo emits for partial fonts. The nested pool creates
 * each font with Take, fills it, then keeps whatever Swap returns.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Themes;

internal class CellFormat : PooledItem<CellFormat, CellFormat.ItemZetaRecord>, IKeyedSet<CellFormat>
{
	#region Private Members
	/// <summary>
	/// Family and charset defaults for fonts that need them when saved.
	/// </summary>
	static Dictionary<string, FontDefaults> fonts = new Dictionary<string, FontDefaults>();

	/// <summary>
	/// Black color.
	/// </summary>
	static internal ColorValue2 black = ColorValue2.FromTheme(ColorSchemeIndex.Text1, 0);

	/// <summary>
	/// Bits 0-13 hold style bits, bit 14 is Inherited, bit 15 is Resolved, bits 16-30 are
	/// per-property override bits and bit 31 is DefaultFlag.
	/// </summary>
	FontFlags flags;
	byte charset;
	FontHolderBase extension;
	byte family;
	/// <summary>
	/// Twentieths of a point, so 11 pt is stored as 220; a ushort, so anything wider is truncated
	/// on assignment.
	/// </summary>
	ushort size;
	string name;
	ColorValue2 color;
	/// <summary>
	/// Kept as a byte and read or written only through the Underline and FontScheme properties,
	/// which cast to and from the enums.
	/// </summary>
	byte underline;
	byte scheme;

	/// <summary>
	/// Class for storing family and charset defaults.
	/// </summary>
	private class FontDefaults
	{
		/// <summary>
		/// Both values are cut to a byte by the constructor below.
		/// </summary>
		internal readonly byte familyValue;
		internal readonly byte charsetValue;

		internal FontDefaults(int family, int charset)
		{
			this.familyValue = (byte)family;
			this.charsetValue = (byte)charset;
		}
	}

	/// <summary>
	/// Flags for this font.
	/// </summary>
	[Flags]
	internal enum FontFlags : uint
	{
		None = 0x00000000,
		Bold = 0x00000001,
		Italic = 0x00000002,
		Strikethrough = 0x00000008,
		Outline = 0x00000010,
		Shadow = 0x00000020,
		Subscript = 0x00000040,
		Superscript = 0x00000080,
		Condense = 0x00000100,
		Extend = 0x00000200,
		/// <summary>
		/// 0x0B is Bold, Italic and Strikethrough together.
		/// </summary>
		StyleMask = 0x0000000B,
		/// <summary>
		/// Covers bits 0-13, so every style bit but none of Inherited, Resolved, the override bits
		/// or DefaultFlag.
		/// </summary>
		LowBitsMask = 0x00003FFF,
		Inherited = 0x00004000,
		Resolved = 0x00008000,
		NameOverride = 0x00010000,
		CharsetOverride = 0x00020000,
		FamilyOverride = 0x00040000,
		BoldOverride = 0x00080000,
		ItalicOverride = 0x00100000,
		StrikeOverride = 0x00200000,
		ShadowOverride = 0x00400000,
		CondenseOverride = 0x00800000,
		ExtendOverride = 0x01000000,
		ColorOverride = 0x02000000,
		SizeOverride = 0x04000000,
		UnderlineOverride = 0x08000000,
		VertAlignOverride = 0x10000000,
		SchemeOverride = 0x20000000,
		OutlineOverride = 0x40000000,
		DefaultFlag = 0x80000000,
		/// <summary>
		/// Covers NameOverride through OutlineOverride but leaves out DefaultFlag.
		/// </summary>
		OverrideMask = 0x7FFF0000,
	}

	/// <summary>
	/// Returns the Flags that take part in comparisons.
	/// </summary>
	FontFlags Flag
	{
		// For a normal font only the style bits count. For a default font the override bits and
		// DefaultFlag count too, so two default fonts that override different properties compare
		// unequal. Inherited and Resolved never take part. Example: Bold|BoldOverride on a
		// non-default font gives Bold.
		get
		{
			if ((flags & FontFlags.DefaultFlag) == 0)
				return flags & FontFlags.LowBitsMask;
			return flags & (FontFlags.LowBitsMask | FontFlags.DefaultFlag | FontFlags.OverrideMask);
		}
	}
	#endregion

	public override int GetHashCode()
	{
		// Hashes size, name, color and the comparison view of the flags; underline and scheme are
		// compared by EqualsFont but left out of the hash.
		return Hashing.Mix4((int)(uint)Flag, color.GetHashCode(), Hashing.HashString(name), size);
	}

	internal bool IsBold()
	{
		return Bold;
	}

	internal void SetBold(bool bold)
	{
		Bold = bold;
	}

	internal byte GetCharset()
	{
		return charset;
	}

	internal FontHolderBase GetExtension()
	{
		return extension;
	}

	internal void SetExtension(FontHolderBase value)
	{
		extension = value;
	}

	/// <summary>
	/// Returns the height of the font in 20ths of a point.
	/// </summary>
	internal int GetSize()
	{
		return size;
	}

	/// <summary>
	/// No range check here, unlike the XML and BIFF readers, which raise sizes below 20 to 20.
	/// </summary>
	internal void SetSize(int value)
	{
		size = (ushort)value;
	}

	internal bool IsItalic()
	{
		return Italic;
	}

	internal void SetItalic(bool italic)
	{
		Italic = italic;
	}

	internal override CellFormat GetItem()
	{
		return this;
	}

	internal string GetName()
	{
		return name;
	}

	internal void SetName(string value)
	{
		// An explicit name detaches the font from any theme font, so the scheme is cleared before
		// the name is stored.
		FontScheme = ThemeFont.None;
		name = value;
	}

	internal bool IsOutline()
	{
		return Outline;
	}

	internal void SetOutline(bool value)
	{
		Outline = value;
	}

	internal ColorValue2 GetColor()
	{
		return color;
	}

	internal void SetColor(ColorValue2 value)
	{
		color = value;
	}

	/// <summary>
	/// Returns the index into the color palette for this font.
	/// </summary>
	int ColorIndex
	{
		get
		{
			// WriteBinary writes this index, mapping 64 to 32767.
			return color.ToIndex(Manager(), true);
		}
	}

	internal bool IsShadow()
	{
		return Shadow;
	}

	internal void SetShadow(bool value)
	{
		Shadow = value;
	}

	internal bool IsStrikethrough()
	{
		return Strikethrough;
	}

	internal void SetStrikethrough(bool value)
	{
		Strikethrough = value;
	}

	internal bool IsSubscript()
	{
		return Subscript;
	}

	/// <summary>
	/// Setting subscript clears superscript so the two are never both on; clearing it leaves
	/// superscript alone. SetSuperscript mirrors this.
	/// </summary>
	internal void SetSubscript(bool value)
	{
		Subscript = value;
		if (value)
			Superscript = false;
	}

	internal bool IsSuperscript()
	{
		return Superscript;
	}

	internal void SetSuperscript(bool value)
	{
		Superscript = value;
		if (value)
			Subscript = false;
	}

	internal ThemeFont GetScheme()
	{
		return FontScheme;
	}

	internal void SetScheme(ThemeFont value)
	{
		// Only a change does anything; Major or Minor also pulls the matching font name from the
		// theme, while other values keep the current name.
		if (FontScheme != value)
		{
			FontScheme = value;
			if (value == ThemeFont.Major || value == ThemeFont.Minor)
				name = Manager().GetThemeState().GetFontName(value);
		}
	}

	internal UnderlineStyle GetUnderlineStyle()
	{
		return Underline;
	}

	internal void SetUnderlineStyle(UnderlineStyle value)
	{
		Underline = value;
	}

	/// <summary>
	/// Emits operations only for properties this font marks as overridden: color when ColorOverride
	/// is set, and the scheme only when a name override exists and a scheme is set.
	/// </summary>
	internal void method_53(CellFormat2.BorderSet.ApplyContext context)
	{
		if (HasColorOverride())
			color.ApplyTo(context, CellFormat2.BorderEdge.SetFontSize);
		if (HasNameOverride() && FontScheme != ThemeFont.None)
			context.AppendOperation(new CellFormat2.BorderSet(CellFormat2.BorderEdge.SetFontScheme, FontScheme));
	}

	/// <summary>
	/// Unlike method_53, applies the color regardless of the override bits, and adds the scheme
	/// operation whenever a scheme is set.
	/// </summary>
	internal void AppendColorRun(CellFormat2 format, ref CellFormat2.ApplyState state, int index)
	{
		color.ApplyToCells(format, ref state, index, CellFormat2.BorderEdge.SetFontSize);
		if (FontScheme != ThemeFont.None)
			state.AddGroupOperation(format, index, new CellFormat2.BorderSet(CellFormat2.BorderEdge.SetFontScheme, FontScheme));
	}

	/// <summary>
	/// Clear the font back to default/null values.
	/// </summary>
	internal override void Reset()
	{
		// Size, color, underline, scheme, family and charset are left as they are; only the name,
		// the extension and the flags are cleared.
		base.Reset();
		name = "";
		if (extension != null)
		{
			extension.Dispose();
			extension = null;
		}
		// Keeps only DefaultFlag, so every style bit, override bit, Inherited and Resolved is
		// cleared.
		flags &= FontFlags.DefaultFlag;
	}

	/// <summary>
	/// Copies everything except the extension. The color is translated between the two fonts'
	/// managers, and the flags are copied whole, including Resolved and DefaultFlag.
	/// </summary>
	internal override void Attach(CellFormat other)
	{
		size = other.size;
		flags = other.flags;
		color = ColorValue2.Translate(other.color, Manager(), other.Manager());
		Underline = other.Underline;
		FontScheme = other.FontScheme;
		family = other.family;
		charset = other.charset;
		name = other.name;
		MarkDirty();
	}

	/// <summary>
	/// Family, charset and the extension are not compared, so fonts differing only in those are
	/// treated as the same entry.
	/// </summary>
	internal bool EqualsFont(CellFormat other)
	{
		// Names are compared through the workbook locale's TextEquals rather than by ordinal
		// equality.
		return other.size == size
			&& other.Flag == Flag
			&& ColorValue2.AreEqual(other.color, color)
			&& other.Underline == Underline
			&& other.FontScheme == FontScheme
			&& Registry().method_79().TextEquals(other.name, name);
	}

	bool IKeyedSet<CellFormat>.IsEquivalentTo(CellFormat other)
	{
		return EqualsFont(other);
	}

	static CellFormat()
	{
		// The only fonts given family and charset defaults here; both map to family 2 and charset
		// 0.
		fonts.Add("CALIBRI", new FontDefaults(2, 0));
		fonts.Add("CAMBRIA", new FontDefaults(2, 0));
	}

	/// <param name="size">Size of the font in 20ths of a point.</param>
	internal void Initialize(int size, FontFlags dwFlag, ColorValue2 fontColour, UnderlineStyle underline, ThemeFont scheme, byte family, byte charset, string name)
	{
		this.size = (ushort)size;
		// Keeps only this font's existing DefaultFlag and replaces all other bits with dwFlag, so
		// override bits are cleared unless dwFlag carries them.
		flags = flags & FontFlags.DefaultFlag | dwFlag;
		color = fontColour;
		Underline = underline;
		FontScheme = scheme;
		this.family = family;
		this.charset = charset;
		this.name = name;
		MarkDirty();
	}

	/// <summary>
	/// Merges the values of other whose flags are not already set.
	/// </summary>
	internal void MergeFrom(CellFormat other)
	{
		// missing holds the bits set in other but not in this. Example: other has Size and Color
		// overrides and this has Color, so missing is SizeOverride and only the size is copied.
		// Style bits may appear in missing, but only override bits are tested and only override
		// bits are merged in at the end.
		FontFlags missing = other.flags ^ (flags & other.flags);
		if ((missing & FontFlags.SizeOverride) != 0)
			size = other.size;
		if ((missing & FontFlags.SchemeOverride) != 0)
			FontScheme = other.FontScheme;
		if ((missing & FontFlags.NameOverride) != 0)
			name = other.name;
		if ((missing & FontFlags.BoldOverride) != 0)
			Bold = other.Bold;
		if ((missing & FontFlags.ItalicOverride) != 0)
			Italic = other.Italic;
		if ((missing & FontFlags.ColorOverride) != 0)
			color = other.color;
		if ((missing & FontFlags.CharsetOverride) != 0)
			charset = other.charset;
		if ((missing & FontFlags.FamilyOverride) != 0)
			family = other.family;
		if ((missing & FontFlags.UnderlineOverride) != 0)
			Underline = other.Underline;
		if ((missing & FontFlags.StrikeOverride) != 0)
			Strikethrough = other.Strikethrough;
		// One override bit covers both subscript and superscript, so both are copied together.
		if ((missing & FontFlags.VertAlignOverride) != 0)
		{
			Subscript = other.Subscript;
			Superscript = other.Superscript;
		}
		if ((missing & FontFlags.OutlineOverride) != 0)
			Outline = other.Outline;
		if ((missing & FontFlags.ShadowOverride) != 0)
			Shadow = other.Shadow;
		if ((missing & FontFlags.CondenseOverride) != 0)
			Condense = other.Condense;
		if ((missing & FontFlags.ExtendOverride) != 0)
			Extend = other.Extend;
		flags |= missing & FontFlags.OverrideMask;
	}

	/// <summary>
	/// Loads this font from a font or run properties element.
	/// </summary>
	internal void ReadFont(ElementReader reader, bool run)
	{
		// Starts from workbook defaults with color index 64 and only DefaultFlag kept, then lets
		// each child element overwrite a value.
		WorkbookContext workbookSet = Registry();
		Initialize(workbookSet.GetDefaultFontSize(), FontFlags.None, ColorValue2.FromIndex(64), UnderlineStyle.None, workbookSet.GetDefaultFontTheme(), 0, 0, workbookSet.DefaultFontName);
		reader.ReadChildren(new ReaderCallback(() => HandleElement(reader, run, workbookSet)));
		// Runs after all children, so a scheme found in the element replaces any explicit name
		// with the theme's font name when a theme is available.
		if (FontScheme != ThemeFont.None)
		{
			ColorContext theme = Manager().GetThemeState();
			if (theme != null)
				name = theme.GetFontName(FontScheme);
		}
	}

	/// <summary>
	/// Cases that return have fully read their element. Cases that break, such as name inside a
	/// run, rFont outside one, or any unknown element, fall through to SkipElement.
	/// </summary>
	void HandleElement(ElementReader reader, bool run, WorkbookContext workbookSet)
	{
		switch (reader.GetLocalName())
		{
			// Each toggle sets its override bit even when the value is false, so an explicit "off"
			// is kept distinct from an absent element.
			case "b":
				if (reader.ReadToggleValue())
					flags |= FontFlags.Bold;
				flags |= FontFlags.BoldOverride;
				return;
			case "i":
				if (reader.ReadToggleValue())
					flags |= FontFlags.Italic;
				flags |= FontFlags.ItalicOverride;
				return;
			case "condense":
				if (reader.ReadToggleValue())
					flags |= FontFlags.Condense;
				flags |= FontFlags.CondenseOverride;
				return;
			case "extend":
				if (reader.ReadToggleValue())
					flags |= FontFlags.Extend;
				flags |= FontFlags.ExtendOverride;
				return;
			case "strike":
				if (reader.ReadToggleValue())
					flags |= FontFlags.Strikethrough;
				flags |= FontFlags.StrikeOverride;
				return;
			case "outline":
				if (reader.ReadToggleValue())
					flags |= FontFlags.Outline;
				flags |= FontFlags.OutlineOverride;
				return;
			case "shadow":
				if (reader.ReadToggleValue())
					flags |= FontFlags.Shadow;
				flags |= FontFlags.ShadowOverride;
				return;
			case "u":
				Underline = reader.ReadUnderlineStyle();
				flags |= FontFlags.UnderlineOverride;
				return;
			case "sz":
				// Points times 20, rounded; 10.5 pt becomes 210. Anything under 20, meaning 1 pt,
				// is raised to 20.
				size = (ushort)Math.Round(reader.ReadDoubleAttribute() * 20d);
				if (size < 20)
					size = 20;
				flags |= FontFlags.SizeOverride;
				return;
			case "color":
				color = reader.ReadColor(true, false);
				// The color read from the element is normalized as a foreground color before being
				// stored.
				color.NormalizeAsForeground();
				flags |= FontFlags.ColorOverride;
				return;
			case "name":
				// ReadFont's Initialize clears SchemeOverride, so a name drops the default theme
				// font unless an explicit scheme element came earlier in the same element.
				if ((flags & FontFlags.SchemeOverride) == 0)
					FontScheme = ThemeFont.None;
				if (!run)
				{
					name = reader.ReadEscapedValue();
					flags |= FontFlags.NameOverride;
					// An invalid name is replaced by the workbook default name, but the name
					// override bit stays set.
					if (!SpreadsheetLimits.IsValidFontName(name))
						name = workbookSet.DefaultFontName;
					return;
				}
				break;
			case "rFont":
				if ((flags & FontFlags.SchemeOverride) == 0)
					FontScheme = ThemeFont.None;
				if (run)
				{
					name = reader.ReadEscapedValue();
					flags |= FontFlags.NameOverride;
					if (!SpreadsheetLimits.IsValidFontName(name))
						name = workbookSet.DefaultFontName;
					return;
				}
				break;
			case "scheme":
				FontScheme = ColorContext.ParseThemeFont(reader.GetReader().GetAttribute("val"));
				flags |= FontFlags.SchemeOverride;
				return;
			case "family":
				// Family and charset values are cut to a byte.
				family = (byte)reader.ReadIntVal();
				flags |= FontFlags.FamilyOverride;
				return;
			case "charset":
				charset = (byte)reader.ReadIntVal();
				flags |= FontFlags.CharsetOverride;
				return;
			case "vertAlign":
				switch (reader.GetReader().GetAttribute("val"))
				{
					case "subscript":
						flags |= FontFlags.Subscript;
						break;
					case "superscript":
						flags |= FontFlags.Superscript;
						break;
					case "baseline":
						break;
					// An unrecognized value is reported, yet the override bit is still set below.
					default:
						reader.ReportError();
						break;
				}
				flags |= FontFlags.VertAlignOverride;
				return;
			default:
				break;
		}
		reader.SkipElement();
	}

	/// <summary>
	/// Fills in family and charset for fonts known to need them.
	/// </summary>
	internal void ResolveFamilyAndCharset()
	{
		// Runs once per font, because Resolved is set even when the name is not in the table. It
		// fills values only when both family and charset are zero. Example: "Calibri" with 0/0
		// becomes family 2, charset 0.
		if ((family | charset) == 0 && (flags & FontFlags.Resolved) == 0)
		{
			FontDefaults defaults;
			if (fonts.TryGetValue(Clock().TextInfo().ToUpper(name), out defaults))
			{
				family = defaults.familyValue;
				charset = defaults.charsetValue;
			}
			flags |= FontFlags.Resolved;
		}
	}

	/// <summary>
	/// Saves this font.
	/// </summary>
	internal void WriteTo(ElementWriter2 xml, bool run, FontFlags overrides)
	{
		xml.WriteStartElement(run ? "rPr" : "font");

		// A full font writes size and name unconditionally; a default font writes them only when
		// the caller passes the matching override bits.
		bool full = (flags & FontFlags.DefaultFlag) == 0;

		// Boolean properties are written when true, or as an explicit false when the caller
		// requests that override.
		if (IsBold() || (overrides & FontFlags.BoldOverride) != 0)
			xml.WriteToggleElement("b", IsBold());
		if (IsItalic() || (overrides & FontFlags.ItalicOverride) != 0)
			xml.WriteToggleElement("i", IsItalic());
		if (IsStrikethrough() || (overrides & FontFlags.StrikeOverride) != 0)
			xml.WriteToggleElement("strike", IsStrikethrough());
		if ((flags & FontFlags.Condense) != 0 || (overrides & FontFlags.CondenseOverride) != 0)
			xml.WriteToggleElement("condense", (flags & FontFlags.Condense) != 0);
		if ((flags & FontFlags.Extend) != 0 || (overrides & FontFlags.ExtendOverride) != 0)
			xml.WriteToggleElement("extend", (flags & FontFlags.Extend) != 0);
		if (IsOutline() || (overrides & FontFlags.OutlineOverride) != 0)
			xml.WriteToggleElement("outline", IsOutline());
		if (IsShadow() || (overrides & FontFlags.ShadowOverride) != 0)
			xml.WriteToggleElement("shadow", IsShadow());
		if (GetUnderlineStyle() != UnderlineStyle.None || (overrides & FontFlags.UnderlineOverride) != 0)
			xml.WriteUnderlineElement(GetUnderlineStyle());
		if (IsSubscript() || IsSuperscript() || (overrides & FontFlags.VertAlignOverride) != 0)
		{
			xml.WriteStartElement("vertAlign");
			xml.WriteStringAttribute("val", IsSubscript() ? "subscript" : IsSuperscript() ? "superscript" : "baseline");
			xml.CloseElement();
		}

		if (full || (overrides & FontFlags.SizeOverride) != 0)
			xml.WriteFontSizeElement(size / 20d);

		// For a full font the color is skipped when it is the default foreground; when only
		// requested by an override it is written even if it is the default.
		if (full || (overrides & FontFlags.ColorOverride) != 0)
			if (!full || !color.IsDefaultForeground())
				xml.WriteColorElement("color", color, true, false);

		if (full || (overrides & FontFlags.NameOverride) != 0)
			xml.WriteStringValueElement(run ? "rFont" : "name", name);

		// Full fonts get family and charset filled in from the table before those elements are
		// considered.
		if (full)
			ResolveFamilyAndCharset();

		if (family != 0 || (overrides & FontFlags.FamilyOverride) != 0)
		{
			// A family above 5 is never written, even when an override is requested.
			if (family <= 5)
				xml.WriteIntValueElement("family", family);
		}

		if (charset != 0 || (overrides & FontFlags.CharsetOverride) != 0)
			xml.WriteIntValueElement("charset", charset);

		// A full font writes its scheme whenever one is set; otherwise the scheme is written only
		// when SchemeOverride is requested, even if it is None.
		if (full ? FontScheme != ThemeFont.None : (overrides & FontFlags.SchemeOverride) != 0)
			xml.WriteThemeFontScheme(FontScheme);

		xml.CloseElement();
	}

	/// <summary>
	/// Called for each pooled font by the pool's ReleaseFont.
	/// </summary>
	internal override void OnReleased()
	{
		if (extension != null)
		{
			extension.Dispose();
			extension = null;
		}
	}

	/// <summary>
	/// Saves a font to a BIFF file.
	/// </summary>
	internal void WriteBinary(BiffRecordWriter biff)
	{
		// Bold is not an attribute bit here but a weight of 700 or 400; attribute bits are italic
		// 2, strikethrough 8, outline 16 and shadow 32, which is the inverse of the pool's
		// ReadFont.
		biff.WriteRecordHeader(BiffRecordWriter.RecordType2.Font);
		biff.WriteShort(GetSize());
		int value = 0;
		if (IsItalic())
			value |= 2;
		if (IsStrikethrough())
			value |= 8;
		if (IsOutline())
			value |= 16;
		if (IsShadow())
			value |= 32;
		biff.WriteShort(value);
		value = ColorIndex;
		// Color index 64 is written as 32767.
		if (value == 64)
			value = 32767;
		biff.WriteShort(value);
		biff.WriteShort(IsBold() ? 700 : 400);
		value = 0;
		if (IsSubscript())
			value |= 2;
		if (IsSuperscript())
			value |= 1;
		biff.WriteShort(value);
		value = (int)GetUnderlineStyle();
		// Styles 3 and up keep their low bits and gain bit 32; style 3 becomes 1|32 = 33 and style
		// 4 becomes 34. ReadFont reverses this by adding 2 when bit 32 is set.
		if (value >= 3)
			value = value - 2 | 32;
		biff.WriteByte(value);
		biff.WriteByte(family);
		biff.WriteByte(charset);
		biff.WriteByte(0); // Reserved - Must be 0, must be ignored.

		// Store the length and type of the font name string.
		int nChars = name.Length;
		biff.textBuffer.SetText(name);
		biff.WriteByte(nChars);
		// The flag is 0 when the name fits in single-byte characters and 1 otherwise; it also
		// tells WriteCellValues how to encode the characters.
		int compressed = biff.textBuffer.IsCompressible() ? 0 : 1;
		biff.WriteByte(compressed);

		// Store the font name.
		biff.WriteCellValues(ref biff.textBuffer, nChars, compressed);
		biff.FinishRecord();
	}

	/// <summary>
	/// Resets to default values.
	/// </summary>
	internal void SetDefaults()
	{
		// The same defaults ReadFont uses, except that the color is black instead of index 64.
		WorkbookContext workbookSet = Registry();
		Initialize(workbookSet.GetDefaultFontSize(), FontFlags.None, black, UnderlineStyle.None, workbookSet.GetDefaultFontTheme(), 0, 0, workbookSet.DefaultFontName);
	}

	internal CellFormat(ItemZetaRecord fontServer, FontFlags dwFlag)
		: base(fontServer)
	{
		SetDefaults();
		// Overwrites every flag bit, including DefaultFlag, that SetDefaults left.
		flags = dwFlag;
	}

	/// <summary>
	/// Used by the pool's CreateValue; only the name is set, so callers fill the rest through
	/// Initialize or SetDefaults.
	/// </summary>
	private CellFormat(ItemZetaRecord fontServer)
		: base(fontServer)
	{
		name = "";
	}

	bool Bold
	{
		get { return GetFlag(FontFlags.Bold); }
		set { SetFlag(FontFlags.Bold, value); }
	}

	bool Italic
	{
		get { return GetFlag(FontFlags.Italic); }
		set { SetFlag(FontFlags.Italic, value); }
	}

	bool Outline
	{
		get { return GetFlag(FontFlags.Outline); }
		set { SetFlag(FontFlags.Outline, value); }
	}

	bool Shadow
	{
		get { return GetFlag(FontFlags.Shadow); }
		set { SetFlag(FontFlags.Shadow, value); }
	}

	bool Condense
	{
		get { return GetFlag(FontFlags.Condense); }
		set { SetFlag(FontFlags.Condense, value); }
	}

	bool Extend
	{
		get { return GetFlag(FontFlags.Extend); }
		set { SetFlag(FontFlags.Extend, value); }
	}

	bool Strikethrough
	{
		get { return GetFlag(FontFlags.Strikethrough); }
		set { SetFlag(FontFlags.Strikethrough, value); }
	}

	bool Subscript
	{
		get { return GetFlag(FontFlags.Subscript); }
		set { SetFlag(FontFlags.Subscript, value); }
	}

	bool Superscript
	{
		get { return GetFlag(FontFlags.Superscript); }
		set { SetFlag(FontFlags.Superscript, value); }
	}

	private bool GetFlag(FontFlags flag)
	{
		// True if any bit of flag is set, which matters when a mask of several bits is passed.
		return (flags & flag) != 0;
	}

	/// <summary>
	/// Sets flags.
	/// </summary>
	/// <param name="flag">Flag bits to set/clear.</param>
	/// <param name="state">true to set, false to clear.</param>
	private void SetFlag(FontFlags flag, bool state)
	{
		if (state)
		{
			flags |= flag;
			return;
		}
		flags &= ~flag;
	}

	UnderlineStyle Underline
	{
		get { return (UnderlineStyle)underline; }
		set { underline = (byte)value; }
	}

	ThemeFont FontScheme
	{
		get { return (ThemeFont)scheme; }
		set { scheme = (byte)value; }
	}

	internal FontFlags GetOverrideBits()
	{
		return flags & FontFlags.OverrideMask;
	}

	internal static bool HaveSameOverrideBits(CellFormat first, CellFormat second)
	{
		// A null font counts as having no overrides, so null and a font with none compare equal.
		FontFlags firstBits = first != null ? first.GetOverrideBits() : FontFlags.None;
		FontFlags secondBits = second != null ? second.GetOverrideBits() : FontFlags.None;
		return firstBits == secondBits;
	}

	internal bool HasBoldOverride()
	{
		return (flags & FontFlags.BoldOverride) != 0;
	}

	internal void SetBoldOverride(bool value)
	{
		if (value)
		{
			flags |= FontFlags.BoldOverride;
			return;
		}
		flags &= ~FontFlags.BoldOverride;
	}

	internal bool HasStyleOverride()
	{
		// True when either bold or italic is overridden.
		return (flags & (FontFlags.BoldOverride | FontFlags.ItalicOverride)) != 0;
	}

	internal bool HasItalicOverride()
	{
		return (flags & FontFlags.ItalicOverride) != 0;
	}

	internal void SetItalicOverride(bool value)
	{
		if (value)
		{
			flags |= FontFlags.ItalicOverride;
			return;
		}
		flags &= ~FontFlags.ItalicOverride;
	}

	internal bool HasColorOverride()
	{
		return (flags & FontFlags.ColorOverride) != 0;
	}

	internal void SetColorOverride(bool value)
	{
		if (value)
		{
			flags |= FontFlags.ColorOverride;
			return;
		}
		flags &= ~FontFlags.ColorOverride;
	}

	internal bool HasSizeOverride()
	{
		return (flags & FontFlags.SizeOverride) != 0;
	}

	internal void SetSizeOverride(bool value)
	{
		if (value)
		{
			flags |= FontFlags.SizeOverride;
			return;
		}
		flags &= ~FontFlags.SizeOverride;
	}

	internal bool HasNameOverride()
	{
		return (flags & FontFlags.NameOverride) != 0;
	}

	internal void SetNameOverride(bool value)
	{
		if (value)
		{
			flags |= FontFlags.NameOverride;
			return;
		}
		flags &= ~FontFlags.NameOverride;
	}

	internal bool HasStrikeOverride()
	{
		return (flags & FontFlags.StrikeOverride) != 0;
	}

	internal void SetStrikeOverride(bool value)
	{
		if (value)
		{
			flags |= FontFlags.StrikeOverride;
			return;
		}
		flags &= ~FontFlags.StrikeOverride;
	}

	internal bool HasUnderlineOverride()
	{
		return (flags & FontFlags.UnderlineOverride) != 0;
	}

	internal void SetUnderlineOverride(bool value)
	{
		if (value)
		{
			flags |= FontFlags.UnderlineOverride;
			return;
		}
		flags &= ~FontFlags.UnderlineOverride;
	}

	internal bool HasVertAlignOverride()
	{
		return (flags & FontFlags.VertAlignOverride) != 0;
	}

	internal void SetVertAlignOverride(bool value)
	{
		if (value)
		{
			flags |= FontFlags.VertAlignOverride;
			return;
		}
		flags &= ~FontFlags.VertAlignOverride;
	}

	internal FontFlags GetFlags()
	{
		return flags;
	}

	internal bool HasInheritedFlag()
	{
		return (flags & FontFlags.Inherited) != 0;
	}

	internal void ClearOverrides()
	{
		// The mask keeps every bit except Inherited, so only Inherited is cleared.
		flags &= FontFlags.LowBitsMask | FontFlags.Resolved | FontFlags.DefaultFlag | FontFlags.OverrideMask;
	}

	internal void MarkInherited()
	{
		flags |= FontFlags.Inherited;
	}

	internal void MarkDefault()
	{
		flags |= FontFlags.DefaultFlag;
	}

	internal void ClearAllButDefault()
	{
		// The mask keeps every bit except DefaultFlag, so only DefaultFlag is cleared.
		flags &= FontFlags.LowBitsMask | FontFlags.Inherited | FontFlags.Resolved | FontFlags.OverrideMask;
	}

	internal void ClearOverridesKeepDefault()
	{
		// Clears the override bits and keeps style bits, Inherited, Resolved and DefaultFlag.
		flags &= FontFlags.LowBitsMask | FontFlags.Inherited | FontFlags.Resolved | FontFlags.DefaultFlag;
	}

	internal class ItemZetaRecord : PooledItem<CellFormat, CellFormat.ItemZetaRecord>.LocalPool
	{
		internal ItemZetaRecord(Workbook2 workbook)
			: base(workbook, 1)
		{
		}

		internal void ReleaseFont(CellFormat font)
		{
			font.OnReleased();
		}

		internal void ReleaseAllFonts()
		{
			// Disposes every pooled font's extension in no particular order.
			ForEachUnordered(new Action<CellFormat>(ReleaseFont));
		}

		/// <summary>
		/// runs must not be null. Each copy keeps its position but refers to a font passed through
		/// EnsureOwned. When retain is set, method_17 is also called on each font.
		/// </summary>
		internal CharBuffer.TextRun[] CloneRuns(CharBuffer.TextRun[] runs, Workbook2 workbook, bool retain)
		{
			CharBuffer.TextRun[] result = new CharBuffer.TextRun[runs.Length];
			for (int i = 0; i < runs.Length; i++)
			{
				int position = runs[i].Position();
				CellFormat font = EnsureOwned(runs[i].Font());
				result[i] = new CharBuffer.TextRun(position, font);
				if (retain)
					font.method_17();
			}
			return result;
		}

		/// <summary>
		/// The workbook set's default font (name, size and theme font), which a new workbook's
		/// Normal style uses.
		/// </summary>
		internal CellFormat CreateDefaultFont()
		{
			// The font passed to Swap may not be the one returned, so only the returned font is
			// used.
			CellFormat font = Take();
			font.SetDefaults();
			return Swap(font);
		}

		internal CellFormat CreateFont(int size, FontFlags dwFlag, string name)
		{
			CellFormat font = Take();
			// Black, no underline, no scheme and zero family and charset; only size, flags and
			// name come from the caller.
			font.Initialize(size, dwFlag, CellFormat.black, UnderlineStyle.None, ThemeFont.None, 0, 0, name);
			return Swap(font);
		}

		internal override CellFormat CreateValue()
		{
			return new CellFormat(this);
		}

		/// <summary>
		/// Loads a font from a BIFF file.
		/// </summary>
		internal CellFormat ReadFont(BiffRecordWriter biff)
		{
			// Inverse of WriteBinary. Bold is any weight of 700 or more, so 600 stays non-bold.
			// Styles 1-2 with bit 32 map to 3-4, and sizes below 20 become 20.
			ushort size = biff.ReadUInt16();
			ushort wAttrib = biff.ReadUInt16();
			FontFlags dwFlag = FontFlags.None;
			if ((wAttrib & 2) != 0)
				dwFlag |= FontFlags.Italic;
			if ((wAttrib & 8) != 0)
				dwFlag |= FontFlags.Strikethrough;
			if ((wAttrib & 16) != 0)
				dwFlag |= FontFlags.Outline;
			if ((wAttrib & 32) != 0)
				dwFlag |= FontFlags.Shadow;
			ushort colorIndex = (ushort)CodeMapper.ClampToDefaultCode(biff.ReadUInt16());
			if (biff.ReadUInt16() >= 700)
				dwFlag |= FontFlags.Bold;
			wAttrib = biff.ReadUInt16();
			if ((wAttrib & 2) != 0)
				dwFlag |= FontFlags.Subscript;
			if ((wAttrib & 1) != 0)
				dwFlag |= FontFlags.Superscript;
			wAttrib = biff.ReadByte();
			UnderlineStyle underline = (UnderlineStyle)(wAttrib & 3);
			if (underline != UnderlineStyle.None && (wAttrib & 32) != 0)
				underline = (UnderlineStyle)((int)underline + 2);
			byte family = biff.ReadByte();
			byte charset = biff.ReadByte();
			biff.SkipBytes(1);
			int nChars = biff.ReadByte();
			int options = biff.ReadByte();
			biff.ReadContinuedValues(nChars, options, ref biff.GetSync().scratchBuffer);
			CellFormat font = Take();
			if (size < 20)
				size = 20;
			string name = biff.GetSync().scratchBuffer.ToString();
			// An invalid name falls back to the default name.
			if (!SpreadsheetLimits.IsValidFontName(name))
				name = biff.GetSync().DefaultFontName;
			font.Initialize(size, dwFlag, ColorValue2.FromIndex(colorIndex), underline, ThemeFont.None, family, charset, name);
			font = Swap(font);
			// Fonts are registered with Items737 in file order after Swap.
			biff.Tracker.Items737.AddAndInit(font);
			return font;
		}

		internal void ReadFonts(ElementReader reader)
		{
			int count;
			// The count attribute only pre-sizes the pool; children other than font are skipped.
			if (reader.TryGetIntAttribute("count", out count))
				CheckGrowSize(count);
			reader.ReadChildren(new ReaderCallback(() =>
			{
				if (reader.GetLocalName() == "font")
				{
					ReadFontElement(reader);
					return;
				}
				reader.SkipElement();
			}));
		}

		internal void ReadRichText(ElementReader reader, ref CharBuffer text, out CharBuffer.TextRun[] runs)
		{
			// Lambdas cannot capture ref parameters, so the buffer and runs are worked on through
			// locals and copied back at the end.
			CharBuffer buffer = text;
			buffer.SetLength(0);
			CharBuffer.TextRun[] result = null;
			reader.ReadChildren(new ReaderCallback(() =>
			{
				string element = reader.GetLocalName();
				if (element == "t")
				{
					// An empty t element adds no text.
					if (!reader.GetReader().IsEmptyElement)
					{
						bool preserve = false;
						reader.ReadSpacePreserve(ref preserve);
						if (reader.MoveToText())
							reader.ReadRunText(ref buffer, preserve);
					}
				}
				else if (element == "r")
				{
					// Plain t text and r runs append to the same buffer; result stays null unless
					// some run carried rPr.
					ReadRun(reader, ref buffer, ref result);
				}
				else if (element == "rPh" || element == "phoneticPr")
				{
					// Phonetic elements go through SkipElement rather than the unknown-element path.
					reader.SkipElement();
				}
				else
				{
					reader.SkipElement();
				}
			}));
			text = buffer;
			runs = result;
		}

		internal void WriteRichTextRuns(ElementWriter2 xml, string elementName, ref CharBuffer text, CharBuffer.TextRun[] runs)
		{
			xml.WriteStartElement(elementName);
			// Without runs the whole text goes into one t element.
			if (runs == null)
			{
				xml.WriteBufferElement("t", ref text);
			}
			else
			{
				int position = 0;
				int runIndex = 0;
				// Each r spans from position to the next run start. rPr is written only when a run
				// begins exactly here. Example: length 10 with runs at 3 and 6 gives [0,3) with no
				// rPr, [3,6) with the first font and [6,10) with the second.
				while (position < text.Length())
				{
					xml.WriteStartElement("r");
					if (runIndex < runs.Length && position == runs[runIndex].Position())
					{
						runs[runIndex].Font().WriteTo(xml, true, FontFlags.None);
						runIndex++;
					}
					int end = runIndex < runs.Length ? runs[runIndex].Position() : text.Length();
					xml.WriteBufferRangeElement("t", ref text, position, end - position);
					position = end;
					xml.CloseElement();
				}
			}
			xml.CloseElement();
		}

		private void ReadRun(ElementReader reader, ref CharBuffer text, ref CharBuffer.TextRun[] runs)
		{
			// Works on local copies for the same reason as ReadRichText and copies them back at
			// the end.
			CharBuffer buffer = text;
			CharBuffer.TextRun[] result = runs;
			CellFormat font = null;
			reader.ReadChildren(new ReaderCallback(() =>
			{
				string element = reader.GetLocalName();
				if (element == "t")
				{
					int start = buffer.Length();
					bool preserve = false;
					reader.ReadSpacePreserve(ref preserve);
					if (!reader.GetReader().IsEmptyElement && reader.MoveToText())
						reader.ReadRunText(ref buffer, preserve);
					// The run begins where this t's text starts. Clearing font means a later t in
					// the same r without its own rPr adds no run.
					if (font != null)
					{
						result = CharBuffer.TextRun.DependentHasher.Append(result, start, font);
						font = null;
					}
				}
				else if (element == "rPr")
				{
					// Read in run mode, so rFont rather than name supplies the font name.
					font = TakeFor(GetManager().GetCellStyleHelper());
					font.ReadFont(reader, true);
					font = Swap(font);
				}
				else
				{
					reader.SkipElement();
				}
			}));
			text = buffer;
			runs = result;
		}

		internal void WriteFonts(ElementWriter2 xml, List<CellFormat> fonts)
		{
			xml.WriteStartElement("fonts");
			int count = fonts.Count;
			// The count written equals the number of font elements that follow, each written in
			// full form with no requested overrides.
			xml.WriteIntAttribute("count", count);
			for (int i = 0; i < count; i++)
				fonts[i].WriteTo(xml, false, FontFlags.None);
			xml.CloseElement();
		}

		internal void ReadFontElement(ElementReader reader)
		{
			CellFormat font = Take();
			font.Initialize(GetRegistry().GetDefaultFontSize(), FontFlags.None, CellFormat.black, UnderlineStyle.None, ThemeFont.None, 0, 0, GetRegistry().DefaultFontName);
			font.ReadFont(reader, false);
			font = Swap(font);
			// Each font read is registered with Items737 in element order, after Swap.
			reader.Context.exportContext.Items737.AddAndInit(font);
		}

		internal void WriteFontTable(BiffRecordWriter biff)
		{
			CellFormat defaultFont = GetManager().GetCellStyleHelper();
			defaultFont.method_2(0);
			// The default font is written four times, filling slots 0-3, so the counter passed to
			// method_2 for the other fonts starts at 4.
			for (int i = 0; i < 4; i++)
				defaultFont.WriteBinary(biff);
			int index = 4;
			ForEachValue(new Action<CellFormat>(font =>
			{
				// The default font is skipped here because it was already written into the first
				// four slots.
				if (font != defaultFont)
				{
					font.method_2(index++);
					font.WriteBinary(biff);
				}
			}));
		}
	}
}
