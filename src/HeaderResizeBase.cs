/*
 * Provides the shared press, drag and release cycle for resizing header boundaries. CanHandle
 * hit-tests, but only when no session is active and the sheet's contents aren't protected. It
 * stores hitPart, anchorOffset and isHiddenBoundary for the later calls. TryGetChildTool either
 * auto-fits at once or starts a drag and shows the track line. OnPointerMove redraws the line only
 * when it moved. TryGetNextTool ends the drag and commits. Subclasses supply the axis-specific hit
 * test, line placement and commit, and may override ApplyLayout to draw.
 */
using System.Runtime.CompilerServices;
using SpreadsheetGear;
using System.Windows.Forms;
using IO = System.IO;

// Analysis disable InconsistentNaming

internal abstract class HeaderResizeBase : SheetTool
{
	/// <summary>
	/// This is the header part found by the last hit test. It is non-null whenever CanHandle
	/// returned true.
	/// </summary>
	protected GridParts							hitPart;
	/// <summary>
	/// UpdateTrackLine writes these endpoints, and CommitResize reads one coordinate of lineStart
	/// to measure the drag.
	/// </summary>
	protected GridPoint							lineStart;
	protected GridPoint							lineEnd;

	bool										isHiddenBoundary;
	/// <summary>
	/// This holds the pointer offset at press time, written straight through the out parameter in
	/// CanHandle.
	/// </summary>
	int											anchorOffset;
	bool										isDragging;

	//---------------------------------------------------------------------------------

	internal HeaderResizeBase(SheetInputHandler PageView, SheetContext Owner) : base(PageView, Owner) { }

	//---------------------------------------------------------------------------------

	internal abstract void UpdateTrackLine();

	internal abstract bool CommitResize(bool autoFit);

	internal abstract GridParts HitTest(SlotLayout args, out int offset, out bool hiddenBoundary);

	//---------------------------------------------------------------------------------

	[SpecialName]
	internal bool IsDragging() { return this.isDragging; }

	[SpecialName]
	internal void SetDragging(bool value) { this.isDragging = value; }

	[SpecialName]
	internal bool IsHiddenBoundary() { return this.isHiddenBoundary; }

	[SpecialName]
	internal void SetHiddenBoundary(bool value) { this.isHiddenBoundary = value; }

	[SpecialName]
	internal int AnchorOffset() { return this.anchorOffset; }

	[SpecialName]
	internal void SetAnchorOffset(int value) { this.anchorOffset = value; }

	//---------------------------------------------------------------------------------

	internal override bool CanHandle(SlotLayout args)
	{
		// Resizing is refused during an active session or on a sheet with protected contents. In
		// that case the stored hit state is left unchanged.
		if (!this.GetRangeInfo().HasActiveSession() && !this.GetHyperlinkWorksheet().ProtectContents)
		{
			this.hitPart = this.HitTest(args, out this.anchorOffset, out this.isHiddenBoundary);
			return (this.hitPart != null);
		}

		return false;
	}

	internal override void TryGetChildTool(SlotLayout args, out InteractionTool nextTool)
	{
		base.TryGetChildTool(args, out nextTool);

		// Dragging is cleared on every press so a state left from an earlier press cannot carry
		// over.
		this.SetDragging(false);
		if (this.IsSelectionActive())
		{
			// When ReadFirstIndex returns 2, the size is auto-fitted immediately. The early return
			// keeps the nextTool the base produced.
			if (args.ReadFirstIndex() == 2)
			{
				this.CommitResize(true);
				return;
			}

			this.SetDragging(true);
			this.UpdateTrackLine();
			this.ApplyCurrentLayout();
		}

		// If no drag started, control passes to the tool from HeaderStyleView.
		if (!this.IsDragging())
			nextTool = this.GetSheetContext().HeaderStyleView();
	}

	internal override void OnPointerMove(SlotLayout args)
	{
		base.OnPointerMove(args);
		if (this.IsDragging())
		{
			// The old endpoints are kept so the previous line can go to ApplyLayout before the new
			// one is applied.
			GridPoint item	= this.lineStart;
			GridPoint array	= this.lineEnd;

			this.UpdateTrackLine();
			if (GridPoint.Inequality(item, this.lineStart) || GridPoint.Inequality(array, this.lineEnd))
			{
				this.ApplyLayout(item, array);
				this.ApplyCurrentLayout();
			}
		}
	}

	internal override void TryGetNextTool(SlotLayout args, out InteractionTool nextTool)
	{
		base.TryGetNextTool(args, out nextTool);

		if (this.IsDragging())
		{
			// The flag is cleared and the final line applied before the commit with autoFit false.
			// Marking args enabled then ends the gesture.
			this.SetDragging(false);
			this.ApplyCurrentLayout();
			this.CommitResize(false);
			args.WriteEnabled(true);
		}
	}

	/// <summary>
	/// This is empty by default. Subclasses override it to draw the line between the given points.
	/// </summary>
	protected virtual void ApplyLayout(GridPoint start, GridPoint end) { }

	private void ApplyCurrentLayout()
	{
		this.ApplyLayout(this.lineStart, this.lineEnd);
	}
};
