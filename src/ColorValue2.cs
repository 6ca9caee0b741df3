using System;
using System.Globalization;
using SpreadsheetGear;
using SpreadsheetGear.Themes;

/// <summary>
/// The colour of a cell format: automatic, a palette index, an RGB value or a theme colour
/// with a tint. Palette index 64 is the automatic foreground (window text), 65 the automatic
/// background (window) and 82 no colour. Tints are stored from -32768 to 32767 for -1.0 to 1.0.
/// </summary>
internal struct ColorValue2
{
    internal static readonly ColorValue2 Automatic = new ColorValue2(ColorKind.Automatic, 0, 0);

    /// <summary>
    /// No colour set.
    /// </summary>
    internal static readonly ColorValue2 Empty = new ColorValue2(ColorKind.Unset, 0, 0);

    private const int ForegroundIndex = 64;

    private const int BackgroundIndex = 65;

    private const int NoneIndex = 82;

    private ColorKind kind;

    // The palette index, the ARGB value or the theme colour, by kind.
    private int value;

    private int tint;

    private ColorValue2(ColorKind kind, int value, int tint)
    {
        this.kind = kind;
        this.value = value;
        this.tint = tint;
    }

    internal static ColorValue2 FromIndex(int index)
    {
        return new ColorValue2(ColorKind.Indexed, index, 0);
    }

    internal static ColorValue2 FromRgb(int red, int green, int blue)
    {
        return new ColorValue2(ColorKind.Rgb, Color.FromArgb(red, green, blue).ToArgb(), 0);
    }

    /// <summary>
    /// An empty colour gives Automatic when allowAutomatic is set, else Empty.
    /// </summary>
    internal static ColorValue2 FromColor(Color color, bool allowAutomatic)
    {
        if (color.IsEmpty)
        {
            return allowAutomatic ? Automatic : Empty;
        }
        return new ColorValue2(ColorKind.Rgb, color.ToArgb(), 0);
    }

    internal static ColorValue2 FromColor(Color color)
    {
        return FromColor(color, true);
    }

    /// <summary>
    /// The colour a cell takes for a public colour: empty, or the system colour that automatic
    /// stands for (window text in the foreground, window in the background), gives Automatic.
    /// </summary>
    internal static ColorValue2 FromCellColor(Color color, bool isForeground)
    {
        if (color.IsEmpty || (color.IsSystemColor && color == (isForeground ? SystemColors.WindowText : SystemColors.Window)))
        {
            return Automatic;
        }
        return new ColorValue2(ColorKind.Rgb, color.ToArgb(), 0);
    }

    /// <summary>
    /// The colour of a public colour index (palette index less 8; -1 automatic, -2 none),
    /// with automatic as the foreground index.
    /// </summary>
    internal static ColorValue2 FromColorIndex(int colorIndex)
    {
        return FromIndex(CodeMapper.ToBiasedDefaultCode(colorIndex));
    }

    /// <summary>
    /// Like FromColorIndex, with automatic as the background index.
    /// </summary>
    internal static ColorValue2 FromBackgroundColorIndex(int colorIndex)
    {
        return FromIndex(CodeMapper.ToBiasedCode(colorIndex));
    }

    internal static ColorValue2 FromTheme(ColorSchemeIndex theme, int tint)
    {
        return new ColorValue2(ColorKind.Theme, (int)theme, tint);
    }

    internal static ColorValue2 FromThemeIndex(ColorSchemeIndex theme)
    {
        return FromTheme(theme, 0);
    }

    /// <summary>
    /// The RGB colour of an ARGB hex text such as "FF336699".
    /// </summary>
    internal static ColorValue2 FromRgbText(string text)
    {
        return new ColorValue2(ColorKind.Rgb, ParseRgb(text).ToArgb(), 0);
    }

    internal static Color ParseRgb(string text)
    {
        return Color.FromArgb(unchecked((int)(uint.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture) | 0xFF000000u)));
    }

    /// <summary>
    /// The stored tint of a tint and shade from -1.0 to 1.0.
    /// </summary>
    internal static int ToTintValue(double tintAndShade)
    {
        return (int)Math.Round(tintAndShade * (tintAndShade > 0.0 ? 32767.0 : 32768.0));
    }

    internal static bool AreEqual(ColorValue2 first, ColorValue2 second)
    {
        return first.kind == second.kind && first.value == second.value && first.tint == second.tint;
    }

    internal static bool AreDifferent(ColorValue2 first, ColorValue2 second)
    {
        return !AreEqual(first, second);
    }

    /// <summary>
    /// The colour for a format moved from the source workbook to the target: a palette colour
    /// the two palettes disagree on keeps its look as an RGB colour.
    /// </summary>
    internal static ColorValue2 Translate(ColorValue2 color, Workbook2 target, Workbook2 source)
    {
        if (color.kind == ColorKind.Indexed && target != source && target != null && source != null && color.value >= 8 && color.value < 64)
        {
            Color sourceColor = source.GetPaletteColor(color.value);
            if (sourceColor != target.GetPaletteColor(color.value))
            {
                return new ColorValue2(ColorKind.Rgb, sourceColor.ToArgb(), 0);
            }
        }
        return color;
    }

    internal ColorKind GetKind()
    {
        return kind;
    }

    internal bool HasValue()
    {
        return kind != ColorKind.Unset;
    }

    internal bool IsEmpty()
    {
        return kind == ColorKind.Unset;
    }

    internal bool IsAutomatic()
    {
        return kind == ColorKind.Automatic;
    }

    /// <summary>
    /// True for automatic or the automatic foreground index, the colour a font has by default.
    /// </summary>
    internal bool IsDefaultForeground()
    {
        return kind == ColorKind.Automatic || (kind == ColorKind.Indexed && value == ForegroundIndex);
    }

    internal bool IsRgb()
    {
        return kind == ColorKind.Rgb;
    }

    /// <summary>
    /// True for the palette index that stands for no colour.
    /// </summary>
    internal bool IsNone()
    {
        return kind == ColorKind.Indexed && value == NoneIndex;
    }

    /// <summary>
    /// Turns automatic into the automatic foreground index.
    /// </summary>
    internal void NormalizeAsForeground()
    {
        if (kind == ColorKind.Automatic)
        {
            this = FromIndex(ForegroundIndex);
        }
    }

    /// <summary>
    /// Turns automatic into the automatic background index.
    /// </summary>
    internal void NormalizeAsBackground()
    {
        if (kind == ColorKind.Automatic)
        {
            this = FromIndex(BackgroundIndex);
        }
    }

    /// <summary>
    /// The palette index of an indexed colour.
    /// </summary>
    internal int GetIndex()
    {
        return value;
    }

    internal Color GetRgb()
    {
        return Color.FromArgb(value);
    }

    /// <summary>
    /// The ARGB value as eight hex digits, as XML stores it.
    /// </summary>
    internal string GetRgbText()
    {
        return value.ToString("X8", CultureInfo.InvariantCulture);
    }

    internal ColorSchemeIndex GetThemeIndex()
    {
        return kind == ColorKind.Theme ? (ColorSchemeIndex)value : ColorSchemeIndex.None;
    }

    /// <summary>
    /// The theme colour. With checkKind set a colour that is not a theme colour gives None;
    /// without, the stored value is returned as it is.
    /// </summary>
    internal ColorSchemeIndex GetThemeColor(bool checkKind)
    {
        if (checkKind && kind != ColorKind.Theme)
        {
            return ColorSchemeIndex.None;
        }
        return (ColorSchemeIndex)value;
    }

    internal int GetTint()
    {
        return tint;
    }

    /// <summary>
    /// The tint from -1.0 to 1.0.
    /// </summary>
    internal double GetTintAndShade()
    {
        return tint > 0 ? tint / 32767.0 : tint / 32768.0;
    }

    /// <summary>
    /// The palette index that shows this colour in workbook: automatic is 64 in the foreground
    /// and 65 in the background, and an RGB or theme colour takes the closest palette colour.
    /// </summary>
    internal int ToIndex(Workbook2 workbook, bool isForeground)
    {
        switch (kind)
        {
            case ColorKind.Indexed:
                return value;
            case ColorKind.Rgb:
            case ColorKind.Theme:
                return workbook.FindClosestColorIndex(ToColor(workbook, isForeground));
            default:
                return isForeground ? ForegroundIndex : BackgroundIndex;
        }
    }

    /// <summary>
    /// The public colour index: the palette index less 8, -1 for automatic and -2 for none.
    /// </summary>
    internal int ToColorIndex(Workbook2 workbook, bool isForeground)
    {
        return CodeMapper.ToOffsetCode(ToIndex(workbook, isForeground));
    }

    /// <summary>
    /// The colour this shows in workbook, with the theme colours of its theme.
    /// </summary>
    internal Color ToColor(Workbook2 workbook, bool isForeground)
    {
        switch (kind)
        {
            case ColorKind.Indexed:
                if (value == ForegroundIndex)
                {
                    return SystemColors.WindowText;
                }
                if (value == BackgroundIndex)
                {
                    return SystemColors.Window;
                }
                if (value == NoneIndex)
                {
                    return Colors.Empty;
                }
                return workbook.GetPaletteColor(value);
            case ColorKind.Rgb:
                return Color.FromArgb(value);
            case ColorKind.Theme:
            {
                ColorContext theme = workbook.GetThemeState();
                if (theme == null)
                {
                    return isForeground ? SystemColors.WindowText : SystemColors.Window;
                }
                Color color = theme.GetColor((ColorSchemeIndex)value).RGB;
                if (tint == 0)
                {
                    return color;
                }
                HslColor hsl = new RgbColor(color).ToHsl();
                hsl.Lighten(GetTintAndShade());
                return hsl.ToRgb().ToOpaqueColor();
            }
            default:
                return isForeground ? SystemColors.WindowText : SystemColors.Window;
        }
    }

    /// <summary>
    /// The drawing colour for this colour: a theme colour keeps its slot with the tint as a
    /// lightness change (the reverse of ColorValue.ToStyle), any other colour becomes the RGB
    /// value it shows in workbook.
    /// </summary>
    internal ColorValue ToShapeColor(Workbook2 workbook, bool isForeground)
    {
        if (kind == ColorKind.Theme)
        {
            ColorValue.ColorBuilder builder = new ColorValue.ColorBuilder((ColorSchemeIndex)value);
            builder.SetTintAndShade(GetTintAndShade());
            return builder.Build();
        }
        return new ColorValue(ToColor(workbook, isForeground));
    }

    /// <summary>
    /// Adds this colour to the extension of a BIFF format record as the given property, when
    /// the plain record cannot hold it.
    /// </summary>
    internal void ApplyTo(CellFormat2.BorderSet.ApplyContext context, CellFormat2.BorderEdge property)
    {
        if (NeedsExtension())
        {
            context.AppendOperation(new CellFormat2.BorderSet(property, this));
        }
    }

    internal void ApplyToCells(CellFormat2 format, ref CellFormat2.ApplyState state, int index, CellFormat2.BorderEdge property)
    {
        if (NeedsExtension())
        {
            state.AddGroupOperation(format, index, new CellFormat2.BorderSet(property, this));
        }
    }

    private bool NeedsExtension()
    {
        return kind == ColorKind.Rgb || kind == ColorKind.Theme;
    }

    /// <summary>
    /// The kinds of colour, numbered as the BIFF colour records store them.
    /// </summary>
    internal enum ColorKind : byte
    {
        Automatic = 0,
        Indexed = 1,
        Rgb = 2,
        Theme = 3,
        Unset = 4
    }

    /// <summary>
    /// Conversions of tint amounts.
    /// </summary>
    internal static class Tint
    {
        internal static int FromAmount(double amount)
        {
            return ToTintValue(amount);
        }

        internal static int Clamp(int tint)
        {
            return Math.Max(-32768, Math.Min(32767, tint));
        }
    }
}
