/*
 * Base class for gradient fill descriptions read from a SpreadsheetGear fill format and used as
 * value-like keys. Equality and a precomputed hash cover the color model and the stops, and also
 * the render settings when asked. The constructor reads every stop once, optionally in reverse,
 * and records whether the positions ever go backwards. Subclasses supply the brush creation and
 * settings copy that the IStateHolder methods forward to.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal abstract class GradientFill : IStateHolder
{
	internal abstract bool IsGradient();

	internal abstract BorderStyle2 CreateBrush();

	internal abstract void CopySettings(BorderStyle2 target);

	private readonly ShapeReference.ReferenceState referenceState;

	private readonly GradientStop[] stops;

	private readonly RenderState2 settings;

	private readonly FillFormat2.FlipMode kind;

	private readonly bool hasUnsortedStops;

	private readonly bool compareSettings;

	private readonly int hashCode;

	/// <summary>
	/// Reverse mode reads stops from last to first and mirrors each position as 1 - p, so stops at
	/// 0, 0.3 and 1 become 0, 0.7 and 1. Radial mode only sets a flag in Settings. includeSettings
	/// decides whether Settings counts in Equals and in the hash.
	/// </summary>
	internal GradientFill(IFillFormat fill, BrushMode brushMode, ShapeReference.ReferenceState reference, bool includeSettings)
	{
		referenceState = reference;
		FillFormat format = fill as FillFormat;
		IGradientStops gradientStops = fill.GradientStops;
		int count = gradientStops.Count;
		Insets geometry = format.GetRotationData();
		FillFormat2.PresetPosition mode = format.GetShadeType();
		float angle = (float)format.GetDegree();
		bool reverse = brushMode == BrushMode.Reverse;
		bool radial = brushMode == BrushMode.Radial;
		float previousPosition = 0f;
		stops = new GradientStop[count];
		kind = format.GetColorModel();
		// The hash is built once, here, by XOR of the kind, each stop and, when compared, the
		// settings. All of these fields are readonly, so the hash stays valid.
		hashCode ^= kind.GetHashCode();
		for (int i = 0; i < count; i++)
		{
			int index = (!reverse) ? i : (count - i - 1);
			IGradientStop gradientStop = gradientStops[index];
			IColorFormat color = gradientStop.Color;
			float transparency = gradientStop.Transparency;
			float position = gradientStop.Position;
			Color stopColor = ShapeHelpers2.GetColorWithTransparency(color, transparency);
			float adjustedPosition = (!reverse) ? position : (1f - position);
			GradientStop stop = new GradientStop(stopColor, adjustedPosition);
			// Order is checked only against the previous stop, starting from 0, so a negative
			// first position also sets the flag.
			if (adjustedPosition < previousPosition)
			{
				hasUnsortedStops = true;
			}
			previousPosition = adjustedPosition;
			hashCode ^= stop.GetHashCode();
			stops[i] = stop;
		}
		settings = new RenderState2(geometry, mode, angle, false, radial);
		if (compareSettings = includeSettings)
		{
			hashCode ^= settings.GetHashCode();
		}
	}

	internal GradientStop[] GradientStops
	{
		get
		{
			return stops;
		}
	}

	/// <summary>
	/// Clones before sorting so GradientStops keeps the read order; when the stops are already in
	/// order, the same array is returned.
	/// </summary>
	internal GradientStop[] SortedGradientStops
	{
		get
		{
			GradientStop[] array = GradientStops;
			if (HasUnsortedStops)
			{
				array = (GradientStop[])array.Clone();
				Array.Sort(array, (GradientStop left, GradientStop right) => Math.Sign(left.Position - right.Position));
			}
			return array;
		}
	}

	internal bool HasUnsortedStops
	{
		get
		{
			return hasUnsortedStops;
		}
	}

	internal FloatRectangle GetTransform()
	{
		return referenceState.GetBounds();
	}

	internal RenderState2 Settings
	{
		get
		{
			return settings;
		}
	}

	internal FillFormat2.FlipMode Kind
	{
		get
		{
			return kind;
		}
	}

	/// <summary>
	/// Stops are compared in stored order, not sorted order, and settings only when this instance
	/// was built to compare them.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (obj != null && GetType() == obj.GetType())
		{
			GradientFill other = (GradientFill)obj;
			if (kind != other.kind)
			{
				return false;
			}
			if (compareSettings && !settings.Equals(other.settings))
			{
				return false;
			}
			int num = stops.Length;
			if (num != other.stops.Length)
			{
				return false;
			}
			for (int i = 0; i < num; i++)
			{
				if (GradientStop.AreNotEqual(stops[i], other.stops[i]))
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}

	public override int GetHashCode()
	{
		return hashCode;
	}

	bool IStateHolder.IsGradient()
	{
		return IsGradient();
	}

	BorderStyle2 IStateHolder.CreateBrush()
	{
		return CreateBrush();
	}

	void IStateHolder.CopySettings(BorderStyle2 target)
	{
		CopySettings(target);
	}
}
