using System.IO;
using System.IO.Compression;

/// <summary>
/// Deflates what is written into another stream as raw deflate data (no zlib header), the form
/// ChunkReader reads back. Closing the returned stream writes the last of the data and closes the
/// target.
/// </summary>
internal static class StreamWrapper
{
	internal static Stream Create(Stream target)
	{
		return new DeflateStream(target, CompressionMode.Compress);
	}
}
