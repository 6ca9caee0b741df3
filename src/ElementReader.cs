/*
 * Reads package XML parts through an XmlReader wrapper tied to a NameScope. It turns attributes
 * and element text into colors, lengths, angles, booleans, cell references and text. Each nested
 * class holds the state for a single read: its Apply method is handed to ReadAttributes or
 * ReadChildren for the current attribute or child, and the caller then collects the fields it
 * filled in. Parse failures go to ReportError, which defers to the scope's ThrowCorruptDocument.
 * Related parts are opened through the scope with this reader's package part, which only the
 * stream constructor sets.
 */
using SpreadsheetGear;
using SpreadsheetGear.IO;
using SpreadsheetGear.IO.Packaging;
using SpreadsheetGear.Themes;
using System;
using System.Globalization;
using System.IO;
using System.Xml;

internal class ElementReader : XmlReaderWrapper, IDisposable
{
	/// <summary>
	/// Gathers the auto, indexed, rgb, theme and tint attributes of a color element for ReadColor;
	/// the last of these attributes seen decides Kind, and unknown attributes are skipped.
	/// </summary>
	private sealed class ColorAttributeReader
	{
		public ColorValue2.ColorKind Kind;

		public int ColorIndex;

		public bool UseLegacyIndex;

		public bool AutoFallback;

		public string Text;

		public int TintValue;

		public ElementReader Reader;

		internal void ApplyColorAttribute()
		{
			string text = Reader.GetLocalName();
			if (!(text == "auto"))
			{
				if (!(text == "indexed"))
				{
					if (!(text == "rgb"))
					{
						if (!(text == "theme"))
						{
							if (!(text == "tint"))
							{
								Reader.SkipAttribute();
							}
							else
							{
								// A zero tint leaves TintValue at 0. Positive tints scale by 32767
								// and negative ones by 32768, so 0.5 gives Math.Round(16383.5) =
								// 16384 (round half to even) and -0.25 gives -8192.
								double num = Reader.ReadDouble();
								if (num != 0.0)
								{
									if (num > 0.0)
									{
										TintValue = (int)System.Math.Round(num * 32767.0);
									}
									else
									{
										TintValue = (int)System.Math.Round(num * 32768.0);
									}
								}
							}
						}
						else
						{
							Kind = ColorValue2.ColorKind.Theme;
							// The scheme index goes through SwapDarkLight before it is stored, so
							// ColorIndex holds the swapped value rather than the raw attribute.
							ColorSchemeIndex colorSchemeIndex = (ColorSchemeIndex)Reader.ReadInt();
							ColorContext.SwapDarkLight(ref colorSchemeIndex);
							ColorIndex = (int)colorSchemeIndex;
						}
					}
					else
					{
						Kind = ColorValue2.ColorKind.Rgb;
						Text = Reader.ReadString();
					}
				}
				else
				{
					Kind = ColorValue2.ColorKind.Indexed;
					ColorIndex = Reader.ReadInt();
					// 0 maps to 82 and 8..63 are kept. 64 and 65 trade places when UseLegacyIndex
					// is set. Every other value (1..7, negatives, 66 and up) becomes 65 with
					// AutoFallback and 64 without it; for example, 3 with AutoFallback gives 65.
					switch (ColorIndex)
					{
					case 65:
						ColorIndex = ((!UseLegacyIndex) ? 65 : 64);
						break;
					case 64:
						ColorIndex = ((!UseLegacyIndex) ? 64 : 65);
						break;
					case 0:
						ColorIndex = 82;
						break;
					default:
						if (ColorIndex >= 8 && ColorIndex <= 63)
						{
							break;
						}
						ColorIndex = ((!AutoFallback) ? 64 : 65);
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks the color from a sysClr or srgbClr child and skips other children; if several match,
	/// the last one wins, and Color stays null when none is present.
	/// </summary>
	private sealed class SchemeColorReader
	{
		public ColorContext.ColorValue Color;

		public ColorSchemeIndex SchemeIndex;

		public ElementReader Reader;

		internal void ApplySchemeColor()
		{
			string text = Reader.GetLocalName();
			if (!(text == "sysClr"))
			{
				if (!(text == "srgbClr"))
				{
					Reader.SkipElement();
				}
				else
				{
					Color = Reader.ReadSrgbColor(SchemeIndex);
				}
			}
			else
			{
				Color = Reader.ReadSystemColor(SchemeIndex);
			}
		}
	}

	/// <summary>
	/// In strict mode x and y are stored as raw integers; otherwise ReadPointsValue scales them by
	/// 1/12700. Fields the caller seeds are left alone when an attribute is absent.
	/// </summary>
	private sealed class OffsetAttributeReader
	{
		public bool IsStrict;

		public double X;

		public double Y;

		public ElementReader Reader;

		internal void ApplyOffsetAttribute()
		{
			string text = Reader.GetLocalName();
			if (!(text == "x"))
			{
				if (!(text == "y"))
				{
					Reader.SkipAttribute();
				}
				else if (IsStrict)
				{
					Y = Reader.GetReader().ReadContentAsInt();
				}
				else
				{
					Y = Reader.ReadPointsValue();
				}
			}
			else if (IsStrict)
			{
				X = Reader.GetReader().ReadContentAsInt();
			}
			else
			{
				X = Reader.ReadPointsValue();
			}
		}
	}

	/// <summary>
	/// Same scheme as the offset reader, applied to cx and cy.
	/// </summary>
	private sealed class ExtentAttributeReader
	{
		public bool IsStrict;

		public double Cx;

		public double Cy;

		public ElementReader Reader;

		internal void ApplyExtentAttribute()
		{
			string text = Reader.GetLocalName();
			if (!(text == "cx"))
			{
				if (!(text == "cy"))
				{
					Reader.SkipAttribute();
				}
				else if (IsStrict)
				{
					Cy = Reader.GetReader().ReadContentAsInt();
				}
				else
				{
					Cy = Reader.ReadPointsValue();
				}
			}
			else if (IsStrict)
			{
				Cx = Reader.GetReader().ReadContentAsInt();
			}
			else
			{
				Cx = Reader.ReadPointsValue();
			}
		}
	}

	/// <summary>
	/// Each of l, t, r and b is parsed by ReadFloatValue, so 91440 becomes 0.9144; a side with no
	/// attribute keeps whatever Margins held before.
	/// </summary>
	private sealed class MarginAttributeReader
	{
		public Insets Margins;

		public ElementReader Reader;

		internal void ApplyMarginAttribute()
		{
			string text = Reader.GetLocalName();
			if (!(text == "l"))
			{
				if (!(text == "t"))
				{
					if (!(text == "r"))
					{
						if (!(text == "b"))
						{
							Reader.SkipAttribute();
						}
						else
						{
							Margins.bottomInset = Reader.ReadFloatValue();
						}
					}
					else
					{
						Margins.rightInset = Reader.ReadFloatValue();
					}
				}
				else
				{
					Margins.topInset = Reader.ReadFloatValue();
				}
			}
			else
			{
				Margins.leftInset = Reader.ReadFloatValue();
			}
		}
	}

	/// <summary>
	/// Only a "val" attribute changes Result; every other attribute is skipped, so Result keeps its
	/// seeded value when val is absent.
	/// </summary>
	private sealed class ValAttributeReader
	{
		public bool Result;

		public ElementReader Reader;

		internal void ApplyValAttribute()
		{
			string text = Reader.GetLocalName();
			if (text == "val")
			{
				Result = Reader.ReadBoolValue();
			}
			else
			{
				Reader.SkipAttribute();
			}
		}
	}

	private NameScope context;

	private IPackagePart packagePart;

	internal ChartBuilder2 RootPackage
	{
		get
		{
			return Context.ChartCache;
		}
	}

	internal CalculationSettings XmlNamespaces
	{
		get
		{
			return CalculationSettings.Invariant;
		}
	}

	internal NameScope Context
	{
		get
		{
			return context;
		}
	}

	internal LayoutState StyleTable
	{
		get
		{
			return Context.DrawingCache;
		}
	}

	/// <summary>
	/// A reader built from a path has no package part, so the relationship methods below need the
	/// stream constructor.
	/// </summary>
	internal ElementReader(NameScope scope, string path)
		: base(path, NameScope.CreateXmlReaderSettings(), scope.Kind)
	{
		context = scope;
	}

	internal ElementReader(NameScope scope, IPackagePart part, Stream stream)
		: base(stream, NameScope.CreateXmlReaderSettings(), scope.Kind)
	{
		context = scope;
		packagePart = part;
	}

	/// <summary>
	/// The part related to this one by the relationship type, or null when there is none.
	/// </summary>
	internal ElementReader OpenRelatedPartByType(string relationshipType)
	{
		return context.OpenRelatedPart(packagePart, relationshipType);
	}

	/// <summary>
	/// The returned reader has already been positioned on its root element.
	/// </summary>
	internal ElementReader OpenRelatedPart(string relationshipId)
	{
		ElementReader result = context.OpenRelationshipPart(packagePart, relationshipId, out var _);
		result.MoveToRootElement();
		return result;
	}

	/// <summary>
	/// The target URI is resolved against this part's own URI; an unknown id goes to ReportError
	/// and yields null.
	/// </summary>
	internal Uri ResolveRelationshipTarget(string relationshipId)
	{
		IPackageRelationship relationship = packagePart.GetRelationship(relationshipId);
		if (relationship != null)
		{
			return Context.ResolvePartUri(packagePart.Uri, relationship.TargetUri);
		}
		ReportError();
		return null;
	}

	internal string GetExternalTarget(string relationshipId)
	{
		string externalTarget = packagePart.GetExternalTarget(relationshipId);
		if (externalTarget == null)
		{
			ReportError();
		}
		return externalTarget;
	}

	internal IPackageRelationship GetRelationship(string relationshipId)
	{
		return context.FindRelationship(packagePart, relationshipId);
	}

	/// <summary>
	/// Tint is only applied on the theme branch. With tint alone, or only "auto", Kind stays
	/// Automatic and the default value is returned.
	/// </summary>
	internal ColorValue2 ReadColor(bool autoFallback, bool useLegacyIndex)
	{
		ColorAttributeReader reader = new ColorAttributeReader();
		reader.Reader = this;
		reader.UseLegacyIndex = useLegacyIndex;
		reader.AutoFallback = autoFallback;
		reader.Kind = ColorValue2.ColorKind.Automatic;
		reader.ColorIndex = 0;
		reader.Text = null;
		reader.TintValue = 0;
		ReadAttributes(reader.ApplyColorAttribute);
		switch (reader.Kind)
		{
		case ColorValue2.ColorKind.Indexed:
			return ColorValue2.FromIndex(reader.ColorIndex);
		case ColorValue2.ColorKind.Rgb:
			return ColorValue2.FromRgbText(reader.Text);
		default:
			return ColorValue2.FromTheme((ColorSchemeIndex)reader.ColorIndex, reader.TintValue);
		case ColorValue2.ColorKind.Automatic:
			return ColorValue2.Automatic;
		}
	}

	/// <summary>
	/// Parses hexadecimal with no prefix, e.g. "FF" gives 255 and "1A2B" gives 6699.
	/// </summary>
	internal static ushort ParseHexUshort(string text)
	{
		return ushort.Parse(text, NumberStyles.HexNumber);
	}

	/// <summary>
	/// Returns null when the element has no sysClr or srgbClr child.
	/// </summary>
	internal ColorContext.ColorValue ReadColorScheme(ColorSchemeIndex schemeIndex)
	{
		SchemeColorReader reader = new SchemeColorReader();
		reader.Reader = this;
		reader.SchemeIndex = schemeIndex;
		reader.Color = null;
		ReadChildren(reader.ApplySchemeColor);
		return reader.Color;
	}

	/// <summary>
	/// The integer content is multiplied by 1/12700, so 12700 gives 1.0 and 25400 gives 2.0.
	/// </summary>
	internal double ReadPointsValue()
	{
		return GetReader().ReadContentAsInt() * 7.874015748031496E-05;
	}

	internal double ReadNonNegativePoints()
	{
		double num = GetReader().ReadContentAsInt() * 7.874015748031496E-05;
		if (num < 0.0)
		{
			ReportError();
		}
		return num;
	}

	/// <summary>
	/// PositiveInfinity serves as a marker for "not read", so a missing x or y is caught here
	/// without confusing it with a legitimate 0.
	/// </summary>
	internal void ReadOffset(out double x, out double y, bool isStrict)
	{
		OffsetAttributeReader reader = new OffsetAttributeReader();
		reader.Reader = this;
		reader.IsStrict = isStrict;
		reader.X = double.PositiveInfinity;
		reader.Y = double.PositiveInfinity;
		ReadAttributes(reader.ApplyOffsetAttribute);
		if (reader.X == double.PositiveInfinity || reader.Y == double.PositiveInfinity)
		{
			ReportError();
		}
		x = reader.X;
		y = reader.Y;
	}

	internal void ReadExtent(out double cx, out double cy, bool isStrict)
	{
		ExtentAttributeReader reader = new ExtentAttributeReader();
		reader.Reader = this;
		reader.IsStrict = isStrict;
		reader.Cx = double.PositiveInfinity;
		reader.Cy = double.PositiveInfinity;
		ReadAttributes(reader.ApplyExtentAttribute);
		if (reader.Cx == double.PositiveInfinity || reader.Cy == double.PositiveInfinity)
		{
			ReportError();
		}
		cx = reader.Cx;
		cy = reader.Cy;
	}

	/// <summary>
	/// "window" and "windowText" map to system colors; any other value, null included, goes to
	/// ReportError.
	/// </summary>
	internal ColorContext.ColorValue ReadSystemColor(ColorSchemeIndex schemeIndex)
	{
		string attribute = GetReader().GetAttribute("val");
		if (!(attribute == "window"))
		{
			if (!(attribute == "windowText"))
			{
				ReportError();
			}
			else
			{
				return new ColorContext.ColorValue(SystemColors.WindowText, schemeIndex);
			}
		}
		return new ColorContext.ColorValue(SystemColors.Window, schemeIndex);
	}

	internal Insets ReadMargins()
	{
		MarginAttributeReader reader = new MarginAttributeReader();
		reader.Reader = this;
		reader.Margins = default(Insets);
		ReadAttributes(reader.ApplyMarginAttribute);
		return reader.Margins;
	}

	internal ColorContext.ColorValue ReadSrgbColor(ColorSchemeIndex schemeIndex)
	{
		return new ColorContext.ColorValue(GetReader().GetAttribute("val"), schemeIndex);
	}

	internal string ReadEscapedValue()
	{
		return UnescapeText(GetReader().GetAttribute("val"));
	}

	/// <summary>
	/// Parsing is done by the scope's TryParseDouble; a missing or unparsable val goes to
	/// ReportError.
	/// </summary>
	internal double ReadDoubleAttribute()
	{
		if (!context.TryParseDouble(GetReader().GetAttribute("val"), out var value))
		{
			ReportError();
		}
		return value;
	}

	/// <summary>
	/// Accepts true/1/on and false/0/off exactly as written (case-sensitive); anything else goes to
	/// ReportError and gives false.
	/// </summary>
	private bool ReadBoolValue()
	{
		string value = GetReader().Value;
		switch (value)
		{
		case "true":
		case "1":
		case "on":
			return true;
		default:
			if (value == "false" || value == "0" || value == "off")
			{
				return false;
			}
			ReportError();
			return false;
		}
	}

	/// <summary>
	/// Starts at true, so an element with several attributes but no val reads as true.
	/// </summary>
	private bool ReadValAttributes()
	{
		ValAttributeReader reader = new ValAttributeReader();
		reader.Reader = this;
		reader.Result = true;
		ReadAttributes(reader.ApplyValAttribute);
		return reader.Result;
	}

	/// <summary>
	/// With no attributes the toggle is true. With exactly one attribute, its value is read
	/// whatever its name is, and the reader then returns to the element. With two or more, only val
	/// counts.
	/// </summary>
	internal bool ReadToggleValue()
	{
		switch (GetReader().AttributeCount)
		{
		case 1:
		{
			GetReader().MoveToFirstAttribute();
			bool result = ReadBoolValue();
			GetReader().MoveToElement();
			return result;
		}
		case 0:
			return true;
		default:
			return ReadValAttributes();
		}
	}

	internal bool ReadToggleElement()
	{
		switch (GetReader().AttributeCount)
		{
		case 1:
		{
			GetReader().MoveToFirstAttribute();
			bool result = ReadBoolValue();
			GetReader().MoveToElement();
			return result;
		}
		case 0:
			return true;
		default:
			return ReadValAttributes();
		}
	}

	/// <summary>
	/// Requires exactly one attribute named val holding a parsable number; the reader is moved back
	/// to the element even after an error is reported, and the value stays 0.0 when parsing fails.
	/// </summary>
	internal double ReadDoubleVal()
	{
		double value = 0.0;
		if (GetReader().AttributeCount != 1 || !GetReader().MoveToFirstAttribute() || GetReader().LocalName != "val" || !context.TryParseDouble(GetReader().Value, out value))
		{
			ReportError();
		}
		GetReader().MoveToElement();
		return value;
	}

	internal int ReadIntVal()
	{
		int value = 0;
		if (GetReader().AttributeCount != 1 || !GetReader().MoveToFirstAttribute() || GetReader().LocalName != "val" || !XmlReaderWrapper.TryParseInt(GetReader().Value, out value))
		{
			ReportError();
		}
		GetReader().MoveToElement();
		return value;
	}

	internal UnderlineStyle ReadUnderlineStyle()
	{
		return ParseUnderlineStyle(GetReader().GetAttribute("val"));
	}

	/// <summary>
	/// A null value maps to Single, and any unrecognised string maps to None, just as "none" does.
	/// </summary>
	internal static UnderlineStyle ParseUnderlineStyle(string text)
	{
		if (text != null && !(text == "single"))
		{
			if (!(text == "double"))
			{
				if (!(text == "singleAccounting"))
				{
					if (!(text == "doubleAccounting"))
					{
						if (!(text == "none"))
						{
							return UnderlineStyle.None;
						}
						return UnderlineStyle.None;
					}
					return UnderlineStyle.DoubleAccounting;
				}
				return UnderlineStyle.SingleAccounting;
			}
			return UnderlineStyle.Double;
		}
		return UnderlineStyle.Single;
	}

	internal string UnescapeText(string text)
	{
		return CharBuffer.Unescape(text);
	}

	/// <summary>
	/// Gives "" for an empty element or one with no text node; otherwise it unescapes the text and
	/// moves to the end element.
	/// </summary>
	internal string ReadText()
	{
		string result = "";
		XmlReader xmlReader = GetReader();
		if (!xmlReader.IsEmptyElement && MoveToText())
		{
			result = UnescapeText(xmlReader.Value);
			MoveToEndElement();
		}
		return result;
	}

	internal void ApplyBoolFlag(bool preserve)
	{
		valueCursor.ReadXmlValue(GetReader(), preserve);
	}

	internal void ReadInto(ref FormulaCursor cursor)
	{
		cursor.ReadXmlValue(GetReader(), true);
	}

	/// <summary>
	/// The buffer is emptied when there is no text, so stale content never survives.
	/// </summary>
	internal void ReadRichText(ref CharBuffer buffer)
	{
		if (!GetReader().IsEmptyElement && MoveToText())
		{
			ReadPlainText(ref buffer);
		}
		else
		{
			buffer.SetLength(0);
		}
	}

	/// <summary>
	/// Accepts only values within -2.72730423296E+13..2.72730423169E+13; missing text, bad text and
	/// out-of-range values all go to ReportError and give 0.0.
	/// </summary>
	internal double ReadBoundedDouble()
	{
		double value;
		if (!GetReader().IsEmptyElement && MoveToText() && context.TryParseDouble(GetReader().Value, out value) && value >= -2.72730423296E+13 && value <= 2.72730423169E+13)
		{
			return value;
		}
		ReportError();
		return 0.0;
	}

	internal void ReadPlainText(ref CharBuffer buffer)
	{
		buffer.SetLength(0);
		buffer.AppendUnescaped(GetReader().Value);
	}

	/// <summary>
	/// Trailing whitespace is trimmed first, so an all-whitespace string ends with length 0 and the
	/// leading loop does not index past it; "  ab " gives start 2, length 2.
	/// </summary>
	internal void TrimWhitespace(string text, ref int start, ref int length)
	{
		while (length != 0 && XmlReaderWrapper.IsWhitespace(text[length - 1]))
		{
			length--;
		}
		while (length != 0 && XmlReaderWrapper.IsWhitespace(text[start]))
		{
			start++;
			length--;
		}
	}

	/// <summary>
	/// Whitespace is preserved only when preserveSpace is set; otherwise only the trimmed window of
	/// the value is appended.
	/// </summary>
	internal void ReadRunText(ref CharBuffer buffer, bool preserveSpace)
	{
		string value = GetReader().Value;
		int start = 0;
		int length = value.Length;
		if (!preserveSpace)
		{
			TrimWhitespace(value, ref start, ref length);
		}
		buffer.AppendUnescaped(value, start, length);
	}

	internal int ResolveIndex(int index)
	{
		return context.GetSheetIndex(index);
	}

	internal override void ReportError()
	{
		context.ThrowCorruptDocument();
	}

	internal void Finish()
	{
		context.ThrowUnsupportedDocument();
	}

	/// <summary>
	/// The parsed value is divided by 60000, so 5400000 gives 90.0.
	/// </summary>
	internal double ReadAngle()
	{
		if (!context.TryParseDouble(GetReader().Value, out var value))
		{
			ReportError();
		}
		return value * (1.0 / 60000.0);
	}

	internal double ReadAngleAttribute(string name)
	{
		string text = GetReader()[name];
		if (text == null)
		{
			ReportError();
		}
		if (!context.TryParseDouble(text, out var value))
		{
			ReportError();
		}
		return value * (1.0 / 60000.0);
	}

	/// <summary>
	/// The result must lie in 0..360 inclusive after scaling, so 21600000 (360.0) passes and
	/// 21600060 fails.
	/// </summary>
	internal double ReadValidAngle()
	{
		double num = ReadAngle();
		if (num < 0.0 || num > 360.0)
		{
			ReportError();
		}
		return num;
	}

	internal double ReadValidAngleAttribute(string name)
	{
		double num = ReadAngleAttribute(name);
		if (num < 0.0 || num > 360.0)
		{
			ReportError();
		}
		return num;
	}

	/// <summary>
	/// The integer is scaled by 0.00001, so 50000 gives 0.5f and 100000 gives 1.0f.
	/// </summary>
	internal float ReadFloatValue()
	{
		if (!XmlReaderWrapper.TryParseInt(GetReader().Value, out var value))
		{
			ReportError();
		}
		return (float)(value * 0.00001);
	}

	internal float ReadFloatAttribute(string name)
	{
		string text = GetReader()[name];
		if (text == null)
		{
			ReportError();
		}
		if (!XmlReaderWrapper.TryParseInt(text, out var value))
		{
			ReportError();
		}
		return (float)(value * 0.00001);
	}

	internal string ReadValue()
	{
		return UnescapeText(GetReader().Value);
	}

	internal string ReadAttributeText(string name)
	{
		return UnescapeText(GetReader().GetAttribute(name));
	}

	/// <summary>
	/// The value is 1-based. Subtracting 1 in unsigned form makes 0 or negative input wrap to a
	/// huge number, so one comparison rejects both ends; 1 gives 0, and 0 goes to ReportError.
	/// </summary>
	internal int ReadRowIndex()
	{
		uint num = (uint)(ReadInt() - 1);
		if (num <= SpreadsheetLimits.MaxRowIndex)
		{
			return (int)num;
		}
		ReportError();
		return 0;
	}

	/// <summary>
	/// The text is loaded into the shared valueCursor without preserving space and then parsed as
	/// one A1 cell into row and column.
	/// </summary>
	internal void ReadCellRange(ref int row, ref int column)
	{
		ApplyBoolFlag(false);
		if (!valueCursor.TryParseA1Cell(ref row, ref column))
		{
			ReportError();
		}
	}

	/// <summary>
	/// The text is parsed as an A1 reference relative to origin (0,0); failure goes to ReportError.
	/// </summary>
	internal void ReadCellRef(out CellRange range)
	{
		valueCursor.SetText(GetReader().Value);
		if (!valueCursor.TryParseReference(0, 0, out range, ReferenceStyle.A1, false, false))
		{
			ReportError();
		}
	}

	internal void ReadRangeRef(out CellPosition position)
	{
		valueCursor.SetText(GetReader().Value);
		if (!valueCursor.TryParseCell(0, 0, out position, ReferenceStyle.A1))
		{
			ReportError();
		}
	}

	/// <summary>
	/// The scope, part and cursor references are cleared after the base disposes, so this reader
	/// cannot be reused afterwards.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();
		context = null;
		packagePart = null;
		valueCursor = default(FormulaCursor);
	}
}
