internal partial class WorkbookContext
{
    /// <summary>
    /// Background calculation state of a set. Idle means nothing is queued, Pending means work is
    /// queued but not started, Calculating means a pool thread holds the lock, and Requested means
    /// a waiting thread wants that calculation to yield.
    /// </summary>
    private enum LockState : byte
    {
        Idle        = 0,
        Pending     = 1,
        Calculating = 2,
        Requested   = 3
    }
}
