/*
 * Provides float angle constants and helpers for degree conversion, range checks, wrapping and
 * quadrant lookup, plus two value types. PolarVector stores an angle in radians and a radius, and
 * converts to and from Cartesian points. RightTriangle2 treats a zero field as unknown and derives
 * a missing quantity lazily from the others, caching it in its field. Each RightTriangle2 setter
 * clears every field except the one set just before it, so the values that define the triangle are
 * the two most recently set.
 */
using System;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

internal static class AngleMath
{
	internal struct PolarVector
	{
		private float angle;

		private float radius;

		internal PolarVector(float angle, float radius)
		{
			this.angle = angle;
			this.radius = radius;
		}

		/// <summary>
		/// Radius is the Euclidean length and Atan2 gives the angle in radians within [-π, π], e.g.
		/// the point (0, 2) gives radius 2 and angle π/2.
		/// </summary>
		internal PolarVector(FloatPoint point)
		{
			radius = (float)Math.Sqrt(point.GetX() * point.GetX() + point.GetY() * point.GetY());
			angle = (float)Math.Atan2(point.GetY(), point.GetX());
		}

		internal PolarVector(GridPoint point)
		{
			radius = (float)Math.Sqrt(point.GetX() * point.GetX() + point.GetY() * point.GetY());
			angle = (float)Math.Atan2(point.GetY(), point.GetX());
		}

		internal float Angle()
		{
			return angle;
		}

		internal void Angle(float value)
		{
			angle = value;
		}

		internal float Radius()
		{
			return radius;
		}

		internal void Radius(float value)
		{
			radius = value;
		}

		internal FloatPoint Vector()
		{
			return new FloatPoint((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
		}

		internal void Vector(FloatPoint value)
		{
			// Rebuilds the whole struct from the point, so both angle and radius change.
			this = new PolarVector(value);
		}

		internal GridPoint IntegerVector()
		{
			// Adding 0.5 before the int cast rounds non-negative coordinates to the nearest
			// integer, e.g. 2.6 becomes 3.
			return new GridPoint((int)(Math.Cos(angle) * radius + 0.5), (int)(Math.Sin(angle) * radius + 0.5));
		}

		internal void IntegerVector(GridPoint value)
		{
			this = new PolarVector(value);
		}
	}

	/// <summary>
	/// Zero in any of the four fields means unknown; a getter computes a missing value from the
	/// others on first use and stores it.
	/// </summary>
	internal struct RightTriangle2
	{
		internal enum TriangleField
		{
			Angle,
			AdjacentSide,
			OppositeSide,
			Hypotenuse
		}

		/// <summary>
		/// lastField is the most recently set quantity and previousField the one before it;
		/// MarkKnown keeps previousField when the next value is set.
		/// </summary>
		private TriangleField lastField;

		private TriangleField previousField;

		private double angle;

		private double adjacentSide;

		private double oppositeSide;

		private double hypotenuse;

		internal RightTriangle2(TriangleField firstField, double firstValue, TriangleField secondField, double secondValue)
		{
			// All four start at zero so only the two given values count as known; if both
			// arguments name the same field, the second value wins.
			hypotenuse = (oppositeSide = (adjacentSide = (angle = 0f)));
			previousField = firstField;
			lastField = secondField;
			TriangleField field = firstField;
			double value = firstValue;
			for (int i = 0; i < 2; i++)
			{
				switch (field)
				{
				case TriangleField.Angle:
					angle = value;
					break;
				case TriangleField.AdjacentSide:
					adjacentSide = value;
					break;
				case TriangleField.OppositeSide:
					oppositeSide = value;
					break;
				case TriangleField.Hypotenuse:
					hypotenuse = value;
					break;
				}
				field = secondField;
				value = secondValue;
			}
		}

		/// <summary>
		/// The Conditional attribute removes calls to this method unless DEBUG is defined; it
		/// counts the positive, that is known, fields.
		/// </summary>
		[Conditional("DEBUG")]
		internal void CountKnownValues()
		{
			int count = 0;
			if (angle > 0.0)
			{
				count++;
			}
			if (adjacentSide > 0.0)
			{
				count++;
			}
			if (oppositeSide > 0.0)
			{
				count++;
			}
			if (hypotenuse > 0.0)
			{
				count++;
			}
		}

		/// <summary>
		/// Shifts the tracking pair so previousField holds the last set quantity, then zeroes every
		/// other field, including values cached by getters; the calling setter writes the new value
		/// afterwards. Example: built from Angle and Hypotenuse, AdjacentSide(3) keeps Hypotenuse
		/// and the new leg.
		/// </summary>
		private void MarkKnown(TriangleField field)
		{
			if (field != lastField)
			{
				previousField = lastField;
				lastField = field;
			}
			switch (previousField)
			{
			case TriangleField.Angle:
				hypotenuse = (oppositeSide = (adjacentSide = 0f));
				break;
			case TriangleField.AdjacentSide:
				hypotenuse = (oppositeSide = (angle = 0f));
				break;
			case TriangleField.OppositeSide:
				hypotenuse = (adjacentSide = (angle = 0f));
				break;
			case TriangleField.Hypotenuse:
				oppositeSide = (adjacentSide = (angle = 0f));
				break;
			}
		}

		internal double Angle()
		{
			if (angle == 0.0)
			{
				// With the adjacent leg known it uses acos(adjacent/hypotenuse) or
				// atan(opposite/adjacent), otherwise asin(opposite/hypotenuse); e.g. adjacent 3
				// and hypotenuse 5 give acos(0.6) ≈ 0.927.
				angle = ((adjacentSide > 0.0) ? ((hypotenuse > 0.0) ? Math.Acos(adjacentSide / hypotenuse) : Math.Atan(oppositeSide / adjacentSide)) : Math.Asin(oppositeSide / hypotenuse));
			}
			return angle;
		}

		internal void Angle(double value)
		{
			MarkKnown(TriangleField.Angle);
			angle = value;
		}

		internal double AdjacentSide()
		{
			if (adjacentSide == 0.0)
			{
				// Uses Pythagoras when opposite leg and hypotenuse are known, e.g. 5 and 4 give 3;
				// otherwise it combines the angle with whichever of those is known.
				adjacentSide = ((oppositeSide > 0.0) ? ((!(hypotenuse > 0.0)) ? (oppositeSide / Math.Tan(angle)) : Math.Sqrt(hypotenuse * hypotenuse - oppositeSide * oppositeSide)) : (Math.Cos(angle) * hypotenuse));
			}
			return adjacentSide;
		}

		internal void AdjacentSide(double value)
		{
			MarkKnown(TriangleField.AdjacentSide);
			adjacentSide = value;
		}

		internal double OppositeSide()
		{
			if (oppositeSide == 0.0)
			{
				// Mirrors AdjacentSide: Pythagoras from hypotenuse and adjacent leg, else the
				// angle with the known side, such as tan(angle) times the adjacent leg.
				oppositeSide = ((adjacentSide > 0.0) ? ((!(hypotenuse > 0.0)) ? (Math.Tan(angle) * adjacentSide) : Math.Sqrt(hypotenuse * hypotenuse - adjacentSide * adjacentSide)) : (Math.Sin(angle) * hypotenuse));
			}
			return oppositeSide;
		}

		internal void OppositeSide(double value)
		{
			MarkKnown(TriangleField.OppositeSide);
			oppositeSide = value;
		}

		internal double Hypotenuse()
		{
			if (hypotenuse == 0.0)
			{
				// Adjacent 3 and opposite 4 give sqrt(9 + 16) = 5; with only one leg known, that
				// leg is divided by the cosine or sine of the angle.
				hypotenuse = ((adjacentSide > 0.0) ? ((!(oppositeSide > 0.0)) ? (adjacentSide / Math.Cos(angle)) : Math.Sqrt(adjacentSide * adjacentSide + oppositeSide * oppositeSide)) : (oppositeSide / Math.Sin(angle)));
			}
			return hypotenuse;
		}

		internal void Hypotenuse(double value)
		{
			MarkKnown(TriangleField.Hypotenuse);
			hypotenuse = value;
		}

		internal double Complement()
		{
			return Math.PI / 2.0 - Angle();
		}

		internal void Complement(double value)
		{
			// Goes through the Angle setter, so MarkKnown's tracking and clearing apply here too.
			Angle(Math.PI / 2.0 - value);
		}

		/// <summary>
		/// Views the triangle from its other acute angle: the legs trade places, a known angle
		/// becomes its complement, and the tracked field names swap so the same pair stays marked
		/// as set.
		/// </summary>
		internal void SwapLegs()
		{
			double temp = adjacentSide;
			adjacentSide = oppositeSide;
			oppositeSide = temp;
			if (angle != 0.0)
			{
				angle = Math.PI / 2.0 - angle;
			}
			switch (lastField)
			{
			case TriangleField.AdjacentSide:
				lastField = TriangleField.OppositeSide;
				break;
			case TriangleField.OppositeSide:
				lastField = TriangleField.AdjacentSide;
				break;
			}
			switch (previousField)
			{
			case TriangleField.AdjacentSide:
				previousField = TriangleField.OppositeSide;
				break;
			case TriangleField.OppositeSide:
				previousField = TriangleField.AdjacentSide;
				break;
			}
		}
	}

	internal const float HalfPi = (float)Math.PI / 2f;

	internal const float Pi = (float)Math.PI;

	internal const float TwoPi = (float)Math.PI * 2f;

	internal static float ToDegrees(float radians)
	{
		return radians * 180f / Pi;
	}

	internal static float ToRadians(float degrees)
	{
		return degrees * Pi / 180f;
	}

	internal static bool IsInPrincipalRange(float angle)
	{
		return angle <= (float)Math.PI && angle >= -(float)Math.PI;
	}

	internal static float NormalizeAngle(float angle)
	{
		// Shifts by π, wraps with % and shifts back; e.g. 4 gives (4 + π) % 2π − π ≈ −2.283.
		return (angle + Pi) % TwoPi - Pi;
	}

	/// <summary>
	/// Negative angles move up by 2π, then angle/(π/2) + 1 gives a 1-based quadrant: π/4 gives 1.5
	/// and returns 1, while an angle exactly on an axis, such as π/2 giving 2.0, returns the
	/// negated value -2.
	/// </summary>
	internal static int GetQuadrantIndex(float angle)
	{
		if (angle < 0f)
		{
			angle += (float)Math.PI * 2f;
		}
		float position = angle / ((float)Math.PI / 2f) + 1f;
		int quadrant = (int)position;
		if (quadrant != position)
		{
			return quadrant;
		}
		return -quadrant;
	}
}
