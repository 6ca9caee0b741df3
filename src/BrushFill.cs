/*
 * Fills shapes and draws text with a single GDI+ brush that this object owns and disposes. Each
 * drawing override gets the Graphics from the given GraphicsContext and passes the stored brush to
 * a matching System.Drawing fill or DrawString call. DrawTextInRect can fall back to cutting long
 * text to 32000 characters, and the switch for that fallback is a static flag shared by every
 * instance.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using SpreadsheetGear;
using SpreadsheetGear.Drawing;

internal class BrushFill : ShapeRendererBase
{
	internal BrushFill(Brush brush)
	{
		this.brush = brush;
	}

	internal Brush GetBrush()
	{
		return this.brush;
	}

	/// <summary>
	/// Only a SolidBrush has a single color to report; hatch and other brush kinds give
	/// Colors.Empty.
	/// </summary>
	internal override SpreadsheetGear.Color GetColor()
	{
		if (this.GetBrush() is System.Drawing.SolidBrush)
		{
			return SpreadsheetGear.Drawing.Color.GetSpreadsheetGearColor((this.GetBrush() as System.Drawing.SolidBrush).Color);
		}
		return SpreadsheetGear.Colors.Empty;
	}

	/// <summary>
	/// The caller must already know the brush kind: a brush that is not a HatchBrush makes this
	/// cast throw InvalidCastException, and GetSolidBrush below does the same for SolidBrush.
	/// </summary>
	internal HatchBrush GetHatchBrush()
	{
		return (HatchBrush)this.brush;
	}

	internal SolidBrush GetSolidBrush()
	{
		return (SolidBrush)this.brush;
	}

	internal override void DrawRectangle(GraphicsContext context, System.Drawing.Rectangle bounds)
	{
		context.GetGraphics().FillEllipse(this.brush, bounds);
	}

	internal override void DrawPath(GraphicsContext context, GraphicsPath path)
	{
		context.GetGraphics().FillPath(this.brush, path);
	}

	internal override void DrawArc(GraphicsContext context, int x, int y, int width, int height, float startAngle, float sweepAngle)
	{
		context.GetGraphics().FillPie(this.brush, x, y, width, height, startAngle, sweepAngle);
	}

	internal override void DrawPolygon(GraphicsContext context, System.Drawing.Point[] points)
	{
		context.GetGraphics().FillPolygon(this.brush, points);
	}

	internal override void DrawPolygonPrecise(GraphicsContext context, System.Drawing.PointF[] points)
	{
		context.GetGraphics().FillPolygon(this.brush, points);
	}

	internal override void FillRectangle2(GraphicsContext context, System.Drawing.Rectangle bounds)
	{
		context.GetGraphics().FillRectangle(this.brush, bounds);
	}

	internal override void FillRectangleF(GraphicsContext context, RectangleF bounds)
	{
		context.GetGraphics().FillRectangle(this.brush, bounds);
	}

	internal override void FillEllipse2(GraphicsContext context, int x, int y, int width, int height)
	{
		context.GetGraphics().FillRectangle(this.brush, x, y, width, height);
	}

	/// <summary>
	/// Disposes the brush handed to the constructor, so whoever created it must not draw with it
	/// afterwards.
	/// </summary>
	internal override void Dispose()
	{
		this.brush.Dispose();
	}

	internal override void DrawTextInRect(string text, System.Drawing.Font font, GraphicsContext context, RectangleF layoutRect, StringFormat format)
	{
		// Text over 32000 characters with the flag off is first drawn in full. If DrawString
		// throws, the text is cut to its first 32000 characters, the flag is set and the loop
		// draws the shorter text; an exception now escapes. Once the flag is set, long text is cut
		// before any attempt.
		while (true)
		{
			try
			{
				if (!truncateLongText || text.Length <= 32000)
				{
					context.GetGraphics().DrawString(text, font, this.brush, layoutRect, format);
					break;
				}
			}
			catch
			{
				if (truncateLongText)
				{
					throw;
				}
			}
			text = text.Substring(0, 32000);
			truncateLongText = true;
		}
	}

	internal override void DrawTextAt(string text, System.Drawing.Font font, GraphicsContext context, float x, float y, StringFormat format)
	{
		context.GetGraphics().DrawString(text, font, this.brush, x, y, format);
	}

	internal override void DrawRectangleCoords(GraphicsContext context, int x, int y, int width, int height)
	{
		context.GetGraphics().FillEllipse(this.brush, x, y, width, height);
	}

	private Brush brush;

	/// <summary>
	/// Static, so one failure on any instance turns on early cutting for every later call in the
	/// process.
	/// </summary>
	private static bool truncateLongText;
}
