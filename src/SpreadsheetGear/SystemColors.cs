namespace SpreadsheetGear
{
    /// <summary>
    /// Colours that follow the system settings: each Windows system colour is a known colour whose
    /// ARGB value is read from System.Drawing at the time it is used. The chart entries are the
    /// default chart colours of the workbook palette.
    /// </summary>
    public static class SystemColors
    {
        public static Color WindowText
        {
            get { return Color.FromKnownColor(Color.KnownColor.WindowText); }
        }

        public static Color Window
        {
            get { return Color.FromKnownColor(Color.KnownColor.Window); }
        }

        public static Color ButtonFace
        {
            get { return Color.FromKnownColor(Color.KnownColor.ButtonFace); }
        }

        public static Color Control
        {
            get { return Color.FromKnownColor(Color.KnownColor.Control); }
        }

        /// <summary>
        /// Tooltip background (the system Info colour).
        /// </summary>
        public static Color InfoBG
        {
            get { return Color.FromKnownColor(Color.KnownColor.Info); }
        }

        /// <summary>
        /// Tooltip text (the system InfoText colour).
        /// </summary>
        public static Color InfoFG
        {
            get { return Color.FromKnownColor(Color.KnownColor.InfoText); }
        }

        /// <summary>
        /// Default chart foreground: the window text colour.
        /// </summary>
        public static Color ChartBorderLine
        {
            get { return Color.FromKnownColor(Color.KnownColor.WindowText); }
        }

        /// <summary>
        /// Default chart background: the window colour.
        /// </summary>
        public static Color ChartBackground
        {
            get { return Color.FromKnownColor(Color.KnownColor.Window); }
        }

        /// <summary>
        /// Automatic chart line colour: black, not a system colour.
        /// </summary>
        public static Color ChartBorderLineAuto
        {
            get { return Color.FromArgb(0, 0, 0); }
        }
    }
}
