using System;

/// <summary>
/// Vector and triangular kernels on strided double arrays. A vector is an array, the offset of its
/// first element and the step between elements; a matrix is an array, the offset of element (0, 0)
/// and the distance between columns (elements of a column are adjacent).
/// </summary>
internal static class BlasKernels
{
	/// <summary>Which side of the right-hand side the triangular matrix stands on.</summary>
	internal enum JobMode
	{
		Left
	}

	/// <summary>Which triangle of the matrix is used.</summary>
	internal enum Side
	{
		Upper,
		Lower
	}

	internal enum Transposition
	{
		NoTranspose,
		Transpose
	}

	/// <summary>Whether the diagonal is read or taken as all ones.</summary>
	internal enum Triangle2
	{
		NonUnit,
		Unit
	}

	/// <summary>y += factor * x over count elements.</summary>
	internal static void AddScaled(double factor, double[] x, int xOffset, int xStride, double[] y, int yOffset, int yStride, int count)
	{
		if (factor == 0.0)
		{
			return;
		}
		for (int i = 0; i < count; i++)
		{
			y[yOffset + i * yStride] += factor * x[xOffset + i * xStride];
		}
	}

	/// <summary>Copies count elements of x into y.</summary>
	internal static void Copy(int count, double[] x, int xOffset, int xStride, double[] y, int yOffset, int yStride)
	{
		for (int i = 0; i < count; i++)
		{
			y[yOffset + i * yStride] = x[xOffset + i * xStride];
		}
	}

	internal static double Dot(int count, double[] x, int xOffset, int xStride, double[] y, int yOffset, int yStride)
	{
		double sum = 0.0;
		for (int i = 0; i < count; i++)
		{
			sum += x[xOffset + i * xStride] * y[yOffset + i * yStride];
		}
		return sum;
	}

	/// <summary>
	/// The Euclidean length of x, accumulated as scale * sqrt(sum) so that no square overflows or
	/// underflows.
	/// </summary>
	internal static double Norm2(int count, double[] x, int offset, int stride)
	{
		if (count < 1)
		{
			return 0.0;
		}
		if (count == 1)
		{
			return Math.Abs(x[offset]);
		}
		double scale = 0.0;
		double sum = 1.0;
		for (int i = 0; i < count; i++)
		{
			double value = x[offset + i * stride];
			if (value != 0.0)
			{
				double magnitude = Math.Abs(value);
				if (scale < magnitude)
				{
					double ratio = scale / magnitude;
					sum = 1.0 + sum * ratio * ratio;
					scale = magnitude;
				}
				else
				{
					double ratio = magnitude / scale;
					sum += ratio * ratio;
				}
			}
		}
		return scale * Math.Sqrt(sum);
	}

	/// <summary>Exchanges count elements of x and y.</summary>
	internal static void Swap(int count, double[] x, int xOffset, int xStride, double[] y, int yOffset, int yStride)
	{
		for (int i = 0; i < count; i++)
		{
			int xi = xOffset + i * xStride;
			int yi = yOffset + i * yStride;
			double value = x[xi];
			x[xi] = y[yi];
			y[yi] = value;
		}
	}

	/// <summary>
	/// Solves op(T) X = factor * B in place of B (rows by columns), with T the triangle of the
	/// rows by rows matrix a.
	/// </summary>
	internal static void TriangularSolveMatrix(JobMode side, Side triangle, Transposition transposition, Triangle2 diagonal, int rows, int columns, double factor, double[] a, int aOffset, int aStride, double[] b, int bOffset, int bStride)
	{
		for (int j = 0; j < columns; j++)
		{
			int column = bOffset + j * bStride;
			if (factor != 1.0)
			{
				for (int i = 0; i < rows; i++)
				{
					b[column + i] *= factor;
				}
			}
			TriangularSolveColumns(triangle, transposition, diagonal, rows, a, aOffset, aStride, b, column, 1);
		}
	}

	/// <summary>
	/// Solves op(T) x = b in place of the vector, with T the triangle of the size by size matrix
	/// read by rows: element (i, j) at offset + i * stride + j. A column-stored matrix is thus
	/// read transposed: its lower triangle is the upper one here.
	/// </summary>
	internal static void TriangularSolve(Side triangle, Transposition transposition, Triangle2 diagonal, int size, double[] a, int aOffset, int aStride, double[] x, int xOffset, int xStride)
	{
		// Reading the rows of a as columns is the same as solving with the other triangle,
		// transposed.
		TriangularSolveColumns(triangle == Side.Upper ? Side.Lower : Side.Upper, transposition == Transposition.NoTranspose ? Transposition.Transpose : Transposition.NoTranspose, diagonal, size, a, aOffset, aStride, x, xOffset, xStride);
	}

	/// <summary>Solves op(T) x = b in place, with T a triangle of a column-stored matrix.</summary>
	private static void TriangularSolveColumns(Side triangle, Transposition transposition, Triangle2 diagonal, int size, double[] a, int aOffset, int aStride, double[] x, int xOffset, int xStride)
	{
		bool transpose = transposition == Transposition.Transpose;
		// The system is solved first row to last when op(T) is lower triangular.
		bool forward = (triangle == Side.Lower) != transpose;
		for (int step = 0; step < size; step++)
		{
			int i = forward ? step : size - 1 - step;
			double value = x[xOffset + i * xStride];
			int from = forward ? 0 : i + 1;
			int to = forward ? i : size;
			for (int j = from; j < to; j++)
			{
				// Element (i, j) of op(T).
				double element = transpose ? a[aOffset + j + i * aStride] : a[aOffset + i + j * aStride];
				value -= element * x[xOffset + j * xStride];
			}
			if (diagonal == Triangle2.NonUnit)
			{
				value /= a[aOffset + i + i * aStride];
			}
			x[xOffset + i * xStride] = value;
		}
	}
}
