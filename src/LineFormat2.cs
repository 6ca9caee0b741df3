/*
 * Holds a shape outline's width, cap, compound type, alignment, dash style and fill, and moves
 * them between DrawingML "a:ln" XML, a PropertyBag of numbered line properties, and other
 * instances. XML reading goes through ReadElement, whose LineFormatParser callbacks write straight
 * into this object's private fields, while WriteCore emits the same attributes and omits those
 * equal to their defaults unless writeAll is set. WritePropertiesCore and ReadProperties map dash,
 * cap, width, color and opacity only when the line's fill flag is on. A round-dot dash is kept as
 * SquareDot plus a Round cap, which the dash-style getter and setter translate.
 */
using System;

internal class LineFormat2
{
	internal const float DefaultWidth = 1584f;

	private LineCap2 lineCap;

	private LineFormat2.CompoundType compoundType;

	private LineFormat2.LineAlignment2 alignment;

	private FillFormat2 fill;

	private SpreadsheetGear.Shapes.LineDashStyle dashStyle;

	/// <summary>
	/// Raw width in EMU; GetWidth and SetWidth convert to and from points, while the XML,
	/// property-bag and copy paths move the raw integer unchanged.
	/// </summary>
	private int width;

	/// <summary>
	/// A new line starts with the Accent1 theme color shaded to 50%, a solid dash and a flat cap;
	/// compound type, alignment and width keep their zero values (Single, Center, 0).
	/// </summary>
	internal LineFormat2()
	{
		ColorValue.ColorBuilder builder = new ColorValue.ColorBuilder(SpreadsheetGear.Themes.ColorSchemeIndex.Accent1);
		builder.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.Shade, 0.5f));
		this.fill = new FillFormat2(builder.Build());
		this.dashStyle = SpreadsheetGear.Shapes.LineDashStyle.Solid;
		this.lineCap = LineCap2.Flat;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal LineCap2 GetLineCap()
	{
		return this.lineCap;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Shapes.LineDashStyle GetDashStyle()
	{
		SpreadsheetGear.Shapes.LineDashStyle style = this.dashStyle;
		// Inverse of SetDashStyle: SetDashStyle(RoundDot) stores SquareDot with a Round cap, and
		// this getter reports that pair as RoundDot again.
		if (style == SpreadsheetGear.Shapes.LineDashStyle.SquareDot && this.lineCap == LineCap2.Round)
		{
			style = SpreadsheetGear.Shapes.LineDashStyle.RoundDot;
		}
		return style;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetDashStyle(SpreadsheetGear.Shapes.LineDashStyle value)
	{
		SpreadsheetGear.Shapes.LineDashStyle style = value;
		// SquareDot forces a Square cap, RoundDot becomes SquareDot with a Round cap, and any
		// other style leaves the cap as it was, so setting SquareDot after RoundDot makes the
		// getter report SquareDot.
		if (style != SpreadsheetGear.Shapes.LineDashStyle.SquareDot)
		{
			if (style == SpreadsheetGear.Shapes.LineDashStyle.RoundDot)
			{
				style = SpreadsheetGear.Shapes.LineDashStyle.SquareDot;
				this.lineCap = LineCap2.Round;
			}
		}
		else
		{
			this.lineCap = LineCap2.Square;
		}
		this.dashStyle = style;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal FillFormat2 GetFill()
	{
		return this.fill;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double GetWidth()
	{
		return PropertyBag.EmuToPoints((uint)this.width);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetWidth(double value)
	{
		this.width = (int)PropertyBag.PointsToEmu(value);
	}

	/// <summary>
	/// Unlike the constructor, this leaves the fill as no fill rather than the shaded accent color.
	/// </summary>
	internal void Reset()
	{
		this.compoundType = LineFormat2.CompoundType.Single;
		this.lineCap = LineCap2.Flat;
		this.dashStyle = SpreadsheetGear.Shapes.LineDashStyle.Solid;
		this.fill.ToNoFill();
		this.alignment = LineFormat2.LineAlignment2.Center;
		this.width = 0;
	}

	internal void Read(ElementReader reader, bool keepFill)
	{
		this.ReadElement(reader, 0, keepFill);
	}

	/// <summary>
	/// The width is preset to defaultWidth so that an element without a "w" attribute keeps it, but
	/// cap, compound type and alignment are not reset and keep earlier values when their attributes
	/// are absent. Without a fill child and with keepFill false, the fill is reset to no fill; the
	/// return value tells the caller whether the XML carried a fill element.
	/// </summary>
	internal bool ReadElement(ElementReader reader, int defaultWidth, bool keepFill)
	{
		LineFormat2.LineFormatParser parser = new LineFormat2.LineFormatParser();
		parser.owner = this;
		parser.reader = reader;
		this.width = defaultWidth;
		parser.reader.ReadAttributes(new ReaderCallback(parser.ReadAttribute));
		parser.fillFound = false;
		parser.reader.ReadChildren(new ReaderCallback(parser.ReadChild));
		if (!parser.fillFound && !keepFill)
		{
			this.fill.ResetNoFill();
		}
		return parser.fillFound;
	}

	/// <summary>
	/// Takes the width already in EMU and also resets the fill to no fill.
	/// </summary>
	internal void SetRawWidth(int value)
	{
		this.width = value;
		this.fill.ResetNoFill();
	}

	internal void Write(ElementWriter2 writer, bool writeAll)
	{
		this.WriteCore(writer, writeAll, 0);
	}

	internal void WriteCore(ElementWriter2 writer, bool writeAll, int defaultWidth)
	{
		writer.WriteStartNsElement("a", "ln");
		// Each attribute is written only when it differs from its default, and the width is
		// compared with defaultWidth, so Write (default 0) omits a zero width.
		if (writeAll || this.width != defaultWidth)
		{
			writer.WriteIntAttribute("w", this.width);
		}
		if (writeAll || this.lineCap != LineCap2.Flat)
		{
			writer.WriteStringAttribute("cap", LineFormat2.FormatLineCap(this.lineCap));
		}
		if (writeAll || this.compoundType != LineFormat2.CompoundType.Single)
		{
			writer.WriteStringAttribute("cmpd", LineFormat2.FormatCompoundType(this.compoundType));
		}
		if (writeAll || this.alignment != LineFormat2.LineAlignment2.Center)
		{
			writer.WriteStringAttribute("algn", LineFormat2.FormatAlignment(this.alignment));
		}
		// The fill element goes before prstDash, the order the ECMA-376 line properties sequence
		// requires.
		this.fill.WriteFill(writer);
		if (writeAll || this.dashStyle != SpreadsheetGear.Shapes.LineDashStyle.Solid)
		{
			writer.WriteStartNsElement("a", "prstDash");
			writer.WriteStringAttribute("val", LineFormat2.FormatDashStyle(this.dashStyle));
			writer.CloseElement();
		}
		writer.CloseElement();
	}

	internal SpreadsheetGear.Color GetColor(ColorContext context)
	{
		// The primary fill color may be a theme color with transforms, so it must be resolved
		// against a color context to get a concrete color.
		return this.fill.PrimaryColor.Resolve(context);
	}

	internal void WriteProperties(PropertyBag.GradientStopOps properties)
	{
		// Resolves the line color against the owning workbook's theme state.
		this.WritePropertiesCore(properties, this.GetColor(properties.GetWorkbook().GetThemeState()));
	}

	internal void WritePropertiesCore(PropertyBag.GradientStopOps properties, SpreadsheetGear.Color color)
	{
		// The fill flag is written whether or not there is a fill; when there is none, nothing
		// else is set after the group is cleared.
		properties.ClearGroup(PropertyBag.PropertyGroup.Group07);
		properties.SetLineFlag(PropertyBag.PropertyFlag.Bit3, this.fill.HasFill, properties.IsNotPicture());
		if (this.fill.HasFill)
		{
			// Dash code and cap are written only when they differ from what the bag already
			// returns, while width and color are always written.
			DrawingTypes.DashCode storedCode = (DrawingTypes.DashCode)(int)properties.Get(PropertyBag.LinePropertyId.Id01CE).GetRawValue();
			DrawingTypes.DashCode dashCode = LineFormat2.ToDashCode(this.dashStyle);
			if (dashCode != storedCode)
			{
				properties.SetValue(PropertyBag.LinePropertyId.Id01CE, (uint)dashCode);
			}
			LineCap2 storedCap = (LineCap2)(int)properties.Get(PropertyBag.LinePropertyId.Id01D7).GetRawValue();
			if (this.lineCap != storedCap)
			{
				properties.SetValue(PropertyBag.LinePropertyId.Id01D7, (uint)this.lineCap);
			}
			properties.SetValue(PropertyBag.LinePropertyId.Id01CB, (uint)this.width);
			properties.SetValue(PropertyBag.LinePropertyId.Id01C0, PropertyBag.ToColorRef(color));
			// PrimaryAlpha is treated as transparency and stored inverted as opacity: a value of
			// 0.25 becomes 0.75 in fixed point, and zero writes no opacity entry.
			double transparency = this.fill.PrimaryAlpha;
			if (transparency != 0.0)
			{
				properties.SetValue(PropertyBag.LinePropertyId.Id01C1, PropertyBag.DoubleToFixed(1.0 - transparency));
			}
		}
	}

	internal void ReadProperties(PropertyBag.GradientStopOps properties)
	{
		// When the line flag is off only HasFill is cleared; the other fields keep their values,
		// and compound type and alignment are never read here.
		if (!properties.GetLineFlag(PropertyBag.PropertyFlag.Bit3, properties.IsNotPicture()))
		{
			this.fill.HasFill = false;
			return;
		}
		DrawingTypes.DashCode dashCode = (DrawingTypes.DashCode)(int)properties.Get(PropertyBag.LinePropertyId.Id01CE).GetRawValue();
		this.dashStyle = LineFormat2.ToLineDashStyle(dashCode);
		this.lineCap = (LineCap2)(int)properties.Get(PropertyBag.LinePropertyId.Id01D7).GetRawValue();
		this.width = (int)properties.Get(PropertyBag.LinePropertyId.Id01CB).GetUInt();
		this.fill.SetSolidFill();
		this.fill.SetPrimary(new ColorValue(properties.GetColor(properties.GetWorkbook(), PropertyBag.LinePropertyId.Id01C0)));
		PropertyBag opacity = properties.Find(PropertyBag.LinePropertyId.Id01C1);
		// Inverts the stored opacity back to transparency, so 0.75 gives PrimaryAlpha 0.25;
		// without the entry PrimaryAlpha keeps its current value.
		if (opacity != null)
		{
			this.fill.PrimaryAlpha = 1.0 - opacity.GetDouble();
		}
	}

	internal void CopyFrom(LineFormat2 source)
	{
		// Passes a null color to the fill copy; CopyFromCore hands any given color to
		// FillFormat2.CopyFrom.
		this.CopyFromCore(source, null);
	}

	internal void CopyFromCore(LineFormat2 source, ColorValue color)
	{
		this.lineCap = source.lineCap;
		this.compoundType = source.compoundType;
		this.dashStyle = source.dashStyle;
		this.fill.CopyFrom(source.fill, color);
		this.alignment = source.alignment;
		this.width = source.width;
	}

	/// <summary>
	/// Unknown or missing strings fall back to Single.
	/// </summary>
	private static LineFormat2.CompoundType ParseCompoundType(string value)
	{
		if (!(value == "sng"))
		{
			if (!(value == "dbl"))
			{
				if (!(value == "thickThin"))
				{
					if (!(value == "thinThick"))
					{
						if (!(value == "tri"))
						{
							return LineFormat2.CompoundType.Single;
						}
						return LineFormat2.CompoundType.Triple;
					}
					else
					{
						return LineFormat2.CompoundType.ThinThick;
					}
				}
				else
				{
					return LineFormat2.CompoundType.ThickThin;
				}
			}
			else
			{
				return LineFormat2.CompoundType.Double;
			}
		}
		return LineFormat2.CompoundType.Single;
	}

	private static string FormatCompoundType(LineFormat2.CompoundType value)
	{
		switch (value)
		{
		case LineFormat2.CompoundType.Double:
			return "dbl";
		case LineFormat2.CompoundType.ThickThin:
			return "thickThin";
		case LineFormat2.CompoundType.ThinThick:
			return "thinThick";
		case LineFormat2.CompoundType.Triple:
			return "tri";
		default:
			return "sng";
		}
	}

	/// <summary>
	/// Any unrecognized cap string becomes Square, not Flat.
	/// </summary>
	private static LineCap2 ParseLineCap(string value)
	{
		if (!(value == "flat"))
		{
			if (!(value == "rnd"))
			{
				if (!(value == "sq"))
				{
					return LineCap2.Square;
				}
				return LineCap2.Square;
			}
			else
			{
				return LineCap2.Round;
			}
		}
		else
		{
			return LineCap2.Flat;
		}
	}

	private static string FormatLineCap(LineCap2 value)
	{
		// Round and any value outside the two listed ones are written as "rnd".
		switch (value)
		{
		case LineCap2.Square:
			return "sq";
		case LineCap2.Flat:
			return "flat";
		default:
			return "rnd";
		}
	}

	private static LineFormat2.LineAlignment2 ParseAlignment(string value)
	{
		// Anything other than "in" reads as Center.
		if (!(value == "ctr"))
		{
			if (!(value == "in"))
			{
				return LineFormat2.LineAlignment2.Center;
			}
			return LineFormat2.LineAlignment2.Inset;
		}
		return LineFormat2.LineAlignment2.Center;
	}

	private static string FormatAlignment(LineFormat2.LineAlignment2 value)
	{
		if (value == LineFormat2.LineAlignment2.Inset)
		{
			return "in";
		}
		return "ctr";
	}

	internal static SpreadsheetGear.Shapes.LineDashStyle ParseDashStyle(string value)
	{
		// "dot" maps to SquareDot; whether the dots look round comes from the separately read cap
		// attribute. "sysDashDotDot" maps to DashDotDot, and unknown or null values give Solid.
		switch (value)
		{
		case "dash":
			return SpreadsheetGear.Shapes.LineDashStyle.Dash;
		case "lgDash":
			return SpreadsheetGear.Shapes.LineDashStyle.LongDash;
		case "sysDot":
			return SpreadsheetGear.Shapes.LineDashStyle.SysDot;
		case "sysDashDotDot":
			return SpreadsheetGear.Shapes.LineDashStyle.DashDotDot;
		case "lgDashDot":
			return SpreadsheetGear.Shapes.LineDashStyle.LongDashDot;
		case "sysDash":
			return SpreadsheetGear.Shapes.LineDashStyle.SysDash;
		case "sysDashDot":
			return SpreadsheetGear.Shapes.LineDashStyle.SysDashDot;
		case "solid":
			return SpreadsheetGear.Shapes.LineDashStyle.Solid;
		case "dashDot":
			return SpreadsheetGear.Shapes.LineDashStyle.DashDot;
		case "dot":
			return SpreadsheetGear.Shapes.LineDashStyle.SquareDot;
		case "lgDashDotDot":
			return SpreadsheetGear.Shapes.LineDashStyle.LongDashDotDot;
		default:
			return SpreadsheetGear.Shapes.LineDashStyle.Solid;
		}
	}

	internal static string FormatDashStyle(SpreadsheetGear.Shapes.LineDashStyle value)
	{
		// Both dot styles write "dot", and DashDotDot writes "sysDashDotDot", so every listed
		// style round-trips through ParseDashStyle.
		switch (value)
		{
		default:
			return "solid";
		case SpreadsheetGear.Shapes.LineDashStyle.Solid:
			return "solid";
		case SpreadsheetGear.Shapes.LineDashStyle.SquareDot:
		case SpreadsheetGear.Shapes.LineDashStyle.RoundDot:
			return "dot";
		case SpreadsheetGear.Shapes.LineDashStyle.Dash:
			return "dash";
		case SpreadsheetGear.Shapes.LineDashStyle.DashDot:
			return "dashDot";
		case SpreadsheetGear.Shapes.LineDashStyle.DashDotDot:
			return "sysDashDotDot";
		case SpreadsheetGear.Shapes.LineDashStyle.LongDash:
			return "lgDash";
		case SpreadsheetGear.Shapes.LineDashStyle.LongDashDot:
			return "lgDashDot";
		case SpreadsheetGear.Shapes.LineDashStyle.LongDashDotDot:
			return "lgDashDotDot";
		case SpreadsheetGear.Shapes.LineDashStyle.SysDash:
			return "sysDash";
		case SpreadsheetGear.Shapes.LineDashStyle.SysDot:
			return "sysDot";
		case SpreadsheetGear.Shapes.LineDashStyle.SysDashDot:
			return "sysDashDot";
		}
	}

	private static SpreadsheetGear.Shapes.LineDashStyle ToLineDashStyle(DrawingTypes.DashCode value)
	{
		// Dot becomes SquareDot; ReadProperties reads the cap from its own property, which
		// restores a round-dot look. Unlisted codes read as Solid.
		switch (value)
		{
		case DrawingTypes.DashCode.SysDash:
			return SpreadsheetGear.Shapes.LineDashStyle.SysDash;
		case DrawingTypes.DashCode.SysDot:
			return SpreadsheetGear.Shapes.LineDashStyle.SysDot;
		case DrawingTypes.DashCode.SysDashDot:
			return SpreadsheetGear.Shapes.LineDashStyle.SysDashDot;
		case DrawingTypes.DashCode.SysDashDotDot:
			return SpreadsheetGear.Shapes.LineDashStyle.DashDotDot;
		case DrawingTypes.DashCode.Dot:
			return SpreadsheetGear.Shapes.LineDashStyle.SquareDot;
		case DrawingTypes.DashCode.Dash:
			return SpreadsheetGear.Shapes.LineDashStyle.Dash;
		case DrawingTypes.DashCode.LongDash:
			return SpreadsheetGear.Shapes.LineDashStyle.LongDash;
		case DrawingTypes.DashCode.DashDot:
			return SpreadsheetGear.Shapes.LineDashStyle.DashDot;
		case DrawingTypes.DashCode.LongDashDot:
			return SpreadsheetGear.Shapes.LineDashStyle.LongDashDot;
		case DrawingTypes.DashCode.LongDashDotDot:
			return SpreadsheetGear.Shapes.LineDashStyle.LongDashDotDot;
		default:
			return SpreadsheetGear.Shapes.LineDashStyle.Solid;
		}
	}

	private static DrawingTypes.DashCode ToDashCode(SpreadsheetGear.Shapes.LineDashStyle value)
	{
		// RoundDot collapses to the same Dot code as SquareDot, so only the separately written cap
		// keeps them apart.
		switch (value)
		{
		case SpreadsheetGear.Shapes.LineDashStyle.SquareDot:
		case SpreadsheetGear.Shapes.LineDashStyle.RoundDot:
			return DrawingTypes.DashCode.Dot;
		case SpreadsheetGear.Shapes.LineDashStyle.Dash:
			return DrawingTypes.DashCode.Dash;
		case SpreadsheetGear.Shapes.LineDashStyle.DashDot:
			return DrawingTypes.DashCode.DashDot;
		case SpreadsheetGear.Shapes.LineDashStyle.DashDotDot:
			return DrawingTypes.DashCode.SysDashDotDot;
		case SpreadsheetGear.Shapes.LineDashStyle.LongDash:
			return DrawingTypes.DashCode.LongDash;
		case SpreadsheetGear.Shapes.LineDashStyle.LongDashDot:
			return DrawingTypes.DashCode.LongDashDot;
		case SpreadsheetGear.Shapes.LineDashStyle.LongDashDotDot:
			return DrawingTypes.DashCode.LongDashDotDot;
		case SpreadsheetGear.Shapes.LineDashStyle.SysDash:
			return DrawingTypes.DashCode.SysDash;
		case SpreadsheetGear.Shapes.LineDashStyle.SysDot:
			return DrawingTypes.DashCode.SysDot;
		case SpreadsheetGear.Shapes.LineDashStyle.SysDashDot:
			return DrawingTypes.DashCode.SysDashDot;
		default:
			return DrawingTypes.DashCode.Solid;
		}
	}

	/// <summary>
	/// Reset runs first, so cap, compound type and alignment return to defaults. The style is
	/// assigned directly rather than through SetDashStyle, so RoundDot stays stored as RoundDot
	/// with a flat cap. The width is given in points.
	/// </summary>
	internal void Initialize(SpreadsheetGear.Shapes.LineDashStyle style, double lineWidth, ColorValue color)
	{
		this.Reset();
		this.dashStyle = style;
		this.fill.SetSolidColor(color);
		this.SetWidth(lineWidth);
	}

	internal enum CompoundType : byte
	{
		Single,

		Double,

		ThickThin,

		ThinThick,

		Triple
	}

	internal enum LineAlignment2 : byte
	{
		Center,

		Inset
	}

	/// <summary>
	/// Carries the reader, the target LineFormat2 and the fill-seen flag between the attribute and
	/// child callbacks of one ReadElement call.
	/// </summary>
	private sealed class LineFormatParser
	{
		public ElementReader reader;

		public bool fillFound;

		public LineFormat2 owner;

		public LineFormatParser()
		{
		}

		/// <summary>
		/// "w" is read as a raw EMU integer, and every attribute not matched here is skipped so the
		/// reader moves on.
		/// </summary>
		internal void ReadAttribute()
		{
			string text = this.reader.GetLocalName();
			if (!(text == "w"))
			{
				if (!(text == "cap"))
				{
					if (!(text == "cmpd"))
					{
						if (!(text == "algn"))
						{
							this.reader.SkipAttribute();
							return;
						}
						this.owner.alignment = LineFormat2.ParseAlignment(this.reader.GetReader().Value);
					}
					else
					{
						this.owner.compoundType = LineFormat2.ParseCompoundType(this.reader.GetReader().Value);
					}
				}
				else
				{
					this.owner.lineCap = LineFormat2.ParseLineCap(this.reader.GetReader().Value);
				}
			}
			else
			{
				this.owner.width = this.reader.ReadInt();
			}
		}

		internal void ReadChild()
		{
			// Joins, arrowheads, custom dashes, extensions and unknown elements are skipped, while
			// each of the four fill elements marks fillFound and is read into the owner's fill.
			string text = this.reader.GetLocalName();
			switch (text)
			{
			case "miter":
			case "round":
			case "bevel":
			case "extLst":
			case "headEnd":
			case "tailEnd":
			case "custDash":
				this.reader.SkipElement();
				return;
			case "solidFill":
				this.fillFound = true;
				this.owner.fill.ReadSolidFill(this.reader);
				return;
			case "noFill":
				this.fillFound = true;
				this.owner.fill.ReadNoFillFromXml(this.reader);
				return;
			case "gradFill":
				this.fillFound = true;
				this.owner.fill.ReadGradientFill(this.reader);
				return;
			case "pattFill":
				this.fillFound = true;
				this.owner.fill.ReadPatternFill(this.reader);
				return;
			case "prstDash":
				// A prstDash without "val" passes null to ParseDashStyle, which then returns
				// Solid.
				this.owner.dashStyle = LineFormat2.ParseDashStyle(this.reader.GetReader()["val"]);
				return;
			default:
				this.reader.SkipElement();
				return;
			}
		}
	}
}
