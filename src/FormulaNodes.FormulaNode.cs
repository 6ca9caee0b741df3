/*
 * Defines the abstract base node of a formula tree. Each node carries a flags word, an argument
 * count and a use count, and subclasses supply children, matching, cloning and emission. Most kind
 * tests such as ReturnsNumber and ReturnsArray walk down through unary children, so a wrapped
 * operand decides the answer for its wrapper. Evaluation pushes scratch result slots on the
 * CalcEngine.EvalState stack and has each argument Emit into a slot. When method_56 reports an
 * argument, it loops over every row and column, saving and restoring ParseDepth, ColumnCursor and
 * the iterating flag around the loop. The Read methods bind the node into a pushed slot through
 * BindTo, convert it and pop the slot before returning.
 */
using System;

internal partial class FormulaNodes
{
	#region Class FormulaNode

	internal abstract partial class FormulaNode
		: IdentifiedObject, IKeyedSet<FormulaNode>
	{
		#region Fields

		/// <summary>
		/// Set by the constructors, which force flag_13 on for kinds that IsHighVariant accepts;
		/// most predicates below test bits of this word.
		/// </summary>
		protected FunctionFlags flags;
		/// <summary>
		/// Stored as a byte, so the constructors keep only the low eight bits of the int they
		/// receive; for example 300 becomes 44.
		/// </summary>
		private readonly byte argumentCount;
		/// <summary>
		/// Counts AddRef calls; children are only referenced on the zero-to-one step, so a child
		/// gains one reference per parent however often that parent is referenced.
		/// </summary>
		private uint useCount;
		private byte status;

		#endregion

		#region Abstract Methods

		internal abstract bool MatchesNode(FormulaNode other);
		/// <summary>
		/// The Evaluate helpers call this on each argument to fill that argument's slot before they
		/// check it with method_56.
		/// </summary>
		internal abstract void Emit(ref CalcEngine.EvalState state, ResultWriter result);
		internal abstract FormulaNode CloneWith(NodeVisitor visitor);
		internal abstract void Accept(CalcEngine engine);

		#endregion

		#region Construction

		/// <summary>
		/// method_63 receives the kind before the flags are stored, and flag_13 is ORed into the
		/// caller's flags for kinds IsHighVariant accepts, so IsInline is true for them whatever
		/// the caller passed.
		/// </summary>
		internal FormulaNode(ArgumentTypes.FunctionKind kind, FunctionFlags flags, int argumentCount)
		{
			method_63(kind);
			if (IsHighVariant(kind))
				flags |= FunctionFlags.flag_13;
			this.flags = flags;
			this.argumentCount = (byte) argumentCount;
		}

		/// <summary>
		/// Works like the three-argument constructor but also takes one bit from inheritedFlags and
		/// drops all other inherited bits; with Constant clear and inheritedFlags holding flag_4
		/// and flag_19, only flag_19 is added.
		/// </summary>
		internal FormulaNode(ArgumentTypes.FunctionKind kind, FunctionFlags flags, FunctionFlags inheritedFlags, int argumentCount)
		{
			method_63(kind);
			if (IsHighVariant(kind))
				flags |= FunctionFlags.flag_13;
			// The nodes inherit different bits depending on Constant: flag_19 when Constant is clear,
			// flag_4 when it is set.
			if ((flags & FunctionFlags.Constant) == 0)
				flags |= inheritedFlags & FunctionFlags.flag_19;
			else
				flags |= inheritedFlags & FunctionFlags.flag_4;
			this.flags = flags;
			this.argumentCount = (byte) argumentCount;
		}

		#endregion

		/// <summary>
		/// Delegates to GetBaseHashCode instead of the default object hash.
		/// </summary>
		public override int GetHashCode()
		{
			return GetBaseHashCode();
		}

		#region Properties

		/// <summary>
		/// Leaf default; a node whose ArgumentCount is above zero must override this, because the
		/// loops below call GetChild for every index below ArgumentCount.
		/// </summary>
		internal virtual FormulaNode GetChild(int index)
		{
			return null;
		}

		internal virtual void SetChild(int index, FormulaNode child)
		{
		}

		internal int ArgumentCount()
		{
			return argumentCount;
		}

		internal virtual CellRange GetBounds()
		{
			return default(CellRange);
		}

		internal virtual void SetBounds(CellRange bounds)
		{
		}

		internal FunctionFlags GetFlags()
		{
			return flags;
		}

		internal bool IsReferenceOnly()
		{
			return (flags & FunctionFlags.flag_16) != 0;
		}

		internal bool IsInline()
		{
			return (GetFlags() & FunctionFlags.flag_13) != 0;
		}

		internal bool IsDeferred()
		{
			return (GetFlags() & FunctionFlags.flag_3) != 0;
		}

		/// <summary>
		/// The union of IsLazy, IsCached and IsDeferred: true when any of flag_1, flag_2 or flag_3
		/// is set.
		/// </summary>
		internal bool IsPrimitive()
		{
			return (GetFlags() & (FunctionFlags.flag_1 | FunctionFlags.flag_2 | FunctionFlags.flag_3)) != 0;
		}

		/// <summary>
		/// An AggregateFunction with two or more arguments counts as containing an array by itself;
		/// otherwise the children are searched depth-first and the first hit ends the search.
		/// </summary>
		internal bool ContainsArray()
		{
			if (argumentCount > 1 && this is AggregateFunction)
				return true;
			for (int i = 0; i < argumentCount; i++)
			{
				if (GetChild(i).ContainsArray())
					return true;
			}
			return false;
		}

		/// <summary>
		/// A non-primitive node is never constant. With flag_15 set, only a two-argument BinaryNode
		/// or a one-argument UnaryNode can be constant, and only when every operand is; any other
		/// shape returns false. Without flag_15 a leaf is constant, and otherwise only the first
		/// child decides.
		/// </summary>
		internal bool IsConstant()
		{
			if (!IsPrimitive())
				return false;
			if ((GetFlags() & FunctionFlags.flag_15) != 0)
			{
				if (ArgumentCount() == 2 && this is BinaryNode)
					return GetChild(0).IsConstant() && GetChild(1).IsConstant();
				return ArgumentCount() == 1 && this is UnaryNode && GetChild(0).IsConstant();
			}
			if (ArgumentCount() == 0)
				return true;
			return GetChild(0).IsConstant();
		}

		/// <summary>
		/// flag_2, flag_3 or Volatile make a node dirty at once. Only lazy nodes (flag_1) look
		/// further: cell and ref nodes answer through IsNotOrigin, and any other lazy node is dirty
		/// when a child is. A non-lazy node without those bits is clean even when its children are
		/// dirty.
		/// </summary>
		internal bool IsDirty()
		{
			if ((GetFlags() & (FunctionFlags.flag_2 | FunctionFlags.flag_3 | FunctionFlags.Volatile)) != 0)
				return true;
			if (IsLazy())
			{
				// The two reference types are tested before the child loop, so their own children
				// are never consulted.
				CellReference2 cellReference = this as CellReference2;
				if (cellReference != null)
					return cellReference.IsNotOrigin();
				RefNode refNode = this as RefNode;
				if (refNode != null)
					return refNode.IsNotOrigin();
				for (int i = 0; i < ArgumentCount(); i++)
				{
					if (GetChild(i).IsDirty())
						return true;
				}
			}
			return false;
		}

		internal bool IsOptional()
		{
			return (flags & FunctionFlags.flag_17) != 0;
		}

		internal bool IsLazy()
		{
			return (flags & FunctionFlags.flag_1) != 0;
		}

		internal bool IsCached()
		{
			return (flags & FunctionFlags.flag_2) != 0;
		}

		internal ArgumentTypes.FunctionKind GetNodeType()
		{
			return method_62();
		}

		/// <summary>
		/// Unary nodes pass the question to their operand, so a chain of unary wrappers is walked
		/// down to the first non-unary node, whose kind decides; ReturnsText and ReturnsArray use
		/// the same walk.
		/// </summary>
		internal bool ReturnsNumber()
		{
			if (!(this is UnaryNode))
				return IsHighVariant(GetNodeType());
			return GetChild(0).ReturnsNumber();
		}

		internal bool ReturnsText()
		{
			if (!(this is UnaryNode))
				return IsArrayOrVariant(GetNodeType());
			return GetChild(0).ReturnsText();
		}

		internal virtual bool IsRange()
		{
			return false;
		}

		internal virtual bool IsReference()
		{
			return false;
		}

		internal bool IsSpecial()
		{
			return HasNoFlags3To6(GetFlags());
		}

		internal bool IsOutOfLine()
		{
			return MatchesFlag8Only(GetFlags());
		}

		internal bool IsErrorType()
		{
			return IsBelow32(GetNodeType());
		}

		/// <summary>
		/// True when flag_4 is set or when IsNumericOnly returns false for the node kind.
		/// </summary>
		internal bool RequiresEvaluation()
		{
			return (GetFlags() & FunctionFlags.flag_4) != 0 || !IsNumericOnly();
		}

		#endregion

		#region Methods

		/// <summary>
		/// HasDependency runs only when RequiresEvaluation is false, so its overrides are consulted
		/// just for nodes that would otherwise be skipped.
		/// </summary>
		internal bool NeedsEvaluation(int row, int column)
		{
			return RequiresEvaluation() || HasDependency(row, column);
		}

		internal static EvalResult GetResultKind(FunctionFlags flags)
		{
			// Inline or flag_12 nodes resolve to None, and all other nodes to flag_1 | flag_2.
			if ((flags & (FunctionFlags.flag_12 | FunctionFlags.flag_13)) != 0)
				return EvalResult.None;
			return EvalResult.flag_1 | EvalResult.flag_2;
		}

		/// <summary>
		/// A node for which IsSpecial holds reports flag_1 | flag_2 and leaves the state untouched;
		/// any other node resets the current frame and reports None.
		/// </summary>
		internal virtual EvalResult Resolve(ref CalcEngine.EvalState state, int index, EvalMode mode)
		{
			if (IsSpecial())
				return EvalResult.flag_1 | EvalResult.flag_2;
			state.ResetFrame();
			return EvalResult.None;
		}

		/// <summary>
		/// Only children flagged optional (flag_17) are searched, recursively; a non-optional child
		/// is skipped even when its own children depend on the cell.
		/// </summary>
		protected virtual bool HasDependency(int row, int column)
		{
			for (int i = 0; i < ArgumentCount(); i++)
			{
				if (GetChild(i).IsOptional() && GetChild(i).HasDependency(row, column))
					return true;
			}
			return false;
		}

		internal bool ReturnsArray()
		{
			if (!(this is UnaryNode))
				return IsInRange32To63(GetNodeType());
			return GetChild(0).ReturnsArray();
		}

		internal virtual bool IsMultiCell()
		{
			return false;
		}

		internal bool IsLogicalResult()
		{
			return IsInRange64To95(GetNodeType());
		}

		internal bool IsNumericOnly()
		{
			return IsOutsideRange32To63(GetNodeType());
		}

		/// <summary>
		/// Any of flag_1, flag_2, flag_3 or flag_16 on this node answers true at once. Otherwise
		/// the loop walks down through unary nodes and normalizes each kind: a Function kind
		/// answers with this node's own IsUnevaluated, the four reference and area error kinds
		/// answer true, and the first non-unary node with any other kind ends with false.
		/// </summary>
		internal bool IsVolatile()
		{
			if ((flags & (FunctionFlags.flag_1 | FunctionFlags.flag_2 | FunctionFlags.flag_3 | FunctionFlags.flag_16)) != 0)
				return true;
			FormulaNode node = this;
			while (true)
			{
				ArgumentTypes.FunctionKind kind = NormalizeOperator(node.method_62());
				switch (kind)
				{
					case ArgumentTypes.FunctionKind.Function:
						return IsUnevaluated();
					case ArgumentTypes.FunctionKind.ReferenceError:
					case ArgumentTypes.FunctionKind.AreaError:
					case ArgumentTypes.FunctionKind.ReferenceError3D:
					case ArgumentTypes.FunctionKind.AreaError3D:
						return true;
				}
				if (!(node is UnaryNode))
					return false;
				node = node.GetChild(0);
			}
		}

		internal bool IsUnevaluated()
		{
			return (GetFlags() & FunctionFlags.Volatile) != 0;
		}

		/// <summary>
		/// Table yields null, while Expression and ParenthesisNode yield the first child; only one
		/// layer is removed, so nested parentheses need repeated calls.
		/// </summary>
		internal FormulaNode Unwrap()
		{
			switch (GetNodeType())
			{
				case ArgumentTypes.FunctionKind.Table:
					return null;
				case ArgumentTypes.FunctionKind.Expression:
					return GetChild(0);
			}
			if (this is ParenthesisNode)
				return GetChild(0);
			return this;
		}

		internal uint GetUseCount()
		{
			return useCount;
		}

		internal NodeCategory GetCategory()
		{
			// Keeps only the bits of the kind selected by mask 96 (32 and 64), giving four groups
			// 0, 32, 64 and 96; for example kind 70 maps to 64.
			return (NodeCategory) ((int) GetNodeType() & 96);
		}

		internal virtual void AddRef()
		{
			// The post-increment tests the old count, so children are visited only when this node
			// had no references before the call.
			if (useCount++ == 0u)
			{
				for (int i = 0; i < ArgumentCount(); i++)
					GetChild(i).AddRef();
			}
		}

		/// <summary>
		/// A leaf that is a CellReference refreshes its hash; a node with arguments releases,
		/// recursively, only its children flagged deferred (flag_3).
		/// </summary>
		internal void Release()
		{
			if (ArgumentCount() == 0)
			{
				CellReference cellReference = this as CellReference;
				if (cellReference != null)
					cellReference.UpdateHash();
			}
			else
			{
				for (int i = 0; i < argumentCount; i++)
				{
					if (GetChild(i).IsDeferred())
						GetChild(i).Release();
				}
			}
		}

		internal virtual void PutBoolean(ref CalcEngine.EvalState state, bool value)
		{
		}

		internal virtual void PutNumber(ref CalcEngine.EvalState state, double value)
		{
		}

		/// <summary>
		/// The default forwards values[start] through values[start + count - 1] to PutNumber in
		/// order; a count of zero does nothing. PutValues does the same after reducing each slot
		/// with NumberValue.
		/// </summary>
		internal virtual void PutNumbers(ref CalcEngine.EvalState state, double[] values, int start, int count)
		{
			for (int i = 0; i < count; i++)
				PutNumber(ref state, values[start + i]);
		}

		internal virtual void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] values, int start, int count)
		{
			for (int i = 0; i < count; i++)
				PutNumber(ref state, values[start + i].NumberValue());
		}

		internal virtual void Begin(ref CalcEngine.EvalState state)
		{
		}

		internal virtual void BeginAll(ref CalcEngine.EvalState state)
		{
			Begin(ref state);
		}

		/// <summary>
		/// If input already is the current slot, the result goes straight into output. Otherwise
		/// input is copied into a freshly pushed scratch slot, so StoreError finds its argument at
		/// the current index. When output is the slot that was current before the push, the result
		/// is first stored in the scratch slot and then handed to output with Accept. The level is
		/// popped in both of these branches.
		/// </summary>
		internal virtual void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter input, ResultSink output)
		{
			ResultWriter current = state.CurrentNode2();
			if (input == current)
			{
				StoreError(ref state, state.get_SlotIndex(), output);
				return;
			}
			state.PushLevel();
			ResultWriter scratch = state.CurrentNode2();
			scratch.CopyFrom(ref state, input, true);
			if (output != current)
				StoreError(ref state, state.get_SlotIndex(), output);
			else
			{
				StoreError(ref state, state.get_SlotIndex(), scratch);
				scratch.Accept(ref state, output);
			}
			state.PopLevel();
		}

		/// <summary>
		/// The two-operand form of EvaluateWith: when left and right already sit in the two top
		/// slots (index and index + 1), the result is stored directly. Otherwise both operands are
		/// copied into two newly pushed slots, and a result bound for the old lower slot goes
		/// through the scratch slot and Accept.
		/// </summary>
		internal virtual void ApplyPair(ref CalcEngine.EvalState state, ResultWriter left, ResultWriter right, ResultSink output)
		{
			int index = state.get_SlotIndex() - 1;
			ResultWriter first = state.get_Slots()[index];
			if (left == first && right == state.get_Slots()[index + 1])
			{
				StoreError(ref state, index, output);
				return;
			}
			state.PushTwoLevels();
			index = state.get_SlotIndex() - 1;
			ResultWriter scratch = state.get_Slots()[index];
			scratch.CopyFrom(ref state, left, true);
			state.get_Slots()[index + 1].CopyFrom(ref state, right, true);
			if (output != first)
				StoreError(ref state, index, output);
			else
			{
				StoreError(ref state, index, scratch);
				scratch.Accept(ref state, output);
			}
			state.PopTwoLevels();
		}

		/// <summary>
		/// The base version writes NA into output. The callers pass the index of the slot holding
		/// the first argument, and any further arguments follow in the next slots.
		/// </summary>
		internal virtual void StoreError(ref CalcEngine.EvalState state, int index, ResultSink output)
		{
			output.method_42(ref state, SpreadsheetGear.ValueError.NA);
		}

		/// <summary>
		/// The base version binds NA; every Read helper depends on this method to fill its pushed
		/// slot.
		/// </summary>
		internal virtual void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.method_42(ref state, SpreadsheetGear.ValueError.NA);
		}

		/// <summary>
		/// The argument writes into result itself; when method_56 flags it, EvaluateArray runs the
		/// per-element loop, and otherwise EvaluateWith gets result as both input and output.
		/// </summary>
		internal void EvaluateSingle(ref CalcEngine.EvalState state, ResultWriter result, FormulaNode argument)
		{
			argument.Emit(ref state, result);
			if (method_56(ref state, argument, result, 0))
			{
				EvaluateArray(ref state, result);
				return;
			}
			EvaluateWith(ref state, result, result);
		}

		/// <summary>
		/// The second operand gets its own pushed slot so the first result survives its emission.
		/// </summary>
		internal void EvaluatePair(ref CalcEngine.EvalState state, ResultWriter result, FormulaNode first, FormulaNode second)
		{
			first.Emit(ref state, result);
			state.PushLevel();
			ResultWriter secondResult = state.CurrentNode2();
			second.Emit(ref state, secondResult);
			// The non-short-circuit | makes method_56 run for both operands even when the first
			// already returns true.
			if (method_56(ref state, first, result, 0) | method_56(ref state, second, secondResult, 1))
				EvaluateArrays(ref state, result, secondResult);
			else
				ApplyPair(ref state, result, secondResult, result);
			state.PopLevel();
		}

		/// <summary>
		/// start records the first argument's slot before anything is pushed, and two pushes give
		/// the other arguments start + 1 and start + 2; PopLevels(2) undoes exactly those pushes.
		/// </summary>
		internal void EvaluateTriple(ref CalcEngine.EvalState state, ResultWriter result, FormulaNode first, FormulaNode second, FormulaNode third)
		{
			int start = state.get_SlotIndex();
			first.Emit(ref state, result);
			state.PushLevel();
			ResultWriter secondResult = state.CurrentNode2();
			second.Emit(ref state, secondResult);
			state.PushLevel();
			ResultWriter thirdResult = state.CurrentNode2();
			third.Emit(ref state, thirdResult);
			if (method_56(ref state, first, result, 0) | method_56(ref state, second, secondResult, 1) | method_56(ref state, third, thirdResult, 2))
				EvaluateRangeArgs(ref state, start);
			else
				StoreError(ref state, start, result);
			state.PopLevels(2);
		}

		/// <summary>
		/// The four-argument form of the same layout: slots start through start + 3, three pushes
		/// and PopLevels(3).
		/// </summary>
		internal void EvaluateQuad(ref CalcEngine.EvalState state, ResultWriter result, FormulaNode first, FormulaNode second, FormulaNode third, FormulaNode fourth)
		{
			int start = state.get_SlotIndex();
			first.Emit(ref state, result);
			state.PushLevel();
			ResultWriter secondResult = state.CurrentNode2();
			second.Emit(ref state, secondResult);
			state.PushLevel();
			ResultWriter thirdResult = state.CurrentNode2();
			third.Emit(ref state, thirdResult);
			state.PushLevel();
			ResultWriter fourthResult = state.CurrentNode2();
			fourth.Emit(ref state, fourthResult);
			if (method_56(ref state, first, result, 0) | method_56(ref state, second, secondResult, 1) | method_56(ref state, third, thirdResult, 2) | method_56(ref state, fourth, fourthResult, 3))
				EvaluateRangeArgs(ref state, start);
			else
				StoreError(ref state, start, result);
			state.PopLevels(3);
		}

		/// <summary>
		/// Reads the first ArgumentCount entries of arguments, not arguments.Length. The first
		/// argument uses result and each further one a pushed slot; with five arguments, slots
		/// start through start + 4 are used and four levels are popped.
		/// </summary>
		internal void EvaluateMany(ref CalcEngine.EvalState state, ResultWriter result, FormulaNode[] arguments)
		{
			int start = state.get_SlotIndex();
			FormulaNode argument = arguments[0];
			argument.Emit(ref state, result);
			bool anyArray = method_56(ref state, argument, result, 0);
			for (int i = 1; i < ArgumentCount(); i++)
			{
				state.PushLevel();
				ResultWriter argumentResult = state.CurrentNode2();
				argument = arguments[i];
				argument.Emit(ref state, argumentResult);
				anyArray |= method_56(ref state, argument, argumentResult, i);
			}
			if (anyArray)
				EvaluateRangeArgs(ref state, start);
			else
				StoreError(ref state, start, result);
			state.PopLevels(ArgumentCount() - 1);
		}

		/// <summary>
		/// After Emit, an error on the state is stored with method_41 and nothing else runs. Kinds
		/// below 64 keep the emitted value as it is. Kinds 64 to 95 keep plain values and unlocked
		/// range references and apply the value for every other result kind. Kinds 96 and above
		/// change only SheetCell and Union2 results (ApplyValueTo) and SheetArea results
		/// (SaveCurrentRange).
		/// </summary>
		internal virtual void EvaluateOutput(ref CalcEngine.EvalState state, ResultWriter result)
		{
			Emit(ref state, result);
			if (state.HasError())
			{
				result.method_41(ref state);
				return;
			}
			if ((int) GetNodeType() >= 64)
			{
				if ((int) GetNodeType() < 96)
				{
					switch (result.GetKind())
					{
						case ArgumentKind.Empty2:
						case ArgumentKind.Number2:
						case ArgumentKind.Name2:
						case ArgumentKind.Boolean:
						case ArgumentKind.ErrorValue:
						case ArgumentKind.CellRef:
							return;
						case ArgumentKind.CellRangeRef:
							// A CellRangeRef whose first vector is locked falls through to
							// ApplyValueTo, like the kinds not listed.
							if (!result.GetFirstVector().IsLocked())
								return;
							break;
					}
					result.ApplyValueTo(ref state);
					return;
				}
				switch (result.GetKind())
				{
					case ArgumentKind.SheetCell:
					case ArgumentKind.Union2:
						result.ApplyValueTo(ref state);
						break;
					case ArgumentKind.SheetArea:
						result.SaveCurrentRange(ref state, false);
						break;
				}
			}
		}

		/// <summary>
		/// Runs a one-argument operation over an array whose size comes from GetMaxDimensions. Each
		/// element is evaluated into a pushed cell slot and passed to EvaluateWith, and an error in
		/// one element is stored in that element without ending the loop. The walk is column-major:
		/// with 2 rows and 3 columns, index 0 is (row 0, column 0), index 1 is (row 1, column 0)
		/// and index 2 is (row 0, column 1). If the state already has an error, that error becomes
		/// the whole result.
		/// </summary>
		internal void EvaluateArray(ref CalcEngine.EvalState state, ResultWriter result)
		{
			int rows = 0;
			int columns = 0;
			int savedRow = state.ParseDepth;
			int savedColumn = state.ColumnCursor;
			if (state.IsErrorFree())
			{
				bool iterating = state.TakeFlag();
				result.GetMaxDimensions(ref rows, ref columns);
				ArrayResult array = result.GetOrCreateRange(rows, columns);
				state.PushLevel();
				ResultWriter cell = state.CurrentNode2();
				int index = 0;
				for (int column = 0; column < columns; column++)
				{
					state.ColumnCursor = column;
					for (int row = 0; row < rows; row++)
					{
						state.ParseDepth = row;
						// Cleared for each element so that one failing element does not mark the
						// next one.
						state.ClearError();
						result.EvaluateIntoResult(ref state, cell);
						EvaluateWith(ref state, cell, array.GetCell(index));
						if (state.HasError())
							array.GetCell(index).method_1(state.get_Error());
						index++;
					}
				}
				state.PopLevel();
				state.set_IsIterating(iterating);
				state.ParseDepth = savedRow;
				state.ColumnCursor = savedColumn;
				state.ClearError();
				result.SetSecondVector(array);
				return;
			}
			result.method_1(state.get_Error());
		}

		/// <summary>
		/// Only operands marked isCached add to the dimensions and get a pushed slot, which
		/// EvaluateIntoResult refills for each element. An operand that is not cached is used
		/// unchanged, and if method_4 is true for it, its error is set on the state for every
		/// element. When the state already has an error, the method returns without writing to
		/// left.
		/// </summary>
		internal void EvaluateArrays(ref CalcEngine.EvalState state, ResultWriter left, ResultWriter right)
		{
			int rows = 0;
			int columns = 0;
			int savedRow = state.ParseDepth;
			int savedColumn = state.ColumnCursor;
			ResultWriter leftValue = left;
			ResultWriter rightValue = right;
			if (state.IsErrorFree())
			{
				bool iterating = state.TakeFlag();
				// Both operands feed the same rows and columns variables, so the second
				// GetMaxDimensions call sees what the first one wrote.
				if (leftValue.isCached)
				{
					leftValue.GetMaxDimensions(ref rows, ref columns);
					state.PushLevel();
					leftValue = state.CurrentNode2();
				}
				if (rightValue.isCached)
				{
					rightValue.GetMaxDimensions(ref rows, ref columns);
					state.PushLevel();
					rightValue = state.CurrentNode2();
				}
				ArrayResult array = left.GetOrCreateRange(rows, columns);
				int index = 0;
				for (int column = 0; column < columns; column++)
				{
					state.ColumnCursor = column;
					for (int row = 0; row < rows; row++)
					{
						state.ParseDepth = row;
						state.ClearError();
						if (leftValue != left)
							left.EvaluateIntoResult(ref state, leftValue);
						else if (leftValue.method_4())
							state.set_Error(leftValue.method_0());
						if (rightValue != right)
							right.EvaluateIntoResult(ref state, rightValue);
						else if (rightValue.method_4())
							state.set_Error(rightValue.method_0());
						ApplyPair(ref state, leftValue, rightValue, array.GetCell(index));
						if (state.HasError())
							array.GetCell(index).method_1(state.get_Error());
						index++;
					}
				}
				state.set_IsIterating(iterating);
				state.ParseDepth = savedRow;
				state.ColumnCursor = savedColumn;
				state.ClearError();
				left.SetSecondVector(array);
				// One pop for each cached operand, matching the pushes made before the loop.
				if (leftValue != left)
					state.PopLevel();
				if (rightValue != right)
					state.PopLevel();
			}
		}

		/// <summary>
		/// Extends the pairwise loop to ArgumentCount operands held in consecutive slots from
		/// start. One scratch slot per argument is pushed on top of the stack. Cached arguments
		/// size the array and are re-evaluated into their scratch slot for each element, while the
		/// others are copied once before the loop. StoreError then computes each element from the
		/// scratch slots.
		/// </summary>
		internal void EvaluateRangeArgs(ref CalcEngine.EvalState state, int start)
		{
			int rows = 0;
			int columns = 0;
			int savedRow = state.ParseDepth;
			int savedColumn = state.ColumnCursor;
			if (state.IsErrorFree())
			{
				bool iterating = state.TakeFlag();
				state.PushLevels(ArgumentCount());
				// After pushing n levels, the scratch slots are the top n: with three arguments
				// and the index at 10 after the pushes, scratchStart is 10 - 3 + 1 = 8, covering
				// slots 8 to 10.
				int scratchStart = state.get_SlotIndex() - ArgumentCount() + 1;
				for (int i = 0; i < ArgumentCount(); i++)
				{
					ResultWriter argument = state.get_Slots()[start + i];
					if (argument.isCached)
						argument.GetMaxDimensions(ref rows, ref columns);
					else
						state.get_Slots()[scratchStart + i].CopyFrom(ref state, argument, true);
				}
				ArrayResult array = state.get_Slots()[start].GetOrCreateRange(rows, columns);
				int index = 0;
				for (int column = 0; column < columns; column++)
				{
					state.ColumnCursor = column;
					for (int row = 0; row < rows; row++)
					{
						state.ParseDepth = row;
						state.ClearError();
						for (int i = 0; i < ArgumentCount(); i++)
						{
							ResultWriter source = state.get_Slots()[start + i];
							ResultWriter target = state.get_Slots()[scratchStart + i];
							if (source.isCached)
								source.EvaluateIntoResult(ref state, target);
							else if (target.method_4())
								state.set_Error(target.method_0());
						}
						StoreError(ref state, scratchStart, array.GetCell(index));
						if (state.HasError())
							array.GetCell(index).method_1(state.get_Error());
						index++;
					}
				}
				state.set_IsIterating(iterating);
				state.ParseDepth = savedRow;
				state.ColumnCursor = savedColumn;
				state.ClearError();
				state.get_Slots()[start].SetSecondVector(array);
				state.PopLevels(ArgumentCount());
			}
		}

		/// <summary>
		/// Every Read helper follows one pattern: push a slot, BindTo it, convert it with one
		/// ResultWriter method, then pop, so the stack depth is unchanged on return.
		/// </summary>
		internal virtual int ReadCount(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			int result = value.CompareToValue(ref state);
			state.PopLevel();
			return result;
		}

		internal virtual int ReadCountFlagged(ref CalcEngine.EvalState state, bool flag)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			int result = value.CompareBool(ref state, flag);
			state.PopLevel();
			return result;
		}

		internal virtual int ReadNumberCount(ref CalcEngine.EvalState state, ref double number)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			int result = value.CompareDouble(ref state, ref number);
			state.PopLevel();
			return result;
		}

		/// <summary>
		/// text is a parameter here, so a reassignment of the buffer inside ReadValueInto does not
		/// reach the caller.
		/// </summary>
		internal int ReadValue(ref CalcEngine.EvalState state, CharBuffer text)
		{
			return ReadValueInto(ref state, ref text);
		}

		internal virtual int ReadValueInto(ref CalcEngine.EvalState state, ref CharBuffer text)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			int result = value.CompareStringTo(ref state, ref text);
			state.PopLevel();
			return result;
		}

		internal virtual int ReadNodeInto(ref CalcEngine.EvalState state, FormulaNode node)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			int result = value.CompareNegated(ref state, node);
			state.PopLevel();
			return result;
		}

		internal virtual int ReadCell(ref CalcEngine.EvalState state, ResultWriter other)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			int result = value.CompareWith(ref state, other);
			state.PopLevel();
			return result;
		}

		internal virtual int ReadLength(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			int result = value.CompareNumber(ref state);
			state.PopLevel();
			return result;
		}

		internal virtual void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			value.Evaluate(ref state, ref slot);
			state.PopLevel();
		}

		/// <summary>
		/// Reads count positions of the cursor starting at the current one. Each step sets RowSeed
		/// and the row base to the position, reads the node into the cursor's current slot, and
		/// calls method_80 unless the last position has just been read. Returns true as soon as
		/// IsWorkbookDirty reports a dirty workbook. With position 4 and count 3, last is 6, and
		/// the loop ends once method_55 returns 6 after a read.
		/// </summary>
		internal bool AdvanceBy(ref CalcEngine.EvalState state, int count)
		{
			int last = state.evalCursor.method_55() + count - 1;
			while (true)
			{
				state.SetRowBase(state.RowSeed = state.evalCursor.method_55());
				if (state.IsWorkbookDirty())
					return true;
				ReadCoordinate(ref state, ref state.evalCursor.method_50()[state.evalCursor.method_53()]);
				if (state.evalCursor.method_55() == last)
					return false;
				state.evalCursor.method_80();
			}
		}

		/// <summary>
		/// The caller's error is set aside so BindTo starts with no error; an error that BindTo
		/// raises is stored in the value itself, and after PushToState any saved error is put back
		/// on the state.
		/// </summary>
		internal virtual void WriteBack(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			SpreadsheetGear.ValueError savedError = state.get_Error();
			state.ClearError();
			BindTo(ref state, value);
			if (state.HasError())
				value.method_1(state.get_Error());
			value.PushToState(ref state);
			if (savedError != 0)
				state.SetError(savedError);
			state.PopLevel();
		}

		/// <summary>
		/// Converts ReadDouble's value through the state's checked conversion; ReadIndexRange does
		/// the same with bounds, and the base ReadIndexRange4 passes only minimum and maximum and
		/// ignores defaultValue.
		/// </summary>
		internal virtual int ReadIndex(ref CalcEngine.EvalState state)
		{
			return state.ToIntChecked(ReadDouble(ref state));
		}

		internal virtual int ReadIndexRange(ref CalcEngine.EvalState state, int minimum, int maximum)
		{
			return state.ToIntInRange(ReadDouble(ref state), minimum, maximum);
		}

		internal virtual int ReadIndexRange4(ref CalcEngine.EvalState state, int minimum, int maximum, int defaultValue)
		{
			return ReadIndexRange(ref state, minimum, maximum);
		}

		internal virtual bool ReadBool(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			bool result = value.EvaluateBoolean(ref state);
			state.PopLevel();
			return result;
		}

		/// <summary>
		/// In this base form the flag is ignored, and ReadDoubleInto likewise ignores number.
		/// </summary>
		internal virtual bool ReadBoolFlagged(ref CalcEngine.EvalState state, bool flag)
		{
			return ReadBool(ref state);
		}

		internal virtual double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			double result = value.EvaluateDouble(ref state);
			state.PopLevel();
			return result;
		}

		internal virtual double ReadDoubleInto(ref CalcEngine.EvalState state, ref double number)
		{
			return ReadDouble(ref state);
		}

		#endregion
	}

	#endregion
}
