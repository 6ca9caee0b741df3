using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// MDETERM(array): the determinant of a square array of numbers, from its LU factors. An
	/// array that is not square or holds a cell that is not a number gives #VALUE!.
	/// </summary>
	internal sealed class MatrixDeterminantFunction : UnaryFunction
	{
		internal MatrixDeterminantFunction(ArgumentTypes.FunctionKind kind, FormulaNode array)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, array)
		{
		}

		internal override int FunctionId()
		{
			return 163;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.operand.BindTo(ref state, writer);
			writer.SetNumber(Determinant(ref state, writer));
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.operand.Emit(ref state, writer);
			writer.SetNumber(Determinant(ref state, writer));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter array = state.CurrentNode2();
			this.operand.BindTo(ref state, array);
			double result = Determinant(ref state, array);
			state.PopLevel();
			return result;
		}

		private static double Determinant(ref CalcEngine.EvalState state, ResultWriter array)
		{
			Matrix2 matrix = ReadSquareMatrix(ref state, array);
			if (matrix == null)
				return 0.0;
			int sign;
			matrix.LuFactorize(null, out sign);
			return state.ValidateNumber(matrix.DiagonalProduct(sign));
		}

		/// <summary>
		/// Reads the numbers of an array or reference into a new matrix. A cell that is not a
		/// number sets #VALUE! (an error cell its own error) and gives null.
		/// </summary>
		internal static Matrix2 ReadMatrix(ref CalcEngine.EvalState state, ResultWriter source)
		{
			if (state.HasError())
				return null;
			int rows = 1;
			int columns = 1;
			source.GetMaxDimensions(ref rows, ref columns);
			Matrix2 matrix = new Matrix2(rows, columns);
			state.PushLevel();
			ResultWriter cell = state.CurrentNode2();
			for (int column = 0; column < columns && state.IsErrorFree(); column++)
			{
				for (int row = 0; row < rows; row++)
				{
					source.VisitAt(ref state, row, column, cell);
					ArgumentKind kind = cell.GetKind();
					if (kind != ArgumentKind.Number2)
					{
						state.set_Error(kind == ArgumentKind.ErrorValue ? cell.method_0() : ValueError.Value);
						break;
					}
					matrix[row, column] = cell.NumericValue;
				}
			}
			state.PopLevel();
			return state.IsErrorFree() ? matrix : null;
		}

		/// <summary>
		/// As ReadMatrix, and a matrix that is not square gives #VALUE! and null.
		/// </summary>
		internal static Matrix2 ReadSquareMatrix(ref CalcEngine.EvalState state, ResultWriter source)
		{
			Matrix2 matrix = ReadMatrix(ref state, source);
			if (matrix != null && matrix.Rows != matrix.Columns)
			{
				state.set_Error(ValueError.Value);
				return null;
			}
			return matrix;
		}
	}

	/// <summary>
	/// MINVERSE(array): the inverse of a square array of numbers, solved column by column from its
	/// LU factors. A singular array gives #NUM!; one that is not square or holds a cell that is
	/// not a number gives #VALUE!.
	/// </summary>
	internal sealed class MatrixInverseFunction : UnaryFunction
	{
		internal MatrixInverseFunction(ArgumentTypes.FunctionKind kind, FormulaNode array)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, array)
		{
		}

		internal override int FunctionId()
		{
			return 164;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			state.PushLevel();
			ResultWriter array = state.CurrentNode2();
			this.operand.BindTo(ref state, array);
			Invert(ref state, array, writer);
			state.PopLevel();
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			state.PushLevel();
			ResultWriter array = state.CurrentNode2();
			this.operand.Emit(ref state, array);
			Invert(ref state, array, writer);
			state.PopLevel();
		}

		private static void Invert(ref CalcEngine.EvalState state, ResultWriter array, ResultWriter target)
		{
			Matrix2 matrix = MatrixDeterminantFunction.ReadSquareMatrix(ref state, array);
			if (matrix == null)
				return;
			int size = matrix.Rows;
			Matrix2.Permutation pivots = new Matrix2.Permutation();
			pivots.Initialize(size);
			int sign;
			matrix.LuFactorize(pivots, out sign);
			if (matrix.DiagonalProduct(sign) == 0.0)
			{
				state.set_Error(ValueError.Num);
				return;
			}
			Matrix2 inverse = new Matrix2(size, size);
			matrix.Invert(pivots, inverse);
			target.CopyToMatrix(ref state, inverse);
		}
	}

	/// <summary>
	/// MMULT(array1, array2): the matrix product. The column count of array1 must equal the row
	/// count of array2, and every cell must be a number, else #VALUE!.
	/// </summary>
	internal sealed class MatrixMultiplyFunction : BinaryFunction
	{
		internal MatrixMultiplyFunction(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, first, second)
		{
		}

		internal override int FunctionId()
		{
			return 165;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			state.PushTwoLevels();
			ResultWriter left = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter right = state.CurrentNode2();
			this.First.BindTo(ref state, left);
			this.Second.BindTo(ref state, right);
			Multiply(ref state, left, right, writer);
			state.PopTwoLevels();
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			state.PushTwoLevels();
			ResultWriter left = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter right = state.CurrentNode2();
			this.First.Emit(ref state, left);
			this.Second.Emit(ref state, right);
			Multiply(ref state, left, right, writer);
			state.PopTwoLevels();
		}

		private static void Multiply(ref CalcEngine.EvalState state, ResultWriter leftArray, ResultWriter rightArray, ResultWriter target)
		{
			Matrix2 left = MatrixDeterminantFunction.ReadMatrix(ref state, leftArray);
			Matrix2 right = MatrixDeterminantFunction.ReadMatrix(ref state, rightArray);
			if (left == null || right == null)
				return;
			if (left.Columns != right.Rows)
			{
				state.set_Error(ValueError.Value);
				return;
			}
			Matrix2 product = new Matrix2(left.Rows, right.Columns);
			product.MultiplyByMatrix(left, right);
			target.CopyToMatrix(ref state, product);
		}
	}

	/// <summary>
	/// TRANSPOSE(array): the array turned so that its rows become columns. Any values are copied,
	/// not only numbers.
	/// </summary>
	internal sealed class TransposeFunction : UnaryFunction
	{
		internal TransposeFunction(ArgumentTypes.FunctionKind kind, FormulaNode array)
			: base(kind, FunctionFlags.flag_15, array)
		{
		}

		internal override int FunctionId()
		{
			return 83;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			state.PushLevel();
			ResultWriter array = state.CurrentNode2();
			this.operand.BindTo(ref state, array);
			Transpose(ref state, array, writer);
			state.PopLevel();
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			state.PushLevel();
			ResultWriter array = state.CurrentNode2();
			this.operand.Emit(ref state, array);
			Transpose(ref state, array, writer);
			state.PopLevel();
		}

		internal override void Accept(CalcEngine engine)
		{
			this.AcceptOperand(engine, FunctionFlags.flag_15, this.operand);
		}

		private static void Transpose(ref CalcEngine.EvalState state, ResultWriter source, ResultWriter target)
		{
			if (state.HasError())
				return;
			int rows = 1;
			int columns = 1;
			source.GetMaxDimensions(ref rows, ref columns);
			ArrayResult cells = target.EnsureCellGrid(columns, rows);
			for (int column = 0; column < columns; column++)
			{
				for (int row = 0; row < rows; row++)
					source.VisitAt(ref state, row, column, cells.GetCell(column, row));
			}
		}
	}
}
