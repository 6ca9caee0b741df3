/*
 * Measures and draws the text of a shape element through a shared GraphicsContext. MeasureCell
 * works out the text's size and how many characters and lines fit, then stores them on the
 * element: LeftLimit and Left hold the unrotated text size, WidthLimit and Width the rotated
 * bounds, Level the characters fitted and Padding the lines. DrawText reads those values back to
 * place the text, to cut it short with three dots when it was snapped, and to size a rotated box,
 * so the values it draws from are those of the latest MeasureCell. DrawCell wraps DrawText with
 * background, optional clip and outline, and LayRuns serves both methods for text of several
 * styles, measuring only when given no fill.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;

internal class CellTextRenderer
{
	/// <summary>
	/// Every metric, renderer, Graphics, clip and transform this class uses comes through this one
	/// context.
	/// </summary>
	private GraphicsContext context;
	internal CellTextRenderer(GraphicsContext context)
	{
		this.context = context;
	}

	/// <summary>
	/// Painting order is background, then text, then outline, so the outline lies over the text;
	/// text is drawn only for auto-sized elements.
	/// </summary>
	internal void DrawCell(ShapeElement element, BorderStyle2 border, LineStyle2 line)
	{
		int left = element.Left();
		int top = element.Top();
		int width = element.Width();
		int height = element.Height();
		this.GetContext().FillBackground(border, left, top, width, height);
		if (element.get_IsAutoSized())
		{
			// Read once so that the PopClip below pairs with the PushClip, whatever state DrawText
			// leaves behind.
			bool placed = element.get_IsPlaced();
			if (placed)
			{
				// The clip starts one pixel in on the top and left, where DrawText puts the text,
				// and keeps the text's full width there, so a box as wide as its text cuts none.
				IntRectangle clip = IntRectangle.Empty;
				clip.SetX(left + 1);
				clip.SetY(top + 1);
				clip.SetWidth(width);
				// One less than the height keeps the clip's bottom at top + height, the cell's own
				// bottom edge.
				clip.SetHeight(height - 1);
				this.GetContext().PushClip(clip);
			}
			this.DrawText(element);
			if (placed)
			{
				this.GetContext().PopClip();
			}
		}
		this.GetContext().DrawOutline(line, left, top, width, height);
	}

	/// <summary>
	/// Has three paths: a selected element is fitted into the available box and marked snapped when
	/// not all of its characters fit; an unselected unrotated one stacks one character per line;
	/// any other unselected one is a single unwrapped line. The available box is read from
	/// WidthLimit and Width, the bounds left by the last measurement, before they are overwritten.
	/// </summary>
	internal void MeasureCell(ShapeElement element)
	{
		ElementKind kind = element.GetElementKind();
		GdiRenderer renderer = this.GetRenderer();
		TextMetrics metrics = this.GetContext().GetTextMetrics(element);
		System.Drawing.Font font = metrics.Font();
		double lineSpacing = metrics.LineSpacing();
		string text = element.get_Content();
		bool selected = element.get_IsSelected();
		bool clipped = element.get_IsClipped();
		bool rotated = element.get_IsRotated();
		bool unrotated = element.get_IsUnrotated();
		bool outlined = element.get_IsOutlined();
		float rotation = element.get_ReverseRotation();
		DoublePoint size = DoublePoint.Empty;
		int charCount;
		int lineCount;
		double availableWidth;
		double availableHeight;
		// A clipped element gets a zero box; in the stacked path that makes the line count the
		// whole text length.
		if (!clipped)
		{
			availableWidth = element.get_WidthLimit();
			availableHeight = element.get_Width();
		}
		else
		{
			availableWidth = 0.0;
			availableHeight = 0.0;
		}
		double textWidth;
		double textHeight;
		double boundsWidth;
		double boundsHeight;
		if (selected)
		{
			if (unrotated)
			{
				int length = text.Length;
				int minLines = 1;
				if (availableHeight > 0.0)
				{
					// Whole lines that fit the height: a height of 50 with spacing 15 gives 3.
					lineCount = (int)(availableHeight / lineSpacing);
				}
				else
				{
					lineCount = length;
				}
				lineCount = Math.Min(lineCount, length);
				// Clamped between one and the text length, so empty text still counts one line.
				lineCount = Math.Max(lineCount, minLines);
				// Stacked text holds one character per line, so characters fitted equal lines.
				charCount = lineCount;
				size.X(renderer.GetMaxCharWidth(text, lineCount, font));
				size.Y(lineSpacing * lineCount);
			}
			else
			{
				if (!clipped)
				{
					if (rotated && !element.get_IsSticky())
					{
						ColorPalette.GetRotatedSize(rotation, ref availableWidth, ref availableHeight);
					}
					// At least one and a half line spacings high so one line can fit: spacing 12
					// gives at least 18.
					availableHeight = Math.Max(lineSpacing * 1.5, availableHeight);
				}
				System.Drawing.StringFormat format = GdiRenderer.LineLimitStringFormat;
				size = renderer.MeasureStringInBox(text, font, availableWidth, availableHeight, format, out charCount, out lineCount);
				// Text of several styles takes its size and line count from LayRuns, measured with
				// no fill; the character count stays that of MeasureStringInBox.
				if (element.get_StyleIndex() > 1)
				{
					size = this.LayRuns(element, FloatRectangle.Empty, (float)availableWidth, null, out lineCount);
				}
				// When nothing fits, the text becomes empty and every count zero, so the check
				// below cannot mark it snapped.
				if (lineCount == 0 || charCount == 0 || size.X() < 1.0 || size.Y() < 1.0)
				{
					text = "";
					int none = 0;
					charCount = 0;
					lineCount = none;
					size = DoublePoint.Empty;
				}
			}
			// Fewer characters fitted than the text holds: DrawText will cut it short with three
			// dots.
			if (charCount < text.Length)
			{
				element.set_IsSnapped(true);
				if (!unrotated && element.get_IsRelative())
				{
					// A single relative line is aligned left; a longer one stops being relative,
					// and IsPlaced then becomes true, so DrawCell clips it.
					if (lineCount == 1)
					{
						element.set_HorizontalAlign(HAlign.Left);
					}
					else
					{
						element.set_IsRelative(false);
					}
					element.set_IsPlaced(!element.get_IsRelative());
				}
			}
		}
		else if (unrotated)
		{
			// Unselected stacked text keeps every character, one per line, with no limit.
			lineCount = (charCount = text.Length);
			size.X(renderer.GetMaxCharWidth(text, lineCount, font));
			size.Y(lineSpacing * lineCount);
		}
		else
		{
			lineCount = 1;
			charCount = text.Length;
			// Outlined text copies the current bounds into the text size and returns, leaving
			// counts, bounds and pixel size as they were.
			if (outlined)
			{
				element.set_LeftLimit(element.get_WidthLimit());
				element.set_Left(element.get_Width());
				element.set_IsFixed(false);
				return;
			}
			size = renderer.MeasureFormatted(text, font, (int)availableWidth, GdiRenderer.NoWrapStringFormat);
			// Unwrapped text is always exactly one line high, whatever height the measurement
			// returned: that of its tallest run when it has runs.
			size.Y(lineSpacing);
			if (element.get_StyleIndex() > 1)
			{
				size = this.LayRuns(element, FloatRectangle.Empty, 0f, null, out lineCount);
			}
		}
		if (size.IsEmpty())
		{
			double zero = 0.0;
			boundsHeight = 0.0;
			boundsWidth = 0.0;
			textHeight = 0.0;
			textWidth = zero;
		}
		else
		{
			textWidth = boundsWidth = size.X();
			textHeight = (boundsHeight = size.Y());
			// The text size stays unrotated, while the bounds become the size of the rotated text.
			if (rotated)
			{
				renderer.TransformPoint(rotation, ref boundsWidth, ref boundsHeight);
			}
		}
		element.set_LeftLimit(textWidth);
		element.set_Left(textHeight);
		element.set_WidthLimit(boundsWidth);
		element.set_Width(boundsHeight);
		if (selected)
		{
			// Only a selected element changes pixel size, rounded up: 40.2 becomes 41.
			element.SetWidth((int)Math.Ceiling(boundsWidth));
			element.SetHeight((int)Math.Ceiling(boundsHeight));
		}
		// With no line spacing both counts are stored as zero.
		if (lineSpacing > 0.0)
		{
			element.set_Level(charCount);
			element.set_Padding(lineCount);
		}
		else
		{
			ShapeElement target = element;
			element.set_Padding(0);
			target.set_Level(0);
		}
		if (kind == ElementKind.Comment)
		{
			element.set_Effects(new Vector4D(0.0, 0.0, -10.0, 0.0));
		}
		element.set_IsFixed(false);
	}

	/// <summary>
	/// Works out a box and a string format, turns the context for rotated text, picks the fill,
	/// shortens snapped text and draws it in one of three ways. Grouped elements use their own box
	/// inset one pixel; others place a box of the measured bounds by their alignment.
	/// </summary>
	internal void DrawText(ShapeElement element)
	{
		GdiRenderer renderer = this.GetRenderer();
		ElementKind kind = element.GetElementKind();
		float left = element.Left();
		float top = element.Top();
		float width = element.Width();
		float height = element.Height();
		float right = element.Right();
		float bottom = element.Bottom();
		bool rotated = element.get_IsRotated();
		bool unrotated = element.get_IsUnrotated();
		bool hasCharacters = element.get_HasCharacters();
		float rotation = element.get_ReverseRotation();
		System.Drawing.StringFormat format;
		FloatRectangle bounds = FloatRectangle.Empty;
		bool fitToBounds;
		if (element.get_IsGrouped())
		{
			bounds.SetX(left + 1f);
			bounds.SetY(top + 1f);
			bounds.SetWidth(width);
			bounds.SetHeight(height);
			System.Drawing.StringAlignment horizontal = CellTextRenderer.GetHorizontalAlignment(element);
			System.Drawing.StringAlignment vertical = CellTextRenderer.GetVerticalAlignment(element);
			if (unrotated)
			{
				// Stacked characters are always centred across the box.
				horizontal = System.Drawing.StringAlignment.Center;
			}
			else if (rotated && element.get_IsShadowed())
			{
				System.Drawing.StringAlignment newHorizontal = vertical;
				System.Drawing.StringAlignment newVertical = horizontal;
				if (rotation == 90f)
				{
					if (horizontal != System.Drawing.StringAlignment.Near)
					{
						if (horizontal == System.Drawing.StringAlignment.Far)
						{
							newVertical = System.Drawing.StringAlignment.Near;
						}
					}
					else
					{
						newVertical = System.Drawing.StringAlignment.Far;
					}
				}
				else if (rotation == -90f)
				{
					if (vertical != System.Drawing.StringAlignment.Near)
					{
						if (vertical == System.Drawing.StringAlignment.Far)
						{
							newHorizontal = System.Drawing.StringAlignment.Near;
						}
					}
					else
					{
						newHorizontal = System.Drawing.StringAlignment.Far;
					}
				}
				else
				{
					newHorizontal = System.Drawing.StringAlignment.Center;
					newVertical = System.Drawing.StringAlignment.Center;
				}
				horizontal = newHorizontal;
				vertical = newVertical;
			}
			System.Drawing.StringFormatFlags flags = CellTextRenderer.GetFormatFlags(element);
			format = this.GetContext().GetStringFormat(horizontal, vertical, flags, System.Drawing.StringTrimming.None);
			fitToBounds = true;
		}
		else
		{
			element.AcceptVisitor(this.GetContext());
			// The rotated bounds that MeasureCell stored in WidthLimit and Width size the box
			// here.
			float textWidth = (float)element.get_WidthLimit();
			float textHeight = (float)element.get_Width();
			float x;
			switch (element.get_HorizontalAlign())
			{
			case HAlign.Right:
				// Right alignment ends the box at the right edge, without the one-pixel inset used
				// on the left.
				x = right - textWidth;
				break;
			case HAlign.Left:
			default:
				x = left + 1f;
				break;
			case HAlign.Center:
			case HAlign.CenterAcrossSelection:
			case HAlign.Distributed:
				if (element.get_HasSortKey())
				{
					// Centred on the sort key: key 100 and width 40 give x 81.
					x = element.get_SortKey() - textWidth / 2f + 1f;
				}
				else
				{
					// Example: left 10, width 100 and text 40 give x 10 + 1 + 30 = 41.
					x = left + 1f + (width - textWidth) / 2f;
				}
				break;
			}
			float y;
			switch (element.get_VerticalAlign())
			{
			case VAlign.Top:
			case VAlign.Justify:
				y = top;
				break;
			case VAlign.Center:
			case VAlign.Distributed:
				// Example: top 0, height 30 and text 10 give y 11.
				y = top + 1f + (height - textHeight) / 2f;
				break;
			case VAlign.Bottom:
			default:
				y = bottom - textHeight;
				break;
			}
			bounds.SetX(x);
			bounds.SetY(y);
			bounds.SetWidth(textWidth);
			bounds.SetHeight(textHeight);
			if (unrotated)
			{
				System.Drawing.StringAlignment vertical = CellTextRenderer.GetVerticalAlignment(element);
				format = this.GetContext().GetStringFormat(System.Drawing.StringAlignment.Center, vertical, System.Drawing.StringFormatFlags.NoClip, System.Drawing.StringTrimming.None);
				fitToBounds = true;
			}
			else
			{
				System.Drawing.StringAlignment horizontal = CellTextRenderer.GetHorizontalAlignment(element);
				// Near alignment or an element with characters draws without wrapping, from a
				// point unless rotated.
				if (horizontal == System.Drawing.StringAlignment.Near | hasCharacters)
				{
					format = GdiRenderer.NoWrapStringFormat;
					fitToBounds = rotated;
				}
				else
				{
					// Trailing spaces are measured so they count when centring or right-aligning.
					System.Drawing.StringFormatFlags flags = CellTextRenderer.GetFormatFlags(element) | System.Drawing.StringFormatFlags.MeasureTrailingSpaces;
					format = this.GetContext().GetStringFormat(horizontal, System.Drawing.StringAlignment.Near, flags, System.Drawing.StringTrimming.None);
					fitToBounds = true;
				}
			}
		}
		// The transform is pushed here and popped after drawing, so the box and the drawing below
		// work in turned coordinates.
		if (rotated)
		{
			element.AcceptVisitor(this.GetContext());
			ShapeRenderer shape = this.GetContext().CreateLayoutSession(rotation, bounds);
			this.GetContext().PushTransform(shape);
			float x = bounds.GetX();
			float y = bounds.GetY();
			float boundsWidth = bounds.GetWidth();
			float boundsHeight = bounds.GetHeight();
			float textWidth = (float)element.get_LeftLimit();
			float textHeight = (float)element.get_Left();
			// The box shrinks to the unrotated text size, centred in the rotated one: a 20 by 60
			// box with 60 by 20 text moves by -20 in x and 20 in y.
			bounds.SetX(x + (boundsWidth - textWidth) / 2f);
			bounds.SetY(y + (boundsHeight - textHeight) / 2f);
			bounds.SetWidth(textWidth);
			bounds.SetHeight(textHeight);
		}
		TextMetrics metrics = this.GetContext().GetTextMetrics(element);
		System.Drawing.Font font = metrics.Font();
		BorderStyle2 fill = this.GetContext().GetFillStyle(element.get_FillColor());
		// With the default fill, comments take the note fill, buttons and group boxes the control
		// fill, and others keep the element's colour.
		if (element.UsesDefaultFill())
		{
			if (kind != ElementKind.Comment)
			{
				if (kind == ElementKind.Button || kind == ElementKind.GroupBox)
				{
					fill = this.GetContext().GetSystemFillStyle(BorderKind.ControlFill);
				}
			}
			else
			{
				fill = this.GetContext().GetSystemFillStyle(BorderKind.NoteFill);
			}
		}
		string text = element.get_DisplayText();
		if (unrotated)
		{
			int count;
			// Snapped stacked text keeps only the fitted characters, from Level.
			if (element.get_IsSnapped())
			{
				count = element.get_Level();
			}
			else
			{
				count = text.Length;
			}
			text = renderer.JoinLines(text, count, false);
		}
		if (element.get_IsSnapped())
		{
			int count;
			if (unrotated)
			{
				// The three dots make the final count: stacked text keeps its length less one;
				// relative text keeps every fitted character and widens the box by the dots'
				// width; other text keeps four fewer, so Level 10 gives six characters and the
				// dots.
				count = text.Length - 1;
			}
			else if (element.get_IsRelative())
			{
				count = element.get_Level();
				bounds.SetWidth(bounds.GetWidth() + metrics.MeasureEllipsisWidth(this.GetContext()));
			}
			else
			{
				count = element.get_Level() - 4;
			}
			// Never below zero; the capacity of count + 3 leaves room for the dots, and trailing
			// spaces are trimmed before them.
			count = Math.Max(0, count);
			int capacity = count + 3;
			CharBuffer buffer = new CharBuffer(capacity);
			buffer.Append(text, 0, count);
			buffer.TrimEnd();
			buffer.Append('.', 3);
			text = buffer.ToString();
		}
		// Rich text draws each run in its own font and colour.
		if (element.get_StyleIndex() > 1 && !unrotated)
		{
			// Runs wrap only in a box whose format allows wrapping; without a box they are laid
			// from a zero-sized rectangle, so Center puts them half their width to the left of the
			// point.
			bool wraps = fitToBounds && (format.FormatFlags & System.Drawing.StringFormatFlags.NoWrap) == 0;
			int lines;
			this.LayRuns(element, fitToBounds ? bounds : new FloatRectangle(bounds.GetX(), bounds.GetY(), 0f, 0f), wraps ? bounds.GetWidth() : 0f, fill, out lines, format.Alignment, format.LineAlignment);
		}
		else if (fitToBounds)
		{
			this.GetContext().DrawStringInRect(text, font, fill, ShapeGeometry.ToRectangleF(bounds), format);
		}
		else
		{
			this.GetContext().DrawStringAt(text, font, fill, bounds.GetX(), bounds.GetY(), format);
		}
		if (rotated)
		{
			this.GetContext().PopTransform();
		}
	}

	/// <summary>
	/// Lays out the runs of the element's text, each in its own font, left to right in lines that
	/// break at line feeds and, with a wrap width above zero, between words before that width.
	/// With a fill it draws them in bounds by the alignments: a run in the element's colour with
	/// that fill, the others in their own colours. Gives the size of the text.
	/// </summary>
	internal DoublePoint LayRuns(ShapeElement element, FloatRectangle bounds, float wrapWidth, BorderStyle2 fill, out int lineCount, System.Drawing.StringAlignment horizontal = System.Drawing.StringAlignment.Near, System.Drawing.StringAlignment vertical = System.Drawing.StringAlignment.Near)
	{
		CellStyle.CharacterRuns runs = element.get_Formatting();
		List<List<RunPiece>> lines = new List<List<RunPiece>>();
		lines.Add(new List<RunPiece>());
		float lineWidth = 0f;
		float lineHeight = 0f;
		// The line height is that of the tallest font across all runs and is shared by every line.
		for (int i = 0; i < runs.Count; i++)
		{
			System.Drawing.Font font = this.GetContext().GetTextMetrics(runs[i]).Font();
			lineHeight = Math.Max(lineHeight, font.GetHeight(this.GetGraphics()));
			string text = runs[i].DisplayText;
			// Each pass takes either one line feed, which starts a new line, or one word with the
			// spaces after it.
			for (int start = 0, end; start < text.Length; start = end)
			{
				if (text[start] == '\n')
				{
					lines.Add(new List<RunPiece>());
					lineWidth = 0f;
					end = start + 1;
					continue;
				}
				// A word with the spaces after it.
				end = text.IndexOfAny(new[] { ' ', '\n' }, start);
				end = end < 0 ? text.Length : end;
				while (end < text.Length && text[end] == ' ')
				{
					end++;
				}
				RunPiece piece = new RunPiece(runs[i], font, text.Substring(start, end - start), this.GetGraphics());
				if (wrapWidth > 0f && lineWidth > 0f && lineWidth + piece.Width > wrapWidth)
				{
					lines.Add(new List<RunPiece>());
					lineWidth = 0f;
				}
				lines[lines.Count - 1].Add(piece);
				lineWidth += piece.Width;
			}
		}
		float width = 0f;
		foreach (List<RunPiece> line in lines)
		{
			// The text width is that of the widest line, trailing spaces included.
			width = Math.Max(width, RunPiece.LineWidth(line));
		}
		lineCount = lines.Count;
		float height = lineHeight * lineCount;
		// Example: box height 100 and two lines of 15 give 35 from the top when centred.
		float y = bounds.GetY() + (vertical == System.Drawing.StringAlignment.Center ? (bounds.GetHeight() - height) / 2f : (vertical == System.Drawing.StringAlignment.Far ? bounds.GetHeight() - height : 0f));
		// With no fill the loop never runs, so the call only measures.
		for (int i = 0; fill != null && i < lines.Count; i++, y += lineHeight)
		{
			float free = bounds.GetWidth() - RunPiece.LineWidth(lines[i]);
			float x = bounds.GetX() + (horizontal == System.Drawing.StringAlignment.Center ? free / 2f : (horizontal == System.Drawing.StringAlignment.Far ? free : 0f));
			foreach (RunPiece piece in lines[i])
			{
				// A run in the element's colour uses the given fill, which may be a system fill;
				// others get a fill from their own colour.
				BorderStyle2 runFill = piece.Run.FontColor == element.get_FillColor() ? fill : this.GetContext().GetFillStyle(piece.Run.FontColor);
				// Runs of one line share its baseline, near enough as their bottoms.
				this.GetContext().DrawStringAt(piece.Text, piece.Font, runFill, x, y + lineHeight - piece.Font.GetHeight(this.GetGraphics()), RunPiece.Format);
				x += piece.Width;
			}
		}
		return new DoublePoint(width, height);
	}

	/// <summary>
	/// A word of a run, measured in the run's font without the padding GDI+ puts around a string.
	/// </summary>
	private sealed class RunPiece
	{
		/// <summary>
		/// Typographic layout drops the padding; trailing spaces are measured so the gaps between
		/// words add to the line width, and each piece stays on one line.
		/// </summary>
		internal static readonly System.Drawing.StringFormat Format = new System.Drawing.StringFormat(System.Drawing.StringFormat.GenericTypographic) { FormatFlags = System.Drawing.StringFormatFlags.MeasureTrailingSpaces | System.Drawing.StringFormatFlags.NoWrap | System.Drawing.StringFormatFlags.NoClip };

		internal readonly CellStyle Run;

		internal readonly System.Drawing.Font Font;

		internal readonly string Text;

		internal readonly float Width;

		internal RunPiece(CellStyle run, System.Drawing.Font font, string text, System.Drawing.Graphics graphics)
		{
			Run = run;
			Font = font;
			Text = text;
			Width = graphics.MeasureString(text, font, System.Drawing.PointF.Empty, Format).Width;
		}

		/// <summary>
		/// The width of a line is the sum of its pieces' widths, with nothing between them.
		/// </summary>
		internal static float LineWidth(List<RunPiece> line)
		{
			float width = 0f;
			foreach (RunPiece piece in line)
			{
				width += piece.Width;
			}
			return width;
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	private GraphicsContext GetContext()
	{
		return this.context;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private GdiRenderer GetRenderer()
	{
		return this.GetContext().GetRenderer();
	}

	[System.Runtime.CompilerServices.SpecialName]
	private System.Drawing.Graphics GetGraphics()
	{
		return this.GetContext().GetGraphics();
	}

	/// <summary>
	/// Right maps to Far; Center, CenterAcrossSelection and Distributed to Center; Left and
	/// anything else to Near.
	/// </summary>
	private static System.Drawing.StringAlignment GetHorizontalAlignment(ShapeElement element)
	{
		System.Drawing.StringAlignment result;
		switch (element.get_HorizontalAlign())
		{
		case HAlign.Right:
			result = System.Drawing.StringAlignment.Far;
			break;
		case HAlign.Left:
		default:
			result = System.Drawing.StringAlignment.Near;
			break;
		case HAlign.Center:
		case HAlign.CenterAcrossSelection:
		case HAlign.Distributed:
			result = System.Drawing.StringAlignment.Center;
			break;
		}
		return result;
	}

	/// <summary>
	/// Top and Justify map to Near; Center and Distributed to Center; Bottom and anything else to
	/// Far.
	/// </summary>
	private static System.Drawing.StringAlignment GetVerticalAlignment(ShapeElement element)
	{
		System.Drawing.StringAlignment result;
		switch (element.get_VerticalAlign())
		{
		case VAlign.Top:
		case VAlign.Justify:
			result = System.Drawing.StringAlignment.Near;
			break;
		case VAlign.Center:
		case VAlign.Distributed:
			result = System.Drawing.StringAlignment.Center;
			break;
		case VAlign.Bottom:
		default:
			result = System.Drawing.StringAlignment.Far;
			break;
		}
		return result;
	}

	/// <summary>
	/// Outlined elements get NoClip and so may wrap; all others get NoWrap alone, which replaces
	/// NoClip rather than adding to it.
	/// </summary>
	private static System.Drawing.StringFormatFlags GetFormatFlags(ShapeElement element)
	{
		System.Drawing.StringFormatFlags stringFormatFlags = System.Drawing.StringFormatFlags.NoClip;
		if (!element.get_IsOutlined())
		{
			stringFormatFlags = System.Drawing.StringFormatFlags.NoWrap;
		}
		return stringFormatFlags;
	}
}
