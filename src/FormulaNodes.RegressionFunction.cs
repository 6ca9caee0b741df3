using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// The least-squares fits. LINEST(known_y's, [known_x's], [const], [stats]) (id 49) gives the
	/// coefficients of y = m1 x1 + ... + mk xk + b, last variable first and b last, and with stats
	/// four more rows: the standard errors; r², the standard error of y; F and the degrees of
	/// freedom; the regression and residual sums of squares (other cells #N/A). LOGEST (id 51)
	/// fits ln y the same way and gives e^m and e^b. TREND(known_y's, [known_x's], [new_x's],
	/// [const]) (id 50) and GROWTH (id 52) give the values of the fitted line or curve at new_x's.
	/// known_x's defaults to 1, 2, 3...; with const FALSE the line goes through the origin (b is 0,
	/// or 1 for the exponential forms). A column of y values takes each column of known_x's as
	/// one variable, a row of y values each row. Columns that depend on the others are left out
	/// of the fit with a coefficient of 0. Sizes that do not fit give #REF!, a cell that is not a
	/// number #VALUE!, and for the exponential forms a y of 0 or less #NUM!.
	/// </summary>
	internal sealed class RegressionFunction : VariadicFunction
	{
		internal RegressionFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments, int functionId)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, arguments, functionId)
		{
		}

		private bool IsExponential()
		{
			return this.FunctionId() == 51 || this.FunctionId() == 52;
		}

		private bool IsPrediction()
		{
			return this.FunctionId() == 50 || this.FunctionId() == 52;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.Evaluate(ref state, writer, false);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.Evaluate(ref state, writer, true);
		}

		private bool IsGiven(int index)
		{
			return this.ArgumentCount() > index && this.arguments[index].GetNodeType() != ArgumentTypes.FunctionKind.MissingArgument;
		}

		private void Evaluate(ref CalcEngine.EvalState state, ResultWriter writer, bool asArray)
		{
			int first = state.get_SlotIndex() + 1;
			int arrays = this.IsPrediction() ? 3 : 2;
			for (int i = 0; i < arrays; i++)
			{
				state.PushLevel();
				ResultWriter argument = state.CurrentNode2();
				if (!this.IsGiven(i))
					continue;
				if (asArray)
					this.arguments[i].Emit(ref state, argument);
				else
					this.arguments[i].BindTo(ref state, argument);
			}
			bool withConstant = !this.IsGiven(arrays) || this.arguments[arrays].ReadBool(ref state);
			bool withStatistics = !this.IsPrediction() && this.IsGiven(3) && this.arguments[3].ReadBool(ref state);
			Matrix2 knownY = MatrixDeterminantFunction.ReadMatrix(ref state, state.get_Slots()[first]);
			Matrix2 knownX = this.IsGiven(1) ? MatrixDeterminantFunction.ReadMatrix(ref state, state.get_Slots()[first + 1]) : null;
			Matrix2 newX = this.IsPrediction() && this.IsGiven(2) ? MatrixDeterminantFunction.ReadMatrix(ref state, state.get_Slots()[first + 2]) : null;
			state.PopLevels(arrays);
			if (state.IsErrorFree())
				this.Fit(ref state, knownY, knownX, newX, withConstant, withStatistics, writer);
		}

		/// <summary>
		/// Puts the observations in rows: y becomes a column of n values and x an n by k matrix of
		/// variables. Null when the sizes do not fit (#REF! is set).
		/// </summary>
		private static Matrix2 ArrangeVariables(ref CalcEngine.EvalState state, Matrix2 y, Matrix2 x, out bool byRows)
		{
			int count = y.Rows * y.Columns;
			byRows = y.Columns != 1 && y.Rows == 1;
			if (x == null)
			{
				Matrix2 sequence = new Matrix2(count, 1);
				for (int i = 0; i < count; i++)
					sequence[i, 0] = i + 1;
				return sequence;
			}
			if (x.Rows * x.Columns == count && (y.Rows == 1 || y.Columns == 1) && (x.Rows == 1 || x.Columns == 1))
			{
				Matrix2 single = new Matrix2(count, 1);
				for (int i = 0; i < count; i++)
					single[i, 0] = x.Rows == 1 ? x[0, i] : x[i, 0];
				return single;
			}
			if (y.Columns == 1 && x.Rows == count)
				return x;
			if (y.Rows == 1 && x.Columns == count)
			{
				Matrix2 turned = new Matrix2(x.Columns, x.Rows);
				turned.AssignTransposeOf(x);
				return turned;
			}
			state.set_Error(ValueError.Ref);
			return null;
		}

		private void Fit(ref CalcEngine.EvalState state, Matrix2 knownY, Matrix2 knownX, Matrix2 newX, bool withConstant, bool withStatistics, ResultWriter target)
		{
			int count = knownY.Rows * knownY.Columns;
			bool byRows;
			Matrix2 x = ArrangeVariables(ref state, knownY, knownX, out byRows);
			if (x == null)
				return;
			int variables = x.Columns;
			Matrix2 observed = new Matrix2(count, 1);
			for (int i = 0; i < count; i++)
			{
				double value = knownY.Rows == 1 ? knownY[0, i] : (knownY.Columns == 1 ? knownY[i, 0] : knownY[i % knownY.Rows, i / knownY.Rows]);
				if (this.IsExponential())
				{
					if (!(value > 0.0))
					{
						state.set_Error(ValueError.Num);
						return;
					}
					value = Math.Log(value);
				}
				observed[i, 0] = value;
			}
			int columns = variables + (withConstant ? 1 : 0);
			Matrix2 design = new Matrix2(count, columns);
			for (int row = 0; row < count; row++)
			{
				for (int column = 0; column < variables; column++)
					design[row, column] = x[row, column];
				if (withConstant)
					design[row, variables] = 1.0;
			}
			Matrix2 factor = new Matrix2(design);
			Matrix2 rightHandSide = new Matrix2(Math.Max(count, columns), 1);
			for (int i = 0; i < count; i++)
				rightHandSide[i, 0] = observed[i, 0];
			Matrix2.MatrixView solution = new Matrix2.MatrixView(columns);
			bool[] removed;
			Matrix2.LeastAngleSolver.SolveLeastAngle(design, factor, rightHandSide, ref solution, out removed, withConstant, state.Formatter);
			// The coefficients and standard errors in the original column order; a left-out column
			// keeps 0.
			double[] coefficients = new double[columns];
			int[] kept = new int[columns];
			int keptCount = 0;
			for (int column = 0; column < columns; column++)
			{
				if (removed != null && removed[column])
					continue;
				coefficients[column] = solution[keptCount];
				kept[keptCount++] = column;
			}
			if (this.IsPrediction())
			{
				this.WritePredictions(ref state, coefficients, variables, withConstant, newX != null ? newX : knownX, newX != null, byRows, count, target);
				return;
			}
			double[] errors = new double[columns];
			Matrix2.LeastAngleSolver.FitStatistics statistics = default(Matrix2.LeastAngleSolver.FitStatistics);
			if (withStatistics)
			{
				Matrix2.MatrixView predicted = new Matrix2.MatrixView(count);
				for (int row = 0; row < count; row++)
				{
					double sum = 0.0;
					for (int j = 0; j < keptCount; j++)
						sum += design[row, j] * solution[j];
					predicted[row] = sum;
				}
				Matrix2.MatrixView standardErrors = new Matrix2.MatrixView(keptCount);
				statistics = new Matrix2.LeastAngleSolver.FitStatistics(count, keptCount, design, observed, ref solution, ref predicted, ref standardErrors, state.Formatter, withConstant);
				for (int j = 0; j < keptCount; j++)
					errors[kept[j]] = standardErrors[j];
			}
			this.WriteCoefficients(ref state, coefficients, errors, variables, withConstant, withStatistics, ref statistics, target);
		}

		private void WriteCoefficients(ref CalcEngine.EvalState state, double[] coefficients, double[] errors, int variables, bool withConstant, bool withStatistics, ref Matrix2.LeastAngleSolver.FitStatistics statistics, ResultWriter target)
		{
			bool exponential = this.IsExponential();
			ArrayResult cells = target.EnsureCellGrid(withStatistics ? 5 : 1, variables + 1);
			for (int row = 0; row < cells.Rows(); row++)
			{
				for (int column = 0; column <= variables; column++)
					cells.GetCell(row, column).method_1(ValueError.NA);
			}
			for (int column = 0; column <= variables; column++)
			{
				// The last variable comes first and the constant last.
				int source = column < variables ? variables - 1 - column : variables;
				bool isConstant = column == variables;
				double coefficient = isConstant && !withConstant ? 0.0 : coefficients[source];
				SetValue(ref state, cells.GetCell(0, column), exponential ? Math.Exp(coefficient) : coefficient);
				if (withStatistics && (!isConstant || withConstant))
					SetValue(ref state, cells.GetCell(1, column), errors[source]);
			}
			if (!withStatistics)
				return;
			SetValue(ref state, cells.GetCell(2, 0), statistics.RSquared);
			SetValue(ref state, cells.GetCell(2, 1), statistics.ResidualVariance);
			SetValue(ref state, cells.GetCell(3, 0), statistics.Criterion);
			SetValue(ref state, cells.GetCell(3, 1), statistics.ResidualDegrees);
			SetValue(ref state, cells.GetCell(4, 0), statistics.RegressionSumSquares);
			SetValue(ref state, cells.GetCell(4, 1), statistics.ErrorSumSquares);
		}

		/// <summary>
		/// The fitted values at the new x values: one per observation of new_x's, laid out as
		/// new_x's is (as known_y's when new_x's is left out).
		/// </summary>
		private void WritePredictions(ref CalcEngine.EvalState state, double[] coefficients, int variables, bool withConstant, Matrix2 points, bool pointsGiven, bool byRows, int count, ResultWriter target)
		{
			Matrix2 values;
			int rows;
			int columns;
			if (points == null)
			{
				values = new Matrix2(count, 1);
				for (int i = 0; i < count; i++)
					values[i, 0] = i + 1;
				rows = byRows ? 1 : count;
				columns = byRows ? count : 1;
			}
			else if (variables == 1)
			{
				rows = points.Rows;
				columns = points.Columns;
				values = new Matrix2(rows * columns, 1);
				for (int column = 0; column < columns; column++)
				{
					for (int row = 0; row < rows; row++)
						values[column * rows + row, 0] = points[row, column];
				}
			}
			else if (!byRows && points.Columns == variables)
			{
				values = points;
				rows = points.Rows;
				columns = 1;
			}
			else if (byRows && points.Rows == variables)
			{
				values = new Matrix2(points.Columns, points.Rows);
				values.AssignTransposeOf(points);
				rows = 1;
				columns = points.Columns;
			}
			else
			{
				state.set_Error(ValueError.Ref);
				return;
			}
			Matrix2 result = target.EnsureNumberGrid(rows, columns);
			int observations = values.Rows;
			double constant = withConstant ? coefficients[variables] : 0.0;
			for (int i = 0; i < observations; i++)
			{
				double y = constant;
				for (int j = 0; j < variables; j++)
					y += coefficients[j] * values[i, j];
				if (this.IsExponential())
					y = Math.Exp(y);
				result[i % rows, i / rows] = state.ValidateNumber(y);
			}
		}

		/// <summary>
		/// A value that is not finite (F when the fit is exact) is shown as #NUM!.
		/// </summary>
		private static void SetValue(ref CalcEngine.EvalState state, ResultSink cell, double value)
		{
			if (double.IsNaN(value) || double.IsInfinity(value))
				cell.method_42(ref state, ValueError.Num);
			else
				cell.SetNumber(value);
		}
	}
}
