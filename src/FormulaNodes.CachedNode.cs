/*
 * Formula-tree node types that the calc engine evaluates: text concatenation with a length cap, a
 * node that stands in a fixed number for its operand, three division variants, an error constant,
 * four shared marker nodes, and a wrapper that memoizes the result of the node it wraps. Each node
 * offers several evaluation entry points, one per kind of consumer: a ResultWriter, a worksheet
 * ResultSlot, a plain double, the ValueStack or a text buffer. Errors are reported by setting them
 * on the EvalState or writing them into the target. CloneWith rebuilds a node through a
 * NodeVisitor, returns the same instance when nothing changed, and otherwise interns the new node.
 * CachedNode keys its cache on the calc id, the formula source kinds, the array mode and the
 * pending-flags state.
 */
using System;

internal partial class FormulaNodes
{
	internal sealed partial class ConcatenateNode : BinaryNode2
	{
		/// <summary>
		/// Each operand is evaluated into the buffer of its own pushed level, so the two texts do
		/// not share storage. Both levels are released by PopTwoLevels whichever branch runs. The
		/// cap is tested on the sum of both lengths before anything is appended, so an oversized
		/// result is never built; it becomes #VALUE! instead.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			state.PushLevel();
			ResultWriter first = state.CurrentNode2();
			left.EvaluateText(ref state, ref first.struct98_0);
			state.PushLevel();
			ResultWriter second = state.CurrentNode2();
			right.EvaluateText(ref state, ref second.struct98_0);
			if (first.struct98_0.Length() + second.struct98_0.Length() <= SpreadsheetLimits.MaxTextLength)
			{
				first.struct98_0.Append(ref second.struct98_0);
				state.WriteCellResult(ref slot, ref first.struct98_0);
			}
			else
			{
				state.set_Error(SpreadsheetGear.ValueError.Value);
				state.WriteResult(ref slot);
			}
			state.PopTwoLevels();
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			EvaluateText(ref state, ref result.struct98_0);
			result.method_45();
		}

		/// <summary>
		/// Both writers are rendered to text first. When sink is the same object as first, its
		/// buffer already holds the left text, so copying it would be redundant and only the right
		/// text is appended. When the combined length exceeds MaxTextLength, the sink gets #VALUE!
		/// and neither text is written.
		/// </summary>
		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second, ResultSink sink)
		{
			first.WriteToBuffer(ref state);
			second.WriteToBuffer(ref state);
			if (first.struct98_0.Length() + second.struct98_0.Length() <= SpreadsheetLimits.MaxTextLength)
			{
				if (sink != first)
				{
					sink.method_47(ref first.struct98_0);
				}
				sink.AppendText(ref second.struct98_0);
				return;
			}
			sink.method_42(ref state, SpreadsheetGear.ValueError.Value);
		}

		/// <summary>
		/// Builds the concatenated text in a scratch level and then converts it with
		/// GetNumericValue. For example, "1" &amp; "2" gives the text "12", which is read as the
		/// number 12 if GetNumericValue accepts it.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.PushLevel();
			ResultWriter text = state.CurrentNode2();
			EvaluateText(ref state, ref text.struct98_0);
			state.PopLevel();
			return state.GetNumericValue(ref text.struct98_0);
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(ReadDouble(ref state));
		}

		/// <summary>
		/// The left text goes straight into the caller's buffer and only the right text uses a
		/// scratch level. On overflow the buffer is emptied, so the caller sees empty text together
		/// with the #VALUE! error rather than a partial string.
		/// </summary>
		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			left.EvaluateText(ref state, ref buffer);
			state.PushLevel();
			ResultWriter second = state.CurrentNode2();
			right.EvaluateText(ref state, ref second.struct98_0);
			if (buffer.Length() + second.struct98_0.Length() <= SpreadsheetLimits.MaxTextLength)
			{
				buffer.Append(ref second.struct98_0);
			}
			else
			{
				buffer.SetLength(0);
				state.set_Error(SpreadsheetGear.ValueError.Value);
			}
			state.PopLevel();
		}

		/// <summary>
		/// When VisitOperands returns false, this node is reused unchanged. Otherwise a new node
		/// over the possibly replaced operands is built and interned.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode first = left;
			FormulaNode second = right;
			if (!visitor.VisitOperands(ref first, ref second))
			{
				return this;
			}
			return visitor.Intern(new FormulaNodes.ConcatenateNode(first, second));
		}

		internal override void Accept(CalcEngine engine)
		{
			base.AcceptOperands(engine, FunctionFlags.Text | FunctionFlags.flag_15, left, right);
		}

		protected override string OperatorText(ref CalcEngine.EvalState state)
		{
			return "&";
		}
	}

	/// <summary>
	/// Keeps its operand for identity, hashing, flags and cloning. Every evaluation override
	/// returns the stored value and never evaluates the operand.
	/// </summary>
	internal class NumberNode2 : UnaryNode
	{
		/// <summary>
		/// The cast assumes the other node is a NumberNode2. Equality compares only the operand
		/// reference; the stored value plays no part.
		/// </summary>
		internal override bool MatchesNode(FormulaNode node)
		{
			return this.operand == ((FormulaNodes.NumberNode2)node).operand;
		}

		public override int GetHashCode()
		{
			return Hashing.Mix2(this.operand.GetBaseHashCode(), 23);
		}

		/// <summary>
		/// Node type and flags are taken from the operand, with flag_15 cleared.
		/// </summary>
		internal NumberNode2(FormulaNode node, double number) : base(node.GetNodeType(), node.GetFlags() & ~FunctionFlags.flag_15, node)
		{
			this.value = number;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(this.value);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.SetNumber(this.value);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreNumberValue(ref state, this.value);
		}

		internal override void WriteBack(ref CalcEngine.EvalState state)
		{
			state.WriteNumber(this.value);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			return this.value;
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(this.value);
		}

		/// <summary>
		/// Pops the argument that Visit pushed, then pushes a fresh level that holds the number.
		/// The two methods must be called in that order so that the argument stack stays balanced.
		/// </summary>
		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			state.PopArgument();
			state.PushLevel();
			state.CurrentNode2().SetNumber(this.value);
		}

		/// <summary>
		/// The operand is cloned, and a new node is interned only when the clone differs. The same
		/// stored value is carried over to it.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode rebuilt = this.operand.CloneWith(visitor);
			if (rebuilt == this.operand)
			{
				return this;
			}
			return visitor.Intern(new FormulaNodes.NumberNode2(rebuilt, this.value));
		}

		/// <summary>
		/// The operand is accepted first so that its flags are settled before they are passed,
		/// without flag_15, to method_44.
		/// </summary>
		internal override void Accept(CalcEngine engine)
		{
			this.operand.Accept(engine);
			base.method_44(engine, this.operand.GetFlags() & ~FunctionFlags.flag_15);
		}

		internal override void Visit(ref CalcEngine.EvalState state)
		{
			state.PushArgument(this);
		}

		private double value;

		/// <summary>
		/// A variant whose value is fixed at 0. Its writer, slot and write-back paths produce an
		/// empty or blank result instead of a number.
		/// </summary>
		internal class PassThroughResult : NumberNode2
		{
			internal PassThroughResult(FormulaNode node) : base(node, 0.0)
			{
			}

			internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
			{
				result.method_39();
			}

			internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
			{
				result.method_39();
			}

			internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
			{
				slot.SetBlank(state.Book);
			}

			internal override void WriteBack(ref CalcEngine.EvalState state)
			{
				state.WriteEmpty();
			}

			internal override double ReadDouble(ref CalcEngine.EvalState state)
			{
				return 0.0;
			}

			/// <summary>
			/// Unlike the base class, this pushes nothing onto the ValueStack.
			/// </summary>
			internal override void StoreNumber(ref CalcEngine.EvalState state)
			{
			}
		}
	}

	internal class DivideNode : BinaryNode2
	{
		internal DivideNode(FormulaNode first, FormulaNode second) : base(ArgumentTypes.FunctionKind.Divide, FunctionFlags.Number | FunctionFlags.flag_15, first, second)
		{
		}

		/// <summary>
		/// Every DivideNode path reads both operands before testing the divisor. An error from the
		/// left operand is therefore recorded even when the divisor is zero. For example, 6 and 3
		/// give 2, while 6 and 0 give #DIV/0!.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			double dividend = this.left.ReadDouble(ref state);
			double divisor = this.right.ReadDouble(ref state);
			if (divisor != 0.0)
			{
				result.method_54(ref state, dividend / divisor);
				return;
			}
			result.method_42(ref state, SpreadsheetGear.ValueError.Div0);
		}

		internal override void ApplyPair(ref CalcEngine.EvalState state, ResultWriter first, ResultWriter second, ResultSink sink)
		{
			double dividend = first.EvaluateDouble(ref state);
			double divisor = second.EvaluateDouble(ref state);
			if (divisor != 0.0)
			{
				sink.method_54(ref state, dividend / divisor);
				return;
			}
			sink.method_42(ref state, SpreadsheetGear.ValueError.Div0);
		}

		/// <summary>
		/// A nonzero quotient goes through StoreCheckedNumber. A zero divisor writes #DIV/0!
		/// through WriteResultOrError.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			double dividend = this.left.ReadDouble(ref state);
			double divisor = this.right.ReadDouble(ref state);
			if (divisor != 0.0)
			{
				slot.StoreCheckedNumber(ref state, dividend / divisor);
				return;
			}
			state.WriteResultOrError(ref slot, SpreadsheetGear.ValueError.Div0);
		}

		/// <summary>
		/// The quotient is checked by ValidateNumber. On a zero divisor, 0.0 is returned with
		/// #DIV/0! set on the state, so callers must check the state rather than the returned
		/// number.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			double dividend = this.left.ReadDouble(ref state);
			double divisor = this.right.ReadDouble(ref state);
			if (divisor != 0.0)
			{
				return state.ValidateNumber(dividend / divisor);
			}
			state.set_Error(SpreadsheetGear.ValueError.Div0);
			return 0.0;
		}

		/// <summary>
		/// The raw quotient is pushed without validation. On a zero divisor nothing is pushed and
		/// only the error is set.
		/// </summary>
		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			double dividend = this.left.ReadDouble(ref state);
			double divisor = this.right.ReadDouble(ref state);
			if (divisor != 0.0)
			{
				state.ValueStack.Push(dividend / divisor);
				return;
			}
			state.set_Error(SpreadsheetGear.ValueError.Div0);
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode first = this.left;
			FormulaNode second = this.right;
			if (!visitor.VisitOperands(ref first, ref second))
			{
				return this;
			}
			return visitor.Intern(new FormulaNodes.DivideNode(first, second));
		}

		protected override string OperatorText(ref CalcEngine.EvalState state)
		{
			return "/";
		}
	}

	/// <summary>
	/// Divides a stored constant by the right operand. The left operand is kept for structure and
	/// cloning but is never read by these overrides. For example, dividend 1 and right 4 give 0.25.
	/// </summary>
	internal class ReverseDivideNode : DivideNode
	{
		internal ReverseDivideNode(FormulaNode first, FormulaNode second, double constant) : base(first, second)
		{
			this.dividend = constant;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			double divisor = this.right.ReadDouble(ref state);
			if (divisor != 0.0)
			{
				result.method_54(ref state, this.dividend / divisor);
				return;
			}
			result.method_42(ref state, SpreadsheetGear.ValueError.Div0);
		}

		/// <summary>
		/// The supplied argument supplies the divisor; the dividend is the stored constant.
		/// </summary>
		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			double divisor = argument.EvaluateDouble(ref state);
			if (divisor != 0.0)
			{
				sink.method_54(ref state, this.dividend / divisor);
				return;
			}
			sink.method_42(ref state, SpreadsheetGear.ValueError.Div0);
		}

		/// <summary>
		/// Uses the right operand as the single varying input, because the dividend is fixed.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			base.EvaluateSingle(ref state, result, this.right);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			double divisor = this.right.ReadDouble(ref state);
			if (divisor != 0.0)
			{
				slot.StoreCheckedNumber(ref state, this.dividend / divisor);
				return;
			}
			state.WriteResultOrError(ref slot, SpreadsheetGear.ValueError.Div0);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			double divisor = this.right.ReadDouble(ref state);
			if (divisor != 0.0)
			{
				return state.ValidateNumber(this.dividend / divisor);
			}
			state.set_Error(SpreadsheetGear.ValueError.Div0);
			return 0.0;
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			double divisor = this.right.ReadDouble(ref state);
			if (divisor != 0.0)
			{
				state.ValueStack.Push(this.dividend / divisor);
				return;
			}
			state.set_Error(SpreadsheetGear.ValueError.Div0);
		}

		/// <summary>
		/// The constant dividend is carried into the rebuilt node.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode first = this.left;
			FormulaNode second = this.right;
			if (!visitor.VisitOperands(ref first, ref second))
			{
				return this;
			}
			return visitor.Intern(new FormulaNodes.ReverseDivideNode(first, second, this.dividend));
		}

		private readonly double dividend;
	}

	/// <summary>
	/// Divides the left operand by a stored constant. Only left is evaluated and right is kept for
	/// structure. For example, left 9 and divisor 4 give 2.25.
	/// </summary>
	internal class DivideByConstantNode : DivideNode
	{
		internal DivideByConstantNode(FormulaNode first, FormulaNode second, double constant) : base(first, second)
		{
			this.divisor = constant;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			// The result is written through method_54, as in the base class.
			result.method_54(ref state, this.left.ReadDouble(ref state) / this.divisor);
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState state, ResultWriter argument, ResultSink sink)
		{
			sink.method_54(ref state, argument.EvaluateDouble(ref state) / this.divisor);
		}

		/// <summary>
		/// Uses the left operand as the single varying input, because the divisor is fixed.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			base.EvaluateSingle(ref state, result, this.left);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.StoreCheckedNumber(ref state, this.left.ReadDouble(ref state) / this.divisor);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			// ReadDouble validates the quotient, but StoreNumber below pushes it unvalidated,
			// matching the base class.
			return state.ValidateNumber(this.left.ReadDouble(ref state) / this.divisor);
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.ValueStack.Push(this.left.ReadDouble(ref state) / this.divisor);
		}

		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode first = this.left;
			FormulaNode second = this.right;
			if (!visitor.VisitOperands(ref first, ref second))
			{
				return this;
			}
			// The constant divisor is carried into the rebuilt node.
			return visitor.Intern(new FormulaNodes.DivideByConstantNode(first, second, this.divisor));
		}

		private readonly double divisor;
	}

	/// <summary>
	/// A constant that yields a fixed ValueError on every evaluation path.
	/// </summary>
	internal class ErrorNode : FormulaNode
	{
		/// <summary>
		/// Equality is reference identity, so two error nodes holding the same error are still
		/// distinct.
		/// </summary>
		internal override bool MatchesNode(FormulaNode node)
		{
			return this == node;
		}

		/// <summary>
		/// The hash mixes the base hash, the node type and the error value.
		/// </summary>
		public override int GetHashCode()
		{
			return Hashing.Mix3(this.GetBaseHashCode(), (int)this.GetNodeType(), (int)this.error);
		}

		internal ErrorNode(SpreadsheetGear.ValueError value) : base(ArgumentTypes.FunctionKind.ErrorConstant, FunctionFlags.Constant | FunctionFlags.Error, 0)
		{
			this.error = value;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.method_42(ref state, this.error);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.method_42(ref state, this.error);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			slot.SetError(state.Book, this.error);
		}

		/// <summary>
		/// Sets the error on the state and returns 0.0 as a placeholder value.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			state.set_Error(this.error);
			return 0.0;
		}

		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			state.set_Error(this.error);
		}

		/// <summary>
		/// Clears the buffer so that no stale text accompanies the error.
		/// </summary>
		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			state.set_Error(this.error);
			buffer.SetLength(0);
		}

		/// <summary>
		/// The node is reused unless the visitor demands copies. In that case the node for the same
		/// error is obtained through method_0().GetError and interned.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			if (!visitor.AlwaysCopy())
			{
				return this;
			}
			return visitor.Intern(visitor.method_0().GetError(this.error));
		}

		internal override void Accept(CalcEngine engine)
		{
			base.method_44(engine, FunctionFlags.Constant | FunctionFlags.Error);
		}

		/// <summary>
		/// The error is written as the active calculator's text for it, wrapped in the prefix and
		/// suffix that depend on the parent node.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
		{
			FormulaNode.WritePrefix(parent, ref buffer);
			buffer.Append(state.GetActiveCalculator().ErrorText(this.error));
			FormulaNode.WriteSuffix(parent, ref buffer);
		}

		/// <summary>
		/// Serialized as the node kind followed by one byte holding the worksheet error code.
		/// </summary>
		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			state.Serializer.WriteKind(this.GetNodeType());
			state.Serializer.WriteByte((int)Worksheet2.ToErrorCode(this.error));
		}

		private readonly SpreadsheetGear.ValueError error;
	}

	/// <summary>
	/// The constructor is private, so only the four static instances exist, and equality is by
	/// reference.
	/// </summary>
	internal sealed class BooleanNode : FormulaNode
	{
		private BooleanNode(bool isTruthy, bool isInverted) : base(ArgumentTypes.FunctionKind.None, 0, 0)
		{
			this.truthy = isTruthy;
			this.inverted = isInverted;
		}

		internal override bool MatchesNode(FormulaNode node)
		{
			return this == node;
		}

		/// <summary>
		/// Acts only when the current slot's TryVisit succeeds. The current level is then evaluated
		/// into the cursor's array element, and the level and argument are popped. Inverted
		/// instances then complete the array provider, finally or partially according to IsFinal.
		/// Truthy instances then reset the state.
		/// </summary>
		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			if (state.Slots[state.SlotIndex].TryVisit(ref state))
			{
				state.CurrentNode2().Evaluate(ref state, ref state.evalCursor.method_50()[state.evalCursor.method_53()]);
				state.PopLevel();
				state.PopArgument();
				if (this.inverted)
				{
					if (state.IsFinal)
					{
						ArrayProvider.CompleteFinal(ref state);
					}
					else
					{
						ArrayProvider.CompletePartial(ref state);
					}
				}
				if (this.truthy)
				{
					state.ResetState();
				}
			}
		}

		/// <summary>
		/// Maps either instance to the inverted instance with the same truthy value.
		/// </summary>
		internal FormulaNode Select()
		{
			if (!this.truthy)
			{
				return InvertedFalseValue;
			}
			return InvertedTrueValue;
		}

		/// <summary>
		/// As a value, every instance yields #N/A.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			result.method_42(ref state, SpreadsheetGear.ValueError.NA);
		}

		/// <summary>
		/// Shared singletons are never copied, and Accept has nothing to register.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			return this;
		}

		internal override void Accept(CalcEngine engine)
		{
		}

		/// <summary>
		/// A marker has no formula text; it is written as the value it gives, #N/A.
		/// </summary>
		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
		{
			buffer.Append(state.GetActiveCalculator().ErrorText(SpreadsheetGear.ValueError.NA));
		}

		private bool truthy;

		private bool inverted;

		internal static readonly BooleanNode TrueValue = new BooleanNode(true, false);

		internal static readonly BooleanNode FalseValue = new BooleanNode(false, false);

		internal static readonly BooleanNode InvertedTrueValue = new BooleanNode(true, true);

		internal static readonly BooleanNode InvertedFalseValue = new BooleanNode(false, true);
	}

	/// <summary>
	/// Wraps one inner node and memoizes its last result. A numeric result is held in cachedValue;
	/// any other result is held as a copy in cacheCell. ReadCacheKey decides whether the cache is
	/// current. Every read path re-checks the key with MatchesActive after fetching the value, and
	/// falls back to the base or inner evaluation on a miss.
	/// </summary>
	internal sealed class CachedNode : FormulaNode
	{
		/// <summary>
		/// Two wrappers match if they are the same instance, or if they share the same inner node
		/// and that node is not volatile. Volatile results must not be shared.
		/// </summary>
		internal override bool MatchesNode(FormulaNode node)
		{
			CachedNode other = (CachedNode)node;
			return other == this || (this.innerNode == other.innerNode && (this.innerNode.GetFlags() & FunctionFlags.Volatile) == 0);
		}

		/// <summary>
		/// Mirrors MatchesNode. A non-volatile wrapper hashes from its inner node, so equal
		/// wrappers hash alike; a volatile one uses its own base hash.
		/// </summary>
		public override int GetHashCode()
		{
			if ((this.GetFlags() & FunctionFlags.Volatile) == 0)
			{
				return Hashing.Mix2(this.innerNode.GetBaseHashCode(), 23);
			}
			return this.GetBaseHashCode();
		}

		/// <summary>
		/// activeFlags starts at 1 so that ReadCacheKey can return a nonzero key. cacheStamp starts
		/// at 0, so the first read is treated as a miss.
		/// </summary>
		internal CachedNode(FormulaNode inner) : base(inner.GetNodeType(), inner.GetFlags() & ~FunctionFlags.flag_15, 1)
		{
			this.innerNode = inner;
			this.activeFlags = 1;
		}

		/// <summary>
		/// There is exactly one child, so the index is ignored.
		/// </summary>
		internal override FormulaNode GetChild(int index)
		{
			return this.innerNode;
		}

		internal override void SetChild(int index, FormulaNode node)
		{
			this.innerNode = node;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, ResultWriter result)
		{
			this.EvaluateCached(ref state, result, false);
		}

		internal override void Emit(ref CalcEngine.EvalState state, ResultWriter result)
		{
			this.EvaluateCached(ref state, result, true);
		}

		/// <summary>
		/// On a hit the cached value is written into result. On a miss with no error pending, the
		/// inner node is evaluated and its result is stored. Otherwise the inner node is evaluated
		/// without caching. asArray selects Emit over BindTo, and the cache remembers which mode
		/// produced it.
		/// </summary>
		private void EvaluateCached(ref CalcEngine.EvalState state, ResultWriter result, bool asArray)
		{
			int key = this.ReadCacheKey(ref state, asArray);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				if (cached == null)
				{
					// The number is written before the recheck. If the recheck fails, control
					// reaches the uncached evaluation at the end, which overwrites it.
					result.SetNumber(this.cachedValue);
					if (this.MatchesActive(key))
					{
						return;
					}
				}
				else if (this.MatchesActive(key))
				{
					result.CopyFrom(ref state, cached, true);
					return;
				}
			}
			else if (state.IsErrorFree())
			{
				// The formula source is recorded so that the result is cached only if the inner
				// evaluation ends on the same source it began with.
				BlockNode source = state.FormulaSource();
				try
				{
					key = this.activeFlags;
					if (!asArray)
					{
						this.innerNode.BindTo(ref state, result);
					}
					else
					{
						this.innerNode.Emit(ref state, result);
					}
					if (source == state.FormulaSource())
					{
						// The stamp and cell are cleared first, so any early return below leaves
						// the cache invalid.
						this.cacheStamp = 0;
						this.cacheCell = null;
						// A pending state error is folded into the result before it is stored.
						if (state.HasError())
						{
							result.method_1(state.get_Error());
						}
						if (result.method_5())
						{
							this.cachedValue = result.method_14();
						}
						else
						{
							// A lazy inner node that yields an array is not cached when the
							// cursor's method_45 is true, when no ArrayProvider sits at the
							// cursor, or when the provider is dynamic. The stamp stays 0 in each
							// case.
							if (this.innerNode.IsLazy() && result.IsArrayKind())
							{
								if (state.evalCursor.method_45())
								{
									return;
								}
								ArrayProvider provider = state.evalCursor.FormulaAtCursor() as ArrayProvider;
								if (provider == null)
								{
									return;
								}
								if (provider.IsDynamic())
								{
									return;
								}
							}
							this.cacheCell = new FormulaNodes.ResultWriter();
							this.cacheCell.CopyFrom(ref state, result, false);
						}
						// Records the conditions that ReadCacheKey compares on later reads: array
						// mode, pending flags, source kinds, and the stamp from ResetCalcIdFlag.
						this.cachedTruthy = asArray;
						this.cachedInverted = state.HasPendingFlags();
						this.SetRowKind(source.Kind());
						this.SetColumnKind(source.GroupKind());
						this.cacheStamp = state.Compiler.ResetCalcIdFlag();
						return;
					}
				}
				finally
				{
					// activeFlags is restored even if the inner evaluation throws.
					this.activeFlags = key;
				}
				return;
			}
			// Reached on a key that failed its recheck, or when errors are already pending. The
			// inner node is evaluated and nothing is cached.
			if (!asArray)
			{
				this.innerNode.BindTo(ref state, result);
				return;
			}
			this.innerNode.Emit(ref state, result);
		}

		/// <summary>
		/// On a numeric hit, returns the sign of the cached value. For example, -2.5 gives -1 and 3
		/// gives 1, while 0 and NaN both give 0, because !(number &lt; 0) holds for them. A cached
		/// cell is used only when IsSimple is true.
		/// </summary>
		internal override int ReadCount(ref CalcEngine.EvalState state)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				if (cached == null)
				{
					double number = this.cachedValue;
					if (this.MatchesActive(key))
					{
						if (number > 0.0)
						{
							return 1;
						}
						if (!(number < 0.0))
						{
							return 0;
						}
						return -1;
					}
				}
				else if (this.MatchesActive(key) && cached.IsSimple())
				{
					return cached.CompareToValue(ref state);
				}
			}
			return base.ReadCount(ref state);
		}

		/// <summary>
		/// Compares the cached number with value through MathHelper.Compare; a cached cell is used
		/// only when IsSimple is true.
		/// </summary>
		internal override int ReadNumberCount(ref CalcEngine.EvalState state, ref double value)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				if (cached == null)
				{
					double number = this.cachedValue;
					if (this.MatchesActive(key))
					{
						return global::MathHelper.Compare(ref number, ref value);
					}
				}
				else if (this.MatchesActive(key) && cached.IsSimple())
				{
					return cached.CompareDouble(ref state, ref value);
				}
			}
			return base.ReadNumberCount(ref state, ref value);
		}

		/// <summary>
		/// other compares itself against the cached number, so the result is negated to express
		/// this node relative to other.
		/// </summary>
		internal override int ReadNodeInto(ref CalcEngine.EvalState state, FormulaNode other)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				if (cached == null)
				{
					double number = this.cachedValue;
					if (this.MatchesActive(key))
					{
						return -other.ReadNumberCount(ref state, ref number);
					}
				}
				else if (this.MatchesActive(key))
				{
					if (cached.IsSimple())
					{
						return cached.CompareNegated(ref state, other);
					}
				}
			}
			return base.ReadNodeInto(ref state, other);
		}

		/// <summary>
		/// Both branches require other to be simple. The numeric branch negates other's comparison,
		/// for the same reason as in ReadNodeInto.
		/// </summary>
		internal override int ReadCell(ref CalcEngine.EvalState state, ResultWriter other)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				if (cached == null)
				{
					double number = this.cachedValue;
					if (this.MatchesActive(key) && other.IsSimple())
					{
						return -other.CompareDouble(ref state, ref number);
					}
				}
				else if (this.MatchesActive(key) && other.IsSimple())
				{
					return cached.CompareWith(ref state, other);
				}
			}
			return base.ReadCell(ref state, other);
		}

		/// <summary>
		/// Uses the same sign logic as ReadCount, but delegates to CompareNumber for a cached cell.
		/// </summary>
		internal override int ReadLength(ref CalcEngine.EvalState state)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				if (cached == null)
				{
					double number = this.cachedValue;
					if (this.MatchesActive(key))
					{
						if (number > 0.0)
						{
							return 1;
						}
						if (!(number < 0.0))
						{
							return 0;
						}
						return -1;
					}
				}
				else if (this.MatchesActive(key) && cached.IsSimple())
				{
					return cached.CompareNumber(ref state);
				}
			}
			return base.ReadLength(ref state);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				if (cached == null)
				{
					double value = this.cachedValue;
					if (this.MatchesActive(key))
					{
						slot.StoreNumberValue(ref state, value);
						return;
					}
				}
				else if (this.MatchesActive(key))
				{
					cached.Evaluate(ref state, ref slot);
					return;
				}
			}
			base.ReadCoordinate(ref state, ref slot);
		}

		/// <summary>
		/// A numeric hit is written with WriteNumber; a cached cell pushes itself through
		/// PushToState.
		/// </summary>
		internal override void WriteBack(ref CalcEngine.EvalState state)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				if (cached == null)
				{
					double number = this.cachedValue;
					if (this.MatchesActive(key))
					{
						state.WriteNumber(number);
						return;
					}
				}
				else if (this.MatchesActive(key))
				{
					cached.PushToState(ref state);
					return;
				}
			}
			base.WriteBack(ref state);
		}

		/// <summary>
		/// The value is read before the recheck. If the recheck fails, the value is discarded and
		/// the base path recomputes it.
		/// </summary>
		internal override bool ReadBool(ref CalcEngine.EvalState state)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				bool result = (cached == null) ? (this.cachedValue != 0.0) : cached.EvaluateBoolean(ref state);
				if (this.MatchesActive(key))
				{
					return result;
				}
			}
			return base.ReadBool(ref state);
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				double result = (cached == null) ? this.cachedValue : cached.EvaluateDouble(ref state);
				if (this.MatchesActive(key))
				{
					return result;
				}
			}
			return base.ReadDouble(ref state);
		}

		/// <summary>
		/// A numeric hit is pushed directly, while a cached cell writes its own result.
		/// </summary>
		internal override void StoreNumber(ref CalcEngine.EvalState state)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				if (cached == null)
				{
					double number = this.cachedValue;
					if (this.MatchesActive(key))
					{
						state.ValueStack.Push(number);
						return;
					}
				}
				else if (this.MatchesActive(key))
				{
					cached.WriteResult(ref state);
					return;
				}
			}
			base.StoreNumber(ref state);
		}

		/// <summary>
		/// On a numeric hit the buffer is cleared and the number is formatted with AppendNumber
		/// using the workbook calculator.
		/// </summary>
		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			int key = this.ReadCacheKey(ref state, false);
			if (key != 0)
			{
				ResultWriter cached = this.cacheCell;
				if (cached == null)
				{
					double number = this.cachedValue;
					if (this.MatchesActive(key))
					{
						buffer.SetLength(0);
						buffer.AppendNumber(number, 15, state.GetWorkbookCalculator());
						return;
					}
				}
				else if (this.MatchesActive(key))
				{
					cached.WriteText(ref state, ref buffer);
				}
			}
			base.EvaluateText(ref state, ref buffer);
		}

		/// <summary>
		/// The wrapper is dropped and the rebuilt node is returned unless its flags, masked to
		/// flag_5, flag_6 and flag_15, equal exactly flag_6 and flag_15. An unchanged, non-lazy
		/// wrapper is reused; otherwise a new wrapper is interned.
		/// </summary>
		internal override FormulaNode CloneWith(NodeVisitor visitor)
		{
			FormulaNode rebuilt = this.innerNode.CloneWith(visitor);
			if ((rebuilt.GetFlags() & (FunctionFlags.flag_5 | FunctionFlags.flag_6 | FunctionFlags.flag_15)) != (FunctionFlags.flag_6 | FunctionFlags.flag_15))
			{
				return rebuilt;
			}
			if (rebuilt == this.innerNode && !this.IsLazy())
			{
				return this;
			}
			return visitor.Intern(new FormulaNodes.CachedNode(rebuilt));
		}

		/// <summary>
		/// Resolve, Visit, text, bytecode and compile all forward to the inner node, so the wrapper
		/// leaves no trace in formula text or serialized output.
		/// </summary>
		internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int index, FormulaNodes.EvalMode mode)
		{
			return this.innerNode.Resolve(ref state, index, mode);
		}

		/// <summary>
		/// A volatile wrapper is removed from the engine before its flags are recomputed by
		/// method_44. It is tracked again afterwards only if it is still volatile.
		/// </summary>
		internal override void Accept(CalcEngine engine)
		{
			if ((this.GetFlags() & FunctionFlags.Volatile) != 0)
			{
				engine.RemoveFormulaCell(this);
			}
			this.GetFlags();
			this.innerNode.Accept(engine);
			base.method_44(engine, this.innerNode.GetFlags() & ~FunctionFlags.flag_15);
			// flag_5 sets pendingSign to -1, which makes ReadCacheKey fail every time and so
			// disables the cache for this node.
			this.pendingSign = 0;
			if ((this.GetFlags() & FunctionFlags.flag_5) != 0)
			{
				this.pendingSign = -1;
			}
			if ((this.GetFlags() & FunctionFlags.Volatile) != 0)
			{
				engine.AddTrackedExpression(this);
			}
		}

		internal override void Visit(ref CalcEngine.EvalState state)
		{
			this.innerNode.Visit(ref state);
		}

		/// <summary>
		/// Clearing the stamp invalidates the cache without discarding cachedValue or cacheCell.
		/// </summary>
		internal override void Reset()
		{
			this.cacheStamp = 0;
			base.Reset();
		}

		internal void ClearStamp()
		{
			this.cacheStamp = 0;
		}

		internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode parent, ref CharBuffer buffer)
		{
			this.innerNode.WriteFormulaText(ref state, parent, ref buffer);
		}

		internal override void WriteBytecode(ref CalcEngine.EvalState state)
		{
			this.innerNode.WriteBytecode(ref state);
		}

		internal override void Compile(ref CalcEngine.EvalState state, FormulaNodes.CodeSink sink)
		{
			this.innerNode.Compile(ref state, sink);
		}

		/// <summary>
		/// The source kinds are stored in single bytes to keep the node small.
		/// </summary>
		private CalcLevel GetRowKind()
		{
			return (CalcLevel)this.cachedRow;
		}

		private void SetRowKind(CalcLevel level)
		{
			this.cachedRow = (byte)level;
		}

		private CalcLevel GetColumnKind()
		{
			return (CalcLevel)this.cachedColumn;
		}

		private void SetColumnKind(CalcLevel level)
		{
			this.cachedColumn = (byte)level;
		}

		/// <summary>
		/// Detects a change of activeFlags between reading the key and using the cached value.
		/// </summary>
		private bool MatchesActive(int key)
		{
			return key == this.activeFlags;
		}

		/// <summary>
		/// The differences and flags are ORed together, so the result is negative if any single
		/// term is negative. The hit conditions are: the stamp is at least the current calc id,
		/// both source kinds are at least the cached ones, pendingSign and activeFlags are
		/// non-negative, and array mode and pending flags match. For example, stamp 5 with calc id
		/// 5, equal kinds and active 1 give 1, a hit. The same stamp with calc id 6 gives 5 - 6 =
		/// -1, a miss that returns 0.
		/// </summary>
		private int ReadCacheKey(ref CalcEngine.EvalState state, bool asArray)
		{
			int active = this.activeFlags;
			int sign = this.pendingSign;
			BlockNode source = state.FormulaSource();
			if (((this.cacheStamp - state.Compiler.GetCalcId() | (int)source.Kind() - (int)this.GetRowKind() | (int)source.GroupKind() - (int)this.GetColumnKind() | sign | active) >= 0 && this.cachedTruthy == asArray && this.cachedInverted == state.HasPendingFlags()))
			{
				return active;
			}
			return 0;
		}

		private byte cachedRow;

		private byte cachedColumn;

		private bool cachedTruthy;

		private bool cachedInverted;

		private sbyte pendingSign;

		/// <summary>
		/// Set from ResetCalcIdFlag when a result is cached, and cleared to 0 whenever the cache is
		/// invalidated.
		/// </summary>
		private int cacheStamp;

		/// <summary>
		/// Returned by ReadCacheKey as the key, and restored after each caching evaluation.
		/// </summary>
		private int activeFlags;

		/// <summary>
		/// Holds numeric results; it is meaningful only while cacheCell is null.
		/// </summary>
		private double cachedValue;

		private FormulaNode innerNode;

		/// <summary>
		/// A copy of the last non-numeric result; null means the cached result is cachedValue.
		/// </summary>
		private ResultWriter cacheCell;
	}

	internal abstract partial class VariadicFunction : ArgumentNode
	{
		/// <summary>
		/// The argument nodes of the call; their count is kept separately in argumentCount as a
		/// short.
		/// </summary>
		protected readonly FormulaNode[] arguments;

		protected readonly short argumentCount;
	}
}
