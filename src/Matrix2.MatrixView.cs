/*
 * Treats a strided run of doubles inside an array as a one-dimensional vector, where element i
 * lives at data[offset + i*stride]. A view can therefore be a matrix column (stride 1), a row
 * (stride = column pitch) or a diagonal. Views made by Slice or by the matrix share the array, so
 * writing through one changes every view and matrix over the same storage. Only the length and
 * copy constructors allocate. The loops stop at offset + count*stride and compare with <, so they
 * assume a positive stride and do nothing when count is zero.
 */
using System;

partial class Matrix2 {
	internal struct MatrixView {
		#region Constructors
		internal MatrixView(int length) {
			offset = 0; stride = 1;
			data = new double[count = length];
		}
		internal MatrixView(double[ ] values, int start, int step, int length) {
			data = values; offset = start; stride = step; count = length;
		}
		/// <summary>
		/// Reads through the indexer, so any source stride works. The copy is always compact, with
		/// offset 0 and stride 1.
		/// </summary>
		internal MatrixView(ref MatrixView source) {
			data = new double[count = source.count];
			offset = 0;
			stride = 1;
			for (int i = 0; i < count; i++)
			data[i] = source[i];
		}
		#endregion

		#region Properties
		internal double this[int index] {
			get { return data[offset + index * stride]; }
			set { data[offset + index * stride] = value; }
		}
		/// <summary>
		/// Walks the array directly instead of going through the indexer. Returns 0 for an empty
		/// view.
		/// </summary>
		internal double SumAbs( ) {
			double[ ] values = data;
			int end = offset + count * stride;
			double sum = 0.0;
			for (int i = offset; i < end; i = i + stride)
				sum = sum + Math.Abs(values[i]);
			return sum;
		}
		#endregion

		#region Methods
		#region Fields
		internal readonly double[ ] data;
		internal readonly int offset;
		internal readonly int count;
		internal readonly int stride;
		#endregion
		/// <summary>
		/// The element count comes from target, so source must hold at least target.count elements.
		/// </summary>
		internal static void AddScaled(double factor, ref MatrixView source, ref MatrixView target) {
			BlasKernels.AddScaled(factor, source.data, source.offset, source.stride, target.data, target.offset, target.stride, target.count);
		}
		/// <summary>
		/// Copies this view's count elements, so source must be at least as long as this view.
		/// </summary>
		internal void CopyFrom(ref MatrixView source) {
			BlasKernels.Copy(count, source.data, source.offset, source.stride, data, offset, stride);
		}
		/// <summary>
		/// The length comes from left, so right must be at least that long.
		/// </summary>
		internal static double DotProduct(ref MatrixView left, ref MatrixView right) {
			return BlasKernels.Dot(left.count, left.data, left.offset, left.stride, right.data, right.offset, right.stride);
		}
		internal void ExpInPlace( ) {
			double[ ] values = data;
			int i = offset;
			int end = i + count * stride;
			while (i < end) {
				values[i] = Math.Exp(values[i]);
				i += stride;
			}
		}
		internal int ElementIndex(int index) {
			return offset + index * stride;
		}
		/// <summary>
		/// start counts in steps of this view. For example, start 2 on a view with offset 10 and
		/// stride 4 gives a view at offset 18 with stride 4 over the same array.
		/// </summary>
		internal MatrixView Slice(int start, int length) {
			return new MatrixView(data, offset + start * stride, stride, length);
		}
		internal void Slice(out MatrixView view, int start, int length) {
			view = new MatrixView(data, offset + start * stride, stride, length);
		}
		/// <summary>
		/// Starts from 0, so an empty view returns 0.
		/// </summary>
		internal double MaxAbs( ) {
			double[ ] values = data;
			int end = offset + count * stride;
			double max = 0.0;
			for (int i = offset; i < end; i = i + stride)
				if (Math.Abs(values[i]) > max)
					max = Math.Abs(values[i]);
			return max;
		}
		internal double Norm( ) {
			return BlasKernels.Norm2(count, data, offset, stride);
		}
		internal void Scale(double factor) {
			double[ ] values = data;
			int end = offset + count * stride;
			for (int i = offset; i < end; i = i + stride)
				values[i] = values[i] * factor;
		}
		internal void Fill(double value) {
			double[ ] values = data;
			int end = offset + count * stride;
			for (int i = offset; i < end; i = i + stride)
				values[i] = value;
		}
		internal void Clear( ) {
			double[ ] values = data;
			int end = offset + count * stride;
			for (int i = offset; i < end; i = i + stride)
				values[i] = 0.0;
		}
		internal void SwapElements(int first, int second) {
			MathHelper.Swap(ref data[first * stride + offset], ref data[second * stride + offset]);
		}
		#endregion

	}
}
