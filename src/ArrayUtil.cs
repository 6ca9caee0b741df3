using System;
using System.Collections.Generic;

internal class ArrayUtil
{
	internal static double Truncate(double value)
	{
		return Math.Truncate(value);
	}

	/// <summary>
	/// Returns the absolute value, except for int.MinValue, whose negation overflows; it maps to
	/// int.MaxValue instead. For example, -5 gives 5 and int.MinValue gives 2147483647.
	/// </summary>
	internal static int SafeAbs(int value)
	{
		if (value >= 0)
			return value;
		if (value > int.MinValue)
			return -value;
		return int.MaxValue;
	}

	/// <summary>
	/// Picks the smallest of three values with nested comparisons; e.g. (3, 1, 2): 3 &gt;= 1 holds,
	/// then 1 &gt;= 2 fails, so 1 is returned.
	/// </summary>
	internal static int Min(int a, int b, int c)
	{
		if (a >= b)
		{
			if (b >= c)
				return c;
			return b;
		}
		if (a >= c)
			return c;
		return a;
	}

	/// <summary>
	/// Four-way minimum by a decision tree of at most three comparisons, where ties favour the
	/// earlier argument. For example, (2, 2, 5, 1) passes a &lt;= b and a &lt;= c, then fails a
	/// &lt;= d and returns d = 1.
	/// </summary>
	internal static int Min(int a, int b, int c, int d)
	{
		if (a <= b)
		{
			if (a <= c)
			{
				if (a <= d)
					return a;
				return d;
			}
			if (c <= d)
				return c;
			return d;
		}
		if (b <= c)
		{
			if (b <= d)
				return b;
			return d;
		}
		if (c <= d)
			return c;
		return d;
	}

	/// <summary>
	/// Replaces the caller's array reference with a new array of the given length. A null array
	/// just gets a fresh default-filled array. Otherwise every old element is copied over, so
	/// length must be at least the old length or Array.Copy throws.
	/// </summary>
	internal static void Resize<T>(ref T[] array, int length)
	{
		if (array == null)
		{
			array = new T[length];
			return;
		}
		T[] resized = new T[length];
		CopyElements(array, resized, array.Length);
		array = resized;
	}

	/// <summary>
	/// Rounds each value times scale to an int by adding 0.5 and casting, which truncates toward
	/// zero, then subtracts; e.g. first 1.26, second 0.5 and scale 10 give 13 - 5 = 8.
	/// </summary>
	internal static int ScaledDifference(float first, float second, int scale)
	{
		return (int)(first * scale + 0.5f) - (int)(second * scale + 0.5f);
	}

	internal static bool ArraysMatch(Array first, Array second)
	{
		return false;
	}

	internal static void ClearRange(Array array, int index, int length)
	{
		Array.Clear(array, index, length);
	}

	internal static void CopyElements(Array source, Array destination, int length)
	{
		Array.Copy(source, destination, length);
	}

	internal static void CopyElementsAt(Array source, int sourceIndex, Array destination, int destinationIndex, int length)
	{
		Array.Copy(source, sourceIndex, destination, destinationIndex, length);
	}

	/// <summary>
	/// Returns an independent copy of the byte array, or null for null input; an empty array yields
	/// a new empty array.
	/// </summary>
	internal static byte[] CloneBytes(byte[] source)
	{
		if (source == null)
			return null;
		int num = source.Length;
		byte[] array = new byte[num];
		Array.Copy(source, array, num);
		return array;
	}

	/// <summary>
	/// The typed copy helpers pass the element size in bytes (1 for byte, 2 for char, 4 for int, 8
	/// for double). CopyUnrolled uses it to turn element indices into the byte offsets
	/// Buffer.BlockCopy expects.
	/// </summary>
	internal static void CopyBytes(byte[] source, byte[] destination, int length)
	{
		CopyBytesAt(source, 0, destination, 0, length);
	}

	internal static void CopyBytesAt(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
	{
		CopyUnrolled<byte>(source, sourceIndex, destination, destinationIndex, length, 1);
	}

	internal static void CopyChars(char[] source, char[] destination, int length)
	{
		CopyCharsAt(source, 0, destination, 0, length);
	}

	internal static void CopyCharsAt(char[] source, int sourceIndex, char[] destination, int destinationIndex, int length)
	{
		CopyUnrolled<char>(source, sourceIndex, destination, destinationIndex, length, 2);
	}

	internal static void CopyInts(int[] source, int[] destination, int length)
	{
		CopyIntsAt(source, 0, destination, 0, length);
	}

	internal static void CopyIntsAt(int[] source, int sourceIndex, int[] destination, int destinationIndex, int length)
	{
		CopyUnrolled<int>(source, sourceIndex, destination, destinationIndex, length, 4);
	}

	internal static void CopyDoubles(double[] source, double[] destination, int length)
	{
		CopyDoublesAt(source, 0, destination, 0, length);
	}

	internal static void CopyDoublesAt(double[] source, int sourceIndex, double[] destination, int destinationIndex, int length)
	{
		CopyUnrolled<double>(source, sourceIndex, destination, destinationIndex, length, 8);
	}

	/// <summary>
	/// Indices and length are counted in elements and multiplied by elementSize for
	/// Buffer.BlockCopy. elementSize must therefore match the size of T, and T must be a primitive
	/// type that BlockCopy accepts.
	/// </summary>
	internal static void CopyUnrolled<T>(T[] source, int sourceIndex, T[] destination, int destinationIndex, int length, int elementSize)
	{
            // The unrolled path copies from the highest index down. That order is correct when the
            // arrays differ, or when the destination starts at or after the source in the same
            // array. A same-array copy to a lower index would overwrite elements not yet read, so
            // it is sent to Buffer.BlockCopy instead.
            if (destination != source || destinationIndex >= sourceIndex) 
            {
                switch (length) 
                {
                    // Lengths above 32 take the block copy, as do negative lengths, which
                    // BlockCopy rejects with an exception.
                    default:
                        Buffer.BlockCopy(source, sourceIndex * elementSize, destination, destinationIndex * elementSize, length * elementSize);
                        break;
                    // Each case copies one element and falls into the next lower case via goto, so
                    // length n copies indices n-1 down to 0; e.g. length 3 runs cases 3, 2 and 1.
                    case 32:
                        {
                            destination[destinationIndex + 31] = source[sourceIndex + 31];
                            goto case 31;
                        }
                    case 31:
                        {
                            destination[destinationIndex + 30] = source[sourceIndex + 30];
                            goto case 30;
                        }
                    case 30:
                        {
                            destination[destinationIndex + 29] = source[sourceIndex + 29];
                            goto case 29;
                        }
                    case 29:
                        {
                            destination[destinationIndex + 28] = source[sourceIndex + 28];
                            goto case 28;
                        }
                    case 28:
                        {
                            destination[destinationIndex + 27] = source[sourceIndex + 27];
                            goto case 27;
                        }
                    case 27:
                        {
                            destination[destinationIndex + 26] = source[sourceIndex + 26];
                            goto case 26;
                        }
                    case 26:
                        {
                            destination[destinationIndex + 25] = source[sourceIndex + 25];
                            goto case 25;
                        }
                    case 25:
                        {
                            destination[destinationIndex + 24] = source[sourceIndex + 24];
                            goto case 24;
                        }
                    case 24:
                        {
                            destination[destinationIndex + 23] = source[sourceIndex + 23];
                            goto case 23;
                        }
                    case 23:
                        {
                            destination[destinationIndex + 22] = source[sourceIndex + 22];
                            goto case 22;
                        }
                    case 22:
                        {
                            destination[destinationIndex + 21] = source[sourceIndex + 21];
                            goto case 21;
                        }
                    case 21:
                        {
                            destination[destinationIndex + 20] = source[sourceIndex + 20];
                            goto case 20;
                        }
                    case 20:
                        {
                            destination[destinationIndex + 19] = source[sourceIndex + 19];
                            goto case 19;
                        }
                    case 19:
                        {
                            destination[destinationIndex + 18] = source[sourceIndex + 18];
                            goto case 18;
                        }
                    case 18:
                        {
                            destination[destinationIndex + 17] = source[sourceIndex + 17];
                            goto case 17;
                        }
                    case 17:
                        {
                            destination[destinationIndex + 16] = source[sourceIndex + 16];
                            goto case 16;
                        }
                    case 16:
                        {
                            destination[destinationIndex + 15] = source[sourceIndex + 15];
                            goto case 15;
                        }
                    case 15:
                        {
                            destination[destinationIndex + 14] = source[sourceIndex + 14];
                            goto case 14;
                        }
                    case 14:
                        {
                            destination[destinationIndex + 13] = source[sourceIndex + 13];
                            goto case 13;
                        }
                    case 13:
                        {
                            destination[destinationIndex + 12] = source[sourceIndex + 12];
                            goto case 12;
                        }
                    case 12:
                        {
                            destination[destinationIndex + 11] = source[sourceIndex + 11];
                            goto case 11;
                        }
                    case 11:
                        {
                            destination[destinationIndex + 10] = source[sourceIndex + 10];
                            goto case 10;
                        }
                    case 10:
                        {
                            destination[destinationIndex + 9] = source[sourceIndex + 9];
                            goto case 9;
                        }
                    case 9:
                        {
                            destination[destinationIndex + 8] = source[sourceIndex + 8];
                            goto case 8;
                        }
                    case 8:
                        {
                            destination[destinationIndex + 7] = source[sourceIndex + 7];
                            goto case 7;
                        }
                    case 7:
                        {
                            destination[destinationIndex + 6] = source[sourceIndex + 6];
                            goto case 6;
                        }
                    case 6:
                        {
                            destination[destinationIndex + 5] = source[sourceIndex + 5];
                            goto case 5;
                        }
                    case 5:
                        {
                            destination[destinationIndex + 4] = source[sourceIndex + 4];
                            goto case 4;
                        }
                    case 4:
                        {
                            destination[destinationIndex + 3] = source[sourceIndex + 3];
                            goto case 3;
                        }
                    case 3:
                        {
                            destination[destinationIndex + 2] = source[sourceIndex + 2];
                            goto case 2;
                        }
                    case 2:
                        {
                            destination[destinationIndex + 1] = source[sourceIndex + 1];
                            goto case 1;
                        }
                    case 1:
                        {
                            destination[destinationIndex] = source[sourceIndex];
                            break;
                        }
                    // A zero length copies nothing and never touches either array.
                    case 0:
                        {
                            break;
                        }
                }
            }
            else
            {
                Buffer.BlockCopy(source, sourceIndex * elementSize, destination, destinationIndex * elementSize, length * elementSize);
            }
        }

	/// <summary>
	/// Returns true if the lists are equal to each other, using 
	/// the default comparer to compare from list item to list
	/// item.
	/// </summary>
	internal static bool ListsEqual<T>(IList<T> first, IList<T> second)
	{
            // With both lists present, counts are compared first, then items pairwise with
            // object.Equals, under which two null items count as equal.
            if (first != null && second != null)
            {
                if (first.Count != second.Count)
                    return false;
                for (int i = 0; i < first.Count; i++)
                {
                    if (!object.Equals(first[i], second[i]))
                        return false;
                }
                return true;
            }
            // Reached only if at least one list is null: two null lists are equal, while a null
            // and a non-null list are not.
            return first == second;
        }

	/// <summary>
	/// Returns true if the lists are equal to each other, using 
	/// the given delegate to determine equivalence from list item to list
	/// item.
	/// </summary>
	internal static bool ListsEqualBy<T>(IList<T> first, IList<T> second, Func<T, T, bool> equals)
	{
		// The delegate is called once per position, in order, and the loop stops at the first
		// false. It is never called when the counts differ or either list is null.
		if (first != null && second != null)
		{
			if (first.Count != second.Count)
				return false;
			for (int i = 0; i < first.Count; i++)
			{
				if (!equals(first[i], second[i]))
					return false;
			}
			return true;
		}
            return first == second;
        }

	internal static void ZeroFill(int[] values)
	{
		for (int i = 0; i < values.Length; i++)
			values[i] = 0;
	}

	/// <summary>
	/// Finds the first offset, relative to start, where the four bytes of value appear least
	/// significant first within buffer[start, start + count), or returns -1. Fewer than four bytes
	/// can never match.
	/// </summary>
	internal static int IndexOfInt32(int value, byte[] buffer, int start, int count)
	{
            if (count < 4)
                return -1;
            byte b = (byte)value;
            byte b2 = (byte)(value >> 8);
            byte b3 = (byte)(value >> 16);
            byte b4 = (byte)(value >> 24);
            // end is one past the last position where a four-byte match can begin; e.g. start 10
            // and count 6 give end 13, so the candidates are 10, 11 and 12.
            int end = count + start - 3;
            int i = start;
            while (true)
            {
                // The byte at i is read before the bound test. i never exceeds end here, and
                // buffer[end] still lies inside the searched range.
                while (buffer[i] != b)
                {
                    if (++i >= end)
                        break;
                }
                if (i >= end)
                    return -1;
                // Confirms the other three bytes. On a mismatch the scan resumes one past this
                // candidate, so overlapping candidates are not skipped.
                if (buffer[i + 1] == b2 && buffer[i + 2] == b3 && buffer[i + 3] == b4)
                    return i - start;
                i++;
            }
        }

	/// <summary>
	/// Shifting left and then arithmetically right copies bit (31 - shift) into the top bits,
	/// treating the low 32 - shift bits as a signed number. For example, value 0xFF with shift 24
	/// gives -1, and 0x7F gives 127.
	/// </summary>
	internal static int SignExtend(int value, int shift)
	{
		return value << shift >> shift;
	}

	/// <summary>
	/// The writers store the least significant byte first, so WriteInt32(buffer, 0, 0x01020304)
	/// leaves 04 03 02 01 in buffer[0..3]. The caller must provide room for the value's full width
	/// at offset.
	/// </summary>
	internal static void WriteInt16(byte[] buffer, int offset, short value)
	{
		buffer[offset] = (byte)value;
		buffer[offset + 1] = (byte)(value >> 8);
	}

	internal static void WriteUInt16(byte[] buffer, int offset, ushort value)
	{
		buffer[offset] = (byte)value;
		buffer[offset + 1] = (byte)(value >> 8);
	}

	internal static void WriteInt32(byte[] buffer, int offset, int value)
	{
		buffer[offset] = (byte)value;
		buffer[offset + 1] = (byte)(value >> 8);
		buffer[offset + 2] = (byte)(value >> 16);
		buffer[offset + 3] = (byte)(value >> 24);
	}

	internal static void WriteUInt32(byte[] buffer, int offset, uint value)
	{
		buffer[offset] = (byte)value;
		buffer[offset + 1] = (byte)(value >> 8);
		buffer[offset + 2] = (byte)(value >> 16);
		buffer[offset + 3] = (byte)(value >> 24);
	}

	/// <summary>
	/// The 64-bit value is split into two 32-bit halves, and the low half goes first in the buffer.
	/// </summary>
	internal static void WriteInt64(byte[] buffer, int offset, long value)
	{
		uint low = (uint)value;
    		uint high = (uint)(value >> 32);
    		buffer[offset] = (byte)low;
    		buffer[offset + 1] = (byte)(low >> 8);
    		buffer[offset + 2] = (byte)(low >> 16);
    		buffer[offset + 3] = (byte)(low >> 24);
    		buffer[offset + 4] = (byte)high;
    		buffer[offset + 5] = (byte)(high >> 8);
    		buffer[offset + 6] = (byte)(high >> 16);
    		buffer[offset + 7] = (byte)(high >> 24);
	}

	/// <summary>
	/// Bytes are widened to int before shifting, so each shifted byte lands in its own bit range
	/// and OR combines them.
	/// </summary>
	internal static ushort ReadUInt16(byte[] buffer, int offset)
	{
		return (ushort)(buffer[offset] | buffer[offset + 1] << 8);
	}

	/// <summary>
	/// The top byte shifted by 24 sets the sign bit, so the bytes FF FF FF FF read as -1.
	/// </summary>
	internal static int ReadInt32(byte[] buffer, int offset)
	{
		return buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24;
	}

	internal static long ReadInt64(byte[] buffer, int offset)
	{
            // low is reinterpreted as uint before joining, because an int with its sign bit set
            // would sign-extend and fill the upper 32 bits with ones. For example, the bytes FF FF
            // FF FF 00 00 00 00 must read as 4294967295, not -1.
            int low = buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24;
            uint high = (uint)(buffer[offset + 4] | buffer[offset + 5] << 8 | buffer[offset + 6] << 16 | buffer[offset + 7] << 24);
            return (uint)low | (long)high << 32;
        }

	internal static uint ReadUInt32(byte[] buffer, int offset)
	{
		return (uint)(buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24);
	}
}
