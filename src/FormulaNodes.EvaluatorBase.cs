/*
 * Spreadsheet function nodes that turn argument results into numbers or logicals and compute one
 * function each. ArgumentCheckedFunctionBase supplies coercion helpers that read a ResultWriter's
 * kind, convert it to a number or bool, and record any problem as an error instead of throwing.
 * EvaluatorBase adds a target node that travels with the arguments through matching, hashing,
 * reference counting, cloning, bytecode and text output. Most concrete functions offer several
 * entry points (BindTo, StoreError over evaluation slots, ReadCoordinate into a result slot, and
 * ReadDouble or ReadBool), and these all feed one private compute method. Errors collect on the
 * shared EvalState, and the entry points skip computing or storing once HasError reports one; the
 * date functions read their date system from the flag BondFunctionBase keeps.
 */
using System;
using System.Runtime.CompilerServices;
using SpreadsheetGear;

internal partial class FormulaNodes
{
	internal partial class ArgumentCheckedFunctionBase : FormulaNodes.EvaluatorBase
	{
		/// <summary>
		/// Coerces one argument to a number. Empty gives 0 and a number passes through. A Name2
		/// result is re-read once via method_58 and accepted only if it then holds a number. An
		/// error kind is passed back through method_42 with its own code. Any other kind, including
		/// a Name2 that is still not numeric, gets ValueError.Value and 0.
		/// </summary>
		internal double EvaluateNumber(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.ApplyValueLite(ref state);
			switch (value.GetKind())
			{
			case FormulaNodes.ArgumentKind.Empty2:
				return 0.0;
			case FormulaNodes.ArgumentKind.Number2:
				return value.NumericValue;
			case FormulaNodes.ArgumentKind.Name2:
				value.method_58(ref state, FormulaNodes.ResultSink.ValueFlags.AllKinds);
				if (value.GetKind() == FormulaNodes.ArgumentKind.Number2)
				{
					return value.NumericValue;
				}
				// A Name2 that did not become a number leaves the switch here and takes the Value
				// error below.
				break;
			case FormulaNodes.ArgumentKind.ErrorValue:
				// Keeps the argument's own error code from method_0 instead of replacing it with
				// Value; callers get 0 alongside the recorded error.
				value.method_42(ref state, value.method_0());
				return 0.0;
			}
			value.method_42(ref state, ValueError.Value);
			return 0.0;
		}

		/// <summary>
		/// The node form of FormulaNodes.EvaluateNumber, which the instance method above would
		/// otherwise hide from the function classes.
		/// </summary>
		internal static double EvaluateNumber(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node)
		{
			return FormulaNodes.EvaluateNumber(ref state, node);
		}

		/// <summary>
		/// Same coercion as EvaluateNumber, except that a Boolean argument is accepted: true
		/// becomes 1.0 and false becomes 0.0.
		/// </summary>
		internal double EvaluateNumberCoercingBool(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.ApplyValueLite(ref state);
			switch (value.GetKind())
			{
			case FormulaNodes.ArgumentKind.Empty2:
				return 0.0;
			case FormulaNodes.ArgumentKind.Number2:
				return value.NumericValue;
			case FormulaNodes.ArgumentKind.Name2:
				value.method_58(ref state, FormulaNodes.ResultSink.ValueFlags.AllKinds);
				if (value.GetKind() == FormulaNodes.ArgumentKind.Number2)
				{
					return value.NumericValue;
				}
				break;
			case FormulaNodes.ArgumentKind.Boolean:
				// Writes the 1.0 or 0.0 back into the writer before returning method_14(), so the
				// call changes the writer itself.
				value.SetNumber((!value.method_12()) ? 0.0 : 1.0);
				return value.method_14();
			case FormulaNodes.ArgumentKind.ErrorValue:
				value.method_42(ref state, value.method_0());
				return 0.0;
			}
			value.method_42(ref state, ValueError.Value);
			return 0.0;
		}

		/// <summary>
		/// Like EvaluateNumber, but an empty argument yields the caller's fallback instead of 0;
		/// for example, fallback 1 with an empty argument returns 1. Error paths still return 0,
		/// not the fallback.
		/// </summary>
		internal double EvaluateNumberOr(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value, double fallback)
		{
			value.ApplyValueLite(ref state);
			switch (value.GetKind())
			{
			case FormulaNodes.ArgumentKind.Empty2:
				return fallback;
			case FormulaNodes.ArgumentKind.Number2:
				return value.NumericValue;
			case FormulaNodes.ArgumentKind.Name2:
				value.method_58(ref state, FormulaNodes.ResultSink.ValueFlags.AllKinds);
				if (value.GetKind() == FormulaNodes.ArgumentKind.Number2)
				{
					return value.NumericValue;
				}
				break;
			case FormulaNodes.ArgumentKind.ErrorValue:
				value.method_42(ref state, value.method_0());
				return 0.0;
			}
			value.method_42(ref state, ValueError.Value);
			return 0.0;
		}

		/// <summary>
		/// Combines both variants: empty gives the fallback, and a Boolean is written into the
		/// writer as 1.0 or 0.0 and read back through method_14.
		/// </summary>
		internal double EvaluateNumberOrCoercingBool(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value, double fallback)
		{
			value.ApplyValueLite(ref state);
			switch (value.GetKind())
			{
			case FormulaNodes.ArgumentKind.Empty2:
				return fallback;
			case FormulaNodes.ArgumentKind.Number2:
				return value.NumericValue;
			case FormulaNodes.ArgumentKind.Name2:
				value.method_58(ref state, FormulaNodes.ResultSink.ValueFlags.AllKinds);
				if (value.GetKind() == FormulaNodes.ArgumentKind.Number2)
				{
					return value.NumericValue;
				}
				break;
			case FormulaNodes.ArgumentKind.Boolean:
				value.SetNumber((!value.method_12()) ? 0.0 : 1.0);
				return value.method_14();
			case FormulaNodes.ArgumentKind.ErrorValue:
				value.method_42(ref state, value.method_0());
				return 0.0;
			}
			value.method_42(ref state, ValueError.Value);
			return 0.0;
		}

		/// <summary>
		/// Coerces to a bool. Empty is false, a number is true when nonzero (0.5 gives true, 0
		/// gives false), a Boolean passes through, and an error kind keeps its own code. Every
		/// other kind, Name2 included, becomes a Value error. The default label's position among
		/// the cases has no effect on matching.
		/// </summary>
		internal bool EvaluateLogical(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.ApplyValueLite(ref state);
			switch (value.GetKind())
			{
			case FormulaNodes.ArgumentKind.Empty2:
				return false;
			case FormulaNodes.ArgumentKind.Number2:
				return value.NumericValue != 0.0;
			default:
				value.method_42(ref state, ValueError.Value);
				return false;
			case FormulaNodes.ArgumentKind.Boolean:
				return value.method_12();
			case FormulaNodes.ArgumentKind.ErrorValue:
				value.method_42(ref state, value.method_0());
				return false;
			}
		}

		/// <summary>
		/// Returns true only for a Name2 result and leaves the writer for the caller to read.
		/// Unlike the other helpers, it records failures straight on state through set_Error rather
		/// than through the writer. Empty or number gives NA, an error kind passes its own code,
		/// and anything else gives Value.
		/// </summary>
		internal bool TryGetArray(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.ApplyValueLite(ref state);
			FormulaNodes.ArgumentKind kind = value.GetKind();
			if (kind == FormulaNodes.ArgumentKind.Empty2 || kind == FormulaNodes.ArgumentKind.Number2)
			{
				state.set_Error(ValueError.NA);
				return false;
			}
			if (kind == FormulaNodes.ArgumentKind.Name2)
			{
				return true;
			}
			if (kind != FormulaNodes.ArgumentKind.ErrorValue)
			{
				state.set_Error(ValueError.Value);
				return false;
			}
			state.set_Error(value.method_0());
			return false;
		}

		/// <summary>
		/// Stricter than EvaluateNumber: an empty argument and an error kind both become
		/// ValueError.Value, rather than 0 or the argument's own code. Only a number, or a Name2
		/// that turns numeric after method_58, yields a value.
		/// </summary>
		internal double EvaluateScalar(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.ApplyValueLite(ref state);
			FormulaNodes.ArgumentKind kind = value.GetKind();
			double result;
			if (kind != FormulaNodes.ArgumentKind.Number2)
			{
				if (kind != FormulaNodes.ArgumentKind.Name2)
				{
					value.method_42(ref state, ValueError.Value);
					result = 0.0;
				}
				else
				{
					value.method_58(ref state, FormulaNodes.ResultSink.ValueFlags.AllKinds);
					if (value.GetKind() == FormulaNodes.ArgumentKind.Number2)
					{
						result = value.NumericValue;
					}
					else
					{
						value.method_42(ref state, ValueError.Value);
						result = 0.0;
					}
				}
			}
			else
			{
				result = value.NumericValue;
			}
			return result;
		}

		/// <summary>
		/// Routes evaluation to BindTo, which each concrete function overrides to write its result.
		/// </summary>
		internal override void Emit(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			this.BindTo(ref state, value);
		}

		/// <summary>
		/// Rebuilds only when the visitor changed the target or the argument array. The checks
		/// compare references, so an unchanged subtree returns this and stays shared. A rebuilt
		/// node goes through CreateFunction with the same node type and then through
		/// visitor.Intern.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor)
		{
			FormulaNodes.FormulaNode target = this.targetNode.CloneWith(visitor);
			FormulaNodes.FormulaNode[] args = visitor.VisitArguments(this.arguments);
			if (target != this.targetNode || args != this.arguments)
			{
				FormulaNodes.FormulaNode node = FormulaNodes.CreateFunction(visitor.Workbook(), this.GetNodeType(), args, target);
				return visitor.Intern(node);
			}
			return this;
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_50(engine, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, this.arguments);
		}
	}

	/// <summary>
	/// Function node that carries a target node in addition to its argument list. Matching,
	/// hashing, reference counting, cloning, rebinding, bytecode and text output all handle the
	/// target alongside the base-class work.
	/// </summary>
	internal class EvaluatorBase : FormulaNodes.VariadicFunction
	{
		/// <summary>
		/// Compared by reference in MatchesNode and written first in Compile, ahead of the
		/// arguments.
		/// </summary>
		protected FormulaNodes.FormulaNode targetNode;

		internal override bool MatchesNode(FormulaNodes.FormulaNode other)
		{
			// The && lets the cast to EvaluatorBase run only after base.MatchesNode accepts other.
			// The targets must be the same instance, not merely equal.
			return base.MatchesNode(other) && this.targetNode == ((FormulaNodes.EvaluatorBase)other).targetNode;
		}

		public override int GetHashCode()
		{
			// Mixes in the target's hash, in line with MatchesNode also comparing targets.
			return Hashing.Mix2(base.GetHashCode(), this.targetNode.GetBaseHashCode());
		}

		internal EvaluatorBase(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target) : base(kind, flags, args, 255)
		{
			this.targetNode = target;
		}

		/// <summary>
		/// The target gets AddRef only while this node's count is 0, before base.AddRef runs. The
		/// target is therefore counted once however many times this node is referenced. The check
		/// sits before the base call, so it sees the count as it was on entry.
		/// </summary>
		internal override void AddRef()
		{
			if (this.GetUseCount() == 0u)
			{
				this.targetNode.AddRef();
			}
			base.AddRef();
		}

		/// <summary>
		/// Same reuse rule as the other CloneWith, but a changed node is rebuilt as an ArrayNode
		/// from visitor.method_0() rather than through CreateFunction.
		/// </summary>
		internal override FormulaNodes.FormulaNode CloneWith(FormulaNodes.NodeVisitor visitor)
		{
			FormulaNodes.FormulaNode target = this.targetNode.CloneWith(visitor);
			FormulaNodes.FormulaNode[] args = visitor.VisitArguments(this.arguments);
			if (target != this.targetNode || args != this.arguments)
			{
				FormulaNodes.ArrayNode node = new FormulaNodes.ArrayNode(visitor.method_0(), this.GetNodeType(), args, target);
				return visitor.Intern(node);
			}
			return this;
		}

		internal string FormatReference(bool flag)
		{
			return this.FormatNode(this.targetNode, flag);
		}

		/// <summary>
		/// Descends through first children until it meets a CellReference or AreaReferenceNode,
		/// then returns that reference's text with flag passed on. Those two types are the loop's
		/// only exits; any other node is replaced by its GetChild(0).
		/// </summary>
		internal string FormatNode(FormulaNodes.FormulaNode node, bool flag)
		{
			for (;;)
			{
				FormulaNodes.CellReference cellReference = node as FormulaNodes.CellReference;
				if (cellReference != null)
				{
					return cellReference.GetText(flag);
				}
				FormulaNodes.AreaReferenceNode areaReference = node as FormulaNodes.AreaReferenceNode;
				if (areaReference != null)
				{
					return areaReference.GetText(flag);
				}
				node = node.GetChild(0);
			}
		}

		internal override FormulaNodes.FormulaNode RebindTarget(CalcEngine engine)
		{
			// The target is rebound before the base call, and the node returned is whatever
			// base.RebindTarget gives back.
			this.targetNode = this.targetNode.RebindTarget(engine);
			return base.RebindTarget(engine);
		}

		/// <summary>
		/// Mirror of AddRef in the opposite order: base runs first, and the target receives the
		/// call only when this node's count reads zero afterwards.
		/// </summary>
		internal override void vmethod_49(CalcEngine engine)
		{
			base.vmethod_49(engine);
			if (this.GetUseCount() == 0u)
			{
				this.targetNode.vmethod_49(engine);
			}
		}

		/// <summary>
		/// Emits operands in postfix order: the target, each argument, an optional attribute from
		/// codeSink, then the node kind, an operand count and the function id. The count includes
		/// the target, so a node with two arguments writes 3.
		/// </summary>
		internal override void Compile(ref CalcEngine.EvalState state, FormulaNodes.CodeSink codeSink)
		{
			this.targetNode.WriteBytecode(ref state);
			int count = this.ArgumentCount();
			for (int i = 0; i < count; i++)
			{
				this.GetChild(i).WriteBytecode(ref state);
			}
			if (codeSink != null)
			{
				codeSink.WriteAttribute(ref state);
			}
			state.TokenWriter.WriteKind(this.GetNodeType());
			state.TokenWriter.WriteByte(this.ArgumentCount() + 1);
			state.TokenWriter.WriteUInt16(this.FunctionId());
		}

		protected override void ApplyFunctionInfo(ref CalcEngine.EvalState state, ref CharBuffer buffer)
		{
			// LastNode points at this node only while the target's text is written. It is then set
			// to null, not to any earlier value.
			state.LastNode = this;
			this.targetNode.WriteFormulaText(ref state, null, ref buffer);
			state.LastNode = null;
		}
	}

	/// <summary>
	/// Adds a 1904 date-system flag that takes part in MatchesNode and GetHashCode, so two nodes
	/// that differ only in this flag never match.
	/// </summary>
	internal class BondFunctionBase : FormulaNodes.ArgumentCheckedFunctionBase
	{
		[SpecialName]
		protected bool Is1904System()
		{
			return this.uses1904System;
		}

		internal override bool MatchesNode(FormulaNodes.FormulaNode other)
		{
			return base.MatchesNode(other) && this.Is1904System() == ((FormulaNodes.BondFunctionBase)other).Is1904System();
		}

		public override int GetHashCode()
		{
			int baseHashCode = base.GetHashCode();
			// Fixed tags, 1 for the 1904 system and 3 otherwise, keep the two systems apart in the
			// hash.
			int num = (!this.Is1904System()) ? 3 : 1;
			return Hashing.Mix2(baseHashCode, num);
		}

		internal BondFunctionBase(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FunctionFlags flags, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target, bool use1904) : base(engine, kind, flags, args, target)
		{
			this.uses1904System = use1904;
		}

		/// <summary>
		/// Set once in the constructor and read through Is1904System by the date functions.
		/// </summary>
		private readonly bool uses1904System;
	}

	/// <summary>
	/// Only validates the argument count against definition.minArgs and maxArgs, in both BindTo and
	/// StoreError; neither override writes a result value.
	/// </summary>
	internal class ScaledRangeFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal ScaledRangeFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target, FormulaNodes.FunctionDefinition definition) : base(engine, kind, FormulaNodes.FunctionFlags.flag_15, args, target)
		{
			this.bounds = definition;
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			this.CheckCountRange(ref state, this.bounds.minArgs, this.bounds.maxArgs);
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			this.CheckCountRange(ref state, this.bounds.minArgs, this.bounds.maxArgs);
		}

		private FormulaNodes.FunctionDefinition bounds;
	}

	internal class QuotientFunction2 : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal QuotientFunction2(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, target)
		{
		}

		/// <summary>
		/// BindTo shares ReadDouble, so both paths compute the same quotient.
		/// </summary>
		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.SetNumber(this.ReadDouble(ref state));
		}

		/// <summary>
		/// Slot-based path: the two arguments sit in consecutive slots starting at index. Both are
		/// evaluated before the error check. Nothing is written to sink if either failed, and the
		/// error stays on state.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				double numerator = this.EvaluateNumber(ref state, state.get_Slots()[index]);
				double denominator = this.EvaluateNumber(ref state, state.get_Slots()[index + 1]);
				if (!state.HasError())
				{
					sink.SetNumber(this.Quotient(ref state, numerator, denominator));
				}
			}
		}

		/// <summary>
		/// Argument-node path: on success the quotient is stored in slot. When the count is wrong
		/// or an error is pending, state.WriteResult fills slot instead.
		/// </summary>
		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				double numerator = this.EvaluateValue(ref state, this.arguments[0]);
				double denominator = this.EvaluateValue(ref state, this.arguments[1]);
				if (!state.HasError())
				{
					slot.StoreNumberValue(ref state, this.Quotient(ref state, numerator, denominator));
					return;
				}
				state.WriteResult(ref slot);
				return;
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		/// <summary>
		/// Returns 0, with the count error recorded, when there are not exactly two arguments.
		/// </summary>
		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckExactCount(ref state, 2))
			{
				return 0.0;
			}
			return this.Quotient(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]));
		}

		/// <summary>
		/// Truncates toward zero by using Ceiling for negative ratios and Floor otherwise: 7/2 =
		/// 3.5 gives 3, and -7/2 = -3.5 gives -3. A zero denominator sets Div0 and returns 0.
		/// </summary>
		private double Quotient(ref CalcEngine.EvalState state, double numerator, double denominator)
		{
			double result;
			if (denominator != 0.0)
			{
				double d = numerator / denominator;
				if (d < 0.0)
				{
					result = state.ValidateNumber(Math.Ceiling(d));
				}
				else
				{
					result = state.ValidateNumber(Math.Floor(d));
				}
			}
			else
			{
				state.set_Error(ValueError.Div0);
				result = 0.0;
			}
			return result;
		}
	}

	/// <summary>
	/// Random whole number between two bounds; the Volatile flag appears both in the constructor
	/// and in Accept.
	/// </summary>
	internal class RandBetweenFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal RandBetweenFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target) : base(engine, kind, FormulaNodes.FunctionFlags.flag_5 | FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.Volatile | FormulaNodes.FunctionFlags.flag_15, args, target)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.SetNumber(this.ReadDouble(ref state));
		}

		/// <summary>
		/// Same slot layout as the other two-argument functions: bottom at index and top at index +
		/// 1.
		/// </summary>
		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				double bottom = this.EvaluateNumber(ref state, state.get_Slots()[index]);
				double top = this.EvaluateNumber(ref state, state.get_Slots()[index + 1]);
				if (!state.HasError())
				{
					sink.SetNumber(this.RandBetween(ref state, bottom, top));
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				double bottom = this.EvaluateValue(ref state, this.arguments[0]);
				double top = this.EvaluateValue(ref state, this.arguments[1]);
				if (!state.HasError())
				{
					slot.StoreNumberValue(ref state, this.RandBetween(ref state, bottom, top));
					return;
				}
				state.WriteResult(ref slot);
				return;
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckExactCount(ref state, 2))
			{
				return 0.0;
			}
			return this.RandBetween(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]));
		}

		internal override void Accept(CalcEngine engine)
		{
			this.method_44(engine, FormulaNodes.FunctionFlags.flag_5 | FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.Volatile | FormulaNodes.FunctionFlags.flag_15);
		}

		/// <summary>
		/// Both bounds are rounded away from zero to whole numbers, then a whole number between
		/// them is picked with equal chance. For example, -1.5 becomes -2 and 1.2 becomes 2 for the lower bound,
		/// while the upper bound 3.8 becomes 3.
		/// </summary>
		private double RandBetween(ref CalcEngine.EvalState state, double bottom, double top)
		{
			double result;
			// The order check uses the raw bounds before rounding, so bottom 1.2 and top 1.5 pass
			// even though no whole number lies strictly between them.
			if (bottom <= top)
			{
				double num = (bottom >= 0.0) ? Math.Ceiling(bottom) : Math.Floor(bottom);
				// When the rounded lower bound exceeds top, upper takes its value: with 1.2 and
				// 1.5, num = 2 and upper = 2, so the result is always 2.
				double upper = (num > top) ? num : ((top >= 0.0) ? Math.Floor(top) : Math.Ceiling(top));
				// The span holds upper - num + 1 whole numbers. For bottom -1.5 and top 3.8: num =
				// -2, upper = 3 and span = 6, and a NextRandom of 0.5 gives -2 + Floor(3) = 1.
				result = state.ValidateNumber(num + Math.Floor((upper - num + 1.0) * state.NextRandom()));
			}
			else
			{
				// A bottom greater than top gives Num and 0.
				state.set_Error(ValueError.Num);
				result = 0.0;
			}
			return result;
		}
	}

	/// <summary>
	/// Square root of the argument times pi.
	/// </summary>
	internal class SqrtPiFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal SqrtPiFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, target)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				double number = this.EvaluateNumber(ref state, state.get_Slots()[index]);
				if (!state.HasError())
				{
					sink.SetNumber(this.SqrtPi(ref state, number));
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				double number = this.EvaluateValue(ref state, this.arguments[0]);
				if (!state.HasError())
				{
					slot.StoreNumberValue(ref state, this.SqrtPi(ref state, number));
					return;
				}
				state.WriteResult(ref slot);
				return;
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckExactCount(ref state, 1))
			{
				return 0.0;
			}
			return this.SqrtPi(ref state, this.EvaluateValue(ref state, this.arguments[0]));
		}

		private double SqrtPi(ref CalcEngine.EvalState state, double number)
		{
			double result;
			// Negative inputs and inputs above the fixed upper limit give Num instead of a result.
			// Example: 4 gives Sqrt(12.566...), about 3.545.
			if (number >= 0.0 && number <= 5.722234971514056E+307)
			{
				result = state.ValidateNumber(Math.Sqrt(number * 3.141592653589793));
			}
			else
			{
				state.set_Error(ValueError.Num);
				result = 0.0;
			}
			return result;
		}
	}

	/// <summary>
	/// Double factorial of the argument's whole part.
	/// </summary>
	internal class DoubleFactorialFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal DoubleFactorialFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, target)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				double number = this.EvaluateNumber(ref state, state.get_Slots()[index]);
				if (!state.HasError())
				{
					sink.SetNumber(this.DoubleFactorial(ref state, number));
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				double number = this.EvaluateValue(ref state, this.arguments[0]);
				if (!state.HasError())
				{
					slot.StoreNumberValue(ref state, this.DoubleFactorial(ref state, number));
					return;
				}
				state.WriteResult(ref slot);
				return;
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckExactCount(ref state, 1))
			{
				return 0.0;
			}
			return this.DoubleFactorial(ref state, this.EvaluateValue(ref state, this.arguments[0]));
		}

		private double DoubleFactorial(ref CalcEngine.EvalState state, double number)
		{
			double result;
			// Inputs outside the accepted range, including any negative number, give Num.
			if (number >= 0.0 && number <= 300.999999999999)
			{
				double product = 1.0;
				// The cast drops the fraction, so 7.9 becomes 7 and the loop multiplies 7 * 5 * 3
				// = 105. Inputs below 2, such as 0 or 1.5, leave the product at 1.
				int factor = (int)number;
				while (factor > 1)
				{
					product *= factor;
					factor -= 2;
				}
				result = state.ValidateNumber(product);
			}
			else
			{
				state.set_Error(ValueError.Num);
				result = 0.0;
			}
			return result;
		}
	}

	/// <summary>
	/// Rounds a number to a multiple of another number.
	/// </summary>
	internal class RoundedDivisionFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal RoundedDivisionFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, target)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				double number = this.EvaluateNumber(ref state, state.get_Slots()[index]);
				double multiple = this.EvaluateNumber(ref state, state.get_Slots()[index + 1]);
				if (!state.HasError())
				{
					sink.SetNumber(this.RoundedQuotient(ref state, number, multiple));
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				double number = this.EvaluateValue(ref state, this.arguments[0]);
				double multiple = this.EvaluateValue(ref state, this.arguments[1]);
				if (!state.HasError())
				{
					slot.StoreNumberValue(ref state, this.RoundedQuotient(ref state, number, multiple));
					return;
				}
				state.WriteResult(ref slot);
				return;
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckExactCount(ref state, 2))
			{
				return 0.0;
			}
			return this.RoundedQuotient(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]));
		}

		private double RoundedQuotient(ref CalcEngine.EvalState state, double number, double multiple)
		{
			double result;
			// A zero multiple returns 0 with no error.
			if (multiple == 0.0)
			{
				result = 0.0;
			}
			else
			{
				double num = number / multiple;
				// Raises the ratio by a relative 2.22e-16, which can lift a quotient that division
				// leaves a hair below a rounding boundary.
				num += 2.220446049250313E-16 * num;
				// The return value is discarded; only an error this call records on state matters
				// to the check below.
				state.ValidateNumber(num);
				// A recorded error or a negative ratio gives Num, so a number and a multiple of
				// opposite signs fail: -10 and 3 give Num.
				if (!state.HasError() && num >= 0.0)
				{
					// Rounds the ratio to zero decimals and scales it back: 10 and 3 give 3.33,
					// which rounds to 3, for a result of 9.
					num = state.RoundToDecimals(num, 0.0, global::MathHelper.RoundMode.NearestHalfUp);
					result = state.ValidateNumber(num * multiple);
				}
				else
				{
					state.set_Error(ValueError.Num);
					result = 0.0;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// True when the whole part of the absolute value is even.
	/// </summary>
	internal class IsEvenFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal IsEvenFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target) : base(engine, kind, FormulaNodes.FunctionFlags.Boolean | FormulaNodes.FunctionFlags.flag_15, args, target)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.method_13(this.ReadBool(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				double number = this.EvaluateNumber(ref state, state.get_Slots()[index]);
				if (!state.HasError())
				{
					sink.method_13(this.IsEven(ref state, number));
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				double number = this.EvaluateValue(ref state, this.arguments[0]);
				if (!state.HasError())
				{
					state.WriteBoolResult(ref slot, this.IsEven(ref state, number));
					return;
				}
				state.WriteResult(ref slot);
				return;
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override bool ReadBool(ref CalcEngine.EvalState state)
		{
			// The && skips evaluating the argument when the count is wrong and returns false with
			// the count error recorded.
			return this.CheckExactCount(ref state, 1) && this.IsEven(ref state, this.EvaluateValue(ref state, this.arguments[0]));
		}

		/// <summary>
		/// Takes the absolute value first, so -4 counts as even, and drops the fraction, so 3.7
		/// gives false. Magnitudes above 1e16 skip the parity test and return true.
		/// ValidateNumber's return is unused; any error it records stays on state.
		/// </summary>
		private bool IsEven(ref CalcEngine.EvalState state, double number)
		{
			number = System.Math.Abs(number);
			state.ValidateNumber(number);
			return !(number <= 1E+16) || (ulong)Math.Floor(number) % 2UL == 0UL;
		}
	}

	internal class IsOddFunction : FormulaNodes.ArgumentCheckedFunctionBase
	{
		internal IsOddFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target) : base(engine, kind, FormulaNodes.FunctionFlags.Boolean | FormulaNodes.FunctionFlags.flag_15, args, target)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.method_13(this.ReadBool(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				double number = this.EvaluateNumber(ref state, state.get_Slots()[index]);
				if (!state.HasError())
				{
					sink.method_13(this.IsOdd(ref state, number));
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 1))
			{
				double number = this.EvaluateValue(ref state, this.arguments[0]);
				if (!state.HasError())
				{
					state.WriteBoolResult(ref slot, this.IsOdd(ref state, number));
					return;
				}
				state.WriteResult(ref slot);
				return;
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override bool ReadBool(ref CalcEngine.EvalState state)
		{
			return this.CheckExactCount(ref state, 1) && this.IsOdd(ref state, this.EvaluateValue(ref state, this.arguments[0]));
		}

		/// <summary>
		/// Mirror of IsEven: -3 gives true, and magnitudes above 1e16 return false, so the two
		/// functions still give opposite answers for them.
		/// </summary>
		private bool IsOdd(ref CalcEngine.EvalState state, double number)
		{
			number = System.Math.Abs(number);
			state.ValidateNumber(number);
			return number <= 1E+16 && (ulong)Math.Floor(number) % 2UL != 0UL;
		}
	}

	/// <summary>
	/// Shifts a date serial by whole months and limits the day to a value computed for the target
	/// month.
	/// </summary>
	internal class EdateFunction : FormulaNodes.BondFunctionBase
	{
		internal EdateFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target, bool use1904) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, target, use1904)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				double serial = this.EvaluateNumber(ref state, state.get_Slots()[index]);
				double months = this.EvaluateNumber(ref state, state.get_Slots()[index + 1]);
				if (!state.HasError())
				{
					sink.SetNumber(this.AddMonths(ref state, serial, months));
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				double serial = this.EvaluateValue(ref state, this.arguments[0]);
				double months = this.EvaluateValue(ref state, this.arguments[1]);
				if (!state.HasError())
				{
					slot.StoreNumberValue(ref state, this.AddMonths(ref state, serial, months));
					return;
				}
				state.WriteResult(ref slot);
				return;
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckExactCount(ref state, 2))
			{
				return 0.0;
			}
			return this.AddMonths(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]));
		}

		private double AddMonths(ref CalcEngine.EvalState state, double serial, double months)
		{
			bool flag = this.Is1904System();
			// An invalid serial sets Num. The block below then runs only when no error is pending,
			// including errors recorded before this call.
			if (!DateHelper.IsValidSerial(serial, flag))
			{
				state.set_Error(ValueError.Num);
			}
			if (!state.HasError())
			{
				DateHelper date = default(DateHelper);
				date.SetSerial(serial, flag);
				// The month is made zero-based so that year carries can use division by 12.
				int month = date.Month() - 1;
				int day = date.Day();
				int year = date.Year();
				bool isZeroDate = false;
				// When the helper reports month 1, day 0 of 1900, the date is handled as December
				// 31, 1899, and isZeroDate remembers this.
				if (month == 0 && day == 0 && year == 1900)
				{
					month = 11;
					day = 31;
					year = 1899;
					isZeroDate = true;
				}
				// The (int) cast truncates the month count toward zero, so 1.9 adds 1 and -1.9
				// subtracts 1.
				month += (int)months;
				// Subtracting 11 before dividing turns C#'s truncating division into floor
				// division for negatives. March (2) minus 5 gives -3, yearShift = -14 / 12 = -1,
				// and month becomes 9, so the result falls in October of the previous year.
				int yearShift = ((month >= 0) ? month : (month - 11)) / 12;
				month -= yearShift * 12;
				year += yearShift;
				month++;
				int lastDay;
				if (isZeroDate)
				{
					// With no net shift, the zero date goes straight back to serial 0.
					if (month == 12 && day == 31 && year == 1899)
					{
						return 0.0;
					}
					// The zero-date case limits the day with ReadMinArgCount and every other date
					// with ReadMaxArgCount, both for the new year and month.
					lastDay = FormulaNodes.ReadMinArgCount(year, month);
				}
				else
				{
					lastDay = FormulaNodes.ReadMaxArgCount(year, month);
				}
				// A day greater than that value is lowered to it; a smaller day is kept.
				if (day > lastDay)
				{
					day = lastDay;
				}
				serial = DateHelper.ToSerial(year, month, day, flag);
				// Results before 1900, or with a negative serial, give Num.
				if (year < 1900 || serial < 0.0)
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
			}
			// If an error was already pending, the original serial is what reaches ValidateNumber
			// here.
			return state.ValidateNumber(serial);
		}
	}

	/// <summary>
	/// Date serial of the last day of the month a given number of months away.
	/// </summary>
	internal class EomonthFunction : FormulaNodes.BondFunctionBase
	{
		internal EomonthFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target, bool use1904) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, target, use1904)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				double serial = this.EvaluateNumber(ref state, state.get_Slots()[index]);
				double months = this.EvaluateNumber(ref state, state.get_Slots()[index + 1]);
				if (!state.HasError())
				{
					sink.SetNumber(this.EndOfMonth(ref state, serial, months));
				}
			}
		}

		internal override void ReadCoordinate(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
		{
			if (this.CheckExactCount(ref state, 2))
			{
				double serial = this.EvaluateValue(ref state, this.arguments[0]);
				double months = this.EvaluateValue(ref state, this.arguments[1]);
				if (!state.HasError())
				{
					slot.StoreNumberValue(ref state, this.EndOfMonth(ref state, serial, months));
					return;
				}
				state.WriteResult(ref slot);
				return;
			}
			else
			{
				state.WriteResult(ref slot);
			}
		}

		internal override double ReadDouble(ref CalcEngine.EvalState state)
		{
			if (!this.CheckExactCount(ref state, 2))
			{
				return 0.0;
			}
			return this.EndOfMonth(ref state, this.EvaluateValue(ref state, this.arguments[0]), this.EvaluateValue(ref state, this.arguments[1]));
		}

		private double EndOfMonth(ref CalcEngine.EvalState state, double serial, double months)
		{
			bool flag = this.Is1904System();
			if (!DateHelper.IsValidSerial(serial, flag))
			{
				state.set_Error(ValueError.Num);
			}
			if (!state.HasError())
			{
				DateHelper date = default(DateHelper);
				date.SetSerial(serial, flag);
				// Same zero-based month shift and floor division as EdateFunction.AddMonths,
				// without the zero-date special case.
				int month = date.Month() - 1 + (int)months;
				int yearShift = ((month >= 0) ? month : (month - 11)) / 12;
				month -= yearShift * 12;
				int year = date.Year() + yearShift;
				month++;
				byte lastDayByte;
				// The day comes from ArgCountTableB for leap years other than 1900 and from
				// ArgCountTableA otherwise, indexed by the one-based month.
				if (DateHelper.IsLeapYear(year) && year != 1900)
				{
					lastDayByte = FormulaNodes.ArgCountTableB[month];
				}
				else
				{
					lastDayByte = FormulaNodes.ArgCountTableA[month];
				}
				int lastDay = lastDayByte;
				serial = DateHelper.ToSerial(year, month, lastDay, flag);
				// Num for a negative serial or a year before 1900.
				if (serial < 0.0 || year < 1900)
				{
					state.set_Error(ValueError.Num);
					return 0.0;
				}
			}
			return state.ValidateNumber(serial);
		}
	}

	internal partial class ArgumentCountFunction : FormulaNodes.BondFunctionBase
	{
		internal ArgumentCountFunction(CalcEngine engine, FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.FormulaNode[] args, FormulaNodes.FormulaNode target, bool use1904) : base(engine, kind, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, args, target, use1904)
		{
		}

		internal override void BindTo(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter value)
		{
			value.SetNumber(this.ReadDouble(ref state));
		}

		internal override void StoreError(ref CalcEngine.EvalState state, int index, FormulaNodes.ResultSink sink)
		{
			// Accepts one or two arguments. The first slot goes through EvaluateNumber. The second
			// goes through CountCellsWith with 1.0 when present and defaults to 1 when absent.
			// CountPeriodDays runs only if neither step recorded an error.
			if (this.CheckCountRange(ref state, 1, 2))
			{
				double serial = this.EvaluateNumber(ref state, state.get_Slots()[index]);
				int num = (this.ArgumentCount() == 2) ? this.CountCellsWith(ref state, state.get_Slots()[index + 1], 1.0) : 1;
				if (!state.HasError())
				{
					sink.SetNumber(this.CountPeriodDays(ref state, serial, num));
				}
			}
		}
	}
}
