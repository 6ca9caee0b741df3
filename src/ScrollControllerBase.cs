/*
 * Handles scroll bar events for a sheet view host. HandleScroll turns each scroll event into a
 * TryScrollTo request with a ScrollMode. The tracking flag records an ongoing thumb drag and holds
 * back edge refreshes until the drag ends. RefreshIfNeeded and RefreshAllEdges update the four
 * horizontal or vertical, primary or secondary bar edges through the abstract UpdateScrollEdge.
 * The remaining accessors reach the view controller, workbook set context and refresh state
 * through the owner's provider.
 */
using System;

internal abstract class ScrollControllerBase
{
    internal ScrollControllerBase(SheetViewHost owner)
    {
      this.owner = owner;
      this.enabled = true;
    }

    private SheetViewHost owner;
    private bool enabled;
    /// <summary>
    /// Set by ThumbTrack and cleared by ThumbPosition or EndScroll; while it is set,
    /// RefreshAllEdges does nothing.
    /// </summary>
    private bool tracking;

    internal abstract void UpdateScrollFrame(double splitRatio, int headerSize, int height, bool hasSplit, bool hasFrozen, bool hasHeader);
    internal abstract void UpdateScrollEdge(bool horizontal, bool primary);
    internal abstract bool TryStepScroll(bool horizontal, ScrollMode mode, bool large, int amount);
    internal abstract bool TryScrollTo(bool horizontal, bool primary, ScrollMode mode, bool large, int amount);

    #region Internal Properties, Methods, Functions and Fields

    internal virtual bool IsScrollActive()
    {
        return true;
    }

    internal CellEditController GetScrollOptions()
    {
        return GetScrollHost().GetNotifier();
    }

    internal WorksheetState GetScrollSettings()
    {
        return GetScrollModel().GetRefreshState();
    }

    internal SheetViewHost GetOwner()
    {
        return owner;
    }

    internal ChartElementBase GetScrollState()
    {
        return GetScrollModel().GetCurrentView();
    }

    internal ViewControllerBase GetScrollModel()
    {
        return GetViewHost().GetViewController();
    }

    internal bool IsEnabled()
    {
        return this.enabled;
    }

    internal void SetEnabled(bool value)
    {
        this.enabled = value;
    }

    internal WorkbookSetContext GetScrollHost()
    {
        return this.GetViewHost().GetWorkbookSetContext();
    }

    internal IApplicationWindow GetViewHost()
    {
        return GetOwner().GetProvider();
    }

    /// <summary>
    /// Refreshes edges only when the refresh state passes HasOptionThree, then removes flag_3 from
    /// it.
    /// </summary>
    internal void RefreshIfNeeded()
    {
        if (this.GetScrollSettings().HasOptionThree())
        {
            this.RefreshAllEdges();
            this.GetScrollSettings().RemoveOptions(DirtyFlags.flag_3 );
        }
    }

    /// <summary>
    /// position is the event amount rounded with Math.Round's default round-to-even rule, so 2.5
    /// gives 2; only the thumb kinds use it.
    /// </summary>
    internal void HandleScroll(object sender, MeasuredValue args, bool horizontal, bool primary)
    {
        int position = (int)Math.Round(args.ReadAmount());
        ScrollEventKind  kind = args.ReadUnit();
        switch (kind)
        {
            // EndScroll refreshes the edge only after a thumb drag.
            case ScrollEventKind.EndScroll:
                if (this.tracking)
                {
                    this.tracking = false;
                    this.UpdateScrollEdge(horizontal, primary);
                }
                return;
            case ScrollEventKind.LargeDecrement:
            case ScrollEventKind.LargeIncrement:
            case ScrollEventKind.SmallDecrement:
            case ScrollEventKind.SmallIncrement:
                {
                    // Step kinds scroll by one. Increments use ScrollMode.Step, decrements
                    // ScrollMode.None, and large is set for the Large kinds. For example,
                    // LargeDecrement gives None, true, 1. The result of TryScrollTo is ignored.
                    ScrollEventKind  step = args.ReadUnit();
                    bool   smallIncrement = step == ScrollEventKind.SmallIncrement;
                    bool   smallDecrement = step == ScrollEventKind.SmallDecrement;
                    bool   largeIncrement = step == ScrollEventKind.LargeIncrement;
                    bool   largeDecrement = step == ScrollEventKind.LargeDecrement;
                    if ((smallIncrement | smallDecrement) || (largeIncrement | largeDecrement))
                    {
                        this.TryScrollTo(horizontal, primary, (smallIncrement || largeIncrement) ? ScrollMode.Step : ScrollMode.None, largeIncrement || largeDecrement, 1);
                    }
                    return;
                }
            case ScrollEventKind.First:
            case ScrollEventKind.Last:
                {
                    return;
                }
            // ThumbPosition ends any drag and refreshes the edge right away.
            case ScrollEventKind.ThumbPosition:
                {
                    this.TryScrollTo(horizontal, primary, ScrollMode.Thumb, false, position);
                    this.tracking = false;
                    this.UpdateScrollEdge(horizontal, primary);
                    return;
                }
            case ScrollEventKind.ThumbTrack:
                {
                    this.TryScrollTo(horizontal, primary, ScrollMode.Thumb, false, position);
                    this.tracking = true;
                    return;
                }
        }
    }

    internal void ApplyScrollOption(Targets targets)
    {
        this.GetScrollModel().NotifyHost( targets);
    }

    /// <summary>
    /// Updates all four edges unless a thumb drag is in progress; the EndScroll or ThumbPosition
    /// handling refreshes the dragged edge once it finishes.
    /// </summary>
    internal void RefreshAllEdges()
    {
        if (!this.tracking)
        {
            this.UpdateScrollEdge(true, true);
            this.UpdateScrollEdge(false, true);
            this.UpdateScrollEdge(true, false);
            this.UpdateScrollEdge(false, false);
        }
    }

    #region internal enums

    /// <summary>
    /// Mode passed to TryScrollTo by HandleScroll.
    /// </summary>
    internal enum ScrollMode : int
    {
        None = 0,
        Step = 1,
        Thumb = 2
    }

    #endregion internal enums

    #endregion Internal Properties, Methods, Functions and Fields

}
