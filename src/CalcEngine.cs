/*
 * Drives recalculation and one-off evaluation of formulas across every workbook held by a
 * WorkbookContext. Each public entry point first checks NeverRecalc. It then brings the tree of
 * calculation levels up to date through RecalculateDirty, which merges the dirty list, refreshes
 * caches, rebuilds chains and bumps the calc id, before running chains or binding a single formula
 * node. Evaluate and EvaluateInto share one EvalContext state: between BeginCalc and EndCalc they
 * set its sheet, source chain and row and column seeds, push a level, bind the node, then clear
 * the state and pop the level. The engine also hands out shared constant nodes, keeps a registry
 * of custom functions, and rewrites entries of the Arguments buffer into cached or numeric nodes.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using CF = SpreadsheetGear.CustomFunctions;

internal sealed partial class CalcEngine : CalcBase
{
		#region Public Members

		internal int Generation;
		private int DepthCounter;
		private int Budget;
		/// <summary>
		/// Set by MarkAllDirty. While it is set, RecalculateDirty refreshes every block and chain
		/// even when mustRecompute is false, and then clears it.
		/// </summary>
		private bool IsVolatile;

		#endregion

		#region Constructor

		/// <summary>
		/// Builds an engine at the Engine level with no parent. Its parts are created empty here,
		/// so workbooks are added afterwards.
		/// </summary>
		internal CalcEngine(WorkbookContext workbook)
			: base(workbook, null, CalcLevel.Engine)
		{
			this.Context2 = workbook;
			// The key is built from the workbook's list separator turned into a string, so the
			// separator used in formula text follows that setting.
			this.formulaContext = new CellLocation.LocationKey(workbook.method_79().ListSeparator().ToString(), CellLocation.LocationKey.KeyMode.Binary, FormulaNodes.ArgumentTypes.FunctionKind.Union);
			this.customFunctions = new Dictionary<string, SpreadsheetGear.CustomFunctions.Function>();
			this.Context = new EvalContext(this);
			// The calc id starts at 1 and already counts as bumped, so the first calculation
			// begins from a fresh id.
			this.calcId = 1;
			this.calcIdBumped = true;
			// A fixed buffer of 320 argument slots. ResolveArrayRange and TryNormalizeOperands
			// replace entries in it in place.
			this.Arguments = new FormulaNodes.FormulaNode[320];
			this.FormulaCells = new BucketSetBase<FormulaNodes.FormulaNode>.BucketSet(7);
			this.NameCells = new BucketSetBase<FormulaNodes.Formula>.BucketSet(7);
			// DirtyCells and CurrentCell are standalone blocks at CalcLevel.None, outside the
			// level tree that MarkAllDirty walks.
			this.DirtyCells = new BlockNode(workbook, this, CalcLevel.None, NodeFlags.None, 0);
			this.CurrentCell = new BlockNode(workbook, this, CalcLevel.None, NodeFlags.None, 0);
			this.snapshot = new Snapshot();
			this.cellLocation = new CellLocation();
			this.notifyQueue = new LinkedList<RunStore.RangeCursor>();
		}
	#endregion

		#region Private/Internal Members

		private const bool DefaultEnabled = true;

		/// <summary>
		/// This is static and shared by every engine. While it is set, ResolveArrayRange and
		/// TryNormalizeOperands leave their nodes unchanged.
		/// </summary>
		internal static bool IsBusy;
		internal static readonly ArgumentKind[] noArguments;
		internal readonly WorkbookContext Context2;
		internal readonly CellLocation.LocationKey formulaContext;
		internal BlockNode DirtyCells;
		internal BlockNode CurrentCell;
		internal static FormulaNodes.FunctionBase[] FunctionTable;
		internal static FormulaNodes.FunctionBase.FunctionBaseTable functionsByName;
		internal static FormulaNodes.FunctionDefinition.ArgumentTable argumentTable;
		internal Snapshot snapshot;
		internal CellLocation cellLocation;
		internal EvalContext Context;
		internal readonly FormulaNodes.FormulaNode[] Arguments;
		private static readonly CalcLevel[] calcLevels;
		private Dictionary<string, SpreadsheetGear.CustomFunctions.Function> customFunctions;
		private SpreadsheetGear.CustomFunctions.Function lastFunction;
		private bool isEvaluating;
		private bool DisableSharing;
		internal FormulaNodes.CellRangeNode.ArrayState startLock;
		internal FormulaNodes.CellRangeNode.ArrayState endLock;

		internal readonly FormulaNodes.NumericConstantNode BlankValue = new FormulaNodes.NumericConstantNode.BlankNode();

		/// <summary>
		/// The order of this array must match ValueError, because GetError reads slot (error - 1).
		/// </summary>
		internal readonly FormulaNodes.ErrorNode[] errorValues = new FormulaNodes.ErrorNode[] 
		{ 
			new FormulaNodes.ErrorNode(ValueError.Null), 
			new FormulaNodes.ErrorNode(ValueError.Div0), 
			new FormulaNodes.ErrorNode(ValueError.Value), 
			new FormulaNodes.ErrorNode(ValueError.Ref), 
			new FormulaNodes.ErrorNode(ValueError.Name), 
			new FormulaNodes.ErrorNode(ValueError.Num), 
			new FormulaNodes.ErrorNode(ValueError.NA) 
		};

		internal readonly FormulaNodes.BoolValue falseValue = new FormulaNodes.BoolValue(false);
		internal readonly FormulaNodes.BoolValue trueValue = new FormulaNodes.BoolValue(true);
		internal readonly FormulaNodes.NumberConstant zeroValue = new FormulaNodes.NumberConstant.ZeroConstant();
		internal readonly FormulaNodes.EmptyValueNode BlankNode = new FormulaNodes.EmptyValueNode();

		private BlockNode[] chains = new BlockNode[1];
		private CellRef[] pendingCells = new CellRef[1];

		internal bool IsEvaluating() { return this.isEvaluating; }
		/// <summary>
		/// Never reports work under NeverRecalc. Otherwise it runs RecalculateDirty first as a side
		/// effect, so the answer reflects the merged dirty state.
		/// </summary>
		internal bool HasPendingWork()
		{
			if (this.Context2.NeverRecalc)
				return false;
			this.RecalculateDirty();
			return this.NeedsCalculation();
		}

		

		internal void RegisterFunction(SpreadsheetGear.CustomFunctions.Function function)
		{
			// The name "*" registers a catch-all that FindFunction returns when no name matches.
			// Any other name goes into the dictionary, and Add throws if that name is already
			// registered.
			if (!function.Name.Equals("*"))
				this.customFunctions.Add(function.Name, function);
			else
				this.lastFunction = function;
			// Once workbooks exist, the new function may change formula results, so recalculation
			// is set up at once. With no workbook yet, nothing is marked.
			if (this.Context2.GetWorkbookCount() != 0)
			{
				this.RecalculateDirty2();
				this.MarkVolatile();
				this.MarkDirty();
			}
		}


		internal void MarkCellDirty(int index) { this.DirtyCells.Append(index, true); }
		internal void AddTrackedExpression(FormulaNodes.FormulaNode node) { this.FormulaCells.Add(node); }

		internal object PendingNodes() { return this.notifyQueue; }
		/// <summary>
		/// A cursor that is already attached is removed first, so it appears in the queue only once
		/// and moves to the end.
		/// </summary>
		internal void AttachNode(RunStore.RangeCursor cursor)
		{
			if (cursor.IsAttached())
				this.DetachNode(cursor);
			this.notifyQueue.AddLast(cursor);
			cursor.MarkAttached();
		}
		internal void DetachNode(RunStore.RangeCursor cursor)
		{
			this.notifyQueue.Remove(cursor);
			cursor.MarkDetached();
		}

		internal void AddTrackedFormula(FormulaNodes.Formula formula) { this.NameCells.Add(formula); }


		/// <summary>
		/// Marks every level and block dirty and flags the volatile formulas. With dirtyOnly set it
		/// stops there and leaves the calculation to a later call. Otherwise it runs the chain and
		/// always raises Done afterwards, whatever TryCalculateChain returns.
		/// </summary>
		internal void Recalculate(bool dirtyOnly, bool allowInterrupt)
		{
			if (this.Context2.NeverRecalc)
			{
				this.EnsureCalculated();
				return;
			}
			this.MarkAllDirty();
			if (!dirtyOnly)
			{
				this.TryCalculateChain(allowInterrupt);
				this.Context2.RaiseEndCalculate(CalculationState.Done);
			}
		}

		/// <summary>
		/// Same flow as Recalculate, but it calls the base MarkDirty instead of marking the whole
		/// tree.
		/// </summary>
		internal void RecalculateShallow(bool dirtyOnly, bool allowInterrupt)
		{
			if (this.Context2.NeverRecalc)
			{
				this.EnsureCalculated();
				return;
			}
			this.MarkDirty();
			if (!dirtyOnly)
			{
				this.TryCalculateChain(allowInterrupt);
				this.Context2.RaiseEndCalculate(CalculationState.Done);
			}
		}

		internal void Refresh()
		{
			if (this.Context2.NeverRecalc)
			{
				this.EnsureCalculated();
				return;
			}
			this.ResetCalculation();
		}
		/// <summary>
		/// A nested call skips RecalculateDirty and reuses the current state. Done is raised only
		/// when work remains and TryCalculateChain returns false.
		/// </summary>
		internal void CalculateIfNeeded(bool nested)
		{
			if (this.Context2.NeverRecalc)
			{
				this.EnsureCalculated();
				return;
			}
			if (!nested)
				this.RecalculateDirty();
			if (this.NeedsCalculation() && !this.TryCalculateChain(nested))
				this.Context2.RaiseEndCalculate(CalculationState.Done);
		}


		/// <summary>
		/// Recalculates the chain from one cursor. Only the outermost call opens and closes the
		/// calc, so nested calls run inside the caller's BeginCalc/EndCalc.
		/// </summary>
		internal void EvaluateNode(RunStore.RangeCursor cursor, bool nested)
		{
			if (this.Context2.NeverRecalc)
			{
				this.EnsureCalculated();
				return;
			}
			if (!nested)
			{
				this.RecalculateDirty();
				this.BeginCalc();
			}
			try
			{
				this.Context.State.RecalculateChain(cursor);
				// HasPendingWork runs RecalculateDirty again, so Done is raised only when nothing
				// is left after this chain.
				if (!this.HasPendingWork())
					this.Context2.RaiseEndCalculate(CalculationState.Done);
			}
			finally
			{
				if (!nested)
					this.EndCalc();
			}
		}


		/// <summary>
		/// isEvaluating stays true for the whole evaluation, including on exceptions. Returns null
		/// when the value carries an error.
		/// </summary>
		internal string EvaluateToString(Worksheet2 sheet, FormulaNodes.FormulaNode node, int baseIndex, int currentIndex)
		{
			this.isEvaluating = true;
			try
			{
				FormulaNodes.ResultWriter Expression = this.Evaluate(sheet, node, baseIndex, currentIndex, true);
				Expression.WriteToBuffer(ref this.Context.State);
				if (this.Context.State.IsErrorFree())
					return Expression.struct98_0.ToString();

				return null;
			}
			finally
			{
				this.isEvaluating = false;
			}
		}



		/// <summary>
		/// Binds one node as if it sat at the given row and column indices. Dirty work is merged
		/// first, so the node reads current values.
		/// </summary>
		internal FormulaNodes.ResultWriter Evaluate(Worksheet2 sheet, FormulaNodes.FormulaNode node, int baseIndex, int currentIndex, bool applyValue = false)
		{
			if (this.Context2.NeverRecalc)
				this.EnsureCalculated();
			else
				this.RecalculateDirty();
			this.BeginCalc();
			try
			{
				// The state is set up in this order before PushLevel, so the new level sees the
				// sheet, the chain3 source and both seeds.
				this.Context.State.MarkBlocked();
				this.Context.State.set_Formula(sheet);
				this.Context.State.SetFormulaSource(this.chain3);
				this.Context.State.SetRowBase(baseIndex);
				this.Context.State.set_RowSeed(baseIndex);
				this.Context.State.SetCurrentRow(currentIndex);
				this.Context.State.set_ColumnSeed(currentIndex);
				this.Context.State.PushLevel();
				FormulaNodes.ResultWriter writer = this.Context.State.CurrentNode2();
				this.Context.State.ClearError();
				node.BindTo(ref this.Context.State, writer);
				// An error raised while binding is copied into the writer, so callers see it as
				// the result value.
				if (this.Context.State.HasError())
					writer.method_1(this.Context.State.get_Error());
				if (applyValue)
					writer.ApplyValueTo(ref this.Context.State);

				// Sheet and source are cleared before the level is popped, so later uses of the
				// shared state do not see this sheet.
				this.Context.State.set_Formula(null);
				this.Context.State.SetFormulaSource(null);
				this.Context.State.PopLevel();
				return writer;
			}
			finally { this.EndCalc(); }
		}


		/// <summary>
		/// Works like Evaluate with every seed at zero. The result is spread over the given areas
		/// by FillArrayCells instead of being returned.
		/// </summary>
		internal void EvaluateInto(Worksheet2 sheet, FormulaNodes.FormulaNode node, RangeArea.AreaCollection areas, bool flag, int count)
		{
			if (this.Context2.NeverRecalc)
				this.EnsureCalculated();
			else
				this.RecalculateDirty();
			this.BeginCalc();
			try
			{
				this.Context.State.MarkBlocked();
				this.Context.State.set_Formula(sheet);
				this.Context.State.SetFormulaSource(this.chain3);
				this.Context.State.SetCurrentRow(0);
				this.Context.State.set_ColumnSeed(0);
				this.Context.State.SetRowBase(0);
				this.Context.State.set_RowSeed(0);
				this.Context.State.PushLevel();
				FormulaNodes.ResultWriter writer = this.Context.State.CurrentNode2();
				this.Context.State.ClearError();
				node.BindTo(ref this.Context.State, writer);
				if (this.Context.State.HasError())
					writer.method_1(this.Context.State.get_Error());
				writer.FillArrayCells(ref this.Context.State, areas, flag, count);

				this.Context.State.set_Formula(null);
				this.Context.State.SetFormulaSource(null);
				this.Context.State.PopLevel();
			}
			finally { this.EndCalc(); }
		}



		/// <summary>
		/// Scans Arguments[start .. start+count). It rewrites when some argument matches flag set
		/// 15 exactly and not all are plain, or when some match sets 6 and 15 and the range holds
		/// one argument or not all of them match. Example: count 2 with one shared argument and one
		/// plain argument gives sharedCount 1 &lt; 2, so the shared one is wrapped in a CachedNode.
		/// </summary>
		internal void ResolveArrayRange(int start, int count)
		{
			if (!IsBusy)
			{
				int plainCount = 0;
				int exactCount = 0;
				int sharedCount = 0;
				for (int index = start; index < start + count; ++index)
				{
					FormulaNodes.FunctionFlags flags = this.Arguments[index].GetFlags();
					if (FormulaNodes.HasNoFlags3To6(flags))
						++plainCount;
					if (FormulaNodes.MatchesFlagSet15Exact(flags))
						++exactCount;
					if (FormulaNodes.MatchesFlagSet6And15(flags))
						++sharedCount;
				}
				if (exactCount > 0 && plainCount < count || sharedCount > 0 && (count == 1 || sharedCount < count))
				{
					for (int index = start; index < start + count; ++index)
					{
						FormulaNodes.FormulaNode node = this.Arguments[index];
						// A numeric argument that reads without error is replaced by a fixed
						// number node. Zero uses PassThroughResult, any other value a NumberNode2
						// holding it. The method then returns at once, leaving later arguments as
						// they were.
						if ((node.GetFlags() & FormulaNodes.FunctionFlags.Number) != 0 && FormulaNodes.MatchesFlagSet15Exact(node.GetFlags()))
						{
							this.Context.State.ClearError();
							double value = node.ReadDouble(ref this.Context.State);
							if (this.Context.State.IsErrorFree())
							{
								if (value != 0.0)
									this.Arguments[index] = this.Intern(new FormulaNodes.NumberNode2(node, value));
								else
									this.Arguments[index] = this.Intern(new FormulaNodes.NumberNode2.PassThroughResult(node));
								return;
							}
						}
						// Arguments that match sets 6 and 15 are wrapped in an interned
						// CachedNode.
						if (FormulaNodes.MatchesFlagSet6And15(node.GetFlags()))
							this.Arguments[index] = this.Intern(new FormulaNodes.CachedNode(node));
					}
					return;
				}
			}
		}			

		/// <summary>
		/// Used on the NeverRecalc paths. Pending dirty state is still merged, but RecalculateDirty
		/// skips TryEvaluateCell under NeverRecalc.
		/// </summary>
		internal void EnsureCalculated()
		{
			this.RecalculateDirty();
		}

		internal void RecalculateDirty()
		{
			this.MergeDirtyList();
			this.RecalculateChildren();
			// A full recompute rebuilds the formulas of each workbook's defined names with
			// isBatching set, then refreshes every block and chain, including chain3 with true.
			if (this.mustRecompute)
			{
				int num = this.Context2.GetWorkbookCount();
				this.isBatching = true;
				for (int index = 0; index < num; ++index)
					this.Context2.GetWorkbookAt(index).GetDefinedNamesState().RebuildFormulas();
				this.isBatching = false;
				this.CurrentCell.RefreshAll();
				this.RebuildChains();
				this.chain3.Refresh(true);
			}
			else if (this.IsVolatile)
			{
				this.CurrentCell.RefreshAll();
				this.RebuildChains();
			}
			// The three flags are cleared only after their work is done, so work that throws part
			// way leaves them set.
			this.IsVolatile = false;
			this.mustRecompute = false;
			this.hasPendingChanges = false;
			// Work to do means values may have changed: values cached under the old calc id are
			// calculated again.
			if (this.NeedsCalculation())
				this.IncrementCalcId();
			if (!this.Context2.NeverRecalc)
				this.TryEvaluateCell(ref this.Context.State);
		}

		/// <summary>
		/// Refreshes the sheet caches of every workbook once, then clears the request flag.
		/// </summary>
		internal void RecalculateChildren()
		{
			if (this.needsChildRecalc)
			{
				int num = this.Context2.GetWorkbookCount();
				for (int index = 0; index < num; ++index)
					this.Context2.GetWorkbookAt(index).GetSheetState().RefreshAllCaches();
				this.needsChildRecalc = false;
			}
		}

		/// <summary>
		/// True while some level of the calculation tree is marked as having work.
		/// </summary>
		internal bool NeedsCalculation()
		{
			return this.IsDirty();
		}

		/// <summary>
		/// Marks every block of every level (the engine's, each workbook's, each sheet's and the
		/// leaf blocks) as needing a refresh, and the volatile formulas as to be calculated again
		/// (RecalculateDirty refreshes the chains when IsVolatile is set).
		/// </summary>
		internal void MarkAllDirty()
		{
			this.MergeDirtyList();
			CalcEngine.MarkAllDirty(this);
			this.IsVolatile = true;
		}

		/// <summary>
		/// Recurses through the tree. A level with children passes the call down, a leaf marks each
		/// of its blocks, and every level marks its own three chains. Count() is used as the length
		/// of whichever array the level has.
		/// </summary>
		internal static void MarkAllDirty(CalcBase level)
		{
			int count = level.Count();
			CalcBase[] children = level.Children();
			if (children != null)
			{
				for (int index = 0; index < count; ++index)
					CalcEngine.MarkAllDirty(children[index]);
			}
			else if (level.Nodes() != null)
			{
				BlockNode[] nodes = level.Nodes();
				for (int index = 0; index < count; ++index)
					nodes[index].MarkDirty();
			}
			level.chain1.MarkDirty();
			level.chain2.MarkDirty();
			level.chain3.MarkDirty();
		}

		/// <summary>
		/// Refreshes the formulas held by every block of the tree: deferred formulas are accepted
		/// again and changed entries are marked, as RefreshAll does for one block.
		/// </summary>
		internal void RebuildChains()
		{
			CalcEngine.RebuildChains(this);
		}

		/// <summary>
		/// Walks the tree in the same way as MarkAllDirty but calls RefreshAll.
		/// </summary>
		private static void RebuildChains(CalcBase level)
		{
			int count = level.Count();
			CalcBase[] children = level.Children();
			if (children != null)
			{
				for (int index = 0; index < count; ++index)
					CalcEngine.RebuildChains(children[index]);
			}
			else if (level.Nodes() != null)
			{
				BlockNode[] nodes = level.Nodes();
				for (int index = 0; index < count; ++index)
					nodes[index].RefreshAll();
			}
			level.chain1.RefreshAll();
			level.chain2.RefreshAll();
			level.chain3.RefreshAll();
		}

		/// <summary>
		/// With DisableSharing set, no node or formula counts as tracked.
		/// </summary>
		internal bool IsTracked(FormulaNodes.FormulaNode node) { return !this.DisableSharing && this.FormulaCells.Contains(node); }
		internal bool IsFormulaTracked(FormulaNodes.Formula formula) { return !this.DisableSharing && this.NameCells[formula] == formula; }

		/// <summary>
		/// If exactly one operand matches sets 6 and 15, only that one is wrapped in a CachedNode,
		/// and it is written to Arguments[index]. Returns true only when exactly one operand is out
		/// of line and reads without error, and value then holds that operand's number. Example:
		/// left out of line and right not gives value = left.ReadDouble(). When both or neither are
		/// out of line it returns false and value is left unchanged.
		/// </summary>
		internal bool TryNormalizeOperands(ref FormulaNodes.FormulaNode left, ref FormulaNodes.FormulaNode right, int index, out bool leftOutOfLine, out bool rightOutOfLine, ref double value)
		{
			if (IsBusy)
			{
				rightOutOfLine = false;
				leftOutOfLine = false;
				return false;
			}
			bool flag = FormulaNodes.MatchesFlagSet6And15(right.GetFlags());
			if (FormulaNodes.MatchesFlagSet6And15(left.GetFlags()))
			{
				if (!flag)
					left = this.Arguments[index] = this.Intern(new FormulaNodes.CachedNode(left));
			}
			else if (flag)
				right = this.Arguments[index] = this.Intern(new FormulaNodes.CachedNode(right));
			leftOutOfLine = left.IsOutOfLine();
			rightOutOfLine = right.IsOutOfLine();
			if (leftOutOfLine == rightOutOfLine)
				return false;
			this.Context.State.ClearError();
			value = (leftOutOfLine ? left : right).ReadDouble(ref this.Context.State);
			return this.Context.State.IsErrorFree();
		}

		/// <summary>
		/// The lookup uses the upper-cased name with the dictionary's default case-sensitive
		/// comparer, so only functions registered under upper-case names are found. Any other name
		/// gets lastFunction, which is null until a "*" function is registered.
		/// </summary>
		internal SpreadsheetGear.CustomFunctions.Function FindFunction(string name)
		{
			SpreadsheetGear.CustomFunctions.Function function;
			if (this.customFunctions.TryGetValue(name.ToUpper(), out function))
				return function;
			return this.lastFunction;
		}
		internal FormulaNodes.BoolValue GetBool(bool value)
		{
			if (!value)
				return this.falseValue;
			return this.trueValue;
		}
		/// <summary>
		/// Example: ValueError.Div0 maps to slot (Div0 - 1), which is the second entry when Null is
		/// 1.
		/// </summary>
		internal FormulaNodes.ErrorNode GetError(ValueError error) { return this.errorValues[(int)(error - 1)]; }

		/// <summary>
		/// Zero returns the shared zeroValue. Every other value gets a new node.
		/// </summary>
		internal FormulaNodes.FormulaNode GetInt(int value)
		{
			if (value == 0)
				return this.zeroValue;
			return new FormulaNodes.NumberConstant(value);
		}
		internal FormulaNodes.FormulaNode GetNumber(double value)
		{
			// Whole values that fit in a ushort take the integer path, so 3.0 gives GetInt(3). For
			// 2.5 the cast gives 2, which differs from 2.5, so it becomes a NumberNode.
			ushort Value = (ushort)value;
			if (Value == value)
				return this.GetInt(Value);
			return new FormulaNodes.NumberNode(value);
		}

		/// <summary>
		/// Builds the range from its corner, size and offsets.
		/// </summary>
		internal FormulaNodes.FormulaNode CreateArray(Worksheet2 context, int column, int row, int top, int left, int rowWidth, int columnWidth, CellPosition firstOffset, CellPosition secondOffset, bool flag, bool flag2, bool isRelative, bool flag3)
		{
			return new FormulaNodes.CellRangeNode(context, top, left, rowWidth, columnWidth, firstOffset, secondOffset, flag, flag2, isRelative, flag3);
		}

		internal FormulaNodes.FormulaNode CreateRangeRef(int offset, BiffRecordWriter reader, CellRange range)
		{
			// The formula is decoded in Array mode. The last flag is true when the range spans
			// more than one cell, and the result is wrapped so it provides the whole range.
			FormulaNodes.FormulaNode node = this.DecodeFormula(offset, reader, null, false, false, CalcMode2.Array, reader.GetContext(), false, false, true, !range.IsSingleCell());
			return new FormulaNodes.ArrayProvider(reader.GetContext(), range, node);
		}

		internal FormulaNodes.FormulaNode CreateCellRef(int offset, BiffRecordWriter reader, bool isShared, Worksheet2 sheet, bool first, bool second)
		{
			return this.DecodeFormula(offset, reader, null, isShared, false, CalcMode2.Cell, sheet, false, false, first, second);
		}

		internal FormulaNodes.FormulaNode CreateRef(ref FormulaCursor cursor, Worksheet2 sheet, int row, int column, ReferenceStyle style, Worksheet2 target, bool first, bool second)
		{
			return this.EvaluateInternal(ref cursor, sheet, row, column, CalcMode2.Cell, style, target, CellLocation.ParseMode.Suspended, false, false, first, second);
		}

		internal FormulaNodes.FormulaNode CreateReferenceFromArea(ref FormulaCursor cursor, Worksheet2 sheet, CellRange range, ReferenceStyle style)
		{
			FormulaNodes.FormulaNode node = this.EvaluateInternal(ref cursor, sheet, range.Top(), range.FirstColumn(), CalcMode2.Array, style, sheet, CellLocation.ParseMode.Suspended, false, false, true, !range.IsSingleCell());
			// A failed parse gives null instead of a wrapped provider.
			if (node == null)
				return null;
			return new FormulaNodes.ArrayProvider(sheet, range, node);
		}

		/// <summary>
		/// An absolute row above 32767 gets 983040 added, so 16-bit values 32768..65535 land at
		/// 1015808..1048575. A relative row is the difference from reader.GetLength() wrapped into
		/// 0..1048575: 5 - 10 gives 1048571.
		/// </summary>
		private static int ClampRow(bool absolute, int value, BiffRecordWriter reader)
		{
			if (absolute)
			{
				if (value > 32767)
					return value + 983040;
				return value;
			}
			return value - reader.GetLength() & 1048575;
		}
		/// <summary>
		/// Same scheme for columns. Absolute values 128..255 gain 16128 and become 16256..16383.
		/// Relative values are taken from reader.GetMark() and wrapped into 0..16383.
		/// </summary>
		private static int ClampColumn(bool absolute, int value, BiffRecordWriter reader)
		{
			if (absolute)
			{
				if (value > 127)
					return value + 16128;
				return value;
			}
			return value - reader.GetMark() & 16383;
		}

		/// <summary>
		/// Runs only when the reader has no extra data. The first reader.Marker tracked items have
		/// their deferred formulas released and accepted by this engine, with isBatching set
		/// meanwhile.
		/// </summary>
		internal void RefreshDependents(BiffRecordWriter reader)
		{
			if (!reader.HasExtra)
			{
				this.isBatching = true;
				TrackedList<FormulaNodes.CellReference3, FormulaNodes.CellReference3.CellRecordInfo> names = reader.Tracker.Items732;
				for (int index = 0; index < reader.Marker; ++index)
				{
					FormulaNodes.FormulaNode node = names.method_0(index).Formula();
					if (node != null && node.IsDeferred())
					{
						node.Release();
						node.Accept(this);
					}
				}
				BiffRecordWriter current = reader;
				this.isBatching = false;
				current.IsFinished = false;
			}
		}

		/// <summary>
		/// The first check skips the lock once the clock is set. The second check, inside the lock,
		/// lets only one caller record the time.
		/// </summary>
		private void InitializeClock()
		{
			if (this.isStarted)
				return;
			lock (this)
			{
				if (this.isStarted)
					return;
				DateTime dateTime = DateTime.Now;
				// timestamp is the current moment as a date serial, and wholeTime is its whole-day
				// part, the floor of that serial.
				this.timestamp = DateHelper.SerialFromTicks(dateTime.Ticks, false);
				this.currentYear = dateTime.Year;
				this.wholeTime = Math.Floor(this.timestamp);
				this.isStarted = true;
			}
		}

		private double timestamp;
		private int currentYear;
		private bool isStarted, calcActive, needsChildRecalc;
		internal bool isBatching;
		private LinkedList<RunStore.RangeCursor> notifyQueue;
		private double wholeTime;
		private int calcId;
		private bool calcIdBumped;
		/// <summary>
		/// Both flags, together with IsVolatile, are cleared at the end of RecalculateDirty.
		/// </summary>
		private bool mustRecompute, hasPendingChanges;
		/// <summary>
		/// These are the sets IsTracked and IsFormulaTracked check, filled by AddTrackedExpression
		/// and AddTrackedFormula.
		/// </summary>
		private BucketSetBase<FormulaNodes.FormulaNode>.BucketSet FormulaCells;
		private BucketSetBase<FormulaNodes.Formula>.BucketSet NameCells;

		private CalcPhase calcPhase;
		#endregion
}
