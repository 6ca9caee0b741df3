/*
 * Base class for worksheet shape renderers, plus the container that owns them in drawing order.
 * ShapeContainer.Draw reacts to the host's pending view flags by rebuilding the list or forwarding
 * the flags to each shape. Rebuild asks the host to enumerate shapes, while AddShape reuses or
 * creates a renderer per shape and places it at the running insert index. Render paints the shapes
 * in list order with a popped-up shape held back until last, and hit tests walk the list backward
 * so the last drawn shape wins. Each ShapeBase keeps its bound shape, its bounds and its
 * paint-time caches, and its Render translates the context so Paint works in local coordinates.
 */
using System;
using System.Collections.Generic;
internal abstract class ShapeBase : UIElement.ElementBase
{
	internal class ShapeContainer : UIElement.ElementBase
	{
		/// <summary>
		/// Drawing order: index 0 is painted first and HitTest checks from the end, so later
		/// entries sit on top.
		/// </summary>
		private readonly List<ShapeBase> shapes;

		private readonly IShapeSelector host;

		private readonly ShapeLister lister;

		/// <summary>
		/// Container area in view coordinates; AddShape offsets each shape's bounds by its left and
		/// top, and the point queries reject anything outside it.
		/// </summary>
		private IntRectangle bounds;

		/// <summary>
		/// Non-null only while Rebuild runs, which is the only time GetHostLayer returns metrics.
		/// </summary>
		private RenderContext drawContext;

		private bool hasChart;

		private bool hasFormControl;

		private bool isEnabled;

		/// <summary>
		/// Rebuild resets it to 0 and each accepted AddShape advances it, so after a pass it counts
		/// the shapes accepted.
		/// </summary>
		private int insertIndex;

		internal ShapeContainer(IShapeSelector host)
		{
			this.host = host;
			this.shapes = new List<ShapeBase>();
			this.lister = new ShapeLister(this);
			this.isEnabled = true;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetCount()
		{
			return this.shapes.Count;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ShapeBase GetItem(int index)
		{
			return this.shapes[index];
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal IntRectangle GetNextBounds()
		{
			IntRectangle result = this.bounds;
			if (this.isEnabled)
			{
				int value = result.GetX();
				result.SetX(value + 1);
				value = result.GetY();
				result.SetY(value + 1);
				value = result.GetWidth();
				result.SetWidth(value - 1);
				value = result.GetHeight();
				result.SetHeight(value - 1);
			}
			return result;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ViewMetrics GetHostLayer()
		{
			if (this.GetDrawContext() == null)
			{
				return null;
			}
			return this.GetDrawContext().Metrics();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal RenderContext GetDrawContext()
		{
			return this.drawContext;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool HasChart()
		{
			return this.hasChart;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool HasFormControl()
		{
			return this.hasFormControl;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetBoundsLeft()
		{
			return this.bounds.GetX();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetBoundsTop()
		{
			return this.bounds.GetY();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetBoundsRight()
		{
			return this.bounds.GetWidth();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetBoundsBottom()
		{
			return this.bounds.GetHeight();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ShapeLayout GetSheetModel()
		{
			return this.host.GetShapeLayout();
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal ShapeLister GetLister()
		{
			return this.lister;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal IShapeSelector GetHost()
		{
			return this.host;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal void DisableInitialPass(bool disable)
		{
			this.isEnabled = false;
		}

		/// <summary>
		/// Returns null for unsupported shapes, for locked shapes the host does not allow, and for
		/// types without a built-in renderer when the host's CreateCustomShape supplies none.
		/// </summary>
		internal ShapeBase AddShape(SpreadsheetGear.Shapes.IShape shape, IntRectangle shapeBounds, IntRectangle clipBounds)
		{
			ViewFlags flags = this.GetHost().GetViewFlags(false);
			if (!ShapeHelpers2.IsShapeSupported(shape))
			{
				return null;
			}
			if (ShapeHelpers2.IsLockedByObj(shape) && !this.GetHost().IsShapeAllowed(shape))
			{
				return null;
			}
			SpreadsheetGear.Shapes.ShapeType type = shape.Type;
			bool rebuilding;
			ShapeBase item;
			// Under a pending Zoom flag the lookup is skipped, so every shape gets a new renderer
			// appended in enumeration order.
			if ((rebuilding = (flags & ViewFlags.Zoom) != 0))
			{
				item = null;
			}
			else
			{
				item = this.FindShape(shape);
			}
			bool created;
			if (created = (item == null))
			{
				item = this.GetHost().CreateCustomShape(this, shape);
				if (item == null)
				{
					switch (type)
					{
					case SpreadsheetGear.Shapes.ShapeType.Callout:
					case SpreadsheetGear.Shapes.ShapeType.Canvas:
					case SpreadsheetGear.Shapes.ShapeType.Diagram:
					case SpreadsheetGear.Shapes.ShapeType.EmbeddedOLEObject:
					case SpreadsheetGear.Shapes.ShapeType.FreeForm:
						break;
					case SpreadsheetGear.Shapes.ShapeType.AutoShape:
						item = new AutoShapeRenderer(this);
						break;
					case SpreadsheetGear.Shapes.ShapeType.Chart:
						item = new ChartShape(this);
						break;
					case SpreadsheetGear.Shapes.ShapeType.Comment:
					case SpreadsheetGear.Shapes.ShapeType.Line:
					case SpreadsheetGear.Shapes.ShapeType.Picture:
					case SpreadsheetGear.Shapes.ShapeType.TextBox:
						item = new AutoShapeRenderer(this);
						break;
					case SpreadsheetGear.Shapes.ShapeType.FormControl:
						item = this.GetHost().CreateFormControl(this, shape);
						break;
					case SpreadsheetGear.Shapes.ShapeType.Group:
						item = new NullShapeBehavior(this);
						break;
					}
				}
			}
			if (item == null)
			{
				return null;
			}
			if (created)
			{
				item.Bind(shape);
				if (rebuilding)
				{
					this.shapes.Add(item);
				}
				else
				{
					// A new renderer goes at the position matching the number of shapes accepted
					// so far in this pass.
					this.shapes.Insert(this.insertIndex, item);
				}
				// A new renderer has no earlier state, so it receives every view flag instead of
				// only the pending ones.
				flags = ViewFlags.Full;
			}
			item.ApplyFlags(this.GetDrawContext(), flags);
			// Both rectangles arrive relative to the container and are shifted to view
			// coordinates.
			shapeBounds.Offset(this.GetBoundsLeft(), this.GetBoundsTop());
			clipBounds.Offset(this.GetBoundsLeft(), this.GetBoundsTop());
			item.SetBounds2(shapeBounds);
			item.SetClipBounds(clipBounds);
			// Marks the renderer as seen in this pass so that Draw's Headings sweep keeps it.
			item.SetKept(true);
			this.insertIndex++;
			switch (type)
			{
			case SpreadsheetGear.Shapes.ShapeType.Chart:
				this.hasChart = true;
				break;
			case SpreadsheetGear.Shapes.ShapeType.FormControl:
				this.hasFormControl = true;
				break;
			}
			return item;
		}

		internal void Draw(RenderContext context)
		{
			WorkbookContext workbookContext = context.Metrics().Context();
			// Background calculation is suspended for the whole update and restored at the end
			// from the value returned here.
			SpreadsheetGear.Calculation calculation = workbookContext.SuspendBackgroundMode();

			this.Attach(context);
			this.CompleteFrom(context, false);

			ViewFlags viewFlags = this.GetHost().GetViewFlags(true);
			if (viewFlags != 0)
			{
				// Zoom discards every renderer and rebuilds, and Headings rebuilds in place,
				// reusing renderers and dropping those not re-added. Any other flag is only
				// forwarded to each shape.
				if ((viewFlags & ViewFlags.Zoom) != 0)
				{
					this.ClearItems(context, false);
					this.Rebuild(context);
				}
				else if ((viewFlags & ViewFlags.Headings) != 0)
				{
					for (int i = 0; i < this.GetCount(); i++)
					{
						this.shapes[i].SetKept(false);
					}
					this.Rebuild(context);
					// A count above the number accepted means some renderers were not re-added;
					// walking backward removes them without shifting the indices still to be
					// visited.
					if (this.GetCount() > this.insertIndex)
					{
						int j = this.GetCount();
						while (j-- > 0)
						{
							ShapeBase item = this.shapes[j];
							if (!item.IsKept())
							{
								item.Release();
								item.Remove(context, SortOrder2.Custom);
								this.shapes.Remove(item);
							}
						}
					}
				}
				else
				{
					for (int k = 0; k < this.GetCount(); k++)
					{
						this.shapes[k].ApplyFlags(context, viewFlags);
					}
				}
				// Clearing the flags marks this pass as handled, so the next Draw sees no flags
				// unless the host sets new ones.
				this.GetHost().ClearViewFlags(ViewFlags.Full);
			}
			BorderFlag chartFlags = this.GetHost().GetChartFlags();
			if (chartFlags != 0)
			{
				// Only a container holding a chart forwards recalc flags; ChartShape records them,
				// while the base OnRecalc ignores them. The flags are cleared either way.
				if (this.HasChart())
				{
					for (int l = 0; l < this.GetCount(); l++)
					{
						this.shapes[l].OnRecalc(chartFlags);
					}
				}
				this.GetHost().ClearChartFlags(BorderFlag.All);
			}
			this.DetachFrom(context, false);
			workbookContext.SetBackgroundMode(calculation);
		}

		/// <summary>
		/// With a context, it begins the context, wrapped in CompleteFrom and DetachFrom when
		/// render is set. Every renderer is then released and disabled from the end before the list
		/// is emptied, and a null context skips straight to that step.
		/// </summary>
		internal void ClearItems(RenderContext context, bool render)
		{
			if (context != null)
			{
				if (render)
				{
					this.CompleteFrom(context, false);
				}
				context.Begin();
				if (render)
				{
					this.DetachFrom(context, false);
				}
			}
			int index = this.GetCount();
			while (index-- > 0)
			{
				ShapeBase item = this.shapes[index];
				item.Release();
				item.SetEnabled(false);
			}
			this.shapes.Clear();
		}

		internal ShapeBase FindShape(SpreadsheetGear.Shapes.IShape shape)
		{
			for (int i = 0; i < this.GetCount(); i++)
			{
				ShapeBase item = this.shapes[i];
				// Matches by reference to the same shape object.
				if (item.GetShape() == shape)
				{
					return item;
				}
			}
			return null;
		}

		internal ShapeBase HitTest(int x, int y)
		{
			// While Headings or Zoom flags are pending, hit tests report no shape.
			if (!this.IsSuspended() && this.bounds.Contains(x, y))
			{
				int index = this.GetCount();
				while (index-- > 0)
				{
					ShapeBase item = this.shapes[index];
					if (item.HitTest(x, y))
					{
						return item;
					}
				}
			}
			return null;
		}

		internal ShapeBase GetShapeAt(int x, int y)
		{
			if (!this.IsSuspended() && this.bounds.Contains(x, y))
			{
				return this.GetLister().FindShapeAt(x, y);
			}
			return null;
		}

		internal LayoutRegion GetCellAt(int x, int y)
		{
			if (!this.IsSuspended() && this.bounds.Contains(x, y))
			{
				return this.GetLister().FindRegionAt(x, y);
			}
			return LayoutRegion.Empty;
		}

		internal override void Render(RenderContext context)
		{
			// Brings the list up to date through Draw before painting.
			this.Draw(context);
			this.CompleteFrom(context, true);
			int count;
			if ((count = this.GetCount()) > 0)
			{
				context.RemoveRect(this.GetNextBounds());
				bool isDisplay = context.IsDisplay();
				ShapeBase poppedUp = null;
				for (int i = 0; i < count; i++)
				{
					ShapeBase item = this.shapes[i];
					SpreadsheetGear.Shapes.IShape itemShape = item.GetShape();
					if (!isDisplay)
					{
						// When not displaying, a popped-up shape that is not locked is held back
						// and painted after the loop, so it ends up over the others.
						if (((DrawingTypes.ShapeImpl)itemShape).PoppedUp != 0 && !ShapeHelpers2.IsLockedByObj(itemShape))
						{
							poppedUp = item;
						}
						else
						{
							item.Render(context);
						}
					}
					else if (this.GetHost().ShouldPrint(itemShape))
					{
						item.Render(context);
					}
					// Every renderer refreshes its lock-derived state after the pass, whether or
					// not it painted.
					item.RefreshFromShape();
				}
				if (poppedUp != null)
				{
					poppedUp.Render(context);
					poppedUp = null;
				}
				context.ClearRects();
			}
			this.DetachFrom(context, true);
		}

		internal void SetBounds(int x, int y, int width, int height)
		{
			this.bounds.SetX(x);
			this.bounds.SetY(y);
			this.bounds.SetWidth(width);
			this.bounds.SetHeight(height);
		}

		internal bool HasPendingChanges()
		{
			// Only a container that received a form control checks its renderers, and the base
			// HasPendingChange returns false.
			if (this.HasFormControl())
			{
				for (int i = 0; i < this.GetCount(); i++)
				{
					if (this.shapes[i].HasPendingChange())
					{
						return true;
					}
				}
			}
			return false;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private bool IsSuspended()
		{
			ViewFlags flags = this.GetHost().GetViewFlags(false);
			return (flags & ViewFlags.Headings) != 0 || (flags & ViewFlags.Zoom) != 0;
		}

		/// <summary>
		/// Resets the per-pass counters, then lets the host enumerate its shapes with drawContext
		/// set. The finally block clears the context even if enumeration throws, so metrics are
		/// available only during a rebuild.
		/// </summary>
		private void Rebuild(RenderContext context)
		{
			this.drawContext = context;
			try
			{
				this.insertIndex = 0;
				this.hasChart = false;
				this.hasFormControl = false;
				this.GetHost().EnumerateShapes();
			}
			finally
			{
				this.drawContext = null;
			}
		}
	}

	private ShapeBase.ShapeContainer container;
	private SpreadsheetGear.Shapes.IShape shape;
	private SpreadsheetGear.Shapes.ShapeType shapeType;
	private IntRectangle bounds;
	/// <summary>
	/// Used in Render only when it differs from bounds.
	/// </summary>
	private IntRectangle clipBounds;
	/// <summary>
	/// Survival mark for a Headings rebuild pass.
	/// </summary>
	private bool kept;
	private bool layoutDirty;
	private bool isEnabled;
	/// <summary>
	/// fillVisible and lineWidth are filled in by the fill and line output methods during painting
	/// and read later by hit testing.
	/// </summary>
	private bool fillVisible;
	private int lineWidth;
	internal abstract void Release();
	internal abstract bool HitTest(int x, int y);
	internal abstract void Paint(RenderContext context);
	internal ShapeBase(ShapeBase.ShapeContainer container)
	{
		this.container = container;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IntRectangle GetBounds()
	{
		return this.bounds;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IntRectangle GetLocalBounds()
	{
		// Same size at origin (0, 0), matching the translated context that Paint runs under.
		return new IntRectangle(0, 0, this.GetWidth(), this.GetHeight());
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetLeft()
	{
		return this.bounds.GetX();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetTop()
	{
		return this.bounds.GetY();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetWidth()
	{
		return this.bounds.GetWidth();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetHeight()
	{
		return this.bounds.GetHeight();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetLastRow()
	{
		return this.bounds.GetBottom();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetLastColumn()
	{
		return this.bounds.GetRight();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsFillVisible()
	{
		return this.fillVisible;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetFillVisible(bool value)
	{
		this.fillVisible = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasText()
	{
		return this.GetShapeImpl().HasText;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsFlippedHorizontally()
	{
		return this.GetShape().HorizontalFlip;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsLayoutDirty()
	{
		return this.layoutDirty;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLayoutDirty(bool value)
	{
		this.layoutDirty = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsVisibleCached()
	{
		return this.isEnabled;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetVisibleCached(bool value)
	{
		this.isEnabled = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal virtual bool HasCommentBox()
	{
		return false;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetZOrder()
	{
		return this.lineWidth;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal float GetRotation()
	{
		return 0f;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ShapeLayout GetSheetData()
	{
		return this.container.GetSheetModel();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Shapes.IShape GetShape()
	{
		return this.shape;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal DrawingTypes.ShapeImpl GetShapeImpl()
	{
		return (DrawingTypes.ShapeImpl)this.GetShape();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ShapeBase.ShapeContainer GetContainer()
	{
		return this.container;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Shapes.ShapeType GetShapeType()
	{
		return this.shapeType;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Shapes.ITextFrame GetTextFrame()
	{
		if (!this.HasText())
		{
			return null;
		}
		return this.GetShape().TextFrame;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.Shapes.IShape GetTopLevelShape()
	{
		return this.GetShapeImpl().TopLevelShape;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override ElementKind GetElementKind()
	{
		return ElementKind.Shape;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsVerticallyFlipped()
	{
		return this.GetShape().VerticalFlip;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsKept()
	{
		return this.kept;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetKept(bool value)
	{
		this.kept = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.IWorkbookSet GetWorkbookSet()
	{
		return this.GetShape().Sheet.WorkbookSet;
	}

	internal void RefreshFromShape()
	{
		bool leftHandDecoration;
		bool rightHandDecoration;
		// The first lock state the host reports becomes the layout-dirty flag, and the second
		// becomes the cached visibility flag.
		this.GetContainer().GetHost().GetLockState(this.GetShape(), out leftHandDecoration, out rightHandDecoration);
		this.SetLayoutDirty(leftHandDecoration);
		this.SetVisibleCached(rightHandDecoration);
	}

	internal void UpdateVisibility()
	{
		// A layout-dirty shape is hidden even when the sheet model reports it visible.
		this.SetHidden(this.IsLayoutDirty() || !this.container.GetSheetModel().IsShapeVisible(this.GetShape()));
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected ViewMetrics GetSheetLayer()
	{
		ViewMetrics metrics = this.GetContainer().GetHostLayer();
		if (metrics == null)
		{
			// Falls back to the worksheet's viewport when no rebuild context is active.
			metrics = this.GetShapeImpl().Worksheet.GetViewport();
		}
		return metrics;
	}

	protected BorderStyle2 CreateFillOutput(RenderContext context)
	{
		SpreadsheetGear.Shapes.IFillFormat fill = this.GetShape().Fill;
		// Caches the fill's visibility as a side effect; HitTest reads that value later.
		this.fillVisible = fill.Visible;
		return context.CreateFillFromRect(fill, this.GetLocalBounds(), true, true, false);
	}

	protected BorderStyle2 CreateFillOutputFor(RenderContext context, ShapeReference reference)
	{
		SpreadsheetGear.Shapes.IFillFormat fill = this.GetShape().Fill;
		this.fillVisible = fill.Visible;
		return context.CreateFillFromRegion(fill, reference);
	}

	protected LineStyle2 CreateLineOutput(RenderContext context)
	{
        SpreadsheetGear.Shapes.ILineFormat line = this.GetShape().Line;
		LineStyle2 lineStyle = context.CreateLineFromFormat(line);
		// The width is truncated to an int, and a missing line style counts as 0.
		this.lineWidth = ((lineStyle != null) ? ((int)lineStyle.GetWidth()) : 0);
		return lineStyle;
	}

	/// <summary>
	/// A line gets handles on two opposite corners: top-left and bottom-right when both flips
	/// match, and the other pair when exactly one flip is set. Every other type gets all handles on
	/// its bounds.
	/// </summary>
	internal virtual void RegisterLayout(SelectionHandles handles)
	{
		handles.Reset(this.HasCommentBox());
		SpreadsheetGear.Shapes.ShapeType type = this.shapeType;
		if (type == SpreadsheetGear.Shapes.ShapeType.Line)
		{
			if (this.IsVerticallyFlipped() == this.IsFlippedHorizontally())
			{
				handles.AddHandles(this.bounds, DrawFlags.TopLeft | DrawFlags.BottomRight);
				return;
			}
			handles.AddHandles(this.bounds, DrawFlags.TopRight | DrawFlags.BottomLeft);
			return;
		}
		else
		{
			handles.AddHandles(this.bounds, DrawFlags.All);
		}
	}

	internal void RegisterSimpleRef(SelectionHandles handles)
	{
		handles.Reset(this.HasCommentBox());
		handles.ComputeHandles(this.bounds);
	}

	internal virtual void Bind(SpreadsheetGear.Shapes.IShape shape)
	{
		this.shape = shape;
		this.shapeType = shape.Type;
	}

	internal virtual void OnRecalc(BorderFlag flags)
	{
	}

	internal virtual void ApplyFlags(RenderContext context, ViewFlags flags)
	{
	}

	internal virtual void SetBounds2(IntRectangle bounds)
	{
		this.bounds = bounds;
	}

	internal virtual void SetClipBounds(IntRectangle clipBounds)
	{
		this.clipBounds = clipBounds;
	}

	internal virtual void SetOwner(IProvider owner)
	{
	}

	internal virtual bool HasPendingChange()
	{
		return false;
	}

	/// <summary>
	/// PaintOverlay runs before the translation, so overlays use container coordinates while Paint
	/// uses local ones. The clip is pushed only when it differs from the bounds, and the
	/// translation is undone with the negated offsets.
	/// </summary>
	internal override void Render(RenderContext context)
	{
		this.Attach(context);
		this.CompleteFrom(context, true);
		this.PaintOverlay(context);
		bool changeShapeClip;
		if (changeShapeClip = IntRectangle.Inequality(this.bounds, this.clipBounds))
		{
			context.AddRect(this.clipBounds);
		}
		context.SetScale(this.GetLeft(), this.GetTop(), false);
		this.Paint(context);
		context.SetScale(-this.GetLeft(), -this.GetTop(), false);
		if (changeShapeClip)
		{
			context.ClearRects();
		}
		this.DetachFrom(context, true);
	}

	protected virtual void PaintOverlay(RenderContext context)
	{
	}
}
