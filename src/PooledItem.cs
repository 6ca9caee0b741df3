using System;
using System.Collections.Generic;

/** 
 * Represents an item that is attached to a pool.
 */
internal abstract class PooledItem<T, U> : TrackedItem<T>, ICounterSource, IRunnable where T : TrackedItem<T>, ICounterSource, IRunnable, IKeyedSet<T> where U : PooledItem<T, U>.LocalPool
{
    /**
     * The pool of this item
     */
    private U pool;

    /**
     * Returns this item as T.
     */
    internal abstract T GetItem();

    /// <summary>
    /// These override only the base behaviour, so equality and hashing stay as TrackedItem defines
    /// them.
    /// </summary>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    internal PooledItem(U pool)
    {
        this.pool = pool;
    }

    /**
     * Returns the reference count of this item.
     */
    internal uint Count2()
    {
        return Stamp;
    }

    /**
     * Returns the reference count of this item.
     */
    internal uint CurrentCount()
    {
        return Stamp;
    }

    /**
     * Returns true if the item is marked dirty
     */
    internal bool IsMarked()
    {
        return Dirty;
    }

    /** 
     * Gets the calculation engine that this item was created inside of.
     */
    internal CalcEngine Storage()
    {
        return Owner2().GetStorage();
    }

    internal void Reset2()
    {
    }

    /** 
     * Returns the index of this item.
     */
    internal int Index()
    {
        return GetIndex2();
    }

    /** 
     * Returns the index of this item.
     */
    internal int Position()
    {
        return GetIndex2();
    }

    /**
     * Returns true if the item is marked dirty.
     */
    internal bool HasPending()
    {
        return Dirty;
    }

    /**
     * Gets the calculation settings of the workbook that this item was
     * created inside of.
     */
    internal CalculationSettings Clock()
    {
        return Owner2().GetClock();
    }

    /**
     * Returns the pooled value stored for this item (used to avoid
     * allocations).
     */
    internal T Value()
    {
        return Owner;
    }

    /**
     * Stores the pooled value for this item while the workbook context
     * tracks changes, and increases the count of that value.
     */
    internal void SetValue(T value)
    {
        // The value is stored and counted only while the context is tracking changes; otherwise
        // nothing is set, and GetOrCreate hands back an uncounted value.
        if (Registry().IsBusy())
        {
            Owner = value;
            // Tracking is registered before the new value is counted; IRunnable.Run undoes this
            // later by releasing the value and clearing it.
            Registry().RegisterDeferred(this);
            value.Acquire();
        }
    }

    /**
     * Returns the pool of this item.
     */
    internal U Owner2()
    {
        return pool;
    }

    /**
     * Returns the workbook of this item's pool.
     */
    internal Workbook2 Manager()
    {
        return Owner2().GetManager();
    }

    /**
     * Returns the workbook context of this item's pool.
     */
    internal WorkbookContext Registry()
    {
        return Owner2().GetRegistry();
    }

    /** 
     * Increases internal Count by 1. If this is the first reference to this
     * item it is added to its pool.
     */
    internal void method_17()
    {
        // Stamp counts references; only the step from 0 to 1 puts the item into its pool and calls
        // OnAcquired, so later Retain calls just count up.
        if (Stamp++ == 0u)
        {
            Owner2().Add(GetItem());
            OnAcquired();
        }
    }

    /** 
     * Tells the pool to rebuild its workbook.
     */
    internal void Flush()
    {
        Owner2().FlushManager();
    }
    /**
     * Detaches the item from its pool and returns the count it had.
     */
    internal uint ReleaseAll()
    {
        // The count is read before it is cleared so that Restore can later put it back unchanged.
        // An item with a count of 0 is not in the pool, so nothing is removed.
        uint count = Stamp;
        if (count != 0)
        {
            Stamp = 0;
            Owner2().Remove(GetItem());
        }
        return count;
    }

    /**
     * Attaches the item to the pool with the given count. 
     */
    internal void Restore(uint count)
    {
        // A count of 0 leaves the item out of the pool, matching what ReleaseAll returns for an
        // item that was never attached.
        if (count != 0)
        {
            Stamp = count;
            Owner2().Add(GetItem());
        }
    }

    internal virtual void OnAcquired()
    {
    }

    [System.Diagnostics.Conditional("DEBUG")]
    internal virtual void DebugCheck()
    {
    }

    [System.Diagnostics.Conditional("DEBUG")]
    internal virtual void DebugTrace()
    {
    }

    /**
     * Decreases Count of the item by 1 and if this is the last reference to
     * the item it removes it from its pool.
     */
    internal void Drop()
    {
        // Only the step from 1 to 0 takes the item out of its pool, calls OnReleased and clears
        // the dirty flag. Calling Drop with a count of 0 wraps the uint count round instead of
        // removing anything.
        if (--Stamp == 0)
        {
            Owner2().Remove(GetItem());
            OnReleased();
            Dirty = false;
        }
    }

    internal virtual void OnReleased()
    {
    }

    /**
     * Sets the dirty flag to true.
     */
    protected void MarkDirty()
    {
        Dirty = true;
    }


    /**
     * If the item has no index yet, gives it the next index of its pool and
     * adds it to the List passed in.
     */
    internal void CollectInto(List<T> list)
    {
        // 65535 marks an item with no index (see method_10), so each item gets an index and is
        // added to the list only once between resets.
        if (GetIndex2() == 65535)
        {
            Owner2().AssignIndex(GetItem());
            list.Add(GetItem());
        }
    }

    //ICounterSource members

    void ICounterSource.Acquire()
    {
        method_17();
    }

    void ICounterSource.Release()
    {
        Drop();
    }
    uint ICounterSource.GetCount()
    {
        return Count2();
    }
    //IRunnable members

    void IRunnable.Run()
    {
        Owner.Release();
        // Clearing the field lets the next GetOrCreate build and look up a new pooled value.
        Owner = default(T);
    }

    /** 
     * This class is the base class for pools
     */
    internal abstract class LocalPool : BucketSetBase<T>.BucketSet
    {
        //Variables
        /**
         * This number is given to every item that is attached to the pool.
         * The number is reset every time the indices are reset, so items
         * will have different numbers afterwards.
         */
        private ushort nextIndex = new ushort();

        /**
         * Data member that stores a spare T item instance that is reused
         * before a new one is created (used to avoid allocations)
         */
        private T spare;

        /**
         * The workbook that the pool belongs to.
         */
        private readonly Workbook2 workbook;

        private static IndexComparer comparer = new IndexComparer();

        /**
         * Creates a new instance of the item.
         */
        internal abstract T CreateValue();

        //Properties

        /// <summary>
        /// Initializes a new instance of the pool.
        /// </summary>
        /// <param name="workbook"></param>
        internal LocalPool(Workbook2 workbook, int capacity)
            : base(capacity)
        {
            this.workbook = workbook;
        }

        /// <summary>
        /// Gets the calculation engine of the workbook.
        /// </summary>

        internal CalcEngine GetStorage()
        {
            return workbook.GetCalcEngine();
        }

        /// <summary>
        /// Returns the calculation settings of the workbook.
        /// </summary>

        internal CalculationSettings GetClock()
        {
            return workbook.GetCalcSettings();
        }


        /// <summary>
        /// Gets the workbook that this pool was created from.
        /// </summary>

        internal Workbook2 GetManager()
        {
            return workbook;
        }

        /// <summary>
        /// Gets the context of the workbook.
        /// </summary>

        internal WorkbookContext GetRegistry()
        {
            return workbook.owningSet;
        }


        /**
         * Casts from a T to a PooledItem<T,U>
         */
        internal PooledItem<T, U> AsNode(T item)
        {
            // The cast goes through object because the compiler cannot convert from the type
            // parameter T to this class directly; it fails for a T that is not a PooledItem.
            return (PooledItem<T, U>)(object)item;
        }

        /**
         * Allows the user to loop through all the items in the 
         * array, ordered by descending count.
         *
         * @param action
         *            a method that will be called on each item in the
         *            array.
         */
        internal void ForEachValue(Action<T> action)
        {
            T[] values = GetSortedValues();
            for (int i = 0; i < values.Length; ++i)
            {
                action(values[i]);
            }
        }

        /// <summary>
        /// Returns the values sorted by descending count.
        /// </summary>

        internal T[] GetSortedValues()
        {
            T[] values = ValuesUnordered;
            // Sorting needs at least two values. ValuesUnordered gives the array that is sorted
            // and returned.
            if (values.Length > 1)
            {
                // Items with equal counts have no defined order among them, since the comparer
                // returns 0 for ties.
                IntrospectiveSort.SortSegment(values, 0, values.Length, PooledItem<T, U>.LocalPool.comparer, true);
            }
            return values;
        }

        /// <summary>
        /// Tells the workbook to rebuild it self.
        /// </summary>
        internal void FlushManager()
        {
            workbook.EnsureNotClosed();
        }

        internal void method_8()
        {
        }

        internal void method_9()
        {
            method_8();
        }

        /**
         * Marks every item as having no index and restarts the numbering
         * at 0.
         */
        internal void method_10()
        {
            ForEachUnordered(delegate(T item)
            {
                // This is the "no index" mark that CollectInto tests for.
                item.IndexValue = 65535;
            });
            nextIndex = 0;
        }

        /**
         * Returns the pooled value of the item. If there is none yet, a copy
         * of the item is taken, replaced by an equal item already in this
         * pool if one exists, and stored as the item's value.
         */
        internal T GetOrCreate(T item)
        {
            PooledItem<T, U> node = AsNode(item);
            T value = node.Value();
            // With no stored value, the item is copied into a spare or new instance; if an equal
            // item is already pooled, that one is used and the copy becomes the spare.
            if (value == default(T))
            {
                // Swap runs after TakeFor because the pool lookup needs the copied contents to
                // find an equal item.
                value = Swap(TakeFor(item));
                node.SetValue(value);
            }
            return value;
        }

        /**
         * Returns the spare instance or creates a new instance of the item
         */
        internal T Take()
        {
            T spareTemp = spare;
            // The spare is cleared before it is handed out so that it is never given to two
            // callers.
            spare = default(T);
            // When there is no spare, a new instance is created, so Take never returns null as
            // long as CreateValue does not.
            if (spareTemp == null)
            {
                spareTemp = CreateValue();
            }
            return spareTemp;
        }

        /**
         * Method that works like the create method except that it takes a
         * source item that it then sets before returning it.
         */
        internal T TakeFor(T source)
        {
            T value = Take();
            value.Attach(source);
            return value;
        }

        /**
         * Resets the item and keeps it as the spare instance.
         */
        internal void Return(T item)
        {
            item.Reset();
            spare = item;
        }

        /** 
         * Checks if an item equal to the given one already exists inside this
         * pool. If it does, the given item is reset and kept as the spare
         * instance, and the existing item is returned. Otherwise the given
         * item is returned.
         */
        internal T Swap(T item)
        {
            // The indexer looks up an item equal to the given one; a default result means no equal
            // item is pooled.
            T existing = this[item];
            if (existing != default(T))
            {
                // The unused copy is reset before it is kept as the spare, so it holds no stale
                // contents when Take hands it out again.
                item.Reset();
                spare = item;
                return existing;
            }
            else
            {
                return item;
            }
        }

        /**
         * Returns the item if it belongs to this pool, else its pooled value.
         * @Param item the item to check.
         * @Returns the item or its pooled value
         */
        internal T EnsureOwned(T item)
        {
            // This compares pool references: an item from another pool, such as another
            // workbook's, is turned into this pool's equal value.
            if (AsNode(item).pool == this)
            {
                return item;
            }
            return GetOrCreate(item);
        }

        /// <summary>
        /// Gives all items consecutive indices starting at 0.
        /// </summary>
        internal void AssignIndices()
        {
            // The counter is captured by the delegate, so indices follow the pool's unordered
            // enumeration starting at 0. Unlike method_10, this leaves nextIndex unchanged.
            int counter = 0;

            ForEachUnordered(delegate(T item)
            {
                item.method_2(counter++);
            });
        }

        [System.Diagnostics.Conditional("DEBUG")]
        internal void DebugValidate()
        {
        }

        internal void AssignIndex(T item)
        {
            // nextIndex is a ushort, so after 65535 it wraps to 0, and the index 65535 itself is
            // the "no index" mark.
            item.method_2(nextIndex++);
        }

        /**
         * Orders items by descending count.
         */
        private class IndexComparer : IComparer<T>
        {
            int IComparer<T>.Compare(T first, T second)
            {
                // Sorting by count puts the most used items first; comparing instead of
                // subtracting avoids uint overflow.
                uint firstCount = first.GetCount();
                uint secondCount = second.GetCount();
                if (firstCount > secondCount)
                {
                    return -1;
                }
                if (firstCount < secondCount)
                {
                    return 1;
                }
                return 0;
            }
        }
    }
}
