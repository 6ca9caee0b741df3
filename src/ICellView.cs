/// <summary>
/// A cell view that can report chart state and supply an interaction tool.
/// </summary>
internal interface ICellView
{
    bool Chart();
    void ChartInfo();
    /// <summary>
    /// Returns true when the resolution ends here, with or without a tool; selecting asks for the
    /// selection tool of a chart element.
    /// </summary>
    bool TryResolveTool(out InteractionTool tool, InteractionTool parentTool, bool selecting);
    /// <summary>
    /// Selects the shape of the chart being edited.
    /// </summary>
    bool SelectChartShape();
    void Invalidate(Targets targets);
}
