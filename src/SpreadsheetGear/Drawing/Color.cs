/*
 * Wraps a SpreadsheetGear color in a value type that converts implicitly to and from both
 * SpreadsheetGear.Color and System.Drawing.Color, so either kind can be passed where this type is
 * expected. The wrapped color is the only state, and all comparisons, hashing and ARGB output go
 * through it. Colors coming from System.Drawing pass through GetSpreadsheetGearColor on the way
 * in, and leave through GetDrawingColor on the way out. In both directions an empty color stays
 * empty, and a named color maps to its counterpart when the switch lists it. Any other color is
 * carried as its ARGB value.
 */
namespace SpreadsheetGear.Drawing
{
	/// <summary>
	/// Holds the state in a single field, so copying the struct copies the wrapped color.
	/// </summary>
	public struct Color
	{
		/// <summary>
		/// Every member reads or compares this field; System.Drawing values are converted into it
		/// before any comparison.
		/// </summary>
		private SpreadsheetGear.Color _color;
		/// <summary>
		/// Builds the wrapped color from one packed ARGB integer; used only by the single-argument
		/// FromArgb.
		/// </summary>
		private Color(int argb) { _color = SpreadsheetGear.Color.FromArgb(argb); }
		/// <summary>
		/// Stores an already converted color as it is; the factories and implicit conversions reach
		/// instances through this constructor.
		/// </summary>
		private Color(SpreadsheetGear.Color color) { _color = color; }
		/// <summary>
		/// Channel bytes and the flags below are forwarded from the wrapped color without any
		/// conversion.
		/// </summary>
		public byte A { get { return _color.A; } }
		public byte R { get { return _color.R; } }
		public byte G { get { return _color.G; } }
		public byte B { get { return _color.B; } }
		public bool IsEmpty { get { return _color.IsEmpty; } }
		public bool IsKnownColor { get { return _color.IsKnownColor; } }
		public bool IsSystemColor { get { return _color.IsSystemColor; } }

		/// <summary>
		/// Each overload compares in SpreadsheetGear terms, so a System.Drawing argument is
		/// converted first by GetSpreadsheetGearColor.
		/// </summary>
		public bool Equals(Color other) { return _color == other._color; }
		public bool Equals(SpreadsheetGear.Color other) { return _color == other; }
		/// <summary>
		/// A named System.Drawing color that the conversion switch lists is compared as the
		/// matching SpreadsheetGear named color; any other is compared by its ARGB value.
		/// </summary>
		public bool Equals(System.Drawing.Color other) { return _color == GetSpreadsheetGearColor(other); }
		/// <summary>
		/// Tries the three accepted color types in turn and unboxes the first match. A null or any
		/// other type fails every check and returns false.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is Color)
				return _color == ((Color)obj)._color;
			if (obj is SpreadsheetGear.Color)
				return _color == (SpreadsheetGear.Color)obj;
			if (obj is System.Drawing.Color)
				return _color == GetSpreadsheetGearColor((System.Drawing.Color)obj);
			return false;
		}

		/// <summary>
		/// For example, FromArgb(unchecked((int)0xFF102030)) wraps alpha 255, red 16, green 32 and
		/// blue 48.
		/// </summary>
		public static Color FromArgb(int argb) { return new Color(argb); }
		/// <summary>
		/// The three- and four-argument forms pass the channel values straight to
		/// SpreadsheetGear.Color.FromArgb, which handles any range checks.
		/// </summary>
		public static Color FromArgb(int red, int green, int blue) { return new Color(SpreadsheetGear.Color.FromArgb(red, green, blue)); }
		public static Color FromArgb(int alpha, int red, int green, int blue) { return new Color(SpreadsheetGear.Color.FromArgb(alpha, red, green, blue)); }

		/// <summary>
		/// Converts a SpreadsheetGear color for System.Drawing use: empty stays empty, named colors
		/// go through the KnownColor switch below, and all others are rebuilt from their ARGB
		/// value.
		/// </summary>
		public static System.Drawing.Color GetDrawingColor(SpreadsheetGear.Color color) {
			// Checked before the named-color branch, so an empty color is never treated as named
			// or passed to FromArgb.
			if(color.IsEmpty)
				return System.Drawing.Color.Empty;
			// Named colors keep their name on the System.Drawing side; for example,
			// SpreadsheetGear Red comes back as System.Drawing KnownColor.Red.
			if(color.IsKnownColor)
				return GetDrawingColor(color.KnownColorValue);
			// Unnamed colors keep only their packed ARGB value, so the result carries no name.
			return System.Drawing.Color.FromArgb(color.ToArgb());
		}

		/// <summary>
		/// Converts a System.Drawing color to SpreadsheetGear form, and backs the implicit
		/// conversion, Equals and the mixed-type operators. Empty input returns Colors.Empty. A
		/// named color listed in the switch with a return becomes the SpreadsheetGear named color.
		/// Every other color, named or not, is rebuilt from ToArgb.
		/// </summary>
		public static SpreadsheetGear.Color GetSpreadsheetGearColor(System.Drawing.Color color) {
			// Checked first, so an empty color is never given to the named-color switch or to
			// ToArgb.
			if(color.IsEmpty)
				return Colors.Empty;
			// Only colors that System.Drawing reports as named enter the switch; unnamed colors
			// skip straight to the ARGB conversion at the end.
			if(color.IsKnownColor) {
				switch(color.ToKnownColor()) {
				// These named colors break out of the switch and take the ARGB path at the end.
				// For example, Aqua becomes an ARGB color and loses the Aqua name here.
				case System.Drawing.KnownColor.AppWorkspace:
				case System.Drawing.KnownColor.ControlDarkDark:
				case System.Drawing.KnownColor.Desktop:
				case System.Drawing.KnownColor.HotTrack:
				case System.Drawing.KnownColor.InactiveBorder:
				case System.Drawing.KnownColor.AliceBlue:
				case System.Drawing.KnownColor.AntiqueWhite:
				case System.Drawing.KnownColor.Aqua:
				case System.Drawing.KnownColor.Aquamarine:
				case System.Drawing.KnownColor.Azure:
				case System.Drawing.KnownColor.Beige:
				case System.Drawing.KnownColor.Bisque:
				case System.Drawing.KnownColor.BlanchedAlmond:
				case System.Drawing.KnownColor.BlueViolet:
				case System.Drawing.KnownColor.BurlyWood:
				case System.Drawing.KnownColor.CadetBlue:
				case System.Drawing.KnownColor.Chartreuse:
				case System.Drawing.KnownColor.Chocolate:
				case System.Drawing.KnownColor.Coral:
				case System.Drawing.KnownColor.CornflowerBlue:
				case System.Drawing.KnownColor.Cornsilk:
				case System.Drawing.KnownColor.Crimson:
				case System.Drawing.KnownColor.DarkBlue:
				case System.Drawing.KnownColor.DarkCyan:
				case System.Drawing.KnownColor.DarkGoldenrod:
					break;
				// Each case from here returns the SpreadsheetGear named color of the same name.
				// GetDrawingColor(KnownColor) maps each of these names back, so these colors keep
				// their name through a round trip.
				case System.Drawing.KnownColor.Gray:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Gray);
				case System.Drawing.KnownColor.ActiveCaption:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.ActiveCaption);
				case System.Drawing.KnownColor.ActiveCaptionText:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.ActiveCaptionText);
				case System.Drawing.KnownColor.Control:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Control);
				case System.Drawing.KnownColor.ControlDark:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.ControlDark);
				case System.Drawing.KnownColor.ControlLight:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.ControlLight);
				case System.Drawing.KnownColor.ControlLightLight:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.ControlLightLight);
				case System.Drawing.KnownColor.ControlText:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.ControlText);
				case System.Drawing.KnownColor.GrayText:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.GrayText);
				case System.Drawing.KnownColor.Highlight:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Highlight);
				case System.Drawing.KnownColor.HighlightText:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.HighlightText);
				case System.Drawing.KnownColor.InactiveCaption:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.InactiveCaption);
				case System.Drawing.KnownColor.InactiveCaptionText:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.InactiveCaptionText);
				case System.Drawing.KnownColor.Info:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Info);
				case System.Drawing.KnownColor.InfoText:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.InfoText);
				case System.Drawing.KnownColor.Menu:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Menu);
				case System.Drawing.KnownColor.MenuText:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.MenuText);
				case System.Drawing.KnownColor.ScrollBar:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.ScrollBar);
				case System.Drawing.KnownColor.Window:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Window);
				case System.Drawing.KnownColor.WindowFrame:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.WindowFrame);
				case System.Drawing.KnownColor.WindowText:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.WindowText);
				case System.Drawing.KnownColor.Transparent:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Transparent);
				case System.Drawing.KnownColor.Black:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Black);
				case System.Drawing.KnownColor.Blue:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Blue);
				case System.Drawing.KnownColor.Brown:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Brown);
				case System.Drawing.KnownColor.Cyan:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Cyan);
				case System.Drawing.KnownColor.DarkGray:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.DarkGray);
				case System.Drawing.KnownColor.Lime:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Lime);
				case System.Drawing.KnownColor.LightGray:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.LightGray);
				case System.Drawing.KnownColor.Green:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Green);
				case System.Drawing.KnownColor.Orange:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Orange);
				case System.Drawing.KnownColor.Magenta:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Magenta);
				// Like the group near the top of the switch, these two break and are converted by
				// ARGB value only.
				case System.Drawing.KnownColor.WhiteSmoke:
				case System.Drawing.KnownColor.YellowGreen:
					break;
				case System.Drawing.KnownColor.White:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.White);
				case System.Drawing.KnownColor.Yellow:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Yellow);
				case System.Drawing.KnownColor.ButtonFace:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.ButtonFace);
				case System.Drawing.KnownColor.ButtonHighlight:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.ButtonHighlight);
				case System.Drawing.KnownColor.ButtonShadow:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.ButtonShadow);
				case System.Drawing.KnownColor.Red:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Red);
				case System.Drawing.KnownColor.Purple:
					return SpreadsheetGear.Color.FromKnownColor(SpreadsheetGear.Color.KnownColor.Purple);
				}
			}
			// Reached by unnamed colors, by the named colors that break, and by named colors with
			// no case at all. For a system color such as Desktop, ToArgb gives the value that
			// System.Drawing reports at the time of the call.
			return SpreadsheetGear.Color.FromArgb(color.ToArgb());
		}
		
		/// <summary>
		/// Hashes the wrapped color, the same value that Equals compares, so wrappers that compare
		/// equal give equal hash codes.
		/// </summary>
		public override int GetHashCode() { return _color.GetHashCode(); }
		/// <summary>
		/// Packs the wrapped color's channels into one integer; it does not go through
		/// System.Drawing.
		/// </summary>
		public int ToArgb() { return _color.ToArgb(); }
		public override string ToString() { return _color.ToString(); }

		/// <summary>
		/// The operators come in ==/!= pairs for each pairing of types, and each pair compares the
		/// wrapped colors.
		/// </summary>
		public static bool operator ==(Color a, Color b) { return a._color == b._color; }
		public static bool operator ==(Color a, SpreadsheetGear.Color b) { return a._color == b; }
		/// <summary>
		/// The System.Drawing side is converted again on every comparison, so an operator costs the
		/// same as calling GetSpreadsheetGearColor.
		/// </summary>
		public static bool operator ==(Color a, System.Drawing.Color b) { return a._color == GetSpreadsheetGearColor(b); }
		public static bool operator !=(Color a, System.Drawing.Color b) { return a._color != GetSpreadsheetGearColor(b); }
		/// <summary>
		/// Has the same meaning as the overload above with the operands swapped, so the order of
		/// the operands does not change the result.
		/// </summary>
		public static bool operator ==(System.Drawing.Color a, Color b) { return b._color == GetSpreadsheetGearColor(a); }
		public static bool operator !=(System.Drawing.Color a, Color b) { return b._color != GetSpreadsheetGearColor(a); }
		public static bool operator ==(SpreadsheetGear.Color a, Color b) { return a == b._color; }
		public static bool operator !=(Color a, Color b) { return a._color != b._color; }
		public static bool operator !=(Color a, SpreadsheetGear.Color b) { return a._color != b; }
		public static bool operator !=(SpreadsheetGear.Color a, Color b) { return a != b._color; }
		/// <summary>
		/// Gives back the wrapped color directly, with no conversion.
		/// </summary>
		public static implicit operator SpreadsheetGear.Color(Color color) { return color._color; }
		/// <summary>
		/// Converts on every use through GetDrawingColor, so named colors missing from the
		/// KnownColor switch come out as Transparent.
		/// </summary>
		public static implicit operator System.Drawing.Color(Color color) { return GetDrawingColor(color._color); }
		/// <summary>
		/// Wraps the value as it is; together with the conversion above it lets a SpreadsheetGear
		/// color pass in and out unchanged.
		/// </summary>
		public static implicit operator Color(SpreadsheetGear.Color color) { return new Color(color); }
		/// <summary>
		/// Converts on the way in, so a System.Drawing named color not listed in
		/// GetSpreadsheetGearColor is stored by its ARGB value.
		/// </summary>
		public static implicit operator Color(System.Drawing.Color color) { return new Color(GetSpreadsheetGearColor(color)); }

		/// <summary>
		/// Maps a SpreadsheetGear named color to the System.Drawing named color of the same name.
		/// Called by GetDrawingColor only after IsKnownColor is true.
		/// </summary>
		internal static System.Drawing.Color GetDrawingColor(SpreadsheetGear.Color.KnownColor knownColor) {
			switch(knownColor) {
			// Each case returns the System.Drawing named color with the same name, so the returned
			// color still reports IsKnownColor.
			case SpreadsheetGear.Color.KnownColor.Transparent:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Transparent);
			case SpreadsheetGear.Color.KnownColor.Black:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Black);
			case SpreadsheetGear.Color.KnownColor.Blue:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Blue);
			case SpreadsheetGear.Color.KnownColor.Brown:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Brown);
			case SpreadsheetGear.Color.KnownColor.Cyan:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Cyan);
			case SpreadsheetGear.Color.KnownColor.DarkGray:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.DarkGray);
			case SpreadsheetGear.Color.KnownColor.Gray:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Gray);
			case SpreadsheetGear.Color.KnownColor.Green:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Green);
			case SpreadsheetGear.Color.KnownColor.LightGray:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.LightGray);
			case SpreadsheetGear.Color.KnownColor.Lime:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Lime);
			case SpreadsheetGear.Color.KnownColor.Magenta:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Magenta);
			case SpreadsheetGear.Color.KnownColor.Orange:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Orange);
			case SpreadsheetGear.Color.KnownColor.Purple:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Purple);
			case SpreadsheetGear.Color.KnownColor.Red:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Red);
			case SpreadsheetGear.Color.KnownColor.White:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.White);
			case SpreadsheetGear.Color.KnownColor.Yellow:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Yellow);
			case SpreadsheetGear.Color.KnownColor.ActiveCaption:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ActiveCaption);
			case SpreadsheetGear.Color.KnownColor.ActiveCaptionText:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ActiveCaptionText);
			case SpreadsheetGear.Color.KnownColor.ButtonFace:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ButtonFace);
			case SpreadsheetGear.Color.KnownColor.ButtonHighlight:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ButtonHighlight);
			case SpreadsheetGear.Color.KnownColor.ButtonShadow:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ButtonShadow);
			case SpreadsheetGear.Color.KnownColor.Control:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
			case SpreadsheetGear.Color.KnownColor.ControlDark:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ControlDark);
			case SpreadsheetGear.Color.KnownColor.ControlLight:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ControlLight);
			case SpreadsheetGear.Color.KnownColor.ControlLightLight:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ControlLightLight);
			case SpreadsheetGear.Color.KnownColor.ControlText:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ControlText);
			case SpreadsheetGear.Color.KnownColor.GrayText:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.GrayText);
			case SpreadsheetGear.Color.KnownColor.Highlight:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Highlight);
			case SpreadsheetGear.Color.KnownColor.HighlightText:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.HighlightText);
			case SpreadsheetGear.Color.KnownColor.InactiveCaption:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.InactiveCaption);
			case SpreadsheetGear.Color.KnownColor.InactiveCaptionText:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.InactiveCaptionText);
			case SpreadsheetGear.Color.KnownColor.Info:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Info);
			case SpreadsheetGear.Color.KnownColor.InfoText:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.InfoText);
			case SpreadsheetGear.Color.KnownColor.Menu:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Menu);
			case SpreadsheetGear.Color.KnownColor.MenuText:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.MenuText);
			case SpreadsheetGear.Color.KnownColor.ScrollBar:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ScrollBar);
			case SpreadsheetGear.Color.KnownColor.Window:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Window);
			case SpreadsheetGear.Color.KnownColor.WindowFrame:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.WindowFrame);
			case SpreadsheetGear.Color.KnownColor.WindowText:
				return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.WindowText);
			}
			// Any named value that no case lists falls through to Transparent instead of an ARGB
			// color, so such colors come out fully transparent.
			return System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Transparent);
		}
	}
}
