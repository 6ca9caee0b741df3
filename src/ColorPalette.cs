/*
 * Converts spreadsheet and shape formatting into drawing values, and supplies the geometry used
 * when content is rotated or inset. Fonts, fills, lines, interiors, dash styles and fill patterns
 * become colors, style flags, dash arrays or pattern kinds. Fixed defaults are used when a color
 * index is -1 or a fill or line is hidden or transparent. FitRotatedBounds hands an
 * AngleSearchState to MathHelper.Minimize, whose callbacks run RotateDimensions and keep the
 * largest-area size in a shared RotationResult that FitRotatedBounds then re-centers. Four
 * scanners step over runs of rows or columns until one has a positive pixel size.
 */
using System;

using SpreadsheetGear.Shapes;
using SpreadsheetGear;

internal class ColorPalette {
    internal const int QuadrantOne = 1;

    internal const int SearchIterations = 10;

    internal const int QuadrantTwo = 2;

    internal const int QuadrantFour = 4;

    internal const int QuadrantSix = 6;

    /// <summary>
    /// Returns a box for bounds turned by angle degrees about its center, and hands that center
    /// back through center. Quadrant indices -4 and -2 swap width and height about the same center.
    /// Indices -1 and -3, and any index outside -4 to 4, return bounds as is. Indices 1 to 4 give a
    /// square. Example of a swap: bounds (0, 0, 4, 2) has center (2, 1) and becomes (1, -1, 2, 4).
    /// </summary>
    internal static FloatRectangle GetRotatedBounds(FloatRectangle bounds, float angle, out FloatPoint center)
    {
        center = ColorPalette.GetCenter(bounds);
        angle = AngleMath.ToRadians(angle);
        // The quadrant is taken from the normalized angle, while the corner rotation below uses
        // the un-normalized radian value.
        int quadrant = AngleMath.GetQuadrantIndex(AngleMath.NormalizeAngle(angle));
        switch (quadrant)
        {
            case -4:
            case -2:
                {
                    float width = bounds.GetHeight();
                    float height = bounds.GetWidth();
                    return new FloatRectangle(center.GetX() - width / 2f, center.GetY() - height / 2f, width, height);
                }
            case -3:
                break;
            case -1:
                return bounds;
            default:
                // For quadrants 1 and 3 the top-left half-diagonal is rotated by the negated
                // angle. The larger of its absolute x and y becomes half the side of a square
                // centered on center.
                if (quadrant == 1 || quadrant == 3)
                {
                    FloatPoint corner = new FloatPoint(-bounds.GetWidth() / 2f, -bounds.GetHeight() / 2f);
                    AngleMath.PolarVector polar = new AngleMath.PolarVector(corner);
                    polar.Angle(polar.Angle() - angle);
                    corner = polar.Vector();
                    float extent = Math.Max(Math.Abs(corner.GetX()), Math.Abs(corner.GetY()));
                    return new FloatRectangle(center.GetX() - extent, center.GetY() - extent, extent * 2f, extent * 2f);
                }
                // Quadrants 2 and 4 do the same with the top-right half-diagonal (width / 2,
                // -height / 2).
                if (quadrant == 2 || quadrant == 4)
                {
                    FloatPoint corner = new FloatPoint(bounds.GetWidth() / 2f, -bounds.GetHeight() / 2f);
                    AngleMath.PolarVector polar = new AngleMath.PolarVector(corner);
                    polar.Angle(polar.Angle() - angle);
                    corner = polar.Vector();
                    float extent = Math.Max(Math.Abs(corner.GetX()), Math.Abs(corner.GetY()));
                    return new FloatRectangle(center.GetX() - extent, center.GetY() - extent, extent * 2f, extent * 2f);
                }
                break;
        }
        return bounds;
    }

    /// <summary>
    /// min is tested first, so when min exceeds max, a value below min returns min and any other
    /// value returns max. Example: ClampInt(0, 5, 3) returns 3, and ClampInt(0, -2, 3) returns 0.
    /// </summary>
    internal static int ClampInt(int min, int value, int max)
    {
        if (value < min)
        {
            return min;
        }
        if (value <= max)
        {
            return value;
        }
        return max;
    }

    /// <summary>
    /// Uses the same order of tests as ClampInt. A NaN value fails both comparisons and so returns
    /// max.
    /// </summary>
    internal static double ClampDouble(double min, double value, double max)
    {
        if (value < min)
        {
            return min;
        }
        if (value <= max)
        {
            return value;
        }
        return max;
    }

    /// <summary>
    /// Walks forward from start toward end, treating each run reported by TryFindNextRowRunForward
    /// as one step. It stops at the first run whose first index has a positive
    /// GetColumnWidthPixels, and returns that index and its pixel size. A run whose first index has
    /// zero size is skipped whole by restarting just after its last index. When no further run is
    /// reported, it returns false with size 0 and index set to the start of the last attempt.
    /// </summary>
    internal static bool FindNextMatchForward(ViewMetrics metrics, Worksheet2 sheet, int start, int end, out int index, out int size)
    {
        while (true)
        {
            int first = start;
            int last = start;
            if (!sheet.TryFindNextRowRunForward(start, end, ref first, ref last))
            {
                break;
            }
            size = sheet.GetColumnWidthPixels(metrics, first);
            if (size > 0)
            {
                index = first;
                return true;
            }
            // A multi-entry run is widened to its full extent from rowHeights so the next step
            // jumps past it. size is overwritten here but never returned from this path.
            if (first != last)
            {
                sheet.rowHeights.GetRangeAt(first, out first, out last, out size);
            }
            start = last + 1;
        }
        index = start;
        size = 0;
        return false;
    }

    /// <summary>
    /// Backward mirror of FindNextMatchForward. Each run from TryFindNextRowRun is tested at its
    /// last index, and a multi-entry run is widened from rowHeights around that index. The next
    /// attempt then starts just before the run's first index.
    /// </summary>
    internal static bool FindPrevMatchBackward(ViewMetrics metrics, Worksheet2 sheet, int start, int end, out int index, out int size)
    {
        while (true)
        {
            int first = start;
            int last = start;
            if (!sheet.TryFindNextRowRun(start, end, ref first, ref last))
            {
                break;
            }
            size = sheet.GetColumnWidthPixels(metrics, last);
            if (size > 0)
            {
                index = last;
                return true;
            }
            if (first != last)
            {
                sheet.rowHeights.GetRangeAt(last, out first, out last, out size);
            }
            start = first - 1;
        }
        index = start;
        size = 0;
        return false;
    }

    /// <summary>
    /// Row counterpart of FindNextMatchForward, testing row heights and skipping runs taken from
    /// columnWidths.
    /// </summary>
    internal static bool FindNextNonEmptyForward(ViewMetrics metrics, Worksheet2 sheet, int start, int end, out int index, out int size)
    {
        while (true)
        {
            int first = start;
            int last = start;
            if (!sheet.TryFindNextColumnRun(start, end, ref first, ref last))
            {
                break;
            }
            size = sheet.GetRowHeightPixels(metrics, first);
            if (size > 0)
            {
                index = first;
                return true;
            }
            if (first != last)
            {
                sheet.columnWidths.GetRangeAt(first, out first, out last, out size);
            }
            start = last + 1;
        }
        index = start;
        size = 0;
        return false;
    }

    /// <summary>
    /// Row counterpart of FindPrevMatchBackward. Runs come from TryFindPreviousRowRun, and each
    /// run's last index is tested with GetRowHeightPixels. Zero-height runs are widened from
    /// columnWidths before stepping to first - 1.
    /// </summary>
    internal static bool FindPrevNonEmptyBackward(ViewMetrics metrics, Worksheet2 sheet, int start, int end, out int index, out int size)
    {
        while (true)
        {
            int first = start;
            int last = start;
            if (!sheet.TryFindPreviousRowRun(start, end, ref first, ref last))
            {
                break;
            }
            size = sheet.GetRowHeightPixels(metrics, last);
            if (size > 0)
            {
                index = last;
                return true;
            }
            if (first != last)
            {
                sheet.columnWidths.GetRangeAt(last, out first, out last, out size);
            }
            start = first - 1;
        }
        index = start;
        size = 0;
        return false;
    }

    /// <summary>
    /// Returns the length of a line at angle degrees, ignoring sign. The line is scaled so its x
    /// reaches width when its horizontal projection is the larger one, or its y reaches height
    /// otherwise. Example: at 30 degrees with width 10 and height 4, the projections are 8.66 and
    /// 5, so x = 10, y = 5 * 10 / 8.66 ≈ 5.77, and the result is about 11.55.
    /// </summary>
    internal static double GetRotatedLength(float angle, double width, double height)
    {
        angle = Math.Abs(angle);
        double x;
        double y;
        // At exactly 45 degrees the two projections are equal in exact arithmetic, so both legs
        // take the shorter side. Width 10 and height 4 give x = y = 4 and a result of about 5.66.
        if (angle == 45f)
        {
            x = (y = Math.Min(width, height));
        }
        else
        {
            double radians = (double)angle * 3.1415926535897931 / 180.0;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);
            double longest = Math.Max(width, height);
            double projectedX = longest * cos;
            double projectedY = longest * sin;
            // A zero width and zero height leave both projections at 0, so this test fails and 0 /
            // 0 makes the result NaN.
            if (projectedX > projectedY)
            {
                x = width;
                double scaleX = width / projectedX;
                y = projectedY * scaleX;
            }
            else
            {
                y = height;
                double scaleY = height / projectedY;
                x = projectedX * scaleY;
            }
        }
        return Math.Sqrt(MathHelper.Power(x, 2.0) + MathHelper.Power(y, 2.0));
    }

    /// <summary>
    /// Passes the size through FitRotatedBounds on a throwaway rectangle and returns only the
    /// fitted width and height. Values pass through float, so precision beyond float is lost.
    /// </summary>
    internal static void GetRotatedSize(float angle, ref double width, ref double height)
    {
        FloatRectangle rect = FloatRectangle.Empty;
        rect.SetWidth((float)width);
        rect.SetHeight((float)height);
        ColorPalette.FitRotatedBounds(angle, ref rect);
        width = (double)rect.GetWidth();
        height = (double)rect.GetHeight();
    }

    /// <summary>
    /// Replaces bounds with the largest-area size seen for the rotation, centered on the original
    /// box, using the absolute angle. At exactly 90 degrees width and height are swapped. Otherwise
    /// MathHelper.Minimize varies the height (when it is larger) or the width through
    /// AngleSearchState. Its callbacks return negative area, so minimizing seeks the largest area,
    /// and they keep the best size in result.
    /// </summary>
    internal static void FitRotatedBounds(float angle, ref FloatRectangle bounds)
    {
        ColorPalette.RotationResult result = new ColorPalette.RotationResult();
        result.Angle = angle;
        result.Angle = Math.Abs(result.Angle);
        double left = bounds.GetX();
        double top = bounds.GetY();
        // right and bottom hold the width and height, not edge coordinates.
        double right = bounds.GetWidth();
        double bottom = bounds.GetHeight();
        result.Width = right;
        result.Height = bottom;
        if (result.Angle == 90f)
        {
            result.Width = bottom;
            result.Height = right;
        }
        else
        {
            ColorPalette.AngleSearchState search = new ColorPalette.AngleSearchState();
            search.Result = result;
            bool taller = bottom > right;
            // Starting at negative infinity makes the first candidate with a real area replace the
            // unrotated size held in result.
            search.BestProduct = double.NegativeInfinity;
            search.SearchStart = right;
            search.SearchEnd = bottom;
            if (taller)
            {
                // Height is searched with the width held at SearchStart. The minimizer's output
                // lands in SearchEnd, which EvaluateLeftSearch never reads.
                MathHelper.Minimize(0.0, bottom, 0.0001, out search.SearchEnd, new MathHelper.ScalarFunction(search.EvaluateLeftSearch));
            }
            else
            {
                // Width is searched with the height held at SearchEnd. The output lands in
                // SearchStart, which EvaluateRightSearch never reads.
                MathHelper.Minimize(0.0, right, 0.0001, out search.SearchStart, new MathHelper.ScalarFunction(search.EvaluateRightSearch));
            }
        }
        // Re-centers on the old box, so X moves by half the change in width and Y by half the
        // change in height. Example: a 90-degree fit of (0, 0, 4, 2) gives width 2 and height 4,
        // then X = 0 + (4 - 2) / 2 = 1 and Y = 0 + (2 - 4) / 2 = -1.
        bounds.SetX((float)(left + (right - result.Width) * 0.5));
        bounds.SetY((float)(top + (bottom - result.Height) * 0.5));
        bounds.SetWidth((float)result.Width);
        bounds.SetHeight((float)result.Height);
    }

    /// <summary>
    /// Starts from the rotated box, width * cos + height * sin (and its mirror for height). Each of
    /// these is then reduced by twice a correction scaled by cos * sin / (cos squared - sin
    /// squared). At 0 degrees sin is 0, so the factor is 0 and the size comes back unchanged.
    /// </summary>
    private static void RotateDimensions(float angle, ref double width, ref double height)
    {
        // cos squared minus sin squared is 0 at 45 degrees, so 45 is nudged to 44.99 to keep
        // factor finite.
        if (angle == 45f)
        {
            angle = 44.99f;
        }
        double radians = (double)angle * 3.1415926535897931 / 180.0;
        double cos = Math.Cos(radians);
        double sin = Math.Sin(radians);
        double rotatedWidth = width * cos + height * sin;
        double rotatedHeight = height * cos + width * sin;
        double factor = cos * sin / (MathHelper.Power(cos, 2.0) - MathHelper.Power(sin, 2.0));
        double widthCorrection = factor * (height * cos - width * sin);
        double heightCorrection = factor * (width * cos - height * sin);
        rotatedWidth -= widthCorrection * 2.0;
        rotatedHeight -= heightCorrection * 2.0;
        width = rotatedWidth;
        height = rotatedHeight;
    }

    /// <summary>
    /// Returns the smallest rectangle spanning all points. The array must hold at least one point,
    /// because points[0] is read before any check. Example: (1, 5) and (4, 2) give (1, 2, 3, 3).
    /// </summary>
    internal static FloatRectangle GetBoundingRectangle(GridPoint[] points)
    {
        GridPoint point = points[0];
        int minX = point.GetX();
        int minY = point.GetY();
        int maxX = minX;
        int maxY = minY;
        for (int i = 1; i < points.Length; i++)
        {
            point = points[i];
            // The else-if is enough because min and max start equal, so no point can be both a new
            // minimum and a new maximum.
            if (point.GetX() < minX)
            {
                minX = point.GetX();
            }
            else if (point.GetX() > maxX)
            {
                maxX = point.GetX();
            }
            if (point.GetY() < minY)
            {
                minY = point.GetY();
            }
            else if (point.GetY() > maxY)
            {
                maxY = point.GetY();
            }
        }
        return new FloatRectangle(minX, minY, maxX - minX, maxY - minY);
    }

    internal static FloatPoint GetCenter(FloatRectangle bounds)
    {
        return new FloatPoint(bounds.GetX() + bounds.GetWidth() / 2f, bounds.GetY() + bounds.GetHeight() / 2f);
    }

    /// <summary>
    /// Insets are fractions of the box size, not absolute lengths. Example: bounds (0, 0, 100, 50)
    /// with left 0.1, right 0.2, top 0 and bottom 0.5 give (10, 0, 70, 25).
    /// </summary>
    internal static FloatRectangle ApplyInsets(FloatRectangle bounds, Insets insets)
    {
        return new FloatRectangle(bounds.GetX() + bounds.GetWidth() * insets.leftInset, bounds.GetY() + bounds.GetHeight() * insets.topInset, bounds.GetWidth() * (1f - insets.leftInset - insets.rightInset), bounds.GetHeight() * (1f - insets.topInset - insets.bottomInset));
    }

    /// <summary>
    /// Casts to WorkbookContext, so any other IWorkbookSet implementation throws
    /// InvalidCastException.
    /// </summary>
    internal static string ColumnNumberToName(IWorkbookSet workbookSet, int index)
    {
        return ((WorkbookContext)workbookSet).GetColumnLetters(index);
    }

    /// <summary>
    /// Casts to Workbook2, so any other IWorkbook implementation throws InvalidCastException.
    /// </summary>
    internal static string GetWorkbookFontName(IWorkbook workbook)
    {
        return ((Workbook2)workbook).GetCellStyleHelper().GetName();
    }

    internal static float GetWorkbookFontSize(IWorkbook workbook)
    {
        // The helper's size is divided by 20, so 220 gives 11.
        return (float)(((Workbook2)workbook).GetCellStyleHelper().GetSize() / 20.0);
    }

    internal static string GetDefaultFontName(IWorkbookSet workbookSet)
    {
        return ((WorkbookContext)workbookSet).GetDefaultFontName();
    }

    /// <summary>
    /// A visible fill with a non-transparent fore color is returned fully opaque with its RGB kept,
    /// so a semi-transparent fill comes back solid. Hidden or transparent fills fall back to
    /// SystemColors.Control.
    /// </summary>
    internal static Color GetFillColor(SpreadsheetGear.Shapes.IFillFormat fill)
    {
        if (fill.Visible)
        {
            Color color = ShapeHelpers2.GetFillForeColor(fill);
            if (color != Colors.Transparent)
            {
                if (color.A != 255)
                {
                    color = Color.FromArgb(255, color);
                }
                return color;
            }
        }
        return SystemColors.Control;
    }

    /// <summary>
    /// Follows the same rules as GetFillColor, using the line color from ShapeHelpers2.
    /// </summary>
    internal static Color GetLineColor(ILineFormat line)
    {
        if (line.Visible)
        {
            Color color = ShapeHelpers2.GetLineColor(line, false);
            if (color != Colors.Transparent)
            {
                if (color.A != 255)
                {
                    color = Color.FromArgb(255, color);
                }
                return color;
            }
        }
        return SystemColors.Control;
    }

    /// <summary>
    /// A color index of -1 yields DefaultFontColor instead of font.Color.
    /// </summary>
    internal static Color GetFontColor(IFont font)
    {
        if (font.ColorIndex == -1)
            return ColorPalette.DefaultFontColor;
        return font.Color;
    }

    /// <summary>
    /// Applies the same -1 rule as GetFontColor to the cell format's color, resolved against
    /// format.Manager().
    /// </summary>
    internal static Color GetCellFontColor(CellFormat format)
    {
        if (format.GetColor().ToColorIndex(format.Manager(), true) == -1)
            return ColorPalette.DefaultFontColor;
        return format.GetColor().ToColor(format.Manager(), true);
    }

    /// <summary>
    /// Only UnderlineStyle.Single sets Underline; other underline styles add no underline flag.
    /// </summary>
    internal static FontStyle2 GetFontStyle(IFont font)
    {
        FontStyle2 style = FontStyle2.Regular;
        if (font.Bold)
        {
            style |= FontStyle2.Bold2;
        }
        if (font.Italic)
        {
            style |= FontStyle2.Italic2;
        }
        if (font.Strikethrough)
        {
            style |= FontStyle2.Strikethrough2;
        }
        if (font.Underline == UnderlineStyle.Single)
        {
            style |= FontStyle2.Underline;
        }
        return style;
    }

    /// <summary>
    /// Cell-format counterpart of GetFontStyle, with the same rule that only single underline sets
    /// Underline.
    /// </summary>
    internal static FontStyle2 GetCellFontStyle(CellFormat format)
    {
        FontStyle2 style = FontStyle2.Regular;
        if (format.IsBold())
        {
            style |= FontStyle2.Bold2;
        }
        if (format.IsItalic())
        {
            style |= FontStyle2.Italic2;
        }
        if (format.IsStrikethrough())
        {
            style |= FontStyle2.Strikethrough2;
        }
        if (format.GetUnderlineStyle() == UnderlineStyle.Single)
        {
            style |= FontStyle2.Underline;
        }
        return style;
    }

    /// <summary>
    /// SquareDot and RoundDot share DotPattern, and any style not listed returns null. The arrays
    /// returned are the shared static instances, so a caller that writes to one changes it for
    /// every later caller.
    /// </summary>
    internal static float[] GetDashPattern(LineDashStyle dashStyle)
    {
        float[] result;
        switch (dashStyle)
        {
            case LineDashStyle.SquareDot:
            case LineDashStyle.RoundDot:
                result = ColorPalette.DotPattern;
                break;
            case LineDashStyle.Dash:
                result = ColorPalette.DashPattern;
                break;
            case LineDashStyle.DashDot:
                result = ColorPalette.DashDotPattern;
                break;
            case LineDashStyle.DashDotDot:
                result = ColorPalette.DashDotDotPattern;
                break;
            case LineDashStyle.LongDash:
                result = ColorPalette.LongDashPattern;
                break;
            case LineDashStyle.LongDashDot:
                result = ColorPalette.LongDashDotPattern;
                break;
            case LineDashStyle.LongDashDotDot:
                result = ColorPalette.LongDashDotDotPattern;
                break;
            case LineDashStyle.SysDash:
                result = ColorPalette.SysDashPattern;
                break;
            case LineDashStyle.SysDot:
                result = ColorPalette.SysDotPattern;
                break;
            case LineDashStyle.SysDashDot:
                result = ColorPalette.SysDashDotPattern;
                break;
            default:
                result = null;
                break;
        }
        return result;
    }

    /// <summary>
    /// None, Gray75, Gray25 and any unlisted value all map to Solid, while Automatic maps to
    /// Percent75.
    /// </summary>
    internal static FillKind ToPatternCode(Pattern pattern)
    {
        switch (pattern)
        {
            case Pattern.Automatic:
                return FillKind.Percent75;
            case Pattern.None:
            case Pattern.Solid:
            case Pattern.Gray75:
            case Pattern.Gray25:
                return FillKind.Solid;
            case Pattern.Gray50:
                return FillKind.Percent50;
            case Pattern.Horizontal:
                return FillKind.DarkHorizontal;
            case Pattern.Vertical:
                return FillKind.DarkVertical;
            case Pattern.Down:
                return FillKind.DarkDownwardDiagonal;
            case Pattern.Up:
                return FillKind.DarkUpwardDiagonal;
            case Pattern.Checker:
                return FillKind.SmallCheckerBoard;
            case Pattern.SemiGray75:
                return FillKind.Trellis;
            case Pattern.LightHorizontal:
                return FillKind.LightHorizontal;
            case Pattern.LightVertical:
                return FillKind.LightVertical;
            case Pattern.LightDown:
                return FillKind.LightDownwardDiagonal;
            case Pattern.LightUp:
                return FillKind.LightUpwardDiagonal;
            case Pattern.Grid:
                return FillKind.SmallGrid;
            case Pattern.CrissCross:
                return FillKind.OutlinedDiamond;
            case Pattern.Gray16:
                return FillKind.Percent20;
            case Pattern.Gray8:
                return FillKind.Percent10;
            default:
                return FillKind.Solid;
        }
    }

    /// <summary>
    /// pictureFormat must be a PictureShapeImpl, because the as-cast result is used without a null
    /// check. Returns null when there is no catalog entry, no data, or when any exception is thrown
    /// while building the stream.
    /// </summary>
    internal static System.IO.Stream GetPictureStream(SpreadsheetGear.Shapes.IPictureFormat pictureFormat)
    {
        DrawingTypes.ShapeImpl.PictureShapeImpl picture = pictureFormat as DrawingTypes.ShapeImpl.PictureShapeImpl;
        picture.EnsureLoaded();
        DrawingTypes.CatalogEntry entry = picture.GetEntry();
        if (entry != null)
        {
            try
            {
                byte[] data = entry.GetData();
                if (data != null)
                {
                    System.IO.Stream stream = new System.IO.MemoryStream(data);
                    DrawingTypes.ViewMode kind = entry.GetKind();
                    // For Emf or Wmf data whose header byte at index 56 is 0, the first two bytes
                    // are consumed. The stream is then wrapped by ChunkReader, with data.Length -
                    // 2 as its last argument.
                    if ((kind == DrawingTypes.ViewMode.Emf || kind == DrawingTypes.ViewMode.Wmf) && entry.GetHeader()[56] == 0)
                    {
                        stream.ReadByte();
                        stream.ReadByte();
                        stream = ChunkReader.Create(stream, false, -1L, data.Length - 2);
                    }
                    // The stream is handed to the caller undisposed.
                    System.IO.Stream result = stream;
                    return result;
                }
            }
            catch
            {
            }
        }
        return null;
    }

    /// <summary>
    /// A color index of -1 yields DefaultInteriorColor.
    /// </summary>
    internal static Color GetInteriorColor(IInterior interior)
    {
        if (interior.ColorIndex == -1)
            return ColorPalette.DefaultInteriorColor;
        return interior.Color;
    }

    /// <summary>
    /// A pattern color index of -1 yields DefaultPatternColor.
    /// </summary>
    internal static Color GetPatternColor(IInterior interior)
    {
        if (interior.PatternColorIndex == -1)
            return ColorPalette.DefaultPatternColor;
        return interior.PatternColor;
    }

    /// <summary>
    /// Returns the indent that GetIndentFromPosition gives for position 10.0.
    /// </summary>
    internal static int GetLevelSize(ViewMetrics metrics)
    {
        return metrics.GetIndentFromPosition(10.0);
    }

    /// <summary>
    /// The result is never below 2, even when GetIndentFromPosition(1.0) returns 0 or 1.
    /// </summary>
    internal static int GetOutlineMargin(ViewMetrics metrics)
    {
        int iterations = metrics.GetIndentFromPosition(1.0);
        iterations = Math.Max(2, iterations);
        return iterations;
    }

    /// <summary>
    /// textFrame must be a CharactersView; the text and runs are read from its entry 0.
    /// </summary>
    internal static void GetTextRuns(ITextFrame textFrame, out CharBuffer text, out CharBuffer.TextRun[] runs)
    {
        (textFrame as CharactersView).GetEntry(0).GetContents(out text, out runs);
    }

    /// <summary>
    /// Gives runs only when TryGetCellFormat succeeds; they are then the shared string's runs for
    /// that cell's entry index. If the first run starts after position 0, a run at 0 with the
    /// cell's own format is put in front so the leading characters are formatted too. Example: runs
    /// at 3 and 7 become runs at 0, 3 and 7.
    /// </summary>
    internal static void GetRunsForRange(Worksheet2 sheet, int row, int column, out CharBuffer.TextRun[] runs)
    {
        RunStore.CellFormat cell = default(RunStore.CellFormat);
        if (sheet.TryGetCellFormat(row, column, ref cell))
        {
            runs = sheet.SharedStrings.GetSlots()[cell.GetEntryIndex()].GetRuns(sheet.SharedStrings, cell.GetEntryIndex());
            if (runs != null)
            {
                int count = runs.Length;
                if (count > 0 && runs[0].Position() > 0)
                {
                    CellFormat format = sheet.GetCellFormat(row, column);
                    CharBuffer.TextRun[] extended = new CharBuffer.TextRun[count + 1];
                    ArrayUtil.CopyElementsAt(runs, 0, extended, 1, count);
                    extended[0] = new CharBuffer.TextRun(0, format);
                    runs = extended;
                    return;
                }
            }
        }
        else
        {
            runs = null;
        }
    }

    /// <summary>
    /// Performs the same leading-run fill as GetRunsForRange, using a caller-given format. Null
    /// arrays, empty arrays, and runs already starting at 0 are left as they are.
    /// </summary>
    internal static void PrependRunSegment(ref CharBuffer.TextRun[] runs, CellFormat format)
    {
        if (runs != null)
        {
            int count = runs.Length;
            if (count > 0 && runs[0].Position() > 0)
            {
                CharBuffer.TextRun[] extended = new CharBuffer.TextRun[count + 1];
                ArrayUtil.CopyElementsAt(runs, 0, extended, 1, count);
                extended[0] = new CharBuffer.TextRun(0, format);
                runs = extended;
            }
        }
    }

    /// <summary>
    /// The same reference, including both null, counts as equal, while one null does not. Elements
    /// are compared with !=, so arrays holding NaN are unequal unless they are the same instance.
    /// </summary>
    internal static bool AreFloatArraysEqual(float[] first, float[] second)
    {
        if (first == second)
        {
            return true;
        }
        if (first != null && second != null)
        {
            if (first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Equal when both are the same reference, or both are non-null and IsSameAs agrees; one null
    /// gives false.
    /// </summary>
    internal static bool AreEquivalentValues(LineStyle2 first, LineStyle2 second)
    {
        return first == second || (first != null && second != null && first.IsSameAs(second));
    }

    private static readonly float[] DashPattern = new float[]
    {
		4f,
		3f
	};

    private static readonly float[] DashDotPattern = new float[]
    {
		4f,
		3f,
		1f,
		3f
	};

    private static readonly float[] DashDotDotPattern = new float[]
    {
		3f,
		1f,
		1f,
		1f,
		1f,
		1f
	};

    private static readonly float[] LongDashPattern = new float[]
    {
		8f,
		3f
	};

    private static readonly float[] LongDashDotPattern = new float[]
    {
		8f,
		3f,
		1f,
		3f
	};

    private static readonly float[] LongDashDotDotPattern = new float[]
    {
		8f,
		3f,
		1f,
		3f,
		1f,
		3f
	};

    private static readonly float[] DotPattern = new float[]
    {
		1f,
		3f
	};

    private static readonly float[] SysDashPattern = new float[]
    {
		3f,
		1f
	};

    private static readonly float[] SysDashDotPattern = new float[]
    {
		3f,
		1f,
		1f,
		1f
	};

    private static readonly float[] SysDotPattern = new float[]
    {
		1f,
		1f
	};

    internal static readonly Color DefaultForeColor = SystemColors.WindowText;

    /// <summary>
    /// Returned by GetFontColor and GetCellFontColor when the color index is -1.
    /// </summary>
    internal static readonly Color DefaultFontColor = SystemColors.WindowText;

    internal static readonly Color SilverColor = Color.FromArgb(192, 192, 192);

    /// <summary>
    /// Returned by GetInteriorColor when the color index is -1.
    /// </summary>
    internal static readonly Color DefaultInteriorColor = SystemColors.Window;

    /// <summary>
    /// Returned by GetPatternColor when the pattern color index is -1.
    /// </summary>
    internal static readonly Color DefaultPatternColor = SystemColors.WindowText;

    /// <summary>
    /// Carries search state between FitRotatedBounds and its Minimize callbacks. SearchStart and
    /// SearchEnd first hold the width and height; one stays fixed while the other is varied.
    /// BestProduct and Result hold the largest area seen and the size that produced it.
    /// </summary>
    private sealed class AngleSearchState
    {
        public double SearchStart;

        public double BestProduct;

        public double SearchEnd;

        public ColorPalette.RotationResult Result;

        /// <summary>
        /// Returns the negated area of the rotated size for a trial height at the fixed width
        /// SearchStart, so minimizing it seeks the largest area. Each improvement is written to
        /// Result.
        /// </summary>
        internal double EvaluateLeftSearch(double height)
        {
            double width = this.SearchStart;
            ColorPalette.RotateDimensions(this.Result.Angle, ref width, ref height);
            double product = width * height;
            if (product > this.BestProduct)
            {
                this.BestProduct = product;
                this.Result.Width = width;
                this.Result.Height = height;
            }
            return -product;
        }

        /// <summary>
        /// Mirror of EvaluateLeftSearch, taking a trial width with the height fixed at SearchEnd.
        /// </summary>
        internal double EvaluateRightSearch(double width)
        {
            double height = this.SearchEnd;
            ColorPalette.RotateDimensions(this.Result.Angle, ref width, ref height);
            double product = width * height;
            if (product > this.BestProduct)
            {
                this.BestProduct = product;
                this.Result.Width = width;
                this.Result.Height = height;
            }
            return -product;
        }
    }

    /// <summary>
    /// Angle holds the absolute rotation. Width and Height start as the unrotated size and end as
    /// the size FitRotatedBounds applies.
    /// </summary>
    private sealed class RotationResult
    {
        public float Angle;

        public double Width;

        public double Height;
    }
}
