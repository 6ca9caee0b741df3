using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

internal partial class DrawingTypes
{
	/// <summary>
	/// Reads and writes the drawing group records of the binary file format: the counts of the
	/// workbook's drawings and shapes, and the picture store with the data of every picture.
	/// </summary>
	internal static class DrawingGroup
	{
		private const int MetafileHeaderSize = 34;

		private const int UncompressedMark = 0xFE;

		#region Reading

		/// <summary>
		/// Reads the drawing group records the current record holds; a container the record
		/// leaves open is read on from the next one.
		/// </summary>
		internal static void Read(DrawingTypes drawings, ChunkStream.ChunkCursor cursor)
		{
			while (true)
			{
				while (cursor.AtScopeEnd)
				{
					cursor.PopScope();
				}
				if (!cursor.HasMore)
				{
					return;
				}
				cursor.ReadHeader();
				switch (cursor.Kind)
				{
					case ChunkStream.ChunkKind.KindF000:
					case ChunkStream.ChunkKind.KindF001:
						cursor.BeginScope();
						break;
					case ChunkStream.ChunkKind.KindF007:
						ReadStoreEntry(drawings, cursor);
						break;
					default:
						if (cursor.HasUnknownSize)
						{
							cursor.BeginScope();
						}
						else
						{
							cursor.SkipBytes(cursor.Available);
						}
						break;
				}
			}
		}

		/// <summary>
		/// One entry of the picture store: the entry's header, its name, then the picture record.
		/// An entry without picture data still takes its place, since shapes refer to entries by
		/// position.
		/// </summary>
		private static void ReadStoreEntry(DrawingTypes drawings, ChunkStream.ChunkCursor cursor)
		{
			ViewMode kind = (ViewMode)cursor.ReadByte();
			cursor.ReadByte();
			cursor.SkipBytes(16);
			cursor.ReadShort();
			int size = cursor.ReadInt();
			cursor.ReadInt();
			cursor.ReadInt();
			cursor.ReadByte();
			int nameLength = cursor.ReadByte();
			cursor.ReadByte();
			cursor.ReadByte();
			cursor.SkipBytes(Math.Min(nameLength, cursor.Available));
			byte[] header = null;
			byte[] data = null;
			if (size >= 8 && cursor.Available >= 8)
			{
				uint recordHeader = cursor.ReadUInt();
				int length = cursor.ReadInt();
				byte[] body = cursor.ReadBytes(Math.Min(length, cursor.Available));
				if (body != null)
				{
					SplitPicture(recordHeader, length, body, out header, out data);
				}
			}
			if (cursor.Available != 0)
			{
				cursor.SkipBytes(cursor.Available);
			}
			drawings.blipStore.AddFromFile(header, data, kind);
		}

		/// <summary>
		/// Splits a picture record into its header (record header, ids and the metafile header or
		/// tag byte) and the picture data; compressed metafile data is inflated.
		/// </summary>
		private static void SplitPicture(uint recordHeader, int length, byte[] body, out byte[] header, out byte[] data)
		{
			int instance = (int)((recordHeader >> 4) & 0xFFF);
			int type = (int)(recordHeader >> 16);
			int offset = (instance & 1) != 0 ? 32 : 16;
			bool metafile = type >= 0xF01A && type <= 0xF01C;
			int dataStart = offset + (metafile ? MetafileHeaderSize : 1);
			if (dataStart > body.Length)
			{
				header = null;
				data = null;
				return;
			}
			header = new byte[8 + dataStart];
			BitConverter.GetBytes(recordHeader).CopyTo(header, 0);
			BitConverter.GetBytes(length).CopyTo(header, 4);
			Array.Copy(body, 0, header, 8, dataStart);
			data = new byte[body.Length - dataStart];
			Array.Copy(body, dataStart, data, 0, data.Length);
			if (metafile && body[offset + 32] == 0)
			{
				data = Inflate(data, BitConverter.ToInt32(body, offset));
			}
		}

		/// <summary>
		/// Inflates data in the zlib format: a two-byte header, then the deflated data.
		/// </summary>
		private static byte[] Inflate(byte[] compressed, int size)
		{
			if (compressed.Length < 2)
			{
				return compressed;
			}
			using (MemoryStream input = new MemoryStream(compressed, 2, compressed.Length - 2))
			using (DeflateStream inflater = new DeflateStream(input, CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream(Math.Max(size, 0)))
			{
				inflater.CopyTo(output);
				return output.ToArray();
			}
		}

		#endregion

		#region Writing

		/// <summary>
		/// Writes the drawing group: the counts of drawings and shape ids, one id cluster per
		/// drawing, and the picture store in the order of the entries' indices, which the
		/// shapes' picture properties refer to.
		/// </summary>
		internal static void Write(DrawingTypes drawings, ChunkStream.ChunkCursor cursor)
		{
			List<int> clusters = new List<int>();
			int shapeCount = 0;
			SpreadsheetGear.IWorkbook book = drawings.workbook;
			for (int i = 0; i < book.Sheets.Count; i++)
			{
				Worksheet2 sheet = book.Sheets[i] as Worksheet2;
				ShapeImpl.ShapeCollection shapes = sheet != null ? sheet.ShapeLayer() : null;
				if (shapes == null || shapes.Count == 0)
				{
					continue;
				}
				int lastId = 0;
				for (int j = 0; j < shapes.Count; j++)
				{
					lastId = Math.Max(lastId, shapes.GetAt(j).MsoID);
				}
				clusters.Add(lastId + 1);
				shapeCount += shapes.Count + 1;
			}
			CatalogEntry.CatalogEntryRecord store = drawings.blipStore;
			store.AssignIndices();
			List<CatalogEntry> entries = new List<CatalogEntry>();
			store.ForEachUnordered(delegate(CatalogEntry entry)
			{
				entries.Add(entry);
			});
			entries.Sort((CatalogEntry left, CatalogEntry right) => left.GetIndex() - right.GetIndex());
			cursor.BeginOffsetScope(ChunkStream.ChunkKind.KindF000, 0);
			cursor.WriteHeader(ChunkStream.ChunkKind.KindF006, 0, 0);
			cursor.WriteInt((clusters.Count << 10) + (clusters.Count != 0 ? clusters[clusters.Count - 1] : 0));
			cursor.WriteInt(clusters.Count + 1);
			cursor.WriteInt(shapeCount);
			cursor.WriteInt(clusters.Count);
			for (int i = 0; i < clusters.Count; i++)
			{
				cursor.WriteInt(i + 1);
				cursor.WriteInt(clusters[i]);
			}
			cursor.AdvanceOffset();
			if (entries.Count != 0)
			{
				cursor.BeginOffsetScope(ChunkStream.ChunkKind.KindF001, entries.Count);
				for (int i = 0; i < entries.Count; i++)
				{
					WriteStoreEntry(entries[i], cursor);
				}
				cursor.PopOffsetScope();
			}
			cursor.PopOffsetScope();
		}

		/// <summary>
		/// One store entry and its picture record; metafile data is written uncompressed.
		/// </summary>
		private static void WriteStoreEntry(CatalogEntry entry, ChunkStream.ChunkCursor cursor)
		{
			byte[] data = entry.GetData() ?? new byte[0];
			ViewMode kind = entry.GetKind();
			byte[] id;
			using (MD5 hash = MD5.Create())
			{
				id = hash.ComputeHash(data);
			}
			int type;
			int instance;
			bool metafile = false;
			switch (kind)
			{
				case ViewMode.Emf:
					type = 0xF01A;
					instance = 0x3D4;
					metafile = true;
					break;
				case ViewMode.Wmf:
					type = 0xF01B;
					instance = 0x216;
					metafile = true;
					break;
				case ViewMode.Pict:
					type = 0xF01C;
					instance = 0x542;
					metafile = true;
					break;
				case ViewMode.Jpeg:
				case ViewMode.CmykJpeg:
					type = 0xF01D;
					instance = 0x46A;
					break;
				case ViewMode.Png:
					type = 0xF01E;
					instance = 0x6E0;
					break;
				case ViewMode.Tiff:
					type = 0xF029;
					instance = 0x6E4;
					break;
				default:
					type = 0xF01F;
					instance = 0x7A8;
					break;
			}
			int bodyLength = 16 + (metafile ? MetafileHeaderSize : 1) + data.Length;
			cursor.WriteHeader(ChunkStream.ChunkKind.KindF007, 2, (int)kind & 0xFFF);
			cursor.WriteByte((int)kind);
			cursor.WriteByte((int)kind);
			cursor.WriteBytes(id);
			cursor.WriteShort(0xFF);
			cursor.WriteInt(8 + bodyLength);
			cursor.WriteInt((int)entry.CurrentCount());
			cursor.WriteInt(0);
			cursor.WriteZeros(4);
			// The picture record sits in the entry's body, so its header is written as plain
			// bytes and the entry's length covers it.
			cursor.WriteUInt((uint)(type << 16 | instance << 4));
			cursor.WriteInt(bodyLength);
			cursor.WriteBytes(id);
			if (metafile)
			{
				byte[] header = entry.GetHeader();
				cursor.WriteInt(data.Length);
				// The bounds and size of a metafile read from a file are kept.
				if (header != null && header.Length >= 8 + 16 + 24)
				{
					byte[] bounds = new byte[24];
					Array.Copy(header, 8 + 16 + 4, bounds, 0, 24);
					cursor.WriteBytes(bounds);
				}
				else
				{
					cursor.WriteZeros(24);
				}
				cursor.WriteInt(data.Length);
				cursor.WriteByte(UncompressedMark);
				cursor.WriteByte(UncompressedMark);
			}
			else
			{
				cursor.WriteByte(0xFF);
			}
			cursor.WriteBytes(data);
			cursor.AdvanceOffset();
		}

		#endregion
	}
}
