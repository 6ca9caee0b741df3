/*
 * Configures a chart text element, such as a title, from either a text frame or a font plus a
 * content string, and then sizes it. ApplyTextFrame or ApplyFont must run before ApplyLayout,
 * because ApplyLayout reads the IsSelected and IsClipped states that ApplyTitleFlags derives from
 * the rotation and TitleFlags. ApplyTextFrameLayout and ApplyFontLayout run both steps in that
 * order. Painting runs through PaintWith, which clears IsEnabled before handing off to the base
 * class. The IEnumSource members use GetBounds for the kind, the selection handles and the hit
 * test.
 */
using SpreadsheetGear;
using SpreadsheetGear.Charts;
using SpreadsheetGear.Shapes;
using System;
using System.Globalization;

internal abstract class LayoutElement : ShapeElement, IEnumSource
{
    [System.Runtime.CompilerServices.SpecialName]
    protected abstract ChartElementKind GetKind();

    internal void ApplyTextFrame(ITextFrame textFrame, int rotation, TitleFlags flags)
    {
        base.Reset();
        this.LoadTextFrame(textFrame);
        this.ApplyTitleFlags(rotation, flags);
    }

    internal void ApplyFont(IFont font, string content, int rotation, TitleFlags flags)
    {
        // Content is set before ApplyTitleFlags because the WrapAtBreaks branch scans get_Content.
        base.Reset();
        this.ApplyFont(font);
        this.set_Content(content);
        this.ApplyTitleFlags(rotation, flags);
    }

    private void ApplyTitleFlags(int rotation, TitleFlags flags)
    {
        this.set_HorizontalAlign(HAlign.Center);
        this.set_VerticalAlign(VAlign.Top);
        // Rotation is set before get_IsRotated and get_IsUnrotated are read, so both reflect the new
        // angle.
        this.set_Rotation(rotation);
        bool isRotated = this.get_IsRotated();
        bool isUnrotated = this.get_IsUnrotated();
        bool wrap = false;
        bool clip = (flags & TitleFlags.Clip) != 0;
        // AlwaysWrap is tested first, so it overrides WrapAtBreaks and ClipIfSingleWord.
        if ((flags & TitleFlags.AlwaysWrap) != 0)
        {
            wrap = true;
        }
        else if ((flags & TitleFlags.WrapAtBreaks) != 0)
        {
            // The scan stops at the first whitespace or dash-punctuation character. For
            // "Net-Sales", the '-' sets wrap. For "Revenue", wrap stays false, and
            // ClipIfSingleWord would then force clipping. Empty content exits the loop at once
            // with wrap false.
            string text = this.get_Content();
            int i = 0;
            while (!wrap)
            {
                if (i >= text.Length) break;
                char c = text[i++];
                if (char.IsWhiteSpace(c))
                {
                    wrap = true;
                }
                else
                {
                    UnicodeCategory unicodeCategory = char.GetUnicodeCategory(c);
                    if (unicodeCategory == UnicodeCategory.DashPunctuation)
                    {
                        wrap = true;
                    }
                }
            }
            if (!wrap && (flags & TitleFlags.ClipIfSingleWord) != 0)
            {
                clip = true;
            }
        }
        // An unselected element is always clipped. A selected one is clipped only through the Clip
        // flag or the single-word rule. IsOutlined follows wrap alone, not rotation.
        bool selected = wrap || isRotated || isUnrotated;
        this.set_IsSelected(selected);
        this.set_IsGrouped(selected);
        this.set_IsClipped(!selected || clip);
        this.set_IsSticky((flags & TitleFlags.Sticky) != 0);
        this.set_IsRelative((flags & TitleFlags.Relative) != 0);
        this.set_IsPlaced((flags & TitleFlags.Unplaced) == 0);
        this.set_IsOutlined(wrap);
    }

    internal void ApplyLayout(RenderContext context, double widthLimit, double width)
    {
        // Only selected elements take the width limit and width passed in.
        if (this.get_IsSelected())
        {
            this.set_WidthLimit(widthLimit);
            this.set_Width(width);
        }
        // The element is flipped when it is not clipped, or when both sizes are exactly zero.
        this.set_IsFlipped(!this.get_IsClipped() || (widthLimit == 0.0 && width == 0.0));
        this.AcceptVisitor(context);
        // Unselected elements are sized from whatever WidthLimit and Width hold after the visitor,
        // rounded up. WidthLimit gives the width and Width gives the height, so 12.2 by 7.0 gives
        // 13 by 7.
        if (!this.get_IsSelected())
        {
            this.SetWidth((int)Math.Ceiling(this.get_WidthLimit()));
            this.SetHeight((int)Math.Ceiling(this.get_Width()));
        }
    }

    internal void ApplyTextFrameLayout(RenderContext context, ITextFrame textFrame, int rotation, double widthLimit, double width, TitleFlags flags)
    {
        this.ApplyTextFrame(textFrame, rotation, flags);
        this.ApplyLayout(context, widthLimit, width);
    }

    internal void ApplyFontLayout(RenderContext context, IFont font, string content, int rotation, double widthLimit, double width, TitleFlags flags)
    {
        this.ApplyFont(font, content, rotation, flags);
        this.ApplyLayout(context, widthLimit, width);
    }

    internal virtual void ApplyChartFormat(ChartUpdateContext updateContext)
    {
        // Fill and line are painted only at the Currency edit stage. Every other stage leaves the
        // element untouched.
        FormatKind @enum = updateContext.GetEditStage();
        if (@enum != FormatKind.Currency)
        {
            return;
        }
        // The format comes from the virtual GetChartFormat, whose base version returns null.
        IChartFormat chartFormat = this.GetChartFormat();
        this.ApplyFillAndLine(updateContext, chartFormat.Fill, chartFormat.Line);
    }

    /// <summary>
    /// The fill is built against the element's own bounds, and painting goes through the PaintWith
    /// override, so IsEnabled is cleared first.
    /// </summary>
    internal void ApplyFillAndLine(ChartUpdateContext updateContext, IFillFormat fillFormat, ILineFormat lineFormat)
    {
        RenderContext gpCanvas = updateContext.GetRenderer();
        BorderStyle2 fill = updateContext.CreateDefaultFill(fillFormat, this.GetBounds());
        LineStyle2 lineUnion = updateContext.CreateLineStyle(lineFormat);
        this.PaintWith(gpCanvas, fill, lineUnion);
    }

    internal override void Render(RenderContext context)
    {
        this.set_IsEnabled(false);
        base.Render(context);
    }

    internal override void PaintWith(RenderContext context, BorderStyle2 fill, LineStyle2 line)
    {
        this.set_IsEnabled(false);
        base.PaintWith(context, fill, line);
    }

    [System.Runtime.CompilerServices.SpecialName]
    protected virtual IChartFormat GetChartFormat()
    {
        return null;
    }

    [System.Runtime.CompilerServices.SpecialName]
    ChartElementKind IEnumSource.GetElementKind()
    {
        return this.GetKind();
    }

    /// <summary>
    /// Handles and hit testing use the same GetBounds rectangle.
    /// </summary>
    void IEnumSource.AddHandles(SelectionHandles handles)
    {
        handles.AddHandlesWithFlags(this.GetBounds(), DrawFlags.Bounds, false);
    }

    bool IEnumSource.HitTest(int x, int y)
    {
        return this.GetBounds().Contains(x, y);
    }
}
