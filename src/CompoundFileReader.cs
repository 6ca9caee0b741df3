using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// An OLE2 compound file (the container of .xls workbooks and of encrypted Open XML packages),
/// opened from a stream or created and written to one. The file is a header and a run of sectors
/// chained by the FAT; streams under 4096 bytes live in 64-byte sectors of the mini stream, chained
/// by the MiniFAT; a directory of 128-byte entries names the streams and storages, the children of
/// each storage forming a red-black tree. Entry ids are directory indexes, 0 being the root storage.
/// </summary>
internal class CompoundFileReader
{
	private sealed class Entry
	{
		internal string name;

		internal int type;

		internal int color;

		internal uint left = NoStream;

		internal uint right = NoStream;

		internal uint child = NoStream;

		internal uint start = EndOfChain;

		internal long size;

		internal CompoundStorage storage;

		internal List<int> children;
	}

	private const uint FreeSector = 0xFFFFFFFFu;

	private const uint EndOfChain = 0xFFFFFFFEu;

	private const uint FatSectorMark = 0xFFFFFFFDu;

	private const uint DifatSectorMark = 0xFFFFFFFCu;

	private const uint NoStream = 0xFFFFFFFFu;

	private const int TypeStorage = 1;

	private const int TypeStream = 2;

	private const int TypeRoot = 5;

	private const int Red = 0;

	private const int Black = 1;

	private const int HeaderSize = 512;

	private const int EntrySize = 128;

	private const int HeaderDifatCount = 109;

	private const int MiniStreamCutoff = 4096;

	/// <summary>
	/// Files are written with version 3: 512-byte sectors and 64-byte mini sectors.
	/// </summary>
	private const int WriteSectorSize = 512;

	private const int WriteMiniSectorSize = 64;

	private static readonly byte[] Signature = new byte[] { 208, 207, 17, 224, 161, 177, 26, 225 };

	private Stream stream;

	private bool writing;

	private bool committed;

	private List<CompoundFileReader.Entry> entries;

	private int sectorSize;

	private int miniSectorSize;

	private int miniStreamCutoff;

	private uint[] fat;

	private uint[] miniFat;

	private byte[] miniStream;

	private CompoundFileReader(Stream stream, bool writing)
	{
		this.stream = stream;
		this.writing = writing;
		this.entries = new List<CompoundFileReader.Entry>();
	}

	/// <summary>
	/// True when data starts with the 8-byte compound file signature.
	/// </summary>
	internal static bool IsCompoundFile(byte[] data)
	{
		if (data.Length < Signature.Length)
		{
			return false;
		}
		for (int i = 0; i < Signature.Length; i++)
		{
			if (data[i] != Signature[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reads the header, the FAT, the directory, the MiniFAT and the mini stream. Stream contents
	/// are read when a stream is opened.
	/// </summary>
	internal static CompoundFileReader Open(Stream stream)
	{
		CompoundFileReader file = new CompoundFileReader(stream, false);
		file.Load();
		return file;
	}

	/// <summary>
	/// Starts an empty compound file; it is written to stream by Commit (or Close).
	/// </summary>
	internal static CompoundFileReader Create(Stream stream)
	{
		CompoundFileReader file = new CompoundFileReader(stream, true);
		CompoundFileReader.Entry root = new CompoundFileReader.Entry();
		root.name = "Root Entry";
		root.type = TypeRoot;
		root.children = new List<int>();
		file.entries.Add(root);
		return file;
	}

	internal static void ThrowInvalidFile()
	{
		throw new IOException("The compound file does not hold a workbook.");
	}

	/// <summary>
	/// Opens the stream called name (compared without regard to case) in the storage with entry id
	/// storage, or returns null when there is none.
	/// </summary>
	internal CompoundStorage OpenStream(string name, int storage)
	{
		int id = this.FindChild(storage, name);
		if (id < 0 || this.entries[id].type != TypeStream)
		{
			return null;
		}
		CompoundFileReader.Entry entry = this.entries[id];
		if (entry.storage == null)
		{
			int length = (int)entry.size;
			byte[] data;
			if (entry.size < this.miniStreamCutoff)
			{
				data = this.ReadChain(this.miniFat, entry.start, length, this.miniSectorSize, true);
			}
			else
			{
				data = this.ReadChain(this.fat, entry.start, length, this.sectorSize, false);
			}
			entry.storage = new CompoundStorage(data, length, false);
		}
		entry.storage.Position = 0L;
		return entry.storage;
	}

	/// <summary>
	/// Adds a stream called name to the storage with entry id storage and returns it for writing.
	/// </summary>
	internal CompoundStorage CreateStream(string name, int storage)
	{
		CompoundFileReader.Entry entry = this.AddEntry(name, TypeStream, storage);
		entry.storage = new CompoundStorage(new byte[4096], 0, true);
		return entry.storage;
	}

	/// <summary>
	/// Adds a storage called name to the root storage.
	/// </summary>
	internal CompoundStorage CreateStorage(string name)
	{
		return this.CreateStorage(name, 0);
	}

	/// <summary>
	/// Adds a storage called name to the storage with entry id storage; streams and storages are
	/// added to the new one through the CompoundStorage returned.
	/// </summary>
	internal CompoundStorage CreateStorage(string name, int storage)
	{
		int id = this.entries.Count;
		CompoundFileReader.Entry entry = this.AddEntry(name, TypeStorage, storage);
		entry.children = new List<int>();
		entry.storage = new CompoundStorage(new byte[0], 0, false);
		entry.storage.SetEntry(this, id);
		return entry.storage;
	}

	/// <summary>
	/// The entry id of the storage called name (compared without regard to case) in the storage
	/// with entry id storage, or -1 when there is none.
	/// </summary>
	internal int FindStorage(string name, int storage)
	{
		int id = this.FindChild(storage, name);
		if (id < 0 || this.entries[id].type != TypeStorage)
		{
			return -1;
		}
		return id;
	}

	/// <summary>
	/// The entry ids of the children of the storage with entry id storage, read from its sibling
	/// tree.
	/// </summary>
	internal List<int> GetChildren(int storage)
	{
		List<int> children = new List<int>();
		Stack<uint> pending = new Stack<uint>();
		pending.Push(this.entries[storage].child);
		while (pending.Count != 0)
		{
			uint id = pending.Pop();
			if (id >= (uint)this.entries.Count)
			{
				continue;
			}
			if (children.Count > this.entries.Count)
			{
				CompoundFileReader.ThrowCorrupt();
			}
			children.Add((int)id);
			CompoundFileReader.Entry entry = this.entries[(int)id];
			pending.Push(entry.left);
			pending.Push(entry.right);
		}
		return children;
	}

	internal string GetEntryName(int id)
	{
		return this.entries[id].name;
	}

	internal bool IsStorage(int id)
	{
		return this.entries[id].type == TypeStorage;
	}

	/// <summary>
	/// A file being written is committed first if it has not been; a file being read lets go of
	/// what it read. The underlying stream stays open.
	/// </summary>
	internal void Close()
	{
		if (this.writing && !this.committed)
		{
			this.Commit();
		}
		this.fat = null;
		this.miniFat = null;
		this.miniStream = null;
		this.entries = null;
		this.stream = null;
	}

	private CompoundFileReader.Entry AddEntry(string name, int type, int storage)
	{
		CompoundFileReader.Entry entry = new CompoundFileReader.Entry();
		entry.name = name;
		entry.type = type;
		this.entries[storage].children.Add(this.entries.Count);
		this.entries.Add(entry);
		return entry;
	}

	private int FindChild(int storage, string name)
	{
		// The sibling tree is walked in full rather than searched by its order, so a tree that is
		// not sorted the way the format asks is still read. The visit count stops a looping tree.
		Stack<uint> pending = new Stack<uint>();
		pending.Push(this.entries[storage].child);
		int visits = 0;
		while (pending.Count != 0)
		{
			uint id = pending.Pop();
			if (id >= (uint)this.entries.Count)
			{
				continue;
			}
			if (++visits > this.entries.Count)
			{
				CompoundFileReader.ThrowCorrupt();
			}
			CompoundFileReader.Entry entry = this.entries[(int)id];
			if (string.Compare(entry.name, name, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return (int)id;
			}
			pending.Push(entry.left);
			pending.Push(entry.right);
		}
		return -1;
	}

	private void Load()
	{
		byte[] header = this.ReadAt(0L, HeaderSize);
		if (!CompoundFileReader.IsCompoundFile(header))
		{
			CompoundFileReader.ThrowCorrupt();
		}
		int sectorShift = ArrayUtil.ReadUInt16(header, 30);
		int miniSectorShift = ArrayUtil.ReadUInt16(header, 32);
		if ((sectorShift != 9 && sectorShift != 12) || miniSectorShift != 6)
		{
			CompoundFileReader.ThrowCorrupt();
		}
		this.sectorSize = 1 << sectorShift;
		this.miniSectorSize = 1 << miniSectorShift;
		int fatCount = (int)ArrayUtil.ReadUInt32(header, 44);
		uint firstDirectory = ArrayUtil.ReadUInt32(header, 48);
		this.miniStreamCutoff = (int)ArrayUtil.ReadUInt32(header, 56);
		uint firstMiniFat = ArrayUtil.ReadUInt32(header, 60);
		uint firstDifat = ArrayUtil.ReadUInt32(header, 68);
		int perSector = this.sectorSize / 4;
		long sectorLimit = (this.stream.Length + this.sectorSize - 1) / this.sectorSize;
		if (fatCount < 0 || fatCount > sectorLimit)
		{
			CompoundFileReader.ThrowCorrupt();
		}
		// The header lists the first 109 FAT sectors; the DIFAT sectors list the rest, the last
		// slot of each pointing to the next DIFAT sector.
		List<uint> fatSectors = new List<uint>(fatCount);
		for (int i = 0; i < HeaderDifatCount && fatSectors.Count < fatCount; i++)
		{
			fatSectors.Add(ArrayUtil.ReadUInt32(header, 76 + i * 4));
		}
		uint difat = firstDifat;
		int difatVisits = 0;
		while (fatSectors.Count < fatCount)
		{
			if (difat >= sectorLimit || ++difatVisits > sectorLimit)
			{
				CompoundFileReader.ThrowCorrupt();
			}
			byte[] sector = this.ReadSector(difat);
			for (int i = 0; i < perSector - 1 && fatSectors.Count < fatCount; i++)
			{
				fatSectors.Add(ArrayUtil.ReadUInt32(sector, i * 4));
			}
			difat = ArrayUtil.ReadUInt32(sector, (perSector - 1) * 4);
		}
		this.fat = new uint[fatCount * perSector];
		for (int i = 0; i < fatCount; i++)
		{
			if (fatSectors[i] >= sectorLimit)
			{
				CompoundFileReader.ThrowCorrupt();
			}
			byte[] sector = this.ReadSector(fatSectors[i]);
			for (int j = 0; j < perSector; j++)
			{
				this.fat[i * perSector + j] = ArrayUtil.ReadUInt32(sector, j * 4);
			}
		}
		byte[] directory = this.ReadChain(this.fat, firstDirectory, -1, this.sectorSize, false);
		for (int offset = 0; offset + EntrySize <= directory.Length; offset += EntrySize)
		{
			this.entries.Add(CompoundFileReader.ReadEntry(directory, offset, sectorShift == 9));
		}
		if (this.entries.Count == 0 || this.entries[0].type != TypeRoot)
		{
			CompoundFileReader.ThrowCorrupt();
		}
		byte[] miniFatBytes = this.ReadChain(this.fat, firstMiniFat, -1, this.sectorSize, false);
		this.miniFat = new uint[miniFatBytes.Length / 4];
		for (int i = 0; i < this.miniFat.Length; i++)
		{
			this.miniFat[i] = ArrayUtil.ReadUInt32(miniFatBytes, i * 4);
		}
		CompoundFileReader.Entry root = this.entries[0];
		this.miniStream = this.ReadChain(this.fat, root.start, (int)root.size, this.sectorSize, false);
	}

	/// <summary>
	/// Follows a chain from start and joins its sectors. A length of -1 reads the whole chain; a
	/// known length stops there and requires the chain to be long enough.
	/// </summary>
	private byte[] ReadChain(uint[] table, uint start, int length, int unitSize, bool mini)
	{
		if (length == 0)
		{
			return new byte[0];
		}
		MemoryStream result = new MemoryStream(length > 0 ? length : unitSize);
		uint sector = start;
		int visits = 0;
		while (sector != EndOfChain && (length < 0 || result.Length < length))
		{
			if (sector >= (uint)table.Length || ++visits > table.Length)
			{
				CompoundFileReader.ThrowCorrupt();
			}
			if (mini)
			{
				int offset = (int)sector * unitSize;
				if (offset + unitSize > this.miniStream.Length)
				{
					CompoundFileReader.ThrowCorrupt();
				}
				result.Write(this.miniStream, offset, unitSize);
			}
			else
			{
				byte[] data = this.ReadSector(sector);
				result.Write(data, 0, data.Length);
			}
			sector = table[(int)sector];
		}
		if (length > 0)
		{
			if (result.Length < length)
			{
				CompoundFileReader.ThrowCorrupt();
			}
			result.SetLength(length);
		}
		return result.ToArray();
	}

	private byte[] ReadSector(uint sector)
	{
		return this.ReadAt((sector + 1L) * this.sectorSize, this.sectorSize);
	}

	private byte[] ReadAt(long offset, int count)
	{
		byte[] buffer = new byte[count];
		this.stream.Position = offset;
		int done = 0;
		while (done < count)
		{
			int read = this.stream.Read(buffer, done, count - done);
			if (read <= 0)
			{
				CompoundFileReader.ThrowCorrupt();
			}
			done += read;
		}
		return buffer;
	}

	private static CompoundFileReader.Entry ReadEntry(byte[] data, int offset, bool version3)
	{
		CompoundFileReader.Entry entry = new CompoundFileReader.Entry();
		int nameLength = ArrayUtil.ReadUInt16(data, offset + 64);
		int chars = Math.Max(0, Math.Min(nameLength, 64) / 2 - 1);
		entry.name = Encoding.Unicode.GetString(data, offset, chars * 2);
		entry.type = data[offset + 66];
		entry.color = data[offset + 67];
		entry.left = ArrayUtil.ReadUInt32(data, offset + 68);
		entry.right = ArrayUtil.ReadUInt32(data, offset + 72);
		entry.child = ArrayUtil.ReadUInt32(data, offset + 76);
		entry.start = ArrayUtil.ReadUInt32(data, offset + 116);
		// Version 3 files keep only the low 32 bits of the size meaningful.
		entry.size = ArrayUtil.ReadUInt32(data, offset + 120);
		if (!version3)
		{
			entry.size |= (long)ArrayUtil.ReadUInt32(data, offset + 124) << 32;
		}
		if (entry.size > int.MaxValue)
		{
			CompoundFileReader.ThrowCorrupt();
		}
		return entry;
	}

	/// <summary>
	/// Writes the file: header, FAT sectors, DIFAT sectors, MiniFAT, directory, mini stream and
	/// then each large stream, all in 512-byte sectors.
	/// </summary>
	internal void Commit()
	{
		this.committed = true;
		int entryCount = this.entries.Count;
		for (int i = 0; i < entryCount; i++)
		{
			CompoundFileReader.Entry entry = this.entries[i];
			if (entry.children != null)
			{
				entry.child = this.BuildTree(entry.children);
			}
		}
		// Small streams go to the mini stream, each starting on a 64-byte boundary.
		List<uint> miniChain = new List<uint>();
		MemoryStream mini = new MemoryStream();
		List<int> largeStreams = new List<int>();
		for (int i = 1; i < entryCount; i++)
		{
			CompoundFileReader.Entry entry = this.entries[i];
			if (entry.type != TypeStream)
			{
				continue;
			}
			int count;
			byte[] data = entry.storage.GetData(out count);
			entry.size = count;
			if (count == 0)
			{
				entry.start = EndOfChain;
			}
			else if (count < MiniStreamCutoff)
			{
				int first = miniChain.Count;
				int sectors = (count + WriteMiniSectorSize - 1) / WriteMiniSectorSize;
				for (int s = 0; s < sectors; s++)
				{
					miniChain.Add(s == sectors - 1 ? EndOfChain : (uint)(first + s + 1));
				}
				entry.start = (uint)first;
				mini.Write(data, 0, count);
				mini.Write(new byte[sectors * WriteMiniSectorSize - count], 0, sectors * WriteMiniSectorSize - count);
			}
			else
			{
				largeStreams.Add(i);
			}
		}
		int perSector = WriteSectorSize / 4;
		int miniFatSectors = (miniChain.Count + perSector - 1) / perSector;
		int directorySectors = (entryCount * EntrySize + WriteSectorSize - 1) / WriteSectorSize;
		int miniStreamSectors = (int)((mini.Length + WriteSectorSize - 1) / WriteSectorSize);
		int dataSectors = miniFatSectors + directorySectors + miniStreamSectors;
		for (int i = 0; i < largeStreams.Count; i++)
		{
			dataSectors += (int)((this.entries[largeStreams[i]].size + WriteSectorSize - 1) / WriteSectorSize);
		}
		// The FAT must also cover its own sectors and the DIFAT sectors, so their counts are found
		// together.
		int fatSectors = 0;
		int difatSectors = 0;
		while (true)
		{
			int neededFat = (dataSectors + fatSectors + difatSectors + perSector - 1) / perSector;
			int neededDifat = neededFat > HeaderDifatCount ? (neededFat - HeaderDifatCount + perSector - 2) / (perSector - 1) : 0;
			if (neededFat == fatSectors && neededDifat == difatSectors)
			{
				break;
			}
			fatSectors = neededFat;
			difatSectors = neededDifat;
		}
		uint[] table = new uint[fatSectors * perSector];
		for (int i = 0; i < table.Length; i++)
		{
			table[i] = FreeSector;
		}
		uint next = 0u;
		for (int i = 0; i < fatSectors; i++)
		{
			table[next++] = FatSectorMark;
		}
		uint firstDifat = difatSectors != 0 ? next : EndOfChain;
		for (int i = 0; i < difatSectors; i++)
		{
			table[next++] = DifatSectorMark;
		}
		uint firstMiniFat = CompoundFileReader.AllocateChain(table, ref next, miniFatSectors);
		uint firstDirectory = CompoundFileReader.AllocateChain(table, ref next, directorySectors);
		this.entries[0].start = CompoundFileReader.AllocateChain(table, ref next, miniStreamSectors);
		this.entries[0].size = mini.Length;
		for (int i = 0; i < largeStreams.Count; i++)
		{
			CompoundFileReader.Entry entry = this.entries[largeStreams[i]];
			entry.start = CompoundFileReader.AllocateChain(table, ref next, (int)((entry.size + WriteSectorSize - 1) / WriteSectorSize));
		}
		byte[] header = new byte[HeaderSize];
		Array.Copy(Signature, header, Signature.Length);
		ArrayUtil.WriteUInt16(header, 24, 62);
		ArrayUtil.WriteUInt16(header, 26, 3);
		ArrayUtil.WriteUInt16(header, 28, 65534);
		ArrayUtil.WriteUInt16(header, 30, 9);
		ArrayUtil.WriteUInt16(header, 32, 6);
		ArrayUtil.WriteUInt32(header, 44, (uint)fatSectors);
		ArrayUtil.WriteUInt32(header, 48, firstDirectory);
		ArrayUtil.WriteUInt32(header, 56, MiniStreamCutoff);
		ArrayUtil.WriteUInt32(header, 60, firstMiniFat);
		ArrayUtil.WriteUInt32(header, 64, (uint)miniFatSectors);
		ArrayUtil.WriteUInt32(header, 68, firstDifat);
		ArrayUtil.WriteUInt32(header, 72, (uint)difatSectors);
		for (int i = 0; i < HeaderDifatCount; i++)
		{
			ArrayUtil.WriteUInt32(header, 76 + i * 4, i < fatSectors ? (uint)i : FreeSector);
		}
		this.stream.Write(header, 0, header.Length);
		this.WriteTable(table, table.Length);
		for (int d = 0; d < difatSectors; d++)
		{
			byte[] sector = new byte[WriteSectorSize];
			for (int i = 0; i < perSector - 1; i++)
			{
				int fatIndex = HeaderDifatCount + d * (perSector - 1) + i;
				ArrayUtil.WriteUInt32(sector, i * 4, fatIndex < fatSectors ? (uint)fatIndex : FreeSector);
			}
			ArrayUtil.WriteUInt32(sector, (perSector - 1) * 4, d == difatSectors - 1 ? EndOfChain : (uint)(fatSectors + d + 1));
			this.stream.Write(sector, 0, sector.Length);
		}
		uint[] miniTable = miniChain.ToArray();
		this.WriteTable(miniTable, miniFatSectors * perSector);
		byte[] directory = new byte[directorySectors * WriteSectorSize];
		for (int i = 0; i < directory.Length / EntrySize; i++)
		{
			if (i < entryCount)
			{
				CompoundFileReader.WriteEntry(directory, i * EntrySize, this.entries[i]);
			}
			else
			{
				ArrayUtil.WriteUInt32(directory, i * EntrySize + 68, NoStream);
				ArrayUtil.WriteUInt32(directory, i * EntrySize + 72, NoStream);
				ArrayUtil.WriteUInt32(directory, i * EntrySize + 76, NoStream);
			}
		}
		this.stream.Write(directory, 0, directory.Length);
		this.WritePadded(mini.GetBuffer(), (int)mini.Length);
		for (int i = 0; i < largeStreams.Count; i++)
		{
			int count;
			byte[] data = this.entries[largeStreams[i]].storage.GetData(out count);
			this.WritePadded(data, count);
		}
		this.stream.Flush();
	}

	/// <summary>
	/// Gives count sectors from next a chain in the table, returning its first sector.
	/// </summary>
	private static uint AllocateChain(uint[] table, ref uint next, int count)
	{
		if (count == 0)
		{
			return EndOfChain;
		}
		uint first = next;
		for (int i = 0; i < count; i++)
		{
			table[next] = i == count - 1 ? EndOfChain : next + 1u;
			next++;
		}
		return first;
	}

	/// <summary>
	/// Writes the first count slots of table as whole sectors, unused slots marked free.
	/// </summary>
	private void WriteTable(uint[] table, int count)
	{
		byte[] bytes = new byte[count * 4];
		for (int i = 0; i < count; i++)
		{
			ArrayUtil.WriteUInt32(bytes, i * 4, i < table.Length ? table[i] : FreeSector);
		}
		this.stream.Write(bytes, 0, bytes.Length);
	}

	private void WritePadded(byte[] data, int count)
	{
		this.stream.Write(data, 0, count);
		int padding = (WriteSectorSize - count % WriteSectorSize) % WriteSectorSize;
		if (padding != 0)
		{
			this.stream.Write(new byte[padding], 0, padding);
		}
	}

	/// <summary>
	/// Sorts the children the way the format orders names (shorter first, then by upper case) and
	/// links them as a balanced binary tree. Every level is full except perhaps the deepest, so
	/// colouring the nodes of an incomplete deepest level red and all others black gives a valid
	/// red-black tree. Returns the id of the tree's root.
	/// </summary>
	private uint BuildTree(List<int> children)
	{
		if (children.Count == 0)
		{
			return NoStream;
		}
		List<int> sorted = new List<int>(children);
		sorted.Sort(delegate (int a, int b)
		{
			return CompoundFileReader.CompareNames(this.entries[a].name, this.entries[b].name);
		});
		int depth = 0;
		while ((1 << (depth + 1)) - 1 < sorted.Count)
		{
			depth++;
		}
		bool deepestFull = sorted.Count == (1 << (depth + 1)) - 1;
		return this.LinkTree(sorted, 0, sorted.Count - 1, 0, depth, deepestFull);
	}

	private uint LinkTree(List<int> sorted, int low, int high, int level, int depth, bool deepestFull)
	{
		if (low > high)
		{
			return NoStream;
		}
		int middle = (low + high + 1) / 2;
		CompoundFileReader.Entry entry = this.entries[sorted[middle]];
		entry.left = this.LinkTree(sorted, low, middle - 1, level + 1, depth, deepestFull);
		entry.right = this.LinkTree(sorted, middle + 1, high, level + 1, depth, deepestFull);
		entry.color = (level == depth && !deepestFull) ? Red : Black;
		return (uint)sorted[middle];
	}

	private static int CompareNames(string first, string second)
	{
		if (first.Length != second.Length)
		{
			return first.Length - second.Length;
		}
		return string.CompareOrdinal(first.ToUpperInvariant(), second.ToUpperInvariant());
	}

	private static void WriteEntry(byte[] data, int offset, CompoundFileReader.Entry entry)
	{
		string name = entry.name.Length > 31 ? entry.name.Substring(0, 31) : entry.name;
		Encoding.Unicode.GetBytes(name, 0, name.Length, data, offset);
		ArrayUtil.WriteUInt16(data, offset + 64, (ushort)((name.Length + 1) * 2));
		data[offset + 66] = (byte)entry.type;
		data[offset + 67] = (byte)(entry.type == TypeRoot ? Black : entry.color);
		ArrayUtil.WriteUInt32(data, offset + 68, entry.left);
		ArrayUtil.WriteUInt32(data, offset + 72, entry.right);
		ArrayUtil.WriteUInt32(data, offset + 76, entry.child);
		ArrayUtil.WriteUInt32(data, offset + 116, entry.type == TypeStorage ? 0u : entry.start);
		ArrayUtil.WriteUInt32(data, offset + 120, (uint)entry.size);
	}

	private static void ThrowCorrupt()
	{
		throw new IOException("Invalid or damaged compound file.");
	}
}
