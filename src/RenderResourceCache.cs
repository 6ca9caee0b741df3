/*
 * Reuses GDI+ pens, fonts, brushes and string formats across drawing calls, so equal requests get
 * the same object. Each lookup first checks the last item it returned of that kind, then scans
 * that kind's list. Only on a miss does it create and store a new item, which becomes the new last
 * item. Gradient brushes are instead keyed by their state holder in a dictionary. The cache owns
 * everything it stores and frees it all in Dispose, so callers should not dispose the objects it
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using SpreadsheetGear.Shapes;

internal class RenderResourceCache : IDisposable
{
	/// <summary>
	/// Returns a pen with the requested color, width, cap, join and dash style; the lastPen check
	/// lets repeated requests for the same pen skip the list scan.
	/// </summary>
	internal Pen GetPen(Color color, float width, LineCap lineCap, LineJoin lineJoin, LineDashStyle lineDashStyle)
	{
		if (!this.PenMatches(this.lastPen, color, width, lineCap, lineJoin, lineDashStyle))
		{
			using (List<Pen>.Enumerator enumerator = this.pens.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Pen pen = enumerator.Current;
					if (this.PenMatches(pen, color, width, lineCap, lineJoin, lineDashStyle))
					{
						// A pen found in the list also becomes the shortcut for the next call.
						return this.lastPen = pen;
					}
				}
			}
			// On a miss the new pen is stored, so later equal requests reuse it.
			this.lastPen = ShapeGeometry.CreatePen(color, width, lineCap, lineJoin, lineDashStyle);
			this.pens.Add(this.lastPen);
		}
		return this.lastPen;
	}

	internal TextMetrics GetFont(string fontName, float size, FontStyle2 style)
	{
		if (!this.FontMatches(this.lastFont, fontName, size, style))
		{
			foreach (TextMetrics metrics in this.fonts)
			{
				if (this.FontMatches(metrics, fontName, size, style))
				{
					return this.lastFont = metrics;
				}
			}
			// The font is wrapped, with this cache's graphics context, into a TextMetrics that
			// FontMatches later compares by MaxWidth, Alignment and Text.
			Font font = CachedFont.CreateFont(fontName, size, (FontStyle)style, 0);
			this.lastFont = new TextMetrics(this.graphics, font, fontName, size, style);
			this.fonts.Add(this.lastFont);
		}
		return this.lastFont;
	}

	internal BorderStyle2 GetHatchBrush(HatchStyle hatchStyle, Color foreColor, Color backColor)
	{
		if (!this.HatchBrushMatches(this.lastHatchBrush, hatchStyle, foreColor, backColor))
		{
			using (List<BrushFill>.Enumerator enumerator = this.hatchBrushes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BrushFill fill = enumerator.Current;
					if (this.HatchBrushMatches(fill, hatchStyle, foreColor, backColor))
					{
						return this.lastHatchBrush = fill;
					}
				}
			}
			this.lastHatchBrush = new BrushFill(new HatchBrush(hatchStyle, foreColor, backColor));
			this.hatchBrushes.Add(this.lastHatchBrush);
		}
		return this.lastHatchBrush;
	}

	internal BorderStyle2 GetBrush(IStateHolder holder)
	{
		bool cacheable;
		BorderStyle2 result;
		// Only holders whose IsGradient is true are cached, keyed by the holder itself. On a hit,
		// CopySettings applies the holder's current settings to the stored brush before it is
		// returned.
		if ((cacheable = holder.IsGradient()) && this.brushes.TryGetValue(holder, out result))
		{
			holder.CopySettings(result);
		}
		else
		{
			// Brushes for non-gradient holders are built fresh on every call and never stored, so
			// Dispose does not free them. TryGetValue runs before Add, so Add never meets a
			// duplicate key.
			result = holder.CreateBrush();
			if (cacheable)
			{
				this.brushes.Add(holder, result);
			}
		}
		return result;
	}

	internal BorderStyle2 GetSolidBrush(Color color)
	{
		if (!this.SolidBrushMatches(this.lastSolidBrush, color))
		{
			using (List<BrushFill>.Enumerator enumerator = this.solidBrushes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					BrushFill fill = enumerator.Current;
					if (this.SolidBrushMatches(fill, color))
					{
						return this.lastSolidBrush = fill;
					}
				}
			}
			this.lastSolidBrush = new BrushFill(new SolidBrush(color));
			this.solidBrushes.Add(this.lastSolidBrush);
		}
		return this.lastSolidBrush;
	}

	internal StringFormat GetStringFormat(StringAlignment alignment, StringAlignment lineAlignment, StringFormatFlags formatFlags, StringTrimming trimming)
	{
		if (!this.StringFormatMatches(this.lastStringFormat, alignment, lineAlignment, formatFlags, trimming))
		{
			using (List<StringFormat>.Enumerator enumerator = this.stringFormats.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					StringFormat stringFormat = enumerator.Current;
					if (this.StringFormatMatches(stringFormat, alignment, lineAlignment, formatFlags, trimming))
					{
						return this.lastStringFormat = stringFormat;
					}
				}
			}
			// The flags go to the constructor; the other three values are set afterward, so
			// StringFormatMatches finds this object for the same four values.
			this.lastStringFormat = new StringFormat(formatFlags);
			this.lastStringFormat.Alignment = alignment;
			this.lastStringFormat.LineAlignment = lineAlignment;
			this.lastStringFormat.Trimming = trimming;
			this.stringFormats.Add(this.lastStringFormat);
		}
		return this.lastStringFormat;
	}

	internal RenderResourceCache(GraphicsContext graphics)
	{
		this.graphics = graphics;
		this.pens = new List<Pen>();
		this.fonts = new List<TextMetrics>();
		this.brushes = new Dictionary<IStateHolder, BorderStyle2>();
		this.hatchBrushes = new List<BrushFill>();
		this.solidBrushes = new List<BrushFill>();
		this.stringFormats = new List<StringFormat>();
	}

	private bool PenMatches(Pen pen, Color color, float width, LineCap lineCap, LineJoin lineJoin, LineDashStyle lineDashStyle)
	{
		// Colors compare by ToArgb, so a named color equals the same ARGB value. The width must
		// match as an exact float, and lineCap must match both the start and end caps.
		bool flag = pen != null && pen.Color.ToArgb() == color.ToArgb() && pen.Width == width && pen.StartCap == lineCap && pen.EndCap == lineCap && pen.LineJoin == lineJoin;
		if (flag)
		{
			DashStyle dashStyle;
			float[] pattern;
			ShapeGeometry.ToDashStyle(lineDashStyle, out dashStyle, out pattern);
			// The dash pattern is compared only for custom dash styles; preset styles match on
			// DashStyle alone.
			if ((flag = (pen.DashStyle == dashStyle)) && dashStyle == DashStyle.Custom)
			{
				flag = ColorPalette.AreFloatArraysEqual(pen.DashPattern, pattern);
			}
		}
		return flag;
	}

	private bool FontMatches(TextMetrics metrics, string fontName, float size, FontStyle2 style)
	{
		// string.Equals compares fontName ordinally and case-sensitively.
		return metrics != null && metrics.MaxWidth() == size && metrics.Alignment() == style && string.Equals(metrics.Text(), fontName);
	}

	private bool HatchBrushMatches(BrushFill fill, HatchStyle hatchStyle, Color foreColor, Color backColor)
	{
		return fill != null && fill.GetHatchBrush().ForegroundColor.ToArgb() == foreColor.ToArgb() && fill.GetHatchBrush().BackgroundColor.ToArgb() == backColor.ToArgb() && fill.GetHatchBrush().HatchStyle == hatchStyle;
	}

	private bool SolidBrushMatches(BrushFill fill, Color color)
	{
		return fill != null && fill.GetSolidBrush().Color.ToArgb() == color.ToArgb();
	}

	private bool StringFormatMatches(StringFormat stringFormat, StringAlignment alignment, StringAlignment lineAlignment, StringFormatFlags formatFlags, StringTrimming trimming)
	{
		return stringFormat != null && (stringFormat.Alignment == alignment && stringFormat.LineAlignment == lineAlignment && stringFormat.FormatFlags == formatFlags && stringFormat.Trimming == trimming);
	}

	public void Dispose()
	{
		// Every stored pen, font, cached brush and string format is disposed, and then each
		// collection is emptied.
		for (int i = 0; i < this.pens.Count; i++)
		{
			this.pens[i].Dispose();
		}
		for (int j = 0; j < this.fonts.Count; j++)
		{
			this.fonts[j].Dispose();
		}
		using (Dictionary<IStateHolder, BorderStyle2>.Enumerator enumerator = this.brushes.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<IStateHolder, BorderStyle2> keyValuePair = enumerator.Current;
				keyValuePair.Value.Dispose();
			}
		}
		for (int k = 0; k < this.hatchBrushes.Count; k++)
		{
			this.hatchBrushes[k].Dispose();
		}
		for (int l = 0; l < this.solidBrushes.Count; l++)
		{
			this.solidBrushes[l].Dispose();
		}
		for (int m = 0; m < this.stringFormats.Count; m++)
		{
			this.stringFormats[m].Dispose();
		}
		this.pens.Clear();
		this.fonts.Clear();
		this.brushes.Clear();
		this.hatchBrushes.Clear();
		this.solidBrushes.Clear();
		this.stringFormats.Clear();
	}

	private GraphicsContext graphics;

	private List<Pen> pens;

	private List<TextMetrics> fonts;

	/// <summary>
	/// Keyed by state holder; holds only gradient brushes.
	/// </summary>
	private Dictionary<IStateHolder, BorderStyle2> brushes;

	private List<BrushFill> hatchBrushes;

	private List<BrushFill> solidBrushes;

	private List<StringFormat> stringFormats;

	/// <summary>
	/// Each last field holds the most recent result of its kind and is checked before that kind's
	/// list.
	/// </summary>
	private Pen lastPen;

	private TextMetrics lastFont;

	private BrushFill lastHatchBrush;

	private BrushFill lastSolidBrush;

	private StringFormat lastStringFormat;
}
