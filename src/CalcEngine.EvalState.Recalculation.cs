/*
 * Drives recalculation of formula runs for the evaluation state. RecalculateChain walks a chain of
 * runs starting at an index, where method_26 gives the next index and 0 ends the chain; it either
 * resolves each run's formula in place or moves the run into another BlockNode. CalculateNode and
 * CalculateRange sweep a node's head chain and its buckets, and RunIterations repeats
 * CheckConvergence passes, up to Book.MaxIterations when Book.Iteration is set. Most of these
 * methods return true as soon as IsWorkbookDirty reports true, and the callers then pass that
 * straight up. CallFrame saves and restores state fields around nested evaluation,
 * ArgumentsAdapter exposes a window of the Slots array through IArguments, and RunningTotal sums
 * doubles with a rule that can flush a result to zero.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.CustomFunctions;

internal sealed partial class CalcEngine : CalcBase
{
    internal partial struct EvalState
    {
        /// <summary>
        /// Evaluates one slot's formula, with the slot's dirty flag set only while ReadCoordinate
        /// runs. It then calls method_21 with RowBase() on the run at the slot's node index and
        /// returns that index.
        /// </summary>
        private int ExecuteStep(ref Worksheet2.ResultSlot slot)
        {
            slot.SetDirtyFlag();
            slot.GetNode(Book).ReadCoordinate(ref this, ref slot);
            slot.ClearDirtyFlag();
            GetStyleTable()[slot.GetNodeIndex()].method_21(RowBase());
            return slot.GetNodeIndex();
        }

        /// <summary>
        /// byte_0 counts attempts per run, and a run whose count has reached the threshold is
        /// skipped. Each other run either resolves against the current source, possibly being filed
        /// into one of its buckets, or is moved into CurrentNode; after a move, the walk restarts
        /// from the parent's successor or from the source head. Returns true once the workbook
        /// turns dirty, otherwise IsWorkbookDirty() at the end of the chain.
        /// </summary>
        internal bool RecalculateChain(int index)
        {
            RunStore.RunBounds[] runs = GetStyleTable();
            BlockNode source = FormulaSource();
            if (IsWorkbookDirty())
            {
                return true;
            }
            // Full mode applies when calculation on demand is off or the source is the root, and
            // allows three attempts per run; on-demand mode allows one. Example: a run with byte_0
            // == 2 is still tried in full mode but skipped on demand.
            bool fullMode = !Book.CalculationOnDemand || source.IsRoot();
            int threshold = fullMode ? 3 : 1;

            // Looks ahead for any run still under the threshold. If every run up to the 0
            // terminator has used its attempts, nothing is reset or evaluated.
            int probe = index;
            while (runs[probe].byte_0 >= threshold)
            {
                probe = runs[probe].method_26();
                if (probe == 0)
                {
                    return IsWorkbookDirty();
                }
            }

            // The dirty check is repeated between the look-ahead and the reset, so no flags are
            // cleared once the workbook is dirty.
            if (IsWorkbookDirty())
            {
                return true;
            }

            // Clears the per-pass flags on every run from the original index to the end of the
            // chain, so handledInPass reflects only this pass.
            int reset = index;
            do
            {
                runs[reset].bool_0 = false;
                runs[reset].handledInPass = false;
                reset = runs[reset].method_26();
            } while (reset != 0);

            FormulaNodes.EvalMode mode = fullMode ? FormulaNodes.EvalMode.Reference : FormulaNodes.EvalMode.OnDemand;
            while (true)
            {
                // An exhausted run counts as handled for this pass and is stepped over.
                if (runs[index].byte_0 >= threshold)
                {
                    runs[index].handledInPass = true;
                    index = runs[index].method_26();
                    if (index != 0)
                    {
                        continue;
                    }
                    return IsWorkbookDirty();
                }

                if (IsWorkbookDirty())
                {
                    return true;
                }

                // count is the inclusive row span: firstRow 4 and lastRow 6 give 3 rows passed to
                // Resolve.
                int first = runs[index].firstRow;
                int count = runs[index].lastRow - first + 1;
                ParentIndex = runs[index].method_28();
                InitializeFrom(runs[index].rowBlocks, first);
                FormulaNodes.FormulaNode node = runs[index].method_37();
                // For an unevaluated node, the level check against the formula's chain2 node is
                // combined with &, which does not short-circuit, so Resolve still runs. A None
                // from CompareNodeLevel clears the combined result, so the run cannot count as
                // resolved.
                FormulaNodes.FormulaNode.EvalResult result = node.IsUnevaluated()
                    ? CompareNodeLevel(get_Formula().chain2) & node.Resolve(ref this, count, mode)
                    : node.Resolve(ref this, count, mode);

                // Both flags together mean the run resolved against the current source. Any other
                // result falls through to the retarget handling below.
                if (result == (FormulaNodes.FormulaNode.EvalResult.flag_1 | FormulaNodes.FormulaNode.EvalResult.flag_2))
                {
                    runs[index].handledInPass = true;
                    runs[index].byte_0++;
                    // The successor is read before the source's buckets are changed below, and the
                    // walk continues from it.
                    int next = runs[index].method_26();
                    if (PendingCount != 0)
                    {
                        // Filing into the source's buckets happens only in full mode and only for
                        // a bucket index below 255. With pending rows, the run is inserted after
                        // LastOperatorIndex; otherwise it goes into bucket LastOperatorIndex + 1.
                        if (fullMode && LastOperatorIndex < 255)
                        {
                            source.InsertAfterNode(LastOperatorIndex, index, PendingCount);
                            runs[index].method_69();
                        }
                        PendingCount = 0;
                    }
                    else if (fullMode && LastOperatorIndex + 1 < 255)
                    {
                        source.AddBucketEntry(LastOperatorIndex + 1, index);
                        runs[index].method_69();
                    }
                    // Per-run state is reset before the next run: spilling off and
                    // LastOperatorIndex back to -1, so the else branch above would next use bucket
                    // 0.
                    AllowSpill = false;
                    LastOperatorIndex = -1;
                    index = next;
                    if (next != 0)
                    {
                        continue;
                    }
                    return IsWorkbookDirty();
                }

                // From here on, index is the value evalCursor.method_13() returns. That is the run
                // whose attempt count, links and node are updated below.
                index = evalCursor.method_13();
                AllowSpill = false;
                LastOperatorIndex = -1;

                // No target node was chosen, so the run stays in the current source.
                if (CurrentNode == null)
                {
                    PendingCount = 0;
                    // An array result bumps the attempt count without marking the run handled. The
                    // walk then restarts from the parent run's successor, or from the source head
                    // when ParentIndex is 0.
                    if (ResultIsArray)
                    {
                        ResultIsArray = false;
                        runs[index].byte_0++;
                        index = ParentIndex != 0 ? runs[ParentIndex].method_26() : source.HeadIndex();
                        continue;
                    }
                    runs[index].byte_0++;
                    runs[index].handledInPass = true;
                    index = runs[index].method_26();
                    if (index != 0)
                    {
                        continue;
                    }
                    return IsWorkbookDirty();
                }

                // A target node exists. The run's attempt count returns to 0, so it starts with a
                // full set of attempts in its new node, and it is unlinked from the current source
                // before being inserted.
                CurrentNode.MarkDirty();
                runs[index].byte_0 = 0;
                FormulaSource().Unlink(index);
                BlockNode target = CurrentNode;
                // The insert runs under a lock on the target, which serialises it with any other
                // code locking the same BlockNode. Pending rows go through InsertNodeAfter;
                // otherwise the run is appended.
                lock (target)
                {
                    if (PendingCount != 0)
                    {
                        CurrentNode.InsertNodeAfter(index, PendingCount, true, true);
                        PendingCount = 0;
                    }
                    else
                    {
                        CurrentNode.Append(index, false);
                    }
                }
                // Unless currentReference is the root, the formula source propagates from the
                // target node.
                if (!currentReference.IsRoot())
                {
                    FormulaSource().PropagateFrom(CurrentNode, true);
                }
                // Target state is cleared before the restart, so the next SetCurrentNode measures
                // from FormulaSource() again.
                CurrentNode = null;
                ResultIsArray = false;
                index = ParentIndex != 0 ? runs[ParentIndex].method_26() : source.HeadIndex();
                if (index != 0)
                {
                    continue;
                }
                return IsWorkbookDirty();
            }
        }

        /// <summary>
        /// Skips along the chain to the first run whose method_71() row does not pass its lastRow.
        /// It loads that row, copies evalCursor into nextRunCursor with method_21(index), and
        /// returns the result of RunCursorLoop. Returns false without evaluating if index 0 is
        /// reached first.
        /// </summary>
        internal bool EvaluateNextFormula(int index)
        {
            RunStore.RunBounds[] runs = GetStyleTable();
            while (true)
            {
                int first = runs[index].method_71();
                if (first <= runs[index].lastRow)
                {
                    InitializeFrom(runs[index].rowBlocks, first);
                    nextRunCursor = evalCursor;
                    nextRunCursor.method_21(index);
                    return RunCursorLoop();
                }
                index = runs[index].method_26();
                if (index == 0)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Makes node the formula source, recalculates its head chain, then calculates each
        /// bucket's slots through CalculateRange. A true result from any step means the workbook
        /// turned dirty, and it is returned at once.
        /// </summary>
        internal bool CalculateNode(BlockNode node)
        {
            SetFormulaSource(node);
            int head = node.HeadIndex();
            if (head != 0)
            {
                node.ClearCollapsed();
                if (RecalculateChain(head))
                {
                    return true;
                }
            }
            for (int bucket = 0; bucket < node.buckets.Length; bucket++)
            {
                int count = node.buckets[bucket].Count();
                BlockNode.Slot[] slots = node.buckets[bucket].Slots();
                // An empty bucket ends the whole scan with false, so buckets after it are not
                // visited.
                if (count == 0)
                {
                    return false;
                }
                node.ClearCollapsed();
                // Slots are read from position 1 up to count - 1; slot 0 is not calculated here.
                for (int i = 1; i < count; i++)
                {
                    if (CalculateRange(node, slots[i].head))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Calculates each run along the chain from index. Several rows go through AdvanceBy in one
        /// call; a single row goes through ReadCoordinate on the cursor's current slot. A run with
        /// no rows left only gets method_11. Returns true if the workbook is dirty before a run or
        /// if AdvanceBy reports true; otherwise returns IsWorkbookDirty() once the next index is 0
        /// or negative.
        /// </summary>
        internal bool CalculateRange(BlockNode node, int index)
        {
            RunStore.RunBounds[] runs = GetStyleTable();
            while (!IsWorkbookDirty())
            {
                int first = runs[index].method_71();
                // Rows start at method_71(), so count covers only the rows still left. Example: a
                // start of 5 and lastRow 7 give 3 rows, while a start past lastRow gives 0 or
                // less.
                int count = runs[index].lastRow - first + 1;
                if (count > 1)
                {
                    InitializeFrom(runs[index].rowBlocks, first);
                    if (runs[index].method_37().AdvanceBy(ref this, count))
                    {
                        return true;
                    }
                }
                else if (count == 1)
                {
                    InitializeFrom(runs[index].rowBlocks, first);
                    runs[index].method_37().ReadCoordinate(ref this, ref evalCursor.method_50()[evalCursor.method_53()]);
                }
                runs[index].method_11();
                index = runs[index].method_26();
                if (index <= 0)
                {
                    return IsWorkbookDirty();
                }
            }
            return true;
        }

        /// <summary>
        /// Continues a sweep after a locked node is met, evaluating the remaining cursors without
        /// tolerance checks. It returns false when a cursor's method_39() is false and changed is
        /// not set, or when the next cursor is empty. It returns true only when the workbook turns
        /// dirty. Once set, changed stays set for the rest of the sweep.
        /// </summary>
        private bool FinishSweep(RunStore.RangeCursor cursor)
        {
            if (cursor.method_26())
            {
                changed = true;
            }
            while (cursor.method_57())
            {
                if (!(cursor.method_39() | changed))
                {
                    return false;
                }
                // The successor is stored in nextRunCursor before the formula runs, and the loop
                // then advances through that field.
                nextRunCursor = cursor.method_25();
                LoadCursor(cursor);
                cursor.method_64();
                cursor.FormulaAtCursor().ReadCoordinate(ref this, ref cursor.method_50()[cursor.method_53()]);
                cursor.method_67();
                cursor.method_65();
                cursor = nextRunCursor;
                if (cursor.method_45())
                {
                    return false;
                }
                if (IsWorkbookDirty())
                {
                    return true;
                }
            }
            // Reached when method_57() turns false. nextRunCursor gets method_47 before returning,
            // as on the matching exit of CheckConvergence.
            nextRunCursor.method_47();
            return false;
        }

        /// <summary>
        /// Evaluates each cursor in turn and locks the cursor's node when its value moved by at
        /// least get_Tolerance(). Once a cursor's node is already locked, the rest of the sweep
        /// goes to FinishSweep. Returns false at the end of the cursors or at an empty successor,
        /// and true when the workbook turns dirty between cursors.
        /// </summary>
        private bool CheckConvergence(RunStore.RangeCursor cursor)
        {
            do
            {
                if (!cursor.method_57())
                {
                    nextRunCursor.method_47();
                    return false;
                }
                nextRunCursor = cursor.method_25();
                if (cursor.method_73().IsLocked())
                {
                    return FinishSweep(cursor);
                }
                // Only FilterKind.Thin carries a previous numeric value. Other kinds compare
                // against 0.
                double before = cursor.method_18() == Worksheet2.FilterKind.Thin ? cursor.method_17() : 0d;
                LoadCursor(cursor);
                cursor.method_64();
                cursor.FormulaAtCursor().ReadCoordinate(ref this, ref cursor.method_50()[cursor.method_53()]);
                cursor.method_67();
                cursor.method_65();
                Worksheet2.FilterKind kind = cursor.method_18();
                // Example with tolerance 0.001 for a Thin cell: 1.0000 before and 1.0004 after
                // differ by 0.0004 and leave the node unlocked, while 1.002 after would lock it.
                if (kind != 0)
                {
                    if (kind == Worksheet2.FilterKind.Thin && Math.Abs(cursor.method_17() - before) >= get_Tolerance())
                    {
                        cursor.method_73().SetLocked();
                    }
                }
                else if (Math.Abs(before) >= get_Tolerance())
                {
                    // For kind 0, before holds the Thin value read before evaluation, or 0. A cell
                    // that stopped being Thin therefore locks the node when its old value was at
                    // least the tolerance.
                    cursor.method_73().SetLocked();
                }
                cursor = nextRunCursor;
                if (cursor.method_45())
                {
                    return false;
                }
            } while (!IsWorkbookDirty());
            return true;
        }

        /// <summary>
        /// Picks the retarget node as the common ancestor of node and the existing target, or of
        /// node and the formula source when there is no target. Choosing the same target again
        /// clears PendingCount; a new target keeps pending only when the ancestor is node itself.
        /// </summary>
        internal void SetCurrentNode(BlockNode node, int pending)
        {
            BlockNode ancestor = node.FindCommonAncestor(CurrentNode == null ? FormulaSource() : CurrentNode, evalCursor.method_54());
            if (CurrentNode == ancestor)
            {
                PendingCount = 0;
                return;
            }
            CurrentNode = ancestor;
            PendingCount = ancestor == node ? pending : 0;
        }

        /// <summary>
        /// Returns None and retargets when node must be calculated before the current source.
        /// Otherwise it returns both flags, meaning the formula can resolve here.
        /// </summary>
        internal FormulaNodes.FormulaNode.EvalResult CompareNodeLevel(BlockNode node)
        {
            // Kind decides first. A node of lower Kind than the source retargets only when its
            // GroupKind is higher; a node of equal or higher Kind retargets unless it is the
            // source itself. Example: against a source with Kind 2 and GroupKind 1, a node with
            // Kind 1 and GroupKind 0 resolves here, while Kind 1 with GroupKind 2 retargets.
            if (node.Kind() < FormulaSource().Kind())
            {
                if (node.GroupKind() > FormulaSource().GroupKind())
                {
                    SetCurrentNode(node, 0);
                    return FormulaNodes.FormulaNode.EvalResult.None;
                }
            }
            else if (node != FormulaSource())
            {
                SetCurrentNode(node, 0);
                return FormulaNodes.FormulaNode.EvalResult.None;
            }
            return FormulaNodes.FormulaNode.EvalResult.flag_1 | FormulaNodes.FormulaNode.EvalResult.flag_2;
        }

        /// <summary>
        /// Before the first pass, each cursor gets method_75 and method_19. A pass that leaves the
        /// node unlocked ends the loop, as does running out of passes or an empty head. Returns
        /// true only if a pass found the workbook dirty; otherwise every run index in node gets
        /// method_11 and the node's lock is cleared.
        /// </summary>
        internal bool RunIterations(BlockNode node)
        {
            RunStore.RangeCursor cursor = node.Head();
            if (!cursor.method_45())
            {
                node.SetExpanded();
                while (!cursor.method_45())
                {
                    cursor.method_75();
                    cursor.method_19();
                }
                // Example: Iteration on with MaxIterations 100 allows up to 100 passes.
                // FormulaLength drops by one after each pass that locked the node, and the loop
                // stops at 0.
                FormulaLength = Book.Iteration ? Book.MaxIterations : 1;
                do
                {
                    // changed starts true on a single-pass run and whenever the node is expanded,
                    // letting FinishSweep evaluate every remaining cursor. Otherwise FinishSweep
                    // stops at the first cursor whose method_39() is false.
                    changed = FormulaLength == 1 || node.IsExpanded();
                    node.ClearCollapsed();
                    if (CheckConvergence(node.Head()))
                    {
                        return true;
                    }
                    if (!node.IsLocked())
                    {
                        break;
                    }
                    node.ClearPinned();
                    FormulaLength--;
                    if (FormulaLength == 0)
                    {
                        break;
                    }
                    // When expanded, the cursor list is rebuilt. Leading cursors with method_39()
                    // true are skipped; the first other cursor, and each later cursor with
                    // method_39() false, are added to node until next.method_11(ref item) returns
                    // true.
                    if (node.IsExpanded())
                    {
                        RunStore.RangeCursor item = node.Head();
                        while (!item.method_45() && item.method_39())
                        {
                            item.method_19();
                        }
                        if (!item.method_45())
                        {
                            RunStore.RangeCursor next = item.method_25();
                            if (!next.method_45())
                            {
                                node.AddItem(item);
                                while (!next.method_11(ref item))
                                {
                                    cursor = next;
                                    next = cursor.method_25();
                                    if (!cursor.method_39())
                                    {
                                        node.AddItem(cursor);
                                    }
                                }
                            }
                        }
                        node.ClearHidden();
                    }
                    node.ClearCollapsed();
                    node.PropagatePins(false);
                    // IncrementCalcId starts a new calculation id before the next pass.
                    Compiler.IncrementCalcId();
                } while (!node.Head().method_45());
            }
            // The iterated cells are calculated now: a later read takes their values as they stand
            // instead of iterating again.
            RunStore.RunBounds[] runs = GetStyleTable();
            node.ForEachIndex(index => runs[index].method_11());
            node.ClearLocked();
            return false;
        }

        /// <summary>
        /// EvaluateInPlace has to pop the argument stack. These loops terminate only because each call
        /// lowers argCount.
        /// </summary>
        private void UnwindOps()
        {
            while (argCount > 0)
            {
                Writers[argCount - 1].EvaluateInPlace(ref this);
            }
        }

        /// <summary>
        /// Same loop as UnwindOps, but it stops once argCount is down to count. A count at or above
        /// argCount does nothing, and 0 behaves as UnwindOps.
        /// </summary>
        internal void UnwindOpsTo(int count)
        {
            while (argCount > count)
            {
                Writers[argCount - 1].EvaluateInPlace(ref this);
            }
        }

        /// <summary>
        /// Propagates node into the formula source, then moves conditionCursor, evalCursor and the
        /// enclosing call frames into node, and sets node as currentReference.
        /// </summary>
        private void LinkNode(BlockNode node)
        {
            FormulaSource().PropagateFrom(node, false);
            RunStore.RangeCursor previous;
            // If conditionCursor is not on node, insertion starts from the empty cursor from
            // smethod_0, and conditionCursor is pushed into node unless method_29() is true. If it
            // is on node, insertion starts after conditionCursor has moved on with method_19.
            if (node != conditionCursor.method_73())
            {
                previous = RunStore.RangeCursor.smethod_0();
                if (!conditionCursor.method_29())
                {
                    nextRunCursor.method_20(ref conditionCursor);
                    node.PushItem(conditionCursor);
                    node.SetExpanded();
                }
            }
            else
            {
                previous = conditionCursor;
                previous.method_19();
            }
            // Walks evalCursor first, then call frames from newest (frameCount - 1) to oldest,
            // moving each into node. The walk stops at a frame whose node has higher Kind than
            // node, when frames run out, or at an empty frame cursor; the higher-Kind frame itself
            // is not moved.
            RunStore.RangeCursor frame = evalCursor;
            int i = frameCount - 1;
            while (true)
            {
                nextRunCursor.method_20(ref frame);
                if (node.Kind() < frame.method_73().Kind())
                {
                    break;
                }
                node.MoveItem(previous, frame);
                if (i < 0)
                {
                    break;
                }
                frame = callFrames[i--].GetCursor();
                if (frame.method_45())
                {
                    break;
                }
            }
            currentReference = node;
            node.SetExpanded();
        }

        /// <summary>
        /// Files evalCursor and the enclosing call frames into their owners' nodes for the given
        /// level, each found through Owner().method_0(level). Consecutive frames that map to the
        /// same node share one head cursor and are moved in one after another. The walk stops when
        /// frames run out, a frame cursor is empty, or a frame's GroupKind is already at or above
        /// level.
        /// </summary>
        private void BuildDependencyChain(CalcLevel level)
        {
            RunStore.RangeCursor frame = evalCursor;
            int i = frameCount - 1;
            RunStore.RangeCursor head = RunStore.RangeCursor.smethod_0();
            while (true)
            {
                nextRunCursor.method_20(ref frame);
                BlockNode node = frame.method_73().Owner().method_0(level);
                frame.method_73().PropagateFrom(node, false);
                if (head.method_45() || head.method_73() != node)
                {
                    head = node.Head();
                }
                node.MoveItemSlow(head, frame);
                node.SetExpanded();
                if (i < 0)
                {
                    break;
                }
                frame = callFrames[i--].GetCursor();
                if (frame.method_45() || frame.method_73().GroupKind() >= level)
                {
                    break;
                }
            }
            currentReference = evalCursor.method_73();
        }

        /// <summary>
        /// Evaluates the condition formula at conditionCursor with TRUE pushed as its argument,
        /// after PrepareCursor has set up the frame, and locks the cursor's node if it is queued.
        /// get_RowCount() is read before the push; when it was 0, all pending operators are unwound
        /// afterwards.
        /// </summary>
        private void FinishFormula()
        {
            PrepareCursor();
            int rowCount = get_RowCount();
            PushArgument(FormulaNodes.BooleanNode.TrueValue);
            conditionCursor.FormulaAtCursor().Visit(ref this);
            if (conditionCursor.method_73().IsQueued())
            {
                conditionCursor.method_73().SetLocked();
            }
            if (rowCount == 0)
            {
                UnwindOps();
            }
        }

        /// <summary>
        /// Narrows node to a common ancestor with the formula source, then with each call frame's
        /// node from newest to oldest, stopping at an empty frame cursor. FindCommonAncestor runs
        /// again only when a frame's node differs from the previous one, so a run of frames in one
        /// node costs one call.
        /// </summary>
        private BlockNode ResolveNodeChain(BlockNode node)
        {
            BlockNode source = FormulaSource();
            node = node.FindCommonAncestor(source, evalCursor.method_54());
            int i = frameCount - 1;
            while (i >= 0)
            {
                RunStore.RangeCursor frame = callFrames[i--].GetCursor();
                if (frame.method_45())
                {
                    break;
                }
                if (source != frame.method_73())
                {
                    source = frame.method_73();
                    node = node.FindCommonAncestor(source, evalCursor.method_54());
                }
            }
            return node;
        }

        /// <summary>
        /// Grows Slots to one and a half times depthLimit, but at least 4 and at least minimum.
        /// Each new entry gets a fresh ResultWriter, which leaves depthLimit equal to Slots.Length.
        /// Example: depthLimit 10 and minimum 12 give 15; depthLimit 2 and minimum 0 give 3, raised
        /// to 4.
        /// </summary>
        private void EnsureValueCapacity(int minimum)
        {
            int size = depthLimit * 3 / 2;
            if (size < 4)
            {
                size = 4;
            }
            if (size < minimum)
            {
                size = minimum;
            }
            ArrayUtil.Resize<FormulaNodes.ResultWriter>(ref Slots, size);
            while (depthLimit < Slots.Length)
            {
                Slots[depthLimit] = new FormulaNodes.ResultWriter();
                depthLimit++;
            }
        }

        /// <summary>
        /// Sets up evaluation at conditionCursor in this order: method_42 on the cursor, a new
        /// frame via PushFrame, a cleared error, the cursor's state loaded, then method_64.
        /// FinishFormula relies on this before it visits the formula.
        /// </summary>
        private void PrepareCursor()
        {
            conditionCursor.method_42();
            PushFrame();
            ClearError();
            LoadCursor(conditionCursor);
            conditionCursor.method_64();
        }

        /// <summary>
        /// Walks back through the frames, starting from the live cursor, until one matches
        /// conditionCursor. One must match, or the index would go below 0.
        /// </summary>
        private void RestoreStates()
        {
            // Each cursor gets method_38 before it is compared, the matching one included, and
            // evalCursor is checked before any call frame.
            RunStore.RangeCursor frame = evalCursor;
            int i = frameCount;
            while (true)
            {
                frame.method_38();
                if (frame.method_11(ref conditionCursor))
                {
                    break;
                }
                frame = callFrames[--i].GetCursor();
            }
        }

        /// <summary>
        /// romanSymbols and romanValues are parallel and in descending order, so romanSymbols[i]
        /// stands for romanValues[i]; for example 'C' pairs with 100.
        /// </summary>
        private static readonly char[] romanSymbols = new char[] { 'M', 'D', 'C', 'L', 'X', 'V', 'I' };

        private static readonly short[] romanValues = new short[] { 1000, 500, 100, 50, 10, 5, 1 };

        /// <summary>
        /// Serves IArguments over Slots[argStart] to Slots[argStart + argCount - 1] of the
        /// evaluation state, which is reached through owner.StateRef on every call. Each indexed
        /// member throws IndexOutOfRangeException for an index outside 0 to argCount - 1, so
        /// SetRange has to select the window first.
        /// </summary>
        private class ArgumentsAdapter : IArguments
        {
            private int argStart;

            private int argCount;

            private CalcEngine.EvalContext owner;

            internal ArgumentsAdapter(CalcEngine.EvalContext owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Example: SetRange(5, 3) maps argument 0 to Slots[5] and argument 2 to Slots[7].
            /// </summary>
            internal void SetRange(int start, int count)
            {
                argStart = start;
                argCount = count;
            }

            private FormulaNodes.ResultWriter[] GetValues()
            {
                return owner.StateRef.get_Slots();
            }

            IValue IArguments.this[int index]
            {
                get
                {
                    if (index < 0 || index >= argCount)
                    {
                        throw new IndexOutOfRangeException();
                    }
                    FormulaNodes.ResultWriter value = GetValues()[argStart + index];
                    // The value is applied to the state before it is handed out as IValue.
                    value.ApplyValueTo(ref owner.StateRef);
                    return value;
                }
            }

            int IArguments.Count
            {
                get { return argCount; }
            }

            int IArguments.CurrentColumn
            {
                get { return owner.StateRef.CurrentRow(); }
            }

            string IArguments.CurrentFormula
            {
                get
                {
                    // Returns null when evalCursor is empty. Formatting writes into struct98_0
                    // after ResetChainState, so the finally block reloads the cursor's state even
                    // if Format throws.
                    RunStore.RangeCursor cursor = owner.StateRef.evalCursor;
                    if (!cursor.method_45())
                    {
                        owner.StateRef.ResetChainState();
                        try
                        {
                            WorkbookContext book = owner.StateRef.Book;
                            cursor.method_50()[cursor.method_53()].Format(book, ref owner.StateRef, cursor.method_55(), ref owner.StateRef.struct98_0, book.GetReferenceStyle(), true);
                            return owner.StateRef.struct98_0.ToString();
                        }
                        finally
                        {
                            owner.StateRef.LoadCursor(cursor);
                        }
                    }
                    return null;
                }
            }

            int IArguments.CurrentRow
            {
                get { return owner.StateRef.RowBase(); }
            }

            string IArguments.CurrentFunctionName
            {
                get { return owner.StateRef.activeFormula.FormatReference(true); }
            }

            IWorksheet IArguments.CurrentWorksheet
            {
                get { return owner.StateRef.get_Formula(); }
            }

            void IArguments.ClearError()
            {
                owner.StateRef.ClearError();
            }

            void IArguments.GetArrayDimensions(int index, out int rows, out int columns)
            {
                // The 1 by 1 defaults are set before the range check and passed to
                // GetMaxDimensions by ref, so they stand for a scalar unless that call changes
                // them.
                columns = 1;
                rows = 1;
                if (index < 0 || index >= argCount)
                {
                    throw new IndexOutOfRangeException();
                }
                GetValues()[argStart + index].GetMaxDimensions(ref rows, ref columns);
            }

            bool IArguments.GetArrayFormulaInfo(ref int row1, ref int column1, ref int row2, ref int column2)
            {
                if (!owner.StateRef.evalCursor.method_45())
                {
                    FormulaNodes.ArrayProvider provider = owner.StateRef.evalCursor.FormulaAtCursor() as FormulaNodes.ArrayProvider;
                    if (provider != null)
                    {
                        CellRange bounds = provider.GetBounds();
                        row1 = bounds.Top();
                        column1 = bounds.FirstColumn();
                        row2 = bounds.Bottom();
                        column2 = bounds.LastColumn();
                        return true;
                    }
                }
                return false;
            }

            IValue IArguments.GetArrayValue(int index, int row, int column)
            {
                if (index < 0 || index >= argCount)
                {
                    throw new IndexOutOfRangeException();
                }
                int rows = 1;
                int columns = 1;
                FormulaNodes.ResultWriter value = GetValues()[argStart + index];
                value.GetMaxDimensions(ref rows, ref columns);
                // Row and column are zero-based and checked against the argument's dimensions; a 2
                // by 3 argument accepts rows 0 to 1 and columns 0 to 2.
                if (row < 0 || row >= rows || column < 0 || column >= columns)
                {
                    throw new IndexOutOfRangeException();
                }
                // After PushLevel, CurrentNode2 supplies the holder that VisitAt writes into.
                // PopLevel restores the level, and the holder is still returned.
                owner.StateRef.PushLevel();
                FormulaNodes.ResultWriter result = owner.StateRef.CurrentNode2();
                value.VisitAt(ref owner.StateRef, row, column, result);
                owner.StateRef.PopLevel();
                return result;
            }

            bool IArguments.GetLogical(int index)
            {
                if (index < 0 || index >= argCount)
                {
                    throw new IndexOutOfRangeException();
                }
                return GetValues()[argStart + index].EvaluateBoolean(ref owner.StateRef);
            }

            double IArguments.GetNumber(int index)
            {
                if (index < 0 || index >= argCount)
                {
                    throw new IndexOutOfRangeException();
                }
                return GetValues()[argStart + index].EvaluateDouble(ref owner.StateRef);
            }

            string IArguments.GetText(int index)
            {
                if (index < 0 || index >= argCount)
                {
                    throw new IndexOutOfRangeException();
                }
                FormulaNodes.ResultWriter value = GetValues()[argStart + index];
                // The text is built in the value's struct98_0 buffer. When method_9() is false, an
                // empty string is returned instead of the buffer contents.
                value.WriteToBuffer(ref owner.StateRef);
                if (!value.method_9())
                {
                    return "";
                }
                return value.struct98_0.ToString();
            }
        }

        /// <summary>
        /// Keeps a running sum and the last value added. GetResult and WriteResult compare the two
        /// to decide whether the sum is kept or replaced by 0.
        /// </summary>
        internal struct RunningTotal
        {
            private double sum;

            private double last;

            internal void CopyFrom(ref CalcEngine.EvalState.RunningTotal other)
            {
                sum = other.sum;
                last = other.last;
            }

            /// <summary>
            /// Only sum is cleared. last keeps its value until method_5 is called.
            /// </summary>
            internal void Reset()
            {
                sum = 0d;
            }

            internal void method_2(double value)
            {
                sum += value;
                last = value;
            }

            /// <summary>Adds value, as method_2 does.</summary>
            internal void Push(double value)
            {
                method_2(value);
            }

            /// <summary>Adds value, as method_2 does.</summary>
            internal void Add(double value)
            {
                method_2(value);
            }

            /// <summary>Adds an empty value, which counts as 0.</summary>
            internal void AddZero()
            {
                method_2(0d);
            }

            /// <summary>
            /// Needs count of at least 1, because last takes the final element and the total is
            /// seeded with values[start]. Example: sum 1 plus values 2 and 3 gives sum 6 and last
            /// 3.
            /// </summary>
            internal void AddValues(double[] values, int start, int count)
            {
                last = values[start + count - 1];
                double total = sum + values[start];
                for (int i = 1; i < count; i++)
                {
                    total += values[start + i];
                }
                sum = total;
            }

            /// <summary>
            /// Same as AddValues, using each slot's NumberValue().
            /// </summary>
            internal void AddTokens(Worksheet2.ResultSlot[] values, int start, int count)
            {
                last = values[start + count - 1].NumberValue();
                double total = sum + values[start].NumberValue();
                for (int i = 1; i < count; i++)
                {
                    total += values[start + i].NumberValue();
                }
                sum = total;
            }

            internal void method_5()
            {
                last = 0d;
            }

            /// <summary>
            /// NaN and infinities fail the magnitude test and set a Num error with result 0. Sums
            /// below the smallest normal double, zero included, give 0. Otherwise sum is returned
            /// when its exponent is no more than 49 below that of last, or when last is 0 or
            /// exactly -sum. Example: GetExponent giving -50 for sum and 0 for last fails the test,
            /// so the result is 0.
            /// </summary>
            internal double GetResult(ref CalcEngine.EvalState state)
            {
                double magnitude = Math.Abs(sum);
                if (magnitude <= double.MaxValue)
                {
                    if (magnitude >= 2.2250738585072014e-308)
                    {
                        int lastExponent = MathHelper.GetExponent(ref last);
                        if (MathHelper.GetExponent(ref sum) - lastExponent >= -49 || last == 0d || last == -sum)
                        {
                            return sum;
                        }
                    }
                    return 0d;
                }
                state.set_Error(ValueError.Num);
                return 0d;
            }

            /// <summary>
            /// Applies the same rules as GetResult but writes into slot: a kept sum through
            /// SetNumberRaw, a dropped one through ClearNumber. Only an existing error or an
            /// overflowing sum reaches state.WriteResult(ref slot).
            /// </summary>
            internal void WriteResult(ref CalcEngine.EvalState state, ref Worksheet2.ResultSlot slot)
            {
                if (state.IsErrorFree())
                {
                    double magnitude = Math.Abs(sum);
                    if (magnitude <= double.MaxValue)
                    {
                        if (magnitude >= 2.2250738585072014e-308)
                        {
                            int lastExponent = MathHelper.GetExponent(ref last);
                            if (MathHelper.GetExponent(ref sum) - lastExponent >= -49 || last == 0d || last == -sum)
                            {
                                slot.SetNumberRaw(ref state, sum);
                                return;
                            }
                        }
                        slot.ClearNumber(state.Book);
                        return;
                    }
                    state.set_Error(ValueError.Num);
                }
                state.WriteResult(ref slot);
            }
        }

        /// <summary>
        /// Snapshot of evaluation state fields, taken by SaveFrom and put back by RestoreTo. The
        /// short fields keep only 16 bits of the state values they save.
        /// </summary>
        private struct CallFrame
        {
            private RunStore.RangeCursor cursor;

            private RunStore.RunCursor runCursor;

            private int savedRow;

            private short savedRowSpan;

            private int savedCol;

            private short savedColSpan;

            private int savedStart;

            private short savedStartSpan;

            private CalcEngine.EvalState.RunningTotal total;

            private Worksheet2 savedEngine;

            private BlockNode savedNode;

            private int savedRowEnd;

            private short savedRowEndSpan;

            private int savedColEnd;

            private short savedColEndSpan;

            private bool savedFlagA;

            private ValueError savedError;

            private bool savedHasError;

            private bool savedFlagB;

            private bool savedFlagC;

            internal RunStore.RangeCursor GetCursor()
            {
                return cursor;
            }

            internal void SaveFrom(ref CalcEngine.EvalState state)
            {
                cursor.method_4(ref state.evalCursor);
                runCursor.CopyFrom(ref state.Cursor);
                savedRow = state.lastRowIndex;
                savedRowSpan = (short)state.currentRow;
                savedCol = state.ParseDepth;
                savedColSpan = (short)state.ColumnCursor;
                savedStart = state.RowSeed;
                savedStartSpan = (short)state.ColumnSeed;
                total.CopyFrom(ref state.runningTotal);
                savedEngine = state.activeSheet;
                savedNode = state.currentReference;
                savedRowEnd = state.ReferenceDepth;
                savedRowEndSpan = (short)state.ArgumentCount;
                savedColEnd = state.RowEnd;
                savedColEndSpan = (short)state.ColumnEnd;
                savedError = state.error;
                savedFlagA = state.IsFinal;
                savedHasError = state.get_IsRecursive();
                savedFlagB = state.get_IsVolatile();
                savedFlagC = state.get_IsIterating();
            }

            internal void RestoreTo(ref CalcEngine.EvalState state)
            {
                state.evalCursor.method_4(ref cursor);
                state.Cursor.CopyFrom(ref runCursor);
                state.lastRowIndex = savedRow;
                state.currentRow = savedRowSpan;
                state.ParseDepth = savedCol;
                state.ColumnCursor = savedColSpan;
                state.set_RowSeed(savedStart);
                state.set_ColumnSeed(savedStartSpan);
                state.runningTotal.CopyFrom(ref total);
                state.activeSheet = savedEngine;
                // currentReference comes from the saved cursor's node when that cursor is not
                // empty, and from the saved node otherwise.
                state.currentReference = !cursor.method_45() ? cursor.method_73() : savedNode;
                state.ReferenceDepth = savedRowEnd;
                state.ArgumentCount = savedRowEndSpan;
                state.RowEnd = savedColEnd;
                state.ColumnEnd = savedColEndSpan;
                state.SetError(savedError);
                state.IsFinal = savedFlagA;
                state.hasPendingFlag = savedHasError;
                state.ignoreCase = savedFlagB;
                state.errorSet = savedFlagC;
                // After restoring, the frame's own cursor gets method_47 and the sheet and node
                // references are dropped, so a restored frame holds neither object.
                cursor.method_47();
                savedEngine = null;
                savedNode = null;
            }
        }

        private enum PassKind : int
        {
            Idle = 0,
            Scanning = 1,
            Evaluating = 2,
            Finished = 3,
        }
    }

    internal enum CalcPhase : int
    {
        None = 0,
        Partial = 1,
        Full = 2,
    }

    internal struct CellRef
    {
        internal BlockNode targetNode;

        internal int targetIndex;
    }
}
