/// <summary>
/// Lets a toolbar separator stand in as an IControlItem. Only visibility can be changed. Enabled,
/// Visible, Name and Tag are read from the separator itself, value and text read as null, checked
/// reads false, and every other setter is ignored.
/// </summary>
internal class PlaceholderSeparator : System.Windows.Forms.ToolStripSeparator, IControlItem
{
	object IControlItem.GetValue()
	{
		return null;
	}

	void IControlItem.SetValue(object A_0)
	{
	}

	bool IControlItem.GetChecked()
	{
		return false;
	}

	void IControlItem.SetChecked(bool A_0)
	{
	}

	bool IControlItem.GetEnabled()
	{
		return this.Enabled;
	}

	void IControlItem.SetEnabled(bool A_0)
	{
	}

	bool IControlItem.GetVisible()
	{
		return this.Visible;
	}

	void IControlItem.SetVisible(bool visible)
	{
		this.Visible = visible;
	}

	string IControlItem.Name
	{
		get
		{
			return this.Name;
		}
		set
		{
		}
	}

	object IControlItem.Tag
	{
		get
		{
			return this.Tag;
		}
		set
		{
		}
	}

	string IControlItem.Text
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	void IControlItem.SetItems(IControlItem[] A_0)
	{
	}
}
