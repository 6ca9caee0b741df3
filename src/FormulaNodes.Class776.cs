internal partial class FormulaNodes
{
	/// <summary>
	/// The #REF! left of an area reference (an area error token): #REF! on every read path, like
	/// ErrorValueNode, but its token carries eight unused bytes.
	/// </summary>
	internal sealed class Class776 : LeafNode
	{
		internal Class776(FormulaNodes.ArgumentTypes.FunctionKind A_0)
			: base(A_0, FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Error)
		{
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
			// A node with no sheet has nothing to remap, so it is copied only when the visitor
			// asks for copies.
			if (!A_0.AlwaysCopy())
			{
				return this;
			}
			return A_0.Intern(new Class776(this.GetNodeType()));
		}

		internal override void Accept(CalcEngine A_0)
		{
			this.method_44(A_0, FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Error);
		}

		internal override void WriteFormulaText(ref CalcEngine.EvalState A_0, FormulaNodes.FormulaNode A_1, ref CharBuffer A_2)
		{
			FormulaNodes.FormulaNode.WritePrefix(A_1, ref A_2);
			A_2.Append(A_0.GetActiveCalculator().ErrorText(SpreadsheetGear.ValueError.Ref));
			base.method_60(ref A_0, ref A_2);
			FormulaNodes.FormulaNode.WriteSuffix(A_1, ref A_2);
		}

		internal override void WriteBytecode(ref CalcEngine.EvalState A_0)
		{
			A_0.struct52_1.WriteKind(this.GetNodeType());
			// The 4 is written after the kind in the same way in SheetErrorNode.Encode, so the
			// two encodings stay in one shape.
			A_0.struct52_1.WriteZeros(8);
		}
	}
}
