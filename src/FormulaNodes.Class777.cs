internal partial class FormulaNodes
{
	/// <summary>
	/// The #REF! left of an area reference to another sheet (a 3-D area error token): like
	/// SheetErrorNode it remembers the sheet reference, but its token carries eight unused bytes
	/// after it.
	/// </summary>
	internal sealed class Class777 : LeafNode
	{
		private FormulaNodes.ArrayFormulaBlock sheet;

		internal override bool MatchesNode(FormulaNodes.FormulaNode A_0)
		{
			// The cast assumes the base check has already confirmed A_0 is of the same node
			// type.
			return base.MatchesNode(A_0) && this.sheet == ((FormulaNodes.Class777)A_0).sheet;
		}

		public override int GetHashCode()
		{
			return Hashing.Mix2(base.GetHashCode(), this.sheet.GetBaseHashCode());
		}

		internal Class777(FormulaNodes.ArgumentTypes.FunctionKind A_0, FormulaNodes.ArrayFormulaBlock A_1)
			: base(A_0, FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Error)
		{
			this.sheet = A_1;
		}

		internal override void AddRef()
		{
			// Only the first reference calls sheet.method_17. Unregister calls method_21 only
			// after the count returns to 0, so the two calls stay paired once per life of the
			// node.
			if (this.GetUseCount() == 0u)
			{
				this.sheet.method_17();
			}
			base.AddRef();
		}

		internal override void BindTo(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
		{
			A_1.method_42(ref A_0, SpreadsheetGear.ValueError.Ref);
		}

		internal override void Emit(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
		{
			A_1.method_42(ref A_0, SpreadsheetGear.ValueError.Ref);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			A_1.SetError(A_0.Book, SpreadsheetGear.ValueError.Ref);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			A_0.set_Error(SpreadsheetGear.ValueError.Ref);
			return 0.0;
		}

		internal override void StoreNumber(ref CalcEngine.EvalState A_0)
		{
			A_0.set_Error(SpreadsheetGear.ValueError.Ref);
		}

		internal override void EvaluateText(ref CalcEngine.EvalState A_0, ref CharBuffer A_1)
		{
			A_0.set_Error(SpreadsheetGear.ValueError.Ref);
			A_1.SetLength(0);
		}

		internal override FormulaNode CloneWith(NodeVisitor A_0)
		{
			ArrayFormulaBlock target = A_0.MapSheet(this.sheet);
			// Even without a forced copy, a new node is built when the visitor maps the sheet
			// to a different one.
			if (!A_0.AlwaysCopy() && target == this.sheet)
			{
				return this;
			}
			return A_0.Intern(new Class777(this.GetNodeType(), target));
		}

		internal override FormulaNodes.ArrayFormulaBlock GetSheet()
		{
			return this.sheet;
		}

		internal override void Accept(CalcEngine A_0)
		{
			this.method_44(A_0, FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Error);
		}

		internal override void vmethod_49(CalcEngine A_0)
		{
			// The base runs first so that the use count is already lowered when it is tested.
			base.vmethod_49(A_0);
			if (this.GetUseCount() == 0u)
			{
				this.sheet.Drop();
			}
		}

		internal override void WriteFormulaText(ref CalcEngine.EvalState A_0, FormulaNodes.FormulaNode A_1, ref CharBuffer A_2)
		{
			FormulaNodes.FormulaNode.WritePrefix(A_1, ref A_2);
			// The #REF! text is written only when method_42 returns true after writing the
			// sheet part.
			if (this.sheet.method_42(ref A_0, ref A_2))
			{
				A_2.Append(A_0.GetActiveCalculator().ErrorText(SpreadsheetGear.ValueError.Ref));
			}
			base.method_60(ref A_0, ref A_2);
			FormulaNodes.FormulaNode.WriteSuffix(A_1, ref A_2);
		}

		internal override void WriteBytecode(ref CalcEngine.EvalState A_0)
		{
			A_0.struct52_1.WriteKind(this.GetNodeType());
			A_0.struct52_1.method_4(this.sheet);
			A_0.struct52_1.WriteZeros(8);
		}
	}
}
