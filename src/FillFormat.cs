/*
 * Exposes the fill of one or more worksheet shape items through SpreadsheetGear's IFillFormat and
 * an internal IShapeFillFormat, working on the FillFormat2 each item returns from
 * GetFill(alternateFill). Most getters read only the first item's fill, while setters apply the
 * change to every fill through ForEachFill. The *Defined and Mixed-returning members check that
 * all fills agree with the first. Gradient calls decode a GradientStyle into path kind, preset
 * position, angle, reversal and a two-color flag, then write gradient stops to each fill.
 */
using System;
using System.Collections.Generic;

internal class FillFormat : IShapeFillFormat, SpreadsheetGear.Shapes.IFillFormat
{
    // MARK: Static Methods
    private static void DecodeGradientStyle(
        SpreadsheetGear.Shapes.GradientStyle gradientStyle,
        out FillFormat2.PathKind pathKind,
        out FillFormat2.PresetPosition position,
        out float degree,
        out bool reversed,
        out bool isTwoColor)
    {
        // Splits a GradientStyle bit value into the arguments SetGradient needs. ApplyGradient and
        // PresetGradient both use it, so they read styles the same way. The style is reinterpreted
        // as ShadeFlags2 and tested against its masks.
        var flags = (FillFormat2.ShadeFlags2)gradientStyle;
        var defaultDegree = false;
        // Mixed and Ascending give a Rect path with angle 0. Every other pattern, including
        // Diagonal45 and Vertical, which reach default, gives a Linear path whose angle is chosen
        // below.
        switch (flags & FillFormat2.ShadeFlags2.AllMask)
        {
            case FillFormat2.ShadeFlags2.Mixed:
            case FillFormat2.ShadeFlags2.Ascending:
                pathKind = FillFormat2.PathKind.Rect;

                break;
            case FillFormat2.ShadeFlags2.Diagonal135:
            case FillFormat2.ShadeFlags2.Horizontal:
            default:
                pathKind = FillFormat2.PathKind.Linear;
                defaultDegree = true;

                break;
        }

        // A negative value skips all bit decoding: position Default, angle 0, not reversed and
        // one-color, while pathKind keeps what the switch above chose.
        if ((int)flags < 0)
        {
            position = FillFormat2.PresetPosition.Default;
            degree = 0f;
            reversed = false;
            isTwoColor = false;
        }
        else
        {
            // Position is the flag bits under mask 0xE0, cast straight to PresetPosition.
            position = (FillFormat2.PresetPosition)((int)flags & 0xE0);
            isTwoColor = (flags & FillFormat2.ShadeFlags2.Bit512) != 0;
            reversed = (flags & FillFormat2.ShadeFlags2.Reversed) != 0;
            if (defaultDegree)
            {
                switch (flags & FillFormat2.ShadeFlags2.AllMask)
                {
                    case FillFormat2.ShadeFlags2.Diagonal135:
                        degree = 135f;

                        break;
                    case FillFormat2.ShadeFlags2.Diagonal45:
                        degree = 45f;

                        break;
                    case FillFormat2.ShadeFlags2.Vertical:
                        degree = 90f;

                        break;
                    default:
                        degree = 0;

                        break;
                }

                // One-color reversal turns the linear angle half round, so Diagonal45 reversed
                // gives 45 + 180 = 225. Two-color styles swap stop colors in ApplyGradient
                // instead, and Rect paths keep angle 0.
                if (reversed && !isTwoColor)
                {
                    degree += 180F;
                }
            }
            else
            {
                degree = 0;
            }
        }
    }

    // MARK: Readonly Fields
    private readonly IWorksheetItems items;

    /// <summary>
    /// Forwarded to every GetFill and PropertyBag.GradientStopOps call, so reads and writes all
    /// target the same fill of each item.
    /// </summary>
    private readonly bool alternateFill;

    // MARK: Private Methods
    private void ApplyGradient(
        SpreadsheetGear.Shapes.GradientStyle gradientStyle,
        Getter<FillFormat2, ColorValue>
            firstColor,
        Getter<FillFormat2, ColorValue>
            secondColor)
    {
        // Shared by TwoColorGradient and OneColorGradient: the style is decoded once, then every
        // fill's gradient is rewritten. The two color getters run per fill, so each fill's own
        // colors are used.
        DecodeGradientStyle(
            gradientStyle,
            out var pathKind,
            out var position,
            out var degree,
            out var reversed,
            out var isTwoColor);

        // Two-color styles build a symmetric three-stop gradient: first color at 0 and 1 and
        // second at 0.5, or the other way round when reversed. Here reversal swaps colors rather
        // than changing the angle.
        if (isTwoColor)
        {
            ForEachFill(
                (FillFormat2 fill) =>
                {
                    var color = firstColor(fill);
                    var color2 = secondColor(fill);
                    fill.SetGradient(
                        pathKind,
                        position,
                        degree,
                        new[]
                        {
                            new FillFormat2.GradientStop(
                                0,
                                reversed ? color2 : color),
                            new FillFormat2.GradientStop(
                                0.5f,
                                reversed ? color : color2),
                            new FillFormat2.GradientStop(
                                1f,
                                reversed ? color2 : color)
                        });
                });
        }
        else
        {
            // Otherwise the gradient has two stops, first color at 0 and second at 1. Any reversal
            // is already folded into degree.
            ForEachFill(
                (FillFormat2 fill) =>
                {
                    fill.SetGradient(
                        pathKind,
                        position,
                        degree,
                        new[]
                        {
                            new FillFormat2.GradientStop(0, firstColor(fill)),
                            new FillFormat2.GradientStop(1, secondColor(fill))
                        });
                });
        }
    }

    /// <summary>
    /// Reads only the first item's fill, so getters that use it ignore the other items. It relies
    /// on items holding at least one entry.
    /// </summary>
    private FillFormat2 FirstFill()
    {
        return items[0].GetFill(alternateFill);
    }

    /// <summary>
    /// AllFillsMatch and ForEachFill pass alternateFill along, so they see the same fills FirstFill
    /// reads. AllItemsMatch tests whole items, which GetFillType needs.
    /// </summary>
    private bool AllItemsMatch(Predicate<PropertyBag.GradientStopOps> match)
    {
        return PropertyBag.GradientStopOps.All(items, match);
    }

    private bool AllFillsMatch(Predicate<FillFormat2> match)
    {
        return PropertyBag.GradientStopOps.AllFills(items, alternateFill, match);
    }

    private void ForEachFill(Action<FillFormat2> action)
    {
        PropertyBag.GradientStopOps.ForEachFill(items, alternateFill, action);
    }

    /// <summary>
    /// Refreshes the item set. Most members call this first so they act on current items.
    /// </summary>
    internal void Validate()
    {
        items.Refresh();
    }

    internal FillFormat(IWorksheetItems items, bool alternateFill)
    {
        this.items = items;
        this.alternateFill = alternateFill;
    }

    // IShapeFillFormat
    [System.Runtime.CompilerServices.SpecialName]
    public double GetDegree()
    {
        Validate();
        return FirstFill().Angle;
    }

    // IShapeFillFormat
    [System.Runtime.CompilerServices.SpecialName]
    public void SetDegree(double degree)
    {
        Validate();
        ForEachFill(
            (FillFormat2 fill) =>
            {
                // The angle is stored as a float, so the double is narrowed.
                fill.Angle = (float)degree;
            });
    }

    // IShapeFillFormat
    [System.Runtime.CompilerServices.SpecialName]
    public bool HasGradientStops()
    {
        // Delegates to GradientStopCollection and, unlike most members, does not call Validate
        // first.
        return GradientStopCollection.IsModifiable(items, alternateFill);
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool IsRotateWithShape()
    {
        Validate();
        return FirstFill().Scaled;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal Insets GetRotationData()
    {
        Validate();
        return FirstFill().TileRect;
    }

    private void EnsureGradientStops()
    {
        // Throws when GradientStopCollection reports the stops as not modifiable. GradientStops
        // calls it before handing out a collection.
        GradientStopCollection.ThrowIfNotModifiable(items, alternateFill);
    }

    public SpreadsheetGear.Shapes.GradientColorType GradientColorType
    {
        get
        {
            Validate();
            var first = FirstFill();
            // Returns the shared color type only when the first fill's type is definite and every
            // fill matches it; otherwise the result is Mixed.
            if (first.ColorType != SpreadsheetGear.Shapes.GradientColorType.Mixed
                && AllFillsMatch(val => val.ColorType == first.ColorType))
            {
                return first.ColorType;
            }

            return SpreadsheetGear.Shapes.GradientColorType.Mixed;
        }
    }

    public double GradientDegree
    {
        get
        {
            Validate();
            var first = FirstFill();
            // Only a one-color first fill has a degree; any other color type raises
            // InvalidOperationException.
            if (first.ColorType != SpreadsheetGear.Shapes.GradientColorType.OneColor)
            {
                throw new InvalidOperationException();
            }

            // Reverses OneColorGradient's mapping: a tint/shade t in -1..1 becomes (t + 1) / 2 in
            // 0..1. For example, t = 0.2 gives 0.6 and t = -1 gives 0.
            return (first.LastColor().GetTintAndShade() + 1) / 2;
        }
    }

    public bool GradientDegreeDefined
    {
        get
        {
            Validate();
            // Needs every fill to be one-color and the back color binding to report RGBDefined.
            return GradientColorType == SpreadsheetGear.Shapes.GradientColorType.OneColor
                && BackColor.RGBDefined;
        }
    }

    public SpreadsheetGear.Shapes.IGradientStops GradientStops
    {
        get
        {
            Validate();
            EnsureGradientStops();
            // Each read builds a new collection bound to the same items and fill flag.
            return new GradientStopCollection(items, alternateFill);
        }
    }

    public SpreadsheetGear.Shapes.GradientStyle GradientStyle
    {
        get
        {
            Validate();
            var first = FirstFill();
            // Reports Mixed when the first fill's flags are Unknown or any fill's flags differ.
            if (first.ShadeFlags() != FillFormat2.ShadeFlags2.Unknown
                && AllFillsMatch(val => val.ShadeFlags() == first.ShadeFlags()))
            {
                var flags = first.ShadeFlags();
                // When Bit16 is set, the flags pass through ArrayUtil.SignExtend with 28 before
                // being cast. Otherwise the raw flags are returned as the style.
                if ((flags & FillFormat2.ShadeFlags2.Bit16) != 0)
                {
                    return (SpreadsheetGear.Shapes.GradientStyle)ArrayUtil.SignExtend((int)flags, 28);
                }

                return (SpreadsheetGear.Shapes.GradientStyle)flags;
            }

            return SpreadsheetGear.Shapes.GradientStyle.Mixed;
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal FillFormat2.FlipMode GetColorModel()
    {
        Validate();
        return FirstFill().Flip;
    }

    // IShapeFillFormat
    [System.Runtime.CompilerServices.SpecialName]
    public FillFormat2.PathKind GetOrientation()
    {
        Validate();
        return FirstFill().PathType();
    }

    // IShapeFillFormat
    [System.Runtime.CompilerServices.SpecialName]
    public void SetOrientation(FillFormat2.PathKind pathKind)
    {
        Validate();
        ForEachFill(
            (FillFormat2 fill) =>
            {
                fill.PathType(pathKind);
            });
    }

    // IShapeFillFormat
    [System.Runtime.CompilerServices.SpecialName]
    public bool HasSameGradient()
    {
        Validate();
        var src = FirstFill();
        // Compares the path kind, position and angle of every fill with the first, but not stop
        // colors. The result is false unless the stops are modifiable and every fill is a
        // gradient.
        return HasGradientStops()
            && src.FillType == FillFormat2.FillKind.Gradient
            && AllFillsMatch(val =>
            {
                return val.FillType
                    == FillFormat2.FillKind.Gradient
                    && val.PathType() == src.PathType()
                    && val.Position == src.Position
                    && val.Angle == src.Angle;
            });
    }

    // IShapeFillFormat
    [System.Runtime.CompilerServices.SpecialName]
    public FillFormat2.PresetPosition GetShadeType()
    {
        Validate();
        return FirstFill().Position;
    }

    // IShapeFillFormat
    [System.Runtime.CompilerServices.SpecialName]
    public void SetShadeType(FillFormat2.PresetPosition position)
    {
        Validate();
        ForEachFill(
            (FillFormat2 fill) =>
            {
                fill.Position = position;
            });
    }

    // IFillFormat Interface Implementation
    public SpreadsheetGear.Shapes.IColorFormat BackColor
    {
        get
        {
            Validate();
            // Each read builds a new ShapeColorFormat. The last ColorBinding argument is true here
            // and false in ForeColor, which is the only difference between the two.
            return new ShapeColorFormat(
                items.Workbook,
                new ColorBinding(items, alternateFill, true));
        }
    }

    public SpreadsheetGear.Shapes.IColorFormat ForeColor
    {
        get
        {
            Validate();
            return new ShapeColorFormat(
                items.Workbook,
                new ColorBinding(items, alternateFill, false));
        }
    }

    public double Transparency
    {
        get
        {
            Validate();
            return FirstFill().PrimaryAlpha;
        }
        set
        {
            Validate();
            // Written as !(value >= 0) so that NaN is rejected along with values outside 0..1;
            // both ends are allowed.
            if (!(value >= 0) || value > 1)
            {
                throw new System.ArgumentOutOfRangeException(
                    "Transparency must be from 0.0 to 1.0.");
            }

            ForEachFill(
                (FillFormat2 fill) =>
                {
                    fill.PrimaryAlpha = value;
                });
        }
    }

    public bool TransparencyDefined
    {
        get
        {
            Validate();
            var transparency = FirstFill().PrimaryAlpha;
            // True only when every fill's PrimaryAlpha exactly equals the first fill's.
            return AllFillsMatch(val => val.PrimaryAlpha == transparency);
        }
    }

    private SpreadsheetGear.Shapes.FillType GetFillType(
        PropertyBag.GradientStopOps item)
    {
        // Items for which IsFillFromFile is true take their type from property Id0180. Other items
        // use their fill kind. Unlisted values in both switches fall back to Solid, as does
        // NoFill.
        if (item.IsFillFromFile())
        {
            switch ((DrawingTypes.XlsGradientType)item.Get(
                PropertyBag.LinePropertyId.Id0180)
                            .GetInt())
            {
                default:
                    return SpreadsheetGear.Shapes.FillType.Solid;
                case DrawingTypes.XlsGradientType.Solid:
                    return SpreadsheetGear.Shapes.FillType.Solid;
                case DrawingTypes.XlsGradientType.Pattern:
                    return SpreadsheetGear.Shapes.FillType.Patterned;
                case DrawingTypes.XlsGradientType.Texture:
                    return SpreadsheetGear.Shapes.FillType.Textured;
                case DrawingTypes.XlsGradientType.Picture:
                    return SpreadsheetGear.Shapes.FillType.Picture;
                case DrawingTypes.XlsGradientType.Shade:
                case DrawingTypes.XlsGradientType.ShadeCenter:
                case DrawingTypes.XlsGradientType.ShadeShape:
                case DrawingTypes.XlsGradientType.ShadeScale:
                case DrawingTypes.XlsGradientType.ShadeTitle:
                    return SpreadsheetGear.Shapes.FillType.Gradient;
            }
        }

        // Group fills and unlisted kinds report Solid here.
        switch (item.GetFill(alternateFill).FillType)
        {
            case FillFormat2.FillKind.NoFill:
                return SpreadsheetGear.Shapes.FillType.Solid;
            case FillFormat2.FillKind.Picture:
                return SpreadsheetGear.Shapes.FillType.Picture;
            case FillFormat2.FillKind.Gradient:
                return SpreadsheetGear.Shapes.FillType.Gradient;
            default:
            case FillFormat2.FillKind.Group:
                return SpreadsheetGear.Shapes.FillType.Solid;
            case FillFormat2.FillKind.Pattern:
                return SpreadsheetGear.Shapes.FillType.Patterned;
            case FillFormat2.FillKind.Solid:
                return SpreadsheetGear.Shapes.FillType.Solid;
        }
    }

    public SpreadsheetGear.Shapes.FillType Type
    {
        get
        {
            Validate();
            // Reads items[0] through GetFillType rather than FirstFill, because file-based items
            // take their type from the property bag.
            return GetFillType(items[0]);
        }
    }

    public bool TypeDefined
    {
        get
        {
            Validate();
            var fillType = GetFillType(items[0]);
            // Compares items by their mapped FillType, so file-based and fill-based items are
            // judged alike.
            return AllItemsMatch(val => GetFillType(val) == fillType);
        }
    }

    public void TwoColorGradient(SpreadsheetGear.Shapes.GradientStyle gradientStyle)
    {
        Validate();
        // Each fill's current first and last colors become the two gradient colors.
        ApplyGradient(gradientStyle, val => val.FirstColor(), val => val.LastColor());
    }

    public bool Visible
    {
        get
        {
            Validate();
            return FirstFill().HasFill;
        }
        set
        {
            Validate();
            ForEachFill(
                (FillFormat2 fill) =>
                {
                    fill.HasFill = value;
                });
        }
    }

    public bool VisibleDefined
    {
        get
        {
            Validate();
            var visible = FirstFill().HasFill;
            return AllFillsMatch(val => val.HasFill == visible);
        }
    }

    public void OneColorGradient(
        SpreadsheetGear.Shapes.GradientStyle gradientStyle,
        double degree)
    {
        Validate();
        ApplyGradient(
            gradientStyle,
            val => val.FirstColor(),
            val =>
            {
                // The second color is the first color with tint/shade set to degree * 2 - 1, so
                // degree 0, 0.5 and 1 give -1, 0 and 1. GradientDegree reverses this.
                var val2 = ColorValue.ColorBuilder.From(val.FirstColor());
                val2.SetTintAndShade(degree * 2 - 1);
                return val2.Build();
            });
    }

    // MARK: Interface Implementation
    public void PresetGradient(
        SpreadsheetGear.Shapes.GradientStyle gradientStyle,
        SpreadsheetGear.Shapes.PresetGradientType presetGradientType)
    {
        Validate();
        DecodeGradientStyle(
            gradientStyle,
            out var pathKind,
            out var position,
            out var degree,
            out var reversed,
            out var isTwoColor);

        // The stops are built once from the preset, reversal and two-color flag, and the same
        // object goes to every fill. The preset's colors are used, not each fill's own.
        var stops = PresetGradients.BuildPresetStops(
            presetGradientType,
            reversed,
            isTwoColor);
        ForEachFill(src =>
        {
            src.SetGradient(pathKind, position, degree, stops);
        });
    }

    public SpreadsheetGear.Shapes.PresetGradientType PresetGradientType
    {
        get
        {
            Validate();
            var val = FirstFill().PresetType;
            // Mixed on the first fill, or any disagreement between fills, gives Mixed.
            if (val == SpreadsheetGear.Shapes.PresetGradientType.Mixed
                || !AllFillsMatch(val2 => val2.PresetType == val))
            {
                return SpreadsheetGear.Shapes.PresetGradientType.Mixed;
            }

            return val;
        }
    }

    public void Solid()
    {
        Validate();
        ForEachFill(
            (FillFormat2 fill) =>
            {
                fill.SetSolidFill();
            });
    }

    // IShapeFillFormat
    public void ApplyGradientStops(
        FillFormat2.PathKind pathKind,
        FillFormat2.PresetPosition position,
        double degree,
        IEnumerable<FillFormat2.GradientStop> stops)
    {
        Validate();
        // The caller's stops are copied into a new list for each fill, so the sequence is
        // enumerated once per fill and must yield the same stops each time.
        ForEachFill(src =>
        {
            src.SetGradient(
                pathKind,
                position,
                (float)degree,
                new List<FillFormat2.GradientStop>(stops));
        });
    }

    // IShapeFillFormat
    public void ResetGradient()
    {
        Validate();
        ForEachFill(
            (FillFormat2 fill) =>
            {
                // Only ToGradientFill runs; no path, angle or stops are passed.
                fill.ToGradientFill();
            });
    }

    // IShapeFillFormat
    public void ApplyPreset(
        SpreadsheetGear.Shapes.PresetGradientType presetGradientType)
    {
        Validate();
        // Unlike PresetGradient, this replaces only the stops; each fill's path, position and
        // angle stay as they are.
        var stops = PresetGradients.GetPresetStops(presetGradientType);
        ForEachFill(src =>
        {
            src.SetGradientStops(stops);
        });
    }
}
