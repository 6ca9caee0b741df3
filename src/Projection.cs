using System;

/// <summary>
/// Turns a width and height by an angle: the result is the size of the box that holds the turned
/// rectangle. The sine and cosine are kept for the last angle set.
/// </summary>
internal struct Projection
{
	private double angle;

	private double sin;

	private double cos;

	private bool isSet;

	/// <summary>
	/// The angle in degrees; setting the same angle again keeps the stored values.
	/// </summary>
	internal void SetAngle(double value)
	{
		if (!isSet || value != angle)
		{
			angle = value;
			double radians = value * Math.PI / 180.0;
			sin = Math.Abs(Math.Sin(radians));
			cos = Math.Abs(Math.Cos(radians));
			isSet = true;
		}
	}

	/// <summary>
	/// Replaces the width x and height y by the size of their box turned by the angle; for 90
	/// degrees the two swap.
	/// </summary>
	internal void TransformPoint(ref double x, ref double y)
	{
		double width = x * cos + y * sin;
		double height = x * sin + y * cos;
		x = width;
		y = height;
	}
}
