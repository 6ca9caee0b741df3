using System;

internal partial class FormulaNodes
{
	/// <summary>
	/// NA(): the #N/A error value.
	/// </summary>
	internal sealed class NotAvailableLiteral : ValueNodeBase
	{
		/// <summary>
		/// Flags Constant | Error are repeated in Accept and must stay equal to these.
		/// </summary>
		internal NotAvailableLiteral(ArgumentTypes.FunctionKind kind)
			: base(kind, FunctionFlags.Constant | FunctionFlags.Error)
		{
		}

		internal override int FunctionId()
		{
			return 10;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// BindTo and Emit both write #N/A to the writer, so either path gives the same error.
			writer.method_42(ref state, SpreadsheetGear.ValueError.NA);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.method_42(ref state, SpreadsheetGear.ValueError.NA);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			// Numeric reads report #N/A through state; once the error is set, the returned 0
			// carries no value.
			state.set_Error(SpreadsheetGear.ValueError.NA);
			return 0.0;
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_44(engine, FunctionFlags.Constant | FunctionFlags.Error);
		}
	}

	/// <summary>
	/// PI(): the constant pi.
	/// </summary>
	internal sealed class PiLiteral : ValueNodeBase
	{
		/// <summary>
		/// Flags Constant | Number are repeated in Accept and must stay equal to these.
		/// </summary>
		internal PiLiteral(ArgumentTypes.FunctionKind kind)
			: base(kind, FunctionFlags.Constant | FunctionFlags.Number)
		{
		}

		internal override int FunctionId()
		{
			return 19;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(Math.PI);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(Math.PI);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return Math.PI;
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_44(engine, FunctionFlags.Constant | FunctionFlags.Number);
		}
	}

	/// <summary>
	/// FALSE(): the logical value FALSE.
	/// </summary>
	internal sealed class FalseLiteral : ValueNodeBase
	{
		/// <summary>
		/// Flags Constant | Boolean are repeated in Accept and must stay equal to these.
		/// </summary>
		internal FalseLiteral(ArgumentTypes.FunctionKind kind)
			: base(kind, FunctionFlags.Constant | FunctionFlags.Boolean)
		{
		}

		internal override int FunctionId()
		{
			return 35;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.method_13(false);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.method_13(false);
		}

		internal override bool ReadBool(ref CalcEngine.EvalState state)
		{
			return false;
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			// In numeric context FALSE reads as 0.
			return 0.0;
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_44(engine, FunctionFlags.Constant | FunctionFlags.Boolean);
		}
	}

	/// <summary>
	/// RAND(): a new random number in [0, 1) for every cell and every calculation.
	/// </summary>
	internal sealed class RandomNode : ValueNodeBase
	{
		/// <summary>
		/// The Volatile flag here and in Accept makes the cell recalculate every time; both flag
		/// sets must match.
		/// </summary>
		internal RandomNode(ArgumentTypes.FunctionKind kind)
			: base(kind, FunctionFlags.flag_5 | FunctionFlags.Number | FunctionFlags.Volatile | FunctionFlags.flag_15)
		{
		}

		internal override int FunctionId()
		{
			return 63;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// Each call draws a fresh value, so BindTo, Emit and ReadDouble on one node never
			// share a number.
			writer.SetNumber(state.NextRandom());
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.NextRandom());
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.NextRandom();
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_44(engine, FunctionFlags.flag_5 | FunctionFlags.Number | FunctionFlags.Volatile | FunctionFlags.flag_15);
		}
	}

	/// <summary>
	/// NOW(): the date and time serial of the moment the calculation started, in the workbook's
	/// date system. TODAY() is ReferenceValueNode.
	/// </summary>
	internal sealed class NowNode : ValueNodeBase
	{
		/// <summary>
		/// The Volatile flag here and in Accept keeps NOW() recalculating; both flag sets must
		/// match.
		/// </summary>
		internal NowNode(ArgumentTypes.FunctionKind kind)
			: base(kind, FunctionFlags.flag_6 | FunctionFlags.Number | FunctionFlags.Volatile | FunctionFlags.flag_15)
		{
		}

		internal override int FunctionId()
		{
			return 74;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			// All three paths read the same serial from state, so every NOW() in one calculation
			// agrees.
			writer.SetNumber(state.get_DateSerial());
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(state.get_DateSerial());
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return state.get_DateSerial();
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_44(engine, FunctionFlags.flag_6 | FunctionFlags.Number | FunctionFlags.Volatile | FunctionFlags.flag_15);
		}
	}
}
