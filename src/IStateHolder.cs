/// <summary>
/// The source of a brush: a gradient source is cached with its brush and copies its current
/// settings into it.
/// </summary>
internal interface IStateHolder
{
    bool IsGradient();
    BorderStyle2 CreateBrush();
    void CopySettings(BorderStyle2 target);
}
