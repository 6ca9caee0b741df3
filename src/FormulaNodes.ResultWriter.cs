/*
 * Defines formula tree nodes for unary minus, unary plus and the list-separator union operator,
 * plus part of ResultWriter, which holds one evaluated argument. An argument can be a scalar, a
 * sheet area, one of two vector or two matrix slots, or an area list. The nodes evaluate by
 * binding operands into ResultWriter slots and combining them, pushing and popping evaluation
 * levels on the shared EvalState around the second operand. ResultWriter's comparison methods
 * order scalar kinds as number, then text, then boolean, then error, with Empty ranked through
 * dedicated sign and order helpers. ArrayState puts a source cell's run state into a target cell
 * and later restores the target's saved state, so Acquire and Restore must be called in pairs.
 */
using System;
using System.Diagnostics;

internal partial class FormulaNodes
{
	internal sealed partial class CellRangeNode : FormulaNode
	{
		/// <summary>
		/// Lives between Acquire and Restore. While acquired, the target cell carries a one-cell
		/// copy taken against the source cell, and the target's previous run state is held in
		/// filter. Nothing happens when source and target are the same position.
		/// </summary>
		internal struct ArrayState
		{
			Worksheet2 sheet;
			CellPosition source;
			CellPosition target;
			/// <summary>
			/// The target row's run state as it was before Acquire. Restore writes it back, then
			/// clears it.
			/// </summary>
			RunStore.RunFilter filter;
			/// <summary>
			/// The formula block the target cell was removed from during Acquire. It is set only
			/// when the target run was of Formula kind, and Restore appends the cell back to it.
			/// </summary>
			BlockNode block;

			/// <summary>
			/// Calls Acquire immediately, so building this struct already changes the sheet. Pair
			/// it with method_1 or Suspend to put the target back.
			/// </summary>
			internal ArrayState(Worksheet2 sheet, CellPosition source, CellPosition target)
			{
				this.sheet = sheet;
				this.source = source;
				this.target = target;
				this.filter = default(RunStore.RunFilter);
				this.block = null;
				Acquire();
			}

			internal bool method_0(Worksheet2 sheet, int row, int column)
			{
				// The sheet is compared by reference, and only the target position counts. The
				// source is ignored.
				return this.sheet == sheet && this.target.Row() == row && this.target.Column() == column;
			}

			internal void method_1()
			{
				// Setting sheet to null after Restore makes later calls to method_1, Suspend and
				// Resume no-ops, so calling this twice restores only once.
				if (this.sheet != null)
				{
					Restore();
					this.sheet = null;
				}
			}

			internal bool method_2()
			{
				// True only between an Acquire that found a Formula-kind run at the target and the
				// next Restore, which clears the filter.
				return this.filter.Kind == RunStore.RunKind.Formula;
			}

			internal void Acquire()
			{
				// Compares row and column separately. A cell copied onto itself would need no
				// save, so the whole step is skipped.
				if (this.source.Row() != this.target.Row() || this.source.Column() != this.target.Column())
				{
					RunStore store = this.sheet.GetColumnRuns(this.target.Column());
					// Fills the filter with the target row's run state. Restore later hands this
					// same filter back to SetCell, so it must not be cleared or overwritten
					// between Acquire and Restore.
					store.IsFlagged(ref this.filter, this.target.Row());
					if (this.filter.Kind == RunStore.RunKind.Formula)
					{
						// The slot's node index selects the target's bounds entry and its formula
						// block. The block is normalized first when method_65 reports it needs it.
						// Removing the target's cell info keeps the block from listing the cell
						// while its content is replaced.
						int index = this.filter.Slot.GetNodeIndex();
						RunStore.RunBounds[] bounds = this.sheet.method_69();
						this.block = bounds[index].method_35();
						if (bounds[index].method_65())
							this.block.Normalize(false);
						this.block.RemoveItem(store.GetCellInfo(this.target.Row()));
					}
					// A single-cell copy (1 by 1) between the source row in the source column's
					// runs and the target row in the target column's runs. It runs only after the
					// target's old state has been saved in filter.
					store.CopyRangeTo(this.sheet.GetColumnRuns(this.source.Column()), this.source.Row(), this.target.Row(), 1, 1, true, false, null, false, false, true);
				}
			}

			internal void Restore()
			{
				if (this.source.Row() != this.target.Row() || this.source.Column() != this.target.Column())
				{
					RunStore store = this.sheet.GetColumnRuns(this.target.Column());
					// Puts the saved filter back at the target row. This has to happen before
					// GetCellInfo below, so the cursor sees the restored cell rather than the
					// copied one.
					store.SetCell(this.target.Row(), ref this.filter, true, false, false);
					if (this.filter.Kind == RunStore.RunKind.Formula)
					{
						// Only for a Formula-kind target: the cell removed from the block in
						// Acquire is appended again, undoing the removal step by step.
						this.sheet.SetRowHidden(this.target.Column());
						RunStore.RangeCursor cursor = store.GetCellInfo(this.target.Row());
						this.block.Append(cursor.method_40(), false);
					}
				}
				// The filter is cleared on every path, including source equal to target, so a
				// later method_2 returns false until the next Acquire.
				this.filter.Clear();
			}

			internal void Suspend()
			{
				// Unlike method_1, sheet is kept, so a later Resume can acquire again.
				if (this.sheet != null)
					Restore();
			}

			internal void Resume()
			{
				if (this.sheet != null)
				{
					// If the sheet was disposed while suspended, the state is dropped instead of
					// acquired. From then on every call is a no-op.
					if (this.sheet.IsDisposed())
					{
						this.sheet = null;
						return;
					}
					Acquire();
				}
			}
		}
	}

	/// <summary>
	/// Base for one-operand operators. The base constructor gets arity 1 and the operand's flags,
	/// and the single child is exposed through GetChild and SetChild.
	/// </summary>
	internal abstract class PrefixOperatorNode : FormulaNode
	{
		protected FormulaNode operand;

		protected abstract string GetSymbol(ref CalcEngine.EvalState state);

		internal override bool MatchesNode(FormulaNode node)
		{
			// The cast throws if node is not a PrefixOperatorNode. Operands are compared by
			// reference, which is why CloneWith results pass through visitor.Intern.
			PrefixOperatorNode other = (PrefixOperatorNode) node;
			return this.operand == other.operand;
		}

		public override int GetHashCode()
		{
			// Built from the node type and the operand's hash. Two nodes that match by operand
			// reference therefore hash alike when their node types are equal.
			return Hashing.Mix2((int) GetNodeType(), this.operand.GetBaseHashCode());
		}

		internal PrefixOperatorNode(ArgumentTypes.FunctionKind kind, FunctionFlags flags, FormulaNode operand):
			base(kind, flags, operand.GetFlags(), 1)
		{
			this.operand = operand;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal override FormulaNode GetChild(int index)
		{
			// Any index returns the operand, since there is only one child.
			return this.operand;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal override void SetChild(int index, FormulaNode node)
		{
			this.operand = node;
		}

		internal override EvalResult Resolve(ref CalcEngine.EvalState state, int index, EvalMode mode)
		{
			return this.operand.Resolve(ref state, index, mode);
		}

		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
		{
			// The parent's prefix and suffix wrap only the operator symbol. The operand is then
			// written with a null parent, so for an operand A1 the text becomes "-A1".
			FormulaNode.WritePrefix(parent, ref buffer);
			buffer.Append(GetSymbol(ref state));
			FormulaNode.WriteSuffix(parent, ref buffer);
			this.operand.WriteFormulaText(ref state,  null, ref buffer);
		}

		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			// Postfix order: the operand's code comes first and the operator kind after it, so a
			// stack machine has the operand value ready when it reaches the operator.
			this.operand.WriteBytecode(ref state);
			state.serializer.WriteKind(GetNodeType());
		}

		internal override void Compile(ref CalcEngine.EvalState state, CodeSink sink)
		{
			this.operand.WriteBytecode(ref state);
			// Same postfix order as WriteBytecode, with the sink's attribute written between the
			// operand and the operator kind.
			sink.WriteAttribute(ref state);
			state.serializer.WriteKind(GetNodeType());
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			EvaluateSingle(ref state, result, this.operand);
		}

		internal override void Visit(ref CalcEngine.EvalState state)
		{
			// The node pushes itself as an argument before its operand is visited. UnaryPlusNode
			// overrides this and skips the push.
			state.PushArgument(this);
			this.operand.Visit(ref state);
		}
	}

	internal sealed class NegateNode : FormulaNodes.PrefixOperatorNode
	{
		internal NegateNode(FormulaNode operand):
			base(ArgumentTypes.FunctionKind.UnaryMinus, FunctionFlags.Number | FunctionFlags.flag_15, operand)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// A zero operand gives method_56 rather than the number minus zero, so negating 0 never
			// yields a negative zero.
			double d = this.operand.ReadDouble(ref state);
			if (d != 0)
				result.SetNumber(-d);
			else
				result.method_56();
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			// Same zero rule as BindTo, but the value comes from an already evaluated argument,
			// not from reading the operand.
			double d = argument.EvaluateDouble(ref state);
			if (d != 0)
				sink.SetNumber(-d);
			else
				sink.method_56();
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			// Hands the negated operand value straight to the slot, without the zero check used by
			// the other paths.
			slot.StoreNumberValue(ref state, -this.operand.ReadDouble(ref state));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			double result = this.operand.ReadDouble(ref state);
			// A zero operand returns a literal 0, so an operand of -0.0 gives 0 rather than a
			// signed result.
			if (result != 0.0)
				return -result;
			return 0;
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			double d = this.operand.ReadDouble(ref state);
			// Nothing is pushed for a zero operand. Callers must not expect a stack entry in that
			// case.
			if (d != 0)
				state.valueStack.Push(-d);
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			// When the visitor leaves the operand unchanged, the same node is reused. Otherwise a
			// new node is built around the new operand and interned.
			FormulaNode result = this.operand.CloneWith(visitor);
			if (result == this.operand)
				return this;
			return visitor.Intern(new NegateNode(result));
		}

		internal override void Accept(CalcEngine engine)
		{
			AcceptOperand(engine, FunctionFlags.Number | FunctionFlags.flag_15, this.operand);
		}

		protected override string GetSymbol(ref CalcEngine.EvalState state)
		{
			return "-";
		}
	}

	/// <summary>
	/// The list-separator operator that joins two references into one. Both operands are bound
	/// separately and then merged into the caller's result writer.
	/// </summary>
	internal sealed class BinaryOperatorNode : FormulaNodes.BinaryNode
	{
		internal BinaryOperatorNode(ArgumentTypes.FunctionKind kind, FormulaNode first, FormulaNode second):
			base(kind, ArgumentTypes.FunctionKind.Union, FunctionFlags.flag_4 | FunctionFlags.flag_12 | FunctionFlags.flag_15, first, second)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			First.BindTo(ref state, result);
			// PushLevel must come before CurrentNode2, so the second operand gets its own writer
			// at the new level instead of overwriting result. PopLevel runs only after the merge
			// has read it.
			state.PushLevel();
			ResultWriter second = state.CurrentNode2();
			Second.BindTo(ref state, second);
			result.MergeWith(ref state, second);
			state.PopLevel();
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// Same level discipline as BindTo, but the operands emit instead of binding.
			First.Emit(ref state, result);
			state.PushLevel();
			ResultWriter second = state.CurrentNode2();
			Second.Emit(ref state, second);
			result.MergeWith(ref state, second);
			state.PopLevel();
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			// Used when both operands have already been evaluated. After PopLevel, the second
			// operand's value sits in the slot one above the current index, and it is merged into
			// the current writer.
			state.PopArgument();
			state.PopLevel();
			state.CurrentNode2().MergeWith(ref state, state.get_Slots()[state.get_SlotIndex() + 1]);
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode newLeft = First;
			FormulaNode newRight = Second;
			// VisitOperands updates both operands by ref. A false result means neither changed, so
			// this node is reused.
			if (!visitor.VisitOperands(ref newLeft, ref newRight))
				return this;
			return visitor.Intern(new BinaryOperatorNode(GetNodeType(), newLeft, newRight));
		}

		internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, EvalMode mode)
		{
			// The base result is discarded. The frame is reset and None is returned whatever the
			// operands resolved to.
			base.Resolve(ref state, index, mode);
			state.ResetFrame();
			return FormulaNode.EvalResult.None;
		}

		internal override void Accept(CalcEngine engine)
		{
			AcceptOperands(engine, FunctionFlags.flag_4 | FunctionFlags.flag_12 | FunctionFlags.flag_15, First, Second);
		}

		protected override string OperatorText(ref CalcEngine.EvalState state)
		{
			// The operator text is the active calculator's list separator, so the written formula
			// follows that calculator's setting.
			return state.GetActiveCalculator().ListSeparator().ToString();
		}
	}

	internal sealed class UnaryPlusNode : FormulaNodes.PrefixOperatorNode
	{
		/// <summary>
		/// The node takes its operand's flags rather than fixed ones, and Accept refreshes them.
		/// </summary>
		internal UnaryPlusNode(FormulaNode operand):
			base(ArgumentTypes.FunctionKind.UnaryPlus, operand.GetFlags(), operand)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			this.operand.BindTo(ref state, result);
			// After binding, the result is converted in place by ApplyValueTo, so the node yields
			// a value where the operand might yield a reference.
			result.ApplyValueTo(ref state);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			// Empty produces method_39 on the sink. When the argument and the sink are one object,
			// the value is converted in place. Otherwise it is handed to the sink.
			if (argument.GetKind() != ArgumentKind.Empty2)
			{
				if (argument != sink)
					argument.Accept(ref state, sink);
				else
					argument.ApplyValueTo(ref state);
			}
			else
				sink.method_39();
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			this.operand.ReadCoordinate(ref state, ref slot);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.operand.ReadDouble(ref state);
		}

		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			this.operand.EvaluateText(ref state, ref buffer);
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode result = this.operand.CloneWith(visitor);
			// Unlike NegateNode, a visitor that reports AlwaysCopy gets a new node even when the
			// operand did not change.
			if (!visitor.AlwaysCopy() && result == this.operand)
				return this;
			return visitor.Intern(new UnaryPlusNode(result));
		}

		internal override void Accept(CalcEngine engine)
		{
			this.operand.Accept(engine);
			// The operand's flags can change while it is accepted, so they are copied again
			// afterwards to keep this node in step.
			this.flags = this.operand.GetFlags();
		}

		internal override void Visit(ref CalcEngine.EvalState state)
		{
			// Does not push itself as an argument, unlike the base Visit, so only the operand is
			// seen.
			this.operand.Visit(ref state);
		}

		protected override string GetSymbol(ref CalcEngine.EvalState state)
		{
			return "+";
		}
	}

	internal partial class ResultWriter : ResultSink
	{
		/// <summary>
		/// Column bounds of a SheetArea value. GetRowCount derives its count from ColStart and
		/// ColEnd.
		/// </summary>
		internal short Column;
		internal short ColStart;
		internal short ColEnd;

		internal bool isCached;

		/// <summary>
		/// Row bounds of a SheetArea value. GetWidth derives its count from FirstRow and EndRow.
		/// </summary>
		internal int Row;
		internal int FirstRow;
		internal int EndRow;

		internal byte Flags;

		/// <summary>
		/// Cells backs CellRangeRef, NameValue backs NameRangeRef, CellRange backs CellRef and
		/// NameRangeValue backs NameRef, as the getters and setters show.
		/// </summary>
		ArrayResult Cells;
		Matrix2 NameValue;

		ArrayResult CellRange;
		Matrix2 NameRangeValue;

		int areaIndex;
		internal int AreaCount;

		/// <summary>
		/// An area list read by GetMaxDimensions at index AreaCount for ArrayArea values.
		/// </summary>
		CellRange[] struct96_0;

		ArrayFormulaBlock ReferenceSource;
		WorksheetBase sheet;

		bool IsDirty;

		internal ResultWriter():
			base(false)
		{
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal WorksheetBase GetOwner()
		{
			return sheet;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetRowCount()
		{
			// Inclusive span, so ColStart 2 and ColEnd 4 give 3.
			return this.ColEnd - this.ColStart + 1;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsRangeKind()
		{
			switch (this.GetKind())
			{
				case ArgumentKind.SheetArea:
				case ArgumentKind.CellRef:
				case ArgumentKind.CellRangeRef:
				case ArgumentKind.NameRef:
				case ArgumentKind.NameRangeRef:
					return true;
				default:
					return false;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ArrayResult GetFirstVector()
		{
			return Cells;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetFirstVector(ArrayResult value)
		{
			this.Cells = value;
			// Setting the value also switches the kind to CellRangeRef, so a later GetKind
			// reflects the new vector. The other setters switch kinds the same way.
			this.method_18(ArgumentKind.CellRangeRef);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal Matrix2 GetFirstMatrix()
		{
			return NameValue;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetFirstMatrix(Matrix2 value)
		{
			this.NameValue = value;
			this.method_18(ArgumentKind.NameRangeRef);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool HasMultipleCells()
		{
			switch (this.GetKind())
			{
				case ArgumentKind.SheetArea:
					return this.EndRow > this.FirstRow || this.ColEnd > this.ColStart;
				case ArgumentKind.CellRef:
					return this.CellRange.Rows() > 1 || this.CellRange.Columns() > 1;
				case ArgumentKind.CellRangeRef:
					return this.Cells.Rows() > 1 || this.Cells.Columns() > 1;
				case ArgumentKind.NameRef:
					return this.NameRangeValue.Rows > 1 || this.NameRangeValue.Columns > 1;
				case ArgumentKind.NameRangeRef:
					return this.NameValue.Rows > 1 || this.NameValue.Columns > 1;
				default:
					return false;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsVectorValued()
		{
			return GetKind() == ArgumentKind.CellRef || GetKind() == ArgumentKind.CellRangeRef;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsArrayKind()
		{
			return IsErrorCodeAtLeast11(GetKind());
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsFirstVector()
		{
			return GetKind() == ArgumentKind.CellRangeRef;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsFirstMatrix()
		{
			return GetKind() == ArgumentKind.NameRangeRef;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsMatrixKind()
		{
			return GetKind() == ArgumentKind.NameRef || GetKind() == ArgumentKind.NameRangeRef;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsSecondVector()
		{
			return GetKind() == ArgumentKind.CellRef;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsSecondMatrix()
		{
			return GetKind() == ArgumentKind.NameRef;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsScalarKind()
		{
			switch (this.GetKind())
			{
				case ArgumentKind.SheetCell:
				case ArgumentKind.Union2:
				case ArgumentKind.SheetArea:
				case ArgumentKind.Reference:
				case ArgumentKind.Array2:
					return true;
				default:
					return false;
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsSpanKind()
		{
			return this.GetKind() == ArgumentKind.Array2;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsBlockKind()
		{
			return this.GetKind() == ArgumentKind.ArrayArea;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ArrayResult GetSecondVector()
		{
			return CellRange;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void SetSecondVector(ArrayResult value)
		{
			this.CellRange = value;
			this.method_18(ArgumentKind.CellRef);
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal Matrix2 GetSecondMatrix()
		{
			return NameRangeValue;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetCount()
		{
			switch (this.GetKind())
			{
				// A SheetArea always counts as one area. Array2 and ArrayArea report AreaCount,
				// and every other kind reports zero.
				case ArgumentKind.SheetArea:
					return 1;
				case ArgumentKind.Array2:
				case ArgumentKind.ArrayArea:
					return this.AreaCount;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Cuts the value down to its first row. CellRangeRef and NameRangeRef also switch kind:
		/// the first row goes into the CellRef or NameRef slot, and the original Cells or NameValue
		/// is left untouched. Other kinds are not changed.
		/// </summary>
		internal void Normalize()
		{
			switch (this.GetKind())
			{
				case ArgumentKind.SheetArea:
				{
					this.Row = this.EndRow = this.FirstRow;
					break;
				}
				case ArgumentKind.CellRef:
				{
					CellRange.CompactRange(0, 0, 1, CellRange.Columns());
					break;
				}
				case ArgumentKind.CellRangeRef:
				{
					int columns = Cells.Columns();
					// The existing CellRange is resized and reused when present, and allocated
					// only the first time.
					if (CellRange != null)
						CellRange.Resize(1, columns);
					else
						CellRange = new ArrayResult(1, columns);
					CellRange.CopyBlock(Cells, 0, 0, 1, columns);
					this.method_18(ArgumentKind.CellRef);
					break;
				}
				case ArgumentKind.NameRef:
				{
					this.NameRangeValue.SetWindow(0, 0, 1, this.NameRangeValue.Columns);
					break;
				}
				case ArgumentKind.NameRangeRef:
				{
					int columns = NameValue.Columns;
					if (NameRangeValue != null)
						NameRangeValue.Allocate(1, columns);
					else
						NameRangeValue = new Matrix2(1, columns);
					// NameRangeValue is given a one-row window that it shares with NameValue
					// starting at row 0.
					NameRangeValue.ShareWindowWith(NameValue, 0, 0, 1, columns);
					this.method_18(ArgumentKind.NameRef);
					break;
				}
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetWidth()
		{
			// Inclusive row span, so FirstRow 5 and EndRow 9 give 5.
			return this.EndRow - this.FirstRow + 1;
		}

		/// <summary>
		/// Because of the Conditional attribute, calls to this method are removed at compile time
		/// unless the symbol NEVER is defined.
		/// </summary>
		[Conditional("NEVER")]
		internal void TraceState(ref CalcEngine.EvalState state)
		{
		}

		/// <summary>
		/// Raises maxRows and maxColumns to this value's size if it is larger. For example, a
		/// maximum of (2, 5) with a 3 by 1 range becomes (3, 5). Scalar and other kinds return with
		/// both left unchanged.
		/// </summary>
		internal void GetMaxDimensions(ref int maxRows, ref int maxColumns)
		{
			int rows;
			int columns;
			switch (this.GetKind())
			{
				case ArgumentKind.SheetArea:
				{
					rows = this.EndRow - this.FirstRow + 1;
					columns = this.ColEnd - this.ColStart + 1;
					break;
				}
				case ArgumentKind.CellRef:
				{
					rows = this.CellRange.Rows();
					columns = this.CellRange.Columns();
					break;
				}
				case ArgumentKind.CellRangeRef:
				{
					rows = this.Cells.Rows();
					columns = this.Cells.Columns();
					break;
				}
				case ArgumentKind.NameRef:
				{
					rows = this.NameRangeValue.Rows;
					columns = this.NameRangeValue.Columns;
					break;
				}
				case ArgumentKind.NameRangeRef:
				{
					rows = this.NameValue.Rows;
					columns = this.NameValue.Columns;
					break;
				}
				case ArgumentKind.ArrayArea:
				{
					rows = this.struct96_0[this.AreaCount].RowCount();
					columns = this.struct96_0[this.AreaCount].ColumnCount();
					break;
				}
				default:
					return;
			}
			if (rows > maxRows)
				maxRows = rows;
			if (columns > maxColumns)
				maxColumns = columns;
		}

		internal void CheckFiniteValues(ref CalcEngine.EvalState state)
		{
			// Walks NameRangeValue one column at a time, starting each column at ColumnStartIndex,
			// and checks each entry against the largest and smallest normal double.
			double[] data = this.NameRangeValue.Data;
			int rows = this.NameRangeValue.Rows;
			int columns = this.NameRangeValue.Columns;
			for (int i = 0; i < columns; ++i)
			{
				int start = this.NameRangeValue.ColumnStartIndex(i);
				for (int j = 0; j < rows; ++j)
				{
					double d = Math.Abs(data[start + j]);
					// The negated test also catches NaN, because every comparison with NaN is
					// false. The first such entry sets a Num error and stops, and entries zeroed
					// before it stay zeroed.
					if (!(d <= 1.7976931348623157E+308))
					{
						method_42(ref state, SpreadsheetGear.ValueError.Num);
						return;
					}
					// Subnormal magnitudes are flushed to zero, so 1e-310 is stored as 0.
					if (d < 2.2250738585072014E-308)
						data[start + j] = 0;
				}
			}
		}

		/// <summary>
		/// Orders this value against an empty value: Empty gives 0, a number gives its sign,
		/// non-empty text and true give 1, and an error records itself on state and gives 1. Any
		/// other kind is converted by ApplyValueTo, and the call repeats until one of these five
		/// scalar kinds is reached.
		/// </summary>
		internal int CompareToValue(ref CalcEngine.EvalState state)
		{
			switch(GetKind())
			{
				case ArgumentKind.Empty2:
					return 0;
				case ArgumentKind.Number2:
					return DoubleToOrder(ref this.NumericValue);
				case ArgumentKind.Name2:
					return StringToOrder(ref this.struct98_0);
				case ArgumentKind.Boolean:
					return BoolToOrder(this.LogicalValue);
				case ArgumentKind.ErrorValue:
				{
					state.set_Error(method_0());
					return ErrorToOrder(method_0());
				}
			}
			ApplyValueTo(ref state);
			return CompareToValue(ref state);
		}

		internal int GetSignOfValue(ref CalcEngine.EvalState state)
		{
			switch(GetKind())
			{
				case ArgumentKind.Empty2:
					return 0;
				case ArgumentKind.Number2:
				// Any non-empty scalar gives 1, even the number 0 or empty text.
				case ArgumentKind.Name2:
				case ArgumentKind.Boolean:
					return 1;
				case ArgumentKind.ErrorValue:
				{
					state.set_Error(method_0());
					return ErrorToOrder(method_0());
				}
			}
			ApplyValueTo(ref state);
			return GetSignOfValue(ref state);
		}

		internal static int BoolToSign(bool value)
		{
			// These four helpers rank Empty against a value from the other side, so their signs
			// mirror the ToOrder helpers: Empty versus true gives -1, and Empty versus false gives
			// 0.
			if (!value)
				return 0;
			return -1;
		}

		internal static int DoubleToSign(ref double value)
		{
			// Empty versus 5 gives -1, and Empty versus -5 gives 1.
			if (value > 0)
				return -1;
			if (value < 0)
				return 1;
			return 0;
		}

		internal static int StringToSign(ref CharBuffer text)
		{
			return CharBuffer.Empty.CompareTo(ref text);
		}

		internal static int ErrorToSign(SpreadsheetGear.ValueError error)
		{
			// Empty always ranks below an error, whatever the error code.
			return -1;
		}

		internal int CompareError(ref CalcEngine.EvalState state, SpreadsheetGear.ValueError error)
		{
			// Compares this value with an error. Numbers, text and booleans give -3, -2 and -1,
			// which matches the rank number, then text, then boolean, then error. Two errors
			// compare by their codes, so the result is the difference between the codes.
			switch(GetKind())
			{
				case ArgumentKind.Empty2:
				{
					// With Empty on this side, the compared error is the one recorded on state.
					state.set_Error(error);
					return ErrorToSign(error);
				}
				case ArgumentKind.Number2:
					return -3;
				case ArgumentKind.Name2:
					return -2;
				case ArgumentKind.Boolean:
					return -1;
				case ArgumentKind.ErrorValue:
				{
					state.set_Error(method_0());
					return (int)method_0() - (int)error;
				}
			}
			ApplyValueTo(ref state);
			return CompareError(ref state, error);
		}

		internal int CompareErrorCode(ref CalcEngine.EvalState state, int code)
		{
			// A code that encodes true or false is compared as a boolean. Any other code is turned
			// into an error, which is recorded before comparing.
			if (RunStore.IsTrueOrFalse(code))
				return CompareBool(ref state, RunStore.IsNonZero(code));
			SpreadsheetGear.ValueError error = RunStore.ToValueError(code);
			state.set_Error(error);
			return CompareError(ref state, error);
		}

		internal int CompareDouble(ref CalcEngine.EvalState state, ref double value)
		{
			// The same rank as CompareError seen from the number side: text, boolean and error
			// give 1, 2 and 3 above a number. Two numbers are compared exactly through MathHelper.
			switch(GetKind())
			{
				case ArgumentKind.Empty2:
					return DoubleToSign(ref value);
				case ArgumentKind.Number2:
					return global::MathHelper.Compare(ref NumericValue, ref value);
				case ArgumentKind.Name2:
					return 1;
				case ArgumentKind.Boolean:
					return 2;
				case ArgumentKind.ErrorValue:
				{
					state.set_Error(method_0());
					return 3;
				}
			}
			ApplyValueTo(ref state);
			return CompareDouble(ref state, ref value);
		}

		internal int CompareDoubleRounded(ref CalcEngine.EvalState state, ref double value)
		{
			switch(GetKind())
			{
				case ArgumentKind.Empty2:
					return DoubleToSign(ref value);
				case ArgumentKind.Number2:
					// The only difference from CompareDouble is that two numbers go through
					// MathHelper.CompareRounded.
					return global::MathHelper.CompareRounded(ref NumericValue, ref value);
				case ArgumentKind.Name2:
					return 1;
				case ArgumentKind.Boolean:
					return 2;
				case ArgumentKind.ErrorValue:
				{
					state.set_Error(method_0());
					return 3;
				}
			}
			ApplyValueTo(ref state);
			return CompareDoubleRounded(ref state, ref value);
		}

		internal int CompareBool(ref CalcEngine.EvalState state, bool value)
		{
			switch (GetKind())
			{
				case ArgumentKind.Empty2:
					return BoolToSign(value);
				case ArgumentKind.Number2:
					return -2;
				case ArgumentKind.Name2:
					return -1;
				case ArgumentKind.Boolean:
					// false versus true gives -1 and true versus false gives 1. A number or text
					// on this side ranks below a boolean.
					return (this.LogicalValue ? 1 : 0) - (value ? 1 : 0);
				case ArgumentKind.ErrorValue:
				{
					state.set_Error(method_0());
					return 1;
				}
			}
			ApplyValueTo(ref state);
			return CompareBool(ref state, value);
		}

		internal int CompareText(ref CalcEngine.EvalState state, CharBuffer text)
		{
			return CompareStringTo(ref state, ref text);
		}

		internal int CompareStringTo(ref CalcEngine.EvalState state, ref CharBuffer text)
		{
			switch (GetKind())
			{
				case ArgumentKind.Empty2:
					return StringToSign(ref text);
				case ArgumentKind.Number2:
					return -1;
				case ArgumentKind.Name2:
					// Two strings are compared by the workbook calculator's Compare, so its string
					// rules apply. The other kinds keep the shared rank.
					return state.GetWorkbookCalculator().Compare(ref this.struct98_0, ref text);
				case ArgumentKind.Boolean:
					return 1;
				case ArgumentKind.ErrorValue:
				{
					state.set_Error(method_0());
					return 2;
				}
			}
			ApplyValueTo(ref state);
			return CompareStringTo(ref state, ref text);
		}

		internal static int BoolToOrder(bool value)
		{
			if (!value)
				return 0;
			return 1;
		}

		internal static int DoubleToOrder(ref double value)
		{
			// These helpers give this value's position against Empty: positive numbers, non-empty
			// text and true rank above it.
			if (value > 0)
				return 1;
			if (value < 0)
				return -1;
			return 0;
		}

		internal static int StringToOrder(ref CharBuffer text)
		{
			if (text.Length() == 0)
				return 0;
			return 1;
		}

		internal static int ErrorToOrder(SpreadsheetGear.ValueError error)
		{
			return 1;
		}

		internal int CompareNegated(ref CalcEngine.EvalState state, FormulaNode node)
		{
			switch(GetKind())
			{
				case ArgumentKind.Empty2:
					// Each branch negates the node's count for this value's kind. An error records
					// itself on state and gives -1 without reading the node.
					return -node.ReadCount(ref state);
				case ArgumentKind.Number2:
					return -node.ReadNumberCount(ref state, ref this.NumericValue);
				case ArgumentKind.Name2:
					return -node.ReadValueInto(ref state, ref this.struct98_0);
				case ArgumentKind.Boolean:
					return -node.ReadCountFlagged(ref state, method_12());
				case ArgumentKind.ErrorValue:
				{
					state.set_Error(method_0());
					return -1;
				}
			}
			ApplyValueTo(ref state);
			return CompareNegated(ref state, node);
		}

		internal int CompareWith(ref CalcEngine.EvalState state, ResultWriter other)
		{
			// Dispatches on the other value's kind and calls the matching Compare method on this
			// value. A non-scalar other value is first converted in place by ApplyValueTo, so the
			// other writer is changed by the call.
			switch(other.GetKind())
			{
				case ArgumentKind.Empty2:
					return CompareToValue(ref state);
				case ArgumentKind.Number2:
					return CompareDouble(ref state, ref other.NumericValue);
				case ArgumentKind.Name2:
					return CompareStringTo(ref state, ref other.struct98_0);
				case ArgumentKind.Boolean:
					return CompareBool(ref state, other.method_12());
				case ArgumentKind.ErrorValue:
					return CompareError(ref state, other.method_0());
			}
			other.ApplyValueTo(ref state);
			return CompareWith(ref state, other);
		}

		internal int CompareWithTolerance(ref CalcEngine.EvalState state, ResultWriter other)
		{
			// The same dispatch as CompareWith, but numbers are compared through
			// CompareDoubleRounded.
			switch (other.GetKind())
			{
				case ArgumentKind.Empty2:
					return CompareToValue(ref state);
				case ArgumentKind.Number2:
					return CompareDoubleRounded(ref state, ref other.NumericValue);
				case ArgumentKind.Name2:
					return CompareStringTo(ref state, ref other.struct98_0);
				case ArgumentKind.Boolean:
					return CompareBool(ref state, other.method_12());
				case ArgumentKind.ErrorValue:
					return CompareError(ref state, other.method_0());
			}
			other.ApplyValueTo(ref state);
			return CompareWithTolerance(ref state, other);
		}

		internal int CompareDispatch(ref CalcEngine.EvalState state, ResultSink other)
		{
			switch (other.GetKind())
			{
				case ArgumentKind.Empty2:
					return CompareToValue(ref state);
				case ArgumentKind.Number2:
					return CompareDoubleRounded(ref state, ref other.NumericValue);
				case ArgumentKind.Name2:
					return CompareStringTo(ref state, ref other.struct98_0);
				case ArgumentKind.Boolean:
					return CompareBool(ref state, other.method_12());
				case ArgumentKind.ErrorValue:
					return CompareError(ref state, other.method_0());
			}
			// Any kind outside the five scalars requires other to be a ResultWriter, because it is
			// cast before being handed to CompareWithTolerance.
			return CompareWithTolerance(ref state, (ResultWriter) other);
		}

		internal int CompareNumber(ref CalcEngine.EvalState state)
		{
			// Gives the same results as CompareDouble with a value of 0: the sign for numbers, and
			// 1, 2 and 3 for text, boolean and error.
			switch(GetKind())
			{
				case ArgumentKind.Empty2:
					return 0;
				case ArgumentKind.Number2:
				{
					if (NumericValue > 0)
						return 1;
					if (NumericValue < 0)
						return -1;
					return 0;
				}
				case ArgumentKind.Name2:
					return 1;
				case ArgumentKind.Boolean:
					return 2;
				case ArgumentKind.ErrorValue:
				{
					state.set_Error(method_0());
					return 3;
				}
			}
			ApplyValueTo(ref state);
			return CompareNumber(ref state);
		}

		internal void CopyToMatrix(ref CalcEngine.EvalState state, Matrix2 source)
		{
			// The target grid is sized to the source. The source is read as ElementCount
			// contiguous values starting at Offset and written from index 0.
			Matrix2 grid = EnsureNumberGrid(source.Rows, source.Columns);
			double[] target = grid.Data;
			double[] values = source.Data;
			int offset = source.Offset;
			int count = source.ElementCount;
			for (int i = 0; i < count; ++i)
			{
				double d = values[offset + i];
				double d2 = Math.Abs(d);
				// The same checks as CheckFiniteValues: infinity or NaN sets a Num error and
				// stops, leaving a partly filled grid.
				if (!(d2 <= 1.7976931348623157E+308))
				{
					method_42(ref state, SpreadsheetGear.ValueError.Num);
					return;
				}
				// Magnitudes below the smallest normal double are stored as 0, and all other
				// finite values are copied unchanged.
				if (d2 >= 2.2250738585072014E-308)
					target[i] = d;
				else
					target[i] = 0;
			}
		}
	}
}
