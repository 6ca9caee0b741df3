/*
 * Keeps a node's entries, which are positions in the shared array from Nodes(), as index-linked
 * chains. One is a doubly linked main chain bounded by head and tail and ended by link 0. The
 * others are per-bucket slot chains whose end links hold the negative slot number instead of 0.
 * Append, the Insert and Move methods and Unlink relink entries and tell these link kinds apart by
 * sign. Normalize folds all slot chains ahead of the main chain, and RefreshAll and RemoveOwnedBy
 * call it before walking only the main chain. One flag byte tracks state, MarkDirty passes
 * dirtiness up to the owning CalcBase, and NormalizeChain, NextNode and FindCommonAncestor step
 * between nodes of the owner and its parent by level.
 */
using System;
using System.Diagnostics;
using System.Threading;

internal class BlockNode
{ // BlockNode
    /// <summary>
    /// Flag bits, set by the constructor and SetFlags; a NodeFlags value is cut to its low 8 bits
    /// when stored.
    /// </summary>
    private byte flags;
    /// <summary>
    /// Level narrowed to a byte; Kind, BaseKind and GroupKind read it back, and CompareTo sorts by
    /// it first.
    /// </summary>
    private readonly byte level;
    /// <summary>
    /// Tie-break for CompareTo within one level; the constructor's int is cut to 16 bits, so 70000
    /// is stored as 4464.
    /// </summary>
    private readonly ushort order;
    /// <summary>
    /// First entry of the main chain, or 0 when it is empty; 0 also ends every forward walk of the
    /// main chain.
    /// </summary>
    private int head;
    private int tail;
    /// <summary>
    /// Supplies the chain1, chain2, chain3 and parent fields that NextNode, NormalizeChain and
    /// GetLeafChild follow; MarkDirty and Refresh check it for null.
    /// </summary>
    private CalcBase owner;
    private WorkbookContext context;
    /// <summary>
    /// A slot chain in a bucket: the outward links of its two end entries hold -slot, so from an
    /// end entry the slot is found by negating the link and the bucket by the entry's byte_1.
    /// </summary>
    internal struct Slot
    { // BlockNode.Slot
        /// <summary>
        /// First entry of the slot chain; Release resets it to 0 after handing the chain to the
        /// main list.
        /// </summary>
        internal int head;

        internal int tail;

        /// <summary>
        /// Visits each entry with method_66, splices this chain after lastTail, or starts the list
        /// with it while firstHead is 0, then leaves lastTail at this chain's tail and clears the
        /// slot's head and tail.
        /// </summary>
        internal void Release(RunStore.RunBounds[] nodes, ref int firstHead, ref int lastTail)
        { // BlockNode.Slot.Release
            int index = head;
            int next;
            // The walk stops at the tail, whose forward link is the negative slot marker.
            do
            {
                nodes[index].method_66();
                next = nodes[index].method_26();
                index = next;
            }
            while (next > 0);
            // firstHead still 0 means this is the first slot released in this Normalize pass, so
            // its head opens the list with a backward link of 0.
            if (firstHead != 0)
            {
                nodes[lastTail].method_27(head);
                nodes[head].method_29(lastTail);
            }
            else
            {
                firstHead = head;
                nodes[firstHead].method_29(0);
            }
            lastTail = tail;
            tail = 0;
            head = 0;
            // The tail's -slot marker becomes 0 so the spliced list ends like the main chain; the
            // next Release overwrites it with a real link.
            nodes[lastTail].method_27(0);
        } // BlockNode.Slot.Release

        /// <summary>
        /// Makes the slot a one-entry chain: both links of index hold -slot, e.g. -3 for slot 3,
        /// and method_33 records the node and bucket on the entry.
        /// </summary>
        internal void Init(BlockNode node, int bucket, int slot, int index)
        { // BlockNode.Slot.Init
            RunStore.RunBounds[] nodes = node.Nodes();
            head = (this.tail = index);
            int marker;
            nodes[index].method_27(marker = -slot);
            nodes[index].method_29(marker);
            nodes[index].method_33(node, bucket);
        } // BlockNode.Slot.Init

        /// <summary>
        /// Growable slot array with a count. Add never fills slot 0, so count is 0 for an unused
        /// bucket or one more than the number of slots in use.
        /// </summary>
        internal struct Bucket
        { // BlockNode.Slot.Bucket
            private int count;

            private Slot[] slots;

            internal int Count()
            { // BlockNode.Slot.Bucket.Count
                return count;
            } // BlockNode.Slot.Bucket.Count

            /// <summary>
            /// Resets only the count; the slot array and its stale contents stay for reuse, which
            /// is how Normalize empties a bucket.
            /// </summary>
            internal void Count(int value)
            { // BlockNode.Slot.Bucket.Count
                count = value;
            } // BlockNode.Slot.Bucket.Count

            internal Slot[] Slots()
            { // BlockNode.Slot.Bucket.Slots
                return slots;
            } // BlockNode.Slot.Bucket.Slots

            /// <summary>
            /// Opens a new slot holding itemIndex. On an empty bucket slot 0 is skipped, giving
            /// slot 1 and count 2. Growth goes to max(count, 2 × length): from length 0 the first
            /// Add resizes to 2, the second to max(3, 4) = 4.
            /// </summary>
            internal void Add(BlockNode node, int bucketIndex, int itemIndex)
            { // BlockNode.Slot.Bucket.Add
                int slot = count++;
                if (slot == 0)
                {
                    slot = 1;
                    count = 2;
                }
                if (slot >= slots.Length)
                {
                    Array.Resize(ref slots, Math.Max(count, slots.Length * 2));
                }
                slots[slot].Init(node, bucketIndex, slot, itemIndex);
            } // BlockNode.Slot.Bucket.Add

            /// <summary>
            /// A default bucket has a null slots field, so this gives Add's length check an array;
            /// count is not reset here.
            /// </summary>
            internal void Clear()
            { // BlockNode.Slot.Bucket.Clear
                slots = EmptySlots;
            } // BlockNode.Slot.Bucket.Clear

            /// <summary>
            /// Shared length-0 array; any slot index is at least 1, so Add resizes before writing
            /// and never writes into it.
            /// </summary>
            private static Slot[] EmptySlots = new Slot[0];
        } // BlockNode.Slot.Bucket
    } // BlockNode.Slot

    /// <summary>
    /// Buckets fill from index 0 upward: Normalize, ForEachIndex and PropagatePins stop at the
    /// first bucket with count 0, and IsEmpty and Head look only at bucket 0. AddBucketEntry alone
    /// grows it, to at most 256.
    /// </summary>
    internal Slot.Bucket[] buckets = EmptyBuckets;

    internal BlockNode(WorkbookContext context, CalcBase owner, CalcLevel level, NodeFlags flags, int order)
    { // BlockNode..ctor
        this.context = context;
        this.owner = owner;
        this.level = (byte)level;
        this.flags = (byte)flags;
        this.order = (ushort)order;
        BlockNode node = this;
        int empty;
        node.head = (empty = 0);
        tail = empty;
    } // BlockNode..ctor

    /// <summary>
    /// Tests the same bit as IsMarked.
    /// </summary>
    internal bool IsTagged()
    { // BlockNode.IsTagged
        return (CurrentFlags() & NodeFlags.flag_1) != 0;
    } // BlockNode.IsTagged

    internal NodeFlags Flags()
    { // BlockNode.Flags
        return CurrentFlags();
    } // BlockNode.Flags

    internal int HeadIndex()
    { // BlockNode.HeadIndex
        return head;
    } // BlockNode.HeadIndex

    internal void HeadIndex(int value)
    { // BlockNode.HeadIndex
        head = value;
    } // BlockNode.HeadIndex

    /// <summary>
    /// Every chain index in this class is a position in this array from the context; it is fetched
    /// on each call, so most methods hold one local copy per operation.
    /// </summary>
    internal RunStore.RunBounds[] Nodes()
    { // BlockNode.Nodes
        return context.GetStyleTables();
    } // BlockNode.Nodes

    /// <summary>
    /// Folds all slot chains, bucket by bucket and slot by slot, into one list and puts the old
    /// main chain after it, leaving every bucket count at 0. Example: slots A..B and C..D with main
    /// chain E..F become A..B C..D E..F, head A, tail F. lockNode holds the node's monitor
    /// meanwhile.
    /// </summary>
    internal void Normalize(bool lockNode = false)
    { // BlockNode.Normalize
        // Nothing to do unless bucket 0 is in use, since buckets fill from 0 upward.
        if (buckets.Length != 0 && buckets[0].Count() != 0)
        {
            if (lockNode)
            {
                Monitor.Enter(this);
            }
            RunStore.RunBounds[] nodes = Nodes();
            // Count is read again after the optional lock, so if another lock holder normalized in
            // the meantime nothing is done.
            int count = buckets[0].Count();
            if (count != 0)
            {
                int firstHead = 0;
                int lastTail = 0;
                for (int bucket = 0; bucket < buckets.Length; bucket++)
                {
                    count = buckets[bucket].Count();
                    if (count == 0)
                    {
                        break;
                    }
                    for (int slot = 1; slot < count; slot++)
                    {
                        buckets[bucket].Slots()[slot].Release(nodes, ref firstHead, ref lastTail);
                    }
                    buckets[bucket].Count(0);
                }
                // Joins the folded list to the old main head, or writes 0 there if the main chain
                // was empty.
                nodes[lastTail].method_27(head);
                int index = head;
                // A non-empty old main chain gets its head's backward link and byte_0 cleared on
                // each of its entries; an empty one leaves the folded list's end as the new tail.
                if (index != 0)
                {
                    nodes[index].method_29(lastTail);
                    do
                    {
                        nodes[index].byte_0 = 0;
                        index = nodes[index].method_26();
                    }
                    while (index != 0);
                }
                else
                {
                    tail = lastTail;
                }
                head = firstHead;
                // The entry order changed, so flag_5 is set and the owner is told.
                MarkDirty();
            }
            if (lockNode)
            {
                Monitor.Exit(this);
            }
        }
    } // BlockNode.Normalize

    internal void PropagateFrom(BlockNode target, bool lockNode = false)
    { // BlockNode.PropagateFrom
        NormalizeChain(this, target, lockNode);
    } // BlockNode.PropagateFrom

    /// <summary>
    /// Walks up the owner levels one step at a time from the node's own level, normalizing each
    /// node it reaches, and stops at target or after step 8. Step numbers whose remainder mod 3 is
    /// 0 use chain1 (the owner's own only at step 0), 1 uses chain2 and 2 uses
    /// chain3. Levels without a case are left untouched.
    /// </summary>
    private static void NormalizeChain(BlockNode node, BlockNode target, bool lockNode = false)
    { // BlockNode.NormalizeChain
        // Maps const_1 to const_9 to start steps 0 to 8; other levels return at once. Example:
        // const_5 starts at step 4 with its owner's chain2, then that node's owner's chain3 at
        // step 5, then that owner's parent's chain1 at step 6, and on to step 8.
        int step;
        switch (node.Kind())
        {
        case CalcLevel.const_1:
            step = 0;
            break;
        case CalcLevel.const_2:
            step = 1;
            break;
        case CalcLevel.const_3:
            step = 2;
            break;
        case CalcLevel.const_4:
            step = 3;
            break;
        case CalcLevel.const_5:
            step = 4;
            break;
        case CalcLevel.const_6:
            step = 5;
            break;
        case CalcLevel.const_7:
            step = 6;
            break;
        case CalcLevel.const_8:
            step = 7;
            break;
        case CalcLevel.const_9:
            step = 8;
            break;
        default:
            return;
        }
        for (; step < 9; step++)
        {
            // Each step reads the owner of the node reached in the previous step, not of the
            // starting node.
            if (step % 3 == 0)
            {
                node = (step == 0) ? node.owner.chain1 : node.owner.parent.chain1;
            }
            else if (step % 3 == 1)
            {
                node = node.owner.chain2;
            }
            else
            {
                node = node.owner.chain3;
            }
            // Normalizes before comparing, so target itself is normalized when reached.
            node.Normalize(lockNode);
            if (node == target)
            {
                return;
            }
        }
    } // BlockNode.NormalizeChain

    /// <summary>
    /// Cursor on the first entry in ForEachIndex order: slot 1 of bucket 0 while buckets are in
    /// use, else the main head, else the empty cursor from smethod_0.
    /// </summary>
    internal RunStore.RangeCursor Head()
    { // BlockNode.Head
        int index = head;
        if (buckets.Length != 0 && buckets[0].Count() != 0)
        {
            index = buckets[0].Slots()[1].head;
        }
        if (index != 0)
        {
            return context.GetStyleTables()[index].method_4();
        }
        return RunStore.RangeCursor.smethod_0();
    } // BlockNode.Head

    internal bool IsLocked()
    { // BlockNode.IsLocked
        return (CurrentFlags() & NodeFlags.flag_8) != 0;
    } // BlockNode.IsLocked

    internal bool IsQueued()
    { // BlockNode.IsQueued
        return (CurrentFlags() & NodeFlags.flag_4) != 0;
    } // BlockNode.IsQueued

    /// <summary>
    /// RemoveOwnedBy skips normalizing root nodes, and FindCommonAncestor replaces a root through
    /// the store's calculator.
    /// </summary>
    internal bool IsRoot()
    { // BlockNode.IsRoot
        return Level() == CalcLevel.None;
    } // BlockNode.IsRoot

    internal bool IsHidden()
    { // BlockNode.IsHidden
        return (CurrentFlags() & NodeFlags.flag_2) != 0;
    } // BlockNode.IsHidden

    internal bool IsPinned()
    { // BlockNode.IsPinned
        return (CurrentFlags() & NodeFlags.flag_6) != 0;
    } // BlockNode.IsPinned

    internal bool IsExpanded()
    { // BlockNode.IsExpanded
        return (CurrentFlags() & NodeFlags.flag_7) != 0;
    } // BlockNode.IsExpanded

    /// <summary>
    /// Checks bucket 0 only, as buckets fill from 0 upward.
    /// </summary>
    internal bool IsEmpty()
    { // BlockNode.IsEmpty
        return head == 0 && (buckets.Length == 0 || buckets[0].Count() == 0);
    } // BlockNode.IsEmpty

    internal bool NeedsRefresh()
    { // BlockNode.NeedsRefresh
        return (CurrentFlags() & NodeFlags.flag_5) != 0;
    } // BlockNode.NeedsRefresh

    internal bool IsCollapsed()
    { // BlockNode.IsCollapsed
        return (CurrentFlags() & NodeFlags.flag_3) != 0;
    } // BlockNode.IsCollapsed

    internal bool IsMarked()
    { // BlockNode.IsMarked
        return (CurrentFlags() & NodeFlags.flag_1) != 0;
    } // BlockNode.IsMarked

    internal int TailIndex()
    { // BlockNode.TailIndex
        return tail;
    } // BlockNode.TailIndex

    internal void TailIndex(int value)
    { // BlockNode.TailIndex
        tail = value;
    } // BlockNode.TailIndex

    internal RunStore.RangeCursor LastItem()
    { // BlockNode.LastItem
        // The main tail is tried first because Normalize and ForEachIndex put the main chain after
        // all slot chains.
        if (tail != 0)
        {
            return Nodes()[tail].method_7();
        }
        // When the main chain is empty the last entry is the tail of the highest slot in the last
        // bucket in use, which is count - 1 because slot 0 is never used.
        if (buckets.Length != 0 && buckets[0].Count() != 0)
        {
            int bucket = 0;
            while (bucket + 1 < buckets.Length && buckets[bucket + 1].Count() != 0)
            {
                bucket++;
            }
            int last = buckets[bucket].Count() - 1;
            return Nodes()[buckets[bucket].Slots()[last].tail].method_7();
        }
        return RunStore.RangeCursor.smethod_0();
    } // BlockNode.LastItem

    /// <summary>
    /// One step up by level: const_1 gives the owner's chain1, const_2 to const_7 give the parent's
    /// chain1, chain2 or chain3, and any other level, const_8 and const_9 included, gives null.
    /// </summary>
    internal BlockNode NextNode()
    { // BlockNode.NextNode
        switch (Kind())
        {
        case CalcLevel.const_1:
            return owner.chain1;
        case CalcLevel.const_2:
            return owner.parent.chain1;
        case CalcLevel.const_3:
            return owner.parent.chain2;
        case CalcLevel.const_4:
            return owner.parent.chain3;
        case CalcLevel.const_5:
            return owner.parent.chain1;
        case CalcLevel.const_6:
            return owner.parent.chain2;
        case CalcLevel.const_7:
            return owner.parent.chain3;
        default:
            return null;
        }
    } // BlockNode.NextNode

    internal CalcBase Owner()
    { // BlockNode.Owner
        return owner;
    } // BlockNode.Owner

    internal CalcLevel BaseKind()
    { // BlockNode.BaseKind
        return Level() & CalcLevel.const_19;
    } // BlockNode.BaseKind

    internal CalcLevel Kind()
    { // BlockNode.Kind
        return Level();
    } // BlockNode.Kind

    internal CalcLevel GroupKind()
    { // BlockNode.GroupKind
        return Level() & CalcLevel.const_13;
    } // BlockNode.GroupKind

    internal void SetExpandedFlag()
    { // BlockNode.SetExpandedFlag
        SetFlags(CurrentFlags() | NodeFlags.flag_7);
    } // BlockNode.SetExpandedFlag

    /// <summary>
    /// Moves index from its place in the main chain to the tail. Its successor is relinked without
    /// a zero check, so index must not already be the tail.
    /// </summary>
    internal void MoveToFront(int index)
    { // BlockNode.MoveToFront
        RunStore.RunBounds[] nodes = Nodes();
        int next = nodes[index].method_26();
        int previous = nodes[index].method_28();
        if (previous != 0)
        {
            nodes[previous].method_27(next);
        }
        else
        {
            head = next;
        }
        nodes[next].method_29(previous);
        nodes[tail].method_27(index);
        nodes[index].method_29(tail);
        nodes[index].method_27(0);
        tail = index;
    } // BlockNode.MoveToFront

    /// <summary>
    /// Moves source's whole main chain, in order, to the end of this main chain: source is emptied
    /// first, method_31 reassigns each entry, and the block is spliced after this tail. Source's
    /// buckets stay where they are. Then flag_5 is set without telling the owner, and the context's
    /// calcEngine is marked dirty.
    /// </summary>
    internal void AdoptChain(BlockNode source)
    { // BlockNode.AdoptChain
        int first = source.head;
        if (first != 0)
        {
            RunStore.RunBounds[] nodes = Nodes();
            int last = source.tail;
            BlockNode emptied = source;
            source.TailIndex(0);
            emptied.HeadIndex(0);
            int index = first;
            while (true)
            {
                nodes[index].method_31(this);
                // The walk ends on reaching last rather than on a 0 link.
                if (index == last)
                {
                    break;
                }
                index = nodes[index].method_26();
            }
            int previousTail = tail;
            if (previousTail != 0)
            {
                nodes[previousTail].method_27(first);
                nodes[first].method_29(previousTail);
            }
            else
            {
                head = first;
            }
            tail = last;
            SetNeedsRefresh();
            context.calcEngine.MarkDirty();
        }
    } // BlockNode.AdoptChain

    /// <summary>
    /// Adds index at the main tail; callers unlink it from any chain first, as AddItem, PushItem
    /// and MoveItemFast do. Then method_30 gets notify and MarkDirty tells the owner.
    /// </summary>
    internal void Append(int index, bool notify)
    { // BlockNode.Append
        RunStore.RunBounds[] nodes = Nodes();
        if (head == 0)
        {
            head = (tail = index);
        }
        else
        {
            nodes[tail].method_27(index);
            nodes[index].method_29(tail);
            tail = index;
        }
        nodes[index].method_30(this, index, notify);
        MarkDirty();
    } // BlockNode.Append

    /// <summary>
    /// Calls to it are dropped unless ALWAYSASSERTVALID is defined at the call site.
    /// </summary>
    [Conditional("ALWAYSASSERTVALID")]
    internal void CheckValid(RunStore.RangeCursor item)
    { // BlockNode.CheckValid
    } // BlockNode.CheckValid

    [Conditional("ALWAYSASSERTVALID")]
    internal void ReassignTo(int targetIndex)
    { // BlockNode.ReassignTo
        bool changed = false;
        ForEachIndex(index => changed |= index == targetIndex);
    } // BlockNode.ReassignTo

    /// <summary>
    /// Calls are dropped unless DEBUG is defined; each entry's method_55 gets a callback returning
    /// slot.IsStored().
    /// </summary>
    [Conditional("DEBUG")]
    internal void ReleaseAll()
    { // BlockNode.ReleaseAll
        RunStore.RunBounds[] nodes = Nodes();
        ForEachIndex(index => nodes[index].method_55((WorkbookContext workbook, ref Worksheet2.ResultSlot slot) => slot.IsStored()));
    } // BlockNode.ReleaseAll

    /// <summary>
    /// Applies action through method_55 to each entry, slot chains first, then the main chain.
    /// </summary>
    internal void ForEachNode(IndexAction action)
    { // BlockNode.ForEachNode
        ForEachIndex(index => Nodes()[index].method_55(action));
    } // BlockNode.ForEachNode

    /// <summary>
    /// Level first, then order; byte and ushort sources keep the int differences from overflowing.
    /// Two const_3 nodes with orders 7 and 2 give 5.
    /// </summary>
    internal int CompareTo(BlockNode other)
    { // BlockNode.CompareTo
        int difference = (int)Kind() - (int)other.Kind();
        if (difference == 0)
        {
            return Order() - other.Order();
        }
        return difference;
    } // BlockNode.CompareTo

    /// <summary>
    /// The cursor goes by ref to VisitCell, so the loop ends only as VisitCell moves it until
    /// method_45 reports it done.
    /// </summary>
    internal void Visit(FormulaNodes.NodeVisitor visitor)
    { // BlockNode.Visit
        RunStore.RangeCursor cursor = Head();
        while (!cursor.method_45())
        {
            visitor.VisitCell(ref cursor);
        }
    } // BlockNode.Visit

    /// <summary>
    /// The listed levels give the owner's chain3; any other level gives the node itself.
    /// </summary>
    internal BlockNode GetLeafChild()
    { // BlockNode.GetLeafChild
        switch (Kind())
        {
        case CalcLevel.const_2:
        case CalcLevel.const_5:
        case CalcLevel.const_6:
        case CalcLevel.const_8:
        case CalcLevel.const_9:
            return owner.chain3;
        case CalcLevel.const_1:
        case CalcLevel.const_3:
            return owner.chain3;
        default:
            return this;
        }
    } // BlockNode.GetLeafChild

    /// <summary>
    /// Climbs with NextNode until the nodes meet or share an owner, advancing the one with the
    /// lower level, or both when levels are equal. A root other is replaced by
    /// store.calculator.GetCell for its context and store.version, since NextNode has no case for a
    /// root's level.
    /// </summary>
    internal BlockNode FindCommonAncestor(BlockNode other, RunStore store)
    { // BlockNode.FindCommonAncestor
        BlockNode node = this;
        while (node != other)
        {
            if (node.owner == other.owner)
            {
                // With the same owner, equal levels share the owner's chain1 node; otherwise
                // the higher level wins.
                return (node.Kind() == other.Kind()) ? node.owner.chain1 : Higher(node, other);
            }
            if ((int)node.Kind() < (int)other.Kind())
            {
                node = node.NextNode();
            }
            else if ((int)other.Kind() < (int)node.Kind())
            {
                if (other.IsRoot())
                {
                    other = store.calculator.GetCell(other.context, store.version);
                }
                else
                {
                    other = other.NextNode();
                }
            }
            else
            {
                node = node.NextNode();
                other = other.NextNode();
            }
        }
        return node;
    } // BlockNode.FindCommonAncestor

    /// <summary>
    /// Besides the same node, this counts as below other when its owner, or an ancestor reached
    /// through parent links, is other's owner and its level is lower; a null owner on other
    /// compares levels alone, and a walk that never meets that owner gives false.
    /// </summary>
    internal bool IsDescendantOf(BlockNode other)
    { // BlockNode.IsDescendantOf
        CalcBase mine = Owner();
        CalcBase theirs = other.Owner();
        if (this == other)
        {
            return true;
        }
        if (theirs == null)
        {
            return (int)Kind() < (int)other.Kind();
        }
        while (mine != null)
        {
            if (mine == theirs)
            {
                return (int)Kind() < (int)other.Kind();
            }
            mine = mine.parent;
        }
        return false;
    } // BlockNode.IsDescendantOf

    /// <summary>
    /// Returns the node with the greater level; on a tie second wins.
    /// </summary>
    internal static BlockNode Higher(BlockNode first, BlockNode second)
    { // BlockNode.Higher
        if ((int)first.Kind() <= (int)second.Kind())
        {
            return second;
        }
        return first;
    } // BlockNode.Higher

    /// <summary>
    /// method_73 equal to this means item already sits in this node, so it can be relinked in
    /// place.
    /// </summary>
    internal void MoveItem(RunStore.RangeCursor before, RunStore.RangeCursor item)
    { // BlockNode.MoveItem
        if (item.method_73() == this)
        {
            MoveItemFast(ref before, ref item);
            return;
        }
        MoveItemSlow(before, item);
    } // BlockNode.MoveItem

    /// <summary>
    /// Takes item from the node method_35 names, then inserts it just before before's entry in this
    /// main chain, or appends it when before is at its end; only the append path calls MarkDirty.
    /// </summary>
    internal void MoveItemSlow(RunStore.RangeCursor before, RunStore.RangeCursor item)
    { // BlockNode.MoveItemSlow
        int index = item.method_40();
        Nodes()[index].method_35().Unlink(index);
        if (!before.method_45())
        {
            int target = before.method_41();
            RunStore.RunBounds[] nodes = Nodes();
            int previous = nodes[target].method_28();
            nodes[target].method_29(index);
            nodes[index].method_27(target);
            nodes[index].method_29(previous);
            // A target with no predecessor was the head, so item becomes the head.
            if (previous != 0)
            {
                nodes[previous].method_27(index);
            }
            else
            {
                head = index;
            }
            nodes[index].method_30(this, index, true);
        }
        else
        {
            Append(index, true);
        }
    } // BlockNode.MoveItemSlow

    /// <summary>
    /// Relinks item, already in this main chain, to sit just before before's entry, unless
    /// method_11 returns true for before. Head and tail follow when item leaves an end or lands
    /// before the head, and the moved entry gets QueueRecalc. With before at its end, item goes to
    /// the tail by Unlink and Append without notify.
    /// </summary>
    internal void MoveItemFast(ref RunStore.RangeCursor before, ref RunStore.RangeCursor item)
    { // BlockNode.MoveItemFast
        int index = item.method_40();
        if (!before.method_45())
        {
            if (!item.method_11(ref before))
            {
                int target = before.method_41();
                RunStore.RunBounds[] nodes = Nodes();
                int next = nodes[index].method_26();
                int previous = nodes[index].method_28();
                if (previous != 0)
                {
                    nodes[previous].method_27(next);
                }
                else
                {
                    head = next;
                }
                if (next != 0)
                {
                    nodes[next].method_29(previous);
                }
                else
                {
                    tail = previous;
                }
                // The target's predecessor is read after item's removal, so it is already correct
                // when item sat right before the target.
                previous = nodes[target].method_28();
                nodes[target].method_29(index);
                if (previous != 0)
                {
                    nodes[previous].method_27(index);
                }
                else
                {
                    head = index;
                }
                nodes[index].method_27(target);
                nodes[index].method_29(previous);
                nodes[index].QueueRecalc(index);
            }
        }
        else
        {
            Unlink(index);
            Append(index, false);
        }
    } // BlockNode.MoveItemFast

    /// <summary>
    /// Takes index out of its chain and opens a one-entry slot for it. Growth is to max(bucket + 1,
    /// twice the length), capped at 256: with 2 buckets, bucket 5 gives 6 and bucket 2 gives 4. New
    /// buckets get Clear so their slots are not null.
    /// </summary>
    internal void AddBucketEntry(int bucket, int index)
    { // BlockNode.AddBucketEntry
        Unlink(index);
        int count = buckets.Length;
        if (bucket >= count)
        {
            Array.Resize(ref buckets, Math.Min(Math.Max(bucket + 1, buckets.Length * 2), 256));
            while (count < buckets.Length)
            {
                buckets[count++].Clear();
            }
        }
        buckets[bucket].Add(this, bucket, index);
    } // BlockNode.AddBucketEntry

    /// <summary>
    /// Moves index to just after entry after in a slot chain of the given bucket; if after was the
    /// slot's tail, its marker, say -2, passes to index, which becomes slot 2's tail.
    /// </summary>
    internal void InsertAfterNode(int bucket, int index, int after)
    { // BlockNode.InsertAfterNode
        Unlink(index);
        RunStore.RunBounds[] nodes = Nodes();
        int next = nodes[after].method_26();
        nodes[index].method_29(after);
        nodes[index].method_27(next);
        if (next > 0)
        {
            nodes[next].method_29(index);
        }
        else
        {
            buckets[bucket].Slots()[-next].tail = index;
        }
        nodes[after].method_27(index);
        nodes[index].method_33(this, bucket);
    } // BlockNode.InsertAfterNode

    /// <summary>
    /// Highest bucket with a non-zero count, or -1 if none; counts 2, 3, 0 give 1.
    /// </summary>
    internal int LastActiveBucket()
    { // BlockNode.LastActiveBucket
        int bucket = buckets.Length;
        while (--bucket >= 0 && buckets[bucket].Count() == 0)
        {
            ;
        }
        return bucket;
    } // BlockNode.LastActiveBucket

    /// <summary>
    /// Moves index to just before entry before in the main chain, fixing tail if index was last and
    /// head if before was first. Its predecessor is relinked without a zero check, so index must
    /// not be the head.
    /// </summary>
    internal void SwapNodes(int before, int index)
    { // BlockNode.SwapNodes
        RunStore.RunBounds[] nodes = Nodes();
        int previous = nodes[index].method_28();
        int next = nodes[index].method_26();
        nodes[previous].method_27(next);
        if (next != 0)
        {
            nodes[next].method_29(previous);
        }
        else
        {
            tail = previous;
        }
        previous = nodes[before].method_28();
        nodes[before].method_29(index);
        if (previous != 0)
        {
            nodes[previous].method_27(index);
        }
        else
        {
            head = index;
        }
        nodes[index].method_27(before);
        nodes[index].method_29(previous);
    } // BlockNode.SwapNodes

    /// <summary>
    /// Zeroes head and tail only; the entries' links, their recorded node and the buckets stay
    /// untouched.
    /// </summary>
    internal void Reset()
    { // BlockNode.Reset
        int empty;
        head = (empty = 0);
        tail = empty;
    } // BlockNode.Reset

    internal void Touch()
    { // BlockNode.Touch
    } // BlockNode.Touch

    /// <summary>
    /// Unlinks each entry whose GetWorkbook is workbook. A non-root node is normalized first so
    /// slot-chain entries are checked too; a root has only its main chain scanned.
    /// </summary>
    internal void RemoveOwnedBy(Workbook2 workbook)
    { // BlockNode.RemoveOwnedBy
        if (!IsRoot())
        {
            Normalize(false);
        }
        RunStore.RunBounds[] nodes = Nodes();
        int index = HeadIndex();
        while (index != 0)
        {
            // The successor is read before Unlink, so the walk goes on from the removed entry's
            // old place.
            int next = nodes[index].method_26();
            if (nodes[index].GetWorkbook() == workbook)
            {
                Unlink(index);
            }
            index = next;
        }
    } // BlockNode.RemoveOwnedBy

    /// <summary>
    /// Unlinks item from the node method_35 gives and appends it with notify; AddItem unlinks from
    /// this node and appends without notify.
    /// </summary>
    internal void PushItem(RunStore.RangeCursor item)
    { // BlockNode.PushItem
        int index = item.method_40();
        Nodes()[index].method_35().Unlink(index);
        Append(index, true);
    } // BlockNode.PushItem

    internal void AddItem(RunStore.RangeCursor item)
    { // BlockNode.AddItem
        int index = item.method_40();
        Unlink(index);
        Append(index, false);
    } // BlockNode.AddItem

    internal void RemoveItem(RunStore.RangeCursor item)
    { // BlockNode.RemoveItem
        Unlink(item.method_40());
    } // BlockNode.RemoveItem

    internal void RemoveRange(RunStore.RangeCursor item, int count)
    { // BlockNode.RemoveRange
        if (count == 1)
        {
            Unlink(item.method_40());
            return;
        }
        item.method_41();
        item.MoveDown(count - 1);
        Unlink(item.method_43());
    } // BlockNode.RemoveRange

    /// <summary>
    /// Links index after entry after in whatever chain holds after, with after's byte_1 as the
    /// bucket: a 0 forward link makes index the main tail, a positive one is a plain neighbour, a
    /// negative one passes the slot marker to index as the slot's new tail. method_32 records node,
    /// notify and bucket; refresh queues a recalc.
    /// </summary>
    internal void InsertNodeAfter(int index, int after, bool refresh, bool notify)
    { // BlockNode.InsertNodeAfter
        RunStore.RunBounds[] nodes = Nodes();
        nodes[index].method_29(after);
        int next = nodes[after].method_26();
        int bucket = nodes[after].byte_1;
        if (next == 0)
        {
            tail = index;
        }
        else if (next > 0)
        {
            nodes[index].method_27(next);
            nodes[next].method_29(index);
        }
        else
        {
            buckets[bucket].Slots()[-next].tail = index;
            nodes[index].method_27(next);
        }
        nodes[after].method_27(index);
        nodes[index].method_32(this, notify, bucket);
        if (refresh)
        {
            nodes[index].QueueRecalc(index);
        }
    } // BlockNode.InsertNodeAfter

    /// <summary>
    /// Mirror of InsertNodeAfter on the backward link: 0 makes index the main head, and a negative
    /// marker makes it the slot's head.
    /// </summary>
    internal void InsertNodeBefore(int index, int before, bool refresh, bool notify)
    { // BlockNode.InsertNodeBefore
        RunStore.RunBounds[] nodes = Nodes();
        nodes[index].method_27(before);
        int previous = nodes[before].method_28();
        int bucket = nodes[before].byte_1;
        if (previous == 0)
        {
            head = index;
        }
        else if (previous > 0)
        {
            nodes[index].method_29(previous);
            nodes[previous].method_27(index);
        }
        else
        {
            buckets[bucket].Slots()[-previous].head = index;
            nodes[index].method_29(previous);
        }
        nodes[before].method_29(index);
        nodes[index].method_32(this, notify, bucket);
        if (refresh)
        {
            nodes[index].QueueRecalc(index);
        }
    } // BlockNode.InsertNodeBefore

    /// <summary>
    /// Removes index by the sign of each link: positive is a neighbour to relink, negative names
    /// the slot, in bucket byte_1, whose head or tail moves, and 0 means the main chain's head or
    /// tail. method_34 is then called on the entry.
    /// </summary>
    internal void Unlink(int index)
    { // BlockNode.Unlink
        RunStore.RunBounds[] nodes = Nodes();
        int next = nodes[index].method_26();
        int previous = nodes[index].method_28();
        // True only when both links are negative, so index alone fills a slot: -3 & 5 is 5, but -3
        // & -3 is -3. The buckets are folded into the main chain first and the links reread.
        if ((next & previous) < 0)
        {
            Normalize(false);
            next = nodes[index].method_26();
            previous = nodes[index].method_28();
        }
        if (previous > 0)
        {
            nodes[previous].method_27(next);
        }
        else if (previous != 0)
        {
            buckets[nodes[index].byte_1].Slots()[-previous].head = next;
        }
        else
        {
            head = next;
        }
        if (next > 0)
        {
            nodes[next].method_29(previous);
        }
        else if (next != 0)
        {
            buckets[nodes[index].byte_1].Slots()[-next].tail = previous;
        }
        else
        {
            tail = previous;
        }
        nodes[index].method_34();
    } // BlockNode.Unlink

    internal void ClearPinned()
    { // BlockNode.ClearPinned
        // Mask 64 is flag_8 (IsLocked), 16 flag_6, 32 flag_7 (IsExpanded) and 8 flag_5
        // (NeedsRefresh); ClearNeedsRefresh clears 48, flag_6 and flag_7.
        SetFlags(CurrentFlags() & ~(NodeFlags)64);
    } // BlockNode.ClearPinned

    internal void ClearCollapsed()
    { // BlockNode.ClearCollapsed
        SetFlags(CurrentFlags() & ~(NodeFlags)16);
    } // BlockNode.ClearCollapsed

    internal void ClearHidden()
    { // BlockNode.ClearHidden
        SetFlags(CurrentFlags() & ~(NodeFlags)32);
    } // BlockNode.ClearHidden

    internal void ClearNeedsRefresh()
    { // BlockNode.ClearNeedsRefresh
        SetFlags(CurrentFlags() & ~(NodeFlags)48);
    } // BlockNode.ClearNeedsRefresh

    internal void ClearLocked()
    { // BlockNode.ClearLocked
        SetFlags(CurrentFlags() & ~(NodeFlags)8);
    } // BlockNode.ClearLocked

    /// <summary>
    /// For a bucket in range and in use, clears bit 16 through ClearCollapsed, passes each slot's
    /// head from 1 to count - 1 to engine.PushDependency and returns true; the bucket's count and
    /// links stay as they are.
    /// </summary>
    internal bool TryDrainBucket(CalcEngine engine, int bucket)
    { // BlockNode.TryDrainBucket
        if (bucket < buckets.Length)
        {
            int count = buckets[bucket].Count();
            if (count != 0)
            {
                Slot[] slots = buckets[bucket].Slots();
                ClearCollapsed();
                for (int i = 1; i < count; i++)
                {
                    engine.PushDependency(this, slots[i].head);
                }
                return true;
            }
        }
        return false;
    } // BlockNode.TryDrainBucket

    internal void SetLocked()
    { // BlockNode.SetLocked
        SetFlags(CurrentFlags() | NodeFlags.flag_8);
    } // BlockNode.SetLocked

    internal void SetPinned()
    { // BlockNode.SetPinned
        SetFlags(CurrentFlags() | NodeFlags.flag_6);
    } // BlockNode.SetPinned

    internal void SetExpandedAndRefresh()
    { // BlockNode.SetExpandedAndRefresh
        SetFlags((CurrentFlags() | NodeFlags.flag_7 | NodeFlags.flag_5) & ~(NodeFlags)16);
    } // BlockNode.SetExpandedAndRefresh

    internal void SetExpanded()
    { // BlockNode.SetExpanded
        SetFlags((CurrentFlags() | NodeFlags.flag_7) & ~(NodeFlags)16);
    } // BlockNode.SetExpanded

    /// <summary>
    /// PropagatePins, then the owner's method_12 with this level and the same flag when an owner
    /// exists.
    /// </summary>
    internal void Refresh(bool normalize)
    { // BlockNode.Refresh
        PropagatePins(normalize);
        if (owner != null)
        {
            owner.method_12(Level(), normalize);
        }
    } // BlockNode.Refresh

    /// <summary>
    /// The owner is told only while it reports not dirty, so repeat calls skip owner.MarkDirty.
    /// </summary>
    internal void MarkDirty()
    { // BlockNode.MarkDirty
        SetFlags(CurrentFlags() | NodeFlags.flag_5);
        if (owner != null && !owner.IsDirty())
        {
            owner.MarkDirty();
        }
    } // BlockNode.MarkDirty

    /// <summary>
    /// Visits entries in the order Normalize produces: each used bucket's slots 1 to count - 1,
    /// each walked until its negative end marker, stopping at the first unused bucket, then the
    /// main chain until link 0.
    /// </summary>
    internal void ForEachIndex(Action<int> action)
    { // BlockNode.ForEachIndex
        RunStore.RunBounds[] nodes = Nodes();
        for (int bucket = 0; bucket < buckets.Length; bucket++)
        {
            int count = buckets[bucket].Count();
            if (count == 0)
            {
                break;
            }
            for (int slot = 1; slot < count; slot++)
            {
                int index = buckets[bucket].Slots()[slot].head;
                int next;
                do
                {
                    action.Invoke(index);
                    next = nodes[index].method_26();
                    index = next;
                }
                while (next > 0);
            }
        }
        int current = head;
        while (current != 0)
        {
            action.Invoke(current);
            current = nodes[current].method_26();
        }
    } // BlockNode.ForEachIndex

    /// <summary>
    /// Same bit as MarkDirty, without telling the owner.
    /// </summary>
    internal void SetNeedsRefresh()
    { // BlockNode.SetNeedsRefresh
        SetFlags(CurrentFlags() | NodeFlags.flag_5);
    } // BlockNode.SetNeedsRefresh

    /// <summary>
    /// Works only when flag_5 and flag_6 are not both set: it sets both, then runs method_24 over
    /// each entry, slot chains first. Later calls only do the optional Normalize until a bit is
    /// cleared.
    /// </summary>
    internal void PropagatePins(bool normalize)
    { // BlockNode.PropagatePins
        if (normalize)
        {
            Normalize(false);
        }
        if ((CurrentFlags() & (NodeFlags.flag_5 | NodeFlags.flag_6)) != (NodeFlags.flag_5 | NodeFlags.flag_6))
        {
            SetFlags(CurrentFlags() | NodeFlags.flag_5 | NodeFlags.flag_6);
            RunStore.RunBounds[] nodes = Nodes();
            for (int bucket = 0; bucket < buckets.Length; bucket++)
            {
                int count = buckets[bucket].Count();
                if (count != 0)
                {
                    for (int slot = 1; slot < count; slot++)
                    {
                        WalkBucketChain(nodes, buckets[bucket].Slots()[slot].head);
                    }
                    continue;
                }
                break;
            }
            if (head != 0)
            {
                WalkChain(nodes, head);
            }
        }
    } // BlockNode.PropagatePins

    /// <summary>
    /// method_24 returns the next index; a slot chain ends at the first non-positive value, its
    /// -slot marker.
    /// </summary>
    private static void WalkBucketChain(RunStore.RunBounds[] nodes, int index)
    { // BlockNode.WalkBucketChain
        do
        {
            index = nodes[index].method_24();
        }
        while (index > 0);
    } // BlockNode.WalkBucketChain

    /// <summary>
    /// The main chain ends only at 0; the first step runs before the test, so the start must be
    /// non-zero.
    /// </summary>
    private static void WalkChain(RunStore.RunBounds[] nodes, int index)
    { // BlockNode.WalkChain
        do
        {
            index = nodes[index].method_24();
        } while (index != 0);
    } // BlockNode.WalkChain

    /// <summary>
    /// Normalizes, then walks the main chain; a deferred formula is re-accepted by the engine and
    /// counts as changed, any other only when the level is below 17 and the formula reports dirty.
    /// </summary>
    internal void RefreshAll()
    { // BlockNode.RefreshAll
        Normalize(false);
        RunStore.RunBounds[] nodes = Nodes();
        CalcEngine engine = context.calcEngine;
        int index = HeadIndex();
        while (index != 0)
        {
            FormulaNodes.FormulaNode formula = nodes[index].method_37();
            bool changed = false;
            if (formula.IsDeferred())
            {
                FormulaNodes.FunctionFlags previous = formula.GetFlags();
                formula.Accept(engine);
                // When bit 4096 differs between old and new flags on a non-reference formula, the
                // parenthesis wrapper is toggled: added and interned when the old flags lacked
                // flag_13, else removed by taking child 0, and stored with method_38.
                if ((((ushort)previous ^ (ushort)formula.GetFlags()) & 4096) != 0 && !formula.IsReference())
                {
                    if ((previous & FormulaNodes.FunctionFlags.flag_13) == 0)
                    {
                        formula = engine.Intern(new FormulaNodes.ParenthesisNode(formula));
                    }
                    else
                    {
                        formula = formula.GetChild(0);
                    }
                    nodes[index].method_38(formula);
                }
                changed = true;
            }
            else if ((int)Kind() < 17 && formula.IsDirty())
            {
                changed = true;
            }
            // A changed entry gets method_22 and its row flagged through SetRowFlag on method_53
            // for method_43, and flag_5 is set once for the node.
            if (changed)
            {
                nodes[index].method_22();
                nodes[index].method_53().SetRowFlag(nodes[index].method_43(), true);
                if (!NeedsRefresh())
                {
                    SetNeedsRefresh();
                }
            }
            index = nodes[index].method_26();
        }
    } // BlockNode.RefreshAll

    private int Order()
    { // BlockNode.Order
        return order;
    } // BlockNode.Order

    private CalcLevel Level()
    { // BlockNode.Level
        return (CalcLevel)level;
    } // BlockNode.Level

    private NodeFlags CurrentFlags()
    { // BlockNode.CurrentFlags
        return (NodeFlags)flags;
    } // BlockNode.CurrentFlags

    private void SetFlags(NodeFlags value)
    { // BlockNode.SetFlags
        flags = (byte)value;
    } // BlockNode.SetFlags

    /// <summary>
    /// Calls are dropped unless DEBUG is defined; it walks the same chains as ForEachIndex.
    /// </summary>
    [Conditional("DEBUG")]
    private void VerifyChains()
    { // BlockNode.VerifyChains
        RunStore.RunBounds[] nodes = Nodes();
        Slot.Bucket[] allBuckets = buckets;
        int index;
        for (int bucket = 0; bucket < allBuckets.Length; bucket++)
        {
            int count = allBuckets[bucket].Count();
            if (count == 0)
            {
                break;
            }
            for (int slot = 1; slot < count; slot++)
            {
                index = allBuckets[bucket].Slots()[slot].head;
                int next;
                while ((next = nodes[index].method_26()) > 0)
                {
                    index = next;
                }
            }
        }
        for (index = head; index != 0; index = nodes[index].method_26())
        {
        }
    } // BlockNode.VerifyChains

    [Conditional("DEBUG")]
    private void VerifyLevel()
    { // BlockNode.VerifyLevel
        switch (Level())
        {
        case CalcLevel.None:
        case CalcLevel.const_11:
        case CalcLevel.const_12:
        case CalcLevel.const_13:
        case CalcLevel.const_15:
        case CalcLevel.const_1:
        case CalcLevel.const_16:
        case CalcLevel.const_2:
        case CalcLevel.const_3:
        case CalcLevel.const_4:
        case CalcLevel.const_17:
        case CalcLevel.const_5:
        case CalcLevel.const_6:
        case CalcLevel.const_7:
        case CalcLevel.const_18:
        case CalcLevel.const_8:
        case CalcLevel.const_9:
        case CalcLevel.const_10:
            break;
        }
    } // BlockNode.VerifyLevel

    /// <summary>
    /// Shared length-0 bucket array; AddBucketEntry replaces it by resizing rather than writing
    /// into it.
    /// </summary>
    private static Slot.Bucket[] EmptyBuckets = new Slot.Bucket[0];

    internal static readonly BlockNode[] EmptyNodes = new BlockNode[0];
} // BlockNode
