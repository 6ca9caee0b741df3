/*
 * Converts between the sheet's size units, points, twips and pixels for one DPI and zoom, and
 * measures cell text. Initialize must run first. It derives the zoom and DPI factors and, when the
 * workbook has a default cell style, measures strings of zeros in that font to find one digit's
 * width and the text padding, which the column-width conversions depend on. Row and column
 * positions are turned into pixel offsets by summing sizes held by the worksheet. RenderCell
 * formats a cell's value into the workbook's shared text buffer and measures it. A lazily created
 * ShapeRenderer and a reused StringBuilder are cached per instance.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;

internal abstract class ViewMetrics
{
        private WorkbookContext context;
        /// <summary>
        /// Created lazily by AcquireLayout and dropped by Reset.
        /// </summary>
        private ShapeRenderer shapeRenderer;
        /// <summary>
        /// TransformPoint sets the angle of this shared projection before transforming, and the
        /// angle stays set afterwards.
        /// </summary>
        protected Projection projection;
        /// <summary>
        /// Reused across JoinLines calls and grown to the needed capacity on each call.
        /// </summary>
        private StringBuilder lineBuilder;
        private int pixelWidth;
        private double textPadding;
        /// <summary>
        /// Pixel width of one digit: the eight-zero string's width minus the seven-zero string's
        /// width, measured in Initialize. textPadding is the single-zero width minus this value.
        /// </summary>
        private double digitWidth;
        private int rowHeightPx;
        private bool fontFlag;
        private int fontStyle;
        private int fontSize;
        private bool fontOption;
        private string fontName;
        private bool isEnabled;
        /// <summary>
        /// Set by Initialize; it doubles the zero strings that get measured and halves the digit
        /// width in GetDigitWidth.
        /// </summary>
        private bool isDoubleWidth;
        /// <summary>
        /// These factors are derived from digitWidth in Initialize and stay zero on a new instance
        /// when no cell style is found.
        /// </summary>
        private double unitToPixels;
        private double unitToPoints;
        private double scaledPointsPerPixel;
        private double scaleFactor;
        private double pixelsToUnit;
        private double pointsToUnit;
        private double inverseScale;
        private double horizontalPixelToPoints;
        private double horizontalPointToPixels;
        private double verticalPixelToPoints;
        private double verticalPointToPixels;
        private double verticalTwipToPixels;
        private double percentScale;
        private double inverseDigitWidth;
        private double characterWidth;
        private double horizontalDpi;
        private double verticalDpi;
        private int zoom;
        private static readonly string eightZeros = "00000000";
        private static readonly string sevenZeros = "0000000";
        private static readonly string singleZero = "0";

        internal abstract void ApplyViewMode(DrawingTypes.ViewMode mode);

        internal abstract ShapeRenderer CreateLayout();

        internal abstract int GetColorIndex(Color.KnownColor color);

        internal abstract int MeasureWidth(ElementKind kind, CellFormat format);

        internal abstract PictureHandle CreatePictureHandle(IPictureFormat picture);

        internal abstract bool TryReadBounds(byte[] data, out float x, out float y, out float width, out float height, out float horizontalResolution, out float verticalResolution);

        internal abstract DrawingSurface CreateCanvas();

        internal abstract DrawingSurface CreateAutoShape(AutoShapeType type);

        internal abstract DrawingSurface CreateFilledAutoShape(AutoShapeType type, bool filled);

        internal abstract DrawingSurface CreateShape(ShapeType type);

        internal abstract void GetPictureCrop(IPictureFormat picture, out float left, out float top, out float right, out float bottom);

        internal abstract byte[] ConvertImage(byte[] data);

        internal abstract void ApplyPageSetup(IPageSetup pageSetup);

        internal abstract void ApplyWorkbook(Workbook2 workbook, bool wide, int zoomPercent);

        internal abstract void RenderChart(IChart chart);

        internal abstract void MeasureText(ElementKind kind, string text, CellFormat format, out double width, out double height);

        internal abstract void MeasureWrappedText(ElementKind kind, string text, CellFormat format, double maxWidth, out double width, out double height);

        internal abstract DoublePoint MeasureRuns(ElementKind kind, CharBuffer.TextRun[] runs, ref CharBuffer buffer, CellFormat2 format, double maxWidth);

        internal abstract void DrawShape(ShapeElement shape);

        internal abstract void MeasureLabel(ElementKind kind, string text, CellFormat format, out double width, out double height);

        [SpecialName]
        internal abstract bool IsSupported();

        internal abstract void DrawFrame(DrawingSurface surface, IntRectangle bounds, float width, bool option1, bool option2);

        [SpecialName]
        internal int PixelWidth() => pixelWidth;

        [SpecialName]
        internal int RowHeightPx() => rowHeightPx;

        [SpecialName]
        internal double PaperWidth() => horizontalDpi;

        [SpecialName]
        internal double PaperHeight() => verticalDpi;

        /// <summary>
        /// The string is repeated twice when isDoubleWidth is set. In that mode the difference
        /// Initialize measures against the seven-zero string is two zeros wide, which GetDigitWidth
        /// halves.
        /// </summary>
        [SpecialName]
        internal string GetEightZeros()
        {
            var str = eightZeros;
            if (isDoubleWidth)
                str += eightZeros;
            return str;
        }

        [SpecialName]
        internal string GetSevenZeros()
        {
            var str = sevenZeros;
            if (isDoubleWidth)
                str += sevenZeros;
            return str;
        }

        [SpecialName]
        internal string GetZero()
        {
            var str = singleZero;
            if (isDoubleWidth)
                str += singleZero;
            return str;
        }

        [SpecialName]
        internal double ScaleFactor() => scaleFactor;

        [SpecialName]
        internal double PercentScale() => percentScale;

        [SpecialName]
        internal WorkbookContext Context() => context;

        [SpecialName]
        internal int Zoom() => zoom;

        /// <summary>
        /// Example at 96 DPI and zoom 100: percentScale 1, pixel-to-point factors 72 / 96 = 0.75,
        /// point-to-pixel factors 1.333, verticalTwipToPixels 96 / 1440 = 0.0667, scaleFactor 0.05
        /// and inverseScale 20. A zoomPercent of 0 gives infinite factors rather than an exception.
        /// </summary>
        internal void Initialize(Workbook2 workbook, bool wide, int zoomPercent, double dpiX, double dpiY)
        {
            // With a null workbook the previous context is kept.
            if (workbook != null)
                context = workbook.owningSet;
            isDoubleWidth = wide;
            zoom = zoomPercent;
            horizontalDpi = dpiX;
            verticalDpi = dpiY;
            percentScale = 100.0 / zoomPercent;
            verticalPixelToPoints = 72.0 / dpiY * 100.0 / zoomPercent;
            verticalPointToPixels = dpiY / 72.0 * zoomPercent / 100.0;
            verticalTwipToPixels = dpiY / 1440.0 * zoomPercent / 100.0;
            scaleFactor = zoomPercent / 2000.0;
            scaledPointsPerPixel = scaleFactor * dpiY / 72.0;
            inverseScale = 2000.0 / zoomPercent;
            horizontalPixelToPoints = 72.0 / dpiX * 100.0 / zoomPercent;
            horizontalPointToPixels = dpiX / 72.0 * zoomPercent / 100.0;
            var format = workbook != null ? workbook.GetCellStyleHelper() : null;
            // Without a cell style only the font fields are defaulted; digitWidth and the factors
            // built from it keep their previous values.
            if (format != null)
            {
                fontFlag = format.IsBold();
                fontStyle = format.GetCharset();
                fontSize = format.GetSize();
                fontOption = format.IsItalic();
                fontName = format.GetName();
                isEnabled = format.IsStrikethrough();
                MeasureText(ElementKind.const_21, GetEightZeros(), format, out double width, out double height);
                var eightWidth = width;
                MeasureText(ElementKind.const_21, GetSevenZeros(), format, out width, out height);
                // Example: eight zeros at 58 pixels and seven zeros at 51 pixels give digitWidth
                // 7, and a single zero of 12 pixels then gives textPadding 5.
                digitWidth = eightWidth - width;
                MeasureText(ElementKind.const_21, GetZero(), format, out width, out height);
                textPadding = width - digitWidth;
                // With digitWidth 7, unitToPixels = 7 / 256 = 0.0273 and pixelsToUnit = 256 / 7 =
                // 36.57, so 256 units equal one digit. A digitWidth of 0 makes pixelsToUnit and
                // inverseDigitWidth infinite.
                unitToPixels = 0.00390625 * digitWidth;
                pixelsToUnit = 256.0 / digitWidth;
                inverseDigitWidth = 1.0 / digitWidth;
                characterWidth = digitWidth;
                unitToPoints = unitToPixels * 72.0 / dpiX;
                pointsToUnit = pixelsToUnit * dpiX / 72.0;
                // Example: 58 + 1.333 * 1.5 = 60 pixels, which times 36.57 rounds to 2194.
                rowHeightPx = ToPixelsRounded(eightWidth + horizontalPointToPixels * 1.5);
                // MeasureWidth's result is scaled by verticalTwipToPixels and rounded.
                pixelWidth = ToTwips(MeasureWidth(ElementKind.const_3, format));
            }
            else
            {
                fontFlag = false;
                fontStyle = 0;
                fontSize = 11;
                fontOption = false;
                fontName = "Calibri";
                isEnabled = false;
            }
        }

        /// <summary>
        /// ApplyWorkbook runs first, and only then does UpdateViewport receive this instance.
        /// </summary>
        internal void Attach(Worksheet2 worksheet, bool wide, int zoomPercent)
        {
            ApplyWorkbook(worksheet.GetParentWorkbook(), wide, zoomPercent);
            worksheet.UpdateViewport(this);
        }

        /// <summary>
        /// Calls BeginShape on any cached renderer and drops it, so the next AcquireLayout creates
        /// a new one.
        /// </summary>
        internal virtual void Reset()
        {
            if (shapeRenderer != null)
            {
                shapeRenderer.BeginShape();
                shapeRenderer = null;
            }
        }

        /// <summary>
        /// True only when the width mode, the zoom and every stored font property match the given
        /// format; format must not be null.
        /// </summary>
        internal bool MatchesFormat(bool wide, int zoomPercent, CellFormat format) => isDoubleWidth == wide && zoom == zoomPercent && fontSize == format.GetSize() && fontName.Equals(format.GetName()) && fontFlag == format.IsBold() && fontStyle == format.GetCharset() && fontOption == format.IsItalic() && isEnabled == format.IsStrikethrough();

        /// <summary>
        /// Rotation is skipped for 0, for angles outside -90 to 90 and for an empty size; for
        /// example, 45 rotates, while 120 leaves the size as it is.
        /// </summary>
        internal void RotateIfValid(double angle, ref DoublePoint size)
        {
            if (angle != 0.0 && angle >= -90.0 && angle <= 90.0 && !size.IsEmpty())
                RotateBounds(angle, ref size);
        }

        internal void TransformPoint(double angle, ref double x, ref double y)
        {
            projection.SetAngle(angle);
            projection.TransformPoint(ref x, ref y);
        }

        internal void RotateBounds(double angle, ref DoublePoint size) => size.ApplyTransform(ref projection, angle);

        /// <summary>
        /// Pushes a level on the engine state, renders into that level's current node and then pops
        /// it, so the push is matched by one pop when RenderCellCore returns normally.
        /// </summary>
        internal void RenderCell(RunStore store, ref RunStore.RunCursor cursor, CellFormat2 format, int maxWidth, out double width, out double height, bool flag)
        {
            var engine = store.Context();
            engine.Context.StateRef.PushLevel();
            var result = engine.Context.StateRef.CurrentNode2();
            RenderCellCore(store, ref cursor, format, result, maxWidth, out width, out height, flag);
            engine.Context.StateRef.PopLevel();
        }

        /// <summary>
        /// Clears the workbook context's shared text buffer and lets the cell's run segment visit
        /// its value into result. The value is then formatted unless result.method_3 is true. Rich
        /// text runs are used only when result.method_9 is true and the formatted text still equals
        /// result.struct98_0; otherwise the plain text is measured.
        /// </summary>
        internal virtual void RenderCellCore(RunStore store, ref RunStore.RunCursor cursor, CellFormat2 format, FormulaNodes.ResultSink result, int maxWidth, out double width, out double height, bool flag)
        {
            var cellFormat = format.Font();
            var size = DoublePoint.Empty;
            var worksheet = store.calculator;
            var workbook = worksheet.GetParentWorkbook();
            var workbookContext = workbook.owningSet;
            workbookContext.renderState.text.SetLength(0);
            CharBuffer.TextRun[] runs = null;
            var rotation = format.TextRotation();
            store.runSegments.Items[cursor.SegmentIndex].VisitCell(store, cursor.Position, result, flag);
            if (!result.method_3())
            {
                NumberFormat2.RenderOptions options = 0;
                // Options example: a 1904-date workbook with rotation 255 gets Use1904 |
                // PositiveSection, and any other rotation gets NegativeSection instead.
                if (workbook.Date1904)
                    options |= NumberFormat2.RenderOptions.Use1904;
                if (rotation != 255)
                    options |= NumberFormat2.RenderOptions.NegativeSection;
                else
                    options |= NumberFormat2.RenderOptions.PositiveSection;
                format.NumberFormat().FormatNumber(workbook, result, ref workbookContext.renderState, options, 10, worksheet.GetWindowInfo().DisplayZeros);
                if (result.method_9())
                {
                    runs = store.runSegments.Items[cursor.SegmentIndex].GetTextRuns(store, cursor.Position);
                    if (runs != null && !workbookContext.renderState.text.Equals(ref result.struct98_0))
                        runs = null;
                }
            }
            // Runs are measured with the full format and maxWidth. Plain text with rotation 255 is
            // measured as a label without a width limit. Any other rotation is measured wrapped to
            // maxWidth and then rotated if RotateIfValid accepts the angle.
            if (runs != null && runs.Length != 0)
                size = MeasureRuns(ElementKind.const_21, runs, ref workbookContext.renderState.text, format, maxWidth);
            else
            {
                string text = workbookContext.renderState.text.ToString();
                if (rotation == 255)
                    size = MeasureLabelSize(ElementKind.const_21, text, cellFormat);
                else
                {
                    size = MeasureWrappedSize(ElementKind.const_21, text, cellFormat, maxWidth);
                    RotateIfValid(rotation, ref size);
                }
            }
            width = size.X();
            height = size.Y();
        }

        /// <summary>
        /// A null surface yields ShapeReference.Empty instead of a new reference.
        /// </summary>
        internal ShapeReference CreateRegion(DrawingSurface surface, bool option1, bool option2)
        {
            if (surface != null)
                return new ShapeReference(surface, option1, option2);
            return ShapeReference.Empty;
        }

        internal ShapeReference CreateRegionPair(DrawingSurface surface, DrawingSurface other, bool option)
        {
            if (surface != null)
                return new ShapeReference(surface, other, option);
            return ShapeReference.Empty;
        }

        /// <summary>
        /// Creates the renderer once and calls EndShape on every acquisition; the same instance is
        /// returned until Reset.
        /// </summary>
        internal ShapeRenderer AcquireLayout()
        {
            if (shapeRenderer == null)
                shapeRenderer = CreateLayout();
            shapeRenderer.EndShape();
            return shapeRenderer;
        }

        internal ShapeRenderer GetLayout(double angle, FloatRectangle bounds)
        {
            var renderer = AcquireLayout();
            renderer.DrawCircleInBounds(angle, bounds);
            return renderer;
        }

        /// <summary>
        /// Joins the first count characters of text, one per line, with CRLF between them and also
        /// after the last when trailingBreak is set; for example, abc with 3 and false gives a,
        /// CRLF, b, CRLF, c. A count of 0 or less returns text unchanged, and a count longer than
        /// text throws from the indexer.
        /// </summary>
        internal string JoinLines(string text, int count, bool trailingBreak)
        {
            if (count > 0)
            {
                int maxCapacity = int.MaxValue;
                int capacity = count * 2;
                if (lineBuilder == null)
                    lineBuilder = new StringBuilder(capacity, maxCapacity);
                if (lineBuilder.Capacity < capacity)
                    lineBuilder.Capacity = capacity;
                lineBuilder.Length = 0;
                for (int i = 0; i < count; i++)
                {
                    lineBuilder.Append(text[i]);
                    if (trailingBreak || (i < count - 1))
                        lineBuilder.Append("\r\n");
                }
                text = lineBuilder.ToString();
            }
            return text;
        }

        private DoublePoint MeasureWrappedSize(ElementKind kind, string text, CellFormat format, double maxWidth)
        {
            MeasureWrappedText(kind, text, format, maxWidth, out double width, out double height);
            return new DoublePoint(width, height);
        }

        private DoublePoint MeasureLabelSize(ElementKind kind, string text, CellFormat format)
        {
            MeasureLabel(kind, text, format, out double width, out double height);
            return new DoublePoint(width, height);
        }

        /// <summary>
        /// Units to pixels, rounded; with digitWidth 7, 256 units give 7.
        /// </summary>
        internal int ToPixelsInt(int units) => (int)Math.Round(units * unitToPixels);

        internal double ToPixels(double units) => units * unitToPixels;

        /// <summary>
        /// The digit count steps up at 999, 9999, 99999 and 999999, from 3 to at most 7. Example:
        /// 1500 takes 4 digits, and with digitWidth 7 and textPadding 5 this gives ceil(28 + 5) =
        /// 33, or ceil(14 + 5) = 19 in double-width mode.
        /// </summary>
        internal int GetDigitWidth(int value)
        {
            int digits = 3;
            if (value >= 999)
            {
                digits = 4;
                if (value >= 9999)
                {
                    digits = 5;
                    if (value >= 99999)
                    {
                        digits = 6;
                        if (value >= 999999)
                            digits = 7;
                    }
                }
            }
            double x = digits * digitWidth;
            if (isDoubleWidth)
                x *= 0.5;
            return (int)Math.Ceiling(x + textPadding);
        }

        /// <summary>
        /// Both offsets are relative to the start of the given column index and truncated toward
        /// zero.
        /// </summary>
        internal void GetColumnSpan(Worksheet2 worksheet, int column, double start, double end, out int startOffset, out int endOffset)
        {
            double origin = GetColumnStart(worksheet, column);
            startOffset = (int)(GetColumnPosition(worksheet, start) - origin);
            endOffset = (int)(GetColumnPosition(worksheet, end) - origin);
        }

        internal int GetColumnOffset(Worksheet2 worksheet, int column, double position)
        {
            double origin = GetColumnStart(worksheet, column);
            return (int)(GetColumnPosition(worksheet, position) - origin);
        }

        internal void GetRowSpan(Worksheet2 worksheet, int row, double start, double end, out int startOffset, out int endOffset)
        {
            double origin = GetRowStart(worksheet, row);
            startOffset = (int)(GetRowPosition(worksheet, start) - origin);
            endOffset = (int)(GetRowPosition(worksheet, end) - origin);
        }

        internal int GetRowOffset(Worksheet2 worksheet, int row, double position)
        {
            double origin = GetRowStart(worksheet, row);
            return (int)(GetRowPosition(worksheet, position) - origin);
        }

        /// <summary>
        /// The integer part of position selects an index and the fraction a share of that index's
        /// size. Example for 3.5: the heights of rows 0 to 2 from SumRowHeightPixelsInRange, plus
        /// GetColumnWidthPixels(3) * 0.5 rounded. Index 0 skips the sum and a whole number skips
        /// the fraction, so validation runs only for the indices actually used.
        /// </summary>
        internal double GetColumnPosition(Worksheet2 worksheet, double position)
        {
            int index = (int)position;
            position -= index;
            double offset = 0.0;
            if (index != 0)
            {
                SpreadsheetLimits.ValidateRow(index - 1);
                offset = worksheet.SumRowHeightPixelsInRange(this, 0, index - 1);
            }
            if (position != 0.0)
            {
                SpreadsheetLimits.ValidateRow(index);
                offset += Math.Round(worksheet.GetColumnWidthPixels(this, index) * position);
            }
            return offset;
        }

        internal double GetColumnStart(Worksheet2 worksheet, int column) => column != 0 ? worksheet.SumRowHeightPixelsInRange(this, 0, column - 1) : 0.0;

        /// <summary>
        /// Mirror of GetColumnPosition: it sums column widths, uses GetRowHeightPixels for the
        /// fraction and validates column indices.
        /// </summary>
        internal double GetRowPosition(Worksheet2 worksheet, double position)
        {
            int index = (int)position;
            position -= index;
            double offset = 0.0;
            if (index != 0)
            {
                SpreadsheetLimits.ValidateColumn(index - 1);
                offset = worksheet.SumColumnWidthPixelsInRange(this, 0, index - 1);
            }
            if (position != 0.0)
            {
                SpreadsheetLimits.ValidateColumn(index);
                offset += Math.Round(worksheet.GetRowHeightPixels(this, index) * position);
            }
            return offset;
        }

        internal double GetRowStart(Worksheet2 worksheet, int row) => row != 0 ? worksheet.SumColumnWidthPixelsInRange(this, 0, row - 1) : 0.0;

        /// <summary>
        /// Passes the pixel offset to the worksheet's FindColumnAtOffset.
        /// </summary>
        internal double ToSheetX(Worksheet2 worksheet, double offset) => worksheet.FindColumnAtOffset(this, offset);

        /// <summary>
        /// Adds the GetRowStart origin for row to offset before the lookup, so the offset is taken
        /// relative to that index.
        /// </summary>
        internal double GetColumnX(Worksheet2 worksheet, int row, double offset) => ToSheetX(worksheet, offset + GetRowStart(worksheet, row));

        internal double ToSheetY(Worksheet2 worksheet, double offset) => worksheet.FindColumnAtPoint(this, offset);

        internal double GetRowY(Worksheet2 worksheet, int column, double offset) => ToSheetY(worksheet, offset + GetColumnStart(worksheet, column));

        internal double ColumnWidthScaled(int units) => units * unitToPixels * horizontalPixelToPoints;

        /// <summary>
        /// Converts units to pixels and returns how many digit widths remain beyond the padding
        /// plus one point, rounded to 2 places, or 0 when nothing remains. Example with digitWidth
        /// 7, padding 5 and 1.333 pixels per point: 2194 units are 59.99 pixels, minus 6.33,
        /// divided by 7 gives 7.67.
        /// </summary>
        internal double GetOverflow(int units)
        {
            double x = units * unitToPixels;
            if (x > textPadding + horizontalPointToPixels)
                return Math.Round((x - (textPadding + horizontalPointToPixels)) * inverseDigitWidth, 2);
            return 0.0;
        }

        /// <summary>
        /// Multiplies by pixelsToUnit; 60 pixels with digitWidth 7 give 2194.
        /// </summary>
        internal int ToPixelsRounded(double pixels) => (int)Math.Round(pixels * pixelsToUnit);

        /// <summary>
        /// Converts pixels to points, multiplies by 20 and rounds: at 96 DPI and zoom 100, 64
        /// pixels give 48 points and so 960.
        /// </summary>
        internal int ToColumnUnits(int pixels) => (int)Math.Round(pixels * horizontalPixelToPoints * 20.0);

        internal int ToRowUnits(int pixels) => (int)Math.Round(pixels * verticalPixelToPoints * 20.0);

        internal int ToRowUnitsDouble(double pixels) => (int)Math.Round(pixels * verticalPixelToPoints * 20.0);

        /// <summary>
        /// Rounds points to whole pixels before converting back, so results fall on the pixel grid:
        /// at 96 DPI, 10 points become 13 pixels, then 9.75 points, then 195.
        /// </summary>
        internal int ToColumnUnitsDouble(double points) => (int)Math.Round(Math.Round(points * horizontalPointToPixels) * horizontalPixelToPoints * 20.0);

        internal int ToRowUnitsFromTwips(double points) => (int)Math.Round(Math.Round(points * verticalPointToPixels) * verticalPixelToPoints * 20.0);

        /// <summary>
        /// Multiplies by 0.05 and by horizontal pixels per point: 195 at 96 DPI gives round(13.0) =
        /// 13.
        /// </summary>
        internal int ToIndent(int twips) => (int)Math.Round(twips * 0.05 * horizontalPointToPixels);

        /// <summary>
        /// Multiplies by verticalTwipToPixels and rounds: 1440 at 96 DPI and zoom 100 gives 96.
        /// </summary>
        internal int ToTwips(int twips) => (int)Math.Round(twips * verticalTwipToPixels);

        internal double IndentToPoints(int twips) => twips * 0.05;

        internal double PointsFromIndent(int twips) => twips * 0.05;

        /// <summary>
        /// Zero stays 0. Otherwise the characters' width plus padding and one point is converted to
        /// units and capped at 65535. Example for 8.43 with digitWidth 7, padding 5 and 1.333
        /// pixels per point: 65.34 pixels times 36.57 rounds to 2390.
        /// </summary>
        internal int ToPixelsClamped(double characters)
        {
            if (characters != 0.0)
                return (int)Math.Min(Math.Round((characters * characterWidth + (textPadding + horizontalPointToPixels)) * pixelsToUnit), 65535.0);
            return 0;
        }

        /// <summary>
        /// Round trip through ToColumnUnits, so the result is rounded to twentieths of a point.
        /// </summary>
        internal double GetColumnPoints(int pixels) => IndentToPoints(ToColumnUnits(pixels));

        internal double GetRowPoints(int pixels) => PointsFromIndent(ToRowUnits(pixels));

        /// <summary>
        /// Pixels become units first, and those units are then turned into the overflow in digit
        /// widths.
        /// </summary>
        internal double GetOverflowPixels(int pixels) => GetOverflow(ToPixelsRounded(pixels));

        internal int GetIndentFromPosition(double points) => ToIndent(ToColumnUnitsDouble(points));

        internal int GetRowOverflow(double points) => ToTwips(ToRowUnitsFromTwips(points));
}
