/*
 * Groups consecutive polyline segments that share a style and line width into runs, then draws
 * each run. A caller adds one segment at a time with AddSegment, then calls Flush with the point
 * list those segments came from, and repeats. RenderAll then draws every run, and Flush must come
 * first because Render reads each run's point array.
 */
using System.Collections.Generic;

internal class PolylineRun
{
	internal class PolylineRunBuilder
	{
		private List<PolylineRun> runs;

		private PolylineRun currentRun;

		private int flushedCount;

		private int segmentIndex;

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetRunCount()
		{
			return this.runs.Count;
		}

		internal void AddSegment(LineStyle2 style, float lineWidth)
		{
			// A new run starts at the first segment after a flush, or when the style is not
			// equivalent or the width differs; otherwise the current run grows by one segment.
			if (this.currentRun == null || !ColorPalette.AreEquivalentValues(this.currentRun.GetStyle(), style) || this.currentRun.GetLineWidth() != lineWidth)
			{
				PolylineRun run = new PolylineRun();
				this.runs.Add(run);
				run.SetStyle(style);
				run.SetLineWidth(lineWidth);
				// StartIndex counts the run's segments so far, and PendingCount records the index
				// of its first segment. With styles A, A, B the runs end as (count 2, first 0) and
				// (count 1, first 2).
				run.SetStartIndex(1);
				run.SetPendingCount(this.segmentIndex);
				this.currentRun = run;
			}
			else
			{
				this.currentRun.SetStartIndex(this.currentRun.GetStartIndex() + 1);
			}
			this.segmentIndex++;
		}

		internal void Flush(List<GridPoint> points)
		{
			GridPoint[] array = null;
			int i = this.flushedCount;
			int count = this.runs.Count;
			while (i < count)
			{
				if (array == null)
				{
					// One snapshot array is made only when there are runs to fill, and it is
					// shared by every run added since the last flush.
					array = points.ToArray();
				}
				this.runs[i].SetPoints(array);
				i++;
			}
			this.flushedCount = this.GetRunCount();
			// Resetting the segment index and the current run makes the next segment open a new
			// run whose indexes count within the next point list.
			this.segmentIndex = 0;
			this.currentRun = null;
		}

		internal void RenderAll(RenderContext context)
		{
			int count = this.runs.Count;
			for (int i = 0; i < count; i++)
			{
				this.runs[i].Render(context);
			}
		}

		internal void Clear()
		{
			this.runs.Clear();
			this.currentRun = null;
			this.segmentIndex = 0;
			this.flushedCount = 0;
		}

		internal PolylineRunBuilder()
		{
			this.runs = new List<PolylineRun>();
		}
	}

	private LineStyle2 style;

	private GridPoint[] points;

	private int startIndex;

	private int pendingCount;

	private float lineWidth;

	[System.Runtime.CompilerServices.SpecialName]
	internal bool NeedsFlush()
	{
		// This is false only for a zero-width run that starts at segment 0 and covers every
		// segment of its points. For example, four points drawn as three segments in one run go to
		// StrokePolygon; any other run goes to DrawPolyline with its range and width.
		return this.lineWidth != 0f || this.pendingCount != 0 || this.startIndex != this.points.Length - 1;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetStartIndex()
	{
		return this.startIndex;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetStartIndex(int value)
	{
		this.startIndex = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetPendingCount()
	{
		return this.pendingCount;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetPendingCount(int value)
	{
		this.pendingCount = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal LineStyle2 GetStyle()
	{
		return this.style;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetStyle(LineStyle2 value)
	{
		this.style = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal GridPoint[] GetPoints()
	{
		return this.points;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetPoints(GridPoint[] value)
	{
		this.points = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal float GetLineWidth()
	{
		return this.lineWidth;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLineWidth(float value)
	{
		this.lineWidth = value;
	}

	internal void Render(RenderContext context)
	{
		if (this.NeedsFlush())
		{
			context.DrawPolyline(this.style, this.points, this.pendingCount, this.startIndex, this.lineWidth);
		}
		else
		{
			context.StrokePolygon(this.style, this.points);
		}
	}
}
