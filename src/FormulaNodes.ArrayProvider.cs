internal partial class FormulaNodes
{
	/// <summary>
	/// The root of an array formula: the formula and the range of its sheet that it fills.
	/// Evaluating it evaluates the formula; its text and tokens are the formula's own.
	/// </summary>
	internal sealed class ArrayProvider : FormulaNodes.FormulaNode
	{
		private readonly Worksheet2 sheet;

		private readonly CellRange range;

		private readonly FormulaNode formula;

		internal ArrayProvider(Worksheet2 sheet, CellRange range, FormulaNode formula) : base(ArgumentTypes.FunctionKind.Expression, formula.GetFlags(), 1)
		{
			this.sheet = sheet;
			this.range = range;
			this.formula = formula;
		}

		internal override bool MatchesNode(FormulaNode other)
		{
			ArrayProvider provider = (ArrayProvider)other;
			return object.ReferenceEquals(this.formula, provider.formula) && this.sheet == provider.sheet && this.range.Top() == provider.range.Top() && this.range.FirstColumn() == provider.range.FirstColumn() && this.range.Bottom() == provider.range.Bottom() && this.range.LastColumn() == provider.range.LastColumn();
		}

		public override int GetHashCode()
		{
			return Hashing.Mix5(this.formula.GetBaseHashCode(), this.range.Top(), this.range.FirstColumn(), this.range.Bottom(), this.range.LastColumn());
		}

		internal override FormulaNode GetChild(int index)
		{
			return this.formula;
		}

		/// <summary>
		/// The range the array formula fills.
		/// </summary>
		internal override CellRange GetBounds()
		{
			return this.range;
		}

		internal override bool IsRange()
		{
			return true;
		}

		internal override bool IsMultiCell()
		{
			return !this.range.IsSingleCell();
		}

		/// <summary>
		/// True for an array formula of a single cell.
		/// </summary>
		internal bool method_64()
		{
			return this.range.IsSingleCell();
		}

		/// <summary>
		/// True when the formula is volatile, so its array results are not kept between
		/// evaluations.
		/// </summary>
		internal bool IsDynamic()
		{
			return this.formula.IsVolatile();
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			this.formula.BindTo(ref state, result);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			this.formula.Emit(ref state, result);
		}

		internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, EvalMode mode)
		{
			return this.formula.Resolve(ref state, index, mode);
		}

		internal override void Accept(CalcEngine engine)
		{
			this.formula.Accept(engine);
			this.method_44(engine, this.formula.GetFlags());
		}

		/// <summary>
		/// The formula is rewritten and the range moved by the visitor; the same node comes back
		/// when neither changed and the visitor does not copy every node.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode copy = this.formula.CloneWith(visitor);
			CellRange moved = this.range;
			bool rangeMoved = visitor.MoveRange(this.sheet, ref moved);
			if (object.ReferenceEquals(copy, this.formula) && !rangeMoved && !visitor.AlwaysCopy())
			{
				return this;
			}
			return visitor.Intern(new ArrayProvider(this.sheet, moved, copy));
		}

		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
		{
			this.formula.WriteFormulaText(ref state, parent, ref buffer);
		}

		/// <summary>
		/// Would finish an array formula after an inverted end marker (BooleanNode) in a final
		/// pass. Nothing makes inverted markers (EvalState.CloneTopArgument has no caller), so
		/// this is never reached; what it should do is not known.
		/// </summary>
		internal static void CompleteFinal(ref CalcEngine.EvalState state)
		{
			throw new System.NotSupportedException("Array completion after an inverted end marker.");
		}

		/// <summary>As CompleteFinal, outside a final pass.</summary>
		internal static void CompletePartial(ref CalcEngine.EvalState state)
		{
			throw new System.NotSupportedException("Array completion after an inverted end marker.");
		}

		/// <summary>
		/// The tokens are the formula's own, as the array formula record holds them.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			this.formula.WriteBytecode(ref state);
		}
	}
}
