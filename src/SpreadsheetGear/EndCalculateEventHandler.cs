namespace SpreadsheetGear
{
    /// <summary>
    /// Signature that handlers of IWorkbookSet.EndCalculate must match.
    /// </summary>
    public delegate void EndCalculateEventHandler(object sender, EndCalculateEventArgs e);
}
