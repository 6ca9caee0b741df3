namespace SpreadsheetGear
{
    /// <summary>
    /// A colour held either as a packed ARGB value or as a named known colour; default(Color) is
    /// the empty colour. A known colour keeps its name, so it is not equal to an unnamed colour
    /// with the same ARGB value, and a system known colour reads its ARGB value from the current
    /// system settings each time.
    /// </summary>
    public struct Color
    {
        /// <summary>
        /// The named colours. A system colour (WindowText, Window, ButtonFace ...) has no fixed
        /// ARGB value.
        /// </summary>
        public enum KnownColor
        {
            ButtonFace,
            WindowText,
            Menu,
            Highlight,
            HighlightText,
            ActiveCaptionText,
            ActiveCaption,
            ButtonHighlight,
            ButtonShadow,
            ControlText,
            GrayText,
            InactiveCaption,
            InactiveCaptionText,
            Info,
            InfoText,
            MenuText,
            ScrollBar,
            Window,
            WindowFrame,
            ControlLight,
            Gray,
            Control,
            ControlDark,
            ControlLightLight,
            Transparent,
            Black,
            Blue,
            Brown,
            Cyan,
            DarkGray,
            Lime,
            LightGray,
            Green,
            Orange,
            Magenta,
            White,
            Yellow,
            Red,
            Purple,
        }

        private const byte ArgbState = 1;
        private const byte KnownColorState = 2;

        private readonly int argb;
        private readonly KnownColor knownColor;
        private readonly byte state;

        private Color(int argb, KnownColor knownColor, byte state)
        {
            this.argb = argb;
            this.knownColor = knownColor;
            this.state = state;
        }

        public static Color FromArgb(int argb)
        {
            return new Color(argb, default(KnownColor), ArgbState);
        }

        internal static Color FromArgb(uint argb)
        {
            return FromArgb(unchecked((int)argb));
        }

        public static Color FromArgb(int red, int green, int blue)
        {
            return FromArgb(255, red, green, blue);
        }

        /// <summary>
        /// Each component keeps its low eight bits.
        /// </summary>
        public static Color FromArgb(int alpha, int red, int green, int blue)
        {
            return FromArgb((byte)alpha << 24 | (byte)red << 16 | (byte)green << 8 | (byte)blue);
        }

        public static Color FromArgb(int alpha, Color baseColor)
        {
            return FromArgb(alpha, baseColor.R, baseColor.G, baseColor.B);
        }

        public static Color FromKnownColor(KnownColor color)
        {
            return new Color(0, color, KnownColorState);
        }

        public byte A
        {
            get { return (byte)(ToArgb() >> 24); }
        }

        public byte R
        {
            get { return (byte)(ToArgb() >> 16); }
        }

        public byte G
        {
            get { return (byte)(ToArgb() >> 8); }
        }

        public byte B
        {
            get { return (byte)ToArgb(); }
        }

        public bool IsEmpty
        {
            get { return state == 0; }
        }

        /// <summary>
        /// True for the empty colour and for any colour whose alpha is zero.
        /// </summary>
        internal bool IsEmptyOrTransparent
        {
            get { return IsEmpty || A == 0; }
        }

        public bool IsKnownColor
        {
            get { return state == KnownColorState; }
        }

        public bool IsSystemColor
        {
            get { return IsKnownColor && SpreadsheetGear.Drawing.Color.GetDrawingColor(knownColor).IsSystemColor; }
        }

        internal KnownColor KnownColorValue
        {
            get { return knownColor; }
        }

        /// <summary>
        /// A known colour takes its value from System.Drawing, which reads a system colour from
        /// the current system settings. The empty colour gives 0.
        /// </summary>
        public int ToArgb()
        {
            if (IsKnownColor)
                return SpreadsheetGear.Drawing.Color.GetDrawingColor(knownColor).ToArgb();
            return argb;
        }

        /// <summary>
        /// Weighted ("redmean") squared RGB distance, as ThemeColorPalette.ColorDistance; alpha is
        /// ignored and the result only serves to compare distances.
        /// </summary>
        internal int Distance(Color other)
        {
            int redMean = R + other.R >> 1;
            int red = R - other.R;
            int green = G - other.G;
            int blue = B - other.B;
            return ((512 + redMean) * red * red >> 8) + 4 * green * green + ((767 - redMean) * blue * blue >> 8);
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.state == right.state && left.argb == right.argb && left.knownColor == right.knownColor;
        }

        public static bool operator !=(Color left, Color right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && this == (Color)obj;
        }

        public override int GetHashCode()
        {
            return argb ^ (int)knownColor << 8 ^ state;
        }
    }
}
