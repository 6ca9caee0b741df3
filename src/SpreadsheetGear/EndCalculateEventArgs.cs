using System;

namespace SpreadsheetGear
{
    /// <summary>
    /// Passed to IWorkbookSet.EndCalculate. One of the two shared instances is passed: it tells
    /// whether the calculation ran on the background thread.
    /// </summary>
    public class EndCalculateEventArgs : EventArgs
    {
        public static readonly EndCalculateEventArgs BackgroundThread = new EndCalculateEventArgs();

        public static readonly EndCalculateEventArgs OtherThread = new EndCalculateEventArgs();

        private EndCalculateEventArgs()
        {
        }
    }
}
