/*
 * Supplies a label object for a given shape through GetLabel.
 */
using SpreadsheetGear.Shapes;

internal interface IShapeLabelProvider
{
    object GetLabel(IShape shape);
}
