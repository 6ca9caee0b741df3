/*
 * Keeps a list of file paths, most recent first, capped at a maximum count, and mirrors it into a
 * parent menu item's drop-down. Any change to the list or to the cap trims the list and marks the
 * menu dirty. UpdateMenu rebuilds the items only when the menu is dirty, but it sets their enabled
 * state on every call. Each rebuilt item carries its path in Tag and raises the shared click
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Forms;

internal class RecentFilesMenu
{
    private EventHandler MyEventHandler;

    private ToolStripMenuItem MyItem;

    private List<ToolStripItem> items;

    private StringCollection files;

    private int maxCount;

    private bool isDirty;

    internal RecentFilesMenu(EventHandler clickHandler, ToolStripMenuItem parentItem)
    {
        this.MyEventHandler = clickHandler;
        this.MyItem = parentItem;
        // The cap is 8 until SetItems or set_MaxCount changes it.
        this.maxCount = 8;
        this.items = new List<ToolStripItem>(this.maxCount);
    }

    internal void SetItems(StringCollection files, int maxCount)
    {
        // The given collection itself is stored, so trimming also removes entries from the
        // caller's collection.
        this.files = files;
        this.maxCount = maxCount;
        this.TrimToMaxCount();
    }

    internal StringCollection get_Files()
    {
        return this.files;
    }

    internal int get_FileCount()
    {
        if (!this.get_HasFiles())
        {
            return 0;
        }
        return this.get_Files().Count;
    }

    internal bool get_HasFiles()
    {
        // A null collection means no files, as before the first AddFile or after SetItems is
        // called with null.
        return this.get_Files() != null;
    }

    internal int get_MaxCount()
    {
        return this.maxCount;
    }

    internal void set_MaxCount(int value)
    {
        if (this.maxCount != value)
        {
            this.maxCount = value;
            this.TrimToMaxCount();
        }
    }

    internal void AddFile(string file)
    {
        if (!this.get_HasFiles())
        {
            this.files = new StringCollection();
        }
        // Removing the path first keeps the entries unique: reopening a listed file moves it to
        // the top instead of adding a duplicate.
        this.get_Files().Remove(file);
        this.get_Files().Insert(0, file);
        this.TrimToMaxCount();
    }

    internal void RemoveFile(string file)
    {
        if (this.get_HasFiles())
        {
            this.get_Files().Remove(file);
            this.TrimToMaxCount();
        }
    }

    internal void UpdateMenu(bool enabled)
    {
        if (this.isDirty)
        {
            for (int i = 0; i < this.items.Count; i++)
            {
                ToolStripItem item = this.items[i];
                this.MyItem.DropDownItems.Remove(item);
            }
            this.items.Clear();
            if (this.get_FileCount() > 0)
            {
                this.AddMenuItem(new ToolStripSeparator());
            }
            for (int i = 0; i < this.get_FileCount(); i++)
            {
                ToolStripMenuItem item = new ToolStripMenuItem();
                string file = this.get_Files()[i];
                item.Tag = file;
                // Each item gets an access key by position. For example, the second file reads "&2
                // path", so Alt+2 selects it.
                item.Text = "&" + (i + 1)  +" "+ file;
                item.Click += this.MyEventHandler;
                this.AddMenuItem(item);
            }
            this.isDirty = false;
        }
        for (int i = 0; i < this.items.Count; i++)
        {
            this.items[i].Enabled = enabled;
        }
    }

    private void AddMenuItem(ToolStripItem item)
    {
        this.items.Add(item);
        // Each item is inserted above the last two drop-down entries. Because items go in in call
        // order, the separator comes before the files. The parent must already hold at least two
        // items, or the index is negative and Insert throws.
        int index = this.MyItem.DropDownItems.Count - 2;
        this.MyItem.DropDownItems.Insert(index, item);
    }

    private void TrimToMaxCount()
    {
        // Marks the menu dirty even when nothing is removed, because it also runs after adds and
        // replacements. Entries are dropped from the end, which holds the oldest.
        this.isDirty = true;
        while (this.get_FileCount() > this.get_MaxCount())
        {
            this.get_Files().RemoveAt(this.get_FileCount() - 1);
        }
    }
}
