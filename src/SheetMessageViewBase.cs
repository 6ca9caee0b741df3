/*
 * Draws a fixed message in place of a sheet that cannot be shown, choosing the text from the
 * sheet's type or using a default when there is no sheet. It keeps no layout or selection of its
 * own: each invalidation and layout pass strips the flags that would ask for them. Commands and
 * tools come from fallbacks built by subclasses.
 */
using System;
using SpreadsheetGear;
using SpreadsheetGear.Shapes;

internal abstract class SheetMessageViewBase : ChartElementBase
{
	ShapeElement messageElement;
	WorkbookCommandHandler fallbackElement;
	InteractionTool fallbackHandle;

	internal abstract WorkbookCommandHandler CreateFallbackElement();
	internal abstract InteractionTool CreateFallbackHandle();

	internal SheetMessageViewBase(ViewControllerBase controller) : base(controller)
	{
		messageElement = new ShapeElement();
		// The font is set once here, while Draw replaces only the content and the bounds on each
		// pass.
		messageElement.SetFont("Tahoma", 10f, FontStyle2.Regular, SpreadsheetGear.SystemColors.WindowText);
		fallbackElement = this.CreateFallbackElement();
		fallbackHandle = this.CreateFallbackHandle();
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override SpreadsheetGear.IWorksheetWindowInfo GetWindowInfo()
	{
		return null;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override bool HasPendingWork()
	{
		return false;
	}

	internal override void PrepareLayout(PendingState state)
	{
		this.DropSheetFlags();
	}

	internal override WorkbookCommandHandler GetCommandHandler()
	{
		return fallbackElement;
	}

	internal override InteractionTool GetTool(SlotLayout slot)
	{
		if (fallbackHandle.CanHandle(slot))
		{
			return fallbackHandle;
		}
		return null;
	}

	internal override void Invalidate(DirtyFlags flags)
	{
		// Flags are added before the strip, so a caller passing flag_2, flag_5 or flag_6 still
		// ends with them cleared.
		this.GetRefreshState().AddOptions(flags);
		this.DropSheetFlags();
	}

	internal override void ResetState()
	{
		this.Invalidate(DirtyFlags.flag_3 | DirtyFlags.flag_7);
	}

	internal override void UpdateEditState()
	{
		this.GetEditController().CanEnterEdit();
	}

	internal override void Deactivate()
	{
	}

	internal override void Draw(PendingState state)
	{
		Track track = state.PendingKind();
		// Painting happens only for the Open track; any other kind draws nothing.
		if (track == Track.Open)
		{
			RenderContext context = state.PendingTarget();
			// With no sheet the background fill is used; with a sheet the alert fill is used.
			BorderStyle2 border = (this.GetSheet() == null) ? context.GetFillForKind(BorderKind.Background) : context.GetFillForKind(BorderKind.Alert);
			this.messageElement.set_Content(this.MessageText());
			this.messageElement.Place(this.GetLeft(), this.GetTop(), this.GetWidth(), this.GetHeight());
			this.messageElement.PrepareForVisit(context);
			this.messageElement.PaintWith(context, border, null);
		}
	}

	[System.Runtime.CompilerServices.SpecialName]
	private string MessageText()
	{
		if (this.GetSheet() != null)
		{
			// Only three sheet types get their own text. Any other type, like a missing sheet,
			// falls through to the generic message.
			switch (this.GetSheet().Type)
			{
				case SheetType.Worksheet:
					return "Dialog Sheet Not Supported";
				case SheetType.Excel4MacroSheet:
					return "Macro Sheet Not Supported";
				case SheetType.VisualBasicModule:
					return "Visual Basic Module Sheet Not Supported";
			}
		}
		return "Invalid Workbook or Display Reference";
	}

	/// <summary>
	/// A message view has no layout, cell selection or shape selection, so the relayout (flag_2)
	/// and the two selection-reload flags (flag_5, flag_6) are dropped after every update.
	/// </summary>
	private void DropSheetFlags()
	{
		this.GetRefreshState().RemoveOptions(DirtyFlags.flag_2 | DirtyFlags.flag_5 | DirtyFlags.flag_6);
	}
}
