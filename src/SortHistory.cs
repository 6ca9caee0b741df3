/*
 * Keeps the five most recently remembered sort specs in a linked list, oldest first and newest
 * last. A repeat moves to the end, and specs that fall off the front are reset.
 */
using System.Collections.Generic;

internal class SortHistory
{
    private const int MaxEntries = 5;

    private WorkbookSetContext context;
    private LinkedList<SortSpec> entries;

    internal SortHistory(WorkbookSetContext context)
    {
        this.context = context;
        entries = new LinkedList<SortSpec>();
    }

    internal void Remember(SortSpec spec)
    {
        // Equal specs are not added twice; a repeat moves the existing entry to the newest place.
        LinkedListNode<SortSpec> existing = entries.Find(spec);
        // SortSpec does not override Equals, so Find matches only this same instance, not a
        // different spec with identical settings.
        if (existing != null)
        {
            entries.Remove(existing);
            entries.AddLast(existing);
        }
        else
        {
            entries.AddLast(spec);
            Trim();
        }
    }

    internal SortSpec FindSortByName(string sheetName)
    {
        // Walks from newest to oldest, so the most recently remembered spec for the sheet wins.
        for (LinkedListNode<SortSpec> node = entries.Last; node != null; node = node.Previous)
        {
            SortSpec spec = node.Value;
            if (string.Equals(spec.GetSheetName(), sheetName))
            {
                return spec;
            }
        }
        return null;
    }

    private void Trim()
    {
        while (entries.Count > MaxEntries)
        {
            entries.First.Value.Reset();
            entries.RemoveFirst();
        }
    }
}
