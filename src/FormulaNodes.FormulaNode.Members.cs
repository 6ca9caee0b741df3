using System;

internal partial class FormulaNodes
{
	internal abstract partial class FormulaNode
	{
		private ArgumentTypes.FunctionKind kind;

		/// <summary>
		/// The token kind (GetNodeType reads it).
		/// </summary>
		internal ArgumentTypes.FunctionKind method_62()
		{
			return kind;
		}

		internal void method_63(ArgumentTypes.FunctionKind value)
		{
			kind = value;
		}

		/// <summary>
		/// Nodes are shared through a hashed set: equal nodes are of one class and kind and match
		/// by MatchesNode.
		/// </summary>
		bool IKeyedSet<FormulaNode>.IsEquivalentTo(FormulaNode other)
		{
			return GetType() == other.GetType() && GetNodeType() == other.GetNodeType() && MatchesNode(other);
		}

		/// <summary>
		/// The class band of a token kind: reference (32), value (64) or array (96).
		/// </summary>
		internal static NodeCategory KindVariant(ArgumentTypes.FunctionKind kind)
		{
			return (NodeCategory)((int)kind & 96);
		}

		/// <summary>
		/// kind moved to the class band category.
		/// </summary>
		internal static ArgumentTypes.FunctionKind CombineKind(ArgumentTypes.FunctionKind kind, NodeCategory category)
		{
			return (ArgumentTypes.FunctionKind)(((int)kind & ~96) | (int)category);
		}

		/// <summary>
		/// The sheet block the node refers to, or null.
		/// </summary>
		internal virtual ArrayFormulaBlock GetSheet()
		{
			return null;
		}

		/// <summary>
		/// Drops what the node keeps from its last evaluation, in the whole subtree.
		/// </summary>
		internal virtual void Reset()
		{
			for (int i = 0; i < ArgumentCount(); i++)
				GetChild(i).Reset();
		}

		/// <summary>
		/// Evaluates the node and gives the kind of its value, with the error when it is one (see
		/// ResultWriter.ResolveKind). An error raised by the node is its value: it is taken from
		/// the state and cleared there, so it does not stay behind for the next evaluation.
		/// </summary>
		internal ArgumentKind ResolveKind(ref CalcEngine.EvalState state, out SpreadsheetGear.ValueError error, bool flag)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			Emit(ref state, value);
			ArgumentKind kind = value.ResolveKind(ref state, out error, flag);
			state.ClearError();
			state.PopLevel();
			return kind;
		}

		#region Flags worked out when the node is accepted

		/// <summary>
		/// Stores the flags worked out by Accept; as in the constructor, array-class kinds keep
		/// flag_13.
		/// </summary>
		internal void method_44(CalcEngine engine, FunctionFlags flags)
		{
			if (IsHighVariant(GetNodeType()))
				flags |= FunctionFlags.flag_13;
			this.flags = flags;
		}

		/// <summary>
		/// Stores flags merged with the operands' flags: flag_19 of them when flags has no
		/// Constant, flag_4 when it has, as the constructor does.
		/// </summary>
		internal void SetFlags(CalcEngine engine, FunctionFlags flags, FunctionFlags inheritedFlags)
		{
			if ((flags & FunctionFlags.Constant) == 0)
				flags |= inheritedFlags & FunctionFlags.flag_19;
			else
				flags |= inheritedFlags & FunctionFlags.flag_4;
			method_44(engine, flags);
		}

		/// <summary>
		/// Accepts the operand, then stores flags merged with the operand's (see SetFlags).
		/// </summary>
		internal void AcceptOperand(CalcEngine engine, FunctionFlags flags, FormulaNode operand)
		{
			operand.Accept(engine);
			SetFlags(engine, flags, operand.GetFlags());
		}

		internal void AcceptOperands(CalcEngine engine, FunctionFlags flags, FormulaNode left, FormulaNode right)
		{
			left.Accept(engine);
			right.Accept(engine);
			SetFlags(engine, flags, left.GetFlags() | right.GetFlags());
		}

		internal void RegisterArguments(CalcEngine engine, FunctionFlags flags, FormulaNode first, FormulaNode second, FormulaNode third)
		{
			first.Accept(engine);
			second.Accept(engine);
			third.Accept(engine);
			SetFlags(engine, flags, first.GetFlags() | second.GetFlags() | third.GetFlags());
		}

		internal void method_49(CalcEngine engine, FunctionFlags flags, FormulaNode first, FormulaNode second, FormulaNode third, FormulaNode fourth)
		{
			first.Accept(engine);
			second.Accept(engine);
			third.Accept(engine);
			fourth.Accept(engine);
			SetFlags(engine, flags, first.GetFlags() | second.GetFlags() | third.GetFlags() | fourth.GetFlags());
		}

		internal void method_50(CalcEngine engine, FunctionFlags flags, FormulaNode[] arguments)
		{
			FunctionFlags inherited = FunctionFlags.None;
			for (int i = 0; i < arguments.Length; i++)
			{
				arguments[i].Accept(engine);
				inherited |= arguments[i].GetFlags();
			}
			SetFlags(engine, flags, inherited);
		}

		#endregion

		#region Use count

		/// <summary>
		/// Gives back one use taken by AddRef; the last use gives back the children's.
		/// </summary>
		internal virtual void vmethod_49(CalcEngine engine)
		{
			if (useCount != 0u && --useCount == 0u)
			{
				for (int i = 0; i < ArgumentCount(); i++)
					GetChild(i).vmethod_49(engine);
			}
		}

		/// <summary>
		/// Binds the children again after a parse and returns the node to keep.
		/// </summary>
		internal virtual FormulaNode RebindTarget(CalcEngine engine)
		{
			for (int i = 0; i < ArgumentCount(); i++)
			{
				FormulaNode child = GetChild(i);
				FormulaNode bound = child.RebindTarget(engine);
				if (!object.ReferenceEquals(bound, child))
					SetChild(i, bound);
			}
			return this;
		}

		/// <summary>
		/// The node for the token kind given by where it stands in the parsed formula (its value,
		/// reference or array class). A node without data of its own only takes the kind.
		/// </summary>
		protected virtual FormulaNode CreateNode(ref CalcEngine.CellLocation location, ArgumentTypes.FunctionKind kind)
		{
			method_63(kind);
			return this;
		}

		#endregion

		#region Formula text

		/// <summary>
		/// Writes the node as formula text. parent is the node written around it (a CodeSink
		/// carries the white space of the text), or null.
		/// </summary>
		internal abstract void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer);

		/// <summary>
		/// The white space kept by parent that comes before the node's text: spaces (kind 0) or
		/// line breaks (kind 1) before the token, spaces before the whole formula (kind 6).
		/// </summary>
		internal static void WritePrefix(FormulaNode parent, ref CharBuffer buffer)
		{
			CodeSink sink = parent as CodeSink;
			if (sink == null)
				return;
			int kind = sink.attribute & 0xFF;
			if (kind == 0 || kind == 1 || kind == 6)
				buffer.Append(kind == 1 ? '\n' : ' ', sink.attribute >> 8);
		}

		/// <summary>
		/// The white space kept by parent that comes after the node's own text: spaces or line
		/// breaks before an opening (kinds 2, 3) or closing (kinds 4, 5) parenthesis.
		/// </summary>
		internal static void WriteSuffix(FormulaNode parent, ref CharBuffer buffer)
		{
			CodeSink sink = parent as CodeSink;
			if (sink == null)
				return;
			int kind = sink.attribute & 0xFF;
			if (kind >= 2 && kind <= 5)
				buffer.Append((kind & 1) != 0 ? '\n' : ' ', sink.attribute >> 8);
		}

		/// <summary>
		/// Called after the text of an operand token (a cell reference, a name, #REF! or the name
		/// of a called function) is written. The notation the engine reads has nothing that
		/// follows such a token (no spill operator), so nothing is written.
		/// </summary>
		internal void WriteOperandSuffix(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
		}

		/// <summary>True for a formula that is a HYPERLINK call (the cell holds a link).</summary>
		internal bool IsHyperlinkCall()
		{
			return this is HyperlinkFunction;
		}

		/// <summary>
		/// True for the blank value (an empty value or a missing argument): the formula of a cell
		/// that holds nothing.
		/// </summary>
		internal bool IsEmpty()
		{
			return this is NumericConstantNode.BlankNode || this is EmptyValueNode;
		}

		#endregion

		#region Byte code

		/// <summary>
		/// Writes the node's tokens in reverse Polish order.
		/// </summary>
		internal virtual void WriteBytecode(ref CalcEngine.EvalState state)
		{
			Compile(ref state, null);
		}

		/// <summary>
		/// Turns a reference's stored row or column into the index its token holds: a relative
		/// part becomes the index in the cell being written (within mask, the grid being written),
		/// or, while deferred (shared) output is pending, its offset kept within mask. False when
		/// the index passes limit, the most the token can hold.
		/// </summary>
		protected static bool ToTokenIndex(ref int value, int limit, int mask, bool relative, int seed, bool deferred)
		{
			if (relative)
			{
				if (deferred)
				{
					value &= mask;
					return true;
				}
				value = (value + seed) & mask;
			}
			return value <= limit;
		}

		/// <summary>
		/// Writes the children's tokens, then the Attribute token of sink (when there is one) and
		/// the node's own token.
		/// </summary>
		internal virtual void Compile(ref CalcEngine.EvalState state, CodeSink sink)
		{
			for (int i = 0; i < ArgumentCount(); i++)
				GetChild(i).WriteBytecode(ref state);
			if (sink != null)
				sink.WriteAttribute(ref state);
			state.Serializer.WriteKind(GetNodeType());
		}

		#endregion

		#region Evaluation on the argument stack

		/// <summary>
		/// Pushes the node on the state's argument stack, then its children from the last to the
		/// first, so that the first child is evaluated first.
		/// </summary>
		internal virtual void Visit(ref CalcEngine.EvalState state)
		{
			state.PushArgument(this);
			for (int i = ArgumentCount() - 1; i >= 0; i--)
				GetChild(i).Visit(ref state);
		}

		/// <summary>
		/// Takes the node off the argument stack and leaves its value in one new level. The levels
		/// left by the children are dropped and the node is evaluated whole.
		/// </summary>
		internal virtual void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			state.PopArgument();
			state.PopLevels(ArgumentCount());
			state.PushLevel();
			Emit(ref state, state.CurrentNode2());
		}

		/// <summary>
		/// For a node taken off the argument stack: with evaluateArguments the arguments are
		/// evaluated into a level each (the first one's level, the current one, is kept for the
		/// result; the others stay above it), otherwise they are the levels the children left.
		/// When an argument is an array spread element by element, the result is worked out here
		/// into the first argument's level and false is returned.
		/// </summary>
		internal bool PrepareArguments(ref CalcEngine.EvalState state, bool evaluateArguments)
		{
			state.PopArgument();
			int count = ArgumentCount();
			if (evaluateArguments)
			{
				state.PushLevel();
				for (int i = 0; i < count; i++)
				{
					if (i > 0)
						state.PushLevel();
					GetChild(i).Emit(ref state, state.CurrentNode2());
				}
			}
			if (count == 0)
				return true;
			int start = state.get_SlotIndex() - count + 1;
			bool anyArray = false;
			for (int i = 0; i < count; i++)
				anyArray |= method_56(ref state, GetChild(i), state.get_Slots()[start + i], i);
			if (anyArray)
			{
				EvaluateRangeArgs(ref state, start);
				state.PopLevels(count - 1);
				return false;
			}
			if (evaluateArguments)
				state.PopLevels(count - 1);
			return true;
		}

		#endregion

		#region Numbers added to the running total

		/// <summary>
		/// Adds the node's value, as a number, to the state's running total.
		/// </summary>
		internal virtual void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.runningTotal.method_2(ReadDouble(ref state));
		}

		#endregion

		#region Text

		/// <summary>
		/// Evaluates the node and writes its value as text into buffer.
		/// </summary>
		internal virtual void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			state.PushLevel();
			ResultWriter value = state.CurrentNode2();
			BindTo(ref state, value);
			value.WriteText(ref state, ref buffer);
			state.PopLevel();
		}

		#endregion

		#region Arrays spread element by element

		/// <summary>
		/// Whether argument index takes one element at a time when its value is an array.
		/// </summary>
		internal virtual bool AcceptsArgumentIndex(int index)
		{
			return true;
		}

		/// <summary>
		/// Whether the value of argument (in result) is spread element by element: an array value
		/// always is, a reference only in an array formula. The answer is kept in
		/// result.isCached.
		/// </summary>
		internal bool method_58(ref CalcEngine.EvalState state, FormulaNode argument, ResultWriter result)
		{
			bool spread;
			switch (result.GetKind())
			{
				case ArgumentKind.CellRef:
				case ArgumentKind.CellRangeRef:
				case ArgumentKind.NameRef:
				case ArgumentKind.NameRangeRef:
					spread = true;
					break;
				case ArgumentKind.SheetArea:
				case ArgumentKind.Reference:
				case ArgumentKind.Array2:
				case ArgumentKind.ArrayArea:
					spread = state.get_IsIterating();
					break;
				default:
					spread = false;
					break;
			}
			result.isCached = spread;
			return spread;
		}

		/// <summary>
		/// method_58 for argument number index, when this node takes that argument element by
		/// element (AcceptsArgumentIndex).
		/// </summary>
		internal bool method_56(ref CalcEngine.EvalState state, FormulaNode argument, ResultWriter result, int index)
		{
			if (AcceptsArgumentIndex(index))
				return method_58(ref state, argument, result);
			result.isCached = false;
			return false;
		}

		#endregion
	}
}
