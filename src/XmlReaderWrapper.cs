using System;
using System.Globalization;
using System.IO;
using System.Xml;

/// <summary>
/// Reads an XML part through callbacks. ReadAttributes calls back once for each attribute of the
/// current element; ReadChildren calls back once for each child element in one namespace, skipping
/// children in other namespaces (extensions) and taking the Fallback branch of mc:AlternateContent.
/// A callback leaves the reader on the end of the element it was called for, or anywhere inside
/// it: the loops go by depth. The typed readers read the current attribute or text node.
/// </summary>
internal class XmlReaderWrapper : IDisposable
{
	private const string XmlnsNamespace = "http://www.w3.org/2000/xmlns/";

	private Stream stream;

	private XmlReader reader;

	/// <summary>
	/// A cursor over the current node's value, for text that is parsed as cell references, error
	/// values or formulas.
	/// </summary>
	internal FormulaCursor valueCursor;

	internal XmlReaderWrapper(Stream stream, XmlReaderSettings settings, CalculationSettings locale)
	{
		this.stream = stream;
		this.reader = XmlReader.Create(stream, settings);
		this.valueCursor = new FormulaCursor(locale, 32);
	}

	internal XmlReaderWrapper(string path, XmlReaderSettings settings, CalculationSettings locale)
	{
		this.reader = XmlReader.Create(path, settings);
		this.valueCursor = new FormulaCursor(locale, 32);
	}

	internal XmlReader GetReader()
	{
		return this.reader;
	}

	/// <summary>
	/// The local name of the current element or attribute.
	/// </summary>
	internal string GetLocalName()
	{
		return this.reader.LocalName;
	}

	/// <summary>
	/// The local name when the reader is on a start element, else null; for loops that walk the
	/// nodes themselves with MoveToNextNode.
	/// </summary>
	internal string GetStartElementName()
	{
		if (this.reader.NodeType == XmlNodeType.Element)
		{
			return this.reader.LocalName;
		}
		return null;
	}

	internal void MoveToRootElement()
	{
		this.reader.MoveToContent();
	}

	/// <summary>
	/// Checks that the root element is name in namespace ns and reads its children in ns.
	/// </summary>
	internal void ReadRootElement(string name, string ns, ReaderCallback callback)
	{
		this.reader.MoveToContent();
		if (this.reader.NodeType != XmlNodeType.Element || this.reader.LocalName != name || this.reader.NamespaceURI != ns)
		{
			this.ReportError();
		}
		this.ReadChildren(ns, callback);
	}

	/// <summary>
	/// Calls back for each attribute except namespace declarations, then returns to the element.
	/// </summary>
	internal void ReadAttributes(ReaderCallback callback)
	{
		if (this.reader.MoveToFirstAttribute())
		{
			do
			{
				if (this.reader.NamespaceURI != XmlnsNamespace)
				{
					callback();
				}
			}
			while (this.reader.MoveToNextAttribute());
			this.reader.MoveToElement();
		}
	}

	/// <summary>
	/// An attribute that is not read needs no work: ReadAttributes moves on by itself. Attributes
	/// the reader does not know are ignored the same way.
	/// </summary>
	internal void SkipAttribute()
	{
	}

	/// <summary>
	/// The current element's attributes are not read; like SkipAttribute this needs no work.
	/// </summary>
	internal void SkipAttributes()
	{
	}

	/// <summary>
	/// Moves to the end of the current element, past all of its content; elements the reader does
	/// not know are skipped the same way.
	/// </summary>
	internal void SkipElement()
	{
		if (this.reader.NodeType == XmlNodeType.Attribute)
		{
			this.reader.MoveToElement();
		}
		if (this.reader.NodeType == XmlNodeType.Element && !this.reader.IsEmptyElement)
		{
			int depth = this.reader.Depth;
			while (this.reader.Read())
			{
				if (this.reader.NodeType == XmlNodeType.EndElement && this.reader.Depth == depth)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Calls back for each child element in the current element's namespace.
	/// </summary>
	internal void ReadChildren(ReaderCallback callback)
	{
		if (this.reader.NodeType == XmlNodeType.Attribute)
		{
			this.reader.MoveToElement();
		}
		this.ReadChildren(this.reader.NamespaceURI, callback);
	}

	/// <summary>
	/// Calls back for each child element in namespace ns (any namespace when ns is null); other
	/// children are skipped.
	/// </summary>
	internal void ReadChildren(string ns, ReaderCallback callback)
	{
		if (this.reader.NodeType == XmlNodeType.Attribute)
		{
			this.reader.MoveToElement();
		}
		if (this.reader.IsEmptyElement)
		{
			return;
		}
		int depth = this.reader.Depth;
		while (this.reader.Read())
		{
			if (this.reader.Depth == depth && this.reader.NodeType == XmlNodeType.EndElement)
			{
				return;
			}
			if (this.reader.Depth == depth + 1 && this.reader.NodeType == XmlNodeType.Element)
			{
				this.ReadChild(ns, callback);
			}
		}
	}

	/// <summary>
	/// Markup compatibility: of an mc:AlternateContent only the Fallback is read, its children
	/// standing in for the AlternateContent element.
	/// </summary>
	private void ReadChild(string ns, ReaderCallback callback)
	{
		if (ns == null || this.reader.NamespaceURI == ns)
		{
			callback();
			return;
		}
		if (this.reader.NamespaceURI != NameScope.MarkupCompatibilityNamespace || this.reader.LocalName != "AlternateContent" || this.reader.IsEmptyElement)
		{
			this.SkipElement();
			return;
		}
		int depth = this.reader.Depth;
		while (this.reader.Read())
		{
			if (this.reader.Depth == depth && this.reader.NodeType == XmlNodeType.EndElement)
			{
				return;
			}
			if (this.reader.Depth != depth + 1 || this.reader.NodeType != XmlNodeType.Element)
			{
				continue;
			}
			if (this.reader.LocalName != "Fallback" || this.reader.NamespaceURI != NameScope.MarkupCompatibilityNamespace || this.reader.IsEmptyElement)
			{
				this.SkipElement();
				continue;
			}
			int fallbackDepth = this.reader.Depth;
			while (this.reader.Read())
			{
				if (this.reader.Depth == fallbackDepth && this.reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
				if (this.reader.Depth == fallbackDepth + 1 && this.reader.NodeType == XmlNodeType.Element)
				{
					this.ReadChild(ns, callback);
				}
			}
		}
	}

	/// <summary>
	/// Moves to the next element, end element or text, past whitespace, comments and processing
	/// instructions.
	/// </summary>
	internal void MoveToNextNode()
	{
		if (this.reader.Read())
		{
			this.reader.MoveToContent();
		}
	}

	/// <summary>
	/// From the text of an element, moves to the element's end.
	/// </summary>
	internal void MoveToEndElement()
	{
		if (this.reader.NodeType == XmlNodeType.Attribute)
		{
			this.reader.MoveToElement();
		}
		if (this.reader.NodeType == XmlNodeType.Element)
		{
			this.SkipElement();
			return;
		}
		while (this.reader.NodeType != XmlNodeType.EndElement && this.reader.Read())
		{
		}
	}

	/// <summary>
	/// Moves into the current element to its text and returns true, or returns false, on the end
	/// of the element, when it has none.
	/// </summary>
	internal bool MoveToText()
	{
		if (this.reader.NodeType == XmlNodeType.Attribute)
		{
			this.reader.MoveToElement();
		}
		if (this.reader.IsEmptyElement)
		{
			return false;
		}
		while (this.reader.Read())
		{
			switch (this.reader.NodeType)
			{
			case XmlNodeType.Text:
			case XmlNodeType.CDATA:
			case XmlNodeType.Whitespace:
			case XmlNodeType.SignificantWhitespace:
				return true;
			case XmlNodeType.Element:
			case XmlNodeType.EndElement:
				return false;
			}
		}
		return false;
	}

	/// <summary>
	/// Sets preserve from the xml:space in force on the current element; without one it is left
	/// as it is.
	/// </summary>
	internal void ReadSpacePreserve(ref bool preserve)
	{
		switch (this.reader.XmlSpace)
		{
		case XmlSpace.Preserve:
			preserve = true;
			break;
		case XmlSpace.Default:
			preserve = false;
			break;
		}
	}

	/// <summary>
	/// An xsd:boolean: true, false, 1 or 0.
	/// </summary>
	internal bool ReadBool()
	{
		switch (this.reader.Value)
		{
		case "1":
		case "true":
			return true;
		case "0":
		case "false":
			return false;
		}
		this.ReportError();
		return false;
	}

	internal double ReadDouble()
	{
		double value;
		if (!XmlReaderWrapper.TryParseDouble(this.reader.Value, out value))
		{
			this.ReportError();
		}
		return value;
	}

	/// <summary>
	/// Reads the named attribute of the current element; false when it is missing or not an
	/// integer.
	/// </summary>
	internal bool TryGetIntAttribute(string name, out int value)
	{
		string text = this.reader.GetAttribute(name);
		value = 0;
		return text != null && XmlReaderWrapper.TryParseInt(text, out value);
	}

	internal int ReadInt()
	{
		int value;
		if (!XmlReaderWrapper.TryParseInt(this.reader.Value, out value))
		{
			this.ReportError();
		}
		return value;
	}

	internal int ReadInt(int min, int max)
	{
		int value = this.ReadInt();
		if (value < min || value > max)
		{
			this.ReportError();
		}
		return value;
	}

	internal long ReadLong()
	{
		long value;
		if (!long.TryParse(this.reader.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
		{
			this.ReportError();
		}
		return value;
	}

	internal uint ReadUInt()
	{
		uint value;
		if (!uint.TryParse(this.reader.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
		{
			this.ReportError();
		}
		return value;
	}

	internal bool TryReadUShort(out ushort value)
	{
		return ushort.TryParse(this.reader.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
	}

	internal ushort ReadUShort()
	{
		ushort value;
		if (!this.TryReadUShort(out value))
		{
			this.ReportError();
		}
		return value;
	}

	internal string ReadString()
	{
		return this.reader.Value;
	}

	/// <summary>
	/// The text of the current element as written; an empty element gives an empty string.
	/// </summary>
	internal string ReadElementText()
	{
		string result = "";
		if (this.MoveToText())
		{
			result = this.reader.Value;
			this.MoveToEndElement();
		}
		return result;
	}

	/// <summary>
	/// The "val" attribute of the current element, which must be there.
	/// </summary>
	internal string ReadStringVal()
	{
		string text = this.reader.GetAttribute("val");
		if (text == null)
		{
			this.ReportError();
		}
		return text;
	}

	/// <summary>
	/// The "val" attribute of the current element, or defaultValue when it is missing.
	/// </summary>
	internal string ReadStringVal(string defaultValue)
	{
		return this.reader.GetAttribute("val") ?? defaultValue;
	}

	/// <summary>
	/// The "val" attribute as an integer from min to max, or defaultValue when it is missing.
	/// </summary>
	internal int ReadBoundedIntVal(int min, int max, int defaultValue)
	{
		string text = this.reader.GetAttribute("val");
		if (text == null)
		{
			return defaultValue;
		}
		int value;
		if (!XmlReaderWrapper.TryParseInt(text, out value) || value < min || value > max)
		{
			this.ReportError();
		}
		return value;
	}

	internal virtual void ReportError()
	{
		throw new IOException("Invalid XML document.");
	}

	/// <summary>
	/// The four XML whitespace characters.
	/// </summary>
	internal static bool IsWhitespace(char c)
	{
		return c == ' ' || c == '\t' || c == '\n' || c == '\r';
	}

	internal static bool TryParseInt(string text, out int value)
	{
		return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
	}

	internal static bool TryParseDouble(string text, out double value)
	{
		return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	public virtual void Dispose()
	{
		if (this.reader != null)
		{
			this.reader.Close();
			this.reader = null;
		}
		if (this.stream != null)
		{
			this.stream.Close();
			this.stream = null;
		}
	}
}
