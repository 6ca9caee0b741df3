/*
 * Records a font, text, width limit and alignment for later layout, and converts the font family's
 * design-unit metrics into line height, ascent and descent in device pixels using the surface's
 * vertical DPI. The ellipsis width is measured on first request and cached. The object owns the
 * font, since Dispose disposes it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

internal class TextMetrics : IDisposable
{
	private Font font;

	private string text;

	private FontStyle2 alignment;

	private float maxWidth;

	private double lineHeight;

	private double ascent;

	private double descent;

	private SizeF ellipsisSize;

	internal TextMetrics(GraphicsContext context, Font font, string text, float maxWidth, FontStyle2 alignment)
	{
		this.font = font;
		this.text = text;
		this.maxWidth = maxWidth;
		this.alignment = alignment;
		Graphics graphics = context.GetGraphics();
		FontFamily fontFamily = font.FontFamily;
		FontStyle style = font.Style;
		// Point size converted to pixels, e.g. 12 points at 96 DPI gives 12 × 96 / 72 = 16.
		double emSize = (double)font.SizeInPoints * (double)graphics.DpiY / 72.0;
		int emHeight = fontFamily.GetEmHeight(style);
		int lineSpacing = fontFamily.GetLineSpacing(style);
		int cellAscent = fontFamily.GetCellAscent(style);
		int cellDescent = fontFamily.GetCellDescent(style);
		// Design units scale by em size over em height, e.g. line spacing 2400 with em height 2000
		// at 16 pixels gives 19.2.
		lineHeight = emSize * lineSpacing / emHeight;
		ascent = emSize * cellAscent / emHeight;
		descent = emSize * cellDescent / emHeight;
	}

	internal Font Font()
	{
		return font;
	}

	internal double Ascent()
	{
		return ascent;
	}

	internal double Descent()
	{
		return descent;
	}

	internal double LineSpacing()
	{
		return lineHeight;
	}

	internal string Text()
	{
		return text;
	}

	internal float MaxWidth()
	{
		return maxWidth;
	}

	internal FontStyle2 Alignment()
	{
		return alignment;
	}

	public void Dispose()
	{
		font.Dispose();
		font = null;
		text = null;
	}

	internal float MeasureEllipsisWidth(GraphicsContext context)
	{
		// A default SizeF is empty, so the first call measures "..." and later calls reuse the
		// stored size.
		if (ellipsisSize.IsEmpty)
		{
			ellipsisSize = context.GetGraphics().MeasureString("...", Font(), 0, GdiRenderer.MeasureStringFormat);
		}
		return ellipsisSize.Width;
	}
}
