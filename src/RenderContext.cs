/*
 * Abstract rendering context that holds the settings its drawing calls share: the view metrics and
 * their zoom, the target size, three derived thicknesses per axis, display and monochrome flags,
 * and a current and saved view state. Subclasses supply the fill, line and surface factories and
 * the drawing primitives, and the concrete helpers here build on them, as DrawBorderPair does with
 * FillIntRect and GetFillForKind with CreateSolidFill. SetMetrics should run before SetSize,
 * because SetSize reads the display flag that SetMetrics stores. MapColor changes colors only for
 * display targets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal abstract class RenderContext : IDisposable
{
        /// <summary>
        /// Set by SetMetrics and cleared by Dispose; HasMetrics reports whether it is present.
        /// </summary>
        private ViewMetrics metrics;
        /// <summary>
        /// Copied from the metrics' Zoom, or 100 when SetMetrics gets null; SetRenderOrder can
        /// overwrite it afterwards.
        /// </summary>
        private int renderOrder;
        /// <summary>
        /// Target size stored by SetSize; the six thickness fields below are derived from it.
        /// </summary>
        private float width;
        private float height;
        /// <summary>
        /// Per-axis thicknesses in whole units, never below 1; on non-display targets all six are
        /// 1.
        /// </summary>
        private int thinWidth;
        private int thinHeight;
        private int mediumWidth;
        private int mediumHeight;
        private int thickWidth;
        private int thickHeight;
        private bool isDisplay;
        private bool isMonochrome;
        /// <summary>
        /// currentState is the value OnStateChanged last received through PushState or PopState;
        /// savedState is the single slot that PushState fills.
        /// </summary>
        private ViewState currentState;
        private ViewState savedState;

        internal abstract void BeginDraw(UIElement element);

        internal abstract void DrawShapeLayer(UIElement element, BorderStyle2 fill, LineStyle2 line);

        internal abstract DrawStatus GetStatus(UIElement element);

        internal abstract int GetCount();

        internal abstract void EndDraw(UIElement element);

        internal abstract void Begin();

        internal abstract void SetOffset(int x, int y);

        internal abstract void Commit();

        internal abstract void Lock(UIElement element);

        internal abstract void Unlock(UIElement element);

        internal abstract void SetTag(object tag);

        internal abstract void DrawObject(ShapeElement shape);

        internal abstract void ConvertPoint(float angle, ref double x, ref double y);

        internal abstract double ScaleValue(float angle, double x, double y);

        internal abstract double MeasureObject(ShapeElement shape);

        internal abstract BorderStyle2 CreateFillFromSurface(IFillFormat fill, DrawingSurface surface);

        internal abstract BorderStyle2 CreateFillFromRegion(IFillFormat fill, ShapeReference region);

        internal abstract BorderStyle2 CreateFillFromPolygon(IFillFormat fill, GridPoint[] points, bool option);

        internal abstract BorderStyle2 CreateFillFromRect(IFillFormat fill, IntRectangle bounds, bool option1, bool option2, bool option3);

        internal abstract BorderStyle2 CreateGradientFill(FillKind kind, Color foreground, Color background);

        internal abstract BorderStyle2 CreatePatternFill(FillKind kind, Color foreground, Color background);

        internal abstract BorderStyle2 CreateSolidFill(Color color);

        internal abstract BorderStyle2 CreateTintedFill(Color color);

        internal abstract ShapeRenderer CreateLayoutSession(double angle, FloatRectangle bounds);

        internal abstract DrawingSurface CreateSurface();

        internal abstract LineStyle2 CreateLine(Color color);

        internal abstract LineStyle2 CreateLineWithWidth(Color color, float lineWidth);

        internal abstract LineStyle2 CreateLineFromFormat(ILineFormat line);

        internal abstract LineStyle2 CreateStyledLine(ILineFormat line, float lineWidth, LineCap2 cap, LineJoin2 join);

        internal abstract bool SupportsAlpha();

        internal abstract void DrawPolyline(LineStyle2 line, GridPoint[] points, int start, int count, float tension);

        internal abstract void FillRect(BorderStyle2 fill, IntRectangle bounds);

        internal abstract void FillBox(BorderStyle2 fill, int x, int y, int boxWidth, int boxHeight);

        internal abstract void FillOutlineRect(BorderStyle2 fill, LineStyle2 line, IntRectangle bounds);

        internal abstract void FillOutlineBox(BorderStyle2 fill, LineStyle2 line, int x, int y, int boxWidth, int boxHeight);

        internal abstract void StrokeRect(LineStyle2 line, IntRectangle bounds);

        internal abstract void StrokeBox(LineStyle2 line, int x, int y, int boxWidth, int boxHeight);

        internal abstract void StrokeLine(LineStyle2 line, int x1, int y1, int x2, int y2);

        internal abstract void StrokeShape(LineStyle2 line, Span span);

        internal abstract void StrokePolygon(LineStyle2 line, GridPoint[] points);

        internal abstract void FillSurface(BorderStyle2 fill, DrawingSurface surface);

        internal abstract void OutlineSurface(BorderStyle2 fill, LineStyle2 line, DrawingSurface surface);

        internal abstract void StrokeSurface(LineStyle2 line, DrawingSurface surface);

        internal abstract void FillPolygon(BorderStyle2 fill, GridPoint[] points);

        internal abstract void OutlinePolygon(BorderStyle2 fill, LineStyle2 line, GridPoint[] points);

        internal abstract void StrokePath(LineStyle2 line, GridPoint[] points);

        internal abstract void FillRectangle(BorderStyle2 fill, IntRectangle bounds);

        internal abstract void FillIntRect(BorderStyle2 fill, int x, int y, int boxWidth, int boxHeight);

        internal abstract void OutlineRectangle(BorderStyle2 fill, LineStyle2 line, IntRectangle bounds);

        internal abstract void OutlineIntRect(BorderStyle2 fill, LineStyle2 line, int x, int y, int boxWidth, int boxHeight);

        internal abstract void StrokeRectangle(LineStyle2 line, IntRectangle bounds);

        internal abstract void StrokeIntRect(LineStyle2 line, int x, int y, int boxWidth, int boxHeight);

        internal abstract bool ContainsRect(IntRectangle bounds);

        internal abstract void AddRect(IntRectangle bounds);

        internal abstract void AddRects(List<IntRectangle> rectangles);

        internal abstract void ClearRects();

        internal abstract void RemoveRect(IntRectangle bounds);

        internal abstract void SetScale(float scaleX, float scaleY, bool option);

        /// <summary>
        /// Only drops the metrics reference, after which HasMetrics returns false; the method is
        /// virtual so subclasses can add their own cleanup.
        /// </summary>
        public virtual void Dispose()
        {
            metrics = null;
        }

        [SpecialName]
        internal ViewMetrics Metrics() => metrics;

        [SpecialName]
        internal float Width() => width;

        [SpecialName]
        internal float Height() => height;

        [SpecialName]
        internal bool HasMetrics() => Metrics() != null;

        [SpecialName]
        internal bool IsMonochrome() => isMonochrome;

        [SpecialName]
        internal bool IsDisplay() => isDisplay;

        [SpecialName]
        internal int ThinWidth() => thinWidth;

        [SpecialName]
        internal int ThinHeight() => thinHeight;

        [SpecialName]
        internal int MediumWidth() => mediumWidth;

        [SpecialName]
        internal int MediumHeight() => mediumHeight;

        [SpecialName]
        internal int ThickWidth() => thickWidth;

        [SpecialName]
        internal int ThickHeight() => thickHeight;

        [SpecialName]
        internal int RenderOrder() => renderOrder;

        [SpecialName]
        internal void SetRenderOrder(int value) { renderOrder = value; }

        [SpecialName]
        internal ViewState CurrentState() => currentState;

        /// <summary>
        /// On non-display targets the color comes back unchanged. On display targets, empty or
        /// transparent colors pass through first. Monochrome mode then forces Black for foreground
        /// and White for background. Otherwise the system colors WindowText and Window become Black
        /// and White, and every other color is returned as given.
        /// </summary>
        internal virtual Color MapColor(Color color, bool foreground)
        {
            if (IsDisplay())
            {
                if (color.IsEmptyOrTransparent)
                    return color;
                if (IsMonochrome())
                {
                    if (!foreground)
                        return Colors.White;
                    return Colors.Black;
                }
                if (color.IsSystemColor)
                {
                    switch (color.KnownColorValue)
                    {
                        case Color.KnownColor.WindowText:
                            color = Colors.Black;
                            break;
                        case Color.KnownColor.Window:
                            {
                                color = Colors.White;
                                break;
                            }
                    }
                }
            }
            return color;
        }

        /// <summary>
        /// Draws a frame of four 3-unit strips around the bounds after Inflate(1, 1). The left and
        /// right strips use the vertical fill over the full height. The top and bottom strips use
        /// the horizontal fill over width + 1 and are drawn last, so they lie over the vertical
        /// strips at the corners.
        /// </summary>
        internal void DrawBorderPair(IntRectangle bounds, BorderStyle2 vertical, BorderStyle2 horizontal)
        {
            bounds.Inflate(1, 1);
            var x = bounds.GetX();
            var y = bounds.GetY();
            var right = bounds.GetRight();
            var bottom = bounds.GetBottom();
            var boxWidth = bounds.GetWidth();
            var boxHeight = bounds.GetHeight();
            FillIntRect(vertical, x, y, 3, boxHeight);
            // The right strip starts at right + 1 - 3; for example, right 30 puts a strip three
            // units wide at x 28.
            FillIntRect(vertical, right + 1 - 3, y, 3, boxHeight);
            FillIntRect(horizontal, x, y, boxWidth + 1, 3);
            FillIntRect(horizontal, x, bottom + 1 - 3, boxWidth + 1, 3);
        }

        /// <summary>
        /// A null line means no outline, so nothing is drawn.
        /// </summary>
        internal void ApplyLine(IntRectangle bounds, LineStyle2 line)
        {
            if (line != null)
                StrokeRectangle(line, bounds);
        }

        /// <summary>
        /// Each call creates a new fill. Kinds const_3, const_11 and const_17 get the system Window
        /// color, const_6 gets the palette silver, and any other kind returns null, so callers get
        /// no fill.
        /// </summary>
        internal virtual BorderStyle2 GetFillForKind(BorderKind kind)
        {
            switch (kind)
            {
                case BorderKind.const_3:
                case BorderKind.const_11:
                case BorderKind.const_17:
                    return CreateSolidFill(SystemColors.Window);
                case BorderKind.const_6:
                    return CreateSolidFill(ColorPalette.SilverColor);
            }
            return null;
        }

        /// <summary>
        /// Modes const_1 and const_9 get a new line in the system WindowText color; all other modes
        /// return null.
        /// </summary>
        internal virtual LineStyle2 GetLineForKind(FillMode2 mode)
        {
            switch (mode)
            {
                case FillMode2.const_1:
                case FillMode2.const_9:
                    return CreateLine(SystemColors.WindowText);
            }
            return null;
        }

        /// <summary>
        /// Example: metrics with Zoom 150 set renderOrder to 150, while null metrics set it to 100.
        /// The display flag stored here decides how the next SetSize computes thicknesses.
        /// </summary>
        internal virtual void SetMetrics(ViewMetrics viewMetrics, bool display, bool monochrome)
        {
            metrics = viewMetrics;
            if (viewMetrics != null)
                renderOrder = viewMetrics.Zoom();
            else
                renderOrder = 100;
            isDisplay = display;
            isMonochrome = monochrome;
        }

        /// <summary>
        /// Display targets scale each thickness from the size and round it, with a floor of 1.
        /// Example with width 720: thinWidth = round(10.0) = 10, mediumWidth = round(5.0) = 5, and
        /// thickWidth = round(2.5) = 2, since Math.Round rounds halves to even. A width of 50 gives
        /// 1 for all three.
        /// </summary>
        internal void SetSize(float newWidth, float newHeight)
        {
            width = newWidth;
            height = newHeight;
            if (!IsDisplay())
            {
                thickHeight = 1;
                thickWidth = 1;
                mediumHeight = 1;
                mediumWidth = 1;
                thinHeight = 1;
                thinWidth = 1;
            }
            else
            {
                thinWidth = Math.Max((int)Math.Round((double)(width * 0.013888888888888888)), 1);
                mediumWidth = Math.Max((int)Math.Round((double)(width * 0.006944444444444444)), 1);
                thickWidth = Math.Max((int)Math.Round((double)(width * 0.003472222222222222)), 1);
                thinHeight = Math.Max((int)Math.Round((double)(height * 0.013888888888888888)), 1);
                mediumHeight = Math.Max((int)Math.Round((double)(height * 0.006944444444444444)), 1);
                thickHeight = Math.Max((int)Math.Round((double)(height * 0.003472222222222222)), 1);
            }
        }

        /// <summary>
        /// Saves the current state, switches to Visible and notifies OnStateChanged. Only one level
        /// is kept, so a second PushState before PopState overwrites the saved state with Visible.
        /// </summary>
        internal void PushState()
        {
            savedState = currentState;
            currentState = ViewState.Visible;
            OnStateChanged(ViewState.Visible);
        }

        /// <summary>
        /// Restores the saved state by assigning it to currentState and passing it to
        /// OnStateChanged.
        /// </summary>
        internal void PopState() => OnStateChanged(currentState = savedState);

        /// <summary>
        /// Hook called after currentState has changed; the base version does nothing.
        /// </summary>
        protected virtual void OnStateChanged(ViewState state)
        {
        }
}
