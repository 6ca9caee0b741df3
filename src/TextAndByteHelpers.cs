using System;
using System.Text;

internal class TextAndByteHelpers
{
	internal static bool StripPaths = false;

	internal static readonly byte[] EmptyBytes = new byte[0];

	/// <summary>
	/// Returns the input itself when it has no space before the first NUL or the end; otherwise
	/// encoding starts at the first space.
	/// </summary>
	internal static string TruncateAtSpace(string A_0)
	{
		int by = 0;
		while (true)
		{
			if (by < A_0.Length)
			{
				char c = A_0[by];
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
			return A_0;
		}
		return EncodeSpaces(A_0, by);
	}

	/// <summary>
	/// Copies the first A_1 chars unchanged, then turns each space into "%20" and stops at the
	/// first NUL, dropping it and all that follows.
	/// </summary>
	private static string EncodeSpaces(string A_0, int A_1)
	{
		StringBuilder stringBuilder = new StringBuilder(A_0.Length + 2);
		stringBuilder.Append(A_0, 0, A_1);
		while (true)
		{
			if (A_1 < A_0.Length)
			{
				char c = A_0[A_1];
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
					A_1++;
					continue;
				}
			}
			break;
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Only acts when StripPaths is set. The scan starts one before the last char, so a separator
	/// in the last position is not found; "a/b" gives "b".
	/// </summary>
	internal static string GetFileName(string A_0)
	{
		if (StripPaths && A_0.Length > 0)
		{
			int num = A_0.Length - 1;
			while (--num >= 0)
			{
				char c = A_0[num];
				if (c == '/' || c == ':' || c == '\\')
				{
					return A_0.Substring(num + 1, A_0.Length - (num + 1));
				}
			}
		}
		return A_0;
	}

	/// <summary>
	/// Scanning stops at the first '?', so "%20" after it stays as it is. A string with no "%20"
	/// before any '?' comes back as the same instance.
	/// </summary>
	internal static string DecodeSpaces(string A_0)
	{
		int num = A_0.Length;
		int num2 = 0;
		while (num2 + 2 < num)
		{
			char c = A_0[num2];
			if (c == '?')
			{
				return A_0;
			}
			if (c == '%' && A_0[num2 + 1] == '2' && A_0[num2 + 2] == '0')
			{
				break;
			}
			num2++;
		}
		if (num2 + 2 >= num)
		{
			return A_0;
		}
		// Each "%20" shrinks three chars to one, so the result is never longer than the input.
		StringBuilder stringBuilder = new StringBuilder(num - 1);
		stringBuilder.Append(A_0, 0, num2);
		for (; num2 < num; num2++)
		{
			char c = A_0[num2];
			if (c == '?')
			{
				break;
			}
			if (c == '%' && num2 + 2 < num && A_0[num2 + 1] == '2' && A_0[num2 + 2] == '0')
			{
				stringBuilder.Append(' ');
				num2 += 2;
			}
			else
			{
				stringBuilder.Append(c);
			}
		}
		// Copies the tail from the '?' on, unchanged, or nothing if the loop reached the end.
		stringBuilder.Append(A_0, num2, num - num2);
		return stringBuilder.ToString();
	}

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
	/// Maps "\r\n" and a lone "\r" to "\n". The builder is only made on the first '\r', so input
	/// without one comes back as the same instance.
	/// </summary>
	internal static string NormalizeToLf(string A_0)
	{
		StringBuilder stringBuilder = null;
		for (int i = 0; i < A_0.Length; i++)
		{
			char c = A_0[i];
			if (c == '\r')
			{
				if (stringBuilder == null)
				{
					stringBuilder = new StringBuilder(A_0.Length);
					stringBuilder.Append(A_0, 0, i);
				}
				stringBuilder.Append('\n');
				if (i + 1 < A_0.Length && A_0[i + 1] == '\n')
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
		return A_0;
	}

	/// <summary>
	/// Maps "\r\n", a lone "\r" and a lone "\n" to "\r\n"; an existing "\r\n" is kept as one pair,
	/// not doubled.
	/// </summary>
	internal static string NormalizeToCrLf(string A_0)
	{
		StringBuilder stringBuilder = null;
		for (int i = 0; i < A_0.Length; i++)
		{
			char c = A_0[i];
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
				stringBuilder = new StringBuilder(A_0.Length);
				stringBuilder.Append(A_0, 0, i);
			}
			stringBuilder.Append("\r\n");
			if (c == '\r' && i + 1 < A_0.Length && A_0[i + 1] == '\n')
			{
				i++;
			}
		}
		if (stringBuilder != null)
		{
			return stringBuilder.ToString();
		}
		return A_0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal static int CurrentTickCount()
	{
		return Environment.TickCount;
	}

	internal static void WriteCharLe(byte[] A_0, int A_1, char A_2)
	{
		A_0[A_1] = (byte)A_2;
		A_0[A_1 + 1] = (byte)(A_2 >> 8);
	}

	internal static int CompareBooleans(bool A_0, bool A_1)
	{
		if (A_0 == A_1)
		{
			return 0;
		}
		if (A_0)
		{
			return 1;
		}
		return -1;
	}

	/// <summary>
	/// A null array counts as equal to an empty array or to another null.
	/// </summary>
	internal static bool BytesEqual(byte[] A_0, byte[] A_1)
	{
		if (A_0 != null)
		{
			if (A_1 == null)
			{
				return A_0.Length == 0;
			}
			if (A_0.Length != A_1.Length)
			{
				return false;
			}
			int i = 0;
			while (true)
			{
				if (i < A_0.Length)
				{
					if (A_0[i] != A_1[i])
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
		if (A_1 != null)
		{
			return A_1.Length == 0;
		}
		return true;
	}

	/// <summary>
	/// No bounds checks; both ranges must hold A_4 bytes or indexing throws.
	/// </summary>
	internal static bool RangeBytesEqual(byte[] A_0, int A_1, byte[] A_2, int A_3, int A_4)
	{
		for (int i = 0; i < A_4; i++)
		{
			if (A_0[A_1 + i] != A_2[A_3 + i])
			{
				return false;
			}
		}
		return true;
	}

	internal static bool CharsEqual(char[] A_0, char[] A_1, int A_2)
	{
		for (int i = 0; i < A_2; i++)
		{
			if (A_0[i] != A_1[i])
			{
				return false;
			}
		}
		return true;
	}

	internal static bool IntsEqual(int[] A_0, int[] A_1, int A_2)
	{
		for (int i = 0; i < A_2; i++)
		{
			if (A_0[i] != A_1[i])
			{
				return false;
			}
		}
		return true;
	}

	internal static void WriteInt32Le(byte[] A_0, int A_1, int A_2)
	{
		A_0[A_1] = (byte)A_2;
		A_0[A_1 + 1] = (byte)(A_2 >> 8);
		A_0[A_1 + 2] = (byte)(A_2 >> 16);
		A_0[A_1 + 3] = (byte)(A_2 >> 24);
	}

	internal static void SwapBools(ref bool A_0, ref bool A_1)
	{
		bool flag = A_0;
		A_0 = A_1;
		A_1 = flag;
	}

	internal static void SwapInts(ref int A_0, ref int A_1)
	{
		int num = A_0;
		A_0 = A_1;
		A_1 = num;
	}

	internal static void SwapDoubles(ref double A_0, ref double A_1)
	{
		double num = A_0;
		A_0 = A_1;
		A_1 = num;
	}

	internal static void WriteUInt16Le(byte[] A_0, int A_1, ushort A_2)
	{
		A_0[A_1] = (byte)A_2;
		A_0[A_1 + 1] = (byte)(A_2 >> 8);
	}

	internal static void WriteUInt32Le(byte[] A_0, int A_1, uint A_2)
	{
		A_0[A_1] = (byte)A_2;
		A_0[A_1 + 1] = (byte)(A_2 >> 8);
		A_0[A_1 + 2] = (byte)(A_2 >> 16);
		A_0[A_1 + 3] = (byte)(A_2 >> 24);
	}

	/// <summary>
	/// Low 32 bits go first, so the whole value is little-endian across all 8 bytes.
	/// </summary>
	internal static void WriteUInt64Le(byte[] A_0, int A_1, ulong A_2)
	{
		WriteUInt32Le(A_0, A_1, (uint)A_2);
		WriteUInt32Le(A_0, A_1 + 4, (uint)(A_2 >> 32));
	}
}
