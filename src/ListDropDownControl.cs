using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The arrow button of a drop-down list form control on a sheet; it opens the control's list
/// below itself.
/// </summary>
internal class ListDropDownControl : DropDownButtonBase
{
	private ListDropDownHost listHost;

	internal ListDropDownControl(SpreadsheetGear.Shapes.IShape shape) : base(shape.Sheet)
	{
	}

	internal DropDownHost.DropDownListBox GetListBox()
	{
		return listHost.GetListBox();
	}

	/// <summary>
	/// The list does not open while the workbook set has notifications pending.
	/// </summary>
	protected override bool CanOpen()
	{
		return !GetEditContext().HasPendingNotifications();
	}

	/// <summary>
	/// Runs from the base constructor.
	/// </summary>
	protected override ToolStripDropDown CreateDropDown()
	{
		return listHost = new ListDropDownHost(this);
	}

	/// <summary>
	/// The list is at least as wide as the control and hangs down from its lower left corner.
	/// </summary>
	protected override void ShowDropDown()
	{
		DropDownHost.DropDownListBox listBox = GetListBox();
		listBox.SetMinimumWidth(Width);
		listBox.ApplyLayoutIfDirty();
		listBox.Bounds = GetDropDown().Items[0].Bounds;
		GetDropDown().Show(this, new Point(0, Height));
	}

	internal class ListDropDownHost : DropDownHost
	{
		internal ListDropDownHost(DropDownButtonBase owner) : base(owner)
		{
		}
	}
}
