using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// OR(logical1, ...): TRUE when any of the logical values in the arguments is TRUE (a number
	/// is TRUE when it is not 0). Iteration.Count marks that a value has been seen and
	/// Iteration.Flag holds the running result; when no value is seen the result is #VALUE!.
	/// </summary>
	internal sealed class LogicalOrNode : ArrayFunction
	{
		private bool allArgumentsLogical;

		internal LogicalOrNode(ArgumentTypes.FunctionKind kind, FormulaNode[] arguments)
			: base(kind, FunctionFlags.Boolean | FunctionFlags.flag_15, arguments, 37)
		{
			this.allArgumentsLogical = AllLogical(arguments, this.ArgumentCount());
		}

		internal override void PutBoolean(ref CalcEngine.EvalState state, bool value)
		{
			state.Iteration.Count = 1;
			state.Iteration.Flag |= value;
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double value)
		{
			state.Iteration.Count = 1;
			state.Iteration.Flag |= value != 0.0;
		}

		/// <summary>
		/// Reading stops at the first value that is not 0, because the result can then only stay
		/// TRUE.
		/// </summary>
		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] values, int start, int count)
		{
			state.Iteration.Count = 1;
			bool result = state.Iteration.Flag;
			for (int i = 0; !result && i < count; i++)
				result = values[start + i] != 0.0;
			state.Iteration.Flag = result;
		}

		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int start, int count)
		{
			state.Iteration.Count = 1;
			bool result = state.Iteration.Flag;
			for (int i = 0; !result && i < count; i++)
				result = values[start + i].GetNumberValue() != 0.0;
			state.Iteration.Flag = result;
		}

		/// <summary>
		/// An entry reported through Begin is a FALSE value: it is seen but leaves the result as
		/// it is.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state)
		{
			state.Iteration.Count = 1;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.method_13(this.EvaluateAll(ref state));
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.method_13(this.EvaluateAllSlow(ref state, true));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			state.WriteBoolResult(ref slot, this.EvaluateAll(ref state));
		}

		internal override bool ReadBool(ref CalcEngine.EvalState state)
		{
			return this.EvaluateAll(ref state);
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			LogicalAndNode.EvaluateLogicals(this, ref state);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.EvaluateAll(ref state) ? 1.0 : 0.0;
		}

		/// <summary>
		/// The fast-path flag is recomputed, since the arguments may have been replaced.
		/// </summary>
		internal override void Accept(CalcEngine engine)
		{
			this.method_50(engine, FunctionFlags.Boolean | FunctionFlags.flag_15, this.arguments);
			this.allArgumentsLogical = AllLogical(this.arguments, this.ArgumentCount());
		}

		private static bool AllLogical(FormulaNode[] arguments, int count)
		{
			for (int i = 0; i < count; i++)
			{
				if ((arguments[i].GetFlags() & FunctionFlags.Boolean) == 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// When every argument is a logical, the arguments are read straight as logicals, every
		/// one of them.
		/// </summary>
		private bool EvaluateAll(ref CalcEngine.EvalState state)
		{
			if (this.allArgumentsLogical)
			{
				bool result = this.arguments[0].ReadBool(ref state);
				for (int i = 1; i < this.ArgumentCount(); i++)
					result |= this.arguments[i].ReadBool(ref state);
				return result;
			}
			return this.EvaluateAllSlow(ref state, false);
		}

		/// <summary>
		/// The enclosing accumulator is saved and restored, so a nested OR does not disturb an
		/// outer aggregate.
		/// </summary>
		private bool EvaluateAllSlow(ref CalcEngine.EvalState state, bool asArray)
		{
			FormulaNode saveOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode saveMode = state.Iteration.Mode;
			int saveCount = state.Iteration.Count;
			bool saveFlag = state.Iteration.Flag;
			state.Iteration.Count = 0;
			state.Iteration.Flag = false;
			state.Iteration.Mode = IterationState.AccumulatorMode.Logicals;
			state.Iteration.Owner = this;
			if (asArray)
				this.EvaluatePass(ref state, true, 1, false);
			else
			{
				for (int i = 0; i < this.ArgumentCount(); i++)
					this.arguments[i].WriteBack(ref state);
			}
			bool result = state.Iteration.Flag;
			if (state.Iteration.Count == 0)
				state.set_Error(ValueError.Value);
			state.Iteration.Count = saveCount;
			state.Iteration.Flag = saveFlag;
			state.Iteration.Mode = saveMode;
			state.Iteration.Owner = saveOwner;
			return result;
		}
	}
}
