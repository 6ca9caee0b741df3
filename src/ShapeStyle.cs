/*
 * Holds a shape style's four theme references, for line, fill, effect and font, each an index plus
 * an optional colour. ReadStyle parses them from a style element, checking each index against the
 * workbook theme's style lists, and WriteStyle writes them back in a fixed order. GetFillStyle and
 * GetLineStyle turn the indexes into theme fill and line formats, falling back to shared defaults.
 * ApplyStyle writes the resolved fill colour and fill style into a shape's property bag.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear.Themes;

internal class ShapeStyle
{
	/// <summary>
	/// The index is 1-based into the theme lists for fill and line, uses values above 1000 for
	/// background fills, and holds a ThemeFont value for fontRef.
	/// </summary>
	private struct StyleReference
	{
		private int index;

		private ColorValue color;

		[SpecialName]
		internal ColorValue GetColor()
		{
			ColorValue result = this.color;
			return result;
		}

		[SpecialName]
		internal int GetIndex()
		{
			int result = this.index;
			return result;
		}

		internal StyleReference(ShapeStyle.StyleReference source)
		{
			this.index = source.index;
			// Colours are immutable, so the copy shares the colour (or its absence).
			this.color = source.color;
		}

		internal void SetIndexAndColor(int index, ColorValue color)
		{
			this.index = index;
			this.color = color;
		}

		internal void SetThemeFontAndColor(ThemeFont font, ColorValue color)
		{
			this.index = (int)font;
			this.color = color;
		}

		internal bool TryGetColor(out ColorValue result, ColorContext colors)
		{
			// Returns the stored colour and true; without one it yields black and false.
			if (this.color != null)
			{
				result = this.color;
				return true;
			}
			ColorValue black = new ColorValue(SpreadsheetGear.Colors.Black);
			result = black;
			return false;
		}

		internal void ReadReference(ElementReader reader, int maxIndex, int maxBackgroundIndex, bool allowBackgroundRange, bool isThemeFont, bool colorOption)
		{
			ShapeStyle.StyleReference.ReadIndexContext context = new ShapeStyle.StyleReference.ReadIndexContext();
			context.reader = reader;
			context.isThemeFont = isThemeFont;
			// Starting at -1 means a missing idx attribute fails the range checks below.
			context.index = -1;
			context.reader.ReadAttributes(new ReaderCallback(context.OnAttribute));
			if (allowBackgroundRange)
			{
				// With maxIndex 3 and maxBackgroundIndex 3: idx 2 and 1002 pass, 5 and 1005 are
				// reported, and exactly 1000 passes both tests.
				if (context.index < 0 || (context.index < 1000 && context.index > maxIndex) || (context.index > 1000 && context.index - 1000 > maxBackgroundIndex))
				{
					context.reader.ReportError();
				}
			}
			else if (context.index < 0 || context.index > maxIndex)
			{
				context.reader.ReportError();
			}
			this.index = context.index;
			ColorValue value = null;
			// A colour child is read only from a non-empty element; otherwise the colour stays
			// null.
			if (!context.reader.GetReader().IsEmptyElement)
			{
				value = ColorValue.ColorIo.Read(context.reader, colorOption);
			}
			this.color = value;
		}

		internal void WriteReference(ElementWriter2 writer, string elementName, bool isThemeFont)
		{
			writer.WriteStartNsElement("a", elementName);
			// Font references write the theme font's text name; the other references write the
			// integer.
			if (!isThemeFont)
			{
				writer.WriteIntAttribute("idx", this.index);
			}
			else
			{
				writer.WriteStringAttribute("idx", ColorContext.ThemeFontText((ThemeFont)this.index));
			}
			if (this.color != null)
			{
				ColorValue.ColorIo.Write(this.color, writer);
			}
			writer.CloseElement();
		}

		private sealed class ReadIndexContext
		{
			public ElementReader reader;

			public bool isThemeFont;

			public int index;

			internal void OnAttribute()
			{
				string attributeName = this.reader.GetLocalName();
				if (attributeName == "idx")
				{
					if (!this.isThemeFont)
					{
						this.index = this.reader.ReadInt();
						return;
					}
					// For fonts, idx holds a theme font name that is parsed back into a ThemeFont
					// value.
					this.index = (int)ColorContext.ParseThemeFont(this.reader.ReadString());
					return;
				}
				this.reader.SkipAttribute();
			}
		}
	}

	private ShapeStyle.StyleReference effectRef;

	private ShapeStyle.StyleReference fillRef;

	private ShapeStyle.StyleReference fontRef;

	private ShapeStyle.StyleReference lineRef;

	internal ShapeStyle()
	{
	}

	internal ShapeStyle(ShapeStyle source)
	{
		this.CopyFrom(source);
	}

	internal void CopyFrom(ShapeStyle source)
	{
		// Each reference is copied field by field into a fresh struct value.
		this.effectRef = new ShapeStyle.StyleReference(source.effectRef);
		this.fillRef = new ShapeStyle.StyleReference(source.fillRef);
		this.fontRef = new ShapeStyle.StyleReference(source.fontRef);
		this.lineRef = new ShapeStyle.StyleReference(source.lineRef);
	}

	internal bool TryGetColor(PropertyBag.XlsColorRole role, out ColorValue result, ColorContext colors)
	{
		// Only the fill and line colour ids resolve; any other role gets an empty ColorValue and
		// false.
		PropertyBag.LinePropertyId id = role.ColorId;
		if (id == PropertyBag.LinePropertyId.Id0181)
		{
			return this.fillRef.TryGetColor(out result, colors);
		}
		if (id == PropertyBag.LinePropertyId.Id01C0)
		{
			return this.lineRef.TryGetColor(out result, colors);
		}
		ColorValue empty = new ColorValue(default(ColorValue.LineFormatType));
		result = empty;
		return false;
	}

	internal ColorValue GetColor(PropertyBag.XlsColorRole role, ColorContext colors)
	{
		ColorValue result;
		// Ignores the success flag and returns whatever fallback TryGetColor produced.
		this.TryGetColor(role, out result, colors);
		return result;
	}

	internal void ReadStyle(ElementReader reader)
	{
		ShapeStyle.StyleReadContext context = new ShapeStyle.StyleReadContext();
		context.style = this;
		context.reader = reader;
		context.reader.SkipAttributes();
		// Theme state is fetched once so the fill and line index bounds come from the workbook's
		// current theme.
		context.colors = context.reader.Context.Workbook.GetThemeState();
		context.reader.ReadChildren(NameScope.DrawingNamespace, new ReaderCallback(context.OnElement));
	}

	internal void WriteStyle(ElementWriter2 writer)
	{
		writer.WriteStartNsElement("xdr", "style");
		// Written in the order line, fill, effect, font.
		this.lineRef.WriteReference(writer, "lnRef", false);
		this.fillRef.WriteReference(writer, "fillRef", false);
		this.effectRef.WriteReference(writer, "effectRef", false);
		this.fontRef.WriteReference(writer, "fontRef", true);
		writer.CloseElement();
	}

	internal void SetDefaults()
	{
		// Defaults: line idx 2 with Accent1 shaded by 0.5, fill idx 1 and effect idx 0 with
		// Accent1, and the Minor theme font with Background1.
		ColorValue.ColorBuilder builder = new ColorValue.ColorBuilder(ColorSchemeIndex.Accent1);
		builder.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.Shade, 0.5f));
		this.lineRef.SetIndexAndColor(2, builder.Build());
		this.fillRef.SetIndexAndColor(1, new ColorValue(ColorSchemeIndex.Accent1));
		this.effectRef.SetIndexAndColor(0, new ColorValue(ColorSchemeIndex.Accent1));
		this.fontRef.SetThemeFontAndColor(ThemeFont.Minor, new ColorValue(ColorSchemeIndex.Background1));
	}

	internal void ApplyStyle(PropertyBag.GradientStopOps properties)
	{
		ColorValue color;
		// Without a style colour, the colour already in the property bag is kept, written back,
		// and passed to the fill style.
		if (!this.TryGetColor(PropertyBag.XlsColorRole.Fill, out color, properties.GetWorkbook().GetThemeState()))
		{
			ColorValue fallback = properties.GetColorValue(properties.GetWorkbook(), PropertyBag.XlsColorRole.Fill);
			color = fallback;
		}
		properties.SetColor(properties.GetWorkbook(), PropertyBag.XlsColorRole.Fill, color, null);
		FillFormat2 fill = this.GetFillStyle(properties.GetWorkbook().GetThemeState());
		fill.ApplyFill(properties, color);
	}

	internal FillFormat2 GetFillStyle(ColorContext colors)
	{
		int num = this.fillRef.GetIndex();
		FillFormat2 result;
		// idx 3 maps to fill style [2], idx 1002 to background fill [1], and 0, 1000 or a negative
		// index to defaultFill.
		if (num > 0)
		{
			if (num < 1000)
			{
				int index = num - 1;
				FillFormat2 fill = colors.GetFillStyles()[index];
				result = fill;
				return result;
			}
			if (num > 1000)
			{
				int index = num - 1001;
				FillFormat2 fill = colors.GetBackgroundFillStyles()[index];
				result = fill;
				return result;
			}
		}
		result = ShapeStyle.defaultFill;
		return result;
	}

	internal void ApplyFillStyle(ColorContext colors, FillFormat2 target)
	{
		target.CopyFrom(this.GetFillStyle(colors), this.fillRef.GetColor());
	}

	internal LineFormat2 GetLineStyle(ColorContext colors)
	{
		LineFormat2 result;
		// Any non-zero index, including values above 1000, is used as a 1-based position in the
		// line style list.
		if (this.lineRef.GetIndex() != 0)
		{
			LineFormat2 line = colors.GetLineStyles()[this.lineRef.GetIndex() - 1];
			result = line;
		}
		else
		{
			result = ShapeStyle.defaultLine;
		}
		return result;
	}

	internal void ApplyLineStyle(ColorContext colors, LineFormat2 target)
	{
		target.CopyFromCore(this.GetLineStyle(colors), this.lineRef.GetColor());
	}

	private sealed class StyleReadContext
	{
		public ElementReader reader;

		public ColorContext colors;

		public ShapeStyle style;

		internal void OnElement()
		{
			string elementName = this.reader.GetLocalName();
			if (!(elementName == "lnRef"))
			{
				if (!(elementName == "fillRef"))
				{
					if (!(elementName == "effectRef"))
					{
						if (!(elementName == "fontRef"))
						{
							this.reader.SkipElement();
							return;
						}
						// Font and effect indexes are bounded only by int.MaxValue; fill and line
						// indexes are bounded by the theme's list counts. Only font and line pass
						// true for the colour option.
						this.style.fontRef.ReadReference(this.reader, 2147483647, 2147483647, false, true, true);
						return;
					}
					else
					{
						this.style.effectRef.ReadReference(this.reader, 2147483647, 2147483647, false, false, false);
					}
				}
				else
				{
					this.style.fillRef.ReadReference(this.reader, this.colors.GetFillStyles().Count, this.colors.GetBackgroundFillStyles().Count, true, false, false);
				}
				return;
			}
			this.style.lineRef.ReadReference(this.reader, this.colors.GetLineStyles().Count, 2147483647, false, false, true);
		}
	}

	/// <summary>
	/// One shared instance is returned to every style whose fill reference has no usable index;
	/// defaultLine is shared in the same way.
	/// </summary>
	private static FillFormat2 defaultFill = new FillFormat2();

	private static LineFormat2 defaultLine = new LineFormat2();
}
