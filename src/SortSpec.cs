/*
 * Holds one sort definition: the cell rectangle and sheet name taken from an IRange, the
 * orientation, a header flag, an opaque tag and an ordered list of SortKey entries. Create builds
 * a spec with exactly one key. AddKey appends a key numbered with the lowest unused Key, while
 * InsertKey places a default key at a chosen index.
 */
using System.Collections.Generic;
using SpreadsheetGear;

internal class SortSpec
{
    private object tag;
    private SortOrientation orientation;
    private List<SortKey> keys;
    private CellRange range;
    private string sheetName;
    private bool hasHeader;

    internal SortSpec()
    {
        orientation = SortOrientation.Rows;
        keys = new List<SortKey>();
        hasHeader = false;
        range = default(CellRange);
        sheetName = null;
    }

    internal static SortSpec Create(IRange range, SortOrientation orientation, bool hasHeader, SortKey key)
    {
        SortSpec spec = new SortSpec();
        spec.LoadRange(range);
        spec.orientation = orientation;
        spec.hasHeader = hasHeader;
        spec.keys.Add(key);
        return spec;
    }

    internal bool GetHasHeader()
    {
        return hasHeader;
    }

    internal void SetHasHeader(bool value)
    {
        hasHeader = value;
    }

    internal List<SortKey> GetKeys()
    {
        return keys;
    }

    internal SortOrientation GetOrientation()
    {
        return orientation;
    }

    internal void SetOrientation(SortOrientation value)
    {
        orientation = value;
    }

    internal CellRange GetRange()
    {
        return range;
    }

    internal string GetSheetName()
    {
        return sheetName;
    }

    internal object GetTag()
    {
        return tag;
    }

    internal void SetTag(object value)
    {
        tag = value;
    }

    internal SortKey AddKey()
    {
        SortKey key = CreateKey();
        key.Key = NextFreeKey();
        keys.Add(key);
        return key;
    }

    internal List<SortKey> CloneKeys()
    {
        List<SortKey> copies = new List<SortKey>(keys.Count);
        for (int i = 0; i < keys.Count; i++)
        {
            SortKey source = keys[i];
            SortKey copy = new SortKey(source.Key, source.Order, source.DataOption);
            copies.Add(copy);
        }
        return copies;
    }

    internal SortKey CreateKey()
    {
        return new SortKey(0, SortOrder.Ascending, SortDataOption.Normal);
    }

    /// <summary>
    /// Leaves keys null, so no key method may be called on a reset spec; SortHistory resets only
    /// specs it is dropping from its list.
    /// </summary>
    internal void Reset()
    {
        keys.Clear();
        keys.TrimExcess();
        keys = null;
        tag = null;
        sheetName = null;
    }

    /// <summary>
    /// Unlike AddKey, the inserted key keeps the Key of 0 from CreateKey, so it can share a number
    /// with a key already in the list.
    /// </summary>
    internal SortKey InsertKey(int index)
    {
        SortKey key = CreateKey();
        keys.Insert(index, key);
        return key;
    }

    internal void LoadRange(IRange source)
    {
        range = RangeHelper.ToCellRect(source);
        // The sheet name stored here is the value SortHistory.FindSortByName compares against.
        sheetName = RangeHelper.GetSheetName(source);
    }

    /// <summary>
    /// Counts up from 0 until IsKeyUsed returns false; with keys numbered 0, 1 and 3 it returns 2.
    /// The result never exceeds keys.Count, since only that many numbers can be taken.
    /// </summary>
    private int NextFreeKey()
    {
        int key = 0;
        while (IsKeyUsed(key))
        {
            key++;
        }
        return key;
    }

    private bool IsKeyUsed(int key)
    {
        for (int i = 0; i < keys.Count; i++)
        {
            if (keys[i].Key == key)
            {
                return true;
            }
        }
        return false;
    }
}
