/*
 * Adapts a ToolStripMenuItem to IControlItem so that generic item code can set its checked,
 * enabled and visible state, its caption and its sub-items. It carries no value: GetValue returns
 * null, SetValue ignores its argument, and the Text getter returns null.
 */
using System;
using System.Windows.Forms;

internal class CheckableMenuItem : ToolStripMenuItem, IControlItem
{
    public CheckableMenuItem()
    {
    }

    object IControlItem.GetValue()
    {
        return null;
    }

    void IControlItem.SetValue(object value)
    {
    }

    bool IControlItem.GetChecked()
    {
        return Checked;
    }

    void IControlItem.SetChecked(bool value)
    {
        if (Checked != value)
        {
            Checked = value;
        }
    }

    bool IControlItem.GetEnabled()
    {
        return this.Enabled;
    }

    void IControlItem.SetEnabled(bool value)
    {
        if (this.Enabled != value)
        {
            this.Enabled = value;
        }
    }

    bool IControlItem.GetVisible()
    {
        return this.Visible;
    }

    void IControlItem.SetVisible(bool value)
    {
        this.Visible = value;
    }

    string IControlItem.Name
    {
        get
        {
            return this.Name;
        }
        set
        {
            this.Name = value;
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
            this.Tag = value;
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
            // All ampersands are removed, so "&Open" shows as "Open"; a null value throws here.
            string text = value.Replace("&", "");
            this.Text = text;
        }
    }

    void IControlItem.SetItems(IControlItem[] items)
    {
        ToolStripItemCollection dropDownItems = this.DropDownItems;
        dropDownItems.Clear();
        CommonHelpers.AddAllConditionalItems(dropDownItems, items);
        // The item is checked exactly when AnyItemFlagged reports one of the new sub-items as
        // flagged, and unchecked otherwise.
        Checked = CommonHelpers.AnyItemFlagged(items);
    }
}
