using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using SpreadsheetGear;
using SpreadsheetGear.Themes;

/// <summary>
/// The theme of a workbook, read from and written to the theme part: the twelve colours of the
/// colour scheme, the major and minor fonts of the font scheme, and the fill, line and
/// background fill styles of the format scheme.
/// </summary>
internal sealed class ColorContext : ITheme
{
    /// <summary>
    /// The position of each name is its ColorSchemeIndex: reading casts the slot to the enum and
    /// GetColor casts back. Reordering breaks both, and also the element order in the written
    /// scheme.
    /// </summary>
    private static readonly string[] SlotNames = new string[]
    {
        "dk1", "lt1", "dk2", "lt2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink"
    };

    /// <summary>
    /// The index into majorFont and minorFont. GetFontName relies on latin being 0.
    /// </summary>
    private static readonly string[] FontScripts = new string[] { "latin", "ea", "cs" };

    private string name = "";

    private string colorSchemeName = "";

    /// <summary>
    /// A slot stays null when its element is absent. It is then written as an empty element and
    /// returned as null by GetColor.
    /// </summary>
    private readonly ColorValue[] colors = new ColorValue[12];

    private string fontSchemeName = "";

    // The typefaces of the latin, ea and cs scripts of the major and minor fonts.
    private readonly string[] majorFont = new string[] { "", "", "" };

    private readonly string[] minorFont = new string[] { "", "", "" };

    private string formatSchemeName = "";

    private readonly List<FillFormat2> fillStyles = new List<FillFormat2>();

    private readonly List<LineFormat2> lineStyles = new List<LineFormat2>();

    private readonly List<FillFormat2> backgroundFillStyles = new List<FillFormat2>();

    /// <summary>
    /// The theme of a workbook that has no theme part: the standard colour and font schemes, with
    /// plain fills and lines of three widths in the format scheme.
    /// </summary>
    private static readonly string DefaultThemeXml =
        "<a:theme xmlns:a=\"" + NameScope.DrawingMainNamespace + "\" name=\"Office Theme\"><a:themeElements>" +
        "<a:clrScheme name=\"Office\"><a:dk1><a:sysClr val=\"windowText\" lastClr=\"000000\"/></a:dk1>" +
        "<a:lt1><a:sysClr val=\"window\" lastClr=\"FFFFFF\"/></a:lt1><a:dk2><a:srgbClr val=\"1F497D\"/></a:dk2>" +
        "<a:lt2><a:srgbClr val=\"EEECE1\"/></a:lt2><a:accent1><a:srgbClr val=\"4F81BD\"/></a:accent1>" +
        "<a:accent2><a:srgbClr val=\"C0504D\"/></a:accent2><a:accent3><a:srgbClr val=\"9BBB59\"/></a:accent3>" +
        "<a:accent4><a:srgbClr val=\"8064A2\"/></a:accent4><a:accent5><a:srgbClr val=\"4BACC6\"/></a:accent5>" +
        "<a:accent6><a:srgbClr val=\"F79646\"/></a:accent6><a:hlink><a:srgbClr val=\"0000FF\"/></a:hlink>" +
        "<a:folHlink><a:srgbClr val=\"800080\"/></a:folHlink></a:clrScheme>" +
        "<a:fontScheme name=\"Office\"><a:majorFont><a:latin typeface=\"Cambria\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont>" +
        "<a:minorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme>" +
        "<a:fmtScheme name=\"Office\"><a:fillStyleLst><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>" +
        "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:fillStyleLst>" +
        "<a:lnStyleLst><a:ln w=\"9525\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln>" +
        "<a:ln w=\"25400\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln>" +
        "<a:ln w=\"38100\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln></a:lnStyleLst>" +
        "<a:bgFillStyleLst><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>" +
        "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:bgFillStyleLst></a:fmtScheme></a:themeElements></a:theme>";

    /// <summary>
    /// The default theme goes through the same parser as a saved theme part, so both produce the
    /// same structures.
    /// </summary>
    internal static ColorContext CreateDefault(Workbook2 workbook)
    {
        using (ElementReader reader = NameScope.CreatePartReader(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(DefaultThemeXml)), workbook))
        {
            return ReadTheme(reader);
        }
    }

    /// <summary>
    /// Reads the theme part the reader is at.
    /// </summary>
    internal static ColorContext ReadTheme(ElementReader reader)
    {
        ColorContext theme = new ColorContext();
        // The name is taken from the root before its children are read. A missing attribute
        // becomes "".
        reader.MoveToRootElement();
        theme.name = reader.GetReader().GetAttribute("name") ?? "";
        reader.ReadRootElement("theme", NameScope.DrawingMainNamespace, delegate
        {
            // Only themeElements is kept. Other children of the theme are skipped and are not
            // written back.
            if (reader.GetLocalName() == "themeElements")
            {
                reader.ReadChildren(delegate { theme.ReadThemeElement(reader); });
            }
            else
            {
                reader.SkipElement();
            }
        });
        return theme;
    }

    private void ReadThemeElement(ElementReader reader)
    {
        switch (reader.GetLocalName())
        {
            case "clrScheme":
                colorSchemeName = reader.GetReader().GetAttribute("name") ?? "";
                reader.ReadChildren(delegate
                {
                    // Unknown children are skipped. If a slot element appears twice, the later one
                    // wins.
                    int slot = Array.IndexOf(SlotNames, reader.GetLocalName());
                    if (slot >= 0)
                    {
                        colors[slot] = reader.ReadColorScheme((ColorSchemeIndex)slot);
                    }
                    else
                    {
                        reader.SkipElement();
                    }
                });
                break;
            case "fontScheme":
                fontSchemeName = reader.GetReader().GetAttribute("name") ?? "";
                reader.ReadChildren(delegate
                {
                    string element = reader.GetLocalName();
                    if (element == "majorFont")
                    {
                        ReadFont(reader, majorFont);
                    }
                    else if (element == "minorFont")
                    {
                        ReadFont(reader, minorFont);
                    }
                    else
                    {
                        reader.SkipElement();
                    }
                });
                break;
            case "fmtScheme":
                formatSchemeName = reader.GetReader().GetAttribute("name") ?? "";
                reader.ReadChildren(delegate
                {
                    switch (reader.GetLocalName())
                    {
                        case "fillStyleLst":
                            ReadFills(reader, fillStyles);
                            break;
                        case "bgFillStyleLst":
                            ReadFills(reader, backgroundFillStyles);
                            break;
                        case "lnStyleLst":
                            reader.ReadChildren(delegate
                            {
                                if (reader.GetLocalName() == "ln")
                                {
                                    LineFormat2 line = new LineFormat2();
                                    line.Read(reader, false);
                                    lineStyles.Add(line);
                                }
                                else
                                {
                                    reader.SkipElement();
                                }
                            });
                            break;
                        default:
                            reader.SkipElement();
                            break;
                    }
                });
                break;
            default:
                reader.SkipElement();
                break;
        }
    }

    private static void ReadFont(ElementReader reader, string[] font)
    {
        reader.ReadChildren(delegate
        {
            int script = Array.IndexOf(FontScripts, reader.GetLocalName());
            if (script >= 0)
            {
                // A script without a typeface attribute becomes "", the same value the default
                // theme uses.
                font[script] = reader.GetReader().GetAttribute("typeface") ?? "";
            }
            // Skipped for every child, matched or not, because reading an attribute does not move
            // past the element.
            reader.SkipElement();
        });
    }

    private static void ReadFills(ElementReader reader, List<FillFormat2> fills)
    {
        reader.ReadChildren(delegate
        {
            // Every child of a fill list is read as a fill. There is no skip path, so ReadFill
            // must consume any element it meets.
            FillFormat2 fill = new FillFormat2();
            fill.ReadFill(reader);
            fills.Add(fill);
        });
    }

    /// <summary>
    /// Writes the theme part. The effect styles are not kept, so each format scheme is written
    /// with as many empty effect styles as it has fill styles.
    /// </summary>
    internal void WriteTheme(ElementWriter2 writer)
    {
        XmlWriter xml = writer.Writer();
        // Children are written in the order DrawingML requires: clrScheme, fontScheme, fmtScheme.
        // Inside the format scheme the order is fills, lines, effects, background fills.
        xml.WriteStartElement("a", "theme", NameScope.DrawingMainNamespace);
        xml.WriteAttributeString("name", name);
        // A null namespace with prefix "a" takes the namespace bound to "a" on the root element.
        xml.WriteStartElement("a", "themeElements", null);

        xml.WriteStartElement("a", "clrScheme", null);
        xml.WriteAttributeString("name", colorSchemeName);
        for (int slot = 0; slot < SlotNames.Length; slot++)
        {
            xml.WriteStartElement("a", SlotNames[slot], null);
            if (colors[slot] != null)
            {
                colors[slot].Write(xml);
            }
            xml.WriteEndElement();
        }
        xml.WriteEndElement();

        xml.WriteStartElement("a", "fontScheme", null);
        xml.WriteAttributeString("name", fontSchemeName);
        WriteFont(xml, "majorFont", majorFont);
        WriteFont(xml, "minorFont", minorFont);
        xml.WriteEndElement();

        xml.WriteStartElement("a", "fmtScheme", null);
        xml.WriteAttributeString("name", formatSchemeName);
        xml.WriteStartElement("a", "fillStyleLst", null);
        foreach (FillFormat2 fill in fillStyles)
        {
            fill.WriteFill(writer);
        }
        xml.WriteEndElement();
        xml.WriteStartElement("a", "lnStyleLst", null);
        foreach (LineFormat2 line in lineStyles)
        {
            line.Write(writer, false);
        }
        xml.WriteEndElement();
        xml.WriteStartElement("a", "effectStyleLst", null);
        // One effect style per fill style, never fewer than one. Three fills give three; no fills
        // still give one.
        for (int i = 0; i < Math.Max(fillStyles.Count, 1); i++)
        {
            xml.WriteStartElement("a", "effectStyle", null);
            xml.WriteStartElement("a", "effectLst", null);
            xml.WriteEndElement();
            xml.WriteEndElement();
        }
        xml.WriteEndElement();
        xml.WriteStartElement("a", "bgFillStyleLst", null);
        foreach (FillFormat2 fill in backgroundFillStyles)
        {
            fill.WriteFill(writer);
        }
        xml.WriteEndElement();
        xml.WriteEndElement();

        xml.WriteEndElement();
        xml.WriteEndElement();
    }

    private static void WriteFont(XmlWriter xml, string element, string[] font)
    {
        xml.WriteStartElement("a", element, null);
        for (int script = 0; script < FontScripts.Length; script++)
        {
            xml.WriteStartElement("a", FontScripts[script], null);
            // An empty typeface is written as typeface="", which reads back as "".
            xml.WriteAttributeString("typeface", font[script]);
            xml.WriteEndElement();
        }
        xml.WriteEndElement();
    }

    /// <summary>
    /// The latin typeface of the major or minor font.
    /// </summary>
    internal string GetFontName(ThemeFont font)
    {
        switch (font)
        {
            case ThemeFont.Major:
                return majorFont[0];
            case ThemeFont.Minor:
                return minorFont[0];
            default:
                // ThemeFont.None and any other value give null, not "".
                return null;
        }
    }

    internal ColorValue GetColor(ColorSchemeIndex index)
    {
        // There is no range check. An index past the twelve slots throws IndexOutOfRangeException.
        return colors[(int)index];
    }

    internal List<FillFormat2> GetFillStyles()
    {
        // The live list is returned, and changes made through it are what WriteTheme writes.
        return fillStyles;
    }

    internal List<FillFormat2> GetBackgroundFillStyles()
    {
        return backgroundFillStyles;
    }

    internal List<LineFormat2> GetLineStyles()
    {
        return lineStyles;
    }

    /// <summary>
    /// The theme font of a scheme attribute: "major", "minor" or anything else for none.
    /// </summary>
    internal static ThemeFont ParseThemeFont(string text)
    {
        switch (text)
        {
            case "major":
                return ThemeFont.Major;
            case "minor":
                return ThemeFont.Minor;
            default:
                return ThemeFont.None;
        }
    }

    internal static string ThemeFontText(ThemeFont font)
    {
        switch (font)
        {
            case ThemeFont.Major:
                return "major";
            case ThemeFont.Minor:
                return "minor";
            default:
                // Every value other than Major and Minor is written as "none", which
                // ParseThemeFont reads back as None.
                return "none";
        }
    }

    /// <summary>
    /// Converts between the theme index of cell colours, which starts with the light colours
    /// (0 Background1, 1 Text1, 2 Background2, 3 Text2), and the scheme order; the same swap
    /// works both ways.
    /// </summary>
    internal static void SwapDarkLight(ref ColorSchemeIndex index)
    {
        // The other indices, such as the accents, pass through unchanged. Applying the swap twice
        // returns the starting index.
        switch (index)
        {
            case ColorSchemeIndex.Text1:
                index = ColorSchemeIndex.Background1;
                break;
            case ColorSchemeIndex.Background1:
                index = ColorSchemeIndex.Text1;
                break;
            case ColorSchemeIndex.Text2:
                index = ColorSchemeIndex.Background2;
                break;
            case ColorSchemeIndex.Background2:
                index = ColorSchemeIndex.Text2;
                break;
        }
    }

    /// <summary>
    /// One colour of the colour scheme: an RGB value, or a system colour with the RGB value it
    /// had when saved.
    /// </summary>
    internal sealed class ColorValue
    {
        private readonly Color rgb;

        private readonly ColorSchemeIndex index;

        private readonly bool isSystem;

        internal ColorValue(Color systemColor, ColorSchemeIndex index)
        {
            rgb = systemColor;
            this.index = index;
            // Only this constructor marks the colour as a system colour, so only it writes sysClr.
            isSystem = true;
        }

        internal ColorValue(string rgbText, ColorSchemeIndex index)
        {
            // Six hex digits get an opaque alpha: "C0504D" gives 0xFFC0504D. Non-hex text throws
            // FormatException, and more than eight digits throw OverflowException.
            rgb = Color.FromArgb(unchecked((int)(0xFF000000u | uint.Parse(rgbText, NumberStyles.HexNumber, CultureInfo.InvariantCulture))));
            this.index = index;
        }

        internal Color RGB
        {
            get { return rgb; }
        }

        internal void Write(XmlWriter xml)
        {
            // The alpha is masked off and the value padded to six digits, so pure blue is written
            // as "0000FF".
            string value = (rgb.ToArgb() & 0xFFFFFF).ToString("X6", CultureInfo.InvariantCulture);
            if (isSystem)
            {
                xml.WriteStartElement("a", "sysClr", null);
                // Every system colour that does not equal SystemColors.Window is written as
                // windowText.
                xml.WriteAttributeString("val", rgb == SystemColors.Window ? "window" : "windowText");
                xml.WriteAttributeString("lastClr", value);
            }
            else
            {
                xml.WriteStartElement("a", "srgbClr", null);
                xml.WriteAttributeString("val", value);
            }
            xml.WriteEndElement();
        }
    }
}
