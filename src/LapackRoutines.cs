using System;

/// <summary>
/// The steps of a rank-revealing least-squares solve (QR with column pivoting, then a complete
/// orthogonal factorisation when the rank is short). Matrices are stored by columns: an array,
/// the offset of element (0, 0) and the distance between columns. Pivot indices are 1-based.
/// </summary>
internal static class LapackRoutines
{
	/// <summary>Relative machine precision (the spacing of doubles just above 1, halved).</summary>
	private const double Epsilon = 1.1102230246251565E-16;

	/// <summary>Smallest normal double; its reciprocal does not overflow.</summary>
	private const double SafeMinimum = 2.2250738585072014E-308;

	/// <summary>
	/// The largest absolute element of the rows by columns matrix a (the only norm the solver
	/// asks for, kind 'M'). The work array is not needed for it.
	/// </summary>
	internal static double MatrixNorm(char kind, int rows, int columns, double[] a, int aOffset, int aStride, double[] work, int workOffset)
	{
		double largest = 0.0;
		for (int j = 0; j < columns; j++)
		{
			for (int i = 0; i < rows; i++)
			{
				double value = Math.Abs(a[aOffset + i + j * aStride]);
				// The negated test lets a NaN element become the result.
				if (!(value <= largest))
				{
					largest = value;
				}
			}
		}
		return largest;
	}

	/// <summary>
	/// Multiplies the matrix by to / from without overflow or underflow on the way, in steps when
	/// the quotient is out of range. Kind 'G' scales every element, 'U' the upper triangle only.
	/// The band widths lower and upper are not used by these two kinds.
	/// </summary>
	internal static void Scale(char kind, int lower, int upper, double from, double to, int rows, int columns, double[] a, int aOffset, int aStride)
	{
		double small = SafeMinimum;
		double big = 1.0 / small;
		double fromLeft = from;
		double toLeft = to;
		bool done;
		do
		{
			double factor;
			double from1 = fromLeft * small;
			if (from1 == fromLeft)
			{
				// fromLeft is infinite.
				factor = toLeft / fromLeft;
				done = true;
			}
			else
			{
				double to1 = toLeft / big;
				if (to1 == toLeft)
				{
					// toLeft is zero or infinite.
					factor = toLeft;
					done = true;
					fromLeft = 1.0;
				}
				else if (Math.Abs(from1) > Math.Abs(toLeft) && toLeft != 0.0)
				{
					factor = small;
					done = false;
					fromLeft = from1;
				}
				else if (Math.Abs(to1) > Math.Abs(fromLeft))
				{
					factor = big;
					done = false;
					toLeft = to1;
				}
				else
				{
					factor = toLeft / fromLeft;
					done = true;
					if (factor == 1.0)
					{
						return;
					}
				}
			}
			for (int j = 0; j < columns; j++)
			{
				int end = kind == 'U' ? Math.Min(j + 1, rows) : rows;
				for (int i = 0; i < end; i++)
				{
					a[aOffset + i + j * aStride] *= factor;
				}
			}
		}
		while (!done);
	}

	/// <summary>
	/// QR factorisation with column pivoting: A P = Q R. Columns whose pivot entry is nonzero on
	/// entry are moved to the front and kept there; the others are chosen by largest remaining
	/// norm. On return pivots holds, for each column of the factor, the 1-based original column;
	/// R is in the upper triangle of a, and the Householder vectors of Q below it with their
	/// factors in tau. The work array needs 3 * columns elements.
	/// </summary>
	internal static void QrFactorPivoted(int rows, int columns, double[] a, int aOffset, int aStride, int[] pivots, int pivotOffset, double[] tau, int tauOffset, double[] work, int workOffset)
	{
		int minDimension = Math.Min(rows, columns);
		int fixedCount = 0;
		for (int i = 0; i < columns; i++)
		{
			if (pivots[pivotOffset + i] != 0)
			{
				if (i != fixedCount)
				{
					BlasKernels.Swap(rows, a, aOffset + i * aStride, 1, a, aOffset + fixedCount * aStride, 1);
					pivots[pivotOffset + i] = pivots[pivotOffset + fixedCount];
					pivots[pivotOffset + fixedCount] = i + 1;
				}
				else
				{
					pivots[pivotOffset + i] = i + 1;
				}
				fixedCount++;
			}
			else
			{
				pivots[pivotOffset + i] = i + 1;
			}
		}
		if (fixedCount > 0)
		{
			int factored = Math.Min(fixedCount, rows);
			QrFactor(rows, factored, a, aOffset, aStride, tau, tauOffset, work, workOffset);
			if (factored < columns)
			{
				ApplyQ(BlasKernels.JobMode.Left, BlasKernels.Transposition.Transpose, rows, columns - factored, factored, a, aOffset, aStride, tau, tauOffset, a, aOffset + factored * aStride, aStride, work, workOffset);
			}
		}
		if (fixedCount >= minDimension)
		{
			return;
		}
		// work[j] holds the partial norm of column j below the rows done so far, and
		// work[columns + j] the norm it was last computed exactly from.
		for (int i = fixedCount; i < columns; i++)
		{
			work[workOffset + i] = BlasKernels.Norm2(rows - fixedCount, a, aOffset + fixedCount + i * aStride, 1);
			work[workOffset + columns + i] = work[workOffset + i];
		}
		double tolerance = Math.Sqrt(Epsilon);
		for (int i = fixedCount; i < minDimension; i++)
		{
			int pivot = i;
			for (int j = i + 1; j < columns; j++)
			{
				if (Math.Abs(work[workOffset + j]) > Math.Abs(work[workOffset + pivot]))
				{
					pivot = j;
				}
			}
			if (pivot != i)
			{
				BlasKernels.Swap(rows, a, aOffset + pivot * aStride, 1, a, aOffset + i * aStride, 1);
				int index = pivots[pivotOffset + pivot];
				pivots[pivotOffset + pivot] = pivots[pivotOffset + i];
				pivots[pivotOffset + i] = index;
				work[workOffset + pivot] = work[workOffset + i];
				work[workOffset + columns + pivot] = work[workOffset + columns + i];
			}
			int diagonal = aOffset + i + i * aStride;
			tau[tauOffset + i] = MakeReflector(rows - i, ref a[diagonal], a, i < rows - 1 ? diagonal + 1 : diagonal, 1);
			if (i < columns - 1)
			{
				double saved = a[diagonal];
				a[diagonal] = 1.0;
				ApplyReflectorLeft(rows - i, columns - i - 1, a, diagonal, 1, tau[tauOffset + i], a, diagonal + aStride, aStride, work, workOffset + 2 * columns);
				a[diagonal] = saved;
			}
			for (int j = i + 1; j < columns; j++)
			{
				double norm = work[workOffset + j];
				if (norm != 0.0)
				{
					double ratio = Math.Abs(a[aOffset + i + j * aStride]) / norm;
					double remaining = Math.Max(1.0 - ratio * ratio, 0.0);
					double exact = norm / work[workOffset + columns + j];
					if (remaining * exact * exact <= tolerance)
					{
						// Too much cancellation: the norm is computed again from the rows left.
						if (rows - i - 1 > 0)
						{
							work[workOffset + j] = BlasKernels.Norm2(rows - i - 1, a, aOffset + i + 1 + j * aStride, 1);
							work[workOffset + columns + j] = work[workOffset + j];
						}
						else
						{
							work[workOffset + j] = 0.0;
							work[workOffset + columns + j] = 0.0;
						}
					}
					else
					{
						work[workOffset + j] = norm * Math.Sqrt(remaining);
					}
				}
			}
		}
	}

	/// <summary>
	/// One step of incremental condition estimation. Given the estimate estimate of the largest
	/// (job 1) or smallest (job 2) singular value of a triangular matrix L with its vector x
	/// (count elements), and a new column w with diagonal gamma, returns the estimate for the
	/// bordered matrix and the sine and cosine that extend x to (sine * x, cosine).
	/// </summary>
	internal static void IncrementalCondition(int job, int count, double[] x, int xOffset, double estimate, double[] w, int wOffset, double gamma, out double newEstimate, out double sine, out double cosine)
	{
		double alpha = BlasKernels.Dot(count, x, xOffset, 1, w, wOffset, 1);
		double absAlpha = Math.Abs(alpha);
		double absGamma = Math.Abs(gamma);
		double absEstimate = Math.Abs(estimate);
		if (job == 1)
		{
			if (estimate == 0.0)
			{
				double s1 = Math.Max(absGamma, absAlpha);
				if (s1 == 0.0)
				{
					sine = 0.0;
					cosine = 1.0;
					newEstimate = 0.0;
				}
				else
				{
					sine = alpha / s1;
					cosine = gamma / s1;
					double length = Math.Sqrt(sine * sine + cosine * cosine);
					sine /= length;
					cosine /= length;
					newEstimate = s1 * length;
				}
				return;
			}
			if (absGamma <= Epsilon * absEstimate)
			{
				sine = 1.0;
				cosine = 0.0;
				double larger = Math.Max(absEstimate, absAlpha);
				double s1 = absEstimate / larger;
				double s2 = absAlpha / larger;
				newEstimate = larger * Math.Sqrt(s1 * s1 + s2 * s2);
				return;
			}
			if (absAlpha <= Epsilon * absEstimate)
			{
				if (absGamma <= absEstimate)
				{
					sine = 1.0;
					cosine = 0.0;
					newEstimate = absEstimate;
				}
				else
				{
					sine = 0.0;
					cosine = 1.0;
					newEstimate = absGamma;
				}
				return;
			}
			if (absEstimate <= Epsilon * absAlpha || absEstimate <= Epsilon * absGamma)
			{
				if (absGamma <= absAlpha)
				{
					double ratio = absGamma / absAlpha;
					double scale = Math.Sqrt(1.0 + ratio * ratio);
					newEstimate = absAlpha * scale;
					cosine = gamma / absAlpha / scale;
					sine = Sign(alpha) / scale;
				}
				else
				{
					double ratio = absAlpha / absGamma;
					double scale = Math.Sqrt(1.0 + ratio * ratio);
					newEstimate = absGamma * scale;
					sine = alpha / absGamma / scale;
					cosine = Sign(gamma) / scale;
				}
				return;
			}
			double zeta1 = alpha / absEstimate;
			double zeta2 = gamma / absEstimate;
			double b = (1.0 - zeta1 * zeta1 - zeta2 * zeta2) * 0.5;
			double c = zeta1 * zeta1;
			double t = b > 0.0 ? c / (b + Math.Sqrt(b * b + c)) : Math.Sqrt(b * b + c) - b;
			double sineValue = -zeta1 / t;
			double cosineValue = -zeta2 / (1.0 + t);
			double norm = Math.Sqrt(sineValue * sineValue + cosineValue * cosineValue);
			sine = sineValue / norm;
			cosine = cosineValue / norm;
			newEstimate = Math.Sqrt(t + 1.0) * absEstimate;
			return;
		}
		if (estimate == 0.0)
		{
			newEstimate = 0.0;
			double sineValue;
			double cosineValue;
			if (Math.Max(absGamma, absAlpha) == 0.0)
			{
				sineValue = 1.0;
				cosineValue = 0.0;
			}
			else
			{
				sineValue = -gamma;
				cosineValue = alpha;
			}
			double s1 = Math.Max(Math.Abs(sineValue), Math.Abs(cosineValue));
			sine = sineValue / s1;
			cosine = cosineValue / s1;
			double length = Math.Sqrt(sine * sine + cosine * cosine);
			sine /= length;
			cosine /= length;
			return;
		}
		if (absGamma <= Epsilon * absEstimate)
		{
			sine = 0.0;
			cosine = 1.0;
			newEstimate = absGamma;
			return;
		}
		if (absAlpha <= Epsilon * absEstimate)
		{
			if (absGamma <= absEstimate)
			{
				sine = 0.0;
				cosine = 1.0;
				newEstimate = absGamma;
			}
			else
			{
				sine = 1.0;
				cosine = 0.0;
				newEstimate = absEstimate;
			}
			return;
		}
		if (absEstimate <= Epsilon * absAlpha || absEstimate <= Epsilon * absGamma)
		{
			if (absGamma <= absAlpha)
			{
				double ratio = absGamma / absAlpha;
				double scale = Math.Sqrt(1.0 + ratio * ratio);
				newEstimate = absEstimate * (ratio / scale);
				sine = -(gamma / absAlpha) / scale;
				cosine = Sign(alpha) / scale;
			}
			else
			{
				double ratio = absAlpha / absGamma;
				double scale = Math.Sqrt(1.0 + ratio * ratio);
				newEstimate = absEstimate / scale;
				cosine = alpha / absGamma / scale;
				sine = -Sign(gamma) / scale;
			}
			return;
		}
		{
			double zeta1 = alpha / absEstimate;
			double zeta2 = gamma / absEstimate;
			double normA = Math.Max(1.0 + zeta1 * zeta1 + Math.Abs(zeta1 * zeta2), Math.Abs(zeta1 * zeta2) + zeta2 * zeta2);
			double test = 1.0 + 2.0 * (zeta1 - zeta2) * (zeta1 + zeta2);
			double sineValue;
			double cosineValue;
			if (test >= 0.0)
			{
				// The root is close to zero.
				double b = (zeta1 * zeta1 + zeta2 * zeta2 + 1.0) * 0.5;
				double c = zeta2 * zeta2;
				double t = c / (b + Math.Sqrt(Math.Abs(b * b - c)));
				sineValue = zeta1 / (1.0 - t);
				cosineValue = -zeta2 / t;
				newEstimate = Math.Sqrt(t + 4.0 * Epsilon * Epsilon * normA) * absEstimate;
			}
			else
			{
				// The root is close to one: shifted by that amount.
				double b = (zeta2 * zeta2 + zeta1 * zeta1 - 1.0) * 0.5;
				double c = zeta1 * zeta1;
				double t = b >= 0.0 ? -c / (b + Math.Sqrt(b * b + c)) : b - Math.Sqrt(b * b + c);
				sineValue = -zeta1 / t;
				cosineValue = -zeta2 / (1.0 + t);
				newEstimate = Math.Sqrt(1.0 + t + 4.0 * Epsilon * Epsilon * normA) * absEstimate;
			}
			double norm = Math.Sqrt(sineValue * sineValue + cosineValue * cosineValue);
			sine = sineValue / norm;
			cosine = cosineValue / norm;
		}
	}

	/// <summary>
	/// Reduces the upper trapezoidal rows by columns matrix [R11 R12] (rows &lt; columns) to
	/// [T 0] by orthogonal transformations from the right, [R11 R12] = [T 0] Z. The vectors of Z
	/// are left in the last columns - rows columns of each row, their factors in tau.
	/// </summary>
	internal static void ReduceTrapezoid(int rows, int columns, double[] a, int aOffset, int aStride, double[] tau, int tauOffset, double[] work, int workOffset)
	{
		if (rows == 0)
		{
			return;
		}
		if (rows == columns)
		{
			for (int i = 0; i < columns; i++)
			{
				tau[tauOffset + i] = 0.0;
			}
			return;
		}
		int tail = columns - rows;
		for (int i = rows - 1; i >= 0; i--)
		{
			int diagonal = aOffset + i + i * aStride;
			int vector = aOffset + i + (columns - tail) * aStride;
			tau[tauOffset + i] = MakeReflector(tail + 1, ref a[diagonal], a, vector, aStride);
			// Rows 0..i-1, columns i..columns-1 are updated from the right.
			ApplyTailReflectorRight(i, columns - i, tail, a, vector, aStride, tau[tauOffset + i], a, aOffset + i * aStride, aStride, work, workOffset);
		}
	}

	/// <summary>
	/// Overwrites C (rows by columns) with Q^T C, Q being the product of the first count
	/// reflectors that QrFactor or QrFactorPivoted left in a and tau. The work array needs
	/// columns elements.
	/// </summary>
	internal static void ApplyQ(BlasKernels.JobMode side, BlasKernels.Transposition transposition, int rows, int columns, int count, double[] a, int aOffset, int aStride, double[] tau, int tauOffset, double[] c, int cOffset, int cStride, double[] work, int workOffset)
	{
		// Q^T = H(count-1) ... H(0), so H(0) is applied first; Q itself takes them in reverse.
		bool forward = transposition == BlasKernels.Transposition.Transpose;
		for (int step = 0; step < count; step++)
		{
			int i = forward ? step : count - 1 - step;
			int diagonal = aOffset + i + i * aStride;
			double saved = a[diagonal];
			a[diagonal] = 1.0;
			ApplyReflectorLeft(rows - i, columns, a, diagonal, 1, tau[tauOffset + i], c, cOffset + i, cStride, work, workOffset);
			a[diagonal] = saved;
		}
	}

	/// <summary>
	/// Overwrites C (rows by columns) with Z^T C, Z being the product of the count reflectors that
	/// ReduceTrapezoid left in a and tau, each with tail elements besides its leading one. The
	/// work array needs columns elements.
	/// </summary>
	internal static void ApplyZ(BlasKernels.JobMode side, BlasKernels.Transposition transposition, int rows, int columns, int count, int tail, double[] a, int aOffset, int aStride, double[] tau, int tauOffset, double[] c, int cOffset, int cStride, double[] work, int workOffset)
	{
		bool forward = transposition == BlasKernels.Transposition.Transpose;
		int vectorColumn = rows - tail;
		for (int step = 0; step < count; step++)
		{
			int i = forward ? step : count - 1 - step;
			ApplyTailReflectorLeft(rows - i, columns, tail, a, aOffset + i + vectorColumn * aStride, aStride, tau[tauOffset + i], c, cOffset + i, cStride, work, workOffset);
		}
	}

	/// <summary>QR factorisation without pivoting of the rows by columns matrix a.</summary>
	private static void QrFactor(int rows, int columns, double[] a, int aOffset, int aStride, double[] tau, int tauOffset, double[] work, int workOffset)
	{
		int count = Math.Min(rows, columns);
		for (int i = 0; i < count; i++)
		{
			int diagonal = aOffset + i + i * aStride;
			tau[tauOffset + i] = MakeReflector(rows - i, ref a[diagonal], a, i < rows - 1 ? diagonal + 1 : diagonal, 1);
			if (i < columns - 1)
			{
				double saved = a[diagonal];
				a[diagonal] = 1.0;
				ApplyReflectorLeft(rows - i, columns - i - 1, a, diagonal, 1, tau[tauOffset + i], a, diagonal + aStride, aStride, work, workOffset);
				a[diagonal] = saved;
			}
		}
	}

	/// <summary>
	/// Builds the reflector H = I - tau v v^T with v = (1, x) that maps (alpha, x) onto
	/// (beta, 0): alpha becomes beta, x becomes the rest of v, and tau is returned (0 when x is
	/// already zero). size counts alpha and the size - 1 elements of x.
	/// </summary>
	private static double MakeReflector(int size, ref double alpha, double[] x, int xOffset, int xStride)
	{
		if (size <= 1)
		{
			return 0.0;
		}
		double norm = BlasKernels.Norm2(size - 1, x, xOffset, xStride);
		if (norm == 0.0)
		{
			return 0.0;
		}
		double beta = -CopySign(Hypotenuse(alpha, norm), alpha);
		double safe = SafeMinimum / Epsilon;
		int rescaled = 0;
		if (Math.Abs(beta) < safe)
		{
			// beta may be inaccurate: x and alpha are scaled up until it is not.
			double inverse = 1.0 / safe;
			do
			{
				rescaled++;
				for (int i = 0; i < size - 1; i++)
				{
					x[xOffset + i * xStride] *= inverse;
				}
				beta *= inverse;
				alpha *= inverse;
			}
			while (Math.Abs(beta) < safe && rescaled < 20);
			norm = BlasKernels.Norm2(size - 1, x, xOffset, xStride);
			beta = -CopySign(Hypotenuse(alpha, norm), alpha);
		}
		double tau = (beta - alpha) / beta;
		double factor = 1.0 / (alpha - beta);
		for (int i = 0; i < size - 1; i++)
		{
			x[xOffset + i * xStride] *= factor;
		}
		for (int i = 0; i < rescaled; i++)
		{
			beta *= safe;
		}
		alpha = beta;
		return tau;
	}

	/// <summary>C := (I - tau v v^T) C for the rows by columns matrix C, v having rows elements.</summary>
	private static void ApplyReflectorLeft(int rows, int columns, double[] v, int vOffset, int vStride, double tau, double[] c, int cOffset, int cStride, double[] work, int workOffset)
	{
		if (tau == 0.0)
		{
			return;
		}
		for (int j = 0; j < columns; j++)
		{
			work[workOffset + j] = BlasKernels.Dot(rows, c, cOffset + j * cStride, 1, v, vOffset, vStride);
		}
		for (int j = 0; j < columns; j++)
		{
			BlasKernels.AddScaled(-tau * work[workOffset + j], v, vOffset, vStride, c, cOffset + j * cStride, 1, rows);
		}
	}

	/// <summary>
	/// C := (I - tau v v^T) C where v = (1, 0, ..., 0, u) has rows elements and its last tail
	/// elements u are given: only row 0 and the last tail rows of C change.
	/// </summary>
	private static void ApplyTailReflectorLeft(int rows, int columns, int tail, double[] u, int uOffset, int uStride, double tau, double[] c, int cOffset, int cStride, double[] work, int workOffset)
	{
		if (tau == 0.0)
		{
			return;
		}
		int tailRow = cOffset + rows - tail;
		for (int j = 0; j < columns; j++)
		{
			work[workOffset + j] = c[cOffset + j * cStride] + BlasKernels.Dot(tail, c, tailRow + j * cStride, 1, u, uOffset, uStride);
		}
		for (int j = 0; j < columns; j++)
		{
			double w = tau * work[workOffset + j];
			c[cOffset + j * cStride] -= w;
			BlasKernels.AddScaled(-w, u, uOffset, uStride, c, tailRow + j * cStride, 1, tail);
		}
	}

	/// <summary>
	/// C := C (I - tau v v^T) where v = (1, 0, ..., 0, u) has columns elements and its last tail
	/// elements u are given: only column 0 and the last tail columns of C change.
	/// </summary>
	private static void ApplyTailReflectorRight(int rows, int columns, int tail, double[] u, int uOffset, int uStride, double tau, double[] c, int cOffset, int cStride, double[] work, int workOffset)
	{
		if (tau == 0.0)
		{
			return;
		}
		int tailColumn = cOffset + (columns - tail) * cStride;
		for (int i = 0; i < rows; i++)
		{
			work[workOffset + i] = c[cOffset + i] + BlasKernels.Dot(tail, c, tailColumn + i, cStride, u, uOffset, uStride);
		}
		for (int i = 0; i < rows; i++)
		{
			double w = tau * work[workOffset + i];
			c[cOffset + i] -= w;
			BlasKernels.AddScaled(-w, u, uOffset, uStride, c, tailColumn + i, cStride, tail);
		}
	}

	/// <summary>sqrt(x^2 + y^2) without overflow.</summary>
	private static double Hypotenuse(double x, double y)
	{
		double absX = Math.Abs(x);
		double absY = Math.Abs(y);
		double larger = Math.Max(absX, absY);
		double smaller = Math.Min(absX, absY);
		if (smaller == 0.0)
		{
			return larger;
		}
		double ratio = smaller / larger;
		return larger * Math.Sqrt(1.0 + ratio * ratio);
	}

	private static double CopySign(double magnitude, double sign)
	{
		return sign >= 0.0 ? Math.Abs(magnitude) : -Math.Abs(magnitude);
	}

	private static double Sign(double value)
	{
		return value >= 0.0 ? 1.0 : -1.0;
	}
}
