using System;

internal partial class FormulaNodes
{
	internal static partial class ArgumentTypes
	{
		/// <summary>
		/// Growable little-endian byte writer for formula token streams (the token bytes, and the
		/// extra data such as array constants that follows them). A default value is an empty
		/// stream. int_1 and lastAddressableColumn are the last row and column the tokens being written
		/// may address.
		/// </summary>
		internal struct FormulaSerializer
		{
			private byte[] buffer;

			private int length;

			/// <summary>Last addressable row for relative references being written.</summary>
			internal int int_1;

			/// <summary>Last addressable column for relative references being written.</summary>
			internal short lastAddressableColumn;

			internal byte[] GetBuffer()
			{
				if (this.buffer == null)
				{
					this.buffer = new byte[0];
				}
				return this.buffer;
			}

			internal int GetLength()
			{
				return this.length;
			}

			internal int GetPosition()
			{
				return this.length;
			}

			/// <summary>
			/// Starts a new stream. The argument says whether the buffer is kept for reuse; without
			/// it a fresh buffer is taken, so a stream handed out earlier is not overwritten.
			/// </summary>
			internal void method_2(bool reuse)
			{
				if (!reuse)
				{
					this.buffer = null;
				}
				this.length = 0;
			}

			private void Reserve(int count)
			{
				int needed = this.length + count;
				if (this.buffer == null || needed > this.buffer.Length)
				{
					byte[] grown = new byte[Math.Max(needed, this.buffer == null ? 32 : this.buffer.Length * 2)];
					if (this.buffer != null)
					{
						Buffer.BlockCopy(this.buffer, 0, grown, 0, this.length);
					}
					this.buffer = grown;
				}
			}

			internal void WriteByte(int value)
			{
				this.Reserve(1);
				this.buffer[this.length++] = (byte)value;
			}

			internal void WriteKind(FormulaNodes.ArgumentTypes.FunctionKind kind)
			{
				this.WriteByte((int)kind);
			}

			internal void WriteFlags(FormulaNodes.ArgumentTypes.InstructionFlags flags)
			{
				this.WriteByte((int)flags);
			}

			internal void WriteArgumentCount(int count)
			{
				this.WriteByte(count);
			}

			internal void WriteUInt16(int value)
			{
				this.Reserve(2);
				this.buffer[this.length++] = (byte)value;
				this.buffer[this.length++] = (byte)(value >> 8);
			}

			internal void WriteFunctionId(int functionId)
			{
				this.WriteUInt16(functionId);
			}

			internal void WriteDouble(ref double value)
			{
				this.Reserve(8);
				long bits = BitConverter.DoubleToInt64Bits(value);
				for (int i = 0; i < 8; i++)
				{
					this.buffer[this.length++] = (byte)(bits >> (8 * i));
				}
			}

			/// <summary>
			/// Writes text as .xls stores it: the character count (one byte when shortLength is set,
			/// else two), an options byte (1 for UTF-16 characters, 0 for one byte each) and the
			/// characters.
			/// </summary>
			internal void WriteString(ref CharBuffer text, bool shortLength)
			{
				int count = text.Length();
				if (shortLength)
				{
					this.WriteByte(count);
				}
				else
				{
					this.WriteUInt16(count);
				}
				bool compressed = text.IsCompressible();
				this.WriteByte(compressed ? 0 : 1);
				this.Reserve(compressed ? count : count * 2);
				for (int i = 0; i < count; i++)
				{
					char c = text.CharAt(i);
					this.buffer[this.length++] = (byte)c;
					if (!compressed)
					{
						this.buffer[this.length++] = (byte)(c >> 8);
					}
				}
			}

			/// <summary>
			/// Writes count zero bytes, as padding or as room for a value patched in later.
			/// </summary>
			/// <summary>
			/// Writes the external sheet index of block: its index in the list of sheet references
			/// being saved.
			/// </summary>
			internal void method_4(FormulaNodes.ArrayFormulaBlock block)
			{
				this.WriteUInt16(block.Index());
			}

			internal void WriteZeros(int count)
			{
				this.Reserve(count);
				Array.Clear(this.buffer, this.length, count);
				this.length += count;
			}

			/// <summary>
			/// Overwrites the two bytes at position with value.
			/// </summary>
			internal void WriteUInt16At(int value, int position)
			{
				this.buffer[position] = (byte)value;
				this.buffer[position + 1] = (byte)(value >> 8);
			}
		}

		/// <summary>
		/// Reader over one formula's token bytes inside a record buffer. area is the external
		/// name context the tokens were stored with (null for cell formulas).
		/// </summary>
		internal struct BlockSlice
		{
			private readonly byte[] data;

			private int position;

			private readonly int end;

			private readonly FormulaNodes.AreaReference area;

			internal BlockSlice(byte[] data, int size, int start, FormulaNodes.AreaReference area)
			{
				this.data = data;
				this.position = start;
				this.end = start + size;
				this.area = area;
			}

			/// <summary>Bytes left in the slice.</summary>
			internal int method_0()
			{
				return this.end - this.position;
			}

			/// <summary>
			/// Reads a two-byte external sheet index and returns that entry of the reader's sheet
			/// reference list.
			/// </summary>
			internal FormulaNodes.ArrayFormulaBlock method_1(BiffRecordWriter reader)
			{
				return reader.Tracker.Items731.method_0(this.method_8());
			}

			internal byte method_2()
			{
				return this.data[this.position++];
			}

			/// <summary>Reads an 8-byte number and returns its constant node.</summary>
			internal FormulaNodes.FormulaNode method_4(CalcEngine engine)
			{
				double value = BitConverter.ToDouble(this.data, this.position);
				this.position += 8;
				return engine.GetNumber(value);
			}

			/// <summary>
			/// Reads a string token's text: a one-byte character count, an options byte (bit 0 set
			/// for UTF-16 characters) and the characters.
			/// </summary>
			internal void method_6(WorkbookContext context, ref CharBuffer text)
			{
				int count = this.method_2();
				bool wide = (this.method_2() & 1) != 0;
				if (wide)
				{
					text.SetUtf16(this.data, this.position, count);
					this.position += count * 2;
				}
				else
				{
					text.SetCompressed(this.data, this.position, count);
					this.position += count;
				}
			}

			internal FormulaNodes.ArgumentTypes.FunctionKind method_7()
			{
				return (FormulaNodes.ArgumentTypes.FunctionKind)this.method_2();
			}

			internal ushort method_8()
			{
				ushort value = (ushort)(this.data[this.position] | this.data[this.position + 1] << 8);
				this.position += 2;
				return value;
			}

			internal void method_9(int count)
			{
				this.position += count;
			}
		}
	}
}
