/*
 * Drives painting for a WorkbookView. The Open track is rendered into a cached offscreen bitmap,
 * and SetDocument copies that bitmap to the target before drawing the closed, pending, ready and
 * stale tracks straight onto it. CreateRenderState builds each GraphicsContext from the view's
 * theme brushes. The bitmap is re-rendered only when HasOptionSeven returns true. It is dropped on
 * view change and in ReleaseViews, so the next render sizes it anew.
 */
using System;
using System.Drawing;
using SpreadsheetGear.Windows.Forms;

internal class WorkbookCanvas : ViewControllerBase
{
	/// <summary>
	/// Owned by this object; SetBitmap and DisposeBitmap dispose the previous one.
	/// </summary>
	private Bitmap bitmap;

	internal WorkbookCanvas(IApplicationWindow window)
		: base(window)
	{
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Bitmap GetBitmap()
	{
		return bitmap;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetBitmap(Bitmap value)
	{
		if (bitmap != null)
		{
			bitmap.Dispose();
		}
		bitmap = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal WorkbookView GetWorkbookView()
	{
		return (WorkbookView)GetHost();
	}

	/// <summary>
	/// Context for the control's own surface; pending view changes are not applied, and the context
	/// is marked as display.
	/// </summary>
	internal override RenderContext GetDocument()
	{
		return CreateRenderState(GetWorkbookView().CreateGraphics(), false, true);
	}

	/// <summary>
	/// With applyPending set, pending view changes are applied before the context is filled. The
	/// gray slot takes the view's SheetExtraBrush, not the theme's GrayBrush. The context is marked
	/// initialized only after every brush is set.
	/// </summary>
	internal GraphicsContext CreateRenderState(Graphics graphics, bool applyPending, bool isDisplay)
	{
		if (applyPending)
		{
			ApplyPendingView();
		}
		WorkbookView view = GetWorkbookView();
		ThemeBrushes theme = view.Theme;
		GraphicsContext context = new GraphicsContext();
		context.Initialize(graphics, GetRenderResult(), false, false, isDisplay);
		context.SetWorkbookView(view);
		context.SetBackBrush(theme.BackBrush());
		context.SetSelectionBrush(theme.SelectionBrush());
		context.SetFaceBrush(theme.FaceBrush());
		context.SetBorderBrush(theme.BorderBrush());
		context.SetShadowBrush(theme.ShadowBrush());
		context.SetSelectionTextBrush(theme.SelectionTextBrush());
		context.SetSelectionFillBrush(theme.SelectionFillBrush());
		context.SetTextFillBrush(theme.TextFillBrush());
		context.SetHoverBackBrush(theme.HoverBackBrush());
		context.SetHoverBrush(theme.HoverBrush());
		context.SetGrayBrush(view.SheetExtraBrush);
		context.SetPressedBackBrush(theme.PressedBackBrush());
		context.SetPressedBrush(theme.PressedBrush());
		context.SetPressedTextBrush(theme.PressedTextBrush());
		context.SetWindowBrush(theme.WindowBrush());
		context.SetWindowTextBrush(theme.WindowTextBrush());
		context.SetInitialized(true);
		return context;
	}

	internal override void ReleaseViews()
	{
		base.ReleaseViews();
		DisposeBitmap();
	}

	/// <summary>
	/// The view is applied and the bitmap refreshed before the bitmap is copied. Each track method
	/// removes its dirty flag even when the bounds fall outside the context and nothing is drawn.
	/// </summary>
	internal override void SetDocument(RenderContext context)
	{
		GraphicsContext graphicsContext = (GraphicsContext)context;
		ApplyPendingView();
		ResetSelection();
		UpdateBitmap(graphicsContext);
		bool visible = context.ContainsRect(GetBounds());
		if (visible)
		{
			// The bitmap's top-left goes at (GetFirstRow(), GetFirstColumn()), which undoes the
			// shift UpdateBitmap applied when drawing into it.
			graphicsContext.GetGraphics().DrawImageUnscaled(GetBitmap(), GetFirstRow(), GetFirstColumn());
		}
		DrawClosedTrack(context, visible);
		DrawPendingTrack(context, visible);
		DrawReadyTrack(context, visible);
		DrawStaleTrack(context, visible);
		GetHost().UpdateScrollBars();
		FlushPendingChanges();
		GetRefreshState().GetHost().ResetPrimary();
	}

	/// <summary>
	/// Marks a full refresh, then has UpdateBitmap re-render without a caller's context.
	/// </summary>
	internal void ResetState()
	{
		MarkFullRefresh();
		RenderCachedBitmap();
	}

	internal void RenderCachedBitmap()
	{
		UpdateBitmap(null);
	}

	protected override ChartElementBase CreateChartView()
	{
		return new ShapeFactory(this);
	}

	protected override ChartElementBase CreateSheetView()
	{
		return new ViewFactory(this);
	}

	protected override ChartElementBase CreateShapeView()
	{
		return new ObjectFactory(this);
	}

	protected override void OnViewChanged()
	{
		base.OnViewChanged();
		DisposeBitmap();
	}

	private void DisposeBitmap()
	{
		if (bitmap != null)
		{
			bitmap.Dispose();
			bitmap = null;
		}
	}

	/// <summary>
	/// Does nothing unless HasOptionSeven returns true, and removes flag_7 afterwards. A missing
	/// bitmap is sized Max(GetLastRow(),1) by Max(GetLastColumn(),1), so it is at least 1x1 because
	/// Bitmap rejects a zero dimension; an existing bitmap keeps its size.
	/// </summary>
	private void UpdateBitmap(GraphicsContext context)
	{
		if (GetRefreshState().HasOptionSeven())
		{
			if (bitmap == null)
			{
				int width = Math.Max(GetLastRow(), 1);
				int height = Math.Max(GetLastColumn(), 1);
				bitmap = new Bitmap(width, height);
			}
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				// Shifts drawing so the point (GetFirstRow(), GetFirstColumn()) lands at the
				// bitmap origin. With (100, 40), a shape at (110, 45) lands at (10, 5).
				graphics.TranslateTransform(-GetFirstRow(), -GetFirstColumn());
				int num;
				// num is 1 when no context was passed; then a throwaway context is built on the
				// bitmap and disposed. Otherwise the caller's context borrows the bitmap graphics
				// and gets its own graphics back in the finally block.
				Graphics previous = (num = ((context == null) ? 1 : 0)) != 0 ? null : context.GetGraphics();
				try
				{
					if (num != 0)
					{
						context = CreateRenderState(graphics, true, false);
					}
					else
					{
						context.SetGraphics(graphics);
					}
					LoadContent(context, Track.Open);
				}
				finally
				{
					if (num != 0)
					{
						((IDisposable)context).Dispose();
					}
					else
					{
						context.SetGraphics(previous);
					}
				}
			}
			GetRefreshState().RemoveOptions(DirtyFlags.flag_7);
		}
	}

	/// <summary>
	/// Each Draw*Track method draws its track only when visible but always removes its own flag:
	/// flag_8 here, then flag_9, flag_10 and flag_11.
	/// </summary>
	private void DrawClosedTrack(RenderContext context, bool visible)
	{
		if (visible)
		{
			LoadContent(context, Track.Closed);
		}
		GetRefreshState().RemoveOptions(DirtyFlags.flag_8);
	}

	private void DrawPendingTrack(RenderContext context, bool visible)
	{
		if (visible)
		{
			LoadContent(context, Track.Pending);
		}
		GetRefreshState().RemoveOptions(DirtyFlags.flag_9);
	}

	private void DrawReadyTrack(RenderContext context, bool visible)
	{
		if (visible)
		{
			LoadContent(context, Track.Ready);
		}
		GetRefreshState().RemoveOptions(DirtyFlags.flag_10);
	}

	private void DrawStaleTrack(RenderContext context, bool visible)
	{
		if (visible)
		{
			LoadContent(context, Track.Stale);
		}
		GetRefreshState().RemoveOptions(DirtyFlags.flag_11);
	}
}
