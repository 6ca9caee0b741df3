using System;
using System.Collections.Generic;

internal partial class DrawingTypes
{
	/// <summary>
	/// One picture in the workbook's picture store: its data and kind, shared by the shapes that
	/// show it and counted by them.
	/// </summary>
	internal class CatalogEntry : PooledItem<CatalogEntry, CatalogEntry.CatalogEntryRecord>, IKeyedSet<CatalogEntry>
	{
		/// <summary>
		/// The picture store of a workbook; entries with the same data are one entry, and the
		/// entries read from a file keep their file order for lookup by index.
		/// </summary>
		internal class CatalogEntryRecord : PooledItem<CatalogEntry, CatalogEntryRecord>.LocalPool
		{
			private readonly List<CatalogEntry> fileEntries = new List<CatalogEntry>();

			internal CatalogEntryRecord(Workbook2 workbook)
				: base(workbook, 1)
			{
			}

			internal override CatalogEntry CreateValue()
			{
				return new CatalogEntry(this);
			}

			internal CatalogEntry Add(byte[] data, ViewMode kind)
			{
				CatalogEntry entry = Take();
				entry.data = data;
				entry.kind = kind;
				entry.header = null;
				return Swap(entry);
			}

			/// <summary>
			/// Adds an entry read from a file at the next file position.
			/// </summary>
			internal CatalogEntry AddFromFile(byte[] header, byte[] data, ViewMode kind)
			{
				CatalogEntry entry = Take();
				entry.header = header;
				entry.data = data;
				entry.kind = kind;
				entry = Swap(entry);
				fileEntries.Add(entry);
				return entry;
			}

			/// <summary>
			/// The entry at the 0-based file position.
			/// </summary>
			internal CatalogEntry GetEntry(int index)
			{
				return fileEntries[index];
			}

			/// <summary>
			/// This store's entry for an entry of another workbook.
			/// </summary>
			internal CatalogEntry Import(CatalogEntry entry)
			{
				return Swap(TakeFor(entry));
			}
		}

		private byte[] data;

		private byte[] header;

		private ViewMode kind;

		private bool external;

		internal CatalogEntry(CatalogEntryRecord store)
			: base(store)
		{
		}

		internal override CatalogEntry GetItem()
		{
			return this;
		}

		internal override void Attach(CatalogEntry other)
		{
			data = other.data;
			header = other.header;
			kind = other.kind;
			external = other.external;
			MarkDirty();
		}

		internal override void Reset()
		{
			base.Reset();
			data = null;
			header = null;
			external = false;
		}

		public override int GetHashCode()
		{
			int hash = (int)kind;
			if (data != null)
			{
				hash ^= data.Length;
				int step = Math.Max(1, data.Length / 64);
				for (int i = 0; i < data.Length; i += step)
				{
					hash = hash * 31 + data[i];
				}
			}
			return hash;
		}

		bool IKeyedSet<CatalogEntry>.IsEquivalentTo(CatalogEntry other)
		{
			if (kind != other.kind || external != other.external)
			{
				return false;
			}
			if (data == null || other.data == null)
			{
				return data == other.data;
			}
			if (data.Length != other.data.Length)
			{
				return false;
			}
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] != other.data[i])
				{
					return false;
				}
			}
			return true;
		}

		internal void AddRef()
		{
			method_17();
		}

		internal void Release()
		{
			Drop();
		}

		internal int GetIndex()
		{
			return Index();
		}

		internal byte[] GetData()
		{
			return data;
		}

		/// <summary>
		/// The store record of the picture as read from a file: record header and metafile
		/// header. Null for pictures added from data.
		/// </summary>
		internal byte[] GetHeader()
		{
			return header;
		}

		internal ViewMode GetKind()
		{
			return kind;
		}

		/// <summary>
		/// Whether the picture is linked rather than stored.
		/// </summary>
		internal bool IsExternal()
		{
			return external;
		}

		/// <summary>
		/// The kind of picture data from its leading bytes.
		/// </summary>
		internal static ViewMode DetectKind(byte[] data)
		{
			if (data == null || data.Length < 4)
			{
				return ViewMode.Unknown;
			}
			if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				return ViewMode.Png;
			}
			if (data[0] == 0xFF && data[1] == 0xD8)
			{
				return ViewMode.Jpeg;
			}
			if (data[0] == (byte)'B' && data[1] == (byte)'M')
			{
				return ViewMode.Dib;
			}
			if ((data[0] == (byte)'I' && data[1] == (byte)'I') || (data[0] == (byte)'M' && data[1] == (byte)'M'))
			{
				return ViewMode.Tiff;
			}
			if (data[0] == 1 && data[1] == 0 && data[2] == 0 && data[3] == 0)
			{
				return ViewMode.Emf;
			}
			if ((data[0] == 0xD7 && data[1] == 0xCD && data[2] == 0xC6 && data[3] == 0x9A) || (data[0] == 1 && data[1] == 0 && data[2] == 9 && data[3] == 0))
			{
				return ViewMode.Wmf;
			}
			return ViewMode.Unknown;
		}
	}
}
