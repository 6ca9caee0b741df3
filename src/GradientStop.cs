/*
 * Holds one gradient color and its position. Equals, AreEqual and the hash all use both fields,
 * and the position is compared as an exact float. GradientFill builds its own equality and hash
 * from these stops.
 */
using SpreadsheetGear;

internal struct GradientStop
{
	private Color color;

	private float position;

	internal GradientStop(Color color, float position)
	{
		this.color = color;
		this.position = position;
	}

	internal Color Color
	{
		get
		{
			return color;
		}
		set
		{
			color = value;
		}
	}

	internal float Position
	{
		get
		{
			return position;
		}
		set
		{
			position = value;
		}
	}

	public override bool Equals(object obj)
	{
		return obj is GradientStop && AreEqual(this, (GradientStop)obj);
	}

	public override int GetHashCode()
	{
		return Color.GetHashCode() ^ Position.GetHashCode();
	}

	public static bool AreEqual(GradientStop left, GradientStop right)
	{
		return left.Color == right.Color && left.Position == right.Position;
	}

	public static bool AreNotEqual(GradientStop left, GradientStop right)
	{
		return !AreEqual(left, right);
	}
}
