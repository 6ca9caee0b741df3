/*
 * Writes one package part's XML through a wrapped XmlWriter. Its helpers encode values the way the
 * output expects: booleans as "1"/"0", angles and percentages as scaled integers, colors as hex,
 * A1 references, and CharBuffer text with xml:space handling. Related parts and relationships are
 * queued on the NameScope or created on the part, with ids taken from a running "rId" counter.
 * Attribute helpers must be called after a WriteStart* call and before any content, and each
 * WriteStart* needs a matching CloseElement. Dispose releases the XmlWriter before it closes the
 * underlying stream.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.IO;

using SpreadsheetGear;
using SpreadsheetGear.IO.Packaging;
using SpreadsheetGear.Themes;

internal class ElementWriter2 : IDisposable
{
	private readonly NameScope scope = null;
	private readonly IPackagePart packagePart = null;
	private XmlWriter xmlWriter;
	private Stream stream;
	/// <summary>
	/// Next number handed out by NextRelationshipId, which post-increments it; SetRelId overwrites
	/// it.
	/// </summary>
	private int nextRelId;
	private CharBuffer rawBuffer = default(CharBuffer); // Used by the WriteRawDoubleElement method, must never be modified by any other method!
	
	internal ElementWriter2(NameScope scope, IPackagePart packagePart, XmlWriter xmlWriter, Stream stream, int nextRelId)
	{ 
		this.scope = scope;
		this.packagePart = packagePart;
		this.xmlWriter = xmlWriter;
		this.stream = stream;
		this.nextRelId = nextRelId;
		this.rawBuffer = CharBuffer.Empty;
	}

	internal void SetRelId(int id) 
	{ 
		this.nextRelId = id; 
	}

	internal CalculationSettings DefaultNamespaces()
	{
		return CalculationSettings.Invariant;
	}

	internal NameScope PackageContext()
	{
		return this.scope;
	}

	internal XmlWriter Writer()
	{
		return this.xmlWriter;
	}

	internal void WriteBuffer(ref CharBuffer buffer)
	{
		buffer.WriteTo(this.xmlWriter);
	}

	internal void WriteBufferRange(ref CharBuffer buffer, int start, int count)
	{
		buffer.WriteTo(this.xmlWriter, start, count);
	}

	internal void WriteBufferValue(CharBuffer buffer)
	{
		buffer.WriteTo(this.xmlWriter);
	}

	/// <summary>
	/// Writes from start to the end of the buffer through WriteBufferRangeContent, so xml:space may
	/// be added. A buffer of length 10 with start 4 writes 6 characters.
	/// </summary>
	internal void WriteBufferFrom(ref CharBuffer buffer, int start)
	{
		this.WriteBufferRangeContent(ref buffer, start, buffer.Length() - start);
	}

	internal void WriteEscapedText(string text)
	{
		xmlWriter.WriteString(CharBuffer.Escape(text));
	}

	internal string NextRelationshipId()
	{
		// Post-increments the counter: with nextRelId 3 this returns "rId3" and leaves the counter
		// at 4.
		return "rId" + this.nextRelId++;
	}

	internal void AddPart(string relationshipType, string contentType, string partName, string relationshipId, Action<ElementWriter2> writeAction)
	{
		// Uses the id the caller gives and leaves the counter alone, unlike AddPartWithNewId and
		// AddStreamPart.
		this.scope.QueueRelatedXmlPart(this.packagePart, relationshipType, contentType, partName, relationshipId, writeAction);
	}

	internal void AddRelationship(Uri target, string relationshipType, string relationshipId)
	{
		this.packagePart.CreateRelationship(target, relationshipType, relationshipId);
	}

	internal static string ToHex(int value)
	{
		// Uppercase hex with no padding: 255 gives "FF".
		return string.Format("{0:X}", value);
	}

	internal static string ResolveUri(string path, string basePath)
	{
		// Only drive paths (a letter then a colon) and paths starting with two backslashes are
		// changed; shorter or other paths come back as given.
		if (path.Length >= 2)
		{
			char ch = path[0];
			char ch2 = path[1];
			if ((ch2 == ':' && ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'))) || (ch == '\\' && ch2 == '\\'))
			{
				if (basePath != null && basePath.Length >= 2 && ch == basePath[0] && ch2 == basePath[1] && ch2 == ':')
					path = path.Substring(2).Replace('\\', '/');
				else
					path = "file:///" + path;
			}
		}
		return path;
	}

	internal void AddExternalRelationship(string target, string relationshipType, string relationshipId)
	{
		this.packagePart.CreateExternalRelationship(target, relationshipType, relationshipId);
	}

	internal void AddPartWithNewId(IPackagePart part, string relationshipType, string contentType, string partName, Action<ElementWriter2> writeAction)
	{
		// Queues against the given part rather than this writer's part, and takes a fresh id from
		// the counter.
		this.scope.QueueRelatedXmlPart(part, relationshipType, contentType, partName, this.NextRelationshipId(), writeAction);
	}

	internal void AddStreamPart(IPackagePart part, string relationshipType, string contentType, string partName, Action<Stream> writeAction)
	{
		this.scope.QueueRelatedStreamPart(part, relationshipType, contentType, partName, this.NextRelationshipId(), writeAction);
	}

	internal void WriteBoolAttribute(string name, bool value)
	{
		xmlWriter.WriteAttributeString(name, value ? "1" : "0");
	}

	internal void WriteFalseAttribute(string name, bool value)
	{
		// The attribute is written only for false, so leaving it out stands for true.
		if (!value)
			xmlWriter.WriteAttributeString(name, "0");
	}

	internal void WriteTrueAttribute(string name, bool value)
	{
		// Written only for true; a false value leaves no attribute.
		if (value)
			xmlWriter.WriteAttributeString(name, "1");
	}

	internal void WriteAngleAttribute(string name, double value)
	{
		// Scales by 60000 and rounds: 45.0 is written as 2700000.
		this.WriteIntAttribute(name, (int)Math.Round(value * 60000.0));
	}

	internal void WritePercentAttribute(string name, double value)
	{
		// Scales by 100000 and rounds: 0.5 is written as 50000.
		this.WriteIntAttribute(name, (int)Math.Round(value * 100000.0));
	}

	internal void WriteIntAttribute(string name, int value)
	{
		xmlWriter.WriteStartAttribute(name);
		// WriteValue formats through XmlConvert, so the text does not depend on the current
		// culture.
		xmlWriter.WriteValue(value);
		xmlWriter.WriteEndAttribute();
	}

	internal void WriteHexAttribute(string name, int value)
	{
		// At least six uppercase hex digits: 0xFF gives "0000FF".
		this.WriteStringAttribute(name, string.Format("{0:X6}", value));
	}

	internal void WriteDoubleAttribute(string name, double value)
	{
		xmlWriter.WriteStartAttribute(name);
		xmlWriter.WriteValue(value);
		xmlWriter.WriteEndAttribute();
	}

	/// <summary>
	/// This method and WriteRangeAttribute reuse the context's shared buffer scratchBuffer. The buffer
	/// is reset first, and its A1 text must be written out before anything else appends to it.
	/// </summary>
	internal void WriteReferenceAttribute(string name, ref CellRange range)
	{
		WorkbookContext context = this.PackageContext().Options;
		context.scratchBuffer.SetLength(0);
		context.AppendRange(range.Top(), range.FirstColumn(), range.Bottom(), range.LastColumn(), 0, 0, false, false, false, false, false, true, ReferenceStyle.A1, ref context.scratchBuffer);
		this.WriteFullBufferAttribute(name, ref context.scratchBuffer);
	}

	internal void WriteRangeAttribute(string name, CellPosition position)
	{
		WorkbookContext context = this.PackageContext().Options;
		context.scratchBuffer.SetLength(0);
		context.AppendReference(position, 0, 0, false, false, false, false, ReferenceStyle.A1, ref context.scratchBuffer);
		this.WriteFullBufferAttribute(name, ref context.scratchBuffer);
	}

	internal void WriteBufferAttribute(string name, ref CharBuffer buffer)
	{
		xmlWriter.WriteStartAttribute(name);
		buffer.WriteTo(xmlWriter);
		xmlWriter.WriteEndAttribute();
	}

	internal void WriteBufferAttributeByValue(string name, CharBuffer buffer)
	{
		xmlWriter.WriteStartAttribute(name);
		buffer.WriteTo(xmlWriter);
		xmlWriter.WriteEndAttribute();
	}

	internal void WriteStringAttribute(string name, string value)
	{
		xmlWriter.WriteAttributeString(name, value);
	}

	internal void WriteEscapedStringAttribute(string name, string value)
	{
		xmlWriter.WriteAttributeString(name, CharBuffer.Escape(value));
	}

	internal void WriteBufferAttributeCopy(string name, CharBuffer buffer)
	{
		// The by-value copy is what gets passed on by reference, so the caller's own buffer is
		// never touched.
		this.WriteFullBufferAttribute(name, ref buffer);
	}

	internal void WriteFullBufferAttribute(string name, ref CharBuffer buffer)
	{
		xmlWriter.WriteStartAttribute(name);
		buffer.WriteTo(xmlWriter, 0, buffer.Length());
		xmlWriter.WriteEndAttribute();
	}

	internal void WriteToggleElement(string name, bool value)
	{
		this.WriteStartElement(name);
		// A true value gives a bare element; only false adds val="0".
		if (!value)
			this.WriteBoolAttribute("val", false);
		this.CloseElement();
	}

	internal void WriteToggleElementNs(string prefix, string name, bool value)
	{
		this.WriteStartNsElement(prefix, name);
		if (!value)
			this.WriteBoolAttribute("val", false);
		this.CloseElement();
	}

	internal void WriteBoolValueElementNs(string prefix, string name, bool value)
	{
		this.WriteStartNsElement(prefix, name);
		this.WriteBoolAttribute("val", value);
		this.CloseElement();
	}

	internal void WriteThemeFontScheme(ThemeFont font)
	{
		xmlWriter.WriteStartElement("scheme");
		xmlWriter.WriteAttributeString("val", ColorContext.ThemeFontText(font));
		xmlWriter.WriteEndElement();
	}

	internal void WriteColorElement(string name, ColorValue2 color, bool useTheme, bool swapSystemColors)
	{
		xmlWriter.WriteStartElement(name);
		// A kind not handled below leaves the element with no attributes.
		switch (color.GetKind())
		{
			case ColorValue2.ColorKind.Automatic:
				this.WriteBoolAttribute("auto", true);
				break;
			case ColorValue2.ColorKind.Indexed:
				int indexed = color.GetIndex();
				// Index 0x52 is written as 0, and 0x40 and 0x41 trade places when swapSystemColors
				// is set; all other indexes pass through unchanged.
				switch (indexed)
				{
					case 0x52:
						indexed = 0;
						break;
					case 0x41:
						indexed = (swapSystemColors ? 0x40 : 0x41);
						break;
					case 0x40:
						indexed = (swapSystemColors ? 0x41 : 0x40);
						break;
				}
				this.WriteIntAttribute("indexed", indexed);
				break;
			case ColorValue2.ColorKind.Rgb:
				this.WriteStringAttribute("rgb", color.GetRgbText());
				break;
			case ColorValue2.ColorKind.Theme:
				ColorSchemeIndex themeColorIndex = color.GetThemeColor(useTheme);
				// ColorContext.SwapDarkLight may change the index in place before it is written. A
				// tint of zero is left out.
				ColorContext.SwapDarkLight(ref themeColorIndex);
				this.WriteIntAttribute("theme", (int)themeColorIndex);
				double tint = color.GetTintAndShade();
				if (tint != 0.0)
					this.WriteDoubleAttribute("tint", tint);
				break;
		}
		xmlWriter.WriteEndElement();
	}

	internal void WriteColorValue(Color color)
	{
		int argb = color.ToArgb();
		// Alpha is dropped and the low 24 bits become six hex digits: ARGB 0xFF336699 gives
		// "336699".
		string rgb = string.Format("{0:X6}", argb & 0xffffff);
		if (color.IsSystemColor)
		{
			Color systemColor;
			// Only the WindowText and Window system colors become a:sysClr, with their current RGB
			// in lastClr. Every other color, whether a system color or not, is written as
			// a:srgbClr.
			if ((systemColor = color) == SystemColors.WindowText || color == SystemColors.Window)
			{
				this.WriteStartNsElement("a", "sysClr");
				this.WriteStringAttribute("val", systemColor == SystemColors.WindowText ? "windowText" : "window");
				this.WriteStringAttribute("lastClr", rgb);
				this.CloseElement();
				return;
			}
		}
		this.WriteStartNsElement("a", "srgbClr");
		this.WriteStringAttribute("val", rgb);
		this.CloseElement();		
	}

	internal static string ToUnderlineValue(UnderlineStyle underlineStyle)
	{
		switch(underlineStyle)
		{
			// Any style not listed falls back to "none".
			default: return "none";
			case UnderlineStyle.None: return "none";
			case UnderlineStyle.Single: return "single";
			case UnderlineStyle.Double: return "double";
			case UnderlineStyle.SingleAccounting: return "singleAccounting";
			case UnderlineStyle.DoubleAccounting: return "doubleAccounting";
		}
	}

	internal void WriteNsIntValue1(string prefix, string name, int value)
	{
		this.WriteStartNsElement(prefix, name);
		this.WriteIntAttribute("val", value);
		this.CloseElement();
	}

	internal void WriteNsDoubleValue(string prefix, string name, double value)
	{
		this.WriteStartNsElement(prefix, name);
		this.WriteDoubleAttribute("val", value);
		this.CloseElement();
	}

	internal void WriteIntValueElement(string name, int value)
	{
		this.WriteStartElement(name);
		this.WriteIntAttribute("val", value);
		this.CloseElement();
	}

	internal void WriteNsIntValue2(string prefix, string name, int value)
	{
		this.WriteStartNsElement(prefix, name);
		this.WriteIntAttribute("val", value);
		this.CloseElement();
	}

	internal void WriteNsIntValue3(string prefix, string name, int value)
	{
		this.WriteStartNsElement(prefix, name);
		this.WriteIntAttribute("val", value);
		this.CloseElement();
	}

	internal void WriteNsIntValue4(string prefix, string name, int value)
	{
		this.WriteStartNsElement(prefix, name);
		this.WriteIntAttribute("val", value);
		this.CloseElement();
	}

	internal void WriteUnderlineElement(UnderlineStyle style)
	{
		this.WriteStartElement("u");
		// A single underline is written as a bare u element; every other style, None included,
		// gets an explicit val.
		if (style != UnderlineStyle.Single)
			this.WriteStringAttribute("val", ToUnderlineValue(style));
		this.CloseElement();
	}

	internal void WriteStringValueElement(string name, string value)
	{
		this.WriteStartElement(name);
		this.WriteEscapedStringAttribute("val", value);
		this.CloseElement();
	}

	internal void WriteFontSizeElement(double size)
	{
		this.WriteStartElement("sz");
		this.WriteDoubleAttribute("val", size);
		this.CloseElement();
	}

	internal void WriteStartElement(string name)
	{
		xmlWriter.WriteStartElement(name);
	}

	internal void WriteStartNsElement(string prefix, string name)
	{
		// With a null namespace, XmlWriter looks the prefix up among declarations already in
		// scope, so the prefix must be declared on an enclosing element.
		xmlWriter.WriteStartElement(prefix, name, null);
	}

	internal void WriteStartElementOptionalNs(string prefix, string name)
	{
		// A null prefix writes an unprefixed element.
		if (prefix != null)
			this.xmlWriter.WriteStartElement(prefix, name, null);
		else
			this.xmlWriter.WriteStartElement(name);
	}

	internal void WriteStartElementWithPrefix(string prefix, string name, string ns)
	{
		xmlWriter.WriteStartElement(prefix, name, ns);
	}

	internal void WriteTextElement(string name, string text)
	{
		this.WriteStartElement(name);
		// WriteValue escapes the text as element content.
		xmlWriter.WriteValue(text);
		this.CloseElement();
	}

	internal void WriteNsTextElement(string prefix, string name, string text)
	{
		this.WriteStartNsElement(prefix, name);
		xmlWriter.WriteValue(text);
		this.CloseElement();
	}

	internal void WriteBufferElement(string name, ref CharBuffer buffer)
	{
		this.WriteStartElement(name);
		this.WriteBufferContent(ref buffer);
		this.CloseElement();
	}

	internal void WriteBufferRangeElement(string name, ref CharBuffer buffer, int start, int count)
	{
		this.WriteStartElement(name);
		this.WriteBufferRangeContent(ref buffer, start, count);
		this.CloseElement();
	}

	internal void WriteBufferContent(ref CharBuffer buffer)
	{
		this.WriteBufferRangeContent(ref buffer, 0, buffer.Length());
	}

	internal void WriteBufferRangeContent(ref CharBuffer buffer, int start, int count)
	{
		this.WriteBufferRangeWithSpace(ref buffer, start, count, true);
	}

	internal void WriteBufferRangeWithSpace(ref CharBuffer buffer, int start, int count, bool checkSpace)
	{
		// An empty range writes nothing, not even the xml:space attribute.
		if (count != 0)
		{		
			if (checkSpace)
			{
				// Only the first and last characters are tested against IsWhitespace.
				if (XmlReaderWrapper.IsWhitespace(buffer.CharAt(start)) || XmlReaderWrapper.IsWhitespace(buffer.CharAt(start + count - 1)))
					xmlWriter.WriteAttributeString("xml", "space", null, "preserve");
			}
			// Writing content closes the start tag, so xml:space has to be written before this
			// call.
			buffer.WriteTo(xmlWriter, start, count);
		}
	}

	internal void WriteRawDoubleElement(string name, double value)
	{
		// rawBuffer is cleared and rebuilt as <name>value</name> on each call.
		rawBuffer.Clear();
		rawBuffer.Append('<');
		rawBuffer.Append(name);
		rawBuffer.Append('>');
		rawBuffer.AppendXmlDouble(value);
		rawBuffer.Append("</");
		rawBuffer.Append(name);
		rawBuffer.Append('>');
		// WriteRaw skips escaping and element tracking. The name must therefore already be a valid
		// element name, and this element does not count for CloseElement.
		xmlWriter.WriteRaw(rawBuffer.GetStorage(), 1, rawBuffer.Length());
	}

	internal void WriteNsValueElement(string prefix, string name, string value)
	{
		this.WriteStartNsElement(prefix, name);
		xmlWriter.WriteAttributeString("val", value);
		this.CloseElement();
	}

	internal void CloseElement()
	{
		xmlWriter.WriteEndElement();
	}

	internal void WriteMargins(Insets insets)
	{
		// Each inset is written as a percent attribute, so 0.05 becomes 5000. Call this while the
		// element's start tag is still open.
		this.WritePercentAttribute("l", insets.leftInset);
		this.WritePercentAttribute("t", insets.topInset);
		this.WritePercentAttribute("r", insets.rightInset);
		this.WritePercentAttribute("b", insets.bottomInset);
	}

	#region IDisposable Members

	public void Dispose()
	{
		// The XmlWriter is disposed first so its buffered output reaches the stream before the
		// stream is closed. Nulling both fields makes a second Dispose do nothing.
		if (xmlWriter != null)
		{
			xmlWriter.Dispose();
			xmlWriter = null;
		}
		if (stream != null)
		{
			stream.Close();
			stream = null;
		}
	}

	#endregion
}
