/*
 * Stores keyed objects in a hash table where each slot is empty or holds one element, a BucketPair
 * or an array of elements. Add, AddIfNeeded and Remove find the slot with GetIndex from the
 * element's hash code and move the slot between these shapes. Readers such as the indexer,
 * ForEachUnordered and ValuesUnordered tell the shapes apart by type tests. Each insertion goes
 * through IncrementCount, which calls Grow once count reaches growSize. CheckGrowSize lets a
 * caller grow the table ahead of time for an expected total, and Grow re-adds every element into a
 * new table through Add.
 */
using System;

internal abstract class BucketSetBase<T> : IdentifiedObject where T: class, IKeyedSet<T>
{
    protected BucketSetBase()
    {
    }

    internal class BucketSet
    {
        /// <summary>
        /// Each slot is null, a T, a BucketPair or a T[], and every reader must handle all four
        /// cases.
        /// </summary>
        private object[] table;
        /// <summary>
        /// Number of stored elements across all slots, not the number of occupied slots;
        /// ValuesUnordered sizes its result from it.
        /// </summary>
        private int count;
        /// <summary>
        /// Element count at which IncrementCount triggers Grow; kept at (int)(size * GrowRatio),
        /// for example 6 for size 7.
        /// </summary>
        private int growSize;
        /// <summary>
        /// Length of table, and the modulus GetIndex uses.
        /// </summary>
        private int size;
        private bool allowDuplicates;
        /// <summary>
        /// Zero-length result that ValuesUnordered returns when the set is empty, so no array is
        /// allocated for that case.
        /// </summary>
        private static T[] emptyValues = new T[0];
        /// <summary>
        /// Load factor: growSize is size times this, truncated.
        /// </summary>
        internal const double GrowRatio = 0.875;

        internal BucketSet(int initialSize)
        {
            this.Init(initialSize);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        internal void AssertValid()
        {
        }

        /// <summary>
        /// Calls action once per stored element, walking slots in index order and each bucket in
        /// stored order. Returns without scanning the table when count is zero.
        /// </summary>
        internal void ForEachUnordered(Action<T> action)
        {
            if (this.count != 0)
            {
                for (int i = 0; i < this.table.Length; i++)
                {
                    object obj2 = this.table[i];
                    T item = obj2 as T;
                    if (item != null)
                    {
                        action(item);
                    }
                    else
                    {
                        BucketPair local2 = obj2 as BucketPair;
                        if (local2 != null)
                        {
                            action(local2.Item1);
                            action(local2.Item2);
                        }
                        else if (obj2 != null)
                        {
                            // Any other non-null slot must be a T[]; the cast throws otherwise.
                            foreach (T local3 in (T[]) obj2)
                            {
                                action(local3);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks only in item's hash slot and matches with IsEquivalentTo. It returns the stored
        /// instance, which may be a different object from item, or null when nothing matches.
        /// </summary>
        internal T this[T item] =>
            this[item, GetIndex(item.GetHashCode())];

        /// <summary>
        /// Only the given slot is searched, so equivalent elements must hash to the same slot for a
        /// match to be found.
        /// </summary>
        private T this[T item, int index]
        {
            get
            {
                object obj2 = this.table[index];
                if (obj2 != null)
                {
                    T local = obj2 as T;
                    if (local != null)
                    {
                        return (local.IsEquivalentTo(item) ? local : default(T));
                    }
                    BucketPair local2 = obj2 as BucketPair;
                    if (local2 != null)
                    {
                        if (local2.Item1.IsEquivalentTo(item))
                        {
                            return local2.Item1;
                        }
                        if (local2.Item2.IsEquivalentTo(item))
                        {
                            return local2.Item2;
                        }
                        return default(T);
                    }
                    foreach (T local3 in (T[]) obj2)
                    {
                        if (local3.IsEquivalentTo(item))
                        {
                            return local3;
                        }
                    }
                }
                return default(T);
            }
        }

        /// <summary>
        /// Tests reference identity with ==, unlike the indexer and AddIfNeeded, which use
        /// IsEquivalentTo, so an equivalent but distinct object gives false.
        /// </summary>
        internal bool Contains(T item)
        {
            int index = GetIndex(item.GetHashCode());
            object obj2 = this.table[index];
            if (obj2 != null)
            {
                T local = obj2 as T;
                if (local != null)
                {
                    return (local == item);
                }
                BucketPair local2 = obj2 as BucketPair;
                if (local2 != null)
                {
                    if (local2.Item1 == item)
                    {
                        return true;
                    }
                    if (local2.Item2 != item)
                    {
                        return false;
                    }
                    return true;
                }
                foreach (T local3 in (T[]) obj2)
                {
                    if (local3 == item)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal bool AllowDuplicates
        {
            get
            {
                return this.allowDuplicates;
            }
            set
            {
                this.allowDuplicates = value;
            }
        }

        internal int Count =>
            this.count;

        internal int Size =>
            this.size;

        internal T[] ValuesOrderedByDebugID =>
            this.ValuesUnordered;

        /// <summary>
        /// Copies every element into a new array of exactly count entries, in the order
        /// ForEachUnordered visits them. This relies on count matching the number of stored
        /// elements, or index would run past or fall short of the array.
        /// </summary>
        internal T[] ValuesUnordered
        {
            get
            {
                if (this.count == 0)
                {
                    return emptyValues;
                }
                T[] localArray = new T[this.count];
                int index = 0;
                for (int i = 0; i < this.table.Length; i++)
                {
                    object obj2 = this.table[i];
                    T item = obj2 as T;
                    if (item != null)
                    {
                        localArray[index++] = item;
                    }
                    else
                    {
                        BucketPair local2 = obj2 as BucketPair;
                        if (local2 != null)
                        {
                            localArray[index++] = local2.Item1;
                            localArray[index++] = local2.Item2;
                        }
                        else if (obj2 != null)
                        {
                            T[] localArray2 = (T[]) obj2;
                            // Copies the whole bucket array into the result at index, then
                            // advances index past it.
                            ArrayUtil.CopyElementsAt(localArray2, 0, localArray, index, localArray2.Length);
                            index += localArray2.Length;
                        }
                    }
                }
                return localArray;
            }
        }

        /// <summary>
        /// Stores item without checking for an equal or identical element, so one element can be
        /// stored twice. A slot goes from a single element to a BucketPair, then to a three-element
        /// array, then to arrays one longer per addition. Each step allocates a new bucket instead
        /// of changing the old one.
        /// </summary>
        internal void Add(T item)
        {
            int index = GetIndex(item.GetHashCode());
            object obj2 = this.table[index];
            if (obj2 != null)
            {
                T local = obj2 as T;
                if (local != null)
                {
                    this.table[index] = new BucketPair(local, item);
                    this.IncrementCount();
                }
                else
                {
                    BucketPair local2 = obj2 as BucketPair;
                    if (local2 != null)
                    {
                        T[] localArray = new T[] { local2.Item1, local2.Item2, item };
                        this.table[index] = localArray;
                        this.IncrementCount();
                    }
                    else
                    {
                        T[] localArray2 = (T[]) obj2;
                        T[] localArray3 = new T[localArray2.Length + 1];
                        ArrayUtil.CopyElements(localArray2, localArray3, localArray2.Length);
                        localArray3[localArray2.Length] = item;
                        this.table[index] = localArray3;
                        this.IncrementCount();
                    }
                }
            }
            else
            {
                this.table[index] = item;
                this.IncrementCount();
            }
        }

        /// <summary>
        /// Returns the stored element equivalent to item if there is one and leaves the set
        /// unchanged; otherwise it stores item as Add would and returns item. For example, with A
        /// stored alone and B equivalent to A, AddIfNeeded(B) returns A and count stays the same.
        /// </summary>
        internal T AddIfNeeded(T item)
        {
            int index = GetIndex(item.GetHashCode());
            object obj2 = this.table[index];
            if (obj2 != null)
            {
                T local = obj2 as T;
                if (local != null)
                {
                    if (!local.IsEquivalentTo(item))
                    {
                        BucketPair local2 = new BucketPair(local, item);
                        this.table[index] = local2;
                        this.IncrementCount();
                        return item;
                    }
                }
                else
                {
                    BucketPair local3 = obj2 as BucketPair;
                    if (local3 != null)
                    {
                        if (local3.Item1.IsEquivalentTo(item))
                        {
                            return local3.Item1;
                        }
                        if (local3.Item2.IsEquivalentTo(item))
                        {
                            return local3.Item2;
                        }
                        T[] localArray = new T[] { local3.Item1, local3.Item2, item };
                        this.table[index] = localArray;
                        this.IncrementCount();
                        return item;
                    }
                    T[] localArray2 = (T[]) obj2;
                    for (int i = 0; i < localArray2.Length; i++)
                    {
                        T local4 = localArray2[i];
                        if (local4.IsEquivalentTo(item))
                        {
                            return local4;
                        }
                    }
                    T[] localArray3 = new T[localArray2.Length + 1];
                    ArrayUtil.CopyElements(localArray2, localArray3, localArray2.Length);
                    localArray3[localArray2.Length] = item;
                    this.table[index] = localArray3;
                    this.IncrementCount();
                    return item;
                }
                // The single stored element was equivalent, so it is returned and item is not
                // stored.
                return local;
            }
            this.table[index] = item;
            this.IncrementCount();
            return item;
        }

        /// <summary>
        /// Grows only when the expected total has reached growSize. The factor is 1 / GrowRatio
        /// (8/7), so before NextPrime adjusts it the new size times GrowRatio comes back to the
        /// requested total. For example, 100 asks for Ceiling(114.28...) = 115.
        /// </summary>
        internal void CheckGrowSize(int size)
        {
            if (size >= this.growSize)
            {
                double num = size * 1.1428571428571428;
                this.Grow(MathHelper.NextPrime((int) Math.Ceiling(num)));
            }
        }

        /// <summary>
        /// Discards all elements and starts an empty table. The value given to NextPrime is
        /// initialSize - 1 but never below 6, so initialSize 10 passes 9 and any initialSize up to
        /// 7 passes 6.
        /// </summary>
        internal void Init(int initialSize)
        {
            this.size = MathHelper.NextPrime(Math.Max(initialSize - 1, 6));
            this.table = new object[this.size];
            this.count = 0;
            this.growSize = this.NextGrowSize();
        }

        /// <summary>
        /// Removes by reference identity only. An element that is only equivalent is not removed, a
        /// missing item leaves the set unchanged, and the table never shrinks.
        /// </summary>
        internal void Remove(T item)
        {
            int index = GetIndex(item.GetHashCode());
            object obj2 = this.table[index];
            // True when the slot holds item itself as its single element.
            if (obj2 == item)
            {
                this.table[index] = null;
                this.count--;
            }
            else
            {
                BucketPair local = obj2 as BucketPair;
                if (local != null)
                {
                    if (local.Item1 == item)
                    {
                        // A pair collapses back to its remaining single element.
                        this.table[index] = local.Item2;
                        this.count--;
                    }
                    else if (local.Item2 == item)
                    {
                        this.table[index] = local.Item1;
                        this.count--;
                    }
                }
                else
                {
                    T[] localArray = obj2 as T[];
                    if (localArray != null)
                    {
                        int startIndex = 0;
                        while (startIndex < localArray.Length && localArray[startIndex] != item)
                        {
                            startIndex++;
                        }
                        if (startIndex < localArray.Length)
                        {
                            this.count--;
                            // A length-2 array appears when Remove shrinks a three-element array,
                            // and it collapses to the other element: 1 - startIndex picks 1 for 0
                            // and 0 for 1.
                            if (localArray.Length == 2)
                            {
                                this.table[index] = localArray[1 - startIndex];
                            }
                            else
                            {
                                // Builds a copy without the removed position: first the elements
                                // before startIndex, then those after it shifted down by one. num3
                                // is how many follow the removed one, and it is zero when the last
                                // element was removed.
                                T[] localArray2 = new T[localArray.Length - 1];
                                ArrayUtil.CopyElements(localArray, localArray2, startIndex);
                                int num3 = localArray2.Length - startIndex;
                                if (num3 != 0)
                                {
                                    ArrayUtil.CopyElementsAt(localArray, startIndex + 1, localArray2, startIndex, num3);
                                }
                                this.table[index] = localArray2;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Casting to uint first keeps negative hash codes in range: a hash of -1 becomes
        /// 4294967295, which mod 7 gives slot 3.
        /// </summary>
        private int GetIndex(int hashcode)
        {
            return (int) (((uint) hashcode) % (uint) this.size);
        }

        /// <summary>
        /// Rehashes every element into a new table sized by NextSize, re-adding through Add, which
        /// rebuilds count and the bucket shapes. Add calls IncrementCount, so the new growSize has
        /// to stay above the old count for this to finish in one pass.
        /// </summary>
        private void Grow(int newSize)
        {
            object[] localArray = this.table;
            int num = this.count;
            try
            {
                // NextSize sets size and growSize before the table is allocated, so GetIndex in
                // Add already uses the new modulus.
                this.NextSize(newSize);
                this.table = new object[this.size];
                this.count = 0;
                for (int i = 0; i < localArray.Length; i++)
                {
                    object item = localArray[i];
                    T local2 = item as T;
                    if (local2 != null)
                    {
                        this.Add(local2);
                    }
                    else
                    {
                        BucketPair local3 = item as BucketPair;
                        if (local3 != null)
                        {
                            this.Add(local3.Item1);
                            this.Add(local3.Item2);
                        }
                        else
                        {
                            // Empty slots are null, and casting null yields null, so they are
                            // skipped.
                            T[] localArray2 = (T[]) item;
                            if (localArray2 != null)
                            {
                                int length = localArray2.Length;
                                for (int j = 0; j < length; j++)
                                {
                                    this.Add(localArray2[j]);
                                }
                            }
                        }
                    }
                }
            }
            catch (OutOfMemoryException exception)
            {
                // Restores the old table and all counters, since the new table may be only partly
                // filled, then rethrows.
                this.table = localArray;
                this.size = localArray.Length;
                this.growSize = this.NextGrowSize();
                this.count = num;
                throw exception;
            }
        }

        private void IncrementCount()
        {
            int num = this.count + 1;
            this.count = num;
            if (num == this.growSize)
            {
                // Requests roughly double plus one, and NextSize then passes it through
                // MathHelper.NextPrime.
                this.Grow((this.size * 2) + 1);
            }
        }

        /// <summary>
        /// Truncates toward zero: size 11 gives 9.625, so 9.
        /// </summary>
        private int NextGrowSize() =>
            ((int) (this.size * GrowRatio));

        private void NextSize(int newSize)
        {
            this.size = MathHelper.NextPrime(newSize);
            this.growSize = this.NextGrowSize();
        }

        /// <summary>
        /// Holds exactly two colliding elements in one slot, so a two-way collision needs no array.
        /// </summary>
        private class BucketPair
        {
            internal readonly T Item1;
            internal readonly T Item2;

            internal BucketPair(T item1, T item2)
            {
                this.Item1 = item1;
                this.Item2 = item2;
            }
        }
    }
}
