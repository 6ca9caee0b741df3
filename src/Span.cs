/*
 * A line segment between two integer end points, plus SpanList, a growable list of segments that
 * can be edited by index and stroked onto a RenderContext. Because Span is a struct, SpanList
 * edits an entry by reading a copy, changing it and writing it back.
 */
using System;
using System.Collections.Generic;

internal struct Span
{
	internal class SpanList
	{
		private List<Span> list;

		internal Span this[int index]
		{
			get
			{
				return this.list[index];
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetCount()
		{
			return this.list.Count;
		}

		internal void Clear()
		{
			this.list.Clear();
		}

		internal void ClearAndSetCapacity(int capacity)
		{
			// Clearing first matters, because List.Capacity cannot be set below the current Count
			// and throws ArgumentOutOfRangeException if it is.
			this.Clear();
			this.list.Capacity = capacity;
		}

		internal void DrawAll(RenderContext context, LineStyle2 style)
		{
			// A null style draws nothing.
			if (style != null)
			{
				int count = this.list.Count;
				for (int i = 0; i < count; i++)
				{
					context.StrokeShape(style, this.list[i]);
				}
			}
		}

		internal void DrawShifted(RenderContext context, LineStyle2 style, int shift)
		{
			if (style != null)
			{
				int count = this.list.Count;
				for (int i = 0; i < count; i++)
				{
					Span span = this.list[i];
					context.StrokeShape(style, span);
					int x1 = span.GetX1();
					int y1 = span.GetY1();
					int x2 = span.GetX2();
					int y2 = span.GetY2();
					// After stroking the span, this draws a crossbar reaching shift on each side
					// of its end. A vertical span gets a horizontal bar at y2, and any other span
					// gets a vertical bar at x2; for example, (5, 0)-(5, 10) with shift 3 adds (2,
					// 10)-(8, 10).
					if (x1 == x2)
					{
						x1 = x1 - shift;
						x2 = x2 + shift;
						y1 = y2;
					}
					else
					{
						y1 = y1 - shift;
						y2 = y2 + shift;
						x1 = x2;
					}
					context.StrokeLine(style, x1, y1, x2, y2);
				}
			}
		}

		internal void Add(int x1, int y1, int x2, int y2)
		{
			Span item = Span.Empty;
			item.SetAll(x1, y1, x2, y2);
			this.list.Add(item);
		}

		internal void SetStart(int index, int x1, int y1)
		{
			Span value = this.list[index];
			value.SetX1(x1);
			value.SetY1(y1);
			// The write-back is required, since changing the local copy alone would leave the list
			// entry unchanged.
			this.list[index] = value;
		}

		internal void SetEnd(int index, int x2, int y2)
		{
			Span value = this.list[index];
			value.SetX2(x2);
			value.SetY2(y2);
			this.list[index] = value;
		}

		internal void Resize(int count)
		{
			// Shrinking drops entries from the end. Growing sets the capacity to the exact count
			// and pads with zeroed Span.Empty entries. An equal count changes nothing.
			if (count < this.GetCount())
			{
				this.list.RemoveRange(count, this.GetCount() - count);
			}
			else
			{
				if (this.GetCount() < count)
				{
					this.list.Capacity = count;
					while (this.GetCount() < count)
					{
						this.list.Add(Span.Empty);
					}
				}
			}
		}

		internal SpanList()
		{
			this.list = new List<Span>();
		}
	}

	private int x1;

	private int y1;

	private int x2;

	private int y2;

	internal static readonly Span Empty;

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetX1()
	{
		return this.x1;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetX1(int value)
	{
		this.x1 = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetX2()
	{
		return this.x2;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetX2(int value)
	{
		this.x2 = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetY1()
	{
		return this.y1;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetY1(int value)
	{
		this.y1 = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetY2()
	{
		return this.y2;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetY2(int value)
	{
		this.y2 = value;
	}

	internal void SetAll(int x1, int y1, int x2, int y2)
	{
		this.x1 = x1;
		this.y1 = y1;
		this.x2 = x2;
		this.y2 = y2;
	}

	internal void Translate(int dx, int dy)
	{
		// Both end points move by the same offset.
		this.x1 += dx;
		this.y1 += dy;
		this.x2 += dx;
		this.y2 += dy;
	}

	internal Span(int x1, int y1, int x2, int y2)
	{
		this.x1 = x1;
		this.y1 = y1;
		this.x2 = x2;
		this.y2 = y2;
	}
}
