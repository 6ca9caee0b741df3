using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// An array constant such as {1,2;3,"a"}. The array is locked, so a reader copies the values
	/// rather than changing them. Two constants match when their arrays hold the same values.
	/// </summary>
	internal sealed class ArrayToken : FormulaNode
	{
		private readonly ArrayResult array;

		internal ArrayToken(ArgumentTypes.FunctionKind kind, ArrayResult array)
			: base(kind, FunctionFlags.Constant, 0)
		{
			this.array = array;
		}

		internal override bool MatchesNode(FormulaNode other)
		{
			return this.array.IsSameAs(((ArrayToken)other).array);
		}

		public override int GetHashCode()
		{
			return Hashing.Mix2((int)this.GetNodeType(), this.array.GetHashCode2());
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetFirstVector(this.array);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetFirstVector(this.array);
		}

		/// <summary>
		/// A visitor that does not copy constants shares this node.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			if (!visitor.AlwaysCopy())
				return this;
			return visitor.Intern(new ArrayToken(this.GetNodeType(), this.array));
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_44(engine, FunctionFlags.Constant);
		}

		/// <summary>
		/// Writes the values row by row between braces, with the culture's array column and row
		/// separators; text is quoted.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
		{
			FormulaNode.WritePrefix(parent, ref buffer);
			CalculationSettings settings = state.GetActiveCalculator();
			buffer.Append('{');
			for (int row = 0; row < this.array.Rows(); row++)
			{
				if (row > 0)
					buffer.Append(settings.ArrayRowSeparator());
				for (int column = 0; column < this.array.Columns(); column++)
				{
					if (column > 0)
						buffer.Append(settings.ArrayColumnSeparator());
					this.array.GetCell(row, column).WriteValue(settings, ref buffer, true);
				}
			}
			buffer.Append('}');
			FormulaNode.WriteSuffix(parent, ref buffer);
		}

		/// <summary>
		/// The token is the kind and seven reserved bytes; the values follow in the extra data:
		/// the column count less one (a byte), the row count less one (a word) and the values row
		/// by row, as the formula reader reads them back.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			state.Serializer.WriteKind(this.GetNodeType());
			state.Serializer.WriteZeros(7);
			state.SavedSerializer.WriteByte(this.array.Columns() - 1);
			state.SavedSerializer.WriteUInt16(this.array.Rows() - 1);
			for (int row = 0; row < this.array.Rows(); row++)
			{
				for (int column = 0; column < this.array.Columns(); column++)
					this.array.GetCell(row, column).Serialize(ref state.SavedSerializer);
			}
		}
	}

	/// <summary>
	/// The addition operator as read, without folding a constant operand into the node (the
	/// counterpart of RoundedSubtractNode). The sum goes through AddChecked: an overflow gives
	/// #NUM! and a result lost in rounding noise gives 0.
	/// </summary>
	internal sealed class UnionOperatorToken : BinaryNode2
	{
		internal UnionOperatorToken(FormulaNode left, FormulaNode right)
			: base(ArgumentTypes.FunctionKind.Add, FunctionFlags.Number | FunctionFlags.flag_15, left, right)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.AddChecked(this.left.ReadDouble(ref state), this.right.ReadDouble(ref state)));
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second, ResultSink sink)
		{
			sink.SetNumber(state.AddChecked(first.EvaluateDouble(ref state), second.EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.AddChecked(this.left.ReadDouble(ref state), this.right.ReadDouble(ref state));
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode newLeft = this.left;
			FormulaNode newRight = this.right;
			if (!visitor.VisitOperands(ref newLeft, ref newRight))
				return this;
			return visitor.Intern(new UnionOperatorToken(newLeft, newRight));
		}

		protected override string OperatorText(ref CalcEngine.EvalState state)
		{
			return "+";
		}
	}

	/// <summary>
	/// SUM with a single argument, as stored in the compact attribute form: the sum of the numbers
	/// in the argument. Iteration.Total gathers the sum while the argument's values are written
	/// back to this node.
	/// </summary>
	internal sealed class SingleSumFunction : UnaryFunction
	{
		internal SingleSumFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		/// <summary>
		/// SUM is no fixed-argument function, so a rewritten operand gets a node of this class
		/// again rather than the unary path's token.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode operand = this.operand.CloneWith(visitor);
			if (object.ReferenceEquals(operand, this.operand))
				return this;
			return visitor.Intern(new SingleSumFunction(this.GetNodeType(), operand));
		}

		internal override int FunctionId()
		{
			return 4;
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.Total += value;
		}

		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int start, int count)
		{
			double total = state.Iteration.Total;
			for (int i = 0; i < count; i++)
				total += values[start + i];
			state.Iteration.Total = total;
		}

		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int start, int count)
		{
			double total = state.Iteration.Total;
			for (int i = 0; i < count; i++)
				total += values[start + i].GetNumberValue();
			state.Iteration.Total = total;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.Sum(ref state, false));
		}

		/// <summary>
		/// The argument is summed as a whole, not cell by cell, even when it is an array.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.Sum(ref state, true));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.Sum(ref state, false);
		}

		private double Sum(ref CalcEngine.EvalState state, bool asArray)
		{
			FormulaNode saveOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode saveMode = state.Iteration.Mode;
			double saveTotal = state.Iteration.Total;
			state.Iteration.Total = 0.0;
			state.Iteration.Mode = IterationState.AccumulatorMode.Numbers;
			state.Iteration.Owner = this;
			if (asArray)
			{
				state.PushLevel();
				ResultWriter value = state.CurrentNode2();
				this.operand.Emit(ref state, value);
				value.PushToState(ref state);
				state.PopLevel();
			}
			else
				this.operand.WriteBack(ref state);
			double result = state.ValidateNumber(state.Iteration.Total);
			state.Iteration.Total = saveTotal;
			state.Iteration.Mode = saveMode;
			state.Iteration.Owner = saveOwner;
			return result;
		}
	}
}
