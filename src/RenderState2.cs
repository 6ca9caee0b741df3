/// <summary>
/// Holds the geometry insets, preset position mode, angle, and wrap and radial flags that a
/// gradient uses when drawn. The constructor sets IsEnabled to true, while Empty keeps the default
/// value, with IsEnabled false and every other field at its default. Equality and the hash cover
/// angle, geometry, mode, wrap and radial but not IsEnabled, so an enabled and a disabled state
/// with the same values compare equal. GradientFill builds one per fill and may include it in its
/// own equality.
/// </summary>
internal struct RenderState2
{
	private Insets geometry;

	private FillFormat2.PresetPosition mode;

	private float angle;

	private bool isEnabled;

	private bool isRadial;

	private bool wrap;

	internal static readonly RenderState2 Empty;

	internal RenderState2(Insets geometry, FillFormat2.PresetPosition mode, float angle, bool wrap, bool isRadial)
	{
		isEnabled = true;
		this.geometry = geometry;
		this.mode = mode;
		this.angle = angle;
		this.wrap = wrap;
		this.isRadial = isRadial;
	}

	internal float Angle
	{
		get
		{
			return angle;
		}
		set
		{
			angle = value;
		}
	}

	internal bool IsEnabled
	{
		get
		{
			return isEnabled;
		}
		set
		{
			isEnabled = value;
		}
	}

	internal bool IsRadial
	{
		get
		{
			return isRadial;
		}
		set
		{
			isRadial = value;
		}
	}

	internal bool Wrap
	{
		get
		{
			return wrap;
		}
		set
		{
			wrap = value;
		}
	}

	internal FillFormat2.PresetPosition Mode
	{
		get
		{
			return mode;
		}
		set
		{
			mode = value;
		}
	}

	internal Insets Geometry
	{
		get
		{
			return geometry;
		}
		set
		{
			geometry = value;
		}
	}

	public override bool Equals(object obj)
	{
		return obj is RenderState2 && AreEqual(this, (RenderState2)obj);
	}

	public override int GetHashCode()
	{
		return Angle.GetHashCode() ^ Geometry.GetHashCode() ^ Mode.GetHashCode() ^ Wrap.GetHashCode() ^ IsRadial.GetHashCode();
	}

	public static bool AreEqual(RenderState2 left, RenderState2 right)
	{
		return left.Angle == right.Angle && left.Geometry == right.Geometry && left.Mode == right.Mode && left.Wrap == right.Wrap && left.IsRadial == right.IsRadial;
	}

	public static bool AreNotEqual(RenderState2 left, RenderState2 right)
	{
		return !AreEqual(left, right);
	}
}
