/// <summary>
/// The 32-bit FNV-1a hash of a string's UTF-16 code units, the value string switches are keyed on;
/// null hashes to 0.
/// </summary>
internal static class StringHasher
{
	internal static uint ComputeHash(string text)
	{
		uint hash = 0u;
		if (text != null)
		{
			hash = 2166136261u;
			for (int i = 0; i < text.Length; i++)
			{
				hash = (text[i] ^ hash) * 16777619u;
			}
		}
		return hash;
	}
}
