using System;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// TDIST(x, degrees_freedom, tails): the one- or two-tailed probability of Student's t
	/// distribution. The degrees of freedom and the tails are truncated; x below 0, fewer than 1
	/// degree of freedom or tails other than 1 and 2 give #NUM!.
	/// </summary>
	internal sealed class StudentTFunction : BaseNode
	{
		internal StudentTFunction(ArgumentTypes.FunctionKind kind, FormulaNode x, FormulaNode degrees, FormulaNode tails)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, x, degrees, tails)
		{
		}

		internal override int FunctionId()
		{
			return 301;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(ComputeProbability(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return ComputeProbability(ref state, this.firstArgument.ReadDouble(ref state), this.secondArgument.ReadDouble(ref state), this.thirdArgument.ReadDouble(ref state));
		}

		private static double ComputeProbability(ref CalcEngine.EvalState state, double x, double degrees, double tails)
		{
			degrees = Math.Truncate(degrees);
			tails = Math.Truncate(tails);
			if (x >= 0.0 && degrees >= 1.0 && (tails == 1.0 || tails == 2.0))
				return state.ValidateNumber(BetaDistribution.StudentTailCdf(x, degrees, (int)tails));
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}

	/// <summary>
	/// MID(text, start_num, num_chars) and MIDB (ids 31 and 210): num_chars characters of the text
	/// from the 1-based start. A start below 1 or a negative count gives #VALUE!; a start past the
	/// end gives empty text. Like REPLACEB (MidFunction), MIDB counts characters.
	/// </summary>
	internal sealed class SubstringFunction : BaseNode
	{
		private readonly short functionCode;

		internal SubstringFunction(ArgumentTypes.FunctionKind kind, FormulaNode text, FormulaNode start, FormulaNode count, int functionCode)
			: base(kind, FunctionFlags.Text | FunctionFlags.flag_15, text, start, count)
		{
			this.functionCode = (short)functionCode;
		}

		internal override int FunctionId()
		{
			return this.functionCode;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			this.firstArgument.BindTo(ref state, writer);
			writer.WriteToBuffer(ref state);
			int start = this.secondArgument.ReadIndex(ref state);
			int count = this.thirdArgument.ReadIndex(ref state);
			Slice(ref state, ref writer.struct98_0, start, count);
		}

		/// <summary>
		/// The text is copied into the sink before it is cut, so a source slot that is reused for
		/// every cell of an array result keeps its whole text.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			ResultWriter source = state.get_Slots()[index];
			source.WriteToBuffer(ref state);
			int start = state.ToIntChecked(state.get_Slots()[index + 1].EvaluateDouble(ref state));
			int count = state.ToIntChecked(state.get_Slots()[index + 2].EvaluateDouble(ref state));
			if (!object.ReferenceEquals(sink, source))
				sink.method_47(ref source.struct98_0);
			Slice(ref state, ref sink.struct98_0, start, count);
		}

		internal override void Accept(CalcEngine engine)
		{
			this.EmitWithFlags(engine, FunctionFlags.Text | FunctionFlags.flag_15);
		}

		private static void Slice(ref CalcEngine.EvalState state, ref CharBuffer text, int start, int count)
		{
			if (start < 1 || count < 0)
			{
				state.set_Error(ValueError.Value);
				text.SetLength(0);
				return;
			}
			int length = text.Length();
			start--;
			if (start >= length)
			{
				text.SetLength(0);
				return;
			}
			if (count > length - start)
				count = length - start;
			if (start > 0)
				text.Remove(0, start);
			text.SetLength(count);
		}
	}

	/// <summary>
	/// FORECAST(x, known_y's, known_x's): the value at x of the least-squares line through the
	/// pairs of numbers in the two ranges. Both ranges must hold as many cells (else #N/A); pairs
	/// where either cell is not a number are left out; no pairs, or x values that are all equal,
	/// give #DIV/0!.
	/// </summary>
	internal sealed class ForecastFunction : BaseNode
	{
		internal ForecastFunction(ArgumentTypes.FunctionKind kind, FormulaNode x, FormulaNode knownY, FormulaNode knownX)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, x, knownY, knownX)
		{
		}

		internal override int FunctionId()
		{
			return 309;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			double x = this.firstArgument.ReadDouble(ref state);
			this.secondArgument.BindTo(ref state, writer);
			state.PushLevel();
			ResultWriter knownX = state.CurrentNode2();
			this.thirdArgument.BindTo(ref state, knownX);
			double result = Forecast(ref state, x, writer, knownX);
			state.PopLevel();
			writer.SetNumber(result);
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			double x = state.get_Slots()[index].EvaluateDouble(ref state);
			sink.SetNumber(Forecast(ref state, x, state.get_Slots()[index + 1], state.get_Slots()[index + 2]));
		}

		/// <summary>
		/// Only x is taken cell by cell from an array; the two ranges are whole arguments.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int index)
		{
			return index == 0;
		}

		private static double Forecast(ref CalcEngine.EvalState state, double x, ResultWriter knownY, ResultWriter knownX)
		{
			if (state.HasError())
				return 0.0;
			int yRows = 1;
			int yColumns = 1;
			knownY.GetMaxDimensions(ref yRows, ref yColumns);
			int xRows = 1;
			int xColumns = 1;
			knownX.GetMaxDimensions(ref xRows, ref xColumns);
			if (yRows * yColumns != xRows * xColumns)
			{
				state.set_Error(ValueError.NA);
				return 0.0;
			}
			state.PushTwoLevels();
			ResultWriter yValue = state.get_Slots()[state.get_SlotIndex() - 1];
			ResultWriter xValue = state.CurrentNode2();
			int count = 0;
			double sumY = 0.0;
			double sumX = 0.0;
			for (int pass = 0; pass < 2; pass++)
			{
				double meanY = sumY / count;
				double meanX = sumX / count;
				double products = 0.0;
				double squares = 0.0;
				for (int column = 0; column < yColumns; column++)
				{
					for (int row = 0; row < yRows; row++)
					{
						int position = column * yRows + row;
						knownY.VisitAt(ref state, row, column, yValue);
						knownX.VisitAt(ref state, position % xRows, position / xRows, xValue);
						if (yValue.GetKind() != ArgumentKind.Number2 || xValue.GetKind() != ArgumentKind.Number2)
							continue;
						if (pass == 0)
						{
							count++;
							sumY += yValue.NumericValue;
							sumX += xValue.NumericValue;
						}
						else
						{
							double deltaX = xValue.NumericValue - meanX;
							products += deltaX * (yValue.NumericValue - meanY);
							squares += deltaX * deltaX;
						}
					}
				}
				if (pass == 1)
				{
					state.PopTwoLevels();
					if (squares == 0.0)
					{
						state.set_Error(ValueError.Div0);
						return 0.0;
					}
					double slope = products / squares;
					return state.ValidateNumber(meanY + slope * (x - meanX));
				}
				if (count == 0)
					break;
			}
			state.PopTwoLevels();
			state.set_Error(ValueError.Div0);
			return 0.0;
		}
	}

	/// <summary>
	/// SYD(cost, salvage, life, per): sum-of-years'-digits depreciation for period per,
	/// (cost - salvage) * (life - per + 1) * 2 / (life * (life + 1)). A life or period of 0 or
	/// less, or a period past the life, gives #NUM!.
	/// </summary>
	internal sealed class SumOfYearsDepreciationFunction : FourArgFunctionBase
	{
		internal SumOfYearsDepreciationFunction(ArgumentTypes.FunctionKind kind, FormulaNode cost, FormulaNode salvage, FormulaNode life, FormulaNode period)
			: base(kind, FunctionFlags.Number | FunctionFlags.flag_15, cost, salvage, life, period)
		{
		}

		internal override int FunctionId()
		{
			return 143;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			writer.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			sink.SetNumber(ComputeDepreciation(ref state, state.get_Slots()[index].EvaluateDouble(ref state), state.get_Slots()[index + 1].EvaluateDouble(ref state), state.get_Slots()[index + 2].EvaluateDouble(ref state), state.get_Slots()[index + 3].EvaluateDouble(ref state)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return ComputeDepreciation(ref state, this.FirstArgument.ReadDouble(ref state), this.SecondArgument.ReadDouble(ref state), this.ThirdArgument.ReadDouble(ref state), this.FourthArgument.ReadDouble(ref state));
		}

		private static double ComputeDepreciation(ref CalcEngine.EvalState state, double cost, double salvage, double life, double period)
		{
			if (life > 0.0 && period > 0.0 && period <= life)
				return state.ValidateNumber((cost - salvage) * (life - period + 1.0) * 2.0 / (life * (life + 1.0)));
			state.set_Error(ValueError.Num);
			return 0.0;
		}
	}
}
