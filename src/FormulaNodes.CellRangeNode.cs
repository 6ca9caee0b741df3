/*
 * Builds the expression-tree nodes for a formula engine, and each node answers the engine's read
 * paths (writer, result slot, double, text, running total) from one shared EvalState passed by
 * ref. Error nodes answer every path with #REF, and the text-constant nodes answer with a stored
 * string of at most 255 characters from the text constructor. The subtraction nodes read their
 * operands left to right, and the rounded variant routes every result through state.DateSerial.
 * CellRangeNode, whose formula text uses the calculator's table function name, evaluates to #NAME
 * through BindTo and Emit. It does its real work through ReadCoordinate and EvaluateInPlace, which
 * apply its input cells and attach the eval cursor to the compiler, and through TryCalculate,
 * which clears row flags on the input columns, stores ArrayState objects in the engine and
 * restores the flags in a finally block.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
	internal partial class FormulaNodes
	{
		internal partial class NamedReference : CellReference2
		{
			/// <summary>
			/// Delegates to the engine of A_0, passing nameTarget with this reference's row, column
			/// and their relative flags, plus whether A_0 is complete.
			/// </summary>
			protected override FormulaNode CreateNode(ref CalcEngine.CellLocation A_0, ArgumentTypes.FunctionKind kind)
			{
				return A_0.GetEngine().CreateCellRef(kind, nameTarget, base.Row(), base.isRowRelative, base.Column(), base.isColumnRelative, A_0.IsComplete());
			}

			/// <summary>
			/// Writes the row index into both ReferenceDepth and RowEnd, and the column index into
			/// both ArgumentCount and ColumnEnd, so each start/end pair in the state is equal.
			/// CellRangeNode.Resolve pairs these fields the same way.
			/// </summary>
			private void SetCellBounds(ref CalcEngine.EvalState state)
			{
				state.ReferenceDepth = state.RowEnd = base.GetRowIndex(ref state);
				state.ArgumentCount = state.ColumnEnd = base.GetColumnIndex(ref state);
			}
		}

		/// <summary>
		/// Kind Reference3DValue; BindTo and Emit both hand evaluation to the node that
		/// GetNameCellSource returns, through its method_82.
		/// </summary>
		internal sealed class AreaReferenceNode2 : FormulaNodes.NamedReference
		{
			internal AreaReferenceNode2(FormulaNodes.ArrayFormulaBlock block, int A_1, bool A_2, int A_3, bool A_4, bool A_5)
				: base(ArgumentTypes.FunctionKind.Reference3DValue, block, A_1, A_2, A_3, A_4, A_5)
			{
			}

			internal override void BindTo(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				base.GetNameCellSource(ref A_0).method_82(ref A_0, A_1);
			}

			internal override void Emit(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				base.GetNameCellSource(ref A_0).method_82(ref A_0, A_1);
			}
		}

		/// <summary>
		/// Constant #REF node. Every read path reports #REF: writers get the error, slots get
		/// SetError, ReadDouble sets the error and returns 0, StoreNumber only sets the error, and
		/// EvaluateText sets it and empties the buffer.
		/// </summary>
		internal class ErrorValueNode : LeafNode
		{
			internal ErrorValueNode(FormulaNodes.ArgumentTypes.FunctionKind kind)
				: base(kind, FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Error)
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

			/// <summary>
			/// Returns this same instance unless the visitor forces copies; a forced copy keeps the
			/// node kind and is interned through the visitor.
			/// </summary>
			internal override FormulaNode CloneWith(NodeVisitor A_0)
			{
				if (!A_0.AlwaysCopy())
				{
					return this;
				}
				return A_0.Intern(new ErrorValueNode(this.GetNodeType()));
			}

			internal override void Accept(CalcEngine A_0)
			{
				this.method_44(A_0, FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Error);
			}

			/// <summary>
			/// Text is prefix, the active calculator's #REF text, the operand suffix, then the
			/// suffix, in that order.
			/// </summary>
			internal override void WriteFormulaText(ref CalcEngine.EvalState A_0, FormulaNodes.FormulaNode A_1, ref CharBuffer A_2)
			{
				FormulaNodes.FormulaNode.WritePrefix(A_1, ref A_2);
				A_2.Append(A_0.GetActiveCalculator().ErrorText(SpreadsheetGear.ValueError.Ref));
				base.WriteOperandSuffix(ref A_0, ref A_2);
				FormulaNodes.FormulaNode.WriteSuffix(A_1, ref A_2);
			}

			/// <summary>
			/// Bytecode is the node kind followed by WriteZeros(4), with no sheet data, unlike
			/// SheetErrorNode.
			/// </summary>
			internal override void WriteBytecode(ref CalcEngine.EvalState A_0)
			{
				A_0.TokenWriter.WriteKind(this.GetNodeType());
				A_0.TokenWriter.WriteZeros(4);
			}
		}

		/// <summary>
		/// #REF constant tied to a sheet block. The block takes part in equality, hashing, cloning
		/// and bytecode, and its lifetime calls (method_17 on first use, Drop at zero) follow this
		/// node's use count.
		/// </summary>
		internal class SheetErrorNode : LeafNode
		{
			/// <summary>
			/// Compared by reference in MatchesNode and mixed into GetHashCode, so two nodes on
			/// different blocks never match.
			/// </summary>
			private FormulaNodes.ArrayFormulaBlock sheet;

			internal override bool MatchesNode(FormulaNodes.FormulaNode A_0)
			{
				// The cast runs only after base.MatchesNode succeeds, because && short-circuits.
				return base.MatchesNode(A_0) && this.sheet == ((FormulaNodes.SheetErrorNode)A_0).sheet;
			}

			public override int GetHashCode()
			{
				return Hashing.Mix2(base.GetHashCode(), this.sheet.GetBaseHashCode());
			}

			internal SheetErrorNode(FormulaNodes.ArgumentTypes.FunctionKind kind, FormulaNodes.ArrayFormulaBlock block)
				: base(kind, FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Error)
			{
				this.sheet = block;
			}

			internal override void AddRef()
			{
				// Only the first reference calls sheet.method_17. vmethod_49 calls Drop only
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

			/// <summary>
			/// The visitor maps the block first. This node is reused only when copying is not
			/// forced and the mapping gave back the same block; otherwise a new node with the
			/// mapped block is interned.
			/// </summary>
			internal override FormulaNode CloneWith(NodeVisitor A_0)
			{
				ArrayFormulaBlock target = A_0.MapSheet(this.sheet);
				if (!A_0.AlwaysCopy() && target == this.sheet)
				{
					return this;
				}
				return A_0.Intern(new SheetErrorNode(this.GetNodeType(), target));
			}

			internal override FormulaNodes.ArrayFormulaBlock GetSheet()
			{
				return this.sheet;
			}

			internal override void Accept(CalcEngine A_0)
			{
				this.method_44(A_0, FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Error);
			}

			internal override void vmethod_49(CalcEngine engine)
			{
				base.vmethod_49(engine);
				if (this.GetUseCount() == 0u)
				{
					this.sheet.Drop();
				}
			}

			internal override void WriteFormulaText(ref CalcEngine.EvalState A_0, FormulaNodes.FormulaNode A_1, ref CharBuffer A_2)
			{
				FormulaNodes.FormulaNode.WritePrefix(A_1, ref A_2);
				// method_42 receives the buffer first; the #REF text is appended only when it
				// returns true.
				if (this.sheet.method_42(ref A_0, ref A_2))
				{
					A_2.Append(A_0.GetActiveCalculator().ErrorText(SpreadsheetGear.ValueError.Ref));
				}
				base.WriteOperandSuffix(ref A_0, ref A_2);
				FormulaNodes.FormulaNode.WriteSuffix(A_1, ref A_2);
			}

			internal override void WriteBytecode(ref CalcEngine.EvalState A_0)
			{
				// Unlike ErrorValueNode, the sheet block is written between the kind and the four
				// zeros.
				A_0.TokenWriter.WriteKind(this.GetNodeType());
				A_0.TokenWriter.method_4(this.sheet);
				A_0.TokenWriter.WriteZeros(4);
			}
		}

		/// <summary>
		/// Holds a text constant: kind String, the Text flag in Accept, and quoted formula text.
		/// IsDate1904 separates the base class from Date1904NumericNode in equality, hashing and
		/// cloning.
		/// </summary>
		internal class NumericConstantNode : FormulaNode
		{
			private CharBuffer value;

			internal override bool MatchesNode(FormulaNodes.FormulaNode A_0)
			{
				FormulaNodes.NumericConstantNode other = (FormulaNodes.NumericConstantNode)A_0;
				// A_0 is cast without a type check, so callers must pass a NumericConstantNode or
				// subclass; two nodes match only if both text and the IsDate1904 flag agree.
				return this.value.Equals(ref other.value) && this.IsDate1904() == other.IsDate1904();
			}

			public override int GetHashCode()
			{
				// The flag is mixed as 3 or 1, so the same text in a 1904 node and a plain node
				// hashes differently.
				return Hashing.Mix3((int)this.GetNodeType(), this.IsDate1904() ? 3 : 1, this.value.GetHashCode());
			}

			internal NumericConstantNode(CharBuffer text)
				: base(ArgumentTypes.FunctionKind.String, (FormulaNodes.FunctionFlags)320, 0)
			{
				// Texts of up to 255 characters are copied whole; a 300-character text takes the
				// second branch and is built with a limit of 255.
				if (text.Length() <= 255)
				{
					this.value = new CharBuffer(ref text);
					return;
				}
				this.value = new CharBuffer(ref text, 255);
			}

			internal NumericConstantNode(ref FormulaCursor cursor)
				: base(ArgumentTypes.FunctionKind.String, (FormulaNodes.FunctionFlags)320, 0)
			{
				// Takes the cursor's slice from its current position to its end, with no 255 limit
				// on this path.
				cursor.GetBufferSlice(out this.value, cursor.GetPosition(), cursor.GetEnd() - cursor.GetPosition());
			}

			[SpecialName]
			internal virtual bool IsDate1904()
			{
				return false;
			}

			internal override void BindTo(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				A_1.method_47(ref this.value);
			}

			internal override void Emit(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				A_1.method_47(ref this.value);
			}

			internal override int ReadCount(ref CalcEngine.EvalState A_0)
			{
				// Each read below works from the stored text: ReadCount converts it with
				// StringToOrder, and ReadDouble and StoreNumber convert it through
				// GetNumericValue.
				return FormulaNodes.ResultWriter.StringToOrder(ref this.value);
			}

			internal override int ReadCountFlagged(ref CalcEngine.EvalState state, bool A_1)
			{
				return -1;
			}

			internal override int ReadNumberCount(ref CalcEngine.EvalState A_0, ref double A_1)
			{
				return 1;
			}

			internal override int ReadValueInto(ref CalcEngine.EvalState A_0, ref CharBuffer A_1)
			{
				// Compares this text to A_1 with the workbook calculator's Compare.
				return A_0.GetWorkbookCalculator().Compare(ref this.value, ref A_1);
			}

			internal override int ReadNodeInto(ref CalcEngine.EvalState state, FormulaNodes.FormulaNode node)
			{
				// The other node compares itself against this text, and the sign is flipped so the
				// result stays from this node's point of view, matching ReadValueInto.
				return -node.ReadValueInto(ref state, ref this.value);
			}

			internal override int ReadCell(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer)
			{
				// Same sign flip as ReadNodeInto, with the writer doing the comparison.
				return -writer.CompareStringTo(ref state, ref this.value);
			}

			internal override int ReadLength(ref CalcEngine.EvalState A_0)
			{
				return 1;
			}

			internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
			{
				A_1.SetTextValue(A_0.get_Formula(), ref this.value);
			}

			internal override double ReadDouble(ref CalcEngine.EvalState A_0)
			{
				return A_0.GetNumericValue(ref this.value);
			}

			internal override void EvaluateInPlace(ref CalcEngine.EvalState A_0)
			{
				// The order matters: the argument is popped and a level pushed before CurrentNode2
				// is read, so the text goes to the node of the new level.
				A_0.PopArgument();
				A_0.PushLevel();
				A_0.CurrentNode2().method_47(ref this.value);
			}

			internal override void StoreNumber(ref CalcEngine.EvalState A_0)
			{
				// Converts the text through GetNumericValue and passes it to
				// runningTotal.method_2.
				A_0.runningTotal.method_2(A_0.GetNumericValue(ref this.value));
			}

			internal override void EvaluateText(ref CalcEngine.EvalState A_0, ref CharBuffer A_1)
			{
				A_1.Assign(ref this.value);
			}

			internal override FormulaNode CloneWith(NodeVisitor A_0)
			{
				Workbook2 workbook = A_0.Workbook();
				CalcEngine engine = A_0.method_0();
				// Reuse happens when copying is not forced and either the 1904 flag already
				// matches the workbook or the text is empty. For example, a Date1904NumericNode
				// holding text cloned into a workbook whose Date1904 is false gets a replacement
				// from engine.CreateStructRef, interned by the engine.
				if (!A_0.AlwaysCopy() && (this.IsDate1904() == workbook.Date1904 || this.value.Length() == 0))
				{
					return this;
				}
				return engine.Intern(engine.CreateStructRef(ref this.value, A_0.Workbook()));
			}

			internal override void Accept(CalcEngine A_0)
			{
				this.method_44(A_0, FormulaNodes.FunctionFlags.Constant | FormulaNodes.FunctionFlags.Text);
			}

			[SpecialName]
			internal CharBuffer GetValue()
			{
				return this.value;
			}

			internal override void WriteFormulaText(ref CalcEngine.EvalState A_0, FormulaNodes.FormulaNode A_1, ref CharBuffer A_2)
			{
				FormulaNodes.FormulaNode.WritePrefix(A_1, ref A_2);
				A_2.AppendQuoted(ref this.value);
				FormulaNodes.FormulaNode.WriteSuffix(A_1, ref A_2);
			}

			internal override void WriteBytecode(ref CalcEngine.EvalState A_0)
			{
				A_0.TokenWriter.WriteKind(this.GetNodeType());
				// Bytecode is the kind followed by the text through WriteString with true.
				A_0.TokenWriter.WriteString(ref this.value, true);
			}

			/// <summary>
			/// Empty-text constant that reads as blank: writers get method_40, slots get SetBlank,
			/// ReadCount is 0 and text reads give an empty buffer. With empty text, CloneWith
			/// reuses it unless copying is forced.
			/// </summary>
			internal class BlankNode : NumericConstantNode
			{
				internal BlankNode()
					: base(CharBuffer.Empty)
				{
				}

				internal override void BindTo(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
				{
					A_1.method_40();
				}

				internal override void Emit(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
				{
					A_1.method_40();
				}

				internal override int ReadCount(ref CalcEngine.EvalState A_0)
				{
					return 0;
				}

				internal override int ReadValueInto(ref CalcEngine.EvalState A_0, ref CharBuffer A_1)
				{
					// Orders a blank below any text by its length: "abc" gives -3, and an empty
					// buffer gives 0.
					return -A_1.Length();
				}

				internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
				{
					A_1.SetBlank(A_0.Book);
				}

				internal override void EvaluateText(ref CalcEngine.EvalState A_0, ref CharBuffer A_1)
				{
					A_1.SetLength(0);
				}
			}

			/// <summary>
			/// Changes only IsDate1904 to true, which alters matching, hashing and the reuse test
			/// in CloneWith.
			/// </summary>
			internal class Date1904NumericNode : NumericConstantNode
			{
				internal Date1904NumericNode(CharBuffer text)
					: base(text)
				{
				}

				internal Date1904NumericNode(ref FormulaCursor cursor)
					: base(ref cursor)
				{
				}

				[SpecialName]
				internal override bool IsDate1904()
				{
					return true;
				}
			}
		}

		internal class SubtractNode : BinaryNode2
		{
			public override int GetHashCode()
			{
				// 31 is mixed into the base hash; RoundedSubtractNode mixes 23 instead, so the two
				// node types built on the same operands hash apart.
				return Hashing.Mix2(base.GetHashCode(), 31);
			}

			internal SubtractNode(FormulaNodes.FormulaNode A_0, FormulaNodes.FormulaNode A_1)
				: base(ArgumentTypes.FunctionKind.Subtract, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, A_0, A_1)
			{
			}

			internal override void BindTo(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				// C# evaluates left to right, so left.ReadDouble always runs before
				// right.ReadDouble, here and in every method below.
				A_1.method_54(ref A_0, this.left.ReadDouble(ref A_0) - this.right.ReadDouble(ref A_0));
			}

			internal override void ApplyPair(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1, FormulaNodes.ResultWriter A_2, FormulaNodes.ResultSink A_3)
			{
				A_3.method_54(ref A_0, A_1.EvaluateDouble(ref A_0) - A_2.EvaluateDouble(ref A_0));
			}

			internal override int ReadNumberCount(ref CalcEngine.EvalState A_0, ref double A_1)
			{
				double num = A_0.ValidateNumber(this.left.ReadDouble(ref A_0) - this.right.ReadDouble(ref A_0));
				// The difference goes through ValidateNumber before CompareRounded compares it
				// with A_1.
				return global::MathHelper.CompareRounded(ref num, ref A_1);
			}

			/// <summary>
			/// Returns the sign of the validated difference: 5 - 3 gives 1, 3 - 5 gives -1, and 4 -
			/// 4 gives 0.
			/// </summary>
			internal override int ReadLength(ref CalcEngine.EvalState A_0)
			{
				double num = A_0.ValidateNumber(this.left.ReadDouble(ref A_0) - this.right.ReadDouble(ref A_0));
				if (num > 0.0)
				{
					return 1;
				}
				if (num < 0.0)
				{
					return -1;
				}
				return 0;
			}

			internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
			{
				// Unlike ReadDouble, the raw difference goes to StoreCheckedNumber without
				// ValidateNumber; StoreNumber also passes it raw to runningTotal.
				A_1.StoreCheckedNumber(ref A_0, this.left.ReadDouble(ref A_0) - this.right.ReadDouble(ref A_0));
			}

			internal override double ReadDouble(ref CalcEngine.EvalState A_0)
			{
				return A_0.ValidateNumber(this.left.ReadDouble(ref A_0) - this.right.ReadDouble(ref A_0));
			}

			internal override void StoreNumber(ref CalcEngine.EvalState A_0)
			{
				A_0.runningTotal.method_2(this.left.ReadDouble(ref A_0) - this.right.ReadDouble(ref A_0));
			}

			internal override FormulaNode CloneWith(NodeVisitor A_0)
			{
				FormulaNode first = this.left;
				FormulaNode second = this.right;
				// The visitor may replace either operand through the refs; a false return means
				// neither changed, so this node is reused, otherwise a new node is interned.
				if (!A_0.VisitOperands(ref first, ref second))
				{
					return this;
				}
				return A_0.Intern(new SubtractNode(first, second));
			}

			protected override string OperatorText(ref CalcEngine.EvalState A_0)
			{
				return "-";
			}
		}

		/// <summary>
		/// Subtraction whose result is built in state.DateSerial by SubtractRounded and then read
		/// from there, so any evaluation overwrites that field.
		/// </summary>
		internal sealed class RoundedSubtractNode : BinaryNode2
		{
			public override int GetHashCode()
			{
				return Hashing.Mix2(base.GetHashCode(), 23);
			}

			internal RoundedSubtractNode(FormulaNodes.FormulaNode A_0, FormulaNodes.FormulaNode A_1)
				: base(ArgumentTypes.FunctionKind.Subtract, FormulaNodes.FunctionFlags.Number | FormulaNodes.FunctionFlags.flag_15, A_0, A_1)
			{
			}

			internal override void BindTo(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				SubtractRounded(ref A_0, this.left.ReadDouble(ref A_0), this.right.ReadDouble(ref A_0));
				// SetNumber reads state.DateSerial after SubtractRounded has set it, so these two
				// lines must stay in this order.
				A_1.SetNumber(A_0.DateSerial);
			}

			internal override void ApplyPair(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1, FormulaNodes.ResultWriter A_2, FormulaNodes.ResultSink A_3)
			{
				// When the sink's method_2 is true, the plain difference goes to method_54 and
				// SubtractRounded is skipped.
				if (A_3.method_2())
				{
					A_3.method_54(ref A_0, A_1.EvaluateDouble(ref A_0) - A_2.EvaluateDouble(ref A_0));
					return;
				}
				SubtractRounded(ref A_0, A_1.EvaluateDouble(ref A_0), A_2.EvaluateDouble(ref A_0));
				A_3.SetNumber(A_0.DateSerial);
			}

			internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
			{
				SubtractRounded(ref A_0, this.left.ReadDouble(ref A_0), this.right.ReadDouble(ref A_0));
				// Receives the whole state after SubtractRounded has written DateSerial.
				A_1.SetNumber(ref A_0);
			}

			internal override double ReadDouble(ref CalcEngine.EvalState A_0)
			{
				SubtractRounded(ref A_0, this.left.ReadDouble(ref A_0), this.right.ReadDouble(ref A_0));
				return A_0.DateSerial;
			}

			internal override void StoreNumber(ref CalcEngine.EvalState A_0)
			{
				SubtractRounded(ref A_0, this.left.ReadDouble(ref A_0), this.right.ReadDouble(ref A_0));
				A_0.runningTotal.method_2(A_0.DateSerial);
			}

			internal override FormulaNode CloneWith(NodeVisitor A_0)
			{
				FormulaNode first = this.left;
				FormulaNode second = this.right;
				if (!A_0.VisitOperands(ref first, ref second))
				{
					return this;
				}
				return A_0.Intern(new RoundedSubtractNode(first, second));
			}

			protected override string OperatorText(ref CalcEngine.EvalState A_0)
			{
				return "-";
			}

			/// <summary>
			/// Computes A_1 - A_2 into state.DateSerial and may replace it with 0. The test is
			/// written as MaxValue &gt;= |d| so that infinity and NaN both fail it and reach the
			/// #NUM branch. For example, 1e308 - (-1e308) overflows to infinity and yields #NUM
			/// with 0.
			/// </summary>
			private static void SubtractRounded(ref CalcEngine.EvalState state, double A_1, double A_2)
			{
				state.DateSerial = A_1 - A_2;
				double num = Math.Abs(state.DateSerial);
				if (double.MaxValue >= num)
				{
					// A nonzero result is kept only if it is at least the smallest normal double
					// (2.2250738585072014E-308) and GetExponent of the result is no more than 49
					// below GetExponent of A_1. The second test is waived when either operand is
					// exactly 0. An exact 0 result falls through and stays 0.
					if (num >= 2.2250738585072014E-308 && (global::MathHelper.GetExponent(ref state.DateSerial) - global::MathHelper.GetExponent(ref A_1) >= -49 || A_1 == 0.0 || A_2 == 0.0))
					{
						return;
					}
				}
				else
				{
					state.set_Error(SpreadsheetGear.ValueError.Num);
				}
				// Reached by an exact zero, by results below the smallest normal double, by the
				// cancellation case and by overflow; only overflow also sets #NUM. For example,
				// 1e-308 - 0 gives 1e-308, below the normal minimum, so it becomes 0 with no
				// error.
				state.DateSerial = 0.0;
			}
		}

		/// <summary>
		/// Computes constant - right; left is kept for cloning and the base class but is not read
		/// by the methods overridden here.
		/// </summary>
		internal sealed class ConstantMinusNode : SubtractNode
		{
			private double constant;

			internal ConstantMinusNode(FormulaNodes.FormulaNode A_0, FormulaNodes.FormulaNode A_1, double A_2)
				: base(A_0, A_1)
			{
				this.constant = A_2;
			}

			internal override void BindTo(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				// Only right is evaluated, so any work in left never runs on these paths.
				A_1.method_54(ref A_0, this.constant - this.right.ReadDouble(ref A_0));
			}

			internal override void EvaluateWith(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1, FormulaNodes.ResultSink A_2)
			{
				A_2.method_54(ref A_0, this.constant - A_1.EvaluateDouble(ref A_0));
			}

			internal override void Emit(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				// Emit hands just the right operand to EvaluateSingle; EvaluateWith then gets that
				// single operand's writer.
				base.EvaluateSingle(ref A_0, A_1, this.right);
			}

			internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
			{
				A_1.StoreCheckedNumber(ref A_0, this.constant - this.right.ReadDouble(ref A_0));
			}

			internal override double ReadDouble(ref CalcEngine.EvalState A_0)
			{
				return A_0.ValidateNumber(this.constant - this.right.ReadDouble(ref A_0));
			}

			internal override void StoreNumber(ref CalcEngine.EvalState A_0)
			{
				A_0.runningTotal.method_2(this.constant - this.right.ReadDouble(ref A_0));
			}

			internal override FormulaNode CloneWith(NodeVisitor A_0)
			{
				FormulaNode first = this.left;
				FormulaNode second = this.right;
				if (!A_0.VisitOperands(ref first, ref second))
				{
					return this;
				}
				// The constant is carried over unchanged to the rebuilt node.
				return A_0.Intern(new ConstantMinusNode(first, second, this.constant));
			}
		}

		/// <summary>
		/// Computes left - constant; right is kept for cloning and the base class but is not read
		/// by the methods overridden here.
		/// </summary>
		internal sealed class MinusConstantNode : SubtractNode
		{
			private double constant;

			internal MinusConstantNode(FormulaNodes.FormulaNode A_0, FormulaNodes.FormulaNode A_1, double A_2)
				: base(A_0, A_1)
			{
				this.constant = A_2;
			}

			internal override void BindTo(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				A_1.method_54(ref A_0, this.left.ReadDouble(ref A_0) - this.constant);
			}

			internal override void EvaluateWith(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1, FormulaNodes.ResultSink A_2)
			{
				A_2.method_54(ref A_0, A_1.EvaluateDouble(ref A_0) - this.constant);
			}

			internal override void Emit(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				// Emit hands just the left operand to EvaluateSingle, the mirror of
				// ConstantMinusNode.
				base.EvaluateSingle(ref A_0, A_1, this.left);
			}

			internal override int ReadNumberCount(ref CalcEngine.EvalState A_0, ref double A_1)
			{
				double num = A_0.ValidateNumber(this.left.ReadDouble(ref A_0) - this.constant);
				// Compares the validated left - constant with A_1 by CompareRounded.
				return global::MathHelper.CompareRounded(ref num, ref A_1);
			}

			internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
			{
				A_1.StoreCheckedNumber(ref A_0, this.left.ReadDouble(ref A_0) - this.constant);
			}

			internal override double ReadDouble(ref CalcEngine.EvalState A_0)
			{
				return A_0.ValidateNumber(this.left.ReadDouble(ref A_0) - this.constant);
			}

			internal override void StoreNumber(ref CalcEngine.EvalState A_0)
			{
				A_0.runningTotal.method_2(this.left.ReadDouble(ref A_0) - this.constant);
			}

			internal override FormulaNode CloneWith(NodeVisitor A_0)
			{
				FormulaNode first = this.left;
				FormulaNode second = this.right;
				if (!A_0.VisitOperands(ref first, ref second))
				{
					return this;
				}
				// The constant is carried over unchanged to the rebuilt node.
				return A_0.Intern(new MinusConstantNode(first, second, this.constant));
			}
		}

		internal sealed partial class CellRangeNode : FormulaNode
		{
			/// <summary>
			/// Top and first column of this range sit one above the row and column indexes used
			/// elsewhere in this node: with Top() 3 and FirstColumn() 2, the code works with row 2
			/// and column 1.
			/// </summary>
			private CellRange range;

			/// <summary>
			/// start and end are the input cells written as formula arguments; TryCalculate clears
			/// and restores the row flag on their columns.
			/// </summary>
			private CellPosition start;

			private CellPosition end;

			/// <summary>
			/// Both flags set means whole sheet, which adds the second input (end) in evaluation
			/// and text. IsLeftBounded and IsRightBounded both report isWholeColumn.
			/// </summary>
			private bool isWholeRow;

			private bool isWholeColumn;

			/// <summary>
			/// Either invalid flag makes WriteRangeToBuffer write #REF and TryCalculate return
			/// false; in text they decide which argument prints as #REF.
			/// </summary>
			internal bool startInvalid;

			internal bool endInvalid;

			internal CellRangeNode(Worksheet2 sheet, int A_1, int A_2, int A_3, int A_4, CellPosition A_5, CellPosition A_6, bool A_7, bool A_8, bool A_9, bool A_10)
				: base(ArgumentTypes.FunctionKind.Table, (FormulaNodes.FunctionFlags)16408, 0)
			{
				// MarkDirty is called on the sheet before any field is set.
				sheet.MarkDirty();
				this.range = new CellRange(A_1, A_2, A_3, A_4);
				this.start = A_5;
				this.end = A_6;
				this.isWholeRow = A_7;
				this.isWholeColumn = A_8;
				this.startInvalid = A_9;
				this.endInvalid = A_10;
			}

			internal override bool MatchesNode(FormulaNodes.FormulaNode A_0)
			{
				// Matches by identity only, so two separately built nodes with the same fields
				// never match.
				return this == A_0;
			}

			[SpecialName]
			internal override CellRange GetBounds()
			{
				// Subtracts 1 from the top and first column but not from bottom and last column:
				// range (3, 2, 8, 5) gives (2, 1, 8, 5).
				return new CellRange(this.range.Top() - 1, this.range.FirstColumn() - 1, this.range.Bottom(), this.range.LastColumn());
			}

			[SpecialName]
			internal bool IsLeftBounded()
			{
				return this.isWholeColumn;
			}

			[SpecialName]
			internal CellPosition GetTopLeft()
			{
				return this.start;
			}

			[SpecialName]
			internal CellPosition GetBottomRight()
			{
				return this.end;
			}

			[SpecialName]
			internal override bool IsReference()
			{
				return true;
			}

			[SpecialName]
			internal bool IsRightBounded()
			{
				return this.isWholeColumn;
			}

			[SpecialName]
			internal bool IsWholeRow()
			{
				return this.isWholeRow;
			}

			[SpecialName]
			internal override bool IsMultiCell()
			{
				return true;
			}

			[SpecialName]
			internal bool IsWholeSheet()
			{
				return this.isWholeColumn && this.isWholeRow;
			}

			[SpecialName]
			internal CellRange GetBounds2()
			{
				return this.range;
			}

			internal override void BindTo(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				// Yields #NAME here; the node's work runs through ReadCoordinate and
				// EvaluateInPlace instead.
				A_1.method_42(ref A_0, SpreadsheetGear.ValueError.Name);
			}

			internal override void Emit(ref CalcEngine.EvalState A_0, FormulaNodes.ResultWriter A_1)
			{
				A_1.method_42(ref A_0, SpreadsheetGear.ValueError.Name);
			}

			internal override void ReadCoordinate(ref CalcEngine.EvalState A_0, ref Worksheet2.ResultSlot A_1)
			{
				this.WriteRangeToBuffer(ref A_0, ref A_1);
			}

			internal override void EvaluateInPlace(ref CalcEngine.EvalState A_0)
			{
				// Writes into the slot at index method_53 of the eval cursor's method_50 array,
				// then pops the argument and resets state; the write must come first because the
				// reset follows.
				this.WriteRangeToBuffer(ref A_0, ref A_0.evalCursor.method_50()[A_0.evalCursor.method_53()]);
				A_0.PopArgument();
				A_0.ResetState();
			}

			internal override FormulaNode CloneWith(NodeVisitor A_0)
			{
				return A_0.VisitCellRange(this);
			}

			internal override FormulaNode.EvalResult Resolve(ref CalcEngine.EvalState state, int A_1, FormulaNodes.EvalMode mode)
			{
				// The starting mask comes from comparing the node level against the formula's
				// chain1.
				FormulaNode.EvalResult result = state.CompareNodeLevel(state.get_Formula().chain1);
				bool changed = false;
				// Each ApplyCellFilter call sees a different cell set in the row and column fields. The
				// whole-sheet case adds an extra pass at the first column. The last pass spans A_1
				// rows from RowBase.
				state.ReferenceDepth = (state.RowEnd = this.range.Top() - 1);
				if (this.IsWholeSheet())
				{
					state.ArgumentCount = (state.ColumnEnd = this.range.FirstColumn() - 1);
					changed = state.get_Formula().ApplyCellFilter(ref state, null, mode);
				}
				state.ArgumentCount = (state.ColumnEnd = state.CurrentRow());
				changed |= state.get_Formula().ApplyCellFilter(ref state, null, mode);
				state.ReferenceDepth = state.RowBase();
				state.RowEnd = state.ReferenceDepth + A_1 - 1;
				state.ColumnEnd = (state.ArgumentCount = this.range.FirstColumn() - 1);
				// Any filter pass that reported a change turns the mask to 0; with no change the
				// result keeps only its two low bits (result & 3).
				return result & (FormulaNode.EvalResult)(((changed |= state.get_Formula().ApplyCellFilter(ref state, null, mode)) ? 0 : 3));
			}

			internal override void Accept(CalcEngine A_0)
			{
				this.method_44(A_0, FormulaNodes.FunctionFlags.flag_4 | FormulaNodes.FunctionFlags.flag_5 | FormulaNodes.FunctionFlags.flag_15);
			}

			internal override void Visit(ref CalcEngine.EvalState state)
			{
				// Replaces the top argument with this node.
				state.PopArgument();
				state.PushArgument(this);
			}

			internal override void Reset()
			{
			}

			/// <summary>
			/// The first argument prints only for whole-sheet or whole-row nodes, and the second
			/// only for whole-sheet nodes (end) or nodes that are not whole-row (start). Whole-row
			/// only gives name(start,), neither flag gives name(,start), and whole sheet gives
			/// name(start,end).
			/// </summary>
			internal override void WriteFormulaText(ref CalcEngine.EvalState A_0, FormulaNodes.FormulaNode A_1, ref CharBuffer A_2)
			{
				CalculationSettings settings = A_0.GetActiveCalculator();
				A_2.Append(settings.TableFunctionName);
				A_2.Append('(');
				bool isR1C1 = A_0.ReferenceMode == SpreadsheetGear.ReferenceStyle.R1C1;
				bool wholeSheet;
				if ((wholeSheet = this.IsWholeSheet()) || this.IsWholeRow())
				{
					if (this.startInvalid)
					{
						A_2.Append(settings.ErrorText(SpreadsheetGear.ValueError.Ref));
					}
					else
					{
						A_0.Book.AppendReference(this.start, 0, 0, isR1C1, isR1C1, false, false, A_0.ReferenceMode, ref A_2);
					}
				}
				A_2.Append(settings.ListSeparator());
				if (wholeSheet || !this.IsWholeRow())
				{
					if (wholeSheet ? this.endInvalid : this.startInvalid)
					{
						A_2.Append(settings.ErrorText(SpreadsheetGear.ValueError.Ref));
					}
					else
					{
						A_0.Book.AppendReference((wholeSheet ? this.end : this.start), 0, 0, isR1C1, isR1C1, false, false, A_0.ReferenceMode, ref A_2);
					}
				}
				A_2.Append(')');
			}

			/// <summary>
			/// Keeps one coordinate of (A_0, A_1) and replaces the other. With Top() 3,
			/// FirstColumn() 2 and input (10, 7), a node that is not whole-column gives (2, 7),
			/// whole sheet gives (2, 7), and whole-column only gives (10, 1).
			/// </summary>
			internal CellPosition ClampStart(int A_0, int A_1)
			{
				if (!this.isWholeColumn)
				{
					A_0 = this.range.Top() - 1;
				}
				else if (this.isWholeRow)
				{
					A_0 = this.range.Top() - 1;
				}
				else
				{
					A_1 = this.range.FirstColumn() - 1;
				}
				return new CellPosition(A_0, A_1);
			}

			/// <summary>
			/// Keeps the row and uses FirstColumn() - 1 as the column; with FirstColumn() 2, input
			/// (10, 7) gives (10, 1).
			/// </summary>
			internal CellPosition GetRightEdge(int A_0, int A_1)
			{
				return new CellPosition(A_0, this.range.FirstColumn() - 1);
			}

			/// <summary>
			/// With Top() 3, FirstColumn() 2 and input (10, 7), a node that is not whole-column
			/// gives (10, 1), whole sheet gives (2, 1), and whole-column only gives (2, 7).
			/// </summary>
			internal CellPosition ClampEnd(int A_0, int A_1)
			{
				if (!this.isWholeColumn)
				{
					A_1 = this.range.FirstColumn() - 1;
				}
				else if (this.isWholeRow)
				{
					A_0 = this.range.Top() - 1;
					A_1 = this.range.FirstColumn() - 1;
				}
				else
				{
					A_0 = this.range.Top() - 1;
				}
				return new CellPosition(A_0, A_1);
			}

			internal bool TryCalculate(ref CalcEngine.EvalState state, RunStore.RangeCursor A_1)
			{
				Worksheet2 sheet = A_1.method_76();
				int row = A_1.method_55();
				int column = A_1.method_58();
				CalcEngine engine = state.Compiler;
				bool wholeSheet = this.IsWholeSheet();
				// Returns false before any flag or lock is touched, so the finally block never
				// runs for invalid nodes.
				if (this.startInvalid || this.endInvalid)
				{
					return false;
				}
				bool stopped;
				try
				{
					sheet.SetRowFlag(this.start.Column(), false);
					if (wholeSheet)
					{
						sheet.SetRowFlag(this.end.Column(), false);
					}
					// The ArrayState objects go into fields of the engine, not locals, so the
					// finally block can read and end them through engine.startLock and
					// engine.endLock.
					this.CreateLock(ref state, sheet, this.ClampStart(row, column), this.start, out engine.startLock);
					if (wholeSheet)
					{
						this.CreateLock(ref state, sheet, this.GetRightEdge(row, column), this.end, out engine.endLock);
					}
					stopped = this.CalculateRange(ref state, sheet, this.ClampEnd(row, column), A_1);
				}
				finally
				{
					// Each lock's method_2 result is read before method_1 is called on it, and
					// that result becomes the row flag restored on the input's column.
					bool startFlag = engine.startLock.method_2();
					bool endFlag = false;
					engine.startLock.method_1();
					if (wholeSheet)
					{
						endFlag = engine.endLock.method_2();
						engine.endLock.method_1();
					}
					sheet.SetRowFlag(this.start.Column(), startFlag);
					if (wholeSheet)
					{
						sheet.SetRowFlag(this.end.Column(), endFlag);
					}
				}
				// True means CalculateRange stopped because the compiler requested a stop.
				return stopped;
			}

			private bool CalculateRange(ref CalcEngine.EvalState state, Worksheet2 sheet, CellPosition position, RunStore.RangeCursor A_3)
			{
				// When the cursor at the clamped position passes the method_45/method_70 test, its
				// chain is drained first, and a stop request during that drain ends here with true
				// before any value is stored.
				RunStore.RangeCursor cursor = sheet.method_27(position.Row(), position.Column());
				if (!cursor.method_45() && cursor.method_70())
				{
					state.DrainChain(cursor);
					if (state.Compiler.IsStopRequested())
					{
						return true;
					}
				}
				// Stores the value from the column runs at position into A_3's current slot, then
				// clears the row flag on A_3's column.
				state.Cursor.WithPosition(sheet.GetColumnRuns(position.Column()), position.Row()).StoreValueAtCursor(ref state, ref A_3.method_50()[A_3.method_53()]);
				sheet.SetRowFlag(A_3.method_58(), false);
				return false;
			}

			private void CreateLock(ref CalcEngine.EvalState state, Worksheet2 sheet, CellPosition A_2, CellPosition A_3, out FormulaNodes.CellRangeNode.ArrayState A_4)
			{
				// Only constructs the ArrayState; the out parameter lets the caller place it
				// straight into an engine field.
				A_4 = new CellRangeNode.ArrayState(sheet, A_2, A_3);
			}

			private void WriteRangeToBuffer(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot A_1)
			{
				if (this.startInvalid || this.endInvalid)
				{
					state.WriteResultOrError(ref A_1, SpreadsheetGear.ValueError.Ref);
					return;
				}
				// Nothing is written to A_1 unless the calc phase is 0 and the workbook is not in
				// semi-automatic mode.
				if (state.Compiler.GetCalcPhase() == 0 && state.Book.CalculationMode() != SpreadsheetGear.Calculation.SemiAutomatic)
				{
					if (!state.IsLocked())
					{
						int row = state.RowBase();
						// The value of state.CurrentRow() is used as the column here, as in
						// Resolve.
						int column = state.CurrentRow();
						// Inputs are applied in the order start, right edge (whole sheet only),
						// then end, before the eval cursor is attached.
						this.ApplyCell(ref state, this.ClampStart(row, column));
						if (this.IsWholeSheet())
						{
							this.ApplyCell(ref state, this.GetRightEdge(row, column));
						}
						this.ApplyCell(ref state, this.ClampEnd(row, column));
						state.Compiler.AttachNode(state.evalCursor);
						return;
					}
					object obj;
					// When the state is locked, no inputs are applied; the attach runs under the
					// PendingNodes monitor, which is released in finally even if AttachNode
					// throws.
					Monitor.Enter(obj = state.Compiler.PendingNodes());
					try
					{
						state.Compiler.AttachNode(state.evalCursor);
					}
					finally
					{
						Monitor.Exit(obj);
					}
				}
			}

			private void ApplyCell(ref CalcEngine.EvalState state, CellPosition position)
			{
				RunStore.RangeCursor cursor = state.get_Formula().method_27(position.Row(), position.Column());
				if (!cursor.method_45())
				{
					int count = state.get_RowCount();
					// A zero count means the cursor handles it through method_37 and nothing is
					// positioned; otherwise the state cursor moves to the cursor's position, and
					// if method_56 fails, UnwindOpsTo rolls the state back to the saved count.
					if (count == 0)
					{
						cursor.method_37(ref state);
						return;
					}
					state.Cursor.SetPositionOn(cursor.method_54(), cursor.method_55());
					if (!cursor.method_56(ref state))
					{
						state.UnwindOpsTo(count);
					}
				}
			}
		}
	}
