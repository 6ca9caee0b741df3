/*
 * Models one spreadsheet cell or style format as a pooled, reference-counted value. It points at
 * shared font, border and fill parts and a number format, and packs protection, alignment and
 * apply-inheritance bits into one flags word. Changes are made on a copy taken with TakeFor and
 * handed back through Swap, whose result replaces the format; IsEquivalentTo and GetHashCode let
 * the owning ItemThetaRecord pool match equivalent entries. A cell format has a parent style, and
 * MergeFrom copies from that parent every group whose apply flag is clear in both. The class reads
 * and writes the binary XF record, whose extension entries flow through ApplyState and BorderSet,
 * and the XML xf element; binary writing reserves sixteen leading slots, with the default format
 * in slot 15.
 */
using System;
using System.Collections.Generic;

using SpreadsheetGear;
using SpreadsheetGear.Themes;

#region CellFormat2

/// <summary>
/// Equivalence in the keyed set comes from IsEquivalentTo and GetHashCode below; the owning
/// ItemThetaRecord creates, copies and swaps instances.
/// </summary>
internal class CellFormat2 : PooledItem<CellFormat2, CellFormat2.ItemThetaRecord>, IKeyedSet<CellFormat2>
{
	#region Private Data Members

	/// <summary>
	/// Bit set of CellFlags holding protection, the style-record marker, the alignment toggles, the
	/// six apply bits and the pivot button; its positions differ from the binary record's, so
	/// readers and writers translate them bit by bit.
	/// </summary>
	private CellFormat2.CellFlags flags;
	/// <summary>
	/// HAlign and VAlign values kept as bytes; the getters cast back without a range check, and
	/// InitializeFromRecord fills them from 3-bit fields.
	/// </summary>
	private byte horizontal;
	private byte vertical;
	/// <summary>
	/// Stored rotation byte: 0 to 90 are that many degrees, 91 to 180 encode negative angles as 90
	/// minus the byte, so 135 reads as -45; TextRotation returns 255 for anything above 180.
	/// </summary>
	private byte rotation;
	/// <summary>
	/// Indent level; the binary record has only four bits for it, so larger values travel in an
	/// extension entry written by WriteXfRecord.
	/// </summary>
	private byte indent;
	/// <summary>
	/// Reading order; the binary record keeps it in bits 6 and 7 of the indent word.
	/// </summary>
	private byte readingOrder;
	/// <summary>
	/// Four-bit mask of the record's indent field; the code also uses it as the plain number 15, as
	/// the border style nibble mask and as the slot of the default format.
	/// </summary>
	internal const int IndentMask = 15;
	/// <summary>
	/// Shrink-to-fit bit of the record's indent word; it is also used as the number 16, the length
	/// of the slot array in WriteStyles.
	/// </summary>
	internal const int ShrinkToFitBit = 16;
	private const HAlign DefaultHorizontalAlignment = HAlign.General;
	private const VAlign DefaultVerticalAlignment = VAlign.Bottom;
	private const int DefaultRotation = 0;
	/// <summary>
	/// A fresh format is Locked and nothing else; WriteProtection leaves the protection element out
	/// exactly in this state.
	/// </summary>
	private const CellFormat2.CellFlags DefaultFlags = CellFormat2.CellFlags.Locked;
	private const int DefaultIndent = 0;
	private const int DefaultReadingOrder = 0;
	/// <summary>
	/// Shared parts: while the format is in use (CurrentCount above zero) each is held through
	/// method_17 and let go through Drop.
	/// </summary>
	private CellFormat font;
	/// <summary>
	/// Takes no part in reference counting: OnAcquired and OnReleased skip it and SetNumberFormat
	/// only assigns.
	/// </summary>
	private NumberFormat2 numberFormat;
	private CellBorders border;
	private Fill2 fill;
	/// <summary>
	/// Style format this one inherits groups from; null for style XFs, as InitializeParts and
	/// ReadCellFormat set it.
	/// </summary>
	private CellFormat2 parent;
	/// <summary>
	/// Set through SetKey and cleared by Reset and InitializeParts; GetKey reads the parent's key,
	/// not this field.
	/// </summary>
	private ItemEta key;
	/// <summary>
	/// Caller data carried with the format; hashing and equivalence ignore it.
	/// </summary>
	private object tag;

	#endregion

	#region Constructors/Destructors/etc

	/// <summary>
	/// Must agree with IsEquivalentTo: style XFs compare by reference, so they use the base
	/// identity hash, while cell formats hash exactly the fields that method compares. A field
	/// added to one must be added to the other.
	/// </summary>
	public override int GetHashCode()
	{
		if (this.IsStyleXf())
			return this.GetBaseHashCode();
		return Hashing.Mix2(Hashing.Mix4(Hashing.Mix4(Hashing.Mix4(this.font.GetBaseHashCode(), this.numberFormat.GetIdentityHash(), this.border.GetBaseHashCode(), this.fill.GetBaseHashCode()), (int) this.flags, this.horizontal, this.vertical), this.readingOrder, this.indent, this.parent.GetBaseHashCode()), this.rotation);
	}

	/// <summary>
	/// True when the border or fill draws something: any border style, or any fill pattern. Font,
	/// number format and alignment are not consulted.
	/// </summary>
	internal bool method_24()
	{
		if (this.border.HasAnyStyle())
			return true;
		return this.fill.HasPattern();
	}

	/// <summary>
	/// Parts and parent are compared by reference, so two formats match only when they share the
	/// same font, number format, border, fill and parent instances; tag and key are ignored.
	/// </summary>
	bool IKeyedSet<CellFormat2>.IsEquivalentTo(CellFormat2 other)
	{
		// A style XF is equal only to itself, so two styles with identical content stay separate
		// entries.
		if (this.IsStyleXf())
			return this == other;
		if (this.font == other.font && this.numberFormat == other.numberFormat && this.border == other.border && this.fill == other.fill && (this.flags == other.flags && this.horizontal == other.horizontal) && (this.vertical == other.vertical && this.readingOrder == other.readingOrder && this.rotation == other.rotation) && (this.indent == other.indent && this.parent == other.parent))
			return true;
		return false;
	}

	/// <summary>
	/// ItemThetaRecord.CreateValue builds formats through this constructor; fields stay zero or
	/// null until InitializeParts, InitializeFromRecord, ReadCellFormat or Attach fills them.
	/// </summary>
	internal CellFormat2(CellFormat2.ItemThetaRecord owner) : base(owner)
	{
	}

	#endregion

	#region Public Properties

	internal bool JustifyLastLine()
	{
		return (this.flags & CellFormat2.CellFlags.JustifyLastLineFlag) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetJustifyLastLine(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.JustifyLastLineFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.JustifyLastLineFlag;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellFormat Font()
	{
		return this.font;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetFont(CellFormat value)
	{
		// Counts move only while the format is in use; an unused format just stores the part and
		// OnAcquired takes it later. The new part is taken before the old one is dropped, so
		// setting the part already held never lets it go in between.
		if (this.CurrentCount() > 0U)
		{
			if (value != null)
				value.method_17();
			if (this.font != null)
				this.font.Drop();
		}
		this.font = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal NumberFormat2 NumberFormat()
	{
		return this.numberFormat;
	}

	/// <summary>
	/// Plain assignment: number formats are not counted like font, border and fill.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal void SetNumberFormat(NumberFormat2 value)
	{
		this.numberFormat = value;
	}

	internal bool Hidden()
	{
		return (this.flags & CellFormat2.CellFlags.Hidden) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetHidden(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.Hidden;
		else
			this.flags &= ~CellFormat2.CellFlags.Hidden;
	}

	/// <summary>
	/// Style XFs differ in equality, hashing, parent handling, and in how apply attributes are read
	/// and written.
	/// </summary>
	internal bool IsStyleXf()
	{
		return (this.flags & CellFormat2.CellFlags.IsStyleXfFlag) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetStyleXf(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.IsStyleXfFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.IsStyleXfFlag;
	}

	internal bool QuotePrefix()
	{
		return (this.flags & CellFormat2.CellFlags.QuotePrefixFlagBit) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetQuotePrefix(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.QuotePrefixFlagBit;
		else
			this.flags &= ~CellFormat2.CellFlags.QuotePrefixFlagBit;
	}

	internal bool Locked()
	{
		return (this.flags & CellFormat2.CellFlags.Locked) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLocked(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.Locked;
		else
			this.flags &= ~CellFormat2.CellFlags.Locked;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal HAlign HorizontalAlignment()
	{
		return (HAlign) (int) this.horizontal;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetHorizontalAlignment(HAlign value)
	{
		this.horizontal = (byte) (int) value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int Indent()
	{
		return this.indent;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetIndent(int value)
	{
		// Cut to a byte without a range check: 300 is stored as 44.
		this.indent = (byte) value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellBorders Border()
	{
		return this.border;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetBorder(CellBorders value)
	{
		// Same counting rule as SetFont.
		if (this.CurrentCount() > 0U)
		{
			if (value != null)
				value.method_17();
			if (this.border != null)
				this.border.Drop();
		}
		this.border = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Fill2 Fill()
	{
		return this.fill;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetFill(Fill2 value)
	{
		// Same counting rule as SetFont.
		if (this.CurrentCount() > 0U)
		{
			if (value != null)
				value.method_17();
			if (this.fill != null)
				this.fill.Drop();
		}
		this.fill = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int TextRotation()
	{
		// Decodes the stored byte: 45 gives 45, 135 gives 90 - 135 = -45, and anything above 180,
		// such as 255, gives 255.
		byte value = this.rotation;
		if (value <= 90)
			return value;
		if (value <= 180)
			return 90 - value;
		return byte.MaxValue;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetTextRotation(int value)
	{
		// Inverse of TextRotation: -45 stores 90 - (-45) = 135. No range check is made; the byte
		// cast keeps only the low eight bits.
		if (value >= 0)
			this.rotation = (byte) value;
		else
			this.rotation = (byte) (90 - value);
	}

	/// <summary>
	/// Reads and writes the same bit as QuotePrefix and SetQuotePrefix.
	/// </summary>
	internal bool QuotePrefixFlag()
	{
		return (this.flags & CellFormat2.CellFlags.QuotePrefixFlagBit) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetQuotePrefixFlag(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.QuotePrefixFlagBit;
		else
			this.flags &= ~CellFormat2.CellFlags.QuotePrefixFlagBit;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int ReadingOrder()
	{
		return this.readingOrder;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetReadingOrder(int value)
	{
		// InitializeFromRecord reads back only bits 6 and 7 of the indent word, so only 0 to 3
		// survive a binary round trip.
		this.readingOrder = (byte) value;
	}

	internal bool ShrinkToFit()
	{
		return (this.flags & CellFormat2.CellFlags.ShrinkToFitFlag) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetShrinkToFit(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.ShrinkToFitFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ShrinkToFitFlag;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal override CellFormat2 GetItem()
	{
		return this;
	}

	/// <summary>
	/// A set apply flag means the format carries its own value for that group; when the flag is
	/// clear here and in the parent, MergeFrom takes the group from the parent.
	/// </summary>
	internal bool ApplyNumberFormat()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyNumberFormatFlag) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetApplyNumberFormat(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.ApplyNumberFormatFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyNumberFormatFlag;
	}

	internal bool ApplyFont()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyFontFlag) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetApplyFont(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.ApplyFontFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyFontFlag;
	}

	internal bool ApplyAlignment()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyAlignmentFlag) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetApplyAlignment(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.ApplyAlignmentFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyAlignmentFlag;
	}

	internal bool ApplyBorder()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyBorderFlag) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetApplyBorder(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.ApplyBorderFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyBorderFlag;
	}

	internal bool ApplyFill()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyFillFlag) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetApplyFill(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.ApplyFillFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyFillFlag;
	}

	internal bool ApplyProtection()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyProtectionFlag) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetApplyProtection(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.ApplyProtectionFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyProtectionFlag;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool UsesParentNumberFormat()
	{
		// Inverse view of the apply flag: true while ApplyNumberFormatFlag is clear, and the
		// setter sets the flag for false. The other UsesParent pairs below follow the same
		// pattern.
		return (this.flags & CellFormat2.CellFlags.ApplyNumberFormatFlag) == 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUsesParentNumberFormat(bool value)
	{
		if (!value)
			this.flags |= CellFormat2.CellFlags.ApplyNumberFormatFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyNumberFormatFlag;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool UsesParentFont()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyFontFlag) == 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUsesParentFont(bool value)
	{
		if (!value)
			this.flags |= CellFormat2.CellFlags.ApplyFontFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyFontFlag;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool UsesParentAlignment()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyAlignmentFlag) == 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUsesParentAlignment(bool value)
	{
		if (!value)
			this.flags |= CellFormat2.CellFlags.ApplyAlignmentFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyAlignmentFlag;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool UsesParentBorder()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyBorderFlag) == 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUsesParentBorder(bool value)
	{
		if (!value)
			this.flags |= CellFormat2.CellFlags.ApplyBorderFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyBorderFlag;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool UsesParentFill()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyFillFlag) == 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUsesParentFill(bool value)
	{
		if (!value)
			this.flags |= CellFormat2.CellFlags.ApplyFillFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyFillFlag;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool UsesParentProtection()
	{
		return (this.flags & CellFormat2.CellFlags.ApplyProtectionFlag) == 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetUsesParentProtection(bool value)
	{
		if (!value)
			this.flags |= CellFormat2.CellFlags.ApplyProtectionFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.ApplyProtectionFlag;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal object Tag()
	{
		return this.tag;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetTag(object value)
	{
		this.tag = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal VAlign VerticalAlignment()
	{
		return (VAlign) (int) this.vertical;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetVerticalAlignment(VAlign value)
	{
		this.vertical = (byte) (int) value;
	}

	/// <summary>
	/// <b>true</b> if the cell's text alignment should be rotated,
	/// <b>false</b> otherwise.
	/// </summary>
	internal bool HasTextRotation()
	{
		return this.rotation != 0;
	}

	/// <summary>
	/// <b>true</b> if the cell's text should be word wrapped,
	/// <b>false</b> otherwise.
	/// </summary>
	internal bool WrapText()
	{
		return (this.flags & CellFormat2.CellFlags.WrapTextFlag) != 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetWrapText(bool value)
	{
		if (value)
			this.flags |= CellFormat2.CellFlags.WrapTextFlag;
		else
			this.flags &= ~CellFormat2.CellFlags.WrapTextFlag;
	}

	#endregion

	#region Public Methods

	internal override void OnAcquired()
	{
		// Runs when the format comes into use: reports the absolute rotation to the workbook
		// (stored 135 reads as -45 and is passed as 45) and takes a reference on each part and on
		// the parent. OnReleased undoes the same set, so the two must stay in step.
		this.Manager().SetSmallestLevel(Math.Abs(this.TextRotation()));
		if (this.font != null)
			this.font.method_17();
		if (this.border != null)
			this.border.method_17();
		if (this.fill != null)
			this.fill.method_17();
		if (this.parent != null)
			this.parent.method_17();
	}

	#endregion

	#region Protected Methods

	/// <summary>
	/// Clears references without dropping them; letting parts go is OnReleased's job. Flags and
	/// alignment bytes are left for the initializers to overwrite.
	/// </summary>
	internal override void Reset()
	{
		base.Reset();
		this.font = null;
		this.fill = null;
		this.border = null;
		this.numberFormat = null;
		this.SetKey(null);
		this.parent = null;
	}

	/// <summary>
	/// Copies source, which may belong to another workbook, into this entry. Parts are rebased
	/// through EnsureOwned on this workbook's collections, and the number format is interned only
	/// when the workbooks differ.
	/// </summary>
	internal override void Attach(CellFormat2 source)
	{
		this.font = this.Manager().GetStyleCollection().EnsureOwned(source.font);
		this.numberFormat = this.Manager() != source.Manager() ? this.Manager().GetFontCollectionState().Intern(source.numberFormat) : source.numberFormat;
		this.border = this.Manager().GetFontsState().EnsureOwned(source.border);
		this.fill = this.Manager().method_72().EnsureOwned(source.fill);
		this.flags = source.flags;
		this.horizontal = source.horizontal;
		this.vertical = source.vertical;
		this.readingOrder = source.readingOrder;
		this.rotation = source.rotation;
		this.indent = source.indent;
		// A style copied into a pool of cell formats becomes a cell format: the style bit and all
		// six apply bits are cleared and the source style becomes its parent, so every group is
		// then inherited from it.
		if (this.IsStyleXf())
		{
			if (!this.Owner2().IsCellStyles())
			{
				this.flags &= ~(CellFormat2.CellFlags.IsStyleXfFlag | CellFormat2.CellFlags.InheritMask);
				this.parent = source;
			}
		}
		else if (this.Owner2() == source.Owner2())
			this.parent = source.parent;
		else
		{
			// A cell format from the same owner keeps the source parent; from another owner, the
			// source parent's key is resolved against this workbook's styles, through method_23
			// when method_24 holds and otherwise by key lookup, creating and method_17-ing a
			// missing entry. The parent is that entry's method_34 format.
			ItemEta.ItemEtaRecord styles = this.Manager().GetStyles();
			ItemEta sourceKey = source.parent.Key();
			if (sourceKey.method_24())
			{
				ItemEta styleKey = styles.method_23(sourceKey.method_26(), sourceKey.method_28());
				this.parent = styleKey.method_34();
			}
			else
			{
				ItemEta styleKey = styles[sourceKey];
				if (styleKey == null)
				{
					styleKey = styles.GetOrCreate(sourceKey);
					styleKey.method_17();
				}
				this.parent = styleKey.method_34();
			}
		}
		// Called last, once every field is in place, as in the other initializers.
		this.MarkDirty();
	}

	#endregion

	#region Internal Methods

	/// <summary>
	/// <b>true</b> if this style has the same border as <i>other</i>, <b>false</b> otherwise.
	/// This ignores alignment.
	/// </summary>
	internal bool HasSameBorder(CellFormat2 other)
	{
		return this.border == other.border;
	}

	/// <summary>
	/// Assigns the border of the specified style to this style.
	/// </summary>
	internal void CopyBorder(CellFormat2 other)
	{
		// Assigns without method_17 or Drop, unlike SetBorder.
		this.border = other.border;
	}

	/// <summary>
	/// Copy-on-write: when WithEdges yields a different border, a pool copy of this format receives
	/// it and Swap's result is returned; otherwise this format comes back, so callers must use the
	/// return value.
	/// </summary>
	internal CellFormat2 WithBorderColors(global::BorderEdge[] edges)
	{
		CellBorders mapped = this.border.WithEdges(edges);
		if (mapped != this.border)
		{
			CellFormat2.ItemThetaRecord owner = this.Owner2();
			CellFormat2 copy = owner.TakeFor(this);
			copy.border = mapped;
			return owner.Swap(copy);
		}
		return this;
	}

	/// <summary>
	/// Same pattern as WithBorderColors, with the border reduced by WithoutEdgesOf using the other
	/// format's border.
	/// </summary>
	internal CellFormat2 WithoutBordersOf(CellFormat2 other)
	{
		CellBorders mapped = this.border.WithoutEdgesOf(other.border);
		if (mapped != this.border)
		{
			CellFormat2.ItemThetaRecord owner = this.Owner2();
			CellFormat2 copy = owner.TakeFor(this);
			copy.border = mapped;
			return owner.Swap(copy);
		}
		return this;
	}

	/// <summary>
	/// True only when mask is clear in both flag sets; ApplyFontFlag set in either one gives false.
	/// </summary>
	private static bool IsUnsetInBoth(CellFormat2.CellFlags first, CellFormat2.CellFlags second, CellFormat2.CellFlags mask)
	{
		if ((first & mask) == 0 && (second & mask) == 0)
			return true;
		return false;
	}

	/// <summary>
	/// Refreshes each group that neither this format nor its parent applies by copying it from the
	/// parent: number format, font, alignment, border, fill and protection bits. Reading order
	/// stays as it is. ReleaseAll and Restore bracket the change so the format is out of use while
	/// its fields move.
	/// </summary>
	internal void MergeFrom(bool force)
	{
		uint retained = this.ReleaseAll();
		// Counts on swapped parts move only when the format was in use (ReleaseAll returned a
		// nonzero count) or force is set, as ReplaceWith does.
		bool retain = retained > 0U | force;
		// Requires a non-null parent, so it applies to cell formats only; style XFs have none.
		CellFormat2 style = this.Parent();
		if (CellFormat2.IsUnsetInBoth(this.Flags(), style.Flags(), CellFormat2.CellFlags.ApplyNumberFormatFlag))
			this.numberFormat = style.numberFormat;
		if (CellFormat2.IsUnsetInBoth(this.Flags(), style.Flags(), CellFormat2.CellFlags.ApplyFontFlag))
		{
			CellFormat styleFont = this.Parent().font;
			if (retain)
			{
				styleFont.method_17();
				this.font.Drop();
			}
			this.font = styleFont;
		}
		if (CellFormat2.IsUnsetInBoth(this.Flags(), style.Flags(), CellFormat2.CellFlags.ApplyAlignmentFlag))
		{
			// Takes wrap, justify-last-line and shrink-to-fit from the parent along with
			// horizontal, vertical, indent and rotation, and keeps every other bit.
			this.flags = this.flags & ~CellFormat2.CellFlags.AlignmentMask | style.flags & CellFormat2.CellFlags.AlignmentMask;
			this.horizontal = style.horizontal;
			this.vertical = style.vertical;
			this.indent = style.indent;
			this.rotation = style.rotation;
		}
		if (CellFormat2.IsUnsetInBoth(this.Flags(), style.Flags(), CellFormat2.CellFlags.ApplyBorderFlag))
		{
			CellBorders styleBorder = this.Parent().border;
			if (retain)
			{
				styleBorder.method_17();
				this.border.Drop();
			}
			this.border = styleBorder;
		}
		if (CellFormat2.IsUnsetInBoth(this.Flags(), style.Flags(), CellFormat2.CellFlags.ApplyFillFlag))
		{
			Fill2 styleFill = this.Parent().fill;
			if (retain)
			{
				styleFill.method_17();
				this.fill.Drop();
			}
			this.fill = styleFill;
		}
		// Only Locked and Hidden are copied under ProtectionMask.
		if (CellFormat2.IsUnsetInBoth(this.Flags(), style.Flags(), CellFormat2.CellFlags.ApplyProtectionFlag))
			this.flags = this.flags & ~CellFormat2.CellFlags.ProtectionMask | style.flags & CellFormat2.CellFlags.ProtectionMask;
		this.Restore(retained);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellFormat2.CellFlags Flags()
	{
		return this.flags;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetFlags(CellFormat2.CellFlags value)
	{
		this.flags = value;
	}

	/// <summary>
	/// Creates the private font copy from the current font on first call and stores it in target,
	/// so later entries in ReadRecords edit that same copy; it is pooled only after the loop.
	/// </summary>
	internal CellFormat EnsureFont(ref CellFormat target)
	{
		if (target == null)
			target = this.Manager().GetStyleCollection().TakeFor(this.font);
		return target;
	}

	/// <summary>
	/// Same lazy private copy as EnsureFont, taken from the current fill.
	/// </summary>
	internal Fill2 EnsureFill(ref Fill2 target)
	{
		if (target == null)
			target = this.Manager().method_72().TakeFor(this.fill);
		return target;
	}

	/// <summary>
	/// Makes the private border copy if needed, then replaces only the colour of the edge at index
	/// with one read from the stream and stores the edge back with SetEdge; its style and the other
	/// edges are kept.
	/// </summary>
	internal void ApplyBorderSide(BiffRecordWriter reader, ref CellBorders borders, BordersIndex index)
	{
		if (borders == null)
			borders = this.Manager().GetFontsState().TakeFor(this.border);
		global::BorderEdge edge = borders.GetEdge(index);
		edge.SetColorSource(this.ReadColor(reader));
		borders.SetEdge(index, edge);
	}

	/// <summary>
	/// Applies count extension entries from a binary stream. Each starts with a ushort operation
	/// and a ushort length that includes those four header bytes, so skipped entries move past
	/// length - 4 bytes. Font, fill and border changes go to private copies, and each changed copy
	/// is swapped into its pool once after the loop.
	/// </summary>
	internal void ReadRecords(BiffRecordWriter reader, int count)
	{
		CellFormat newFont = null;
		Fill2 newFill = null;
		CellBorders newBorder = null;
		for (int index = 0; index < count; ++index)
		{
			// The ushort code is cast to the byte-sized enum; codes with no case, such as Unused,
			// fall to the skip branch.
			CellFormat2.BorderEdge operation = (CellFormat2.BorderEdge) reader.ReadUInt16();
			int length = reader.ReadUInt16();
			switch (operation)
			{
				case CellFormat2.BorderEdge.SetFillForeground:
					this.EnsureFill(ref newFill).SetForeground(this.ReadThemeColor(reader));
					continue;
				case CellFormat2.BorderEdge.SetFillBackground:
					this.EnsureFill(ref newFill).SetBackground(this.ReadThemeColor(reader));
					continue;
				// In the binary form the colours of a non-solid pattern are swapped, so this
				// colour goes to the foreground only for a solid fill. PatternColor does
				// the reverse.
				case CellFormat2.BorderEdge.FillColor:
					this.EnsureFill(ref newFill);
					if (newFill.GetPattern() == Pattern.Solid)
					{
						newFill.SetForeground(this.ReadColor(reader));
						continue;
					}
					newFill.SetBackground(this.ReadColor(reader));
					continue;
				case CellFormat2.BorderEdge.PatternColor:
					this.EnsureFill(ref newFill);
					if (newFill.GetPattern() == Pattern.Solid)
					{
						newFill.SetBackground(this.ReadColor(reader));
						continue;
					}
					newFill.SetForeground(this.ReadColor(reader));
					continue;
				case CellFormat2.BorderEdge.SetBorderTop:
					this.ApplyBorderSide(reader, ref newBorder, BordersIndex.EdgeTop);
					continue;
				case CellFormat2.BorderEdge.SetBorderBottom:
					this.ApplyBorderSide(reader, ref newBorder, BordersIndex.EdgeBottom);
					continue;
				case CellFormat2.BorderEdge.SetBorderLeft:
					this.ApplyBorderSide(reader, ref newBorder, BordersIndex.EdgeLeft);
					continue;
				case CellFormat2.BorderEdge.SetBorderRight:
					this.ApplyBorderSide(reader, ref newBorder, BordersIndex.EdgeRight);
					continue;
				case CellFormat2.BorderEdge.SetBorderDiagonal:
					// The diagonal colour goes to DiagonalDown when that diagonal is present, else
					// to DiagonalUp; with neither, the payload is skipped, yet the border copy
					// already made is still swapped in after the loop.
					if (newBorder == null)
						newBorder = this.Manager().GetFontsState().TakeFor(this.border);
					if (newBorder.HasDiagonalDown())
					{
						this.ApplyBorderSide(reader, ref newBorder, BordersIndex.DiagonalDown);
						continue;
					}
					if (!newBorder.HasDiagonalUp())
					{
						reader.SkipBytes(length - 4);
						continue;
					}
					this.ApplyBorderSide(reader, ref newBorder, BordersIndex.DiagonalUp);
					continue;
				// Reads a colour and sets it on the font copy.
				case CellFormat2.BorderEdge.SetFontSize:
					this.EnsureFont(ref newFont).SetColor(this.ReadColor(reader));
					continue;
				// The scheme is a single byte cast to ThemeFont, matching the five-byte entry
				// BorderSet writes for SetFontScheme.
				case CellFormat2.BorderEdge.SetFontScheme:
					this.EnsureFont(ref newFont).SetScheme((ThemeFont) reader.ReadByte());
					continue;
				// Carries the full indent when it exceeds the record's four bits: WriteXfRecord
				// writes indent 20 as 15 plus this entry, and reading it back restores 20.
				case CellFormat2.BorderEdge.EndRecord:
					this.indent = (byte) reader.ReadUInt16();
					continue;
				default:
					reader.SkipBytes(length - 4);
					continue;
			}
		}
		// The pooled results go through SetFont, SetFill and SetBorder so the new part is taken
		// and the old dropped when the format is in use.
		if (newFont != null)
			this.SetFont(this.Manager().GetStyleCollection().Swap(newFont));
		if (newFill != null)
			this.SetFill(this.Manager().method_72().Swap(newFill));
		if (newBorder == null)
			return;
		this.SetBorder(this.Manager().GetFontsState().Swap(newBorder));
	}

	/// <summary>
	/// ReadColor serves border, pattern and font entries; the fill foreground and background
	/// entries use ReadThemeColor instead.
	/// </summary>
	internal ColorValue2 ReadColor(BiffRecordWriter reader)
	{
		return reader.ReadColorValue();
	}

	internal ColorValue2 ReadThemeColor(BiffRecordWriter reader)
	{
		return reader.ReadColor2();
	}

	/// <summary>
	/// Unpacks a binary XF record, with style as parent (null for style records). protection bits:
	/// 1 locked, 2 hidden, 4 style record, 8 quote prefix; bits 4 to 15 hold the parent index,
	/// which ReadCell reads, not this method.
	/// </summary>
	internal void InitializeFromRecord(CellFormat2 style, CellFormat cellFont, NumberFormat2 format, ushort protection, ushort alignment, ushort indentFlags, ushort borderStyles, ushort borderColors, uint borderAndPattern, ushort fillColors)
	{
		this.parent = style;
		this.SetFont(cellFont);
		this.numberFormat = format;
		CellFormat2.CellFlags newFlags = CellFormat2.CellFlags.None;
		if ((protection & 1) != 0)
			newFlags |= CellFormat2.CellFlags.Locked;
		if ((protection & 2) != 0)
			newFlags |= CellFormat2.CellFlags.Hidden;
		if ((protection & 4) != 0)
			newFlags |= CellFormat2.CellFlags.IsStyleXfFlag;
		if ((protection & 8) != 0)
			newFlags |= CellFormat2.CellFlags.QuotePrefixFlagBit;
		// alignment bits: 0 to 2 horizontal, 3 wrap, 4 to 6 vertical, 7 justify last line, 8 to 15
		// the rotation byte in the form SetTextRotation stores.
		this.horizontal = (byte) (alignment & 7);
		if ((alignment & 8) != 0)
			newFlags |= CellFormat2.CellFlags.WrapTextFlag;
		this.vertical = (byte) (alignment >> 4 & 7);
		if ((alignment & 128) != 0)
			newFlags |= CellFormat2.CellFlags.JustifyLastLineFlag;
		this.rotation = (byte) (alignment >> 8 & byte.MaxValue);
		// indentFlags bits: 0 to 3 indent, 4 shrink to fit, 6 and 7 reading order, 10 to 15 the
		// apply flags for number format, font, alignment, border, fill and protection in that
		// order.
		this.indent = (byte) (indentFlags & CellFormat2.IndentMask);
		if ((indentFlags & CellFormat2.ShrinkToFitBit) != 0)
			newFlags |= CellFormat2.CellFlags.ShrinkToFitFlag;
		this.readingOrder = (byte) ((indentFlags & 192) >> 6);
		if ((indentFlags & 1024) != 0)
			newFlags |= CellFormat2.CellFlags.ApplyNumberFormatFlag;
		if ((indentFlags & 2048) != 0)
			newFlags |= CellFormat2.CellFlags.ApplyFontFlag;
		if ((indentFlags & 4096) != 0)
			newFlags |= CellFormat2.CellFlags.ApplyAlignmentFlag;
		if ((indentFlags & 8192) != 0)
			newFlags |= CellFormat2.CellFlags.ApplyBorderFlag;
		if ((indentFlags & 16384) != 0)
			newFlags |= CellFormat2.CellFlags.ApplyFillFlag;
		if ((indentFlags & 32768) != 0)
			newFlags |= CellFormat2.CellFlags.ApplyProtectionFlag;
		// Bit 14 (16384) of fillColors is the pivot button; its bits 0 to 6 and 7 to 13 hold the
		// fill colour indices read below.
		if ((fillColors & 16384) != 0)
			newFlags |= CellFormat2.CellFlags.PivotButtonFlag;
		// Flags are built from zero, so any bit the record lacks ends up clear, Locked included.
		this.flags = newFlags;
		// borderStyles holds four 4-bit styles (left bits 0-3, right 4-7, top 8-11, bottom 12-15);
		// borderColors holds left and right 7-bit colours in bits 0-13; borderAndPattern holds
		// top, bottom and diagonal colours in bits 0-20, the diagonal style in bits 21-24 and the
		// pattern from bit 26. Colours pass through CodeMapper.NormalizeCode.
		global::BorderEdge bottomEdge = global::BorderEdge.Create((BorderStyle3) (borderStyles >> 12 & CellFormat2.IndentMask), CodeMapper.NormalizeCode((int) borderAndPattern >> 7 & sbyte.MaxValue));
		global::BorderEdge diagonalEdge = global::BorderEdge.Create((BorderStyle3) (borderAndPattern >> 21 & 15U), CodeMapper.NormalizeCode((int) borderAndPattern >> 14 & sbyte.MaxValue));
		global::BorderEdge leftEdge = global::BorderEdge.Create((BorderStyle3) (borderStyles & CellFormat2.IndentMask), CodeMapper.NormalizeCode(borderColors & sbyte.MaxValue));
		global::BorderEdge rightEdge = global::BorderEdge.Create((BorderStyle3) (borderStyles >> 4 & CellFormat2.IndentMask), CodeMapper.NormalizeCode(borderColors >> 7 & sbyte.MaxValue));
		global::BorderEdge topEdge = global::BorderEdge.Create((BorderStyle3) (borderStyles >> 8 & CellFormat2.IndentMask), CodeMapper.NormalizeCode((int) borderAndPattern & sbyte.MaxValue));
		CellBorders.BorderFlags borderFlags = CellBorders.BorderFlags.NoFlags;
		// Bits 14 and 15 of borderColors say which diagonals are drawn; both may be set.
		if ((borderColors & 16384) != 0)
			borderFlags |= CellBorders.BorderFlags.DiagonalDown;
		if ((borderColors & 32768) != 0)
			borderFlags |= CellBorders.BorderFlags.DiagonalUp;
		this.border = this.Manager().GetFontsState().CreateFromEdges(topEdge, leftEdge, bottomEdge, rightEdge, diagonalEdge, borderFlags);
		Pattern pattern = (Pattern) (int) (borderAndPattern >> 26);
		int foreground = fillColors & sbyte.MaxValue;
		int background = fillColors >> 7 & sbyte.MaxValue;
		// Pattern 0 ignores the stored colours and uses index 82 for both.
		if (pattern == 0)
		{
			foreground = 82;
			background = 82;
		}
		else
		{
			// Non-solid patterns store their colours swapped, so they are swapped back first. Then
			// indices below 8 or from 64 up are replaced: foreground by 65 for a solid pattern and
			// 64 otherwise, background always by 65. A solid fill with foreground 3 thus gets 65.
			if (Fill2.HasNonSolidPattern(pattern))
				TextAndByteHelpers.SwapInts(ref foreground, ref background);
			if (foreground < 8 || foreground >= 64)
				foreground = pattern == Pattern.Solid ? 65 : 64;
			if (background < 8 || background >= 64)
				background = 65;
		}
		ColorValue2 foregroundColor = ColorValue2.FromIndex(foreground);
		ColorValue2 backgroundColor = ColorValue2.FromIndex(background);
		// Border and fill are assigned directly, while the font went through SetFont and its
		// counting.
		this.fill = this.Manager().method_72().Create(pattern, foregroundColor, backgroundColor);
		this.MarkDirty();
	}

	/// <summary>
	/// Takes the parts of the default format returned by the active substream's method_34 and
	/// resets every other field through InitializeParts.
	/// </summary>
	internal void ResetToDefault()
	{
		CellFormat2 defaultFormat = this.Manager().GetActiveSubstream().method_34();
		this.InitializeParts(defaultFormat.font, defaultFormat.numberFormat, defaultFormat.border, defaultFormat.fill);
	}

	/// <summary>
	/// Assigns the parts directly and restores defaults: Locked only, General horizontal, Bottom
	/// vertical, zero reading order, rotation and indent, no key. In the cell-styles pool the
	/// format becomes a style XF with no parent; elsewhere the default format becomes its parent.
	/// </summary>
	internal void InitializeParts(CellFormat cellFont, NumberFormat2 format, CellBorders borders, Fill2 cellFill)
	{
		Workbook2 workbook = this.Manager();
		this.font = cellFont;
		this.numberFormat = format;
		this.border = borders;
		this.fill = cellFill;
		this.flags = CellFormat2.DefaultFlags;
		this.SetHorizontalAlignment(CellFormat2.DefaultHorizontalAlignment);
		this.SetVerticalAlignment(CellFormat2.DefaultVerticalAlignment);
		this.readingOrder = CellFormat2.DefaultReadingOrder;
		this.rotation = CellFormat2.DefaultRotation;
		this.indent = CellFormat2.DefaultIndent;
		this.parent = null;
		this.SetKey(null);
		if (this.Owner2().IsCellStyles())
			this.flags |= CellFormat2.CellFlags.IsStyleXfFlag;
		else
			this.parent = workbook.GetActiveSubstream().method_34();
		this.MarkDirty();
	}

	/// <summary>
	/// Unknown names fall back to General, and FormatHorizontal maps unknown values to "general",
	/// so the eight known values round-trip; "centerContinuous" pairs with CenterAcrossSelection.
	/// </summary>
	private static HAlign ParseHorizontal(string value)
	{
		switch (value)
		{
			case "left":
				return HAlign.Left;
			case "center":
				return HAlign.Center;
			case "centerContinuous":
				return HAlign.CenterAcrossSelection;
			case "general":
				return HAlign.General;
			case "right":
				return HAlign.Right;
			case "justify":
				return HAlign.Justify;
			case "fill":
				return HAlign.Fill;
			case "distributed":
				return HAlign.Distributed;
			default:
				return HAlign.General;
		}
	}

	private static string FormatHorizontal(HAlign value)
	{
		switch (value)
		{
			case HAlign.General:
				return "general";
			case HAlign.Left:
				return "left";
			case HAlign.Center:
				return "center";
			case HAlign.Right:
				return "right";
			case HAlign.Fill:
				return "fill";
			case HAlign.Justify:
				return "justify";
			case HAlign.CenterAcrossSelection:
				return "centerContinuous";
			case HAlign.Distributed:
				return "distributed";
			default:
				return "general";
		}
	}

	/// <summary>
	/// Unknown or missing names fall back to Bottom, the default WriteAlignment leaves out.
	/// </summary>
	private static VAlign ParseVertical(string value)
	{
		if (value == "bottom")
			return VAlign.Bottom;
		if (!(value == "center"))
		{
			if (!(value == "distributed"))
			{
				if (!(value == "justify"))
				{
					if (!(value == "top"))
						return VAlign.Bottom;
					return VAlign.Top;
				}
				return VAlign.Justify;
			}
			return VAlign.Distributed;
		}
		return VAlign.Center;
	}

	private static string FormatVertical(VAlign value)
	{
		switch (value)
		{
			case VAlign.Top:
				return "top";
			case VAlign.Center:
				return "center";
			case VAlign.Bottom:
				return "bottom";
			case VAlign.Justify:
				return "justify";
			case VAlign.Distributed:
				return "distributed";
			default:
				return "bottom";
		}
	}

	/// <summary>
	/// Reads alignment information (horizontal, vertical, rotation,
	/// wrap, indentation) from the element on top of the <i>reader</i> stack.
	/// </summary>
	internal void ReadAlignment(ElementReader reader)
	{
		// The callback runs once per attribute and writes straight into this format's fields, so
		// absent attributes keep their current values; ReadCellFormat resets them first.
		CellFormat2.AlignmentReader alignmentReader = new CellFormat2.AlignmentReader();
		alignmentReader.cell = this;
		alignmentReader.reader = reader;
		alignmentReader.reader.ReadAttributes(new ReaderCallback(alignmentReader.ReadAlignmentAttribute));
	}

	/// <summary>
	/// Formats whose GetIndex2 is not ushort.MaxValue are skipped. Style XFs and cell XFs go to
	/// separate lists, and each part is collected into its own list.
	/// </summary>
	internal void RegisterStyle(TrackedListRegistry registry)
	{
		if (this.GetIndex2() != ushort.MaxValue)
			return;
		if (this.IsStyleXf())
			registry.Items739B.AddRaw(this);
		else
			registry.Items739A.AddRaw(this);
		// Indices are assigned only after the format joins its list; the parts are gathered into
		// the same registry lists that ReadCellFormat resolves ids against.
		this.Owner2().AssignIndex(this);
		this.fill.CollectInto(registry.Items736);
		this.border.CollectInto(registry.Items734);
		this.font.CollectInto(registry.Items737);
	}

	/// <summary>
	/// Writes nothing when every alignment value is at its default: no wrap, justify or shrink bit,
	/// zero horizontal, Bottom vertical, zero rotation, indent and reading order. Otherwise only
	/// non-default attributes are written, so missing ones read back as these defaults.
	/// </summary>
	internal void WriteAlignment(ElementWriter2 writer)
	{
		if ((this.flags & CellFormat2.CellFlags.AlignmentMask) == 0 && this.HorizontalAlignment() == 0 && (this.VerticalAlignment() == VAlign.Bottom && this.TextRotation() == 0) && (this.Indent() == 0 && this.ReadingOrder() == 0))
			return;
		writer.WriteStartElement("alignment");
		if (this.HorizontalAlignment() != 0)
			writer.WriteStringAttribute("horizontal", CellFormat2.FormatHorizontal(this.HorizontalAlignment()));
		if (this.VerticalAlignment() != VAlign.Bottom)
			writer.WriteStringAttribute("vertical", CellFormat2.FormatVertical(this.VerticalAlignment()));
		// Written as the stored byte, not the signed angle: -45 goes out as 135, which
		// AlignmentReader stores back unchanged.
		if (this.TextRotation() != 0)
			writer.WriteIntAttribute("textRotation", this.rotation);
		if (this.WrapText())
			writer.WriteBoolAttribute("wrapText", true);
		if (this.Indent() != 0)
			writer.WriteIntAttribute("indent", this.Indent());
		if (this.JustifyLastLine())
			writer.WriteBoolAttribute("justifyLastLine", true);
		if (this.ShrinkToFit())
			writer.WriteBoolAttribute("shrinkToFit", true);
		if (this.ReadingOrder() != 0)
			writer.WriteIntAttribute("readingOrder", this.ReadingOrder());
		writer.CloseElement();
	}

	/// <summary>
	/// Reads protection information (locked, hidden) from the element on
	/// top of the <i>reader</i> stack.
	/// </summary>
	internal void ReadProtection(ElementReader reader)
	{
		CellFormat2.ProtectionReader protectionReader = new CellFormat2.ProtectionReader();
		protectionReader.cell = this;
		protectionReader.reader = reader;
		protectionReader.reader.ReadAttributes(new ReaderCallback(protectionReader.ReadProtectionAttribute));
	}

	internal void WriteProtection(ElementWriter2 writer)
	{
		// Locked alone is the default, so the element is left out; otherwise locked is written
		// only when false and hidden only when true.
		if ((this.flags & CellFormat2.CellFlags.ProtectionMask) == CellFormat2.CellFlags.Locked)
			return;
		writer.WriteStartElement("protection");
		if (!this.Locked())
			writer.WriteBoolAttribute("locked", false);
		if (this.Hidden())
			writer.WriteBoolAttribute("hidden", true);
		writer.CloseElement();
	}

	/// <summary>
	/// Reads one xf element. Fields are first reset to defaults since the XML lists only
	/// non-default attributes; attributes then set ids and flags, parts are looked up by id in the
	/// registry lists, the parent is resolved, and child elements may finally override alignment
	/// and protection.
	/// </summary>
	internal void ReadCellFormat(ElementReader reader)
	{
		CellFormat2.CellFormatReader formatReader = new CellFormat2.CellFormatReader();
		formatReader.cell = this;
		formatReader.reader = reader;
		formatReader.numFmtId = 0;
		formatReader.fontId = 0;
		formatReader.fillId = 0;
		formatReader.borderId = 0;
		formatReader.xfId = 0;
		this.flags = CellFormat2.CellFlags.Locked;
		if (this.Owner2().IsCellStyles())
			this.flags |= CellFormat2.CellFlags.IsStyleXfFlag;
		this.SetHorizontalAlignment(HAlign.General);
		this.SetVerticalAlignment(VAlign.Bottom);
		this.SetTextRotation(0);
		this.SetIndent(0);
		this.SetReadingOrder(0);
		// Apply attributes are read against this value: in a cell XF applyFont="1" sets the flag,
		// while in a style XF applyFont="0" does, matching WriteCellFormat, which writes false for
		// a style XF's set flags.
		formatReader.expectedValue = !this.IsStyleXf();
		formatReader.reader.ReadAttributes(new ReaderCallback(formatReader.ReadXfAttribute));
		this.numberFormat = this.Manager().GetFontCollectionState().GetEntryOrDefault(formatReader.numFmtId);
		TrackedListRegistry registry = formatReader.reader.Context.exportContext;
		this.font = registry.Items737.method_0(formatReader.fontId);
		this.fill = registry.Items736.method_0(formatReader.fillId);
		this.border = registry.Items734.method_0(formatReader.borderId);
		// Style XFs get no parent. A cell XF takes the style at xfId; an index outside the styles
		// list makes ReadPartsLayout run and the default format become the parent.
		if (this.IsStyleXf())
			this.parent = null;
		else if (formatReader.xfId >= 0 && formatReader.xfId < registry.Items739B.Count)
			this.parent = registry.Items739B.method_0(formatReader.xfId);
		else
		{
			this.Manager().ReadPartsLayout(registry);
			this.parent = this.Manager().GetActiveSubstream().method_34();
		}
		// Children are read after the parent is set, and alignment and protection overwrite the
		// defaults set above.
		formatReader.reader.ReadChildren(new ReaderCallback(formatReader.ReadXfChild));
		this.MarkDirty();
	}

	/// <summary>
	/// Writes the indices of the parts, so these must already be assigned, as RegisterStyle
	/// arranges; xfId is written for cell XFs only.
	/// </summary>
	internal void WriteCellFormat(ElementWriter2 writer)
	{
		writer.WriteStartElement("xf");
		writer.WriteIntAttribute("numFmtId", this.numberFormat.GetIndex());
		writer.WriteIntAttribute("fontId", this.font.Index());
		writer.WriteIntAttribute("fillId", this.fill.Index());
		writer.WriteIntAttribute("borderId", this.border.Index());
		// Set apply flags are written as true for a cell XF and false for a style XF;
		// ReadCellFormat reverses this through expectedValue, so clear flags need no attribute
		// either way.
		bool applies = !this.IsStyleXf();
		if (!this.IsStyleXf())
			writer.WriteIntAttribute("xfId", this.parent.Index());
		if (this.QuotePrefix())
			writer.WriteBoolAttribute("quotePrefix", true);
		if ((this.flags & CellFormat2.CellFlags.PivotButtonFlag) != 0)
			writer.WriteBoolAttribute("pivotButton", true);
		if (this.ApplyNumberFormat())
			writer.WriteBoolAttribute("applyNumberFormat", applies);
		if (this.ApplyFont())
			writer.WriteBoolAttribute("applyFont", applies);
		if (this.ApplyFill())
			writer.WriteBoolAttribute("applyFill", applies);
		if (this.ApplyBorder())
			writer.WriteBoolAttribute("applyBorder", applies);
		if (this.ApplyAlignment())
			writer.WriteBoolAttribute("applyAlignment", applies);
		if (this.ApplyProtection())
			writer.WriteBoolAttribute("applyProtection", applies);
		this.WriteAlignment(writer);
		this.WriteProtection(writer);
		writer.CloseElement();
	}

	/// <summary>
	/// Drops each part and the parent that OnAcquired took, then clears every reference, the number
	/// format included, which is not dropped since it was never taken.
	/// </summary>
	internal override void OnReleased()
	{
		if (this.font != null)
			this.font.Drop();
		if (this.border != null)
			this.border.Drop();
		if (this.fill != null)
			this.fill.Drop();
		if (this.parent != null)
			this.parent.Drop();
		this.font = null;
		this.border = null;
		this.fill = null;
		this.numberFormat = null;
		this.parent = null;
	}

	/// <summary>
	/// Copy-on-write change of one edge: a border copy from the factory gets the edge and Swap's
	/// result becomes the border. The field is set directly, so no reference count moves here.
	/// </summary>
	internal void SetBorderSide(BordersIndex index, global::BorderEdge edge)
	{
		CellBorders.BorderFactory factory = this.Manager().GetFontsState();
		CellBorders borders = factory.TakeFor(this.border);
		borders.SetEdge(index, edge);
		this.border = factory.Swap(borders);
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Writes one binary XF record and returns the running checksum the next record continues from.
	/// Font, fill and border first add any extension operations for this record to state; the
	/// packing mirrors InitializeFromRecord.
	/// </summary>
	private uint WriteXfRecord(BiffRecordWriter writer, uint position, ref CellFormat2.ApplyState state, int recordIndex)
	{
		int groupCount = state.GroupCount();
		this.font.AppendColorRun(this, ref state, recordIndex);
		this.fill.ApplyToCells(this, ref state, recordIndex);
		this.border.ApplyStyleWithState(this, ref state, recordIndex);
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Xf);
		writer.WriteSheetReference(this.font);
		writer.WriteShort(this.numberFormat.GetIndex());
		int protection = 0;
		int alignment = 0;
		int indentFlags = 0;
		int borderStyles = 0;
		int borderColors = 0;
		uint borderAndPattern = 0;
		int fillColors = 0;
		if (this.Locked())
			protection |= 1;
		if (this.Hidden())
			protection |= 2;
		// A style record sets 65524, which is the style bit 4 plus bits 4 to 15, so its parent
		// index field reads 4095; a cell record puts its parent's index in bits 4 to 15.
		if (this.IsStyleXf())
			protection |= 65524;
		else
			protection |= this.parent.Index() << 4;
		if (this.QuotePrefix())
			protection |= 8;
		alignment |= (this.horizontal | this.vertical << 4 | this.rotation << 8);
		if (this.WrapText())
			alignment |= 8;
		if (this.JustifyLastLine())
			alignment |= 128;
		int indentValue = this.indent;
		// An indent wider than four bits is clamped to 15 in the record and its full value queued
		// as an EndRecord operation: indent 20 writes 15 plus an entry holding 20.
		// AddGroupOperation keeps the entry only when ReadVBA is set; otherwise 15 is all that
		// survives.
		if (indentValue > CellFormat2.IndentMask)
		{
			state.AddGroupOperation(this, recordIndex, new CellFormat2.BorderSet(CellFormat2.BorderEdge.EndRecord, indentValue));
			indentValue = CellFormat2.IndentMask;
		}
		indentFlags = indentFlags | indentValue | this.readingOrder << 6;
		if (this.ShrinkToFit())
			indentFlags |= CellFormat2.ShrinkToFitBit;
		if (this.ApplyNumberFormat())
			indentFlags |= 1024;
		if (this.ApplyFont())
			indentFlags |= 2048;
		if (this.ApplyAlignment())
			indentFlags |= 4096;
		if (this.ApplyBorder())
			indentFlags |= 8192;
		if (this.ApplyFill())
			indentFlags |= 16384;
		if (this.ApplyProtection())
			indentFlags |= 32768;
		if ((this.flags & CellFormat2.CellFlags.PivotButtonFlag) != 0)
			fillColors |= 16384;
		CellBorders borders = this.border;
		borders.EncodeToBits(ref borderStyles, ref borderColors, ref borderAndPattern);
		Pattern pattern = this.fill.GetPattern();
		// Colours become palette indices, the foreground told whether the pattern is non-solid;
		// non-solid patterns then swap the pair, as InitializeFromRecord expects.
		int foreground = this.fill.GetForeground().ToIndex(this.Manager(), pattern != Pattern.Solid);
		int background = this.fill.GetBackground().ToIndex(this.Manager(), false);
		if (Fill2.HasNonSolidPattern(pattern))
			TextAndByteHelpers.SwapInts(ref foreground, ref background);
		// Indices from 64 up are replaced: for a solid pattern foreground 65 and background 64,
		// otherwise foreground 64 and background 65.
		if (foreground >= 64)
			foreground = pattern == Pattern.Solid ? 65 : 64;
		if (background >= 64)
			background = pattern == Pattern.Solid ? 64 : 65;
		borderAndPattern |= (uint) pattern << 26;
		// Bit 25 (33554432) marks a cell record for which any extension group was added while
		// writing it; style records never carry it.
		if (state.GroupCount() != groupCount && !this.IsStyleXf())
			borderAndPattern |= 33554432U;
		fillColors = fillColors | foreground | background << 7;
		writer.WriteShort(protection);
		writer.WriteShort(alignment);
		writer.WriteShort(indentFlags);
		writer.WriteShort(borderStyles);
		writer.WriteShort(borderColors);
		writer.WriteUInt32(borderAndPattern);
		writer.WriteShort(fillColors);
		// The checksum is folded over this record before FinishRecord; WriteGroups stores the
		// final value.
		position = writer.ComputeChecksum(position);
		writer.FinishRecord();
		return position;
	}

	#endregion

	#region Internal Properties

	[System.Runtime.CompilerServices.SpecialName]
	internal ItemEta Key()
	{
		return this.key;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetKey(ItemEta value)
	{
		this.key = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal CellFormat2 Parent()
	{
		return this.parent;
	}

	#endregion

	#region Internal Methods

	/// <summary>
	/// True when style is already the parent and every apply flag set here is also set in style, so
	/// SetParent(style) would leave the flags unchanged.
	/// </summary>
	internal bool IsSameAs(CellFormat2 style)
	{
		if (this.parent == style && this.MergeFlagsWith(style) == this.flags)
			return true;
		return false;
	}

	/// <summary>
	/// Keeps every non-apply bit and only the apply bits set in both: Locked|ApplyFont|ApplyFill
	/// against a style with only ApplyFont gives Locked|ApplyFont.
	/// </summary>
	internal CellFormat2.CellFlags MergeFlagsWith(CellFormat2 style)
	{
		return this.flags & ~CellFormat2.CellFlags.InheritMask | this.flags & style.flags & CellFormat2.CellFlags.InheritMask;
	}

	/// <summary>
	/// Reparents this format to replacement and re-merges it; if the owner then yields another
	/// entry for it, every sheet reference is redirected there and this format is released,
	/// otherwise its use count is restored.
	/// </summary>
	internal void ReplaceWith(CellFormat2 replacement)
	{
		CellFormat2.ReplaceCellClosure closure = new CellFormat2.ReplaceCellClosure();
		closure.target = this;
		uint retained = this.ReleaseAll();
		// The parent's count is moved here because MergeFrom never touches the parent.
		this.parent.Drop();
		this.parent = replacement;
		replacement.method_17();
		this.MergeFrom(true);
		// A non-null result from the owner's indexer is used in this format's place on every
		// sheet.
		closure.replacement = this.Owner2()[this];
		if (closure.replacement != null)
		{
			this.Owner2().GetManager().InvokeOnAllSheets(new CellVisitor(closure.ReplaceReference));
			// Runs once all references point elsewhere, dropping this format's parts and parent.
			this.OnReleased();
		}
		else
			this.Restore(retained);
	}

	/// <summary>
	/// Puts the format under the style: it keeps only the apply flags the style also has and takes
	/// the style's other groups.
	/// </summary>
	internal void SetParent(CellFormat2 style)
	{
		// No count moves on the parent here, unlike ReplaceWith.
		this.parent = style;
		// Flags must be reduced before MergeFrom, which copies only groups clear in both formats.
		this.flags = this.MergeFlagsWith(style);
		this.MergeFrom(false);
	}

	/// <summary>
	/// Reads the parent's key, so it needs a parent and applies to cell formats only.
	/// </summary>
	internal ItemEta GetKey()
	{
		return this.parent.Key();
	}

	#endregion

	#region ItemThetaRecord

	/// <summary>
	/// Pool of formats for one workbook, either of style XFs or of cell formats, that also reads
	/// and writes whole format tables in binary and XML form.
	/// </summary>
	internal class ItemThetaRecord : PooledItem<CellFormat2, CellFormat2.ItemThetaRecord>.LocalPool
	{
		private readonly bool cellStyles;

		/// <summary>
		/// The pool kind decides which XML element is written, whether new formats become style XFs
		/// in InitializeParts and ReadCellFormat, and which registry list AddFormat fills.
		/// </summary>
		internal ItemThetaRecord(Workbook2 workbook, bool cellStyles) : base(workbook, cellStyles ? 16 : 1)
		{
			this.cellStyles = cellStyles;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal bool IsCellStyles()
		{
			return this.cellStyles;
		}

		/// <summary>
		/// Memoized on format's Value slot: the first call swaps a copy carrying numberFormat into
		/// this pool and caches it; later calls return the cache whatever numberFormat they pass.
		/// </summary>
		internal CellFormat2 GetOrAddFormat(CellFormat2 format, NumberFormat2 numberFormat)
		{
			if (format.Value() != null)
				return format.Value();
			CellFormat2 copy = this.TakeFor(format);
			copy.SetNumberFormat(numberFormat);
			CellFormat2 result = this.Swap(copy);
			format.SetValue(result);
			return result;
		}

		internal CellFormat2 GetOrAddStyle(CellFormat2 format)
		{
			if (format.Value() != null)
				return format.Value();
			// Style copies go to the pool from method_70 with Locked cleared.
			CellFormat2 copy = this.GetManager().method_70().TakeFor(format);
			copy.SetLocked(false);
			copy = this.GetManager().method_70().Swap(copy);
			format.SetValue(copy);
			return copy;
		}

		internal override CellFormat2 CreateValue()
		{
			return new CellFormat2(this);
		}

		/// <summary>
		/// Re-merges every format whose parent carries key, so groups neither applies pick up the
		/// style's current values; each format is handled alone, so visit order does not matter.
		/// </summary>
		internal void RemapStyleKey(ItemEta key)
		{
			CellFormat2.ItemThetaRecord.RemapClosure closure = new CellFormat2.ItemThetaRecord.RemapClosure();
			closure.key = key;
			this.ForEachUnordered(new Action<CellFormat2>(closure.RemapCell));
		}

		/// <summary>
		/// Reads one binary XF record in the layout InitializeFromRecord unpacks. Cell records go
		/// into this pool with a parent from the style list; style records (bit 4 of protection) go
		/// into the GetDrawingsState pool with no parent.
		/// </summary>
		internal CellFormat2 ReadCell(BiffRecordWriter reader)
		{
			CellFormat cellFont = reader.GetSheetReference();
			NumberFormat2 format = reader.GetBook().GetFontCollectionState().GetCellEntry(reader);
			ushort protection = reader.ReadUInt16();
			CellFormat2 style = null;
			CellFormat2.ItemThetaRecord owner = this;
			int count = reader.Tracker.Items739A.Count;
			CellFormat2 result;
			if ((protection & 4) == 0)
			{
				// The parent index sits in bits 4 to 15; an index past the list, or one naming a
				// non-style record, falls back to entry 0.
				int index = protection >> 4;
				if (index >= reader.Tracker.Items739A.Count)
					index = 0;
				style = reader.Tracker.Items739A.method_0(index);
				if (!style.IsStyleXf())
					style = reader.Tracker.Items739A.method_0(0);
				result = this.Take();
			}
			else
			{
				owner = this.GetManager().GetDrawingsState();
				result = owner.Take();
			}
			ushort alignment = reader.ReadUInt16();
			// Bit 5 (value 32) of the indent word is cleared before use; 4294967263 has every bit
			// but that one set.
			ushort indentFlags = (ushort) (reader.ReadUInt16() & 4294967263U);
			ushort borderStyles = reader.ReadUInt16();
			ushort borderColors = reader.ReadUInt16();
			uint borderAndPattern = reader.ReadUInt32();
			ushort fillColors = reader.ReadUInt16();
			result.InitializeFromRecord(style, cellFont, format, protection, alignment, indentFlags, borderStyles, borderColors, borderAndPattern, fillColors);
			result = owner.Swap(result);
			reader.Tracker.Items739A.AddAndInit(result);
			// count was taken before the add, so the record landing at index 15 becomes the
			// workbook's default format, which WriteStyles writes back in slot 15.
			if (count == CellFormat2.IndentMask)
				this.GetManager().SetChartsSubstream(result);
			return result;
		}

		internal void ReadCount(ElementReader reader)
		{
			CellFormat2.ItemThetaRecord.ReadCellFormatClosure closure = new CellFormat2.ItemThetaRecord.ReadCellFormatClosure();
			closure.collection = this;
			closure.reader = reader;
			int count;
			// The count attribute only pre-sizes the pool; entries come from the children
			// regardless.
			if (closure.reader.TryGetIntAttribute("count", out count))
				this.CheckGrowSize(count);
			closure.reader.ReadChildren(new ReaderCallback(closure.ReadCellFormatEntry));
		}

		internal void WriteFormats(ElementWriter2 writer, List<CellFormat2> formats)
		{
			// Formats go out in the list's order, after a count attribute.
			writer.WriteStartElement(this.IsCellStyles() ? "cellStyleXfs" : "cellXfs");
			int count = formats.Count;
			writer.WriteIntAttribute("count", count);
			for (int index = 0; index < count; ++index)
				formats[index].WriteCellFormat(writer);
			writer.CloseElement();
		}

		internal void AddFormat(ElementReader reader)
		{
			// Each xf is read into a fresh copy, swapped in, then added to the list that
			// ReadCellFormat resolves xfId against; the first cell xf becomes the default format,
			// the XML counterpart of slot 15 in ReadCell.
			TrackedList<CellFormat2, CellFormat2.ItemThetaRecord> list = this.IsCellStyles() ? reader.Context.exportContext.Items739B : reader.Context.exportContext.Items739A;
			CellFormat2 format = this.Take();
			format.ReadCellFormat(reader);
			CellFormat2 result = this.Swap(format);
			if (list.Count == 0 && !this.IsCellStyles())
				this.GetManager().SetChartsSubstream(result);
			list.AddAndInit(result);
		}

		/// <summary>
		/// Writes the binary XF table: sixteen slots first, then the remaining style records, then
		/// every cell format but the default, then the extension groups with the record count and
		/// checksum. The default format is fixed at index 15 and numbering past the slots starts at
		/// 16.
		/// </summary>
		internal void WriteStyles(BiffRecordWriter writer)
		{
			CellFormat2.ItemThetaRecord.ApplyStylesClosure closure = new CellFormat2.ItemThetaRecord.ApplyStylesClosure();
			closure.writer = writer;
			closure.defaultFormat = this.GetManager().GetChartsSubstream();
			closure.defaultFormat.method_2(CellFormat2.IndentMask);
			closure.nextIndex = CellFormat2.ShrinkToFitBit;
			closure.slots = new CellFormat2[CellFormat2.ShrinkToFitBit];
			closure.slots[CellFormat2.IndentMask] = closure.defaultFormat;
			closure.state = new CellFormat2.ApplyState();
			// Each style format gets an index from its key: below 16 it claims a slot, larger ones
			// are written later by ApplyStyleNode, and negative results become index 0 with no
			// slot.
			this.GetManager().GetDrawingsState().ForEachValue(new Action<CellFormat2>(closure.ApplyStyleIndex));
			CellFormat2 filler = null;
			closure.recordIndex = 0;
			closure.position = 0U;
			for (int index = 0; index < closure.slots.Length; ++index)
			{
				CellFormat2 format = closure.slots[index];
				// Empty slots 1 to 14 share one filler built from the defaults with every apply
				// flag but font; it is re-indexed before each write, so the same object stands in
				// several slots. Slot 0 is not filled this way.
				if (format == null && index >= 1 && index <= 14)
				{
					if (filler == null)
					{
						filler = this.GetManager().GetDrawingsState().CreateValue();
						filler.ResetToDefault();
						filler.flags |= CellFormat2.CellFlags.ApplyNumberFormatFlag | CellFormat2.CellFlags.ApplyAlignmentFlag | CellFormat2.CellFlags.ApplyBorderFlag | CellFormat2.CellFlags.ApplyFillFlag | CellFormat2.CellFlags.ApplyProtectionFlag;
						filler.MarkDirty();
					}
					format = filler;
					format.method_2(index);
				}
				// recordIndex counts every record written, and position carries the checksum from
				// record to record.
				closure.position = format.WriteXfRecord(closure.writer, closure.position, ref closure.state, closure.recordIndex++);
			}
			// Styles with indices of 16 or more follow the slots, then the cell formats, each
			// given the next free index.
			this.GetManager().GetDrawingsState().ForEachValue(new Action<CellFormat2>(closure.ApplyStyleNode));
			this.ForEachValue(new Action<CellFormat2>(closure.ApplyNodeOperations));
			// The total record count and final checksum go into the XfCrc record ahead of the
			// groups.
			closure.state.WriteGroups(closure.writer, closure.recordIndex, closure.position);
		}

		private sealed class RemapClosure
		{
			public ItemEta key;

			public void RemapCell(CellFormat2 format)
			{
				if (format.Parent().Key() != this.key)
					return;
				format.MergeFrom(false);
			}
		}

		private sealed class ReadCellFormatClosure
		{
			public ElementReader reader;
			public CellFormat2.ItemThetaRecord collection;

			public void ReadCellFormatEntry()
			{
				if (this.reader.GetLocalName() == "xf")
					this.collection.AddFormat(this.reader);
				else
					this.reader.SkipElement();
			}
		}

		private sealed class ApplyStylesClosure
		{
			public int nextIndex;
			public CellFormat2[] slots;
			public uint position;
			public BiffRecordWriter writer;
			public CellFormat2.ApplyState state;
			public int recordIndex;
			public CellFormat2 defaultFormat;

			/// <summary>
			/// method_38 may advance nextIndex through the ref, and that counter later numbers the
			/// cell formats.
			/// </summary>
			internal void ApplyStyleIndex(CellFormat2 format)
			{
				int index = format.Key().method_38(ref this.nextIndex);
				if (index >= 0)
				{
					format.method_2(index);
				}
				else
				{
					format.method_2(0);
					return;
				}
				if (index >= this.slots.Length)
					return;
				this.slots[index] = format;
			}

			internal void ApplyStyleNode(CellFormat2 format)
			{
				// Indices below 16 were already written from the slots.
				if (format.GetIndex2() < CellFormat2.ShrinkToFitBit)
					return;
				this.position = format.WriteXfRecord(this.writer, this.position, ref this.state, this.recordIndex++);
			}

			internal void ApplyNodeOperations(CellFormat2 format)
			{
				// The default format was already written in slot 15.
				if (format == this.defaultFormat)
					return;
				format.method_2(this.nextIndex++);
				this.position = format.WriteXfRecord(this.writer, this.position, ref this.state, this.recordIndex++);
			}
		}
	}

	#endregion

	#region BorderSet

	/// <summary>
	/// One extension operation for an XF record: an operation code plus either a colour or a byte
	/// value; ReadRecords is its reading counterpart.
	/// </summary>
	internal struct BorderSet
	{
		#region Private Data Members

		private CellFormat2.BorderEdge operation;
		private ColorValue2 color;
		/// <summary>
		/// Holds the indent for EndRecord or the ThemeFont for SetFontScheme; the int constructor
		/// keeps only the low byte.
		/// </summary>
		private byte value;

		#endregion

		#region Private Methods

		[System.Runtime.CompilerServices.SpecialName]
		private ThemeFont GetThemeFont()
		{
			return (ThemeFont) this.value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		private void SetThemeFont(ThemeFont font)
		{
			this.value = (byte) (int) font;
		}

		#endregion

		#region Constructors/Destructors/etc

		internal BorderSet(CellFormat2.BorderEdge operation, ColorValue2 color)
		{
			this.operation = operation;
			this.color = color;
			this.value = 0;
		}

		internal BorderSet(CellFormat2.BorderEdge operation, ThemeFont font)
		{
			this.operation = operation;
			this.color = new ColorValue2();
			this.value = 0;
			this.SetThemeFont(font);
		}

		internal BorderSet(CellFormat2.BorderEdge operation, int value)
		{
			this.operation = operation;
			this.value = (byte) value;
			this.color = new ColorValue2();
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Each entry's length counts its own four header bytes: EndRecord is 2+2+2 = 6,
		/// SetFontScheme 2+2+1 = 5, and colour entries 20, that is header 4, kind 2, six bytes of
		/// colour data (2 padding + 4 RGB, 6 padding, or 2 tint + 4 theme index) and 8 bytes of
		/// padding.
		/// </summary>
		internal void WriteOperation(BiffRecordWriter writer)
		{
			switch (this.operation)
			{
				case CellFormat2.BorderEdge.EndRecord:
					writer.WriteShort((int) this.operation);
					writer.WriteShort(6);
					writer.WriteShort(this.value);
					return;
				case CellFormat2.BorderEdge.SetFontScheme:
					writer.WriteShort((int) this.operation);
					writer.WriteShort(5);
					writer.WriteByte((int) this.GetThemeFont());
					return;
			}
			writer.WriteShort((int) this.operation);
			writer.WriteShort(20);
			writer.WriteShort((int) this.color.GetKind());
			ColorValue2.ColorKind kind = this.color.GetKind();
			switch (kind)
			{
				case ColorValue2.ColorKind.Rgb:
					writer.WritePadding(2);
					Color rgb = this.color.GetRgb();
					// Red sits in the low byte: R=1, G=2, B=3 packs to 0x030201.
					int packed = rgb.R | rgb.G << 8 | rgb.B << 16;
					writer.WriteInt32(packed);
					break;
				case ColorValue2.ColorKind.Automatic:
					writer.WritePadding(6);
					break;
				default:
					// Theme colours write the tint and then the theme index after
					// ColorContext.SwapDarkLight has adjusted it.
					writer.WriteUInt16(ColorValue2.ToTintValue(this.color.GetTintAndShade()));
					ColorSchemeIndex colorSchemeIndex = this.color.GetThemeIndex();
					ColorContext.SwapDarkLight(ref colorSchemeIndex);
					writer.WriteInt32((int) colorSchemeIndex);
					break;
			}
			writer.WritePadding(8);
		}

		#endregion

		#region ApplyContext

		/// <summary>
		/// Operations for one XF record, identified by format and record index; WriteGroup emits
		/// them as a record of their own and WriteGroupBody as a bare list.
		/// </summary>
		internal class ApplyContext
		{
			#region Private Data Members

			private CellFormat2 cell;
			private int index;
			private List<CellFormat2.BorderSet> operations;

			#endregion

			#region Internal Properties

			[System.Runtime.CompilerServices.SpecialName]
			internal CellFormat2 Cell()
			{
				return this.cell;
			}

			[System.Runtime.CompilerServices.SpecialName]
			internal int Index()
			{
				return this.index;
			}

			#endregion

			#region Constructors/Destructors/etc

			internal ApplyContext(CellFormat2 cell, int index)
			{
				this.cell = cell;
				this.index = index;
				this.operations = new List<CellFormat2.BorderSet>();
			}

			#endregion

			#region Internal Methods

			internal void AddOperation(ref CellFormat2.BorderSet operation)
			{
				this.operations.Add(operation);
			}

			internal void AppendOperation(CellFormat2.BorderSet operation)
			{
				this.operations.Add(operation);
			}

			internal bool Matches(CellFormat2 cell, int index)
			{
				if (this.cell == this.Cell() && this.index == index)
					return true;
				return false;
			}

			/// <summary>
			/// Writes the record index and operation count, then the operations, each with its own
			/// header.
			/// </summary>
			internal void WriteGroup(BiffRecordWriter writer)
			{
				writer.WriteRecordHeader(BiffRecordWriter.RecordType2.XfExt);
				writer.WriteShort(2173);
				writer.WritePadding(12);
				writer.WriteShort(this.index);
				writer.WritePadding(2);
				writer.WriteShort(this.operations.Count);
				for (int position = 0; position < this.operations.Count; ++position)
					this.operations[position].WriteOperation(writer);
				writer.FinishRecord();
			}

			/// <summary>
			/// Writes nothing for an empty group; otherwise four shorts then the operations. It
			/// writes no record header and no FinishRecord, so the caller must open and finish the
			/// enclosing record.
			/// </summary>
			internal void WriteGroupBody(BiffRecordWriter writer)
			{
				int count = this.operations.Count;
				if (count == 0)
					return;
				writer.WriteShort(0);
				writer.WriteShort(ushort.MaxValue);
				writer.WriteShort(0);
				writer.WriteShort(count);
				for (int position = 0; position < count; ++position)
					this.operations[position].WriteOperation(writer);
			}

			#endregion
		}

		#endregion
	}

	#endregion

	#region ApplyState

	/// <summary>
	/// Collects extension groups while XF records are written. As a struct with a lazily created
	/// list it must be passed by ref: a copy taken while groups is still null would create a list
	/// the original never sees.
	/// </summary>
	internal struct ApplyState
	{
		#region Private Data Members

		private List<CellFormat2.BorderSet.ApplyContext> groups;

		#endregion

		#region Internal Properties

		[System.Runtime.CompilerServices.SpecialName]
		internal int GroupCount()
		{
			// Zero before the first group; WriteXfRecord compares counts before and after a record
			// to spot new groups.
			if (this.groups == null)
				return 0;
			return this.groups.Count;
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Operations are recorded only when the registry's ReadVBA is set. Consecutive operations
		/// share the last group, and a new group starts unless that group Matches.
		/// </summary>
		internal void AddGroupOperation(CellFormat2 cell, int index, CellFormat2.BorderSet operation)
		{
			if (!cell.Registry().ReadVBA)
				return;
			if (this.groups == null)
				this.groups = new List<CellFormat2.BorderSet.ApplyContext>();
			CellFormat2.BorderSet.ApplyContext context = null;
			if (this.groups.Count == 0 || !(context = this.groups[this.groups.Count - 1]).Matches(cell, index))
				this.groups.Add(context = new CellFormat2.BorderSet.ApplyContext(cell, index));
			context.AddOperation(ref operation);
		}

		/// <summary>
		/// Writes nothing when no group was recorded; otherwise an XfCrc record with the record
		/// count and final checksum, then one record per group.
		/// </summary>
		internal void WriteGroups(BiffRecordWriter writer, int recordCount, uint position)
		{
			if (this.groups == null)
				return;
			writer.WriteRecordHeader(BiffRecordWriter.RecordType2.XfCrc);
			writer.WriteShort(2172);
			writer.WritePadding(12);
			writer.WriteShort(recordCount);
			writer.WriteUInt32(position);
			writer.FinishRecord();
			for (int index = 0; index < this.groups.Count; ++index)
				this.groups[index].WriteGroup(writer);
		}

		#endregion
	}

	#endregion

	#region CellFlags

	/// <summary>
	/// Bit layout of the flags field; the binary record uses other positions, translated in
	/// InitializeFromRecord and WriteXfRecord.
	/// </summary>
	[Flags]
	internal enum CellFlags : ushort
	{
		None = 0,
		Locked = 1,
		Hidden = 2,
		IsStyleXfFlag = 4,
		QuotePrefixFlagBit = 8,
		WrapTextFlag = 16,
		JustifyLastLineFlag = 32,
		ShrinkToFitFlag = 64,
		ApplyNumberFormatFlag = 128,
		ApplyFontFlag = 256,
		ApplyAlignmentFlag = 512,
		ApplyBorderFlag = 1024,
		ApplyFillFlag = 2048,
		ApplyProtectionFlag = 4096,
		PivotButtonFlag = 8192,
		/// <summary>
		/// InheritMask is the six apply flags (128 through 4096, summing to 8064); AlignmentMask is
		/// wrap, justify last line and shrink to fit (16+32+64); ProtectionMask is Locked and
		/// Hidden.
		/// </summary>
		InheritMask = 8064,
		AlignmentMask = 112,
		ProtectionMask = 3,
	}

	#endregion

	#region BorderEdge

	/// <summary>
	/// Operation codes of extension entries, read as a ushort by ReadRecords and written as a short
	/// by BorderSet; they cover fill, border, font and indent entries.
	/// </summary>
	internal enum BorderEdge : byte
	{
		SetFillForeground = 0,
		SetFillBackground = 1,
		FillColor = 4,
		PatternColor = 5,
		/// <summary>
		/// No case in ReadRecords handles this code, so such entries are skipped.
		/// </summary>
		Unused = 6,
		SetBorderTop = 7,
		SetBorderBottom = 8,
		SetBorderLeft = 9,
		SetBorderRight = 10,
		SetBorderDiagonal = 11,
		SetFontSize = 13,
		SetFontScheme = 14,
		EndRecord = 15,
	}

	#endregion

	#region AlignmentReader

	/// <summary>
	/// Closure for ReadAttributes that writes each known alignment attribute straight into cell's
	/// fields and skips the rest.
	/// </summary>
	private sealed class AlignmentReader
	{
		public ElementReader reader;
		public CellFormat2 cell;

		internal void ReadAlignmentAttribute()
		{
			switch (this.reader.GetLocalName())
			{
				case "indent":
				// Both names set the same indent; the int is cut to a byte.
				case "relativeIndent":
					this.cell.indent = (byte) this.reader.ReadInt();
					break;
				case "readingOrder":
					this.cell.readingOrder = (byte) this.reader.ReadInt();
					break;
				case "textRotation":
					// Stored as given, in the byte form described on the rotation field.
					this.cell.rotation = (byte) this.reader.ReadInt();
					break;
				case "justifyLastLine":
					if (this.reader.ReadBool())
						this.cell.flags |= CellFormat2.CellFlags.JustifyLastLineFlag;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.JustifyLastLineFlag;
					break;
				case "horizontal":
					this.cell.horizontal = (byte) CellFormat2.ParseHorizontal(this.reader.ReadString());
					break;
				case "vertical":
					this.cell.vertical = (byte) CellFormat2.ParseVertical(this.reader.ReadString());
					break;
				case "wrapText":
					if (this.reader.ReadBool())
						this.cell.flags |= CellFormat2.CellFlags.WrapTextFlag;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.WrapTextFlag;
					break;
				case "shrinkToFit":
					if (this.reader.ReadBool())
						this.cell.flags |= CellFormat2.CellFlags.ShrinkToFitFlag;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.ShrinkToFitFlag;
					break;
				default:
					this.reader.SkipAttribute();
					break;
			}
		}
	}

	#endregion

	#region ProtectionReader

	/// <summary>
	/// Closure for ReadAttributes that sets or clears Locked and Hidden from the attribute values
	/// and skips any other attribute.
	/// </summary>
	private sealed class ProtectionReader
	{
		public ElementReader reader;
		public CellFormat2 cell;

		internal void ReadProtectionAttribute()
		{
			string name = this.reader.GetLocalName();
			if (!(name == "locked"))
			{
				if (!(name == "hidden"))
				{
					this.reader.SkipAttribute();
					return;
				}
				if (this.reader.ReadBool())
				{
					this.cell.flags |= CellFormat2.CellFlags.Hidden;
					return;
				}
				this.cell.flags &= ~CellFormat2.CellFlags.Hidden;
			}
			else
			{
				if (this.reader.ReadBool())
				{
					this.cell.flags |= CellFormat2.CellFlags.Locked;
					return;
				}
				this.cell.flags &= ~CellFormat2.CellFlags.Locked;
			}
		}
	}

	#endregion

	#region CellFormatReader

	/// <summary>
	/// Holds the ids gathered from the xf attributes until ReadCellFormat resolves them; ids left
	/// out stay at the 0 it sets.
	/// </summary>
	private sealed class CellFormatReader
	{
		public ElementReader reader;
		public int numFmtId;
		public int fontId;
		public int fillId;
		public int borderId;
		public int xfId;
		public bool expectedValue;
		public CellFormat2 cell;

		internal void ReadXfAttribute()
		{
			switch (this.reader.GetLocalName())
			{
				case "fontId":
					this.fontId = this.reader.ReadInt();
					break;
				case "numFmtId":
					this.numFmtId = this.reader.ReadInt();
					break;
				case "borderId":
					this.borderId = this.reader.ReadInt();
					break;
				case "fillId":
					this.fillId = this.reader.ReadInt();
					break;
				case "xfId":
					this.xfId = this.reader.ReadInt();
					break;
				case "applyFill":
					if (this.reader.ReadBool() == this.expectedValue)
						this.cell.flags |= CellFormat2.CellFlags.ApplyFillFlag;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.ApplyFillFlag;
					break;
				case "applyAlignment":
					if (this.reader.ReadBool() == this.expectedValue)
						this.cell.flags |= CellFormat2.CellFlags.ApplyAlignmentFlag;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.ApplyAlignmentFlag;
					break;
				case "applyBorder":
					if (this.reader.ReadBool() == this.expectedValue)
						this.cell.flags |= CellFormat2.CellFlags.ApplyBorderFlag;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.ApplyBorderFlag;
					break;
				case "applyProtection":
					if (this.reader.ReadBool() == this.expectedValue)
						this.cell.flags |= CellFormat2.CellFlags.ApplyProtectionFlag;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.ApplyProtectionFlag;
					break;
				case "applyFont":
					if (this.reader.ReadBool() == this.expectedValue)
						this.cell.flags |= CellFormat2.CellFlags.ApplyFontFlag;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.ApplyFontFlag;
					break;
				case "applyNumberFormat":
					if (this.reader.ReadBool() == this.expectedValue)
						this.cell.flags |= CellFormat2.CellFlags.ApplyNumberFormatFlag;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.ApplyNumberFormatFlag;
					break;
				case "quotePrefix":
					if (this.reader.ReadBool())
						this.cell.flags |= CellFormat2.CellFlags.QuotePrefixFlagBit;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.QuotePrefixFlagBit;
					break;
				case "pivotButton":
					if (this.reader.ReadBool())
						this.cell.flags |= CellFormat2.CellFlags.PivotButtonFlag;
					else
						this.cell.flags &= ~CellFormat2.CellFlags.PivotButtonFlag;
					break;
				default:
					this.reader.SkipAttribute();
					break;
			}
		}

		/// <summary>
		/// alignment and protection are handed to this format's readers; extLst and any other child
		/// is skipped.
		/// </summary>
		internal void ReadXfChild()
		{
			string name = this.reader.GetLocalName();
			if (!(name == "alignment"))
			{
				if (!(name == "protection"))
				{
					if (!(name == "extLst"))
					{
						this.reader.SkipElement();
						return;
					}
					this.reader.SkipElement();
					return;
				}
				this.cell.ReadProtection(this.reader);
			}
			else
			{
				this.cell.ReadAlignment(this.reader);
			}
		}
	}

	#endregion

	#region ReplaceCellClosure

	/// <summary>
	/// Visited for each cell reference on every sheet: a reference equal to target is pointed at
	/// replacement, which gains one method_17 per redirected reference.
	/// </summary>
	private sealed class ReplaceCellClosure
	{
		public CellFormat2 replacement;
		public CellFormat2 target;

		internal void ReplaceReference(ref CellFormat2 format)
		{
			if (format != this.target)
				return;
			format = this.replacement;
			this.replacement.method_17();
		}
	}

	#endregion
}

#endregion
