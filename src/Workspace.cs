/*
 * Provides an arena for temporary storage: one int buffer and one double buffer, each handed out
 * by bumping a top index, plus pools of reusable Matrix2 and Permutation objects. PushMark records
 * the tops and pool counts, and ReleaseMark restores the latest record. That resets every pooled
 * object handed out since, so marks must be released in reverse order of pushing. When a buffer
 * grows, it is replaced by a new array without copying, so earlier allocations keep pointing at
 * the previous array.
 */
using System;

partial class Matrix2 {
  internal class Workspace {
    internal struct WorkspaceMark {
      private int intTop, matrixCount, doubleTop, permutationCount;
      /// <summary>
      /// Pooled objects handed out after the mark are reset so that they drop their buffer
      /// reference. The objects stay in the pool for reuse.
      /// </summary>
      internal void Rewind(Workspace workspace) {
        while (workspace.matrixCount > matrixCount)
          workspace.matrices[--workspace.matrixCount].Reset();
        while (workspace.permutationCount > permutationCount)
          workspace.permutations[--workspace.permutationCount].Reset();
        workspace.intTop = intTop;
        workspace.doubleTop = doubleTop;
      }
      internal void Capture(Workspace workspace) {
        intTop = workspace.intTop;
        matrixCount = workspace.matrixCount;
        doubleTop = workspace.doubleTop;
        permutationCount = workspace.permutationCount;
      }
    }
    #region Fields

    private int[ ] intBuffer;
    private int intTop;
    private Matrix2[ ] matrices;
    private int matrixCount;
    private double[ ] doubleBuffer;
    private int doubleTop;
    private Permutation[ ] permutations;
    private int permutationCount;
    private WorkspaceMark[ ] marks;
    private int markCount;
    #endregion
    #region Methods

    /// <summary>
    /// The new length is at least intTop + count and grows by half of the old length. Example:
    /// length 10, top 8 and count 4 give max(12, 15) = 15.
    /// </summary>
    internal void ReserveInts(int count) {
      if (intBuffer == null || intTop + count > intBuffer.Length)
        intBuffer = new int[Math.Max(intTop + count, intBuffer != null ? intBuffer.Length * 3 / 2 : 0)];
    }
    /// <summary>
    /// The new length is at least doubleTop + count, and the extra margin is based on doubleTop
    /// rather than the old length.
    /// </summary>
    internal void ReserveDoubles(int count) {
      if (doubleBuffer == null || doubleTop + count > doubleBuffer.Length)
        doubleBuffer = new double[Math.Max(doubleTop + count, doubleTop * 3 / 2)];
    }
    internal void AllocateInts(int count, out int[ ] buffer, out int start) {
      ReserveInts(count);
      buffer = intBuffer;
      start = intTop;
      intTop += count;
    }
    /// <summary>
    /// Space is reserved before the matrix is bound, so Assign sees the current doubleBuffer. The
    /// pool starts with two matrices and doubles whenever every pooled matrix is in use.
    /// </summary>
    internal Matrix2 AllocateMatrix(int rowCount, int columnCount) {
      ReserveDoubles(rowCount * columnCount);
      if (matrices == null) {
        matrices = new Matrix2[2];
        matrices[0] = new Matrix2();
        matrices[1] = new Matrix2();
      } else if (matrixCount == matrices.Length) {
        Matrix2[ ] grown = new Matrix2[matrixCount * 2];
        ArrayUtil.CopyElements(matrices, grown, matrixCount);
        for (int i = matrixCount; i < grown.Length; i++)
        grown[i] = new Matrix2();
        matrices = grown;
      }
      int size = rowCount * columnCount;
      Matrix2 matrix = matrices[matrixCount++];
      matrix.Assign(doubleBuffer, doubleTop, rowCount, columnCount);
      doubleTop += size;
      return matrix;
    }
    internal void AllocateDoubles(int count, out double[ ] buffer, out int start) {
      ReserveDoubles(count);
      buffer = doubleBuffer;
      start = doubleTop;
      doubleTop += count;
    }
    internal Permutation AllocatePermutation(int length) {
      ReserveInts(length);
      if (permutations == null) {
        permutations = new Permutation[2];
        permutations[0] = new Permutation();
        permutations[1] = new Permutation();
      } else if (permutationCount == permutations.Length) {
        Permutation[ ] grown = new Permutation[permutationCount * 2];
        ArrayUtil.CopyElements(permutations, grown, permutationCount);
        for (int i = permutationCount; i < grown.Length; i++)
        grown[i] = new Permutation();
        permutations = grown;
      }
      Permutation permutation = permutations[permutationCount++];
      // Assign writes the identity into the new window.
      permutation.Assign(intBuffer, intTop, length);
      intTop += length;
      return permutation;
    }
    internal MatrixView AllocateVector(int length) {
      ReserveDoubles(length);
      doubleTop += length;
      return new MatrixView(doubleBuffer, doubleTop - length, 1, length);
    }
    /// <summary>
    /// This must pair with an earlier PushMark, because it pops the latest mark.
    /// </summary>
    internal void ReleaseMark( ) {
      marks[--markCount].Rewind(this);
    }
    /// <summary>
    /// The mark array grows to max(4, 1.5 × count).
    /// </summary>
    internal void PushMark( ) {
      if (marks == null || markCount == marks.Length) {
        WorkspaceMark[ ] grown = new WorkspaceMark[Math.Max(4, markCount * 3 / 2)];
        if (markCount != 0)
        ArrayUtil.CopyElements(marks, grown, markCount);
        marks = grown;
      }
      marks[markCount++].Capture(this);
    }
    internal void SetIntTop(int top) {
      intTop = top;
    }
    /// <summary>
    /// Moves the double top back to the matrix's offset, freeing it and everything allocated after
    /// it.
    /// </summary>
    internal void RestoreFrom(Matrix2 matrix) {
      doubleTop = matrix.Offset;
      matrix.Reset();
    }
    internal void SetDoubleTop(int top) {
      doubleTop = top;
    }
    internal void RestoreFrom(Permutation permutation) {
      intTop = permutation.Start;
      permutation.Reset( );
    }
    internal void RestoreFrom(ref MatrixView view) {
      doubleTop = view.offset;
    }
    #endregion

  }
}
