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

		/// <summary>
		/// An array formula is evaluated as an array, with the state's array flags set (references
		/// are taken element by element): its cells take their elements of the result
		/// (ResultWriter.Evaluate picks the element at the cell's place in the range).
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			bool wasRecursive = state.get_IsRecursive();
			bool wasIterating = state.get_IsIterating();
			state.SetFlags();
			this.formula.Emit(ref state, result);
			if (!wasRecursive)
				state.ResetFlags();
			state.set_IsIterating(wasIterating);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			this.formula.Emit(ref state, result);
		}

		/// <summary>
		/// A cell of the range: the formula's relative references are taken from the top-left
		/// cell of the range, and the cell gets the element at its place in the range
		/// (ParseDepth and ColumnCursor, which EvalState.ResolveCell reads).
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			int rowSeed = state.get_RowSeed();
			int columnSeed = state.get_ColumnSeed();
			int depth = state.ParseDepth;
			int columnCursor = state.ColumnCursor;
			bool wasRecursive = state.get_IsRecursive();
			bool wasIterating = state.get_IsIterating();
			state.ParseDepth = state.RowBase() - this.range.Top();
			state.ColumnCursor = state.CurrentRow() - this.range.FirstColumn();
			state.set_RowSeed(this.range.Top());
			state.set_ColumnSeed(this.range.FirstColumn());
			// The flags stay set while the element is picked, so a reference result gives #N/A
			// past its end (ResultWriter.ResolveRange).
			state.SetFlags();
			base.ReadCoordinate(ref state, ref slot);
			if (!wasRecursive)
				state.ResetFlags();
			state.set_IsIterating(wasIterating);
			state.set_RowSeed(rowSeed);
			state.set_ColumnSeed(columnSeed);
			state.ParseDepth = depth;
			state.ColumnCursor = columnCursor;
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

		/// <summary>
		/// Every cell of the range shows the formula as the top-left cell holds it.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
		{
			int rowSeed = state.get_RowSeed();
			int columnSeed = state.get_ColumnSeed();
			state.set_RowSeed(this.range.Top());
			state.set_ColumnSeed(this.range.FirstColumn());
			this.formula.WriteFormulaText(ref state, parent, ref buffer);
			state.set_RowSeed(rowSeed);
			state.set_ColumnSeed(columnSeed);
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
