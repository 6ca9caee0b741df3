/*
 * Holds a dense column-major matrix as a window into a double array: element (row, column) lives
 * at offset + column*Stride + row. Stride is the distance between column starts, and rows from
 * Rows up to Stride are padding that most loops skip. Windows from SetWindow and ShareWindowWith,
 * and the MatrixView rows, columns and diagonals, share that array, so writes through them change
 * the matrix. LuFactorize records its row swaps in a Permutation, and SolveLuColumn and Invert
 * then use those swaps. FitStatistics follows that path to invert a cross-product matrix, and
 * SolveLeastAngle solves least squares with a pivoted factorization. Both draw their temporaries
 * from a Workspace between PushMark and ReleaseMark.
 */
using System;

partial class Matrix2 {
	/// <summary>
	/// Compares the dimensions, then the first Rows*Columns entries of both backing arrays counted
	/// from index 0, without applying offset or stride. It returns false at the first unequal pair,
	/// and since NaN never equals itself, any NaN gives false.
	/// </summary>
	internal bool HasSameValues(Matrix2 other) {
		if (rows != other.rows || columns != other.columns)
			return false;
		for (int count = ElementCount, i = 0; i < count; i++) {
			if (data[i] != other.data[i])
				return false;
		}
		return true;
	}
	#region Constructors
	internal Matrix2( ) {
	}
	/// <summary>
	/// Always produces fresh compact storage (offset 0, stride = rows), whatever the source's
	/// layout.
	/// </summary>
	internal Matrix2(Matrix2 source) {
		Allocate(source.Rows, source.Columns);
		CopyFrom(source);
	}
	internal Matrix2(int rowCount, int columnCount) {
		Allocate(rowCount, columnCount);
	}
	#endregion



	#region Properties
	/// <summary>
	/// The backing array may be shared with other windows and views, so Reset and Assign only
	/// change which array this matrix points at.
	/// </summary>
	private double[ ] data;
	private int offset;
	private int rows;
	private int columns;
	private int stride;
	/// <summary>
	/// Example: with offset 2 and stride 4, element (1, 3) is Data[3*4 + 1 + 2] = Data[15].
	/// </summary>
	internal double this[int row, int column] {
		get { return Data[column * Stride + row + offset]; }
		set { Data[column * Stride + row + offset] = value; }
	}
	internal int Columns {
		get { return columns; }
	}
	/// <summary>The element at (row, column), as the indexer reads it.</summary>
	internal double method_1(int row, int column) {
		return this[row, column];
	}
	/// <summary>Sets the element at (row, column), as the indexer writes it.</summary>
	internal void method_2(int row, int column, double value) {
		this[row, column] = value;
	}
	internal int Stride {
		get { return stride; }
	}
	internal int ElementCount {
		get { return Rows * Columns; }
	}
	/// <summary>
	/// Adding stride + 1 moves from (k, k) to (k+1, k+1).
	/// </summary>
	internal int DiagonalStep {
		get { return Stride + UnitStride; }
	}
	/// <summary>
	/// This is the index just past the start of the last column. DiagonalProduct uses it as its
	/// loop bound.
	/// </summary>
	internal int EndOffset {
		get { return Offset + Columns * Stride; }
	}
	/// <summary>
	/// Also returns true for any square matrix, not only for one-row or one-column shapes.
	/// </summary>
	internal bool IsVector {
		get { return Rows == 1 || Columns == 1 || Rows == Columns; }
	}

	internal double[ ] Data {
		get { return data; }
	}
	internal int Offset {
		get { return offset; }
	}
	internal int Rows {
		get { return rows; }
	}
	internal int UnitStride {
		get { return 1; }
	}

	#endregion

	#region Methods
	/// <summary>
	/// After Resize, Columns - 1 is the new column, and rows 0 through Rows - 1 of it are set to
	/// value.
	/// </summary>
	internal void AppendColumn(double value) {
		Resize(Rows, Columns + 1);
		FillStridedRange(Columns - 1, 0, Rows - 1, value);
	}
	internal void GrowRows(int count) {
		Resize(Rows + count, Columns);
	}
	/// <summary>
	/// The count rows added at the bottom are set to value in every column.
	/// </summary>
	internal void GrowRows(int count, double value) {
		Resize(Rows + count, Columns);
		FillRegion(Rows - count, 0, count, Columns, value);
	}
	/// <summary>
	/// Drops the array reference and zeroes the shape. Workspace calls this when it rewinds past a
	/// pooled matrix.
	/// </summary>
	internal void Reset( ) {
		stride =
		columns =
		offset =
		rows = 0;
		data = null;
	}
	/// <summary>
	/// Takes its shape from this matrix, so source must be at least as large. When both strides
	/// equal the row count, every column is contiguous and directly follows the previous one, so a
	/// single block copy of rows*columns entries is enough. Otherwise each column is copied on its
	/// own and the padding between columns is skipped.
	/// </summary>
	internal void CopyFrom(Matrix2 source) {
		int rowCount = Rows;
		int columnCount = Columns;
		if (Stride == rowCount && source.Stride == rowCount) {
			ArrayUtil.CopyDoublesAt(source.Data, source.Offset, Data, Offset, rowCount * columnCount);
		} else {
			for (int i = 0; i < columnCount; i++)
			ArrayUtil.CopyDoublesAt(source.Data, source.ColumnStartIndex(i), Data, ColumnStartIndex(i), rowCount);
		}
	}
	/// <summary>
	/// Copies the inclusive rectangle firstRow..lastRow by firstColumn..lastColumn of source into
	/// the top-left corner of this matrix. For example, rows 1..3 and columns 2..4 give a 3x3
	/// block.
	/// </summary>
	internal void CopyBlockFrom(Matrix2 source, int firstRow, int firstColumn, int lastRow, int lastColumn) {
		int rowCount = lastRow - firstRow + 1;
		for (int i = firstColumn; i <= lastColumn; i++)
			ArrayUtil.CopyDoublesAt(source.Data, source.ElementIndex(firstRow, i), Data, ColumnStartIndex(i - firstColumn), rowCount);
	}
	/// <summary>
	/// Moves every later column one column to the left in one copy of whole strides, padding
	/// included. Removing the last column only lowers the count.
	/// </summary>
	internal void RemoveColumn(int column) {
		if (column + 1 < Columns)
			ArrayUtil.CopyDoublesAt(data, ColumnStartIndex(column + 1), data, ColumnStartIndex(column), (Columns - (column + 1)) * Stride);
		columns--;
	}
	internal void ApplyExp( ) {
		for (int i = 0; i < Columns; i++) {
			int index = ColumnStartIndex(i);
			for (int end = index + Rows; index < end; index++)
			data[index] = Math.Exp(data[index]);
		}
	}
	/// <summary>
	/// Numbers the block 1, 2, 3, … down each column in turn. For a 2x2 block: (row, column) = 1,
	/// (row+1, column) = 2, (row, column+1) = 3 and (row+1, column+1) = 4.
	/// </summary>
	internal void FillSequential(int row, int column, int rowCount, int columnCount) {
		double value = 1.0;
		for (int i = 0; i < columnCount; i++) {
			int start = ElementIndex(row, column + i);
			for (int j = 0; j < rowCount; j++) {
				data[start + j] = value;
				value++;
			}
		}
	}
	/// <summary>
	/// The column view shares Data, so writes through it change the matrix.
	/// </summary>
	internal MatrixView GetColumn(int column) {
		return new MatrixView(Data, ColumnStartIndex(column), UnitStride, Rows);
	}
	internal MatrixView GetColumnSegment(int column, int firstRow, int count) {
		return new MatrixView(Data, ColumnStartIndex(column) + firstRow, UnitStride, count);
	}
	internal void GetColumn(out MatrixView view, int column) {
		view = new MatrixView(Data, ColumnStartIndex(column), UnitStride, Rows);
	}
	internal int ColumnStartIndex(int column) {
		return column * Stride + offset;
	}
	/// <summary>
	/// Steps by DiagonalStep for min(Rows, Columns) elements. For example, a 3x5 matrix with stride
	/// 3 gives indices offset, offset+4 and offset+8.
	/// </summary>
	internal void GetDiagonalView(out MatrixView view) {
		view = new MatrixView(Data, offset, DiagonalStep, Math.Min(Rows, Columns));
	}
	internal int ElementIndex(int row, int column) {
		return column * Stride + row + offset;
	}
	/// <summary>
	/// Starts at the row's entry in column 0 and advances by Stride to the same row of each next
	/// column.
	/// </summary>
	internal void GetRowView(out MatrixView view, int row) {
		view = new MatrixView(Data, OffsetOf(row), Stride, Columns);
	}
	/// <summary>
	/// Walks along a row from (row, column) for count elements, one column per step.
	/// </summary>
	internal void GetVectorView(out MatrixView view, int row, int column, int count) {
		view = new MatrixView(Data, ElementIndex(row, column), Stride, count);
	}
	internal int OffsetOf(int row) {
		return row + offset;
	}
	/// <summary>
	/// Adopts a compact window of an external buffer with stride = rowCount, without copying.
	/// Workspace.AllocateMatrix hands out matrices this way.
	/// </summary>
	internal void Assign(double[ ] values, int start, int rowCount, int columnCount) {
		data = values;
		offset = start;
		stride = rows = rowCount;
		columns = columnCount;
	}
	internal void ApplyLog( ) {
		for (int i = 0; i < Columns; i++) {
			int index = ColumnStartIndex(i);
			for (int end = index + Rows; index < end; index++)
			data[index] = Math.Log(data[index]);
		}
	}
	/// <summary>
	/// Runs in-place Gaussian elimination with partial pivoting on the leading Rows x Rows block.
	/// When it finishes, the unit-lower multipliers sit below the diagonal and the upper factor
	/// sits on and above it. sign is flipped once per row swap.
	/// </summary>
	internal void LuFactorize(Permutation pivots, out int sign) {
		int size = Rows;
		sign = 1;
		for (int k = 0; k < size; k++) {
			double largest = Math.Abs(this[k, k]);
			int pivot = k;
			// The comparison is strict, so on a tie the earlier row stays the pivot.
			for (int i = k + 1; i < size; i++) {
				double candidate = Math.Abs(this[i, k]);
				if (candidate > largest) {
					largest = candidate;
					pivot = i;
				}
			}
			// Swaps whole rows, including the multipliers already stored in earlier columns.
			// pivots mirrors each swap, so its entry k names the original row that now sits at row
			// k.
			if (pivot != k) {
				SwapRows(k, pivot);
				if (pivots != null)
					pivots.Swap(k, pivot);
				sign = -sign;
			}
			double diagonal = this[k, k];
			// A zero pivot after the search means the column is zero at and below the diagonal.
			// Elimination is then skipped for that column, and no error is raised.
			if (diagonal != 0.0) {
				for (int i = k + 1; i < size; i++) {
					double factor = this[i, k] / diagonal;
					this[i, k] = factor;
					for (int j = k + 1; j < size; j++)
						Data[ElementIndex(i, j)] -= factor * Data[ElementIndex(k, j)];
				}
			}
		}
	}
	/// <summary>
	/// Starts from sign and multiplies in each diagonal entry. With the sign returned by
	/// LuFactorize, this gives the determinant. Example: a 3x3 matrix with offset 0 and stride 3
	/// reads indices 0, 4 and 8, and the next step, 12, passes EndOffset = 9.
	/// </summary>
	internal double DiagonalProduct(int sign) {
		double product = sign;
		for (int end = EndOffset, i = Offset; i <= end; i += DiagonalStep)
			product *= Data[i];
		return product;
	}
	/// <summary>
	/// This matrix and pivots must come from the same LuFactorize call. result starts as the
	/// identity, and each of its Rows columns is solved in place, which leaves the inverse in
	/// result.
	/// </summary>
	internal void Invert(Permutation pivots, Matrix2 result) {
		result.SetIdentity();
		MatrixView column;
		for (int i = 0; i < Rows; i++) {
			result.GetColumn(out column, i);
			SolveLuColumn(pivots, ref column);
		}
	}
	/// <summary>
	/// First reorders the column so that entry k takes the value from row pivots[k]. It then runs
	/// the unit-diagonal triangular solve followed by the non-unit one, both overwriting column.
	/// </summary>
	internal void SolveLuColumn(Permutation pivots, ref MatrixView column) {
		pivots.ApplyTo(ref column);
		ApplyTriangularSolve(BlasKernels.Side.Upper, BlasKernels.Transposition.Transpose, BlasKernels.Triangle2.Unit, this, ref column);
		ApplyTriangularSolve(BlasKernels.Side.Lower, BlasKernels.Transposition.Transpose, BlasKernels.Triangle2.NonUnit, this, ref column);
	}
	/// <summary>
	/// Starts from 0, so an all-negative or empty matrix returns 0.
	/// </summary>
	internal double MaxValue( ) {
		double result = 0.0;
		for (int column = 0; column < Columns; column++) {
			for (int row = 0; row < Rows; row++) {
				if (this[row, column] > result)
					result = this[row, column];
			}
		}
		return result;
	}
	internal double MaxAbsValue( ) {
		double result = 0.0;
		for (int column = 0; column < Columns; column++) {
			for (int row = 0; row < Rows; row++) {
				if (Math.Abs(this[row, column]) > result)
					result = Math.Abs(this[row, column]);
			}
		}
		return result;
	}
	/// <summary>
	/// Computes this = left * right. MultiplyInto needs left's rows stored as contiguous columns,
	/// so left is transposed first. A square left is transposed in place and then transposed back
	/// afterwards. Any other shape is transposed into a new matrix, and a 1x1 left is used as it
	/// is.
	/// </summary>
	internal void MultiplyByMatrix(Matrix2 left, Matrix2 right) {
		bool transposedInPlace = false;
		if (left.Rows != 1 || left.Columns != 1) {
			if (left.Columns == left.Rows) {
				left.TransposeInPlace();
				transposedInPlace = true;
			} else {
				Matrix2 transposed = new Matrix2(left.columns, left.rows);
				transposed.AssignTransposeOf(left);
				left = transposed;
			}
		}
		MultiplyInto(left, right);
		if (transposedInPlace)
			left.TransposeInPlace();
	}
	/// <summary>
	/// Entry (i, c) is the dot product of column i of left with column c of right over left.Rows
	/// elements, which is leftᵀ·right.
	/// </summary>
	internal void MultiplyInto(Matrix2 left, Matrix2 right) {
		for (int column = 0; column < Columns; column++)
			FillDotProducts(data, ColumnStartIndex(column), Rows, left.Data, left.Offset, left.Stride, right.Data, right.ColumnStartIndex(column), left.Rows);
	}
	/// <summary>
	/// Moving leftStart by leftStride steps to the next column of left for each output row.
	/// </summary>
	private static void FillDotProducts(double[ ] target, int targetStart, int count, double[ ] left, int leftStart, int leftStride, double[ ] right, int rightStart, int length) {
		for (int i = 0; i < count; i++) {
			target[targetStart + i] = Dot(left, leftStart, right, rightStart, length);
			leftStart += leftStride;
		}
	}
	private static double Dot(double[ ] left, int leftStart, double[ ] right, int rightStart, int length) {
		double sum = 0.0;
		for (int i = 0; i < length; i++)
			sum += left[leftStart + i] * right[rightStart + i];
		return sum;
	}
	/// <summary>
	/// Accumulates this += left * right, with left.Columns as the inner dimension.
	/// </summary>
	internal void AddProductOf(Matrix2 left, Matrix2 right) {
		for (int i = 0; i < Rows; i++) {
			for (int j = 0; j < Columns; j++) {
				for (int k = 0; k < left.Columns; k++)
					this[i, j] = left[i, k] * right[k, j] + this[i, j];
			}
		}
	}
	/// <summary>
	/// Assumes square matrices, because Rows serves as every dimension. This matrix is zeroed first
	/// and then accumulated in tiles of up to 32, so it must not also be passed as left or right.
	/// For example, with Rows = 70 the tiles start at 0, 32 and 64, and Math.Min cuts the last tile
	/// to 64..69.
	/// </summary>
	internal void MultiplyBlocked(Matrix2 left, Matrix2 right) {
		int block = Math.Min(Rows, 32);
		int size = Rows;
		ZeroData();
		for (int rowBlock = 0; rowBlock < size; rowBlock += block) {
			for (int columnBlock = 0; columnBlock < size; columnBlock += block) {
				for (int innerBlock = 0; innerBlock < size; innerBlock += block) {
					for (int i = rowBlock; i < Math.Min(rowBlock + block, size); i++) {
						for (int j = columnBlock; j < Math.Min(columnBlock + block, size); j++) {
							for (int k = innerBlock; k < Math.Min(innerBlock + block, size); k++)
								this[i, j] = this[i, j] + left[i, k] * right[k, j];
						}
					}
				}
			}
		}
	}
	internal void ScaleElement(int row, int column, double factor) {
		Data[ElementIndex(row, column)] *= factor;
	}
	/// <summary>
	/// required is the array length needed with a column pitch of max(Stride, rowCount). Example: a
	/// 2x2 matrix with offset 0, stride 2 and an array of length 9, resized to 3x3, needs 9 and
	/// stays in place. Column 1 moves from index 2 to index 3, and the stride becomes 3.
	/// </summary>
	internal void Resize(int rowCount, int columnCount) {
		int required = offset + columnCount * Math.Max(Stride, rowCount);
		if (required <= data.Length) {
			if (rowCount > Stride) {
				int column = Columns;
				// Works from the last old column down to column 1, because each column moves to a
				// higher index. Going downward keeps a column from being overwritten before it has
				// been moved. Column 0 does not move.
				while ((column = column - 1) > 0)
					ArrayUtil.CopyDoublesAt(data, ColumnStartIndex(column), data, offset + column * rowCount, Rows);
				stride = rowCount;
			}
		} else {
			// The new array receives the old columns at pitch rowCount with offset 0. Entries in
			// new rows and columns start at zero.
			double[ ] newData = new double[required];
			for (int column = 0; column < Columns; column++)
				ArrayUtil.CopyDoublesAt(data, ColumnStartIndex(column), newData, column * rowCount, Rows);
			data = newData;
			stride = rowCount;
			offset = 0;
		}
		rows = rowCount;
		columns = columnCount;
	}
	internal void ScaleInPlace(double factor) {
		for (int column = 0; column < Columns; column++) {
			for (int row = 0; row < Rows; row++)
				this[row, column] = this[row, column] * factor;
		}
	}
	internal void ZeroData( ) {
		double[ ] values = Data;
		for (int column = 0; column < Columns; column++) {
			for (int end = ColumnStartIndex(column) + Rows, i = ColumnStartIndex(column); i < end; i++)
				values[i] = 0.0;
		}
	}
	/// <summary>
	/// If columnCount is zero or negative, nothing is written.
	/// </summary>
	internal void ZeroRegion(int row, int column, int rowCount, int columnCount) {
		double[ ] values = Data;
		for (; columnCount > 0; columnCount--) {
			int index = ElementIndex(row, column);
			for (int end = index + rowCount; index < end; index++)
				values[index] = 0.0;
			column++;
		}
	}
	internal void FillRegion(int row, int column, int rowCount, int columnCount, double value) {
		double[ ] values = Data;
		for (int i = 0; i < columnCount; i++) {
			int start = ElementIndex(row, column + i);
			for (int j = 0; j < rowCount; j++)
				values[start + j] = value;
		}
	}
	/// <summary>
	/// Fills rows firstRow through lastRow inclusive of one column, which is contiguous. The first
	/// element is written before the test, so at least one element is always written.
	/// </summary>
	internal void FillStridedRange(int column, int firstRow, int lastRow, double value) {
		int index = ElementIndex(firstRow, column);
		int last = index + (lastRow - firstRow);
		data[index] = value;
		while (index != last) {
			index++;
			data[index] = value;
		}
	}
	/// <summary>
	/// Also works for rectangular shapes, putting ones where row equals column.
	/// </summary>
	internal void SetIdentity( ) {
		for (int column = 0; column < Columns; column++) {
			for (int row = 0; row < Rows; row++)
				this[row, column] = row == column ? 1.0 : 0.0;
		}
	}
	/// <summary>
	/// An existing array is reused when it is large enough, and its old contents are not cleared.
	/// </summary>
	internal void Allocate(int rowCount, int columnCount) {
		if (data == null || rowCount * columnCount > data.Length)
			data = new double[rowCount * columnCount];
		rows = stride = rowCount;
		columns = columnCount;
		offset = 0;
	}
	/// <summary>
	/// The new origin is measured from the current offset, so calls compose, and stride and array
	/// stay unchanged.
	/// </summary>
	internal void SetWindow(int row, int column, int rowCount, int columnCount) {
		offset = ElementIndex(row, column);
		rows = rowCount;
		columns = columnCount;
	}
	/// <summary>
	/// target ends up reading and writing this matrix's array, so changes through either one show
	/// in both.
	/// </summary>
	internal void ShareWindowWith(Matrix2 target, int row, int column, int rowCount, int columnCount) {
		target.data = data;
		target.offset = ElementIndex(row, column);
		target.rows = rowCount;
		target.columns = columnCount;
		target.stride = stride;
	}
	/// <summary>
	/// Fits y = slope*x + intercept by least squares on column 0 of x and y, using centred sums.
	/// Example: x = 1, 2, 3 and y = 2, 4, 6 give means 2 and 4, sumXY = 4 and sumXX = 2, so slope =
	/// 2 and intercept = 0.
	/// </summary>
	internal static bool FitLine(Matrix2 x, Matrix2 y, out double slope, out double intercept) {
		double sumX = 0.0;
		double sumY = 0.0;
		int count = x.Rows;
		for (int i = 0; i < count; i++) {
			sumX += x[i, 0];
			sumY += y[i, 0];
		}
		double meanX = sumX / count;
		double meanY = sumY / count;
		double sumXX = 0.0;
		double sumXY = 0.0;
		for (int i = 0; i < count; i++) {
			double deltaX = x[i, 0] - meanX;
			double deltaY = y[i, 0] - meanY;
			sumXY += deltaX * deltaY;
			sumXX += deltaX * deltaX;
		}
		// This is false only when sumXX is infinite or NaN. When all x values are equal, sumXY is
		// also exactly 0, so the slope is set to 0 rather than computing 0/0. With zero rows the
		// means are NaN, so the intercept comes back NaN while the method still returns true.
		if (sumXX <= double.MaxValue) {
			slope = sumXY != 0.0 ? sumXY / sumXX : 0.0;
			intercept = meanY - slope * meanX;
			return true;
		}
		intercept = double.NaN;
		slope = double.NaN;
		return false;
	}
	/// <summary>
	/// Computes slope = Σxy / Σxx with no intercept. Example: x = 1, 2 and y = 3, 6 give 15 / 5 =
	/// 3.
	/// </summary>
	internal static bool FitThroughOrigin(Matrix2 x, Matrix2 y, out double slope) {
		double sumXY = 0.0;
		double sumXX = 0.0;
		for (int count = x.Rows, i = 0; i < count; i++) {
			double value = x[i, 0];
			sumXX += value * value;
			sumXY += value * y[i, 0];
		}
		if (sumXX <= double.MaxValue) {
			slope = sumXY == 0.0 ? 0.0 : sumXY / sumXX;
			return true;
		}
		slope = double.NaN;
		return false;
	}
	internal double Sum( ) {
		double sum = 0.0;
		for (int column = 0; column < Columns; column++) {
			int index = Offset + column * Stride;
			for (int end = index + Rows; index < end; index++)
				sum += data[index];
		}
		return sum;
	}
	internal void SwapColumns(int first, int second) {
		BlasKernels.Swap(Rows, Data, ColumnStartIndex(first), UnitStride, Data, ColumnStartIndex(second), UnitStride);
	}
	internal void SwapRows(int first, int second) {
		BlasKernels.Swap(Columns, Data, OffsetOf(first), Stride, Data, OffsetOf(second), Stride);
	}
	/// <summary>
	/// Row i of source becomes column i of this matrix, so this matrix must already be Columns x
	/// Rows of source.
	/// </summary>
	internal void AssignTransposeOf(Matrix2 source) {
		int columnCount = source.Columns;
		for (int rowCount = source.Rows, i = 0; i < rowCount; i++)
			BlasKernels.Copy(columnCount, source.Data, source.OffsetOf(i), source.Stride, Data, ColumnStartIndex(i), UnitStride);
	}
	/// <summary>
	/// For a single row, the elements are gathered to consecutive indices, and the matrix becomes a
	/// column with stride equal to the length. Copying in ascending order never overwrites a value
	/// still to be read, because offset+i lies below offset+j*stride for every later j when the
	/// stride is above 1.
	/// </summary>
	internal void TransposeInPlace( ) {
		int columnCount = Columns;
		int rowCount = Rows;
		if (rowCount == 1) {
			if (stride != 1) {
				for (int i = 1; i < columnCount; i++)
					data[offset + i] = data[ElementIndex(0, i)];
			}
			columns = 1;
			stride = rows = columnCount;
			return;
		}
		// A single column is already contiguous, so relabelling it as one row with stride 1 needs
		// no data movement.
		if (columnCount == 1) {
			stride = 1;
			rows = 1;
			columns = rowCount;
			return;
		}
		TransposeSquareInPlace();
	}
	/// <summary>
	/// Assumes a square matrix. Pass i swaps (i-1, k) with (k, i-1) for k = i..size-1, walking
	/// along the row by Stride and down the column by 1. For size 3 the swaps are (0,1)↔(1,0),
	/// (0,2)↔(2,0), then (1,2)↔(2,1).
	/// </summary>
	internal void TransposeSquareInPlace( ) {
		int size = Rows;
		double[ ] values = data;
		for (int i = 1; i != size; i++) {
			int upper = ElementIndex(i - 1, i);
			int lower = ElementIndex(i, i - 1);
			int k = i;
			do {
				MathHelper.Swap(ref values[upper], ref values[lower]);
				upper += Stride;
				lower += UnitStride;
				k++;
			} while (k != size);
		}
	}
	internal static void ApplyTriangularSolve(BlasKernels.Side side, BlasKernels.Transposition transposition, BlasKernels.Triangle2 triangle, Matrix2 matrix, ref MatrixView vector) {
		BlasKernels.TriangularSolve(side, transposition, triangle, matrix.Rows, matrix.Data, matrix.Offset, matrix.Stride, vector.data, vector.offset, vector.stride);
	}
	/// <summary>
	/// Stores a permutation of 0..length-1 in indices[start..start+length). The array is often a
	/// Workspace buffer that is shared with other permutations, and every index below is relative
	/// to start.
	/// </summary>
	internal class Permutation {
		private static readonly int[ ] EmptyIndices = new int[0];
		private int[ ] indices;
		private int start;
		private int length;
		internal Permutation( ) {
			indices = EmptyIndices;
		}
		internal int this[int index] {
			get { return indices[index + start]; }
		}
		internal int[ ] Indices {
			get { return indices; }
		}
		internal bool IsIdentity {
			get {
				for (int i = 0; i < length; i++) {
					if (indices[i + start] != i)
						return false;
				}
				return true;
			}
		}
		internal int Start {
			get { return start; }
		}
		internal int Length {
			get { return length; }
		}
		internal void Reset( ) {
			indices = EmptyIndices;
			length =
			start = 0;
		}
		/// <summary>
		/// Copies this permutation's length entries, so source must be at least that long.
		/// </summary>
		internal void CopyFrom(ref Permutation source) {
			ArrayUtil.CopyIntsAt(source.indices, source.start, indices, start, length);
		}
		/// <summary>
		/// Adopts values as storage without copying and overwrites the window with the identity.
		/// </summary>
		internal void Assign(int[ ] values, int first, int count) {
			indices = values;
			start = first;
			length = count;
			for (int i = 0; i < count; i++)
			values[i + first] = i;
		}
		internal void Initialize(int count) {
			if (indices == null || indices.Length < count)
				indices = new int[count];
			length = count;
			start = 0;
			for (int i = 0; i < count; i++)
			indices[i] = i;
		}
		/// <summary>
		/// Writes the inverse. Example: source {2,0,1} gives {1,2,0}. Because writes are scattered,
		/// source should not be this same object.
		/// </summary>
		internal void InvertInto(ref Permutation source) {
			for (int count = length, i = 0; i < count; i++)
			indices[source[i] + start] = i;
		}
		/// <summary>
		/// Position i takes second[first[i]]. Example: first {1,0,2} and second {2,0,1} give
		/// {0,2,1}.
		/// </summary>
		internal void ComposeInto(ref Permutation first, ref Permutation second) {
			for (int count = length, i = 0; i < count; i++)
			indices[i + start] = second[first[i]];
		}
		/// <summary>
		/// Steps to the next permutation in lexicographic order and returns false at the last one.
		/// Lengths of two or less return false at once. Example: {0,2,1} finds i = 0, picks j = 2
		/// (the smallest later value above 0), swaps to {1,2,0}, then reverses the tail to {1,0,2}.
		/// </summary>
		internal bool NextPermutation( ) {
			int i = length - 2;
			if (i <= 0)
				return false;
			while (i != 0 && indices[i + start] > indices[i + start + 1])
				i--;
			if (i == 0 && indices[start] > indices[start + 1])
				return false;
			int j = i + 1;
			for (int k = i + 2; k < length; k++)
			if (indices[start + k] > indices[start + i] && indices[start + k] < indices[start + j])
				j = k;
			Swap(i, j);
			// Reverses positions i+1..length-1 by pairing k with length+i-k. For length 4 and i =
			// 1, that is only Swap(2, 3).
			for (int k = i + 1; k <= (length + i) / 2; k++)
			Swap(k, length + i - k);

			return true;
		}
		internal void ApplyTo(ref Matrix2.MatrixView view) {
			PermuteValues(indices, start, view.data, view.offset, view.stride, Length);
		}
		/// <summary>
		/// This mirrors NextPermutation with the comparisons reversed, so it steps to the
		/// lexicographically previous order and returns false at the first one.
		/// </summary>
		internal bool PreviousPermutation( ) {
			int i = length - 2;
			if (i <= 0)
				return false;
			while (i != 0 && indices[start + i] < indices[start + i + 1])
				i--;
			if (i == 0 && indices[start] < indices[start + 1])
				return false;
			int j = i + 1;
			for (int k = i + 2; k < length; k++)
			if (indices[start + k] < indices[start + i] && indices[start + k] > indices[start + j])
				j = k;
			Swap(i, j);
			for (int k = i + 1; k <= (length + i) / 2; k++)
			Swap(k, length + i - k);
			return true;
		}
		internal void Reverse( ) {
			int half = length / 2;
			for (int i = 0; i < half; i++) {
				int j = length - i - 1;
				int value = indices[start + i];
				indices[start + i] = indices[start + j];
				indices[start + j] = value;
			}
		}
		internal void Swap(int first, int second) {
			if (first != second) {
				int value = indices[start + first];
				indices[start + first] = indices[start + second];
				indices[start + second] = value;
			}
		}
		/// <summary>
		/// Reorders values in place so that position j receives the old value at order[j],
		/// following each cycle once from its smallest index. The inner walk finds that index.
		/// Example: order {1,2,0} turns {a,b,c} into {b,c,a}. Only i = 0 starts the cycle, and i =
		/// 1 and i = 2 reach an index below themselves and are skipped.
		/// </summary>
		private static void PermuteValues(int[ ] order, int orderStart, double[ ] values, int valuesStart, int valuesStride, int count) {
			for (int i = 0; i < count; i++) {
				int current = order[orderStart + i];
				while (current > i)
					current = order[orderStart + current];
				if (current >= i) {
					int next = order[orderStart + current];
					if (next != i) {
						double saved = values[valuesStart + i * valuesStride];
						while (next != i) {
							values[valuesStart + current * valuesStride] = values[valuesStart + next * valuesStride];
							current = next;
							next = order[orderStart + current];
						}
						values[valuesStart + current * valuesStride] = saved;
					}
				}
			}
		}
	}
	internal class LeastAngleSolver {
		private const double SmallNumber = 1.0020841800044864e-292;
		private const double LargeNumber = 9.9792015476736e+291;
		/// <summary>
		/// factor holds a working copy of original and rightHandSide is overwritten. After a
		/// pivoted factorization, the diagonal is scanned with incremental estimates of the
		/// smallest and largest singular values. When their ratio drops below tolerance, the column
		/// at that position is removed from original, copied back into factor, and the
		/// factorization restarts. removedColumns stays null unless a column is removed.
		/// </summary>
		internal static bool SolveLeastAngle(Matrix2 original, Matrix2 factor, Matrix2 rightHandSide, ref MatrixView solution, out bool[ ] removedColumns, bool keepLastColumn, Workspace workspace) {
			double tolerance = 1e-12;
			double[ ] a = factor.Data;
			int aOffset = factor.Offset;
			int aStride = factor.Stride;
			double[ ] b = rightHandSide.Data;
			int bOffset = rightHandSide.Offset;
			int bStride = rightHandSide.Stride;
			int rowCount = factor.Rows;
			int columnCount = factor.Columns;
			int minDimension = Math.Min(rowCount, columnCount);
			int workSize = Math.Max(minDimension + 3 * columnCount + 1, 2 * minDimension + 1);
			workspace.PushMark();
			try {
				double[ ] work;
				int workOffset;
				workspace.AllocateDoubles(workSize, out work, out workOffset);
				removedColumns = null;
				Permutation pivots = workspace.AllocatePermutation(columnCount);
				// The right-hand side is scaled once, if its norm lies outside
				// SmallNumber..LargeNumber. The final steps undo that scaling on the solution.
				double rhsNorm = LapackRoutines.MatrixNorm('M', rowCount, 1, b, bOffset, bStride, work, workOffset);
				int rhsScaling = 0;
				if (rhsNorm > 0.0 && rhsNorm < SmallNumber) {
					LapackRoutines.Scale('G', 0, 0, rhsNorm, SmallNumber, rowCount, 1, b, bOffset, bStride);
					rhsScaling = 1;
				} else if (rhsNorm > LargeNumber) {
					LapackRoutines.Scale('G', 0, 0, rhsNorm, LargeNumber, rowCount, 1, b, bOffset, bStride);
					rhsScaling = 2;
				}
				int[ ] pivotIndices;
				int pivotStart;
				int matrixScaling;
				double matrixNorm;
				int rank;
				bool restart;
				do {
					// Each pass resets every pivot entry to zero before factoring. keepLastColumn
					// puts a nonzero marker on the last column. The call then fills in the 1-based
					// column order that the scatter at the end depends on.
					pivotIndices = pivots.Indices;
					pivotStart = pivots.Start;
					for (int i = 0; i < columnCount; i++)
						pivotIndices[pivotStart + i] = 0;
					if (keepLastColumn)
						pivotIndices[pivotStart + columnCount - 1] = columnCount;
					matrixScaling = 0;
					matrixNorm = LapackRoutines.MatrixNorm('M', rowCount, columnCount, a, aOffset, aStride, work, workOffset);
					if (matrixNorm > 0.0 && matrixNorm < SmallNumber) {
						LapackRoutines.Scale('G', 0, 0, matrixNorm, SmallNumber, rowCount, columnCount, a, aOffset, aStride);
						matrixScaling = 1;
					} else if (matrixNorm > LargeNumber) {
						LapackRoutines.Scale('G', 0, 0, matrixNorm, LargeNumber, rowCount, columnCount, a, aOffset, aStride);
						matrixScaling = 2;
					}
					// The block at workOffset filled here is the one ApplyQ reads later. The block
					// after it is also handed to this call, and the estimate vectors set up next
					// overwrite it.
					LapackRoutines.QrFactorPivoted(rowCount, columnCount, a, aOffset, aStride, pivotIndices, pivotStart, work, workOffset, work, workOffset + minDimension);
					int minEstimateOffset = workOffset + minDimension;
					int maxEstimateOffset = minEstimateOffset + minDimension;
					work[maxEstimateOffset] = 1.0;
					work[minEstimateOffset] = 1.0;
					double smallest = Math.Abs(a[aOffset]);
					double largest = smallest;
					// A zero first diagonal entry ends the solve with a zeroed solution and false.
					// The finally block still releases the workspace.
					if (largest == 0.0) {
						solution.Clear();
						return false;
					}
					rank = 1;
					restart = false;
					for (; rank < minDimension; rank++) {
						double newSmallest, newLargest, sineSmall, sineLarge, cosineSmall, cosineLarge;
						double diagonal = a[aOffset + rank + rank * aStride];
						LapackRoutines.IncrementalCondition(2, rank, work, minEstimateOffset, smallest, a, aOffset + rank * aStride, diagonal, out newSmallest, out sineSmall, out cosineSmall);
						LapackRoutines.IncrementalCondition(1, rank, work, maxEstimateOffset, largest, a, aOffset + rank * aStride, diagonal, out newLargest, out sineLarge, out cosineLarge);
						// Removes a column when newSmallest < newLargest*1e-12, or when either
						// estimate is NaN. Example: 1e6*1e-12 = 1e-6 exceeds 1e-7, so a smallest
						// estimate of 1e-7 triggers removal.
						if (!(newLargest * tolerance <= newSmallest)) {
							if (removedColumns == null)
								removedColumns = new bool[columnCount];
							// Pivot indices are 1-based, hence the -1. That position refers to the
							// shrunk matrix, so earlier removals are counted to map it back to the
							// caller's original column number. The count runs over the flags up to
							// removed+skipped, so a removal it passes extends the scan.
							int removed = pivotIndices[pivotStart + rank] - 1;
							int skipped = 0;
							for (int i = 0; i <= removed + skipped; i++) {
								if (removedColumns[i])
									skipped++;
							}
							original.RemoveColumn(removed);
							removedColumns[removed + skipped] = true;
							columnCount = original.Columns;
							factor.SetWindow(0, 0, rowCount, columnCount);
							factor.CopyFrom(original);
							minDimension = Math.Min(rowCount, columnCount);
							restart = true;
							break;
						}
						for (int i = 0; i < rank; i++) {
							work[minEstimateOffset + i] *= sineSmall;
							work[maxEstimateOffset + i] *= sineLarge;
						}
						work[minEstimateOffset + rank] = cosineSmall;
						work[maxEstimateOffset + rank] = cosineLarge;
						smallest = newSmallest;
						largest = newLargest;
					}
				} while (restart);
				// With rank below the column count, ReduceTrapezoid runs before the solve. It
				// writes the block at workOffset + minDimension that ApplyZ later reads.
				if (rank < columnCount)
					LapackRoutines.ReduceTrapezoid(rank, columnCount, a, aOffset, aStride, work, workOffset + minDimension, work, workOffset + minDimension * 2);
				LapackRoutines.ApplyQ(BlasKernels.JobMode.Left, BlasKernels.Transposition.Transpose, rowCount, 1, minDimension, a, aOffset, aStride, work, workOffset, b, bOffset, bStride, work, workOffset + minDimension * 2);
				// Solves only the leading rank x rank triangle against the first rank entries of
				// b.
				BlasKernels.TriangularSolveMatrix(BlasKernels.JobMode.Left, BlasKernels.Side.Upper, BlasKernels.Transposition.NoTranspose, BlasKernels.Triangle2.NonUnit, rank, 1, 1.0, a, aOffset, aStride, b, bOffset, bStride);
				if (rank < columnCount) {
					// Entries past rank are zeroed before ApplyZ maps the result back to all
					// columnCount positions.
					for (int i = rank; i < columnCount; i++)
						b[bOffset + i] = 0.0;
					LapackRoutines.ApplyZ(BlasKernels.JobMode.Left, BlasKernels.Transposition.Transpose, columnCount, 1, rank, columnCount - rank, a, aOffset, aStride, work, workOffset + minDimension, b, bOffset, bStride, work, workOffset + minDimension * 2);
				}
				// Position i of b goes to column pivotIndices[i] - 1, numbered in the possibly
				// shrunk matrix. Example: pivots {3,1,2} send b[0] to solution[2]. removedColumns
				// shows which original columns are absent.
				for (int i = 0; i < columnCount; i++)
					solution[pivotIndices[pivotStart + i] - 1] = b[bOffset + i];
				// Calls Scale with the same norms as the earlier call on the matrix, swapping the
				// from and to arguments, to reverse that scaling. It applies this to the solution
				// and to the upper triangle of the rank x rank factor.
				if (matrixScaling == 1) {
					LapackRoutines.Scale('G', 0, 0, matrixNorm, SmallNumber, columnCount, 1, solution.data, solution.offset, solution.stride);
					LapackRoutines.Scale('U', 0, 0, SmallNumber, matrixNorm, rank, rank, a, aOffset, aStride);
				} else if (matrixScaling == 2) {
					LapackRoutines.Scale('G', 0, 0, matrixNorm, LargeNumber, columnCount, 1, solution.data, solution.offset, solution.stride);
					LapackRoutines.Scale('U', 0, 0, LargeNumber, matrixNorm, rank, rank, a, aOffset, aStride);
				}
				if (rhsScaling == 1) {
					LapackRoutines.Scale('G', 0, 0, SmallNumber, rhsNorm, columnCount, 1, solution.data, solution.offset, solution.stride);
				} else if (rhsScaling == 2) {
					LapackRoutines.Scale('G', 0, 0, LargeNumber, rhsNorm, columnCount, 1, solution.data, solution.offset, solution.stride);
				}
				return true;
			} finally {
				workspace.ReleaseMark();
			}
		}
		/// <summary>
		/// Computes fit statistics from column 0 of observed and the predicted values over count
		/// rows. hasConstant chooses centred sums (with an intercept) or raw sums (without one).
		/// </summary>
		internal struct FitStatistics {
			internal double RSquared;
			internal double ResidualVariance;
			internal double Criterion;
			internal int ResidualDegrees;
			internal double RegressionSumSquares;
			internal double ErrorSumSquares;
			internal FitStatistics(int count, int coefficientCount, Matrix2 design, Matrix2 observed, ref MatrixView coefficients, ref MatrixView predicted, ref MatrixView standardErrors, Workspace workspace, bool hasConstant) {
				standardErrors.Clear();
				ResidualDegrees = Math.Max(count - coefficientCount, 0);
				ErrorSumSquares =
				RegressionSumSquares =
				0;
				double sumSquares;
				if (hasConstant) {
					double sumObserved = 0.0;
					double sumPredicted = 0.0;
					for (int i = 0; i < count; i++) {
						sumObserved += observed[i, 0];
						sumPredicted += predicted[i];
					}
					double meanObserved = sumObserved / count;
					double meanPredicted = sumPredicted / count;
					double totalSumSquares = 0.0;
					for (int i = 0; i < count; i++) {
						double actual = observed[i, 0];
						totalSumSquares += (actual - meanObserved) * (actual - meanObserved);
						double estimate = predicted[i];
						RegressionSumSquares += (estimate - meanPredicted) * (estimate - meanPredicted);
						ErrorSumSquares += (actual - estimate) * (actual - estimate);
					}
					// Computes R² = 1 - SSE/SST, clamped to [0, 1]. Criterion = R²·df /
					// ((1-R²)(count-df-1)) is the regression F ratio. Example: count 10, 3
					// coefficients and R² = 0.5 give df 7 and 0.5·7/(0.5·2) = 3.5. A zero SSE sets
					// R² to 1 and Criterion to NaN, which avoids dividing by zero.
					if (ErrorSumSquares != 0) {
						RSquared = 1 - ErrorSumSquares / totalSumSquares;
						if (RSquared < 0)
							RSquared = 0;
						else if (RSquared > 1)
							RSquared = 1;
						Criterion = RSquared * ResidualDegrees / ((1 - RSquared) * (count - (ResidualDegrees + 1)));
					} else {
						RSquared = 1;
						Criterion = double.NaN;
					}
				} else {
					sumSquares = 0.0;
					for (int i = 0; i < count; i++) {
						double actual = observed[i, 0];
						sumSquares += actual * actual;
						double estimate = predicted[i];
						RegressionSumSquares += estimate * estimate;
						ErrorSumSquares += (actual - estimate) * (actual - estimate);
					}
					// Without an intercept, R² uses raw sums of squares (SSR / Σy²), and Criterion
					// is df·SSR/SSE divided by the coefficient count.
					if (ErrorSumSquares != 0) {
						RSquared = RegressionSumSquares / sumSquares;
						if (RSquared < 0)
							RSquared = 0;
						else if (RSquared > 1)
							RSquared = 1;
						Criterion = ResidualDegrees * RegressionSumSquares / ErrorSumSquares / coefficientCount;
					} else {
						RSquared = 1;
						Criterion = double.NaN;
					}
				}
				// Builds XᵀX from the first count rows of each design column. Each off-diagonal
				// entry is computed once and mirrored. The matrix is then LU-factored and
				// inverted, and standard error i is √(inverse[i,i]·σ²). All three temporaries
				// return to the workspace in the finally block.
				if (ErrorSumSquares != 0) {
					ResidualVariance = ErrorSumSquares / ResidualDegrees;
					workspace.PushMark();
					try {
						Matrix2 crossProducts = workspace.AllocateMatrix(coefficientCount, coefficientCount);
						for (int i = 0; i < coefficientCount; i++) {
							crossProducts[i, i] = BlasKernels.Dot(count, design.Data, design.ColumnStartIndex(i), design.UnitStride, design.Data, design.ColumnStartIndex(i), design.UnitStride);
							int j = i;
							while (++j < coefficientCount) {
								double product = BlasKernels.Dot(count, design.Data, design.ColumnStartIndex(i), design.UnitStride, design.Data, design.ColumnStartIndex(j), design.UnitStride);
								crossProducts[i, j] = product;
								crossProducts[j, i] = product;
							}
						}
						Permutation pivots;
						int sign;
						crossProducts.LuFactorize(pivots = workspace.AllocatePermutation(coefficientCount), out sign);
						Matrix2 inverse = workspace.AllocateMatrix(coefficientCount, coefficientCount);
						crossProducts.Invert(pivots, inverse);
						for (int i = 0; i < coefficientCount; i++) {
							double diagonal = inverse[i, i];
							standardErrors[i] = Math.Sqrt(diagonal * ResidualVariance);
						}

						// From here on, ResidualVariance holds the square root of SSE/df.
						ResidualVariance = Math.Sqrt(ResidualVariance);
					} finally { workspace.ReleaseMark(); }
				} else {
					standardErrors.Clear();
					ResidualVariance = 0;
				}
			}
		}
	}
	#endregion

}
