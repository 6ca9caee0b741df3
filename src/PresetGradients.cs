/*
 * Holds a fixed catalog of multi-stop gradients and converts between a PresetGradientType and its
 * stop list in both directions. BuildPresetStops looks a table up by the enum's integer value and
 * can return a mirrored copy spread over both halves of the 0 to 1 range, optionally reversed;
 * GetPresetStops is its plain lookup. FindPresetType goes the other way, scanning tables in index
 * order for one equal to a given list and answering Mixed when none matches.
 */
using SpreadsheetGear.Shapes;
using System;
using System.Collections.Generic;

internal static class PresetGradients
{
    /// <summary>
    /// The literal position goes through GradientPosition.FromFloat and back with ToFloat, so the
    /// stored float is the round-tripped value, the same form FindPresetType compares in; the int
    /// goes straight to the ColorValue constructor.
    /// </summary>
    private static FillFormat2.GradientStop CreateStop(PropertyBag.GradientPosition position, int rgb) => new FillFormat2.GradientStop(PropertyBag.GradientPosition.ToFloat(position), new ColorValue(rgb));

    /// <summary>
    /// Every table runs in strictly ascending position from 0 to 1 with no literal position
    /// repeated. This one has eight stops alternating between two colors, ending on the second.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops0 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 8541696),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.13f), 16754688),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.28f), 8541696),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.43f), 16754688),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.58f), 8541696),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.72f), 16754688),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.87f), 8541696),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 16754688)
      };
    /// <summary>
    /// Six stops; the first and last share a color, as do the stops at 0.18 and 0.82.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops1 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 13421823),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.18f), 10079487),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.36f), 10053375),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.61f), 13408767),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.82f), 10079487),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 13421823)
      };
    /// <summary>
    /// Nine stops reusing colors: the one at 0 returns at 0.18 and 0.79, the one at 0.16 returns at
    /// 0.76, and 0.53 and 0.66 share one, giving a flat band between them.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops2 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 16777215),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.16f), 2039583),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.18f), 16777215),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.42f), 6513507),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.53f), 13619151),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.66f), 13619151),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.76f), 2039583),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.79f), 16777215),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 8355711)
      };
    /// <summary>
    /// Positions 0, 0.13, 0.21, 0.63, 0.67, 0.69, 0.82 and 1, shared with presetStops5 and
    /// presetStops10; 0.13 and 0.21 share a color, so that span is flat.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops3 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 13355979),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.13f), 6250335),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.21f), 6250335),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.63f), 16777215),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.67f), 11711154),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.69f), 2697513),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.82f), 7829367),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 15395562)
      };
    /// <summary>
    /// Four stops, each with its own color.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops4 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 6201087),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.4f), 8766207),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.7f), 12900075),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 16772090)
      };
    /// <summary>
    /// Same positions as presetStops3; the color at 0.13 holds through 0.21 and returns at the last
    /// stop.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops5 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 16555979),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.13f), 16298057),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.21f), 16298057),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.63f), 16705522),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.67f), 16339616),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.69f), 12912713),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.82f), 11812485),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 16298057)
      };
    /// <summary>
    /// Five stops, the last two close together at 0.9 and 1.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops6 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 130),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.3f), 6684815),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.65f), 12189798),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.9f), 16711680),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 16744960)
      };
    private static readonly FillFormat2.GradientStop[] presetStops7 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 16773632),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.45f), 16742912),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.7f), 16712448),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 5048328)
      };
    /// <summary>
    /// Four stops; 0.53 and 0.83 share a color, so the span between them is flat.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops8 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 8685764),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.53f), 13950719),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.83f), 13950719),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 9874324)
      };
    /// <summary>
    /// Six stops from three colors: the ends share one, 0.12 and 0.45 a second, 0.3 and 0.77 a
    /// third.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops9 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 15129772),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.12f), 15128458),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.3f), 13085772),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.45f), 15128458),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.77f), 13085772),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 15129772)
      };
    /// <summary>
    /// Same positions as presetStops3; one color fills 0.13, 0.21 and 0.67, and the color at 0
    /// repeats at 0.63.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops10 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 16508078),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.13f), 12423722),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.21f), 12423722),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.63f), 16508078),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.67f), 12423722),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.69f), 8609303),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.82f), 10651977),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 16442295)
      };
    /// <summary>
    /// Ten stops, the longest table, so a mirror with all positions distinct yields 19 entries; the
    /// color at 0.08 repeats at 0.21.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops11 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 14478325),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.08f), 8628163),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.13f), 7770041),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.21f), 8628163),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.52f), 16777215),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.56f), 10249571),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.58f), 8400941),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.71f), 12603982),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.94f), 15456980),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 5580316)
      };
    private static readonly FillFormat2.GradientStop[] presetStops12 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 0),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.2f), 64),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.5f), 4194368),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.75f), 9371712),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.9f), 15889152),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 16760576)
      };
    private static readonly FillFormat2.GradientStop[] presetStops13 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 14070172),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.3f), 13934188),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.7f), 10900776),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 6696978)
      };
    /// <summary>
    /// Three stops at 0, 0.5 and 1, the shortest table; it is traced through the mirror path in
    /// BuildPresetStops.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops14 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 14543823),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.5f), 10270830),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 1403667)
      };
    private static readonly FillFormat2.GradientStop[] presetStops15 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 0),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.4f), 660108),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.7f), 1580231),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.88f), 7341524),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 9190801)
      };
    /// <summary>
    /// Four stops, the inner two at the quarter points.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops16 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 251048),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.25f), 2217696),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.75f), 34790),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 23743)
      };
    private static readonly FillFormat2.GradientStop[] presetStops17 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 16773073),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.65f), 15789013),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 13747103)
      };
    private static readonly FillFormat2.GradientStop[] presetStops18 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 3381759),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.16f), 52428),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.47f), 10066431),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.6f), 3041170),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.71f), 3355596),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.81f), 1143039),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 26265)
      };
    /// <summary>
    /// Seven stops whose first and last colors are the same.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops19 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 10879915),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.21f), 530939),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.35f), 1740104),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.52f), 16776960),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.73f), 15613719),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.88f), 15210342),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 10879915)
      };
    /// <summary>
    /// Five stops evenly spaced at quarter steps.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops20 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 16724889),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.25f), 16737843),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.5f), 16776960),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.75f), 108431),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 3368703)
      };
    /// <summary>
    /// Same eight positions and two-color alternation as presetStops0, with a different pair of
    /// colors.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops21 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 130),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.13f), 18431),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.28f), 130),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.43f), 18431),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.58f), 130),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.72f), 18431),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.87f), 130),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 18431)
      };
    /// <summary>
    /// Six stops from three colors: one at 0 only, one at 0.07, 0.47 and 1, one at 0.32 and 0.85.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops22 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 16777215),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.07f), 15132390),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.32f), 8225942),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.47f), 15132390),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.85f), 8225942),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 15132390)
      };
    /// <summary>
    /// Same positions as presetStops1; the color at 0.18 repeats at the last stop.
    /// </summary>
    private static readonly FillFormat2.GradientStop[] presetStops23 = new FillFormat2.GradientStop[]
      {
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.0f), 16509639),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.18f), 16705522),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.36f), 16435069),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.61f), 16492925),
        CreateStop(PropertyBag.GradientPosition.FromFloat(0.82f), 16503964),
        CreateStop(PropertyBag.GradientPosition.FromFloat(1f), 16705522)
      };
    /// <summary>
    /// The array index is the PresetGradientType value in both directions: BuildPresetStops indexes
    /// by (int)presetType and FindPresetType casts the matching index back, so reordering entries
    /// remaps the enum. It holds 24 tables, indices 0 to 23.
    /// </summary>
    private static readonly FillFormat2.GradientStop[][] allPresetStops = new FillFormat2.GradientStop[][]
      {
        PresetGradients.presetStops0,
        PresetGradients.presetStops1,
        PresetGradients.presetStops2,
        PresetGradients.presetStops3,
        PresetGradients.presetStops4,
        PresetGradients.presetStops5,
        PresetGradients.presetStops6,
        PresetGradients.presetStops7,
        PresetGradients.presetStops8,
        PresetGradients.presetStops9,
        PresetGradients.presetStops10,
        PresetGradients.presetStops11,
        PresetGradients.presetStops12,
        PresetGradients.presetStops13,
        PresetGradients.presetStops14,
        PresetGradients.presetStops15,
        PresetGradients.presetStops16,
        PresetGradients.presetStops17,
        PresetGradients.presetStops18,
        PresetGradients.presetStops19,
        PresetGradients.presetStops20,
        PresetGradients.presetStops21,
        PresetGradients.presetStops22,
        PresetGradients.presetStops23
      };

    /// <summary>
    /// A type whose integer value falls outside 0 to 23 throws ArgumentException. Without mirror,
    /// reverse has no effect and the shared static table itself is returned, not a copy, so writes
    /// to it change every later result; with mirror a new array is built on each call.
    /// </summary>
    internal static FillFormat2.GradientStop[] BuildPresetStops(PresetGradientType presetType, bool reverse, bool mirror)
    {
        FillFormat2.GradientStop[] stops;
        if ((int) presetType >= 0 && (int) presetType < PresetGradients.allPresetStops.Length)
        {
            stops = PresetGradients.allPresetStops[(int) presetType];
            if (mirror)
            {
                // Counts runs of equal adjacent positions, which matches how many stops the copy
                // loop keeps, since it drops a stop whose position equals the last one kept.
                int distinctCount = 1;
                for (int index = 1; index < stops.Length; ++index)
                {
                    if (stops[index].Position != stops[index - 1].Position)
                        ++distinctCount;
                }
                // Each distinct stop appears in both halves except the one landing on 0.5, which
                // is shared: 3 distinct stops give 5 entries.
                int length = distinctCount * 2 - 1;
                FillFormat2.GradientStop[] gradientStopArray = new FillFormat2.GradientStop[length];
                // Holds the last stop copied; starting at null makes the first stop always copied.
                FillFormat2.GradientStop gradientStop = null;
                int source = 0;
                int target = 0;
                for (; source < stops.Length; ++source)
                {
                    FillFormat2.GradientStop stop = stops[source];
                    if (gradientStop == null || stop.Position != gradientStop.Position)
                    {
                        // Positions are halved into 0 to 0.5; with reverse, 1 - p is halved, so
                        // the table's first stop lands at 0.5 and its last at 0.
                        gradientStopArray[target++] = new FillFormat2.GradientStop((reverse ? 1f - stop.Position : stop.Position) / 2f, stop.Color);
                        gradientStop = stop;
                    }
                }
                // Fills the second half by reflecting the first half about 0.5, so a stop at 0.2
                // gains a twin at 0.8. The first-half entry at 0.5 (the last, or the first when
                // reversed) is skipped, so it is not duplicated when the halves meet there.
                for (int index = distinctCount; index < length; ++index)
                {
                    // With reverse the 0.5 entry sits at index 0 rather than at the end of the
                    // first half, so the source shifts by one.
                    FillFormat2.GradientStop stop = gradientStopArray[index - distinctCount + (reverse ? 1 : 0)];
                    gradientStopArray[index] = new FillFormat2.GradientStop(1f - stop.Position, stop.Color);
                }
                // Entries stay in the order written, not sorted: presetStops14 (A at 0, B at 0.5,
                // C at 1) gives A 0, B 0.25, C 0.5, A 1, B 0.75, and reversed A 0.5, B 0.25, C 0,
                // B 0.75, C 1.
                return gradientStopArray;
            }
        }
        else
            throw new ArgumentException();
        return stops;
    }

    /// <summary>
    /// Same shared table and same ArgumentException as BuildPresetStops without mirror.
    /// </summary>
    internal static FillFormat2.GradientStop[] GetPresetStops(PresetGradientType presetType) => PresetGradients.BuildPresetStops(presetType, false, false);

    /// <summary>
    /// The first table, in index order, that ArrayUtil.ListsEqualBy reports equal under the pair
    /// test below is returned as its PresetGradientType; a list matching none gives Mixed rather
    /// than an exception.
    /// </summary>
    internal static PresetGradientType FindPresetType(IList<FillFormat2.GradientStop> stops)
    {
        for (int index = 0; index < PresetGradients.allPresetStops.Length; ++index)
        {
            if (ArrayUtil.ListsEqualBy<FillFormat2.GradientStop>(PresetGradients.allPresetStops[index], stops, (first, second) =>
            {
                // Both positions go through FromFloat before AreEqual, so floats converting to
                // equal GradientPositions count as the same; the ColorValues must then be Equal.
                if (PropertyBag.GradientPosition.AreEqual(PropertyBag.GradientPosition.FromFloat(first.Position), PropertyBag.GradientPosition.FromFloat(second.Position)))
                    return first.Color.Equals(second.Color);
                return false;
            }))
                return (PresetGradientType) index;
        }
        return PresetGradientType.Mixed;
    }
}
