/*
 * Runs loop bodies on the calling thread: ForRange invokes the action for each index from start up
 * to but excluding end, and CreateCounter makes a SortState counter.
 */
using System;

internal abstract class ParallelLoop
{
    internal const bool IsParallel = false;

    internal static int ProcessorCount = Environment.ProcessorCount;

    internal abstract void Run(int start, int end, IndexAction action);

    internal static void ForRange(int start, int end, Action<int> action)
    {
        for (int i = start; i < end; i++)
        {
            action(i);
        }
    }

    internal static SortState CreateCounter(int count)
    {
        return new SortState(count);
    }

    internal delegate void IndexAction(int index);
}
