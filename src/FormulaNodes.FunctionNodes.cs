/*
 * Builds the formula-tree nodes for function calls and turns them into text, bytecode and values.
 * ArgumentNode matches, hashes, prints and compiles any argument list from FunctionId,
 * ArgumentCount and GetChild. VariadicFunction keeps its children in an array, and UnaryFunction
 * keeps a single operand. The concrete nodes call a custom function, build reference text from row
 * and column numbers, combine logicals, or map one number. Evaluation flows through the
 * CalcEngine.EvalState passed by reference, which carries result slots, pushed levels, the error
 * state and the Iteration accumulator. The AND node saves that accumulator, reuses it and restores
 * it.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

using SpreadsheetGear;
using SpreadsheetGear.CustomFunctions;

internal partial class FormulaNodes
{
    /// <summary>
    /// Base for nodes whose children are function arguments. Subclasses supply the id, the children
    /// and the count, and this class derives matching, hashing, text and bytecode from those three.
    /// </summary>
    internal abstract class ArgumentNode : FormulaNode
    {
        /// <summary>
        /// The id is used for node matching and hashing, for the name lookup in
        /// CalcEngine.FunctionTable, and as the UInt16 written by Compile.
        /// </summary>
        [SpecialName]
        internal abstract int FunctionId();

        /// <summary>
        /// Children are compared by reference, so two nodes match only when they share the same
        /// child instances. node must be an ArgumentNode or the cast throws.
        /// </summary>
        internal override bool MatchesNode(FormulaNode node)
        {
            ArgumentNode Obj = (ArgumentNode)node;

            // Nodes with different ids never match, whatever their children are. Only this node's
            // ArgumentCount children are walked.
            if (FunctionId() == Obj.FunctionId())
            {
                int Length = ArgumentCount();
                for (int i = 0; i < Length; i++)
                    if (!System.Object.ReferenceEquals(this.GetChild(i), Obj.GetChild(i)))
                        return false;
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked {
                // Node type, count, id and then each child's base hash are mixed in that order.
                // Two nodes that share id, node type and child instances get the same hash.
                // unchecked lets the mixing wrap on overflow instead of throwing.
                int length = ArgumentCount();
                int hash = (Int32)(this.GetNodeType());
                hash = Hashing.Mix2(hash, length);
                hash = Hashing.Mix2(hash, this.FunctionId());
                for (int i = 0; i < length; ++i)
                    hash = Hashing.Mix2(hash, this.GetChild(i).GetBaseHashCode());
                return hash;
            }
        }

        protected ArgumentNode(ArgumentTypes.FunctionKind code, FunctionFlags modifiers, int length) : base(code, modifiers, length)
        {
        }
        /// <summary>
        /// vars carries the flags gathered from the children. VariadicFunction passes their OR, and
        /// UnaryFunction passes its child's flags.
        /// </summary>
        protected ArgumentNode(ArgumentTypes.FunctionKind code, FunctionFlags modifers, FunctionFlags vars, int length) : base(code, modifers, vars, length)
        {
        }

        internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState A_0, int A_1, EvalMode A_2)
        {
            // Starts from the result kind of this node's own flags and ANDs in each child's
            // Resolve result. A bit survives only if the node and all of its children keep it.
            FormulaNode.EvalResult fVarInfo = FormulaNode.GetResultKind(this.GetFlags());
            int num = this.ArgumentCount();
            for (int i = 0; i < num; i++)
                fVarInfo &= GetChild(i).Resolve(ref A_0, A_1, A_2);
            return fVarInfo;
        }

        internal override void WriteFormulaText(ref CalcEngine.EvalState state, FormulaNode node, ref CharBuffer text)
        {
            // Prefix, function name, operand suffix and node suffix all come before the opening
            // parenthesis. Children receive null in place of node.
            FormulaNode.WritePrefix(node, ref text);
            ApplyFunctionInfo(ref state, ref text);
            WriteOperandSuffix(ref state, ref text);
            FormulaNode.WriteSuffix(node, ref text);

            text.Append('(');
            int num = ArgumentCount();
            for (int i = 0; i < num; i++)
            {
                // The calculator's list separator goes between arguments only, so three arguments
                // get two separators.
                if (i > 0)
                    text.Append(state.GetActiveCalculator().ListSeparator());
                GetChild(i).WriteFormulaText(ref state, null, ref text);
            }
            text.Append(')');
        }

        internal override void WriteBytecode(ref CalcEngine.EvalState state)
        {
            // No CodeSink is passed, so no attribute is written ahead of the call token.
            Compile(ref state, null);
        }

        internal override void Compile(ref CalcEngine.EvalState state, CodeSink A_1)
        {
            int num = ArgumentCount();
            // With 31 or more arguments, no child is written. The node compiles to an
            // ErrorConstant token carrying the code of ValueError.Value.
            if (num <= 30)
            {
                // Children are written before the call token, so their operands precede the
                // function in the token stream.
                for (int i = 0; i < num; i++)
                    GetChild(i).WriteBytecode(ref state);
                if (A_1 != null)
                    A_1.WriteAttribute(ref state);
                state.TokenWriter.WriteKind(this.GetNodeType());
                // FunctionVar writes the argument count as a byte, then the id. Function writes
                // only the id. Any other kind writes the byte 16 followed by two zero bytes.
                switch (NormalizeOperator(this.GetNodeType()))
                {
                    case ArgumentTypes.FunctionKind.FunctionVar:
                    {
                        state.TokenWriter.WriteByte(this.ArgumentCount());
                        state.TokenWriter.WriteUInt16(this.FunctionId());
                        break;
                    }
                    case ArgumentTypes.FunctionKind.Function:
                    {
                        state.TokenWriter.WriteUInt16(this.FunctionId());
                        break;
                    }
                    default:
                    {
                        state.TokenWriter.WriteByte(16);
                        state.TokenWriter.WriteZeros(2);
                        break;
                    }
                }
            }
            else
            {
                state.TokenWriter.WriteKind(ArgumentTypes.FunctionKind.ErrorConstant);
                state.TokenWriter.WriteByte((int)Worksheet2.ToErrorCode(ValueError.Value));
            }
        }

        [Conditional("DEBUG")]
        protected void Trace(ref CalcEngine.EvalState state)
        {
        }
        protected virtual void ApplyFunctionInfo(ref CalcEngine.EvalState state, ref CharBuffer text)
        {
            // Prints the name stored in CalcEngine.FunctionTable at this node's id. Subclasses can
            // override this to print something else.
            CharBuffer str = CalcEngine.FunctionTable[FunctionId()].Name();
            text.Append(ref str);
        }
    }

    internal abstract partial class VariadicFunction : ArgumentNode
    {
        /// <summary>
        /// Child flags are combined unless defaultValue is 255 and the modifiers carry Error. In
        /// that case only None is passed on.
        /// </summary>
        internal VariadicFunction(ArgumentTypes.FunctionKind code, FunctionFlags modifiers, FormulaNode[] children, int defaultValue) : base(code, modifiers, defaultValue != 255 || (modifiers & FunctionFlags.Error) == 0 ? CombineFlags(children) : FunctionFlags.None, children.Length)
        {
            // The caller's array is stored by reference, not copied, so SetChild writes into that
            // same array.
            arguments = children;
            // The last constructor argument becomes the id returned by FunctionId, narrowed to
            // short. AddressNode passes 219 and LogicalAndNode passes 36.
            argumentCount = (short)defaultValue;
        }

        [SpecialName]
        internal override FormulaNode GetChild(int index)
        {
            return arguments[index];
        }

        [SpecialName]
        internal override void SetChild(int index, FormulaNode value)
        {
            arguments[index] = value;
        }

        [SpecialName]
        internal override int FunctionId()
        {
            // Returns the stored id, not the number of children.
            return argumentCount;
        }

        internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState A_0, int A_1, EvalMode A_2)
        {
            // Same combination as ArgumentNode.Resolve, but it reads the children array directly.
            FormulaNode.EvalResult fVarInfo = FormulaNode.GetResultKind(this.GetFlags());
            int num = this.ArgumentCount();
            for (int i = 0; i < num; i++)
                fVarInfo &= this.arguments[i].Resolve(ref A_0, A_1, A_2);
            return fVarInfo;
        }

        /// <summary>
        /// Works like Resolve, except that the child at index A_3 is resolved with mode A_4 and all
        /// others with A_2. For example, A_3 = 1 changes the mode only for the second argument. An
        /// A_3 outside the child range makes this identical to Resolve.
        /// </summary>
        internal FormulaNode.EvalResult GetFlagsOverridingArgument(ref CalcEngine.EvalState state, int A_1, EvalMode A_2, int A_3, EvalMode A_4)
        {
            FormulaNode.EvalResult fVarInfo =	FormulaNode.GetResultKind(this.GetFlags());
            int num = this.ArgumentCount();
            for (int i = 0; i < num; i++)
                fVarInfo &= arguments[i].Resolve(ref state, A_1, i == A_3 ? A_4 : A_2);
            return fVarInfo;
        }

        internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
        {
			EvaluateMany(ref A_0, A_1, this.arguments);
        }

		internal override FormulaNode CloneWith(NodeVisitor A_0)
		{
		    // If the visitor returns the same array instance, no child changed and this node is
		    // reused. Otherwise a new node is created from the same kind and id with the new
		    // children, then interned by the visitor.
		    FormulaNode[] array = A_0.VisitArguments(arguments);
		    if (object.ReferenceEquals(array, arguments))
		        return this;
            return A_0.Intern(A_0.method_0().CreateFunction(this.GetNodeType(), this.FunctionId(), array, A_0.Mode(), A_0.Workbook()));
		}

        internal override void Accept(CalcEngine A_0)
        {
             // Default flags for a variadic numeric function. AddressNode and LogicalAndNode pass
             // their own.
             method_50(A_0, FunctionFlags.Number | FunctionFlags.flag_15, this.arguments);
        }

        internal override void Visit(ref CalcEngine.EvalState A_0)
        {
            // Pushes this node, then visits the children from last to first; three arguments are
            // visited as 2, 1, 0.
            A_0.PushArgument(this);
            int i = this.ArgumentCount();
            while (0 < i)
            {
                i--;
                this.arguments[i].Visit(ref A_0);
            }
        }

        virtual internal bool ReturnsArray2()
        {
            return false;
        }

        /// <summary>
        /// ORs all child flags together. An empty array gives FunctionFlags.None.
        /// </summary>
        private static FunctionFlags CombineFlags(FormulaNode[] children)
        {
            FunctionFlags fOpType = FunctionFlags.None;
            for (int i = 0; i < children.Length; i++)
                fOpType |= children[i].GetFlags();
            return fOpType;
        }
    }

	/// <summary>
	/// Calls a custom Function found through targetNode. The search follows first children until it
	/// reaches a CellReference or AreaReferenceNode, and that reference's Function is used. The
	/// Function's volatility and return type decide this node's flags, and its absence makes
	/// evaluation write the Name error.
	/// </summary>
	internal class ArrayNode : EvaluatorBase
	{
		private CalcEngine context;
		
		/// <summary>
		/// Null when the reference yields no Function. BindTo, Emit and StoreError then produce
		/// ValueError.Name.
		/// </summary>
		private Function customFunction;

	
		/// <summary>
		/// The flags passed to the base come from ComputeFlagsFor, which walks from the target on
		/// its own. LoadCustomFunction then caches the same Function for evaluation.
		/// </summary>
		internal ArrayNode(CalcEngine engine, ArgumentTypes.FunctionKind kind, FormulaNode[] args, FormulaNode node) : base(engine, kind, ComputeFlagsFor(args, node), args, node)
		{
			context = engine;
			LoadCustomFunction();
		}

		
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			// BindTo evaluates the arguments through their BindTo. Emit evaluates them through
			// Emit.
			EvaluateArguments(ref A_0, A_1, false);
		}

		internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			EvaluateArguments(ref A_0, A_1, true);
		}

		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			Function function = customFunction;
			if (function != null)
			{
				// Hands the Function to the engine with the slot index of the first argument and
				// the argument count. The arguments must already sit in consecutive slots from
				// A_1.
				A_0.EvaluateFunction(this, function, A_1, this.ArgumentCount(), A_2);
				return;
			}
			A_2.method_42(ref A_0, ValueError.Name);
		}

	
		internal void LoadCustomFunction()
		{
		    FindCustomFunction(this.targetNode);
		}
	
		internal void FindCustomFunction(FormulaNode node)
		{
			// There is no exit for a chain without a CellReference or AreaReferenceNode.
			// targetNode must lead through first children to one of them.
			for (;;)
			{
			    CellReference op;
			    if ((op = node as CellReference) != null)
			    {
			        customFunction = op.Function();
			        return;
			    }

			    if (node is AreaReferenceNode)
			    {
			        customFunction = ((AreaReferenceNode)node).Function();
			        return;
			    }
			    node = node.GetChild(0);
			}
		}
		
		internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState A_0, int A_1, EvalMode A_2)
		{
			// The default result is flag_1 | flag_2. A volatile function replaces it with the
			// engine's comparison against the formula's chain2. Either way it is then ANDed with
			// the children's Resolve.
			FormulaNode.EvalResult result = FormulaNode.EvalResult.flag_1 | FormulaNode.EvalResult.flag_2;
			Function function = customFunction;
			if (function != null && function.Volatility != default(Volatility))
				result = A_0.CompareNodeLevel(A_0.get_Formula().chain2);
			return result & base.Resolve(ref A_0, A_1, A_2);
		}
		
		
		internal override void Accept(CalcEngine A_0)
		{
			// The Function is reloaded first, so the flags follow whatever the reference yields at
			// this point.
			LoadCustomFunction();
			Function function = customFunction;
			if (function != null)
			{
				// With a Function, the arguments go to method_50. Without one, only the flags go
				// to method_44.
				method_50(A_0, ComputeFlags(arguments, ((targetNode.GetFlags() & FunctionFlags.flag_4) != 0), function), arguments);
				return;
			}
			method_44(A_0, ComputeFlags(arguments, ((targetNode.GetFlags() & FunctionFlags.flag_4) != 0), null));
		}

		/// <summary>
		/// Without a Function, the result is flag_3 | Constant | Error. With one, the result starts
		/// from flag_3 plus Constant for zero arguments, or flag_15 otherwise. Volatility and
		/// return-type bits are then added. flag_4 is added when propagateErrors is set or any
		/// child carries flag_4.
		/// </summary>
		private static FunctionFlags ComputeFlags(FormulaNode[] children, bool propagateErrors, Function function)
		{
			FunctionFlags result = FunctionFlags.flag_3 | FunctionFlags.Constant | FunctionFlags.Error;
			int num = children.Length;
			for (int num2 = 0; num2 < num; num2++)
			{
			    if ((children[num2].GetFlags() & FunctionFlags.flag_4) != 0)
				{
					propagateErrors = true;
					break;
				}
			}
			if (function != null)
			{
				// Example: two arguments, VolatileEveryInstance, return type Number give flag_3 |
				// flag_15 | flag_5 | Volatile | Number.
				result = (FunctionFlags.flag_3 | ((children.Length == 0) ? FunctionFlags.Constant : FunctionFlags.flag_15));
				if (function.Volatility != default(Volatility))
				{
					if (function.Volatility == Volatility.VolatileEveryInstance)
						result |= (FunctionFlags.flag_5 | FunctionFlags.Volatile | FunctionFlags.flag_15);
					else
						result |= (FunctionFlags.flag_6 | FunctionFlags.Volatile | FunctionFlags.flag_15);
				}
				// A return type outside these four cases adds no type bit.
				switch (function.ReturnType)
				{
					case SpreadsheetGear.CustomFunctions.ValueType.Error:
						result |= FunctionFlags.Error;
						break;

					case SpreadsheetGear.CustomFunctions.ValueType.Text:
						result |= FunctionFlags.Text;
						break;

					case SpreadsheetGear.CustomFunctions.ValueType.Number:
						result |= FunctionFlags.Number;
						break;

					case SpreadsheetGear.CustomFunctions.ValueType.Logical:
						result |= FunctionFlags.Boolean;
						break;
				}
			}
			if (propagateErrors)
				result |= FunctionFlags.flag_4;
			return result;
		}

		/// <summary>
		/// Repeats the walk of FindCustomFunction in static form, because it runs before the
		/// instance exists. The target's flag_4 seeds propagateErrors.
		/// </summary>
		private static FunctionFlags ComputeFlagsFor(FormulaNode[] children, FormulaNode target)
		{
			for (;;)
			{
			    CellReference op;
			    if ((op = target as CellReference) != null)
			        return ComputeFlags(children, (op.GetFlags() & FunctionFlags.flag_4) != 0, op.Function());

			    AreaReferenceNode op2;
			    if ((op2 = target as AreaReferenceNode) != null)
			        return ComputeFlags(children, (op2.GetFlags() & FunctionFlags.flag_4) != 0, op2.Function());
			    target = target.GetChild(0);
			}
		}
		
		
		/// <summary>
		/// Evaluates each argument into its own level. After an argument fails, the first error is
		/// kept, that argument's slot gets method_41, and the error is cleared so later arguments
		/// still run. The kept error is restored before StoreError runs the Function. Then the
		/// levels are popped. With three arguments and writer not current, three levels are pushed
		/// and the result is copied from the first; with writer current, two are pushed and nothing
		/// is copied.
		/// </summary>
		private void EvaluateArguments(ref CalcEngine.EvalState state, ResultWriter writer, bool pushReferences)
		{
			if (this.customFunction != null && !state.HasError())
			{
				int operandsPushed = 0;
				// Slot index of the first argument, which StoreError uses as the base of the
				// consecutive argument slots.
				int engineParameterIndex = state.get_SlotIndex();
				ValueError evalError = ValueError.None;
				for (int i = 0; i < this.ArgumentCount(); i++)
				{
					// The first argument can write straight into writer when writer is already the
					// current node, so no level is pushed for it. operandsPushed can therefore be
					// one less than ArgumentCount.
					if (i != 0 || !object.ReferenceEquals(writer, state.CurrentNode2()))
					{
						state.PushLevel();
						operandsPushed++;
					}
					ResultWriter class1217 = state.CurrentNode2();
					if (!pushReferences)
					    this.arguments[i].BindTo(ref state, class1217);
                    else
					    this.arguments[i].Emit(ref state, class1217);
					if (state.HasError())
					{
						if (evalError == ValueError.None)
						    evalError = state.get_Error();
						class1217.method_41(ref state);
						state.ClearError();
					}
				}
				if (evalError != ValueError.None)
				    state.set_Error(evalError);
				this.StoreError(ref state, engineParameterIndex, writer);
				// The result sits in the first argument slot only when every argument got a level
				// of its own. When the first argument reused writer, the result is already there and
				// must not be copied.
				if (operandsPushed == this.ArgumentCount() && operandsPushed != 0)
				    writer.CopyFrom(ref state, state.get_Slots()[engineParameterIndex], false);
				// Pops exactly the levels pushed above, leaving the caller's levels as they were.
				state.PopLevels(operandsPushed);
				return;
			}
			// Reached when there is no Function or an error is already pending. writer gets
			// ValueError.Name.
			writer.method_42(ref state, ValueError.Name);
		}
	}
	
	/// <summary>
	/// Builds reference text from a row, a column, an optional style 1 to 4, an optional flag that
	/// picks A1 (true) or R1C1 (false), and an optional sheet name. Style 1 makes row and column
	/// absolute, 2 only the row, 3 only the column, and 4 neither.
	/// </summary>
	internal sealed class AddressNode : VariadicFunction
	{
		internal AddressNode(ArgumentTypes.FunctionKind kind, FormulaNode[] args) : base(kind, FunctionFlags.Text | FunctionFlags.flag_15, args, 219)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			// The text is built straight into the writer's buffer, then method_45 is called on the
			// writer.
			this.EvaluateText(ref A_0, ref A_1.struct98_0);
			A_1.method_45();
		}

		internal override void StoreError(ref CalcEngine.EvalState A_0, int A_1, ResultSink A_2)
		{
			// Reads the arguments from consecutive slots starting at A_1, in the same order and
			// with the same defaults as EvaluateText.
			int rowIndex = A_0.get_Slots()[A_1].method_25(ref A_0);
			int colIndex = A_0.get_Slots()[A_1 + 1].method_25(ref A_0);
			int arefStyle = 1;
			bool defaultAbsolute = true;
			// The buffer is cleared before a fifth argument can write the sheet name into it.
			// WriteReference then treats any text present as that sheet name.
			A_2.struct98_0.SetLength(0);
			if (this.ArgumentCount() >= 3)
			{
				arefStyle = A_0.get_Slots()[A_1 + 2].method_27(ref A_0, 1, 4, 1);
				if (this.ArgumentCount() >= 4)
				{
					defaultAbsolute = A_0.get_Slots()[A_1 + 3].method_29(ref A_0, true);
					if (this.ArgumentCount() >= 5)
						A_0.get_Slots()[A_1 + 4].WriteText(ref A_0, ref A_2.struct98_0);
				}
			}
			WriteReference(ref A_0, rowIndex, colIndex, arefStyle, defaultAbsolute, ref A_2.struct98_0);
			A_2.method_45();
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			// A scratch level supplies a text buffer. It is popped after the text is written into
			// A_1.
			A_0.PushLevel();
			ResultWriter class1217 = A_0.CurrentNode2();
			this.EvaluateText(ref A_0, ref class1217.struct98_0);
			A_0.WriteCellResult(ref A_1, ref class1217.struct98_0);
			A_0.PopLevel();
		}


		internal override void EvaluateText(ref CalcEngine.EvalState state, ref CharBuffer text)
		{
			// Same steps as StoreError, but the values are read from the argument nodes instead of
			// from slots.
			int rowIndex = arguments[0].ReadIndex(ref state);
			int colIndex = arguments[1].ReadIndex(ref state);
			int arefStyle = 1;
			bool defaultAbsolute = true;
			text.SetLength(0);
			if (this.ArgumentCount() >= 3)
			{
				arefStyle = arguments[2].ReadIndexRange4(ref state, 1, 4, 1);
				if (this.ArgumentCount() >= 4)
				{
					defaultAbsolute = arguments[3].ReadBoolFlagged(ref state, true);
					if (this.ArgumentCount() >= 5)
						arguments[4].EvaluateText(ref state, ref text);
				}
			}
			WriteReference(ref state, rowIndex, colIndex, arefStyle, defaultAbsolute, ref text);
		}

		internal override void Accept(CalcEngine A_0)
		{
			 method_50(A_0,  FunctionFlags.Text | FunctionFlags.flag_15, this.arguments);
		}

		private static void WriteReference(ref CalcEngine.EvalState state, int A_1, int A_2, int A_3, bool A_4, ref CharBuffer text)
		{
			CellPosition str = new CellPosition(0, 0);
			int num = 0;
			int num2 = 0;
			// A row is taken as a relative offset only in R1C1 with style 3 or 4, within
			// ±MaxRowIndex, and stored negated. For example, row 2 gives num = -2. Otherwise it
			// must lie in 1..RowBoundary and is stored zero-based, so row 5 becomes 4. Out of
			// range, the Value error is set and no reference is appended.
			if (!A_4 && A_3 > 2)
			{
				if (A_1 < -SpreadsheetLimits.MaxRowIndex || A_1 > SpreadsheetLimits.MaxRowIndex)
				{
					state.set_Error(ValueError.Value);
					return;
				}
				num = -A_1;
			}
			else
			{
				if (A_1 < 1 || A_1 > SpreadsheetLimits.RowBoundary)
				{
					state.set_Error(ValueError.Value);
					return;
				}
				str.Row(A_1 - 1);
			}
			// The column is relative only in R1C1 with an even style. It follows the same ranges
			// and negation as the row, against the column limits.
			if (!A_4 && (A_3 & 1) == 0)
			{
				if (A_2 < -SpreadsheetLimits.MaxColumnIndex || A_2 > SpreadsheetLimits.MaxColumnIndex)
				{
					state.set_Error(ValueError.Value);
					return;
				}
				num2 = -A_2;
			}
			else
			{
				if (A_2 < 1 || A_2 > SpreadsheetLimits.ColumnBoundary)
				{
					state.set_Error(ValueError.Value);
					return;
				}
				str.Column(A_2 - 1);
			}
			// text may already hold a sheet name from the fifth argument. A leading "[...]" part is
			// scanned separately: num4/num5 span the text inside the brackets and i ends just past
			// ']'.
			int num3 = text.Length();
			if (num3 != 0)
			{
				int num4 = 0;
				int num5 = 0;
				int i = 0;
				if (text.CharAt(0) == '[')
				{
					num4 = 1;
					while (++i < num3)
					{
						if (text.CharAt(i) == ']')
						{
							num5 = i - 1;
							i++;
							break;
						}
					}
				}
				// The name is quoted if either the bracketed part or the rest fails the check.
				// When no ']' follows '[', i reaches the end, so the rest is an empty span.
				if (IsInvalidNameSpan(state.GetWorkbookCalculator(), ref text, num4, num5, true) || IsInvalidNameSpan(state.GetWorkbookCalculator(), ref text, i, num3 - i, false))
				    text.Quote('\'');

				text.Append(state.GetWorkbookCalculator().SheetSeparator);
			}
			// The row is absolute for styles 1 and 2, and the column for odd styles. The A1 flag
			// picks ReferenceStyle.A1, otherwise R1C1.
			state.Book.AppendReference(str, num, num2, A_3 <= 2, (A_3 & 1) != 0, false, false, A_4 ? ReferenceStyle.A1 : ReferenceStyle.R1C1, ref text);
        }
	}
	
	/// <summary>
	/// AND node. Iteration.Count marks that at least one value has been seen, and Iteration.Flag holds the
	/// running conjunction.
	/// </summary>
	internal sealed class LogicalAndNode : ArrayFunction
	{
		/// <summary>
		/// True only when every argument's flags include Boolean. It enables the direct ReadBool
		/// path in EvaluateAll, and both the constructor and Accept recompute it.
		/// </summary>
		private bool allArgumentsLogical;
	

		internal LogicalAndNode(ArgumentTypes.FunctionKind kind, FormulaNode[] args) : base(kind, FunctionFlags.Boolean | FunctionFlags.flag_15, args, 36)
		{
		    allArgumentsLogical = true;
		    for (int i = 0; i < this.ArgumentCount(); i++)
		    {
		        if ((args[i].GetFlags() & FunctionFlags.Boolean) == 0)
		        {
		            allArgumentsLogical = false;
		            return;
		        }
		    }
		}

		
		internal override void PutBoolean(ref CalcEngine.EvalState state, bool A_1)
		{
		    // The first value seen sets Flag. Each later value is ANDed into it.
		    if (state.Iteration.Count != 0)
		        state.Iteration.Flag &= A_1;
			else
			{
				state.Iteration.Count = 1;
				state.Iteration.Flag = A_1;
			}
		}

		internal override void PutNumbers(ref CalcEngine.EvalState state, double[] A_1, int A_2, int A_3)
		{
			// Numbers count as true when nonzero, and scanning stops at the first false. For 3, 0,
			// 5 the scan stops after 0 and Flag becomes false.
			bool bool_ = state.Iteration.Flag;
			int num = 0;
			if (state.Iteration.Count == 0)
			{
				state.Iteration.Count = 1;
				bool_ = (A_1[A_2 + num++] != 0.0);
			}
			while (bool_ && num < A_3)
			{
				bool_ = (A_1[A_2 + num] != 0.0);
				num++;
			}
			state.Iteration.Flag = bool_;
		}

		/// <summary>
		/// Same scan as PutNumbers, with method_40 deciding each slot's truth.
		/// </summary>
		internal override void PutValues(ref CalcEngine.EvalState state, Worksheet2.ResultSlot[] A_1, int A_2, int A_3)
		{
			bool bool_ = state.Iteration.Flag;
			int num = 0;
			if (state.Iteration.Count == 0)
			{
				state.Iteration.Count = 1;
				bool_ = A_1[A_2 + num++].method_40();
			}
			while (bool_ && num < A_3)
			{
				bool_ = A_1[A_2 + num].method_40();
				num++;
			}
			state.Iteration.Flag = bool_;
		}

		internal override void PutNumber(ref CalcEngine.EvalState state, double A_1)
		{
			if (state.Iteration.Count != 0)
			{
			    if (state.Iteration.Flag && A_1 == 0.0)
			        state.Iteration.Flag = false;
			}
			else
			{
				state.Iteration.Count = 1;
				state.Iteration.Flag = (A_1 != 0.0);
			}
		}

		/// <summary>
		/// If a value was already seen, Flag is forced to false. Otherwise the accumulator is only
		/// marked as having a value.
		/// </summary>
		internal override void Begin(ref CalcEngine.EvalState state)
		{
			if (state.Iteration.Count != 0)
				state.Iteration.Flag = false;
			else
			    state.Iteration.Count = 1;
		}

		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			// BindTo uses EvaluateAll, which takes the direct path when it can. Emit always takes
			// the slow path in its EvaluatePass mode.
			A_1.method_13(EvaluateAll(ref A_0));
		}

		internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.method_13(EvaluateAllSlow(ref A_0, true));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			A_0.WriteBoolResult(ref A_1, EvaluateAll(ref A_0));
		}

		internal override bool ReadBool(ref CalcEngine.EvalState state)
		{
			return EvaluateAll(ref state);
		}

		/// <summary>
		/// Maps the logical result to 1.0 or 0.0.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			if (!EvaluateAll(ref A_0))
			    return 0.0;
			return 1.0;
		}

		internal override void EvaluateInPlace(ref CalcEngine.EvalState state)
		{
			EvaluateLogicals(this, ref state);
		}

		/// <summary>
		/// The in-place evaluation that AND and OR share: the accumulator counts the logicals of
		/// the arguments under the node as owner.
		/// </summary>
		internal static void EvaluateLogicals(ArrayFunction node, ref CalcEngine.EvalState state)
		{
			// The four accumulator fields are saved, reset to empty for this node, and restored
			// afterwards, so an outer accumulator survives. When PrepareArguments returns false,
			// nothing is touched or written.
			FormulaNode savedOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode enum148_ = state.Iteration.Mode;
			int int_ = state.Iteration.Count;
			bool bool_ = state.Iteration.Flag;
			if (node.PrepareArguments(ref state, true))
			{
				state.Iteration.Count = 0;
				state.Iteration.Flag = false;
				state.Iteration.Mode = IterationState.AccumulatorMode.Logicals;
				state.Iteration.Owner = node;
				node.EvaluateRepeated(ref state, 1);
				state.CurrentNode2().method_13(state.Iteration.Flag);
				// If no argument delivered a logical, for example all text, the Value error is
				// written after the Flag.
				if (state.Iteration.Count == 0)
				    state.CurrentNode2().method_42(ref state, ValueError.Value);
				state.Iteration.Count = int_;
				state.Iteration.Flag = bool_;
				state.Iteration.Mode = enum148_;
				state.Iteration.Owner = savedOwner;
			}
		}

		internal override void Accept(CalcEngine A_0)
		{
			// allArgumentsLogical is recomputed after method_50 has run, so it reflects the
			// children's flags at that point.
			method_50(A_0,  FunctionFlags.Boolean | FunctionFlags.flag_15, this.arguments);
		    allArgumentsLogical = true;
		    for (int i = 0; i < this.ArgumentCount(); i++)
		    {
		        if ((this.arguments[i].GetFlags() & FunctionFlags.Boolean) == 0)
		        {
		            allArgumentsLogical = false;
		            return;
		        }
		    }
		}

		private bool EvaluateAll(ref CalcEngine.EvalState state)
		{
			if (allArgumentsLogical)
			{
				// Every argument is read, with no early exit on false. The path needs at least one
				// argument, because arguments[0] is read first.
				bool flag = this.arguments[0].ReadBool(ref state);
				for (int i = 1; i < this.ArgumentCount() ; i++)
					flag &= this.arguments[i].ReadBool(ref state);
				return flag;
			}
			return this.EvaluateAllSlow(ref state, false);
		}

		private bool EvaluateAllSlow(ref CalcEngine.EvalState state, bool A_1)
		{
			// A_1 = false feeds each argument through WriteBack; true uses EvaluatePass. Both fill
			// the accumulator through the Put methods. The error is set when no logical was seen,
			// and the saved accumulator is then restored.
			FormulaNode savedOwner = state.Iteration.Owner;
			IterationState.AccumulatorMode enum148_ = state.Iteration.Mode;
			int int_ = state.Iteration.Count;
			bool bool_ = state.Iteration.Flag;
			state.Iteration.Count = 0;
			state.Iteration.Flag = false;
			state.Iteration.Mode = IterationState.AccumulatorMode.Logicals;
			state.Iteration.Owner = this;
			if (!A_1)
			{
				for (int i = 0; i < this.ArgumentCount() ; i++)
					arguments[i].WriteBack(ref state);
			}
			else
				this.EvaluatePass(ref state, true, 1, false);
			bool result = state.Iteration.Flag;
			if (state.Iteration.Count == 0)
				state.set_Error(ValueError.Value);
			state.Iteration.Count = int_;
			state.Iteration.Flag = bool_;
			state.Iteration.Mode = enum148_;
			state.Iteration.Owner = savedOwner;
			return result;
		}
	}

	internal abstract partial class ArrayFunction : VariadicFunction
	{
		/// <summary>
		/// Default flags for a numeric array function. The second constructor lets callers such as
		/// LogicalAndNode choose their own.
		/// </summary>
		internal ArrayFunction(ArgumentTypes.FunctionKind kind, FormulaNode[] args, int A_2) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, args, A_2)
		{
		}

		internal ArrayFunction(ArgumentTypes.FunctionKind kind, FunctionFlags A_1, FormulaNode[] args, int A_3) : base(kind, A_1, args, A_3)
		{
		}

		/// <summary>
		/// BindTo, ReadCoordinate and StoreNumber all route through ReadDouble, so a subclass that
		/// only overrides ReadDouble gets all three.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(this.ReadDouble(ref A_0));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			A_1.StoreNumberValue(ref A_0, this.ReadDouble(ref A_0));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState A_0)
		{
			A_0.runningTotal.method_2(this.ReadDouble(ref A_0));
		}

		/// <summary>
		/// Returns false for any index.
		/// </summary>
		internal override bool AcceptsArgumentIndex(int A_0)
		{
			return false;
		}
	}
	
	/// <summary>
	/// Id 24. Every entry point returns the absolute value of the operand's number.
	/// </summary>
	internal sealed class AbsNode : UnaryFunction
	{
		internal AbsNode(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
		{
		}

		[SpecialName]
		internal override int FunctionId()
		{
			return 24;
		}

		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(Math.Abs(this.operand.ReadDouble(ref A_0)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
		{
			// The value comes from A_1, already evaluated by the caller, and the result goes to
			// A_2.
			A_2.SetNumber(Math.Abs(A_1.EvaluateDouble(ref A_0)));
		}

		internal override int ReadNumberCount(ref CalcEngine.EvalState state, ref double A_1)
		{
			double num = Math.Abs(this.operand.ReadDouble(ref state));
			// Compares the absolute value with A_1 through CompareRounded and returns its result.
			return global::MathHelper.CompareRounded(ref num, ref A_1);
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			A_1.StoreNumberValue(ref A_0, Math.Abs(this.operand.ReadDouble(ref A_0)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			return Math.Abs(this.operand.ReadDouble(ref A_0));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState A_0)
		{
			A_0.runningTotal.method_2(Math.Abs(this.operand.ReadDouble(ref A_0)));
		}
	}
	
	/// <summary>
	/// Id 233. Each entry point passes the operand's number through the evaluation state's
	/// InverseCosh.
	/// </summary>
	internal sealed class TruncateNode : UnaryFunction
	{
		internal TruncateNode(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
		{
		}

		[SpecialName]
		internal override int FunctionId()
		{
			return 233;
		}

		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(A_0.InverseCosh(this.operand.ReadDouble(ref A_0)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
		{
			A_2.SetNumber(A_0.InverseCosh(A_1.EvaluateDouble(ref A_0)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			A_1.StoreNumberValue(ref A_0, A_0.InverseCosh(this.operand.ReadDouble(ref A_0)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			return A_0.InverseCosh(this.operand.ReadDouble(ref A_0));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState A_0)
		{
			A_0.runningTotal.method_2(A_0.InverseCosh(this.operand.ReadDouble(ref A_0)));
		}
	}
	
	/// <summary>
	/// Base for one-operand functions. The single child is held in operand.
	/// </summary>
	[DefaultMember("Item")]
    internal abstract class UnaryFunction : ArgumentNode
    {
        protected FormulaNode operand;

        /// <summary>
        /// The child's flags are passed as the gathered flags, and the argument count is fixed at
        /// 1.
        /// </summary>
        internal UnaryFunction(ArgumentTypes.FunctionKind code, FunctionFlags modifiers, FormulaNode child) : base(code, modifiers, child.GetFlags(), 1)
        {
            operand = child;
        }

        [SpecialName]
        internal override FormulaNode GetChild(int index)
        {
            // Returns operand for any index.
            return operand;
        }

        [SpecialName]
        internal override void SetChild(int index, FormulaNode value)
        {
            // Replaces operand for any index.
            operand = value;
        }

		internal override void Emit(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			EvaluateSingle(ref A_0, A_1, this.operand);
		}

        internal override FormulaNode CloneWith(NodeVisitor A_0)
        {
            // If the operand clones to the same instance, this node is reused. Otherwise a new
            // one-argument node with the same kind and id is created and interned.
            FormulaNode class742_2 = this.operand.CloneWith(A_0);
            if (Object.ReferenceEquals(class742_2, this.operand))
                return this;
            return A_0.Intern(A_0.method_0().CallFunctionOneArg(this.GetNodeType(), this.FunctionId(), class742_2, A_0.Workbook()));
        }

        internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState A_0, int A_1, EvalMode A_2)
        {
            return FormulaNode.GetResultKind(this.GetFlags()) & operand.Resolve(ref A_0, A_1, A_2);
        }

        internal override void Accept(CalcEngine A_0)
        {
            // Uses Number | flag_15 for every subclass that does not override Accept.
            AcceptOperand(A_0, FunctionFlags.Number | FunctionFlags.flag_15, this.operand);
        }

        internal override void Visit(ref CalcEngine.EvalState A_0)
        {
            // Pushes this node before visiting its operand, matching the order of
            // VariadicFunction.Visit.
            A_0.PushArgument(this);
            operand.Visit(ref A_0);
        }
    }
	
	/// <summary>
	/// Id 99. Each entry point passes the operand's number through the evaluation state's
	/// ArcCosine.
	/// </summary>
	internal sealed class RoundNode : UnaryFunction
	{
		internal RoundNode(ArgumentTypes.FunctionKind kind, FormulaNode node) : base(kind, FunctionFlags.Number | FunctionFlags.flag_15, node)
		{
		}

		[SpecialName]
		internal override int FunctionId()
		{
			return 99;
		}

		internal override void BindTo(ref CalcEngine.EvalState A_0, ResultWriter A_1)
		{
			A_1.SetNumber(A_0.ArcCosine(this.operand.ReadDouble(ref A_0)));
		}

		internal override void EvaluateWith(ref CalcEngine.EvalState A_0, ResultWriter A_1, ResultSink A_2)
		{
			A_2.SetNumber(A_0.ArcCosine(A_1.EvaluateDouble(ref A_0)));
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
		{
			A_1.StoreNumberValue(ref A_0, A_0.ArcCosine(this.operand.ReadDouble(ref A_0)));
		}

		internal override double ReadDouble(ref CalcEngine.EvalState A_0)
		{
			return A_0.ArcCosine(this.operand.ReadDouble(ref A_0));
		}

		internal override void StoreNumber(ref CalcEngine.EvalState A_0)
		{
			A_0.runningTotal.method_2(A_0.ArcCosine(this.operand.ReadDouble(ref A_0)));
		}
	}
}
