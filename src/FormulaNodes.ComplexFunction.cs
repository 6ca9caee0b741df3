using SpreadsheetGear;

internal partial class FormulaNodes
{
	/// <summary>
	/// COMPLEX(real part, imaginary part, [suffix]): the complex number as text; the suffix is
	/// "i" (the default, also for empty text) or "j", anything else is #VALUE!.
	/// </summary>
	internal sealed class ComplexFunction : ArgumentCheckedFunctionBase
	{
		internal ComplexFunction(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode parent) : base(engine, kind, FunctionFlags.Text | FunctionFlags.flag_15, args, parent)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter writer)
		{
			if (CheckCountRange(ref state, 2, 3))
			{
				Complex value = Load(ref state);
				writer.method_40();
				if (!state.HasError())
				{
					value.Format(ref state, ref writer.struct98_0);
				}
			}
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, ResultSink sink)
		{
			if (CheckCountRange(ref state, 2, 3))
			{
				double real = EvaluateNumber(ref state, state.Slots[index]);
				double imaginary = EvaluateNumber(ref state, state.Slots[index + 1]);
				// The suffix slot is read only when a third argument exists.
				Complex.UnitFlags unit = (ArgumentCount() == 3) ? ReadUnit(ref state, state.Slots[index + 2]) : Complex.UnitFlags.None;
				Complex value = new Complex(real, imaginary, unit);
				sink.method_40();
				if (!state.HasError())
				{
					value.Format(ref state, ref sink.struct98_0);
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (CheckCountRange(ref state, 2, 3))
			{
				Complex value = Load(ref state);
				// The text is formatted into a pushed level's writer. PopLevel below runs on both
				// branches, so the level never outlives this call.
				state.PushLevel();
				ResultWriter writer = state.CurrentNode2();
				writer.method_40();
				if (!state.HasError())
				{
					value.Format(ref state, ref writer.struct98_0);
				}
				if (!state.HasError())
				{
					state.WriteCellResult(ref slot, ref writer.struct98_0);
				}
				else
				{
					state.WriteResult(ref slot);
				}
				state.PopLevel();
				return;
			}
			// A wrong count writes the error recorded on the state into the slot.
			state.WriteResult(ref slot);
		}

		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			if (CheckCountRange(ref state, 2, 3))
			{
				Complex value = Load(ref state);
				if (!state.HasError())
				{
					value.Format(ref state, ref buffer);
				}
			}
		}

		private Complex Load(ref CalcEngine.EvalState state)
		{
			double real = EvaluateValue(ref state, arguments[0]);
			double imaginary = EvaluateValue(ref state, arguments[1]);
			// With only two arguments the unit stays None, unlike an empty third argument, which
			// gives I.
			Complex.UnitFlags unit = Complex.UnitFlags.None;
			if (ArgumentCount() == 3)
			{
				// The suffix is evaluated in its own level, and ReadUnit reads it before PopLevel
				// releases that level.
				state.PushLevel();
				ResultWriter suffix = state.CurrentNode2();
				arguments[2].BindTo(ref state, suffix);
				unit = ReadUnit(ref state, suffix);
				state.PopLevel();
			}
			return new Complex(real, imaginary, unit);
		}

		/// <summary>The unit that suffix names: "i" or empty gives I, "j" gives J.</summary>
		private static Complex.UnitFlags ReadUnit(ref CalcEngine.EvalState state, ResultWriter suffix)
		{
			suffix.ApplyValueLite(ref state);
			switch (suffix.GetKind())
			{
			// An empty argument counts as the default suffix "i".
			case ArgumentKind.Empty2:
				return Complex.UnitFlags.I;
			case ArgumentKind.Name2:
			{
				CharBuffer text = suffix.GetText();
				// The test is case-sensitive, so "I", "J" or "ii" fall through to #VALUE!.
				if (text.Length() == 0 || (text.Length() == 1 && text.CharAt(0) == 'i'))
				{
					return Complex.UnitFlags.I;
				}
				if (text.Length() == 1 && text.CharAt(0) == 'j')
				{
					return Complex.UnitFlags.J;
				}
				break;
			}
			// An error in the suffix is passed on as it is, not turned into #VALUE!.
			case ArgumentKind.ErrorValue:
				state.set_Error(suffix.method_0());
				return Complex.UnitFlags.None;
			}
			state.set_Error(ValueError.Value);
			return Complex.UnitFlags.None;
		}
	}
}
