using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using SpreadsheetGear;

/// <summary>
/// A hyperlink of a worksheet: the cells it covers, the target address (a URL, an e-mail
/// address or a file) and the location inside the target, with its screen tip and display
/// text.
/// </summary>
internal sealed class ConditionalRule : IHyperlink
{
    // The class ids of the BIFF hyperlink object and of its URL and file monikers.
    private static readonly byte[] HyperlinkClassId = new byte[] { 0xD0, 0xC9, 0xEA, 0x79, 0xF9, 0xBA, 0xCE, 0x11, 0x8C, 0x82, 0x00, 0xAA, 0x00, 0x4B, 0xA9, 0x0B };

    private static readonly byte[] UrlMonikerClassId = new byte[] { 0xE0, 0xC9, 0xEA, 0x79, 0xF9, 0xBA, 0xCE, 0x11, 0x8C, 0x82, 0x00, 0xAA, 0x00, 0x4B, 0xA9, 0x0B };

    private static readonly byte[] FileMonikerClassId = new byte[] { 0x03, 0x03, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 };

    /// <summary>
    /// These are the bits of the HLINK flags word. Writing and reading must use the same values.
    /// </summary>
    private const int HasMoniker = 0x01;

    private const int IsAbsolute = 0x02;

    private const int SiteGaveDisplayName = 0x04;

    private const int HasLocation = 0x08;

    private const int HasDisplayName = 0x10;

    private const int HasGuid = 0x20;

    private const int HasCreationTime = 0x40;

    private const int HasFrameName = 0x80;

    private const int MonikerSavedAsString = 0x100;

    private readonly ConditionalRuleList owner;

    private CellRange range;

    private string textToDisplay;

    // False for a hyperlink made on the fly from a HYPERLINK formula, which is in no list.
    private readonly bool listed;

    private string screenTip;

    private string subAddress;

    private string address;

    private string emailSubject;

    /// <summary>
    /// Null text values are kept as null; the public getters return "" for them.
    /// </summary>
    internal ConditionalRule(ConditionalRuleList owner, CellRange range, string textToDisplay, bool listed, string screenTip, string subAddress, string address, string emailSubject)
    {
        this.owner = owner;
        this.range = range;
        this.textToDisplay = textToDisplay;
        this.listed = listed;
        this.screenTip = screenTip;
        this.subAddress = subAddress;
        this.address = address;
        this.emailSubject = emailSubject;
    }

    /// <summary>
    /// A copy of source over range.
    /// </summary>
    internal ConditionalRule(ConditionalRuleList owner, CellRange range, ConditionalRule source)
        : this(owner, range, source.textToDisplay, true, source.screenTip, source.subAddress, source.address, source.emailSubject)
    {
    }

    public string Address
    {
        get { return address ?? ""; }
    }

    /// <summary>
    /// The subject of a mailto address.
    /// </summary>
    public string EmailSubject
    {
        get
        {
            if (emailSubject != null)
            {
                return emailSubject;
            }
            // An explicit subject takes precedence, even an empty one. Otherwise only the first
            // "subject=" part of the query counts: "mailto:a@b?subject=Hi%20there" gives "Hi
            // there".
            if (address != null && address.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                int query = address.IndexOf('?');
                if (query >= 0)
                {
                    foreach (string part in address.Substring(query + 1).Split('&'))
                    {
                        if (part.StartsWith("subject=", StringComparison.OrdinalIgnoreCase))
                        {
                            // The 8 characters skipped are "subject=".
                            return Uri.UnescapeDataString(part.Substring(8));
                        }
                    }
                }
            }
            return "";
        }
    }

    public IRange Range
    {
        // Each call returns a new wrapper over the current range.
        get { return new Worksheet2.CellArea(owner.worksheet, range); }
    }

    public string ScreenTip
    {
        get { return screenTip ?? ""; }
    }

    public string SubAddress
    {
        get { return subAddress ?? ""; }
    }

    public string TextToDisplay
    {
        get { return textToDisplay ?? ""; }
    }

    public void Delete()
    {
        // A hyperlink made from a formula is in no list, so deleting it does nothing.
        if (listed)
        {
            owner.Remove(this);
        }
    }

    internal CellRange GetRange()
    {
        return range;
    }

    internal bool Overlaps(int top, int firstColumn, int bottom, int lastColumn)
    {
        return range.Overlaps(top, firstColumn, bottom, lastColumn);
    }

    internal bool IsSameRange(CellRange other)
    {
        return range.IsSameRange(other);
    }

    internal bool Contains(int row, int column)
    {
        return range.ContainsCell(row, column);
    }

    /// <summary>
    /// Moves the hyperlink so that it starts in row, keeping its height.
    /// </summary>
    internal void SetRow(int row)
    {
        // The range shifts by the difference: with top 5 and row 2, it moves by -3.
        range.Shift(row - range.Top(), 0);
    }

    internal void SetColumn(int column)
    {
        range.Shift(0, column - range.FirstColumn());
    }

    internal void SetRange(CellRange value)
    {
        range = value;
    }

    internal void SetScreenTip(string value)
    {
        screenTip = value;
    }

    internal void WriteXml(ElementWriter2 writer)
    {
        XmlWriter xml = writer.Writer();
        xml.WriteStartElement("hyperlink");
        // A single cell is written without a colon, as "B3"; larger ranges as "A1:C4".
        xml.WriteAttributeString("ref", ConditionalRuleList.FormatRange(range));
        // A relationship is made only for a non-empty address, so a hyperlink with only a location
        // gets no r:id.
        if (!string.IsNullOrEmpty(address))
        {
            string id = writer.NextRelationshipId();
            writer.AddExternalRelationship(address, NameScope.HyperlinkRelationshipType, id);
            xml.WriteAttributeString("r", "id", NameScope.RelationshipsNamespace, id);
        }
        if (!string.IsNullOrEmpty(subAddress))
        {
            xml.WriteAttributeString("location", subAddress);
        }
        if (!string.IsNullOrEmpty(screenTip))
        {
            xml.WriteAttributeString("tooltip", screenTip);
        }
        if (!string.IsNullOrEmpty(textToDisplay))
        {
            xml.WriteAttributeString("display", textToDisplay);
        }
        xml.WriteEndElement();
    }

    /// <summary>
    /// Writes the BIFF HLINK record, and an HLINKTOOLTIP record when there is a screen tip.
    /// </summary>
    internal void WriteRecord(BiffRecordWriter writer)
    {
        writer.WriteRecordHeader(BiffRecordWriter.RecordType2.HLink);
        WriteRef(writer);
        writer.WriteBytes(HyperlinkClassId, 0, 16);
        // ReadRecord skips this value without checking it.
        writer.WriteInt32(2);
        // The "://" must have a scheme before it, so an address starting with "://" is not treated
        // as a URL.
        bool isUrl = address != null && (address.IndexOf("://", StringComparison.Ordinal) > 0 || address.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase));
        int flags = 0;
        if (!string.IsNullOrEmpty(address))
        {
            flags |= HasMoniker;
            if (isUrl || System.IO.Path.IsPathRooted(address))
            {
                flags |= IsAbsolute;
            }
        }
        if (!string.IsNullOrEmpty(textToDisplay))
        {
            flags |= SiteGaveDisplayName | HasDisplayName;
        }
        if (!string.IsNullOrEmpty(subAddress))
        {
            flags |= HasLocation;
        }
        writer.WriteInt32(flags);
        // The parts are written in the order ReadRecord reads them: display text, moniker,
        // location. A frame name is never written, but it is skipped on reading when flagged.
        if ((flags & HasDisplayName) != 0)
        {
            WriteString(writer, textToDisplay);
        }
        if ((flags & HasMoniker) != 0)
        {
            if (isUrl)
            {
                writer.WriteBytes(UrlMonikerClassId, 0, 16);
                writer.WriteInt32((address.Length + 1) * 2);
                writer.WriteUnicodeString(address);
                writer.WriteShort(0);
            }
            else
            {
                WriteFileMoniker(writer, address);
            }
        }
        if ((flags & HasLocation) != 0)
        {
            WriteString(writer, subAddress);
        }
        writer.FinishRecord();
        // The tooltip record repeats the same cell reference, which is how ReadTooltip finds the
        // hyperlink it belongs to.
        if (!string.IsNullOrEmpty(screenTip))
        {
            writer.WriteRecordHeader(BiffRecordWriter.RecordType2.HLinkTooltip);
            // ReadTooltip reads and discards this value.
            writer.WriteShort(0x0800);
            WriteRef(writer);
            writer.WriteUnicodeString(screenTip);
            writer.WriteShort(0);
            writer.FinishRecord();
        }
    }

    private void WriteRef(BiffRecordWriter writer)
    {
        writer.WriteShort(range.Top());
        writer.WriteShort(range.Bottom());
        writer.WriteShort(range.FirstColumn());
        writer.WriteShort(range.LastColumn());
    }

    /// <summary>
    /// A counted string: the character count with the terminating NUL, then the characters.
    /// </summary>
    private static void WriteString(BiffRecordWriter writer, string text)
    {
        // This count is in characters, not bytes: "abc" gives 4.
        writer.WriteInt32(text.Length + 1);
        writer.WriteUnicodeString(text);
        writer.WriteShort(0);
    }

    private static void WriteFileMoniker(BiffRecordWriter writer, string path)
    {
        // Leading "..\" steps are counted apart from the path.
        int up = 0;
        // "..\..\x.xls" is written as up = 2 with path "x.xls". ReadMoniker rebuilds the steps
        // with backslashes, so "../" comes back as "..\".
        while (path.StartsWith("..\\", StringComparison.Ordinal) || path.StartsWith("../", StringComparison.Ordinal))
        {
            path = path.Substring(3);
            up++;
        }
        writer.WriteBytes(FileMonikerClassId, 0, 16);
        writer.WriteShort(up);
        // The count includes the terminating zero byte written after the characters, so "a.xls"
        // gives 6.
        writer.WriteInt32(path.Length + 1);
        for (int i = 0; i < path.Length; i++)
        {
            // Characters above 255 cannot go into this 8-bit copy and become '?'; the full path
            // follows in UTF-16 at the end of the moniker.
            writer.WriteByte(path[i] < 256 ? path[i] : '?');
        }
        writer.WriteByte(0);
        writer.WriteShort(0xFFFF);
        writer.WriteShort(0xDEAD);
        writer.WritePadding(20);
        // This is the size of what follows: the 4-byte byte count, the 2-byte value, then the
        // UTF-16 path. For "a.xls" that is 6 + 10 = 16.
        writer.WriteInt32(6 + path.Length * 2);
        writer.WriteInt32(path.Length * 2);
        writer.WriteShort(3);
        writer.WriteUnicodeString(path);
    }

    /// <summary>
    /// Reads an HLINK record into a hyperlink of owner.
    /// </summary>
    internal static ConditionalRule ReadRecord(ConditionalRuleList owner, BiffRecordWriter reader)
    {
        CellRange range = ReadRef(reader);
        // This skips the class id and the value written as 2, neither of which is checked.
        reader.SkipBytes(16);
        reader.ReadInt32();
        int flags = reader.ReadInt32();
        string display = null;
        string address = null;
        string location = null;
        if ((flags & HasDisplayName) != 0)
        {
            display = ReadString(reader);
        }
        if ((flags & HasFrameName) != 0)
        {
            ReadString(reader);
        }
        if ((flags & HasMoniker) != 0)
        {
            // With MonikerSavedAsString set, the address is a plain counted string rather than a
            // moniker.
            address = (flags & MonikerSavedAsString) != 0 ? ReadString(reader) : ReadMoniker(reader);
        }
        if ((flags & HasLocation) != 0)
        {
            location = ReadString(reader);
        }
        // The screen tip starts as null and is filled in later by an HLINKTOOLTIP record over the
        // same range.
        return new ConditionalRule(owner, range, display, true, null, location, address, null);
    }

    /// <summary>
    /// Reads the screen tip of an HLINKTOOLTIP record and the range it is for.
    /// </summary>
    internal static string ReadTooltip(BiffRecordWriter reader, out CellRange range)
    {
        reader.ReadUInt16();
        range = ReadRef(reader);
        // The rest of the record is read as UTF-16, which is two bytes per character.
        return reader.ReadTerminatedString(reader.AvailableBytes() / 2);
    }

    private static CellRange ReadRef(BiffRecordWriter reader)
    {
        int top = reader.ReadUInt16();
        int bottom = reader.ReadUInt16();
        int first = reader.ReadUInt16();
        int last = reader.ReadUInt16();
        return new CellRange(top, first, bottom, last);
    }

    private static string ReadString(BiffRecordWriter reader)
    {
        int count = reader.ReadInt32();
        return reader.ReadTerminatedString(count);
    }

    private static string ReadMoniker(BiffRecordWriter reader)
    {
        byte[] classId = new byte[16];
        reader.ReadBytes(classId, 0, 16);
        if (SameId(classId, UrlMonikerClassId))
        {
            int length = reader.ReadInt32();
            // The length is in bytes and includes the terminator, so half of it is the character
            // count.
            string url = reader.ReadTerminatedString(length / 2);
            return url;
        }
        if (SameId(classId, FileMonikerClassId))
        {
            int up = reader.ReadUInt16();
            int ansiLength = reader.ReadInt32();
            // The ANSI length counts the terminating zero, which is trimmed here.
            string path = reader.ReadString(ansiLength).TrimEnd('\0');
            // These 24 bytes are the two shorts and the 20 padding bytes that WriteFileMoniker
            // writes after the 8-bit path.
            reader.SkipBytes(24);
            int unicodeSize = reader.ReadInt32();
            // A size of zero means only the 8-bit path is present. Otherwise the UTF-16 path
            // replaces it.
            if (unicodeSize > 0)
            {
                int bytes = reader.ReadInt32();
                // This reads and discards the short that WriteFileMoniker writes as 3.
                reader.ReadUInt16();
                path = reader.ReadTerminatedString(bytes / 2);
            }
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < up; i++)
            {
                text.Append("..\\");
            }
            return text.Append(path).ToString();
        }
        // For any other class id the address stays null, so Address returns "".
        return null;
    }

    private static bool SameId(byte[] first, byte[] second)
    {
        for (int i = 0; i < 16; i++)
        {
            if (first[i] != second[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The hyperlinks of a worksheet, in the order they were added.
    /// </summary>
    internal sealed class ConditionalRuleList : IHyperlinks
    {
        internal readonly Worksheet2 worksheet;

        private readonly List<ConditionalRule> rules = new List<ConditionalRule>();

        internal ConditionalRuleList(Worksheet2 worksheet)
        {
            this.worksheet = worksheet;
        }

        IHyperlink IHyperlinks.this[int index]
        {
            get { return rules[index]; }
        }

        int IHyperlinks.Count
        {
            get { return rules.Count; }
        }

        IHyperlink IHyperlinks.Add(IRange range, string address, string subAddress, string screenTip, string textToDisplay)
        {
            return Add(range, address, subAddress, screenTip, textToDisplay);
        }

        void IHyperlinks.Delete()
        {
            rules.Clear();
        }

        internal int GetCount()
        {
            return rules.Count;
        }

        internal ConditionalRule GetAt(int index)
        {
            return rules[index];
        }

        /// <summary>
        /// Adds a hyperlink over each area of range; hyperlinks already in those cells are
        /// removed. The one over the first area is returned.
        /// </summary>
        internal IHyperlink Add(IRange range, string address, string subAddress, string screenTip, string textToDisplay)
        {
            // The range must be a CellArea; any other IRange makes the cast throw.
            Worksheet2.CellArea area = (Worksheet2.CellArea)range;
            CellRange[] areas = area.GetAreaArray();
            int count = area.GetAreaCount();
            ConditionalRule first = null;
            for (int i = 0; i < count; i++)
            {
                // A null area array means the range has a single area, held in struct96_0.
                CellRange cells = areas != null ? areas[i] : area.struct96_0;
                // Hyperlinks in the cells are removed before the new one is added, so the new one
                // is not caught by its own removal.
                RemoveInRange(cells.Top(), cells.FirstColumn(), cells.Bottom(), cells.LastColumn());
                ConditionalRule rule = new ConditionalRule(this, cells, textToDisplay, true, screenTip, subAddress, address, null);
                rules.Add(rule);
                // The text to display is written, as text, into the first cell of the area.
                if (textToDisplay != null)
                {
                    worksheet.SetTextValue(cells.Top(), cells.FirstColumn(), textToDisplay);
                    // The cell value changed, so dependent values are recalculated.
                    new Worksheet2.CellArea(worksheet, cells).CommitChange(CalcRequest.Values);
                }
                if (first == null)
                {
                    first = rule;
                }
            }
            return first;
        }

        internal void Add(ConditionalRule rule)
        {
            rules.Add(rule);
        }

        /// <summary>
        /// Adds a copy of rule over area.
        /// </summary>
        internal void AddCopy(ConditionalRule rule, CellRange area)
        {
            rules.Add(new ConditionalRule(this, area, rule));
        }

        internal void Remove(ConditionalRule rule)
        {
            rules.Remove(rule);
        }

        /// <summary>
        /// Removes the hyperlinks that touch any cell of the range.
        /// </summary>
        internal void RemoveInRange(int top, int firstColumn, int bottom, int lastColumn)
        {
            rules.RemoveAll(rule => rule.Overlaps(top, firstColumn, bottom, lastColumn));
        }

        /// <summary>
        /// The number of hyperlinks, among count from start, that touch range.
        /// </summary>
        internal int CountOverlapping(ref CellRange range, int start, int count)
        {
            int result = 0;
            // start + count must not exceed the number of hyperlinks.
            for (int i = start; i < start + count; i++)
            {
                if (rules[i].range.OverlapsRange(range))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Moves the hyperlinks that touch the region by the offsets, as cells move when cells
        /// are inserted.
        /// </summary>
        internal void Shift(int top, int firstColumn, int bottom, int lastColumn, int rowOffset, int columnOffset)
        {
            foreach (ConditionalRule rule in rules)
            {
                if (rule.Overlaps(top, firstColumn, bottom, lastColumn))
                {
                    rule.range.Shift(rowOffset, columnOffset);
                }
            }
        }

        /// <summary>
        /// After cells are deleted, moves the hyperlinks that touch the region by the offsets
        /// and drops those that end before the region's start.
        /// </summary>
        internal void AdjustForDelete(int top, int firstColumn, int bottom, int lastColumn, int rowOffset, int columnOffset)
        {
            // The loop runs backwards so that RemoveAt does not skip the next hyperlink.
            for (int i = rules.Count - 1; i >= 0; i--)
            {
                ConditionalRule rule = rules[i];
                if (!rule.Overlaps(top, firstColumn, bottom, lastColumn))
                {
                    continue;
                }
                CellRange cells = rule.range;
                int newBottom = cells.Bottom() + rowOffset;
                int newLast = cells.LastColumn() + columnOffset;
                // A hyperlink is dropped when its moved end lies before the region's start. For
                // example, with top 5 and rowOffset -5, a bottom of 6 becomes 1 and the hyperlink
                // is removed, while a bottom of 12 becomes 7 and it is kept.
                if (newBottom >= top && newLast >= firstColumn)
                {
                    rule.range.SetBounds(cells.Top() + rowOffset, cells.FirstColumn() + columnOffset, newBottom, newLast);
                }
                else
                {
                    rules.RemoveAt(i);
                }
            }
        }

        internal void ReadXml(ElementReader reader)
        {
            reader.ReadChildren(delegate
            {
                if (reader.GetLocalName() != "hyperlink")
                {
                    reader.SkipElement();
                    return;
                }
                XmlReader xml = reader.GetReader();
                string reference = xml.GetAttribute("ref");
                string id = xml.GetAttribute("id", NameScope.RelationshipsNamespace);
                string address = null;
                if (id != null)
                {
                    SpreadsheetGear.IO.Packaging.IPackageRelationship relationship = reader.GetRelationship(id);
                    if (relationship != null)
                    {
                        // The external target is used when present; otherwise the URI's original
                        // text is used.
                        address = relationship.GetExternalTarget() ?? relationship.TargetUri.OriginalString;
                    }
                }
                CellRange cells;
                // A hyperlink without a ref, or with one that does not parse, is dropped.
                if (reference != null && TryParseRange(reference, out cells))
                {
                    rules.Add(new ConditionalRule(this, cells, xml.GetAttribute("display"), true, xml.GetAttribute("tooltip"), xml.GetAttribute("location"), address, null));
                }
                // This moves the reader past the hyperlink element once its attributes are read.
                reader.SkipElement();
            });
        }

        internal void WriteXml(ElementWriter2 writer)
        {
            // No empty hyperlinks element is written.
            if (rules.Count == 0)
            {
                return;
            }
            writer.Writer().WriteStartElement("hyperlinks");
            foreach (ConditionalRule rule in rules)
            {
                rule.WriteXml(writer);
            }
            writer.Writer().WriteEndElement();
        }

        internal void WriteRecords(BiffRecordWriter writer)
        {
            foreach (ConditionalRule rule in rules)
            {
                rule.WriteRecord(writer);
            }
        }

        /// <summary>
        /// Reads an HLINK record. True is returned, as HLINKTOOLTIP records may follow.
        /// </summary>
        internal bool ReadRecord(BiffRecordWriter reader)
        {
            rules.Add(ConditionalRule.ReadRecord(this, reader));
            return true;
        }

        /// <summary>
        /// Reads an HLINKTOOLTIP record and gives its tip to the hyperlink over the same cells.
        /// </summary>
        internal void ReadTooltip(BiffRecordWriter reader)
        {
            CellRange cells;
            string tip = ConditionalRule.ReadTooltip(reader, out cells);
            // The search runs from the end, so the most recently added hyperlink over the same
            // cells gets the tip. A tip with no matching range is dropped.
            for (int i = rules.Count - 1; i >= 0; i--)
            {
                if (rules[i].range.IsSameRange(cells))
                {
                    rules[i].screenTip = tip;
                    return;
                }
            }
        }

        internal static string FormatRange(CellRange range)
        {
            StringBuilder text = new StringBuilder();
            AppendCell(text, range.Top(), range.FirstColumn());
            if (range.Top() != range.Bottom() || range.FirstColumn() != range.LastColumn())
            {
                text.Append(':');
                AppendCell(text, range.Bottom(), range.LastColumn());
            }
            return text.ToString();
        }

        private static void AppendCell(StringBuilder text, int row, int column)
        {
            int start = text.Length;
            // Columns use letters without a zero digit: 0 gives "A", 25 "Z", 26 "AA" and 702
            // "AAA". Each letter is inserted at start, so the most significant letter ends up
            // first. Rows are written one-based, so row 0 gives "1".
            for (int value = column + 1; value > 0; value = (value - 1) / 26)
            {
                text.Insert(start, (char)('A' + (value - 1) % 26));
            }
            text.Append(row + 1);
        }

        private static bool TryParseRange(string text, out CellRange range)
        {
            RangeSet set = new RangeSet(SpreadsheetLimits.MaxColumnIndex, SpreadsheetLimits.MaxRowIndex);
            int row = 0;
            int column = 0;
            set.Parse(null, null, text, ref row, ref column, false);
            RangeSet.RangeEnumerator enumerator = new RangeSet.RangeEnumerator(set);
            range = default(CellRange);
            // Only the first range of the parsed set is used, and an empty set gives false.
            if (!enumerator.MoveNext())
            {
                return false;
            }
            enumerator.GetCurrent(out range);
            return true;
        }
    }
}
