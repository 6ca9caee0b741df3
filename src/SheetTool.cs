/*
 * Base for tools that work on one SheetContext fixed at construction. Accessors read through the
 * context, either directly or through the pane that HitPaneOrDefault returns, which is queried
 * again on each call. TryGetChildTool stores that pane in hitResult, so GetHitResult returns the
 * pane from the last child-tool query, which may differ from the current one. IsSuspended is the
 * negation of the context's RequiresRefresh. GetWorkbookHandle and Refresh call the context's
 * BeginMetrics and EndMetrics.
 */
using System;
using System.Windows.Forms;
using SpreadsheetGear;
using SpreadsheetGear.AutoCorrect;
using SpreadsheetGear.Commands;
using SpreadsheetGear.Drawing;
using SpreadsheetGear.Formulas;
using SpreadsheetGear.Formatting;
using SpreadsheetGear.Atf;
using SpreadsheetGear.Data;
using SpreadsheetGear.Windows.Forms;
using SpreadsheetGear.Windows.Controls;
using SpreadsheetGear.Windows.Controls.Cells;
using SpreadsheetGear.Windows.Printing;

using SpreadsheetGear.Dialogs;

internal abstract class SheetTool : InteractionTool
{
	private SheetContext sheetContext;

	/// <summary>
	/// Null until the first TryGetChildTool call stores the hit pane here.
	/// </summary>
	private CellHitInfo hitResult;

	[System.Runtime.CompilerServices.SpecialName]
	internal override bool IsSuspended()
	{
		// Example: when RequiresRefresh returns false the tool reports suspended, and when it
		// returns true it reports not suspended.
		return !this.GetSheetContext().RequiresRefresh();
	}

	internal override void TryGetChildTool(SlotLayout args, out InteractionTool tool)
	{
		base.TryGetChildTool(args, out tool);
		// The child tool stays null from the base; only the pane snapshot is taken.
		this.hitResult = this.GetSecondaryLayout();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal RangeIndex GetWorksheetTools()
	{
		return this.GetSheetContext().SelectionRanges();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal FormatStyle GetView()
	{
		// Like GetFormat, GetRowTracker and GetColumnTracker, this reads the live hit pane, not
		// the stored hitResult.
		return this.GetSecondaryLayout().GetLayout();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellHitInfo GetHitResult()
	{
		return this.hitResult;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellHitInfo GetPrimaryLayout()
	{
		// Comes from EffectivePane, a different context query from the HitPaneOrDefault used by
		// GetSecondaryLayout.
		return this.GetSheetContext().EffectivePane();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellHitInfo GetSecondaryLayout()
	{
		return this.GetSheetContext().HitPaneOrDefault();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal OutlineRenderer GetFormat()
	{
		return this.GetSecondaryLayout().GetPaintSurface();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IRange GetRange()
	{
		return this.GetSheetContext().SelectionRange();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SheetRenderer GetRowTracker()
	{
		return this.GetSecondaryLayout().GetPaneState();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal GridLayout GetColumnTracker()
	{
		return this.GetSecondaryLayout().GetRangeView();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ShapeEditorBase GetObjectLayer()
	{
		return this.GetSheetContext().SheetView();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ActiveSheetInfo GetHyperlink()
	{
		return this.GetSheetContext().GetSheetInfo();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IWorksheet GetWorksheet()
	{
		return this.GetSheetContext().ActiveWorksheet();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Worksheet2 GetSelectionPolicy()
	{
		return this.GetSheetContext().WorksheetHost();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal IWorksheet GetHyperlinkWorksheet()
	{
		// Reads through GetSheetInfo, so a null sheet info throws a NullReferenceException here.
		return this.GetHyperlink().GetWorksheet();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal SheetContext GetSheetContext()
	{
		return this.sheetContext;
	}

	/// <summary>
	/// Returns the context's BeginMetrics result; Refresh calls the matching EndMetrics.
	/// </summary>
	internal ViewMetrics GetWorkbookHandle()
	{
		return this.GetSheetContext().BeginMetrics();
	}

	internal void Refresh()
	{
		this.GetSheetContext().EndMetrics();
	}

	internal SheetTool(SheetInputHandler handler, SheetContext context) : base(handler)
	{
		this.sheetContext = context;
	}
}
