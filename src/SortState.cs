/*
 * Counts outstanding work with atomic updates and lets a thread block in Wait until the count is
 * zero; Decrement and Release wake every waiter when their update brings it to exactly zero.
 */
using System.Threading;

internal class SortState
{
    private volatile int count;

    internal SortState(int count)
    {
        this.count = count;
    }

    internal int Count()
    {
        return this.count;
    }

    internal void Increment()
    {
        Interlocked.Increment(ref this.count);
    }

    internal void Add(int amount)
    {
        Interlocked.Add(ref this.count, amount);
    }

    internal void Set(int value)
    {
        this.count = value;
    }

    internal void Decrement()
    {
        if (Interlocked.Decrement(ref this.count) == 0)
        {
            this.PulseWaiters();
        }
    }

    internal void Release(int amount)
    {
        if (Interlocked.Add(ref this.count, -amount) == 0)
        {
            this.PulseWaiters();
        }
    }

    internal void Wait()
    {
        // Because PulseWaiters needs this lock, a pulse cannot fall between the zero check and
        // Monitor.Wait.
        lock (this)
        {
            if (this.count != 0)
            {
                Monitor.Wait(this);
            }
        }
    }

    private void PulseWaiters()
    {
        lock (this)
        {
            Monitor.PulseAll(this);
        }
    }
}
