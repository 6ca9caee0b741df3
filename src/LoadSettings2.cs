internal partial class WorkbookContext
{
    #region LoadSettings2
    /// <summary>
    /// The settings shared by all workbooks in a set. One static default instance may be shared
    /// until a set changes a value.
    /// </summary>
    internal class LoadSettings2
    {
        internal bool Enabled;

        internal SpreadsheetGear.Calculation Mode;

        internal bool IterationEnabled;

        private ushort iterationCount;

        internal double MaxChange2;

        internal SpreadsheetGear.ReferenceStyle ReferenceStyle;

        internal LoadSettings2()
        {
            Enabled = true;
            Mode = SpreadsheetGear.Calculation.Automatic;
            IterationEnabled = false;
            // Defaults: automatic mode, iteration off, at most 100 iterations and a maximum change
            // of 0.001.
            MaxChange2 = 1E-3;
            SetIterationCount(100);
            ReferenceStyle = SpreadsheetGear.ReferenceStyle.A1;
        }

        internal bool IsEquivalentTo(LoadSettings2 other)
        {
            return Enabled == other.Enabled && Mode == other.Mode && IterationEnabled == other.IterationEnabled && GetIterationCount() == other.GetIterationCount() && MaxChange2 == other.MaxChange2 && ReferenceStyle == other.ReferenceStyle;
        }

        internal int GetIterationCount()
        {
            return iterationCount;
        }

        internal void SetIterationCount(int count)
        {
            iterationCount = (ushort)count;
        }
    }
    #endregion
}
