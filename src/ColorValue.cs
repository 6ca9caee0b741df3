using System;
using System.Collections.Generic;
using System.Globalization;
using SpreadsheetGear.Themes;

/// <summary>
/// A DrawingML shape colour: a base colour (RGB or system, theme scheme slot, style placeholder or
/// one of the chart's special colours) followed by a list of colour transforms (lumMod, tint,
/// alpha ...). Instances are immutable; ColorBuilder makes changed copies.
/// </summary>
internal sealed class ColorValue
{
	/// <summary>
	/// The special colours of chart elements: Window and WindowText are the default fill and line
	/// of a chart element, Automatic the line colour the chart chooses, None no colour.
	/// </summary>
	internal enum LineFormatType
	{
		Window,
		WindowText,
		Automatic,
		None
	}

	internal enum ColorSourceType
	{
		Rgb,
		Scheme,
		Placeholder,
		Special
	}

	internal struct ColorTransform
	{
		/// <summary>
		/// The DrawingML colour transforms, in the alphabetical order of their element names.
		/// </summary>
		internal enum ColorTransformKind
		{
			Alpha,
			AlphaMod,
			AlphaOff,
			Blue,
			BlueMod,
			BlueOff,
			Comp,
			Gamma,
			Gray,
			Green,
			GreenMod,
			GreenOff,
			Hue,
			HueMod,
			HueOff,
			Inv,
			InverseGamma,
			Lum,
			LumMod,
			LumOff,
			Red,
			RedMod,
			RedOff,
			Sat,
			SatMod,
			SatOff,
			Shade,
			Tint
		}

		private readonly ColorTransformKind kind;

		private readonly float value;

		internal ColorTransform(ColorTransformKind kind)
			: this(kind, 0f)
		{
		}

		/// <summary>
		/// Percentages are fractions (0.75 for 75%); Hue and HueOff are degrees.
		/// </summary>
		internal ColorTransform(ColorTransformKind kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}

		internal ColorTransformKind Kind
		{
			get { return kind; }
		}

		internal float Value
		{
			get { return value; }
		}

		/// <summary>
		/// Whether the element carries a val attribute.
		/// </summary>
		internal static bool HasValue(ColorTransformKind kind)
		{
			switch (kind)
			{
				case ColorTransformKind.Comp:
				case ColorTransformKind.Gamma:
				case ColorTransformKind.Gray:
				case ColorTransformKind.Inv:
				case ColorTransformKind.InverseGamma:
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Units of one in the file: 60000 for angles, 100000 for percentages.
		/// </summary>
		internal static float FileScale(ColorTransformKind kind)
		{
			if (kind == ColorTransformKind.Hue || kind == ColorTransformKind.HueOff)
			{
				return 60000f;
			}
			return 100000f;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is ColorTransform))
			{
				return false;
			}
			ColorTransform other = (ColorTransform)obj;
			return kind == other.kind && value == other.value;
		}

		public override int GetHashCode()
		{
			return (int)kind ^ value.GetHashCode();
		}
	}

	/// <summary>
	/// Mutable copy of a ColorValue. The default value builds an empty RGB colour.
	/// </summary>
	internal struct ColorBuilder
	{
		private ColorSourceType source;

		private SpreadsheetGear.Color rgb;

		private ColorSchemeIndex scheme;

		private LineFormatType special;

		private List<ColorTransform> transforms;

		internal ColorBuilder(SpreadsheetGear.Color color)
		{
			this = default(ColorBuilder);
			SetRgb(color);
		}

		internal ColorBuilder(ColorSchemeIndex scheme)
		{
			this = default(ColorBuilder);
			SetScheme(scheme);
		}

		internal static ColorBuilder From(ColorValue color)
		{
			ColorBuilder result = default(ColorBuilder);
			result.source = color.source;
			result.rgb = color.rgb;
			result.scheme = color.scheme;
			result.special = color.special;
			result.transforms = new List<ColorTransform>(color.transforms);
			return result;
		}

		internal ColorValue Build()
		{
			ColorTransform[] list = (transforms == null) ? NoTransforms : transforms.ToArray();
			return new ColorValue(source, rgb, scheme, special, list);
		}

		internal void AddTransform(ColorTransform transform)
		{
			if (transforms == null)
			{
				transforms = new List<ColorTransform>();
			}
			transforms.Add(transform);
		}

		/// <summary>
		/// Replaces the value of the first transform of the kind, or adds the transform when there
		/// is none.
		/// </summary>
		internal void SetTransform(ColorTransform.ColorTransformKind kind, float value)
		{
			if (transforms != null)
			{
				for (int i = 0; i < transforms.Count; i++)
				{
					if (transforms[i].Kind == kind)
					{
						transforms[i] = new ColorTransform(kind, value);
						return;
					}
				}
			}
			AddTransform(new ColorTransform(kind, value));
		}

		private void RemoveTransforms(ColorTransform.ColorTransformKind kind)
		{
			if (transforms != null)
			{
				transforms.RemoveAll(t => t.Kind == kind);
			}
		}

		/// <summary>
		/// Transparency 0 is opaque and removes the alpha transform; otherwise the alpha is
		/// 1 - transparency.
		/// </summary>
		internal void SetTransparency(double transparency)
		{
			RemoveTransforms(ColorTransform.ColorTransformKind.Alpha);
			if (transparency != 0.0)
			{
				AddTransform(new ColorTransform(ColorTransform.ColorTransformKind.Alpha, (float)(1.0 - transparency)));
			}
		}

		/// <summary>
		/// Replaces the luminance transforms: a negative amount darkens (lumMod 1 + amount), a
		/// positive one lightens (lumMod 1 - amount, lumOff amount), zero leaves the base colour.
		/// </summary>
		internal void SetTintAndShade(double amount)
		{
			RemoveTransforms(ColorTransform.ColorTransformKind.LumMod);
			RemoveTransforms(ColorTransform.ColorTransformKind.LumOff);
			if (amount < 0.0)
			{
				AddTransform(new ColorTransform(ColorTransform.ColorTransformKind.LumMod, (float)(1.0 + amount)));
			}
			else if (amount > 0.0)
			{
				AddTransform(new ColorTransform(ColorTransform.ColorTransformKind.LumMod, (float)(1.0 - amount)));
				AddTransform(new ColorTransform(ColorTransform.ColorTransformKind.LumOff, (float)amount));
			}
		}

		/// <summary>
		/// Makes the base colour a theme slot; the transforms are kept.
		/// </summary>
		internal void SetScheme(ColorSchemeIndex index)
		{
			source = ColorSourceType.Scheme;
			scheme = index;
			rgb = default(SpreadsheetGear.Color);
		}

		/// <summary>
		/// Makes the base colour the style placeholder (phClr).
		/// </summary>
		internal void SetPlaceholder()
		{
			source = ColorSourceType.Placeholder;
			rgb = default(SpreadsheetGear.Color);
			scheme = default(ColorSchemeIndex);
		}

		/// <summary>
		/// Makes the colour an explicit RGB or system colour; of the transforms only the alpha
		/// (transparency) is kept, so a style's shade or tint does not alter the colour given.
		/// </summary>
		internal void SetRgb(SpreadsheetGear.Color color)
		{
			source = ColorSourceType.Rgb;
			rgb = color;
			scheme = default(ColorSchemeIndex);
			if (transforms != null)
			{
				transforms.RemoveAll(t => t.Kind != ColorTransform.ColorTransformKind.Alpha);
			}
		}
	}

	/// <summary>
	/// Reads and writes the DrawingML colour choice elements (srgbClr, schemeClr, sysClr, prstClr,
	/// hslClr, scrgbClr) with their transform children.
	/// </summary>
	internal static class ColorIo
	{
		private static readonly string[] TransformNames = new string[]
		{
			"alpha", "alphaMod", "alphaOff", "blue", "blueMod", "blueOff", "comp", "gamma", "gray",
			"green", "greenMod", "greenOff", "hue", "hueMod", "hueOff", "inv", "invGamma", "lum",
			"lumMod", "lumOff", "red", "redMod", "redOff", "sat", "satMod", "satOff", "shade", "tint"
		};

		/// <summary>
		/// The schemeClr names in ColorSchemeIndex order; the second row holds the aliases that
		/// name the same slots.
		/// </summary>
		private static readonly string[] SchemeNames = new string[]
		{
			"tx1", "bg1", "tx2", "bg2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink"
		};

		private static readonly string[] SchemeAliases = new string[]
		{
			"dk1", "lt1", "dk2", "lt2"
		};

		private sealed class ColorElementReader
		{
			public ElementReader reader;

			public bool foreground;

			public ColorBuilder builder;

			public bool found;

			internal void OnColorElement()
			{
				string name = reader.GetLocalName();
				switch (name)
				{
					case "srgbClr":
						builder.SetRgb(ParseHex(reader.GetReader().GetAttribute("val"), reader));
						break;
					case "sysClr":
						builder.SetRgb(ReadSystemColor());
						break;
					case "schemeClr":
						ReadSchemeColor();
						break;
					case "prstClr":
						builder.SetRgb(ReadPresetColor());
						break;
					case "hslClr":
						builder.SetRgb(ReadHslColor());
						break;
					case "scrgbClr":
						builder.SetRgb(ReadScRgbColor());
						break;
					default:
						reader.SkipElement();
						return;
				}
				found = true;
				if (!reader.GetReader().IsEmptyElement)
				{
					reader.ReadChildren(new ReaderCallback(OnTransform));
				}
			}

			private void OnTransform()
			{
				int index = Array.IndexOf(TransformNames, reader.GetLocalName());
				if (index < 0)
				{
					reader.SkipElement();
					return;
				}
				ColorTransform.ColorTransformKind kind = (ColorTransform.ColorTransformKind)index;
				float value = 0f;
				if (ColorTransform.HasValue(kind))
				{
					string text = reader.GetReader().GetAttribute("val");
					int raw;
					if (text == null || !int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out raw))
					{
						reader.ReportError();
					}
					else
					{
						value = raw / ColorTransform.FileScale(kind);
					}
				}
				builder.AddTransform(new ColorTransform(kind, value));
				if (!reader.GetReader().IsEmptyElement)
				{
					reader.SkipElement();
				}
			}

			private SpreadsheetGear.Color ReadSystemColor()
			{
				string value = reader.GetReader().GetAttribute("val");
				if (value == "windowText")
				{
					return SpreadsheetGear.SystemColors.WindowText;
				}
				if (value == "window")
				{
					return SpreadsheetGear.SystemColors.Window;
				}
				// Other system colours keep the last value the writing application saw.
				string last = reader.GetReader().GetAttribute("lastClr");
				if (last != null)
				{
					return ParseHex(last, reader);
				}
				return foreground ? SpreadsheetGear.SystemColors.WindowText : SpreadsheetGear.SystemColors.Window;
			}

			private void ReadSchemeColor()
			{
				string value = reader.GetReader().GetAttribute("val");
				if (value == "phClr")
				{
					builder.SetPlaceholder();
					return;
				}
				int index = Array.IndexOf(SchemeNames, value);
				if (index < 0)
				{
					index = Array.IndexOf(SchemeAliases, value);
				}
				if (index < 0)
				{
					reader.ReportError();
					index = foreground ? 0 : 1;
				}
				builder.SetScheme((ColorSchemeIndex)index);
			}

			private SpreadsheetGear.Color ReadPresetColor()
			{
				string value = reader.GetReader().GetAttribute("val") ?? "";
				// The preset names are the CSS colour names, written with dk, lt and med for Dark,
				// Light and Medium.
				string name = value;
				if (name.StartsWith("dk"))
				{
					name = "Dark" + name.Substring(2);
				}
				else if (name.StartsWith("lt"))
				{
					name = "Light" + name.Substring(2);
				}
				else if (name.StartsWith("med"))
				{
					name = "Medium" + name.Substring(3);
				}
				System.Drawing.Color color = System.Drawing.Color.FromName(name);
				if (!color.IsKnownColor)
				{
					reader.ReportError();
					return SpreadsheetGear.Colors.Black;
				}
				return SpreadsheetGear.Color.FromArgb(color.R, color.G, color.B);
			}

			private SpreadsheetGear.Color ReadHslColor()
			{
				double hue = ReadInt("hue") / 60000.0;
				double saturation = ReadInt("sat") / 100000.0;
				double luminance = ReadInt("lum") / 100000.0;
				double r, g, b;
				HslToRgb(hue, saturation, luminance, out r, out g, out b);
				return SpreadsheetGear.Color.FromArgb(ToByte(r), ToByte(g), ToByte(b));
			}

			private SpreadsheetGear.Color ReadScRgbColor()
			{
				// scRGB components are linear; they are gamma-encoded to sRGB.
				double r = Encode(ReadInt("r") / 100000.0);
				double g = Encode(ReadInt("g") / 100000.0);
				double b = Encode(ReadInt("b") / 100000.0);
				return SpreadsheetGear.Color.FromArgb(ToByte(r), ToByte(g), ToByte(b));
			}

			private int ReadInt(string name)
			{
				string text = reader.GetReader().GetAttribute(name);
				int value;
				if (text == null || !int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				{
					reader.ReportError();
					return 0;
				}
				return value;
			}
		}

		/// <summary>
		/// Reads the colour child of the current element. Where the element gives no usable colour
		/// the result is window text for a foreground colour and window otherwise.
		/// </summary>
		internal static ColorValue Read(ElementReader reader, bool foreground)
		{
			ColorElementReader state = new ColorElementReader();
			state.reader = reader;
			state.foreground = foreground;
			reader.ReadChildren(new ReaderCallback(state.OnColorElement));
			if (!state.found)
			{
				reader.ReportError();
				return new ColorValue(foreground ? SpreadsheetGear.SystemColors.WindowText : SpreadsheetGear.SystemColors.Window);
			}
			return state.builder.Build();
		}

		internal static void Write(ColorValue color, ElementWriter2 writer)
		{
			switch (color.source)
			{
				case ColorSourceType.Scheme:
					writer.WriteStartNsElement("a", "schemeClr");
					writer.WriteStringAttribute("val", SchemeNames[(int)color.scheme]);
					break;
				case ColorSourceType.Placeholder:
					writer.WriteStartNsElement("a", "schemeClr");
					writer.WriteStringAttribute("val", "phClr");
					break;
				default:
					SpreadsheetGear.Color rgb = color.GetBaseRgb();
					string hex = string.Format("{0:X6}", rgb.ToArgb() & 0xffffff);
					if (rgb.IsSystemColor && (rgb == SpreadsheetGear.SystemColors.WindowText || rgb == SpreadsheetGear.SystemColors.Window))
					{
						writer.WriteStartNsElement("a", "sysClr");
						writer.WriteStringAttribute("val", (rgb == SpreadsheetGear.SystemColors.WindowText) ? "windowText" : "window");
						writer.WriteStringAttribute("lastClr", hex);
					}
					else
					{
						writer.WriteStartNsElement("a", "srgbClr");
						writer.WriteStringAttribute("val", hex);
						// An empty colour (no colour) is written as a fully transparent one.
						if (rgb.IsEmpty)
						{
							writer.WriteStartNsElement("a", "alpha");
							writer.WriteIntAttribute("val", 0);
							writer.CloseElement();
						}
					}
					break;
			}
			foreach (ColorTransform transform in color.transforms)
			{
				writer.WriteStartNsElement("a", TransformNames[(int)transform.Kind]);
				if (ColorTransform.HasValue(transform.Kind))
				{
					writer.WriteIntAttribute("val", (int)Math.Round(transform.Value * ColorTransform.FileScale(transform.Kind)));
				}
				writer.CloseElement();
			}
			writer.CloseElement();
		}

		private static SpreadsheetGear.Color ParseHex(string text, ElementReader reader)
		{
			int value;
			if (text == null || !int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			{
				reader.ReportError();
				return SpreadsheetGear.Colors.Black;
			}
			return SpreadsheetGear.Color.FromArgb((value >> 16) & 0xff, (value >> 8) & 0xff, value & 0xff);
		}
	}

	private static readonly ColorTransform[] NoTransforms = new ColorTransform[0];

	private const double GammaExponent = 2.3;

	private readonly ColorSourceType source;

	private readonly SpreadsheetGear.Color rgb;

	private readonly ColorSchemeIndex scheme;

	private readonly LineFormatType special;

	private readonly ColorTransform[] transforms;

	/// <summary>
	/// The empty colour.
	/// </summary>
	internal ColorValue()
		: this(ColorSourceType.Rgb, default(SpreadsheetGear.Color), default(ColorSchemeIndex), default(LineFormatType), NoTransforms)
	{
	}

	internal ColorValue(SpreadsheetGear.Color color)
		: this(ColorSourceType.Rgb, color, default(ColorSchemeIndex), default(LineFormatType), NoTransforms)
	{
	}

	/// <summary>
	/// An RGB colour given as 0xRRGGBB.
	/// </summary>
	internal ColorValue(int rgb)
		: this(SpreadsheetGear.Color.FromArgb((rgb >> 16) & 0xff, (rgb >> 8) & 0xff, rgb & 0xff))
	{
	}

	internal ColorValue(ColorSchemeIndex scheme)
		: this(ColorSourceType.Scheme, default(SpreadsheetGear.Color), scheme, default(LineFormatType), NoTransforms)
	{
	}

	internal ColorValue(LineFormatType special)
		: this(ColorSourceType.Special, default(SpreadsheetGear.Color), default(ColorSchemeIndex), special, NoTransforms)
	{
	}

	internal ColorValue(ColorValue source)
		: this(source.source, source.rgb, source.scheme, source.special, source.transforms)
	{
	}

	private ColorValue(ColorSourceType source, SpreadsheetGear.Color rgb, ColorSchemeIndex scheme, LineFormatType special, ColorTransform[] transforms)
	{
		this.source = source;
		this.rgb = rgb;
		this.scheme = scheme;
		this.special = special;
		this.transforms = transforms;
	}

	internal ColorSourceType GetSourceType()
	{
		return source;
	}

	/// <summary>
	/// The theme slot of a scheme colour.
	/// </summary>
	internal ColorSchemeIndex GetSchemeIndex()
	{
		return scheme;
	}

	internal bool HasTransforms()
	{
		return transforms.Length != 0;
	}

	internal int TransformCount()
	{
		return transforms.Length;
	}

	internal ColorTransform.ColorTransformKind TransformKind(int index)
	{
		return transforms[index].Kind;
	}

	internal float TransformValue(int index)
	{
		return transforms[index].Value;
	}

	/// <summary>
	/// 1 - alpha of the last alpha transform; 0 when the colour has none.
	/// </summary>
	internal double GetTransparency()
	{
		for (int i = transforms.Length - 1; i >= 0; i--)
		{
			if (transforms[i].Kind == ColorTransform.ColorTransformKind.Alpha)
			{
				return 1.0 - transforms[i].Value;
			}
		}
		return 0.0;
	}

	internal ColorValue WithTransparency(double transparency)
	{
		ColorBuilder builder = ColorBuilder.From(this);
		builder.SetTransparency(transparency);
		return builder.Build();
	}

	/// <summary>
	/// This colour without its transparency: the colour part that a colour format shows.
	/// </summary>
	internal ColorValue WithoutTransparency()
	{
		return WithTransparency(0.0);
	}

	/// <summary>
	/// The given colour with this colour's transparency, so that setting the colour part keeps the
	/// transparency.
	/// </summary>
	internal ColorValue WithColor(ColorValue color)
	{
		return color.WithTransparency(GetTransparency());
	}

	/// <summary>
	/// The signed lightness change that SetTintAndShade records: lumMod f alone gives f - 1,
	/// lumMod with lumOff gives the offset; anything else gives 0.
	/// </summary>
	internal double GetTintAndShade()
	{
		float? scale = null;
		float? offset = null;
		foreach (ColorTransform transform in transforms)
		{
			if (transform.Kind == ColorTransform.ColorTransformKind.LumMod)
			{
				scale = transform.Value;
			}
			else if (transform.Kind == ColorTransform.ColorTransformKind.LumOff)
			{
				offset = transform.Value;
			}
		}
		if (offset != null)
		{
			return offset.Value;
		}
		if (scale != null)
		{
			return scale.Value - 1.0;
		}
		return 0.0;
	}

	/// <summary>
	/// Puts this colour in place of a style placeholder (phClr): a placeholder becomes the given
	/// colour with this colour's transforms appended. Other colours, and a null argument, give
	/// this colour.
	/// </summary>
	internal ColorValue WithPlaceholder(ColorValue color)
	{
		if (color == null || source != ColorSourceType.Placeholder)
		{
			return this;
		}
		if (transforms.Length == 0)
		{
			return color;
		}
		ColorTransform[] list = new ColorTransform[color.transforms.Length + transforms.Length];
		color.transforms.CopyTo(list, 0);
		transforms.CopyTo(list, color.transforms.Length);
		return new ColorValue(color.source, color.rgb, color.scheme, color.special, list);
	}

	/// <summary>
	/// Whether the two colours have the same base colour, whatever their transforms.
	/// </summary>
	internal bool HasSameBase(ColorValue other)
	{
		return other != null && source == other.source && rgb == other.rgb && scheme == other.scheme && special == other.special;
	}

	internal SpreadsheetGear.Color Resolve(ColorContext context)
	{
		return Resolve(context, null);
	}

	/// <summary>
	/// The colour to draw: the base colour (scheme slots from the theme, a placeholder from basis)
	/// with the transforms applied. A system colour without transforms stays the system colour.
	/// </summary>
	internal SpreadsheetGear.Color Resolve(ColorContext context, ColorValue basis)
	{
		SpreadsheetGear.Color baseColor;
		if (source == ColorSourceType.Placeholder)
		{
			if (basis == null)
			{
				baseColor = SpreadsheetGear.Colors.Black;
			}
			else
			{
				baseColor = basis.Resolve(context, null);
			}
		}
		else if (source == ColorSourceType.Scheme)
		{
			baseColor = context.GetColor(scheme).RGB;
		}
		else
		{
			baseColor = GetBaseRgb();
		}
		if (transforms.Length == 0 || baseColor.IsEmpty)
		{
			return baseColor;
		}
		return ApplyTransforms(baseColor);
	}

	/// <summary>
	/// The cell-format colour for this colour: a theme slot keeps the slot with its lightness
	/// change as the tint, any other colour becomes its resolved RGB value.
	/// </summary>
	internal ColorValue2 ToStyle(ColorContext context)
	{
		float amount;
		if (source == ColorSourceType.Scheme && ThemeColorPalette.TryGetShadeAmount(this, out amount))
		{
			return ColorValue2.FromTheme(scheme, ColorValue2.Tint.Clamp(ColorValue2.Tint.FromAmount(amount)));
		}
		SpreadsheetGear.Color color = Resolve(context);
		if (color.IsEmpty)
		{
			return ColorValue2.Automatic;
		}
		return ColorValue2.FromColor(color);
	}

	private SpreadsheetGear.Color GetBaseRgb()
	{
		if (source != ColorSourceType.Special)
		{
			return rgb;
		}
		switch (special)
		{
			case LineFormatType.Window:
				return SpreadsheetGear.SystemColors.Window;
			case LineFormatType.None:
				return SpreadsheetGear.Colors.Empty;
			default:
				return SpreadsheetGear.SystemColors.WindowText;
		}
	}

	private SpreadsheetGear.Color ApplyTransforms(SpreadsheetGear.Color color)
	{
		double a = color.A / 255.0;
		double r = color.R / 255.0;
		double g = color.G / 255.0;
		double b = color.B / 255.0;
		foreach (ColorTransform transform in transforms)
		{
			double v = transform.Value;
			double h, s, l;
			switch (transform.Kind)
			{
				case ColorTransform.ColorTransformKind.Alpha:
					a = v;
					break;
				case ColorTransform.ColorTransformKind.AlphaMod:
					a *= v;
					break;
				case ColorTransform.ColorTransformKind.AlphaOff:
					a += v;
					break;
				case ColorTransform.ColorTransformKind.Red:
					r = v;
					break;
				case ColorTransform.ColorTransformKind.RedMod:
					r *= v;
					break;
				case ColorTransform.ColorTransformKind.RedOff:
					r += v;
					break;
				case ColorTransform.ColorTransformKind.Green:
					g = v;
					break;
				case ColorTransform.ColorTransformKind.GreenMod:
					g *= v;
					break;
				case ColorTransform.ColorTransformKind.GreenOff:
					g += v;
					break;
				case ColorTransform.ColorTransformKind.Blue:
					b = v;
					break;
				case ColorTransform.ColorTransformKind.BlueMod:
					b *= v;
					break;
				case ColorTransform.ColorTransformKind.BlueOff:
					b += v;
					break;
				case ColorTransform.ColorTransformKind.Gamma:
					r = Encode(r);
					g = Encode(g);
					b = Encode(b);
					break;
				case ColorTransform.ColorTransformKind.InverseGamma:
					r = Decode(r);
					g = Decode(g);
					b = Decode(b);
					break;
				case ColorTransform.ColorTransformKind.Gray:
					r = g = b = 0.3 * r + 0.59 * g + 0.11 * b;
					break;
				case ColorTransform.ColorTransformKind.Inv:
					r = 1.0 - r;
					g = 1.0 - g;
					b = 1.0 - b;
					break;
				case ColorTransform.ColorTransformKind.Shade:
					r *= v;
					g *= v;
					b *= v;
					break;
				case ColorTransform.ColorTransformKind.Tint:
					r = 1.0 - (1.0 - r) * v;
					g = 1.0 - (1.0 - g) * v;
					b = 1.0 - (1.0 - b) * v;
					break;
				default:
					RgbToHsl(r, g, b, out h, out s, out l);
					switch (transform.Kind)
					{
						case ColorTransform.ColorTransformKind.Comp:
							h += 180.0;
							break;
						case ColorTransform.ColorTransformKind.Hue:
							h = v;
							break;
						case ColorTransform.ColorTransformKind.HueMod:
							h *= v;
							break;
						case ColorTransform.ColorTransformKind.HueOff:
							h += v;
							break;
						case ColorTransform.ColorTransformKind.Sat:
							s = v;
							break;
						case ColorTransform.ColorTransformKind.SatMod:
							s *= v;
							break;
						case ColorTransform.ColorTransformKind.SatOff:
							s += v;
							break;
						case ColorTransform.ColorTransformKind.Lum:
							l = v;
							break;
						case ColorTransform.ColorTransformKind.LumMod:
							l *= v;
							break;
						case ColorTransform.ColorTransformKind.LumOff:
							l += v;
							break;
					}
					h %= 360.0;
					if (h < 0.0)
					{
						h += 360.0;
					}
					HslToRgb(h, Clamp(s), Clamp(l), out r, out g, out b);
					break;
			}
			a = Clamp(a);
			r = Clamp(r);
			g = Clamp(g);
			b = Clamp(b);
		}
		return SpreadsheetGear.Color.FromArgb(ToByte(a), ToByte(r), ToByte(g), ToByte(b));
	}

	private static double Clamp(double value)
	{
		if (value < 0.0)
		{
			return 0.0;
		}
		if (value > 1.0)
		{
			return 1.0;
		}
		return value;
	}

	private static int ToByte(double value)
	{
		return (int)Math.Round(Clamp(value) * 255.0);
	}

	private static double Encode(double value)
	{
		return Math.Pow(Clamp(value), 1.0 / GammaExponent);
	}

	private static double Decode(double value)
	{
		return Math.Pow(Clamp(value), GammaExponent);
	}

	private static void RgbToHsl(double r, double g, double b, out double h, out double s, out double l)
	{
		double max = Math.Max(r, Math.Max(g, b));
		double min = Math.Min(r, Math.Min(g, b));
		l = (max + min) / 2.0;
		if (max == min)
		{
			h = 0.0;
			s = 0.0;
			return;
		}
		double d = max - min;
		s = (l > 0.5) ? d / (2.0 - max - min) : d / (max + min);
		if (max == r)
		{
			h = (g - b) / d + ((g < b) ? 6.0 : 0.0);
		}
		else if (max == g)
		{
			h = (b - r) / d + 2.0;
		}
		else
		{
			h = (r - g) / d + 4.0;
		}
		h *= 60.0;
	}

	private static void HslToRgb(double h, double s, double l, out double r, out double g, out double b)
	{
		if (s == 0.0)
		{
			r = g = b = l;
			return;
		}
		double q = (l < 0.5) ? l * (1.0 + s) : l + s - l * s;
		double p = 2.0 * l - q;
		double hk = h / 360.0;
		r = HueToChannel(p, q, hk + 1.0 / 3.0);
		g = HueToChannel(p, q, hk);
		b = HueToChannel(p, q, hk - 1.0 / 3.0);
	}

	private static double HueToChannel(double p, double q, double t)
	{
		if (t < 0.0)
		{
			t += 1.0;
		}
		if (t > 1.0)
		{
			t -= 1.0;
		}
		if (t < 1.0 / 6.0)
		{
			return p + (q - p) * 6.0 * t;
		}
		if (t < 0.5)
		{
			return q;
		}
		if (t < 2.0 / 3.0)
		{
			return p + (q - p) * (2.0 / 3.0 - t) * 6.0;
		}
		return p;
	}

	public override bool Equals(object obj)
	{
		if (this == obj)
		{
			return true;
		}
		ColorValue other = obj as ColorValue;
		if (other == null || !HasSameBase(other) || transforms.Length != other.transforms.Length)
		{
			return false;
		}
		for (int i = 0; i < transforms.Length; i++)
		{
			if (!transforms[i].Equals(other.transforms[i]))
			{
				return false;
			}
		}
		return true;
	}

	public override int GetHashCode()
	{
		int hash = (int)source ^ rgb.GetHashCode() ^ ((int)scheme << 8) ^ ((int)special << 16);
		foreach (ColorTransform transform in transforms)
		{
			hash = hash * 31 + transform.GetHashCode();
		}
		return hash;
	}
}
