/*
 * Routes pointer and wheel input from the host window to an interaction tool found under the
 * pointer, and tracks the pressed button and drag coordinates. BeginDrag picks a tool (tab bar
 * first, then grid), descends into any child tools and records start coordinates. HandleDragMove
 * shifts current to previous positions and forwards the move, and HandleDragEnd releases the
 * button and may hand over to a next tool. HandleNotify ends tracking once no button is held.
 * Subclasses supply the cursor display, layout refresh, drag completion, detach and pending reset.
 */
using System;

internal abstract class SheetInputHandler
{
	public SheetInputHandler(IApplicationWindow host)
	{
		this.host = host;
	}

	/// <summary>
	/// Tracking needs both a current tool and a recorded button; clearing either one ends it.
	/// </summary>
	internal bool IsTracking()
	{
		return this.HasCurrent() && this.activeButton != Limit.None;
	}

	internal bool HostAllowsInput()
	{
		return this.Host().AcceptsInput();
	}

	internal bool RequiresRefresh()
	{
		return this.requiresRefresh;
	}

	internal bool IsInteractive()
	{
		return this.CurrentView().IsCtrlDown();
	}

	internal int StartX()
	{
		return this.startX;
	}

	internal int StartY()
	{
		return this.startY;
	}

	/// <summary>
	/// Deltas from the start point measure the whole drag, while the LastDelta pair measures only
	/// the step since the previous move.
	/// </summary>
	internal int DeltaX()
	{
		return this.currentX - this.startX;
	}

	internal int LastDeltaX()
	{
		return this.currentX - this.lastX;
	}

	internal int DeltaY()
	{
		return this.currentY - this.startY;
	}

	internal int LastDeltaY()
	{
		return this.currentY - this.lastY;
	}

	internal int CurrentX()
	{
		return this.currentX;
	}

	internal int CurrentY()
	{
		return this.currentY;
	}

	internal CellEditController ActiveContext()
	{
		return this.Viewport().GetNotifier();
	}

	internal bool HasCurrent()
	{
		return this.CurrentTarget() != null;
	}

	internal KeyHandlerBase CurrentView()
	{
		return this.Host().GetDefaultKeyHandler();
	}

	internal bool IsDragging()
	{
		return this.activeButton == Limit.Kilo;
	}

	internal InteractionTool CurrentTarget()
	{
		return this.currentTarget;
	}

	internal int Version()
	{
		return this.version;
	}

	internal void SetVersion(int value)
	{
		this.version = value;
	}

	internal bool IsSecondaryMode()
	{
		return this.activeButton == Limit.Mega;
	}

	internal SheetViewHost Selection()
	{
		return this.Host().GetViewHost();
	}

	internal ChartElementBase Grid()
	{
		return this.Layout().GetCurrentView();
	}

	internal ViewControllerBase Layout()
	{
		return this.Host().GetViewController();
	}

	internal bool CanScroll()
	{
		return this.CurrentView().IsShiftDown();
	}

	internal WorkbookSetContext Viewport()
	{
		return this.Host().GetWorkbookSetContext();
	}

	internal IApplicationWindow Host()
	{
		return this.host;
	}

	internal abstract void ApplyCommand(CursorKind cursor);

	internal virtual void OnAttach()
	{
	}

	internal void LockHost()
	{
		this.Host().GetLock();
	}

	internal void UnlockHost()
	{
		this.Host().ReleaseLock();
	}

	/// <summary>
	/// With Ctrl or Shift held, re-resolves the cursor against the current tool with no pointer
	/// data.
	/// </summary>
	internal void HandleCancel(OptionsState options)
	{
		if (this.IsInteractive() || this.CanScroll())
		{
			if (this.HasCurrent())
			{
				this.ApplyCursor(null, Corner2.TopLeft);
			}
		}
	}

	internal void AttachTarget(SlotLayout args)
	{
		// The lock is released in finally, so it is freed even if the tool throws.
		this.LockHost();
		try
		{
			if (this.HasCurrent())
			{
				this.CurrentTarget().OnPointerDown(this.CurrentTarget().TransformArgs(args));
			}
			args.WriteEnabled(true);
		}
		finally
		{
			this.UnlockHost();
		}
	}

	internal void DetachTarget(SlotLayout args)
	{
		this.LockHost();
		try
		{
			if (this.HasCurrent())
			{
				this.CurrentTarget().OnPointerUp(this.CurrentTarget().TransformArgs(args));
			}
			args.WriteEnabled(true);
		}
		finally
		{
			this.UnlockHost();
		}
	}

	internal abstract void RefreshLayout();

	internal abstract void CompleteDrag();

	internal abstract void DetachCurrent();

	internal abstract void ResetPending();

	internal void BeginDrag(SlotLayout args)
	{
		// Pending state is cleared before the new press is examined.
		this.ResetPending();
		this.LockHost();
		try
		{
			this.UpdateTarget(args);
			// A second press while a button is already tracked changes nothing, so the first
			// button stays in charge of the drag.
			if (this.HasCurrent() && !this.IsTracking())
			{
				this.activeButton = args.ReadKind();
				this.requiresRefresh = (this.IsSecondaryMode() && this.CurrentTarget().IsSuspended());
				SlotLayout transformed = this.CurrentTarget().TransformArgs(args);
				// Start, current and last are set to the same point, so every delta reads zero
				// until the first move.
				this.startX = (this.currentX = (this.lastX = transformed.ReadOffsetX()));
				this.startY = (this.currentY = (this.lastY = transformed.ReadOffsetY()));
				InteractionTool childTool;
				// Descends while the current tool offers a child: each child replaces its parent,
				// which is deactivated, and the coordinates are re-read in the child's own
				// transform.
				for (this.CurrentTarget().TryGetChildTool(transformed, out childTool); childTool != null; this.CurrentTarget().TryGetChildTool(transformed, out childTool))
				{
					this.CurrentTarget().OnDeactivate();
					this.currentTarget = childTool;
					transformed = this.CurrentTarget().TransformArgs(args);
					this.ApplyCursor(transformed, Corner2.BottomRight);
					this.startX = (this.currentX = (this.lastX = transformed.ReadOffsetX()));
					this.startY = (this.currentY = (this.lastY = transformed.ReadOffsetY()));
				}
				this.CompleteDrag();
			}
			args.WriteEnabled(true);
		}
		finally
		{
			this.UnlockHost();
		}
	}

	internal void HandleNotify(EventArgs e)
	{
		if (this.HasCurrent())
		{
			this.CurrentTarget().OnRefresh(e);
		}
		// Once the button is released or cleared, the tool is dropped and the cursor returns to
		// default.
		if (!this.IsTracking())
		{
			this.EndTracking();
		}
	}

	internal void HandleDragMove(SlotLayout args)
	{
		// Runs first so that a move with no button, or while the host refuses input, clears the
		// button before tracking is checked.
		this.HandlePreview(args);
		if (this.Host().IsActive())
		{
			this.UpdateTarget(args);
			if (this.HasCurrent())
			{
				args = this.CurrentTarget().TransformArgs(args);
				// Previous values are saved before the current ones are overwritten, which is what
				// LastDeltaX and LastDeltaY rely on.
				this.lastX = this.currentX;
				this.lastY = this.currentY;
				this.currentX = args.ReadOffsetX();
				this.currentY = args.ReadOffsetY();
				this.CurrentTarget().OnSelectionChanged(args);
				if (this.IsTracking())
				{
					this.CurrentTarget().OnPointerMove(args);
					this.ApplyCursor(args, Corner2.TopRight);
				}
				else
				{
					this.ApplyCursor(args, Corner2.BottomLeft);
					// Without a button, the layout is refreshed only when the pointer actually
					// moved.
					if (this.lastX != this.currentX || this.lastY != this.currentY)
					{
						this.RefreshLayout();
					}
				}
			}
			args.WriteEnabled(true);
		}
	}

	internal void HandleDragEnd(SlotLayout args)
	{
		this.LockHost();
		try
		{
			// Only the release of the button that started the drag ends it; other buttons are
			// ignored.
			if (this.HasCurrent() && args.ReadKind() == this.activeButton)
			{
				this.DetachCurrent();
				SlotLayout transformed = this.CurrentTarget().TransformArgs(args);
				InteractionTool nextTool;
				this.CurrentTarget().TryGetNextTool(transformed, out nextTool);
				// If the tool names a successor, that tool takes over and sets the cursor.
				if (nextTool != null)
				{
					this.CurrentTarget().OnDeactivate();
					this.currentTarget = nextTool;
					transformed = this.CurrentTarget().TransformArgs(args);
					this.ApplyCursor(transformed, Corner2.BottomRight);
					this.CurrentTarget().TryGetNextTool(transformed, out nextTool);
				}
				this.ClearButton();
			}
		}
		finally
		{
			this.UnlockHost();
		}
	}

	internal void HandleWheelZoom(SlotLayout args)
	{
		this.LockHost();
		try
		{
			// Ctrl plus the wheel zooms, unless an edit session is active; without Ctrl the wheel
			// scrolls rows.
			if (this.Host().IsActive() && !this.IsTracking())
			{
				if (this.IsInteractive())
				{
					if (!this.ActiveContext().HasActiveSession())
					{
						SpreadsheetGear.IWorksheetWindowInfo iworksheetWindowInfo = this.Host().GetSheetWindowInfo();
						if (iworksheetWindowInfo != null)
						{
							int threshold = 120;
							int delta = args.ReadLastIndex();
							int zoom = iworksheetWindowInfo.Zoom;
							int minZoom = 10;
							int maxZoom = 400;
							int step = 15;
							// A reversal of wheel direction drops the amount saved so far, so an
							// opposite turn is not cancelled by earlier input.
							if ((this.wheelAccumulator > 0 && delta < 0) || (this.wheelAccumulator < 0 && delta > 0))
							{
								this.wheelAccumulator = delta;
							}
							else
							{
								this.wheelAccumulator += delta;
							}
							if (Math.Abs(this.wheelAccumulator) >= threshold)
							{
								// Integer division rounds down to a multiple of step: an
								// accumulator of 120 gives 120/8=15, then 15/15*15 = +15 zoom, and
								// 240 gives +30; -120 gives -15.
								int change = this.wheelAccumulator / 8 / step * step;
								int newZoom = zoom + change;
								// Skips the change when zoom is already at the minimum and would
								// not rise, or at the maximum and would not fall; only then is the
								// event marked handled.
								if ((newZoom > zoom || zoom != minZoom) && (newZoom < zoom || zoom != maxZoom))
								{
									args.WriteEnabled(true);
									newZoom = CommonHelpers.ClampToRange(minZoom, newZoom, maxZoom);
									if (zoom != newZoom)
									{
										iworksheetWindowInfo.Zoom = newZoom;
									}
								}
								// Keeps the remainder below threshold with its sign, so 250 leaves
								// 10 for the next notch.
								this.wheelAccumulator %= threshold;
							}
						}
					}
				}
				else if (this.Selection().ProcessRows(true, (args.ReadLastIndex() < 0) ? ScrollControllerBase.ScrollMode.Step : ScrollControllerBase.ScrollMode.None, false, ArrayUtil.SafeAbs(args.ReadLastIndex() / 40)))
				{
					args.WriteEnabled(true);
				}
			}
		}
		finally
		{
			this.UnlockHost();
		}
	}

	protected void OnChildChanged(object sender, EventArgs e)
	{
		this.LockHost();
		try
		{
			if (this.HasCurrent() && this.IsTracking())
			{
				// Version is incremented before it is passed, so each forwarded change carries a
				// new number.
				this.CurrentTarget().OnScroll(++this.version);
			}
		}
		finally
		{
			this.UnlockHost();
		}
	}

	protected void OnHostDetached(object sender, EventArgs e)
	{
		this.LockHost();
		try
		{
			this.ResetPending();
			if (this.HasCurrent())
			{
				this.CurrentTarget().OnActivate();
			}
		}
		finally
		{
			this.UnlockHost();
		}
	}

	internal void HandlePreview(SlotLayout args)
	{
		if (args.ReadKind() == Limit.None || !this.HostAllowsInput())
		{
			this.ClearButton();
		}
	}

	private void UpdateTarget(SlotLayout args)
	{
		// The target is frozen while a button is tracked, so a drag keeps its tool even when the
		// pointer leaves it.
		if (!this.HasCurrent() || !this.IsTracking())
		{
			InteractionTool tool = this.Host().GetTabBar().FindTab(args);
			if (tool == null)
			{
				tool = this.Grid().GetTool(args);
			}
			// The old tool is deactivated only on a real change; the new target may be null when
			// neither lookup finds a tool.
			if (this.currentTarget != tool)
			{
				if (this.HasCurrent())
				{
					this.currentTarget.OnDeactivate();
				}
				this.currentTarget = tool;
			}
		}
	}

	private void EndTracking()
	{
		if (this.HasCurrent())
		{
			this.DetachCurrent();
			this.CurrentTarget().OnDeactivate();
			this.currentTarget = null;
			this.ApplyCommand(CursorKind.Default);
		}
		this.ClearButton();
		this.ResetPending();
	}

	private void ClearButton()
	{
		this.activeButton = Limit.None;
	}

	private void ApplyCursor(SlotLayout args, Corner2 corner)
	{
		this.ApplyCommand(this.CurrentTarget().ResolveResult(args, corner));
	}

	private readonly IApplicationWindow host;

	private InteractionTool currentTarget;

	/// <summary>
	/// Button that began the current drag, or Limit.None when idle.
	/// </summary>
	private Limit activeButton;

	private int version;

	private int startX;

	private int startY;

	private int currentX;

	private int currentY;

	private int lastX;

	private int lastY;

	/// <summary>
	/// Sums wheel deltas in one direction until they reach the 120 threshold.
	/// </summary>
	private int wheelAccumulator;

	/// <summary>
	/// Set on press when the secondary button is used on a suspended tool.
	/// </summary>
	private bool requiresRefresh;
}
