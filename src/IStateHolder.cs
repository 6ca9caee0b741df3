/// <summary>
/// Holds anchoring state for a shape.
/// </summary>
internal interface IStateHolder
{
    bool AreAnchoredCellsInvalid();
    BorderStyle2 GetAnchorHelper();
    void SetAnchorHelper(BorderStyle2 AnchorHelper);
}
