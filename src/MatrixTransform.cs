/*
 * Builds up rotations and translations in a GDI+ matrix and applies that matrix to point arrays in
 * place.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

internal class MatrixTransform : ShapeRenderer
{
	internal Matrix Matrix()
	{
		return this.matrix;
	}

	internal override void BeginShape()
	{
		if (this.matrix != null)
		{
			this.matrix.Dispose();
			this.matrix = null;
		}
	}

	internal override void EndShape()
	{
		this.Matrix().Reset();
	}

	internal override void DrawCircle(double angle, double centerX, double centerY)
	{
		PointF rotationCenter = PointF.Empty;
		rotationCenter.X = (float)centerX;
		rotationCenter.Y = (float)centerY;
		// The rotation is appended, so this turn of angle degrees about (centerX, centerY) comes
		// after the steps already in the matrix.
		this.Matrix().RotateAt((float)angle, rotationCenter, MatrixOrder.Append);
	}

	internal override void MoveTo(double offsetX, double offsetY)
	{
		// Translate uses the default prepend order, so this offset is applied before the steps
		// already in the matrix.
		this.Matrix().Translate((float)offsetX, (float)offsetY);
	}

	internal override void DrawPolygon(FloatPoint[] points)
	{
		PointF[] pointFs = ShapeGeometry.ToPointFs(points);
		// The points are transformed as PointF copies and then written back into the caller's
		// array.
		this.Matrix().TransformPoints(pointFs);
		ShapeGeometry.CopyPointFsInto(pointFs, points);
	}

	internal MatrixTransform()
	{
		this.matrix = new Matrix();
	}

	private Matrix matrix;
}
