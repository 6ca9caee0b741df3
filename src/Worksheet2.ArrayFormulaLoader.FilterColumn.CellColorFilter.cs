using System;
using SpreadsheetGear;

internal partial class Worksheet2
{
    internal partial class ArrayFormulaLoader
    {
        internal partial class FilterColumn
        {
            /// <summary>
            /// Keeps the rows whose cell has the fill colour or font colour of a differential
            /// format, or no fill, or an automatic font colour.
            /// </summary>
            internal partial class CellColorFilter
            {
                /// <summary>
                /// The differential format whose fill background holds the colour.
                /// </summary>
                private ItemIota cellFormat;

                /// <summary>
                /// CellColor, FontColor, NoFill or AutomaticFontColor.
                /// </summary>
                private AutoFilterOperator autoFilterOperator;

                internal CellColorFilter(FilterColumn owner)
                    : base(owner)
                {
                }

                /// <summary>
                /// A filter on the colour, kept as a solid fill of a new differential format.
                /// NoFill keeps a fill without pattern and AutomaticFontColor an automatic colour.
                /// </summary>
                internal CellColorFilter(FilterColumn owner, AutoFilterOperator filterOperator, Color color)
                    : base(owner)
                {
                    ItemIota.DxfCollection dxfs = owner.parentFilter.worksheet.parentWorkbook.GetBordersState();
                    ItemIota format = dxfs.Take();
                    Fill2 fill = format.GetOrCreateFillObject();
                    fill.SetPatternFlag(true);
                    switch (filterOperator)
                    {
                        case AutoFilterOperator.NoFill:
                            fill.SetPattern(Pattern.None);
                            break;
                        case AutoFilterOperator.AutomaticFontColor:
                            fill.SetPattern(Pattern.Solid);
                            fill.SetBackground(ColorValue2.Automatic);
                            break;
                        default:
                            fill.SetPattern(Pattern.Solid);
                            fill.SetBackground(ColorValue2.FromColor(color));
                            fill.SetBackgroundFlag(true);
                            break;
                    }
                    this.cellFormat = dxfs.Swap(format);
                    this.cellFormat.method_17();
                    this.autoFilterOperator = filterOperator;
                }

                internal override bool UsesFutureRecord()
                {
                    return true;
                }
            }
        }
    }
}
