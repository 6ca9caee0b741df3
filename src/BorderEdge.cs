/*
 * Represents one side of a cell border as a line style plus a color, and converts that pair to and
 * from other forms: SpreadsheetML-style attribute text, line-style/weight pairs and XML elements.
 * AssignColor and ApplyStyle keep the two halves consistent, so a styled edge gets a color and an
 * unstyled edge loses its color. CompareBorders and CompareStyles rank two edges, first by the
 * StyleRanks table and then by color, to decide which one should be drawn. LoadFromElement and
 * WriteXml read and write an edge, with the nested ColorReader collecting the color from child
 * elements during the read.
 */
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal struct BorderEdge
{
	internal BorderEdge(BorderStyle3 borderStyle, int colorIndex)
	{
		this.style = (byte)borderStyle;
		this.color = ColorValue2.FromIndex(colorIndex);
	}

	internal BorderEdge(BorderStyle3 borderStyle, ColorValue2 colorValue)
	{
		this.style = (byte)borderStyle;
		this.color = colorValue;
	}

	public override int GetHashCode()
	{
		return Hashing.Mix2(this.style, this.color.GetHashCode());
	}

	internal bool IsSameAs(ref BorderEdge other)
	{
		return this.style == other.style && ColorValue2.AreEqual(this.color, other.color);
	}

	/// <summary>
	/// Any edge with style None comes back as the shared Empty value, so colorIndex is dropped in
	/// that case.
	/// </summary>
	internal static BorderEdge Create(BorderStyle3 borderStyle, int colorIndex)
	{
		if (borderStyle == BorderStyle3.None)
		{
			return BorderEdge.Empty;
		}
		return new BorderEdge(borderStyle, colorIndex);
	}

	[SpecialName]
	internal BorderStyle3 GetStyle()
	{
		return (BorderStyle3)this.style;
	}

	[SpecialName]
	internal void SetStyle(BorderStyle3 value)
	{
		this.style = (byte)value;
	}

	[SpecialName]
	internal ColorValue2 GetColorSource()
	{
		return this.color;
	}

	[SpecialName]
	internal void SetColorSource(ColorValue2 value)
	{
		this.color = value;
	}

	[SpecialName]
	internal bool IsEmpty()
	{
		// Both halves must be blank; a None style that still carries a color is not empty.
		return this.GetStyle() == BorderStyle3.None && ColorValue2.AreEqual(this.color, ColorValue2.Empty);
	}

	internal void Reset()
	{
		this.SetStyle(BorderStyle3.None);
		this.color = ColorValue2.Empty;
	}

	[SpecialName]
	internal LineStyle GetLineStyle()
	{
		return BorderEdge.ToLineStyle(this.GetStyle());
	}

	internal Color GetColor(Workbook2 workbook)
	{
		return this.color.ToColor(workbook, true);
	}

	internal int GetWidth(Workbook2 workbook)
	{
		return CodeMapper.MapCode82ToZero(this.GetColorIndex(workbook));
	}

	internal int GetColorIndex(Workbook2 workbook)
	{
		return this.color.ToIndex(workbook, true);
	}

	[SpecialName]
	internal bool HasColor()
	{
		return this.color.HasValue();
	}

	internal void ResetToDefaultColor()
	{
		this.color = ColorValue2.FromIndex(64);
	}

	/// <summary>
	/// Keeps style and color in step: a real color on an unstyled edge turns it Thin, and an empty
	/// color turns the style back to None. A color that is already matched by a style leaves the
	/// style as it is.
	/// </summary>
	internal void AssignColor(ColorValue2 colorValue)
	{
		this.color = colorValue;
		if (!colorValue.IsEmpty())
		{
			if (this.GetStyle() == BorderStyle3.None)
			{
				this.SetStyle(BorderStyle3.Thin);
			}
		}
		else
		{
			if (this.GetStyle() != BorderStyle3.None)
			{
				this.SetStyle(BorderStyle3.None);
			}
		}
	}

	/// <summary>
	/// This mirrors AssignColor from the style side. A visible style on an uncolored edge gets the
	/// default color index, and style None wipes any color. A visible style that already has a
	/// color keeps that color.
	/// </summary>
	internal void ApplyStyle(BorderStyle3 borderStyle)
	{
		this.SetStyle(borderStyle);
		if (borderStyle != BorderStyle3.None)
		{
			if (this.color.IsEmpty())
			{
				this.ResetToDefaultColor();
				return;
			}
		}
		else if (!this.color.IsEmpty())
		{
			this.ClearColor();
		}
	}

	internal void ClearColor()
	{
		this.color = ColorValue2.Empty;
	}

	[SpecialName]
	internal BorderWeight GetWeight()
	{
		return BorderEdge.ToWeight(this.GetStyle());
	}

	/// <summary>
	/// Returns a positive result when this edge should win. The preferred flag decides first, then
	/// the StyleRanks difference, then color. A color with zero alpha loses to any opaque one, and
	/// two zero-alpha colors tie. For two opaque colors the darker one wins: this black (0,0,0)
	/// against white (255,255,255) gives 765 − 0 = 765.
	/// </summary>
	internal int CompareBorders(bool isPreferred, BorderEdge other, bool otherIsPreferred, Workbook2 workbook)
	{
		int result;
		if (isPreferred != otherIsPreferred)
		{
			if (isPreferred)
			{
				result = 1;
			}
			else
			{
				result = -1;
			}
		}
		else
		{
			result = BorderEdge.StyleRanks[this.style] - BorderEdge.StyleRanks[other.style];
			if (result == 0)
			{
				Color color = this.color.ToColor(workbook, true);
				Color color2 = other.color.ToColor(workbook, true);
				// Here color2.A ranges from 0 to 255, so the result is 0 when both colors are
				// transparent and negative otherwise.
				if (color.A == 0)
				{
					result = -color2.A;
				}
				else
				{
					if (color2.A == 0)
					{
						result = 1;
					}
					else
					{
						result = color2.R + color2.G + color2.B - (color.R + color.G + color.B);
					}
				}
			}
		}
		return result;
	}

	internal static bool IsMediumOrHeavier(BorderStyle3 borderStyle)
	{
		switch (borderStyle)
		{
			case BorderStyle3.Medium:
			case BorderStyle3.Thick:
			case BorderStyle3.Double:
			case BorderStyle3.MediumDashed:
			case BorderStyle3.MediumDashDot:
			case BorderStyle3.MediumDashDotDot:
			{
				return true;
			}
			default:
			{
				return false;
			}
		}
	}

	internal static bool IsThickOrDouble(BorderStyle3 borderStyle)
	{
		return borderStyle == BorderStyle3.Thick || borderStyle == BorderStyle3.Double;
	}

	/// <summary>
	/// Works like the color step of CompareBorders, but weights each RGB sum by alpha and needs no
	/// transparency branch. Opaque black first against opaque white second gives 255·765 − 255·0 =
	/// 195075, so black wins. A fully transparent color scores 0 and so counts as darkest.
	/// </summary>
	internal static int CompareStyles(BorderStyle3 firstStyle, Color firstColor, BorderStyle3 secondStyle, Color secondColor)
	{
		int num = BorderEdge.StyleRanks[(int)firstStyle] - BorderEdge.StyleRanks[(int)secondStyle];
		if (num == 0)
		{
			num = (int)(secondColor.A * (double)(secondColor.R + secondColor.G + secondColor.B) - firstColor.A * (double)(firstColor.R + firstColor.G + firstColor.B));
		}
		return num;
	}

	/// <summary>
	/// Returns None for any unrecognized text, including "none" itself and differently cased names.
	/// Matching is case-sensitive.
	/// </summary>
	internal static BorderStyle3 ParseStyle(string text)
	{
		switch (text)
		{
			case "thin":
			{
				return BorderStyle3.Thin;
			}
			case "medium":
			{
				return BorderStyle3.Medium;
			}
			case "dashed":
			{
				return BorderStyle3.Dashed;
			}
			case "dotted":
			{
				return BorderStyle3.Dotted;
			}
			case "thick":
			{
				return BorderStyle3.Thick;
			}
			case "double":
			{
				return BorderStyle3.Double;
			}
			case "hair":
			{
				return BorderStyle3.Hair;
			}
			case "mediumDashed":
			{
				return BorderStyle3.MediumDashed;
			}
			case "dashDot":
			{
				return BorderStyle3.DashDot;
			}
			case "mediumDashDot":
			{
				return BorderStyle3.MediumDashDot;
			}
			case "dashDotDot":
			{
				return BorderStyle3.DashDotDot;
			}
			case "mediumDashDotDot":
			{
				return BorderStyle3.MediumDashDotDot;
			}
			case "slantDashDot":
			{
				return BorderStyle3.SlantDashDot;
			}
			default:
			{
				return BorderStyle3.None;
			}
		}
	}

	/// <summary>
	/// Produces exactly the strings ParseStyle accepts, so the two round-trip; every other value,
	/// None included, becomes "none".
	/// </summary>
	internal static string FormatStyle(BorderStyle3 borderStyle)
	{
		string result;
		switch (borderStyle)
		{
			case BorderStyle3.Thin:
			{
				result = "thin";
				break;
			}
			case BorderStyle3.Medium:
			{
				result = "medium";
				break;
			}
			case BorderStyle3.Dashed:
			{
				result = "dashed";
				break;
			}
			case BorderStyle3.Dotted:
			{
				result = "dotted";
				break;
			}
			case BorderStyle3.Thick:
			{
				result = "thick";
				break;
			}
			case BorderStyle3.Double:
			{
				result = "double";
				break;
			}
			case BorderStyle3.Hair:
			{
				result = "hair";
				break;
			}
			case BorderStyle3.MediumDashed:
			{
				result = "mediumDashed";
				break;
			}
			case BorderStyle3.DashDot:
			{
				result = "dashDot";
				break;
			}
			case BorderStyle3.MediumDashDot:
			{
				result = "mediumDashDot";
				break;
			}
			case BorderStyle3.DashDotDot:
			{
				result = "dashDotDot";
				break;
			}
			case BorderStyle3.MediumDashDotDot:
			{
				result = "mediumDashDotDot";
				break;
			}
			case BorderStyle3.SlantDashDot:
			{
				result = "slantDashDot";
				break;
			}
			default:
			{
				result = "none";
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Reset runs first, so a missing or unrecognized style attribute leaves the edge at None with
	/// an empty color. When a style attribute exists, the color falls back to Automatic unless a
	/// color child supplies one. A color read from the children is kept only if the parsed style is
	/// not None.
	/// </summary>
	internal void LoadFromElement(ElementReader element)
	{
		BorderEdge.ColorReader reader = new BorderEdge.ColorReader();
		reader.Element = element;
		this.Reset();
		// The attribute is read before ReadChildren moves the reader past the element's start tag.
		string attribute = reader.Element.GetReader().GetAttribute("style");
		reader.Color = this.color;
		if (attribute != null)
		{
			this.style = (byte)BorderEdge.ParseStyle(attribute);
			reader.Color = ColorValue2.Automatic;
		}
		// ColorReader carries the element and the color into the callback, since the callback
		// takes no arguments.
		reader.Element.ReadChildren(new ReaderCallback(reader.ReadChild));
		if (this.GetStyle() != BorderStyle3.None)
		{
			this.color = reader.Color;
		}
	}

	internal void WriteXml(string elementName, ElementWriter2 writer, bool writeAlways)
	{
		writer.WriteStartElement(elementName);
		// Unstyled edges are written as an empty element unless writeAlways forces out the style
		// and color.
		if ((byte)this.GetStyle() != 0 || writeAlways)
		{
			writer.WriteStringAttribute("style", BorderEdge.FormatStyle(this.GetStyle()));
			writer.WriteColorElement("color", this.color, true, false);
		}
		writer.CloseElement();
	}

	/// <summary>
	/// Weight only matters for Dash, DashDot, DashDotDot and Continuous. Dot and Double ignore it,
	/// and any line style not listed, LineStyle.SlantDashDot included, maps to SlantDashDot. Only
	/// Medium selects the medium dashed variants, so a Thick weight with Dash still gives Dashed.
	/// </summary>
	internal static BorderStyle3 FromLineStyle(LineStyle lineStyle, BorderWeight weight)
	{
		BorderStyle3 result;
		switch (lineStyle)
		{
			case LineStyle.None:
			{
				result = BorderStyle3.None;
				break;
			}
			case LineStyle.DashDot:
			{
				if (weight == BorderWeight.Medium)
				{
					result = BorderStyle3.MediumDashDot;
				}
				else
				{
					result = BorderStyle3.DashDot;
				}
				break;
			}
			case LineStyle.Dot:
			{
				result = BorderStyle3.Dotted;
				break;
			}
			case LineStyle.Dash:
			{
				if (weight == BorderWeight.Medium)
				{
					result = BorderStyle3.MediumDashed;
				}
				else
				{
					result = BorderStyle3.Dashed;
				}
				break;
			}
			case LineStyle.Double:
			{
				result = BorderStyle3.Double;
				break;
			}
			case LineStyle.DashDotDot:
			{
				if (weight == BorderWeight.Medium)
				{
					result = BorderStyle3.MediumDashDotDot;
				}
				else
				{
					result = BorderStyle3.DashDotDot;
				}
				break;
			}
			case LineStyle.Continuous:
			{
				switch (weight)
				{
					case BorderWeight.Hairline:
					{
						result = BorderStyle3.Hair;
						break;
					}
					case BorderWeight.Medium:
					{
						result = BorderStyle3.Medium;
						break;
					}
					case BorderWeight.Thick:
					{
						result = BorderStyle3.Thick;
						break;
					}
					default:
					{
						result = BorderStyle3.Thin;
						break;
					}
				}
				break;
			}
			default:
			{
				result = BorderStyle3.SlantDashDot;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// All weights collapse here; the weight is recovered separately through ToWeight. Passing both
	/// results to FromLineStyle restores the style, for example SlantDashDot → (SlantDashDot,
	/// Medium) → SlantDashDot.
	/// </summary>
	internal static LineStyle ToLineStyle(BorderStyle3 borderStyle)
	{
		LineStyle result;
		switch (borderStyle)
		{
			case BorderStyle3.Thin:
			case BorderStyle3.Medium:
			case BorderStyle3.Thick:
			case BorderStyle3.Hair:
			{
				result = LineStyle.Continuous;
				break;
			}
			case BorderStyle3.Dashed:
			case BorderStyle3.MediumDashed:
			{
				result = LineStyle.Dash;
				break;
			}
			case BorderStyle3.Dotted:
			{
				result = LineStyle.Dot;
				break;
			}
			case BorderStyle3.Double:
			{
				result = LineStyle.Double;
				break;
			}
			case BorderStyle3.DashDot:
			case BorderStyle3.MediumDashDot:
			{
				result = LineStyle.DashDot;
				break;
			}
			case BorderStyle3.DashDotDot:
			case BorderStyle3.MediumDashDotDot:
			{
				result = LineStyle.DashDotDot;
				break;
			}
			case BorderStyle3.SlantDashDot:
			{
				result = LineStyle.SlantDashDot;
				break;
			}
			default:
			{
				result = LineStyle.None;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// SlantDashDot counts as Medium and Double counts as Thick. None and every unlisted style fall
	/// to Thin.
	/// </summary>
	internal static BorderWeight ToWeight(BorderStyle3 borderStyle)
	{
		switch (borderStyle)
		{
			case BorderStyle3.Thick:
			case BorderStyle3.Double:
			{
				return BorderWeight.Thick;
			}
			case BorderStyle3.Hair:
			{
				return BorderWeight.Hairline;
			}
			case BorderStyle3.Medium:
			case BorderStyle3.MediumDashed:
			case BorderStyle3.MediumDashDot:
			case BorderStyle3.MediumDashDotDot:
			case BorderStyle3.SlantDashDot:
			{
				return BorderWeight.Medium;
			}
			default:
			{
				return BorderWeight.Thin;
			}
		}
	}

	/// <summary>
	/// The weight is checked before the line style. Hairline always gives Hair, and Thick only
	/// tells Double apart from Thick. Thin with LineStyle.None gives Thin, not None. Any other
	/// weight takes the medium branch, where Dot or Continuous both give Medium.
	/// </summary>
	internal static BorderStyle3 FromWeightAndLineStyle(BorderWeight weight, LineStyle lineStyle)
	{
		BorderStyle3 result;
		switch (weight)
		{
			case BorderWeight.Hairline:
			{
				result = BorderStyle3.Hair;
				break;
			}
			case BorderWeight.Thin:
			{
				switch (lineStyle)
				{
					case LineStyle.DashDot:
					{
						result = BorderStyle3.DashDot;
						break;
					}
					case LineStyle.Dot:
					{
						result = BorderStyle3.Dotted;
						break;
					}
					case LineStyle.Dash:
					{
						result = BorderStyle3.Dashed;
						break;
					}
					case LineStyle.DashDotDot:
					{
						result = BorderStyle3.DashDotDot;
						break;
					}
					default:
					{
						result = BorderStyle3.Thin;
						break;
					}
				}
				break;
			}
			case BorderWeight.Thick:
			{
				if (lineStyle == LineStyle.Double)
				{
					result = BorderStyle3.Double;
				}
				else
				{
					result = BorderStyle3.Thick;
				}
				break;
			}
			default:
			{
				switch (lineStyle)
				{
					case LineStyle.DashDot:
					{
						result = BorderStyle3.MediumDashDot;
						break;
					}
					case LineStyle.Dash:
					{
						result = BorderStyle3.MediumDashed;
						break;
					}
					case LineStyle.DashDotDot:
					{
						result = BorderStyle3.MediumDashDotDot;
						break;
					}
					default:
					{
						result = BorderStyle3.Medium;
						break;
					}
				}
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Indexed directly by the numeric style value, so it needs an entry for every value the style
	/// byte can hold; a higher number ranks the edge above another with the same preference. For
	/// example, index 5 (41) outranks index 7 (10).
	/// </summary>
	internal static readonly byte[] StyleRanks = new byte[]
	{
		0,
		24,
		34,
		23,
		22,
		41,
		40,
		10,
		33,
		21,
		32,
		20,
		31,
		30,
		1,
		2
	};

	/// <summary>
	/// Create returns this shared value for None, and IsEmpty is true for it.
	/// </summary>
	internal static readonly BorderEdge Empty = new BorderEdge(BorderStyle3.None, ColorValue2.Empty);

	/// <summary>
	/// Kept as a byte and cast to and from BorderStyle3 by GetStyle and SetStyle; LoadFromElement
	/// writes it directly.
	/// </summary>
	private byte style;

	private ColorValue2 color;

	private sealed class ColorReader
	{
		/// <summary>
		/// Each color child overwrites the previous one, so the last color element wins. Any other
		/// child is skipped whole so that reading can move on to the next sibling.
		/// </summary>
		internal void ReadChild()
		{
			string name = this.Element.GetLocalName();
			if (name == "color")
			{
				this.Color = this.Element.ReadColor(true, false);
				return;
			}
			this.Element.SkipElement();
		}

		public ElementReader Element;

		public ColorValue2 Color;
	}
}
