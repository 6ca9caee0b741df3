/*
 * Packs and unpacks bit fields in one 32-bit value, counting bits from the least significant end.
 * It keeps separate write and read cursors. The factory methods load a byte, ushort or uint and
 * set the write cursor to its width. Each read starts where the last one stopped and advances the
 * read cursor by the field width, so fields come back in the order they were written. ResetBuffer
 * zeroes the bits and both cursors so the buffer can be filled again.
 */
using System.Windows.Forms;

using SpreadsheetGear;

internal struct BitBuffer
{
	#region Private Data
	private uint bits;
	private int writePos;
	private int readPos;
	#endregion

	#region Constructor
	private BitBuffer(uint value, int bitCount)
	{
		this.bits = value;
		this.writePos = bitCount;
		this.readPos = 0;
	}
	#endregion

	#region Static Methods
	public static BitBuffer FromUInt32(uint value)
	{
		return new BitBuffer(value, 32);
	}

	public static BitBuffer FromUInt16(ushort value)
	{
		return new BitBuffer(value, 16);
	}

	public static BitBuffer FromByte(byte value)
	{
		return new BitBuffer(value, 8);
	}

	public static uint ToUInt32(BitBuffer buffer)
	{
		return buffer.bits;
	}

	public static ushort ToUInt16(BitBuffer buffer)
	{
		return (ushort)buffer.bits;
	}

	public static byte ToByte(BitBuffer buffer)
	{
		return (byte)buffer.bits;
	}
	#endregion

	#region Public Methods
	internal uint ReadUInt(int count)
	{		
		// The mask keeps only the low count bits: count 3 gives ~(0xFFFFFFFF << 3) = 0b111.
		uint result = (this.bits >> this.readPos) & ~(uint.MaxValue << count);
		this.readPos += count;
		return result;
	}

	internal int ReadInt(int count)
	{
		// The left shift moves the field's top bit into bit 31, and the arithmetic right shift
		// then sign-extends it. With bits 0b1110, readPos 1 and count 3, the field 0b111 comes
		// back as -1.
		int result = ((int)this.bits << 32 - count - this.readPos) >> 32 - count;
		this.readPos += count;
		return result;
	}

	internal ushort ReadUShort(int count)
	{
		return (ushort)this.ReadUInt(count);
	}

	internal short ReadShort(int count)
	{
		return (short)this.ReadInt(count);
	}

	internal byte ReadByte(int count)
	{
		return (byte)this.ReadUInt(count);
	}

	internal bool ReadBits(int count)
	{
		return this.ReadUInt(count) != 0u;
	}

	internal bool ReadFlag()
	{
		return ((int)this.bits & 1 << this.readPos++) != 0;
	}

	internal void SkipBits(int count)
	{
		this.readPos += count;
	}

	internal void ResetRead()
	{
		this.readPos = 0;
	}

	internal void WriteUInt(uint value, int count)
	{
		// The value is OR-ed in without masking, so it must fit in count bits and the target bits
		// must already be zero.
		this.bits |= value << this.writePos;
		this.writePos += count;
	}

	internal void WriteInt(int value, int count)
	{
		// Masking drops the sign bits above the field: -1 with count 3 writes 0b111.
		this.bits |= ((uint)value & ~(uint.MaxValue << count)) << this.writePos;
		this.writePos += count;
	}

	internal void WriteBool(bool value, int count)
	{
		this.WriteUInt(value ? 1u : 0u, count);
	}

	internal void WriteFlag(bool value)
	{
		if (value)
		{
			// This only ever sets a bit, so a false flag relies on the bit already being zero.
			this.bits |= 1u << this.writePos;
		}
		this.writePos++;
	}

	internal void SkipWriteBits(int count)
	{
		this.writePos += count;
	}

	internal void ResetBuffer()
	{
		this.bits = 0u;
		this.readPos = 0;
		this.writePos = 0;
	}
	#endregion
}
