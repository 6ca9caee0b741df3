namespace SpreadsheetGear
{
    /// <summary>
    /// The empty colour and named colours with fixed ARGB values.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// This is default(Color), not a known colour, so it is distinct from Transparent.
        /// </summary>
        public static Color Empty
        {
            get { return default(Color); }
        }

        /// <summary>
        /// Each getter calls FromKnownColor on every access rather than returning a stored field.
        /// </summary>
        public static Color Transparent
        {
            get { return Color.FromKnownColor(Color.KnownColor.Transparent); }
        }

        public static Color Black
        {
            get { return Color.FromKnownColor(Color.KnownColor.Black); }
        }

        public static Color White
        {
            get { return Color.FromKnownColor(Color.KnownColor.White); }
        }

        public static Color Red
        {
            get { return Color.FromKnownColor(Color.KnownColor.Red); }
        }

        /// <summary>
        /// Green and Lime are separate known colours; do not swap one for the other.
        /// </summary>
        public static Color Green
        {
            get { return Color.FromKnownColor(Color.KnownColor.Green); }
        }

        public static Color Blue
        {
            get { return Color.FromKnownColor(Color.KnownColor.Blue); }
        }

        public static Color Yellow
        {
            get { return Color.FromKnownColor(Color.KnownColor.Yellow); }
        }

        public static Color Magenta
        {
            get { return Color.FromKnownColor(Color.KnownColor.Magenta); }
        }

        public static Color Cyan
        {
            get { return Color.FromKnownColor(Color.KnownColor.Cyan); }
        }

        public static Color Lime
        {
            get { return Color.FromKnownColor(Color.KnownColor.Lime); }
        }
    }
}
