/// <summary>
/// Computes 32-bit hashes over byte, char and string data, plus helpers that combine ints and
/// doubles, all built on Mix, a multiply-add step on int. The range hashes seed the state with the
/// length plus 12345 and fold the elements in order. The string and invariant char forms first pass
/// every char through the invariant settings' ToUpper, so inputs that differ only in case under
/// that mapping hash alike.
/// </summary>
class Hashing
{
	private Hashing()
	{
	}

	internal static int HashBytes(byte[] data)
	{
		return Hashing.HashByteRange(data, 0, data.Length);
	}

	internal static int HashByteRange(byte[] data, int offset, int count)
	{
		// Each four-byte block is added, shifted by 16, 12, 8 and 0, after one Mix of the state. A
		// tail of 1 to 3 bytes is folded in with its own shifts, and an empty range yields
		// Mix(12345).
		int num = count + 12345;
		int num2 = offset + count;
		while (offset + 4 <= num2)
		{
			num = Hashing.Mix(num) + (data[offset] << 16) + (data[offset + 1] << 12) + (data[offset + 2] << 8) + data[offset + 3];
			offset += 4;
		}
		switch (num2 - offset)
		{
		case 1:
			return Hashing.Mix(Hashing.Mix(num) + data[offset]);
		case 2:
			return Hashing.Mix(Hashing.Mix(num) + (data[offset] << 16) + data[offset + 1]);
		case 3:
			return Hashing.Mix(Hashing.Mix(num) + (data[offset] << 16) + (data[offset + 1] << 8) + data[offset + 2]);
		default:
			return Hashing.Mix(num);
		}
	}

	internal static int HashChars(char[] data)
	{
		return Hashing.HashCharRange(data, 0, data.Length);
	}

	internal static int HashCharRange(char[] data, int offset, int count)
	{
		// Chars are mixed one at a time. A range whose length is a multiple of four returns the
		// state without a final Mix, so an empty range yields 12345.
		int num = count + 12345;
		int num2 = offset + count;
		while (offset + 4 <= num2)
		{
			num = Hashing.Mix(Hashing.Mix(Hashing.Mix(Hashing.Mix(num + data[offset]) + data[offset + 1]) + data[offset + 2]) + data[offset + 3]);
			offset += 4;
		}
		switch (num2 - offset)
		{
		case 1:
			return Hashing.Mix(num + data[offset]);
		case 2:
			return Hashing.Mix(Hashing.Mix(num + data[offset]) + data[offset + 1]);
		case 3:
			return Hashing.Mix(Hashing.Mix(Hashing.Mix(num + data[offset]) + data[offset + 1]) + data[offset + 2]);
		default:
			return num;
		}
	}

	/// <summary>
	/// Uses the same per-element steps as HashCharRange, so bytes and chars with equal code values
	/// hash alike.
	/// </summary>
	internal static int HashByteRangeMixed(byte[] data, int offset, int count)
	{
		int num = count + 12345;
		int num2 = offset + count;
		while (offset + 4 <= num2)
		{
			num = Hashing.Mix(Hashing.Mix(Hashing.Mix(Hashing.Mix(num + data[offset]) + data[offset + 1]) + data[offset + 2]) + data[offset + 3]);
			offset += 4;
		}
		switch (num2 - offset)
		{
		case 1:
			return Hashing.Mix(num + data[offset]);
		case 2:
			return Hashing.Mix(Hashing.Mix(num + data[offset]) + data[offset + 1]);
		case 3:
			return Hashing.Mix(Hashing.Mix(Hashing.Mix(num + data[offset]) + data[offset + 1]) + data[offset + 2]);
		default:
			return num;
		}
	}

	private static int ReadUInt16(byte[] data, int offset)
	{
		return data[offset] | data[offset + 1] << 8;
	}

	/// <summary>
	/// count is in 16-bit units read little-endian, so the UTF-16LE bytes of a text hash the same
	/// as its chars do through HashCharRange.
	/// </summary>
	internal static int HashUInt16Range(byte[] data, int offset, int count)
	{
		int num = count + 12345;
		int num2 = offset + count * 2;
		while (offset + 8 <= num2)
		{
			num = Hashing.Mix(Hashing.Mix(Hashing.Mix(Hashing.Mix(num + Hashing.ReadUInt16(data, offset)) + Hashing.ReadUInt16(data, offset + 2)) + Hashing.ReadUInt16(data, offset + 4)) + Hashing.ReadUInt16(data, offset + 6));
			offset += 8;
		}
		switch (num2 - offset)
		{
		case 2:
			return Hashing.Mix(num + Hashing.ReadUInt16(data, offset));
		case 4:
			return Hashing.Mix(Hashing.Mix(num + Hashing.ReadUInt16(data, offset)) + Hashing.ReadUInt16(data, offset + 2));
		case 6:
			return Hashing.Mix(Hashing.Mix(Hashing.Mix(num + Hashing.ReadUInt16(data, offset)) + Hashing.ReadUInt16(data, offset + 2)) + Hashing.ReadUInt16(data, offset + 4));
		default:
			return num;
		}
	}

	internal static int HashCharRangeInvariant(char[] data, int offset, int count)
	{
		int num = count + 12345;
		int num2 = offset + count;
		// Each char goes through the settings' ToUpper before mixing, so chars it maps to the
		// same value hash alike.
		CalculationSettings settings = CalculationSettings.Invariant;
		// Folding one char at a time gives the same result as HashCharRange over the upper-cased
		// chars.
		while (offset < num2)
		{
			num = Hashing.Mix(num + settings.ToUpper(data[offset++]));
		}
		return num;
	}

	internal static int HashString(string text)
	{
		// This is seeded with the bare length, without the 12345 the range hashes add, so it
		// differs from HashCharRangeInvariant on the same text.
		int num = text.Length;
		CalculationSettings settings = CalculationSettings.Invariant;
		for (int i = 0; i < text.Length; i++)
		{
			num = Hashing.Mix(num + settings.ToUpper(text[i]));
		}
		return num;
	}

	internal static int Mix(int value)
	{
		// In an unchecked context the product wraps to its low 32 bits.
		return 1103515245 * value + 12345;
	}

	internal static int Mix2(int value1, int value2)
	{
		// Summing the mixed values makes the result independent of argument order, so Mix2(a, b)
		// equals Mix2(b, a); the same holds for Mix3 to Mix5.
		return Hashing.Mix(value1) + Hashing.Mix(value2);
	}

	internal static int Mix3(int value1, int value2, int value3)
	{
		return Hashing.Mix(value1) + Hashing.Mix(value2) + Hashing.Mix(value3);
	}

	internal static int Mix4(int value1, int value2, int value3, int value4)
	{
		return Hashing.Mix(value1) + Hashing.Mix(value2) + Hashing.Mix(value3) + Hashing.Mix(value4);
	}

	internal static int Mix5(int value1, int value2, int value3, int value4, int value5)
	{
		return Hashing.Mix(value1) + Hashing.Mix(value2) + Hashing.Mix(value3) + Hashing.Mix(value4) + Hashing.Mix(value5);
	}

	internal static int MixDouble(int seed, ref double value)
	{
		// The 64-bit pattern is split into its high and low 32-bit halves, and each half is mixed
		// alongside the seed.
		ulong num = (ulong)MathHelper.DoubleToBits(value);
		return Hashing.Mix3(seed, (int)(num >> 32), (int)num);
	}

	internal static int HashDouble(ref double value)
	{
		ulong num = (ulong)MathHelper.DoubleToBits(value);
		return Hashing.Mix2((int)(num >> 32), (int)num);
	}
}
