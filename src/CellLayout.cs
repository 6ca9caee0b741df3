/// <summary>
/// Holds two unsigned 16-bit values (width, height) and four ints (row, column, depth, level), with
/// accessors for each. ReadFrom reads them from a stream and WriteTo writes them inside one record,
/// both in the same order: width, height, row, column, depth, level.
/// </summary>
internal class CellLayout
{
	private ushort width;
	private ushort height;
	private int row;
	private int column;
	private int depth;
	private int level;

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsEmpty()
	{
		// Only row and column decide emptiness. An instance just after Reset has width and height
		// of 2 and still counts as empty.
		return row == 0 && column == 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetLevel()
	{
		return level;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetLevel(int value)
	{
		level = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ushort GetWidth()
	{
		return width;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetWidth(ushort value)
	{
		width = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal ushort GetHeight()
	{
		return height;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetHeight(ushort value)
	{
		height = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetDepth()
	{
		return depth;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetDepth(int value)
	{
		depth = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetRow()
	{
		return row;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetRow(int value)
	{
		row = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal int GetColumn()
	{
		return column;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetColumn(int value)
	{
		column = value;
	}

	internal void CopyFrom(CellLayout other)
	{
		// Copies all six fields, so afterwards this instance matches other field for field.
		width = other.width;
		height = other.height;
		row = other.row;
		column = other.column;
		depth = other.depth;
		level = other.level;
	}

	internal void Reset()
	{
		// After this, width and height are 2 and the four ints are 0, so IsEmpty returns true.
		height = (width = 2);
		level = (depth = (column = (row = 0)));
	}

	internal void ReadFrom(BiffRecordWriter reader)
	{
		// Reads no record header, only the body. The order is two unsigned 16-bit values, then
		// four 32-bit ints, matching WriteTo.
		width = reader.ReadUInt16();
		height = reader.ReadUInt16();
		row = reader.ReadInt32();
		column = reader.ReadInt32();
		depth = reader.ReadInt32();
		level = reader.ReadInt32();
	}

	/// <summary>
	/// Body is 2 + 2 + 4 * 4 = 20 bytes after the header: two shorts and four ints. FinishRecord closes
	/// the record opened by the header.
	/// </summary>
	internal void WriteTo(BiffRecordWriter writer)
	{
		// The field writes below must keep this order, or ReadFrom would load the values into the
		// wrong fields.
		writer.WriteRecordHeader(BiffRecordWriter.RecordType2.Pos);
		writer.WriteShort(width);
		writer.WriteShort(height);
		writer.WriteInt32(row);
		writer.WriteInt32(column);
		writer.WriteInt32(depth);
		writer.WriteInt32(level);
		writer.FinishRecord();
	}
}
