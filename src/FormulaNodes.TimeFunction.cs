using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// TIME(hour, minute, second): the fraction of a day for the given time. The arguments are
	/// truncated to whole numbers, each must lie within ±32767 and the total must not be negative
	/// (else #NUM!); whole days are dropped, so TIME(25, 0, 0) is the same as TIME(1, 0, 0).
	/// </summary>
	internal sealed class TimeFunction : FlaggedFunction
	{
		private const double SecondsPerDay = 86400.0;

		internal TimeFunction(ArgumentTypes.FunctionKind kind, FormulaNode hour, FormulaNode minute, FormulaNode second, bool date1904)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, hour, minute, second, date1904)
		{
		}

		internal override int FunctionId()
		{
			return 66;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(ComputeTime(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadDouble(ref state)));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(ComputeTime(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return ComputeTime(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadDouble(ref state));
		}

		private static double ComputeTime(ref CalcEngine.EvalState state, double hour, double minute, double second)
		{
			hour = Math.Truncate(hour);
			minute = Math.Truncate(minute);
			second = Math.Truncate(second);
			if (Math.Abs(hour) <= short.MaxValue && Math.Abs(minute) <= short.MaxValue && Math.Abs(second) <= short.MaxValue)
			{
				double seconds = hour * 3600.0 + minute * 60.0 + second;
				if (seconds >= 0.0)
					return (seconds % SecondsPerDay) / SecondsPerDay;
			}
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}

	/// <summary>
	/// TIMEVALUE(time_text): the fraction of a day of a time (or date and time) written as text;
	/// the date part is dropped. Text that does not read as a time gives #VALUE!.
	/// </summary>
	internal sealed class TimeValueFunction : UnaryFunction
	{
		internal TimeValueFunction(ArgumentTypes.FunctionKind kind, FormulaNode operand)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override int FunctionId()
		{
			return 141;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.operand.BindTo(ref state, writer);
			this.EvaluateWith(ref state, writer, writer);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			argument.ApplyValueTo(ref state);
			double time = 0.0;
			if (argument.GetKind() == ArgumentKind.ErrorValue)
				sink.method_42(ref state, argument.method_0());
			else if (state.IsErrorFree() && argument.GetKind() == ArgumentKind.Name2 && state.TryGetFraction(ref argument.struct98_0, ref time))
				sink.SetNumber(time);
			else
				sink.method_42(ref state, ValueError.Value);
		}
	}
}
