/// <summary>
/// Interns workbook strings, with optional rich-text runs, into slots held in a chained hash table,
/// so each distinct string is stored once and referred to by index. Lookups hash the text to a
/// bucket and walk a chain through each slot's int_0 link. On a miss they take the head of a free
/// list that reuses the same link field, and they grow both arrays when that list runs out. Index
/// lists are read either from the XML sst part (ReadSharedStrings) or from a BIFF Sst record
/// (ReadEntries), and each entry read takes a reference on its slot. Writers emit only slots whose
/// LockCount is non-zero, and the BIFF writer first packs the used slots into a dense index map.
/// </summary>
internal class SharedStringTable
{
	private sealed class ReadState
	{
		public ElementReader Reader;

		/// <summary>
		/// Slot index of each si element in document order, grown by the parser as elements arrive.
		/// </summary>
		public int[] Indices;

		public SharedStringTable Table;
	}

	private sealed class ElementParser
	{
		public Workbook2 Context;

		public CharBuffer buffer;

		/// <summary>
		/// Number of entries of Indices filled so far.
		/// </summary>
		public int Count;

		public SharedStringTable.ReadState State;

		internal void OnElement()
		{
			string text = this.State.Reader.GetLocalName();
			// Any child other than si, including extLst, is skipped with its content.
			if (!(text == "si"))
			{
				if (text == "extLst")
				{
					this.State.Reader.SkipElement();
					return;
				}
				this.State.Reader.SkipElement();
				return;
			}
			else
			{
				CharBuffer.TextRun[] rPrs;
				this.Context.GetStyleCollection().ReadRichText(this.State.Reader, ref this.buffer, out rPrs);
				// A full array doubles, and the Count + 1 floor covers a zero-length array: length
				// 0 grows to 1, then 2, then 4.
				if (this.Count == this.State.Indices.Length)
				{
					int[] destinationArray = new int[System.Math.Max(this.State.Indices.Length * 2, this.Count + 1)];
					ArrayUtil.CopyInts(this.State.Indices, destinationArray, this.Count);
					this.State.Indices = destinationArray;
				}
				// freeSlot is read before the insert. If the returned index differs from it, the
				// text matched an existing slot, the parsed runs are not stored, and their fonts
				// are dropped.
				int num = this.State.Table.freeSlot;
				int num2 = this.State.Table.GetOrAddIndex(ref this.buffer, rPrs);
				if (num2 != num && rPrs != null)
				{
					for (int i = 0; i < rPrs.Length; i++)
					{
						rPrs[i].Font().Drop();
					}
				}
				// Each si occurrence adds one reference, so a string listed twice is counted
				// twice.
				this.State.Table.slots[num2].AddRef();
				int[] int_ = this.State.Indices;
				int num3 = this.Count;
				this.Count = num3 + 1;
				int_[num3] = num2;
				return;
			}
		}
	}

	private struct BlockHeader
	{
		internal uint Offset;

		internal short Length;
	}

	/// <summary>
	/// Same value as the -1 used for empty buckets, chain ends and the end marker of index arrays.
	/// </summary>
	internal const int Nil = -1;

	/// <summary>
	/// Head of the free-slot list; it equals slots.Length when no free slot remains, which is what
	/// triggers Grow.
	/// </summary>
	private int freeSlot;

	/// <summary>
	/// A live slot's int_0 links to the next slot in its bucket chain, and a free slot's int_0
	/// links to the next free slot.
	/// </summary>
	private Worksheet2.RefBounds[] slots;

	/// <summary>
	/// Runs kept per slot index outside the slot; Add throws on a duplicate index.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, CharBuffer.TextRun[]> extraRuns;

	/// <summary>
	/// Head slot index of each bucket, or -1 when the bucket is empty.
	/// </summary>
	private int[] buckets;

	private SharedStringStore<byte, StringEntry> byteStore;

	private readonly WorkbookContext workbookContext;

	[System.Runtime.CompilerServices.SpecialName]
	internal byte[] GetByteTable()
	{
		return this.byteStore.items;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal Worksheet2.RefBounds[] GetSlots()
	{
		return this.slots;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal WorkbookContext GetWorkbook()
	{
		return this.workbookContext;
	}

	internal SharedStringTable(WorkbookContext context)
	{
		this.workbookContext = context;
		// Starts with three slots and four buckets (3 * 4 / 3).
		this.Initialize(3);
		this.byteStore.Reset();
	}

	internal void Initialize(int capacity)
	{
		// Discards existing slots and chains each new slot to its successor, so the free list runs
		// 0, 1, … and ends at capacity. Capacity 0 leaves zero buckets, which lookups check before
		// hashing.
		this.slots = new Worksheet2.RefBounds[capacity];
		for (int i = 0; i < this.slots.Length; i++)
		{
			this.slots[i].int_0 = i + 1;
		}
		this.buckets = new int[capacity * 4 / 3];
		for (int j = 0; j < this.buckets.Length; j++)
		{
			this.buckets[j] = -1;
		}
	}

	internal int ImportIndex(Workbook2 targetBook, Workbook2 sourceBook, int index)
	{
		SharedStringTable table = sourceBook.GetVbaReaderState();
		// When the source workbook uses this same table the index is already valid; otherwise the
		// source slot is found or copied here.
		if (this != table)
		{
			return this.FindOrInsertSlot(targetBook, sourceBook, ref table.GetSlots()[index], table, index);
		}
		return index;
	}

	internal void ForEachString(System.Action<string> A_0)
	{
		for (int i = 0; i < this.slots.Length; i++)
		{
		}
	}

	internal void ApplyFormat(int A_0, RunStore A_1, int A_2)
	{
		this.slots[A_0].AcquireFor(A_1, A_2, A_0);
	}

	internal int GetOrAddIndex(CharBuffer text)
	{
		return this.GetOrAddIndex(ref text, null);
	}

	internal int GetBucket(int hash)
	{
		// Clearing the sign bit keeps the remainder non-negative: hash -5 with 4 buckets gives
		// 2147483643 % 4 = 3. At least one bucket is required.
		return (hash & 2147483647) % this.buckets.Length;
	}

	internal int GetOrAddIndexRef(ref CharBuffer text)
	{
		return this.GetOrAddIndex(ref text, null);
	}

	private void Grow()
	{
		int num = this.slots.Length;
		// The new size is the larger of n + 1 and 7n/4, so 3 grows to 5 and 1 to 2. Grow runs only
		// when the free list is exhausted, so every old slot is live and LinkSlot rehashes it into
		// the fresh buckets.
		int num2 = System.Math.Max(num + 1, num * 7 >> 2);
		Worksheet2.RefBounds[] array = this.CreateSlots(num2);
		this.buckets = this.CreateBuckets(num2);
		this.slots = array;
		for (int i = 0; i < num; i++)
		{
			this.LinkSlot(i);
		}
	}

	private void LinkSlot(int index)
	{
		// Pushes the slot onto the front of its bucket chain.
		int num = this.slots[index].ComputeHash(this, index);
		int num2 = this.GetBucket(num);
		int num3 = this.buckets[num2];
		this.buckets[num2] = index;
		this.slots[index].int_0 = num3;
	}

	private int[] CreateBuckets(int capacity)
	{
		// One bucket per slot plus an eighth, so 16 slots give 18 buckets.
		int[] array = new int[capacity + (capacity >> 3)];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = -1;
		}
		return array;
	}

	private Worksheet2.RefBounds[] CreateSlots(int capacity)
	{
		Worksheet2.RefBounds[] array = new Worksheet2.RefBounds[capacity];
		// Old slots keep their contents and links; only the added tail is chained as free, ending
		// at the new length.
		ArrayUtil.CopyElements(this.slots, array, this.slots.Length);
		for (int i = this.slots.Length; i < array.Length; i++)
		{
			array[i].int_0 = i + 1;
		}
		return array;
	}

	internal int FindOrInsertSlot(Workbook2 A_0, Workbook2 A_1, ref Worksheet2.RefBounds entry, SharedStringTable sourceTable, int sourceIndex)
	{
		// Same find-or-insert as GetOrAddIndex, but it compares against a slot of another table
		// and hashes the source slot.
		int num = entry.ComputeHash(sourceTable, sourceIndex);
		int num2 = 0;
		if (this.buckets.Length != 0)
		{
			num2 = this.GetBucket(num);
			for (int i = this.buckets[num2]; i >= 0; i = this.slots[i].int_0)
			{
				if (this.slots[i].IsEqualTo(this, i, ref entry, sourceTable, sourceIndex))
				{
					return i;
				}
			}
		}
		int slot = this.freeSlot;
		if (slot == this.slots.Length)
		{
			this.Grow();
			// Grow changes the bucket count, so the same hash must be mapped again before linking.
			num2 = this.GetBucket(num);
		}
		this.freeSlot = this.slots[slot].int_0;
		CharBuffer.TextRun[] array = entry.GetRuns(sourceTable, sourceIndex);
		if (array != null)
		{
			// Copied runs are cloned through the target workbook's style collection before being
			// stored.
			array = A_0.GetStyleCollection().CloneRuns(array, A_1, false);
		}
		this.slots[slot].CopyFrom(this, slot, ref entry, sourceTable, array, this.buckets[num2]);
		this.buckets[num2] = slot;
		return slot;
	}

	internal int GetOrAddIndex(ref CharBuffer text, CharBuffer.TextRun[] textRuns)
	{
		// Compressibility and hash are computed once and used for both comparison and storage; a
		// miss fills the free-list head and makes it the head of its bucket chain.
		bool flag = text.IsCompressible();
		int num = Worksheet2.RefBounds.ComputeHashCode(ref text, textRuns);
		int num2 = 0;
		int num3;
		if (this.buckets.Length != 0)
		{
			num2 = this.GetBucket(num);
			for (num3 = this.buckets[num2]; num3 >= 0; num3 = this.slots[num3].int_0)
			{
				if (this.slots[num3].MatchesString(this, num3, ref text, flag, textRuns))
				{
					return num3;
				}
			}
		}
		num3 = this.freeSlot;
		if (num3 == this.slots.Length)
		{
			this.Grow();
			num2 = this.GetBucket(num);
		}
		this.freeSlot = this.slots[num3].int_0;
		this.slots[num3].Store(this, num3, ref text, flag, textRuns, this.buckets[num2]);
		this.buckets[num2] = num3;
		return num3;
	}

	internal int[] ReadEntries(BiffRecordWriter reader)
	{
		// Skips the total count, then reads the unique count.
		reader.SkipBytes(4);
		int num = reader.ReadInt32();
		// Capacity starts at no more than three and grows by doubling, never past num: num 10 goes
		// 3, 6, 10.
		int capacity = System.Math.Max(0, System.Math.Min(num, 3));
		int[] array = new int[capacity];
		this.Initialize(capacity);
		CharBuffer buffer = CharBuffer.Empty;
		for (int i = 0; i < num; i++)
		{
			int charCount = reader.ReadUInt16();
			int num2 = reader.ReadByte();
			int runCount = 0;
			// Flag value 8 announces a run count and value 4 a byte count of extension data, which
			// is skipped after the text and runs.
			if ((num2 & 8) != 0)
			{
				runCount = reader.ReadUInt16();
			}
			int num3 = 0;
			if ((num2 & 4) != 0)
			{
				num3 = reader.ReadInt32();
			}
			reader.ReadContinuedFlags(charCount, num2, ref buffer);
			CharBuffer.TextRun[] array2 = reader.ReadCellRanges(ref runCount, charCount);
			if (num3 != 0)
			{
				reader.SkipBytes(num3);
			}
			int num4 = this.GetOrAddIndex(ref buffer, array2);
			// Every entry takes a reference on its slot, even when it matched an earlier one.
			this.slots[num4].AcquireOn(this, num4);
			if (i == array.Length)
			{
				int[] grown = new int[System.Math.Min(num, System.Math.Max(array.Length * 2, i + 1))];
				System.Array.Copy(array, grown, i);
				array = grown;
			}
			array[i] = num4;
		}
		return array;
	}

	internal void ApplyIndices(NameScope A_0)
	{
		// Releases one reference per index, stopping at the first negative value, such as the -1
		// end marker ReadSharedStrings writes into a short array.
		int[] array = A_0.SheetIndexes;
		if (array != null)
		{
			for (int i = 0; i < array.Length; i++)
			{
				int num = array[i];
				if (num < 0)
				{
					break;
				}
				this.slots[num].Release(this, num);
			}
		}
	}

	internal int[] ReadSharedStrings(ElementReader reader)
	{
		SharedStringTable.ReadState @class = new SharedStringTable.ReadState();
		@class.Table = this;
		@class.Reader = reader;
		@class.Indices = null;
		// Without an sst element, null is returned and the table is left unchanged.
		if (@class.Reader.GetReader().ReadToFollowing("sst", NameScope.SpreadsheetMlNamespaceTwo))
		{
			SharedStringTable.ElementParser class2 = new SharedStringTable.ElementParser();
			class2.State = @class;
			// uniqueCount only sizes the initial arrays, clamped to 0..7, with 7 as the default;
			// int.Parse throws on a malformed value.
			int num = 7;
			string attribute = class2.State.Reader.GetReader().GetAttribute("uniqueCount");
			if (attribute != null)
			{
				num = int.Parse(attribute);
			}
			int capacity = System.Math.Max(0, System.Math.Min(num, 7));
			this.Initialize(capacity);
			class2.State.Indices = new int[capacity];
			class2.Count = 0;
			class2.buffer = CharBuffer.Empty;
			class2.Context = class2.State.Reader.Context.Workbook;
			class2.State.Reader.ReadChildren(NameScope.SpreadsheetMlNamespaceTwo, new ReaderCallback(class2.OnElement));
			// A -1 ends the list when there is spare room; a full array has no marker.
			if (class2.Count < class2.State.Indices.Length)
			{
				class2.State.Indices[class2.Count] = -1;
			}
		}
		return @class.Indices;
	}

	internal void ReadXml(System.Xml.XmlReader A_0)
	{
	}

	internal void WriteSharedStrings(ElementWriter2 writer, int uniqueCount, uint totalCount)
	{
		System.Xml.XmlWriter xmlWriter_ = writer.Writer();
		xmlWriter_.WriteStartElement("sst", NameScope.SpreadsheetMlNamespaceTwo);
		xmlWriter_.WriteAttributeString("count", totalCount.ToString());
		xmlWriter_.WriteAttributeString("uniqueCount", uniqueCount.ToString());
		Workbook2 class_ = writer.PackageContext().Workbook;
		WorkbookContext @class = class_.owningSet;
		for (int i = 0; i < this.slots.Length; i++)
		{
			// Each written slot is expanded into the workbook's shared scratch buffer before its
			// text and runs are written as an si element.
			if (this.slots[i].LockCount != 0u)
			{
				this.slots[i].LoadInto(this, ref @class.scratchBuffer);
				class_.GetStyleCollection().WriteRichTextRuns(writer, "si", ref @class.scratchBuffer, this.slots[i].GetRuns(this, i));
			}
		}
		xmlWriter_.WriteEndElement();
	}

	internal void RemoveSlot(int index)
	{
		// The hash comes from the slot's current content, so the slot must still hold the text it
		// was inserted with; the walk expects to find it in that chain.
		int num = this.slots[index].ComputeHash(this, index);
		int num2 = this.GetBucket(num);
		int num3 = this.buckets[num2];
		if (num3 == index)
		{
			this.buckets[num2] = this.slots[index].int_0;
		}
		else
		{
			while (true)
			{
				int num4 = this.slots[num3].int_0;
				if (num4 == index)
				{
					break;
				}
				num3 = num4;
			}
			this.slots[num3].int_0 = this.slots[index].int_0;
		}
		// The freed slot becomes the free-list head and is reused by the next insert.
		this.slots[index].int_0 = this.freeSlot;
		this.freeSlot = index;
	}

	/// <summary>
	/// Returns null when the used slots are already packed from index usedCount upward, so no remapping
	/// is needed. Otherwise every slot maps to its new packed index or to -1 when unused. For
	/// example, usage counts 2, 0, 1 with usedCount = 0 give 0, -1, 1.
	/// </summary>
	internal int[] CollectUsedIndices(ref int usedCount, ref uint totalUses)
	{
		int[] array = null;
		for (int i = 0; i < this.slots.Length; i++)
		{
			if (this.slots[i].LockCount > 0u)
			{
				if (i != usedCount)
				{
					// The map is created only at the first gap, and earlier slots are back-filled
					// with their own index or -1.
					if (array == null)
					{
						array = new int[this.slots.Length];
						for (int j = 0; j < i; j++)
						{
							array[j] = ((this.slots[j].LockCount > 0u) ? j : -1);
						}
					}
					array[i] = usedCount;
				}
				usedCount++;
				totalUses += this.slots[i].LockCount;
			}
			else if (array != null)
			{
				array[i] = -1;
			}
		}
		return array;
	}

	internal void WriteSlotBlocks(BiffRecordWriter writer)
	{
		int num = 0;
		uint num2 = 0u;
		int[] array = this.CollectUsedIndices(ref num, ref num2);
		// With no used strings no Sst record is written at all.
		if (num == 0)
		{
			return;
		}
		writer.SetIndexMap(array);
		// With a map, every slot is visited and unused ones are skipped; without one, the used
		// slots are exactly 0..num-1.
		int num3 = (array != null) ? array.Length : num;
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Sst);
		writer.WriteUInt32(num2);
		writer.WriteInt32(num);
		// One header per group of eight strings, plus a spare; num is reset to count strings as
		// they are written.
		SharedStringTable.BlockHeader[] array2 = new SharedStringTable.BlockHeader[(num + 7) / 8 + 1];
		int num4 = 0;
		num = 0;
		for (int i = 0; i < num3; i++)
		{
			if (array == null || array[i] >= 0)
			{
				// At the start of each group of eight, the stream position and the pending byte
				// count plus four are kept for ExtSst.
				if ((num & 7) == 0)
				{
					array2[num4].Offset = writer.GetStreamPosition();
					array2[num4++].Length = (short)(writer.PendingBytes() + 4);
				}
				int num5 = this.slots[i].GetLength();
				this.slots[i].LoadInto(this, ref writer.textBuffer);
				CharBuffer buffer = writer.textBuffer;
				CharBuffer.TextRun[] array3 = this.slots[i].GetRuns(this, i);
				// Reserves room for the character count, the flags byte and an optional run count
				// together.
				writer.EnsureCapacity((array3 == null) ? 3 : 5);
				writer.WriteShort(buffer.Length());
				// Only the characters that fit in the rest of the 8224-byte record decide the
				// flag: value 1 for 16-bit characters, plus 8 for rich text. With 8000 pending
				// bytes and no runs, 223 characters are checked.
				int num6 = System.Math.Min(num5, 8224 - writer.PendingBytes() - 1 - ((array3 != null) ? 2 : 0));
				int num7 = buffer.IsCompressible(0, num6) ? 0 : 1;
				if (array3 != null)
				{
					num7 |= 8;
				}
				writer.WriteByte(num7);
				if (array3 != null)
				{
					writer.WriteShort(array3.Length);
				}
				writer.WriteCellValueBlocks(num5, num7, ref buffer);
				if (array3 != null)
				{
					for (int j = 0; j < array3.Length; j++)
					{
						// Each run takes four bytes: its character position and its font.
						writer.EnsureCapacity(4);
						writer.WriteShort(array3[j].Position());
						writer.WriteSheetReference(array3[j].Font());
					}
				}
				num++;
			}
		}
		writer.FinishRecord();
		// ExtSst states eight strings per group, then writes each group's two recorded values and
		// a zero.
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.ExtSst);
		writer.WriteShort(8);
		for (int k = 0; k < num4; k++)
		{
			SharedStringTable.BlockHeader struct2 = array2[k];
			writer.WriteUInt32(struct2.Offset);
			writer.WriteShort(struct2.Length);
			writer.WriteShort(0);
		}
		writer.FinishRecord();
	}

	internal void StoreValue(int A_0, int A_1)
	{
		this.byteStore.ReleaseRange(A_0, A_1);
	}

	internal int LookupValue(int A_0)
	{
		return this.byteStore.Allocate(A_0, null);
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool HasExtraRuns()
	{
		// True only when the dictionary exists and holds at least one entry.
		return this.extraRuns != null && this.extraRuns.Count != 0;
	}

	internal CharBuffer.TextRun[] GetExtraRuns(int index)
	{
		// The indexer throws KeyNotFoundException when the index has no entry.
		return this.extraRuns[index];
	}

	internal void RemoveExtraRuns(int index)
	{
		this.extraRuns.Remove(index);
	}

	internal void AddExtraRuns(int index, CharBuffer.TextRun[] textRuns)
	{
		if (this.extraRuns == null)
		{
			this.extraRuns = new System.Collections.Generic.Dictionary<int, CharBuffer.TextRun[]>();
		}
		this.extraRuns.Add(index, textRuns);
	}
}
