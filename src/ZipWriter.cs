/*
 * Writes a zip archive to a stream in order. AddEntry creates each entry with the writer's
 * creation time as its timestamp, and Finish appends the central directory and end record once all
 * entries are written. Finish runs at most once, whether it is called directly or through Dispose.
 */
using System;
using System.IO;

internal class ZipWriter : ZipContainer
{
	private Stream stream;

	private ZipContainer.ZipEntry currentEntry;

	private DateTime timestamp;

	private bool finished;

	internal ZipWriter(Stream stream)
	{
		this.stream = stream;
		this.timestamp = DateTime.Now;
	}

	/// <summary>
	/// The central directory later lists entries in the order they are added here.
	/// </summary>
	internal ZipContainer.ZipEntry AddEntry(string name)
	{
		ZipContainer.ZipEntry entry = ZipContainer.ZipEntry.CreateForWriting(this, this.stream, name);
		entry.SetTimestamp(this.timestamp);
		this.entries.Add(entry);
		this.currentEntry = entry;
		return entry;
	}

	internal void Finish()
	{
		if (this.finished)
		{
			return;
		}
		this.finished = true;
		this.WriteCentralDirectory();
	}

	/// <summary>
	/// start is the offset of the first central directory record and end the offset just past the
	/// last one; both feed the end record.
	/// </summary>
	private void WriteCentralDirectory()
	{
		long start = this.stream.Position;
		int i = 0;
		while (i < this.entries.Count)
		{
			this.entries[i].WriteCentralDirectoryEntry(this.stream);
			i++;
		}
		long end = this.stream.Position;
		this.WriteEndOfCentralDirectory(start, end);
	}

	private void WriteZip64EndOfCentralDirectory(long start, long end)
	{
		byte[] buffer = new byte[76];
		ArrayUtil.WriteInt64(buffer, 0, 101075792L);
		ArrayUtil.WriteInt64(buffer, 4, 44L);
		ArrayUtil.WriteInt16(buffer, 12, 45);
		ArrayUtil.WriteInt16(buffer, 14, 45);
		ArrayUtil.WriteInt64(buffer, 24, this.entries.Count);
		ArrayUtil.WriteInt64(buffer, 32, this.entries.Count);
		ArrayUtil.WriteInt64(buffer, 40, end - start);
		ArrayUtil.WriteInt64(buffer, 48, start);
		ArrayUtil.WriteInt64(buffer, 56, 117853008L);
		ArrayUtil.WriteInt32(buffer, 60, 0);
		ArrayUtil.WriteInt64(buffer, 64, end);
		ArrayUtil.WriteInt32(buffer, 72, 1);
		this.stream.Write(buffer, 0, buffer.Length);
	}

	/// <summary>
	/// A zip64 end record is written first when the directory starts at or beyond 4294967295 or
	/// ZipEntry.ForceZip64 is set, and the classic record then stores uint.MaxValue as its offset.
	/// Entry counts keep only their low 16 bits, so 3 entries store 3, 0 twice; the size keeps 32
	/// bits.
	/// </summary>
	private void WriteEndOfCentralDirectory(long start, long end)
	{
		if (start >= 4294967295L || ZipEntry.ForceZip64)
		{
			this.WriteZip64EndOfCentralDirectory(start, end);
		}
		byte[] buffer = new byte[22];
		int offset = 0;
		buffer[offset++] = 80;
		buffer[offset++] = 75;
		buffer[offset++] = 5;
		buffer[offset++] = 6;
		buffer[offset++] = 0;
		buffer[offset++] = 0;
		buffer[offset++] = 0;
		buffer[offset++] = 0;
		buffer[offset++] = (byte)(this.entries.Count & 255);
		buffer[offset++] = (byte)((this.entries.Count & 65280) >> 8);
		buffer[offset++] = (byte)(this.entries.Count & 255);
		buffer[offset++] = (byte)((this.entries.Count & 65280) >> 8);
		uint size = (uint)(end - start);
		buffer[offset++] = (byte)(size & 255u);
		buffer[offset++] = (byte)((size & 65280u) >> 8);
		buffer[offset++] = (byte)((size & 16711680u) >> 16);
		buffer[offset++] = (byte)((size & 4278190080u) >> 24);
		uint directoryOffset = (start >= 4294967295L || ZipEntry.ForceZip64) ? uint.MaxValue : (uint)start;
		buffer[offset++] = (byte)(directoryOffset & 255u);
		buffer[offset++] = (byte)((directoryOffset & 65280u) >> 8);
		buffer[offset++] = (byte)((directoryOffset & 16711680u) >> 16);
		buffer[offset++] = (byte)((directoryOffset & 4278190080u) >> 24);
		buffer[offset++] = 0;
		buffer[offset++] = 0;
		this.stream.Write(buffer, 0, offset);
	}

	/// <summary>
	/// Finishes the archive once and clears stream, so later calls do nothing.
	/// </summary>
	public override void Dispose()
	{
		if (this.stream != null)
		{
			this.Finish();
			this.stream = null;
		}
	}

	internal void ClearCurrentEntry(ZipContainer.ZipEntry entry)
	{
		this.currentEntry = null;
	}
}
