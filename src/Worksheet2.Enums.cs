using System;

internal partial class Worksheet2 : WorksheetBase, IKeyedSet<Worksheet2>, SpreadsheetGear.IPrintable, SpreadsheetGear.IWorksheet, SpreadsheetGear.ISheet, SpreadsheetGear.Advanced.Cells.IValues, ITabStyle, SpreadsheetGear.ITab
{
	private sealed partial class ColumnAttributeParser
	{
		internal void ReadAttribute()
		{
			string text = this.Context.Reader.GetLocalName();
			switch (text)
			{
				case "outlineLevel":
					// The level is ORed into the low three bits covered by OutlineLevelMask. A
					// value above 7 would spill into Hidden and the higher flags.
					this.Flags = (Worksheet2.ColumnFlags)((ushort)this.Flags | (ushort)this.Context.Reader.ReadInt(0, 7));
					this.Context.Worksheet.OutlinePrefs.MarkColumnsDirty();
					return;
				case "bestFit":
					if (!this.Context.Reader.ReadBool())
					{
						return;
					}
					// Flags are only ever set here, so a false value leaves any earlier bit
					// unchanged.
					this.Flags |= Worksheet2.ColumnFlags.BestFit;
					return;
				case "style":
					this.Style = this.Context.Reader.ReadInt();
					return;
				case "customWidth":
					if (!this.Context.Reader.ReadBool())
					{
						return;
					}
					this.Flags |= Worksheet2.ColumnFlags.CustomWidth;
					return;
				case "width":
					// Width is stored in 1/256ths of a character, so width="8.43" gives 2158.08,
					// which rounds to 2158.
					this.Width = (int)Math.Round(this.Context.Reader.ReadDouble() * 256.0);
					return;
				case "collapsed":
					if (!this.Context.Reader.ReadBool())
					{
						return;
					}
					this.Flags |= Worksheet2.ColumnFlags.Collapsed;
					return;
				case "phonetic":
					if (!this.Context.Reader.ReadBool())
					{
						return;
					}
					this.Flags |= Worksheet2.ColumnFlags.Phonetic;
					return;
				case "hidden":
					if (!this.Context.Reader.ReadBool())
					{
						return;
					}
					this.Flags |= Worksheet2.ColumnFlags.Hidden;
					return;
				case "max":
					this.MaxColumn = this.Context.Reader.ReadInt() - 1;
					return;
				case "min":
					// The XML column numbers are 1-based and are stored zero-based, so min="1"
					// becomes 0.
					this.MinColumn = this.Context.Reader.ReadInt() - 1;
					return;
				default:
					this.Context.Reader.SkipAttribute();
					return;
			}
		}
	}

	private sealed class MergeCellReader
	{
		public ElementReader Reader;

		public Worksheet2 Owner;

		public MergeCellReader()
		{
		}

		internal void ReadMergeCell()
		{
			if (this.Reader.GetLocalName() == "mergeCell")
			{
				// Grow the array before writing so that index mergedAreaCount is in range.
				if (this.Owner.mergedAreaCount == this.Owner.struct96_0.Length)
				{
					this.Owner.GrowMergeArray();
				}
				this.Reader.GetReader().MoveToAttribute("ref");
				this.Reader.ReadCellRef(out this.Owner.struct96_0[this.Owner.mergedAreaCount]);
				// Return to the element so that reading continues from the mergeCell node rather
				// than from its ref attribute.
				this.Reader.GetReader().MoveToElement();
				// The count only goes up after the ref has been read into its slot.
				this.Owner.mergedAreaCount++;
				this.Reader.SkipElement();
				return;
			}
			this.Reader.SkipElement();
		}
	}

	internal enum ChangeFlags
	{
		Standard = 1,
		Alternate
	}

	[Flags]
	internal enum PasteFlags
	{
		Feature0 = 1,
		Feature1 = 2,
		Feature2 = 4,
		Feature3 = 8,
		Feature4 = 16,
		Feature5 = 32,
		Feature6 = 64,
		Feature7 = 128,
		Feature8 = 256,
		Feature9 = 512,
		Feature10 = 1024,
		Feature11 = 2048,
		Feature12 = 4096
	}

	/// <summary>
	/// The t attribute of an OOXML f element.
	/// </summary>
	private enum CellFormulaKind
	{
		Normal,
		Shared,
		Array,
		DataTable
	}

	/// <summary>
	/// The attributes of an OOXML f element.
	/// </summary>
	[Flags]
	private enum CellFlags
	{
		None = 0,
		Formula = 1,
		AlwaysCalculateArray = 2,
		TwoDimensional = 4,
		DataTableRow = 8,
		DeleteFirstInput = 16,
		DeleteSecondInput = 32,
		CalculateCell = 64,
		SharedIndex = 128
	}

	/// <summary>
	/// The t attribute of an OOXML c element. Zero stands for an n cell whose value is zero or
	/// below the smallest normal double.
	/// </summary>
	private enum CellValueKind
	{
		Number,
		Zero,
		Boolean,
		Error,
		InlineString,
		SharedString,
		FormulaString
	}

	/// <summary>
	/// Work left for FlushPendingChanges: the validation drop-down shape and the AutoFilter state.
	/// </summary>
	[Flags]
	private enum SheetStateFlags
	{
		ValidationShapePending = 1,
		AutoFilterPending = 2
	}

	internal enum FilterKind
	{
		NoBorder,
		Thin,
		Medium,
		Thick,
		Double,
		Dotted
	}

	/// <summary>
	/// Per-column state while cells are written. SharedRow holds the anchor row of the open shared
	/// formula for BIFF and its si index for OOXML.
	/// </summary>
	private struct RowState
	{
		internal int SharedRow;

		internal int SharedLastRow;

		internal int Position;

		internal short SharedColumn;
	}

	[Flags]
	internal enum ColumnFlags : ushort
	{
		/// <summary>
		/// Bits 0 to 2 hold the outline level (0 to 7), and the flags start at bit 3.
		/// </summary>
		OutlineLevelMask = 7,
		Hidden = 8,
		Collapsed = 16,
		CustomWidth = 32,
		BestFit = 64,
		Phonetic = 128,
		AllColumnFlags = 255
	}

	[Flags]
	internal enum RowFlags : ushort
	{
		/// <summary>
		/// Bits 0 to 2 hold the outline level (0 to 7), and the flags start at bit 3.
		/// </summary>
		OutlineLevelMask = 7,
		Hidden = 8,
		Collapsed = 16,
		CustomHeight = 32,
		ThickTop = 64,
		ThickBottom = 128,
		/// <summary>
		/// Set on rows whose height was fitted to their content.
		/// </summary>
		AutoFitted = 256
	}
}
