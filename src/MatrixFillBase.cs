/*
 * Base for fills whose GDI+ brush is placed by a matrix taken from a shared render state.
 * ApplyTransform builds that matrix from the bounds, insets, rotation and radial mirroring, hands
 * it to the subclass through SetMatrix and runs the callback. EndTransform runs afterwards even if
 * something throws. The nested GradientFill turns sorted gradient stops into either a Blend
 * between two colors or a ColorBlend, and leaves creating the actual brush to subclasses.
 */
using SpreadsheetGear;
using SpreadsheetGear.Drawing;
using System.Drawing;
using System.Drawing.Drawing2D;

internal abstract class MatrixFillBase : ShapeRendererBase
{
  /// <summary>
  /// One Matrix is reused for every call: it is reset before it is built and passed to SetMatrix as
  /// the same instance each time.
  /// </summary>
  private readonly Matrix matrix;
  private RenderState2 renderState;

  protected MatrixFillBase(RenderState2 renderState)
  {
    this.renderState = renderState;
    this.matrix = new Matrix();
  }

  protected abstract Matrix GetMatrix();

  protected abstract void SetMatrix(Matrix matrix);

  internal override SpreadsheetGear.Color GetColor() => Colors.Empty;

  protected virtual FloatRectangle AdjustBounds(FloatRectangle bounds) => bounds;

  protected abstract void EndTransform();

  protected void Apply(RectangleF bounds, ReaderCallback callback)
  {
    this.ApplyTransform(ShapeGeometry.FromRectangleF(bounds), callback);
  }

  protected void ApplyTransform(FloatRectangle bounds, ReaderCallback callback)
  {
    try
    {
      // A disabled state or a zero-width or zero-height area skips the matrix, but the callback
      // and EndTransform still run.
      if (this.renderState.IsEnabled && (double) bounds.GetWidth() != 0.0 && (double) bounds.GetHeight() != 0.0)
      {
        float angle = this.renderState.Angle;
        Insets insets = this.renderState.Geometry;
        // Append order applies each step after the previous one, so the mirror comes first and the
        // rotation last.
        MatrixOrder order = MatrixOrder.Append;
        this.matrix.Reset();
        // The mirror acts about x = 0, which becomes the fill's center after the steps below, so
        // the fill flips around its own middle.
        if (this.renderState.IsRadial)
          this.matrix.Scale(-1f, 1f, order);
        FloatRectangle insetBounds = ColorPalette.ApplyInsets(bounds, insets);
        FloatRectangle adjustedBounds = this.AdjustBounds(insetBounds);
        FloatRectangle rotatedBounds = ColorPalette.GetRotatedBounds(adjustedBounds, angle, out FloatPoint center);
        PointF rotationCenter = ShapeGeometry.ToPointF(center);
        // Brush space runs from -0.5 to 0.5. The shift and scale map it onto the rotated bounds:
        // with left 10 and width 100, x = -0.5 lands on 10 and x = 0.5 on 110.
        this.matrix.Translate(0.5f, 0.5f, order);
        this.matrix.Scale(rotatedBounds.GetWidth(), rotatedBounds.GetHeight(), order);
        this.matrix.Translate(rotatedBounds.GetLeft(), rotatedBounds.GetTop(), order);
        this.matrix.RotateAt(angle, rotationCenter, order);
        this.SetMatrix(this.matrix);
      }
      callback.Invoke();
    }
    finally
    {
      // EndTransform pairs with SetMatrix and runs even when the callback throws.
      this.EndTransform();
    }
  }

  internal abstract class GradientFill : global::GradientFill
  {
    internal GradientFill(
      SpreadsheetGear.Shapes.IFillFormat fillFormat,
      BrushMode mode,
      ShapeReference.ReferenceState reference)
      : base(fillFormat, mode, reference, false)
    {
    }

    internal override bool IsGradient() => true;

    internal override BorderStyle2 CreateBrush()
    {
      // At least one stop is needed. A stop is added at 0 or at 1 when the sorted stops do not
      // reach that end, and it repeats the nearest color.
      GradientStop[] stops = this.SortedGradientStops;
      int length = stops.Length;
      bool needsStart = (double) stops[0].Position != 0.0;
      bool needsEnd = (double) stops[length - 1].Position != 1.0;
      if (needsStart)
        ++length;
      if (needsEnd)
        ++length;
      WrapMode wrapMode;
      switch (this.Kind)
      {
        case FillFormat2.FlipMode.FlipX:
          wrapMode = WrapMode.TileFlipX;
          break;
        case FillFormat2.FlipMode.FlipY:
          wrapMode = WrapMode.TileFlipY;
          break;
        case FillFormat2.FlipMode.FlipXY:
          wrapMode = WrapMode.TileFlipXY;
          break;
        default:
          wrapMode = WrapMode.Tile;
          break;
      }
      // The two-color Blend path is taken only without padding and with either two stops or three
      // stops whose first and last colors match. The blend then runs from stops[0] out to stops[1]
      // and back to the outer color.
      if (length == stops.Length && (length == 2 || length == 3 && stops[0].Color == stops[2].Color))
      {
        Blend blend;
        // With two unpadded stops the second sits at 1, so that case always gets fadeInBlend.
        float midpoint = stops[1].Position;
        // The middle position is compared with 1, 0.5 and 0, matching the 0..1 positions used
        // elsewhere; any other value uses the custom branch.
        if ((double) midpoint == 1.0)
          blend = GradientFill.fadeInBlend;
        else if ((double) midpoint == 0.5)
          blend = GradientFill.peakBlend;
        else if ((double) midpoint == 0.0)
        {
          blend = GradientFill.fadeOutBlend;
        }
        else
        {
          // A custom peak is built from 63 positions: the first half rises evenly from 0 to the
          // midpoint and the second half evenly from the midpoint to 1. With midpoint 0.3, index
          // 31 is written twice, both times as 0.3, and index 61 is about 0.9774.
          float[] blendPositions = new float[63];
          for (int index = 0; index < 32 /*0x20*/; ++index)
          {
            blendPositions[index] = index / 31f * midpoint;
            blendPositions[62 - index] = 1f - index / 31f * (1f - midpoint);
          }
          blend = new Blend(63)
          {
            Factors = GradientFill.customFactors,
            Positions = blendPositions
          };
        }
        return this.CreateBlendFill(SpreadsheetGear.Drawing.Color.GetDrawingColor(stops[0].Color), SpreadsheetGear.Drawing.Color.GetDrawingColor(stops[1].Color), blend, wrapMode);
      }
      // Padded example: red at 0.2 and blue at 0.8 become four entries, red, red, blue and blue at
      // positions 0, 0.2, 0.8 and 1.
      System.Drawing.Color[] colors = new System.Drawing.Color[length];
      float[] positions = new float[length];
      int offset = 0;
      if (needsStart)
      {
        colors[0] = SpreadsheetGear.Drawing.Color.GetDrawingColor(stops[0].Color);
        positions[0] = 0.0f;
        ++offset;
      }
      for (int index = 0; index < stops.Length; ++index)
      {
        colors[offset + index] = SpreadsheetGear.Drawing.Color.GetDrawingColor(stops[index].Color);
        positions[offset + index] = stops[index].Position;
      }
      if (needsEnd)
      {
        colors[length - 1] = SpreadsheetGear.Drawing.Color.GetDrawingColor(stops[stops.Length - 1].Color);
        positions[length - 1] = 1f;
      }
      ColorBlend colorBlend = new ColorBlend(length)
      {
        Colors = colors,
        Positions = positions
      };
      return this.CreateColorBlendFill(colorBlend, wrapMode);
    }

    /// <summary>
    /// The target must be a MatrixFillBase, otherwise the cast throws InvalidCastException. It
    /// receives this fill's settings as the state its next ApplyTransform reads.
    /// </summary>
    internal override void CopySettings(BorderStyle2 target)
    {
      ((MatrixFillBase) target).renderState = this.Settings;
    }

    protected abstract ShapeRendererBase CreateColorBlendFill(ColorBlend blend, WrapMode wrapMode);

    protected abstract ShapeRendererBase CreateBlendFill(
      System.Drawing.Color startColor,
      System.Drawing.Color endColor,
      Blend blend,
      WrapMode wrapMode);

    /// <summary>
    /// These factors fall from 1 to 0 over 32 steps; fadeInFactors holds the same values in reverse
    /// order.
    /// </summary>
    private static readonly float[] fadeOutFactors = new float[32 /*0x20*/]
    {
      1f,
      0.99607843f,
      0.99215686f,
      0.9843137f,
      0.9764706f,
      0.96862745f,
      0.95686275f,
      0.94509804f,
      0.92941177f,
      0.9098039f,
      0.8901961f,
      0.8666667f,
      0.8392157f,
      0.8117647f,
      0.78039217f,
      0.74509805f,
      0.7137255f,
      0.6745098f,
      0.63529414f,
      0.5921569f,
      0.5529412f,
      0.50980395f,
      0.46666667f,
      0.42352942f,
      0.38039216f,
      0.3372549f,
      0.29411766f,
      0.2509804f,
      0.21176471f,
      0.16862746f,
      0.11372549f,
      0f
    };
    /// <summary>
    /// 32 positions evenly spaced by 1/31 from 0 to 1.
    /// </summary>
    private static readonly float[] evenPositions = new float[32 /*0x20*/]
    {
      0f,
      0.032258064f,
      0.06451613f,
      0.09677419f,
      0.12903225f,
      0.16129032f,
      0.19354838f,
      0.22580644f,
      0.2580645f,
      0.29032257f,
      0.32258064f,
      0.3548387f,
      0.38709676f,
      0.41935483f,
      0.4516129f,
      0.48387095f,
      0.516129f,
      0.5483871f,
      0.58064514f,
      0.61290324f,
      0.6451613f,
      0.67741936f,
      0.7096774f,
      0.7419355f,
      0.7741935f,
      0.8064516f,
      0.83870965f,
      0.87096775f,
      0.9032258f,
      0.9354839f,
      0.9677419f,
      1f
    };
    /// <summary>
    /// These factors rise to 1 at index 31 and fall back symmetrically over 63 entries; the custom
    /// blend reuses them with its own positions.
    /// </summary>
    private static readonly float[] peakFactors = new float[63 /*0x3F*/]
    {
      0.0f,
      0.11372549f,
      0.16862746f,
      0.21176471f,
      0.2509804f,
      0.29411766f,
      0.3372549f,
      0.38039216f,
      0.42352942f,
      0.46666667f,
      0.50980395f,
      0.5529412f,
      0.5921569f,
      0.63529414f,
      0.6745098f,
      0.7137255f,
      0.74509805f,
      0.78039217f,
      0.8117647f,
      0.8392157f,
      0.8666667f,
      0.8901961f,
      0.9098039f,
      0.92941177f,
      0.94509804f,
      0.95686275f,
      0.96862745f,
      0.9764706f,
      0.9843137f,
      0.99215686f,
      0.99607843f,
      1f,
      0.99607843f,
      0.99215686f,
      0.9843137f,
      0.9764706f,
      0.96862745f,
      0.95686275f,
      0.94509804f,
      0.92941177f,
      0.9098039f,
      0.8901961f,
      0.8666667f,
      0.8392157f,
      0.8117647f,
      0.78039217f,
      0.74509805f,
      0.7137255f,
      0.6745098f,
      0.63529414f,
      0.5921569f,
      0.5529412f,
      0.50980395f,
      0.46666667f,
      0.42352942f,
      0.38039216f,
      0.3372549f,
      0.29411766f,
      0.2509804f,
      0.21176471f,
      0.16862746f,
      0.11372549f,
      0f
    };
    /// <summary>
    /// 63 positions evenly spaced by 1/62, with 0.5 at index 31 under the peak factor.
    /// </summary>
    private static readonly float[] peakPositions = new float[63 /*0x3F*/]
    {
      0.0f,
      0.016129032f,
      0.032258064f,
      0.048387095f,
      0.06451613f,
      0.08064516f,
      0.09677419f,
      0.11290322f,
      0.12903225f,
      0.14516129f,
      0.16129032f,
      0.17741935f,
      0.19354838f,
      0.20967741f,
      0.22580644f,
      0.24193548f,
      0.2580645f,
      0.27419356f,
      0.29032257f,
      0.30645162f,
      0.32258064f,
      0.33870968f,
      0.3548387f,
      0.37096775f,
      0.38709676f,
      0.4032258f,
      0.41935483f,
      0.43548387f,
      0.4516129f,
      0.46774194f,
      0.48387095f,
      0.5f,
      0.516129f,
      0.5322581f,
      0.5483871f,
      0.5645161f,
      0.58064514f,
      0.5967742f,
      0.61290324f,
      0.62903225f,
      0.6451613f,
      0.66129035f,
      0.67741936f,
      0.6935484f,
      0.7096774f,
      0.7258065f,
      0.7419355f,
      0.7580645f,
      0.7741935f,
      0.7903226f,
      0.8064516f,
      0.82258064f,
      0.83870965f,
      0.8548387f,
      0.87096775f,
      0.88709676f,
      0.9032258f,
      0.91935486f,
      0.9354839f,
      0.9516129f,
      0.9677419f,
      0.983871f,
      1f
    };
    private static readonly float[] fadeInFactors = new float[32 /*0x20*/]
    {
      0.0f,
      0.11372549f,
      0.16862746f,
      0.21176471f,
      0.2509804f,
      0.29411766f,
      0.3372549f,
      0.38039216f,
      0.42352942f,
      0.46666667f,
      0.50980395f,
      0.5529412f,
      0.5921569f,
      0.63529414f,
      0.6745098f,
      0.7137255f,
      0.74509805f,
      0.78039217f,
      0.8117647f,
      0.8392157f,
      0.8666667f,
      0.8901961f,
      0.9098039f,
      0.92941177f,
      0.94509804f,
      0.95686275f,
      0.96862745f,
      0.9764706f,
      0.9843137f,
      0.99215686f,
      0.99607843f,
      1f
    };
    private static readonly float[] fadeInPositions = GradientFill.evenPositions;
    private static readonly float[] customFactors = GradientFill.peakFactors;
    private static readonly Blend fadeOutBlend = new Blend(32 /*0x20*/)
    {
      Factors = GradientFill.fadeOutFactors,
      Positions = GradientFill.evenPositions
    };
    private static readonly Blend peakBlend = new Blend(32 /*0x20*/)
    {
      Factors = GradientFill.peakFactors,
      Positions = GradientFill.peakPositions
    };
    private static readonly Blend fadeInBlend = new Blend(32 /*0x20*/)
    {
      Factors = GradientFill.fadeInFactors,
      Positions = GradientFill.fadeInPositions
    };
  }
}
