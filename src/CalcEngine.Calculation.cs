/*
 * Runs dependency-driven recalculation for the engine. TryCalculateChain brackets a pass with
 * BeginCalc and EndCalc. TryCalculate hands the engine itself to EvaluateDependents, which walks
 * the calculation levels, gathers dirty block nodes into the shared chains array via
 * CollectDirtyCells, and evaluates them; the range cursors in notifyQueue are then worked off by
 * ResolvePending and DrainNotifyQueue. Throughout, a true result means a step reported a stop, and
 * it is passed straight up to the caller. The nested structs cover the rest: counting and copying
 * visited cells, recording marked cells per row, testing values against a prepared comparison
 * criterion, and wrapping parser operand entries in CodeSink nodes.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;

internal sealed partial class CalcEngine : CalcBase
{
	/// <summary>
	/// Builds the function descriptor from the arguments, stores it in FunctionTable at slot A_0,
	/// replacing whatever was there, and adds the same instance to functionsByName, so both lookups
	/// share one object.
	/// </summary>
	private static void RegisterRule(int A_0, int A_1, int A_2, ArgumentKind A_3, ArgumentKind A_4, ArgumentKind[] A_5)
	{
		FormulaNodes.FunctionBase @class = new FormulaNodes.FunctionBase(A_0, A_1, A_2, A_3, A_4, A_5);
		CalcEngine.FunctionTable[A_0] = @class;
		CalcEngine.functionsByName.Add(@class);
	}
	internal RunStore.RunBounds[] GetEntries()
	{
		return this.Context2.GetStyleTables();
	}
	/// <summary>
	/// The result of EvaluateDependents is not used here. Chain state and the next-run cursor are
	/// reset in every case, and the return value comes from asking the context whether a
	/// calculation is still pending after that reset.
	/// </summary>
	internal bool TryCalculate()
	{
		this.EvaluateDependents(this, ref this.Context.StateRef);
		this.Context.StateRef.ResetChainState();
		this.Context.StateRef.nextRunCursor.method_47();
		return this.IsStopRequested();
	}
	internal bool IsStopRequested()
	{
		return this.Context2.IsCalculationPending();
	}
	/// <summary>
	/// Works only on CurrentCell, and only when it needs a refresh; otherwise it returns false. It
	/// first tries CalculateNode in the ready state, then falls back to EvaluateCell in the blocked
	/// state. The finally block resets chain state on each exit, including an early return or an
	/// exception.
	/// </summary>
	internal bool TryEvaluateCell(ref CalcEngine.EvalState state)
	{
		bool result;
		// Dirty entries are merged before the refresh check so that NeedsRefresh sees them.
		this.MergeDirtyList();
		if (this.CurrentCell.NeedsRefresh())
		{
			state.ClearError();
			try
			{
				state.MarkReady();
				if (state.CalculateNode(this.CurrentCell))
				{
					result = true;
					return result;
				}
				state.MarkBlocked();
				result = this.EvaluateCell(this.CurrentCell);
				return result;
			}
			finally
			{
				state.ResetChainState();
			}
		}
		result = false;
		return result;
	}
	/// <summary>
	/// DepthCounter is the number of filled slots in chains. When the array is full its length
	/// doubles, so a full array of 8 grows to 16 before the ninth node is written.
	/// </summary>
	private void QueueCell(BlockNode block)
	{
		if (this.DepthCounter == this.chains.Length)
		{
			System.Array.Resize<BlockNode>(ref this.chains, this.DepthCounter * 2);
		}
		this.chains[this.DepthCounter++] = block;
	}
	/// <summary>
	/// Budget counts the filled slots of pendingCells, which grows by doubling like chains. Budget
	/// is incremented only on the second write, so the node and its index land in the same slot.
	/// </summary>
	internal void PushDependency(BlockNode block, int A_1)
	{
		if (this.Budget == this.pendingCells.Length)
		{
			System.Array.Resize<CalcEngine.CellRef>(ref this.pendingCells, this.Budget * 2);
		}
		this.pendingCells[this.Budget].targetNode = block;
		this.pendingCells[this.Budget++].targetIndex = A_1;
	}
	/// <summary>
	/// Recalculates level by level in the order of calcLevels. Levels above the kind of
	/// A_0.chain3 are never visited. Returns true as soon as any step reports a stop.
	/// </summary>
	internal bool EvaluateDependents(CalcBase A_0, ref CalcEngine.EvalState state)
	{
		BlockNode[] array = null;
		if (this.TryEvaluateCell(ref state))
		{
			return true;
		}
		if (A_0 != null)
		{
			int i;
			CalcLevel level;
			int num;
			try
			{
				for (i = 0; i < CalcEngine.calcLevels.Length; i++)
				{
					level = CalcEngine.calcLevels[i];
					if (level > A_0.chain3.Kind())
					{
						break;
					}
					// Each level refills chains from slot 0, overwriting the previous level's
					// nodes.
					this.DepthCounter = 0;
					state.MarkReady();
					this.CollectDirtyCells(A_0, ref state, level);
					// chains is read only after collection, because QueueCell may have replaced
					// the array while resizing it.
					array = this.chains;
					if (this.IsStopRequested())
					{
						bool result = true;
						return result;
					}
					num = this.DepthCounter;
					if (num != 0)
					{
						// Only the first queued node decides which path the whole batch of this
						// level takes.
						if (!array[0].IsQueued())
						{
							// First pass: every node gets CalculateNode in the ready state. Only
							// after all succeed does the second pass run EvaluateCell in the
							// blocked state.
							for (int j = 0; j < num; j++)
							{
								if (state.CalculateNode(array[j]))
								{
									bool result = true;
									return result;
								}
							}
							state.MarkBlocked();
							for (int j = 0; j < num; j++)
							{
								if (this.EvaluateCell(array[j]))
								{
									bool result = true;
									return result;
								}
							}
						}
						else
						{
							state.MarkBlocked();
							for (int j = 0; j < num; j++)
							{
								BlockNode node = array[j];
								// After a node's iterations finish without a stop, its owner, when
								// it has one, is marked clean.
								if (state.RunIterations(node))
								{
									bool result = true;
									return result;
								}
								if (node.Owner() != null)
								{
									node.Owner().ClearDirty();
								}
							}
						}
					}
				}
			}
			finally
			{
				// Clears references so the arrays do not keep nodes alive after the pass. Each
				// loop stops at the first null, which relies on the filled entries forming a
				// contiguous prefix.
				array = this.chains;
				for (int j = 0; j < array.Length; j++)
				{
					if (array[j] == null)
					{
						break;
					}
					array[j] = null;
				}
				for (int j = 0; j < this.pendingCells.Length; j++)
				{
					if (this.pendingCells[j].targetNode == null)
					{
						break;
					}
					this.pendingCells[j].targetNode = null;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Walks the tree recursively. Below the level of chain1 it descends into children, or
	/// into the leaf node array when there are no children. At the level of one of the three
	/// chain nodes (chain1, chain2, chain3) it queues that node. Nodes that need a refresh but
	/// are empty are unlocked instead of queued.
	/// </summary>
	private void CollectDirtyCells(CalcBase A_0, ref CalcEngine.EvalState state, CalcLevel A_2)
	{
		if (!this.IsStopRequested())
		{
			if (A_2 < A_0.chain1.Kind())
			{
				// num bounds both the Children array and the Nodes array. When num is 0, nothing
				// is queued and the method simply falls through to its end.
				int num = A_0.Count();
				if (num != 0)
				{
					CalcBase[] array = A_0.Children();
					if (array != null)
					{
						for (int i = 0; i < num; i++)
						{
							CalcBase child = array[i];
							// Only children for which IsDirty returns true are searched, so clean
							// subtrees are skipped.
							if (child.IsDirty())
							{
								this.CollectDirtyCells(child, ref state, A_2);
							}
						}
					}
					else
					{
						// A node with no child array holds its block nodes directly, and these are
						// the leaves queued at this level.
						BlockNode[] array2 = A_0.Nodes();
						for (int j = 0; j < num; j++)
						{
							BlockNode class2 = array2[j];
							if (class2.NeedsRefresh())
							{
								if (!class2.IsEmpty())
								{
									this.QueueCell(class2);
								}
								else
								{
									// An empty node that needs a refresh is unlocked right away,
									// since there is nothing to evaluate.
									class2.ClearLocked();
								}
							}
						}
					}
					return;
				}
			}
			else
			{
				if (A_2 == A_0.chain1.Kind())
				{
					if (A_0.chain1.NeedsRefresh())
					{
						if (!A_0.chain1.IsEmpty())
						{
							this.QueueCell(A_0.chain1);
						}
						else
						{
							A_0.chain1.ClearLocked();
						}
					}
					return;
				}
				if (A_2 == A_0.chain2.Kind())
				{
					if (A_0.chain2.NeedsRefresh())
					{
						if (!A_0.chain2.IsEmpty())
						{
							this.QueueCell(A_0.chain2);
						}
						else
						{
							A_0.chain2.ClearLocked();
						}
					}
					return;
				}
				// Reached only when A_2 is at or above the kind of chain1 and matches neither
				// chain1 nor chain2. This node is queued or cleared without a refresh
				// check.
				if (!A_0.chain3.IsEmpty())
				{
					this.QueueCell(A_0.chain3);
				}
				else
				{
					A_0.chain3.ClearLocked();
					// Clearing the owner's dirty flag here means a later IsDirty check from the
					// parent skips this subtree.
					A_0.ClearDirty();
				}
			}
		}
	}
	/// <summary>
	/// A HeadIndex of 0 means there is no formula to evaluate. When EvaluateNextFormula reports a
	/// stop, the method returns true before ClearLocked, so the block stays locked; only a
	/// completed or empty block is unlocked.
	/// </summary>
	private bool EvaluateCell(BlockNode block)
	{
		int num = block.HeadIndex();
		if (num != 0)
		{
			block.ClearCollapsed();
			this.Context.StateRef.SetFormulaSource(block);
			if (this.Context.StateRef.EvaluateNextFormula(num))
			{
				return true;
			}
		}
		block.ClearLocked();
		return false;
	}
	/// <summary>
	/// A_0 true means the caller already holds an open calc bracket, so RecalculateDirty, BeginCalc
	/// and EndCalc are skipped. Nothing happens unless the engine is dirty.
	/// </summary>
	private bool TryCalculateChain(bool A_0)
	{
		if (this.IsDirty())
		{
			if (!A_0)
			{
				this.RecalculateDirty();
				this.BeginCalc();
			}
			try
			{
				this.Context.StateRef.ClearError();
				// ResolvePending runs only when TryCalculate returned false, because of the
				// short-circuit. In either case, a true result drains the whole notify queue
				// before returning.
				if (this.TryCalculate() || this.ResolvePending())
				{
					this.DrainNotifyQueue();
					return true;
				}
			}
			finally
			{
				// EndCalc runs on every exit, including exceptions, so it always pairs with the
				// BeginCalc above.
				if (!A_0)
				{
					this.EndCalc();
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Empties notifyQueue completely. A cursor is detached, and its flag cleared through
	/// SetRowFlag, only when method_57 reports true and the cursor is still attached; every other
	/// cursor is simply dropped.
	/// </summary>
	private void DrainNotifyQueue()
	{
		for (;;)
		{
			System.Collections.Generic.LinkedListNode<RunStore.RangeCursor> first = this.notifyQueue.First;
			if (first == null)
			{
				break;
			}
			this.notifyQueue.RemoveFirst();
			RunStore.RangeCursor value = first.Value;
			if (value.method_57())
			{
				if (value.IsAttached())
				{
					value.MarkDetached();
					value.method_76().SetRowFlag(value.method_58(), false);
				}
			}
		}
	}
	/// <summary>
	/// An empty queue returns false without touching calcPhase. Otherwise each cursor is
	/// recalculated in the Partial phase. A cursor whose range node reports a stop stays at the
	/// head of the queue, and the method returns true.
	/// </summary>
	private bool ResolvePending()
	{
		System.Collections.Generic.LinkedListNode<RunStore.RangeCursor> first = this.notifyQueue.First;
		if (first == null)
		{
			return false;
		}
		this.calcPhase = CalcEngine.CalcPhase.Partial;
		try
		{
			do
			{
				RunStore.RangeCursor value = first.Value;
				// The cast assumes every queued cursor points at a CellRangeNode; any other node
				// type throws InvalidCastException.
				FormulaNodes.CellRangeNode @class = (FormulaNodes.CellRangeNode)value.FormulaAtCursor();
				this.Context.StateRef.LoadCursor(value);
				if (@class.TryCalculate(ref this.Context.StateRef, value))
				{
					return true;
				}
				this.notifyQueue.RemoveFirst();
				value.MarkDetached();
				first = this.notifyQueue.First;
			}
			while (first != null);
			// Once the queue is empty, one more full TryCalculate pass runs in the Full phase. The
			// finally block returns the phase to None on every exit.
			this.calcPhase = CalcEngine.CalcPhase.Full;
			return this.TryCalculate();
		}
		finally
		{
			this.calcPhase = CalcEngine.CalcPhase.None;
		}
	}
	/// <summary>
	/// Resets the per-pass flags before entering the context's nested-call scope. IsCalculating
	/// reports calcActive until EndCalc.
	/// </summary>
	private void BeginCalc()
	{
		this.isStarted = false;
		this.calcPhase = CalcEngine.CalcPhase.None;
		this.calcActive = true;
		this.Context2.BeginNestedCall();
	}
	private void EndCalc()
	{
		this.Context2.EndNestedCall();
		this.calcActive = false;
	}
	/// <summary>
	/// Looks up a function definition at the cursor, skipping the prefix first. The cursor position
	/// is saved and restored, so the caller's cursor does not move.
	/// </summary>
	private FormulaNodes.FunctionDefinition ReadFormula(ref FormulaCursor A_0)
	{
		int num = A_0.GetPosition();
		A_0.SkipXlfnPrefix();
		FormulaNodes.FunctionDefinition result = CalcEngine.argumentTable.Find(A_0);
		A_0.SetPosition(num);
		return result;
	}
	internal bool IsCalculating()
	{
		return this.calcActive;
	}
	internal CalcEngine.CalcPhase GetCalcPhase()
	{
		return this.calcPhase;
	}
	/// <summary>
	/// Reports true when either startLock or endLock reports the sheet and coordinates; endLock is
	/// asked only if startLock says no.
	/// </summary>
	internal bool HasDependencyAt(Worksheet2 sheet, int A_1, int A_2)
	{
		bool result;
		if (this.startLock.method_0(sheet, A_1, A_2))
		{
			result = true;
		}
		else
		{
			if (this.endLock.method_0(sheet, A_1, A_2))
			{
				result = true;
			}
			else
			{
				result = false;
			}
		}
		return result;
	}
	internal int GetCalcId()
	{
		return this.calcId;
	}
	/// <summary>
	/// Bumps calcId at most once until ResetCalcIdFlag clears calcIdBumped. On reaching
	/// int.MaxValue, for example from 2147483646 to 2147483647, the id wraps to 1, all cells are
	/// released and a full recalculation is requested, so calcId never keeps the maximum value.
	/// </summary>
	internal void IncrementCalcId()
	{
		if (!this.calcIdBumped)
		{
			this.calcIdBumped = true;
			int num = this.calcId + 1;
			this.calcId = num;
			if (num == 2147483647)
			{
				this.calcId = 1;
				this.ReleaseAllCells();
				this.Context2.RecalculateAll();
			}
		}
	}
	/// <summary>
	/// Returns the current id and re-arms IncrementCalcId for its next bump.
	/// </summary>
	internal int ResetCalcIdFlag()
	{
		if (this.calcIdBumped)
		{
			this.calcIdBumped = false;
		}
		return this.calcId;
	}
	/// <summary>
	/// Visits is kept as a double so that large ranges add up without integer overflow. Depth is
	/// used as a column offset from EndCell.
	/// </summary>
	internal struct RangeVisitor
	{
		internal FormulaNodes.ResultWriter StartCell;
		internal FormulaNodes.ResultWriter EndCell;
		internal CalcEngine.CriteriaMatch Criteria;
		internal double Visits;
		internal short Depth;
		internal bool IncludeStart;
		internal bool IncludeEnd;
		internal void Init(FormulaNodes.ResultWriter A_0, FormulaNodes.ResultWriter A_1, bool A_2, bool A_3)
		{
			this.StartCell = A_0;
			this.EndCell = A_1;
			this.IncludeStart = A_2;
			this.IncludeEnd = A_3;
		}
		/// <summary>
		/// With no EndCell, nothing is written and the return value depends only on the include
		/// flags; with an EndCell, the offset cell at row A_1 is processed and false is returned.
		/// </summary>
		internal bool VisitCell(ref CalcEngine.EvalState state, int A_1)
		{
			this.Visits += 1.0;
			if (this.EndCell != null)
			{
				this.EndCell.GetOffsetCell(ref state, A_1, this.Depth).method_66(ref state);
				return false;
			}
			return this.IncludeStart || this.IncludeEnd;
		}
		/// <summary>
		/// Temporarily narrows the state's row window to A_2 rows starting at EndCell.FirstRow +
		/// A_1, copies that column's values, and then restores both fields. For example, FirstRow
		/// 10, A_1 2 and A_2 3 give rows 12 through 14.
		/// </summary>
		internal void VisitRange(ref CalcEngine.EvalState state, int A_1, int A_2)
		{
			this.Visits += A_2;
			if (this.EndCell != null)
			{
				int referenceDepth = state.ReferenceDepth;
				int rowEnd = state.RowEnd;
				state.ReferenceDepth = this.EndCell.FirstRow + A_1;
				state.RowEnd = state.ReferenceDepth + A_2 - 1;
				this.EndCell.GetOwner().GetColumnRuns(this.EndCell.ColStart + this.Depth).CopyValuesTo(ref state);
				state.ReferenceDepth = referenceDepth;
				state.RowEnd = rowEnd;
			}
		}
		/// <summary>
		/// Counts a visit only when TryPushNext succeeds. Returns true only when there is no
		/// EndCell.
		/// </summary>
		internal bool VisitCellSafe(ref CalcEngine.EvalState state, int A_1)
		{
			if (this.EndCell != null)
			{
				if (this.EndCell.GetOffsetCell(ref state, A_1, this.Depth).TryPushNext(ref state))
				{
					this.Visits += 1.0;
				}
				return false;
			}
			return true;
		}
	}
	internal struct SpanTracker
	{
		/// <summary>
		/// Works in two modes. When Reserve was given A_0 &gt; 1, rowSets holds one CellIndex per
		/// slot; otherwise the single CellIndex current marks whole indices. pendingStart and
		/// pendingEnd buffer a run of consecutive indices before it is written into current.
		/// </summary>
		internal struct SpanSet
		{
			private CellIndex[] rowSets;
			private int startIndex;
			private int spanCount;
			private const int maxSpan = 2147483646;
			private int pendingStart;
			private int pendingEnd;
			private int currentIndex;
			private CellIndex current;
			/// <summary>
			/// In array mode this trims A_1 and A_2 past marked spans at either end. With spans
			/// 0..3 and 8..9 and A_2 = 9, the result is A_1 = 4 and A_2 = 7. In single mode, a
			/// marked index yields A_1 = 1 and A_2 = -1, an empty range.
			/// </summary>
			internal void GetRunBounds(int A_0, ref int A_1, ref int A_2)
			{
				this.currentIndex = A_0;
				if (this.rowSets != null)
				{
					this.current = this.rowSets[A_0];
					if (this.current.Count() > 0)
					{
						int num = this.current.SpanIndex(0);
						if (this.current.Spans()[num].Start() == 0)
						{
							A_1 = this.current.Spans()[num].End() + 1;
						}
						num = this.current.SpanIndex(this.current.Count() - 1);
						if (this.current.Spans()[num].End() == A_2)
						{
							A_2 = this.current.Spans()[num].Start() - 1;
							return;
						}
					}
				}
				else
				{
					if (this.current.IsMarked(A_0))
					{
						A_1 = 1;
						A_2 = -1;
					}
				}
			}
			/// <summary>
			/// A_0 is a base, A_1 an offset that is advanced in place, and A_2 the total length. A
			/// marked run at the offset is skipped, and 0 is returned if that reaches A_2;
			/// otherwise the end offset of the next stretch is returned. For example, A_0 0, A_1 0,
			/// A_2 10 with marked 0..2 and unmarked 3..6 gives A_1 = 3 and a result of 7.
			/// </summary>
			internal int GetNextBoundary(int A_0, ref int A_1, int A_2)
			{
				if (this.rowSets != null)
				{
					A_0 += A_1;
					int start;
					int end;
					bool isSet;
					this.current.GetRun(A_0, out start, out end, out isSet);
					int num = Math.Min(end - A_0 + 1, A_2 - A_1);
					if (isSet)
					{
						A_1 += num;
						if (A_1 == A_2)
						{
							return 0;
						}
						A_0 += num;
						this.current.GetRun(A_0, out start, out end, out isSet);
						num = Math.Min(end - A_0 + 1, A_2 - A_1);
					}
					return A_1 + num;
				}
				if (this.current.IsMarked(this.currentIndex))
				{
					A_1 = 1;
					return 0;
				}
				return 1;
			}
			/// <summary>
			/// The first call allocates the slots; later calls only shrink or grow spanCount. New
			/// slots are always cleared. Setting pendingEnd to -2 means pendingEnd + 1 is never a
			/// valid index, so the next AddCell starts a fresh run and Flush writes nothing stale.
			/// </summary>
			internal void Reserve(int A_0, int A_1)
			{
				if (this.startIndex == 0 && this.spanCount == 0)
				{
					if (A_0 > 1)
					{
						CellIndex[] array = new CellIndex[A_1];
						for (int i = 0; i < array.Length; i++)
						{
							array[i].Reset(false, 2147483646);
						}
						this.rowSets = array;
					}
					else
					{
						this.current.Reset(false, 2147483646);
					}
					this.startIndex = A_0;
					this.spanCount = A_1;
				}
				else
				{
					// Shrinking keeps the extra rowSets entries. The growth loop below clears them
					// again before they are reused.
					if (A_1 < this.spanCount)
					{
						this.spanCount = A_1;
					}
					else
					{
						if (this.rowSets != null)
						{
							if (A_1 > this.rowSets.Length)
							{
								Array.Resize<CellIndex>(ref this.rowSets, A_1);
							}
							while (this.spanCount < A_1)
							{
								this.rowSets[this.spanCount++].Reset(false, 2147483646);
							}
						}
						else
						{
							if (this.spanCount < A_1)
							{
								this.current.Set(this.spanCount, A_1 - 1, false);
							}
							this.spanCount = A_1;
						}
					}
				}
				this.pendingEnd = -2;
			}
			/// <summary>
			/// Sums the span lengths, End - Start + 1. For example, spans 2..4 and 7..7 count 3 + 1
			/// = 4.
			/// </summary>
			private static int CountCells(ref CellIndex A_0)
			{
				int num = 0;
				for (int i = 0; i < A_0.Count(); i++)
				{
					CellIndex.Span span = A_0.Spans()[A_0.SpanIndex(i)];
					num += span.End() - span.Start() + 1;
				}
				return num;
			}
			/// <summary>
			/// Counts only marked indices below spanCount. A span that crosses that limit
			/// contributes spanCount - Start; for example, spanCount 5 and span 3..8 add 2.
			/// </summary>
			internal int CountCellsBefore(ref CellIndex A_0)
			{
				int num = 0;
				for (int i = 0; i < A_0.Count(); i++)
				{
					CellIndex.Span span = A_0.Spans()[A_0.SpanIndex(i)];
					if (span.Start() > this.spanCount)
					{
						break;
					}
					if (span.End() >= this.spanCount)
					{
						num += this.spanCount - span.Start();
						break;
					}
					num += span.End() - span.Start() + 1;
				}
				return num;
			}
			internal double CountAllCells()
			{
				if (this.rowSets != null)
				{
					double num = 0.0;
					for (int i = 0; i < this.spanCount; i++)
					{
						num += CalcEngine.SpanTracker.SpanSet.CountCells(ref this.rowSets[i]);
					}
					return num;
				}
				return this.CountCellsBefore(ref this.current);
			}
			/// <summary>
			/// In single mode only the index A_1 is marked, and A_0 and A_2 are ignored.
			/// </summary>
			internal void MarkRange(int A_0, int A_1, int A_2)
			{
				if (this.rowSets != null)
				{
					this.rowSets[A_1].Set(A_0, A_0 + A_2 - 1, true);
					return;
				}
				this.current.Set(A_1, true);
			}
			/// <summary>
			/// Must come before AddCell or AddCellRange and the matching Flush, because those work
			/// on current and currentIndex.
			/// </summary>
			internal void SelectIndex(int A_0)
			{
				this.currentIndex = A_0;
				if (this.rowSets != null)
				{
					this.current = this.rowSets[A_0];
				}
			}
			/// <summary>
			/// Indices are expected in ascending order. Consecutive ones extend the pending run,
			/// and a gap commits the old run first; for example, 3, 4, 5 and then 9 commit 3..5 and
			/// leave 9..9 pending. In single mode A_0 is ignored and currentIndex is marked.
			/// </summary>
			internal void AddCell(int A_0)
			{
				if (this.rowSets != null)
				{
					if (A_0 != this.pendingEnd + 1)
					{
						if (this.pendingEnd >= 0)
						{
							this.current.Set(this.pendingStart, this.pendingEnd, true);
						}
						this.pendingStart = A_0;
					}
					this.pendingEnd = A_0;
					return;
				}
				this.current.Set(this.currentIndex, true);
			}
			/// <summary>
			/// Works like AddCell for A_1 cells starting at A_0. For example, with pendingEnd 4, a
			/// call with 5 and 3 extends the run to 7.
			/// </summary>
			internal void AddCellRange(int A_0, int A_1)
			{
				if (this.rowSets != null)
				{
					if (A_0 != this.pendingEnd + 1)
					{
						if (this.pendingEnd >= 0)
						{
							this.current.Set(this.pendingStart, this.pendingEnd, true);
						}
						this.pendingStart = A_0;
					}
					this.pendingEnd = A_0 + A_1 - 1;
					return;
				}
				this.current.Set(this.currentIndex, true);
			}
			/// <summary>
			/// Commits the pending run and stores current back into rowSets[A_0]. Without this
			/// call, the last run is never recorded. In single mode it does nothing.
			/// </summary>
			internal void Flush(int A_0)
			{
				if (this.rowSets != null)
				{
					if (this.pendingEnd >= 0)
					{
						this.current.Set(this.pendingStart, this.pendingEnd, true);
						this.pendingEnd = -2;
					}
					this.rowSets[A_0] = this.current;
				}
			}
		}
		internal CalcEngine.SpanTracker.SpanSet Spans;
		internal CalcEngine.CriteriaMatch Criteria;
		internal double Total;
		internal int Level;
	}
	internal struct CriteriaMatch
	{
		internal bool IsFormula;
		internal bool MatchesBlank;
		internal FormulaNodes.ArgumentTypes.FunctionKind compareKind;
		internal bool HasMatch;
		internal bool IsCompiled;
		internal FormulaNodes.ResultWriter Criterion;
		internal FormulaNodes.ResultWriter ResultRef;
		private bool isText;
		private bool isPrepared;
		private bool isNumericCrit;
		private CalculationSettings.CompareMode compareMode;
		/// <summary>
		/// Must run before any Matches method, because it sets every field they read. A leading
		/// comparison in the criterion text is parsed into compareKind, which defaults to Equal.
		/// HasMatch becomes true only when that token was read and no text remains after it.
		/// </summary>
		internal void Prepare(ref CalcEngine.EvalState state, FormulaNodes.ResultWriter writer, bool A_2, CalculationSettings.CompareMode A_3)
		{
			this.Criterion = writer;
			this.isText = A_2;
			this.compareMode = A_3;
			this.compareKind = FormulaNodes.ArgumentTypes.FunctionKind.Equal;
			this.IsFormula = writer.method_9();
			this.MatchesBlank = false;
			this.HasMatch = false;
			this.ResultRef = null;
			if (this.IsFormula)
			{
				this.MatchesBlank = FormulaNodes.TryReadFormulaToken(state.GetWorkbookCalculator(), ref writer.struct98_0, ref this.compareKind);
				writer.method_58(ref state, FormulaNodes.ResultSink.ValueFlags.NonNumeric);
				if (writer.method_9())
				{
					// In text mode, an Equal criterion that is empty, or that had no comparison
					// token, adds flag_0 to compareMode before pattern analysis.
					if (A_2 && this.compareKind == FormulaNodes.ArgumentTypes.FunctionKind.Equal && (this.Criterion.struct98_0.Length() == 0 || !this.MatchesBlank))
					{
						this.compareMode |= CalculationSettings.CompareMode.flag_0;
					}
					CalculationSettings.AnalyzePattern(ref writer.struct98_0, ref this.compareMode);
					if (this.MatchesBlank && writer.struct98_0.Length() == 0)
					{
						this.HasMatch = true;
					}
				}
			}
			else
			{
				writer.struct98_0.Clear();
				if (writer.method_3())
				{
					writer.method_56();
				}
			}
			// isPrepared and isNumericCrit are read after the conversions above, so they describe
			// the criterion in its final form.
			this.isPrepared = writer.method_9();
			this.isNumericCrit = writer.method_5();
			this.Compile();
		}
		internal void Compile()
		{
			this.IsCompiled = this.ShouldProcess();
		}
		internal bool MatchesSheetValue(SharedStringTable stringTable, ref CalcEngine.EvalState state, ref Worksheet2.RefBounds A_2)
		{
			// Comparison in text form. With an empty Equal criterion, an empty cell matches only
			// when no comparison token was read. Ordered comparisons also reject an empty
			// criterion even if the order fits.
			if (this.isPrepared)
			{
				if (this.compareKind == FormulaNodes.ArgumentTypes.FunctionKind.Equal)
				{
					if (this.Criterion.struct98_0.Length() == 0)
					{
						if (A_2.GetLength() == 0)
						{
							return !this.MatchesBlank;
						}
						if (this.isText && this.MatchesBlank)
						{
							return false;
						}
					}
					return state.GetWorkbookCalculator().Matches(stringTable, ref this.Criterion.struct98_0, ref A_2, this.compareMode);
				}
				if (this.compareKind != FormulaNodes.ArgumentTypes.FunctionKind.NotEqual)
				{
					// Overwrites the state's shared buffer with the cell's text.
					A_2.LoadInto(stringTable, ref state.struct98_0);
					int order = state.GetWorkbookCalculator().Compare(ref state.struct98_0, ref this.Criterion.struct98_0);
					if (!this.AcceptsCompare(order))
					{
						return false;
					}
					if (this.Criterion.struct98_0.Length() == 0)
					{
						return false;
					}
				}
				else
				{
					if (A_2.GetLength() == 0 && this.Criterion.struct98_0.Length() == 0)
					{
						return this.MatchesBlank;
					}
					return !state.GetWorkbookCalculator().Matches(stringTable, ref this.Criterion.struct98_0, ref A_2, this.compareMode);
				}
			}
			else
			{
				// A null criterion matches everything. A literal error criterion matches nothing.
				if (this.Criterion != null)
				{
					if (!this.IsFormula && this.Criterion.GetKind() == FormulaNodes.ArgumentKind.ErrorValue)
					{
						return false;
					}
					if (this.compareKind == FormulaNodes.ArgumentTypes.FunctionKind.Equal)
					{
						// ResultRef is created once and reused. The state's error is saved and
						// restored so that converting the cell text leaves no error behind.
						if (this.ResultRef == null)
						{
							this.ResultRef = new FormulaNodes.ResultWriter();
						}
						A_2.LoadInto(stringTable, ref state.struct98_0);
						this.ResultRef.struct98_0 = state.struct98_0;
						this.ResultRef.method_45();
						ValueError valueError = state.get_Error();
						this.ResultRef.method_58(ref state, FormulaNodes.ResultSink.ValueFlags.Text);
						int order = this.ResultRef.CompareWith(ref state, this.Criterion);
						state.SetError(valueError);
						switch (this.compareKind)
						{
						case FormulaNodes.ArgumentTypes.FunctionKind.LessThan:
							if (order >= 0)
							{
								return false;
							}
							break;
						case FormulaNodes.ArgumentTypes.FunctionKind.LessOrEqual:
							if (order > 0)
							{
								return false;
							}
							break;
						case FormulaNodes.ArgumentTypes.FunctionKind.Equal:
							if (order != 0 || this.HasMatch)
							{
								return false;
							}
							break;
						case FormulaNodes.ArgumentTypes.FunctionKind.GreaterOrEqual:
							if (order < 0)
							{
								return false;
							}
							break;
						default:
							if (order <= 0)
							{
								return false;
							}
							break;
						case FormulaNodes.ArgumentTypes.FunctionKind.NotEqual:
							if (order == 0 && !this.HasMatch)
							{
								return false;
							}
							break;
						}
					}
					else
					{
						// Apart from Equal, only NotEqual can match in this branch.
						if (this.compareKind != FormulaNodes.ArgumentTypes.FunctionKind.NotEqual)
						{
							return false;
						}
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Works like MatchesSheetValue, except that the text is passed in directly instead of
		/// being loaded from sheet bounds.
		/// </summary>
		internal bool MatchesRange(ref CalcEngine.EvalState state, ref CharBuffer text)
		{
			if (this.isPrepared)
			{
				if (this.compareKind == FormulaNodes.ArgumentTypes.FunctionKind.Equal)
				{
					if (this.Criterion.struct98_0.Length() == 0)
					{
						if (text.Length() == 0)
						{
							return !this.MatchesBlank;
						}
						if (this.isText && this.MatchesBlank)
						{
							return false;
						}
					}
					return state.GetWorkbookCalculator().Matches(ref this.Criterion.struct98_0, ref text, this.compareMode);
				}
				if (this.compareKind != FormulaNodes.ArgumentTypes.FunctionKind.NotEqual)
				{
					int order = state.GetWorkbookCalculator().Compare(ref text, ref this.Criterion.struct98_0);
					if (!this.AcceptsCompare(order))
					{
						return false;
					}
					if (this.Criterion.struct98_0.Length() == 0)
					{
						return false;
					}
				}
				else
				{
					if (text.Length() == 0 && this.Criterion.struct98_0.Length() == 0)
					{
						return this.MatchesBlank;
					}
					return !state.GetWorkbookCalculator().Matches(ref this.Criterion.struct98_0, ref text, this.compareMode);
				}
			}
			else
			{
				if (this.Criterion != null)
				{
					if (!this.IsFormula && this.Criterion.GetKind() == FormulaNodes.ArgumentKind.ErrorValue)
					{
						return false;
					}
					if (this.compareKind == FormulaNodes.ArgumentTypes.FunctionKind.Equal)
					{
						if (this.ResultRef == null)
						{
							this.ResultRef = new FormulaNodes.ResultWriter();
						}
						this.ResultRef.struct98_0 = text;
						this.ResultRef.method_45();
						ValueError valueError = state.get_Error();
						this.ResultRef.method_58(ref state, FormulaNodes.ResultSink.ValueFlags.Text);
						int order = this.ResultRef.CompareWith(ref state, this.Criterion);
						state.SetError(valueError);
						if (order != 0 || this.HasMatch)
						{
							return false;
						}
					}
					else
					{
						if (this.compareKind != FormulaNodes.ArgumentTypes.FunctionKind.NotEqual)
						{
							return false;
						}
					}
				}
			}
			return true;
		}
		/// <summary>
		/// A numeric criterion is compared directly. Non-numeric criteria match a number only in
		/// NotEqual mode.
		/// </summary>
		internal bool MatchesNumber(ref CalcEngine.EvalState state, double A_1)
		{
			if (this.isNumericCrit)
			{
				return this.AcceptsCompare(MathHelper.CompareRounded(ref A_1, ref this.Criterion.NumericValue));
			}
			if (this.Criterion != null)
			{
				if (!this.IsFormula && this.Criterion.method_4())
				{
					return false;
				}
				if (this.compareKind != FormulaNodes.ArgumentTypes.FunctionKind.NotEqual)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Compares 0 with the criterion exactly, without the rounding that MatchesNumber uses. A
		/// negative criterion gives order 1; for example, criterion -2 with GreaterOrEqual matches.
		/// </summary>
		internal bool MatchesZero(ref CalcEngine.EvalState state)
		{
			if (this.isNumericCrit)
			{
				int order = (this.Criterion.NumericValue < 0.0) ? 1 : ((this.Criterion.NumericValue > 0.0) ? -1 : 0);
				return this.AcceptsCompare(order);
			}
			if (this.Criterion != null)
			{
				if (!this.IsFormula && this.Criterion.method_4())
				{
					return false;
				}
				if (this.compareKind != FormulaNodes.ArgumentTypes.FunctionKind.NotEqual)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// The order from CompareBool is negated so that it expresses the value relative to the
		/// criterion, the way AcceptsCompare expects. The state's error is restored afterwards.
		/// </summary>
		internal bool MatchesNegation(ref CalcEngine.EvalState state, bool A_1)
		{
			if (this.Criterion != null)
			{
				if (this.Criterion.method_6())
				{
					ValueError valueError = state.get_Error();
					int order = -this.Criterion.CompareBool(ref state, A_1);
					state.SetError(valueError);
					if (!this.AcceptsCompare(order))
					{
						return false;
					}
				}
				else
				{
					if (!this.IsFormula && this.Criterion.method_4())
					{
						return false;
					}
					if (this.compareKind != FormulaNodes.ArgumentTypes.FunctionKind.NotEqual)
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Uses the same negated order and error restore as MatchesNegation, but for error values.
		/// </summary>
		internal bool MatchesError(ref CalcEngine.EvalState state, ValueError A_1)
		{
			if (this.Criterion != null)
			{
				if (this.Criterion.method_4())
				{
					ValueError valueError = state.get_Error();
					int order = -this.Criterion.CompareError(ref state, A_1);
					state.SetError(valueError);
					if (!this.AcceptsCompare(order))
					{
						return false;
					}
				}
				else
				{
					if (this.compareKind != FormulaNodes.ArgumentTypes.FunctionKind.NotEqual)
					{
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// A null criterion or the default kind yields true. Name2 passes as NotEqual only with
		/// text, and as Equal only when the text is empty and not in text mode without a token.
		/// ErrorValue passes only as a NotEqual formula criterion. Any other kind passes only as
		/// NotEqual.
		/// </summary>
		private bool ShouldProcess()
		{
			if (this.Criterion != null)
			{
				FormulaNodes.ArgumentKind kind = this.Criterion.GetKind();
				if (kind != FormulaNodes.ArgumentKind.Name2)
				{
					if (kind != FormulaNodes.ArgumentKind.ErrorValue)
					{
						if (kind != default(FormulaNodes.ArgumentKind) && this.compareKind != FormulaNodes.ArgumentTypes.FunctionKind.NotEqual)
						{
							return false;
						}
					}
					else
					{
						if (!this.IsFormula || this.compareKind != FormulaNodes.ArgumentTypes.FunctionKind.NotEqual)
						{
							return false;
						}
					}
				}
				else
				{
					switch (this.compareKind)
					{
					case FormulaNodes.ArgumentTypes.FunctionKind.NotEqual:
						if (this.Criterion.struct98_0.Length() == 0)
						{
							return false;
						}
						break;
					case FormulaNodes.ArgumentTypes.FunctionKind.Equal:
						if (this.Criterion.struct98_0.Length() != 0 || (this.isText && !this.MatchesBlank))
						{
							return false;
						}
						break;
					default:
						return false;
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Maps an order to a match. LessThan needs order &lt; 0, LessOrEqual needs &lt;= 0, Equal
		/// needs 0 and no HasMatch, GreaterOrEqual needs &gt;= 0, NotEqual needs a non-zero order or
		/// HasMatch, and any other kind needs &gt; 0.
		/// </summary>
		private bool AcceptsCompare(int A_0)
		{
			switch (this.compareKind)
			{
			case FormulaNodes.ArgumentTypes.FunctionKind.LessThan:
				if (A_0 >= 0)
				{
					return false;
				}
				break;
			case FormulaNodes.ArgumentTypes.FunctionKind.LessOrEqual:
				if (A_0 > 0)
				{
					return false;
				}
				break;
			case FormulaNodes.ArgumentTypes.FunctionKind.Equal:
				if (A_0 != 0 || this.HasMatch)
				{
					return false;
				}
				break;
			case FormulaNodes.ArgumentTypes.FunctionKind.GreaterOrEqual:
				if (A_0 < 0)
				{
					return false;
				}
				break;
			default:
				if (A_0 <= 0)
				{
					return false;
				}
				break;
			case FormulaNodes.ArgumentTypes.FunctionKind.NotEqual:
				if (A_0 == 0 && !this.HasMatch)
				{
					return false;
				}
				break;
			}
			return true;
		}
	}
	internal partial struct CellLocation
	{
		private CalcEngine compiler;
		private int columnOffset;
		private bool hasRangeOperand;
		private ArgumentKind expectedArgKind;
		private bool isVolatile;
		private Worksheet2 fallbackContext;
		private CalcEngine.CellLocation.ParseMode activeParseMode;
		private bool hasResult;
		private FormulaNodes.FormulaNode[] opStack;
		private ValueError errorValue;
		private FormulaCursor struct103_0;
		private FormulaCursor struct103_1;
		private Workbook2 document;
		private Worksheet2 contextCell;
		private bool isArrayFormula;
		private CalcMode2 formulaMode;
		private bool isArray;
		private bool boolValue;
		private FormulaNodes.FunctionBase functionInfo;
		private int argIndex;
		private FormulaNodes.ArgumentTypes.FunctionKind operandKind;
		private bool allowImplicit;
		private int currentPrecedence;
		private ReferenceParser referenceParser;
		private ReferenceStyle refStyle;
		private int columnBase;
		private int opCount;
		private bool allowSpaces;
		private double numberValue;
		internal CellLocation(CalcEngine engine)
		{
			// Every field starts at its default, so opStack is null until it is set elsewhere.
			this = default(CalcEngine.CellLocation);
			this.compiler = engine;
		}
		internal WorkbookContext GetGraph()
		{
			return this.GetEngine().Context2;
		}
		internal ArgumentKind GetParamKind()
		{
			return this.expectedArgKind;
		}
		internal bool IsComplete()
		{
			return this.isArrayFormula;
		}
		internal CalcMode2 GetResultKind()
		{
			return this.formulaMode;
		}
		internal CalcEngine GetEngine()
		{
			return this.compiler;
		}
		internal int GetRuleArity()
		{
			return this.functionInfo.functionId;
		}
		internal FormulaNodes.ArgumentTypes.FunctionKind GetCompareOp()
		{
			return this.operandKind;
		}
		internal Worksheet2 GetCurrentRef()
		{
			return this.contextCell;
		}
		internal void FlushCurrentOp()
		{
			this.FlushTag(this.opCount);
		}
		/// <summary>
		/// Wraps the current operand in a CodeSink whose code is (A_0 &lt;&lt; 8) | 4; for example,
		/// 3 gives 772. A zero count wraps nothing. Values above 255 lose their upper bits in the
		/// ushort cast.
		/// </summary>
		internal void FlushTag(int A_0)
		{
			if (A_0 != 0)
			{
				this.opStack[this.argIndex] = new FormulaNodes.CodeSink((ushort)(A_0 << 8 | 4), this.opStack[this.argIndex]);
			}
		}
		internal void FlushCurrentShift()
		{
			this.FlushShift(this.opCount);
		}
		/// <summary>
		/// Same as FlushTag but without the low 4; for example, 3 gives 768.
		/// </summary>
		internal void FlushShift(int A_0)
		{
			if (A_0 != 0)
			{
				this.opStack[this.argIndex] = new FormulaNodes.CodeSink((ushort)(A_0 << 8), this.opStack[this.argIndex]);
			}
		}
		/// <summary>
		/// Identical in effect to FlushCurrentShift.
		/// </summary>
		internal void FlushPendingOp()
		{
			this.FlushShift(this.opCount);
		}
		internal void FlushEndOp(int A_0)
		{
			if (A_0 != 0)
			{
				this.opStack[this.argIndex] = new FormulaNodes.CodeSink((ushort)(A_0 << 8), this.opStack[this.argIndex]);
			}
		}
		/// <summary>
		/// Reports true when the evaluation state has a parent.
		/// </summary>
		internal bool HasFrame()
		{
			return this.GetEngine().Context.StateRef.get_Parent() != null;
		}
	}
}
