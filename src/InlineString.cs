using System.Text;

internal struct InlineString
{
	/// <summary>
	/// Eight bytes hold up to eight characters, one per byte, filled from byte_0 onward; every byte
	/// after the last character stays zero, and the Length, IsEmpty and ComputeHash code all depend
	/// on that zero tail.
	/// </summary>
	byte byte_0;
	byte byte_1;
	byte byte_2;
	byte byte_3;
	byte byte_4;
	byte byte_5;
	byte byte_6;
	byte byte_7;

	internal char Char0
	{
		get { return (char)this.byte_0; }
	}

	internal char Char1
	{
		get { return (char)this.byte_1; }
	}

	internal char Char2
	{
		get { return (char)this.byte_2; }
	}

	internal char Char3
	{
		get { return (char)this.byte_3; }
	}

	internal char Char4
	{
		get { return (char)this.byte_4; }
	}

	internal char Char5
	{
		get { return (char)this.byte_5; }
	}

	internal char Char6
	{
		get { return (char)this.byte_6; }
	}

	internal char Char7
	{
		get { return (char)this.byte_7; }
	}

	internal bool Equals(InlineString obj)
	{
		// Comparing all eight bytes is enough, because unused bytes are always zero. Two values of
		// different lengths therefore differ in at least one byte.
		return (this.byte_0 == obj.byte_0 && this.byte_1 == obj.byte_1 && this.byte_2 == obj.byte_2 && this.byte_3 == obj.byte_3 && this.byte_4 == obj.byte_4 && this.byte_5 == obj.byte_5 && this.byte_6 == obj.byte_6 && this.byte_7 == obj.byte_7);
	}

	internal bool EqualsString(string str)
	{
		int length = str.Length;
		// A string longer than eight characters can never match, so it is rejected before Length
		// is computed.
		if (length > 8)
		{
			return false;
		}
		int num = this.Length;
		if (num != length)
		{
			return false;
		}
		for (int i = 0; i < num; i++)
		{
			if (this[i] != str[i])
			{
				return false;
			}
		}
		return true;
	}

	internal static bool IsValidEncoded(ref CharBuffer buffer)
	{
		// Treats storage slot 0 as the character count and the text as starting at slot 1. A count
		// above 8 fails at once.
		char[] array = buffer.GetStorage();
		int num = array[0];
		if (num > 8)
		{
			return false;
		}
		for (int i = 1; i <= num; i++)
		{
			char c = array[i];
			// A zero char would be read as the end of the text, and chars from U+0100 up would not
			// fit in a byte. Either one makes the text impossible to store exactly.
			if (c == '\0' || c >= 'Ā')
			{
				return false;
			}
		}
		return true;
	}

	internal static bool IsValidString(string str)
	{
		int length = str.Length;
		if (length > 8)
		{
			return false;
		}
		for (int i = 0; i < length; i++)
		{
			char c = str[i];
			// Same rule as IsValidEncoded. A string that passes here can go through the string
			// constructor and ToText without change.
			if (c == '\0' || c >= 'Ā')
			{
				return false;
			}
		}
		return true;
	}

	internal InlineString(ref CharBuffer buffer)
	{
		// A struct constructor must assign every field. The zeros also form the padding after a
		// short text.
		this.byte_0 = 0;
		this.byte_1 = 0;
		this.byte_2 = 0;
		this.byte_3 = 0;
		this.byte_4 = 0;
		this.byte_5 = 0;
		this.byte_6 = 0;
		this.byte_7 = 0;
		char[] array = buffer.GetStorage();
		// Text is read from storage slots 1..n. For a length over 7, the default path copies slots
		// 1..8, so anything past eight characters is dropped.
		switch (buffer.Length())
		{
			case 0:
				return;
			case 1:
				this.byte_0 = (byte)array[1];
				return;
			case 2:
				this.byte_0 = (byte)array[1];
				this.byte_1 = (byte)array[2];
				return;
			case 3:
				this.byte_0 = (byte)array[1];
				this.byte_1 = (byte)array[2];
				this.byte_2 = (byte)array[3];
				return;
			case 4:
				this.byte_0 = (byte)array[1];
				this.byte_1 = (byte)array[2];
				this.byte_2 = (byte)array[3];
				this.byte_3 = (byte)array[4];
				return;
			case 5:
				this.byte_0 = (byte)array[1];
				this.byte_1 = (byte)array[2];
				this.byte_2 = (byte)array[3];
				this.byte_3 = (byte)array[4];
				this.byte_4 = (byte)array[5];
				return;
			case 6:
				this.byte_0 = (byte)array[1];
				this.byte_1 = (byte)array[2];
				this.byte_2 = (byte)array[3];
				this.byte_3 = (byte)array[4];
				this.byte_4 = (byte)array[5];
				this.byte_5 = (byte)array[6];
				return;
			case 7:
				this.byte_0 = (byte)array[1];
				this.byte_1 = (byte)array[2];
				this.byte_2 = (byte)array[3];
				this.byte_3 = (byte)array[4];
				this.byte_4 = (byte)array[5];
				this.byte_5 = (byte)array[6];
				this.byte_6 = (byte)array[7];
				return;
		}
		this.byte_0 = (byte)array[1];
		this.byte_1 = (byte)array[2];
		this.byte_2 = (byte)array[3];
		this.byte_3 = (byte)array[4];
		this.byte_4 = (byte)array[5];
		this.byte_5 = (byte)array[6];
		this.byte_6 = (byte)array[7];
		this.byte_7 = (byte)array[8];
	}

	internal InlineString(string str)
	{
		this.byte_0 = 0;
		this.byte_1 = 0;
		this.byte_2 = 0;
		this.byte_3 = 0;
		this.byte_4 = 0;
		this.byte_5 = 0;
		this.byte_6 = 0;
		this.byte_7 = 0;
		// Each char is cut down to its low byte. Inputs that pass IsValidString lose nothing, and
		// strings over eight characters keep only their first eight.
		switch (str.Length)
		{
			case 0:
				return;
			case 1:
				this.byte_0 = (byte)str[0];
				return;
			case 2:
				this.byte_0 = (byte)str[0];
				this.byte_1 = (byte)str[1];
				return;
			case 3:
				this.byte_0 = (byte)str[0];
				this.byte_1 = (byte)str[1];
				this.byte_2 = (byte)str[2];
				return;
			case 4:
				this.byte_0 = (byte)str[0];
				this.byte_1 = (byte)str[1];
				this.byte_2 = (byte)str[2];
				this.byte_3 = (byte)str[3];
				return;
			case 5:
				this.byte_0 = (byte)str[0];
				this.byte_1 = (byte)str[1];
				this.byte_2 = (byte)str[2];
				this.byte_3 = (byte)str[3];
				this.byte_4 = (byte)str[4];
				return;
			case 6:
				this.byte_0 = (byte)str[0];
				this.byte_1 = (byte)str[1];
				this.byte_2 = (byte)str[2];
				this.byte_3 = (byte)str[3];
				this.byte_4 = (byte)str[4];
				this.byte_5 = (byte)str[5];
				return;
			case 7:
				this.byte_0 = (byte)str[0];
				this.byte_1 = (byte)str[1];
				this.byte_2 = (byte)str[2];
				this.byte_3 = (byte)str[3];
				this.byte_4 = (byte)str[4];
				this.byte_5 = (byte)str[5];
				this.byte_6 = (byte)str[6];
				return;
		}
		this.byte_0 = (byte)str[0];
		this.byte_1 = (byte)str[1];
		this.byte_2 = (byte)str[2];
		this.byte_3 = (byte)str[3];
		this.byte_4 = (byte)str[4];
		this.byte_5 = (byte)str[5];
		this.byte_6 = (byte)str[6];
		this.byte_7 = (byte)str[7];
	}

	internal string ToText()
	{
		int num = this.Length;
		char[] array = new char[num];
		for (int i = 0; i < num; i++)
		{
			array[i] = this[i];
		}
		return new string(array);
	}

	internal string Substring(int startIndex, int length)
	{
		// No range check is made. Indices past 7 read as '\0' through the indexer, so they come
		// out as NUL characters.
		char[] array = new char[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = this[startIndex + i];
		}
		return new string(array);
	}

	internal bool IsEmpty
	{
		// Text fills from byte_0 onward, so a zero first byte means the length is zero.
		get { return this.byte_0 == 0; }
	}

	internal int Length
	{
		get
		{
			// A binary search for the first zero byte that relies on the zero tail. For example,
			// "ab" has byte_3 == 0, byte_1 != 0 and byte_2 == 0, which gives 2. Checking 8 bytes
			// takes three comparisons at most.
			if (this.byte_3 == 0)
			{
				if (this.byte_1 != 0)
				{
					if (this.byte_2 != 0)
					{
						return 3;
					}
					return 2;
				}
				else
				{
					if (this.byte_0 != 0)
					{
						return 1;
					}
					return 0;
				}
			}
			else
			{
				if (this.byte_5 == 0)
				{
					if (this.byte_4 != 0)
					{
						return 5;
					}
					return 4;
				}
				else
				{
					if (this.byte_7 == 0)
					{
						if (this.byte_6 != 0)
						{
							return 7;
						}
						return 6;
					}
					else
					{
						return 8;
					}
				}
			}
		}
	}

	internal char this[int index]
	{
		get
		{
			switch (index)
			{
				case 0:
					return (char)this.byte_0;
				case 1:
					return (char)this.byte_1;
				case 2:
					return (char)this.byte_2;
				case 3:
					return (char)this.byte_3;
				case 4:
					return (char)this.byte_4;
				case 5:
					return (char)this.byte_5;
				case 6:
					return (char)this.byte_6;
				case 7:
					return (char)this.byte_7;
				default:
					// Any index outside 0..7 returns '\0' rather than throwing.
					return '\0';
			}
		}
	}

	internal int ComputeHash()
	{
		// The empty value hashes to 7. Otherwise the first four bytes are weighted as base-33
		// digits, so "ab" gives 98*33 + 97 = 3331.
		int num = 7;
		if (this.byte_0 != 0)
		{
			num = this.byte_3 * 35937 + this.byte_2 * 1089 + this.byte_1 * 33 + this.byte_0;
			// The upper four bytes add to the hash only when there is a fifth character, so texts
			// of four or fewer characters hash from bytes 0..3 alone.
			if (this.byte_4 != 0)
			{
				num += this.byte_7 * 1448009541 + this.byte_6 * 1291467969 + this.byte_5 * 39135393 + this.byte_4 * 1185921;
			}
		}
		return num;
	}

	internal void AppendTo(ref CharBuffer buffer)
	{
		int num = this.Length;
		if (num != 0)
		{
			// The new characters go to slots start+1 .. start+num, matching the layout in which
			// slot 0 is not text. For example, with a buffer length of 3, appending "xy" sets the
			// length to 5 and writes 'x' to slot 4 and 'y' to slot 5.
			int startIndex = buffer.Length();
			buffer.SetLength(startIndex + num);
			char[] array = buffer.GetStorage();
			// The chain of checks writes from the last character back to the first, so each length
			// falls through to the writes it needs.
			if (num >= 8)
			{
				array[startIndex + 8] = (char)this.byte_7;
			}
			if (num >= 7)
			{
				array[startIndex + 7] = (char)this.byte_6;
			}
			if (num >= 6)
			{
				array[startIndex + 6] = (char)this.byte_5;
			}
			if (num >= 5)
			{
				array[startIndex + 5] = (char)this.byte_4;
			}
			if (num >= 4)
			{
				array[startIndex + 4] = (char)this.byte_3;
			}
			if (num >= 3)
			{
				array[startIndex + 3] = (char)this.byte_2;
			}
			if (num >= 2)
			{
				array[startIndex + 2] = (char)this.byte_1;
			}
			array[startIndex + 1] = (char)this.byte_0;
		}
	}

	internal void WriteTo(ref CharBuffer buffer)
	{
		int num = this.Length;
		// The buffer length is set even for empty text. An empty value therefore clears the buffer
		// before the early return.
		buffer.SetLength(num);
		char[] array = buffer.GetStorage();
		if (num < 1 || num > 8)
		{
			return;
		}
		if (num >= 8)
		{
			array[8] = (char)this.byte_7;
		}
		if (num >= 7)
		{
			array[7] = (char)this.byte_6;
		}
		if (num >= 6)
		{
			array[6] = (char)this.byte_5;
		}
		if (num >= 5)
		{
			array[5] = (char)this.byte_4;
		}
		if (num >= 4)
		{
			array[4] = (char)this.byte_3;
		}
		if (num >= 3)
		{
			array[3] = (char)this.byte_2;
		}
		if (num >= 2)
		{
			array[2] = (char)this.byte_1;
		}
		// The contents are replaced from slot 1, unlike AppendTo, which writes after the current
		// length.
		array[1] = (char)this.byte_0;
	}

	internal void CopyToBuilder(StringBuilder builder)
	{
		int num = this.Length;
		// Setting Length truncates the builder or pads it with '\0', and the loop then overwrites
		// every slot. Afterwards the builder holds exactly this text.
		builder.Length = num;
		for (int i = 0; i < num; i++)
		{
			builder[i] = this[i];
		}
	}
}
