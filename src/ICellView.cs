/// <summary>
/// A cell view that can report chart state and supply an interaction tool.
/// </summary>
internal interface ICellView
{
    bool Chart();
    void ChartInfo();
    /// <summary>
    /// Returns true when a tool is available; force asks for one even if the current tool would
    /// otherwise stay.
    /// </summary>
    bool TryGetTool(out InteractionTool tool, InteractionTool current, bool force);
    bool IsActive();
    void SetTargets(Targets targets);
}
