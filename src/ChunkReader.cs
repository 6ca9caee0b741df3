using System;
using System.IO;
using System.IO.Compression;

/// <summary>
/// Inflates a run of raw deflate data (no zlib header) into a seekable stream.
/// </summary>
internal static class ChunkReader
{
	/// <summary>
	/// Reads compressedLength bytes of deflate data from source and returns the inflated bytes,
	/// positioned at the start. A non-negative length stops the output there; -1 takes all of it.
	/// Unless leaveOpen is set, source is closed once read.
	/// </summary>
	internal static Stream Create(Stream source, bool leaveOpen, long length, int compressedLength)
	{
		byte[] compressed = new byte[compressedLength];
		int done = 0;
		while (done < compressedLength)
		{
			int read = source.Read(compressed, done, compressedLength - done);
			if (read <= 0)
			{
				break;
			}
			done += read;
		}
		if (!leaveOpen)
		{
			source.Close();
		}
		MemoryStream result = new MemoryStream(length >= 0 ? (int)length : compressedLength * 4);
		using (DeflateStream inflater = new DeflateStream(new MemoryStream(compressed, 0, done, false), CompressionMode.Decompress))
		{
			byte[] buffer = new byte[4096];
			while (length < 0 || result.Length < length)
			{
				int wanted = length < 0 ? buffer.Length : (int)Math.Min(buffer.Length, length - result.Length);
				int read = inflater.Read(buffer, 0, wanted);
				if (read <= 0)
				{
					break;
				}
				result.Write(buffer, 0, read);
			}
		}
		result.Position = 0L;
		return result;
	}
}
