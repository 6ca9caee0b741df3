/// <summary>
/// Wraps one color binding as SpreadsheetGear's IColorFormat and the internal IShapeColor. Each
/// property read becomes a GetColor call, and each write becomes a read-modify-write through
/// ColorValue.ColorBuilder. Colors are resolved against the workbook's theme state whenever a
/// concrete RGB or palette index is needed. The IColorFormat members first call PrepareEdit, which
/// checks that the workbook is still open; GetSource and SetSource skip that check.
/// </summary>
internal class ShapeColorFormat : IShapeColor, SpreadsheetGear.Shapes.IColorFormat
{
    // MARK: Readonly Fields
    private readonly Workbook2 workbook;

    /// <summary>
    /// Holds the color being read and written; FillFormat passes a ColorBinding here.
    /// </summary>
    private readonly IShapeLineFormat colorBinding;

    // MARK: Private Methods
    private void EditColor(RefAction<ColorValue.ColorBuilder> edit)
    {
        // The builder starts from the current color, so an edit keeps the settings it does not
        // touch. It is passed by ref so an edit may replace it outright. The result is written
        // back only after the edit returns, so an edit that throws stores nothing.
        var value2 = ColorValue.ColorBuilder.From(colorBinding.GetColor());
        edit(ref value2);
        colorBinding.SetColor(value2.Build());
    }

    // MARK: Internal Methods
    internal ShapeColorFormat(Workbook2 workbook, IShapeLineFormat colorBinding)
    {
        this.workbook = workbook;
        this.colorBinding = colorBinding;
    }

    internal void PrepareEdit()
    {
        workbook.EnsureNotClosed();
    }

    // IShapeColor
    public ColorValue GetSource()
    {
        return colorBinding.GetColor();
    }

    // IShapeColor
    public void SetSource(ColorValue source)
    {
        EditColor((ref ColorValue.ColorBuilder builder) =>
        {
            // Replaces the whole builder, so nothing of the previous color remains.
            builder = ColorValue.ColorBuilder.From(source);
        });
    }

    // MARK: IColorFormat Implementation
    SpreadsheetGear.Color SpreadsheetGear.Shapes.IColorFormat.RGB
    {
        get
        {
            {
                PrepareEdit();
                // Resolving with the theme state turns scheme-based colors into a concrete color.
                return colorBinding.GetColor().Resolve(workbook.GetThemeState());
            }
        }
        set
        {
            PrepareEdit();
            EditColor((ref ColorValue.ColorBuilder builder) =>
            {
                builder.SetRgb(value);
            });
        }
    }

    bool SpreadsheetGear.Shapes.IColorFormat.RGBDefined
    {
        get
        {
            {
                PrepareEdit();
                // RGBDefined and SchemeColorDefined both report the binding's AllShareColor
                // result.
                return colorBinding.AllShareColor();
            }
        }
    }

    int SpreadsheetGear.Shapes.IColorFormat.SchemeColor
    {
        get
        {
            {
                PrepareEdit();
                // Returns the index of the palette color closest to the resolved color.
                return workbook
                    .FindClosestColorIndex(colorBinding.GetColor().Resolve(workbook.GetThemeState()));
            }
        }
        set
        {
            PrepareEdit();
            EditColor((ref ColorValue.ColorBuilder builder) =>
            {
                // 65 sets the system Window color and 64 sets WindowText. Values 0 to 63 take the
                // workbook palette color, and anything else throws IndexOutOfRangeException.
                switch (value)
                {
                    case 65:
                        builder.SetRgb(SpreadsheetGear.SystemColors.Window);
                        break;
                    case 64:
                        builder.SetRgb(SpreadsheetGear.SystemColors.WindowText);
                        break;
                    default:
                        if (value >= 0 && value <= 65)
                        {
                            builder.SetRgb(workbook.GetPaletteColor(value));
                            break;
                        }

                        throw new System.IndexOutOfRangeException("Invalid SchemeColor.");
                }
            });
        }
    }

    bool SpreadsheetGear.Shapes.IColorFormat.SchemeColorDefined
    {
        get
        {
            {
                PrepareEdit();
                return colorBinding.AllShareColor();
            }
        }
    }

    SpreadsheetGear.Themes.ColorSchemeIndex SpreadsheetGear.Shapes.IColorFormat.ThemeColor
    {
        get
        {
            PrepareEdit();
            var value2 = colorBinding.GetColor();
            switch (value2.GetSourceType())
            {
                case ColorValue.ColorSourceType.Scheme:
                    // Only scheme-sourced colors report an index; all other sources report None.
                    return value2.GetSchemeIndex();
                default:
                    return SpreadsheetGear.Themes.ColorSchemeIndex.None;
            }
        }
        set
        {
            PrepareEdit();
            EditColor((ref ColorValue.ColorBuilder builder) =>
            {
                builder.SetScheme(value);
            });
        }
    }

    public double TintAndShade
    {
        get
        {
            {
                PrepareEdit();
                return colorBinding.GetColor().GetTintAndShade();
            }
        }
        set
        {
            PrepareEdit();
            // NaN fails the >= test and is rejected along with values outside -1..1; both ends are
            // accepted.
            if (!(value >= -1) || value > 1)
            {
                throw new System.ArgumentOutOfRangeException(
                    "TintAndShade must be between -1.0 and 1.0.");
            }

            EditColor((ref ColorValue.ColorBuilder builder) =>
            {
                builder.SetTintAndShade(value);
            });
        }
    }
}
