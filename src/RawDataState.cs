/// <summary>
/// Keeps one record's raw body bytes and its record type. Load captures the remaining bytes and the
/// type, Append concatenates more bytes onto the buffer, which must already be loaded, and Save
/// writes the header, bytes and record end. CopyFrom clones the buffer.
/// </summary>
internal class RawDataState
{
	private byte[] data;
	private BiffRecordWriter.RecordType2 recordType;
	internal void CopyFrom(RawDataState source)
	{
		recordType = source.recordType;
		data = (byte[])source.data.Clone();
	}

	internal virtual void Load(BiffRecordWriter record)
	{
		data = record.ReadByteArray(record.AvailableBytes());
		recordType = record.RecordType();
	}

	internal void Append(BiffRecordWriter record)
	{
		byte[] array = new byte[data.Length + record.AvailableBytes()];
		ArrayUtil.CopyBytes(data, array, data.Length);
		record.ReadBytes(array, data.Length, record.AvailableBytes());
		data = array;
	}

	internal virtual void Save(BiffRecordWriter record)
	{
		record.WriteRecordHeader(recordType);
		record.WriteByteArray(data);
		record.FinishRecord();
	}
}
