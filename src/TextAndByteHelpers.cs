/*
 * Static helpers for %20 space encoding and decoding, file names, line-ending normalization, tick
 * waiting, little-endian writes into byte arrays, element-wise comparison and swaps. StripPaths is
 * a shared static switch that GetFileName reads on every call, so setting it changes GetFileName
 * for all callers at once. The encode, decode and normalize helpers return the input instance
 * itself when it holds none of the characters they act on. Otherwise they build a new string
 * starting from the first such character.
 */
using System;
using System.Text;

internal class TextAndByteHelpers
{
	/// <summary>
	/// Defaults to false, so GetFileName returns its argument unchanged until this is set.
	/// </summary>
	internal static bool StripPaths = false;

	internal static readonly byte[] EmptyBytes = new byte[0];

	/// <summary>
	/// Returns the input itself when it has no space and no NUL; otherwise encoding starts at the
	/// first space or NUL, whichever comes first.
	/// </summary>
	internal static string EncodeSpacesUpToNul(string text)
	{
		// Example: "a b" stops at by = 1 and encodes to "a%20b"; "ab\0c" stops at by = 2 and
		// becomes "ab".
		int by = 0;
		while (true)
		{
			if (by < text.Length)
			{
				char c = text[by];
				if (c != '\0')
				{
					if (c == ' ')
					{
						break;
					}
					by++;
					continue;
				}
				break;
			}
			return text;
		}
		return EncodeSpaces(text, by);
	}

	/// <summary>
	/// Copies the first start chars unchanged, then turns each space into "%20" and stops at the
	/// first NUL, dropping it and all that follows.
	/// </summary>
	private static string EncodeSpaces(string text, int start)
	{
		StringBuilder stringBuilder = new StringBuilder(text.Length + 2);
		stringBuilder.Append(text, 0, start);
		while (true)
		{
			if (start < text.Length)
			{
				char c = text[start];
				if (c != '\0')
				{
					if (c == ' ')
					{
						stringBuilder.Append("%20");
					}
					else
					{
						stringBuilder.Append(c);
					}
					start++;
					continue;
				}
			}
			break;
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// With StripPaths set, keeps only the text after the last '/', ':' or '\' found scanning
	/// backwards. Example: "C:\dir\a.xls" gives "a.xls". A path with no separator comes back whole.
	/// </summary>
	internal static string GetFileName(string path)
	{
		if (StripPaths && path.Length > 0)
		{
			int num = path.Length - 1;
			while (--num >= 0)
			{
				char c = path[num];
				if (c == '/' || c == ':' || c == '\\')
				{
					return path.Substring(num + 1, path.Length - (num + 1));
				}
			}
		}
		return path;
	}

	/// <summary>
	/// Turns "%20" into a space only before the first '?', copying everything from the '?' on
	/// unchanged. Example: "a%20b?c%20d" gives "a b?c%20d". Text with no "%20" before any '?' is
	/// returned as is.
	/// </summary>
	internal static string DecodeSpaces(string text)
	{
		int num = text.Length;
		int num2 = 0;
		while (num2 + 2 < num)
		{
			char c = text[num2];
			if (c == '?')
			{
				return text;
			}
			if (c == '%' && text[num2 + 1] == '2' && text[num2 + 2] == '0')
			{
				break;
			}
			num2++;
		}
		if (num2 + 2 >= num)
		{
			return text;
		}
		StringBuilder stringBuilder = new StringBuilder(num - 1);
		stringBuilder.Append(text, 0, num2);
		for (; num2 < num; num2++)
		{
			char c = text[num2];
			if (c == '?')
			{
				break;
			}
			if (c == '%' && num2 + 2 < num && text[num2 + 1] == '2' && text[num2 + 2] == '0')
			{
				stringBuilder.Append(' ');
				num2 += 2;
			}
			else
			{
				stringBuilder.Append(c);
			}
		}
		stringBuilder.Append(text, num2, num - num2);
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Busy-waits until Environment.TickCount changes and returns the new value, so the call blocks
	/// the thread for up to one tick interval.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal static int GetUniqueTick()
	{
		int num = CurrentTickCount();
		int num2;
		do
		{
			num2 = CurrentTickCount();
		}
		while (num2 == num);
		return num2;
	}

	/// <summary>
	/// "\r\n" and a lone "\r" each become one "\n", and existing "\n" stay. Example: "a\r\nb\rc"
	/// gives "a\nb\nc".
	/// </summary>
	internal static string NormalizeToLf(string text)
	{
		StringBuilder stringBuilder = null;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (c == '\r')
			{
				if (stringBuilder == null)
				{
					stringBuilder = new StringBuilder(text.Length);
					stringBuilder.Append(text, 0, i);
				}
				stringBuilder.Append('\n');
				if (i + 1 < text.Length && text[i + 1] == '\n')
				{
					i++;
				}
			}
			else if (stringBuilder != null)
			{
				stringBuilder.Append(c);
			}
		}
		if (stringBuilder != null)
		{
			return stringBuilder.ToString();
		}
		return text;
	}

	/// <summary>
	/// "\r\n", a lone "\r" and a lone "\n" each become "\r\n", so "\n\r" turns into two line
	/// breaks. Example: "a\nb\r\nc" gives "a\r\nb\r\nc".
	/// </summary>
	internal static string NormalizeToCrLf(string text)
	{
		StringBuilder stringBuilder = null;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (c != '\n' && c != '\r')
			{
				if (stringBuilder != null)
				{
					stringBuilder.Append(c);
				}
				continue;
			}
			if (stringBuilder == null)
			{
				stringBuilder = new StringBuilder(text.Length);
				stringBuilder.Append(text, 0, i);
			}
			stringBuilder.Append("\r\n");
			if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
			{
				i++;
			}
		}
		if (stringBuilder != null)
		{
			return stringBuilder.ToString();
		}
		return text;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static int CurrentTickCount()
	{
		return Environment.TickCount;
	}

	/// <summary>
	/// Writes the UTF-16 code unit as two bytes, low byte first.
	/// </summary>
	internal static void WriteCharLe(byte[] bytes, int offset, char value)
	{
		bytes[offset] = (byte)value;
		bytes[offset + 1] = (byte)(value >> 8);
	}

	/// <summary>
	/// Orders false before true: (true, false) gives 1, and (false, true) gives -1.
	/// </summary>
	internal static int CompareBooleans(bool first, bool second)
	{
		if (first == second)
		{
			return 0;
		}
		if (first)
		{
			return 1;
		}
		return -1;
	}

	/// <summary>
	/// Treats null like an empty array, so null equals null and any zero-length array but no
	/// non-empty one.
	/// </summary>
	internal static bool BytesEqual(byte[] first, byte[] second)
	{
		if (first != null)
		{
			if (second == null)
			{
				return first.Length == 0;
			}
			if (first.Length != second.Length)
			{
				return false;
			}
			int i = 0;
			while (true)
			{
				if (i < first.Length)
				{
					if (first[i] != second[i])
					{
						break;
					}
					i++;
					continue;
				}
				return true;
			}
			return false;
		}
		if (second != null)
		{
			return second.Length == 0;
		}
		return true;
	}

	/// <summary>
	/// No bounds checks; both ranges must hold count bytes or indexing throws.
	/// </summary>
	internal static bool RangeBytesEqual(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
	{
		for (int i = 0; i < count; i++)
		{
			if (first[firstOffset + i] != second[secondOffset + i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Compares only the first count elements; both arrays must hold at least that many.
	/// </summary>
	internal static bool CharsEqual(char[] first, char[] second, int count)
	{
		for (int i = 0; i < count; i++)
		{
			if (first[i] != second[i])
			{
				return false;
			}
		}
		return true;
	}

	internal static bool IntsEqual(int[] first, int[] second, int count)
	{
		for (int i = 0; i < count; i++)
		{
			if (first[i] != second[i])
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Example: 0x01020304 is stored as the bytes 04 03 02 01.
	/// </summary>
	internal static void WriteInt32Le(byte[] bytes, int offset, int value)
	{
		bytes[offset] = (byte)value;
		bytes[offset + 1] = (byte)(value >> 8);
		bytes[offset + 2] = (byte)(value >> 16);
		bytes[offset + 3] = (byte)(value >> 24);
	}

	internal static void SwapBools(ref bool first, ref bool second)
	{
		bool flag = first;
		first = second;
		second = flag;
	}

	internal static void SwapInts(ref int first, ref int second)
	{
		int num = first;
		first = second;
		second = num;
	}

	internal static void SwapDoubles(ref double first, ref double second)
	{
		double num = first;
		first = second;
		second = num;
	}

	internal static void WriteUInt16Le(byte[] bytes, int offset, ushort value)
	{
		bytes[offset] = (byte)value;
		bytes[offset + 1] = (byte)(value >> 8);
	}

	internal static void WriteUInt32Le(byte[] bytes, int offset, uint value)
	{
		bytes[offset] = (byte)value;
		bytes[offset + 1] = (byte)(value >> 8);
		bytes[offset + 2] = (byte)(value >> 16);
		bytes[offset + 3] = (byte)(value >> 24);
	}

	/// <summary>
	/// The low 32 bits go at offset and the high 32 at offset + 4, so all eight bytes run low byte
	/// first.
	/// </summary>
	internal static void WriteUInt64Le(byte[] bytes, int offset, ulong value)
	{
		WriteUInt32Le(bytes, offset, (uint)value);
		WriteUInt32Le(bytes, offset + 4, (uint)(value >> 32));
	}
}
