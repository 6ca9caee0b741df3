using System;
using System.Collections.Generic;

/// <summary>
/// A named cell style of a workbook (IStyle): either a user style with a name, or a built-in
/// style given by its id and outline level. The style's formatting is its style XF, which points
/// back at the style through its key.
/// </summary>
internal sealed class ItemEta : PooledItem<ItemEta, ItemEta.ItemEtaRecord>, IKeyedSet<ItemEta>, SpreadsheetGear.IStyle
{
    /// <summary>
    /// Built-in style ids that have a fixed English name; the outline styles (1 and 2) add their
    /// level to the name.
    /// </summary>
    private static readonly string[] BuiltInNames = new string[]
    {
        "Normal", "RowLevel_", "ColLevel_", "Comma", "Currency", "Percent", "Comma [0]", "Currency [0]", "Hyperlink", "Followed Hyperlink"
    };

    /// <summary>
    /// The built-in number format of the number styles Comma, Currency, Percent, Comma [0] and
    /// Currency [0] (built-in ids 3 to 7).
    /// </summary>
    private static readonly int[] BuiltInNumberFormats = new int[] { 43, 44, 9, 41, 42 };

    /// <summary>
    /// The level of a style that is not an outline style.
    /// </summary>
    internal const int NoLevel = 255;

    private string name;

    private bool builtIn;

    private byte builtInId;

    private byte level;

    private bool hidden;

    private bool customBuiltIn;

    private CellFormat2 format;

    internal ItemEta(ItemEta.ItemEtaRecord owner)
        : base(owner)
    {
        level = NoLevel;
    }

    public override int GetHashCode()
    {
        if (builtIn)
            return builtInId << 8 | level;
        return StringComparer.OrdinalIgnoreCase.GetHashCode(name ?? string.Empty);
    }

    /// <summary>
    /// Built-in styles match by id and level, user styles by name ignoring case.
    /// </summary>
    bool IKeyedSet<ItemEta>.IsEquivalentTo(ItemEta other)
    {
        if (builtIn != other.builtIn)
            return false;
        if (builtIn)
            return builtInId == other.builtInId && level == other.level;
        return string.Equals(name, other.name, StringComparison.OrdinalIgnoreCase);
    }

    internal override ItemEta GetItem()
    {
        return this;
    }

    internal override void Reset()
    {
        base.Reset();
        name = null;
        builtIn = false;
        builtInId = 0;
        level = NoLevel;
        hidden = false;
        customBuiltIn = false;
        format = null;
    }

    /// <summary>
    /// Copies the style from source, which may belong to another workbook; its style XF is then
    /// taken into this workbook's style XFs and keyed to this style.
    /// </summary>
    internal override void Attach(ItemEta source)
    {
        name = source.name;
        builtIn = source.builtIn;
        builtInId = source.builtInId;
        level = source.level;
        hidden = source.hidden;
        customBuiltIn = source.customBuiltIn;
        format = Manager().GetDrawingsState().EnsureOwned(source.format);
        format.SetKey(this);
        MarkDirty();
    }

    /// <summary>
    /// A style in use holds a reference on its style XF.
    /// </summary>
    internal override void OnAcquired()
    {
        if (format != null)
            format.method_17();
    }

    internal override void OnReleased()
    {
        if (format != null)
        {
            if (format.Key() == this)
                format.SetKey(null);
            format.Drop();
        }
        format = null;
    }

    /// <summary>
    /// True for a built-in style.
    /// </summary>
    internal bool method_24()
    {
        return builtIn;
    }

    /// <summary>
    /// The built-in style id.
    /// </summary>
    internal int method_26()
    {
        return builtInId;
    }

    /// <summary>
    /// The outline level of a RowLevel or ColLevel style (0 for level 1), or NoLevel.
    /// </summary>
    internal int method_28()
    {
        return level;
    }

    /// <summary>
    /// True for a built-in style whose formatting was changed from the built-in one.
    /// </summary>
    internal bool method_30()
    {
        return customBuiltIn;
    }

    /// <summary>
    /// The style XF that holds the style's formatting.
    /// </summary>
    internal CellFormat2 method_34()
    {
        return format;
    }

    /// <summary>
    /// Registers the style and its style XF for writing.
    /// </summary>
    internal void method_35(TrackedListRegistry registry)
    {
        format.RegisterStyle(registry);
        CollectInto(registry.Items738);
    }

    /// <summary>
    /// The XF index the style's XF gets in a BIFF file: Normal is 0 and the outline styles use the
    /// fixed slots 1 to 14 (RowLevel_n at 2n - 1, ColLevel_n at 2n); every other style takes
    /// nextIndex, which then moves on.
    /// </summary>
    internal int method_38(ref int nextIndex)
    {
        if (builtIn)
        {
            if (builtInId == 0)
                return 0;
            if ((builtInId == 1 || builtInId == 2) && level < 7)
                return level * 2 + builtInId;
        }
        return nextIndex++;
    }

    /// <summary>
    /// True for the Normal style.
    /// </summary>
    internal bool method_39()
    {
        return builtIn && builtInId == 0;
    }

    /// <summary>
    /// Takes the style on as the workbook's Normal style, which holds a reference on it.
    /// </summary>
    internal void method_40()
    {
        method_17();
    }

    /// <summary>
    /// Makes this the Normal style with format as its style XF; without one, a style XF with the
    /// workbook's default font, the General number format, no borders and no fill is made.
    /// </summary>
    internal void method_45(CellFormat2 format)
    {
        Workbook2 workbook = Manager();
        builtIn = true;
        builtInId = 0;
        level = NoLevel;
        name = BuiltInNames[0];
        if (format == null)
        {
            format = workbook.GetDrawingsState().Take();
            format.InitializeParts(workbook.GetStyleCollection().CreateDefaultFont(), workbook.GetFontCollectionState().GetGeneralEntry(), workbook.GetFontsState().CreateCleared(), workbook.method_72().CreateDefault());
        }
        this.format = format;
        format.SetKey(this);
    }

    /// <summary>
    /// The name of the style; built-in styles without a name of their own use the built-in name.
    /// </summary>
    internal string GetName()
    {
        if (name != null)
            return name;
        if (builtInId < BuiltInNames.Length)
        {
            if (builtInId == 1 || builtInId == 2)
                return BuiltInNames[builtInId] + (level + 1);
            return BuiltInNames[builtInId];
        }
        return "Style " + builtInId;
    }

    /// <summary>
    /// The styles of a workbook (IStyles).
    /// </summary>
    internal sealed class ItemEtaRecord : PooledItem<ItemEta, ItemEta.ItemEtaRecord>.LocalPool, SpreadsheetGear.IStyles
    {
        /// <summary>
        /// The style of the last STYLE record read, which a following STYLEEXT record extends.
        /// </summary>
        private ItemEta lastRead;

        internal ItemEtaRecord(Workbook2 workbook)
            : base(workbook, 16)
        {
        }

        internal override ItemEta CreateValue()
        {
            return new ItemEta(this);
        }

        /// <summary>
        /// All styles of the workbook.
        /// </summary>
        internal ItemEta[] method_20()
        {
            return ValuesUnordered;
        }

        /// <summary>
        /// Adds the built-in styles a workbook starts with: the outline styles RowLevel_1 to 7
        /// and ColLevel_1 to 7 when outlineStyles is set, and the number styles Comma, Currency,
        /// Percent, Comma [0] and Currency [0] when numberStyles is set.
        /// </summary>
        internal void method_22(bool outlineStyles, bool numberStyles)
        {
            if (outlineStyles)
            {
                for (int level = 0; level < 7; level++)
                {
                    method_23(1, level);
                    method_23(2, level);
                }
            }
            if (numberStyles)
            {
                for (int id = 3; id <= 7; id++)
                    method_23(id, NoLevel);
            }
        }

        /// <summary>
        /// Finds the built-in style with the id and outline level, adding it when missing. A new
        /// built-in style starts from the Normal style's formatting; the number styles take their
        /// built-in number format.
        /// </summary>
        internal ItemEta method_23(int id, int level)
        {
            ItemEta probe = Take();
            probe.builtIn = true;
            probe.builtInId = (byte)id;
            probe.level = (byte)level;
            ItemEta style = this[probe];
            if (style != null)
            {
                Return(probe);
                return style;
            }
            Workbook2 workbook = GetManager();
            CellFormat2 normal = workbook.GetActiveSubstream().method_34();
            CellFormat2 format = workbook.GetDrawingsState().TakeFor(normal);
            if (id >= 3 && id <= 7)
                format.SetNumberFormat(workbook.GetFontCollectionState().GetEntry(BuiltInNumberFormats[id - 3]));
            probe.format = format;
            format.SetKey(probe);
            probe.method_17();
            return probe;
        }

        /// <summary>
        /// Reads a STYLE record. Its XF index names a style XF read before; the Normal style is
        /// left to the workbook, which takes XF 0 as its Normal style.
        /// </summary>
        internal void method_33(BiffRecordWriter reader)
        {
            lastRead = null;
            int ixfe = reader.ReadUInt16();
            bool isBuiltIn = (ixfe & 0x8000) != 0;
            int index = ixfe & 0xFFF;
            ItemEta style = Take();
            style.builtIn = isBuiltIn;
            if (isBuiltIn)
            {
                style.builtInId = reader.ReadByte();
                style.level = reader.ReadByte();
                if (style.builtInId != 1 && style.builtInId != 2)
                    style.level = NoLevel;
            }
            else
            {
                CharBuffer text = new CharBuffer(0);
                reader.ReadRangeOperand(ref text);
                style.name = text.ToString();
            }
            TrackedList<CellFormat2, CellFormat2.ItemThetaRecord> formats = reader.Tracker.Items739A;
            CellFormat2 format = index < formats.Count ? formats.method_0(index) : null;
            if (format == null || !format.IsStyleXf() || format.Key() != null || style.method_39() || this[style] != null)
            {
                Return(style);
                return;
            }
            style.format = format;
            format.SetKey(style);
            style.method_17();
            lastRead = style;
        }

        /// <summary>
        /// Reads a STYLEEXT record, which extends the style of the STYLE record just before it
        /// with its hidden and custom flags and, for a built-in style, its name.
        /// </summary>
        internal void method_34(BiffRecordWriter reader)
        {
            ItemEta style = lastRead;
            lastRead = null;
            if (style == null)
                return;
            // The future-record header: record type, flags and 8 reserved bytes.
            reader.SkipBytes(12);
            int flags = reader.ReadByte();
            reader.SkipBytes(3);
            int length = reader.ReadUInt16();
            style.hidden = (flags & 2) != 0;
            style.customBuiltIn = (flags & 4) != 0;
            if (style.builtIn && length != 0)
            {
                CharBuffer text = new CharBuffer(0);
                reader.ReadContinuedValues(length, 1, ref text);
                style.name = text.ToString();
            }
        }

        /// <summary>
        /// Writes a STYLE record for every style, after the XF records have given each style XF
        /// its index.
        /// </summary>
        internal void method_36(BiffRecordWriter writer)
        {
            ItemEta[] styles = GetSortedValues();
            for (int i = 0; i < styles.Length; i++)
            {
                ItemEta style = styles[i];
                writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Style);
                if (style.builtIn)
                {
                    writer.WriteShort(style.format.GetIndex2() | 0x8000);
                    writer.WriteByte(style.builtInId);
                    writer.WriteByte(style.builtInId == 1 || style.builtInId == 2 ? style.level : NoLevel);
                }
                else
                {
                    writer.WriteShort(style.format.GetIndex2());
                    CharBuffer text = new CharBuffer(0);
                    text.SetText(style.name);
                    writer.WriteCellRange(ref text);
                }
                writer.FinishRecord();
            }
        }

        /// <summary>
        /// Reads the cellStyles element. Each cellStyle names a style XF of cellStyleXfs by
        /// xfId; a second style for the same XF or the same name is dropped.
        /// </summary>
        internal void method_37(ElementReader reader)
        {
            reader.ReadAttributes(delegate
            {
                if (reader.GetLocalName() == "count")
                    CheckGrowSize(reader.ReadInt());
                else
                    reader.SkipAttribute();
            });
            reader.ReadChildren(delegate
            {
                if (reader.GetLocalName() != "cellStyle")
                {
                    reader.SkipElement();
                    return;
                }
                ItemEta style = Take();
                int xfId = -1;
                reader.ReadAttributes(delegate
                {
                    switch (reader.GetLocalName())
                    {
                        case "name":
                            style.name = reader.ReadString();
                            break;
                        case "xfId":
                            xfId = reader.ReadInt();
                            break;
                        case "builtinId":
                            style.builtIn = true;
                            style.builtInId = (byte)reader.ReadInt(0, 254);
                            break;
                        case "iLevel":
                            style.level = (byte)reader.ReadInt(0, 6);
                            break;
                        case "hidden":
                            style.hidden = reader.ReadBool();
                            break;
                        case "customBuiltin":
                            style.customBuiltIn = reader.ReadBool();
                            break;
                        default:
                            reader.SkipAttribute();
                            break;
                    }
                });
                reader.SkipElement();
                if (style.builtIn && style.builtInId != 1 && style.builtInId != 2)
                    style.level = NoLevel;
                if (!style.builtIn && style.name == null)
                    reader.ReportError();
                TrackedList<CellFormat2, CellFormat2.ItemThetaRecord> formats = reader.Context.exportContext.Items739B;
                CellFormat2 format = xfId >= 0 ? formats.method_0(xfId) : null;
                if (format == null || format.Key() != null || this[style] != null)
                {
                    Return(style);
                    return;
                }
                style.format = format;
                format.SetKey(style);
                style.method_17();
            });
        }

        /// <summary>
        /// Writes the cellStyles element for the styles registered for writing, each naming the
        /// index of its style XF.
        /// </summary>
        internal void method_38(ElementWriter2 writer, List<ItemEta> styles)
        {
            int count = styles.Count;
            if (count == 0)
                return;
            writer.WriteStartElement("cellStyles");
            writer.WriteIntAttribute("count", count);
            for (int i = 0; i < count; i++)
            {
                ItemEta style = styles[i];
                writer.WriteStartElement("cellStyle");
                writer.WriteStringAttribute("name", style.GetName());
                writer.WriteIntAttribute("xfId", style.format.GetIndex2());
                if (style.builtIn)
                {
                    writer.WriteIntAttribute("builtinId", style.builtInId);
                    if (style.level != NoLevel)
                        writer.WriteIntAttribute("iLevel", style.level);
                }
                if (style.hidden)
                    writer.WriteBoolAttribute("hidden", true);
                if (style.customBuiltIn)
                    writer.WriteBoolAttribute("customBuiltin", true);
                writer.CloseElement();
            }
            writer.CloseElement();
        }
    }
}
