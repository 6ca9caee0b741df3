using System;
using System.IO;

/// <summary>
/// Reads the central directory of a zip file. The end of central directory record is searched
/// for backwards from the end of the stream, past a comment of up to 65535 bytes; where it holds
/// 0xFFFF or 0xFFFFFFFF values, the Zip64 end record named by the locator in front of it gives the
/// real ones.
/// </summary>
internal class ZipReader : ZipContainer
{
	private const int EndRecordSize = 22;

	internal ZipReader(Stream stream)
	{
		long length = stream.Length;
		int tailLength = (int)Math.Min(length, EndRecordSize + 65535);
		if (tailLength < EndRecordSize)
		{
			ZipContainer.ThrowInvalid();
		}
		byte[] tail = new byte[tailLength];
		stream.Position = length - tailLength;
		ZipContainer.ReadFully(stream, tail, tailLength);
		int end = -1;
		for (int i = tailLength - EndRecordSize; i >= 0; i--)
		{
			if (tail[i] == 80 && tail[i + 1] == 75 && tail[i + 2] == 5 && tail[i + 3] == 6)
			{
				end = i;
				break;
			}
		}
		if (end < 0)
		{
			ZipContainer.ThrowInvalid();
		}
		int count = ArrayUtil.ReadUInt16(tail, end + 10);
		long directorySize = ArrayUtil.ReadUInt32(tail, end + 12);
		long directoryOffset = ArrayUtil.ReadUInt32(tail, end + 16);
		if (count == 65535 || directorySize == uint.MaxValue || directoryOffset == uint.MaxValue)
		{
			long endPosition = length - tailLength + end;
			if (endPosition >= 20)
			{
				byte[] locator = new byte[20];
				stream.Position = endPosition - 20;
				ZipContainer.ReadFully(stream, locator, 20);
				if (ArrayUtil.ReadUInt32(locator, 0) == 117853008u)
				{
					byte[] record = new byte[56];
					stream.Position = ArrayUtil.ReadInt64(locator, 8);
					ZipContainer.ReadFully(stream, record, 56);
					if (ArrayUtil.ReadUInt32(record, 0) != 101075792u)
					{
						ZipContainer.ThrowInvalid();
					}
					directorySize = ArrayUtil.ReadInt64(record, 40);
					directoryOffset = ArrayUtil.ReadInt64(record, 48);
				}
			}
		}
		if (directoryOffset < 0 || directorySize < 0 || directorySize > int.MaxValue || directoryOffset + directorySize > length)
		{
			ZipContainer.ThrowInvalid();
		}
		byte[] directory = new byte[directorySize];
		stream.Position = directoryOffset;
		ZipContainer.ReadFully(stream, directory, directory.Length);
		// The records are read up to the end of the directory rather than by the entry count,
		// which the classic end record keeps only to 16 bits.
		int offset = 0;
		while (offset < directory.Length)
		{
			this.entries.Add(ZipContainer.ZipEntry.ReadCentralDirectoryEntry(stream, directory, ref offset));
		}
	}
}
