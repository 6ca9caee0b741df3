/*
 * Records which parts of the sheet need repainting and turns them into pixel rectangles for
 * SheetRenderer. Marks accumulate in two RangeSets, and the mode field says whether specific cells
 * are pending (Picture), whether marking is stopped (Gradient), or whether any other non-Solid
 * mode should cover the whole sheet. ResolveCells turns pending primary marks into primaryRects
 * and returns the mode to Solid, while FlushSecondary does the same for the secondary set.
 * RebuildChangedRanges maps primaryRects to the client rectangles that PaintLayers clips against,
 * and ResetPrimary and ResetSecondary empty everything.
 */
using System.Collections.Generic;

internal class SheetModel {
  private RangeSet primarySet;
  private RangeSet secondarySet;
  private RangeIndex primaryRects;
  private RangeIndex secondaryRects;
  private List<IntRectangle> changedRanges;
  /// <summary>
  /// Solid means nothing is pending; Picture means specific cells are marked; Gradient blocks all
  /// marking; any other non-Solid value makes ResolveCells cover the whole sheet.
  /// </summary>
  private FillKind2 mode;
  /// <summary>
  /// Bit flags ORed in by AddDirtyFlags and cleared only by ResetPrimary; the MatchCase bit means
  /// full refresh and the WholeWord bit means deferred.
  /// </summary>
  private FindFlags dirtyFlags;
  private bool secondaryPending;

  internal SheetModel() {
    this.primarySet = new RangeSet(0x3fff, 0xfffff);
    this.secondarySet = new RangeSet(0x3fff, 0xfffff);
    this.primaryRects = new RangeIndex(1);
    this.secondaryRects = new RangeIndex(1);
    this.changedRanges = new List<IntRectangle>(1);
    this.mode = FillKind2.Solid;
    this.dirtyFlags = FindFlags.NoneFlag;
  }

  internal bool HasPendingWork()
  {
    // Pending when a full refresh or deferral is flagged, or when changed rectangles remain from
    // the last RebuildChangedRanges.
    return (this.IsFullRefresh() || (this.IsDeferred() || (this.GetChangedRanges().Count > 0)));
  }

  internal bool IsDeferred()
  {
    return ((this.dirtyFlags & FindFlags.WholeWord) != 0);
  }

  internal bool IsFullRefresh()
  {
    return ((this.dirtyFlags & FindFlags.MatchCase) != 0);
  }

  internal bool HasPendingMode()
  {
    return (this.mode != FillKind2.Solid);
  }

  internal bool IsModeA()
  {
    return (this.mode == FillKind2.Gradient);
  }

  internal bool IsModeB()
  {
    return (this.mode == FillKind2.Pattern);
  }

  internal bool HasSecondaryPending()
  {
    return this.secondaryPending;
  }

  internal bool IsModeC()
  {
    return (this.mode == FillKind2.Picture);
  }

  internal RangeIndex GetPrimaryRects()
  {
    return this.primaryRects;
  }

  internal RangeIndex GetSecondaryRects()
  {
    return this.secondaryRects;
  }

  internal List<IntRectangle> GetChangedRanges()
  {
    return this.changedRanges;
  }

  internal void AddDirtyRect(CellRange area)
  {
    this.MarkPrimaryCell(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn());
  }

  /// <summary>
  /// Ignored while Gradient is set. Otherwise the area joins the primary set (which takes
  /// column-first arguments) and the mode becomes Picture, replacing any pending whole-sheet mode.
  /// </summary>
  internal void MarkPrimaryCell(int top, int left, int bottom, int right)
  {
    if (!this.IsModeA()) {
      this.primarySet.Add(left, top, right, bottom);
      this.mode = FillKind2.Picture;
    }
  }

  internal void MarkSecondaryCell(int top, int left, int bottom, int right)
  {
    if (!this.IsModeA()) {
      this.secondarySet.Add(left, top, right, bottom);
      this.secondaryPending = true;
    }
  }

  internal void SyncFromRender(RenderState state)
  {
    // Merged expansion applies only when specific cells are pending and the render state has a
    // merge list loaded.
    bool colOutlineMode = this.IsModeC() && state.HasSelection();
    this.ResolveCells(state.GetSheet(), colOutlineMode);
  }

  internal void ApplyToWorksheet(SpreadsheetGear.IWorksheet worksheet)
  {
    // Unlike SyncFromRender, this expands marks to merged areas whenever specific cells are
    // pending.
    this.ResolveCells(worksheet, this.IsModeC());
  }

  private void ResolveCells(SpreadsheetGear.IWorksheet worksheet, bool expandMerged)
  {
    if (this.HasPendingMode()) {
      if (this.IsModeC()) {
        // primaryRects is rebuilt from the whole primary set, which this method leaves intact, so
        // marks carry into later resolves until ResetPrimary.
        this.primaryRects.Clear(1);
        RangeSet.RangeEnumerator enumerator = new RangeSet.RangeEnumerator(this.primarySet);
        while (enumerator.MoveNext()) {
          CellRange area;
          enumerator.GetCurrent(out area);
          if (expandMerged) {
            area = RangeHelper.GetMergedRect(worksheet, area);
          }
          this.primaryRects.Add(area);
        }
      }
      else {
        this.primaryRects.Clear(1);
        this.primaryRects.AddRange(0, 0, 0xfffff, 0x3fff);
      }
      // Returning to Solid makes a repeat call do nothing until something is marked again.
      this.mode = FillKind2.Solid;
    }
  }

  internal void FlushSecondary()
  {
    if (this.HasSecondaryPending()) {
      this.secondaryRects.Clear(1);
      RangeSet.RangeEnumerator enumerator = new RangeSet.RangeEnumerator(this.secondarySet);
      while (enumerator.MoveNext()) {
        CellRange area;
        enumerator.GetCurrent(out area);
        this.secondaryRects.Add(area);
      }
      this.secondaryPending = false;
    }
  }

  internal void RebuildChangedRanges(RenderState state)
  {
    // A Pattern mode still set at this point yields one rectangle from the origin with the largest
    // int width and height, covering any client area.
    if (this.IsModeB()) {
      this.changedRanges.Clear();
      this.changedRanges.Add(new IntRectangle(0, 0, 0x7fffffff, 0x7fffffff));
    }
    else {
      GridLayout layout = state.GetCellModel();
      this.changedRanges.Clear();
      for (int num = this.primaryRects.Count(), i = 0; i < num; i++) {
        CellRange id = this.primaryRects.GetItem(i);
        IntRectangle rect = layout.GetRangeBounds(id, false);
        // Empty bounds are skipped. The rest grow by one pixel each way, so 64 by 20 becomes 65 by
        // 21, the same growth RenderCellFills gives each fill.
        if (rect.IsEmpty() == false) {
          rect = layout.ToClient(rect);
          int num2 = rect.GetWidth();
          rect.SetWidth(num2 + 1);
          num2 = rect.GetHeight();
          rect.SetHeight(num2 + 1);
          this.changedRanges.Add(rect);
        }
      }
    }
  }

  internal void ResetAll()
  {
    this.ResetPrimary();
    this.ResetSecondary();
  }

  internal void ResetPrimary()
  {
    this.mode = FillKind2.Solid;
    this.dirtyFlags = FindFlags.NoneFlag;
    this.primarySet.Clear();
    this.primaryRects.Clear(1);
    this.changedRanges.Clear();
  }

  internal void ResetSecondary()
  {
    this.secondarySet.Clear();
    this.secondaryRects.Clear(1);
    this.secondaryPending = false;
  }

  internal void AddDirtyFlags(FindFlags flags)
  {
    this.dirtyFlags |= flags;
  }

  internal void SetModeA()
  {
    this.mode = FillKind2.Gradient;
  }

  internal void SetModeB()
  {
    this.mode = FillKind2.Pattern;
  }

  internal void MarkCell(CellRange area)
  {
    this.MarkCellRange(area.Top(), area.FirstColumn(), area.Bottom(), area.LastColumn());
  }

  /// <summary>
  /// Same as MarkPrimaryCell.
  /// </summary>
  internal void MarkCellRange(int top, int left, int bottom, int right)
  {
    if (!this.IsModeA()) {
      this.primarySet.Add(left, top, right, bottom);
      this.mode = FillKind2.Picture;
    }
  }
}
