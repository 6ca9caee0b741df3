/*
 * Models a shape fill as one mutable holder that hands almost every property and operation to a
 * replaceable state object: no fill, solid, pattern, gradient or group. Switching kind swaps the
 * state through the Create* conversions, which carry the current primary and secondary colors into
 * the new kind. The Read* methods build a fresh state from an XML fill element chosen by its local
 * name. The same states translate to and from a property bag for the binary xls path through
 * ApplyToXls and TryApplyFromXls. Each state keeps a reference to the holder that owns it, and
 * gradient states keep their colors in their stop list rather than in the base color fields.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear.Shapes;

/// <summary>
/// Equality and hashing both forward to the current state. Two holders are equal when their states
/// have the same runtime type and matching colors and, for gradients and patterns, matching extra
/// settings.
/// </summary>
internal class FillFormat2
{
	/// <summary>
	/// Every constructor assigns a state, and every mutator replaces it wholesale rather than
	/// changing the kind in place.
	/// </summary>
	private FillState state;

	internal FillFormat2()
	{
		// A holder built without arguments starts as no fill, holding the FillState default
		// colors: Accent1 primary and white secondary.
		state = new NoFill2(this);
	}

	internal FillFormat2(ColorValue color)
	{
		state = new SolidFill(this, color);
	}

	internal FillFormat2(List<GradientStop> stops, float angle, bool scaled)
	{
		state = new GradientFill(this, stops, angle, scaled);
	}

	public override bool Equals(object obj)
	{
		if (this == obj)
		{
			return true;
		}
		if (obj != null && this.GetType() == obj.GetType())
		{
			FillFormat2 other = (FillFormat2)obj;
			// Each state's Equals first requires the same runtime type, so holders of different
			// fill kinds are never equal even when their colors match.
			return this.state.Equals(other.state);
		}
		return false;
	}

	public override int GetHashCode()
	{
		return this.state.GetHashCode();
	}

	#region Fill Properties

	internal ColorValue PrimaryColor
	{
		get { return state.PrimaryColor; }
	}

	internal double PrimaryAlpha
	{
		// Both accessors go through the state's PrimaryColor, so on a gradient they touch the
		// first stop. The setter assigns back whatever WithTransparency returns.
		get { return state.PrimaryColor.GetTransparency(); }
		set { state.PrimaryColor = state.PrimaryColor.WithTransparency(value); }
	}

	internal FillKind FillType
	{
		get { return state.FillType; }
	}

	internal bool HasFill
	{
		// Any state other than no fill counts as having a fill, including group and pattern fills.
		get { return !(state is NoFill2); }
		set
		{
			// Only a real change swaps the state, so setting true on a gradient keeps the gradient
			// instead of flattening it to solid. Turning the fill on converts through
			// CreateSolidFill, so the colors held by the no-fill state carry over.
			if (value != HasFill)
			{
				if (value)
				{
					SetSolidFill();
					return;
				}
				SetNoFill();
			}
		}
	}

	/// <summary>
	/// Has the same effect as SetNoFill. The no-fill state is built from the current one and
	/// carries its colors; from a gradient these are the first and last stop colors.
	/// </summary>
	internal void ToNoFill()
	{
		state = state.CreateNoFill();
	}

	/// <summary>
	/// Starts from no fill and, unless noFill is set, replaces it with a solid fill of the given
	/// color. With noFill the color argument is ignored.
	/// </summary>
	internal static FillFormat2 Create(SpreadsheetGear.Color color, bool noFill)
	{
		FillFormat2 fill = new FillFormat2();
		if (!noFill)
		{
			fill.SetSolidColor(new ColorValue(color));
		}
		return fill;
	}

	/// <summary>
	/// Fills in color and index from the state's primary color even when the result is false; see
	/// FillState.TryResolveColor.
	/// </summary>
	internal bool ResolveColor(Workbook2 workbook, ref SpreadsheetGear.Color color, ref int index, out bool isNone)
	{
		return state.TryResolveColor(workbook, ref color, ref index, out isNone);
	}

	internal void SetNoFill()
	{
		state = state.CreateNoFill();
	}

	internal void SetSolidFill()
	{
		state = state.CreateSolidFill();
	}

	internal void SetSolidColor(ColorValue color)
	{
		// Builds a new solid state directly rather than converting. Any gradient stops or pattern
		// are dropped, and the secondary color returns to the default white.
		state = new SolidFill(this, color);
	}

	internal void SetSolidColor(SpreadsheetGear.Color color)
	{
		SetSolidColor(new ColorValue(color));
	}

	internal void SetGradient(PathKind pathType, PresetPosition position, float angle, List<GradientStop> stops)
	{
		// The stop list is stored as given, not copied, so later changes to the caller's list show
		// through this fill.
		state = new GradientFill(this, pathType, position, angle, stops);
	}

	internal void SetGradient(PathKind pathType, PresetPosition position, float angle, params GradientStop[] stops)
	{
		// The array is copied into a fresh list, so the caller's array stays independent of the
		// fill.
		SetGradient(pathType, position, angle, new List<GradientStop>(stops));
	}

	internal void ToGradientFill()
	{
		// A gradient state returns itself. Any other kind becomes a two-stop gradient from its
		// primary to its secondary color at 90 degrees.
		state = state.CreateGradientFill();
	}

	internal void SetGradientStops(GradientStop[] stops)
	{
		// The conversion comes first so there is a stop list to fill. If the path type actually
		// changes, the setter also resets Position to Default and the angle to 90, while a
		// gradient that was already linear keeps its angle. The old stops, including the two made
		// by a conversion, are then discarded in favor of the given array.
		state = state.CreateGradientFill();
		state.PathType = PathKind.Linear;
		state.GradientStops.Clear();
		state.GradientStops.AddRange(stops);
	}

	internal void CopyFrom(FillFormat2 source)
	{
		CopyFrom(source, null);
	}

	internal void CopyFrom(FillFormat2 source, ColorValue color)
	{
		// The clone is owned by this holder, not by the source. The color argument, null in the
		// one-argument overload, is handed to WithPlaceholder for every color the clone copies,
		// including each gradient stop.
		state = source.state.CloneWithColor(this, color);
	}

	internal ColorValue FirstColor()
	{
		return state.PrimaryColor;
	}

	/// <summary>
	/// For gradients this is the last stop's color; for other kinds it is the stored secondary
	/// color, which is white unless set.
	/// </summary>
	internal ColorValue LastColor()
	{
		return state.SecondaryColor;
	}

	internal SpreadsheetGear.Color GetPrimaryColorAt(ColorContext context)
	{
		return state.GetPrimaryColorAt(context);
	}

	internal SpreadsheetGear.Color GetSecondaryColorAt(ColorContext context)
	{
		return state.GetSecondaryColorAt(context);
	}

	internal void SetPrimaryColor(SpreadsheetGear.Color color)
	{
		// Goes through the state's virtual PrimaryColor, so on a gradient only the first stop is
		// replaced and its position is kept.
		state.SetPrimaryColor(color);
	}

	internal void SetSecondaryColor(SpreadsheetGear.Color color)
	{
		state.SetSecondaryColor(color);
	}

	internal void SetPrimary(ColorValue color)
	{
		state.PrimaryColor = color;
	}

	internal void SetSecondary(ColorValue color)
	{
		state.SecondaryColor = color;
	}

	#endregion
	#region Gradient Properties

	internal float Angle
	{
		get { return state.Angle; }
		// Only a gradient accepts a new angle; every other state throws NotSupportedException. The
		// Position and PathType setters below behave the same way, so check FillType before
		// setting them.
		set { state.Angle = value; }
	}

	internal bool Scaled
	{
		get { return state.Scaled; }
	}

	internal Insets TileRect
	{
		get { return state.TileRect; }
	}

	internal List<GradientStop> GradientStops
	{
		// Returns a gradient's live list, so edits change the fill directly. Other kinds throw the
		// exception built by GradientStopsHelper.
		get { return state.GradientStops; }
	}

	internal GradientColorType ColorType
	{
		get { return state.ColorType; }
	}

	internal ShadeFlags2 ShadeFlags()
	{
		return state.ShadeFlags;
	}

	internal PresetGradientType PresetType
	{
		get { return state.PresetType; }
	}

	internal FlipMode Flip
	{
		get { return state.Flip; }
	}

	internal PathKind PathType()
	{
		return state.PathType;
	}

	internal void PathType(PathKind pathType)
	{
		state.PathType = pathType;
	}

	internal PresetPosition Position
	{
		get { return state.Position; }
		set { state.Position = value; }
	}

	#endregion
	#region Xml Methods

	internal void ReadNoFillFromXml(ElementReader reader)
	{
		state = new NoFill2(this, reader);
	}

	/// <summary>
	/// Unlike SetNoFill, this discards the current colors and returns to the FillState defaults.
	/// </summary>
	internal void ResetNoFill()
	{
		state = new NoFill2(this);
	}

	internal void ReadSolidFill(ElementReader reader)
	{
		state = new SolidFill(this, reader);
	}

	internal void ReadPatternFill(ElementReader reader)
	{
		state = new PatternFill(this, reader);
	}

	internal void ReadGroupFill(ElementReader reader)
	{
		state = new GroupFill(this, reader);
	}

	internal void ReadFill(ElementReader reader)
	{
		// Dispatches on the element's local name. Each case builds a new state that consumes the
		// element; an unknown element is skipped and the current state is kept.
		switch (reader.GetLocalName())
		{
			case "noFill":
				ReadNoFillFromXml(reader);
				break;
			case "solidFill":
				ReadSolidFill(reader);
				break;
			case "gradFill":
				ReadGradientFill(reader);
				break;
			case "blipFill":
				// Picture fills are not kept. The element is skipped and the fill becomes solid
				// with the Background1 theme color, so writing it back produces a solidFill.
				state = new SolidFill(this, new ColorValue(SpreadsheetGear.Themes.ColorSchemeIndex.Background1));
				reader.SkipElement();
				break;
			case "pattFill":
				ReadPatternFill(reader);
				break;
			case "grpFill":
				ReadGroupFill(reader);
				break;
			default:
				reader.SkipElement();
				break;
		}
	}

	internal void WriteFill(ElementWriter2 writer)
	{
		// The state writes its own element, so the output kind always matches the current state.
		state.Write(writer);
	}

	internal void ReadGradientFill(ElementReader reader)
	{
		state = new GradientFill(this, reader);
	}

	#endregion
	#region Xls Methods

	internal void ApplyFill(PropertyBag.GradientStopOps props, ColorValue color)
	{
		// Property group 06 is cleared before anything is written, so values left by an earlier
		// fill do not leak into this one.
		props.ClearGroup(PropertyBag.PropertyGroup.Group06);
		// The fill flag records whether there is a fill at all. Only then does the state add its
		// own properties; for no fill nothing further is written here.
		props.SetFillFlag(PropertyBag.XlsFlagId.Bit4, this.FillType != FillKind.NoFill, props.IsNotPicture());
		if (this.FillType != FillKind.NoFill)
		{
			state.ApplyToXls(props, color);
		}
	}

	internal void ReadFillFromXls(PropertyBag.GradientStopOps props)
	{
		// A cleared fill flag means no fill and ends the read before the gradient type is looked
		// at.
		if (!props.GetFillFlag(PropertyBag.XlsFlagId.Bit4, props.IsNotPicture()))
		{
			state = new NoFill2(this);
			return;
		}
		// The type property picks the kind. The five shade types try a gradient first; any other
		// type, or a shade type the gradient reader rejects, becomes solid.
		DrawingTypes.XlsGradientType type = (DrawingTypes.XlsGradientType)props.Get(PropertyBag.LinePropertyId.Id0180).GetRawValue();
		switch (type)
		{
			case DrawingTypes.XlsGradientType.Shade:
			case DrawingTypes.XlsGradientType.ShadeCenter:
			case DrawingTypes.XlsGradientType.ShadeShape:
			case DrawingTypes.XlsGradientType.ShadeScale:
			case DrawingTypes.XlsGradientType.ShadeTitle:
				state = new GradientFill(this);
				// ShadeTitle reaches here but hits the default case in
				// GradientFill.TryApplyFromXls, which returns false, so it is read as a solid fill
				// instead.
				if (state.TryApplyFromXls(type, props))
				{
					return;
				}
				break;
		}
		state = new SolidFill(this);
		// The solid state reads the fill color and opacity from the bag. Its result is ignored
		// because SolidFill.TryApplyFromXls always returns true.
		state.TryApplyFromXls(type, props);
	}

	#endregion
	#region Flip Methods

	internal static FlipMode ParseFlip(string value)
	{
		// Any unrecognized value, including null, reads as no flip rather than an error.
		switch (value)
		{
			case "none":
				return FlipMode.None;
			case "x":
				return FlipMode.FlipX;
			case "y":
				return FlipMode.FlipY;
			case "xy":
				return FlipMode.FlipXY;
			default:
				return FlipMode.None;
		}
	}

	internal static string FormatFlip(FlipMode flip)
	{
		// Indexes flipNames by the enum's numeric value, so that array must stay in FlipMode
		// order. A value outside 0 to 3 throws IndexOutOfRangeException.
		return flipNames[(int)flip];
	}

	private static string[] flipNames = new string[] { "none", "x", "y", "xy" };

	#endregion
	#region Enums

	/// <summary>
	/// This nested enum names the fill kind and hides the top-level FillKind inside this class,
	/// which is why PatternFill reaches the other one through global::.
	/// </summary>
	internal enum FillKind
	{
		NoFill = 0,
		Picture = 1,
		Gradient = 2,
		Group = 3,
		Pattern = 4,
		Solid = 5
	}

	internal enum FlipMode
	{
		None = 0,
		FlipX = 1,
		FlipY = 2,
		FlipXY = 3
	}

	/// <summary>
	/// Linear is the only kind written as a lin element; every other kind is written as a path
	/// element.
	/// </summary>
	internal enum PathKind : byte
	{
		Linear = 0,
		Shape = 1,
		Circle = 2,
		Rect = 3
	}

	/// <summary>
	/// The non-default values are multiples of 32 and do not overlap Ascending.
	/// GradientFill.ShadeFlags ORs them straight into its result.
	/// </summary>
	internal enum PresetPosition
	{
		Full = 128,
		Second = 96,
		Third = 64,
		Fourth = 32,
		Default = 0
	}

	[Flags]
	internal enum ShadeFlags2
	{
		AllMask = 31,
		Bit16 = 16,
		LowMask = 28,
		HighMask = 224,
		Vertical = 5,
		DiagonalMask = 768,
		Bit8 = 8,
		Diagonal135 = 1,
		Diagonal45 = 2,
		Mixed = 3,
		Ascending = 4,
		Descending = 5,
		Horizontal = 6,
		Unknown = 30,
		Bit32 = 32,
		Bit64 = 64,
		Bit96 = 96,
		Bit128 = 128,
		Reversed = 256,
		Bit512 = 512
	}

	#endregion
	#region FillState

	/// <summary>
	/// Base of every fill kind. It stores a primary and a secondary color and supplies neutral
	/// gradient answers (angle 0, linear path, default position, a unit tile rectangle) so callers
	/// can query any state. The gradient setters and the stop list throw unless a subclass
	/// overrides them.
	/// </summary>
	internal abstract class FillState
	{
		/// <summary>
		/// The default secondary color: plain white, used by every state that does not set its own
		/// secondary.
		/// </summary>
		protected static readonly ColorValue DefaultAccentColor = new ColorValue(SpreadsheetGear.Colors.White);
		/// <summary>
		/// The default primary color: the Accent1 theme color. The solid and pattern XML readers
		/// also assign it before reading a child color.
		/// </summary>
		protected static readonly ColorValue WhiteColor = new ColorValue(SpreadsheetGear.Themes.ColorSchemeIndex.Accent1);
		/// <summary>
		/// The holder this state belongs to. Conversions pass it on, so a new state stays attached
		/// to the same FillFormat2.
		/// </summary>
		protected readonly FillFormat2 owner;
		private ColorValue primaryColor = WhiteColor;
		private ColorValue secondaryColor = DefaultAccentColor;

		protected FillState(FillFormat2 owner)
		{
			this.owner = owner;
		}

		protected FillState(FillFormat2 owner, ColorValue primary)
			: this(owner)
		{
			this.primaryColor = primary;
		}

		protected FillState(FillFormat2 owner, ColorValue primary, ColorValue secondary)
			: this(owner, primary)
		{
			this.secondaryColor = secondary;
		}

		protected FillState(FillFormat2 owner, FillState source)
			: this(owner, source, null)
		{
		}

		/// <summary>
		/// Used by conversions and clones. It reads the source through the virtual properties, so
		/// from a gradient it takes the first and last stop colors, and it runs both through
		/// WithPlaceholder with the given color. A null secondary stays null.
		/// </summary>
		protected FillState(FillFormat2 owner, FillState source, ColorValue color)
		{
			this.owner = owner;
			this.primaryColor = source.PrimaryColor.WithPlaceholder(color);
			this.secondaryColor = (source.SecondaryColor == null ? null : source.SecondaryColor.WithPlaceholder(color));
		}

		internal abstract FillKind FillType { get; }

		internal abstract FillState CloneWithColor(FillFormat2 owner, ColorValue color);

		internal abstract void Write(ElementWriter2 writer);

		internal abstract void ApplyToXls(PropertyBag.GradientStopOps props, ColorValue color);

		internal abstract bool TryApplyFromXls(DrawingTypes.XlsGradientType type, PropertyBag.GradientStopOps props);

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj != null && this.GetType() == obj.GetType())
			{
				FillState other = (FillState)obj;
				// Only the runtime type and the two stored colors are compared here. Subclasses
				// that keep more settings add their own checks.
				return this.primaryColor.Equals(other.primaryColor)
					&& this.secondaryColor.Equals(other.secondaryColor);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Mixing in the runtime type keeps same-colored states of different kinds apart in
			// hash tables.
			return this.primaryColor.GetHashCode()
				^ this.secondaryColor.GetHashCode()
				^ this.GetType().GetHashCode();
		}

		#region Conversion Methods

		/// <summary>
		/// Each conversion builds a new state of the target kind from this one and carries the
		/// colors across. SolidFill, PatternFill and GradientFill override the conversion to their
		/// own kind to return themselves, so converting to the current kind keeps its settings. No
		/// fill has no such override, so converting it to no fill makes a fresh copy.
		/// </summary>
		internal virtual FillState CreateNoFill()
		{
			return new NoFill2(this.owner, this);
		}

		internal virtual FillState CreateSolidFill()
		{
			return new SolidFill(this.owner, this);
		}

		internal virtual FillState CreatePatternFill()
		{
			return new PatternFill(this.owner, this);
		}

		internal virtual FillState CreateGradientFill()
		{
			return new GradientFill(this.owner, this);
		}

		internal bool TryResolveColor(Workbook2 workbook, ref SpreadsheetGear.Color color, ref int index, out bool isNone)
		{
			isNone = false;
			ColorValue primary = this.PrimaryColor;
			// The color and palette index are filled in for every kind before the result is
			// chosen. Callers get the primary color's nearest palette entry even when false is
			// returned.
			color = primary.Resolve(workbook.GetThemeState());
			index = workbook.FindClosestColorIndex(color);

			// No fill always succeeds and sets isNone. A solid fill succeeds only when its
			// resolved color is exactly the palette entry found, so a color that only maps to a
			// nearby entry fails. Gradient, pattern and group fills always fail.
			switch (this.FillType)
			{
				case FillKind.NoFill:
					isNone = true;
					return true;
				case FillKind.Solid:
					return color == workbook.GetPaletteColor(index);
				default:
					return false;
			}
		}

		#endregion
		#region Color Methods

		internal SpreadsheetGear.Color GetPrimaryColorAt(ColorContext context)
		{
			return this.PrimaryColor.Resolve(context);
		}

		internal virtual ColorValue PrimaryColor
		{
			get { return this.primaryColor; }
			set { this.primaryColor = value; }
		}

		internal SpreadsheetGear.Color GetSecondaryColorAt(ColorContext context)
		{
			return this.SecondaryColor.Resolve(context);
		}

		internal virtual ColorValue SecondaryColor
		{
			get { return this.secondaryColor; }
			set { this.secondaryColor = value; }
		}

		internal void SetPrimaryColor(SpreadsheetGear.Color color)
		{
			// Goes through the virtual property, so on a gradient this rewrites the first stop and
			// keeps its position.
			this.PrimaryColor = new ColorValue(color);
		}

		internal void SetSecondaryColor(SpreadsheetGear.Color color)
		{
			this.SecondaryColor = new ColorValue(color);
		}

		#endregion
		#region Gradient Methods

		/// <summary>
		/// Non-gradient defaults. The getters return neutral values so any state can be queried,
		/// and the setters throw NotSupportedException.
		/// </summary>
		internal virtual float Angle
		{
			get { return 0f; }
			set { throw new NotSupportedException(); }
		}

		internal virtual bool Scaled
		{
			get { return false; }
		}

		internal virtual Insets TileRect
		{
			get { return new Insets(0f, 0f, 1f, 1f); }
		}

		internal virtual List<GradientStop> GradientStops
		{
			get { throw GradientStopsHelper.ThrowGradientFillRequired(); }
		}

		internal virtual GradientColorType ColorType
		{
			get { return GradientColorType.Mixed; }
		}

		internal virtual ShadeFlags2 ShadeFlags
		{
			get { return ShadeFlags2.Unknown; }
		}

		internal virtual FlipMode Flip
		{
			get { return FlipMode.None; }
		}

		internal virtual PathKind PathType
		{
			get { return PathKind.Linear; }
			set { throw new NotSupportedException(); }
		}

		internal virtual PresetPosition Position
		{
			get { return PresetPosition.Default; }
			set { throw new NotSupportedException(); }
		}

		internal virtual PresetGradientType PresetType
		{
			get { return PresetGradientType.Mixed; }
		}

		#endregion
	}

	#endregion
	#region FillLoader

	/// <summary>
	/// Helpers for fill elements that are not kept. Both walk the reader past an element without
	/// building a state.
	/// </summary>
	internal class FillLoader
	{
		internal FillLoader()
		{
		}

		internal void SkipFill(ElementReader reader)
		{
			// Reports the element as an error first, then consumes all of its attributes and
			// children so the reader ends past it.
			reader.ReportError();
			reader.ReadAttributes(() =>
			{
				reader.GetLocalName();
				reader.SkipAttribute();
			});
			reader.ReadChildren(() =>
			{
				reader.GetLocalName();
				reader.SkipElement();
			});
		}

		internal void ReadBlip(ElementReader reader)
		{
			// Attributes other than cstate, embed and link are skipped, and the callback does
			// nothing for those three. The whole element is then skipped, so no picture data is
			// stored.
			reader.ReadAttributes(() =>
			{
				string name = reader.GetLocalName();
				if (name != "cstate" && name != "embed" && name != "link")
				{
					reader.SkipAttribute();
				}
			});
			reader.SkipElement();
		}
	}

	#endregion
	#region GradientFill

	/// <summary>
	/// Keeps its colors as an ordered list of stops, and the inherited primary and secondary map to
	/// the first and last stop. Linear gradients use angle and scaled. Circle and rect gradients
	/// use a fill rectangle and a tile rectangle that together encode a preset position.
	/// </summary>
	internal class GradientFill : FillState
	{
		private FlipMode flip;

		private PathKind pathType;

		private float angle;

		private bool scaled;

		private Insets fillToRect;

		private Insets tileRect;

		private bool rotateWithShape = true;

		/// <summary>
		/// Starts empty. Constructors that take a list replace it with the caller's list, and the
		/// XML reader appends to it.
		/// </summary>
		private readonly List<GradientStop> stops
			= new List<GradientStop>();

		/// <summary>
		/// Pairs of fill and tile rectangles for each preset position. The Position getter, its
		/// setter and the xls reader must all use the same pairs, because the getter reports a
		/// preset only when both rectangles equal one pair.
		/// </summary>
		private static readonly Insets fullFillRect = new Insets(1f, 1f, 1f, 1f);
		private static readonly Insets fullTileRect = new Insets(0f, 0f, 2f, 2f);
		private static readonly Insets secondFillRect = new Insets(0f, 1f, 0f, 1f);
		private static readonly Insets secondTileRect = new Insets(-1f, 0f, 1f, 2f);
		private static readonly Insets thirdFillRect = new Insets(1f, 0f, 1f, 0f);
		private static readonly Insets thirdTileRect = new Insets(0f, -1f, 2f, 1f);
		private static readonly Insets fourthFillRect = new Insets(0f, 0f, 0f, 0f);
		private static readonly Insets fourthTileRect = new Insets(-1f, -1f, 1f, 1f);
		private static readonly Insets defaultFillRect = new Insets(0.5f, 0.5f, 0.5f, 0.5f);
		private static readonly Insets defaultTileRect = new Insets(0f, 0f, 1f, 1f);

		/// <summary>
		/// The default stops are three Accent1 shades at 0, 0.5 and 1. The builder is reused, so
		/// each SetTransform call replaces the first transform's value before the next stop is built.
		/// </summary>
		internal GradientFill(FillFormat2 owner)
			: base(owner)
		{
			// Default Excel 2007 outside non-angular linear gradient.
			ColorValue.ColorBuilder builder = new ColorValue.ColorBuilder(SpreadsheetGear.Themes.ColorSchemeIndex.Accent1);
			builder.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.Tint, 0.66f));
			builder.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.SatMod, 1.6f));
			stops.Add(new GradientStop(0f, builder.Build()));
			builder.SetTransform(ColorValue.ColorTransform.ColorTransformKind.Tint, 0.445f);
			stops.Add(new GradientStop(0.5f, builder.Build()));
			builder.SetTransform(ColorValue.ColorTransform.ColorTransformKind.Tint, 0.235f);
			stops.Add(new GradientStop(1f, builder.Build()));
			angle = 90f;
		}

		/// <summary>
		/// Conversion from another kind: two stops, the source primary at 0 and the source
		/// secondary at 1, with a 90 degree linear angle. The getters read these stops, not the
		/// inherited color fields set by the base call.
		/// </summary>
		internal GradientFill(FillFormat2 owner, FillState source)
			: base(owner, source)
		{
			stops.Add(new GradientStop(0f, source.PrimaryColor));
			stops.Add(new GradientStop(1f, source.SecondaryColor));
			angle = 90f;
		}

		/// <summary>
		/// Every setting is copied. Each stop is rebuilt with the placeholder color into a new
		/// list, so editing the clone's stops leaves the source untouched.
		/// </summary>
		internal GradientFill(FillFormat2 owner, GradientFill source, ColorValue color)
			: base(owner, source, color)
		{
			angle = source.angle;
			fillToRect = source.fillToRect;
			stops = new List<GradientStop>(source.stops.Count);
			foreach (GradientStop stop in source.stops)
			{
				stops.Add(new GradientStop(stop, color));
			}
			rotateWithShape = source.rotateWithShape;
			scaled = source.scaled;
			pathType = source.pathType;
			flip = source.flip;
			tileRect = source.tileRect;
		}

		/// <summary>
		/// Takes the list as given without copying; the fill and tile rectangles stay at their
		/// defaults.
		/// </summary>
		internal GradientFill(FillFormat2 owner, List<GradientStop> stops, float angle, bool scaled)
			: base(owner)
		{
			this.stops = stops;
			this.angle = angle;
			this.scaled = scaled;
			rotateWithShape = true;
		}

		/// <summary>
		/// Only the settings that apply to the path kind are taken: the angle for linear, the
		/// preset position for circle and rect. For a shape path both are ignored, leaving angle 0
		/// and default rectangles.
		/// </summary>
		internal GradientFill(FillFormat2 owner, PathKind pathType, PresetPosition position, float angle, List<GradientStop> stops)
			: base(owner)
		{
			this.pathType = pathType;
			switch (pathType)
			{
				case PathKind.Linear:
					this.angle = angle;
					break;
				case PathKind.Circle:
				case PathKind.Rect:
					this.Position = position;
					break;
			}
			this.stops = stops;
		}

		internal GradientFill(FillFormat2 owner, ElementReader reader)
			: base(owner)
		{
			// The stop list is still empty here, so the stops come only from the gsLst children
			// read by ReadGradient.
			this.ReadGradient(reader);
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj != null && this.GetType() == obj.GetType())
			{
				GradientFill other = (GradientFill)obj;
				// Besides the base colors, every gradient setting counts, including both
				// rectangles and the full stop list.
				return base.Equals(other)
					&& this.flip == other.flip
					&& this.pathType == other.pathType
					&& this.angle == other.angle
					&& this.scaled == other.scaled
					&& this.rotateWithShape == other.rotateWithShape
					&& object.Equals(this.fillToRect, other.fillToRect)
					&& object.Equals(this.tileRect, other.tileRect)
					&& ArrayUtil.ListsEqual<GradientStop>(this.stops, other.stops);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Because + binds tighter than ^, flip, path kind, truncated angle and stop count are
			// summed first and that sum is XORed in. The angle is truncated, so 90.4 and 90 hash
			// alike. The colors of the first two stops are mixed in as well.
			return base.GetHashCode()
				^ (int)this.flip
				+ (byte)this.pathType
				+ (int)this.angle
				+ this.stops.Count
				^ this.stops[0].Color.GetHashCode()
				^ this.stops[1].Color.GetHashCode();
		}

		internal override FillKind FillType
		{
			get { return FillKind.Gradient; }
		}

		internal override FillState CloneWithColor(FillFormat2 owner, ColorValue color)
		{
			return new GradientFill(owner, this, color);
		}

		#region Position Methods

		internal override PresetPosition Position
		{
			get
			{
				// A preset is reported only when both rectangles match one pair exactly. A fill
				// rectangle read without its matching tile rectangle gives Default.
				if (this.fillToRect == fullFillRect && this.tileRect == fullTileRect)
				{
					return PresetPosition.Full;
				}
				if (this.fillToRect == secondFillRect && this.tileRect == secondTileRect)
				{
					return PresetPosition.Second;
				}
				if (this.fillToRect == thirdFillRect && this.tileRect == thirdTileRect)
				{
					return PresetPosition.Third;
				}
				if (this.fillToRect == fourthFillRect && this.tileRect == fourthTileRect)
				{
					return PresetPosition.Fourth;
				}
				return PresetPosition.Default;
			}
			set
			{
				switch (value)
				{
					// Default and any unlisted value set the centered fill rectangle of 0.5 on
					// each side together with the unit tile rectangle.
					default:
						this.fillToRect = defaultFillRect;
						this.tileRect = defaultTileRect;
						break;
					case PresetPosition.Second:
						this.fillToRect = secondFillRect;
						this.tileRect = secondTileRect;
						break;
					case PresetPosition.Third:
						this.fillToRect = thirdFillRect;
						this.tileRect = thirdTileRect;
						break;
					case PresetPosition.Fourth:
						this.fillToRect = fourthFillRect;
						this.tileRect = fourthTileRect;
						break;
					case PresetPosition.Full:
						this.fillToRect = fullFillRect;
						this.tileRect = fullTileRect;
						break;
				}
			}
		}

		internal override PresetGradientType PresetType
		{
			get { return PresetGradients.FindPresetType(stops); }
		}

		#endregion
		#region Color Properties

		/// <summary>
		/// Both colors index the stop list, so an empty list makes them throw
		/// ArgumentOutOfRangeException. The setters replace the whole stop, since GradientStop is
		/// immutable, and keep its position.
		/// </summary>
		internal override ColorValue PrimaryColor
		{
			get { return stops[0].Color; }
			set { stops[0] = new GradientStop(stops[0].Position, value); }
		}

		internal override ColorValue SecondaryColor
		{
			get { return stops[stops.Count - 1].Color; }
			set { stops[stops.Count - 1] = new GradientStop(stops[stops.Count - 1].Position, value); }
		}

		#endregion
		#region Gradient Properties

		internal override float Angle
		{
			get { return angle; }
			set { angle = value; }
		}

		internal override bool Scaled
		{
			get { return scaled; }
		}

		internal override Insets TileRect
		{
			get { return tileRect; }
		}

		internal override List<GradientStop> GradientStops
		{
			get { return stops; }
		}

		internal override GradientColorType ColorType
		{
			get
			{
				// Two stops count as one color when HasSameBase holds and as two colors otherwise.
				// Any other count, including one or three stops, is reported as preset colors if
				// the stops match a preset, else as multicolor.
				if (stops.Count == 2)
				{
					if (!stops[1].Color.HasSameBase(stops[0].Color))
					{
						return GradientColorType.TwoColors;
					}
					return GradientColorType.OneColor;
				}
				else
				{
					if (PresetGradients.FindPresetType(stops) != PresetGradientType.Mixed)
					{
						return GradientColorType.PresetColors;
					}
					return GradientColorType.MultiColor;
				}
			}
		}

		internal override ShadeFlags2 ShadeFlags
		{
			get
			{
				switch (pathType)
				{
					case PathKind.Linear:
						// Only integral angles of 0, 45, 90 or 135, or those plus 180, map to a
						// direction. Angles of 180 and above set Reversed and are reduced by 180.
						// For example 225 becomes Reversed | Diagonal45, while 30, 90.5 or 360
						// fall through to Unknown.
						int degrees = (int)angle;
						if (degrees == angle)
						{
							ShadeFlags2 flags = 0;
							if (degrees >= 180)
							{
								degrees -= 180;
								flags |= ShadeFlags2.Reversed;
							}
							switch (degrees)
							{
								case 45:
									return flags | ShadeFlags2.Diagonal45;
								case 90:
									return flags | ShadeFlags2.Vertical;
								case 135:
									return flags | ShadeFlags2.Diagonal135;
								case 0:
									return flags | ShadeFlags2.Horizontal;
							}
						}
						break;
					case PathKind.Rect:
						// A rect path with a preset position ORs the position into Ascending, so
						// Full gives 4 | 128 = 132; without a preset it reports Mixed. Circle and
						// shape paths report Unknown.
						PresetPosition position = this.Position;
						if (position != PresetPosition.Default)
						{
							return ShadeFlags2.Ascending | (ShadeFlags2)position;
						}
						return ShadeFlags2.Mixed;
				}
				return ShadeFlags2.Unknown;
			}
		}

		internal override FlipMode Flip
		{
			get { return flip; }
		}

		internal override PathKind PathType
		{
			get { return pathType; }
			set
			{
				// Setting the same kind does nothing, so the existing angle and rectangles
				// survive. A real change resets them: linear gets Default position and 90 degrees,
				// circle and rect get Full and 0, shape gets Default and 0.
				if (value != pathType)
				{
					pathType = value;
					switch (pathType)
					{
						case PathKind.Linear:
							this.Position = PresetPosition.Default;
							angle = 90f;
							break;
						case PathKind.Circle:
						case PathKind.Rect:
							this.Position = PresetPosition.Full;
							angle = 0f;
							break;
						case PathKind.Shape:
							this.Position = PresetPosition.Default;
							angle = 0f;
							break;
					}
				}
			}
		}

		#endregion
		#region Save Methods

		/// <summary>
		/// Maps the path kind to an xls gradient type. It then writes the end colors, an extra stop
		/// record when there are more than two stops, and the fill rectangle.
		/// </summary>
		internal override void ApplyToXls(PropertyBag.GradientStopOps props, ColorValue color)
		{
			DrawingTypes.XlsGradientType xlsType = DrawingTypes.XlsGradientType.Solid;
			switch (this.pathType)
			{
				case PathKind.Linear:
					xlsType = (this.scaled ? DrawingTypes.XlsGradientType.ShadeScale : DrawingTypes.XlsGradientType.Shade);
					// The xls angle is (450 - angle) mod 360, so a gradient angle of 90 is stored
					// as 0 and an angle of 0 as 90.
					props.SetValue(PropertyBag.LinePropertyId.Id018B, PropertyBag.GradientPosition.ToRaw(PropertyBag.GradientPosition.FromFloat((450f - this.angle) % 360f)));
					break;
				case PathKind.Circle:
					// Circle has no xls equivalent of its own. It is written as a shape gradient
					// after a diagnostic message.
					AssertHelper.WriteMessage("Circle gradient will not be converted to xls format");
					xlsType = DrawingTypes.XlsGradientType.ShadeShape;
					break;
				case PathKind.Shape:
					xlsType = DrawingTypes.XlsGradientType.ShadeShape;
					break;
				case PathKind.Rect:
					xlsType = DrawingTypes.XlsGradientType.ShadeCenter;
					break;
			}
			props.SetValue(PropertyBag.LinePropertyId.Id0180, (uint)xlsType);
			// The first and last stops become the fill and back colors. With more than two stops,
			// for example three, all three are also written as a record so the middle stop is
			// kept.
			if (stops.Count > 0)
			{
				props.SetColor(props.GetWorkbook(), PropertyBag.XlsColorRole.Fill, stops[0].Color, color);
				props.SetColor(props.GetWorkbook(), PropertyBag.XlsColorRole.FillBack, stops[stops.Count - 1].Color, color);
				if (stops.Count > 2)
				{
					PropertyBag.XlsRecordBuilder builder = new PropertyBag.XlsRecordBuilder(stops.Count);
					PropertyBag.XlsRecordItem item = new PropertyBag.XlsRecordItem();
					foreach (GradientStop stop in stops)
					{
						builder.Add(item.Init(new PropertyBag.XlsColorStop(props.GetWorkbook().GetThemeState(), stop.Color, color), stop.Position));
					}
					props.Merge(new PropertyBag((PropertyBag.LinePropertyId)407, builder.ToArray()));
				}
			}
			// Focus is written as 100. On reading, focus is used only when the bag holds no stop
			// record.
			props.SetValue(PropertyBag.LinePropertyId.Id018C, 100u);
			props.SetFillFlag(PropertyBag.XlsFlagId.Bit5, rotateWithShape);
			// Nothing is written when the fill rectangle is empty; otherwise right and bottom are
			// written as 1 minus their inset.
			if (!fillToRect.IsEmpty())
			{
				props.SetValue(PropertyBag.LinePropertyId.Id018D, PropertyBag.GradientPosition.ToRaw(PropertyBag.GradientPosition.FromFloat(fillToRect.leftInset)));
				props.SetValue(PropertyBag.LinePropertyId.Id018E, PropertyBag.GradientPosition.ToRaw(PropertyBag.GradientPosition.FromFloat(fillToRect.topInset)));
				props.SetValue(PropertyBag.LinePropertyId.Id018F, PropertyBag.GradientPosition.ToRaw(PropertyBag.GradientPosition.FromFloat(1f - fillToRect.rightInset)));
				props.SetValue(PropertyBag.LinePropertyId.Id0190, PropertyBag.GradientPosition.ToRaw(PropertyBag.GradientPosition.FromFloat(1f - fillToRect.bottomInset)));
			}
		}

		#endregion
		#region Load Methods

		internal override bool TryApplyFromXls(DrawingTypes.XlsGradientType type, PropertyBag.GradientStopOps props)
		{
			// Only Shade, ShadeCenter, ShadeShape and ShadeScale are accepted, and any other type
			// returns false, so ReadFillFromXls falls back to solid. Scaled is reset first and set
			// again near the end.
			scaled = false;
			switch (type)
			{
				case DrawingTypes.XlsGradientType.Shade:
					pathType = PathKind.Linear;
					break;
				case DrawingTypes.XlsGradientType.ShadeCenter:
					pathType = PathKind.Rect;
					break;
				case DrawingTypes.XlsGradientType.ShadeShape:
					pathType = PathKind.Shape;
					break;
				case DrawingTypes.XlsGradientType.ShadeScale:
					scaled = true;
					pathType = PathKind.Linear;
					break;
				default:
					return false;
			}

			// Reverses the save formula. A non-negative xls angle a gives (450 - a mod 360) mod
			// 360, so 0 reads as 90 and 90 as 0. A negative one gives (-a + 270) mod 360, so -45
			// reads as 315.
			float xlsAngle = PropertyBag.GradientPosition.ToFloat(PropertyBag.GradientPosition.FromRaw(props.Get(PropertyBag.LinePropertyId.Id018B).GetRawValue()));
			if (xlsAngle < 0)
			{
				angle = ((-xlsAngle + 270f) % 360f);
			}
			else
			{
				angle = ((450f - xlsAngle % 360f) % 360f);
			}

			int focus = props.Get(PropertyBag.LinePropertyId.Id018C).GetInt();
			// Focus outside -100 to 100 is treated as 0.
			if (focus < -100 || focus > 100)
			{
				focus = 0;
			}

			// Stops are rebuilt from scratch: from the stop record when the bag has a complex one,
			// otherwise from the two fill colors and the focus.
			stops.Clear();
			PropertyBag stopRecord = props.Find(PropertyBag.LinePropertyId.Id0197);
			if (stopRecord != null && stopRecord.IsComplex())
			{
				PropertyBag.XlsRecordReader recordReader = stopRecord.GetRecordReader();
				PropertyBag.XlsRecordItem item = new PropertyBag.XlsRecordItem();
				while (recordReader.ReadNext(item))
				{
					stops.Add(new GradientStop(item.GetPosition(), item.GetColor().GetColor(props, props.GetWorkbook())));
				}
			}

			int count = stops.Count;
			if (count > 0)
			{
				// Opacity is interpolated linearly across the stops, from the Id0184 value at the
				// first stop to the Id0182 value at the last. With 1 and 0.5 and stops at 0, 0.5
				// and 1, the stops get 1, 0.75 and 0.5. A value of exactly 1 adds no alpha
				// transform, so fully opaque stops keep their color as read.
				float startValue = PropertyBag.GradientPosition.ToFloat(PropertyBag.GradientPosition.FromRaw(props.Get(PropertyBag.LinePropertyId.Id0184).GetRawValue()));
				float valueRange = PropertyBag.GradientPosition.ToFloat(PropertyBag.GradientPosition.FromRaw(props.Get(PropertyBag.LinePropertyId.Id0182).GetRawValue())) - startValue;
				float firstPosition = stops[0].Position;
				float positionRange = stops[count - 1].Position - firstPosition;

				for (int i = 0; i < stops.Count; i++)
				{
					GradientStop stop = stops[i];
					float value = startValue + (valueRange * (stop.Position - firstPosition) / positionRange);
					if (value != 1f)
					{
						ColorValue.ColorBuilder builder = ColorValue.ColorBuilder.From(stop.Color);
						builder.AddTransform(new ColorValue.ColorTransform(ColorValue.ColorTransform.ColorTransformKind.Alpha, value));
						stops[i] = new GradientStop(stop.Position, builder.Build());
					}
				}
			}
			else
			{
				ColorValue firstColor = props.GetColorValue(props.GetWorkbook(), PropertyBag.XlsColorRole.Fill);
				ColorValue secondColor = props.GetColorValue(props.GetWorkbook(), PropertyBag.XlsColorRole.FillBack);
				// The two colors are swapped for a 90 degree angle with negative focus, or for any
				// other angle with focus strictly between 0 and 100.
				if ((angle == 90f ? focus < 0 : focus > 0 && focus < 100))
				{
					ColorValue swap = firstColor;
					firstColor = secondColor;
					secondColor = swap;
				}
				// Negative focus is then shifted up by 100 and becomes the middle stop's position.
				// For focus 50 at angle 0, the swapped colors give first at 0, second at 0.5 and
				// first at 1. Focus 100 gives only stops at 0 and 1, and focus 0 gives second at 0
				// and first at 1.
				if (focus < 0)
				{
					focus += 100;
				}
				if (focus > 0)
				{
					stops.Add(new GradientStop(0f, firstColor));
				}
				stops.Add(new GradientStop(focus / 100f, secondColor));
				if (focus < 100)
				{
					stops.Add(new GradientStop(1f, firstColor));
				}
			}

			scaled = (type == DrawingTypes.XlsGradientType.ShadeScale);
			rotateWithShape = props.GetFillFlag(PropertyBag.XlsFlagId.Bit5);
			// A scaled gradient drops its fill rectangle. The others read it and take the tile
			// rectangle paired with a matching preset fill rectangle; when none matches, tileRect
			// is left as it was.
			if (type == DrawingTypes.XlsGradientType.ShadeScale)
			{
				fillToRect = default(Insets);
			}
			else
			{
				fillToRect = new Insets(
					PropertyBag.GradientPosition.ToFloat(PropertyBag.GradientPosition.FromRaw(props.Get(PropertyBag.LinePropertyId.Id018D).GetRawValue())),
					PropertyBag.GradientPosition.ToFloat(PropertyBag.GradientPosition.FromRaw(props.Get(PropertyBag.LinePropertyId.Id018E).GetRawValue())),
					PropertyBag.GradientPosition.ToFloat(PropertyBag.GradientPosition.FromRaw(props.Get(PropertyBag.LinePropertyId.Id018F).GetRawValue())),
					PropertyBag.GradientPosition.ToFloat(PropertyBag.GradientPosition.FromRaw(props.Get(PropertyBag.LinePropertyId.Id0190).GetRawValue())));
				if (fillToRect == fullFillRect)
				{
					tileRect = fullTileRect;
				}
				else if (fillToRect == secondFillRect)
				{
					tileRect = secondTileRect;
				}
				else if (fillToRect == thirdFillRect)
				{
					tileRect = thirdTileRect;
				}
				else if (fillToRect == fourthFillRect)
				{
					tileRect = fourthTileRect;
				}
				else if (fillToRect == defaultFillRect)
				{
					tileRect = defaultTileRect;
				}
			}
			return true;
		}

		internal override FillState CreateGradientFill()
		{
			// Already a gradient, so conversion returns this instance and keeps all its settings.
			return this;
		}

		#endregion
		#region Xml Methods

		internal void ReadGradient(ElementReader reader)
		{
			// flip and rotWithShape come from attributes. The children supply the stops, the
			// direction or path, and the tile rectangle in whatever order they appear.
			reader.ReadAttributes(() =>
			{
				switch (reader.GetLocalName())
				{
					case "flip":
						flip = FillFormat2.ParseFlip(reader.GetReader().Value);
						break;
					case "rotWithShape":
						rotateWithShape = reader.ReadBool();
						break;
					default:
						reader.SkipAttribute();
						break;
				}
			});

			reader.ReadChildren(() =>
			{
				switch (reader.GetLocalName())
				{
					case "gsLst":
						ReadGradientStops(reader);
						break;
					case "lin":
						ReadLinear(reader);
						break;
					case "path":
						this.ReadPath(reader);
						break;
					case "tileRect":
						tileRect = reader.ReadMargins();
						break;
					default:
						reader.SkipElement();
						break;
				}
			});
		}

		internal void ReadGradientStops(ElementReader reader)
		{
			// Stops are appended, so a second gsLst adds to the first rather than replacing it.
			reader.ReadChildren(() =>
			{
				switch (reader.GetLocalName())
				{
					case "gs":
						this.stops.Add(new GradientStop(reader));
						break;
					default:
						reader.SkipElement();
						break;
				}
			});
		}

		internal void ReadLinear(ElementReader reader)
		{
			// A lin element is expected to have no content. Anything inside is reported as an
			// error, and the attributes are still read.
			if (!reader.GetReader().IsEmptyElement)
			{
				reader.ReportError();
			}

			// A lin element sets the linear path; a later path element in the same gradient
			// overwrites it.
			this.pathType = PathKind.Linear;

			reader.ReadAttributes(() =>
			{
				switch (reader.GetLocalName())
				{
					case "ang":
						angle = (float)reader.ReadValidAngle();
						break;
					case "scaled":
						scaled = reader.ReadBool();
						break;
					default:
						reader.SkipAttribute();
						break;
				}
			});
		}

		internal void WriteLinear(ElementWriter2 writer)
		{
			writer.WriteAngleAttribute("ang", angle);
			writer.WriteBoolAttribute("scaled", scaled);
		}

		internal void ReadPath(ElementReader reader)
		{
			reader.ReadAttributes(() =>
			{
				switch (reader.GetLocalName())
				{
					case "path":
						// The path attribute sets the kind, and the fillToRect child sets the fill
						// rectangle; the tile rectangle is read by ReadGradient.
						pathType = GradientFill.ParsePath(reader.GetReader().Value);
						break;
					default:
						reader.SkipAttribute();
						break;
				}
			});

			reader.ReadChildren(() =>
			{
				switch (reader.GetLocalName())
				{
					case "fillToRect":
						fillToRect = reader.ReadMargins();
						break;
					default:
						reader.SkipElement();
						break;
				}
			});
		}

		internal override void Write(ElementWriter2 writer)
		{
			writer.WriteStartNsElement("a", "gradFill");
			this.WriteGradient(writer);
			writer.CloseElement();
		}

		internal void WriteGradient(ElementWriter2 writer)
		{
			// rotWithShape is always written and flip only when set. The stop list comes first,
			// then lin or path, then tileRect only when it is non-empty.
			writer.WriteBoolAttribute("rotWithShape", rotateWithShape);
			if (flip != FlipMode.None)
				writer.WriteStringAttribute("flip", FillFormat2.FormatFlip(flip));
			writer.WriteStartNsElement("a", "gsLst");
			for (int i = 0; i < this.stops.Count; i++)
			{
				GradientStop stop = this.stops[i];
				stop.Write(writer);
			}
			writer.CloseElement();
			switch (pathType)
			{
				case PathKind.Linear:
					writer.WriteStartNsElement("a", "lin");
					this.WriteLinear(writer);
					break;
				default:
					writer.WriteStartNsElement("a", "path");
					this.WritePath(writer);
					break;
			}
			// Closes whichever of lin or path was opened in the switch.
			writer.CloseElement();
			if (!tileRect.IsEmpty())
			{
				writer.WriteStartNsElement("a", "tileRect");
				writer.WriteMargins(tileRect);
				writer.CloseElement();
			}
		}

		internal void WritePath(ElementWriter2 writer)
		{
			writer.WriteStringAttribute("path", GradientFill.FormatPath(pathType));
			if (!fillToRect.IsEmpty())
			{
				writer.WriteStartNsElement("a", "fillToRect");
				writer.WriteMargins(fillToRect);
				writer.CloseElement();
			}
		}

		/// <summary>
		/// Unknown values, including null, read as Circle.
		/// </summary>
		private static PathKind ParsePath(string value)
		{
			// &path=circle|rect|shape
			switch (value)
			{
				case "circle":
					return PathKind.Circle;
				case "rect":
					return PathKind.Rect;
				case "shape":
					return PathKind.Shape;
				default:
					return PathKind.Circle;
			}
		}

		/// <summary>
		/// Linear also maps to shape, though WriteGradient writes linear gradients as lin and does
		/// not call this.
		/// </summary>
		private static string FormatPath(PathKind pathType)
		{
			// &path=circle|rect|shape
			switch (pathType)
			{
				case PathKind.Circle:
					return "circle";
				case PathKind.Rect:
					return "rect";
				default:
					return "shape";
			}
		}

		#endregion
	}

	#endregion
	#region GradientStop

	/// <summary>
	/// Immutable pair of a position and a color, so changing a stop means replacing it in its list.
	/// </summary>
	internal class GradientStop
	{
		private readonly ColorValue color;
		private readonly float position;

		internal GradientStop(float position, ColorValue color)
		{
			this.position = position;
			this.color = color;
		}

		/// <summary>
		/// Copy used when cloning a gradient. The color argument is passed to WithPlaceholder on
		/// the copied color.
		/// </summary>
		internal GradientStop(GradientStop source, ColorValue color)
		{
			this.position = source.position;
			this.color = source.color.WithPlaceholder(color);
		}

		internal GradientStop(ElementReader reader)
		{
			// Position defaults to 0 when pos is missing, and the color is read from the element's
			// content after the attributes.
			float readPosition = 0f;
			reader.ReadAttributes(() =>
			{
				if (reader.GetLocalName() == "pos")
				{
					readPosition = reader.ReadFloatValue();
					return;
				}
				reader.SkipAttribute();
			});
			this.position = readPosition;
			this.color = ColorValue.ColorIo.Read(reader, false);
		}

		/// <summary>
		/// Transparency is applied only when alpha is non-zero, so 0 leaves the color as given. The
		/// position is narrowed to float.
		/// </summary>
		internal static GradientStop Create(double position, ColorValue color, double alpha)
		{
			if (alpha != 0d)
			{
				color = color.WithTransparency(alpha);
			}
			return new GradientStop((float)position, color);
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj != null && this.GetType() == obj.GetType())
			{
				GradientStop other = (GradientStop)obj;
				return this.position == other.position
					&& this.color.Equals(other.color);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Position is scaled by 100 and truncated, so both 0.5 and 0.504 contribute 50.
			return (int)(this.position * 100d) ^ this.color.GetHashCode();
		}

		internal ColorValue Color
		{
			get { return color; }
		}

		internal float Position
		{
			get { return position; }
		}

		internal void Write(ElementWriter2 writer)
		{
			writer.WriteStartNsElement("a", "gs");
			writer.WritePercentAttribute("pos", position);
			ColorValue.ColorIo.Write(color, writer);
			writer.CloseElement();
		}
	}

	#endregion
	#region GroupFill

	/// <summary>
	/// Carries no settings of its own. It keeps the inherited colors and writes an empty grpFill.
	/// </summary>
	internal class GroupFill : FillState
	{
		internal GroupFill(FillFormat2 owner)
			: base(owner)
		{
		}

		internal GroupFill(FillFormat2 owner, GroupFill source, ColorValue color)
			: base(owner, source, color)
		{
		}

		internal GroupFill(FillFormat2 owner, ElementReader reader)
			: base(owner)
		{
			// A grpFill with attributes or content is reported as an error, and nothing is read
			// from it.
			if (reader.GetReader().AttributeCount != 0 || !reader.GetReader().IsEmptyElement)
			{
				reader.ReportError();
			}
		}

		internal override FillKind FillType
		{
			get { return FillKind.Group; }
		}

		internal override FillState CloneWithColor(FillFormat2 owner, ColorValue color)
		{
			return new GroupFill(owner, this, color);
		}

		internal override void Write(ElementWriter2 writer)
		{
			writer.WriteStartNsElement("a", "grpFill");
			writer.CloseElement();
		}

		/// <summary>
		/// The temporary solid state copies this state's colors, so the xls output is a solid fill
		/// of the primary color.
		/// </summary>
		internal override void ApplyToXls(PropertyBag.GradientStopOps props, ColorValue color)
		{
			// Convert to a solid fill.
			new SolidFill(this.owner, this).ApplyToXls(props, color);
		}

		/// <summary>
		/// Always declines to read from a property bag.
		/// </summary>
		internal override bool TryApplyFromXls(DrawingTypes.XlsGradientType type, PropertyBag.GradientStopOps props)
		{
			return false;
		}
	}

	#endregion
	#region NoFill2

	/// <summary>
	/// Keeps the inherited colors even though nothing is drawn, so turning the fill back on can
	/// restore them.
	/// </summary>
	internal class NoFill2 : FillState
	{
		internal NoFill2(FillFormat2 owner)
			: base(owner)
		{
		}

		internal NoFill2(FillFormat2 owner, FillState source)
			: base(owner, source)
		{
		}

		internal NoFill2(FillFormat2 owner, FillState source, ColorValue color)
			: base(owner, source, color)
		{
		}

		internal NoFill2(FillFormat2 owner, ElementReader reader)
			: base(owner)
		{
			// Attributes are skipped, and any content is reported as an error.
			if (reader.GetReader().AttributeCount != 0)
			{
				reader.SkipAttributes();
			}
			if (!reader.GetReader().IsEmptyElement)
			{
				reader.ReportError();
			}
		}

		internal override FillKind FillType
		{
			get { return FillKind.NoFill; }
		}

		internal override FillState CloneWithColor(FillFormat2 owner, ColorValue color)
		{
			return new NoFill2(owner, this, color);
		}

		internal override void Write(ElementWriter2 writer)
		{
			writer.WriteStartNsElement("a", "noFill");
			writer.CloseElement();
		}

		/// <summary>
		/// ApplyFill does not call this for no fill; calling it directly writes the fill flag as
		/// off.
		/// </summary>
		internal override void ApplyToXls(PropertyBag.GradientStopOps props, ColorValue color)
		{
			props.SetFillFlag(PropertyBag.XlsFlagId.Bit4, false);
		}

		/// <summary>
		/// There is nothing to read, so it always reports success.
		/// </summary>
		internal override bool TryApplyFromXls(DrawingTypes.XlsGradientType type, PropertyBag.GradientStopOps props)
		{
			return true;
		}
	}

	#endregion
	#region PatternFill

	/// <summary>
	/// The primary color is the pattern's foreground and the secondary its background. The pattern
	/// itself is a value of the top-level FillKind enum.
	/// </summary>
	internal class PatternFill : FillState
	{
		private global::FillKind pattern;

		internal PatternFill(FillFormat2 owner)
			: base(owner)
		{
		}

		internal PatternFill(FillFormat2 owner, ColorValue foreground, ColorValue background, global::FillKind pattern)
			: base(owner, foreground, background)
		{
			this.pattern = pattern;
		}

		internal PatternFill(FillFormat2 owner, PatternFill source, ColorValue color)
			: base(owner, source, color)
		{
			this.pattern = source.pattern;
		}

		/// <summary>
		/// Made by conversion from another kind, so the pattern is not set and keeps its enum
		/// default.
		/// </summary>
		internal PatternFill(FillFormat2 owner, FillState source)
			: base(owner, source)
		{
		}

		internal PatternFill(FillFormat2 owner, ElementReader reader)
			: base(owner)
		{
			// Starts from the Accent1 default so a pattern without a usable fgClr still has a
			// foreground. An empty fgClr or bgClr keeps the current color.
			this.PrimaryColor = FillState.WhiteColor;

			reader.ReadAttributes(() =>
			{
				switch (reader.GetLocalName())
				{
					case "prst":
						this.pattern = PatternFill.ParsePattern(reader, reader.GetReader().Value);
						break;
					default:
						reader.SkipAttribute();
						break;
				}
			});

			reader.ReadChildren(() =>
			{
				switch (reader.GetLocalName())
				{
					case "fgClr":
						if (!reader.GetReader().IsEmptyElement)
						{
							this.PrimaryColor = ColorValue.ColorIo.Read(reader, true);
						}
						break;
					case "bgClr":
						if (!reader.GetReader().IsEmptyElement)
						{
							this.SecondaryColor = ColorValue.ColorIo.Read(reader, false);
						}
						break;
					default:
						reader.SkipElement();
						break;
				}
			});
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj != null && this.GetType() == obj.GetType())
			{
				PatternFill other = (PatternFill)obj;
				return base.Equals(other)
					&& this.pattern == other.pattern;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() ^ (int)this.pattern;
		}

		internal override FillKind FillType
		{
			get { return FillKind.Pattern; }
		}

		internal override FillState CloneWithColor(FillFormat2 owner, ColorValue color)
		{
			return new PatternFill(owner, this, color);
		}

		/// <summary>
		/// The foreground color is always written, and bgClr is left out when there is no secondary
		/// color.
		/// </summary>
		internal override void Write(ElementWriter2 writer)
		{
			writer.WriteStartNsElement("a", "pattFill");
			writer.WriteStringAttribute("prst", PatternFill.FormatPattern(this.pattern));
			writer.WriteStartNsElement("a", "fgClr");
			ColorValue.ColorIo.Write(this.PrimaryColor, writer);
			writer.CloseElement();
			if (this.SecondaryColor != null)
			{
				writer.WriteStartNsElement("a", "bgClr");
				ColorValue.ColorIo.Write(this.SecondaryColor, writer);
				writer.CloseElement();
			}
			writer.CloseElement();
		}

		/// <summary>
		/// The temporary solid state copies this state's colors, so the xls output is a solid fill
		/// of the foreground color.
		/// </summary>
		internal override void ApplyToXls(PropertyBag.GradientStopOps props, ColorValue color)
		{
			// Convert to a solid fill.
			new SolidFill(this.owner, this).ApplyToXls(props, color);
		}

		/// <summary>
		/// ReadFillFromXls creates only no-fill, gradient or solid states; a call here throws
		/// NotSupportedException.
		/// </summary>
		internal override bool TryApplyFromXls(DrawingTypes.XlsGradientType type, PropertyBag.GradientStopOps props)
		{
			throw new NotSupportedException();
		}

		internal override FillState CreatePatternFill()
		{
			return this;
		}

		/// <summary>
		/// Maps each prst token to the top-level enum. FormatPattern holds the reverse table, so a
		/// new pattern has to be added to both.
		/// </summary>
		private static global::FillKind ParsePattern(ElementReader reader, string value)
		{
			switch (value)
			{
				case "pct5":
					return global::FillKind.Percent5;
				case "pct10":
					return global::FillKind.Percent10;
				case "pct20":
					return global::FillKind.Percent20;
				case "pct25":
					return global::FillKind.Percent25;
				case "pct30":
					return global::FillKind.Percent30;
				case "pct40":
					return global::FillKind.Percent40;
				case "pct50":
					return global::FillKind.Percent50;
				case "pct60":
					return global::FillKind.Percent60;
				case "pct70":
					return global::FillKind.Percent70;
				case "pct75":
					return global::FillKind.Percent75;
				case "pct80":
					return global::FillKind.Percent80;
				case "pct90":
					return global::FillKind.Percent90;
				case "horz":
					return global::FillKind.Horizontal;
				case "vert":
					return global::FillKind.Vertical;
				case "ltHorz":
					return global::FillKind.LightHorizontal;
				case "ltVert":
					return global::FillKind.LightVertical;
				case "dkHorz":
					return global::FillKind.DarkHorizontal;
				case "dkVert":
					return global::FillKind.DarkVertical;
				case "narHorz":
					return global::FillKind.NarrowHorizontal;
				case "narVert":
					return global::FillKind.NarrowVertical;
				case "dashHorz":
					return global::FillKind.DashedHorizontal;
				case "dashVert":
					return global::FillKind.DashedVertical;
				case "cross":
					return global::FillKind.Cross;
				case "dnDiag":
					return global::FillKind.DownwardDiagonal;
				case "upDiag":
					return global::FillKind.UpwardDiagonal;
				case "ltDnDiag":
					return global::FillKind.LightDownwardDiagonal;
				case "ltUpDiag":
					return global::FillKind.LightUpwardDiagonal;
				case "dkDnDiag":
					return global::FillKind.DarkDownwardDiagonal;
				case "dkUpDiag":
					return global::FillKind.DarkUpwardDiagonal;
				case "wdDnDiag":
					return global::FillKind.WideDownwardDiagonal;
				case "wdUpDiag":
					return global::FillKind.WideUpwardDiagonal;
				case "dashDnDiag":
					return global::FillKind.DashedDownwardDiagonal;
				case "dashUpDiag":
					return global::FillKind.DashedUpwardDiagonal;
				case "diagCross":
					return global::FillKind.DiagonalCross;
				case "smCheck":
					return global::FillKind.SmallCheckerBoard;
				case "lgCheck":
					return global::FillKind.LargeCheckerBoard;
				case "smGrid":
					return global::FillKind.SmallGrid;
				case "lgGrid":
					return global::FillKind.LargeGrid;
				case "dotGrid":
					return global::FillKind.DottedGrid;
				case "smConfetti":
					return global::FillKind.SmallConfetti;
				case "lgConfetti":
					return global::FillKind.LargeConfetti;
				case "horzBrick":
					return global::FillKind.HorizontalBrick;
				case "diagBrick":
					return global::FillKind.DiagonalBrick;
				case "solidDmnd":
					return global::FillKind.SolidDiamond;
				case "openDmnd":
					return global::FillKind.OutlinedDiamond;
				case "dotDmnd":
					return global::FillKind.DottedDiamond;
				case "plaid":
					return global::FillKind.Plaid;
				case "sphere":
					return global::FillKind.Sphere;
				case "weave":
					return global::FillKind.Weave;
				case "divot":
					return global::FillKind.Divot;
				case "shingle":
					return global::FillKind.Shingle;
				case "wave":
					return global::FillKind.Wave;
				case "trellis":
					return global::FillKind.Trellis;
				case "zigZag":
					return global::FillKind.ZigZag;
			}
			// An unknown preset pattern is skipped in the reader and falls back to Percent90.
			reader.ReportError();
			return global::FillKind.Percent90;
		}

		private static string FormatPattern(global::FillKind pattern)
		{
			// A value missing from the table is written as trellis, so it does not survive a round
			// trip unchanged.
			switch (pattern)
			{
				case global::FillKind.Percent5:
					return "pct5";
				case global::FillKind.Percent10:
					return "pct10";
				case global::FillKind.Percent20:
					return "pct20";
				case global::FillKind.Percent25:
					return "pct25";
				case global::FillKind.Percent30:
					return "pct30";
				case global::FillKind.Percent40:
					return "pct40";
				case global::FillKind.Percent50:
					return "pct50";
				case global::FillKind.Percent60:
					return "pct60";
				case global::FillKind.Percent70:
					return "pct70";
				case global::FillKind.Percent75:
					return "pct75";
				case global::FillKind.Percent80:
					return "pct80";
				case global::FillKind.Percent90:
					return "pct90";
				case global::FillKind.Horizontal:
					return "horz";
				case global::FillKind.Vertical:
					return "vert";
				case global::FillKind.LightHorizontal:
					return "ltHorz";
				case global::FillKind.LightVertical:
					return "ltVert";
				case global::FillKind.DarkHorizontal:
					return "dkHorz";
				case global::FillKind.DarkVertical:
					return "dkVert";
				case global::FillKind.NarrowHorizontal:
					return "narHorz";
				case global::FillKind.NarrowVertical:
					return "narVert";
				case global::FillKind.DashedHorizontal:
					return "dashHorz";
				case global::FillKind.DashedVertical:
					return "dashVert";
				case global::FillKind.Cross:
					return "cross";
				case global::FillKind.DownwardDiagonal:
					return "dnDiag";
				case global::FillKind.UpwardDiagonal:
					return "upDiag";
				case global::FillKind.LightDownwardDiagonal:
					return "ltDnDiag";
				case global::FillKind.LightUpwardDiagonal:
					return "ltUpDiag";
				case global::FillKind.DarkDownwardDiagonal:
					return "dkDnDiag";
				case global::FillKind.DarkUpwardDiagonal:
					return "dkUpDiag";
				case global::FillKind.WideDownwardDiagonal:
					return "wdDnDiag";
				case global::FillKind.WideUpwardDiagonal:
					return "wdUpDiag";
				case global::FillKind.DashedDownwardDiagonal:
					return "dashDnDiag";
				case global::FillKind.DashedUpwardDiagonal:
					return "dashUpDiag";
				case global::FillKind.DiagonalCross:
					return "diagCross";
				case global::FillKind.SmallCheckerBoard:
					return "smCheck";
				case global::FillKind.LargeCheckerBoard:
					return "lgCheck";
				case global::FillKind.SmallGrid:
					return "smGrid";
				case global::FillKind.LargeGrid:
					return "lgGrid";
				case global::FillKind.DottedGrid:
					return "dotGrid";
				case global::FillKind.SmallConfetti:
					return "smConfetti";
				case global::FillKind.LargeConfetti:
					return "lgConfetti";
				case global::FillKind.HorizontalBrick:
					return "horzBrick";
				case global::FillKind.DiagonalBrick:
					return "diagBrick";
				case global::FillKind.SolidDiamond:
					return "solidDmnd";
				case global::FillKind.OutlinedDiamond:
					return "openDmnd";
				case global::FillKind.DottedDiamond:
					return "dotDmnd";
				case global::FillKind.Plaid:
					return "plaid";
				case global::FillKind.Sphere:
					return "sphere";
				case global::FillKind.Weave:
					return "weave";
				case global::FillKind.Divot:
					return "divot";
				case global::FillKind.Shingle:
					return "shingle";
				case global::FillKind.Wave:
					return "wave";
				case global::FillKind.Trellis:
					return "trellis";
				case global::FillKind.ZigZag:
					return "zigZag";
			}
			return "trellis";
		}
	}

	#endregion
	#region SolidFill

	/// <summary>
	/// One visible color, the primary. The secondary is never written but is carried into
	/// conversions; for example, it becomes a gradient's last stop.
	/// </summary>
	internal class SolidFill : FillState
	{
		internal SolidFill(FillFormat2 owner)
			: base(owner)
		{
		}

		internal SolidFill(FillFormat2 owner, ColorValue color)
			: base(owner, color)
		{
		}

		internal SolidFill(FillFormat2 owner, FillState source)
			: base(owner, source)
		{
		}

		internal SolidFill(FillFormat2 owner, FillState source, ColorValue color)
			: base(owner, source, color)
		{
		}

		internal SolidFill(FillFormat2 owner, ElementReader reader)
			: base(owner)
		{
			// Attributes are ignored. The color defaults to Accent1 and is replaced by the child
			// color when the element has content.
			if (reader.GetReader().AttributeCount != 0)
			{
				reader.SkipAttributes();
			}
			this.PrimaryColor = FillState.WhiteColor;
			if (!reader.GetReader().IsEmptyElement)
			{
				this.PrimaryColor = ColorValue.ColorIo.Read(reader, false);
			}
		}

		internal override FillKind FillType
		{
			get { return FillKind.Solid; }
		}

		internal override FillState CloneWithColor(FillFormat2 owner, ColorValue color)
		{
			return new SolidFill(owner, this, color);
		}

		internal override void Write(ElementWriter2 writer)
		{
			writer.WriteStartNsElement("a", "solidFill");
			ColorValue.ColorIo.Write(this.PrimaryColor, writer);
			writer.CloseElement();
		}

		internal override void ApplyToXls(PropertyBag.GradientStopOps props, ColorValue color)
		{
			// Sets the gradient type property to 0 before writing the color.
			props.SetValue(PropertyBag.LinePropertyId.Id0180, 0u);
			props.SetColor(props.GetWorkbook(), PropertyBag.XlsColorRole.Fill, this.PrimaryColor, color);
			// Transparency is stored as opacity, so a transparency of 0.25 writes 0.75. A fully
			// opaque color writes no opacity value.
			double alpha = this.PrimaryColor.GetTransparency();
			if (alpha != 0)
			{
				props.SetValue(PropertyBag.LinePropertyId.Id0182, PropertyBag.DoubleToFixed(1 - alpha));
			}
		}

		internal override bool TryApplyFromXls(DrawingTypes.XlsGradientType type, PropertyBag.GradientStopOps props)
		{
			// Reverse of ApplyToXls: the stored opacity is turned back into transparency, so 0.75
			// reads as 0.25. A result of 0 adds no transparency.
			ColorValue.ColorBuilder builder = props.GetColorBuilder(props.GetWorkbook(), PropertyBag.XlsColorRole.Fill);
			double alpha = 1 - props.Get(PropertyBag.LinePropertyId.Id0182).GetDouble();
			if (alpha != 0)
			{
				builder.SetTransparency(alpha);
			}
			this.PrimaryColor = builder.Build();
			return true;
		}

		internal override FillState CreateSolidFill()
		{
			// Already solid, so conversion returns this instance.
			return this;
		}
	}

	#endregion
}
