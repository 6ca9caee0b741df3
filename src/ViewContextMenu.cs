using System.Windows.Forms;

/// <summary>
/// The grid's context menu on a ContextMenuStrip: its items are CheckableMenuItem and
/// PlaceholderSeparator, their state is brought up to date each time the menu opens, and a click
/// runs the item by its name.
/// </summary>
internal class ViewContextMenu : ContextMenuBase
{
	private readonly ContextMenuStrip menuStrip;

	internal ViewContextMenu(IApplicationWindow window)
		: base(window)
	{
		menuStrip = new ContextMenuStrip();
		menuStrip.Opening += delegate { UpdateMenuItems(); };
		InitializeMenuItems();
	}

	internal ContextMenuStrip GetMenuStrip()
	{
		return menuStrip;
	}

	protected override void AddItems(IControlItem[] items)
	{
		CommonHelpers.AddAllConditionalItems(menuStrip.Items, items);
	}

	/// <summary>
	/// Only items of the Workbook scope run a command; the others only hold a submenu.
	/// </summary>
	protected override IControlItem CreateMenuItem(Scope scope, string name, string text)
	{
		CheckableMenuItem menuItem = new CheckableMenuItem();
		menuItem.Name = name;
		menuItem.Text = text;
		if ((scope & Scope.Workbook) != 0)
		{
			menuItem.Click += delegate(object sender, System.EventArgs e) { ExecuteMenuItem(sender); };
		}
		return menuItem;
	}

	protected override IControlItem CreateSeparator()
	{
		return new PlaceholderSeparator();
	}
}
