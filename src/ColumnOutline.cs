/*
 * Holds one worksheet window's view state: the windowOptions bit set (display toggles, freeze and
 * split flags, view mode), two scroll origins, the paneSplit record and up to four lazily created
 * ColumnRule panes, one of which is active and carries the cell selection. Public properties call
 * CheckWorksheetState first, change state, and raise NotifyChanged with an ActivateKind naming
 * what changed. WriteSheetView, WritePane and WriteSelections emit the sheetView, pane and
 * selection elements. ReadPaneDefaults, ReadSelection and AttachHandlers read those elements back
 * through small helper objects. The row and column insert and delete methods shift split counts
 * and pane scroll positions so frozen regions keep covering the same cells.
 */
using System;
using System.Collections.Generic;
using SpreadsheetGear;
using SpreadsheetGear.Data;
using SpreadsheetGear.Advanced.Cells;
using SpreadsheetGear.Shapes;
using SpreadsheetGear.Drawing;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab {
		internal partial class ColumnOutline : SpreadsheetGear.IWorksheetWindowInfo, SpreadsheetGear.IPanes {
	/// <summary>
	/// Read-only here; the value is the windowOptions bit read by GetRightToLeft.
	/// </summary>
	public Boolean DisplayRightToLeft {
		get {
			return this.GetRightToLeft();
		}
	}
	/// <summary>
	/// The setter raises a Layout notification only when the stored bit actually changes, so
	/// assigning the current value is silent.
	/// </summary>
	public Boolean DisplayZeros {
		get {
			return this.GetShowZeros();
		}
		set {
			this.CheckWorksheetState();
			if (this.GetShowZeros() != value) {
				this.SetShowZeros(value);
				this.NotifyChanged(ActivateKind.Layout);
			}
		}
	}
	/// <summary>
	/// Setting true freezes at the active cell: with no existing split, SetFreezePanes turns the
	/// cell's offset from the scroll origin into the frozen row and column counts.
	/// </summary>
	public Boolean FreezePanes {
		get {
			return this.GetFrozen();
		}
		set {
			this.CheckWorksheetState();
			SpreadsheetGear.IRange cell = this.ActiveCell;
			this.SetFreezePanes(cell.Row, cell.Column, value);
		}
	}
	/// <summary>
	/// The binder holds this window and the reader. Attributes of the current element are read
	/// first, then its children, and each is routed to the binder's callbacks.
	/// </summary>
	internal void AttachHandlers(ElementReader reader) {
		ViewEventBinder binder = new ViewEventBinder();
		binder.Window = this;
		binder.Reader = reader;
		binder.Reader.ReadAttributes(binder.ReadViewAttribute);
		binder.Reader.ReadChildren(binder.ReadViewChild);
	}
	/// <summary>
	/// Only values that differ from the defaults are written, so a window with default options
	/// yields a nearly empty element. Chart sheets skip the cell-display attributes and always get
	/// zoomToFit. The pane element is written before the selection elements, and both are written
	/// before the element is closed.
	/// </summary>
	internal void WriteSheetView(ElementWriter2 writer, Worksheet2 sheet) {
		Boolean isChartSheet = sheet.SheetKind == SheetType.Chart;
		writer.WriteStartElement("sheetView");
		if (!isChartSheet) {
			if (this.GetShowFormulas()) writer.WriteBoolAttribute("showFormulas", true);
			if (!this.GetShowGridLines()) writer.WriteBoolAttribute("showGridLines", false);
			if (!this.GetShowRowColHeaders()) writer.WriteBoolAttribute("showRowColHeaders", false);
			if (!this.GetShowZeros()) writer.WriteBoolAttribute("showZeros", false);
			if (this.GetRightToLeft()) writer.WriteBoolAttribute("rightToLeft", true);
		}
		// tabSelected is written when the workbook's active tab index equals this sheet's index,
		// for chart sheets as well.
		if (sheet.parentWorkbook.windowInfo.ActiveTabIndex() == sheet.Index) writer.WriteBoolAttribute("tabSelected", true);
		if (!isChartSheet) {
			if (!this.GetShowOutlineSymbols()) writer.WriteBoolAttribute("showOutlineSymbols", false);
			// defaultGridColor=false appears only for a non-automatic gridline color, and colorId
			// is then omitted when the id equals 64.
			if (!this.IsAutomaticGridline()) {
				writer.WriteBoolAttribute("defaultGridColor", false);
				if (this.GridlineColorId != 64) writer.WriteIntAttribute("colorId", this.GridlineColorId);
			}
			if ((windowOptions & RowFlags.PageBreakPreview) != 0) writer.WriteStringAttribute("view", "pageBreakPreview");
			// The bitwise OR of the two origins is zero only when both are zero, so topLeftCell is
			// written whenever either origin has moved.
			if ((this.GetScrollRowOrigin() | this.GetScrollColumnOrigin()) != 0) writer.WriteRangeAttribute("topLeftCell", new CellPosition(this.GetScrollRowOrigin(), this.GetScrollColumnOrigin()));
		}
		// A ZoomScale of 0 reads as 100 through Zoom, so both 0 and 100 count as the default and
		// are not written.
		if (this.ZoomScale != 100 && this.ZoomScale != 0) writer.WriteIntAttribute("zoomScale", this.ZoomScale);
		writer.WriteIntAttribute("workbookViewId", 0);
		if (sheet.SheetKind == SheetType.Chart) writer.WriteBoolAttribute("zoomToFit", true);
		this.WritePane(writer, sheet);
		this.WriteSelections(writer);
		writer.CloseElement();
	}
	/// <summary>
	/// The pane starts as TopLeft, so an element without an activePane attribute leaves the
	/// top-left pane active; ReadPaneAttribute may replace it before SetActivePane applies the
	/// result.
	/// </summary>
	internal void ReadPaneDefaults(ElementReader reader) {
		PaneInitializer initializer = new PaneInitializer();
		initializer.Window = this;
		initializer.Reader = reader;
		initializer.Pane = ColumnKind.TopLeft;
		initializer.Reader.ReadAttributes(initializer.ReadPaneAttribute);
		this.SetActivePane(initializer.Pane);
	}
	/// <summary>
	/// Nothing is written when both split counts are zero. The state attribute comes from two bits:
	/// Frozen alone gives frozenSplit, Frozen with NoSplitWhenFrozen gives frozen, and any other
	/// combination writes no state.
	/// </summary>
	internal void WritePane(ElementWriter2 writer, Worksheet2 sheet) {
		if ((this.paneSplit.SplitColumn | this.paneSplit.SplitRow) != 0) {
			writer.WriteStartElement("pane");
			writer.WriteIntAttribute("xSplit", this.paneSplit.SplitColumn);
			writer.WriteIntAttribute("ySplit", this.paneSplit.SplitRow);
			writer.WriteRangeAttribute("topLeftCell", new CellPosition(this.paneSplit.GetScrollRow(), this.paneSplit.GetScrollColumn()));
			if (this.ActivePane2.GetPosition() != ColumnKind.TopLeft) writer.WriteStringAttribute("activePane", FormatPaneName(this.ActivePane2.GetPosition()));
			RowFlags i = this.windowOptions & (RowFlags.NoSplitWhenFrozen | RowFlags.Frozen);
			if (i == RowFlags.Frozen) {
				writer.WriteStringAttribute("state", "frozenSplit");
			} else if (i == (RowFlags.NoSplitWhenFrozen | RowFlags.Frozen)) {
				writer.WriteStringAttribute("state", "frozen");
			}
			writer.CloseElement();
		}
	}
	/// <summary>
	/// This is the inverse of FormatPaneName: "bottomLeft" pairs with TopRight and "topRight" pairs
	/// with BottomLeft. An unknown name is reported through the reader and falls back to TopLeft.
	/// </summary>
	internal static ColumnKind ParsePaneName(String name, ElementReader reader) {
		if (name == "bottomLeft") return ColumnKind.TopRight;
		if (name == "bottomRight") return ColumnKind.BottomRight;
		if (name == "topLeft") return ColumnKind.TopLeft;
		if (name == "topRight") return ColumnKind.BottomLeft;
		reader.ReportError();
		return ColumnKind.TopLeft;
	}
	/// <summary>
	/// TopLeft, and any value not listed in the switch, formats as "topLeft".
	/// </summary>
	internal static String FormatPaneName(ColumnKind pane) {
		switch (pane) {
			case ColumnKind.TopRight:
				return "bottomLeft";
			case ColumnKind.BottomRight:
				return "bottomRight";
			case ColumnKind.BottomLeft:
				return "topRight";
		}
		return "topLeft";
	}
	/// <summary>
	/// Missing attributes are filled in from each other. A missing sqref takes the active cell, or
	/// cell (0,0) when both are missing. A missing activeCell takes the sqref when it is a single
	/// cell, otherwise the sqref's first row and column. For example, sqref B2:D4 with no
	/// activeCell gives active cell B2. The result is applied to the named pane (TopLeft by
	/// default) without notification.
	/// </summary>
	internal void ReadSelection(ElementReader reader, Worksheet2 sheet) {
		SelectionResolver resolver = new SelectionResolver();
		resolver.Reader = reader;
		resolver.Sheet = sheet;
		resolver.Pane = ColumnKind.TopLeft;
		resolver.ActiveCellRange = null;
		resolver.SqrefRange = null;
		resolver.ActiveCellIndex = 0;
		resolver.Reader.ReadAttributes(resolver.ReadSelectionAttribute);
		if (resolver.SqrefRange == null) {
			resolver.SqrefRange = resolver.ActiveCellRange;
			if (resolver.SqrefRange == null) resolver.SqrefRange = new CellArea(resolver.Sheet, 0, 0);
		}
		if (resolver.ActiveCellRange == null) resolver.ActiveCellRange = resolver.SqrefRange.IsSingleCell() ? resolver.SqrefRange : new CellArea(resolver.Sheet, resolver.SqrefRange.Row, resolver.SqrefRange.Column);
		this.GetPane(resolver.Pane).SetRange(resolver.ActiveCellRange, resolver.ActiveCellIndex, resolver.SqrefRange, false);
	}
	/// <summary>
	/// One selection element is written per pane, in index order. A pane whose selection is the
	/// single cell (0,0) is skipped because that is exactly what ReadSelection assumes when
	/// attributes are missing.
	/// </summary>
	internal void WriteSelections(ElementWriter2 writer) {
		Int32 pn = this.Count;
		for (Int32 i = 0; i < pn; i++) {
			ColumnKind j = this.GetPaneForIndex(i);
			ColumnRule pane = this.GetPane(j);
			CellArea k = pane.GetSelectedRange();
			Int32 l = pane.GetActiveCellIndex();
			if (k.IsSingleCell() && k.Row == 0 && k.Column == 0) continue;
			writer.WriteStartElement("selection");
			if (j != ColumnKind.TopLeft) writer.WriteStringAttribute("pane", FormatPaneName(j));
			CellArea m = pane.GetActiveRange();
			writer.WriteRangeAttribute("activeCell", new CellPosition(m.Row, m.Column));
			// activeCellId is omitted when it is 0, which matches ReadSelection's default.
			if (l != 0) writer.WriteIntAttribute("activeCellId", l);
			if (!k.IsSingleCell() || k.Row != 0 || k.Column != 0) {
				// The sqref value is written by the range's own address writer, between a raw
				// start and end attribute.
				writer.Writer().WriteStartAttribute("sqref");
				k.WriteAddress(writer);
				writer.Writer().WriteEndAttribute();
			}
			writer.CloseElement();
		}
	}
	/// <summary>
	/// If the last pane's scroll row lies below the insertion point, it moves down by count, capped
	/// at MaxRowIndex. When frozen with a row split, k is the last frozen row. An insertion at or
	/// above it grows the split so the frozen region still ends on the same content. Example:
	/// ScrollRow 0, SplitRow 3 gives k 2; inserting 2 rows at index 1 gives SplitRow = min(4,
	/// 1048574) - 0 + 1 = 5.
	/// </summary>
	internal void InsertRows(Int32 index, Int32 count) {
		Int32 i = this.GetLastPaneRow();
		if (i > index) this.SetLastPaneRow(Math.Min(i + count, SpreadsheetLimits.MaxRowIndex));
		if (this.GetFrozen() && this.paneSplit.SplitRow != 0) {
			Int32 j = this.ScrollRow;
			Int32 k = j + this.paneSplit.SplitRow - 1;
			if (k >= index) this.paneSplit.SplitRow = Math.Min(k + count, 1048574) - j + 1;
		}
	}
	/// <summary>
	/// The last pane's scroll row moves up by count, but not above GetVisibleScrollRow()+1. That
	/// getter returns -1 for a frozen row split, so the floor there is row 0. The frozen split
	/// shrinks but keeps at least one row: ScrollRow 0, SplitRow 5 gives l 4, and deleting 3 rows
	/// at index 1 gives max(1,0) - 0 + 1 = 2 rows.
	/// </summary>
	internal void DeleteRows(Int32 index, Int32 count) {
		Int32 i = this.GetLastPaneRow();
		Int32 j = i;
		if (i > index) this.SetLastPaneRow(j = Math.Max(i - count, this.GetVisibleScrollRow() + 1));
		if (this.GetFrozen() && this.paneSplit.SplitRow != 0) {
			Int32 k = this.ScrollRow;
			Int32 l = k + this.paneSplit.SplitRow - 1;
			if (l >= index) {
				this.paneSplit.SplitRow = Math.Max(l - count, k) - k + 1;
				l = k + this.paneSplit.SplitRow - 1;
			}
			// If the bottom pane was moved into the frozen rows (j <= l) after starting below them
			// (i > l), it is placed on the first row after the frozen region.
			if (j <= l && i > l) this.SetLastPaneRow(l + 1);
		}
	}
	/// <summary>
	/// Mirrors InsertRows for the second pane's scroll column, with the frozen end capped at 16382
	/// before it is turned back into a count from the column origin.
	/// </summary>
	internal void InsertColumns(Int32 index, Int32 count) {
		Int32 i = this.GetSecondPaneColumn();
		if (i > index) this.SetSecondPaneColumn(Math.Min(i + count, SpreadsheetLimits.MaxColumnIndex));
		if (this.GetFrozen() && this.paneSplit.SplitColumn != 0) {
			Int32 j = this.ScrollColumn + this.paneSplit.SplitColumn - 1;
			if (j >= index) this.paneSplit.SplitColumn = Math.Min(j + count, 16382) - this.GetScrollColumnOrigin() + 1;
		}
	}
	/// <summary>
	/// Mirrors DeleteRows for columns: the second pane's column moves left but not before the
	/// visible origin + 1, the frozen split keeps at least one column, and a pane pushed into the
	/// frozen columns is moved just past them.
	/// </summary>
	internal void DeleteColumns(Int32 index, Int32 count) {
		Int32 i = this.GetSecondPaneColumn();
		Int32 j = i;
		if (i > index) this.SetSecondPaneColumn(j = Math.Max(i - count, this.GetVisibleScrollColumn() + 1));
		if (this.GetFrozen() && this.paneSplit.SplitColumn != 0) {
			Int32 k = this.ScrollColumn;
			Int32 l = k + this.paneSplit.SplitColumn - 1;
			if (l >= index) {
				this.paneSplit.SplitColumn = Math.Max(l - count, k) - this.GetScrollColumnOrigin() + 1;
				l = k + this.paneSplit.SplitColumn - 1;
			}
			if (j <= l && i > l) this.SetSecondPaneColumn(l + 1);
		}
	}
	/// <summary>
	/// Does nothing when the frozen state already matches freeze. With no split, the split counts
	/// are the row and column offsets from the scroll origin, each at least 1 when nonzero; if both
	/// are zero, one row and one column are frozen. Example: origin (0,0), row 3, column 0 gives
	/// SplitRow 3, SplitColumn 0. The split flag records that freezing created the split.
	/// </summary>
	internal void SetFreezePanes(Int32 row, Int32 column, Boolean freeze) {
		if (this.GetFrozen() != freeze) {
			Int32 i = 0;
			Int32 j = 0;
			if (freeze) {
				ColumnRule active = this.ActivePane2;
				if (this.paneSplit.SplitColumn == 0 && this.paneSplit.SplitRow == 0) {
					Int32 k = column;
					Int32 l = row;
					if (k != 0) k = Math.Max(k - this.GetScrollColumnOrigin(), 1);
					if (l != 0) l = Math.Max(l - this.GetScrollRowOrigin(), 1);
					if (k == 0 && l == 0) {
						k = 1;
						l = 1;
					}
					this.paneSplit.SplitColumn = (UInt16)k;
					this.paneSplit.SplitRow = (UInt16)l;
					this.SetSplitFlag(true);
				} else {
					// An existing unfrozen split is turned into whole visible counts through
					// SplitColumns and SplitRows, with a minimum of one.
					if (this.paneSplit.SplitColumn != 0) this.paneSplit.SplitColumn = (UInt16)Math.Max(this.SplitColumns, 1);
					if (this.paneSplit.SplitRow != 0) this.paneSplit.SplitRow = (UInt16)Math.Max(this.SplitRows, 1);
				}
				// The scrollable pane must start at or after the first unfrozen column, capped at
				// MaxColumnIndex; it is only moved forward, never back.
				if (this.paneSplit.SplitColumn != 0) {
					Int32 k = this.GetScrollColumnOrigin() + this.paneSplit.SplitColumn;
					if (k > SpreadsheetLimits.MaxColumnIndex) k = SpreadsheetLimits.MaxColumnIndex;
					if (k > this.paneSplit.GetScrollColumn()) this.paneSplit.SetScrollColumn(k);
				}
				if (this.paneSplit.SplitRow != 0) {
					Int32 l = this.GetScrollRowOrigin() + this.paneSplit.SplitRow;
					if (l > SpreadsheetLimits.MaxRowIndex) l = SpreadsheetLimits.MaxRowIndex;
					if (l > this.paneSplit.GetScrollRow()) this.paneSplit.SetScrollRow(l);
				}
				// Every pane gets a copy of the active pane's selection, so the selection is the
				// same whichever pane becomes active.
				for (Int32 p = 0; p < ((IPanes)this).Count; p++) {
					ColumnKind m = this.GetPaneForIndex(p);
					this.GetPane(m);
					this.GetPane(m).SetRange(active.GetActiveRange(), active.GetActiveCellIndex(), active.GetSelectedRange(), true);
				}
				this.SetFrozen(true);
			} else {
				// The split counts are saved before clearing. If freezing created the split (split
				// flag set), the counts are dropped and the split disappears. Otherwise they are
				// passed after clearing to ScrollColumnsBy and ScrollRowsBy, the same calls the
				// SplitColumns and SplitRows setters use.
				i = this.paneSplit.SplitColumn;
				j = this.paneSplit.SplitRow;
				if (this.GetSplitFlag()) {
					i = 0;
					j = 0;
					this.paneSplit.SetScrollColumn(0);
					this.paneSplit.SetScrollRow(0);
					this.SetSplitFlag(false);
				}
				this.paneSplit.SplitColumn = 0;
				this.paneSplit.SplitRow = 0;
				this.paneSplit.SetScrollRow(0);
				this.paneSplit.SetScrollColumn(0);
				this.SetFrozen(false);
				if (i != 0) this.ScrollColumnsBy(i);
				if (j != 0) this.ScrollRowsBy(j);
			}
			// Both branches re-pick the active pane for the new layout before the Panes
			// notification is raised.
			this.UpdatePaneState();
			this.NotifyChanged(ActivateKind.Panes);
		}
	}
	/// <summary>
	/// An automatic gridline reads as SilverColor. The setter stores the closest palette index, so
	/// the value read back can differ from the one assigned, and the setter always clears the
	/// automatic bit.
	/// </summary>
	public SpreadsheetGear.Color GridlineColor {
		get {
			this.CheckWorksheetState();
			if (this.IsAutomaticGridline()) return SilverColor;
			return this.Owner.parentWorkbook.GetPaletteColor(this.GridlineColorId);
		}
		set {
			this.CheckWorksheetState();
			Int32 i = this.Owner.parentWorkbook.FindClosestColorIndex(value);
			if (this.IsAutomaticGridline() || i != this.GridlineColorId) {
				this.SetAutomaticGridline(false);
				this.GridlineColorId = i;
				this.NotifyChanged(ActivateKind.Gridlines);
			}
		}
	}
	/// <summary>
	/// -1 stands for automatic. Other values are converted through CodeMapper between the public
	/// index and the stored GridlineColorId.
	/// </summary>
	public Int32 GridlineColorIndex {
		get {
			this.CheckWorksheetState();
			if (this.IsAutomaticGridline()) return -1;
			return CodeMapper.ToOffsetCode(this.GridlineColorId);
		}
		set {
			this.CheckWorksheetState();
			if (value == -1) {
				if (!this.IsAutomaticGridline()) {
					this.SetAutomaticGridline(true);
					this.NotifyChanged(ActivateKind.Gridlines);
				}
			} else {
				Int32 i = CodeMapper.ToBiasedDefaultCode(value);
				if (this.IsAutomaticGridline() || i != this.GridlineColorId) {
					this.SetAutomaticGridline(false);
					this.GridlineColorId = i;
					this.NotifyChanged(ActivateKind.Gridlines);
				}
			}
		}
	}
	public SpreadsheetGear.IPanes Panes {
		get {
			return this;
		}
	}
	/// <summary>
	/// The active cell becomes the range itself when it is a single cell, otherwise the range's
	/// first row and column, with area index 0. The update also runs when a shape selection exists,
	/// even if the cell range is unchanged.
	/// </summary>
	public SpreadsheetGear.IRange RangeSelection {
		get {
			return this.GetSelectionRange();
		}
		set {
			this.CheckWorksheetState();
			CellArea i = (CellArea)value;
			Int32 j = i.Row; Int32 k = i.Column;
			CellArea l = this.GetActiveCell();
			if (l.Row != j || l.Column != k || !this.GetSelectionRange().IsSameRange(i) || this.Selection != null) {
				this.ActivePane2.SetRange(i.IsSingleCell() ? i : new CellArea(this.Owner, j, k), 0, i, true);
				this.NotifyChanged(ActivateKind.Selection);
			}
		}
	}
	/// <summary>
	/// Assigning always replaces any current shape selection rather than merging with it.
	/// </summary>
	public SpreadsheetGear.Shapes.IShapeRange ShapeSelection {
		get {
			return this.Selection;
		}
		set {
			this.CheckWorksheetState();
			this.SetSelection(value, true);
		}
	}
	/// <summary>
	/// When frozen with a column split, the value goes to the scrollable pane's column and is
	/// raised to at least the first unfrozen column. Otherwise it moves the window origin. Invalid
	/// columns throw before any change is made.
	/// </summary>
	public Int32 ScrollColumn {
		get {
			return this.GetScrollColumnOrigin();
		}
		set {
			this.CheckWorksheetState();
			if (!SpreadsheetLimits.IsValidColumn(value)) throw new System.ArgumentOutOfRangeException();
			if (this.GetFrozen() && this.paneSplit.SplitColumn != 0) {
				Int32 i = this.GetScrollColumnOrigin() + this.SplitColumns;
				if (value < i) value = i;
				if (value != this.paneSplit.GetScrollColumn()) {
					this.paneSplit.SetScrollColumn(value);
					this.NotifyChanged(ActivateKind.Scroll);
				}
			} else if (this.GetScrollColumnOrigin() != value) {
				this.SetScrollColumnOrigin(value);
				this.NotifyChanged(ActivateKind.Scroll);
			}
		}
	}
	/// <summary>
	/// Returns -1 when a frozen column split leaves no single scroll origin. SetVisibleScrollColumn
	/// ignores -1, so passing the getter's value back is a no-op.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal Int32 GetVisibleScrollColumn() {
		if (this.GetFrozen() && this.paneSplit.SplitColumn != 0) return -1;
		return this.GetScrollColumnOrigin();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetVisibleScrollColumn(Int32 column) {
		if (column != -1 && this.GetScrollColumnOrigin() != column) {
			this.SetScrollColumnOrigin(column);
			this.NotifyChanged(ActivateKind.Scroll);
		}
	}
	/// <summary>
	/// Gives the scroll column of the pane at index 1 when it is not a top pane, otherwise -1; the
	/// setter ignores -1 in the same way.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal Int32 GetSecondPaneColumn() {
		if (this.Count > 1) {
			ColumnRule pane = (ColumnRule)this[1];
			if (!pane.IsTopPane()) return pane.ScrollColumn;
		}
		return -1;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetSecondPaneColumn(Int32 column) {
		if (column != -1) ((ColumnRule)this[1]).ScrollColumn = column;
	}
	/// <summary>
	/// Mirrors ScrollColumn for rows, using the row split and the scrollable pane's row.
	/// </summary>
	public Int32 ScrollRow {
		get {
			return this.GetScrollRowOrigin();
		}
		set {
			this.CheckWorksheetState();
			if (!SpreadsheetLimits.IsValidRowPosition(value)) throw new System.ArgumentOutOfRangeException();
			if (this.GetFrozen() && this.paneSplit.SplitRow != 0) {
				Int32 i = this.GetScrollRowOrigin() + this.SplitRows;
				if (value < i) value = i;
				if (value != this.paneSplit.GetScrollRow()) {
					this.paneSplit.SetScrollRow(value);
					this.NotifyChanged(ActivateKind.Scroll);
				}
			} else if (this.GetScrollRowOrigin() != value) {
				if (!SpreadsheetLimits.IsValidRowPosition(value)) throw new System.ArgumentOutOfRangeException();
				this.SetScrollRowOrigin(value);
				this.NotifyChanged(ActivateKind.Scroll);
			}
		}
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Int32 GetVisibleScrollRow() {
		if (this.GetFrozen() && this.paneSplit.SplitRow != 0) return -1;
		return this.GetScrollRowOrigin();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetVisibleScrollRow(Int32 row) {
		if (row != -1 && this.GetScrollRowOrigin() != row) {
			this.SetScrollRowOrigin(row);
			this.NotifyChanged(ActivateKind.Scroll);
		}
	}
	/// <summary>
	/// Returns the first column after the frozen region, or 0 when no column is frozen. Example:
	/// origin 2 with SplitColumn 3 gives 5.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal Int32 GetFrozenColumnEnd() {
		if (this.GetFrozen() && this.paneSplit.SplitColumn != 0) return this.GetScrollColumnOrigin() + this.paneSplit.SplitColumn;
		return 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Int32 GetFrozenRowEnd() {
		if (this.GetFrozen() && this.paneSplit.SplitRow != 0) return this.GetScrollRowOrigin() + this.paneSplit.SplitRow;
		return 0;
	}
	/// <summary>
	/// Uses the last pane in index order when it is not a left pane, otherwise returns -1;
	/// SetLastPaneRow ignores -1.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal Int32 GetLastPaneRow() {
		Int32 i = this.Count;
		if (i > 1) {
			ColumnRule pane = (ColumnRule)this[i - 1];
			if (!pane.IsLeftPane()) return pane.ScrollRow;
		}
		return -1;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLastPaneRow(Int32 row) {
		if (row != -1) ((ColumnRule)this[this.Count - 1]).ScrollRow = row;
	}
	/// <summary>
	/// For an unfrozen split, the count is the number of columns visible in the left pane from
	/// CountVisibleColumns; otherwise it is the stored split count. The setter refreshes state only
	/// when ScrollColumnsBy returns true.
	/// </summary>
	public Int32 SplitColumns {
		get {
			this.CheckWorksheetState();
			if (!this.GetFrozen() && this.paneSplit.SplitColumn != 0) {
				Int32 i;
				Int32 j;
				return this.CountVisibleColumns(out i, out j);
			}
			return this.paneSplit.SplitColumn;
		}
		set {
			this.CheckWorksheetState();
			if (this.ScrollColumnsBy(value)) {
				this.UpdatePaneState();
				this.RefreshLeftPanes();
				this.NotifyChanged(ActivateKind.Panes);
			}
		}
	}
	/// <summary>
	/// When unfrozen, the stored split minus GetTopRowOffset (at least 20) is converted with
	/// IndentToPoints. When frozen, the pixel widths of the frozen columns are summed and converted
	/// to points. The setter converts points back and adds the offset to positive results. Any real
	/// change unfreezes the window and clears the split flag.
	/// </summary>
	public Double SplitHorizontal {
		get {
			this.CheckWorksheetState();
			if (this.paneSplit.SplitColumn != 0) {
				ViewMetrics i = this.GetViewRange();
				if (!this.GetFrozen()) return i.IndentToPoints(Math.Max(this.paneSplit.SplitColumn - this.GetTopRowOffset(), 20));
				return i.GetColumnPoints(this.Owner.SumColumnWidthPixelsInRange(i, this.GetScrollColumnOrigin(), this.GetScrollColumnOrigin() + this.paneSplit.SplitColumn - 1));
			}
			return 0;
		}
		set {
			this.CheckWorksheetState();
			Int32 i = this.GetViewRange().ToColumnUnitsDouble(value);
			if (i > 0) i = i + this.GetTopRowOffset();
			// The setter returns early only for an unchanged value on an unfrozen window; a frozen
			// window given the same value is still unfrozen.
			if (this.paneSplit.SplitColumn == i && !this.GetFrozen())
				return;
			else if (i == (UInt16)i) {
				this.SetFrozen(false);
				this.SetSplitFlag(false);
				this.paneSplit.SplitColumn = (UInt16)i;
				if (this.paneSplit.SplitColumn != 0) {
					Int32 j; Int32 k;
					this.CountVisibleColumns(out j, out k);
					this.paneSplit.SetScrollColumn(k);
				}
			} else
				throw new System.ArgumentOutOfRangeException();
			this.UpdatePaneState();
			this.RefreshLeftPanes();
			this.NotifyChanged(ActivateKind.Panes);
		}
	}
	/// <summary>
	/// Mirrors SplitColumns for rows, using CountVisibleRows and ScrollRowsBy, and refreshes the
	/// top panes.
	/// </summary>
	public Int32 SplitRows {
		get {
			this.CheckWorksheetState();
			if (!this.GetFrozen() && this.paneSplit.SplitRow != 0) {
				Int32 i;
				Int32 j;
				return this.CountVisibleRows(out i, out j);
			}
			return this.paneSplit.SplitRow;
		}
		set {
			this.CheckWorksheetState();
			if (this.ScrollRowsBy(value)) {
				this.UpdatePaneState();
				this.RefreshTopPanes();
				this.NotifyChanged(ActivateKind.Panes);
			}
		}
	}
	/// <summary>
	/// Mirrors SplitHorizontal for rows, using GetLeftColumnOffset, summed row heights and the
	/// split's scroll row.
	/// </summary>
	public Double SplitVertical {
		get {
			this.CheckWorksheetState();
			if (this.paneSplit.SplitRow != 0) {
				ViewMetrics i = this.GetViewRange();
				if (!this.GetFrozen()) return i.PointsFromIndent(Math.Max(this.paneSplit.SplitRow - this.GetLeftColumnOffset(), 20));
				return i.GetRowPoints(this.Owner.SumRowHeightPixelsInRange(i, this.GetScrollRowOrigin(), this.GetScrollRowOrigin() + this.paneSplit.SplitRow - 1));
			}
			return 0;
		}
		set {
			this.CheckWorksheetState();
			Int32 i = this.GetViewRange().ToRowUnitsFromTwips(value);
			if (i > 0) i = i + this.GetLeftColumnOffset();
			if (this.paneSplit.SplitRow == i && !this.GetFrozen()) return;
			if (i == (UInt16)i) {
				this.SetFrozen(false);
				this.SetSplitFlag(false);
				this.paneSplit.SplitRow = (UInt16)i;
				if (this.paneSplit.SplitRow != 0) {
					Int32 j; Int32 k;
					this.CountVisibleRows(out j, out k);
					this.paneSplit.SetScrollRow(k);
				}
			} else
				throw new System.ArgumentOutOfRangeException();
			this.UpdatePaneState();
			this.RefreshTopPanes();
			this.NotifyChanged(ActivateKind.Panes);
		}
	}
	/// <summary>
	/// Only the PageBreakPreview bit is stored, so any WindowView value other than PageBreakPreview
	/// reads back as Normal.
	/// </summary>
	public SpreadsheetGear.WindowView View {
		get {
			return this.GetWindowView();
		}
		set {
			this.CheckWorksheetState();
			if (this.GetWindowView() != value) {
				this.SetWindowView(value);
				this.NotifyChanged(ActivateKind.View);
			}
		}
	}
	SpreadsheetGear.IWorksheet SpreadsheetGear.IWorksheetWindowInfo.Worksheet {
		get { return this.Owner; }
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Worksheet2 GetWorksheet() {
		return this.Owner;
	}
	/// <summary>
	/// A stored 0 reads as 100. The setter compares against Zoom, so assigning 100 while ZoomScale
	/// is 0 does nothing. The 10..400 check applies only when the value changes.
	/// </summary>
	public Int32 Zoom {
		get {
			if (this.ZoomScale != 0) return this.ZoomScale;
			return 100;
		}
		set {
			this.CheckWorksheetState();
			if (this.Zoom != value) {
				if (value >= 10 && value <= 400) {
					this.ZoomScale = (UInt16)value;
					this.NotifyChanged(ActivateKind.Zoom);
				} else
					throw new System.ArgumentOutOfRangeException("Zoom must be between 10 and 400.");
			}
		}
	}
	/// <summary>
	/// Splits the argument into a whole part and a fraction. For 2.5 it sums the sizes of units 0
	/// and 1, then adds half of unit 2's size. An argument of 0 returns 0, and each index is
	/// validated before it is used.
	/// </summary>
	public Double ColumnToPoints(Double col) {
		this.CheckWorksheetState();
		Int32 i = (Int32)col;
		col -= i;
		Double j = 0;
		ViewMetrics k = this.GetViewRange();
		if (i != 0) {
			SpreadsheetLimits.ValidateColumn(i - 1);
			j = this.Owner.SumRowHeightPointsInRange(k, 0, i - 1);
		}
		if (col != 0) {
			SpreadsheetLimits.ValidateColumn(i);
			j = j + this.Owner.GetRowHeightPoints(k, i) * col;
		}
		return j;
	}
	/// <summary>
	/// Delegates the offset lookup to the owner, using the current view metrics.
	/// </summary>
	public Double PointsToColumn(Double x) {
		this.CheckWorksheetState();
		return this.Owner.FindRowAtOffset(this.GetViewRange(), x);
	}
	public Double PointsToRow(Double y) {
		this.CheckWorksheetState();
		return this.Owner.GetColumnFromPoints(y);
	}
	/// <summary>
	/// Same whole-plus-fraction scheme as ColumnToPoints: 3.25 gives the sum of rows 0..2 plus a
	/// quarter of row 3's height.
	/// </summary>
	public Double RowToPoints(Double row) {
		this.CheckWorksheetState();
		Int32 i = (Int32)row;
		row -= i;
		Double j = 0;
		if (i != 0) {
			SpreadsheetLimits.ValidateRow(i - 1);
			j = this.Owner.SumRowHeightPoints(0, i - 1);
		}
		if (row != 0) {
			SpreadsheetLimits.ValidateRow(i);
			j = j + this.Owner.GetRowHeightInPoints(i) * row;
		}
		return j;
	}
	/// <summary>
	/// The public overload always passes notify as true to SetRange.
	/// </summary>
	public void SetSelection(SpreadsheetGear.IRange selection, SpreadsheetGear.IRange activeCell, Int32 activeCellAreaIndex) {
		this.SetSelectionInternal(selection, activeCell, activeCellAreaIndex, true);
	}
	/// <summary>
	/// The active cell must be one cell. The area index must be within the selection's area count,
	/// and that area must contain the active cell; otherwise ArgumentOutOfRangeException is thrown
	/// before anything changes. notify only reaches SetRange, and a Selection notification is
	/// raised either way.
	/// </summary>
	internal void SetSelectionInternal(SpreadsheetGear.IRange selection, SpreadsheetGear.IRange activeCell, Int32 areaIndex, Boolean notify) {
		this.CheckWorksheetState();
		CellArea i = (CellArea)activeCell;
		i.RequireSingleCell();
		CellArea j = (CellArea)selection;
		if (areaIndex >= 0 && areaIndex < j.GetAreaCount()) {
			if (!j.GetArea(areaIndex).ContainsCell(i.Row, i.Column)) throw new System.ArgumentOutOfRangeException("Active cell must be contained by active area of selection.");
		} else
			throw new System.ArgumentOutOfRangeException("Invalid activeCellAreaIndex.");
		this.ActivePane2.SetRange(i, areaIndex, j, notify);
		this.NotifyChanged(ActivateKind.Selection);
	}
	/// <summary>
	/// With replace false and an existing selection, the two are combined into a new ShapeRange. A
	/// notification is raised only when the resulting reference differs from the current one.
	/// </summary>
	public void SetSelection(SpreadsheetGear.Shapes.IShapeRange selection, Boolean replace) {
		this.CheckWorksheetState();
		if (!replace && this.Selection != null) selection = new ShapeRange(this.Selection, selection);
		if (selection != this.Selection) {
			this.Selection = (ShapeRange)selection;
			this.NotifyChanged(ActivateKind.Selection);
		}
	}
	/// <summary>
	/// A null or empty list clears the shape selection, and no notification is raised.
	/// </summary>
	internal void SetShapeSelection(List<DrawingTypes.ShapeImpl> shapes) {
		if (shapes == null || shapes.Count == 0)
			this.Selection = null;
		else
			this.Selection = new ShapeRange(this.Owner, shapes);
	}
	/// <summary>
	/// Starts with every bit of ViewOptionsMask set and four empty pane slots, creates the top-left
	/// pane and makes it active, then resets the owner's state flags.
	/// </summary>
	internal ColumnOutline(Worksheet2 owner) {
		this.Owner = owner;
		this.windowOptions = RowFlags.ViewOptionsMask;
		this.Panes2 = new ColumnRule[4];
		this.ActivePane2 = this.GetPane(ColumnKind.TopLeft);
		owner.ResetStateFlags();
	}
	/// <summary>
	/// Runs the owner constructor first, so the defaults and the top-left pane exist before
	/// CopyFrom overwrites them.
	/// </summary>
	internal ColumnOutline(ColumnOutline source) : this(source.Owner) {
		this.CopyFrom(source);
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal ColumnRule GetPane(ColumnKind kind) {
		Int32 i = (Int32)kind;
		ColumnRule pane = this.Panes2[i];
		if (pane != null) return pane;
		return this.Panes2[i] = new ColumnRule(this, kind);
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal CellArea GetActiveCell() {
		return this.ActivePane2.GetActiveRange();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Int32 GetActiveCellId() {
		return this.ActivePane2.GetActiveCellIndex();
	}
	/// <summary>
	/// Each Get/Set pair below ties one view option to one fixed windowOptions bit. WriteSheetView
	/// and the properties all read through these pairs, so changing a bit here changes every one of
	/// them.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal Boolean IsAutomaticGridline() {
		return (this.windowOptions & RowFlags.ShowFormulas) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetAutomaticGridline(Boolean value) {
		if (value)
			this.windowOptions |= RowFlags.ShowFormulas;
		else
			this.windowOptions &= ~RowFlags.ShowFormulas;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Boolean GetShowFormulas() {
		return (this.windowOptions & RowFlags.Selected) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetShowFormulas(Boolean value) {
		if (value)
			this.windowOptions |= RowFlags.Selected;
		else
			this.windowOptions &= ~RowFlags.Selected;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Boolean GetShowGridLines() {
		return (this.windowOptions & RowFlags.Hidden) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetShowGridLines(Boolean value) {
		if (value)
			this.windowOptions |= RowFlags.Hidden;
		else
			this.windowOptions &= ~RowFlags.Hidden;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Boolean GetShowRowColHeaders() {
		return (this.windowOptions & RowFlags.Active) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetShowRowColHeaders(Boolean value) {
		if (value)
			this.windowOptions |= RowFlags.Active;
		else
			this.windowOptions &= ~RowFlags.Active;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Boolean GetShowOutlineSymbols() {
		return (this.windowOptions & RowFlags.ShowRuler) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetShowOutlineSymbols(Boolean value) {
		if (value)
			this.windowOptions |= RowFlags.ShowRuler;
		else
			this.windowOptions &= ~RowFlags.ShowRuler;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Boolean GetRightToLeft() {
		return (this.windowOptions & RowFlags.ShowZeros) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetRightToLeft(Boolean value) {
		if (value)
			this.windowOptions |= RowFlags.ShowZeros;
		else
			this.windowOptions &= ~RowFlags.ShowZeros;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Boolean GetShowZeros() {
		return (this.windowOptions & RowFlags.ShowGridLines) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetShowZeros(Boolean value) {
		if (value)
			this.windowOptions |= RowFlags.ShowGridLines;
		else
			this.windowOptions &= ~RowFlags.ShowGridLines;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Boolean GetFrozen() {
		return (this.windowOptions & RowFlags.Frozen) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetFrozen(Boolean value) {
		if (value)
			this.windowOptions |= RowFlags.Frozen;
		else
			this.windowOptions &= ~RowFlags.Frozen;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Boolean GetSplitFlag() {
		return (this.windowOptions & RowFlags.NoSplitWhenFrozen) != 0;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetSplitFlag(Boolean value) {
		if (value)
			this.windowOptions |= RowFlags.NoSplitWhenFrozen;
		else
			this.windowOptions &= ~RowFlags.NoSplitWhenFrozen;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal CellArea GetSelectionRange() {
		return this.ActivePane2.GetSelectedRange();
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal SpreadsheetGear.WindowView GetWindowView() {
		if ((this.windowOptions & RowFlags.PageBreakPreview) != 0) return SpreadsheetGear.WindowView.PageBreakPreview;
		return SpreadsheetGear.WindowView.Normal;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetWindowView(SpreadsheetGear.WindowView view) {
		if (view == SpreadsheetGear.WindowView.PageBreakPreview)
			this.windowOptions |= RowFlags.PageBreakPreview;
		else
			this.windowOptions &= ~RowFlags.PageBreakPreview;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Int32 GetScrollColumnOrigin() {
		return this.frozenColumns;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetScrollColumnOrigin(Int32 column) {
		this.frozenColumns = (Int16)column;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal Int32 GetScrollRowOrigin() {
		return this.MinColumn;
	}
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetScrollRowOrigin(Int32 row) {
		this.MinColumn = row;
	}
	/// <summary>
	/// Ids 8 through 67 are stored. Any other id switches to the automatic gridline and leaves
	/// GridlineColorId unchanged.
	/// </summary>
	internal void SetGridlineColorIndex(Int32 colorId) {
		if (colorId >= 8 && colorId < 68)
			this.GridlineColorId = colorId;
		else
			this.SetAutomaticGridline(true);
	}
	/// <summary>
	/// When frozen, the active pane is forced to match the layout: both splits give BottomRight,
	/// columns only give BottomLeft, rows only give TopRight, and none gives TopLeft. When
	/// unfrozen, the current pane is kept unless the split it depends on is gone, in which case a
	/// remaining pane is chosen. The active cell, its id and the selection are read before
	/// SetActivePane and reapplied to the new pane, so the selection carries over.
	/// </summary>
	internal void UpdatePaneState() {
		ColumnKind i = this.ActivePane2.GetPosition();
		if (this.GetFrozen()) {
			if (this.paneSplit.SplitColumn != 0) {
				if (this.paneSplit.SplitRow != 0)
					i = ColumnKind.BottomRight;
				else
					i = ColumnKind.BottomLeft;
			} else {
				if (this.paneSplit.SplitRow != 0)
					i = ColumnKind.TopRight;
				else
					i = ColumnKind.TopLeft;
			}
		} else {
			switch (this.ActivePane2.GetPosition()) {
				case ColumnKind.BottomRight:
					if (this.paneSplit.SplitRow == 0) {
						if (this.paneSplit.SplitColumn == 0)
							i = ColumnKind.TopLeft;
						else
							i = ColumnKind.BottomLeft;
					} else if (this.paneSplit.SplitColumn == 0)
						i = ColumnKind.TopRight;
					break;
				case ColumnKind.BottomLeft:
					if (this.paneSplit.SplitColumn == 0)
						i = ColumnKind.TopLeft;
					break;
				case ColumnKind.TopRight:
					if (this.paneSplit.SplitRow == 0)
						i = ColumnKind.TopLeft;
					break;
			}
		}
		CellArea j = this.GetActiveCell();
		Int32 k = this.GetActiveCellId();
		CellArea l = this.GetSelectionRange();
		this.SetActivePane(i);
		this.ActivePane2.SetRange(j, k, l, true);
	}
	/// <summary>
	/// Every public mutator calls this first; it only forwards to the owner's BeginAccess.
	/// </summary>
	internal void CheckWorksheetState() {
		this.Owner.BeginAccess();
	}
}
}
