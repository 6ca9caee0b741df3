/*
 * Turns worksheet key presses into editing commands, selection moves and dialog actions.
 * ProcessKey writes a handled flag into the key state and picks a handler by key code. The edit,
 * function and page handlers first give the key to the base class and act only when it declines.
 * Navigation handlers read the selection anchor and the last selection area from the shared
 * SheetContext, compute a target cell, and pass it through MoveTo or SelectArea into
 * ApplySelection. Most handlers first check IsLocked, IsObjectSelected, IsEditing and whether the
 * status bar allows leaving the current cell.
 */
using System;
using System.Text;
using SpreadsheetGear;
using SpreadsheetGear.Commands;
using System.Windows.Forms;

/// <summary>
/// A WorkbookCommandHandler over a KeyHandlerBase; the SheetContext it keeps is the source for
/// every selection, pane and worksheet lookup below.
/// </summary>
internal abstract class SheetKeyHandler : WorkbookCommandHandler
{
    SheetContext sheetContext;

    #region Constructor

    internal SheetKeyHandler(KeyHandlerBase handler, SheetContext context)
      : base(handler)
    {
      this.sheetContext = context;
    }

    #endregion

    #region Overridables

    #region TryHandleEditKey (key down)

    /// <summary>
    /// Called from ProcessKey.
    /// Return true to indicate that the event resulted in an action.
    /// This in turn causes the event to be marked as handled, which
    /// prevents it from being passed on.
    /// </summary>
    internal override bool TryHandleEditKey(OptionsState state)
    {
      // A key the base class handled never reaches the switch, and its true result is returned
      // unchanged.
      bool handled = base.TryHandleEditKey(state);
      // The lock state and AllowEditCommands are checked before the key code is read, so either
      // one turns off every case below, Delete included.
      if (!handled)
      {
        // Only do the following if the base class did nothing with the key.
        if (this.IsLocked())
          return false;
        if (!this.GetWorkbook().AllowEditCommands)
          return false;  // No edit command processing allowed.

        Key keyCode = state.ReadMode();
        switch (keyCode)
        {
          // Insert and delete share one gate: an object selected, no edit in progress, and
          // CanCopySelectionRange; the command targets the whole active range and runs through
          // RunCommand.
          case Key.R:
            if (this.IsObjectSelected() && !this.IsEditing())
            {
              if (this.GetValidator().CanCopySelectionRange)
              {
                Command command = new RangeCommands.InsertRangeCommand(this.GetActiveRange());
                this.RunCommand(command, true);
                return true;
              }
            }
            break;

          case Key.S:
            // Unlike the other letters, S acts only while editing, and only when the active cell's
            // text matches one fixed string exactly; any other text falls to break and the key
            // stays unhandled.
            if (this.IsObjectSelected() && this.IsEditing())
            {
              string text = this.GetSelectedRange().Text;
              if (text != null && text.Equals("SpreadsheetGear Easter Egg"))
              {
                // The shown text joins a fixed credits block with product info, the runtime
                // version, a 64-bit suffix when pointers are 8 bytes, and the managed memory
                // figure, which GetTotalMemory(true) reads after forcing a collection.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("\nContributors to SpreadsheetGear® 2012 have included:\n    Sam Rivers\n    Dana Brooks\n    Lee Carter\n    Pat Monroe\n    Robin Hale\n    Jordan Price\n    Casey Hale\n    Morgan Hale\n\nCopyright © 2003-2012 SpreadsheetGear LLC. All Rights Reserved.\n\nSpreadsheetGear® is a registered trademark of SpreadsheetGear LLC.\n\n")
                  .Append(WorkbookContext.ProductInfo.ToString())
                  .AppendFormat("\n.NET Framework: {0}", System.Environment.Version)
                  .Append(IntPtr.Size == 8 ? " 64 Bit" : "")
                  .AppendFormat("\nMemory Used: {0}", System.GC.GetTotalMemory(true));
                this.GetWorkbook().GetQueryTable().Show(Rotation.Quarter,
                  Precision.Tenth, "Performance Spreadsheet Components",
                  sb.ToString(), 64, 32, 15000, true);
                return true;
              }
            }
            break;
          case Key.U:
            if (this.IsObjectSelected() && !this.IsEditing())
            {
              if (this.GetValidator().CanEditSelectionContents)
              {
                RangeCommands.CellFontCommand command = new RangeCommands.CellFontCommand(this.GetActiveRange());
                // The new underline comes from the active cell alone: Single becomes None, and any
                // other style, Double included, becomes Single, which is then applied to the whole
                // active range.
                command.GetFontOptions().SetUnderline(
                  this.GetSelectedRange().Font.Underline == SpreadsheetGear.UnderlineStyle.Single ?
                  SpreadsheetGear.UnderlineStyle.None :
                  SpreadsheetGear.UnderlineStyle.Single
                  );
                this.RunCommand(command, true);
                return true;
              }
            }
            break;

          case Key.B:
            if (this.IsObjectSelected() && !this.IsEditing())
            {
              if (this.GetValidator().CanEditSelectionContents)
              {
                RangeCommands.CellFontCommand command = new RangeCommands.CellFontCommand(this.GetActiveRange());
                // Bold is flipped from the active cell's state, so with a bold active cell and
                // some plain cells elsewhere in the range, the whole range ends up plain.
                command.GetFontOptions().SetBold(!this.GetSelectedRange().Font.Bold);
                this.RunCommand(command, true);
                return true;
              }
            }
            break;
          case Key.D:    // Ctrl + D
            if (this.IsObjectSelected() && !this.IsEditing())
            {
              if (this.GetValidator().CanCopySelectionRange)
              {
                Command command = new RangeCommands.DeleteRangeCommand(this.GetActiveRange());
                this.RunCommand(command, true);
                return true;
              }
            }
            break;
          case Key.F:    // Ctrl + F -> Find
            if (this.IsObjectSelected() && !this.IsEditing())
            {
              if (this.GetValidator().CanCopySelectionRange)
              {
                // A missing pane, or one that is not IRefreshable, leaves Ctrl+F unhandled so it
                // can pass on.
                IRefreshable findDlg = this.FindPane("FindReplaceDialog") as IRefreshable;
                if (findDlg != null)
                {
                  findDlg.Refresh();
                  return true;
                }
              }
            }
            break;
          case Key.H:    // Ctrl + H -> Replace
            if (this.IsObjectSelected() && !this.IsEditing())
            {
              if (this.GetValidator().CanCopySelectionRange)
              {
                IRefreshable findDlg = this.FindPane("FindReplaceDialog") as IRefreshable;
                if (findDlg != null)
                {
                  // Ctrl+H reaches the same pane as Ctrl+F but calls Reset rather than Refresh.
                  findDlg.Reset();
                  return true;
                }
              }
            }
            break;
          case Key.I:
            if (this.IsObjectSelected() && !this.IsEditing())
            {
              if (this.GetValidator().CanEditSelectionContents)
              {
                RangeCommands.CellFontCommand command = new RangeCommands.CellFontCommand(this.GetActiveRange());
                command.GetFontOptions().SetItalic(!this.GetSelectedRange().Font.Italic);
                this.RunCommand(command, true);
                return true;
              }
            }
            break;
          case Key.Delete:   // Del -> Clear Contents
            // Delete needs no selected object, only no edit in progress and CanCopySelectionRange;
            // the clear command comes from the command manager rather than a constructor.
            if (!this.IsEditing() && this.GetValidator().CanCopySelectionRange)
            {
              Command command = this.GetCommandManager().CreateCommandClearContents(this.GetActiveRange());
              this.RunCommand(command, true);
              return true;
            }
            break;
        }
      }
      // Reached with the base result, or with false when no case here acted.
      return handled;
    }

    #endregion
    #region TryHandleFunctionKey (function keys)

    /// <summary>
    /// Called from ProcessKey.
    /// Return true to indicate that the event resulted in an action.
    /// This in turn causes the event to be marked as handled, which
    /// prevents it from being passed on.
    /// </summary>
    internal override bool TryHandleFunctionKey(OptionsState state)
    {
      // As with edit keys, the base handler has first claim, and a true from it skips the switch.
      bool handled = base.TryHandleFunctionKey(state);
      if (!handled)
      {
        switch (state.ReadMode())
        {
          case Key.F2:
            // F2 starts an edit session in Edit mode with null initial text, unlike Backspace,
            // which uses Enter mode and an empty string.
            if (!this.IsLocked() && !this.IsObjectSelected() && !this.IsEditing())
            {
              this.GetStatusBar().BeginEditSession(DataType.Text, EditMode.Edit, EditOptions.const_3, null);
              return true;
            }
            break;
          case Key.F5:
            // F5 and F6 are reported handled when their conditions hold, with no further call
            // here; F5 needs the find pane and edit permission, F6 the range explorer pane and
            // AllowRangeExplorer.
            if (!this.IsLocked() && !this.IsObjectSelected() && this.IsEditing() && this.GetWorkbook().AllowEditCommands && this.GetValidator().CanCopySelectionRange && this.FindPane("FindReplaceDialog") != null)
            {
              return true;
            }
            break;
          case Key.F6:
            if (!this.IsLocked() && !this.IsObjectSelected() && this.IsEditing() && this.GetWorkbook().AllowRangeExplorer && this.FindPane("RangeExplorer") != null)
            {
              return true;
            }
            break;
        }
      }
      return handled;
    }

    #endregion
    #region ProcessKey (key down)

    /// <summary>
    /// Dispatches a key press to the matching handler.
    /// </summary>
    internal override void ProcessKey(OptionsState state)
    {
      // Every branch below writes this flag again, default included, so the value left in the
      // state is the chosen handler's result.
      state.WriteTertiary(true);

      Key keyCode = state.ReadMode();

      switch (keyCode)
      {
        // Space and A both go to HandleSelectAll, which tells them apart by key code.
        case Key.Space:
          state.WriteTertiary(this.HandleSelectAll(state));
          break;
        // C, V, X, Y and Z have no case in TryHandleEditKey here, so they end up handled only if
        // the base class handles them.
        case Key.B:
        case Key.C:
        case Key.D:
        case Key.F:
        case Key.H:
        case Key.I:
        case Key.R:
        case Key.S:
        case Key.U:
        case Key.V:
        case Key.X:
        case Key.Y:
        case Key.Z:
        case Key.Delete:       // handle control + key.
          state.WriteTertiary(this.TryHandleEditKey(state));
          break;
        case Key.A:            // handle Ctrl+A - Select All.
          state.WriteTertiary(this.HandleSelectAll(state));
          break;
        case Key.L:
          state.WriteTertiary(this.HandleLinkKey(state));
          break;
        case Key.Back:     // handle backspace.
          state.WriteTertiary(this.HandleBackspace(state));
          break;
        case Key.Left:
        case Key.Up:
        case Key.Right:
        case Key.Down:     // handle arrow keys.
          state.WriteTertiary(this.HandleArrowKey(state));
          break;
        case Key.End:
        case Key.Home:     // handle home/end.
          state.WriteTertiary(this.HandleHomeEnd(state));
          break;
        case Key.PageUp:
        case Key.PageDown:     // handle pageup/pagedown.
          state.WriteTertiary(this.TryHandlePageKey(state));
          break;
        case Key.Tab:
        case Key.Enter:    // handle tab or return.
          state.WriteTertiary(this.HandleTabOrEnter(state));
          break;
        case Key.Escape:   // handle escape.
          state.WriteTertiary(this.HandleEscape(state));
          break;
        // Only F2, F5 and F6 have cases in TryHandleFunctionKey here; F3, F7, F9 and F12 depend on
        // the base class.
        case Key.F5:
        case Key.F2:
        case Key.F3:
        case Key.F6:
        case Key.F7:
        case Key.F9:
        case Key.F12:
          state.WriteTertiary(this.TryHandleFunctionKey(state));
          break;
        case Key.ProcessKey:
          state.WriteTertiary(this.ClearStatus(state));
          break;
        default:
          state.WriteTertiary(false);
          break;
      }
    }

    #endregion
    #region ProcessKeyUp (key up)

    /// <summary>
    /// Handles the release of the shift keys.
    /// </summary>
    internal override void ProcessKeyUp(OptionsState state)
    {
      // Only a shift release (generic, left or right) is claimed, and it refreshes the chart
      // window; any other key up is reported unhandled.
      state.WriteTertiary(true);
      switch (state.ReadMode())
      {
        case Key.ShiftKey:
        case Key.LeftShift:
        case Key.RightShift:
          this.GetWorkbookHost().RefreshChartWindow();
          break;
        default:
          state.WriteTertiary(false);
          break;
      }
    }

    #endregion
    #region TryHandlePageKey (page up/down)

    /// <summary>
    /// Called from ProcessKey.  Handles
    /// PageUp and PageDown events.
    /// </summary>
    internal override bool TryHandlePageKey(OptionsState state)
    {
      bool handled = base.TryHandlePageKey(state);
      if (!handled)
      {
        // The paging axis comes from the lock state: when not locked the page moves through rows,
        // when locked through columns.
        bool selectingVerically = !this.IsLocked();
        // Any key other than PageDown pages backward; from ProcessKey that is PageUp.
        bool isDown = state.ReadMode() == Key.PageDown;
        // A refusal from the status bar still consumes the key, so nothing moves and the key does
        // not pass on.
        if (!this.GetStatusBar().CanNavigateAway())
          return true;

        // The overlay's dirty flag is saved and cleared for the whole move. The finally block puts
        // it back even after the early returns inside the try, and the saved value also decides
        // the fallback after MoveTo.
        bool tabProceed = this.GetOverlay().IsDirty();
        this.GetOverlay().SetDirty(false);

        try
        {
          // The anchor's top-left is the reference cell, and the last selection area gives the
          // extent used while editing.
          CellRange before = this.GetSelectionCell();
          int totalRangesRows = before.Top();
          int totalRangesCols = before.FirstColumn();
          CellRange current = this.GetSelectionRanges().Last();
          int startRow = current.Top();
          int startCol = current.FirstColumn();
          int endRow = current.Bottom();
          int endCol = current.LastColumn();
          int pRow, pCol;     // PageRow and PageCol.

          #region Calculate New Values...

          if (selectingVerically)
          {
            bool isTop = startRow < totalRangesRows;
            // While editing, the observed row is the area's start row when the area begins above
            // the anchor, and its end row otherwise; outside an edit it is the anchor row. For
            // example, an anchor at row 10 and an area of rows 4 to 10 while editing gives row 4.
            int observedRow = this.IsEditing() ? (isTop ? startRow : endRow) : totalRangesRows;

            // Nothing moves when the chosen pane has no visible height, or when paging down and
            // the view's next row is already at or past its last row.
            CellHitInfo info = this.GetPanes().SelectPane(observedRow, totalRangesCols, ScrollAlignment.const_1, true);
            GridLayout viewable = info.GetRangeView();
            if (info.GetPaneState().GetBoundsBottom() <= 0 || (isDown && viewable.GetNextRow() >= viewable.GetView().GetLastRow()))
              return true; // done in the previous operation

            // Read before ProcessRows runs, so saveStartRow keeps the view's earlier first row for
            // the offset below.
            int saveStartRow = viewable.GetFirstRow();
            int totalLength = viewable.GetLastRow();

            // Its result only matters in the hidden-row branch while editing, where false together
            // with a view that started at row 0 keeps row 0.
            bool wholeRowsAtATime = this.GetOverlay().ProcessRows(selectingVerically, isDown ? ScrollControllerBase.ScrollMode.Step : ScrollControllerBase.ScrollMode.None, true, 1);
            // When the observed row can be shown, the target is the earlier first row for PageUp
            // while editing, and otherwise the first row of the pane from FindFirstPane.
            if (this.GetSheetContext().CanShowRow(observedRow))
            {
              if (this.IsEditing() && isDown == false)
                pRow = saveStartRow;
              else
                pRow = this.GetPanes().FindFirstPane(false, selectingVerically).GetRangeView().GetFirstRow();
            }
            else
            {
              int hidEXt1 = viewable.GetFirstRow();
              int hidEXt2 = viewable.GetLastRow();
              int hidEXt3 = viewable.GetLastFullRow();
              int hidEXt4 = observedRow - saveStartRow;

              // The observed row keeps its offset from saveStartRow, applied to the view's first
              // row as read now. If saveStartRow was 20, the observed row is 25 and the first row
              // now reads 45, pRow is 50.
              pRow = hidEXt1 + hidEXt4;
              // An in-view result is adjusted by PreviousRow. A result outside the view is clamped
              // into [first, last] instead.
              if (pRow >= hidEXt1 && pRow <= hidEXt2)
                pRow = this.GetSheetContext().PreviousRow(pRow);
              else
                pRow = CommonHelpers.ClampToRange(hidEXt1, pRow, hidEXt2);

              // hidEXt5 marks an observed row inside the fully visible rows; outside an edit, such
              // a row is kept as the target in place of the computed one.
              bool hidEXt5 = observedRow >= hidEXt1 && observedRow <= hidEXt3;

              if (this.IsEditing())
              {
                if (!wholeRowsAtATime && saveStartRow == 0)
                  pRow = saveStartRow;
              }
              else if (hidEXt5)
                pRow = observedRow;
            }

            // While editing, the column stays on the area's end column when that lies right of the
            // anchor, and on its start column otherwise; outside an edit it is the anchor column.
            if (this.IsEditing())
            {
              if (endCol > totalRangesCols)
                pCol = endCol;
              else
                pCol = startCol;
            }
            else
              pCol = totalRangesCols;
          }
          else
          {
            // The column branch mirrors the row branch: hidEXt7 is the observed column, taken from
            // the area while editing and from the anchor otherwise, and the early return tests the
            // pane's right bound.
            bool hidEXt6 = startCol < totalRangesCols;
            int hidEXt7 = this.IsEditing() ? (hidEXt6 ? startCol : endCol) : totalRangesCols;

            CellHitInfo info = this.GetPanes().SelectPane(totalRangesRows, hidEXt7, ScrollAlignment.const_1, true);
            GridLayout viewable = info.GetRangeView();
            if (info.GetPaneState().GetBoundsRight() <= 0 || (isDown && viewable.GetNextColumn() >= viewable.GetView().GetLastColumn()))
              return true; // done in the previous operation

            int saveStartCol = viewable.GetFirstColumn();
            int totalLength = viewable.GetLastColumn();

            // Same call as in the row branch; selectingVerically is false here.
            bool wholeColsAtATime = this.GetOverlay().ProcessRows(selectingVerically, isDown ? ScrollControllerBase.ScrollMode.Step : ScrollControllerBase.ScrollMode.None, true, 1);

            if (this.GetSheetContext().CanShowColumn(hidEXt7))
            {
              if (this.IsEditing() && !isDown)
                pCol = saveStartCol;
              else
                pCol = this.GetPanes().FindFirstPane(false, selectingVerically).GetRangeView().GetFirstColumn();
            }
            else
            {
              // The hidden-column fallback uses the same offset, clamp and fully-visible test as
              // the row case, with PreviousColumn in place of PreviousRow.
              int hidEXt8 = viewable.GetFirstColumn();
              int hidEXt9 = viewable.GetLastColumn();
              int hidEXt10 = viewable.GetLastFullColumn();
              int hidEXt11 = hidEXt7 - saveStartCol;

              pCol = hidEXt8 + hidEXt11;
              if (pCol >= hidEXt8 && pCol <= hidEXt9)
                pCol = this.GetSheetContext().PreviousColumn(pCol);
              else
                pCol = CommonHelpers.ClampToRange(hidEXt8, pCol, hidEXt9);

              bool hidEXt12 = hidEXt7 >= hidEXt8 && hidEXt7 <= hidEXt10;

              if (this.IsEditing())
              {
                if (!wholeColsAtATime && saveStartCol == 0)
                  pCol = saveStartCol;
              }
              else if (hidEXt12)
                pCol = hidEXt7;
            }

            if (this.IsEditing())
            {
              if (endRow > totalRangesRows)
                pRow = endRow;
              else
                pRow = startRow;
            }
            else
              pRow = totalRangesRows;
          }

          #endregion

          #region Update Range...

          // Edits move at Normal speed and plain navigation at Crawl; MoveTo collapses the target
          // to a single cell with no modifiers.
          Speed endRef = this.IsEditing() ? Speed.Normal : Speed.Crawl;
          bool suss = this.MoveTo(pRow, pCol, endRef, Modifiers.NoneModifier);
          
          // When the overlay was dirty on entry and the move failed, the cells and shapes command
          // flags are set.
          if (tabProceed && !suss)
          {
            // force to next tab.
            this.SetCommandFlags((Targets.Cells | Targets.Shapes));
          }

          #endregion
        }
        finally
        {
          this.GetOverlay().SetDirty(tabProceed);
        }

        // Once the base declines, the key is reported handled whether or not the selection moved.
        return true;
      }
      return handled;
    }

    #endregion

    #endregion
    #region Helpers

    #region GetSelectedRange (selected range)

    /// <summary>
    /// Helper returning the selected range.
    /// </summary>
    private IRange GetSelectedRange()
    {
      // This is the active cell, not the whole selection, so the font toggles and the S check read
      // only that one cell.
      return this.GetSheetContext().ActiveCell();
    }

    #endregion
    #region GetSelectionCell

    /// <summary>
    /// Helper returning the state of the selection cell.
    /// </summary>
    private CellRange GetSelectionCell()
    {
      return this.GetSheetContext().SelectionAnchor();
    }

    #endregion
    #region GetRangeIndex, SetRangeIndex

    /// <summary>
    /// Helper returning the index of the current area of the selection.
    /// </summary>
    private int GetRangeIndex()
    {
      // HandleTabOrEnter starts its area walk at this value.
      return this.GetSheetContext().SelectionCount();
    }

    /// <summary>
    /// Helper for setting the index of the current area of the selection.
    /// </summary>
    private void SetRangeIndex(int index)
    {
      this.GetSheetContext().SetSelectionIndex(index);
    }

    #endregion
    #region GetSelectionRanges

    /// <summary>
    /// Helper returning the state of the selection range.
    /// </summary>
    private RangeIndex GetSelectionRanges()
    {
      return this.GetSheetContext().SelectionRanges();
    }

    #endregion
    #region GetActiveRange

    /// <summary>
    /// Helper returning the currently active range.
    /// </summary>
    private IRange GetActiveRange()
    {
      // The commands built in TryHandleEditKey, and InsertLinkCommand, act on this range rather
      // than on the active cell.
      return this.GetSheetContext().SelectionRange();
    }

    #endregion
    #region GetWorksheet

    /// <summary>
    /// Helper returning the attached worksheet.
    /// </summary>
    private IWorksheet GetWorksheet()
    {
      return this.GetSheetContext().ActiveWorksheet();
    }

    #endregion
    #region GetSheetContext

    /// <summary>
    /// Helper returning the associated sheet context.
    /// </summary>
    private SheetContext GetSheetContext()
    {
      return this.sheetContext;
    }

    #endregion
    #region GetPanes

    private CellHitInfo.PaneElementList GetPanes()
    {
      return this.GetSheetContext().LayoutPanes();
    }

    #endregion

    #region HandleLinkKey (ctrl + l)

    /// <summary>
    /// Only Ctrl+L with a selected object does anything, along one of two paths; every other case
    /// returns false.
    /// </summary>
    private bool HandleLinkKey(OptionsState state)
    {
      bool handled = false;

      Key keyCode = state.ReadMode();
      switch (keyCode)
      {
        case Key.L:    // Ctrl + L
          if(this.IsObjectSelected())
          {
            // While editing and unlocked, with insert or reapply allowed, InsertLinkCommand runs
            // and is told whether insert is allowed.
            if (this.IsEditing() && !this.IsLocked() && (this.GetValidator().CanInsertAutoFilter || this.GetValidator().CanReapplyAutoFilter))
            {
              Command command = new RangeCommands.InsertLinkCommand(this.GetActiveRange(), this.GetValidator().CanInsertAutoFilter);
              this.RunCommand(command, true);
              handled = true;
            }
            else if (this.IsLocked() && !this.IsEditing() && this.GetValidator().CanClearFilter)
            {
              // When locked and not editing, with CanClearFilter, the remove command targets the
              // validator's selection range rather than the sheet context's.
              Command command = new RangeCommands.RemoveLinkCommand(this.GetValidator().SelectionRange, true);
              this.RunCommand(command, true);
              handled = true;
            }
          }
          break;
      }

      return handled;
    }

    #endregion
    #region HandleArrowKey (arrow keys)

    private bool HandleArrowKey(OptionsState state)
    {
      Key keyCode = state.ReadMode();
      // When locked, left and right are unhandled, and up or down only report whether the current
      // pane's hit-test context has pending changes, without moving.
      if(this.IsLocked())
      {
        if(keyCode != Key.Up && keyCode != Key.Down)
          return false;
        return this.GetSheetContext().CurrentPane().GetHitTestContext().HasPendingChanges();
      }

      bool verticalSelection = (keyCode == Key.Up || keyCode == Key.Down);
      bool rightDown = (keyCode == Key.Right || keyCode == Key.Down);

      // With drawing active, the arrow goes to the overlay as one step, Step for right or down and
      // None for left or up; while editing it is left unhandled.
      if (this.IsDrawingActive())
      {
        if (this.IsEditing())
          return false;
        this.GetOverlay().ProcessRows(verticalSelection, rightDown ? ScrollControllerBase.ScrollMode.Step : ScrollControllerBase.ScrollMode.None, this.IsObjectSelected(), 1);
        return true;
      }

      if (!this.GetStatusBar().CanNavigateAway())
        return true;

      // newEndRow and newEndCol start at the anchor's bottom-right, which the down and right
      // branches keep outside an edit.
      CellRange before = this.GetSelectionCell();
      int totalRangesRows = before.Top();
      int totalRangesCols = before.FirstColumn();
      int newEndRow = before.Bottom();
      int newEndCol = before.LastColumn();
      CellRange curRan = this.GetSelectionRanges().Last();
      int startRow = curRan.Top();
      int startCol = curRan.FirstColumn();
      int endRow = curRan.Bottom();
      int endCol = curRan.LastColumn();

      #region update target cell

      if (verticalSelection)
      {
        // then this is up/down...
        if (rightDown)
        {
          // While editing, down starts from the area's start row when the area begins above the
          // anchor, and from its end row otherwise. For example, an anchor of row 5 with an area
          // of rows 2 to 5 starts from row 2.
          bool hidEXt6 = startRow < totalRangesRows;
          newEndRow = this.IsEditing() ? (hidEXt6 ? startRow : endRow) : newEndRow;
          // With an object selected, the jump uses the worksheet's EndDown, which is a data-edge
          // jump. Otherwise FindPreviousRow gives the next row.
          if (this.IsObjectSelected())
            newEndRow = this.GetWorksheet().Cells[newEndRow, totalRangesCols].EndDown.Row;
          else
            newEndRow = this.GetSheetContext().FindPreviousRow(newEndRow);
        }
        else
        {
          // Up starts from the area's end row while editing when that row lies below the anchor's
          // bottom, and from its start row otherwise; outside an edit it starts from the anchor's
          // top.
          bool hidEXt7 = endRow > newEndRow;
          newEndRow = this.IsEditing() ? (hidEXt7 ? endRow : startRow) : totalRangesRows;
          if (this.IsObjectSelected())
            newEndRow = this.GetWorksheet().Cells[newEndRow, totalRangesCols].EndUp.Row;
          else
            newEndRow = this.GetSheetContext().FindNextRow(newEndRow);
        }

        // fix the col...
        if (this.IsEditing())
        {
          // While editing, the column stays on the area's end column when it lies right of the
          // anchor, and on its start column otherwise.
          if (endCol > totalRangesCols)
            newEndCol = endCol;
          else
            newEndCol = startCol;
        }
        else
          newEndCol = totalRangesCols;
      }
      else
      {
        // then this is left/right...
        if (rightDown)
        {
          // Right and left mirror down and up with columns, using EndRight and EndLeft, and
          // FindPreviousColumn and FindNextColumn.
          bool hidEXt8 = startCol < totalRangesCols;
          newEndCol = this.IsEditing() ? (hidEXt8 ? startCol : endCol) : newEndCol;
          if (this.IsObjectSelected())
            newEndCol = this.GetWorksheet().Cells[totalRangesRows, newEndCol].EndRight.Column;
          else
            newEndCol = this.GetSheetContext().FindPreviousColumn(newEndCol);
        }
        else
        {
          bool hidEXt9 = endCol > newEndCol;
          newEndCol = this.IsEditing() ? (hidEXt9 ? endCol : startCol) : totalRangesCols;
          if (this.IsObjectSelected())
            newEndCol = this.GetWorksheet().Cells[totalRangesRows, newEndCol].EndLeft.Column;
          else
            newEndCol = this.GetSheetContext().FindNextColumn(newEndCol);
        }

        // fix the row...
        if (this.IsEditing())
        {
          // The row is kept the same way: the end row while editing if it lies below the anchor,
          // else the start row, and the anchor's top outside an edit.
          if (endRow > totalRangesRows)
            newEndRow = endRow;
          else
            newEndRow = startRow;
        }
        else
          newEndRow = totalRangesRows;
      }

      #endregion

      #region update previous range reference

      // Speed is Normal while editing and Crawl otherwise; every arrow move carries the Shift
      // modifier, and the move's result is not checked.
      Speed endRef = this.IsEditing() ? Speed.Normal : Speed.Crawl;

      // then this is up/down/left/right
      this.MoveTo(newEndRow, newEndCol, endRef, Modifiers.Shift);

      #endregion

      return true;
    }

    #endregion
    #region HandleBackspace (back)

    private bool HandleBackspace(OptionsState state)
    {
      if (this.IsLocked())
        return false;

      // With no object selected and no edit, Backspace opens an edit session in Enter mode with
      // empty text; otherwise it only calls EnsureActiveVisible for cells and shapes.
      if (!this.IsObjectSelected() && !this.IsEditing())
      {
        this.GetStatusBar().BeginEditSession(DataType.Text, EditMode.Enter, EditOptions.const_3, "");
      }
      else
      {
        // revert...
        this.GetSheetContext().EnsureActiveVisible((Targets.Cells | Targets.Shapes));
      }
      return true;
    }

    #endregion
    #region HandleTabOrEnter (tab or enter)

    private bool HandleTabOrEnter(OptionsState state)
    {
      // if return/tab...
      bool isReturn = false;
      // isReturn is assigned inside the test and keeps telling Enter from Tab for the rest of the
      // method.
      if (isReturn = (state.ReadMode() == Key.Enter))
      {
        // When locked, Enter goes on to the move below only if editing or an object is selected.
        // When unlocked with an object selected, it runs a session query on Axis.Y while editing
        // or Axis.Z otherwise, and stops.
        if (this.IsLocked())
        {
          if (!this.IsEditing() && !this.IsObjectSelected())
          {
            return false;
          }
        }
        else if (this.IsObjectSelected())
        {
          this.GetStatusBar().RunSessionQuery(this.IsEditing() ? Axis.Y : Axis.Z, EditOptions.None);
          return true;
        }
      }
      else if (this.IsObjectSelected() || this.IsLocked())
      {
        // Tab is left unhandled whenever an object is selected or the sheet is locked.
        return false;
      }

      // If the status bar does not allow entering an edit, the key is consumed without a move.
      if (!this.GetStatusBar().CanEnterEdit())
        return true;

      RangeIndex sRange = this.GetSelectionRanges();
      // The simple path applies when the selection is a single area equal to the anchor; any other
      // selection walks through its areas in the loop below.
      CellRange vBefore = this.GetSelectionCell();

      // if not really a range or N1...
      bool hasXRanges = (sRange.Count() == 1 && sRange.First().IsSameRange(vBefore));

      int totalRangesRows = vBefore.Top();
      int totalRangesCols = vBefore.FirstColumn();
      int newStartRow = vBefore.Bottom();
      int newStartCol = vBefore.LastColumn();

      int searchRow = totalRangesRows;
      int searchCol = totalRangesCols;

      // If the anchor cell is not editable in the worksheet host, nothing moves, but the key is
      // still consumed.
      Worksheet2 autoFilter = this.GetSheetContext().WorksheetHost();
      if (!autoFilter.IsRowEditable(searchRow, searchCol))
      {
        return true; // no movement.
      }

      if (hasXRanges)
      {
        if (isReturn)
        {
          // On the simple path Enter moves by row, from the anchor's top through FindNextRow while
          // editing, and otherwise from its bottom through FindPreviousRow; Tab does the same by
          // column.
          searchRow = this.IsEditing() ? this.GetSheetContext().FindNextRow(totalRangesRows) : this.GetSheetContext().FindPreviousRow(newStartRow);
        }
        else
        {
          searchCol = this.IsEditing() ? this.GetSheetContext().FindNextColumn(totalRangesCols) : this.GetSheetContext().FindPreviousColumn(newStartCol);
        }
      }
      else
      {
        /////////////////////////////////////////////////////
        // there are other ranges to be had here.
        /////////////////////////////////////////////////////

        // first get the index of the current range...
        int startIndex = this.GetRangeIndex();

        // and a candidate range...
        CellRange candidateRange = sRange.GetItem(startIndex);

        // loop until our candidate is found...
        while (true)
        {
          // Each pass steps one cell inside the candidate area: Enter moves along rows first and
          // then to the next column, Tab along columns first and then to the next row. Outside an
          // edit the walk goes forward and, past the last cell, enters the next area at its
          // top-left, wrapping to index 0. While editing it goes backward, entering the previous
          // area at its bottom-right and wrapping to the last index.
          if (isReturn)
          {
            if (this.IsEditing())
            {
              searchRow = autoFilter.FindPreviousVisibleColumn(searchRow, candidateRange.Top());
              if (searchRow < candidateRange.Top())
              {
                searchRow = candidateRange.Bottom();
                searchCol = autoFilter.FindPreviousVisibleRow(searchCol, candidateRange.FirstColumn());
                if (searchCol < candidateRange.FirstColumn())
                {
                  --startIndex;
                  if (startIndex < 0)
                    startIndex = sRange.Count() - 1;
                  candidateRange = sRange.GetItem(startIndex);
                  searchRow = candidateRange.Bottom();
                  searchCol = candidateRange.LastColumn();
                }
              }
            }
            else
            {
              // For example, in an area of rows 2 to 4 and columns 1 to 2, a step that passes row
              // 4 resets to row 2 and moves the column on from column 1.
              searchRow = autoFilter.FindNextVisibleColumn(searchRow, candidateRange.Bottom());
              if (searchRow > candidateRange.Bottom())
              {
                searchRow = candidateRange.Top();
                searchCol = autoFilter.FindNextVisibleRow(searchCol, candidateRange.LastColumn());
                if (searchCol > candidateRange.LastColumn())
                {
                  ++startIndex;
                  if (startIndex >= sRange.Count())
                    startIndex = 0;
                  candidateRange = sRange.GetItem(startIndex);
                  searchRow = candidateRange.Top();
                  searchCol = candidateRange.FirstColumn();
                }
              }
            }
          }
          else
          {
            if (this.IsEditing())
            {
              searchCol = autoFilter.FindPreviousVisibleRow(searchCol, candidateRange.FirstColumn());
              if (searchCol < candidateRange.FirstColumn())
              {
                searchCol = candidateRange.LastColumn();
                searchRow = autoFilter.FindPreviousVisibleColumn(searchRow, candidateRange.Top());
                if (searchRow < candidateRange.Top())
                {
                  --startIndex;
                  if (startIndex < 0)
                    startIndex = sRange.Count() - 1;
                  candidateRange = sRange.GetItem(startIndex);
                  searchRow = candidateRange.Bottom();
                  searchCol = candidateRange.LastColumn();
                }
              }
            }
            else
            {
              searchCol = autoFilter.FindNextVisibleRow(searchCol, candidateRange.LastColumn());
              if (searchCol > candidateRange.LastColumn())
              {
                searchCol = candidateRange.FirstColumn();
                searchRow = autoFilter.FindNextVisibleColumn(searchRow, candidateRange.Bottom());
                if (searchRow > candidateRange.Bottom())
                {
                  ++startIndex;
                  if (startIndex >= sRange.Count())
                    startIndex = 0;
                  candidateRange = sRange.GetItem(startIndex);
                  searchRow = candidateRange.Top();
                  searchCol = candidateRange.FirstColumn();
                }
              }
            }
          }

          // get a selection...
          if (!this.GetSheetContext().WorksheetHost().IsRowEditable(searchRow, searchCol))
            continue;

          // is it GOOD ?
          CellRange newGoodRange = new CellRange(searchRow, searchCol);
          // NormalizeRange returns the range enclosing the cell. When it equals the single cell, the
          // position is accepted.
          CellRange goodRange = this.GetSheetContext().NormalizeRange(newGoodRange);
          // A position is accepted when it is editable and the range enclosing it is that one
          // cell; a cell that is not editable is skipped by continuing the walk.
          if (newGoodRange.IsSameRange(goodRange))
            break;

          // Inside a larger enclosing range, the walk stops when it is at that range's entry
          // corner for the direction; otherwise it jumps to the range's far edge so the next step
          // leaves it. That edge is the bottom for Enter outside an edit and the top while
          // editing, and the last column for Tab outside an edit and the first while editing.
          if (isReturn)
          {
            if (this.IsEditing())
            {
              if (searchRow == goodRange.Bottom() && searchCol == goodRange.FirstColumn())
                break;
              searchRow = goodRange.Top();
            }
            else
            {
              if (searchRow == goodRange.Top() && searchCol == goodRange.FirstColumn())
                break;
              searchRow = goodRange.Bottom();
            }
          }
          else
          {
            if (this.IsEditing())
            {
              if (searchRow == goodRange.Top() && searchCol == goodRange.LastColumn())
                break;
              searchCol = goodRange.FirstColumn();
            }
            else
            {
              if (searchRow == goodRange.Top() && searchCol == goodRange.FirstColumn())
                break;
              searchCol = goodRange.LastColumn();
            }
          }
        }

        // save off the new index.
        this.SetRangeIndex(startIndex);
      }

      // The chosen area index is stored before the move, which runs with Shift at Crawl on the
      // simple path and at Max after an area walk.
      Speed endRef = (hasXRanges ? Speed.Crawl : Speed.Max);
      this.MoveTo(searchRow, searchCol, endRef, Modifiers.Shift);
      return true;
    }

    #endregion
    #region HandleEscape (Escape)

    private bool HandleEscape(OptionsState state)
    {
      // Escape turns the input message off and commits the status bar, and it is reported handled
      // in any lock or edit state.
      this.GetSheetContext().UpdateInputMessage(false);
      this.GetStatusBar().Commit();
      return true;
    }

    #endregion
    #region HandleHomeEnd (end/home)

    private bool HandleHomeEnd(OptionsState state)
    {
      if (this.IsLocked())
        return false;
      if (!this.GetStatusBar().CanNavigateAway())
        return true;

      // End and Home differ only in where the target starts and in the final adjustment below.
      bool wipeEnd = state.ReadMode() == Key.End;
      CellHitInfo range = this.GetSheetContext().CurrentPane();
      CellRange viewable = this.GetSelectionCell();
      int startRow = viewable.Top();

      int at1, at2;

      // With an object selected, End aims at the used range's last row and column, and Home at the
      // current pane's scroll minimums; with drawing active, it aims at the range view's end or
      // start.
      if (this.IsObjectSelected())
      {
        if (wipeEnd)
        {
          at1 = this.GetSheetContext().UsedLastRow();
          at2 = this.GetSheetContext().UsedLastColumn();
        }
        else
        {
          at1 = range.GetVerticalScrollMin();
          at2 = range.GetHorizontalScrollMin();
        }
      }
      else if (this.IsDrawingActive())
      {
        GridLayout ranningsomething = range.GetRangeView();
        if (wipeEnd)
        {
          at1 = ranningsomething.GetEndRow();
          at2 = ranningsomething.GetEndColumn();
        }
        else
        {
          at1 = ranningsomething.GetStartRow();
          at2 = ranningsomething.GetStartColumn();
        }
      }
      else
      {
        // Otherwise the row stays on the anchor's top, and the column goes to the active cell's
        // EndRight for End or to the pane's horizontal scroll minimum for Home.
        if (wipeEnd)
        {
          at1 = startRow;
          at2 = this.GetSelectedRange().EndRight.Column;
        }
        else
        {
          at1 = startRow;
          at2 = range.GetHorizontalScrollMin();
        }
      }

      // Both coordinates then pass through NextRow and NextColumn for End, or PreviousRow and
      // PreviousColumn for Home.
      if (wipeEnd)
      {
        at1 = this.GetSheetContext().NextRow(at1);
        at2 = this.GetSheetContext().NextColumn(at2);
      }
      else
      {
        at1 = this.GetSheetContext().PreviousRow(at1);
        at2 = this.GetSheetContext().PreviousColumn(at2);
      }

      // do the update...
      Speed saveSel = this.IsEditing() ? Speed.Fast : Speed.Crawl;

      // Moves with Shift at Fast speed while editing and at Crawl otherwise.
      this.MoveTo(at1, at2, saveSel, Modifiers.Shift);

      return true;
    }

    #endregion
    #region HandleSelectAll (space and ctrl-a)

    private bool HandleSelectAll(OptionsState state)
    {
      if (this.IsLocked())
        return false;
      if (!this.GetStatusBar().CanNavigateAway())
        return true;

      IRange newRange = null;

      switch (state.ReadMode())
      {
        // ctrl-a...
        case Key.A:
          // Ctrl+A selects the worksheet's Range only when an object is selected; otherwise
          // newRange stays null and the key is unhandled.
          if (this.IsObjectSelected())
            newRange = this.GetWorksheet().Range;
          break;
        // space... for whole address ranges...
        case Key.Space:
          if (this.IsObjectSelected() || this.IsEditing())
          {
            CellRange currentRange = this.GetSelectionRanges().Last();
            newRange = RangeHelper.GetRectRange(this.GetWorksheet(), currentRange);

            // Space widens the last selection area's rectangle, to whole columns when an object is
            // selected and then to whole rows while editing. For example, B2:C3 with an object
            // selected and no edit becomes columns B:C; with both set, EntireRow is applied to
            // that column range.
            if (this.IsObjectSelected())
              newRange = newRange.EntireColumn;
            if (this.IsEditing())
              newRange = newRange.EntireRow;
          }
          break;
      }

      if (newRange != null)
      {
        CellRange coords = RangeHelper.ToCellRect(newRange);
        this.ApplySelection(coords, Speed.Normal, Modifiers.Shift);

        // The advanced flag is set only when a selection was applied.
        state.WriteAdvanced(true);

        return true;
      }
      return false;
    }

    #endregion
    #region MoveTo (change range)

    /// <summary>
    /// Moves the selection to a single cell.
    /// </summary>
    private bool MoveTo(int row, int column, Speed speed, Modifiers modifiers)
    {
      // Collapses the target to a one-cell area.
      return this.SelectArea(row, column, row, column, speed, modifiers);
    }

    /// <summary>
    /// Moves the selection to the given area.
    /// </summary>
    private bool SelectArea(int firstRow, int firstColumn, int lastRow, int lastColumn, Speed speed, Modifiers modifiers)
    {
      return this.ApplySelection(new CellRange(firstRow, firstColumn, lastRow, lastColumn), speed, modifiers);
    }

    private bool ApplySelection(CellRange area, Speed speed, Modifiers modifiers)
    {
      // Every move made while editing carries the Command modifier on top of whatever the caller
      // passed.
      if (this.IsEditing())
        modifiers |= Modifiers.Command;

      bool retresu = this.GetSheetContext().SelectCell(area, speed, modifiers, (Targets.Cells | Targets.Shapes));
      // ApplySelection runs after every selection attempt, even when SelectCell reports failure.
      this.GetSheetContext().ApplySelection();
      return retresu;
    }

    #endregion

    #endregion
}
