/*
 * Measures text and images and builds shape outlines with GDI+ for a workbook view. It gets its
 * Graphics either from a 1×1 bitmap it creates in ApplyWorkbook or from a caller through
 * SetGraphics/InitializeFor, and Initialize takes that Graphics's DPI. Fonts are cached on each
 * CellFormat as a CachedFont and rebuilt when the scale factor changes. Text measurement funnels
 * into MeasureFormatted, which shares the cut-long-text fallback used for drawing. Every shape
 * factory wraps a GraphicsPath in a PathShape.
 */
using System;
using System.IO;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Drawing;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;

internal class GdiRenderer : ViewMetrics
{
  private System.Drawing.Graphics graphics;
  private Bitmap bitmap;
  /// <summary>
  /// These StringFormats are static and shared by every renderer; MeasureTrailingSpaces makes
  /// trailing blanks count toward measured width.
  /// </summary>
  internal static readonly StringFormat MeasureStringFormat = new StringFormat()
  {
    FormatFlags = StringFormatFlags.MeasureTrailingSpaces
  };
  /// <summary>
  /// NoWrap with NoClip keeps a measured string on one unclipped line, which GetMaxCharWidth relies
  /// on for single characters.
  /// </summary>
  internal static readonly StringFormat NoWrapStringFormat = new StringFormat()
  {
    FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap | StringFormatFlags.NoClip
  };
  internal static readonly StringFormat LineLimitStringFormat = new StringFormat()
  {
    FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.LineLimit
  };
  /// <summary>
  /// Shared by all instances: after one MeasureString failure on long text, every later long text
  /// is cut to 32000 characters before measuring.
  /// </summary>
  private static bool truncateLongText;

  internal System.Drawing.Graphics GetGraphics() => this.graphics;

  internal override void ApplyViewMode(DrawingTypes.ViewMode mode)
  {
    // Only Emf, Jpeg and Png are accepted; any other mode throws InvalidOperationException.
    switch (mode)
    {
      case DrawingTypes.ViewMode.Emf:
      case DrawingTypes.ViewMode.Jpeg:
      case DrawingTypes.ViewMode.Png:
        break;
      default:
        throw new InvalidOperationException("Unsupported image type: " + mode.ToString());
    }
  }

  internal override ShapeRenderer CreateLayout() => new MatrixTransform();

  internal override void Reset()
  {
    base.Reset();
    // Graphics is disposed here only when a bitmap was also held; without one, both fields are
    // left as they are.
    if (this.bitmap == null)
      return;
    this.bitmap.Dispose();
    this.bitmap = null;
    if (this.graphics == null)
      return;
    this.graphics.Dispose();
    this.graphics = null;
  }

  internal override int GetColorIndex(SpreadsheetGear.Color.KnownColor knownColor)
  {
    return SpreadsheetGear.Drawing.Color.GetDrawingColor(knownColor).ToArgb();
  }

  internal System.Drawing.Font GetFont(CellFormat format) => this.GetFontHolder(format).GetFont();

  internal CachedFont GetFontHolder(CellFormat format)
  {
    if (format.GetExtension() is FontHolderBase holder)
    {
      // The cache is reused only when it was built at the current scale factor and is exactly a
      // CachedFont. For example, a zoom change from 1.0 to 1.25 disposes the old font and stores
      // one at 1.25 times the point size.
      if (holder.GetValue() == this.ScaleFactor() && holder.GetType() == typeof (CachedFont))
        return holder as CachedFont;
      holder.Dispose();
    }
    CachedFont font = new CachedFont(this, format);
    format.SetExtension(font);
    return font;
  }

  internal override int MeasureWidth(ElementKind kind, CellFormat format)
  {
    // Starts from the scaled line height and adds 20 or 30 for the two listed kinds; all other
    // kinds get the height alone.
    int width = this.GetFontHolder(format).GetHeight();
    switch (kind)
    {
      case ElementKind.const_3:
        width += 20;
        break;
      case ElementKind.const_21:
        width += 30;
        break;
    }
    return width;
  }

  internal override PictureHandle CreatePictureHandle(SpreadsheetGear.Shapes.IPictureFormat pictureFormat)
  {
    System.Drawing.Image image = SpreadsheetGear.Drawing.Image.GetImage(pictureFormat);
    // A format without a readable image gives null rather than a handle.
    return image == null ? null : (PictureHandle) new ImageHolder(image);
  }

  internal override bool TryReadBounds(
    byte[] data,
    out float x,
    out float y,
    out float width,
    out float height,
    out float horizontalResolution,
    out float verticalResolution)
  {
    // Returns true whenever it returns; data that is not a readable metafile makes the Metafile
    // constructor throw instead.
    using (MemoryStream memoryStream = new MemoryStream(data))
    {
      using (System.Drawing.Imaging.Metafile metafile = new System.Drawing.Imaging.Metafile(memoryStream))
      {
        GraphicsUnit pageUnit = GraphicsUnit.Display;
        RectangleF bounds = metafile.GetBounds(ref pageUnit);
        x = bounds.X;
        y = bounds.Y;
        width = bounds.Width;
        height = bounds.Height;
        horizontalResolution = metafile.HorizontalResolution;
        verticalResolution = metafile.VerticalResolution;
      }
    }
    return true;
  }

  internal override DrawingSurface CreateCanvas() => this.CreatePathShape(new GraphicsPath());

  internal override DrawingSurface CreateAutoShape(SpreadsheetGear.Shapes.AutoShapeType shapeType)
  {
    return this.CreatePathShape(ShapeGeometry.CreateShapeOutline(shapeType));
  }

  internal override DrawingSurface CreateFilledAutoShape(
    SpreadsheetGear.Shapes.AutoShapeType shapeType,
    bool filled)
  {
    return this.CreatePathShape(ShapeGeometry.CreateArcPath(shapeType, filled));
  }

  internal override DrawingSurface CreateShape(SpreadsheetGear.Shapes.ShapeType shapeType)
  {
    return this.CreatePathShape(ShapeGeometry.CreateLinePath(shapeType));
  }

  internal override void GetPictureCrop(
    SpreadsheetGear.Shapes.IPictureFormat pictureFormat,
    out float width,
    out float height,
    out float horizontalResolution,
    out float verticalResolution)
  {
    // The picture format must yield an image, and the image is disposed once its size and
    // resolution are read.
    using (System.Drawing.Image image = SpreadsheetGear.Drawing.Image.GetImage(pictureFormat))
    {
      width = image.Width;
      height = image.Height;
      horizontalResolution = image.HorizontalResolution;
      verticalResolution = image.VerticalResolution;
    }
  }

  internal override byte[] ConvertImage(byte[] data)
  {
    // Re-encodes any image GDI+ can read as PNG bytes.
    using (System.Drawing.Image image = System.Drawing.Image.FromStream(new MemoryStream(data)))
    {
      ChunkStream2 output = new ChunkStream2();
      image.Save(output, ImageFormat.Png);
      return output.ToArray();
    }
  }

  internal override void ApplyPageSetup(SpreadsheetGear.IPageSetup pageSetup)
  {
    // The page setup must be a Worksheet2.PageSetup2. Orientation, paper and resolution come from
    // the default printer's settings.
    Worksheet2.PageSetup2 setup = pageSetup as Worksheet2.PageSetup2;
    using (PrintDocument printDocument = new PrintDocument())
    {
      PageSettings defaultPageSettings = printDocument.DefaultPageSettings;
      setup.SetOrientation(defaultPageSettings.Landscape ? SpreadsheetGear.PageOrientation.Landscape : SpreadsheetGear.PageOrientation.Portrait);
      // The cast carries the printer's PaperKind number over unchanged, so both enumerations must
      // share values.
      setup.PaperKind = (SpreadsheetGear.PaperSize) defaultPageSettings.PaperSize.Kind;
      PrinterResolution printerResolution = defaultPageSettings.PrinterResolution;
      setup.HorizontalDpi = (ushort) printerResolution.X;
      // VerticalDpi is written only when it differs from the horizontal value; e.g. 600×600 sets
      // only HorizontalDpi, and 600×1200 sets both.
      if (printerResolution.X == printerResolution.Y)
        return;
      setup.VerticalDpi = (ushort) printerResolution.Y;
    }
  }

  internal double GetMaxCharWidth(string text, int count, System.Drawing.Font font)
  {
    double maxWidth = 0.0;
    // count must not exceed text.Length. Each character is measured alone, and the widest is
    // scaled by 1.5; widths 7, 9 and 8 give 13.5.
    for (int charIndex = 0; charIndex < count; ++charIndex)
    {
      DoublePoint size = this.MeasureFormatted(text[charIndex].ToString(), font, 0.0, GdiRenderer.NoWrapStringFormat);
      maxWidth = Math.Max(maxWidth, (double) size.X() * 1.5);
    }
    return maxWidth;
  }

  internal override void ApplyWorkbook(Workbook2 workbook, bool flag, int value)
  {
    // A 1×1 bitmap supplies a Graphics for measuring without a window or printer, and its DPI
    // becomes the view's DPI.
    this.bitmap = new Bitmap(1, 1);
    System.Drawing.Graphics bitmapGraphics = System.Drawing.Graphics.FromImage(this.bitmap);
    this.SetGraphics(workbook, bitmapGraphics, flag, value);
  }

  internal void SetGraphics(Workbook2 workbook, System.Drawing.Graphics graphics, bool flag, int value)
  {
    this.graphics = graphics;
    // Anti-aliased text is set before Initialize, so measurements are taken with the same hint
    // that drawing uses.
    this.graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
    this.Initialize(workbook, flag, value, graphics.DpiX, graphics.DpiY);
  }

  internal void InitializeFor(Worksheet2 worksheet, System.Drawing.Graphics graphics, bool flag, int value)
  {
    this.SetGraphics(worksheet.parentWorkbook, graphics, flag, value);
    // The viewport is updated only after the metrics are initialized from the new Graphics.
    worksheet.UpdateViewport(this);
  }

  internal override void RenderChart(IChart chart)
  {
    new ChartRendererFactory(chart).Render(this);
  }

  internal override void MeasureText(ElementKind kind, string text, CellFormat format, out double width, out double height)
  {
    DoublePoint size = this.MeasureString2(text, this.GetFont(format));
    width = (double) size.X();
    height = (double) size.Y();
  }

  internal override void MeasureWrappedText(
    ElementKind kind,
    string text,
    CellFormat format,
    double maxWidth,
    out double width,
    out double height)
  {
    DoublePoint size = this.MeasureStringWrapped(text, this.GetFont(format), maxWidth);
    width = (double) size.X();
    height = (double) size.Y();
  }

  /// <summary>
  /// Stacked text is summed segment by segment. For a 10-character buffer with runs at 3 and 7, the
  /// segments are [0,3), [3,7) and [7,10), measured with format.Font(), runs[0].Font() and
  /// runs[1].Font(). An empty buffer skips the loop and returns an empty size.
  /// </summary>
  internal override DoublePoint MeasureRuns(
    ElementKind kind,
    CharBuffer.TextRun[] runs,
    ref CharBuffer buffer,
    CellFormat2 format,
    double maxWidth)
  {
    DoublePoint size = DoublePoint.Empty;
    CellFormat cellFormat = format.Font();
    int rotation = format.TextRotation();
    int runIndex = 0;
    int start = 0;
    int end = buffer.Length();
    while (start < end)
    {
      // A segment runs up to the next run's start, or to the end of the text after the last run.
      int length = Math.Min((runIndex < runs.Length ? runs[runIndex].Position() : end) - start, end - start);
      string segment = buffer.ToString(start, length);
      double segmentWidth;
      double segmentHeight;
      // Rotation 255 means stacked text: widths take the maximum and heights add up; otherwise
      // the runs are laid out as the drawing lays them out, each in its own font.
      if (rotation == byte.MaxValue)
      {
        this.MeasureLabel(kind, segment, cellFormat, out segmentWidth, out segmentHeight);
        if (segmentWidth > size.X())
          size.X(segmentWidth);
        size.Y(size.Y() + segmentHeight);
      }
      else
      {
        // CellTextRenderer draws through this renderer's shared Graphics, so the text hint is
        // saved here and restored after layout.
        TextRenderingHint hint = this.graphics.TextRenderingHint;
        using (GraphicsContext context = new GraphicsContext())
        {
          context.Initialize(this.graphics, this, false, false, false);
          ShapeElement element = new ShapeElement();
          element.LoadRuns(ref buffer, runs, cellFormat);
          int lines;
          size = new CellTextRenderer(context).LayRuns(element, FloatRectangle.Empty, (float) maxWidth, null, out lines);
        }
        this.graphics.TextRenderingHint = hint;
        // The layout covers the whole text, so no segment is left.
        length = end - start;
      }
      start += length;
      if (runIndex < runs.Length)
        cellFormat = runs[runIndex].Font();
      ++runIndex;
    }
    // Rotation is applied once, to the total size, after all segments are measured.
    this.RotateIfValid(rotation, ref size);
    return size;
  }

  internal override void DrawShape(ShapeElement shape)
  {
  }

  internal override void MeasureLabel(
    ElementKind kind,
    string text,
    CellFormat format,
    out double width,
    out double height)
  {
    int length = text.Length;
    System.Drawing.Font font = this.GetFont(format);
    width = this.GetMaxCharWidth(text, length, font);
    // Stacked labels use one line per character: four characters in a font whose line height is 15
    // give a height of 60.
    height = (double) font.GetHeight(this.GetGraphics()) * length;
  }

  internal DoublePoint MeasureString2(string text, System.Drawing.Font font)
  {
    // A width of 0 sets no wrapping limit.
    return this.MeasureStringWrapped(text, font, 0.0);
  }

  internal DoublePoint MeasureStringWrapped(string text, System.Drawing.Font font, double maxWidth)
  {
    return this.MeasureFormatted(text, font, maxWidth, GdiRenderer.MeasureStringFormat);
  }

  internal DoublePoint MeasureFormatted(
    string text,
    System.Drawing.Font font,
    double maxWidth,
    StringFormat format)
  {
    DoublePoint size;
    // Follows the same fallback as BrushFill.DrawTextInRect, but with its own static flag. Text is
    // cut to 32000 characters after one failure, and a failure on cut text escapes.
    while (true)
    {
      try
      {
        if (!GdiRenderer.truncateLongText || text.Length <= 32000)
        {
          // The wrap width is truncated to an int, so 120.9 wraps at 120.
          size = ShapeGeometry.FromSizeF(this.GetGraphics().MeasureString(text, font, (int) maxWidth, format));
          break;
        }
      }
      catch
      {
        if (GdiRenderer.truncateLongText)
          throw;
      }
      text = text.Substring(0, 32000);
      GdiRenderer.truncateLongText = true;
    }
    return size;
  }

  internal DoublePoint MeasureStringInBox(
    string text,
    System.Drawing.Font font,
    double width,
    double height,
    StringFormat format,
    out int charactersFitted,
    out int linesFilled)
  {
    // A zero width or height means no limit, as GDI+ reads it; libgdiplus fits one character
    // into a zero width and no line into a zero height.
    SizeF layoutArea = new SizeF(width > 0.0 ? (float) width : float.MaxValue, height > 0.0 ? (float) height : float.MaxValue);
    return ShapeGeometry.FromSizeF(this.GetGraphics().MeasureString(text, font, layoutArea, format, out charactersFitted, out linesFilled));
  }

  internal override bool IsSupported() => true;

  internal override void DrawFrame(
    DrawingSurface surface,
    IntRectangle bounds,
    float angle,
    bool flipX,
    bool flipY)
  {
    // Transforms the surface's path in place to fit the bounds, angle and flips; nothing is drawn
    // here.
    GraphicsPath path = ShapeGeometry.GetPath(surface);
    System.Drawing.Rectangle rectangle = ShapeGeometry.ToRectangle(bounds);
    ShapeGeometry.ApplyTransform(path, rectangle, angle, flipX, flipY);
  }

  private DrawingSurface CreatePathShape(GraphicsPath path) => new PathShape(path);
}
